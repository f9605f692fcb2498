/*
 * Places new orders on the chart through draggable trade capsules and handles the click,
 * peg-offset and context-menu behavior around them. StartPlacementCapsule creates a capsule at the
 * clicked price and puts the window into a price-drag state. The Close area of a position capsule
 * reuses it to start a closing order at the position's price and quantity. Each placement clears
 * the cached TradeCapsuleOrderTypes list, which is then rebuilt on the next read and used by
 * ProcessPlacementCapsuleOrderTypeChange to cycle or pick the capsule's order type. Peg offsets
 * are edited in a drop-down host whose parameter-changed and closed events write the chosen values
 * back to the capsule held in offsetCap, and Overlay_PaintOrderTrace draws crosshair lines at the
 * snapped placement price.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using Steema.TeeChart;
using PRIRONOR.Streamer;
using PRIRONOR.RegWin;
using PRIRONOR.Trading;
using System.Linq;
using System.Diagnostics;
using PRIRONOR.Charting;
using C1.Win.C1Input;
using System.ComponentModel;

namespace PRIRONOR
{
	/// <summary>
	///     Provides Charting Facilities in the PRIRONOR Trading environment.
	/// </summary>
	public partial class ChartWindow 
	{
        #region Charting trados/trading

        /// <summary>
        /// Creates a capsule for a new order at Price and arms the drag state, so later mouse moves
        /// adjust its price. Returns the new capsule's ID. When Price is zero it returns null, but
        /// by then the quantity ribbon and PlacingBuySell are already updated and
        /// PlacingOrderDragID stays "PLACED".
        /// </summary>
        private string StartPlacementCapsule(Cursor BuySell, double Price, double Qty, int PixelX, Point DragStart)
		{
			string ID;

            // Marks a placement as in progress before the capsule exists. The real ID replaces
            // this value once the capsule is found in the list below.
            PlacingOrderDragID = "PLACED";

			// Direction comes from BuySell, so only the magnitude of Qty is used. A negative
			// quantity and a positive one of the same size give the same capsule.
			Qty = Math.Abs(Qty);

            // The ribbon's previous quantity is kept in placementInitialRibQTY before the ribbon
            // is overwritten. It stays at the decimal default of zero when no quantity was passed.
            placementInitialRibQTY = default(decimal);

            if (Qty != 0)
            {
                placementInitialRibQTY = ribTradeQty.GetValue(0);

                bool isCrypto = IsCryptoCurrency || IsCryptoSite;

                // Outside crypto symbols and crypto sites the quantity goes through MTTruncate
                // with zero digits before it reaches the ribbon. Crypto quantities pass through
                // unchanged.
                if (!isCrypto)
                    Qty = MTUtil.MTTruncate(Qty, 0);

                ribTradeQty.Value = (decimal)Qty;
            }

            PlacingBuySell = BuySell;

            PlacingOrderPrice = Price;

            if (PlacingOrderPrice == 0)
                return null;

            Axis bAxis = mainChart.Axes.Bottom;
			// Converts the click pixel to a bottom-axis value and clamps it into the visible
			// Minimum..Maximum range, so a click in the margin anchors at the first or last
			// visible position. Only the clamped value is converted to the original X; the capsule
			// still receives the raw PixelX.
			double posX = bAxis.CalcPosPoint(PixelX);
			if (posX < bAxis.Minimum)
				posX = bAxis.Minimum;
			if (posX > bAxis.Maximum)
				posX = bAxis.Maximum;


            Rectangle PageRect = mainChart.Chart.AdjustedChartRect;

            UpdatePlaceOrderTickSize();

            // CreateNewTradeCapsule returns only an ID. The capsule object itself is located by
            // that ID in the shared list below.
            ID = CreateNewTradeCapsule(PixelX, ChartData.ChartXToOrig(posX), true, false, PricePegMode.None);

            // The lookup and the index saved in PlacingOrderDragIndex are both taken under the
            // capsule list's lock.
            lock (VTR.TradeCapsuleList)
            {
	            int ix = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == ID);
    	        // If the new capsule is not in the list, no drag state is set, but the ID is still
    	        // returned.
    	        if (ix >= 0)
        	    {
            	    TradeCapsule cap = VTR.TradeCapsuleList[ix];
                	// A zero quantity leaves the capsule's own quantity as created.
                	if (Qty > 0)
                		cap.Qty = Qty;

	                Dragging = ChartDragItemType.TradeCapsulePrice;
    	            PlacingOrderDraggingCapsule = true;
        	        ResetPlacingOrderDraggingCapsuleOnMouseUp = true;
            	    PlacingOrderDraggingStopLimitPrice = false;
                	PlacingOrderDragID			= ID;
	                PlacingOrderDragIndex		= ix;
    	            // double.MinValue stands for no recorded starting price for this drag.
    	            PlacingOrderStartPrice		= double.MinValue;

                    // Keeps the drag start far enough inside the plot that the pill, centered on
                    // it, fits. Example: with Right = 800 and a 60-pixel-wide pill, X is held at
                    // or below 770. The next check likewise keeps X at or above Left + 30.
                    if (DragStart.X > PageRect.Right - cap.RPill.Width/2)
						DragStart.X = PageRect.Right - cap.RPill.Width / 2;


                    if (DragStart.X < PageRect.Left + cap.RPill.Width/2)
						DragStart.X = PageRect.Left + cap.RPill.Width / 2;

                    DraggingStart = DragStart;
                	DraggingRectangle = cap.RPill;

                    // Hides the chart cursor while the capsule is being dragged.
                    CursorChart = 0;
                    ChartCursor = EmptyCursor;
            	}
            }

            // Clears the cached order-type list, so the next read of TradeCapsuleOrderTypes
            // rebuilds it from this capsule's order.
            TradeCapsuleOrderTypes = null;

            return ID;
        }

        /// <summary>
        /// Switches the placing capsule to another allowed order type. When the current type is not
        /// in the list, index 0 is used whatever ChangeTo is. With ChangeTo None it steps to the
        /// entry after the current type and wraps around. Otherwise it jumps to ChangeTo if that
        /// type is listed. Only unforced changes are remembered in UnforcedCapsuleOrderType.
        /// </summary>
        public void ProcessPlacementCapsuleOrderTypeChange(OrderType ChangeTo = OrderType.None, bool Forced = false)
        {
	        try
	        {
		        List<OrderType> tcOrderTypes = TradeCapsuleOrderTypes;
		        if (tcOrderTypes == null) return; // should have already been updated by the TradeCapsuleOrderTypes get

		        TradeCapsule cap = GetPlacingOrderCapsule();
		        if (cap == null) return;

		        // Capsules created from a paste keep their order type.
		        if (cap.FromPaste) return;

		        Order o = GetOrderFromTradeCapsule(cap, true, false, false);
		        if (o == null) return;

		        OrderType currentOrderType = OrderType.None;
		        TradeLeg leg = o.GetLeg(-1); // get "Main Leg"
		        if (leg != null)
		        {
			        currentOrderType = leg.OrderType;
		        }

		        // Example: with three listed types and the current one at index 2, stepping makes
		        // ix 3. That exceeds Count - 1 = 2, so ix wraps to 0.
		        int ix = tcOrderTypes.IndexOf(currentOrderType);
		        if (ix < 0)
			        ix = 0;

		        else if (ChangeTo == OrderType.None)
		        {
			        ++ix;
			        if (ix > tcOrderTypes.Count - 1)
				        ix = 0;
		        }
		        else
		        {
			        // If ChangeTo is not in the list, ix keeps the current type's index, and that
			        // type is applied again.
			        for (int i = 0; i < tcOrderTypes.Count; i++)
			        {
				        if (tcOrderTypes[i] == ChangeTo)
				        {
					        ix = i;
					        break;
				        }
			        }
		        }

		        UpdateCapsuleOrderType(cap, tcOrderTypes[ix], false);

		        // A forced switch to StopMarket or Pegged starts the capsule's second price equal
		        // to its main price.
		        if (Forced && (ChangeTo == OrderType.StopMarket || ChangeTo == OrderType.Pegged))
			        cap.Price2 = cap.Price;

		        ++ScrollBarCounter;
		        // The recalculation and repaint are posted to the UI queue rather than run inline.
		        UIPost(RecalcAndPaintAllCharts, 1);

		        if (!Forced)
			        UnforcedCapsuleOrderType = tcOrderTypes[ix];

	        }
	        catch (Exception e)
	        {
		        // Errors are logged and not rethrown, so a failed switch leaves the capsule as it
		        // was at the point of failure.
		        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
	        }
        }
			/// <summary>
			/// Raised first by OnCapsuleClick, before the built-in menu, tooltip and close handling
			/// runs.
			/// </summary>
			public  event  CapsuleRightClickEventHandler CapsuleClick;
		public event CapsuleRightClickEventHandler CapsuleDoubleClick;

		/// <summary>
		/// A right click opens the trade-capsule or position-capsule context menu. Any other button
		/// acts on the clicked area: Info shows an order or fill tooltip, Filled shows order info
		/// or cycles the position value shown, and Close starts a closing order for the position.
		/// </summary>
		protected void OnCapsuleClick(CapsuleClickArgs e)
		{
			if (CapsuleClick != null)
				CapsuleClick(this, e);

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // An old-copy trade capsule gets no menu. It falls through to the position branch,
                // which runs only when PCapsule is set.
                if (e.TCapsule != null && ! e.TCapsule.IsOldCopy)
                {
                    // The menu is shown only if populating it succeeds, but the click is marked
                    // handled either way.
                    if (PopulateTradeCapsuleMenu(TradeCapsuleMenu, e.TCapsule))
                        TradeCapsuleMenu.Show(mainChart, e.Location);
                    e.Handled = true;
                }
                else if (e.PCapsule != null)
                {
                    if (PopulatePosCapsuleMenu(PosCapsuleMenu, e.PCapsule))
                        PosCapsuleMenu.Show(mainChart, e.Location);
                    e.Handled = true;
                }
            }
            else
            {
                switch (e.ClickArea)
                {
                    case TradeCapsuleArea.Info:
                        // A trade capsule shows its order info, looked up through its root
                        // capsule. A position-only click shows the position's fill string instead.
                        // Line breaks are turned into <BR> for the tooltip text.
                        string s = (e.TCapsule != null) ? TRADE_GetOrderInfoString(VTR.FindRootCapsule(e.TCapsule), e.TCapsule)
                                                          : TRADE_GetPosFilledString(e.PCapsule);
                        string s2 = s.Replace("\r\n", "<BR>");
                        // A trade capsule places the tooltip at its info area; a position-only
                        // click places it at the click location.
                        Rectangle infoRect = (e.TCapsule != null) ? e.TCapsule.RInfo : new Rectangle(e.Location, Size.Empty);
                        // Anchors the tooltip at the top center of the rectangle. For a position
                        // click the rectangle has zero size, so the anchor is the click point
                        // itself.
                        var PT1 = new Point(infoRect.Left + infoRect.Width / 2, infoRect.Top);

                        InfoDataShown = true;
                        HintControl = mainChart;
                        HintRect = infoRect;
                        ChartTooltipShow(s2, 0, 30000, Rectangle.Empty, PT1, true);
                        break;

                    case TradeCapsuleArea.Filled:
                        if (e.TCapsule != null)
                        {
                            var s3     = TRADE_GetOrderInfoString(e.TCapsule, null);
                            var s4     = s3.Replace("\r\n", "<BR>");
                            var PT2    = new Point(e.TCapsule.RFilled.Left + e.TCapsule.RFilled.Width / 2, e.TCapsule.RFilled.Top);
                            HintControl = mainChart;
                            ChartTooltipShow(s4, 0, 10000, Rectangle.Empty, PT2, true);
                        }
                        else
                        {
                            // On a position capsule, clicking the filled area moves to the next
                            // value kind to display and then redraws the overlays.
                            CapPosValueShown = CapPosValueShown.Next();
                            Charts.RefreshOverlays();
                        }
                        break;

                    case TradeCapsuleArea.Close:
                        {
                            PosCapsule pc     = e.PCapsule;
                            // Uses the left price axis when it is visible and the right one
                            // otherwise.
                            Axis       ax     =     Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
                            // Moves the mouse pointer vertically onto the position's adjusted
                            // price row and keeps its X. Inverted charts plot negated prices, so
                            // the axis conversion uses -pr.
                            double     pr     = GetAdjustedPrice(pc.Price, 0, double.MinValue);
                            Point      ptw2   = Cursor.Position;
                               ptw2   = mainChart.PointToClient(ptw2);
                            int        y      = (int)ax.CalcPosValue(IsInverted ? -pr : pr);
                            ptw2.Y            = y;
                            ptw2              = mainChart.PointToScreen(ptw2);
                            Cursor.Position   = ptw2;
                            Point tp = mainChart.PointToClient(Cursor.Position);
                            if (MTLogging.Level(10))
                                System.Diagnostics.Trace.WriteLine($"StartPlacementCapsule for POSITION CLOSE:  Symbol={pc.Position.Symbol}, Pos.IsShort={pc.IsShort} Pos.Price={pc.Price}, Pos.Position.QTY={pc.Position.QTY}");

                            // A short position is closed with a buy capsule and a long one with a
                            // sell capsule, at the position's price and quantity.
                            // PlacingClosingOrder is set only after the capsule has been started.
                            StartPlacementCapsule( pc.IsShort ? BuyCursor : SellCursor, pc.Price, pc.Position.QTY, tp.X, tp);
                            PlacingClosingOrder = true;
                            break;
                        }
                    default:

                        break;
                }
            }
		}

        /// <summary>
        /// Opens the peg-offset drop-down under the capsule's peg area. Only one host exists at a
        /// time: if it is already open, it is just focused. The starting offset type comes from
        /// OffsetPeg, falling back to Peg, and Unknown or Mid become Last. pegMode is saved in
        /// selectedOffsetMode and becomes the capsule's Peg only when the host closes with OK.
        /// </summary>
        private void ShowPegOffsetOptions(TradeCapsule cap, PricePegMode pegMode)
        {
            Point pt = mainChart.PointToScreen(new Point(cap.RPeg.Left, cap.RPeg.Bottom));

            var title = "Price Peg Offset Options";

            try
            {
                if (offsetHost != null)
                {
                    offsetHost.Focus();
                    return;
                }

                WinHost.DialogButtons dialogButtons = WinHost.DialogButtons.Default;

                dialogButtons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;

                PricePegMode offType = cap.OffsetPeg;
                if (offType == PricePegMode.None)
                    offType = cap.Peg;
                if (offType == PricePegMode.Unknown || offType == PricePegMode.Mid)
                    offType = PricePegMode.Last;

                // Any mode not listed here leaves selectedOffsetType unchanged from its previous
                // value.
                switch (offType)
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

                selectedOffsetAmount = cap.PegOffsetAmount;
                selectedOffsetMode = pegMode;

                // offsetCap holds the target capsule until the host closes.
                offsetCap = cap;

                                // The parameter order (type, mode, amount) matches the indices 0
                                // and 2 that offsetHost_ParameterChanged reads back.
                                offsetHost = WinHost.OpenDropDown(this, pt,
                                                    ToolStripDropDownDirection.BelowRight,
                                                    typeof(Trading.PricePegSelector),
                                                    new object[] { selectedOffsetType, pegMode, selectedOffsetAmount },
                                                   title, false, dialogButtons);
                                offsetHost.ResultOnClose = DialogResult.OK;
                                offsetHost.ParameterChanged += offsetHost_ParameterChanged;
                                offsetHost.FormClosed += offsetHost_FormClosed;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
        }

        /// <summary>
        /// Copies the offset type and amount from the host's Params as the user changes them. These
        /// are only staged here; the capsule is changed when the host closes with OK. A blank
        /// property name is only logged, and a Params array with fewer than three entries is
        /// ignored.
        /// </summary>
        void offsetHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            WinHost ohost = sender as WinHost;
            if (ohost == null)
                return;

            object[] pars = ohost.Params;
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine("PricePeg Offset Host - PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
            }
            else
            {
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine($"PricePeg Offset Host - PARAMETER CHANGED: Name=\"{e.PropertyName}\"", "~INF~");
                if (pars.Length < 3)
                    return;
                selectedOffsetType = (PricePegOffsetType) pars[0];
                selectedOffsetAmount = (double)pars[2];
            }
        }

        /// <summary>
        /// With OK, writes the staged amount, peg mode and offset type to offsetCap. An offset type
        /// of None leaves OffsetPeg unchanged. Any other result discards the staged values. In both
        /// cases the host is disposed and cleared, so the next ShowPegOffsetOptions opens a new
        /// one. offsetCap is cleared outside the try, so this also happens after an error.
        /// </summary>
        void offsetHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (offsetHost == null)
                    return;
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine($"PricePeg Offset Host - Closed with {offsetHost.DialogResult}", "~INF~");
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
                ((Component)offsetHost).Dispose();
                offsetHost = null;

                UpdatePeggedCapsules();
                Charts.RefreshOverlays();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
            offsetCap = null;
        }

        /// <summary>
        /// Finds the capsule through the Tag of the menu that owns the item. Plain peg modes are
        /// applied at once. Offset and OffsetPT open the offset drop-down instead, which sets the
        /// peg later. Pegged capsules and overlays are refreshed right away in both cases.
        /// </summary>
        protected void PegPopupMenuItem_Click(object sender, EventArgs e)
        {
            if ((sender is ToolStripMenuItem) && ((sender as ToolStripMenuItem).Tag is PricePegMode))
            {
                var item = sender as ToolStripMenuItem;
                var parent = item.GetCurrentParent();
	            TradeCapsule cap = (parent == null) ? null : parent.Tag as TradeCapsule;
                PricePegMode mode = (PricePegMode)((sender as ToolStripMenuItem).Tag);
                if ((mode != PricePegMode.Offset) && (mode != PricePegMode.OffsetPT))
                    cap.Peg = mode;
                else
                {
                    ShowPegOffsetOptions(cap, mode);
                }

                UpdatePeggedCapsules();
                Charts.RefreshOverlays();
            }
        }

        /// <summary>
        /// Built once, on first read. It has one item per PricePegMode value except Unknown, in
        /// enum order, and each item is tagged with its mode. The skin is reapplied on every read.
        /// If building throws, the partly built menu is kept and not rebuilt.
        /// </summary>
        private MTThemedContextMenu PegPopupMenu
        {
            get
            {
                if (_pegPopupMenu == null)
                {
                    _pegPopupMenu = new MTThemedContextMenu();
                    try
                    {
                        _pegPopupMenu.Items.Clear();

                        ToolStripItem mi = null;
                        List<ToolStripItem> pmis = new List<ToolStripItem>();

                        PricePegMode[] curEnumsVals = (PricePegMode[])Enum.GetValues(typeof(PricePegMode));
                        foreach (PricePegMode pm in curEnumsVals)
                        {
                            if (pm == PricePegMode.Unknown)
                                continue;
	                        mi = new ToolStripMenuItem(pm.GetEnumString());
	                        mi.Tag = pm;
	                        mi.Click += PegPopupMenuItem_Click;
	                        pmis.Add(mi);
                        }

                        _pegPopupMenu.Items.AddRange(pmis.ToArray());
                    }
                    catch (Exception e)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
                    }
                }
                _pegPopupMenu.SkinIt();
                return _pegPopupMenu;
            }
        }

        /// <summary>
        /// Created on first read with a single placeholder item. The real items are rebuilt by
        /// PopulatePosCapsuleMenu before each showing.
        /// </summary>
        public MTThemedContextMenu PosCapsuleMenu
        {
            get
            {
                if (_posCapsuleMenu == null)
                {
                    _posCapsuleMenu = new MTThemedContextMenu();
                    _posCapsuleMenu.Items.Add(new ToolStripMenuItem());
                }
                _posCapsuleMenu.SkinIt();
                return _posCapsuleMenu;
            }
        }

        /// <summary>
        /// Rebuilds the position menu from scratch and stores the capsule on the menu's Tag.
        /// Returns false when the window is closed or disposed, when the menu or capsule is null,
        /// or when building throws. While P&amp;L is hidden only a Show item appears. When it is
        /// shown, the menu lists Hide, a per-share toggle and one item per value kind.
        /// </summary>
        private bool PopulatePosCapsuleMenu(ContextMenuStrip menu, PosCapsule cap)
        {
	        try
	        {
		        if (IsClosed || IsDisposed || menu == null || cap == null)
			        return false;

		        menu.Tag = cap;

		        var item = (ToolStripMenuItem) null;

		        menu.Items.Clear();

		        var l = new ToolStripLabel("--- Value to show");
		        l.ForeColor = MTThemes.GetColor(Theme_Color.BackPanelKnobsColor);
		        menu.Items.Add(l);

		        if (!TradeShowPosPL)
		        {
			        // In WinForms menu text "&&" shows a single literal ampersand instead of
			        // marking an access key.
			        item = new ToolStripMenuItem("Show Position P&&L", null, PosCapsuleMenu_Click)
			        {
				        Tag = "SHOW"
			        };
			        menu.Items.Add(item);
		        }
		        else
		        {
			        item = new ToolStripMenuItem("Hide Position P&&L", null, PosCapsuleMenu_Click)
			        {
				        Tag = "HIDE"
			        };
			        menu.Items.Add(item);

			        item = new ToolStripMenuItem("Show Values Per Share", null, PosCapsuleMenu_Click)
			        {
				        Tag = "PERSHARE",
				        Checked = TradeShowPosPLPerShare
			        };
			        menu.Items.Add(item);

			        menu.Items.Add(new ToolStripSeparator());

			        var eValues = (ChartPosValueShown[])Enum.GetValues(typeof(ChartPosValueShown));
			        foreach (ChartPosValueShown reg in eValues)
			        {
				        // Adds one item per ChartPosValueShown value, with the value as its Tag,
				        // and checks the one currently shown.
				        item = new ToolStripMenuItem(reg.GetEnumLongDescription(), null, PosCapsuleMenu_Click)
				        {
					        Tag = reg,
					        Checked = reg == CapPosValueShown
				        };
				        menu.Items.Add(item);
			        }
		        }

		        return true;
	        }
	        catch (Exception e)
	        {
		        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
	        }

	        return false;
        }

        #endregion

        #region Charting draging

        /// <summary>
        /// Built on first read from the placing capsule's order. It lists the types enabled in the
        /// current trade ticket settings plus the order's current main-leg type, in enum
        /// declaration order and without None. Returns null when there is no placing capsule, and
        /// nothing is cached then, so the next read tries again.
        /// </summary>
        public List<OrderType> TradeCapsuleOrderTypes
        {
            get
            {
                if (_tradeCapsuleOrderTypes == null)
                {
                    var cap = GetPlacingOrderCapsule();
	                if (cap == null) return null;

                    Order o = GetOrderFromTradeCapsule(cap, true, false, false);
                    var    cur = CurrentTradeTicketSettings;
                    if (o != null)
                    {
                        OrderType currentOrderType = OrderType.None;
                        TradeLeg leg = o.GetLeg(-1); // get "Main Leg"
                        if (leg != null)
                        {
                            currentOrderType = leg.OrderType;
                        }

                        OrderType thisOrderType = cur.OrderType;
                        // Adds the current type's flags when they are missing. Example: settings
                        // with bits 0011 and a current type with bit 0100 give 0111. Enum values
                        // that combine several flags are also listed when all their bits are set.
                        if ((thisOrderType & currentOrderType) != currentOrderType)
                            thisOrderType |= currentOrderType;

                        OrderType[] orderTypeList = (OrderType[]) Enum.GetValues(typeof (OrderType));
                        _tradeCapsuleOrderTypes = new List<OrderType>();
                        foreach (OrderType ordType in orderTypeList)
                        {
                            if (ordType == OrderType.None ||
                                (thisOrderType & ordType) != ordType)
                                continue;
                            _tradeCapsuleOrderTypes.Add(ordType);
                        }
                    }
                }
                return _tradeCapsuleOrderTypes;
            }
            set { _tradeCapsuleOrderTypes = value; }
        }


 		#endregion

        #region Event Handlers

        /// <summary>
        /// Unsubscribes from the old account's settings before the base class switches accounts.
        /// </summary>
        protected override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            if (lastSubscribedSettings != null)
                lastSubscribedSettings.Changed -= AccountSettings_Changed;

            return base.OnAccountChanging(oldAccount, newAccount);
        }

        /// <summary>
        /// Rewires the settings subscription, resets fill tracking and looks up the new account's
        /// trade streamer for its tick-size handler and trade flags. Then it reloads account data
        /// and defaults. Quantity-panel updates stay paused until the finally block, even if a step
        /// throws. Order-type panel updates are posted to the UI queue and skipped if the window
        /// has closed by then.
        /// </summary>
        protected override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            qtyPanel.PauseUpdates(true);
            try
            {
                if (newAccount != null && newAccount.Parent != null)
                {
                    lastSubscribedSettings = newAccount.Parent;
                    lastSubscribedSettings.Changed += AccountSettings_Changed;
                }

                _lastTotalFillsQTY = 0;

                IBaseStreamer ns = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(newAccount, null, false, false, null);
                // The tick-size handler is taken only when the streamer is a Streamer.Streamer;
                // otherwise it is null.
                _streamMinTickSize = (ns as Streamer.Streamer)?.MinTickSizeHandler;

                base.OnAccountChanged(oldAccount, newAccount);

                CurrentTransactions = null;
                CurrentPositions    = null;

                TradePopulateAccountData(true, true);
                TradeUpdateDefaults(true);
                SetCustomPriceIncrements(newAccount?.TA_PRICE_Spins);

                // Trade flags fall back to zero when the account has no trade streamer.
                CurrentTradeFlags = 0;

                if (ns != null)
                    CurrentTradeFlags = ns.TradeFlags;

                ribBTTradeFlatten.Visible = CanFlatten;
	            ribBTTradeReverse.Visible = CanReverse;

                UIPost(a =>
                       {
                           if (IsClosed || IsDisposed) return;

	                       UpdateTradeNotice();

	                       if (TradeShowOrderTypes && CurrentTradeTicketSettings != null)
	                       {
		                       // The order type is reset to the account-type default when
		                       // remembering is off, or when the remembered type is not enabled in
		                       // the ticket settings.
		                       if (!TradeRememberOrderTypes || (CurrentTradeTicketSettings.OrderType & CurrentOrderType) == OrderType.None)
		                       {
			                       var pre = GetAccountTypePrefs(Symbol.Symbol);
			                       if (pre != null)
				                       CurrentOrderType = pre.DefOrderType;
			                       orderTypePanel.CurrentOrderType = CurrentOrderType;
		                       }

		                       orderTypePanel.UpdateEnabledOrderTypes(CurrentTradeTicketSettings.OrderType, "CHART:" + Account?.SiteID);
		                       orderTypePanel.UpdateEnabledConditionalTypes(CurrentTradeTicketSettings.ConditionalType);

		                       // The panel is only ever shown here, never hidden. It needs to be
		                       // created, order types shown, trading enabled and an account key
		                       // present.
		                       if (!orderTypePanel.Visible)
			                       if (orderTypePanelCreated)
				                       if (TradeShowOrderTypes)
					                       if (TradingEnabled)
						                       orderTypePanel.Visible = TradeShowOrderTypes && !string.IsNullOrWhiteSpace(AccountKey);
	                       }

	                       Borrow.Update();
                           RefreshAllCharts(null);
	                   }, (Object) null,
			                       MTErrorObj.Actions.None);
            }
            finally
            {
                qtyPanel.PauseUpdates(false);
            }
        }
		#endregion

        /// <summary>
        /// Converts TraceY to a price, snaps it with GetAdjustedPrice and stores it as
        /// PlacingOrderPrice. It then moves TraceY back onto the snapped price's row, so the
        /// crosshair and the order price agree. Lines are drawn only when Which is 0, lime for buy
        /// and red for sell, spanning the full plot width and height.
        /// </summary>
        private void Overlay_PaintOrderTrace(Graphics g, int Which)
        {
	        Rectangle PageRect = Charts[0].TheChart.Chart.AdjustedChartRect;
	        Point P = new Point(TraceX, TraceY);
	        var y = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
	        var pr = IsInverted ? -y.CalcPosPoint(TraceY) : y.CalcPosPoint(TraceY);

            pr = GetAdjustedPrice(pr, 0, double.MinValue);

            PlacingOrderPrice   = pr;

            TraceY              = (int)y.CalcPosValue(IsInverted ? - pr : pr);
            P                   = new Point(TraceX, TraceY);

            PageRect = Charts[0].TheChart.Chart.AdjustedChartRect;

            Pen p = Paintbox.Pen(PlacingBuySell == BuyCursor ? Color.Lime : Color.Red, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            if (Which == 0)  { g.DrawLine(p, P.X, 0, P.X, PageRect.Height); }
            if (Which == 0)  { g.DrawLine(p, 0, P.Y, PageRect.Width, P.Y); }
        }
	} // end Class ChartWindow
}
