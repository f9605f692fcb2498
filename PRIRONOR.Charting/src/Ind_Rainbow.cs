using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_Rainbow : Indicator
    {
        /// <summary>
        /// Parameter IDs used as keys into ParamValues; the same IDs are registered in the
        /// constructor and read back in SetValues and ParamsString.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_NumLines = 2;
        public const int ID_BasedOn = 3;
        public const int ID_WhichMA = 4;
        public const int ID_ColorThick1 = 100200;
        public const int ID_ColorThick2 = 100201;

        /// <summary>
        /// Builds a new header on every access, so callers such as LongNameWithParams get a fresh
        /// object each time.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "MARainbow";
                result.Name = "MA Rainbow";
                result.ShortName = "Rainbow";
                result.CompiledType = typeof(Ind_Rainbow);
                result.Version = new Version(1, 0, 0, 0);
                result.Description = "Moving Average Rainbow - set of more and more smoothed MAs";
                result.MoreInfoURL = "";
                result.CanBeUsedInPaintbar = false;
                return result;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        /// <summary>
        /// Per-line FIFO windows for the buffer-based types (SMA, WMA, ZLMA, HMA); each live array
        /// has a Saved twin that SaveState and RestoreState copy to and from, slot by slot, for the
        /// first numlines entries.
        /// </summary>
        private FIFOQueue[] SavedBuffer;
        private FIFOQueue[] Buffer;

        /// <summary>
        /// Second and third window sets, allocated only for HMA, holding the half-period and
        /// square-root-period stages.
        /// </summary>
        private FIFOQueue[] SavedBuffer2;
        private FIFOQueue[] Buffer2;
        private FIFOQueue[] SavedBuffer3;
        private FIFOQueue[] Buffer3;

        /// <summary>
        /// The 20 chart lines received through PassedSeries; only the first numlines are drawn.
        /// </summary>
        private Steema.TeeChart.Styles.FastLine[] theSeries;

        /// <summary>
        /// Running values for the recursive types, one slot per line; LastEMA2 and LastEMA3 are
        /// allocated only for DEMA and TEMA, which need the second and third smoothing stages.
        /// </summary>
        private double[] LastEMA;
        private double[] SavedLastEMA;

        private double[] LastEMA2;
        private double[] SavedLastEMA2;

        private double[] LastEMA3;
        private double[] SavedLastEMA3;

        // input params:
        private int period1;
        private int numlines;
        private MAType WhichMA;
        private int basedOn;

        private double Log2 = Math.Log10(2);

        /// <summary>
        /// Holds the x coordinate of the first bar calculated after a full recalculation;
        /// Recalculate resets it to 0 so the next bar records it again.
        /// </summary>
        double initx = 0;

        public Ind_Rainbow()
        {
            IndParamCollection pdefs = new IndParamCollection();

            pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 5000, 2, 1, "12345678"));
            // The stored parameter value is the item's integer, which SetValues and ParamsString
            // cast straight to MAType, so each integer must equal its enum member's value.
            IndComboItem[] MATypes = new IndComboItem[] {new IndComboItem(0, EnumUtil.GetEnumString(MAType.EMA)),
                                                         new IndComboItem(1, EnumUtil.GetEnumString(MAType.SMA)),
                                                         new IndComboItem(2, EnumUtil.GetEnumString(MAType.DEMA)),
                                                         new IndComboItem(8, EnumUtil.GetEnumString(MAType.TEMA)),
                                                         new IndComboItem(4, EnumUtil.GetEnumString(MAType.WMA)),
                                                         new IndComboItem(7, EnumUtil.GetEnumString(MAType.SmMA))};

            pdefs.Add(IndParamDef.NewComboBoxParam(ID_WhichMA, "MA Type", 0, MATypes));
            pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_NumLines, "# Lines", 2, 20, 10, 1, "12345678"));
            pdefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pdefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick1, "First Color", Color.Empty, 0, (System.Drawing.Drawing2D.DashStyle)0, false));
            pdefs.Add(IndParamDef.NewColorParam(ID_ColorThick2, "Last Color", Color.Empty, false));

            this.ParamDefinitions = pdefs;

            // Registers 20 line series, one per possible MA line, and lists every one of them in
            // SeriesNotToTrace; the vertical ruler gets its values from the GetTraceValues
            // override instead.
            SeriesNotToTrace = new List<int>();
            for (int i = 0; i < 20; i++)
            {
                SeriesTypeList.Add(IndSeriesTypes.Line);
                SeriesNotToTrace.Add(i);
            }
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
                return string.Format("^0{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            // Produces "type,period,lines", for example "EMA,12,10"; the Based On choice and the
            // colors are not part of the text.
            return string.Format("{2},{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_NumLines].IntValue.ToString(), EnumUtil.GetEnumString((MAType)ParamValues[ID_WhichMA].IntValue));
        }

        protected override void SetValues()
        {
            // set input params:
            period1 = ParamValues[ID_Period].IntValue;
            numlines = ParamValues[ID_NumLines].IntValue;
            WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            // The cast requires PassedSeries to hold at least 20 FastLine series, matching the 20
            // line types added in the constructor.
            this.theSeries = new Steema.TeeChart.Styles.FastLine[20];  //max 20 MA lines

            for (int i = 0; i < 20; i++)
            {
                this.theSeries[i] = (Steema.TeeChart.Styles.FastLine)this.PassedSeries[i];
            }

            ParVal pvColorThickness1 = ParamValues[ID_ColorThick1];
            // Scan mode uses plain black and skips reading the color from the parent's color set.
            Color theColor1 = IsForScan ? Color.Black : pvColorThickness1.ColorValue.GetColor(this.Parent.ColorSetID);
            int theThickness1 = pvColorThickness1.ExtraIntValue;
            DashStyle itsDashStyle = (DashStyle)pvColorThickness1.Values[2].Int;

            ParVal pvColorThickness2 = ParamValues[ID_ColorThick2];
            Color theColor2 = IsForScan ? Color.Black : pvColorThickness2.ColorValue.GetColor(this.Parent.ColorSetID);  // the MA lines are plotted in "shades" of theColor1 and theColor2


            for (int i = 0; i < 20; i++)
            {
                if (i >= this.numlines)
                {
                    this.theSeries[i].HiddenByIndividualIndicator = true;
                }
                else
                {
                    this.theSeries[i].LinePen.Color = !UseColorHighlight ? theColor1.Fade(theColor2, (double)(i + 0) / (double)(this.numlines - 1)) : this.SettingsSelectedColor;
                    this.theSeries[i].LinePen.Width = highlightwidth(theThickness1);
                    // A throwaway pen converts the stored dash style through MTUtil.SetLineStyle,
                    // and the resulting style and, for non-solid styles, its dash pattern are
                    // copied onto the series pen.
                    using (Pen tmppen = new Pen(Color.White))
                    {
                        MTUtil.SetLineStyle(tmppen, itsDashStyle);
                        this.theSeries[i].LinePen.Style = tmppen.DashStyle;
                        if (tmppen.DashStyle != DashStyle.Solid)
                        {
                            this.theSeries[i].LinePen.DashPattern = tmppen.DashPattern;
                        }
                    }
                    // Visible lines are still hidden whenever either of these two boolean
                    // parameters is set.
                    this.theSeries[i].HiddenByIndividualIndicator = this.ParamValues[100001].BooleanValue || this.ParamValues[100006].BooleanValue;
                }
            }
        }

        public override void ClearState()
        {

            // Allocates state only for the selected type, so any switch to another MA type needs
            // ClearState to run again before calculation. The buffer arrays get 20 slots, but only
            // the first numlines are filled, and Save/Restore touch only those.
            switch (this.WhichMA)
            {
                case MAType.SMA:
                    Buffer = new FIFOQueue[20];
                    SavedBuffer = new FIFOQueue[20];
                    int Wbuf = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        Buffer[i] = new FIFOQueue(Wbuf);
                        SavedBuffer[i] = new FIFOQueue(Wbuf);
                    }
                    break;

                case MAType.ZLMA: // for Zero Lag MA
                    Buffer = new FIFOQueue[20];
                    SavedBuffer = new FIFOQueue[20];
                    double dbuf = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        // The ZLMA lag window holds round((period-1)/2+1) values, for example
                        // period 9 gives 5.
                        Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dbuf - 1) / 2 + 1)));
                        SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dbuf - 1) / 2 + 1)));
                    }
                    LastEMA = new double[numlines];
                    SavedLastEMA = new double[numlines];
                    break;

                case MAType.WMA:
                    Buffer = new FIFOQueue[20];
                    SavedBuffer = new FIFOQueue[20];
                    double period = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round(period)));
                        SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round(period)));
                    }

                    break;

                case MAType.EMA:
                    LastEMA = new double[numlines];
                    SavedLastEMA = new double[numlines];
                    break;

                case MAType.SmMA:
                    LastEMA = new double[numlines];
                    SavedLastEMA = new double[numlines];
                    break;

                case MAType.DEMA:
                    LastEMA = new double[numlines];
                    SavedLastEMA = new double[numlines];
                    LastEMA2 = new double[numlines];
                    SavedLastEMA2 = new double[numlines];
                    break;

                case MAType.TEMA:
                    LastEMA = new double[numlines];
                    SavedLastEMA = new double[numlines];
                    LastEMA2 = new double[numlines];
                    SavedLastEMA2 = new double[numlines];
                    LastEMA3 = new double[numlines];
                    SavedLastEMA3 = new double[numlines];
                    break;

                case MAType.HMA:
                    Buffer = new FIFOQueue[20];
                    SavedBuffer = new FIFOQueue[20];
                    Buffer2 = new FIFOQueue[20];
                    SavedBuffer2 = new FIFOQueue[20];
                    Buffer3 = new FIFOQueue[20];
                    SavedBuffer3 = new FIFOQueue[20];

                    // HMA windows use the full period, half of it with integer division, and its
                    // rounded square root, for example period 16 gives sizes 16, 8 and 4.
                    for (int i = 0; i < numlines; i++)
                    {
                        int period1 = this.period1;
                        Buffer[i] = new FIFOQueue(period1);
                        SavedBuffer[i] = new FIFOQueue(period1);
                        Buffer2[i] = new FIFOQueue(period1 / 2);
                        SavedBuffer2[i] = new FIFOQueue(period1 / 2);
                        Buffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(period1))));
                        SavedBuffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(period1))));
                    }
                    break;
            }
        }

        protected override void RestoreState()
        {
            // Mirrors SaveState case by case, copying each Saved twin back into the live state so
            // the next bar is calculated from the last saved point.
            switch (this.WhichMA)
            {
                case MAType.SMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.SavedBuffer[i].CopyTo(this.Buffer[i]);
                    }
                    break;

                case MAType.ZLMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.SavedBuffer[i].CopyTo(this.Buffer[i]);
                    }
                    Array.Copy(SavedLastEMA, LastEMA, numlines);
                    break;

                case MAType.WMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.SavedBuffer[i].CopyTo(this.Buffer[i]);
                    }
                    break;

                case MAType.EMA:
                    Array.Copy(SavedLastEMA, LastEMA, numlines);
                    break;

                case MAType.SmMA:
                    Array.Copy(SavedLastEMA, LastEMA, numlines);
                    break;

                case MAType.DEMA:
                    Array.Copy(SavedLastEMA, LastEMA, numlines);
                    Array.Copy(SavedLastEMA2, LastEMA2, numlines);
                    break;

                case MAType.TEMA:
                    Array.Copy(SavedLastEMA, LastEMA, numlines);
                    Array.Copy(SavedLastEMA2, LastEMA2, numlines);
                    Array.Copy(SavedLastEMA3, LastEMA3, numlines);
                    break;

                case MAType.HMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.SavedBuffer[i].CopyTo(this.Buffer[i]);
                        this.SavedBuffer2[i].CopyTo(this.Buffer2[i]);
                        this.SavedBuffer3[i].CopyTo(this.Buffer3[i]);
                    }
                    break;
            }
        }

        protected override void SaveState()
        {
            // Copies exactly the state that DoCalcAndPlaceValue changes for the current type: the
            // windows, the recursive values, or both for ZLMA.
            switch (this.WhichMA)
            {
                case MAType.SMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.Buffer[i].CopyTo(this.SavedBuffer[i]);
                    }
                    break;

                case MAType.ZLMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.Buffer[i].CopyTo(this.SavedBuffer[i]);
                    }
                    Array.Copy(LastEMA, SavedLastEMA, numlines);
                    break;

                case MAType.WMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.Buffer[i].CopyTo(this.SavedBuffer[i]);
                    }
                    break;

                case MAType.EMA:
                    Array.Copy(LastEMA, SavedLastEMA, numlines);
                    break;

                case MAType.SmMA:
                    Array.Copy(LastEMA, SavedLastEMA, numlines);
                    break;

                case MAType.DEMA:
                    Array.Copy(LastEMA, SavedLastEMA, numlines);
                    Array.Copy(LastEMA2, SavedLastEMA2, numlines);
                    break;

                case MAType.TEMA:
                    Array.Copy(LastEMA, SavedLastEMA, numlines);
                    Array.Copy(LastEMA2, SavedLastEMA2, numlines);
                    Array.Copy(LastEMA3, SavedLastEMA3, numlines);
                    break;

                case MAType.HMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        this.Buffer[i].CopyTo(this.SavedBuffer[i]);
                        this.Buffer2[i].CopyTo(this.SavedBuffer2[i]);
                        this.Buffer3[i].CopyTo(this.SavedBuffer3[i]);
                    }
                    break;
            }
        }

        // calculate the data values for the vertical ruler

        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {

            // Returns null when SetValues has not yet supplied the series.
            if (theSeries == null || theSeries.Length == 0 || theSeries[0] == null)
            {
                return null;
            }

            int candlenum = 0, bottom = 0;
            FindXPointInSeries(theSeries[0], XCoord, ref candlenum, ref bottom);

            // Find the candle x coord that is closest to the XCoord passed in...
            if (bottom == -1)   // there is nothing before
                return null;

            // Picks whichever of the two candidate indexes returned by FindXPointInSeries has the
            // x value closer to XCoord.
            if (Math.Abs(XCoord - theSeries[0].XValues[candlenum]) > Math.Abs(XCoord - theSeries[0].XValues[bottom]))
                candlenum = bottom;

            int candleIdx = candlenum;

            Indicator.TraceValue[] vals = new Indicator.TraceValue[2];

            Double theVal = Double.MaxValue;
            Double minVal = Double.MaxValue;
            Color minColor = Color.Empty;
            Double maxVal = Double.MinValue;
            Color maxColor = Color.Empty;
            // Scans only the visible lines and keeps the largest and smallest value at that bar,
            // each with its own line color. The result always has two entries, maximum first,
            // rather than one per line.
            for (int i = 0; i < numlines; i++)
            {
                theVal = theSeries[i].YValues[candleIdx];
                if (theVal < minVal)
                {
                    minVal = theVal;
                    minColor = theSeries[i].LinePen.Color;
                }
                if (theVal > maxVal)
                {
                    maxVal = theVal;
                    maxColor = theSeries[i].LinePen.Color;
                }
            }
            vals[0] = new Indicator.TraceValue(maxVal, maxColor);
            vals[1] = new Indicator.TraceValue(minVal, minColor);

            return vals;
        }

        public override int BarsNeededForAccurateValue()
        {
            // Reads the period from ParamValues rather than the field, so it works even before
            // SetValues has run.
            int period1 = ParamValues[ID_Period].IntValue;

            return AdjustForEMA(period1);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (initx == 0) initx = xCoord;


            double candlevalue = GetCandleValue(candle, basedOn);

            switch (this.WhichMA)
            {
                case MAType.SMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        if (i == 0)
                            Buffer[i].Add(candlevalue);
                        else
                            Buffer[i].Add(Buffer[i - 1].Average);

                        SetLinePoint(theSeries[i], xCoord, Buffer[i].Average);

                    }
                    break;

                case MAType.WMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        if (i == 0)
                            Buffer[i].Add(candlevalue);
                        else
                            Buffer[i].Add(Buffer[i - 1].WeightedAverage);

                        SetLinePoint(theSeries[i], xCoord, Buffer[i].WeightedAverage);
                    }
                    break;

                case MAType.EMA:
                    double numberOfPeriods1 = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        // K is the usual EMA weight 2/(n+1), for example period 9 gives 0.2; with
                        // a last value of 10 and an input of 15 the new value is 10 + 0.2*5 = 11.
                        double K1 = 2 / (numberOfPeriods1 + 1);
                        // On a full recalculation, a series with no points yet is seeded with the
                        // candle value, for every line rather than from the previous line.
                        if (FullRecalc && theSeries[i].XValues.Count == 0)
                            LastEMA[i] = candlevalue;
                        else
                            if (i == 0)
                                LastEMA[i] = LastEMA[i] + K1 * (candlevalue - LastEMA[i]);
                            else
                                LastEMA[i] = LastEMA[i] + K1 * (LastEMA[i - 1] - LastEMA[i]);

                        SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
                    }
                    break;

                case MAType.ZLMA:
                    double numberOfPeriods2 = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        // The ZLMA window stores each line's input, and its First entry serves as
                        // the lagged term in the update below.
                        if (i == 0)
                            Buffer[i].Add(candlevalue);
                        else
                            Buffer[i].Add(LastEMA[(i - 1)]);

                        double K2 = 2 / (numberOfPeriods2 + 1);
                        if (FullRecalc && theSeries[i].XValues.Count == 0)
                            LastEMA[i] = candlevalue;
                        else
                            if (i == 0)
                                LastEMA[i] = LastEMA[i] + K2 * (2 * candlevalue - Buffer[i].First - LastEMA[i]);
                            else
                                LastEMA[i] = LastEMA[i] + K2 * (2 * LastEMA[i - 1] - Buffer[i].First - LastEMA[i]);

                        SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
                    }
                    break;

                case MAType.SmMA:
                    double numberOfPeriods3 = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        if (FullRecalc && theSeries[i].XValues.Count == 0)
                            LastEMA[i] = candlevalue;
                        else
                            if (i == 0)
                            LastEMA[i] = (LastEMA[i] * (numberOfPeriods3 - 1) + candlevalue) / numberOfPeriods3;
                        else
                            LastEMA[i] = (LastEMA[i] * (numberOfPeriods3 - 1) + LastEMA[i - 1]) / numberOfPeriods3;
                        SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
                    }
                    break;

                case MAType.DEMA:
                    double numberOfPeriods4 = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        double K4 = 2 / (numberOfPeriods4 + 1);
                        if (FullRecalc && theSeries[i].XValues.Count == 0)
                        {
                            LastEMA[i] = candlevalue;
                            LastEMA2[i] = candlevalue;
                        }
                        else
                        {
                            if (i == 0)
                            {
                                LastEMA[i] = LastEMA[i] + K4 * (candlevalue - LastEMA[i]);
                                // The second stage smooths the first stage's new value with the
                                // same K; the plotted DEMA is 2*E1 - E2.
                                LastEMA2[i] = LastEMA2[i] + K4 * (LastEMA[i] - LastEMA2[i]);
                            }
                            else
                            {
                                LastEMA[i] = LastEMA[i] + K4 * (LastEMA[i - 1] - LastEMA[i]);
                                LastEMA2[i] = LastEMA2[i] + K4 * (LastEMA[i] - LastEMA2[i]);
                            }
                        }
                        SetLinePoint(theSeries[i], xCoord, (2 * LastEMA[i] - LastEMA2[i]));
                    }
                    break;

                case MAType.TEMA:
                    double numberOfPeriods5 = period1;
                    for (int i = 0; i < numlines; i++)
                    {
                        double K5 = 2 / (numberOfPeriods5 + 1);
                        if (FullRecalc && theSeries[i].XValues.Count == 0)
                        {
                            LastEMA[i] = candlevalue;
                            LastEMA2[i] = candlevalue;
                            LastEMA3[i] = candlevalue;
                        }
                        else
                        {
                            if (i == 0)
                            {
                                LastEMA[i] = LastEMA[i] + K5 * (candlevalue - LastEMA[i]);
                                LastEMA2[i] = LastEMA2[i] + K5 * (LastEMA[i] - LastEMA2[i]);
                                // Third stage for TEMA; the plotted value is 3*E1 - 3*E2 + E3.
                                LastEMA3[i] = LastEMA3[i] + K5 * (LastEMA2[i] - LastEMA3[i]);
                            }
                            else
                            {
                                LastEMA[i] = LastEMA[i] + K5 * (LastEMA[i - 1] - LastEMA[i]);
                                LastEMA2[i] = LastEMA2[i] + K5 * (LastEMA[i] - LastEMA2[i]);
                                LastEMA3[i] = LastEMA3[i] + K5 * (LastEMA2[i] - LastEMA3[i]);
                            }
                        }
                        SetLinePoint(theSeries[i], xCoord, ((3 * LastEMA[i]) - (3 * LastEMA2[i]) + LastEMA3[i]));
                    }
                    break;

                case MAType.HMA:
                    for (int i = 0; i < numlines; i++)
                    {
                        // Each later HMA line takes as input the final weighted average of the
                        // line before it.
                        if (i != 0) candlevalue = Buffer3[i - 1].WeightedAverage;
                        Buffer[i].Add(candlevalue);
                        Buffer2[i].Add(candlevalue);
                        // Twice the half-period weighted average minus the full-period one is
                        // pushed into the square-root window, whose weighted average is the
                        // plotted HMA.
                        Double df4 = 2 * Buffer2[i].WeightedAverage - Buffer[i].WeightedAverage;
                        Buffer3[i].Add(df4);
                        SetLinePoint(theSeries[i], xCoord, Buffer3[i].WeightedAverage);

                    }
                    break;

            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Clears the recorded first x coordinate before a full pass so DoCalcAndPlaceValue
            // records it again from the first bar, then hands the rest of the work to
            // BaseRecalculate.
            if (FullRecalc)
                initx = 0;

            BaseRecalculate(candles, interval, series, FullRecalc);
        }

    }
}
