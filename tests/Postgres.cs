using System;
using System.Diagnostics;
using System.IO;
using Npgsql;

namespace Tests
{
    /// <summary>
    /// The PostgreSQL stand-in (stubs/pgserver.sh, started by tests/run.sh) behind the DB2, Oracle and
    /// SQL Server stand-ins: its script, and statements run as a login.
    /// </summary>
    public static class Postgres
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static void Script(string args)
        {
            Process.Start(new ProcessStartInfo("bash", "stubs/pgserver.sh " + args) { WorkingDirectory = Root, UseShellExecute = false }).WaitForExit();
        }

        /// <summary>Over TCP; a login without a password over the Unix socket, as the account the tests run as (peer).</summary>
        public static void Sql(string user, string password, string db, params string[] statements)
        {
            using (var cn = new NpgsqlConnection("Host=" + (password == "" ? "/var/run/postgresql" : "127.0.0.1") + ";Username=" + user + ";Password=" + password + ";Database=" + db))
            {
                cn.Open();
                foreach (string s in statements)
                    new NpgsqlCommand(s, cn).ExecuteNonQuery();
            }
        }
    }
}
