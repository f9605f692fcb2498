/*
 * Declares attributes that mark properties or fields for display. MTPropertyAttribute carries a
 * label, a display type, a default value kept as text, a break setting and a tooltip.
 * MTDisplayMinMaxAttribute gives numeric bounds and a step, MTDisplayValuesAttribute lists allowed
 * strings, and MTNoAutoComplete is a marker with no data. MTPropHandler only returns properties
 * that carry MTPropertyAttribute, and when a stored value fails to parse it parses that
 * attribute's DefaultValue instead.
 */
using System;

namespace PRIRONOR.Shared
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MTPropertyAttribute : System.Attribute
    {
        /// <summary>
        /// Only the five-argument constructor sets breakType; every other constructor leaves Break
        /// at 1.
        /// </summary>
        private Int32 _break = 1;

        public MTPropertyAttribute(string displayText, PropDisplayType displayType, string defaultValue, int breakType, string tooltipText = null)
        {
            DisplayText = displayText;
            DefaultValue = defaultValue;
            DisplayType = displayType;
            Break = breakType;
            TooltipText = tooltipText;
        }

        /// <summary>
        /// DisplayType stays at the enum's zero value and DefaultValue stays null with this
        /// overload.
        /// </summary>
        public MTPropertyAttribute(string displayText, string tooltipText = null)
        {
            DisplayText = displayText;
            TooltipText = tooltipText;
        }


        public MTPropertyAttribute(string displayText, PropDisplayType displayType, string tooltipText = null)
        {
            DisplayText = displayText;
            DisplayType = displayType;
            TooltipText = tooltipText;
        }

        public MTPropertyAttribute(string displayText, PropDisplayType displayType, string defaultValue, string tooltipText = null)
        {
            DisplayText = displayText;
            DefaultValue = defaultValue;
            DisplayType = displayType;
            TooltipText = tooltipText;
        }

        /// <summary>
        /// The typed overloads below store the default as its ToString() text, so MTPropHandler can
        /// parse it back into the property's type. For example, true becomes "True", which
        /// bool.TryParse accepts.
        /// </summary>
        public MTPropertyAttribute(string displayText, PropDisplayType displayType, bool defaultValue, string tooltipText = null)
            : this(displayText, displayType, defaultValue.ToString(), tooltipText)
        {
        }
        public MTPropertyAttribute(string displayText, PropDisplayType displayType, int defaultValue, string tooltipText = null)
            : this(displayText, displayType, defaultValue.ToString(), tooltipText)
        {
        }
        public MTPropertyAttribute(string displayText, PropDisplayType displayType, long defaultValue, string tooltipText = null)
            : this(displayText, displayType, defaultValue.ToString(), tooltipText)
        {
        }

        public MTPropertyAttribute(string displayText, PropDisplayType displayType, double defaultValue, string tooltipText = null)
            : this(displayText, displayType, defaultValue.ToString(), tooltipText)
        {
        }
        /// <summary>
        /// ToString is called on defaultValue directly, so a null default throws
        /// NullReferenceException when reflection builds the attribute.
        /// </summary>
        public MTPropertyAttribute(string displayText, PropDisplayType displayType, object defaultValue, string tooltipText = null)
            : this(displayText, displayType, defaultValue.ToString(), tooltipText)
        {
        }

        public string DisplayText
        {
            get;
            private set;
        }
        public string TooltipText
        {
            get;
            private set;
        }

        public PropDisplayType DisplayType
        {
            get;
            private set;
        }

        public string DefaultValue
        {
            get;
            private set;
        }

        public Int32 Break
        {
            get { return _break; }
            private set { _break = value; }
        }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MTDisplayMinMaxAttribute : System.Attribute
    {
        /// <summary>
        /// The bounds arrive as double because decimal is not a valid attribute parameter type, and
        /// they are then cast to decimal. With this overload Increment stays 0.
        /// </summary>
        public MTDisplayMinMaxAttribute(double minValue, double maxValue)
        {
            MinValue = (decimal)minValue;
            MaxValue = (decimal)maxValue;
        }
        public MTDisplayMinMaxAttribute(double minValue, double maxValue, double increment)
        {
            MinValue = (decimal)minValue;
            MaxValue = (decimal)maxValue;
            Increment = (decimal)increment;
        }
        public Decimal MinValue
        {
            get;
            private set;
        }
        public Decimal MaxValue
        {
            get;
            private set;
        }
        public Decimal Increment
        {
            get;
            private set;
        }

    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MTDisplayValuesAttribute : System.Attribute
    {
        /// <summary>
        /// params lets the values be listed inline. With no values given, DisplayValues is an empty
        /// array rather than null.
        /// </summary>
        public MTDisplayValuesAttribute(params string[] values)
        {
            DisplayValues = values;
        }
        public string[] DisplayValues
        {
            get;
            private set;
        }
    }
    /// <summary>
    /// Unlike the other attributes this one targets All, so it can flag classes, methods and other
    /// members as well. It carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class MTNoAutoComplete : System.Attribute
    {
        public MTNoAutoComplete()
        {

        }
    }
}
