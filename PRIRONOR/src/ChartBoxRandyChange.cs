/*
 * Shows the change between the last two historical closing prices as a formatted amount and a
 * percentage, with a "U" or "D" label and a colour for the direction.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public class ChartBoxRandyChange : ChartBoxBase
    {
        public ChartBoxRandyChange(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.RandyChangeBox;
            HasGear = false;
        }

        private long PrevT = 0;
        private long PrevD = 0;

        protected override void DoBoxStrings()
        {
            try
            {
                float delta = Parent.ChartData.LastHistQuote.Close - Parent.ChartData.PrevHistQuote.Close;
                // A previous close of 100 and a last close of 102 give a delta of 2 and a percent
                // of 2, shown as "(2%)".
                float percent = 100 * delta / Parent.ChartData.PrevHistQuote.Close;

                BoxStrings = 1;
                BoxString[0, 0] = delta >= 0 ? "U" : "D";
                BoxString[0, 1] = (
                    ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, delta, 1, Parent.Charts[0].ChartValueFormatString)
                    + " (" + percent.ToString("###0.##") + "%)"
                    );
                // The colour test is strict, so a zero delta is labelled "U" but drawn red.
                BoxColor = (delta > 0) ? Color.Lime : Color.Red;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"ChartBoxCountdown.DoBoxStrings (should not be a big deal) EX: Symbol={Parent.Symbol}  InstanceID={Parent.InstanceID}");
            }
        }
    }
}
