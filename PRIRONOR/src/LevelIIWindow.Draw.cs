using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Level II drawing helpers: tick images, the order strips drawn over a market maker row,
    /// and the grid resize handler.
    /// </summary>
    public partial class LevelIIWindow
    {
        public bool IsL1Streamer
        {
            get
            {
                Streamer.Streamer curr = CurrentStreamer;
                return curr != null && curr.ScriptClass != null && curr.ScriptClass.Implements(typeof(PRIRONOR.RScriptBase.IL1StreamerScript));
            }
        }

        /// <summary>
        /// The key packs two tick directions: the high nibble picks the centre arrow and the low
        /// nibble the pair of side arrows. Images are cached per key until the cache is cleared.
        /// </summary>
        private Image GetTickImage(int ImageKey, int imageHeight)
        {
            Image tripimg = null;
            if (!_tickLookup.TryGetValue(ImageKey, out tripimg))
            {
                Image leftimg = null, rightimg = null, centimg = null;
                RScriptBase.TickChange center = (RScriptBase.TickChange)(ushort)(ImageKey >> 4);
                RScriptBase.TickChange sides = (RScriptBase.TickChange)(ushort)(ImageKey & 0x0f);
                switch (center)
                {
                    case RScriptBase.TickChange.Up:
                        centimg = MTUtil.GetTICKArrow(Color.Black, Color.Green, imageHeight, true);
                        break;
                    case RScriptBase.TickChange.Down:
                        centimg = MTUtil.GetTICKArrow(Color.Black, Color.Red, imageHeight, false);
                        break;
                    default:
                        // A transparent placeholder keeps the combined image the same width.
                        centimg = new Bitmap(MTUtil.GetTICKArrowWidth(imageHeight), 2);
                        using (Graphics tmpg = Graphics.FromImage(centimg)) tmpg.Clear(Color.Transparent);
                        break;
                }
                switch (sides)
                {
                    case RScriptBase.TickChange.Up:
                        leftimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Green, imageHeight, true);
                        rightimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Green, imageHeight, false);
                        break;
                    case RScriptBase.TickChange.Down:
                        leftimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Red, imageHeight, false);
                        rightimg = MTUtil.GetLeftRightArrow(Color.Black, Color.Red, imageHeight, true);
                        break;
                    default:
                        leftimg = new Bitmap(MTUtil.GetLeftRightArrowWidth(imageHeight), 2);
                        using (Graphics tmpg = Graphics.FromImage(leftimg)) tmpg.Clear(Color.Transparent);
                        rightimg = leftimg;
                        break;
                }
                tripimg = WinAPI.ImageCombine(new Image[] { leftimg, centimg, rightimg }, Color.Transparent, 0);
                _tickLookup.Add(ImageKey, tripimg);
            }
            return tripimg;
        }

        /// <summary>
        /// Width of the combined tick image: one centre arrow, two side arrows and two pixels.
        /// </summary>
        public int TickImageWidth
        {
            get
            {
                return MTUtil.GetTICKArrowWidth(RowImageHeight) + (2 * MTUtil.GetLeftRightArrowWidth(RowImageHeight)) + 2;
            }
        }

        /// <summary>
        /// Draws one of the account's orders as a strip over its market maker row: side, type,
        /// size and price on the row's colours (a filled order greyed), with a cancel box (x) at
        /// the outer end when the order can be cancelled or hidden and an info box (i) beside it.
        /// Returns the cancel and info boxes for hit testing; onBox is the row of boxes drawn
        /// (0: none, 1: info only, 2: cancel and info).
        /// </summary>
        private Tuple<Rectangle, Rectangle> DrawOrder(bool Bid, Graphics G, Rectangle R, bool Filled, bool Cancelable, double Price, double Size,
            OrderType Type, string MMID, Color Back, Color Fore, out int onBox)
        {
            Rectangle cancel = Rectangle.Empty;
            Rectangle info = Rectangle.Empty;
            onBox = 0;
            if (R.Width <= 0 || R.Height <= 0) return new Tuple<Rectangle, Rectangle>(cancel, info);

            Color back = Filled ? Back.Fade(Color.Gray, 0.5) : Back;
            using (SolidBrush br = new SolidBrush(back))
                G.FillRectangle(br, R);
            using (Pen pn = new Pen(Fore))
                G.DrawRectangle(pn, R.X, R.Y, R.Width - 1, R.Height - 1);

            int box = Math.Max(6, R.Height - 4);
            int top = R.Top + (R.Height - box) / 2;
            // The boxes sit at the strip's outer end: the left end for bids, the right for asks.
            int x = Bid ? R.Left + 2 : R.Right - 2 - box;
            if (Cancelable)
            {
                cancel = new Rectangle(x, top, box, box);
                x = Bid ? x + box + 2 : x - box - 2;
            }
            info = new Rectangle(x, top, box, box);
            onBox = Cancelable ? 2 : 1;

            using (Pen pn = new Pen(Fore, 1))
            {
                if (!cancel.IsEmpty)
                {
                    G.DrawRectangle(pn, cancel);
                    G.DrawLine(pn, cancel.Left + 2, cancel.Top + 2, cancel.Right - 2, cancel.Bottom - 2);
                    G.DrawLine(pn, cancel.Left + 2, cancel.Bottom - 2, cancel.Right - 2, cancel.Top + 2);
                }
                G.DrawRectangle(pn, info);
                G.DrawLine(pn, info.Left + info.Width / 2, info.Top + 3, info.Left + info.Width / 2, info.Bottom - 2);
                G.DrawLine(pn, info.Left + info.Width / 2, info.Top + 1, info.Left + info.Width / 2, info.Top + 2);
            }

            string text = string.Format("{0} {1} {2} @ {3}", Bid ? "BUY" : "SELL", Type == OrderType.None ? MMID : Type.ToString(),
                QuoteColumnManager.MTCDecimalFormat(Size, SizeFormat, IsCryptoCurrency, 1),
                Price.ToString(PriceFormat ?? MTSettings.PriceFormat, MiscUtil.AppCulture));
            Rectangle textRect = Bid
                ? new Rectangle(x + box + 2, R.Top, R.Right - (x + box + 2), R.Height)
                : new Rectangle(R.Left, R.Top, x - 2 - R.Left, R.Height);
            TextRenderer.DrawText(G, text, Grid.Font, textRect, Fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | (Bid ? TextFormatFlags.Left : TextFormatFlags.Right));

            return new Tuple<Rectangle, Rectangle>(cancel, info);
        }

        private void Grid_Resize(object sender, EventArgs e)
        {
            // Sizing waits until the form is loaded and has its columns.
            if (!IsLoaded || !IsHandleCreated || IsMinimized || !_columnsPopulated) return;
            nextColResizeTTL = 0;
            ResizeAllGridColumns(false);
        }
    }
}
