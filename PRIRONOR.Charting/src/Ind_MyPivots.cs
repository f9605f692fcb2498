using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

//Always use the same namespace. Better to not change in for existing indicators, since its in the .mtp files.
namespace PRIRONOR.Charting
{
	/// <summary>
	/// Classic floor pivot points that reuse the pivot-point base class and its parameter editor,
	/// with nine lines from Pivot through R4 and S4.
	/// </summary>
	[Serializable]
	public class Ind_MyPivots : Ind_PivotPoints, IIndicator
	{
		// Parameter IDs: the hidden days-back count, the period settings, and the pivot lines
		// (offsets from the base class's checkbox and colour IDs).
		public const int ID_NumOfRecentDaysDep = IndParamDef.ID_ValuesPerRow;
		public const int ID_PivotPeriod = IndParamDef.ID_PivotPeriod;
		public const int ID_ShowPeriodOnLabel = IndParamDef.ID_PivotPeriodLabel;
		public const int ID_ShowInFuture = IndParamDef.ID_PivotShowFuture;
		public const int ID_P = 0, ID_R1 = 1, ID_R2 = 2, ID_R3 = 3, ID_R4 = 4, ID_S1 = 5, ID_S2 = 6, ID_S3 = 7, ID_S4 = 8;


		// Always override the following properties in the Main and REF class
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();
				ifh.ID = "MyPivots";
				ifh.Name = "MyPivots";
				ifh.ShortName = "MyPivots";
				ifh.CompiledType = typeof(Ind_MyPivots);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "MyPivots - classical Pivot Points";
				ifh.MoreInfoURL = "https://www.mypivots.com/investment-calculators/pivot-point-calculator";

				ifh.ValueNames = new List<string> { "Pivot", "R1", "R2", "R3", "R4", "S1", "S2", "S3", "S4" };

				return ifh;
			}
		}
		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnlyOnMain; }
		}

		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		// Indicators that can be precompiled must have a constructor taking no parameters, empty or otherwise.
		// This is essential for indicators needed for scans.
		// It is recommended to still follow the template for this constructor,
		// which doesn't call any other methods, since that is expected by the system.
		public Ind_MyPivots()
		{
			// Initialize and configure the parameters
			NumberOfPivotLines = 9;

			IndParamCollection parms = new IndParamCollection();
			// Parameters 100002 and 100003 are hidden from the editor and read before any Add
			// call, so the collection must already hold them when it is created.
			parms[100002].HideParam = true;
			parms[100003].HideParam = true;

			// Days-back setting fixed at 5 and hidden, since only period-based sets are offered
			// here.
			parms.Add(IndParamDef.NewIntegerParam(ID_NumOfRecentDaysDep, null, 0, 5, 5));
			parms[ID_NumOfRecentDaysDep].HideParam = true;

			parms.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			parms.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));

			parms.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));

			parms.Add(IndParamDef.NewComboBoxParam(ID_PivotPeriod, "Period", 0,
				new IndComboItem[]{ new IndComboItem((int)PivotPeriodType.Daily, EnumUtil.GetEnumString(PivotPeriodType.Daily)),
				new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
				new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration")}
				, true));

			parms.Add(IndParamDef.NewCheckBoxParam(ID_ShowPeriodOnLabel, "Show Period on Labels", 0, false));
			parms.Add(IndParamDef.NewCheckBoxParam(ID_ShowInFuture, "Show In Future", 0, false));

			AddPivotParams(parms, ID_P, "Pivot", true, false);
			AddPivotParams(parms, ID_R1, "Res 1", true, false);
			AddPivotParams(parms, ID_R2, "Res 2", true, false);
			AddPivotParams(parms, ID_R3, "Res 3", false, false);
			AddPivotParams(parms, ID_R4, "Res 4", false, false);

			AddPivotParams(parms, ID_S1, "Sup 1", true, false);
			AddPivotParams(parms, ID_S2, "Sup 2", true, false);
			AddPivotParams(parms, ID_S3, "Sup 3", false, false);
			AddPivotParams(parms, ID_S4, "Sup 4", false, false);

			// Set this the parameters used in the indicator. Then update the params references above (IDs)
			ParamDefinitions = parms;

			// Special values that can be shows as data tracker small label description, where the raw value itself is not interesting,
			// For example "Up or Down" or "On or Off". These can have additional types of data, described in a CustomLabel type closed class.
			// You want one item in ValueToShow for each label you want drawn on the chart.
			// These are typically initialized in the constructor (can also be initialized in SetValues)

			ValueToShow = null;
			ColorForValueToShow = null;
		}

		// Override sample. Good to always override it, so that there is info about the param values that were used to get the indicator, instead of just base.LongNameWithParams
		public override string LongNameWithParams
		{
			get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name) ; }
		}

		// The shortname is a compressed name like "MAx(O,9)" meaning maximum based on open (in the binded element) and 9 bars.
		// You should use this later to display in legends etc
		public override string ShortNameWithParams
		{
			get { return String.Format("^WP({0})", ParamsString()); }
		}

		// Calculates the value and label of one pivot line
		protected override void CalcPivot(ref PivotLine pline, int pivnum, int day)
		{
			// Each line comes from the reference day, not from the day being drawn.
			int preddayind = PreviousDay;	// index of the reference day, usually the day directly above in Recent/Last Set
											// and the day above of the the last displayed day in Historical

			// Calculate - based on the just position below the "lastday"

			double Pivot = (RecalcedOffsets[preddayind].DayHigh + RecalcedOffsets[preddayind].DayLow + RecalcedOffsets[preddayind].DayClose) / 3.0;
			double Range = (RecalcedOffsets[preddayind].DayHigh - RecalcedOffsets[preddayind].DayLow);
			double PrevY = pline.y;

			switch (pivnum)
			{
				case ID_P:
					pline.y = Pivot;
					pline.label = "P";
					break;
				case ID_R1:
					pline.y = 2 * Pivot - RecalcedOffsets[preddayind].DayLow;
					pline.label = "R1";
					break;
				case ID_R2:
					pline.y = Pivot + Range;
					pline.label = "R2";
					break;
				case ID_R3:
					pline.y = Pivot + Range * 2.0;
					pline.label = "R3";
					break;
				case ID_R4:
					pline.y = Pivot + Range * 3.0;
					pline.label = "R4";
					break;
				case ID_S1:
					pline.y = 2 * Pivot - RecalcedOffsets[preddayind].DayHigh;
					pline.label = "S1";
					break;
				case ID_S2:
					pline.y = Pivot - Range;
					pline.label = "S2";
					break;
				case ID_S3:
					pline.y = Pivot - Range * 2.0;
					pline.label = "S3";
					break;
				case ID_S4:
					pline.y = Pivot - Range * 3.0;
					pline.label = "S4";
					break;
			}
			// Any change of level sets the clip point so the line drawing goes on to the end and
			// is adjusted afterwards.
			if (pline.y != PrevY)
				SetXClipPoint = 1; // keep going to the end, then adjust 
		}
	}
}
