using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.StoredData;

using PRIRONOR.Util;
using Steema.TeeChart.Drawing;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_VWAPBands : Indicator
	{
		#region Charting required Code

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				return new IndFileHeader
				{
					ID = "VWAPBands",
					Name = "VWAP Bands",
					ShortName = "VWAPb",
					CompiledType = typeof(Ind_VWAPBands),
					Version = new System.Version(1, 0, 0, 0),
					Description = "Volume Weighted Average Price Bands - plots a VWAP and a band around it based on standard deviation.",
					ValueNames = new List<string>(new string[] { "Upper", "Lower", "Center" })
				};
			}
		}
		//Whether a given ColorValue ID refers to the color for an object in the padding. 
		public static bool IsColorIDREF(int ID)
		{
			return ID == ID_ShadeBand;
			
		}
		#endregion

		#region ParamsDefs

		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

		public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
		//*** Parameters***
		public const int ID_MinTrade = 1;
		public const int ID_MaxTrade = 2;
		public const int ID_StDev = 3;
		public const int ID_Width = 4;
		public const int ID_Diff = 7;
		public const int ID_ShadeBand = 5;
		public const int ID_ShowCenterLine = 6;
		public const int ID_RegHours = 8;

		public const int ID_ColorThickTop = 100200;		//colors need to be above 100,000
		public const int ID_ColorThickBot = 100201;
		public const int ID_ColorThickCent = 100203;
		#endregion

		State SavedState;
		State CurrentState;
		struct State
		{
			public double TotVP;            //Total Volume * Price (add to this)
			public double TotV;             //Total Volume (add to this)
			public int OffNum;              //Which offset (session) we are in, numbered from the left (bar 0)
			public double PrevVol;          //If the current candle has no volume, what was the last value
			public double PrevNonZero;
		}

		FIFOQueue SavedBuffer;
		FIFOQueue Buffer;

		bool showCenterLine;
		bool showAsBand;

		Steema.TeeChart.Styles.HighLow TheSeries;
		Steema.TeeChart.Styles.FastLine CenterSeries;

		int MinTrade;
		int MaxTrade;
		bool RegOnly;
		int StDev;
		double Width;
		bool Diff;

		public Ind_VWAPBands()
		{
			IndParamCollection IPC = new IndParamCollection();
			IPC.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0, 1000000, 0, 100, "12345678"));
			IPC.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0, 1000000, 0, 100, "12345678"));
			IPC.Add(IndParamDef.NewIntegerSpinParam(ID_StDev, "StDev. Period", 1, 5000, 14, 1, "12345678"));
			IPC.Add(IndParamDef.NewCheckBoxParam(ID_Diff, "StDev. on Dist. from Close", 1, true));
			IPC.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0, 20, 1, 0.1, "12345678"));
			IPC.Add(IndParamDef.NewCheckBoxParam(ID_RegHours, "Only for Regular Hours", 0, true));
			IPC.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));
			IPC.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", System.Drawing.Color.Empty, 30, true, false));
			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
			IPC.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
			
			ParamDefinitions = IPC;

			SeriesTypeList.Add(IndSeriesTypes.Band);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[3];
			ColorForValueToShow = new int[3];

			//Always add tick data
			NeedsTickData = true;


			//Indicator can have any number of Series, specific colors, etc
			//All you need to do is override some methods, and use the defaults for everything else.
			//They do pretty much what you would hope
		}
		//**************************** Parameters **************************//
		//Specific to this Indicator, so defined here, but all params should end up in the params string at some point
		//**********************************************************************//

		public override string LongNameWithParams
		{
			get
			{
				int regHours = ParamValues[ID_RegHours].IntValue;
				if (regHours == 0)
					return $"{CurrentIndFileHeaderREF.Name}({ParamsString()})";
				else
					return $"{CurrentIndFileHeaderREF.Name}({ParamsString()},reg)";
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				int filterMin = ParamValues[ID_MinTrade].IntValue;
				int filterMax = ParamValues[ID_MaxTrade].IntValue;
				// Only flagged when both limits are set; a MaxTrade of 0 means no upper limit.
				if (filterMin > filterMax && filterMax > 0)
					return $"^^{CurrentIndFileHeaderREF.ShortName}(ERROR)";
				else
					return $"^^{CurrentIndFileHeaderREF.ShortName}({ParamsString()})";
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			int filterMin = ParamValues[ID_MinTrade].IntValue;
			int filterMax = ParamValues[ID_MaxTrade].IntValue;
			string grp;
			// Zero on either side means that side is unbounded; both zero means every trade size
			// is used.
			if (filterMin == 0 && filterMax != 0)
				grp = $"<={filterMax}";
			else if (filterMax == 0 && filterMin != 0)
				grp = $">={filterMin}";
			else if (filterMax != 0 && filterMin != 0)
				grp = $"{filterMin}-{filterMax}";
			else
				grp = "all";
			return $"{grp},{ParamValues[ID_StDev].IntValue},{ParamValues[ID_Width].FloatValue.ToString("##0.###", culture)}";
		}

		//This gets called precisely when we need it, before recalculating
		protected override void SetValues()
		{
			MinTrade = ParamValues[ID_MinTrade].IntValue;
			MaxTrade = ParamValues[ID_MaxTrade].IntValue;
			RegOnly = ParamValues[ID_RegHours].IntValue != 0;
			Diff = ParamValues[ID_Diff].IntValue != 0;
			StDev = ParamValues[ID_StDev].IntValue;
			Width = ParamValues[ID_Width].FloatValue;
			showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
			showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;
			//ID line, ID stl, col shad
			TheSeries = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
			CenterSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
			SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand, false);
			SetColorThicknessStyle(CenterSeries, ID_ColorThickCent, false);
			CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
		}

		public override void ClearState()
		{
			CurrentState.TotVP = 0;
			CurrentState.TotV = 0;
			CurrentState.OffNum = 0;
			CurrentState.PrevVol = 0;
			CurrentState.PrevNonZero = 0;
			// Buffers are sized from StDev, so SetValues must run before ClearState.
			Buffer = new FIFOQueue(StDev);
			SavedBuffer = new FIFOQueue(StDev);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedBuffer.CopyTo(Buffer);
		}
		protected override void SaveState()
		{
			SavedState = CurrentState;
			Buffer.CopyTo(SavedBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			return ParamValues[ID_StDev].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (!onCandle)
			{
				// Off-candle calls give back the series index slot so later points stay aligned
				// with candles.
				seriesIndex--;
				return;
			}
			bool useTick = true;
			if (Intraday)
			{	//tickdetail must be true for this indicator to be plotted
				if (VTicks == null)
					return;

				// Advance past every offset whose range ends at or before this candle; candle
				// timestamps are milliseconds, so they are scaled to ticks before comparing with
				// ChartTo.
				while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * TimeSpan.TicksPerMillisecond >= PassedOffsets[CurrentState.OffNum].ChartTo)
				{
					CurrentState.OffNum++;
					//See if we have to reset due to a new day start
					if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
					{
						CurrentState.TotVP = 0;
						CurrentState.TotV = 0;
						CurrentState.PrevVol = 0;
						Buffer.Clear();
					}
				}

				TickQuote TQ = new TickQuote();

				// Indexes with OffNum; a candle past the last offset has no session to read,
				// so nothing is plotted for it.
				if (CurrentState.OffNum >= PassedOffsets.Length)
					return;
				long startTimePassed = PassedOffsets[CurrentState.OffNum].OrigSessionStart; //start time for regular hours
				long endTimePassed = PassedOffsets[CurrentState.OffNum].OrigSessionEnd;  //end time for regular hours

				for (int q = candle.FirstCandleTick; q <= candle.LastCandleTick; q++)
				{
					TQ = VTicks[q];
					if (TQ.IsFilteredOrDeleted) continue;

					double vol = (double)TQ.Volume;
					// A MaxTrade of 0 means no upper limit; MinTrade of 0 lets every size through.
					if (vol < MinTrade || (MaxTrade != 0 && vol > MaxTrade)) continue;
					// With RegOnly, every pre-session tick resets the totals to zero price over
					// one unit of volume, so the average reads zero and no pre-session trade
					// carries into the regular session.
					if (RegOnly && TQ.QuoteTimeTicks < startTimePassed)
					{
						CurrentState.TotV = 1;
						CurrentState.TotVP = 0;
					}
					else if (RegOnly && TQ.QuoteTimeTicks >= endTimePassed) useTick = false;
					else
					{
						CurrentState.TotV += vol;
						CurrentState.TotVP += vol * TQ.Price;
					}
				}
			}

			// No qualifying volume yet in this day: nothing is plotted for this candle.
			if (CurrentState.TotV == 0) return;
			// PrevNonZero holds the last non-zero average, so the pre-session zero state keeps
			// plotting the previous value instead of dropping to zero.
			if (CurrentState.TotVP / CurrentState.TotV != 0) CurrentState.PrevNonZero = CurrentState.TotVP / CurrentState.TotV;

			//Plot the VWAP
			double vwap = (CurrentState.TotV == 0) ? candle.Close : (CurrentState.TotVP / CurrentState.TotV);

			SetLinePoint(CenterSeries, xCoord, CurrentState.PrevNonZero);

			//Now use an FIFOQueue to calculate the StDev of the VWAP
			if (CurrentState.TotVP == 0 || !useTick) Buffer.Add(0);
			else if (Diff) Buffer.Add(vwap - candle.Close);
			else Buffer.Add(vwap);
			// Example: Width 1.5 and a window deviation of 0.4 give a half-band of 0.6 around the
			// center.
			double StDevData = Width * Buffer.GetStDev(true);

			// Band is centered on PrevNonZero, the same value as the center line, not on vwap.
			SetBandPoint(TheSeries, xCoord, CurrentState.PrevNonZero + StDevData, CurrentState.PrevNonZero - StDevData);
		}

		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			g.Pen.Visible = false;
			ParVal PV;
			if (ParamValues[ID_ShadeBand].Values[2].Boolean)
			{
				PV = ParamValues[ID_ShadeBand];
				g.Brush.Color = PV.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor,
					1 - PV.Values[1].Double / 100);
				g.Rectangle(R);
			}

			int OffSet = 3;
			// Lines move one pixel outward when a fill or center line shares the legend box.
			if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0) OffSet = 2;

			PV = ParamValues[ID_ColorThickTop];
			g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Top + OffSet, R.Right, R.Top + 2 + OffSet);

			PV = ParamValues[ID_ColorThickBot];
			g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - OffSet, R.Right, R.Bottom - OffSet);

			if (ParamValues[ID_ShowCenterLine].IntValue != 0)
			{
				PV = ParamValues[ID_ColorThickCent];
				int mid = (R.Top + R.Bottom) / 2;
				g.Brush.Color = PV.ColorValue.GetColor(Parent.ColorSetID);
				g.Rectangle(R.Left, mid - 1, R.Right, mid + 1);
			}

			g.Pen.Visible = true;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			//Note - this gets plotted on every Tick - so make it efficient
			//Assumes the Xaxis has the candles already loaded in it
			//Just runs one pass over the candles in sequence and outputs value
			//as each one is fed in.  So successive calls with this will have
			//some overlap in candles for the series, etc.
			BaseRecalculate(candles, interval, series, FullRecalc);
			TheSeries = (Steema.TeeChart.Styles.HighLow)series[0];
			ValueToShow[0] = (TheSeries.Count > 0) ? TheSeries.HighValues[TheSeries.Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickTop;
			ValueToShow[1] = (TheSeries.Count > 0) ? TheSeries.LowValues[TheSeries.Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorThickBot;
			// double.MinValue marks the center value as absent when the line is hidden or empty.
			ValueToShow[2] = (series.Count > 1 && series[1].Count > 0 && series[1].Visible) ? series[1].YValues[series[1].Count - 1] : double.MinValue;
			ColorForValueToShow[2] = ID_ColorThickCent;
		}
	}
}
