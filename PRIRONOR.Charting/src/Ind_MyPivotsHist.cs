/*
 * Computes classic floor pivot levels on top of the historical pivot handling inherited from
 * Ind_PivotPointsHist. The levels are a central pivot plus four resistance and four support lines.
 * The constructor fixes nine pivot lines and builds the parameters: hidden scale, current-value
 * and values-per-row entries, three label and display checkboxes, a period combo with label and
 * future options, and one AddPivotParams group per line index 0–8. CalcPivot turns the high, low
 * and close of the period before per into a line price and its label. The header's value names
 * follow the same 0–8 order as the CalcPivot cases.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Replaces the level formulas, the parameter set, the names and the editor type of the
    /// inherited pivot indicator.
    /// </summary>
    [Serializable]
    public class Ind_MyPivotsHist : Ind_PivotPointsHist, IIndicator
    {
        // inform from outside
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "MyPivotsHist";
                hdr.Name = "MyPivots";
                hdr.ShortName = "MyPivots";
                hdr.CompiledType = typeof(Ind_MyPivotsHist);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.Description = "MyPivots - classical Pivot Points";
                hdr.MoreInfoURL = "https://www.mypivots.com/investment-calculators/pivot-point-calculator";
                //
                hdr.ValueNames = new List<string>(new string[] 
                                                     {"Pivot"
                                                     ,"R1"
                                                     ,"R2"
                                                     ,"R3"
                                                     ,"R4"
                                                     ,"S1"
                                                     ,"S2"
                                                     ,"S3"
                                                     ,"S4"});

                // ValueNames above follow the pivnum order used by CalcPivot: 0 is the pivot, 1–4
                // the resistances and 5–8 the supports.
                return hdr;
            }
        }
        public static IndicatorShowType ShowTypeREF
        {
            // Limits placement to the main price pane.
            get { return IndicatorShowType.OnlyOnMain; }
        }

        public override Type GetParamEditorType()
        {
            // Reuses the Editor_PivotPoints dialog to edit this indicator's parameters.
            return typeof(Editor_PivotPoints);
        }

        // Constructor ---------------------------------------------------------------------------
        public Ind_MyPivotsHist()
        {
            // Nine lines, matching the nine AddPivotParams calls below and the pivnum cases 0–8 in
            // CalcPivot.
            NumberOfPivotLines = 9;

            //this indicator is always on the object, empty constructor
            IndParamCollection pars = new IndParamCollection();


            // These standard entries are looked up by id rather than added, then hidden from the
            // editor.
            pars[IndParamDef.ID_AdjustScale].HideParam = true;
            pars[IndParamDef.ID_ShowCurrentValue].HideParam = true;
            //
            pars.Add(IndParamDef.NewIntegerParam(IndParamDef.ID_ValuesPerRow, null, 0, 5, 5, "12345678", null));
            // Values-per-row is added and then hidden at once, so it carries its set value without
            // appearing in the editor.
            pars[IndParamDef.ID_ValuesPerRow].HideParam = true;
            //

            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
            //

            IndComboItem[] items = new IndComboItem[] { 
                new IndComboItem( (int) PivotPeriodType.Default, PivotPeriodType.Default.GetEnumString()),
                new IndComboItem( (int) PivotPeriodType.Weekly, PivotPeriodType.Weekly.GetEnumString()),
                new IndComboItem( (int) PivotPeriodType.Monthly, PivotPeriodType.Monthly.GetEnumString()),
                new IndComboItem( (int) PivotPeriodType.Expiration, "Opt. Expiration"),
                new IndComboItem( (int) PivotPeriodType.Quarterly, PivotPeriodType.Quarterly.GetEnumString()),
                new IndComboItem( (int) PivotPeriodType.SemiYearly, "Semi-Yearly"),
                new IndComboItem( (int) PivotPeriodType.Yearly, PivotPeriodType.Yearly.GetEnumString()),
            };
            // Combo keys are PivotPeriodType values cast to int; most captions come from
            // GetEnumString, with custom text for Expiration and SemiYearly.
            pars.Add(IndParamDef.NewComboBoxParam(IndParamDef.ID_PivotPeriod, "Period", 0, items, true));
            pars.Add(IndParamDef.NewCheckBoxParam(IndParamDef.ID_PivotPeriodLabel, "Show Period on Labels", 0, false));
            pars.Add(IndParamDef.NewCheckBoxParam(IndParamDef.ID_PivotShowFuture, "Show In Future", 0, false));
            //

            AddPivotParams(pars, 0, "Pivot", true, false);
            // The second argument of each call is the pivnum that CalcPivot later receives for
            // that line.
            AddPivotParams(pars, 1, "Res 1", true, false);
            AddPivotParams(pars, 2, "Res 2", true, false);
            AddPivotParams(pars, 3, "Res 3", false, false);
            AddPivotParams(pars, 4, "Res 4", false, false);
            AddPivotParams(pars, 5, "Sup 1", true, false);
            AddPivotParams(pars, 6, "Sup 2", true, false);
            AddPivotParams(pars, 7, "Sup 3", false, false);
            AddPivotParams(pars, 8, "Sup 4", false, false);

            //
            this.ParamDefinitions = pars;

            //
            ValueToShow = null;
            ColorForValueToShow = null;

        }

        public override string LongNameWithParams
        {
            // The format swaps argument order: {1} is the header name and {0} the parameter
            // string, giving Name(params).
            get { return string.Format("{1}({0})", ParamsString() , CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            // The short name is a fixed tag with the same parameter string in parentheses.
            get { return string.Format("^MyP({0})", ParamsString()); }
        }
        /// <summary>
        /// Fills pline for one line number from the period before per; a pivnum outside 0–8 matches
        /// no case and leaves pline unchanged.
        /// </summary>
        protected override void CalcPivot(ref Ind_PivotPoints.PivotLine pline, int pivnum, int per)
        {
            // Period 0 has no earlier period to draw from, so pline is left as it came in.
            if (per == 0) return;
            // idx is the previous period; Math.Max only matters for a negative per, which is
            // clamped to period 0.
            int idx = Math.Max(per - 1, 0);
            //
            double Mean = (periods[idx].H + periods[idx].L + periods[idx].C) / 3;
            double Differ = periods[idx].H - periods[idx].L;

            switch (pivnum)
            {
                case 0:			// Pivot
                    pline.y = Mean;
                    pline.label = "P";
                    break;
                case 1:			// R1
                    // With the example, R1 = 2 × 100 − 90 = 110.
                    pline.y = 2 * Mean - periods[idx].L;
                    pline.label = "R1";
                    break;
                case 2:			// R2
                    // With the example, R2 = 100 + 20 = 120, and R3 and R4 below add 40 and 60,
                    // giving 140 and 160.
                    pline.y = Mean + Differ;
                    pline.label = "R2";
                    break;
                case 3:			// R3
                    pline.y = Mean + Differ * 2;
                    pline.label = "R3";
                    break;
                case 4:			// R4
                    pline.y = Mean + Differ * 3;
                    pline.label = "R4";
                    break;
                case 5:			// S1
                    // With the example, S1 = 2 × 100 − 110 = 90.
                    pline.y = 2 * Mean - periods[idx].H;
                    pline.label = "S1";
                    break;
                case 6:			// S2
                    // With the example, S2 = 100 − 20 = 80, and S3 and S4 below give 60 and 40.
                    pline.y = Mean - Differ;
                    pline.label = "S2";
                    break;
                case 7:			// S3
                    pline.y = Mean - Differ * 2;
                    pline.label = "S3";
                    break;
                case 8:			// S4
                    pline.y = Mean - Differ * 3;
                    pline.label = "S4";
                    break;
            }
        }

    }   //---
}
