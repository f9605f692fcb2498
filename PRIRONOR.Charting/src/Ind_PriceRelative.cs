/*
 * Reuses the symbol-comparison indicator from its base class and changes only how it is presented:
 * its own header, an empty SeriesAxes list, a hidden Scaling parameter, and names built from the
 * compared symbol.
 */
using System;
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_PriceRelative : Ind_CompareSymbol
    {
        #region ALWAYS USED CODE

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
              IndFileHeader h =new IndFileHeader();
              h.ID="PriceRelative";
              h.Name="Price Relative";
              h.ShortName="PrRel";
              h.CompiledType=typeof(Ind_PriceRelative);
              h.Version=new Version(1,0,0,0);
              h.Description="Price Relative - plots symbol's price divided by another symbol's price.";
              h.ValueNames = new List<string>
              {"Line"};
              h.CanBeUsedInPaintbar = false;
              return h;
            }
        }
       
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

         #region CONSTRUCTOR
        public Ind_PriceRelative() : base()
        {
       
            SeriesAxes = new List<int>();

            // The constructor relies on the base constructor having already filled
            // ParamDefinitions with the Scaling entry.
            ParamDefinitions[ID_Scaling].HideParam = true;

        }
        #endregion

        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        {
            // PassedSym is cast to MTSymbol, so building the short name needs a compared symbol to
            // be set; the name reads as that symbol over the parameter string.
            get { return String.Format("^1({0}/{1})", ((MTSymbol)PassedSym).Symbol, ParamsString()); }
        }

        public FIFOQueue SMAQ = null;

    }// end of  Class

}//end of Namespace
