/*
 * Loads the stored user name, service address and password from registry values, decrypting the
 * password with a Blowfish helper; Encrypt and Decrypt use the same fixed key, so their outputs
 * round-trip.
 */
namespace LandeRen
{
    class UserInfo
    {
        public static Utility.MyReg reg = new Utility.MyReg("OblanexDB");
        public string sUserName = "";
        public string sPassword = "";
        public string sUrl = "";

        /// <summary>
        /// All three registry values are read and converted with ToString, so each must be present
        /// when an instance is built.
        /// </summary>
        public UserInfo()
        {
            sUserName = reg["UserName"].ToString();
            sPassword = Decrypt(reg["Password"].ToString());
            sUrl = reg["OblanexWS"].ToString();

        }
        public string Encrypt(string input)
        {
            Blowfish_NET.BlowfishSimple e = new Blowfish_NET.BlowfishSimple("ENCRYPTION_KEY_PLACEHOLDER");
            string s = e.Encrypt(input);
            return s;
        }

        public string Decrypt(string input)
        {
            Blowfish_NET.BlowfishSimple e = new Blowfish_NET.BlowfishSimple("ENCRYPTION_KEY_PLACEHOLDER");
            string s1 = e.Decrypt(input);
            return s1;
        }

        
    }
}
