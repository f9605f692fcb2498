/*
 * Sequential struct for a Win32 window-flash request; cbSize must hold the struct's byte size.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	[StructLayout(LayoutKind.Sequential)]
	public struct FLASHWINFO
	{
		public uint cbSize;
		public IntPtr hwnd;
		public uint dwFlags;
		public uint uCount;
		public uint dwTimeout;
	}
}
