/*
 * Draws Woodies pivot lines: a pivot of (prior high + prior low + 2 × current open) / 4, plus four
 * resistance and four support levels derived from it and the prior range. Both classes rely on
 * their base pivot classes for period detection, line storage and drawing, and override only the
 * constructor, the names and CalcPivot. The base classes call CalcPivot once per line index 0 to 8
 * with a period index. Ind_WoodiesPivots reads per-day highs, lows, opens and closes from
 * RecalcedOffsets, and can use regular-session figures. Ind_WoodiesPivotsHist reads H, L and O
 * from its periods list and offers longer period choices.
 */
namespace PRIRONOR.Charting
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Steema.TeeChart;
	using Steema.TeeChart.Drawing;
	using Steema.TeeChart.Styles;
	using PRIRONOR.Util;
	using PRIRONOR.Shared;
	/// <summary>Woodies Pivots</summary>
	[Serializable]
	public class Ind_WoodiesPivots : Ind_PivotPoints, IIndicator
	{
		static public IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader h = new IndFileHeader();
				h.ID = "WoodiesPivots";
				h.Name = "Woodies Pivots";
				h.ShortName = "Woodies Pivots";
				h.CompiledType = typeof(Ind_WoodiesPivots);
				h.Version = new Version(1, 0, 0, 0);
				h.Description = "Woodies'\u00a0Pivots - Very similar to the standard Pivot Points. The difference is that the initial Pivot Point is defined as the average of the high, low of the previous day and double the opening price of current day (H+L+O+O)/4.";
				h.ValueNames = new List<string> { "Pivot" };
				h.ValueNames.Add("R1");
				h.ValueNames.Add("R2");
				h.ValueNames.Add("R3");
				h.ValueNames.Add("R4");
				h.ValueNames.Add("S1");
				h.ValueNames.Add("S2");
				h.ValueNames.Add("S3");
				h.ValueNames.Add("S4");
				return h;
			}
		}

		static public IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnlyOnMain;
			}
		}

		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		/// <summary>
		/// NumberOfPivotLines must be 9 to match the nine cases in CalcPivot and the nine
		/// AddPivotParams calls, which map index 0 to the pivot, 1 to 4 to resistances and 5 to 8
		/// to supports.
		/// </summary>
		public Ind_WoodiesPivots()
		{
			NumberOfPivotLines = 9;
			IndParamCollection pc = new IndParamCollection();
			pc[100002].HideParam = true; // this is 'Pivot Shadow color', don't need it separately
			pc[100003].HideParam = true; // this is 'Pivot Shadow thickness', don't need it separately
			// This adds an unnamed integer parameter ranged 0 to 5 with default 5, and the next
			// line hides it.
			pc.Add(PRIRONOR.Charting.IndParamDef.NewIntegerParam(100005, null, 0d, 5d, 5.0, "12345678"));
			pc[100005].HideParam = true; // this is 'Pivot Shadow Connection Style', don't need it separately
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			// Combo values are the PivotPeriodType integers, so the parameter stores the enum
			// value rather than the list position.
			IndComboItem[] comboItems = {
					new IndComboItem((int)PivotPeriodType.Daily, EnumUtil.GetEnumString(PivotPeriodType.Daily)),
					new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
					new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
					new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration")
				};
			pc.Add(PRIRONOR.Charting.IndParamDef.NewComboBoxParam(100010, "Period", 0, comboItems, true));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));
			// This flag selects the regular-session fields in CalcPivot through RegSessionOnly.
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(100013, "Only Regular Session", 0, true));
			AddPivotParams(pc, 0, "Pivot", true, false);
			AddPivotParams(pc, 1, "Res 1", true, false);
			AddPivotParams(pc, 2, "Res 2", true, false);
			AddPivotParams(pc, 3, "Res 3", false, false);
			AddPivotParams(pc, 4, "Res 4", false, false);
			AddPivotParams(pc, 5, "Sup 1", true, false);
			AddPivotParams(pc, 6, "Sup 2", true, false);
			AddPivotParams(pc, 7, "Sup 3", false, false);
			AddPivotParams(pc, 8, "Sup 4", false, false);
			ParamDefinitions = pc;
			// No per-value display slots are set up here, unlike the line-style indicators.
			ValueToShow = null;
			ColorForValueToShow = null;
		}

		override public string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		override public string ShortNameWithParams
		{
			get
			{
				return String.Format("^WP({0})", ParamsString());
			}
		}

		// Calculate Woodies pivots
		override protected void CalcPivot(ref PivotLine pline, int pivnum, int day)
		{
			// PreviousDay is an inherited value that gives the index of the day whose high, low
			// and close feed the levels; day indexes the day being drawn.
			int prevday = (PreviousDay);

			double PP;
			if (!RegSessionOnly)
			{
				// When day is within RecalcedOffsets, its open is doubled. Past the end (for
				// example when lines are projected into the future), the previous day's close is
				// doubled instead. With prior high 110, low 100 and today's open 105, PP =
				// (110+100+210)/4 = 105.
				if (day < RecalcedOffsets.Length)
					PP = (RecalcedOffsets[prevday].DayHigh + RecalcedOffsets[prevday].DayLow + RecalcedOffsets[day].DayOpen * 2.0) / 4.0;
				else
					PP = (RecalcedOffsets[prevday].DayHigh + RecalcedOffsets[prevday].DayLow + RecalcedOffsets[prevday].DayClose * 2.0) / 4.0;
			}
			else
			{
				if (day < RecalcedOffsets.Length)
					PP = (RecalcedOffsets[prevday].DayHighRegSession + RecalcedOffsets[prevday].DayLowRegSession + RecalcedOffsets[day].DayOpenRegSession * 2.0) / 4.0;
				else
					PP = (RecalcedOffsets[prevday].DayHighRegSession + RecalcedOffsets[prevday].DayLowRegSession + RecalcedOffsets[prevday].DayCloseRegSession * 2.0) / 4.0;
			}

			// Keeps the previous level so that a change can be detected after the switch.
			double oldval = pline.y;
			
			// With PP 105, high 110 and low 100 (range 10), the levels are R1 110, R2 115, R3 120,
			// R4 130, S1 100, S2 95, S3 90 and S4 80. Any pivnum outside 0 to 8 leaves pline
			// untouched.
			switch (pivnum)
			{
				case 0: // pivot
					pline.y = PP;
					pline.label = "WP";
					break;
				case 1: // R1
					if (!RegSessionOnly)
						pline.y = 2.0 * PP - RecalcedOffsets[prevday].DayLow;
					else
						pline.y = 2.0 * PP - RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "WR1";
					break;
				case 2: // R2
					if (!RegSessionOnly)
						pline.y = PP + RecalcedOffsets[prevday].DayHigh - RecalcedOffsets[prevday].DayLow;
					else
						pline.y = PP + RecalcedOffsets[prevday].DayHighRegSession - RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "WR2";
					break;
				case 3: // R3
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[prevday].DayHigh + 2.0 * (PP - RecalcedOffsets[prevday].DayLow);
					else
						pline.y = RecalcedOffsets[prevday].DayHighRegSession + 2.0 * (PP - RecalcedOffsets[prevday].DayLowRegSession);
					pline.label = "WR3";
					break;
				case 4: // R4
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[prevday].DayHigh + 2.0 * (PP - RecalcedOffsets[prevday].DayLow) + RecalcedOffsets[prevday].DayHigh - RecalcedOffsets[prevday].DayLow;
					else
						pline.y = RecalcedOffsets[prevday].DayHighRegSession + 2.0 * (PP - RecalcedOffsets[prevday].DayLowRegSession) + RecalcedOffsets[prevday].DayHighRegSession - RecalcedOffsets[prevday].DayLowRegSession;
					pline.label = "WR4";
					break;
				case 5: // S1
					if (!RegSessionOnly)
						pline.y = 2.0 * PP - RecalcedOffsets[prevday].DayHigh;
					else
						pline.y = 2.0 * PP - RecalcedOffsets[prevday].DayHighRegSession;
					pline.label = "WS1";
					break;
				case 6: // S2
					if (!RegSessionOnly)
						pline.y = PP - (RecalcedOffsets[prevday].DayHigh - RecalcedOffsets[prevday].DayLow);
					else
						pline.y = PP - (RecalcedOffsets[prevday].DayHighRegSession - RecalcedOffsets[prevday].DayLowRegSession);
					pline.label = "WS2";
					break;
				case 7: // S3
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[prevday].DayLow - 2.0 * (RecalcedOffsets[prevday].DayHigh - PP);
					else
						pline.y = RecalcedOffsets[prevday].DayLowRegSession - 2.0 * (RecalcedOffsets[prevday].DayHighRegSession - PP);
					pline.label = "WS3";
					break;
				case 8: // S4
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[prevday].DayLow - 2.0 * (RecalcedOffsets[prevday].DayHigh - PP) - (RecalcedOffsets[prevday].DayHigh - RecalcedOffsets[prevday].DayLow);
					else
						pline.y = RecalcedOffsets[prevday].DayLowRegSession - 2.0 * (RecalcedOffsets[prevday].DayHighRegSession - PP) - (RecalcedOffsets[prevday].DayHighRegSession - RecalcedOffsets[prevday].DayLowRegSession);
					pline.label = "WS4";
					break;
			}

			// SetXClipPoint is set to 1.0 only when this call changed the level.
			if (pline.y != oldval)
				SetXClipPoint = 1.0;
		} // calc
	}

	/// <summary>Woodies Pivots for Historical Periods</summary>
	[Serializable]
	public class Ind_WoodiesPivotsHist : Ind_PivotPointsHist, IIndicator
	{
		static public IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader h = new IndFileHeader();
				h.ID = "WoodiesPivotsHist";
				h.Name = "Woodies Pivots";
				h.ShortName = "Woodies Pivots";
				h.CompiledType = typeof(Ind_WoodiesPivotsHist);
				h.Version = new Version(1, 0, 0, 0);
				h.Description = "Woodies'\u00a0Pivots - Very similar to the standard Pivot Points. The difference is that the initial Pivot Point is defined as the average of the high, low of the previous day and double the opening price of current day (H+L+O+O)/4.";
				h.ValueNames = new List<string> { "Pivot" };
				h.ValueNames.Add("R1");
				h.ValueNames.Add("R2");
				h.ValueNames.Add("R3");
				h.ValueNames.Add("R4");
				h.ValueNames.Add("S1");
				h.ValueNames.Add("S2");
				h.ValueNames.Add("S3");
				h.ValueNames.Add("S4");
				return h;
			}
		}

		static public IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnlyOnMain;
			}
		}

		public override Type GetParamEditorType()
		{
			return typeof(Editor_PivotPoints);
		}

		/// <summary>
		/// Same layout as Ind_WoodiesPivots except for the wider period list and the missing Only
		/// Regular Session parameter, so this class always uses plain highs and lows.
		/// </summary>
		public Ind_WoodiesPivotsHist()
		{
			NumberOfPivotLines = 9;
			IndParamCollection pc = new IndParamCollection();
			pc[100002].HideParam = true; // this is 'Pivot Shadow color', don't need it separately
			pc[100003].HideParam = true; // this is 'Pivot Shadow thickness', don't need it separately
			pc.Add(PRIRONOR.Charting.IndParamDef.NewIntegerParam(100005, null, 0d, 5d, 5.0, "12345678"));
			pc[100005].HideParam = true; // this is 'Pivot Shadow Connection Style', don't need it separately
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			// Adds Quarterly, Semi-Yearly and Yearly, and starts with Default where the other
			// class starts with Daily.
			IndComboItem[] comboItems = {
					new IndComboItem((int)PivotPeriodType.Default, EnumUtil.GetEnumString(PivotPeriodType.Default)),
					new IndComboItem((int)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
					new IndComboItem((int)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
					new IndComboItem((int)PivotPeriodType.Expiration, "Opt. Expiration"),
					new IndComboItem((int)PivotPeriodType.Quarterly, EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
					new IndComboItem((int)PivotPeriodType.SemiYearly, "Semi-Yearly"),
					new IndComboItem((int)PivotPeriodType.Yearly, EnumUtil.GetEnumString(PivotPeriodType.Yearly)),
				};
			pc.Add(PRIRONOR.Charting.IndParamDef.NewComboBoxParam(100010, "Period", 0, comboItems, true));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));
			AddPivotParams(pc, 0, "Pivot", true, false);
			AddPivotParams(pc, 1, "Res 1", true, false);
			AddPivotParams(pc, 2, "Res 2", true, false);
			AddPivotParams(pc, 3, "Res 3", false, false);
			AddPivotParams(pc, 4, "Res 4", false, false);
			AddPivotParams(pc, 5, "Sup 1", true, false);
			AddPivotParams(pc, 6, "Sup 2", true, false);
			AddPivotParams(pc, 7, "Sup 3", false, false);
			AddPivotParams(pc, 8, "Sup 4", false, false);
			ParamDefinitions = pc;
			ValueToShow = null;
			ColorForValueToShow = null;
		}

		override public string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		override public string ShortNameWithParams
		{
			get
			{
				return String.Format("^WP({0})", ParamsString());
			}
		}

		// Calculate Woodies pivots
		override protected void CalcPivot(ref Ind_PivotPoints.PivotLine pline, int pivnum, int per)
		{
			// The first period has no earlier period to take a high and low from, so its lines are
			// left unchanged.
			if (per == 0) return;

			int prevPer = Math.Max(per - 1, 0);

			// Here the current period's open is always doubled, with no fallback to a close. Prior
			// H 110, L 100 and open 105 give PP 105.
			double PP = (this.periods[prevPer].H + this.periods[prevPer].L + this.periods[per].O * 2.0) / 4.0;
			// The formulas match the per-day class with H and L taken from the previous period, so
			// the same example gives R1 110 through S4 80.
			switch (pivnum)
			{
				case 0: // pivot
					pline.y = PP;
					pline.label = "WP";
					break;
				case 1: // R1
					pline.y = 2.0 * PP - this.periods[prevPer].L;
					pline.label = "WR1";
					break;
				case 2: // R2
					pline.y = PP + this.periods[prevPer].H - this.periods[prevPer].L;
					pline.label = "WR2";
					break;
				case 3: // R3
					pline.y = this.periods[prevPer].H + 2.0 * (PP - this.periods[prevPer].L);
					pline.label = "WR3";
					break;
				case 4: // R4
					pline.y = this.periods[prevPer].H + 2.0 * (PP - this.periods[prevPer].L) + this.periods[prevPer].H - this.periods[prevPer].L;
					pline.label = "WR4";
					break;
				case 5: // S1
					pline.y = 2.0 * PP - this.periods[prevPer].H;
					pline.label = "WS1";
					break;
				case 6: // S2
					pline.y = PP - (this.periods[prevPer].H - this.periods[prevPer].L);
					pline.label = "WS2";
					break;
				case 7: // S3
					pline.y = this.periods[prevPer].L - 2.0 * (this.periods[prevPer].H - PP);
					pline.label = "WS3";
					break;
				case 8: // S4
					pline.y = this.periods[prevPer].L - 2.0 * (this.periods[prevPer].H - PP) - (this.periods[prevPer].H - this.periods[prevPer].L);
					pline.label = "WS4";
					break;
			}
		}


	} // WoodiesPiv
}
