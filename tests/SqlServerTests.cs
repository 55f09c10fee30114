using System;
using System.Collections.Generic;
using System.Linq;
using LandeRen;
using Npgsql;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SQL Server jobs against the TDS stand-in on 127.0.0.1:1433 (started by tests/run.sh), over
    /// PostgreSQL databases tds_shop (two tables, a view, a procedure, a trigger) and tds_closed (a
    /// database the login may not open).
    /// </summary>
    public class SqlServerTests
    {
        /// <summary>
        /// The login the "login" script creates; every setup statement and every crawl signs in
        /// with it, so it must exist before any Sql call.
        /// </summary>
        const string User = "tds_crawler", Password = "tds-pw";
        /// <summary>
        /// xUnit builds a new instance per test, so the Lazy keeps MakeDatabases to one run per
        /// process; its default thread-safe mode also caches an exception, making every later test
        /// fail the same way.
        /// </summary>
        static readonly Lazy<bool> Databases = new Lazy<bool>(MakeDatabases);

        public SqlServerTests()
        {
            // Reading Value runs the setup on first use and fails the test if it did not return
            // true.
            Assert.True(Databases.Value);
            IndexFolder.Clear();
        }

        static bool MakeDatabases()
        {
            Postgres.Script("login " + User + " " + Password);
            Sql("postgres", "DROP DATABASE IF EXISTS tds_shop WITH (FORCE)", "DROP DATABASE IF EXISTS tds_closed WITH (FORCE)", "CREATE DATABASE tds_shop", "CREATE DATABASE tds_closed");
            Postgres.Script("catalog tds_shop");
            Sql("tds_shop",
                "CREATE TABLE tds_customer (id int PRIMARY KEY, name varchar(40) NOT NULL)",
                "CREATE TABLE tds_order (id int, customer int, total numeric)",
                "CREATE VIEW tds_big_orders AS SELECT id, total FROM tds_order WHERE total > 100",
                "CREATE PROCEDURE tds_close_order(o int) LANGUAGE sql AS $$ DELETE FROM tds_order WHERE id = o $$",
                "CREATE FUNCTION tds_fill() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN NEW.total := coalesce(NEW.total, 0); RETURN NEW; END $$",
                "CREATE TRIGGER tds_order_fill BEFORE INSERT ON tds_order FOR EACH ROW EXECUTE FUNCTION tds_fill()");
            // The table is created before the revoke below, because afterwards this login could no
            // longer open tds_closed.
            Sql("tds_closed", "CREATE TABLE tds_secret (id int)");
            // PostgreSQL grants CONNECT to PUBLIC by default, so revoking only from the login
            // would leave it able to connect through PUBLIC.
            Sql("postgres", "REVOKE CONNECT ON DATABASE tds_closed FROM PUBLIC, " + User);
            return true;
        }

        static void Sql(string db, params string[] statements) { Postgres.Sql(User, Password, db, statements); }

        // The connection string LandeRen.GetSettings builds for a SQL Server entry.
        static string Conn(string password)
        {
            // Initial Catalog is master, so the crawl reaches tds_shop by walking the server's
            // databases; the password parameter lets a test supply a wrong one.
            return "data source=127.0.0.1;user id=" + User + ";password=" + password + ";Initial Catalog=master";
        }

        static Dictionary<string, List<Lucene.Net.Documents.Document>> Crawl(string password)
        {
            // The object is discarded and the index is read right after, so the test relies on the
            // constructor doing the whole crawl before it returns.
            new SQLCrawler("127.0.0.1", Conn(password));
            return IndexFolder.Documents();
        }

        [Fact]
        public void CrawlIndexesEachDatabasesTablesViewsProceduresAndTriggersOnce()
        {
            // Crawling twice and then calling Single on each key checks that a second crawl
            // replaces documents rather than adding duplicates.
            Crawl(Password);
            var docs = Crawl(Password);

            // Only tds_shop keys are checked, because other databases on the server, such as
            // tds_windows from another test, can also be indexed.
            var shop = docs.Where(d => d.Key.StartsWith("tds_shop=>")).ToDictionary(d => d.Key, d => d.Value.Single());
            // The view is filed under TABLE, and the trigger function tds_fill gets no key of its
            // own; an Ordinal sort keeps the expected order fixed.
            Assert.Equal(new[] { "tds_shop=>PROCEDURE->tds_close_order", "tds_shop=>TABLE->tds_big_orders", "tds_shop=>TABLE->tds_customer",
                "tds_shop=>TABLE->tds_order", "tds_shop=>TRIGGER->tds_order_fill" }, shop.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // Table text is "Table Structure:<br/>" followed by each column name and "<br/>", in
            // column order.
            Assert.Equal("Table Structure:<br/>id<br/>name<br/>", shop["tds_shop=>TABLE->tds_customer"].Get("text"));
            Assert.Equal("Table Structure:<br/>id<br/>total<br/>", shop["tds_shop=>TABLE->tds_big_orders"].Get("text"));
            Assert.Contains("DELETE FROM tds_order WHERE id = o", shop["tds_shop=>PROCEDURE->tds_close_order"].Get("text"));
            Assert.Contains("<br/>", shop["tds_shop=>PROCEDURE->tds_close_order"].Get("text"));
            Assert.Contains("CREATE TRIGGER tds_order_fill BEFORE INSERT ON tds_order", shop["tds_shop=>TRIGGER->tds_order_fill"].Get("text"));
            // The comparison ignores case because the stored definition was written as NEW.total
            // and the server may return it in a different case.
            Assert.Contains("coalesce(new.total, 0)", shop["tds_shop=>TRIGGER->tds_order_fill"].Get("text"), StringComparison.OrdinalIgnoreCase);
            Assert.Equal("tds_order_fill", shop["tds_shop=>TRIGGER->tds_order_fill"].Get("title"));
            // a database the login cannot open is passed over, and the crawl goes on to the next
            Assert.DoesNotContain(docs.Keys, k => k.StartsWith("tds_closed"));
        }

        [Fact]
        public void CrawlWithAWrongPasswordIndexesNothing()
        {
            // A failed login leaves the index empty, and no exception escapes the crawler's
            // constructor.
            Assert.Empty(Crawl("wrong"));
        }

        [Theory]
        [InlineData("127.0.0.1", Password, "Connected successfully.")]
        [InlineData("127.0.0.1", "wrong", "Login failed for user 'tds_crawler'. (password authentication failed for user \"tds_crawler\")")]
        [InlineData("127.0.0.1,1", Password, "Snix_Connect (provider: SNI_PN7, error: 40 - SNI_ERROR_40)")] // no server on the port
        [InlineData("localhost", "wrong", "Login failed for user 'root'. (password authentication failed for user \"root\")", "root")] // the Windows account's login, not ticked
        public void TestConnectionShowsSuccessOrTheServersError(string dataSource, string password, string message, string user = User)
        {
            var texts = Ui.TestConnection(0, out _, "tbDataSource=" + dataSource, "tbUserId=" + user, "tbPassword=" + password);

            // StartsWith is used because the message text may repeat after a line break.
            Assert.StartsWith(message, Assert.Single(texts)); // Mono's SqlException gives its message twice, a line apart
        }

        [Fact]
        public void TrustedConnectionSignsInAsTheWindowsAccountAndItsCrawlIndexesTheAccountsTables()
        {
            // the account stubs/signin.sh signed in, which the stand-in's setting "windows account" names
            const string Account = "root";
            // The Windows account signs in with an empty password and owns the database, so only a
            // trusted connection sees tds_ledger.
            Postgres.Sql(Account, "", "postgres", "DROP DATABASE IF EXISTS tds_windows WITH (FORCE)", "CREATE DATABASE tds_windows");
            Postgres.Script("catalog tds_windows");
            Postgres.Sql(Account, "", "tds_windows", "CREATE TABLE tds_ledger (entry int)");

            var texts = Ui.TestConnection(0, out bool saveEnabled, "tbDataSource=127.0.0.1", "cbTrustedConnection=True");
            // the connection string LandeRen.ProccessRequest builds for a trusted entry
            new SQLCrawler("127.0.0.1", "Server=127.0.0.1;Trusted_Connection = True;Database=master");

            Assert.Equal(new[] { "Connected successfully." }, texts);
            Assert.True(saveEnabled);
            Assert.Equal("Table Structure:<br/>entry<br/>", IndexFolder.Documents()["tds_windows=>TABLE->tds_ledger"].Single().Get("text"));
        }

        [Fact]
        public void WorkerThreadManagerSendsEachWordOfTheObjectToPhindit()
        {
            // A fresh 32-hex-digit name from the Guid keeps rows left in phindit by earlier runs
            // out of the query.
            var god = new GObjectData { sDatabaseType = "SQL", sDatabaseName = "tds_shop", sObjectType = "PROCEDURE",
                sObjectName = "tds_" + Guid.NewGuid().ToString("N"), sData = "select alpha, beta from gamma" };
            var rows = new List<object[]>();
            var manager = new WorkerThreadManager();
            manager.Start(god);
            using (var cn = new NpgsqlConnection("Host=127.0.0.1;Username=sa;Password=<password>;Database=phindit"))
            {
                cn.Open();
                var cmd = new NpgsqlCommand("SELECT word, dbname, filename, data, crc FROM words WHERE objname = @o ORDER BY added", cn);
                cmd.Parameters.AddWithValue("o", god.sObjectName);
                // Polls for up to 100 × 200 ms = 20 s, stopping once 25 rows (five workers × five
                // words) have arrived.
                for (int i = 0; i < 100 && rows.Count < 25; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    // Each poll rereads the whole result, so the list holds the latest read rather
                    // than piling up rows.
                    rows.Clear();
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) rows.Add(new object[] { r[0], r[1], r[2], r[3], r[4] });
                }
            }
            manager.Stop();

            // five workers, each sending the five words; the first with the object's text and CRC
            Assert.Equal(new[] { "alpha", "beta", "from", "gamma", "select" }, rows.Select(r => (string)r[0]).Distinct().OrderBy(w => w));
            Assert.All(rows, r => { Assert.Equal("tds_shop", r[1]); Assert.Equal(DBNull.Value, r[2]); });
            var crc = new Communication.IO.Tools.CRCTool();
            crc.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT);
            Assert.All(rows.Where(r => r[3] != DBNull.Value), r => { Assert.Equal("select", r[0]); Assert.Equal(god.sData, r[3]);
                // CRC-CCITT is computed over the ASCII bytes of sData and cast to int to compare
                // with the stored column value.
                Assert.Equal((int)crc.crctablefast(System.Text.Encoding.ASCII.GetBytes(god.sData)), r[4]); });
            // The counts match only if the text is stored on every "select" row and, by the check
            // above, on no other row.
            Assert.Equal(rows.Count(r => (string)r[0] == "select"), rows.Count(r => r[3] != DBNull.Value));
        }
    }
}
