using System;
using System.Collections.Generic;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The tips of the day (the tips file of the program's data, MTSettings.TipsData).
	/// </summary>
	public class Tips : MTConfigBase
	{
		public List<string> Items = new List<string>();

		public Tips() { }
	}
}
