/*
 * Computes the Percentage Price Oscillator from a chosen candle value: a fast and a slow moving
 * average (exponential by default, or simple over FIFO windows when Use SMA is set), their
 * difference as a percentage of the slow one, an exponential signal line of that percentage, and a
 * histogram of main minus signal. Ind_PPO draws the main line, the signal line and the histogram;
 * Ind_PPOHistogram draws only the histogram. In both, SetValues caches parameters, smoothing
 * factors, series references and colors. ClearState allocates the SMA buffers. DoCalcAndPlaceValue
 * advances the running State for one candle and places its points. SaveState and RestoreState move
 * the buffers and State to and from a snapshot, and Recalculate runs BaseRecalculate and then
 * reads back the last plotted values for display.
 */
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Globalization;



namespace PRIRONOR.Charting
{
    /// <summary>
    /// PPO indicator and PPOHistogram.
    /// </summary>
    /// <remarks>
    /// What causes indeterminant result: none.
    /// </remarks>

    [Serializable]
    public class Ind_PPO : Indicator
    {
        /// <summary>
        /// These IDs key ParamValues; the 1002xx color IDs also serve as the color codes
        /// Recalculate stores in ColorForValueToShow.
        /// </summary>
        public const int ID_MA1 = 1;
        public const int ID_MA2 = 2;
        public const int ID_Smooth = 3;
        public const int ID_BasedOn = 4;
        public const int ID_ShowHistogram = 5;
        public const int ID_UseSMA = 6;
        public const int ID_BarHistogram = 7;
        public const int ID_SameScale = 8;
        public const int ID_Placeholder = 99;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;

        /// <summary>
        /// Set in SetValues from the positive and negative histogram colors; DoCalcAndPlaceValue
        /// picks one per bar by the sign of main minus signal.
        /// </summary>
        Color ColorUp, ColorDown;

        /// <summary>
        /// A new header is built on every get. The ValueSeries numbers 2, 3, 1 pair Main, Signal
        /// and Histogram with the PassedSeries indexes where SetValues finds the main line, the
        /// signal line and the bar series.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "PPO";
                hdr.Name = "PPO";
                hdr.ShortName = "PPO";
                hdr.CompiledType = typeof(Ind_PPO);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.ValueNames = new List<string>(new string[] { "Main", "Signal", "Histogram" });
                hdr.ValueSeries = new List<int>(new int[] { 2, 3, 1 });
                return hdr;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Defaults are 12, 26 and 9, each limited to 1 through 5000. The order of SeriesTypeList
        /// fixes the PassedSeries indexes that SetValues casts: 0 area (HighLow band), 1 bar, 2
        /// main line, 3 signal line.
        /// </summary>
        public Ind_PPO()
        {
            IndParamCollection ParamDefinitions = new IndParamCollection();
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_MA1, "MA1", 1, 5000, 12, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_MA2, "MA2", 1, 5000, 26, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 5000, 9, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_UseSMA, "Use SMA", 0));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowHistogram, "Show Histogram", 1, false));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_SameScale, "Use Same Scale", 0, false));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_BarHistogram, "Bar Histogram", 0, false));
            ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Main", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1), false));
            ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2), false));
            this.ParamDefinitions = ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Area);
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            HighlightFlag_DetectBand = true;

            // One entry per series in SeriesTypeList order, so the two histogram series get 1 and
            // the two lines get 0; SetValues rebuilds or clears this list.
            SeriesAxes = new List<int>(new int[] { 1, 1, 0, 0 });

            // Three display slots filled by Recalculate: 0 histogram, 1 main, 2 signal.
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
            SeriesForShow = new Series[3];
        }

        public override string LongNameWithParams
        {
            get
            {
                // With default parameters this yields "PPO(12,26,9)", because Name fills {1} ahead
                // of the parameter list.
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("PPO({0})", ParamsStringWithColors());
            }
        }

        /// <summary>
        /// Joins the three periods in MA1, MA2, Smooth order; the BasedOn, SMA and display options
        /// are not part of the text.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}",
                ParamValues[ID_MA1].LongValue.ToString(),
                ParamValues[ID_MA2].LongValue.ToString(),
                ParamValues[ID_Smooth].LongValue.ToString());
        }

        string ParamsStringWithColors(CultureInfo culture = null)
        {
            // Same three periods in the same order as ParamsString, with the ^ codes embedded
            // around them for the short name.
            return string.Format("^1{0},{1},^2{2}^0", 
                ParamValues[ID_MA1].LongValue.ToString(),
                ParamValues[ID_MA2].LongValue.ToString(),
                ParamValues[ID_Smooth].LongValue.ToString());
        }

        // Individual values

        int MA1period;
        int MA2period;
        int SmoothPeriod;
        /// <summary>
        /// Exponential smoothing factors 2/(n+1), computed in SetValues from the periods.
        /// </summary>
        double EmaMult1, EmaMult2, EmaSmooth;
        bool UseSMA;
        int basedOn;
        Steema.TeeChart.Styles.FastLine MainLine, SignalLine;
        Steema.TeeChart.Styles.HighLow BandLine;
        Steema.TeeChart.Styles.Bar Bars;

        // Interface overrides

        protected override void SetValues()
        {
            // ClearState sizes its buffers from MA1period and MA2period, so these must be read
            // before it runs for the window lengths to follow the parameters.
            MA1period = ParamValues[ID_MA1].IntValue;
            MA2period = ParamValues[ID_MA2].IntValue;
            SmoothPeriod = ParamValues[ID_Smooth].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            UseSMA = (ParamValues[ID_UseSMA].IntValue != 0);

            // When Use Same Scale is unchecked, the constructor's {1,1,0,0} layout is rebuilt;
            // when it is checked, the list is emptied so no series carries its own axis entry.
            if (ParamValues[ID_SameScale].IntValue == 0)
                SeriesAxes = new List<int>(new int[] { 1, 1, 0, 0 });
            else
                SeriesAxes.Clear();

            // A short or mistyped PassedSeries list throws here. The exception is only written to
            // Trace, and the method carries on with whatever the four fields already held.
            try
            {
                MainLine = (Steema.TeeChart.Styles.FastLine)PassedSeries[2];
                SignalLine = (Steema.TeeChart.Styles.FastLine)PassedSeries[3];
                BandLine = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
                Bars = (Steema.TeeChart.Styles.Bar)PassedSeries[1];
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("Passed Series Count={0} Exception {1}", PassedSeries.Count, e.Message));
            }

            // Example with defaults: 12 gives 2/13 ≈ 0.1538, 26 gives 2/27 ≈ 0.0741, and 9 gives
            // 2/10 = 0.2.
            EmaMult1 = 2.0 / (MA1period + 1.0);
            EmaMult2 = 2.0 / (MA2period + 1.0);
            EmaSmooth = 2.0 / (SmoothPeriod + 1.0);

            // Color precedence: the selection color when highlighted, else black for scans, else
            // the parameter color resolved for the parent's color set. The lines follow
            // UseColorHighlight and the histogram follows UseColorHighlightBand; col3 is negative
            // and col4 is positive.
            Color col1 = UseColorHighlight ? SettingsSelectedColor : IsForScan? Color.Black : ParamValues[ID_ColorThickMain].ColorValue.GetColor(Parent.ColorSetID);
            Color col2 = UseColorHighlight ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorThickSignal].ColorValue.GetColor(Parent.ColorSetID);
            Color col3 = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            Color col4 = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            Color UnSelColor = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
            // When drawn on the main chart, every color is faded halfway toward the chart
            // background so price stays readable.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                col1 = col1.Fade(ChartColors.Back1, 0.5);
                col2 = col2.Fade(ChartColors.Back1, 0.5);
                col3 = col3.Fade(ChartColors.Back1, 0.5);
                col4 = col4.Fade(ChartColors.Back1, 0.5);
                UnSelColor = UnSelColor.Fade(ChartColors.Back1, 0.5);
            }

            if (MainLine != null && Parent != null)
            {
                // The width comes from the parameter's extra integer passed through
                // highlightwidth.
                ParVal pv = ParamValues[ID_ColorThickMain];
                MainLine.LinePen.Color = col1;
                MainLine.LinePen.Width = highlightwidth(pv.ExtraIntValue);

                // A temporary Pen lets MTUtil.SetLineStyle work out DashStyle and DashPattern from
                // the stored style in Values[2]. Both are copied to the chart pen, the pattern
                // only for non-solid styles, and the using block disposes the GDI pen.
                using (Pen p = new Pen(Color.White))
                {
                    MTUtil.SetLineStyle(p, (DashStyle)(pv.Values[2].Int));
                    MainLine.LinePen.Style = p.DashStyle;
                    if (p.DashStyle != DashStyle.Solid)
                        MainLine.LinePen.DashPattern = p.DashPattern;
                }
            }

            if (SignalLine != null && Parent != null)
            {
                ParVal pv = ParamValues[ID_ColorThickSignal];

                SignalLine.LinePen.Color = col2;
                SignalLine.LinePen.Width = highlightwidth(pv.ExtraIntValue);

                using (Pen p = new Pen(Color.White))
                {
                    MTUtil.SetLineStyle(p, (DashStyle)(pv.Values[2].Int));
                    SignalLine.LinePen.Style = p.DashStyle;
                    if (p.DashStyle != DashStyle.Solid)
                        SignalLine.LinePen.DashPattern = p.DashPattern;
                }
            }

            ColorUp = col4;
            ColorDown = col3;

            // The whole histogram is hidden when Show Histogram is off. Otherwise the area band
            // shows when Bar Histogram is 0 and the bars show when it is 1, so only one form is
            // drawn.
            BandLine.HiddenByIndividualIndicator = (ParamValues[ID_ShowHistogram].IntValue == 0) || (ParamValues[ID_BarHistogram].IntValue != 0);
            Bars.HiddenByIndividualIndicator = (ParamValues[ID_ShowHistogram].IntValue == 0) || !(ParamValues[ID_BarHistogram].IntValue == 1);

            if (BandLine != null && Parent != null)
            {

                // The band is drawn as filled regions: the outline and low pens are hidden, and
                // the high brush takes the positive color while the low brush takes the negative
                // color.
                BandLine.Pen.Visible = false;
                BandLine.HighBrush.Visible = true;

                BandLine.HighPen.Color = UnSelColor;
                BandLine.HighPen.Width = highlightwidth(1);

                BandLine.LowPen.Color = UnSelColor;
                BandLine.LowPen.Width = highlightwidth(1);
                BandLine.LowPen.Visible = false;

                ParVal pv = ParamValues[ID_ColorPositive];

                BandLine.HighBrush.Color = col4;
                BandLine.HighBrush.Visible = true;

                pv = ParamValues[ID_ColorNegative];

                BandLine.LowBrush.Color = col3;
                BandLine.LowBrush.Visible = true;
            }

        }

        /// <summary>
        /// FIFO windows of the last MA1period and MA2period inputs, used only in SMA mode. The
        /// Saved pair, together with SavedState, form the snapshot.
        /// </summary>
        FIFOQueue SavedBuffer1, SavedBuffer2;
        FIFOQueue Buffer1, Buffer2;

        /// <summary>
        /// Running fast average, slow average and signal value. Because State is a struct, each
        /// assignment between CurrentState and SavedState copies all three numbers.
        /// </summary>
        struct State
        {
            public double lastEMA1;
            public double lastEMA2;
            public double lastSig;
        };

        State SavedState;
        State CurrentState;

        /// <summary>
        /// Only the buffers are recreated here. CurrentState is left as it was; in EMA mode the
        /// averages are reseeded in DoCalcAndPlaceValue when a full recalculation starts on an
        /// empty main line.
        /// </summary>
        public override void ClearState()
        {
            Buffer1 = new FIFOQueue(MA1period);
            Buffer2 = new FIFOQueue(MA2period);

            SavedBuffer1 = new FIFOQueue(MA1period);
            SavedBuffer2 = new FIFOQueue(MA2period);
        }

        /// <summary>
        /// Mirror of SaveState: the same CopyTo calls in the opposite direction, plus a by-value
        /// copy of the State struct.
        /// </summary>
        protected override void RestoreState()
        {
            SavedBuffer1.CopyTo(Buffer1);
            SavedBuffer2.CopyTo(Buffer2);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            Buffer1.CopyTo(SavedBuffer1);
            Buffer2.CopyTo(SavedBuffer2);
            SavedState = CurrentState;
        }

        /// <summary>
        /// The warm-up count is the largest AdjustForEMA result over the Smooth, MA1 and MA2
        /// periods, so the longest requirement among the three wins.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(AdjustForEMA( ParamValues[ID_Smooth].IntValue), 
                   Math.Max(AdjustForEMA( ParamValues[ID_MA1].IntValue), 
                            AdjustForEMA( ParamValues[ID_MA2].IntValue)));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // basedOn selects which candle value feeds both averages.
            double toAdd = GetCandleValue(candle, basedOn);

            // In SMA mode each average is the mean of its FIFO window. The signal line below still
            // uses exponential smoothing.
            if (UseSMA)
            {
                Buffer1.Add(toAdd);
                Buffer2.Add(toAdd);
                CurrentState.lastEMA1 = Buffer1.Average;
                CurrentState.lastEMA2 = Buffer2.Average;
            }
            else
            {
                // The first point of a full recalculation, with the main line still empty, seeds
                // both averages with the input. After that the standard EMA step applies; for
                // example, a previous value of 100, an input of 113 and a factor of 2/13 give 100
                // + 0.1538 × 13 = 102.
                if(FullRecalc && MainLine.XValues.Count==0)
                {
                    CurrentState.lastEMA1 = toAdd;
                    CurrentState.lastEMA2 = toAdd;
                }
                else
                {
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (toAdd - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (toAdd - CurrentState.lastEMA2);
                }
            }

            // Percentage gap of fast over slow; for example, 102 against 100 gives 2.0. A zero
            // slow average yields 0 instead of dividing by zero.
            double val = CurrentState.lastEMA2 == 0.0 ? 0.0 : ((CurrentState.lastEMA1-CurrentState.lastEMA2)*100.0/CurrentState.lastEMA2);

            // The signal is seeded the same way, then smoothed; for example, a previous signal of
            // 1.0, a PPO of 2.0 and a factor of 0.2 give 1.0 + 0.2 × 1.0 = 1.2.
            if (FullRecalc && MainLine.XValues.Count == 0)
                CurrentState.lastSig = val;
            else
                CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (val - CurrentState.lastSig);

            // Every candle writes all four series, hidden or not. A histogram value of exactly
            // zero gets ColorUp because the test is >= 0.
            SetLinePoint(MainLine, xCoord, val);
            SetLinePoint(SignalLine, xCoord, CurrentState.lastSig);
            SetAreaPoint(BandLine, xCoord, val - CurrentState.lastSig);
            SetBarPoint(Bars, xCoord, (val - CurrentState.lastSig), (val - CurrentState.lastSig) >= 0 ? ColorUp : ColorDown);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Values are read back only after BaseRecalculate has filled the series, and each slot
            // falls back to 0 when its series holds no points.
            BaseRecalculate(candles, interval, series, FullRecalc);

            // inticator value to show

            if(series[0].Active)
            {
                // Slot 0 shows the area band's last value when that series is active, else the bar
                // series' last value when that one is active. If neither is active, slot 0 keeps
                // what it held before.
                ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
                ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
                SeriesForShow[0] = series[0];
            }
            else if (series[1].Active)
            {
                ValueToShow[0] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
                ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
                SeriesForShow[0] = series[1];
            }

            // The main and signal slots are always refreshed and use the line color IDs instead of
            // a sign-based color.
            ValueToShow[1] = series.Count > 2 && series[2].Count > 0 ? series[2].YValues[series[2].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickMain;
            SeriesForShow[1] = series[2];

            ValueToShow[2] = series.Count > 3 && series[3].Count > 0 ? series[3].YValues[series[3].Count - 1] : 0;
            ColorForValueToShow[2] = ID_ColorThickSignal;
            SeriesForShow[2] = series[3];
        }

    }

    /// <summary>
    /// Same calculation as Ind_PPO, but only the histogram is plotted. Its parameter IDs are
    /// numbered differently (UseSMA is 4, BasedOn is 5), so ParamValues keys do not carry over
    /// between the two classes.
    /// </summary>
    [Serializable]
    public class Ind_PPOHistogram : Indicator
    {
        public const int ID_MA1 = 1;
        public const int ID_MA2 = 2;
        public const int ID_Smooth = 3;
        public const int ID_UseSMA = 4;
        public const int ID_BasedOn = 5;
        public const int ID_BarHistogram = 6;
        public const int ID_ColorPositive = 100200;
        public const int ID_ColorNegative = 100201;

        /// <summary>
        /// The single value name has no ValueSeries list, unlike Ind_PPO.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "PPOHIST";
                hdr.Name = "PPO Histogram";
                hdr.ShortName = "PPOh";
                hdr.CompiledType = typeof(Ind_PPOHistogram);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.ValueNames = new List<string>(new string[] { "Histogram" });
                return hdr;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Only two series exist: index 0 is the area band and index 1 is the bar. SeriesAxes and
        /// SeriesForShow are left untouched.
        /// </summary>
        public Ind_PPOHistogram()
        {
            IndParamCollection ParamDefinitions = new IndParamCollection();
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_MA1, "MA1", 1, 5000, 12, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_MA2, "MA2", 1, 5000, 26, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 5000, 9, 1, "12345678"));
            ParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_UseSMA, "Use SMA", 0));
            ParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_BarHistogram, "Bar Histogram", 0, false));
            ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1), false));
            ParamDefinitions.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2), false));

            // Assigned to the inherited property only after all eight definitions are added to the
            // local collection.
            this.ParamDefinitions = ParamDefinitions;

            SeriesTypeList.Add(IndSeriesTypes.Area);
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            HighlightFlag_DetectBand = true;

            // One display slot for the histogram, filled by Recalculate.
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                // For example, with defaults this produces "PPOh(" followed by the same coded
                // period list as Ind_PPO's short name.
                return string.Format("PPOh({0})", ParamsStringWithColors());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}",
                ParamValues[ID_MA1].LongValue.ToString(),
                ParamValues[ID_MA2].LongValue.ToString(),
                ParamValues[ID_Smooth].LongValue.ToString());
        }

        string ParamsStringWithColors(CultureInfo culture = null)
        {
            return string.Format("^1{0},{1},^2{2}^0",
                ParamValues[ID_MA1].LongValue.ToString(),
                ParamValues[ID_MA2].LongValue.ToString(),
                ParamValues[ID_Smooth].LongValue.ToString());
        }

        // Individual values

        int MA1period;
        int MA2period;
        int SmoothPeriod;
        double EmaMult1, EmaMult2, EmaSmooth;
        bool UseSMA;
        int basedOn;
        Steema.TeeChart.Styles.HighLow BandLine;
        Steema.TeeChart.Styles.Bar Bars;

        // Interface overrides

        protected override void SetValues()
        {
            // Unlike Ind_PPO, the series casts below are not wrapped in a try, so fewer than two
            // passed series or a wrong type throws out of SetValues.
            MA1period = ParamValues[ID_MA1].IntValue;
            MA2period = ParamValues[ID_MA2].IntValue;
            SmoothPeriod = ParamValues[ID_Smooth].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            UseSMA = (ParamValues[ID_UseSMA].IntValue!=0);

            BandLine = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
            Bars = (Steema.TeeChart.Styles.Bar)PassedSeries[1];

            // Same 2/(n+1) smoothing factors as in Ind_PPO.
            EmaMult1 = 2.0 / (MA1period + 1.0);
            EmaMult2 = 2.0 / (MA2period + 1.0);
            EmaSmooth = 2.0 / (SmoothPeriod + 1.0);

            NegColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            PosColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            // The band pens always use the chart text color here, even when highlighted, whereas
            // Ind_PPO switches them to the selection color.
            Color UnSelColor = ChartColors.Text;
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                NegColor = NegColor.Fade(ChartColors.Back1, 0.5);
                PosColor = PosColor.Fade(ChartColors.Back1, 0.5);
                UnSelColor = UnSelColor.Fade(ChartColors.Back1, 0.5);
            }

            // There is no Show Histogram option, so one form is always considered: the area when
            // Bar Histogram is 0, the bars when it is 1.
            BandLine.HiddenByIndividualIndicator = ParamValues[ID_BarHistogram].IntValue != 0;
            Bars.HiddenByIndividualIndicator = !(ParamValues[ID_BarHistogram].IntValue == 1);

            if (BandLine != null && Parent != null)
            {

                // The band setup matches Ind_PPO: the outline and low pens are hidden, and the
                // high and low brushes carry the positive and negative colors.
                BandLine.Pen.Visible = false;
                BandLine.HighBrush.Visible = true;

                BandLine.HighPen.Color = UnSelColor;
                BandLine.HighPen.Width = highlightwidth(1);

                BandLine.LowPen.Color = UnSelColor;
                BandLine.LowPen.Width = highlightwidth(1);
                BandLine.LowPen.Visible = false;

                ParVal pv = ParamValues[ID_ColorPositive];

                BandLine.HighBrush.Color = PosColor;
                BandLine.HighBrush.Visible = true;

                pv = ParamValues[ID_ColorNegative];

                BandLine.LowBrush.Color = NegColor;
                BandLine.LowBrush.Visible = true;
            }

        }

        /// <summary>
        /// FIFO windows feeding the SMA mode, with copies that SaveState and RestoreState exchange.
        /// </summary>
        FIFOQueue SavedBuffer1, SavedBuffer2;
        FIFOQueue Buffer1, Buffer2;

        struct State
        {
            public double lastEMA1;
            public double lastEMA2;
            public double lastSig;
        };

        State SavedState;
        State CurrentState;
        /// <summary>
        /// Cached by SetValues for per-bar coloring in DoCalcAndPlaceValue.
        /// </summary>
        Color NegColor, PosColor;

        public override void ClearState()
        {
            // The windows are sized from the periods cached by SetValues; the running State is not
            // reset here.
            Buffer1 = new FIFOQueue(MA1period);
            Buffer2 = new FIFOQueue(MA2period);

            SavedBuffer1 = new FIFOQueue(MA1period);
            SavedBuffer2 = new FIFOQueue(MA2period);
        }

        protected override void RestoreState()
        {
            // The snapshot flows back into the live buffers, and CurrentState is replaced by a
            // value copy of SavedState.
            SavedBuffer1.CopyTo(Buffer1);
            SavedBuffer2.CopyTo(Buffer2);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            Buffer1.CopyTo(SavedBuffer1);
            Buffer2.CopyTo(SavedBuffer2);
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // The largest warm-up of the three periods, as in Ind_PPO.
            return Math.Max(AdjustForEMA(ParamValues[ID_Smooth].IntValue),
                   Math.Max(AdjustForEMA(ParamValues[ID_MA1].IntValue),
                            AdjustForEMA(ParamValues[ID_MA2].IntValue)));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double toAdd = GetCandleValue(candle, basedOn);

            if (UseSMA)
            {
                Buffer1.Add(toAdd);
                Buffer2.Add(toAdd);
                CurrentState.lastEMA1 = Buffer1.Average;
                CurrentState.lastEMA2 = Buffer2.Average;
            }
            else
            {
                // With no main line, the start of a full recalculation is detected by both
                // histogram series being empty. Only then are the averages seeded with the input.
                if(FullRecalc && BandLine.XValues.Count==0 && Bars.XValues.Count==0)
                {
                    CurrentState.lastEMA1 = toAdd;
                    CurrentState.lastEMA2 = toAdd;
                }
                else
                {
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (toAdd - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (toAdd - CurrentState.lastEMA2);
                }
            }

            // Percentage gap of fast over slow, guarded against a zero slow average.
            double val = CurrentState.lastEMA2 == 0.0 ? 0.0 : ((CurrentState.lastEMA1 - CurrentState.lastEMA2) * 100.0 / CurrentState.lastEMA2);

            // The signal is seeded under the same empty-series test, so the first histogram value
            // of a full recalculation is 0.
            if (FullRecalc && BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                CurrentState.lastSig = val;
            else
                CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (val - CurrentState.lastSig);

            // Both forms receive every point; visibility alone decides which one is seen. Zero
            // counts as positive.
            SetAreaPoint(BandLine, xCoord, val - CurrentState.lastSig);
            SetBarPoint(Bars, xCoord, (val - CurrentState.lastSig), (val - CurrentState.lastSig)>=0 ? PosColor : NegColor );
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // The displayed value is taken after BaseRecalculate has placed all points.
            BaseRecalculate(candles, interval, series, FullRecalc);

            // inticator value to show

            if (series[0].Active)
                ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            else
                ValueToShow[0] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            // The color code follows the sign of the shown value, with zero treated as positive.
            ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
        }

    }
}
