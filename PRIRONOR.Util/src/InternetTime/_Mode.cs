namespace InternetTime {
	/// <summary>
	/// Mode (from RFC-1305) indicates the mode of 
	/// the NTP packet.
	/// </summary>
	public enum _Mode
	{
		/// <summary>
		/// Symmetric Active  
		/// </summary>
		SymmetricActive = 0,
		/// <summary>
		/// Symmetric Passive 
		/// </summary>
		SymmetricPassive = 1,
		/// <summary>
		/// Client            
		/// </summary>
		Client = 2,
		/// <summary>
		/// Server            
		/// </summary>
		Server = 3,
		/// <summary>
		/// Broadcast         
		/// </summary>
		Broadcast = 4,
		/// <summary>
		/// Reserved for NTP control messages  
		/// </summary>
		Unknown = 5
	}
}
