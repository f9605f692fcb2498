/*
 * Measures trading pace as a percentage. For each candle it takes the average volume of the
 * candles in the current period group, whose boundaries come from PassedOffsets, and divides it by
 * a historical average. SetValues decodes the averaging choice into either a count of period
 * groups (day mode) or a number of hours (hour mode), and ClearState sizes the buffers to match.
 * Day mode keeps one entry per group, summing per-candle averages and candle counts; hour mode
 * keeps one entry per candle, trimmed by time. SaveState and RestoreState snapshot all of this for
 * backtracking, and GetMinMaxY pins the axis at 0 with a top of at least 100.
 */
using PRIRONOR.Shared;
using RegWin;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_Pace : Indicator
    {
        #region Params
        public const int ID_Period = 1;
        public const int ID_Averaging = 2;

        public const int ID_ColorThick = 100200;
        #endregion
        /// <summary>
        /// CurrOffset indexes PassedOffsets. LastStoredOffset starts at -1 in ClearState, so the
        /// first candle always opens a new day-mode slot.
        /// </summary>
        private struct State
        {
            public int CurrOffset;							// which period group are we up to?
            public int LastStoredOffset;							// last period group stored
        }

        #region Volume tracking
        /// <summary>
        /// VolumesBuffer holds the volumes of the current period group, up to period entries, and
        /// is emptied at each group boundary. In day mode the Tot buffers hold per-group sums and
        /// candle counts; in hour mode they hold per-candle averages and x positions.
        /// </summary>
        private FIFOQueue VolumesBuffer;
        private FIFOQueue SavedVolumesBuffer;
        private FIFOQueue TotVolumesBuffer;
        private FIFOQueue SavedTotVolumesBuffer;
        private FIFOQueue TotPeriodsBuffer;
        private FIFOQueue SavedTotPeriodsBuffer;
        #endregion
        #region State handling
        private State SavedState;   // For backtracking
        private State CurrentState; // Current recursive state
        #endregion
        /// <summary>
        /// (Traded) Header describing the indicator.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                var result = new IndFileHeader();
                result.ID = "Pace";
                result.Name = "Pace";
                result.ShortName = "Pace";
                result.CompiledType = typeof(Ind_Pace);
                result.Version = new Version(1, 0, 0, 0);
                result.ValueNames = new List<string>() { "Line" };
                result.Description = "It shows(in %) the amount of volume in the last X time period compared to the average of the same time period in the last averaging period. So if period is 5 min and averaging period is 1 day, it compares the volume in the last 5 minutes to an average of all 5 minute volume periods’ volumes during the last day.";

                return result;
            }
        }
        /// <summary>
        /// False if it cannot be used for past data (e.g. Volume %)
        /// </summary>
        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
        /// <summary>
        /// The default OnChart setting for this indicator.
        /// </summary>
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        private FastLine theSeries;
        private int maxcount = 0;
        private int period;      // Cache for ParamValues[ID_Period].IntValue
        private int average;     // Cache for ParamValues[ID_Averaging].IntValue
        /// <summary>
        /// True when the averaging choice is a number of hours. This switches both buffer sizing
        /// and the pace formula.
        /// </summary>
        private bool Hours;
        public Ind_Pace()
        {
            // The item IDs encode the window: 0 means all data, 1 to 10 mean days, and 11 to 14
            // mean 1 to 4 hours.
            var averagingList = new IndComboItem[] { new IndComboItem(0, "All Chart Data"),
                                                    new IndComboItem(1, "Last Day"),
                                                    new IndComboItem(11, "Last Hour"),
                                                    new IndComboItem(12, "Last 2 Hours"),
                                                    new IndComboItem(13, "Last 3 Hours"),
                                                    new IndComboItem(14, "Last 4 Hours"),
                                                    new IndComboItem(2, "Last 2 Days"),
                                                    new IndComboItem(3, "Last 3 Days"),
                                                    new IndComboItem(4, "Last 4 Days"),
                                                    new IndComboItem(5, "Last 5 Days"),
                                                    new IndComboItem(6, "Last 6 Days"),
                                                    new IndComboItem(7, "Last 7 Days"),
                                                    new IndComboItem(8, "Last 8 Days"),
                                                    new IndComboItem(9, "Last 9 Days"),
                                                    new IndComboItem(10, "Last 10 Days")
            };
            #region Params
            IndParamCollection def = new IndParamCollection();
            def.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            def.Add(IndParamDef.NewComboBoxParam(ID_Averaging, "Averaging Period", 0, averagingList));
            def.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line"));

            ParamDefinitions = def;
            #endregion Setup Params

            #region Setup Series
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];

            ParamDefinitions[100002].DefaultValue.IntValue = 1;
            ParamDefinitions[100002].HideParam = true;
        }
        /// <summary>
        /// Names with recent param settings.
        /// </summary>
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        /// <summary>
        /// Return a short name including key parameters in a format suitable for tables
        /// </summary>
        public override string ShortNameWithParams { get { return string.Format("^1Pace({0})", ParamsString()); } }

        /// <summary>
        /// Return a string describing the key parameters used for Quik tables.
        /// </summary>
        /// <returns></returns>
        public override string ParamsString(CultureInfo culture = null)
        {
            int num = ParamValues[ID_Averaging].IntValue;
            // Examples with period 20: averaging 12 gives "20,2h", 0 gives "20,all" and 3 gives
            // "20,3d".
            if (num >= 11) return string.Format(@"{0},{1}", ParamValues[ID_Period].IntValue.ToString(), (num - 10).ToString() + "h");
            return string.Format(@"{0},{1}", ParamValues[ID_Period].IntValue.ToString(), num == 0 ? "all" : num.ToString() + "d");
        }
        #region Main Indicator routines

        protected override void SetValues()
        {
            period = Math.Max(ParamValues[ID_Period].IntValue, 1);
            // A choice of 0 becomes 200, so "All Chart Data" keeps up to 200 groups in day mode.
            // IDs 11 to 14 become 1 to 4 hours, and 200 falls outside the hour range.
            average = Math.Max(ParamValues[ID_Averaging].IntValue == 0 ? 200 : ParamValues[ID_Averaging].IntValue, 1);
            if (average >= 11 && average < 200)
            {
                average -= 10;
                Hours = true;
            }
            else Hours = false;
            #region Setup Series
            theSeries = (FastLine)PassedSeries[0];
            #endregion Setup Series
            SetColorThicknessStyle(theSeries, ID_ColorThick, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            // The state restarts at the first period group.
            CurrentState = new State { }; // default values
            CurrentState.LastStoredOffset = -1;
            VolumesBuffer = new FIFOQueue(period);
            SavedVolumesBuffer = new FIFOQueue(period);
            if (!Hours)
            {
                TotVolumesBuffer = new FIFOQueue(average);
                SavedTotVolumesBuffer = new FIFOQueue(average);
                TotPeriodsBuffer = new FIFOQueue(average);
                SavedTotPeriodsBuffer = new FIFOQueue(average);
            }
            else
            {
                // Hour mode stores one entry per candle, so capacity scales with the hours.
                // Example: 2 hours gives 2·60·40 = 4800 entries.
                int size = average * 60 * 40;   // assume no more than 40 ticks per minute
                TotVolumesBuffer = new FIFOQueue(size);
                SavedTotVolumesBuffer = new FIFOQueue(size);
                TotPeriodsBuffer = new FIFOQueue(size);
                SavedTotPeriodsBuffer = new FIFOQueue(size);
            }
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // No null checks are needed because ClearState always allocates all six buffers.
            SavedVolumesBuffer.CopyTo(VolumesBuffer);
            SavedTotVolumesBuffer.CopyTo(TotVolumesBuffer);
            SavedTotPeriodsBuffer.CopyTo(TotPeriodsBuffer);

        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            VolumesBuffer.CopyTo(SavedVolumesBuffer);
            TotVolumesBuffer.CopyTo(SavedTotVolumesBuffer);
            TotPeriodsBuffer.CopyTo(SavedTotPeriodsBuffer);
        }

        /// <summary>
        /// Return a negative number if this indicator needs earlier data loaded.
        /// +ve means offset, -ve means periods; 0 is default.
        /// </summary>
        /// <returns></returns>
        public override int BarsNeededForAccurateValue()
        {
            // This is a fixed request. Per the summary, a negative value counts periods rather
            // than offsets.
            return -5;
        }


        /// <summary>
        /// Calculate the indicator value at idx
        /// </summary>
        /// <param name="xCoord"></param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Calls between candles contribute zero volume. Note that this modifies the passed
            // candle object itself.
            if (!onCandle) candle.Volume = 0;
            // The loop advances past every boundary the candle has reached, so a gap can cross
            // several at once. The timestamp is multiplied by 10000 to compare with ChartTo. Each
            // advance empties VolumesBuffer so the average covers only the current group.
            while (CurrentState.CurrOffset < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.CurrOffset].ChartTo) // Match instant before start of new period
            {
                CurrentState.CurrOffset++;
                VolumesBuffer.Clear();
            }

            // Negative volumes are counted as zero.
            double Volume = candle.Volume > 0 ? candle.Volume : 0;
            VolumesBuffer.Add(Volume);
            double pace;
            if (Hours)
            {
                // In hour mode each candle appends the current group's average and its xCoord, and
                // entries older than average·3,600,000 x-units are dropped. Example: average 2 at
                // xCoord T gives a limit of T − 7,200,000.
                TotVolumesBuffer.Add(VolumesBuffer.Average);
                TotPeriodsBuffer.Add(xCoord);
                var limit = xCoord - average * 3600000L;
                while (TotPeriodsBuffer.First < limit)
                {
                    TotPeriodsBuffer.DeleteFirst();
                    TotVolumesBuffer.DeleteFirst();
                }
            }
            else
            {
                // In day mode the first candle of a new group opens a slot with count 1, and later
                // candles in that group add their running average and increment the count. Buffer
                // capacity is average, so only the most recent groups are kept.
                if (CurrentState.LastStoredOffset != CurrentState.CurrOffset)
                {
                    CurrentState.LastStoredOffset = CurrentState.CurrOffset;
                    TotVolumesBuffer.Add(VolumesBuffer.Average);
                    TotPeriodsBuffer.Add(1);
                }
                else
                {
                    TotVolumesBuffer.ReplaceLast(TotVolumesBuffer.Last + VolumesBuffer.Average);
                    TotPeriodsBuffer.ReplaceLast(TotPeriodsBuffer.Last + 1);
                }
            }
            if (Hours)
            {
                // Hour-mode pace is the current group average ×100 divided by the mean of the
                // stored per-candle averages.
                pace = VolumesBuffer.Average * 100 / TotVolumesBuffer.Average;
                if (maxcount < TotVolumesBuffer.Count)
                    maxcount = TotVolumesBuffer.Count;
            }
            else
            {
                // Day-mode pace divides by the overall mean per candle. Example: stored sums of
                // 300 over 30 candles give a mean of 10; a current average of 15 gives a pace of
                // 150.
                if (TotVolumesBuffer.Sum == 0 || TotPeriodsBuffer.Sum == 0)
                    pace = 0;
                else pace = VolumesBuffer.Average * 100 / (TotVolumesBuffer.Sum / TotPeriodsBuffer.Sum);
            }
            SetLinePoint(theSeries, xCoord, pace);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Get the pace series range
            double vol = Indicator.GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax);
            // The axis starts at 0 and reaches at least 100, so the 100% baseline is always
            // visible.
            min = 0; // Always set low value to zero
            max = Math.Max(max, 100); // and high value to at least 100
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The legend shows only the last plotted pace value, or 0 if the series is empty.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
        #endregion

    }
}
