using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The log of triggered alerts (MTAlertManager.AlertTrigged adds to it; charts, the dashboard
	/// tile and the alert log window read it). Kept between sessions through MTAlertLogSAVE.
	/// </summary>
	public class MTAlertLog
	{
		public readonly MTAlerts Alerts = null;
		public Threaded.TList<MTAlertLogRec> Items = new Threaded.TList<MTAlertLogRec>();

		private long _lastUpdatedTicks = 0;

		public MTAlertLog(MTAlerts mainAlerts)
		{
			Alerts = mainAlerts;
		}

		public int Count => Items.Count;

		public void Clear()
		{
			if (Items.Count == 0) return;
			Items.Clear();
			OnItemsChanged();
		}

		/// <summary>
		/// Zero returns every record; otherwise only the records stamped after the given ticks.
		/// </summary>
		public List<MTAlertLogRec> GetItems(long olderThenTicks = 0)
		{
			if (olderThenTicks == 0)
				return Items.ToList();
			else
				return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks);
		}
		public List<MTAlertLogRec> GetItems(string symbol)
		{
			return Items.FindAll(X => X?.Symbol?.Symbol == symbol);
		}
		public List<MTAlertLogRec> GetItems(string symbol, long olderThenTicks = 0)
		{
			if (olderThenTicks == 0)
				return GetItems(symbol);
			else
				return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks && X?.Symbol?.Symbol == symbol);
		}

		public void AddItem(MTAlertLogRec newItem, bool CheckExisting = false, bool DoNotNotify = false, bool silent = false)
		{
			if (newItem == null) return;

			if (CheckExisting)
			{
				if (Items.Exists(X => X.LogDT == newItem.LogDT))
				{
					return;
				}
			}
			var ticks = newItem.LastUpdatedTicks;
			if (ticks == 0)
			{
				ticks = GetLogDateTimeTicks();
				newItem.LastUpdatedTicks = ticks;
			}
			if (newItem.LogDT == DateTime.MinValue) newItem.LogDT = new DateTime(ticks);

			Items.Add(newItem);
			if (!silent && MTLogging.Level(10))
				Trace.WriteLine($"ALERT LOG.AddItem: {newItem}");
			if (!DoNotNotify) OnItemsChanged();
		}

		public bool RemoveItem(long recID)
		{
			if (Items.RemoveAll(X => X.RecID == recID) == 0) return false;
			OnItemsChanged();
			return true;
		}

		/// <summary>
		/// Never hands out a tick value at or below the last one, so records get distinct,
		/// increasing stamps.
		/// </summary>
		public long GetLogDateTimeTicks()
		{
			var newTimeTicks = MTUtil.UtcNowSynced.Ticks;
			Items.CallLocked(() =>
			{
				newTimeTicks = Math.Max(newTimeTicks, _lastUpdatedTicks);
				_lastUpdatedTicks = newTimeTicks + 1;
			}, true);
			return newTimeTicks;
		}

		/// <summary>
		/// Event - informs when the log has changed
		/// </summary>
		public event EventHandler ItemsChanged;

		protected virtual void OnItemsChanged()
		{
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class MTAlertLogRec
	{
		public MTAlertLogRec()
		{
			RecID = Interlocked.Increment(ref nextRecID);
		}
		public long RecID { get; set; }
		public long LastUpdatedTicks { get; set; }
		public DateTime LogDT { get; set; }
		public MTAlertType AlertType { get; set; }
		public MTSymbol Symbol { get; set; }
		public string Desc { get; set; }
		public double TriggerValue { get; set; }
		[DefaultValue(0)]
		public int NewsItemID { get; set; }

		/// <summary>
		/// The alert's notify colour; stored as its ARGB value, since Color itself does not
		/// serialize.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public Color HighlightColor { get { return HighlightColorARGB == 0 ? Color.Empty : Color.FromArgb(HighlightColorARGB); } set { HighlightColorARGB = value.IsEmpty ? 0 : value.ToArgb(); } }
		[DefaultValue(0)]
		public int HighlightColorARGB { get; set; }

		[XmlIgnore, JsonIgnore]
		public string SymbolStr => Symbol?.Symbol;
		[XmlIgnore, JsonIgnore]
		public string DescOneLine => (Desc ?? "").Replace("\r\n", " ").Replace("\n", " ");

		private static long nextRecID;

		public override string ToString()
		{
			return $"RecID={RecID}, LogDT={LogDT}, AlertType={AlertType}, Symbol={SymbolStr}, Desc={DescOneLine}, LastUpdatedTicks={LastUpdatedTicks}";
		}
	}

	public class MTAlertLogSAVE : MTConfigBase
	{
		public List<MTAlertLogRec> Items = new List<MTAlertLogRec>();
		public MTAlertLogSAVE()
		{ SaveFormat = EncodingFormat.XML; }
		public MTAlertLogSAVE(string fileName) : base(fileName) { SaveFormat = EncodingFormat.XML; }
	}
}
