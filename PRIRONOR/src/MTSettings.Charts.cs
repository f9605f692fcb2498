/*
 * Exposes chart, pressure and Level II settings as static properties that read from and write to a
 * backing store, mostly RUserConfig, with a few routed to ScriptPrompt, AppConfig or
 * CurrentApp.SDATA instead. Most setters compare the incoming value with the stored one and, only
 * when it differs, write it and queue a notification through OnPropertyChangedAsync on
 * ChartSettingsChanged or DOMSettingsChanged, passing the property name as a string. Several
 * setters skip the comparison or the notification, so listeners do not hear of every change. The
 * attributes give a settings UI its category, label, description and min/max range; the setters
 * themselves do not clamp to those ranges. A few setters have side effects, such as resetting
 * LastSDATAClearExpired, pushing the day count into SDATA or erasing loaded annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Newtonsoft.Json;
using RegWin;

namespace PRIRONOR
{
	public static partial class MTSettings
	{

		#region CHART SETTINGS
		// CHART SETTINGS
		[Category("AppAppearance")]
		[MTProperty("PRESSURE - Show Net Imbalance Only", PropDisplayType.Boolean, "This affects how Pressure is shown. If it is Net Imbalance, then only the difference between buy/sell pressure shows, otherwise both buy and sell pressure is shown.")]
		public static bool PRESSURE_ShowNetImbalance
		{
			get { return RUserConfig.PRESSURE_ShowNetImbalance; }
			// Mirrors the new value into PRESSURE_ShowNetImbalance_REF in the same step, so the
			// two stay in sync; no change notification is raised for this setting.
			set { if (RUserConfig.PRESSURE_ShowNetImbalance != value) { RUserConfig.PRESSURE_ShowNetImbalance = value; PRESSURE_ShowNetImbalance_REF = value;  } }
		}

		public static bool LEVELII_SaveBidAskSize
		{
			// Reads and writes ScriptPrompt rather than RUserConfig, with no equality check or
			// notification, so every assignment writes through.
			get { return ScriptPrompt.LEVELII_SaveBidAskSize; }
			set { ScriptPrompt.LEVELII_SaveBidAskSize = value; }
		}
		public static int LEVELII_Performance
		{
			get { return RUserConfig.LEVELII_Performance; }
			// Raises DOMSettingsChanged rather than ChartSettingsChanged, so only listeners on
			// that event see Level II performance changes.
			set { if (RUserConfig.LEVELII_Performance != value) { RUserConfig.LEVELII_Performance = value; OnPropertyChangedAsync(DOMSettingsChanged, "LEVELII_Performance"); } }
		}

		[Category("ChartsGeneral")]
		[MTDisplayMinMax(0, 2000)]
		public static int CHART_Performance
		{
			get { return RUserConfig.CHART_Performance; }
			// Stores only, with no notification, so code using this value must re-read it; the 0
			// to 2000 range comes from the attribute alone and is not checked here.
			set { if (RUserConfig.CHART_Performance != value) { RUserConfig.CHART_Performance = value; } }
		}

		[Category("ChartsGeneral")]
		[MTDisplayMinMaxAttribute(0, 2000)]
		public static int CHART_InlinePerformance
		{
			get { return RUserConfig.CHART_InlinePerformance; }
			// Same pattern as CHART_Performance: the value is written on change, but no event
			// fires.
			set { if (RUserConfig.CHART_InlinePerformance != value) { RUserConfig.CHART_InlinePerformance = value; } }
		}

		public static int CHART_DetailedTickCount
		{
			// Read-only and sourced from AppConfig, so it cannot be changed through these
			// settings.
			get { return AppConfig.CHART_DetailedTickCount; }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Price Line Width on Line Charts", PropDisplayType.Integer, "This effects the measured line on all chart types, not just line charts.")]
		[MTDisplayMinMaxAttribute(1, 6)]
		public static int CHART_LineWidth
		{
			get { return RUserConfig.CHART_LineWidth; }
			// The string passed to the notification is the property name, as in the other setters
			// that notify.
			set { if (RUserConfig.CHART_LineWidth != value) { RUserConfig.CHART_LineWidth = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_LineWidth"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Chart Text Font Size", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(5, 30)]
		public static float CHART_LabelFontSize
		{
			// The size has no storage of its own; it is read from the current label font, which
			// falls back to the 8pt default when nothing is stored.
			get { return CHART_LabelFont.Size; }
			// Builds a font from the current one and the new size through Paintbox.Font and
			// assigns it via CHART_LabelFont, so the change check and notification happen in that
			// setter. For example, setting 12 passes the current font and 12 to Paintbox.Font.
			set { CHART_LabelFont = Paintbox.Font(CHART_LabelFont, value); }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Initial Annotation Font Size", PropDisplayType.Integer, "This font size affects the size of the text that appears in annotations which you have not yet moved your mouse away from.", 3, null)]
		[MTDisplayMinMaxAttribute(5, 30)]
		public static float CHART_FixedTextFontSize
		{
			get { return CHART_FixedTextFont.Size; }
			// Works like CHART_LabelFontSize but goes through CHART_FixedTextFont, whose fallback
			// is 10pt.
			set { CHART_FixedTextFont = Paintbox.Font(CHART_FixedTextFont, value); }
		}

		public static Font CHART_LabelFont
		{
			get
			{
				// When no font is stored, a default is built on each read: Arial at 8pt regular,
				// with "Microsoft Sans Serif" passed as the last argument.
				return RUserConfig.CHART_LabelFont ?? Paintbox.Font("Arial", 8, FontStyle.Regular, "Microsoft Sans Serif");
			}
			set
			{
				// The notification fires only when the stored font differs from the new one under
				// the != operator.
				if (RUserConfig.CHART_LabelFont != value)
				{
					RUserConfig.CHART_LabelFont = value;
					OnPropertyChangedAsync(ChartSettingsChanged, "CHART_LabelFont");
				}
			}
		}

		public static Font CHART_FixedTextFont
		{
			get
			{
				// Fallback for the annotation font: Arial at 10pt regular, with the same
				// "Microsoft Sans Serif" argument as the label font.
				return RUserConfig.CHART_FixedTextFont ?? Paintbox.Font("Arial", 10, FontStyle.Regular, "Microsoft Sans Serif");
			}
			set
			{
				if (RUserConfig.CHART_FixedTextFont != value)
				{
					RUserConfig.CHART_FixedTextFont = value;
					OnPropertyChangedAsync(ChartSettingsChanged, "CHART_FixedTextFont");
				}
			}
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Max # of Days of Intraday Data", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(1, 120)]
		public static int CHART_NumDays
		{
			get
			{
				// Clamps the stored value to the range 1 to MaxStoredDays. If MaxStoredDays were
				// 60, a stored 90 reads as 60, and a stored 0 or any negative value reads as 1.
				return Math.Max(1, Math.Min(RUserConfig.CHART_NumDays, MaxStoredDays));
			}
			set
			{
				if (RUserConfig.CHART_NumDays != value)
				{
					// Only a decrease resets LastSDATAClearExpired to DateTime.MinValue; an
					// increase leaves it alone. The comparison uses the raw stored value, not the
					// clamped one.
					if (value < RUserConfig.CHART_NumDays)
						LastSDATAClearExpired = DateTime.MinValue;
					RUserConfig.CHART_NumDays = value;
					// Runs after the store is updated, so SDATA receives the new value already
					// clamped by the getter. If MaxStoredDays were 60, setting 90 stores 90 while
					// ActualStoredDays becomes 60.
					CurrentApp.SDATA.ActualStoredDays = CHART_NumDays;
					OnPropertyChangedAsync(ChartSettingsChanged, "CHART_NumDays");
				}
			}
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Compress Tick Data to OHLC Beyond X Days", PropDisplayType.Integer, 5, null)]
		[MTDisplayMinMaxAttribute(1, 999)]
		public static int CONSOLIDATE_TickDays
		{
			// Unlike most setters here, this one has no equality check and raises no notification;
			// every assignment is written.
			get { return RUserConfig.CONSOLIDATE_TickDays; }
			set
			{
				// A smaller day count resets LastSDATAClearExpired to DateTime.MinValue, the same
				// way CHART_NumDays does when it shrinks.
				if (value < RUserConfig.CONSOLIDATE_TickDays)
					LastSDATAClearExpired = DateTime.MinValue;
				RUserConfig.CONSOLIDATE_TickDays = value;
			}
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Consolidate Data on Next App Start", PropDisplayType.Boolean, "Compresses Tick Data to OHLC Beyond X Days into 5 minute bars.", 3, null)]
		public static bool SDATA_ConsolidateOnStartup
		{
			get
			{
				return CurrentApp.SDATA.ConsolidateOnStartup;
			}
			set
			{
				// The early return keeps an unchanged assignment from writing or logging.
				if (CurrentApp.SDATA.ConsolidateOnStartup == value) return;
				CurrentApp.SDATA.ConsolidateOnStartup = value;
				// Logs the new value together with the caller's stack trace under the "~INF~"
				// category, so the source of each change can be traced.
				Trace.WriteLine(string.Format("SDATA.ConsolidateOnStartup SET to {0} Stack Trace is:\r\n{1}", value, MiscUtil.StackTrace), "~INF~");
			}
		}

		public static DateTime SDATA_ConsolidatePromptNoShowDate
		{
			get
			{
				// The date is stored as a tick count, so a stored 0 reads back as
				// DateTime.MinValue. DateTimeKind is not kept; values read back with Kind
				// Unspecified.
				return new DateTime(RUserConfig.SDATA_ConsolidatePromptNoShowDate);
			}
			set
			{
				// Only Ticks is saved, so any Kind or offset information on the incoming value is
				// dropped.
				RUserConfig.SDATA_ConsolidatePromptNoShowDate = value.Ticks;
			}
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Active Quote Subscription", PropDisplayType.Boolean, "If enabled, only charts that you view will receive tick data, reducing your bank of available lines. If disabled, all charts will receive tick data on their pane, even if not in view (duplicates do not count towards quote limit). The charts that show up in your Workspace always take priority over others (for example, if you have a chart open while a report is loading, the chart gets priority).")]
		public static bool CHART_ActiveQuoteSub
		{
			get { return RUserConfig.CHART_ActiveQuoteSub; }
			// Notifies chart listeners on change, since the setting affects which charts receive
			// tick data.
			set { if (RUserConfig.CHART_ActiveQuoteSub != value) { RUserConfig.CHART_ActiveQuoteSub = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ActiveQuoteSub"); } }
		}

		[Category("ChartsGeneral")]
		public static bool CHART_AutoBackfill
		{
			get { return RUserConfig.CHART_AutoBackfill; }
			// Written on change without any notification.
			set { if (RUserConfig.CHART_AutoBackfill != value) { RUserConfig.CHART_AutoBackfill = value; } }
		}
		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Auto-Backfill Historical Charts", PropDisplayType.Boolean, "If this setting is enabled, when the app starts it will backfill all open charts in your last-saved workspace, which will increase startup time. When the app is running, any new chart that you open will be automatically backfilled.")]
		public static bool CHART_AutoHistBackfill
		{
			get { return RUserConfig.CHART_AutoHistBackfill; }
			// Also stored without notification, so code using this setting must read the current
			// value when it needs it.
			set { if (RUserConfig.CHART_AutoHistBackfill != value) { RUserConfig.CHART_AutoHistBackfill = value; } }
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Real-Time Updates for Historical Charts", PropDisplayType.Boolean, "Historical charts are a new feature that add Bid/Ask change, Bid/Ask Ticks, and Level II analysis to any reports loaded into a chart.")]
		public static bool CHART_HistRealtimeUpdates
		{
			get { return RUserConfig.CHART_HistRealtimeUpdates; }
			// Notifies on change like the display settings below.
			set { if (RUserConfig.CHART_HistRealtimeUpdates != value) { RUserConfig.CHART_HistRealtimeUpdates = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_HistRealtimeUpdates"); } }
		}

		[Category("ChartsDisplay")]
		public static bool CHART_ShowSymbolInLegends
		{
			get { return RUserConfig.CHART_ShowSymbolInLegends; }
			set { if (RUserConfig.CHART_ShowSymbolInLegends != value) { RUserConfig.CHART_ShowSymbolInLegends = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ShowSymbolInLegends"); } }
		}

		[Category("ChartsDisplay")]
		public static bool CHART_ShowWatermark
		{
			get { return RUserConfig.CHART_ShowWatermark; }
			set { if (RUserConfig.CHART_ShowWatermark != value) { RUserConfig.CHART_ShowWatermark = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ShowWatermark"); } }
		}

		[Category("ChartsDisplay")]
		public static bool CHART_ShowWatermarkName
		{
			// The backing field is named CHART_ShowWatermarkCompanyName, but the notification
			// passes this property's own name.
			get { return RUserConfig.CHART_ShowWatermarkCompanyName; }
			set { if (RUserConfig.CHART_ShowWatermarkCompanyName != value) { RUserConfig.CHART_ShowWatermarkCompanyName = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ShowWatermarkName"); } }
		}

		[Category("ChartsDisplay")]
		public static bool CHART_LastHighLowOfDay
		{
			get { return RUserConfig.CHART_LastHighLowOfDay; }
			set { if (RUserConfig.CHART_LastHighLowOfDay != value) { RUserConfig.CHART_LastHighLowOfDay = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_LastHighLowOfDay"); } }
		}

		[Category("ChartsDisplay")]
		public static bool CHART_YAxisOnLeft
		{
			get { return RUserConfig.CHART_YAxisOnLeft; }
			set { if (RUserConfig.CHART_YAxisOnLeft != value) { RUserConfig.CHART_YAxisOnLeft = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_YAxisOnLeft"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Max Candle Width", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(1, 100)]
		public static int CHART_CandleMaxWidth
		{
			get { return RUserConfig.CHART_CandleMaxWidth; }
			set { if (RUserConfig.CHART_CandleMaxWidth != value) { RUserConfig.CHART_CandleMaxWidth = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleMaxWidth"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Min OHLC Thickness", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(1, 5)]
		public static int CHART_OHLCMinWidth
		{
			get { return RUserConfig.CHART_OHLCMinWidth; }
			set { if (RUserConfig.CHART_OHLCMinWidth != value) { RUserConfig.CHART_OHLCMinWidth = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_OHLCMinWidth"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Max OHLC Thickness", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(1, 7)]
		public static int CHART_OHLCMaxWidth
		{
			get { return RUserConfig.CHART_OHLCMaxWidth; }
			set { if (RUserConfig.CHART_OHLCMaxWidth != value) { RUserConfig.CHART_OHLCMaxWidth = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_OHLCMaxWidth"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Scrollbar Height", PropDisplayType.Integer, "", 3, null)]
		[MTDisplayMinMaxAttribute(3, 25)]
		public static int CHART_ScrollbarHeight
		{
			get { return RUserConfig.CHART_ScrollbarHeight; }
			// Each display setting in this run follows the same pattern: compare, store, then
			// notify ChartSettingsChanged with the property name.
			set { if (RUserConfig.CHART_ScrollbarHeight != value) { RUserConfig.CHART_ScrollbarHeight = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ScrollbarHeight"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Intraday Caption Style", PropDisplayType.Integer, "The two options are Ticks, and Days. Ticks mode will show a tick count on each gap caption segment. Days mode will show the Date on each gap caption segment. Days mode also affects the gaps between sessions. Ticks mode will separate gaps only after a weekend, or when a day is completely out of the visible range. Days mode will also separate gaps between sessions.", 3, null)]
		public static ChartIntradayCaptionStyle CHART_IntradayCaptionStyle
		{
			get { return RUserConfig.CHART_IntradayCaptionStyle; }
			// Stores an enum value, and the notification is raised only when it differs from the
			// stored one.
			set { if (RUserConfig.CHART_IntradayCaptionStyle != value) { RUserConfig.CHART_IntradayCaptionStyle = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IntradayCaptionStyle"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Always Show Trace/Corsshair", "This toggles the Traces on each chart when you first open it. You can also do this with the Chart Context Menu")]
		public static bool CHART_AlwaysTrace
		{
			get { return RUserConfig.CHART_AlwaysTrace; }
			set
			{
				if (RUserConfig.CHART_AlwaysTrace != value)
				{
					RUserConfig.CHART_AlwaysTrace = value;
					OnPropertyChangedAsync(ChartSettingsChanged, "CHART_AlwaysTrace");
					// Logs only when MTLogging.Level(TRADELOG_NUMDAYSSAVED) is true. The old value
					// is printed as !value, which is correct here because the guard above ensures
					// a bool that changed was the opposite before.
					if (MTLogging.Level(TRADELOG_NUMDAYSSAVED)) Trace.WriteLine(string.Format("MTSettings: CHART_AlwaysTrace CHANGED to from {0} to {1}. Stack Trace is:\r\n{2}", !value, value, MiscUtil.StackTrace), "~INF~");
				}
			}
		}

		[Category("ChartsGeneral")]
		[MTProperty("Show Trace X/Y Values", "")]
		public static bool CHART_TraceShowXYValues
		{
			get { return RUserConfig.CHART_TraceShowXYValues; }
			set { if (RUserConfig.CHART_TraceShowXYValues != value) { RUserConfig.CHART_TraceShowXYValues = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_TraceShowXYValues"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Show Y on Right", "")]
		public static bool CHART_TraceShowYOnRight
		{
			get { return RUserConfig.CHART_TraceShowYOnRight; }
			set { if (RUserConfig.CHART_TraceShowYOnRight != value) { RUserConfig.CHART_TraceShowYOnRight = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_TraceShowYOnRight"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Default Trace Freestyle", "")]
		public static bool CHART_DefaultTraceFreestyle
		{
			get { return RUserConfig.CHART_DefaultTraceFreestyle; }
			set { if (RUserConfig.CHART_DefaultTraceFreestyle != value) { RUserConfig.CHART_DefaultTraceFreestyle = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_DefaultTraceFreestyle"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Mouse Wheel Scrolls, Ctrl-Wheel Zooms", "")]
		public static bool CHART_WheelScrolls
		{
			get { return RUserConfig.CHART_WheelScrolls; }
			set { if (RUserConfig.CHART_WheelScrolls != value) { RUserConfig.CHART_WheelScrolls = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_WheelScrolls"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Mouse Wheel on Axis Changes Label Spacing (Shift+Mouse Wheel always does)", "")]
		public static bool CHART_WheelOnAxis
		{
			get { return RUserConfig.CHART_WheelOnAxis; }
			set { if (RUserConfig.CHART_WheelOnAxis != value) { RUserConfig.CHART_WheelOnAxis = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_WheelOnAxis"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Auto Scroll to latest after X seconds of inactivity", PropDisplayType.Integer, "", 3, "0 to turn it off")]
		[MTDisplayMinMax(0, 99999)]
		public static int CHART_AutoScrollToLatest
		{
			get { return RUserConfig.CHART_AutoScrollToLatest; }
			// Per the attribute hint, 0 turns auto-scroll off; the setter stores the value without
			// notifying.
			set { if (RUserConfig.CHART_AutoScrollToLatest != value) { RUserConfig.CHART_AutoScrollToLatest = value; } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Include Odd Lots on intraday charts", PropDisplayType.Boolean, "")]
		public static bool CHART_IncludeOddLots
		{
			get { return RUserConfig.CHART_IncludeOddLots; }
			set { if (RUserConfig.CHART_IncludeOddLots != value) { RUserConfig.CHART_IncludeOddLots = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IncludeOddLots"); } }
		}

		[Category("ChartsGeneral")]
		[MTProperty("Persistent VWAP Historical Anchors", PropDisplayType.Boolean, "")]
		public static bool CHART_SaveWAPHistAnchor
		{
			get { return RUserConfig.CHART_SaveVWAPHistAnchor; }
			// The backing field is CHART_SaveVWAPHistAnchor, while the property name and the
			// notification string are spelled CHART_SaveWAPHistAnchor.
			set { if (RUserConfig.CHART_SaveVWAPHistAnchor != value) { RUserConfig.CHART_SaveVWAPHistAnchor = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_SaveWAPHistAnchor"); } }
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Annotations Unique per Chart", PropDisplayType.Boolean, "", 3, null)]
		public static bool CHART_TrendlinesUnique
		{
			get { return RUserConfig.CHART_TrendlinesUnique; }
			set
			{
				if (RUserConfig.CHART_TrendlinesUnique != value)
				{
					// Erasing happens only when turning the setting off, and it runs before the
					// flag is stored, so EraseLoadedNonUniques executes while
					// CHART_TrendlinesUnique still reads true.
					if (!value)
					{
						// Skipped entirely when SDRAW is null, and the flag is still updated
						// afterwards.
						SDRAW?.EraseLoadedNonUniques();
					}
					RUserConfig.CHART_TrendlinesUnique = value;
					OnPropertyChangedAsync(ChartSettingsChanged, "CHART_TrendlinesUnique");
				}
			}
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Show Hover Price Tooltip", "")]
		public static bool CHART_HoverPriceTooltip
		{
			get { return RUserConfig.CHART_HoverPriceTooltip; }
			// No equality check and no notification; the value is simply stored.
			set { RUserConfig.CHART_HoverPriceTooltip = value; }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Anti-Alias lines on chart", PropDisplayType.Boolean, false, "<B>NOTE:</B> Enabling Anti-Aliasing could cause performance problems on some systems. Disable it if you encounter chart performance issues.")]
		public static bool CHART_AntiAliasLines
		{
			get { return RUserConfig.CHART_AntiAliasLines; }
			set { if (RUserConfig.CHART_AntiAliasLines != value) { RUserConfig.CHART_AntiAliasLines = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_AntiAliasLines"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Allow Y-axis value labels to overlap", PropDisplayType.Boolean, true, null)]
		public static bool CHART_AllowPriceLabelsOverlap
		{
			get { return RUserConfig.CHART_AllowPriceLabelsOverlap; }
			set { if (RUserConfig.CHART_AllowPriceLabelsOverlap != value) { RUserConfig.CHART_AllowPriceLabelsOverlap = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_AllowPriceLabelsOverlap"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Outline Candles", null)]
		public static bool CHART_CandleOutline
		{
			get { return RUserConfig.CHART_CandleOutline; }
			set { if (RUserConfig.CHART_CandleOutline != value) { RUserConfig.CHART_CandleOutline = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleOutline"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Align Candles on the Hour", "Along with the Trending Theme, this setting draws candles in the hugely popular trending theme. Candle width is derived from CSI (Bar Width) and independent open/close times are drawn based upon data provided from the source feed. Because it supports this outline style of candles trending theme requires O/H/L are all iterated through using PRIRONOR Tick Consolidation to ensure each candle outlines the entire bar width.")]
		public static bool CHART_CandleAlignOnHour
		{
			get { return RUserConfig.CHART_CandleAlignOnHour; }
			// Also sets MTUtil.AlignCandlesOnTheHour before notifying, so listeners reacting to
			// the event already see the updated static.
			set { if (RUserConfig.CHART_CandleAlignOnHour != value) { RUserConfig.CHART_CandleAlignOnHour = value; MTUtil.AlignCandlesOnTheHour = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleAlignOnHour"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Hollow Candles", null)]
		public static bool CHART_CandleHollow
		{
			get { return RUserConfig.CHART_CandleHollow; }
			set { if (RUserConfig.CHART_CandleHollow != value) { RUserConfig.CHART_CandleHollow = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleHollow"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Thick Wicks on Candles", null)]
		public static bool CHART_CandleThickWicks
		{
			get { return RUserConfig.CHART_CandleThickWicks; }
			set { if (RUserConfig.CHART_CandleThickWicks != value) { RUserConfig.CHART_CandleThickWicks = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleThickWicks"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Wicks Same Color as Candle", null)]
		public static bool CHART_CandleSameColorWicks
		{
			get { return RUserConfig.CHART_CandleSameColorWicks; }
			set { if (RUserConfig.CHART_CandleSameColorWicks != value) { RUserConfig.CHART_CandleSameColorWicks = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleSameColorWicks"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Open/Close Ticks Same Color as Bar", null)]
		public static bool CHART_CandleSameColorTicks
		{
			get { return RUserConfig.CHART_CandleSameColorTicks; }
			set { if (RUserConfig.CHART_CandleSameColorTicks != value) { RUserConfig.CHART_CandleSameColorTicks = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleSameColorTicks"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Outline Narrow Candles", PropDisplayType.Boolean, null, 3, null)]
		public static bool CHART_CandleOutlineNarrow
		{
			get { return RUserConfig.CHART_CandleOutlineNarrow; }
			set { if (RUserConfig.CHART_CandleOutlineNarrow != value) { RUserConfig.CHART_CandleOutlineNarrow = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CandleOutlineNarrow"); } }
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Auto-Assign Indicator Colors on Main chart", "")]
		public static bool CHART_AutoAssignIndColorsOnMain
		{
			get { return RUserConfig.CHART_AutoAssignIndColorsOnMain; }
			// Stored directly with no change check or event.
			set { RUserConfig.CHART_AutoAssignIndColorsOnMain = value; }
		}

		[Category("ChartsGeneral")]
		[MTPropertyAttribute("Use One Candle Scroll Increment", PropDisplayType.Boolean, "Modifier for the mouse scroll wheel, by enabling this you can set the scroll increment size down to just 1 candle. Whereas on intraday charts by default the pan measurement is very small. This knob takes minutes measurement out of the equation, allowing you to go back/forth just one bar at a time.")]
		public static bool CHART_ScrollOneCandle
		{
			get { return RUserConfig.CHART_ScrollOneCandle; }
			// Stored on change with no notification.
			set { if (RUserConfig.CHART_ScrollOneCandle != value) { RUserConfig.CHART_ScrollOneCandle = value; } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Show Horizontal Gridlines", default(PropDisplayType), true, null)]
		public static bool CHART_GridLinesHorizontal
		{
			get { return RUserConfig.CHART_GridLinesHorizontal; }
			set { if (RUserConfig.CHART_GridLinesHorizontal != value) { RUserConfig.CHART_GridLinesHorizontal = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_GridLinesHorizontal"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Show Vertical Gridlines", null)]
		public static bool CHART_GridLinesVertical
		{
			get { return RUserConfig.CHART_GridLinesVertical; }
			set { if (RUserConfig.CHART_GridLinesVertical != value) { RUserConfig.CHART_GridLinesVertical = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_GridLinesVertical"); } }
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Gridline line style", null)]
		public static DashStyle CHART_GridLineStyle
		{
			get { return RUserConfig.CHART_GridLineStyle; }
			// Assigning DashStyle.Solid or DashStyle.Custom does nothing: the stored style stays
			// as it was and no event fires. For example, with Dash stored, setting Solid leaves
			// Dash in place.
			set { switch(value) {
				case DashStyle.Solid:
				case DashStyle.Custom:
					break;
				default:
					// Every other DashStyle goes through the usual compare, store and notify
					// steps.
					if (RUserConfig.CHART_GridLineStyle != value) { RUserConfig.CHART_GridLineStyle = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_GridLineStyle"); }
					break;
				}
			}
		}

		[Category("ChartsDisplay")]
		[MTPropertyAttribute("Session and Day grid lines", null)]
		public static CHART_SessionGridLineStyle CHART_SessionGridLines
		{
			get { return RUserConfig.CHART_SessionGridLines; }
			// No equality check, so every assignment raises ChartSettingsChanged, even when the
			// value is unchanged.
			set { RUserConfig.CHART_SessionGridLines = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_SessionGridLines"); }
		}
		#endregion
	}
}
