namespace PRIRONOR.Util
{
    public static class ObjectUtilExtensions
    {
        /// <summary>
        /// A deep copy through serialization (see ObjectUtil.DeepClone).
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            return ObjectUtil.DeepClone(source);
        }
    }
}
