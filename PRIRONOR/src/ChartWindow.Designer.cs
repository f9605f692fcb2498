using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq;
using C1.C1Zip;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Trading;
using PRIRONOR.Config;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using System.Windows.Forms.VisualStyles;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Speech.Synthesis;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.CSharp;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        internal void Overlay_Paint(object sender, PaintEventArgs e)
        {
            if (IsClosed) return;

            if (ShowPressure && ChartData != null && panelPressure.Visible != ChartData.Symbol.HasVolume)
                panelPressure.Visible = ChartData.Symbol.HasVolume;

            var o = sender as Transparency;
            o.Visible = true;

            try
            {
                lock (ChartWindowLock)
                {
                    Graphics gs = e.Graphics;
                    int Which = (int) o.Tag;
                    gs.SetClip(e.ClipRectangle);

                    if (Charts == null || Charts[Which] == null) return;
                    if (ChartData == null) return;
                    if (Charts.MainSeries == null) return;

                    if (Charts[Which].TheChart.Chart.Graphics3D.BackBuffer != null)
                        Charts[Which].TheChart.Chart.Graphics3D.BackBuffer.Render(gs);
                    else
                        return;

                    if (!RanRecalcAtLeastOnce || !FilledOutSymbolLink()) return;

                    if (Which == 0 && ShowBidAskYAxis)
                    {
                        bool isStock = false;
                        int RightX = 0;

                        RightX = mainChart.Chart.AdjustedChartRect.Right;
                        if (!isStock)
                        {
                            var t = mainChart.Chart.Axes.Left.Visible ? mainChart.Chart.Axes.Left : mainChart.Chart.Axes.Right;
                            Pen p = Paintbox.Pen( ChartColors.Back);
                            Brush b = Paintbox.Brush( ChartColors.Bid);

                            try
                            {
                                var y = t.CalcYPosValue(ChartData.Symbol.Bid);
                                int s = (MainCandle.CandleWidth) / 2 - 4;
                                if (s < 3) s = 3;
                                if (s > 5) s = 5;
                                RightX = RightX - s - 3;
                                var r = new Rectangle(RightX - s, y - s, 2 * s, 2 * s);
                                gs.FillEllipse(b, r);
                                gs.DrawEllipse(p, r);
                                gs.FillRectangle(b, new Rectangle(RightX - s - 3, y, 2 * s + 6, 1));
                                b = Paintbox.Brush( ChartColors.Ask);
                                y = t.CalcYPosValue(ChartData.Symbol.Ask);
                                r = new Rectangle(RightX - s, y - s, 2 * s, 2 * s);
                                gs.FillEllipse(b, r);
                                gs.DrawEllipse(p, r);
                                gs.FillRectangle(b, new Rectangle(RightX - s - 3, y, 2 * s + 6, 1));
                            }
                            catch (Exception ex)
                            {
                                // Just in case
                                MTErrorObj oError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, $"Bad bid/ask show: {ChartData.Symbol.Bid} {ChartData.Symbol.Ask}");
                                MTError.AddError(oError);
                            }
                        }
                    }


                    var UseChart = Charts[Which];

                    if (Which == 0)
                    {
                        var r = mainChart.Chart.AdjustedChartRect;

                        VertAxisRectangle = mainChart.Chart.Axes.Right.Visible ? new Rectangle(r.Right, r.Top, mainChart.Width - r.Right, r.Height) : new Rectangle(0, r.Top, r.Left, r.Height);
                        BottomAxisRectangle = new Rectangle(r.Left, r.Bottom + 1, r.Right, mainChart.Height - r.Bottom);
                    }

                    if (MouseOverLegend >= 0 && Which == MouseOverLegendChartNum && MouseOverLegend < Charts[Which].Indicators.Count)
                    {
                        Rectangle r = Charts[Which].Indicators[MouseOverLegend].LegendRect;
                        r.X -= 2;
                        r.Width += 2;
                        Pen p = Paintbox.Pen( ChartColors.Text);
                        Point[] pa = new Point[]
                        {
                        new Point(r.Left + 5, r.Top),
                        new Point(r.Right - 2, r.Top),
                        new Point(r.Right, r.Top + 2),
                        new Point(r.Right, r.Bottom - 2),
                        new Point(r.Right - 2, r.Bottom),
                        new Point(r.Left + 2, r.Bottom),
                        new Point(r.Left, r.Bottom - 2),
                        new Point(r.Left, r.Top + 2),
                        new Point(r.Left + 2, r.Top)
                        };
                        gs.DrawPolygon(p, pa);
                    }

                    if ((MouseOverAxis || IsAxisDragging) && Which == 0)
                    {
                        if (OverAxisHighlightBrush == null)
                        {
                            Color c = ChartColors.Back;
                            if (c.GetBrightness() > 0.7) c = Color.FromArgb(100, 0, 0, 0);
                            else c = Color.FromArgb(100, 255, 255, 255);
                            OverAxisHighlightBrush = Paintbox.SolidBrush(c);
                        }
                        gs.FillRectangle(OverAxisHighlightBrush, MouseOverAxisRect);
                    }

                    if (Charts.MainSeries.Count == 0) return;
                    if (ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0) return;

                    // SET FONT
                    if (OverFontBold == null)
                    {
                        TradeFontBold = Paintbox.Font(TradeSizeIt.Font.Name, TradeSizeIt.Font.Size, FontStyle.Bold);
                        TradeFontNormal = Paintbox.Font(TradeSizeIt.Font.Name, TradeSizeIt.Font.Size, FontStyle.Regular);
                        TradeFontSmall = Paintbox.Font(TradeSizeIt.Font.Name, Math.Max(6, TradeSizeIt.Font.Size * 4 / 5), FontStyle.Regular);

                        OverFontBold = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size, FontStyle.Bold);
                        OverFontNormal = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size);
                        ZVRFontBold = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size * 1.5f, FontStyle.Bold);
                        ZVRFontNormal = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size * 1.5f);
                        Wingdings = Paintbox.Font("Wingdings", SizeIt.Font.Size + 3, FontStyle.Bold);

                        OverFontBrush = Paintbox.SolidBrush(ChartColors.Text);

                        var c = ChartColors.Back;
                        var MixedWithMT = System.Drawing.ColorExtensions.Fade(WMColor, ChartColors.Back, 0.6);
                        OverBackBrush = Paintbox.SolidBrush(Color.FromArgb(195, WMColor.R, WMColor.G, WMColor.B));
                        OverBoxBackBrush = Paintbox.SolidBrush(Color.FromArgb(195, MixedWithMT.R, MixedWithMT.G, MixedWithMT.B));

                        OverIndFontBrush = Paintbox.SolidBrush(ChartColors.Back);

                        c = ChartColors.Text;
                        OverBackPen = Paintbox.Pen(c);
                        OverBoxBackPen = Paintbox.Pen(System.Drawing.ColorExtensions.Fade(c, ChartColors.Back, 0.5));
                        c = ChartColors.Back;
                    }

                    // INTEREST TREE
                    if (ShowInterestTree && IsUSStockSymbol && Which == 0)
                    {
                        Overlay_PaintInterestTree(gs);
                    }
                    else if (Which == 0) InterestTreeArea = new Rectangle();

                    // TRADE BEADS
                    if (ShowTradeBeads && Which == 0)
                    {
                        Overlay_PaintTradeBeads(gs);
                    }

                    // PAINT ALL CUSTOM OVERLAYS

                    Rectangle CRect = UseChart.TheChart.Chart.AdjustedChartRect;
                    Rectangle m = UseChart.TheChart.Chart.ChartRect;
                    foreach (ChartIndicator ind in UseChart.Indicators)
                    {
                        if (!ind.Indicator.ParamValues[100001].BooleanValue && !ind.Indicator.ParamValues[100006].BooleanValue)
                        {
                            ind.Indicator.DrawCustomOnOverlay(gs, CRect);

                            // Paint the colored lines on top again
                            if (ind.Indicator is Ind_Paintbar)
                            {
                                if (((Ind_Paintbar)ind.Indicator).ThePaintbar != null)
                                    ((Ind_Paintbar) ind.Indicator).ThePaintbar.DrawPaintbarLines(e.Graphics, CRect, SizeIt.Font.Size, 1.0f, ((Ind_Paintbar) ind.Indicator).ThePaintbar.Transpare, ChartData.ChartCandles);

                            }
                        }
                    }

                    // DRAG ZOOM
                    if (Which == 0 && DragZooming)
                    {
                        if (ZoomStart.X == 0 || ZoomEnd.X == 0) return;

                        Point p1 = Charts[0].ChartToPixel(m, ZoomStart.X, ZoomStart.Y);
                        Point p2 = Charts[0].ChartToPixel(m, ZoomEnd.X, ZoomEnd.Y);

                        if (Math.Abs(p1.Y - p2.Y) < 10000)
                        {
                            int t;
                            if (p1.X > p2.X)
                            {
                                t = p1.X;
                                p1.X = p2.X;
                                p2.X = t;
                            }
                            if (p1.Y > p2.Y)
                            {
                                t = p1.Y;
                                p1.Y = p2.Y;
                                p2.Y = t;
                            }
                            Pen pp = Paintbox.Pen(Color.Red, 1, DashStyle.Dash);
                            gs.DrawRectangle(pp, p1.X, p1.Y, p2.X - p1.X + 1, p2.Y - p1.Y + 1);
                        }
                    }

                    if (Which == 0 && !IsDrawingItem)
                        Charts[0].ChartDrawItems.CallLocked(() =>
                        {

                            HasRiskRewardHover = false;
                            RiskRewardHoverNumber = -1;
                            RiskRewardTotalNum = 0;

                            // PAINT ON CHART IF DrawingTool=NONE
                            for (int z = 0; z < Charts[Which].ChartDrawItems.Count; ++z)
                            {
                                var cdi = Charts[Which].ChartDrawItems[z];

                                if (cdi.DrawType == DrawType.RiskReward)
                                {
                                    var cdiRR = (ChartDrawItem_RiskReward)cdi;

                                    RecalcProfitLossRectangles(cdiRR, -1);
                                    Point p = mainChart.PointToClient(Cursor.Position);
                                    var bt = cdi.Detect(new Rectangle(0, 0, 1000, 1000), p.X, p.Y, out var cur);
                                    if (((ulong)(cdi.Flags) & 8UL) == 0)
                                    {
                                        HasRiskRewardHover = true;
                                    }
                                    if (bt != -1) RiskRewardHoverNumber = RiskRewardTotalNum;

                                    if (((ulong)(cdi.Flags) & 8UL) != 0 || bt != -1 || cdi.BeingEdited)
                                    {
                                        cdi.chartfontsize = OverFontNormal == null ? 8f : OverFontNormal.Size;
                                        cdi.chartfontfamily = OverFontNormal == null ? "Arial" : OverFontNormal.FontFamily.Name;
                                        cdi.VAxis = Charts[0].TheChart.Chart.Axes.Left.Visible ? Charts[Which].TheChart.Chart.Axes.Left : Charts[0].TheChart.Chart.Axes.Right;
                                        cdi.HAxis = Charts[0].TheChart.Chart.Axes.Bottom;
                                        cdi.ChartLast = ChartData.Symbol.Last;
                                        cdi.ChartBid = (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid);
                                        cdi.ChartAsk = (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
                                        cdi.Parent = this;
                                        cdi.ValueFormat = Charts[0].ChartValueFormatString;
                                        if (DrawingItemSelectedChartNum == 0 && DrawingItemSelectedNum == z)
                                            cdi.Draw(gs, CRect, ColorSetID, ChartDrawItem.DrawMode.Selected);
                                        else
                                            cdi.Draw(gs, CRect, ColorSetID, ChartDrawItem.DrawMode.TextOnly);

                                    }
                                    RiskRewardTotalNum++;
                                }
                            }
                        });

                    if (IsDrawingItem && DrawingItem != null && DrawingItem.WhichChart == UseChart.DrawingID)
                    {
                        DrawingItem.BackColor = _chartColors.Back;
                        DrawingItem.ValueFormat = Charts[0].ChartValueFormatString;
                        double Width = 1;

                        var haxis = mainChart.Axes.Bottom;

                        if (ChartData.ChartIsTimeBased)
                        {
                            if (!(Charts.ChartXMin == Charts.ChartXMax))
                                Width = (haxis.CalcXPosValue(Charts.ChartXMax) - haxis.CalcXPosValue(Charts.ChartXMin)) / ((Charts.ChartXMax - Charts.ChartXMin) / (ChartData.CandleSize / 10000L));
                        }
                        else
                        {
                            Width = (haxis.CalcXPosValue(Charts.ChartXMax) - haxis.CalcXPosValue(Charts.ChartXMin)) / (Charts.ChartXMax - Charts.ChartXMin);
                        }
                        DrawingItem.CandleDistance = Width;
                        DrawingItem.ShowSatoshi = ChartData.IsBTC;

                        DrawingItem.VAxis = Charts[Which].TheChart.Chart.Axes.Left.Visible ? Charts[Which].TheChart.Chart.Axes.Left : Charts[Which].TheChart.Chart.Axes.Right;
                        DrawingItem.HAxis = Charts[Which].TheChart.Chart.Axes.Bottom;
                        DrawingItem.ChartLast = ChartData.Symbol.Last;
                        DrawingItem.ChartBid = (ChartData.Symbol.Bid == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Bid);
                        DrawingItem.ChartAsk = (ChartData.Symbol.Ask == 0 ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
                        DrawingItem.Parent = this;

                        DrawingItem.chartfontsize = OverFontNormal == null ? 8f : OverFontNormal.Size;
                        DrawingItem.chartfontfamily = OverFontNormal == null ? "Arial" : OverFontNormal.FontFamily.Name;

                        if (DrawingItem.DrawType == DrawType.RiskReward)
                            RecalcProfitLossRectangles(DrawingItem as ChartDrawItem_RiskReward, -1);

                        if (DrawingItem is ChartDrawItem_Line)
                            (DrawingItem as ChartDrawItem_Line).chartfont = OverFontNormal;

                        try
                        {
                            if (DrawingItem.DrawType == DrawType.RiskReward)
                            {
                                var cdi = (ChartDrawItem_RiskReward)DrawingItem;
                                if (cdi.SavedFont == null || cdi.SavedFont.Size != mainChart.Chart.Graphics3D.Font.Size)
                                {
                                    cdi.SavedFont = new Font(mainChart.Chart.Graphics3D.Font.DrawingFont.FontFamily, mainChart.Chart.Graphics3D.Font.DrawingFont.Size);
                                }
                            }

                            if (DrawingItemNum == -1 || DrawingItem.DrawType == DrawType.RiskReward)
                                DrawingItem.Draw(gs, CRect, ColorSetID, ChartDrawItem.DrawMode.Drawing);
                            else
                            {
                                DrawingItem.Draw(gs, CRect, ColorSetID, ChartDrawItem.DrawMode.Selected);

                                if (DrawingItem.DrawType == DrawType.Line && ((ulong)DrawingItem.Flags & 8589934592UL) != 0)
                                {
                                    var l = (ChartDrawItem_Line)DrawingItem;
                                    SetDrawItemIntersectValue(l);
                                    l.DrawRightValue(gs, OverFontNormal, ColorSetID);
                                }
                                else if (DrawingItem.DrawType == DrawType.HLine && ((ulong)DrawingItem.Flags & 8589934592UL) != 0)
                                {
                                    var l = (ChartDrawItem_HLine)DrawingItem;
                                    SetDrawItemIntersectValue(l);
                                    l.DrawRightValue(gs, OverFontNormal, ColorSetID);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            var oError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, x, $"OverlayPaint - DRAW ITEM: DrawingItemNum={DrawingItemNum}");
                            MTError.AddError(oError);
                        }
                    }

                    // ALERTS
                    if (Which == 0 && Charts[0].HasAlertIndicators)
                    {
                        Overlay_PaintAlerts(gs);
                    }

                    // ORDER TRACES
                    if (IsDraggingCapsulePlacement || Dragging == ChartDragItemType.TradeCapsule || Dragging == ChartDragItemType.TradeCapsulePrice)
                    {
                        SetToCursor = Cursors.Hand;

                        if (IsDraggingCapsulePlacement)
                        {
                            lock (VTR.TradeCapsuleList)
                            {
                                var c = GetPlacingOrderCapsule();
                                if (c != null)
                                {
                                    var vaxis = mainChart.Axes.Right.Visible ? mainChart.Axes.Right : mainChart.Axes.Left;
                                    TraceY = vaxis.CalcPosValue(IsInverted ? -c.Price : c.Price);
                                }
                            }
                            Overlay_PaintOrderTrace(gs, Which);
                        }

                        if (Which == 0)
                        {
                            if (ShowQuoteBox) DragBoxes[3].Paint(gs);
                            Overlay_PaintFills(gs);
                            Overlay_PaintAlertLog(gs);
                            Overlay_PaintTradeCapsules(gs);
                        }

                        if (Which == 0 && ShowCandleCountdown) DragBoxes[2].Paint(gs);
                        if (Which == 0 && ChartData.Historical && ShowRandyChange) DragBoxes[7].Paint(gs);
                    }
                    else
                    {
                        if (Which == 0 && AnchorShowingX != int.MinValue)
                        {
                            var x = AnchorShowingX;
                            if (Dragging != ChartDragItemType.MaxBoxIndex)
                                x = Math.Min(Math.Max(AnchorShowingX, CRect.Left + 10), CRect.Right - 10);

                            if (BackBrightness <= 0.4)
                            {
                                gs.DrawImageUnscaled(Properties.Resources.anchor24x24white, x - 12, Math.Min(Math.Max(CRect.Top, AnchorShowingY - 12), CRect.Bottom - 12));
                                gs.DrawLine(Pens.White, AnchorShowingX, 0, AnchorShowingX, CRect.Bottom);
                            }
                            else
                            {
                                gs.DrawImageUnscaled(Properties.Resources.anchor24x24black, x - 12, Math.Min(Math.Max(CRect.Top, AnchorShowingY - 12), CRect.Bottom - 12));
                                gs.DrawLine(Pens.Black, AnchorShowingX, 0, AnchorShowingX, CRect.Bottom);
                            }
                        }
                        if (Which == 0)
                        {
                            Overlay_PaintFills(gs);
                            Overlay_PaintAlertLog(gs);
                        }


                        // THE FREE STYLE DRAWING NEEDS TO DO THIS VERY FIRST
                        bool DrawFR = (Which == 0 && NeedDrawFreeStyle);
                        bool PaintedIndValues = false;
                        if (!(!(DrawFR || TraceShowAlways) && DrawingItem != null) || DraggingHorizontalLine)
                        {
                            if (Tracing | DrawFR || DraggingHorizontalLine)
                            {
                                Overlay_PaintTrace(gs, Which, DrawFR, false);
                            }
                            if (Tracing)
                                if (ShowTraceIndicators)
                                {
                                    Overlay_PaintIndicatorValues(gs, Which, false);
                                    PaintedIndValues = true;
                                }
                        }

                        if (MTSettings.CHART_IndSelectHighlight && MTSettings.CHART_IndSelectValue && !PaintedIndValues)
                            if (MouseOverLegend >= 0)
                                Overlay_PaintIndicatorValues(gs, Which, true);

                        if (Which == 0 && (Tracing | DrawFR))
                            Overlay_PaintTraceBox(gs, Which, DrawFR);
                        else if (Which == 0)
                            TraceDragBox.Hide();

                        if (Which == 0 && ShowQuoteBox) DragBoxes[3].Paint(gs);
                        else if (Which == 0) DragBoxes[3].Hide();

                        if (Which == 0 && ShowCandleCountdown) DragBoxes[2].Paint(gs);
                        else if (Which == 0) DragBoxes[2].Hide();

                        if (Which == 0 && ChartData.Historical && ShowRandyChange) DragBoxes[7].Paint(gs);
                        else if (Which == 0) DragBoxes[7].Hide();

                        if (Which == 0 && ShowPace && ChartData.Symbol.HasVolume && !ChartData.Symbol.IsPortfolio) DragBoxes[4].Paint(gs);
                        else if (Which == 0) DragBoxes[4].Hide();

                        if (Which == 0 && ShowMaxPain && !ChartData.Symbol.IsPortfolio && IsUSStockSymbol) DragBoxes[6].Paint(gs);
                        else if (Which == 0) DragBoxes[6].Hide();

                        if (DoZVR)
                        {
                            if (Which == 0 && ShowZVR && ChartData.Symbol.HasVolume && !ChartData.Symbol.IsPortfolio)
                            {
                                DragBoxes[5].Paint(gs);
                            }
                            else if (Which == 0)
                            {
                                DragBoxes[5].Hide();
                                StopZVR();
                            }

                        }
                        if (Which == 0 && IsAxisDragging) Overlay_PaintAxisDrag(gs);
                        if (Which == 0 && AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.InverseScroll) Overlay_PaintAxisDragger(gs);

                        if (Which == 0 && AltPressed && (!InImageCapture)) {
                            bool cdis = false;
                            try
                            {
                                for (var g = 0; g < Charts.ChartList.Count; ++g)
                                {
                                    if (Charts.ChartList[g] != null && Charts.ChartList[g].ChartDrawItems.Count > 0) {
                                        cdis = true;
                                    }
                                }
                            }

                            catch (Exception) { }

                            if (cdis)
                            {
                                if (mainChart.Axes.Left.Visible)
                                    gs.DrawImageUnscaled(Properties.Resources.chart_lock, 0, 0);
                                else
                                    gs.DrawImageUnscaled(Properties.Resources.chart_lock, mainChart.Width - 33, 0);
                            }
                        }

                        if (Which == 0)
                        {
                            Overlay_PaintTradeCapsules(gs);
                            if (!(!(DrawFR || TraceShowAlways) && DrawingItem != null) || DraggingHorizontalLine)
                            {
                                if (Tracing | DrawFR || DraggingHorizontalLine)
                                {
                                    Overlay_PaintTrace(gs, Which, DrawFR, true);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception x)
            {
                var oError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None | (IgnoreUpdateErrors ? 0 : MTErrorObj.Actions.Log), null, null, x,
                    $"OverlayPaint ClipRectangle={e.ClipRectangle}, Win={StoredID}, Symbol={Symbol} Candles={ChartData?.ChartCandles?.Count}\r\n");
                MTError.AddError(oError);
            }
        }


        public bool InImageCapture
        {
            set
            {
                if (value)
                    System.Threading.Interlocked.Increment(ref _inImageCaptureCount);
                else
                    System.Threading.Interlocked.Decrement(ref _inImageCaptureCount);
            }
            get
            {
                return _inImageCaptureCount > 0;
            }
        }

        public Bitmap GetChartOnly()
        {
            int tH = 0, tW = 0;
            foreach (var ci in Charts)
            {
                if (ci.Overlay.Visible)
                {
                    tH += ci.Overlay.Height + 2;
                    tW = Math.Max(tW, ci.Overlay.Width);
                }
            }
            tH -= 2;
            Bitmap b = new Bitmap(tW, tH);
            var g = Graphics.FromImage(b);
            int x = 0, y = 0;
            foreach (var ci in Charts)
            {
                Trace.WriteLine($"Making Chart Image: {y} {ci.ChartNumber} {ci.Overlay == null} {ci.Overlay.Height} {ci.Overlay.Width} {ci.Overlay.Visible}");
                if (ci.Overlay.Visible)
                {
                    ci.Overlay.DrawToBitmap(b, new Rectangle(x, y, tW, ci.Overlay.Height));
                    y += ci.Overlay.Height + 2;
                    using (SolidBrush sb = new SolidBrush(ChartTextColor.Fade(ChartBackgroundColor, 0.5)))
                    {
                        g.FillRectangle(sb, new Rectangle(x, y - 2, tW, 2));
                    }
                }
            }
            return b;
        }

        public override Bitmap GetWindowImage(bool includeChrome = true, string Title = null, string Mark = null, MTMarkLocation Location = MTMarkLocation.UpperLeft, Bitmap PassedBitmap = null)
        {
            InImageCapture = true;
            try
            {
                Refresh();
                if (MTSettings.OmitChartImageMarks) Mark = null;
                return base.GetWindowImage(includeChrome, Title, Mark, Location, includeChrome ? null : GetChartOnly());
            }
            finally
            {
                InImageCapture = false;
            }
        }


        public override Bitmap GetWindowImage(bool includeChrome)
        {
            if (includeChrome || !labelTradeNotice.Visible) return base.GetWindowImage(includeChrome);
            else
            {
                Bitmap b = base.GetWindowImage(includeChrome);
                Size s = b.Size;
                s.Height -= labelTradeNotice.Height;
                Rectangle newImageSize = new Rectangle(0, 0, b.Width, b.Height - labelTradeNotice.Height);

                if (labelTradeNotice.Dock == DockStyle.Top)
                    newImageSize.Y += labelTradeNotice.Height;

                b = b.Clone(newImageSize, b.PixelFormat);
                return b;
            }
        }
    }

}
