using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The Win32 WINDOWPLACEMENT: show state and the minimized, maximized and normal positions of a
	/// window, as saved in each window's layout.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
	}

	public enum SHOWCMD
	{
		SW_HIDE = 0,
		SW_SHOWNORMAL = 1,
		SW_SHOWMINIMIZED = 2,
		SW_SHOWMAXIMIZED = 3,
	}
}
