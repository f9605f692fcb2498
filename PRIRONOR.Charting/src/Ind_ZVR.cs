/*
 * Computes an intraday volume ratio: the current session's cumulative volume up to the current
 * candle, as a percentage of the average volume that earlier sessions had reached by the same time
 * after their session start. DoCalcAndPlaceValue keeps one DayPtr per session, at most 20, in
 * Pointers, opening a new one when a chart offset flagged as a day start covers the candle. On
 * each candle it advances every earlier session's cursor to the matching time, adds up the current
 * session, and blends the five parameter colours across the level thresholds. Recalculate runs the
 * base recalculation, repeats it in full when the shown value jumps by more than the Extreme
 * level, and picks a colour id for the value line. ClearState empties the session list and resets
 * the offset cursor.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using System.Globalization;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    //-------------------------------
    [Serializable]
    public class Ind_ZVR : Indicator
    {
        public const int ID_EMA = 1;
        /// <summary>
        /// Colour parameter ids, one per volume band from lowest to highest.
        /// </summary>
        public const int ID_Color_DryUp = 100200;
        public const int ID_Color_Light = 100201;
        public const int ID_Color_Average = 100202;
        public const int ID_Color_High = 100203;
        public const int ID_Color_Extreme = 100204;

        #region Misc
        /// <summary>
        /// Band thresholds in percent of the earlier-session average; a value at or above a
        /// threshold falls in that band, so 90 lies in Average (85 up to 110).
        /// </summary>
        const double ZVRLEVEL_Extreme = 250;
        const double ZVRLEVEL_High = 110;
        const double ZVRLEVEL_Average = 85;
        const double ZVRLEVEL_Light = 60;
        const double ZVRLEVEL_DryUp = 0;

        /// <summary>
        /// Per-session cursor: index is where scanning resumes, firstIndex the session's first
        /// candle, CumulativeVolume the volume summed so far, LastCandleVolume a pro-rated share of
        /// a partly elapsed candle, and LastAddedVolume the last volume added to the current
        /// session so it can be taken back before re-adding.
        /// </summary>
        public struct DayPtr
        {
            public int index;               // curr candle number 
            public int firstIndex;
            public double CumulativeVolume;
            public double LastCandleVolume;
            public double LastAddedVolume;
            public long StartOfDayDT;
            public long SessionStart;
        }
        /// <summary>
        /// The only value copied by SaveState and RestoreState.
        /// </summary>
        private struct State
        {
            public double LastCandleVolume;
        }
        #endregion


        #region Fields/Properties
        private State SavedState;
        private State CurrentState;
        //
        private Bar theSeries;		//this is a working one while recalculating
        //
        private Color ColorDryUp, ColorLight, ColorAverage, ColorHigh, ColorExtreme;
        private double LastVal;
        private Color LastCol;
        //
        private int CurrentOff = -1;
        /// <summary>
        /// Sessions are appended, so the last element is always the newest one, treated as the
        /// current session.
        /// </summary>
        private List<DayPtr> Pointers = new List<DayPtr>();		// per each day
        /// <summary>
        /// Candle number of the last candle processed on a candle.
        /// </summary>
        private int LastCandleNum = -1;
        private double	LastCandleVol = 0;                      // volume on last candle 
        private double	LastCumVol = 0;                         // cumulative for present effective day
        private double	lastAve = 0;                            // average volume for all the days behind
        /// <summary>
        /// The previous value shown in the value line, compared by Recalculate to spot a jump.
        /// </summary>
        private double	PrevValue = 0;
        //
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                   hdr.ID  = "ZVR";
                   //
                   hdr.Name = "Zanger Volume Ratio";		// also used as default value
                   hdr.ShortName = "ZVR";					// also used as default value
                   hdr.CompiledType = typeof( Ind_ZVR );		// also used as default value
                   hdr.Version = new Version(1, 0, 0, 0);
                   hdr.Description = "Zanger Volume Ratio (ZVR) - developed by Dan Zanger.";
                   //
                   hdr.ValueNames = new List<string>(new string[] 
                                                     {"Ratio"                                    
                                                     });

                   return hdr;
            }
         }
        public static IndicatorShowType ShowTypeREF
        {
            // Shown in the lower third of the main pane.
            get { return IndicatorShowType.OnMainLowerThird; }
        }
        public static IndicatorHistOrIntraday HistOrIntraREF
           {
              // Restricted to intraday charts.
              get { return IndicatorHistOrIntraday.IntradayOnly; }
           }

        /// <summary>
        /// When true, values go to LastVal and LastCol instead of a chart series, and the series
        /// binding and colour fading in SetValues are skipped.
        /// </summary>
        public bool FromEncapsulated = false;
        /// <summary>
        /// Earlier sessions that have any volume plus one for the current session; it is updated
        /// only when at least one earlier session exists.
        /// </summary>
        public int NumberOfDays = 0;
        #endregion


        // Constructor ---------------------------------------------------------------------------
        public Ind_ZVR()
        {
            //this indicator is always on the object, empty constructor
            IndParamCollection pars = new IndParamCollection();
            // Each caption shows the upper bound of its band with no decimals, so the dry-up label
            // uses ZVRLEVEL_Light and reads below 60%.
            pars.Add(IndParamDef.NewColorParam(ID_Color_DryUp, string.Format("Dryup <{0:0}%", ZVRLEVEL_Light), Color.FromArgb(128, 128, 128), false));
            pars.Add(IndParamDef.NewColorParam(ID_Color_Light, string.Format("Light <{0:0}%", ZVRLEVEL_Average), Color.FromArgb(155, 165, 0), false));
            pars.Add(IndParamDef.NewColorParam(ID_Color_Average, string.Format("Average <{0:0}%", ZVRLEVEL_High), Color.FromArgb(166, 202, 240), false)); 
            pars.Add(IndParamDef.NewColorParam(ID_Color_High, string.Format("High <{0:0}%", ZVRLEVEL_Extreme), Color.FromArgb(255, 0, 255), false));
            pars.Add(IndParamDef.NewColorParam(ID_Color_Extreme, string.Format("Extreme >{0:0}%", ZVRLEVEL_Extreme), Color.FromArgb(219, 0, 0), false));

            this.ParamDefinitions = pars;

            // series types on chart ... keep order
            this.SeriesTypeList.Add(IndSeriesTypes.Bar);

            // this is for the text line under the parameters row
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];

            // Requests tick data; VTicks is read when pro-rating an earlier session's candle.
            NeedsTickData = true;
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{0}", CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return "ZVR"; }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }




        //-------------------------------
        protected override void SetValues()
        {
            // Resolves the five colours for the parent's colour set (DEFAULT without a parent)
            // and, on a standalone chart, binds and highlights the bar series; any exception is
            // logged instead of thrown.
            try
            {
                if (PassedSeries != null && PassedSeries[0] != null)
                {
                    //
                    if (!FromEncapsulated)
                    {
                        theSeries = (Bar)PassedSeries[0];
                        theSeries.WidestBars = true;
                        Highlight(ref theSeries);
                    }
                    //
                    string ID = "DEFAULT";
                    if (Parent != null)
                    {
                        ID = Parent.ColorSetID;
                    }
                    ColorDryUp  = ParamValues[ID_Color_DryUp].ColorValue.GetColor(ID);
                    ColorLight = ParamValues[ID_Color_Light].ColorValue.GetColor(ID);
                    ColorAverage = ParamValues[ID_Color_Average].ColorValue.GetColor(ID);
                    ColorHigh = ParamValues[ID_Color_High].ColorValue.GetColor(ID);
                    ColorExtreme = ParamValues[ID_Color_Extreme].ColorValue.GetColor(ID);
                    //
                    if (!FromEncapsulated)
                    {
                        // On the main price pane every colour is faded halfway (0.5) toward the
                        // chart background Back1.
                        if (this.ParamValues.OnChart==IndicatorShowType.OnMain )
                        {
                            ColorDryUp = ColorDryUp.Fade(ChartColors.Back1, 0.5);
                            ColorLight = ColorLight.Fade(ChartColors.Back1, 0.5);
                            ColorAverage = ColorAverage.Fade(ChartColors.Back1, 0.5);
                            ColorHigh = ColorHigh.Fade(ChartColors.Back1, 0.5);
                            ColorExtreme = ColorExtreme.Fade(ChartColors.Back1, 0.5);
                        }
                    }
                } else
                {
                    //no series - do nothing
                }
            }
            catch (Exception ee)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee, null);
            }

        }

        // clear the state so the indicator will rebuid the whole thing off new Recalculate in cases of errors, etc.
        public override void ClearState()
        {
            // Emptying Pointers makes the next candle open a fresh session, because the offset
            // loop in DoCalcAndPlaceValue runs while Pointers is empty; CurrentOff −1 restarts the
            // offset scan.
            CurrentState.LastCandleVolume = 0;
            Pointers.Clear();
            CurrentOff = -1;
        }
        /// <summary>
        /// Copies the whole struct back; SaveState below copies it the other way.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }
        public override int BarsNeededForAccurateValue()
        {
            return -20;   // extra for variability
        }

        //---------------- the recalc on candle - special case for ZVR only, other indicator differential types are on their own -------------------
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (!onCandle)
            {
                seriesIndex--;					// not consume the data point, should consume it next time
            }
            else
            {
                // True only for the chart's final candle, the only case in which an earlier
                // session's candle can be pro-rated.
                bool Last = (candle.candlenum == PassedCandles[PassedCandles.Count-1].candlenum);
                //
                if (Intraday)
                {
                    bool Not1stCandleTick = false;
                    //
                    while (Pointers.Count == 0 || (CurrentOff<PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentOff].ChartTo) )
                    {		// next offsets
                        // The loop advances CurrentOff while the candle time times 10000 is at or
                        // past the current offset's ChartTo, and it also runs while Pointers is
                        // empty so that a first session gets opened.
                        CurrentOff++;
                        // Only an offset whose range still contains the candle and that is flagged
                        // StartDay opens a new session.
                        if (CurrentOff < PassedOffsets.Length && candle.Timestamp * 10000 < PassedOffsets[CurrentOff].ChartTo)
                        {
                            if (CurrentOff < PassedOffsets.Length && PassedOffsets[CurrentOff].StartDay)
                            {
                                // The new session starts at this candle with all volumes zero.
                                DayPtr d = new DayPtr();
                                d.StartOfDayDT = PassedOffsets[CurrentOff].OrigFrom;
                                d.SessionStart = PassedOffsets[CurrentOff].OrigSessionStart;
                                d.index = candle.candlenum;
                                d.firstIndex = d.index;
                                d.CumulativeVolume = 0;
                                d.LastCandleVolume = 0;
                                d.LastAddedVolume = 0;
                                // restart pointers
                                for (int i=0; i<Pointers.Count; i++)
                                {
                                    // Every stored session is rewound to its first candle with its
                                    // volumes zeroed, so all of them are summed again against the
                                    // new session's times.
                                    DayPtr dd = Pointers[i];
                                    dd.index = dd.firstIndex;
                                    dd.CumulativeVolume = 0;
                                    dd.LastCandleVolume = 0;
                                    dd.LastAddedVolume = 0;
                                    Pointers[i] = dd;
                                }

                                // add it
                                Pointers.Add(d);
                                // Keeps the 20 most recent sessions by dropping the oldest first.
                                while (Pointers.Count>20)
                                    Pointers.RemoveAt(0);
                                FullRecalc = true;
                            }
                        }
                    }
                    //
                    if (Pointers.Count == 0)
                        return;
                    //
                    DayPtr Tod = Pointers[Pointers.Count - 1];
                    //
                    long cl2 = candle.OrigTimestamp - Tod.SessionStart;			// effective TimeFrom of this session
                    long cl3 = Convert.ToInt64(interval);
                    long ts = candle.OrigTimestamp;
                    // Pro-rating of a partly elapsed candle is turned off when the interval is 1.
                    bool according = (interval != 1);

                    // add volume od all stored sessions, calc their EMAs
                    for (int dd = 0; dd < Pointers.Count - 1; dd++)
                    {
                        // For each earlier session, scanning resumes at its stored index and adds
                        // volumes while a candle's offset from its own session start stays within
                        // cl2, the current candle's offset from today's start; with a candle 30
                        // minutes into today, each earlier day stops after its candle at 30
                        // minutes.
                        DayPtr dptr = Pointers[dd];
                        int i = dptr.index;
                        while (i < PassedCandles.Count)
                        {
                            // ltc marks the earlier candle at exactly the current candle's offset
                            // when VTicks exist, the candle is the chart's last one and pro-rating
                            // is on; that candle is pro-rated instead of added whole.
                            bool ltc = false;
                            ChartCandle cndl = PassedCandles[i];
                            //
                            if (cndl.OrigTimestamp - dptr.SessionStart > cl2)
                            {
                                i++;							// collect until we pass this candle TimeStamp
                                break;
                            }
                            //
                            if (VTicks != null && Last && according && cndl.OrigTimestamp - dptr.SessionStart == candle.OrigTimestamp - Tod.SessionStart) ltc = true;


                            // only for first for all days 
                                if (cndl.OrigTimestamp >= dptr.SessionStart)
                                {
                                    {
                                        // Candles earlier than the session start add nothing but
                                        // are still stepped over.
                                        if (!ltc)
                                        {
                                            dptr.CumulativeVolume += cndl.Volume;
                                        }
                                        else
                                        {
                                            //going to the middle of the candle,adjust volume
                                            long csz = Convert.ToInt64(interval * 10000);
                                            long t = VTicks[candle.LastCandleTick].QuoteTimeTicks;		// a candle tick

                                            // The elapsed share is the last tick's time from
                                            // today's session start modulo the candle size csz
                                            // (interval × 10000), divided by csz; a tick 3 of 5
                                            // minutes into the candle counts 60% of the volume. It
                                            // replaces any earlier share rather than adding to it.
                                            dptr.LastCandleVolume = cndl.Volume * ((double)((t - Tod.SessionStart) % csz) / (double)(csz));
                                            // Incrementing before the break leaves index on this
                                            // same candle after the i − 1 below.
                                            i++;
                                            break;						// break here to adjust the pointer
                                        }
                                    }
                                }
                            if (!(i < PassedCandles.Count - 1))
                            {
                                break;
                            }

                            i++;
                        }
                        //
                        dptr.index = i - 1;
                        // DayPtr is a struct, so the changed copy must be written back into the
                        // list or the changes are lost.
                        Pointers[dd] = dptr;
                    }

                    // calc only last session
                    DayPtr Tod1 = Pointers[Pointers.Count - 1];
                    // The current session is always the last element of Pointers.
                    long dts1 = Tod1.SessionStart;					// effective TimeFrom of this session
                    int lastkn = Tod1.index;

                    // substr last session pointer to last added amount
                    Tod1.CumulativeVolume -= Tod1.LastAddedVolume;

                    // The candle at the stored index was counted on the previous call, so
                    // LastAddedVolume is first taken off above; candles from there through the
                    // current one are then re-added, counting only those at or after the session
                    // start.
                    while (lastkn <= candle.candlenum)
                    {
                        ChartCandle cndl = PassedCandles[lastkn];
                        if (cndl.OrigTimestamp >= dts1)
                        {
                            Tod1.CumulativeVolume += (double)cndl.Volume;
                            Tod1.LastAddedVolume = cndl.Volume;
                        }
                        lastkn++;
                    }
                    //
                    Tod1.index = candle.candlenum;
                    // Written back because DayPtr is a struct.
                    Pointers[Pointers.Count - 1] = Tod1;
                    //
                    LastCandleVol = (double)candle.Volume;


                    // tot sums each earlier session's volume plus its pro-rated share, and num
                    // counts only sessions with some volume so empty days do not lower the
                    // average; 1,000 and 3,000 give lastAve 2,000.
                    double tot = 0, res = 0;
                    //
                    int num = 0;
                    if (Pointers.Count > 1)
                    {
                        for (int i = 0; i < Pointers.Count - 1; i++)
                        {
                            tot += Pointers[i].CumulativeVolume;
                            tot += Pointers[i].LastCandleVolume;
                            //
                            if (Pointers[i].CumulativeVolume != 0 || Pointers[i].LastCandleVolume != 0)
                                num++;
                        }
                        res = num == 0 ? 0 : tot / (double)num;
                        NumberOfDays = num + 1;
                    }
                    lastAve = res;
                    //
                    LastCumVol = Pointers[Pointers.Count - 1].CumulativeVolume;
                    //
                    double val = lastAve==0?0:(Pointers[Pointers.Count - 1].CumulativeVolume / lastAve)*100;
                    //
                    Color color;
                    // val is the current cumulative volume over lastAve in percent, or 0 without
                    // an average; 2,400 against 2,000 gives 120, in the High band, so ColorHigh is
                    // faded by 10/140 (about 0.07) toward ColorExtreme.
                    if (val >= ZVRLEVEL_Extreme)
                    {
                        color = ColorExtreme;
                    }
                    else if (val >= ZVRLEVEL_High)
                    {
                        color = ColorHigh.Fade(ColorExtreme, (val - ZVRLEVEL_High) / (ZVRLEVEL_Extreme - ZVRLEVEL_High));
                    }
                    else if (val >= ZVRLEVEL_Average)
                    {
                        color = ColorAverage.Fade(ColorHigh, (val - ZVRLEVEL_Average) / (ZVRLEVEL_High - ZVRLEVEL_Average));
                    }
                    else if (val >= ZVRLEVEL_Light)
                    {
                        color = ColorLight.Fade(ColorAverage, (val - ZVRLEVEL_Light) / (ZVRLEVEL_Average - ZVRLEVEL_Light));
                    }
                    else
                    {
                        color = ColorDryUp.Fade(ColorDryUp, (val - ZVRLEVEL_DryUp) / (ZVRLEVEL_Light - ZVRLEVEL_DryUp));
                    }

                    // Standalone, the bar is plotted at xCoord; otherwise the value and colour are
                    // stored for Recalculate to show.
                    if (!FromEncapsulated && theSeries != null)
                        SetBarPoint(theSeries, xCoord, val, color);
                    else
                    {
                        LastVal = val;
                        LastCol = color;
                    }
                    //
                    LastCandleNum = candle.candlenum;
                }

            }
        }


        /// <summary>
        /// Takes the series range, then forces min to 0 so the bars rise from zero.
        /// </summary>
        public override void GetMinMaxY(System.Collections.Generic.List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            Indicator.GetSeriesMinMaxY(series[0], ref min, ref max, xmin, xmax);
            min = 0;
        }
        /// <summary>
        /// A one-element grid holding the default 0, formatted with no decimals.
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] grid = new double[1];
            SpecialFormat = "0";
            return grid;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // The base recalculation drives DoCalcAndPlaceValue over the candles; the value line
            // then reads the last bar, or LastVal when encapsulated or when there are no points.
            BaseRecalculate(candles, interval, series, FullRecalc);
            //
            ValueToShow[0] = !FromEncapsulated && series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : LastVal;
            //
            // check if it has a skip - no need to show the number - blanking it
            if (PrevValue != 0 && Math.Abs(ValueToShow[0] * 100 / PrevValue) > ZVRLEVEL_Extreme)
            {
                // A new value over 250% of the previous one in absolute terms forces a full
                // rebuild and a fresh read; a previous 40 and a new 120 give 300% and trigger it.
                BaseRecalculate(candles, interval, series, true);
                ValueToShow[0] = !FromEncapsulated && series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : LastVal;
            }
            // Kept for the jump check on the next call.
            PrevValue = ValueToShow[0];
            //
            double val = ValueToShow[0];
            //
            //
            if (val >= ZVRLEVEL_Extreme)
            {
                // The value line receives a colour parameter id rather than a colour, picked with
                // the same thresholds as the bars.
                ColorForValueToShow[0] = ID_Color_Extreme;
            }
            else if (val >= ZVRLEVEL_High)
            {
                ColorForValueToShow[0] = ID_Color_High;
            }
            else if (val >= ZVRLEVEL_Average)
            {
                ColorForValueToShow[0] = ID_Color_Average;
            }
            else if (val >= ZVRLEVEL_Light)
            {
                ColorForValueToShow[0] = ID_Color_Light;
            }
            else
            {
                ColorForValueToShow[0] = ID_Color_DryUp;
            }
        }
    }   //---
}
