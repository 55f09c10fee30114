/*
 * Crawls a folder tree from a given root and adds the text of files matching the supplied patterns
 * to a Lucene index kept under the common application data folder. The constructor opens an
 * IndexWriter and an IndexReader on the same index, runs the recursive walk, then optimizes and
 * closes both. For each file, addFile reads the text and checksums it. IsNewDocument
 * then uses the reader to decide whether the stored copy is current, and new or changed files go
 * to the thread pool, where SaveFileData adds them through the shared writer.
 */
using Communication;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Communication.IO.Tools;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Utility;
using System.Security.Principal;
using System.Text;

namespace LandeRen
{
    public class CodeCrawler
    {
        string[] patterns;
        public static LogErrors mylog;
        string pathIndex;
        IndexWriter indexWriter;
        Lucene.Net.Store.Directory directory;
        IndexReader indexReader;
        int iQueued = 0;

        public static CRCTool compCRC = new CRCTool();
        UserInfo ui = new UserInfo();
        public CodeCrawler(string sDrive, string[] arrExt)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;

            // The index folder must already exist: GetFileSystemEntries throws if it does not, and
            // an empty folder is what selects creating a fresh index below.
            pathIndex = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");

            string[] fileEntries = Directory.GetFileSystemEntries(pathIndex);

            // The OpenMode is the create flag: APPEND adds to the index already on disk, and
            // CREATE starts a new one in the empty folder.
            if (fileEntries.Length > 0)
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.APPEND });
            else
                indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(pathIndex), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.CREATE });


            directory = indexWriter.Directory;
            // The reader is a snapshot of the index as opened here; IsNewDocument checks paths and
            // checksums against it and deletes stale entries through it.
            indexReader = DirectoryReader.Open(indexWriter, true);

            mylog = new LogErrors();
            
            patterns = arrExt;
            

            // An IOException from the walk ends the crawl without a message, but the finally block
            // still optimizes and closes the writer and reader, also when the root is not a valid path.
            try
            {
                DirectoryInfo di = new DirectoryInfo(Path.GetFullPath(sDrive));
                addFolder(di);
            }
            catch (IOException)
            {
            }
            finally
            {
                while (Thread.VolatileRead(ref iQueued) > 0) Thread.Sleep(100);
                indexWriter.ForceMerge(1);
                indexWriter.Dispose();
                indexReader.Dispose();
            
            }
        }

        private void addFolder(DirectoryInfo directory)
        {
            // These hold the currently available pool threads, refreshed by GetAvailableThreads
            // before each file and each subfolder.
            int workerThreads = 0;
            int completionPortThreads = 0;
            
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;

            mylog.WriteLine("CodeCrawler: " + directory.FullName);
            // Each pattern goes to DirectoryInfo.GetFiles as a file-name wildcard matched only in
            // this folder; subfolders are reached by the recursion below.
            foreach (string pattern in patterns)
            {
                FileInfo[] files = directory.GetFiles(pattern);
                foreach (FileInfo file in files)
                {
                    ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                    mylog.InsertErrorLog("Child:Code Crawler", "workerThreads="+workerThreads.ToString() + " completionPortThreads=" +completionPortThreads.ToString());
                        // While one or no worker threads are free, it logs and sleeps in 5-second
                        // steps, re-reading the count, so queued saves can drain before another
                        // file is read.
                        while (!(workerThreads > 1))
                            {
                                mylog.InsertErrorLog("Child:Code Crawler", "Sleeping....");
                                Thread.Sleep(5000);
                                ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                            }
                    // A name with a leading tilde is skipped before the file is opened, so such
                    // files never reach the index.
                    if (file.Name.StartsWith("~")) 
                    {
                        continue;
                    }
                   // A failure on one file, such as a locked or unreadable file, is logged and the
                   // loop continues with the next file.
                   try
                    {
                        addFile(file.FullName);
                        
                    }
                    catch (Exception e)
                    {
                        mylog.WriteLine("CodeCrawler: Exception: " + e.Message);
                    }
                } 
            }


            //Find all sub directories

            DirectoryInfo[] dis = directory.GetDirectories();

            // Subfolders are walked depth-first after this folder's files; any exception from a
            // subtree is swallowed, so its siblings are still visited.
            foreach (DirectoryInfo di in dis)
            {
                ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                mylog.InsertErrorLog("Child:Code Crawler", "workerThreads=" + workerThreads.ToString() + " completionPortThreads=" + completionPortThreads.ToString());
                while (!(workerThreads > 1))
                {
                    mylog.InsertErrorLog("Child:Code Crawler", "Sleeping....");
                    Thread.Sleep(5000);
                    ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                }
                try
                {
                   
                    // DoEvents pumps pending window messages between folders so a hosting form
                    // stays responsive during a long walk.
                    Application.DoEvents();
                    addFolder(di);
                }
               catch
                {
                }


            }

        }

        private void addFile(string path)
        {

            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;

            string FileName = Path.GetFileName(path);
            

            
            
            // The whole file is read as one string, so its full text is held in memory here and
            // again in the queued work item.
            string s;
            using (StreamReader reader = new StreamReader(path))
            {
                s = reader.ReadToEnd();
            }

            // Characters outside ASCII become question marks in these bytes, so the CRC-CCITT
            // value reflects the ASCII view of the text; the result is cast to int to match the
            // stored string form.
            byte[] buf = Encoding.ASCII.GetBytes(s);
            compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
            int iCrc = (int)compCRC.crctablefast(buf);


            // Only new or changed files are queued, carrying the file name, the full path and the
            // text for SaveFileData.
            if (IsNewDocument(path, iCrc, FileName, "FILE", path))
            {
                GObjectData data = new GObjectData();
                
                data.sDatabaseType = "FILE";
                data.sDatabaseName = FileName;
                data.sObjectType = "";
                data.sObjectName = path;
                data.sData = s;

                Interlocked.Increment(ref iQueued);
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.SaveFileData), data);
            }


        }


        /// <summary>
        /// Scans every document slot for an exact match on the stored path field, considering only
        /// the first match. Example: stored crc "4660" and iCrc16 4660 give equal strings, so it
        /// returns false; any other value deletes that entry and returns true, as does a path with
        /// no entry.
        /// </summary>
        private bool IsNewDocument(string path, int iCrc16, string sDBName, string sObjectType, string sObjectName)
        {

            bool bAdd = true;

            if (indexReader.MaxDoc > 0)
            {

                for (int i = 0; i < indexReader.MaxDoc; i++)
                {
                    Document doc = indexReader.Document(i);

                    string strPath = doc.Get("path");

                    if (strPath == path)
                    {
                        string strCrc = doc.Get("crc");

                        if (iCrc16.ToString() != strCrc)
                        {

                            indexWriter.TryDeleteDocument(indexReader, i);

                        }
                        else
                        {
                            bAdd = false;
                        }

                        break;
                    }
                }
            }
            return bAdd;
        }



        /// <summary>
        /// Runs on a pool thread and recomputes the checksum from the same text, so the crc field
        /// equals the value IsNewDocument compared; any exception drops the document and is logged.
        /// </summary>
        private void SaveFileData(Object oparam)
        {

            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;

            try
            {

                GObjectData data = (GObjectData)oparam;

                string sDBName = data.sDatabaseName;
                string sObjName = data.sObjectName;
                string sData = data.sData;

                byte[] buf = Encoding.ASCII.GetBytes(sData);
                compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                int iCrc = (int)compCRC.crctablefast(buf);

                Document doc = new Document();


                doc.Add(new TextField("text", sData,
                     Field.Store.YES));


                // All four fields are stored so a later crawl can read path and crc back from the
                // index.
                doc.Add(new TextField("path", sObjName,//path
                        Field.Store.YES));

                doc.Add(new TextField("title", sDBName,
                        Field.Store.YES));

                doc.Add(new TextField("crc", iCrc.ToString(),
                        Field.Store.YES));


                indexWriter.AddDocument(doc);

            }
            catch (Exception e)
            {
                mylog.WriteLine("CodeCrawler: Exception: " + e.Message);
            }
            finally
            {
                Interlocked.Decrement(ref iQueued);
                
            }
        }

    }

}
