/*
 * Relative Volume indicator that takes its parameters, calculation and drawing from Ind_Pace and
 * supplies only its own header and display names.
 */
using System;
using System.Collections.Generic;


namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_RelativeVolume : Ind_Pace
    {
        /// <summary>
        /// The header lists a single value, "Line"; unlike the other indicators it sets no
        /// ValueSeries or MoreInfoURL.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader IFH = new IndFileHeader();

                IFH.ID = "RVOL";
                IFH.Name = "Relative Volume";
                IFH.ShortName = "RVol";
                IFH.CompiledType = typeof(Ind_RelativeVolume);
                IFH.Version = new System.Version(1, 0, 0, 0);

                IFH.ValueNames = new List<string>() { "Line" };
                IFH.Description = "It shows(in %) the amount of volume in the last X time period compared to the average of the same time period in the last averaging period. " +
                                  "So if period is 5 min and averaging period is 1 day, it compares the volume in the last 5 minutes to an average of all 5 minute volume periods’ volumes during the last day.";

                return IFH;
            }
        }

        public override string LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get
            {
                // The short name wraps the parameters string that Ind_Pace produces.
                return String.Format("^1RVol({0})", ParamsString());
            }
        }

        public Ind_RelativeVolume()
        {
        }
    }
}
