namespace PRIRONOR.Util
{
	/// <summary>
	/// An Endianness enumeration will specify the endian format to use for byte-swapping.
	/// </summary>
	public enum Endianness
	{
		/// <summary> Eight-bit values are stored first then the higher bits in successively higher addresses.</summary>
		LittleEndian = 0,
		/// <summary> Eight-bit values are stored in successively lower addresses.</summary>
		BigEndian = 1
	}
}
