/*
 * Runs as a Windows service that, once shortly after start and then at each following midnight,
 * crawls configured SQL Server, DB2 and Oracle databases and then the fixed local drives. A
 * System.Timers.Timer drives the schedule: each tick resets the interval to the time left until
 * midnight and calls ProccessRequest, which makes sure the common application data folder exists,
 * runs GetSettings and then CrawlFiles. GetSettings reads settings.xml, decrypts each stored
 * password, builds a connection string and constructs one crawler per database entry, then
 * collects the file extensions that CrawlFiles hands to a CodeCrawler for each fixed drive. The
 * bProcessing and bStopService flags are shared between the timer callback and the service start
 * and stop handlers.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;

namespace LandeRen
{
	public class LandeRen : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Replaced with a new LogErrors at every tick that runs a crawl; every log call in this
		/// class goes through it, so it must be set before ProccessRequest runs.
		/// </summary>
		public LogErrors mylog;
		/// <summary>
		/// File extensions from settings.xml, refilled by GetSettings on each run and cleared once
		/// CrawlFiles returns.
		/// </summary>
		private System.Collections.ArrayList arrExt;
		private SaveSettings newList;

		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetDriveTypeA")] public static extern int GetDriveType(string sDrive);
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Timers.Timer timer = null;

		/// <summary>
		/// True while ProccessRequest is running; a tick that finds it set skips the crawl.
		/// </summary>
		private bool bProcessing = false;
		public Utility.MyReg reg = new Utility.MyReg("OblanexDB");
		private System.Windows.Forms.TreeView treeView1 = new System.Windows.Forms.TreeView();
		/// <summary>
		/// Set by OnStop: the timer is then not restarted, and CrawlFiles returns before touching
		/// any drive.
		/// </summary>
		private bool bStopService = false;

		public LandeRen()
		{
			// Lowers the whole service process to idle priority, so the crawl only gets CPU time
			// that other processes leave unused.
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();

			timer = new System.Timers.Timer();
			// Elapsed is raised on a thread-pool thread, and Interval keeps its default until the
			// first tick replaces it.
			timer.Elapsed += new System.Timers.ElapsedEventHandler(this.ServiceTimer_Tick);
		}
		
		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new LandeRen() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "ObdaLor";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
 
		/// <summary>
		/// Set things in motion so your service can do its work.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			// Interval is still the System.Timers.Timer default of 100 ms here, so the first crawl
			// begins almost as soon as the service starts.
			timer.AutoReset = true;
			timer.Enabled = true;
			timer.Start();
			bStopService = false;
		}
 
		/// <summary>
		/// Stop this service.
		/// </summary>
		protected override void OnStop()
		{
			timer.AutoReset = false;
			timer.Enabled = false;
			bStopService = true;
		}

		private void ServiceTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if (!bProcessing)
				{
					//Calucate when it's 12 midnight, then convert it into milliseconds
					System.TimeSpan ConvertToMidnight = System.DateTime.Today.AddDays(1) - System.DateTime.Now;

					// Later ticks then land at midnight; for example, a tick at 22:30 gives 1.5
					// hours, so Interval becomes 5,400,000 ms.
					timer.Interval = ConvertToMidnight.TotalMilliseconds;
					mylog = new LogErrors();
					ProccessRequest();
				}
			}
			catch (System.SystemException ex)
			{
				mylog.InsertErrorLog(ex.Message, "ServiceTimer_Tick");
			}
			finally
			{ 
				// Runs after skipped, finished and failed crawls alike, so the schedule continues
				// until OnStop sets bStopService.
				if (!bStopService)
					timer.Start();
			}
		}

        	public void ProccessRequest()
		{
			bProcessing = true;
			try
			{
				arrExt = new System.Collections.ArrayList();
                // Ensures the OblanexDB folder under CommonApplicationData exists; the folder path
                // is also written to the log.
                string ourFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");
                mylog.InsertErrorLog("Directory", ourFolder);
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(ourFolder);

                if (!dir.Exists)
                    dir.Create();
				// GetSettings must run first because it fills arrExt. A missing or unreadable
				// settings.xml throws a SystemException, which the catch below logs, and
				// CrawlFiles is then skipped for that run.
				GetSettings();
				CrawlFiles((string[])arrExt.ToArray(typeof(String)));   
				arrExt.Clear();
			}
			catch(System.SystemException ex)
			{
				mylog.InsertErrorLog("Main Crawler", "Failure in ProcessRequest: "+ex.Message+ex.StackTrace);
			}
			bProcessing = false;
		}

		private string DecryptPassword(string sPassword)
		{
			// Reopens the executable's configuration on every call and uses its "passphrase" app
			// setting as the Blowfish key for the stored password.
			string key = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(LandeRen).Assembly.Location).AppSettings.Settings["passphrase"].Value;
   			Blowfish_NET.BlowfishSimple blfs = new Blowfish_NET.BlowfishSimple(key);
			return blfs.Decrypt(sPassword);
		}
        
        

		private void CrawlFiles(string[] arrExt)
		{
			// Parameter arrExt hides the field of the same name. Only drives for which
			// GetDriveType returns 3 are crawled.
			if (bStopService) return;
			string[] drives = System.Environment.GetLogicalDrives();
			
			foreach (string sDrive in drives)
			{
				int nDriveType = GetDriveType(sDrive);
                if (nDriveType == 3) // Local Disk
                {
                    try
                    {
                        // A failure on one drive is logged, and the loop continues with the next
                        // drive.
                        CodeCrawler codeCrawler = new CodeCrawler(sDrive, arrExt);
                    }
                    catch (Exception ex)
                    {
                        mylog.InsertErrorLog(ex.Message, ex.StackTrace);
                    }
                }
			}
			GC.Collect();
		}
		
		private void GetSettings()
		{
			System.Xml.Serialization.XmlSerializer SerializerObj = new System.Xml.Serialization.XmlSerializer(typeof(SaveSettings));
			// settings.xml is read from the folder holding the executable, not from the OblanexDB
			// data folder.
			System.IO.TextReader ReadFileStream = new System.IO.StreamReader(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\settings.xml");
			newList = (SaveSettings) SerializerObj.Deserialize(ReadFileStream);
			ReadFileStream.Close();
			ReadFileStream.Dispose();
			//Read the database settings which will be used to save index wordlists
			
			int workerThreads;
			int portThreads;

			foreach (SQLDB mydb in newList.SQLDBs)
			{
				System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				mylog.InsertErrorLog("Main:SQL Crawler", "workerThreads="+workerThreads.ToString() + " completionPortThreads="+portThreads.ToString());
				// Before each database is started, this waits while one or fewer pool worker
				// threads are free, logging and rechecking every 5 seconds; at 1 free thread it
				// keeps sleeping until at least 2 are free.
				while (workerThreads <= 1)
				{
					mylog.InsertErrorLog("Main:SQL Crawler","Sleeping....");
					System.Threading.Thread.Sleep(5000);
					System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				}

				try
				{
					string dbs = mydb.database;
					string dbu = mydb.userid;
					string dbp = DecryptPassword(mydb.password);
					string db;
					// Only the exact string "yes" selects Windows authentication; any other value
					// builds a SQL login from the decrypted password. Both forms connect to the
					// master database.
					if (mydb.trustedconn == "yes")
						db = "Server=" + dbs + ";Trusted_Connection = True;Database=master";
					else
						db = "data source=" + dbs + ";user id=" + dbu + ";password=" + dbp + ";Initial Catalog=master";

					mylog.InsertErrorLog("Starting...", dbs);
					// The crawler object is only constructed and then dropped, and any exception
					// from it or from DecryptPassword is logged without stopping the other
					// databases.
					SQLCrawler SC = new SQLCrawler(dbs, db);
					GC.Collect();
				}
				catch (System.Exception ex1)
				{
					mylog.InsertErrorLog(ex1.Message, ex1.StackTrace);
				}
			}

			// DB2
			foreach (DB2DB db2 in newList.DB2DBs)
			{			
				ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				mylog.InsertErrorLog("Main:DB2 Crawler", "workerThreads="+workerThreads.ToString() + " completionPortThreads="+portThreads.ToString());
				while (workerThreads <= 1)
				{
					mylog.InsertErrorLog("Main:DB2 Crawler","Sleeping....");
					System.Threading.Thread.Sleep(5000);
					System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				}

				try
				{
					string dbs = db2.database;
					string dbu = db2.username;
					string dbp = DecryptPassword(db2.password);
					string svr = db2.server;
					string prt = db2.port;
					// DB2 takes host and port together as "server:port", with a separate database
					// name.
					string db = "Server="+svr+":"+prt+";Database="+dbs+";UID="+dbu+";PWD="+dbp;				
					mylog.InsertErrorLog("Starting...", svr + ":" + prt + "/" + dbs);
					DB2Crawler DC = new DB2Crawler(dbs, db);
					GC.Collect();
				}
				catch (System.Exception ex1)
				{
					mylog.InsertErrorLog(ex1.Message, ex1.StackTrace);
				}
			}

			// Oracle
			foreach (OracleDB myoracle in newList.OracleDBs)
			{
				ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				mylog.InsertErrorLog("Main:Oracle Crawler", "workerThreads="+workerThreads.ToString() + " completionPortThreads="+portThreads.ToString());
				while (workerThreads <= 1)
				{
					mylog.InsertErrorLog("Main:Oracle Crawler","Sleeping....");
					System.Threading.Thread.Sleep(5000);
					System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
				}

				try
				{
					string dbs = myoracle.database;
					string dbu = myoracle.userid;
					string dbp = DecryptPassword(myoracle.password);
					string db = "data source=" + dbs + ";user id=" + dbu + ";password=" + dbp;
					mylog.InsertErrorLog("Starting...", dbs);
					OracleCrawler OC = new OracleCrawler(dbs, db);
					GC.Collect();
				}
				catch (System.Exception ex1)
				{
					mylog.InsertErrorLog(ex1.Message, ex1.StackTrace);
				}
			}			

			

			// Extensions are gathered only after every database crawl has run.
			foreach (FileItem myFileItem in newList.FileItems)
			{
				arrExt.Add(myFileItem.fileext);
			} 
		}
	}
}
