/*
 * Drives the order-capsule buttons drawn over the DOM price grid: hit-testing which capsule is
 * under the cursor, showing and hiding its buttons, and dispatching their clicks. A Peg click
 * opens PegPopupMenu tagged with the capsule. Picking Bid or Ask opens a PricePegSelector dropdown
 * whose choices sit in the selectedOffset* fields until its close handler applies them to
 * offsetCap. Clicks and scrolls queue DoCapsuleButtons, CalcSideLines and RefreshSides through
 * UIPost. CalcSideLines rebuilds the side link arrays that the panels repaint from. Every pass
 * over VTR.TradeCapsuleList holds a lock on that list, and rows and prices convert through
 * TopRowPrice and PriceInc.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Input;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Ribbon;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
   public partial class DOMWindow: TradeWindowBase, IMessageFilter, ISharableObject
   {
      /// <summary>
      /// Each item's Tag holds its PricePegMode, and the capsule comes from the owning strip's Tag.
      /// Bid and Ask defer to the offset dropdown, so the capsule's Peg stays unchanged until that
      /// dropdown closes with OK. Every other mode is applied at once and pegged capsules are
      /// recomputed.
      /// </summary>
      protected void PegPopupMenuItem_Click(object sender, EventArgs e)
      {
         try
         {
            if (sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Tag is PricePegMode)
            {
               ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

               // GetCurrentParent gives the strip holding the item, which is PegPopupMenu;
               // CapButtonClick puts the capsule in its Tag.
               ToolStrip owner = menuItem.GetCurrentParent();
               TradeCapsule cap = owner == null ? null : owner.Tag as TradeCapsule; // Set via call to Show()

               PricePegMode newPeg = (PricePegMode)(sender as ToolStripMenuItem).Tag;
               switch (newPeg)
               {
                  case PricePegMode.Bid:
                  case PricePegMode.Ask:
                     ShowPegOffsetOptions(cap, newPeg);
                     break;
                  default:
                     cap.Peg = newPeg;
                     UpdatePeggedCapsules();
                     break;
               }
            }
         }
         catch (Exception ex)
         { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex); }
      }

      /// <summary>
      /// Only one dropdown exists at a time. It opens from the centre of btPeg, seeded with the
      /// capsule's current offset type and amount and the requested mode. The capsule and selection
      /// are held in fields for the ParameterChanged and FormClosed handlers.
      /// </summary>
      private void ShowPegOffsetOptions(TradeCapsule cap, PricePegMode pegMode)
      {
         Point location = btPeg.PointToScreen(new Point(btPeg.Width / 2, btPeg.Height / 2));

         string caption = "Price Peg Offset Options";
         try
         {
            // A second request while the dropdown is open only refocuses it, so the new cap and
            // pegMode are dropped and offsetCap stays the first capsule.
            if (offsetHost != null)
            {
               offsetHost.Focus();
               return;
            }
            WinHost.DialogButtons buttons = WinHost.DialogButtons.Default;
            buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;
            // The seed type prefers OffsetPeg, then Peg, and a default or Mid value falls back to
            // Last. Example: OffsetPeg None and Peg Mid give Last, which maps to
            // PricePegOffsetType.Last.
            PricePegMode optionsPeg = cap.OffsetPeg;
            if (optionsPeg == PricePegMode.None)
               optionsPeg = cap.Peg;
            if (optionsPeg == default(PricePegMode) || optionsPeg == PricePegMode.Mid)
               optionsPeg = PricePegMode.Last;

            switch (optionsPeg)
            {
               case PricePegMode.None:
                  selectedOffsetType = PricePegOffsetType.None;
                  break;
               case PricePegMode.Bid:
                  selectedOffsetType = PricePegOffsetType.Bid;
                  break;
               case PricePegMode.Ask:
                  selectedOffsetType = PricePegOffsetType.Ask;
                  break;
               case PricePegMode.Last:
                  selectedOffsetType = PricePegOffsetType.Last;
                  break;
               case PricePegMode.Mid:
                  selectedOffsetType = PricePegOffsetType.Last;
                  break;
            }
            // The params array order is type, mode, amount; offsetHost_ParameterChanged reads type
            // back from index 0 and amount from index 2.
            selectedOffsetAmount = cap.PegOffsetAmount;
            selectedOffsetMode = pegMode;
            offsetCap = cap;
            offsetHost = WinHost.OpenDropDown(this, location, ToolStripDropDownDirection.BelowRight, typeof(PricePegSelector),
                                                new object[] { selectedOffsetType, selectedOffsetMode, selectedOffsetAmount }, caption, false, buttons);
            offsetHost.ResultOnClose = DialogResult.OK;
            // ParameterChanged only keeps the fields current, and FormClosed is where the capsule
            // actually changes.
            offsetHost.ParameterChanged += offsetHost_ParameterChanged;
            offsetHost.FormClosed += offsetHost_FormClosed;
         }
         catch (Exception ex)
         { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex); }
      }

      /// <summary>
      /// Copies the host's live Params into selectedOffsetType and selectedOffsetAmount on each
      /// change. The mode is not read back, so selectedOffsetMode stays the Bid or Ask chosen from
      /// the popup menu. A blank property name is only logged.
      /// </summary>
      private void offsetHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
      {
         if (!(sender is WinHost host))
            return;

         // Get the last selections
         object[] countsArgs = host.Params;
         // Parameter[0] should be an Enum
         if (string.IsNullOrWhiteSpace(e.PropertyName))
         {
            if (MTLogging.Level(10)) Trace.WriteLine($"PricePeg Offset Host - PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
         }
         else
         {
            if (MTLogging.Level(10)) Trace.WriteLine($"PricePeg Offset Host - PARAMETER CHANGED: Name=\"{e.PropertyName}\"", "~INF~");
            if (countsArgs.Length >= 2)
            {
               selectedOffsetType = (PricePegOffsetType)countsArgs[0];
               selectedOffsetAmount = (double)countsArgs[2];
            }
         }
      }

      /// <summary>
      /// On OK, this writes the amount, sets Peg to the menu-chosen mode and maps the offset type
      /// onto OffsetPeg. Type None leaves OffsetPeg as it was. On any close, the host is disposed
      /// and nulled so the next request opens a fresh one, and pegged capsules are recomputed even
      /// after Cancel.
      /// </summary>
      private void offsetHost_FormClosed(object sender, FormClosedEventArgs e)
      {
         try
         {
            if (offsetHost == null)
               return;
            if (MTLogging.Level(10)) Trace.WriteLine($"PricePeg Offset Host - Closed with {offsetHost.DialogResult}", "~INF~");
            if (offsetHost.DialogResult == DialogResult.OK)
            {
               offsetCap.PegOffsetAmount = selectedOffsetAmount;
               offsetCap.Peg = selectedOffsetMode;
               switch (selectedOffsetType)
               {
                  case PricePegOffsetType.Bid:
                     offsetCap.OffsetPeg = PricePegMode.Bid;
                     break;
                  case PricePegOffsetType.Ask:
                     offsetCap.OffsetPeg = PricePegMode.Ask;
                     break;
                  case PricePegOffsetType.Last:
                     offsetCap.OffsetPeg = PricePegMode.Last;
                     break;
               }
            }
            offsetHost.Dispose();
            offsetHost = null;
            UpdatePeggedCapsules();
         }
         catch (Exception ex)
         { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.None, MTErrorObj.Actions.Log, null, null, ex); }
         // Cleared outside the try, so the capsule reference is dropped even when applying the
         // selection throws.
         offsetCap = null;
      }


      /// <summary>
      /// Guards run in order: hide the tooltip, ignore clicks just after a quantity confirm, ignore
      /// buttons whose capsule has left the list, then throttle Confirm and Modify. Qty and Peg
      /// return early. The other types redraw and queue button and side-line refreshes, and focus
      /// always returns to Grid.
      /// </summary>
      private void CapButtonClick(object sender, EventArgs e)
      {
         DOMTooltipHide();
         try
         {
            try
            {
               if (!(sender is TradeRoundButton button))
                  return;
               // Suppresses any click arriving within 500 ms of the quantity box being confirmed.
               if (LastNumQtyConfirmPressed > DateTime.Now.AddMilliseconds(-500))
                  return;
               if (button.Tag == null || !(button.Tag is TradeCapsule))
                  return; // It may have already been killed (if we get two events somehow)
               TradeCapsule thiscap = button.Tag as TradeCapsule;
               // Membership is checked under the same lock that every other reader of the list
               // holds.
               lock (VTR.TradeCapsuleList)
               {
                  if (!VTR.TradeCapsuleList.Contains(thiscap))
                     return; // Shouldn't happen
               }
               if (button.ButtonType == TradeRoundButton.Type.Confirm || button.ButtonType == TradeRoundButton.Type.Modify)
               {
                  // DateTime ticks are 100 ns, so multiplying by 10000 turns the millisecond
                  // setting into ticks. Example: a setting of 300 gives 3,000,000 ticks, so a
                  // second Confirm or Modify within 0.3 s of the last one is dropped. The
                  // timestamp is shared by both button types.
                  if (Math.Abs(CapsuleButtonClicked - DateTime.Now.Ticks) < MTSettings.CapsuleSubmitClickCheck * 10000)
                     return; // Ignore the click - they have been clicking crazy in a recording and it shows in some audit logs
                  CapsuleButtonClicked = DateTime.Now.Ticks;
               }
               switch (button.ButtonType)
               {
                  case TradeRoundButton.Type.Modify:
                     // Lingerers is updated under the list lock before the modify is submitted.
                     lock (VTR.TradeCapsuleList)
                     {
                        VTR.Lingerers.Add(thiscap);
                     }
                     SubmitOrder(thiscap);
                     break;
                  case TradeRoundButton.Type.Confirm:
                     SubmitOrder(thiscap);
                     break;
                  case TradeRoundButton.Type.Qty:
                     TradeCap_SetNumQty(false);
                     return;
                  case TradeRoundButton.Type.Cancel:
                     LastCancelPressed = DateTime.Now;
                     CancelCapsule(thiscap);
                     break;
                  case TradeRoundButton.Type.Info:
                  {
                     DOMTooltipShow(thiscap);
                     break;
                  }
                  case TradeRoundButton.Type.Peg:
                     Point pegButtonMenuDropLoc = new Point(button.Width / 2, button.Height / 2); // Don't cover or interfere with the button
                     // The Tag must be set before Show, because PegPopupMenuItem_Click finds the
                     // capsule through it.
                     PegPopupMenu.Tag = thiscap;
                     // Every item's Tag must be a PricePegMode, or this cast throws.
                     foreach (ToolStripMenuItem pmi in PegPopupMenu.Items)
                        pmi.Checked = ((PricePegMode)pmi.Tag) == thiscap.Peg; // Show which one is active
                     PegPopupMenu.Show(button, pegButtonMenuDropLoc, ToolStripDropDownDirection.BelowRight);
                     return;
               }
               // Posted rather than called, so button placement and side lines are recomputed
               // after this handler returns.
               RedrawDepth();
               UIPost(DoCapsuleButtons);
               UIPost(CalcSideLines);
            }
            catch (Exception ex)
            { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex); }
         }
         finally
         {
            // Runs on every path, including the early returns, so keyboard focus goes back to the
            // grid.
            Grid.Select();
         }
      }

      /// <summary>Shows the order info tooltip and returns a new ID for each call</summary>
      private long DOMTooltipShow(TradeCapsule cap, bool NoHiding = false, string Content = null, Point location = new Point())
      {
         string defMsg;

         // With no Content, the text is the capsule's order info string. CRLF becomes <BR> for the
         // balloon, and an errored capsule gets its reason prefixed.
         defMsg = Content == null ? TRADE_GetOrderInfoString(cap, cap) : Content;
         string defMsg2 = defMsg.Replace("\r\n", "<BR>");

         if (cap != null)
            if (cap.IsErrored)
               defMsg2 = "ERROR: " + cap.ErrorReason + "<BR>" + defMsg2;

         // A given capsule overrides the location argument, anchoring the balloon at its pill's
         // left edge, ButtonRad above the bottom.
         if (cap != null)
            location = new Point(cap.RPill.Left, cap.RPill.Bottom - ButtonRad);

         DOMToolTip.IsBalloon = true;
         DOMToolTip.Show(defMsg2, Grid, location, 990000); // A long time, or it appearsm only a bit, when +INF too short
         DOMToolTipShown = true;
         // With NoHiding set, ShouldHideDOMToolTip is false.
         ShouldHideDOMToolTip = !NoHiding;

         // Interlocked.Increment gives each show a distinct, increasing ID.
         return Interlocked.Increment(ref DOMToolTipID);
      }
      private void DOMTooltipHide()
      {
         // Does nothing when the tooltip was never created or is already hidden; hiding also
         // clears BoughtSoldTipShown.
         if (_domToolTip == null || !DOMToolTipShown)
            return;
         DOMToolTipShown = false;
         DOMToolTip.Hide();
         BoughtSoldTipShown = null;
      }

      /// <summary>
      /// Returns the first capsule on top in the DOM whose pill contains the point and whose
      /// PositionPrice lies in the price cell under the point, or null. A capsule whose pill
      /// matches but whose price does not resets the result and the search goes on.
      /// </summary>
      TradeCapsule GetCapUnderMouse(Point cursorPos)
      {
         TradeCapsule ret = null;
         lock (VTR.TradeCapsuleList)
         {
            foreach (TradeCapsule t in VTR.TradeCapsuleList)
            {
               if (!t.TopInDOM)
                  continue;
               if (!t.RPill.Contains(cursorPos))
                  continue;
               ret = t;
               GetRowColFromClick(cursorPos, out decimal x, out string y, false);
               if (IsPriceInCell(t.PositionPrice, x))
                  break;
               ret = null;
            }
         }
         return ret;
      }

      /// <summary>
      /// Row 1 holds TopRowPrice and each row below subtracts one PriceInc. Example: TopRowPrice
      /// 100.00 and PriceInc 0.25 give row 5 a price of 100.00 - 4 × 0.25 = 99.00.
      /// </summary>
      private double PriceFromRow(int row)
      {
         double ret = TopRowPrice - (double) ((row - 1) * PriceInc); // This is correct down the centimillionths. It's simple.
         return ret;
      }
      private int RowFromPrice(double Price)
      {
         // The inverse of PriceFromRow. A thousandth of PriceInc is taken off before dividing so
         // floating error cannot push an exact quotient up a row. Example: 100.00 - 99.00 -
         // 0.00025 = 0.99975, divided by 0.25 is 3.999, ceiling 4, plus 1 gives row 5. A price
         // between rows, such as 99.10, lands on the next lower-priced row, here 99.00.
         return (Convert.ToInt32(Math.Ceiling((decimal) (TopRowPrice - Price - (double) (PriceInc) / 1000.0) / PriceInc)) + 1);
      }

      int DraggingLink { get => _dragginglink; set => _dragginglink = value; }

      /// <summary>
      /// Rebuilds the buy-side links in LinksOnLeft and the sell-side links in LinksOnRight from
      /// capsules that are neither filled nor errored, then invalidates the panels. NumLeft and
      /// NumRight are reset first, so each pass starts from empty arrays. CalcSideLinesFinished is
      /// set in the finally, even when the window is closed or the pass throws.
      /// </summary>
      void CalcSideLines(object dummy = null)
      {
         try
         {
            if (IsClosed || IsDisposed)
               return;
            NumLeft = 0;
            NumRight = 0;

            lock (VTR.TradeCapsuleList)
            {
               foreach (TradeCapsule cap in VTR.TradeCapsuleList)
               {
                  if (cap.IsFilled || cap.IsErrored)
                     continue;
                  switch (cap.OrderType)
                  {
                     case OrderType.Bracket:
                     case OrderType.Limit:
                        if (cap.BuySide)
                        {
                           // The index is clamped to the last slot, so once the array is full
                           // later links overwrite the final entry, and the count never exceeds
                           // the array length.
                           // A plain limit has no second price (double.MinValue, as the chart reads it): its link is its price alone.
                           LinksOnLeft[Math.Min(NumLeft, LinksOnLeft.Length - 1)] = new Link(cap.Price, cap.Price2 == double.MinValue ? cap.Price : cap.Price2, true, cap.UniqueID); // PositionPrice = Price
                           NumLeft = Math.Min(NumLeft + 1, LinksOnLeft.Length);
                        }
                        else
                        {
                           LinksOnRight[Math.Min(NumRight, LinksOnRight.Length - 1)] = new Link(cap.Price, cap.Price2 == double.MinValue ? cap.Price : cap.Price2, true, cap.UniqueID); // PositionPrice = Price
                           NumRight = Math.Min(NumRight + 1, LinksOnRight.Length);
                        }
                        break;
                     // For a stop limit, Price2 is an offset from PositionPrice. Example:
                     // PositionPrice 50 and Price2 -0.5 give a link from 50 to 49.5.
                     case OrderType.StopLimit:
                        if (cap.BuySide)
                        {
                           LinksOnLeft[Math.Min(NumLeft, LinksOnLeft.Length - 1)] = new Link(cap.PositionPrice, cap.PositionPrice + cap.Price2, true, cap.UniqueID);
                           NumLeft = Math.Min(NumLeft + 1, LinksOnLeft.Length);
                        }
                        else
                        {
                           LinksOnRight[Math.Min(NumRight, LinksOnRight.Length - 1)] = new Link(cap.PositionPrice, cap.PositionPrice + cap.Price2, true, cap.UniqueID);
                           NumRight = Math.Min(NumRight + 1, LinksOnRight.Length);
                        }
                        break;
                  }

                  // An old copy is joined to the live modify capsule with the same OrderID. That
                  // capsule's PositionPrice is recomputed first so the link ends where it is drawn
                  // now. The false flag and missing ID mark this as a modify link, separate from
                  // the order links added above.
                  if (cap.IsOldCopy)
                  {
                     TradeCapsule cap2 = VTR.TradeCapsuleList.Find((TradeCapsule a) => { return a.OrderID == cap.OrderID && !a.IsOldCopy && a.IsModify; });
                     if (cap2 != null)
                     {
                        CalcPositionPrice(null, cap2);
                        if (cap.BuySide)
                        {
                           LinksOnLeft[Math.Min(NumLeft, LinksOnLeft.Length - 1)] = new Link(cap.PositionPrice, cap2.PositionPrice, false);
                           NumLeft = Math.Min(NumLeft + 1, LinksOnLeft.Length);
                        }
                        else
                        {
                           LinksOnRight[Math.Min(NumRight, LinksOnRight.Length - 1)] = new Link(cap.PositionPrice, cap2.PositionPrice, false);
                           NumRight = Math.Min(NumRight + 1, LinksOnRight.Length);
                        }
                     }
                  }
               }
            }

            RefreshSides();
         }
         finally
         {
            CalcSideLinesFinished = true;
         }
      }

      /// <summary>
      /// Hides the five action buttons that exist; the quantity button and editor are left alone.
      /// </summary>
      void HideCapsuleButtons()
      {
         if (btCancel != null)
            btCancel.Hide();
         if (btConfirm != null)
            btConfirm.Hide();
         if (btModify != null)
            btModify.Hide();
         if (btInfo != null)
            btInfo.Hide();
         if (btPeg != null)
            btPeg.Hide();
      }

      /// <summary>
      /// Refreshes the totals, then keeps the quantity editor on its capsule or hides it. It then
      /// finds the capsule under the cursor and shows or hides the action buttons for it.
      /// Hit-testing is skipped while a drag is in progress, that is, when MovingGridY is set or
      /// MovingCap is not null, so CapUnderMouse stays null during a drag.
      /// </summary>
      void DoCapsuleButtons(object dummy = null)
      {
         try
         {
            if (IsClosed || IsDisposed)
               return;

            DoBidAskTotals();
            int numQtyCapID = 0;

            if (numQty.Visible)
            {
               // While the editor is visible, its Tag holds the target capsule's UniqueID.
               numQtyCapID = (int) numQty.Tag;
               TradeCapsule capNumQty = null;
               lock (VTR.TradeCapsuleList)
                  capNumQty = VTR.GetCapByID(numQtyCapID);
               // The editor is hidden when its capsule is gone or within one PriceInc of the
               // visible top or bottom. Example: PriceAtTop 100 and PriceInc 0.25 hide it for a
               // capsule at 99.9, since 99.9 > 99.75.
               if ((capNumQty == null) || (capNumQty.PositionPrice > PriceAtTop - (double) (PriceInc)) || (capNumQty.PositionPrice < PriceAtBot + (double) (PriceInc)))
               {
                  btQty?.Hide();
                  numQty?.Hide();

               }
               else
               {
                  ShowCapsuleButton(capNumQty, TradeRoundButton.Type.Qty, true, numQtyBuySide);
               }
            }
            CapUnderMouse = null;
            // The middle-button target is recomputed from zero and compared with the old one at
            // the end, so the depth is redrawn only when it changes.
            int origIDMidButton = CapIDMidButton;
            CapIDMidButton = 0;
            Point cursorPos = Grid.PointToClient(Cursor.Position);
            lock (VTR.TradeCapsuleList)
            {
               // Drops a remembered capsule that has since been removed, so the fallback below
               // cannot pick it.
               if (!VTR.TradeCapsuleList.Contains(PrevButtonCapsule))
                  PrevButtonCapsule = null;
               if (MovingGridY == Int32.MinValue && MovingCap == null)
               {
                  foreach (TradeCapsule t in VTR.TradeCapsuleList)
                  {
                     if (!t.TopInDOM)
                        continue;
                     // Uses the inflated pill, a wider target than the plain RPill test in
                     // GetCapUnderMouse.
                     if (t.RPillInflated.Contains(cursorPos))
                     {
                        CapUnderMouse = t;
                        GetRowColFromClick(cursorPos, out decimal x, out string y, false);
                        if (IsPriceInCell(t.PositionPrice, x))
                        {
                           // Only the move region of a matched capsule makes it the middle-button
                           // target.
                           if (t.TopInDOM && t.RMove.Contains(cursorPos))
                           {
                              CapIDMidButton = t.UniqueID;
                           }
                           break;
                        }
                        CapUnderMouse = null;
                     }
                  }

                  // When nothing is hit, the previous capsule is kept while the cursor stays
                  // within 20 px on either side of its pill and 10 px above or below.
                  if (CapUnderMouse == null && PrevButtonCapsule != null)
                  {
                     Rectangle rect = PrevButtonCapsule.RPill;
                     rect.X -= 20; rect.Width += 40;
                     rect.Y -= 10; rect.Height += 20;
                     if (rect.Contains(cursorPos))
                        CapUnderMouse = PrevButtonCapsule;
                  }
               }
               if (CapUnderMouse != null && CapUnderMouse.UniqueID == numQtyCapID)
                  CapUnderMouse = null; // already have 
               // Remembered before the cut-off check, so a capsule disqualified below can still be
               // picked by the fallback on the next pass.
               PrevButtonCapsule = CapUnderMouse;
               if (CapUnderMouse != null)
               {
                  // Disqualify if the capsule is mostly cut off at the top or bottom of the grid
                  Rectangle rect = CapUnderMouse.RPill;
                  // Fails when under 80% of the pill shows below the header row or above the grid
                  // bottom. Example: RowHeight 20 and a pill from 10 to 30 show (30 - 20) / 20 =
                  // 0.5, so no buttons appear. Adding a double 0 forces floating division.
                  if (rect.Top < Grid.RowHeight && (rect.Bottom - Grid.RowHeight) / (rect.Height + (double) 0) < 0.8)
                     CapUnderMouse = null;
                  else if (rect.Bottom > Grid.Height && (Grid.Height - rect.Top) / (rect.Height + (double) 0) < 0.8)
                     CapUnderMouse = null;
               }

               ShowCapsuleButton(CapUnderMouse, TradeRoundButton.Type.Cancel, false, false);
               ShowCapsuleButton(CapUnderMouse, TradeRoundButton.Type.Confirm, false, false);
               ShowCapsuleButton(CapUnderMouse, TradeRoundButton.Type.Modify, false, false);
               ShowCapsuleButton(CapUnderMouse, TradeRoundButton.Type.Info, false, false);
               // The Peg button appears only for modify or client-only capsules.
               if (CapUnderMouse != null && (CapUnderMouse.IsModify || CapUnderMouse.IsClientOnly))
                  ShowCapsuleButton(CapUnderMouse, TradeRoundButton.Type.Peg, false, false);
               else if (btPeg != null)
                  btPeg.Hide();
               if (CapIDMidButton != origIDMidButton)
               {
                  if (IsLoaded) RedrawDepth();
               }
            }
         }
         catch (Exception ex)
         { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex); }
      }


      /// <summary>
      /// The side panels and overlay repaint from the link arrays built by CalcSideLines. The
      /// unused parameter fits the UIPost callback shape.
      /// </summary>
      void RefreshSides(object dummy = null)
      {
         if (IsClosed || IsDisposed)
            return;
         panLeft.Invalidate();
         panRight.Invalidate();
         Overlay?.Invalidate();
      }
      private void Grid_AfterScroll(object sender, RangeEventArgs e)
      {
         // If we do something that scrolls the screen while we're dragging, then we need to stop dragging to avoid hoses
         StickyCap = null;
         // The visible rows are converted to the price range that DoCapsuleButtons uses to hide
         // the quantity editor.
         int topRow = Grid.TopRow;
         int botRow = Grid.BottomRow;
         PriceAtTop = PriceFromRow(topRow);
         PriceAtBot = PriceFromRow(botRow);
         DOMTooltipHide();
         UIPost(DoCapsuleButtons);
         UIPost(RefreshSides);

         // painted once the scroll's update block has ended (a sticky capsule scrolls inside one): a
         // copy of the grid taken during it is blank
         Overlay?.Invalidate();
      }

      /// <summary>Used to draw the "flip book" or "circle arrow" style animation for modify orders</summary>
      private void DrawModifyArrow(Graphics g, float X1, float w, float Y1, float Y2, bool OnRight, Pen DrawPen)
      {
         w -= 1;
         PointF pt1 = new PointF(X1, Y1);
         PointF pt2 = new PointF(X1, Y2);
         if (Y1 == Y2)
         {
            float R = (w / 2) - 1;
            PointF ptCenter = new PointF(OnRight ? X1 - 2 : X1 + 2, Y1);
            g.DrawEllipse(DrawPen, ptCenter.X - R, ptCenter.Y - R, R * 2, R * 2);
         }
         else
         {
            PointF midPt = new PointF((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2);
            float YDist = pt1.Y - pt2.Y;
            // Radius from chord length d and bulge w: R = w/2 + d²/(8w). Example: w 10 and d 20
            // give R = 5 + 400/80 = 10, so on the right the centre sits at X1 + 10 - 10 = X1.
            float R = w / 2 + (YDist * YDist) / (8 * w);
            float XSign = pt2.X - pt1.X > 0 ? 1 : -1;

            float centerX;
            float centerY;
            if (OnRight)
            {
               centerX = X1 + w - R;
               // Clamped so the centre never passes X1 when the bulge exceeds the radius.
               if (centerX > X1) // If the overlap the squish down to nothing
                  centerX = X1;
               centerY = (Y1 + Y2) / 2;
            }
            else
            {
               centerX = X1 - w + R;
               if (centerX < w)
                  centerX = w;
               centerY = (Y1 + Y2) / 2;
            }
            PointF center = new PointF(centerX, centerY);

            // Atan2 with screen Y flipped gives counterclockwise math degrees, and the negation
            // converts them to the clockwise angles DrawArc expects. The pair is sorted so the
            // sweep is positive.
            float angle1 = -(float) ((Math.Atan2(center.Y - pt1.Y, pt1.X - center.X) * 180) / Math.PI);
            float angle2 = -(float) ((Math.Atan2(center.Y - pt2.Y, pt2.X - center.X) * 180) / Math.PI);
            if (angle1 > angle2)
            {
               float temp = angle1; angle1 = angle2; angle2 = temp;
            }

            try
            {
               if (OnRight)
                  g.DrawArc(DrawPen, new RectangleF(center.X - R, center.Y - R, R * 2, R * 2), angle1, angle2 - angle1);
               else
                  g.DrawArc(DrawPen, new RectangleF(center.X - R, center.Y - R, R * 2, R * 2), angle1 + 180, angle2 - angle1 + 180);
            }
            catch (Exception ex)
            {
               // Logs the inputs and derived centre, radius and angles before the exception is
               // rethrown.
               MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"DrawModifyArrow: Params: X1={X1}, w={w}, Y1={Y1}, Y2={Y2}, OnRight={OnRight} | Values: Center={center}, R={R}, angle1={angle1}, angle1={angle2}");
               // ExceptionDispatchInfo rethrows the same exception with its original stack trace
               // intact.
               var di = ExceptionDispatchInfo.Capture(ex);
               di.Throw();
            }
         }
      }
   }
}
