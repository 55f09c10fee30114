/*
 * Runs crawl rounds on a background thread until stopped. Start stores the shared data object and
 * launches the thread. Each round starts five Oracle workers, each with its own event, and waits
 * up to five seconds for all of them. The thread then waits ten seconds on the stop event before
 * the next round.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Schema;
using System.IO.Compression;
using System.Xml.Xsl;  
using IBM.Data.DB2;
using System.Data.OracleClient;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.QueryParsers;

namespace LandeRen
{
	public class WorkerThreadManager
	{
		private Thread					_InternalThread;
		private ManualResetEvent		_QueryStopEvent;
		private ManualResetEvent		_StopCompletedEvent;
		private Int32					_ThreadCount = 5;
		private Int32					_PollTime = 10000;
		/// <summary>
		/// Milliseconds, used both for a round's WaitAll and for Stop's wait for completion.
		/// </summary>
		private Int32					_TimeOut = 5000;
		public GObjectData			_God;
		public WorkerThreadManager()
		{
			_QueryStopEvent = new ManualResetEvent(false);
			_StopCompletedEvent = new ManualResetEvent(false);
		}
		private void ThreadCallBack()
		{
			Trace.WriteLine("WorkerThreadManager::ThreadCallBack - BEGIN");
			_StopCompletedEvent.Reset();
			// One round runs before the stop event is first checked. A stop request is seen only
			// after the current WaitAll returns.
			do
			{
				// ===============================================================================
				// Crawl
				// Loop and create _ThreadCount threads that crawl
				// ===============================================================================
				AutoResetEvent[] resetEvent = new AutoResetEvent[_ThreadCount];
				for (int i = 0;i<_ThreadCount;i++)
				{
					resetEvent[i] = new AutoResetEvent(false);
					WorkerThreadOracle wt = new WorkerThreadOracle(i,resetEvent[i]);
					wt.Start(_God);
					Thread.Sleep(1);
				}
				// Once every worker has set its event, none uses it again.
				if (WaitHandle.WaitAll(resetEvent,_TimeOut,false))
					foreach (AutoResetEvent ev in resetEvent)
						ev.Close();
			}while (!_QueryStopEvent.WaitOne(_PollTime,false));
			_StopCompletedEvent.Set();
			Trace.WriteLine("WorkerThreadManager::ThreadCallBack - END");
		}
		public bool Start(GObjectData _g)
		{
			_God = _g;
			_QueryStopEvent.Reset();
			_StopCompletedEvent.Reset();
			_InternalThread = new Thread( new ThreadStart(ThreadCallBack) );
			_InternalThread.Name = "WorkerThreadManagerThread";
			_InternalThread.Start();
			return true;
		}
		public bool Stop()
		{			
			_QueryStopEvent.Set();
			// Returns after at most _TimeOut milliseconds whether or not the completion event was
			// set, and always reports true.
			_StopCompletedEvent.WaitOne(_TimeOut,false);
			_InternalThread = null;
			return true;
		}
	}
}
