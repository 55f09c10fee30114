using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElleTor
{
	/// <summary>
	/// Borderless pop-up base: each time it is shown it slides from m_curLocation up to
	/// m_iLocation, which the derived form sets.
	/// </summary>
	public class TransDialog : System.Windows.Forms.Form
	{
		protected Point m_iLocation;
		protected Point m_curLocation;
		private System.Windows.Forms.Timer slideTimer = new System.Windows.Forms.Timer();

		public TransDialog()
		{
			slideTimer.Interval = 10;
			slideTimer.Tick += new EventHandler(slideTimer_Tick);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible)
			{
				this.Location = m_curLocation;
				slideTimer.Start();
			}
		}

		private void slideTimer_Tick(object sender, EventArgs e)
		{
			int y = Math.Max(this.Location.Y - 10, m_iLocation.Y);
			this.Location = new Point(m_iLocation.X, y);
			if (y == m_iLocation.Y)
				slideTimer.Stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				slideTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
