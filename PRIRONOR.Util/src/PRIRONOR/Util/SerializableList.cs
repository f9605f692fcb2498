/*
 * Keeps a list of items that can be saved and restored both through binary ISerializable and
 * through XML. The binary form stores a count under "itemsCount" and each item under "Item0",
 * "Item1" and so on, which the serialization constructor reads back in the same order. The XML
 * form writes each item with a serializer for its runtime type. On reading, it works out each
 * element's type from the element name, so subclasses of TValue can be stored side by side.
 */
using PRIRONOR.Threaded;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Diagnostics;

using static System.Math;

namespace PRIRONOR.Util
{
    [Serializable]
    public class SerializableList<TValue> : TList<TValue>, ISerializable, IXmlSerializable where TValue : new()
    {

        /// <summary>
        /// Returns null for a null source instead of an empty list.
        /// </summary>
        public static SerializableList<TSource> ToSerializableList<TSource>(IEnumerable<TSource> source) where TSource : new()
        {
            if (source == null) { return null; }
            return new SerializableList<TSource>(source);
        }

        private Type _defaultValueType = typeof(TValue);

        public SerializableList() : base()
        {
        }

        /// <summary>
        /// The cast picks the base constructor that takes a sequence.
        /// </summary>
        public SerializableList(List<TValue> source) : base((IEnumerable<TValue>)source)
        {
        }

        public SerializableList(IEnumerable<TValue> source) : base(source)
        {
        }

        public SerializableList(SerializationInfo info, StreamingContext context)
        {
            // Reset the property value using the GetValue method.
            int itemsCount = info.GetInt32("itemsCount");

            for (int i = 0; i < itemsCount; i++)
            {
                // Keys use the invariant culture so the numbering written by GetObjectData matches
                // when read under another locale.
                TValue item = (TValue)info.GetValue(String.Format(CultureInfo.InvariantCulture,
                                                                  "Item{0}", i), typeof(TValue));
                Add(item);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("itemsCount", Count);
            int index = 0;
            foreach (var item in this)
            {
                info.AddValue(String.Format(CultureInfo.InvariantCulture, "Item{0}", index),
                                            item, typeof(TValue));
                index++;
            }
        }


        public Type DefaultValueType
        {
            get { return _defaultValueType; }
            // Null, or a type not assignable to TValue, is ignored and the previous value is kept.
            set { if (value != null && typeof(TValue).IsAssignableFrom(value)) { _defaultValueType = value; } }
        }

        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {

            // Read data stream
            bool wasEmpty = reader.IsEmptyElement;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            // Ignoring whitespace keeps formatting text between elements from being taken as
            // items; the subtree reader stays within this list's element.
            XmlReader subreader = XmlReader.Create(reader.ReadSubtree(), settings);
            subreader.ReadStartElement();
            // An empty element has no children and no separate end tag, so the reader is moved
            // past it instead of calling ReadEndElement.
            if (wasEmpty)
            {
                reader.Read();
                return;
            }

            bool badData = false;
            int skipCount = 0;
            // A depth above 0 means the reader is still inside the list element; the loop also
            // ends after the first read error.
            while (subreader.Depth > 0 && !badData)
            {
                try
                {
                    // The element's type is looked up first as a class of that name in this
                    // class's namespace, then through ObjectUtil.TryFindType; elements whose type
                    // is not found are skipped rather than failing the whole list.
                    Type elType = System.Type.GetType(GetType().Namespace + "." + reader.Name);
                    if (elType == null)
                    {
                        ObjectUtil.TryFindType(reader.Name, out elType);
                    }
                    if (elType != null)
                    {
                        XmlSerializer s = Serializer.GetXmlSerializerFor(elType);
                        // Deserialize consumes the whole element, leaving the reader at the next
                        // item.
                        this.Add((TValue)s.Deserialize(subreader));
                    }
                    else
                    {
                        subreader.Skip();
                        if (badData)
                        {
                            skipCount++;
                            if (skipCount > 100)
                            {
                                Trace.WriteLine("MTConfigList.ReadXml - PROBLEM - too many skips after error. ABORTING", MTErrorObj.ErrorTypes.Warning.GetEnumStringBase());
                                return;
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // Bad content stops further reading; items already added stay in the list.
                    badData = true;
                    Trace.WriteLine($"MTConfigList.ReadXml - ERROR InvalidOperationException:\n{ex}", MTErrorObj.ErrorTypes.Warning.GetEnumStringBase());
                    subreader.Skip();
                }
                catch (System.Xml.XmlException ex)
                {
                    badData = true;
                    Trace.WriteLine($"MTConfigList.ReadXml - ERROR XmlException:\n{ex}", MTErrorObj.ErrorTypes.Warning.GetEnumStringBase());
                    subreader.Skip();
                }
            }
            // Consumes the list's closing tag so the caller's reader continues after it.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace keeps the serializer from adding its
            // default namespace declarations to each item.
            ns.Add("", "");
            foreach (TValue Value in this)
            {
                try
                {
                    XmlSerializer s = Serializer.GetXmlSerializerFor(Value.GetType());
                    s.Serialize(writer, Value, ns);
                }
                catch (InvalidOperationException ex)
                {
                    // An item that cannot be serialized is logged, and the remaining items are
                    // still written.
                    Trace.WriteLine($"MTConfigList.WriteXml - ERROR:\n{ex}", MTErrorObj.ErrorTypes.Warning.GetEnumStringBase());
                }
            }
        }
    }
}
