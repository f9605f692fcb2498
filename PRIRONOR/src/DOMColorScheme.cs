using System.Drawing;
using C1.Win.C1FlexGrid;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The cell styles and colours a DOM ladder draws with, taken from the colour scheme the
    /// grid has loaded. A DOM scheme's stylesheet names its styles HasBid, HasAsk, EmptyBid,
    /// EmptyAsk, Volume, GenPrice, CurrentPrice and CurrentPosPrice; a style the sheet lacks is
    /// made from the grid's normal style, and the colours follow from the styles.
    /// </summary>
    public class DOMColorScheme
    {
        public string ID { get; private set; }
        public string Name { get; private set; }

        public CellStyle StyleGenPrice { get; private set; }
        public CellStyle StyleHasBid { get; private set; }
        public CellStyle StyleHasAsk { get; private set; }
        public CellStyle StyleHasBidBold { get; private set; }
        public CellStyle StyleHasAskBold { get; private set; }
        public CellStyle StyleEmptyBid { get; private set; }
        public CellStyle StyleEmptyAsk { get; private set; }
        public CellStyle StyleVolume { get; private set; }
        public CellStyle StyleCurrentPrice { get; private set; }
        public CellStyle StyleCurrentPosPrice { get; private set; }

        /// <summary>Backgrounds of a filled bid, ask and volume cell.</summary>
        public Color BackColorBid { get; private set; }
        public Color BackColorAsk { get; private set; }
        public Color BackColorVol { get; private set; }

        /// <summary>Size bars drawn inside the bid, ask and volume cells.</summary>
        public Color HistColorBid { get; private set; }
        public Color HistColorAsk { get; private set; }
        public Color HistColorVol { get; private set; }

        public Color ConditionalArrow { get; private set; }
        public Color ConditionalShadow { get; private set; }
        public Color DayHighColor { get; private set; }
        public Color DayLowColor { get; private set; }
        public Color LULDColor { get; private set; }
        public Color MoreArrow { get; private set; }

        public DOMColorScheme(ColorScheme colors, BaseGrid grid)
        {
            ID = colors?.ID ?? grid.ColorSchemeID;
            Name = colors?.Name ?? ID;

            CellStyle normal = grid.Styles.Normal;
            StyleGenPrice = GetStyle(grid, "GenPrice", normal);
            StyleHasBid = GetStyle(grid, "HasBid", normal);
            StyleHasAsk = GetStyle(grid, "HasAsk", normal);
            StyleEmptyBid = GetStyle(grid, "EmptyBid", normal);
            StyleEmptyAsk = GetStyle(grid, "EmptyAsk", normal);
            StyleVolume = GetStyle(grid, "Volume", normal);
            StyleCurrentPrice = GetStyle(grid, "CurrentPrice", grid.Styles.Highlight);
            StyleCurrentPosPrice = GetStyle(grid, "CurrentPosPrice", StyleCurrentPrice);

            // The best bid and ask are the bold forms of the filled styles.
            StyleHasBidBold = GetBold(grid, "HasBidBold", StyleHasBid);
            StyleHasAskBold = GetBold(grid, "HasAskBold", StyleHasAsk);

            BackColorBid = StyleHasBid.BackColor;
            BackColorAsk = StyleHasAsk.BackColor;
            BackColorVol = StyleVolume.BackColor;

            // A bar is the text colour faded halfway into the cell's background.
            HistColorBid = StyleHasBid.ForeColor.Fade(BackColorBid, 0.5);
            HistColorAsk = StyleHasAsk.ForeColor.Fade(BackColorAsk, 0.5);
            HistColorVol = StyleVolume.ForeColor.Fade(BackColorVol, 0.5);

            ConditionalArrow = StyleGenPrice.ForeColor;
            ConditionalShadow = StyleGenPrice.BackColor;
            MoreArrow = StyleGenPrice.ForeColor;
            DayHighColor = Color.LimeGreen;
            DayLowColor = Color.Red;
            LULDColor = Color.Orange;
            if (colors != null)
            {
                if (!colors.LULDHighBack.IsEmpty) LULDColor = colors.LULDHighBack;
                if (!colors.UpTickFill.IsEmpty) DayHighColor = colors.UpTickFill;
                if (!colors.DownTickFill.IsEmpty) DayLowColor = colors.DownTickFill;
            }
        }

        private static CellStyle GetStyle(BaseGrid grid, string name, CellStyle baseStyle)
        {
            CellStyle style = grid.Styles[name];
            if (style != null) return style;
            style = grid.Styles.Add(name);
            style.MergeWith(baseStyle);
            return style;
        }

        private static CellStyle GetBold(BaseGrid grid, string name, CellStyle baseStyle)
        {
            CellStyle style = grid.Styles[name];
            if (style != null) return style;
            style = grid.Styles.Add(name);
            style.MergeWith(baseStyle);
            Font f = baseStyle.Font ?? grid.Font;
            style.Font = new Font(f, f.Style | FontStyle.Bold);
            return style;
        }
    }
}
