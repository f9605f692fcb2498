namespace InternetTime {
	/// <summary>
	/// The Stratum (from RFC-1305) indicates the clock stratum
	/// of the NTP server.
	/// </summary>
	public enum _Stratum 
	{
		/// <summary>
		/// Unspecified stratum.
		/// </summary>
		Unspecified = 0,
		/// <summary>
		/// Primary Reference (e.g. radio clock) 
		/// </summary>
		PrimaryReference = 1,
		/// <summary>
		/// Secondary Reference (via NTP or SNTP) 
		/// </summary>
		SecondaryReference = 2,
		/// <summary>
		/// Reserved. 
		/// </summary>
		Reserved = 3,
		
		// We don't need to represent the other values.
		// NTP represents them as 16 (Not synchronized), 
		// or 17-255 (Reserved).
	}
}
