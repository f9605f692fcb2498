// Stand-in for the vendor's web services (sign-in, OAuth keys, updates, log upload), which no registry here serves.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace VendorServices
{
	/// <summary>
	/// A small HTTP server answering what the program asks of the vendor:
	///   .../AuthAPI/?cmd=LOGIN          sign-in: the account key and the plan flags of a user
	///   .../AuthAPI/?cmd=OATHKEYS       the OAuth consumer keys the service keeps for a data site
	///   .../AuthAPI/?cmd=OATHINIT       starts an OAuth sign-in record for a data site
	///   .../AuthAPI/?cmd=UPLOADEXPORT   a log or export upload (the file is kept)
	///   .../AuthAPI/CheckUpdates.aspx   the updates on offer
	///   .../AuthAPI/GetUpdateFile.aspx  an update file, or File=LULD the limit-band symbol list
	///   .../wp-json/cca-api/authorize, /user/verify   the membership check of a partner user
	/// Users, their account keys and plan flags are kept in users.json of the data folder. A new
	/// user has the free plan: every restriction the program knows, no subscription. Only the
	/// admin call (/admin/...) sets other flags.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The free plan, as the login reply names the flags (NAME:limit).
		/// </summary>
		public const string FreePlanFlags = "RCHARTS:2 RIND:3 RPATT:1 RLII:1 RALERTS:3 RPORTS:2 RTRDACT:1 RTRDAUTOTR:0 RSYMBOLSINPORT:20 RDAYSONCHART:30 ROPTRISK:1 RDOM:1 RIMPORT:0";

		private static string dataDir;
		private static readonly object dataLock = new object();
		private static readonly Dictionary<string, DateTime> partnerVerified = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
		private static readonly Dictionary<string, DateTime> partnerTokens = new Dictionary<string, DateTime>();

		public class UserRec
		{
			public string Username;
			public string PasswordSha1;
			public string AccountKey;
			public string Flags;
			public string Email;
		}

		public class OAuthKeyRec
		{
			public string SiteID;
			public string CK;
			public string CS;
		}

		public class OAuthInitRec
		{
			public long RecID;
			public string Username;
			public string SiteID;
			public string ServerKey;
			public DateTime Created;
		}

		public class UpdateRec
		{
			public long ID;
			public string SFileName;
			public string Version;
			public string CFileName;
		}

		public class Store
		{
			public List<UserRec> Users = new List<UserRec>();
			public List<OAuthKeyRec> OAuthKeys = new List<OAuthKeyRec>();
			public List<OAuthInitRec> OAuthInits = new List<OAuthInitRec>();
			public List<UpdateRec> Updates = new List<UpdateRec>();
		}

		private static string UsersFile => Path.Combine(dataDir, "users.json");

		public static int Main(string[] args)
		{
			int port = 18080;
			dataDir = Path.GetFullPath("vendor-data");
			var rest = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
				else if (args[i] == "--data" && i + 1 < args.Length) dataDir = Path.GetFullPath(args[++i]);
				else rest.Add(args[i]);
			}
			Directory.CreateDirectory(dataDir);

			string command = rest.Count > 0 ? rest[0].ToLowerInvariant() : "serve";
			switch (command)
			{
				case "adduser":
					if (rest.Count < 3)
					{
						Console.Error.WriteLine("usage: VendorServices [--data DIR] adduser USERNAME PASSWORD [EMAIL]");
						return 2;
					}
					UserRec u = AddUser(rest[1], rest[2], rest.Count > 3 ? rest[3] : null);
					Console.WriteLine($"user {u.Username} added");
					return 0;

				case "serve":
					Serve(port);
					return 0;

				default:
					Console.Error.WriteLine("usage: VendorServices [--port N] [--data DIR] [serve | adduser USERNAME PASSWORD [EMAIL]]");
					return 2;
			}
		}

		#region Store
		private static Store Load()
		{
			if (!File.Exists(UsersFile)) return new Store();
			return JsonConvert.DeserializeObject<Store>(File.ReadAllText(UsersFile)) ?? new Store();
		}

		private static void Save(Store store)
		{
			string temp = UsersFile + ".tmp";
			File.WriteAllText(temp, JsonConvert.SerializeObject(store, Formatting.Indented));
			if (File.Exists(UsersFile)) File.Delete(UsersFile);
			File.Move(temp, UsersFile);
		}

		/// <summary>
		/// SHA-1 of the UTF-8 text as upper-case hex: how the program sends a password.
		/// </summary>
		public static string Sha1Hex(string text)
		{
			using (var sha = SHA1.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("X2")));
		}

		private static string NewKey(int bytes)
		{
			byte[] key = new byte[bytes];
			using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
			return string.Concat(key.Select(b => b.ToString("X2")));
		}

		/// <summary>
		/// Adds a user (or sets a known user's password); a new user gets an account key made
		/// here and kept for good, and the free plan.
		/// </summary>
		public static UserRec AddUser(string username, string password, string email)
		{
			lock (dataLock)
			{
				Store store = Load();
				UserRec u = store.Users.FirstOrDefault(X => X.Username.Equals(username, StringComparison.InvariantCultureIgnoreCase));
				if (u == null)
				{
					u = new UserRec() { Username = username, AccountKey = NewKey(32), Flags = FreePlanFlags };
					store.Users.Add(u);
				}
				u.PasswordSha1 = Sha1Hex(password);
				u.Email = email ?? u.Email ?? username;
				Save(store);
				return u;
			}
		}
		#endregion

		#region HTTP
		private static void Serve(int port)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Prefixes.Add($"http://localhost:{port}/");
			listener.Start();
			Console.WriteLine($"VendorServices listening on http://127.0.0.1:{port}/ (data: {dataDir})");
			while (listener.IsListening)
			{
				HttpListenerContext ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		private static void Handle(HttpListenerContext ctx)
		{
			try
			{
				HttpListenerRequest req = ctx.Request;
				NameValueCollection pars = new NameValueCollection(req.QueryString);
				byte[] body = null;
				if (req.HasEntityBody)
				{
					using (var ms = new MemoryStream())
					{
						req.InputStream.CopyTo(ms);
						body = ms.ToArray();
					}
					if ((req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") || string.IsNullOrEmpty(req.ContentType))
						pars.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
				}

				string path = req.Url.AbsolutePath;
				Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {req.HttpMethod} {path} cmd={pars["cmd"]} uid={pars["uid"] ?? pars["username"]}");

				if (path.StartsWith("/admin/", StringComparison.InvariantCultureIgnoreCase))
					Admin(ctx, path.Substring(7).ToLowerInvariant(), pars);
				else if (path.EndsWith("/CheckUpdates.aspx", StringComparison.InvariantCultureIgnoreCase))
					CheckUpdates(ctx);
				else if (path.EndsWith("/GetUpdateFile.aspx", StringComparison.InvariantCultureIgnoreCase))
					GetUpdateFile(ctx, pars);
				else if (path.EndsWith("/cca-api/authorize", StringComparison.InvariantCultureIgnoreCase))
					PartnerAuthorize(ctx);
				else if (path.EndsWith("/cca-api/user/verify", StringComparison.InvariantCultureIgnoreCase))
					PartnerVerify(ctx, pars);
				else if (path.IndexOf("/AuthAPI", StringComparison.InvariantCultureIgnoreCase) >= 0)
					AuthAPI(ctx, (pars["cmd"] ?? "").ToUpperInvariant(), pars, body);
				else
					Reply(ctx, 404, "text/plain", "not found");
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				try { Reply(ctx, 500, "text/plain", "server error"); } catch (Exception) { }
			}
		}

		private static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
		{
			Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(text));
		}

		private static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] data)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = contentType;
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.OutputStream.Close();
		}

		private static string X(string text) => SecurityElement.Escape(text ?? "");
		#endregion

		#region AuthAPI
		/// <summary>
		/// The user the request signs in as: the password hash must be the user's, or - for a
		/// partner user the partner check let in a moment ago - the hash of the machine ID sent.
		/// </summary>
		private static UserRec Authenticate(Store store, NameValueCollection pars)
		{
			string uid = pars["uid"];
			string pwd = pars["pwd"];
			if (string.IsNullOrWhiteSpace(uid) || string.IsNullOrWhiteSpace(pwd)) return null;
			// After the sign-in the program sends the name with its source prefix ("PRIRONOR:...").
			if (uid.Contains(":")) uid = uid.Substring(uid.IndexOf(':') + 1);
			UserRec u = store.Users.FirstOrDefault(X => X.Username.Equals(uid, StringComparison.InvariantCultureIgnoreCase));
			if (u == null) return null;
			if (pwd.Equals(u.PasswordSha1, StringComparison.InvariantCultureIgnoreCase)) return u;
			if (!string.IsNullOrWhiteSpace(pars["MID"]) && pwd.Equals(Sha1Hex(pars["MID"]), StringComparison.InvariantCultureIgnoreCase))
			{
				lock (partnerVerified)
				{
					DateTime when;
					if (partnerVerified.TryGetValue(u.Username, out when) && when > DateTime.UtcNow.AddMinutes(-10)) return u;
				}
			}
			return null;
		}

		private static void AuthAPI(HttpListenerContext ctx, string cmd, NameValueCollection pars, byte[] body)
		{
			Store store;
			lock (dataLock) store = Load();
			UserRec u = Authenticate(store, pars);
			string clientIP = ctx.Request.RemoteEndPoint?.Address?.ToString();

			switch (cmd)
			{
				case "LOGIN":
					if (u == null)
					{
						Reply(ctx, 200, "text/xml", "<ResponseLogin><ResponseStatus>FAILED</ResponseStatus><ErrorDetail>Invalid username or password</ErrorDetail><LastUpdates></LastUpdates></ResponseLogin>");
						return;
					}
					Reply(ctx, 200, "text/xml",
						"<ResponseLogin><ResponseStatus>OK</ResponseStatus>" +
						$"<CryptKey>{X(u.AccountKey)}</CryptKey>" +
						"<SourceID>VENDORSERVICES</SourceID>" +
						$"<ClientIP>{X(clientIP)}</ClientIP>" +
						$"<Flags>{X(u.Flags)}</Flags>" +
						$"<LastUpdates>{(BuiltInUpdates().Any() ? "<QuietVer>" + BuiltInVersion + "</QuietVer>" : "")}</LastUpdates>" +
						"</ResponseLogin>");
					return;

				case "OATHKEYS":
					{
						if (u == null)
						{
							Reply(ctx, 200, "text/xml", "<ResponseLogin><ResponseStatus>FAILED</ResponseStatus><ErrorDetail>Invalid username or password</ErrorDetail></ResponseLogin>");
							return;
						}
						string siteID = (pars["SiteID"] ?? "").Split(':')[0];
						OAuthKeyRec k = store.OAuthKeys.FirstOrDefault(X => X.SiteID.Equals(siteID, StringComparison.InvariantCultureIgnoreCase));
						if (k == null)
						{
							Reply(ctx, 200, "text/xml", "<ResponseLogin><ResponseStatus>NOTFOUND</ResponseStatus></ResponseLogin>");
							return;
						}
						Reply(ctx, 200, "text/xml", $"<ResponseLogin><ResponseStatus>OK</ResponseStatus><CK>{X(k.CK)}</CK><CS>{X(k.CS)}</CS></ResponseLogin>");
						return;
					}

				case "OATHINIT":
					{
						if (u == null)
						{
							Reply(ctx, 200, "text/xml", "<ResponseOAUTH><ResponseStatus>FAILED</ResponseStatus></ResponseOAUTH>");
							return;
						}
						OAuthInitRec rec;
						lock (dataLock)
						{
							store = Load();
							rec = new OAuthInitRec()
							{
								RecID = store.OAuthInits.Count == 0 ? 1 : store.OAuthInits.Max(X => X.RecID) + 1,
								Username = u.Username,
								SiteID = pars["SiteID"],
								ServerKey = NewKey(16),
								Created = DateTime.UtcNow
							};
							store.OAuthInits.Add(rec);
							Save(store);
						}
						Reply(ctx, 200, "text/xml", $"<ResponseOAUTH><ResponseStatus>OK</ResponseStatus><RecID>{rec.RecID}</RecID><ServerKey>{X(rec.ServerKey)}</ServerKey></ResponseOAUTH>");
						return;
					}

				case "UPLOADEXPORT":
					{
						if (u == null)
						{
							Reply(ctx, 200, "text/xml", "<Response><ResponseStatus>FAILED</ResponseStatus></Response>");
							return;
						}
						string uploads = Path.Combine(dataDir, "uploads");
						Directory.CreateDirectory(uploads);
						string name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{SafeName(u.Username)}-{SafeName(pars["RefID"] ?? "upload")}";
						byte[] file = MultipartFile(ctx.Request.ContentType, body, out string fileName) ?? body ?? new byte[0];
						if (!string.IsNullOrWhiteSpace(fileName)) name += "-" + SafeName(Path.GetFileName(fileName));
						File.WriteAllBytes(Path.Combine(uploads, name), file);
						if (!string.IsNullOrEmpty(pars["Comment"]))
							File.WriteAllText(Path.Combine(uploads, name + ".comment.txt"), pars["Comment"]);
						Reply(ctx, 200, "text/xml", "<Response><ResponseStatus>OK</ResponseStatus></Response>");
						return;
					}

				default:
					Reply(ctx, 200, "text/xml", $"<Response><ResponseStatus>SERVERERROR</ResponseStatus><ErrorDetail>Unknown command {X(cmd)}</ErrorDetail></Response>");
					return;
			}
		}

		private static string SafeName(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
			return name.Replace(' ', '_');
		}

		/// <summary>
		/// The first file part of a multipart/form-data body (what WebClient.UploadFile sends).
		/// </summary>
		private static byte[] MultipartFile(string contentType, byte[] body, out string fileName)
		{
			fileName = null;
			if (body == null || contentType == null || !contentType.StartsWith("multipart/form-data")) return null;
			string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
			byte[] b = Encoding.ASCII.GetBytes(boundary);
			int start = IndexOf(body, b, 0);
			if (start < 0) return null;
			int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
			if (headerEnd < 0) return null;
			string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
			int fn = headers.IndexOf("filename=\"");
			if (fn >= 0) fileName = headers.Substring(fn + 10).Split('"')[0];
			int dataStart = headerEnd + 4;
			int end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n" + boundary), dataStart);
			if (end < 0) end = body.Length;
			return body.Skip(dataStart).Take(end - dataStart).ToArray();
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}
		#endregion

		#region Updates
		/// <summary>
		/// The vendor's own files every user gets (the built-in scans, Paintbars/CPT_*.Paintbar), kept
		/// beside this program in updates/ under the path they take in the program's AppData folder.
		/// The sign-in names their version as the quiet update, which the program fetches at start.
		/// </summary>
		private static string BuiltInDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");
		private const string BuiltInVersion = "1.0.0.2";

		private static IEnumerable<UpdateRec> BuiltInUpdates()
		{
			if (!Directory.Exists(BuiltInDir)) return Enumerable.Empty<UpdateRec>();
			return Directory.GetFiles(BuiltInDir, "*", SearchOption.AllDirectories).OrderBy(f => f).Select((f, i) => new UpdateRec()
			{
				ID = 1000 + i, SFileName = Path.GetFileName(f), Version = BuiltInVersion,
				CFileName = f.Substring(BuiltInDir.Length + 1).Replace(Path.DirectorySeparatorChar, '/'),
			});
		}

		/// <summary>
		/// The updates on offer (the built-in files, and those the admin call put), as the program
		/// reads them: files of the program's AppData folder, to be updated.
		/// </summary>
		private static void CheckUpdates(HttpListenerContext ctx)
		{
			Store store;
			lock (dataLock) store = Load();
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><CheckUpdatesRec><UpdateList>");
			foreach (UpdateRec r in BuiltInUpdates().Concat(store.Updates))
				sb.Append($"<FileRec><ID>{r.ID}</ID><SFileName>{X(r.SFileName)}</SFileName><Ver>{X(r.Version)}</Ver><CFileName>{X(r.CFileName ?? r.SFileName)}</CFileName><CFilePath>APPDATA</CFilePath><UpdateCmd>UPDATE</UpdateCmd></FileRec>");
			sb.Append("</UpdateList><DLURLs /></CheckUpdatesRec>");
			Reply(ctx, 200, "text/xml", sb.ToString());
		}

		/// <summary>
		/// A file of the data folder's files/ (an update file) or a built-in one, or File=LULD: the limit-band
		/// symbol list of files/LULD.csv, dated today.
		/// </summary>
		private static void GetUpdateFile(HttpListenerContext ctx, NameValueCollection pars)
		{
			string file = pars["File"];
			string files = Path.Combine(dataDir, "files");
			if ("LULD".Equals(file, StringComparison.InvariantCultureIgnoreCase))
			{
				string luld = Path.Combine(files, "LULD.csv");
				string symbols = File.Exists(luld) ? string.Join(",", File.ReadAllLines(luld).Select(X => X.Trim()).Where(X => X.Length > 0)) : "";
				Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new { VersionDate = DateTime.UtcNow.ToString("yyyy-MM-dd"), Symbols = symbols }));
				return;
			}
			string path = string.IsNullOrWhiteSpace(file) ? null : Path.Combine(files, Path.GetFileName(file));
			UpdateRec builtIn = path == null || File.Exists(path) ? null : BuiltInUpdates().FirstOrDefault(r => r.SFileName == Path.GetFileName(file));
			if (builtIn != null) path = Path.Combine(BuiltInDir, builtIn.CFileName);
			if (path == null || !File.Exists(path))
			{
				Reply(ctx, 404, "text/plain", "not found");
				return;
			}
			Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(path));
		}
		#endregion

		#region Partner membership check
		private static void PartnerAuthorize(HttpListenerContext ctx)
		{
			string token = NewKey(16);
			lock (partnerTokens) partnerTokens[token] = DateTime.UtcNow;
			Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new { success = true, data = new { access_token = token } }));
		}

		/// <summary>
		/// Checks the user's password (both sent Base64) with a token of authorize; a known user is
		/// an active member.
		/// </summary>
		private static void PartnerVerify(HttpListenerContext ctx, NameValueCollection pars)
		{
			string token = pars["access_token"];
			bool tokenOK;
			lock (partnerTokens) tokenOK = token != null && partnerTokens.Remove(token);
			string username = null, password = null;
			try
			{
				// The values are sent without URL encoding, so a '+' of Base64 arrives as a space.
				username = Encoding.UTF8.GetString(Convert.FromBase64String((pars["username"] ?? "").Replace(' ', '+')));
				password = Encoding.UTF8.GetString(Convert.FromBase64String((pars["password"] ?? "").Replace(' ', '+')));
			}
			catch (FormatException) { }

			Store store;
			lock (dataLock) store = Load();
			UserRec u = store.Users.FirstOrDefault(X => X.Username.Equals(username ?? "", StringComparison.InvariantCultureIgnoreCase));
			if (!tokenOK || u == null || !Sha1Hex(password).Equals(u.PasswordSha1, StringComparison.InvariantCultureIgnoreCase))
			{
				Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new { success = false, message = "Invalid username or password" }));
				return;
			}
			lock (partnerVerified) partnerVerified[u.Username] = DateTime.UtcNow;
			Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new
			{
				success = true,
				data = new { membership_status = "active", email = u.Email ?? u.Username, fullname = u.Username, membership_level = "free", membership_type = "free", trial = false, brokers = "" }
			}));
		}
		#endregion

		#region Admin (a test's own calls)
		/// <summary>
		/// /admin/user?uid=&amp;pwd=[&amp;email=]  adds a user;
		/// /admin/flags?uid=&amp;flags=            sets a user's plan flags;
		/// /admin/oauthkeys?SiteID=&amp;CK=&amp;CS=    keeps OAuth keys for a site;
		/// /admin/update?SFileName=&amp;Version=[&amp;CFileName=]   offers an update file (put in files/).
		/// </summary>
		private static void Admin(HttpListenerContext ctx, string what, NameValueCollection pars)
		{
			lock (dataLock)
			{
				Store store = Load();
				switch (what)
				{
					case "user":
						{
							UserRec u = AddUser(pars["uid"], pars["pwd"], pars["email"]);
							Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new { u.Username, u.AccountKey, u.Flags }));
							return;
						}
					case "flags":
						{
							UserRec u = store.Users.FirstOrDefault(X => X.Username.Equals(pars["uid"] ?? "", StringComparison.InvariantCultureIgnoreCase));
							if (u == null) { Reply(ctx, 404, "text/plain", "no such user"); return; }
							u.Flags = pars["flags"] ?? "";
							Save(store);
							Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(new { u.Username, u.Flags }));
							return;
						}
					case "oauthkeys":
						store.OAuthKeys.RemoveAll(X => X.SiteID.Equals(pars["SiteID"] ?? "", StringComparison.InvariantCultureIgnoreCase));
						store.OAuthKeys.Add(new OAuthKeyRec() { SiteID = pars["SiteID"], CK = pars["CK"], CS = pars["CS"] });
						Save(store);
						Reply(ctx, 200, "text/plain", "OK");
						return;
					case "update":
						store.Updates.Add(new UpdateRec() { ID = store.Updates.Count + 1, SFileName = pars["SFileName"], Version = pars["Version"], CFileName = pars["CFileName"] });
						Save(store);
						Reply(ctx, 200, "text/plain", "OK");
						return;
				}
				Reply(ctx, 404, "text/plain", "not found");
			}
		}
		#endregion
	}
}
