/*
 * Hosts a separately defined paintbar (ThePaintbar) as a chart indicator and feeds it settings,
 * chart context and candles. The constructor sets up fixed settings plus reserved slots for
 * colours, alerts and numeric parameters. SetValues copies those slots by index into the paintbar
 * before each full recalculation. Recalculate lets the paintbar compute its values, then writes
 * them into either a line series or a high/low cloud series and only refreshes the tail on
 * incremental updates. The two draw hooks pass each call on to the paintbar, choosing the
 * background or foreground pass with the background flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Runtime.ExceptionServices;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    [global::System.Serializable]
    public class Ind_Paintbar : Indicator
    {
        public const string StaticID = "Paintbar";
        public const int ID_Paintbar = 1;
        public const int ID_Placement = 2;
        public const int ID_Size = 3;
        public const int ID_Background = 4;
        public const int ID_Transpare = 5;
        public const int ID_Shape = 6;
        public const int ID_PlotOver = 7;
        public const int ID_AdjustWidth = 8;

        public const int ID_PlaceHolder  = 16;
        public const int ID_PlaceHolder1 = 17;
        public const int ID_AlignOn = 18;

        // First IDs of the paintbar's colour, alert and numeric parameter slots.
        public const int PB_FIRST_COLOR_PARAM = IndParamDef.ID_Paintbar_Colors_Start;
        public const int PB_FIRST_ALERT_PARAM = IndParamDef.ID_Alert_Start;
        public const int PB_FIRST_PARAM = IndParamDef.ID_PaintbarParameterStartNumeric;

        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                // A new header is built on every read, so callers never share or change one
                // instance. CanBeUsedInPaintbar is false, which marks this host as not selectable
                // inside another paintbar.
                IndFileHeader header = new IndFileHeader();

                header.ID                   = StaticID;
                header.Name                 = StaticID;
                header.ShortName            = StaticID;
                header.CompiledType         = typeof (Ind_Paintbar);
                header.Version              = new System.Version(1, 0, 0, 0);
                header.Description          = "Paintbar - a calculation based on other indicators";
                header.ValueNames           = new List<string> { "-" };
                header.CanBeUsedInPaintbar  = false;

                return header;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        public override Type GetParamEditorType()
        {
            return typeof (Editor_Paintbar);
        }

        /// <summary>
        /// Paintbar base class for the displayed paintbar
        /// </summary>
        public  PaintbarBase ThePaintbar;

        public bool background = false;

        public bool AlignOnTime = false;

        private bool Hidden = false;

        private bool IsLine = true;

        private FastLine  lineseries = null;
        private HighLow   cloud      = null;

        private HighLow   bandseries = null;

        private int seriesIndexOffset = 0;

        public Ind_Paintbar()
        {
            List<IndComboItem> comboItems = new List<IndComboItem>();
            // One placement option is listed per PBPlacement enum value, and the value stored is
            // the enum's integer. SetValues casts that integer straight back to PBPlacement.
            PaintbarBase.PBPlacement[] pblist = (PaintbarBase.PBPlacement[]) Enum.GetValues(typeof(PaintbarBase.PBPlacement));
            foreach(PaintbarBase.PBPlacement p in pblist)
                comboItems.Add(new IndComboItem((int) p, p.GetEnumString()));

            List<IndComboItem> comboItems2 = new List<IndComboItem>();
            // Item value 0 means "Background". SetValues treats ID_Background == 0 as drawing in
            // the before-series pass.
            comboItems2.Add(new IndComboItem(0, "Background"));
            comboItems2.Add(new IndComboItem(1, "Foreground"));

            List<IndComboItem> comboItems3 = new List<IndComboItem>();
            // Item value 1 means "Time Period". SetValues sets AlignOnTime only when ID_AlignOn
            // equals 1.
            comboItems3.Add(new IndComboItem(0, "Candle"));
            comboItems3.Add(new IndComboItem(1, "Time Period"));

            // The fixed settings below are flagged as not relevant to paintbars. Only the alert
            // slots further down get RelevantToPaintbars = true.
            var relevantToPB = false;
            var param = new IndParamCollection();
            param.Add(IndParamDef.NewPaintBarSelectorParam(ID_Paintbar, StaticID));
            param[ID_Paintbar                                         ].RelevantToPaintbars = relevantToPB;
            param.Add(IndParamDef.NewMiscParam(ID_PlaceHolder,30));
            param[ID_PlaceHolder].RelevantToPaintbars = relevantToPB;
            param.Add(IndParamDef.NewComboBoxParam (ID_Placement,   "Placement",                  1, comboItems.ToArray()              , relevantToPB));
            param.Add(IndParamDef.NewIntegerSpinParam(ID_Size,      "Size",         1, 1000,       6, 1,     "1234"                      , relevantToPB));
            param.Add(IndParamDef.NewIntegerSpinParam(ID_Transpare, "Translucent",  0, 95,         0, 1,     "22"                        , relevantToPB));
            param.Add(IndParamDef.NewShapeComboBoxParam(ID_Shape,   "Default Shape",               5, relevantToPB));
            param.Add(IndParamDef.NewCheckBoxParam   (ID_PlotOver,  "Plot over prev. paintbar band",    0                            , relevantToPB));
            param.Add(IndParamDef.NewCheckBoxParam   (ID_AdjustWidth,  "Adjust Width",   0                                               , relevantToPB));
            param.Add(IndParamDef.NewComboBoxParam   (ID_Background, "Draw in",       1, comboItems2.ToArray(), relevantToPB));
            param.Add(IndParamDef.NewComboBoxParam(ID_AlignOn,   "Align On", 0, comboItems3.ToArray(), relevantToPB));
            param.Add(IndParamDef.NewMiscParam(ID_PlaceHolder1,30));
            param[ID_PlaceHolder1].RelevantToPaintbars = relevantToPB;
            // Colour slots start as Color.Empty and disabled. Only 32 colour, 64 alert and 32
            // numeric slots are defined here, so a paintbar's exposed colours, alerts and
            // parameters are copied only as far as these slots reach.
            var defColor = (MTColor)System.Drawing.Color.Empty;
            for (int i = 0; i < 32; i++)
            {
                param.Add(IndParamDef.NewColorParam(PB_FIRST_COLOR_PARAM + i, "ABCDEFGHIJKLMNO", defColor, true));
                param[PB_FIRST_COLOR_PARAM + i].DisableParam = true;
            }
            for (int i = 0; i < 64; i++)
            {
                param.Add(IndParamDef.NewPaintBarAlertParam(PB_FIRST_ALERT_PARAM + i, "IJKLMNOABCDEFGH"));
                param[PB_FIRST_ALERT_PARAM + i].DisableParam = true;
                param[PB_FIRST_ALERT_PARAM + i].RelevantToPaintbars = true;
            }
            for (int i = 0; i < 32; i++)
            {
                param.Add(IndParamDef.NewFloatSpinParam(PB_FIRST_PARAM + i, "", 0, 9999, 1.000000000, 1, "9999999", true));
                param[PB_FIRST_PARAM + i].DisableParam = true;
            }
            param[IndParamDef.ID_AdjustScale].HideParam = true;

            ParamDefinitions = param;
            // A single displayed value and colour are kept. Recalculate fills ValueToShow[0] from
            // the last line point.
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
            // The order matters: Recalculate uses series[0] as the line and, for a cloud, casts
            // series[1] to HighLow.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Band);
        }

        public override string LongNameWithParams
        {
            // The result is the header name with the paintbar's short name in brackets, e.g.
            // "Paintbar(XYZ)".
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            // Carets in the short name become dashes, e.g. "A^B" gives "PB-A-B". If no paintbar
            // header is found, ParamsString returns null, the ?. passes the null on, and
            // string.Format yields just "PB-".
            get { return string.Format("PB-{0}", ParamsString()?.ReplaceAll("^","-")); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            string type = ParamValues[ID_Paintbar].StringValue;
            // The selected paintbar's ID is stored as a string in the selector parameter and
            // looked up in AvailablePaintbars. A missing entry yields null here.
            PaintbarFileHeader header = AvailablePaintbars[type];

            return header != null ? header.ShortName : null;
        }

        public override List<MTColor> DisplayColors
        {
            get 
            { 
                List<MTColor> colors = new List<MTColor>();
                string type = ParamValues[ID_Paintbar].StringValue;
                PaintbarFileHeader header = AvailablePaintbars[type];

                if (header == null || header.CompiledType == null)
                    return colors;

                Type t = header.CompiledType;
                // NumExposedColors is read as a static field (GetValue(null)) from the paintbar's
                // compiled type, so no paintbar instance is needed. That count decides how many
                // colour slots are returned.
                System.Reflection.FieldInfo fieldInfo = t.GetField("NumExposedColors");
                int numExposedColors = (int)fieldInfo.GetValue(null);

                for (int i = 0; i < numExposedColors; i++)
                        colors.Add(ParamValues[PB_FIRST_COLOR_PARAM + i].Values[0].Color);

                return colors;
            }
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool Align)
        {
            if (ThePaintbar == null)
                return false;

            if (ParamValues[IndParamDef.ID_HideOnChart].BooleanValue || ParamValues[IndParamDef.ID_HideAll].BooleanValue)
                return false;

            // In the after-series (foreground) pass the paintbar is told not to draw when
            // background is set. DrawCustomBeforeSeries uses the opposite flag, so each paintbar
            // draws in exactly one of the two passes.
            ThePaintbar.DoNotDraw = background;
            // When offsets are not independent, the paintbar is still called with DoNotDraw set.
            // It then gets the same width, offset and colour context in both passes.
            if (! ThePaintbar.DoNotDraw || !IndependentPBOffsets)
            {
                ThePaintbar.CandleWidth = CandleWidth;
                ThePaintbar.IntervalPixelWidth = IntervalPixelWidth;
                ThePaintbar.PBOffsets = PBOffsets;
                ThePaintbar.ChartColors = ChartColors;
                ThePaintbar.Parent = Parent;
                // AlignOnTime comes from the "Align On" setting and replaces the Align argument
                // that was passed in.
                return ThePaintbar.DrawCustomAfterSeries(g, series, CRect, AlignOnTime);
            }
            else
                return false;
        }

        public override void DrawCustomBeforeSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            if (ThePaintbar == null)
                return;

            if (ParamValues[IndParamDef.ID_HideOnChart].BooleanValue || ParamValues[IndParamDef.ID_HideAll].BooleanValue)
                return;

            // This is the mirror of the after-series pass: drawing is suppressed here unless
            // background is set.
            ThePaintbar.DoNotDraw = !background;
            if (! ThePaintbar.DoNotDraw || !IndependentPBOffsets)
            {
                ThePaintbar.CandleWidth = CandleWidth;
                ThePaintbar.IntervalPixelWidth = IntervalPixelWidth;
                ThePaintbar.PBOffsets = PBOffsets;
                ThePaintbar.ChartColors = ChartColors;
                ThePaintbar.Parent = Parent;
                ThePaintbar.DrawCustomBeforeSeries(g, series, CRect, AlignOnTime);
            }
        }

        protected override void SetValues()
        {
            if (ThePaintbar == null)
                return;
            int intValue = 0;

            // Values above 100 in either placeholder setting are reset to the constructor default
            // of 30.
            intValue = ParamValues[ID_PlaceHolder].IntValue;
            if(intValue>100)
                ParamValues[ID_PlaceHolder].IntValue = 30;
            intValue = ParamValues[ID_PlaceHolder1].IntValue;
            if(intValue>100)
                ParamValues[ID_PlaceHolder1].IntValue = 30;

            ThePaintbar.PresetPlacement  = (PaintbarBase.PBPlacement) ParamValues[ID_Placement].IntValue;
            ThePaintbar.PresetShape = (PaintbarBase.PBShape)ParamValues[ID_Shape].IntValue;
            ThePaintbar.PresetSize       = ParamValues[ID_Size].IntValue;
            int transpare = ParamValues[ID_Transpare].IntValue;
            // Translucency must lie in 0..95. Anything outside is reset to 0, both here and in the
            // stored parameter.
            if (transpare < 0 || transpare > 95)
                ParamValues[ID_Transpare].IntValue = transpare = 0;
            // The percentage is turned into an opacity of 0..255 with integer division: 0 gives
            // 255, 50 gives 127, 95 gives 12.
            ThePaintbar.Transpare        = (100 - transpare)*255 / 100;
            ThePaintbar.PlotOver    = ParamValues[ID_PlotOver].IntValue != 0;
            ThePaintbar.AdjustWidth = ParamValues[ID_AdjustWidth].IntValue != 0;

            int i;
            // Copies run by index from the slot start. The counts come from the paintbar itself
            // (ExposedColors, PaintbarParameters), not from the 32 slots defined here.
            for (i = 0; i < ThePaintbar.ExposedColors.Count; i++)
                   ThePaintbar.ParamValues[PB_FIRST_COLOR_PARAM + i].ColorValue = ParamValues[PB_FIRST_COLOR_PARAM + i].ColorValue;

            int numParams = ThePaintbar.PaintbarParameters.Count;
            for (i = 0; i < numParams; i++)
            {
                // Integer and checkbox parameters are carried as IntValue, all others as
                // FloatValue. InitParams below uses the same split and also sets each value's
                // description.
                if (ThePaintbar.PaintbarParameters[i].IsInteger || 
                    ThePaintbar.PaintbarParameters[i].IsCheckbox)
                    ThePaintbar.ParamValues[PB_FIRST_PARAM + i].IntValue = ParamValues[PB_FIRST_PARAM + i].IntValue;
                else
                    ThePaintbar.ParamValues[PB_FIRST_PARAM + i].FloatValue = ParamValues[PB_FIRST_PARAM + i].FloatValue;
            }

            InitAlerts();
            InitParams();

            // The "Draw in" choice is applied first. The placements in the switch below then force
            // background to true no matter what that choice was.
            background = ParamValues[ID_Background].IntValue == 0;
            // The null check lets a parameter set without the ID_AlignOn slot fall back to candle
            // alignment.
            AlignOnTime = ParamValues[ID_AlignOn] != null && ParamValues[ID_AlignOn].IntValue == 1;

            switch (ThePaintbar.PresetPlacement)
            {
                case PaintbarBase.PBPlacement.CandleColor:
                case PaintbarBase.PBPlacement.FullBackgnd:
                case PaintbarBase.PBPlacement.HalfBackgndTop:
                case PaintbarBase.PBPlacement.HalfBackgndBot:
                case PaintbarBase.PBPlacement.ThirdBackgndTop:
                case PaintbarBase.PBPlacement.ThirdBackgndMid:
                case PaintbarBase.PBPlacement.ThirdBackgndBot:
                case PaintbarBase.PBPlacement.QuarterBackgndTop:
                case PaintbarBase.PBPlacement.QuarterBackgndMidTop:
                case PaintbarBase.PBPlacement.QuarterBackgndMidBot:
                case PaintbarBase.PBPlacement.QuarterBackgndBot:
                case PaintbarBase.PBPlacement.CandleBack:
                    background = true; // forced background -> may be used to draw on main chart.
                    break;
                default:
                    break; 
            }
        }

        public void InitAlerts()
        {
            // Both the alert text and its on/off flag are copied for each alert the paintbar
            // exposes.
            for (int i = 0; i < ThePaintbar.ExposedAlerts.Count; i++)
            {
                ThePaintbar.ParamValues[PB_FIRST_ALERT_PARAM + i].StringValue = ParamValues[PB_FIRST_ALERT_PARAM + i].StringValue;
                ThePaintbar.ParamValues[PB_FIRST_ALERT_PARAM + i].BooleanValue = ParamValues[PB_FIRST_ALERT_PARAM + i].BooleanValue;
            }
        }

        public void InitParams()
        {
            for (int i = 0; i < ThePaintbar.PaintbarParameters.Count; i++)
            {
                PaintbarParameter p = ThePaintbar.PaintbarParameters[i];
                if (p.IsInteger || p.IsCheckbox)
                {
                    ParVal pv = ThePaintbar.ParamValues[PB_FIRST_PARAM + i];
                    pv.IntValue = ParamValues[PB_FIRST_PARAM + i].IntValue;
                    // The parameter's description is stored in StringValue next to the number, for
                    // integer and float parameters alike.
                    pv.StringValue = p.Desc;
                }
                else
                {                
                    ParVal pv = ThePaintbar.ParamValues[PB_FIRST_PARAM + i];
                    pv.FloatValue = ParamValues[PB_FIRST_PARAM + i].FloatValue;
                    pv.StringValue = p.Desc;
                }
            }
        }

        public override void ClearState()
        {
            if (ThePaintbar == null)
                return;

            ThePaintbar.ClearState();
        }


        protected override void RestoreState()
        {
        }

        protected override void SaveState()
        {
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            if (ThePaintbar != null)
                ThePaintbar.GetMinMaxYValues(ref min, ref max, xmin, xmax);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // does nothing - we will use ThePaintbar for this
        }

        /// <summary>
        /// Returns the paintbar value at an X position for the trace display. There is one entry
        /// for a line, and null for a band or for a point holding YSkipValue.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            if (lineseries == null && bandseries == null)
                return null;

            if (lineseries != null)
            {
                var pv = new PaintbarBase.PaintbarValue(XCoord);
                var comp = new PaintbarBase.PaintbarValueComparer();

                // This is a binary search over PaintbarValues with PaintbarValueComparer, using a
                // probe that carries only the X position.
                int idx = ThePaintbar.PaintbarValues.BinarySearch(pv, comp);

                if (idx < 0)
                {
                    // A miss gives the complement of the insertion point, which is clamped to the
                    // last index. Neighbours within 0.001 of XCoord are then preferred. If none
                    // match, the value at the insertion point is used.
                    idx = Math.Min(~idx, ThePaintbar.PaintbarValues.Count-1);
                    if (Math.Abs(ThePaintbar.PaintbarValues[idx].XPos - XCoord) < 0.001)
                    {
                        // Close enough
                    }
                    else
                    {
                        if (idx < ThePaintbar.PaintbarValues.Count-1 && Math.Abs(ThePaintbar.PaintbarValues[idx+1].XPos - XCoord) < 0.001)
                            idx += 1;
                        else
                        if (idx > 0 && Math.Abs(ThePaintbar.PaintbarValues[idx-1].XPos - XCoord) < 0.001)
                            idx -= 1;
                    }
                }

                // YSkipValue marks a bar with no paintbar value, so nothing is shown for it.
                if (ThePaintbar.PaintbarValues[idx].YPos != ThePaintbar.YSkipValue)
                {
                    var traceValue = new Indicator.TraceValue[1];
                    traceValue[0].value = ThePaintbar.PaintbarValues[idx].YPos;
                    traceValue[0].color = (Color)ThePaintbar.PaintbarValues[idx].PBColor;

                    return traceValue;
                }
                else
                    return null;
            }
            else
            if (bandseries != null)
            {
                return null;
            }

            return null;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            if (ThePaintbar == null)
                return;

            // If the paintbar has no Open data yet, it is treated as never calculated and a full
            // recalculation is forced.
            if (ThePaintbar.Open == null)
                FullRecalc = true;

            if (FullRecalc)
            {
                SetValues();
                // Clearing both references makes GetTraceValues return null until the series are
                // filled again below.
                lineseries = null;
                bandseries = null;
            }

            ThePaintbar.XAxis = XAxis;
            ThePaintbar.YAxis = YAxis;
            ThePaintbar.ChartColors = ChartColors;
            ThePaintbar.Parent = Parent;

            // A scan host gives the paintbar its Scan and always marks it as not hidden. Otherwise
            // the paintbar takes this indicator's Hidden flag.
            if (this is Ind_Scan)
            {
                ThePaintbar.Scan = (this as Ind_Scan).Scan;
                ThePaintbar.IsScan = true;
                ThePaintbar.IsHidden = false;
            }
            else
                ThePaintbar.IsHidden = this.Hidden;

            ThePaintbar.PassedOffsets       = PassedOffsets;
            ThePaintbar.PassedTradeBeads    = PassedTradeBeads;
            ThePaintbar.PassedSym           = PassedSym;
            ThePaintbar.PassedWindow        = Parent?.TheWindow;
            ThePaintbar.PassedIntraChartFreq = PassedIntraChartFreq;

            try
            {
                ThePaintbar.Inverted = Inverted;
                ThePaintbar.Recalculate(candles, interval, series, FullRecalc);
                // PassedInstanceID is assigned only after Recalculate returns without throwing.
                ThePaintbar.PassedInstanceID = PassedInstanceID;
            }
            catch (Exception e)
            {
                MTErrorObj.ErrorTypes et = MTErrorObj.ErrorTypes.None;
                MTErrorObj.Severities se = MTErrorObj.Severities.Medium;
                MTErrorObj.Actions a = MTErrorObj.Actions.Log;
                string ErrDesc = String.Format("Ind_Paintbar RECALCULATE ERROR: FullRecalc={0} {1}, this.PassedInstanceID={2} ScanLogDesc={3}", FullRecalc,
                    ThePaintbar == null ? "ThePaintbar is NULL" : "ThePaintbar NOT NULL", PassedInstanceID, (this as Ind_Scan)?.Scan?.GetLoggingDesc());
                MTError.AddError(et, se, a, null, null, e, ErrDesc);
                // The error is logged and then rethrown through ExceptionDispatchInfo, which keeps
                // the original stack trace instead of starting a new one at this throw.
                var capturedException = ExceptionDispatchInfo.Capture(e);
                capturedException.Throw();
            }

            if (series != null && series.Count > 0)
            {
                Series theSeries = series[0];
                if (FullRecalc)
                {
                    // The line or cloud mode and the cloud reference are decided only on full
                    // recalculation. Incremental calls reuse them, so they must stay in step with
                    // the series list.
                    IsLine = true;

                    cloud = null;
                    // A cloud is used only when the paintbar reports one and series[0] is not
                    // already a HighLow. In that case series[1], the Band entry from
                    // SeriesTypeList, becomes the target.
                    if (ThePaintbar.HasCloud && !(theSeries is HighLow))
                    {
                        theSeries = series[1];
                        cloud = (HighLow)theSeries;
                        bandseries = cloud;

                        cloud.Pen.Visible = true;
                        // If the second cloud colour is missing it falls back to the first, and
                        // the fill colour falls back to Color.Empty. Both edges and both fill
                        // brushes are then set from these three colours.
                        if (ThePaintbar.CloudColor2  == null)
                            ThePaintbar.CloudColor2 = ThePaintbar.CloudColor1;

                        if (ThePaintbar.CloudColor3  == null)
                            ThePaintbar.CloudColor3 = new MTColor(Color.Empty);

                        cloud.HighPen.Color = ThePaintbar.CloudColor1.GetColor(Parent.ColorSetID);
                        cloud.HighPen.Visible = true;

                        cloud.LowPen.Color = ThePaintbar.CloudColor2.GetColor(Parent.ColorSetID);
                        cloud.LowPen.Visible = true;

                        Color col4 = ThePaintbar.CloudColor3.GetColor(Parent.ColorSetID);

                        cloud.HighBrush.Color = col4;
                        cloud.HighBrush.Visible = true;

                        cloud.LowBrush.Color = col4;
                        cloud.LowBrush.Visible = true;
                        
                        IsLine = false;
                    }

                    theSeries.Clear();
                    // This is the starting value if every YPos is NaN. Otherwise it is reset at
                    // each non-NaN value.
                    seriesIndexOffset = ThePaintbar.PaintbarValues.Count;

                    // NaN values are skipped, so the series holds only real points. The offset
                    // maps a paintbar index to a series index: s = i - seriesIndexOffset. With
                    // [NaN, NaN, 5, 6], i=2 gives offset 2 and i=3 gives 3-1 = 2.
                    for (int i=0; i < ThePaintbar.PaintbarValues.Count; i++)
                    {
                        if (!double.IsNaN(ThePaintbar.PaintbarValues[i].YPos))
                        {
                            seriesIndexOffset = i - theSeries.Count;
                            if (IsLine)
                            {
                                lineseries = (FastLine)theSeries;
                                if (i >= theSeries.Count)
                                    theSeries.Add(ThePaintbar.PaintbarValues[i].XPos, ThePaintbar.PaintbarValues[i].YPos);
                                else
                                    theSeries.YValues[i] = ThePaintbar.PaintbarValues[i].YPos;
                            }
                            else
                            {
                                bandseries = cloud;
                                if (i >= cloud.Count)
                                    cloud.Add(ThePaintbar.PaintbarValues[i].XPos, 
                                        ThePaintbar.PaintbarValues[i].YPos, ThePaintbar.PaintbarValues[i].YPos2);
                                else
                                {
                                    cloud.HighValues[i] = ThePaintbar.PaintbarValues[i].YPos;
                                    cloud.LowValues[i] = ThePaintbar.PaintbarValues[i].YPos2;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only add new PB values to the series
                    int lastSeriesIndex = (IsLine ? theSeries.Count - 1 : cloud.Count - 1) + seriesIndexOffset;
                    for (int i = Math.Max(Math.Max(0, seriesIndexOffset), lastSeriesIndex); i < ThePaintbar.PaintbarValues.Count; i++)
                    {
                        // Incremental updates do not skip NaN values, so values after the last
                        // filled point are written even when NaN.
                        int s = i - seriesIndexOffset;
                        if (IsLine)
                        {
                            if (s >= theSeries.Count)
                                theSeries.Add(ThePaintbar.PaintbarValues[i].XPos, ThePaintbar.PaintbarValues[i].YPos);
                            else
                                theSeries.YValues[s] = ThePaintbar.PaintbarValues[i].YPos;
                        }
                        else
                        {
                            if (s >= cloud.Count)
                                cloud.Add(ThePaintbar.PaintbarValues[i].XPos, 
                                    ThePaintbar.PaintbarValues[i].YPos, ThePaintbar.PaintbarValues[i].YPos2);
                            else
                            {
                                cloud.HighValues[s] = ThePaintbar.PaintbarValues[i].YPos;
                                cloud.LowValues[s] = ThePaintbar.PaintbarValues[i].YPos2;
                            }
                        }
                    }
                }

                if (IsLine)
                {
                    if (ThePaintbar.PaintbarValues.Count > 0)
                    {
                        // The shown value is the last series Y, or 0 for an empty series. The
                        // colour comes from the last paintbar value even if that value was NaN and
                        // not added.
                        ValueToShow[0] =  theSeries != null && theSeries.Count > 0 ? theSeries.YValues[theSeries.Count - 1] : 0;
                        PBCOLORTOSHOW = ThePaintbar.PaintbarValues[ThePaintbar.PaintbarValues.Count - 1].PBColor;
                    }
                }
                
                // The first series is hidden after every fill, in line and cloud mode alike. A
                // cloud in series[1] keeps the visibility set above.
                series[0].Visible = false;
            }
        }
    }
}
