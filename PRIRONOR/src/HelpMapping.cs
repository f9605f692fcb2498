using System;
using System.IO;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The help system's map of windows and controls to help topics, kept as text in a file of
	/// the app data (HelpMapping.xml).
	/// </summary>
	public class HelpMapping
	{
		private readonly string fileName;
		private readonly object fileLock = new object();

		public HelpMapping(string fileName)
		{
			this.fileName = fileName;
		}

		public string LoadValue()
		{
			lock (fileLock)
			{
				return File.Exists(fileName) ? File.ReadAllText(fileName) : null;
			}
		}

		public void SaveValue(string value)
		{
			lock (fileLock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(fileName));
					File.WriteAllText(fileName, value ?? "");
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "HelpMapping.SaveValue: " + fileName);
				}
			}
		}
	}
}
