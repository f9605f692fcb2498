using PRIRONOR.Shared;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;


namespace PRIRONOR
{
    /// <summary>
    /// One chart line. It is either a date scenario or a volatility adder, chosen by IsDate, and
    /// only the matching one of Date or Volatility is meaningful.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("OptLineDefinition: Active={Active} IsDate={IsDate} Date={Date} Volatility={Volatility} Label={Label}")]
    public class OptLineDefinition
    {

        public bool Active = false;             // is the line on or not
        private bool _isDate = false;           // is this line for a date (or a volatility)
        private DateTime _date;                 // date that we are tracking
        private double _volatility;             // volatility of this line
        /// <summary>
        /// LineColor is not serialized directly; xmlLineColor carries it as a number.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public MTColor LineColor;
        public int LineThick;                   // thickness of line
        public DashStyle LineStyle;             // style of this line (default use standard line)
        public float[] LinePattern;             // custom line pattern

        // Default constructor
        public OptLineDefinition()
        {
            LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            LineThick = 1;
            LineStyle = DashStyle.Solid;
        }

        // Make a copy of this element
        public OptLineDefinition Copy()
        {
            // The copy shares the same LinePattern array rather than a duplicate. Order is not
            // copied and stays 0.
            var NewLine = new OptLineDefinition();

            NewLine.Active = Active;
            NewLine.IsDate = IsDate;
            NewLine.Date = Date;
            NewLine.Volatility = Volatility;
            NewLine.LineColor = LineColor;
            NewLine.LineThick = LineThick;
            NewLine.LineStyle = LineStyle;
            NewLine.LinePattern = LinePattern;

            return NewLine;
        }

        // Friendly accessors for both date lines and vol lines
        public bool IsDate
        {
            get { return _isDate; }
            set { _isDate = value; _label = null; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; _label = null; }
        }

        public double Volatility
        {
            get { return _volatility; }
            set { _volatility = value; _label = null; }
        }

        // Serialization is not great at encoding custom classes, but it is great at encoding the underlying data types.
        // These exist solely for serialization (XML and JSON won't serialize these custom classes).
        public long xmlLineColor
        {
            // A null LineColor saves as 0. Loading always builds a new MTColor from the stored
            // number.
            get { return LineColor?.GetLongValue() ?? 0; }
            set { LineColor = new MTColor(value); }
        }

        private string _label = null;
        [XmlIgnore]
        [JsonIgnore]
        public string Label
        {
            get
            {
                // A volatility of 0.05 gives "+5%" and -0.125 gives "-12.5%". In the date format,
                // '/' is the current culture's date separator.
                if (IsDate)
                    _label = _date.ToString("MM/dd/yy");
                else
                    _label = (_volatility * 100).ToString("+##0.##;-##0.###") + "%";
                return _label;
            }
        }

        // Convert the label for date into a T+
        [XmlIgnore]
        [JsonIgnore]
        public string Label2
        {
            get
            {
                if (IsDate)
                {
                    // A TPlus of -2 gives "T-2", 0 gives "T+0" and 3 gives "T+3".
                    if (TPlus < 0)
                        return "T" + TPlus.ToString();
                    else
                        return "T+" + TPlus.ToString();
                }
                else
                    return null;
            }
        }

        // TPlus can be 0 (today), positive (TPlus1, etc), or negative (T-1, etc)
        [XmlIgnore]
        [JsonIgnore]
        public int TPlus
        {
            get
            {
                if (IsDate)
                {
                    // Today is taken as UTC shifted back a fixed five hours. The result is whole
                    // days from that day's midnight to _date, so a date three days later gives 3.
                    var LoopDate = _date;
                    var CurrentET = DateTime.UtcNow;
                    CurrentET = CurrentET.AddHours(-5);
                    return (LoopDate - CurrentET.Date).Days;
                }
                else
                    return 0;
            }
            set
            {
                // Stores midnight of the day value days from the same shifted today, so reading
                // TPlus back on the same day returns value. It does not set IsDate.
                var CurrentET = DateTime.UtcNow;
                CurrentET = CurrentET.AddHours(-5);
                CurrentET = CurrentET.AddDays(value);
                _date = CurrentET.Date;
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public int Order = 0;                   // position in sorted list
    }
}
