namespace System
{
    public static class Int32Extensions
    {
        /// <summary>
        /// The number with its English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st.
        /// </summary>
        public static string ToStringWithSuffix(this int value)
        {
            int last2 = Math.Abs(value) % 100;
            string suffix = "th";
            if (last2 < 11 || last2 > 13)
            {
                switch (Math.Abs(value) % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return value.ToString(Globalization.CultureInfo.InvariantCulture) + suffix;
        }
    }
}
