// Stand-in for IBM.Data.DB2, IBM's DB2 client, which needs IBM's native library: members the
// crawler and Crawl Setup call.
using System;
using System.Collections;
using System.Data;

namespace IBM.Data.DB2
{
    public class DB2Exception : Exception
    {
        public DB2Exception(string message, Exception inner) : base(message, inner) { }
    }

    public class DB2Connection : IDisposable
    {
        public DB2Connection(string connectionString) { }
        public ConnectionState State { get; private set; }
        public void Open() { throw new DB2Exception("no DB2 server", null); }
        public void Close() { State = ConnectionState.Closed; }
        public void Dispose() { Close(); }
    }

    public class DB2Parameter
    {
        public string ParameterName;
        public object Value;
        public DB2Parameter(string name, object value) { ParameterName = name; Value = value; }
    }

    public class DB2ParameterCollection : CollectionBase
    {
        public DB2Parameter Add(DB2Parameter p) { List.Add(p); return p; }
    }

    public class DB2Command
    {
        public DB2Connection Connection { get; set; }
        public string CommandText { get; set; }
        public DB2ParameterCollection Parameters { get; } = new DB2ParameterCollection();
        public DB2DataReader ExecuteReader() { throw new DB2Exception("no DB2 server", null); }
    }

    public class DB2DataReader
    {
        public bool HasRows { get { return false; } }
        public bool Read() { return false; }
        public object GetValue(int i) { return null; }
        public void Close() { }
    }

    public class DB2DataAdapter : IDisposable
    {
        public DB2DataAdapter(string sql, DB2Connection connection) { }
        public int Fill(DataSet dataSet, string srcTable) { throw new DB2Exception("no DB2 server", null); }
        public void Dispose() { }
    }
}
