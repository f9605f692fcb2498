using System;


namespace PRIRONOR.Util
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with either endianness.    
    /// </summary>
    public sealed class LittleEndianBitConverter : EndianBitConverter
    {
        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        /// <remarks>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </remarks>
        /// <returns>true if this converter is little-endian, false otherwise.</returns>
        public sealed override bool IsLittleEndian()
        {
            return true;
        }

        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        /// <remarks>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </remarks>
        public sealed override Endianness Endianness
        {
            get
            {
                return Endianness.LittleEndian;
            }
        }

        /// <summary>
        /// Copies the specified number of bytes from value to buffer, starting at index.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        /// <param name="bytes">The number of bytes to copy.</param>
        /// <param name="buffer">The byte array to copy the bytes into.</param>
        /// <param name="index">The first index into the array to copy the bytes into.</param>
        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            // The least significant byte goes first at index, so 0x0102 with bytes = 2 becomes {
            // 0x02, 0x01 }.
            for (int i = 0; i < bytes; i++)
            {
                buffer[i + index] = (byte)(value & 0xff);
                // Only the low bytes are kept; high bytes of a value wider than the requested
                // count are lost without error.
                value >>= 8;
            }
        }

        /// <summary>
        /// Returns a value built from the specified number of bytes from the given buffer,
        /// starting at index.
        /// </summary>
        /// <param name="buffer">The data in byte array format</param>
        /// <param name="startIndex">The first index to use</param>
        /// <param name="bytesToConvert">The number of bytes to use</param>
        /// <returns>The value built from the given bytes</returns>
        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            // Reads from the last byte of the range back to the first, so the most significant
            // byte enters the shift first.
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                // For { 0x02, 0x01 } this gives (0x01 << 8) | 0x02 = 0x0102; no sign extension
                // happens below eight bytes.
                ret = (ret << 8) | buffer[startIndex + bytesToConvert - 1 - i];
            }
            return ret;
        }

    }


}
