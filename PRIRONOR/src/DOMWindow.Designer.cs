using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.MTLookup;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class DOMWindow
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>The timers and tooltips of the container go with the window.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the window's controls: the ribbon tabs (Data, View, Order), and in panelMain from
        /// top to bottom the source name, the level I quote, the volume totals, the ladder (the
        /// link panels either side of the grid) and under it the order buttons, the P/L line, the
        /// quantity tabs and the balances.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ribTabData = new RibbonTab();
            this.ribbonGroup3 = new RibbonGroup();
            this.ribbonToolBar1 = new RibbonToolBar();
            this.ribToggleStart = new RibbonToggleButton();
            this.ribTxtSymbol = new MTSymbolRibbonTextBox();
            this.ribbonToolBar2 = new RibbonToolBar();
            this.ribCmbSource = new RibbonComboBox();
            this.ribbonToolBar3 = new RibbonToolBar();
            this.ribBtAddOption = new RibbonButton();
            this.ribTabView = new RibbonTab();
            this.ribbonGroupDisplay = new RibbonGroup();
            this.ribToolbarFontSize = new RibbonToolBar();
            this.ribBtFontGrow = new RibbonButton();
            this.ribBtFontShrink = new RibbonButton();
            this.ribbonSeparator1 = new RibbonSeparator();
            this.ribColors = new RibbonMenu();
            this.ribMenuPanels = new RibbonMenu();
            this.ribSetDefault = new RibbonButton();
            this.ribbonGroup1 = new RibbonGroup();
            this.ribNumPriceInc = new MTRibNumericEdit();
            this.ribbonToolBar4 = new RibbonToolBar();
            this.ribCBShowVolume = new RibbonCheckBox();
            this.ribbonSeparator2 = new RibbonSeparator();
            this.ribCBCursorPL = new RibbonCheckBox();
            this.ribCBColumnPL = new RibbonCheckBox();
            this.rbCmbFills = new RibbonComboBox();
            this.rbFillsNone = new RibbonButton();
            this.rbFillsArrow = new RibbonButton();
            this.rbFillsCircle = new RibbonButton();
            this.rbFillDiamond = new RibbonButton();
            this.ribTabOrder = new RibbonTab();
            this.ribGroupTradeDefaults = new RibbonGroup();
            this.ribTradeQty = new MTRibNumericEdit();
            this.ribBtQtyHalf = new RibbonButton();
            this.ribTradeTIF = new RibbonComboBox();
            this.ribTradeSpInst = new RibbonComboBox();
            this.ribTradeRoute = new RibbonComboBox();
            this.ribCBShowRouting = new RibbonCheckBox();
            this.ribGroupTradeCONFIGURE = new RibbonGroup();
            this.ribBTTradeCONFIGURE = new RibbonButton();
            this.ribToolbarTrading1 = new RibbonToolBar();
            this.ribCBTradingArm = new RibbonCheckBox();
            this.ribCBTradingModifyOnClick = new RibbonCheckBox();
            this.ribBtHotkeys = new RibbonButton();
            this.ribBtSavedOrders = new RibbonButton();
            this.ribBtLocateReserve = new MTLocateReserveC1RibbonButton();
            this.ribbonTopToolBar1 = new RibbonTopToolBar();
            this.ribbonBottomToolBar1 = new RibbonBottomToolBar();
            this.ribbonTopToolBar2 = new RibbonTopToolBar();
            this.ribbonBottomToolBar2 = new RibbonBottomToolBar();
            this.panSource = new Panel();
            this.SourceName = new Label();
            this.splitLevel1 = new SplitContainer();
            this.label1 = new Label();
            this.labelLast = new Label();
            this.label2 = new Label();
            this.labelChange = new Label();
            this.label3 = new Label();
            this.labelTime = new Label();
            this.label4 = new Label();
            this.labelHigh = new Label();
            this.label5 = new Label();
            this.labelLow = new Label();
            this.label6 = new Label();
            this.labelVolume = new Label();
            this.volumePanel = new Panel();
            this.labTotBid = new Label();
            this.labTotVol = new Label();
            this.labTotAsk = new Label();
            this.AboveGrid = new Panel();
            this.btCenter = new MTC1Button();
            this.GridPanel = new Panel();
            this.panLeft = new PictureBox();
            this.panRight = new PictureBox();
            this.Grid = new BaseGrid();
            this.BelowGrid = new Panel();
            this.btBuy = new MTC1Button();
            this.btSell = new MTC1Button();
            this.btCancelBuy = new MTC1Button();
            this.btCancelAll = new MTC1Button();
            this.btCancelSell = new MTC1Button();
            this.btFlatten = new MTC1Button();
            this.btReverse = new MTC1Button();
            this.panPL = new Panel();
            this.labWhich = new Label();
            this.labPl = new Label();
            this.labDisplay = new Label();
            this.btLocateReserve = new MTLocateReservePictureBox();
            this.btHalted = new MTHaltButton();
            this.qtyPanel = new TradeQTYTabs();
            this.balancesPanel = new BalancesPanel();
            this.ScrollTimer = new System.Windows.Forms.Timer(this.components);
            this.GeneralToolTip = new ToolTip(this.components);
            this.WindowToolTip = new C1SuperTooltip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            //
            // Ribbon
            //
            this.Ribbon.Tabs.Add(this.ribTabData);
            this.Ribbon.Tabs.Add(this.ribTabView);
            this.Ribbon.Tabs.Add(this.ribTabOrder);
            //
            // ribTabData
            //
            this.ribTabData.Groups.Add(this.ribbonGroup3);
            this.ribTabData.Name = "ribTabData";
            this.ribTabData.Text = "Data";
            //
            // ribbonGroup3
            //
            this.ribbonGroup3.HasLauncherButton = true;
            this.ribbonGroup3.Items.Add(this.ribbonToolBar1);
            this.ribbonGroup3.Items.Add(this.ribbonToolBar2);
            this.ribbonGroup3.Items.Add(this.ribbonToolBar3);
            this.ribbonGroup3.Name = "ribbonGroup3";
            this.ribbonGroup3.Text = "Data";
            this.ribbonGroup3.DialogLauncherClick += new System.EventHandler(this.ribbonGroup3_DialogLauncherClick);
            this.ribbonToolBar1.Items.Add(this.ribToggleStart);
            this.ribbonToolBar1.Items.Add(this.ribTxtSymbol);
            this.ribbonToolBar1.Name = "ribbonToolBar1";
            this.ribToggleStart.Name = "ribToggleStart";
            this.ribToggleStart.Text = "Start";
            this.ribToggleStart.ToolTip = "Start/Stop the data";
            this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
            this.ribTxtSymbol.Name = "ribTxtSymbol";
            this.ribTxtSymbol.ChangeCommitted += new System.EventHandler(this.ribTxtSymbol_ChangeCommitted);
            this.ribTxtSymbol.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
            this.ribTxtSymbol.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
            this.ribbonToolBar2.Items.Add(this.ribCmbSource);
            this.ribbonToolBar2.Name = "ribbonToolBar2";
            this.ribCmbSource.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbSource.Label = "Source";
            this.ribCmbSource.Name = "ribCmbSource";
            this.ribCmbSource.ToolTip = "Data source";
            this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
            this.ribbonToolBar3.Items.Add(this.ribBtAddOption);
            this.ribbonToolBar3.Name = "ribbonToolBar3";
            this.ribBtAddOption.Name = "ribBtAddOption";
            this.ribBtAddOption.Text = "Option";
            this.ribBtAddOption.ToolTip = "Pick an option of the symbol";
            this.ribBtAddOption.Click += new System.EventHandler(this.ribBtAddOption_Click);
            //
            // ribTabView
            //
            this.ribTabView.Groups.Add(this.ribbonGroupDisplay);
            this.ribTabView.Groups.Add(this.ribbonGroup1);
            this.ribTabView.Name = "ribTabView";
            this.ribTabView.Text = "View";
            this.ribbonGroupDisplay.Items.Add(this.ribToolbarFontSize);
            this.ribbonGroupDisplay.Items.Add(this.ribColors);
            this.ribbonGroupDisplay.Items.Add(this.ribMenuPanels);
            this.ribbonGroupDisplay.Items.Add(this.ribSetDefault);
            this.ribbonGroupDisplay.Name = "ribbonGroupDisplay";
            this.ribbonGroupDisplay.Text = "Display";
            this.ribToolbarFontSize.Items.Add(this.ribBtFontGrow);
            this.ribToolbarFontSize.Items.Add(this.ribBtFontShrink);
            this.ribToolbarFontSize.Items.Add(this.ribbonSeparator1);
            this.ribToolbarFontSize.Name = "ribToolbarFontSize";
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.Text = "A+";
            this.ribBtFontGrow.ToolTip = "Larger font";
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.Text = "A-";
            this.ribBtFontShrink.ToolTip = "Smaller font";
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            this.ribbonSeparator1.Name = "ribbonSeparator1";
            this.ribColors.Name = "ribColors";
            this.ribColors.Text = "Colors";
            this.ribColors.Items.Add(new RibbonButton("Default"));
            this.ribMenuPanels.Name = "ribMenuPanels";
            this.ribMenuPanels.Text = "Panels";
            this.ribMenuPanels.DropDown += new System.EventHandler(this.ribMenuPanels_DropDown);
            this.ribSetDefault.Name = "ribSetDefault";
            this.ribSetDefault.Text = "Set Default";
            this.ribSetDefault.Click += new System.EventHandler(this.ribSetDefault_Click);
            this.ribbonGroup1.Items.Add(this.ribNumPriceInc);
            this.ribbonGroup1.Items.Add(this.ribbonToolBar4);
            this.ribbonGroup1.Items.Add(this.rbCmbFills);
            this.ribbonGroup1.Name = "ribbonGroup1";
            this.ribbonGroup1.Text = "Ladder";
            this.ribNumPriceInc.Label = "Inc";
            this.ribNumPriceInc.Name = "ribNumPriceInc";
            this.ribNumPriceInc.ValueChanged += new System.EventHandler(this.ribNumPriceInc_ValueChanged);
            this.ribNumPriceInc.UpDownClick += new MTRibNumericEdit.UpDownClickHandler(this.ribNumPriceInc_UpDownClick);
            this.ribbonToolBar4.Items.Add(this.ribCBShowVolume);
            this.ribbonToolBar4.Items.Add(this.ribbonSeparator2);
            this.ribbonToolBar4.Items.Add(this.ribCBCursorPL);
            this.ribbonToolBar4.Items.Add(this.ribCBColumnPL);
            this.ribbonToolBar4.Name = "ribbonToolBar4";
            this.ribCBShowVolume.Name = "ribCBShowVolume";
            this.ribCBShowVolume.Text = "Volume";
            this.ribCBShowVolume.Click += new System.EventHandler(this.ribCBShowVolume_Click);
            this.ribbonSeparator2.Name = "ribbonSeparator2";
            this.ribCBCursorPL.Name = "ribCBCursorPL";
            this.ribCBCursorPL.Text = "Cursor P/L";
            this.ribCBCursorPL.Click += new System.EventHandler(this.ribCBCursorPL_Click);
            this.ribCBColumnPL.Name = "ribCBColumnPL";
            this.ribCBColumnPL.Text = "Column P/L";
            this.ribCBColumnPL.Click += new System.EventHandler(this.ribCBColumnPL_Click);
            this.rbCmbFills.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.rbCmbFills.Items.Add(this.rbFillsNone);
            this.rbCmbFills.Items.Add(this.rbFillsArrow);
            this.rbCmbFills.Items.Add(this.rbFillsCircle);
            this.rbCmbFills.Items.Add(this.rbFillDiamond);
            this.rbCmbFills.Label = "Fills";
            this.rbCmbFills.Name = "rbCmbFills";
            this.rbFillsNone.Name = "rbFillsNone";
            this.rbFillsNone.Text = "None";
            this.rbFillsArrow.Name = "rbFillsArrow";
            this.rbFillsArrow.Text = "Arrow";
            this.rbFillsCircle.Name = "rbFillsCircle";
            this.rbFillsCircle.Text = "Circle";
            this.rbFillDiamond.Name = "rbFillDiamond";
            this.rbFillDiamond.Text = "Diamond";
            //
            // ribTabOrder
            //
            this.ribTabOrder.Groups.Add(this.ribGroupTradeDefaults);
            this.ribTabOrder.Groups.Add(this.ribGroupTradeCONFIGURE);
            this.ribTabOrder.Name = "ribTabOrder";
            this.ribTabOrder.Text = "Order";
            this.ribGroupTradeDefaults.HasLauncherButton = true;
            this.ribGroupTradeDefaults.Items.Add(this.ribTradeQty);
            this.ribGroupTradeDefaults.Items.Add(this.ribBtQtyHalf);
            this.ribGroupTradeDefaults.Items.Add(this.ribTradeTIF);
            this.ribGroupTradeDefaults.Items.Add(this.ribTradeSpInst);
            this.ribGroupTradeDefaults.Items.Add(this.ribTradeRoute);
            this.ribGroupTradeDefaults.Items.Add(this.ribCBShowRouting);
            this.ribGroupTradeDefaults.Name = "ribGroupTradeDefaults";
            this.ribGroupTradeDefaults.Text = "Defaults";
            this.ribGroupTradeDefaults.DialogLauncherClick += new System.EventHandler(this.ribGroupTradeDefaults_DialogLauncherClick);
            this.ribTradeQty.Label = "Qty";
            this.ribTradeQty.Name = "ribTradeQty";
            this.ribTradeQty.ValueChanged += new System.EventHandler(this.ribTradeQty_ValueChanged);
            this.ribTradeQty.TextChanged += new System.EventHandler(this.ribTradeQty_TextChanged);
            this.ribTradeQty.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
            this.ribTradeQty.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
            this.ribBtQtyHalf.Name = "ribBtQtyHalf";
            this.ribBtQtyHalf.Text = "1/2";
            this.ribBtQtyHalf.ToolTip = "Half the quantity";
            this.ribBtQtyHalf.Click += new System.EventHandler(this.ribBtQtyHalf_Click);
            this.ribTradeTIF.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribTradeTIF.Label = "TIF";
            this.ribTradeTIF.Name = "ribTradeTIF";
            this.ribTradeSpInst.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribTradeSpInst.Label = "Special";
            this.ribTradeSpInst.Name = "ribTradeSpInst";
            this.ribTradeRoute.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribTradeRoute.Label = "Route";
            this.ribTradeRoute.Name = "ribTradeRoute";
            this.ribCBShowRouting.Name = "ribCBShowRouting";
            this.ribCBShowRouting.Text = "Show Routing";
            this.ribCBShowRouting.Click += new System.EventHandler(this.ribCBShowRouting_Click);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBTTradeCONFIGURE);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribToolbarTrading1);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtHotkeys);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtSavedOrders);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtLocateReserve);
            this.ribGroupTradeCONFIGURE.Name = "ribGroupTradeCONFIGURE";
            this.ribGroupTradeCONFIGURE.Text = "Trading";
            this.ribBTTradeCONFIGURE.Name = "ribBTTradeCONFIGURE";
            this.ribBTTradeCONFIGURE.Text = "Configure Trading";
            this.ribToolbarTrading1.Items.Add(this.ribCBTradingArm);
            this.ribToolbarTrading1.Items.Add(this.ribCBTradingModifyOnClick);
            this.ribToolbarTrading1.Name = "ribToolbarTrading1";
            this.ribCBTradingArm.Name = "ribCBTradingArm";
            this.ribCBTradingArm.Text = "Auto Transmit";
            this.ribCBTradingArm.Click += new System.EventHandler(this.ribCBTradingArm_Click);
            this.ribCBTradingModifyOnClick.Name = "ribCBTradingModifyOnClick";
            this.ribCBTradingModifyOnClick.Text = "Modify on Click";
            this.ribCBTradingModifyOnClick.Click += new System.EventHandler(this.ribCBTradingModifyOnClick_Click);
            this.ribBtHotkeys.Name = "ribBtHotkeys";
            this.ribBtHotkeys.Text = "Hotkeys";
            this.ribBtHotkeys.Click += new System.EventHandler(this.ribBtHotkeys_Click);
            this.ribBtSavedOrders.Name = "ribBtSavedOrders";
            this.ribBtSavedOrders.Text = "Saved Orders";
            this.ribBtLocateReserve.Name = "ribBtLocateReserve";
            this.ribbonTopToolBar1.Name = "ribbonTopToolBar1";
            this.ribbonBottomToolBar1.Name = "ribbonBottomToolBar1";
            this.ribbonTopToolBar2.Name = "ribbonTopToolBar2";
            this.ribbonBottomToolBar2.Name = "ribbonBottomToolBar2";
            //
            // panSource
            //
            this.panSource.Controls.Add(this.SourceName);
            this.panSource.Dock = DockStyle.Top;
            this.panSource.Height = 16;
            this.panSource.Name = "panSource";
            this.SourceName.Dock = DockStyle.Fill;
            this.SourceName.Name = "SourceName";
            this.SourceName.TextAlign = ContentAlignment.MiddleCenter;
            //
            // splitLevel1: the last, change and time labels on the left, high, low and volume on the right
            //
            this.splitLevel1.Dock = DockStyle.Top;
            this.splitLevel1.Height = 48;
            this.splitLevel1.IsSplitterFixed = true;
            this.splitLevel1.Name = "splitLevel1";
            this.splitLevel1.Panel1.Controls.Add(this.label1);
            this.splitLevel1.Panel1.Controls.Add(this.labelLast);
            this.splitLevel1.Panel1.Controls.Add(this.label2);
            this.splitLevel1.Panel1.Controls.Add(this.labelChange);
            this.splitLevel1.Panel1.Controls.Add(this.label3);
            this.splitLevel1.Panel1.Controls.Add(this.labelTime);
            this.splitLevel1.Panel2.Controls.Add(this.label4);
            this.splitLevel1.Panel2.Controls.Add(this.labelHigh);
            this.splitLevel1.Panel2.Controls.Add(this.label5);
            this.splitLevel1.Panel2.Controls.Add(this.labelLow);
            this.splitLevel1.Panel2.Controls.Add(this.label6);
            this.splitLevel1.Panel2.Controls.Add(this.labelVolume);
            SetL1Label(this.label1, "label1", "Last", 0, 0);
            SetL1Label(this.labelLast, "labelLast", "", 40, 0);
            SetL1Label(this.label2, "label2", "Chg", 0, 15);
            SetL1Label(this.labelChange, "labelChange", "", 40, 15);
            SetL1Label(this.label3, "label3", "Time", 0, 30);
            SetL1Label(this.labelTime, "labelTime", "", 40, 30);
            SetL1Label(this.label4, "label4", "High", 0, 0);
            SetL1Label(this.labelHigh, "labelHigh", "", 40, 0);
            SetL1Label(this.label5, "label5", "Low", 0, 15);
            SetL1Label(this.labelLow, "labelLow", "", 40, 15);
            SetL1Label(this.label6, "label6", "Vol", 0, 30);
            SetL1Label(this.labelVolume, "labelVolume", "", 40, 30);
            this.labelLast.DoubleClick += new System.EventHandler(this.labelLast_DoubleClick);
            //
            // volumePanel: total bid size, volume and total ask size
            //
            this.volumePanel.Controls.Add(this.labTotAsk);
            this.volumePanel.Controls.Add(this.labTotVol);
            this.volumePanel.Controls.Add(this.labTotBid);
            this.volumePanel.Dock = DockStyle.Top;
            this.volumePanel.Height = 16;
            this.volumePanel.Name = "volumePanel";
            this.labTotBid.Dock = DockStyle.Left;
            this.labTotBid.Name = "labTotBid";
            this.labTotBid.TextAlign = ContentAlignment.MiddleCenter;
            this.labTotBid.Width = 80;
            this.labTotAsk.Dock = DockStyle.Right;
            this.labTotAsk.Name = "labTotAsk";
            this.labTotAsk.TextAlign = ContentAlignment.MiddleCenter;
            this.labTotAsk.Width = 80;
            this.labTotVol.Dock = DockStyle.Fill;
            this.labTotVol.Name = "labTotVol";
            this.labTotVol.TextAlign = ContentAlignment.MiddleCenter;
            //
            // AboveGrid
            //
            this.AboveGrid.Controls.Add(this.btCenter);
            this.AboveGrid.Dock = DockStyle.Top;
            this.AboveGrid.Height = 20;
            this.AboveGrid.Name = "AboveGrid";
            this.AboveGrid.MouseClick += new MouseEventHandler(this.AboveGrid_MouseClick);
            this.btCenter.Dock = DockStyle.Right;
            this.btCenter.Name = "btCenter";
            this.btCenter.Text = "Center";
            this.btCenter.Width = 60;
            this.btCenter.Click += new System.EventHandler(this.btCenter_Click);
            //
            // GridPanel: the link panels either side of the ladder
            //
            this.GridPanel.Controls.Add(this.Grid);
            this.GridPanel.Controls.Add(this.panRight);
            this.GridPanel.Controls.Add(this.panLeft);
            this.GridPanel.Dock = DockStyle.Fill;
            this.GridPanel.Name = "GridPanel";
            this.panLeft.Dock = DockStyle.Left;
            this.panLeft.Name = "panLeft";
            this.panLeft.Width = 14;
            this.panLeft.Paint += new PaintEventHandler(this.panRight_Paint);
            this.panLeft.MouseDown += new MouseEventHandler(this.panLeft_MouseDown);
            this.panLeft.MouseMove += new MouseEventHandler(this.panLeft_MouseMove);
            this.panLeft.MouseUp += new MouseEventHandler(this.panLeft_MouseUp);
            this.panRight.Dock = DockStyle.Right;
            this.panRight.Name = "panRight";
            this.panRight.Width = 14;
            this.panRight.Paint += new PaintEventHandler(this.panRight_Paint);
            this.panRight.MouseDown += new MouseEventHandler(this.panLeft_MouseDown);
            this.panRight.MouseMove += new MouseEventHandler(this.panLeft_MouseMove);
            this.panRight.MouseUp += new MouseEventHandler(this.panLeft_MouseUp);
            this.Grid.Dock = DockStyle.Fill;
            this.Grid.Name = "Grid";
            this.Grid.Rows.Count = 1;
            this.Grid.Cols.Count = 0;
            this.Grid.AfterScroll += new C1.Win.C1FlexGrid.RangeEventHandler(this.Grid_AfterScroll);
            this.Grid.BeforeSelChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.Grid_BeforeSelect);
            this.Grid.CellChanged += new C1.Win.C1FlexGrid.RowColEventHandler(this.Grid_CellChanged);
            this.Grid.MouseClick += new MouseEventHandler(this.Grid_MouseClick);
            this.Grid.MouseDoubleClick += new MouseEventHandler(this.Grid_MouseDoubleClick);
            this.Grid.MouseDown += new MouseEventHandler(this.Grid_MouseDown);
            this.Grid.MouseLeave += new System.EventHandler(this.Grid_MouseLeave);
            this.Grid.MouseMove += new MouseEventHandler(this.Grid_MouseMove);
            this.Grid.MouseUp += new MouseEventHandler(this.Grid_MouseUp);
            this.Grid.Resize += new System.EventHandler(this.Grid_Resize);
            //
            // BelowGrid: one row of order buttons as tall as the bar (GridFontChange sizes them
            // with it); under it the P/L line (panPL, as tall as the bar too) with Flatten and Reverse
            //
            this.BelowGrid.Controls.Add(this.btCancelSell);
            this.BelowGrid.Controls.Add(this.btCancelAll);
            this.BelowGrid.Controls.Add(this.btCancelBuy);
            this.BelowGrid.Controls.Add(this.btSell);
            this.BelowGrid.Controls.Add(this.btBuy);
            this.BelowGrid.Dock = DockStyle.Bottom;
            this.BelowGrid.Height = 24;
            this.BelowGrid.Name = "BelowGrid";
            this.BelowGrid.MouseClick += new MouseEventHandler(this.BelowGrid_MouseClick);
            SetButton(this.btBuy, "btBuy", "BUY", 2, 1, 50);
            SetButton(this.btCancelBuy, "btCancelBuy", "Cxl Buy", 54, 1, 50);
            SetButton(this.btCancelAll, "btCancelAll", "Cxl All", 106, 1, 50);
            SetButton(this.btCancelSell, "btCancelSell", "Cxl Sell", 158, 1, 50);
            SetButton(this.btSell, "btSell", "SELL", 210, 1, 50);
            SetButton(this.btFlatten, "btFlatten", "Flatten", 150, 0, 56);
            SetButton(this.btReverse, "btReverse", "Reverse", 206, 0, 56);
            this.btFlatten.Height = this.btReverse.Height = 22;
            this.btFlatten.Anchor = this.btReverse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.btBuy.Click += new System.EventHandler(this.btBuySell_Click);
            this.btSell.Click += new System.EventHandler(this.btBuySell_Click);
            this.btSell.Paint += new PaintEventHandler(this.btSell_Paint);
            this.btBuy.Paint += new PaintEventHandler(this.btSell_Paint);
            this.btCancelBuy.Click += new System.EventHandler(this.btCancelBuy_Click);
            this.btCancelAll.Click += new System.EventHandler(this.btCancelBuy_Click);
            this.btCancelSell.Click += new System.EventHandler(this.btCancelBuy_Click);
            this.btFlatten.Click += new System.EventHandler(this.btFlatten_Click);
            this.btReverse.Click += new System.EventHandler(this.btReverse_Click);
            // placed, not docked: GridFontChange sizes labPl to its text; the buttons stay in front at the right
            this.panPL.Size = new Size(262, 22);
            this.panPL.Controls.Add(this.btReverse);
            this.panPL.Controls.Add(this.btFlatten);
            this.panPL.Controls.Add(this.labPl);
            this.panPL.Controls.Add(this.labDisplay);
            this.panPL.Controls.Add(this.labWhich);
            this.panPL.Dock = DockStyle.Bottom;
            this.panPL.Name = "panPL";
            this.labWhich.Bounds = new Rectangle(0, 0, 70, 22);
            this.labWhich.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labWhich.Name = "labWhich";
            this.labWhich.TextAlign = ContentAlignment.MiddleLeft;
            this.labWhich.MouseDown += new MouseEventHandler(this.labWhich_MouseDown);
            this.labWhich.MouseUp += new MouseEventHandler(this.labWhich_MouseUp);
            this.labDisplay.Bounds = new Rectangle(146, 0, 4, 22);
            this.labDisplay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.labDisplay.Name = "labDisplay";
            this.labPl.Bounds = new Rectangle(70, 0, 76, 22);
            this.labPl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labPl.Name = "labPl";
            this.labPl.TextAlign = ContentAlignment.MiddleRight;
            this.btLocateReserve.Name = "btLocateReserve";
            this.btLocateReserve.Size = new Size(16, 16);
            this.btLocateReserve.Visible = false;
            this.btHalted.Name = "btHalted";
            this.btHalted.Size = new Size(16, 16);
            this.btHalted.Visible = false;
            //
            // qtyPanel, balancesPanel
            //
            this.qtyPanel.Dock = DockStyle.Bottom;
            this.qtyPanel.Name = "qtyPanel";
            this.qtyPanel.ValueChanged += new System.EventHandler(this.qtyPanel_ValueChanged);
            this.balancesPanel.Dock = DockStyle.Bottom;
            this.balancesPanel.Name = "balancesPanel";
            //
            // ScrollTimer
            //
            this.ScrollTimer.Interval = 100;
            this.ScrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
            //
            // panelMain: docked controls are added from the bottom of the z-order up
            //
            this.panelMain.Controls.Add(this.GridPanel);
            this.panelMain.Controls.Add(this.AboveGrid);
            this.panelMain.Controls.Add(this.volumePanel);
            this.panelMain.Controls.Add(this.splitLevel1);
            this.panelMain.Controls.Add(this.panSource);
            this.panelMain.Controls.Add(this.BelowGrid);
            this.panelMain.Controls.Add(this.panPL);
            this.panelMain.Controls.Add(this.qtyPanel);
            this.panelMain.Controls.Add(this.balancesPanel);
            this.panelMain.Controls.Add(this.btLocateReserve);
            this.panelMain.Controls.Add(this.btHalted);
            //
            // DOMWindow
            //
            this.ClientSize = new Size(262, 640);
            this.KeyPreview = true;
            this.Name = "DOMWindow";
            this.Text = "DOM";
            this.KeyDown += new KeyEventHandler(this.DOMWindow_KeyDown);
            this.KeyUp += new KeyEventHandler(this.DOMWindow_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void SetL1Label(Label label, string name, string text, int x, int y)
        {
            label.AutoSize = false;
            label.Location = new Point(x, y);
            label.Name = name;
            label.Size = new Size(40, 15);
            label.Text = text;
            label.TextAlign = ContentAlignment.MiddleLeft;
        }

        private static void SetButton(MTC1Button button, string name, string text, int x, int y, int width)
        {
            button.Location = new Point(x, y);
            button.Name = name;
            button.Size = new Size(width, 20);
            button.Text = text;
        }
    }
}
