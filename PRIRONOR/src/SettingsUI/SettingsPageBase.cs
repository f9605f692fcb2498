using System;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// Base of the settings pages: a borderless form the settings window hosts, that tells the
	/// window when its dirty state changes (StatusChange) and why an Apply was refused
	/// (LastError).
	/// </summary>
	public class SettingsPageBase : Form, ISettingsPage
	{
		private bool _isDirty = false;

		public SettingsPageBase()
		{
			AutoScroll = true;
		}

		public virtual bool IsDirty => _isDirty;

		/// <summary>
		/// Why the last Apply was refused (null when it succeeded).
		/// </summary>
		public string LastError { get; protected set; }

		public virtual bool Apply()
		{
			LastError = null;
			SetDirty(false);
			return true;
		}

		/// <summary>
		/// The value the page was opened with (an account, a source, ...) is selected.
		/// </summary>
		public virtual void SelectValue(object value) { }

		protected void SetDirty(bool value)
		{
			_isDirty = value;
			StatusChange?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler StatusChange;

		/// <summary>The page's title.</summary>
		string ISettingsPage.Name => Text;
	}
}
