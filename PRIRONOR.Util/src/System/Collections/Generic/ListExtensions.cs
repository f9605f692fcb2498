/*
 * Adds helpers for lists, string sequences and dictionaries: splitting a list into chunked arrays,
 * searching or copying a sub-range, substring search across strings, lookups that fall back to the
 * default value, and a merge that fills missing keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace System.Collections.Generic
{
  public static class ListExtensions
  {
    public static T[][] ToFixedSizeArrays<T>(this List<T> source, int maxSize)
    {
      if (source == null)
        throw new ArgumentException("source list cannot be null", "source");

      if (maxSize == 0)
        throw new ArgumentException("maxSize cannot be zero", "maxSize");

      // This is ceiling division: with 10 items and maxSize 4, 10 / 4 gives 2, and because 2 * 4 <
      // 10 the count becomes 3 arrays of 4, 4 and 2 items. An empty list gives zero arrays.
      int numArrays = source.Count / maxSize;
      if (numArrays * maxSize < source.Count)
      {
        numArrays++;
      }

      T[][] result = new T[numArrays][];

      for (int i = 0; i < numArrays; i++)
      {
        int sizeOfThisArray = Math.Min(maxSize, source.Count - i * maxSize);
        result[i] = new T[sizeOfThisArray];
        source.CopyTo(i * maxSize, result[i], 0, sizeOfThisArray);
      }

      return result;
    }//ToFixedSizeArrays

    public static int IndexOf<T>(this IList<T> source, T target, int pos, int length) where T : IEquatable<T>
    {
      // Scans positions pos to pos + length - 1 and returns the first index whose element equals
      // target, or -1; the range is not clipped to the list's count.
      for (int i = pos; i < pos + length; i++)
      {
        if (source[i].Equals(target))
        {
          return i;
        }
      }
      return -1;
    }//IndexOf

    public static List<T> Take<T>(this IList<T> source, int startIndex, int count) where T : IEquatable<T>
    {
      var newlist = new List<T>();
      // The loop also stops at the end of the list, so with 5 items, startIndex 3 and count 10 it
      // returns only items 3 and 4.
      for (int i = startIndex; i < startIndex + count && i < source.Count; i++)
      {
        newlist.Add(source[i]);
      }
      return newlist;
    }//List Take
  }//Class ListExtensions
}//Namespace

namespace System.Collections.Generic
{
	public static class IEnumerableStringExtensions
	{
    public static bool Contains(this IEnumerable<string> list, string compareValue, StringComparison comp = StringComparison.CurrentCulture)
    {
      foreach (var item in list)
      {
        // Matches when any element contains compareValue as a substring under the given
        // comparison, not only when the strings are equal.
        if (item.Contains(compareValue, comp))
          return true;
      }

      return false;
    }//Contains
  }//Class IEnumerableStringExtensions

  /// <summary>
  /// https://stackoverflow.com/questions/2627687/what-is-a-good-and-safe-way-to-get-a-value-from-a-dictionary
  /// </summary>
  public static class DictionaryExtentions
  {
    public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
    {
      TValue value;

      // A missing key and a key stored with the default value both return default(TValue).
      if (dict.TryGetValue(key, out value))
        return value;
      else
        return default(TValue);
    }//TValue

    /// <summary>
    /// Merge 2 dictionaries together
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="primary"></param>
    /// <param name="backup"></param>
    /// <returns></returns>
    public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> primary, Dictionary<TKey, TValue> backup)
    {
      // Values already in primary win, and backup only fills the keys primary lacks. primary is
      // changed in place and returned, and a null argument makes the other dictionary the result
      // as is.
      if (primary == null) return backup;
      if (backup == null) return primary;

      foreach(var kv in backup)
      {
        if(!primary.ContainsKey(kv.Key))
          primary[kv.Key] = kv.Value;
      }
      return primary;
    }//Dictionary Merge
  }//DictionaryExtentions
}
