/*
 * Two-int record of flags and code page for the Win32 extended text-length query.
 */
namespace PRIRONOR.Util
{
	// http://msdn2.microsoft.com/en-us/library/aa921450.aspx
	public struct GETTEXTLENGTHEX
	{
		public int uiFlags;
		public int uiCodePage;
	}
}
