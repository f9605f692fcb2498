/*
 * Computes three DeMark pivot levels (high, low, center) from the previous period's open, high,
 * low and close, using the pivot-line handling inherited from Ind_PivotPoints. The constructor
 * builds the parameters, including period choice and display options. CalcPivot is called per line
 * number: it picks a weighted sum according to whether the previous period closed above, below or
 * at its open, then derives that line's level from the sum. RegSessionOnly switches every input to
 * the regular-session fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_DeMarkPivots : Ind_PivotPoints, IIndicator
	{
		public static IndFileHeader CurrentIndFileHeaderREF { get
			{
				IndFileHeader hdr = new IndFileHeader();

				hdr.ID = "DeMarkPivots";
				hdr.Name = "DM Pivots";
				hdr.ShortName = "DM Pivots";
				hdr.Description = "DM Pivots - another pivot calculation, created by Thomas DeMark";
				hdr.CompiledType = typeof(Ind_DeMarkPivots);
				hdr.Version = new Version(1, 0, 0, 0);
				hdr.ValueNames = new List<string>() { "High", "Low" };
				return hdr;
			}
		}

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnMain; } }

		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		public Ind_DeMarkPivots() : base()
		{
			// Three lines, matching the pivnum cases 0, 1 and 2 in CalcPivot.
			NumberOfPivotLines = 3;
			IndParamCollection pars = new IndParamCollection();

			pars[100002].HideParam = true;
			pars[100003].HideParam = true;
			pars.Add(IndParamDef.NewIntegerParam(100005, null, 0, 2, 2, "12345678"));
			pars[100005].HideParam = true;
			pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			IndComboItem[] pers = new IndComboItem[]
			{
				new IndComboItem((int)PivotPeriodType.Daily, EnumUtil.GetEnumString(PivotPeriodType.Daily)),
				new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
				new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration"),

			};
			pars.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, pers, true));
			pars.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels"));
			pars.Add(IndParamDef.NewCheckBoxParam(100012, "Show In Future"));
			pars.Add(IndParamDef.NewCheckBoxParam(100013, "Only Regular Session", 0, true));

			// Indexes 2, 0 and 1 match the center, high and low cases in CalcPivot.
			AddPivotParams(pars, 2, "Center");
			AddPivotParams(pars, 0, "High");
			AddPivotParams(pars, 1, "Low");

			ParamDefinitions = pars;

			// No value slots are published for this indicator.
			ValueToShow = null;
			ColorForValueToShow = null;

		}


		public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
		public override string ShortNameWithParams { get { return String.Format("^^{0}({1})", "DMP", ParamsString()); } }

		/// <summary>
		/// pline is passed by ref so the level and label written here reach the caller.
		/// </summary>
		protected override void CalcPivot(ref  Ind_PivotPoints.PivotLine pline, int pivnum, int day) {

			int PreviousDay = this.PreviousDay;
			double Range = 0;
			if (RegSessionOnly == false){
				// Close counts as equal to open when they differ by less than a millionth of the
				// close, giving H+L+2C; a lower close gives H+2L+C and a higher one gives 2H+L+C.
				// For H=110, L=100, O=104, C=106 the close is higher, so Range = 220+100+106 =
				// 426.
				if (Math.Abs( RecalcedOffsets[PreviousDay].DayClose - RecalcedOffsets[PreviousDay].DayOpen) < RecalcedOffsets[PreviousDay].DayClose / 1000000)
					Range = RecalcedOffsets[PreviousDay].DayHigh + RecalcedOffsets[PreviousDay].DayLow + RecalcedOffsets[PreviousDay].DayClose*2;
				else if (RecalcedOffsets[PreviousDay].DayClose < RecalcedOffsets[PreviousDay].DayOpen)
					Range = RecalcedOffsets[PreviousDay].DayHigh + RecalcedOffsets[PreviousDay].DayLow*2 + RecalcedOffsets[PreviousDay].DayClose;
				else
					Range = RecalcedOffsets[PreviousDay].DayHigh*2 + RecalcedOffsets[PreviousDay].DayLow + RecalcedOffsets[PreviousDay].DayClose;
			}else{
				// Same three-way choice, using the regular-session open, high, low and close.
				if (Math.Abs(RecalcedOffsets[PreviousDay].DayCloseRegSession - RecalcedOffsets[PreviousDay].DayOpenRegSession) < RecalcedOffsets[PreviousDay].DayCloseRegSession / 1000000)
					Range = RecalcedOffsets[PreviousDay].DayHighRegSession + RecalcedOffsets[PreviousDay].DayLowRegSession + RecalcedOffsets[PreviousDay].DayCloseRegSession * 2;
				else if (RecalcedOffsets[PreviousDay].DayCloseRegSession < RecalcedOffsets[PreviousDay].DayOpenRegSession)
					Range = RecalcedOffsets[PreviousDay].DayHighRegSession + RecalcedOffsets[PreviousDay].DayLowRegSession * 2 + RecalcedOffsets[PreviousDay].DayCloseRegSession;
				else
					Range = RecalcedOffsets[PreviousDay].DayHighRegSession * 2 + RecalcedOffsets[PreviousDay].DayLowRegSession + RecalcedOffsets[PreviousDay].DayCloseRegSession;
			}
			
			// Kept so that a change made by this call can be detected.
			double old = pline.y;
			switch (pivnum) {

				case 0:
					// High line is half the sum minus the low: 426/2 - 100 = 113 in the example
					// above.
					if (RegSessionOnly == false) pline.y = Range / 2 - RecalcedOffsets[PreviousDay].DayLow;
					else pline.y = Range / 2 - RecalcedOffsets[PreviousDay].DayLowRegSession;
					pline.label = "DMH";
					break;

				case 1:
					// Low line is half the sum minus the high: 213 - 110 = 103.
					if (RegSessionOnly == false) pline.y = Range / 2 - RecalcedOffsets[PreviousDay].DayHigh;
					else pline.y = Range / 2 - RecalcedOffsets[PreviousDay].DayHighRegSession;
					pline.label = "DML";
					break;

				case 2:
					// Center is a quarter of the sum: 426/4 = 106.5.
					pline.y = Range / 4;
					pline.label = "DMC";
					break;


			}

			// Set to 1 only when the level differs from its previous value; it is not cleared
			// here.
			if (pline.y != old)
				SetXClipPoint = 1;
		}
	}
}
