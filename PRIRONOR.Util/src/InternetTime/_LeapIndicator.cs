namespace InternetTime {
	/// <summary>
	/// The LI (leap indicator) identifies the occurrence of 
	/// a leap second.
	/// </summary>
	public enum _LeapIndicator
	{
		/// <summary>
		/// No leap adjustment
		/// </summary>
		NoWarning = 0,
		/// <summary>
		/// Last minute of the day has 61 seconds.
		/// </summary>
		LastMinute61 = 1,
		/// <summary>
		/// Last minute of the day has 59 seconds. 
		/// </summary>
		LastMinute59 = 2,
		/// <summary>
		/// Unknown (Alarm) condition
		/// </summary>
		Alarm = 3
	};
}
