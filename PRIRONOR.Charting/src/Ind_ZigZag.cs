/*
 * Computes a zig zag indicator from chart candles and paints it on the main chart.
 * DoCalcAndPlaceValue runs once per candle. It turns price into a list of ZigLine legs: a leg
 * either grows to a new extreme or a new leg opens the other way once the reversal exceeds a
 * threshold. The threshold is a percentage, a fixed amount or a multiple of average true range.
 * SaveState and RestoreState snapshot and reload the legs, the running State and the ATR buffer,
 * so a recalculation can resume from the last saved point; Recalculate then reports through
 * SetXClipPoint how far back the result changed. DrawCustomAfterSeries turns the legs into clipped
 * pixel segments, optional price labels, retracement lines and captions, and records the segments
 * in Lines for Detect's hit testing.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Drawing;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ZigZag : Indicator
    {
        /// <summary>
        /// Parameter IDs used both to define the inputs in the constructor and to read them back
        /// from ParamValues.
        /// </summary>
        public const int ID_Value = 1;
        public const int ID_PointPercent = 2;
        public const int ID_Retrace = 3;
        public const int ID_BasedOn = 4;
        public const int ID_ShowLines = 5;
        public const int ID_ShowLabels = 6;
        public const int ID_ATRPeriod = 7;
        public const int ID_Misc = 8;
        public const int ID_ShowMinMax = 9;
        public const int ID_FontSize = 11;

        /// <summary>
        /// Colour IDs sit in a separate high range; their ParVal entries carry a colour plus a
        /// thickness read through ExtraIntValue, and the two zig zag entries also a dash style in
        /// Values[2].
        /// </summary>
        public const int ID_ColorThickUp = 100200;
        public const int ID_ColorThickDn = 100201;
        public const int ID_ColorThickRetraceUp = 100202;
        public const int ID_ColorThickRetraceDn = 100203;

        // structure to save the state of the calculations
        // This is used for non-incremental recalculate
        struct State
        {
            /// <summary>
            /// Price of the newest extreme not yet confirmed as a leg end; the drawing code joins
            /// it to the last leg end as the pending leg.
            /// </summary>
            public double LastVal;
            /// <summary>
            /// X coordinate of the most recently processed candle, paired with LastVal for the
            /// pending leg.
            /// </summary>
            public double LastValX;
            /// <summary>
            /// X of the first candle seen; double.MinValue marks that no candle has been processed
            /// since ClearState.
            /// </summary>
            public double InitX;
            /// <summary>
            /// Price of that first candle, the start point of the first leg.
            /// </summary>
            public double InitY;
            /// <summary>
            /// Close of the previous candle, used for the true range in ATR mode.
            /// </summary>
            public double PrevClose;
        }
        /// <summary>
        /// Snapshot written by SaveState; because State is a struct, the assignment copies every
        /// field.
        /// </summary>
        State SavedState;
        State CurrentState;

        /// <summary>
        /// Rolling window of true ranges; its Average times Value gives the ATR threshold. It is
        /// created in ClearState with ATRPeriod.
        /// </summary>
        FIFOQueue ATRBuf;
        /// <summary>
        /// Copy of ATRBuf taken at SaveState and copied back at RestoreState.
        /// </summary>
        FIFOQueue SavedATRBuf;

        // parameters
        bool percent;
        /// <summary>
        /// The three mode flags come from one combo value, so at most one is true; if none is, the
        /// threshold stays at the 0.1 default in DoCalcAndPlaceValue.
        /// </summary>
        bool points;
        bool UseATR;
        int ATRPeriod;
        double Value;
        /// <summary>
        /// Candle value selector passed to GetCUSTCandleValue; 2 measures up moves on highs and
        /// down moves on lows.
        /// </summary>
        int basedon;
        bool ShowRetrace;
        bool ShowLines;
        bool ShowLabels;
        bool ShowMinMax;
        /// <summary>
        /// Font size for leg labels and captions, forced to 7 when the stored value is below 6.
        /// </summary>
        int TextFontSize;

        // All static properties below this point ------------------------------------------

        /// <summary>
        /// This is the file header information for this Indicator
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            // Builds a new header object on every access.
            get
            {
                IndFileHeader IFH = new IndFileHeader();
                IFH.ID = "ZigZag";
                IFH.Name = "Zig Zag";
                IFH.ShortName = "ZZ";
                IFH.CompiledType = typeof(Ind_ZigZag);
                IFH.Version = new Version(1, 0, 0, 0);
                IFH.Description = "Zig Zag - a way to filter price movements smaller than a certain percentage";
                IFH.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:zigzag";
                IFH.CanBeUsedInPaintbar = false;
                return IFH;
            }
        }

        /// <summary>
        /// Gets a flag indicating if this indicator is for use in historical data, intraday data or both
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.Both; } }


        /// <summary>
        /// An indicator can only be shown only on the Main chart, only on Indicator charts, or both
        /// </summary>
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }

        /// <summary>
        /// Legs in the order created, so X1 increases along the list, which FindNewFirstPoint's
        /// binary search relies on. The last leg is edited in place while price keeps moving its
        /// way.
        /// </summary>
        List<ZigLine> DrawLine = new List<ZigLine>();
        /// <summary>
        /// Deep copy of DrawLine taken by SaveState and reloaded by RestoreState.
        /// </summary>
        List<ZigLine> SaveDrawLine = new List<ZigLine>();
        /// <summary>
        /// One zig zag leg in chart units, from (X1,Y1) to (X2,Y2).
        /// </summary>
        class ZigLine
        {
            public double X1;
            public double Y1;
            public double X2;
            public double Y2;
            public long DrawCtr;
            public ZigLine(double x1, double y1, double x2, double y2)
            {
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;
                DrawCtr = 0;
            }
            /// <summary>
            /// A leg with equal ends counts as going down.
            /// </summary>
            public bool IsGoingUp { get { return Y1 < Y2; } }
        }

        /// <summary>
        /// Orders legs by start X only, for List.BinarySearch in FindNewFirstPoint.
        /// </summary>
        class LineComparer : IComparer<ZigLine>
        {
            public int Compare(ZigLine left, ZigLine right)
            {
                return left.X1.CompareTo(right.X1);
            }
        }

        /// <summary>
        /// Declares the user inputs; the Based On combo values skip 3 so they line up with the
        /// cases in GetCUSTCandleValue.
        /// </summary>
        public Ind_ZigZag()
        {
            // Params
            IndComboItem[] _ZigModeCB = new IndComboItem[3];
            _ZigModeCB[0] = new IndComboItem(0, "Percent");
            _ZigModeCB[1] = new IndComboItem(1, "Points");
            _ZigModeCB[2] = new IndComboItem(2, "ATR");
            IndComboItem[] _ZigValidCB = new IndComboItem[7];
            _ZigValidCB[0] = new IndComboItem(0, "Close");
            _ZigValidCB[1] = new IndComboItem(1, "Open");
            _ZigValidCB[2] = new IndComboItem(2, "High/Low");
            _ZigValidCB[3] = new IndComboItem(4, "(H+L)/2");
            _ZigValidCB[4] = new IndComboItem(5, "(O+C)/2");
            _ZigValidCB[5] = new IndComboItem(6, "(H+L+C)/3");
            _ZigValidCB[6] = new IndComboItem(7, "(H+L+C+O)/4");

            var inpc = new IndParamCollection();
            inpc.Add(IndParamDef.NewFloatSpinParam(ID_Value, "Sensitivity", 0, int.MaxValue, 1, 0.2, "#0.####"));
            inpc.Add(IndParamDef.NewComboBoxParam(ID_PointPercent, "", 0, _ZigModeCB, default(bool?)));
            inpc.Add(IndParamDef.NewLabel(ID_Misc, "of ATR - Period", ContentAlignment.TopRight));
            inpc.Add(IndParamDef.NewIntegerSpinParam(ID_ATRPeriod, "", 1, int.MaxValue, 10, 1));
            inpc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 2, _ZigValidCB));
            inpc.Add(IndParamDef.NewCheckBoxParam(ID_Retrace, "Show Retrace", 0));
            inpc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLines, "Show ZigZags", 0));
            inpc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLabels, "Show Values", 0));
            inpc.Add(IndParamDef.NewCheckBoxParam(ID_ShowMinMax, "Show Min-Max %", 0));
            inpc.Add(IndParamDef.NewIntegerSpinParam(ID_FontSize, "Font Size", 6, 30, 7, 1, "00", false));
            inpc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickUp, "Zig Up", new MTColor(Color.Green), 0, DashStyle.Solid, false));
            inpc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickDn, "Zig Down", new MTColor(Color.Red), 0, DashStyle.Solid, false));
            inpc.Add(IndParamDef.NewColorThicknessParam(ID_ColorThickRetraceUp, "Retrace High", new MTColor(Color.Green), 0, false));
            inpc.Add(IndParamDef.NewColorThicknessParam(ID_ColorThickRetraceDn, "Retrace Low", new MTColor(Color.Red), 0, false));
            inpc[100003].HideParam = true;
            inpc[100002].HideParam = true;
            ParamDefinitions = inpc;
        }

        /// <summary>
        /// Example: with the header name Zig Zag and parameters 5%+R this reads Zig Zag(5%+R).
        /// </summary>
        public override string LongNameWithParams
        {
            get { return (string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name)); }
        }

        public override string ShortNameWithParams
        {
            get { return (string.Format("ZZ({0})", ParamsString())); }
        }

        /// <summary>
        /// Return a string representation of the parameters
        /// </summary>
        /// <returns></returns>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            // Falls back to the current culture, which decides the decimal separator of the value.
            culture = culture ?? System.Globalization.CultureInfo.CurrentCulture;
            string prefix = "";
            // Example: Value 5 in percent mode with retrace on gives 5%+R; Value 2 in ATR mode
            // with period 10 gives 2ATR(10); points mode adds no suffix.
            switch (ParamValues[ID_PointPercent].IntValue)  // 0 percent, 1 points, 2 atr
            {
                case 0:
                    prefix = "%";
                    break;
                case 1:
                    prefix = "";
                    break;
                case 2:
                    prefix = string.Format("ATR({0})", ParamValues[ID_ATRPeriod].IntValue);
                    break;
            }

            return string.Format("{0}{1}{2}",
                ParamValues[ID_Value].FloatValue.ToString("##0.####", culture),
                prefix,
                ParamValues[ID_Retrace].IntValue == 0 ? "" : "+R");
        }

        /// <summary>
        /// This is called once at the second to initialize the variables based on the parameters
        /// </summary>
        protected override void SetValues()
        {
            // Copies the parameters into fields once, so the per-candle calculation reads only
            // these fields.
            Value = ParamValues[ID_Value].FloatValue;
            points = ParamValues[ID_PointPercent].IntValue == 1;
            percent = ParamValues[ID_PointPercent].IntValue == 0;
            UseATR = ParamValues[ID_PointPercent].IntValue == 2;
            ATRPeriod = ParamValues[ID_ATRPeriod].IntValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
            ShowRetrace = ParamValues[ID_Retrace].IntValue != 0;
            ShowLines = ParamValues[ID_ShowLines].IntValue != 0;
            ShowLabels = ParamValues[ID_ShowLabels].IntValue != 0;
            ShowMinMax = ParamValues[ID_ShowMinMax].IntValue != 0;
            // Try to be defensive against users that add the indicator in a previous version of PRIRONOR that did not have a font param
            TextFontSize = ParamValues[ID_FontSize].IntValue;
            if (TextFontSize < 6) TextFontSize = 7;
        }

        /// <summary>
        /// Call this routine ONLY on the FIRST Recalculate on the full dataset, before calling recalculate()
        /// </summary>
        public override void ClearState()
        {
            // InitX gets the sentinel so the next candle becomes the start point. The buffers are
            // rebuilt from ATRPeriod, so SetValues must run first for a changed period to apply.
            CurrentState.InitX = double.MinValue;
            DrawLine.Clear();
            SaveDrawLine.Clear();
            ATRBuf = new FIFOQueue(ATRPeriod);
            SavedATRBuf = new FIFOQueue(ATRPeriod);
        }

        /// <summary>
        /// When recalculate() is passed the last element before calling it, it will call RestoreState before doing its calculations.
        /// This routine should restore any variables to the state it was the last time Recalculate was called
        /// </summary>
        protected override void RestoreState()
        {
            // Each leg is copied into a new ZigLine because DoCalcAndPlaceValue edits the last leg
            // in place; shared objects would let later candles alter the snapshot. The copies
            // start with DrawCtr 0.
            CurrentState = SavedState;
            DrawLine = SaveDrawLine.ConvertAll(l => new ZigLine(l.X1, l.Y1, l.X2, l.Y2));
            // Recopy the ATR values
            SavedATRBuf.CopyTo(ATRBuf);
        }

        /// <summary>
        /// When recalculate() is passed the last element return before calling it, it will call SaveState after it has done its calculations.
        /// This routine should save any variables to the state that is needed when RestoreState is called
        /// </summary>
        protected override void SaveState()
        {
            // Same deep copy in the other direction, so legs grown after this point leave the
            // snapshot untouched.
            SavedState = CurrentState;
            SaveDrawLine = DrawLine.ConvertAll(l => new ZigLine(l.X1, l.Y1, l.X2, l.Y2));
            // copy the ATR values
            ATRBuf.CopyTo(SavedATRBuf);
        }

        // Based on the indicator parameters, get the value from the candle to use
        public double GetCUSTCandleValue(ChartCandle C, int BasedOn)
        {
            // High/Low mode (2) returns High here; DoCalcAndPlaceValue reads Low separately. Any
            // value outside the listed cases, including 3, gives 0.
            switch (BasedOn)
            {
                case 0: return C.Close;
                case 1: return C.Open;
                case 2: return C.High;
                case 4: return (C.High + C.Low) / 2;
                case 5: return (C.Open + C.Close) / 2;
                case 6: return (C.High + C.Low + C.Close) / 3;
                case 7: return (C.Open + C.High + C.Low + C.Close) / 4;
            }
            return 0;
        }

        /// <summary>
        /// This is where you put the calculations and place the data in the data buffers.
        /// This is called once for each candle bar that needs to be calculated (and once with LastOfAll == 1)
        /// </summary>
        /// <param name="xCoord">The xCoord needed to the data can be placed in the correct place</param>
        /// <param name="candle">The candle bar data to use for the calculations. Do not access candles at an offset from this param. It might not be the previous candle or next candle if filtering is used</param>
        /// <param name="interval">The candle bar time. Don't use this - it is a remnant from the old TA system.</param>
        /// <param name="onCandle">Indicates if the xCoord is onCandle (the draw function may convert non-candle days to 'onCandle' so the candle data can be seen on non-candle days)</param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (!onCandle) return;  // zig zags are only needed on candles

            double X = xCoord;
            double Val = GetCUSTCandleValue(candle, basedon);
            // LowVal is the candle low only in High/Low mode, so down moves are measured on lows
            // and up moves on highs; in other modes both use the same value.
            double LowVal = basedon == 2 ? candle.Low : Val;
            // Threshold a reversal must exceed to open a new leg; 0.1 remains only when no mode
            // flag is set.
            double Amt = 0.1;
            double TrueRange = 0;

            // Example: Value 5 in percent mode at price 200 gives Amt 10. Points mode uses Value
            // directly, and ATR mode multiplies the buffer's Average by Value.
            if (percent) Amt = Val * Value / 100.0;
            else if (points) Amt = Value;
            else if (UseATR)
            {
                // The first candle in an empty buffer has no previous close, so its range is just
                // high minus low.
                if (ATRBuf.Count != 0)
                {
                    TrueRange = GetTrueRange(candle.High, candle.Low, CurrentState.PrevClose);
                }
                else
                {
                    TrueRange = candle.High - candle.Low;
                }
                // Each candle adds its true range before the average is read, so the average
                // includes the current candle.
                ATRBuf.Add(TrueRange);
                CurrentState.PrevClose = candle.Close;
                Amt = ATRBuf.Average * Value;
            }

            // The first candle after ClearState becomes the anchor from which the first leg is
            // measured.
            if (CurrentState.InitX == double.MinValue)
            {
                CurrentState.InitX = xCoord;
                CurrentState.InitY = Val;
            }

            // With no legs, a dummy zero line stands in; every branch below that uses it also
            // checks DrawLine.Count > 0. ZigLine is a class, so changing line changes the stored
            // leg.
            ZigLine line = DrawLine.Count == 0 ? new ZigLine(0, 0, 0, 0) : DrawLine[DrawLine.Count - 1];

            CurrentState.LastValX = X;

            // Continuation is checked first: an up leg follows any higher value and a down leg any
            // lower low, with no threshold, so the leg end tracks the most extreme value seen.
            if (DrawLine.Count > 0 && line.IsGoingUp && Val > line.Y2)
            {
                line.X2 = X;
                line.Y2 = Val;
                DrawLine[DrawLine.Count - 1] = line;
                CurrentState.LastVal = Val;
            }
            else if (DrawLine.Count > 0 && !line.IsGoingUp && LowVal < line.Y2)
            {
                line.X2 = X;
                line.Y2 = LowVal;
                DrawLine[DrawLine.Count - 1] = line;
                CurrentState.LastVal = LowVal;
            }
            else if (DrawLine.Count == 0 && CurrentState.InitY > LowVal && CurrentState.InitY - LowVal > Amt)
            {
                DrawLine.Add(new ZigLine(CurrentState.InitX, CurrentState.InitY, X, LowVal));
            }
            else if (DrawLine.Count > 0 && line.IsGoingUp && line.Y2 - LowVal > Amt)
            {
                DrawLine.Add(new ZigLine(line.X2, line.Y2, X, LowVal));
            }
            else if (DrawLine.Count == 0 && CurrentState.InitY < Val && Val - CurrentState.InitY > Amt)
            {
                DrawLine.Add(new ZigLine(CurrentState.InitX, CurrentState.InitY, X, Val));
            }
            else if (DrawLine.Count > 0 && !line.IsGoingUp && Val - line.Y2 > Amt)
            {
                DrawLine.Add(new ZigLine(line.X2, line.Y2, X, Val));
            }
            // LastVal ends as the pending extreme drawn as the last, unconfirmed leg. In High/Low
            // mode it takes the high when the LastVal held at this point is above the last leg end
            // (or the anchor), and the low otherwise.
            if (basedon != 2)
                CurrentState.LastVal = Val;
            else
            {
                double prev = DrawLine.Count > 0 ? DrawLine[DrawLine.Count - 1].Y2 : CurrentState.InitY;
                double next = CurrentState.LastVal;
                if (prev < next)
                    CurrentState.LastVal = Val;
                else
                    CurrentState.LastVal = LowVal;
            }
        }

        /// <summary>
        /// Clips a pixel segment horizontally to R and reports whether anything is left to draw,
        /// assuming X1 is the left end. A vertical segment is returned untouched. A segment whose
        /// bounding box misses R is zeroed and rejected. One within R's left and right edges, with
        /// Y2 not below the bottom, is kept as is. Otherwise the ends outside the left or right
        /// edge are moved onto it along the line.
        /// </summary>
        private bool ClipPixels(ref int X1, ref int Y1, ref int X2, ref int Y2, Rectangle R)
        {
            if (X1 == X2)
                return true;

            if (Rectangle.Intersect(new Rectangle(Math.Min(X1, X2), Math.Min(Y1, Y2), Math.Abs(X2 - X1), Math.Abs(Y2 - Y1)), R) == Rectangle.Empty)
            {
                X1 = 0;
                X2 = 0;
                return false;
            }

            if (X1 >= R.Left && X2 <= R.Right && Y2 <= R.Bottom)
            {
                return true;
            }

            // Line through both ends as y = slope * x + b. Example: (-50,100) to (50,200) with
            // R.Left 0 gives slope 1 and b 150, so the start becomes (0,150).
            double slope = (Y2 - Y1 + 0.0) / (X2 - X1);
            double b = Y1 - X1 * slope;

            if (X1 < R.Left)
            {
                X1 = R.Left;
                Y1 = Convert.ToInt32(slope * R.Left + b);
            }
            if (X2 > R.Right)
            {
                X2 = R.Right;
                Y2 = Convert.ToInt32(slope * R.Right + b);
            }
            return true;
        }

        /// <summary>
        /// Pixel segment actually drawn, kept for Detect and the caption pass. Retracement holds a
        /// percentage change when ShowPer is true, or a retrace ratio (negative for down lines)
        /// when false. double.MinValue means no caption.
        /// </summary>
        struct Line
        {
            public int x1;
            public int y1;
            public int x2;
            public int y2;
            public double Retracement;
            public bool ShowPer;


            public Line(int _x1, int _y1, int _x2, int _y2, double _ret, bool _ShowPer = false)
            {
                x1 = _x1;
                y1 = _y1;
                x2 = _x2;
                y2 = _y2;
                Retracement = _ret;
                ShowPer = _ShowPer;
            }

        }

        // the list of the actual lines we draw so we can check the hit test
        List<Line> Lines = new List<Line>();

        /// <summary>
        /// Hit test against the segments recorded by the last DrawCustomAfterSeries, so it reflects
        /// what was painted rather than the current legs. A point is a hit when it lies within the
        /// segment's x span and within 9 pixels of the line, and the cheap box test runs before the
        /// distance calculation. Any exception counts as a miss.
        /// </summary>
        public override bool Detect(Layer layer, List<Series> series, int x, int y)
        {
            if (layer != Layer.Line) return false;
            try
            {
                foreach (var l in Lines)
                {
                    if (x < l.x1 || x > l.x2) continue;
                    if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9) continue;
                    double D = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2, true);
                    if (D <= 9) return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the leg to start drawing from: the insertion point of xMin by start X, stepped
        /// back one so a leg starting left of the view but reaching into it is drawn, then clamped
        /// to the list. Example: starts 10, 20, 30 with xMin 25 give insertion point 2 and result
        /// 1; xMin 30 matches index 2 and also gives 1. An empty list would clamp to -1, so callers
        /// check the count first.
        /// </summary>
        int FindNewFirstPoint(double xMin)
        {
            ZigLine search = new ZigLine(xMin, 0, xMin, 0);
            search.X1 = xMin;
            var i = DrawLine.BinarySearch(search, new LineComparer());
            if (i < 0) i = ~i;
            i = Math.Min(Math.Max(i - 1, 0), DrawLine.Count - 1);
            return i;
        }

        /// <summary>
        /// Called from MTUserControl:paintArea_PaintArea to draw any additional content the indicator wants to paint after the series
        /// </summary>
        /// <param name="g"></param>
        /// <param name="series"></param>
        /// <param name="CRect"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            // Lines is rebuilt on every paint so Detect only sees current segments; the early
            // returns leave it empty. Every path of this method returns false.
            Lines.Clear();
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;
            if (DrawLine.Count == 0) return false;

            try
            {
                // Visible X range in chart units, used to skip legs before and after the view.
                double xMin = XAxis.Minimum;
                double xMax = XAxis.Maximum;

                int index = 0;
                index = FindNewFirstPoint(xMin);

                int SaveFontSize = g.Font.Size;
                ParVal p = ParamValues[ID_ColorThickUp];
                ParVal p2 = ParamValues[ID_ColorThickDn];
                // Pens take the highlight colour when UseColorHighlight is set, else the
                // configured colour for the parent's colour set; width goes through highlightwidth
                // from the stored thickness.
                using (Pen UpPen = new Pen(UseColorHighlight ? SettingsSelectedColor : p.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p.ExtraIntValue)))
                using (Pen DnPen = new Pen(UseColorHighlight ? SettingsSelectedColor : p2.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p2.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(UpPen, (DashStyle)p.Values[2].Int);
                    MTUtil.SetLineStyle(DnPen, (DashStyle)p2.Values[2].Int);

                    // Legs are split into two paths by direction, and each path is drawn once with
                    // its pen.
                    if (ShowLines)
                    {
                        using (GraphicsPath yellowPath = new GraphicsPath())
                        using (GraphicsPath redPath = new GraphicsPath())
                        {
                            // draw the zigzag lines
                            for (int i = index; i < DrawLine.Count; i++)
                            {
                                ZigLine zline = DrawLine[i];
                                // Legs are ordered by X1, so the first one starting right of the
                                // view ends the loop.
                                if (zline.X1 > xMax)
                                {
                                    break;
                                }
                                int x1 = XAxis.CalcXPosValue(zline.X1);
                                int x2 = XAxis.CalcXPosValue(zline.X2);

                                int nx1 = x1;
                                int nx2 = x2;
                                int y1 = YAxis.CalcYPosValue(ShouldInvert ? -zline.Y1 : zline.Y1);
                                int y2 = YAxis.CalcYPosValue(ShouldInvert ? -zline.Y2 : zline.Y2);
                                // Percentage move of the leg from its start; for example 100 to
                                // 110 gives 10. It is negated on an inverted axis and set to
                                // double.MinValue when min-max captions are off, so the caption
                                // pass skips it.
                                double per = ((zline.Y2 - zline.Y1) * 100 / zline.Y1);
                                if (ShouldInvert) per = -per;
                                if (!ShowMinMax) per = double.MinValue;

                                // Only segments that survive clipping go into a path and into
                                // Lines, using the coordinates ClipPixels leaves.
                                if (ClipPixels(ref x1, ref y1, ref x2, ref y2, CRect))
                                {
                                    if (zline.IsGoingUp)
                                    {
                                        yellowPath.StartFigure();
                                        yellowPath.AddLine(x2, y2, x1, y1);
                                        Lines.Add(new Line(x1, y1, x2, y2, per, true));
                                    }
                                    else
                                    {
                                        redPath.StartFigure();
                                        redPath.AddLine(x2, y2, x1, y1);
                                        Lines.Add(new Line(x1, y1, x2, y2, per, true));
                                    }
                                }

                                if (zline.X2 > xMax)
                                {
                                    // one more over so the draw line grows to the right
                                    break;
                                }
                            }

                            // draw lastline
                            int y3 = 0;
                            // The pending leg runs from the last leg end, or from the anchor when
                            // there are no legs, to LastValX and LastVal. It is not stored in
                            // DrawLine, so it is built here from State.
                            int x3 = XAxis.CalcXPosValue(DrawLine.Count > 0 ? DrawLine[DrawLine.Count - 1].X2 : CurrentState.InitX);
                            if (ShouldInvert)
                                y3 = YAxis.CalcYPosValue(DrawLine.Count > 0 ? -DrawLine[DrawLine.Count - 1].Y2 : -CurrentState.InitY);
                            else
                                y3 = YAxis.CalcYPosValue(DrawLine.Count > 0 ? DrawLine[DrawLine.Count - 1].Y2 : CurrentState.InitY);

                            int x4 = XAxis.CalcXPosValue(CurrentState.LastValX);
                            int y4 = YAxis.CalcYPosValue(ShouldInvert ? -CurrentState.LastVal : CurrentState.LastVal);
                            // Its caption percentage uses the same formula as the legs, measured
                            // from that start price.
                            double prevY = DrawLine.Count > 0 ? DrawLine[DrawLine.Count - 1].Y2 : CurrentState.InitY;
                            double per2 = (CurrentState.LastVal - prevY) * 100 / prevY;
                            if (ShouldInvert) per2 = -per2;
                            if (!ShowMinMax) per2 = double.MinValue;
                            // Direction is judged in pixels: screen y grows downward, so y3 > y4
                            // means the pending leg rises and gets the up pen.
                            if (x3 != x4 && ClipPixels(ref x3, ref y3, ref x4, ref y4, CRect))
                            {
                                if (y3 > y4)
                                {
                                    yellowPath.StartFigure();
                                    yellowPath.AddLine(x4, y4, x3, y3);
                                    Lines.Add(new Line(x3, y3, x4, y4, per2, true));
                                }
                                else
                                {
                                    redPath.StartFigure();
                                    redPath.AddLine(x4, y4, x3, y3);
                                    Lines.Add(new Line(x3, y3, x4, y4, per2, true));
                                }
                            }
                            g.DrawPath(UpPen, yellowPath);
                            g.DrawPath(DnPen, redPath);
                            yellowPath.Reset();
                            redPath.Reset();
                        }
                    }



                    // Labels the end price of each confirmed leg, which is a swing high or low;
                    // the pending leg gets no label.
                    if (ShowLabels)
                    {
                        g.Font.Size = TextFontSize;
                        g.Font.Color = Parent.ChartTextColor;
                        // draw text and rectangles
                        for (int j = index; j < DrawLine.Count; j++)
                        {
                            ZigLine zline = DrawLine[j];
                            // Unlike the line loop, a leg ending right of the view is not
                            // labelled, and it ends the loop.
                            if (zline.X2 > xMax)
                            {
                                break;
                            }
                            int x5 = XAxis.CalcXPosValue(zline.X2);
                            int y5 = YAxis.CalcYPosValue(ShouldInvert ? -zline.Y2 : zline.Y2);

                            g.Pen.Color = zline.IsGoingUp ? UpPen.Color : DnPen.Color;
                            string txt = MTUtil.GetPriceValueString(zline.Y2, ShowSatoshi, true, MTUtil.NumericFormat(zline.Y2));
                            int w = Convert.ToInt32(g.TextWidth(txt));
                            int h = Convert.ToInt32(g.TextHeight("A"));
                            // The box is centred on the leg end, placed above it for up legs and
                            // below it for down legs, then shifted to stay inside CRect
                            // horizontally.
                            int left = x5 - w / 2;
                            int top = zline.IsGoingUp ? y5 - h : y5;
                            if (left + w > CRect.Right) left = CRect.Right - w;
                            if (left < CRect.Left) left = CRect.Left;

                            // The brush is turned off so the rectangle is drawn as an outline; it
                            // is turned back on after the loop.
                            g.Brush.Visible = false;
                            g.Rectangle(left, top, left + w, top + h);
                            g.TextOut(left, top, txt);
                        }
                        g.Brush.Visible = true;
                        g.Font.Size = SaveFontSize;
                    }
                }

                // The retracement lines
                if (ShowRetrace)
                {

                    // uBar and dBar hold the index of the latest remembered up and down leg, -1
                    // until one is found.
                    int uBar = -1;
                    int dBar = -1;

                    // Starts two legs before the first drawn leg, but not below 1, so uBar and
                    // dBar already point at earlier legs when the visible ones are reached.
                    index -= 2;
                    if (index < 1) index = 1;
                    // Lets processing continue past the view: the loop ends after the third leg
                    // found starting right of xMax.
                    int uLimit = 2;

                    using (GraphicsPath Up = new GraphicsPath())
                    using (GraphicsPath Down = new GraphicsPath())
                    {

                        // draw the retrace lines
                        for (int j = index; j <= DrawLine.Count; j++)
                        {
                            // j equal to Count stands for the pending leg, built from the last leg
                            // end and LastVal, so the newest retrace line reaches the unconfirmed
                            // extreme.
                            ZigLine curr = j < DrawLine.Count ? DrawLine[j] : new ZigLine(DrawLine[DrawLine.Count - 1].X2, DrawLine[DrawLine.Count - 1].Y2, CurrentState.LastValX, CurrentState.LastVal);
                            int x = int.MinValue;
                            // Each leg is linked to the previous leg of the same direction by a
                            // line joining their start points, so up legs link successive swing
                            // lows and down legs successive swing highs.
                            if (curr.IsGoingUp)
                            {
                                if (uBar != -1)
                                {
                                    ZigLine prev = DrawLine[uBar];
                                    x = XAxis.CalcXPosValue(prev.X1);
                                    int x2 = XAxis.CalcXPosValue(curr.X1);

                                    int xx = x;
                                    int xx2 = x2;
                                    int yy = YAxis.CalcYPosValue(ShouldInvert ? -prev.Y1 : prev.Y1);
                                    int yy2 = YAxis.CalcYPosValue(ShouldInvert ? -curr.Y1 : curr.Y1);

                                    if (ClipPixels(ref x, ref yy, ref x2, ref yy2, CRect))
                                    {
                                        Up.StartFigure();
                                        Up.AddLine(x2, yy2, x, yy);
                                        // Ratio of the move that followed the earlier leg to that
                                        // leg's own move. Example: an up leg from 100 to 120
                                        // followed by a down leg from 120 to 110 gives 10 / 20 =
                                        // 0.5.
                                        var next = DrawLine[uBar + 1];
                                        double last = Math.Abs(next.Y2 - next.Y1);
                                        double now = Math.Abs(prev.Y2 - prev.Y1);
                                        Lines.Add(new Line(x, yy, x2, yy2, last / now, false));
                                    }
                                    else x = int.MinValue;
                                }
                                // Only legs before the last confirmed one are remembered, so
                                // DrawLine[uBar + 1] always exists.
                                if (j < DrawLine.Count - 1) uBar = j;
                            }
                            else
                            {
                                if (dBar != -1)
                                {
                                    ZigLine prev = DrawLine[dBar];
                                    x = XAxis.CalcXPosValue(prev.X1);
                                    int x2 = XAxis.CalcXPosValue(curr.X1);

                                    int xx = x;
                                    int xx2 = x2;
                                    int yy = YAxis.CalcYPosValue(ShouldInvert ? -prev.Y1 : prev.Y1);
                                    int yy2 = YAxis.CalcYPosValue(ShouldInvert ? -curr.Y1 : curr.Y1);
                                    if (ClipPixels(ref x, ref yy, ref x2, ref yy2, CRect))
                                    {
                                        Down.StartFigure();
                                        Down.AddLine(x2, yy2, x, yy);
                                        var next = DrawLine[dBar + 1];
                                        double last = Math.Abs(next.Y2 - next.Y1);
                                        double now = Math.Abs(prev.Y2 - prev.Y1);
                                        // Down ratios are stored negative so the caption pass
                                        // picks the down colour; the text shows the absolute
                                        // value.
                                        Lines.Add(new Line(x, yy, x2, yy2, -last / now, false));
                                    }
                                    else x = int.MinValue;
                                }
                                if (j < DrawLine.Count - 1) dBar = j;
                            }
                            if (curr.X1 > xMax)
                            {
                                // one more over so the lines grow to the right
                                if (uLimit-- == 0)
                                    break;
                            }
                        }
                        ParVal p1 = ParamValues[ID_ColorThickRetraceUp];
                        // Retrace pens come from Paintbox, and the dash pattern set below draws 5
                        // units on, 5 off.
                        Pen RetUp = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : p1.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p1.ExtraIntValue), DashStyle.Custom);
                        p1 = ParamValues[ID_ColorThickRetraceDn];
                        Pen RetDn = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : p1.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p1.ExtraIntValue), DashStyle.Custom);
                        RetUp.DashPattern = new float[] { 5, 5 };
                        RetDn.DashPattern = new float[] { 5, 5 };

                        // draw the lines
                        g.DrawPath(RetUp, Up);
                        g.DrawPath(RetDn, Down);
                        Up.Reset();
                        Down.Reset();
                    }
                }

                // the value between the lines - always drawn so the user cannot turn off the retracement lines and create confusion
                ParVal p3 = ParamValues[ID_ColorThickRetraceUp];
                Pen RetUp2 = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : p3.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p3.ExtraIntValue), DashStyle.Solid);
                ParVal p4 = ParamValues[ID_ColorThickRetraceDn];
                Pen RetDn2 = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : p4.ColorValue.GetColor(Parent.ColorSetID), (float)highlightwidth(p4.ExtraIntValue), DashStyle.Solid);


                g.Font.Size = TextFontSize;
                g.Font.Color = Parent.ChartTextColor;
                // Captions go on every recorded segment not marked double.MinValue: leg segments
                // show percentages (10 becomes 10.0%) and retrace lines show ratios (0.5 becomes
                // 0.5).
                foreach (var line in Lines)
                {
                    if (line.Retracement == double.MinValue) continue;
                    string txt;
                    if (line.ShowPer) // descriptive text
                        txt = Math.Abs(line.Retracement / 100).ToString("#0.0%");
                    else
                        txt = Math.Abs(line.Retracement).ToString("#0.0##");
                    int w = Convert.ToInt32(g.TextWidth(txt));
                    int h = Convert.ToInt32(g.TextHeight("A"));
                    // A caption is drawn only when the segment spans at least 1.2 times the text
                    // width across or 1.2 times the text height vertically. It is centred on the
                    // segment's midpoint.
                    if (w * 1.2 <= line.x2 - line.x1 || h * 1.2 <= Math.Abs(line.y2 - line.y1))
                    {
                        int x = (line.x1 + line.x2 - w) / 2;
                        int y = (line.y1 + line.y2 - h) / 2;
                        // The brush takes the chart background colour, and the outline takes the
                        // down colour for negative values and the up colour otherwise.
                        g.Brush.Color = Parent.ChartBackgroundColor;
                        g.Pen.Color = (line.Retracement < 0) ? RetDn2.Color : RetUp2.Color;
                        g.Rectangle(x, y, x + w, y + h);
                        g.TextOut(x, y, txt);
                    }
                }
                g.Font.Size = SaveFontSize;
            }
            catch (Exception e)
            {
                // Drawing errors are logged instead of thrown, and the method still returns false.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log,
                    null, null,
                    e,
                    string.Format("zigzag draw"));
                MTError.AddError(err);
            }

            return false;
        }

        /// <summary>
        /// Wraps the base recalculation and compares the leg count and pending point before and
        /// after it, to report through SetXClipPoint how far back the result changed.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // The value 0 stays when none of the checks below fires.
            SetXClipPoint = 0;

            // Snapshot of the result before this run, compared after the base call.
            int count = DrawLine.Count;
            double lastval = CurrentState.LastVal;
            double lastvalx = CurrentState.LastValX;
            // After this call DrawLine and CurrentState hold the new result, ready for the
            // comparisons below.
            BaseRecalculate(candles, interval, series, FullRecalc);

            // its list of zigzags lines has changed - reset the clip point
            if (count != DrawLine.Count)
                SetXClipPoint = 1;
            else if (DrawLine.Count > 0 && DrawLine[DrawLine.Count - 1].X2 == CurrentState.LastValX && ShowRetrace)
            {
                // if the zigzag hasnt changed but the last candle has, retrace lines need to be recalculated so return from second to last line
                SetXClipPoint = DrawLine[Math.Max(0, DrawLine.Count - 2)].X1;
            }
            else if (DrawLine.Count > 0 && (lastval != CurrentState.LastVal || lastvalx != CurrentState.LastValX))
            {
                // some of the line changed, just reset this line
                SetXClipPoint = DrawLine[DrawLine.Count - 1].X1;
            }
        }

        /// <summary>
        /// Draws nothing into the legend rectangle.
        /// </summary>
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
        }
        /// <summary>
        /// Leaves min and max as passed in.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Zig Zag needs the min max of the candles, not of its own lines
        }

    }
}
