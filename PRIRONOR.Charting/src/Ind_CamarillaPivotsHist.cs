/*
 * Supplies Camarilla pivot levels on top of the inherited Ind_PivotPointsHist: the header, the
 * parameter set and the CalcPivot formula. The constructor declares 13 pivot lines. Each pivot ID
 * passed to AddPivotParams matches both the index in ValueNames and the case number in CalcPivot.
 * CalcPivot fills one PivotLine by reference from the high, low and close of the period before the
 * requested one, giving the level and its short label.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.Linq;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Camarilla Pivots.
    /// </summary>
    [Serializable]
    public class Ind_CamarillaPivotsHist : Ind_PivotPointsHist, IIndicator
    {
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "CamarillaPivotsHist";
                header.Name = "Camarilla Pivots";
                header.ShortName = "Camarilla Pivots";
                header.CompiledType = typeof(Ind_CamarillaPivotsHist);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Camarilla Pivots - another pivot system, developed by Nick Stott.";
                header.MoreInfoURL = @"http://www.mypivots.com/dictionary/definition/42/camarilla-pivot-points";
                header.ValueNames = new List<string>() { "Pivot", "H3", "L3", "H4", "L4", "H1", "L1", "H2", "L2", "H5", "L5", "H6", "L6" };
                return header;
            }
        }
        static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }
        public override Type GetParamEditorType()
        {
            return typeof(Editor_PivotPoints);
        }

        public Ind_CamarillaPivotsHist()
        {
            // Must agree with the 13 ValueNames, the 13 AddPivotParams calls and cases 0 to 12 in
            // CalcPivot.
            NumberOfPivotLines = 13;

            IndParamCollection p = new IndParamCollection();
            // Parameters 100002, 100003 and 100005 have HideParam set after being placed in the
            // collection.
            p[100002].HideParam = true;
            p[100003].HideParam = true;

            p.Add(IndParamDef.NewIntegerParam(100005, null, 0, 5, 5, "12345678"));
            p[100005].HideParam = true;

            p.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
            p.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
            p.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
            // Each item's first argument is the stored code, so the display order (0, 1, 2, 6, 5,
            // 7, 3) can differ from the codes. Reordering the list leaves saved settings
            // unchanged; renumbering would not.
            IndComboItem[] ic = new IndComboItem[]{
                new IndComboItem(0, EnumUtil.GetEnumString(PivotPeriodType.Default)),
                new IndComboItem(1, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
                new IndComboItem(2, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
                new IndComboItem(6, "Opt. Expiration"),
                new IndComboItem(5, EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
                new IndComboItem(7, "Semi-Yearly"),
                new IndComboItem(3, EnumUtil.GetEnumString(PivotPeriodType.Yearly))
            };
            p.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, ic, true));
            p.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
            p.Add(IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));

            // The second argument is the pivot number CalcPivot receives. For example, ID 5 is H1
            // here, ValueNames[5] and case 5. The calls are in display order, not ID order.
            AddPivotParams(p, 0, "Pivot", true, false); //id_pivot = 0
            AddPivotParams(p, 5, "H1", false, false);
            AddPivotParams(p, 6, "L1", false, false);
            AddPivotParams(p, 7, "H2", false, false);
            AddPivotParams(p, 8, "L2", false, false);
            AddPivotParams(p, 1, "H3", true, false);
            AddPivotParams(p, 2, "L3", true, false);
            AddPivotParams(p, 3, "H4", false, false);
            AddPivotParams(p, 4, "L4", false, false);
            AddPivotParams(p, 9, "H5", true, false);
            AddPivotParams(p, 10, "L5", true, false);
            AddPivotParams(p, 11, "H6", false, false);
            AddPivotParams(p, 12, "L6", false, false);
            ParamDefinitions = p;

            // Null instead of arrays, unlike single-value indicators, so no per-line values are
            // prepared here.
            ValueToShow = null;
            ColorForValueToShow = null;
        }
        public override string LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^^CP({0})", ParamsString());
            }
        }

        protected override void CalcPivot(ref Ind_PivotPoints.PivotLine pline, int pivnum, int per)
        {
            // Period 0 has no predecessor, so the line is left as passed in.
            if (per==0) return;
            // Levels for a period come from the previous period's entry; Math.Max keeps the index
            // from going below 0.
            int article = Math.Max(per - 1, 0);

            // Worked numbers used below: H 110, L 100, C 105 give pivot 315 / 3 = 105, and a range
            // of 10 scaled by 1.1 gives 11.
            double pivot = (periods[article].H + periods[article].L + periods[article].C) / 3;
            switch (pivnum)
            {
                case 0:
                    pline.y = pivot;
                    pline.label = "CP"; //Pivot
                    break;
                case 1:
                    // H3 = 105 + 11/4 = 107.75, and L3 below mirrors it at 102.25.
                    pline.y = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 4;
                    pline.label = "CH3";
                    break;
                case 2:
                    pline.y = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 4;
                    pline.label = "CL3";
                    break;
                case 3:
                    // H4 and L4 use half of the scaled range: 110.5 and 99.5.
                    pline.y = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 2;
                    pline.label = "CH4";
                    break;
                case 4:
                    pline.y = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 2;
                    pline.label = "CL4";
                    break;
                case 5:
                    // H1 and L1 use a twelfth of the scaled range (about 105.92 and 104.08), and
                    // H2 and L2 use a sixth (about 106.83 and 103.17).
                    pline.y = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 12;
                    pline.label = "CH1";
                    break;
                case 6:
                    pline.y = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 12;
                    pline.label = "CL1";
                    break;
                case 7:
                    pline.y = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 6;
                    pline.label = "CH2";
                    break;
                case 8:
                    pline.y = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 6;
                    pline.label = "CL2";
                    break;
                case 9:
                    double h = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 2;
                    double h3 = periods[article].C + (periods[article].H - periods[article].L) * 1.1 / 4;
                    // Extends past H4 by 1.168 times the H4-H3 gap: 110.5 + 1.168 × 2.75 ≈ 113.71.
                    pline.y = h + 1.168 * (h - h3);
                    pline.label = "CH5";
                    break;
                case 10:
                    double l = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 2;
                    double l3 = periods[article].C - (periods[article].H - periods[article].L) * 1.1 / 4;
                    // Mirror of H5 below L4: 99.5 − 1.168 × 2.75 ≈ 96.29.
                    pline.y = l - 1.168 * (l3 - l);
                    pline.label = "CL5";
                    break;
                case 11:
                    // Scales the close by the high/low ratio: 105 × 110 / 100 = 115.5. A zero low
                    // makes this a floating-point division by zero, not an exception.
                    pline.y = periods[article].C * periods[article].H / periods[article].L;
                    pline.label = "CH6";
                    break;
                case 12:
                    pline.y = periods[article].C * periods[article].H / periods[article].L;
                    // Reflects H6 around the close: 2 × 105 − 115.5 = 94.5.
                    pline.y = 2 * periods[article].C - pline.y;
                    pline.label = "CL6";
                    break;
            }
        }

    }

}
