/*
 * Contract for handing work to a UI context. UIPost and UISend each accept a Delegate or a
 * SendOrPostCallback, with optional state and an error action, and return a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRONOR.Util
{

	public interface IUIThreading
	{
		bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);
		bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);
		bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);
		bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);

		/// <summary>
		/// Counts post calls that ended in an error.
		/// </summary>
		long PostErrorCount { get; }

		bool IsClosed { get; }
		bool IsDisposed { get; }
		SynchronizationContext SyncContext { get; }
		TaskScheduler UITaskScheduler { get; }

	}

}
