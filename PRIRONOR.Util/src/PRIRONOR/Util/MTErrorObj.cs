/*
 * Builds a record of one error or message: type, severity and action flags, an optional code,
 * message, details, exception and a UTC creation time. The main constructor stores its arguments
 * and then calls _buildMissingFields. That method fills a blank message or blank details from the
 * exception after peeling off invocation, aggregate and propagation wrappers, and it always
 * prefixes details with the application version and action flags. GetExceptionDetails turns an
 * exception into text and recurses into aggregate inner exceptions. LogError and ToString render
 * the record for Trace output.
 */
using System;
using System.Reflection;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

using static System.Math;


namespace PRIRONOR.Util
{

    public class MTErrorObj
    {
        /// <summary>
        /// Values are powers of two so kinds can be combined, e.g. Warning | Error = 6; each
        /// Description holds a short marker for the kind.
        /// </summary>
        [Flags]
        public enum ErrorTypes
        {
            [Description("")]
            None = 0,
            [Description("~INF~")]
            Info = 1,
            [Description("~WRN~")]
            Warning = 2,
            [Description("~ERR~")]
            Error = 4,
            // Note and Verbose are kinds of their own: the program's message switches treat them apart from Info.
            [Description("~INF~")]
            Note = 8,
            [Description("~INF~")]
            Verbose = 16,
        }

        [Flags]
        public enum Severities
        {
            None = 0,
            Low = 1,
            Medium = 2,
            High = 4,
            Critical = 8,
        }

        /// <summary>
        /// Flags say what should be done with the record and can be combined, e.g. Log | ShowToUser
        /// = 5; the combined value is written into every Details text as Err.Flags.
        /// </summary>
        [Flags]
        public enum Actions
        {
            None = 0,
            Log = 1,
            ShowIndicator = 2,
            ShowToUser = 4,
            ShowSync = 8,
            Shutdown = 16,
            UserError = 32, // Shows details we normally hide from users.
            NoStackTrace = 64,
        }

        /// <summary>
        /// Shared by all instances and written into each record's Details; it prints as empty text
        /// while unset.
        /// </summary>
        public static Version AppVersion { get; set; }

        public ErrorTypes ErrType { get; private set; }
        public Severities Severity { get; private set; }
        public Actions Action { get; private set; }
        private String _code;
        /// <summary>
        /// Returns an empty string rather than null, so LogError and ToString print nothing for an
        /// absent code.
        /// </summary>
        public String Code { get { return _code ?? ""; } private set { _code = value; } }
        public String Message { get; private set; }
        public String Details { get; set; }
        private Exception _exception;
        public Exception Exception { get { return _exception; } set { _exception = value; } }
        public DateTime DT { get; private set; }

        public MTErrorObj(ErrorTypes etype = ErrorTypes.Info, Severities sev=Severities.Low, Actions act=Actions.Log, string mess = null,
            string details = null, Exception exception = null, string code = null)
        {
            ErrType = etype;
            Severity = sev;
            Action = act;
            Message = mess;
            Details = details;
            Code = code;
            Exception = exception;
            DT = DateTime.UtcNow;
            _buildMissingFields();
        }

        /// <summary>
        /// For simple messages.
        /// </summary>
        /// <param name="mess"></param>
        public MTErrorObj(string mess) : this(ErrorTypes.Info, Severities.Low, Actions.Log, mess, null, null, null) { }

        /// <summary>
        /// Exception records default to Error type and Medium severity; message and details then
        /// come from the exception.
        /// </summary>
        public MTErrorObj(Exception ex) : this(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null) { }


        private void _buildMissingFields()
        {

            string msg = Message;
            string det = Details;

            // The exception is consulted only when the caller left the message or the details
            // blank; a supplied value is kept as it is.
            if (string.IsNullOrWhiteSpace(msg) || string.IsNullOrWhiteSpace(det))
            {
                if (Exception != null)
                {
                    try
                    {
                        Exception exx = Exception;
                        // For deep threaded calls, unwrap some of the TargetInvocationExceptions to get less nest to get at the errors
                        // of interest, and append the stack trace of the original exception before unwrapping.
                        if (exx is TargetInvocationException && exx.InnerException != null) exx = exx.InnerException;

                        // Unwrap all lambda expression exceptions
                        AggregateException ae = exx as AggregateException;
                        if (ae != null) { exx = ae.Unwrap(); }

                        // Unwrap all of our propagation exceptions, which are Extension wrappers that add stack trace information.
                        PropagationException pe = exx as PropagationException;
                        if (pe != null)
                        {
                            // The stack trace saved in the propagation wrapper wins over the
                            // wrapped exception's own, unless the caller already gave details; the
                            // wrapper is then dropped in favour of its inner exception.
                            det = det ?? MiscUtil.CleanStackTrace(pe.SavedStackTrace);
                            exx = exx.InnerException;
                        }

                        // Unwrap potential additional lambda expression exceptions
                        if (exx is AggregateException) exx = (exx as AggregateException).Unwrap();

                        msg = String.IsNullOrWhiteSpace(msg) ? exx.Message : msg;
                        det = String.IsNullOrWhiteSpace(det) ? GetExceptionDetails(exx) : det;

                    }
                    catch (Exception ee)
                    {
                        // A failure while unwrapping is only traced; message and details fall back
                        // to what the caller supplied.
                        Trace.WriteLine("*** ERROR INSIDE ERROR HANDLER !!!");
                        Trace.WriteLine("*** ERROR INSIDE ERROR HANDLER !!! STACK TRACE: " + MiscUtil.CleanStackTrace(ee.StackTrace));
                    }
                }
            }

            Message = msg; // Could be null or empty; we send message only for known errors.
            // Example: with AppVersion 2.1, Action Log and no details, Details becomes "AppVer:
            // 2.1 Err.Flags: Log"; otherwise the gathered text follows on a new line.
            if (string.IsNullOrWhiteSpace(det))
                Details = $"AppVer: {AppVersion} Err.Flags: {Action}";
            else
                Details = $"AppVer: {AppVersion} Err.Flags: {Action}\r\n{det}";

        }

        /// <summary>
        /// First lists each inner exception of an aggregate, under a header numbered from 0 and
        /// without stack traces. Then it adds the exception's type and, for a WebException, its
        /// status code and response text. When showStackTrace is set it adds the cleaned stack
        /// trace, plus the current call stack for an ObjectDisposedException.
        /// </summary>
        public static string GetExceptionDetails(Exception ex, bool showStackTrace = true)
        {
            StringBuilder sb = new StringBuilder();

            AggregateException ae = ex as AggregateException;
            if (ae != null)
            {
                int i = 0;
                foreach (Exception subex in ae.InnerExceptions)
                {
                    sb.Append($"================ INNER EXCEPTION {i} ================\r\n");
                    sb.AppendLine(GetExceptionDetails(subex, false));
                    i++;
                }
            }
            sb.AppendLine(ex?.GetType()?.ToString());
            if (ex is WebException)
                sb.AppendLine($" statusCode={(ex as WebException).GetStatusCode()}, ResponseString={(ex as WebException).GetResponseString()}");

            if (showStackTrace)
            {
                sb.AppendLine(":\n" + MiscUtil.CleanStackTrace(ex?.StackTrace));

                if (ex is ObjectDisposedException)  // The trick works on this often-enough-used Exception.
                    sb.AppendLine("FULL STACK TRACE:\n" + MiscUtil.CleanStackTrace(MiscUtil.StackTrace));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes to Trace with a category derived from ErrType; includeStackTrace decides whether
        /// the Details text, which carries any gathered stack trace, is written too.
        /// </summary>
        public virtual void LogError(bool includeStackTrace = true)
        {
            if (includeStackTrace)
            {
                Trace.WriteLine($"{Severity} {ErrType} {Code}: {MiscUtil.CleanStackTrace(Message)}\n{MiscUtil.CleanStackTrace(Details)}\r\n",
                    ErrType.GetEnumStringBase());
            }
            else
            {
                Trace.WriteLine($"{Severity} {ErrType} {Code}: {MiscUtil.CleanStackTrace(Message)}\r\n",
                    ErrType.GetEnumStringBase());
            }
        }

        public override string ToString()
        {
            return $"{GetType()}:  Type={ErrType} Severity={Severity} Action={Action} Code={Code} Message={MiscUtil.CleanStackTrace(Message)}\r\nDetails={MiscUtil.CleanStackTrace(Details)}";
        }
    }
}
