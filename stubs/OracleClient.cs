// Stand-in for System.Data.OracleClient, whose Mono copy needs Oracle's native client: members
// the crawler and Crawl Setup call.
using System;
using System.Data;

namespace System.Data.OracleClient
{
    public class OracleException : Exception
    {
        public OracleException(string message, Exception inner) : base(message, inner) { }
    }

    public class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString) { }
        public ConnectionState State { get; private set; }
        public void Open() { throw new OracleException("no Oracle server", null); }
        public void Close() { State = ConnectionState.Closed; }
        public void Dispose() { Close(); }
    }

    public class OracleCommand
    {
        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OracleDataReader ExecuteReader() { throw new OracleException("no Oracle server", null); }
    }

    public class OracleDataReader : IDisposable
    {
        public bool HasRows { get { return false; } }
        public bool Read() { return false; }
        public object GetValue(int i) { return null; }
        public void Close() { }
        public void Dispose() { }
    }

    public class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(string sql, OracleConnection connection) { }
        public int Fill(DataSet dataSet, string srcTable) { throw new OracleException("no Oracle server", null); }
        public void Dispose() { }
    }
}
