/*
 * Takes a screenshot of the window, can add a mark band and a title band around it, and puts it on
 * the clipboard together with the window's symbol. The same file also moves saved window
 * placements back onto a visible screen, forces ribbon combo dropdowns open, and cancels
 * backfills. Copy defers to _copy on the window's sync context. _copy calls the five-argument
 * GetWindowImage, which grabs the pixels through the one-argument overload and then draws the
 * bands, and CopyData adds the symbol format to the same DataObject. UpdateLocationFromLayout
 * passes _layoutParams to ForceOnScreen and keeps bypassScreenLock set for the whole step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using Microsoft.Win32;

using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Streamer;

namespace PRIRONOR
{
    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
    {
        #region Methods
        /// <summary>
        /// Public entry point for copying the window image; the actual work runs later in _copy, so
        /// the returned true only means the action was queued, and any failure is reported through
        /// MTError.
        /// </summary>
        public virtual bool Copy(bool includeChrome = true,  string Title = null, string Mark = null, MTMarkLocation Location = MTMarkLocation.BottomLeft, bool NoDelay = false)
        {
            // The delay given to MTDelayedAction depends on NoDelay, and the action is tied to
            // GetSyncContext, so _copy runs on that context and not on the caller's stack.
            MTDelayedAction.DelayedAction(NoDelay ? 100 : 0, () =>
            {
                _copy(includeChrome, Title, Mark, Location);
            }, "MTContentWindow.Copy", null, GetSyncContext);
            return true;
        }
        /// <summary>
        /// Builds the image, puts it on the clipboard as a bitmap plus any symbol data, and for
        /// some accounts or developer mode also saves the clipboard image as a PNG.
        /// </summary>
        private void _copy(bool includeChrome = true, string Title = null, string Mark = null, MTMarkLocation Location = MTMarkLocation.BottomLeft)
        {
            try
            {
                // The copy is deferred, so the window may have been closed or disposed before this
                // runs; in that case it does nothing.
                if (IsDisposed || IsClosed)
                    return;

                // The using block disposes the composed bitmap once the clipboard holds it, so
                // nothing below it may use capturedImage from this scope.
                using (Bitmap capturedImage = GetWindowImage(includeChrome, Title, Mark, Location))
                {
                    if (capturedImage == null)
                    {
                        System.Diagnostics.Trace.WriteLine("After Copy Clipboard Image is NULL");
                        return;
                    }

                    var oData = new DataObject();
                    // Adds the custom symbol format first, so the clipboard gets one DataObject
                    // that carries both the symbol and the bitmap.
                    CopyData(oData);

                    try
                    {
                        // Mono's X11 clipboard keeps the object and serializes it only when asked,
                        // after the using has disposed capturedImage, so there it gets its own copy.
                        oData.SetData(DataFormats.Bitmap, true, WinAPI.IsMono ? capturedImage.Clone() : capturedImage);
                        // Passing true asks the clipboard to keep the data after the application
                        // exits, not just hold a reference to this process's object.
                        Clipboard.SetDataObject(oData, true);
                    }
                    catch (ExternalException eEx)
                    {
                        // A clipboard failure, such as another process holding the clipboard open,
                        // is recorded with Actions.None and ends the copy, and the file save below
                        // is skipped.
                        MTErrorObj eObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, eEx);
                        MTError.AddError(eObj);
                        return;
                    }
                }

                if (MTLogging.Level(10))
                    Trace.WriteLine($"After Copy Clipboard Contains Image: {Clipboard.ContainsImage()}");

                // Only a fixed set of account usernames, or developer mode, also writes the copied
                // image to disk; the image is read back from the clipboard, so the file shows what
                // was actually copied.
                if (MTSettings.AppAccount.Username == "first.user@mail.example" ||
                    MTSettings.AppAccount.Username == "second.user@mail.example" ||
                    MTSettings.AppAccount.Username == "third.user@mail.example" ||
                    MTSettings.IsDeveloper)
                {

                    Image capturedImage = Clipboard.GetImage();

                    string capturedImageName = "clipboard.png";
                    // Chart windows get a name built from Int or Hist, the symbol and a local
                    // timestamp, for example "Hist.Chart <symbol> 2024-01-31-14_05_09.png"; one of
                    // the listed accounts always uses clipboard.png instead.
                    if (this is ChartWindow && MTSettings.AppAccount.Username != "first.user@mail.example")
                    {
                        var chartWindow = this as ChartWindow;
                        capturedImageName = (chartWindow.Intraday ? "Int" : "Hist") + ".Chart " + StrSymbol + " " + DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss") + ".png";
                    }
                    // The symbol can contain characters that are not allowed in file names, so the
                    // name is cleaned before it is joined to UserSavePath.
                    capturedImageName = WinAPI.GetValidFileName(capturedImageName);
                    var capturedImageFile = System.IO.Path.Combine(MTSettings.UserSavePath, capturedImageName);

                    Trace.WriteLine($"After Copy Clipboard Image Size: {capturedImage.Size.Width}x{capturedImage.Size.Height}, temp location: {capturedImageFile}");

                    capturedImage.SafeSave(capturedImageFile, ImageFormat.Png);

                    Trace.WriteLine($"After SAVE Clipboard Image Size: {capturedImage.Size.Width}x{capturedImage.Size.Height}, temp location: {capturedImageFile}");
                }

            }
            catch (Exception eEx)
            {
                MTErrorObj eObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, eEx);
                MTError.AddError(eObj);
            }
        }

        /// <summary>
        /// Adds the window's Symbol to the DataObject under the "PRIRONOR.MTSymbols" format, as a
        /// one-item list, so a reader of that format can get the symbol along with the image.
        /// </summary>
        protected virtual void CopyData(DataObject data)
        {
            switch (StrSymbol)
            {
                // These placeholder symbol strings mean the window has no real symbol, so no
                // symbol data is added.
                case "**NA**":
                case "$CASH":
                case "N/A":
                case "---":
                case "--":
                case "~DEFAULT~":
                    break;
                default:
                    data.SetData("PRIRONOR.MTSymbols", new List<MTSymbol> { Symbol });
                    break;
            }
        }

        /// <summary>
        /// Returns the captured window image, with an optional mark band on one side and an
        /// optional title band on top. It returns null if capture or drawing throws, which _copy
        /// treats as nothing to copy. When PassedBitmap is given, it is decorated instead of
        /// capturing the screen.
        /// </summary>
        public virtual Bitmap GetWindowImage(bool includeChrome = true,
                                                     string Title = null,
                                                     string Mark = null,
                                                     MTMarkLocation Location = MTMarkLocation.BottomLeft,
                                                     Bitmap PassedBitmap = null)
        {
            Bitmap outputImage = null;
            bool isError = false;
            float scaleit = 1;
            try
            {
                float titleFontSize, markFontSize;

                // A leading "► " marker is removed so it does not appear in the drawn title.
                if (Title?.StartsWith("► ") ?? false) Title = Title.SubstringAfter("► ");

                if (MTLogging.Level(10)) Trace.WriteLine($"IMAGE CAPTURE: MTContentWindow.GetWindowImage({includeChrome}, \"{Title}\", \"{Mark}\", {Location}) START: Type={GetType().Name}, Symbol={StrSymbol}", "~INF~");
                Bitmap capturedImage = PassedBitmap != null ? PassedBitmap : GetWindowImage(includeChrome);
                // Font caps follow the display scaling, so the mark can grow up to 14 * scale
                // points and the title up to 10 * scale points.
                scaleit = GetScalingFactor();
                titleFontSize = 10 * scaleit;
                markFontSize = 14 * scaleit;

                if (!string.IsNullOrEmpty(Mark))
                {
                    int fontSize = 10;
                    // Right-side marks are drawn vertically, so they must fit the image height,
                    // not its width, less a 10 px margin.
                    int stringSize = capturedImage.Width - 10;
                    if (Location == MTMarkLocation.BottomRight || Location == MTMarkLocation.TopRight)
                        stringSize = capturedImage.Height - 10;

                    // Starting at 10 pt, the size only grows while the text fits, and only shrinks
                    // while it is too wide. At scale 1 with a cap of 14, a fitting mark goes
                    // 10→15, the cap check breaks, and the step after the loop brings it back to
                    // 14. If 10 is too wide, it drops one point at a time until one fits or it
                    // reaches 5.
                    while (fontSize > 0)
                    {
                        if (fontSize > markFontSize) break;
                        if (fontSize < 6) break;
                        Font altFont = new Font("Arial", fontSize);
                        SizeF measuredString = Mark.Measure(altFont);
                        if (measuredString.Width > stringSize)
                        {
                            fontSize--;
                            // On the way up, the first size that is too wide stops the loop; for
                            // example 12 too wide becomes 11 and stops here, and the step after
                            // the loop then lowers it to 10.
                            if (fontSize >= 10) break;
                        }
                        else if (fontSize >= 10 && measuredString.Width < stringSize)
                            fontSize++;
                        else
                        {
                            break;
                        }
                    }
                    // When the loop stops, the size is one step past the last accepted size above
                    // 10, so it is lowered by one.
                    if (fontSize > 10) fontSize--;
                    Font theFont = new Font("Arial", fontSize);
                    SizeF sizeOfString = Mark.Measure(theFont);
                    // The output bitmap is the capture plus a strip as thick as the text height
                    // plus 2 px: to the right of the width for right-side locations, or under the
                    // height for the others.
                    if (Location == MTMarkLocation.BottomRight || Location == MTMarkLocation.TopRight)
                        outputImage = new Bitmap(capturedImage.Width + Convert.ToInt32(sizeOfString.Height) + 2, capturedImage.Height);
                    else
                        outputImage = new Bitmap(capturedImage.Width, capturedImage.Height + Convert.ToInt32(sizeOfString.Height) + 2);

                    using (Graphics g = Graphics.FromImage(outputImage))
                    {
                        using (SolidBrush drawBrush = new SolidBrush(Color.Black))
                        {
                            // BottomLeft puts the capture at the top and the gray-to-white band
                            // below it, with the mark centered across the width.
                            if (Location == MTMarkLocation.BottomLeft)
                            {
                                g.DrawImage(capturedImage, Point.Empty);
                                Rectangle myRect = new Rectangle(0, capturedImage.Height, capturedImage.Width, outputImage.Height - capturedImage.Height);
                                g.FillRectangle
                                (
                                    new LinearGradientBrush
                                    (
                                        myRect, Color.Gray, Color.White, LinearGradientMode.Vertical),
                                        myRect
                                    );
                                g.DrawString(Mark, theFont, drawBrush, (capturedImage.Width - sizeOfString.Width) / 2, capturedImage.Height + 1);
                            }
                            else if (Location == MTMarkLocation.TopLeft)
                            {
                                // TopLeft moves the capture down by the band height and draws the
                                // band and mark across the top.
                                g.DrawImage(capturedImage, new Point(0, (outputImage.Height - capturedImage.Height)));
                                Rectangle myRect = new Rectangle(0, 0, capturedImage.Width, outputImage.Height - capturedImage.Height);
                                g.FillRectangle(new LinearGradientBrush(myRect, Color.Gray, Color.White, LinearGradientMode.Vertical), myRect);
                                g.DrawString(Mark, theFont, drawBrush, (capturedImage.Width - sizeOfString.Width) / 2, 1);
                            }
                            else if (Location == MTMarkLocation.TopRight)
                            {
                                // TopRight leaves the capture at the origin and puts a horizontal
                                // gradient band to its right; the DirectionVertical format draws
                                // the text top to bottom, centered on the height.
                                g.DrawImage(capturedImage, new Point(0, 0));
                                Rectangle myRect = new Rectangle(capturedImage.Width, 0, outputImage.Width - capturedImage.Width, capturedImage.Height);
                                g.FillRectangle(new LinearGradientBrush(myRect, Color.Gray, Color.White, LinearGradientMode.Horizontal), myRect);
                                StringFormat sf = new StringFormat();
                                sf.FormatFlags = StringFormatFlags.DirectionVertical;
                                g.DrawString(Mark, theFont, drawBrush, new Point(myRect.Left + 1, (myRect.Top + myRect.Height - Convert.ToInt32(sizeOfString.Width)) / 2), sf);
                            }
                            else if (Location == MTMarkLocation.BottomRight)
                            {
                                // BottomRight moves the capture right, so the band ends up on the
                                // left edge. After rotating -90°, a drawing point (x, y) lands on
                                // the device at (y, -x). So x = -(H + w) / 2 puts the baseline at
                                // device y = (H + w) / 2, and the text runs upward, centered in
                                // height H.
                                g.DrawImage(capturedImage, new Point(outputImage.Width - capturedImage.Width, 0));
                                Rectangle myRect = new Rectangle(0, 0, outputImage.Width - capturedImage.Width, capturedImage.Height);
                                g.FillRectangle(new LinearGradientBrush(myRect, Color.Gray, Color.White, LinearGradientMode.Horizontal), myRect);
                                g.RotateTransform(-90f);
                                g.DrawString(Mark, theFont, drawBrush, -(myRect.Top + myRect.Height + Convert.ToInt32(sizeOfString.Width)) / 2, 0);
                                g.ResetTransform();
                            }
                        }
                    }
                }
                else
                {
                    // With no mark, the capture itself is the working image; a title, if any, is
                    // then drawn on top of it without a mark band.
                    outputImage = capturedImage;
                }

                if (!string.IsNullOrEmpty(Title))
                {
                    // Same fit loop as the mark, but capped at 10 * scale and measured against the
                    // current output width. At scale 1 a fitting title goes 10→11, the cap breaks
                    // the loop, and it ends at 10.
                    int fontSize = 10;
                    while (fontSize > 0)
                    {
                        if (fontSize > titleFontSize) break;
                        if (fontSize < 6) break;
                        Font altFont = new Font("Arial", fontSize);
                        SizeF measuredString = Title.Measure(altFont);
                        if (measuredString.Width > outputImage.Width - 10)
                        {
                            fontSize--;
                            if (fontSize >= 10) break;
                        }
                        else if (fontSize >= 10 && measuredString.Width < outputImage.Width - 10)
                            fontSize++;
                        else
                        {
                            break;
                        }
                    }
                    if (fontSize > 10) fontSize--;
                    Font theFont = new Font("Arial", fontSize);
                    SizeF sizeOfString = Title.Measure(theFont);

                    // A new bitmap, taller by the title height plus 2 px, holds the title band
                    // above whatever was built so far, so the title sits above a TopLeft mark
                    // band.
                    Bitmap tempImage = new Bitmap(outputImage.Width, outputImage.Height + Convert.ToInt32(sizeOfString.Height) + 2);
                    Rectangle myRect = new Rectangle(0, 0, outputImage.Width, tempImage.Height - outputImage.Height - 1);
                    using (Graphics g = Graphics.FromImage(tempImage))
                    {
                        using (LinearGradientBrush fillBrush = new LinearGradientBrush(myRect, Color.Gray, Color.Black, LinearGradientMode.Vertical))
                        {
                            using (SolidBrush drawBrush = new SolidBrush(Color.White))
                            {
                                // The earlier image is drawn at the bottom first; then the
                                // gray-to-black band, one pixel shorter than the added strip, is
                                // drawn at the top with the title centered in white.
                                g.DrawImage(outputImage, new Point(0, (tempImage.Height - outputImage.Height)));
                                g.FillRectangle(fillBrush, myRect);
                                g.DrawString(Title, theFont, drawBrush, (outputImage.Width - sizeOfString.Width) / 2, 1);
                            }
                        }
                    }

                    // outputImage now points to the new bitmap; the returned object is the one
                    // _copy disposes.
                    outputImage = tempImage;
                }
            }
            catch (Exception eEx)
            {
                // isError only changes the FINISHED trace text; the caller just sees whatever
                // outputImage held when the error happened, which may be null.
                isError = true;
                MTErrorObj eObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, eEx);
                MTError.AddError(eObj);
            }
            finally
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"IMAGE CAPTURE: MTContentWindow.GetWindowImage({includeChrome}, \"{Title}\", \"{Mark}\", {Location}) FINISHED {(isError ? "WITH ERRORS" : "OK")}: Type={GetType().Name}, Symbol={StrSymbol}, scaleit={scaleit}", "~INF~");
            }
            return outputImage;
        }

        /// <summary>
        /// Copies rectangle R of the desktop with GDI: a memory DC and a bitmap compatible with the
        /// desktop DC receive a SRCCOPY BitBlt from R's position. It returns null if the bitmap
        /// cannot be created.
        /// </summary>
        public Bitmap GetDesktopImage(Rectangle R)
        {
            IntPtr hDesk = WinAPI.GetDC(WinAPI.GetDesktopWindow());
            IntPtr hSrce = WinAPI.CreateCompatibleDC(hDesk);
            IntPtr hBmp = WinAPI.CreateCompatibleBitmap(hDesk, R.Width, R.Height);
            if (hBmp != IntPtr.Zero)
            {
                IntPtr hOldBmp = WinAPI.SelectObject(hSrce, hBmp);
                WinAPI.BitBlt(hSrce, 0, 0, R.Width, R.Height, hDesk, R.X, R.Y, WinAPI.TernaryRasterOperations.SRCCOPY);
                // The old object is selected back into the memory DC before the DC is deleted and
                // before the bitmap is turned into a GDI+ image, because GDI bitmaps must not stay
                // selected into a DC being torn down.
                WinAPI.SelectObject(hSrce, hOldBmp);
                WinAPI.DeleteDC(hSrce);
                WinAPI.ReleaseDC(WinAPI.GetDesktopWindow(), hDesk);
                // FromHbitmap gives a managed copy of the pixels, which is why the GDI bitmap
                // handle can be deleted right after.
                Bitmap bmp = Bitmap.FromHbitmap(hBmp);
                WinAPI.DeleteObject(hBmp);
                GC.Collect();
                return bmp;
            }
            else
                return null;
        }
        /// <summary>
        /// Scaling factor that WinAPI reports for this window's handle; it turns form coordinates
        /// into the physical pixels used for screen capture and font caps.
        /// </summary>
        protected float GetScalingFactor()
        {
            return WinAPI.GetScalingFactor(Handle);
        }
        /// <summary>
        /// Grabs the screen pixels under the window, either the whole frame or only the content
        /// area below the ribbon, scaled to physical pixels.
        /// </summary>
        public virtual Bitmap GetWindowImage(bool includeChrome)
        {
            Rectangle bounds;
            if (includeChrome)
            {
                // With chrome, the rectangle comes from Win.WinShadowGetOffsetRect applied to the
                // form's Bounds.
                bounds = Win.WinShadowGetOffsetRect(Bounds);
            }
            else
            {
                // Without chrome, the client area is turned into screen coordinates and the ribbon
                // strip is cut off its top.
                bounds = RectangleToScreen(ClientRectangle);
                if (Ribbon != null)
                {
                    bounds.Y += Ribbon.Height;
                    bounds.Height -= Ribbon.Height;
                }
            }

            Bitmap bitmap;
            var scalingFactor = GetScalingFactor();
            // Logical coordinates are scaled to physical ones; for example 100,200 800x600 at 1.5
            // becomes 150,300 1200x900. Width and height are kept at least 1 because a Bitmap
            // cannot have a zero size.
            bounds = new Rectangle(Convert.ToInt32(bounds.X * scalingFactor),
                                   Convert.ToInt32(bounds.Y * scalingFactor),
                                   Math.Max(1, Convert.ToInt32(bounds.Width * scalingFactor)),
                                   Math.Max(1, Convert.ToInt32(bounds.Height * scalingFactor)));

            if (MTLogging.Level(10)) Trace.WriteLine($"IMAGE CAPTURE: MTContentWindow.GetWindowImage({includeChrome}) : ClientRectangle={ClientRectangle} bounds={bounds} Ribbon.Height={Ribbon?.Height}", "~INF~");
            bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // CopyFromScreen reads whatever is visible on the display, so windows lying on top
                // of this one show up in the image.
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return bitmap;
        }
        /// <summary>
        /// Opens the given ribbon combo's dropdown and returns whether it ended up open; it returns
        /// false if an exception was logged.
        /// </summary>
        public bool RibonComboBoxDropdown(RibbonComboBox cmb)
        {
            try
            {
                cmb.DroppedDown = true;
                // If the first try fails, the ribbon is un-minimized for a moment and switched to
                // the combo's tab and back. The original tab and minimized state are restored
                // before the second try.
                if (!cmb.DroppedDown)
                {
                    bool isMinimized = cmb.Ribbon.Minimized;
                    if (isMinimized) cmb.Ribbon.Minimized = false;
                    RibbonTab oldSelectedTab = cmb.Ribbon.SelectedTab;
                    cmb.Ribbon.SelectedTab = cmb.Tab;
                    cmb.Ribbon.SelectedTab = oldSelectedTab;
                    cmb.Ribbon.Minimized = isMinimized;
                    cmb.DroppedDown = true;
                }
                return cmb.DroppedDown;
            }
            catch (Exception eEx)
            {
                MTErrorObj eObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, eEx);
                MTError.AddError(eObj);
            }
            return false;
        }
        #region Window Method Overrides
        /// <summary>
        /// Does nothing at this level; a virtual hook for windows that hold streamer subscriptions.
        /// </summary>
        public virtual void RemoveStreamerID(string streamerID, StreamerSymbolSubTypeFlags subType = StreamerSymbolSubTypeFlags.All)
        {
            ;
        }
        /// <summary>
        /// Applies the stored layout placement to the window. It fills in missing layout data from
        /// the live window, then lets ForceOnScreen check the position and apply it. It does
        /// nothing at design time.
        /// </summary>
        protected virtual void UpdateLocationFromLayout()
        {
            if (DesignTimeHelper.IsInDesignMode) return;
            // bypassScreenLock stays set for the whole step and is cleared in finally, so an
            // exception cannot leave it on.
            bypassScreenLock = true;
            try
            {
                if (_layoutParams != null)
                {
                    if (GetType() == typeof(NewsWindow))
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"LOCATIONDEBUG UpdateLocationFromLayout: normalPosition={_layoutParams.WinPlacement.normalPosition} ");
                    }
                    // A layout without a class type takes this window's type; the check below
                    // needs Type to be set.
                    if (_layoutParams.ClassType == null)
                        _layoutParams.Type = this.GetType();
                    // A stored width of 0 means no saved position, so the window's current
                    // placement is read from the OS and used as the layout.
                    if (_layoutParams.WinPlacement.normalPosition.Width == 0)
                        _layoutParams.WinPlacementRaw = WinAPI.GetPlacement(SafeHandle);
                }

                if (_layoutParams != null &&
                    _layoutParams.Type != null &&
                    _layoutParams.WinPlacement.normalPosition.Width > 0)
                {
                    // The window is restored from maximized first, because ForceOnScreen returns
                    // at once unless WindowState is Normal.
                    if (WindowState == FormWindowState.Maximized)
                    {
                        WindowState = FormWindowState.Normal;
                    }

                    bool doSetPlacement = ForceOnScreen(_layoutParams);
                    // When the placement is to be applied, a minimized window is restored. In
                    // Normal state the height is changed by the difference from the stored normal
                    // height; otherwise that height is kept in targetHeight.
                    if (doSetPlacement)
                    {
                        if (IsMinimized) WindowState = FormWindowState.Normal;
                        int heightDiff = 0;
                        if (WindowState == FormWindowState.Normal)
                        {
                            var wp = _layoutParams.WinPlacementRaw;
                            heightDiff = wp.normalPosition.Height - Height;
                            if (heightDiff != 0) Height += heightDiff;
                        }
                        else
                        {
                            var wp = _layoutParams.WinPlacementRaw;
                            targetHeight = wp.normalPosition.Height;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MTBaseWindow ({GetType()}, {Symbol}) UpdateLocationFromLayout - error loading form settings: {ex.CleanStackTrace()}", "~ERR~");
            }
            finally
            {
                bypassScreenLock = false;
            }
        }
        /// <summary>
        /// Keeps a window placement on a visible screen and applies it with SetPlacement. With a
        /// passed layout it checks that layout; without one it checks the window's current
        /// placement. newSize resizes the window first.
        /// </summary>
        public virtual bool ForceOnScreen(MTLayoutBase passedLayout = null, Size? newSize = null)
        {
            if (DesignTimeHelper.IsInDesignMode) return false;
            // Only a window in Normal state is checked; minimized or maximized windows return
            // false untouched.
            if(WindowState != FormWindowState.Normal) return false;
            try
            {
                MTLayoutBase layout = passedLayout;
                if (layout == null)
                {
                    layout = new MTLayoutBase();
                    layout.WinPlacementRaw = WinAPI.GetPlacement(SafeHandle);
                }

                // The bottom-right corner is taken before any resize, and the off-screen fallback
                // below uses this value.
                Point bottomRight = new Point(layout.WinPlacement.normalPosition.Right, layout.WinPlacement.normalPosition.Bottom);

                if (newSize != null)
                {
                    layout.WinPlacement.normalPosition.Width = newSize.Value.Width;
                    layout.WinPlacement.normalPosition.Height = newSize.Value.Height;
                    // The resize runs through UISend, and the placement is then read back from the
                    // OS, so the layout takes on the size the form actually got.
                    UISend(o => 
                    {
                        Size = newSize.Value;
                    });
                    
                    layout.WinPlacementRaw = WinAPI.GetPlacement(SafeHandle);

                }
                Point newBottomRight = new Point(layout.WinPlacement.normalPosition.Right, layout.WinPlacement.normalPosition.Bottom);


                if (layout.WinPlacement.normalPosition.Width > 0)
                {
                    Boolean doSet = true;
                    int moveX = 0;
                    int moveY = 0;
                    int jiggleBits = 0;

                    // A passed layout gets a probe offset: 3,3 when window snapping is on,
                    // otherwise 30 across and min(max(0, w − 150), w / 2) down. For example w =
                    // 400 gives 200 and w = 100 gives 0. The bottom-right test point is also
                    // pulled in by 3 px.
                    if (passedLayout!=null)
                    {
                        moveX = SnapWindowsEnabled ? 3 : 30;
                        moveY = SnapWindowsEnabled ? 3 : Math.Min(Math.Max(0, layout.WinPlacement.normalPosition.Width - 150), layout.WinPlacement.normalPosition.Width / 2);
                        jiggleBits = 3;
                    }
                    // A move is needed when the saved rectangle is on no screen, or, when no
                    // layout was passed, when its bottom-right corner after the resize is
                    // off-screen.
                    if (!WinAPI.IsVisibleOnAnyScreen(layout.WinPlacement.normalPosition) || (passedLayout==null && !WinAPI.IsVisibleOnAnyScreen(newBottomRight)))
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"ForceOnScreen for {this.GetType().Name} - Position {layout.WinPlacement.normalPosition} NOT visible on Any screen.  Text={SafeText}", "~INF~");

                        Point center = new Point(layout.WinPlacement.normalPosition.Left + layout.WinPlacement.normalPosition.Width / 2, layout.WinPlacement.normalPosition.Top + layout.WinPlacement.normalPosition.Height / 2);
                        // The target screen is chosen from the rectangle's center point.
                        Screen scr = Screen.FromPoint(center);

                        // if there is a screen in this location
                        if (scr != null)
                        {
                            if (MTLogging.Level(10)) Trace.WriteLine($"ForceOnScreen for {this.GetType().Name} - Found alternate screen: {scr}  Text={SafeText}", "~INF~");
                            Rectangle scrRect = scr.WorkingArea;
                            // When the working area starts below the screen's top, for example a
                            // top taskbar 40 px high, the test rectangle is moved up to the screen
                            // top while keeping the working-area height.
                            if (scr.WorkingArea.Top != scr.Bounds.Top)
                                scrRect.Y = scrRect.Y - (scr.WorkingArea.Y - scr.Bounds.Y);

                            POINT newLocation = layout.WinPlacement.normalPosition.LOCATION;
                            Point bR = new Point(layout.WinPlacement.normalPosition.Right - jiggleBits, layout.WinPlacement.normalPosition.Bottom - jiggleBits);
                            // If either the pulled-in bottom-right or the top-left is on this
                            // screen, the window is pushed left and up by any overhang. It is then
                            // held at the left and top edges, so the top-left corner always stays
                            // reachable.
                            if (scrRect.Contains(bR)
                                || scrRect.Contains(layout.WinPlacement.normalPosition.Location))
                            {
                                if (bR.X > scrRect.Right)
                                    newLocation.X -= (bR.X - scrRect.Right);

                                if (bR.Y > scrRect.Bottom)
                                    newLocation.Y -= (bR.Y - scrRect.Bottom);

                                if (newLocation.X < scrRect.Left)
                                    newLocation.X = scrRect.Left;
                                if (newLocation.Y < scrRect.Top)
                                    newLocation.Y = scrRect.Top;
                            }
                            else
                            {
                                // Otherwise the window is snapped to the corner that still
                                // overlaps: the pre-resize bottom-right goes to the top-left, the
                                // bottom-left is right-aligned at the top, and the top-right is
                                // left-aligned at the bottom.
                                if (scrRect.Contains(bottomRight))
                                {
                                    newLocation.X = scrRect.Left;
                                    newLocation.Y = scrRect.Top;
                                }
                                else if(scrRect.Contains(new Point(layout.WinPlacement.normalPosition.Left, layout.WinPlacement.normalPosition.Bottom)))
                                {
                                    newLocation.X = scrRect.Right - layout.WinPlacement.normalPosition.Width;
                                    newLocation.Y = scrRect.Top;
                                }
                                else if (scrRect.Contains(new Point(layout.WinPlacement.normalPosition.Right, layout.WinPlacement.normalPosition.Top)))
                                {
                                    newLocation.X = scrRect.Left;
                                    newLocation.Y = scrRect.Bottom - layout.WinPlacement.normalPosition.Height;
                                }
                                else
                                {
                                    // With no corner on the screen, the window is centered on each
                                    // axis, or pinned to the left and top edges when it is larger
                                    // than the screen. For example a 1920 px wide screen and an
                                    // 800 px window give X = 560.
                                    if (scrRect.Width < layout.WinPlacement.normalPosition.Width)
                                    {
                                        newLocation.X = scrRect.Left;
                                    }
                                    else
                                    {
                                        newLocation.X = scrRect.Left + (scrRect.Width / 2) - (layout.WinPlacement.normalPosition.Width / 2);
                                    }
                                    if (scrRect.Height < layout.WinPlacement.normalPosition.Height)
                                    {
                                        newLocation.Y = scrRect.Top;
                                    }
                                    else
                                    {
                                        newLocation.Y = scrRect.Top + (scrRect.Height / 2) - (layout.WinPlacement.normalPosition.Height / 2);
                                    }
                                }
                            }
                            if (GetType() == typeof(NewsWindow))
                            {
                                if (MTLogging.Level(10)) Trace.WriteLine($"LOCATIONDEBUG ForceOnScreen 1: normalPosition={_layoutParams.WinPlacement.normalPosition} MOVE TO: {newLocation}");
                            }
                            layout.WinPlacement.normalPosition.MoveTo(newLocation);
                        }
                        else
                        {
                            if (MTLogging.Level(10)) Trace.WriteLine($"ForceOnScreen for {this.GetType().Name} - NO ALTERNATE SCREEN FOUND  Text={SafeText}", "~INF~");
                            doSet = false;
                        }
                    }
                    else
                    {

                        // The rectangle is visible, but the window is still checked at its
                        // position plus the probe offset. If that point is off every screen, the
                        // location is only moved down and right, up to the top and left edges of
                        // the screen it is on.
                        Point whereWePlan2Be = layout.WinPlacement.normalPosition.Location;
                        whereWePlan2Be.Y = whereWePlan2Be.Y + moveY;
                        whereWePlan2Be.X = whereWePlan2Be.X + moveX;
                        if (!WinAPI.IsVisibleOnAnyScreen(whereWePlan2Be))
                        {
                            Screen scr = Screen.FromPoint(layout.WinPlacement.normalPosition.Location);
                            Rectangle scrRect = scr.WorkingArea;
                            if (scr.WorkingArea.Top != scr.Bounds.Top)
                                scrRect.Y = scrRect.Y - (scr.WorkingArea.Y - scr.Bounds.Y);

                            POINT newLocation = layout.WinPlacement.normalPosition.LOCATION;
                            if (newLocation.Y < scrRect.Top)
                            {
                                newLocation.Y = scrRect.Top;
                            }
                            if (newLocation.X < scrRect.Left)
                            {
                                newLocation.X = scrRect.Left;
                            }
                            if (GetType() == typeof(NewsWindow))
                            {
                                if (MTLogging.Level(10)) Trace.WriteLine($"LOCATIONDEBUG ForceOnScreen 2: normalPosition={_layoutParams.WinPlacement.normalPosition} MOVE TO: {newLocation}");
                            }
                            layout.WinPlacement.normalPosition.MoveTo(newLocation);
                        }
                    }

                    // doSet is cleared only when no screen is found; otherwise the layout's raw
                    // placement is written back to the window.
                    if (doSet)
                    {
                        if (GetType() == typeof(NewsWindow))
                        {
                            if (MTLogging.Level(10)) Trace.WriteLine($"LOCATIONDEBUG ForceOnScreen 3.1: Location={Location}, normalPosition={_layoutParams.WinPlacement.normalPosition} RAW: {layout.WinPlacementRaw.normalPosition}");
                        }
                        WinAPI.SetPlacement(SafeHandle, layout.WinPlacementRaw);
                        if (GetType() == typeof(NewsWindow))
                        {
                            if (MTLogging.Level(10)) Trace.WriteLine($"LOCATIONDEBUG ForceOnScreen 3.2: Location={Location}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MTBaseWindow ({GetType()}, {Symbol}) ForceOnScreen - error loading form settings: {ex.CleanStackTrace()}", "~ERR~");
            }
            return false;
        }
        #endregion Window Method Overrides
        #endregion Methods

        #region Properties and Indexers
        /// <summary>
        /// Height kept for when the window returns to Normal state; UpdateLocationFromLayout sets
        /// it while the window is not Normal. It is hidden from the designer and from designer
        /// serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int targetHeight
        {
            get { return _targetHeight; }
            set
            {
                if (_targetHeight == value) return;
                _targetHeight = value;
            }
        }

        #endregion Properties and Indexers

        /// <summary>
        /// Shows the ribbon's minimize-all button.
        /// </summary>
        protected void AddMinimizeAllButton()
        {
            ribBtMinAll.Visible = true;
        }

        /// <summary>
        /// Removes the volume subscription on each streamer the app lists, then cancels any
        /// backfill this window still has in progress.
        /// </summary>
        public void CancelAllBackfills()
        {
            List<Streamer.Streamer> streamerList = MTSettings.CurrentApp.StreamSys.GetStreamerList();

            if (streamerList != null)
            {
                foreach (var streamer in streamerList)
                {
                    try
                    {
                        streamer.RemoveSubscriptions(StreamerSymbolSubTypeFlags.Volume);
                    }
                    catch (ArgumentNullException)
                    {
                        //Intentional eat.  We put this in so we didn't have to create some wierd list of stream id to iterate over. 
                    }
                }
            }

            // This runs even when there is no streamer list, so active backfills are cancelled
            // either way.
            CancelActiveBackfills();
        }

        /// <summary>
        /// Takes a copy of BackfillingSymbols under its lock and returns early when it is empty.
        /// Cancellation then runs on the copy, outside the lock, so the shared set can change while
        /// CancelBackfills works.
        /// </summary>
        protected void CancelActiveBackfills()
        {
            List<string> backillingSymbols = new List<string>();
            lock (BackfillingSymbols)
            {
                if (BackfillingSymbols.Count == 0)
                    return;

                foreach (string backfillingSymbol in BackfillingSymbols)
                {
                    backillingSymbols.Add(backfillingSymbol);
                }
            }
            ActiveBackfillManager.Current.CancelBackfills(backillingSymbols);
        }
    }
}
