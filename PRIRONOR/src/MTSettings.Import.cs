using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using C1.C1Zip;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
	/// <summary>
	/// Import of an export file (.CPTExport, see Export): the counterpart of Export.
	/// </summary>
	public static partial class MTSettings
	{
		/// <summary>
		/// The user settings files an export can hold, by their name without the user prefix.
		/// </summary>
		private static List<MTConfigBase> ImportTargets()
		{
			var list = new List<MTConfigBase>();
			foreach (var c in new MTConfigBase[] { RUserConfig, LUserConfig, AppConfig, LayoutConfig, BackfillSymbolLookup, MTPortfolios, KeyboardShortcuts, Hotkeys, Alerts, Alerts?.AlertManager?._alertSessions, UserChartColorSets, UserTimeFrames, UserHolidaySets })
				if (c != null && !string.IsNullOrWhiteSpace(c.ConfigFileName)) list.Add(c);
			return list;
		}

		private static string StripUser(string fileName, string user)
		{
			return fileName.StartsWith(user + "_", StringComparison.InvariantCultureIgnoreCase) ? fileName.Substring(user.Length + 1) : fileName;
		}

		/// <summary>
		/// The file ShowImport was asked to open, for the import window.
		/// </summary>
		internal static string ImportInitialFile => ShowImportFile;

		/// <summary>
		/// The entries of an export file (null when it cannot be read).
		/// </summary>
		public static List<string> ImportFileEntries(string fileName, string password = null)
		{
			try
			{
				using (var zip = new C1ZipFile(fileName, false))
				{
					if (!string.IsNullOrEmpty(password)) zip.Password = password;
					return zip.Entries.Select(X => X.FileName).ToList();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "ImportFileEntries: " + fileName);
				return null;
			}
		}

		/// <summary>
		/// Imports the chosen entries (all when entryNames is null) of an export file: user
		/// settings files replace this user's files (an account-encrypted file only when it was
		/// exported for this account; plain files need the import permission of the plan),
		/// layouts, column layouts, templates and option risk files go to the user's save folder,
		/// paintbars to the paintbar folder (only those of paintbarIDs when given). Unless
		/// noReload is set, the settings held in memory are dropped so the imported ones are read
		/// next (a restart applies them everywhere).
		/// </summary>
		public static bool Import(string fileName, string password, List<string> entryNames, List<string> paintbarIDs, bool noReload,
			CancellationToken cancelToken, ZipProgressEventHandler ProgressHandler = null)
		{
			if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) || string.IsNullOrWhiteSpace(AppAccount?.Username)) return false;
			if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return false;

			string user = FileNameFromUserName(AppAccount.Username);
			bool result = true;
			bool userSettingsImported = false;
			bool plainAllowed = false, plainAsked = false;
			var targets = ImportTargets();

			// Under the save lock: a save under way (the timed one takes seconds) ends before the
			// files are written, and none starts before the settings in memory are dropped.
			lock (saveLock)
			using (var zip = new C1ZipFile(fileName, false))
			{
				if (!string.IsNullOrEmpty(password)) zip.Password = password;
				if (ProgressHandler != null) zip.Progress += ProgressHandler;

				foreach (var entry in zip.Entries.ToList())
				{
					cancelToken.ThrowIfCancellationRequested();
					if (entryNames != null && !entryNames.Contains(entry.FileName)) continue;

					string section = Path.GetDirectoryName(entry.FileName)?.Replace('\\', '/') ?? "";
					string name = Path.GetFileName(entry.FileName);
					try
					{
						switch (section)
						{
							case EXPORT_SEC_UserSettings:
								byte[] data;
								using (var s = entry.OpenReader())
								using (var ms = new MemoryStream()) { s.CopyTo(ms); data = ms.ToArray(); }
								string text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
								bool clear = text.StartsWith("<") || text.StartsWith("{");
								string core = StripUser(name, user);

								if (!clear)
								{
									// An encrypted file opens only with the key of the account it
									// was exported for: that is this account when its name carries
									// this user.
									if (!name.StartsWith(user + "_", StringComparison.InvariantCultureIgnoreCase))
									{
										MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, $"{name} was exported for another account and cannot be imported.");
										result = false;
										break;
									}
									if (core.Equals(Path.GetFileName(SDRAWFileName), StringComparison.InvariantCultureIgnoreCase) || name.Equals(Path.GetFileName(SDRAWFileName), StringComparison.InvariantCultureIgnoreCase))
									{
										lock (SDRAWLock)
										{
											_sDRAW?.Close(false);
											_sDRAW = null;
											File.WriteAllBytes(SDRAWFileName, data);
										}
									}
									else
									{
										var target = targets.FirstOrDefault(X => StripUser(Path.GetFileName(X.ConfigFileName), user).Equals(core, StringComparison.InvariantCultureIgnoreCase));
										string path = target?.ConfigFileName ?? Path.Combine(UserRoamingDataPath, name);
										File.WriteAllBytes(path, data);
									}
									userSettingsImported = true;
								}
								else
								{
									var target = targets.FirstOrDefault(X => StripUser(Path.GetFileName(X.ConfigFileName), user).Equals(core, StringComparison.InvariantCultureIgnoreCase));
									// Plain settings of any account: a plan limit (BulkImport); the
									// app's own config is kept plain by every export.
									if (!plainAsked && !(target is AppConfig))
									{
										plainAsked = true;
										plainAllowed = ACCOUNT_AccessPrompt(null, LoginFlags.BulkImport, null, null, IsManual: true);
									}
									if (!plainAllowed && !(target is AppConfig)) { result = false; break; }

									if (target == null)
									{
										MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"Import: no settings file is named {core}; skipped.");
										break;
									}
									// The plain text is read as the same kind of settings and
									// saved encrypted with this account's key.
									var setClear = typeof(MTConfigBase).GetMethod(nameof(MTConfigBase.SetClear)).MakeGenericMethod(target.GetType());
									var imported = (MTConfigBase)setClear.Invoke(null, new object[] { text, true });
									if (imported == null) { result = false; break; }
									imported.Save(AccountCryptObj, target.ConfigFileName);
									userSettingsImported = true;
								}
								break;

							case EXPORT_SEC_Layouts:
							case EXPORT_SEC_ColLayouts:
							case EXPORT_SEC_ChartTemplates:
							case EXPORT_SEC_OptRiskSettings:
								Directory.CreateDirectory(UserSavePath);
								entry.Extract(Path.Combine(UserSavePath, name));
								break;

							case EXPORT_SEC_Paintbars:
								if (paintbarIDs != null && !paintbarIDs.Contains(Path.GetFileNameWithoutExtension(name))) break;
								Directory.CreateDirectory(PaintbarDefPath);
								entry.Extract(Path.Combine(PaintbarDefPath, name));
								break;
						}
					}
					catch (OperationCanceledException) { throw; }
					catch (Exception ex)
					{
						result = false;
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, "Import: " + entry.FileName);
					}
				}

				// The settings in memory would be written back over the imported files: they are
				// dropped, so the imported ones are read on their next use.
				if (userSettingsImported && !noReload) ClearUserConfig();
			}
			return result;
		}
	}
}
