using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace PRIRONOR.Util
{
    /// <summary>
    ///     <para>
    /// XmlSerializer downcasts members to Object type before serializing, 
    /// therefore it serializes Type (derived class member) as Object (base class member) - 
    /// it generates empty tag even for the underlying derived type.
    /// It would work if the member was defined as a Type (derived class member), 
    /// , or if the underlying class had custom type converter defined - 
    /// see comment to XmlColor type.</para><para>The annotation provided by XmlTypeAttribute cannot cross the type boundary. 
    /// The object itself must have a metadata set - or metadata defining an injected annotation. </para>
    /// HOWTO: Serialize object as a string, using TypeConverter
    /// http://support.microsoft.com/default.aspx?scid=kb;en-us;828240
    /// (It also contains the information about ColorArray serialization)
    /// HOWTO: Use XMLSerializer to serialize and deserialize a specific graphic object such as a Color
    /// http://support.microsoft.com/default.aspx?kbid=313996
    /// Demonstrates the general concept of a property that cannot be serialized outright, 
    /// but for which we can provide surrogate property that can be serialized; 
    /// surrogate property is annotated with XmlXXX attributes, 
    /// just as the regular classes and their members.
    /// </summary>
    public class XmlColor
    {
        /// <summary>
        /// Serializable wrapper: the XmlText property stores the color as a name or as 0xAARRGGBB
        /// hex.
        /// </summary>
        private Color m_value = new Color();

        public XmlColor() { }
        public XmlColor(Color source)
        {
            this.m_value = source;
        }
        public static implicit operator Color?(XmlColor o)
        {
            return o != null ? o.m_value : (Color?)null;
        }

        public static implicit operator XmlColor(Color? o)
        {
            return o.HasValue ? new XmlColor(o.Value) : null;
        }

        public static implicit operator Color(XmlColor o)
        {
            return o != null ? o.m_value : new Color();
        }
        public static implicit operator XmlColor(Color o)
        {
            // The default Color maps to null, so an unset color is left out of the XML entirely.
            return o == new Color() ? null : new XmlColor(o);
        }
        public static string ConvertToString(Color color)
        {
            if (color.IsNamedColor)
            {
                return color.Name;
            }
            else
            {
                // Unnamed colors become 10 characters, e.g. opaque red ARGB -65536 gives
                // "0xFFFF0000".
                return String.Format("0x{0,8:X08}", color.ToArgb());
            }
        }

        public static Color ConvertFromString(string color)
        {
            if (color.StartsWith("0x"))
            {
                // Parsed as unsigned then reinterpreted, so "0xFFFF0000" becomes -65536 without
                // overflow; all-zero means Color.Empty.
                int argb = unchecked((int)Convert.ToUInt32(color, 16));
                return argb == 0 ? Color.Empty :  Color.FromArgb(argb);
            }
            else
            {
                // Unknown names give a color with that name but zero ARGB, not an exception.
                return Color.FromName(color);
            }
        }

        [XmlText]
        public String Default
        {
            get
            {
                return ConvertToString(m_value);
            }
            set
            {
                m_value = ConvertFromString(value);
            }
        }
    }

    public class XmlFont
    {
        /// <summary>
        /// Wrapper storing a font through the Font TypeConverter string; conversion errors are
        /// logged and give null.
        /// </summary>
        private Font m_value = null;

        public XmlFont() { }
        public XmlFont(Font source)
        {
            this.m_value = source;
        }
        public static implicit operator Font(XmlFont o)
        {
            return o != null ? o.m_value : null;
        }

        public static implicit operator XmlFont(Font o)
        {
            return o != null ? new XmlFont(o) : null;
        }
        public static string ConvertToString(Font font)
        {
            try
            {
                if (font != null)
                {
                    TypeConverter conv = TypeDescriptor.GetConverter(typeof(Font));
                    return conv.ConvertToString(font);
                }
                else
                    return null;
            }
            catch
            {
                MTLogging.DebugWriteLine("Unable to convert");
            }
            return null;
        }

        public static Font ConvertFromString(string fontString)
        {
            try
            {
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(Font));
                return (Font)conv.ConvertFromString(fontString);
            }
            catch
            {
                MTLogging.DebugWriteLine("Unable to convert");
            }
            return null;
        }


        [XmlText]
        public String Default
        {
            get
            {
                return ConvertToString(m_value);
            }
            set
            {
                m_value = ConvertFromString(value);
            }
        }
    }

    /// <summary>
    /// Wrapper storing a TimeSpan in its default "c" text form, e.g. "01:30:00".
    /// </summary>
    public class XmlTimeSpan
    {
        private TimeSpan m_value = TimeSpan.Zero;

        public XmlTimeSpan() { }
        public XmlTimeSpan(TimeSpan source)
        {
            this.m_value = source;
        }
        public static implicit operator TimeSpan?(XmlTimeSpan o)
        {
            return o != null ? o.m_value : (TimeSpan?)null;
        }

        public static implicit operator XmlTimeSpan(TimeSpan? o)
        {
            return o.HasValue ? new XmlTimeSpan(o.Value) : null;
        }

        public static implicit operator TimeSpan(XmlTimeSpan o)
        {
            return o != null ? o.m_value : new TimeSpan();
        }
        public static implicit operator XmlTimeSpan(TimeSpan o)
        {
            // A zero span maps to null, so it is omitted from the XML.
            return o == new TimeSpan() ? null : new XmlTimeSpan(o);
        }

        [XmlText]
        public String Default
        {
            get
            {
                return m_value.ToString();
            }
            set
            {
                // An unparsable string leaves the span at zero, since TryParse writes zero on
                // failure.
                m_value = new TimeSpan();
                TimeSpan.TryParse(value, out m_value);
            }
        }
    }

    public class XmlType
    {
        /// <summary>
        /// Stores a type by full name; reading resolves it through ObjectUtil.TryFindType and gives
        /// null when not found or blank.
        /// </summary>
        private Type m_value = null;

        public XmlType() { }
        public XmlType(Type source)
        {
            this.m_value = source;
        }
        public static implicit operator Type(XmlType o)
        {
            return o != null ? o.m_value : null;
        }

        public static implicit operator XmlType(Type o)
        {
            return o != null ? new XmlType(o) : null;
        }
        public static string ConvertToString(Type value)
        {
            if (value == null)
                return null;
            return value.FullName;
        }

        public static Type ConvertFromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            ObjectUtil.TryFindType(value, out Type t);
            return t;
        }


        [XmlText]
        public String Default
        {
            get
            {
                return ConvertToString(m_value);
            }
            set
            {
                m_value = ConvertFromString(value);
            }
        }
    }

    public class XmlVersion
    {
        /// <summary>
        /// Stores a Version as text; an unparsable value keeps the previous value.
        /// </summary>
        private Version m_value = null;

        public XmlVersion() { }
        public XmlVersion(Version source)
        {
            this.m_value = source;
        }
        public static implicit operator Version(XmlVersion o)
        {
            return o != null ? o.m_value : null;
        }

        public static implicit operator XmlVersion(Version o)
        {
            return o != null ? new XmlVersion(o) : null;
        }

        [XmlText]
        public String Default
        {
            get
            {
                // Throws if no version was ever set, because m_value starts null.
                return m_value.ToString();
            }
            set
            {
                Version val = new Version();
                if (Version.TryParse(value, out val))
                    m_value = val;
            }
        }
    }

}
