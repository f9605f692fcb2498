// Stand-in for WebView2, which needs a Windows runtime and no registry here serves for Mono.
using System;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>The engine behind a WebView2 control: its history notice, new-window requests and profile.</summary>
	public class CoreWebView2
	{
		internal CoreWebView2(Microsoft.Web.WebView2.WinForms.WebView2 owner)
		{
			Profile = new CoreWebView2Profile(owner);
		}

		public CoreWebView2Profile Profile { get; }

		/// <summary>Raised after each navigation changes the back/forward history.</summary>
		public event EventHandler<object> HistoryChanged;

		/// <summary>Raised when a page asks for a new window; a page shown as text opens none.</summary>
		public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

		internal void OnHistoryChanged()
		{
			HistoryChanged?.Invoke(this, null);
		}
	}

	public enum CoreWebView2PreferredColorScheme
	{
		Auto,
		Light,
		Dark
	}

	/// <summary>The user's preferences: the colour scheme pages are shown in.</summary>
	public class CoreWebView2Profile
	{
		private readonly Microsoft.Web.WebView2.WinForms.WebView2 _owner;
		private CoreWebView2PreferredColorScheme _preferredColorScheme = CoreWebView2PreferredColorScheme.Auto;

		internal CoreWebView2Profile(Microsoft.Web.WebView2.WinForms.WebView2 owner)
		{
			_owner = owner;
		}

		public CoreWebView2PreferredColorScheme PreferredColorScheme
		{
			get { return _preferredColorScheme; }
			set
			{
				_preferredColorScheme = value;
				_owner.ApplyColorScheme(value);
			}
		}
	}

	public class CoreWebView2InitializationCompletedEventArgs : EventArgs
	{
		private readonly Exception _initializationException;

		public CoreWebView2InitializationCompletedEventArgs(Exception ex)
		{
			_initializationException = ex;
		}

		public bool IsSuccess => _initializationException == null;
	}

	public class CoreWebView2NavigationStartingEventArgs : EventArgs
	{
	}

	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
		{
			IsSuccess = isSuccess;
		}

		public bool IsSuccess { get; }
	}

	public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
	{
		public CoreWebView2 NewWindow { get; set; }

		public bool Handled { get; set; }
	}
}
