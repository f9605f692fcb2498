namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Log levels (for MTLogging.Level) of the news traffic traces.
	/// </summary>
	internal static class MTNetMessageLevels
	{
		/// <summary>Connection and request events.</summary>
		public const int NetEvents = 10;
		/// <summary>Every message received; more detail.</summary>
		public const int MessageReceived = 20;
	}
}
