using System;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The program runs each window on a UI thread of its own and reaches a window through the
	/// SynchronizationContext its thread had. Mono's WindowsFormsSynchronizationContext hands every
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
