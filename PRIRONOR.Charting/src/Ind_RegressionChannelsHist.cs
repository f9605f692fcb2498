/*
 * Reuses the inherited channel calculation as is and adds only two static properties, both marked
 * new: a file header of its own and a HistOnly flag. Nothing is overridden, and the constructor
 * only calls the base one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// The regression channels of Ind_RegressionChannels on historical (daily and longer) charts.
    /// </summary>
    [Serializable]
    public class Ind_RegressionChannelsHist : Ind_RegressionChannels
    {
        public Ind_RegressionChannelsHist()
            : base()
        {
        }

        /// <summary>
        /// Builds a new header on each read, so a caller that edits the result does not change
        /// later reads. The three value names are Middle, Upper and Lower.
        /// </summary>
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "RegChannelsHist";
                result.Name = "Regression Channels";
                result.ShortName = "RCs";
                result.CompiledType = typeof(Ind_RegressionChannelsHist);
                result.Version = new Version(1, 0, 0, 0);
                result.Description = "Regression Channels - splits the chart into consecutive periods, counting back from the last bar, and shows a regression channel line for each period with the channel on it based on standard deviation.";
                result.ValueNames = new List<string>(new string[] { "Middle", "Upper", "Lower" });
                return result;
            }
        }

        /// <summary>
        /// Hidden from property grids and from designer serialization, and it has no setter, so the
        /// HistOnly answer cannot be changed per instance.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new static IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.HistOnly;
            }
        }
    }
}
