/*
 * Drives the tray program through reflection as a user would: Ui.Field fetches a menu item or
 * button, PerformClick fires it, and Ui.MessageBoxes returns the texts of any boxes shown
 * meanwhile. Field initializers and the constructor take snapshots of settings.xml, the service's
 * ImagePath and the RunOnce value. Dispose exits every tray started through Start and then puts
 * those three back. The tests cover Crawl Setup saving entries with encrypted passwords, starting
 * and stopping the crawl service with its status and tooltip, the help item, and Exit.
 */
extern alias elletor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Microsoft.Win32;
using Xunit;
using Tray = elletor::ElleTor.ElleTorApplicationContext;

namespace Tests
{
    /// <summary>
    /// The tray program's jobs, each driven through its menu items as a user clicks them. Crawl
    /// Setup keeps settings.xml beside the running exe (here the test host); the service manager
    /// stand-in runs the LandeRen.exe of the test output folder. Both files and the registry values
    /// touched are put back afterwards.
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// The service's registry key; its ImagePath names the exe the service manager runs, so
        /// clearing it makes the service look uninstalled.
        /// </summary>
        const string ServiceKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ObdaLor";
        static readonly string Settings = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "settings.xml");
        static readonly string ServiceExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LandeRen.exe");
        /// <summary>
        /// Null means no settings.xml existed, and Dispose then deletes the one the test wrote.
        /// </summary>
        readonly string settingsBefore = File.Exists(Settings) ? File.ReadAllText(Settings) : null;
        readonly object imagePath = Registry.GetValue(ServiceKey, "ImagePath", null);
        readonly Utility.MyReg reg = new Utility.MyReg("OblanexDB");
        /// <summary>
        /// Read in the constructor because it needs reg, which is set in its own initializer.
        /// </summary>
        readonly object runOnce;
        /// <summary>
        /// Every tray opened through Start, so Dispose can exit each one and leave no icon behind
        /// for the next test.
        /// </summary>
        readonly List<Tray> trays = new List<Tray>();

        public TrayTests()
        {
            runOnce = reg["RunOnce"];
        }

        public void Dispose()
        {
            foreach (Tray tray in trays) Click(tray, "miExitApp");
            if (settingsBefore == null) File.Delete(Settings); else File.WriteAllText(Settings, settingsBefore);
            SetImagePath(imagePath);
            // A missing RunOnce is written back as an empty string.
            reg["RunOnce"] = runOnce ?? "";
        }

        static List<string> Click(object owner, string item) => Ui.MessageBoxes(() => Ui.Field<MenuItem>(owner, item).PerformClick());

        static List<string> Press(object owner, string button) => Ui.MessageBoxes(() => Ui.Field<Button>(owner, button).PerformClick());

        Tray Start(out List<string> boxes)
        {
            Tray tray = null;
            // The tray is built inside MessageBoxes so boxes shown by its constructor, such as a
            // missing service, are captured and closed.
            boxes = Ui.MessageBoxes(() => tray = new Tray());
            trays.Add(tray);
            return tray;
        }

        static void SetImagePath(object exe)
        {
            // CreateSubKey opens or creates the key; passing false to DeleteValue means a missing
            // ImagePath does not throw.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\ObdaLor"))
                if (exe == null) key.DeleteValue("ImagePath", false); else key.SetValue("ImagePath", exe);
        }

        /// <summary>Selects a node and fills the named fields; Save and Replace are enabled as a
        /// passed Test Connection leaves them (a File entry enables them itself).</summary>
        static void Enter(elletor::ElleTor.frmPreferences form, TreeNode node, params string[] fields)
        {
            Ui.Field<TreeView>(form, "treeView1").SelectedNode = node;
            foreach (string f in fields)
            {
                Control c = Ui.Field<Control>(form, f.Split('=')[0]);
                // A checkbox entry has no '=' and is simply checked; any other field gets the text
                // after the first '='.
                if (c is CheckBox box) box.Checked = true; else c.Text = f.Substring(f.IndexOf('=') + 1);
            }
            // Enabling Add and Replace directly stands in for a passed Test Connection, so no
            // server is needed.
            Ui.Field<Button>(form, "btnAdd").Enabled = Ui.Field<Button>(form, "btnReplace").Enabled = true;
        }

        /// <summary>settings.xml as the service reads it, after checking no password is in plain text.</summary>
        static LandeRen.SaveSettings Saved()
        {
            string text = File.ReadAllText(Settings);
            // Every test password ends in "-pw", so its absence from the file shows none was saved
            // as plain text.
            Assert.DoesNotContain("-pw", text);
            using (var reader = new StringReader(text))
                return (LandeRen.SaveSettings)new System.Xml.Serialization.XmlSerializer(typeof(LandeRen.SaveSettings)).Deserialize(reader);
        }

        static string ServiceDecrypt(string password)
        {
            // GetUninitializedObject builds the service without running its constructor, so its
            // private DecryptPassword can be called to check that the service reads back what the
            // tray wrote.
            object service = FormatterServices.GetUninitializedObject(typeof(LandeRen.LandeRen));
            return (string)typeof(LandeRen.LandeRen).GetMethod("DecryptPassword", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { password });
        }

        [Fact]
        public void CrawlSetupKeepsEachKindOfEntryInSettingsXmlWithPasswordsEncrypted()
        {
            File.WriteAllText(Settings, "<savesettings />");
            // With RunOnce "no", the icon's double-click opens Crawl Setup and sets RunOnce to
            // "yes".
            reg["RunOnce"] = "no";
            Tray tray = Start(out _);
            tray.GetType().GetMethod("ElleTorNotifyIcon_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, EventArgs.Empty });
            var form = elletor::ElleTor.Startup.optionsForm; // before Setup has run once, the icon opens Crawl Setup
            Assert.Equal("yes", reg["RunOnce"]);
            TreeNodeCollection nodes = Ui.Field<TreeView>(form, "treeView1").Nodes;

            // Top nodes, in order: 0 SQL Server, 1 Oracle, 2 DB2, 3 file entries.
            Enter(form, nodes[0], "tbDataSource=sqlhost", "tbUserId=sa", "tbPassword=sql-pw");
            Press(form, "btnAdd");
            Assert.True(form.bDatabaseSetupsIsTrue); // added with the folder node selected
            // Add writes settings.xml at once, so it can be read back before the form closes.
            Assert.Equal("sqlhost", Saved().SQLDBs.Single().database);
            Enter(form, nodes[0], "tbDataSource=trusted", "tbUserId=me", "tbPassword=trusted-pw", "cbTrustedConnection");
            Press(form, "btnAdd");
            Enter(form, nodes[1], "cbTNSEntries=orcl.world", "tbUserId=scott", "tbPassword=ora-pw");
            Press(form, "btnAdd");
            Enter(form, nodes[2], "tbServer=db2host", "tbPort=50000", "tbDataSource=sample", "tbUserId=db2admin", "tbPassword=db2-pw");
            Press(form, "btnAdd");
            // A file entry keeps its type in tbServer and its extension pattern in tbPort.
            Enter(form, nodes[3], "tbServer=SQL scripts", "tbPort=*.sql");
            Press(form, "btnAdd");
            var saved = Saved();
            Assert.Equal(new[] { "sqlhost sa no sql-pw", "trusted me yes trusted-pw" }, saved.SQLDBs.Select(s => s.database + " " + s.userid + " " + s.trustedconn + " " + ServiceDecrypt(s.password)));
            Assert.Equal("orcl.world scott ora-pw", saved.OracleDBs.Select(o => o.database + " " + o.userid + " " + ServiceDecrypt(o.password)).Single());
            Assert.Equal("db2host 50000 sample db2admin db2-pw", saved.DB2DBs.Select(d => d.server + " " + d.port + " " + d.database + " " + d.username + " " + ServiceDecrypt(d.password)).Single());

            // selecting an entry shows it (SelectRadioType stays empty) and Replace saves the edit
            Enter(form, nodes[3].Nodes[0], "tbPort=*.prc");
            Assert.Equal("SQL scripts", Ui.Field<TextBox>(form, "tbServer").Text);
            Press(form, "btnReplace");
            Assert.Equal("SQL scripts *.prc", Saved().FileItems.Select(f => f.filetype + " " + f.fileext).Single());

            // Delete Node by the button and by the tree's menu; folders are never deleted
            Enter(form, nodes[0].Nodes[1]);
            Press(form, "btnDelete");
            Assert.Equal(new[] { "Click the type of entry first: SQL, Oracle, or DB2\nafter entering your connection information press 'Save'" }, Press(form, "btnAdd")); // nothing selected
            Assert.Equal(new[] { "Select the the datasource Node you want to delete first." }, Click(form, "menuItem1"));
            // Deletes the DB2 entry through the tree's menu.
            Enter(form, nodes[2].Nodes[0]);
            Click(form, "menuItem1");
            // Deleting a folder node by button or by menu must leave settings.xml byte for byte
            // unchanged.
            string before = File.ReadAllText(Settings);
            Enter(form, nodes[1]);
            Press(form, "btnDelete");
            Click(form, "menuItem1");
            Assert.Equal(before, File.ReadAllText(Settings));
            // Expected counts: one SQL entry (sqlhost), one Oracle, no DB2 and one file entry.
            Assert.Equal(new[] { 1, 1, 0, 1 }, new[] { Saved().SQLDBs.Length, Saved().OracleDBs.Length, Saved().DB2DBs.Length, Saved().FileItems.Length });

            Press(form, "btnOK");
            Assert.True(form.IsDisposed);
            // Reopening Crawl Setup rebuilds the tree from settings.xml and shows the password
            // decrypted in its box.
            Click(tray, "miShowOptions");
            form = elletor::ElleTor.Startup.optionsForm;
            nodes = Ui.Field<TreeView>(form, "treeView1").Nodes;
            Assert.Equal(new[] { "sqlhost", "orcl.world", "SQL scripts" }, new[] { nodes[0], nodes[1], nodes[3] }.Select(n => n.Nodes.Cast<TreeNode>().Single().Text));
            Enter(form, nodes[0].Nodes[0]);
            Assert.Equal("sqlhost sa sql-pw", Ui.Field<TextBox>(form, "tbDataSource").Text + " " + Ui.Field<TextBox>(form, "tbUserId").Text + " " + Ui.Field<TextBox>(form, "tbPassword").Text);
            Press(form, "btnOK");

            // from then on the icon opens Search
            Tray next = Start(out _);
            // RunOnce is now "yes", so the same double-click opens Search instead of Crawl Setup.
            next.GetType().GetMethod("ElleTorNotifyIcon_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(next, new object[] { null, EventArgs.Empty });
            Assert.NotNull(next.searchForm);
            next.searchForm.Close();
        }

        static string StatusWindow(Tray tray)
        {
            Click(tray, "miStatusWindow");
            // Last picks the newest "Crawl Status" form in case an earlier one is still listed.
            Form status = Application.OpenForms.Cast<Form>().Last(f => f.Text == "Crawl Status");
            string text = status.Controls[0].Text;
            status.Close();
            return text;
        }

        [Fact]
        public void StartAndStopCrawlRunTheServiceAndStatusAndTooltipShowIt()
        {
            IndexFolder.Clear();
            // Writes three documents so both the status window and the tooltip have a known count
            // of 3.
            using (var writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(IndexFolder.Path), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48))))
                for (int i = 0; i < 3; i++)
                    writer.AddDocument(new Document { new StringField("path", "doc" + i, Lucene.Net.Documents.Field.Store.YES) });

            // With no ImagePath, the tray's constructor reports the service as not found.
            SetImagePath(null);
            Tray tray = Start(out List<string> boxes);
            Assert.Equal(new[] { "Please download and reinstall the application.\nService ObdaLor was not found on computer '.'." }, boxes);
            Assert.StartsWith("Could not Start Crawl.\n", Click(tray, "miStartCrawl").Single());
            Assert.Equal("Crawl service: not installed\nDocuments in the index: 3", StatusWindow(tray));
            NotifyIcon icon = Ui.Field<NotifyIcon>(tray, "ElleTorNotifyIcon");
            // The tooltip updates on its own, so the test polls for up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && icon.Text != "Index Count: 3"; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal("Index Count: 3", icon.Text);

            // installed: a settings.xml with no entries crawls nothing
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"), "<savesettings />");
            // Points the service at the test output's LandeRen.exe, whose settings.xml beside it
            // was just written empty.
            SetImagePath(ServiceExe);
            tray = Start(out boxes);
            Assert.Empty(boxes);
            MenuItem item = Ui.Field<MenuItem>(tray, "miStartCrawl");
            Assert.Equal("&Start Crawl", item.Text);
            Assert.Empty(Click(tray, "miStartCrawl"));
            Assert.Equal("St&op Crawl", item.Text);
            Assert.Equal("Crawl service: Running\nDocuments in the index: 3", StatusWindow(tray));
            // A tray started while the service runs reads its state and offers Stop at once.
            Assert.Equal("St&op Crawl", Ui.Field<MenuItem>(Start(out _), "miStartCrawl").Text); // a tray started while it runs
            Assert.Empty(Click(tray, "miStartCrawl"));
            Assert.Equal("&Start Crawl", item.Text);
            Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Stopped, new System.ServiceProcess.ServiceController("ObdaLor").Status);
        }

        [Fact]
        public void HelpShowsTheCodesMessageWhereNoOpenerCanOpenTheUrl()
        {
            // Mono 6.8 opens no URL by Process.Start, even with xdg-open installed
            Tray tray = Start(out _);
            Assert.StartsWith("Could not Launch Help Page.\nHelp us improve report this bug to bugs@product.example", Click(tray, "miHelp").Single());
        }

        [Fact]
        public void ExitHidesTheIconClosesCrawlSetupAndEndsTheProgram()
        {
            File.WriteAllText(Settings, "<savesettings />");
            Tray tray = Start(out _);
            Click(tray, "miShowOptions");
            Form form = elletor::ElleTor.Startup.optionsForm;
            // Application.Run blocks until the message loop ends, so the timer clicks Exit from
            // inside that loop after 100 ms.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => { timer.Stop(); Click(tray, "miExitApp"); };
            timer.Start();
            Application.Run(tray); // returns once the program's message loop ends

            Assert.False(Ui.Field<NotifyIcon>(tray, "ElleTorNotifyIcon").Visible);
            Assert.True(form.IsDisposed);
            // Exit closes Crawl Setup and also clears the static reference to it.
            Assert.Null(elletor::ElleTor.Startup.optionsForm);
        }
    }
}
