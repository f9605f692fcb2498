/*
 * Ties the option chain window's three side-by-side grids (left, center, right) to the current
 * chain strategy. The chain properties store each setting in a backing field and also push it into
 * CurrentChainStrategy. The center grid's dynamic cells are computed from the symbol data of the
 * left and right rows at the same index. Bid and ask values are kept per row in CenterValLookup so
 * that up or down ticks can pick a cell style, and _updateCell keeps those records current for
 * rows that are scrolled out of view. Recalculation goes through delayed actions that copy
 * underlying quotes into the chain, call Recalc and repopulate rows. Layout code sizes the center
 * columns first, then splits the remaining width evenly between the side panels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;
using C1.Win.C1Themes;
using C1.Win.C1Command;
using C1.C1Zip;
using Newtonsoft.Json.Linq;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {




        /// <summary>
        /// The setter writes the backing field and CurrentChainStrategy.StrikeRange together. The
        /// getter reads only the field, so a value set straight on the strategy is not seen here.
        /// </summary>
        private OptionStrikeRange ChainStrikeRange
        {
            get { return _chainStrikeRange; }
            set
            {
                _chainStrikeRange = value;
                CurrentChainStrategy.StrikeRange = value;
            }
        }

        private decimal ChainStrikeValue
        {
            get { return _chainStrikeValue; }
            set
            {
                _chainStrikeValue = value;
                CurrentChainStrategy.StrikeValue = value;
            }
        }

        private OptionExpirationType ChainExpirationType
        {
            get { return _chainExpirationType; }
            set
            {
                _chainExpirationType = value;
                CurrentChainStrategy.ExpirationType = value;
            }
        }

        private DateTime ChainExpirationValue
        {
            get { return _chainExpirationValue; }
            set
            {
                // A real date (above MinValue) that falls before today's date, taken as UTC
                // shifted back four hours, counts as expired. It switches the type to All and
                // clears the value to MinValue. For example, at 02:00 UTC the reference date is
                // the previous day, so an expiration on that previous day is still kept. MinValue
                // itself passes through unchanged.
                if (value > DateTime.MinValue && (value < DateTime.UtcNow.AddHours(-4).Date))
                {
                    // This goes through the property, so All also reaches
                    // CurrentChainStrategy.ExpirationType.
                    ChainExpirationType = OptionExpirationType.All;
                    _chainExpirationValue = DateTime.MinValue;
                }
                else
                    _chainExpirationValue = value;

                // The strategy receives the stored value, which may be the reset MinValue rather
                // than the value passed in.
                CurrentChainStrategy.ExpirationValue = _chainExpirationValue;
            }
        }

        private OptionExpirationType ChainExpirationType2
        {
            get { return _chainExpirationType2; }
            set
            {
                _chainExpirationType2 = value;
                CurrentChainStrategy.ExpirationType2 = value;
            }
        }

        /// <summary>
        /// Unlike ChainExpirationValue, this second expiration is stored and forwarded with no
        /// past-date check.
        /// </summary>
        private DateTime ChainExpirationValue2
        {
            get { return _chainExpirationValue2; }
            set
            {
                _chainExpirationValue2 = value;
                CurrentChainStrategy.ExpirationValue2 = value;
            }
        }

        private decimal ChainSpreadValue
        {
            get { return _chainSpreadValue; }
            set
            {
                _chainSpreadValue = value;
                CurrentChainStrategy.SpreadValue = value;
            }
        }

        /// <summary>
        /// This setter and ChainIncludeWeeklies are public, but they follow the same pattern:
        /// backing field plus the matching strategy flag.
        /// </summary>
        public bool ChainIncludeNSOptions
        {
            get { return _chainIncludeNSOptions; }
            set
            {
                _chainIncludeNSOptions = value;
                CurrentChainStrategy.IncludeNSOptions = value;
            }
        }

        public bool ChainIncludeWeeklies
        {
            get { return _chainIncludeWeeklies; }
            set
            {
                _chainIncludeWeeklies = value;
                CurrentChainStrategy.IncludeWeeklies = value;
            }
        }




        #region Timeframe

        /// <summary>
        /// Holds the center panel's target width in pixels. ResizeCenter sets it and ResizePanels
        /// reads it to work out the side panel widths.
        /// </summary>
        private int SplitPanelCenterWidth
        {
            get { return _splitPanelCenterWidth; }
            set { _splitPanelCenterWidth = value; }
        }
        #endregion

        /// <summary>
        /// The menu is created on first access with one placeholder item. Each Opening event passes
        /// the menu to PopulateTimeframeMenu, and every read of the property returns the result of
        /// SkinIt.
        /// </summary>
        public MTThemedContextMenu TimeframeMenu
        {
            get
            {
                if (_timeframeMenu == null)
                {
                    _timeframeMenu = new MTThemedContextMenu();
                    _timeframeMenu.Opening += (sender, e) => PopulateTimeframeMenu(TimeframeMenu);
                    _timeframeMenu.Items.Add(new ToolStripMenuItem());
                }
                return _timeframeMenu.SkinIt();
            }
        }

        /// <summary>
        /// Acts only on whole-row updates (col is null) and only when the strategy has dynamic
        /// center columns, and it always returns false. It invalidates the matching center row so
        /// it repaints. For rows above TopRow or below a nonzero BottomRow, it recomputes bid and
        /// ask into an existing lookup record. A row that has never been drawn has no record and is
        /// skipped.
        /// </summary>
        protected bool _updateCell(QuoteRowManager QRM, Column col)
        {
            if (col != null || CurrentChainStrategy.GetNumCenterColumnsDynamic() == 0)
                return false;

            if (QRM.Row.Index < CenterGrid.Rows.Count)
                CenterGrid.Rows[QRM.Row.Index].Invalidate();

            if (QRM.Row.Index < CenterGrid.TopRow ||
                (CenterGrid.BottomRow > 0 && QRM.Row.Index > CenterGrid.BottomRow))
            {
                LookupRec lrec = null;
                if (CenterValLookup.TryGetValue(QRM.Row.Index, out lrec))
                {
                    double Bid, Ask;
                    if (GetCenterBidAsk(QRM.Row.Index, out Bid, out Ask))
                    {
                        lrec.SetBid(Bid);
                        lrec.SetAsk(Ask);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Columns below the static center count are left to default drawing. The first dynamic
        /// column is the bid and every later column is the ask, with values computed from the left
        /// and right rows at the same index. A value of 0 shows as "-". The handler always returns
        /// false after setting e.Text.
        /// </summary>
        protected bool _ownerDrawCellCenter(object sender, OwnerDrawCellEventArgs e)
        {
            int CenterNum1 = CurrentChainStrategy.GetNumCenterColumnsStatic();
            if (e.Col < CenterNum1)
                return false;

            QuoteRowManager QRMLeft = LeftGrid.Rows.Count <= e.Row ? null : LeftGrid.Rows[e.Row].UserData as QuoteRowManager;
            QuoteRowManager QRMRight = RightGrid.Rows.Count <= e.Row ? null : RightGrid.Rows[e.Row].UserData as QuoteRowManager;
            SymbolData sd1 = QRMLeft == null ? null : QRMLeft.SymbolData;
            SymbolData sd2 = QRMRight == null ? null : QRMRight.SymbolData;
            if (sd1 == null && sd2 == null)
                return false;

            double value = CurrentChainStrategy.GetCenterDynamicValue(e.Col, sd1, sd2);

            string strValue = null;
            strValue = value == 0 ? "-" : value.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);

            // Measuring passes (auto-sizing) do not touch the lookup, so only real paints move the
            // bid and ask ticks.
            if (!e.Measuring)
            {
                LookupRec lrec = null;
                bool alreadyExists = false;
                if (CenterValLookup.TryGetValue(e.Row, out lrec))
                {
                    alreadyExists = true;
                }
                else
                {
                    lrec = new LookupRec();
                }

                char newTick = ' ';
                // For example, with 2 static columns, column 2 is the bid and column 3 the ask.
                // This matches the CenterNum1 and CenterNum1 + 1 used by GetCenterBidAsk.
                if (e.Col == CenterNum1)
                {
                    lrec.SetBid(value);
                    newTick = lrec.BidTick;
                }
                else
                {
                    lrec.SetAsk(value);
                    newTick = lrec.AskTick;
                }

                // A 'D' tick from the record selects StyleBidAskLo and a 'U' tick selects
                // StyleBidAskHi. Any other tick leaves the style unchanged.
                if (newTick == 'D')
                    e.Style = CenterGrid.StyleBidAskLo;
                else if (newTick == 'U')
                    e.Style = CenterGrid.StyleBidAskHi;

                // A record is added only after the row's first real paint. From then on,
                // _updateCell can also keep it current while the row is off screen.
                if (!alreadyExists)
                {
                    CenterValLookup.Add(e.Row, lrec);
                }
            }

            e.Text = strValue;
            return false;
        }

        /// <summary>
        /// Reformats volatility and Greek cells that have text on non-fixed, non-node rows. The
        /// text is parsed with a fallback of 0d and reformatted with NiceFormat, and true is
        /// returned only in that case. Every other column or row returns false.
        /// </summary>
        protected bool _ownerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            BaseGrid grid1 = sender as BaseGrid;
            if (e.Row < grid1.Rows.Fixed)
                return false;

            string colName = grid1.Cols[e.Col].Name;
            switch (colName)
            {
                case "VOLATILITY":
                case "DELTA":
                case "GAMMA":
                case "THETA":
                case "VEGA":
                case "RHO":
                    if (!String.IsNullOrWhiteSpace(e.Text)
                        && !grid1.Rows[e.Row].IsNode)
                    {
                        e.Text = (e.Text.TryParse(0d)).NiceFormat(null, false);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns false with both outputs 0 when there are no dynamic center columns. Otherwise it
        /// computes the same bid and ask values the owner-draw would, and returns true even when
        /// neither side grid has a row at that index.
        /// </summary>
        private bool GetCenterBidAsk(int row, out double bid, out double ask)
        {
            bid = 0;
            ask = 0;

            int CenterNum = CurrentChainStrategy.GetNumCenterColumnsDynamic();
            if (CenterNum == 0)
                return false;

            QuoteRowManager QRMLeft = LeftGrid.Rows.Count <= row ? null : LeftGrid.Rows[row].UserData as QuoteRowManager;
            QuoteRowManager QRMRight = RightGrid.Rows.Count <= row ? null : RightGrid.Rows[row].UserData as QuoteRowManager;
            SymbolData sd1 = QRMLeft == null ? null : QRMLeft.SymbolData;
            SymbolData sd2 = QRMRight == null ? null : QRMRight.SymbolData;

            int CenterNum1 =  CurrentChainStrategy.GetNumCenterColumnsStatic();
            bid = CurrentChainStrategy.GetCenterDynamicValue(CenterNum1, sd1, sd2);
            ask = CurrentChainStrategy.GetCenterDynamicValue(CenterNum1 + 1, sd1, sd2);

            return true;
        }

        protected List<MTSymbol> _getStreamingSymbolsLeft()
        {
            return _getStreamingSymbols(LeftGridUC);
        }

        protected List<MTSymbol> _getStreamingSymbolsRight()
        {
            return _getStreamingSymbols(RightGridUC);
        }

        /// <summary>
        /// Collects the distinct symbols of the rows in the visible range, extended
        /// GROUP_COUNTER_INC rows below BottomRow. Rows in collapsed nodes and rows that
        /// IsSymbolRow rejects are skipped. It returns null when the window is closed or disposed,
        /// or when an exception is logged.
        /// </summary>
        protected List<MTSymbol> _getStreamingSymbols(BaseQuoteGridUC gridUC)
        {
            try
            {
                if (this.IsClosed || this.IsDisposed)
                    return null;

                var top = gridUC.Grid.TopRow;
                // A grid with zero height gets bottom 0, so only rows from TopRow up to row 0 can
                // qualify.
                var bottom = gridUC.Grid.Height == 0 ? 0 : gridUC.Grid.BottomRow + GROUP_COUNTER_INC;

                if (MTLogging.Level(GROUP_COUNTER_INC) && MTSettings.IsDeveloper)
                    Trace.WriteLine(string.Format("OptionChainWindow._getStreamingSymbols ({0}) top={1}, bottom={2}, total={3}", StrSymbol, top, bottom, gridUC.Grid.Rows.Count));

                List<MTSymbol> list = gridUC.Grid.Rows.Cast<Row>()
                    .Where(r => r.UserData is QuoteRowManager && r.Index >= top && r.Index <= bottom && !r.Node.Collapsed && (gridUC.IsSymbolRow(r)))
                    .Select(r => (r.UserData as QuoteRowManager).mtSymbol)
                    .Distinct()
                    .ToList();

                return list;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"BaseQuoteGrid.GetMTSymbolList - ERROR: {e.Message}", null, e, "GRID");
            }
            return null;
        }

        #region Start Processes


        #endregion

        #region Private Recalc Strategy

        /// <summary>
        /// The work is queued through DelayedActionPopulate. The side is written into the strategy
        /// before StrategyRecalc so the recalc uses the current ChainSide. The UI side update is
        /// posted to the UI thread, and rows are repopulated last.
        /// </summary>
        private void RecalcPopulate()
        {
            DelayedActionPopulate.ActionDelayedRestart(() =>
            {
                CurrentChainStrategy.Side = ChainSide;

                UIPost((a) => UpdateSide());

                StrategyRecalc(CurrentChainStrategy);

                PopulateRowsAsync();
            }
            );
        }


        /// <summary>
        /// A full call (PriceOnly false) recalculates immediately and does not repopulate. A
        /// PriceOnly call recalculates only when the last price has left the band recorded at the
        /// previous recalc, then repopulates after the recalc.
        /// </summary>
        private void StrategyRecalc(OptionChainStrategy strategy, bool PriceOnly = false)
        {
            if (strategy == null || strategy.Chain == null)
                return;

            Action<bool> code = (Repopoulate) =>
            {
                if (strategy == null || strategy.Chain == null)
                    return;

                // Zero bid, ask or last values are skipped, so the chain keeps its previous
                // underlying values instead of taking a zero.
                if (quotePanel.CurrentSymData != null)
                {
                    if (quotePanel.CurrentSymData.Bid != 0)
                        strategy.Chain.UnderlyingBid = quotePanel.CurrentSymData.Bid;
                    if (quotePanel.CurrentSymData.Ask != 0)
                        strategy.Chain.UnderlyingAsk = quotePanel.CurrentSymData.Ask;

                    if (quotePanel.CurrentSymData.Last != 0)
                    {
                        strategy.Chain.UnderlyingPrice = quotePanel.CurrentSymData.Last;
                        strategy.Chain.UnderlyingPriceDate = quotePanel.CurrentSymData.TimeStamp;
                    }
                }

                strategy.Recalc();

                // These fields record the symbol and the band around the underlying price that a
                // later PriceOnly call compares against.
                lastRecalcSymbol = strategy.Chain.Symbol;
                lastRecalcUnderlyingPrice = strategy.Chain.UnderlyingPrice;
                lastRecalcNextPrice = Convert.ToDouble(strategy.Chain.GetNextStrike(Convert.ToDecimal(lastRecalcUnderlyingPrice)));
                lastRecalcPrevPrice = Convert.ToDouble(strategy.Chain.GetPrevStrike(Convert.ToDecimal(lastRecalcUnderlyingPrice)));

                if (Repopoulate)
                {
                    if (MTLogging.Level(GROUP_COUNTER_INC))
                        Trace.WriteLine(string.Format("OPTIONCHAINWINDOW - Finished Strategy Recalc for {0} UnderlyingPrice={1}", CurrentChain?.Symbol, CurrentChain?.UnderlyingPrice));

                    PopulateRowsAsync(false, false, true);
                }
            };

            if (PriceOnly)
            {
                // PriceOnly does nothing until a recalc has run for the chain's current symbol,
                // because the band belongs to that symbol.
                if (quotePanel.CurrentSymData == null || lastRecalcSymbol != strategy.Chain.Symbol)
                    return;

                // For example, if GetPrevStrike and GetNextStrike returned 100 and 105 at the last
                // recalc, a last price of 99.5 or 105 triggers a delayed recalc, while 104.9 does
                // not.
                if (quotePanel.CurrentSymData.Last < lastRecalcPrevPrice || quotePanel.CurrentSymData.Last >= lastRecalcNextPrice)
                    DelayedActionPriceRecalc.ActionDelayedRestart(() => code.Invoke(true));
            }
            else
                code.Invoke(false);
        }

        #endregion

        #region Tooltips

        /// <summary>
        /// Builds identical body text for the grow and shrink tooltips from the left grid's font.
        /// "#0.##" turns 9.25 into "9.25" and 9 into "9". A nonzero increase adds a signed suffix,
        /// so 1.5 gives "9 (+1.5)". When the increase is zero, the suffix is null and appends
        /// nothing.
        /// </summary>
        private void UpdateFontTootips()
        {
            var fontSizeBase = LeftGridUC.CurrentFontSize.ToString("#0.##");
            string fontSizeNew = null;
            if (LeftGridUC.FontSizeIncrease != 0)
                fontSizeNew = " (" + LeftGridUC.FontSizeIncrease.ToString("+#0.##;-#0.##") + ")";

            StringBuilder sb = new StringBuilder();

            sb.Append("<table><tr><td><parm><image name=\"QUOTE_FONT32x32_GROW\"></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table>" +
                      "<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + fontSizeBase + fontSizeNew);
            sb.Append("</parm></div>" +
                      "<parm></parm><table><tr>" +
                      "  <td><parm><image name=\"LEFTMOUSE\"></parm></td>" +
                      "  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = sb.ToString();

            // The same builder is cleared and reused for the shrink button's tooltip.
            sb.Clear();

            sb.Append("<table><tr><td><parm><image name=\"QUOTE_FONT32x32_SHRINK\"></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table>" +
                      "<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + fontSizeBase + fontSizeNew);
            sb.Append("</parm></div>" +
                      "<parm></parm><table><tr>" +
                      "  <td><parm><image name=\"LEFTMOUSE\"></parm></td>" +
                      "  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sb.ToString();
        }

        #endregion

        /// <summary>
        /// Each grid's style string is captured only on the first call. For a non-theme style, the
        /// three grids are excluded from theming, set to the mapped FlexGrid style, switched to
        /// Custom and have the captured styles reapplied. For a theme style, the exclusion list is
        /// emptied and the grids are only set to Custom.
        /// </summary>
        protected override void OnBeforeChangingVisualStyle(VisualStyle NewStyle)
        {
            if (OldGridStylesLeft == null)
                OldGridStylesLeft = LeftGrid.Styles.BuildString(true);

            if (OldGridStylesRight == null)
                OldGridStylesRight = RightGrid.Styles.BuildString(true);

            if (OldGridStylesCenter == null)
                OldGridStylesCenter = CenterGrid.Styles.BuildString(true);

            if (!MTRibbonForm.IsTheme(NewStyle))
            {
                base.ExcludedFromTheme = new List<string>() { "LeftGrid", "RightGrid", "CenterGrid" };

                LeftGrid.VisualStyle = MTRibbonForm.FlexGridVisualStyle(NewStyle);
                LeftGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                LeftGrid.Styles.ParseString(OldGridStylesLeft);
                RightGrid.VisualStyle = MTRibbonForm.FlexGridVisualStyle(NewStyle);
                RightGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                RightGrid.Styles.ParseString(OldGridStylesRight);
                CenterGrid.VisualStyle = MTRibbonForm.FlexGridVisualStyle(NewStyle);
                CenterGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                CenterGrid.Styles.ParseString(OldGridStylesCenter);
            }
            else
            {
                base.ExcludedFromTheme = new List<string>() { };

                LeftGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                RightGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                CenterGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            }
        }

        /// <summary>
        /// After the base theme change, each grid's color scheme is reapplied from its own
        /// ColorSchemeID. The first ribbon callback returns a different value for the two font
        /// buttons and the expand and collapse buttons than for all other items.
        /// </summary>
        protected override void OnVisualThemeChanged(VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);

            SetColorScheme(LeftGrid.ColorSchemeID);
            SetColorScheme(RightGrid.ColorSchemeID);
            SetColorScheme(CenterGrid.ColorSchemeID);

            UpdateRibbonItems((theme, item) => (item == ribBtFontGrow || item == ribBtFontShrink || item == ribExpand || item == ribCollapse) ? 0.99 : 0, (theme, item) => 0);

            LEDHost.BackColor = Color.Transparent;
            LEDPicStatus.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Each visible column is auto-sized over rows 0 to at most 100, with a floor of 40 pixels,
        /// and the total has a floor of 35. For example, columns auto-sized to 30 and 55 give 40 +
        /// 55 = 95. Panels are resized only if the stored width differs by more than 2 pixels, or
        /// if ResizePanels has set _resizePanelsBypassed.
        /// </summary>
        private void ResizeCenter()
        {
            var WidthTotal = 0;

            var lastColPos = Math.Min(100, CenterGrid.Rows.Count - 1);

            foreach (C1.Win.C1FlexGrid.Column col in CenterGrid.Cols)
            {
                if (!col.Visible)
                    continue;

                CenterGrid.AutoSizeCols(0, col.Index, lastColPos, col.Index, 1, AutoSizeFlags.SameSize);
                col.Width = System.Math.Max(col.Width, 40);

                WidthTotal += col.Width;
            }

            WidthTotal = Math.Max(WidthTotal, 35);

            if (_resizePanelsBypassed || Math.Abs(SplitPanelCenterWidth - WidthTotal) > 2)
            {
                SplitPanelCenterWidth = WidthTotal;
                ResizePanels();
            }
        }

        /// <summary>
        /// Gives the center panel SplitPanelCenterWidth and splits the rest evenly among the side
        /// panels that exist. For example, with left 300, center 100 and right 300, the total is
        /// 700. A center target of 120 gives side width (700 - 120) / 2 = 290. With no side panels,
        /// it sets _resizePanelsBypassed and returns.
        /// </summary>
        private void ResizePanels()
        {
            int PanelCount = 0;
            bool HasLeft = CurrentChainStrategy.HasLeft;
            bool HasRight = CurrentChainStrategy.HasRight;

            if (HasLeft) PanelCount++;
            if (HasRight) PanelCount++;
            if (PanelCount == 0)
            {
                _resizePanelsBypassed = true;
                return;
            }

            int WidthTotal = (HasLeft ? splitPanelLeft.Width : 0) + (HasRight ? splitPanelRight.Width : 0) + splitPanelCenter.Width;
            int SidePanelWidth = (WidthTotal - SplitPanelCenterWidth) / PanelCount;

            // When the center grid has exactly one non-fixed column, the last fixed column is
            // stretched to the center panel's width. This is done again after layout.
            if (CenterGridUC.Grid.Cols.Fixed == CenterGridUC.Grid.Cols.Count - 1)
                CenterGridUC.Grid.Cols[CenterGridUC.Grid.Cols.Fixed - 1].Width = splitPanelCenter.Width;

            if (Math.Abs(splitPanelRight.Width - SidePanelWidth) <= 1) // filter recursion
                return;

            // Layout is suspended on every panel and the form so the ratio changes land together.
            // The finally block resumes all of them, runs one PerformLayout and copies the panel
            // widths onto the grid controls, even if a ratio assignment throws.
            splitPanel.SuspendLayout();
            splitPanelLeft.SuspendLayout();
            splitPanelCenter.SuspendLayout();
            splitPanelRight.SuspendLayout();
            SuspendLayout();

            try
            {
                if (HasLeft)
                {
                    // Each SizeRatio is a percentage of the width still left after the panels
                    // before it. Continuing the example, the left ratio is 290 * 100 / 700 ≈ 41.4.
                    // The center ratio is then 120 * 100 / 410 ≈ 29.3, and the right panel takes
                    // 100 percent of what remains.
                    splitPanelLeft.SizeRatio = SidePanelWidth * 100.0d / WidthTotal;
                    WidthTotal -= SidePanelWidth;
                }

                splitPanelCenter.SizeRatio = SplitPanelCenterWidth * 100.0d / WidthTotal;
                WidthTotal -= SplitPanelCenterWidth;

                splitPanelRight.SizeRatio = 100;

                // After the ratios are applied, the first visible panel's ratio is reset and its
                // pixel width set directly.
                if (HasLeft)
                {
                    splitPanelLeft.ResetSizeRatio();
                    splitPanelLeft.Width = SidePanelWidth;
                }
                else
                {
                    splitPanelCenter.ResetSizeRatio();
                    splitPanelCenter.Width = SplitPanelCenterWidth;
                }
            }
            finally
            {
                splitPanel.ResumeLayout(false);
                splitPanelLeft.ResumeLayout(false);
                splitPanelCenter.ResumeLayout(false);
                splitPanelRight.ResumeLayout(false);
                ResumeLayout(false);
                PerformLayout();
                LeftGridUC.Width = splitPanelLeft.Width;
                CenterGridUC.Width = splitPanelCenter.Width;
                RightGridUC.Width = splitPanelRight.Width;
                if (CenterGridUC.Grid.Cols.Fixed == CenterGridUC.Grid.Cols.Count - 1)
                    CenterGridUC.Grid.Cols[CenterGridUC.Grid.Cols.Fixed - 1].Width = CenterGridUC.Width;
            }
        }

        #region Clear / Populate Grid


        /// <summary>
        /// Drops the chain and installs a strategy built from a null chain. It then repopulates
        /// synchronously rather than through PopulateRowsAsync, so the grids are emptied at once.
        /// </summary>
        private void Clear()
        {
            CurrentChain = null;
            CurrentChainStrategy = new OptionChainStrategy(null);
            PopulateRowsSync(true);
        }


        #endregion
        #region Data Status Fault Bar



        /// <summary>
        /// StatusClickTarget is cleared at once on the calling thread, so a caller wanting a
        /// clickable status must set it after this call. Text and color are applied later on the UI
        /// thread. The first posted update captures the original color, so non-error statuses
        /// restore it.
        /// </summary>
        private void SetStatus(string statusValue, bool IsError = false)
        {
            if (MTLogging.Level(GROUP_COUNTER_INC))
                Trace.WriteLine(string.Format("OptionChainWindow.SetStatus: IsError={0} statusValue: {1}", IsError, statusValue));

            StatusClickTarget = null;

            UIPost((a) =>
            {
                if (this.IsClosed || this.IsDisposed)
                    return;

                if (InitialStatusColor == Color.Empty)
                    InitialStatusColor = ribStatusText.ForeColorOuter;

                ribStatusText.Text = statusValue;

                if (IsError)
                    ribStatusText.ForeColorOuter = System.Drawing.Color.OrangeRed;
                else
                    ribStatusText.ForeColorOuter = InitialStatusColor;
            });
        }

        #endregion

        #region Public Actions

        /// <summary>
        /// Only the "CONFIGURE" target opens the option chain sources settings. A null or any other
        /// target does nothing.
        /// </summary>
        private void RibStatusText_Click(object sender, EventArgs e)
        {

            switch (StatusClickTarget)
            {

                case "CONFIGURE":
                    MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesOptionChains), null);
                    break;
            }
        }




        /// <summary>
        /// Checks the window's own symbol by exact, case-sensitive string equality before asking
        /// the strategy.
        /// </summary>
        public bool HasSymbol(string searchSymbol)
        {
            if (this.StrSymbol == searchSymbol)
                return true;

            return CurrentChainStrategy.HasSymbol(searchSymbol);
        }

        #endregion


        #region Column Layout

        /// <summary>
        /// The second DefaultExt assignment replaces the first, so "OptChainColLayout" is the
        /// extension added. The initial directory is set only while FileDlgFirstTime is true, which
        /// a successful save clears.
        /// </summary>
        private void SaveColLayout()
        {
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.DefaultExt = "layout";
                saveFileDialog1.AddExtension = true;
                saveFileDialog1.DefaultExt = "OptChainColLayout";
                saveFileDialog1.Filter = string.Format("Option Chain Column Layouts (*.{0})|*.{0}|All files (*.*)|*.*", "OptChainColLayout");
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = false;
                saveFileDialog1.OverwritePrompt = true;

                if (MTSettings.FileDlgFirstTime)
                {
                    saveFileDialog1.InitialDirectory = MTSettings.UserSavePath;
                }

                DialogResult Result = DialogResult.Cancel;
                // Other windows are disabled while the dialog is open and re-enabled in the
                // finally block, even if ShowDialog throws.
                MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, false, false, false);
                try
                {
                    this.BringToFrontSafe(false, false, false, false);
                    Result = saveFileDialog1.ShowDialog();
                }
                finally
                {
                    MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, true, false, false);
                }

                if (Result == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false;
                    SaveColLayout(saveFileDialog1.FileName);
                    MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptChainColLayout, saveFileDialog1.FileName);
                }
            }
        }

        /// <summary>
        /// A blank file name writes nothing. Only the left grid's column view is saved, and
        /// SaveView runs before CurrentView is read. The serialized text is written as UTF-8 with
        /// no header.
        /// </summary>
        private void SaveColLayout(string FileName)
        {
            if (string.IsNullOrWhiteSpace(FileName))
                return;

            LeftGridUC.SaveView();

            ColumnView colView = LeftGridUC.CurrentView;

            string strSaveValues = Serializer.Serialize(colView, false, false);

            MTFiles.SaveFileNoHeader(FileName, Encoding.UTF8.GetBytes(strSaveValues), true, true);
        }

        #endregion

        #region Center Flex Grid Value LookUps
        #endregion
    }
}
