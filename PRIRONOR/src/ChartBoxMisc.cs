/*
 * Three read-only chart boxes each turn one value from their parent ChartWindow into label/value
 * rows (a pace percentage, a max-pain figure with its expiry date, and a ZVR percentage with a
 * colour). Each box sets its BoxType in its constructor and overrides DoBoxStrings, which sets the
 * row count BoxStrings and fills BoxString[row, 0] with a label and BoxString[row, 1] with a
 * value. Any exception while formatting is passed to MTError and not rethrown.
 */
using C1.Win.C1Command;
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using TTimer = System.Timers.Timer;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public class ChartBoxPace : ChartBoxBase
    {
        public ChartBoxPace(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.PaceBox;
            HasGear = false;
        }

        protected override void DoBoxStrings()
        {
            try
            {
                // One row with an empty label; for example a PaceValue of 1234.6 becomes "1,235%",
                // rounded to a whole number and grouped by AppCulture.
                BoxStrings = 1;
                BoxString[0, 0] = "";
                BoxString[0, 1] = Parent.PaceValue.ToString("###,##0", MTSettings.AppCulture) + "%";
            }
            catch (Exception ex)
            {
                // The error is logged and shown to the user, and any rows already written stay as
                // they are.
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Medium, Util.MTErrorObj.Actions.ShowToUser,
                    null, null, ex, string.Format("ChartBoxPace.DoBoxStrings (should not be a big deal) EX: Symbol={0}  InstanceID={1}", Parent.Symbol, Parent.InstanceID));
            }
        }
    }
    public class ChartBoxMaxPain : ChartBoxBase
    {
        public ChartBoxMaxPain(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.MaxPainBox;
            HasGear = false;
        }

        protected override void DoBoxStrings()
        {
            try
            {
                // Two rows is the default, and the sentinel -1 drops it to a single row.
                BoxStrings = 2;
                if(Parent.MaxPainValue==-1)
                {
                    BoxStrings = 1;
                    BoxString[0, 0] = "";
                    // A MaxPainValue of -1 is treated as having no option data, so only this
                    // message is shown.
                    BoxString[0, 1] = "No option data available";
                }
                else if (Parent.MaxPainValue == 0)
                {
                    BoxString[0, 0] = "Exp:";
                    // No format provider is passed here, so the month name follows the thread's
                    // current culture, not AppCulture.
                    BoxString[0, 1] = Parent.MaxPainDate.ToString("dd MMM yy");
                    BoxString[1, 0] = "...";
                    // A value of 0 is shown as still being computed; this format string has no
                    // digit placeholders, so it prints the literal word instead of the number.
                    BoxString[1, 1] = Parent.MaxPainValue.ToString("calculating", MTSettings.AppCulture);
                }
                else
                {
                    BoxString[0, 0] = "Exp:";
                    BoxString[0, 1] = Parent.MaxPainDate.ToString("dd MMM yy");
                    BoxString[1, 0] = "MaxP:";
                    // For example 1234.5 becomes "1,234.5" and 1234 becomes "1,234", since the
                    // optional decimals drop off.
                    BoxString[1, 1] = Parent.MaxPainValue.ToString("###,##0.##", MTSettings.AppCulture);
                }
            }
            catch (Exception ex)
            {
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Medium, Util.MTErrorObj.Actions.ShowToUser,
                    null, null, ex, string.Format("ChartBoxPace.DoBoxStrings (should not be a big deal) EX: BoxType={0} Symbol={1}  InstanceID={2}", BoxType, Parent.Symbol, Parent.InstanceID));
            }
        }
    }
    public class ChartBoxZVR : ChartBoxBase
    {
        public ChartBoxZVR(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.ZVRBox;
            HasGear = false;
        }
        protected override void DoBoxStrings()
        {
            try
            {
                BoxStrings = 1;

                // With a ZVR of 20 days the label reads "ZVR20: "; with no ZVR object it reads
                // "ZVR: ".
                string t = "";
                if (Parent.ZVR != null) t = Parent.ZVR.ZVRNumDays.ToString();
                BoxString[0, 0] = "ZVR" + t + ": ";

                double v = 0;
                Color col = Color.Empty;
                if (Parent.ZVR != null) v = Parent.ZVR.ZVRValue;
                if (Parent.ZVR != null) col = Parent.ZVR.ZVRColor;

                // A zero value, including the case where ZVR is null, shows "---" instead of "0%".
                BoxString[0, 1] = v == 0 ? "---" : v.ToString("###,##0", MTSettings.AppCulture) + "%";
                // The whole box takes the ZVR colour, or Color.Empty when there is no ZVR.
                BoxColor = col;
            }
            catch (Exception ex)
            {
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Medium, Util.MTErrorObj.Actions.ShowToUser,
                    null, null, ex, string.Format("ChartBoxZVR.DoBoxStrings (should not be a big deal) EX: Symbol={0}  InstanceID={1}", Parent.Symbol, Parent.InstanceID));
            }
        }
    }
}
