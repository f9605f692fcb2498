/*
 * Keeps the signed-in account: username, password, the account encryption key (AEK) and the
 * permission flags granted by the server. The private Authenticate picks a login route from the
 * username prefix and returns an AuthResult. The public Authenticate, Prompt and AuthenticateAgain
 * apply that result, storing the new key on success. On connection-type failures they instead take
 * the key, flags and old e-mails cached in UserSysSettings, if these were saved within 14 days.
 * Save writes that cache encrypted with the password, and accountLock guards the password, key and
 * flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Configuration;
using Newtonsoft.Json;

using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.HTTPHandler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using PRIRONOR.RegWin;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PRIRONOR.Util.ServerShared;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
	#region AppAccountSettingsClass Class ***************************************
	[Serializable()]
	public class AppAccountSettingsClass : MTConfigRecBase
	{
		#region Authenticate *****************************
		/// <summary>
		/// Backed by a volatile field and read and written without the lock.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public string Username {
			get { return _username; }
			set { _username = value; }
		}

		/// <summary>
		/// Write-only; code in this class reads _password directly.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public string Password {
			set { lock (accountLock) { _password = value; } }
		}

		/// <summary>
		/// Only for DEV: and PRIRONOR: usernames is this the SHA1 hex of the password. For any
		/// other username it hashes MachineID, which is what the default login route sends to the
		/// main server as the password after the _authenticateBRIROVIA check succeeds.
		/// </summary>
		public string PasswordHash {
			get {
				if ((_username?.StartsWith("DEV:") == true) || (_username?.StartsWith("PRIRONOR:") == true))
					return Hash.ComputeHashHex(_password, "SHA1", Encoding.ASCII.GetBytes(""));
				else
					return Hash.ComputeHashHex(MTSettings.MachineID, "SHA1", Encoding.ASCII.GetBytes(""));
			}
		}

		/// <summary>
		/// Non-null only when the password is one of the AEK: or AEK2: forms that Authenticate
		/// accepts in the development environment.
		/// </summary>
		public string AEKPassword {
			get {
				if ((_password != null) && ((_password.StartsWith("AEK:") || (_password.StartsWith("AEK2:")))))
					return _password;
				else
					return null;
			}
		}

		/// <summary>
		/// A blank candidate never matches; otherwise both sides are trimmed and compared exactly,
		/// case included.
		/// </summary>
		public bool ValidateCurrentPassword(string checkPassword)
		{
			if (string.IsNullOrWhiteSpace(checkPassword))
				return false;
			else
				return checkPassword.Trim().Equals(_password.Trim());
		}

		/// <summary>
		/// Replaces every occurrence of the raw password with a mask; the text comes back unchanged
		/// when it is blank or no password is set.
		/// </summary>
		public string FilterCurrentPassword(string value)
		{
			if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(_password))
				return value;
			else
				return value.Replace(_password, "<**********>");
		}

		[XmlIgnore, JsonIgnore]
		public bool RememberPassword {
			get { return _rememberPassword; }
			set { _rememberPassword = value; }
		}

		/// <summary>
		/// True for any non-blank password, including one loaded by LoadLastUser before it has been
		/// checked.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool IsLoggedIn
		{
			get { lock (accountLock) { return !string.IsNullOrWhiteSpace(_password); } }
		}

		public bool IsDeveloper
		{
			get { return (Flags & LoginFlags.Developer) > 0; }
		}

		public bool IsAdmin
		{
			get { return (Flags & LoginFlags.Admin) > 0; }
		}

		public bool APIPermittedHTTP	// REST
		{
			get { return ((Flags & LoginFlags.RESTWS) != 0); }
		}

		public bool APIPermittedWS
		{
			get { return ((Flags & LoginFlags.RESTWS_MAIN) != 0); }
		}

		/// <summary>
		/// Gives the websocket API suffix that SetFlags took from the RESTWS_PUB entry, but only
		/// while RESTWS_MAIN is granted.
		/// </summary>
		public string APIPermittedTYPE
		{
			get
			{
				if (!APIPermittedWS)
					return null;
				else
					return _accountLoginAPISuffix;
			}
		}
		/// <summary>
		/// The RM_ restriction bits are inverted: each RESTRICT_ property is true when its bit is
		/// absent, so RESTRICT_Hotkeys is false only if the server sent RM_HOTKEYS.
		/// </summary>
		public bool RESTRICT_Hotkeys
		{
			get { return ((Flags & LoginFlags.RM_HOTKEYS) == 0); }
		}

		public bool RESTRICT_SavedOrders
		{
			get { return ((Flags & LoginFlags.RM_SAVEORDERS) == 0); }
		}

		public bool RESTRICT_ConditionalOrders
		{
			get { return ((Flags & LoginFlags.RM_CONDITIONAL_ORDERS) == 0); }
		}

		public bool ClearIndicatorsPermitted
		{
			get { return ((Flags & LoginFlags.CLEARIND) != 0); }
		}

		public bool ReplayPermitted
		{
			get { return ((Flags & LoginFlags.REPLAY) != 0); }
		}

		/// <summary>
		/// Also inverted: true unless RM_STREAMERS_PRIORITY is set.
		/// </summary>
		public bool StreamersHigherPriority
		{
			get { return ((Flags & LoginFlags.RM_STREAMERS_PRIORITY) == 0); }
		}

		public bool CryptoArbitragePermitted
		{
			get { return ((Flags & LoginFlags.CRYPTO_ARB) != 0); }
		}

		/// <summary>
		/// Raised by Prompt around a successful or cached login with the new username, and by
		/// ReloadWithAction and ShutdownWithAction with the text RELOAD.
		/// </summary>
		public event ValueChangedEventHandler<string> BeforeAuthenticated;
		public event ValueChangedEventHandler<string> AfterAuthenticated;
		private void OnBeforeAuthenticated(string newUserID) {
			BeforeAuthenticated?.Invoke( this, new ValueChangedEventArgs<string>(ValueChangeType.ChangedVal, newUserID) );
		}
		private void OnAfterAuthenticated(string newUserID) {
			AfterAuthenticated?.Invoke( this, new ValueChangedEventArgs<string>(ValueChangeType.ChangedVal, newUserID) );
		}

		/// <summary>
		/// BADRESPONSES and ConnectionFailure share the value 3, so they cannot be told apart.
		/// Callers test &gt;= BADRESPONSES to choose the offline cache fallback, which covers 3, 4
		/// and 6 because ForceUpdate (5) is handled before that test.
		/// </summary>
		public enum AuthResult
		{
			SUCCESS = 0,
			MissingCredentials = 1,
			InvalidCredentials = 2,
			BADRESPONSES = 3,
			ConnectionFailure = 3,
			ServerError = 4,
			ForceUpdate = 5,
			UnknownResponse = 6
		}

		/// <summary>
		/// Chooses a route from the username prefix before the first ':'. In the development
		/// environment an AEK: or AEK2: password skips the network and becomes the key, with the
		/// Developer flag. PRIRONOR: names go straight to the main server with the typed password.
		/// DEV: names and names without a prefix must first pass _authenticateBRIROVIA, after which
		/// the main server gets MachineID as the password. The main server's page decides the
		/// result. primarySuccess goes false when the first server in the route fails.
		/// </summary>
		private AuthResult Authenticate(
							string passedUsername,
							string passedPassword,
							out string AEK,
							out string newUsername,
							out bool primarySuccess,
							out List<string> oldEmailList)
		{
			if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - Authenticate Starting for {passedUsername}", "~INF~");

			AEK = null;
			newUsername = null;
			oldEmailList = null;
			primarySuccess = true;

			try
			{
				MTSettings.IsAEKBypass = false;
				if ((MTSettings.IsDevEnvironment) && (passedPassword.StartsWith("AEK:")))
				{
					MTSettings.IsAEKBypass = true;
					// Substring(4) here and Substring(5) below drop the AEK: and AEK2: prefixes,
					// leaving the key itself.
					AEK = passedPassword.Substring(4);
					SetFlags(LoginFlags.Developer.ToString());

					return AuthResult.SUCCESS;
				}
				else if ((MTSettings.IsDevEnvironment) && (passedPassword.StartsWith("AEK2:")))
				{
					// IsAEKBypass stays false only on the one machine whose MachineID equals this
					// fixed value.
					MTSettings.IsAEKBypass = (MTSettings.MachineID != "379CF4C756D245116CB5D5DF91D56176");
					AEK = passedPassword.Substring(5);
					SetFlags(LoginFlags.Developer.ToString());

					return AuthResult.SUCCESS;
				}

				// invalid check
				if (string.IsNullOrWhiteSpace(passedUsername) || string.IsNullOrWhiteSpace(passedPassword))
					return AuthResult.MissingCredentials;

				// LOGIN with MTSERVER (api or actual backup/alternative) or External Site (API)
				string mtAuthResultPage = null;

				AuthResult authResult = AuthResult.SUCCESS;
				string errorDetails = null;

				string sendUsername = passedUsername;
				string source = null;

				// Example: PRIRONOR:name gives source PRIRONOR and sends name; a plain name has no
				// source and takes the default branch.
				if (passedUsername.Contains(":"))
				{
					source = passedUsername.SubstringBefore(":");
					sendUsername = sendUsername.SubstringAfter(":");
				}

				switch(source)
				{
					case "PRIRONOR":
						// the name after the prefix is the user's e-mail
						MTSettings.AppUserEmail = sendUsername;
						// authenticate with main app site
						authResult = _authenticateMAIN(sendUsername, passedPassword, ref mtAuthResultPage);
						if (authResult != AuthResult.SUCCESS)
							primarySuccess = false;
						break;

					case "DEV":
					default:
						// authenticate with partner site API
						authResult = _authenticateBRIROVIA(sendUsername, passedPassword, out errorDetails);
						if (authResult == AuthResult.SUCCESS)
						{
							passedPassword = MTSettings.MachineID;
							authResult = _authenticateMAIN(sendUsername, passedPassword, ref mtAuthResultPage);
						}
						else
						{
							primarySuccess = false;
							LastLoginErrorMessage = errorDetails ?? "Server Response Error";
							// A failed first check returns its own result without calling the main
							// server, so no page is parsed and no key is produced; a null
							// errorDetails becomes a generic message.
							return authResult;
						}
						break;
				}


				// Authenticati PRIRONOR Server response
				string newAEK = null;
				// Both routes end here because the main server's page carries the key, flags and
				// status; a blank key keeps AEK as it was.
				authResult = _authenticateProcessServerResponse(mtAuthResultPage, out newAEK, out newUsername, out oldEmailList, out errorDetails);
				if (!(string.IsNullOrWhiteSpace(newAEK)))
					AEK = newAEK;

				return authResult;
			}
			catch (Exception ex)
			{
				// Any exception is logged and the method falls through to UnknownResponse, which
				// callers treat as a cache fallback case.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
			}

			return AuthResult.UnknownResponse;
		}

		/// <summary>
		/// Reads the main server's page with MTPageReader. Success is decided only by a non-blank
		/// CryptKey, not by ResponseStatus, and flags, primary e-mail and old e-mails are read only
		/// then. Without a key, ResponseStatus picks ForceUpdate, ServerError or
		/// InvalidCredentials. Each optional element is followed by Rewind so the next search
		/// starts from the top. The finally block hands the reader to ParseAuthServerResponse on
		/// every exit, early returns included.
		/// </summary>
		private AuthResult _authenticateProcessServerResponse(
						string MTAuthResultPage,
						out string AEK,
						out string newUsername,
						out List<string> oldEmailList,
						out string errorDetails
						)
		{
			newUsername = null;
			errorDetails = null;
			oldEmailList = null;
			AEK = null;

			if (string.IsNullOrWhiteSpace(MTAuthResultPage))
				return AuthResult.UnknownResponse;

			AuthResult authResult = AuthResult.UnknownResponse;
			MTPageReader mtpr = new MTPageReader(MTAuthResultPage);
			try
			{
				// use this function to set the event timezone out of scope and var
				MTUtil.GetHistEvents(MTAuthResultPage, null, new DateTime(1972), true);

				mtpr.SkipToTag("ResponseLogin", true);
				mtpr.SkipToTag("ResponseStatus", true);
				string ResponseStatus = mtpr.ReadToTag("/ResponseStatus");

				// AEK
				if (mtpr.Exists("CryptKey"))
				{
					mtpr.SkipToTag("CryptKey", true);
					AEK = mtpr.ReadToTag("/CryptKey");
					mtpr.Rewind();
				}

				// App Source ID
				SourceID = null;
				// SourceID was cleared just above, so a page without it leaves no value from an
				// earlier login.
				if (mtpr.Exists("SourceID"))
				{
					mtpr.SkipToTag("SourceID", true);
					SourceID = mtpr.ReadToTag("/SourceID");
					mtpr.Rewind();
				}


				// External IP
				if (mtpr.Exists("ClientIP"))
				{
					mtpr.SkipToTag("ClientIP", true);
					MTSettings.ExternalIP = mtpr.ReadToTag("/ClientIP");
					mtpr.Rewind();
				}

				// Process generic message logs and messages (BridgeMCMErrorFunct return via serv
				// Targetting "<ErrorDetail><![CDATA[BridgeMCMErrorFunct caught by OnInstrumentNames: subscribeInstruments bad return  Code: 276637943]]></ErrorDetail>"
				if (mtpr.Exists("<ErrorDetail"))
				{
					mtpr.SkipToTag("ErrorDetail", true);
					errorDetails = mtpr.ReadToTag("/ErrorDetail");

					// If users already logged in, we will receive the "Login marked current logout occurred" message which they can just ignore
					if (errorDetails.Contains("error: 26 ")) 
						return AuthResult.UnknownResponse;

					// This check and the error 26 check both return before the key is examined, so
					// the login counts as UnknownResponse and callers use their cache fallback;
					// the finally block still runs with authResult at its initial UnknownResponse.
					if (errorDetails.Contains("error: 40 "))
						return AuthResult.UnknownResponse;

					mtpr.Rewind();
					MTErrorObj.Actions eAction = MTErrorObj.Actions.ShowToUser;
					// Developers and the development environment only log the error; other users
					// see it.
					if (MTSettings.IsDeveloper || MTSettings.IsDevEnvironment)
						eAction = MTErrorObj.Actions.Log;

					MTErrorObj mte = new MTErrorObj(	MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.Medium, 
						eAction,
						null,
						$"Login Authentication Recieved Error Details:\r\n{errorDetails}",
						null);
					MTError.AddError(mte);
				}

				// check for obtained AEK
				if (!(string.IsNullOrWhiteSpace(AEK)))
				{
					authResult = AuthResult.SUCCESS;

					// Flags
					if (mtpr.Exists("<Flags>"))
					{
						mtpr.SkipToTag("Flags", true);
						string raw = mtpr.ReadToTag("/Flags");
						// SetFlags rebuilds every permission from this string; the HSEARCH token
						// only ever turns headline search on, never off.
						SetFlags(raw);

						if (raw?.Contains("HSEARCH") == true)
							MTSettings.AllowHeadlineSearch = true;
					}
					mtpr.Rewind();

					// Get new Username if service supporting it (needed for login cached backups)
					if (mtpr.Exists("<PrimaryEmail>"))
					{
						mtpr.SkipToTag("PrimaryEmail", true);
						newUsername = mtpr.ReadToTag("/PrimaryEmail");
					}
					mtpr.Rewind();

					// Get old emails, if exists, update flags
					if (mtpr.Exists("<OldEmails>"))
					{
						mtpr.SkipToTag("OldEmails", true);
						// The list is URL-decoded and split on ';' into the old addresses that
						// Authenticate and Prompt use to find an older config file.
						string oldEmails = UrlHelper.UrlDecode(mtpr.ReadToTag("/OldEmails"));
						if (!string.IsNullOrWhiteSpace(oldEmails))
							oldEmailList = oldEmails.Split(';').ToList<string>();
					}

					return authResult;
				}
				else if(!string.IsNullOrWhiteSpace(errorDetails))
					LastLoginErrorMessage = errorDetails;

				// A failed login always ends up with some message; without an ErrorDetail element
				// it is Login Failed.
				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage)) {
					LastLoginErrorMessage = "Login Failed";
				}

				if (ResponseStatus == "UPGRADE") authResult = AuthResult.ForceUpdate;
				else if (ResponseStatus == "SERVERERROR") authResult = AuthResult.ServerError;
				else authResult = AuthResult.InvalidCredentials;

				return authResult;
			}
			catch (EndOfStreamException) { }
			finally
			{
				MTSettings.CurrentApp.ParseAuthServerResponse(mtpr, (authResult == AuthResult.SUCCESS));
			}

			// Reached only after an EndOfStreamException from the reader, which is swallowed; the
			// result is what authResult held then, UnknownResponse before a key was found and
			// SUCCESS after.
			return authResult;
		}
		/// <summary>
		/// Only fetches the login page: SUCCESS means a page came back, and the caller's parse of
		/// mtAuthResultPage decides the real outcome. Failures are shown to the user and map to
		/// BADRESPONSES for a WebException and UnknownResponse otherwise. With no page, the later
		/// parse also returns UnknownResponse, so a route that reaches the parse never returns
		/// BADRESPONSES.
		/// </summary>
		private AuthResult _authenticateMAIN(
			string passedUsername,
			string passedPassword,
			ref string mtAuthResultPage)
		{
			mtAuthResultPage = null;
			LastLoginErrorMessage = null;

			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;

			// increase timeout if we don't have a cached AEK
			string AEK = GetCachedAEK();
			// The cache is looked up with the stored Username and password, not with the values
			// passed in.
			if (string.IsNullOrWhiteSpace(AEK))
				conn.ResponseTimeout = 50;
			else
				conn.ResponseTimeout = 20;


			// The password travels as its SHA1 hex; LogURLFilter masks that hash wherever the
			// connection logs the URL.
			string passwordHash = Hash.ComputeHashHex(passedPassword, "SHA1", Encoding.ASCII.GetBytes(""));
			conn.LogURLFilter = (source) => source.Replace(passwordHash, "<**********>");

			// Build login query
			string appLoginUrlPayload = $"cmd=LOGIN"
				+ $"&uid={UrlHelper.UrlEncode(passedUsername, Int32.MaxValue, false)}"
				+ $"&pwd={passwordHash}"
				+ $"&AppID={MTSettings.ExeID}"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}";
			// AppUserEmail must already be set: the PRIRONOR branch sets it just before the call,
			// and the default branch gets it from the verify response of _authenticateBRIROVIA.
			appLoginUrlPayload += $"&email={MTSettings.AppUserEmail}";


			// The loop runs at most twice: one retry against the alternate address, only after a
			// non-aggregate exception and only while the clock is before a fixed cutoff; every
			// other path returns.
			bool retryWithAlternate = false;
			while (true)
			{
				try
				{
					string domain = MTSettings.VendorURL(retryWithAlternate ? "http://203.0.113.25/plesk-site-preview/appvendor.example/Trader/AuthAPI/" : "https://www.appvendor.example/Trader/AuthAPI/");
					mtAuthResultPage = conn.GET(UrlHelper.BuildURL(domain, "?" + appLoginUrlPayload));
					return AuthResult.SUCCESS;
				}
				catch (AggregateException ex)
				{
					Exception tex = ex.Unwrap();
					MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
					MTError.AddError(mte);
					LastLoginErrorMessage = $"Server Error: {tex.Message}";

					if (tex is WebException)
						return AuthResult.BADRESPONSES;

					return AuthResult.UnknownResponse;
				}
				catch (Exception ex)
				{
					MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
					MTError.AddError(mte);

					if (!retryWithAlternate && (new DateTime(2015, 7, 4).Ticks > DateTime.UtcNow.Ticks))
					{
						// dns resolution issue and certificate timing issue between now and Jul 4
						retryWithAlternate = true;
						continue;
					}

					LastLoginErrorMessage = $"App Error: {ex.Message}";

					if (ex is WebException)
					{
						WebException exResponse = ex as WebException;
						HttpStatusCode statusCode = exResponse.GetStatusCode();
						return AuthResult.BADRESPONSES;
					}

					return AuthResult.UnknownResponse;
				}
			}
		}

		/// <summary>
		/// Makes two POSTs: /authorize returns an access_token, and /user/verify sends it with the
		/// username and password, each base64-encoded and then URL-escaped. If authorize reports no
		/// success, the result stays UnknownResponse with no details. For a verified user it
		/// records the e-mail and replaces UserAccountDatafeeds with the upper-cased brokers list.
		/// It then maps membership_status: only active succeeds, while cancelled, expired, inactive
		/// and anything else give InvalidCredentials with a message.
		/// </summary>
		private AuthResult _authenticateBRIROVIA(string passedUsername, string passedPassword, out string errorDetails)
		{
			string URL = MTSettings.VendorURL("https://partnersite.example/wp-json/cca-api");
			AuthResult retValue = AuthResult.UnknownResponse;

			errorDetails = null;
			string HttpAddress = null;
			string HttpContent = null;
			string HttpResult = null;

			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ResponseTimeout = 50;

			string b64un = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(passedUsername));
			string passwordHash = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(passedPassword));
			// Masks the encoded password both in its escaped form, as sent in the body, and in its
			// plain form.
			conn.LogURLFilter = (source) => source.Replace(Uri.EscapeDataString(passwordHash), "<**********>").Replace(passwordHash, "<**********>");

			try
			{
				// get auth token
				HttpAddress = URL + "/authorize";
				HttpContent = "";
				HttpResult = conn.POST(HttpAddress, HttpContent);

				JObject o = JSONUtil.JObjectParse(HttpResult);

				bool success = JSONUtil.GetJPropertyBoolean(o, "success", false);

				if (success)
				{
					// verify login
					string token = JSONUtil.GetJPropertyString(o["data"] as JObject, "access_token", null);

					HttpAddress = URL + "/user/verify";
					HttpContent = "access_token=" + token + "&username=" + Uri.EscapeDataString(b64un) + "&password=" + Uri.EscapeDataString(passwordHash);
					HttpResult = conn.POST(HttpAddress, HttpContent);

					o = JSONUtil.JObjectParse(HttpResult);

					success = JSONUtil.GetJPropertyBoolean(o, "success", false);

					if (success)
					{
						JObject d = o["data"] as JObject;
						string membership = JSONUtil.GetJPropertyString(d, "membership_status", null);
						MTSettings.AppUserEmail = JSONUtil.GetJPropertyString(d, "email", null);
						string fullname = JSONUtil.GetJPropertyString(d, "fullname", null);
						string plan = JSONUtil.GetJPropertyString(d, "membership_level", null);
						string planType = JSONUtil.GetJPropertyString(d, "membership_type", null);
						bool trial = JSONUtil.GetJPropertyBoolean(d, "trial", false);
						string brokers = JSONUtil.GetJPropertyString(d, "brokers", null) ?? "";
						MTSettings.UserAccountDatafeeds.Clear();
						MTSettings.UserAccountDatafeeds.AddRange(brokers.ToUpper().SplitCSV());

						switch (membership)
						{
							case "active":
								retValue = AuthResult.SUCCESS;
								break;
							case "cancelled":
								retValue = AuthResult.InvalidCredentials;
								errorDetails = "Your membership has been cancelled";
								break;
							case "expired":
								retValue = AuthResult.InvalidCredentials;
								errorDetails = "Your membership has expired. Please renew";
								break;
							case "inactive":
								retValue = AuthResult.InvalidCredentials;
								errorDetails = "Your membership is Inactive. Please contact " + MTSettings.SupportEmail;
								break;
							default:
								errorDetails = JSONUtil.GetJPropertyString(o, "message", null);
								retValue = AuthResult.InvalidCredentials;
								break;
						}
					}
					else
					{
						// A rejected verify is shown to the user, and the server's message is
						// passed back with a Server Error prefix.
						errorDetails = JSONUtil.GetJPropertyString(o, "message", null);
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
							$"Bad Login - response {errorDetails}", null, null, $"PARTNER LOGIN");
						errorDetails = $"Server Error: {errorDetails}";
						retValue = AuthResult.InvalidCredentials;
					}

				}
			}
			catch (AggregateException ex)
			{
				Exception tex = ex.Unwrap();
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
				MTError.AddError(mte);
				errorDetails = $"Server Error: {tex.Message}";
				if (tex is WebException)
					retValue = AuthResult.BADRESPONSES;
				else
					retValue = AuthResult.UnknownResponse;
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
				errorDetails = $"App Error: {ex.Message}";

				if (ex is WebException)
				{
					WebException exResponse = ex as WebException;
					HttpStatusCode statusCode = exResponse.GetStatusCode();
					retValue = AuthResult.BADRESPONSES;
				}
				else
					retValue = AuthResult.UnknownResponse;
			}

			return retValue;
		}

		/// <summary>
		/// Sends the username and the SHA256 hex of the password in the query string and reads the
		/// XML reply. An empty reply gives UnknownResponse, and the no-API-access text gives
		/// InvalidCredentials. A root Error element gives InvalidCredentials with its first child's
		/// text, a first child named logins gives SUCCESS, and anything else stays UnknownResponse.
		/// </summary>
		private AuthResult _authenticateCHOICE(
			string passedUsername,
			string passedPassword,
			out string errorDetails)
		{
			AuthResult retValue = AuthResult.UnknownResponse;
			errorDetails = null;

			string passHash = Hash.ComputeHashHex(passedPassword, "SHA256", Encoding.ASCII.GetBytes(""));

			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ResponseTimeout = 50;
			conn.LogURLFilter = (source) => source.Replace(passHash, "<**********>");
			string xmlResponse = null;
			try
			{
				string url = $"https://www.mbtrading.com/secure/getquoteserverxml.aspx?username={passedUsername}&password={passHash}";
				xmlResponse = conn.GET(url);
				if (string.IsNullOrWhiteSpace(xmlResponse))
				{
					retValue = AuthResult.UnknownResponse;
					errorDetails = "Login - User does not have API access";
				}
				else if (xmlResponse.Contains("User does not have API access"))
				{
					retValue = AuthResult.InvalidCredentials;
					errorDetails = "Login - User does not have API access";
				}
				else
				{
					System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
					xDoc.LoadXml(xmlResponse);

					var root = xDoc.DocumentElement;
					var nodes = root.SelectNodes("*");
					if (root.Name == "Error")
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
							$"Bad Login - response {nodes[0].InnerText}", null, null, $"MBT APP LOGIN");
						errorDetails = nodes[0].InnerText;
						retValue = AuthResult.InvalidCredentials;
					}
					else if ((nodes.Count > 0) && (nodes[0].Name == "logins"))
					{
						retValue = AuthResult.SUCCESS;
					}

				}
			}
			catch (AggregateException ex)
			{
				Exception tex = ex.Unwrap();
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
				MTError.AddError(mte);
				errorDetails = $"Server Error: {tex.Message}";
				if (tex is WebException)
					retValue = AuthResult.BADRESPONSES;
				else
					retValue = AuthResult.UnknownResponse;
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
				errorDetails = $"App Error: {ex.Message}";

				if (ex is WebException)
				{
					WebException exResponse = ex as WebException;
					HttpStatusCode statusCode = exResponse.GetStatusCode();
					retValue = AuthResult.BADRESPONSES;
				}
				else
					retValue = AuthResult.UnknownResponse;
			}

			return retValue;
		}

		/// <summary>
		/// Asks the account server for a CryptKey and, using a CryptoAES built from that key,
		/// encrypts the AEK: form of the password if there is one and PasswordHash otherwise. An
		/// empty reply, a reply without a key, or any error returns null.
		/// </summary>
		public string GetEncryptedPasswordHash()
		{
			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ResponseTimeout = 30;

			// kluge append url encoded payload to POST
			string postPayload =
				$"cmd=GETREDIRTOKEN"
				+ $"&AppID={MTSettings.ExeID}"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}";

			string result = null;
			try
			{
				string biz_domain = MTSettings.VendorURL("https://www.appvendor.example/Trader/AuthAPI/");
				result = conn.POST(biz_domain, postPayload);
				if (string.IsNullOrWhiteSpace(result))
					return null;

				string cryptKey = null;
				MTPageReader mtpr = new MTPageReader(result);
				try
				{
					// use this function to set the event timezone out of scope and var
					MTUtil.GetHistEvents(mtpr.GetSourceFromPosition(), null, new DateTime(2001), true);

					// AEK
					if (mtpr.Exists("CryptKey"))
					{
						mtpr.SkipToTag("CryptKey", true);
						cryptKey = mtpr.ReadToTag("/CryptKey");
						mtpr.Rewind();
					}
					if (!(string.IsNullOrWhiteSpace(cryptKey)))
					{
						string dataEnc = null;
						PRIRONOR.Util.CryptoAES ObfObj = new CryptoAES(cryptKey);
						if (AEKPassword != null)
							dataEnc = ObfObj.EncryptStr2Str(AEKPassword);
						else
							dataEnc = ObfObj.EncryptStr2Str(PasswordHash);

						return dataEnc;
					}
				}
				catch (EndOfStreamException) { }
			}
			catch (AggregateException ex)
			{
				Exception tex = ex.Unwrap();
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
				MTError.AddError(mte);
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
			}

			return null;
		}

		/// <summary>
		/// Requests OATHKEYS for a site with the stored credentials; a given ServerID is appended
		/// to SiteID after a ':'. An OK status fills CK and CS from the text up to their closing
		/// tags, leaving each null if its tag is missing; any other status gives
		/// InvalidCredentials. An EndOfStreamException here always returns UnknownResponse, even
		/// after authResult was set to SUCCESS, while the finally block still reports that SUCCESS.
		/// </summary>
		public AuthResult GetAOathKeys(string SiteID, string ServerID, out string CK, out string CS)
		{
			LastLoginErrorMessage = null;
			CK = null;
			CS = null;

			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password))
				return AuthResult.MissingCredentials;

			HTTPConnection conn = new HTTPConnection();
			conn.ResponseTimeout = 40;
			string passwordHash = PasswordHash;
			string sID = SiteID;
			if (!string.IsNullOrWhiteSpace(ServerID))
				sID = SiteID + ":" + ServerID;
			conn.LogURLFilter = (source) => source.Replace(passwordHash, "<**********>");

			string userName = Username;
			string appLoginUrlPayload =
				$"cmd=OATHKEYS"
				+ $"&uid={UrlHelper.UrlEncode(userName, Int32.MaxValue, false)}"
				+ $"&pwd={passwordHash}"
				+ $"&AppID=VALBETOR"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}"
				+ $"&SiteID={sID}";

			string response = null;
			try
			{
				response = conn.GET(
								MTSettings.VendorURL("https://www.appvendor.example/Trader/AuthAPI/")
								+ $"?{appLoginUrlPayload}");
			}
			catch (AggregateException ex)
			{
				Exception tex = ex.Unwrap();
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
				MTError.AddError(mte);

				if (tex is WebException)
					return AuthResult.BADRESPONSES;

				return AuthResult.UnknownResponse;
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
				return AuthResult.UnknownResponse;
			}

			if (string.IsNullOrWhiteSpace(response))
			{
				System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT (ERROR): response=NLL", "~INF~");
				return AuthResult.UnknownResponse;
			}

			if (response.Contains("<ResponseStatus>OK</ResponseStatus>"))
				System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT: response=OK", "~INF~");
			else
				System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT: response=" + response, "~INF~");

			AuthResult authResult = AuthResult.UnknownResponse;
			MTPageReader mtpr = new MTPageReader(response);
			try
			{
				// use this function to set the event timezone out of scope and var
				MTUtil.GetHistEvents(mtpr.GetSourceFromPosition(), null, new DateTime(2011), true);

				mtpr.SkipToTag("ResponseLogin", true);
				mtpr.SkipToTag("ResponseStatus", true);
				string ResponseStatus = mtpr.ReadToTag("/ResponseStatus");

				if (ResponseStatus.Equals("OK"))
				{
					authResult = AuthResult.SUCCESS;
					CK = null;
					CS = null;

					mtpr.Rewind();
					mtpr.SkipToTag("CK", true);
					if(mtpr.ExistsS("</CK"))
						CK = mtpr.ReadTo("</CK");

					mtpr.Rewind();
					mtpr.SkipToTag("CS", true);
					if (mtpr.ExistsS("</CS"))
						CS = mtpr.ReadTo("</CS");

					if (MTLogging.Level(10))
						Trace.WriteLine($"GetAOathKeys RESULT: response=OK CK={CK?.SubstringBefore(4)} CS={CS?.SubstringBefore(4)}", "~INF~");

					return authResult;
				}

				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage))
				{
					LastLoginErrorMessage = "Login Failed";
				}

				return AuthResult.InvalidCredentials;
			}
			catch (EndOfStreamException) { }
			finally
			{
				MTSettings.CurrentApp.ParseAuthServerResponse(mtpr, (authResult == AuthResult.SUCCESS));
			}

			return AuthResult.UnknownResponse;
		}
		/// <summary>
		/// Starts an OATHINIT exchange. serverKey is sent with the request and, on an OK status
		/// under ResponseOAUTH, replaced by the server's ServerKey. recID is parsed from RecID and
		/// stays 0 when it is absent. A failed result logs the whole response page at logging level
		/// 10.
		/// </summary>
		public AuthResult GetAOathInit(string SiteID, out long recID, ref string serverKey)
		{
			LastLoginErrorMessage = null;
			recID = 0;

			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password))
				return AuthResult.MissingCredentials;

			HTTPConnection conn = new HTTPConnection();
			conn.ResponseTimeout = 40;
			string passwordHash = PasswordHash;
			conn.LogURLFilter = (source) => source.Replace(passwordHash, "<**********>");

			string appLoginUrlPayload =
				$"cmd=OATHINIT"
				+ $"&uid={UrlHelper.UrlEncode(Username, Int32.MaxValue, false)}"
				+ $"&pwd={passwordHash}"
				+ $"&AppID={MTSettings.ExeID}"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}"
				+ $"&SiteID={SiteID}"
				+ $"&ServerKey={serverKey}";

			string response = null;
			try
			{
				response = conn.GET(
								MTSettings.VendorURL("https://www.appvendor.example/Trader/AuthAPI/")
								+ $"/?{appLoginUrlPayload}");
			}
			catch (AggregateException ex)
			{
				Exception tex = ex.Unwrap();
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, tex);
				MTError.AddError(mte);

				if (tex is WebException)
					return AuthResult.BADRESPONSES;

				return AuthResult.UnknownResponse;
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
				return AuthResult.UnknownResponse;
			}

			if (string.IsNullOrWhiteSpace(response))
				return AuthResult.UnknownResponse;

			AuthResult authResult = AuthResult.UnknownResponse;
			MTPageReader mtpr = new MTPageReader(response);
			try
			{
				// use this function to set the event timezone out of scope and var
				MTUtil.GetHistEvents(mtpr.GetSourceFromPosition(), null, new DateTime(1962), true);

				string recIDS = null;

				mtpr.SkipToTag("ResponseOAUTH", true);
				mtpr.SkipToTag("ResponseStatus", true);
				string ResponseStatus = mtpr.ReadToTag("/ResponseStatus");

				if (ResponseStatus.Equals("OK"))
				{
					authResult = AuthResult.SUCCESS;

					mtpr.Rewind();
					mtpr.SkipToTag("RecID", true);
					recIDS = mtpr.ReadTo("</RecID");
					if(recIDS != null)
						recID = recIDS.TryParse();

					mtpr.Rewind();
					mtpr.SkipToTag("ServerKey", true);
					serverKey = mtpr.ReadTo("</ServerKey");

					return authResult;
				}

				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage))
				{
					LastLoginErrorMessage = "Login Failed";
				}

				return AuthResult.InvalidCredentials;
			}
			catch (EndOfStreamException) { }
			finally
			{
				if ((authResult != AuthResult.SUCCESS) && (MTLogging.Level(10)))
				{
					Trace.WriteLine($"GetAOathInit RESULT (ERROR): response={authResult}, ResultPage=\r\n:{response}", "~INF~");
				}

				MTSettings.CurrentApp.ParseAuthServerResponse(mtpr, (authResult == AuthResult.SUCCESS));
			}

			return AuthResult.UnknownResponse;
		}
		/// <summary>
		/// Message for the login dialog; each route resets or sets it, and Prompt shows it on the
		/// dialog's next pass.
		/// </summary>
		public string LastLoginErrorMessage { get; private set; }

		/// <summary>
		/// Copies the account credentials into the site's settings, except when the password is an
		/// AEK: or AEK2: key form, which is not a site login.
		/// </summary>
		public void SetSitePassword(string siteID)
		{
			SiteSettingsUser ssUser = MTSettings.Sites[siteID];

			// Gateway Skip NEWAUTH login account validation credentials, we need actually site login credentials instead
			if ((_password?.StartsWith("AEK:") ?? false) || (_password?.StartsWith("AEK2:") ?? false))
				return;

			ssUser.Username = Username;
			ssUser.Password = _password;
		}

		/// <summary>
		/// Re-runs the private Authenticate with the stored credentials and returns only its
		/// result. The new key and username are dropped, so the current AEK stays in use, but
		/// changes made while parsing, such as flags and SourceID, still apply.
		/// </summary>
		public AuthResult AuthenticateAgain()
		{
			string AEK = null;
			string newUsername = null;
			List<string> oldEmailList = null;
			bool primaryLoginSuccess = false;

			AuthResult authRes = Authenticate(
				Username,
				_password,
				out AEK,
				out newUsername,
				out primaryLoginSuccess,
				out oldEmailList);

			return authRes;
		}

		/// <summary>
		/// Startup login without a dialog. IsDevRapidStart skips the network and acts as a
		/// connection failure, and ForceUpdate returns true so startup can stop and the update can
		/// run. Success stores the key with AEKCached false and moves user data to a new username.
		/// Results 3, 4 and 6 take the cached key, flags and old e-mails with AEKCached true.
		/// MissingCredentials and InvalidCredentials set no key, so the method returns false.
		/// </summary>
		public bool Authenticate()
		{
			string AEK = null;
			AuthResult authResult = AuthResult.UnknownResponse;
			string newUsername = null;
			string currenUsername = Username;
			List<string> oldEmailList = null;
			if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - STARTING AUTH with {Username}", "~INF~");

			bool primaryLoginSuccess = false;
			authResult = AuthResult.BADRESPONSES;
			if (!MTSettings.IsDevRapidStart)
				authResult = Authenticate(Username, _password, out AEK, out newUsername, out primaryLoginSuccess, out oldEmailList);

			if (authResult == AuthResult.ForceUpdate)
			{
				// set this flag and escape from authentication flow so App won't startup and app Closing can occur
				MTSettings.ForceAppUpdate = true;
				return true;
			}

			if (authResult == AuthResult.SUCCESS)
			{
				if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - SUCCESSFUL LOGIN with {Username} {(string.IsNullOrWhiteSpace(newUsername) ? "" : $"NEW Username: {newUsername}")}", "~INF~");

				// username changed, copy of user data
				if (!string.IsNullOrWhiteSpace(newUsername))
				{
					Username = newUsername;
					MTSettings.AppUpdateUsername(currenUsername, newUsername);
				}
				else
				if (oldEmailList != null)
				{
					// When the server names no new username but lists old e-mails, and no config
					// file exists for the current name, the first old e-mail that still has a
					// config file is moved to the current name.
					string currentFilePath = Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(Username) + "_r.user.config");
					if (!File.Exists(currentFilePath))
					{
						foreach (string oldEmail in oldEmailList)
						{
							string oldFilePath = Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(oldEmail) + "_r.user.config");
							if (File.Exists(oldFilePath))
							{
								MTSettings.AppUpdateUsername(oldEmail, Username);
								break;
							}
						}
					}
				}

				OldEmails = oldEmailList;
				this.AEK = AEK;
				AEKCached = false;
				MTSettings.AccountCryptObj.CryptKey = this.AEK;
			}
			else if(authResult >= AuthResult.BADRESPONSES) 
			{
				// should work when possible
				if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - FAILED Connection 1. Retrieving data from cache. authResult={authResult} primaryLoginSuccess={primaryLoginSuccess}", "~WRN~");

				// if connection attempt 1 fail, load cache data
				AEK = GetCachedAEK();
				this.AEK = AEK;
				// AEKCached true keeps Save from overwriting the cache and its date, so the 14-day
				// age keeps counting from the last online login.
				AEKCached = true;
				SetFlags(GetCachedLoginFlags());
				OldEmails = GetCachedOldEmails();
				MTSettings.AccountCryptObj.CryptKey = this.AEK;

				if (MTLogging.Level(10)) Trace.WriteLine($"AEK Retrieved from Cache", "~INF~");
			}

			return (!string.IsNullOrWhiteSpace(AEK) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(_password));
		}
		/// <summary>
		/// Shows the login dialog until a login succeeds or the user cancels; each OK runs the
		/// private Authenticate on the typed values. A success or a usable cached key stores the
		/// typed credentials between OnBeforeAuthenticated and OnAfterAuthenticated. The cache is
		/// tried only when the first server in the route succeeded or the app is still starting, so
		/// otherwise a failure just shows the dialog again. A true result with a changed password
		/// also records it through TradingAuthPrompt.SetAccountAuth.
		/// </summary>
		public bool Prompt(bool Initial = false, IStatusUpdate _status = null, string showError = null)
		{
			bool retValue = false;

			DialogResult dlgResult = DialogResult.OK;
			string uName = Username;
			string pass = _password;
			string oldPass = _password;
			bool rpass = RememberPassword;
			LastLoginErrorMessage = showError;
			do
			{
				// The startup window lock is entered once on every pass of the loop.
				Monitor.Enter(MTManagedWindow.WinStartupLock);
				IAppLogin loginForm = null;
				if (Initial)
					loginForm = new AppStartupLogin();
				else
					loginForm = new AppLogin();

				loginForm.Username = uName;
				loginForm.Password = pass;
				loginForm.RememberPassword = rpass;
				loginForm.Error = LastLoginErrorMessage;
				_status?.HideDisplay();
				// On Mono the dialog runs on the splash's UI thread, the only one pumping meanwhile
				// (see UIThreadSyncContext.Shared).
				if (WinAPI.IsMono && _status is ProgressWindow splash)
				{
					// Because each pass entered the lock again, it is exited as many times as this
					// thread holds it.
					splash.UISend(a => dlgResult = loginForm.ShowDialog());
					while (Monitor.IsEntered(MTManagedWindow.WinStartupLock)) Monitor.Exit(MTManagedWindow.WinStartupLock);
				}
				else
					dlgResult = loginForm.ShowDialog();
				if (MTLogging.Level(10))
					Trace.WriteLine($"APP LOGIN - CLOSED with dlgResult={dlgResult}, Username={loginForm.Username}, RememberPassword={loginForm.RememberPassword}", "~INF~");
				if (dlgResult == DialogResult.OK)
				{
					_status?.ShowDisplay();
					uName = loginForm.Username;
					pass = loginForm.Password;
					rpass = loginForm.RememberPassword;

					string AEK = null;
					string newUsername = null;
					List<string> oldEmailList = null;
					bool primaryLoginSuccess = false;
					AuthResult authResult = Authenticate(uName, pass, out AEK, out newUsername, out primaryLoginSuccess, out oldEmailList);

					if (authResult == AuthResult.ForceUpdate)
					{
						MTSettings.ForceAppUpdate = true;
						pass = oldPass;	// the typed password was not checked, so it is not kept as the trading password
						retValue = true;
					}
					else if (authResult == AuthResult.SUCCESS)
					{
						// currentUser keeps the typed name so user data can be moved from it when
						// the server supplies a new name.
						string currentUser = uName;
						if (!string.IsNullOrWhiteSpace(newUsername))
							uName = newUsername;

						OnBeforeAuthenticated(uName);

						OldEmails = oldEmailList;
						this.AEK = AEK;
						AEKCached = false;
						MTSettings.AccountCryptObj.CryptKey = this.AEK;
						Username = uName;
						Password = pass;
						RememberPassword = rpass;

						// username changed, copy of user data
						if (!string.IsNullOrWhiteSpace(newUsername))
							MTSettings.AppUpdateUsername(currentUser, newUsername);
						else if (oldEmailList != null)
						{
							string currentFilePath = Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(Username) + "_r.user.config");
							if (!File.Exists(currentFilePath))
							{
								foreach (string oldEmail in oldEmailList)
								{
									string oldFilePath = Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(oldEmail) + "_r.user.config");
									if (File.Exists(oldFilePath))
									{
										MTSettings.AppUpdateUsername(oldEmail, Username);
										break;
									}
								}
							}
						}
						OnAfterAuthenticated(uName);
					}
					else if (authResult >= AuthResult.BADRESPONSES && (primaryLoginSuccess || MTSettings.CurrentApp.InStartup))
					{
						// Example: a default-route login whose _authenticateBRIROVIA check passed
						// but whose main-server call failed keeps primarySuccess true; with no
						// page, the parse returns UnknownResponse, so the cache may be used even
						// after startup.
						if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - FAILED Connection 2. Retrieving data from cache. authResult={authResult} primaryLoginSuccess={primaryLoginSuccess}", "~WRN~");

						OnBeforeAuthenticated(uName);

						Username = uName;
						// The typed credentials are stored first because GetCachedAEK reads
						// Username and the password field to find and decrypt the cache.
						Password = pass;

						AEK = GetCachedAEK();
						if (!string.IsNullOrWhiteSpace(AEK))
						{
							CacheAuthFailureCount = 0;
							this.AEK = AEK;
							AEKCached = true;
							SetFlags(GetCachedLoginFlags());
							OldEmails = GetCachedOldEmails();
							MTSettings.AccountCryptObj.CryptKey = this.AEK;

							if (MTLogging.Level(10)) Trace.WriteLine($"AEK Retrieved from Cache", "~INF~");

							OnAfterAuthenticated(uName);
						}
						else
						{
							// With no cached key the credentials are cleared again.
							// CacheAuthFailureCount lives only in this instance and resets when a
							// cached key is found. Counts 1 to 3 keep the cache, and the 4th such
							// failure clears the cached key and flags for the typed name.
							Username = null;
							Password = null;
							OldEmails = null;

							// Clear Cache data if user has 3 consecutive authentication attempt failures. 
							CacheAuthFailureCount += 1;
							if (CacheAuthFailureCount > 3)
							{
								ClearUserCacheData(uName);
							}
						}
					}

					// ForceUpdate counts as a result here so the dialog loop ends and the update
					// flow can run.
					retValue = (authResult == AuthResult.ForceUpdate) || (!string.IsNullOrWhiteSpace(AEK) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(_password));
				}
				loginForm.Dispose();
			} while ((dlgResult != DialogResult.Cancel) && (!retValue));

			// if this was a forced relogin, something updated the password... record it as a trading password for backwards compatibility
			if (retValue && oldPass != pass)
			{
				PRIRONOR.Trading.TradingAuthPrompt.SetAccountAuth( pass );
			}

			return retValue;
		}

		/// <summary>
		/// Runs mainAction between the RELOAD before and after events and blocks the caller until
		/// all three steps end. The action runs only if the first step neither faulted nor was
		/// cancelled, and result stays true when it does not run. The after event is raised before
		/// ant.Wait, so it fires even when the action failed.
		/// </summary>
		public bool ReloadWithAction(Func<bool> mainAction)
		{
			if (mainAction == null)
				return false;

			bool result = true;
			Task LockTask = Task.Factory.StartNew(() =>
					{
						OnBeforeAuthenticated("RELOAD");
					}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
					.LogExceptions("AppAccountSettingsClass.ReloadWithAction");

			Task mainTask = LockTask.ContinueWith((ant) =>
			{
				ant.Wait(); // required to handle aggregate error 
				result = mainAction.Invoke();
			}, TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
			.LogExceptions();


			Task WaitTask = mainTask.ContinueWith((ant) =>
			{
				OnAfterAuthenticated("RELOAD");
				ant.Wait();
			}, TaskContinuationOptions.LongRunning)
			.LogExceptions();

			// waits for completion of user change work
			WaitTask.Wait();

			return result;
		}

		/// <summary>
		/// Same chain as ReloadWithAction, but the last step shuts the app down with requestor
		/// Export instead of raising the after event; a null mainAction is allowed and just skips
		/// the middle step.
		/// </summary>
		public bool ShutdownWithAction(Func<bool> mainAction)
		{
			bool result = true;
			Task LockTask = Task.Factory.StartNew(() =>
					{
						OnBeforeAuthenticated("RELOAD");
					}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
					.LogExceptions("AppAccountSettingsClass.ReloadWithAction");

			Task mainTask = LockTask.ContinueWith((ant) =>
			{
				ant.Wait(); // required to handle aggregate error 
				if (mainAction != null)
					result = mainAction.Invoke();
			}, TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
			.LogExceptions();


			Task WaitTask = mainTask.ContinueWith((ant) =>
			{
				MTSettings.CurrentApp.AppShutdown("Export", true, false);
				ant.Wait();
			}, TaskContinuationOptions.LongRunning)
			.LogExceptions();

			// waits for completion of user change work
			WaitTask.Wait();

			return result;
		}

		/// <summary>
		/// Posts a command to the account server with the shared credential fields (uid,
		/// PasswordHash, a fixed AppID, version, machine ID and executable hash) plus any extra
		/// URL-encoded parameters, and returns the task from POSTAsync.
		/// </summary>
		public Task<string> MTServerAPICallAsync(string command, string urlParams)
		{
			string domain = MTSettings.VendorURL("https://www.appvendor.example/Trader/AuthAPI/");
			string postPayload = null;

			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ResponseTimeout = 60;

			string passwordHash = PasswordHash;
			conn.LogURLFilter = (source) => source.Replace(passwordHash, "<**********>");

			// kluge append url encoded payload to POST
			postPayload =
				$"cmd={command}"
				+ $"&uid={UrlHelper.UrlEncode(Username, Int32.MaxValue, false)}"
				+ $"&pwd={passwordHash}"
				+ $"&AppID=VALBETOR"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}";

			if (!string.IsNullOrWhiteSpace(urlParams))
				postPayload += $"&{urlParams}";

			return conn.POSTAsync(domain, postPayload);
		}

		/// <summary>
		/// Multipart variant: SHARE goes to ShareURL instead of the account server, the credential
		/// fields go in the query string, and the parts in contentList form the binary body.
		/// </summary>
		public Task<string> MTServerAPICallAsync(string command, string urlParams, IEnumerable<MultipartContent> contentList)
		{
			string domain = MTSettings.VendorURL("https://www.appvendor.example/Trader/AuthAPI/");
			if (command == "SHARE")
				domain = MTSettings.ShareURL;

			string postPayload = null;

			HTTPConnection conn = new HTTPConnection();
			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ResponseTimeout = 60;

			string passwordHash = PasswordHash;
			conn.LogURLFilter = (source) => source.Replace(passwordHash, "<**********>");

			// kluge append url encoded payload to POST
			postPayload =
				$"cmd={command}"
				+ $"&uid={UrlHelper.UrlEncode(Username, Int32.MaxValue, false)}"
				+ $"&pwd={passwordHash}"
				+ $"&AppID=VALBETOR"
				+ $"&AppVer={MTSettings.AppVersion}"
				+ $"&MID={MTSettings.MachineID}"
				+ $"&ExeID={UrlHelper.UrlEncode(Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location), Int32.MaxValue, false)}";

			if (!string.IsNullOrWhiteSpace(urlParams))
				postPayload += $"&{urlParams}";

			MultipartFormDataContent multipartContent = new MultipartFormDataContent();
			multipartContent.AddRange(contentList);

			if (!MTSettings.IsCoreDeveloper)
				conn.NormalLogLevelPost = 999;

			conn.UserAgent = MTSettings.AppUserAgent;
			conn.ContentType = multipartContent.ContentType;
			return conn.POSTAsync($"{domain}?{postPayload}", multipartContent.ToBinary());
		}
		#endregion Authenticate

		#region ACCESSORS **********************

		/// <summary>
		/// Reads take accountLock so they see the key written by SetAEK or by the AEKCrypt setter.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public string AEK {
			get { lock (accountLock) { return _accountEncryptionKey; } }
			set { SetAEK(value); }
		}
		public string SourceID { get; private set; }

		/// <summary>
		/// The early returns only skip writing a value equal to the current one; every other value,
		/// null included, replaces the key.
		/// </summary>
		private void SetAEK(string value)
		{
			lock (accountLock)
			{
				if (value == null)
				{
					if (_accountEncryptionKey == null)
					{
						return;
					}
				}
				else if (value.Equals(_accountEncryptionKey))
				{
					return;
				}
				_accountEncryptionKey = value;
			}
		}

		/// <summary>
		/// The key is stored encrypted with the account password as CryptKey, on the object
		/// returned by CryptoObj.Clone(). The getter returns null without a crypto object, key or
		/// password, or when encryption throws. The setter clears the key when there is no password
		/// or when decryption throws, since decrypt then stays null.
		/// </summary>
		public string AEKCrypt {
			get
			{
				string retValue = null;
				lock (accountLock)
				{
					if ((CryptoObj == null) || string.IsNullOrEmpty(_accountEncryptionKey) || string.IsNullOrEmpty(_password))
					{
						return null;
					}
					else
					{
						try {
							ICrypto crypObj = CryptoObj.Clone() as ICrypto;
							crypObj.CryptKey = _password;
							retValue = crypObj.EncryptStr2Str(_accountEncryptionKey);
						} catch (Exception) {}
					}
				}
				return retValue;
			}
			set
			{
				string decrypt = null;
				lock (accountLock)
				{
					if ((CryptoObj != null) && !string.IsNullOrEmpty(_password))
					{
						try {
							ICrypto crypObj = CryptoObj.Clone() as ICrypto;
							crypObj.CryptKey = _password;
							decrypt = crypObj.DecryptStr2Str(value);
						} catch (Exception) {}
					}
					_accountEncryptionKey = decrypt;
				}
			}
		}

		[XmlIgnore, JsonIgnore]
		public LoginFlags Flags
		{
			get { return _accountLoginFlags; }
		}

		[XmlIgnore, JsonIgnore]
		public string FlagsRaw
		{
			get { return _accountLoginFlagsRaw; }
		}

		/// <summary>
		/// Rebuilds all permissions from the server's space-separated flag string, resetting every
		/// restriction first so a token missing from the string means 0 or null. In each token, the
		/// text before the first ':' is looked up as a LoginFlags value through
		/// EnumUtil.GetStringEnum and the text after it is the value. A second ':' splits off a
		/// symbol blob, and tokens that map to no flag are skipped. Example: RM_DOM:2:ABC sets the
		/// RM_DOM bit, RESTRICT_DOM from the text 2, and RESTRICT_DOMSymbols to ABC.
		/// </summary>
		private void SetFlags(string value)
		{
			lock (accountLock)
			{
				_accountLoginAPISuffix = null;

				RESTRICT_Charts = 0;
				RESTRICT_Indicators = 0;
				RESTRICT_CandlePatterns = 0;
				RESTRICT_LevelII = 0;
				RESTRICT_Alerts = 0;
				RESTRICT_Portfolios = 0;
				RESTRICT_TradingAccounts = 0;
				RESTRICT_SymbolsInPorts = 0;
				RESTRICT_DaysOnCharts = 0;
				RESTRICT_OptRisk = 0;
				RESTRICT_OptRiskSymbols = null;
				RESTRICT_DOM = 0;
				RESTRICT_DOMSymbols = null;
				RESTRICT_Sites = null;
				AUTHIND_IDs = null;
				
				_accountLoginFlagsRaw = value;
				LoginFlags flags = LoginFlags.None;
				if (!string.IsNullOrWhiteSpace(value))
				{
					string[] ary = value.Split( ' ' );
					foreach (string v in ary)
					{
						string name = v.SubstringAfter(":");
						string num = v.SubstringBefore(":");

						// special handling of symbols
						string blob = null;
						if ((name ?? "").Contains(':'))
						{
							blob = name.SubstringAfter(":");
							name = name.SubstringBefore(":");
						}

						int intVal = (name != null ? name.TryParse() : 0);
						object obj = EnumUtil.GetStringEnum(typeof(LoginFlags), num);
						if (obj != null)
						{
							flags |= (LoginFlags)obj;
							switch((LoginFlags)obj)
							{
								case LoginFlags.RM_CHARTS:
									RESTRICT_Charts = intVal;
									break;
								case LoginFlags.RM_INDICATORS:
									RESTRICT_Indicators = intVal;
									break;
								case LoginFlags.CANDLEPATTERNS:
									RESTRICT_CandlePatterns = intVal;
									break;
								case LoginFlags.RM_LEVELII:
									RESTRICT_LevelII = intVal;
									break;
								case LoginFlags.RM_ALERTS:
									RESTRICT_Alerts = intVal;
									break;
								case LoginFlags.RM_PORTFOLIO:
									RESTRICT_Portfolios = intVal;
									break;
								case LoginFlags.RM_TRADINGACCT:
									RESTRICT_TradingAccounts = intVal;
									break;
								case LoginFlags.RM_SYMBY_IN_PORT:
									RESTRICT_SymbolsInPorts = intVal;
									break;
								case LoginFlags.RM_DAYSON_CHART:
									RESTRICT_DaysOnCharts = intVal;
									break;
								case LoginFlags.RM_OPTIONRISK:
									RESTRICT_OptRisk = intVal;
									RESTRICT_OptRiskSymbols = blob;
									break;
								case LoginFlags.RM_DOM:
									RESTRICT_DOM = intVal;
									RESTRICT_DOMSymbols = blob;
									break;
								case LoginFlags.RM_SITES:
									RESTRICT_Sites = name;
									// The site restriction bit is kept only when the site list is
									// blank or includes |DEFAULT|; otherwise the bit is removed,
									// but RESTRICT_Sites still holds the list.
									if (!string.IsNullOrWhiteSpace(name) && !name.Contains("|DEFAULT|"))
										flags &= ~LoginFlags.RM_SITES;	// if default site not included exclude RM flag
									break;
								case LoginFlags.AUTHIND:
									AUTHIND_IDs = name;
									// A single ID gets pipe delimiters, so 12 becomes |12|, the
									// same form as a pipe-separated list.
									if (!string.IsNullOrWhiteSpace(AUTHIND_IDs) && !AUTHIND_IDs.Contains("|"))
										AUTHIND_IDs = $"|{AUTHIND_IDs}|";

									break;
								case LoginFlags.RESTWS_PUB:
									// optional set appended with ":" (provides websocket API port suffix)
									if (string.IsNullOrWhiteSpace(name))
										_accountLoginAPISuffix = null;
									else
										_accountLoginAPISuffix = name;

									break;
							}
						}
					}
				}

				// if multi-datafeed restrict (new version of API, add RESTWS with back end implementation)
				if ((flags & (LoginFlags.RM_SITES | LoginFlags.AUTHIND)) != 0)
				{
					// Either bit grants all three REST and websocket permissions plus SITE and
					// COLOR_CHANGE and clears RM_SITES; RM_SITES reaches this test only if the
					// site branch kept it, that is with a blank list or one containing |DEFAULT|.
					flags |= (LoginFlags.RESTWS_MAIN | LoginFlags.RESTWS_PUB | LoginFlags.RESTWS);	// add api permissions

					flags &= ~LoginFlags.RM_SITES;   // remove restrict site, user set in sites
					flags |= (LoginFlags.SITE | LoginFlags.COLOR_CHANGE);
				}
				
				_accountLoginFlags = flags;

				// Must follow the assignment to _accountLoginFlags because APIPermittedTYPE reads
				// the new RESTWS_MAIN bit.
				ScriptPrompt.APIPermittedTYPE = APIPermittedTYPE;
			}
		}//SetFlags

		/// <summary>
		/// Adds bits only in the development environment, without the lock and without touching the
		/// raw flag string, so the next SetFlags discards them.
		/// </summary>
		internal void AddFlags(LoginFlags value)
		{
			if (!MTSettings.IsDevEnvironment)
				return;

			_accountLoginFlags |= value;
		}

		/// <summary>
		/// Like AEKCrypt, the raw flag string is encrypted with the password as key, but only while
		/// a key is also present. The setter decrypts the value and calls SetFlags, whose lock the
		/// same thread already holds and re-enters. If decryption throws, the current flags stay.
		/// </summary>
		public string FlagsCrypt {
			get
			{
				string retValue = null;
				lock (accountLock)
				{
					if ((CryptoObj != null) && !string.IsNullOrEmpty(_accountEncryptionKey) && !string.IsNullOrEmpty(_password))
					{
						try {
							ICrypto crypObj = CryptoObj.Clone() as ICrypto;
							crypObj.CryptKey = _password;
							retValue = crypObj.EncryptStr2Str(_accountLoginFlagsRaw);
						} catch (Exception) {}
					}
				}
				return retValue;
			}
			set
			{
				lock (accountLock)
				{
					if ((CryptoObj != null) && !string.IsNullOrEmpty(_password))
					{
						try {
							ICrypto crypObj = CryptoObj.Clone() as ICrypto;
							crypObj.CryptKey = _password;
							string flags = crypObj.DecryptStr2Str(value);
							SetFlags(flags);
						} catch (Exception) {}
					}
				}
			}
		}

		/// <summary>
		/// Limits set only by SetFlags from the server's flag values; 0 or null means none was
		/// sent.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_Charts { get; 							private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_Indicators { get; 						private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_LevelII { get; 							private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_Alerts { get; 							private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_Portfolios { get; 						private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_TradingAccounts { get; 					private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_SymbolsInPorts { get; 					private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_DaysOnCharts { get; 					private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_OptRisk { get; 							private set; }
		[XmlIgnore, JsonIgnore]
		public string RESTRICT_OptRiskSymbols { get; 				private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_CandlePatterns { get; 					private set; }
		[XmlIgnore, JsonIgnore]
		public int RESTRICT_DOM { get; 								private set; }
		[XmlIgnore, JsonIgnore]
		public string RESTRICT_DOMSymbols { get; 					private set; }
		public string RESTRICT_Sites { get; 						private set; }
		public string AUTHIND_IDs { get; 							private set; }

		public bool SaveClear {
			get { return _saveClear; }
			set { _saveClear = value; }
		}
		#endregion ACCESSORS

		#region INSTANCE CONFIG I/O*********************************
		/// <summary>
		/// Writes the account to the roaming user settings. Nothing is saved without a username or
		/// an AEKCrypt value, that is without a key, a password and working encryption. The cached
		/// key, its date, the flags and the old e-mails are written only after an online login, so
		/// a cache-based login leaves them and their 14-day age unchanged. The password is kept
		/// only when RememberPassword is set.
		/// </summary>
		public void Save()
		{
			lock (accountLock)
			{
				// don't save if failed authentication 
				if (string.IsNullOrWhiteSpace(_username) || string.IsNullOrWhiteSpace(AEKCrypt))
				{
					return;
				}

				UserSysSettings userSettings = SystemSettings;
				if (userSettings != null)
				{
					userSettings.TRADE_LimitToCloseExpireTime = MTSettings.TRADE_LimitToCloseExpireTime;

					userSettings.Users[_username].Username = _username;
					if (!AEKCached)
					{
						if (OldEmails != null && OldEmails.Count > 0)
							userSettings.Users[_username].OldEmails = string.Join(";", OldEmails);
						else
							userSettings.Users[_username].OldEmails = null;

						userSettings.Users[_username].AEKCrypt = AEKCrypt;
						userSettings.Users[_username].AEKDate = DateTime.UtcNow.Ticks;
						userSettings.Users[_username].FlagsCrypt = FlagsCrypt;
					}

					userSettings.SavedUsername = _username;
					userSettings.SavedPassword = _rememberPassword ? _password : null;
					userSettings.Save();
				}
			}
		}
		#endregion INSTANCE CONFIG I/O

		#region UI Helpers
		/// <summary>
		/// Loads the last saved username and password into the account. RememberPassword becomes
		/// true when no user was saved or when a password was saved with it, and false for a saved
		/// user without a password.
		/// </summary>
		public bool LoadLastUser()
		{
			bool retValue = false;
			lock (accountLock)
			{

				UserSysSettings userSettings = SystemSettings;
				if (userSettings != null)
				{
					Username = userSettings.SavedUsername;
					Password = userSettings.SavedPassword;
					RememberPassword = string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(_password);
				}
			}

			return retValue;
		}
		#endregion UI Helpers

		#region Offline Cryptography Support

		/// <summary>
		/// Removes the cached key and flags for that user and saves; a blank name does nothing, and
		/// an error while clearing is shown but the save still runs.
		/// </summary>
		public void ClearUserCacheData(string _userName)
		{
			if (string.IsNullOrWhiteSpace(_userName)) return;
			UserSysSettings userSettings = SystemSettings;
			if (userSettings != null)
			{
				try {
					userSettings.Users[_userName].AEKCrypt = null;
					userSettings.Users[_userName].FlagsCrypt = null;
				} catch (Exception ex) {
					MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
					MTError.AddError(mte);
				}
				userSettings.Save();
			}
		}

		/// <summary>
		/// Decrypts the cached key for the stored Username, using the stored password as the key.
		/// It returns null without credentials, when AEKDate is more than 14 days old, when nothing
		/// is cached, or on an error, which is shown to the user.
		/// </summary>
		private string GetCachedAEK()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password))
				{
					return null;
				}

				if (SystemSettings != null)
				{
					long CryptDate = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-14).Ticks > CryptDate) return null;

					ICrypto crypObj = CryptoObj.Clone() as ICrypto;
					crypObj.CryptKey = _password;
					string decrypt = SystemSettings.Users[Username].AEKCrypt;
					if (string.IsNullOrWhiteSpace(decrypt))
						return null;

					return crypObj.DecryptStr2Str(decrypt);
				}
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
			}

			return null;
		}

		/// <summary>
		/// Returns DateTime.MinValue when the settings are missing or cannot be read.
		/// </summary>
		public DateTime TRADE_GetLimitToCloseExpireTime()
		{
			try
			{
				if (SystemSettings != null)
				{
					return SystemSettings.TRADE_LimitToCloseExpireTime;
				}
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(mte);
			}

			return DateTime.MinValue;
		}

		/// <summary>
		/// Same checks and key as GetCachedAEK, applied to the cached flag string; errors are only
		/// logged.
		/// </summary>
		private string GetCachedLoginFlags()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password))
				{
					return null;
				}
				if (SystemSettings != null)
				{
					long CryptDate = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-14).Ticks > CryptDate) return null;

					ICrypto crypObj = CryptoObj.Clone() as ICrypto;
					crypObj.CryptKey = _password;
					string decrypt = SystemSettings.Users[Username].FlagsCrypt;
					if (!string.IsNullOrWhiteSpace(decrypt))
					{
						return crypObj.DecryptStr2Str(decrypt);
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(mte);
			}
			return null;
		}

		/// <summary>
		/// Uses the same 14-day age check, but the old e-mails are stored as plain text and split
		/// on ';'.
		/// </summary>
		private List<string> GetCachedOldEmails()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password))
				{
					return null;
				}

				if (SystemSettings != null)
				{
					long CryptDate = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-14).Ticks > CryptDate) return null;

					string oldEmails = SystemSettings.Users[Username].OldEmails;
					if (!string.IsNullOrWhiteSpace(oldEmails))
						return oldEmails.Split(';').ToList<string>();
				}
			}
			catch (Exception ex)
			{
				MTErrorObj mte = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(mte);
			}

			return null;
		}
		#endregion Offline Cryptography Support

		#region Private
		/// <summary>
		/// Loaded once under the lock and reused by every later read; the negation of SaveClear is
		/// passed to GetSection.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public UserSysSettings SystemSettings
		{
			get
			{
				lock (accountLock)
				{
					if (_systemSettings == null)
					{
						var configContainer = new SysConfig(ConfigurationUserLevel.PerUserRoamingAndLocal);
						_systemSettings = configContainer.GetSection<UserSysSettings>("UserSystemSettings", !SaveClear);
					}
					return _systemSettings;
				}
			}
		}

		private volatile string _username;
		private string _password;
		private string _accountEncryptionKey;
		private LoginFlags _accountLoginFlags;
		private string _accountLoginAPISuffix;

		/// <summary>
		/// Defaults to true, so the password is remembered unless the login dialog or LoadLastUser
		/// turns it off.
		/// </summary>
		volatile bool	_rememberPassword = true;
		[XmlIgnore, JsonIgnore]
		bool AEKCached = false;
		private int CacheAuthFailureCount = 0;
		public List<string> OldEmails = null;

		private string
			_accountLoginFlagsRaw = null;
		private UserSysSettings		_systemSettings = null;
		private bool				_saveClear = false;
		/// <summary>
		/// Guards the password, key, flags and settings; a C# lock is re-entrant, which the
		/// FlagsCrypt setter relies on when it calls SetFlags.
		/// </summary>
		private readonly object accountLock = new object();
		#endregion Private
	}
	#endregion AppAccountSettingsClass Class **********************************
}
