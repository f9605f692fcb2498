using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The side of a depth (level II) book an element stands on; the value indexes
	/// L2FullRecord._L2Item.
	/// </summary>
	public enum L2RecordType
	{
		Bid = 0,
		Ask = 1,
	}

	/// <summary>
	/// One level of a depth book: a price, the size shown there and who shows it.
	/// </summary>
	public struct L2Element
	{
		public double Price;
		public double Size;
		public string MMID;
		public string ItemID;
		/// <summary>
		/// Number of orders at the level; negative for a row of the account's own order merged
		/// into the book (-NumOrders = (int)OrderType)
		/// </summary>
		public int NumOrders;
		/// <summary>Price level counted from the top of the side (0 = best), used for the level colours</summary>
		public int ColorLevel;
		public DateTime Time;
		/// <summary>
		/// The tick-direction code of the level (TickChange values: high nibble the centre arrow,
		/// low nibble the side arrows); for an own-order row the index of the order in the
		/// window's list
		/// </summary>
		public int Tick;
		/// <summary>true for a quote outside the regular session</summary>
		public bool IsPrePost;
		public object Tag;
		/// <summary>a row of the user's own order merged into the book: it has filled</summary>
		public bool TransFilled;
		/// <summary>a row of the user's own order merged into the book: it can be cancelled</summary>
		public bool Cancelable;

		/// <summary>
		/// The element as a JSON object for the API's L2 diffs; action is "a" (add), "m" (modify)
		/// or "d" (delete).
		/// </summary>
		public JObject ToJSon(string action)
		{
			JObject o = new JObject();
			o["act"] = action;
			o["price"] = Price;
			o["size"] = Size;
			o["mmid"] = MMID;
			if (!string.IsNullOrEmpty(ItemID)) o["id"] = ItemID;
			if (NumOrders != 0) o["orders"] = NumOrders;
			if (Time != default(DateTime)) o["time"] = Time;
			return o;
		}

		public override string ToString() => $"{MMID} {Size}@{Price}";
	}

	/// <summary>Orders elements by price, highest first (the bid side)</summary>
	public class L2ElementDescending : IComparer<L2Element>
	{
		public int Compare(L2Element x, L2Element y) => y.Price.CompareTo(x.Price);
	}

	/// <summary>Orders elements by price, lowest first (the ask side)</summary>
	public class L2ElementAscending : IComparer<L2Element>
	{
		public int Compare(L2Element x, L2Element y) => x.Price.CompareTo(y.Price);
	}

	/// <summary>
	/// The depth book of one symbol as a streamer keeps it: the bid and the ask side
	/// (_L2Item[(int)L2RecordType.Bid/Ask]), bids highest first and asks lowest first once sorted.
	/// Windows subscribe to it through NotifySubManager; the script fills it and calls Notify.
	/// </summary>
	public class L2FullRecord : MTSymbol, IMTData
	{
		private readonly object _lock = new object();

		public List<L2Element>[] _L2Item = new List<L2Element>[] { new List<L2Element>(), new List<L2Element>() };

		public L2FullRecord(string symbol, int maxLevels, int initialCapacity) : base(symbol)
		{
			MaxLevels = maxLevels;
			_L2Item[0].Capacity = Math.Max(0, initialCapacity);
			_L2Item[1].Capacity = Math.Max(0, initialCapacity);
		}

		/// <summary>
		/// A copy of source (its levels at this moment) under the symbol given.
		/// </summary>
		public L2FullRecord(string symbol, L2FullRecord source) : base(symbol)
		{
			if (source == null) return;
			lock (source._lock)
			{
				MaxLevels = source.MaxLevels;
				IsCryptoCurrency = source.IsCryptoCurrency;
				MinTickSize = source.MinTickSize;
				TimeStamp = source.TimeStamp;
				_L2Item[0].AddRange(source._L2Item[0]);
				_L2Item[1].AddRange(source._L2Item[1]);
			}
		}

		/// <summary>Levels kept per side; -1 keeps all</summary>
		public int MaxLevels { get; set; }
		public bool IsCryptoCurrency { get; set; }
		public double MinTickSize { get; set; }
		public DateTime TimeStamp { get; set; }
		/// <summary>set once the record is registered with the notify manager</summary>
		public bool NotifyEventAssigned { get; set; }
		/// <summary>the rows a depth window shows at most (0: all)</summary>
		public int MaxNumberOfRowsToShow { get; set; }
		/// <summary>true for the first notification of the record (the first book received)</summary>
		public bool WasFirst { get; private set; }
		private bool _notified;

		/// <summary>the bid side in book order (a copy)</summary>
		public L2Element[] BidItems => GetBidItems();
		/// <summary>the ask side in book order (a copy)</summary>
		public L2Element[] AskItems => GetAskItems();

		public event DataChangedHandler DataChanged;
		public event DataChangedHandler DataChangedSync;

		public bool Notify()
		{
			WasFirst = !_notified;
			_notified = true;
			DataChangedSync?.Invoke(this, EventArgs.Empty);
			DataChanged?.Invoke(this, EventArgs.Empty);
			return true;
		}

		public void ClearAll()
		{
			lock (_lock)
			{
				_L2Item[0].Clear();
				_L2Item[1].Clear();
			}
		}

		public void Clear(L2RecordType side)
		{
			lock (_lock) _L2Item[(int)side].Clear();
		}

		/// <summary>
		/// Adds a level to a side (0 = bid, 1 = ask). An element of the same ItemID on that side is
		/// replaced; with sort the side is put back in price order and cut to MaxLevels.
		/// </summary>
		public void AddItem(int type, string ItemID, string MMID, double Size, double Price, int NumOrders, DateTime Time, int ColorLevel, bool IsPrePost, object Tag, bool sort, int tickCode = 0)
		{
			L2Element e = new L2Element()
			{
				ItemID = ItemID, MMID = MMID, Size = Size, Price = Price, NumOrders = NumOrders,
				Time = Time, Tick = tickCode, ColorLevel = ColorLevel, IsPrePost = IsPrePost, Tag = Tag
			};
			lock (_lock)
			{
				List<L2Element> side = _L2Item[type];
				int i = string.IsNullOrEmpty(ItemID) ? -1 : side.FindIndex(x => x.ItemID == ItemID);
				if (i >= 0) side[i] = e; else side.Add(e);
				TimeStamp = Time;
			}
			if (sort) SortIt(type);
		}

		/// <summary>
		/// Removes the level of that ItemID from a side; false when there was none.
		/// </summary>
		public bool RemoveItem(int type, string ItemID)
		{
			lock (_lock) return _L2Item[type].RemoveAll(x => x.ItemID == ItemID) > 0;
		}

		/// <summary>
		/// Sorts a side (0 = bid, highest price first; 1 = ask, lowest first; equal prices by
		/// size, biggest first), numbers the price levels into ColorLevel and cuts the side to
		/// MaxLevels.
		/// </summary>
		public void SortIt(int type)
		{
			lock (_lock)
			{
				List<L2Element> side = _L2Item[type];
				side.Sort((a, b) =>
				{
					int c = type == (int)L2RecordType.Bid ? b.Price.CompareTo(a.Price) : a.Price.CompareTo(b.Price);
					return c != 0 ? c : b.Size.CompareTo(a.Size);
				});
				int level = -1;
				double last = double.NaN;
				for (int i = 0; i < side.Count; i++)
				{
					L2Element e = side[i];
					if (e.Price != last) { level++; last = e.Price; }
					e.ColorLevel = level;
					side[i] = e;
				}
				if (MaxLevels > 0 && side.Count > MaxLevels) side.RemoveRange(MaxLevels, side.Count - MaxLevels);
			}
		}

		public L2Element[] GetBidItems(bool IncludesSortedDesc = false, bool TakesMaximumUniquePrices = false, bool AggregatesSameSizes = false)
		{
			return GetItems(L2RecordType.Bid, IncludesSortedDesc, TakesMaximumUniquePrices, AggregatesSameSizes);
		}

		public L2Element[] GetAskItems(bool IncludesSortedDesc = false, bool TakesMaximumUniquePrices = false, bool AggregatesSameSizes = false)
		{
			return GetItems(L2RecordType.Ask, IncludesSortedDesc, TakesMaximumUniquePrices, AggregatesSameSizes);
		}

		/// <summary>
		/// A copy of one side in book order. The first flag leaves out odd lots (sizes under 100
		/// shares, not for crypto), the second folds the levels of one price into one element
		/// (sizes and orders added), the third leaves out quotes outside the regular session.
		/// </summary>
		private L2Element[] GetItems(L2RecordType side, bool hideOddLots, bool uniquePrices, bool hidePrePost)
		{
			List<L2Element> items;
			lock (_lock) items = new List<L2Element>(_L2Item[(int)side]);
			if (hideOddLots && !IsCryptoCurrency) items.RemoveAll(x => x.Size > 0 && x.Size < 100);
			if (hidePrePost) items.RemoveAll(x => x.IsPrePost);
			if (uniquePrices)
			{
				List<L2Element> merged = new List<L2Element>(items.Count);
				foreach (L2Element e in items)
				{
					int last = merged.Count - 1;
					if (last >= 0 && merged[last].Price == e.Price)
					{
						L2Element m = merged[last];
						m.Size += e.Size;
						m.NumOrders += Math.Max(0, e.NumOrders);
						merged[last] = m;
					}
					else merged.Add(e);
				}
				items = merged;
			}
			return items.ToArray();
		}
	}
}
