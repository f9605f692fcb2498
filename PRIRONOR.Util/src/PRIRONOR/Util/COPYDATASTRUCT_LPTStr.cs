using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	[StructLayout(LayoutKind.Sequential)]
	public struct COPYDATASTRUCT_LPTStr
	{
		public IntPtr dwData;            // Any value the sender chooses.  Perhaps its main window handle?
		/// <summary>
		/// This is a byte count, not a character count. LPTStr is Unicode here, so "abc" plus its
		/// terminator takes 8 bytes.
		/// </summary>
		public int cbData;               // The count of bytes in the message.
		[MarshalAs(UnmanagedType.LPTStr)] public string lpData;         // The data to be passed to the receiving application.
	}
}
