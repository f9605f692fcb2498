using System;
using System.Collections.Generic;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The open interest of one expiration of an underlying's options: per strike, the call and
	/// the put open interest.
	/// </summary>
	public class OptionsForDate
	{
		public DateTime Date { get; set; }
		/// <summary>when the chain the figures come from was refreshed</summary>
		public DateTime LastUpdated { get; set; }
		public SortedDictionary<double, Tuple<double, double>> Interest { get; } = new SortedDictionary<double, Tuple<double, double>>();
	}
}
