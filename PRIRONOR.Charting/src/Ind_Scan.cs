/*
 * Ind_Scan is a serializable paintbar-based indicator that holds an IScanOne. Its static header
 * property builds a new IndFileHeader on each read, naming it "Scan" with a single "-" value name
 * and marking it as not usable inside a paintbar.
 */
using System;
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_Scan : Ind_Paintbar
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                var header = new IndFileHeader();
                header.ID = "Scan";
                header.Name = "Scan";
                header.ShortName = "Scan";
                header.CompiledType = typeof(Ind_Scan);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Scan - a calculation based on other indicators";
                header.ValueNames = new List<string>(new string[] { "-" });
                header.CanBeUsedInPaintbar = false;
                return header;
            }
        }

        public IScanOne Scan { get; set; }
    }
}
