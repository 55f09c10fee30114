// Stand-in for Internet Explorer's browser control (AxSHDocVw, SHDocVw, mshtml), which needs COM
// and IE: members the Results window calls.
using System;
using System.Runtime.InteropServices;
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
        public object Document { get; private set; }
        public void BeginInit() { }
        public void EndInit() { }
        public object GetOcx() { return null; }
        public void Navigate(string url) { }
        public void Navigate2(ref object url) { }
    }
}
