using System.Text;
using System.Windows.Forms;

/// <summary>
/// ControlExtensions
/// </summary>
namespace System.Windows.Forms
{
  public static class ControlExtensions
  {
    /// <summary>
    /// Measure the exact with a string should have, defaults to defaultWidth
    /// </summary>
    /// <param name="control"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int MeasureString(this Control control, string value, int defaultWidth = 0)
    {
      if (string.IsNullOrEmpty(value)) return defaultWidth;
      var w = value.Measure(control.Font).Width;
      // Adding 0.499 and then rounding takes any fractional width up to the next whole pixel.
      return (int)Math.Round(w + 0.499f);
    } //MeasureString

    public static string GetHierarchy(this Control control)
    {
      StringBuilder sb = new StringBuilder();
      _getHierarchy(control, sb);
      return sb.ToString();
    }//GetHierarchy

    private static void _getHierarchy(this Control control, StringBuilder sb)
    {
      if (control == null) return;

      // Recursing to the parent first makes the path read from the top-level control down to this
      // control, for example "Form1 [Form] -> btn [Button]".
      _getHierarchy(control.Parent, sb);

      if (sb.Length > 0)
        sb.Append(" -> ");

      sb.Append(control.Name + $" [{control.GetType().Name}]");
    }//_getHierarchy
  }//Class ControlExtensions
}//Namespace
