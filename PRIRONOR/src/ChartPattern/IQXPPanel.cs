/*
 * A panel with double buffering, which reduces flicker on redraw.
 */
using System.Windows.Forms;

namespace PRIRONOR.ChartPattern
{
  public class IQXPPanel : Panel
  {
    public IQXPPanel()
	  {
      this.DoubleBuffered = true;
	  }
  }
}
