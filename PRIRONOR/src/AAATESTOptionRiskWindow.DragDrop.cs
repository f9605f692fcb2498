/*
 * Handles drag-and-drop, copy data and quote-driven refresh for the option risk window's grid.
 * GridGetDragData turns the selected rows into a DataObject with plain text, a symbol list and
 * serialized position items, and _getGridCellImageFromRows draws a cascaded image of up to four of
 * those rows. On a drop, DDManager calls CustonGridDropHandler, which posts work to the UI thread:
 * it picks a primary underlying, may switch the symbol, adds stock and option rows to Opt, then
 * calls Populate and ResetTheChart. The shared state is Opt, StrSymbol, ChartLastPrice and
 * resetStockAtPrice; QuotePanel_DataChanged reads them to debounce chart refreshes and to fill in
 * a missing stock price.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.RScriptBase;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR{
/// <summary>
/// Option Range Analyzer Window
/// </summary>
public partial class AAATESTOptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject {
   #region Public Properties

   /// <summary>
   /// Creates the 600 ms debounced action lazily. CompareExchange publishes only the first instance
   /// when threads race, and only the thread whose exchange stored it sets the sync context, cancel
   /// token and error handling.
   /// </summary>
   public MTDelayedAction DelayedActionChartRefresh_Stock{get{
      if( _delayedActionChartRefresh_Stock==null){
         if(Interlocked.CompareExchange(ref _delayedActionChartRefresh_Stock,new MTDelayedAction(600,"ChartRefresh-DelayedAction_Stock","ChartRefresh-DelayedAction restart_Stock"),null)==null){//600
            _delayedActionChartRefresh_Stock.GetSyncContext=GetSyncContext;
            _delayedActionChartRefresh_Stock.CancelToken=_delayedActionCancel.Token;
            _delayedActionChartRefresh_Stock.ErrorAction=MTErrorObj.Actions.ShowToUser;
         }
      }
      return _delayedActionChartRefresh_Stock;
   }}
   /// <summary>
   /// Uses the same lazy pattern with a 50 ms delay, but QuotePanel_DataChanged overwrites
   /// RestartDelay on every quote before restarting it.
   /// </summary>
   public MTDelayedAction DelayedActionChartRefresh_Option{get{
      if( _delayedActionChartRefresh_Option==null){
         if(Interlocked.CompareExchange(ref _delayedActionChartRefresh_Option,new MTDelayedAction(50,"ChartRefresh-DelayedAction_Option","ChartRefresh-DelayedAction restart_Option"),null)==null){
            _delayedActionChartRefresh_Option.GetSyncContext=GetSyncContext;
            _delayedActionChartRefresh_Option.CancelToken=_delayedActionCancel.Token;
            _delayedActionChartRefresh_Option.ErrorAction=MTErrorObj.Actions.ShowToUser;
         }
      }
      return _delayedActionChartRefresh_Option;
   }}
   #endregion

   #region Private Methods

   void DragDropRemoveRows(IEnumerable<int> RowIndices){
   }
   /// <summary>
   /// Builds the image from rows that have risk info. Its width is the widest symbol text plus a
   /// diagonal step per extra row, and its height is one row height plus those steps. Example: row
   /// height 20, three rows, widest symbol 80 px gives offset 10 and a 100x40 image.
   /// </summary>
   Image _getGridCellImageFromRows(C1FlexGrid grid,List<int> rows,int passedCol){
      // Clamps the column so a column index past the end still maps to the last column.
      int sDragCol=Math.Min(passedCol,grid.Cols.Count-1);
      int count=rows.Count();
      int msgIndex=0;
      Rectangle imgFrameRect;
      // The first row's cell rectangle supplies the frame height; the width is zeroed so only
      // measured symbol widths set it.
      imgFrameRect=grid.RectangleToScreen(grid.GetCellRect(rows[0],sDragCol));
      imgFrameRect.Width=0;
      // msgIndex starts at zero and is then raised once for each row
      // that has risk info. The loop below stops when it reaches exactly 4, and the bitmap size is
      // computed from its final value.
      msgIndex=0;
      // Reads the style from the window's own Grid, not the passed grid. A row without its own
      // style falls back to the fixed or display style, depending on the column.
      CellStyle cstyle=((RowCol)this.Grid.Rows[rows[0]]).Style;
      if(cstyle==null){
         if(sDragCol<Grid.Cols.Fixed)cstyle=((RowCol)this.Grid.Rows[rows[0]]).StyleFixedDisplay;
         else cstyle=((RowCol)this.Grid.Rows[rows[0]]).StyleDisplay;
      }
      Font font=cstyle.Font;
      foreach(int rowPassed in rows){
         OptionRiskInfo Opt=GetRowOptionRiskInfo(rowPassed);
         if(Opt==null)continue;
         imgFrameRect.Width=Math.Max(imgFrameRect.Width,(int)Opt.Symbol.Measure(font).Width);
         msgIndex++;
         if(msgIndex==4){
            break;
         }
      }
      // Each drawn row is shifted right and down by half a row height, which stacks the images
      // like cards.
      int offset=imgFrameRect.Height/2;
      Size imageSize=new Size();
      imageSize.Width=imgFrameRect.Width+(msgIndex-1)*offset;
      imageSize.Height=imgFrameRect.Height+(msgIndex-1)*offset;
      if(imageSize.Width!=0 && imageSize.Height!=0){
         Bitmap img=new Bitmap(imageSize.Width,imageSize.Height);
         using(Graphics g=Graphics.FromImage(img)){
            g.Clear(Color.Transparent);
            msgIndex=0;
            for(int i=0;i<count;i++){
               OptionRiskInfo Opt=GetRowOptionRiskInfo(rows[i]);
               if(Opt==null)continue;
               // Each row is drawn with its symbol text at the clamped-free passedCol, not
               // sDragCol.
               using(Image gridImg=(grid as BaseGrid).GetHiddenCellImage(rows[i],passedCol,Opt.Symbol)){
                  Rectangle rect=new Rectangle(offset*msgIndex,offset*msgIndex,
                     gridImg.Width,gridImg.Height);
                  g.DrawImageUnscaledAndClipped(gridImg,rect);
               }
               // After the third drawn row, if more than two rows remain, this jumps so the loop's
               // increment lands on the last row. Example: 10 rows draws rows 0, 1, 2 and 9, which
               // stays within the four slots sized above.
               if(i==2 && i<count-2)
                  i=count-2;
               msgIndex++;
            }
         }
         return img;
      }
      return null;
   }
   /// <summary>
   /// Used for a drag, where only the symbol per row is written as text.
   /// </summary>
   DataObject GridGetDragData(C1FlexGrid grid){
      return GridGetDragData(grid,false,null);
   }
   /// <summary>
   /// Gathers the selected rows into a new or supplied DataObject. For a copy, the text is
   /// tab-separated, with a header row and one line of visible column values per row. Otherwise the
   /// text is one symbol per line. The symbol list and serialized PortItems are added alongside the
   /// text.
   /// </summary>
   DataObject GridGetDragData(C1FlexGrid grid,bool ForCOPY,DataObject ddData=null){
      bool hasSymbols=false;
      List<MTSymbol> symbols=new List<MTSymbol>();
      StringBuilder sb=new StringBuilder();
      List<PortItem> portItems=new List<PortItem>();
      if(ForCOPY){
         // The header starts with "Symbol" and then the captions of visible columns, leaving out
         // CHART, QUOTETREND and PRESSURE.
         sb.Append("Symbol");
         sb.Append("\t");
         foreach(Column col in Grid.Cols){
            if(!col.Visible)continue;
            switch(col.Name){
               case "CHART":
               case "QUOTETREND":
               case "PRESSURE":
                  continue;
            }
            sb.Append(col.Caption);
            sb.Append("\t");
         }
         sb.Append("\r\n");
      }
      // The row>0 test ends the loop at once when the selection starts at the header row 0 or at
      // -1 with nothing selected.
      for(int row=grid.Selection.TopRow;row>0 && row<=grid.Selection.BottomRow;row++){
         if(!IsRowOptionRiskInfo(row))continue;
         OptionRiskInfo info=GetRowOptionRiskInfo(row);
         string sym=info.Symbol;
         // Placeholder symbols are left out of all formats.
         if(string.IsNullOrWhiteSpace(sym) || sym=="**NA**" || sym=="N/A")continue;
         hasSymbols=true;
         if(ForCOPY){
            sb.Append(sym);
            sb.Append("\t");
            foreach(Column col in Grid.Cols){
               if(!col.Visible)continue;
               object val=col[row];
               if(val!=null){
                  // Numbers use thousands separators and up to eight decimals in the app culture,
                  // e.g. 1234.5 becomes "1,234.5".
                  if(val is float)sb.Append(((float)val).ToString("#,###,###,###,##0.########",MiscUtil.AppCulture));
                  else if(val is double)sb.Append(((double)val).ToString("#,###,###,###,##0.########",MiscUtil.AppCulture));
                  else if(val is decimal)sb.Append(((decimal)val).ToString("#,###,###,###,##0.########",MiscUtil.AppCulture));
                  else sb.Append(val);
               }
               sb.Append("\t");
            }
         }else{
            sb.Append(sym);
         }
         sb.Append("\r\n");
         symbols.Add(new MTSymbol(sym));
         // Each PortItem carries the row's quantity and price, which the drop handler reads back
         // to rebuild the row elsewhere.
         portItems.Add(new PortItem(sym){QTY=info.Qty,Paid=info.AtPrice});
      }
      // Returns null when no usable symbol was found, so no data object is produced.
      if(!hasSymbols)return null;
      if(ddData==null)ddData=new DataObject();
      // PortItems are stored as a serialized string; the drop handler deserializes this format
      // only when the stored object is a string.
      if(portItems.Count>0)ddData.SetData("PRIRONOR.PortItems",Serializer.Serialize(portItems,false,false));
      if(symbols.Count>0)ddData.SetData("PRIRONOR.MTSymbols",symbols);
      if(sb.Length>0){
         ddData.SetData(DataFormats.Text,sb.ToString());
         ddData.SetText(sb.ToString(),TextDataFormat.Text);
      }
      return ddData;
   }
   /// <summary>
   /// The first symbol whose type is listed decides the result. Stock, ETF, index and cash types
   /// are accepted at once; option and cashflow types are accepted only when their root belongs to
   /// this window's underlying. Symbols of other types are skipped.
   /// </summary>
   bool HasDragSymbol(DragEventArgs e){
      if(e.Data.GetDataPresent("PRIRONOR.MTSymbols")){
         List<MTSymbol> symbols=(List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");
         MTSymbolContract contrct=new MTSymbolContract();
         foreach(MTSymbol sym in symbols){
            contrct.SetSystemSymbol(sym);
            switch(contrct.SymbolType){
               case SymbolType.Stock:
               case SymbolType.ETF:
               case SymbolType.Index:
               case SymbolType.Cash:
                  return true;
               case SymbolType.Option:
               case SymbolType.Cashflow:
                  return HasOptionRootSymbol(contrct.Symbol);
            }
         }
      }
      return false;
   }
   /// <summary>
   /// A root is accepted when it equals the current underlying, or when the loaded chain is for
   /// that underlying and lists the root among its symbols.
   /// </summary>
   bool HasOptionRootSymbol(string rootSymbol){
      if(rootSymbol == StrSymbol)return true;
      else if(CurrentChain?.Symbol==StrSymbol && CurrentChainSymbols.Contains(rootSymbol)) return true;
      else return false;
   }
   protected override void OnDragEnter(DragEventArgs e){
      base.OnDragEnter(e);
      // Allows a move only for acceptable symbols that did not come from this window's own grid.
      if(HasDragSymbol(e) && Grid!=DDManager.DragSource)e.Effect=DragDropEffects.Move;
      else e.Effect=DragDropEffects.None;
   }
   protected override void OnDragOver(DragEventArgs e){
      base.OnDragOver(e);
      if(HasDragSymbol(e) && Grid!=DDManager.DragSource)e.Effect=DragDropEffects.Move;
      else e.Effect=DragDropEffects.None;
   }
   /// <summary>
   /// Drop callback for DDManager.OnGridDragDrop. For trade transactions it loads the first
   /// complex-option transaction through LoadTrans. For symbols or text it posts the row changes to
   /// the UI thread and returns true before they run. A dropped quote-grid column is handed to
   /// QuoteGrid's handler.
   /// </summary>
   private bool CustonGridDropHandler(C1FlexGrid gridTarget,DragEventArgs e,string DataType,int target) {
      bool changed=false;

      List<MTSymbol> symbols=null;
      switch(DataType){
         case "PRIRONOR.TradeTransactions":
         if(e.Data.GetDataPresent("PRIRONOR.TradeTransactions")){
            List<MTTradeTransaction> tt=null;
            tt=Serializer.Deserialize<List<MTTradeTransaction>>((string)e.Data.GetData("PRIRONOR.TradeTransactions"),false);
            if(tt==null || tt.Count==0){
               return false;
            }
            else{
               MTTradeTransaction trans=null;
               // If no transaction has a complex option type, trans stays null and LoadTrans
               // returns false.
               foreach(var T in tt){
                  if(T.ComplexOptType!=OrderComplexOptionType.None){
                     trans=T;
                     break;
                  }
               }
               // LoadTrans returns false in every shown path, so this case always reports false.
               return LoadTrans(trans);
            }
         }
         break;
         case "PRIRONOR.MTSymbols":
         if(e.Data.GetDataPresent("PRIRONOR.MTSymbols"))symbols=(List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");
         break;
         case "Text":
            if(e.Data.GetDataPresent(DataFormats.Text)){
               string strSymbols=(e.Data.GetData(DataFormats.Text) as string).Trim();
               // Text is trimmed and upper-cased before parsing. Each symbol is converted from the
               // external form and blank entries are dropped.
               List<string> lstSym=MTUtil.ParseSymbolsToArray(strSymbols.ToUpperInvariant()).ToList();
               if(lstSym!=null && lstSym.Count>0){
                  symbols=new List<MTSymbol>();
                  foreach(string sym in lstSym){
                     if(!string.IsNullOrWhiteSpace(sym))symbols.Add(new MTSymbol(MTUtil.ConvertExternalSymbol(sym)));
                  }
               }
            }
         break;
      }

      if(symbols!=null && symbols.Count>0){
         // The lambda captures e and changed, so it reads the drag data after this method has
         // returned.
         UIPost(new System.Threading.SendOrPostCallback((a) =>{
            #region Set primary symbol
            MTSymbolContract contrct=new MTSymbolContract();
            string sSym=null;
            bool sPrioirty=false;
            // The first stock becomes the primary symbol. sPrioirty marks that its quantity and
            // price should be looked up in the drag data.
            foreach(MTSymbol sym in symbols){
               contrct=new MTSymbolContract();
               contrct.SetSystemSymbol(sym);
               switch(contrct.SymbolType){
                  case SymbolType.Stock:
                     if(sSym==null){
                        sSym=contrct.GetSystemSymbol();
                        sPrioirty=true;
                     }
                  break;
               }
            }
            // With no stock present, the underlying of the first option becomes the primary
            // symbol.
            if(sSym==null){
               foreach(MTSymbol sym in symbols){
                  contrct=new MTSymbolContract();
                  contrct.SetSystemSymbol(sym);
                  switch(contrct.SymbolType){
                     case SymbolType.Option:
                     if(sSym==null)sSym=contrct.Underlying;
                     break;
                  }
               }

            }

            if(!string.IsNullOrEmpty(sSym)){
               if(sSym!=StrSymbol){
                  if(IsClosed||this.IsDisposed)return;

                  DialogResult res=DialogResult.Yes;
                  // Confirmation is asked only when a real underlying is loaded and Opt already
                  // has rows. Answering No abandons the whole drop, including the option rows.
                  if(StrSymbol!="**NA**"){
                     string msg="Changing the underlying symbol from "+Symbol.DisplaySymbol+" to "+sSym+" will clear the Option rows.  Continue?";
                     if(Opt.Count==0)res=DialogResult.Yes;
                     else res=TaskDialog.TaskDialog.ShowTaskDialogBox(null,string.Format("{0} - Change Option Risk Underlying Symbol","ChartPattern Trader"),msg,null,null,null,null,null,null,eTaskDialogButtons.YesNo,eSysIcons.Question,eSysIcons.Question);
                     if(res!=DialogResult.Yes) {
                        return;
                     }
                  }

                  if(IsClosed||this.IsDisposed)return;
                  // The symbol is switched before any rows are added, so HasOptionRootSymbol below
                  // checks against the new underlying.
                  SetSymbol(new MTSymbol(sSym),true);
                  Populate();
                  ResetTheChart();
                  changed=true;
               }
            }
            #endregion
            #region Add different symbol types
            // Only the first stock symbol adds a row; later stocks break out of the switch.
            bool hasStock=false;
            foreach(MTSymbol sym in symbols){
               contrct.SetSystemSymbol(sym);
               switch(contrct.SymbolType){
                  case SymbolType.Stock:
                     if(hasStock)break;
                     hasStock=true;
                     double paid=0;
                     // Defaults of 100 shares at price 0 apply when the stock is not primary or no
                     // known format is present. A format that is present but lacks the symbol sets
                     // the quantity to 0.
                     int qty=100;
                     try{
                        if(sPrioirty){
                           // Lookup order is positions, then transactions, then port items, and
                           // only the first format present is searched. A sell transaction of 200
                           // becomes qty -200, which adds a short row of 200.
                           if(e.Data.GetDataPresent("PRIRONOR.TradePositions")){
                              var port=e.Data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;
                              var item=port?.FirstOrDefault(X => X.Symbol==sSym);
                              paid=item?.Paid??0;
                              qty=(int)(item?.QTY??0);
                           }else if(e.Data.GetDataPresent("PRIRONOR.TradeTransactions")){
                              List<MTTradeTransaction> trans=null;
                              object objItem=e.Data.GetData("PRIRONOR.TradeTransactions");
                              if(objItem is string)
                                 trans=Serializer.Deserialize<List<MTTradeTransaction>>((string)objItem,false);
                              var trn=trans?.FirstOrDefault(X => X.Symbol==sSym);
                              if(trn==null){
                                 paid=0;
                                 qty=0;
                              }else{
                                 paid=trn.FilledPrice;
                                 qty=(int)trn.QTY;
                                 if(trn.IsSell)qty=-qty;
                              }
                           }else if(e.Data.GetDataPresent("PRIRONOR.PortItems")){
                              List<PortItem> port=null;
                              object objItem=e.Data.GetData("PRIRONOR.PortItems");
                              if(objItem is string)
                                 port=Serializer.Deserialize<List<PortItem>>((string)objItem,false);
                              var item=port?.FirstOrDefault(X => X.Symbol==sSym);
                              paid=item!=null?item.Paid:0;
                              qty=(int)(item!=null?item.QTY:0);
                           }
                        }
                     }catch(Exception ex){
                        // Lookup errors are reported to the user, and the row is still added with
                        // whatever values were read.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.High,MTErrorObj.Actions.ShowToUser,
                           @"GridDropHandler in ORA",null,ex);
                     }

                     Opt.Add(new OptionRiskInfo(qty>=0,Math.Abs(Convert.ToInt32(qty)),paid){
                        Symbol=sym.Symbol
                     });
                     SyncSymbols();
                     // A zero price flags the stock row so QuotePanel_DataChanged fills AtPrice
                     // with the next nonzero last price.
                     if(paid==0)resetStockAtPrice=true;
                     Populate();
                     ResetTheChart();
                     break;
                  case SymbolType.Option:
                     // Options dragged from this window's own grid are not added again.
                     if(DDManager.DragSource==this 
                                    || DDManager.DragSource==Grid
                        )break;
                     // Options whose root is not this underlying or its chain are ignored.
                     if(!HasOptionRootSymbol(contrct.Symbol)){
                        break;
                     }
                     double filledPrice=0;
                     int Quantity=0;
                     if(e.Data.GetDataPresent("PRIRONOR.TradePositions")){
                        var port=e.Data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;
                        var item=port?.FirstOrDefault(X => X.Symbol==sym.Symbol);
                        filledPrice=item?.Paid??0;
                        Quantity=(int)(item?.QTY??0);
                     }else if(e.Data.GetDataPresent("PRIRONOR.TradeTransactions")){
                        List<MTTradeTransaction> trans=null;
                        object objItem=e.Data.GetData("PRIRONOR.TradeTransactions");
                        if(objItem is string)
                           trans=Serializer.Deserialize<List<MTTradeTransaction>>((string)objItem,false);
                        var trn=trans?.FirstOrDefault(X => X.Symbol==sym.Symbol);
                        if(trn==null){
                           filledPrice=0;
                           Quantity=0;
                        }else{
                           filledPrice=trn.FilledPrice;
                           Quantity=(int)trn.QTY;
                           if(trn.IsSell)Quantity=-Quantity;
                        }
                     }else if(e.Data.GetDataPresent("PRIRONOR.PortItems")){
                        List<PortItem> port=null;
                        object objItem=e.Data.GetData("PRIRONOR.PortItems");
                        if(objItem is string)
                           port=Serializer.Deserialize<List<PortItem>>((string)objItem,false);
                        var item=port?.FirstOrDefault(X => X.Symbol==sym.Symbol);
                        filledPrice=item!=null?item.Paid:0;
                        Quantity=(int)(item!=null?item.QTY:0);
                     }else{
                        Quantity=0;
                     }
                     changed=true;
                     // A quantity of zero becomes one long contract. A negative quantity becomes a
                     // short row of its absolute size; for example, -3 becomes short 3.
                     if(Quantity==0)Quantity=1;
                     Opt.Add(new OptionRiskInfo(Quantity>=0,sym.Symbol,Math.Abs(Quantity),filledPrice));
                     SyncSymbols();
                     // The first option row triggers ResetLines, which spreads the date lines out
                     // to its expiration.
                     if(Opt.Count==1) ResetLines();
                     break;
               }
            }
            // changed is also set by a symbol switch, so a switch alone refreshes again here.
            if(changed){
               Populate();
               ResetTheChart();
            }
            #endregion
         }),null,MTErrorObj.Actions.None);
         return true;
      }else if(DataType=="PRIRONOR.QuoteGridColumn")
         return QuoteGrid.baseGridDropHandler(
            gridTarget,e,DataType,target);
      return false;
   }
   private bool LoadTrans(MTTradeTransaction trans){
      // Only complex-option transactions are loaded. The trade manager's copy, looked up by site
      // and order ID, supplies the child legs.
      if(trans==null || trans.ComplexOptType==OrderComplexOptionType.None)return false;
      trans=MTTradeManager.Current.GetTransactionItem(trans.SiteID,trans.OrderID);
      var childTransactions=trans.ChildTransactions;
      if(childTransactions==null)return false;

      List<OptionRiskInfo> orinfo=new List<OptionRiskInfo>();
      string sym=trans.Symbol;
      // A different underlying goes through SetSymbol; for the same underlying, Opt is cleared so
      // the legs replace the existing rows.
      if(StrSymbol!=sym){
         SetSymbol(new MTSymbol(sym),true);
      }else{
         Opt.Clear();
      }
      foreach(var transItem in childTransactions){
         // Each child transaction becomes one risk row, and the rows are added to Opt before the
         // refresh is posted.
         OptionRiskInfo oriBuy=new OptionRiskInfo(transItem);
         orinfo.Add(oriBuy);
      }
      Opt.AddRange(orinfo);
      UIPost(new System.Threading.SendOrPostCallback((a) =>{
         if(IsClosed||this.IsDisposed)return;
         Populate();
         ResetTheChart();
      }),null,MTErrorObj.Actions.None);
      return false;
   }
   protected override void OnDragDrop(DragEventArgs e){
      // DDManager dispatches the drop by data type to CustonGridDropHandler.
      DDManager.OnGridDragDrop(Grid,e,CustonGridDropHandler);
   }
   //Calculates the days between each line in Date Blocks
   void ResetLines(){
      // The current time uses a fixed five-hour offset from UTC, and the target is the first row's
      // expiration.
      DateTime curDate=DateTime.UtcNow.AddHours(-5);
      DateTime targDate=Opt[0].Exp;
      #region Get number of active lines And set from and to indexes
      int fromIndex=-1;
      DateTime from=DateTime.MaxValue;
      int toIndex=-1;
      DateTime to=DateTime.MinValue;
      int nLines=0;
      // Counts the active date lines and records which ones hold the earliest and the latest
      // dates.
      for(int i=0;i<Chart.DateLines.Length;i++)
         if(Chart.DateLines[i].Active){
            nLines++;
            if(Chart.DateLines[i].Date>to){
               toIndex=i;
               to=Chart.DateLines[i].Date;
            }
            if(Chart.DateLines[i].Date<from){
               fromIndex=i;
               from=Chart.DateLines[i].Date;
            }
         }
      #endregion
      // With no active line there is nothing to place.
      if(nLines<1)return;

      Chart.DateLines[fromIndex].Date=curDate;
      // Example: four active lines and an expiration 30 days out give a 10-day interval, placing
      // lines at now, +10, +20 and the expiration. Partial days are dropped. A single active line
      // is both earliest and latest, so it ends at the expiration.
      int nInterval=(nLines<=1)?0:(targDate-curDate).Days/(nLines-1);
      curDate=curDate.AddDays(nInterval);
      for(int i=0;i<Chart.DateLines.Length;i++)
         if(Chart.DateLines[i].Active){
            // The latest line takes the expiration and the earliest keeps now. The other lines get
            // successive intervals in array order, not in their previous date order.
            if(i==toIndex)
               Chart.DateLines[i].Date=targDate;
            else if(i!=fromIndex){
               Chart.DateLines[i].Date=curDate;
               curDate=curDate.AddDays(nInterval);
            }
         }
   }

   #endregion
   #region Custom Properties for Custom Attributes
   /// <summary>
   /// Get or set the ID of the color set
   /// </summary>
   /// 
   [Category("Colors"),Description("ColorSet for the UI"),DefaultValue(null)]
   public string ColorSetID {
      get {
         return _colorSetID;
      }
      set{
         // Unchanged or blank IDs are ignored. Colors, the ID and the two cleared members change
         // only when the color set is found, but panGreeks is repainted either way from the
         // current ChartColors.
         if(_colorSetID!=value && !string.IsNullOrWhiteSpace(value))
         {
            ChartColorSet colorSet=MTSettings.CurrentApp.GetChartColorSet(value);
            if(colorSet!=null)
            {
               ChartColors=colorSet;
               _colorSetID=value;
               OverFontBold=null;
               gear=null;
            }
               panGreeks.BackColor=ChartColors.Back1;

         }
      }
   }
      /// <summary>
      /// Get or set ChartColor
      /// </summary>
      /// 
      [Browsable(false)]
      public ChartColorSet ChartColors {
         get {
            return _chartColors;
         }
         set{
            // Assignment is skipped only when the same instance is set again; an equal but
            // different set still replaces it.
            if(ReferenceEquals(_chartColors,value))return;

            _chartColors=value;
         }
      }
   #endregion
   #region Streamer
   private void QuotePanel_DataChanged(IMTData dataSource,EventArgs e){

      // Quote updates are ignored when there is no symbol data or the last price matches
      // ChartLastPrice.
      if(quotePanel.CurrentSymData==null)
         return;

      // ChartLastPrice changes only inside the delayed action, so rapid updates keep restarting
      // the 600 ms delay until quotes settle.
      if(ChartLastPrice==quotePanel.CurrentSymData.Last)
         return;
      DelayedActionChartRefresh_Stock.ActionDelayedRestart(()=> {
         if(IsClosed||this.IsDisposed)return;
         double oldPrice=ChartLastPrice;
         ChartLastPrice=quotePanel.CurrentSymData.Last;
         // Yield is seeded from the quote only while the field is still zero, so a value already
         // entered is kept.
         if(ribYield.Value==0){
            ribYield.Value=(decimal)quotePanel.CurrentSymData.Yield;
         }

         // A pending price reset fills the first stock row's AtPrice, clears the flag and redraws
         // fully, then skips the plain refresh below.
         if(resetStockAtPrice && ChartLastPrice!=0){
            var opt=Opt.FirstOrDefault(X => !X.IsOption);
            if(opt!=null){
               opt.AtPrice=ChartLastPrice;
               resetStockAtPrice=false;
               Populate();
               ResetTheChart();
               return;
            }
         }
         // The first nonzero price rebuilds the chart; later prices only repaint it.
         if(oldPrice==0 && ChartLastPrice!=0)ResetTheChart();
         else chart.Refresh();
      },false);
      LEDUpdater.UpdateLED(null,true);
      // The option refresh waits 1000 ms when graph data exists and 100 ms otherwise, and each
      // quote restarts it.
      DelayedActionChartRefresh_Option.RestartDelay=HasDataToDisplayGraph?1000:100;
      DelayedActionChartRefresh_Option.ActionDelayedRestart(()=>{
         if(IsClosed||this.IsDisposed)return;
         ResetTheChart();
      },false);
   }

   #endregion
}
}
