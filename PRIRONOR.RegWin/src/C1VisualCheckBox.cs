/*
 * A CheckBox subclass whose constructor and checked-change override only defer to the base
 * CheckBox.
 */
using System;
using System.Windows.Forms;
using PRIRONOR.Util;


namespace PRIRONOR.RegWin
{
    public class C1VisualCheckBox:CheckBox
    {

        public C1VisualCheckBox() : base()
        {

        }


        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
        }

    }
}
