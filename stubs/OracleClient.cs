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

        internal static T Try<T>(Func<T> call)
        {
            try { return call(); }
            catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException) { throw new OracleException(e.Message, e); }
        }
    }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Pg = new NpgsqlConnection();

        /// <summary>"data source=host[:port]/database;user id=...;password=..."</summary>
        public OracleConnection(string connectionString)
        {
            var pg = new NpgsqlConnectionStringBuilder();
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string value = part.Substring(eq + 1).Trim();
                switch (part.Substring(0, eq).Trim().ToLowerInvariant())
                {
                    case "data source":
                        string[] hostDb = value.Split(new[] { '/' }, 2);
                        string[] hostPort = hostDb[0].Split(':');
                        pg.Host = hostPort[0];
                        if (hostPort.Length > 1 && hostPort[1] != "") pg.Port = int.Parse(hostPort[1]);
                        if (hostDb.Length > 1) pg.Database = hostDb[1];
                        break;
                    case "user id": pg.Username = value; break;
                    case "password": pg.Password = value; break;
                }
            }
            Pg.ConnectionString = pg.ConnectionString;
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
