using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// A short notice to the user (a title and a text) in a small popup that closes by itself
	/// after StayUpTimeMs, or on a click. It shows at Location, or, when that is empty, at the
	/// lower right of the main screen. Show may be called from any thread.
	/// </summary>
	public class UserNotify
	{
		public Point Location { get; set; } = Point.Empty;
		public string Title { get; set; }
		public string Content { get; set; }
		public int StayUpTimeMs { get; set; } = 6000;

		public void Show()
		{
			ThreadStart start = () =>
			{
				PRIRONOR.Util.UIThreadSyncContext.Install();
				Form f = new Form();
				f.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				f.ShowInTaskbar = false;
				f.TopMost = true;
				f.StartPosition = FormStartPosition.Manual;
				f.Text = Title ?? "ChartPattern Trader";
				f.ClientSize = new Size(320, 90);
				var label = new Label() { Dock = DockStyle.Fill, Text = Content ?? "", Padding = new Padding(8) };
				label.Click += (s, e) => f.Close();
				f.Controls.Add(label);
				Rectangle wa = Screen.PrimaryScreen.WorkingArea;
				f.Location = Location != Point.Empty ? Location : new Point(wa.Right - f.Width - 8, wa.Bottom - f.Height - 8);
				var timer = new System.Windows.Forms.Timer() { Interval = Math.Max(500, StayUpTimeMs) };
				timer.Tick += (s, e) => { timer.Stop(); f.Close(); };
				f.Shown += (s, e) => timer.Start();
				f.FormClosed += (s, e) => timer.Dispose();
				PRIRONOR.Util.UIThreadSyncContext.Run(f);
			};
			if (PRIRONOR.Util.UIThreadSyncContext.RunShared(start)) return;
			Thread t = new Thread(start);
			t.Name = "UserNotify";
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
		}
	}
}
