/*
 * Execute writes the stored code, and the description only when it is not null, into the context's
 * response and returns an already completed task; derived responses can override Execute and call
 * the protected SetStatus to set the same status before writing more.
 */
using System.Threading.Tasks;

namespace PRIRONOR.HTTPServer
{
    /// <summary>
    /// A response that only sets the HTTP status code and, when given, its description.
    /// </summary>
    public class StatusResponse : IHttpResponseAction
    {
        private readonly int statusCode;
        private readonly string statusDescription;

        public StatusResponse(int statusCode, string statusDescription = null)
        {
            this.statusCode = statusCode;
            this.statusDescription = statusDescription;
        }

        protected void SetStatus(IHttpRequestResponseContext context)
        {
            context.Response.StatusCode = statusCode;
            // A null description leaves the response's existing description untouched.
            if (statusDescription != null)
                context.Response.StatusDescription = statusDescription;
        }

        public virtual Task Execute(IHttpRequestResponseContext context)
        {
            SetStatus(context);
            return Task.FromResult(0);
        }
    }
}
