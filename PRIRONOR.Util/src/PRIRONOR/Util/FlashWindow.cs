using System.Runtime.InteropServices;
using System;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/ms997507.aspx?f=255&MSPPError=-2147217396
    /// http://www.pinvoke.net/default.aspx/user32.flashwindowex
    /// </summary>
    public static class FlashWindow
    {
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary> Flash both the window caption and taskbar button until the window comes to the foreground.
        /// This is equivalent to setting the FLASHW_CAPTION | FLASHW_TRAY | FLASHW_TIMERNOFG flags. 
        /// </summary>
        public static bool Flash(Form form)
        {
            if (Win2000OrLater)
            {
                // Flashes caption and taskbar continuously until the window comes to the
                // foreground.
                FLASHWINFO fInfo = Create_FLASHWINFO(form.Handle, FLASHW_ALL | FLASHW_TIMERNOFG, uint.MaxValue, 0);

                return WinAPI.FlashWindowEx(ref fInfo);
            }
            return false;
        }
        private static FLASHWINFO Create_FLASHWINFO(IntPtr handle, UInt32 flags, UInt32 count, UInt32 timeout)
        {
            FLASHWINFO fInfo = new FLASHWINFO();
            // The API requires cbSize to equal the struct size, or it rejects the call.
            fInfo.cbSize = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.SizeOf(fInfo));
            fInfo.hwnd = handle;
            fInfo.dwFlags = flags;
            fInfo.uCount = count;
            fInfo.dwTimeout = timeout;
            return fInfo;
        }

        /// <summary>
        /// Flash the spacified Window (Form) for the specified number of times
        /// </summary>
        /// <param name="form">The Form (Window) to Flash.</param>
        /// <param name="count">The number of times to Flash.</param>
        public static bool Flash(System.Windows.Forms.Form form, uint count)
        {
            if (Win2000OrLater)
            {
                // uCount is how many times to flash; a timeout of 0 uses the system cursor blink
                // rate.
                FLASHWINFO fi = Create_FLASHWINFO(form.Handle, FLASHW_ALL, count, 0);

                return WinAPI.FlashWindowEx(ref fi);
            }
            return false;
        }

        /// <summary>
        /// Start Flashing the specified Window (Form)
        /// </summary>
        /// <param name="form">The Form (Window) to Flash.</param>
        public static bool Start(Form form)
        {
            if (Win2000OrLater)
            {
                // uint.MaxValue in practice keeps it flashing until Stop is called.
                FLASHWINFO fi = Create_FLASHWINFO(form.Handle, FLASHW_ALL, uint.MaxValue, 0);

                return WinAPI.FlashWindowEx(ref fi);
            }
            return false;
        }

        /// <summary>
        /// Stop Flashing the specified Window (Form)
        /// </summary>
        /// <param name="form">The Form (Window) to Stop Flashing.</param>
        public static bool Stop(Form form)
        {
            if (Win2000OrLater)
            {
                // FLASHW_STOP ignores the count and restores the window to its normal state.
                FLASHWINFO fi = Create_FLASHWINFO(form.Handle, FLASHW_STOP, uint.MaxValue, 0);

                return WinAPI.FlashWindowEx(ref fi);
            }
            return false;
        }

        /// <summary>
        /// A boolean value indicating whether the application is running on Windows 2000 or later.
        /// </summary>
        private static bool Win2000OrLater
        {
            // Major version 5 corresponds to Windows 2000; every later Windows reports 5 or
            // higher.
            get { return System.Environment.OSVersion.Version.Major >= 5; }
        }
    }


}
