using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Calls into the Windows API, with the constants, structures and small helpers that go with
    /// them.
    /// </summary>
    public static partial class WinAPI
    {
        public const string TraceMsgType = MTLogging.CAT_Info;
        public const string TraceWrnType = MTLogging.CAT_Warning;
        public const string TraceErrType = MTLogging.CAT_Error;
        /// <summary>
        /// The logging level from which the window manager traces its steps.
        /// </summary>
        public const int TraceMsgLevel = 100;

        /// <summary>
        /// With this on, code that touches a window from another thread turns
        /// CheckForIllegalCrossThreadCalls off around the call.
        /// </summary>
        public static bool UseNewCrossThreadMethod { get; set; } = true;

        /// <summary>
        /// Stays off under Mono, whose X11 driver itself reads the handles of windows of other UI
        /// threads while it handles the X events (the check would throw there).
        /// </summary>
        public static bool CheckForIllegalCrossThreadCalls
        {
            get { return Control.CheckForIllegalCrossThreadCalls; }
            set { Control.CheckForIllegalCrossThreadCalls = value && !isMono; }
        }
        private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>True when the program runs on Mono, which has no user32.</summary>
        public static bool IsMono => isMono;

        /// <summary>
        /// True while one of this program's windows is the active one.
        /// </summary>
        public static bool AppIsFocused { get { return Form.ActiveForm != null; } }

        public const int HTCLIENT = 1;
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_RESTORE = 0xF120;
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int WM_SETCURSOR = 0x0020;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_NCACTIVATE = 0x0086;
        public const int WM_SYSCOMMAND = 0x0112;

        public enum WindowMessages : uint
        {
            WM_NCLBUTTONDOWN = 0x00A1,
        }

        public enum HitTest
        {
            HTCAPTION = 2,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOREDRAW = 0x0008,
            SWP_NOACTIVATE = 0x0010,
            SWP_SHOWWINDOW = 0x0040,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int Left;
            public int Top;
            public int Width;
            public int Height;
            public int Flags;
        }

        /// <summary>A world transform (GDI XFORM): a rotation by angle degrees about the point x, y.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XFORM
        {
            public float eM11;
            public float eM12;
            public float eM21;
            public float eM22;
            public float eDx;
            public float eDy;

            public XFORM(float x, float y, float angle)
            {
                double r = angle * Math.PI / 180.0;
                float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
                eM11 = cos; eM12 = sin; eM21 = -sin; eM22 = cos;
                eDx = x - cos * x + sin * y;
                eDy = y - sin * x - cos * y;
            }
        }

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr handle);

        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        private static extern bool EnableWindowUser32(IntPtr hWnd, bool bEnable);

        // Mono has no user32: there the form of the handle is enabled or disabled on its own thread
        public static bool EnableWindow(IntPtr hWnd, bool bEnable)
        {
            if (!isMono) return EnableWindowUser32(hWnd, bEnable);
            Control c = Control.FromHandle(hWnd);
            if (c == null || c.IsDisposed) return false;
            c.BeginInvoke(new Action(() => c.Enabled = bEnable));
            return true;
        }

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindowUser32();

        // Mono has no user32: there the active form of this process stands for the foreground window
        public static IntPtr GetForegroundWindow() => isMono ? (Form.ActiveForm?.Handle ?? IntPtr.Zero) : GetForegroundWindowUser32();

        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        private static extern IntPtr GetWindowUser32(IntPtr hWnd, uint uCmd);

        // Mono has no window order to walk: no related window is found there
        public static IntPtr GetWindow(IntPtr hWnd, uint uCmd) => isMono ? IntPtr.Zero : GetWindowUser32(hWnd, uCmd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetWindowText")]
        private static extern int GetWindowTextUser32(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        // under Mono the caption of a window of this process is read from its control
        public static int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount)
        {
            if (!isMono) return GetWindowTextUser32(hWnd, lpString, nMaxCount);
            string text = Control.FromHandle(hWnd)?.Text ?? "";
            if (text.Length >= nMaxCount) text = text.Substring(0, Math.Max(0, nMaxCount - 1));
            lpString.Clear().Append(text);
            return text.Length;
        }

        /// <summary>A cursor from the bytes of a .cur file (a cursor kept as a resource).</summary>
        public static Cursor GetCursorCUR(byte[] curFile)
        {
            using (var ms = new System.IO.MemoryStream(curFile))
                return new Cursor(ms);
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            StringBuilder text = new StringBuilder(1000);
            return GetWindowText(hWnd, text, text.Capacity) > 0 ? text.ToString() : "";
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SetWindowText")]
        private static extern bool SetWindowTextUser32(IntPtr hWnd, string lpString);

        // under Mono the caption of a window of this process is set on its control
        public static bool SetWindowText(IntPtr hWnd, string lpString)
        {
            if (!isMono) return SetWindowTextUser32(hWnd, lpString);
            Control c = Control.FromHandle(hWnd);
            if (c == null) return false;
            c.Text = lpString;
            return true;
        }

        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool ReleaseCaptureUser32();

        // under Mono the pressed control keeps the mouse, so that the caption drag SendMessage starts there gets
        // the moves and the letting go wherever the mouse goes
        public static bool ReleaseCapture() => isMono || ReleaseCaptureUser32();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageUser32(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        public static IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam) => isMono ? SendMessage(hWnd, Msg, (IntPtr)(long)(ulong)wParam, lParam) : SendMessageUser32(hWnd, Msg, wParam, lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageUser32(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        // under Mono the message goes to the window procedure of the control of this process; a press on
        // the caption (WM_NCLBUTTONDOWN, HTCAPTION) moves the window with the mouse until the left button is let go
        public static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            if (!isMono) return SendMessageUser32(hWnd, Msg, wParam, lParam);
            Control c = Control.FromHandle(hWnd);
            if (c == null) return IntPtr.Zero;
            if (Msg == WM_NCLBUTTONDOWN && wParam == (IntPtr)HT_CAPTION)
            {
                Application.AddMessageFilter(new CaptionDrag(c));
                return IntPtr.Zero;
            }
            Message m = Message.Create(hWnd, (int)Msg, wParam, lParam);
            c.WindowTarget.OnMessage(ref m);
            return m.Result;
        }

        // keeps the window where the mouse has gone since the caption was pressed, until WM_LBUTTONUP
        private class CaptionDrag : IMessageFilter
        {
            private readonly Control window;
            private readonly Point from, start = Control.MousePosition;
            public CaptionDrag(Control window) { this.window = window; from = window.Location; }
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == 0x0202 || window.IsDisposed) Application.RemoveMessageFilter(this);
                else if (m.Msg == 0x0200) window.Location = new Point(from.X + Control.MousePosition.X - start.X, from.Y + Control.MousePosition.Y - start.Y);
                return false;
            }
        }

        [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr WindowFromPointUser32(POINT Point);

        // under Mono the deepest visible control of this process's shown forms under the screen point stands for the window
        // there; as on Windows, a control answering WM_NCHITTEST with HTTRANSPARENT (a see-through overlay) is passed by
        public static IntPtr WindowFromPoint(POINT Point)
        {
            if (!isMono) return WindowFromPointUser32(Point);
            var pt = new Point(Point.X, Point.Y);
            Control c = Application.OpenForms.Cast<Form>().Where(f => f.TopLevel && f.Visible && f.WindowState != FormWindowState.Minimized && f.Bounds.Contains(pt))
                .OrderByDescending(f => f.TopMost).ThenByDescending(f => f == Form.ActiveForm).FirstOrDefault();
            for (Control child = c; child != null; child = child.Controls.Cast<Control>().FirstOrDefault(k => k.Visible && k.Bounds.Contains(k.Parent.PointToClient(pt)) && !HitTransparent(k, pt)))
                c = child;
            return c?.Handle ?? IntPtr.Zero;
        }

        private static bool HitTransparent(Control c, Point pt) => SendMessage(c.Handle, 0x84, IntPtr.Zero, (IntPtr)((pt.Y << 16) | (pt.X & 0xFFFF))) == (IntPtr)(-1); // WM_NCHITTEST, HTTRANSPARENT

        [StructLayout(LayoutKind.Sequential)]
        public struct ICONINFO
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("user32.dll")]
        public static extern bool GetIconInfo(IntPtr hIcon, ref ICONINFO pIconInfo);

        [DllImport("user32.dll")]
        public static extern IntPtr CreateIconIndirect(ref ICONINFO icon);

        /// <summary>
        /// A cursor handle made from the bitmap, clicking at hotSpot (new Cursor(handle) takes it).
        /// </summary>
        public static IntPtr GetHicon(Bitmap bmp, Point hotSpot)
        {
            IntPtr hIcon = bmp.GetHicon();
            ICONINFO info = new ICONINFO();
            GetIconInfo(hIcon, ref info);
            info.fIcon = false;
            info.xHotspot = hotSpot.X;
            info.yHotspot = hotSpot.Y;
            IntPtr hCursor = CreateIconIndirect(ref info);
            DestroyIcon(hIcon);
            if (info.hbmMask != IntPtr.Zero) DeleteObject(info.hbmMask);
            if (info.hbmColor != IntPtr.Zero) DeleteObject(info.hbmColor);
            return hCursor;
        }

        /// <summary>
        /// The text a key types on a US keyboard, Shift (and Caps Lock for letters) applied: "T" or
        /// "t", "1" or "!", "." ... ; "" for a key that types nothing.
        /// </summary>
        public static string VirtualKeyToChar(this Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode;
            bool shift = (keyData & Keys.Shift) != 0;
            if (code >= Keys.A && code <= Keys.Z)
            {
                bool upper = shift ^ Control.IsKeyLocked(Keys.CapsLock);
                char c = (char)('a' + (code - Keys.A));
                return (upper ? char.ToUpperInvariant(c) : c).ToString();
            }
            if (code >= Keys.D0 && code <= Keys.D9)
                return shift ? ")!@#$%^&*(".Substring(code - Keys.D0, 1) : ((char)('0' + (code - Keys.D0))).ToString();
            if (code >= Keys.NumPad0 && code <= Keys.NumPad9)
                return ((char)('0' + (code - Keys.NumPad0))).ToString();
            switch (code)
            {
                case Keys.Space: return " ";
                case Keys.Decimal: return ".";
                case Keys.Add: return "+";
                case Keys.Subtract: return "-";
                case Keys.Multiply: return "*";
                case Keys.Divide: return "/";
                case Keys.OemPeriod: return shift ? ">" : ".";
                case Keys.Oemcomma: return shift ? "<" : ",";
                case Keys.OemMinus: return shift ? "_" : "-";
                case Keys.Oemplus: return shift ? "+" : "=";
                case Keys.OemQuestion: return shift ? "?" : "/";
                case Keys.OemSemicolon: return shift ? ":" : ";";
                case Keys.OemQuotes: return shift ? "\"" : "'";
                case Keys.OemOpenBrackets: return shift ? "{" : "[";
                case Keys.OemCloseBrackets: return shift ? "}" : "]";
                case Keys.OemPipe: return shift ? "|" : "\\";
                case Keys.Oemtilde: return shift ? "~" : "`";
                default: return "";
            }
        }

        /// <summary>
        /// The file of a system sound (a Windows sound event such as ".Default" or "SystemAsterisk"
        /// of the user's sound scheme, else a file of that name in the Windows Media folder); null
        /// when there is none.
        /// </summary>
        public static string GetSystemSoundFile(string soundName)
        {
            if (string.IsNullOrWhiteSpace(soundName)) return null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"AppEvents\Schemes\Apps\.Default\" + soundName + @"\.Current"))
                {
                    string path = key?.GetValue(null) as string;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        path = Environment.ExpandEnvironmentVariables(path);
                        if (System.IO.File.Exists(path)) return path;
                    }
                }
            }
            catch (Exception) { }
            string media = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");
            foreach (string name in new[] { soundName, soundName + ".wav" })
            {
                string path = System.IO.Path.Combine(media, name);
                if (System.IO.File.Exists(path)) return path;
            }
            return null;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll")]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeWaitHandle CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReleaseMutex(SafeWaitHandle hMutex);

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        public static extern int mciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr winHandle);

        public static int mciSendString(string command, IntPtr returnValue, int returnLength, IntPtr winHandle)
        {
            return mciSendString(command, null, returnLength, winHandle);
        }

        /// <summary>
        /// The addresses of a host name or IP literal; null where it can't be resolved and
        /// throwOnError is false.
        /// </summary>
        public static IPAddress[] GetHostAddresses(string hostNameOrAddress, bool throwOnError)
        {
            try
            {
                IPAddress address;
                if (IPAddress.TryParse(hostNameOrAddress, out address)) return new[] { address };
                return Dns.GetHostAddresses(hostNameOrAddress);
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return null;
            }
        }

        /// <summary>
        /// The installed .NET Framework version, such as "4.8"; the runtime's own version where the
        /// registry doesn't say.
        /// </summary>
        public static string GetNETVersion()
        {
            try
            {
                string version = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full")?.GetValue("Version")?.ToString();
                if (!string.IsNullOrEmpty(version)) return version;
            }
            catch (Exception) { }
            return Environment.Version.ToString();
        }

        /// <summary>
        /// Puts the images side by side, left to right, on one background, vertically centred.
        /// </summary>
        public static Image ImageCombine(IList<Image> images, Color backgroundColor, int pixelsBetweenImages = 0)
        {
            var list = images.Where(i => i != null).ToList();
            if (list.Count == 0) return null;
            int width = list.Sum(i => i.Width) + pixelsBetweenImages * (list.Count - 1);
            int height = list.Max(i => i.Height);
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(backgroundColor);
                int x = 0;
                foreach (Image image in list)
                {
                    g.DrawImage(image, x, (height - image.Height) / 2, image.Width, image.Height);
                    x += image.Width + pixelsBetweenImages;
                }
            }
            return result;
        }

        /// <summary>
        /// Draws the images one over the other: the first at the top left, the rest at location.
        /// </summary>
        public static Image ImageMerge(IList<Image> images, Color backgroundColor, Point location = default(Point))
        {
            var list = images.Where(i => i != null).ToList();
            if (list.Count == 0) return null;
            int width = Math.Max(list[0].Width, list.Skip(1).Select(i => location.X + i.Width).DefaultIfEmpty(0).Max());
            int height = Math.Max(list[0].Height, list.Skip(1).Select(i => location.Y + i.Height).DefaultIfEmpty(0).Max());
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(backgroundColor);
                g.DrawImage(list[0], 0, 0, list[0].Width, list[0].Height);
                foreach (Image image in list.Skip(1))
                    g.DrawImage(image, location.X, location.Y, image.Width, image.Height);
            }
            return result;
        }
    }
}
