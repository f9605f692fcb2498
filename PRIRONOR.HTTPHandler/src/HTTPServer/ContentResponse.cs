/*
 * Sends a fixed text body as an HTTP response: the constructor stores the body, and Execute writes
 * the status, headers and body to the response. The body is sent as UTF-8 with a declared length
 * and no chunking.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PRIRONOR.Util;

namespace PRIRONOR.HTTPServer
{
    public sealed class ContentResponse : StatusResponse
    {
        private readonly string response;
        public string ContentType = null;
        public ContentResponse(int statusCode, string message = null) : this(statusCode, null, message) { }
        public ContentResponse(int statusCode, string statusDescription, string response)
            : base(statusCode, statusDescription)
        {
            // An empty or null body becomes a single space, so the length passed as the
            // StreamWriter buffer size is at least 1; the log line below still shows the value as
            // passed in.
            if (string.IsNullOrEmpty(response))
                this.response = " ";
            else
                this.response = response;
            if (PRIRONOR.Util.MTLogging.Level(20))
                System.Diagnostics.Trace.WriteLine($"API HTTP SERVER - SEND RESPONSE: statusCode={statusCode}, statusDescription={statusDescription}, response=\r\n{response}");
        }
        public static string DefaultContentType = "text/html";
        public override async Task Execute(IHttpRequestResponseContext context)
        {
            SetStatus(context);
            // Counts UTF-8 bytes rather than characters, to match the writer's encoding; for
            // example, "é" gives a length of 2. Because the writer adds no BOM, the declared
            // length equals the bytes written.
            context.Response.ContentLength64 = Encoding.UTF8.GetByteCount(this.response);
            context.Response.SendChunked = false;
            context.Response.ContentType = ContentType ?? DefaultContentType;

            // leaveOpen is true, so disposing the writer flushes the body but leaves the response
            // OutputStream open.
            using (var writer = new StreamWriter(context.Response.OutputStream, UTF8.WithoutBOM,
                this.response.Length, true))
            {
                await writer
                    .WriteAsync(this.response ?? "")
                    .LogExceptions("HttpAsyncHost.Execute");
            }
        }
    }
}
