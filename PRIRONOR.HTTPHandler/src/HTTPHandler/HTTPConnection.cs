/*
 * Wraps HttpWebRequest in task-based GET, POST and other-method calls that deliver the response
 * body as a UTF-8 string, a byte array or a ByteBufferQueue. Every public request method starts a
 * task that calls the _runGetRequest overloads; string bodies are encoded to UTF-8 first. The core
 * async overload builds the request from this instance's settings, sends it on a separate task,
 * then _getResponseStream reads the body in chunks into the queue, watching the cancellation token
 * and ResultTimeout. GetTaskResult and _GetResultHandleException log failures and then rethrow or
 * swallow them. The cookie helpers move the CookieContainer to and from header strings and JSON
 * arrays.
 */
using PRIRONOR.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static PRIRONOR.Util.MiscUtil;
using static PRIRONOR.Util.UrlHelper;

namespace PRIRONOR.HTTPHandler
{
	// Standard System.Net.HttpWebRequest, with async/await support added.

	public class HTTPConnection
	{
        /// <summary>
        /// Size of the byte array handed to each BeginRead in _getResponseStream, so one chunk
        /// queued into the buffer is at most 32768 bytes.
        /// </summary>
        public const int RECEIVE_BUFFER_SIZE = 32768;
        public HTTPConnection() { }
        /// <summary>
        /// Every chunk read from a response body is reported to this queue through Add.
        /// </summary>
        public HTTPConnection(PRIRONOR.Util.BandwidthQueue bandwidthQueue) { _bandwidth = bandwidthQueue; }
        /// <summary>
        /// Copies the settings of another instance. Headers go into a fresh collection, so later
        /// edits to one instance do not reach the other. Cookies, however, are assigned by
        /// reference, so both instances share one CookieContainer and each sees cookies stored by
        /// the other. Without copyCookies the new instance keeps its own empty container. The
        /// bandwidth queue is always shared.
        /// </summary>
        public HTTPConnection(HTTPConnection existingHTTP, bool copyHeaders = false, bool copyCookies = false)
        {
            _bandwidth = existingHTTP.Bandwidth;
            CancellationToken = existingHTTP.CancellationToken;
            LogAllCancels = existingHTTP.LogAllCancels;
            NormalLogLevel = existingHTTP.NormalLogLevel;
            _errorLogLevel = existingHTTP._errorLogLevel;
            _normalLogLevelPost = existingHTTP._normalLogLevelPost;
            LogURLFilter = existingHTTP.LogURLFilter;
            AutomaticDecompression = existingHTTP.AutomaticDecompression;
            BasicAuthUsername = existingHTTP.BasicAuthUsername;
            BasicAuthPassword = existingHTTP.BasicAuthPassword;
            CachePolicy = existingHTTP.CachePolicy;
            ContentType = existingHTTP.ContentType;
            KeepAlive = existingHTTP.KeepAlive;
            ResponseTimeout = existingHTTP.ResponseTimeout;
            ResultTimeout = existingHTTP.ResultTimeout;
            Referer = existingHTTP.Referer;
            ProxyAddress = existingHTTP.ProxyAddress;
            ProxyPort = existingHTTP.ProxyPort;
            UserAgent = existingHTTP.UserAgent;
            CustomHost = existingHTTP.CustomHost;
            if (copyHeaders && existingHTTP.Headers != null)
            {
                Headers = new NameValueCollection();
                // Copies by index. Headers[i] returns all values of that key joined by commas, so
                // a key with several values arrives in the copy as one combined value.
                for (int i = 0; i < existingHTTP.Headers.Keys.Count; i++)
                {
                    Headers.Add(existingHTTP.Headers.Keys[i], existingHTTP.Headers[i]);
                }
            }
            if (copyCookies && existingHTTP.Cookies != null)
            {
                Cookies = existingHTTP.Cookies;
            }
        }
        PRIRONOR.Util.BandwidthQueue _bandwidth;
        public PRIRONOR.Util.BandwidthQueue Bandwidth
        {
            get { return _bandwidth; }
            private set { _bandwidth = value; }
        }

        /// <summary>
        /// Uses reflection to set the private useUnsafeHeaderParsing field on the instance returned
        /// by the internal static Section property. It returns true only when the assembly, the
        /// type, the instance and the field are all found and the field is set. If any lookup
        /// yields null it returns false and changes nothing.
        /// </summary>
        public static bool ToggleAllowUnsafeHeaderParsing(bool enable)
        {
            //Get the assembly that contains the internal class
            Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (aNetAssembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created already invoking the property will create it for us.
                    object anInstance = aSettingsType.InvokeMember("Section",
                    BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });

                    if (anInstance != null)
                    {
                        //Locate the private bool field that tells the framework is unsafe header parsing should be allowed or not
                        FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, enable);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Static, so the check in SetSecurityProtocol is shared by every instance in the process.
        /// </summary>
        static bool _protocolSet = false;

		/// <summary>
		/// These levels are passed to MTLogging.Level, and a message is written only when that call
		/// returns true.
		/// </summary>
		public int NormalLogLevel = 10;
		/// <summary>
		/// While this is null, NormalLogLevelPost reads through to NormalLogLevel.
		/// </summary>
		int? _normalLogLevelPost = null;
		/// <summary>
		/// Starts at 10 rather than null, so ErrorLogLevel stays 10 when NormalLogLevel changes,
		/// until it is set on its own.
		/// </summary>
		int? _errorLogLevel = 10;
		public int NormalLogLevelPost
		{
			get { return _normalLogLevelPost ?? NormalLogLevel; }
			set { _normalLogLevelPost = value; }
		}
		public int ErrorLogLevel
		{
			get { return _errorLogLevel ?? NormalLogLevel; }
			set { _errorLogLevel = value; }
		}
		TaskCreationOptions _taskCreationOption = TaskCreationOptions.None;
		/// <summary>
		/// This option is passed to every Task.Factory.StartNew in the request methods. Setting
		/// true replaces the options with LongRunning; setting false resets them to None.
		/// </summary>
		public bool LongRunning { get { return (_taskCreationOption & TaskCreationOptions.LongRunning) != 0; } set { if (value) _taskCreationOption = TaskCreationOptions.LongRunning; else _taskCreationOption = TaskCreationOptions.None; } }
		public Func<string, string> LogURLFilter = null;
		/// <summary>
		/// Masks the value of any password= parameter up to the next '&amp;', ignoring case, and
		/// then applies the caller's LogURLFilter. For example, "a=1&amp;Password=x&amp;b=2"
		/// becomes "a=1&amp;password=******&amp;b=2"; the replacement always writes "password" in
		/// lower case. A null value is returned at once, without calling LogURLFilter.
		/// </summary>
		string _logURLFilter(string value)
		{
			if (value == null)
				return value;
			value = Regex.Replace(value, @"password=[^&]*", "password=******", RegexOptions.IgnoreCase);
			if (LogURLFilter != null)
				value = LogURLFilter(value);
			return value;
		}

		/// <summary>
		/// These synchronous wrappers block on Result, so a failure surfaces as an
		/// AggregateException rather than through GetTaskResult.
		/// </summary>
		public string POST(string URL, string PostData) { return POSTAsync(URL, PostData).Result; }
		public string POST(string URL, byte[] PostData) { return POSTAsync(URL, PostData).Result; }
		public Task<string> POSTAsync(string URL, string PostData) { return POSTAsync(URL, PostData, CancellationToken); }
		public Task<string> POSTAsync(string URL, byte[] PostData) { return POSTAsync(URL, PostData, CancellationToken); }
		/// <summary>
		/// Runs the buffer-returning _runGetRequest on a task, then decodes the buffer as UTF-8 in
		/// a continuation that runs on the completing thread. A null buffer, which the helper
		/// returns when the request was canceled, gives a null string.
		/// </summary>
		public Task<string> POSTAsync(string URL, string PostData, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, PostData, CancelToken, RequestMethod.POST), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					return ant.Result == null ? null : ant.Result.AsUTF8;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}
		public Task<string> POSTAsync(string URL, byte[] PostData, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, PostData, CancelToken, RequestMethod.POST), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					return ant.Result == null ? null : ant.Result.AsUTF8;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}
		/// <summary>
		/// Takes the method explicitly. Passing None lets the core choose GET or POST depending on
		/// whether a body is present.
		/// </summary>
		public string REQ(string URL, string PostData, RequestMethod method) { return REQAsync(URL, PostData, method).Result; }
		public Task<string> REQAsync(string URL, string PostData, RequestMethod method) { return REQAsync(URL, PostData, CancellationToken, method); }
		public Task<string> REQAsync(string URL, string PostData, CancellationToken CancelToken, RequestMethod method)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, PostData, CancelToken, method), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					return ant.Result == null ? null : ant.Result.AsUTF8;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}


		public byte[] POSTBytes(string URL, string PostData) { return POSTBytesAsync(URL, PostData).Result; }
		public Task<byte[]> POSTBytesAsync(string URL, string PostData) { return POSTBytesAsync(URL, PostData, CancellationToken); }
		/// <summary>
		/// Unlike POSTAsync, this checks the token again after the request ends. _getResponseStream
		/// swallows cancellation and can leave a partly filled buffer, and this check turns that
		/// case into an OperationCanceledException instead of returning partial bytes.
		/// </summary>
		public Task<byte[]> POSTBytesAsync(string URL, string PostData, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, PostData, CancelToken, RequestMethod.POST), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine("About to ThrowCancellation: POSTBytesAsync 1", "HTTP");
					CancelToken.ThrowIfCancellationRequested();
					return ant.Result == null ? null : ant.Result.AsBytes;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}

		public PRIRONOR.Util.ByteBufferQueue POSTBuffer(string URL, string PostData) { return POSTBufferAsync(URL, PostData, CancellationToken).Result; }
		public Task<PRIRONOR.Util.ByteBufferQueue> POSTBufferAsync(string URL, string PostData) { return POSTBufferAsync(URL, PostData, CancellationToken); }
		/// <summary>
		/// Returns the ByteBufferQueue itself without decoding it and without checking the token
		/// again, so a canceled read can still yield a partial buffer.
		/// </summary>
		public Task<PRIRONOR.Util.ByteBufferQueue> POSTBufferAsync(string URL, string PostData, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, PostData, CancelToken, RequestMethod.POST), _taskCreationOption);
		}

		/// <summary>
		/// Waits through GetTaskResult with the URL, so a failure is logged with the masked URL
		/// before it is rethrown, and a cancellation returns null instead of throwing.
		/// </summary>
		public string GET(string URL)
		{
			Task<string> gt = GETAsync(URL);
			return GetTaskResult(gt, URL);
		}
		public Task<string> GETAsync(string URL) { return GETAsync(URL, CancellationToken); }
		/// <summary>
		/// Decodes as UTF-8 after the same token recheck used by the byte-array variants, so a read
		/// cut short by cancellation throws rather than returning truncated text.
		/// </summary>
		public Task<string> GETAsync(string URL, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, (byte[])null, CancelToken, RequestMethod.GET), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine("About to ThrowCancellation: GETAsync 1", "HTTP");
					CancelToken.ThrowIfCancellationRequested();
					return ant.Result == null ? null : ant.Result.AsUTF8;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}

		public byte[] GETBytes(string URL) { return GETBytesAsync(URL).Result; }
		public Task<byte[]> GETBytesAsync(string URL) { return GETBytesAsync(URL, CancellationToken); }
		public Task<byte[]> GETBytesAsync(string URL, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, (byte[])null, CancelToken, RequestMethod.GET), _taskCreationOption)
				.ContinueWith(ant =>
				{
					ant.PropagateExceptions();
					if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine("About to ThrowCancellation: GETBytesAsync 1", "HTTP");
					CancelToken.ThrowIfCancellationRequested();
					return ant.Result == null ? null : ant.Result.AsBytes;
				}, TaskContinuationOptions.ExecuteSynchronously);
		}

		public PRIRONOR.Util.ByteBufferQueue GETBuffer(string URL) { return GETBufferAsync(URL, CancellationToken).Result; }
		public Task<PRIRONOR.Util.ByteBufferQueue> GETBufferAsync(string URL) { return GETBufferAsync(URL, CancellationToken); }
		public Task<PRIRONOR.Util.ByteBufferQueue> GETBufferAsync(string URL, CancellationToken CancelToken)
		{
			return Task.Factory.StartNew(() => _runGetRequest(URL, (byte[])null, CancelToken, RequestMethod.GET), _taskCreationOption);
		}

		public Task<bool> GETStreaming(string URL, PRIRONOR.Util.ByteBufferQueue ByteBuffer) { return GETStreaming(URL, ByteBuffer, CancellationToken); }
		/// <summary>
		/// StartNew yields a Task&lt;Task&lt;bool&gt;&gt;. GetTaskResult waits only for the outer
		/// task, which finishes once the core method reaches its first await, after the request is
		/// built and sending has started. The inner task is returned at that point and completes
		/// when the body ends, so the caller can drain ByteBuffer while it fills. Errors raised
		/// inside the async core, argument checks included, surface through the inner task.
		/// </summary>
		public Task<bool> GETStreaming(string URL, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken)
		{
			Task<Task<bool>> t = Task.Factory.StartNew(() => _runGetRequest(URL, (byte[])null, ByteBuffer, CancelToken, true), _taskCreationOption);
			var res = GetTaskResult(t, URL);
			return res;
		}
		public Task<bool> POSTStreaming(string URL, string PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer) { return POSTStreaming(URL, PostData, ByteBuffer, CancellationToken); }
		public Task<bool> POSTStreaming(string URL, byte[] PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer) { return POSTStreaming(URL, PostData, ByteBuffer, CancellationToken); }
		public Task<bool> POSTStreaming(string URL, string PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken)
		{
			Task<Task<bool>> t = Task.Factory.StartNew(() => _runGetRequest(URL, PostData, ByteBuffer, CancelToken, true), _taskCreationOption);
			return GetTaskResult(t, URL);
		}
		public Task<bool> POSTStreaming(string URL, byte[] PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken)
		{
			Task<Task<bool>> t = Task.Factory.StartNew(() => _runGetRequest(URL, PostData, ByteBuffer, CancelToken, true), _taskCreationOption);
			return GetTaskResult(t, URL);
		}
		/// <summary>
		/// Feeds a local file into the buffer in place of an HTTP response, using this instance's
		/// CancellationToken.
		/// </summary>
		public Task<bool> GETStreamingFromFile(string FileName, PRIRONOR.Util.ByteBufferQueue ByteBuffer)
		{
			return Task.Factory.StartNew(() => _GetDataFromFile(FileName, ByteBuffer, CancellationToken), _taskCreationOption);
		}
		/// <summary>
		/// If the file is missing, this returns true with nothing queued. If the file is longer
		/// than int.MaxValue bytes, it returns false. Otherwise bytes are queued one at a time and
		/// the token is checked after every 100 (at i = 99, 199, ...). Cancellation throws, leaving
		/// whatever was already queued.
		/// </summary>
		private bool _GetDataFromFile(string FileName, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken)
		{
			if (File.Exists(FileName))
			{
				int numBytes = 0;
				byte[] myBytes = null;
				using (FileStream fs = File.OpenRead(FileName))
				{
					try
					{
						if (fs.Length > int.MaxValue) // This is 2 Gigabytes
							return false;
						numBytes = Convert.ToInt32(fs.Length);
						myBytes = new byte[numBytes];
						fs.Read(myBytes, 0, numBytes);
					}
					finally
					{
						fs.Close();
					}
				}
				for (int i = 0; i < numBytes; i++)
				{
					ByteBuffer.Enqueue(myBytes[i]);
					if (i % 100 == 99)
					{
						if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine("About to ThrowCancellation: GetDataFromFile 1", "HTTP");
						CancelToken.ThrowIfCancellationRequested();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Non-streaming path: creates a fresh queue, waits for the whole request through
		/// GetTaskResult, and returns the queue if the result is true. A cancellation that reaches
		/// GetTaskResult yields default(bool), which is false, so the caller gets null instead of
		/// an exception.
		/// </summary>
		PRIRONOR.Util.ByteBufferQueue _runGetRequest(string URL, string PostData, CancellationToken CancelToken, RequestMethod method)
		{
			PRIRONOR.Util.ByteBufferQueue buffer = new PRIRONOR.Util.ByteBufferQueue(100000);
			Task<bool> resTask = _runGetRequest(URL, PostData, buffer, CancelToken, false, method);
			if (GetTaskResult(resTask, URL))
				return buffer;
			return null;
		}

		PRIRONOR.Util.ByteBufferQueue _runGetRequest(string URL, byte[] PostData, CancellationToken CancelToken, RequestMethod method)
		{
			PRIRONOR.Util.ByteBufferQueue buffer = new PRIRONOR.Util.ByteBufferQueue(100000);
			Task<bool> resTask = _runGetRequest(URL, PostData, buffer, CancelToken, false, method);
			if (GetTaskResult(resTask, URL))
				return buffer;
			return null;
		}
		/// <summary>
		/// Encodes a string body as UTF-8 before delegating. A null body stays null, which lets the
		/// core pick GET when the method is None.
		/// </summary>
		Task<bool> _runGetRequest(string URL, string PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken, bool IsStreaming = false, RequestMethod method = RequestMethod.None)
		{
			return _runGetRequest(URL, PostData == null ? null : new UTF8Encoding().GetBytes(PostData), ByteBuffer, CancelToken, IsStreaming, method);
		}
		/// <summary>
		/// Runs its body at most once per process, guarded by the static flag. The first three
		/// characters of the .NET version string are parsed as a number; for example "4.8..." gives
		/// 4.8, which is at least 4.5, so TLS 1.0, 1.1 and 1.2 are enabled on the process-wide
		/// ServicePointManager. Below 4.5 the protocol setting is left as it is.
		/// </summary>
		public static void SetSecurityProtocol()
		{
			if (_protocolSet) return;

			string netVer = PRIRONOR.Util.WinAPI.GetNETVersion().Substring(0, 3);

			if (netVer.TryParse(0d) >= 4.5)
			{
				// Default on .NET 4.0 is Ssl3 which will fail on certain https websites
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			}
			_protocolSet = true;
		}

		/// <summary>
		/// Core request routine: logs the request, picks the method, validates its arguments,
		/// builds the HttpWebRequest from the instance settings, sends the body and waits for the
		/// response on a separate task, then fills ByteBuffer through _getResponseStream. Because
		/// the method is async, its argument exceptions are stored on the returned task rather than
		/// thrown to the caller directly.
		/// </summary>
		async Task<bool> _runGetRequest(string URL, byte[] PostData, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken, bool IsStreaming = false, RequestMethod method = RequestMethod.None)
		{
			Stopwatch stpW = Stopwatch.StartNew();
			string LogData = null;
			string LogURL = _logURLFilter(URL);
			long stp1 = stpW.ElapsedMilliseconds;
			// Interlocked gives each request a unique number across threads and instances, used as
			// the "Req#" prefix in every log line. The counter starts at 1, so the first request
			// is numbered 2.
			long reqNum = Interlocked.Increment(ref _nextReqNum);
			// Times the first log write itself. If more than 10 ms have passed since the stopwatch
			// started, a second "ENTERED SLOWLY" line reports all three checkpoints.
			if (PRIRONOR.Util.MTLogging.Level(NormalLogLevel))
			{
				double stp2 = (double)stpW.ElapsedTicks / TimeSpan.TicksPerMillisecond;
				Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest: ENTERED | URL= {LogURL}", "~INF~");
				double stp3 = (double)stpW.ElapsedTicks / TimeSpan.TicksPerMillisecond;
				if (stp3 > 10.0)
					Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest: ENTERED SLOWLY!!!! Took {stp1} ms, {stp2} ms, {stp3} ms | URL= {LogURL}", "~INF~");
			}
			SetSecurityProtocol();

			string MethodStr = "GET";
			// The five explicit methods are kept. None, or any other value, becomes POST when a
			// body is present and GET otherwise. The enum name then becomes the HTTP verb; for
			// example, PATCH becomes "PATCH".
			switch (method)
			{
				case RequestMethod.GET:
				case RequestMethod.POST:
				case RequestMethod.PUT:
				case RequestMethod.PATCH:
				case RequestMethod.DELETE:
					break;
				default:
					method = PostData == null ? RequestMethod.GET : RequestMethod.POST;
					break;
			}
			MethodStr = method.ToString();
			if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine("About to ThrowCancellation: _runGetRequest 2", "HTTP");
			CancelToken.ThrowIfCancellationRequested();

			if (string.IsNullOrWhiteSpace(URL))
			{
				var ThrowEx = new ArgumentNullException("URL", "URL cannot be null or empty");
				ThrowEx.Source = "HTTPConnection.RunGetRequest";
				throw ThrowEx;
			}
			if (ByteBuffer == null)
			{
				var ThrowEx = new ArgumentNullException("ByteBuffer", "ByteBuffer cannot be null");
				ThrowEx.Source = "HTTPConnection.RunGetRequest";
				throw ThrowEx;
			}
			HttpWebRequest request = null;
			if (PRIRONOR.Util.MTLogging.Level(NormalLogLevel))
			{
				Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest({MethodStr} ... URL ...)", "~INF~");
				// The body is logged only for methods other than GET. It is decoded as UTF-8 and
				// masked by _logURLFilter, and it is printed only if NormalLogLevelPost also
				// passes.
				if (method != RequestMethod.GET)
				{
					if (PostData != null)
					{
						LogData = _logURLFilter((PostData as byte[])?.ToStringUTF8());
					}
					if (PRIRONOR.Util.MTLogging.Level(NormalLogLevelPost))
						Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest: POST DATA==>>{LogData}<<==", "~INF~");
				}
			}

			if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine($"Req# {reqNum}: About to ThrowCancellation: _runGetRequest 1", "HTTP");
			CancelToken.ThrowIfCancellationRequested();
			request = (HttpWebRequest)WebRequest.Create(URL);
			// Overrides the Host header sent, while the connection still goes to the host named in
			// URL.
			if (!string.IsNullOrWhiteSpace(CustomHost)) request.Host = CustomHost;

			if (PRIRONOR.Util.MTLogging.Level(20))
				Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest: TheRequest CREATED", "~INF~");
			request.KeepAlive = KeepAlive;
			request.UserAgent = UserAgent;
			// Because the request uses this container, cookies set by the response are stored back
			// into Cookies for later requests. When Cookies is null, no cookies are sent or kept.
			request.CookieContainer = Cookies;
			request.Method = MethodStr;

			request.Referer = Referer;
			// Precedence for the content type: an explicit ContentType wins. Otherwise
			// form-urlencoded is used, but only when a body exists and AllowNullContentType is
			// false.
			if (!string.IsNullOrEmpty(ContentType))
				request.ContentType = ContentType;
			else if (!AllowNullContentType && PostData != null)
				request.ContentType = "application/x-www-form-urlencoded";
			if (AutomaticDecompression)
				request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			if (CachePolicy != null)
				request.CachePolicy = CachePolicy;
			// A proxy is used only when an address is given and the port is positive.
			if (!string.IsNullOrEmpty(ProxyAddress) && ProxyPort > 0)
			{
				request.Proxy = new WebProxy(ProxyAddress, ProxyPort);
			}
			// Stamped in UTC just before the request is sent. Each request overwrites it, so on a
			// shared instance it reflects the latest request.
			RequestStartTime = DateTime.UtcNow;
			if (Headers != null && Headers.Count > 0)
			{
				// Entries are written through the indexer, so each replaces any earlier value
				// under the same name.
				foreach (string hdr in Headers.AllKeys)
				{
					request.Headers[hdr] = Headers[hdr];
				}
			}
			if (!string.IsNullOrEmpty(Accept))
			{
				request.Accept = Accept;
			}
			if (ProtocolVersion != null)
				request.ProtocolVersion = ProtocolVersion;
			// Builds the Basic header by hand from "user:pass" encoded with Encoding.Default and
			// then Base64, so "a:b" becomes "Basic YTpi". Setting the header directly sends
			// credentials on the first request, without waiting for a challenge. A null password
			// joins as an empty string.
			if (!string.IsNullOrEmpty(BasicAuthUsername))
			{
				string authInfo = BasicAuthUsername + ":" + BasicAuthPassword;
				authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
				request.Headers[HttpRequestHeader.Authorization] = "Basic " + authInfo;
			}

			if (PRIRONOR.Util.MTLogging.Level(50))
				Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - Initial Task Ending", "~INF~");
			DateTime getRespStartDT = DateTime.UtcNow;
			// Writing the body and the blocking GetResponse run on a separate task, so this method
			// can return its task at the await below. The body is written only for methods other
			// than GET that have data. GetResponse throws WebException for error status codes,
			// which faults this task.
			Task<WebResponse> GetRespTask = Task.Factory.StartNew<WebResponse>(() =>
			{
				if (method != RequestMethod.GET && PostData != null)
				{
					Stream dataStream;
					if (PRIRONOR.Util.MTLogging.Level(200))
						Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - TASK: DoPostStreamCallback", "~INF~");
					dataStream = request.GetRequestStream();
					dataStream.Write(PostData, 0, PostData.Length);
					dataStream.Close();
					if (PRIRONOR.Util.MTLogging.Level(200))
						Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - TASK: Done w/ DoPostStreamCallback", "~INF~");
				}
				return request.GetResponse() as HttpWebResponse;
			});

			// This continuation runs only when the response task faults or is canceled. It logs,
			// aborts the request and propagates the fault. Its own outcome is passed to
			// IgnoreExceptions, while the failure reaches the caller through the main continuation
			// below.
			GetRespTask.ContinueWith(
				t =>
				{
					if (PRIRONOR.Util.MTLogging.Level(ErrorLogLevel))
					{
						Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - GetRespTask.Continue - ABORT: URL={LogURL}", "~WRN~");
					}
					request?.Abort();
					t.PropagateExceptions();
				}, TaskContinuationOptions.NotOnRanToCompletion)
				.IgnoreExceptions();


			// This continuation runs whatever the outcome. PropagateExceptions is called before
			// Result, so a failed GetResponse faults this task. The body is then read, and the
			// response is closed in finally even if reading throws.
			bool result = await GetRespTask.ContinueWith(t =>
			{
				// && binds tighter than ||, so the line is logged when level 50 passes, or when
				// the DataRetrievalDetails flag is set and level 1 passes.
				if (PRIRONOR.Util.MTLogging.Level(50) || (CustomLogging & HTTPLogging.DataRetrievalDetails) != 0 && PRIRONOR.Util.MTLogging.Level(1))
					Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - resultTask Started", "~INF~");


				t.PropagateExceptions();
				WebResponse response = t.Result;

				// The priority change applies to the pool thread running this continuation, and it
				// is restored in finally so the thread returns to the pool unchanged.
				ThreadPriority origPri = Thread.CurrentThread.Priority;
				try
				{
					if (ResponseThreadPriority != ThreadPriority.Normal)
						Thread.CurrentThread.Priority = ResponseThreadPriority;
					_getResponseStream(reqNum, response, ByteBuffer, CancelToken, IsStreaming, ResultTimeout);
				}
				finally
				{
					if (ResponseThreadPriority != ThreadPriority.Normal)
						Thread.CurrentThread.Priority = origPri;
					if (response != null)
						response.Close();
				}

				// Measured from before the response task started, so the total covers sending the
				// body, waiting for headers and reading the body. Above 500 ms it is logged even
				// at the normal level.
				long dlTime = (DateTime.UtcNow.Ticks - getRespStartDT.Ticks) / TimeSpan.TicksPerMillisecond;
				if (PRIRONOR.Util.MTLogging.Level(50) || (CustomLogging & HTTPLogging.DataRetrievalDetails) != 0 && PRIRONOR.Util.MTLogging.Level(1))
					Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - resultTask Ending.  Took {dlTime} ms", "~INF~");
				else if (dlTime > 500 && PRIRONOR.Util.MTLogging.Level(NormalLogLevel))
				{
					string LogStr = $"Req# {reqNum}: HTTP.RunGetRequest - resultTask Ending Took {dlTime} ms";
					Trace.WriteLine(LogStr, "~INF~");
				}

				return true;
			});
			// _getResponseStream swallows its own errors, so a read that was canceled, timed out
			// or failed still ends here with true and a possibly partial buffer.
			return result;
		}
		/// <summary>
		/// _bytesRead acts as a state: -2 means start a new read, -1 means a read is pending, 0
		/// means end of stream, and a positive value means a chunk is ready. The BeginRead callback
		/// stores the count and signals WaitHandle. The loop waits at most CheckCancelEvery ms per
		/// turn, so it can check cancellation and the deadline while a read is pending.
		/// </summary>
		void _getResponseStream(long reqNum, WebResponse webResponse, PRIRONOR.Util.ByteBufferQueue ByteBuffer, CancellationToken CancelToken, bool IsStreaming, long ResultTimeout)
		{
			if (webResponse == null)
			{
				var ThrowEx = new ArgumentNullException("response", "Web Response cannot be null");
				ThrowEx.Source = $"Req# {reqNum}: HTTPConnection._getResponseStream";
				throw ThrowEx;
			}

			try
			{
				Stream ResponseStream = webResponse.GetResponseStream();



				int _bytesRead = -2;
				byte[] _StrBuffer = new byte[RECEIVE_BUFFER_SIZE];
				bool InRead = false;
				bool CancelRequested = false;
				AutoResetEvent WaitHandle = new AutoResetEvent(false);
				int CheckCancelEvery = 60;

				long abortTime = long.MaxValue;
				// ResultTimeout is in seconds; 0 or a negative value means no deadline. For
				// example, 30 puts the deadline at now plus 30 × 10,000,000 ticks.
				if (ResultTimeout > 0)
					abortTime = DateTime.UtcNow.Ticks + ResultTimeout * TimeSpan.TicksPerSecond;
				Exception ReadError = null;
				while (DateTime.UtcNow.Ticks < abortTime)
				{
					if (_bytesRead == -2)
					{
						_bytesRead = -1;
						if (!CancelRequested)
						{
							InRead = true;

							// The callback runs on another thread and writes _bytesRead, ReadError
							// and InRead through the closure. Once a cancellation has been seen,
							// it skips EndRead and only releases the wait.
							ResponseStream.BeginRead(_StrBuffer, 0, _StrBuffer.Length, result =>
							{
								if (!CancelRequested)
								{
									try
									{
										_bytesRead = ResponseStream.EndRead(result);
										if (IsStreaming && PRIRONOR.Util.MTLogging.Level(200))
										{
											if (_bytesRead < 0)
											{
												Trace.WriteLine($"Req# {reqNum}: HTTP: STREAMING IN PROBLEM. BytesRead: {_bytesRead}", "~WRN~");
											}
											else
											{
												Trace.WriteLine($"Req# {reqNum}: HTTP: {_bytesRead:D5} STREAMING IN: {BinToMixedDisplay(_StrBuffer, 0, _bytesRead)}", "~INF~");
											}
										}
									}
									catch (Exception ex)
									{
										ReadError = ex;
										Trace.WriteLine($"Req# {reqNum}: HTTP exception: {ex.Message}");
									}
								}
								InRead = false;
								WaitHandle.Set();
							}, new object());
						}
					}
					// A timed-out wait simply loops again. _bytesRead is still -1 then, so no
					// second read is started.
					WaitHandle.WaitOne(CheckCancelEvery);
					// A read error caught in the callback is rethrown here on the reading thread
					// with its stack preserved. It is then caught by the handlers at the end of
					// this method and logged.
					if (ReadError != null)
					{
						ExceptionDispatchInfo capturedException = ExceptionDispatchInfo.Capture(ReadError);
						capturedException.Throw();
					}
					// On cancellation the stream is closed to end the pending BeginRead. Because
					// InRead is cleared just above, the check below passes and the token throws on
					// this same pass. The OperationCanceledException is caught at the end and
					// ignored, so the method returns with whatever was queued.
					if (CancelToken.IsCancellationRequested)
					{
						CancelRequested = true;
						InRead = false;
						CheckCancelEvery = 1;
						// Have to kill this 'BeginRead' as it will block all other tasks.
						try
						{
							ResponseStream.Close();
						}
						catch (NotSupportedException) { }
						
						if (!InRead)
						{
							if (PRIRONOR.Util.MTLogging.Level(ErrorLogLevel))
								Trace.WriteLine($"Req# {reqNum}: HTTP.RunGetRequest - CANCEL REQUESTED IN StreamRead 3", "~WRN~");
							if (LogAllCancels && CancelToken.IsCancellationRequested) Trace.WriteLine($"Req# {reqNum}: About to ThrowCancellation: _getResponseStream 1", "HTTP");
							CancelToken.ThrowIfCancellationRequested();
						}
					}
					if (_bytesRead == 0)
					{
						// done
						break;
					}
					// Copies the chunk into ByteBuffer, reports its size to the bandwidth queue,
					// and resets to -2 so the next turn starts a new read.
					if (_bytesRead > 0)
					{
						ByteBuffer.Enqueue(_StrBuffer, 0, _bytesRead);
						if(_bandwidth != null) _bandwidth.Add(_bytesRead);
						_bytesRead = -2;
					}
				}
				// Reached only when the loop ended because the deadline passed. The
				// TimeoutException reports the bytes queued so far and is caught by the general
				// handler below, where it is logged rather than propagated.
				if (DateTime.UtcNow.Ticks >= abortTime)
					throw new TimeoutException($"Req# {reqNum}: HTTP._getResponseStream RESULT Timeout after {ResultTimeout} seconds. ByteBuffer.Count={ByteBuffer.Count}");

			}
			catch (OperationCanceledException)
			{
				// ignore
			}
			catch (WebException wex)
			{
				// WebException is logged with a cleaned stack trace when ErrorLogLevel passes, and
				// it is not rethrown.
				string errMsg = $"Req# {reqNum}: WebException: {PRIRONOR.Util.MiscUtil.CleanStackTrace(wex)}";
				if (PRIRONOR.Util.MTLogging.Level(ErrorLogLevel))
					PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, errMsg, null, wex, "HTTP");	
			}
			catch (Exception ex)
			{
				string errMsg = $"Req# {reqNum}: General Exception: {PRIRONOR.Util.MiscUtil.CleanStackTrace(ex)}";
				if (PRIRONOR.Util.MTLogging.Level(ErrorLogLevel))
					PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, errMsg, null, ex, "HTTP");
			}
		}
		/// <summary>
		/// Waits on the task and rethrows failures after logging them; see the overload below.
		/// </summary>
		public T GetTaskResult<T>(Task<T> RequestTask, string URL = null)
		{
			return GetTaskResult(RequestTask, false, URL);
		}
		/// <summary>
		/// A null task gives default(T). Result wraps faults in AggregateException, which
		/// _GetResultHandleException logs and, unless EatExceptions is true, rethrows.
		/// Cancellations, or a swallowed error, leave ret at default(T).
		/// </summary>
		public T GetTaskResult<T>(Task<T> RequestTask, bool EatExceptions, string URL = null)
		{
			T ret = default(T);

			if (RequestTask == null)
				return ret;

			try
			{
				ret = RequestTask.Result;
			}
			catch (OperationCanceledException ex)      // Ignore task cancelation
			{
				_GetResultHandleException(ex, EatExceptions, URL);
			}
			catch (AggregateException agX)
			{
				_GetResultHandleException(agX, EatExceptions, URL);
			}
			catch (Exception ex)
			{
				_GetResultHandleException(ex, EatExceptions, URL);
			}

			return ret;
		}
		/// <summary>
		/// Returns false for an OperationCanceledException, without logging or throwing. An
		/// AggregateException is handled by recursing into each inner exception; if none of them
		/// needed handling, as when all are cancellations, it returns false. Any other exception is
		/// logged. When EatExceptions is false, the first such inner exception is rethrown from
		/// within the recursive call, with its stack preserved.
		/// </summary>
		private bool _GetResultHandleException(Exception ex, bool EatExceptions, string URL)
		{
			if (ex is AggregateException)
			{
				bool boolRes = false;
				foreach (Exception Iex in (ex as AggregateException).InnerExceptions)
				{
					if (_GetResultHandleException(Iex, EatExceptions, URL))
					{
						boolRes = true;
					}
				}
				if (boolRes == false)
				{
					return false;
				}
			}
			else
			{
				if (ex is OperationCanceledException)      // Ignore task cancelation
				{
					return false;
				}
				string webExtraInfo = null;
				if (ex is WebException)
				{
					// For a WebException that carries an HTTP response, adds the status code and
					// the response text, shortened by SubstringBefore(1000), to the message.
					HttpWebResponse httpRes = (ex as WebException).Response as HttpWebResponse;
					if (httpRes != null)
					{
						HttpStatusCode statusCode = httpRes.StatusCode;
						string responseString = (ex as WebException).GetResponseString() ?? "";
						webExtraInfo = $"\r\n\t WebException: StatusCode={statusCode}  responseString={responseString.SubstringBefore(1000)}";
					}
				}
				string LogURL = _logURLFilter(URL);

                // The URL is masked as in the request logs, and a null URL prints as empty.
                string errMsg = $"ERROR: {LogURL ?? ""} \t{webExtraInfo}\r\n{PRIRONOR.Util.MiscUtil.CleanStackTrace(ex)}";

				if (PRIRONOR.Util.MTLogging.Level(ErrorLogLevel))
					PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, errMsg, null, ex, "HTTP");
			}

			if (!EatExceptions)
			{
				if (ex is AggregateException)
				{
					Exception firstExc = (ex as AggregateException).Unwrap();
					ExceptionDispatchInfo capturedException = ExceptionDispatchInfo.Capture(firstExc);
					capturedException.Throw();
				}
				else
				{
					ExceptionDispatchInfo capturedException = ExceptionDispatchInfo.Capture(ex);
					capturedException.Throw();
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces the container with an empty one. This also ends any container sharing set up by
		/// the copy constructor, but only for this instance.
		/// </summary>
		public void ClearCookies()
		{
			this.Cookies = new CookieContainer();
		}

		string _useragent = "";
		public string UserAgent
		{
			get { return _useragent; }
			set { _useragent = value; }
		}
		bool _keepalive = true;
		public bool KeepAlive
		{
			get { return _keepalive; }
			set { _keepalive = value; }
		}
		string _proxyaddress = "";
		public string ProxyAddress
		{
			get { return _proxyaddress; }
			set { _proxyaddress = value; }
		}
		int _proxyport = 0;
		public int ProxyPort
		{
			get { return _proxyport; }
			set { _proxyport = value; }
		}
		/// <summary>
		/// Applied to every request, each entry overwriting any earlier value under its name.
		/// </summary>
		public NameValueCollection Headers { get; set; }
		public WebHeaderCollection ResponseHeaders { get; protected set; }
		string _contentType = "";
		public string ContentType
		{
			get { return _contentType; }
			set { _contentType = value; }
		}
		/// <summary>
		/// When true, a request with a body and no ContentType is sent without the form-urlencoded
		/// default.
		/// </summary>
		public bool AllowNullContentType = false;
		string _referer = "";
		public string Referer
		{
			get { return _referer; }
			set { _referer = value; }
		}
		public string CustomHost { get; set; }
		/// <summary>
		/// GetCookies falls back to this when it is called without a URL.
		/// </summary>
		public string CurrentURL { get; private set; }
		bool _automaticDecompression = true;
		public bool AutomaticDecompression
		{
			get { return _automaticDecompression; }
			set { _automaticDecompression = value; }
		}
		/// <summary>
		/// Applied to the request only when not null.
		/// </summary>
		public HttpRequestCachePolicy CachePolicy { get; set; }

		public DateTime RequestStartTime { get; set; }

		public string BasicAuthUsername { get; set; }
		public string BasicAuthPassword { get; set; }
		public string Accept { get; set; }
		/// <summary>
		/// When null, the request keeps HttpWebRequest's default protocol version.
		/// </summary>
		public Version ProtocolVersion { get; set; }
		/// <summary>
		/// Applied to the thread that reads the response body and restored afterwards; Normal
		/// leaves the thread's priority alone.
		/// </summary>
		public ThreadPriority ResponseThreadPriority  = ThreadPriority.Normal;

		/// <summary>
		/// Shared by all instances. LastReqNum reports the last number handed out, or 1 before any
		/// request has been made.
		/// </summary>
		private static long _nextReqNum=1;
		public static long LastReqNum => _nextReqNum;

		/// <summary>
		/// The timeout for individual requests before they fail
		/// </summary>
		public int ResponseTimeout { get; set; }

		/// <summary>
		/// Total time to collect all data from this request.
		/// </summary>
		public int ResultTimeout { get; set; }
		/// <summary>
		/// The default token used by every overload that does not take one; an unset field never
		/// cancels.
		/// </summary>
		public CancellationToken CancellationToken;

		CookieContainer _cookies = new CookieContainer();
		public CookieContainer Cookies
		{
			get { return _cookies; }
			set { _cookies = value; }
		}
		/// <summary>
		/// Parses a "name=value; name=value" string into a new container in which every cookie gets
		/// the given path and domain. For example, "a=1; b=2" finds '=' at 1, giving name "a"; then
		/// "; " at 3, giving value "1"; then '=' at 6, giving "b"; no further "; " remains, so the
		/// value is "2" and the loop ends. A blank header sets Cookies to null, so later requests
		/// send none.
		/// </summary>
		public void SetCookies(string cookieHeader, string path, string domain)
		{
			if (string.IsNullOrWhiteSpace(cookieHeader))
			{
				Cookies = null;
			}
			else
			{
				CookieContainer cc = new CookieContainer();
				Cookie CurrCookie = null; ;
				string tempName = null;
				string tempValue = null;
				int startPos = 0;
				int pos = -1;
				do
				{
					pos = cookieHeader.IndexOf("=", startPos);

					if (pos > 0)
					{
						tempName = cookieHeader.Substring(startPos, pos - startPos);
						startPos = pos + 1;
						pos = cookieHeader.IndexOf("; ", startPos);
						if (pos > 0)
						{
							tempValue = cookieHeader.Substring(startPos, pos - startPos);
							startPos = pos + 2;
						}
						else
							tempValue = cookieHeader.Substring(startPos, cookieHeader.Length - startPos);
						cc.Add(new Cookie(tempName, tempValue, path, domain));
					}
				} while (pos > 0);
				Cookies = cc;
			}
		}
		/// <summary>
		/// Returns the Cookie header text the container would send to URL, or to CurrentURL when
		/// URL is null.
		/// </summary>
		public string GetCookies(string URL = null)
		{
			return Cookies.GetCookieHeader(new Uri(URL ?? CurrentURL));
		}
		/// <summary>
		/// A null string clears Cookies. A parse failure is logged at Medium severity and leaves
		/// the existing cookies unchanged.
		/// </summary>
		public void SetAllCookies(string JSONStr, bool dedup = false)
		{
			if (JSONStr == null)
			{
				this.Cookies = null;
				return;
			}
			try
			{
				JArray jca = JSONStr.JArrayParse();
				SetAllCookies(jca, dedup);
			}
			catch (Exception ex)
			{
				string errMsg = "SetAllCookies FAILED JSON Serialization for " + JSONStr;
				PRIRONOR.Util.MTErrorObj.ErrorTypes eType = PRIRONOR.Util.MTErrorObj.ErrorTypes.Error;
				PRIRONOR.Util.MTErrorObj.Severities sev = PRIRONOR.Util.MTErrorObj.Severities.Medium;
				PRIRONOR.Util.MTErrorObj.Actions act = PRIRONOR.Util.MTErrorObj.Actions.Log;
				string logName = errMsg;
				PRIRONOR.Util.MTError.AddError(eType, sev, act, null, null, ex, logName);
			}
		}
		/// <summary>
		/// Rebuilds Cookies from objects with Name, Value, Domain and Path properties; a null or
		/// empty array sets Cookies to null. With dedup, the key is Domain + Path + Name and the
		/// first entry wins. For example, 3 entries of which two share a key keep 2, giving
		/// PerDomainCapacity 2 and Capacity 4. Without dedup, n entries give PerDomainCapacity n
		/// and Capacity 2n.
		/// </summary>
		public void SetAllCookies(JArray JSONArray, bool dedup = false)
		{
			if (JSONArray == null || JSONArray.Count == 0)
			{
				this.Cookies = null;
				return;
			}
			Cookie CurrCookie = null;
			CookieContainer cc = new CookieContainer();
			int capacity = 0;
			if (dedup)
			{
				List<Cookie> allCookies = new List<Cookie>();
				foreach (JObject jaO in JSONArray)
				{
					string name = jaO.GetJPropertyString("Name");
					string value = jaO.GetJPropertyString("Value");
					string domain = jaO.GetJPropertyString("Domain");
					string path = jaO.GetJPropertyString("Path");
					CurrCookie = new Cookie(name, value, path, domain);
					allCookies.Add(CurrCookie);
				}
				var distinctAllCookies = allCookies
					.GroupBy(X => X.Domain + X.Path + X.Name)   // this is equiv of primary key in database
					.Select(group => group.First());            // Keep the first
				capacity = distinctAllCookies.Count();
				// PerDomainCapacity goes first: Capacity may not be set below it.
				cc.PerDomainCapacity = capacity;
				cc.Capacity = capacity + 2;
				foreach (Cookie aCookie in distinctAllCookies)
				{
					cc.Add(aCookie);
				}
			}
			else
			{
				capacity = JSONArray.Count;
				cc.PerDomainCapacity = capacity;
				cc.Capacity = capacity * 2;

				foreach (JObject jaO in JSONArray)
				{
					string name = jaO.GetJPropertyString("Name");
					string value = jaO.GetJPropertyString("Value");
					string domain = jaO.GetJPropertyString("Domain");
					string path = jaO.GetJPropertyString("Path");
					CurrCookie = new Cookie(name, value, path, domain);
					cc.Add(CurrCookie);
				}
			}
			this.Cookies = cc;
		}
		public CookieCollection GetAllCookies()
		{
			CookieCollection cookies = new CookieCollection();
			CookieContainer cc = this.Cookies;
			System.Collections.Hashtable table = (System.Collections.Hashtable)cc.GetType().InvokeMember("m_domainTable",
			BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cc, new object[] { });

			foreach (object pathList in table.Keys)
			{
				string domain = (string)pathList;
				if (domain[0] == '.')
				{
					domain = domain.Substring(1);
				}

				System.Collections.SortedList list = (System.Collections.SortedList)table[pathList].GetType().InvokeMember("m_list",
				BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, table[pathList], new object[] { });

				foreach (object path in list.Keys)
				{
					var url = "https://" + domain + (string)path;
					cookies.Add(cc.GetCookies(new Uri(url)));
				}
			}
			return cookies;
		}

		/// <summary>
		/// Serializes the JSON form below, which SetAllCookies accepts back, so cookies can be
		/// saved and restored.
		/// </summary>
		public string GetAllCookiesJSONStr(bool ignorePath = false)
		{
			string JSONStr = JsonConvert.SerializeObject(GetAllCookiesJSON(ignorePath));
			return JSONStr;
		}
		/// <summary>
		/// Uses the same reflection walk as GetAllCookies, but emits Name, Value, Domain and Path
		/// objects. Domain is written as the raw table key, keeping any leading dot. With
		/// ignorePath, only the domain root URL is queried and every Path is written as "/", so
		/// only cookies that match the root URL appear.
		/// </summary>
		public JArray GetAllCookiesJSON(bool ignorePath = false)
		{
			JArray jca = new JArray();
			CookieContainer cc = this.Cookies;
			System.Collections.Hashtable table = (System.Collections.Hashtable)cc.GetType().InvokeMember("m_domainTable",
			BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cc, new object[] { });

			foreach (object pathList in table.Keys)
			{
				string domain = (string)pathList;
				if (domain[0] == '.')
				{
					domain = domain.Substring(1);
				}

				System.Collections.SortedList list = (System.Collections.SortedList)table[pathList].GetType().InvokeMember("m_list",
				BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, table[pathList], new object[] { });

				if (ignorePath)
				{
					var url = "https://" + domain;
					var cookies = cc.GetCookies(new Uri(url));
					if (cookies == null)
						continue;
					foreach (Cookie cookie in cookies)
					{
						JObject cookieJO = new JObject();
						cookieJO.Add("Name", cookie.Name);
						cookieJO.Add("Value", cookie.Value);
						cookieJO.Add("Domain", (string)pathList);
						cookieJO.Add("Path", "/");
						jca.Add(cookieJO);
					}
				}
				else
				{
					foreach (object path in list.Keys)
					{
						var url = "https://" + domain + (string)path;
						var cookies = cc.GetCookies(new Uri(url));
						if (cookies == null)
						{
							continue;
						}
						foreach (Cookie cookie in cookies)
						{
							JObject cookieJO = new JObject();
							cookieJO.Add("Name", cookie.Name);
							cookieJO.Add("Value", cookie.Value);
							cookieJO.Add("Domain", (string)pathList);
							cookieJO.Add("Path", (string)path);
							jca.Add(cookieJO);
						}
					}
				}
			}
			return jca;
		}

		/// <summary>
		/// Bit flags for extra logging. In this class only DataRetrievalDetails is tested, which
		/// adds the timing lines around reading the body at log level 1.
		/// </summary>
		[Flags]
		public enum HTTPLogging { None = 0, ReqCookies = 1, ReqHeaders = 3, ResponseHeaders = 4, DataRetrievalDetails = 8 };
		public HTTPLogging CustomLogging = HTTPLogging.None;
		/// <summary>
		/// When true, a trace line is written just before each ThrowIfCancellationRequested that is
		/// about to throw.
		/// </summary>
		public bool LogAllCancels = false;

		/// <summary>
		/// None leaves the choice to the core: POST when a body is present, otherwise GET.
		/// </summary>
		public enum RequestMethod { None = 0, GET, POST, PUT, PATCH, DELETE };

		/// <summary>
		/// A free slot for caller data; nothing in this class reads it.
		/// </summary>
		public object Tag { get; set; }
	}
}
