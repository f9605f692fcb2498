/*
 * COM interop declaration for the Windows shell virtual desktop manager, bound by the Guid
 * attribute. PreserveSig makes each method return its HRESULT as an int instead of throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace PRIRONOR.Util{

	/// <summary>
	/// Provides some properties related to virtual desktops
	/// https://www.pinvoke.net/default.aspx/Interfaces/IVirtualDesktopManager.html
	/// </summary>
	[ComImport]
	[Guid("a5cd92ff-29be-454c-8d04-d82879fb3f1b")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[SuppressUnmanagedCodeSecurity]
	public interface IVirtualDesktopManager
	{
		/// <summary>
		/// Method order must match the native interface's vtable; OnCurrentDesktop is nonzero when
		/// the window is on the current desktop.
		/// </summary>
		[PreserveSig]
		int IsWindowOnCurrentVirtualDesktop([In] IntPtr TopLevelWindow, out int OnCurrentDesktop);
		[PreserveSig]
		int GetWindowDesktopId([In] IntPtr TopLevelWindow, out Guid CurrentDesktop);
		[PreserveSig]
		int MoveWindowToDesktop([In] IntPtr TopLevelWindow, [In, MarshalAs(UnmanagedType.LPStruct)] Guid CurrentDesktop);
	}
}
