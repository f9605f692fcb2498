using C1.Win.C1Ribbon;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// The ribbon of the program's content windows, drawn in the program's visual style.
	/// </summary>
	public class MTRibbon : C1Ribbon
	{
		public MTRibbon()
		{
			VisualStyle = MTRibbonForm.AppVisualStyle;
		}
	}
}
