using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The market holiday sets: the program's (holidays.xml in the app data) or the user's own.
	/// Kept as JSON: a holiday set enumerates its dates, which XmlSerializer would take for a
	/// plain list.
	/// </summary>
	public class HolidaySets : MTConfigBase
	{
		public HolidaySets() { SaveFormat = EncodingFormat.JSON; }

		public List<HolidaySet> Items = new List<HolidaySet>();

		public int Count => Items.Count;

		public HolidaySet GetHolidaySet(string id)
		{
			if (string.IsNullOrWhiteSpace(id)) return null;
			lock (Items) return Items.FirstOrDefault(X => X.ID == id);
		}

		/// <summary>
		/// Adds a set, or replaces the set of the same ID.
		/// </summary>
		public void AddHolidaySet(HolidaySet set)
		{
			lock (Items)
			{
				Items.RemoveAll(X => X.ID == set.ID);
				Items.Add(set);
			}
		}
	}

	/// <summary>
	/// The holidays of one market (its ID is the ID of the time frame it goes with). Enumerates
	/// the dates of its holidays, which is how the time calculations read it.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class HolidaySet : IEnumerable<DateTime>
	{
		public string ID { get; set; }
		public List<HolidayDay> Items = new List<HolidayDay>();

		public HolidaySet() { }
		public HolidaySet(string id) { ID = id; }

		public IEnumerator<DateTime> GetEnumerator() => Items.Select(X => X.Date.Date).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class HolidayDay
	{
		public string Name { get; set; }
		public DateTime Date { get; set; }
		/// <summary>
		/// False for a day the market closes early.
		/// </summary>
		public bool FullDay { get; set; } = true;
	}
}
