using System;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// The base for stuff using statistics
	/// </summary>
	[Serializable]
	public class MTAlertHandlerStats
	{
		/// <summary>
		/// Set to <c>true</c> when an alert is triggered for this SYMBOL/TICK combination
		/// </summary>
		public bool IsTriggered = false;

		/// <summary>
		/// Keeps track of the last date an alert was triggered for this symbol
		/// </summary>
		public DateTime LastTriggeredDate = DateTime.MinValue;

		/// <summary>
		/// Keeps track of the last date an alert was cleared for this symbol
		/// </summary>
		public DateTime LastClearedDate = DateTime.MinValue;

		/// <summary>
		/// Keeps track of the next date an alert will be cleared for this symbol
		/// </summary>
		public DateTime NextClearDate = DateTime.MinValue;

		/// <summary>
		/// Keeps track of the next date an alert will be armed for this symbol (since the startup tick is always part of the valid range)
		/// </summary>
		public DateTime NextArmDate = DateTime.MinValue;

		/// <summary>
		/// Keeps track of the armed state of a symbol (for when the alert is Armed/Disarmed)
		/// </summary>
		public bool IsArmed = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		public MTAlertHandlerStats() { }

		/// <summary>
		/// Constructor including IsArmed state
		/// </summary>
		/// <param name="isArmed">Armed</param>
		public MTAlertHandlerStats(bool isArmed)
		{
			// Only the armed state is set here; every date keeps DateTime.MinValue until it is
			// assigned.
			IsArmed = isArmed;
		}

		/// <summary>
		/// Get a displayable string for debug purposes
		/// </summary>
		/// <returns>A displayable string</returns>
		public override string ToString()
		{
			// The last triggered and last cleared dates are not part of this text.
			return string.Format("IsTriggered={0}, IsArmed={1}, NextClearDate={2}, NextArmDate={3}", IsTriggered, IsArmed, NextClearDate, NextArmDate);
		}
	}
}
