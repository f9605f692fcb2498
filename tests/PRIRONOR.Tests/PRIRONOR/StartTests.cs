using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRONOR.Config;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Start
{
	/// <summary>
	/// The vendor-services stand-in, run once in the test process on a free 127.0.0.1 port with its
	/// data in a temp folder, and the program's user folders pointed at a temp folder (Mono reads
	/// them from XDG_DATA_HOME / XDG_CONFIG_HOME).
	/// </summary>
	public static class Vendor
	{
		public static readonly string Root = Path.Combine(Path.GetTempPath(), "prironor-start-" + Guid.NewGuid().ToString("N"));
		public static readonly string DataDir = Path.Combine(Root, "vendor");
		public static readonly string Url;

		static Vendor()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Url = $"http://127.0.0.1:{port}";
			Port = port;
		}

		static readonly int Port;
		static System.Diagnostics.Process proc;

		/// <summary>
		/// Starts the stand-in (its own process, stopped by Restore) unless it runs.
		/// </summary>
		static void Run()
		{
			if (proc != null && !proc.HasExited) return;
			proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "VendorServices.exe")}\" --port {Port} --data \"{DataDir}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			proc.OutputDataReceived += (o, e) => { };
			proc.ErrorDataReceived += (o, e) => { };
			proc.BeginOutputReadLine();
			proc.BeginErrorReadLine();
			for (int i = 0; i < 300; i++)
			{
				try { using (var wc = new WebClient()) wc.DownloadString(Url + "/admin/ping"); } catch (WebException ex) when (ex.Response != null) { break; } catch (WebException) { Thread.Sleep(100); }
			}
		}

		public static string Get(string path)
		{
			Run();
			using (var wc = new WebClient()) return wc.DownloadString(Url + path);
		}

		/// <summary>
		/// Adds a user through the stand-in's admin call; gives the account key it made.
		/// </summary>
		public static string AddUser(string uid, string pwd)
		{
			return (string)Newtonsoft.Json.Linq.JObject.Parse(Get($"/admin/user?uid={uid}&pwd={pwd}"))["AccountKey"];
		}

		/// <summary>
		/// Points the program at the stand-in and at a fresh user folder, and wires the account's
		/// crypto object as the start does.
		/// </summary>
		public static string UseUserFolder(string name)
		{
			string dir = Path.Combine(Root, name);
			SharedUIThread.HoldNotifier();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "local"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "roaming"));
			Directory.CreateDirectory(MTSettings.AppDataPath);
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			Directory.CreateDirectory(MTSettings.SessionTempPath);
			MTSettings.VendorServicesURL = Url;
			MTSettings.AccountCryptObj = new CryptoAES();
			Serializer.CryptoObj = MTSettings.AccountCryptObj;
			MTConfigRecBase.CryptoObj = MTSettings.AccountCryptObj;
			if (PRIRONOR.Trading.MTTradeManager.Current == null) PRIRONOR.Trading.MTTradeManager.Current = new PRIRONOR.Trading.MTTradeManager();
			return dir;
		}

		/// <summary>
		/// A fresh user folder and a new stand-in user signed in as the start signs in.
		/// </summary>
		public static AppAccountSettingsClass SignIn(string folder)
		{
			MTSettings.ClearUserConfig();
			UseUserFolder(folder);
			string uid = folder + "@mail.example";
			AddUser(uid, "pw-" + folder);
			var acct = MTSettings.AppAccount;
			acct.Username = "PRIRONOR:" + uid;
			acct.Password = "pw-" + folder;
			Assert.True(acct.Authenticate());
			return acct;
		}

		/// <summary>
		/// Signs out and puts the folders and the crypto objects back as they were before the start.
		/// </summary>
		public static void Restore()
		{
			MTSettings.ClearUserConfig();
			MTSettings.AppAccount.Username = null;
			MTSettings.AppAccount.Password = null;
			MTSettings.AppAccount.AEK = null;
			MTSettings.AccountCryptObj = null;
			Serializer.CryptoObj = null;
			MTConfigRecBase.CryptoObj = null;
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
			MTSettings.VendorServicesURL = null;
			if (proc != null) { try { proc.Kill(); proc.WaitForExit(5000); } catch (InvalidOperationException) { } proc = null; }
		}
	}

	[Collection("WinForms")]
	public class StartTests : IDisposable
	{
		public void Dispose() => Vendor.Restore();

		[Fact]
		public void SignIn_RightPasswordKeepsTheAccountKey_WrongOneIsRefused()
		{
			Vendor.UseUserFolder("signin");
			string key = Vendor.AddUser("ann@mail.example", "secret1");
			var acct = MTSettings.AppAccount;

			acct.Username = "PRIRONOR:ann@mail.example";
			acct.Password = "wrong";
			Assert.False(acct.Authenticate());
			Assert.Equal("Invalid username or password", acct.LastLoginErrorMessage);

			acct.Password = "secret1";
			Assert.True(acct.Authenticate(), acct.LastLoginErrorMessage);
			Assert.Equal(key, acct.AEK);
			Assert.Equal(2, acct.RESTRICT_Charts);	// the free plan
			acct.Save();

			// The next start on this machine finds the saved user and its account key in the cache.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetDirectoryName(Path.GetDirectoryName(acct.SystemSettings.FileName)));
			var cache = new SysConfig(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).GetSection<UserSysSettings>("UserSystemSettings", true);
			Assert.Equal("PRIRONOR:ann@mail.example", cache.SavedUsername);
			var crypt = (ICrypto)MTSettings.AccountCryptObj.Clone();
			crypt.CryptKey = "secret1";
			Assert.Equal(key, crypt.DecryptStr2Str(cache.Users["PRIRONOR:ann@mail.example"].AEKCrypt));
		}

		[Fact]
		public void FirstRunLayout_SavedAtExit_IsReadAtTheNextStart()
		{
			Vendor.SignIn("layout");
			// A first run has no layout saved: ApplyLayout then builds the initial one.
			Assert.Null(MTSettings.CurrentLayout);
			var initial = Program.CurrentApp.Layout_BuildInitial(new MTConfigList<MTLayoutBase>());
			Assert.Single(initial.OfType<MTLayoutLogo>());
			Assert.True(initial.Count > 1);
			// The dashboard's All News tile opens the news window with the stored windows' default
			// for its type (none saved yet: a plain record); the window keeps its own kind, which its GetParams reads.
			var tile = MTSettings.StoredWindows[MTContentWindow.GenerateDefaultStoredID(typeof(NewsWindow))].DeepClone();
			tile.Symbol = new MTSymbol("*ALL*");
			if (PRIRONOR.RegWin.MTManagedWindow.RegWinManager == null) new PRIRONOR.RegWin.RegWinManager();	// as App's start
			using (var news = new NewsWindow(tile)) { news.LayoutParams = tile; initial.Add((MTLayoutBase)typeof(MTContentWindow).GetField("_layoutParams", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(news)); }
			Assert.IsType<MTLayoutNews>(initial.Last());

			MTSettings.CurrentLayout = initial;
			MTSettings.Save(true);
			MTSettings.ClearUserConfig();

			string Sig(MTLayoutBase X) => $"{X.ClassType}|{X.InstanceID}|{X.StrSymbol}|{X.WinPlacement.normalPosition.Left},{X.WinPlacement.normalPosition.Top},{X.WinPlacement.normalPosition.Right}";
			Assert.Equal(initial.Select(Sig), MTSettings.CurrentLayout.Select(Sig));
		}

		/// <summary>the user of folder signed in and saved with the password remembered, as the program's start signs in; the
		/// folder for the program's pipe</summary>
		static string SaveSignedIn(string folder)
		{
			var acct = Vendor.SignIn(folder);
			acct.RememberPassword = true;
			acct.Save();	// the program's start signs in as this saved user
			string saved = Path.Combine(MTSettings.UserLocalDataPath, "UserSystemSettings.config");
			if (acct.SystemSettings.FileName != saved) File.Copy(acct.SystemSettings.FileName, saved, true);
			// the saved password is protected by this process's user key (DPAPI), which Mono keeps
			// where the user's application data was at its first use: the program is given a copy
			string keys = (string)typeof(object).Assembly.GetType("Mono.Security.Cryptography.KeyPairPersistence").GetProperty("UserPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			string ownKeys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
			Directory.CreateDirectory(ownKeys);
			if (keys != ownKeys) foreach (var f in Directory.GetFiles(keys)) File.Copy(f, Path.Combine(ownKeys, Path.GetFileName(f)), true);
			// the pipe of the running program lies here, in a short folder: Mono refuses a pipe
			// (a Unix socket) whose path passes 107 characters, and the program then shuts down
			string tmp = Path.Combine(Path.GetTempPath(), "pipe" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(tmp);
			return tmp;
		}

		/// <summary>the program started with args, its pipe in tmp, its output kept in output</summary>
		static System.Diagnostics.Process Launch(string tmp, string args, System.Text.StringBuilder output)
		{
			var info = new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "PRIRONOR.exe")}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			info.EnvironmentVariables["TMPDIR"] = tmp;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			var p = System.Diagnostics.Process.Start(info);
			p.OutputDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
			p.ErrorDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		[Fact]
		public void SecondLaunch_HandsItsLayoutFileToTheRunningOne_ShutdownNeedsTheRightPassword()
		{
			string tmp = SaveSignedIn("handover");
			string dir = Path.GetDirectoryName(Path.GetDirectoryName(MTSettings.AppDataPath));
			// a layout file of the logo and the raw data window of the first-run layout
			var handed = new MTConfigList<MTLayoutBase>();
			handed.AddRange(Program.CurrentApp.Layout_BuildInitial(new MTConfigList<MTLayoutBase>()).Where(X => X is MTLayoutLogo || X.ClassType == "PRIRONOR.RawDataWindow"));
			MTSettings.CurrentLayout = handed;
			string file = Path.Combine(dir, "handed.layout");
			MTSettings.SaveLayout(file);
			MTSettings.ClearUserConfig();

			var output = new System.Text.StringBuilder();
			void Second(string args) { using (var p = Launch(tmp, args, output)) Assert.True(p.WaitForExit(60000), "the second launch ends"); }

			var first = Launch(tmp, $"/VENDORURL={Vendor.Url} /NOLAYOUT", output);
			try
			{
				// the start is over once the time sync that follows it is logged
				bool started = false;
				for (int i = 0; i < 1800 && !started && !first.HasExited; i++, Thread.Sleep(100)) started = File.Exists(MTSettings.LogFileName) && File.ReadAllText(MTSettings.LogFileName).Contains("CheckSyncTime(");
				// a start that hangs shows where: Mono writes the stacks of its threads on SIGQUIT
				if (!started && !first.HasExited) { System.Diagnostics.Process.Start("kill", $"-QUIT {first.Id}").WaitForExit(); Thread.Sleep(3000); }
				lock (output) Assert.True(started, "the program starts\n" + output);

				Second($"\"{file}\"");
				Second("/SHUTDOWN PW=wrong");
				Assert.False(first.WaitForExit(8000), "a wrong password is refused");
				Second("/SHUTDOWN PW=pw-handover");
				Assert.True(first.WaitForExit(90000), "the right password ends the running program");
			}
			finally
			{
				if (!first.HasExited) first.Kill();
			}
			// the layout it saved at its exit holds the window of the file it was handed
			Assert.Contains(MTSettings.CurrentLayout, X => X.ClassType == "PRIRONOR.RawDataWindow");
		}

		// "Show tips at startup" is ticked for a new user: the end of the start sets the tip of the day going, once
		[Fact]
		public void Start_WithTipsAtStartup_SetsTheTipOfTheDayGoingOnce()
		{
			string tmp = SaveSignedIn("tips");
			Assert.True(MTSettings.ShowTipsOnStartup);
			using (var p = Launch(tmp, $"/VENDORURL={Vendor.Url} /NOLAYOUT", new System.Text.StringBuilder()))
			{
				string log = "";
				// the start is over once the time sync that follows it is logged
				for (int i = 0; i < 1800 && !log.Contains("CheckSyncTime(") && !p.HasExited; i++, Thread.Sleep(100)) log = File.Exists(MTSettings.LogFileName) ? File.ReadAllText(MTSettings.LogFileName) : "";
				if (!p.HasExited) p.Kill();
				Assert.Contains("CheckSyncTime(", log);
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "ShowStartupTipOfTheDay: Initiating"));
			}
		}
	}
}
