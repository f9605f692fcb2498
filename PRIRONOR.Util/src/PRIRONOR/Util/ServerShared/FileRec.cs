using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

using PRIRONOR.Util.Properties;

namespace PRIRONOR.Util.ServerShared
{
	[Flags]
	public enum FileUpdateFlags
	{
		None = 0,
		BetaOnly = 1,
		Execute = 2,
		UpdateOnly = 4, //don't include in first time install package
		MainApp = 8,
		/// <summary>
		/// Flag values are powers of two so they can be combined, for example Execute | Required =
		/// 18.
		/// </summary>
		Required = 16,
		/// <summary>Downloaded only when the file is missing on this machine (CheckUpdates).</summary>
		DownloadOnlyIfMissing = 32,
		/// <summary>Applied from the update temp folder (CheckUpdates).</summary>
		UsesUpdateTempPath = 64,

		// The names CheckUpdates uses for the same flags.
		Beta = BetaOnly,
		MainAppVersion = MainApp,
	}

	[DebuggerDisplay("FileRec: ID={ID} SFileName={SFileName} Ver={Ver} CFileName={CFileName} Flags={Flags}")]
	public class FileRec
	{
		public long ID;
		public string SFileName;
		[XmlElement(Type = typeof(XmlVersion))]
		public Version Ver;
		public string CFilePath;
		[DefaultValue("")]
		public string CFileName;
		[DefaultValue("")]
		public string CFileDesc;
		public string UpdateCmd;
		[DefaultValue("")]
		public string NewFileName;
		/// <summary>
		/// Flags is [XmlIgnore], so the flags reach XML only through this property. Values are cast
		/// through int, so bits above 31 are lost. The default of 0 (None) is left out of the XML.
		/// </summary>
		[DefaultValue(0)]
		public long FlagsXML {
			get {
				// The cast to int, then widened to long, keeps every value in FileUpdateFlags
				// intact because all of them fit in 32 bits.
				return (int)Flags;
			}
			set {
				Flags = (FileUpdateFlags)((int)value);
			}
		}
		[XmlElement(Type = typeof(XmlVersion))]
		public Version MinAppVer = null;
		[XmlElement(Type = typeof(XmlVersion))]
		public Version MaxAppVer = null;

		[XmlIgnore]
		public FileUpdateFlags Flags = FileUpdateFlags.None;

		public string TempFilePath = null;

		[XmlIgnore]
		public long BytesReceived = 0;
		[XmlIgnore]
		public long TotalBytesToReceive = 0;
		[XmlIgnore]
		public int ProgressPercentage = 0;
		[XmlIgnore]
		public string DownloadStatus = null;
		[XmlIgnore]
		public bool DownloadError = false;
	}
}
