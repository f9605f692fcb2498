/*
 * Computes the same seven Fibonacci pivot levels as the daily version, but from the high, low and
 * close of the previous entry in the periods list kept by the historical pivot base class. Its
 * period choices add quarterly, semi-yearly and yearly and start with a Default entry instead of
 * Daily, and there is no regular-session switch. The base calls CalcPivot with a period index for
 * each level number 0 to 6. Each call writes the level price and label into the line it is passed.
 */
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System.Linq;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_FibonacciPivotsHist : Ind_PivotPointsHist, IIndicator
    {
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();

                h.ID = "FibonacciPivotsHist"; h.Name = "Fibonacci Pivots"; h.ShortName = "FPiv"; h.CompiledType = typeof(Ind_FibonacciPivotsHist);
                h.Version = new Version(1, 0, 0, 0);
                h.ValueNames = new List<string>() { "Pivot", "Res1", "Res2", "Res3", "Sup1", "Sup2", "Sup3" };
                return (h);
            }
        }

        public new static IndicatorShowType ShowTypeREF { get { return (IndicatorShowType.OnlyOnMain); } }

        public override Type GetParamEditorType() { return (typeof(Editor_PivotPoints)); }

        public Ind_FibonacciPivotsHist() : base()
        {
            // Seven lines, one per value name and per case in CalcPivot.
            NumberOfPivotLines = 7;

            IndParamCollection pc = new IndParamCollection();

            pc[100002].HideParam = true;
            pc[100003].HideParam = true;

            pc.Add(IndParamDef.NewIntegerParam(100005, null, 0, 4, 4, "12345678"));
            pc[100005].HideParam = true;
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));

            IndComboItem[] bsItems = new IndComboItem[]{new IndComboItem((int)PivotPeriodType.Default, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Default)),    // To work with PivotPointsHist 
                            new IndComboItem((int)PivotPeriodType.Weekly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
                            new IndComboItem((int)PivotPeriodType.Monthly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
                            new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration"),
                            new IndComboItem((int)PivotPeriodType.Quarterly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
                            new IndComboItem((int)PivotPeriodType.SemiYearly, "Semi-Yearly"),
                            new IndComboItem((int)PivotPeriodType.Yearly, PRIRONOR.Util.EnumUtil.GetEnumString(PivotPeriodType.Yearly)),
                            };
            pc.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, bsItems, true));
            pc.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
            pc.Add(IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));

            // The index order must match the case numbers in CalcPivot: 0 is the pivot, 1 to 3 the
            // resistances, 4 to 6 the supports.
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

        protected override void CalcPivot(ref PivotLine pline, int pivnum, int per)
        {
            // The first period has no predecessor to derive levels from, so the line's price and
            // label are left as they were.
            if (per == 0) return;

            // After the early return per is at least 1, so this is per - 1; the Math.Max only
            // matters for a negative index.
            int prevPer = Math.Max(per - 1, 0);

            // Example: a previous period with high 50, low 40 and close 48 gives pivot 46 and
            // range 10, so FR1 is 49.82, FR2 52.18, FR3 56, FS1 42.18, FS2 39.82 and FS3 36.
            double pivot = (periods[prevPer].H + periods[prevPer].L + periods[prevPer].C) / 3;

            // A level number outside 0 to 6 sets nothing; unlike the daily version, no clip flag
            // is raised when a level moves.
            switch (pivnum)
            {
                case 0:
                    pline.y = pivot;
                    pline.label = "FP";
                    break;
                case 1:
                    pline.y = pivot + 0.382 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FR1";
                    break;
                case 2:
                    pline.y = pivot + 0.618 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FR2";
                    break;
                case 3:
                    pline.y = pivot + 1 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FR3";
                    break;
                case 4:
                    pline.y = pivot - 0.382 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FS1";
                    break;
                case 5:
                    pline.y = pivot - 0.618 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FS2";
                    break;
                case 6:
                    pline.y = pivot - 1 * (periods[prevPer].H - periods[prevPer].L);
                    pline.label = "FS3";
                    break;
            }
        }
    }
}
