using System;
using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// A symbol lookup list of one source as kept in the user's settings, read back into
	/// LookupSymbols at start.
	/// </summary>
	public class LookupSymbolsSave : MTConfigBase
	{
		public List<LookupSymbols.SymbolItem> Items = new List<LookupSymbols.SymbolItem>();
		public DateTime LookupLastReceived = DateTime.MinValue;
		public LookupSymbolsSave() { }
		public LookupSymbolsSave(string fileName) : base(fileName) { }
	}
}
