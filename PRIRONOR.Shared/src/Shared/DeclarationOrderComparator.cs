using System.Collections.Generic;
using System.Reflection;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Orders members as they are declared in the source (by metadata token), base types first.
    /// </summary>
    public class DeclarationOrderComparator : IComparer<PropertyInfo>
    {
        public int Compare(PropertyInfo x, PropertyInfo y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x.DeclaringType != y.DeclaringType)
            {
                if (x.DeclaringType.IsSubclassOf(y.DeclaringType)) return 1;
                if (y.DeclaringType.IsSubclassOf(x.DeclaringType)) return -1;
            }
            return x.MetadataToken.CompareTo(y.MetadataToken);
        }
    }
}
