namespace System.Windows.Forms
{
  public static class ToolTipExtensions
  {
    /// <summary>
    /// display a tooltip even if the current owner form doesnt have focus
    /// </summary>
    /// <param name="tooltip"></param>
    /// <param name="Win"></param>
    /// <param name="S"></param>
    /// <param name="P"></param>
    public static void ShowEvenIfInactiveAbsolute(this ToolTip tooltip, IWin32Window Win, string S, System.Drawing.Point P)
    {
      // This calls private ToolTip members by reflection, so a different framework build without
      // them causes a NullReferenceException here.
      var Method1Info = tooltip.GetType().GetMethod("SetTrackPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

      Method1Info.Invoke(tooltip, new object[] { P.X, P.Y });

      var Method2Info = tooltip.GetType()
          .GetMethod("SetTool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

      // The 2 selects the absolute-position mode that SetTool understands, with P as the point.
      Method2Info.Invoke(tooltip, new object[] { Win, S, 2, P });
    }//void ShowEvenIfInactiveAbsolute
  }//Class ToolTipExtensions
}//Namespace
