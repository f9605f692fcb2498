using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A System.Version kept as four ints, so it can sit in the binary file header.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VersionStruct
	{
		public int Major;
		public int Minor;
		public int Build;
		public int Revision;

		public VersionStruct(Version v)
		{
			Major = v?.Major ?? 0;
			Minor = v?.Minor ?? 0;
			Build = v?.Build ?? 0;
			Revision = v?.Revision ?? 0;
		}

		/// <summary>
		/// Unset parts (negative) come back as 0.
		/// </summary>
		public Version ToVersion()
		{
			return new Version(Math.Max(0, Major), Math.Max(0, Minor), Math.Max(0, Build), Math.Max(0, Revision));
		}
	}
}
