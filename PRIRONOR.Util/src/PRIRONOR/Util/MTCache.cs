/*
 * Keeps values in a dictionary keyed by TKey, each stamped with the tick count of its creation or
 * last read, and trims the least recently used entries once the count passes a high-water mark.
 * Reads refresh the stamp, Set always stores a fresh record, and Update swaps the value without
 * refreshing it. The dictionary itself is the lock object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Util
{
	public class MTCache<TKey, TVal>
	{
		private int Capacity = 200;
		private int OverCapacity = 250;

		public MTCache(int _capacity = 200, int _overcapacity = 250)
		{
			Capacity = _capacity;
			// The high-water mark is raised to at least 5/4 of Capacity with integer division; for
			// example, capacity 100 with 110 requested gives 125.
			if (_overcapacity < _capacity * 5 / 4)
				OverCapacity = _capacity * 5 / 4;
			else
				OverCapacity = _overcapacity;
		}


		private Dictionary<TKey, CacheRec> _cache = new Dictionary<TKey, CacheRec>();
		private class CacheRec
		{
			public CacheRec(TKey _Key, TVal _Item)
			{
				Item = _Item;
				Key = _Key;
				Touch();
			}
			public void Touch()
			{
				LastAccessed = DateTime.Now.Ticks;
			}
			public TVal Item;
			public TKey Key;
			public long LastAccessed;
		}
		public bool TryGetValue(TKey itemID, out TVal result)
		{
			lock (_cache)
			{
				CacheRec retval;
				if (_cache.TryGetValue(itemID, out retval))
				{
					retval.Touch();
					result = retval.Item;
					return true;
				}
			}
			result = default(TVal);
			return false;
		}
		public bool Set(TKey key, TVal value)
		{
			// Null values are refused, and any existing entry for the key stays in place.
			if (value == null)
				return false;

			if (_cache.Count > OverCapacity)
				Clean();
			CacheRec r = new CacheRec(key, value);

			lock (_cache)
			{
				_cache[key] = r;
			}
			return true;
		}
		public bool Update(TKey key, TVal value)
		{
			bool retval = false;
			lock (_cache)
			{
				if (value != null && _cache.TryGetValue(key, out CacheRec r))
				{
					r.Item = value;
					retval = true;
				}
			}
			return retval;
		}
		public void Clear()
		{
			lock (_cache)
			{
				_cache.Clear();
			}
		}

		public void Clean()
		{
			if (_cache.Count < OverCapacity)
				return;

			List<CacheRec> allitems = null;
			lock (_cache)
			{
				if (_cache.Count < OverCapacity) // check again b/c different thread
					return;
				allitems = _cache.Values.ToList();
				allitems.Sort(delegate (CacheRec a, CacheRec b)
				{
					return a.LastAccessed.CompareTo(b.LastAccessed);
				});
				// Removes the OverCapacity minus Capacity oldest records; with the defaults, a
				// cache of 251 entries loses its 50 least recently used and keeps 201.
				for (int n = 0; n < OverCapacity - Capacity; n++)
				{
					_cache.Remove(allitems[n].Key);
				}
			}
		}
	}
}
