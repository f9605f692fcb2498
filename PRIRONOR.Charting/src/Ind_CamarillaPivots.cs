/*
 * Supplies Camarilla pivot levels to the Ind_PivotPoints machinery. The constructor declares
 * thirteen lines and their parameters. CalcPivot is called with a line and its number from 0 to
 * 12, and sets that line's price and label from the high, low and close held in RecalcedOffsets
 * for PreviousDay. With Only Regular Session on, the regular-session high, low and close are used
 * instead. The levels are the typical price plus the close shifted up or down by 1.1 times the
 * range divided by 12, 6, 4 or 2, with two further levels per side built from those.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Camarilla Pivot Point Indicator
	/// Sub Indicator of Indicator Class
	/// </summary>
	[Serializable]
	public class Ind_CamarillaPivots : Ind_PivotPoints, IIndicator
	{
		/// <summary>
		/// Hides the base header so this class reports its own ID and thirteen value names. The
		/// names follow pivot numbering: ValueNames[n] names the line CalcPivot fills for pivnum n.
		/// </summary>
		public static new IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				var H = new IndFileHeader
				{
					ID = "CamarillaPivots",
					Name = "Camarilla Pivots",
					ShortName = "Camarilla Pivots",
					CompiledType = typeof(Ind_CamarillaPivots),
					Version = new Version(1, 0, 0, 0),
					Description = "Camarilla Pivots - another pivot system, developed by Nick Stott.",
					MoreInfoURL = "http://www.mypivots.com/dictionary/definition/42/camarilla-pivot-points"
				};

				H.ValueNames = new List<String> { "Pivot", "H3", "L3", "H4", "L4", "H1", "L1", "H2", "L2", "H5", "L5", "H6", "L6" };

				return H;
			}
		}

		public static new IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnlyOnMain; }
		}

		public override Type GetParamEditorType()
		{
			// Reuses the shared pivot points editor.
			return typeof(Editor_PivotPoints);
		}

		public Ind_CamarillaPivots()
		{
			// Must match the thirteen pivnum cases in CalcPivot and the thirteen value names.
			NumberOfPivotLines = 13;
			IndParamCollection Params = new IndParamCollection();

			// Entries 100002, 100003 and 100005 are hidden from the parameter grid.
			Params[100002].HideParam = true;
			Params[100003].HideParam = true;
			Params.Add(IndParamDef.NewIntegerParam(100005, null, 0, 5, 5)); // Hide this so it doesnt show graphically in the Grid
			Params[100005].HideParam = true;

			Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Set", 0, true));
			Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 1, false));
			Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			// Offers the Daily, Weekly and Monthly values of PivotPeriodType plus an item with the
			// raw value 6.
			IndComboItem[] Items = new IndComboItem[]{
				new IndComboItem((Int32)PivotPeriodType.Daily, EnumUtil.GetEnumString(PivotPeriodType.Daily)),
				new IndComboItem((Int32)PivotPeriodType.Weekly, EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
				new IndComboItem((Int32)PivotPeriodType.Monthly, EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem(6, "Opt. Expiration")
			};
			Params.Add(IndParamDef.NewComboBoxParam(100010, "Period", 0, Items, true));
			Params.Add(IndParamDef.NewCheckBoxParam(100011, "Show Period on Labels", 0, false));
			Params.Add(IndParamDef.NewCheckBoxParam(100012, "Show In Future", 0, false));
			Params.Add(IndParamDef.NewCheckBoxParam(100013, "Only Regular Session", 0, true));
			// Groups are added in display order, which differs from pivot numbering. Each call
			// passes its pivot number, e.g. H1 with 5, matching case 5 in CalcPivot, so the
			// number, not the call order, ties a group to its level.
			AddPivotParams(Params, 0, "Pivot");
			AddPivotParams(Params, 5, "H1", false, false);
			AddPivotParams(Params, 6, "L1", false, false);
			AddPivotParams(Params, 7, "H2", false, false);
			AddPivotParams(Params, 8, "L2", false, false);
			AddPivotParams(Params, 1, "H3");
			AddPivotParams(Params, 2, "L3");
			AddPivotParams(Params, 3, "H4", false, false);
			AddPivotParams(Params, 4, "L4", false, false);
			AddPivotParams(Params, 9, "H5");
			AddPivotParams(Params, 10, "L5");
			AddPivotParams(Params, 11, "H6", false, false);
			AddPivotParams(Params, 12, "L6", false, false);

			ParamDefinitions = Params;
			ValueToShow = null;
			ColorForValueToShow = null;
		}

		public override String LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
		public override String ShortNameWithParams { get { return String.Format("^^CP({0})", ParamsString()); } }

		protected override void CalcPivot(ref PivotLine pline, Int32 pivnum, Int32 day)
		{
			// For example, with close 100, high 104 and low 96 the range is 8 and 1.1 × range is
			// 8.8. That gives a pivot of 100, H1 100.733, H2 101.467, H3 102.2, H4 104.4, L1
			// 99.267, L2 98.533, L3 97.8 and L4 95.6.
			Int32 tday = PreviousDay;
			Double hlc3 = (RecalcedOffsets[tday].DayHigh + RecalcedOffsets[tday].DayLow + RecalcedOffsets[tday].DayClose) / 3.0;
			// The typical price of the whole period is replaced by the regular-session one when
			// RegSessionOnly is set.
			if (RegSessionOnly)
				hlc3 = (RecalcedOffsets[tday].DayHighRegSession + RecalcedOffsets[tday].DayLowRegSession + RecalcedOffsets[tday].DayCloseRegSession) / 3.0;
			// The incoming value is kept to tell whether this call moved the level.
			Double prev = pline.y;

			switch (pivnum)
			{
				case 0:
					pline.y = (hlc3);
					pline.label = "CP";
					break;
				case 1: // H3
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 4.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 4.0;
					pline.label = "CH3";
					break;
				case 2: // L3
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 4.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 4.0;
					pline.label = "CL3";
					break;
				case 3: // H4
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 2.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 2.0;
					pline.label = "CH4";
					break;
				case 4: // L4
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 2.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 2.0;
					pline.label = "CL4";
					break;
				case 5: // H1
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 12.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 12.0;
					pline.label = "CH1";
					break;
				case 6: // L1
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 12.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 12.0;
					pline.label = "CL1";
					break;
				case 7: // H2
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 6.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 6.0;
					pline.label = "CH2";
					break;
				case 8: // L2
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 6.0;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 6.0;
					pline.label = "CL2";
					break;
				// H5 steps beyond the close + 1.1 × range / 2 level by 1.168 times its gap to the
				// close + 1.1 × range / 4 level. With the example figures that is 104.4 + 1.168 ×
				// 2.2 = 106.97.
				case 9: // H5
					if (!RegSessionOnly)
					{
						Double H5 = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 2.0;
						Double H4 = RecalcedOffsets[tday].DayClose + (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 4.0;
						pline.y = H5 + 1.168 * (H5 - H4);
						pline.label = "CH5";
					}
					else
					{
						Double H5 = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 2.0;
						Double H4 = RecalcedOffsets[tday].DayCloseRegSession + (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 4.0;
						pline.y = H5 + 1.168 * (H5 - H4);
						pline.label = "CH5";
					}
					break;
				// Mirror of H5 below the close: 95.6 − 1.168 × 2.2 = 93.03 with the example
				// figures.
				case 10: // L5
					if (!RegSessionOnly)
					{
						Double L5 = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 2.0;
						Double L4 = RecalcedOffsets[tday].DayClose - (RecalcedOffsets[tday].DayHigh - RecalcedOffsets[tday].DayLow) * 1.1 / 4.0;
						pline.y = L5 - 1.168 * (L4 - L5);
						pline.label = "CL5";
					}
					else
					{
						Double L5 = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 2.0;
						Double L4 = RecalcedOffsets[tday].DayCloseRegSession - (RecalcedOffsets[tday].DayHighRegSession - RecalcedOffsets[tday].DayLowRegSession) * 1.1 / 4.0;
						pline.y = L5 - 1.168 * (L4 - L5);
						pline.label = "CL5";
					}
					break;
				// H6 scales the close by high over low: 100 × 104 / 96 = 108.33 with the example
				// figures.
				case 11: // H6
					if (!RegSessionOnly)
						pline.y = RecalcedOffsets[tday].DayClose * RecalcedOffsets[tday].DayHigh / RecalcedOffsets[tday].DayLow;
					else
						pline.y = RecalcedOffsets[tday].DayCloseRegSession * RecalcedOffsets[tday].DayHighRegSession / RecalcedOffsets[tday].DayLowRegSession;
					pline.label = "CH6";
					break;
				// L6 reflects the H6 value about the close: 2 × 100 − 108.33 = 91.67.
				case 12: // L6
					if (!RegSessionOnly)
					{
						pline.y = RecalcedOffsets[tday].DayClose * RecalcedOffsets[tday].DayHigh / RecalcedOffsets[tday].DayLow;
						pline.y = 2 * RecalcedOffsets[tday].DayClose - pline.y;
					}
					else
					{
						pline.y = RecalcedOffsets[tday].DayCloseRegSession * RecalcedOffsets[tday].DayHighRegSession / RecalcedOffsets[tday].DayLowRegSession;
						pline.y = 2 * RecalcedOffsets[tday].DayCloseRegSession - pline.y;
					}
					pline.label = "CL6";
					break;
			}
			// SetXClipPoint is touched only when the level changed, so repeated calls with the
			// same data leave it as it was.
			if (pline.y != prev)
				SetXClipPoint = 1.0;
		}
	}
}
