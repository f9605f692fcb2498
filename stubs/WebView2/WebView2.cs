// Stand-in for WebView2, which needs a Windows runtime and no registry here serves for Mono.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	/// <summary>
	/// A plain web pane: shows a page's text (tags stripped) in a read-only text box. Pages given as
	/// text, file:// pages and http(s) pages on this machine are shown; any other address is shown as
	/// the address. Scripts are not run.
	/// </summary>
	public class WebView2 : Control
	{
		private class Entry
		{
			public Uri Source;
			public string Html;
		}

		private readonly TextBox _text;
		private readonly List<Entry> _history = new List<Entry>();
		private int _index = -1;
		private int _navigation;
		private bool _loading;

		public WebView2()
		{
			_text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
			Controls.Add(_text);
		}

		public CoreWebView2 CoreWebView2 { get; private set; }

		public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
		public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

		/// <summary>Starts the engine (once) and raises CoreWebView2InitializationCompleted.</summary>
		public Task EnsureCoreWebView2Async()
		{
			if (CoreWebView2 == null)
			{
				CoreWebView2 = new CoreWebView2(this);
				CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
			}
			return Task.CompletedTask;
		}

		/// <summary>The address shown; setting it navigates there (starting the engine first).</summary>
		public Uri Source
		{
			get { return _index >= 0 ? _history[_index].Source : null; }
			set
			{
				if (CoreWebView2 == null) EnsureCoreWebView2Async();
				Go(new Entry { Source = value });
			}
		}

		/// <summary>Shows an HTML page given as text.</summary>
		public void NavigateToString(string htmlContent)
		{
			Go(new Entry { Source = new Uri("about:blank"), Html = htmlContent ?? "" });
		}

		public bool CanGoBack => _index > 0;

		public bool CanGoForward => _index < _history.Count - 1;

		public void GoBack()
		{
			if (!CanGoBack) return;
			_index--;
			Load(_history[_index]);
		}

		public void GoForward()
		{
			if (!CanGoForward) return;
			_index++;
			Load(_history[_index]);
		}

		public void Reload()
		{
			if (_index >= 0) Load(_history[_index]);
		}

		/// <summary>Drops the page being loaded; its navigation completes without success.</summary>
		public void Stop()
		{
			if (!_loading) return;
			_navigation++;
			Completed(false);
		}

		/// <summary>No script engine runs here: every script answers JSON null.</summary>
		public Task<string> ExecuteScriptAsync(string script)
		{
			return Task.FromResult("null");
		}

		internal void ApplyColorScheme(CoreWebView2PreferredColorScheme scheme)
		{
			_text.BackColor = scheme == CoreWebView2PreferredColorScheme.Dark ? Color.FromArgb(0x12, 0x12, 0x12) : SystemColors.Window;
			_text.ForeColor = scheme == CoreWebView2PreferredColorScheme.Dark ? Color.White : SystemColors.WindowText;
		}

		private void Go(Entry entry)
		{
			if (_index < _history.Count - 1) _history.RemoveRange(_index + 1, _history.Count - _index - 1);
			_history.Add(entry);
			_index = _history.Count - 1;
			Load(entry);
		}

		private void Load(Entry entry)
		{
			int navigation = ++_navigation;
			_loading = true;
			NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs());
			if (entry.Html != null)
			{
				Show(Strip(entry.Html), true, navigation);
				return;
			}
			SynchronizationContext context = SynchronizationContext.Current;
			Task.Run(() => Fetch(entry.Source)).ContinueWith(t =>
			{
				if (context != null) context.Post(_ => Show(t.Result.Item1, t.Result.Item2, navigation), null);
				else Show(t.Result.Item1, t.Result.Item2, navigation);
			});
		}

		private void Show(string text, bool success, int navigation)
		{
			if (navigation != _navigation || IsDisposed) return;
			_text.Text = text;
			Completed(success);
		}

		private void Completed(bool success)
		{
			_loading = false;
			CoreWebView2?.OnHistoryChanged();
			NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(success));
		}

		/// <summary>The page's text and whether it loaded: file:// and http(s) on this machine are read,
		/// about:blank is empty, any other address shows as itself.</summary>
		private static Tuple<string, bool> Fetch(Uri uri)
		{
			try
			{
				if (uri == null || uri.AbsoluteUri == "about:blank") return Tuple.Create("", true);
				if (uri.IsFile) return Tuple.Create(Strip(File.ReadAllText(uri.LocalPath)), true);
				if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && IsThisMachine(uri.Host))
				{
					using (WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
						return Tuple.Create(Strip(client.DownloadString(uri)), true);
				}
				return Tuple.Create(uri.ToString(), false);
			}
			catch (Exception ex)
			{
				return Tuple.Create(uri + "\r\n" + ex.Message, false);
			}
		}

		private static bool IsThisMachine(string host)
		{
			if (host == "localhost" || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)) return true;
			IPAddress address;
			if (!IPAddress.TryParse(host.Trim('[', ']'), out address)) return false;
			return IPAddress.IsLoopback(address) || Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
		}

		/// <summary>The text of an HTML page: scripts, styles, the head, a title and comments dropped, block ends as line
		/// breaks, other tags removed, entities decoded.</summary>
		private static string Strip(string html)
		{
			string text = Regex.Replace(html, @"<(script|style|head|title)\b.*?</\1\s*>|<!--.*?-->", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<br\s*/?>|</(p|div|li|tr|h[1-6]|table|ul|ol|blockquote|pre)\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", "");
			text = WebUtility.HtmlDecode(text);
			text = Regex.Replace(text, @"[ \t\r\f\v]+", " ");
			text = Regex.Replace(text, @" *\n[ \n]*", "\n").Trim();
			return text.Replace("\n", "\r\n");
		}
	}
}
