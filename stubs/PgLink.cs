// Shared by the DB2 and Oracle client stand-ins (DB2.cs, OracleClient.cs), which hand on to
// PostgreSQL through Npgsql: their connection strings read as Npgsql's, and Npgsql's errors
// raised as the client's own exception.
using System;
using Npgsql;

namespace Stubs
{
    internal static class PgLink
    {
        /// <summary>
        /// Npgsql's connection string for "key=value;..." pairs, keys in any case: the value of
        /// hostKey is host[:port][/database], or what address (if given) turns it into; databaseKey
        /// (if any) names the database.
        /// </summary>
        public static string ConnectionString(string connectionString, string hostKey, string databaseKey, string userKey, string passwordKey, Func<string, string> address = null)
        {
            var pg = new NpgsqlConnectionStringBuilder();
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim();
                if (key.Equals(hostKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (address != null) value = address(value);
                    string[] hostDb = value.Split(new[] { '/' }, 2);
                    string[] hostPort = hostDb[0].Split(':');
                    pg.Host = hostPort[0];
                    if (hostPort.Length > 1 && hostPort[1] != "") pg.Port = int.Parse(hostPort[1]);
                    if (hostDb.Length > 1) pg.Database = hostDb[1];
                }
                else if (key.Equals(databaseKey, StringComparison.OrdinalIgnoreCase)) pg.Database = value;
                else if (key.Equals(userKey, StringComparison.OrdinalIgnoreCase)) pg.Username = value;
                else if (key.Equals(passwordKey, StringComparison.OrdinalIgnoreCase)) pg.Password = value;
            }
            return pg.ConnectionString;
        }

        /// <summary>Runs an Npgsql call; its error is thrown again as the client's exception.</summary>
        public static T Try<T>(Func<T> call, Func<string, Exception, Exception> clientException)
        {
            try { return call(); }
            catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException) { throw clientException(e.Message, e); }
        }
    }
}
