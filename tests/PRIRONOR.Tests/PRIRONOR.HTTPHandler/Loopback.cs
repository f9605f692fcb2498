/*
 * Provides loopback helpers and two in-process servers for network tests: a free-port finder, a
 * polling wait, an exact-length stream read, a TCP echo server and an HttpListener server. The
 * HttpServer answers through ContentResponse by acting as its own request context. It exposes the
 * listener context of the request being handled.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.HTTPServer;

namespace PRIRONOR.Tests.HTTPHandler
{
    static class Loopback
    {
        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back and then
            // released.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static T WaitFor<T>(Func<T> get, int ms = 5000) where T : class
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            T v;
            while ((v = get()) == null && DateTime.UtcNow < until) Thread.Sleep(20);
            return v;
        }

        public static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            // Read may return fewer bytes than asked, so it loops until n bytes arrive and throws
            // if the stream ends first.
            for (int got = 0, r; got < n; got += r)
                if ((r = s.Read(buf, got, n - got)) <= 0) throw new IOException("closed");
            return buf;
        }
    }

    /// <summary>Accepts TCP clients on 127.0.0.1; each runs an optional handshake, then gets its bytes echoed.</summary>
    sealed class EchoServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public EchoServer(Func<NetworkStream, bool> handshake = null)
        {
            listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        // When Dispose stops the listener, this call throws and the outer catch
                        // ends the accept loop.
                        var client = listener.AcceptTcpClient();
                        Task.Run(() =>
                        {
                            using (client)
                            {
                                var s = client.GetStream();
                                if (handshake != null && !handshake(s)) return;
                                var buf = new byte[4096];
                                int n;
                                while ((n = s.Read(buf, 0, buf.Length)) > 0) s.Write(buf, 0, n);
                            }
                        });
                    }
                }
                catch (Exception) { }
            });
        }
        public void Dispose() => listener.Stop();
    }

    /// <summary>An HttpListener whose answers go out through ContentResponse.</summary>
    sealed class HttpServer : IDisposable, IHttpRequestResponseContext
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Read by the interface members below; requests are handled one at a time, because the
        /// loop awaits each answer before accepting the next.
        /// </summary>
        HttpListenerContext ctx;
        public string Url { get; }

        public HttpServer()
        {
            Url = $"http://127.0.0.1:{Loopback.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    // Closing the listener in Dispose makes GetContext throw, which ends the loop.
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    var req = ctx.Request;
                    string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                    // The path /missing gets a 404 for the error tests; any other request is
                    // echoed as method with path and query, content type and body on separate
                    // lines.
                    IHttpResponseAction answer = req.Url.AbsolutePath == "/missing"
                        ? new ContentResponse(404, message: "nope")
                        : new ContentResponse(200, message: $"{req.HttpMethod} {req.Url.PathAndQuery}\n{req.ContentType}\n{body}");
                    await answer.Execute(this);
                    ctx.Response.Close();
                }
            });
        }

        public IHttpAsyncHostHandlerContext HostContext => null;
        public HttpListenerRequest Request => ctx.Request;
        public IPrincipal User => null;
        public HttpListenerResponse Response => ctx.Response;
        public Stream OutputStream => ctx.Response.OutputStream;
        public void Dispose() => listener.Close();
    }
}
