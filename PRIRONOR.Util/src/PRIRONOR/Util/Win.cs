using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Management;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;

namespace PRIRONOR.Util
{
  static public class Win
  {
    /// <summary>
    /// The number of pixels of thickness of the shadow around the right and left sides of certain Windows Forms.
    /// </summary>
    /// <remarks>
    /// For Windows 10 this is normally 7 but can vary if we are scaled physically.
    /// </remarks>
    static public int WinShadowOffsetX { get { return _winShadowOffsetX; } set { _winShadowOffsetX = value; } }

    /// <summary>
    /// The number of pixels of thickness of the shadow around the top of certain Windows Forms.
    /// </summary>
    /// <remarks>
    /// For Windows 10 this is normally 0.
    /// </remarks>
    static public int WinShadowOffsetTop { get { return _winShadowOffsetTop; } set { _winShadowOffsetTop = value; } }

    /// <summary>
    /// The number of pixels of thickness of the shadow around the bottom of certain Windows Forms.
    /// </summary>
    /// <remarks>
    /// For Windows 10 this is normally 8 but can vary if we are scaled physically.
    /// </remarks>
    static public int WinShadowOffsetBottom { get { return _winShadowOffsetBottom; } set { _winShadowOffsetBottom = value; } }

    /// <summary>
    /// All offsets start at 0, so the rectangle methods leave rectangles unchanged until the
    /// offsets are computed or set.
    /// </summary>
    static private int _winShadowOffsetX = 0;
    static private int _winShadowOffsetTop = 0;
    static private int _winShadowOffsetBottom = 0;

    /// <summary>
    /// Whether or not to enable offset calculations using the class variables and methods.
    /// </summary>
    /// <remarks>
    /// If true any calls to <see cref="WinShadowGetOffsetRect(Rectangle, bool)"/> etc will perform offset calculations.
    /// </remarks>
    static public bool EnableOffsets { get; set; } = true;

    /// <summary>
    /// Whether or not the display is themed i.e. the colors are normal. 
    /// </summary>
    /// <remarks>
    /// When set to <see langword="true"/> the shadow offsets are marked as -1;
    /// when set to <see langword="false"/> the non-themed offsets are used, with no offset at the top.
    /// </remarks>
    static public bool UseThemedOffsets
    {
      get
      { return _useThemedOffsets; }
      set
      {
        _useThemedOffsets = value;
        // Setting this to true after the offsets were computed leaves _winShadowOffsetsSet true,
        // so the -1 values stay in place until WinShadowResetOffsets runs.
        if (_useThemedOffsets)
        {
          // we are on a normal screen so indicate we want to use offsets
          _winShadowOffsetX = -1;
          _winShadowOffsetTop = -1;
          _winShadowOffsetBottom = -1;
        }
        else
        {
          // This restores the last computed non-theme values, which are 0 if WinShadowSetOffsets
          // has not yet succeeded.
          _winShadowOffsetX = _winNonThemeOffsetX;
          _winShadowOffsetTop = 0;
          _winShadowOffsetBottom = _winNonThemeOffsetY;
        }
      }
    }
    static private bool _useThemedOffsets = false;

    /// <summary>
    /// Determines offsets to use for shadow on forms.
    /// </summary>
    /// <remarks>
    /// You should not need to access this method. It is called automatically.
    /// </remarks>
    /// <param name="form">The form to check. We need access to its <see cref="Form.CreateGraphics()"/> object so we can look at its DPI.</param>
    static public void WinShadowSetOffsets(Form form)
    {
      // Only the first successful call computes offsets. Later calls do nothing until
      // WinShadowResetOffsets clears the flag, so a DPI change is not picked up automatically.
      if (_winShadowOffsetsSet)
      {
        // do nothing
      }
      else
      {
        // Below major version 10 no DPI check is made. The offsets then take whatever
        // _winNonThemeOffsetX and _winNonThemeOffsetY currently hold, which is 0 unless set
        // earlier.
        if (OSInfo.MajorVersion >= 10)
        {
          // Without a form there is no Graphics from which to read DPI, so the flag stays unset
          // and a later call with a form can still compute the offsets.
          if (form == null)
          {
            // Can't do a special check at this time.
            // Just return and don't mark _winShadowOffsetsSet so we will attempt again later.
            return;
          }
          else
          {
            // This is the standard shadow thickness under a non-scaled Windows 10 display (96 DPI).
            _winNonThemeOffsetX = 7;
            _winNonThemeOffsetY = 8;

            using (System.Drawing.Graphics graphics = form.CreateGraphics())
            {
              // Fractional DPI values are truncated before the switch, so 105.6 is handled as 105
              // and falls to the default case.
              int dpiX = (int)graphics.DpiX;
              int dpiY = (int)graphics.DpiY;
              switch (dpiX)
              {
                case 96:
                  // The default value, 7
                  break;
                case 120:
                  _winNonThemeOffsetX = 9;
                  break;
                case 144:
                  _winNonThemeOffsetX = 10;
                  break;
                case 192:
                  _winNonThemeOffsetX = 14;
                  break;
                default:
                  // Hopefully anything else munges out as (int)(Math.Round(7.0 * dpi / 96.0 - 0.01)) e.g. DPI of 110% marks out to ~8
                  _winNonThemeOffsetX = (int)System.Math.Round((7.0) * dpiX / 96.0 - 0.01);
                  break;
              }
              switch (dpiY)
              {
                case 96:
                  // The default value, 8
                  break;
                case 120:
                  _winNonThemeOffsetY = 9;
                  break;
                case 144:
                  _winNonThemeOffsetY = 10;
                  break;
                case 192:
                  _winNonThemeOffsetY = 14;
                  break;
                default:
                  // Hopefully anything else munges out as (int)(Math.Round(8.0 * dpi / 96.0 - 0.01)) e.g. DPI of 110% marks out to ~9
                  _winNonThemeOffsetY = (int)(System.Math.Round((8.0) * dpiY / 96.0 - 0.01));
                  break;
              }
            }
          }
        }

        // The top offset is not assigned here and keeps its current value.
        _winShadowOffsetX = _winNonThemeOffsetX;
        _winShadowOffsetBottom = _winNonThemeOffsetY;
        _winShadowOffsetsSet = true;
      }
    }

    /// <summary>
    /// Sets <see cref="_winShadowOffsetX"/>, <see cref="_winShadowOffsetTop"/>, and <see cref="_winShadowOffsetBottom"/> to zero;
    /// </summary>
    /// <remarks>Can be used for disabling the class variables. You should not need to access this method.</remarks>
    static public void WinShadowClearOffsets()
    {
      _winNonThemeOffsetX = 0;
      _winNonThemeOffsetY = 0;
      _winShadowOffsetX = 0;
      _winShadowOffsetTop = 0;
      _winShadowOffsetBottom = 0;
      // The flag is marked as set so that WinShadowSetOffsets will not overwrite the zeros. Only
      // WinShadowResetOffsets allows a recalculation.
      _winShadowOffsetsSet = true;
    }

    /// <summary>
    /// Forces the class variables to reset so they will be calculated again.
    /// </summary>
    /// <param name="form">The form to check. We need access to its <see cref="Form.CreateGraphics()"/> object so we can look at its DPI.</param>
    static public void WinShadowResetOffsets(Form form)
    {
      // Set variables _winNonThemeOffsetX, _winNonThemeOffsetY, _winShadowOffsetX, _winShadowOffsetTop, and _winShadowOffsetBottom to zero.
      _winNonThemeOffsetX = 0;
      _winNonThemeOffsetY = 0;
      _winShadowOffsetX = 0;
      _winShadowOffsetTop = 0;
      _winShadowOffsetBottom = 0;
      _winShadowOffsetsSet = false;
      // If this is Windows 10 or later and the form is null, the offsets stay at zero and remain
      // unmarked until a later call supplies a form.
      WinShadowSetOffsets(form);
    }

    static int _winNonThemeOffsetX = 0;
    static int _winNonThemeOffsetY = 0;
    static private bool _winShadowOffsetsSet = false;

    /// <summary>
    /// Gets a rectangle that has coordinates which consider the shadow under a form.
    /// </summary>
    /// <param name="value">The extent rectangle.</param>
    /// <param name="force">If true calculation will be performed even when <see cref="EnableOffsets"/> is false.</param>
    static public System.Drawing.Rectangle WinShadowGetOffsetRect(System.Drawing.Rectangle value, bool force = false)
    {
      System.Drawing.Rectangle result = value;
      // Both operands are plain bools, so the non-short-circuit | gives the same result as ||.
      if (EnableOffsets | force)
      {
        result.X = result.X + Win._winShadowOffsetX;
        result.Y = result.Y + Win._winShadowOffsetTop;
        // The width loses one X offset per side, and the height loses both the top and bottom
        // offsets. For example, with offsets 7, 0 and 8, the rectangle (0,0,100,100) becomes
        // (7,0,86,92).
        result.Width = result.Width - (Win._winShadowOffsetX * 2);
        result.Height = result.Height - Win._winShadowOffsetTop;
        result.Height = result.Height - Win._winShadowOffsetBottom;
      }
      return result;
    }

    /// <summary>
    /// Gets a rectangle that has coordinates which consider the shadow under a form.
    /// </summary>
    /// <param name="value">The extent rectangle.</param>
    /// <param name="force">If true calculation will be performed even when <see cref="EnableOffsets"/> is false.</param>
    static public RECT WinShadowGetOffsetRect(RECT value, bool force = false)
    { 
      RECT result = value;
      if (EnableOffsets | force)
      {
        // These edge adjustments match the Rectangle overload above. Right moves in by the X
        // offset, just as Width shrinks by twice that offset.
        result.Left += _winShadowOffsetX;
        result.Right -= _winShadowOffsetX;
        result.Top += _winShadowOffsetTop;
        result.Bottom -= _winShadowOffsetBottom;
      }
      return result;
    }

    /// <summary>
    /// Transforms a <paramref name="value"/> Rectangle without offset to one that has coordinates which consider the shadow under a form.
    /// </summary>
    /// <param name="value">The Rectangle to adjust if needed.</param>
    /// <param name="force">If true calculation will be performed even when <see cref="EnableOffsets"/> is false.</param>
    static public System.Drawing.Rectangle WinShadowGetNoOffsetRect(System.Drawing.Rectangle value, bool force = false)
    { 
      System.Drawing.Rectangle result = value;
      if (EnableOffsets | force)
      {
        // This reverses WinShadowGetOffsetRect exactly when the same offsets are in force. For
        // example, (7,0,86,92) becomes (0,0,100,100) again with offsets 7, 0 and 8.
        result.X = result.X - Win._winShadowOffsetX;
        result.Y = result.Y - Win._winShadowOffsetTop;
        result.Width = result.Width + (Win._winShadowOffsetX * 2);
        result.Height = result.Height + Win._winShadowOffsetBottom;
        result.Height = result.Height + Win._winShadowOffsetTop;
      }
      return result;
    }
    /// <summary>
    /// Transforms a <paramref name="value"/> RECT without offset to one that has coordinates which consider the shadow under a form.
    /// </summary>
    /// <param name="value">The RECT to adjust if needed.</param>
    /// <param name="force">If true calculation will be performed even when <see cref="EnableOffsets"/> is false.</param>
    static public RECT WinShadowGetNoOffsetRect(RECT value, bool force = false)
    { 
      RECT result = value;
      if (EnableOffsets | force)
      {
        // This is the inverse of the RECT overload of WinShadowGetOffsetRect. Each edge moves
        // outward by the amount that method moved it inward.
        result.Left -= _winShadowOffsetX;
        result.Right += _winShadowOffsetX;
        result.Top -= _winShadowOffsetTop;
        result.Bottom += _winShadowOffsetBottom;
      }
      return result;
    }
  }
}
