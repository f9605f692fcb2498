using System;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The program runs each window on a UI thread of its own (on Mono all share one, see Shared)
	/// and reaches a window through the SynchronizationContext its thread had. Mono's
	/// WindowsFormsSynchronizationContext hands every
	/// Post and Send to the first UI thread of the process, whatever thread the context was taken on,
	/// so under Mono each UI thread gets this context instead: it marshals through a control made on
	/// that thread. Install() is called where a UI thread starts (and by MTManagedWindow for the
	/// window threads); on .NET it does nothing, as WinForms' own context is per thread there.
	/// </summary>
	public sealed class UIThreadSyncContext : SynchronizationContext
	{
		private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;
		private readonly Control _control;
		private readonly Thread _thread;

		private UIThreadSyncContext(Control control)
		{
			_control = control;
			_thread = Thread.CurrentThread;
		}

		/// <summary>Puts a context of the calling thread in place (Mono only; once per thread).</summary>
		public static void Install()
		{
			if (!isMono || Current is UIThreadSyncContext) return;
			// Mono would otherwise put its shared context back at each message loop.
			WindowsFormsSynchronizationContext.AutoInstall = false;
			Control control = new Control();
			IntPtr handle = control.Handle;		// made on this thread, so Invoke lands here
			SetSynchronizationContext(new UIThreadSyncContext(control));
		}

		/// <summary>
		/// On Mono, the program's UI thread, which all its windows share (null on .NET and until
		/// Share is called): Mono's X11 driver reads the X events of every thread over one
		/// connection, so a thread waiting there for an event of its own (a scrolling text box or
		/// list waits for its expose event) hangs for good once another thread's loop has taken it,
		/// and menus, modal boxes and timers are kept for the whole process, not per thread.
		/// </summary>
		public static UIThreadSyncContext Shared { get; private set; }

		/// <summary>
		/// True on the shared UI thread, whose message loop already runs and goes on (a window's
		/// thread-exit neither ends it nor disposes its Paintbox) when a window closes.
		/// </summary>
		public static bool OnShared => Shared != null && Current == Shared;

		/// <summary>Makes the calling UI thread the one all windows share (Mono only).</summary>
		public static void Share()
		{
			if (!isMono) return;
			Install();
			Shared = (UIThreadSyncContext)Current;
		}

		/// <summary>
		/// Runs start, the body of a window's thread, on the shared UI thread (waiting for it when
		/// wait is set) and returns true; returns false where windows get threads of their own.
		/// </summary>
		public static bool RunShared(ThreadStart start, bool wait = false)
		{
			if (Shared == null) return false;
			if (wait) Shared.Send(a => start(), null);
			else Shared.Post(a => start(), null);
			return true;
		}

		/// <summary>Application.Run(form) on a window's own thread; on the shared one the form is only shown.</summary>
		public static void Run(Form form)
		{
			if (OnShared) form.Show();
			else Application.Run(form);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_control.BeginInvoke(d, new object[] { state });
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			// as WinForms' own context does: a thread that has ended runs nothing more
			if (!_thread.IsAlive)
				throw new System.ComponentModel.InvalidAsynchronousStateException("The destination thread no longer exists.");
			if (!_control.InvokeRequired)
			{
				d(state);
				return;
			}
			// waits for the call, but not for a thread that ends meanwhile (Mono drops its calls)
			IAsyncResult result = _control.BeginInvoke(d, new object[] { state });
			while (!result.AsyncWaitHandle.WaitOne(100))
				if (!_thread.IsAlive)
					throw new System.ComponentModel.InvalidAsynchronousStateException("The destination thread no longer exists.");
			_control.EndInvoke(result);
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}
	}
}
