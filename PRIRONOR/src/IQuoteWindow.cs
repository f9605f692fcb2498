using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// A window that streams quotes for its rows (portfolio, option chain): the app searches the
    /// open ones for a window already streaming a symbol and borrows its source.
    /// </summary>
    public interface IQuoteWindow
    {
        string StreamerID { get; }
        Streamer.Streamer CurrentStreamer { get; }
        bool QuotesActive { get; }
        bool IsLoaded { get; }
        bool HasSymbol(string searchSymbol);
        event FormClosedEventHandler FormClosed;
    }
}
