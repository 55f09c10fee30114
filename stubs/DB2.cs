// Stand-in for IBM.Data.DB2, IBM's DB2 client, which needs IBM's native library: the members the
// crawler and Crawl Setup call, handing on to PostgreSQL (stubs/pgserver.sh) through Npgsql. The
// DB2 catalog the crawler reads is schema syscat of that database (stubs/catalog-db2.sql).
using System;
using System.Collections;
using System.Data;
using System.Text;
using Npgsql;

namespace IBM.Data.DB2
{
    public class DB2Exception : Exception
    {
        public DB2Exception(string message, Exception inner) : base(message, inner) { }

        internal static T Try<T>(Func<T> call) { return Stubs.PgLink.Try(call, (m, e) => new DB2Exception(m, e)); }
    }

    public class DB2Connection : IDisposable
    {
        internal readonly NpgsqlConnection Pg = new NpgsqlConnection();

        /// <summary>"Server=host:port;Database=...;UID=...;PWD=..."</summary>
        public DB2Connection(string connectionString)
        {
            Pg.ConnectionString = Stubs.PgLink.ConnectionString(connectionString, "Server", "Database", "UID", "PWD");
        }

        public ConnectionState State { get { return Pg.State; } }
        public void Open() { DB2Exception.Try(() => { Pg.Open(); return 0; }); }
        public void Close() { Pg.Close(); }
        public void Dispose() { Pg.Dispose(); }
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

        public DB2DataReader ExecuteReader()
        {
            return new DB2DataReader(DB2Exception.Try(() => Bind().ExecuteReader()));
        }

        /// <summary>The command with each ? marker outside quotes bound, in order, to the next parameter.</summary>
        private NpgsqlCommand Bind()
        {
            var cmd = new NpgsqlCommand { Connection = Connection.Pg };
            var text = new StringBuilder();
            bool quoted = false;
            foreach (char c in CommandText)
            {
                if (c == '\'') quoted = !quoted;
                if (c != '?' || quoted) { text.Append(c); continue; }
                var p = (DB2Parameter)((IList)Parameters)[cmd.Parameters.Count];
                text.Append("@p").Append(cmd.Parameters.Count);
                cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, p.Value ?? DBNull.Value);
            }
            cmd.CommandText = text.ToString();
            return cmd;
        }
    }

    public class DB2DataReader
    {
        readonly NpgsqlDataReader reader;
        internal DB2DataReader(NpgsqlDataReader reader) { this.reader = reader; }
        public bool HasRows { get { return reader.HasRows; } }
        public bool Read() { return DB2Exception.Try(() => reader.Read()); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public void Close() { reader.Close(); }
    }

    public class DB2DataAdapter : IDisposable
    {
        readonly NpgsqlDataAdapter adapter;
        public DB2DataAdapter(string sql, DB2Connection connection) { adapter = new NpgsqlDataAdapter(sql, connection.Pg); }
        public int Fill(DataSet dataSet, string srcTable) { return DB2Exception.Try(() => adapter.Fill(dataSet, srcTable)); }
        public void Dispose() { adapter.Dispose(); }
    }
}
