/*
 * Briefly labels every attached screen with its number. One borderless window per screen, sorted
 * by device name, covers that screen's bounds and paints n+1 as a large outlined digit; the
 * background is made transparent by the color key. A thread-pool timer fires after the display
 * duration, closes the windows through BeginInvoke, reactivates the optional parent form and then
 * runs the completion action. The static window list serves as both the lock and the busy flag.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	public class MonitorIDDisplay
	{
		public const int DEF_DISPLAY_DURATION = 2500;
		private static Form _parentFocusForm = null;
		private static Action _displayCompleteAction = null;

		private static System.Threading.Timer DisplayTimer = null;

		private static List<_monitorIDForm> _shownWin = new List<_monitorIDForm>();

		public static void ShowMonitorIDs
			(
			Form parentFocusForm = null,
			Action _completeAction = null,
			int displayDuration = DEF_DISPLAY_DURATION
			)
		{
			lock (_shownWin)
			{
				// A second request while labels are still shown is dropped, and its parent form
				// and completion action are never used.
				if (_shownWin.Count > 0)
					return;

				_parentFocusForm = parentFocusForm;
				_displayCompleteAction = _completeAction;

				var screens = Screen.AllScreens;
				if (screens != null)
				{
					screens =
						screens.OrderBy(X => X.DeviceName).ToArray();

					for (int n = 0; n < screens.Length; n++)
					{
						_monitorIDForm monitorForm = new _monitorIDForm();
						monitorForm.Left = screens[n].Bounds.Left;
						monitorForm.Top = screens[n].Bounds.Top;
						monitorForm.Width = screens[n].Bounds.Width;
						monitorForm.Height = screens[n].Bounds.Height;
						monitorForm.MonitorNumber = n + 1;
						monitorForm.Show();
						_shownWin.Add(monitorForm);
					}
				}

				// The callback disposes the timer on its first run, so the timer acts as a
				// one-shot despite the period.
				DisplayTimer = new System.Threading.Timer(DisplayTimer_Callback, null, displayDuration, 99999);
			}
		}

		private static void DisplayTimer_Callback(object state)
		{
			try
			{
				lock (_shownWin)
				{
					if (DisplayTimer != null)
					{
						DisplayTimer.Dispose();
						DisplayTimer = null;
					}

					for (int n = _shownWin.Count - 1; n >= 0; n--)
					{
						var win = _shownWin[n];
						// The callback runs on a thread-pool thread, so each Close is sent to the
						// thread that owns the window.
						win.BeginInvoke((Action)(() =>
						{
							win.Close();
						}));
					}
					_shownWin.Clear();

					if (_parentFocusForm != null && !_parentFocusForm.IsDisposed)
						_parentFocusForm.BeginInvoke((Action)(() =>
						{
							try
							{
								if (_parentFocusForm != null && !_parentFocusForm.IsDisposed)
									_parentFocusForm.Activate();
							}
							catch (Exception) { }
						}));
					// The completion action runs on the timer thread while the list is still
					// locked, and any exception it throws is swallowed by the outer catch.
					if (_displayCompleteAction != null)
						_displayCompleteAction();
				}
			}
			catch (Exception) { }
		
	}
	}

	internal class _monitorIDForm : Form
	{
		public int MonitorNumber = 0;
		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				cp.ExStyle |= 0x08;  // Turn on WS_EX_TOPMOST
				cp.ExStyle |= 0x08000000; // Turn on WS_EX_NOACTIVATE
				return cp;
			}
		}

		private System.ComponentModel.IContainer components = null;

		public _monitorIDForm()
		{
			InitializeComponent();
			MaximizeBox = false;
			MinimizeBox = false;
			ControlBox = false;
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.None;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// MonitorIDDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.DimGray;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(753, 543);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MonitorIDDisplay";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "MonitorForm";
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.DimGray;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MonitorForm_Paint);
			this.ResumeLayout(false);
		}

		private void MonitorForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			using (Font font = new Font(FontFamily.GenericSansSerif, 200))
			{
				string text = MonitorNumber.ToString();
				var g = e.Graphics;
				var size = text.Measure(font);
				// Scales the 200-point measurement by the smaller of the width and height ratios,
				// times 1.2, so whichever screen side is tighter limits the digit size.
				float bestSize = Math.Min(
					200 * 1.2f * this.Width / size.Width,
					200 * 1.2f * this.Height / size.Height);

				using (Font newFont = new Font(FontFamily.GenericSansSerif, bestSize))
				{
					using (Pen pen = new Pen(Brushes.Black, 8))
					{
						using (GraphicsPath path = new GraphicsPath())
						{
							g.SmoothingMode = SmoothingMode.HighQuality;
							var newsize = text.Measure(newFont);
							// AddString takes the em size in pixels, hence the point size times
							// DpiY over 72.
							path.AddString(
								text,
								FontFamily.GenericSansSerif,
								(int)FontStyle.Regular, g.DpiY * bestSize / 72,
								new PointF((this.Width - newsize.Width) / 2, (this.Height - newsize.Height) / 2),
								new StringFormat());
							g.DrawPath(pen, path);
							// Filling after stroking covers the inner half of the 8-pixel black
							// outline with white.
							g.FillPath(Brushes.White, path);
						}
					}
				}
			}
		}
	}
}
