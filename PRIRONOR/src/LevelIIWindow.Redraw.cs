/*
 * Refreshes the Level II window's visuals: the row level styles of a color scheme, the Level 1
 * quote labels, the depth grids, the aggregate bar graph and the font sizes. Quote updates can
 * arrive from any thread. RedrawQuote lets only one UI post be pending at a time through
 * numPendingQuoteUpdates, and _redrawQuote draws on the UI thread. Depth redraws and font changes
 * go through MTDelayedAction objects, so bursts of calls end in one run. The bid and ask arrays
 * are shared with other threads under localDataLock. A quote showing a new symbol or new LULD
 * bands also queues GetDepthData followed by RedrawDepth.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR
{
	///  <summary>
	///  This class creates a New Window for Level II Quote system.
	///  </summary>
	public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
	{
		// Figure spaces used to pad values so the columns do not jump.
		private const string FigureSpaces = "\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007";

		// Set the color scheme colors:
		private void SetColorScheme (string colorSchemeID)
		{
			// Both grids take the scheme first, and _colorSchemeID then copies whatever ID Grid
			// settled on.
			Grid.SetColorScheme(colorSchemeID);
			AggGrid.SetColorScheme(colorSchemeID);
			_colorSchemeID = Grid.ColorSchemeID;
				
			// Rebuilds both style lists from scratch, so that a scheme with fewer levels leaves no
			// stale entries behind.
			this.RowLevelStyles.Clear();
			this.RowLevelStylesBold.Clear();
			CellStyle s, sb;
			int cnt = 0;
			Color backColor0 = Color.Empty;
			// Starts as true and stays true only if every LevelN style has Level0's back color.
			// Only then is sepStyle kept.
			ColorSetFixedBackColors = true;
			sepStyle = null;
			// Walks "Level0", "Level1" and so on until the grid has no style of that name, so the
			// number of row levels is set by the scheme.
			while ((s = Grid.Styles[ "Level" + cnt ]) != null)
			{
				if (cnt == 0)
				{
					// Put the font style of Level0 into the AggGrid's header line.
					AggGridRow0Style = AggGrid.Styles.Add("CustLevel0");
					AggGridRow0Style.MergeWith(s);
					var font = AggGridRow0Style.Font;
					// The aggregate header row uses Level0's font, one point larger and bold.
					AggGridRow0Style.Font = new Font(font.Name, font.SizeInPoints + 1, FontStyle.Bold);
						
					backColor0 = s.BackColor;
					AggGrid.Styles.EmptyArea.BackColor = s.BackColor;

					if (ColorSetFixedBackColors)
					{
						this.sepStyle = AggGrid.Styles.Add("custSep");
						this.sepStyle.MergeWith(s);
						// The separator style paints with Level0's border color as its background.
						this.sepStyle.BackColor = s.Border.Color;						
					}
				}
				else
					if (backColor0 != s.BackColor)
						ColorSetFixedBackColors = false;
						
				if (!this.ShowGridLines)
					s.Border.Width = 0;
				// RowLevelStyles[i] and RowLevelStylesBold[i] are added in the same pass, so a
				// level index selects the same level in both lists.
				RowLevelStyles.Add(s);
				
				sb = AggGrid.Styles.Add("Level" + cnt + "Bold");
				sb.MergeWith(s);
				// Every bold level style takes its font name and size from AggGridRow0Style, which
				// is built on the first pass, instead of from its own level.
				sb.Font = new Font(AggGridRow0Style.Font.Name, AggGridRow0Style.Font.SizeInPoints, FontStyle.Bold);
				RowLevelStylesBold.Add(sb);
			
				cnt++;
			}
			if (!ColorSetFixedBackColors)
				sepStyle = null;
			//
			Color selColor = Grid.CurrentColorScheme.LIIRowSelector;
			// Index 0 holds the bid side arrow and index 1 the ask side arrow, both in the
			// scheme's row selector color.
			SelectedRowImage[0] = MTUtil.GetLeftRightArrow(selColor, selColor, RowImageHeight, true);	// 0=bid, 1=ask side
			SelectedRowImage[1] = MTUtil.GetLeftRightArrow(selColor, selColor, RowImageHeight, false);

			UpdateCellAllignment(true);
			UpdateCellAllignment(false);
			
			UpdateLevelIColors();	// Call so the first level 1 update may have the right color.
			SetupHighlightStyles();

			// May be called before we initialize in e.g. EnableTheming().
			// Redraw or update colors if the window is valid.
			if (IsLoaded)
			{
				// The redraws run only once the window is loaded, because this method can also be
				// called during setup.
				RedrawDepth();
				RedrawGraph();
				RedrawQuote(lastSymData);
				btLocateReserve.BackColor = Grid.Styles.Fixed.BackColor;
			}
		}

		private void RedrawQuote(object source)
		{
			// Exchange sets the counter to 1 and posts only if it was 0. While a post is pending,
			// later calls are dropped, and the pending post draws with the source it was given. If
			// the post fails, the counter goes back to 0 so that the next call can post again.
			if (Interlocked.Exchange(ref numPendingQuoteUpdates, 1L) == 0L)
			{
				if (!UIPost(_redrawQuote, source, PostErrorCount > 5L ? MTErrorObj.Actions.Log : MTErrorObj.Actions.Log))
				{
					Interlocked.Decrement( ref numPendingQuoteUpdates );
				}
			}
		}
		
		private void _redrawQuote(object source)
		{
			// Lowers the counter before anything else, so a new quote can schedule another post
			// even if this one returns early.
			if (Interlocked.Decrement( ref numPendingQuoteUpdates ) > 0L)
				return;

			btLocateReserve.Visible = TradingEnabled && btLocateReserve.pic.Pic != null;
			PositionLocateReserveHalt(false);

			SymbolData sData = source as SymbolData;
			// Ignores data for any symbol other than the one the window currently shows.
			if (sData == null || sData.Symbol != StrSymbol)
				return;

			// Skips an update that is not marked IsInCache when the shown data is marked IsInCache
			// and the update has an older QuoteDate.
			if (lastSymData != null && sData.Symbol == lastSymData.Symbol && lastSymData.IsInCache && !sData.IsInCache && sData.QuoteDate.Ticks < lastSymData.QuoteDate.Ticks)
				// Don't show cached data when we have fresh data.
				return;
			
			bool newSymbol = lastSymData == null || lastSymData.Symbol != sData.Symbol;	// We're showing a different symbol's data than before.
			// Labels are right-aligned by setting Left to this width minus their own width.
			int width = splitLevel1.Panel1.Width;	// Little bit wider than this->Width - offset.
			lastSymData = sData;

			// Need to redraw depth because LULD high and low details could have changed.
			if (LastLULDHigh != lastSymData.LULDHigh || LastLULDLow != lastSymData.LULDLow)
				newSymbol = true;
			// LastLULDHigh and LastLULDLow are read before the FIX fallback below. A band copied
			// in from LULD is therefore compared on the next update.
			LastLULDHigh = lastSymData.LULDHigh;
			LastLULDLow  = lastSymData.LULDLow;

			// These are kept so the NBBO row can be built when the book is empty.
			L1Bid = lastSymData.Bid;
			L1Ask = lastSymData.Ask;
			L1BidSize = lastSymData.BidSize;
			L1AskSize = lastSymData.AskSize;
			L1BidExch = lastSymData.BidExch.ToString();
			L1AskExch = lastSymData.AskExch.ToString();
			
			// If a LULD object is present and the symbol data has not received bands itself, its
			// values are copied into the symbol data.
			if (LULD != null && !lastSymData.LULDReceived)
			{
				// LULD sent as FIX init data.
				lastSymData.LULDLow = LULD.LULDValueDn;
				lastSymData.LULDHigh = LULD.LULDValueUp;
			}

			// There may not be any quotes..
			if (lastSymData.CompanyName != PrevCompanyName)
			{
				// Set label key text.
				SetCaption();
				PrevCompanyName = lastSymData.CompanyName;
			}

			this.lastShownLastPrice = sData.Last;
			// When there is a last volume, the label reads "price (volume)". Otherwise it shows
			// the price alone.
			if (sData.LastVol > 0)				// LastVol is rounded float.. but it is float..
			{
				string priceL = sData.Last.ToString(PriceFormat, MTSettings.AppCulture);
				string volL = sData.LastVol.NiceFormat(MTSettings.AppCulture);
				
				// We replace the missing space by a blank one.
				if ((priceL.Length) < LastPriceWidth)
					priceL += FigureSpaces.Substring(0, LastPriceWidth - priceL.Length);
				else
					LastPriceWidth = priceL.Length;
				
				// With LastPriceWidth at 6, a price of "12.5" gets two figure spaces appended. A
				// longer string raises the stored width instead. The volume is handled the same
				// way.
				if ((volL.Length) < LastVolWidth)
				{
					// Fractional volumes are padded on the right. Whole volumes are padded on the
					// left, which keeps their digits right-aligned.
					if (Math.Truncate(sData.LastVol) != sData.LastVol)
						volL += FigureSpaces.Substring(0, LastVolWidth - volL.Length);
					else
						volL = FigureSpaces.Substring(0, LastVolWidth - volL.Length) + volL;
				}
				else
					LastVolWidth = volL.Length;
				
				labelValLast.Text = String.Format("{0} ({1})", priceL, volL);
			}
			else
			{
				labelValLast.Text = sData.Last.ToString(PriceFormat, MTSettings.AppCulture);
			}
			// Reform on width changes:
			labelValLast.Left = width - labelValLast.Width;
			
			// A nonzero change shows "change (percent%)", where ChangePT is scaled by 100. A zero
			// change shows only the formatted number, in the previous close label's color.
			if (sData.Change != 0)
			{
				// Count with char-width
				string changeL = sData.Change.ToString(PriceFormat, MTSettings.AppCulture);
				if ((changeL.Length) < LastChangeWidth)
					changeL += FigureSpaces.Substring(0, LastChangeWidth - changeL.Length);
				else
					LastChangeWidth = changeL.Length;
				
				string lStr = (sData.ChangePT * 100).ToString(MTSettings.Dec2Format, MiscUtil.AppCulture);
				labelValChange.Text = String.Format("{0} ({1}%)", changeL, lStr);

				labelValChange.Left = width - labelValChange.Width;
				if (lastSymData != null)		// I guess this happens only at the very beginning before even a symbol data message is received
				{
					// Without a theme, the colors come from the grid's positive and negative value
					// styles. With a theme, they come from theme colors. Any change that is not
					// positive gets the negative color.
					if (!IsThemed)	// Color by ChangePT
						labelValChange.ForeColor = sData.Change > 0 ? Grid.stylePositiveValue.GetForeColor() : Grid.styleNegativeValue.GetForeColor();
					else
						labelValChange.ForeColor = sData.Change > 0 ? MTThemes.GetColor(Theme_Color.LayerItemFGActive) : MTThemes.GetColor(Theme_Color.LayerItemFGNegative);
				}
			}
			else
			{
				labelValChange.Text = sData.Change.ToString(PriceFormat, MTSettings.AppCulture);
				labelValChange.ForeColor = labelValPrevClose.ForeColor;
			}
			
			labelValOpen.Text = sData.Open.ToString(PriceFormat, MTSettings.AppCulture);
			labelValVWAP.Text = sData.VWAP.ToString(PriceFormat, MTSettings.AppCulture);
			labelValPrevClose.Text = sData.PrevClose.ToString(PriceFormat, MTSettings.AppCulture);
			labelValVolume.Text = sData.Volume.ToString(IntFormat, MTSettings.AppCulture);
			labelValHighLow.Text = String.Format("{0} / {1}",
			                                     sData.High.ToString(PriceFormat, MTSettings.AppCulture),
			                                     sData.Low.ToString(PriceFormat, MTSettings.AppCulture));
			// The high/low and exchange labels are right-aligned to the right edge of the volume
			// label.
			labelValHighLow.Left = labelValVolume.Right - labelValHighLow.Width;
			
			labelValExch.Text = sData.Exchange;
			labelValExch.Left = labelValVolume.Right - labelValExch.Width;
			
			LEDUpdater.UpdateLED(null, true);

			// When the LULD (high low details) or other structured Level1/Level2 data changed: Redraw Depth data.
			if (newSymbol)
			{
				// The depth refresh runs as a separate UI post. It checks IsClosed and IsDisposed
				// because the window may have closed before the post runs. Its exceptions are
				// logged and not rethrown.
				UIPost(delegate(object a) {
				       	if (IsClosed || IsDisposed)
				       		return;
				       	
				       	try {
				       		GetDepthData();
				       		RedrawDepth();
				       	} catch (Exception e) { 
				       		MTError.AddError(ErrorTypes.Error, Severities.High, MTErrorObj.Actions.Log, null, null, e); }
				},
				              null, MTErrorObj.Actions.Log);
			}
		}
		
		private void ClearQuote()
		{
			// Resets every quote label to "-". The column widths drop to 0 so that padding starts
			// over for the next symbol.
			string s = "-";
			labelValLast.Text = s;
			labelValChange.Text = s;
			labelValChange.ForeColor = Color.Transparent;
			labelValOpen.Text = s;
			LastPriceWidth = 0;
			LastVolWidth = 0;
			LastChangeWidth = 0;
			labelValPrevClose.Text = s;
			labelValVolume.Text = s;
			labelValHighLow.Text = s;
			// The NBBO row is built from these when the book is empty.
			L1Bid = L1Ask = 0;
			L1BidSize = L1AskSize = 0;
		}

		private void ClearGrid()
		{
			// All four arrays are swapped for empty ones in one locked step. Readers that take
			// localDataLock therefore never see a mix of old and new sides.
			lock (localDataLock)
			{
				BidItems = new L2Element[0];
				AskItems = new L2Element[0];
				AggBidItems = new L2Element[0];
				AggAskItems = new L2Element[0];
			}
			if (IsLoaded)
				RedrawDepth();
		}

		public MTDelayedAction DelayedActionResizeColumns
		{
			get {
				if (this._delayedActionResizeColumns == null)
				{
					// Lazy creation with a 1000 ms delay. Only the thread whose CompareExchange
					// stores its instance configures the sync context and error action. Any other
					// instance built in a race is discarded.
					if (null == Interlocked.CompareExchange<MTDelayedAction>(ref this._delayedActionResizeColumns, new MTDelayedAction(1000, "LevelIIWindow.DelayedActionResizeColumns", (string)null), null))
					{
						this._delayedActionResizeColumns.GetSyncContext = new Func<SynchronizationContext>(this.GetSyncContext);
						this._delayedActionResizeColumns.ErrorAction = MTErrorObj.Actions.Log;
					}
				}
				return(this._delayedActionResizeColumns);
			}
		}
		
		private Trans GetTransBid(int index)
		{
			lock (localDataLock)
			{
				// Returns null for any index outside TransBid instead of throwing.
				if (index < 0 || index >= TransBid.Count) return null;
				return TransBid[index];
			}
		}

		private Trans GetTransAsk(int index)
		{
			lock (localDataLock)
			{
				if (index < 0 || index >= TransAsk.Count) return null;
				return TransAsk[index];
			}
		}
		
		private void RedrawDepth(object dummy = null)
		{
			// Only requests a redraw. DelayedActionRedrawDepth later runs _redrawDepth, so many
			// calls in a short time end in one repaint.
			DelayedActionRedrawDepth.ActionDelayedRestart(_redrawDepth, false);
		}
		
		private void _redrawDepth()
		{
			if (IsClosed) return;

			if (Grid != null && Grid.Rows != null)
			{
				// The row count is changed under CellUpdateLock, so the grid's cell code sees a
				// count that matches its contents.
				lock (Grid.CellUpdateLock)
				{
					// Add at least one element, otherwise we crash if we don't have one.
					Grid.Rows.Count = 1 + Math.Max(BidItems .Length,
					                       AskItems .Length);
					
					// Columns are resized when the vertical scrollbar appears or disappears, or
					// when the nextColResizeTTL tick deadline has passed.
					if (_lastVertScScrollBarVisible != IsVertScrollBarVisible || nextColResizeTTL < DateTime.UtcNow.Ticks)
					{
						ResizeAllGridColumns(false);
					}
					Grid.Invalidate();
				}
				LEDUpdater.UpdateLED(null, true);
			}
			
			if (AggGrid != null)
			{
				lock (AggGrid.CellUpdateLock) {
					AggGrid.Invalidate();
					if (panGraph.Visible != ShowAggregateGraph)
					{
						panGraph.Visible = ShowAggregateGraph;
					}
					// The graph is redrawn together with the aggregate grid, so the two stay in
					// step.
					RedrawGraph();
				}
			}
		}

		private void RedrawGraph()
		{
			int width = 0, height = 0;
			try
			{
				width = this.panGraph.Width;
				height = this.panGraph.Height;
				
				// A zero-sized panel has nothing to draw.
				if (width == 0 || height == 0)
					return;
				
				const int sepWidth = 2;
				
				Bitmap im = AggGraph.Image as Bitmap;
				// New image needed when width or height changed
				if (im == null || im.Width != width || im.Height != height)
				{
					im = new Bitmap(width, height);
				}
				
				L2Element[] bItems = this.AggBidItems, aItems = this.AggAskItems;
				if (bItems == null)
				{
					bItems = new L2Element[0];
				}
				else
				{
					// Only the first four aggregate levels of each side are drawn.
					bItems = bItems.Take(4).ToArray();
				}
				if (aItems == null)
				{
					aItems = new L2Element[0];
				}
				else
				{
					aItems = aItems.Take(4).ToArray();
				}

				var bidLen = bItems.Sum(e => e.Size);
				var askLen = aItems.Sum(e => e.Size);
				var totLen = bidLen + askLen;
				using (Graphics g = Graphics.FromImage(im))
				{
					g.Clear(Color.Transparent);

					if (totLen > 0)
					{
						// Each level gets a width in proportion to its Size. With width 502, bid
						// sizes of 300 and ask sizes of 200, w is 1. The bids then fill 0 to 300,
						// the separator 300 to 302 and the asks 302 to 502.
						float w = (float)((width - sepWidth) / totLen);
						float x = 0;
						// Bids are drawn from the fourth level down to the first, so the best bid
						// ends up next to the separator, and the asks run outward from it.
						for (int i = bItems.Length - 1; i >= 0; i--)
						{
							var xNew = (float)(bItems[i].Size * w);
							g.FillRectangle(Paintbox.SolidBrush(GetRowLevelColor(bItems[i].ColorLevel)), x, 0, xNew, height);
							x += xNew;
						}
						
						g.FillRectangle(Paintbox.SolidBrush(Color.Black), x, 0, sepWidth, height);
						x += sepWidth;
						
						for (int i = 0; i < aItems.Length; i++)
						{
							var xNew = (float)(aItems[i].Size * w);
							g.FillRectangle(Paintbox.SolidBrush(GetRowLevelColor(aItems[i].ColorLevel)), x, 0, xNew, height);
							x += xNew;
						}
					}
				}
				
				AggGraph.Image = im;
			}
			catch (Exception e)
			{
				ErrorTypes errType = ErrorTypes.Error;
				Severities severity = Severities.High;
				Actions action = Actions.Log;
				// The panel size is added to the logged error.
				string addMess = String.Format("width={0}, height={1}", width, height);
				MTError.AddError(errType, severity, action, null, null, e, addMess);
			}
		}

		public MTDelayedAction DelayedActionFontChange
		{
			get {
				if (this._delayedActionFontChange == null)
				{
					// Lazy creation with a 200 ms delay, using the same CompareExchange pattern as
					// DelayedActionResizeColumns.
					if (null == Interlocked.CompareExchange<MTDelayedAction>(ref this._delayedActionFontChange, new MTDelayedAction(200, "LevelIIWindow.DelayedActionFontChange", (string)null), null))
					{
						this._delayedActionFontChange.GetSyncContext = new Func<SynchronizationContext>(this.GetSyncContext);
						this._delayedActionFontChange.ErrorAction = MTErrorObj.Actions.Log;
					}
				}
				return(this._delayedActionFontChange);
			}
		}
		
		private void GridFontChange(float ChangeAmount, bool sync = false)
		{
			// The increase is added at once, so several quick calls add up before the delayed
			// action applies the total.
			this.FontSizeIncrease += ChangeAmount;	
			Action a = delegate {
				
				// Grid.FontSizeChange may adjust the value, and that result is what the other
				// controls use.
				FontSizeIncrease = Grid.FontSizeChange(FontSizeIncrease);
				AggGrid.FontSizeChange(FontSizeIncrease);
				LevelIFontChange(FontSizeIncrease);
				qtyPanel.Font = new Font(qtyPanel.Font.FontFamily, FontSizeIncrease + BaseFontSize);
				qtyPanel.UpdateTabs(true);
				var tradeUC = TradeUC;
				if (tradeUC != null)
					tradeUC.ChangeFontSize(BaseFontSize + FontSizeIncrease);
				_tickLookup.Clear();
				SaveView();
				UpdateDisplayFormats();
				PopulateColumns();
				if (this.IsLoaded)
					RedrawDepth();
			};
			
			// With sync set, the change runs at once on the caller's thread. Otherwise it is
			// handed to DelayedActionFontChange.
			if (sync)
				a();
			else
				this.DelayedActionFontChange.ActionDelayedRestart(a, false);
		}
		
		private float LevelIFontChange(float ChangeAmount)
		{
			// ChangeAmount was changed
			float proposedFontSize = ChangeAmount + BaseFontSize;
			// Fix out of bounds - returns the only valid font size
			// Note: in the config file a font size increase value is saved
			if (proposedFontSize < 6 || proposedFontSize > 40)
				return FontSizeOffset;
					
			float newProposedFontSize = proposedFontSize;		// new value out of bounds allowed for proper font height estimation
			FontSizeOffset = ChangeAmount;						// Valid font size offset set

			// Fix proposedFontSize to [5,40] range
			proposedFontSize = Math.Max(5, proposedFontSize);
			proposedFontSize = Math.Min(40, proposedFontSize);
			
			// Fix resulting ChangeAmount too
			ChangeAmount = proposedFontSize - BaseFontSize;
						
			newProposedFontSize = Math.Max(5, newProposedFontSize);
			newProposedFontSize = Math.Min(40, newProposedFontSize);
			
			// Fonts
			Font fonts = Paintbox.Font(labelLast.Font, proposedFontSize);
			Font fontv = Paintbox.Font(labelValLast.Font, newProposedFontSize);
			int hs = 0, hv = 0;
			// Each row height is the measured height of "W" plus BaseFontPadding and 0.05,
			// truncated to whole pixels.
			hs += (int)("W".Measure(fonts).Height + BaseFontPadding + 0.05);	// Some arbitrary padding may add one more pixel
			hv += (int)("W".Measure(fontv).Height + BaseFontPadding + 0.05);
			
			labelLast.Font = fonts;
			labelChange.Font = fonts;
			labelOpen.Font = fonts;
			labelPrevClose.Font = fonts;
			labelVolume.Font = fonts;
			labelHighLow.Font = fonts;
			labelVWAP.Font = fonts;
			labelExch.Font = fonts;
			labelPosQTY.Font = fonts;
			labelPosPAID.Font = fonts;

			labelLast.Height = hs;
			labelChange.Height = hs;
			labelHighLow.Height = hs;
			labelOpen.Height = hs;
			labelPrevClose.Height = hs;
			labelVolume.Height = hs;
			labelVWAP.Height = hs;
			labelExch.Height = hs;
			labelPosQTY.Height = hs;
			labelPosPAID.Height = hs;

			
			labelValLast.Font = fontv;
			labelValChange.Font = fontv;
			labelValOpen.Font = fontv;
			labelValPrevClose.Font = fontv;
			labelValVolume.Font = fontv;
			labelValHighLow.Font = fontv;
			labelValVWAP.Font = fontv;
			labelValExch.Font = fontv;
			labelValPosQTY.Font = fontv;
			labelValPosPAID.Font = fontv;

			labelValLast.Height = hv;
			labelValChange.Height = hv;
			labelValOpen.Height = hv;
			labelValPrevClose.Height = hv;
			labelValVolume.Height = hv;
			labelValHighLow.Height = hv;
			labelValVWAP.Height = hv;
			labelValExch.Height = hv;
			labelValPosQTY.Height = hv;
			labelValPosPAID.Height = hv;

			int space = 2;
			// The caption rows stack with 2 pixels between them. Each value label shares a top
			// with its caption row.
			labelChange.Top = labelLast.Top + hs + space;
			labelOpen.Top = labelChange.Top + hs + space;

			labelVolume.Top = labelLast.Top + hs + space;
			labelHighLow.Top = labelChange.Top + hs + space;
			
			labelValLast.Top = labelValPrevClose.Top = labelLast.Top;
			labelValChange.Top = labelValVolume.Top = labelChange.Top;
			labelValOpen.Top = labelValHighLow.Top = labelOpen.Top;
			
			// Update height of LevelI according to visible rows.
			UpdateL1Height();

			Invalidate();
			
			return ChangeAmount;
		}
		
		public void UpdateL1Height ()
		{
			// The high/low row height is used as the height of each optional row.
			this.L1RowHeight = labelValHighLow.Height;
			int vis = 0;
			// The position row is shown only when both ShowPositionInfo and TradingEnabled are
			// set. The VWAP/exchange row below it moves up when the position row is hidden.
			if (ShowPositionInfo && TradingEnabled)
			{
				vis += this.L1RowHeight;
				labelValPosQTY.Visible = true;
				labelPosQTY.Visible = true;
				labelValPosPAID.Visible = true;
				labelPosPAID.Visible = true;
				labelValPosQTY.Top = labelValHighLow.Top + vis;
				labelPosQTY.Top = labelValHighLow.Top + vis;
				labelValPosPAID.Top = labelValHighLow.Top + vis;
				labelPosPAID.Top = labelValHighLow.Top + vis;
			}
			else
			{
				labelValPosQTY.Visible = false;
				labelPosQTY.Visible = false;
				labelValPosPAID.Visible = false;
				labelPosPAID.Visible = false;
			}
			if (ShowVWAPExchangeRow)
			{
				vis += this.L1RowHeight;
				labelValVWAP.Visible = true;
				labelVWAP.Visible = true;
				labelValExch.Visible = true;
				labelExch.Visible = true;
				labelValVWAP.Top = labelValHighLow.Top + vis;
				labelVWAP.Top = labelValHighLow.Top + vis;
				labelValExch.Top = labelValHighLow.Top + vis;
				labelExch.Top = labelValHighLow.Top + vis;
			}
			else
			{
				labelValVWAP.Visible = false;
				labelVWAP.Visible = false;
				labelValExch.Visible = false;
				labelExch.Visible = false;
			}

			// With the high/low row at top 40 and height 18, both optional rows shown and
			// LevelIHeightPadding at 2, the Level 1 panel becomes 40 + 18 + 36 + 2 = 96 pixels
			// high.
			int h = labelValHighLow.Top + labelValHighLow.Height + vis + LevelIHeightPadding;
			splitLevel1.Height = h;
		}
		

		public float FontSizeOffset { get; private set; }

		public float BaseFontSize {
			get {
				// On the first read, this captures labelLast's font size and the label's height
				// beyond its measured "W" height as padding. It also sets LevelIHeightPadding to
				// 2. Later reads keep these values until something sets the size again.
				if (_baseFontSize == 0)
				{
					this._baseFontSize = this.labelLast.Font.SizeInPoints;
					float h = 0;
					h = "W".Measure(this.labelLast.Font).Height;
					_baseFontPadding = this.labelLast.Height - h;
					LevelIHeightPadding = 2;
				}
				return _baseFontSize;
			}
			private set {
				_baseFontSize = value;
			}
		}
		
		public float BaseFontPadding
		{
			// Stays at its initial value until BaseFontSize has been read once.
			get { return _baseFontPadding; }
		}
	}

}
