/*
 * Defines the price spread indicator as a variant of the compare-symbol indicator, changing only
 * its header, its display names and which inherited parameters are shown. The constructor runs
 * after the base constructor has built the parameter definitions. It then replaces the axis list
 * and hides the scaling parameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Price Spread
    /// </summary>
    [Serializable()]
    public class Ind_PriceSpread : Ind_CompareSymbol
    {
        /// <summary>
        /// Reports a single value named Line and marks the indicator as not usable in paint bars.
        /// </summary>
        new public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();

                h.ID = "PriceSpread";
                h.Name = "Price Spread";
                h.ShortName = "PrSpread";
                h.CompiledType = typeof(Ind_PriceSpread);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Price Spread - plots symbol's price minus another symbol's price.";

                h.ValueNames = new List<string>();
                h.ValueNames.Add("Line");
				h.CanBeUsedInPaintbar = false;

                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #region Constructor

        /// <summary>
        /// SeriesAxes becomes a new empty list, and hiding ID_Scaling relies on ParamDefinitions
        /// already holding that entry from the base constructor.
        /// </summary>
        public Ind_PriceSpread()
        {
            SeriesAxes = new List<int>();
            // set settings needed for price spread here.
            ParamDefinitions[Ind_CompareSymbol.ID_Scaling].HideParam = true;
        }
        #endregion

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(null), CurrentIndFileHeaderREF.Name); } }
        /// <summary>
        /// Short name joins the compared symbol, read by casting PassedSym to MTSymbol, with the
        /// parameter text, keeping the literal ^1 prefix.
        /// </summary>
        public override string ShortNameWithParams { get { return String.Format("^1({0}-{1})", ((MTSymbol)PassedSym).Symbol, ParamsString(null)); } }
    }
}
