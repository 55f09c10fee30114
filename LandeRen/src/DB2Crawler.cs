/*
 * Crawls the catalog of one DB2 database into a local Lucene full-text index, doing all of the
 * work inside the constructor. It lists user tables, views, procedures, packages, functions and
 * triggers from the syscat views, fetches each object's text (or a table's column list), and
 * checksums it with CRCTool. IsNewDocument compares that checksum with the document already
 * indexed under the same path, so unchanged objects are skipped and changed ones are replaced. New
 * or changed objects go to thread-pool work items that add them to the shared IndexWriter. The
 * iQueued counter tracks these items so the constructor can wait for all of them before merging
 * and closing the index.
 */
using System;
using System.Collections;
using System.Data;
using Lucene.Net.Documents;
using System.IO;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Text;
using System.Threading;
using IBM.Data.DB2;
using Communication.IO.Tools;
using Lucene.Net.Index;

namespace LandeRen
{
    class DB2Crawler
    {
        /// <summary>
        /// Shared error log, created in the constructor before any crawl method runs; every method
        /// here logs through it.
        /// </summary>
        public static LogErrors mylog;
        /// <summary>
        /// One checksum object shared by the crawl thread and the pool work items; each use calls
        /// Init with CRC_CCITT before crctablefast.
        /// </summary>
        public static CRCTool compCRC = new CRCTool();
        private string pathIndex;
        /// <summary>
        /// Writer shared with the pool threads running SaveObjectData; it is disposed only after
        /// iQueued has returned to zero.
        /// </summary>
        private IndexWriter indexWriter;
        private Lucene.Net.Store.Directory directory;
        /// <summary>
        /// Near-real-time reader opened once from the writer and scanned by IsNewDocument, so it
        /// shows the index as it was at startup, not documents added during this crawl.
        /// </summary>
        private IndexReader indexReader;
        /// <summary>
        /// Number of SaveObjectData items queued but not yet finished; changed only through
        /// Interlocked and read with VolatileRead, because pool threads decrement it.
        /// </summary>
        private int iQueued = 0;

        public string sDB2DatabaseName = "";
        public string sDB2ConnectionString = "";

        /// <summary>
        /// Runs the whole crawl: it opens the index, lists and saves each kind of object, then
        /// waits for the queued saves and closes the index. Construction returns only when the
        /// crawl is done.
        /// </summary>
        public DB2Crawler(string sDBName, string sConnectionString)
        {
            // Idle priority applies to the whole process, not just this thread; every method here
            // sets it again.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            pathIndex = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");
            // Any entry in the index folder means an existing index to append to; an empty folder
            // gets a fresh index created.
            string[] arrFS = Directory.GetFileSystemEntries(pathIndex);
            if (arrFS.Length > 0)
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.APPEND });
            else
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.CREATE });
            directory = indexWriter.Directory;
            // The second argument applies pending deletes when the reader is opened.
            indexReader = DirectoryReader.Open(indexWriter, true);
            try
            {
                    sDB2DatabaseName = sDBName;
                    sDB2ConnectionString = sConnectionString;

                    mylog = new LogErrors();

                    // Tables get their own loop because a table's indexed text is its column list
                    // from GetDB2TableData, not a stored object body.
                    DataSet dsTables = CrawlDB2Tables();
                    DateTime dTimeNow = DateTime.Now;
                    string sObjectType, sObjectName;
                    string[] arrColumns;
                    try
                    {
                        // An exception in this loop ends only the table pass; this inner catch
                        // lets views and the other kinds still be crawled.
                        if (dsTables != null)
                        {
                            foreach (DataRow drTables in dsTables.Tables["TablesData"].Rows)
                            {
                                // Column 0 is the schema and column 1 the name, in the order
                                // CrawlDB2Tables selects them; only the name is used further.
                                sObjectType = drTables.ItemArray.GetValue(0).ToString();
                                sObjectName = drTables.ItemArray.GetValue(1).ToString();
                                arrColumns = GetDB2TableData(sObjectName);
                                SaveColumns(sDB2DatabaseName, sObjectName, arrColumns);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        mylog.InsertErrorLog(e.Message, "DB2Crawler: dsTables.Tables[\"TablesData\"].Rows");
                    }


                    // Each name passed to StartWork must equal the DataSet table name its Crawl
                    // method fills, because StartWork both looks up the rows and derives the
                    // object type from it.
                    DataSet dsViews = CrawlDB2Views();
                    StartWork(dsViews, "DB2Views", sDB2DatabaseName);
                    DataSet dsProcedures = CrawlDB2Procedures();
                    StartWork(dsProcedures, "DB2Procedures", sDB2DatabaseName);
                    DataSet dsPackages = CrawlDB2Packages();
                    StartWork(dsPackages, "DB2Packages", sDB2DatabaseName);
                    DataSet dsFunctions = CrawlDB2Functions();
                    StartWork(dsFunctions, "DB2Functions", sDB2DatabaseName);
                    DataSet dsTriggers = CrawlDB2Triggers();
                    StartWork(dsTriggers, "DB2Triggers", sDB2DatabaseName);
            }
            catch (Exception e)
            {
                mylog.InsertErrorLog(e.Message, "DB2Crawler: " + sDBName);
            }
            finally
            {
                    while (Thread.VolatileRead(ref iQueued) > 0) Thread.Sleep(100);
                    // Merges the index down to one segment before closing; this runs after the
                    // wait above even when the crawl failed.
                    indexWriter.ForceMerge(1);
                indexWriter.Dispose();
                indexReader.Dispose();
            }
        }

        /// <summary>
        /// Lists the rows for one object kind and queues an index save for each new or changed
        /// object. Fetching the text and computing the checksum run on the calling thread; only the
        /// AddDocument step goes to the pool.
        /// </summary>
        private void StartWork(DataSet dsObjects, string sTableName, string sDatabaseName)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            string sObjectType, sObjectName, sData;
            byte[] bData;
            int iObjectCRC;
            string sObjectPath;
            GObjectData objData;
            try
            {
                if (dsObjects != null)
                {
                    foreach (DataRow drObjects in dsObjects.Tables[sTableName].Rows)
                    {
                        int workerThreads = 0;
                        int completionPortThreads = 0;
                        // Throttle: before each object, it sleeps in 5-second steps while at most
                        // one pool worker thread is free, so no new save is queued in that state.
                        ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                        // Thread counts are written through the error log on every row.
                        mylog.InsertErrorLog("DB2 Crawler", "workerThreads=" + workerThreads.ToString() + " completionPortThreads=" + completionPortThreads.ToString());
                        while (workerThreads <= 1)
                        {
                            mylog.InsertErrorLog("Child:DB2 Crawler", "Sleeping....");
                            System.Threading.Thread.Sleep(5000);
                            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                        }
                        // Drops the "DB2" prefix and the trailing "s": "DB2Packages" has length
                        // 11, so Substring(3, 7) gives "Package", upper-cased to "PACKAGE", which
                        // must match a case in GetDB2ObjectData.
                        sObjectType = sTableName.Substring(3, sTableName.Length - 4).ToUpper(); // "DB2Views" -> "VIEW"
                        // Column 1 holds the object name; the schema in column 0 is not used.
                        sObjectName = drObjects.ItemArray.GetValue(1).ToString();
                        sData = GetDB2ObjectData(sObjectType, sObjectName);
                        // ASCII encoding replaces each non-ASCII character with '?', so texts that
                        // differ only in such characters get the same checksum.
                        bData = Encoding.ASCII.GetBytes(sData);
                        compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                        iObjectCRC = (int)compCRC.crctablefast(bData);
                        // The path identifies an index document, e.g. "SAMPLE=>PROCEDURE->MYPROC";
                        // SaveObjectData rebuilds it in the same format so later crawls can match
                        // it.
                        sObjectPath = sDatabaseName + "=>" + sObjectType + "->" + sObjectName;
                        if (IsNewDocument(sObjectPath, iObjectCRC, sDatabaseName, sObjectType, sObjectName))
                        {
                            objData = new GObjectData();
                            objData.sDatabaseType = "DB2";
                            objData.sDatabaseName = sDatabaseName;
                            objData.sObjectType = sObjectType;
                            objData.sObjectName = sObjectName;
                            objData.sData = sData;
                            // The counter is raised before queueing so the constructor's wait
                            // cannot see zero while this item is still pending.
                            Interlocked.Increment(ref iQueued);
                            ThreadPool.QueueUserWorkItem(new WaitCallback(SaveObjectData), objData);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mylog.InsertErrorLog("DB2 Crawler", "StartWork " + e.Message);
            }
        }
        //-----------------------------------
        private DataSet CrawlDB2Tables()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Returns a DataSet with a "TablesData" table of (schema, name) rows for tables
            // outside the listed system schemas, ordered by schema and name. If the open or the
            // fill fails, it logs and returns the DataSet without that table; the caller's Tables
            // lookup then gives null, and the resulting exception is caught and logged there.
            DataSet ds = new DataSet("TablesData");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select tabschema, tabname from syscat.tables where tabschema not in ('SYSCAT','SYSIBM', 'SYSSTAT', 'SYSTOOLS') order by tabschema, tabname ";
            try
            {
                // A new connection starts in the Closed state, so this check opens it; the compare
                // is against the upper-cased ConnectionState name.
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "TablesData");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private DataSet CrawlDB2Views()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Same pattern as CrawlDB2Tables, for views outside the SYSCAT, SYSIBM and SYSSTAT
            // schemas; StartWork looks up the table "DB2Views".
            DataSet ds = new DataSet("DB2Views");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select viewschema, viewname from syscat.VIEWS where viewschema not in ('SYSCAT','SYSIBM','SYSSTAT') ";
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "DB2Views");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private DataSet CrawlDB2Procedures()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Same pattern as CrawlDB2Tables, for procedures outside the SYSPROC, SQLJ, SYSFUN and
            // SYSIBM schemas.
            DataSet ds = new DataSet("DB2Procedures");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select procschema, procname from syscat.PROCEDURES where procschema not in ('SYSPROC','SQLJ', 'SYSFUN', 'SYSIBM') ";
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "DB2Procedures");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private DataSet CrawlDB2Packages()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Same pattern, for packages outside the NULLID schema.
            DataSet ds = new DataSet("DB2Packages");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select pkgschema, pkgname from syscat.PACKAGES where pkgschema not in ('NULLID') ";
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "DB2Packages");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private DataSet CrawlDB2Functions()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Same pattern, for functions outside the SYSFUN and SYSPROC schemas.
            DataSet ds = new DataSet("DB2Functions");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select funcschema, funcname from syscat.FUNCTIONS where funcschema not in ('SYSFUN','SYSPROC') ";
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "DB2Functions");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private DataSet CrawlDB2Triggers()
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Same pattern, for triggers outside the SYSTOOLS schema.
            DataSet ds = new DataSet("DB2Triggers");
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            string sqlstr = "select trigschema, trigname from syscat.TRIGGERS where trigschema not in ('SYSTOOLS') ";
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            DB2DataAdapter da = new DB2DataAdapter(sqlstr, conn);
            try
            {
                da.Fill(ds, "DB2Triggers");
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return ds;
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
            return ds;
        }
        //-----------------------------------
        private string GetDB2ObjectData(string sObjectType, string sObjectName)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Returns the object's stored text as each matching row's first column followed by
            // "<br/>", so two rows "A" and "B" give "A<br/>B<br/>". It returns an empty string if
            // the open or execute fails or no row matches.
            string sqlstr = "";
            switch (sObjectType)
            {
                case "TRIGGER":
                    // Each query matches on the name alone, with no schema, so rows for same-named
                    // objects in all schemas are concatenated; for packages the selected column is
                    // func_path.
                    sqlstr = @"select text from syscat.TRIGGERS where trigname=?";
                    break;
                case "FUNCTION":
                    sqlstr = @"select body from syscat.FUNCTIONS where funcname=?";
                    break;
                case "PROCEDURE":
                    sqlstr = @"select text from syscat.PROCEDURES where procname=?";
                    break;
                case "PACKAGE":
                    sqlstr = @"select func_path from syscat.PACKAGES where pkgname=?";
                    break;
            }

            string str = "";
            DB2Command cmd = new DB2Command();
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);
            // The single parameter binds by position to the one "?" marker; SQLSafe trims the
            // name, or turns a blank or "NULL" name into DBNull, which matches no row.
            cmd.Parameters.Add(new DB2Parameter("name", SQLSafe(sObjectName)));
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return str;
            }
            cmd.Connection = conn;
            cmd.CommandText = sqlstr;
            DB2DataReader dr;
            try
            {
                dr = cmd.ExecuteReader();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                conn.Close();
                conn.Dispose();
                return str;
            }
            // With no rows, the reader and connection are closed and "" is returned.
            if (!dr.HasRows)
            {
                dr.Close();
                conn.Close();
                conn.Dispose();
                return str;
            }
            while (dr.Read())
            {
                str = str + dr.GetValue(0).ToString() + "<br/>";
            }

            dr.Close();
            conn.Close();
            conn.Dispose();
            return str;
        }
        //-----------------------------------
        private string[] GetDB2TableData(string sTableName)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            // Returns the table's column names in reader order, or null if the open or query fails
            // or no row matches. SaveColumns then throws on the null array and logs it, so that
            // table is not indexed.
            string sqlstr = @"select colname from syscat.columns where tabname = ?";
            string[] retStr = null;

            DB2Command cmd = new DB2Command();
            DB2Connection conn = new DB2Connection(sDB2ConnectionString);

            cmd.Parameters.Add(new DB2Parameter("name", SQLSafe(sTableName)));
            try
            {
                if ((conn.State).ToString().ToUpper() == "CLOSED")
                    conn.Open();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                return retStr;
            }
            cmd.Connection = conn;
            cmd.CommandText = sqlstr;
            DB2DataReader dr;
            try
            {
                dr = cmd.ExecuteReader();
            }
            catch (DB2Exception db2ex)
            {
                mylog.InsertErrorLog(db2ex.Message, "DB2Crawler: " + sqlstr);
                conn.Close();
                conn.Dispose();
                return retStr;
            }
            if (!dr.HasRows)
            {
                dr.Close();
                conn.Close();
                conn.Dispose();
                return retStr;
            }
            ArrayList arrStr = new ArrayList();
            while (dr.Read())
            {
                arrStr.Add(dr.GetValue(0).ToString());
            }

            dr.Close();
            conn.Close();
            conn.Dispose();
            // The ArrayList is copied into a typed string array.
            retStr = (string[])arrStr.ToArray(typeof(string));
            return retStr;
        }

        //-----------------------------------
        private bool IsNewDocument(string path, int iCrc16, string sDBName, string sObjectType, string sObjectName)
        {
            // Decides whether an object must be (re)indexed by scanning every document id in the
            // startup reader for a stored "path" equal to path. The same path with the same
            // checksum returns false. The same path with a different checksum deletes the old
            // document through the writer and returns true, so a replacement is queued. No match
            // returns true.
            bool bRetVal = true;
            if (indexReader.MaxDoc > 0)
            {
                // The scan is linear in the index size, and each crawled object costs one full
                // scan.
                for (int docId = 0; docId < indexReader.MaxDoc; docId++)
                {
                    Document doc = indexReader.Document(docId);
                    string _path = doc.Get("path");
                    if (_path == path)
                    {
                        string _crc16 = doc.Get("crc");
                        // The checksum is compared as its decimal string, the form SaveObjectData
                        // stores in the "crc" field.
                        if (iCrc16.ToString() != _crc16)
                        {
                            indexWriter.TryDeleteDocument(indexReader, docId);
                        }
                        else
                        {
                            bRetVal = false;
                        }
                        // Stops at the first document with this path.
                        break;
                    }
                }
            }
            return bRetVal;
        }

        //-----------------------------------
        private void SaveColumns(string sDBName, string sTableName, string[] arrColumns)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            try
            {
                // Example: columns ID and NAME give "Table Structure:<br/>ID<br/>NAME<br/>"; this
                // whole string is both the checksum input and the indexed text.
                string _strToSave = "Table Structure:<br/>";
                foreach (string sCol in arrColumns)
                {
                    _strToSave = _strToSave + sCol + "<br/>";
                }
                byte[] bData = Encoding.ASCII.GetBytes(_strToSave);
                compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                int iCRC = ((int)compCRC.crctablefast(bData));
                // E.g. "SAMPLE=>TABLE->ORDERS", the same path format that SaveObjectData stores.
                string sPath = sDBName + "=>TABLE->" + sTableName;
                if (IsNewDocument(sPath, iCRC, sDBName, "TABLE", sTableName))
                {
                    GObjectData objData = new GObjectData();
                    // StartWork sets this to "DB2"; SaveObjectData does not read it.
                    objData.sDatabaseType = "TABLE";
                    objData.sDatabaseName = sDBName;
                    objData.sObjectType = "TABLE";
                    objData.sObjectName = sTableName;
                    objData.sData = _strToSave;
                    Interlocked.Increment(ref iQueued);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SaveObjectData), objData);
                }
            }
            catch (Exception e)
            {
                mylog.InsertErrorLog(e.Message, "DB2Crawler: SaveColumns " + sTableName);
            }
            finally
            {
            }
        }
        //-----------------------------------
        private void SaveObjectData(object oparam)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            try
            {
                // Pool work item: turns one GObjectData into a Lucene document and adds it to the
                // shared writer.
                GObjectData objData = (GObjectData)oparam;
                string _sDBName = objData.sDatabaseName;
                string _sObjType = objData.sObjectType;
                string _sObjName = objData.sObjectName;
                string _sData = objData.sData;
                byte[] bData = Encoding.ASCII.GetBytes(_sData);
                // Recomputes the checksum from the same ASCII bytes the caller checked, so the
                // stored "crc" equals the value IsNewDocument compared.
                compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                int iCRC = ((int)compCRC.crctablefast(bData));
                Document doc = new Document();
                // All four fields are stored, which lets IsNewDocument read "path" and "crc" back
                // with doc.Get.
                doc.Add(new TextField("text", _sData, Field.Store.YES));
                doc.Add(new TextField("path", _sDBName + "=>" + _sObjType + "->" + _sObjName, Field.Store.YES));
                doc.Add(new TextField("title", _sObjName, Field.Store.YES));
                doc.Add(new TextField("crc", iCRC.ToString(), Field.Store.YES));
                indexWriter.AddDocument(doc);
            }
            catch (Exception e)
            {
                mylog.InsertErrorLog(e.Message, "DB2Crawler: SaveObjectData");
            }
            finally
            {
                // The decrement runs in finally, so the constructor's wait ends even when the cast
                // or AddDocument throws.
                Interlocked.Decrement(ref iQueued);
            }
        }
        //-----------------------------------
        private object SQLSafe(string str)
        {
            // Example: " Orders " becomes "Orders"; null, "   " and " null " all become
            // DBNull.Value.
            if (str == null)
                return DBNull.Value;
            if (str.Trim() == "")
                return DBNull.Value;
            if (str.Trim().ToUpper() == "NULL")
                return DBNull.Value;
            return str.Trim();
        }

//-----------------------------------
    }
}
