using PRIRONOR.Util;

/// <summary>
/// ImageExtensions
/// </summary>
namespace System.Drawing
{
  public static class ImageExtensions
  {
    /// <summary>
    /// SetOpacity2 locks the bitmap as 32bppArgb, so each pixel takes 4 bytes.
    /// </summary>
    private const int bytesPerPixel = 4;

    /// <summary>
    /// Returns a new bitmap and leaves the source image untouched. When filled is set, the fill is
    /// drawn over the outline.
    /// </summary>
    public static Image DrawCircle(this Image image, float centerX, float centerY, float radius, Color color, bool filled = false)
    {
      //Create a copy of the image
      Bitmap copiedImage = new Bitmap(image);

      //Create pen
      Pen pen = Paintbox.Pen(color, 2f);

      using (Graphics g = Graphics.FromImage(copiedImage))
      {
        //Draw the circle
        g.DrawEllipse(pen, centerX - radius, centerY - radius, radius + radius, radius + radius);

        if (filled)
        {
          //fill the circle
          SolidBrush brush = Paintbox.SolidBrush(color);
          g.FillEllipse(brush, centerX - radius, centerY - radius, radius + radius, radius + radius);
        }
      }

      //Return the resulting image
      return copiedImage;
    }//Image DrawCircle

    /// <summary>
    /// Returns a new bitmap and leaves the source image untouched. The 2-pixel pen straddles the
    /// rectangle edge.
    /// </summary>
    public static Image DrawRectangle(this Image image, Rectangle rect, Color color, bool filled = false)
    {
      //Create a copy of the image
      Bitmap copiedImage = new Bitmap(image);

      //Create pen
      Pen pen = Paintbox.Pen(color, 2f);

      using (Graphics g = Graphics.FromImage(copiedImage))
      {
        //Draw the rectangle
        g.DrawRectangle(pen, rect);

        if (filled)
        {
          //fill the rectangle
          SolidBrush brush = Paintbox.SolidBrush(color);
          g.FillRectangle(brush, rect);
        }
      }

      //Return the resulting image
      return copiedImage;
    }//Image DrawRectangle

    public static Image DrawSquare(this Image image, int topLeftX, int topLeftY, int width, Color color, bool filled = false)
    {
      Rectangle rect = new Rectangle();
      rect.Location = new Point(topLeftX, topLeftY);
      rect.Width = width;
      rect.Height = width;

      return image.DrawRectangle(rect, color, filled);
    }//Image DrawSquare

    /// <summary>
    /// Resizes the image to fit the canvas with its aspect ratio kept, padding the rest with
    /// transparency.
    /// </summary>
    public static Image Resize(this Image image, int canvasWidth, int canvasHeight)
    {
      return image.Resize(canvasWidth, canvasHeight, Color.Transparent);
    }//Image Resize

    public static Image ResizeCanvas(this Image image, int canvasWidth, int canvasHeight, int imageX, int imageY, Color BGColor)
    {
      // A zero or negative canvas size falls back to 16 pixels so the Bitmap constructor does not
      // throw.
      var tempImage = new Bitmap(canvasWidth > 0 ? canvasWidth : 16, canvasHeight > 0 ? canvasHeight : 16);
      using (Graphics g = Graphics.FromImage(tempImage))
      {
        g.FillRectangle(Paintbox.SolidBrush(BGColor), 0, 0, canvasWidth, canvasHeight);
        // The image is drawn at its own size, not stretched, so any part that falls outside the
        // canvas is clipped.
        g.DrawImage(image, imageX, imageY, image.Width, image.Height);
      }
      return tempImage;
    }//Image ResizeCanvas

    public static Image ResizeCanvasCentered(this Image image, int canvasWidth, int canvasHeight, Color BGColor)
    {
      // A negative offset occurs when the image is larger than the canvas. The image is then
      // centred and cropped on both sides.
      return image.ResizeCanvas(canvasWidth, canvasHeight, (canvasWidth - image.Width) / 2, (canvasHeight - image.Height) / 2, BGColor);
    }//Image ResizeCanvasCentered

    public static Region ToRegion(this Image image, Color transparencyColor)
    {
      if (image == null)
        throw new ArgumentNullException("image", "Bitmap cannot be null!");

      // The image is copied into a Bitmap because GetPixel needs one. The copy is disposed after
      // the region is built.
      using (Bitmap bitmap = new Bitmap(image))
      {
        return bitmap.ToRegion(transparencyColor);
      }
    }//Region ToRegion

    public static Region ToRegion(this Bitmap bitmap, Color transparencyColor)
    {
      if (bitmap == null)
        throw new ArgumentNullException("image", "Bitmap cannot be null!");

      int height = bitmap.Height;
      int width = bitmap.Width;

      using (System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath())
      {
        for (int j = 0; j < height; j++)
        {
          for (int i = 0; i < width; i++)
          {
            if (bitmap.GetPixel(i, j).ToArgb() == transparencyColor.ToArgb())
            {
            }
            else
            {
              // Each run of non-transparent pixels in a row becomes one rectangle one pixel high.
              // After this loop, i sits on a transparent pixel or past the row end, and the for
              // loop's i++ steps over it.
              int x0 = i;
              while (i < width && bitmap.GetPixel(i, j).ToArgb() != transparencyColor.ToArgb()) i++;

              graphicsPath.AddRectangle(new Rectangle(x0, j, i - x0, 1));
            }
          }
        }

        Region region = new Region(graphicsPath);
        return region;
      }
    }//Region ToRegion

    public static Image Resize(this Image image, int canvasWidth, int canvasHeight, Color backgroundColor)
    {
      var width = image.Width;
      var height = image.Height;

      // When the size already matches, the same instance is returned, not a copy. Callers that
      // dispose the result also dispose the source.
      if (width == canvasWidth && height == canvasHeight) return image;

      Image thumbnail = new Bitmap(canvasWidth, canvasHeight);

      using (Graphics g = Graphics.FromImage(thumbnail))
      {
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

        double widthRatio = (double)canvasWidth / (double)width;
        double heightRatio = (double)canvasHeight / (double)height;
        // The smaller ratio fits the whole image inside the canvas. For example, 200x100 into
        // 50x50 gives a ratio of 0.25, so the image is drawn at 50x25 with posY 12 or 13.
        double ratio = widthRatio < heightRatio ? widthRatio : heightRatio;

        int newHeight = Convert.ToInt32(height * ratio);
        int newWidth = Convert.ToInt32(width * ratio);

        int posX = Convert.ToInt32((canvasWidth - (width * ratio)) / 2);
        int posY = Convert.ToInt32((canvasHeight - (height * ratio)) / 2);

        g.Clear(backgroundColor);

        g.DrawImage(image, posX, posY, newWidth, newHeight);//rescale and locate in the "middle"
      }

      System.Drawing.Imaging.ImageCodecInfo[] info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
      System.Drawing.Imaging.EncoderParameters encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
      encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

      return thumbnail;
    }//Image Resize

    /// <summary>
    /// Set an image opacity
    /// </summary>
    /// <param name="image"></param>
    /// <param name="opacity"></param>
    /// <returns></returns>
    public static Image SetOpacity(this Image image, float opacity)
    {
      //src: https://docs.microsoft.com/en-us/dotnet/api/system.drawing.imaging.colormatrix?view=netframework-4.8

      //Create a new Bitmap the same size as the original image
      Bitmap newImage = new Bitmap(image.Width, image.Height);

      //Draw the new image starting at coordinates (0,0) with the dimensions of the original image.
      using (Graphics g = Graphics.FromImage(newImage))
      {
        //Create a ColorMatrix class that defines the transformation to undertake.
        System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
        // Matrix33 scales the alpha channel. 1 keeps the alpha unchanged and 0 makes the image
        // fully transparent.
        colorMatrix.Matrix33 = opacity;

        //Create an ImageAttributes class and set the ColorMatrix to the matrix
        System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
        attributes.SetColorMatrix(colorMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);

        //Set opacity of image
        g.DrawImage(image, new Rectangle(0, 0, newImage.Width, newImage.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
      }

      return newImage;
    }//Image SetOpacity

    public static Image ChangeColor(this Image image, Color oldColor, Color newColor)
    {
      //Create a new Bitmap the same size as the original image
      Bitmap newImage = new Bitmap(image.Width, image.Height);

      //Draw the new image starting at coordinates (0,0) with the dimensions of the original image.
      using (Graphics g = Graphics.FromImage(newImage))
      {
        //Create a ColorMap class and set old and new colors.
        System.Drawing.Imaging.ColorMap[] colorMap = new System.Drawing.Imaging.ColorMap[1];
        colorMap[0] = new System.Drawing.Imaging.ColorMap();
        colorMap[0].OldColor = oldColor;
        colorMap[0].NewColor = newColor;

        //Create an ImageAttributes class and set the color map
        System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
        // Only pixels that match oldColor exactly, including alpha, are remapped.
        attributes.SetRemapTable(colorMap);

        Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
        g.DrawImage(image, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, attributes);
      }

      return newImage;
    }//Image ChangeColor

    public static Image SetOpacity2(this Image originalImage, double opacity)
    {
      // Indexed images are returned unchanged, as the same instance.
      if ((originalImage.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) == System.Drawing.Imaging.PixelFormat.Indexed)
      {
        // Cannot modify an image with indexed colors
        return originalImage;
      }

      Bitmap bmp = (Bitmap)originalImage.Clone();

      // Specify a pixel format.
      System.Drawing.Imaging.PixelFormat pxf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;

      // Lock the bitmap's bits.  
      Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
      // Locking as 32bppArgb lets the loop read 4 bytes per pixel whatever the source format is.
      System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, pxf);

      // Get the address of the first line.
      IntPtr ptr = bmpData.Scan0;

      // Declare an array to hold the bytes of the bitmap.
      int numBytes = bmp.Width * bmp.Height * bytesPerPixel;
      byte[] argbValues = new byte[numBytes];

      // Copy the ARGB values into the array.
      System.Runtime.InteropServices.Marshal.Copy(ptr, argbValues, 0, numBytes);

      // Manipulate the bitmap, such as changing the
      // RGB values for all pixels in the the bitmap.
      for (int counter = 0; counter < argbValues.Length; counter += 4)
      {
        // argbValues is in format BGRA (Blue, Green, Red, Alpha)

        // If 100% transparent, skip pixel
        if (argbValues[counter + 4 - 1] == 0)
          continue;

        // pos ends at 3, the alpha byte in BGRA order, so only alpha is scaled. For example, alpha
        // 200 at opacity 0.5 becomes 100.
        int pos = 0;
        pos++; // B value
        pos++; // G value
        pos++; // R value

        argbValues[counter + pos] = (byte)(argbValues[counter + pos] * opacity);
      }

      // Copy the ARGB values back to the bitmap
      System.Runtime.InteropServices.Marshal.Copy(argbValues, 0, ptr, numBytes);

      // Unlock the bits.
      bmp.UnlockBits(bmpData);

      return bmp;
    }//Image SetOpacity2

    /// <summary>
    /// combining 2 images
    /// taken from http://stackoverflow.com/questions/2089581/programmatically-combine-several-pictures-into-one-picture-in-c-sharp
    /// </summary>
    /// <param name="sourceImage">main image</param>
    /// <param name="secondImage">overlay, usually your logo</param>
    /// <returns>combined image source</returns>
    public static Image CombineWith(this Image sourceImage, Image secondImage, Color backgroundColor, int pixelsBetweenImages = 0)
    {
      System.Collections.Generic.IList<Image> images = new System.Collections.Generic.List<Image>();
      images.Add(sourceImage);
      images.Add(secondImage);

      var newImage = WinAPI.ImageCombine(images, backgroundColor, pixelsBetweenImages);

      return newImage;
    }//Image CombineWith

    public static Image MergeWith(this Image sourceImage, Image secondImage, Color backgroundColor, Point location)
    {
      System.Collections.Generic.List<Image> images = new System.Collections.Generic.List<Image>();
      images.Add(sourceImage);
      images.Add(secondImage);

      var newImage = WinAPI.ImageMerge(images, backgroundColor, location);

      return newImage;
    }//Image MergeWith

    /// <summary>
    /// Swap colors with negative
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static Image Negative(this Image source)
    {
      //Create a new Bitmap the same size as the original image
      Bitmap newImage = new Bitmap(source.Width, source.Height);

      //Draw the new image starting at coordinates (0,0) with the dimensions of the original image.
      using (Graphics g = Graphics.FromImage(newImage))
      {
        //Define new negative matrix
        float[][] matrixItems = {
            new float[] {-1, 0, 0, 0, 0},
            new float[] {0, -1, 0, 0, 0},
            new float[] {0, 0, -1, 0, 0},
            new float[] {0, 0, 0, 1, 0}, //alpha scaling factor of 1
            new float[] {1, 1, 1, 0, 1}
        };

        //Create a ColorMatrix class from the matrix
        System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(matrixItems);

        //Create an ImageAttributes class and set the ColorMatrix to the matrix
        System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
        attributes.SetColorMatrix(colorMatrix);

        //Draw the inverted image
        g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
      }

      return newImage;
    }//Image Negative

    #region Stream 

    /// <summary>
    /// Suppose your logo image does not have transparency, 
    /// you can save it in memory stream, and save it back in PNG, 
    /// with GIF and JPG, your logo become transparency
    /// </summary>
    /// <param name="source"></param>
    /// <param name="format"></param>
    /// <returns></returns>
    public static System.IO.Stream ToStream(this Image source, System.Drawing.Imaging.ImageFormat format)
    {
      System.IO.Stream s = new System.IO.MemoryStream();
      source.Save(s, format);
      // The position is rewound so the caller can read from the start. The caller owns and
      // disposes the stream.
      s.Position = 0;
      return s;
    }//Stream ToStream


    /// <summary>
    /// Save an image to a byte array
    /// </summary>
    /// <param name="source"></param>
    /// <param name="format"></param>
    /// <returns></returns>
    public static byte[] ToBytes(this Image source, System.Drawing.Imaging.ImageFormat format)
    {
      // A null source returns null, not an empty array.
      byte[] imgBytes = null;
      if (source != null)
      {
        using (System.IO.MemoryStream m = new System.IO.MemoryStream())
        {
          source.Save(m, format);
          imgBytes = m.ToArray();
        }
      }
      return imgBytes;
    }

    public static void SafeSave(this Image aImage, String aFilename, System.Drawing.Imaging.ImageFormat aImageFormat)
    {
      using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
      {
        // The image is encoded fully in memory before the file is opened. An encoding failure
        // therefore leaves an existing file untouched, and saving over the file the image was
        // loaded from works.
        aImage.Save(mem, aImageFormat);
        using (System.IO.FileStream fs = new System.IO.FileStream(aFilename, System.IO.FileMode.Create))
        {
          mem.Position = 0;
          mem.CopyTo(fs);
        }
      }
    }//void Save

    #endregion Stream
  }//Class ImageExtensions
}//Namespace
