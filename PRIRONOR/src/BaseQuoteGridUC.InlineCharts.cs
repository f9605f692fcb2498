/*
 * Marshals inline-chart repaints, the throttled totals recalculation and news-bulb refreshes from
 * worker and timer threads onto the UI thread with UIPost. Chart updates share a per-row counter,
 * QRM.ChartInvalidateCount, so a burst of updates ends in a single repaint. Totals use a one-shot
 * TotalTimer gated by NextTotalCalc. TotalUpdate arms the timer, and TotalTimerCallback posts
 * TotalCalc and reopens the gate. Each callback checks again that the control and its parent
 * window are still alive before touching the grid.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using C1.Win.C1FlexGrid;
using System.Speech.Synthesis;
using System.Speech.AudioFormat;
using System.Media;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : RegWin.MTUserControlBase, IQRMHost, Util.IUIThreading
    {
        #region Properties

        public bool ShiftPressed
        {
            get
            {
                // Reads the live keyboard state when the property is called, not the state
                // captured with any input event.
                if ((Control.ModifierKeys & Keys.Shift) != 0)
                    return true;

                return false;
            }
        }
        public void ResetOptionGreekData()
        {
            _optionGreekNextUpdate.Clear();
        }
        /// <summary>The chart manager has brought a row's chart up to date: its image is drawn again here, on the
        /// UI thread (text drawn on another thread beside it can crash Mono's drawing), and its cell or tile painted with it.</summary>
        private void ChartManager_ChartUpdated(ChartInlineChart chart)
        {
            UIPost((a) =>
            {
                if (IsDisposed) return;
                // A null result means the row no longer owns this chart by the time the post runs,
                // so nothing is drawn.
                QuoteRowManager qrm = GetChartQRMs().Find(q => q.Chart == chart);
                if (qrm == null) return;
                // Taking ChartRecalcLock keeps code that holds the same lock from changing the
                // chart's data while its image is rebuilt.
                lock (chart.ChartRecalcLock) chart.CreateChart();
                UpdateChart(qrm);
            }, null);
        }

        public void UpdateChart(QuoteRowManager QRM)
        {
            if (QRM != null && QRM.Row != null && QRM.Chart != null)
            {
                // Every call adds one before posting, and every post takes one away. Only the post
                // that brings the count to zero repaints. For example, three quick calls raise it
                // to 3, and the posts then see 2, 1 and 0, so only the third invalidates.
                Interlocked.Increment(ref QRM.ChartInvalidateCount);
                UIPost((a) =>
                {
                    if (IsDisposed || MTParent == null
                        || MTParent.IsClosed || MTParent.IsDisposed) return;
                    if (Interlocked.Decrement(ref QRM.ChartInvalidateCount) == 0 && QRM.Row != null)
                    {
                        if (DisplayType == BaseQuoteGridDisplayType.Grid)
                        {
                            // Only the CHART cell of this row is invalidated, and only when it is
                            // on screen. Rows that are off screen get no repaint from this call.
                            if (!IsChartCellVisible(QRM.Row.Index))
                            {
                                if (MTLogging.Level(20))
                                    System.Diagnostics.Trace.WriteLine(string.Format("BaseQuoteGrid.UpdateChart - SKIPPED - NOT VISIBLE = {0}, ", QRM.GridSymbol.Symbol));
                            }
                            else
                            {
                                if (MTLogging.Level(20))
                                    System.Diagnostics.Trace.WriteLine(string.Format("BaseQuoteGrid.UpdateChart - INVALIDATE {1}, {2} = {0}, ", QRM.GridSymbol.Symbol, QRM.Row.Index, Grid.Cols["CHART"].Index));
                                Grid.Invalidate(QRM.Row.Index, Grid.Cols["CHART"].Index);
                            }
                        }
                        else
                        {
                            QuoteTile tile = null;
                            // In tile mode the tile is found by the symbol's ItemID, and nothing
                            // happens when tiles leave charts out.
                            if (tileHandler != null && tileHandler.IncludeChart
                                && _tileLookup.TryGetValue(QRM.GridSymbol.ItemID, out tile))
                            {
                                if (MTLogging.Level(20))
                                    System.Diagnostics.Trace.WriteLine(string.Format("BaseQuoteGrid.UpdateChart - TILE UPDATE {0} ", QRM.GridSymbol.Symbol));
                                tile.Invalidate();
                            }
                        }
                    }
                    else
                    {
                        if (MTLogging.Level(20))
                            System.Diagnostics.Trace.WriteLine(string.Format("BaseQuoteGrid.UpdateChart - SKIPPED because of # Posts= {0}, ", QRM.GridSymbol.Symbol));
                    }
                }, null);

            }
        }

        public void TotalUpdate()
        {
            if (TotalTimer == null) return;
            // After a calc is posted, NextTotalCalc is MaxValue, so the first call arms a one-shot
            // timer for 300 ms (a period of -1 means it does not repeat). It then sets
            // NextTotalCalc to now, which is not later than now plus 500 ms, so further calls
            // leave the timer alone until the callback resets it.
            if (NextTotalCalc > DateTime.UtcNow.AddMilliseconds(500))
            {
                NextTotalCalc = DateTime.UtcNow;
                TotalTimer.Change(300, -1);
            }
        }

        public void NewsBulbTimerCallback(Object state)
        {
            try
            {
                if (MTParent == null || MTParent.IsClosed || IsHandleCreated == false || IsDisposed) return;

                this.DelayedActionNewsBulbUpdate.ActionDelayedRestart(() =>
                {
                    // The parent is checked again because the action runs later than the timer
                    // callback, when the window may have closed.
                    if (MTParent == null || MTParent.IsClosed) return;

                    // Recalc News bulbs
                    if (Grid.Rows == null || Grid.Rows.Count < Grid.Rows.Fixed) return;
                    foreach (C1.Win.C1FlexGrid.Row row in Grid.Rows)
                    {
                        // Rows at index Grid.Rows.Fixed and above are data rows; the
                        // comparison includes the first of them.
                        if (IsSymbolRow(row) && row.Index >= Grid.Rows.Fixed && row.UserData is QuoteRowManager)
                        {
                            (row.UserData as QuoteRowManager).UpdateRowImage(null, null, true);
                        }
                    }
                    if (MTLogging.Level(20) && MTParent != null) Trace.WriteLine(string.Format("BaseQuoteGrid ({0}) - NEWS BULBS Updated", MTParent.StoredID));
                }, false);
            }
            catch (Exception ex)
            {
                // Gathers the form's name and title for the error text. The inner try keeps a
                // failure here from hiding the original exception.
                string formName = null;
                string text = null;

                try
                {
                    Form form = this.FindForm();
                    if (form != null)
                    {
                        formName = form.Name;
                        text = (form as RegWin.MTManagedWindow).SafeText ?? form.Text;
                    }
                }
                catch (Exception) { }

                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "NewsBulbTimerCallback error in formName=" + formName + ", Text=" + text);
            }
        }

        protected void TotalTimerCallback(Object state)
        {
            try
            {
                if (MTParent == null || MTParent.IsClosed || IsHandleCreated == false || IsDisposed) return;
                if (IsHandleCreated) UIPost(TotalCalc, null); else return; // if IsHandleCreated is false, nowhere to marshall back to.
                // MaxValue reopens TotalUpdate so the next change can arm the timer again.
                NextTotalCalc = DateTime.MaxValue;
                if (MTLogging.Level(30)) Trace.WriteLine("TOTALS Calc Initiated");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, ex, "TotalTimerCallback");
            }
        }

        #endregion Properties
    }
}
