// Stand-in for System.Data.OracleClient, whose Mono copy needs Oracle's native client: the members
// the crawler and Crawl Setup call, handing on to PostgreSQL (stubs/pgserver.sh) through Npgsql.
// The data source is Oracle's EZConnect form, host[:port]/database; the dictionary views the
// crawler reads (user_tables, user_objects, ...) are schema sys of that database
// (stubs/catalog-oracle.sql).
using System;
using System.Data;
using Npgsql;

namespace System.Data.OracleClient
{
    public class OracleException : Exception
    {
        public OracleException(string message, Exception inner) : base(message, inner) { }

        internal static T Try<T>(Func<T> call) { return Stubs.PgLink.Try(call, (m, e) => new OracleException(m, e)); }
    }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Pg = new NpgsqlConnection();

        /// <summary>"data source=host[:port]/database;user id=...;password=..."</summary>
        public OracleConnection(string connectionString)
        {
            Pg.ConnectionString = Stubs.PgLink.ConnectionString(connectionString, "data source", null, "user id", "password");
        }

        public ConnectionState State { get { return Pg.State; } }
        public void Open() { OracleException.Try(() => { Pg.Open(); return 0; }); }
        public void Close() { Pg.Close(); }
        public void Dispose() { Pg.Dispose(); }
    }

    public class OracleCommand
    {
        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(OracleException.Try(() => new NpgsqlCommand(CommandText, Connection.Pg).ExecuteReader()));
        }
    }

    public class OracleDataReader : IDisposable
    {
        readonly NpgsqlDataReader reader;
        internal OracleDataReader(NpgsqlDataReader reader) { this.reader = reader; }
        public bool HasRows { get { return reader.HasRows; } }
        public bool Read() { return OracleException.Try(() => reader.Read()); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public void Close() { reader.Close(); }
        public void Dispose() { reader.Dispose(); }
    }

    public class OracleDataAdapter : IDisposable
    {
        readonly NpgsqlDataAdapter adapter;
        public OracleDataAdapter(string sql, OracleConnection connection) { adapter = new NpgsqlDataAdapter(sql, connection.Pg); }
        public int Fill(DataSet dataSet, string srcTable) { return OracleException.Try(() => adapter.Fill(dataSet, srcTable)); }
        public void Dispose() { adapter.Dispose(); }
    }
}
