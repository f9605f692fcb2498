namespace System
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when the type is requiredType, derives from it or implements it (as an interface).
        /// </summary>
        public static bool Implements(this Type type, Type requiredType)
        {
            return type != null && requiredType != null && requiredType.IsAssignableFrom(type);
        }
    }
}
