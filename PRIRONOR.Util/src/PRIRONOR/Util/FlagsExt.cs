using System;
using System.Linq;
using System.Globalization;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Extensions to support convieniently working with a Flags or of Bits. 
    /// </summary>
    public static class FlagsExt
    {
        /// <summary>
        /// Checks for any shared flags.
        /// </summary>
        /// <param name="value">The value to check if any flags are set.</param>
        /// <param name="flag">The flag to check for.</param>
        /// <returns>True if there are any shared flags, otherwise false.</returns>
        public static bool HasAnyFlag(this Enum value, Enum flag)
        {
            if (!value.GetType().IsEquivalentTo(flag.GetType()))
            {
                return false;
            }

            ulong numValue = FlagsExt.ToUInt64(flag);
            return (FlagsExt.ToUInt64(value) & numValue) != 0UL;
        }

        /// <summary>
        /// Check if flags are an exact match.
        /// </summary>
        /// <param name="value">The value to check if any flags are set.</param>
        /// <param name="flag">The flag to check for.</param>
        /// <returns>True if there are an exact match, otherwise false.</returns>
        public static bool IsFlag(this Enum value, Enum flag)
        {
            return Equals(value, flag);
        }

        /// <summary>
        /// Checks to see if a bit is set on the given channel number.
        /// </summary>
        /// <param name="bitIndex">The channel bit index.</param>
        /// <returns>True, if bit is set.</returns>
        public static bool HasBit(this Enum value, int bitIndex)
        {
            ulong res = ToUInt64(value);
            return ((long)res & ((long)1 << bitIndex)) != 0;
        }

        /// <summary>
        /// Set a bit to on or off.
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="bitIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ulong SetBit(this Enum flags, int bitIndex, bool value)
        {
            ulong res = ToUInt64(flags);
            return value ? res |= ((ulong)1 << bitIndex) : res &= ~((ulong)1 << bitIndex);
        }
   
        internal static ulong ToUInt64(object value)
        {
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return (ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("InvalidOperation_UnknownEnumType");
        }

        /// <summary>
        /// Checks for a shared bit in a long data (64 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasFlag(this long flags, long value)
        {
            return (flags & value) == value;
        }

        /// <summary>
        /// Check for an exact flag match in a long data (64 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsFlag(this long flags, long value)
        {
            return flags == value;
        }

        /// <summary>
        /// Checks to see if a bit is set on the given channel number.
        /// </summary>
        /// <param name="bitIndex">The channel bit index.</param>
        /// <returns>True, if bit is set.</returns>
        public static bool HasBit(this long flags, int bitIndex)
        {
            return (flags & ((long)1 << bitIndex)) > 0;
        }

        /// <summary>
        /// Set a bit to on or off in a long data (64 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="bitIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long SetBit(this long flags, int bitIndex, bool value)
        {
            return value ? flags |= ((long)1 << bitIndex) : flags &= ~((long)1 << bitIndex);
        }

        /// <summary>
        /// Add Flag to long data (64 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long AddFlag(this long flags, long value)
        {
            return flags |= value;
        }

        /// <summary>
        /// Remove a flag from the long (64 bit) data value;
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long RemoveFlag(this long flags, long value)
        {
            return flags &= ~value;
        }

        /// <summary>
        /// Checks for a shared flags - exact bits needed: ie. ucValue.HasFlag( 0xC0 )
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasFlag(this uint flags, uint value)
        {
            return (flags & value) == value;
        }

        /// <summary>
        /// Check for an exact flag match in the (32 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsFlag(this uint flags, uint value)
        {
            return flags == value;
        }

        /// <summary>
        /// Add Flag to int data (32 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static uint AddFlag(this uint flags, uint value)
        {
            return flags |= value;
        }

        /// <summary>
        /// Remove a flag from the int (32 bit) data value;
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static uint RemoveFlag(this uint flags, uint value)
        {
            return flags &= ~value;
        }

        /// <summary>
        /// Checks for a shared flags - exact bits needed: ie. ucValue.HasFlag( 0xC0 )
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasFlag(this ushort flags, ushort value)
        {
            return (flags & value) == value;
        }

        /// <summary>
        /// Check for an exact flag match in the (16 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsFlag(this ushort flags, ushort value)
        {
            return flags == value;
        }

        /// <summary>
        /// Add Flag to ushort data (16 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort AddFlag(this ushort flags, ushort value)
        {
            return flags |= value;
        }

        /// <summary>
        /// Remove a flag from the ushort (16 bit) data value;
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort RemoveFlag(this ushort flags, ushort value)
        {
            return flags &= (ushort)~value;
        }

        /// <summary>
        /// Checks for a shared flags - exact bits needed: ie. ucValue.HasFlag( 0xC0 )
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasFlag(this byte flags, byte value)
        {
            return (flags & value) == value;
        }

        /// <summary>
        /// Check for an exact flag match in the (8 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsFlag(this byte flags, byte value)
        {
            return flags == value;
        }

        /// <summary>
        /// Add Flag to byte data (8 bit)
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte AddFlag(this byte flags, byte value)
        {
            return flags |= value;
        }

        /// <summary>
        /// Remove a flag from the byte (8 bit) data value;
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte RemoveFlag(this byte flags, byte value)
        {
            return flags &= (byte)~value;
        }
    }
}
