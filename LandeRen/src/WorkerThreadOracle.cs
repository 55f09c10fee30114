/*
 * Runs one indexing job on a thread-pool thread and signals an AutoResetEvent when the job ends,
 * whether it succeeded or failed. Start stores the job's GObjectData and queues ThreadCallBack,
 * which chooses the Oracle or SQL routine from sDatabaseType. Each routine splits sData into words
 * and calls sp_AddWordAndData once per word over a SQL Server connection named "phindit" in the
 * executable's configuration. Only the first word's call also carries the full text and its
 * CRC-CCITT checksum. After the words, the routine sleeps for a random time below 2 seconds before
 * the done event is set.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data.Odbc;
using IBM.Data.DB2;
using System.Text;
using System.Text.RegularExpressions;
using Communication;
using Communication.IO.Tools;


namespace LandeRen
{
	public class WorkerThreadOracle
	{    

        /// <summary>
        /// Static, so every instance and pool thread shares one CRC calculator; each computation
        /// calls Init before using it.
        /// </summary>
        public static CRCTool compCRC = new CRCTool();       

		private int _nID;
		/// <summary>
		/// Supplied by the caller, who waits on it to learn when this job has finished.
		/// </summary>
		private AutoResetEvent _JobDoneEvent;
		public GObjectData god;

		public WorkerThreadOracle(int nID,AutoResetEvent oJobDoneEvent) 
		{
			_nID = nID;
			_JobDoneEvent = oJobDoneEvent;
		}

		/// <summary>
		/// Overwrites god before queuing, so starting the same instance again before its callback
		/// finishes changes the data that the callback reads. Returns the result of
		/// QueueUserWorkItem.
		/// </summary>
		public bool Start(GObjectData g)
		{
			god = g;
			return ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadCallBack));
		}

		// Wrapper method for use with thread pool.
		private void ThreadCallBack(Object oNotUsed) 
		{
			Trace.WriteLine(String.Format("  Thread [{0}] starting.", _nID));


			try
			{
                // The type comparison ignores case, and any value other than "ORACLE" takes the
                // SQL path. Exceptions from either path are traced, and the event is still set
                // afterwards.
                if (god.sDatabaseType.ToUpper() == "ORACLE")
                    DoSomethingUsefulOracle();
                else
                    DoSomethingUsefulSQL();
            }
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("  Thread [{0}] exception.\r\n{1}", _nID, e.ToString()));
			}
			Trace.WriteLine(String.Format("  Thread [{0}] completed.", _nID));

			
			// Inform about thread work completion.
			_JobDoneEvent.Set();
		}

        private void DoSomethingUsefulOracle()
        {
            // Words are written through SqlConnection to the "phindit" connection string even for
            // Oracle jobs.
            string connString = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(WorkerThreadOracle).Assembly.Location).ConnectionStrings.ConnectionStrings["phindit"].ConnectionString;

            SqlConnection tempConn = new SqlConnection(connString);


            if (tempConn.State.ToString().ToUpper() == "CLOSED")
                tempConn.Open();

            string sPrevFilename = "";
            // Splitting on each single non-word character leaves empty entries between
            // neighbouring separators: "a, b" gives "a", "", "b". The loop skips those empty
            // entries.
            Regex reg = new Regex(@"\W");
            string[] theWords = reg.Split(god.sData);
            int nWordCount = 0;
            while (nWordCount < theWords.Length)
            {
                if (theWords[nWordCount] == "")
                {
                    nWordCount++;
                    continue;
                }



                string sSQL;
                object[] values;

                // Only the first non-empty word sends six parameters with the whole text and its
                // checksum, and later words send four. If sObjectName is empty, every word takes
                // this branch.
                if (sPrevFilename == "")
                {
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(god.sData);
                    compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                    // The checksum covers the ASCII bytes of the whole sData, not just the word,
                    // and is truncated to 16 bits.
                    UInt16 crc = (UInt16)compCRC.crctablefast(bytes);

                    sSQL = @"sp_AddWordAndData @p0, @p1, @p2, @p3, @p4, @p5";
                    // SQLSafe("null") always yields DBNull.Value, so @p2 is always a database
                    // null.
                    values = new object[] { SQLSafe(theWords[nWordCount]), SQLSafe(god.sDatabaseName), SQLSafe("null"), SQLSafe(god.sObjectName),
                        SQLSafe(god.sData), (int)crc };

                    sPrevFilename = god.sObjectName;
                }
                else
                {
                    sSQL = @"sp_AddWordAndData @p0, @p1, @p2, @p3";
                    values = new object[] { SQLSafe(theWords[nWordCount]), SQLSafe(god.sDatabaseName), SQLSafe("null"), SQLSafe(god.sObjectName) };
                }

                SqlCommand cmd = new SqlCommand();

                cmd.Connection = tempConn;
                cmd.CommandText = sSQL;
                cmd.CommandTimeout = 60;
                // Parameters are named @p0, @p1 and so on by position, matching the names in sSQL.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), values[i]);

                // A failed word is traced and skipped, and the remaining words are still sent.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("OracleCrawler - " + sSQL);
                    Trace.WriteLine("OracleCrawler - " + ex.Message);
                }

                cmd.Dispose();

                nWordCount++;
            }
            
            theWords = null;

            tempConn.Close();

            tempConn.Dispose();

            // Next(2000) gives 0 to 1999 ms; because this runs before ThreadCallBack sets the done
            // event, it delays the completion signal as well.
            System.Random rnd = new System.Random();
            int sleepy = rnd.Next(2000);
            System.Threading.Thread.Sleep(sleepy);
        }

        /// <summary>
        /// Performs the same steps as DoSomethingUsefulOracle, including the "OracleCrawler" trace
        /// prefix.
        /// </summary>
        private void DoSomethingUsefulSQL()
        {
            string connString = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(WorkerThreadOracle).Assembly.Location).ConnectionStrings.ConnectionStrings["phindit"].ConnectionString;

            SqlConnection tempConn = new SqlConnection(connString);


            if (tempConn.State.ToString().ToUpper() == "CLOSED")
                tempConn.Open();

            string sPrevFilename = "";
            Regex reg = new Regex(@"\W");
            string[] theWords = reg.Split(god.sData);

            int nWordCount = 0;
            while (nWordCount < theWords.Length)
            {
                if (theWords[nWordCount] == "")
                {
                    nWordCount++;
                    continue;
                }



                string sSQL;
                object[] values;

                if (sPrevFilename == "")
                {
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(god.sData);
                    compCRC.Init(CRCTool.CRCCode.CRC_CCITT);
                    UInt16 crc = (UInt16)compCRC.crctablefast(bytes);

                    sSQL = @"sp_AddWordAndData @p0, @p1, @p2, @p3, @p4, @p5";
                    values = new object[] { SQLSafe(theWords[nWordCount]), SQLSafe(god.sDatabaseName), SQLSafe("null"), SQLSafe(god.sObjectName),
                        SQLSafe(god.sData), (int)crc };

                    sPrevFilename = god.sObjectName;
                }
                else
                {
                    sSQL = @"sp_AddWordAndData @p0, @p1, @p2, @p3";
                    values = new object[] { SQLSafe(theWords[nWordCount]), SQLSafe(god.sDatabaseName), SQLSafe("null"), SQLSafe(god.sObjectName) };
                }

                SqlCommand cmd = new SqlCommand();

                cmd.Connection = tempConn;
                cmd.CommandText = sSQL;
                cmd.CommandTimeout = 60;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), values[i]);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("OracleCrawler - " + sSQL);
                    Trace.WriteLine("OracleCrawler - " + ex.Message);
                }

                cmd.Dispose();

                nWordCount++;
            }

            theWords = null;

            tempConn.Close();

            tempConn.Dispose();

            System.Random rnd = new System.Random();
            int sleepy = rnd.Next(2000);
            System.Threading.Thread.Sleep(sleepy);
        }


        /// <summary>
        /// Maps null, blank and any case of "null" (after trimming) to DBNull.Value, and otherwise
        /// returns the trimmed string, so "  Foo " becomes "Foo" and " NULL " becomes DBNull.Value.
        /// </summary>
        private static object SQLSafe(string str)
        {
            if (str == null)
            {
                return DBNull.Value;
            }
            else if (str.Trim() == "")
            {
                return DBNull.Value;
            }
            else if (str.Trim().ToUpper() == "NULL")
            {
                return DBNull.Value;
            }
            else
            {
                return str.Trim();
            }
        }
	}
}
