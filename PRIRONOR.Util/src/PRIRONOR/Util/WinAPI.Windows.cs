using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The window, menu, GDI and hook calls of the program's windows and start, and the helpers
	/// around them (placement, screens, up time, memory, file names).
	/// </summary>
	public static partial class WinAPI
	{
		#region Messages and constants
		public enum Msg
		{
			WM_MOVE = 0x0003,
			WM_SIZE = 0x0005,
			WM_NCPAINT = 0x0085,
			WM_SYSCOMMAND = 0x0112,
			WM_SIZING = 0x0214,
			WM_XBUTTONDOWN = 0x020B,
		}

		/// <summary>
		/// The mouse and key state bits of a mouse message's WParam.
		/// </summary>
		[Flags]
		public enum MK_Keys
		{
			MK_LBUTTON = 0x0001,
			MK_RBUTTON = 0x0002,
			MK_SHIFT = 0x0004,
			MK_CONTROL = 0x0008,
			MK_MBUTTON = 0x0010,
			MK_XBUTTON1 = 0x0020,
			MK_XBUTTON2 = 0x0040,
		}

		public enum HookType
		{
			WH_KEYBOARD_LL = 13,
			WH_MOUSE_LL = 14,
		}

		public enum TernaryRasterOperations : uint
		{
			SRCCOPY = 0x00CC0020,
		}

		public const int WM_COPYDATA = 0x004A;
		public const int WM_NCLBUTTONDOWN = 0x00A1;
		public const int HT_CAPTION = 0x2;
		public const int GWL_EXSTYLE = -20;
		public const int WS_EX_LAYERED = 0x00080000;
		public const int LWA_ALPHA = 0x2;
		public const int SW_SHOWNORMAL = 1;

		/// <summary>
		/// The commands the content windows add to their system menu.
		/// </summary>
		public const int ID_MENU_DASHBOARD = 0x10001;
		public const int ID_MENU_RESET = 0x10002;
		public const int ID_MENU_RESETALL = 0x10003;
		public const int ID_MENU_TRANSLUCENCY = 0x10004;
		public const int ID_MENU_WINDOW = 0x10005;
		public const int ID_MENU_ON_SCREEN_LOCK = 0x10006;
		public const int ID_MENU_LOCKALL = 0x10008;
		public const int ID_MENU_UNLOCALL = 0x10009;

		public delegate int HookProcedureDelegate(int nCode, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct MENUITEMINFO
		{
			public uint cbSize;
			public uint fMask;
			public uint fType;
			public uint fState;
			public uint wID;
			public IntPtr hSubMenu;
			public IntPtr hbmpChecked;
			public IntPtr hbmpUnchecked;
			public IntPtr dwItemData;
			public string dwTypeData;
			public uint cch;
			public IntPtr hbmpItem;
		}

		public static int HIWORD(IntPtr value)
		{
			return (int)((value.ToInt64() >> 16) & 0xffff);
		}
		#endregion

		#region user32
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

		[DllImport("user32.dll")]
		public static extern IntPtr CreatePopupMenu();

		[DllImport("user32.dll")]
		public static extern bool DestroyMenu(IntPtr hMenu);

		/// <summary>the caret position in the client coordinates of its window</summary>
		[DllImport("user32.dll")]
		public static extern bool GetCaretPos(out POINT lpPoint);

		[DllImport("user32.dll")]
		public static extern bool DeleteMenu(IntPtr hMenu, int uPosition, int uFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		public static extern int GetMenuItemCount(IntPtr hMenu);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, bool fByPosition, ref MENUITEMINFO lpmii);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll")]
		public static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll", EntryPoint = "GetGuiResources")]
		private static extern uint GetGuiResourcesUser32(IntPtr hProcess, uint uiFlags);

		/// <summary>The process's GDI (0) or USER (1) object count; Mono keeps no such handles: 0.</summary>
		public static uint GetGuiResources(IntPtr hProcess, uint uiFlags) => isMono ? 0 : GetGuiResourcesUser32(hProcess, uiFlags);

		[DllImport("user32.dll")]
		private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetWindowsHookEx(HookType hookType, HookProcedureDelegate lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("kernel32.dll")]
		private static extern uint SetThreadExecutionState(uint esFlags);
		#endregion

		#region gdi32
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);
		#endregion

		#region Helpers
		/// <summary>
		/// A window's placement (normal position, state).
		/// </summary>
		public static WINDOWPLACEMENT GetPlacement(IntPtr hWnd)
		{
			WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
			wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
			// Mono has no user32: the placement of a form of this process is read from the form
			if (isMono && Control.FromHandle(hWnd) is Form f)
			{
				Rectangle r = f.WindowState == FormWindowState.Normal ? f.Bounds : f.RestoreBounds;
				wp.normalPosition = new RECT(r.Left, r.Top, r.Right, r.Bottom);
				wp.showCmd = (int)(f.WindowState == FormWindowState.Maximized ? SHOWCMD.SW_SHOWMAXIMIZED : f.WindowState == FormWindowState.Minimized ? SHOWCMD.SW_SHOWMINIMIZED : SHOWCMD.SW_SHOWNORMAL);
				return wp;
			}
			GetWindowPlacement(hWnd, ref wp);
			return wp;
		}

		public static bool SetPlacement(IntPtr hWnd, WINDOWPLACEMENT wp)
		{
			wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
			// under Mono the placement is put on the form of this process itself
			if (isMono)
			{
				if (!(Control.FromHandle(hWnd) is Form f)) return false;
				f.WindowState = FormWindowState.Normal;
				f.Bounds = Rectangle.FromLTRB(wp.normalPosition.Left, wp.normalPosition.Top, wp.normalPosition.Right, wp.normalPosition.Bottom);
				if (wp.showCmd == (int)SHOWCMD.SW_SHOWMAXIMIZED) f.WindowState = FormWindowState.Maximized;
				else if (wp.showCmd == (int)SHOWCMD.SW_SHOWMINIMIZED) f.WindowState = FormWindowState.Minimized;
				return true;
			}
			return SetWindowPlacement(hWnd, ref wp);
		}

		/// <summary>
		/// Keeps the computer from going to sleep (counts as user activity once).
		/// </summary>
		public static void SetSystemRequired()
		{
			const uint ES_SYSTEM_REQUIRED = 0x00000001;
			SetThreadExecutionState(ES_SYSTEM_REQUIRED);
		}

		/// <summary>
		/// How long the computer has run.
		/// </summary>
		public static TimeSpan GetUpTime()
		{
			return TimeSpan.FromMilliseconds((uint)Environment.TickCount);
		}

		/// <summary>
		/// The physical memory of the computer in bytes.
		/// </summary>
		public static ulong GetSystemMemory()
		{
			return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
		}

		public static string GetAllScreenDesc()
		{
			return string.Join("\r\n", Screen.AllScreens.Select(s => $"\t{s.DeviceName}: Bounds={s.Bounds} WorkingArea={s.WorkingArea} Primary={s.Primary} BitsPerPixel={s.BitsPerPixel}"));
		}

		public static bool IsVisibleOnAnyScreen(RECT r)
		{
			Rectangle rect = new Rectangle(r.Left, r.Top, r.Width, r.Bottom - r.Top);
			return Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(rect));
		}

		public static bool IsVisibleOnAnyScreen(Point p)
		{
			return Screen.AllScreens.Any(s => s.WorkingArea.Contains(p));
		}

		/// <summary>
		/// The scale of a window's screen against 96 dots per inch.
		/// </summary>
		public static float GetScalingFactor(IntPtr hWnd)
		{
			using (Graphics g = Graphics.FromHwnd(hWnd))
				return g.DpiX / 96f;
		}

		/// <summary>
		/// A file name made of the text with the characters a file name cannot hold replaced.
		/// </summary>
		public static string GetValidFileName(string name)
		{
			if (name == null) return null;
			foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
			return name;
		}

		public static IPAddress[] GetLocalIPAddresses()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up)
				.SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => a.Address))
				.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
				.ToArray();
		}

		/// <summary>
		/// A cursor from cursor file data (.cur or .ani).
		/// </summary>
		public static Cursor GetCursorANI(byte[] data)
		{
			if (data == null || data.Length == 0) return Cursors.Default;
			using (var ms = new MemoryStream(data))
				return new Cursor(ms);
		}

		/// <summary>
		/// Whether the program runs with administrator rights.
		/// </summary>
		public static bool IsAdmin
		{
			get
			{
				try
				{
					return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
		#endregion
	}
}
