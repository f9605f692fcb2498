/*
 * Handles drag and drop for the option risk window, along with the quote-driven chart refreshes,
 * the color set menu, mouse-wheel spinning and the streamer wiring that share its state. Dragging
 * out of the grid builds a DataObject from the selected rows, holding symbols, positions and
 * tab-separated text. Dropping into the window reads those formats back, may switch the underlying
 * symbol after asking the user, then adds stock and option rows to Opt, each followed by
 * SyncSymbols, Populate and ResetTheChart. Quote updates go through two lazily created delayed
 * actions, so chart redraws are deferred rather than run on every update. A resetStockAtPrice flag
 * links the two paths: a stock row dropped without a price gets the next nonzero last price.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.Streamer;
using PRIRONOR.RScriptBase;
using PRIRONOR.Charting;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using System.Linq;
using PRIRONOR.TaskDialog;
using Newtonsoft.Json;
using Control = System.Windows.Forms.Control;
using DataObject = System.Windows.Forms.DataObject;
using Trace = System.Diagnostics.Trace;
using PRIRONOR.SettingsUI;
using PRIRONOR.Trading;

namespace PRIRONOR
{
  /// <summary>
  /// This is an easy-to-use Option Window<br />
  /// Drag and drop symbols into the Grid<br />
  /// Drag and Drop to the Quotes Window or the Quote Panel to get the option chain<br />
  /// The graph legends make it so you can quickly hide/show the various lines<br />
  /// Uses an <see cref="IMessageFilter"/> so the mouse wheel spins the quote panel's numeric control<br />
  /// </summary>
  /// <remarks>
  /// Only supports options with one underlying symbol<br />
  /// </remarks>
  public partial class OptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
  {

    #region Delayed Draw for colors / Don't waste too much CPU trying to refresh over and over

    /// <summary>
    /// Gets an instance of the <see cref="MTDelayedAction"/> class<br />
    /// This is used to refresh chart colors
    /// </summary>
    public MTDelayedAction DelayedActionChartRefresh_Stock
    {
      // Lazily creates the stock refresh action. CompareExchange stores the new instance only if
      // the field is still null, and only the caller whose instance was stored configures it, so
      // threads racing here share one action. Its delay of 600 is longer than the option action's
      // 50.
      get
      {
        // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
        if (_delayedActionChartRefresh_Stock == null)
        {
          if (Interlocked.CompareExchange<MTDelayedAction>(ref _delayedActionChartRefresh_Stock, new MTDelayedAction(600, "ChartRefresh-DelayedAction_Stock", "ChartRefresh-DelayedAction restart_Stock"), null) == null)
          {
            // Configured with the window's sync context, the shared _delayedActionCancel token,
            // and an error action of Log.
            _delayedActionChartRefresh_Stock.GetSyncContext = GetSyncContext;
            _delayedActionChartRefresh_Stock.CancelToken = _delayedActionCancel.Token;
            _delayedActionChartRefresh_Stock.ErrorAction = MTErrorObj.Actions.Log;
          }
        }
        return _delayedActionChartRefresh_Stock;
      }
    }
    public MTDelayedAction DelayedActionChartRefresh_Option
    {
      // Same lazy, race-guarded creation as the stock action, with a delay of 50;
      // QuotePanel_DataChanged sets its RestartDelay to 100 or 1000 before each use.
      get
      {
        // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
        if (_delayedActionChartRefresh_Option == null)
        {
          if (Interlocked.CompareExchange<MTDelayedAction>(ref _delayedActionChartRefresh_Option, new MTDelayedAction(50, "ChartRefresh-DelayedAction_Option", "ChartRefresh-DelayedAction restart_Option"), null) == null)
          {
            _delayedActionChartRefresh_Option.GetSyncContext = GetSyncContext;
            _delayedActionChartRefresh_Option.CancelToken = _delayedActionCancel.Token;
            _delayedActionChartRefresh_Option.ErrorAction = MTErrorObj.Actions.Log;
          }
        }
        return _delayedActionChartRefresh_Option;
      }
    }
    #endregion

    #region Grid Drag and Drop DataObject

    /// <summary>
    /// Gets the data for a grid drag and drop event<br />Also will be copied to the clipboard
    /// </summary>
    /// <param name="grid">A <see cref="C1FlexGrid"/> with the data</param>
    /// <param name="ForCOPY">
    /// <para />true = Adds a header line to the ddData./<see cref="DataObject.GetText()">GetText()</see> OR /.GetData(DataFormats./<see cref="DataFormats.Text">Text</see>)
    /// <para />false = Only adds the symbol to the ddData./<see cref="DataObject.GetText()">GetText()</see> OR /.GetData(DataFormats./<see cref="DataFormats.Text">Text</see>)
    /// </param>
    /// <param name="ddData">If you pass in a <see cref="DataObject"/>, it will be used<br />null = a new <see cref="DataObject"/> will be created</param>
    /// <returns><see cref="DataObject"/> = drag capable data with the symbols ... OR ... null if there were no symbols to drag + drop with this routine</returns>
    private DataObject GridGetDragData(C1FlexGrid grid, bool ForCOPY, DataObject ddData = null)
    {
      // Set to true once any selected row yields a usable symbol; while it stays false the method
      // returns null and ddData is left untouched.
      bool none = false;
      List<MTSymbol> lstSymbols = new List<MTSymbol>();
      StringBuilder objRenderPlain = new StringBuilder();

      List<PortItem> lstPos = new List<PortItem>();

      // For a copy, the text starts with a tab-separated header: "Symbol", then the caption of
      // each visible column except CHART, QUOTETREND and PRESSURE, ending with CRLF.
      if (ForCOPY)
      {
        objRenderPlain.Append("Symbol");
        objRenderPlain.Append("\t");
        foreach (Column c in Grid.Cols)
        {
          if (!c.Visible)
            continue;
          switch (c.Name)
          {
            case "CHART":
            case "QUOTETREND":
            case "PRESSURE":
              continue;
          }
          objRenderPlain.Append(c.Caption);
          objRenderPlain.Append("\t");
        }
        objRenderPlain.Append("\r\n");
      }

      // Walks the selected rows top to bottom. The row > 0 test ends the loop at once when the
      // selection starts at row 0 or below, so nothing is collected then.
      for (int row = grid.Selection.TopRow; row > 0 && row <= grid.Selection.BottomRow; row++)
      {
        // Only rows whose UserData is an OptionRiskInfo contribute; other rows are passed over
        // silently.
        if ((grid.Rows[row].UserData) is OptionRiskInfo)
        {
          OptionRiskInfo opt = grid.Rows[row].UserData as OptionRiskInfo;
          // Option rows carry their own symbol, while the stock row uses the window's underlying
          // StrSymbol.
          string sym = opt.IsOption ? opt.Symbol : StrSymbol;

          // Blank symbols and the "**NA**" and "N/A" placeholders are skipped, so such rows add no
          // text, symbol or position.
          if (!string.IsNullOrWhiteSpace(sym) && sym != "**NA**" && sym != "N/A")
          {
            none = true;

            #region Write text, if it can be rendered in plain text
            if (ForCOPY)
            {
              objRenderPlain.Append(sym);
              objRenderPlain.Append("\t");
              foreach (Column gc in Grid.Cols)
              {
                if (!gc.Visible)
                  continue;
                // Numbers get digit grouping and up to eight decimals in the app culture, so
                // 1234.5 becomes "1,234.5". A null cell leaves an empty field but still gets its
                // tab, which keeps the columns aligned.
                if (gc[row] != null)
                {
                  if ((gc[row]).GetType() == typeof(float))
                    objRenderPlain.Append(((float)gc[row]).ToString("#,###,###,###,##0.########", MiscUtil.AppCulture));
                  else if ((gc[row]).GetType() == typeof(double))
                    objRenderPlain.Append(((double)gc[row]).ToString("#,###,###,###,##0.########", MiscUtil.AppCulture));
                  else if ((gc[row]).GetType() == typeof(decimal))
                    objRenderPlain.Append(((decimal)gc[row]).ToString("#,###,###,###,##0.########", MiscUtil.AppCulture));
                  else
                    objRenderPlain.Append(gc[row]);
                }
                objRenderPlain.Append("\t");
              }
            }
            else
            {
              // A drag that is not a copy carries one symbol per line, with no header.
              objRenderPlain.Append(sym);
            }
            objRenderPlain.Append("\r\n");
            #endregion

            // Add PRIRONOR Symbol to the mtSymbols Array
            lstSymbols.Add(new MTSymbol(sym));

            //Positional data
            PortItem pos = new PortItem(sym) { QTY = opt.Qty, Paid = opt.AtPrice };
            // Each position records the row's quantity, with AtPrice as Paid; GridDropHandler
            // reads this format back as serialized text.
            lstPos.Add(pos);
          }
        }
      }

      if (none == false)
        return null;

      // A DataObject passed in is reused, and the formats set below overwrite any it already held.
      if (ddData == null)
        ddData = new DataObject();

      // Positions travel as a serialized string under "PRIRONOR.PortItems", while symbols go in as
      // the list object itself under "PRIRONOR.MTSymbols".
      if (lstPos.Count > 0)
        ddData.SetData("PRIRONOR.PortItems", Serializer.Serialize(lstPos));

      if (lstSymbols.Count > 0)
        ddData.SetData("PRIRONOR.MTSymbols", lstSymbols);

      if (objRenderPlain.Length > 0)
      {
        // The same text is set both as DataFormats.Text and through SetText, so a receiver reading
        // either way gets one string.
        ddData.SetData(DataFormats.Text, objRenderPlain.ToString());
        ddData.SetText(objRenderPlain.ToString(), TextDataFormat.Text);
      }

      return ddData;
    }
    #endregion

    #region Grid Drag Handlers
    /// <summary>Grid drag handler<br />Provides drag feedback and execute drag events<br />Control handling facility</summary>
    /// <param name="sender">Grid</param>
    /// <param name="e">DragEventArgs</param>
    public void Grid_DragEnter(object sender, DragEventArgs e)
    {
      // Dropping onto the grid that started the drag is refused; everything else is handed to
      // DDManager.
      if (sender == DDManager.DragSource)
      {
        e.Effect = DragDropEffects.None;
        return;
      }

      // DO OTHER WORK
      DDManager.OnGridDragEnter(sender, e);
    }

    /// <summary>Grid drag handler<br />Provides drag feedback and execute drag events<br />Control handling facility</summary>
    /// <param name="sender">Grid</param>
    /// <param name="e">EventArgs</param>
    public void Grid_DragLeave(object sender, EventArgs e)
    {
      DDManager.OnGridDragLeave(sender, e);
    }

    /// <summary>Grid drag handler<br />Provides drag feedback and execute drag events<br />Control handling facility</summary>
    /// <param name="sender">Grid</param>
    /// <param name="e">DragEventArgs</param>
    public void Grid_DragOver(object sender, DragEventArgs e)
    {
      // Same self-drop refusal as Grid_DragEnter, repeated on every move so the effect stays None
      // over the source grid.
      if (sender == DDManager.DragSource)
      {
        e.Effect = DragDropEffects.None;
        return;
      }

      // DO OTHER WORK
      DDManager.OnDragOver(sender, e);
    }

    /// <summary>Griddrag feedback event handler<br />Provides drag feedback and execute drag events<br />Control handling facility</summary>
    private void Grid_GiveFeedback(Object sender, GiveFeedbackEventArgs e)
    {
      // DO OTHER WORK
      DDManager.OnGiveFeedback(sender, e);
    }
    #endregion

    #region Quote Panel Events
    private void QuotePanel_DataChanged(IMTData dataSource, EventArgs e)
    {
      // Nothing happens until the panel has symbol data. An update whose last price equals
      // ChartLastPrice is ignored, so only price changes schedule work.
      if (quotePanel.CurrentSymData == null)
        return;
      if (ChartLastPrice == quotePanel.CurrentSymData.Last)
      {
        return;
      }

      // Runs later on the stock delayed action. IsClosed and IsDisposed are checked inside because
      // the window may close before it fires.
      DelayedActionChartRefresh_Stock.ActionDelayedRestart(() =>
      {
        if (IsClosed || IsDisposed)
          return;
        // The previous price detects the first real quote: going from 0 to nonzero rebuilds the
        // chart, while any other change only repaints it.
        double last = ChartLastPrice;
        ChartLastPrice = quotePanel.CurrentSymData.Last;
        // A zero yield box is filled once from the quote's yield; a nonzero yield already present
        // is left alone.
        if (ribYield.Value == 0)
        {
          ribYield.Value = (decimal)quotePanel.CurrentSymData.Yield;
        }


        // When a stock row was dropped without a price, the first nonzero last price becomes its
        // AtPrice and the flag is cleared. The rows and chart are then rebuilt, and the plain
        // repaint below is skipped.
        if (resetStockAtPrice && ChartLastPrice != 0)
        {
          OptionRiskInfo info = Opt.FirstOrDefault(X => !X.IsOption);
          if (info != null)
          {
            info.AtPrice = ChartLastPrice;
            resetStockAtPrice = false;
            Populate();
            ResetTheChart();
            return;
          }
        }

        if (last == 0 && ChartLastPrice != 0)
          ResetTheChart();
        else
          chart.Refresh();
      }, false);


      // to refresh option call/puts we need to do the delayed action thing here as well in order to repaint the chart
      LEDUpdater.UpdateLED(null, true);
      // The option rebuild uses a delay of 100 while there is nothing to graph yet, and 1000 once
      // there is.
      DelayedActionChartRefresh_Option.RestartDelay = (HasDataToDisplayGraph == false ? 100 : 1000);
      DelayedActionChartRefresh_Option.ActionDelayedRestart(() =>
      {
        if (IsClosed || IsDisposed)
          return;
        ResetTheChart();
      }, false);
      return;
    }
    #endregion

    #region IDragTarget
    private bool HasDragSymbol(DragEventArgs e)
    {
      // Only the "PRIRONOR.MTSymbols" format is considered; a drag without it is refused.
      if (e.Data.GetDataPresent("PRIRONOR.MTSymbols"))
      {
        List<MTSymbol> symbols = (List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");

        MTSymbolContract contract = new MTSymbolContract();

        // The first symbol of a listed type decides the answer. Stock, future, index or cash
        // accepts the drop. An option or future option accepts it only if its root belongs to this
        // window's underlying. Other types are skipped, and false results when none qualify.
        foreach (MTSymbol sym in symbols)
        {
          contract.SetSystemSymbol(sym);

          switch (contract.SymbolType)
          {
            case SymbolType.Stock:
            case SymbolType.Future:
            case SymbolType.Index:
            case SymbolType.Cash:
              return true;
            case SymbolType.Option:
            case SymbolType.FutureOpt:
              return HasOptionRootSymbol(contract.Symbol);
          }
        }
      }

      return false;
    }
    private bool HasOptionRootSymbol(string rootSymbol)
    {
      // Chart Symbol is Valid Option Symbol
      if (rootSymbol == StrSymbol)
        return true;

      // A root can also match through the loaded chain, but only when that chain belongs to the
      // current underlying; CurrentChainSymbols then lists the accepted roots.
      if (((MTSymbol)CurrentChain)?.Symbol == StrSymbol)
      {
        if (CurrentChainSymbols.Contains(rootSymbol))
        {
          return true;
        }
      }

      return false;
    }
    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);

      // Copy is offered only for a usable symbol, and only when this window's grid is not the drag
      // source.
      if (HasDragSymbol(e) && (Grid != DDManager.DragSource))
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);

      if (HasDragSymbol(e) && (Grid != DDManager.DragSource))
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }
    #endregion
    #region IDropTarget
    /// <summary>
    /// The work happens inside a UIPost callback, and this returns true as soon as the symbols
    /// format is present. Rows, prompts and the changed flag take effect when the callback runs,
    /// not before this returns. It returns false when the format is missing.
    /// </summary>
    private bool GridDropHandler(C1.Win.C1FlexGrid.C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target)
    {
      bool changed = false;
      if (e.Data.GetDataPresent("PRIRONOR.MTSymbols"))
      {
        base.UIPost((object a) =>
        {
          List<MTSymbol> symbols = (List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");

          MTSymbolContract contract = new MTSymbolContract();
          string sSym = null;
          bool queryHasPositionData = false;
          #region Send ChartPattern Symbol - Stocks get priority
          // Picks the new underlying. The first stock among the dropped symbols wins; only if
          // there is no stock is the first option's Underlying used. queryHasPositionData records
          // that a stock was found.
          foreach (MTSymbol sym in symbols)
          {
            contract = new MTSymbolContract();
            contract.SetSystemSymbol(sym);

            switch (contract.SymbolType)
            {
              case SymbolType.Stock:
                if (sSym == null)
                {
                  sSym = contract.GetSystemSymbol();
                  queryHasPositionData = true;
                }
                break;
            }
          }
          if (sSym == null)
          {
            foreach (MTSymbol sym in symbols)
            {
              contract = new MTSymbolContract();
              contract.SetSystemSymbol(sym);
              switch (contract.SymbolType)
              {
                case SymbolType.Option:
                  if (sSym == null)
                    sSym = contract.Underlying;
                  break;
              }
            }
          }
          #endregion

          // The prompt warns that the change will clear the option rows. It is skipped when the
          // window has no symbol yet ("**NA**") or Opt is empty. Any answer but Yes abandons the
          // whole drop, including the rows below.
          if (!string.IsNullOrEmpty(sSym))
          {
            if (sSym != StrSymbol)
            {
              // The window may close between the drag and this posted callback, and again while
              // the dialog is open, so it is checked both before and after.
              if (IsClosed || IsDisposed)
                return;
              if (StrSymbol != "**NA**")
              {
                DialogResult diagRes = DialogResult.No;
                string Msg = "Changing the underlying symbol from " + Symbol.DisplaySymbol + " to " + sSym + " will clear the Option rows.  Continue?";
                if (Opt.Count == 0)
                  diagRes = DialogResult.Yes;
                else
                  diagRes = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Change Option Risk Underlying Symbol", "ChartPattern Trader")
                                                              , Msg, null, null, null, null, null, null

                                                              , eTaskDialogButtons.YesNo, eSysIcons.Question, eSysIcons.Question, 1);
                if (diagRes != DialogResult.Yes)
                {
                  return;
                }
              }

              if (IsClosed || IsDisposed)
                return;
              SetSymbol(new MTSymbol(sSym), true);
              Populate();
              ResetTheChart();
              changed = true;
            }
          }

          // Only the first stock among the dropped symbols becomes a row; later stocks are
          // skipped. The contract object left from the loops above is reset for each symbol by
          // SetSystemSymbol.
          bool oneAdded = false;
          foreach (MTSymbol sym in symbols)
          {
            contract.SetSystemSymbol(sym);

            switch (contract.SymbolType)
            {
              case SymbolType.Stock:
                if (oneAdded)
                  continue;
                oneAdded = true;

                // Defaults to 100 shares at price 0 when the drop carries none of the position
                // formats.
                double buyPrice = 0;
                int qty = 100;
                try
                {
                  // Position formats are tried in the order TradePositions, TradeTransactions,
                  // PortItems, and only the first one present is read. A present format with no
                  // entry for the symbol sets both quantity and price to 0.
                  if (queryHasPositionData)
                  {
                    #region Query has position data
                    if (e.Data.GetDataPresent("PRIRONOR.TradePositions"))
                    {
                      // TradePositions arrives as the list object itself, while the other two
                      // formats are serialized strings that must be deserialized.
                      List<MTTradePosition> trades
                        = e.Data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;

                      MTTradePosition trade = trades?.FirstOrDefault(X => X.Symbol == sSym);
                      buyPrice = trade?.Paid ?? 0;
                      qty = (int)(trade?.QTY ?? 0);
                    }
                    else if (e.Data.GetDataPresent("PRIRONOR.TradeTransactions"))
                    {
                      List<MTTradeTransaction> trades = null;
                      var o = e.Data.GetData("PRIRONOR.TradeTransactions");
                      if (o is string)
                        trades = Serializer.Deserialize<List<MTTradeTransaction>>((string)o);
                      var trade = trades?.FirstOrDefault(X => X.Symbol == sSym);
                      if (trade == null)
                      {
                        buyPrice = 0;
                        qty = 0;
                      }
                      else
                      {
                        buyPrice = trade.FilledPrice;
                        qty = (int)trade.QTY;
                        // A sell transaction makes the quantity negative, so selling 200 gives
                        // -200, which becomes a short row below.
                        if (trade.IsSell)
                          qty = -qty;
                      }
                    }
                    else if (e.Data.GetDataPresent("PRIRONOR.PortItems"))
                    {
                      List<PortItem> pos = null;
                      var o = e.Data.GetData("PRIRONOR.PortItems");
                      if (o is string)
                        pos = Serializer.Deserialize<List<PortItem>>((string)o);
                      var item = pos?.FirstOrDefault(X => X.Symbol == sSym);
                      buyPrice = item?.Paid ?? 0;
                      qty = (int)(item?.QTY ?? 0);
                    }
                    #endregion
                  }
                }
                catch (Exception ex)
                {
                  // A failure while reading position data is logged, and the row is still added
                  // with whatever price and quantity were reached.
                  MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log | MTErrorObj.Actions.Log,
                    "GridDropHandler in ORA", null, ex);
                }
                // The sign picks long (qty >= 0) or short, and the absolute value is the size, so
                // -200 gives a short row of 200. A price of 0 sets resetStockAtPrice, so the next
                // quote fills it in.
                Opt.Add(new OptionRiskInfo(qty >= 0, Math.Abs(Convert.ToInt32(qty)), buyPrice));
                SyncSymbols();
                if (buyPrice == 0)
                  resetStockAtPrice = true;
                Populate();
                ResetTheChart();
                break;
              case SymbolType.Option:
                // Options dragged from this window or its grid are not added again, so a drag from
                // inside the window cannot duplicate its own rows.
                if (DDManager.DragSource == this || DDManager.DragSource == Grid)
                  continue;
                // Options whose root does not belong to the current underlying are dropped without
                // notice.
                if (HasOptionRootSymbol(contract.Symbol))
                {
                  double buyPrice2 = 0;
                  int qty2 = 0;
                  #region Query has position data
                  // Same three-format lookup as the stock case, but matched on the option's own
                  // symbol instead of the underlying.
                  if (e.Data.GetDataPresent("PRIRONOR.TradePositions"))
                  {
                    List<MTTradePosition> trades
                      = e.Data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;

                    MTTradePosition trade = trades?.FirstOrDefault(X => X.Symbol == sym.Symbol);
                    buyPrice2 = trade?.Paid ?? 0;
                    qty2 = (int)(trade?.QTY ?? 0);
                  }
                  else if (e.Data.GetDataPresent("PRIRONOR.TradeTransactions"))
                  {
                    List<MTTradeTransaction> trades = null;
                    var o = e.Data.GetData("PRIRONOR.TradeTransactions");
                    if (o is string)
                      trades = Serializer.Deserialize<List<MTTradeTransaction>>((string)o);
                    var trade = trades?.FirstOrDefault(X => X.Symbol == sym.Symbol);
                    if (trade == null)
                    {
                      buyPrice2 = 0;
                      qty2 = 0;
                    }
                    else
                    {
                      buyPrice2 = trade.FilledPrice;
                      qty2 = (int)trade.QTY;
                      if (trade.IsSell)
                        qty2 = -qty2;
                    }
                  }
                  else if (e.Data.GetDataPresent("PRIRONOR.PortItems"))
                  {
                    List<PortItem> pos = null;
                    var o = e.Data.GetData("PRIRONOR.PortItems");
                    if (o is string)
                      pos = Serializer.Deserialize<List<PortItem>>((string)o);
                    var item = pos?.FirstOrDefault(X => X.Symbol == sym.Symbol);
                    buyPrice2 = item?.Paid ?? 0;
                    qty2 = (int)(item?.QTY ?? 0);
                  }
                  #endregion
                  changed = true;
                  // An option with no position data, or a zero quantity, becomes one long
                  // contract; a negative quantity still makes a short row.
                  if (qty2 == 0)
                    qty2 = 1;
                  Opt.Add(new OptionRiskInfo(qty2 >= 0, sym.Symbol, Math.Abs(qty2), buyPrice2));
                  SyncSymbols();
                  // When this is the only row in Opt, the date lines are spread out to its
                  // expiration by ResetLines, which reads Opt[0].Exp.
                  if (Opt.Count == 1)
                    ResetLines();
                }
                break;
            }
          }
          // Populate and ResetTheChart run once here for added options or a symbol switch; the
          // stock case has already run them itself.
          if (changed)
          {
            Populate();
            ResetTheChart();
          }
        });
        return true;
      } // GetDataPresent MTSymbols
      else
        return false;
    }
    protected override void OnDragDrop(DragEventArgs e)
    {
      // Drops are routed through DDManager with the grid as the target and GridDropHandler doing
      // the work.
      DDManager.OnGridDragDrop(Grid, e, GridDropHandler);
    }
    #endregion

    #region Extra Routines

    /// <summary>Resets the date lines (that should be active) so they are dispersed in the same interval</summary>
    private void ResetLines()
    {
      // Spreads the active date lines from now to the first row's expiration: the earliest line
      // moves to now, the latest to expiration, and the rest step in between in array order. The
      // step is in whole days. With expiration 30 days away and 4 active lines, the step is 30/3 =
      // 10, giving now, now+10, now+20 and expiration. Now is UTC shifted back 5 hours.
      DateTime now = DateTime.UtcNow.AddHours(-5);
      DateTime exp = Opt[0].Exp;
      int firstDateLine = -1;
      DateTime firstTime = DateTime.MaxValue;
      int lastDateLine = -1;
      DateTime lastTime = DateTime.MinValue;
      int numActive = 0;
      for (int i = 0; i < Chart.DateLines.Length; i++)
      {
        if (Chart.DateLines[i].Active)
        {
          numActive++;
          if (Chart.DateLines[i].Date > lastTime)
          {
            lastDateLine = i;
            lastTime = Chart.DateLines[i].Date;
          }
          if (Chart.DateLines[i].Date < firstTime)
          {
            firstDateLine = i;
            firstTime = Chart.DateLines[i].Date;
          }
        }

      }
      // With no active lines there is nothing to place, and only then do both indexes stay -1.
      // With one active line, that line is both first and last, the step is 0, and it ends at
      // expiration because the last-line rule is applied afterwards.
      if (numActive < 1)
        return;
      Chart.DateLines[firstDateLine].Date = now;
      int diff = numActive <= 1 ? 0 : ((exp - now).Days / (numActive - 1));
      now = now.AddDays(diff);
      for (int i = 0; i < Chart.DateLines.Length; i++)
      {
        if (Chart.DateLines[i].Active)
        {
          if (i == lastDateLine)
            Chart.DateLines[i].Date = exp;
          else if (i != firstDateLine)
          {
            Chart.DateLines[i].Date = now;
            now = now.AddDays(diff);
          }
        }
      }
    }
    #endregion

    #region Property Accessors

    #region Color Stuff

    /// <summary>Identifies which color set is being used. Changes the <see cref="ChartColorSet"/></summary>
    [DefaultValue(null)]
    public string ColorSetID
    {
      // Set changes colors only for a non-blank ID that differs from the current one.
      get { return _colorSetID; }
      set
      {
        // An ID with no matching color set keeps the old colors and ID, but panGreeks still has
        // its background reapplied from the current colors.
        if (_colorSetID != value && (!String.IsNullOrWhiteSpace(value)))
        {
          ChartColorSet csOther = MTSettings.CurrentApp.GetChartColorSet(value);
          if (csOther != null)
          {
            ChartColors = csOther;
            _colorSetID = value;
            // OverFontBold and gear are reset to null whenever the color set actually changes.
            OverFontBold = null;
            gear = null;
          }

          panGreeks.BackColor = ChartColors.Back1;
        }
      }
    }
    /// <summary>Keeps track of the last used color set</summary>
    [DefaultValue(null)]
    public ChartColorSet ChartColors
    {
      get { return _chartColors; }
      set
      {
        // Assigning the same instance again does nothing.
        if (_chartColors == value)
          return;
        _chartColors = value;
      }
    }
    private void PopulateRibColors()
    {
      // The menu is rebuilt only when it is empty or when the user color sets' LastUsed differs
      // from _ribColorsLastUsed.
      if (ribColors.Items.Count > 0 && _ribColorsLastUsed == MTSettings.UserChartColorSets.LastUsed)
        return;

      try
      {
        ribColors.Items.Clear();

        int iCount = 0;

        #region User
        iCount = MTSettings.UserChartColorSets.Count;
        for (int n = 0; n < iCount; n++)
        {
          ChartColorSet item = MTSettings.UserChartColorSets[n];
          // User sets are created with CanDepress true, and app sets below with false. All share
          // the "Colors" toggle group, and the button whose NodeID matches ColorSetID starts
          // pressed.
          var rbt = new RibbonToggleButton { Name = item.NodeID, Text = item.Name, Tag = item, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "Colors", CanBeAddedToQat = false };
          rbt.Click += ribColors_Click;
          int index = ribColors.Items.Add(rbt);
          if (ColorSetID == item.NodeID)
          {
            rbt.Pressed = true;
          }
        }
        #endregion

        iCount = MTSettings.CurrentApp.ChartColorSets.Count;
        // The separator between user and app sets appears only when both lists have entries.
        if (iCount > 0 && ribColors.Items.Count > 0)
        {
          ribColors.Items.Add(new RibbonSeparator());
        }
        #region App
        for (int n = 0; n < iCount; n++)
        {
          ChartColorSet item = MTSettings.CurrentApp.ChartColorSets[n];

          var rbt = new RibbonToggleButton { Name = item.NodeID, Text = item.Name, Tag = item, SelectableInListItem = false, CanDepress = false, ToggleGroupName = "Colors", CanBeAddedToQat = false };
          rbt.Click += ribColors_Click;
          int index = ribColors.Items.Add(rbt);
          if (ColorSetID == item.NodeID)
          {
            rbt.Pressed = true;
          }
        }
        #endregion

        // A final separator and an Edit button open the chart color settings positioned on the
        // current set.
        ribColors.Items.Add(new RibbonSeparator());
        RibbonButton ribEdit = new RibbonButton() { Name = "EDIT", Text = "Edit Color Sets", SelectableInListItem = false };
        ribEdit.Click += (sender, e) =>
             {
               MTSettings.ShowSettingsWindow(typeof(SettingsChartsColors), ColorSetID);
             };
        int key = ribColors.Items.Add(ribEdit);

        // The grip handle is shown only when the items exceed MaxDropDownItems.
        ribColors.GripHandleVisible = ribColors.Items.Count > ribColors.MaxDropDownItems;
      }
      catch (Exception e)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e);
      }
    }

    #endregion
    #region Mouse Wheel Spinning Numeric Control - Used for last price and bid price
    /// <summary>
    /// Turns wheel messages aimed at the numeric spin control, while text is being edited, into
    /// SpinUp and SpinDown calls. Returning true consumes the message; false lets it pass on.
    /// </summary>
    public bool PreFilterMessage(ref Message m)
    {
      try
      {
        // For the wheel message, LParam holds screen x in its low 16 bits and y in its high 16
        // bits; both are read as signed so negative multi-monitor coordinates survive.
        switch (m.Msg)
        {
          case 0x020A:
            {
              // List all here: http://msdn.microsoft.com/en-us/library/ms645618(VS.85).aspx
              POINT pos = new POINT(unchecked((short)(m.LParam.ToInt64() & 0xffff)), unchecked((short)(m.LParam.ToInt64() >> 16)));
              // Mono measures the point from the window under the cursor, not the screen: the cursor's screen position is taken there
              if (WinAPI.IsMono) pos = new POINT(MousePosition.X, MousePosition.Y);
              // The window under the cursor decides whether the wheel belongs to the spin control
              // rather than whatever has focus.
              IntPtr hwnd = WinAPI.WindowFromPoint(pos);
              if (hwnd == NumSpinHandle && EditingTextSoNoNewSymbol == true)
              {
                // WParam's high word is the signed wheel delta; dividing by MouseWheelScrollDelta
                // gives notches, accumulated in _scrollWheelDelta so that fine-grained wheels add
                // up. With two deltas of 60 and a scroll delta of 120, the first adds 0.5, which
                // rounds away from zero to one click up and leaves -0.5. The second brings the
                // total back to 0 and does nothing.
                var delta = unchecked((short)((long)m.WParam >> 16));
                double clicks = (double)delta / (double)System.Windows.Forms.SystemInformation.MouseWheelScrollDelta;
                _scrollWheelDelta += clicks;
                int realClicks = (int)Math.Round(_scrollWheelDelta, MidpointRounding.AwayFromZero);
                if (Math.Abs(realClicks) > 0)
                {
                  _scrollWheelDelta -= realClicks;
                  if (realClicks < 0)
                  {
                    realClicks *= -1;

                    for (int x = 0; x < realClicks; x++)
                    {
                      NumSpinControl.SpinDown();
                    }
                  }
                  else
                  {
                    for (int x = 0; x < realClicks; x++)
                    {
                      NumSpinControl.SpinUp();
                    }
                  }
                }
                return true;
              }
              break;
            }
        }
      }
      catch (Exception e)
      {
        // Logs the exception with WParam both raw and as Int64, then falls through to return
        // false, so the message is not consumed.
        MTErrorObj.ErrorTypes eType = MTErrorObj.ErrorTypes.Error;
        MTErrorObj.Severities eSev = MTErrorObj.Severities.High;
        MTErrorObj.Actions eAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
        string strMsg = string.Format("wParam={0} to64={1}", m.WParam, m.WParam.ToInt64());
        MTError.AddError(eType, eSev, eAction, null, null, e, strMsg);
      }

      return false;
    }
    #endregion

    #region Stream Related

    /// <summary>Current Streaming ID <see cref="Streamer.Streamer">streamer</see><br />Changes the <see cref="LookupSource"/> as well</summary>
    [DefaultValue(null)]
    public string StreamerID
    {
      get
      {
        return _streamerID;
      }
      set
      {
        // LookupSource is recomputed on every set, even when the ID is unchanged.
        LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);
        if (_streamerID != value)
        {
          try
          {
            if (MTLogging.Level(10))
              Debug.WriteLine(String.Format("OptionRiskWindow.StreamerID SET - Changing from {0} to {1}", _streamerID, value));
            // The old stream is unsubscribed and cleared before the new ID is stored, so each
            // early return below leaves the window with no streamer. The finally block raises the
            // change event in every such case.
            StreamUnsubscribe();
            CurrentStreamer = null;
            StreamSubID = 0;
            _streamerID = value;
            if (String.IsNullOrWhiteSpace(_streamerID))
            {
              return;
            }
            if (!Program.CurrentApp.SiteExists(_streamerID))
            {
              return;
            }
            CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "ORA");

            if (CurrentStreamer == null)
            {
              return;
            }

            // A subscription ID is taken at the quote panel's refresh interval, but the stream
            // itself is subscribed only while quotes are active.
            StreamSubID = CurrentStreamer.Subscribe(quotePanel.StreamRefreshInterval);
            if (QuotesActive)
              StreamSubscribe(false, false);

            quotePanel.CurrentStreamer = CurrentStreamer;

          }
          finally
          {
            OnStreamerIDChanged(EventArgs.Empty);
          }
        }
      }
    }

    #endregion

    #region Extra Notify Items
    /// <summary>Is the Quote Panel is active?</summary>
    [DefaultValue(false)]
    private bool QuotesActive
    {
      get
      {
        return _quotesActive;
      }
      set
      {
        // Only real changes act. The panel is always told, but the stream is subscribed or
        // unsubscribed only once the window is loaded and outside a layout reload.
        if (_quotesActive != value)
        {
          _quotesActive = value;
          quotePanel.SetQuotesActive(value, false);

          if (IsLoaded && (!MTSettings.CurrentApp.InLayoutReload))
          {
            if (value)
              StreamSubscribe(false, false);
            else
              StreamUnsubscribe();
          }

          OnQuotesActiveChanged(EventArgs.Empty);
        }
      }
    }
    /// <summary>This increases the font size</summary>
    [DefaultValue(0f)]
    private float FontSizeIncrease
    {
      get
      { return _fontSizeIncrease; }
      set
      {
        // Stored as given, with no range check or redraw here.
        _fontSizeIncrease = value;
      }
    }
    #endregion

    #endregion
  }
}
