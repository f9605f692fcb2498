/*
 * Draws an open-interest overlay (the "interest tree") in a strip at the right edge of the main
 * chart, and builds the context menu that picks which option expirations feed it. The same partial
 * class also holds helpers that decide whether charted paintbar indicators must be rebuilt. For
 * the overlay, the paint pass fills InterestTreeTouch and InterestTreeNumRect with hit regions,
 * and reads InterestTreeHighlighted to choose which strike gets text labels. InterestTreeDates
 * holds the current selection: the menu reads it to set check marks, the click handler rewrites
 * it, and the handler then reloads the option chain. For paintbars, serialized indicator
 * descriptions become ChartIndicator objects, and changes to the available paintbar list trigger a
 * chart reload on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using System.Xml.Serialization;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.RScriptBase;
using C1.Win.C1InputPanel;
using PRIRONOR.RScriptBase;
using RectangleF = System.Drawing.RectangleF;
using Newtonsoft.Json.Linq;
using Steema.TeeChart.Functions;
using Serializer = PRIRONOR.Util.Serializer;
using Steema.TeeChart.Tools;
using Task = System.Threading.Tasks.Task;
using System.Runtime.CompilerServices;

namespace PRIRONOR
{
	public partial class ChartWindow 
    {
        #region Interest Tree
        /// <summary>
        /// Has two modes. A MaxPainValue of 0 or -1 draws only a centered status message. Any other
        /// value draws one horizontal pair of bars per strike in InterestTreeArray: a red bar grows
        /// left from midX, sized by the Item1 count, and a green bar grows right, sized by the
        /// Item2 count. Both are scaled against InterestTreeMaxValue and placed vertically at the
        /// strike's price.
        /// </summary>
        private void Overlay_PaintInterestTree(System.Drawing.Graphics g)
        {
            // Touch entries are rewritten from index 0 on every paint. Entries past this count
            // hold rectangles left over from an earlier paint.
            InterestTreeNumRect = 0;

            Rectangle availRect = mainChart.Chart.AdjustedChartRect;

            // The strip is twice the bold width of "100,000", so a count and a price label can
            // each fit in one half. For example, a measured width of 41 px gives textW 82. With
            // availRect.Right at 800, that gives leftX 718, rightX 798, midX 758 and maxW 40.
            int textW = Convert.ToInt32(StringExtensions.Measure("100,000", OverFontBold).Width) * 2;
            int leftX = availRect.Right - textW;
            int rightX = availRect.Right-2;
            int midX = (leftX+rightX) / 2;
            InterestTreeArea = new Rectangle(leftX, availRect.Top, (rightX - leftX), availRect.Height);
            int maxW = (rightX - midX);

            // Strike prices are mapped with whichever vertical axis is visible, so the bars line
            // up with the scale the user sees.
            Axis theAxis;
            if (mainChart.Axes.Left.Visible)
                theAxis = mainChart.Axes.Left;
            else
                theAxis = mainChart.Axes.Right;
 

            // The height of one text line is used to center the labels on a bar and to cap the bar
            // height at two lines.
            float fheight = StringExtensions.Measure("A", OverFontBold).Height;
            Color redC;
            Color greenC;
            // A value of 0 means option data is still loading and -1 means none was found. Any
            // other value is treated as data being present.
            if (MaxPainValue == 0 || MaxPainValue == -1)
            {
                using (SolidBrush sb = new SolidBrush(ChartColors.Text))
                {
                    Rectangle r = new Rectangle(leftX, availRect.Top, (rightX - leftX), availRect.Height);
                    Rectangle rh = new Rectangle(0, 0, r.Height, r.Width);
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;

                    // Clears any transform left on the overlay Graphics, so the message rectangle
                    // is drawn in plain chart pixel coordinates.
                    g.ResetTransform();
                    if (MaxPainValue == 0)
                        g.DrawString("Getting option data...", OverFontBold, sb, r, sf);
                    else
                        g.DrawString("No option data available", OverFontBold, sb, r, sf);
                    g.ResetTransform();
                }
            }
            else
            {
                // With MaxPainValue set but no strikes, nothing is drawn and the touch count stays
                // at 0.
                if (InterestTreeArray == null || InterestTreeArray.Length == 0) return;
                redC = Color.Red;
                greenC = Color.Green;
                using (SolidBrush redSB = new SolidBrush(redC))
                using (SolidBrush greenSB = new SolidBrush(greenC))
                {
                    for (int i = 0; i < InterestTreeArray.Length; i++)
                    {
                        double cprice = InterestTreeArray[i].Item1;
                        double calls = InterestTreeArray[i].Item2;
                        double puts = InterestTreeArray[i].Item3;
                        // The bar height comes from the pixel gap to the neighbouring strikes. The
                        // first and last strikes reuse the gap on their only side.
                        int ypos = theAxis.CalcYPosValue(cprice);
                        int t1 = Math.Abs(i > 0 ? theAxis.CalcYPosValue(InterestTreeArray[i-1].Item1) - ypos : 0);
                        int t2 = Math.Abs(i < InterestTreeArray.Length-1 ? theAxis.CalcYPosValue(InterestTreeArray[i + 1].Item1) - ypos : 0);
                        if (t1 == 0) t1 = t2;
                        if (t2 == 0) t2 = t1;
                        // Bars are one pixel thinner than the smaller gap, never thinner than 2
                        // px, and never taller than two text lines. For example, gaps of 12 and 18
                        // px give a height of 11. A lone strike has both gaps at 0, so its height
                        // is 2.
                        int height = Math.Max(2, Math.Min(t1, t2) -1);
                        if (height > fheight * 2.0f) height = Convert.ToInt32(fheight * 2.0f);

                        Tuple<double, double> TreeItem = InterestTree[cprice];
                        try
                        {
                            // Bars wholly above or below the plot area are skipped, and they
                            // record no touch entries.
                            if (ypos + height / 2 < availRect.Top || ypos - height / 2 > availRect.Bottom)
                            {
                                // Nothing
                            }
                            else
                            {

                                // The left bar always gets at least 2 px, so a zero count still
                                // shows a sliver, and the largest count reaches maxW. For example,
                                // with maxW 40, a maximum of 5000 and a count of 2500, the width
                                // is 2 + 2500*38/5000 = 21.
                                int width = Convert.ToInt32(2 + TreeItem.Item1 * (maxW - 2) / InterestTreeMaxValue);
                                Rectangle r = new Rectangle(midX - width, ypos - height / 2, width, height);
                                g.FillRectangle(redSB, r);
                                // The touch rectangle covers the whole half of the strip for
                                // easier hits. It has the same top and height as the bar.
                                InterestTreeTouch[InterestTreeNumRect].Rect = new Rectangle(leftX, r.Top, midX - leftX, r.Height);
                                // Each strike that is drawn adds exactly two touch entries, left
                                // then right. InterestTreeTouch therefore needs room for twice the
                                // number of strikes in InterestTreeArray.
                                InterestTreeTouch[InterestTreeNumRect].Qty = Convert.ToInt32(TreeItem.Item1);
                                InterestTreeTouch[InterestTreeNumRect].IsCall = false;
                                InterestTreeTouch[InterestTreeNumRect].Price = cprice;
                                InterestTreeNumRect++;

                                // The right bar has no minimum width, so a zero count draws
                                // nothing. A count of 2500 from the same example gives
                                // 2500*40/5000 = 20 px.
                                width = Convert.ToInt32(TreeItem.Item2 * maxW / InterestTreeMaxValue);
                                r = new Rectangle(midX + 1, ypos - height / 2, width, height);
                                g.FillRectangle(greenSB, r);
                                // The right touch region spans the whole right half, from midX to
                                // rightX, with the same top and height as the green bar.
                                InterestTreeTouch[InterestTreeNumRect].Rect = new Rectangle(midX, r.Top, rightX - midX, r.Height);
                                InterestTreeTouch[InterestTreeNumRect].Qty = Convert.ToInt32(TreeItem.Item2);
                                InterestTreeTouch[InterestTreeNumRect].IsCall = true;
                                InterestTreeTouch[InterestTreeNumRect].Price = cprice;
                                InterestTreeNumRect++;

                                // The match uses exact double equality, so InterestTreeHighlighted
                                // must carry a price taken from the same strike values, such as a
                                // touch entry's Price. The flag picks the label layout.
                                if (cprice == InterestTreeHighlighted.Item1 && InterestTreeHighlighted.Item2 == false)
                                {
                                    // Show number of calls
                                    using (SolidBrush sb = new SolidBrush(ChartColors.Text))
                                    {
                                        // With the flag false, the Item1 count goes at the left
                                        // edge and the strike price is right-aligned in the right
                                        // half.
                                        string s = FormatLabel(false, false, TreeItem.Item1, 1, "###,###,##0");
                                        g.DrawString(s, OverFontBold, sb, leftX, ypos - fheight / 2.0f);
                                        s = FormatLabel(false, false, cprice, cprice, "###,##0.##");
                                        StringFormat sf = new StringFormat() { Alignment = StringAlignment.Far };
                                        g.DrawString(s, OverFontBold, sb, new Rectangle(midX, Convert.ToInt32(ypos - fheight / 2.0f), rightX - midX, Convert.ToInt32(fheight)), sf);
                                    }
                                }
                                else if (cprice == InterestTreeHighlighted.Item1 && InterestTreeHighlighted.Item2 == true)
                                {
                                    // Show number of puts
                                    using (SolidBrush sb = new SolidBrush(ChartColors.Text))
                                    {
                                        // With the flag true, the sides swap: the price goes at
                                        // the left and the Item2 count is right-aligned.
                                        string s = FormatLabel(false, false, cprice, cprice, "###,##0.##");
                                        g.DrawString(s, OverFontBold, sb, leftX, ypos - fheight / 2.0f);
                                        s = FormatLabel(false, false, TreeItem.Item2, 1, "###,###,##0");
                                        StringFormat sf = new StringFormat() { Alignment = StringAlignment.Far };
                                        g.DrawString(s, OverFontBold, sb, new Rectangle(midX, Convert.ToInt32(ypos - fheight / 2.0f), rightX - midX, Convert.ToInt32(fheight)), sf);
                                    }
                                    }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// One hit region per drawn half-bar. It carries the quantity, the side and the strike
        /// price for the bar under the pointer.
        /// </summary>
        private struct InterestTreeRect
        {
            public Rectangle Rect;
            public int Qty;
            public bool IsCall;
            public double Price;
        }

        // MenuInterestTree
        public MTThemedContextMenu InterestTreeMenu
        {
            get
            {
                // The menu is created once. Each time it opens, its Opening handler rebuilds all
                // of its items from the current state.
                if (_InterestTreeMenu == null)
                {
                    _InterestTreeMenu = new MTThemedContextMenu();
                    _InterestTreeMenu.Opening +=
                        (sender, e) => PopulateInterestTreeMenu(_InterestTreeMenu);

                    // WinForms does not show a ContextMenuStrip with no items, so this blank item
                    // keeps the menu openable until Opening replaces it.
                    _InterestTreeMenu.Items.Add(new ToolStripMenuItem());

                }
                // The theme is reapplied on every access, not only when the menu is created.
                _InterestTreeMenu.SkinIt();
                return _InterestTreeMenu;
            }
        }
        /// <summary>
        /// Rebuilds the menu from scratch: first Refresh, then the relative "looking forward"
        /// ranges, then every expiration date the streamer has for the symbol. Items already in
        /// InterestTreeDates are checked. Labels are tagged "sep" to mark them apart from the
        /// selectable items.
        /// </summary>
        private void PopulateInterestTreeMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
            menu.Tag = 1;
            try
            {
                ToolStripMenuItem menuItem1 = new ToolStripMenuItem { Text = "Refresh", Tag = "Ref", Image = MTRibbonForm.IsATheme ? Properties.Resources.refreshwhite : Properties.Resources.refreshblack };
                menuItem1.Click += MaxPainDate_Click;
                menu.Items.Add(menuItem1);

                ToolStripLabel lb1 = new ToolStripLabel("--- Looking Forward ---");
                lb1.ForeColor = MTThemes.GetColor(Theme_Color.Text);
                lb1.Tag = "sep";
                menu.Items.Add(lb1);

                // Relative ranges are tagged with DateTime values built from small tick counts,
                // used as codes that pair with the item text. Real expiration dates have far
                // larger tick counts, and the code tells the two kinds apart by comparing Ticks
                // with 500.
                menuItem1 = new ToolStripMenuItem { Text = "One Week", Tag = new DateTime(1) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Two Weeks", Tag = new DateTime(2) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Three Weeks", Tag = new DateTime(3) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "One Month", Tag = new DateTime(11) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Two Months", Tag = new DateTime(12) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Three Months", Tag = new DateTime(13) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Four Months", Tag = new DateTime(14) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "Six Months", Tag = new DateTime(16) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "One year", Tag = new DateTime(21) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);
                menuItem1 = new ToolStripMenuItem { Text = "All", Tag = new DateTime(99) };
                if (InterestTreeDates.Contains((DateTime)menuItem1.Tag)) menuItem1.CheckState = CheckState.Checked;
                menuItem1.Click += InterestTreeDate_Click;
                menu.Items.Add(menuItem1);

                // Expirations are sorted ascending so the menu lists them in date order. A null
                // result passes through the null-conditional and is handled below.
                List<OptionsForDate> mpDates = streamerBase.GetAllOptionsInterest(Symbol.Symbol);
                mpDates = mpDates?.OrderBy(item => item.Date).ToList();

                // Without expiration dates, the menu ends with a disabled-looking note and no date
                // items.
                if (mpDates == null || mpDates.Count == 0)
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem("No Expiration Dates Available");
                    mi.ForeColor = MTThemes.GetColor(Theme_Color.Text);
                    mi.Tag = "sep";
                    menu.Items.Add(mi);
                    return;
                }

                lb1 = new ToolStripLabel("--- Expiration Dates ---");
                lb1.ForeColor = MTThemes.GetColor(Theme_Color.Text);
                lb1.Tag = "sep";
                menu.Items.Add(lb1);

                // When the selection is a relative range, DateTimeForward turns its code into a
                // real cutoff date. Every expiration on or before that date is then shown checked,
                // so the list reflects the range. Otherwise the cutoff stays at DateTime.MinValue
                // and checks nothing extra.
                DateTime cutOffDate = default(DateTime);
                if (InterestTreeDates.Count > 0 && InterestTreeDates[0].Ticks < 500)
                    cutOffDate = DateTimeForward(InterestTreeDates[0].Ticks);

                // Each expiration becomes a checkable item tagged with its own date, sharing the
                // click handler used by the relative ranges.
                foreach (OptionsForDate i in mpDates)
                {
                    var menuItem = new ToolStripMenuItem { Text = i.Date.ToString("dd MMM yy"), Tag = i.Date };
                    if (InterestTreeDates.Contains(i.Date) || i.Date <= cutOffDate)
                        menuItem.CheckState = CheckState.Checked;
                    menuItem.Click += InterestTreeDate_Click;
                    menu.Items.Add(menuItem);
                }
            }
            catch (Exception e)
            {
                // The error is always logged. It is also shown to the user only while the window
                // is still open.
                var Action = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) Action |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Action, null, null, e, null);
            }
        }
        /// <summary>
        /// Updates InterestTreeDates from a menu click and reloads the chain. Picking a relative
        /// range replaces the whole selection with that single code. Picking a real date toggles it
        /// among the dates that are currently checked.
        /// </summary>
        private void InterestTreeDate_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem.Tag is DateTime)
            {
                DateTime chosenDate = (DateTime)menuItem.Tag;

                // The rebuild reads the Checked state of the real-date items, which still shows
                // the state before this click. Dates checked only because they fall inside a
                // relative range are included, so clicking any date turns that range into an
                // explicit list and drops the range code.
                if (chosenDate.Ticks > 500)
                {
                    InterestTreeDates.Clear();
                    ToolStrip ts = menuItem.GetCurrentParent();
                    for (int f = 0; f < ts.Items.Count; f++)
                    {
                        if (ts.Items[f] is ToolStripMenuItem)
                        {
                            ToolStripMenuItem tsmi = ts.Items[f] as ToolStripMenuItem;
                            object o = tsmi.Tag;
                            if (o is DateTime && ((DateTime)o).Ticks > 500)
                            {
                                DateTime d = (DateTime)ts.Items[f].Tag;
                                if (tsmi.Checked) InterestTreeDates.Add(d);
                            }
                        }
                    }
                }
                else
                    InterestTreeDates.Clear();

                // Toggle logic: a date that was checked is removed, unless it is the last one
                // left, so the selection never becomes empty. A date that was not checked is
                // added. For example, with A and B checked, clicking B leaves {A}, and clicking A
                // again leaves {A}.
                if (InterestTreeDates.Contains(chosenDate) && chosenDate.Ticks > 500)
                {
                    if (InterestTreeDates.Count > 1)
                        InterestTreeDates.Remove(chosenDate);
                }
                else
                    InterestTreeDates.Add(chosenDate);

                // A synthetic "OCHAIN:" notification for the current symbol is passed into the
                // option-chain handler, so the overlay is recalculated with the new selection.
                OnGotOptionChain(null, new SubNotifyEventArgs("OCHAIN:" + Symbol.Symbol, null));

                // A menu item click closes the menu, so the menu is reopened after a real-date
                // click. This lets several dates be toggled in a row, while choosing a relative
                // range leaves the menu closed.
                if (chosenDate.Ticks > 500)
                    InterestTreeMenu.Show(mainChart, InterestTreeMenuShowPoint, ToolStripDropDownDirection.BelowLeft);
            }
        }
        #endregion

        #region Paintbar

        /// <summary>
        /// Returns true when the charted indicator can serve the paintbar as it is. The types must
        /// match, and either the paintbar ignores parameters or every visible, paintbar-relevant
        /// parameter value is equal. Any exception during the comparison counts as a mismatch.
        /// </summary>
        private bool CompareForPaintbar(ChartIndicator PBInd, ChartIndicator ChartInd)
        {
            // In case there are 2 paintbars on the chart - if so, need to assume different version
            // and force a redo
            if (PBInd.Indicator.GetType() != ChartInd.Indicator.GetType()) return false;

            if (PBInd.NoPaintbarParams) return true; // Version 2, ignore params
            
            // Check that all the params are equal
            IndParamCollection allParamDefs = PBInd.Indicator.ParamDefinitions;
            IndParamValueCollection PBParamVals = PBInd.Indicator.ParamValues; // The paintbar params    
            IndParamValueCollection ChartParamVals = ChartInd.Indicator.ParamValues; // The chart params
            try
            {
                // Hidden parameters and parameters not relevant to paintbars are left out of the
                // comparison.
                foreach (IndParamDef def in allParamDefs)
                {
                    if (!def.HideParam && def.RelevantToPaintbars)
                    {
                        if (PBParamVals[def.ID] != ChartParamVals[def.ID])
                            return false;
                    }
                }
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Combines the visible, paintbar-relevant parameter values in ParamDefinitions order. For
        /// example, values 3 then 5 give (17*23+3)*23+5 = 9067, while 5 then 3 give 9111. Returns 0
        /// after logging if reading a value fails.
        /// </summary>
        private long GetHashForPaintbar(ChartIndicator PBInd)
        {
            IndParamCollection allParamDefs = PBInd.Indicator.ParamDefinitions;
            IndParamValueCollection PBParamVals = PBInd.Indicator.ParamValues; // The paintbar params    
            long hash = 17;
            try
            {
                foreach (IndParamDef def in allParamDefs)
                {
                    if (!def.HideParam && def.RelevantToPaintbars)
                    {
                        // Needed to shift by 23 for daily from -1 o +1 to all work
                        hash = hash * 23 + PBParamVals[def.ID].IntValue;    //shifting by 23 puts each value in its own place, so swapped values differ.(values from -1 to 21 give unique hashes, max 10ish so 23 is safe)
                    }
                }
            }
            catch (Exception e)
            {
                MTErrorObj.ErrorTypes ErrType = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities Severity = MTErrorObj.Severities.Low;
                MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
                string ErrorString = $"ChartWindow.Paintbar - GetHashForPaintbar (should not be a big deal) EX: Symbol={Symbol}  InstanceID={InstanceID}";
                MTError.AddError(ErrType, Severity, Actions, null, null, e, ErrorString);
                return 0;
            }
            return hash;
        }
        /// <summary>
        /// Turns each serialized chart entry of the paintbar into a ChartIndicator, in order.
        /// Returns null when PB is null, when it yields no list or an empty list, or when any
        /// indicator does not fit the chart's historical or intraday mode; in that last case Error
        /// is also set.
        /// </summary>
        public static List<ChartIndicator> GetPaintbarIndicators(PaintbarBase PB, out string Error, bool Intraday, string ForSymbol = null)
        {
            // These are the actual charted indicators - will have Version 1 (newest version)
            Error = null;
            List<ChartIndicator> indList = null;
            List<string> PBCharts = PB?.GetPaintbarIndicators();
            if (PBCharts == null) return null;
            int IndID = 0;
            foreach (string PBChart in PBCharts)
            {
                // Check Whether this is paintbar version 1 = newer(rep indicator and params) or version 0= original(stores the actual charts from when the paintbar was built)
                CIndXML Deserialized = Serializer.Deserialize<CIndXML>(PBChart, false);

                IndicatorShowType st = Indicator.GetShowType(Deserialized.IndType);
                // Category 0 is kept only for show types outside the three checked below. Any of
                // those three gives category 1.
                int ChartCat = 0;  // cat 0 is Main, Cat 1 is a1 stack and Cat 2 means 'no chart' i.e. featured indicators(ie should appear at the top of the indicator pane as if where 'Main' category)
                if (st == IndicatorShowType.MainOrStack || st == IndicatorShowType.SecondaryOrStack)
                    ChartCat = 1;
                else if (st == IndicatorShowType.Feature)
                    ChartCat = 1;
                ChartIndicator chartInd = new ChartIndicator(Deserialized.IndType, ChartCat, Intraday);

                // A single mismatched indicator fails the whole paintbar. The list built so far is
                // dropped, and the HISTONLY:: or INTONLY:: prefix marks which rule failed.
                if ((Indicator.GetHistOrIntraday(Deserialized.IndType) == IndicatorHistOrIntraday.HistOnly && Intraday) ||
                    (Indicator.GetHistOrIntraday(Deserialized.IndType) == IndicatorHistOrIntraday.IntradayOnly && !Intraday)
                    )
                {
                    // Indicator can't work on this chart
                    if (Intraday)
                        Error = $"HISTONLY::\"{Indicator.GetName(Deserialized.IndType)}\" Indicator that is used in a paintbar/scan can only be used with historical charts";
                    else
                        Error = $"INTONLY:: \"{Indicator.GetName(Deserialized.IndType)}\" Indicator that is used in a paintbar/scan can only be used with intraday charts";
                    return null;
                }

                chartInd.NoPaintbarParams = Deserialized.NoParams;
                chartInd.ValueName = Deserialized.ValueName;

                // Parameter-free entries take the stored defaults for their indicator ID if there
                // are any, and otherwise keep the parameters the constructor set. Other entries
                // restore the parameter values saved in the paintbar.
                if (chartInd.NoPaintbarParams)
                {
                    string indid = Deserialized.IndID;

                    if (MTSettings.IndicatorDefaults.ContainsKey(indid))
                    {
                        ListParVal pv = MTSettings.IndicatorDefaults[indid];
                        chartInd.RestoreParamsFromXML(pv, MTSettings.CHART_AutoAssignIndColorsOnMain, ForSymbol);
                    }
                }
                else
                {
                    chartInd.RestoreParamsFromXML(Deserialized.ParamValues, false, ForSymbol);
                }

                // Assign some colors
                if (ChartCat != 0)
                    chartInd.AssignColors(2000);
                else
                {
                    // Category 0 indicators get consecutive color slots starting at 1000, counted
                    // only among category 0 entries, while all other entries share slot 2000.
                    chartInd.AssignColors(1000 + IndID);
                    IndID++;
                }

                if (indList == null) indList = new List<ChartIndicator>();
                indList.Add(chartInd);
            }
            return indList;
        }
        /// <summary>
        /// Decides, after the current period's indicators have run, whether a paintbar indicator is
        /// out of date with the paintbar library. Non-paintbar and pattern indicators, and
        /// paintbars with an empty ID, give false. Otherwise the result is true when the loaded
        /// paintbar is missing, its header is missing or has errors, or its class differs from the
        /// newly compiled type.
        /// </summary>
        public bool NeedToRedoAllIndicators(ChartIndicator ChartInd)
        {
            // Note that this is called after DoAllIndicators for the current period
            if (!(ChartInd.Indicator is Ind_Paintbar)) return false;
            if (ChartInd.Indicator is Ind_Patterns) return false; // We never rebuild a paintbar when it is selected

            Ind_Paintbar IndPB = ChartInd.Indicator as Ind_Paintbar;
            // The ID parameter names the entry in Indicator.AvailablePaintbars that this indicator
            // should be running.
            string PBID = IndPB.ParamValues[Ind_Paintbar.ID_Paintbar].StringValue;
            if (!string.IsNullOrEmpty(PBID))
            {
                try
                {
                    string Err;
                    Type NewType = null;
                    PaintbarFileHeader PBHeader = Indicator.AvailablePaintbars[PBID];
                    if (PBHeader != null && !PBHeader.HasErrors)
                        NewType = Indicator.AvailablePaintbars.GetClassType(PBID, out Err);   // THis will only be null if there were errors loading it

                    // Redo because either the type of paintbar has changed, or it was the default paintbar and never asigned
                    if (!(IndPB.ThePaintbar != null && NewType != null && IndPB.ThePaintbar.GetType() == NewType)) return true;
                }
                catch (Exception e)
                {
                    // A failed lookup is logged as critical, and the method then answers false, so
                    // no rebuild happens.
                    MTErrorObj MTerr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null);
                    MTError.AddError(MTerr);
                }
            }
            return false;
        }
        /// <summary>
        /// Reloads the charts when a paintbar used on this window is added or replaced, as long as
        /// the window is still open and has charts.
        /// </summary>
        private void AvailablePaintbars_ItemsChanged(object sender, ValueChangedEventArgs<string> e)
        {
            if (e.ChangeType == ValueChangeType.Remove) return; // Don't remove it from the chart until we can't compile it, and then the person will be forced to do so
            if (ContainsPaintbar(e.ChangedValue) && IsClosed == false && IsDisposed==false && Charts != null)
            {
                // The same window checks are repeated inside the posted callback, because the
                // window may close before it runs.
                if (!UIPost((object a) => {
                    // We have to Post because the paintbar might be compiled in this message loop handler
                    if (!IsClosed && !IsDisposed && Charts != null)
                    {
                        // If a paintbar is updated, we need to make sure the indicator on the chart is re-initialized to the newer paintbar
                        LoadAndSetupCharts(false);
                    }
                }))
                {
                    // if UIPost didn't work (because IsClosed or not initialized, the onrte Tref doesn't work) then wait 100 ms and try again
                    Shared.MTDelayedAction.DelayedAction(100, () => {
                        // If posting failed, the reload is tried once more after 100 ms, with the
                        // same checks applied at that moment.
                        if (!IsClosed && !IsDisposed && Charts != null)
                        {
                            LoadAndSetupCharts(false);
                        }
                    }, "AvailablePaintbars_ItemsChanged RETRY");
                }              
            }
        }
        /// <summary>
        /// Scans every chart's indicators for a non-pattern paintbar whose ID parameter equals
        /// PBID. Null charts and null indicator lists are skipped, and a null Charts gives false.
        /// </summary>
        public bool ContainsPaintbar(string PBID)
        {
            if (Charts != null)
            {
                foreach (ChartInfo ci in Charts)
                {
                    if (ci == null || ci.Indicators == null) continue;
                    foreach (ChartIndicator i in ci.Indicators)
                    {
                        if (i.Indicator is Ind_Paintbar && !(i.Indicator is Ind_Patterns))
                        {
                            if ((i.Indicator as Ind_Paintbar).ParamValues[Ind_Paintbar.ID_Paintbar].StringValue == PBID)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the paintbar indicator whose loaded paintbar has this instance ID and returns the
        /// first match, or null if there is none. It assumes Charts and every chart's Indicators
        /// list are non-null.
        /// </summary>
        public Ind_Paintbar ContainsPaintbar(long InstanceID)
        {
            foreach (ChartInfo ci in Charts)
            {
                foreach (ChartIndicator i in ci.Indicators)
                {
                    if (i.Indicator is Ind_Paintbar && !(i.Indicator is Ind_Patterns))
                    {
                        Ind_Paintbar ind = i.Indicator as Ind_Paintbar;
                        if (ind.ThePaintbar != null)
                        {
                            // Paintbars that have not been loaded yet (ThePaintbar is null) never
                            // match.
                            if (ind.ThePaintbar.PaintbarInstanceID == InstanceID)
                            {
                                return ind;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
