/*
 * Marks a window class as a content window that MTLayoutBase will accept, exposing its symbol and
 * instance number.
 */
namespace PRIRONOR.Config
{
    public interface IContentWin
    {
        MTSymbol Symbol { get; set; }
        int InstanceID { get; set; }
    }
}
