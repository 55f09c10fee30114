// Stand-in for System.Data.OracleClient, whose Mono copy needs Oracle's native client: the members
// the crawler and Crawl Setup call, handing on to PostgreSQL (stubs/pgserver.sh) through Npgsql.
// The data source is Oracle's EZConnect form, host[:port]/database, or a TNS alias that the
// TNSNAMES.ORA of the Oracle home recorded in the registry resolves to HOST, PORT and SERVICE_NAME
// (or SID), the database; the dictionary views the crawler reads (user_tables, user_objects, ...)
// are schema sys of that database (stubs/catalog-oracle.sql).
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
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

        /// <summary>A data source that is no TNS alias of TNSNAMES.ORA; Open fails with ORA-12154.</summary>
        string unresolved;

        /// <summary>"data source=host[:port]/database or alias;user id=...;password=..."</summary>
        public OracleConnection(string connectionString)
        {
            Pg.ConnectionString = Stubs.PgLink.ConnectionString(connectionString, "data source", null, "user id", "password", source =>
            {
                string address = source.Contains("/") ? source : TnsAddress(source);
                if (address == null) unresolved = source;
                return address ?? source;
            });
        }

        /// <summary>
        /// host:port/service of a TNS alias (case aside) in TNSNAMES.ORA under the Oracle home that
        /// HKLM\SOFTWARE\ORACLE\ALL_HOMES LAST_HOME = n and HOMEn ORACLE_HOME name; null if none.
        /// </summary>
        static string TnsAddress(string alias)
        {
            string home = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ORACLE\HOME" + Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ORACLE\ALL_HOMES", "LAST_HOME", null), "ORACLE_HOME", null) as string;
            if (home == null) return null;
            string file = Path.Combine(home, "NETWORK", "ADMIN", "TNSNAMES.ORA");
            if (!File.Exists(file)) file = Path.Combine(home, "NET80", "ADMIN", "TNSNAMES.ORA");
            if (!File.Exists(file)) return null;
            // An entry is "alias[, alias] = (DESCRIPTION = ...)", its alias at the start of a line.
            string text = Regex.Replace(File.ReadAllText(file), "#[^\n]*", "");
            foreach (Match entry in Regex.Matches(text, @"^([^\s()][^=]*)=(.*?)(?=^[^\s()]|\z)", RegexOptions.Multiline | RegexOptions.Singleline))
                if (entry.Groups[1].Value.Split(',').Any(name => name.Trim().Equals(alias, StringComparison.OrdinalIgnoreCase)))
                {
                    Func<string, string> value = name => Regex.Match(entry.Groups[2].Value, @"\(\s*" + name + @"\s*=\s*([^\s)]+)", RegexOptions.IgnoreCase).Groups[1].Value;
                    return value("HOST") + ":" + value("PORT") + "/" + (value("SERVICE_NAME") != "" ? value("SERVICE_NAME") : value("SID"));
                }
            return null;
        }

        public ConnectionState State { get { return Pg.State; } }
        public void Open()
        {
            if (unresolved != null) throw new OracleException("ORA-12154: TNS:could not resolve the connect identifier specified", null);
            OracleException.Try(() => { Pg.Open(); return 0; });
        }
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
