using System;

namespace System.Collections.Specialized
{
	public static class NameValueCollectionExtensions
	{
    /// <summary>
    /// Returns the value corresponding to the key in the collection, 
    /// return defaultValue if the key is not found.
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static string GetValue(this NameValueCollection collection, string key, string defaultValue = null)
    {
      // An empty key is rejected with ArgumentNullException as well as a null one.
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentNullException("key");
      }

      if (collection == null)
      {
        return defaultValue;
      }
      else
      {
        string value = collection[key];
        // A missing key and a key whose stored value is null both yield defaultValue.
        if (value == null)
        {
          return defaultValue;
        }
        else
          return value;
      }
    }//string
  }//NameValueCollectionExtensions
}//NameSpace
