using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElleTor
{
	/// <summary>
	/// Starts the tray program and keeps the windows its menu opens.
	/// </summary>
	public class Startup
	{
		public static frmPreferences optionsForm = null;

		[STAThread]
		static void Main()
		{
			Application.Run(new ElleTorApplicationContext());
		}

		/// <summary>
		/// Opens Crawl Setup, or brings the one already open to the front.
		/// </summary>
		public static void ShowOptionsForm()
		{
			if (optionsForm == null)
			{
				optionsForm = new frmPreferences();
				optionsForm.Closed += new EventHandler(optionsForm_Closed);
			}
			optionsForm.Show();
			optionsForm.Activate();
		}

		private static void optionsForm_Closed(object sender, EventArgs e)
		{
			optionsForm = null;
		}

		/// <summary>
		/// Shows whether the crawl service runs and how many documents the index holds.
		/// </summary>
		public static void ShowStatusWindow()
		{
			string sService;
			try
			{
				sService = new System.ServiceProcess.ServiceController("ObdaLor").Status.ToString();
			}
			catch (InvalidOperationException)
			{
				sService = "not installed";
			}
			string sCount;
			try
			{
				string pathIndex = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");
				using (Lucene.Net.Index.DirectoryReader reader = Lucene.Net.Index.DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(pathIndex)))
				{
					sCount = reader.NumDocs.ToString();
				}
			}
			catch (System.IO.IOException)
			{
				sCount = "0 (no index yet)";
			}

			Form statusForm = new Form();
			statusForm.Text = "Crawl Status";
			statusForm.ClientSize = new Size(260, 70);
			statusForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			statusForm.StartPosition = FormStartPosition.CenterScreen;
			Label lbStatus = new Label();
			lbStatus.Name = "lbStatus";
			lbStatus.Dock = DockStyle.Fill;
			lbStatus.TextAlign = ContentAlignment.MiddleCenter;
			lbStatus.Text = "Crawl service: " + sService + "\nDocuments in the index: " + sCount;
			statusForm.Controls.Add(lbStatus);
			statusForm.Show();
		}
	}
}
