using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>A window that keeps ChartSubRec records of the streamer subscriptions it made.</summary>
    public interface ISubRecWin
    {
        long WinID { get; }
        string SafeText { get; }
    }

    /// <summary>
    /// One symbol a chart window subscribed to: the streamer that serves it and, when the streamer was
    /// taken from an open portfolio window, that portfolio's symbol and priority.
    /// </summary>
    public class ChartSubRec
    {
        public MTSymbol Symbol;
        public string StreamerID;
        public ISubRecWin Win;
        /// <summary>The portfolio whose streamer was used, or null.</summary>
        public string PortID;
        public int PortSubPriority;

        /// <summary>
        /// A portfolio window's claim when several serve the same symbol: one with active quotes comes
        /// before one without.
        /// </summary>
        public static int GetPortSubPriority(IQuoteWindow win)
        {
            if (win == null)
                return 0;
            return win.QuotesActive ? 1 : 0;
        }
    }
}
