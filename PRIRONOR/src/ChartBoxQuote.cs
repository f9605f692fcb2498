/*
 * Builds a configurable quote box for a chart, listing the parent symbol's live fields as
 * label/value rows. PopulateMenu rebuilds the gear menu as one checkable item per optional row,
 * with the ChartBoxFlag held in each item's Tag and its check state read from Flags. DoBoxStrings
 * then reads the same Flags, using QuoteDefault when none are set, and appends one row per set
 * flag in a fixed order, counting up BoxStrings as it goes. Change rows also set a per-cell colour
 * in BoxCol by sign, and the ZVR row takes its colour from the parent's ZVR object.
 */
using C1.Win.C1Command;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public class ChartBoxQuote : ChartBoxBase
    {
        public ChartBoxQuote(ChartWindow _parent) : base(_parent)
        {
            BoxType = ChartDragItemType.QuoteBox;
            // Unlike the single-value boxes, this box has a gear menu, which PopulateMenu fills.
            HasGear = true;
        }

        public override void PopulateMenu()
        {
            // The window may already be closed or disposed, and rebuilding the menu then would
            // touch a dead parent.
            if (Parent.IsClosed || Parent.IsDisposed) { return; }
            // The items are cleared first so that each call rebuilds the list from the current
            // Flags instead of adding to it.
            Menu.Items.Clear();
            Menu.Tag = 1;

            ToolStripMenuItem item;

            item = new ToolStripMenuItem("Show Quote Time", null, MenuClick);
            // The menu text and the flag name differ for many items; the Tag decides which row is
            // toggled, so this pairing and the matching HasFlag check in DoBoxStrings must stay in
            // step.
            item.Tag = ChartBoxFlag.TraceRangePT;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceRangePT);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Last", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceOpen;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceOpen);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Bid", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceDate;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceDate);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Ask", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceTime;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceTime);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("BxA Size", null, MenuClick);
            item.Tag = ChartBoxFlag.TracePrice;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TracePrice);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Change", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteChange;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteChange);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Change%", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteChangePer;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteChangePer);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Change Open", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteChangeOp;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteChangeOp);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Change Open %", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteChangeOpPer;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteChangeOpPer);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Volume", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceClose;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceClose);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Open", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceHigh;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceHigh);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("High", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceLow;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceLow);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Low", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceVolume;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceVolume);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Day Range", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteDayRange;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteDayRange);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("52 Week High", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceValue;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceValue);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("52 Week Low", null, MenuClick);
            item.Tag = ChartBoxFlag.TraceRange;
            item.Checked = Flags.HasFlag(ChartBoxFlag.TraceRange);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("52 Week Range", null, MenuClick);
            item.Tag = ChartBoxFlag.Quote52wRange;
            item.Checked = Flags.HasFlag(ChartBoxFlag.Quote52wRange);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("Previous Close", null, MenuClick);
            item.Tag = ChartBoxFlag.QuotePrevClose;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuotePrevClose);
            Menu.Items.Add(item);

            item = new ToolStripMenuItem("ZVR", null, MenuClick);
            item.Tag = ChartBoxFlag.QuoteZVR;
            item.Checked = Flags.HasFlag(ChartBoxFlag.QuoteZVR);
            Menu.Items.Add(item);
        }

        protected override void DoBoxStrings()
        {
            try
            {
                // An empty flag set is replaced with QuoteDefault and stored, so a fresh box
                // always shows some rows.
                if (Flags == ChartBoxFlag.None) { Flags = ChartBoxFlag.QuoteDefault; }

                // Rows are appended from zero; each block writes its label at the current index
                // and then post-increments the index while writing the value.
                BoxStrings = 0;

                // Crypto symbols use their own price format, which every price row below passes on
                // to FormatLabel.
                string format = Parent.ChartData.Symbol.IsCryptoCurrency ? MTSettings.PriceCryptoFormat : MTSettings.PriceFormat;
                var StrFormat = format;

                if (Flags.HasFlag(ChartBoxFlag.TraceRangePT))
                {
                    BoxString[BoxStrings, 0] = "";
                    // The quote's UTC timestamp is converted by the parent to its display time
                    // before it is formatted.
                    BoxString[BoxStrings++, 1] = Parent.GetShowTimeFromUTC(Parent.ChartData.Symbol.TimeStamp).ToString(MTSettings.LongTimeFormat);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceOpen))
                {
                    BoxString[BoxStrings, 0] = "Lst:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Last, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceDate))
                {
                    BoxString[BoxStrings, 0] = "B:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Bid, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceTime))
                {
                    BoxString[BoxStrings, 0] = "A:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Ask, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TracePrice))
                {
                    BoxString[BoxStrings, 0] = "Sz:";
                    // Sizes use the first chart's value format and pass false where the price rows
                    // pass IsBTC, giving bid size "x" ask size.
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, false, Parent.ChartData.Symbol.BidSize, 1, Parent.Charts[0].ChartValueFormatString, true, false)
                        + "x" + ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, false, Parent.ChartData.Symbol.AskSize, 1, Parent.Charts[0].ChartValueFormatString, true, false);
                }
                // One "Ch:" row serves both the absolute and the percent flags, and either flag
                // alone is enough to show it.
                if (Flags.HasFlag(ChartBoxFlag.QuoteChange) || Flags.HasFlag(ChartBoxFlag.QuoteChangePer))
                {
                    BoxString[BoxStrings, 0] = "Ch:";
                    // The colour is reset first, because the BoxCol slot can still hold a colour
                    // from an earlier call that put a different row at this index.
                    BoxCol[BoxStrings, 1] = Color.Empty;
                    // A PrevClose of zero shows "-" and skips the division below.
                    if (Parent.ChartData.Symbol.PrevClose == 0) BoxString[BoxStrings++, 1] = "-";
                    else
                    {
                        var diff = Parent.ChartData.Symbol.Change;
                        // A negative change takes the Negative colour and a positive one takes
                        // Positive; exactly zero keeps the empty colour.
                        if (diff < 0) BoxCol[BoxStrings, 1] = Parent.ChartColors.Negative;
                        else if (diff > 0) BoxCol[BoxStrings, 1] = Parent.ChartColors.Positive;
                        string change = (Flags.HasFlag(ChartBoxFlag.QuoteChange)) ? ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC,
                            diff, 1, MTSettings.ChangeFormat, true) : "";
                        // The percentage is measured against the previous close; for example a
                        // Change of 1.5 with PrevClose 50 gives 100*1.5/50 = 3, shown as "3".
                        string changePer = (Flags.HasFlag(ChartBoxFlag.QuoteChangePer)) ? (100 * diff / Parent.ChartData.Symbol.PrevClose).ToString("0.##", MTSettings.AppCulture) : "";
                        string value = null;
                        // With only the percent flag the row is "3%", with only the absolute flag
                        // it is the change alone, and with both it is the change followed by "
                        // (3%)".
                        if (string.IsNullOrEmpty(change)) value = changePer + "%";
                        else if (string.IsNullOrEmpty(changePer)) value = change; else value = change + " (" + changePer + "%)";
                        BoxString[BoxStrings++, 1] = value;
                    }
                }
                if (Flags.HasFlag(ChartBoxFlag.QuoteChangeOp) || Flags.HasFlag(ChartBoxFlag.QuoteChangeOpPer))
                {
                    BoxCol[BoxStrings, 1] = Color.Empty;
                    BoxString[BoxStrings, 0] = "ChO:";
                    // Same guard as above, against dividing by an Open of zero.
                    if (Parent.ChartData.Symbol.Open == 0) BoxString[BoxStrings++, 1] = "-";
                    else
                    {
                        // Change since open is Last minus Open; for example Last 52 and Open 50
                        // gives 2, which is 4% of Open.
                        var diff = Parent.ChartData.Symbol.Last - Parent.ChartData.Symbol.Open;
                        if (diff < 0) BoxCol[BoxStrings, 1] = Parent.ChartColors.Negative;
                        else if (diff > 0) BoxCol[BoxStrings, 1] = Parent.ChartColors.Positive;
                        string change = (Flags.HasFlag(ChartBoxFlag.QuoteChangeOp)) ? ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC,
                            diff, 1, MTSettings.ChangeFormat, true) : "";
                        string changePer = (Flags.HasFlag(ChartBoxFlag.QuoteChangeOpPer)) ? (100 * diff / Parent.ChartData.Symbol.Open).ToString("0.##", MTSettings.AppCulture) : "";
                        string value = null;
                        if (string.IsNullOrEmpty(change)) value = changePer + "%";
                        else if (string.IsNullOrEmpty(changePer)) value = change; else value = change + "(" + changePer + "%)";
                        BoxString[BoxStrings++, 1] = value;
                    }
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceClose))
                {
                    BoxString[BoxStrings, 0] = "V:";
                    // Volume uses a digits-only custom format with no zero placeholder, so a
                    // volume of 0 formats as an empty string.
                    BoxString[BoxStrings++, 1] = Parent.ChartData.Symbol.Volume.ToString("###,###,###,###", MTSettings.AppCulture);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceHigh))
                {
                    BoxString[BoxStrings, 0] = "O:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Open, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceLow))
                {
                    BoxString[BoxStrings, 0] = "H:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.High, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceVolume))
                {
                    BoxString[BoxStrings, 0] = "L:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Low, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.QuoteDayRange))
                {
                    BoxString[BoxStrings, 0] = "Rng:";
                    // The day range is High minus Low, formatted like a price.
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.High - Parent.ChartData.Symbol.Low, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceValue))
                {
                    BoxString[BoxStrings, 0] = "H52:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.High52, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.TraceRange))
                {
                    BoxString[BoxStrings, 0] = "L52:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.Low52, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.Quote52wRange))
                {
                    BoxString[BoxStrings, 0] = "R52:";
                    // The 52-week range is High52 minus Low52.
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.High52 - Parent.ChartData.Symbol.Low52, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.QuotePrevClose))
                {
                    BoxString[BoxStrings, 0] = "PvC:";
                    BoxString[BoxStrings++, 1] = ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, Parent.ChartData.Symbol.PrevClose, 1, StrFormat, true);
                }
                if (Flags.HasFlag(ChartBoxFlag.QuoteZVR))
                {
                    string t = "";
                    if (Parent.ZVR != null) t = Parent.ZVR.ZVRNumDays.ToString();
                    // The label carries the ZVR day count when a ZVR object exists, such as
                    // "ZVR20: ".
                    BoxString[BoxStrings, 0] = "ZVR" + t + ": ";
                    double v = 0;
                    Color col = Color.Empty;
                    // The cell colour is cleared before the ZVR colour is read, so a missing ZVR
                    // leaves an empty colour.
                    BoxCol[BoxStrings, 1] = col;
                    if (Parent.ZVR != null) v = Parent.ZVR.ZVRValue;
                    if (Parent.ZVR != null) col = Parent.ZVR.ZVRColor;
                    if (Parent.ZVR != null) v = Parent.ZVR.ZVRValue;
                    BoxCol[BoxStrings, 1] = col;
                    // A zero or missing ZVR shows "---"; any other value is rounded to a whole
                    // percentage.
                    BoxString[BoxStrings++, 1] = v == 0 ? "---" : v.ToString("###,###,##0", MTSettings.AppCulture) + "%";
                }
                else BoxColor = Color.Empty;
            }
            catch (Exception ex)
            {
                // The failure is logged and shown to the user without being rethrown, so rows
                // written before the exception stay in place.
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Medium, Util.MTErrorObj.Actions.ShowToUser,
                    null, null, ex, string.Format("ChartBoxQuote.DoBoxStrings (should not be a big deal) EX: Symbol={0}  InstanceID={1}", Parent.Symbol, Parent.InstanceID));
            }
        }
    }
}
