namespace System
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The Description attribute of the value, translated where translation is on.
        /// </summary>
        public static string GetEnumString(this Enum value) { return PRIRONOR.Util.EnumUtil.GetEnumString(value); }

        /// <summary>
        /// The Description attribute of the value, never translated.
        /// </summary>
        public static string GetEnumStringBase(this Enum value) { return PRIRONOR.Util.EnumUtil.GetEnumStringBase(value); }

        /// <summary>
        /// The LongDescription attribute of the value.
        /// </summary>
        public static string GetEnumLongDescription(this Enum value) { return PRIRONOR.Util.EnumUtil.GetEnumLongDescription(value); }

        /// <summary>
        /// Wraps from the last member to the first, in Enum.GetValues order; a value not defined in
        /// the enum yields the first member.
        /// </summary>
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) + 1;
            return (Arr.Length == j) ? Arr[0] : Arr[j];
        }
        /// <summary>
        /// Wraps from the first member to the last.
        /// </summary>
        public static T Prev<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) - 1;
            return (j == -1) ? Arr[Arr.Length - 1] : Arr[j];
        }
    }
}
