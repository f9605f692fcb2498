using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace PRIRONOR.HelpProvider
{
	/// <summary>
	/// The program's help: maps a window's help context (IHelpContext.HelpCustomContext, else its
	/// type name) to a location in the help file and opens the file there. The mapping is text of
	/// "context=location" lines, read once through LoadHelpMappingString.
	/// </summary>
	public class HelpSystem
	{
		public static HelpSystem Current { get; } = new HelpSystem();

		/// <summary>Builder mode traces each requested context, so it can be added to the mapping.</summary>
		public bool BuilderEnabled { get; set; }
		public string HelpFileDir { get; set; }
		/// <summary>When this folder exists it is used before HelpFileDir.</summary>
		public string DevHelpFileDir { get; set; }
		public string DefaultHelpFileName { get; set; }
		public Func<string> LoadHelpMappingString { get; set; }
		public Action<string> SaveHelpMappingString { get; set; }

		private Dictionary<string, string> _mapping = null;

		public string GetContext(Control sender)
		{
			if (sender == null) return null;
			string ctx = (sender as IHelpContext)?.HelpCustomContext;
			return string.IsNullOrEmpty(ctx) ? sender.GetType().FullName : ctx;
		}

		/// <summary>The help location mapped to the context, or null when none is.</summary>
		public string GetLocation(string context)
		{
			if (context == null) return null;
			if (_mapping == null)
			{
				var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string text = LoadHelpMappingString?.Invoke();
				if (text != null)
				{
					foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
					{
						int eq = line.IndexOf('=');
						if (eq > 0) map[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
				_mapping = map;
			}
			return _mapping.TryGetValue(context, out string loc) ? loc : null;
		}

		public void OnHelpRequested(Control sender, HelpEventArgs hevent)
		{
			if (hevent != null && hevent.Handled) return;
			string ctx = GetContext(sender);
			if (BuilderEnabled)
				Trace.WriteLine($"HelpSystem: help context \"{ctx}\" maps to \"{GetLocation(ctx)}\"", "~INF~");
			ProcessRequestClient(sender?.FindForm(), GetLocation(ctx));
			if (hevent != null) hevent.Handled = true;
		}

		/// <summary>Opens the help file at helpLocation, or at its start when that is null.</summary>
		public void ProcessRequestClient(Form owner, string helpLocation = null)
		{
			string dir = !string.IsNullOrEmpty(DevHelpFileDir) && Directory.Exists(DevHelpFileDir) ? DevHelpFileDir : HelpFileDir;
			if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(DefaultHelpFileName)) return;
			string file = Path.Combine(dir, DefaultHelpFileName);
			if (string.IsNullOrEmpty(helpLocation)) Help.ShowHelp(owner, file);
			else Help.ShowHelp(owner, file, HelpNavigator.Topic, helpLocation);
		}
	}
}
