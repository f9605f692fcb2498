/*
 * Makes a label look and act like a bordered button that takes HoverColor as its background while
 * the mouse is over it and returns to the saved background when the mouse leaves. The saved color
 * follows outside changes to BackColor, but not during a hover, so the hover color is never saved
 * as the normal one.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using C1.Win.C1Input;

namespace PRIRONOR.SettingsUI
{
    public class HotkeyButton : C1Label
    {

        public HotkeyButton():base()
        {
            MouseEnter += new EventHandler(HotKeyButton_MouseEnter);
            MouseLeave += new EventHandler(HotKeyButton_MouseLeave);
            BackColorChanged += new EventHandler(HotkeyButton_BackColorChanged);
            BorderStyle = BorderStyle.FixedSingle;
            BorderColor = ForeColor;
        }
        void HotkeyButton_BackColorChanged(object sender, EventArgs e)
        {
            // Skipped during a hover because MouseEnter's switch to HoverColor also raises this
            // event and would otherwise overwrite the saved normal color.
            if (!InHover) _Back = BackColor;
        }
        public Color HoverColor;
        bool _enabled = true;
        bool InHover = false;
        public bool Enabled
        {
            get { return _enabled; }
            set 
            {
                _enabled = value;
                // Both colors start as Color.Empty, so set them before changing Enabled.
                ForeColor = (Enabled) ? ButtonEnabledColor : ButtonDisabledColor; 
                BorderColor = ButtonEnabledColor;
            }
        }
        void HotKeyButton_MouseLeave(object sender, EventArgs e)
        {
            InHover = false;
            BackColor = _Back;
        }

        Color _back = Color.Empty;

        Color _Back
        {
            get { return _back; }
            set 
            {
                _back = value; 
            }
        }
        void HotKeyButton_MouseEnter(object sender, EventArgs e)
        {
            InHover = true;
            // Saved just before the switch so that MouseLeave can put it back.
            _Back = BackColor;
            BackColor = HoverColor;

        }



        public Color ButtonEnabledColor = Color.Empty;
        public Color ButtonDisabledColor = Color.Empty;
        public bool VisibleOnCaption = true;


        public bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }
    }
}
