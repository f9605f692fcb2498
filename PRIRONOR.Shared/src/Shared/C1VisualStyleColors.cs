/*
 * Looks up fixed RGB colors by an integer visual style code and applies the label color to
 * controls. The colors cover form and ribbon backgrounds, text areas, labels, tabs, disabled text
 * and button states. Each getter casts the code to the private VisualStyle enum, numbered 1 to 7,
 * and switches on it. Any code outside that range falls through to Color.Empty, except in the two
 * button getters, which ignore the code. Several getters reuse other getters instead of repeating
 * values, and UpdateFormLabelColor walks a control tree to apply GetLabelForeColor's result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Shared
{
    public static class C1VisualStyleColors
    {
        /// <summary>
        /// Callers pass the raw integer because the enum is private. Numbering starts at 1, so
        /// Office2007Black is 1 and Windows7 is 7, and 0 matches no case. Casting an out-of-range
        /// int to an enum does not throw in C#, so the switches simply skip it.
        /// </summary>
        private enum VisualStyle
        {
            Office2007Black = 1,
            Office2007Blue,
            Office2007Silver,
            Office2010Black,
            Office2010Blue,
            Office2010Silver,
            Windows7
        }

        /// <summary>
        /// GetDefaultOuterColor and GetSelectedTabColor return this value for several styles, so
        /// editing a value here changes them too. Office2010Blue (5) and Windows7 (7) share
        /// (30,57,91). Office2007Black gives (70,70,70), the same RGB as GetFormBackColor for that
        /// style.
        /// </summary>
        public static Color GetDefaultInnerColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(70,70,70);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(21, 66, 139);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(76, 83, 92);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(30,57,91);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(59, 59, 59);	
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(30, 57, 91);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// Only Office2007Black (White) and Office2010Black (226 grey) have their own outer color.
        /// The other five styles return their inner color, so style 2 gives (21,66,139). An
        /// unlisted code gives Color.Empty without calling GetDefaultInnerColor.
        /// </summary>
        public static Color GetDefaultOuterColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(226, 226, 226);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
            }
            return cColor;
        }

        //TextBox default color
        public static Color GetDefaultTextBoxColor(int visualStyle)
        {
            // Black for the six Office styles and (19,37,64) for Windows7. GetLabelForeColor
            // returns this value for every style except 1 and 4.
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(19, 37, 64);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// The Office2007 styles 1 to 3 share (167,167,167). The Office2010 styles and Windows7
        /// each have their own grey or blue-grey.
        /// </summary>
        public static Color GetDisabledColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(167, 167, 167);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(167,167,167);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(167,167,167);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(109,109,109);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(135,146,159);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(152,152,152);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(141, 141, 141);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// Every style has its own value here, with no delegation, and Office2007Black uses White.
        /// </summary>
        public static Color GetGroupLabelColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(62, 106, 170);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(83, 84, 89);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(36,36,36);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(56, 78, 115);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(102, 109, 124);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(115, 131, 153);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// Styles 2, 3 and 5 return their inner color and styles 1 and 4 return Black. Styles 6 and
        /// 7 use fixed values equal to the inner colors of styles 3 and 2, so style 7 gives
        /// (21,66,139) rather than its own inner (30,57,91). Editing GetDefaultInnerColor changes
        /// only the delegated cases.
        /// </summary>
        public static Color GetSelectedTabColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.Black;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = C1VisualStyleColors.GetDefaultInnerColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(76, 83, 92);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(21, 66, 139);
                    break;
            }
            return cColor;
        }


        //TextArea colors
        public static Color GetTextAreaColor(int visualStyle)
        {
            // GetLabelForeColor also uses this value as the label text color for styles 1 and 4,
            // whose form backgrounds are the darker (70,70,70) and (139,139,139).
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(232, 232, 232);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(234, 242, 251);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(232, 234, 236);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(222, 222, 222);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(237, 245, 253);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(254, 254, 254);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(243, 247, 252);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// Office2010Blue returns the same (237,245,253) as its enabled text area, so enabled and
        /// disabled areas match in that style. Styles 6 and 7 share (250,250,250).
        /// </summary>
        public static Color GetTextAreaDisabledColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(239, 239, 239);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(239, 239, 239);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(176, 176, 176);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(237, 245, 253);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(250,250,250);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(250, 250, 250);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// White for all seven styles, so only an unlisted code differs, giving Color.Empty.
        /// </summary>
        public static Color GetTextAreaHotColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.White;
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.White;
                    break;
            }
            return cColor;
        }
        //Label default color
        public static Color GetLabelForeColor(int visualStyle)
        {
            // Reuses two other tables: styles 1 and 4 take GetTextAreaColor (232 and 222 greys),
            // and the rest take GetDefaultTextBoxColor. For example, style 7 yields (19,37,64) and
            // style 2 yields Black.
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = C1VisualStyleColors.GetTextAreaColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = C1VisualStyleColors.GetDefaultTextBoxColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = C1VisualStyleColors.GetDefaultTextBoxColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = C1VisualStyleColors.GetTextAreaColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = C1VisualStyleColors.GetDefaultTextBoxColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = C1VisualStyleColors.GetDefaultTextBoxColor(visualStyle);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = C1VisualStyleColors.GetDefaultTextBoxColor(visualStyle);
                    break;
            }
            return cColor;
        }

        //Sets the label color for the control on forms
        public static void UpdateFormLabelColor(int visualStyle, Control control)
        {
            // Walks the children recursively. A child is touched only when its BackColor equals
            // its parent's or is Transparent; any other child is skipped along with all its
            // descendants. Label, CheckBox, RadioButton and GroupBox children get the color, and
            // of these only GroupBox is descended into. Any other matching child, such as a Panel,
            // keeps its color but its children are visited. Color == compares named state as well
            // as ARGB, so a named color never equals the same value built with FromArgb.
            if (control == null || control.Controls == null)
                return;
            // Fetched again at each level of the recursion. An unlisted style yields Color.Empty,
            // which is assigned as is.
            Color cColor = C1VisualStyleColors.GetLabelForeColor(visualStyle);
            foreach (Object o in control.Controls)
            {
                Control ctrl = o as Control;
                if (ctrl != null)
                    if (ctrl.BackColor == control.BackColor || ctrl.BackColor == Color.Transparent)
                        if (ctrl is Label || ctrl is CheckBox || ctrl is RadioButton || ctrl is GroupBox)
                        {
                            ctrl.ForeColor = cColor;
                            if (ctrl is GroupBox)
                                C1VisualStyleColors.UpdateFormLabelColor(visualStyle, ctrl);

                        }
                        else
                            C1VisualStyleColors.UpdateFormLabelColor(visualStyle, ctrl);
            }
        }

        /// <summary>
        /// Overload with the arguments swapped. It sets the color on the given control only, with
        /// no walk through its children and no back color check.
        /// </summary>
        public static void UpdateFormLabelColor(Control control, int visualStyle)
        {
            if (control == null)
                return;
            Color cColor = C1VisualStyleColors.GetLabelForeColor(visualStyle);
            control.ForeColor = cColor;
        }

        /// <summary>
        /// Form background per style. For Office2007Black it equals that style's inner color
        /// (70,70,70), and an unlisted code gives Color.Empty.
        /// </summary>
        public static Color GetFormBackColor(int visualStyle)
        {
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(70,70,70);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(164,195,235);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(170,174,181);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(139,139,139);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(207,221,238);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(233, 237, 241);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(216, 225, 238);
                    break;
            }
            return cColor;
        }

        //C1Ribbon default color
        public static Color GetRibbonBackColor(int visualStyle)
        {
            // Office2010Silver is built from ARGB as (255,255,255). It has the same channels as
            // Color.White but does not compare equal to it with ==.
            Color cColor = Color.Empty;
            switch ((VisualStyle)visualStyle)
            {
                case C1VisualStyleColors.VisualStyle.Office2007Black:
                    cColor = Color.FromArgb(200, 205, 211);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Blue:
                    cColor = Color.FromArgb(203, 218, 238);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2007Silver:
                    cColor = Color.FromArgb(221, 226, 232);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Black:
                    cColor = Color.FromArgb(183,183,183);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Blue:
                    cColor = Color.FromArgb(223, 235, 247);
                    break;
                case C1VisualStyleColors.VisualStyle.Office2010Silver:
                    cColor = Color.FromArgb(255,255,255);
                    break;
                case C1VisualStyleColors.VisualStyle.Windows7:
                    cColor = Color.FromArgb(227, 238, 249);
                    break;
            }
            return cColor;
        }

        /// <summary>
        /// The parameter is not read, so every code, including those outside 1 to 7, gets
        /// (255,224,114) instead of Color.Empty.
        /// </summary>
        public static Color GetButtonDownColor(int visualStyle)
        {
            Color cColor = Color.FromArgb(255, 224, 114);
            return cColor;
        }

        /// <summary>
        /// Like GetButtonDownColor, it returns a fixed (236,211,129) for any code.
        /// </summary>
        public static Color GetButtonOverColor(int visualStyle)
        {
            Color cColor = Color.FromArgb(236, 211, 129);
            return cColor;
        }
    }
}
