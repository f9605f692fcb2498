/*
 * Builds horizontal marker lines, such as session open/close, highs/lows, VWAP bands and
 * short-sale restriction, each switched on by its own checkbox. For every selected line type,
 * Recalculate allocates one HLine per trading day. It sets each day's left and right x bounds from
 * PassedOffsets and passes the HLine by reference to the virtual CalcHorizLine. The lines are kept
 * in a jagged array indexed by line type, then by day. On a full recalc every day is rebuilt, or
 * only the last day when "Show Only Last Day" is set; incremental calls restart at the last day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Tools;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using System.Globalization;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_Marker : Indicator 
	{
		/// <summary>
		/// Values match the IDs in HLineValues. Adding one to ID_WhichBase or ID_WhichColor gives
		/// its parameter IDs; for example, VWAP = 14 uses checkbox 24 and style 64.
		/// </summary>
		public enum HLINEValue
		{
			AbsoluteValue = 0,
			Open = 1,
			Close = 2,
			Last = 3,
			High = 4,
			Low = 5,
			PrevOpen = 6,
			PrevClose = 7,
			PrevHigh = 8,
			PrevLow = 9,
			High52 = 10,
			Low52 = 11,
			HLAvg = 12,
			PrevHLAvg = 13,
			VWAP = 14,
			VWAPplusMDP = 15,
			VWAPminusMDP = 16,
			VWAPplusPrevMDP = 17,
			VWAPminusPrevMDP = 18,
			SSR = 19,
			PreHigh = 20,
			PreLow = 21,
			PostHigh = 22, 
			PostLow = 23,
        };


		/// <summary>
		/// Per-line checkboxes use ID_WhichBase + line type (11–32) and styles use ID_WhichColor +
		/// line type (51–72), so neither range overlaps the fixed IDs.
		/// </summary>
		public const int ID_ShowLastDayOnly = 1;
		public const int ID_ShowLineLabels = 2;
		public const int ID_ShowLinePrices = 3;
		public const int ID_RegSession = 6;
		public const int ID_PrevCloseComputed = 7;
		public const int ID_Misc = 8;
		public const int ID_WhichBase = 10;
		public const int ID_WhichColor = 50;

		private Indicator.TraceValue CachedResult;
		private bool RegSession;
		private bool UsePrevClose;
		private double CandleInterval;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeaderTemp = new IndFileHeader();
				IndFileHeaderTemp.ID = "Marker";
				IndFileHeaderTemp.Name = "Markers";
				IndFileHeaderTemp.ShortName = "Mark";
				IndFileHeaderTemp.CompiledType = typeof(Ind_Marker);
				IndFileHeaderTemp.Version = new Version(1,0,0,0);
				IndFileHeaderTemp.ValueNames = new List<string>{};
				IndFileHeaderTemp.CanBeUsedInPaintbar = false;
				return IndFileHeaderTemp;
			}
		}
		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain;}}
		[System.ComponentModel.Browsable(false), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }

		
		public double H52 = 0;
		public double L52 = 0;

		/// <summary>
		/// lines[type][day], which[type] and color[type] are sized 24, so line-type indices 1 to 23
		/// fit directly.
		/// </summary>
		protected HLine[][] lines = null;
		protected bool[] which = null;
		protected Color[] color = null;
		/// <summary>
		/// totalNumDays counts StartDay offsets. lastDayStart is the offset index where the day
		/// scan in Recalculate resumes.
		/// </summary>
		protected int totalNumDays = 0;
		protected int lastDayStart = 0;


		public Ind_Marker()
		{
			IndParamCollection NewParamDefinitions = new IndParamCollection();

			NewParamDefinitions[100003].DefaultValue.BooleanValue = false;

			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly, "Show Only Last Day", 0, true));
			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels, "Show Line Labels", 0, false));
			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_RegSession, "Reg. Session Values Only", 0, null));
			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices, "Show Line Prices", 0, false));
			NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_PrevCloseComputed, "Always Use Computed Value", 1, null));
			NewParamDefinitions.Add(IndParamDef.NewMiscParam(ID_Misc, 10));
			
			// Only line types 1 to 22 get a checkbox and a style parameter. Types without a text
			// in HLineValues would be skipped.
			for (int i = 1; i < 23;  i++)
			{
				string Desc = "";
				// Linear search by ID, because HLineValues is listed in display order rather than
				// ID order.
				for (int j = 0; j < HLineValues.Length; j ++)
				{
					if (HLineValues[j].ID == i)
					{
						Desc = HLineValues[j].Text;
						break;
					}
				}

				if (String.IsNullOrEmpty(Desc))
					continue;

				NewParamDefinitions.Add(IndParamDef.NewCheckBoxParam(ID_WhichBase + i, Desc, 0, null));
				NewParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_WhichColor + i, "---", MTUtil.MTEmptyColor, 0, DashStyle.Solid, false));
			}


			base.ParamDefinitions = NewParamDefinitions;
		}

		
		private string ShortDesc(HLINEValue val)
		{
			return "Mrks";
		}

		public override string LongNameWithParams
		{
			get { return "Markers";}
		}

		public override string ShortNameWithParams
		{
			get { return "Mrks";}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			return "";
		}

		/// <summary>
		/// Allocates per-type storage and reads which line types are switched on.
		/// </summary>
		protected override void SetValues()
		{
			lines = new Ind_Marker.HLine[24][];
			which = new bool[24];
			color = new Color[24];
			

			for (int i = 1; i < 23; i++)
			{
				which[i] = ParamValues[ID_WhichBase + i].IntValue != 0;
			}
		}

		static private IndComboItem[] HLineValues = new IndComboItem[]{new IndComboItem(1, "Open"),
															new IndComboItem(2, "Close"),
															new IndComboItem(3, "Last"),
															new IndComboItem(4, "High"),
															new IndComboItem(5, "Low"),
															new IndComboItem(6, "Prev. Open"),
															new IndComboItem(7, "Prev. Close"),
															new IndComboItem(8, "Prev. High"),
															new IndComboItem(9, "Prev. Low"),
															new IndComboItem(20, "PreMarket High"),
															new IndComboItem(21, "PreMarket Low"),
															new IndComboItem(22, "PostMarket High (shows next session)"),
															new IndComboItem(23, "PostMarket Low (shows next session)"),
															new IndComboItem(10, "52w High"),
															new IndComboItem(11, "52w Low"),
															new IndComboItem(12, "(H+L)/2"),
															new IndComboItem(13, "(Prev.H+Prev.L)/2"),
															new IndComboItem(14, "VWAP"),
															new IndComboItem(15, "VWAP+MDP"),
															new IndComboItem(16, "VWAP-MDP"),
															new IndComboItem(17, "VWAP+Prev.Day MDP"),
															new IndComboItem(18, "VWAP-Prev.Day MDP"),
															new IndComboItem(19, "Short Sale Restr.")};


		/// <summary>
		/// Dropping the lines forces the next full recalc to reallocate the outer array.
		/// </summary>
		public override void ClearState()
		{
			lines = null;
		}

		protected override void RestoreState ()
		{

		}

		protected override void SaveState ()
		{

		}

		public override int BarsNeededForAccurateValue()
		{
			return -2;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
		}
		private double CacheXCoord = -1;
		private int CachedIndex = 0;
		private int CachedDay = -1;
		private object CacheLock = new object();

		public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			return null;
		}

		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
		{
			return false;
		}

		public override void DrawCustomOnOverlay(System.Drawing.Graphics g, Rectangle CRect)
		{

		}

		private double FontHeight = 0;

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
		}

		int numdays = 0;
		double lastvalue = 0.0;
		FontFamily FFamily = null;
		int FSize = 0;

		/// <summary>
		/// Hook that fills a day's line. It receives the line type, the day's HLine by reference,
		/// the offset index where the day starts, and whether x is time-based (interval other than
		/// 1).
		/// </summary>
		protected virtual void CalcHorizLine(int linetype, ref HLine pline, int day, bool TimeBased)
		{

		}

		/// <summary>
		/// Each enabled line type is handled independently. An exception is logged and the loop
		/// moves on to the next type.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			for (int d = 1; d < 23; d++)
			{
				if (which[d] == false)
					continue;

				int daynum = -1;
				int i = -1;

				try
				{
					CandleInterval = interval;
					RegSession = ParamValues[ID_RegSession].IntValue != 0;
					UsePrevClose = ParamValues[ID_PrevCloseComputed].IntValue != 0;
					bool LastDayOnly = ParamValues[ID_ShowLastDayOnly].IntValue != 0;
					if (FullRecalc)
					{
						CacheXCoord = -1;
						if (lines == null)
							lines = new Ind_Marker.HLine[24][];
						lastDayStart = 0;
						totalNumDays = 0;
						// Example: offsets [StartDay, -, EndDay, StartDay, EndDay] give
						// totalNumDays 2. With LastDayOnly, lastDayStart is 3 and daynum starts at
						// 1.
						for (i = 0; i < this.PassedOffsets.Length; i ++)
						{
							if (PassedOffsets[i].StartDay)
							{
								totalNumDays ++;
								if (LastDayOnly)
									lastDayStart = i;
							}
						}
						lines[d] = new HLine[totalNumDays];
						daynum = LastDayOnly ? totalNumDays - 1 : 0;
					}
					else
						daynum = totalNumDays - 1;


					numdays = totalNumDays;

					SetXClipPoint = 0;

					// The scan stops once daynum reaches the day count, so an extra EndDay cannot
					// index past the array.
					for (i = lastDayStart; i < this.PassedOffsets.Length && daynum < lines[d].Length; i ++)
					{
						if (PassedOffsets[i].StartDay)
						{
							lastDayStart = i;
							// With interval 1, x is in candle indices, so the bound sits 0.49
							// before the start candle. Otherwise it is ChartFrom divided by
							// 10,000.
							lines[d][daynum].xLeft = interval == 1 ? PassedOffsets[i].StartCandle - 0.49 : PassedOffsets[i].ChartFrom / 10000L;
							int p = Math.Max(i - 1, 0);
							CalcHorizLine(d, ref lines[d][daynum], i, interval != 1);

						}

						if (PassedOffsets[i].EndDay)
						{
							// Walks back from the EndDay offset. Candle-indexed charts skip
							// offsets whose EndCandle is 0, while time-based charts take the first
							// one. The day count advances only on EndDay.
							for (int j = i; j >= 0; j--)
							{
								lines[d][daynum].xRight = interval == 1 ? PassedOffsets[j].EndCandle + 0.49 : PassedOffsets[j].ChartTo / 10000L;
								if (interval != 1 || PassedOffsets[j].EndCandle != 0)
									break;
							}
							daynum ++;
						}
					}

				}
				catch (Exception e)
				{
					// The logged message includes the array length, the day number and the offset
					// index reached.
					string errMessage = null;
					
					if (lines == null)
						errMessage = "Recalculate: lines=null";
					else
						errMessage = string.Format("Recalculate: lines.Length={0}, DayNum={1}, day={2} Symbol", lines.Length, daynum, i);
					
					MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, errMessage));
				}
			}
		}

        /// <summary>
        /// One day's marker: its x bounds in chart x units, its price level and its label text.
        /// </summary>
        protected struct HLine
        {
            public double xLeft; 
            public double xRight; 
            public double y;
			public string label;
			public string Longest;

        };
    }

}
