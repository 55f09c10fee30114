/*
 * Holds the saved settings as four lists (Oracle, SQL Server and DB2 connection entries, plus file
 * type entries) and maps them to and from XML through XmlSerializer attributes. Each list is
 * exposed as a typed array property, because those arrays are what the serializer reads and
 * writes. Each getter copies its list into a new array, and each setter replaces the list's
 * contents. The Add methods append one entry at a time. The four small entry classes below are
 * plain attribute bags that become one XML element each.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace ElleTor
{
	[XmlRoot("savesettings")]
	public class SaveSettings
	{
		/// <summary>
		/// Backing stores for the array properties below. XmlElement on an array property writes
		/// one child element per entry with no wrapping element, for example one &lt;oracledb&gt;
		/// per item in listOracleDBs.
		/// </summary>
		public ArrayList listOracleDBs = null;
		public ArrayList listSQLDBs = null;
		public ArrayList listDB2DBs = null;
		public ArrayList listFiles = null;

		/// <summary>
		/// Creates all four lists so the getters and Add methods work both on a new object and on
		/// one built by XmlSerializer, which calls this parameterless constructor.
		/// </summary>
		public SaveSettings()
		{
			listOracleDBs = new ArrayList();
			listSQLDBs = new ArrayList();
			listDB2DBs = new ArrayList();
			listFiles = new ArrayList();
		}


		// Implement array accessors and mutator.
		// ======================================

		#region Oracle databases
		[XmlElement("oracledb")]
		public OracleDB[] OracleDBs
		{
			// Returns a new array on every call, so changing the returned array leaves the list
			// untouched. Every element in the list must be an OracleDB or CopyTo throws.
			get
			{
				OracleDB[] oracledb = new OracleDB[listOracleDBs.Count];
				listOracleDBs.CopyTo(oracledb);
				return oracledb;
			}
			set
			{
				// A null value leaves the current entries in place. Any other value first drops
				// all previous entries, so the list ends up matching the array exactly.
				if (value == null) return;
				listOracleDBs.Clear();
				foreach (OracleDB oracle in value)
					listOracleDBs.Add(oracle);
			}
		}
		/// <summary>
		/// Returns the new entry's position from ArrayList.Add, for example 0 for the first entry.
		/// </summary>
		public int AddOracleDB(OracleDB oracledb)
		{
			return listOracleDBs.Add(oracledb);
		}
		#endregion

		#region SQL databases
		/// <summary>
		/// Same copy-out and replace-in pattern as OracleDBs, written as &lt;sqldb&gt; elements.
		/// </summary>
		[XmlElement("sqldb")]
		public SQLDB[] SQLDBs
		{
			get
			{
				SQLDB[] sqldb = new SQLDB[listSQLDBs.Count];
				listSQLDBs.CopyTo(sqldb);
				return sqldb;
			}
			set
			{
				if (value == null) return;
				listSQLDBs.Clear();
				foreach (SQLDB sql in value)
					listSQLDBs.Add(sql);
			}
		}
		public int AddSQLDB(SQLDB sqldb)
		{
			return listSQLDBs.Add(sqldb);
		}
		#endregion

		#region DB2 databases
		/// <summary>
		/// Same pattern again, written as &lt;db2db&gt; elements.
		/// </summary>
		[XmlElement("db2db")]
		public DB2DB[] DB2DBs
		{
			get
			{
				DB2DB[] db2db = new DB2DB[listDB2DBs.Count];
				listDB2DBs.CopyTo(db2db);
				return db2db;
			}
			set
			{
				if (value == null) return;
				listDB2DBs.Clear();
				foreach (DB2DB db2 in value)
					listDB2DBs.Add(db2);
			}
		}
		public int AddDB2DB(DB2DB db2db)
		{
			return listDB2DBs.Add(db2db);
		}
		#endregion
		
		#region File settings
		/// <summary>
		/// Same pattern for file entries, written as &lt;fileitem&gt; elements.
		/// </summary>
		[XmlElement("fileitem")]
		public FileItem[] FileItems
		{
			get
			{
				FileItem[] fileitems = new FileItem[listFiles.Count];
				listFiles.CopyTo(fileitems);
				return fileitems;
			}
			set
			{
				if (value == null) return;
				listFiles.Clear();
				foreach (FileItem fileitem in value)
					listFiles.Add(fileitem);
			}
		}
		public int AddFileItem(FileItem fileitem)
		{
			return listFiles.Add(fileitem);
		}
		#endregion



	}

	/// <summary>
	/// Each field becomes an XML attribute of its element. XmlSerializer leaves out an attribute
	/// whose field is null, and it needs the empty constructor to rebuild entries.
	/// </summary>
	public class OracleDB
	{
		[XmlAttribute("database")]
		public string database = null;
		[XmlAttribute("userid")]
		public string userid = null;
		[XmlAttribute("password")]
		public string password = null;
		public OracleDB()
		{
		}
		public OracleDB(string Database,string Userid,string Password)
		{
			this.database = Database;
			this.userid = Userid;
			this.password = Password;
		}
	}
	/// <summary>
	/// trustedconn is kept as a string, so whatever text was saved is read back unchanged rather
	/// than parsed as a flag.
	/// </summary>
	public class SQLDB
	{
		[XmlAttribute("database")]
		public string database = null;
		[XmlAttribute("userid")]
		public string   userid = null;
		[XmlAttribute("password")]
		public string    password = null;
		[XmlAttribute("trustedconn")]
		public string   trustedconn = null;
		public SQLDB()
		{
		}
		public SQLDB(string Database,string Userid,string Password,string TrustedConn)
		{
			this.database = Database;
			this.userid = Userid;
			this.password = Password;
			this.trustedconn = TrustedConn;
		}
	}
	/// <summary>
	/// port is stored as text, like every other field, so no number check happens on load or save.
	/// </summary>
	public class DB2DB
	{
		[XmlAttribute("server")]
		public string server = null;
		[XmlAttribute("port")]
		public string port = null;
		[XmlAttribute("database")]
		public string database = null;
		[XmlAttribute("username")]
		public string username = null;
		[XmlAttribute("password")]
		public string password = null;
		public DB2DB()
		{
		}
		public DB2DB(string Server,string Port,string Database,string Username,string Password)
		{
			this.server = Server;
			this.port = Port;
			this.database = Database;
			this.username = Username;
			this.password = Password;
		}
	}
	/// <summary>
	/// One pair of file type name and extension, both written as attributes.
	/// </summary>
	public class FileItem
	{
		[XmlAttribute("filetype")]
		public string filetype = null;
		[XmlAttribute("fileext")]
		public string fileext = null;
		public FileItem()
		{
		}
		public FileItem(string FileType,string FileExt)
		{
			this.filetype = FileType;
			this.fileext = FileExt;
		}
	}
}
