/*
 * Keeps an in-memory log of high/low alert records, with a layout settings class that can save
 * them as XML. Items is a thread-safe list, and AddItem is the main way records enter it. AddItem
 * stamps each record without a time using GetLogDateTimeTicks, which takes the list's lock so
 * stamps keep increasing. The ItemsChanged event fires after an add or a non-empty clear so
 * listeners can refresh. The GetItems overloads let readers pull only records updated after a
 * given tick value, or for one symbol.
 */
namespace PRIRONOR
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;

// ReSharper disable InconsistentlySynchronizedField

public class HLAlertLog
    {
        public readonly MTAlerts Alerts = null;
        public Threaded.TList<HLAlertLogRec> Items = new Threaded.TList<HLAlertLogRec>();

	    private long _lastUpdatedTicks = 0;

        public HLAlertLog(MTAlerts mainAlerts)
        {
	        Alerts = mainAlerts;
        }

        public int Count => Items.Count;
 
        public void Clear()
        {
            // Returning early on an empty log avoids raising ItemsChanged when nothing changed.
            if (Items.Count == 0) return;
            Items.Clear();
            OnItemsChanged();
        }

        /// <summary>
        /// Zero returns a copy of every record; any other value returns only records whose
        /// LastUpdatedTicks is strictly greater, so a caller can pass the newest tick it has seen
        /// to fetch just the later updates.
        /// </summary>
        public List<HLAlertLogRec> GetItems(long olderThenTicks = 0)
        {
	        if (olderThenTicks == 0)
                return Items.ToList();
	        else
                return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks);
		}
        public List<HLAlertLogRec> GetItems(string symbol)
        {
            return Items.FindAll(X => X?.Symbol == symbol);
        }
        public List<HLAlertLogRec> GetItems(string symbol, long olderThenTicks = 0)
        {
            if (olderThenTicks == 0)
                return GetItems(symbol);
            else
                return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks && X.Symbol == symbol);
        }

        public void AddItem(HLAlertLogRec newItem, bool CheckExisting = false, bool DoNotNotify = false, bool silent = false)
        {
            if (newItem == null) return;
            

            // Duplicates are detected only by exact LogDT equality, and a match drops the new
            // record without notifying.
            if (CheckExisting)
            {
	            // Check for existing records
	            if (Items.Exists(X => X.LogDT == newItem.LogDT))
	            {
		            return;
	            }
			}
	        var ticks = newItem.LastUpdatedTicks;
	        // A record with no tick value gets a fresh unique stamp, and LogDT is then derived
	        // from that stamp only if LogDT was never set.
	        if (ticks == 0)
	        {
		        ticks = GetLogDateTimeTicks();
		        newItem.LastUpdatedTicks = ticks;
	        }
	        if (newItem.LogDT == DateTime.MinValue) newItem.LogDT = new DateTime(ticks);

	        Items.Add(newItem);
	        if (!silent && MTLogging.Level(10))
                Trace.WriteLine($"HL ALERT LOG.AddItem: {newItem}");
	        // DoNotNotify lets a caller add many records and raise ItemsChanged once itself
	        // afterwards.
	        if (!DoNotNotify) OnItemsChanged();
        }

	    /// <summary>
	    /// Returns the later of the synced UTC clock and the stored next-tick value, then stores
	    /// that result plus one. For example, with the clock at 995 and the stored value at 1001,
	    /// it returns 1001 and stores 1002, so stamps never repeat or go backwards even if the
	    /// clock does.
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

        /// <summary>
        /// Event Trigger - informs when the log has changed
        /// </summary>
        protected virtual void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class HLAlertLogRec
    {
        public HLAlertLogRec()
        {
            // The static counter is shared by every record in the process, so each new instance
            // gets the next ID starting from 1, even when the constructor runs on several threads.
            RecID = Interlocked.Increment(ref nextRecID);
        }
        public long RecID { get; set; }
        public long LastUpdatedTicks { get; set; }
        public DateTime LogDT { get; set; }
        public MTAlertType AlertType { get; set; }
        public string Symbol { get; set; }
        private string _desc;
        public double TriggerValue { get; set; }
        public long HighLowCount { get; set; }
        
        /// <summary>
        /// XmlSerializer skips writing a count whose value equals this default, which keeps saved
        /// files small.
        /// </summary>
        [DefaultValue(0L)]
        public long HighTotalCount { get; set; } = 0;
        
        [DefaultValue(0L)]
        public long LowTotalCount { get; set; } = 0;
        [DefaultValue(0L)]
        public long HighLowCountRepeat { get; set; } = 0;
        
        [DefaultValue(0L)]
        public long HighTotalCountRepeat { get; set; } = 0;
        
        [DefaultValue(0L)]
        public long LowTotalCountRepeat { get; set; } = 0;


        /// <summary>
        /// Built once on first read and cached, so later changes to the counts do not show here;
        /// not serialized.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string Desc
        {
            get
            {
                if (_desc == null)
                    _desc = $"H/L#:{HighLowCount} H.Total:{HighTotalCount} L.Total:{LowTotalCount}";
                return _desc;
            }
        }
        [XmlIgnore]
        [JsonIgnore]
        public string DescOneLine => Desc.Replace("\r\n", " ").Replace("\n", " ");

        private static long nextRecID; // shared across all instances

        public override string ToString()
        {
            return $"RecID={RecID}, LogDT={LogDT}, AlertType={AlertType}, Symbol={Symbol}, Desc={Desc}, LastUpdatedTicks={LastUpdatedTicks}";
        }
    }
    
    /// <summary>
    /// Holds a plain list copy of the records so the config base can persist them, always as XML.
    /// </summary>
    public class HLAlertLogSAVE : MTConfigBase
    {
        public List<HLAlertLogRec> Items = new List<HLAlertLogRec>();
        public HLAlertLogSAVE()
        {SaveFormat = EncodingFormat.XML;}
        public HLAlertLogSAVE(string fileName) : base(fileName) { SaveFormat = EncodingFormat.XML; }
    }
}
// ReSharper restore InconsistentlySynchronizedField
