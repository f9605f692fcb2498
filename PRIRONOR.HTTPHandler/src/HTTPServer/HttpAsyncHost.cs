/*
 * Accepts HTTP requests with HttpListener, passes each to one handler, and runs the response
 * action the handler returns. RunAsync checks the handler's optional initialization and
 * configuration traits, binds the prefixes, then starts an accept loop that keeps several
 * GetContextAsync calls pending at once. Each accepted context is processed on its own pool task,
 * so a slow request does not hold up accepting. ProcessRequestAsync always closes the response and
 * maps handler failures to 500 and a null action to 404. Stop cancels the shared token and closes
 * the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.Util;

namespace PRIRONOR.HTTPServer
{
    /// <summary>
    /// An HTTP server over HttpListener that hands each request to one IHttpAsyncHandler and runs
    /// the response action it returns. The handler's IInitializationTrait and IConfigurationTrait
    /// are run once before the first request. A fixed number of accepts are kept pending, so that
    /// many requests are taken in at once.
    /// </summary>
    public sealed class HttpAsyncHost : IHttpAsyncHost
    {
        private readonly HttpListener _listener;
        private readonly IHttpAsyncHandler _handler;
        private readonly HostContext _hostContext;
        private readonly int _accepts;
        /// <summary>
        /// Replaced by SetConfiguration; only read when RunAsync calls Configure, so it must be set
        /// before RunAsync to take effect.
        /// </summary>
        private ConfigurationDictionary _configValues = new ConfigurationDictionary();
        /// <summary>
        /// Created fresh by each RunAsync; stays null until then, which is why Stop uses a
        /// null-conditional call.
        /// </summary>
        private CancellationTokenSource _stop = null;

        /// <summary>Text put before each logged response completion.</summary>
        public string LogResponseCompletionPREFIX { get; set; } = "HTTP SERVER";

        /// <summary>The logging level from which response completions are logged.</summary>
        public int LogResponseCompletionLevel { get; set; } = 10;

        /// <param name="handler">The handler every request goes to.</param>
        /// <param name="accepts">How many accepts are kept pending; 0 or less means 4 per processor.</param>
        public HttpAsyncHost(IHttpAsyncHandler handler, int accepts = 4)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _listener = new HttpListener();
            // For example, accepts of 0 on an 8-processor machine gives 32 pending accepts.
            _accepts = accepts > 0 ? accepts : 4 * Environment.ProcessorCount;
            _hostContext = new HostContext(this, handler);
        }

        /// <summary>
        /// Returns a new list, so changing it does not change the listener's prefixes.
        /// </summary>
        public List<string> Prefixes => _listener.Prefixes.ToList();

        /// <summary>Values handed to the handler's IConfigurationTrait before the first request.</summary>
        public void SetConfiguration(ConfigurationDictionary values)
        {
            // A null argument becomes an empty dictionary, so Configure never receives null.
            _configValues = values ?? new ConfigurationDictionary();
        }

        /// <summary>Listens on the prefixes until Stop is called.</summary>
        public void Run(params string[] uriPrefixes)
        {
            RunAsync(uriPrefixes).Wait();
        }

        /// <summary>
        /// Starts listening on the prefixes (e.g. "http://127.0.0.1:16239/") and returns the task
        /// of the accept loop, which ends when Stop is called. Throws when the listener cannot bind.
        /// </summary>
        public Task RunAsync(params string[] uriPrefixes)
        {
            if (_listener.IsListening) throw new InvalidOperationException("The host is already running");
            // Both traits run before the listener starts, so a failure throws before any prefix is
            // bound. The Result calls block until each task finishes.
            if (_handler is IInitializationTrait init && !init.Initialize(_hostContext).Result)
                throw new InvalidOperationException("The handler could not be initialized");
            if (_handler is IConfigurationTrait conf && !conf.Configure(_hostContext, _configValues).Result)
                throw new InvalidOperationException("The handler could not be configured");

            // Clearing first keeps prefixes from an earlier run from being bound again.
            _listener.Prefixes.Clear();
            foreach (string prefix in uriPrefixes ?? new string[0])
                _listener.Prefixes.Add(prefix);
            _stop = new CancellationTokenSource();
            _listener.Start();
            // The returned task is the accept loop itself and completes only when that loop exits.
            return Task.Run(() => AcceptLoop(_stop.Token));
        }

        private async Task AcceptLoop(CancellationToken token)
        {
            HashSet<Task> pending = new HashSet<Task>();
            try
            {
                while (!token.IsCancellationRequested && _listener.IsListening)
                {
                    // Tops the set back up on every pass: with 4 accepts, one finished accept
                    // leaves 3, and the next pass adds one more.
                    while (pending.Count < _accepts)
                        pending.Add(_listener.GetContextAsync());
                    Task done = await Task.WhenAny(pending).ConfigureAwait(false);
                    pending.Remove(done);
                    // Only a completed accept yields a context. A faulted or canceled accept while
                    // still listening is dropped, and the next pass replaces it.
                    if (done is Task<HttpListenerContext> accepted && accepted.Status == TaskStatus.RanToCompletion)
                    {
                        HttpListenerContext ctx = accepted.Result;
                        // Not awaited, so the loop returns to accepting at once.
                        // ProcessRequestAsync catches its own errors, so this task does not fault
                        // from request errors.
                        _ = Task.Run(() => ProcessRequestAsync(ctx));
                    }
                    else if (done.IsFaulted && (token.IsCancellationRequested || !_listener.IsListening))
                        break;
                }
            }
            catch (ObjectDisposedException)
            {
                // the listener was closed by Stop
            }
            catch (HttpListenerException) when (token.IsCancellationRequested)
            {
            }
        }

        private async Task ProcessRequestAsync(HttpListenerContext listenerContext)
        {
            Stopwatch watch = Stopwatch.StartNew();
            HttpListenerResponse response = listenerContext.Response;
            try
            {
                IHttpResponseAction action = null;
                try
                {
                    // A handler exception is logged in full and answered with 500 instead of
                    // ending the request silently.
                    action = await _handler.Execute(new RequestContext(_hostContext, listenerContext)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{LogResponseCompletionPREFIX} - HANDLER ERROR: {listenerContext.Request.Url}: {ex}");
                    action = new StatusResponse(500, "Internal Server Error");
                }
                // A handler that returns no action means nothing matched the request, so the
                // client gets 404.
                if (action == null) action = new StatusResponse(404, "Not Found");
                await action.Execute(new RequestResponseContext(_hostContext, listenerContext)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors while the action writes the response are logged by message only. Headers
                // may already be sent, so no error status is attempted.
                Trace.WriteLine($"{LogResponseCompletionPREFIX} - RESPONSE ERROR: {listenerContext.Request.Url}: {ex.Message}");
            }
            finally
            {
                // Runs whatever happened above, so every accepted request is ended. A failing
                // close, such as when the client has gone, is ignored.
                try { response.Close(); }
                catch (Exception) { }
                // The log line comes after closing, so the elapsed time includes sending the
                // response.
                if (MTLogging.Level(LogResponseCompletionLevel))
                    Trace.WriteLine($"{LogResponseCompletionPREFIX} - COMPLETED: {listenerContext.Request.HttpMethod} {listenerContext.Request.Url.PathAndQuery} -> {response.StatusCode} in {watch.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Stops listening and closes the listener.</summary>
        public void Stop()
        {
            // Cancelling before stopping the listener makes the faulted pending accepts end the
            // loop instead of being replaced.
            _stop?.Cancel();
            try
            {
                if (_listener.IsListening) _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private sealed class HostContext : IHttpAsyncHostHandlerContext
        {
            public HostContext(IHttpAsyncHost host, IHttpAsyncHandler handler)
            {
                Host = host;
                Handler = handler;
            }

            public IHttpAsyncHost Host { get; }
            public IHttpAsyncHandler Handler { get; }
        }

        /// <summary>
        /// Gives the handler the request and user only. The response is exposed only to the action
        /// through RequestResponseContext.
        /// </summary>
        private sealed class RequestContext : IHttpRequestContext
        {
            private readonly HttpListenerContext _context;

            public RequestContext(IHttpAsyncHostHandlerContext hostContext, HttpListenerContext context)
            {
                HostContext = hostContext;
                _context = context;
            }

            public IHttpAsyncHostHandlerContext HostContext { get; }
            public HttpListenerRequest Request => _context.Request;
            public IPrincipal User => _context.User;
        }

        private sealed class RequestResponseContext : IHttpRequestResponseContext
        {
            private readonly HttpListenerContext _context;

            public RequestResponseContext(IHttpAsyncHostHandlerContext hostContext, HttpListenerContext context)
            {
                HostContext = hostContext;
                _context = context;
            }

            public IHttpAsyncHostHandlerContext HostContext { get; }
            public HttpListenerRequest Request => _context.Request;
            public IPrincipal User => _context.User;
            public HttpListenerResponse Response => _context.Response;
            public Stream OutputStream => _context.Response.OutputStream;
        }
    }
}
