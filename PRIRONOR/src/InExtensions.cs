using System.Collections.Generic;

namespace PRIRONOR
{
    public static class InExtensions
    {
        /// <summary>True when value equals one of the values given.</summary>
        public static bool In<T>(this T value, params T[] values)
        {
            var cmp = EqualityComparer<T>.Default;
            foreach (T v in values)
                if (cmp.Equals(value, v)) return true;
            return false;
        }
    }
}
