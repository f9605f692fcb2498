/*
 * Packages a mouse click on a chart capsule for the delegate's handlers: capsule, button, area and
 * point are set once in the constructor, and typed accessors expose the capsule as its subtype.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>Handles a click (or double click) on a chart's trade or position capsule.</summary>
    public delegate void CapsuleRightClickEventHandler(object sender, CapsuleClickArgs e);

    public class CapsuleClickArgs : EventArgs
    {
        public CapsuleClickArgs(ChartTradingCapsule capsule, MouseButtons button, TradeCapsuleArea clickArea, Point location)
        {
            Capsule = capsule;
            Button = button;
            ClickArea = clickArea;
            Location = location;
        }


        public ChartTradingCapsule Capsule { get; private set; }
        /// <summary>
        /// Both typed accessors use as, so whichever does not match the capsule's runtime type
        /// returns null.
        /// </summary>
        public TradeCapsule TCapsule { get { return Capsule as TradeCapsule; } }
        public PosCapsule PCapsule { get { return Capsule as PosCapsule; } }

        public MouseButtons Button { get; private set; }

        public TradeCapsuleArea ClickArea { get; private set; }

        public Point Location { get; private set; }

        public bool Handled { get; set; } = false;
    }
}
