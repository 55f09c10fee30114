/*
 * Runs the file crawler over a temporary folder tree and checks the shared index it leaves. The
 * tests cover which files the patterns pick up, that crawling again neither duplicates nor keeps
 * stale text, and that every queued document is saved before the crawl returns. They also check
 * that a bad root or an unreadable file doesn't stop later crawls. The constructor empties the
 * index, writes the sign-in values to the registry and builds the tree; Dispose deletes the tree.
 */
using System;
using System.IO;
using System.Linq;
using LandeRen;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own uniquely named root,
    /// and Dispose removes it.
    /// </summary>
    public class FileCrawlTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "filecrawl-" + Guid.NewGuid().ToString("N"));

        public FileCrawlTests()
        {
            IndexFolder.Clear();
            // CodeCrawler's UserInfo reads the sign-in values an installed machine holds.
            Utility.MyReg reg = new Utility.MyReg("OblanexDB");
            reg["UserName"] = "tester";
            reg["Password"] = new Blowfish_NET.BlowfishSimple("ENCRYPTION_KEY_PLACEHOLDER").Encrypt("secret");
            reg["OblanexWS"] = "http://localhost/OblanexWS.asmx";
            // Only top.sql and a/b/deep.cpp are expected in the index. ~skipped.sql matches *.sql,
            // but its leading tilde keeps it out. other.txt matches neither pattern.
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "top.sql"), "select alpha from beta");
            File.WriteAllText(Path.Combine(root, "a", "b", "deep.cpp"), "int gamma() { return 1; }");
            File.WriteAllText(Path.Combine(root, "a", "~skipped.sql"), "select skipped");
            File.WriteAllText(Path.Combine(root, "a", "other.txt"), "not matched");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static void Crawl(string sDrive)
        {
            // The crawler is built and discarded; the tests read the index straight after
            // construction.
            new CodeCrawler(sDrive, new string[] { "*.sql", "*.cpp" });
        }

        [Fact]
        public void CrawlIndexesEveryMatchingFileBelowTheRoot()
        {
            Crawl(root);

            var docs = IndexFolder.Documents();
            // Keys are full file paths, sorted here so that deep.cpp comes before top.sql.
            Assert.Equal(new[] { Path.Combine(root, "a", "b", "deep.cpp"), Path.Combine(root, "top.sql") }, docs.Keys.OrderBy(k => k).ToArray());
            var top = docs[Path.Combine(root, "top.sql")].Single();
            Assert.Equal("select alpha from beta", top.Get("text"));
            Assert.Equal("top.sql", top.Get("title"));
            CRCCheck(top);
        }

        /// <summary>
        /// The stored crc field must be the CRC-CCITT of the ASCII bytes of the stored text, cast
        /// to int and written in decimal.
        /// </summary>
        private static void CRCCheck(Lucene.Net.Documents.Document doc)
        {
            var crc = new Communication.IO.Tools.CRCTool();
            crc.Init(Communication.IO.Tools.CRCTool.CRCCode.CRC_CCITT);
            Assert.Equal(((int)crc.crctablefast(System.Text.Encoding.ASCII.GetBytes(doc.Get("text")))).ToString(), doc.Get("crc"));
        }

        [Fact]
        public void SecondCrawlAddsNothingAndAChangedFileIsReplaced()
        {
            Crawl(root);
            Crawl(root);
            // After two crawls of unchanged files, each path still has exactly one document.
            Assert.All(IndexFolder.Documents().Values, list => Assert.Single(list));

            File.WriteAllText(Path.Combine(root, "top.sql"), "select delta from epsilon");
            Crawl(root);

            var docs = IndexFolder.Documents();
            // Still two paths, so the changed file replaced its document rather than adding a
            // second one.
            Assert.Equal(2, docs.Count);
            Assert.Equal("select delta from epsilon", docs[Path.Combine(root, "top.sql")].Single().Get("text"));
        }

        [Fact]
        public void EveryQueuedDocumentIsInTheIndexWhenTheCrawlEnds()
        {
            // Many real scripts, saved by concurrent pool threads while the walk ends.
            string[] scripts = Directory.GetFiles("/usr/share/postgresql", "*.sql", SearchOption.AllDirectories);
            // Files are copied under numbered names so scripts with the same name in different
            // subfolders don't collide. That is why the expected count is scripts.Length + 2.
            for (int i = 0; i < scripts.Length; i++)
                File.Copy(scripts[i], Path.Combine(root, "a", i + ".sql"));

            Crawl(root);

            Assert.Equal(scripts.Length + 2, IndexFolder.Documents().Count);
        }

        [Fact]
        public void ARootThatIsNoPathLeavesTheIndexFreeForTheNextCrawl()
        {
            // The NUL character makes the root an invalid path. The crawl that follows must still
            // succeed and index both files.
            Assert.ThrowsAny<ArgumentException>(() => Crawl("no\0path"));
            Crawl(root);

            Assert.Equal(2, IndexFolder.Documents().Count);
        }

        [Fact]
        public void AnUnreadableFileIsLoggedAndTheWalkGoesOn()
        {
            string broken = Path.Combine(root, "a", "broken.sql");
            // A symlink to a missing target appears as a .sql file in the walk, but reading it
            // fails.
            System.Diagnostics.Process.Start("ln", "-s /nonexistent/broken.sql " + broken).WaitForExit();

            Crawl(root);

            Assert.Equal(2, IndexFolder.Documents().Count);
            string log = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "LandeRen.log");
            // The last log line that names broken.sql or reports a crawler exception must carry
            // the exception prefix.
            Assert.Contains("CodeCrawler: Exception: ", File.ReadAllLines(log).Last(l => l.Contains("broken.sql") || l.Contains("CodeCrawler: Exception")));
        }
    }
}
