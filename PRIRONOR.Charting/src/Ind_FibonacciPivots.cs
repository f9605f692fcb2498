/*
 * Plots seven Fibonacci pivot levels (a pivot, three resistances and three supports) derived from
 * the previous day's high, low and close. The constructor replaces the inherited parameter set
 * with one holding display switches, a period choice, a regular-session switch and one group of
 * line settings per level, indexed 0 to 6. The base pivot logic then calls CalcPivot once per
 * level number with the line to update. CalcPivot reads the prior day's figures from
 * RecalcedOffsets at PreviousDay and picks full-session or regular-session fields according to
 * RegSessionOnly.
 */
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_FibonacciPivots : Ind_PivotPoints, IIndicator
    {
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();

                h.ID = "FibonacciPivots"; h.Name = "Fibonacci Pivots"; h.ShortName = "FP"; h.CompiledType = typeof(Ind_FibonacciPivots);
                h.Version = new Version(1, 0, 0, 0);
                h.ValueNames = new List<string>() { "Pivot", "Res1", "Res2", "Res3", "Sup1", "Sup2", "Sup3" };
                return (h);
            }
        }

        public new static IndicatorShowType ShowTypeREF { get { return (IndicatorShowType.OnlyOnMain); } }

        public override Type GetParamEditorType() { return (typeof(Editor_PivotPoints)); }

        public Ind_FibonacciPivots() : base()
        {
            // Seven lines, matching the seven value names and the level numbers 0 to 6 handled in
            // CalcPivot.
            NumberOfPivotLines = 7;

            IndParamCollection pc = new IndParamCollection();

            pc[100002].HideParam = true;
            pc[100003].HideParam = true;

            pc.Add(IndParamDef.NewIntegerParam(100005, null, 0, 4, 4, "12345678"));
            pc[100005].HideParam = true;
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));

            // Period choices for the combo; the expiration entry uses its own caption instead of
            // the enum's string.
            IndComboItem[] bsItems = new IndComboItem[]{new IndComboItem((int)PivotPeriodType.Daily, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Daily)),
                            new IndComboItem((int)PivotPeriodType.Weekly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
                            new IndComboItem((int)PivotPeriodType.Monthly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
                            new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration")
                            };
            pc.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, bsItems, true));
            pc.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
            pc.Add(IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));
            pc.Add(IndParamDef.NewCheckBoxParam(100013, "Only Regular Session", 0, true));

            // The level index passed here lines up with the case numbers in CalcPivot: 0 is the
            // pivot, 1 to 3 the resistances, 4 to 6 the supports. Res 3 and Sup 3 differ from the
            // others in their fourth argument.
            AddPivotParams(pc, 0, "Pivot", true, false);
            AddPivotParams(pc, 1, "Res 1", true, false);
            AddPivotParams(pc, 2, "Res 2", true, false);
            AddPivotParams(pc, 3, "Res 3", false, false);

            AddPivotParams(pc, 4, "Sup 1", true, false);
            AddPivotParams(pc, 5, "Sup 2", true, false);
            AddPivotParams(pc, 6, "Sup 3", false, false);

            this.ParamDefinitions = pc;
            // No values-to-show arrays are allocated for this indicator.
            this.ValueToShow = null;
            this.ColorForValueToShow = null;
        }

        public override string LongNameWithParams { get { return (string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name)); } }
        public override string ShortNameWithParams { get { return (string.Format("^^FPiv({0})", this.ParamsString())); } }

        protected override void CalcPivot(ref PivotLine pline, int pivnum, int day)
        {
            int prevDay = PreviousDay;

            double pivot;

            // The pivot is the mean of high, low and close, so high 110, low 90 and close 100 give
            // 100. Regular-session fields replace the full-day ones when RegSessionOnly is set.
            if (RegSessionOnly == false) pivot = (RecalcedOffsets[prevDay].DayHigh + RecalcedOffsets[prevDay].DayLow + RecalcedOffsets[prevDay].DayClose) / 3;
            else pivot = (RecalcedOffsets[prevDay].DayHighRegSession + RecalcedOffsets[prevDay].DayLowRegSession + RecalcedOffsets[prevDay].DayCloseRegSession) / 3;
            // Kept so the check after the switch can tell whether this call moved the line.
            double oldy = pline.y;
            // Levels add or subtract 0.382, 0.618 and 1 times the previous day's range; with pivot
            // 100 and range 20 they are FR1 107.64, FR2 112.36, FR3 120, FS1 92.36, FS2 87.64 and
            // FS3 80. A level number outside 0 to 6 leaves the line untouched.
            switch (pivnum)
            {
                case 0:
                    pline.y = pivot;
                    pline.label = "FP";
                    break;
                case 1:
                    if (RegSessionOnly == false) pline.y = pivot + 0.382 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);  
                    else pline.y = pivot + 0.382 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession); 
                    pline.label = "FR1";
                    break;
                case 2:
                    if (RegSessionOnly == false) pline.y = pivot + 0.618 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);  
                    else pline.y = pivot + 0.618 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession);
                    pline.label = "FR2";
                    break;
                case 3:
                    if (RegSessionOnly == false) pline.y = pivot + 1 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);  
                    else pline.y = pivot + 1 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession);
                    pline.label = "FR3";
                    break;
                case 4:
                    if (RegSessionOnly == false) pline.y = pivot - 0.382 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);    
                    else pline.y = pivot - 0.382 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession);
                    pline.label = "FS1";
                    break;
                case 5:
                    if (RegSessionOnly == false) pline.y = pivot - 0.618 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);     
                    else pline.y = pivot - 0.618 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession);
                    pline.label = "FS2";
                    break;
                case 6:
                    if (RegSessionOnly == false) pline.y = pivot - 1 * (RecalcedOffsets[prevDay].DayHigh - RecalcedOffsets[prevDay].DayLow);  
                    else pline.y = pivot - 1 * (RecalcedOffsets[prevDay].DayHighRegSession - RecalcedOffsets[prevDay].DayLowRegSession);
                    pline.label = "FS3";
                    break;
            }
            // An unchanged level leaves SetXClipPoint as it was.
            if (pline.y != oldy) SetXClipPoint = 1;  // Not pretty, but... the PivotLine knows nothing about this and it was the easiest way to tell chart
        }
    }
}
