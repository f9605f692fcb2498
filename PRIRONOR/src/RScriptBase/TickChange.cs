namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The direction of a price change as a feed reports it; two of them fit in a byte (one a
	/// nibble), as the depth window's tick images key them.
	/// </summary>
	public enum TickChange : ushort
	{
		NoChange = 0,
		Up = 1,
		Down = 2,
	}
}
