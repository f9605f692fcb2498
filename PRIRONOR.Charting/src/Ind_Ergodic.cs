/*
 * Reuses the calculation and parameters of Ind_TSI unchanged and presents them under the Ergodic
 * identity, with its own header and with short and long names built from it.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_Ergodic : Ind_TSI
    {

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader headerToUse = new IndFileHeader();
                headerToUse.ID = "Erg";
                headerToUse.Name = "Ergodic";
                headerToUse.ShortName = "Erg";
                headerToUse.CompiledType = typeof(Ind_Ergodic);
                headerToUse.Version = new Version(1, 0, 0, 0);
                headerToUse.Description = "Ergodic, or True Strength Index - it is a momentum indicator developed by William Blau. It is a cross between a relative strength indicator and a MACD indicator.";
                headerToUse.MoreInfoURL = @"http://shop.store.yahoo.com/traderscom/-v10-c05-trading-pdf.html";
                headerToUse.ValueNames = new List<string> { "Line", "Signal" };
                return headerToUse;
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                // The short name wraps the inherited ColorParamsString in the Erg prefix.
                return string.Format("Erg({0})", ColorParamsString());
            }
        }

        public override string LongNameWithParams
        {
            get
            {
                // CurrentIndFileHeaderREF is static and hidden with new, so a long name built in
                // the base class would still resolve to the base header. Overriding it here makes
                // the Ergodic name appear.
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

    }

}
