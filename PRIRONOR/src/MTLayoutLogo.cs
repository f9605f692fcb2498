using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The saved layout of the shell: the dashboard window (its place, ribbon, tab and tiles) and
	/// the floating logo (where it is, on which side of it the dashboard opens, whether the
	/// dashboard shows). It is the first entry of a saved layout.
	/// </summary>
	[Serializable]
	public class MTLayoutLogo : MTLayoutBase
	{
		public Point LogoLocation = new Point();

		[DefaultValue(ToolStripDropDownDirection.BelowRight)]
		public ToolStripDropDownDirection LogoToDashDirection = ToolStripDropDownDirection.BelowRight;

		[DefaultValue(true)]
		public bool DashShown = true;

		[DefaultValue(false)]
		public bool AutoMinimize = false;

		[DefaultValue(false)]
		public bool UseSmallTiles = false;

		/// <summary>The tiles' order as the dashboard saves it.</summary>
		public string TileOrder = null;

		/// <summary>The dashboard's selected ribbon tab.</summary>
		public string CurrentTab = null;

		public MTLayoutLogo() { }

		/// <summary>
		/// A logo layout taking the window part (type, symbol, place, ribbon) of another layout.
		/// </summary>
		public MTLayoutLogo(MTLayoutBase source)
		{
			source?.CopyTo(this);
		}
	}
}
