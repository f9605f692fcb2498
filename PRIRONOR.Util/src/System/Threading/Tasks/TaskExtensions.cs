using PRIRONOR.Util;

namespace System.Threading.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>
        /// In a continuation: rethrows the antecedent's fault as a PropagationException that keeps
        /// the stack trace of where it was propagated, and its cancellation as is.
        /// </summary>
        public static void PropagateExceptions(this Task task)
        {
            if (task.IsFaulted) throw new PropagationException(task.Exception.Unwrap());
            if (task.IsCanceled) throw new TaskCanceledException(task);
        }

        /// <summary>
        /// Observes the task's fault and records it with MTError under logText, so a fire-and-forget
        /// task never fails unseen; a cancellation is not recorded. With showIndicator false the
        /// error is only logged. The task itself is returned for chaining or awaiting.
        /// </summary>
        public static Task LogExceptions(this Task task, string logText = null, bool showIndicator = true)
        {
            task.ContinueWith(t => Record(t, logText, showIndicator), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        public static Task<T> LogExceptions<T>(this Task<T> task, string logText = null, bool showIndicator = true)
        {
            ((Task)task).LogExceptions(logText, showIndicator);
            return task;
        }

        private static void Record(Task t, string logText, bool showIndicator)
        {
            Exception ex = t.Exception.Unwrap();
            if (ex is OperationCanceledException)
                return;
            var act = showIndicator ? MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator : MTErrorObj.Actions.Log;
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, act, (logText ?? "TASK") + ": " + ex.Message, null, ex, logText);
        }

        /// <summary>
        /// Observes the task's fault so it is not raised as unobserved; the task itself is returned.
        /// </summary>
        public static Task IgnoreExceptions(this Task task)
        {
            task.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
    }
}

namespace System
{
    /// <summary>
    /// Wraps an exception that is passed on from one task to the next, with the stack trace of the
    /// place it was passed on from.
    /// </summary>
    public class PropagationException : Exception
    {
        public string SavedStackTrace { get; }

        public PropagationException(Exception inner) : base(inner?.Message, inner)
        {
            SavedStackTrace = inner?.StackTrace + Environment.NewLine + Environment.StackTrace;
        }
    }
}
