using System.Windows.Forms;

namespace System.Drawing
{
	/// <summary>
	/// Extension methods for working with Rectangle objects.
	/// </summary>
	public static class RectangleExtensions
	{
    #region Methods

    /// <summary>
    /// Returns a polygon representing the points of a rectangle with rounded corners.
    /// </summary>
    /// <param name="cornerSize">The radius of the corner circle.</param>
    /// <returns>An array of System.Drawing.PointF representing a polygon
    /// of the points in a rectangle with rounded corners.</returns>
    public static PointF[] GetRoundedCornersPolygon(this Rectangle value, int cornerSize = 1)
    {
      // The eight points run clockwise from the top edge and cut each corner diagonally by
      // cornerSize pixels. The right and bottom edges use Width-1 and Height-1 so the points stay
      // on the last pixel inside the rectangle.
      var points = new PointF[] {
                new PointF(value.X + cornerSize, value.Y),
                new PointF(value.X + value.Width - cornerSize - 1, value.Y),
                new PointF(value.X + value.Width - 1, value.Y + cornerSize),
                new PointF(value.X + value.Width - 1, value.Y + value.Height - cornerSize - 1),
                new PointF(value.X + value.Width - cornerSize - 1, value.Y + value.Height - 1),
                new PointF(value.X + cornerSize, value.Y + value.Height - 1),
                new PointF(value.X, value.Y + value.Height - cornerSize - 1),
                new PointF(value.X, value.Y + cornerSize),
            };

      return points;
    }

    public static long Area(this Rectangle value)
    {
      // Both sides are widened to long before multiplying so that large rectangles cannot overflow
      // int.
      return (long)value.Width * (long)value.Height;
    }//Area

    /// <summary>
    /// Center point of a rectangle
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Point Center(this Rectangle value)
    {
      // Integer division rounds odd sizes down, so a width of 5 at X 0 gives a centre X of 2.
      return new Point(value.X + value.Width / 2, value.Y + value.Height / 2);
    }

    /// <summary>
    /// Find how much X overlap between two rectangles
    /// </summary>
    /// <param name="A"></param>
    /// <param name="B"></param>
    /// <returns></returns>
    public static int XOverlap(this Rectangle A, Rectangle B)
    {
      // Both rectangles are flattened onto the same one-pixel row, so the intersection keeps only
      // the horizontal overlap. Rectangles that do not overlap give 0.
      A.Y = 1;
      A.Height = 1;
      B.Y = 1;
      B.Height = 1;
      A.Intersect(B);
      return A.Width;
    }//XOverlap

    /// <summary>
    /// Find how much Y overlap between two rectangles
    /// </summary>
    /// <param name="A"></param>
    /// <param name="B"></param>
    /// <returns></returns>
    public static int YOverlap(this Rectangle A, Rectangle B)
    {
      // Both rectangles are collapsed onto the same one-pixel column, so the intersection keeps
      // only the vertical overlap.
      A.X = 1;
      A.Width = 1;
      B.X = 1;
      B.Width = 1;
      A.Intersect(B);
      return A.Height;
    }

    /// <summary>
    /// Scale a rectangle
    /// </summary>
    /// <param name="value"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public static Rectangle Scale(this Rectangle value, float scale)
    {
      // Adding 0.499 before truncating rounds positive values to the nearest integer, with exact
      // halves rounding down: 2.5 gives 2 and 2.6 gives 3.
      value.X = (int)(value.X * scale + 0.499f);
      value.Y = (int)(value.Y * scale + 0.499f);
      value.Width = (int)(value.Width * scale + 0.499f);
      value.Height = (int)(value.Height * scale + 0.499f);
      return value;
    }

    /// <summary>
    /// Scale a rectangle
    /// </summary>
    /// <param name="value"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public static Rectangle Scale(this Rectangle value, Control ctrl, float scale)
    {
      // The position is scaled relative to the top-left corner of the control's screen, so on
      // multi-monitor setups the rectangle stays on the same screen.
      var scr = Screen.FromControl(ctrl);
      //  from this x: (x-rectangle.left) * scaling + rectangle.left
      //  to this Left = (BaseXDPI - rectangle.Left) * scaling + rectangle.Left
      value.X = (int)(scr.Bounds.Left + (value.X - scr.Bounds.Left) * scale + 0.499f);
      value.Y = (int)(scr.Bounds.Top + (value.Y - scr.Bounds.Top) * scale + 0.499f);
      value.Width = (int)(value.Width * scale + 0.499f);
      value.Height = (int)(value.Height * scale + 0.499f);
      return value;
    }

    #endregion Methods
  } // class
}
