/*
 * Drives the search form end to end over an index written directly with Lucene. The index holds
 * one database procedure with stored text and one C++ file whose text is indexed but not stored.
 * Search types a query and presses Go, and a timer waits for the results window, runs the test's
 * checks inside it and closes it. The message boxes shown along the way are returned. ClickTitle
 * clicks a hit's title in the results view and reads back the highlighted HTML page that the click
 * writes to the temp folder.
 */
extern alias elletor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Xunit;

namespace Tests
{
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// The opening tag the clicked pages put around each marked term. The results page marks
        /// terms with a B tag instead.
        /// </summary>
        private const string Mark = "<span style=\"background-color:Yellow\">";
        private readonly string cppFile = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N") + ".cpp");

        public SearchTests()
        {
            IndexFolder.Clear();
            // "widget" appears twice, once in a comment and once in a string, and "brand" appears
            // in a comment. This lets the clicked page be checked for comment, keyword and string
            // colouring.
            File.WriteAllText(cppFile, "// the widget counter\nconst char *name = \"widget\"; int count = 0; // by brand\n");
        }

        public void Dispose()
        {
            File.Delete(cppFile);
        }

        /// <summary>
        /// Indexes a database procedure as the crawlers write it (four stored fields), and the C++
        /// file with its text indexed but not stored, which the search reads as a file hit.
        /// </summary>
        private void IndexDataAndFile()
        {
            Write(Doc("CREATE PROCEDURE GetWidgets AS<br/>SELECT brand, name FROM parts -- every widget<br/>", Field.Store.YES, "shop=>PROCEDURE->GetWidgets", "GetWidgets"),
                  Doc(File.ReadAllText(cppFile), Field.Store.NO, cppFile, Path.GetFileName(cppFile)));
        }

        /// <summary>
        /// Every field is a TextField, so all four are analysed. The crc field is a fixed "1".
        /// </summary>
        private static Document Doc(string text, Field.Store store, string path, string title)
        {
            Document doc = new Document();
            doc.Add(new TextField("text", text, store));
            doc.Add(new TextField("path", path, Field.Store.YES));
            doc.Add(new TextField("title", title, Field.Store.YES));
            doc.Add(new TextField("crc", "1", Field.Store.YES));
            return doc;
        }

        private static void Write(params Document[] docs)
        {
            // Uses the same StandardAnalyzer version as the search. Called with no documents, it
            // still commits an index that is empty, which the last test relies on.
            using (IndexWriter writer = new IndexWriter(FSDirectory.Open(IndexFolder.Path), new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48))))
            {
                foreach (Document doc in docs)
                    writer.AddDocument(doc);
                writer.Commit();
            }
        }

        /// <summary>
        /// Types the query in the search box and presses Go; when the results window opens,
        /// inResults runs in it and the window is closed. Returns the message boxes shown.
        /// </summary>
        private static List<string> Search(string query, Action<Form> inResults)
        {
            var search = new elletor::ElleTor.SearchForm();
            search.Show();
            Ui.Field<TextBox>(search, "textBoxQuery").Text = query;
            Exception error = null;
            // Polls every 100 ms because the results window appears only after the click.
            // Returning early keeps the timer polling until a visible form named Results exists.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form results = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "Results" && f.Visible);
                if (results == null) return;
                // The timer is stopped before the checks run, so a callback that pumps events
                // cannot enter the tick a second time.
                timer.Stop();
                try { inResults(results); }
                catch (Exception ex) { error = ex; }
                results.Close();
            };
            List<string> boxes = Ui.MessageBoxes(() => { timer.Start(); Ui.Field<Button>(search, "button1").PerformClick(); });
            timer.Dispose();
            search.Dispose();
            if (error != null) throw new Exception("in the results window", error);
            return boxes;
        }

        private static RichTextBox View(Control c)
        {
            // Depth-first search through child controls for the first RichTextBox; it returns null
            // if there is none.
            return c as RichTextBox ?? c.Controls.Cast<Control>().Select(View).FirstOrDefault(v => v != null);
        }

        /// <summary>Clicks the hit's title link and returns the page the click writes.</summary>
        private static string ClickTitle(Form results, string title)
        {
            RichTextBox view = View(results);
            // One character past the title's start puts the point inside the link, and the +1 on X
            // and Y moves it into the glyph.
            System.Drawing.Point at = view.GetPositionFromCharIndex(view.Text.IndexOf(title) + 1);
            // The existing pages are listed first so the new page can be found by difference.
            // Single then fails if the click wrote no page or more than one.
            string[] before = System.IO.Directory.GetFiles(Path.GetTempPath(), "gplexresults*.html");
            // OnMouseUp is protected, so it is invoked by reflection with a single left click at
            // the computed point.
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X + 1, at.Y + 1, 0) });
            Application.DoEvents();
            // The link's own navigation ends back on the results page.
            Assert.Contains("Database and Files", view.Text);
            string written = System.IO.Directory.GetFiles(Path.GetTempPath(), "gplexresults*.html").Except(before).Single();
            string html = File.ReadAllText(written);
            // Deleting the page keeps it out of the next click's before-list.
            File.Delete(written);
            return html;
        }

        [Fact]
        public void SearchListsDataAndFileHitsAndAClickWritesTheirHighlightedPages()
        {
            IndexDataAndFile();
            string page = null, data = null, file = null, shown = null;
            bool onScreen = false;

            Assert.Empty(Search("widget", results =>
            {
                // Once it has slid up, the whole window lies on screen, its close picture with it.
                for (int i = 0; i < 100 && !onScreen; i++, Application.DoEvents(), System.Threading.Thread.Sleep(20))
                    onScreen = Screen.GetWorkingArea(results).Contains(results.Bounds);
                page = File.ReadAllText(Ui.Field<string>(results, "sUrlResults"));
                shown = View(results).Text;
                data = ClickTitle(results, "GetWidgets");
                file = ClickTitle(results, Path.GetFileName(cppFile));
            }));

            Assert.True(onScreen);
            // Both the procedure and the file are counted as hits.
            Assert.Contains("<b>2</b>", page);
            // The link target is a single digit.
            Assert.Matches("<b>Db: </b></font><FONT size=-1><a href=\\d>GetWidgets</a></font><br/>", page);
            Assert.Matches("<b>File: </b></font><FONT size=-1><a href=\\d>" + Path.GetFileName(cppFile) + "</a></font><br/>", page);
            // The results page marks the term inside both hits' text, including the file, whose
            // text the index does not store.
            Assert.Contains("parts -- every <B style='color:black;background-color:#ffff66'>widget</b>", page);
            Assert.Contains("// the <B style='color:black;background-color:#ffff66'>widget</b> counter", page);
            Assert.Contains("<font size=-1 color=#008000>shop=&gt;PROCEDURE-&gt;GetWidgets</font>", page);
            Assert.Contains("<font size=-1 color=#008000>" + cppFile + "</font>", page);
            Assert.Contains("Db: GetWidgets", shown);
            // Database text is coloured as SQL, the file's text (read from its path) as C++.
            Assert.Contains("<span style=\"color:blue\">PROCEDURE</span>", data);
            Assert.Contains("<span style=\"color:green\">-- every " + Mark + "widget</span></span>", data);
            Assert.Contains("<span style=\"color:green\">// the " + Mark + "widget</span> counter</span>", file);
            Assert.Contains("<span style=\"color:blue\">const</span>", file);
            Assert.Contains("<span style=\"color:maroon\">&quot;" + Mark + "widget</span>&quot;</span>", file);
        }

        [Fact]
        public void AQuotedPhraseIsMarkedAsOnePhrase()
        {
            IndexDataAndFile();
            string page = null, data = null;

            Search("\"every widget\"", results =>
            {
                page = File.ReadAllText(Ui.Field<string>(results, "sUrlResults"));
                data = ClickTitle(results, "GetWidgets");
            });

            // Only the procedure holds "every widget", so there is one hit, and the two words are
            // marked as one span.
            Assert.Contains("<b>1</b>", page);
            Assert.Contains("<B style='color:black;background-color:#ffff66'>every widget</b>", page);
            Assert.Contains(Mark + "every widget</span>", data);
        }

        [Fact]
        public void AWordHoldingAndIsMarkedWholeOnBothPages()
        {
            IndexDataAndFile();
            string data = null, file = null;

            Search("brand", results =>
            {
                data = ClickTitle(results, "GetWidgets");
                file = ClickTitle(results, Path.GetFileName(cppFile));
            });

            // "brand" contains "and", and both pages must mark the whole word in one span.
            Assert.Contains(Mark + "brand</span>", data);
            Assert.Contains(Mark + "brand</span>", file);
        }

        [Fact]
        public void AFileGoneSinceTheCrawlLeavesEveryHitOnThePage()
        {
            IndexDataAndFile();
            // The file is deleted after indexing, yet its hit must still be listed next to the
            // procedure's.
            File.Delete(cppFile);
            string page = null;

            Assert.Empty(Search("widget", results => page = File.ReadAllText(Ui.Field<string>(results, "sUrlResults"))));

            Assert.Contains("<b>2</b>", page);
            Assert.Contains(">GetWidgets</a>", page);
            Assert.Contains(">" + Path.GetFileName(cppFile) + "</a>", page);
        }

        [Fact]
        public void ABlankQueryDoesNothingAndARejectedQueryShowsTheParsersMessage()
        {
            IndexDataAndFile();
            bool opened = false;

            // A blank query opens no window and shows no message box.
            Assert.Empty(Search("   ", results => opened = true));
            var boxes = Search("widget AND (", results => opened = true);

            Assert.False(opened);
            // The query the parser rejects shows one message box starting with the parser's text,
            // and no results window.
            Assert.StartsWith("Cannot parse 'widget AND ('", Assert.Single(boxes));
        }

        [Fact]
        public void AMissingOrEmptyIndexShowsTheCodesMessage()
        {
            // After Clear no index exists, so the message carries details. After an empty Write,
            // the plain message is shown alone.
            var missing = Search("widget", results => { });
            Write();
            var empty = Search("widget", results => { });

            Assert.StartsWith("The index doesn't exist or is damaged. Please rebuild the index.\r\n\r\nDetails:\r\n", Assert.Single(missing));
            Assert.Equal(new[] { "The index doesn't exist or is damaged. Please rebuild the index." }, empty);
        }
    }
}
