/*
 * Holds a list of colors with a parallel list of display names, plus a title and two display
 * flags. AddColor appends to both lists together, so index i in one always matches index i in the
 * other.
 */
using System.Collections.Generic;
using System.Windows.Forms;


using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Xml.Serialization;
using C1.Win.C1Input;

namespace PRIRONOR.Charting
{
    public class ColorPickCollection
    {
        public List<MTColor> DisplayColors = new List<MTColor>();
        public List<string> DisplayColorNames = new List<string>();
        public string Title { get; set; }
        public bool ShowTitle { get; set; }
        public bool ShowColorNames { get; set; }

        // Constructor
        public ColorPickCollection()
        {
        }

        public void AddColor(MTColor newColor, string newColorName)
        {
            DisplayColors.Add(newColor);
            DisplayColorNames.Add(newColorName);
        }
    }
}
