using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	//https://mail.python.org/pipermail/python-win32/2009-September/009350.html
	[StructLayout(LayoutKind.Sequential)]
	public struct CHARRANGE
	{
		/// <summary>
		/// cpMin 0 with cpMax -1 selects the whole document.
		/// </summary>
		public Int32 cpMin;			//First character of range (0 for start of doc)
		public Int32 cpMax;			//Last character of range (-1 for end of doc)
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct FORMATRANGE
	{
		public IntPtr hdc; 			//Actual DC to draw on
		public IntPtr hdcTarget;	//Target DC for determining text formatting
		/// <summary>
		/// Both rectangles are in twips (1440 per inch), not pixels.
		/// </summary>
		public RECT rc;				//Region of the DC to draw to (in twips)
		public RECT rcPage; 		//Region of the whole DC (page size) (in twips)
		public CHARRANGE chrg;		//Range of text to draw (see earlier declaration)
	};
}
