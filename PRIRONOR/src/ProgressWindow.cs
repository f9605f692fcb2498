using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// A small status window with a message and a progress bar, running on a thread of its own so
	/// it stays live while the calling thread works (exit, backup, print preview). Shown by
	/// BeginDisplay, closed by EndDisplay; every call may come from any thread.
	/// </summary>
	public class ProgressWindow : Form, IStatusUpdate
	{
		protected readonly Label lblText = new Label();
		protected readonly ProgressBar progressBar = new ProgressBar();
		protected readonly Button btnCancel = new Button();
		private SynchronizationContext _syncContext;
		private ApplicationContext _context;	// of the window's own thread's loop
		private int _progress = 0;
		private string _updateText = null;
		private volatile bool _ended = false;
		protected Color TextColor = SystemColors.ControlText;

		public ProgressWindow()
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			ClientSize = new Size(420, 96);

			lblText.SetBounds(12, 10, 396, 36);
			progressBar.SetBounds(12, 52, 396, 18);
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			btnCancel.Text = "Cancel";
			btnCancel.Visible = false;
			btnCancel.SetBounds(332, 72, 76, 22);
			btnCancel.Click += (s, e) => Close();
			Controls.AddRange(new Control[] { lblText, progressBar, btnCancel });
		}

		/// <summary>
		/// Creates the window on a new STA thread (on Mono on the shared UI thread,
		/// UIThreadSyncContext.Shared) and returns it once its thread runs.
		/// </summary>
		public static ProgressWindow CreateInThread(string text)
		{
			ProgressWindow pw = StartInThread(() => new ProgressWindow());
			pw.Update(text, 0);
			return pw;
		}

		protected static T StartInThread<T>(Func<T> create) where T : ProgressWindow
		{
			T win = null;
			using (var created = new ManualResetEventSlim(false))
			{
				ThreadStart start = () =>
				{
					UIThreadSyncContext.Install();
					T w = create();
					IntPtr h = w.Handle;	// the handle puts the thread's sync context in place
					w._syncContext = SynchronizationContext.Current;
					win = w;
					created.Set();
					if (UIThreadSyncContext.OnShared) return;
					// the loop ends at EndDisplay, then the window goes
					w._context = new ApplicationContext(w);
					Application.Run(w._context);
					w.Dispose();
				};
				if (UIThreadSyncContext.RunShared(start, true)) return win;
				Thread t = new Thread(start);
				t.Name = typeof(T).Name;
				t.IsBackground = true;
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				created.Wait();
			}
			return win;
		}

		public bool AllowCancel
		{
			get { return btnCancel.Visible; }
			set { UIPost(a => { btnCancel.Visible = value; ControlBox = false; }); }
		}

		public int Progress => _progress;
		public string UpdateText => _updateText;

		public void CenterIt(Point center)
		{
			UIPost(a => Location = new Point(center.X - Width / 2, center.Y - Height / 2));
		}

		public void BeginDisplay()
		{
			UIPost(a => { if (!IsDisposed) { Show(); Activate(); } });
		}

		public void EndDisplay()
		{
			if (_ended) return;
			_ended = true;
			SendOrPostCallback close = a => UIPost(b => { if (_context != null) _context.ExitThread(); else if (!IsDisposed) Close(); });
			// Mono ends the application (ApplicationExit) when a window's loop ends while no other
			// thread runs one: the splash's loop ends from within the shared UI thread's.
			if (UIThreadSyncContext.Shared != null) UIThreadSyncContext.Shared.Post(close, null);
			else close(null);
		}

		public void HideDisplay()
		{
			UISend(a => Hide());
		}

		public void ShowDisplay()
		{
			UISend(a => { if (!IsDisposed) Show(); });
		}

		public void BringToFrontAsync()
		{
			UIPost(a => { if (!IsDisposed) { TopMost = true; BringToFront(); } });
		}

		public void Update(string UpdateText = null, int? ProgressPercent = null, bool IsError = false)
		{
			if (UpdateText != null) _updateText = UpdateText;
			if (ProgressPercent.HasValue) _progress = Math.Max(0, Math.Min(100, ProgressPercent.Value));
			int p = _progress;
			string text = _updateText;
			UIPost(a =>
			{
				if (IsDisposed) return;
				lblText.Text = text ?? "";
				lblText.ForeColor = IsError ? Color.Firebrick : TextColor;
				progressBar.Value = p;
			});
		}

		/// <summary>
		/// Progress of a zip (backup) as the zip library reports it.
		/// </summary>
		public void Action_Progress(object sender, C1.C1Zip.ZipProgressEventArgs e)
		{
			int percent = e.FileLength > 0 ? (int)(100L * e.Position / e.FileLength) : _progress;
			Update(e.FileName, percent);
		}

		public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
		{
			try
			{
				_syncContext.Post(code, state);
				return true;
			}
			catch (Exception ex)
			{
				if (errorAction != MTErrorObj.Actions.None) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errorAction, null, null, ex, GetType().Name);
				return false;
			}
		}

		public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
		{
			try
			{
				if (SynchronizationContext.Current == _syncContext) code(state);
				else _syncContext.Send(code, state);
				return true;
			}
			catch (Exception ex)
			{
				if (errorAction != MTErrorObj.Actions.None) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errorAction, null, null, ex, GetType().Name);
				return false;
			}
		}
	}
}
