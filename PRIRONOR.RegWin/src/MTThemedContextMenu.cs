using System.Windows.Forms;
using System.ComponentModel;
using C1.Win.C1Ribbon;

namespace PRIRONOR.RegWin
{
    /// <summary>
    /// Context menu whose renderer follows the application visual style.
    /// </summary>
    public class MTThemedContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// Starts at Office2007Blue, so SkinIt sets nothing while the application style is still
        /// that value.
        /// </summary>
        public VisualStyle LastStyle = VisualStyle.Office2007Blue;

        public MTThemedContextMenu(IContainer container)
            : base(container)
        {
            SkinIt();
        }

        public MTThemedContextMenu()
        {
            SkinIt();
        }

        /// <summary>
        /// Only changes the renderer when the application style has changed since the last call;
        /// returns this so calls can be chained.
        /// </summary>
        public MTThemedContextMenu SkinIt()
        {
            if (LastStyle != MTRibbonForm.AppVisualStyle)
            {
                if(MTRibbonForm.IsATheme)
                    this.Renderer = new MTThemes.MTToolStripRenderer(new MTThemes.CustomMenuColors(MTRibbonForm.AppVisualStyle), MTRibbonForm.AppVisualStyle);
                else
                    this.Renderer = null;   // set to null in case previous embed had a theme and the new embed uses a C1 style // must be same as default else ToolStrip (menu) flickering on paint is only workaround
                LastStyle = MTRibbonForm.AppVisualStyle;
            }

            return this;
        }
    }
}
