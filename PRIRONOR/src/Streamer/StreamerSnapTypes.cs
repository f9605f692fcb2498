using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The snapshot kinds the windows test a streamer's SupportedSnapTypes for.
	/// </summary>
	public static class StreamSnapTypes
	{
		/// <summary>the day's quotes as snapshots (level I)</summary>
		public const StreamerSymbolSubTypeFlags Intraday_Price = StreamerSymbolSubTypeFlags.L1;
	}

	/// <summary>
	/// What a snapshot streamer lets the windows do.
	/// </summary>
	public static class StreamerSnapSupport
	{
		/// <summary>quotes can be fetched again on demand (a manual refresh)</summary>
		public const StreamerSymbolSubTypeFlags Manual = StreamerSymbolSubTypeFlags.L1;
	}
}

namespace PRIRONOR
{
	/// <summary>
	/// The snapshot kinds the option windows test a streamer's SupportedSnapTypes for.
	/// </summary>
	public static class SnapshotTypes
	{
		/// <summary>quotes by snapshot (level I)</summary>
		public const StreamerSymbolSubTypeFlags Snapshot = StreamerSymbolSubTypeFlags.L1;
	}

	public static class SnapTypes
	{
		/// <summary>option chains (and their quotes) by snapshot</summary>
		public const StreamerSymbolSubTypeFlags Option = StreamerSymbolSubTypeFlags.OptionChain;
	}
}
