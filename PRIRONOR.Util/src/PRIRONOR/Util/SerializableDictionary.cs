/*
 * Dictionary subclass that round-trips through both runtime serialization and XmlSerializer. The
 * ISerializable path stores a count plus entries named Item0, Item1, and so on, and the
 * deserialization constructor rebuilds them in the same order. WriteXml emits an item element
 * holding a key and a value for each entry, serializing each value with a serializer for its
 * runtime type. ReadXml resolves the element name under each value back to a Type through
 * ObjectUtil.TryFindType, so derived value types can survive the trip. Both directions get their
 * serializers from Serializer.GetXmlSerializerFor, and reading logs and skips bad entries up to a
 * cap on consecutive failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Represents a serializable generic dictionary
	/// </summary>
	/// <remarks>
	/// The target type must provide an XmlSerializer.
	/// Also, if the target type is large, then it probably should serialize only a reference. 
	/// For example, use a string.
	/// </remarks>
	/// <typeparam name="TKey">Outer KEY type for the outer dictionary</typeparam>
	/// <typeparam name="TValue">Outer VALUE type for the outer dictionary</typeparam>
	[Serializable]
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
		: Dictionary<TKey, TValue>, IXmlSerializable
	{
		/// <summary>
		/// Set in ReadXml to the assembly of TValue and passed to TryFindType so it is searched
		/// first when value element names are resolved.
		/// </summary>
		private Assembly DefaultAssembly = null;

		#region ISerializable implementation 
		// A constructor is needed for deserialization when a class implements ISerializable 
		public SerializableDictionary(SerializationInfo info, StreamingContext context)
		{
			// Entries are read in the index order that GetObjectData wrote them; a duplicate key
			// would make Add throw.
			int itemsCount = info.GetInt32("itemsCount");
			for (int i = 0; i < itemsCount; i++)
			{
				// Get key/value.
				KeyValuePair<TKey, TValue> pair = (KeyValuePair<TKey, TValue>)info.GetValue(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Item{0}", i), typeof(KeyValuePair<TKey, TValue>));
				// Add to self.
				this.Add(pair.Key, pair.Value);
			}
		}
		public SerializableDictionary() { }
		public SerializableDictionary(IDictionary<TKey, TValue> source)
			: base(source)
		{
		}

		/// <summary>
		/// The count goes in first so the constructor knows how many ItemN entries to read; names
		/// are formatted with the invariant culture so both sides build identical keys.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Get key/value data.
			info.AddValue("itemsCount", this.Count);
			int cnt = 0;
			foreach (KeyValuePair<TKey, TValue> entry in this)
			{
				info.AddValue(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Item{0}", cnt), entry, typeof(KeyValuePair<TKey, TValue>));
				cnt++;
			}
		}
		#endregion



		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Get relevant serialzers
			//
			XmlSerializer keySerializer = Serializer.GetXmlSerializerFor(typeof(TKey));
			XmlSerializer valueSerializer = Serializer.GetXmlSerializerFor(typeof(TValue));

			// Get 1st element
			bool wasEmpty = reader.IsEmptyElement;
			// The subtree reader confines reading to this dictionary element, and ignoring
			// whitespace means Depth and ReadStartElement meet only elements.
			XmlReader dictionaryStructure = XmlReader.Create(reader.ReadSubtree(), new XmlReaderSettings() { IgnoreWhitespace = true });
			dictionaryStructure.ReadStartElement();

			// Loop through Dictionary items read in "item"s; items/values...
			//
			if (wasEmpty)
			{
				// An empty dictionary element contains no items, so the outer reader is moved past
				// it and the dictionary is left unchanged.
				reader.Read();
				return;
			}

			Type VALUE_TYPE_NAME = null;
			TValue item_value = default(TValue);
			TKey item_key = default(TKey);
			int errorCount = 0;
			DefaultAssembly = typeof(TValue).Assembly;
			string DEFAULT_NAMESPACE = this.GetType().Namespace;
			// Runs while the subtree reader is still inside the root element; reaching the closing
			// root tag, or the end of the subtree, brings Depth to 0.
			while (dictionaryStructure.Depth > 0)
			{
				try
				{
					// Read <item> element
					dictionaryStructure.ReadStartElement("item");

					// Read <key> element
					dictionaryStructure.ReadStartElement("key");
					item_key = (TKey)keySerializer.Deserialize(dictionaryStructure);
					dictionaryStructure.ReadEndElement();

					// Read <value> element
					dictionaryStructure.ReadStartElement("value");

					// Turns the name of the element under value into a Type, e.g. an int value
					// serializes as an int element, which matches the "INT" cache entry. If no
					// type is found, the entry is logged and skipped.
					if (ObjectUtil.TryFindType(reader.Name, out VALUE_TYPE_NAME, DefaultAssembly))
					{
						item_value = (TValue)Serializer.GetXmlSerializerFor(VALUE_TYPE_NAME).Deserialize(dictionaryStructure);

						// Read </value> element
						dictionaryStructure.ReadEndElement();

						// Add to Dictionary...
						try
						{
							// A null or duplicate key makes Add throw; the entry is dropped with a
							// warning and reading continues.
							this.Add(item_key, item_value);
						}
						catch (ArgumentNullException ex)
						{
							Trace.WriteLine($"SerializableDictionary.ReadXml.Add ERROR: {ex}", "~WRN~");
						}
						catch (ArgumentException ex)
						{
							Trace.WriteLine($"SerializableDictionary.ReadXml.Add ERROR: {ex}", "~WRN~");
						}
					}
					else
					{
						Trace.WriteLine($"SerializableDictionary.ReadXml - TYPE Not Found: {reader.Name}", "~WRN~");
					}
					// Resetting after each entry that did not throw makes the cap count
					// consecutive failures: the counter climbs from 0 to 11, and the twelfth
					// failure in a row aborts the loop.
					errorCount = 0;
				}
				catch (InvalidOperationException ex)
				{
					Trace.WriteLine($"SerializableDictionary.ReadXml - ERROR InvalidOperationException errorCount={errorCount}:\r\n{ex}\r\n{MiscUtil.StackTrace}", "~ERR~");
					if (errorCount > 10)
					{
						Trace.WriteLine($"SerializableDictionary.ReadXml ABORTING - too many errors ({errorCount})", "~ERR~");
						break;
					}
					else
						errorCount++;
				}
				catch (XmlException ex)
				{
					Trace.WriteLine($"SerializableDictionary.ReadXml - ERROR XmlException errorCount={errorCount}:\r\n{ex}\r\n{MiscUtil.StackTrace}", "~ERR~");
					if (errorCount > 10)
					{
						Trace.WriteLine($"SerializableDictionary.ReadXml ABORTING - too many errors ({errorCount})", "~ERR~");
						break;
					}
					else
						errorCount++;
				}

				// Skips ahead to the next item element, which steps over the closing item tag
				// after a success and resynchronizes after a failure partway through an entry.
				dictionaryStructure.ReadToFollowing("item");
			}

			// Read </dictionary> element
			reader.ReadEndElement();
		}

		/// <summary>
		/// Keys are copied to a list before the loop. Values are written with an empty namespace
		/// mapping so no xmlns attributes appear, and a null value falls back to a serializer for
		/// TValue.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Get relevant serialzers
			//
			XmlSerializer keySerializer = Serializer.GetXmlSerializerFor(typeof(TKey));
			XmlSerializerNamespaces nss = new XmlSerializerNamespaces();
			nss.Add("", "");

			TValue itemValue = default(TValue);
			List<TKey> keys = Keys.ToList<TKey>();
			foreach (var key in keys)
			{
				try
				{
					// Serialize KEY/VALUE pair
					itemValue = this[key];
					// With IgnoreEmptyValues on, entries equal to default(TValue) (null, 0, false)
					// are not written, so they are absent after a round trip.
					if (IgnoreEmptyValues && EqualityComparer<TValue>.Default.Equals(itemValue, default(TValue)))
					{
						continue;
					}

					writer.WriteStartElement("item");

					writer.WriteStartElement("key");
					keySerializer.Serialize(writer, key);
					writer.WriteEndElement();

					writer.WriteStartElement("value");
					// Using the runtime type makes the value's element name identify the derived
					// type, which ReadXml relies on to pick its deserializer.
					Serializer.GetXmlSerializerFor((itemValue?.GetType() ?? typeof(TValue)))
						.Serialize(writer, itemValue, nss);
					writer.WriteEndElement();

					// Write item end element.
					writer.WriteEndElement();
				}
				catch (Exception ex)
				{
					// The error is logged, then rethrown with its original stack trace, so writing
					// stops at the first entry that fails.
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, $"SerializableDictionary.WriteXml ERROR!!! key={key}, value={itemValue} TValue={typeof(TValue)}");
					MTError.AddError(err);
					ExceptionDispatchInfo.Capture(ex).Throw();
				}
			}
		}

		/// <summary>
		/// Read only by WriteXml; ReadXml ignores it.
		/// </summary>
		public bool IgnoreEmptyValues { get; set; } = false;

		#endregion
	}
}
