/*
 * Fills the countdown box with how much of the newest candle is still to come, in a unit that
 * depends on how the chart closes candles: time left for time-based charts, ticks or volume left
 * for tick and volume charts, and price range left for range and Kase charts. DoBoxStrings takes
 * the last candle from the parent window under its lock, writes the text into the second slot of
 * the first box string, and sets Flash when a candle nears or passes its end. PrevT carries a
 * value between calls so that the start of a new candle can be spotted.
 */
using System;
using System.Drawing.Drawing2D;
using System.Linq;

using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public class ChartBoxCountdown : ChartBoxBase
    {
        public ChartBoxCountdown(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.CountdownBox;
            HasGear = false;
        }

        /// <summary>
        /// Holds the previous call's remaining ticks or volume, or the candle count for range and
        /// Kase charts.
        /// </summary>
        private long PrevT = 0;
        private long PrevD = 0;

        protected override void DoBoxStrings()
        {
            try
            {
                BoxStrings = 1;
                BoxString[0, 0] = "";
                string strSeconds = "-";

                ChartCandle CurrChartCandleCopy = new ChartCandle();
                lock (Parent.ChartWindowLock)
                {
                    // guard against a missing or empty candle list
                    if (Parent.ChartData.ChartCandles == null) return;
                    if (Parent.ChartData.ChartCandles.Count == 0) return;

                    // Only the fetch of the last candle is done under ChartWindowLock; the rest of
                    // the method reads it outside the lock. If either guard above returns, the
                    // second slot keeps whatever an earlier call wrote.
                    CurrChartCandleCopy = Parent.ChartData.ChartCandles[Parent.ChartData.ChartCandles.Count - 1];
                }
                // Candles that stand for spans of time count down the time left.
                if (Parent.ChartData.ChartIsTimeBased)
                {
                    // The limit label is built once from CandleSize, which is in ticks, and is
                    // kept on the parent while non-empty. A 5-minute candle divides evenly by a
                    // minute and gives "5m", 30 seconds gives "30s", and 90 seconds matches
                    // neither test and gives "1:30".
                    if (Parent.CountdownLimit == "")
                    {
                        if (Parent.ChartData.CandleSize % (60 * TimeSpan.TicksPerSecond) == 0)
                            Parent.CountdownLimit = $"{(Parent.ChartData.CandleSize / (60 * TimeSpan.TicksPerSecond))}m";
                        else
                            if (Parent.ChartData.CandleSize < (60 * TimeSpan.TicksPerSecond))
                            Parent.CountdownLimit = $"{(Parent.ChartData.CandleSize / TimeSpan.TicksPerSecond)}s";
                        else
                            Parent.CountdownLimit = $"{(Parent.ChartData.CandleSize/(60*TimeSpan.TicksPerSecond))}:{((Parent.ChartData.CandleSize%(60*TimeSpan.TicksPerSecond))/TimeSpan.TicksPerSecond):00}";
                    }

                    // Times are compared in milliseconds, using the synced UTC clock rather than
                    // the local one.
                    double msNow = MTSettings.UtcNowSynced.Ticks / TimeSpan.TicksPerMillisecond;

                    // Once more than one candle span has passed since the last candle opened and
                    // no newer candle exists, there is nothing to count down, so "-" is shown.
                    if ((msNow - CurrChartCandleCopy.OrigTimestamp / TimeSpan.TicksPerMillisecond) > (Parent.ChartData.CandleSize / TimeSpan.TicksPerMillisecond))
                        strSeconds = $"-";
                    else
                    {
                        // tElapsed is the time left in ticks, the span minus the time since the
                        // candle opened. A 5-minute candle opened 3 min 20 s ago leaves 100 s and
                        // shows "1:40 / 5m"; with 45 s left it shows "45s / 5m".
                        long tElapsed = Parent.ChartData.CandleSize - (Convert.ToInt64((msNow - CurrChartCandleCopy.OrigTimestamp / TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond));
                        // Flash is set only while it is zero, and only in the last second.
                        if (Flash == 0 && tElapsed < TimeSpan.TicksPerSecond)
                            Flash = DateTime.Now.Ticks;

                        if (tElapsed >= (60 * TimeSpan.TicksPerSecond))
                            strSeconds = $"{(tElapsed / (60 * TimeSpan.TicksPerSecond))}:{((tElapsed % (60 * TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond):00} / {Parent.CountdownLimit}";
                        else
                            strSeconds = $"{(tElapsed / TimeSpan.TicksPerSecond)}s / {Parent.CountdownLimit}";
                    }
                }
                else if (Parent.ChartType == MTChartType.Tick_Candlestick || Parent.ChartType == MTChartType.Tick_OHLC || Parent.ChartType == MTChartType.Line_Tick)
                {
                    // A 500-tick candle holding 320 ticks shows "180 / 500t". Flash is set when
                    // the count reaches zero or rises above the previous call's value, which
                    // happens when a fresh candle replaces a filled one.
                    long ticksRemaining = Parent.ChartData.CandleSize - CurrChartCandleCopy.NumTicks;
                    strSeconds = $"{Parent.ChartData.CandleSize - CurrChartCandleCopy.NumTicks} / {Parent.ChartData.CandleSize}t";
                    if (Flash == 0 && (ticksRemaining <= 0 || ticksRemaining > PrevT))
                        Flash = DateTime.Now.Ticks;

                    PrevT = ticksRemaining;
                }
                else if (Parent.ChartType == MTChartType.Volume_Candlestick || Parent.ChartType == MTChartType.Volume_OHLC)
                {
                    double volRemaining = Parent.ChartData.CandleSize - CurrChartCandleCopy.Volume;
                    strSeconds = String.Format("{0} / {1}v", Parent.ChartData.CandleSize - CurrChartCandleCopy.Volume, Parent.ChartData.CandleSize);
                    if (Flash == 0 && (volRemaining <= 0 || volRemaining > PrevT))
                        Flash = DateTime.Now.Ticks;

                    // Volume is handled like ticks, but the remaining volume is rounded to a whole
                    // number before it is kept for the next comparison.
                    PrevT = Convert.ToInt64(volRemaining);
                }
                else if (Parent.ChartType == MTChartType.Kase_Candlestick || Parent.ChartType == MTChartType.Kase_OHLC)
                {
                    // The range left is the range size minus the last candle's High minus Low, and
                    // both numbers go through the chart's value format. Flash is set when the
                    // candle count differs from the remembered one, and PrevT is updated only
                    // then.
                    double denomination = ChartDataObject.FromLongToRangeSize(Parent.ChartData.CandleSize);
                    strSeconds = $"{ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency,Parent.ChartData.IsBTC, denomination - CurrChartCandleCopy.High + CurrChartCandleCopy.Low, denomination - CurrChartCandleCopy.High + CurrChartCandleCopy.Low, Parent.Charts[0].ChartValueFormatString)} / {ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency,Parent.ChartData.IsBTC, denomination, denomination, Parent.Charts[0].ChartValueFormatString)}r";
                    if (Flash == 0 && PrevT != Parent.ChartData.ChartCandles.Count)
                    {
                        Flash = DateTime.Now.Ticks;
                        PrevT = Parent.ChartData.ChartCandles.Count;
                    }
                }
                else if ((Parent.ChartType == MTChartType.Range_Candlestick || Parent.ChartType == MTChartType.Range_OHLC))
                {
                    double denomination = ChartDataObject.FromLongToRangeSize(Parent.ChartData.CandleSize);
                    strSeconds = $"{ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, denomination - CurrChartCandleCopy.High + CurrChartCandleCopy.Low, denomination - CurrChartCandleCopy.High + CurrChartCandleCopy.Low, Parent.Charts[0].ChartValueFormatString)} / {ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, denomination, denomination, Parent.Charts[0].ChartValueFormatString)}r";
                    if (Flash == 0 && PrevT != Parent.ChartData.ChartCandles.Count)
                    {
                        Flash = DateTime.Now.Ticks;
                        PrevT = Parent.ChartData.ChartCandles.Count;
                    }
                }
                else if (Parent.ChartType == MTChartType.PointAndFigure)
                {
                    strSeconds = $"-";
                }
                else if (Parent.ChartType == MTChartType.RenkoChart)
                {
                    strSeconds = $"-";
                }
                BoxString[0,1] = strSeconds;

            }
            catch(Exception ex)
            {
                // Any failure is logged and not rethrown, so the box keeps the text from an
                // earlier call.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"ChartBoxCountdown.DoBoxStrings (should not be a big deal) EX: Symbol={Parent.Symbol}  InstanceID={Parent.InstanceID}");
            }
        }
    }
}
