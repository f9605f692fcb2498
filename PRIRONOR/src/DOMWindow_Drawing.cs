/*
 * Repaints the depth-of-market grid and draws trading overlays on top of it, and builds the
 * right-click menu for an order capsule. OverlayPaint copies the grid control into a cached bitmap
 * and paints that first. It then draws the order being placed: the first leg sits at the row under
 * the mouse or at its own price, and later legs sit at prices derived from the first, joined by
 * conditional arrows. Last, while holding a lock on the live capsule list, it draws arrows between
 * linked live orders. PopulateTradeCapsuleMenu fills a context menu with order type, TIF and
 * special-instruction items whose Tag carries the enum value and whose click goes to the modify
 * handlers.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR
{
  public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase , IMessageFilter , ISharableObject
  {
    /// <summary>
    /// PriceFromMouse picks where the order being placed is drawn: true puts it at the grid row
    /// under the cursor, false at the price stored in its leg. GridBitmap and PlacingCaps persist
    /// between paints, and the menu code below reads none of them.
    /// </summary>
    void OverlayPaint( PaintEventArgs e , bool PriceFromMouse )
    {
      // Declared outside the try so the catch can include the size in its log and rebuild the
      // bitmap at it; it stays empty if the failure comes before the grid is measured.
      var szGrid = new Size();
      try
      {
        // Both links are replaced with fresh instances at the start of every paint, so nothing
        // from the previous frame carries over.
        ModifyLinkOnLeft = new Link();
        ModifyLinkOnRight = new Link();

        // Column edges in grid pixels; buy-side capsules are anchored at the BIDS column's left
        // edge and sell-side ones at the ASKS column's.
        int LeftMarginForBids = Grid.Cols["BIDS"].Left;
        int RightMarginForBids = Grid.Cols["BIDS"].Right;
        int rh = Grid.RowHeight;

        int LeftMarginForAsks = Grid.Cols["ASKS"].Left;
        int RightMarginForAsks = Grid.Cols["ASKS"].Right;

        if( numQty.Visible ) numQty.BringToFront();

        Graphics gfxDOM = e.Graphics;
        gfxDOM.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        szGrid = Grid.Size;

        // The cached bitmap is reallocated only when it is missing or the grid has been resized;
        // the old one is disposed first to release its GDI resources.
        if( GridBitmap == null || GridBitmap.Size != szGrid )
        {
          if( GridBitmap != null ) GridBitmap.Dispose() ;
          GridBitmap= new Bitmap( szGrid.Width , szGrid.Height ) ;
        }

        // Rendering the grid into the bitmap and painting it at the origin puts every shape drawn
        // afterwards on top of the current grid image.
        Grid.DrawToBitmap( GridBitmap , new Rectangle( 0 , 0 , szGrid.Width ,
        szGrid.Height ) ) ;
        gfxDOM.DrawImage( GridBitmap , 0 , 0 ) ;

        // Without symbol data the method stops here, which also skips the live-capsule arrows
        // further down.
        if( lastSymData == null ) return;

        Order ord = PlacingOrder;
        if (ord != null)
        {
          var leg = ord.GetLeg(-1);
          // A parent quantity of -1 likewise ends the paint before any overlay or live arrows are
          // drawn.
          if (leg.Quantity == -1) return;

          myrectangle PlacedRectangles = new myrectangle() ;

          decimal dPlacingPrice = 0;

          // The screen cursor position is converted to grid client coordinates, and the price of
          // the row under it becomes the placing price; the side output is not used.
          if (PriceFromMouse) {

            Point pt = Cursor.Position;
            pt = Grid.PointToClient(pt);
            string side;
            GetRowColFromClick(pt, out dPlacingPrice, out side, false);
          }
          else {
            // Without the mouse, the limit price is used, or the stop price for stop-limit legs.
            dPlacingPrice = leg.LimitPrice;
            if (leg.OrderType == OrderType.StopLimit || leg.OrderType == OrderType.StopLimit) {
              dPlacingPrice = leg.StopPrice;
            }
            // For a trailing-stop first leg, the drawn price is the last shown price offset by the
            // stop's magnitude, with a positive offset for a buy and a negative one for a sell,
            // whatever sign the stored stop has.
            if(ord.GetLeg(0).IsTStop) {
              if(ord.GetLeg(0).IsBuy)
                dPlacingPrice = Convert.ToDecimal(ChartWindow.CalcOffsetPrice(lastShownLastPrice,Math.Abs(leg.StopPrice),leg.StopPriceType));
              else
                dPlacingPrice = Convert.ToDecimal(ChartWindow.CalcOffsetPrice(lastShownLastPrice, -Math.Abs(leg.StopPrice), leg.StopPriceType));
            }
          }

          #region draw placing order details
          var pos = leg.IsBuy ? LeftMarginForBids : LeftMarginForAsks;
          double dblDrawnPrice = Convert.ToDouble(dPlacingPrice);

          // y is the top edge of the target row, assuming uniform row heights. With TopRow 10,
          // target row 14, rh 16 and the top row's bottom at 16: (14-10-1)*16+16 = 64.
          int targetRow = RowFromPrice(dblDrawnPrice);
          var y = ((targetRow - Grid.TopRow - 1) * rh) + Grid.GetCellRect(Grid.TopRow, 0).Bottom;

          TradeCapsule cap = CreateNewTradeCapsule(0, leg.IsBuy, leg.OrderType, false, false, PricePegMode.None, leg);
          // For stop-limit legs, Price2 is the limit drawn beside the stop and comes from the
          // pasted saved order. A points offset is added, and a percent offset scales: 2% on a
          // drawn price of 50 gives 51. Otherwise the distance limit-stop is added. With no pasted
          // order, Price2 is 0.
          if (leg.OrderType == OrderType.StopLimit || leg.OrderType == OrderType.StopLimit) {
            if (JSONPasteTempSavedOrder != null)
            {
              var pleg = JSONPasteTempSavedOrder.GetLeg(-1);
              if (pleg.LimitPriceType == OrderPriceType.OffsetPoints) cap.Price2 = dblDrawnPrice + Convert.ToDouble(pleg.LimitPrice);
              else if (pleg.LimitPriceType == OrderPriceType.OffsetPercent) cap.Price2 
                = dblDrawnPrice * (1 + (Convert.ToDouble(pleg.LimitPrice) / 100.0));
              else
              {
                // A zero DOMStopLimitOffset counts as unset, so the distance is taken from the
                // pasted leg only on the first pass and then kept on the capsule.
                if (cap.DOMStopLimitOffset == 0) cap.DOMStopLimitOffset = Convert.ToDouble(pleg.LimitPrice - pleg.StopPrice);
                  cap.Price2 = (double)(dblDrawnPrice + cap.DOMStopLimitOffset);
              }
            }
            else cap.Price2 = 0;
          }
          else if (leg.OrderType == OrderType.Trailing)
          {
            // Trailing legs follow the same rules, except that without a pasted order Price2
            // equals the drawn price.
            if (JSONPasteTempSavedOrder != null)
            {
              var pleg = JSONPasteTempSavedOrder.GetLeg(-1);
              if (pleg.LimitPriceType == OrderPriceType.OffsetPoints) cap.Price2 = dblDrawnPrice + Convert.ToDouble(pleg.LimitPrice);
              else if (pleg.LimitPriceType == OrderPriceType.OffsetPercent) cap.Price2
                = dblDrawnPrice * (1 + (Convert.ToDouble(pleg.LimitPrice) / 100.0));
              else
              {
                if (cap.DOMStopLimitOffset == 0) cap.DOMStopLimitOffset 
                    = Convert.ToDouble(pleg.LimitPrice - pleg.StopPrice);
                cap.Price2 = (double)(dblDrawnPrice + cap.DOMStopLimitOffset);
              }
            }
            else cap.Price2 = (double)dblDrawnPrice;
          }

          double dblPriceInc = this.dblPriceInc;

          // Last is snapped down to the price increment; the tiny epsilon stops float error from
          // losing a tick. With an increment of 0.25, 100.2499999999 becomes 100.25 rather than
          // 100.00.
          double dblLastPrice = Math.Floor((lastSymData.Last + 0.00000001)/dblPriceInc)*dblPriceInc;
          Rectangle? rectToExclude = null;
          // In modify-on-click mode, when the leg's side has exactly one capsule, a one-pixel band
          // across that side's column at y is passed as the area to exclude. That also sets
          // cap.Price and suppresses the secondary legs and their arrows below.
          if (TRADE_ModifyOnClick)
          {
            if ((leg.IsBuy && ExactlyOneCapOnBuy != null) || (!leg.IsBuy && ExactlyOneCapOnSell != null))
            {
              rectToExclude = new Rectangle(leg.IsBuy ? LeftMarginForBids : LeftMarginForAsks, y, leg.IsBuy ? (RightMarginForBids - LeftMarginForBids) : (RightMarginForAsks - LeftMarginForAsks), 1);
              cap.Price = Convert.ToDouble(dPlacingPrice);
            }
         }

          Rectangle r = DrawCapsuleForCursor( leg.IsBuy , gfxDOM , new Point( pos , y ) , cap , 0 ,rectToExclude );
          cap.PositionPrice = dblDrawnPrice;

          // Profit and loss is drawn only when the first position capsule is on the opposite side
          // to the leg (short with a buy, long with a sell). It is anchored on the capsule
          // rectangle just drawn and uses the position price and this capsule's quantity.
          if (DrawPLs)
          {
            if (VTR.PosCapsuleList != null && VTR.PosCapsuleList.Count > 0)
            {
              var cp = VTR.PosCapsuleList[0];
              if (cp.IsShort == leg.IsBuy)
              {
                DrawPandLforCapsule(gfxDOM, r, LeftMarginForBids, RightMarginForAsks, leg.IsBuy, dblDrawnPrice, cp.Price, cap.Qty);
              }
            }
          }
          // Stored before the loop because every later leg takes slot 0's PositionPrice as its
          // default base.
          PlacingCaps[0] = cap;

          if (rectToExclude == null) //not when we execute an opp, but still selected in capsule.
          {
            //draw remaining cap
            for (int i = 1; i < ord.Count; i++)
            {
              leg = ord.GetLeg(i);
              TradeCapsule acap = CreateNewTradeCapsule(0, leg.IsBuy, leg.OrderType, false, false, PricePegMode.None, null);
              acap.Qty = Convert.ToDouble(leg.Quantity);
              // The offset comes from the stop price when it is non-zero and from the limit price
              // otherwise, and the price type is taken from the same field.
              double dPriceOffset = Convert.ToDouble(leg.StopPrice != 0 ? leg.StopPrice : leg.LimitPrice);
              OrderPriceType pType = leg.StopPrice != 0 ? leg.StopPriceType : leg.LimitPriceType;
              int mod = 1;
              if(leg.OrderType == OrderType.TrailingLimit) pType = OrderPriceType.OffsetPercent;
              // For touched and trailing types, the offset's magnitude is applied in a direction
              // set by side: up for a buy, down for a sell.
              if(leg.OrderType == OrderType.MarketIfTouched || leg.OrderType == OrderType.LimitIfTouched || leg.OrderType == OrderType.TrailingLimit
                 || leg.OrderType == OrderType.TStop || leg.OrderType == OrderType.Trailing)
              {
                 dPriceOffset =  Math.Abs(dPriceOffset);
                 mod = leg.IsBuy ? 1 : -1;
              }

              // The base is the first leg's price by default. TrailConditional chains its third
              // and later legs from leg 1, and OCA measures from the snapped last price instead.
              double dBasePrice = PlacingCaps[0].PositionPrice;
              switch (ord.ConditionalType) {
                case OrderConditionalType.TrailConditional:
                  if (i > 1) dBasePrice = PlacingCaps[1].PositionPrice;
                  break;

                case OrderConditionalType.OCA:
                  dBasePrice = dblLastPrice;
                  break;
              }


              // With base 100: a 2% offset and mod -1 gives 100*98/100 = 98; 0.5 points and mod 1
              // gives 100.5; 4 ticks with MinTickSize 0.25 gives 101. Any other type uses the
              // offset itself as an absolute price.
              switch (pType) {
                case OrderPriceType.OffsetPercent:
                  acap.PositionPrice = (dBasePrice * (100 + mod*Convert.ToDouble(dPriceOffset)) / 100);
                  break;

                case OrderPriceType.OffsetPoints:
                  acap.PositionPrice = dBasePrice + mod * Convert.ToDouble(dPriceOffset);
                  break;

                case OrderPriceType.OffsetTicks:
                  acap.PositionPrice = dBasePrice + mod * dPriceOffset * MinTickSize;
                  break;

                default:
                  acap.PositionPrice = Convert.ToDouble(dPriceOffset);
                  break;
              }
              // Each derived price is snapped down to the grid's price increment, with the same
              // epsilon guard as the last price.
              acap.PositionPrice = Math.Floor((acap.PositionPrice+0.000001)/dblPriceInc)*dblPriceInc;
              if (leg.OrderType == OrderType.StopLimit || leg.OrderType == OrderType.StopLimit) {
                // The limit is worked out as an absolute price for this frame only; the leg keeps
                // its own limit and type so it follows later positions.
                double dLimitPrice = Convert.ToDouble(ChartWindow.CalcOffsetPrice(acap.PositionPrice, Convert.ToDouble(leg.LimitPrice), leg.LimitPriceType));
                // The offset is taken only while it is still zero and is then reused, so Price2
                // keeps the same distance above or below the stop.
                if (acap.DOMStopLimitOffset == 0) acap.DOMStopLimitOffset = dLimitPrice - acap.PositionPrice;
                acap.Price2 = (double)(acap.PositionPrice + acap.DOMStopLimitOffset);
                acap.Price = acap.PositionPrice;
              }
              // Row and y are found the same way as for the first leg, using this leg's own side
              // for the column.
              targetRow = RowFromPrice(acap.PositionPrice);
              pos = leg.IsBuy ? LeftMarginForBids : LeftMarginForAsks;
              y = ((targetRow - Grid.TopRow - 1) * rh) + Grid.GetCellRect(Grid.TopRow, 0).Bottom;

              DrawCapsuleForCursor(leg.IsBuy, gfxDOM, new Point(pos, y), acap, 0);
              // Each secondary leg's pill rectangle is added to PlacedRectangles.
              PlacedRectangles.update(acap.RPill);
              PlacingCaps[i] = acap;
            }
            // Arrows join the capsules stored in PlacingCaps above. The extra true argument is
            // passed only for one-cancels-other pairs, while trigger links draw from the earlier
            // leg to the later one.
            switch (ord.ConditionalType) {
            case OrderConditionalType.OCA:
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[1], scheme.ConditionalArrow, scheme.ConditionalShadow, true);
              break;
            case OrderConditionalType.OTA:
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[1], scheme.ConditionalArrow, scheme.ConditionalShadow);
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[2], scheme.ConditionalArrow, scheme.ConditionalShadow);
              break;
            case OrderConditionalType.OTOCA:
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[1], scheme.ConditionalArrow, scheme.ConditionalShadow);
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[2], scheme.ConditionalArrow, scheme.ConditionalShadow);
              DrawModifyArrow(gfxDOM, PlacingCaps[1], PlacingCaps[2], scheme.ConditionalArrow, scheme.ConditionalShadow, true);
              break;
            case OrderConditionalType.TrailConditional:
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[1], scheme.ConditionalArrow, scheme.ConditionalShadow);
              DrawModifyArrow(gfxDOM, PlacingCaps[1], PlacingCaps[2], scheme.ConditionalArrow, scheme.ConditionalShadow);
              break;
            case OrderConditionalType.OTT:
              DrawModifyArrow(gfxDOM, PlacingCaps[0], PlacingCaps[1], scheme.ConditionalArrow, scheme.ConditionalShadow);
              break;
            case OrderConditionalType.None:
              break;
            }
          }
          #endregion
      }

        // The lock keeps other code that locks this list from changing it during the enumeration;
        // the Find calls inside search the same list.
        lock( VTR.TradeCapsuleList )
        {
          foreach( TradeCapsule cap in VTR.TradeCapsuleList )
          {
            //THIS IS FOR DRAWING ARROWS ABOUT CONDITIONALS
            if( cap.IsFakeTransaction )
            {
              // Only a current, non-old-copy fake transaction with no root draws arrows. Its first
              // and second child transactions are matched by reference to capsules that are not
              // old copies.
              if( !cap.IsOldCopy && ( cap.TheTransaction as MTFakeTradeTransaction ).Root == null )
              {
                TradeCapsule dcap = null ;
                TradeCapsule fcap = null ;
                if( cap.TheTransaction.ChildTransactions != null && cap.TheTransaction.ChildTransactions.Count > 0 )
                  dcap = VTR.TradeCapsuleList.Find( a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction == cap.TheTransaction.ChildTransactions[ 0 ] ) ;
                if( cap.TheTransaction.ChildTransactions != null && cap.TheTransaction.ChildTransactions.Count > 1 )
                  fcap = VTR.TradeCapsuleList.Find( a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction == cap.TheTransaction.ChildTransactions[ 1 ] ) ;
                // This follows the same arrow pattern as the placing overlay, but each arrow is
                // skipped when either of its capsules was not found.
                switch( cap.TheTransaction.ConditionalType )
                {
                case OrderConditionalType.OCA: // One Cancels Other
                  if( dcap != null )
                  {
                    DrawModifyArrow( gfxDOM , cap , dcap , scheme.ConditionalArrow , scheme.ConditionalShadow , true ) ;
                  }
                  break ;

                case OrderConditionalType.OTA:// One Triggers Other
                  if( dcap != null ) DrawModifyArrow( gfxDOM , cap , dcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  if( fcap != null ) DrawModifyArrow( gfxDOM , cap , fcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  break ;

                case OrderConditionalType.OTOCA:// OTO + OCO
                  if( dcap != null ) DrawModifyArrow( gfxDOM , cap , dcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  if( fcap != null ) DrawModifyArrow( gfxDOM , cap , fcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  if( dcap != null && fcap != null ) DrawModifyArrow( gfxDOM , dcap , fcap , scheme.ConditionalArrow , scheme.ConditionalShadow , true ) ;
                  break ;

                case OrderConditionalType.TrailConditional:
                  if( dcap != null ) DrawModifyArrow( gfxDOM , cap , dcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  if( dcap != null && fcap != null ) DrawModifyArrow( gfxDOM , dcap , fcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  break ;

                case OrderConditionalType.OTT: // One Triggers Trailer
                  if( dcap != null ) DrawModifyArrow( gfxDOM , cap , dcap , scheme.ConditionalArrow , scheme.ConditionalShadow ) ;
                  break ;

                default:
                  break;
                }
              }
            }
            #region OTO OCO
            else if (!cap.IsFakeTransaction && cap.TheTransaction != null && cap.TheTransaction.GroupID != 0 )
            {
              // A real grouped transaction is compared against every other non-fake capsule that
              // has the same GroupID.
              int groupintID = cap.TheTransaction.GroupID;
              int posigr = cap.TheTransaction.PosInGroup;
              foreach( TradeCapsule t2 in VTR.TradeCapsuleList )
              {
                if( cap == t2 || t2.TheTransaction == null || t2.TheTransaction.GroupID != groupintID || t2.IsFakeTransaction )
                {
                  continue;
                }
                else
                {
                  if (cap.TheTransaction.IsPendingConditional && t2.TheTransaction.IsPendingConditional &&
                      cap.TheTransaction.PosInGroup == t2.TheTransaction.PosInGroup && cap.TheTransaction.PosInGroup > 0) { // If I own both, skip branches
                    continue;
                  }
                  // Links are drawn only to members at the same group position or the next one, so
                  // arrows step along the chain. When both ends are OCA, the arrow goes from t2 to
                  // cap; otherwise it goes from cap to t2.
                  if (t2.TheTransaction.PosInGroup == posigr || t2.TheTransaction.PosInGroup == posigr + 1) {
                    if (t2.TheTransaction.OrderID == cap.TheTransaction.OrderID) {
                      continue; //don't draw arrow from an order to itself
                    }
                    else if (cap.TheTransaction != null && cap.TheTransaction.ConditionalType == OrderConditionalType.OCA
                        && t2.TheTransaction != null && t2.TheTransaction.ConditionalType == OrderConditionalType.OCA ){
                      DrawModifyArrow(gfxDOM, t2, cap, scheme.ConditionalArrow, scheme.ConditionalShadow, true); //draw dashes between OCO's
                    }
                    else
                      DrawModifyArrow(gfxDOM, cap, t2, scheme.ConditionalArrow, scheme.ConditionalShadow);
                  } 
                }
              }
            }
            #endregion
          }
        } // iterate capsules

          }
      catch (Exception exc) {
        // The counter is not reset here: the first six failures are only logged, and from the
        // seventh onward they are also shown to the user.
        _overlayPaintErrors++;
        Actions AErr = Actions.Log;
        if (_overlayPaintErrors > 6) AErr |= Actions.ShowToUser;
        MTError.AddError(ErrorTypes.Error, Severities.High, AErr, null, null, exc, $"DOMWindow PAINT Error.  gridSize={szGrid} for: {this.SafeText} | STACK:\r\n{MiscUtil.GetStackTrace(3)}\r\n");
        // The bitmap is rebuilt at the last measured size. An empty size makes the Bitmap
        // constructor throw, and the inner handler logs that.
        try {
          if(GridBitmap != null) GridBitmap.Dispose();
          GridBitmap = new Bitmap(szGrid.Width, szGrid.Height);
        }
        catch (Exception exc2) {
          MTError.AddError(ErrorTypes.Error, Severities.High, AErr, null, null, exc2, null);
        }
      }
    }

    #region Right-click
    /// <summary>
    /// Clears and refills the menu for one capsule and tags the menu with that capsule. It returns
    /// false for a null menu or capsule, for a capsule with no order, or after logging an
    /// exception, and true once all sections are built.
    /// </summary>
    bool PopulateTradeCapsuleMenu(ContextMenuStrip menu, TradeCapsule cap) {
      try {
        if (menu == null || cap == null) return false;
        menu.Tag = cap;
        bool isClientOnly = cap.IsClientOnly;
        ToolStripMenuItem menuitem = null;
        menu.Items.Clear();
        // These defaults stand in when the order has no parent leg.
        var ParentOrderType = OrderType.Market;
        var ParentOrderTIF = OrderTimeInForce.None;
        var ParentOrderSpInstructions = OrderSpInstructions.None;
        var myOrder = GetOrderFromTradeCapsule( cap , true , false );
        var myTicket = CurrentTradeTicketSettings;
        if( myOrder == null ) return false;
        var parentLeg = myOrder.GetLeg( -1 );
        if( parentLeg != null ) {
          ParentOrderType = parentLeg.OrderType;
          ParentOrderTIF = parentLeg.TIF;
          ParentOrderSpInstructions = parentLeg.SpInstructions;
        }

        #region OrderType
        var typeLabel = new ToolStripLabel("--- Order Type" ) ;
        typeLabel.ForeColor = MTThemes.GetColor(Theme_Color.ContextMenu);
        menu.Items.Add(typeLabel);
        // Allowed types: client-only capsules use the ticket settings; modifiable ones use the
        // editable types for the symbol type, current type and routing; all others get only the
        // current type. Non-client orders are held to the current type when type editing is off.
        OrderType available = OrderType.None;
        if (isClientOnly) available = myTicket.OrderType;
        else if (cap.CanModify == true) available = GetTicketEditOrderTypes(parentLeg.Symbol.GetSymbolType(), ParentOrderType, parentLeg.Routing);
        else available = ParentOrderType;
        if (isClientOnly == false) if (AllowEdit_OrderType == false) available = ParentOrderType;
        // The current type is always added so the checked item is present.
        if((available & ParentOrderType) != ParentOrderType) available |= ParentOrderType;
        int items = 0;
        // Each defined type whose bits are all set in the mask becomes an item; its Tag carries
        // the type for the click handler, and the current type is checked.
        foreach (OrderType ot in Enum.GetValues(typeof(OrderType))) {
          if (ot == OrderType.None) continue;
          if( ( available & ot ) == ot ) {
            menuitem = new ToolStripMenuItem(MTTradeUtil.GetOrderTypeDesc(ot), null, TradeCapsuleModifyMenu_Click);
            menuitem.Tag = ot;
            menuitem.Checked = ot == ParentOrderType;
            menu.Items.Add(menuitem);
            items++;
          }
        }
        // When only one type qualifies, menuitem is that item, and it is disabled so the user
        // can't pick it again.
        if (items == 1) menuitem.Enabled = false;
        menu.Items.Add( new ToolStripSeparator() ) ;
        #endregion OrderType

        #region TIF
        // The TIF section appears only for client-only capsules or when TIF editing is allowed,
        // and never for the premarket, postmarket, auction, MOO or MOC types listed.
        if (isClientOnly || AllowEdit_TIF) {
          switch (parentLeg.OrderType) {
            case OrderType.PostMarket:
            case OrderType.PreMarket:
            case OrderType.Auction:
            case OrderType.MOO:
            case OrderType.MOC:
              break;

            default:
              var tifLabel = new ToolStripLabel("--- TIF" ) ;
              tifLabel.ForeColor = MTThemes.GetColor(Theme_Color.ContextMenu);
              menu.Items.Add(tifLabel);
              OrderTimeInForce avTIF = 0;
              if (isClientOnly) avTIF = myTicket.TIF;
              else if (cap.CanModify == true) {
                avTIF = GetTicketEditOrderTIFs(parentLeg.Symbol.GetSymbolType(), ParentOrderType, ParentOrderTIF, parentLeg.Routing);
                avTIF |= ParentOrderTIF;
              }
              else avTIF = ParentOrderTIF;
              // The current TIF is first moved to the closest value in the allowed set. MOC and
              // OPG each name the other as a fallback that is also shown checked, but only when
              // that TIF is not itself a defined enum value.
              ParentOrderTIF = MTTradeTicketSettings.GetClosestTIF(avTIF, ParentOrderTIF);
              var fallback = ParentOrderTIF;
              switch (ParentOrderTIF) {
                case OrderTimeInForce.MOC:
                  fallback = OrderTimeInForce.OPG;
                  break;
                case OrderTimeInForce.OPG:
                  fallback = OrderTimeInForce.MOC;
                  break;
              }
              // gtd is true when the current TIF has neither the GTD nor the GTT bit, which hides
              // those choices.
              var gtd = ((int)ParentOrderTIF & (int)(OrderTimeInForce.GTD | OrderTimeInForce.GTT)) == 0;
              var doesnt_gtd = !isClientOnly && ((int)ParentOrderTIF & (int)(OrderTimeInForce.GTD | OrderTimeInForce.GTT)) != 0;
              int Items = 0;
              var oValidValues = (OrderTimeInForce[])Enum.GetValues(typeof(OrderTimeInForce));
              if (oValidValues.Contains(ParentOrderTIF)) fallback = OrderTimeInForce.None;
              foreach (OrderTimeInForce tif in oValidValues) {
                // Only values sharing a bit with the allowed set are offered.
                if (((int)avTIF & (int)tif) == 0) continue;
                if (gtd && ((int)tif & (int)(OrderTimeInForce.GTD | OrderTimeInForce.GTT)) != 0) continue;
                if (doesnt_gtd && ((int)tif & 10) != 0) continue;
                menuitem = new ToolStripMenuItem(EnumUtil.GetEnumString(tif), null, TradeCapsuleModifyMenu_Click);
                menuitem.Tag = tif;
                menuitem.Checked = tif == ParentOrderTIF || tif == fallback;
                menu.Items.Add(menuitem);
                Items++;
              }
              // As with types, a single TIF choice is shown but disabled.
              if (Items == 1) menuitem.Enabled = false;
              menu.Items.Add(new ToolStripSeparator());
              break;
          }
        }
        #endregion TIF

        #region Special Instructions
        // This section is always added, and its items can be changed only for client-only
        // capsules; for other orders they only show the current instructions.
        var instLabel = new ToolStripLabel("--- Special Instructions" ) ;
        instLabel.ForeColor = MTThemes.GetColor(Theme_Color.ContextMenu);
        menu.Items.Add(instLabel);
        OrderSpInstructions avInst = 0;
        if (isClientOnly) avInst = myTicket.SpInstructions;
        else avInst = ParentOrderSpInstructions;
        // The current instructions are added when they share no bit with the allowed set.
        if ((avInst & ParentOrderSpInstructions) == 0) avInst |= ParentOrderSpInstructions;
        int MenuCount = 0;
        // A -None- entry is offered for client-only capsules or when no instruction applies; it is
        // checked when the order carries none.
        if (isClientOnly || avInst == OrderSpInstructions.None) {
          menuitem = new ToolStripMenuItem("-None-", null, TradeCapsuleModifyMenu_Click);
          menuitem.Tag = OrderSpInstructions.None;
          menuitem.Checked = ParentOrderSpInstructions == OrderSpInstructions.None;
          menuitem.Enabled = isClientOnly;
          menu.Items.Add(menuitem);
          MenuCount++;
        }
        // Each value with a bit in the allowed set becomes an item, checked only on an exact match
        // with the order's instructions.
        foreach (OrderSpInstructions source in Enum.GetValues(typeof(OrderSpInstructions))) {
          if ((avInst & source) == 0) continue;
          menuitem = new ToolStripMenuItem(EnumUtil.GetEnumString(source), null, TradeCapsuleModifyMenu_Click);
          menuitem.Tag = source;
          menuitem.Checked = (source == ParentOrderSpInstructions);
          menuitem.Enabled = isClientOnly;
          menu.Items.Add(menuitem);
          MenuCount++;
        }
        // When both Reserve and DisplayWhole are allowed, a combined item tagged with the two
        // flags together is added; it goes to TradeCapsuleMenu_Click rather than the modify
        // handler.
        if ((avInst & (OrderSpInstructions.Reserve | OrderSpInstructions.DisplayWhole)) == (OrderSpInstructions.Reserve | OrderSpInstructions.DisplayWhole)) {
          menuitem = new ToolStripMenuItem($"{OrderSpInstructions.Reserve} {OrderSpInstructions.DisplayWhole}", null, TradeCapsuleMenu_Click);
          menuitem.Tag = (OrderSpInstructions.Reserve | OrderSpInstructions.DisplayWhole);
          menuitem.Checked = ParentOrderSpInstructions == (OrderSpInstructions.Reserve | OrderSpInstructions.DisplayWhole);
          menuitem.Enabled = isClientOnly;
          menu.Items.Add(menuitem);
          MenuCount++;
        }
        // The same combined item is built for Reserve with Display_SmallerQty.
        if ((avInst & (OrderSpInstructions.Reserve | OrderSpInstructions.Display_SmallerQty)) == (OrderSpInstructions.Reserve | OrderSpInstructions.Display_SmallerQty)) {
          menuitem = new ToolStripMenuItem($"{OrderSpInstructions.Reserve} {OrderSpInstructions.Display_SmallerQty}", null, TradeCapsuleMenu_Click);
          menuitem.Tag = (OrderSpInstructions.Reserve | OrderSpInstructions.Display_SmallerQty);
          menuitem.Checked = ParentOrderSpInstructions == (OrderSpInstructions.Reserve | OrderSpInstructions.Display_SmallerQty);
          menuitem.Enabled = isClientOnly;
          menu.Items.Add(menuitem);
          MenuCount++;
        }
        // menuitem is the last item added; it is disabled when it is the section's only entry.
        if (MenuCount == 1) menuitem.Enabled = false;
        #endregion
        return true;
      }
      catch (Exception exc) {
        // Failures are both logged and shown to the user, and the method then returns false.
        MTError.AddError(ErrorTypes.Error, Severities.High, Actions.ShowToUser | Actions.Log, null, null, exc, null);
      }
      return false;
    }

    #endregion
  }
}
