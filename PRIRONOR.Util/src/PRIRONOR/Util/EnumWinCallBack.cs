/*
 * Delegate matching the Win32 window-enumeration callback: a window handle, a caller value, and a
 * continue flag.
 */
using System;

namespace PRIRONOR.Util
{
	public delegate bool EnumWinCallBack(IntPtr hwnd, IntPtr lParam);
}
