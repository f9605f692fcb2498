using System.Drawing;

namespace PRIRONOR.Shared
{
    /// <summary>The chart window an indicator is drawn in, as the indicators see it (001's ChartWindow implements it).</summary>
    public interface IChartWindow
    {
        /// <summary>The window itself.</summary>
        object TheWindow { get; }
        /// <summary>The chart colour set the window uses; colour parameters are resolved against it.</summary>
        string ColorSetID { get; set; }
        Color ChartBackgroundColor { get; }
        Color ChartTextColor { get; }
    }
}
