using System;

namespace PRIRONOR
{
	/// <summary>
	/// What an alert watches. Single bits, so callers test a set of categories with a mask
	/// (MTAlerts.RemoveOrphanAlerts).
	/// </summary>
	[Flags]
	public enum MTAlertCategory
	{
		None = 0,
		SingleSymbol = 1 << 0,
		MultiSymbol = 1 << 1,
		Portfolio = 1 << 2,
		Global = 1 << 3,
		Trendline = 1 << 4,
		TradeFills = 1 << 5,
	}

	/// <summary>
	/// Price source (BasedOn*, masked by BasedOnMASK), how MainValue is read and the reminder
	/// options.
	/// </summary>
	[Flags]
	public enum MTAlertFlags
	{
		None = 0,
		BasedOnLAST = 1 << 0,
		BasedOnBID = 1 << 1,
		BasedOnASK = 1 << 2,
		BasedOnLASTInsideSpread = 1 << 3,
		BasedOnMASK = BasedOnLAST | BasedOnBID | BasedOnASK | BasedOnLASTInsideSpread,
		MainValuePercent = 1 << 4,
		MainValuePercentOfRange = 1 << 5,
		ReminderDailyTime = 1 << 6,
		ReminderDailyDST = 1 << 7,
		ReminderDailyAdjust = 1 << 8,
		RunOnce = 1 << 9,
		Triggered = 1 << 10,
	}

	/// <summary>
	/// How a triggered alert notifies; read and written through the Notify_* properties of
	/// MTAlertBase.
	/// </summary>
	[Flags]
	public enum MTAlertNotifyFlags
	{
		None = 0,
		PopupWindow = 1 << 0,
		HighlightRow = 1 << 1,
		HighlightRowOutline = 1 << 2,
		FlashWindow = 1 << 3,
		AudioStandard = 1 << 4,
		AudioCust = 1 << 5,
		Share = 1 << 6,
		Speech = 1 << 7,
		SpeechSameAsNote = 1 << 8,
		SoundsOverlap = 1 << 9,
		NoteDescAdd = 1 << 10,
		NoteDescReplace = 1 << 11,
		OmitLog = 1 << 12,
		RTHOnly = 1 << 13,
	}

	/// <summary>
	/// What a handler's QuoteChanged did with a quote, and on the queued call back, what it was
	/// asked to do (MTAlertHandler.DATA_QuoteChanged, MTAlertManager.HandeUpdatesAsync).
	/// </summary>
	public enum AlertUpdateResponse
	{
		None = 0,
		Handled,
		Queued,
		HandledQueued,
		QueueFullRecalc,
		QueueFullRecalcWAlerts,
		Manual,
	}
}
