/*
 * Computes a Commodity Channel Index over two lookbacks, a trend period and a turbo period, plus a
 * rolling least-squares line of price, and plots them on four series. For each candle,
 * DoCalcAndPlaceValue feeds the chosen price into the CCI, turbo and regression windows. It then
 * updates a sign-based trend counter, and that count picks the histogram bar's color. The same
 * call plots a zero-level line whose color shows whether price is at or above the regression
 * forecast. SetValues binds the series and colors and reads the periods that ClearState uses to
 * size every window. SaveState and RestoreState copy the trend state and all six queues together.
 */
using Steema.TeeChart;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Globalization;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Woodie's CCI
    /// </summary>
    [Serializable]
    public class Ind_WoodiesCCI : Indicator
    {
        public const int ID_TrendPeriod = 1;
        public const int ID_BasedOn = 2;
        public const int ID_TurboPeriod = 3;
        public const int ID_LSMAPeriod = 4;
        public const int ID_ShowHist = 5;
        public const int ID_LSMAForecast = 6;

        public const int ID_ColorCCI = 100200;
        public const int ID_ColorTurboCCI = 100201;
        public const int ID_ColorNoTrend5 = 100202;
        public const int ID_ColorNoTrend1 = 100203;
        public const int ID_ColorPositive = 100204;
        public const int ID_ColorNegative = 100205;

        private int CCIperiod;
        private int Turboperiod;
        private int LSMAperiod;
        private int Forecast;
        private bool ShowHist;
        private int basedOn;

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Series slots as bound in SetValues: 0 is the CCIBar histogram, 1 the LSMABar line, 2 the
        /// trend CCI and 3 the turbo CCI.
        /// </summary>
        FastLine CCI;
        FastLine TurboCCI;
        Bar CCIBar;
        FastLine LSMABar;

        private double HighLevel;
        private double LowLevel;
        Color colNoTrend5;
        Color colNoTrend1;
        Color colUp;
        Color colDown;

        /// <summary>
        /// Rolling windows of the chosen price for the trend and turbo CCI, each with a saved copy
        /// used by SaveState and RestoreState.
        /// </summary>
        FIFOQueue CCISavedBuffer;
        FIFOQueue CCIBuffer;
        FIFOQueue TurboSavedBuffer;
        FIFOQueue TurboBuffer;

        // LSMA related
        protected FIFOQueue BufX;
        /// <summary>
        /// Windows of x, price, x squared and x times price, so the least-squares fit comes from
        /// their sums without rescanning candles.
        /// </summary>
        protected FIFOQueue BufY;
        protected FIFOQueue BufX2;
        protected FIFOQueue BufXY;
        protected FIFOQueue SavedBufX;
        protected FIFOQueue SavedBufY;
        protected FIFOQueue SavedBufX2;
        protected FIFOQueue SavedBufXY;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "WCCI";
                hdr.Name = "Woodie's CCI";
                hdr.ShortName = "WCCI";
                hdr.CompiledType = typeof(Ind_WoodiesCCI);
                hdr.Version = new System.Version(1, 0, 0, 1);
                hdr.Description = "Woodie's CCI - for the system developed by Ken Woods. It is usually combined with Woodie's Sidewinder and Woodie's Chop Zone.";
                hdr.ValueNames = new List<string> { "TrendCCI", "TurboCCI", "Trend", "LSMAUp", "LSMADown" };
                // Points at series 2 and 3, the trend and turbo CCI lines.
                hdr.ValueSeries = new List<int> { 2, 3 };
                return hdr;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        double EmaMult = 0;

        /// <summary>
        /// Origin for the regression's x: the first xCoord seen after a full recalculation, from
        /// which x is counted in intervals.
        /// </summary>
        protected double initx = 0;

        public Ind_WoodiesCCI()
        {
            IndParamCollection ParamDefs = new IndParamCollection();
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_TrendPeriod, "CCI Period", 1, 20000, 14, 1));
            ParamDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 6, StandardBasedOnItems));
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_TurboPeriod, "Turbo Period", 1, 20000, 6, 1));
            ParamDefs.Add(IndParamDef.NewCheckBoxParam(ID_ShowHist, "Show Histogram", 1, false));
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_LSMAPeriod, "LSMA Period", 1, 20000, 14, 1));
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_LSMAForecast, "LSMA Forecast", 1, 10, 1, 1));
            ParamDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorCCI, "Trend CCI", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTurboCCI, "Turbo CCI", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefs.Add(IndParamDef.NewColorParam(ID_ColorNoTrend5, "No Trend 4", Color.Gray, false));
            ParamDefs.Add(IndParamDef.NewColorParam(ID_ColorNoTrend1, "No Trend 1", Color.White, false));
            ParamDefs.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Up Trend", new MTColor(1), false));
            ParamDefs.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Down Trend", new MTColor(2), false));

            ParamDefinitions = ParamDefs;
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();

            // Series 1 and 0, the LSMA line and the histogram, are excluded from tracing.
            SeriesNotToTrace.Add(1);
            SeriesNotToTrace.Add(0);
            // Five slots match the five value names in the header; Recalculate fills the first
            // three.
            ValueToShow = new double[5];
            ColorForValueToShow = new int[5];
        }

        public override string LongNameWithParams
        {
            get
            {
                string s = ParamsString();
                return string.Format("{1}({0})", s, CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                string s = ColorParamsString();
                return string.Format("WCCI({0})", s);
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            string s = string.Format("{0},{1},{2}", ParamValues[ID_TrendPeriod].IntValue, ParamValues[ID_TurboPeriod].IntValue, ParamValues[ID_LSMAPeriod].IntValue);
            return s;
        }

        public string ColorParamsString(CultureInfo culture = null)
        {
            // Same three periods as ParamsString, each preceded by a ^ marker code for the short
            // name.
            string s = string.Format("^1{0},^2{1},^0{2}", ParamValues[ID_TrendPeriod].IntValue, ParamValues[ID_TurboPeriod].IntValue, ParamValues[ID_LSMAPeriod].IntValue);
            return s;
        }

        protected override void SetValues()
        {
            CCI = (FastLine)PassedSeries[2];
            TurboCCI = (FastLine)PassedSeries[3];
            CCIBar = (Bar)PassedSeries[0];
            LSMABar = (FastLine)PassedSeries[1];
            // Per-point colors are enabled so each LSMA point can carry its own up or down color,
            // which DoCalcAndPlaceValue sets.
            LSMABar.ColorEach = true;
            LSMABar.UpColor = Color.Empty;
            LSMABar.DownColor = Color.Empty;

            CCIperiod = ParamValues[ID_TrendPeriod].IntValue;
            Turboperiod = ParamValues[ID_TurboPeriod].IntValue;
            LSMAperiod = ParamValues[ID_LSMAPeriod].IntValue;
            Forecast = ParamValues[ID_LSMAForecast].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            ShowHist = ParamValues[ID_ShowHist].IntValue != 0;

            bool OnMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetColorThicknessStyle(CCI, ID_ColorCCI, OnMain);
            SetColorThicknessStyle(TurboCCI, ID_ColorTurboCCI, OnMain);

            LSMABar.LinePen.Width = 3;
            // The histogram is still computed when Show Histogram is off; only its display is
            // hidden.
            CCIBar.HiddenByIndividualIndicator = !ShowHist;

            string csID = "DEFAULT";

            // Colors are resolved only when a parent supplies a color set; otherwise the previous
            // values stay.
            if (Parent != null)
            {
                csID = Parent.ColorSetID;
                colUp = ParamValues[ID_ColorPositive].ColorValue.GetColor(csID);
                colDown = ParamValues[ID_ColorNegative].ColorValue.GetColor(csID);
                colNoTrend1 = ParamValues[ID_ColorNoTrend1].ColorValue.GetColor(csID);
                colNoTrend5 = ParamValues[ID_ColorNoTrend5].ColorValue.GetColor(csID);
            }

            // On the main chart all four trend colors are blended halfway toward the background.
            if (OnMain)
            {
                colUp = colUp.Fade(ChartColors.Back1, 0.5);
                colDown = colDown.Fade(ChartColors.Back1, 0.5);
                colNoTrend1 = colNoTrend1.Fade(ChartColors.Back1, 0.5);
                colNoTrend5 = colNoTrend5.Fade(ChartColors.Back1, 0.5);
            }

        }
        /// <summary>
        /// Sizes every window from the period fields, so SetValues must have run first. initx is
        /// not reset here; Recalculate resets it on a full pass.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.trend = 0;
            CurrentState.trendcount = 0;
            CCIBuffer = new FIFOQueue(CCIperiod);
            CCISavedBuffer = new FIFOQueue(CCIperiod);
            TurboBuffer = new FIFOQueue(Turboperiod);
            TurboSavedBuffer = new FIFOQueue(Turboperiod);
            BufX = new FIFOQueue(LSMAperiod);
            BufY = new FIFOQueue(LSMAperiod);
            BufX2 = new FIFOQueue(LSMAperiod);
            BufXY = new FIFOQueue(LSMAperiod);
            SavedBufX = new FIFOQueue(LSMAperiod);
            SavedBufY = new FIFOQueue(LSMAperiod);
            SavedBufX2 = new FIFOQueue(LSMAperiod);
            SavedBufXY = new FIFOQueue(LSMAperiod);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            CCISavedBuffer.CopyTo(CCIBuffer);
            TurboSavedBuffer.CopyTo(TurboBuffer);
            SavedBufX.CopyTo(BufX);
            SavedBufY.CopyTo(BufY);
            SavedBufX2.CopyTo(BufX2);
            SavedBufXY.CopyTo(BufXY);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            CCIBuffer.CopyTo(CCISavedBuffer);
            TurboBuffer.CopyTo(TurboSavedBuffer);
            BufX.CopyTo(SavedBufX);
            BufY.CopyTo(SavedBufY);
            BufX2.CopyTo(SavedBufX2);
            BufXY.CopyTo(SavedBufXY);
        }

        /// <summary>
        /// Warm-up is the longer of the two CCI periods; the LSMA period is not counted.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_TrendPeriod].IntValue, ParamValues[ID_TurboPeriod].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The Based On combo index chooses which candle price feeds every window.
            double price = GetCandleValue(candle, basedOn);
            if (initx == 0) initx = xCoord;
            // With evenly spaced candles x runs 0, 1, 2 and so on.
            double x = (xCoord - initx) / interval;
            BufX.Add(x);
            BufY.Add(price);
            BufX2.Add(x * x);
            BufXY.Add(x * price);
            // Slope = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²) over the window; a zero divisor, as with a
            // single point, leaves it 0. For (0,10), (1,12), (2,14): Σx 3, Σx² 5, Σy 36, Σxy 40,
            // divisor 6, slope 2.
            double divisor = BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum;
            double slope = 0;
            if (divisor != 0)
                slope = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / divisor;
            // Intercept is mean y minus slope times mean x; in the example above (36 − 2 × 3)/3 =
            // 10.
            double intercept = (BufY.Sum - slope * BufX.Sum) / BufX.Count;
            // Projects the line Forecast intervals past x; with Forecast 1 the example gives (2 +
            // 1) × 2 + 10 = 16.
            double lsma = (x + Forecast) * slope + intercept;


            CCIBuffer.Add(price);
            // CCI = (price − window mean)/(0.015 × mean deviation), where 0.015 is the standard
            // CCI scaling. Flat prices or a single sample give zero deviation and a CCI of 0.
            divisor = 0.015 * CCIBuffer.MeanDev;
            double coeff = 0;
            if (divisor != 0)
                coeff = (price - CCIBuffer.Average) / divisor;
            // The turbo CCI uses the same formula over the shorter Turboperiod window.
            TurboBuffer.Add(price);
            divisor = 0.015 * TurboBuffer.MeanDev;
            double turbocoeff = 0;
            if (divisor != 0)
                turbocoeff = (price - TurboBuffer.Average) / divisor;

            // A sign change against the current trend restarts the count at 1. A CCI of exactly 0
            // counts as a change either way: from up it leaves trend 1 with count 1, and from down
            // it switches the trend to up.
            if ((coeff >= 0 && CurrentState.trend == -1) || (coeff <= 0 && CurrentState.trend == 1))
            {
                CurrentState.trend = coeff >= 0 ? 1 : -1;
                CurrentState.trendcount = 1;
            }
            else
            {
                // Here the sign matches the trend, or the trend is still its starting 0; the trend
                // takes the CCI sign and the count grows, so the first candle ends with count 1.
                CurrentState.trend = coeff >= 0 ? 1 : -1;
                CurrentState.trendcount++;
            }
            SetLinePoint(CCI, xCoord, coeff);
            SetLinePoint(TurboCCI, xCoord, turbocoeff);

            Color col;
            // Six or more candles on one side give the trend color; counts 1 to 4 use colNoTrend5
            // and a count of 5 uses colNoTrend1.
            if (CurrentState.trend == -1 && CurrentState.trendcount >= 6)
                col = colDown;
            else if (CurrentState.trend == 1 && CurrentState.trendcount >= 6)
                col = colUp;
            else
            {
                if (CurrentState.trendcount <= 4)
                    col = colNoTrend5;
                else col = colNoTrend1;
            }
            SetBarPoint(CCIBar, xCoord, coeff, col);
            // The LSMA line sits flat at 0, shifted half an interval right, and only its color
            // carries meaning: up when price is at or above the forecast, down otherwise.
            SetLinePoint(LSMABar, xCoord + interval / 2, 0);
            LSMABar.Colors[LSMABar.Count - 1] = price >= lsma ? colUp : colDown;

        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Fixed grid lines at ±100 and ±200 with whole-number labels.
            double[] res = new double[] { -200, -100, 100, 200 };
            SpecialFormat = "0";
            return res;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // A full pass restarts the regression's x origin at the first candle.
            if (FullRecalc) initx = 0;
            BaseRecalculate(candles, interval, series, FullRecalc);
            // CCI is bound in SetValues; before that there is nothing to publish.
            if (CCI == null) return;
            ValueToShow[0] = CCI.Count > 0 ? CCI.YValues[CCI.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorCCI;
            ValueToShow[1] = TurboCCI.Count > 0 ? TurboCCI.YValues[TurboCCI.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorTurboCCI;
            // Slot 2 holds 1, -1 or 0 using the same six-candle rule as the histogram colors.
            if (CurrentState.trend == 1 && CurrentState.trendcount >= 6)
            {
                ValueToShow[2] = 1;
                ColorForValueToShow[2] = ID_ColorPositive;
            }
            else if (CurrentState.trend == -1 && CurrentState.trendcount >= 6)
            {
                ValueToShow[2] = -1;
            }
            else
            {
                ValueToShow[2] = 0;
            }
            ColorForValueToShow[2] = -2;
        }

        /// <summary>
        /// trend is 0 before the first candle and -1 or 1 after it; trendcount counts consecutive
        /// candles with that sign.
        /// </summary>
        private struct State
        {
            public int trendcount;
            public int trend;
        }
    }
}
