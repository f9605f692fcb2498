using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// One named chart colour set (ChartColorSets holds them, by NodeID): the chart colours of
    /// ChartColorsBase, with the ID and name it is chosen by. Charts listen to PropertyChanged and repaint
    /// when an editor changes a colour.
    /// </summary>
    [Serializable]
    public class ChartColorSet : ChartColorsBase, INotifyPropertyChanged
    {
        /// <summary>The property name raised (OnPropertyChanged) when the set is deleted.</summary>
        public const string DELETED = "DELETED";

        public string NodeID { get; set; }
        public string Name { get; set; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ChartColorSet()
        {
        }

        /// <summary>The colours as the indicators take them.</summary>
        [XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public ChartColorsBase Core
        {
            get { return this; }
        }

        /// <summary>The colour of error text on the chart.</summary>
        [XmlIgnore]
        public Color ErrorColor
        {
            get { return Negative; }
        }

        /// <summary>The watermark colour when none is set: the text colour faded far into the background.</summary>
        public Color CalcWatermarkColor()
        {
            return Text.Fade(Back, 0.8);
        }

        /// <summary>Tells the charts using this set that a colour changed.</summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>A copy of the set's ID, name and colours, with no charts listening to it.</summary>
        public new ChartColorSet Copy()
        {
            var c = (ChartColorSet)base.Copy();
            c.PropertyChanged = null;
            return c;
        }

        public override string ToString()
        {
            return Name ?? NodeID ?? base.ToString();
        }
    }
}
