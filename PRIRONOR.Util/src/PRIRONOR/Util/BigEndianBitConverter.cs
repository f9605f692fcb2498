namespace PRIRONOR.Util
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with either endianness.    
    /// </summary>
    public class BigEndianBitConverter : EndianBitConverter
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
            return false;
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
                return Endianness.BigEndian;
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
            // The last byte written is index + bytes - 1; the caller must make sure the buffer
            // holds that many bytes from index.
            int endOfIndex = index + bytes - 1;
            // Writes the least significant byte at the right end and walks left, so 0x0102 with
            // bytes = 2 becomes { 0x01, 0x02 }.
            for (int i = 0; i < bytes; i++)
            {
                buffer[endOfIndex - i] = (byte)(value & 0xff);
                // Bytes beyond the requested count are dropped, so a value too wide for the given
                // width is truncated silently.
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
            // Each step shifts the result left by one byte and ORs in the next byte, so { 0x01,
            // 0x02 } gives 0x0102.
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                // No sign extension happens for widths under eight bytes; { 0xFF, 0xFF } reads
                // back as 65535, not -1.
                ret = (ret << 8) | buffer[startIndex + i];
            }
            return ret;
        }

    }


}
