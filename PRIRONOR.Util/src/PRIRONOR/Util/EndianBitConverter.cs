/*
 * Converts whole numbers to and from byte arrays in one byte order. The conversions reach the
 * subclass only through two steps: GetBytes sizes a buffer to the type's width and fills it with
 * CopyBytesImpl, while ToXxx checks bounds, reads a long through FromBytes and narrows it
 * unchecked. Big and Little are static instances created once and reused by all callers.
 */
using System;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Equivalent of System.BitConverter for a given endianness; BigEndianBitConverter and
    /// LittleEndianBitConverter fill in the byte order.
    /// </summary>
    public abstract class EndianBitConverter
    {
        public static BigEndianBitConverter Big { get; } = new BigEndianBitConverter();

        public static LittleEndianBitConverter Little { get; } = new LittleEndianBitConverter();

        public abstract bool IsLittleEndian();

        public abstract Endianness Endianness { get; }

        protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

        protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

        /// <summary>
        /// Copies the given number of low bytes of value into buffer at index.
        /// </summary>
        public void CopyBytes(long value, int bytes, byte[] buffer, int index)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            // The range must fit whole: a buffer of length 8 with index 6 and bytes 4 gives 8 < 10
            // and throws before anything is written.
            if (index < 0 || buffer.Length < index + bytes) throw new ArgumentOutOfRangeException(nameof(index));
            CopyBytesImpl(value, bytes, buffer, index);
        }

        public byte[] GetBytes(short value) { return GetBytes(value, 2); }

        public byte[] GetBytes(int value) { return GetBytes(value, 4); }

        public byte[] GetBytes(long value) { return GetBytes(value, 8); }

        public byte[] GetBytes(ushort value) { return GetBytes(value, 2); }

        public byte[] GetBytes(uint value) { return GetBytes(value, 4); }

        /// <summary>
        /// The unchecked cast keeps the bit pattern, so values above long.MaxValue pass as negative
        /// longs rather than overflowing.
        /// </summary>
        public byte[] GetBytes(ulong value) { return GetBytes(unchecked((long)value), 8); }

        /// <summary>
        /// Needs no bounds check because the buffer is made exactly bytes long and written from 0.
        /// </summary>
        private byte[] GetBytes(long value, int bytes)
        {
            byte[] buffer = new byte[bytes];
            CopyBytesImpl(value, bytes, buffer, 0);
            return buffer;
        }

        /// <summary>
        /// The unchecked cast keeps only the low 16 bits of what FromBytes returns.
        /// </summary>
        public short ToInt16(byte[] value, int startIndex) { return unchecked((short)Check(value, startIndex, 2)); }

        public int ToInt32(byte[] value, int startIndex) { return unchecked((int)Check(value, startIndex, 4)); }

        public long ToInt64(byte[] value, int startIndex) { return Check(value, startIndex, 8); }

        public ushort ToUInt16(byte[] value, int startIndex) { return unchecked((ushort)Check(value, startIndex, 2)); }

        public uint ToUInt32(byte[] value, int startIndex) { return unchecked((uint)Check(value, startIndex, 4)); }

        public ulong ToUInt64(byte[] value, int startIndex) { return unchecked((ulong)Check(value, startIndex, 8)); }

        private long Check(byte[] value, int startIndex, int bytes)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // A 4-byte array with startIndex 1 fails for ToInt32, since 4 < 1 + 4.
            if (startIndex < 0 || value.Length < startIndex + bytes) throw new ArgumentOutOfRangeException(nameof(startIndex));
            return FromBytes(value, startIndex, bytes);
        }
    }
}
