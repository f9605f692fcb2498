using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Config;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public enum ColorSchemeType
	{
		QuoteGrid,
		LevelII,
		DOM
	}

	/// <summary>
	/// The colour schemes of the grids (quote grids, Level II, depth of market), from
	/// colorschemes.xml in the app data.
	/// </summary>
	public class ColorSchemes : MTConfigBase
	{
		public List<ColorScheme> Schemes = new List<ColorScheme>();

		/// <summary>
		/// The scheme of an ID; an unknown ID gives the first scheme.
		/// </summary>
		public ColorScheme this[string id]
		{
			get
			{
				if (Schemes == null || Schemes.Count == 0) return null;
				return Schemes.FirstOrDefault(X => X.ID == id) ?? Schemes[0];
			}
		}

		public List<ColorScheme> GetSchemeList(ColorSchemeType type)
		{
			return Schemes?.Where(X => X.Type == type).ToList() ?? new List<ColorScheme>();
		}
	}

	/// <summary>
	/// One colour scheme. A new scheme has the program's standard colours.
	/// </summary>
	public class ColorScheme
	{
		public string ID { get; set; } = "DEFAULT";
		public string Name { get; set; } = "Standard";
		public ColorSchemeType Type { get; set; } = ColorSchemeType.QuoteGrid;

		/// <summary>highlight of the quote tiles; Empty uses the grid's row highlight</summary>
		[XmlElement(Type = typeof(XmlColor))]
		public Color TileHighlightBack = Color.Empty;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DepthText = Color.White;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DepthBack = Color.Black;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DepthBid = Color.LimeGreen;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DepthAsk = Color.Red;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DepthWatermark = Color.FromArgb(60, 60, 60);
		[XmlElement(Type = typeof(XmlColor))]
		public Color QuoteTrendUpDim = Color.FromArgb(0, 96, 0);
		[XmlElement(Type = typeof(XmlColor))]
		public Color QuoteTrendDownDim = Color.FromArgb(112, 0, 0);
		[XmlElement(Type = typeof(XmlColor))]
		public Color QuoteTrendUpBright = Color.FromArgb(0, 192, 0);
		[XmlElement(Type = typeof(XmlColor))]
		public Color QuoteTrendDownBright = Color.FromArgb(224, 0, 0);
		[XmlElement(Type = typeof(XmlColor))]
		public Color InlineGraphBack = Color.White;
		[XmlElement(Type = typeof(XmlColor))]
		public Color InlineGraphOutline = Color.SteelBlue;
		[XmlElement(Type = typeof(XmlColor))]
		public Color InlineGraphFill = Color.LightSteelBlue;
		[XmlElement(Type = typeof(XmlColor))]
		public Color InlineVertAxisFontColor = Color.DimGray;
		[XmlElement(Type = typeof(XmlColor))]
		public Color UpTickFill = Color.FromArgb(200, 255, 200);
		[XmlElement(Type = typeof(XmlColor))]
		public Color UpTickOutline = Color.Green;
		[XmlElement(Type = typeof(XmlColor))]
		public Color DownTickFill = Color.FromArgb(255, 200, 200);
		[XmlElement(Type = typeof(XmlColor))]
		public Color DownTickOutline = Color.Firebrick;
		[XmlElement(Type = typeof(XmlColor))]
		public Color SortArrow = Color.DimGray;
		[XmlElement(Type = typeof(XmlColor))]
		public Color OptionChainInTheMoney = Color.FromArgb(255, 250, 220);
		[XmlElement(Type = typeof(XmlColor))]
		public Color LULDHighBack = Color.FromArgb(255, 220, 220);
		[XmlElement(Type = typeof(XmlColor))]
		public Color LULDHighFore = Color.DarkRed;
		[XmlElement(Type = typeof(XmlColor))]
		public Color LULDLowBack = Color.FromArgb(220, 220, 255);
		[XmlElement(Type = typeof(XmlColor))]
		public Color LULDLowFore = Color.DarkBlue;
		[XmlElement(Type = typeof(XmlColor))]
		public Color NewsBulbOutline = Color.DarkGoldenrod;
		[XmlElement(Type = typeof(XmlColor))]
		public Color SelectionBackColor = SystemColors.Highlight;
		[XmlElement(Type = typeof(XmlColor))]
		public Color SelectionForeColor = SystemColors.HighlightText;
		[XmlElement(Type = typeof(XmlColor))]
		public Color LastPriceRangeLow = Color.FromArgb(255, 210, 210);
		[XmlElement(Type = typeof(XmlColor))]
		public Color LastPriceRangeHigh = Color.FromArgb(210, 255, 210);
		[XmlElement(Type = typeof(XmlColor))]
		public Color LIIRowSelector = Color.Orange;
		/// <summary>
		/// The grid style sheet of the scheme (C1 style text); the standard one holds the styles the
		/// quote grids read: up/down text, their border and fill marks (the tick colours above), the
		/// row highlights and the last-price range text. Null keeps the grid's own styles.
		/// </summary>
		public string GridStyles = "PositiveValue{ForeColor:Green;}\tNegativeValue{ForeColor:Red;}\tPositiveHighlightValue{ForeColor:Green;}\tNegativeHighlightValue{ForeColor:Red;}\t"
			+ "PositiveBorder{Border:Flat,1,Green,Both;}\tNegativeBorder{Border:Flat,1,Firebrick,Both;}\tPositiveFill{BackColor:200, 255, 200;}\tNegativeFill{BackColor:255, 200, 200;}\t"
			+ "HighlightFullRow{BackColor:Highlight;ForeColor:HighlightText;}\tHighlightHeaderOnly{}\tLastPriceRangeText{ForeColor:Black;}\t";
	}
}
