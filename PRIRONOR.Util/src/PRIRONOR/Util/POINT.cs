/*
 * A sequential-layout pair of ints, X and Y, shaped like the Win32 POINT.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The Win32 POINT.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Returning this from a struct yields a separate copy.
		/// </summary>
		public POINT Copy() { return this; }
	}
}
