/*
 * Plots an intraday volume-weighted average price on the main chart from tick data. For each
 * candle, DoCalcAndPlaceValue moves a cursor through PassedOffsets to find the session segment the
 * candle falls in, and restarts the running sums whenever it enters a segment that starts a day.
 * It then adds price times volume, and volume, for every accepted tick of the candle. Ticks can be
 * filtered by minimum and maximum trade size and, optionally, by the regular-session bounds of the
 * segment. The sums and the cursor live in a State struct that SaveState and RestoreState copy as
 * a whole, and Recalculate copies the last plotted value out for display.
 */
namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using PRIRONOR.StoredData;    
    using Steema.TeeChart.Styles;

    [Serializable]
    public class Ind_VWAP : Indicator
    {
        /// <summary>
        /// Parameter keys. The constructor uses them to define the parameters, and the name
        /// properties and SetValues use them to read ParamValues.
        /// </summary>
        public const int ID_MinTrade = 1;
        public const int ID_MaxTrade = 2;
        public const int ID_RegHours = 3;        
        public const int ID_ColorThick = 100200;

        /// <summary>
        /// SavedState holds a by-value copy of CurrentState. Because State is a struct, later
        /// updates to CurrentState leave the snapshot untouched.
        /// </summary>
        private State SavedState;
        private State CurrentState;

        private Steema.TeeChart.Styles.FastLine theSeries;

        /// <summary>
        /// Copies of the parameters, taken in SetValues so the per-tick loop does not look them up.
        /// A MaxTrade of 0 means no upper size limit, and RegOnly is true for any non-zero checkbox
        /// value.
        /// </summary>
        private int MinTrade;
        private int MaxTrade;
        private bool RegOnly;

        /// <summary>
        /// TotVP is the running sum of volume times price, and TotV the running sum of volume,
        /// since the last restart. off indexes PassedOffsets for the segment the next candle is
        /// matched against. PrevNonZero is the last non-zero quotient, and it is the value that
        /// gets plotted.
        /// </summary>
        private struct State
        {
            public double TotVP;
            public double TotV;

            public int off;
            public double PrevVol;
            public double PrevNonZero;
        };

        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // A new header object is built on each get, so callers never share one instance.
                return new IndFileHeader
                {
                    ID = "VWAP",
                    Name = "VWAP",
                    ShortName = "VWAP",
                    CompiledType = typeof(Ind_VWAP),
                    Version = new Version(1, 0, 0, 0),
                    Description = "VWAP - Volume Weighted Average Price - sum of all the money trades (price * volume) divided by total volume",
                    MoreInfoURL = "http://www.investopedia.com/terms/v/vwap.asp",
                    ValueNames = new List<string>() { "Line"}
                };
            }
        }

        public new static IndicatorShowType ShowTypeREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return IndicatorShowType.OnMain;
            }
        }
        
        public new static IndicatorHistOrIntraday HistOrIntraREF
        {
            [System.Diagnostics.DebuggerStepThrough]            
            get
            {
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public Ind_VWAP()
        {                        
            // Both size limits accept 0 to 1,000,000 and default to 0, which turns that limit off.
            // The regular-hours filter defaults to off.
            IndParamCollection temp = new IndParamCollection();
            
            temp.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0, 1000000, 0, 100d, "12345678"));                                               
            temp.Add(IndParamDef.NewCheckBoxParam(ID_RegHours, "Only for Regular Hours", 0, true));
            temp.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0, 1000000, 0, 100d, "12345678"));                                               
            temp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", System.Drawing.Color.Empty, 0, 0, false));
                        
            ParamDefinitions = temp;

            // One line series is requested, to match the single FastLine that SetValues casts from
            // PassedSeries[0].
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            
            // One display slot, filled by Recalculate.
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];

            // Ticks are required because the average is built from individual trades, not from
            // candle totals.
            NeedsTickData = true;
        }

        public override string LongNameWithParams
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                int mn = ParamValues[ID_MinTrade].IntValue;
                int mx = ParamValues[ID_MaxTrade].IntValue;
                int regh = ParamValues[ID_RegHours].IntValue;
                // The size part comes from ParamsString, and the session flag adds "reg". For
                // example, a minimum of 100, no maximum and regular hours only give
                // "VWAP(>=100,reg)".
                if (mn + mx == 0 && regh == 0) return CurrentIndFileHeaderREF.Name + "";
                if (mn + mx == 0 && regh != 0) return CurrentIndFileHeaderREF.Name + "(reg)";
                if (mn + mx != 0 && regh == 0) return CurrentIndFileHeaderREF.Name + "(" + ParamsString() + ")";
                return CurrentIndFileHeaderREF.Name + "(" + ParamsString() + ",reg)";
            }
        }
        
        public override string ShortNameWithParams
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                int mn = ParamValues[ID_MinTrade].IntValue;
                int mx = ParamValues[ID_MaxTrade].IntValue;

                // The regular-hours flag does not appear in the short name.
                if (mn + mx == 0)
                    return "^1" + CurrentIndFileHeaderREF.ShortName;
                else
                {
                    // A minimum above a non-zero maximum can match no trade, so the name shows
                    // "(ERROR)". For example, 500 and 100 give "^1VWAP(ERROR)".
                    if ((mn > mx) && (mx > 0))
                        return "^1" + CurrentIndFileHeaderREF.ShortName + "(ERROR)";
                    else
                        return "^1" + CurrentIndFileHeaderREF.ShortName + "(" + ParamsString() + ")";
                }
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            int mn = ParamValues[ID_MinTrade].IntValue;
            int mx = ParamValues[ID_MaxTrade].IntValue;
            // Examples: 0 and 500 give "<=500", 100 and 0 give ">=100", 100 and 500 give
            // "100-500", and 0 and 0 give an empty string.
            if (mn == 0 && mx != 0) return "<=" + mx;
            if (mx == 0 && mn != 0) return ">=" + mn;
            if (mx != 0 && mn != 0) return mn + "-" + mx;
            return "";
        }
        
        protected override void SetValues()
        {                        
            MinTrade = ParamValues[ID_MinTrade].IntValue;
            MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            RegOnly = ParamValues[ID_RegHours].IntValue != 0;            
            
            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            theSeries.ShowZeros = false;

            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
        }
        
        /// <summary>
        /// Resets the sums, the segment cursor and the carried average, so the next calculation
        /// starts again from the first segment.
        /// </summary>
        public override void ClearState()
        {                                    
            CurrentState.TotVP = 0;
            CurrentState.TotV = 0;
            CurrentState.off = 0;
            CurrentState.PrevVol = 0;
            CurrentState.PrevNonZero = 0;                        
        }

        protected override void RestoreState()
        {                        
            // Assigning the struct copies every field at once, including the segment cursor, so a
            // restored run resumes matching offsets from where the snapshot was taken.
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }       

        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // When the call is not on a candle, only the inherited seriesIndex is stepped back. No
            // ticks are read and no point is placed.
            if (!onCandle)
                seriesIndex--;
            else
            {                
                // Outside intraday mode no ticks are added, so the point placed comes from the
                // existing sums.
                if (Intraday)
                {                    
                    if (VTicks == null)
                        return;

                    // Advances the cursor past every segment whose ChartTo is at or below the
                    // candle timestamp times 10000. For each segment entered that is marked
                    // StartDay, the sums restart so the average covers one day. The cursor never
                    // moves back, so candles have to arrive in time order unless the state is
                    // cleared or restored.
                    while (CurrentState.off < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.off].ChartTo)
                    {
                        CurrentState.off++;
                        if (CurrentState.off < PassedOffsets.Length)
                        {
                            if (PassedOffsets[CurrentState.off].StartDay)
                            {
                                CurrentState.TotVP = 0;
                                CurrentState.TotV = 0;
                                CurrentState.PrevVol = 0;
                            }
                        }
                    }                
                    // With no segments there are no session bounds to read, so the candle is
                    // skipped.
                    if (PassedOffsets.Length == 0)
                        return;
                    TickQuote tq = new TickQuote();                                        
                    // Regular-session limits come from the segment the current candle falls in,
                    // or from the last segment when the candle is past its end.
                    int seg = Math.Min(CurrentState.off, PassedOffsets.Length - 1);
                    long regstart = PassedOffsets[seg].OrigSessionStart;
                    long regend = PassedOffsets[seg].OrigSessionEnd;
                    // The candle's tick range is inclusive at both ends.
                    for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                    {
                        tq = VTicks[i];
                        if (tq.IsFilteredOrDeleted)
                            continue;                                                                       
                        // A tick before the regular session restarts the sums with TotVP at 0 and
                        // TotV at 1. The quotient below is then 0 rather than a division by zero,
                        // so PrevNonZero keeps its earlier value.
                        if (RegOnly && (tq.QuoteTimeTicks < regstart))
                        {
                            CurrentState.TotV = 1;
                            CurrentState.TotVP = 0;                            
                            continue;
                        }                    
                        // Ticks at or after the session end are skipped but leave the sums
                        // unchanged, so the day's average holds through later candles.
                        if (RegOnly && (tq.QuoteTimeTicks >= regend))
                            continue;

                        double vol = tq.Volume;
                        // A MinTrade of 0 lets every size through, including zero-volume ticks.
                        // With limits of 100 and 500, a 50-share tick is skipped, a 300-share tick
                        // is kept and an 800-share tick is skipped.
                        if (vol < MinTrade)
                            continue;
                        if (MaxTrade != 0 && vol > MaxTrade)
                            continue;

                        // Example: 100 shares at 10.00 and 300 at 10.40 give TotVP 4120 and TotV
                        // 400, an average of 10.30.
                        CurrentState.TotV += vol;
                        CurrentState.TotVP += vol * tq.Price; 
                    }
                }                                    

                // A zero quotient leaves PrevNonZero unchanged, so the line holds its last
                // non-zero level.
                if (CurrentState.TotVP / CurrentState.TotV != 0)
                    CurrentState.PrevNonZero = CurrentState.TotVP / CurrentState.TotV;

                // If no volume has been accepted since the last restart, nothing is placed for
                // this candle.
                if (CurrentState.TotV == 0)
                    return;                                
                SetLinePoint(theSeries, xCoord, CurrentState.PrevNonZero);              
            }
        }   
                     
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            
            // Shows the last Y value of the first series, or 0 when there is no series or it has
            // no points. The color slot holds the parameter key, not a color.
            ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }        
    }
}
