using System;
using Microsoft.Web.WebView2.WinForms;

namespace PRIRONOR.Browser
{
	/// <summary>
	/// The reading pane's browser: a WebView2 control that starts its engine once it has a
	/// window, with the address as text (URL) and a way to show a page given as text.
	/// </summary>
	public class MTWebBrowser : WebView2
	{
		private string _pendingHtml = null;

		public MTWebBrowser()
		{
			CoreWebView2InitializationCompleted += MTWebBrowser_CoreWebView2InitializationCompleted;
		}

		/// <summary>
		/// The engine is up and pages can be shown.
		/// </summary>
		public bool IsInitialized => CoreWebView2 != null;

		/// <summary>
		/// The address shown; setting it navigates there.
		/// </summary>
		public string URL
		{
			get { return Source?.ToString(); }
			set
			{
				if (string.IsNullOrWhiteSpace(value)) value = "about:blank";
				Source = new Uri(value);
			}
		}

		/// <summary>
		/// Shows an HTML page given as text; before the engine is up the page waits for it.
		/// </summary>
		public void SetDocumentText(string html)
		{
			if (IsInitialized) NavigateToString(html ?? "");
			else _pendingHtml = html ?? "";
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!IsInitialized) _ = EnsureCoreWebView2Async();
		}

		private void MTWebBrowser_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
		{
			if (e.IsSuccess && _pendingHtml != null)
			{
				NavigateToString(_pendingHtml);
				_pendingHtml = null;
			}
		}
	}
}
