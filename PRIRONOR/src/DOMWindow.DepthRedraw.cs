/*
 * Keeps the depth-of-market price ladder, its surrounding panels and the header labels up to date,
 * and draws the small images painted into grid cells. _redrawDepth is the central refresh: on
 * first use it builds the ladder (price increment, display formats, row count, starting scroll
 * row), keeps a "sticky" capsule at its old screen position, and then queues the side and line
 * recalculations through UIPost. GridFontChange rescales the grid, the level-one header and the
 * lower panel together and then calls RedrawDepth again. GetShownCap records, per price level, the
 * display order of the orders shown there. Tick images are cached in _tickLookup, which must be
 * cleared whenever the row height changes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1SplitContainer;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;

namespace PRIRONOR
{
    public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
        #region Update UI
        #region RedrawDepth
        private void _redrawDepth()
        {
          if (IsClosed || IsDisposed)
            return;

          // A tick is 100 ns, so 50,000,000 ticks is 5 seconds; Math.Abs also triggers the
          // recalculation if the clock has moved backwards since LastLineRecalc.
          if (Math.Abs((DateTime.Now - LastLineRecalc).Ticks) > 50000000 /* 5 seconds*/)
            UIPost(CalcSideLines, null);

          try {
            panLeft.BackColor = Grid.Styles.EmptyArea.BackColor;
            panRight.BackColor = panLeft.BackColor;


            // When no theme is applied, the surrounding panels follow the grid's empty-area
            // colour; the tab strip is only re-rendered when its colour actually changes.
            if (!IsThemed)
            {
              if (qtyPanel.BackColor != panLeft.BackColor)      //Was set to control back color, but now matching theme
              {
                qtyPanel.BackColor = panLeft.BackColor;
                qtyPanel.UpdateTabs(true);
              }
              AboveGrid.BackColor = panLeft.BackColor;
              BelowGrid.BackColor = panLeft.BackColor;
              volumePanel.BackColor = panLeft.BackColor;
            }

            if (Grid != null && Grid.Rows != null)
            {
              //hide/show over pl column
              if (Grid.Cols != null && Grid.Cols["OPENPL"] != null)
              {
                // The open P/L column is shown only while at least one position capsule exists and
                // the user has enabled it.
                if (VTR.PosCapsuleList != null && VTR.PosCapsuleList.Count > 0 && ShowColumnPL)
                {
                  Grid.Cols["OPENPL"].Visible = true;
                }
                else
                  Grid.Cols["OPENPL"].Visible = false;
              }

              lock (Grid.CellUpdateLock)
              {
                // A grid holding only its header row, or a PriceFormat still at "-", means the
                // ladder has not been built yet; without a non-zero last price there is nothing to
                // centre on, so the method leaves early.
                if (Grid.Rows.Count == 1 || this.PriceFormat == "-")
                {
                  _lastWinWidthOnResizeAll = 0;
                  if (lastSymData == null || lastSymData.Last == 0)
                    return;

                  //readjust top price
                  if (MTSettings.DOMSymbolPriceInc.ContainsKey(StrSymbol))
                    PriceInc = MTSettings.DOMSymbolPriceInc[StrSymbol];
                  else
                    PriceInc = (decimal)MinTickSize.ToDouble(MidpointRounding.ToEven, 10);
                  // Keeps the ladder below one million steps of the last price. For example, Last
                  // = 5,000,000 with PriceInc = 1 gives 5,000,000 steps, so PriceInc becomes 10
                  // and the ratio drops to 500,000.
                  while (lastSymData.Last / (double)PriceInc > 1000000)
                    PriceInc *= 10;

                  // The number of decimals is the first power of ten whose rounded multiple equals
                  // PriceInc. For example, 0.25 / 0.1 = 2.5 rounds to 2, and 0.2 does not match;
                  // 0.25 / 0.01 = 25 gives 0.25, which does match, so the format gets "00#".
                  PriceFormat = "###,###,##0.";
                  PosFormat = "###,###,###.#";
                  //based on size of minticksize;
                  if (PriceInc >= 1M)
                  {
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .1m) * .1m, PriceInc))
                  {
                    // Only the one-decimal case gives PosFormat an extra optional digit beyond the
                    // price format; every finer increment shares the price format.
                    PriceFormat += "0#";
                    PosFormat = PriceFormat + "#";
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .01m) * .01m, PriceInc))
                  {
                    PriceFormat += "00#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .001m) * .001m, PriceInc))
                  {
                    PriceFormat += "000#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .0001m) * .0001m, PriceInc))
                  {
                    PriceFormat += "0000#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .00001m) * .00001m, PriceInc))
                  {
                    PriceFormat += "00000#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .000001m) * .000001m, PriceInc))
                  {
                    PriceFormat += "000000#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .0000001m) * .0000001m, PriceInc))
                  {
                    PriceFormat += "0000000#";
                    PosFormat = PriceFormat;
                  }
                  else if (MTUtil.SameDecimal(Math.Round(PriceInc / .00000001m) * .00000001m, PriceInc))
                  {
                    PriceFormat += "00000000#";
                    PosFormat = PriceFormat;
                  }
                  else
                  {
                    PriceFormat += "000000000#";
                    PosFormat = PriceFormat;
                  }

                  // Example: Last = 123.456 and PriceInc = 0.01 give Truncate(12345.6) = 12345, so
                  // 123.45 + 50 = 173.45 for the top row.
                  TopRowPrice = (double)(Math.Truncate((decimal)lastSymData.Last / PriceInc) * PriceInc) + (double)(5000 * PriceInc);  //top price is price of item 5000 above

                  // Each row is one increment, capped at 10,000 rows plus the header. In the
                  // example, 173.45 / 0.01 = 17345, so the grid gets 10001 rows.
                  Grid.Rows.Count = Math.Min(Convert.ToInt32((decimal)TopRowPrice / PriceInc), 10000) + 1;
                  int numvis = (Grid.Height / Grid.RowHeight) - 1;
                  // Puts the last price about half a screen below TopRow. With a 400 px grid and
                  // 20 px rows, numvis = 19, and (173.45 − 123.456) / 0.01 + 1 − 9 = 4991.4, which
                  // Convert rounds to row 4991.
                  Grid.TopRow = Convert.ToInt32((decimal)(TopRowPrice - lastSymData.Last) / PriceInc + 1 - (numvis / 2)); //just above bottom 
                  ResizeAllGridColumns();
                  ScrollTimer.Enabled = true;
                }
              }

              // The flag is captured before scrolling because the scroll clears StickyCap, and the
              // BeginUpdate made here must still be paired with the EndUpdate after Invalidate.
              bool sticky = StickyCap != null;   // the scroll below clears StickyCap (Grid_AfterScroll)
              if (sticky)             //needed by sticky
              {
                Rectangle bp = StickyCapOldRPill;       //keep old bounds
                // The price is recalculated before locating the capsule's row, since a new price
                // may put it on a different row.
                switch (StickyCap.OrderType)
                {
                  case (OrderType.Limit):
                  case (OrderType.StopMarket):
                  case (OrderType.TStopTick):
                  case (OrderType.TStopLimit):
                  case (OrderType.StopLimit):
                    CalcPositionPrice(VTR.TradeCapsuleList, StickyCap);       //also fill position capsule
                    break;
                  default:
                    CalcPositionPrice(null, StickyCap);
                    break;
                }
                int newrow = RowFromPrice(StickyCap.PositionPrice);
                // Scrolling by bp.Top − newrow × RowHeight makes newtop equal the saved top, so
                // the capsule stays in place on screen while the ladder moves under it.
                int newtop = newrow * Grid.RowHeight + Grid.ScrollPosition.Y;
                Grid.BeginUpdate();
                if (newtop != bp.Top)          //determines sticky capsule
                {
                  Grid.ScrollPosition = new Point(Grid.ScrollPosition.X, bp.Top - newrow * Grid.RowHeight);
                }
              }

              Grid.Invalidate();
              if (sticky)            //needed by sticky
                Grid.EndUpdate();

              LEDUpdater.UpdateLED(null, true);
            }
            // With an all-'#' custom format a zero total renders as an empty string rather than
            // "0".
            labTotBid.Text = TotalBidSize.ToString("###,###,###,###", MiscUtil.AppCulture);
            labTotAsk.Text = TotalAskSize.ToString("###,###,###,###", MiscUtil.AppCulture);

            if (_domhist != null)
            {
              TotalVolSize = _domhist.TotalVolume;
            }
            else
              labTotVol.Text = "";
            // The side refresh is queued rather than run inline, so it happens after this redraw
            // returns.
            UIPost(RefreshSides, null, MTErrorObj.Actions.None);
          }
          catch  (Exception err)
          {
            // Any failure during the redraw is logged at high severity with the Shutdown action;
            // the null-conditional on lastSymData keeps the message itself from throwing.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, err, String.Format("lastSymData.Last={0} + PriceInc={1}", lastSymData?.Last, PriceInc));
          }
        }
        #endregion RedrawDepth

        #region GridFontChanged
        /// <summary>
        /// Holds the last change that LevelIFontChange accepted; it is returned unchanged when a
        /// requested size falls outside the allowed range.
        /// </summary>
        public float FontSizeOffset     //keep track of how much to
        {                               //change when new symbol slelected
          get;
          private set;
        }
        public float BaseFontSize
        {
          get
          {
            // The base size is captured lazily from label1 on first read, together with the label
            // padding and the space below labelLow. BaseFontPadding and LevelIHeightPadding are
            // only valid after this getter has run once.
            if (_baseFontSize == 0)
            {
              _baseFontSize = label1.Font.SizeInPoints;
              float texth = 0;
              texth = "W".Measure(label1.Font).Height;
              _baseFontPadding = label1.Height - texth;

              LevelIHeightPadding = splitLevel1.Height - labelLow.Top - labelLow.Height;
            }
            return _baseFontSize;
          }
          private set
          {
            _baseFontSize = value;
          }
        }
        public float BaseFontPadding
        {
          get
          {
            return _baseFontPadding;
          }
        }

        /// <summary>
        /// Layout is suspended for the whole rescale and resumed in finally with no forced layout
        /// pass, so a failure part way through still leaves the form able to lay out.
        /// </summary>
        private void GridFontChange(float ChangeAmount)
        {
          SuspendLayout();
          try
          {
            MinBidAskCol = 0;   //reset for re-calc
            // The increase is cumulative, and Grid.FontSizeChange may return an adjusted value,
            // which becomes the stored total.
            FontSizeIncrease += ChangeAmount;   //set class wide so sides are drawn in correct size
            FontSizeIncrease = Grid.FontSizeChange(FontSizeIncrease);

            float newsize = LevelIFontChange(FontSizeIncrease);      //top info hud 

            qtyPanel.Font = new Font(qtyPanel.Font.FontFamily, FontSizeIncrease + BaseFontSize);
            qtyPanel.UpdateTabs(true);

            BelowGrid.Font = qtyPanel.Font;
            // The first recorded height is the reference, so repeated changes scale from the
            // original size rather than compounding.
            if (initBelowGridHeight == 0)
              initBelowGridHeight = BelowGrid.Height;
            int newheight;
            // Example: an initial height of 30, a base of 9 pt and an increase of 3 pt give 30 ×
            // (1 + 3/9) = 40; Top moves up by 10, so the bottom edge stays fixed.
            newheight = (int)(initBelowGridHeight * (1 + (FontSizeIncrease / BaseFontSize)));
            BelowGrid.Top += initBelowGridHeight - newheight;
            BelowGrid.Height = newheight;

            BelowGrid.Font = qtyPanel.Font;
            panPL.Height = btBuy.Height = btSell.Height = btCancelBuy.Height = btCancelSell.Height = btCancelAll.Height = newheight - 2;
            labWhich.Font = qtyPanel.Font;
            labDisplay.Font = qtyPanel.Font;
            int initext = labPl.Height;
            // Briefly enabling AutoSize lets the label report its natural height; Top is then
            // shifted by the difference so the label grows upward.
            labPl.AutoSize = true;      //need wrap text to check hieigth
            newheight = labPl.Height;
            labPl.AutoSize = false;
            labPl.Top += initext - newheight;
            labPl.Height = newheight;
            labPl.Font = qtyPanel.Font;

            ForceOrderColumnResize = true;

            // Cached tick images are keyed only by tick state, not by height, so they must be
            // dropped whenever the row height changes.
            _tickLookup.Clear();      //clear image cache
            SaveView();
            UpdateDisplayFormats();

            PopulateColumns();
            
            TradeFontBold = null;     //reset fonts

            volumePanel.Height = Grid.RowHeight;

            // Redrawing before the window is loaded is skipped; the first load draws with the new
            // sizes anyway.
            if (IsLoaded)
              RedrawDepth();  //redraws sides width new grid sizes

            labTotBid.Font = new Font(Grid.Styles.Normal.Font.FontFamily, Grid.Styles.Normal.Font.Size - 2);
            labTotAsk.Font = labTotBid.Font;
            labTotVol.Font = labTotBid.Font;
          }
          finally
          {
            this.ResumeLayout(false);
          }
        }
        private float LevelIFontChange(float ChangeAmount)
        {
          // Requested sizes below 6 pt or above 40 pt are rejected without touching any control.
          float basesize1 = ChangeAmount + BaseFontSize;
          if (basesize1 < 6 || basesize1 > 40)      //max and min font size
            return FontSizeOffset;              //display can be too thin at larger sizes

          // Value labels run 2 pt larger than caption labels and are clamped to the same 5–40 pt
          // range, so at the top of the range both end up at 40 pt.
          float basesize2 = basesize1 + 2;

          float OriginalHeight = label1.Font.SizeInPoints;
          FontSizeOffset = ChangeAmount;
          basesize1 = Math.Max(5.0f, basesize1);
          basesize1 = Math.Min(40.0f, basesize1);
          ChangeAmount = basesize1 - BaseFontSize;

          basesize2 = Math.Max(5.0f, basesize2);
          basesize2 = Math.Min(40.0f, basesize2);

          Font lblFont = Paintbox.Font(label1.Font, basesize1);
          Font lblFont2 = Paintbox.Font(labelLast.Font, basesize2);
          int tophei = 0, valhei = 0;

          // Label height is the measured height of "W" plus the padding captured in BaseFontSize,
          // with .05 added before truncating to an int.
          tophei += (int)("W".Measure(lblFont).Height + BaseFontPadding + .05);
          valhei += (int)("W".Measure(lblFont2).Height + BaseFontPadding + .05);

          label1.Font = lblFont;
          label2.Font = label1.Font;
          label3.Font = label1.Font;
          label4.Font = label1.Font;
          label5.Font = label1.Font;
          label6.Font = label1.Font;
          label1.Height = tophei;
          label2.Height = tophei;
          label6.Height = tophei;
          label3.Height = tophei;
          label4.Height = tophei;
          label5.Height = tophei;

          labelLast.Font = lblFont2;
          labelChange.Font = lblFont2;
          labelTime.Font = lblFont2;
          labelVolume.Font = lblFont2;
          labelHigh.Font = lblFont2;
          labelLow.Font = lblFont2;
          labelLast.Height = valhei;
          labelChange.Height = valhei;
          labelTime.Height = valhei;
          labelVolume.Height = valhei;
          labelHigh.Height = valhei;
          labelLow.Height = valhei;

          int padding = 2;
          // Captions form two stacks: label1 to label3 in one column, and label5 and label6 placed
          // under label1 and label2 in the other; label4 keeps its current top.
          label2.Top = label1.Top + tophei + padding;
          label3.Top = label2.Top + tophei + padding;
          label5.Top = label1.Top + tophei + padding;
          label6.Top = label2.Top + tophei + padding;

          // Values stack the same way with no padding: Change and Time under Last, and High and
          // Low under Last and Change.
          labelChange.Top = labelLast.Top + valhei;
          labelTime.Top = labelChange.Top + valhei;
          labelHigh.Top = labelLast.Top + valhei;
          labelLow.Top = labelChange.Top + valhei;

          // The header panel is resized to end at labelLow's bottom plus the margin measured at
          // startup, so its bottom margin is preserved.
          splitLevel1.Height = labelLow.Top + labelLow.Height + LevelIHeightPadding;

          Invalidate();
          return ChangeAmount;
        }
        #endregion GridFontChanged

        #endregion
        #region Draw
        private Dictionary<int, Image> _tickLookup = new Dictionary<int, Image>();
        /// <summary>
        /// The key packs two 4-bit tick states: the bits above the low four choose the centre
        /// arrow, and the low four choose the pair of side arrows. A key of (a &lt;&lt; 4) | b
        /// yields ribbonLeft = a and ribbonRight = b.
        /// </summary>
        private Image GetTickImage(int ImageKey, int imageHeight)
        {
          Image tripimg = null;

          if (!_tickLookup.TryGetValue(ImageKey, out tripimg))
          {
            Image leftimg = null, rightimg = null, centimg = null;
            RScriptBase.TickChange ribbonLeft = (RScriptBase.TickChange)(ushort)((ImageKey) >> 4);
            RScriptBase.TickChange ribbonRight = (RScriptBase.TickChange)(ushort)(ImageKey & 0x0f);
            switch (ribbonLeft)
            {
              case RScriptBase.TickChange.NoChange:
                // A "no change" state still produces a transparent bitmap of the arrow's width, so
                // the combined image keeps the same width and the other arrows keep their
                // positions.
                centimg = new Bitmap(MTUtil.GetTICKArrowWidth(imageHeight), 2);
                using (Graphics tmpg = Graphics.FromImage(centimg))
                {
                  tmpg.Clear(Color.Transparent);
                }
                break;
              case RScriptBase.TickChange.Up:
                centimg = MTUtil.GetTICKArrow(Color.Black, Color.Green, imageHeight, true);
                break;
              case RScriptBase.TickChange.Down:
                centimg = MTUtil.GetTICKArrow(Color.Black, Color.Red, imageHeight, false);
                break;               
            }
            switch (ribbonRight)
            {
              case RScriptBase.TickChange.NoChange:
                leftimg = new Bitmap(MTUtil.GetLeftRightArrowWidth(imageHeight), 2);
                using (Graphics tmpg = Graphics.FromImage(leftimg))
                {
                  tmpg.Clear(Color.Transparent);
                }
                // The same transparent bitmap fills both side slots.
                rightimg = leftimg;
                break;
              case RScriptBase.TickChange.Up:
                leftimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Green, imageHeight, true);
                rightimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Green, imageHeight, false);
                break;
              case RScriptBase.TickChange.Down:
                leftimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Red, imageHeight, false);
                rightimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Red, imageHeight, true);
                break;             
            }
            tripimg = WinAPI.ImageCombine(new Image[] { leftimg, centimg, rightimg }, Color.Transparent, 0);
            // Each key is built once and then reused until _tickLookup is cleared.
            _tickLookup.Add(ImageKey, tripimg);
          }
          return tripimg;
        }
        public int TickImageWidth
        {
          get
          {
            // Computed at the same height (RowHeight − 4) that callers presumably pass to
            // GetTickImage: one centre arrow plus two side arrows, with 2 px extra.
            return MTUtil.GetTICKArrowWidth(Grid.RowHeight - 4) + (2 * MTUtil.GetLeftRightArrowWidth(Grid.RowHeight - 4)) + 2;
          }
        }
        #endregion

        #region  Line Animation

        public override void _setCaption()
        {
            this.Text = string.Format("{0} DOM", Symbol.DisplaySymbol);
        }
        #endregion      

        public bool IsL1Streamer
        {
          get
          {
            Streamer.Streamer curr = CurrentStreamer;
            // True only when a current streamer exists and its script class implements
            // IL1StreamerScript.
            return curr != null && curr.ScriptClass != null && curr.ScriptClass.Implements(typeof(PRIRONOR.RScriptBase.IL1StreamerScript));
          }
        }       
        private void Grid_BeforeSelect(object sender, C1.Win.C1FlexGrid.RangeEventArgs e)
        {
          // Every grid selection is cancelled.
          e.Cancel = true;
        }
        private void Grid_Resize(object sender, EventArgs e)
        {
          // The cached bid/ask column minimum is reset even when the resize is ignored, so it is
          // recalculated on the next pass.
          MinBidAskCol = 0;
          if (!IsLoaded || !IsHandleCreated || IsLayoutLoadPending || IsMinimized || !_columnsPopulated)
            return;

          // The form's width outside the grid is measured once; if it is still not positive, the
          // resize is abandoned rather than setting a bad minimum size.
          if (WindowWidthWithoutGrid <= 0)
            if ((WindowWidthWithoutGrid = this.Width - Grid.Width) <= 0)
              return;

          int totwidth = 0;
          try
          {
            GridPanel.BackColor = BelowGrid.BackColor;
            totwidth = Math.Abs(ResizeAllGridColumns());
            // The minimum width is the total column width plus the non-grid width, less 4; if the
            // form is now narrower than that, it is widened to match.
            MinimumSize = new Size(totwidth + WindowWidthWithoutGrid - 4, MinimumSize.Height);
            DoCapsuleButtons();

            if (MinimumSize.Width > this.Width)
              this.Width = MinimumSize.Width;
          }
          catch  (Exception err)
          {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, err, String.Format("totwidth={0} + WindowWidthWithoutGrid={1}", totwidth, WindowWidthWithoutGrid));
          }
          finally
          {
          }
        }
        /// <summary>
        /// The arrow is clipped to bounds, and the clip is always reset in finally. The where
        /// argument picks the horizontal anchor: 1 centres the arrow in draw, 0 places it 11 px
        /// from the left, and any other value 11 px from the right.
        /// </summary>
        private RectangleF DrawUpArrow(System.Drawing.Graphics g, Rectangle bounds, Rectangle draw, Color col, int where = 1)
        {
          g.SetClip(bounds);
          try
          {            
            using (SolidBrush greenBrush = new SolidBrush(col.Transpare(.15)))
            using (Pen greenPen = new Pen(col.Transpare(.7)))
            {
              PointF[] pts = new PointF[8];
              // The head is 20 px wide and 10 px deep, with a 10 px wide shaft, for 15 px of total
              // height. The returned rectangle is that 20 × 15 box with the tip at draw.Top.
              float padding = 10, width = 5, height = 15;

              float left = 0;
              switch (where)
              {
                case (1):
                  left = draw.Left + (draw.Width / 2f);
                  break;
                case (0):
                  left = draw.Left + 1 + padding;
                  break;
                default:
                  left = draw.Right - padding - 1;
                  break;
              }
              float top = draw.Top;
              pts[0] = new PointF(left, top);
              pts[1] = new PointF(left + padding, top + padding);
              pts[2] = new PointF(left + width, top + padding);
              pts[3] = new PointF(left + width, top + height);
              pts[4] = new PointF(left - width, top + height);
              pts[5] = new PointF(left - width, top + padding);
              pts[6] = new PointF(left - padding, top + padding);
              pts[7] = new PointF(left, top);
              g.FillPolygon(greenBrush, pts);
              g.DrawPolygon(greenPen, pts);
              return new RectangleF(left - padding, top, padding * 2, height);
            }
          }
          finally
          {
            g.ResetClip();
          }
        }
        /// <summary>
        /// Mirror image of DrawUpArrow: the tip sits at draw.Bottom and the returned 20 × 15 box
        /// ends there.
        /// </summary>
        private RectangleF DrawDownArrow(System.Drawing.Graphics g, Rectangle bounds, Rectangle draw, Color col, int where = 1)
        {
          g.SetClip(bounds);
          try
          {
            using (SolidBrush greenBrush = new SolidBrush(col.Transpare(.15)))
            using (Pen greenPen = new Pen(col.Transpare(.7)))
            {
              PointF[] pts = new PointF[8];
              float padding = 10, width = 5, height = 15;

              float left = 0;
              switch (where)
              {
                case (1):
                  left = draw.Left + (draw.Width / 2f);
                  break;
                case (0):
                  left = draw.Left + 1 + padding;
                  break;
                default:
                  left = draw.Right - padding - 1;
                  break;
              }
              float top = draw.Bottom;
              pts[0] = new PointF(left, top);
              pts[1] = new PointF(left + padding , top - padding );
              pts[2] = new PointF(left + width , top - padding );
              pts[3] = new PointF(left + width , top - height); 
              pts[4] = new PointF(left - width, top - height);
              pts[5] = new PointF(left - width, top - padding );
              pts[6] = new PointF(left - padding, top - padding );
              pts[7] = new PointF(left , top );

              g.FillPolygon(greenBrush, pts);
              g.DrawPolygon(greenPen, pts);
              return new RectangleF(left - padding, top - height, padding * 2, height);
            }
          }
          finally
          {
            g.ResetClip();
          }
        }
        /// <summary>
        /// ShownOrders keeps, for each price level, the unique IDs in their last display order. The
        /// first call for a level records the given order and makes the first capsule the top one;
        /// later calls keep that order stable and return the capsule marked TopInDOM, or else the
        /// first one.
        /// </summary>
        public TradeCapsule GetShownCap(decimal pricelevel, List<TradeCapsule> captoshow)
        {
          TradeCapsule retcap = null;
          int[] ids;
          bool newset = false, needcountreset = false;
          if (!ShownOrders.TryGetValue(pricelevel, out ids))
          {
            ids = new int[captoshow.Count];
            for (int x = 0; x < captoshow.Count; x++)
            {
              ids[x] = captoshow[x].UniqueID;
              captoshow[x].TopInDOM = (x == 0);
              captoshow[x].DOMQty = 0;
              retcap = captoshow[0];
            }
            ShownOrders[pricelevel] = ids;
            newset = needcountreset = true;
          }
          else
          {
            //test if equal
            bool reset = false;
            try
            {
              // A change in count also forces the order-type column width to be measured again; a
              // change in order alone only rebuilds the list.
              if (captoshow.Count != ids.Length)
              {
                reset = true;
                needcountreset = true;
              }
              else
                for (int x = 0; x < captoshow.Count; x++)
                {
                  if (ids[x] != captoshow[x].UniqueID)
                  {
                    reset = true;
                    break;
                  }
                }
            }
            catch  (Exception)
            { }
            if (reset)
            {
              newset = true;
              // Previous IDs that are still present keep their places, and new IDs are appended at
              // the end. The caller's list is then cleared and refilled in that order from VTR, so
              // the caller sees the reordered list.
              TradeCapsule wastop = captoshow.Find(a => a.TopInDOM);
              List<int> newpriceid = ids.ToList();
              newpriceid.RemoveAll(c => captoshow.Find(a => a.UniqueID == c) == null);
              foreach (TradeCapsule c in captoshow)
              {
                if (newpriceid.FindIndex(a => a == c.UniqueID) == -1)
                  newpriceid.Add(c.UniqueID);
              }
              captoshow.Clear();

              bool anytop = false;
              for (int x = 0; x < newpriceid.Count; x++)
              {
                TradeCapsule reticap = VTR.GetCapByID(newpriceid[x]);
                if (reticap != null)
                {
                  captoshow.Add(reticap);
                  // The previous top capsule stays on top if it still exists; otherwise the first
                  // capsule found takes that role.
                  if (wastop == null)
                    wastop = reticap;
                  reticap.TopInDOM = (reticap == wastop);
                  reticap.DOMQty = 0;
                  anytop = true;
                }
              }
              if (!anytop && captoshow.Count > 0)
                captoshow[0].TopInDOM = true;
              ShownOrders[pricelevel] = newpriceid.ToArray();
            }

            foreach (var icap in captoshow)
            {
              if (retcap == null)
                retcap = icap;
              if (icap.TopInDOM)
                retcap = icap;
            }
          }

          if (needcountreset)
          {
            // Every capsule at the level gets the width of the widest order-type description,
            // measured with TradeFontSmall, so their columns line up.
            float maxOtypeX = 0;
            foreach (var icap in captoshow)
            {
              string onlyortype = icap.OrderTypeDesc;
              SizeF size = onlyortype.Measure(TradeFontSmall);
              maxOtypeX = Math.Max(maxOtypeX, size.Width);
            }
            foreach (TradeCapsule icap in captoshow)
            {
              icap.MaxOTypeX = maxOtypeX;
            }
          }
          if (newset)
          {
            // Each eligible capsule (not client-only, modify or old copy) is paired with the next
            // eligible capsule of the same order type. ShowQty is summed over that whole range,
            // including any capsules between them, and the total is given to all of them. For
            // example, Limit 5, Stop 3 and Limit 2 all get 10. A capsule with no later match keeps
            // DOMQty 0.
            for (int x = 0; x < captoshow.Count; x++)
            {
              TradeCapsule icap = captoshow[x];
              icap.DOMQty = 0;
              int q = -1;
              if (!icap.IsClientOnly && !icap.IsModify && !icap.IsOldCopy)
                q = captoshow.FindIndex(x + 1, a => a.OrderType == icap.OrderType && !a.IsClientOnly && !a.IsModify && !a.IsOldCopy);
              if (q != -1)
              {
                for (int x1 = x; x1 <= q; x1++)
                {
                  icap.DOMQty += captoshow[x1].ShowQty;
                }
                for (int x1 = (x + 1); x1 <= q; x1++)
                {
                  captoshow[x1].DOMQty = icap.DOMQty;
                }
                // Scanning resumes after q, so the capsule that closed a range never starts a new
                // one.
                x = q;
              }
            }
          }
          return retcap;
        }

        #region Misc
        /// <summary>
        /// The interval is half-open, [bottom, bottom + dblPriceInc), with both ends scaled by
        /// .999999 to absorb floating-point error. With a bottom of 100 and an increment of 0.25,
        /// it accepts 99.9999 up to just under 100.2499.
        /// </summary>
        bool IsPriceInCell(double Price, double CellBottom)     //for size count paint
        {
          return (Price >= (CellBottom * .999999) && Price < ((CellBottom + dblPriceInc) * .999999));
        }
        /// <summary>
        /// Exact decimal comparison, so no tolerance is applied.
        /// </summary>
        bool IsPriceInCell(decimal Price, decimal CellBottom)
        {
          return (Price >= CellBottom && Price < (CellBottom + PriceInc));
        }
        bool IsPriceInCell(decimal Price, double CellBottom)     //for size count paint
        {
          return ((double)Price >= (CellBottom * .999999) && (double)Price < ((CellBottom + dblPriceInc) * .999999));
        }
        #endregion Misc

    }
}
