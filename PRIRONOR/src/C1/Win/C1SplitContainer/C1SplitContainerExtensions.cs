/*
 * Pushes a C1Input visual style onto each C1Button inside a split container, descending through
 * nested containers by way of a recursive walk over each child in Controls.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using C1.Win.C1Input;
using C1.Win.C1SplitContainer;
using C1.Win.C1Ribbon;
using PRIRONOR;
using PRIRONOR.Util;
using PRIRONOR.Util;


namespace C1.Win.C1SplitContainer
{
    static class C1SplitContainerExtensions
    {
        public static void UpdateSplitControlsVisualStyle(this C1SplitContainer split, global::C1.Win.C1Input.VisualStyle value)
        {
            _updateSplitControlsVisualStyle(split, value);
        }

        public static void _updateSplitControlsVisualStyle(Control control, global::C1.Win.C1Input.VisualStyle value)
        {
            // Any exception during the walk is logged at high severity and swallowed, and buttons
            // already updated keep the new style.
            try
            {

                foreach (Control child in control.Controls)
                {
                    // Only the listed container types are descended into, so a button inside any
                    // other kind of control keeps its old style.
                    if (child is C1Button) { (child as C1Button).VisualStyle = value; }
                    else if (child is C1SplitContainer || child is C1SplitterPanel || child is C1RibbonForm || child is Panel || child is global::C1.Win.C1Sizer.C1Sizer)
                        _updateSplitControlsVisualStyle(child, value); // recurse
                }
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
        }
    }
}
