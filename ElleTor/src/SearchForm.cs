/*
 * Shows a small borderless search box, runs the typed query against a Lucene.Net index kept under
 * the common application data folder, writes the hits as an HTML page in a temporary file and
 * opens that page in a Results dialog. button1_Click drives the whole path: it opens the index,
 * parses and runs the query, and builds one summary per hit. It uses generateDataSummary for
 * documents with stored text and generateFileSummary for documents that only point to a file on
 * disk. Each summary is stripped of tags, HTML-encoded and then highlighted, so only the inserted
 * highlight tags stay as markup. The close image swaps bitmaps from embedded image resources and
 * hides the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Resources;
using Lucene.Net.Analysis;

namespace ElleTor
{
    public class SearchForm : TransDialog
    {
        /// <summary>
        /// Non-greedy, so "&lt;b&gt;x&lt;/b&gt;" loses only its two tags and keeps x. Because '.'
        /// doesn't match a newline, a tag split across lines stays in the text.
        /// </summary>
        const string HTML_TAG_PATTERN = "<.*?>";

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox textBoxQuery;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox2;
        protected Point CloseBitmapLocation;
		protected Size CloseBitmapSize;
        private string pathIndex;

        private System.ComponentModel.Container components = null;
        protected Bitmap CloseBitmap = null;
        protected bool bIsMouseOverClose = false;
        public bool CloseClickable = true;
        protected bool bIsMouseDown = false;
        /// <summary>
        /// Source of the close images: close_1 is loaded at rest and after a click, close_2 on
        /// hover and close_3 on mouse down.
        /// </summary>
        private System.Resources.ResourceManager rm = new ResourceManager("ElleTor.MyImages",System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Opened anew on each Go click. Once opening succeeds, every exit path of button1_Click
        /// disposes its reader.
        /// </summary>
        private Lucene.Net.Search.IndexSearcher searcher = null;

        public SearchForm()
        {
            InitializeComponent();

			//give it a valid location!
            Rectangle rc = Screen.GetWorkingArea(this);
            // Puts the form right-aligned with its top on the working area's bottom edge.
            // m_iLocation gets the same x with the form's bottom on that edge, and m_curLocation
            // gets the same point as Location.
            Location = new Point(rc.Right - this.Size.Width, rc.Bottom);
            m_iLocation = new Point(rc.Right - this.Size.Width, rc.Bottom-this.Size.Height);
			m_curLocation = new Point(rc.Right-this.Size.Width,rc.Bottom);
			
			this.ShowInTaskbar = false;

            this.pictureBox2.Image = (Bitmap)rm.GetObject("close_1.jpg");

            // Pressing Enter in the query box runs button1_Click.
            this.AcceptButton = this.button1;
            // The index folder read on every search. A failure to open it that surfaces as an
            // IOException is reported by button1_Click.
            pathIndex = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),@"OblanexDB");

        }

        /// <summary>
        /// Keeps letters, digits, underscore, % and space, and turns every other character into a
        /// space. For example, "c++ (net)" becomes "c    net ".
        /// </summary>
        public string CleanInput(string strIn)
        {
            // Replace invalid characters with spaces.
            return Regex.Replace(strIn, @"[^\w\% ]", " ");
        }

        /// <summary>
        /// Releases the designer components only on an explicit Dispose, not from a finalizer, then
        /// lets the base class clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 184x120 borderless form filled by a white panel holding the logo image, the
        /// query box, the Go button and a 13x13 close image at the top right. The close image's
        /// Click, MouseDown and MouseHover events are wired to the title-bar handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
            this.textBoxQuery = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxQuery
            // 
            this.textBoxQuery.Location = new System.Drawing.Point(8, 72);
            this.textBoxQuery.Name = "textBoxQuery";
            this.textBoxQuery.Size = new System.Drawing.Size(168, 20);
            this.textBoxQuery.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.SystemColors.Control;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(72, 96);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(32, 20);
            this.button1.TabIndex = 1;
            this.button1.Text = "Go";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(24, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(152, 56);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.textBoxQuery);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(184, 120);
            this.panel1.TabIndex = 3;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(160, 8);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(13, 13);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.Close_Click);
            this.pictureBox2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Close_MouseDown);
            this.pictureBox2.MouseHover += new System.EventHandler(this.Close_MouseOver);
            // 
            // SearchForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.ClientSize = new System.Drawing.Size(184, 120);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchForm";
            this.Text = "SearchForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Treats strSearch as a case-insensitive regular expression and replaces every match.
        /// Input with no match comes back as it was.
        /// </summary>
        public string CReplace(string strExpression, string strSearch, string strReplace, int intMode)
        {
            string strResult;
            Regex regex = new Regex(strSearch, RegexOptions.IgnoreCase);
            strResult = strExpression;

            if (regex.Match(strExpression).Success)
            {
                strResult = regex.Replace(strExpression, strReplace);
            }
            return strResult;
        }

        /// <summary>
        /// Wraps every case-insensitive occurrence of the query in a styled &lt;b&gt; element
        /// through $0, the whole match. For example, query "\"net core\"" is trimmed to net core
        /// and wraps "Net core" in the summary. Because CleanInput has already removed regex
        /// metacharacters, the query is matched as literal text, including its spaces.
        /// </summary>
        public string highlight(string strPhrase, string strPattern, string strType)
        {
            strPattern = strPattern.Trim('%','"');
            strPattern = this.CleanInput(strPattern);
            // A match may not start inside an entity of the encoded summary, such as the quot of &quot;.
            strPattern = @"(?<!&#?\w*)" + strPattern;
            // An unknown colour name falls to the default branch, which gives the same
            // white-on-black style as "White".
            switch (strType)
            {
                case "Bold":
                    strPhrase = CReplace(strPhrase, strPattern, "<b>$0</b>", 1);
                    break;
                case "Red":
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:black;background-color:red'>$0</b>", 1);
                    break;
                case "Cyan":
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:black;background-color:cyan'>$0</b>", 1);
                    break;
                case "Green":
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:black;background-color:green'>$0</b>", 1);
                    break;
                case "Pink":
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:black;background-color:pink'>$0</b>", 1);
                    break;

                case "Yellow":
                    strPhrase = CReplace(strPhrase, strPattern, "<B style='color:black;background-color:#ffff66'>$0</b>", 1);
                    break;

                case "White":
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:white;background-color:black'>$0</b>", 1);
                    break;

                default:
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:white;background-color:black'>$0</b>", 1);
                    break;
            }
            return strPhrase;
        }

        /// <summary>
        /// Cuts a window of at most 128 characters from the stored text. For a 500-character text
        /// with the term at 300: iFrom=240 and iTo=368&lt;500, giving characters 240 to 367. With
        /// the term at 480: iFrom=420 and iTo=548, giving the last 80 characters. A term at
        /// position 128 or earlier, or not found, gives the first 128 characters. Text of 128
        /// characters or fewer is kept whole.
        /// </summary>
        public string generateDataSummary(string sData, string sTerm)
        {
            string sResult = "";
            int iPosition = 0;
            // <br/> is replaced before measuring, so the window counts text rather than line-break
            // markup. IndexOf is case-sensitive, so a term typed in a different case falls back to
            // the first 128 characters.
            sData = sData.Replace("<br/>", " ");
            sTerm = sTerm.Trim('"');
            iPosition = sData.IndexOf(sTerm);
            if (sData.Length > 128)
            {
                if (iPosition > 128 && iPosition > -1)
                {
                    int iFrom, iTo;
                    iFrom = iPosition - 60;
                    iTo = iFrom + 128;
                    if (iTo < sData.Length)
                    {
                        sResult = sData.Substring(iFrom, 128);
                    }
                    else
                    {
                        sResult = sData.Substring(iFrom);
                    }
                }
                else
                {
                    sResult = sData.Substring(0, 128);
                }
            }
            else
            {
                sResult = sData;
            }
            // The bold ellipsis is appended in every case, even when the whole text fits.
            sResult = sResult + "<b>...</b><br/>";
            return sResult;
        }
        /// <summary>
        /// Applies the same 128-character window as generateDataSummary to the whole content of the
        /// file at sPath. It doesn't replace &lt;br/&gt;, and a file of 128 characters or fewer is
        /// returned whole.
        /// </summary>
        public string generateFileSummary(string sPath, string sTerm)
        {
            string sResult = "";
            TextReader tr;
            try
            {
                tr = new StreamReader(sPath);
            }
            catch (IOException)
            {
                // A file moved or deleted since the crawl gives an empty summary.
                tr = new StringReader("");
            }
            int iPosition = 0;
            // Reads the entire file into memory before cutting the window.
            sResult = tr.ReadToEnd();
            tr.Close();
            sTerm = sTerm.Trim('"');
            iPosition = sResult.IndexOf(sTerm);
            if (sResult.Length > 128)
            {
                if (iPosition > 128 && iPosition > -1)
                {
                    int iFrom, iTo;
                    iFrom = iPosition - 60;
                    iTo = iFrom + 128;
                    if (iTo < sResult.Length)
                    {
                        sResult = sResult.Substring(iFrom, 128);
                    }
                    else
                    {
                        sResult = sResult.Substring(iFrom);
                    }
                }
                else
                {
                    sResult = sResult.Substring(0, 128);
                }
            }
            sResult = sResult + "<b>...</b><br/>";
            return sResult;
        }

        /// <summary>
        /// Builds the results page and shows it. Each early exit closes the writer, and after the
        /// index opens, also disposes the reader, before returning without a results window.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // A new GUID per search gives each search its own file. Nothing here deletes it.
            string tempfile = Path.Combine(Path.GetTempPath(), "gplexresults" + System.Guid.NewGuid().ToString()+ ".html");
            
            // Opened before the index, which is why every return path below closes it first.
            StreamWriter streamWriterResults = new StreamWriter(tempfile);
            streamWriterResults.WriteLine("<html><body><font face=\"Tahoma\">");
            try
            {
                searcher = new Lucene.Net.Search.IndexSearcher(Lucene.Net.Index.DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(pathIndex)));
            }
            catch (System.IO.IOException ex)
            {
                streamWriterResults.Close();
                MessageBox.Show("The index doesn't exist or is damaged. Please rebuild the index.\r\n\r\nDetails:\r\n" + ex.Message);
                return;
            }
            // MaxDoc below 1 means the index holds no documents, which is reported the same way as
            // a failed open.
            if (searcher.IndexReader.MaxDoc < 1)
            {
                streamWriterResults.Close();
                searcher.IndexReader.Dispose();
                MessageBox.Show("The index doesn't exist or is damaged. Please rebuild the index.");
                return;
            }
            // A query of only spaces ends quietly, leaving a temp file that holds just the opening
            // line.
            if (this.textBoxQuery.Text.Trim(' ') == string.Empty)
            {
                streamWriterResults.Close();
                searcher.IndexReader.Dispose();
                return;
            }
            string queryTxt = this.textBoxQuery.Text;
            try
            {

                // Terms without a field prefix search the "text" field, analysed with
                // StandardAnalyzer.
                Lucene.Net.QueryParsers.Classic.QueryParser parser = new Lucene.Net.QueryParsers.Classic.QueryParser(Lucene.Net.Util.LuceneVersion.LUCENE_48, "text", new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48));
                Lucene.Net.Search.Query q = parser.Parse(queryTxt);
                // Asking for MaxDoc results means no matching document is cut off.
                Lucene.Net.Search.TopDocs hits = searcher.Search(q, searcher.IndexReader.MaxDoc);

                streamWriterResults.WriteLine("<TABLE id=\"Table1\" cellSpacing=\"0\" cellPadding=\"0\" border=\"0\">");
                streamWriterResults.WriteLine("<TBODY>");
                streamWriterResults.WriteLine("<TR>");
                streamWriterResults.WriteLine("\t<TD vAlign=\"top\"><IMG height=\"58\" src=\"http://www.logo-host.example/images/logo_sm.gif\" width=\"119\" vspace=\"12\"\tborder=\"0\"></TD>");
                streamWriterResults.WriteLine("\t<TD>&nbsp;&nbsp;</TD>");
                streamWriterResults.WriteLine("\t<TD vAlign=\"top\"></TD>");
                streamWriterResults.WriteLine("</TR></TBODY></TABLE>");

                streamWriterResults.WriteLine("<TABLE id=\"Table6\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" border=\"0\">");
                streamWriterResults.WriteLine("\t<TR>");
                streamWriterResults.WriteLine("\t\t<TD bgColor=\"#3366cc\"><IMG height=\"1\" width=\"1\"></TD>");
                streamWriterResults.WriteLine("\t</TR>");
                streamWriterResults.WriteLine("</TABLE>");

                streamWriterResults.WriteLine("<TABLE id=\"Table7\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" bgColor=\"#e5ecf9\" border=\"0\">");
                streamWriterResults.WriteLine("\t<TR>");
                streamWriterResults.WriteLine("\t\t<TD noWrap bgColor=\"#e5ecf9\"><FONT size=\"+1\">&nbsp;<STRONG>Database and Files</STRONG></FONT>&nbsp;</TD>");
                streamWriterResults.WriteLine("\t\t<TD noWrap align=\"right\" bgColor=\"#e5ecf9\"><FONT size=\"-1\">Results");
                streamWriterResults.WriteLine("\t\t\t\t<b>" + hits.TotalHits + "</b>&nbsp;&nbsp;</FONT></TD>");
                streamWriterResults.WriteLine("\t</TR>");
                streamWriterResults.WriteLine("</TABLE>");
                streamWriterResults.WriteLine("<br/>");

                // Walks the hits in score order. The title link and summary for each hit go
                // straight to the file.
                for (int k = 0; k < hits.TotalHits; k++)
                {
                    Lucene.Net.Documents.Document doc = searcher.Doc(hits.ScoreDocs[k].Doc);
                    int id = hits.ScoreDocs[k].Doc;
                    string title = doc.Get("title");
                    string path = doc.Get("path");
                    string data = doc.Get("text");
                    string sSummary = "";
                    string sType = "";
                    // A document with stored text is labelled Db and summarised from that text.
                    // Otherwise it is labelled File and summarised by reading its path from disk.
                    if (data != null && data != "")
                    {
                        sSummary = this.generateDataSummary(data, this.textBoxQuery.Text);
                        sType = "<font size=-1><b>Db: </b></font>";
                    }
                    else
                    {
                        sSummary = this.generateFileSummary(path, this.textBoxQuery.Text);
                        sType = "<font size=-1><b>File: </b></font>";
                    }
                    // Strip, encode, then highlight: encoding first keeps markup from the document
                    // inert, and highlighting last keeps the <b> tags live.
                    sSummary = System.Net.WebUtility.HtmlEncode(StripHTML(sSummary));
                    // The link target is the Lucene document number of the hit.
                    string sTitleLink = @"<FONT size=-1><a href=" + id + ">" + System.Net.WebUtility.HtmlEncode(title) + "</a></font>";
                    streamWriterResults.WriteLine(sType + sTitleLink + "<br/>");
                    sSummary = this.highlight(sSummary, this.textBoxQuery.Text, "Yellow");

                    streamWriterResults.WriteLine("<font size=-1>" + sSummary + "</font>");
                    streamWriterResults.WriteLine("<font size=-1 color=#008000>" + System.Net.WebUtility.HtmlEncode(path) + "</font>");
                    streamWriterResults.Write("<br/><br/>");

                    // Lets pending window messages run between hits, so the UI keeps repainting
                    // during a long result list.
                    Application.DoEvents();
                }
                streamWriterResults.Write("</body/></html>");
                streamWriterResults.Close();
                searcher.IndexReader.Dispose();
            }
            catch (Exception ex)
            {
                streamWriterResults.Close();
                searcher.IndexReader.Dispose();
                MessageBox.Show(ex.Message);
                return;
            }
			
			// Hides the search box, shows the results page modally with the query and temp file
			// path, then disposes the dialog once it closes.
			this.Hide();
			Results oResult = new Results(textBoxQuery.Text);
			oResult.sUrlResults = tempfile;
			oResult.ShowDialog();
			oResult.Dispose();
			oResult = null;
			
        }
        /// <summary>
        /// Removes each tag match of HTML_TAG_PATTERN and keeps the text between tags.
        /// </summary>
        private static string StripHTML(string inputString)
        {
            return Regex.Replace(inputString, HTML_TAG_PATTERN, string.Empty);
        }

        #region routines for the title bar
        /// <summary>
        /// Restores the resting image so the next showing starts from it. Hiding rather than
        /// closing keeps this instance alive for reuse.
        /// </summary>
        private void Close_Click(object sender, System.EventArgs e)
        {
            this.pictureBox2.Image = (Bitmap)rm.GetObject("close_1.jpg");
            this.Hide();
        }

        /// <summary>
        /// Shows the pressed image until the click completes.
        /// </summary>
        private void Close_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.pictureBox2.Image = (Bitmap)rm.GetObject("close_3.jpg");
        }

        /// <summary>
        /// Shows the hover image once the pointer rests on the close image.
        /// </summary>
        private void Close_MouseOver(object sender, System.EventArgs e)
        {
            this.pictureBox2.Image = (Bitmap)rm.GetObject("close_2.jpg");
        }
        #endregion


    }

}
