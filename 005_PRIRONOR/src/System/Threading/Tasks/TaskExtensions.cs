using System.Runtime.ExceptionServices;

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
