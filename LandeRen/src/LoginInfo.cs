/*
 * Two plain data holders: LoginInfo, whose id defaults to "-1" and password to empty, and
 * GObjectData, which carries one crawled object's database, type, name and text to the
 * index-writing work item.
 */
namespace LandeRen
{
    public class LoginInfo
    {
        public string sId;
        public string sPassword;
        public LoginInfo()
        {
            sId = "-1";
            sPassword = "";
        }
    }
    public class GObjectData
    {
        public string sDatabaseType;
        public string sDatabaseName;
        public string sObjectType;
        public string sObjectName;
        public string sData;

        public GObjectData()
        {
            sDatabaseType = "";
            sDatabaseName = "";
            sObjectType = "";
            sObjectName = "";
            sData = "";
        }
    }
}
