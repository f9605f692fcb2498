using System.Runtime.InteropServices;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The shell's virtual desktop manager (COM class); cast an instance to
	/// PRIRONOR.Util.IVirtualDesktopManager to use it.
	/// </summary>
	[ComImport]
	[Guid("aa509086-5ca9-4c25-8f95-589d3c07b48a")]
	public class VirtualDesktopManager
	{
	}
}
