/*
 * Holds one alert's settings: what triggers it (category, type, flag bits, symbol text, a main
 * value, a duration and news filters) and how it notifies (popup, highlight, sound, speech, share,
 * auto-clear, restart and delete). The same settings produce three kinds of text. GetDesc is a
 * one-line summary. GetToolTipDesc is a "When ..." sentence followed by notification bullets.
 * GetTriggeredDesc runs when the alert fires; it combines the per-type text from _getTriggeredDesc
 * with the Note or SpeechNote template expanded by ExpandCustStr. Static helpers map an alert type
 * to direction words, a concrete subclass, an editor type and a combined master type. Equality and
 * copying are each split into a core half and a notify half.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Config;


namespace PRIRONOR
{
	/// <summary>
	/// Subclasses such as MTAlertPivotPoints, MTAlertTrendline and MTAlertVolumeInc are recognised
	/// by type tests inside the description methods, so those methods also cover their extra
	/// fields.
	/// </summary>
	public class MTAlertBase : MTConfigRecBase
	{
		/// <summary>
		/// REDUNDANT; RESERVED FOR QUOTE SYSTEM LEGACY USE ONLY -- use ID instead
		/// </summary>
		public override string NodeID
		{
			// The ID is created lazily: the first read of an unset or whitespace-only value
			// generates one and stores it, so later reads return the same ID.
			get
			{
				if (string.IsNullOrWhiteSpace(_nodeID))
				{
					// The generated short ID is trimmed and upper-cased before it is stored, so
					// IDs created here are always upper case.
					_nodeID = MTUtil.GenerateShortID().Trim().ToUpperInvariant();
				}
				return _nodeID;
			}
			set
			{
				// Setting null or whitespace does not keep the alert without an ID; the next read
				// generates a new one.
				_nodeID = value;
			}
		}
		/// <summary>
		/// Backing store for NodeID and ID; CopyToCore copies it directly so that reading it does
		/// not trigger generation.
		/// </summary>
		private string _nodeID;

		/// <summary>
		/// Alias for NodeID, so reading or writing either property touches the same backing field.
		/// </summary>
		public string ID { get { return NodeID; } set { NodeID = value; } }

		/// <summary>
		/// Not serialized to XML or JSON, so its value lasts only for the life of the object,
		/// although CopyToCore carries it to copies.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public MiscRecFlag Flags = 0;

		[JsonConverter(typeof(StringEnumConverter))]
		public virtual MTAlertCategory AlertCategory { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public virtual MTAlertType AlertType { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public virtual MTAlertFlags AlertFlags { get; set; }

		/// <summary>
		/// The field initializer makes a new alert enabled until Enabled is set to false.
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled { get { return _enabled; } set { _enabled = value; } } private bool _enabled = true;

		public string Note { get; set; }
		public string SpeechNote { get; set; }
		public int SpeechRate { get; set; }
		public string SpeechVoice { get; set; }
		public ShareAction AlertShare { get; set; }

		/// <summary>
		/// Raw symbol text whose meaning depends on AlertCategory: one symbol, a comma-joined list,
		/// a portfolio key, or a trade account key (or "GLOBAL"). Use GetSymbols and SetSymbols
		/// when the category matters.
		/// </summary>
		public string internalSymbols { get;set; }

		/// <summary>
		/// Second name for MainPrice; both properties read and write the same stored value.
		/// </summary>
		public double MainValue { get { return MainPrice; } set { MainPrice = value; } }
		public double MainPrice { get; set; }

		/// <summary>
		/// Stored as TimeSpan ticks (10,000,000 per second). Depending on AlertType it is a
		/// look-back window, a news age limit, a daily time of day, or an absolute one-time
		/// reminder instant.
		/// </summary>
		[JsonConverter(typeof(MTJSONTimespanTicksConverter))]
		public long MainDuration { get; set; }

		public string FilterHeadline { get; set; }
		public string FilterSource { get; set; }

		/// <summary>
		/// Ticks to skip after the session opens. The tooltip shows it only when RTH-only
		/// notification is on, dividing by 600,000,000 ticks per minute.
		/// </summary>
		[JsonConverter(typeof(MTJSONTimespanTicksConverter))]
		public long NotifyIgnoreSessionStartDuration { get; set; }

		/// <summary>
		/// Returns the stored symbol text for every symbol-bearing category, including MultiSymbol,
		/// which comes back as the normalized comma-joined list. Global and any unknown category
		/// return null.
		/// </summary>
		public string GetSymbols()
		{
			switch (AlertCategory)
			{
				case MTAlertCategory.SingleSymbol:
				case MTAlertCategory.MultiSymbol:
				case MTAlertCategory.Portfolio:
				case MTAlertCategory.Trendline:
				case MTAlertCategory.TradeFills:
					return internalSymbols;
				case MTAlertCategory.Global:
					return null;
				 default:
					return null;
			}
		}

		/// <summary>
		/// Applies the category that is current when it is called, so AlertCategory must be set
		/// before SetSymbols. For Global the value is discarded and internalSymbols keeps its old
		/// value.
		/// </summary>
		public void SetSymbols(string value)
		{
			switch (AlertCategory)
			{
				case MTAlertCategory.SingleSymbol:
				case MTAlertCategory.Portfolio:
				case MTAlertCategory.Trendline:
				case MTAlertCategory.TradeFills:
					internalSymbols = value;
					break;
				case MTAlertCategory.MultiSymbol:
					// A multi-symbol entry is parsed and rejoined with ", ", so any separators the
					// parser accepts come out in one form.
					internalSymbols = string.Join(", ", MTUtil.ParseSymbolsToArray(value));
					break;
				case MTAlertCategory.Global:
					break;
			}
		}

		/// <summary>
		/// The result is only as reliable as the category: the same text is compared whole for
		/// single-value categories but split into a list for MultiSymbol.
		/// </summary>
		public bool HasSymbol(string symbol)
		{
			switch (AlertCategory)
			{
				case MTAlertCategory.SingleSymbol:
				case MTAlertCategory.Portfolio:
				case MTAlertCategory.Trendline:
				case MTAlertCategory.TradeFills:
					// A plain string equality, so case or surrounding spaces must match exactly;
					// for Portfolio and TradeFills this compares against the portfolio or account
					// key, not a ticker.
					return internalSymbols == symbol;
				case MTAlertCategory.MultiSymbol:
					// The stored list is parsed again on every call; a symbol matches only if it
					// equals one parsed element.
					var nested = MTUtil.ParseSymbolsToArray(internalSymbols);

					return nested.Contains(symbol);
				case MTAlertCategory.Global:
					return false;
				 default:
					return false;
			}
		}

		/// <summary>
		/// Compared and copied with the core settings; a null value and a whitespace value count as
		/// equal in IsEqualCore.
		/// </summary>
		public string IgnoreSymbols { get; set; }

		/// <summary>
		/// Seconds view of the auto-clear ticks, not serialized itself. Zero means "never", stored
		/// as long.MaxValue. Example: 2.5 seconds is stored as 25,000,000 ticks and read back as
		/// 2.5.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public double NotifyAutoClearSeconds
		{
			// The long.MaxValue sentinel reads back as 0, so callers see 0 rather than a huge
			// number of seconds.
			get { return _notifyAutoClearTicks == long.MaxValue ? 0 : _notifyAutoClearTicks / 10000000d; }
			// Writing 0 stores the "never" sentinel. A negative value stays negative and makes
			// IsNotifyImmediateClear true.
			set { _notifyAutoClearTicks = value == 0 ? long.MaxValue : (long)(value * 10000000d); }
		}

		/// <summary>
		/// This is the serialized form; its default attribute matches the long.MaxValue sentinel
		/// that means no auto-clear.
		/// </summary>
		[DefaultValue(long.MaxValue), JsonConverter(typeof(MTJSONTimespanTicksConverter))]
		public long NotifyAutoClearTicks
		{
			get { return _notifyAutoClearTicks; }
			// A deserialized or copied 0 is turned into the sentinel, so 0 and long.MaxValue are
			// the same setting.
			set { _notifyAutoClearTicks = value == 0 ? long.MaxValue : value; }
		}
		private long _notifyAutoClearTicks = long.MaxValue;

		/// <summary>
		/// A negative auto-clear tick count is the only state that reports true here; neither 0 nor
		/// the sentinel does.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool IsNotifyImmediateClear
		{
			get
			{
				return _notifyAutoClearTicks < 0;
			}
		}

		/// <summary>
		/// Treated as a duration: the tooltip shows it in minutes using 600,000,000 ticks each.
		/// Zero means no restart.
		/// </summary>
		[DefaultValue(0), JsonConverter(typeof(MTJSONTimespanTicksConverter))]
		public long NotifyRestartTicks { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public MTAlertNotifyFlags NotifyFlags { get; set; }

		[DefaultValue(0), JsonConverter(typeof(MTJSONTimespanTicksConverter))]
		public long DeleteAfterTicks { get; set; }

		/// <summary>
		/// Unlike the restart value, DeleteAfterTicks is read as an absolute DateTime; 0 gives
		/// DateTime.MinValue.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public DateTime DeleteAfterDT
		{
			get { return new DateTime(DeleteAfterTicks); }
			set { DeleteAfterTicks = value.Ticks; }
		}

		public string NotifyAudioCustPath { get; set; }
		public string NotifyDownAudioCustPath { get; set; }
		/// <summary>
		/// Alias for NotifyAudioCustPath, so the up sound and the plain custom sound are one stored
		/// path.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public string NotifyUpAudioCustPath
		{
			get { return NotifyAudioCustPath; }
			set { NotifyAudioCustPath = value; }
		}
		/// <summary>
		/// Colors are kept as long numbers for serialization; the MTColor properties below cast to
		/// and from these values.
		/// </summary>
		[DefaultValue(0), JsonConverter(typeof(MTJSONColorLongConverter))]
		public long NotifyColorValue { get; set; }
		[DefaultValue(0), JsonConverter(typeof(MTJSONColorLongConverter))]
		public long NotifyDownColorValue { get; set; }

		/// <summary>
		/// NotifyColor and NotifyUpColor both read and write NotifyColorValue, so setting either
		/// changes the other.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public MTColor NotifyColor { get { return (MTColor)NotifyColorValue; } set { NotifyColorValue = (long)value; } }
		[XmlIgnore, JsonIgnore]
		public MTColor NotifyUpColor { get { return (MTColor)NotifyColorValue; } set { NotifyColorValue = (long)value; } }
		[XmlIgnore, JsonIgnore]
		public MTColor NotifyDownColor { get { return (MTColor)NotifyDownColorValue; } set { NotifyDownColorValue = (long)value; } }

		/// <summary>
		/// Each Notify_ bool below is a view of one bit in NotifyFlags: setting true ORs the bit
		/// in, setting false masks it out, and the other bits are left alone.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool NotifyRTHOnly { get { return (NotifyFlags & MTAlertNotifyFlags.RTHOnly) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.RTHOnly; else NotifyFlags &= ~MTAlertNotifyFlags.RTHOnly; } }

		[XmlIgnore, JsonIgnore]
		public bool Notify_PopupWindow { get { return (NotifyFlags & MTAlertNotifyFlags.PopupWindow) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.PopupWindow; else NotifyFlags &= ~MTAlertNotifyFlags.PopupWindow; } }
		[DefaultValue(null)]
		public string NotifyPopupMonitorID { get; set; }
		[DefaultValue(null)]
		public ContentAlignment? NotifyPopupCorner { get; set; }
		[XmlIgnore, JsonIgnore]
		public bool Notify_HighlightRow { get { return (NotifyFlags & MTAlertNotifyFlags.HighlightRow) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.HighlightRow; else NotifyFlags &= ~MTAlertNotifyFlags.HighlightRow; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_HighlightRowOutline { get { return (NotifyFlags & MTAlertNotifyFlags.HighlightRowOutline) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.HighlightRowOutline; else NotifyFlags &= ~MTAlertNotifyFlags.HighlightRowOutline; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_FlashWindow { get { return (NotifyFlags & MTAlertNotifyFlags.FlashWindow) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.FlashWindow; else NotifyFlags &= ~MTAlertNotifyFlags.FlashWindow; } }

		[XmlIgnore, JsonIgnore]
		public bool Notify_AudioStandard { get { return (NotifyFlags & MTAlertNotifyFlags.AudioStandard) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.AudioStandard; else NotifyFlags &= ~MTAlertNotifyFlags.AudioStandard; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_AudioCust { get { return (NotifyFlags & MTAlertNotifyFlags.AudioCust) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.AudioCust; else NotifyFlags &= ~MTAlertNotifyFlags.AudioCust; } }

		[XmlIgnore, JsonIgnore]
		public bool Notify_Share { get { return (NotifyFlags & MTAlertNotifyFlags.Share) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.Share; else NotifyFlags &= ~MTAlertNotifyFlags.Share; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_Speech { get { return (NotifyFlags & MTAlertNotifyFlags.Speech) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.Speech; else NotifyFlags &= ~MTAlertNotifyFlags.Speech; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_SpeechSameAsNote { get { return (NotifyFlags & MTAlertNotifyFlags.SpeechSameAsNote) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.SpeechSameAsNote; else NotifyFlags &= ~MTAlertNotifyFlags.SpeechSameAsNote; } }

		[XmlIgnore, JsonIgnore]
		public bool Notify_SoundOverlaps { get { return (NotifyFlags & MTAlertNotifyFlags.SoundsOverlap) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.SoundsOverlap; else NotifyFlags &= ~MTAlertNotifyFlags.SoundsOverlap; } }

		/// <summary>
		/// NoteDescAdd and NoteDescReplace exclude each other: setting one true clears the other
		/// through the other property's setter. Setting one false leaves the other as it is.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool Notify_NoteDescAdd { get { return (NotifyFlags & MTAlertNotifyFlags.NoteDescAdd) > 0; } set { if (value) { NotifyFlags |= MTAlertNotifyFlags.NoteDescAdd; Notify_NoteDescReplace = false; } else NotifyFlags &= ~MTAlertNotifyFlags.NoteDescAdd; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_NoteDescReplace { get { return (NotifyFlags & MTAlertNotifyFlags.NoteDescReplace) > 0; } set { if (value) { NotifyFlags |= MTAlertNotifyFlags.NoteDescReplace; Notify_NoteDescAdd = false; } else NotifyFlags &= ~MTAlertNotifyFlags.NoteDescReplace; } }
		[XmlIgnore, JsonIgnore]
		public bool Notify_OmitLog { get { return (NotifyFlags & MTAlertNotifyFlags.OmitLog) > 0; } set { if (value) NotifyFlags |= MTAlertNotifyFlags.OmitLog; else NotifyFlags &= ~MTAlertNotifyFlags.OmitLog; } }

		/// <summary>
		/// True for the combined two-direction types. For trade-fill types it is true only when
		/// neither the BID nor the ASK flag is set, meaning fills on either side.
		/// </summary>
		public bool IsUpDownAlert
		{
			get
			{
				switch (AlertType)
				{
					case MTAlertType.CrossingUpDown:
					case MTAlertType.MovingUpDown:
					case MTAlertType.MovingUpDownPT:
					case MTAlertType.NewHighLow:
					case MTAlertType.NewHighLow52:
					case MTAlertType.TrailingStopUpDown:
					case MTAlertType.TrendlineUpDown:
					case MTAlertType.CrossingUpDownRangePercent:
					case MTAlertType.FibRetracementUpDown:
					case MTAlertType.FibExpansionUpDown:
					case MTAlertType.PivotPointUpDown:
					case MTAlertType.PriceUpDown:
						return true;
					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						// The BID and ASK flag bits are tested together, so a single side flag is
						// enough to make this false.
						if ((AlertFlags & (MTAlertFlags.BasedOnBID | MTAlertFlags.BasedOnASK)) == 0) return true; else return false; // could be BUY or SELL based
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Trade-fill alerts use order-side words, and every other type uses direction words.
		/// AlertTextDown mirrors this with "Sell" and "Down".
		/// </summary>
		public string AlertTextUp
		{
			get
			{
				switch (AlertType)
				{
					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						return "Buy";

					default:
						return "Up";
				}
			}
		}

		public string AlertTextDown
		{
			get
			{
				switch (AlertType)
				{
					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						return "Sell";

					default:
						return "Down";
				}
			}
		}

		/// <summary>
		/// True for the single-direction downward types. For trade fills it is true only when the
		/// ASK flag is set; a BID-only or side-less fill alert is not a down alert here.
		/// </summary>
		public bool IsDownAlert
		{
			get
			{
				switch (AlertType)
				{
					case MTAlertType.CrossingDown:
					case MTAlertType.MovingDown:
					case MTAlertType.MovingDownPT:
					case MTAlertType.NewLow:
					case MTAlertType.NewLow52:
					case MTAlertType.TrailingStopDown:
					case MTAlertType.TrendlineDown:
					case MTAlertType.FibRetracementDown:
					case MTAlertType.FibExpansionDown:
					case MTAlertType.CrossingDownRangePercent:
					case MTAlertType.PivotPointDown:
						return true;
					case MTAlertType.PriceDown:
						return true;
					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						if ((AlertFlags & (MTAlertFlags.BasedOnASK)) != 0) return true; else return false; // could be BUY or SELL based
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Computed on each read by calling GetDesc, so it reflects the current settings and global
		/// settings every time.
		/// </summary>
		public string Desc { get { return GetDesc(); } }

		/// <summary>
		/// Gives the direction word for an alert type. Price alerts use "Above" or "Below", highs
		/// and lows use "High"/"Low", most others use "Up"/"Down", and combined types use "... or
		/// ...". Any type not listed returns null, so callers that call ToLower on the result
		/// depend on passing a listed type.
		/// </summary>
		public static string GetUpDownText(MTAlertType alertType)
		{
			switch (alertType)
			{
				case MTAlertType.PriceUp:
					return "Above";
				case MTAlertType.CrossingUp:
					return "Up";
				case MTAlertType.CrossingDown:
					return "Down";
				case MTAlertType.CrossingUpDown:
					return "Up or Down";

				case MTAlertType.MovingUp:
					return "Up";
				case MTAlertType.MovingDown:
					return "Down";
				case MTAlertType.MovingUpDown:
					return "Up or Down";

				case MTAlertType.MovingUpPT:
					return "Up";
				case MTAlertType.MovingDownPT:
					return "Down";
				case MTAlertType.MovingUpDownPT:
					return "Up or Down";

				case MTAlertType.NewHigh:
					return "High";
				case MTAlertType.NewLow:
					return "Low";
				case MTAlertType.NewHighLow:
					return "High or Low";

				case MTAlertType.NewHigh52:
					return "High";
				case MTAlertType.NewLow52:
					return "Low";
				case MTAlertType.NewHighLow52:
					return "High or Low";


				case MTAlertType.TrailingStopUp:
					return "Up";
				case MTAlertType.TrailingStopDown:
					return "Down";
				case MTAlertType.TrailingStopUpDown:
					return "Up or Down";

				case MTAlertType.TrendlineUp:
					return "Up";
				case MTAlertType.TrendlineDown:
					return "Down";
				case MTAlertType.TrendlineUpDown:
					return "Up or Down";

				case MTAlertType.CrossingUpRangePercent:
					return "Up";
				case MTAlertType.CrossingDownRangePercent:
					return "Down";
				case MTAlertType.CrossingUpDownRangePercent:
					return "Up or Down";

				case MTAlertType.FibRetracementUp:
					return "Up";
				case MTAlertType.FibRetracementDown:
					return "Down";
				case MTAlertType.FibRetracementUpDown:
					return "Up or Down";

				case MTAlertType.FibExpansionUp:
					return "Up";
				case MTAlertType.FibExpansionDown:
					return "Down";
				case MTAlertType.FibExpansionUpDown:
					return "Up or Down";

				case MTAlertType.PivotPointUp:
					return "Up";
				case MTAlertType.PivotPointDown:
					return "Down";
				case MTAlertType.PivotPointUpDown:
					return "Up or Down";

				case MTAlertType.PriceDown:
					return "Below";
				case MTAlertType.PriceUpDown:
					return "Up or Down";

				default:
					return null;
			}
		}

		/// <summary>
		/// Swaps the direction in GetUpDownText's word. Example: "Up or Down" becomes "Down or Up".
		/// "Above", "Below" and null all come back null because no comparison below matches them.
		/// </summary>
		public static string GetUpDownTextReversed(MTAlertType alertType)
		{
			var res = GetUpDownText(alertType);

			if (string.IsNullOrEmpty(res)) return null;
			// string.Compare without options is culture-sensitive and case-sensitive; the results
			// of GetUpDownText always use this exact casing.
			if (string.Compare(res, "Up") == 0) return "Down";
			if (string.Compare(res, "Down") == 0) return "Up";
			if (string.Compare(res, "Up or Down") == 0) return "Down or Up";

			if (string.Compare(res, "High") == 0) return "Low";
			if (string.Compare(res, "Low") == 0) return "High";
			if (string.Compare(res, "High or Low") == 0) return "Low or High";

			return null;
		}

		/// <summary>
		/// Names the reference extreme a move is measured from: an upward move or trailing stop
		/// starts from a low, a downward one from a high. Types not listed return null.
		/// </summary>
		public static string GetHighLowText(MTAlertType alertType)
		{
			switch (alertType)
			{
				case MTAlertType.MovingUp:
				case MTAlertType.MovingUpPT:
				case MTAlertType.TrailingStopUp:
					return "Low";
				case MTAlertType.MovingDown:
				case MTAlertType.MovingDownPT:
				case MTAlertType.TrailingStopDown:
					return "High";
				case MTAlertType.MovingUpDown:
				case MTAlertType.MovingUpDownPT:
				case MTAlertType.TrailingStopUpDown:
					return "High or Low";

				default:
					return null;
			}
		}

		/// <summary>
		/// Opposite of GetHighLowText for the same types, with the combined form written as "Low or
		/// High"; unlisted types return null.
		/// </summary>
		public static string GetHighLowTextReversed(MTAlertType alertType)
		{
			switch (alertType)
			{
				case MTAlertType.MovingUp:
				case MTAlertType.MovingUpPT:
				case MTAlertType.TrailingStopUp:
					return "High";
				case MTAlertType.MovingDown:
				case MTAlertType.MovingDownPT:
				case MTAlertType.TrailingStopDown:
					return "Low";
				case MTAlertType.MovingUpDown:
				case MTAlertType.MovingUpDownPT:
				case MTAlertType.TrailingStopUpDown:
					return "Low or High";

				default:
					return null;
			}
		}

		/// <summary>
		/// Builds a compact one-line summary "&lt;where&gt;, &lt;type name&gt;&lt;details&gt;".
		/// Example: a SingleSymbol PriceUp alert on XYZ with MainPrice 12.5 gives "XYZ, " plus the
		/// enum display string plus " at 12.5". MainPrice is appended with default double
		/// formatting in most branches.
		/// </summary>
		public string GetDesc()
		{
			string displaySymbols = null;


			switch (AlertCategory)
			{
				case MTAlertCategory.SingleSymbol:
				case MTAlertCategory.MultiSymbol:
				case MTAlertCategory.Trendline:					
					displaySymbols = GetSymbols();
					break;
				case MTAlertCategory.Portfolio:
					// A portfolio alert stores a portfolio key; it is looked up in the global
					// portfolio table so the portfolio name is shown, with fixed text when the key
					// is empty or not found.
					PortfolioBase port = null;
					if (string.IsNullOrWhiteSpace(internalSymbols)) displaySymbols = "Undefined Port";
					else if (MTSettings.Portfolios.TryGetValue(internalSymbols, out port)) displaySymbols = port.Name; else displaySymbols = "Unknown Port";
					break;
				case MTAlertCategory.TradeFills:
					TradeAccount account = null;
					// An empty key or "GLOBAL" in any letter case means all accounts; otherwise
					// the key is resolved to "<parent name>: <account name>".
					if (string.IsNullOrWhiteSpace(internalSymbols) || internalSymbols.Equals("GLOBAL", StringComparison.InvariantCultureIgnoreCase)) displaySymbols = "GLOBAL";
					else
					{
						account = MTSettings.GetTradeAccountByKey(internalSymbols);

						if (account != null) displaySymbols = string.Format("{0}: {1}", account.Parent.Name, account.Name); else displaySymbols = "Unknown account";
					}
					break;
				case MTAlertCategory.Global:
					displaySymbols = "Global";
					break;
				default:
					break;
			}

			// When the category matched no case, displaySymbols stays null and StringBuilder
			// appends nothing for it, so the text starts with ", ".
			var stb = new StringBuilder();

			stb.Append(displaySymbols);
			stb.Append(", ");
			stb.Append(EnumUtil.GetEnumString(AlertType));
			
			

			// The details appended here depend only on AlertType. Types without a branch,
			// including the two-way high/low types, Column and Custom, add nothing after the type
			// name.
			switch (AlertType)
			{
				case MTAlertType.PriceUp:
				case MTAlertType.PriceDown:
				case MTAlertType.PriceUpDown:
					stb.AppendFormat(" at {0}", this.MainPrice);
					break;
				case MTAlertType.CrossingUp:
				case MTAlertType.CrossingDown:
				case MTAlertType.CrossingUpDown:
					stb.AppendFormat(" at {0}", this.MainPrice);
					break;
				case MTAlertType.CrossingUpRangePercent:
				case MTAlertType.CrossingDownRangePercent:
				case MTAlertType.CrossingUpDownRangePercent:
					stb.AppendFormat(" at {0}% of daily range", this.MainPrice);
					break;
				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
				case MTAlertType.TrendlineUpDown:
					// Only a trendline subclass has endpoint values. A price is shown only for a
					// flat line (left Y equals right Y); a sloped line gets no price.
					if (this is MTAlertTrendline)
					{
						var tlInfo = this as MTAlertTrendline;

						// Crypto symbols use the crypto price format; the symbol text passed in is
						// the alert's own stored symbol string.
						if (tlInfo.LeftY == tlInfo.RightY)
						{
							if (MTSymbolContract.IsCryptoCurrency(GetSymbols())) stb.AppendFormat(" at {0}", tlInfo.LeftY.ToString(MTSettings.PriceCryptoFormat, MiscUtil.AppCulture));
							else stb.AppendFormat(" at {0}", tlInfo.LeftY.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
						}
					}
					break;
				case MTAlertType.MovingUp:
				case MTAlertType.MovingDown:
				case MTAlertType.MovingUpDown:
					stb.AppendFormat(" by {0} points or more", MainPrice);
					// The duration ticks are turned into a DateTime and printed as a clock time.
					// Example: 5 minutes (3,000,000,000 ticks) prints "00:05:00". Durations of 24
					// hours or more wrap around, because only the time of day is printed.
					if (MainDuration > 0) stb.AppendFormat(" within {0} min", new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"));
					break;
				case MTAlertType.MovingUpPT:
				case MTAlertType.MovingDownPT:
				case MTAlertType.MovingUpDownPT:
					stb.AppendFormat(" by {0}% or more", MainPrice);
					break;
				case MTAlertType.TrailingStopUp:
					stb.AppendFormat(" when above recent low by {0}{1}", MainPrice, (this.AlertFlags & MTAlertFlags.MainValuePercent) != 0 ? "%" : " Points");
					break;
				case MTAlertType.TrailingStopDown:
					stb.AppendFormat(" when below recent high by {0}{1}", MainPrice, (this.AlertFlags & MTAlertFlags.MainValuePercent) != 0 ? "%" : " Points");
					break;
				case MTAlertType.TradeSize:
					stb.AppendFormat(" >= {0}", MainPrice);
					break;
				case MTAlertType.News:
					// News age: ticks are divided by 3.6E10 ticks per hour. Example: 90 minutes
					// (5.4E10 ticks) prints "1.5".
					if (this.MainDuration > 0) stb.AppendFormat(" is less than {0} hours old.", (this.MainDuration / 3.6E10).ToString("###,###,###,##0.#", MiscUtil.AppCulture));
					if (!String.IsNullOrWhiteSpace(FilterHeadline)) stb.AppendFormat(" Headline contains \"{0}\".", FilterHeadline);
					if (!String.IsNullOrWhiteSpace(FilterSource)) stb.AppendFormat(" Source contains \"{0}\".", FilterSource);
					break;
				case MTAlertType.Reminder:
					var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Reminder = null;

					// A daily reminder keeps a time of day in MainDuration. It is added to today's
					// UTC date and converted to the display time zone, so the shown time follows
					// the current offset.
					if ((AlertFlags & MTAlertFlags.ReminderDailyTime) != 0)
					{
						// The DST/STD and adjust flags only change the words appended below; this
						// line applies no extra offset for them.
						DateTime dtDaily = tc.UTCToLocal(new DateTime(DateTime.UtcNow.Date.Ticks + MainDuration), ref minutesOffset_Reminder);

						stb.AppendFormat(" daily at {0}", dtDaily.ToString(MTSettings.ShortTimeFormat));

						if ((AlertFlags & MTAlertFlags.ReminderDailyDST) != 0) stb.AppendFormat(" DST"); else stb.AppendFormat(" STD");
						if ((AlertFlags & MTAlertFlags.ReminderDailyAdjust) != 0) stb.AppendFormat(" adjust for DST");
					}
					else
					{
						// A one-time reminder with no instant set receives the current synced UTC
						// time here. Generating the description therefore writes MainDuration, and
						// later reads, copies and saves see that value.
						if (MainDuration == 0) MainDuration = Shared.MTUtil.UtcNowSynced.Ticks;
						DateTime dtOnce = tc.UTCToLocal(new DateTime(MainDuration), ref minutesOffset_Reminder);

						stb.AppendFormat(" on {0}", dtOnce.ToString("MM/dd/yyyy H:mm"));
					}
					break;
				case MTAlertType.Volume:
					stb.AppendFormat(" is {0} or more", MainPrice);
					if (MainDuration > 0) stb.AppendFormat(" in last {0} min", new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"));
					break;
				case MTAlertType.VolumeInc:
					stb.AppendFormat(" {0}% or more", MainPrice);

					// Integer division by 600,000,000 turns ticks into whole minutes. If the
					// object is not an MTAlertVolumeInc, the null-conditional gives null and the
					// minimum volume prints as empty.
					if (MainDuration > 0) stb.AppendFormat(" compared to last {0} min (min volume of {1})", Math.Max(0, this.MainDuration / 600000000).ToString(), (this as MTAlertVolumeInc)?.MinVolume);
					break;
				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
				case MTAlertType.PivotPointUpDown:
					if (this is MTAlertPivotPoints)
					{
						var ppInfo = this as MTAlertPivotPoints;
						var res = new StringBuilder();

						// Builds the chosen pivot levels as ", P, R1, ..." for the pivot style in
						// PPType; each style shows only its own set of level names.
						if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_PivotPoints)
						{
							if (ppInfo.Point_Pivot) res.Append(", P");
							if (ppInfo.Point_R1) res.Append(", R1");
							if (ppInfo.Point_R2) res.Append(", R2");
							if (ppInfo.Point_R3) res.Append(", R3");
							if (ppInfo.Point_R4) res.Append(", R4");
							if (ppInfo.Point_S1) res.Append(", S1");
							if (ppInfo.Point_S2) res.Append(", S2");
							if (ppInfo.Point_S3) res.Append(", S3");
							if (ppInfo.Point_S4) res.Append(", S4");
							if (ppInfo.Point_TC) res.Append(", TC");
							if (ppInfo.Point_BC) res.Append(", BC");
						}
						else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots)
						{
							if (ppInfo.Point_Pivot) res.Append(", P");
							if (ppInfo.Point_H3) res.Append(", H3");
							if (ppInfo.Point_H4) res.Append(", H4");
							if (ppInfo.Point_L3) res.Append(", L3");
							if (ppInfo.Point_L4) res.Append(", L4");
						}
						else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots)
						{
							if (ppInfo.Point_High) res.Append(", High");
							if (ppInfo.Point_Low) res.Append(", Low");
						}
						else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots)
						{
							if (ppInfo.Point_Pivot) res.Append(", P");
							if (ppInfo.Point_R1) res.Append(", R1");
							if (ppInfo.Point_R2) res.Append(", R2");
							if (ppInfo.Point_R3) res.Append(", R3");
							if (ppInfo.Point_S1) res.Append(", S1");
							if (ppInfo.Point_S2) res.Append(", S2");
							if (ppInfo.Point_S3) res.Append(", S3");
						}
						else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots || ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_MyPivots)
						{
							if (ppInfo.Point_Pivot) res.Append(", P");
							if (ppInfo.Point_R1) res.Append(", R1");
							if (ppInfo.Point_R2) res.Append(", R2");
							if (ppInfo.Point_R3) res.Append(", R3");
							if (ppInfo.Point_R4) res.Append(", R4");
							if (ppInfo.Point_S1) res.Append(", S1");
							if (ppInfo.Point_S2) res.Append(", S2");
							if (ppInfo.Point_S3) res.Append(", S3");
							if (ppInfo.Point_S4) res.Append(", S4");
						}

						// The first two characters are removed to drop the leading ", ". Example:
						// ", P, R1" becomes "P, R1". If no level is selected, nothing is appended.
						if (res.Length > 0)
						{
							res.Remove(0, 2);
							stb.AppendFormat(" at {0}", res.ToString());
						}
					}
					break;
				case MTAlertType.TradeFillFull:
				case MTAlertType.TradeFillPartial:
				case MTAlertType.TradeFill:
					string sideText = null;
					// The switch matches the whole AlertFlags value. Only exactly BasedOnBID or
					// exactly BasedOnASK names a side; any extra bit set with them falls to the
					// empty default.
					switch (AlertFlags)
					{
						case MTAlertFlags.BasedOnBID:
							sideText = " BUY";
							break;
						case MTAlertFlags.BasedOnASK:
							sideText = " SELL";
							break;
						default:
							sideText = "";
							break;
					}
					stb.Append(sideText);
					break;
				case MTAlertType.Column:
					break;
				case MTAlertType.Custom:
					break;
				default:
					break;
			}

			// The alert ID is appended only when log level 11 is on and the app reports both
			// developer mode and a development environment.
			if (MTLogging.Level(11) && MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) stb.AppendFormat(" ID: {0}", ID);

			var tempDesc = stb.ToString();
			// For pivot alerts the generic "Pivot Point" in the type name is replaced with the
			// style name. This depends on the enum display string containing exactly "Pivot
			// Point"; plain pivot points keep the generic wording.
			if (AlertType == MTAlertType.PivotPointUp || AlertType == MTAlertType.PivotPointDown || AlertType == MTAlertType.PivotPointUpDown)
			{
				if (this is MTAlertPivotPoints)
				{
					var ppInfo = this as MTAlertPivotPoints;
					if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_PivotPoints)
					{
					}
					else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots)
					{
						tempDesc = tempDesc.Replace("Pivot Point", "Camarilla Pivot Point");
					}
					else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots)
					{
						tempDesc = tempDesc.Replace("Pivot Point", "DeMark Pivot Point");
					}
					else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots)
					{
						tempDesc = tempDesc.Replace("Pivot Point", "Fib. Pivot Point");
					}
					else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots)
					{
						tempDesc = tempDesc.Replace("Pivot Point", "Woodie's Pivot Point");
					}
					else if (ppInfo.PPType == MTAlertPivotPoints.PivotFlags.Type_MyPivots)
					{
						tempDesc = tempDesc.Replace("Pivot Point", "MyPivot");
					}
				}
			}

			return tempDesc;
		}
				
		/// <summary>
		/// Builds a longer tooltip: "When &lt;condition&gt;" with an optional trading-hours clause
		/// and ", ", then one line per enabled notification and the clear, restart and delete
		/// timing. Unlisted types give "When UNHANDLED".
		/// </summary>
		public string GetToolTipDesc()
		{
			var alertType = this.AlertType;
			var stb = new StringBuilder();
			string displaySymbols = null;
			string txtDesc = null;
			bool alertTypePriceOnly = false;
			bool alertTypePercent = false;

			// Symbol wording here is written to fit inside a sentence ("a symbol in portfolio
			// ...", "any account", "any symbol"), unlike the short labels in GetDesc.
			switch (AlertCategory)
			{
				case MTAlertCategory.SingleSymbol:
				case MTAlertCategory.MultiSymbol:
				case MTAlertCategory.Trendline:
					displaySymbols = GetSymbols();
					break;
				case MTAlertCategory.Portfolio:
					PortfolioBase port = null;
					if (string.IsNullOrWhiteSpace(internalSymbols)) displaySymbols = "Undefined Port";
					else if (MTSettings.Portfolios.TryGetValue(internalSymbols, out port)) displaySymbols = port.Name; else displaySymbols = "Unknown Port";
					// The portfolio name, or the fallback text, is wrapped after lookup, so an
					// unknown key reads "a symbol in portfolio Unknown Port".
					displaySymbols = string.Format("a symbol in portfolio {0}", displaySymbols);
					break;
				case MTAlertCategory.TradeFills:
					TradeAccount account = null;
					if (string.IsNullOrWhiteSpace(internalSymbols) || ("GLOBAL".Equals(internalSymbols, StringComparison.InvariantCultureIgnoreCase))) displaySymbols = "any account";
					else
					{
						account = MTSettings.GetTradeAccountByKey(internalSymbols);

						if (account != null) displaySymbols = string.Format("account \"{0}: {1}\"", account.Parent.Name, account.Name); else displaySymbols = "an Unknown account";
					}
					break;
				case MTAlertCategory.Global:
					displaySymbols = "any symbol";
					break;
				default:
					break;
			}

			txtDesc = null;
			// MainValuePercent marks MainPrice as a percent (two-decimal format with "%");
			// MainValuePercentOfRange marks it as a percent of the day's high/low range.
			alertTypePriceOnly = (AlertFlags & MTAlertFlags.MainValuePercent) != 0;
			alertTypePercent = (AlertFlags & MTAlertFlags.MainValuePercentOfRange) != 0;
			switch (alertType)
			{
				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
				case MTAlertType.PivotPointUpDown:
					txtDesc = string.Format("{0} crosses {1} past {2}", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.PriceUp:
				case MTAlertType.PriceDown:
				case MTAlertType.PriceUpDown:
					txtDesc = string.Format("{0} hits or is {1} {2}", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.CrossingUp:
				case MTAlertType.CrossingDown:
				case MTAlertType.CrossingUpDown:
					txtDesc = string.Format("{0} crosses {1} past {2}", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.CrossingUpRangePercent:
				case MTAlertType.CrossingDownRangePercent:
				case MTAlertType.CrossingUpDownRangePercent:
					txtDesc = string.Format("{0} crosses {1} past {2}% of daily range", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
				case MTAlertType.TrendlineUpDown:
					txtDesc = string.Format("{0} crosses the trendline going {1}", displaySymbols, GetUpDownText(this.AlertType).ToLower());
					break;
				case MTAlertType.FibRetracementUp:
				case MTAlertType.FibRetracementDown:
				case MTAlertType.FibRetracementUpDown:
					txtDesc = string.Format("{0} crosses the Fib. Retracement going {1}", displaySymbols, GetUpDownText(this.AlertType).ToLower());
					break;
				case MTAlertType.FibExpansionUp:
				case MTAlertType.FibExpansionDown:
				case MTAlertType.FibExpansionUpDown:
					txtDesc = string.Format("{0} crosses the Fib. Expansion going {1}", displaySymbols, GetUpDownText(this.AlertType).ToLower());
					break;
				case MTAlertType.TrailingStopUp:
				case MTAlertType.TrailingStopDown:
				case MTAlertType.TrailingStopUpDown:
					txtDesc = string.Format("{0} goes {1} {2} from {3}", displaySymbols, GetUpDownText(this.AlertType).ToLower(), string.Format("{0}{1}", this.MainPrice.ToString(alertTypePriceOnly ? MTSettings.Dec2Format : MTSettings.PriceFormat, MiscUtil.AppCulture), (alertTypePriceOnly ?  "%" : "")), GetHighLowText(this.AlertType));
					break;
				case MTAlertType.MovingUp:
				case MTAlertType.MovingDown:
				case MTAlertType.MovingUpDown:
					txtDesc = string.Format("{0} moves {1} by at least {2} in the last {3} min", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"));
					break;
				case MTAlertType.MovingUpPT:
				case MTAlertType.MovingDownPT:
				case MTAlertType.MovingUpDownPT:
					txtDesc = string.Format("{0} moves {1} by at least {2}% in the last {3} min", displaySymbols, GetUpDownText(this.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture), new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"));
					break;
				case MTAlertType.NewHigh:
				case MTAlertType.NewLow:
				case MTAlertType.NewHighLow:
					// Zero MainPrice means "a new high or low". Otherwise the percent flag is
					// checked before the range flag, so when both bits are set the plain percent
					// wording is used.
					if (this.MainPrice == 0)
					{
						//no alert percent value
						txtDesc = string.Format("{0} sets a new daily {1}", displaySymbols, GetUpDownText(alertType).ToLower());
					}
					else if (alertTypePriceOnly)
					{
						txtDesc = string.Format("{0} is within {1}% of daily {2}", displaySymbols, this.MainPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture), GetUpDownText(alertType).ToLower());
					}
					else if (alertTypePercent)
					{
						txtDesc = string.Format("{0} is within {1}% of High/Low range of daily {2}", displaySymbols, this.MainPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture), GetUpDownText(alertType).ToLower());
					}
					else
					{
						txtDesc = string.Format("{0} is within {1} of daily {2}", displaySymbols, this.MainPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture), GetUpDownText(alertType).ToLower());
					}
					break;
				case MTAlertType.NewHigh52:
				case MTAlertType.NewLow52:
				case MTAlertType.NewHighLow52:
					txtDesc = string.Format("{0} sets a new 52 Week {1}", displaySymbols, GetUpDownText(alertType).ToLower());
					break;
				case MTAlertType.TradeSize:
					txtDesc = string.Format("a trade for {0} goes through with size of {1} or greater", displaySymbols, this.MainPrice.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.Reminder:
					var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Reminder = null;
					// The shared builder is cleared and reused to build this case's text. It is
					// cleared again before the final sentence is assembled, so nothing left here
					// carries over.
					stb.Clear();

					stb.Append("reminder");

					if ((AlertFlags & MTAlertFlags.ReminderDailyTime) != 0)
					{
						// A daily reminder adds the time of day to today's synced UTC date and
						// prints it in the display zone with default DateTime formatting.
						stb.AppendFormat(" {0} from now", tc.UTCToLocal(new DateTime(MTUtil.UtcNowSynced.Date.Ticks + Math.Max(0, MainDuration)), ref minutesOffset_Reminder));
					}
					else
					{
						if (MainDuration == 0) MainDuration = MTUtil.UtcNowSynced.Ticks;
						stb.AppendFormat(" at {0}", tc.UTCToLocal(new DateTime(Math.Max(0, MainDuration)), ref minutesOffset_Reminder));
					}

					stb.AppendLine();
					stb.Append(this.Note);

					txtDesc = stb.ToString();
					break;
				case MTAlertType.News:
					// Filter clauses are built first so the second one can choose "and" or "where"
					// depending on whether the first produced text; the subject is inserted in
					// front afterwards.
					stb.Clear();
					if (!String.IsNullOrWhiteSpace(FilterHeadline)) stb.AppendFormat(" where the Headline contains \"{0}\"", FilterHeadline);
					if (!String.IsNullOrWhiteSpace(FilterSource))
					{
						// Example: headline "earnings" and source "wire" give " where the Headline
						// contains "earnings" and the Source contains "wire"".
						stb.AppendFormat(" {0} the Source contains \"{1}\"", stb.Length > 0 ? "and" : "where", FilterSource);
					}
					// Inserting at position 0 puts the subject in front of whichever filter
					// clauses were added.
					stb.Insert(0, string.Format("{0} gets new news", displaySymbols));
					txtDesc = stb.ToString();
					break;
				case MTAlertType.TradeFillFull:
				case MTAlertType.TradeFillPartial:
				case MTAlertType.TradeFill:
					string sideText = null;
					switch (AlertFlags)
					{
						case MTAlertFlags.BasedOnBID:
							sideText = "a BUY";
							break;
						case MTAlertFlags.BasedOnASK:
							sideText = "a SELL";
							break;
						default:
							sideText = "an";
							break;
					}
					// The side word comes from an exact match on AlertFlags, as in GetDesc; with
					// no single side flag the sentence starts "an ... order on". The last word
					// follows the fill type: partial, full, or either.
					txtDesc = sideText + (alertType == MTAlertType.TradeFill ? " order on " : "  order on ") + displaySymbols +
						(alertType == MTAlertType.TradeFillPartial ? " gets a partial fill" :
						(alertType == MTAlertType.TradeFillFull ? " gets a full fill" : " gets a full or partial fill"));
					break;
				case MTAlertType.Paintbar:
					txtDesc = "the Paintbar Alert is triggered";
					break;
				case MTAlertType.Scan:
					txtDesc = "the Scan Alert is triggered";
					break;
				case MTAlertType.Volume:
					txtDesc = string.Format("Volume for {0} was least {1} in the last {2} min", displaySymbols, 
						this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture),
						new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"));
					break;
				case MTAlertType.VolumeInc:
					txtDesc = string.Format("Volume for {0} increased by at least {1}% compared to the last {2} min, with a minimum 1-min volume of {3}", displaySymbols,
						this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture),
						(this.MainDuration / 600000000).ToString(),
						((MTAlertVolumeInc)this).MinVolume);
					break;
				default:
					txtDesc = string.Format("UNHANDLED");
					break;
			}

			// From here the builder holds the final tooltip. Every notification option adds its
			// own line through AppendLine, so each one appears on a separate row.
			stb.Clear();
			stb.AppendFormat("When {0}", txtDesc);
			if (this.NotifyRTHOnly)
			{
				stb.Append(" during regular trading hours");
				// Ticks are shown as whole minutes using integer division; a value under one
				// minute prints "0".
				if (this.NotifyIgnoreSessionStartDuration > 0) stb.AppendFormat(" except the first {0} minutes", this.NotifyIgnoreSessionStartDuration / 600000000);
			}
			stb.Append(", ");

			if (this.Notify_PopupWindow) { stb.AppendLine(); stb.AppendFormat("* Popup a notification window"); }
			if (this.Notify_HighlightRow) { stb.AppendLine(); stb.AppendFormat("* Highlight the symbol row"); if (this.Notify_HighlightRowOutline) stb.AppendFormat(" outline"); }
			if (this.Notify_FlashWindow) { stb.AppendLine(); stb.AppendFormat("* Flash the Dashboard window and icon"); }
			if (this.Notify_AudioStandard || this.Notify_AudioCust) { stb.AppendLine(); stb.AppendFormat("* Play a sound"); }
			if (this.Notify_Share) { stb.AppendLine(); stb.AppendFormat("* Share: "); }
			if (this.Notify_Speech) { stb.AppendLine(); stb.AppendFormat("* Say the note (text-to-speech)"); }
			// The long.MaxValue sentinel reads as 0 seconds and a negative immediate-clear value
			// reads below 0, so this line appears only for a positive auto-clear time.
			if (this.NotifyAutoClearSeconds > 0) { stb.AppendLine(); stb.AppendFormat("Automatically clear the alert after {0} seconds.", NotifyAutoClearSeconds); }
			// Restart ticks are printed as whole minutes, 600,000,000 ticks each.
			if (this.NotifyRestartTicks > 0) { stb.AppendLine(); stb.AppendFormat("After clearing, restart after {0} minutes.", NotifyRestartTicks / 600000000); }
			if (this.DeleteAfterTicks > 0) { stb.AppendLine(); stb.Append("Automatically delete the alert after restart after " + DeleteAfterDT.ToString(MTSettings.DateTimeFormat)); }
			if (this.Notify_OmitLog) { stb.AppendLine(); stb.AppendFormat("* Do NOT log"); }

			txtDesc = stb.ToString();

			return txtDesc;
		}

		public virtual string GetDebugDesc()
		{
			StringBuilder stb = new StringBuilder();
			stb.AppendFormat("{0}; DETAILS: MainPrice={1}, MainDuration={2}", GetDesc(), MainPrice, MainDuration);
			var res = stb.ToString();

			return res;
		}

		/// <summary>
		/// Resolves a stored sound setting to a file path. Null or whitespace input returns null. A
		/// value that already has a directory part is returned unchanged.
		/// </summary>
		public static string GetSoundsFullPath(string value)
		{
			string fullPath = null;
			if (!string.IsNullOrWhiteSpace(value))
			{
				//if it has a directory component, then we need to save it back as a full path
				if (string.IsNullOrWhiteSpace(System.IO.Path.GetDirectoryName(value)))
				{
					// A bare name is first looked up as a system sound; a non-null result is used
					// as it is.
					fullPath = WinAPI.GetSystemSoundFile(value);
					// Only a bare file name with an extension, other than ".Default", falls back
					// to the app data folder. Example: "ding.wav" becomes AppDataPath\ding.wav. A
					// bare name without an extension that is not a system sound gives null.
					if (fullPath == null && value != ".Default" && !string.IsNullOrWhiteSpace( System.IO.Path.GetExtension( value) )) fullPath = System.IO.Path.Combine(MTSettings.AppDataPath, value);
				}
				else
				{
					// A value with a directory component is returned as it was given.
					fullPath = value;
				}
			}
			return fullPath;
		}

		/// <summary>
		/// Chooses the text shown or spoken when the alert fires. Speech always uses the expanded
		/// custom template. Otherwise the payload's alert definition decides: Replace uses the
		/// template only, Add uses the triggered description followed by the template, and neither
		/// uses the triggered description alone.
		/// </summary>
		public string GetTriggeredDesc(AlertTriggerPayload payload, bool ForSpeech = false)
		{
			string desc = null;

			// SpeechNote is chosen only when speaking and speech notification is on; the choice
			// between SpeechNote and Note is made inside _getCustomDesc.
			var customDesc = _getCustomDesc(payload, ForSpeech && this.Notify_Speech);

			if (ForSpeech)
				desc = customDesc;
			else if (payload.AlertDef.Notify_NoteDescReplace)
				desc = customDesc; 
			else if (payload.AlertDef.Notify_NoteDescAdd)
			{
				// An empty Note expands to "[DESC]", which produces the same triggered text, so
				// the equality check below keeps that text from being shown twice.
				var trigDesc = _getTriggeredDesc(payload);

				// The two parts are joined with CRLF; when both texts are equal only one copy is
				// returned.
				if (trigDesc != customDesc) desc = string.Format("{0}\r\n{1}", trigDesc, customDesc);
				else desc = trigDesc;
			}
			else
				desc = _getTriggeredDesc(payload);

			return desc;
		}

		#region Triggered Desc Methods

		/// <summary>
		/// Builds the per-type triggered sentence from the payload (symbol, trigger value,
		/// reference value and quote times) together with this alert's MainPrice and MainDuration.
		/// With NewsTitle set, a news alert returns only the headline; ExpandCustStr uses this for
		/// [NEWSTITLE].
		/// </summary>
		private string _getTriggeredDesc(AlertTriggerPayload payload, bool NewsTitle = false)
		{
			string resDesc = null;
			// The percent flag is read from the payload's alert definition, not from this
			// instance.
			bool alertTypePercent = (payload.AlertDef.AlertFlags & MTAlertFlags.MainValuePercent) != 0;

			switch (payload.AlertType)
			{
				case MTAlertType.PriceUp:
				case MTAlertType.PriceDown:
					resDesc = string.Format("{0} @ {1} Hit or went {2} {3}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.CrossingUp:
				case MTAlertType.CrossingDown:
					resDesc = string.Format("{0} @ {1} Crossed {2} past {3}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.CrossingUpRangePercent:
				case MTAlertType.CrossingDownRangePercent:
					resDesc = string.Format("{0} @ {1} Crossed {2} past {3}% of daily range", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
					resDesc = string.Format("{0} @ {1} Crossed the trendline going {2} past {3}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
					// The payload's definition must be an MTAlertPivotPoints; otherwise the
					// as-cast gives null and reading PPType throws. The Tag must hold the level
					// label as a string.
					var alertDef = payload.AlertDef as MTAlertPivotPoints;
					string PPtype = "";
					if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_PivotPoints) PPtype = "pivot point"; 
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_MyPivots) PPtype = "mypivot"; 
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots) PPtype = "Camarilla pivot point"; 
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots) PPtype = "DeMark pivot point"; 
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots) PPtype = "Fib. pivot point"; 
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots) PPtype = "Woodie's pivot point";

					// Example: "XYZ @ 101.20 Crossed pivot point R1(101.00) up". The format
					// indexes are used out of order: {5} is the style, {2} the label, {3} the
					// level value and {4} the direction.
					resDesc = string.Format("{0} @ {1} Crossed {5} {2}({3}) {4}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), (string)payload.Tag, payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), PPtype);
					break;
				case MTAlertType.FibRetracementUp:
				case MTAlertType.FibRetracementDown:
					resDesc = string.Format("{0} @ {1} Crossed the Fib. Retracement going {2} past {3}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.FibExpansionUp:
				case MTAlertType.FibExpansionDown:
					resDesc = string.Format("{0} @ {1} Crossed the Fib. Expansion going {2} past {3}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType).ToLower(), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.TrailingStopUp:
				case MTAlertType.TrailingStopDown:
					// The reference quote time and the current time are both converted to the
					// display zone so their local dates can be compared.
					var tc1 = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_TStop = null;
					var dtTStop = tc1.UTCToLocal(payload.RefQuote.QuoteTime, ref minutesOffset_TStop);
					var dtNowTStop = tc1.UTCToLocal(DateTime.UtcNow, ref minutesOffset_TStop);

					// A reference from the same local day shows only the short time; an older one
					// shows the full date and time.
					var dtFmtTStop = dtTStop.Date == dtNowTStop.Date ? MTSettings.ShortTimeFormat : MTSettings.DateTimeFormat;
					resDesc = string.Format("{0} @ {1} Moved {2} by at least {3} since setting a {4} of {5} @ {6}", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType), string.Format("{0}{1}", this.MainPrice.ToString(alertTypePercent ? MTSettings.Dec2Format : MTSettings.PriceFormat, MiscUtil.AppCulture), (alertTypePercent ? "%" : "")), GetHighLowText(payload.AlertType).ToLower(), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), dtTStop.ToString(dtFmtTStop));
					break;
				case MTAlertType.MovingUp:
				case MTAlertType.MovingDown:
					var tc2 = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Moving2 = null;
					var dtRef2 = tc2.UTCToLocal(payload.RefQuote.QuoteTime, ref minutesOffset_Moving2);
					resDesc = string.Format("{0} @ {1} Moved {2} by at least {3} in the last {4} min (since {5} @ {6})", payload.Symbol.DisplaySymbol,
						payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture),
						GetUpDownText(payload.AlertType).ToLower(),
						this.MainPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), dtRef2.ToString(MTSettings.ShortTimeFormat));
					break;
				case MTAlertType.MovingUpPT:
				case MTAlertType.MovingDownPT:
					var tc3 = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Moving3 = null;
					var dtRef3 = tc3.UTCToLocal(payload.RefQuote.QuoteTime, ref minutesOffset_Moving3);
					resDesc = string.Format("{0} @ {1} Moved {2} by at least {3}% in the last {4} min (since {5} @ {6})", payload.Symbol.DisplaySymbol,
						payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture),
						GetUpDownText(payload.AlertType).ToLower(),
						this.MainPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture), new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), dtRef3.ToString(MTSettings.ShortTimeFormat));
					break;
				case MTAlertType.NewHigh:
				case MTAlertType.NewLow:
					// Zero MainPrice means the alert fires only on a new extreme; otherwise the
					// text says "set, or is within", with the threshold shown as a percent when
					// the percent flag is set.
					if (payload.AlertDef.MainPrice == 0)
					{
						resDesc = string.Format("{0} @ {1} set a new Daily {2} ({3})", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					}
					else
					{
						resDesc = string.Format("{0} @ {1} set, or is within {2} of the Daily {3} ({4})", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), string.Format("{0}{1}", payload.AlertDef.MainPrice.ToString(alertTypePercent ? MTSettings.Dec2Format : MTSettings.PriceFormat, MiscUtil.AppCulture), alertTypePercent ? "%" : ""), GetUpDownText(payload.AlertType), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					}
					break;
				case MTAlertType.NewHigh52:
				case MTAlertType.NewLow52:
					if (payload.AlertDef.MainPrice == 0)
					{
						resDesc = string.Format("{0} @ {1} set a new 52 Week {2} ({3})", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), GetUpDownText(payload.AlertType), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					}
					else
					{
						resDesc = string.Format("{0} @ {1} set, or is within {2} of the 52 Week {3} ({4})", payload.Symbol.DisplaySymbol, payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), string.Format("{0}{1}", payload.AlertDef.MainPrice.ToString(alertTypePercent ? MTSettings.Dec2Format : MTSettings.PriceFormat, MiscUtil.AppCulture), alertTypePercent ? "%" : ""), GetUpDownText(payload.AlertType), payload.RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
					}
					break;
				case MTAlertType.TradeSize:
					resDesc = string.Format("{0} had a Trade Size >= {1} @ {2}", payload.Symbol.DisplaySymbol, this.MainPrice.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture), payload.TriggerValue.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
					break;
				case MTAlertType.Paintbar:
					// Paintbar and Scan payloads are cast directly, so the payload must be an
					// AlertTriggerPayloadPB or the cast throws. A non-blank alert message is added
					// on a new line.
					var pbPayload = (AlertTriggerPayloadPB)payload;
					resDesc = "Alert \"" + pbPayload.PaintbarAlertName + "\" on Paintbar \"" + pbPayload.PaintbarName + "\"";
					if (!string.IsNullOrWhiteSpace(pbPayload.AlertMessage)) resDesc = resDesc + "\r\n" + pbPayload.AlertMessage;
					break;
				case MTAlertType.Scan:
					var scanPayload = (AlertTriggerPayloadPB)payload;
					resDesc = "Alert \"" + scanPayload.PaintbarAlertName + "\" on " + scanPayload.SymbolStr + " Scan \"" + scanPayload.PaintbarName + "\"";
					if (!string.IsNullOrWhiteSpace(scanPayload.AlertMessage)) resDesc = resDesc + "\r\n" + scanPayload.AlertMessage;
					break;
				case MTAlertType.Reminder:
					var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Reminder = null;
					var stb = new StringBuilder();
					stb.Append("Reminder");

					if (payload.Symbol != null) stb.AppendFormat(" for {0}", payload.Symbol.DisplaySymbol);


					// Same reminder time rules as in the tooltip: daily reminders use today's
					// synced UTC date plus the time of day, and one-time reminders use the
					// absolute instant.
					if ((AlertFlags & MTAlertFlags.ReminderDailyTime) != 0)
					{
						stb.AppendFormat(" at {0}", tc.UTCToLocal(new DateTime(MTUtil.UtcNowSynced.Date.Ticks + Math.Max(0, MainDuration)), ref minutesOffset_Reminder));
					}
					else
					{
						// As in GetDesc, an unset one-time reminder time is filled with the
						// current synced time, so this call changes MainDuration.
						if (MainDuration == 0) MainDuration = MTUtil.UtcNowSynced.Ticks;
						stb.AppendFormat(" at {0}", tc.UTCToLocal(new DateTime(Math.Max(0, MainDuration)), ref minutesOffset_Reminder));
					}

					stb.AppendLine();
					stb.Append(this.Note);

					resDesc = stb.ToString();
					break;
				case MTAlertType.News:
					// The news item is fetched by the payload's ID; the code below reads its
					// fields without a null check. Global alerts show the symbols from the news
					// item, while other categories show the payload's symbol text.
					NewsItem newsItem = MTSettings.CurrentApp.SNEWS.GetNewsItem(payload.NewsItemID, false);
					string displaySymbols = null;
					switch (this.AlertCategory)
					{
						case MTAlertCategory.Global:
							displaySymbols = newsItem.SymbolsDisplay;
							break;
						default:
							displaySymbols = payload.SymbolStr;
							break;
					}

					var tcNews = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_News = null;
					var dtRef = tcNews.UTCToLocal(newsItem.TimeStamp, ref minutesOffset_News);

					// The NewsTitle path returns only the headline, with an empty string in place
					// of a null title.
					if (NewsTitle)
						resDesc = newsItem.Title ?? "";
					else
						resDesc = string.Format("News {0}{1} @ {2}, from {3}: {4})", string.IsNullOrWhiteSpace(displaySymbols) ? "" : "for ", displaySymbols, dtRef.ToString(), newsItem.Source, newsItem.Title);
					break;
				case MTAlertType.TradeFillFull:
				case MTAlertType.TradeFillPartial:
				case MTAlertType.TradeFill:
					// The fill details come from a transaction carried in the payload Tag; without
					// one, a generic sentence is returned.
					MTTradeTransaction trans = payload.Tag as MTTradeTransaction;
					if (trans == null)
						resDesc = "Order gets a full or partial fill";
					else
					{
						bool crypto = false;
						// Crypto detection prefers the loaded symbol data and falls back to a
						// check on the symbol text; the result picks both the price format and the
						// quantity format.
						SymbolData item = MTSettings.CurrentApp.SDATA.FindSymbolItem(payload.Symbol, true);

						if (item != null)
							crypto = item.IsCryptoCurrency;
						else
							crypto = MTSymbolContract.IsCryptoCurrency(payload.SymbolStr);

						string priceFormat = null, qtyFormat = null;
						if (crypto)
						{
							priceFormat = MTSettings.PriceCryptoFormat;
							qtyFormat = MTSettings.QuantityCryptoFormat;
						}
						else
						{
							priceFormat = MTSettings.PriceFormat;
							qtyFormat = MTTradeManager.QTY_FORMAT;
						}

						TradeAccount account = MTSettings.GetTradeAccountByKey(MTTradeManager.GetAccountKey(trans.SiteID, trans.AccountID));
						string accountStr = account == null ? "" : string.Format(" in Account {0}", account.Name);
						// The running total is shown only when the transaction's total filled
						// quantity differs from this fill's volume. Example: a 40-share fill on an
						// order with 100 filled appends ", TOTAL 100 @ <avg price>".
						string filledStr = trans.FilledQTY == payload.TriggerQuote.Volume ? "" : string.Format(", TOTAL {0} @ {1}", trans.FilledQTY, trans.FilledPrice);

						resDesc = string.Format("{0} {1} @ {2}{3}{4}: {5}", trans.IsBuy ? "BOUGHT" : "SOLD", payload.TriggerQuote.Volume.ToString(qtyFormat, MTTradeManager.CurrentCulture), payload.TriggerQuote.Price.ToString(priceFormat, MTTradeManager.CurrentCulture), filledStr, accountStr, trans.GetDescription(double.MinValue, double.MinValue));
					}
					break;
				case MTAlertType.Volume:
					// The symbol item is used without a null check, so this case needs symbol data
					// to be loaded for the payload's symbol.
					SymbolData volItem = MTSettings.CurrentApp.SDATA.FindSymbolItem(payload.Symbol, true);
					string volPriceFormat = null;
					if (volItem.IsCryptoCurrency) volPriceFormat = MTSettings.PriceCryptoFormat; else volPriceFormat = MTSettings.PriceFormat;
					var tcVol = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_Volume = null;
					var dtRefVol = tcVol.UTCToLocal(payload.RefQuote.QuoteTime, ref minutesOffset_Volume);
					resDesc = string.Format("{0} Volume was at least {1} ({2}) in the last {3} min (since {4})", payload.Symbol.DisplaySymbol, this.MainPrice.ToString(volPriceFormat, MiscUtil.AppCulture), payload.TriggerValue.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture), new DateTime(Math.Max(0, this.MainDuration)).ToString("HH:mm:ss"), dtRefVol.ToString(MTSettings.ShortTimeFormat));
					break;
				case MTAlertType.VolumeInc:
					SymbolData volIncItem = MTSettings.CurrentApp.SDATA.FindSymbolItem(payload.Symbol, true);
					string volIncPriceFormat = null;
					if (volIncItem.IsCryptoCurrency) volIncPriceFormat = MTSettings.PriceCryptoFormat; else volIncPriceFormat = MTSettings.PriceFormat;
					var tcVolInc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
					int? minutesOffset_VolumeInc = null;
					var dtRefVolInc = tcVolInc.UTCToLocal(payload.RefQuote.QuoteTime, ref minutesOffset_VolumeInc);
					// The look-back window is shown as whole minutes using integer division by
					// 600,000,000 ticks.
					resDesc = string.Format("{0} Volume increased by at least {1}% ({2}%) compared to the last {3} min (since {4})", payload.Symbol.DisplaySymbol, this.MainPrice.ToString(volIncPriceFormat, MiscUtil.AppCulture), payload.TriggerValue.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture), (this.MainDuration / 600000000).ToString(), dtRefVolInc.ToString(MTSettings.ShortTimeFormat));
					break;
				default:
					// Unlisted types produce "UNHANDLED: " followed by the payload's ToString
					// text.
					resDesc = string.Format("UNHANDLED: {0}", payload);
					break;
			}

			return resDesc;
		}
	
		/// <summary>
		/// Speech uses SpeechNote unless "same as note" is set; every other path uses Note. The
		/// chosen template is then expanded.
		/// </summary>
		private string _getCustomDesc(AlertTriggerPayload payload, bool Speech = false)
		{
			string textValue = (Speech && !this.Notify_SpeechSameAsNote) ? this.SpeechNote : this.Note;

			return ExpandCustStr(payload, textValue);
		}

		/// <summary>
		/// Expands bracket tokens in a template, with the name compared case-insensitively.
		/// Example: "Hi [symbol] at [PRICE]" becomes "Hi XYZ at 12.34". Text outside brackets is
		/// copied as it is, and unknown tokens are removed without output.
		/// </summary>
		public string ExpandCustStr(AlertTriggerPayload payload, string textValue)
		{
			string workingValue = textValue;

			// A blank template is treated as "[DESC]", so the result is the plain triggered
			// description.
			if (string.IsNullOrWhiteSpace(workingValue)) workingValue = "[DESC]";

			var resExp = new StringBuilder();
			var tickQuote = payload.TriggerQuote;
			SymbolData sd = null;

			if (payload.Symbol != null)
			{
				sd = SData.Current.FindSymbolItem(payload.Symbol, true);

				// When the trigger quote is not valid, the symbol's last tick is used so the LAST,
				// BID, ASK and change tokens still have prices.
				if (!tickQuote.IsValid && sd != null)
				{
					tickQuote = sd.GetLastTick();
				}
			}

			// Each pass finds the first '[' and the first ']' in what remains and consumes input
			// up to that ']'. The loop ends once either bracket is absent, which guarantees
			// progress.
			while (true)
			{
				int OpenPos = workingValue.IndexOf('[');
				int ClosePos = workingValue.IndexOf(']');

				if (OpenPos == -1 || ClosePos == -1)
				{
					break;
				}

				// A ']' that comes before any '[' is copied out as "|". Example: "a]b[SYMBOL]"
				// gives "a|" and then "bXYZ".
				if (OpenPos > ClosePos)
				{
					resExp.Append(workingValue.Substring(0, ClosePos));
					resExp.Append("|");
					workingValue = workingValue.Remove(0, ClosePos + 1);
				}
				else
				{
					// The token is the text between the brackets; a nested '[' stays part of it
					// and fails to match any case.
					string firstItem = workingValue.Substring(OpenPos + 1, ClosePos - OpenPos - 1).ToUpper();

					resExp.Append(workingValue.Substring(0, OpenPos)); //copy up to the first [
					// The consumed part is removed from workingValue while output builds in
					// resExp, so expanded text is never scanned again for tokens.
					workingValue = workingValue.Remove(0, ClosePos + 1);  //now lets assume this is gone

					//grab item
					switch (firstItem)
					{
						// The literal "[PLAINTEXT]" goes into the output and is not expanded
						// again, because only workingValue is scanned.
						case "PLAINTEXT":
							{
								resExp.Append("[PLAINTEXT]");
								break;
							}
						// DESC and NEWSTITLE reuse the per-type triggered text; NEWSTITLE gives
						// just the headline for news alerts.
						case "DESC":
							{
								resExp.Append(_getTriggeredDesc(payload));
								break;
							}
						case "NEWSTITLE":
							{
								resExp.Append(_getTriggeredDesc(payload, true));
								break;
							}
						case "ALERTTYPE":
							{
								resExp.Append(EnumUtil.GetEnumString(payload.AlertType));
								break;
							}
						case "SYMBOL":
							{
								if (payload.Symbol != null) resExp.Append(payload.Symbol.DisplaySymbol); else resExp.Append("N/A");
								break;
							}
						case "DATE":
							{
								var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
								int? minutesOffset_Date = null;
								var dtRef = tc.UTCToLocal(payload.TriggerDT, ref minutesOffset_Date);

								resExp.Append(dtRef.ToString(MTSettings.DateFormat));
								break;
							}
						case "TIME":
							{
								var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
								int? minutesOffset_Time = null;
								var dtRef = tc.UTCToLocal(payload.TriggerDT, ref minutesOffset_Time);
								resExp.Append(dtRef.ToString(MTSettings.LongTimeFormat));
								break;
							}
						case "PRICE":
							{
								resExp.Append(payload.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
								break;
							}
						case "LAST":
							{
								resExp.Append(tickQuote.Price.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
								break;
							}
						case "BID":
							{
								resExp.Append(tickQuote.Bid.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
								break;
							}
						case "ASK":
							{
								resExp.Append(tickQuote.Ask.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
								break;
							}
						// Change is measured against the previous close from symbol data; without
						// symbol data or with a zero previous close it prints "N/A".
						case "CHANGE":
							{
								if (sd != null && sd.PrevClose != 0)
								{
									resExp.Append((tickQuote.Price - sd.PrevClose).ToString(MTSettings.ChangeFormat, MiscUtil.AppCulture));
								}
								else
								{
									resExp.Append("N/A");
								}
								break;
							}
						// Example: price 105 and previous close 100 give (5 * 100) / 100 = 5,
						// printed as "5.00" in two-decimal format. A zero close is checked first
						// so it is never a divisor.
						case "CHANGE%":
							{
								if (sd != null && sd.PrevClose != 0)
									resExp.Append((((tickQuote.Price - sd.PrevClose) * 100) / sd.PrevClose).ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
								else
								{
									resExp.Append("N/A");
								}
								break;
							}
						case "VOLUME":
							{
								if (sd != null) resExp.Append(sd.Volume.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "OPEN":
							{
								if (sd != null) resExp.Append(sd.Open.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "HIGH":
							{
								if (sd != null) resExp.Append(sd.High.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "LOW":
							{
								if (sd != null) resExp.Append(sd.Low.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "HIGH52":
							{
								if (sd != null) resExp.Append(sd.High52.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "LOW52":
							{
								if (sd != null) resExp.Append(sd.Low52.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "DAYRANGE":
							{
								if (sd != null) resExp.Append((sd.High - sd.Low).ToString(MTSettings.ChangeFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						// Shows where the price sits within the day's range. Example: low 100,
						// high 110, price 105 gives 50. A zero low or a flat range prints "0"
						// instead of dividing.
						case "DAYRANGE%":
							{
								if (sd != null && sd.Low != 0 && sd.High != sd.Low)
									resExp.Append((((tickQuote.Price - sd.Low) * 100) / (sd.High - sd.Low)).ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
								else
								{
									resExp.Append("0");
								}
								break;
							}
						case "BIDSIZE":
							{
								if (sd != null) resExp.Append(sd.BidSize.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("0");
								break;
							}
						case "ASKSIZE":
							{
								if (sd != null) resExp.Append(sd.AskSize.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("0");
								break;
							}
						case "LASTVOLUME":
							{
								if (sd != null) resExp.Append(sd.LastVol.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "NUMTRADES":
							{
								if (sd != null) resExp.Append(sd.NumTrades.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "AVGTRADE":
							{
								if (sd != null) resExp.Append(sd.AvgTrade.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "NAME":
							{
								if (sd != null) resExp.Append(sd.CompanyName); else resExp.Append("N/A");
								break;
							}
						case "AVGVOLUME":
							{
								if (sd != null) resExp.Append(sd.AvgVol.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "PREVVOL":
							{
								if (sd != null) resExp.Append(sd.PreviousVolume.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "PE":
							{
								if (sd != null) resExp.Append(sd.PE.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "MARKETCAP":
							{
								// Market cap is formatted with the scaling formatter's "K"
								// pattern; non-null symbol data is the only requirement.
								if (sd != null) resExp.AppendFormat(new ScaleFormatter(), "{0:K#,##0.00}", sd.MarketCap); else resExp.Append("N/A");
								break;
							}
						case "EARNINGS":
							{
								if (sd != null) resExp.Append(sd.Earnings.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "DIVIDEND":
							{
								if (sd != null) resExp.Append(sd.Dividend.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						case "YIELD":
							{
								if (sd != null) resExp.Append(sd.Yield.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)); else resExp.Append("N/A");
								break;
							}
						// Unrecognised tokens append nothing, so both the token and its brackets
						// disappear from the output.
						default:
							break;
					}
				}
			}
			// Text after the last complete bracket pair, including an unmatched '[', is copied
			// unchanged.
			resExp.Append(workingValue); // copy remainder to the right
			return resExp.ToString();
		}

		#endregion Triggered Desc Methods
		
		#region Alert Type Display String Methods

		/// <summary>
		/// Returns the concrete class that holds the settings for an alert type: pivot types use
		/// MTAlertPivotPoints, VolumeInc uses MTAlertVolumeInc, and every other type uses this base
		/// class.
		/// </summary>
		public static Type GetAlertType(MTAlertType Typ)
		{
			switch (Typ)
			{
				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
				case MTAlertType.PivotPointUpDown:
					return typeof(MTAlertPivotPoints);

				case MTAlertType.VolumeInc:
					return typeof(MTAlertVolumeInc);
			}

			return typeof(MTAlertBase);
		}

		/// <summary>
		/// Maps an alert type to its editor type. Up, down and combined variants share one editor,
		/// trendline and both Fib families share the trendline editor, and Column, Custom and
		/// unlisted types get the blank editor.
		/// </summary>
		public static Type GetAlertEditType(MTAlertType Typ)
		{
			switch (Typ)
			{
				case MTAlertType.PriceUp:
				case MTAlertType.PriceDown:
				case MTAlertType.PriceUpDown:
					return typeof(AlertEditPrice);

				case MTAlertType.CrossingUp:
				case MTAlertType.CrossingDown:
				case MTAlertType.CrossingUpDown:
					return typeof(AlertEditCross);

				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
				case MTAlertType.PivotPointUpDown:
					return typeof(AlertEditPivotPoint);

				case MTAlertType.CrossingUpRangePercent:
				case MTAlertType.CrossingDownRangePercent:
				case MTAlertType.CrossingUpDownRangePercent:
					return typeof(AlertEditCrossRange);

				case MTAlertType.MovingUp:
				case MTAlertType.MovingDown:
				case MTAlertType.MovingUpDown:
					return typeof(AlertEditMove);
					
				case MTAlertType.MovingUpPT:
				case MTAlertType.MovingDownPT:
				case MTAlertType.MovingUpDownPT:
					return typeof(AlertEditMovePT);

				case MTAlertType.NewHigh:
				case MTAlertType.NewLow:
				case MTAlertType.NewHighLow:
				case MTAlertType.NewHigh52:
				case MTAlertType.NewLow52:
				case MTAlertType.NewHighLow52:
					return typeof(AlertEditHiLo);

				case MTAlertType.TradeSize:
					return typeof(AlertEditTradeSize);

				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
				case MTAlertType.TrendlineUpDown:
				case MTAlertType.FibRetracementUp:
				case MTAlertType.FibRetracementDown:
				case MTAlertType.FibRetracementUpDown:
				case MTAlertType.FibExpansionUp:
				case MTAlertType.FibExpansionDown:
				case MTAlertType.FibExpansionUpDown:
					return typeof(AlertEditTrendline);

				case MTAlertType.News:
					return typeof(AlertEditNews);

				case MTAlertType.TrailingStopUp:
				case MTAlertType.TrailingStopDown:
				case MTAlertType.TrailingStopUpDown:
					return typeof(AlertEditTStop);

				case MTAlertType.Reminder:
					return typeof(AlertEditReminder);

				case MTAlertType.Volume:
					return typeof(AlertEditVolume);

				case MTAlertType.VolumeInc:
					return typeof(AlertEditVolumeInc);

				case MTAlertType.TradeFillFull:
				case MTAlertType.TradeFillPartial:
				case MTAlertType.TradeFill:
					return typeof(AlertEditTradeFills);

				case MTAlertType.Column:
					return typeof(AlertEditBlank);
					
				case MTAlertType.Custom:
					return typeof(AlertEditBlank);

				default:
					return typeof(AlertEditBlank);
			}
		}

		/// <summary>
		/// The result depends only on AlertType; every category branch reaches the same
		/// GetAlertEditType call. Subclasses can override it.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public virtual Type AlertEditType
		{
			get
			{
				switch (AlertCategory)
				{
					case MTAlertCategory.SingleSymbol:
					case MTAlertCategory.MultiSymbol:
					case MTAlertCategory.Portfolio:
					case MTAlertCategory.Global:
						break;
					default:
						break;
				}
				return GetAlertEditType(this.AlertType);

			}
		}

		[XmlIgnore, JsonIgnore]
		public virtual MTAlertType AlertMasterType
		{
			get { return GetAlertMasterType(AlertType); }
		}

		/// <summary>
		/// Collapses a one-direction type into its combined form. Example: MovingDownPT maps to
		/// MovingUpDownPT, and TradeFillFull maps to TradeFill. Combined types and types with no
		/// direction map to themselves.
		/// </summary>
		public static MTAlertType GetAlertMasterType(MTAlertType value)
		{
			switch (value)
			{
				case MTAlertType.PriceUp:
				case MTAlertType.PriceDown:
					return MTAlertType.PriceUpDown;

				case MTAlertType.CrossingUp:
				case MTAlertType.CrossingDown:
					return MTAlertType.CrossingUpDown;

				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
					return MTAlertType.PivotPointUpDown;

				case MTAlertType.CrossingUpRangePercent:
				case MTAlertType.CrossingDownRangePercent:
					return MTAlertType.CrossingUpDownRangePercent;

				case MTAlertType.MovingUp:
				case MTAlertType.MovingDown:
					return MTAlertType.MovingUpDown;

				case MTAlertType.MovingUpPT:
				case MTAlertType.MovingDownPT:
					return MTAlertType.MovingUpDownPT;

				case MTAlertType.NewHigh:
				case MTAlertType.NewLow:
					return MTAlertType.NewHighLow;

				case MTAlertType.NewHigh52:
				case MTAlertType.NewLow52:
					return MTAlertType.NewHighLow52;

				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
					return MTAlertType.TrendlineUpDown;

				case MTAlertType.FibRetracementUp:
				case MTAlertType.FibRetracementDown:
					return MTAlertType.FibRetracementUpDown;

				case MTAlertType.FibExpansionUp:
				case MTAlertType.FibExpansionDown:
					return MTAlertType.FibExpansionUpDown;

				case MTAlertType.TrailingStopUp:
				case MTAlertType.TrailingStopDown:
					return MTAlertType.TrailingStopUpDown;

				case MTAlertType.TradeFillFull:
				case MTAlertType.TradeFillPartial:
					return MTAlertType.TradeFill;

				default:
					return value;
			}
		}

		/// <summary>
		/// Display name from the enum helper; the GetDesc pivot wording depends on this text
		/// containing "Pivot Point".
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public virtual string AlertTypeDisplay
		{
			get
			{
				return EnumUtil.GetEnumString(this.AlertType);
			}
		}

		#endregion Alert Type Display String Methods

		#region Equality and Copy

		/// <summary>
		/// Equal only when both the trigger settings and the notification settings match; each half
		/// can be overridden separately.
		/// </summary>
		public virtual bool IsEqual(MTAlertBase compareAlert)
		{
			return IsEqualCore(compareAlert) && IsEqualNotify(compareAlert);
		}

		/// <summary>
		/// Compares what decides when the alert fires. The ID, Flags and notification settings are
		/// not part of this check.
		/// </summary>
		public virtual bool IsEqualCore(MTAlertBase compareAlert)
		{
			// An exact runtime type match is needed, so a base alert never equals a subclass with
			// the same field values.
			if (compareAlert == null || compareAlert.GetType() != this.GetType()) return false;

			// For the symbol and ignore texts, null, empty and whitespace all count as equal;
			// otherwise an exact string match is needed.
			if (compareAlert.AlertCategory == this.AlertCategory &&
				compareAlert.AlertType == this.AlertType &&
				compareAlert.AlertFlags == this.AlertFlags &&
				compareAlert.Enabled == this.Enabled &&
				compareAlert.MainPrice == this.MainPrice &&
				compareAlert.MainDuration == this.MainDuration &&
				string.IsNullOrWhiteSpace(compareAlert.internalSymbols) == string.IsNullOrWhiteSpace(this.internalSymbols) &&
				(!(!string.IsNullOrWhiteSpace(compareAlert.internalSymbols) && compareAlert.internalSymbols != this.internalSymbols)) &&
				string.IsNullOrWhiteSpace(compareAlert.IgnoreSymbols) == string.IsNullOrWhiteSpace(this.IgnoreSymbols) &&
				!(!string.IsNullOrWhiteSpace(compareAlert.IgnoreSymbols) && compareAlert.IgnoreSymbols != this.IgnoreSymbols)

				)
			{
				// News filters are compared only for news alerts; for other types, different
				// filters do not make alerts unequal.
				if (compareAlert.AlertType == MTAlertType.News)
				{
					if (compareAlert.FilterHeadline != FilterHeadline || compareAlert.FilterSource != FilterSource) return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares the notification settings, with the same blank-equals-blank rule for text. The
		/// popup monitor and corner are not compared.
		/// </summary>
		public virtual bool IsEqualNotify(MTAlertBase compareAlert)
		{
			if (compareAlert == null) return false;

			// The share actions must both be null, or the other alert's action must report
			// IsSameAs against this one.
			if (string.IsNullOrWhiteSpace(compareAlert.Note) == string.IsNullOrWhiteSpace(this.Note) &&
					(string.IsNullOrWhiteSpace(compareAlert.Note) || compareAlert.Note == this.Note) &&
					string.IsNullOrWhiteSpace(compareAlert.SpeechNote) == string.IsNullOrWhiteSpace(this.SpeechNote) &&
					(string.IsNullOrWhiteSpace(compareAlert.SpeechNote) || compareAlert.SpeechNote == this.SpeechNote) &&
					compareAlert.Notify_SpeechSameAsNote == this.Notify_SpeechSameAsNote &&
					compareAlert.Notify_SoundOverlaps == this.Notify_SoundOverlaps &&
					compareAlert.Notify_Speech == this.Notify_Speech &&
					compareAlert.SpeechVoice == this.SpeechVoice &&
					compareAlert.SpeechRate == this.SpeechRate &&
					compareAlert.NotifyAutoClearTicks == this.NotifyAutoClearTicks &&
					compareAlert.NotifyRestartTicks == this.NotifyRestartTicks &&
					compareAlert.DeleteAfterTicks == this.DeleteAfterTicks &&
					compareAlert.NotifyFlags == this.NotifyFlags &&
					compareAlert.NotifyColorValue == this.NotifyColorValue &&
					compareAlert.NotifyDownColorValue == this.NotifyDownColorValue &&
					compareAlert.NotifyIgnoreSessionStartDuration == this.NotifyIgnoreSessionStartDuration &&
					string.IsNullOrWhiteSpace(compareAlert.NotifyAudioCustPath) == string.IsNullOrWhiteSpace(this.NotifyAudioCustPath) &&
					(string.IsNullOrWhiteSpace(compareAlert.NotifyAudioCustPath) || compareAlert.NotifyAudioCustPath == this.NotifyAudioCustPath) &&
					string.IsNullOrWhiteSpace(compareAlert.NotifyDownAudioCustPath) == string.IsNullOrWhiteSpace(this.NotifyDownAudioCustPath) &&
					(string.IsNullOrWhiteSpace(compareAlert.NotifyDownAudioCustPath) || compareAlert.NotifyDownAudioCustPath == this.NotifyDownAudioCustPath) &&
					(compareAlert.AlertShare == null) == (this.AlertShare == null) &&
					!(compareAlert.AlertShare != null && !compareAlert.AlertShare.IsSameAs(this.AlertShare))
					)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Creates a base instance; subclasses override this so the copy has their own type and
		/// fields.
		/// </summary>
		public virtual MTAlertBase Copy()
		{
			return CopyTo(new MTAlertBase());
		}

		/// <summary>
		/// Runs the core copy before the notify copy. It returns the same target instance, or null
		/// when the target is null.
		/// </summary>
		public virtual MTAlertBase CopyTo(MTAlertBase target)
		{
			CopyToCore(target);
			CopyToNotify(target);

			return target;
		}
		
		/// <summary>
		/// Copies the trigger half, including the ID; a null target returns null without changes.
		/// </summary>
		public virtual MTAlertBase CopyToCore(MTAlertBase target)
		{
			if (target == null) return null;

			// The raw field is copied so that reading the ID does not generate one. A source
			// without an ID leaves the copy without one too, and each object later generates its
			// own.
			target._nodeID = this._nodeID;
			target.Flags = Flags;
			target.Enabled = this.Enabled;
			target.AlertCategory = this.AlertCategory;
			target.AlertType = this.AlertType;
			target.AlertFlags = this.AlertFlags;
			target.internalSymbols = this.internalSymbols;
			target.MainPrice = this.MainPrice;
			target.MainDuration = this.MainDuration;
			target.FilterHeadline = this.FilterHeadline;
			target.FilterSource = this.FilterSource;
			target.IgnoreSymbols = this.IgnoreSymbols;
			return target;
		}


		/// <summary>
		/// Copies the notification half, including the popup placement that IsEqualNotify does not
		/// compare.
		/// </summary>
		public virtual MTAlertBase CopyToNotify(MTAlertBase target)
		{
			if (target == null) return null;

			target.Note = this.Note;
			target.SpeechNote = this.SpeechNote;
			target.SpeechRate = this.SpeechRate;
			target.SpeechVoice = this.SpeechVoice;
			// Copying through the property keeps the auto-clear sentinel, because its setter turns
			// 0 into long.MaxValue.
			target.NotifyAutoClearTicks = this.NotifyAutoClearTicks;
			target.NotifyRestartTicks = this.NotifyRestartTicks;
			target.DeleteAfterTicks = this.DeleteAfterTicks;
			target.NotifyFlags = this.NotifyFlags;
			target.NotifyAudioCustPath = this.NotifyAudioCustPath;
			target.NotifyDownAudioCustPath = this.NotifyDownAudioCustPath;
			target.NotifyColorValue = this.NotifyColorValue;
			target.NotifyDownColorValue = this.NotifyDownColorValue;
			target.NotifyIgnoreSessionStartDuration = this.NotifyIgnoreSessionStartDuration;
			target.NotifyPopupMonitorID = this.NotifyPopupMonitorID;
			target.NotifyPopupCorner = this.NotifyPopupCorner;

			// The share action is copied with its own Copy method rather than shared, so later
			// edits to one alert's share do not go through the other's reference.
			if (AlertShare == null) target.AlertShare = null; else target.AlertShare = AlertShare.Copy();
			return target;
		}

		#endregion Equality and Copy
	}
}
