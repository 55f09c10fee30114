/*
 * Crawls every database listed by the SQL Server instance and stores searchable text for its
 * tables, views, stored procedures and triggers in a Lucene index on disk. All the work happens in
 * the constructor: it opens the index writer and a reader snapshot, runs the crawl, and then waits
 * for queued work items to finish before merging and closing the index. Table and view column
 * lists are written on the crawling thread, while procedure and trigger documents are added by
 * thread-pool items, with iQueued counting the items still pending. Each document is identified by
 * a path string of the form "database=>TYPE->name". IsNewDocument compares its stored crc field
 * with a fresh checksum, so unchanged objects are skipped and changed ones are replaced.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using Lucene;
using Lucene.Net;
using Lucene.Net.Documents;
using Lucene.Net.Index;

namespace LandeRen
{
	internal class SQLCrawler
	{
		/// <summary>
		/// Shared by every instance and thread; each caller runs Init with CRC_CCITT right before
		/// crctablefast, so the checksum mode is set again for every computation.
		/// </summary>
		public static Communication.IO.Tools.CRCTool  compCRC=new Communication.IO.Tools.CRCTool();  
		/// <summary>
		/// Static logger assigned in the constructor before CrawlSqlDB runs; every crawl method and
		/// worker item logs through it.
		/// </summary>
		public static LogErrors mylog;	
		/// <summary>
		/// Folder under the machine-wide application data directory that holds the Lucene index
		/// files.
		/// </summary>
		private string pathIndex;
		private IndexWriter indexWriter;
		private Lucene.Net.Store.Directory directory;
		/// <summary>
		/// Reader opened once from the writer in the constructor; IsNewDocument scans this
		/// snapshot, so documents added later in the same run are not visible to it.
		/// </summary>
		private IndexReader indexReader;
		/// <summary>
		/// Number of queued save items not yet finished: incremented before QueueUserWorkItem and
		/// decremented in each worker's finally, so the constructor can wait for it to reach zero.
		/// </summary>
		private int iQueued = 0;

		public string sSQLDatabaseName="";
		public string sSQLConnectionString="";

		/// <summary>
		/// Runs the whole crawl synchronously, so the index is merged and closed by the time the
		/// constructor returns; crawl errors are logged rather than thrown.
		/// </summary>
		public SQLCrawler(string sDBName, string sConnectionString)
		{
			// Priority class applies to the whole process; every method repeats this call at
			// entry.
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			pathIndex=System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),"OblanexDB");
			// Runs outside the try block, so a missing index folder makes GetFileSystemEntries
			// throw to the caller before any crawling starts.
			string[] arr=System.IO.Directory.GetFileSystemEntries(pathIndex);
			// A non-empty folder is opened in APPEND mode, which keeps earlier documents so their
			// checksums can be compared; an empty folder gets a fresh index.
			if (arr.Length>0)
				indexWriter=new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.APPEND });
			else
				indexWriter=new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.CREATE });
			directory=indexWriter.Directory;
			// Near-real-time reader over the writer with deletes applied, taken before any
			// crawling, so it shows the index as it stood when the run began.
			indexReader = DirectoryReader.Open(indexWriter, true); 
			try
			{
				sSQLDatabaseName=sDBName;
				sSQLConnectionString=sConnectionString;
				mylog=new LogErrors();
				// Exceptions that escape the crawl are logged under the database name passed in;
				// the finally block still waits, merges and closes.
				CrawlSqlDB();	
			}
			catch(Exception ex) 
			{	
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sDBName);
			}
			finally
			{
				while (Thread.VolatileRead(ref iQueued) > 0) Thread.Sleep(100);
				// Merges all segments into one before Dispose closes the writer and commits its
				// pending additions and deletions.
				indexWriter.ForceMerge(1);
				indexWriter.Dispose();
				indexReader.Dispose();
			}
		}
		private void CrawlSqlDB()
		{
			// Database names come from one connection, and all per-database crawling then happens
			// over a second connection.
			string [] arrStr=CrawlDatabaseList();
			CrawlViewsAndTables(arrStr);
		}
		/// <summary>
		/// Returns the trigger names of the connection's current database in name order. If the
		/// query fails, the error is logged and the names read so far are returned, so the result
		/// is an array that may be empty.
		/// </summary>
		private string [] CrawlTriggers(SqlConnection sSqlConnection)
		{				
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			string sSQL ="select name " 
				+"from sysobjects " 
				+"where type = 'TR' " 
				+"order by name"  ;
  
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand(); 

			System.Data.SqlClient.SqlDataReader myReader=null;  
			string [] arrStr=null;
			// Compares the enum name as text, so only a Closed state triggers Open; the connection
			// is otherwise used in whatever database it currently points at.
			if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
				sSqlConnection.Open();
			cmd.Connection =sSqlConnection;
			cmd.CommandText =sSQL;
			cmd.CommandTimeout =60;
			System.Collections.ArrayList arList=new System.Collections.ArrayList(); 
			try
			{	
				myReader = cmd.ExecuteReader();
				while (myReader.Read())
				{
					// GetName returns the column name, which is "name" for this query, so every
					// row is added.
					if (myReader.GetName(0) != "error_num")
					{
						arList.Add(myReader.GetValue(0).ToString());
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sSQL);
			}
			finally
			{
				if (myReader!=null)
					myReader.Close();
				cmd.Dispose();
			}	
			// An empty list gives an empty array, so callers loop zero times instead of failing.
			arrStr=(string [])arList.ToArray(typeof(string));
			return arrStr;			
		}
		/// <summary>
		/// Lists stored procedures (type 'P') whose status is above zero in the current database,
		/// in name order. It follows the same open, read, log-and-continue pattern as
		/// CrawlTriggers.
		/// </summary>
		private string [] CrawlProcedures(SqlConnection sSqlConnection)
		{				
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			string sSQL ="select name " 
				+"from sysobjects " 
				+"where type = 'P' " 
				+"and status > 0 "
				+"order by name"  ;
  
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand(); 

			System.Data.SqlClient.SqlDataReader myReader=null;  
			string [] arrStr=null;
			if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
				sSqlConnection.Open();
			cmd.Connection =sSqlConnection;
			cmd.CommandText =sSQL;
			cmd.CommandTimeout =60;
			System.Collections.ArrayList arList=new System.Collections.ArrayList(); 
			try
			{	
				myReader = cmd.ExecuteReader();
				while (myReader.Read())
				{
					if (myReader.GetName(0) != "error_num")
					{
						arList.Add(myReader.GetValue(0).ToString());
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sSQL);
			}
			finally
			{
				if (myReader!=null)
					myReader.Close();
				cmd.Dispose();
			}	
			arrStr=(string [])arList.ToArray(typeof(string));
			return arrStr;			
		}
		/// <summary>
		/// Reads the columns of one table from information_schema.columns in ordinal order.
		/// Although six columns are selected, only column_name (index 0) is kept. The lookup
		/// matches on table name alone, in the connection's current database.
		/// </summary>
		private string[] CrawlColumns(SqlConnection sSqlConnection,string sTableName)
		{			
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;
			string sSQL ="select column_name, data_type, ordinal_position," ;
			sSQL = sSQL +"is_nullable,column_default,character_maximum_length" ; 
			sSQL = sSQL +" from information_schema.columns" ; 
			sSQL = sSQL +" where table_name = @tableName";
			sSQL = sSQL +" order by ordinal_position";
			System.Collections.ArrayList arList=new System.Collections.ArrayList(); 
			string [] arrStr=null;
			if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
				sSqlConnection.Open();
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand(); 
			cmd.Connection =sSqlConnection;
			cmd.CommandText =sSQL;
			cmd.CommandTimeout =60;
			// The table name is sent as a parameter rather than spliced into the SQL text; a null
			// name becomes DBNull, which matches no rows.
			cmd.Parameters.AddWithValue("@tableName", (object)sTableName ?? DBNull.Value);
			System.Data.SqlClient.SqlDataReader myReader=null;
			try
			{	
				myReader = cmd.ExecuteReader();
				while (myReader.Read())
				{
					if (myReader.GetName(0) != "error_num")
					{
						arList.Add(myReader.GetValue(0).ToString());
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sSQL);
			}
			finally
			{
				if (myReader!=null)
					myReader.Close();
				cmd.Dispose();
			}
			arrStr=(string [])arList.ToArray(typeof(string));
			return arrStr;			
		}
		/// <summary>
		/// Uses one connection for all databases and switches between them with ChangeDatabase. For
		/// each database it saves table and view column lists, then queues procedure and trigger
		/// documents. The returned array holds only the table names of the last database crawled,
		/// because arList is reused.
		/// </summary>
		private string [] CrawlViewsAndTables(string [] arrDatabaseList)
		{			
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			using(System.Data.SqlClient.SqlConnection sSqlConnection=new SqlConnection(sSQLConnectionString))
			{
				string sSQL ="select name " 
					+"from sysobjects " 
					+"where type in ('U','V') " 
					+"order by name"  ;
				System.Collections.ArrayList arList=new System.Collections.ArrayList(); 
				string [] arrStr=null;
				if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
					sSqlConnection.Open();
				System.Data.SqlClient.SqlCommand cmd;
				foreach (string sDataBase in arrDatabaseList)
				{
					// Clearing per database keeps one database's table names from being crawled
					// again under the next one.
					arList.Clear();
					cmd=new System.Data.SqlClient.SqlCommand(); 
					// A failure here is not caught inside the loop, so it leaves the method and
					// the constructor logs it; any remaining databases are not crawled.
					sSqlConnection.ChangeDatabase(sDataBase);
					cmd.Connection =sSqlConnection;
					cmd.CommandText =sSQL;
					cmd.CommandTimeout =60;
					System.Data.SqlClient.SqlDataReader myReader=null;
					try
					{	
						myReader = cmd.ExecuteReader();
						while (myReader.Read())
						{
							if (myReader.GetName(0) != "error_num")
							{
								arList.Add(myReader.GetValue(0).ToString());
							}
						}
						myReader.Close();
						myReader.Dispose();
					}
					catch(Exception ex) 
					{
						mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sSQL);
					}
					finally
					{
						if (myReader!=null)
							myReader.Close();
						cmd.Dispose();
					}	
					// Column lists are compared and written synchronously, before any procedure
					// work is queued for this database.
					foreach (string sTableName in arList)
					{						
						string [] arrColumns=CrawlColumns(sSqlConnection, sTableName);
						if (arrColumns!=null)
							SaveColumns(sDataBase, sTableName, arrColumns);
					}
					try
					{
						string [] arrProcedures=CrawlProcedures(sSqlConnection);
						if (arrProcedures!=null)
						{
							int workerThreads = 0;
							int completionPortThreads=0;
							foreach (string sProcName in arrProcedures)
							{
								// Throttle: while the pool has one or fewer free worker threads,
								// logs and sleeps five seconds, then checks again before queuing
								// the next item.
								ThreadPool.GetAvailableThreads(out workerThreads,out completionPortThreads);
								mylog.InsertErrorLog("Child:SQL Crawler" , "workerThreads=" + workerThreads.ToString() +  " completionPortThreads=" + completionPortThreads.ToString() );
								while (!(workerThreads>1))
								{
									mylog.InsertErrorLog("Child:SQL Proc Crawler" , "Sleeping....");
									System.Threading.Thread.Sleep(5000);
									ThreadPool.GetAvailableThreads(out workerThreads,out completionPortThreads);
								}
								// Procedure text is read on this thread over the shared
								// connection, and only the index write is handed to the pool, so
								// no pool thread touches the connection.
								string sProcData=CrawlProcedureData(sSqlConnection, sProcName);	
								// ASCII encoding turns each non-ASCII character into '?', so edits
								// that only change such characters leave the checksum unchanged.
								byte[] buf=Encoding.ASCII.GetBytes(sProcData);
								SQLCrawler.compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT );
								int iCrc16=(int)SQLCrawler.compCRC.crctablefast( buf);
								// This path string is the identity key that IsNewDocument matches
								// against the stored path field.
								string path=sDataBase + "=>PROCEDURE->" + sProcName;
								
								bool isNewDoc=IsNewDocument(path, iCrc16, sDataBase, "PROCEDURE", sProcName);

								if (isNewDoc==true)
								{
									GObjectData oData=new GObjectData();
									oData.sDatabaseType="SQL";
									oData.sDatabaseName=sDataBase;
									oData.sObjectType="PROCEDURE";
									oData.sObjectName=sProcName;
									oData.sData=sProcData;
									// Incrementing before queuing ensures the constructor's wait
									// loop counts the item even if the worker has not started yet.
									Interlocked.Increment(ref iQueued);
									ThreadPool.QueueUserWorkItem(new WaitCallback(SaveProcData),oData);
								}
							}
						}
					}
					catch(Exception ex) 
					{
						mylog.InsertErrorLog("Child:SQL Crawler","CrawlProcedures" + ex.Message);
					}
					// Trigger Crawling
					try
					{
						// Triggers use the same throttle, checksum, compare and queue steps as
						// procedures, with path "database=>TRIGGER->name".
						string [] arrTriggers=CrawlTriggers(sSqlConnection);
						if (arrTriggers!=null)
						{ 
							int workerThreads = 0;
							int completionPortThreads=0;
							foreach (string sTriggerName in arrTriggers)
							{
								ThreadPool.GetAvailableThreads(out workerThreads,out completionPortThreads);
								mylog.InsertErrorLog("Child:SQL Crawler" , "workerThreads=" + workerThreads.ToString() +  " completionPortThreads=" + completionPortThreads.ToString() );
								while (!(workerThreads>1))
								{
									mylog.InsertErrorLog("Child:SQL Trigger Crawler" , "Sleeping....");
									System.Threading.Thread.Sleep(5000);
									ThreadPool.GetAvailableThreads(out workerThreads,out completionPortThreads);
								}
								string sTriggerData=CrawlTriggerData(sSqlConnection, sTriggerName);	
								byte[] buf=Encoding.ASCII.GetBytes(sTriggerData);
								SQLCrawler.compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT );
								int iCrc16=(int)SQLCrawler.compCRC.crctablefast( buf);
								string path=sDataBase + "=>TRIGGER->" + sTriggerName;
								bool isNewDoc=IsNewDocument(path, iCrc16, sDataBase, "TRIGGER", sTriggerName);

								if (isNewDoc==true)
								{
									GObjectData oData=new GObjectData();
									oData.sDatabaseType="SQL";
									oData.sDatabaseName=sDataBase;
									oData.sObjectType="TRIGGER";
									oData.sObjectName=sTriggerName;
									oData.sData=sTriggerData;
									Interlocked.Increment(ref iQueued);
									ThreadPool.QueueUserWorkItem(new WaitCallback(SaveTriggerData),oData);
								}
							}
						}
					}
					catch(Exception ex) 
					{
						mylog.InsertErrorLog("Child:SQL Crawler","CrawlTriggers" + ex.Message);
					}
				
				}
				// Only the last database's table list is left in arList at this point.
				arrStr=(string [])arList.ToArray(typeof(string));
				return arrStr;	
			}
		}
		/// <summary>
		/// Thread-pool callback that builds a procedure document with four stored fields and adds
		/// it to the shared writer. The decrement sits in finally, so iQueued still falls when the
		/// add throws.
		/// </summary>
		private void SaveProcData(object oparam)
		{
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			try
			{
				GObjectData oData=(GObjectData)oparam ;
				string sDBName=oData.sDatabaseName;
				string sProcName=oData.sObjectName;
				string sData=oData.sData; 
				byte[] buf=Encoding.ASCII.GetBytes(sData);
				// The checksum is computed again from the same text, giving the value the crawl
				// loop compared, so the stored crc matches the next run's comparison.
				compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT );
				int iCrc16=(int)compCRC.crctablefast( buf);
				Document doc=new Document();
				// TextField values are analyzed for search, but they are also stored, so
				// IsNewDocument's doc.Get returns the exact original path and crc strings.
				doc.Add( new TextField("text", sData, Field.Store.YES));
				doc.Add( new TextField("path", sDBName + "=>PROCEDURE->" + sProcName, Field.Store.YES));
				doc.Add( new TextField("title", sProcName, Field.Store.YES));
				doc.Add( new TextField("crc", iCrc16.ToString(), Field.Store.YES));
				indexWriter.AddDocument( doc );
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: SaveProcData");
			}
			finally
			{
				Interlocked.Decrement(ref iQueued);

			}
		}
		/// <summary>
		/// Same as SaveProcData, but builds the document with a TRIGGER path.
		/// </summary>
		private void SaveTriggerData(object oparam)
		{
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			try
			{
				GObjectData oData=(GObjectData)oparam ;
				string sDBName=oData.sDatabaseName;
				string sTriggerName=oData.sObjectName;

				string sData=oData.sData; 
				byte[] buf=Encoding.ASCII.GetBytes(sData);
				compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT );
				int iCrc16=(int)compCRC.crctablefast( buf);
				Document doc=new Document();
				doc.Add( new TextField("text", sData, Field.Store.YES));
				doc.Add( new TextField("path", sDBName + "=>TRIGGER->" + sTriggerName, Field.Store.YES));
				doc.Add( new TextField("title", sTriggerName, Field.Store.YES));
				doc.Add( new TextField("crc", iCrc16.ToString(), Field.Store.YES));
				indexWriter.AddDocument( doc );
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: SaveTriggerData");
			}
			finally
			{
				Interlocked.Decrement(ref iQueued);

			}
		}


		private string CrawlProcedureData(SqlConnection sSqlConnection,string sProcName)
		{			
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			string sSQL ="sp_helptext {0}";
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand();   
			System.Data.SqlClient.SqlDataReader myReader=null;  
			string strResult="";
			string strCommand="";
			if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
				sSqlConnection.Open();
			// The formatted text is used only to label error log entries; the command itself is
			// sent with a parameter.
			strCommand= String.Format(sSQL, SQLSafe(sProcName));
			cmd.Connection =sSqlConnection;
			cmd.CommandText ="sp_helptext";
			cmd.CommandType =CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@objname", (object)sProcName ?? DBNull.Value);
			cmd.CommandTimeout =60;
			try
			{	
				myReader = cmd.ExecuteReader();
				while (myReader.Read())
				{
					if (myReader.GetName(0) != "error_num")
					{
						strResult=strResult+ myReader.GetValue(0).ToString() +"<br/>";
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + strCommand);
			}
			finally
			{
				if (myReader!=null)
					myReader.Close();
				cmd.Dispose();
			}	
			return strResult;			
		}
		/// <summary>
		/// Same as CrawlProcedureData, but reads trigger text.
		/// </summary>
		private string CrawlTriggerData(SqlConnection sSqlConnection,string sTriggerName)
		{			
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			string sSQL ="sp_helptext {0}";
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand();   
			System.Data.SqlClient.SqlDataReader myReader=null;  
			string strResult="";
			string strCommand="";
			if (sSqlConnection.State.ToString().ToUpper()=="CLOSED")
				sSqlConnection.Open();
			strCommand= String.Format(sSQL, SQLSafe(sTriggerName));
			cmd.Connection =sSqlConnection;
			cmd.CommandText ="sp_helptext";
			cmd.CommandType =CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@objname", (object)sTriggerName ?? DBNull.Value);
			cmd.CommandTimeout =60;
			try
			{	
				myReader = cmd.ExecuteReader();
				while (myReader.Read())
				{
					if (myReader.GetName(0) != "error_num")
					{
						strResult=strResult+ myReader.GetValue(0).ToString() + "<br/>";
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + strCommand);
			}
			finally
			{
				if (myReader!=null)
					myReader.Close();
				cmd.Dispose();
			}	
			return strResult;			
		}
		/// <summary>
		/// Opens its own connection and reads the database names from master.dbo.sysdatabases in
		/// name order. It returns null when the query yields no rows, and an array (possibly empty)
		/// in every other case. If Open throws, the error propagates to the constructor.
		/// </summary>
		private string[] CrawlDatabaseList()
		{			
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;	
			SqlConnection cnnString=new SqlConnection(sSQLConnectionString);
			string sSQL ="select name " 
				+"from master.dbo.sysdatabases " 
				+"order by name"  ;
  
			System.Data.SqlClient.SqlCommand cmd=new System.Data.SqlClient.SqlCommand(); 

			System.Data.SqlClient.SqlDataReader myReader;  
			string [] arrStr=null;
			if (cnnString.State.ToString().ToUpper()=="CLOSED")
				cnnString.Open();
			cmd.Connection =cnnString;
			cmd.CommandText =sSQL;
			cmd.CommandTimeout =60;

			System.Collections.ArrayList arList=new System.Collections.ArrayList(); 
			try
			{	
				myReader = cmd.ExecuteReader();
				if (!myReader.HasRows)
				{
					myReader.Close();
					return arrStr;
				}
				while (myReader.Read())
				{
					if (myReader.GetName(0) != "error_num")
					{
						arList.Add(myReader.GetValue(0).ToString());
					}
				}
				myReader.Close();
				myReader.Dispose();
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: " + sSQL);
			}
			finally
			{
				cmd.Dispose();
			}	
			cnnString.Close();
			cnnString.Dispose();
			arrStr=(string [])arList.ToArray(typeof(string));
			return arrStr;			
		}
		/// <summary>
		/// Builds "Table Structure:&lt;br/&gt;" followed by each column name and "&lt;br/&gt;". For
		/// example, Id and Name give "Table Structure:&lt;br/&gt;Id&lt;br/&gt;Name&lt;br/&gt;". It
		/// checksums that text and adds the document on the calling thread only when IsNewDocument
		/// returns true.
		/// </summary>
		private void SaveColumns(string sDatabaseName,string sTableName,string[] arrColumns)
		{	
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass=System.Diagnostics.ProcessPriorityClass.Idle;
			try
			{
				string sData="Table Structure:<br/>";
				foreach (string col in arrColumns)
				{
					sData=sData+col +"<br/>";
				}
		
				byte[] buf=Encoding.ASCII.GetBytes(sData);
				compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT );
				int iCrc16=(int)compCRC.crctablefast( buf);
				string path=sDatabaseName + "=>TABLE->" + sTableName;

				bool isNewDoc=IsNewDocument(path, iCrc16, sDatabaseName, "TABLE", sTableName);

				if (isNewDoc==true)
				{
					Document doc=new Document();
					doc.Add( new TextField("text", sData, Field.Store.YES));
					doc.Add( new TextField("path", sDatabaseName + "=>TABLE->" + sTableName, Field.Store.YES));
					doc.Add( new TextField("title", sTableName, Field.Store.YES));
					doc.Add( new TextField("crc", iCrc16.ToString(), Field.Store.YES));
					indexWriter.AddDocument( doc );
				}
			}
			catch(Exception ex) 
			{
				mylog.InsertErrorLog(ex.Message,"SQLCrawler: SaveColumns " + sTableName);
			}
			finally
			{

			}
		}

		/// <summary>
		/// Scans the snapshot from docID 0 to MaxDoc-1 and stops at the first document whose stored
		/// path equals path. A matching crc returns false so the caller skips the object. A
		/// different crc deletes that document and returns true so the caller adds a replacement.
		/// If no path matches, it returns true. For example, a stored crc of "4660" and an iCrc16
		/// of 4660 give false.
		/// </summary>
		private bool IsNewDocument(string path, int iCrc16, string sDBName, string sObjectType,string sObjectName)
		{
			bool bResult=true;
			if (indexReader.MaxDoc>0)
			{
				for (int idx=0; idx < indexReader.MaxDoc; idx++)
				{				
					Document doc = indexReader.Document(idx);
					string DocPath=doc.Get("path");
					if (DocPath==path)
					{
						string sCrc=doc.Get("crc");
						if(iCrc16.ToString()!=sCrc)
						{
							// The deletion targets the docID in the snapshot reader, and the
							// writer applies it alongside the replacement document.
							indexWriter.TryDeleteDocument(indexReader, idx);
						}
						else
						{
							
							bResult=false;
						}
						break;
					}
				}
			}
			return bResult;
		}
		/// <summary>
		/// Turns null, blank or the word "null" (any case) into the literal NULL; otherwise it
		/// trims the text, doubles each single quote and wraps it in quotes. For example, " a'b "
		/// becomes "'a''b'".
		/// </summary>
		private string SQLSafe(string str)
		{
			if (str == null ) return "NULL";
			if (str.Trim() == "") return "NULL";
			if (str.Trim().ToUpper() == "NULL")return "NULL";
			return "'" + str.Trim().Replace("'", "''") + "'";
		}

	}
}
