using System;
using System.ComponentModel;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// Saved layout of a news window: columns, colours, reading pane, filter, split and font, and
	/// the symbol it was showing (PassedSymbol).
	/// </summary>
	[Serializable]
	public class MTLayoutNews : MTLayoutBase, IColorSchemeLayout
	{
		public MTLayoutNews() { }

		public MTLayoutNews(MTLayoutBase baseParams)
		{
			baseParams.CopyTo(this);
		}

		public ColumnView CurrentView;
		public bool ReadingPaneOn = false;
		public NewsFilter CurrentFilter;
		/// <summary>
		/// The symbol a per-symbol news window shows (or is asked to show when reused).
		/// </summary>
		public string PassedSymbol = null;
		[DefaultValue(true)]
		public bool DoubleClickToViewHeadline = true;
		public double WinSplitPercent = 0;
		public float FontSizeIncrease = 0;

		private string _colorSchemeID = null;
		public string ColorSchemeID
		{
			get { return _colorSchemeID; }
			set { _colorSchemeID = value; }
		}

		public override string WindowDescription()
		{
			return string.IsNullOrWhiteSpace(PassedSymbol) ? "" : PassedSymbol;
		}
	}
}
