/*
 * Crawls the connected Oracle user's schema into a Lucene index, with all the work done inside the
 * OracleCrawler constructor. The constructor opens an IndexWriter and an IndexReader on the same
 * folder. It builds one document per table from the table's column names, and one per procedure,
 * trigger, function or package from its source text. IsNewDocument finds an item's stored document
 * by its "DB=>TYPE->NAME" path and compares checksums: a changed item has its old document deleted
 * and re-added through the writer. Table documents are written inline, while
 * object documents are queued to the thread pool. The writer is optimized and both handles are
 * closed at the end.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Data.OracleClient;
using Lucene.Net;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;

namespace LandeRen
{
    /// <summary>
    /// Summary description for OracleCrawler.
    /// </summary>
    internal class OracleCrawler
    {
        /// <summary>
        /// Shared logger assigned in the constructor before any crawl method runs; every error path
        /// in the crawler reports through it with the exception message first and a label naming
        /// the failing step or query second.
        /// </summary>
        public static LogErrors mylog;

        /// <summary>
        /// The string path to the index directory to which all Lucene item
        /// documents will be written.
        /// </summary>
        private string pathIndex;

        /// <summary>
        ///  The Lucene IndexWriter object.
        /// </summary>
        private IndexWriter indexWriter;

        /// <summary>
        /// The Lucene Directory object for indexing purposes.
        /// </summary>
        private Lucene.Net.Store.Directory directory;

        /// <summary>
        /// The Lucene IndexReader object.
        /// </summary>
        private IndexReader indexReader;
        private int iQueued = 0;

        /// <summary>
        /// Copied from the constructor argument and used as the database part of every document
        /// path and of each GObjectData passed to the thread pool.
        /// </summary>
        public string sOracleDatabaseName = "";

        /// <summary>
        /// Every query method opens its own connection from this string and disposes it before
        /// returning.
        /// </summary>
        public string sOracleConnectionString = "";

		/// <summary>
		/// One static checksum tool shared by the constructor loop and SaveObjectData; each use
		/// calls Init with CRC_CCITT before crctablefast, and that order must hold for every new
		/// caller.
		/// </summary>
		static public Communication.IO.Tools.CRCTool compCRC = new Communication.IO.Tools.CRCTool();

        /// <param name="sDBName"></param>
        /// <param name="sConnectionString"></param>
        public OracleCrawler(string sDBName, string sConnectionString)
        {
            // Set low priority....
            // PriorityClass applies to the whole process, so this and the identical lines in each
            // method keep the entire service at idle priority while it crawls.
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            // The index lives in a fixed folder under the machine-wide application data directory.
            // That folder must already exist, because GetFileSystemEntries throws otherwise, and
            // this call sits outside the try.
            pathIndex = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");

            //  Initialize the writer for this directory.  A NEW index is only created
            //  when the index directory is still empty.

            // File[] of the entries located in the file system as represented by
            //  the given abstract pathname.  The y represent those files and folders
            //  within the destination path.
            string[] entries = System.IO.Directory.GetFileSystemEntries(pathIndex);
            // The OpenMode decides whether a new index is created. It is CREATE
            // only when the folder has no entries, so an existing index is opened for appending
            // and is never wiped.
            if (entries.Length > 0)
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.APPEND });
            else
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.CREATE });

            // Create the Lucene index directory object.  false - since we don't want to delete or create directory.
            directory = indexWriter.Directory;

            // Open a Lucene IndexReader object to all the delete on documents existing within the Index system
            //  in regards to items that have been deleted - should they exist.
            indexReader = DirectoryReader.Open(indexWriter, true);

            // An exception that escapes the two inner blocks is logged here; the finally still
            // optimizes and closes the index either way.
            try
            {
                sOracleDatabaseName = sDBName;
                sOracleConnectionString = sConnectionString;
                mylog = new LogErrors();

                // Get all tables of this Oracle user
                System.Data.DataSet dsTables = CrawlOracleTables();

                try
                {
                    string sTableName = "";
                    if (dsTables != null)
                    {
                        // When CrawlOracleTables fails, the returned DataSet has no "TablesData"
                        // table. The Rows access then throws, the catch below logs it, and no
                        // table is indexed.
                        foreach (DataRow drRow in dsTables.Tables["TablesData"].Rows)
                        {
                            // Column 0 is table_name, the only column the user_tables query
                            // selects.
                            sTableName = drRow.ItemArray.GetValue(0).ToString();
                            // Get the columns for this table
                            string[] arrColumns = GetOracleTableData(sTableName);
                            // GetOracleTableData returns null on failure or when the table has no
                            // columns; SaveColumns logs that case in its own catch, so the loop
                            // continues with the next table.
                            SaveColumns(sOracleDatabaseName, sTableName, arrColumns);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One failing table ends the whole table loop, because the try wraps the
                    // foreach rather than each iteration.
                    mylog.InsertErrorLog(ex.Message, "OracleCrawler: dsTables.Tables[\"TablesData\"].Rows");
                }
                finally
                {
                    dsTables.Dispose();
                }

                try
                {
                    // Get all stored procedures, triggers, functions and packages of this Oracle user
                    DataSet dsObjects = CrawlOracleObjects();
                    // Both checks are needed: a failed connection or fill still returns a non-null
                    // DataSet, but one without the "ObjectsData" table.
                    if (dsObjects != null && dsObjects.Tables["ObjectsData"] != null)
                    {
                        foreach (DataRow drRow in dsObjects.Tables["ObjectsData"].Rows)
                        {
                            // worker - Will be set to the number of available worker threads in the thread pool.
                            int worker = 0;
                            // completionPortThreads - Will be set to the number of asynchronous I/O threads
                            //  in the thread pool.
                            int completionPortThreads = 0;
                            // GetAvailableThreads reports the free counts through its out
                            // parameters; the worker count drives the throttle below.
                            ThreadPool.GetAvailableThreads(out worker, out completionPortThreads);
                            mylog.InsertErrorLog("Child:Oracle Crawler", "workerThreads=" + worker.ToString() + " completionPortThreads=" + completionPortThreads.ToString());

                            // Wait for a thread to free up.
                            while (!(worker > 1))
                            {
                                mylog.InsertErrorLog("Child:Oracle Crawler", "Sleeping....");
                                System.Threading.Thread.Sleep(5000);
                                ThreadPool.GetAvailableThreads(out worker, out completionPortThreads);
                            }
                            // Column 0 is object_type and column 1 is object_name, in the order of
                            // the user_objects select.
                            string sObjectType = drRow.ItemArray.GetValue(0).ToString();
                            string sObjectName = drRow.ItemArray.GetValue(1).ToString();
                            string sObjectData = GetOracleObjectData(sObjectType, sObjectName);

                            // Encoding.ASCII turns every character outside 7-bit ASCII into '?',
                            // so the checksum only sees such characters as '?'.
                            byte[] ToBytes = Encoding.ASCII.GetBytes(sObjectData);
                            compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT);
                            // This checksum only decides whether to re-index. SaveObjectData
                            // recomputes the same value from the same text for the document's
                            // "crc" field.
                            int dwCrc16 = (int)compCRC.crctablefast(ToBytes);
                            // "=>" is a seperator characters put in to act as a seperation mark in the path placed inside of the indexed document
                            string sPath = sDBName + "=>" + sObjectType + "->" + sObjectName;

                            // The path must be built exactly as SaveObjectData builds its "path"
                            // field, e.g. "SALES=>PROCEDURE->GET_ORDERS". Otherwise IsNewDocument
                            // never finds the stored document and adds a duplicate on every run.
                            if (IsNewDocument(sPath, dwCrc16, sDBName, sObjectType, sObjectName))
                            {
                                GObjectData oGObjectData = new GObjectData();
                                oGObjectData.sDatabaseType = "ORACLE";
                                oGObjectData.sDatabaseName = sOracleDatabaseName;
                                oGObjectData.sObjectType = sObjectType;
                                oGObjectData.sObjectName = sObjectName;
                                oGObjectData.sData = sObjectData;

                                // The item is written on a pool thread through the shared
                                // indexWriter, while table documents were written synchronously
                                // earlier.
                                Interlocked.Increment(ref iQueued);
                                ThreadPool.QueueUserWorkItem(new WaitCallback(SaveObjectData), oGObjectData);
                            }
                        }
                        dsObjects.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    mylog.InsertErrorLog(ex.Message, "OracleCrawler: CrawlOracleObjects" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                mylog.InsertErrorLog(ex.Message, "OracleCrawler: " + sDBName);
            }
            finally
            {
                //  Optimize writing to the index before closing the IndexWriter object.
                while (Thread.VolatileRead(ref iQueued) > 0) Thread.Sleep(100);
                indexWriter.ForceMerge(1);

                // Optimize merges the index segments before the writer is closed.
                indexWriter.Dispose();
                indexReader.Dispose();
            }
        }

        /// <summary>
        /// Gets all tables available for the connected Oracle user.
        /// </summary>
        private DataSet CrawlOracleTables()
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            // The DataSet is returned even on failure, so callers always get a non-null object and
            // must check for the "TablesData" table themselves.
            DataSet dsDBTables = new DataSet("TablesData");

            // user_tables lists only tables owned by the user the connection string logs in as.
            string sSQL = "select table_name from user_tables ";

            OracleConnection oOracleConnection = new OracleConnection(sOracleConnectionString);

            try
            {
                // A freshly constructed connection is always Closed, so this check always leads to
                // Open.
                if ((oOracleConnection.State).ToString().ToUpper() == "CLOSED")
                    oOracleConnection.Open();
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQL);
                return dsDBTables;
            }

            OracleDataAdapter odaDBTables = new OracleDataAdapter(sSQL, oOracleConnection);
            try
            {
                // Fill creates the "TablesData" table that the constructor's loop reads by name.
                odaDBTables.Fill(dsDBTables, "TablesData");
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQL);
                return dsDBTables;
            }
            finally
            {
                odaDBTables.Dispose();
                oOracleConnection.Close();
                oOracleConnection.Dispose();
            }
            return dsDBTables;
        }

        /// <summary>
        /// Gets all procedures, triggers, functions and packages available for the connected Oracle user.
        /// </summary>
        private DataSet CrawlOracleObjects()
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            DataSet dsDBObjects = new DataSet("ObjectsData");

            // The IN list is widened by the LIKE clause, which also returns 'PACKAGE BODY' rows,
            // so a package's specification and body are indexed as two separate items.
            string sSQL = "select object_type, object_name ";
            sSQL += "FROM user_objects ";
            sSQL += "WHERE (object_type IN ('PROCEDURE', ";
            sSQL += "'TRIGGER','FUNCTION','PACKAGE') ";
            sSQL += "or object_type like '%PACKAGE%') ";
            OracleConnection oOracleConnection = new OracleConnection(sOracleConnectionString);

            try
            {
                // Check to make sure that the connection is open.
                if ((oOracleConnection.State).ToString().ToUpper() == "CLOSED")
                    oOracleConnection.Open();
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQL);
                return dsDBObjects;
            }

            OracleDataAdapter odaDBObjects = new OracleDataAdapter(sSQL, oOracleConnection);
            try
            {
                // Fill names the result table "ObjectsData", matching the name the constructor
                // looks up.
                odaDBObjects.Fill(dsDBObjects, "ObjectsData");
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQL);
                return dsDBObjects;
            }
            finally
            {
                odaDBObjects.Dispose();
                oOracleConnection.Close();
                oOracleConnection.Dispose();
            }
            return dsDBObjects;
        }

        /// <summary>
        /// Gets the source text of a given Oracle object, one line per row.
        /// </summary>
        /// <param name="sObjectType"></param>
        /// <param name="sObjectName"></param>
        private string GetOracleObjectData(string sObjectType, string sObjectName)
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            string sSQL = "";
            // Each type maps to the dictionary view that holds its text: triggers use
            // TRIGGER_BODY, and the others use USER_SOURCE filtered by name and type. Any other
            // type leaves sSQL empty.
            switch (sObjectType)
            {
                case "TRIGGER":
                    sSQL = "select TRIGGER_BODY from USER_TRIGGERS where TRIGGER_NAME={0}";
                    break;
                case "FUNCTION":
                    sSQL = "select TEXT from USER_SOURCE where name={0} and type='FUNCTION'";
                    break;
                case "PROCEDURE":
                    sSQL = "select TEXT from USER_SOURCE where name={0} and type='PROCEDURE'";
                    break;
                case "PACKAGE":
                    sSQL = "select TEXT from USER_SOURCE where name={0} and type='PACKAGE'";
                    break;
                case "PACKAGE BODY":
                    sSQL = "select TEXT from USER_SOURCE where name={0} and type='PACKAGE BODY'";
                    break;
                default:
                    break;
            }

            string sData = "";
            string sSQLDebug = "";
            // SQLSafe quotes the name before it is formatted into the {0} slot; the formatted string
            // is both the executed command text and the log label.
            sSQLDebug = String.Format(sSQL, SQLSafe(sObjectName));
            OracleDataReader odrRows;
            OracleCommand ocCommand = new OracleCommand();
            OracleConnection oOracleConnection = new OracleConnection(sOracleConnectionString);
            try
            {
                // Check to make sure that the connection is open.
                if ((oOracleConnection.State).ToString().ToUpper() == "CLOSED")
                    oOracleConnection.Open();
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQLDebug);
                return sData;
            }

            ocCommand.Connection = oOracleConnection;
            ocCommand.CommandText = sSQLDebug;
            try
            {
                odrRows = ocCommand.ExecuteReader();
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQLDebug);
                oOracleConnection.Close();
                oOracleConnection.Dispose();
                return sData;
            }
            // An object with no source rows yields an empty string, which the constructor still
            // checksums and passes to IsNewDocument.
            if (!odrRows.HasRows)
            {
                oOracleConnection.Close();
                oOracleConnection.Dispose();
                return sData;
            }

            while (odrRows.Read())
            {
                // Each source row is followed by "<br/>", so rows "BEGIN" and "END;" become
                // "BEGIN<br/>END;<br/>". This joined text is both indexed and checksummed.
                sData += odrRows.GetValue(0).ToString() + "<br/>";
            }
            odrRows.Close();
            odrRows.Dispose();
            oOracleConnection.Close();
            oOracleConnection.Dispose();
            return sData;
        }

        /// <summary>
        /// Gets the column names of a given table of the connected Oracle user.
        /// </summary>
        /// <param name="sTableName"></param>
        private string[] GetOracleTableData(string sTableName)
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            // Select the columns for a table.
            string sSQL = "select column_name from USER_TAB_COLUMNS where table_name= {0}";
            string sSQLDebug = "";
            // Stays null on every failure and when no columns are found; only a successful read
            // replaces it with an array.
            string[] arrColumns = null;
            OracleDataReader odrRows;
            OracleCommand ocCommand = new OracleCommand();
            OracleConnection oOracleConnection = new OracleConnection(sOracleConnectionString);
            // The formatted string is both the executed command text and the log label. A table
            // named O'X becomes table_name= 'O''X'.
            sSQLDebug = String.Format(sSQL, SQLSafe(sTableName));
            try
            {
                // Check to make sure that the connection is open.
                if ((oOracleConnection.State).ToString().ToUpper() == "CLOSED")
                    oOracleConnection.Open();
            }
            catch (OracleException oex)
            {
                oOracleConnection.Dispose();
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQLDebug);
                return arrColumns;
            }
            ocCommand.Connection = oOracleConnection;
            ocCommand.CommandText = sSQLDebug;
            try
            {
                odrRows = ocCommand.ExecuteReader();
            }
            catch (OracleException oex)
            {
                mylog.InsertErrorLog(oex.Message, "OracleCrawler: " + sSQLDebug);
                oOracleConnection.Close();
                oOracleConnection.Dispose();
                return arrColumns;
            }
            // A table with no columns returns null instead of an empty array.
            if (!odrRows.HasRows)
            {
                oOracleConnection.Close();
                oOracleConnection.Dispose();
                return arrColumns;
            }

            ArrayList arrColumnData = new ArrayList();
            while (odrRows.Read())
            {
                arrColumnData.Add(odrRows.GetValue(0).ToString());
            }

            odrRows.Close();
            odrRows.Dispose();
            oOracleConnection.Close();
            oOracleConnection.Dispose();

            // The ArrayList collects the names in reader order and is converted to a string array
            // for SaveColumns.
            arrColumns = (string[])arrColumnData.ToArray(typeof(string));
            return arrColumns;
        }

        /// <param name="sDBName"></param>
        /// <param name="sTableName"></param>
        /// <param name="arrColumns"></param>
        private void SaveColumns(string sDBName, string sTableName, string[] arrColumns)
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            try
            {
                // Need to save each columns.
                string sData = "Table Structure:<br/>";
                // If arrColumns is null this foreach throws, the catch logs it, and the table gets
                // no document.
                foreach (string sColumn in arrColumns)
                {
                    sData += sColumn + "<br/>";
                }

                // The text checksummed here is exactly the stored "text" field, so an unchanged
                // column list gives the same value on the next run.
                byte[] ToBytes = Encoding.ASCII.GetBytes(sData);
                compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT);
                int dwCrc16 = (int)compCRC.crctablefast(ToBytes);

                // Tables use the fixed type "TABLE" in the path, e.g. "SALES=>TABLE->EMP", keeping
                // them apart from source objects of the same name.
                string sPath = sDBName + "=>TABLE->" + sTableName;
                if (IsNewDocument(sPath, dwCrc16, sDBName, "TABLE", sTableName))
                {
                    Document doc = new Document();
                    // All four fields are stored, and IsNewDocument reads "path" and "crc" back
                    // from these stored values.
                    doc.Add(new TextField("text", sData, Field.Store.YES));
                    doc.Add(new TextField("path", sDBName + "=>TABLE->" + sTableName, Field.Store.YES));
                    doc.Add(new TextField("title", sTableName, Field.Store.YES));
                    doc.Add(new TextField("crc", dwCrc16.ToString(), Field.Store.YES));
                    indexWriter.AddDocument(doc);
                }
            }
            catch (Exception ex)
            {
                mylog.InsertErrorLog(ex.Message, "OracleCrawler: SaveColumns " + sTableName);
            }
            finally
            {
            }
        }

        /// <param name="oparam"></param>
        private void SaveObjectData(Object oparam)
        {
            // Set low priority....
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;

            try
            {
                // The cast matches the GObjectData the constructor queues; any other argument
                // throws, and the catch logs it.
                GObjectData oGObjectData = (GObjectData)oparam;

                string sDBName = oGObjectData.sDatabaseName;
                string sObjectType = oGObjectData.sObjectType;
                string sObjectName = oGObjectData.sObjectName;
                string sData = oGObjectData.sData;

                byte[] ToBytes = Encoding.ASCII.GetBytes(sData);
                compCRC.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT);
                // Same text and same algorithm as in the constructor, so the stored "crc" equals
                // the value IsNewDocument compared against.
                int dwCrc16 = (int)compCRC.crctablefast(ToBytes);

                Document doc = new Document();
                doc.Add(new TextField("text", sData, Field.Store.YES));

                doc.Add(new TextField("path", sDBName + "=>" + sObjectType + "->" + sObjectName, Field.Store.YES));
                doc.Add(new TextField("title", sObjectName, Field.Store.YES));
                doc.Add(new TextField("crc", dwCrc16.ToString(), Field.Store.YES));
                // Runs on a thread-pool thread through the indexWriter field that the constructor
                // optimizes and closes in its finally.
                indexWriter.AddDocument(doc);
            }
            catch (Exception ex)
            {
                mylog.InsertErrorLog(ex.Message, "OracleCrawler: SaveObjectData");
            }
            finally
            {
                Interlocked.Decrement(ref iQueued);
            }
        }

        /// <param name="path"></param>
        /// <param name="iCrc16"></param>
        /// <param name="sDBName"></param>
        /// <param name="sObjectType"></param>
        /// <param name="sObjectName"></param>
        private bool IsNewDocument(String path, int iCrc16, string sDBName, string sObjectType, string sObjectName)
        {
            // Defaults to true, so an empty index or a path with no match means the caller adds a
            // document.
            bool bIsNewDoc = true;

            if (indexReader.MaxDoc > 0)
            {
                // Scans stored documents in order and stops at the first one whose stored "path"
                // equals the given path, so each call costs up to MaxDoc reads.
                for (int ndx = 0; ndx < indexReader.MaxDoc; ndx++)
                {
                    Document docRec = indexReader.Document(ndx);
                    string sInxPath = docRec.Get("path");

                    if (sInxPath == path)
                    {
                        string sInxCrc = docRec.Get("crc");
                        // The stored checksum is kept as text, so the new value is compared as a
                        // string. For example, stored "4660" with a new 4660 means unchanged; a
                        // new 4661 means changed.
                        if (iCrc16.ToString() != sInxCrc)
                        {
                            // The old document is marked deleted through the writer, and bIsNewDoc
                            // stays true so the caller adds the replacement; the deletion is
                            // committed when the writer closes.
                            indexWriter.TryDeleteDocument(indexReader, ndx);
                        }
                        else
                        {
                            bIsNewDoc = false;
                        }
                        // Only the first matching path is considered, so later documents with the
                        // same path are neither compared nor deleted.
                        break;
                    }
                }
            }
            return bIsNewDoc;
        }

        /// <param name="str"></param>
        /// <returns></returns>
        private string SQLSafe(string str)
        {
            // Null, blank and the word null (any case) all become the unquoted SQL literal NULL,
            // so the {0} comparison becomes "= NULL".
            if (str == null) return "NULL";
            if (str.Trim() == "") return "NULL";
            if (str.Trim().ToUpper() == "NULL") return "NULL";
            // Trims the value, doubles any embedded single quotes and wraps the result in single
            // quotes, e.g. O'NEIL becomes 'O''NEIL'.
            return "'" + str.Trim().Replace("'", "''") + "'";
        }
    }

    /// <summary>
    /// Logging helper created once by the crawler and shared through OracleCrawler.mylog.
    /// </summary>
    public class LogErrors
    {
        /// <summary>
        /// Set to 1 if we want debug messages
        /// </summary>
        public int iDebug = 0;

        public LogErrors()
        {
            // CheckDebugStatus always returns 1, so iDebug is 1 after construction and every
            // iDebug == 1 test below passes.
            iDebug = CheckDebugStatus();
        }

        public int CheckDebugStatus()
        {
            return 1;
        }

        public void WriteLine(string sErrorMsg)
        {
            if (iDebug == 1)
            {
                try
                {
                    Append(sErrorMsg);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The two-argument form is the one every OracleCrawler call site uses, including the
        /// thread-pool status and "Sleeping...." messages.
        /// </summary>
        public void InsertErrorLog(string sErrorMsg, string sErrorProc)
        {
            if (iDebug == 1)
            {
                try
                {
                    Append(sErrorMsg + "\t" + sErrorProc);
                }
                catch (Exception)
                {
                }
            }
        }

        public void InsertErrorLog(string sErrorMsg, string sErrorProc, string sUserId)
        {
            if (iDebug == 1)
            {
                try
                {
                    Append(sErrorMsg + "\t" + sErrorProc + "\t" + sUserId);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Appends one timestamped line to LandeRen.log beside settings.xml; the index folder
        /// stays free of it, since any entry there makes the crawlers open an existing index.
        /// </summary>
        private static void Append(string sLine)
        {
            string sLogFile = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "LandeRen.log");
            lock (typeof(LogErrors))
            {
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + sLine + Environment.NewLine);
            }
        }
    }
}
