/*
 * Puts quote fields into the numbered text slots of C1 tiles, with one handler class per tile
 * layout derived from QuoteTileHandlerBase. Each Set override calls the base setter first and
 * returns false without touching any text when the base rejects the value. Otherwise it formats
 * the stored q-field with the MTSettings formats and the app culture. GetXMLSetup returns the
 * layout's tile definition from the resources, and the constructors set chart and icon options.
 * The last/bid/ask layout also tracks the mouse, highlighting the bid or ask half of one tile at a
 * time through BackColor2 and BackColor3, using the regions computed by GetClickType.
 */
using C1.Win.C1Tile;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// Layout with the symbol in Text, the last price in Text1, the local time in Text2, and the
    /// change with its percent combined in Text3.
    /// </summary>
    public class QuoteTileHandlerSimple : QuoteTileHandlerBase
	{
		public QuoteTileHandlerSimple(C1TileControl tileControl) : base(tileControl)
		{
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileSimple;
		}

		public override bool SetSymbol(QuoteTile tile, string value)
		{
			// The text is built from tile.qSymbol after the base call, so the base call must run
			// first; a false result leaves the tile text as it was and is passed up to the caller.
			if (!base.SetSymbol(tile, value))
				return false;
			tile.Text = tile.qSymbol;
			return true;
		}

		public override bool SetLast(QuoteTile tile, double value)
		{
			if (!base.SetLast(tile, value))
				return false;
			tile.Text1 = tile.qLast.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetTimestamp(QuoteTile tile, DateTime value)
		{
			if (!base.SetTimestamp(tile, value))
				return false;
			// TimeConvertIndex is passed by ref, so UTCToLocal can update this shared field and
			// the next call sees the new value.
			tile.Text2 = TimeConvert.UTCToLocal(tile.qTimestamp, ref TimeConvertIndex).ToString(MTSettings.LongTimeFormat);
			return true;
		}

		public override bool SetChange(QuoteTile tile, double value)
		{
			if (!base.SetChange(tile, value))
				return false;
			// Both SetChange and SetChangePT rebuild Text3 from the two stored fields, so the slot
			// stays correct whichever of the two values arrives last.
			_setChange(tile);
			return true;
		}

		public override bool SetChangePT(QuoteTile tile, double value)
		{
			if (!base.SetChangePT(tile, value))
				return false;
			_setChange(tile);
			return true;
		}

		private void _setChange(QuoteTile tile)
		{
			// qChangePT is held as a fraction and multiplied by 100, so 0.0123 is formatted as
			// 1.23 before the percent sign is added.
			var s = string.Format("{0} ({1}%)", tile.qChange.ToString(MTSettings.ChangeFormat, PRIRONOR.Util.MiscUtil.AppCulture), (tile.qChangePT * 100).ToString(MTSettings.Dec2Format, PRIRONOR.Util.MiscUtil.AppCulture));
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text3 = s;
		}
	}

	/// <summary>
	/// Same field mapping as QuoteTileHandlerSimple; only the tile definition and IconRows = 1
	/// differ.
	/// </summary>
	public class QuoteTileHandlerSimple2 : QuoteTileHandlerSimple
	{
		public QuoteTileHandlerSimple2(C1TileControl tileControl) : base(tileControl)
		{
			IconRows = 1;
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileSimple2;
		}
	}

	/// <summary>
	/// Layout that keeps the change in Text3 and the percent change in its own slot, Text4, and
	/// shows no timestamp.
	/// </summary>
	public class QuoteTileHandlerIndex : QuoteTileHandlerBase
	{
		public QuoteTileHandlerIndex(C1TileControl tileControl) : base(tileControl)
		{
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileIndex;
		}

		public override bool SetSymbol(QuoteTile tile, string value)
		{
			if (!base.SetSymbol(tile, value))
				return false;
			tile.Text = tile.qSymbol;
			return true;
		}

		public override bool SetLast(QuoteTile tile, double value)
		{
			if (!base.SetLast(tile, value))
				return false;
			tile.Text1 = tile.qLast.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetChange(QuoteTile tile, double value)
		{
			if (!base.SetChange(tile, value))
				return false;
			var s = tile.qChange.ToString(MTSettings.ChangeFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text3 = s;
			return true;
		}

		public override bool SetChangePT(QuoteTile tile, double value)
		{
			if (!base.SetChangePT(tile, value))
				return false;
			// With qChangePT = -0.005 the number is built from -0.5 and then given a trailing
			// percent sign, before any sign trimming.
			var s = string.Format("{0}%", (tile.qChangePT * 100).ToString(MTSettings.Dec2Format, PRIRONOR.Util.MiscUtil.AppCulture));
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text4 = s;
			return true;
		}
	}

	/// <summary>
	/// Chart layout of 147 by 64 with an opaque filled chart; the three chart classes share
	/// QuoteTileHandlerIndex's text mapping and IconRows = 2.
	/// </summary>
	public class QuoteTileHandlerSimpleChart : QuoteTileHandlerIndex
	{
		public QuoteTileHandlerSimpleChart(C1TileControl tileControl) : base(tileControl)
		{
			IncludeChart = true;
			ChartSize = new Size(147, 64);
			ChartTransparent = false;
			ChartFill = true;
			IconRows = 2;
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileSimpleChart;
		}
	}

	/// <summary>
	/// Same chart size as QuoteTileHandlerSimpleChart, but the chart is transparent.
	/// </summary>
	public class QuoteTileHandlerSimpleChart2 : QuoteTileHandlerIndex
	{
		public QuoteTileHandlerSimpleChart2(C1TileControl tileControl) : base(tileControl)
		{
			IncludeChart = true;
			ChartSize = new Size(147, 64);
			ChartTransparent = true;
			ChartFill = true;
			IconRows = 2;
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileSimpleChart2;
		}
	}

	/// <summary>
	/// Larger transparent chart of 196 by 79 for the large tile definition.
	/// </summary>
	public class QuoteTileHandlerSimpleChartLarge : QuoteTileHandlerIndex
	{
		public QuoteTileHandlerSimpleChartLarge(C1TileControl tileControl) : base(tileControl)
		{
			IncludeChart = true;
			ChartSize = new Size(196, 79);
			ChartTransparent = true;
			ChartFill = true;
			IconRows = 2;
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileSimpleChartLarge;
		}
	}

	/// <summary>
	/// Layout with last, change and percent plus bid and ask with their sizes, where hovering over
	/// the lower left or right half highlights bid or ask.
	/// </summary>
	public class QuoteTileHandlerLastBidAsk : QuoteTileHandlerBase
	{
		/// <summary>
		/// The one tile whose BackColor2 or BackColor3 now holds the highlight, or null when no
		/// tile is highlighted.
		/// </summary>
		private QuoteTile lastHoverTile = null;

		public QuoteTileHandlerLastBidAsk(C1TileControl tileControl) : base(tileControl)
		{
			CustomHoverEvent = true;
			IconRows = 2;
		}

		public override void tileControl_MouseMove(object sender, MouseEventArgs e)
		{
			// Initial checks
			var tileControl = sender as C1TileControl;
			// The point is made screen-based for GetTileFromLocation, and later turned into form
			// client coordinates because GetClickType compares it with the tile's location on the
			// form.
			var screenLocation = tileControl.PointToScreen(e.Location);
			QuoteTile tile = tileControl.GetTileFromLocation(screenLocation) as QuoteTile;
			// Leaving a tile, or moving off all tiles (tile is null), clears the old highlight
			// first, so at most one tile is ever highlighted.
			if (tile != lastHoverTile)
			{
				_resetLastHoverTile();
			}
			if (tile != null)
			{
				Form frm = tileControl.FindForm();
				if (frm != null)
				{
					TileClickType clickType = GetClickType(tile, frm.PointToClient(screenLocation));
					switch (clickType)
					{
						// Over the top part of the tile, or the gap between halves, both colors
						// are cleared and no tile is kept as highlighted.
						case TileClickType.None:
							tile.BackColor2 = Color.Empty;
							tile.BackColor3 = Color.Empty;
							lastHoverTile = null;
							break;
						case TileClickType.Bid:
							lastHoverTile = tile;
							// BackColor2 is the bid area's highlight and BackColor3 the ask
							// area's; the other one is cleared so only one half shows.
							lastHoverTile.BackColor2 = HighlightBackColor;
							lastHoverTile.BackColor3 = Color.Empty;
							break;
						case TileClickType.Ask:
							lastHoverTile = tile;
							lastHoverTile.BackColor2 = Color.Empty;
							lastHoverTile.BackColor3 = HighlightBackColor;
							break;
						default:
							break;
					}
				}
			}
		}

		public override void tileControl_MouseLeave(object sender, EventArgs e)
		{
			// Leaving the control clears the highlight, since MouseMove is no longer raised to do
			// so.
			_resetLastHoverTile();
		}

		private void _resetLastHoverTile()
		{
			if (lastHoverTile != null)
			{
				lastHoverTile.BackColor2 = Color.Empty;
				lastHoverTile.BackColor3 = Color.Empty;
				lastHoverTile = null;
			}
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileLastBidAsk;
		}

		public override QuoteTile NewTile()
		{
			QuoteTile tile = base.NewTile();
			// The four bid/ask slots start as a single space until the setters below fill them.
			tile.Text5 = " ";	// Sets when priceSource changed
			tile.Text6 = " "; // Sets when priceSource changed
			tile.Text7 = " "; // Sets when priceSource changed
			tile.Text8 = " "; // Sets when priceSource changed
			return tile;
		}
        
        public override bool SetSymbol(QuoteTile tile, string value)
		{
			if (!base.SetSymbol(tile, value))
				return false;
			tile.Text = tile.qSymbol;
			return true;
		}

		public override bool SetLast(QuoteTile tile, double value)
		{
			if (!base.SetLast(tile, value))
				return false;
			tile.Text1 = tile.qLast.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetChange(QuoteTile tile, double value)
		{
			if (!base.SetChange(tile, value))
				return false;
			var s = tile.qChange.ToString(MTSettings.ChangeFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text3 = s;
			return true;
		}

		public override bool SetChangePT(QuoteTile tile, double value)
		{
			if (!base.SetChangePT(tile, value))
				return false;
			var s = string.Format("{0}%", (tile.qChangePT * 100).ToString(MTSettings.Dec2Format, PRIRONOR.Util.MiscUtil.AppCulture));
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text4 = s;
			return true;
		}

		public override bool SetBid(QuoteTile tile, double value)
		{
			if (!base.SetBid(tile, value))
				return false;
			// Bid price goes to Text5 and ask price to Text7, with their sizes in Text6 and Text8
			// as whole numbers.
			tile.Text5 = tile.qBid.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetBidSize(QuoteTile tile, float value)
		{
			if (!base.SetBidSize(tile, value))
				return false;
			tile.Text6 = tile.qBidSize.ToString(MTSettings.IntegerFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetAsk(QuoteTile tile, double value)
		{
			if (!base.SetAsk(tile, value))
				return false;
			tile.Text7 = tile.qAsk.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetAskSize(QuoteTile tile, float value)
		{
			if (!base.SetAskSize(tile, value))
				return false;
			tile.Text8 = tile.qAskSize.ToString(MTSettings.IntegerFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

        /// <summary>
        /// Splits the tile below a scaled top band into a bid half on the left and an ask half on
        /// the right. For a tile at (100,50) of size 200 by 120 and a ratio of 1, the offset is 40
        /// and the bid rectangle covers x 100 to 199 and y 90 to 169. The ask rectangle starts at x
        /// 201, so x = 200 returns None, as does any point in the top 40 pixels.
        /// </summary>
        public override TileClickType GetClickType(QuoteTile tile, Point formLocation)
        {
			if (tile == null)
                return TileClickType.None;

			Point tileLoc = tile.GetTileLocation();
			Size tileSize = tile.GetTileSize();

			// Scale the row offset with the font size increase.
			float fontInc = (((TileControl.Parent as BaseQuoteGridUC)?.FontSizeIncrease) ?? 0f);
			float baseFontPts = TileControl.Font.SizeInPoints - fontInc;
			// For a 12 pt font with an increase of 3, the base is 9, the ratio is 12/9 and the
			// offset is Math.Round(53.33) = 53. A base of 0 gives a ratio of 0 and thus no top
			// band.
			decimal ratio = baseFontPts == 0f ? 0m : (decimal)(baseFontPts + fontInc) / (decimal)baseFontPts;

			// bid
			int halfWidth = tileSize.Width / 2;
			// Math.Round on a decimal rounds halves to even, so an exact 52.5 becomes 52.
			int heightOffset = (int)Math.Round(40 * ratio);
			tileLoc.Y += heightOffset;
			Rectangle bidRect = new Rectangle(tileLoc, new Size(halfWidth, tileSize.Height - heightOffset));
			if (bidRect.Contains(formLocation))
				return TileClickType.Bid;

			// ask
			tileLoc.X += halfWidth + 1;
			Rectangle askRect = new Rectangle(tileLoc, new Size(halfWidth, tileSize.Height - heightOffset));
			if (askRect.Contains(formLocation))
				return TileClickType.Ask;

			return TileClickType.None;
        }
    }

	/// <summary>
	/// Layout with many fields: bid, ask and last, each with its size, in Text1 to Text3. Change
	/// and percent go in Text4 and Text5, volume in Text6, name in Text7, and high and low in Text8
	/// and Text9.
	/// </summary>
	public class QuoteTileHandlerTest : QuoteTileHandlerBase
	{
		public QuoteTileHandlerTest(C1TileControl tileControl) : base(tileControl)
		{
		}

		public override string GetXMLSetup()
		{
			return Properties.Resources.quoteTileDef_TileTest;
		}

		public override bool SetSymbol(QuoteTile tile, string value)
		{
			if (!base.SetSymbol(tile, value))
				return false;
			tile.Text = tile.qSymbol;
			return true;
		}

		public override bool SetName(QuoteTile tile, string value)
		{
			if (!base.SetName(tile, value))
				return false;
			tile.Text7 = tile.qName;
			return true;
		}

		public override bool SetBid(QuoteTile tile, double value)
		{
			if (!base.SetBid(tile, value))
				return false;
			// A price and its size share one slot, so either setter rebuilds the whole "price
			// (size)" text from both stored fields.
			_setBid(tile);
			return true;
		}

		public override bool SetBidSize(QuoteTile tile, float value)
		{
			if (!base.SetBidSize(tile, value))
				return false;
			_setBid(tile);
			return true;
		}

		private void _setBid(QuoteTile tile)
		{
			// For a bid of 10.5 with size 200, the text is the formatted price followed by "(200)"
			// in QuantityFormat.
			tile.Text1 = string.Format("{0} ({1})", tile.qBid.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture), tile.qBidSize.ToString(MTSettings.QuantityFormat, PRIRONOR.Util.MiscUtil.AppCulture));
		}

		public override bool SetAsk(QuoteTile tile, double value)
		{
			if (!base.SetAsk(tile, value))
				return false;
			_setAsk(tile);
			return true;
		}

		public override bool SetAskSize(QuoteTile tile, float value)
		{
			if (!base.SetAskSize(tile, value))
				return false;
			_setAsk(tile);
			return true;
		}

		private void _setAsk(QuoteTile tile)
		{
			tile.Text2 = string.Format("{0} ({1})", tile.qAsk.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture), tile.qAskSize.ToString(MTSettings.QuantityFormat, PRIRONOR.Util.MiscUtil.AppCulture));
		}

		public override bool SetLast(QuoteTile tile, double value)
		{
			if (!base.SetLast(tile, value))
				return false;
			_setLast(tile);
			return true;
		}

		public override bool SetLastSize(QuoteTile tile, float value)
		{
			if (!base.SetLastSize(tile, value))
				return false;
			_setLast(tile);
			return true;
		}

		private void _setLast(QuoteTile tile)
		{
			// Last price and last size share Text3 in the same "price (size)" form as bid and ask.
			tile.Text3 = string.Format("{0} ({1})", tile.qLast.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture), tile.qLastSize.ToString(MTSettings.QuantityFormat, PRIRONOR.Util.MiscUtil.AppCulture));
		}

		public override bool SetChange(QuoteTile tile, double value)
		{
			if (!base.SetChange(tile, value))
				return false;
			var s = tile.qChange.ToString(MTSettings.ChangeFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text4 = s;
			return true;
		}

		public override bool SetChangePT(QuoteTile tile, double value)
		{
			if (!base.SetChangePT(tile, value))
				return false;
			var s = string.Format("{0}%", (tile.qChangePT * 100).ToString(MTSettings.Dec2Format, PRIRONOR.Util.MiscUtil.AppCulture));
			if (NoSignOnColoredCells)
				s = s.Trim(noSignChars);
			tile.Text5 = s;
			return true;
		}
		
		public override bool SetHigh(QuoteTile tile, double value)
		{
			if (!base.SetHigh(tile, value))
				return false;
			tile.Text8 = tile.qHigh.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetLow(QuoteTile tile, double value)
		{
			if (!base.SetLow(tile, value))
				return false;
			tile.Text9 = tile.qLow.ToString(MTSettings.PriceFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}

		public override bool SetVolume(QuoteTile tile, long value)
		{
			if (!base.SetVolume(tile, value))
				return false;
			// Volume is a long and is shown with IntegerFormat in the app culture.
			tile.Text6 = tile.qVolume.ToString(MTSettings.IntegerFormat, PRIRONOR.Util.MiscUtil.AppCulture);
			return true;
		}
	}
}
