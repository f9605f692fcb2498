/*
 * Draws and caches small round LED bitmaps: red, yellow, inactive gray and a green active lamp
 * with several brightness steps. Each cached image is built on first request by MakeLED at the
 * current canvas and image sizes, under one lock so concurrent callers share a single instance.
 * Changing CanvasSize, ImageSize or NumLevels clamps the value and calls Reset, which drops every
 * cached image so the next request redraws at the new settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
    public class StatusLED
    {
        /// <summary>
        /// Defaults give a 16-pixel square canvas, a 12-pixel lamp and six active levels, numbered
        /// 0 to 5.
        /// </summary>
        private int _canvasSize = 16;
        private int _imageSize = 12;
        private int _numLevels = 6;

        private Image redLED = null;
        private Image yellowLED = null;
        private Image inactiveLED = null;
        private Image[] activeLED = null;

        private object syncLock = new object();

        #region Constructors

        public StatusLED()
        {
        }
        public StatusLED(int canvasSize)
        {
            CanvasSize = canvasSize;
        }

        #endregion Constructors

        #region Public Properties
        public int CanvasSize
        {
            get
            {
                return _canvasSize;
            }
            set
            {
                if (_canvasSize != value)
                {
                    // Clamped to 4 through 200 before the cache is cleared.
                    _canvasSize = Math.Max(4, Math.Min(200, value));
                    Reset();
                }
            }
        }

        public int ImageSize
        {
            get
            {
                return _imageSize;
            }
            set
            {
                if (_imageSize != value)
                {
                    // Clamped to 0 through 200 here; MakeLED further caps it at three pixels under
                    // the canvas size.
                    _imageSize = Math.Max(0, Math.Min(200, value));
                    Reset();
                }
            }
        }
 
        public int NumLevels
        {
            get
            {
                return _numLevels;
            }
            set
            {
                if (_numLevels != value)
                {
                    // Clamped to 1 through 20; the active image array takes this length when it is
                    // next created.
                    _numLevels = Math.Max(1, Math.Min(20, value));
                    Reset();
                }
            }
        }

        public int MaxLevel
        {
            get { return _numLevels - 1; }
        }

        /// <summary>
        /// Fixed layout: index 0 is null, 1 red, 2 yellow, 3 inactive, then active levels from 0 up
        /// to MaxLevel - 1; with six levels that is levels 0 to 4 and nine entries.
        /// </summary>
        public Image[] ReturnAllImages()
        {
            List<Image> L = new List<Image>();
            L.Add(null);
            L.Add(Red);
            L.Add(Yellow);
            L.Add(Inactive);
            for (int i = 0; i < MaxLevel; i++)
                L.Add(GetImage(StatusLEDType.Active, i));

            return L.ToArray();
        }

#endregion Public Properties
#region Pubic Methods

        public Image GetImage(StatusLEDType ledType, int fadeLevel)
        {
            switch (ledType)
            {
                case StatusLEDType.Red:
                    return Red;
                case StatusLEDType.Yellow:
                    return Yellow;
                case StatusLEDType.Inactive:
                    return Inactive;
                case StatusLEDType.Active:
                    return GetActive(fadeLevel);
                default:
                    return null;
            }
        }
        public Image Red
        {
            get
            {
                // Built once under the lock and shared, so every caller gets the same Image
                // instance until Reset.
                lock (syncLock)
                {
                    if (redLED == null)
                    {
                        redLED = MakeLED(Color.Pink, Color.Red, 1.0, CanvasSize, ImageSize);
                    }
                    return redLED;
                }
            }
        }

        public Image Yellow
        {
            get
            {
                lock (syncLock)
                {
                    if (yellowLED == null)
                    {
                        yellowLED = MakeLED(Color.LightYellow, Color.Yellow, 1.0, CanvasSize, ImageSize);
                    }
                    return yellowLED;
                }
            }
        }

        public Image Inactive        
        {
            get
            {
                lock (syncLock)
                {
                    if (inactiveLED == null)
                    {
                        inactiveLED = MakeLED(Color.LightGray, Color.Gray, 0.0, CanvasSize, ImageSize);
                    }
                    return inactiveLED;
                }
            }
        }
    
        public Image GetActive(int fadeLevel)
        {
            // Out-of-range levels are clamped rather than rejected: -3 gives level 0 and 99 gives
            // MaxLevel.
            fadeLevel = Math.Max(0, Math.Min(MaxLevel, fadeLevel));

            lock (syncLock)
            {
                if (activeLED == null)
                {
                    activeLED = new Image[NumLevels];
                }
                if (activeLED[fadeLevel] == null)
                {
                    // Fade fraction is level over MaxLevel: with six levels, level 2 gives 2 / 5 =
                    // 0.4, and MaxLevel itself gives 1.0.
                    activeLED[fadeLevel] = MakeLED(Color.Lime, Color.Green, (double)fadeLevel / (double)MaxLevel, CanvasSize, ImageSize);
                }
                return activeLED[fadeLevel];
            }
        }
    


        public void Reset()
        {
            // Cached images are only dereferenced, not disposed, so callers holding an earlier
            // image can keep using it.
            lock (syncLock)
            {
                redLED = null;
                yellowLED = null;
                inactiveLED = null;
                activeLED = null;
            }
        }

        #endregion Public Methods

        #region Static Helpers

        public static Image MakeLED(Color brightColor, Color darkColor, double fadeLevel, int canvasSize, int imageSize = 0)
        {
            // Keeps at least a three-pixel margin: on a 16-pixel canvas any image size above 13
            // becomes 13.
            if (imageSize > canvasSize - 3)
                imageSize = canvasSize - 3;

            float imgW = imageSize;
            float imgH = imageSize;
            // Integer division centres the lamp and truncates odd remainders: canvas 16 and image
            // 12 give offset 2; imgY, 12 / 11 ≈ 1.09, sets the outline width and the inset, so
            // imgInset ≈ 2 + 0.44 = 2.44.
            float imgX = (canvasSize - imageSize) / 2;
            float imgY = (imageSize / 11.0f);
            float imgInset = imgX + (imgY * 0.4f);

            Bitmap bmp = new Bitmap(canvasSize, canvasSize);
            Color activeColor = brightColor.Fade(darkColor, fadeLevel);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                // A transparent bright color skips the fill layers (offset gray shadow, faded
                // body, small highlight), leaving only the black outline.
                if (brightColor != Color.Transparent)
                {
                    g.FillEllipse(Paintbox.Brush(Color.Gray), imgX + (imgW * 0.25f), imgX + (imgH * 0.25f), imgW * 0.75f, imgH * 0.75f);
                    g.FillEllipse(Paintbox.Brush(activeColor), imgInset, imgInset, imgW - (2 * imgY), imgH - (2 * imgY));
                    g.FillEllipse(Paintbox.Brush(brightColor), imgInset + (imgY * 1.5f), imgInset + (imgY * 1.5f), 3 * imgY, 3 * imgY);
                }
                using (Pen imgPen = new Pen(Color.Black, imgY))
                {
                    g.DrawEllipse(imgPen, imgInset, imgInset, imgW - (2 * imgY), imgH - (2 * imgY));
                }
            }

            // The caller owns the returned bitmap.
            return bmp;
        }
        #endregion Static Helpers
    }    
}
