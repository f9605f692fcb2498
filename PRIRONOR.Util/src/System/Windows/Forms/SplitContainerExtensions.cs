/*
 * Sets a SplitContainer's splitter distance from a double, clamped so both panels keep their
 * minimum sizes, and logs the failure instead of throwing when the assignment fails.
 */
using PRIRONOR.Util;

namespace System.Windows.Forms
{
	public static class SplitContainerExtensions
	{
    public static void SetSplitterDistance(this SplitContainer split, double value)
    {
      var newValue = 0;
      try
      {
        if (split != null && value > 0)
        {
          // Truncated, raised to Panel1MinSize and capped at Width - Panel2MinSize: with Width
          // 500, both minimums at 25 and value 600.7, the result is 475. A null split, a
          // non-positive value or a non-positive clamped result leaves the splitter unchanged.
          newValue = (int)value;
          newValue = Math.Max(newValue, split.Panel1MinSize);
          newValue = Math.Min(newValue, split.Width - split.Panel2MinSize);
          if (newValue > 0)
          {
            split.SplitterDistance = newValue;
          }
        }
      }
      catch (System.Exception ex)
      {
        // The message records the inputs and the clamped value, so a rejected assignment can be
        // reproduced.
        string s = string.Format("SetSplitterDistance ERROR: split={0}, value={1}, newValue={2}, split.Panel1MinSize={3}, split.Width={4}, split.Panel2MinSize={5}"
          , split.Name, value, newValue, split.Panel1MinSize, split.Width, split.Panel2MinSize);

        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, s);

        System.Diagnostics.Trace.WriteLine("SetSplitterDistance ERROR STACK: \r\n" + MiscUtil.StackTrace);
      }
    }//SetSplitterDistance
  }//SplitContainerExtensions
}//ns
