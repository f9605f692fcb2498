using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The per-Windows-user configuration container of the program (outside any account's files):
	/// one file for each section, under the user's local (PerUserRoamingAndLocal), roaming
	/// (PerUserRoaming) or the machine's (None) application data folder.
	/// </summary>
	public class SysConfig
	{
		private readonly string folder;

		public SysConfig(ConfigurationUserLevel userLevel)
		{
			Environment.SpecialFolder sf;
			switch (userLevel)
			{
				case ConfigurationUserLevel.PerUserRoaming:
					sf = Environment.SpecialFolder.ApplicationData;
					break;
				case ConfigurationUserLevel.PerUserRoamingAndLocal:
					sf = Environment.SpecialFolder.LocalApplicationData;
					break;
				default:
					sf = Environment.SpecialFolder.CommonApplicationData;
					break;
			}
			folder = Path.Combine(Environment.GetFolderPath(sf), "ChartPattern Trader");
		}

		/// <summary>
		/// Reads a section (a new one when its file is missing or unreadable). With encrypted set,
		/// the section is kept protected for the current Windows user (DPAPI).
		/// </summary>
		public T GetSection<T>(string sectionName, bool encrypted) where T : SysConfigSection, new()
		{
			string fileName = Path.Combine(folder, sectionName + ".config");
			T section = null;
			try
			{
				if (File.Exists(fileName))
				{
					byte[] data = File.ReadAllBytes(fileName);
					if (encrypted)
						data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
					using (var ms = new MemoryStream(data))
						section = new XmlSerializer(typeof(T)).Deserialize(ms) as T;
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SysConfig.GetSection: " + fileName);
				section = null;
			}
			if (section == null) section = new T();
			section.FileName = fileName;
			section.Encrypted = encrypted;
			return section;
		}
	}

	public abstract class SysConfigSection
	{
		[XmlIgnore] public string FileName;
		[XmlIgnore] public bool Encrypted;
		private readonly object saveLock = new object();

		public void Save()
		{
			lock (saveLock)
			{
				using (var ms = new MemoryStream())
				{
					new XmlSerializer(GetType()).Serialize(ms, this);
					byte[] data = ms.ToArray();
					if (Encrypted)
						data = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
					Directory.CreateDirectory(Path.GetDirectoryName(FileName));
					string temp = FileName + ".tmp";
					File.WriteAllBytes(temp, data);
					if (File.Exists(FileName)) File.Delete(FileName);
					File.Move(temp, FileName);
				}
			}
		}
	}

	/// <summary>
	/// What the program keeps for each account that signed in on this machine (the account key
	/// and flags encrypted with the user's password, for the offline start) and the last user.
	/// </summary>
	public class UserSysSettings : SysConfigSection
	{
		public string SavedUsername = null;
		public string SavedPassword = null;
		public DateTime TRADE_LimitToCloseExpireTime = DateTime.MinValue;
		public List<UserSysRec> UserList = new List<UserSysRec>();

		[XmlIgnore]
		public UserSysList Users => new UserSysList(this);
	}

	public class UserSysRec
	{
		public string Username = null;
		public string OldEmails = null;
		public string AEKCrypt = null;
		public long AEKDate = 0;
		public string FlagsCrypt = null;
	}

	/// <summary>
	/// The records by user name; a name not seen before gets a new record.
	/// </summary>
	public struct UserSysList
	{
		private readonly UserSysSettings owner;
		public UserSysList(UserSysSettings owner) { this.owner = owner; }

		public UserSysRec this[string username]
		{
			get
			{
				lock (owner.UserList)
				{
					UserSysRec rec = owner.UserList.Find(X => string.Equals(X.Username, username, StringComparison.InvariantCultureIgnoreCase));
					if (rec == null)
					{
						rec = new UserSysRec() { Username = username };
						owner.UserList.Add(rec);
					}
					return rec;
				}
			}
		}
	}
}
