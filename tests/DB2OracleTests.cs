/*
 * Runs the DB2 and Oracle crawlers and the connection-test dialog against a local PostgreSQL
 * server and checks what they leave in the shared index or show on screen. A lazily built pair of
 * databases is created once per test run. Each test instance forces that build and then empties
 * the index folder, so documents read back come only from its own crawls. Crawl builds a crawler
 * and reads the index straight after, mapping each stored path to its one document. The TNS-alias
 * connection cases record an Oracle home in the machine registry first and remove it again in a
 * finally block.
 */
extern alias elletor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LandeRen;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DB2 and Oracle jobs against PostgreSQL on 127.0.0.1:5432 (started by tests/run.sh) through
    /// the client stand-ins, over databases pg_shop (two tables, a view, two PL/pgSQL functions, a
    /// trigger) and pg_empty (the catalogs alone).
    /// </summary>
    public class DB2OracleTests
    {
        /// <summary>
        /// The login that MakeDatabases creates through the server script and that every crawl and
        /// Sql call uses. The wrong-password cases pass a different string in place of Password.
        /// </summary>
        const string User = "db_crawler", Password = "pg-pw";
        /// <summary>
        /// Lazy runs MakeDatabases once, on the first test instance built, and later instances
        /// reuse the result. Under Lazy's default thread-safe mode an exception is cached, so a
        /// failed build fails every later test as well.
        /// </summary>
        static readonly Lazy<bool> Databases = new Lazy<bool>(MakeDatabases);

        public DB2OracleTests()
        {
            // MakeDatabases can only return true, so a failed build shows up as its own exception
            // rather than as a false assert.
            Assert.True(Databases.Value);
            IndexFolder.Clear();
        }

        /// <summary>
        /// The order matters: the login must exist before Sql connects as it. Each database must
        /// exist before the catalog script runs on it. The catalog script runs before any objects
        /// are created, so pg_empty ends up holding the catalogs alone.
        /// </summary>
        static bool MakeDatabases()
        {
            Postgres.Script("login " + User + " " + Password);
            // Runs against the postgres database because a database cannot be dropped while you
            // are connected to it. WITH (FORCE) ends sessions left open by earlier runs.
            // PostgreSQL refuses DROP and CREATE DATABASE inside a transaction block, and each
            // statement here runs as its own command.
            Sql("postgres", "DROP DATABASE IF EXISTS pg_shop WITH (FORCE)", "DROP DATABASE IF EXISTS pg_empty WITH (FORCE)", "CREATE DATABASE pg_shop", "CREATE DATABASE pg_empty");
            Postgres.Script("catalog pg_shop");
            Postgres.Script("catalog pg_empty");
            // pg_total is not created here; the first theory creates it so that it can also change
            // it.
            Sql("pg_shop",
                "CREATE TABLE pg_customer (id int PRIMARY KEY, name varchar(40))",
                "CREATE TABLE pg_order (id int, customer int, total numeric)",
                "CREATE VIEW pg_big_orders AS SELECT id, total FROM pg_order WHERE total > 100",
                "CREATE FUNCTION pg_fill() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN NEW.total := coalesce(NEW.total, 0); RETURN NEW; END $$",
                "CREATE TRIGGER pg_order_fill BEFORE INSERT ON pg_order FOR EACH ROW EXECUTE FUNCTION pg_fill()");
            return true;
        }

        /// <summary>
        /// Password is not empty, so Postgres.Sql connects over TCP rather than the Unix socket.
        /// </summary>
        static void Sql(string db, params string[] statements) { Postgres.Sql(User, Password, db, statements); }

        // The crawls as LandeRen.GetSettings builds them from a DB2 or an Oracle entry.
        static Dictionary<string, Lucene.Net.Documents.Document> Crawl(string kind, string database, string password)
        {
            // The crawler is built and discarded, and the index is read straight after. The first
            // argument becomes the key prefix: "pg_shop" for DB2, and host plus "/pg_shop" for
            // Oracle, matching the theory's db value.
            if (kind == "DB2")
                new DB2Crawler(database, "Server=127.0.0.1:5432;Database=" + database + ";UID=" + User + ";PWD=" + password);
            else
                new OracleCrawler("127.0.0.1/" + database, "data source=127.0.0.1/" + database + ";user id=" + User + ";password=" + password);
            // Single throws when a path has more than one live document, so every crawl also
            // checks that nothing was indexed twice.
            return IndexFolder.Documents().ToDictionary(d => d.Key, d => d.Value.Single());
        }

        [Theory]
        [InlineData("DB2", "pg_shop")]
        [InlineData("Oracle", "127.0.0.1/pg_shop")]
        public void CrawlIndexesTablesFunctionsAndTriggersOnceAndReplacesAChangedFunction(string kind, string db)
        {
            // CREATE OR REPLACE keeps the name stable while the body changes, so the later
            // sum-to-max change must replace PG_TOTAL's document rather than add a second one.
            const string Total = "CREATE OR REPLACE FUNCTION pg_total(c int) RETURNS numeric LANGUAGE plpgsql AS $$ BEGIN RETURN (SELECT sum(total) FROM pg_order WHERE customer = c); END $$";
            Sql("pg_shop", Total);
            // The first crawl's result is discarded. The second crawl must find everything already
            // indexed and still leave exactly one document per key.
            Crawl(kind, "pg_shop", Password);
            var docs = Crawl(kind, "pg_shop", Password);

            var expected = new List<string> { "FUNCTION->PG_FILL", "FUNCTION->PG_TOTAL", "TABLE->PG_CUSTOMER", "TABLE->PG_ORDER", "TRIGGER->PG_ORDER_FILL" };
            if (kind == "DB2") expected.AddRange(new[] { "TABLE->PG_BIG_ORDERS", "VIEW->PG_BIG_ORDERS" }); // syscat.tables holds views too; views have no text query
            // Both sides are sorted ordinally so the check ignores crawl order and culture. An
            // expected key looks like "pg_shop=>TABLE->PG_CUSTOMER", with names in upper case.
            Assert.Equal(expected.Select(p => db + "=>" + p).OrderBy(p => p, StringComparer.Ordinal), docs.Keys.OrderBy(p => p, StringComparer.Ordinal));
            // A table's text lists its column names in upper case, each followed by <br/>, in the
            // order the table declares them.
            Assert.Equal("Table Structure:<br/>ID<br/>NAME<br/>", docs[db + "=>TABLE->PG_CUSTOMER"].Get("text"));
            Assert.Equal("PG_CUSTOMER", docs[db + "=>TABLE->PG_CUSTOMER"].Get("title"));
            Assert.Contains("SELECT sum(total) FROM pg_order WHERE customer = c", docs[db + "=>FUNCTION->PG_TOTAL"].Get("text"));
            // The trigger document holds both the CREATE TRIGGER statement and the body of the
            // function it executes.
            Assert.Contains("CREATE TRIGGER pg_order_fill BEFORE INSERT ON pg_order", docs[db + "=>TRIGGER->PG_ORDER_FILL"].Get("text"));
            Assert.Contains("coalesce(NEW.total, 0)", docs[db + "=>TRIGGER->PG_ORDER_FILL"].Get("text"));

            Sql("pg_shop", Total.Replace("sum(total)", "max(total)"));
            docs = Crawl(kind, "pg_shop", Password);
            // The same count as before the change shows that the changed function replaced its old
            // document instead of adding a new one.
            Assert.Equal(expected.Count, docs.Count);
            Assert.Contains("SELECT max(total) FROM pg_order", docs[db + "=>FUNCTION->PG_TOTAL"].Get("text"));
        }

        [Theory]
        [InlineData("DB2", "pg_shop", "wrong")]
        [InlineData("DB2", "pg_empty", Password)]
        [InlineData("Oracle", "pg_shop", "wrong")]
        [InlineData("Oracle", "pg_empty", Password)]
        public void CrawlOfAnEmptySchemaOrWithAWrongPasswordIndexesNothing(string kind, string database, string password)
        {
            // A failed login and a schema with only catalogs both end in a crawl that adds no
            // documents.
            Assert.Empty(Crawl(kind, database, password));
        }

        [Theory]
        [InlineData(2, "127.0.0.1", "5432", Password, "Connected successfully.")]
        [InlineData(2, "127.0.0.1", "5432", "wrong", "28P01: password authentication failed for user \"db_crawler\"")]
        [InlineData(2, "127.0.0.1", "1", Password, "Exception while connecting")] // no server on the port
        [InlineData(1, "127.0.0.1/pg_shop", null, Password, "Connected successfully.")]
        [InlineData(1, "127.0.0.1/pg_shop", null, "wrong", "28P01: password authentication failed for user \"db_crawler\"")]
        [InlineData(1, "pg_shop.world", null, Password, "Connected successfully.")] // TNS aliases
        [InlineData(1, "NOSUCH.WORLD", null, Password, "ORA-12154: TNS:could not resolve the connect identifier specified")]
        public void TestConnectionShowsSuccessOrTheServersErrorAndEnablesSaveOnlyOnSuccess(int node, string server, string port, string password, string message)
        {
            bool alias = port == null && !server.Contains("/");
            if (alias) RecordOracleHome(Path.Combine(Path.GetTempPath(), "oracle-home"));
            try
            {
                // Alias and easy-connect cases fill the TNS combo box. Port cases fill server,
                // port and data source. Each field is named by its control name, followed by the
                // shared user and password fields.
                string[] entry = port == null ? new[] { "cbTNSEntries=" + server } : new[] { "tbServer=" + server, "tbPort=" + port, "tbDataSource=pg_shop" };
                var texts = Ui.TestConnection(node, out bool saveEnabled, entry.Concat(new[] { "tbUserId=" + User, "tbPassword=" + password }).ToArray());

                // Exactly one message must be shown. Only its start is compared, so any detail the
                // server adds after the expected text is allowed.
                Assert.StartsWith(message, Assert.Single(texts));
                // Save is enabled exactly when the message is the success text, and disabled for
                // every error.
                Assert.Equal(message == "Connected successfully.", saveEnabled);
                // The preferences form must list the alias found through the recorded Oracle
                // home's TNSNAMES.ORA, spelled as the file spells it.
                if (alias)
                    using (var setup = new elletor::ElleTor.frmPreferences())
                        Assert.Equal(new[] { "PG_SHOP.WORLD" }, Ui.Field<ComboBox>(setup, "cbTNSEntries").Items.Cast<string>());
            }
            finally
            {
                // The whole ORACLE key is removed so later tests see no Oracle home. It is only
                // removed in the cases that wrote it.
                if (alias) Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ORACLE");
            }
        }

        /// <summary>An Oracle home as an Oracle client install records it, its TNSNAMES.ORA naming PG_SHOP.WORLD.</summary>
        static void RecordOracleHome(string home)
        {
            // The file goes under the home's NETWORK\ADMIN folder. LAST_HOME's value "0" pairs
            // with the HOME0 key written next, which holds the folder path.
            Directory.CreateDirectory(Path.Combine(home, "NETWORK", "ADMIN"));
            File.WriteAllText(Path.Combine(home, "NETWORK", "ADMIN", "TNSNAMES.ORA"),
                "# pg_shop on the PostgreSQL stand-in\nPG_SHOP.WORLD =\n  (DESCRIPTION =\n    (ADDRESS = (PROTOCOL = TCP)(HOST = 127.0.0.1)(PORT = 5432))\n    (CONNECT_DATA = (SERVICE_NAME = pg_shop))\n  )\n");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ORACLE\ALL_HOMES", "LAST_HOME", "0");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ORACLE\HOME0", "ORACLE_HOME", home);
        }
    }
}
