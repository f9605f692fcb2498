using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// An enhanced Menu (or SubMenu) Item that displays the icon of its quick-share target. 
    /// </summary>
    public class ShareToolStripItem : ToolStripMenuItem
    {
        /// <summary>
        /// QuickShares: if this item is used to "quickshare", fill this 
        /// </summary>
        public ShareTypes QuickShare;

        /// <summary>
        /// Constructor for a menu item that also supports QuickShare (usually displayed as a submenu)
        /// </summary>
        public ShareToolStripItem() : base()
        {
        }                

        /// <summary>
        /// Hook to Paint Event to amend the QuickShares image to a default dropdown item
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base item is painted first so the icon is drawn on top of the standard menu text
            // and background.
            base.OnPaint(e);
            Graphics g = e.Graphics;      
            var img = ShareIcon(this.QuickShare);
            // Items with no quick share, or a share type that has no icon, keep the plain menu
            // look.
            if (img is null) return;
                // Places the icon 4 pixels in from the right edge of the clip area; when only part
                // of the item is repainted the clip is narrower than the item, so the position
                // follows the repainted region.
                var left = e.ClipRectangle.Right - 4 - img.Width;
                // Centers the icon vertically, e.g. a 16 pixel icon in a 22 pixel item gets top 11
                // - 8 = 3.
                var top =  (Height / 2) - (img.Height/2);  
                g.DrawImage(img, left, top);            
        }      

        /// <summary>
        /// Pick up the image to display based on selected Quick Share
        /// </summary>
        public Bitmap ShareIcon(ShareTypes sharetype)
        {
            // Any share type not listed here yields null, which OnPaint treats as "draw nothing".
            switch (sharetype)
            {
                case ShareTypes.Save_To_File: return Properties.Resources.SaveSmall;
                case ShareTypes.Copy_To_ClipBoard: return Properties.Resources.CopySmall;
                case ShareTypes.Email: return Properties.Resources.Email_small;
                case ShareTypes.SMS: return Properties.Resources.SMS_small_distinct;
                case ShareTypes.Tweet: return Properties.Resources.Twitter_small;
                case ShareTypes.Stocktwit: return Properties.Resources.StockTwits_small;
                case ShareTypes.Facebook: return Properties.Resources.FB_small;
                default: return null;
            }
        }
    }
}
