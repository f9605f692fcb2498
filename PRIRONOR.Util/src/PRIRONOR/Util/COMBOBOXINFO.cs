/*
 * Struct laid out in field order so it matches the Win32 combo box info record in native calls.
 */
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	//https://github.com/nvaccess/nvda/blob/master/source/combobox/comboboxinfo.py

	[StructLayout(LayoutKind.Sequential)]
	public  struct COMBOBOXINFO
	{
		/// <summary>
		/// Set to the struct's byte size before passing it to native code.
		/// </summary>
		public int cbSize;
		public RECT rcItem;
		public RECT rcButton;
		public int stateButton;
		public System.IntPtr hwndCombo;
		public System.IntPtr hwndItem;
		public System.IntPtr hwndList;
	};
}
