/*
 * Keeps lists of Oracle, SQL and DB2 connection entries and of file type entries in a shape
 * XmlSerializer can read and write under a "savesettings" root. Each list lives in an untyped
 * ArrayList that the Add methods append to, and is exposed as a typed array property: the getter
 * copies the list out and the setter replaces the list's contents on load. The entry classes hold
 * only string fields written as XML attributes, each with a parameterless constructor for
 * deserialization.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace LandeRen
{
	[XmlRoot("savesettings")]
	public class SaveSettings
	{
		/// <summary>
		/// Backing store for OracleDBs, which AddOracleDB appends to; it must hold only OracleDB
		/// objects, because the getter's CopyTo into an OracleDB array throws on any other type.
		/// </summary>
		public ArrayList listOracleDBs=new ArrayList();
		public ArrayList listSQLDBs=new ArrayList();
		public ArrayList listDB2DBs=new ArrayList();
		public ArrayList listFiles=new ArrayList();
		
		public SaveSettings()
		{
		}
		
		[XmlElement ("oracledb")]
		public OracleDB[] OracleDBs
		{
			get
			{
				// Each read builds a new array, so replacing its slots leaves the list unchanged;
				// an empty list gives a zero-length array and no oracledb elements.
				OracleDB[] arrOracleDBs = new OracleDB[listOracleDBs.Count];
				listOracleDBs.CopyTo(arrOracleDBs);
				return arrOracleDBs;
			}
			set
			{
				// A null assignment is ignored and keeps the current entries instead of clearing
				// them.
				if(value == null)
					return;

				// Clearing first makes assignment replace the list rather than append to it.
				listOracleDBs.Clear();
				foreach(OracleDB oOracleDB in value)		
				   listOracleDBs.Add(oOracleDB);
			}
		}
		/// <summary>
		/// Returns the list index the entry got, for example 0 for the first entry added.
		/// </summary>
		public int AddOracleDB(OracleDB oracledb)
		{
			return listOracleDBs.Add( oracledb );
		}

		/// <summary>
		/// Same copy-out and replace-in pattern as OracleDBs, under the element name sqldb.
		/// </summary>
		[XmlElement ("sqldb")]
		public SQLDB[] SQLDBs
		{
			get
			{
				SQLDB[] arrSQLDBs = new SQLDB[listSQLDBs.Count];
				listSQLDBs.CopyTo(arrSQLDBs);
				return arrSQLDBs;
			}
			set
			{
				if(value == null)
					return;

				listSQLDBs.Clear();
				foreach(SQLDB oSQLDB in value)		
					listSQLDBs.Add(oSQLDB);
			}
		}
		public int AddSQLDB(SQLDB sqldb)
		{
			return listSQLDBs.Add( sqldb );
		}

		[XmlElement ("db2db")]
		public DB2DB[] DB2DBs
		{
			get
			{
				DB2DB[] arrDB2DBs = new DB2DB[listDB2DBs.Count];
				listDB2DBs.CopyTo(arrDB2DBs);
				return arrDB2DBs;
			}
			set
			{
				if(value == null)
					return;

				listDB2DBs.Clear();
				foreach(DB2DB oDB2DB in value)		
					listDB2DBs.Add(oDB2DB);
			}
		}
		public int AddDB2DB(DB2DB db2db)
		{
			return listDB2DBs.Add( db2db );
		}

		[XmlElement ("fileitem")]
		public FileItem[] FileItems
		{
			get
			{
				FileItem[] arrFiles = new FileItem[listFiles.Count];
				listFiles.CopyTo(arrFiles);
				return arrFiles;
			}
			set
			{
				if(value == null)
					return;

				listFiles.Clear();
				foreach(FileItem oFileItem in value)		
					listFiles.Add(oFileItem);
			}
		}
		public int AddFileItem(FileItem fileitem)
		{
			return listFiles.Add( fileitem );
		}
	}

	public class OracleDB
	{
		[XmlAttribute ("database")]
		public string database;

		[XmlAttribute ("userid")]
		public string userid;

		[XmlAttribute ("password")]
		public string password;

		public OracleDB()
		{	
		}
		public OracleDB(string Database, string Userid,string Password)
		{
			database=Database;
			userid=Userid;
			password=Password;
		}
	}

	public class SQLDB
	{
		[XmlAttribute ("database")]
		public string database;

		[XmlAttribute ("userid")]
		public string userid;

		[XmlAttribute ("password")]
		public string password;

		/// <summary>
		/// Kept as text, not a bool, so any parsing is up to the code that reads it.
		/// </summary>
		[XmlAttribute ("trustedconn")]
		public string trustedconn;
		

		public SQLDB()
		{	
		}
		public SQLDB(string Database, string Userid,string Password, string TrustedConn)
		{
			database=Database;
			userid=Userid;
			password=Password;
			trustedconn=TrustedConn;
		}
	}

	public class DB2DB
	{
		[XmlAttribute ("server")]
		public string server;

		/// <summary>
		/// Kept as a string and written as given, with no numeric check.
		/// </summary>
		[XmlAttribute ("port")]
		public string port;

		[XmlAttribute ("database")]
		public string database;

		[XmlAttribute ("username")]
		public string username;

		[XmlAttribute ("password")]
		public string password;

		public DB2DB()
		{	
		}
		public DB2DB(string Server, string Port, string Database,string Username,string Password)
		{
			server=Server;
			port=Port;
			database=Database;
			username=Username;
			password=Password;
		}
	}

	/// <summary>
	/// Pairs a file type with an extension; both are written as attributes of a fileitem element.
	/// </summary>
	public class FileItem
	{
		[XmlAttribute ("filetype")]
		public string filetype;

		[XmlAttribute ("fileext")]
		public string fileext;

		public FileItem()
		{	
		}
		public FileItem(string FileType, string FileExt)
		{
			filetype=FileType;
			fileext=FileExt;
		}

	}
}
