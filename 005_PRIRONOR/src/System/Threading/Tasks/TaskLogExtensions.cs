using PRIRONOR.Util;

namespace System.Threading.Tasks
{
    public static class TaskLogExtensions
    {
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
    }
}
