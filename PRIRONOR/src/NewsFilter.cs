using System;
using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// The news window's filter: for symbols, headline and source an on/off switch and an
	/// expression (TextExpressionEval). A value type, so a copy taken under the filter lock stays
	/// as it was.
	/// </summary>
	[Serializable]
	public struct NewsFilter
	{
		public bool Filter_SymbolOn;
		public string Filter_SymbolText;
		public bool Filter_HeadlineOn;
		public string Filter_HeadlineText;
		public bool Filter_SourceOn;
		public string Filter_SourceText;

		/// <summary>
		/// Some filter is switched on with an expression.
		/// </summary>
		public bool Set =>
			(Filter_SymbolOn && !string.IsNullOrWhiteSpace(Filter_SymbolText)) ||
			(Filter_HeadlineOn && !string.IsNullOrWhiteSpace(Filter_HeadlineText)) ||
			(Filter_SourceOn && !string.IsNullOrWhiteSpace(Filter_SourceText));

		/// <summary>
		/// Both select the same news: the same switches and, where on, the same expressions.
		/// </summary>
		public bool IsSame(NewsFilter other)
		{
			return Filter_SymbolOn == other.Filter_SymbolOn && Filter_HeadlineOn == other.Filter_HeadlineOn && Filter_SourceOn == other.Filter_SourceOn
				&& (!Filter_SymbolOn || (Filter_SymbolText ?? "") == (other.Filter_SymbolText ?? ""))
				&& (!Filter_HeadlineOn || (Filter_HeadlineText ?? "") == (other.Filter_HeadlineText ?? ""))
				&& (!Filter_SourceOn || (Filter_SourceText ?? "") == (other.Filter_SourceText ?? ""));
		}
	}

	/// <summary>
	/// The last filter run: which news pages passed, so a rerun with the same filter reuses them.
	/// </summary>
	public class NewsFilterResult
	{
		private readonly Dictionary<int, bool> Found = new Dictionary<int, bool>();

		/// <summary>The news pages the run looked at.</summary>
		public int[] LastIndex { get; private set; }
		/// <summary>The pages that passed, in index order.</summary>
		public List<int> LastResult { get; private set; }

		public bool? GetFound(int newsPage)
		{
			lock (Found)
			{
				if (Found.TryGetValue(newsPage, out bool found)) return found;
				return null;
			}
		}

		public void Set(int[] index, bool[] result, List<int> passed)
		{
			lock (Found)
			{
				Found.Clear();
				for (int i = 0; i < index.Length && i < result.Length; i++) Found[index[i]] = result[i];
				LastIndex = index;
				LastResult = passed;
			}
		}
	}
}
