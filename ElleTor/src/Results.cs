/*
 * Shows search results from the URL in sUrlResults in a borderless window with an embedded
 * browser, and turns a clicked result into a highlighted HTML page opened outside the form. A
 * clicked element's href holds a Lucene document number, which is looked up in the index under the
 * common application data folder. Stored text is coloured as SQL, or the stored path is read from
 * disk and coloured as C++. The query passed to the constructor decides which terms are marked
 * yellow. The output goes to a new temporary HTML file that the shell opens. The form also
 * registers itself as a sink for the browser's old DWebBrowserEvents interface, whose members
 * appear as the empty methods at the end.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using SHDocVw;
using mshtml;
using System.Text.RegularExpressions;
using ColorizerLibrary.Control;
using System.IO;
#endregion

namespace ElleTor
{
    using Utility;
    using ColorizerLibrary.Config;
 
	public partial class Results : TransDialog
	{
        /// <summary>
        /// Connection point and Advise cookie for the DWebBrowserEvents sink. The cookie stays -1
        /// until Advise in the constructor succeeds.
        /// </summary>
        UCOMIConnectionPoint icp;
        int cookie = -1;
        private System.Windows.Forms.Panel panel1;
        private AxSHDocVw.AxWebBrowser axWebBrowser1;
        private System.Windows.Forms.PictureBox pictureBox2;

        /// <summary>
        /// Page the browser loads when the form loads, and reloads after any navigation to a URL
        /// without "gplexresults". The caller must set it before the form is shown.
        /// </summary>
        public string sUrlResults = "";


		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Supplies the close-button images: close_1 for normal, close_2 while hovering, close_3
        /// while pressed.
        /// </summary>
        System.Resources.ResourceManager rm = new System.Resources.ResourceManager("ElleTor.MyImages", System.Reflection.Assembly.GetExecutingAssembly());

        public Utility.MyReg reg = new Utility.MyReg("OblanexDB");  

        private ColorizerLibrary.CodeColorizer Colorizer;
        string sTerm = "";

        /// <summary>
        /// Lucene index folder, CommonApplicationData\OblanexDB, opened on every result click.
        /// </summary>
        string pathIndex = "";

        /// <summary>
        /// One colourizer control, reused for every click; its text property holds the HTML of the
        /// latest call only.
        /// </summary>
        protected ColorizerLibrary.Control.TextColorizerControl TextColorizerControl1 = new ColorizerLibrary.Control.TextColorizerControl();

		public Results(string sQuery)
		{
			InitializeComponent();

          

            // Passes the form itself to Advise, so the browser calls the public methods below with
            // the DWebBrowserEvents signatures.
            UCOMIConnectionPointContainer icpc
            = (UCOMIConnectionPointContainer)axWebBrowser1.GetOcx();
            Guid guid = typeof(DWebBrowserEvents).GUID;
            icpc.FindConnectionPoint(ref guid, out icp);
            icp.Advise(this, out cookie);
    
            // Places the window just below the working area's bottom-right corner, with
            // m_iLocation one window height higher. For a working area with right 1280 and bottom
            // 1000 and a 480x349 form, Location is (800,1000) and m_iLocation is (800,651).
            Rectangle r = Screen.GetWorkingArea(this);
            this.Location = new Point(r.Right - Size.Width, r.Bottom);
            m_iLocation = new Point(r.Right - Size.Width, r.Bottom - Size.Height);
            m_curLocation = new Point(r.Right - Size.Width, r.Bottom);
       
            pictureBox2.Image = (Bitmap)rm.GetObject("close_1.jpg");

            // The syntax engine has to be attached before ProcessAndHighlightText is called in the
            // display methods.
            Colorizer = DOMConfigurator.Configure();
            this.TextColorizerControl1.SyntaxEngine = Colorizer;

            pathIndex = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "OblanexDB");
            
            // The raw query is kept as given; the display methods strip quotes and split it each
            // time they run.
            sTerm = sQuery;
        }


        /// <summary>
        /// Turns every character that is not a word character, '%' or a space into a space. For
        /// example, "foo-bar(x)" becomes "foo bar x ".
        /// </summary>
        public string CleanInput(string strIn)
        {
            // Replace invalid characters with spaces.
          
          return Regex.Replace(strIn, @"[^\w\% ]", " ");

        }
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElleTor.Results));
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.axWebBrowser1);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(480, 352);
            this.panel1.TabIndex = 2;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox2.Location = new System.Drawing.Point(440, 8);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(13, 13);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.Close_Click);
            this.pictureBox2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Close_MouseDown);
            this.pictureBox2.MouseHover += new System.EventHandler(this.Close_MouseOver);
            // 
            // axWebBrowser1
            // 
            this.axWebBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axWebBrowser1.Enabled = true;
            this.axWebBrowser1.Location = new System.Drawing.Point(0, 0);
            this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
            this.axWebBrowser1.Size = new System.Drawing.Size(480, 352);
            this.axWebBrowser1.TabIndex = 2;
            this.axWebBrowser1.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebBrowser1_DocumentComplete);
            this.axWebBrowser1.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.axWebBrowser1_NavigateComplete2);
            // 
            // Results
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(480, 349);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Results";
            this.Text = "Results";
            this.Load += new System.EventHandler(this.Results_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
            this.ResumeLayout(false);

		}

 
        /// <summary>
        /// Reads the clicked element's outerHTML as XML, so the markup must be well-formed or the
        /// reader throws. With the resolver set to null, no external resources are fetched.
        /// </summary>
        private bool ClickEventHandler(IHTMLEventObj e)
        {
            XmlTextReader reader = new
            XmlTextReader(new StringReader(e.srcElement.outerHTML));
            reader.XmlResolver = null;

            reader.MoveToContent();
            reader.MoveToAttribute("href");

            // Reads the href attribute's value; ToInt32 needs a plain integer Lucene document
            // number, for example href="42". A new IndexSearcher is opened for each lookup and
            // closed once the document is read.
            while (reader.ReadAttributeValue())
            {
                Lucene.Net.Search.IndexSearcher searcher = new Lucene.Net.Search.IndexSearcher(Lucene.Net.Index.DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(pathIndex)));
                Lucene.Net.Documents.Document doc = searcher.Doc(Convert.ToInt32(reader.Value));
                searcher.IndexReader.Dispose();
                string text = doc.Get("text");

                // Documents with a stored "text" field are shown from the index; otherwise the
                // file at the stored "path" is read from disk.
                if(text != null)
                {
                    HighlightAndDisplayData(text);
                }
                else
                {
                    HighlightAndDisplayFile(doc.Get("path"), doc.Get("filename"));
                }
            }
                return true;
        }

        private void MouseOverEventHandler(IHTMLEventObj e)
        {

        }

        /// <summary>
        /// Each loaded page gets the click and mouse-over handlers on its document.
        /// </summary>
        private void axWebBrowser1_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
        {
            HTMLDocumentEvents2_Event doc = (HTMLDocumentEvents2_Event)axWebBrowser1.Document;
            doc.onclick += new HTMLDocumentEvents2_onclickEventHandler(ClickEventHandler);
            doc.onmouseover += new HTMLDocumentEvents2_onmouseoverEventHandler(MouseOverEventHandler);
        }

        /// <summary>
        /// Navigate2 takes the URL by ref as an object, hence the boxing into o.
        /// </summary>
        private void Results_Load(object sender, System.EventArgs e)
        {
            object o = sUrlResults;
            axWebBrowser1.Navigate2(ref o);
        }

            private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }

        /// <summary>
        /// Wired to the picture box's Click event: it resets the image and closes the form.
        /// </summary>
        private void Close_Click(object sender, System.EventArgs e)
        {
            pictureBox2.Image = (Bitmap)rm.GetObject("close_1.jpg");
            Close();
        }

        private void Close_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBox2.Image = (Bitmap)rm.GetObject("close_3.jpg");

        }

        private void Close_MouseOver(object sender, System.EventArgs e)
        {
            pictureBox2.Image = (Bitmap)rm.GetObject("close_2.jpg");


        }



        /// <summary>
        /// strSearch is used as a regular expression, not literal text, matched without regard to
        /// case. "$0" in strReplace inserts the whole match. For example, pattern "sel" on "SELECT"
        /// with "&lt;b&gt;$0&lt;/b&gt;" gives "&lt;b&gt;SEL&lt;/b&gt;ECT".
        /// </summary>
        public string CReplace(string strExpression, string strSearch,
                               string strReplace, int intMode)
        {

            // Instantiate the regular expression object.
            Regex r = new Regex(strSearch, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            if (r.Match(strExpression).Success)
            {
                strExpression = r.Replace(strExpression, strReplace);
            }

            return strExpression;

        }

        public string highlight(string strPhrase, string strPattern, string strType)
        {

            // Removes '%' and '"' from both ends only, so "\"name%\"" becomes "name".
            strPattern = strPattern.Trim(new char[] { '%', '"' });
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
                // Unknown type names get the same white-on-black style as "White".
                default:
                    strPhrase = CReplace(strPhrase, strPattern, "<b style='color:white;background-color:black'>$0</b>", 1);
                    break;
            }
            return strPhrase;
        }

        /// <summary>
        /// sfile is the path to read; sF is not read here. Each call writes a new temporary page
        /// whose name is made unique with a GUID, then hands it to the shell.
        /// </summary>
        public void HighlightAndDisplayFile(string sfile, string sF)
        {

            string sSearchTrim = sTerm;
            string filename = "gplexresults" + Guid.NewGuid().ToString() + ".html";
            string strFile = Path.Combine(Path.GetTempPath(), filename);

            System.IO.StreamReader file = new System.IO.StreamReader(sfile);
            string sData = file.ReadToEnd();
            file.Close();

            StreamWriter outfile = new StreamWriter(strFile);

            outfile.WriteLine("<html>");
            outfile.Write("<head><LINK href='http://www.styles.example/highlight.css' type='text/css' rel='STYLESHEET'></head>");
            outfile.WriteLine("<body><font face='Tahoma'>");

            

            string strBr = "<br/>";

            // Instantiate the regular expression object.
            Regex r2 = new Regex(strBr, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Case-insensitive, so "<BR/>" also becomes a newline before colouring.
            if (r2.Match(sData).Success)
            {
                sData = r2.Replace(sData, "\n");
            }

                string[] parts = sfile.Split(new char[] { '.' });
                string extension = "cpp";

                // A query holding any double quote is highlighted as one phrase with all quotes
                // removed. For example, "\"select top\"" highlights "select top".
                if (sSearchTrim.IndexOf("\"") > -1)
                {
                    sSearchTrim = sTerm.Replace("\"", "");


                    TextColorizerControl1.ProcessAndHighlightText("<code lang=\"" + extension + "\"> " + sData + "</code>");
                    TextColorizerControl1.Highlight(sSearchTrim, "Yellow");

                }
                else
                {
                    // Without quotes, the word "and" is blanked, then punctuation is blanked. For example,
                    // "foo and bar" becomes "foo   bar", and the split gives "foo", "", "", "bar";
                    // each entry, empty ones too, goes to Highlight.
                    sSearchTrim = sSearchTrim.Replace("\"", "");
                    sSearchTrim = Regex.Replace(sSearchTrim, @"\band\b", " ");
                    sSearchTrim = CleanInput(sSearchTrim);

                    string[] words = sSearchTrim.Split(' ');

                    TextColorizerControl1.ProcessAndHighlightText("<code lang=\"" + extension + "\"> " + sData + "</code>");

                    foreach (string phrase in words)
                    {
                        TextColorizerControl1.Highlight(phrase, "Yellow");
                    } 
                }

               outfile.WriteLine(TextColorizerControl1.text);

            outfile.WriteLine("</body></html>");
            outfile.Close();
            // Opens the page with the default handler for .html files.
            Process.Start(strFile);

        }


        /// <summary>
        /// Same flow as HighlightAndDisplayFile, but it colours text taken straight from the index
        /// as SQL.
        /// </summary>
        public void HighlightAndDisplayData(string sData)
        {

            string sSearchTrim = sTerm;
            string filename = "gplexresults" + Guid.NewGuid().ToString() + ".html";
            string strFile = Path.Combine(Path.GetTempPath(), filename);

            StreamWriter outfile = new StreamWriter(strFile);

            outfile.WriteLine("<html>");
            outfile.Write("<head><LINK href='http://www.styles.example/highlight.css' type='text/css' rel='STYLESHEET'></head>");
            outfile.WriteLine("<body><font face='Tahoma'>");


            string strBr = "<br/>";

            // Instantiate the regular expression object.
            Regex r2 = new Regex(strBr, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            if (r2.Match(sData).Success)
            {
                sData = r2.Replace(sData, "\n");
            }

            string extension = "sql";

            if (sSearchTrim.IndexOf("\"") > -1)
            {
                sSearchTrim = sSearchTrim.Replace("\"", "");


                TextColorizerControl1.ProcessAndHighlightText("<code lang=\"" + extension + "\"> " + sData + "</code>");
                TextColorizerControl1.Highlight(sSearchTrim, "Yellow");

            }
            else
            {
                sSearchTrim = sSearchTrim.Replace("\"", "");
                sSearchTrim = Regex.Replace(sSearchTrim, @"\band\b", " ");
                sSearchTrim = CleanInput(sSearchTrim);

                string[] words = sSearchTrim.Split(' ');

                TextColorizerControl1.ProcessAndHighlightText("<code lang=\"" + extension + "\"> " + sData + "</code>");

                foreach (string phrase in words)
                {
                    TextColorizerControl1.Highlight(phrase, "Yellow");
                }
            }


    

            outfile.WriteLine(TextColorizerControl1.text);

            outfile.WriteLine("</body></html>");
            outfile.Close();
            Process.Start(strFile);

        }



        /// <summary>
        /// Keeps the browser on the results page: when a navigation ends at a URL without
        /// "gplexresults", sUrlResults is loaded again.
        /// </summary>
        private void axWebBrowser1_NavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
        {

            if (e.uRL.ToString().IndexOf("gplexresults") < 0)
            {

                axWebBrowser1.Navigate(sUrlResults);

            }
        }


        /// <summary>
        /// From here to the end, the empty methods match the DWebBrowserEvents members the browser
        /// may call on this sink. Each event is received and ignored.
        /// </summary>
        public void PropertyChange(string Property)
        {
        }

        public void NavigateComplete(string URL)
        {
        }

        public void WindowActivate()
        {
        }

        public void FrameBeforeNavigate(string URL, int Flags,
          string TargetFrameName, ref object PostData, string Headers,
          ref bool Cancel)
        {
        }

        public void NewWindow(string URL, int Flags,
          string TargetFrameName, ref object PostData, string Headers,
          ref bool Processed)
        {
        }

        public void FrameNewWindow(string URL, int Flags,
          string TargetFrameName, ref object PostData, string Headers,
          ref bool Processed)
        {
        }

        public void TitleChange(string Text)
        {
        }

        public void DownloadBegin()
        {
        }

        public void DownloadComplete()
        {
        }

        public void WindowMove()
        {
        }

        public void WindowResize()
        {
        }

        public void Quit(ref bool Cancel)
        {
        }
        public void ProgressChange(int Progress, int ProgressMax)
        {
        }

        public void StatusTextChange(string Text)
        {
        }

        public void CommandStateChange(int Command, bool Enable)
        {
        }
        public void FrameNavigateComplete(string URL)
        {
        }
	}
}
