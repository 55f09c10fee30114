using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ElleTor
{
    public class ElleTorApplicationContext : ApplicationContext
    {
        // Note: By using this private static field, we allow this class to be a Singleton,
        // in which only one instance of this class can exist at any given time.
        private static ElleTorApplicationContext _currContext = null;
        bool bIsValidUser = false ;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon ElleTorNotifyIcon;
        private System.Windows.Forms.ContextMenu cmElleTorNotifyIcon;
        private System.Windows.Forms.MenuItem miExitApp;
        private System.Windows.Forms.MenuItem miShowApp;
        private System.Windows.Forms.MenuItem miShowFortune;
        private System.Windows.Forms.MenuItem miShowOptions;
        private System.Windows.Forms.MenuItem miStartCrawl;
        private System.Windows.Forms.MenuItem miStatusWindow;
        public System.Windows.Forms.MenuItem miLoginWindow;
        private System.Windows.Forms.MenuItem miLaunchBrowser;
        private System.Windows.Forms.MenuItem miHelp;
        private System.ServiceProcess.ServiceController serviceController1;
        
        Lucene.Net.Search.IndexSearcher searcher = null;
        String pathIndex="";

        public Utility.MyReg reg = new Utility.MyReg("OblanexDB");

        System.Resources.ResourceManager rm = new System.Resources.ResourceManager("ElleTor.Oblanex", System.Reflection.Assembly.GetExecutingAssembly());

        System.Timers.Timer timer = null;

        #region Methods setting up to import the C library
        [System.Runtime.InteropServices.DllImport("shell32.Dll")]
        public static extern int Shell_NotifyIcon(NotifyCommand cmd, ref NotifyIconData data);

        public enum NotifyCommand : int
        {
            Add = 0,
            Modify = 1,
            Delete = 2,
            SetFocus = 3,
            SetVersion = 4,
        }

        public enum NotifyFlags : int
        {
            Message = 1,
            Icon = 2,
            Tip = 4,
            State = 8,
            Info = 16,
            Guid = 32,
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            public struct NotifyIconData
        {
            public uint cbSize;
            public nint hWnd;
            public uint uID;
            public NotifyFlags uFlags;
            public uint uCallbackMessage;
            public nint hIcon;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public uint dwState;
            public uint dwStateMask;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            public uint uTimeoutOrVersion;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public uint dwInfoFlags;
        }


        [System.Runtime.InteropServices.DllImport("Kernel32.Dll")]
            public static extern uint GetCurrentThreadId();

        [System.Runtime.InteropServices.DllImport("user32.Dll")]
            public static extern int EnumThreadWindows(uint threadId, EnumThreadWndProc callback, uint param);

        public delegate int EnumThreadWndProc(nint hWnd, uint lParam);

        [System.Runtime.InteropServices.DllImport("user32.Dll")]
            public static extern int GetClassName(nint hWnd, System.Text.StringBuilder className, int maxCount);

        [System.Runtime.InteropServices.DllImport("user32.Dll")]
            public static extern int GetWindowText(nint hWnd, System.Text.StringBuilder className, int maxCount);

        [System.Runtime.InteropServices.DllImport("user32.Dll")]
            public static extern int GetWindowModuleFileName(nint hWnd, System.Text.StringBuilder className, int maxCount);

        private nint m_notifyWindow;
        private bool m_foundNotifyWindow;

        private int FindNotifyWindowCallback(nint hWnd, uint lParam)
        {
            StringBuilder className = new StringBuilder(256);
            GetWindowModuleFileName(hWnd, className, className.Capacity);
            if (className.ToString().ToUpper().IndexOf("ELLETOR") > -1)
            {
                m_notifyWindow = hWnd;
                m_foundNotifyWindow = true;
                return 0;
            }
            else
                return 1;

        }

        public void ShowBalloon(uint iconId ,string title , string text, uint timeout)
        {
            uint currentThreadID = GetCurrentThreadId();
            EnumThreadWndProc callback = new EnumThreadWndProc(FindNotifyWindowCallback);

            m_foundNotifyWindow = false;
            EnumThreadWindows(currentThreadID, callback, 0);

            if (m_foundNotifyWindow)
            {
                NotifyIconData data = new NotifyIconData();
                data.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(NotifyIconData));
                data.hWnd = m_notifyWindow;
                data.uID = iconId;
                data.uFlags = NotifyFlags.Info;
                data.uTimeoutOrVersion = timeout;
                data.szInfo = text;
                data.szInfoTitle = title;
                Shell_NotifyIcon(NotifyCommand.Modify, ref data);
            }
        }


        #endregion
        
        public ElleTorApplicationContext()
        {
            InitializeContext();
            if (_currContext == null)
            {
                _currContext = this;
            }
            try
            {
                System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController("ObdaLor");
                if (serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                {
                    miStartCrawl.Text = "&Start Crawl";
                }
                else
                {
                    miStartCrawl.Text = "St&op Crawl";
                }
                serviceController.Dispose();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show("Please download and reinstall the application.\n" + ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show("Please download and reinstall the application.\n" + ex.Message);
            }
            pathIndex = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");
            timer = new System.Timers.Timer();
            timer.Elapsed += new System.Timers.ElapsedEventHandler(ServiceTimer_Tick);
            StartAnimation();
        }
        public ElleTorApplicationContext(Form AppMainForm) : this()
        {   
            MainForm = AppMainForm;
        }

        public ElleTorApplicationContext CurrentContext
        {
            get { return _currContext; }
        }

        private void miExitApp_Click(object sender, EventArgs e)
        {
            ElleTorNotifyIcon.Visible = false;
            this.ExitThread();

            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
        private void miShowOptions_Click(object sender, EventArgs e)
        {
            Startup.ShowOptionsForm();
        }
        private void miStatusWindow_Click(object sender, EventArgs e)
        {
           Startup.ShowStatusWindow();
        }

        private void miHelp_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.product.example/help.html");
            }
            catch(Exception ex)
            {
                MessageBox.Show("Could not Launch Help Page.\nHelp us improve report this bug to bugs@product.example" + ex.Message);
            }
        }
        
        #region Search Form

        public SearchForm searchForm;
        private void miLaunchBrowser_Click(object sender, EventArgs e)
        {
            if (searchForm == null)
            {
                searchForm = new SearchForm();
                searchForm.Show();
                searchForm.Closed += new EventHandler(searchForm_Closed);
            }
            else
            {
                searchForm.Activate();
                searchForm.Show();
            }
        }

        public void searchForm_Closed(object sender, EventArgs e)
        {
            this.searchForm.Dispose();
            this.searchForm = null;           
        }

        #endregion

        private void miStartCrawl_Click(object sender, EventArgs e)
        {
            try
            {
                System.ServiceProcess.ServiceController serviceController1 = new System.ServiceProcess.ServiceController("ObdaLor");
                if (serviceController1.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                {
                    serviceController1.Start();
                    miStartCrawl.Text = "St&op Crawl";
                    this.ShowBalloon(1, "Oblanex Monitor", "Crawl started...", 500);
                }
                else
                {
                    serviceController1.Stop();
                    miStartCrawl.Text = "&Start Crawl";
                }
                serviceController1.Dispose();

            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show("Please download and reinstall the application.\n" + ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not Start Crawl.\nHelp us improve report this bug to bugs@product.example" + ex.Message);
            }
        }
        #region Methods to change the icon animation event

        private int iCurIcon = 0;

        private void StartAnimation()
        {
            
                timer.Interval = 1000;
                timer.AutoReset = true;
                timer.Enabled = true;
                timer.Start();
            
        }
        private void StopAnimation()
        {
            timer.AutoReset = false;
            timer.Enabled = false;            
        }

        private void ServiceTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                try
                {
                    searcher = new Lucene.Net.Search.IndexSearcher(Lucene.Net.Index.DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(pathIndex)));
                    searcher.IndexReader.Dispose();
                    ElleTorNotifyIcon.Text = "Index Count: " + searcher.IndexReader.MaxDoc.ToString();
                }
                catch (SystemException ex)
                {
                }
            }
            finally
            {
                timer.Start();
            }
            
            
        }

        #endregion
        private void LoadResource()
        {
        }

        private void InitializeContext()
        {
            this.components = new System.ComponentModel.Container();

            this.ElleTorNotifyIcon = new System.Windows.Forms.NotifyIcon();
            this.cmElleTorNotifyIcon = new System.Windows.Forms.ContextMenu();

            this.miShowFortune = new System.Windows.Forms.MenuItem();
            this.miShowApp = new System.Windows.Forms.MenuItem();
            this.miExitApp = new System.Windows.Forms.MenuItem();
            this.miShowOptions = new System.Windows.Forms.MenuItem();
            this.miStartCrawl = new System.Windows.Forms.MenuItem();
            this.miStatusWindow = new System.Windows.Forms.MenuItem();
            this.miLoginWindow = new System.Windows.Forms.MenuItem();
            this.miLaunchBrowser = new System.Windows.Forms.MenuItem();
            this.miHelp = new System.Windows.Forms.MenuItem();
            this.serviceController1 = new System.ServiceProcess.ServiceController();
            
            

            // ElleTorNotifyIcon
            this.ElleTorNotifyIcon.ContextMenu = this.cmElleTorNotifyIcon;
            
            this.ElleTorNotifyIcon.DoubleClick += new System.EventHandler(ElleTorNotifyIcon_DoubleClick);
            this.ElleTorNotifyIcon.Icon = (System.Drawing.Icon)rm.GetObject("gplexdbicon.ico");
            this.ElleTorNotifyIcon.Text = "Oblanex Monitor";              
            this.ElleTorNotifyIcon.Visible = true;
            // cmElleTorNotifyIcon
            this.cmElleTorNotifyIcon.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {       
                this.miShowOptions,
                this.miStartCrawl,
                this.miStatusWindow,
                this.miLaunchBrowser,
                this.miHelp,
                this.miExitApp});
         
           
                // miShowOptions
                this.miShowOptions.Index = 0;
                this.miShowOptions.Text = "&Crawl Setup";
                this.miShowOptions.Click += new System.EventHandler(this.miShowOptions_Click);

                if (reg["RunOnce"] == null || (reg["RunOnce"].ToString().ToUpper() != "YES"))
                {
                    this.miShowOptions.DefaultItem = true;
                }

                this.miStartCrawl.Index = 1;
                this.miStartCrawl.Text = "&Start Crawl";
                this.miStartCrawl.Click += new System.EventHandler(this.miStartCrawl_Click);

                // miStatusWindow
                this.miStatusWindow.Index = 2;
                this.miStatusWindow.Text = "Crawl S&tatus";
                this.miStatusWindow.Click += new System.EventHandler(this.miStatusWindow_Click);


                // miLaunchBrowser
                this.miLaunchBrowser.Index = 3;
                this.miLaunchBrowser.Text = "S&earch...";
                this.miLaunchBrowser.Click += new System.EventHandler(this.miLaunchBrowser_Click);

                if (reg["RunOnce"] != null )
                {
                    if (reg["RunOnce"].ToString().ToUpper() == "YES")
                    {
                        this.miShowOptions.DefaultItem = false;
                        this.miLaunchBrowser.DefaultItem = true;
                    }
                }
            
                // miHelp
                this.miHelp.Index = 4;
                this.miHelp.Text = "&Help";
                this.miHelp.Click += new System.EventHandler(this.miHelp_Click);

                // miExitApp
                this.miExitApp.Index = 5;
                this.miExitApp.Text = "E&xit";
                this.miExitApp.Click += new System.EventHandler(this.miExitApp_Click);

        }

        protected override void ExitThreadCore()
        {
            if (Startup.optionsForm != null)
            {
                Startup.optionsForm.Close();
            }
            base.ExitThreadCore();

        }

        private string SQLSafe(string str)
        {
            if (str == null)
                return "NULL";
            else if (str.Trim() == "")
                return "NULL";
            else if (str.Trim().ToUpper() == "NULL")
                return "NULL";
            else
                return  "'" + str.Trim().Replace("'", "''") + "'";
        }

        private void ElleTorNotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            foreach (MenuItem mi in cmElleTorNotifyIcon.MenuItems)
            {
                if (mi.DefaultItem)
                {
                    mi.PerformClick();
                    break;
                }
            }
        }


        public string Encrypt(string input)
        {
            Blowfish_NET.BlowfishSimple bf = new Blowfish_NET.BlowfishSimple("ENCRYPTION_KEY_PLACEHOLDER");
            return bf.Encrypt(input);
        }

        public string Decrypt(string input)
        {
            Blowfish_NET.BlowfishSimple bf = new Blowfish_NET.BlowfishSimple("ENCRYPTION_KEY_PLACEHOLDER");
            return bf.Decrypt(input);
        }
    }    
}
