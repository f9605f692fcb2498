using System;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// This class is used throughout to store values of parameters that are internally stored with 
    /// int to avoid rounding errors.
    /// Internal value is stored as 100000000x of the actual value and the equivalency that is used can be changed 
    /// by changing the multipliers below.
    /// </summary>
    [Serializable]
    public class ParValueType
    {
        /// <summary>
        /// Not referenced by any member shown here.
        /// </summary>
        public const int INTERNAL_VERSION_ADJUST = 100;
        /// <summary>
        /// Every typed accessor scales by 100000000, so 1.5 is stored as 150000000 and 1 as
        /// 100000000.
        /// </summary>
        public const int INTERNAL_MULT_INT = 100000000;
        public const long INTERNAL_MULT_LONG = 100000000;
        public const double INTERNAL_MULT_DOUBLE = 100000000.0;


        private long _internalValue = 0;

        public long Internal
        {
            get { return _internalValue; }
            set { _internalValue = value; }
        }

        /// <summary>
        /// Using integer to avoid the round off problem here
        /// This value is also used when showing an initial value and when optimizing it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public long Long
        {
            get
            {
                // Integer division truncates toward zero, so an internal 250000000 reads as 2 and
                // -250000000 as -2.
                long l = _internalValue / INTERNAL_MULT_LONG;
                return l;
            }
            set
            {
                // Values above about 92233720368 in magnitude overflow the long and wrap without
                // an error in an unchecked context.
                _internalValue = value * INTERNAL_MULT_LONG;
            }
        }
        [XmlIgnore, JsonIgnore]
        public int Int
        {
            get
            {
                // Throws OverflowException when the scaled-down value does not fit in an int.
                return Convert.ToInt32(Long);
            }
            set
            {
                // The int is widened to long before the multiply, so every int value fits.
                _internalValue = value * INTERNAL_MULT_LONG;
            }
        }
        [XmlIgnore, JsonIgnore]
        public bool Boolean
        {
            get
            {
                // Any stored fraction below 1 reads as 0 here, so internal 50000000 counts as
                // false.
                return Int != 0;
            }
            set
            {
                Int = value ? 1 : 0;
            }
        }
        [XmlIgnore, JsonIgnore]
        public double Double
        {
            get
            {
                double d = _internalValue / INTERNAL_MULT_DOUBLE;
                return d;
            }
            set
            {
                // Rounds to the nearest 1e-8, so 0.123456789 is stored as 12345679; values beyond
                // the long range throw OverflowException.
                _internalValue = Convert.ToInt64(Math.Round(value * INTERNAL_MULT_DOUBLE));
            }
        }

        [XmlIgnore, JsonIgnore]
        public MTColor Color
        {
            // Colour is stored unscaled, unlike the numeric accessors, so reading it as Long or
            // Double gives a meaningless number.
            get { return (MTColor)_internalValue; }
            set { _internalValue = (long)value; }
        }

        public ParValueType()
        {
            _internalValue = 0;
        }
        public ParValueType(ParValueType other)
        {
            _internalValue = other._internalValue;
        }
        // Override Equals
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // Exact type match, so a subclass instance never equals a base instance even with the
            // same stored value.
            if (this.GetType() != obj.GetType())
                return false;

            ParValueType pv = (ParValueType)obj;
            int result = _internalValue.CompareTo(pv._internalValue);
            if (result == 0) return true; else return false;
        }
        public static bool operator ==(ParValueType V1, ParValueType V2)
        {
            // Two null references compare equal; a null on only one side compares unequal through
            // Equals.
            if (ReferenceEquals(V1, null))
                return ReferenceEquals(V2, null);

            return V1.Equals(V2);
        }
        public static bool operator !=(ParValueType V1, ParValueType V2)
        {
            return !(V1 == V2);
        }
        // Override GetHashCode
        public override int GetHashCode()
        {
            int hash = 17;
            // Hashes only the stored long, keeping it consistent with Equals.
            hash = hash * 23 + _internalValue.GetHashCode();
            return hash;
        }
    }
}
