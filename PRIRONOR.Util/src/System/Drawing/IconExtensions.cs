using PRIRONOR.Util;

namespace System.Drawing
{
  public static class IconExtensions
  {
    public static Icon AddOverlay(this Icon sourceIcon, Image secondImage, int size = 0)
    {
      if (sourceIcon == null) return null;

      if (size == 0) size = sourceIcon.Width;

      // The source icon is redrawn onto a size-by-size canvas, so the result always has that size
      // even when the icon had another.
      using (var image = sourceIcon.ToBitmap().Resize(size, size))
      {
        using (var bitmap = new Bitmap(size, size))
        {
          using (var g = Graphics.FromImage(bitmap))
          {
            g.DrawImage(image, new Point(0, 0));
            // The overlay is pinned to the bottom-left corner. A taller overlay gets a negative Y
            // and is clipped at the top.
            g.DrawImage(secondImage, new Point(0, image.Height - secondImage.Height));
            g.Save();

            var newIntPtr = bitmap.GetHicon();
            // The clone owns its own copy of the icon data. That is why the GDI handle can be
            // destroyed on the next line while the returned icon stays usable.
            Icon newIcon = (Icon)Icon.FromHandle(newIntPtr).Clone();
            WinAPI.DestroyIcon(newIntPtr);
            return newIcon;
          }
        }
      }
    }//Icon AddOverlay

    /// <summary>
    /// Add overlays & badges on your image - http://stackoverflow.com/questions/45993/icon-overlays-in-net
    /// </summary>
    /// <param name="sourceIcon">source icon to draw on</param>
    /// <param name="image">draw source icon with this image</param>
    /// <returns></returns>
    public static Icon AddBadge(this Icon sourceIcon, Icon image, int badgeSize = 0)
    {
      // The icon is first drawn onto a bitmap so the Image overload can do the resizing and
      // placement.
      using (Bitmap bmp = new Bitmap(image.Width, image.Height))
      {
        using (Graphics g = Graphics.FromImage(bmp))
        {
          g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
          g.DrawIcon(image, 0, 0);
        }
        return AddBadge(sourceIcon, bmp, badgeSize);
      }
    }//Icon AddBadge

    /// <summary>
    /// Add overlays & badges on your image - http://stackoverflow.com/questions/45993/icon-overlays-in-net
    /// </summary>
    /// <param name="sourceIcon">source icon to draw on</param>
    /// <param name="image">draw source icon with this image</param>
    /// <returns></returns>
    public static Icon AddBadge(this Icon sourceIcon, Image image, int badgeSize = 0)
    {
      if (sourceIcon == null || image == null) return null;

      using (Bitmap bmp = new Bitmap(sourceIcon.Width, sourceIcon.Height))
      {
        using (Graphics g = Graphics.FromImage(bmp))
        {
          using (SolidBrush brushWhite = new SolidBrush(Color.White))
          {
            using (SolidBrush brushBlack = new SolidBrush(Color.Black))
            {
              g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
              g.DrawIcon(sourceIcon, 0, 0);

              // A default badge is half the icon width, for example 16 for a 32-pixel icon. An
              // explicit badgeSize is doubled, so 8 gives a 16-pixel badge.
              int newSize = badgeSize;
              if (newSize == 0)
                newSize = sourceIcon.Width * 2 / 4;
              else
                newSize = newSize * 2;

              Image badge = image.Resize(newSize, newSize);

              // The badge sits one pixel in from the bottom-right corner.
              Point loc = new Point(sourceIcon.Width - newSize - 1, sourceIcon.Height - newSize - 1);
              g.DrawImage(badge, loc);

              var newIntPtr = bmp.GetHicon();
              // The icon is cloned from newIntPtr so it owns its own copy, and the handle is
              // destroyed here.
              Icon newIcon = (Icon)Icon.FromHandle(newIntPtr).Clone();
              // Without user32 (Mono) the handle is the runtime's own and is not destroyed here.
              try { WinAPI.DestroyIcon(newIntPtr); }
              catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException) { }
              return newIcon;
            }
          }
        }
      }
    }
  }//Class IconExtensions
}//Namespace
