using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// A serializable dictionary of the settings files whose read-or-add and add-or-update steps
	/// run under the dictionary's own lock, so threads that share a setting do not race.
	/// </summary>
	[Serializable]
	[XmlRoot("dictionary")]
	public class SafeSerializableDictionary<TKey, TValue> : SerializableDictionary<TKey, TValue>
	{
		public SafeSerializableDictionary() { }

		public TValue GetValueAddIfNotExist(TKey key, Func<TValue> func)
		{
			lock (this)
			{
				TValue value;
				if (!TryGetValue(key, out value))
				{
					value = func();
					Add(key, value);
				}
				return value;
			}
		}

		/// <summary>
		/// True when the key was added, false when an existing value was replaced.
		/// </summary>
		public bool AddIfNotExistsElseUpdate(TKey key, TValue value)
		{
			lock (this)
			{
				bool added = !ContainsKey(key);
				this[key] = value;
				return added;
			}
		}
	}
}
