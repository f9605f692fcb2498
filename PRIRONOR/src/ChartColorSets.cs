using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The chart colour sets: the program's (chartcolorsets.xml in the app data) or the user's
	/// own (<user>_chartcolorsets.xml). Looked up by NodeID or by position. Saved as JSON, which
	/// keeps the colours (the XML serializer writes a Color as an empty element).
	/// </summary>
	public class ChartColorSets : MTConfigBase
	{
		public ChartColorSets() { SaveFormat = EncodingFormat.JSON; }

		public List<ChartColorSet> Items = new List<ChartColorSet>();

		public int Count => Items.Count;

		public ChartColorSet this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;

		public ChartColorSet this[string id] => string.IsNullOrWhiteSpace(id) ? null : Items.FirstOrDefault(X => X.NodeID == id);
	}
}
