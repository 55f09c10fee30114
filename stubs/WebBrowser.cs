// Stand-in for Internet Explorer's browser control (AxSHDocVw, SHDocVw, mshtml), which needs COM
// and IE: members the Results window calls. It is a plain viewer, not a renderer: Navigate and
// Navigate2 read the local HTML file and show its text with each <a> element as a clickable link.
// A click raises the document's onclick with the link's markup (attributes quoted), then, unless
// the handler returns false, follows the href as IE's default action does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SHDocVw
{
    [Guid("EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B")]
    public interface DWebBrowserEvents
    {
    }
}

namespace mshtml
{
    public interface IHTMLElement
    {
        string outerHTML { get; }
    }

    public interface IHTMLEventObj
    {
        IHTMLElement srcElement { get; }
    }

    public delegate bool HTMLDocumentEvents2_onclickEventHandler(IHTMLEventObj pEvtObj);
    public delegate void HTMLDocumentEvents2_onmouseoverEventHandler(IHTMLEventObj pEvtObj);

    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onclickEventHandler onclick;
        event HTMLDocumentEvents2_onmouseoverEventHandler onmouseover;
    }
}

namespace AxSHDocVw
{
    using mshtml;

    public class DWebBrowserEvents2_NavigateComplete2Event
    {
        public object pDisp;
        public object uRL;
        public DWebBrowserEvents2_NavigateComplete2Event(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
    }

    public class DWebBrowserEvents2_DocumentCompleteEvent
    {
        public object pDisp;
        public object uRL;
        public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
    }

    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

    public class AxWebBrowser : Panel, System.ComponentModel.ISupportInitialize
    {
        public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public AxHost.State OcxState { get; set; }
        /// <summary>A new document object for each page, as IE gives.</summary>
        public object Document { get; private set; }

        private readonly RichTextBox view = new RichTextBox();
        /// <summary>The shown page's links: start and length in the view's text, and markup.</summary>
        private readonly List<Tuple<int, int, string>> links = new List<Tuple<int, int, string>>();
        private readonly ConnectionPoints ocx = new ConnectionPoints();
        private string sUrl;
        private int iNavigation;

        public AxWebBrowser()
        {
            view.ReadOnly = true;
            view.BorderStyle = BorderStyle.None;
            view.BackColor = System.Drawing.SystemColors.Window;
            view.Dock = DockStyle.Fill;
            view.MouseUp += view_MouseUp;
            view.MouseEnter += (s, e) => ((Page)Document)?.Over();
            Controls.Add(view);
        }

        public void BeginInit() { }
        public void EndInit() { }
        public object GetOcx() { return ocx; }
        public void Navigate2(ref object url) { Navigate(url.ToString()); }

        /// <summary>
        /// Loads the page at once and fires NavigateComplete2 then DocumentComplete; a navigation
        /// that a NavigateComplete2 handler starts supersedes this one, which then never completes.
        /// </summary>
        public void Navigate(string url)
        {
            int iThis = ++iNavigation;
            sUrl = url;
            string sHtml;
            try
            {
                sHtml = File.ReadAllText(new Uri(url).LocalPath);
            }
            catch (Exception ex)
            {
                sHtml = "The page cannot be displayed: " + WebUtility.HtmlEncode(ex.Message);
            }
            Show(sHtml);
            Document = new Page();
            NavigateComplete2?.Invoke(this, new DWebBrowserEvents2_NavigateComplete2Event(this, url));
            if (iThis == iNavigation)
                DocumentComplete?.Invoke(this, new DWebBrowserEvents2_DocumentCompleteEvent(this, url));
        }

        /// <summary>
        /// Shows the page's text as HTML lays it out in the plainest way: runs of white space become
        /// one space, br and the ends of p/tr/table/div start a new line, other tags are dropped,
        /// entities are decoded.
        /// </summary>
        private void Show(string sHtml)
        {
            StringBuilder sb = new StringBuilder();
            links.Clear();
            int iLinkText = -1, iLinkMarkup = 0;
            string sStartTag = null;
            sHtml = Regex.Replace(sHtml, @"<head>.*?</head>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (Match m in Regex.Matches(sHtml, @"<(/?)(\w+)([^>]*)>|[^<]+|<"))
            {
                string sTag = m.Groups[2].Value.ToLowerInvariant();
                bool bLineStart = sb.Length == 0 || sb[sb.Length - 1] == '\n';
                if (!m.Groups[2].Success)
                {
                    string sText = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"\s+", " "));
                    sb.Append(bLineStart ? sText.TrimStart(' ') : sText);
                }
                else if (sTag == "br" || m.Groups[1].Length > 0 && Regex.IsMatch(sTag, "^(p|tr|table|div)$"))
                {
                    if (sb.Length < 2 || sb[sb.Length - 2] != '\n' || !bLineStart) sb.Append('\n');
                }
                else if (sTag == "a" && m.Groups[1].Length == 0)
                {
                    iLinkText = sb.Length;
                    iLinkMarkup = m.Index + m.Length;
                    sStartTag = "<" + m.Groups[2].Value + Regex.Replace(m.Groups[3].Value, @"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))",
                        a => a.Groups[1].Value + "=\"" + (a.Groups[2].Value + a.Groups[3].Value + a.Groups[4].Value).Replace("\"", "&quot;") + "\"") + ">";
                }
                else if (sTag == "a" && sStartTag != null)
                {
                    links.Add(Tuple.Create(iLinkText, sb.Length - iLinkText, sStartTag + sHtml.Substring(iLinkMarkup, m.Index - iLinkMarkup) + m.Value));
                    sStartTag = null;
                }
            }
            view.Text = sb.ToString();
            foreach (Tuple<int, int, string> link in links)
            {
                view.Select(link.Item1, link.Item2);
                view.SelectionColor = System.Drawing.Color.Blue;
                view.SelectionFont = new System.Drawing.Font(view.Font, System.Drawing.FontStyle.Underline);
            }
            view.Select(0, 0);
        }

        private void view_MouseUp(object sender, MouseEventArgs e)
        {
            int i = view.GetCharIndexFromPosition(e.Location);
            Tuple<int, int, string> link = links.Find(l => l.Item1 <= i && i < l.Item1 + l.Item2);
            if (e.Button != MouseButtons.Left || view.SelectionLength > 0 || link == null)
                return;
            string sMarkup = link.Item3;
            if (!((Page)Document).Click(sMarkup))
                return;
            // The default action, after the click has been handled: follow the href.
            string sHref = Regex.Match(sMarkup, "href=\"([^\"]*)\"").Groups[1].Value;
            string sTarget = new Uri(new Uri(sUrl), WebUtility.HtmlDecode(sHref)).AbsoluteUri;
            BeginInvoke((MethodInvoker)(() => Navigate(sTarget)));
        }

        private class Element : IHTMLElement, IHTMLEventObj
        {
            public string outerHTML { get; set; }
            public IHTMLElement srcElement { get { return this; } }
        }

        private class Page : HTMLDocumentEvents2_Event
        {
            public event HTMLDocumentEvents2_onclickEventHandler onclick;
            public event HTMLDocumentEvents2_onmouseoverEventHandler onmouseover;

            /// <summary>
            /// Raises onclick; like a COM event sink's failure, an exception from a handler goes
            /// back to the browser, which reports it on stderr and carries on.
            /// </summary>
            public bool Click(string sMarkup)
            {
                try
                {
                    return onclick == null || onclick(new Element { outerHTML = sMarkup });
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("onclick: " + ex.GetType().Name + ": " + ex.Message);
                    return true;
                }
            }

            public void Over()
            {
                onmouseover?.Invoke(new Element { outerHTML = "<body/>" });
            }
        }

        /// <summary>GetOcx()'s connection points: Advise records each sink under a new cookie.</summary>
        private class ConnectionPoints : UCOMIConnectionPointContainer, UCOMIConnectionPoint
        {
            private readonly Hashtable sinks = new Hashtable();
            private Guid iid;
            private int iCookie;

            public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { iid = riid; ppCP = this; }
            public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = ++iCookie; sinks[pdwCookie] = pUnkSink; }
            public void Unadvise(int dwCookie) { sinks.Remove(dwCookie); }
            public void GetConnectionInterface(out Guid pIID) { pIID = iid; }
            public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = this; }
            public void EnumConnections(out UCOMIEnumConnections ppEnum) { throw new NotSupportedException(); }
        }
    }
}
