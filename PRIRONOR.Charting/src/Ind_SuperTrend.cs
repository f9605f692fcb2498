/*
 * Plots a SuperTrend-style trailing stop on the price chart as two line series, one used while the
 * trend is long and one while it is short. DoCalcAndPlaceValue handles one candle at a time. It
 * updates an exponential average of the true range and tracks the extreme price since the last
 * reversal. It places the stop a multiple of that average away, smooths and ratchets it, and flips
 * direction when price crosses it. SetValues caches the weights, multiplier and series that
 * DoCalcAndPlaceValue reads, and the State struct holds every running value so SaveState and
 * RestoreState can roll a candle back.
 */
namespace PRIRONOR.Charting 
{
    using global::System;
    using global::System.IO;
    using global::System.Text;
    using global::System.Drawing;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Reflection;
    using global::System.Globalization;

    using global::Steema.TeeChart.Drawing;
    using global::Steema.TeeChart.Styles;

    using global::PRIRONOR.Shared;
    using global::PRIRONOR.Util;


    [Serializable]
    public class Ind_SuperTrend : Indicator
    {
        #region Static ItemMetaData

        /// <summary>
        /// Builds a fresh header on every read; ValueNames lists the two outputs in the same order,
        /// Short then Long, that Recalculate fills ValueToShow.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader ret = new IndFileHeader();
                ret.ID = "SuperTrend";
                ret.Name = "Super Trend";
                ret.ShortName = "SupTr";
                ret.CompiledType = typeof(Ind_SuperTrend);
                ret.Version = new Version(1, 0, 0, 0);
                ret.Description = "Super Trend - based on the assumption that volatility in the market is 'noise' and tries to " + 
                                    "create a trailing stop just outside the 'noise' level. One of the parameters is the multiple " +
                                    "of the volatility of the market, and adjusting it will adjust the sensitivity of the noise filter.";
                ret.MoreInfoURL = @"http://www.etfinvestingtools.com/whatisaSuperTrend.asp";
                ret.ValueNames = new List<string>(new string[] { "Short", "Long"});
                return ret;
            }
        }

        /// <summary>
        /// OnMain puts the stop lines over the candles, since the stop is a price minus or plus an
        /// averaged range and so shares the price scale.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////

        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Running values carried from one candle to the next; as a struct, assigning it in
        /// SaveState and RestoreState copies every field, which is what makes the snapshot
        /// independent. MaxP is the reference extreme while long and MinP while short, and
        /// prevClose = 0 means no candle has been seen yet.
        /// </summary>
        private struct State
        {
            public double lastSuperTrend;
            public double lastATR;
            public double MaxP;
            public double MinP;
            public double prevClose;
            public bool GoingLong;
        }

        
        public const int ID_Period = 1;
        public const int ID_Multiplier = 2;
        public const int ID_Smooth = 3;
        public const int ID_BasedOn = 4;

        public const int ID_ColorTop = 100200;
        public const int ID_ColorBot = 100201;

        /// <summary>
        /// ShortSeries carries the stop while short and LongSeries while long; at each x the
        /// inactive one is given 0.
        /// </summary>
        private FastLine ShortSeries;               // Bar series to draw Stops
        private FastLine LongSeries;

        /// <summary>
        /// fATR and fSmooth are EMA weights of the form 2/(N+1) set in SetValues, fMult scales the
        /// averaged range, and basedOn picks which candle value GetCandleValue returns.
        /// </summary>
        private double fATR;
        private double fSmooth;
        private double fMult;
        private int basedOn;

        //////////////////////////////////////////////////////////////////////////////

        public Ind_SuperTrend()
        {
            IndParamCollection t = new IndParamCollection();

            // Period defaults to 20 in 1..5000, Multiplier to 2 in 0.1..100 and Smooth to 1 in
            // 1..100; Smooth 1 gives fSmooth = 1, which turns the smoothing step into a plain copy
            // of the raw stop.
            t.Add(IndParamDef.NewIntegerSpinParam(Ind_SuperTrend.ID_Period, "TR Period", 1, 5000, 20, 1, "12345678"));
            t.Add(IndParamDef.NewFloatSpinParam(Ind_SuperTrend.ID_Multiplier, "Multiplier", 0.1, 100, 2, 0.1, "12345678"));
            t.Add(IndParamDef.NewIntegerSpinParam(Ind_SuperTrend.ID_Smooth, "Smooth", 1, 100, 1, 1, "12345678"));
            t.Add(IndParamDef.NewComboBoxParam(Ind_SuperTrend.ID_BasedOn, "Based On", 4, StandardBasedOnItems));

            t.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            t.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = t;

            // Two line series, matching the two outputs; SetValues casts PassedSeries[0] and [1]
            // to FastLine in this order.
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name);  }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("^^{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.ShortName); }
        }

        /// <summary>
        /// Output order is period, multiplier, smooth, not ID order, so the defaults read "20,2,1";
        /// the multiplier keeps up to three decimals in the given culture, or the current one when
        /// none is passed.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? System.Globalization.CultureInfo.CurrentCulture;
            long v1 = ParamValues[Ind_SuperTrend.ID_Period].LongValue; ;
            long v2 = ParamValues[Ind_SuperTrend.ID_Smooth].LongValue;
            double v3 = ParamValues[Ind_SuperTrend.ID_Multiplier].FloatValue;
            return string.Format("{0},{1},{2}", v1, v3.ToString("##0.###", culture), v2);
        }

        protected override void SetValues()
        {
            // Period 20 gives 2/21 ≈ 0.095, so each new true range moves the average about 9.5% of
            // the way toward it.
            fATR = (double)2 / (double)(ParamValues[Ind_SuperTrend.ID_Period].IntValue + 1);
            fSmooth = (double)2 / (double)(ParamValues[Ind_SuperTrend.ID_Smooth].IntValue + 1);
            fMult = ParamValues[Ind_SuperTrend.ID_Multiplier].FloatValue;
            basedOn = ParamValues[Ind_SuperTrend.ID_BasedOn].IntValue;

            ShortSeries = (FastLine)PassedSeries[0];
            LongSeries = (FastLine)PassedSeries[1];

            // With zeros hidden, the 0 written to the inactive side leaves a gap instead of a line
            // dropping to zero.
            ShortSeries.ShowZeros = false;
            LongSeries.ShowZeros = false;

            SetColorThicknessStyle(ShortSeries, ID_ColorTop);

            SetColorThicknessStyle(LongSeries, ID_ColorBot);
        }

        /// <summary>
        /// Returns to the condition before the first candle: GoingLong starts true, and prevClose =
        /// 0 makes the next candle seed the average and both extremes.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastSuperTrend = 0;
            CurrentState.lastATR = 0;
            CurrentState.MaxP = 0;
            CurrentState.MinP = 0;
            CurrentState.prevClose = 0;
            CurrentState.GoingLong = true;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Warm-up covers both exponential averages, since the true range is averaged and then the
        /// stop itself is smoothed.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[Ind_SuperTrend.ID_Period].IntValue) + 
                   AdjustForEMA(ParamValues[Ind_SuperTrend.ID_Smooth].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // First let's find out if we are looking at low/close, open/high or high/low (the default method)
            double value = GetCandleValue(candle, basedOn);

            double TR;
            // With no earlier close the range is just High − Low and seeds the average directly; a
            // candle whose close is exactly 0 also sends the following candle down this branch.
            if (CurrentState.prevClose != 0)
            {
                TR = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);

                // EMA step: with lastATR 2, TR 3 and fATR 0.095 the average becomes 2 + 0.095 × 1
                // ≈ 2.095.
                CurrentState.lastATR = CurrentState.lastATR + (fATR * (TR - CurrentState.lastATR));
                CurrentState.MaxP = Math.Max(CurrentState.MaxP, value);
                CurrentState.MinP = Math.Min(CurrentState.MinP, value);  
            }
            else
            {
                TR = candle.High - candle.Low;
                CurrentState.lastATR = TR;
                CurrentState.MaxP = value;
                CurrentState.MinP = value;
            }

            // Stored only after TR is computed, so the true range above used the previous candle's
            // close.
            CurrentState.prevClose = candle.Close;

            // Calculations for TR
            if (CurrentState.GoingLong)
            {
                // The long stop sits fMult averaged ranges under the highest value: MaxP 110,
                // lastATR 2 and fMult 2 give 106. Smoothing then moves the last stop toward it by
                // fSmooth, and Math.Max lets the stop only rise while long.
                double supertrend = CurrentState.MaxP - (fMult * CurrentState.lastATR);
                supertrend = CurrentState.lastSuperTrend + (fSmooth * (supertrend - CurrentState.lastSuperTrend));
                
                // raise the stop
                CurrentState.lastSuperTrend = Math.Max(CurrentState.lastSuperTrend, supertrend);

                // Drop the stop
                if (value < CurrentState.lastSuperTrend)
                {
                    // A value of 105 under a stop of 106 turns the trend short; the new stop is
                    // put at 110, the top of the long run, and MinP restarts from there so lows
                    // are tracked from this point on.
                    CurrentState.MinP = CurrentState.MaxP;
                    supertrend = CurrentState.MinP;
                    CurrentState.lastSuperTrend = supertrend;
                    
                    CurrentState.GoingLong = false;
                }
            }
            else
            {
                // Mirror of the long case: the stop sits fMult averaged ranges above the lowest
                // value, Math.Min lets it only fall, and a value above it flips back to long with
                // the stop at the low of the short run.
                double supertrend = CurrentState.MinP + (fMult * CurrentState.lastATR);
                supertrend = CurrentState.lastSuperTrend + (fSmooth * (supertrend - CurrentState.lastSuperTrend));
                
                // Lower the stop
                CurrentState.lastSuperTrend = Math.Min(CurrentState.lastSuperTrend, supertrend);
                
                // Reverse the stop
                if (value > CurrentState.lastSuperTrend)
                {
                    CurrentState.MaxP = CurrentState.MinP;
                    supertrend = CurrentState.MaxP;
                    CurrentState.lastSuperTrend = supertrend;
                    
                    CurrentState.GoingLong = true;
                }
            }

            // Set the values
            if (CurrentState.GoingLong)
            {
                // GoingLong is read after any flip, so a reversing candle is already drawn on its
                // new side.
                SetLinePoint(LongSeries, xCoord, CurrentState.lastSuperTrend);
                SetLinePoint(ShortSeries, xCoord, 0);
            }
            else
            {
                SetLinePoint(ShortSeries, xCoord, CurrentState.lastSuperTrend);
                SetLinePoint(LongSeries, xCoord, 0);
            }
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;

            // The Short color fills a thin stripe at the top of the legend box and the Long color
            // one at the bottom.
            ParVal p = ParamValues[ID_ColorTop];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top+1, R.Right, R.Top+3);

            p = ParamValues[ID_ColorBot];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom-3, R.Right, R.Bottom-1);
        }

        /// <summary>
        /// After the base pass, the last point of each series is exposed, index 0 with the Short
        /// color and index 1 with the Long color, or 0 when a series is absent or empty; the
        /// inactive side's last point is 0.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = Ind_SuperTrend.ID_ColorTop;

            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = Ind_SuperTrend.ID_ColorBot;
        }
    }
}
