/*
 * Finds the meaningful exception inside task-style AggregateException wrappers. Unwrap peels
 * layers that hold a single inner exception, GetWebException and HasCancels build on it to find a
 * WebException or a cancellation, and the WebException helpers read the HTTP status and body from
 * the attached response.
 */
using System.Net;
using System.Threading.Tasks;

namespace System
{
    public static class ExceptionExtensions
    {
        public static Exception Unwrap(this AggregateException ex)
        {
            Exception Reply = ex;
            // Only a layer with exactly one inner exception is peeled; e.g. an aggregate holding
            // an aggregate holding an IOException yields the IOException, while one holding two
            // exceptions is returned as is.
            if (ex.InnerExceptions.Count == 1)
            {
                Reply = ex.InnerException;
                if (Reply is AggregateException) Reply = (Reply as AggregateException).Unwrap();
            }
            return Reply;
        }
        public static Exception Unwrap(this Exception ex)
        {
            return (ex is AggregateException) ? ((ex as AggregateException).Unwrap() ?? ex) : ex;
        }
        public static WebException GetWebException(this AggregateException ex)
        {
            WebException Reply = null;
            if (ex.InnerExceptions.Count == 1)
            {
                // Looks one level deep only, so a WebException inside a nested aggregate gives
                // null.
                Reply = ex.InnerException as WebException;
            }
            return Reply;
        }
        public static WebException GetWebException(this Exception ex)
        {
            if (ex is AggregateException)
            {
                ex = (ex as AggregateException).Unwrap();
                // Still being an aggregate here means several inner exceptions; the first
                // WebException among them is taken.
                if (ex is AggregateException)
                {
                    foreach (Exception ex1 in (ex as AggregateException).InnerExceptions)
                    {
                        if (ex1 is WebException)
                        {
                            ex = ex1 as WebException;
                            break;
                        }
                    }
                }
            }
            // Also accepts a WebException found one level down, as the InnerException of a
            // wrapper.
            return (ex is WebException) ? ex as WebException : (ex.InnerException is WebException) ? ex.InnerException as WebException : null;
        }
        public static bool HasCancels(this AggregateException ex)
        {
            Exception Reason = ex.Unwrap();
            if (Reason is OperationCanceledException) return true;
            // Only the first inner exception is checked; TaskCanceledException counts because it
            // derives from OperationCanceledException.
            if ((Reason as AggregateException)?.InnerExceptions[0] is OperationCanceledException) return true;
            return false;
        }
        /// <summary>
        /// The HTTP status of the response carried by the exception; 0 when there is none.
        /// </summary>
        public static HttpStatusCode GetStatusCode(this WebException ex)
        {
            // A response that is not an HttpWebResponse also gives 0.
            return (ex?.Response as HttpWebResponse)?.StatusCode ?? 0;
        }
        /// <summary>
        /// The body of the response carried by the exception; null when there is none.
        /// </summary>
        public static string GetResponseString(this WebException ex)
        {
            var stream = ex?.Response?.GetResponseStream();
            if (stream == null) return null;
            // StreamReader defaults to UTF-8, and disposing it closes the response stream.
            using (var reader = new IO.StreamReader(stream)) return reader.ReadToEnd();
        }
    }
}
