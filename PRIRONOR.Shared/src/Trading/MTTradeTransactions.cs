/*
 * Keeps one account's trade transactions in a single list, Items, and merges incoming order
 * records into it by replacing, updating, adding or removing entries and stamping LastUpdatedTicks
 * on what changes. Every read and write locks Items. The merge methods collect changes inside the
 * lock but send notifications only after releasing it, through MTTradeManager.Current, either per
 * transaction or as one account-wide message once a change set grows large. Each merge path passes
 * the incoming and stored records to CheckNewFills, which raises fill events and optional
 * trade-log entries for new recent fills and records their time in LastNewFillDT. SetItems treats
 * its input as the full set and drops anything missing, while AddItems, AddItem and UpdateItems
 * only add or change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{// namespace PRIRONOR.Trading

  public class MTTradeTransactions : ITradeItemsChangedNotifier, IDisposable
  {//class MTTradeTransactions
    /// <summary>
    /// Shared store and the lock object for every member; outside code that needs several steps
    /// without other members interleaving should go through CallLocked.
    /// </summary>
    public TList<MTTradeTransaction> Items = new TList<MTTradeTransaction>();

    public bool HasSymbol(string searchSymbol) { lock (Items) { return Items.Exists(X => X.Symbol == searchSymbol); } }// HasSymbol
    /// <summary>
    /// Uses MTTradeUtil.StatusIsOpen, whereas CountOpen and OpenOrderHashCode test the
    /// OrderStatus.AllOpen flags directly.
    /// </summary>
    public bool HasOpen { get { lock (Items) { return Items.Exists(X => MTTradeUtil.StatusIsOpen(X.StatusID)); } } } // HasOpen
    /// <summary>
    /// Blank or whitespace symbols are skipped and duplicates are kept, one entry per transaction,
    /// so two orders on the same symbol yield that symbol twice.
    /// </summary>
    public List<string> GetSymbols() { var result = new List<string>();                         // GetSymbols

      lock (Items)
      {//lock (Items)
        foreach (var item in Items)
        { if (! string.IsNullOrWhiteSpace(item.Symbol))result.Add(item.Symbol); }
      }//lock (Items)
      return result;
    }// GetSymbols

    /// <summary>
    /// Same filtering as GetSymbols, with each symbol wrapped in a new MTSymbol; duplicates are not
    /// removed.
    /// </summary>
    public List<MTSymbol> GetMTSymbols() { var result = new List<MTSymbol>();                         // GetMTSymbols

      lock (Items)
      {//lock (Items)
        foreach (var item in Items)
        { if (! string.IsNullOrWhiteSpace(item.Symbol))result.Add(new MTSymbol(item.Symbol)); }
      }//lock (Items)
      return result;
    }// GetMTSymbols

    /// <summary>
    /// Returns transactions whose LastUpdatedTicks is strictly greater than olderThenTicks, so it
    /// selects items updated after that tick; with the default 0, an item never stamped (ticks 0)
    /// is left out. RootOnly drops entries that have a ParentOrder.
    /// </summary>
    public List<MTTradeTransaction> GetItems(long olderThenTicks = 0L, bool RootOnly = true) { lock (Items) { return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks && (!RootOnly || X.ParentOrder == null)); } } // GetItems
    public List<MTTradeTransaction> GetItemsByClientOrderID(string value) { lock (Items) { return Items.FindAll(X => X.ClientOrderID == value); } } // GetItemsByClientOrderID
    /// <summary>
    /// Unlike GetItemsByClientOrderID, only root transactions with no ParentOrder are returned.
    /// </summary>
    public List<MTTradeTransaction> GetItemsBySymbol(string value) { lock (Items) { return Items.FindAll(X => X.Symbol == value && X.ParentOrder == null); } } // GetItemsBySymbol
    public List<MTTradeTransaction> GetItemsByOrderIDs(TList<string> list) { lock (Items) { return Items.FindAll(X => list.Contains(X.OrderID)); } } // GetItemsByOrderIDs
    /// <summary>
    /// Blank IDs return null without locking, and the first match wins if OrderIDs repeat. Other
    /// members call this while already holding the lock, which works because a C# lock is
    /// re-entrant on the same thread.
    /// </summary>
    public MTTradeTransaction GetItem(string orderID) { if (string.IsNullOrWhiteSpace(orderID)) return null;              // GetItem
      lock (Items) { return Items.FirstOrDefault(X => X.OrderID == orderID); } }            // GetItem
    /// <summary>
    /// UTC time at which CheckNewFills last reported a new recent fill through any merge method;
    /// Clear resets it to MinValue.
    /// </summary>
    public DateTime LastNewFillDT { get; set; } = DateTime.MinValue;                    // LastNewFillDT

    /// <summary>
    /// Removes everything and resets LastNewFillDT; an empty list returns at once with no
    /// notification.
    /// </summary>
    public void Clear(bool Notify = true) {                                             // Clear
      TList<MTTradeTransaction> temp = null;
      
      lock (Items)
      {//lock(Orders)
        if (Items.Count == 0) return;                                                   // skip no items
        // The snapshot is taken only when notifying, so the removed items can be reported after
        // the lock is released.
        if (Notify) temp = new TList<MTTradeTransaction>(Items);
        Items.Clear();
        LastNewFillDT = DateTime.MinValue;
      }//lock()

      if (Notify)
      {// notify
        // More than two removed items send one account-wide CLEAR message instead of per-item
        // ones: three items give one CLEAR, while two give two detailed notifications.
        if (temp.Count > 2) NotifyItemsChangedDetailedMultiTrans("CLEAR");
        else OnItemsChangedDetailed(temp);
        OnItemsChanged();
      }// notify

    }//  Clear

    /// <summary>
    /// Updates a stored record in place through its Update method. Returns false for null or an
    /// unknown OrderID, and true otherwise even when nothing changed, in which case no notification
    /// is sent.
    /// </summary>
    public bool UpdateItem(MTTradeTransaction newItem, FillHandling fillHandling = FillHandling.None, bool Notify = true, bool allowFillChange = false, bool allowCancelChange = false) {
      if (newItem == null) return false;                                                                     // update orders

      lock (Items)
      {//lock (Items)
        var oldItem = GetItem(newItem.OrderID);        if (oldItem == null) return false; ;              // existing record

        // Fills are checked against oldItem before oldItem.Update is applied to it.
        if (CheckNewFills(newItem, oldItem, fillHandling)) LastNewFillDT = DateTime.UtcNow;

        if (! oldItem.Update(newItem, allowFillChange, allowCancelChange)) Notify = false;
      }//lock (Items)

      // The detailed notice carries newItem, the incoming record, not the stored oldItem it was
      // merged into.
      if (Notify) { OnItemsChangedDetailed(newItem); OnItemsChanged(); };

      return true;
    }//UpdateItem


    /// <summary>
    /// Renames a stored transaction from oldID to newID and returns false for blank IDs or an
    /// unknown oldID. Nothing checks whether newID is already in use.
    /// </summary>
    public bool UpdateItemID(string oldID, string newID, bool Notify = true) {
      if (string.IsNullOrWhiteSpace(oldID) || string.IsNullOrWhiteSpace(newID)) return false;                                                                     // update orders

      MTTradeTransaction newTrans = null;
      MTTradeTransaction oldTrans = null;

      lock (Items)
      {//lock (Items)
        oldTrans = GetItem(oldID);                          if (oldTrans == null) return false;        
        // Copy(true) is taken before OrderID changes; both that copy and the renamed stored record
        // are then sent as detailed notifications.
        newTrans = oldTrans.Copy(true);
        oldTrans.OrderID = newID;
      }//lock (Items)

      if (Notify)
      {//Notify
        OnItemsChangedDetailed(newTrans);
        OnItemsChangedDetailed(oldTrans);
        OnItemsChanged();
      }//Notify

      return true;
    }//UpdateItemID

    /// <summary>
    /// Callback the merge methods invoke with the stored record (null when new) and the incoming
    /// one, always passing null rejection text and default flags.
    /// </summary>
    public delegate void TradeAddLogHandler(MTTradeTransaction existingOrder, MTTradeTransaction newOrder, string rejectionText, bool ignoreModify = false, bool useOrderDate = false, bool? addOriginal = null);

    /// <summary>
    /// None skips fill detection, Notify raises OrderFilled events, and NotifyLog also writes a
    /// trade-log entry per fill.
    /// </summary>
    public enum FillHandling { None = 0, Notify = 1, NotifyLog = 2 }

    /// <summary>
    /// Merges a batch without removing records absent from it. Returns true if any record was
    /// added, replaced or reported changed by Update.
    /// </summary>
    public bool UpdateItems(IEnumerable<MTTradeTransaction> itemList, FillHandling fillHandling = FillHandling.None, bool allowFillChange = false, bool allowCancelChange = false, TradeAddLogHandler logHandler = null) {          // update orders
      if (itemList == null) return false;

      var changed = false;
      var notificationList = new TList<MTTradeTransaction>();
      bool changedSpecial = false;

      lock (Items)
      {//lock (Items)
        foreach (var rec in itemList)
        {//forachitem
          // Matches by OrderID only, and logHandler sees each pair before any change is made.
          var existing = Items.FirstOrDefault(X => X.OrderID == rec.OrderID);
          logHandler?.Invoke(existing, rec, null);


          // new transaction
          if (existing == null)
          {// new 
            // New records are stored as given, stamped, and checked for fills against no prior
            // record, so every recent fill on them counts.
            rec.LastUpdatedTicks = DateTime.UtcNow.Ticks;
            Items.Add(rec);
            changed = true;
            notificationList.Add(rec);
            if (CheckNewFills(rec, null, fillHandling))
              LastNewFillDT = DateTime.UtcNow;


            continue;



          }// new 

          // if its an update set update time
          rec.LastUpdatedTicks = DateTime.UtcNow.Ticks;

          // check for new fills and notify
          if (CheckNewFills(rec, existing, fillHandling))
            LastNewFillDT = DateTime.UtcNow;

          // A conditional record replaces the stored one outright when the stored one was not
          // conditional or its first child order ID differs, so the incoming linkage is kept
          // rather than merged into the old object. Any such replacement switches the batch to one
          // account-wide UPDATEITEMS message.
          if (rec.ConditionalType != OrderConditionalType.None && (existing.ConditionalType == OrderConditionalType.None || rec.FirstChildTransactionOrderID != existing.FirstChildTransactionOrderID))
          {// replace conditional linked item to update linked order
            Items.Remove(existing);
            Items.Add(rec);
            changed = true;
            changedSpecial = true;
            continue;
          }// replace conditional linked item to update linked order

          // A stored plain order that now arrives as a complex option is likewise replaced whole
          // instead of being updated.
          if (rec.IsComplexOption && existing.ComplexOptType == OrderComplexOptionType.None)
          {// replace item that became a complex option
            Items.Remove(existing);
            Items.Add(rec);
            changed = true;
            changedSpecial = true;
            continue;
          }// replace item that became a complex option

          // update existing transaction

          if (existing.Update(rec, allowFillChange, allowCancelChange))
          {// actual update
            changed = true;
            // Only updates that Update reports as real changes are listed, and the incoming rec,
            // not existing, goes into the notification list.
            notificationList.Add(rec);
          }// actual update
        }//forachitem
      }//lock (Items)

      // One replacement anywhere in the batch suppresses per-item notices for the whole batch,
      // including plain adds and updates.
      if (changedSpecial)
      {// send notification
        NotifyItemsChangedDetailedMultiTrans("UPDATEITEMS");
        OnItemsChanged();
      }// send notification
      else
      if (changed)
      {//changed do notify outside of locks
        OnItemsChangedDetailed(notificationList);
        OnItemsChanged();
      }//changed do notify outside of locks

      return changed;
    }//UpdateItems

    /// <summary>
    /// Removes the first record with the given OrderID and notifies outside the lock; returns false
    /// for a blank or unknown ID.
    /// </summary>
    public bool RemoveItem(string orderID) {
      if (string.IsNullOrWhiteSpace(orderID)) return false;

      
      MTTradeTransaction removedOrder = null;
      
      lock (Items)
      {//lock (Orders)
        removedOrder = Items.FirstOrDefault(X => X.OrderID == orderID);
        if (removedOrder == null) return false;                         // already removed
        Items.Remove(removedOrder);
      }//lock (Orders)

      OnItemsChangedDetailed(removedOrder);
      OnItemsChanged();

      return true;
    }//RemoveItem



    /// <summary>
    /// Makes Items match newItems. Stored records whose OrderID and ParentOrderID pair is missing
    /// from newItems are dropped, unseen records are added, and changed ones are swapped for the
    /// incoming object. Null or empty input clears the list. Returns true when anything was
    /// removed, added or replaced.
    /// </summary>
    public bool SetItems(IEnumerable<MTTradeTransaction> newItems, bool IgnoreOldTransDate = false, FillHandling fillHandling = FillHandling.None, bool RetainCancels = false,bool checkParent = false, TradeAddLogHandler logHandler = null) {
      bool result = false;

      TList<MTTradeTransaction> changedList = null;

      lock (Items)
      {//lock (Items)
        // newItems is enumerated several times here and below, so a lazy sequence is re-evaluated
        // on each pass.
        if (newItems == null || newItems.Count() == 0)
        {//no new items - clear
          if (Items.Count > 0)
          {// have items!!! - clear so update
            result = true;
            changedList = new TList<MTTradeTransaction>(Items);
            Items.Clear();
          }// have items!!! - clear so update
        }//no new items - clear
        else
        {//have new items

          // Records to drop are listed first so they can be notified, then the same predicate
          // removes them. Example: stored A (parent P) and B, incoming A (parent P) and C gives B
          // dropped, A compared and C added.
          changedList = (TList<MTTradeTransaction>)Items.FindAll(X => newItems.FirstOrDefault(Y => Y.OrderID == X.OrderID && Y.ParentOrderID == X.ParentOrderID) == null);
          result = 0 < Items.RemoveAll(X => newItems.FirstOrDefault(Y => Y.OrderID == X.OrderID && Y.ParentOrderID == X.ParentOrderID) == null);
          foreach (var newItem in newItems)
          {//foreach newItem
            // Matching here uses OrderID alone. An incoming record whose ParentOrderID changed had
            // its stored twin removed above, so it is added here as new.
            var oldItem = Items.FirstOrDefault(X => X.OrderID == newItem.OrderID);

            
            // its a new item no comparison
            if (oldItem == null)
            {//not found - new item
              logHandler?.Invoke(oldItem, newItem, null);
              newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
              Items.Add(newItem);
              result = true;
              changedList.Add(newItem);
            }//not found - new item
            else
            if (! oldItem.SameAs(newItem,checkParent))
            {//changed
              // With IgnoreOldTransDate set, an incoming record whose OrderDT is earlier than the
              // stored one's is not applied, and the stored record stays.
              if (! IgnoreOldTransDate || newItem.OrderDT >= oldItem.OrderDT)
              {//new item has newer datetime
                result = true;
                changedList.Add(newItem);

                logHandler?.Invoke(oldItem, newItem, null);
                double fQty = newItem.FilledQTY;
                // When the filled quantity is non-zero and unchanged, the stored Fills list is
                // carried onto the incoming record. Example: both report 100 filled, so the old
                // fills are kept; 0 filled, or 100 against 150, keeps the incoming fills.
                if (fQty != 0 && oldItem.FilledQTY == fQty) newItem.Fills = oldItem.Fills;

                if (!Items.Remove(oldItem))
                {
                  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log
                                         , $"MTTradeTransactions.SetItems: problem removing existing order: RecID={oldItem.RecID} AccountID={oldItem.AccountID} OrderID={oldItem.OrderID}"
                                         , MiscUtil.StackTrace);
                  MTError.AddError(err);

                }
                // Record IDs and, with checkParent, the parent link come from the stored object,
                // because the incoming object takes its place in Items.
                newItem.UpdateRecIDs(oldItem);

                if (checkParent) newItem.ParentOrder = oldItem.ParentOrder;

                newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                if (newItem.ParentOrder != null)
                {
                  // Stamping the root as well lets GetItems with RootOnly pick up a change made to
                  // any child.
                  var root = newItem.RootOrder; root.LastUpdatedTicks = newItem.LastUpdatedTicks;
                }
                // A blank incoming ClientOrderID inherits the stored one.
                if (string.IsNullOrWhiteSpace(newItem.ClientOrderID)) newItem.ClientOrderID = oldItem.ClientOrderID;
                Items.Add(newItem);
              }//new item has newer datetime

              // With RetainCancels, a stored record already Canceled or Filled passes that status
              // and its Cancelable and Editable flags to the incoming record, so the incoming data
              // cannot move it back to another status.
              if (RetainCancels && (oldItem.StatusID & (OrderStatus.Canceled | OrderStatus.Filled)) != 0)
              {//Retain cancel
                newItem.StatusID = oldItem.StatusID;
                newItem.Cancelable = oldItem.Cancelable;
                newItem.Editable = oldItem.Editable;
              }//Retain cancel

            }//changed
            else
            {//same-remove from worklist
              // Unchanged records are still swapped for the incoming object, keeping record IDs
              // and optionally the parent; they are stamped but not notified.
              if (!Items.Remove(oldItem))
              {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log
                                       , $"MTTradeTransactions.SetItems: problem removing existing order: RecID={oldItem.RecID} AccountID={oldItem.AccountID} OrderID={oldItem.OrderID}"
                                       , MiscUtil.StackTrace);
                MTError.AddError(err);

              }
              newItem.UpdateRecIDs(oldItem);
              if (checkParent) newItem.ParentOrder = oldItem.ParentOrder;
              newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
              Items.Add(newItem);
            }//same-remove from worklist


            // Fills are checked for every incoming record, including unchanged and date-skipped
            // ones; for new records oldItem is null.
            if (CheckNewFills(newItem, oldItem, fillHandling))
              LastNewFillDT = DateTime.UtcNow;
          }//foreach newItem
        }//have new items
      }//lock (Items)

      if (result)
      {//got changed items
        // More than four changed records send one SETITEMS message, and four or fewer are notified
        // one by one. Records removed on the clear path count too.
        if (changedList.Count > 4) NotifyItemsChangedDetailedMultiTrans("SETITEMS");
        else OnItemsChangedDetailed(changedList);
        OnItemsChanged();
      }//got changed items
      return result;
    }//SetItems

    /// <summary>
    /// Like SetItems but never removes missing records; empty or null input returns false.
    /// </summary>
    public bool AddItems(IEnumerable<MTTradeTransaction> newItems, bool IgnoreOldTransDate = false, FillHandling fillHandling = FillHandling.None, bool RetainCancels = false) {
      if (newItems == null || newItems.Count() == 0) return false;

      bool result = false;

      var changedList = new TList<MTTradeTransaction>();
      lock (Items)
      {//lock (Items)
        foreach (var newItem in newItems)
        {//foreach newItem
          var oldItem = Items.FirstOrDefault(X => X.OrderID == newItem.OrderID);

          // its a new item no comparison
          if (oldItem == null)
          {//not found - new item
            newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
            Items.Add(newItem);
            result = true;
            changedList.Add(newItem);
          }//not found - new item
          else
          if (! oldItem.SameAs(newItem))
          {//changed
            result = true;
            changedList.Add(newItem);
            // Unlike in SetItems, a differing record is counted and notified even when the date
            // check keeps the stored one.
            if (! IgnoreOldTransDate || newItem.OrderDT >= oldItem.OrderDT)
            {//new item has newer datetime

              if (! Items.Remove(oldItem))
              {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log
                                       , $"MTTradeTransactions.AddItems: problem removing existing order: RecID={oldItem.RecID} AccountID={oldItem.AccountID} OrderID={oldItem.OrderID}"
                                       , MiscUtil.StackTrace);
                MTError.AddError(err);

              }
              newItem.UpdateRecIDs(oldItem);
              // The stored parent is kept when the incoming record has none, or when both have one
              // and the incoming parent has a lower InstanceID; the conditional type is then
              // restored if the incoming one is None. Example: incoming parent InstanceID 5 and
              // stored parent 8 gives the stored parent.
              if (newItem.ParentOrder == null || (oldItem.ParentOrder != null && newItem.ParentOrder.InstanceID < oldItem.ParentOrder.InstanceID))
              {
                newItem.ParentOrder = oldItem.ParentOrder;
                if (newItem.ConditionalType == OrderConditionalType.None && newItem.ConditionalType != oldItem.ConditionalType) newItem.ConditionalType = oldItem.ConditionalType;
              }
              newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
              if (string.IsNullOrWhiteSpace(newItem.ClientOrderID)) newItem.ClientOrderID = oldItem.ClientOrderID;
              if (newItem.ParentOrder != null)
              {
                var root = newItem.RootOrder; root.LastUpdatedTicks = newItem.LastUpdatedTicks;
                // The parent's child list receives the new object in place of the entry with the
                // same OrderID, so the parent does not keep pointing at the replaced record.
                if (newItem.ParentOrder.ChildTransactions != null)
                {
                  newItem.ParentOrder.ChildTransactions.RemoveAll(X => X.OrderID == newItem.OrderID);
                  newItem.ParentOrder.ChildTransactions.Add(newItem);
                }
              }
              Items.Add(newItem);
            }//new item has newer datetime

            // Also retains Expired here, and restores Fills when the incoming record has none.
            if (RetainCancels && (oldItem.StatusID & (OrderStatus.Canceled | OrderStatus.Expired | OrderStatus.Filled)) != 0)
            {//Retain cancel
              newItem.StatusID = oldItem.StatusID;
              newItem.Cancelable = oldItem.Cancelable;
              newItem.Editable = oldItem.Editable;
              if (newItem.Fills == null) newItem.Fills = oldItem.Fills;
            }//Retain cancel

          }//changed

          // A detected fill also restamps LastUpdatedTicks, so GetItems picks the record up.
          if (CheckNewFills(newItem, oldItem, fillHandling))
          {
            LastNewFillDT = DateTime.UtcNow;
            LastNewFillDT = DateTime.UtcNow;
            newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
          }

        }//foreach newItem
      }//lock (Items)

      if (result)
      {// GOT changed items
        OnItemsChangedDetailed(changedList);
        OnItemsChanged();
      }// GOT changed items

      return result;
    }//AddItems

    /// <summary>
    /// Adds or replaces one record. A replacement always inherits the stored parent. Returns true
    /// only when Items changed.
    /// </summary>
    public bool AddItem(MTTradeTransaction newItem, bool Notify = true, FillHandling fillHandling = FillHandling.None) {
      if (newItem == null) return false;

      bool result = false;

      lock (Items)
      {//lock (Items)
        var oldItem = Items.FirstOrDefault(X => X.OrderID == newItem.OrderID);

        // its a new item no comparison
        if (oldItem == null)
        {//not found - new item
          newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
          Items.Add(newItem);
          result = true;
        }//not found - new item
        else
        if (! newItem.SameAs(oldItem))
        {//changed
          result = true;
          Items.Remove(oldItem);
          newItem.UpdateRecIDs(oldItem);
          newItem.ParentOrder = oldItem.ParentOrder;
          newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
          if (newItem.ParentOrder != null)
          {
            var root = newItem.RootOrder; root.LastUpdatedTicks = newItem.LastUpdatedTicks;
          }
          if (string.IsNullOrWhiteSpace(newItem.ClientOrderID)) newItem.ClientOrderID = oldItem.ClientOrderID;
          Items.Add(newItem);
        }//changed

          // Runs whether or not anything changed, so fills are checked even on an unchanged
          // record.
          if (CheckNewFills(newItem, oldItem, fillHandling))
            LastNewFillDT = DateTime.UtcNow;

      }//lock (Items)

      if (result && Notify)
      {// GOT changed items
        OnItemsChangedDetailed(newItem);
        OnItemsChanged();
      }// GOT changed items

      return result;

    }//AddItem

    /// <summary>
    /// Raises an OrderFilled event through MTTradeManager.Current for each fill that is in
    /// newTrans.Fills but not in the old fills, as judged by the equality Except uses, and that is
    /// no more than one hour old by synced UTC time. Returns true if any such fill was found.
    /// </summary>
    public bool CheckNewFills(MTTradeTransaction newTrans, MTTradeTransaction oldTrans, FillHandling fillHandling) {
      bool result = false;

      if (fillHandling == FillHandling.None || newTrans == null || newTrans.Fills == null) return result;

      var newFills = newTrans.Fills;                                                // get new fills
      List<MTTradeTransactionsFill> oldFills = null;
      if (oldTrans == null || oldTrans.Fills == null) oldFills = new List<MTTradeTransactionsFill>();                  // no prior fills
      else
      {//existing order
        // When the filled quantity is unchanged, the fill lists are not compared and false is
        // returned.
        if (oldTrans.FilledQTY == newTrans.FilledQTY) return result;                // no change to filled
        oldFills = oldTrans.Fills;
      }//existing order

      var adjustedFills = newFills.Except(oldFills).ToList();

      DateTime cutOffDT = MTUtil.UtcNowSynced.AddHours(-1);

      foreach (var adjFill in adjustedFills)
      {//foreachadjFill
        // A fill without its own time uses the transaction's LastTransactionDT. Example: synced
        // now 10:00 gives a cut-off of 09:00, so a fill at 08:30 is skipped and one at 09:15 is
        // raised.
        var fillDT = adjFill.FillDT;  if (fillDT == DateTime.MinValue) fillDT = newTrans.LastTransactionDT;

        if (fillDT < cutOffDT) continue;

        result = true;
        var args = new OrderFilledEventArgs(newTrans,adjFill.QTY, adjFill.Price);
        MTTradeManager.Current.OnOrderFilled(args);

        if (fillHandling == FillHandling.NotifyLog)
        {//Notify Log
          var priceStr = MTTradeManager.PRICE_FORMAT;
          var qtyStr = MTTradeManager.QTY_FORMAT;
          // Crypto symbols use the crypto price and quantity formats.
          if (MTSymbolContract.IsCryptoCurrency(newTrans.Symbol))
          {
            priceStr = MTTradeManager.CRYPTOPRICE_FORMAT;
            qtyStr = MTTradeManager.CRYPTOQTY_FORMAT;
          }

          var psFormat = $"{(newTrans.IsBuy ? "Bought" : "Sold")} {newTrans.Symbol} {adjFill.QTY.ToString(qtyStr, MTTradeManager.CurrentCulture)} @ {adjFill.Price.ToString(priceStr, MTTradeManager.CurrentCulture)} : {newTrans.GetDescription()}";
          // Partial versus full fill comes from the transaction's IsPartialFill, not from the
          // single fill being logged.
          var logRec = new MTTradeLogRec(newTrans.SiteID, newTrans.AccountID) { OrderID = newTrans.OrderID, Action = newTrans.Action, Activity = newTrans.IsPartialFill ? ActivityType.OrderPartialFill : ActivityType.OrderFill, Symbol = newTrans.Symbol, Desc = psFormat };
          MTTradeManager.Current.TradeLog.AddItem(logRec);
        }//Notify Log

      }//foreachadjFill

      return result;
    }//CheckNewFills

    public string SiteID { get; set; }
    public string AccountID { get; set; }
    public string AccountKey { get; set; }

    public int Count { get { lock (Items) { return Items.Count; } } } // Count

    /// <summary>
    /// Counts records carrying any OrderStatus.AllOpen flag.
    /// </summary>
    public int CountOpen { get { lock (Items) { return Items.Count(X => (X.StatusID & OrderStatus.AllOpen) != 0); } } } // CountOpen 

    /// <summary>
    /// Hashes the sorted OrderIDs of open orders so callers can detect a change in the open set; an
    /// empty set gives 0.
    /// </summary>
    public int OpenOrderHashCode {
      get {
        List<string> openList = null;
        lock (Items) { openList = Items.Cast<MTTradeTransaction>().Where(X => (X.StatusID & OrderStatus.AllOpen) != 0).OrderBy(X => X.OrderID).Select(X => X.OrderID).ToList(); }
        var result = GetOrderListHashCode(openList);
        return result;
      }   // get order ID list hash code for open orders
    }// OpenOrderHashCode


    /// <summary>
    /// Writes one Trace line per transaction with IDs, status, limit, stop price for stop-type
    /// orders, and parent and child details; with no list given it uses Items.
    /// </summary>
    public void LogTransactions(string debugLABEL, IEnumerable<MTTradeTransaction> itemList = null) {
      if (itemList == null) itemList = Items;

      if (itemList == null) return;


      var astrans = new StringBuilder();

      foreach (var q in itemList)
      {//foreachq
        astrans.Append(string.Format("\tRecID = {0} \tInstanceID: {1} \tOrderID: {2} \tStatus: {3} \tLIMIT: {4}", q.RecID, q.InstanceID, q.OrderID, q.StatusID, q.LimitPrice));
        switch (q.OrderType)
        {
          case OrderType.StopMarket:
          case OrderType.StopLimit:
          case OrderType.TStop:
          case OrderType.TStopPT:
          case OrderType.TStopDLR:
          case OrderType.TStopTick:
          case OrderType.TStopLimit: astrans.Append($" \tSTOP: {q.StopPrice}"); break;
        }

        if (q.ParentOrder == null) astrans.Append(" \tNo PARENT");
        else astrans.Append(string.Format(" \tPARENT: RecID = {0} \tInstanceID: {1} \tOrderID: {2} \tStatus: {3}", q.ParentOrder.RecID, q.ParentOrder.InstanceID, q.ParentOrderID, q.ParentOrder.StatusID));
        if (q.ChildTransactions == null) astrans.Append(" \tNo Children");
        else
        {//has child transactions
          foreach (var child in q.ChildTransactions)
          {//foreachchild
            astrans.Append(string.Format(" \tCHILD: RecID = {0} \tInstanceID: {1} \tOrderID: {2}  \tStatus: {3}", child.RecID, child.InstanceID, child.OrderID, child.StatusID));
          }//foreachchild
        }//has child transactions
        astrans.AppendLine();
      }//foreachq
      Trace.WriteLine($"{debugLABEL} TRANS:\r\n{astrans}", "DEBUG TRANS");

    }//LogTransactions
    // -----------------------------------------------------------------
    private bool disposedValue = false; // To detect redundant calls


    /// <summary>
    /// Sorts, joins with commas and hashes, so input order does not matter: [B, A] and [A, B] both
    /// hash "A,B". string.GetHashCode is not guaranteed stable across processes, so compare results
    /// only within one run.
    /// </summary>
    public static int GetOrderListHashCode(List<string> values) {
      if (values == null || values.Count == 0) return 0;
      var sortedList = String.Join(",", values.OrderBy(q => q));
      var result = sortedList.GetHashCode();
      return result;
    }   // get order ID list hash code

    // -----------------------------------------------------------------
    public event EventHandler ItemsChanged;
    /// <summary>
    /// The On* methods below forward changes to MTTradeManager.Current; only the _on* methods raise
    /// this class's own ItemsChanged and ItemsChangedDetailed events.
    /// </summary>
    public event ItemChangedDetailedEventHandler ItemsChangedDetailed;
    // -----------------------------------------------------------------
    public void OnItemsChanged() { MTTradeManager.Current.NotifyItemsChanged(this); }
    // -----------------------------------------------------------------
    public void OnItemsChangedDetailed(MTTradeTransaction trans) { MTTradeManager.Current.NotifyItemsChangedDetailed(trans); }
    // -----------------------------------------------------------------
    public void OnItemsChangedDetailed(IEnumerable<MTTradeTransaction> itemList) { if (itemList == null) return; foreach (var q in itemList) { MTTradeManager.Current.NotifyItemsChangedDetailed(q); } }
    // -----------------------------------------------------------------
    public void NotifyItemsChangedDetailedMultiTrans(string updateType) { if (string.IsNullOrWhiteSpace(updateType)) return; MTTradeManager.Current.NotifyItemsChangedDetailedMultiTrans(this.AccountKey, updateType); }
    // -----------------------------------------------------------------
    public void _onItemsChanged() { if (ItemsChanged != null) ItemsChanged(this, EventArgs.Empty); }
    // -----------------------------------------------------------------
    public void _onItemsChangedDetailed(ItemChangedDetailedArgs args) { ItemsChangedDetailed?.Invoke(this, args); }
    // -----------------------------------------------------------------
    public void CallLocked(Action code) { lock (Items) { code(); } }
    // -----------------------------------------------------------------

    #region Dispose Pattern

    protected virtual void Dispose(bool disposing)
    {
      // disposedValue makes repeated Dispose calls do nothing.
      if (!disposedValue)
      {
        if (disposing)
        {
          // Items is the only resource released.
          Items.Dispose();
        }

        disposedValue = true;
      }
    }
    /// <summary>
    /// There is no finalizer, so this class itself never calls Dispose(false).
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    #endregion
  }//class
}//namespace
