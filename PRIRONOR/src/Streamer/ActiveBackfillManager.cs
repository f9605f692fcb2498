using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// Raised when a backfill of a symbol starts (Started) and when it ends.
	/// </summary>
	public class BackfillActiveEventArgs : EventArgs
	{
		public BackfillActiveEventArgs(bool started, string symbol, string alias, StreamerSymbolSubType subType, long instanceID)
		{
			Started = started;
			Symbol = symbol;
			Alias = alias;
			SubType = subType;
			InstanceID = instanceID;
		}
		public bool Started { get; private set; }
		/// <summary>the symbol requested from the source</summary>
		public string Symbol { get; private set; }
		/// <summary>the symbol the data is stored under (shown in the windows)</summary>
		public string Alias { get; private set; }
		public StreamerSymbolSubType SubType { get; private set; }
		/// <summary>the streamer that runs the backfill</summary>
		public long InstanceID { get; private set; }
	}

	/// <summary>
	/// The backfills running in all streamers, with the token that cancels each. Streamers report
	/// start and end; windows listen to BackfillActive to show what is being backfilled, and can
	/// cancel backfills by symbol or by streamer.
	/// </summary>
	public class ActiveBackfillManager
	{
		public delegate void BackfillActiveHandler(object sender, BackfillActiveEventArgs e);

		private class ActiveRec
		{
			public StreamerSymbol BF;
			public long InstanceID;
			public CancellationTokenSource Cancel;
		}

		private static readonly ActiveBackfillManager _current = new ActiveBackfillManager();
		public static ActiveBackfillManager Current => _current;

		private readonly List<ActiveRec> _active = new List<ActiveRec>();

		public event BackfillActiveHandler BackfillActive;

		protected void OnBackfillActive(BackfillActiveEventArgs e)
		{
			BackfillActive?.Invoke(this, e);
		}

		private static bool Same(ActiveRec r, StreamerSymbol bf, long instanceID)
		{
			return r.InstanceID == instanceID && r.BF.Symbol == bf.Symbol && r.BF.Alias == bf.Alias && r.BF.Sub == bf.Sub;
		}

		public bool IsBackfillActive(StreamerSymbol bf, long instanceID)
		{
			if (bf == null) return false;
			lock (_active) return _active.Exists(R => Same(R, bf, instanceID));
		}

		public void BackfillStarted(StreamerSymbol bf, long instanceID, CancellationTokenSource cancel)
		{
			if (bf == null) return;
			lock (_active) _active.Add(new ActiveRec() { BF = bf, InstanceID = instanceID, Cancel = cancel });
			OnBackfillActive(new BackfillActiveEventArgs(true, bf.Symbol, bf.Alias, bf.Sub, instanceID));
		}

		/// <summary>
		/// The backfill ended (done, failed or cancelled). skipped: it was never started because
		/// there was nothing to fetch; listeners are still told it ended.
		/// </summary>
		public void BackfillFinished(StreamerSymbol bf, long instanceID, bool skipped = false)
		{
			if (bf == null) return;
			List<ActiveRec> done;
			lock (_active)
			{
				done = _active.FindAll(R => Same(R, bf, instanceID));
				_active.RemoveAll(R => done.Contains(R));
			}
			foreach (ActiveRec r in done) r.Cancel?.Dispose();
			OnBackfillActive(new BackfillActiveEventArgs(false, bf.Symbol, bf.Alias, bf.Sub, instanceID));
		}

		/// <summary>
		/// Running backfills of a streamer of a kind: intraday kinds count together, daily
		/// (historical) kinds together; Any counts all.
		/// </summary>
		public int GetSubCount(long instanceID, StreamerSymbolSubType subType)
		{
			lock (_active) return _active.Count(R => R.InstanceID == instanceID && SameGroup(R.BF.Sub, subType));
		}

		private static bool SameGroup(StreamerSymbolSubType a, StreamerSymbolSubType b)
		{
			if (b == StreamerSymbolSubType.Any || a == b) return true;
			if (!StreamerSymbol.IsBackfillSub(a) || !StreamerSymbol.IsBackfillSub(b)) return false;
			return StreamerSymbol.IsHistBackfillSub(a) == StreamerSymbol.IsHistBackfillSub(b);
		}

		/// <summary>Cancels the running backfills of these (alias) symbols in every streamer.</summary>
		public void CancelBackfills(IEnumerable<string> symbols)
		{
			if (symbols == null) return;
			HashSet<string> set = new HashSet<string>(symbols);
			List<ActiveRec> recs;
			lock (_active) recs = _active.FindAll(R => set.Contains(R.BF.Alias) || set.Contains(R.BF.Symbol));
			foreach (ActiveRec r in recs) Cancel(r);
		}

		/// <summary>Cancels the running backfills of a streamer of a kind (Any: all).</summary>
		public void CancelBackfills(long instanceID, StreamerSymbolSubType subType = StreamerSymbolSubType.Any)
		{
			List<ActiveRec> recs;
			lock (_active) recs = _active.FindAll(R => R.InstanceID == instanceID && SameGroup(R.BF.Sub, subType));
			foreach (ActiveRec r in recs) Cancel(r);
		}

		/// <summary>Cancels the running backfills of a streamer whose kind is among the flags.</summary>
		public void CancelBackfills(long instanceID, StreamerSymbolSubTypeFlags subTypes)
		{
			List<ActiveRec> recs;
			lock (_active) recs = _active.FindAll(R => R.InstanceID == instanceID && (StreamerSymbol.GetBackfillFlags(R.BF.Sub) & subTypes) != 0);
			foreach (ActiveRec r in recs) Cancel(r);
		}

		private static void Cancel(ActiveRec r)
		{
			try { r.Cancel?.Cancel(); }
			catch (ObjectDisposedException) { }
		}
	}
}
