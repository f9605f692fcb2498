/*
 * Draws the chart's buying/selling pressure gauge from the chart's positive and negative volume
 * sums, keeps a cached index for the order being dragged, and works out where risk/reward drawings
 * were filled, stopped or targeted. panelPressure_Paint hands off to panelPressureOritinal_Paint
 * when Pressure_UseOriginal is set. Both paint routines log exceptions through MTError instead of
 * letting them escape the paint event. RecalcProfitLossRectangles refreshes the shared RRValues
 * list on every call, but it rescans candles only when its input fingerprint changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using System.Speech.Synthesis;
using DynamicExpresso;
using Size = System.Drawing.Size;
using ScrollBar = System.Windows.Forms.ScrollBar;

namespace PRIRONOR {
    public partial class ChartWindow {

        private void panelPressure_Paint(object sender, PaintEventArgs e)
        {
            if (Pressure_UseOriginal) {
                panelPressureOritinal_Paint(sender, e);
                return;
            }

            try {
                if (ChartData == null) return;
                Graphics gr = e.Graphics;
                // The gauge is vertical, so the panel height is the full scale and its midpoint is
                // the zero line. Pdx is one pixel less than the width so that DrawRectangle's
                // outline stays inside the panel.
                int xposmax = panelPressure.Height;
                int Pdx = panelPressure.Width - 1;

                double pos = ChartData.Volumes.SumPos;
                // SumNeg is negated so that neg counts as a magnitude alongside pos.
                double neg = -ChartData.Volumes.SumNeg;
                double tot = pos+neg;
                Brush brushTop = null;
                // These defaults cover tot <= 0: Rect1 equal to the height makes the background
                // fill below cover the whole panel before the early return.
                int Rect1 = xposmax, Rect2 = 0;
                if (tot > 0)
                {
                    if (pos > neg)
                    {
                        // Worked example: with height 100, pos 75 and neg 25, (pos-neg)/tot is
                        // 0.5, so Rect1 is 25 and Rect2 is 50. The up bar rises a quarter of the
                        // panel above the midline.
                        Rect1 = Convert.ToInt32((xposmax * (1.0 - (pos - neg) / tot)) / 2);
                        Rect2 = xposmax/2;
                        brushTop = Paintbox.Brush(ChartColors.VolumeUp);
                    }
                    else {
                        // Worked example: with pos 25 and neg 75, Rect2 is 100*1.5/2 = 75, so the
                        // down bar runs from 50 to 75. Equal sums also land here and give a
                        // zero-height bar at the midline.
                        Rect2 = Convert.ToInt32((xposmax * (1.0 + (neg - pos) / tot)) / 2);
                        Rect1 = xposmax / 2;
                        brushTop = Paintbox.Brush(ChartColors.VolumeDown);
                    }
                }

                Brush bb = Paintbox.Brush(ChartColors.Back);
                Pen pLine = Paintbox.Pen(ChartColors.Text);

                gr.FillRectangle(bb, 0, 0, Pdx, Rect1);
                if (tot <= 0) return;
                gr.FillRectangle(brushTop, 0, Rect1, Pdx, Rect2 - Rect1);
                gr.DrawRectangle(pLine, 0, Rect1, Pdx, Rect2-Rect1);

                // Clears everything below the bar. The +1 keeps the bar's bottom outline row from
                // being painted over.
                gr.FillRectangle(bb, 0, Rect2 + 1, Pdx, xposmax - Rect2);

                // Draws the 3-pixel zero line one pixel above centre. It comes last so it sits on
                // top of the bar.
                gr.DrawLine(Paintbox.Pen(ChartColors.Last,3.0f), 0, xposmax / 2 - 1, Pdx, xposmax / 2 - 1);
            }
            catch (Exception ex)
            {
                var er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"Chart PanelPressure_Paint: {ChartData.Symbol}");
                MTError.AddError(er);
            }
        }

        private void panelPressureOritinal_Paint(object sender, PaintEventArgs e)
        {
            try {
                if (ChartData == null) return;
                Graphics gr = e.Graphics;
                int Pdy = panelPressure.Height;
                int Pdx = panelPressure.Width - 1;

                double pos = ChartData.Volumes.SumPos;
                double neg = -ChartData.Volumes.SumNeg;
                double tot = pos + neg;
                // portion is the negative share of total volume. It is 0 when there is no volume,
                // which avoids dividing by zero.
                double portion = tot == 0 ? 0 : neg / tot;

                Brush brushTop = null;
                int Rect1 = Pdy, Rect2 = 0;
                float halfPdy = Pdy / 2f;
                float Rec2P = 0 + halfPdy;
                Brush  bb = Paintbox.Brush(ChartColors.Back);
                Pen pLine = Paintbox.Pen(ChartColors.Text);

                if (portion >= 0)
                {
                    gr.FillRectangle(bb, 0, 0, Pdx, Pdy);
                    // Rect1 reduces to halfPdy*portion, so the up bar's height is halfPdy*pos/tot.
                    // Example: height 100, pos 75, neg 25 gives portion 0.25.
                    // Convert.ToInt32(12.5) rounds to even, 12, so the up bar spans 12 to 50.
                    Rect1 = Convert.ToInt32((Rec2P - halfPdy*(1-portion)));
                    Rect2 = Convert.ToInt32(Rec2P);
                    brushTop = Paintbox.Brush(ChartColors.VolumeUp);
                    gr.FillRectangle(brushTop, 0, Rect1, Pdx, Rect2 - Rect1);
                    gr.DrawRectangle(pLine, 0, Rect1, Pdx, Rect2 - Rect1);

                    // The down bar starts at the midline and is halfPdy*portion tall. Continuing
                    // the example, it spans 50 to 62. Rect2 is computed before Rect1 is
                    // overwritten because it depends on the old Rect1.
                    Rect2 = Convert.ToInt32(Rect1 + halfPdy);
                    Rect1 = Convert.ToInt32(Rec2P);
                    brushTop = Paintbox.Brush(ChartColors.VolumeDown);

                    gr.FillRectangle(brushTop, 0, Rect1, Pdx, Rect2 - Rect1);
                    gr.DrawRectangle(pLine, 0, Rect1, Pdx, Rect2 - Rect1);
                }

                // With no volume, portion is 0 and the up bar fills the whole top half. The
                // midline is skipped in that case.
                if (tot <= 0) return;
                gr.DrawLine(Paintbox.Pen(ChartColors.Last, 3.0f), 0f, Rec2P - 1, Pdx, Rec2P - 1);
            }
            catch (Exception ex)
            {
                var er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"Chart PanelPressure_Paint: {ChartData.Symbol}");
                MTError.AddError(er);
            }
        }

        private TradeCapsule GetPlacingOrderCapsule() {
            // The cached PlacingOrderDragIndex is trusted only if it is in range and still points
            // at the order with PlacingOrderDragID. The list may have been reordered or shrunk
            // since the index was stored.
            if (!(PlacingOrderDragIndex >= 0 && PlacingOrderDragIndex < VTR.TradeCapsuleList.Count) ||
                VTR.TradeCapsuleList[PlacingOrderDragIndex].OrderID != PlacingOrderDragID) {
                // The search result is written back, so a missing order leaves the cache at -1 and
                // the next call searches again.
                PlacingOrderDragIndex = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == PlacingOrderDragID);
            }
            return PlacingOrderDragIndex == -1 ? null : VTR.TradeCapsuleList[PlacingOrderDragIndex];
        }

        //used for risk reward drawing items having their profit and loss rectangles recalculated separately
        //here we find the first candle beyond the yLim and yStop chart cooridnates.
        private void RecalcProfitLossRectangles(ChartDrawItem_RiskReward RRItem, int RRIndex) {
            // Nothing is computed without candles, because the fingerprint below reads the last
            // candle.
            if (!(ChartData != null && ChartData.ChartCandles != null) || ChartData.ChartCandles.Count == 0) return;

            // A weighted sum of the item's anchors, pixel positions, the candle count and the last
            // candle's range. It serves as a change fingerprint: if it matches
            // LastInternalRecalcHash, the candle scan below is skipped.
            double RRHash = RRItem.Coords[0].XDT * 0.123 + RRItem.Coords[0].XDTStart * 0.213 +
                            RRItem.Coords[0].XDTStartOffset * 1.422 +
                            RRItem.Coords[1].XDT * 0.542 + RRItem.Coords[1].XDTStart * 0.621 +
                            RRItem.Coords[1].XDTStartOffset * 2.753 +
                            RRItem.Coords[2].XDT * 0.956 + RRItem.Coords[2].XDTStart * 0.412 +
                            RRItem.Coords[2].XDTStartOffset * 1.621 +
                            ChartData.ChartCandles.Count * 0.456 +
                            RRItem.PixelCoord[0].X * 0.512 + RRItem.PixelCoord[0].Y * 0.934 +
                            RRItem.PixelCoord[1].X * 0.453 + RRItem.PixelCoord[1].Y * 0.843 +
                            RRItem.PixelCoord[2].X * 0.843 + RRItem.PixelCoord[2].Y * 0.198 +
                            ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].High * 0.432 +
                            ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].Low * 0.981;

            double yLim = RRItem.Coords[0].Y;
            double yStop = RRItem.Coords[1].Y;
            double yTarget = RRItem.Coords[2].Y;
            // Callers may pass -1 to have the item's slot found by UniqueID among the first
            // RRValuesTot entries.
            if (RRIndex == -1) {
                for (int q = 0; q < RRValuesTot; q++) {
                    if (RRValues[q].ID == RRItem.UniqueID) {
                        RRIndex = q;
                        break;
                    }
                }
            }

            // If the item has no slot, it takes the slot at RRValuesTot when the list already has
            // room there, and otherwise the list grows. These values are refreshed on every call,
            // unlike the rectangles.
            if (RRIndex == -1 || !(RRIndex < RRValuesTot)) {
                if (RRValuesTot < RRValues.Count) {
                    RRIndex = RRValuesTot;
                    RRValues[RRIndex] = new RiskRewardValues(RRItem.RRQty, yLim, yStop, yTarget, RRItem.UniqueID);
                } else RRValues.Add(new RiskRewardValues(RRItem.RRQty, yLim, yStop, yTarget, RRItem.UniqueID));
            } else {
                RRValues[RRIndex] = new RiskRewardValues(RRItem.RRQty, yLim, yStop, yTarget, RRItem.UniqueID);
            }

            if (RRItem.LastInternalRecalcHash != RRHash) {
                RRItem.LastInternalRecalcHash = RRHash;

                ChartCandle candle;
                candle = new ChartCandle();

                double cleft = Math.Min(Math.Min(RRItem.ChartCoord[0], RRItem.ChartCoord[1]), RRItem.ChartCoord[2]);
                double cRight = Math.Max(Math.Max(RRItem.ChartCoord[0], RRItem.ChartCoord[1]), RRItem.ChartCoord[2]);
                // The span is rounded inward so that only whole timestamps inside the drawing are
                // searched.
                cleft = Math.Ceiling(cleft);
                cRight = Math.Floor(cRight);

                candle.Timestamp = Convert.ToInt64(cleft);

                int n1 = ChartData.ChartCandles.BinarySearch(candle, new CandleTimestampComparer());
                // A miss returns the complement of the insertion point. Example: with timestamps
                // 100, 200, 300 and cleft 150, ~n1 is 1, the first candle at or after 150. A value
                // past the end is clamped to the last candle.
                if (n1 < 0) n1 = Math.Min(~n1, ChartData.ChartCandles.Count - 1);

                candle.Timestamp = Convert.ToInt64(cRight);
                int n2 = ChartData.ChartCandles.BinarySearch(candle, new CandleTimestampComparer());
                if (n2 < 0) n2 = Math.Min(~n2, ChartData.ChartCandles.Count - 1);

                // True when the limit price lies below the stop price. This decides which candle
                // extreme counts as touching each level.
                bool isLimUpward = RRItem.Coords[0].Y < RRItem.Coords[1].Y;

                int n3 = -1;
                int n4 = -1;

                double CyStop = yLim;
                int n6 = -1;
                double CyTarget = yLim;

                for (int q = n1; q <= n2; q++) {
                    candle = ChartData.ChartCandles[q];
                    // The entry candle n3 is the first one whose range contains yLim. Stop and
                    // target are tested only on later candles, because of the else.
                    if (n3 == -1 && yLim >= candle.Low && yLim <= candle.High) n3 = q;
                    else if (n3 != -1) {
                        // The stop test runs before the target test, so a candle that reaches both
                        // counts as a stop hit.
                        if ((isLimUpward && candle.High >= yStop) || (!isLimUpward && candle.Low <= yStop)) {
                            n4 = q;
                            CyStop = yStop;
                            break;
                        }
                        if ((isLimUpward && candle.Low <= yTarget) || (!isLimUpward && candle.High >= yTarget)) {
                            n6 = q;
                            CyTarget = yTarget;
                            break;
                        }
                        // If no level is hit by the last candle in range, that candle's extreme
                        // beyond yLim marks a partial move, and its price replaces the level.
                        if (q == n2) {
                            if (isLimUpward && candle.High > yLim) {
                                n4 = q;
                                CyStop = candle.High;
                            } else if (!isLimUpward && candle.Low < yLim) {
                                n4 = q;
                                CyStop = candle.Low;
                            } else {
                                if (isLimUpward && candle.Low < yLim) {
                                    n6 = q;
                                    CyTarget = candle.Low;
                                } else if (!isLimUpward && candle.High > yLim) {
                                    n6 = q;
                                    CyTarget = candle.High;
                                }
                            }
                        }
                    }
                }

                // Both rectangles are cleared first, so a drawing with no entry candle or no axes
                // shows neither.
                RRItem.ProfitR = new Rectangle(0, 0, 0, 0);
                RRItem.LossR = new Rectangle(0, 0, 0, 0);

                if (n3 != -1 && RRItem.HAxis != null && RRItem.VAxis != null) {
                    int x1 = RRItem.HAxis.CalcPosValue(ChartData.ChartCandles[n3].Timestamp);
                    int y1 = RRItem.VAxis.CalcPosValue(yLim);

                    if (n4 != -1) {
                        int x2 = RRItem.HAxis.CalcPosValue(ChartData.ChartCandles[n4].Timestamp);
                        int y2 = RRItem.VAxis.CalcPosValue(CyStop);
                        // A stop-side exit (n4) fills ProfitR, and a target-side exit (n6) fills
                        // LossR. At most one is set because the scan breaks on the first hit. Min
                        // and Abs give a positive height whichever way the pixel axis runs.
                        RRItem.ProfitR = new Rectangle(x1, Math.Min(y1, y2), x2 - x1, Math.Abs(y2 - y1));
                    } else if (n6 != -1) {
                        int x2 = RRItem.HAxis.CalcPosValue(ChartData.ChartCandles[n6].Timestamp);
                        int y2 = RRItem.VAxis.CalcPosValue(CyTarget);

                        RRItem.LossR = new Rectangle(x1, Math.Min(y1, y2), x2 - x1, Math.Abs(y2 - y1));
                    }
                }
            }
        }
    }
}
