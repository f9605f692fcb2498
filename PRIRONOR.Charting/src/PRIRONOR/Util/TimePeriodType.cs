using System.Security.Cryptography;
using PRIRONOR.Charting;

namespace PRIRONOR.Util
{
	#region TimePeriodType
    /// <summary>
    /// The time interval type
    /// </summary>
    public enum TimePeriodType
	{
		/// <summary>
		/// Values are implicit from zero in order, so inserting or reordering members renumbers
		/// every later one.
		/// </summary>
		seconds,
		minutes,
		hours,
		days,
		years,
		monthtodate,
		yeartodate
	}
	#endregion
}
