extern alias elletor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Runs program code that may show message boxes: each box is read and closed as soon as it
    /// shows, and the texts come back in order.
    /// </summary>
    public static class Ui
    {
        public static List<string> MessageBoxes(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name != "MessageBoxForm") continue;
                    texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>A control or other member that a form of the program keeps in a field.</summary>
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Opens Crawl Setup, selects the top node given, fills the fields ("name=value", a box's value
        /// True or False) and presses
        /// Test Connection; returns the message boxes shown and whether Save is enabled after.
        /// </summary>
        public static List<string> TestConnection(int node, out bool saveEnabled, params string[] fields)
        {
            // Crawl Setup reads settings.xml beside the running exe (here the test host)
            string settings = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "settings.xml");
            if (!File.Exists(settings)) File.Copy(Path.Combine(Postgres.Root, "settings.xml"), settings);
            var form = new elletor::ElleTor.frmPreferences();
            form.Show();
            TreeView tree = Field<TreeView>(form, "treeView1");
            tree.SelectedNode = tree.Nodes[node];
            foreach (string f in fields)
            {
                Control field = Field<Control>(form, f.Split('=')[0]);
                string value = f.Substring(f.IndexOf('=') + 1);
                if (field is CheckBox box) box.Checked = bool.Parse(value);
                else field.Text = value;
            }

            List<string> texts = MessageBoxes(() => Field<Button>(form, "btnTestConnection").PerformClick());
            saveEnabled = Field<Button>(form, "btnAdd").Enabled;
            form.Close();
            return texts;
        }
    }
}
