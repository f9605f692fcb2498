using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Design;
using System.Linq;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System.Reflection.Emit;
using Newtonsoft.Json;
using System.Runtime.InteropServices.ComTypes;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System.Diagnostics;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Base class for all indicators and studies.  Used by Charting.dll, also must be available
	/// to all Indicators CLR projects as reference.
	/// </summary>
	[Serializable]
	public abstract class Indicator : IIndicator
	{
		#region Public Variables
		public static DayOfWeek StartOfWeekFromSettings;
		public static bool Chart_IndSelectHighlight;
		public static bool Chart_IndSelectColor;
		public static bool Chart_IndSelectThickness;
		public Color Chart_HighlightedIndicatorColor;
		private bool _highlighted;
		public MTColor PBCOLORTOSHOW;
		public string PassedFormatString;
		public bool ShowSatoshi;
		public double SetXClipPoint = 0;
		/// <summary>
		/// Controls behavior of paintbar offsets
		/// </summary>
		public bool IndependentPBOffsets = true;
		/// <summary>
		/// Whether this indicator is inverted
		/// </summary>
		public bool Inverted = false;
		/// <summary>
		/// True if this certain indicator instance is on the main pane.
		/// </summary>
		public bool IsOnMain = false;
		/// <summary>
		/// True if this indicator is meant to be used with only integer time intervals (non-intraday history intervals)
		/// Set in GetParamEditorType so you can set number of columns based on symbol or arbitrary time intervals.
		/// </summary>
		public bool OnlyIntegers = false;
		/// <summary>
		/// True if this indicator is meant to be run by the scanner.
		/// </summary>
		public bool IsForScan = false;
		/// <summary>
		/// IDs of the first four colour/thickness/style parameters (colour parameters are numbered from 100200).
		/// </summary>
		public const int ID_ColorThicknessStyle = 100200;
		public const int ID_ColorThicknessStyle2 = 100201;
		public const int ID_ColorThicknessStyle3 = 100202;
		public const int ID_ColorThicknessStyle4 = 100203;
		/// <summary>
		/// Enter any error created in the SetValue method here to persist the indicator error.
		/// </summary>
		public Exception IndicatorExecutionError = null;
		private string _id = null;
		private bool _needsTickData = false;
		private bool _neverRecalcsCurrent = false;
		private MTChartType _charttype = MTChartType.Candlestick;
		/// <summary>
		/// Actual Pixel Width of the Interval, set in MTChart.cs so special fixes to candle x values and overrides can be done.
		/// </summary>
		public double IntervalPixelWidth = 0;
		private Axis _xaxis = null;
		private Axis _yaxis = null;
		private long _candlesize = 0;
		private IndParamCollection _paramdefinitions = new IndParamCollection();
		private IndParamValueCollection _paramvalues = new IndParamValueCollection(null);
		/// <summary>
		/// Caching paintbar offsets to allow for solo (non intermixed) indicator values to continue painting into the past
		/// </summary>
		public PaintbarDrawingOffsets PBOffsets = null;
		private List<IndSeriesTypes> _seriesTypeList = new List<IndSeriesTypes>();
		private List<int> _seriesAxes = new List<int>();
		private List<int> _seriesNoTraceList = new List<int>();
		/// <summary>
		/// These are completely internal variables to indicators, reset because every recalculate is a complete recalc now.  RestoreState SaveState.
		/// </summary>
		protected int lastInCandles = 0;
		protected int lastInBaseValues = 0;
		protected int lastInSeries = 0;
		private SymbolData _passedSym = null;
		protected Indicator baseindicator = null;
		protected List<Series> baselist;
		protected FakeSeries basevalues;
		public List<Series> PassedSeries;
		public PassedCandlesClass PassedCandles;
		public double PassedVolume;
		public int PassedInstanceID;
		private CandlePatternSelection _passedCandlePatterns;
		public bool HidingCandles;
		public string PassedSymbolTimeFrameID;
		public double[] PassedTradeBeads = null;
		public TimeOffset[] PassedOffsets;		// array of asian and western open and close stored as GMT in minutes
		public PassedHistQuotesClass PassedHistQuotes;
		public HistEvent[] PassedHistEvents;
		public ChartFrequency PassedHistChartFreq;
		public long PassedIntraChartFreq = 0;		// intraday interval length or intraday number of seconds for candle size
		public double BottomMin;
		public double BottomMax;
		public bool FlushRight = false;
		public bool JustDidFullRecalc = false;
		protected int seriesIndex = 0;
		protected int candleIndex = 0;
		protected int baseValueIndex = 0;
		/// Detect Colors
		public List<Rectangle> DetectRects = new List<Rectangle>();
		public Layer DetectRectLayer = Layer.Band;
		public bool HighlightFlag_DetectBand = false;										// Highlight: Band Highlight flag
		public bool HighlightFlag_ColorArea = false;							// Highlight: Color Area flag
		public bool HighlightFlag_ColorBarsAndShapes = false;			// Highlight: Color Bar and Shapes flag
		//////
		public string HintToShow = "";						// 9/4/09 - String to show on mouse hover over Indicator series
		public List<Image> HintImages = new List<Image>();	// Images to paint in the chart when hovering
		public List<int> HintCandlePatterns = new List<int>();		// Which Hint Images are Reversal Patterns
		public Rectangle HintRect = new Rectangle();		// The rectangle to render the hint images in on the chart
		public VirtualTicks VTicks = null;			// Current VTicks Class for this indicator instance; Make sure to refresh it on MakeTicks command
		/// <summary>
		/// The index of each item is the BasedOn code that GetCandleValue and GetHistQuoteValue
		/// accept, so the order of these items must match those switches.
		/// </summary>
		protected IndComboItem[] StandardBasedOnItems = new IndComboItem[] {
			new IndComboItem(0, "Close"), new IndComboItem(1, "Open"), new IndComboItem(2, "High"), new IndComboItem(3, "Low"),
			new IndComboItem(4, "(H+L)/2"), new IndComboItem(5, "(O+C)/2"), new IndComboItem(6, "(H+L+C)/3"), new IndComboItem(7, "(H+L+C+O)/4")
		};
		#endregion

		#region constructor
		// ONLY CALL THIS FROM CHARTING PROJECTS, so when its called the type is included in the assembly 
		// and can be easily cast.
		protected Indicator()
		{
		}
		#endregion

		#region Available indicators
		/// <summary>
		/// This is the list of indicator types offered to users and searched by ID in
		/// GetIndicatorType and IsColorID. A type missing here cannot be found by those lookups.
		/// </summary>
		public static AvailableIndList Available = new AvailableIndList(new IndicatorListMember[] {
			new IndicatorListMember(typeof(Ind_3TouchTrendlines)),
			new IndicatorListMember(typeof(Ind_AccelerationBands)),
			new IndicatorListMember(typeof(Ind_AccumulationDistribution)),
			new IndicatorListMember(typeof(Ind_AccDistBuyPr)),
			new IndicatorListMember(typeof(Ind_AdaptiveRSI)),
			new IndicatorListMember(typeof(Ind_ADX)),
			new IndicatorListMember(typeof(Ind_ADXR)),
			new IndicatorListMember(typeof(Ind_AlertLog)),
			new IndicatorListMember(typeof(Ind_Alligator)),
			new IndicatorListMember(typeof(Ind_ALMA)),
			new IndicatorListMember(typeof(Ind_AMA)),
			new IndicatorListMember(typeof(Ind_AMABinaryWave)),
			new IndicatorListMember(typeof(Ind_AroonOscillator)),
			new IndicatorListMember(typeof(Ind_AroonUpDown)),
			new IndicatorListMember(typeof(Ind_ATRTrailingStop)),
			new IndicatorListMember(typeof(Ind_AutoTrendlines)),
			new IndicatorListMember(typeof(Ind_AverageCandleRange)),
			new IndicatorListMember(typeof(Ind_AveragePercentRange)),
			new IndicatorListMember(typeof(Ind_AverageTrueRange)),
			new IndicatorListMember(typeof(Ind_AwesomeOscillator)),
			new IndicatorListMember(typeof(Ind_BAVTrend)),
			new IndicatorListMember(typeof(Ind_BetterVolume)),
			new IndicatorListMember(typeof(Ind_ZVR)),
			new IndicatorListMember(typeof(Ind_BidAskSpread)),
			new IndicatorListMember(typeof(Ind_BollingerBands)),
			new IndicatorListMember(typeof(Ind_BollingerBandwidth)),
			new IndicatorListMember(typeof(Ind_BressertDSS)),
			new IndicatorListMember(typeof(Ind_CamarillaPivots)),
			new IndicatorListMember(typeof(Ind_CamarillaPivotsHist)),
			new IndicatorListMember(typeof(Ind_CCI)),
			new IndicatorListMember(typeof(Ind_CenterOfGravity)),
			new IndicatorListMember(typeof(Ind_CenterofGravityIndex)),
			new IndicatorListMember(typeof(Ind_ChaikinMoneyFlow)),
			new IndicatorListMember(typeof(Ind_ChaikinOscillator)),
			new IndicatorListMember(typeof(Ind_ChandelierExit)),
			new IndicatorListMember(typeof(Ind_ChandeMomentumOscillator)),
			new IndicatorListMember(typeof(Ind_ChangePercentRank)),
			new IndicatorListMember(typeof(Ind_ChoppinessIndex)),
			new IndicatorListMember(typeof(Ind_CompareSymbol)),
			new IndicatorListMember(typeof(Ind_ConnorsRSI)),
			new IndicatorListMember(typeof(Ind_CoppockCurve)),
			new IndicatorListMember(typeof(Ind_CumulativeDelta)),
			new IndicatorListMember(typeof(Ind_DarvasBoxes)),
			new IndicatorListMember(typeof(Ind_DEMA)),
			new IndicatorListMember(typeof(Ind_Delta)),
			new IndicatorListMember(typeof(Ind_DeltaDivergence)),
			new IndicatorListMember(typeof(Ind_DeMarker)),
			new IndicatorListMember(typeof(Ind_DeMarkPivots)),
			new IndicatorListMember(typeof(Ind_DeMarkPivotsHist)),
			new IndicatorListMember(typeof(Ind_DemarkRatioIndex)),
			new IndicatorListMember(typeof(Ind_DemarkSequential)),
			new IndicatorListMember(typeof(Ind_DerivativeOscillator)),
			new IndicatorListMember(typeof(Ind_DetrendedOscillator)),
			new IndicatorListMember(typeof(Ind_DirectionalMovement)),
			new IndicatorListMember(typeof(Ind_EfficiencyRatio)),
			new IndicatorListMember(typeof(Ind_ElderForceIndex)),
			new IndicatorListMember(typeof(Ind_ElderRay)),
			new IndicatorListMember(typeof(Ind_ElliottOscillator)),
			new IndicatorListMember(typeof(Ind_EMA)),
			new IndicatorListMember(typeof(Ind_Ergodic)),
			new IndicatorListMember(typeof(Ind_ErgodicCandleOscillator)),
			new IndicatorListMember(typeof(Ind_Events)),
			new IndicatorListMember(typeof(Ind_EVWMA)),
			new IndicatorListMember(typeof(Ind_FastStoch)),
			new IndicatorListMember(typeof(Ind_FibonacciPivots)),
			new IndicatorListMember(typeof(Ind_FibonacciPivotsHist)),
			new IndicatorListMember(typeof(Ind_FisherTransform)),
			new IndicatorListMember(typeof(Ind_ForceIndex)),
			new IndicatorListMember(typeof(Ind_FrAMA)),
			new IndicatorListMember(typeof(Ind_FullStoch)),
			new IndicatorListMember(typeof(Ind_GatorOscillator)),
			new IndicatorListMember(typeof(Ind_GannHiLo)),
			new IndicatorListMember(typeof(Ind_HMA)),
			new IndicatorListMember(typeof(Ind_HorizontalLine)),
			new IndicatorListMember(typeof(Ind_HorizontalLineHist)),
			new IndicatorListMember(typeof(Ind_IchimokuCloud)),
			new IndicatorListMember(typeof(Ind_InstTrend)),
			new IndicatorListMember(typeof(Ind_InverseFisherTransformRSI)),
			new IndicatorListMember(typeof(Ind_KDJ)),
			new IndicatorListMember(typeof(Ind_KeltnerChannels)),
			new IndicatorListMember(typeof(Ind_KST)),
			new IndicatorListMember(typeof(Ind_LeastSquaresMomentum)),
			new IndicatorListMember(typeof(Ind_LinearRegressionCandles)),
			new IndicatorListMember(typeof(Ind_LinearRegressionForecast)),
			new IndicatorListMember(typeof(Ind_LSMA)),
			new IndicatorListMember(typeof(Ind_LULD)),
			new IndicatorListMember(typeof(Ind_MAEnvelope)),
			new IndicatorListMember(typeof(Ind_Rainbow)),
			new IndicatorListMember(typeof(Ind_MARibbon)),
			new IndicatorListMember(typeof(Ind_MACD)),
			new IndicatorListMember(typeof(Ind_MACDHistogram)),
			new IndicatorListMember(typeof(Ind_MarketFacilitationIndex)),
			new IndicatorListMember(typeof(Ind_MDI)),
			new IndicatorListMember(typeof(Ind_SelmezoOscillator)),
			new IndicatorListMember(typeof(Ind_SelmezoSAR)),
			new IndicatorListMember(typeof(Ind_MFI)),
			new IndicatorListMember(typeof(Ind_Momentum)),
			new IndicatorListMember(typeof(Ind_MomentumWave)),
			new IndicatorListMember(typeof(Ind_MomentumOscillator)),
			new IndicatorListMember(typeof(Ind_MomentumTrend)),
			new IndicatorListMember(typeof(Ind_MSROC)),
			new IndicatorListMember(typeof(Ind_MyPivots)),
			new IndicatorListMember(typeof(Ind_MyPivotsHist)),
			new IndicatorListMember(typeof(Ind_NLineBreak)),
			new IndicatorListMember(typeof(Ind_NumberOfTrades)),
			new IndicatorListMember(typeof(Ind_NVI)),
			new IndicatorListMember(typeof(Ind_OnBalanceVolume)),
			new IndicatorListMember(typeof(Ind_OpeningRange)),
			new IndicatorListMember(typeof(Ind_Pace)),
			new IndicatorListMember(typeof(Ind_Paintbar)),
			new IndicatorListMember(typeof(Ind_PaintbarChopzone)),
			new IndicatorListMember(typeof(Ind_PaintbarSidewinder)),
			new IndicatorListMember(typeof(Ind_ParabolicSAR)),
			new IndicatorListMember(typeof(Ind_PercentageTrend)),
			new IndicatorListMember(typeof(Ind_PercentB)),
			new IndicatorListMember(typeof(Ind_PivotPoints)),
			new IndicatorListMember(typeof(Ind_PivotPointsHist)),
			new IndicatorListMember(typeof(Ind_PPO)),
			new IndicatorListMember(typeof(Ind_PPOHistogram)),
			new IndicatorListMember(typeof(Ind_PressureBars)),
			new IndicatorListMember(typeof(Ind_PressureDelta)),
			new IndicatorListMember(typeof(Ind_PriceAlerts)),
			new IndicatorListMember(typeof(Ind_PriceChannels)),
			new IndicatorListMember(typeof(Ind_PricePercentRank)),
			new IndicatorListMember(typeof(Ind_PriceRelative)),
			new IndicatorListMember(typeof(Ind_PriceSpread)),
			new IndicatorListMember(typeof(Ind_PVTrend)),
			new IndicatorListMember(typeof(Ind_QStick)),
			new IndicatorListMember(typeof(Ind_QQE)),
			new IndicatorListMember(typeof(Ind_RainbowOscillator)),
			new IndicatorListMember(typeof(Ind_RegressionChannels)),
			new IndicatorListMember(typeof(Ind_RegressionChannelsHist)),
			new IndicatorListMember(typeof(Ind_RelativePriceChannel)),
			new IndicatorListMember(typeof(Ind_RelativeVolume)),
			new IndicatorListMember(typeof(Ind_ReverseMACD)),
			new IndicatorListMember(typeof(Ind_RMO)),
			new IndicatorListMember(typeof(Ind_ROC)),
			new IndicatorListMember(typeof(Ind_RSI)),
			new IndicatorListMember(typeof(Ind_RSILG)),
			new IndicatorListMember(typeof(Ind_RVI)),
			new IndicatorListMember(typeof(Ind_SchaffTrendCycle)),
			new IndicatorListMember(typeof(Ind_Sinewave)),
			new IndicatorListMember(typeof(Ind_SingleRegressionChannel)),
			new IndicatorListMember(typeof(Ind_SingleRegressionChannelHist)),
			new IndicatorListMember(typeof(Ind_SlowRSI)),
			new IndicatorListMember(typeof(Ind_SlowStoch)),
			new IndicatorListMember(typeof(Ind_SMA)),
			new IndicatorListMember(typeof(Ind_SmoothedHA)),
			new IndicatorListMember(typeof(Ind_StandardDeviation)),
			new IndicatorListMember(typeof(Ind_SmMA)),
			new IndicatorListMember(typeof(Ind_StochasticMomentumIndex)),
			new IndicatorListMember(typeof(Ind_StochMFI)),
			new IndicatorListMember(typeof(Ind_StochRSI)),
			new IndicatorListMember(typeof(Ind_StochRVI)),
			new IndicatorListMember(typeof(Ind_StandardErrorBand)),
			new IndicatorListMember(typeof(Ind_STARCBands)),
			new IndicatorListMember(typeof(Ind_SuperTrend)),
			new IndicatorListMember(typeof(Ind_SupplyDemandZones)),
			new IndicatorListMember(typeof(Ind_TDREBO)),
			new IndicatorListMember(typeof(Ind_TDREBOHist)),
			new IndicatorListMember(typeof(Ind_TEMA)),
			new IndicatorListMember(typeof(Ind_TimeBars)),
			new IndicatorListMember(typeof(Ind_TimeTicks)),
			new IndicatorListMember(typeof(Ind_TimeSeriesForecast)),
			new IndicatorListMember(typeof(Ind_TRIX)),
			new IndicatorListMember(typeof(Ind_TrMA)),
			new IndicatorListMember(typeof(Ind_TSI)),
			new IndicatorListMember(typeof(Ind_TTM3Wave)),
			new IndicatorListMember(typeof(Ind_TTMSqueeze)),
			new IndicatorListMember(typeof(Ind_TwiggsMoneyFlow)),
			new IndicatorListMember(typeof(Ind_UltimateOscillator)),
			new IndicatorListMember(typeof(Ind_VerticalHorizontalFilter)),
			new IndicatorListMember(typeof(Ind_VMA)),
			new IndicatorListMember(typeof(Ind_VolatilityStop)),
			new IndicatorListMember(typeof(Ind_VolatilityTrend)),
			new IndicatorListMember(typeof(Ind_Volume)),
			new IndicatorListMember(typeof(Ind_VolumeDetailed)),
			new IndicatorListMember(typeof(Ind_VolumeByPriceIntraday)),
			new IndicatorListMember(typeof(Ind_VolumeByPriceHist)),
			new IndicatorListMember(typeof(Ind_VolumeByPriceDetailed)),
			new IndicatorListMember(typeof(Ind_VolumeIndex)),
			new IndicatorListMember(typeof(Ind_VortexIndex)),
			new IndicatorListMember(typeof(Ind_VScore)),
			new IndicatorListMember(typeof(Ind_VScoreHist)),
			new IndicatorListMember(typeof(Ind_VWAP)),
			new IndicatorListMember(typeof(Ind_VWAPHist)),
			new IndicatorListMember(typeof(Ind_VWAPBands)),
			new IndicatorListMember(typeof(Ind_VWAPBandsHist)),
			new IndicatorListMember(typeof(Ind_VWMA)),
			new IndicatorListMember(typeof(Ind_WaveTrend)),
			new IndicatorListMember(typeof(Ind_WeightedTSI)),
			new IndicatorListMember(typeof(Ind_WeisWaveVolume)),
			new IndicatorListMember(typeof(Ind_WilliamsAccDistIndex)),
			new IndicatorListMember(typeof(Ind_WilliamsProGo)),
			new IndicatorListMember(typeof(Ind_WilliamsR)),
			new IndicatorListMember(typeof(Ind_WilliamsVixFix)),
			new IndicatorListMember(typeof(Ind_WoodiesCCI)),
			new IndicatorListMember(typeof(Ind_WoodiesPivots)),
			new IndicatorListMember(typeof(Ind_WoodiesPivotsHist)),
			new IndicatorListMember(typeof(Ind_WMA)),
			new IndicatorListMember(typeof(Ind_ZLMA)),
			new IndicatorListMember(typeof(Ind_ZigZag))
		});
		public static AvailablePBList AvailablePaintbars = new AvailablePBList();
		#endregion

		#region Nested Type: Layer
		/// <summary>
		/// First and Last are aliases for the lowest and highest layers, so loops over layers can
		/// run from First to Last without naming the end values.
		/// </summary>
		public enum Layer
		{
			First = 0,
			PreLine = 0,
			Shape = 1,
			Line = 2,
			Bar = 3,
			Band = 4,
			Background = 5,
			Last = 5,
		}
		#endregion

		#region Nested Type: PaintbarDrawingOffsets
		/// <summary>
		/// Used to cache paintbar offsets to allow for nonintermixed indicators to continue painting over the
		/// full chart.
		/// </summary>
		public class PaintbarDrawingOffsets
		{
			public int OffsetFromBottom;
			public int OffsetFromTop;
			public int OffsetFromCenterUp;
			public int OffsetFromCenterDown;
			public int CenterUpDown; // 0 means up is first, 1 means down is first
			public int OffsetFromCandleUp;
			public int OffsetFromCandleDown;
			public int OffsetFromBottomPrev;
			public int OffsetFromTopPrev;
			public int OffsetFromCenterUpPrev;
			public int OffsetFromCenterDownPrev;
			public int CenterUpDownPrev; // 0 means up is first, 1 means down is first
			public int OffsetFromCandleUpPrev;
			public int OffsetFromCandleDownPrev;
			public void Clear()
			{
				OffsetFromBottom = 0;
				OffsetFromTop = 0;
				OffsetFromCenterUp = 0;
				OffsetFromCenterDown = 0;
				// -1 means neither direction has been placed yet. This is distinct from 0 (up
				// first) and 1 (down first).
				CenterUpDown = -1;
				OffsetFromCandleUp = 0;
				OffsetFromCandleDown = 0;
				OffsetFromBottomPrev = 0;
				OffsetFromTopPrev = 0;
				OffsetFromCenterUpPrev = 0;
				OffsetFromCenterDownPrev = 0;
				CenterUpDownPrev = -1;
				OffsetFromCandleUpPrev = 0;
				OffsetFromCandleDownPrev = 0;
			}
		}
		#endregion

		#region Nested Type: TraceValue
		public struct TraceValue
		{
			public double value;
			public Color color;

			public TraceValue(double val, Color c)
			{
				this.value = val;
				this.color = c;
			}
		}
		#endregion

		#region Nested Type: PassedCandlesClass
		public class PassedCandlesClass
		{
			List<ChartCandle> passedlist;
			bool Inverted = false;
			public long Interval = 1;

			public PassedCandlesClass(List<ChartCandle> candles, bool _inverted, long _int)
			{
				passedlist = candles;
				Inverted = _inverted;
				Interval = _int;
			}

			/// <summary>
			/// Searches only a small window around a cached index, falling back to a full search
			/// when the cache is out of range. The window is sized from how many intervals separate
			/// the item from the cached candle, plus a margin of 2 on each side.
			/// </summary>
			public int BinarySearch(bool TimeBased, ChartCandle item, IComparer<ChartCandle> comparer, int CacheIndex)
			{
				if (CacheIndex < 0)
					return passedlist.BinarySearch(item, comparer);

				if (CacheIndex > passedlist.Count - 1)
					return passedlist.BinarySearch(item, comparer);

				long index = 0;
				long count = 0;
				long Diff = 0;
				if (TimeBased)
				{
					// This is the estimated number of candles between the cached candle and the
					// item. It is positive when the item lies before the cache. For example, with
					// interval 60, a cache at timestamp 6000 and an item at 5700, Diff is 5, so
					// the search covers indices cache-7 to cache-2, which is 9 entries.
					Diff = (passedlist[CacheIndex].Timestamp - item.Timestamp) / Interval;
					if (Diff > 0)
					{
						index = CacheIndex - Diff - 2;
						count = Diff + 4;
					}
					else
					{
						// When the item lies at or after the cache, the window starts 2 before the
						// cache and spans |Diff|+4 entries.
						index = CacheIndex - 2;
						count = -Diff + 4;
					}
				}
				else
				{
					// Non-time mode uses candle numbers in the same way. Interval must not be zero
					// here, or the division throws.
					Diff = (passedlist[CacheIndex].candlenum - item.candlenum) / Interval;
					if (Diff > 0)
					{
						index = CacheIndex - Diff - 2;
						count = Diff + 4;
					}
					else
					{
						index = CacheIndex - 2;
						count = -Diff + 4;
					}
				}
				// The window is clamped to the list bounds so the ranged BinarySearch never gets a
				// negative start or an overrun count. A result outside the window is returned as a
				// negative complement, just like a full search.
				if (index < 0)
					index = 0;

				if (index + count > passedlist.Count)
					count = passedlist.Count - index;

				return passedlist.BinarySearch(Convert.ToInt32(index), Convert.ToInt32(count), item, comparer);
			}


			public ChartCandle this[int index]
			{
				get
				{
					// An out-of-range index yields a default candle instead of throwing. Callers
					// reading past the end therefore see zero prices, not an exception.
					if (index >= 0 && index < passedlist.Count)
					{
						var tmp = passedlist[index];
						// Inversion is applied when the candle is read, so one candle list can
						// serve both normal and inverted charts.
						if (Inverted)
							tmp.Invert();
						return tmp;
					}
					return new ChartCandle();
				}
			}

			public int Count
			{
				get { return passedlist.Count; }
			}
		}
		#endregion

		#region Nested Type: PassedHistQuotesClass
		public class PassedHistQuotesClass
		{
			HistQuote[] passedlist;
			bool Inverted = false;

			public PassedHistQuotesClass(HistQuote[] quotes, bool _inverted)
			{
				passedlist = quotes;
				Inverted = _inverted;
			}


			public HistQuote this[int index]
			{
				get
				{
					// Out-of-range reads return a default quote. Unlike the candle wrapper, the
					// Inverted flag is stored but not applied here.
					if (index >= 0 && index < passedlist.Length)
					{
						var tmp = passedlist[index];
						return tmp;
					}
					return new HistQuote();
				}
			}

			public int Length
			{
				get { return passedlist.Length; }
			}
		}
		#endregion

		#region delegates static Compiled Paintbars Only
		
		/// <summary>
		/// Delegate to compile paintbar solution generically
		/// </summary>
		/// <param name="s"></param>
		public delegate Type CompilePaintbarDelegate(string s);

		public delegate bool IsAuthorizedIndicatorDelegate(string _authID);

		public delegate string EditPaintbarAlertDelegate(bool ForScan = false, string alertXML = null, string AlertName = null, IWin32Window owner = null);
		public delegate void InitPaintbarsWaitDelegate(int timeout = -1);
		public delegate void ShowTempFileDelegate(string content);

		public static IsAuthorizedIndicatorDelegate IsAuthorizedIndicator;
		public static CompilePaintbarDelegate CompilePaintbar;
		public static EditPaintbarAlertDelegate EditPaintbarAlert;
		public static InitPaintbarsWaitDelegate InitPaintbarsWait;
		public static ShowTempFileDelegate ShowTempFile;

		#endregion

		#region static properties C# DLL only (these are for Indicators)
		public static IndFileHeader	CurrentIndFileHeaderREF // This is set in INDICATORS.CPP on LoadLibrary()
		{
			get { return null; }
		}
		// Indicator must inherit from Indicator
		// do not append GetMTFileInfoHeader, PRIRONOR.Community* strips that to get Constructor name
		public static IndFileHeader GetMTFileInfoHeader(Type type)
		{
			if (type == null)
				return null;
			// Subclasses supply their header by declaring their own static
			// CurrentIndFileHeaderREF. The base one returns null, so a subclass without a header
			// yields null for every name, ID and description lookup.
			var res = type.GetProperty("CurrentIndFileHeaderREF", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
			if (res != null)
				return (IndFileHeader)res.GetValue(type);
			return null;
		}

		public static string GetIndicatorID(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.ID;
		}

		public static Version GetIndicatorVersion(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.Version;
		}

		public static Type GetIndicatorType(string IndicatorID)
		{
			var res = Available[IndicatorID];
			return res?.IndicatorClass;
		}
		
		public static string GetAuthAccessID(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.AuthAccessID;
		}

		public static bool IsAuthorized(Type type)
		{
			// The static delegate must be assigned before this is called, or the call throws a
			// NullReferenceException.
			IsAuthorizedIndicatorDelegate r = Indicator.IsAuthorizedIndicator;
			return r(GetAuthAccessID(type));
		}

		/// <summary>
		/// This indicator requires authorization, only makes sense to call if GetIsAuthorized is true
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool RequiresAuthorization(Type type)
		{
			var authid = GetAuthAccessID(type);
			// Only a non-blank auth access ID marks an indicator as restricted. A null or
			// whitespace-only ID means no authorization is needed.
			return !string.IsNullOrWhiteSpace(authid);
		}

		public static string GetUnauthorizedMessage(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.UnauthorizedMessage;
		}
		#endregion

		#region INSTANCE PROPERTIES ALL Charting IIndicator (defined in this file) external and internal
		public string ShortName
		{
			get
			{
				var tmp = CurrentIndFileHeaderREF;
				if (tmp == null)
					return null;
				return tmp.ShortName;
			}
		}
		public string Description
		{
			get
			{
				var tmp = CurrentIndFileHeaderREF;
				if (tmp == null)
					return null;
				return tmp.Description;
			}
		}
		/// <summary>
		/// The parameter values are deep-cloned so an editor can change them without touching this
		/// instance. The axes, parent and sizes are shared references, and so is the paintbar when
		/// the copy has none yet; a paintbar the copy already holds is kept.
		/// </summary>
		public void CopyDataForEditingTo(Indicator newind)
		{
			newind._paramvalues = _paramvalues.DeepClone();
			newind.XAxis = XAxis;
			newind.ChartType = ChartType;
			newind.CandleWidth = CandleWidth;
			newind.CandleSize = CandleSize;
			newind.YAxis = YAxis;
			newind.Parent = Parent;

			var newindpb = newind as Ind_Paintbar;
			if (newindpb != null && newindpb.ThePaintbar == null && this is Ind_Paintbar)
				newindpb.ThePaintbar = ((Ind_Paintbar)this).ThePaintbar;
		}

		public long IndicatorID
		{
			get
			{
				// The ID is a hash of the type name and the invariant-culture parameter string, so
				// the same indicator with the same parameters gives the same ID regardless of
				// locale. Changing ParamsString changes every stored ID.
				long ID = MTUtil.MyStringHash(this.GetType().ToString()) + 3 * MTUtil.MyStringHash(this.ParamsString(CultureInfo.InvariantCulture));
				// 0 and 1 are reserved ID values, so a hash that lands on them is moved to 3.
				if (ID == 0 || ID == 1) //these are special ID values, so roll to something else in case we have MA(0) for example
					ID = 3;
				return ID;
			}
		}

		public bool Highlighted
		{
			get
			{
				// The stored flag only takes effect while the global highlight option is on.
				// Turning the option off hides highlighting without losing each instance's state.
				return _highlighted && Chart_IndSelectHighlight; // Highlighting only works if the options say so
			}
			set
			{
				// save the value for any new styles to save
				if (!Chart_IndSelectHighlight)
					_highlighted = false;
				else
					_highlighted = value;
				// tell the indicator to update itself based on this filter change
				HighlightIt();
			}
		}
		/// <summary>
		/// A guaranteed unique (at least within one instance of PRIRONOR) identifier for this type of indicator.
		/// </summary>
		public string IndicatorTypeID
		{
			get
			{
				return this.GetType().ToString();
			}
		}

		/// <summary>
		/// The ID is resolved from the type's file header once and cached. The double-checked lock
		/// keeps concurrent first reads from resolving it twice. The setter ignores assignments, so
		/// the ID always comes from the type.
		/// </summary>
		public virtual string ID
		{
			get
			{
				if (_id == null)
				{
					lock (this)
					{
						if (_id == null)
						{
							_id = GetID(this.GetType());
						}
					}
				}
				return _id;
			}
			set { }
		}

		public virtual string Name
		{
			get
			{
				return GetName(this.GetType());
			}
			set
			{
			}
		}
		public static string GetName(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.Name;
		}

		public static string GetID(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.ID;
		}

		public static string GetDescription(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.Description;
		}

		public static string GetValueHint(Type type)
		{
			var res = GetMTFileInfoHeader(type);
			if (res == null)
				return null;
			return res.ValueHint;
		}
        
        public static bool CanBeUsedInPaintbar(Type type)
        {
            var res = GetMTFileInfoHeader(type);
            if (res == null)
                return false;
            return res.CanBeUsedInPaintbar;
        }
        
		/// <summary>
		/// Indicator writers MUST override this if their indicator includes paintbar colors to allow the paintbar editor
		/// to add their colors to the list of available chart quick colors.
		/// </summary>
		/// <param name="ID"></param>
		/// <returns></returns>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static bool IsColorIDREF(int ID)
		{
			return false;
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IndicatorHistOrIntraday HistOrIntraREF
		{
			get
			{
				return IndicatorHistOrIntraday.Both;
			}
		}

		public bool Intraday { get; set; }
		public bool NeedsTickData
		{
			get { return _needsTickData; }
			set { _needsTickData = value; }
		}
		public bool NeverRecalcsCurrent
		{
			get { return _neverRecalcsCurrent; }
			set { _neverRecalcsCurrent = value; }
		}

		/// <summary>
		/// The window this indicator is attached to.
		/// </summary>
		public IChartWindow Parent { get; set; }

		public double[] ValueToShow { get; protected set; }
		public int[] ColorForValueToShow { get; protected set; }
		public Series[] SeriesForShow { get; protected set; }

		public MTChartType ChartType
		{
			protected get { return _charttype; }
			set { _charttype = value; }
		}
		public int CandleWidth { protected get; set; }
		public Axis XAxis
		{
			protected get { return _xaxis; }
			set { _xaxis = value; }
		}
		public Axis YAxis
		{
			get { return _yaxis; }
			set { _yaxis = value; }
		}
		public long CandleSize
		{
			protected get { return _candlesize; }
			set { _candlesize = value; }
		}
		public IndParamCollection ParamDefinitions
		{
			get { return _paramdefinitions; }
			protected set
			{
				_paramdefinitions = value;
				// Replacing the definitions rebuilds the values from them, so the definitions and
				// values always describe the same parameter IDs. Any values already set are lost.
				ParamValues = new IndParamValueCollection(value);
			}
		}
		public IndParamValueCollection ParamValues
		{
			get { return _paramvalues; }
			set { _paramvalues = value; }
		}

		public virtual void ResetDefaultColors()
		{
			foreach (IndParamDef def in ParamDefinitions)
			{
				if (def.IsColor)
					ParamValues[def.ID].ColorValue = def.DefaultValue.ColorValue;
			}
		}
		public virtual void ResetDefaultPaintbarColors()
		{
			foreach (IndParamDef def in ParamDefinitions)
			{
				if (IndParamDef.IsPaintbarColorID(def.ID))
					ParamValues[def.ID].ColorValue = def.DefaultValue.ColorValue;
			}
		}
		public virtual void ResetDefaultPaintbarNumParams()
		{
			foreach (IndParamDef def in ParamDefinitions)
			{
				if (IndParamDef.IsNumericParamID(def.ID))
					ParamValues[def.ID].FloatValue = def.DefaultValue.FloatValue;
			}
		}
		public virtual void RestoreParamsFromXML(List<ParVal> StoredValues, bool IgnoreColors = false)
		{
			if (StoredValues == null)
				return;
			foreach (ParVal val in ParamValues)
			{
				if (IgnoreColors && IndParamDef.IsColorID(val.ID))
					continue;
				// Stored values are matched by parameter ID. A parameter absent from the stored
				// list is reset to its default, not left at its current value, and stored IDs this
				// indicator no longer defines are ignored.
				var stored = StoredValues.FirstOrDefault(XmlColor => XmlColor.ID == val.ID);
				val.ValueXML = stored == null ? ParamDefinitions[val.ID].DefaultValue.ValueXML : stored.ValueXML;
			}
		}
		public virtual int ReserveDefaultColors
		{
			get
			{
				// Counts the colour parameters whose default is empty or the same for all colour
				// sets. The caller presumably assigns these from a shared palette.
				int count = 0;
				foreach (IndParamDef def in ParamDefinitions)
				{
					if (def.IsColor && (def.DefaultValue.ColorValue.IsEmpty || def.DefaultValue.ColorValue.IsSameForAll))
						count++;
				}
				return count;
			}
		}
		public virtual Type GetParamEditorType()
		{
			return typeof(IndEditor);
		}
		public virtual int GetParamEditorNumColumns()
		{
			return 2;
		}
		public virtual List<MTColor> DisplayColors
		{
			get
			{
				var colors = new List<MTColor>();
				foreach (IndParamDef def in _paramdefinitions)
				{
					if (def.IsColor)
						colors.Add(_paramvalues[def.ID].ColorValue);
				}
				return colors;
			}
		}
		public ChartColorsBase ChartColors { get; set; }

		public virtual void DrawLegendLines(Graphics3D g, Rectangle R)
		{
		}
		public virtual void DrawCustomBeforeSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
		{
		}
		public virtual bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
		{
			return false;
		}
		public virtual bool NeedsToBeTimeUpdated
		{
			get { return false; }
		}
		public virtual void DrawCustomOnOverlay(Graphics g, Rectangle R)
		{
		}

		public List<IndSeriesTypes> SeriesTypeList
		{
			get { return _seriesTypeList; }
			protected set { _seriesTypeList = value; }
		}
		public List<int> SeriesAxes
		{
			get { return _seriesAxes; }
			protected set { _seriesAxes = value; }
		}
		public List<int> SeriesNotToTrace
		{
			get { return _seriesNoTraceList; }
			protected set { _seriesNoTraceList = value; }
		}
		public virtual TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			return null;
		}
		public SymbolData PassedSym
		{
			get { return _passedSym; }
			set { _passedSym = value; }
		}
		public CandlePatternSelection PassedCandlePatterns
		{
			get { return _passedCandlePatterns; }
			set
			{
				_passedCandlePatterns = value;
				// Pattern indicators mirror the selection's hidden flag into parameter 100001, the
				// same parameter that the Hidden property reads. A null value throws here.
				if (this is Ind_Patterns)
					ParamValues[100001].BooleanValue = value.Hidden;
			}
		}
		#endregion

		#region STATIC METHODS available to external Community API Only
		public static bool IsColorID(string type, int ID)
		{
			// Accepts a full type name and strips everything up to the last "ind_" prefix,
			// ignoring case, before looking up the available list. A name without the prefix, or
			// with it only at position 0, is looked up as given.
			int len = type.LastIndexOf("ind_", StringComparison.InvariantCultureIgnoreCase);
			if (len > 0)
				type = type.SubstringAfter(len + 3);

			IndicatorListMember ind = Available[type];
			if (ind == null || ind.IndicatorClass == null)
				return false;
			return IsColorID(ind.IndicatorClass, ID);
		}
		public static bool IsColorID(Type type, int ID)
		{
			//Doing it this way allows you to write Indicator.IsColorID() callers without knowing whether you're calling an External or Internal version.
			var method = type.GetMethod("IsColorIDREF", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
			if (method != null)
			{
				object[] args = new object[] {
                     ID
                };
				return (bool)method.Invoke(null, args);
			}
			return false;
		}
		public static IndicatorShowType GetShowType(Type type)
		{
			var res = type.GetProperty("ShowTypeREF", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
			if (res != null)
			{
				return (IndicatorShowType)res.GetValue(type);
			}
			return IndicatorShowType.OnMain;
		}
		public static IndicatorHistOrIntraday GetHistOrIntraday(Type type)
		{
			var res = type.GetProperty("HistOrIntraREF", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
			if (res != null)
			{
				return (IndicatorHistOrIntraday)res.GetValue(type);
			}
			return IndicatorHistOrIntraday.Both;
		}
		#endregion

		#region Abstract BASE CLASS (interface) methods which the base Indicator calls
		// Recalculate shouldn't be completely abstract.
		// It should contain the calls to SetValues, and some other properties that it doesn't make sense to force all the
		//	indicators to implement.
		// Instead, A new abstract method should be in each indicator called PlaceValue, and it is sort of like a paintEvent.
		//	SetValues will also be a function that it doesn't make sense to implement in each indicator, but should be called
		//	somewhere every Paint.  It is like a 'PrepaintEvent'
		// Abstracted Methods, Fields, Properties

		/* CALLED BY Chart */
		public abstract string LongNameWithParams { get; }
		public abstract string ShortNameWithParams { get; }
		public abstract string ParamsString(CultureInfo culture = null);
		//Recalculates values for the entire chart, includes ClearState, RestoreState, and DoCalcAndPlaceValue calls
		//For the full calculation on all the candles
		//Interval - AA used to be dependent on this, now we figure out the interval by comparing candle timestamps in the candles 
		//FullRecalc - SA
		//If Full is false, then do one last showtraces for this bar, but SAVE state because this bar is not completely over
		//DrawCustom - SA
		public abstract void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool fullRecalc);
		//SetValues gets called only when paramvalues change now, and only forces fullrecalc
		//ParamVales[0].IntValue is now ChartType and CandleWidth is it's own variable.
		protected abstract void SetValues();
		//This is for users to initialize variables, also SaveState/RestoreState should be updated to ClearState and, if
		//	RestoreState is not overridden, first all must be declared to 0
		//This is the lastCandle and lastSeriesPlaced variables; Make public in case we need to recalc...
		public abstract void ClearState();
		protected abstract void RestoreState();
		protected abstract void SaveState();
		protected abstract void DoCalcAndPlaceValue(double xCoord,
		    ChartCandle lastVal,
		    double interval,
		    bool onCandle,
		    bool FullRecalc);
		#endregion

		#region Generic BASE CLASS (interface) concrete (shared by all indicators) methods (otherwise, identical to abstract methods)
		// this is for calling RestoreState and then SetValues outside of a full recalc (like for CopyData)
		/// <summary>
		/// The interface to call when you update the internals of an indicator.
		/// </summary>
		public void CallSetValues()
		{
			SetValues();
		}
		//An easy way to set a line point for an indicator
		public void SetLinePoint(Series theSeries, double X, double Y)
		{
			// Inversion only applies on the main pane, where the price axis itself is flipped.
			// Values are negated to match that axis.
			if (ShouldInvert)
				Y = -Y;
			// An index already inside the series overwrites that point in place. Otherwise the
			// point is appended, which relies on seriesIndex never being more than one past the
			// end.
			if (seriesIndex < theSeries.XValues.Count)
				theSeries.YValues[seriesIndex] = Y;
			else
			{
				theSeries.Add(X, Y);
			}
		}
		/// <summary>Returns whether values/indicator shapes should be inverted.
		/// Inverted = Is Inverted and Is On Main
		/// </summary>
		public bool ShouldInvert
		{
			get { return IsOnMain && Inverted; }
		}
		//An easy way to set a colored bar point for an indicator
		public void SetBarPoint(Series theSeries, double X, double Y, Color color)
		{
			if (ShouldInvert)
				Y = -Y;
			// The cast throws if the series is not a Bar, so callers must pass the matching series
			// type.
			var bar = (Bar)theSeries;
			if (seriesIndex < theSeries.XValues.Count)
			{
				theSeries.YValues[seriesIndex] = Y;
				bar.Colors[seriesIndex] = color;
			}
			else
			{
				bar.Add(X, Y, color);
			}
		}
		//An easy way to set a band point for an indicator
		public void SetBandPoint(Series theSeries, double X, double YHigh, double YLow)
		{
			// Negating a band swaps its edges as well, so high stays at or above low. For example,
			// high 10 and low 4 become high -4 and low -10.
			if (ShouldInvert)
			{
				var tmp = YHigh;
				YHigh = -YLow;
				YLow = -tmp;
			}
			var band = (HighLow)theSeries;
			if (seriesIndex < theSeries.XValues.Count)
			{
				band.HighValues[seriesIndex] = YHigh;
				band.LowValues[seriesIndex] = YLow;
			}
			else
			{
				band.Add(X, YHigh, YLow);
			}
		}
		public void SetAreaPoint(Series theSeries, double X, double Y)
		{
			// An area is drawn as a band whose lower edge is 0.
			SetBandPoint(theSeries, X, Y, 0);
		}
		/// <summary>
		/// Highlights the given bar series according to the highlight options
		/// </summary>
		public void Highlight(ref Bar bars)
		{
			// Scanner instances never draw, so no styling is applied. The override colour is
			// cleared first, so turning highlighting off also removes a colour left from earlier.
			if (IsForScan)
				return;
			bars.OverrideColor = Color.Empty;
			if (!Chart_IndSelectHighlight)
				return;
			if (Chart_IndSelectThickness)
			{
				// The thickness option widens bars by 2 pixels and fills the full slot (100%
				// instead of 91%). The bar width must be recalculated for the change to take
				// effect.
				bars.CustomBarWidth = Highlighted ? bars.CustomBarWidthNormal + 2 : bars.CustomBarWidthNormal;
				bars.BarWidthPercent = Highlighted ? 100 : 91;
				bars.DoCalcBarWidth();
			}
			else if (Chart_IndSelectColor && HighlightFlag_ColorBarsAndShapes)
			{
				if (Highlighted)
					bars.OverrideColor = SettingsSelectedColor;
			}
		}
		/// <summary>
		/// Call this between Recalculations so Dirty State chart behaviors are set
		/// </summary>
		public void SetSeriesFlags()
		{
			try
			{
				if (PassedSeries == null)
					return;
				if (PassedSeries.Count == 0)
					return;
				// Every exception is swallowed, because this only sets a display flag and runs
				// between recalculations.
				foreach (var s in PassedSeries)
				{
					if (s is HighLow)
						(s as HighLow).AreaDetect = HighlightFlag_DetectBand;
				}
			}
			catch { }
		}
		//Passedseries and BaseList can get messed up out of sync so the AddOrClear function would remove all the series on AutoHighlight.
		//By checking Passedseries.Count == SeriesTypeList.Count this count will never be messed it up and AddOrClear will never happen
		// only called externally
		public virtual void HighlightIt()
		{
			if (PassedSeries == null || SeriesTypeList == null)
				return;
			// Flags are only restyled when PassedSeries and SeriesTypeList have the same count. A
			// mismatch means the two lists are out of sync, and SetValues could then clear every
			// series.
			if (PassedSeries.Count != SeriesTypeList.Count)
				return;
			SetSeriesFlags();
			// this will cause each indicator to clear all it's series and Recalculate.
			SetValues();
		}
		/// <summary>
		/// Whether the point x,y (chart pixels) hits this indicator on layer: by default, one of the
		/// DetectRects the last draw left, on DetectRectLayer. Indicators that draw lines override it.
		/// </summary>
		public virtual bool Detect(Layer layer, List<Series> series, int x, int y)
		{
			if (layer != DetectRectLayer) return false;
			foreach (Rectangle r in DetectRects)
				if (r.Contains(x, y)) return true;
			return false;
		}
		public bool Hidden
		{
			// The indicator is hidden if either of the two reserved flag parameters is set, so
			// every indicator's definitions must include both IDs or this getter fails.
			get { return ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue; }
		}
		/// <summary>
		/// Walks the candles and places the indicator values into the series, either fully or from the last saved state
		/// </summary>
		public void BaseRecalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// The clip point is reset on every pass so a value left from an earlier recalc never
			// limits this one.
			SetXClipPoint = 0;
			// An indicator that declares series types but was handed none has nowhere to place
			// values, so nothing is calculated. An indicator with no series types may still run,
			// for example to draw custom shapes.
			if ((series == null || series.Count == 0) && SeriesTypeList.Count != 0)
				return;
			// An interval of exactly 1 means X is the candle's position in the list. Any other
			// interval means X is a timestamp and steps by that interval, so gaps between candles
			// are filled with synthetic points.
			bool timeBased = interval != 1;
			// The assert only fires in debug builds. In release a null candles list gets past it
			// and is handled by the Count check below, while a null series list has already
			// returned above unless SeriesTypeList is empty.
			Debug.Assert(candles != null && series != null, "INDICATOR NULL CANDLES or SERIES");
			PassedSeries = series;
			// The wrapper is rebuilt on every pass so the Inverted flag and interval used by
			// DoCalcAndPlaceValue always match this call.
			PassedCandles = new PassedCandlesClass(candles, Inverted, interval);
			try
			{
				if (PassedSeries == null || SeriesTypeList == null)
					return;
				// SetValues is only run on a full recalc, because it may clear and restyle every
				// series. An incremental pass keeps the series and the saved state as they are.
				if (FullRecalc)
				{
					SetSeriesFlags();
					SetValues();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Shutdown, null, null, ex,
					String.Format("SetValues problem passedseries.count={0}", PassedSeries == null ? "null" : PassedSeries.Count.ToString()));
				return;
			}
			if (candles == null || candles.Count == 0)
				return;
			// A full recalc clears every series and rewinds all three cursors before ClearState,
			// so indicator state and series contents start from the same empty point.
			if (FullRecalc)
			{
				foreach (var s in series)
					s.Clear();
				lastInCandles = 0;
				lastInSeries = 0;
				seriesIndex = 0;
				candleIndex = 0;
				ClearState();
			}
			else
			{
				seriesIndex = lastInSeries;
				candleIndex = lastInCandles;
				RestoreState();
			}
			double xCoord = 0;
			// The candle list became shorter than the saved position, for example after a reload.
			// The saved state no longer lines up, so the method falls back to a full recalc. The
			// recursive call always runs with FullRecalc true, which resets lastInCandles to 0, so
			// it cannot hit this branch again.
			if (lastInCandles >= candles.Count)
			{
				BaseRecalculate(candles, interval, series, true);
				seriesIndex++;
				return;
			}
			try
			{
				xCoord = timeBased ? candles[lastInCandles].Timestamp : lastInCandles;
			}
			catch (Exception ex)
			{
				if (candles.Count > 100)
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex,
						String.Format("Indicator recalc problem lastcandles={0} count={1}", lastInCandles, candles.Count));
				BaseRecalculate(candles, interval, series, true);
				seriesIndex++;
				return;
			}
			ChartCandle lastCandle = new ChartCandle();
			// In time mode the end is one past the last timestamp, so the last candle is still
			// visited when xCoord lands exactly on it. In index mode the end is the candle count,
			// so indices run from 0 to Count-1.
			long end = timeBased ? candles[candles.Count - 1].Timestamp + 1 : candles.Count;
			while (xCoord < end)
			{
				bool onCandle = false;
				// If stepping by the interval overshoots the next real candle, xCoord snaps back
				// to that candle's timestamp. A candle with an irregular time is therefore never
				// skipped. For example, with interval 60, a candle at 150 and xCoord at 180 gives
				// xCoord = 150.
				if (timeBased && xCoord > candles[candleIndex].Timestamp)
					xCoord = candles[candleIndex].Timestamp;
				// A tolerance of 1 in time mode lets timestamps that differ by a rounding unit
				// still count as on-candle.
				if (!timeBased || Math.Abs(xCoord - candles[candleIndex].Timestamp) <= 1)
				{
					onCandle = true;
					// State is saved just before the last candle is processed, so the next
					// incremental pass can redo only this still-forming bar. An indicator with
					// NeverRecalcsCurrent set stops here and never plots the forming bar.
					if (candleIndex == candles.Count - 1)
					{
						SaveState();
						lastInCandles = candleIndex;
						lastInSeries = seriesIndex;
						if (_neverRecalcsCurrent)
							return;
					}
					// This goes through PassedCandles, not the raw list, so the Inverted handling
					// and the bounds check in its indexer apply.
					lastCandle = PassedCandles[candleIndex];
					candleIndex++;
				}
				// Between candles, the last close is carried forward as a flat candle with zero
				// volume. Time-based gaps then plot as level values instead of repeating the
				// previous bar's range.
				if (!onCandle)
				{
					// no candle at this point, so carry the last close forward as a flat candle
					lastCandle.Volume = 0;
					lastCandle.Open = lastCandle.Close;
					lastCandle.High = lastCandle.Close;
					lastCandle.Low = lastCandle.Close;
				}
				DoCalcAndPlaceValue(xCoord, lastCandle, interval, onCandle, FullRecalc);
				// In index mode the interval is 1, so xCoord and candleIndex advance together.
				// seriesIndex advances on every point, including gap fills, so series length can
				// exceed the candle count.
				xCoord += interval;
				seriesIndex++;
			}
		}
		// Determines how many bars you should use for your data history
		// Each indicator writer must manually enter how many extra bars are needed for accurate long calculations
		// to be made.  Because most indicators use EMA's (which are slow to converge), we'll automatically multiply your 
		// answer by 10. (standard indicators only)
		// You only need to add the safety net onto how long the moving averages in your indicator are.  You don't need
		// to take into account input and output parameter calculations, and you don't need to calculate ATR's.
		/// <summary>
		/// Number of bars needed for an accurate reading on the last bar.
		/// </summary>
		/// <returns></returns>
		public virtual int BarsNeededForAccurateValue()
		{
			return 0;
		}
		// Every standard indicator must call this around their MA lengths
		protected int AdjustForEMA(int bars)
		{
			// The length is tripled to give EMA-based values time to settle. For example, 20 bars
			// becomes 60.
			return bars * 30 / 10;
		}
		/// <summary>
		/// Calculates the next value in the mothership based on the Value of one of the following Candle Items
		/// using BasedOn</summary>
		/// Standard Input parameters, which are passed into currentvalues and baseindicator
		/// <param name="C">the candle</param>
		/// <param name="BasedOn">Close,Open,High,Low,(O+C)/2,(H+L)/2,(H+L+C)/3,(H+L+O+C)/4</param>
		/// <returns></returns>
		public double GetCandleValue(ChartCandle C, int BasedOn)
		{
			// Any BasedOn outside 0 to 7 returns 0. NaN inputs also give 0, so gaps in the price
			// data never spread NaN into the calculations.
			double val = 0;
			switch (BasedOn)
			{
				case 0: // Close
					val = C.Close;
					break;
				case 1: // Open
					val = C.Open;
					break;
				case 2: // High
					val = C.High;
					break;
				case 3: // Low
					val = C.Low;
					break;
				case 4: // (H+L)/2
					val = (C.High + C.Low) / 2;
					break;
				case 5: // (O+C)/2
					val = (C.Open + C.Close) / 2;
					break;
				case 6: // (H+L+C)/3
					val = (C.High + C.Low + C.Close) / 3;
					break;
				case 7: // (H+L+C+O)/4
					val = (C.Open + C.High + C.Low + C.Close) / 4;
					break;
			}
			if (double.IsNaN(val))
				return 0;
			return val;
		}

		public double GetHistQuoteValue(HistQuote C, int BasedOn)
		{
			double val = 0;
			switch (BasedOn)
			{
				case 0: // Close
					val = C.Close;
					break;
				case 1: // Open
					val = C.Open;
					break;
				case 2: // High
					val = C.High;
					break;
				case 3: // Low
					val = C.Low;
					break;
				case 4: // (H+L)/2
					val = (C.High + C.Low) / 2;
					break;
				case 5: // (O+C)/2
					val = (C.Open + C.Close) / 2;
					break;
				case 6: // (H+L+C)/3
					val = (C.High + C.Low + C.Close) / 3;
					break;
				case 7: // (H+L+C+O)/4
					val = (C.Open + C.High + C.Low + C.Close) / 4;
					break;
			}
			if (double.IsNaN(val))
				return 0;

			return val;
		}


		// Because we've implemented a form of caching, it is possible to make sure that a BaseIndicator had been
		// updated BEFORE an indicator that's dependent on it (one below it) needs its chartvalues.
		// If you just call SetValue (if you depend on a baseindicator), or if you have custom code that uses one, you need
		// to also call BaseIndicator.SetValue().  It just makes the recalc complete and faster.
		/// <summary>
		/// Given the series and a an X-Coord, return the left and right indices
		/// which can be SetValue'd to get current X-Coord values
		/// Because TeeChart doesn't currently support this type of call.. (It assumes timeBased series)
		/// </summary>
		/// <param name="X"></param>
		/// <param name="left">Set by reference</param>
		/// <param name="right">Set by reference</param>
		public static void FindXPointInSeries(Series Ser, double X, ref int left, ref int right)
		{
			// Returns the pair of indices that bracket X. Both are equal on an exact match, and
			// both point at the nearest end when X is outside the series. For an empty series,
			// right is -1, which callers use as the empty signal.
			try
			{
				left = 0;
				right = Ser.XValues.Count - 1;
				if (right < 0)
					return;
				if (X < Ser.XValues[left])
				{
					right = left;
					return;
				}
				if (X > Ser.XValues[right])
				{
					left = right;
					return;
				}
				// The search is a bisection over XValues and assumes they are sorted ascending.
				while (right > left + 1)
				{
					var i = (right + left) / 2;
					if (X < Ser.XValues[i])
						right = i;
					else if (X > Ser.XValues[i])
						left = i;
					else
					{
						left = i;
						right = i;
						return;
					}
				}
				// Since we use 30% width, then also widen the space for the value to 30 indices
				for (var i = 0; i < 30; i++)
				{
					if (left - i < 0)
						break;
					if (Ser.YValues[left - i] != 0)
					{
						left = left - i;
						break;
					}
				}
				for (var i = 0; i < 30; i++)
				{
					if (right + i >= Ser.Count)
						break;
					if (Ser.YValues[right + i] != 0)
					{
						right = right + i;
						break;
					}
				}
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Shutdown, null, null, ex, "FindXPointInSeries Indicator"); }
		}
		/// <summary>
		/// Convenience overload: the first and last values are computed into a scratch variable and
		/// discarded.
		/// </summary>
		public static double GetSeriesMinMaxY(Series Ser, ref double min, ref double max, double xmin, double xmax, bool IgnoreZeros = false, double PercentWithin = 0)
		{
			double d = 0;
			return GetSeriesMinMaxY(Ser, ref d, ref d, ref min, ref max, xmin, xmax, IgnoreZeros, PercentWithin);
		}
		/// <summary>
		/// The min and max points are written into minmax[0] and minmax[1], so the caller must pass
		/// an array with at least two elements. Zero values are always skipped here.
		/// </summary>
		public static double GetCandleMinMaxY(Series Ser, ref double firstvalue, ref double lastvalue, ref PointDouble[] minmax,
			double xmin, double xmax)
		{
			int index = 0;
			double sum = 0;
			double min = Double.MaxValue;
			double max = Double.MinValue;
			if (Ser.XValues.Count == 0)
				return 0;
			try
			{
				//we can still get min's that are stupid huge for wierd series that we arent generally looking at for min/max
				//like FakeCandls, so we must test Y.Value[i] > 0.  BusinessDay was crazy before
				int i = 0;
				int j = 0;
				FindXPointInSeries(Ser, xmin, ref i, ref j);
				// j == -1 only happens for an empty series, which is already rejected above. It is
				// kept as a guard against a series emptied in between.
				if (j == -1)
					return 0;
				// An exact hit uses that index. Otherwise the start moves to the right-hand
				// bracket so it lies inside the range, and the end moves to the left-hand bracket,
				// so the scan stays within [xmin, xmax].
				int minind = (Ser.XValues[i] == xmin ? i : j);
				FindXPointInSeries(Ser, xmax, ref i, ref j);
				int maxind = (Ser.XValues[j] == xmax ? j : i);
				if (maxind == -1)
					maxind = Ser.XValues.Count - 1;
				// The range lies entirely outside the series, so there is nothing to measure.
				if (Ser.XValues[minind] > xmax || Ser.XValues[maxind] < xmin)
					return 0;

				if (Ser is Candle)
				{
					Candle thisser = Ser as Candle;
					firstvalue = thisser.CloseValues[minind];
					// When the range ends on the last candle, the close of the one before it is
					// reported. This keeps a still-forming last bar out of the last value. A
					// single-candle series uses its only close.
					if (maxind == thisser.Count - 1 && thisser.Count > 1)
						lastvalue = thisser.CloseValues[maxind - 1];
					else
						lastvalue = thisser.CloseValues[maxind];
					for (index = minind; index <= maxind; index++)
					{
						var min_val = thisser.LowValues[index];
						if (min_val != 0 && min_val < min)
						{
							min = min_val;
							minmax[0].X = thisser.XValues[index];
							minmax[0].Y = min_val;
						}
						var max_val = thisser.HighValues[index];
						if (max_val != 0 && max_val > max)
						{
							max = max_val;
							minmax[1].X = thisser.XValues[index];
							minmax[1].Y = max_val;
						}
					}
				}
				else
				{
					firstvalue = Ser.YValues[minind];
					lastvalue = Ser.YValues[maxind];
					for (index = minind; index <= maxind; index++)
					{
						var newval = Ser.YValues[index];
						if (newval != 0 && newval < min)
						{
							min = newval;
							minmax[0].X = Ser.XValues[index];
							minmax[0].Y = newval;
						}
						if (newval != 0 && newval > max)
						{
							max = newval;
							minmax[1].X = Ser.XValues[index];
							minmax[1].Y = newval;
						}
					}
				}
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Shutdown, null, null, ex, String.Format("GetSeriesMinMax Indicator")); }
			return sum;
		}
		/// <summary>
		/// Gets the min and max values of a series between two X points (can do times too)
		/// </summary>
		/// <param name="Ser"></param>
		/// <param name="xmin"></param>
		/// <param name="xmax"></param> 
		/// <param name="IgnoreZeros"></param>
		/// <returns></returns>
		public static double GetSeriesMinMaxY(Series Ser, ref double firstvalue, ref double lastvalue, ref double min, ref double max, double xmin, double xmax, bool IgnoreZeros, double PercentWithin = 0)
		{
			int index = 0;
			double sum = 0;
			double startmin = min;
			double startmax = max;
			if (Ser.XValues.Count == 0)
				return 0;
			try
			{
				//we can still get min's that are stupid huge for wierd series that we arent generally looking at for min/max
				//like FakeCandls, so we must test Y.Value[i] > 0.  BusinessDay was crazy before
				int i = 0;
				int j = 0;
				FindXPointInSeries(Ser, xmin, ref i, ref j);
				if (j == -1)
					return 0;
				// Same bracket-to-inside rule as in GetCandleMinMaxY: an inexact start takes the
				// right bracket and an inexact end takes the left.
				int minind = (Ser.XValues[i] == xmin ? i : j);
				FindXPointInSeries(Ser, xmax, ref i, ref j);
				int maxind = (Ser.XValues[j] == xmax ? j : i);
				if (maxind == -1)
					maxind = Ser.XValues.Count - 1;
				if (Ser.XValues[minind] > xmax || Ser.XValues[maxind] < xmin)
					return 0;

				if (Ser is Candle)
				{
					Candle thisser = Ser as Candle;
					firstvalue = thisser.CloseValues[minind];
					lastvalue = thisser.CloseValues[maxind];
					for (index = minind; index <= maxind; index++)
					{
						if (!IgnoreZeros || thisser.LowValues[index] != 0)
							min = Math.Min(min, thisser.LowValues[index]);
						if (!IgnoreZeros || thisser.HighValues[index] != 0)
							max = Math.Max(max, thisser.HighValues[index]);
					}
				}
				else if (Ser is HighLow)
				{
					HighLow thisser = Ser as HighLow;
					// For a band, both edges feed both min and max, so an inverted band with low
					// above high still widens the range correctly.
					firstvalue = thisser.HighValues[minind];
					lastvalue = thisser.HighValues[maxind];
					for (index = minind; index <= maxind; index++)
					{
						if (!IgnoreZeros || thisser.LowValues[index] != 0)
						{
							min = Math.Min(min, thisser.LowValues[index]);
							max = Math.Max(max, thisser.LowValues[index]);
						}
						if (!IgnoreZeros || thisser.HighValues[index] != 0)
						{
							min = Math.Min(min, thisser.HighValues[index]);
							max = Math.Max(max, thisser.HighValues[index]);
						}
					}
				}
				else
				{
					firstvalue = Ser.YValues[minind];
					lastvalue = Ser.YValues[maxind];
					index = minind;
					while (index <= maxind)
					{
						var newval = Ser.YValues[index];
						// NaN is skipped entirely. Math.Min and Math.Max would otherwise propagate
						// NaN into the axis range.
						if (double.IsNaN(newval))
						{
							// do nothing
						}
						else
						{
							if (!IgnoreZeros || newval != 0)
							{
								if (PercentWithin == 0)
								{
									min = Math.Min(min, newval);
									max = Math.Max(max, newval);
								}
								else
								{
									// With PercentWithin set, only values within that percentage
									// of the starting min or max can extend them. This drops far
									// outliers. For example, with startmax 100 and PercentWithin
									// 10, only values between 90 and 110 can raise max. This
									// assumes the seeds are positive.
									if (Math.Abs(newval - startmin) < startmin * PercentWithin / 100)
										min = Math.Min(min, newval);
									if (Math.Abs(newval - startmax) < startmax * PercentWithin / 100)
										max = Math.Max(max, newval);
								}
							}
							// Zeros are skipped for min and max when IgnoreZeros is set, but they
							// still count toward the sum.
							sum += newval;
						}
						index++;
					}
					// The divisor counts every index in the span, including NaN entries that added
					// nothing to the sum.
					if (maxind - minind + 1 > 0)
						sum /= (maxind - minind + 1);
				}
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Shutdown, null, null, ex, String.Format("GetSeriesMinMax Indicator")); }
			return sum;
		}

		public bool MultiAxis
		{
			get
			{
				return SeriesAxes.Count > 0;
			}
		}
		public virtual double[] GetYAxisGrid(double xmin, double xmax, out string Format)
		{
			Format = null;
			return null;
		}
		public virtual void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			foreach (Series ser in series)
			{
				if (ser.Visible)
				{
					// FastLine series that hide zeros also keep zeros out of the axis range, so a
					// gap does not pull the axis down to 0.
					if (ser is FastLine)
						Indicator.GetSeriesMinMaxY(ser, ref min, ref max, xmin, xmax, !((FastLine)ser).ShowZeros, 0);
					else
						Indicator.GetSeriesMinMaxY(ser, ref min, ref max, xmin, xmax, false, 0);
				}
			}
		}

		//Optimized indicator drawing routines.  used to be called multiple times, but not calculated thanks to the cacheing
		//mothership does.  They can be called as many times as we wants now ( doesnt allocate each time).

		protected void DrawSquare(Graphics3D g, Color FillColor, int x, int y, int w = -1, int t = 1)
		{
			var c = g.Brush.Color;
			g.Brush.Color = FillColor;
			g.Brush.Transparency = 0;
			g.Pen.Color = FillColor;
			g.Pen.Width = 1;
			if (w == -1)
				w = Math.Max(3, Math.Min(CandleWidth - 2, 9));
			w = w + t;
			g.Rectangle((x - w / 2), (y - w / 2), (x - w / 2) + w, (y - w / 2) + w);
			// Only the brush colour is restored. The transparency and pen settings stay changed
			// for the next draw.
			g.Brush.Color = c;
		}

		protected void DrawRectangle(Graphics3D g, Color FillColor, int x1, int y1, int x2, int y2)
		{
			var c = g.Brush.Color;
			g.Brush.Color = FillColor;
			// Alpha (0 to 255) is converted to TeeChart transparency (0 to 100 percent). For
			// example, A = 128 gives (127 * 100) / 255 = 49.
			g.Brush.Transparency = ((255 - FillColor.A) * 100) / 255;
			g.Pen.Color = FillColor;
			g.Pen.Width = 1;
			g.Rectangle(x1, y1, x2, y2);
			g.Brush.Color = c;
		}

		protected void DrawArrowUp(Graphics3D g, Color FillColor, int x, int y, double height, double w = -1)
		{
			var c = g.Brush.Color;
			g.Brush.Color = FillColor;
			g.Brush.Transparency = 0;
			g.Pen.Color = FillColor;
			g.Pen.Width = 1;

			if (w == -1) w = Math.Max(3, Math.Min(CandleWidth - 2, 9));
			// w becomes the half-width of the arrow head. The shaft is kept at least 4 pixels
			// longer than the head, so a small height never turns the arrow inside out.
			w /= 2;
			if (height < w + 4)
				height = w + 4;

			PointDouble[] arr = new PointDouble[]
			{
				new PointDouble(x, y),
				new PointDouble((x + w + 1 ), (y + w + 1 )),
				new PointDouble((x + w / 2),  (y + w + 1)),
				new PointDouble((x + w / 2),  (y + height)),
				new PointDouble((x - w / 2),  (y + height)),
				new PointDouble((x - w / 2),  (y + w + 1)),
				new PointDouble((x - w - 1 ), (y + w + 1 ))
			};
			g.Polygon(arr);
			g.Brush.Color = c;
		}

		protected void DrawArrowDown(Graphics3D g, Color FillColor, int x, int y, double height, double w = -1)
		{
			var c = g.Brush.Color;
			g.Brush.Color = FillColor;
			g.Brush.Transparency = 0;
			g.Pen.Color = FillColor;
			g.Pen.Width = 1;

			if (w == -1) w = Math.Max(3, Math.Min(CandleWidth - 2, 9));
			w /= 2;
			if (height < w + 4)
				height = w + 4;

			PointDouble[] arr = new PointDouble[]
			{
				new PointDouble(x, y),
				new PointDouble((x + w + 1), (y - w - 1 )),
				new PointDouble((x + w / 2),  (y - w - 1)),
				new PointDouble((x + w / 2),  (y - height)),
				new PointDouble((x - w / 2),  (y - height)),
				new PointDouble((x - w / 2),  (y - w - 1)),
				new PointDouble((x - w - 1 ), (y - w - 1 ))
			};
			g.Polygon(arr);
			g.Brush.Color = c;
		}

		/// <summary>
		/// Returns appropriate new width for highlighting a line
		/// </summary>
		/// <param name="wid"></param>
		/// <returns></returns>
		public int highlightwidth(int wid = 1)
		{
			if (_highlighted && Chart_IndSelectHighlight && Chart_IndSelectThickness)
			{
				// Thin lines (width 0 or 1) jump to 2 so the highlight is visible. Wider lines
				// grow by half, using integer arithmetic: for example, 3 becomes 4 and 4 becomes
				// 6.
				if (wid == 0 || wid == 1)
					wid = 2;
				else
					wid = (wid * 3) / 2;
			}
			return wid;
		}

		/// <summary>
		/// True if options are set for this and this instance is highlighted.  Indicator writers SHOULD use
		/// this for colorset changing, highlightits, etc
		/// </summary>
		public bool UseColorHighlight
		{
			get
			{
				return
				Chart_IndSelectHighlight &&
				Chart_IndSelectColor &&
				Highlighted;
			}
		}

		/// <summary>
		/// True if options are set for this and this instance is highlighted.  Indicator writers SHOULD use
		/// this for colorset changing, highlightits, etc
		/// </summary>
		public bool UseColorHighlightBand
		{
			get
			{
				return
					HighlightFlag_ColorArea &&
					Chart_IndSelectHighlight &&
					Chart_IndSelectColor &&
					Highlighted;
			}
		}

		/// <summary>
		/// True if options are set for this and this instance is highlighted.  Indicator writers SHOULD use
		/// this for colorset changing, highlightits, etc
		/// </summary>
		public bool UseColorHighlightBarsAndShapes
		{
			get
			{
				return
					HighlightFlag_ColorBarsAndShapes &&
					Chart_IndSelectHighlight &&
					Chart_IndSelectColor &&
					Highlighted;
			}
		}

		// It takes ~18 parameter name definitions to completely set a high low band's style.
		// An easy way to check the color style and band colors for an HighLow Series.
		public void SetBandStyle(HighLow series, int ColorIDUp, int ColorIDDown)
		{
			if (series == null || Parent == null)
				return;
			ParVal val = ParamValues[ColorIDUp];
			using (var pen = new Pen(Color.White))
			{
				// The dash style is read from the parameter's third value. A scratch GDI pen
				// converts it to the matching DashStyle and dash pattern, which are then copied
				// onto the TeeChart pen.
				MTUtil.SetLineStyle(pen, (DashStyle)val.Values[2].Int);
				series.HighPen.Style = pen.DashStyle;
				if (pen.DashStyle != DashStyle.Solid)
					series.HighPen.DashPattern = pen.DashPattern;
			}
			// Pens 2 pixels or wider get round caps so segment joins look continuous. Thinner pens
			// keep flat caps.
			if (series.HighPen.Width >= 2)
				series.HighPen.EndCap = LineCap.Round;
			else
				series.HighPen.EndCap = LineCap.Flat;
			val = ParamValues[ColorIDDown];
			using (var pen = new Pen(Color.White))
			{
				MTUtil.SetLineStyle(pen, (DashStyle)val.Values[2].Int);
				series.LowPen.Style = pen.DashStyle;
				if (pen.DashStyle != DashStyle.Solid)
					series.LowPen.DashPattern = pen.DashPattern;
			}
			if (series.LowPen.Width >= 2)
				series.LowPen.EndCap = LineCap.Round;
			else
				series.LowPen.EndCap = LineCap.Flat;
		}
		// An easy way to check the color for a Indicator series given the ColorID
		// if your indicator uses the new ColorChangeOverTime bool, use a helper function to set it
		// so that it gets updated with new background color changes
		// and you only have to do it at full SetValues and only once per ParamValue    
		[MTNoAutoComplete]
		public void SetColorThicknessStyle(Series series, int ColorID, bool faded = false)
		{
			if (series == null || Parent == null)
				return;
			if (series is FastLine)
			{
				// didnt see a priority to allow extending the length of the line, we can draw these lines manually in
				// an indicator when we do draw custom (we wont have the weird gaps between the lines in the area/band series)
				ParVal val = ParamValues[ColorID];
				if (val == null)
					return;
				FastLine line = (FastLine)series;
				// The highlight colour replaces the configured colour for every line while
				// highlighting is active. Otherwise the configured colour is resolved for the
				// parent's colour set.
				Color currentcolor = val == null ? Color.Empty : UseColorHighlight ? SettingsSelectedColor : val.ColorValue.GetColor(Parent.ColorSetID);
				// Fading blends the colour halfway toward the chart background.
				if (faded)
					currentcolor = currentcolor.Fade(ChartColors.Back1, 0.5);
				line.LinePen.Color = currentcolor;
				line.LinePen.Width = highlightwidth(val == null ? 1 : val.ExtraIntValue);
				using (var pen = new Pen(Color.White))
				{
					MTUtil.SetLineStyle(pen, (DashStyle)val.Values[2].Int);
					line.LinePen.Style = pen.DashStyle;
					if (pen.DashStyle != DashStyle.Solid)
						line.LinePen.DashPattern = pen.DashPattern;
				}
				if (line.LinePen.Width >= 2)
					line.LinePen.EndCap = LineCap.Round;
				else
					line.LinePen.EndCap = LineCap.Flat;
				// A fully transparent colour turns the series inactive, which also drops it from
				// drawing.
				if (currentcolor.A == 0)
					line.Active = false;
			}
			else if (series is Line)
			{
				ParVal val = ParamValues[ColorID];
				Line line = (Line)series;
				Color currentcolor = UseColorHighlight ? SettingsSelectedColor : val.ColorValue.GetColor(Parent.ColorSetID);
				if (faded)
					currentcolor = currentcolor.Fade(ChartColors.Back1, 0.5);
				line.LinePen.Color = currentcolor;
				line.LinePen.Width = highlightwidth(val == null ? 1 : val.ExtraIntValue);
				line.LinePen.Style = (DashStyle)(val == null ? 0 : val.Values[2].Int);
				line.Color = currentcolor;
				if (line.Color.A == 0)
					line.Active = false;
			}
		}
		private string _valueFormatString = null;
		public string ValueFormatString
		{
			get { return _valueFormatString; }
			set { _valueFormatString = value; }
		}

		protected Color SettingsSelectedColor
		{
			get
			{
				// Colour ID 11 is resolved for the parent's colour set. With no parent attached,
				// black is used.
				return Parent == null ? Color.Black : new MTColor(11).GetColor(this.Parent.ColorSetID);
			}
		}

		protected void SetHighLowColors(HighLow TheSeries, bool ShowBand, int ColorTop, int ColorBot, int ColorBand, bool faded = false)
		{
			if (Parent == null)
				return;
			TheSeries.Pen.Visible = false;
			TheSeries.HighBrush.Visible = ShowBand;
			// A colour ID of -1 turns that edge's pen off instead of styling it.
			if (ColorTop != -1)
			{
				ParVal val = ParamValues[ColorTop];
				Color currentcolor = UseColorHighlight ? SettingsSelectedColor : val.ColorValue.GetColor(Parent.ColorSetID);
				if (faded)
					currentcolor = currentcolor.Fade(ChartColors.Back1, 0.5);
				TheSeries.HighPen.Color = currentcolor;
				TheSeries.HighPen.Width = highlightwidth(val.ExtraIntValue);
				using (var pen = new Pen(Color.White))
				{
					MTUtil.SetLineStyle(pen, (DashStyle)val.Values[2].Int);
					TheSeries.HighPen.Style = pen.DashStyle;
					if (pen.DashStyle != DashStyle.Solid)
						TheSeries.HighPen.DashPattern = pen.DashPattern;
				}
				TheSeries.HighPen.Visible = true;
			}
			else
			{
				TheSeries.HighPen.Visible = false;
			}
			if (ColorBot != -1)
			{
				ParVal val = ParamValues[ColorBot];
				Color currentcolor = UseColorHighlight ? SettingsSelectedColor : val.ColorValue.GetColor(Parent.ColorSetID);
				if (faded)
					currentcolor = currentcolor.Fade(ChartColors.Back1, 0.5);
				TheSeries.LowPen.Color = currentcolor;
				TheSeries.LowPen.Width = highlightwidth(val.ExtraIntValue);
				using (var pen = new Pen(Color.White))
				{
					MTUtil.SetLineStyle(pen, (DashStyle)val.Values[2].Int);
					TheSeries.LowPen.Style = pen.DashStyle;
					if (pen.DashStyle != DashStyle.Solid)
						TheSeries.LowPen.DashPattern = pen.DashPattern;
				}
				TheSeries.LowPen.Visible = true;
			}
			else
			{
				TheSeries.LowPen.Visible = false;
			}
			if (ShowBand && ColorBand != -1)
			{
				ParVal val = ParamValues[ColorBand];
				Color bandcolor = UseColorHighlightBand ? SettingsSelectedColor : val.Values[0].Color.GetColor(Parent.ColorSetID);
				if (faded)
					bandcolor = bandcolor.Fade(ChartColors.Back1, 0.5);
				TheSeries.HighBrush.Color = bandcolor;
				// max transparency should be cut off at 50% for printing, which is 200 out of 255
				// this code already checks for certain printing and only reduces the transparency by 50% (via the DUSK measurement)
				// if we're instead on a background that is COLORFUL and not dark/white.  so we have to duplicate this more, and use
				// the same more conservative measurements for all cases as well.
				TheSeries.HighBrush.Transparency = Math.Min(100, Math.Max(0, 100 - (MTColor.ForPrinting ? (val.Values[1].Int > 50 ? 50 : val.Values[1].Int) : val.Values[1].Int)));
				TheSeries.HighBrush.Visible = (TheSeries.HighBrush.Transparency != 100);
			}
			else
			{
				TheSeries.HighBrush.Visible = false;
			}
		}
		protected void SetHighLowColors(HighLow TheSeries, bool ShowBand, int ColorTop, int ColorBot, int ColorBandPos, int ColorBandNeg, bool faded = false)
		{
			if (Parent == null)
				return;
			// The single-band overload styles the edges and the high brush first. The positive and
			// negative brushes are then set here, and those values win. Unlike the overload, these
			// transparencies are not clamped.
			SetHighLowColors(TheSeries, ShowBand, ColorTop, ColorBot, ColorBandPos, faded);
			if (ColorBandNeg != -1 && ShowBand)
			{
				ParVal val = ParamValues[ColorBandNeg];
				Color bandcolor = UseColorHighlightBand ? SettingsSelectedColor : val.Values[0].Color.GetColor(Parent.ColorSetID);
				if (faded)
					bandcolor = bandcolor.Fade(ChartColors.Back1, 0.5);
				TheSeries.LowBrush.Color = bandcolor;
				TheSeries.LowBrush.Transparency = 100 - (MTColor.ForPrinting ? (val.Values[1].Int > 50 ? 50 : val.Values[1].Int) : val.Values[1].Int);
				TheSeries.LowBrush.Visible = (TheSeries.LowBrush.Transparency != 100);
			}
			else
			{
				TheSeries.LowBrush.Visible = false;
			}
			if (ColorBandPos != -1 && ShowBand)
			{
				ParVal val = ParamValues[ColorBandPos];
				Color bandcolor = UseColorHighlightBand ? SettingsSelectedColor : val.Values[0].Color.GetColor(Parent.ColorSetID);
				if (faded)
					bandcolor = bandcolor.Fade(ChartColors.Back1, 0.5);
				TheSeries.HighBrush.Color = bandcolor;
				TheSeries.HighBrush.Transparency = 100 - (MTColor.ForPrinting ? (val.Values[1].Int > 50 ? 50 : val.Values[1].Int) : val.Values[1].Int);
				TheSeries.HighBrush.Visible = (TheSeries.HighBrush.Transparency != 100);
			}
			else
			{
				TheSeries.HighBrush.Visible = false;
			}
		}
		//Because Prevclose tends to lag in most indicator.  hmm.  this preclines may be in slowing the bars a tiny bit.
		protected double GetTrueRange(double High, double Low, double PrevClose)
		{
			// With no previous close (0 is treated as none), the true range is just the bar's high
			// minus low. Otherwise it is the largest of high-low, |high-prevclose| and
			// |low-prevclose|. For example, H 12, L 10 and prev close 8 give 4.
			if (PrevClose == 0)
				return High - Low;
			return Math.Max(Math.Max(High - Low, Math.Abs(High - PrevClose)), Math.Abs(Low - PrevClose));
		}
		#endregion
	}
}
