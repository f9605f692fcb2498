/*
 * Holds the settings a depth chart window saves: its streamer, whether quotes run, orientation,
 * which values it shows, tracing, mid price, width and font change. Each DefaultValue matches its
 * field's initializer.
 */
using PRIRONOR.Config;
using PRIRONOR.Streamer;
using System;
using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>
    /// Saved settings of a depth chart window.
    /// </summary>
    [Serializable]
    public class MTLayoutCustDepth : MTLayoutBase
    {
        public string StreamerID;

        [DefaultValue(true)]
        public bool QuotesActive = true;

        [DefaultValue(DepthChartOrientationType.Standard)]
        public DepthChartOrientationType Orientation = DepthChartOrientationType.Standard;

        [DefaultValue(DepthChartShowFlags.ShowPrice | DepthChartShowFlags.ShowPriceDelta | DepthChartShowFlags.ShowTotSize | DepthChartShowFlags.ShowTotValue)]
        public DepthChartShowFlags ShowFlags = DepthChartShowFlags.ShowPrice | DepthChartShowFlags.ShowPriceDelta | DepthChartShowFlags.ShowTotSize | DepthChartShowFlags.ShowTotValue;

        [DefaultValue(true)]
        public bool ShowTracing = true;

        [DefaultValue(true)]
        public bool ShowMidPrice = true;

        /// <summary>
        /// The attribute uses 10d so its stored object is a double; an int 10 would not equal the
        /// field's boxed double, and a serializer honouring DefaultValue would then never see the
        /// field as being at its default.
        /// </summary>
        [DefaultValue(10d)]
        public double PercentWide = 10;

        [DefaultValue(0f)]
        public float FontSizeIncrease = 0f;

        public MTLayoutCustDepth()
        {
        }

        public MTLayoutCustDepth(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        public override void VersionUpdateLayout()
        {
            StreamerID = StreamerSystem.ValidateStreamerID(StreamerID, false);
        }
    }
}
