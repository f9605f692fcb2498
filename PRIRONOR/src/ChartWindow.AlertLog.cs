/*
 * Paints alert-log markers over the window's first chart, and only when that chart has an
 * alert-log indicator. A pending ResetAlertLog request first re-initializes every displayed alert
 * log. Each marker's time and price are mapped to pixels through the bottom axis and whichever
 * vertical axis is visible. Depending on the log's options, a boxed "A" cap, a line from the cap
 * to the price, and a price dot are drawn. The drawn cap and dot rectangles are stored on the
 * marker as Detect1 and Detect2.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Charting;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        public ChartDataObject ChartData;


        public Font TradeFontSmall;
        public ChartWindowCharts Charts;

        /// <summary>
        /// The next paint consumes this flag and clears it before re-initializing, so one request
        /// leads to exactly one re-initialization pass.
        /// </summary>
        private bool ResetAlertLog = false;

        // IsInverted, ColorSetID and ChartColors stand in ChartWindow.14.cs.

        private void Overlay_PaintAlertLog(Graphics g)
        {
            if (!Charts[0].HasAlertLogIndicator)
                return;

            if (ResetAlertLog)
            {
                ResetAlertLog = false;

                foreach (DisplayAlertLogOnChart D in Charts[0].DisplayedAlertLog)
                    D.Initialize(StrSymbol, this, D.Indicator, ColorSetID, 0, true);
            }

            var axX = Charts[0].TheChart.Axes.Bottom;
            // When the left axis is hidden, prices are mapped through the right axis instead.
            var axY = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
            var r = Charts[0].TheChart.Chart.AdjustedChartRect;

            // Saved so the finally block below can put it back after drawing.
            var oldSmoothingMode = g.SmoothingMode;
            g.SmoothingMode = MTSettings.DoAntialiasing;

            foreach (DisplayAlertLogOnChart D in Charts[0].DisplayedAlertLog)
            {
                lock (D.DispList)
                {
                    // The count is read once before the loop, and the error message below reports
                    // it next to the live DispList.Count.
                    int al = D.Count;
                    try
                    {
                        for (int dum = 0; dum < al; dum++)
                        {
                            try
                            {
                                MTAlertLogDisplayedOnChart A = D.DispList[dum];
                                MTAlertLogRec al1 = A.Alert;

                                // Check Options
                                int pos = D.DisplayMethod;
                                // Every marker's cap shows the same fixed text.
                                string txt = "A";

                                // On an inverted chart the negated price is mapped, matching how
                                // the axis is laid out.
                                int y1 = axY.CalcPosValue(IsInverted ? -A.Price : A.Price);

                                // The alert's log time in ticks is converted to an X value, and
                                // its absolute value is mapped to pixels.
                                int x1 = axX.CalcPosValue(Math.Abs(ChartData.ChartOrigToX(al1.LogDT.Ticks)));

                                // Both rectangles are cleared up front, so markers outside the
                                // plot or with parts turned off keep empty rectangles.
                                A.Detect1 = Rectangle.Empty;
                                A.Detect2 = Rectangle.Empty;

                                // Only markers strictly between the plot's left and right edges
                                // are drawn.
                                if (x1 > r.Left && x1 < r.Right)
                                {
                                    Color odd1 = A.LineCol;
                                    Color odd2 = odd1.Fade(Color.White, 0.4);
                                    // The gradient runs from the line colour down to a copy
                                    // darkened halfway toward black, and the text uses a contrast
                                    // colour.
                                    Color odd3 = odd1.Fade(Color.Black, 0.5);
                                    Color odd4 = odd1.GetContrastColor();


                                    SizeF sz;


                                    sz = txt.Measure(TradeFontSmall);
                                    float w = sz.Width;


                                    RectangleF ra;

                                    // DisplayMethod 1 puts the cap at the plot bottom and 0 puts
                                    // it just under the legend. 2 puts it above the candle high,
                                    // and any other value puts it below the candle low. The box is
                                    // the text width plus 3 px padding on each side, so text 8 px
                                    // wide gives a box 14 px wide starting at x1 - 7.
                                    if (pos == 1) ra = new RectangleF(x1 - w / 2f - 3, r.Bottom - sz.Height + 3, w + 6, sz.Height);
                                    else if (pos == 0) ra = new RectangleF(x1 - w / 2f - 3, Charts[0].maxLegendY + 1, w + 6, sz.Height);
                                    else if (pos == 2) // Above Candle
                                    {
                                        int n = A.CandleNumber;
                                        // The candle index is clamped to the valid range, so index
                                        // 120 with 100 candles uses candle 99. With no candles the
                                        // index becomes 0 and the lookup throws, which the catch
                                        // below logs.
                                        n = Math.Max(0, Math.Min(n, ChartData.ChartCandles.Count - 1));
                                        double p = ChartData.ChartCandles[n].High;
                                        int y2 = axY.CalcPosValue(IsInverted ? -p : p);
                                        ra = new RectangleF(x1 - w / 2f - 3, y2 - 1 - sz.Height, w + 6, sz.Height);
                                    }
                                    else
                                    {
                                        int n = A.CandleNumber;
                                        n = Math.Max(0, Math.Min(n, ChartData.ChartCandles.Count - 1));
                                        double p = ChartData.ChartCandles[n].Low;
                                        int y2 = axY.CalcPosValue(IsInverted ? -p : p);
                                        ra = new RectangleF(x1 - w / 2f - 3, y2 + 1, w + 6, sz.Height);
                                    }

                                    // This is the text's horizontal centre (box left + padding +
                                    // half width), which works out to x1.
                                    float basepos = ra.X + 3 + w / 2;


                                    Brush fore = Paintbox.Brush(odd4);
                                    Pen back = Paintbox.Pen(ChartColors.Back);
                                    Brush backb = Paintbox.Brush(ChartColors.Back);
                                    Pen forep = Paintbox.Pen(odd1);


                                    using (LinearGradientBrush br = new LinearGradientBrush(ra, odd1, odd3, LinearGradientMode.Vertical))
                                        using (GraphicsPath path = RoundedRect(ra, -1))
                                        {

                                            // A price of 0 is treated as no price, so neither the
                                            // connecting line nor the dot is drawn.
                                            if (D.ShowConnectingLine && A.Price!=0)
                                                g.DrawLine(forep, basepos, ra.Y, basepos, y1);

                                            if (D.ShowCap)
                                            {
                                                g.FillPath(br, path);
                                                g.DrawPath(back, path);

                                                g.DrawString(txt, TradeFontSmall, fore, basepos - sz.Width / 2, ra.Y);

                                                A.Detect1 = ra;
                                            }

                                            if (D.ShowPricePoint && A.Price!=0)
                                            {
                                                using (Pen op = new Pen(odd1, 1))
                                                using (SolidBrush obr = new SolidBrush(odd1))
                                                {
                                                    g.FillEllipse(obr, basepos - 3, y1 - 3, 6, 6);
                                                    g.DrawEllipse(back, basepos - 4, y1 - 4, 8, 8);
                                                    g.DrawLine(op, basepos - 5, y1, basepos + 5, y1);

                                                    // The stored area is a 12 px square centred on the
                                                    // dot, slightly larger than the 8 px ring.
                                                    A.Detect2 = new RectangleF(basepos - 6, y1 - 6, 12, 12);
                                                }
                                            }
                                        }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged with the symbol, the marker index and both
                                // counts, and the loop then moves on to the next marker.
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"PaintAlertLog err: Sym={this.Symbol.Symbol}, fillnum={dum} kount={D.DispList.Count} preloop count = {al}");
                            }
                        }
                    }
                    finally
                    {
                        g.SmoothingMode = oldSmoothingMode;
                    }
                }
            }

            return;
        }


    }
}
