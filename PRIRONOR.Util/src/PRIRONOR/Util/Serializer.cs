/*
 * XML serialization helpers built on XmlSerializer, with one serializer per Type kept in a shared
 * cache that SerializableDictionary also uses. Serialize turns an object into a string, and the
 * Deserialize overloads read from a string or a byte array. All of them trace errors and return
 * null or default instead of throwing, except the generic string overload when rethrow is true.
 * CryptoObj is a static slot that can be set once, and LoadDefaults copies DefaultValueAttribute
 * values onto an object's properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using PRIRONOR.Threaded;

namespace PRIRONOR.Util
{
	[ClassInterface(ClassInterfaceType.None)]
	public class Serializer
	{
		private static ICrypto _cryptoObj;
		public static ICrypto CryptoObj
		{
			get
			{
				return _cryptoObj;
			}
			// Only the first non-null assignment is kept; once set, later assignments are ignored.
			set
			{
				if (_cryptoObj == null)
					_cryptoObj = value;
			}
		}
		/// <summary>
		/// The framework does not cache serializers made by XmlSerializer.FromTypes, so this cache
		/// keeps one per Type instead of building a new one on every call.
		/// </summary>
		private static TDictionary<Type, XmlSerializer> serializers = new TDictionary<Type, XmlSerializer>();

		/// <summary>
		/// Output has no XML declaration and uses tab indentation when Indent is true. Without
		/// IncludeNamespaces, the empty prefix mapping suppresses the default xsi and xsd
		/// attributes. A null SaveObject throws inside the try, so the method returns null.
		/// </summary>
		public static string Serialize(object SaveObject, bool Indent = false, bool IncludeNamespaces = false)
		{
			string Out = null;
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					XmlSerializer ser = GetXmlSerializerFor(SaveObject.GetType());
					XmlWriter xw = XmlWriter.Create(ms, new XmlWriterSettings() { Indent = Indent, IndentChars = "\t", OmitXmlDeclaration = true, NewLineOnAttributes = false });
					if(IncludeNamespaces)
						ser.Serialize(xw, SaveObject);
					else
					{
						XmlSerializerNamespaces nss = new XmlSerializerNamespaces();
						nss.Add("", "");
						ser.Serialize(xw, SaveObject, nss);
					}
					// Rewinds the memory stream so the serialized text can be read back from the
					// start.
					ms.Position = 0;
					StreamReader s = new StreamReader(ms);
					Out = s.ReadToEnd();
				}
			}
			catch (System.NullReferenceException ex1)
			{
				Trace.WriteLine($"Serializer.Serialize ERROR:\n{ex1}\r\n{MiscUtil.StackTrace}", "~ERR~");
			}
			catch (Exception ex2)
			{
				Trace.WriteLine($"Serializer.Serialize ERROR:\n{ex2}\r\n{MiscUtil.StackTrace}", "~ERR~");
			}
			return Out;
		}
		public static XmlSerializer GetXmlSerializerFor(Type T)
		{
			XmlSerializer ser = serializers.GetValueAddIfNotExist(T, () => XmlSerializer.FromTypes(new Type[] { T })[0]);
			return ser;
		}

		/// <summary>
		/// A null or whitespace-only string returns default(T) without logging anything. When
		/// rethrow is true, a failure is logged first and then propagates to the caller.
		/// </summary>
		public static T Deserialize<T>(string sourceXML, bool rethrow = false)
		{
			T t = default(T);
			try
			{
				if (!String.IsNullOrWhiteSpace(sourceXML))
				{
					XmlSerializer ser = GetXmlSerializerFor(typeof(T));
					using (TextReader reader = new StringReader(sourceXML))
					{
						t = (T)ser.Deserialize(reader);
					}
				}
			}
			catch (Exception ex)
			{
				Type USED_TYPE = typeof(T);
				string TYPE_NAME = USED_TYPE == null ? "UNKNOWN" : USED_TYPE.FullName;
				Trace.WriteLine($"Serializer.DeserializeFromStr<{TYPE_NAME}> ERROR:\r\n{ex}\r\n{MiscUtil.StackTrace}", "~ERR~");
				if (rethrow)
					throw ex;
			}
			return t;
		}
		/// <summary>
		/// There is no whitespace check here; a null string fails inside the try, and the method
		/// returns null.
		/// </summary>
		public static object Deserialize(Type T, string sourceXML)
		{
			object obj = null;
			try
			{
				XmlSerializer ser = GetXmlSerializerFor(T);
				using (TextReader reader = new StringReader(sourceXML))
					obj = ser.Deserialize(reader);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"Serializer.DeserializeFromStr<T> ERROR:\n{ex}", "~ERR~");
			}
			return obj;
		}
		/// <summary>
		/// Reads straight from the bytes, so XmlSerializer takes the encoding from the document
		/// itself.
		/// </summary>
		public static T Deserialize<T>(byte [] sourceXML)
		{
			T t = default(T);
			try
			{
				XmlSerializer ser = GetXmlSerializerFor(typeof(T));
				using (MemoryStream s = new MemoryStream(sourceXML))
					t = (T) ser.Deserialize(s);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"Serializer.DeserializeFromStr<T> ERROR:\n{ex}", "~ERR~");
			}
			return t;
		}

		/// <summary>
		/// This method loads the Default Settings for a PropertyGrid as configured in 
		/// Properties using the DefaultValue Attribute. THis code is pretty simple and 
		/// doesn't deal with object properties
		/// </summary>
		/// <param name="obj">Object to check attributes for and update with defaults</param>
		public static void LoadDefaults(object obj)
		{
			// Every public property carrying a DefaultValueAttribute is assigned that value. Any
			// failure, such as a read-only property or a mismatched value type, is swallowed and
			// the next attribute is tried.
			foreach (PropertyInfo prop in obj.GetType().GetProperties())
			{
				// *** Check for DefaultValue Attribute
				foreach (Attribute attr in prop.GetCustomAttributes(true))
				{
					if (attr is DefaultValueAttribute)
					{
						DefaultValueAttribute attrDef = (DefaultValueAttribute)attr;

						// *** Handle Basic types - expand to other types as needed
						try
						{
							if (prop.PropertyType.IsArray)
							{
								// *** Set array values - assuming the attribute created them as params
								prop.SetValue(obj, null, (object[])(attrDef.Value));
							}
							else
							{
								prop.SetValue(obj, attrDef.Value, null);
							}
						}
						catch (Exception) { }
					}
				}
			}
		}
	}
}
