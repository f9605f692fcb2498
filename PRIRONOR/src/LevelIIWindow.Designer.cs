using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.MTLookup;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class LevelIIWindow
    {
        /// <summary>
        /// Builds the window's controls: the ribbon tabs (Data, View), and in panelMain the source
        /// name, the level I quote, the aggregate levels with their bar graph, the market maker
        /// grid and the trading parts (ticket, quantity tabs, balances, notice), which
        /// UpdatePanelPositions puts above or below the grids.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ribbonTabData = new RibbonTab();
            this.ribbonGroup3 = new RibbonGroup();
            this.ribbonToolBar1 = new RibbonToolBar();
            this.ribToggleStart = new RibbonToggleButton();
            this.ribStartSeparator = new RibbonSeparator();
            this.ribRefreshRate = new RibbonNumericBox();
            this.ribFreqSeparator = new RibbonSeparator();
            this.ribBtManualRefresh = new RibbonButton();
            this.ribbonToolBar2 = new RibbonToolBar();
            this.ribTxtSymbol = new MTSymbolRibbonTextBox();
            this.ribCmbSource = new RibbonComboBox();
            this.ribbonToolBar3 = new RibbonToolBar();
            this.ribBtAddOption = new RibbonButton();
            this.ribBtClear = new RibbonButton();
            this.ribBtTEST = new RibbonButton();
            this.ribbonTabView = new RibbonTab();
            this.ribbonGroupDisplay = new RibbonGroup();
            this.ribToolbarFontSize = new RibbonToolBar();
            this.ribBtFontGrow = new RibbonButton();
            this.ribBtFontShrink = new RibbonButton();
            this.ribbonSeparator1 = new RibbonSeparator();
            this.ribColors = new RibbonMenu();
            this.ribMenuPanels = new RibbonMenu();
            this.ribLabelPanelsDUMMY = new RibbonLabel();
            this.ribMenuColumns = new RibbonMenu();
            this.ribMenuOptions = new RibbonMenu();
            this.ribSetDefault = new RibbonButton();
            this.ribbonGroup1 = new RibbonGroup();
            this.ribMenuSort = new RibbonMenu();
            this.ribSortTime = new RibbonToggleButton();
            this.ribSortSize = new RibbonToggleButton();
            this.ribSortMMID = new RibbonToggleButton();
            this.ribNumAggregates = new RibbonNumericBox();
            this.ribToggleMirrorView = new RibbonToggleButton();
            this.ribbonLabel1 = new RibbonLabel();
            this.ribbonGroupHighlighting = new RibbonGroup();
            this.ribCbHighlightBlocks = new RibbonCheckBox();
            this.ribHighlightBlockSize = new RibbonNumericBox();
            this.ribHighlightBlockOptions = new RibbonMenu();
            this.ribHighlightBlock_Volume = new RibbonToggleButton();
            this.ribHighlightBlock_WholeRow = new RibbonToggleButton();
            this.ribHighlightBlock_Separator = new RibbonSeparator();
            this.ribHighlightBlock_Bold = new RibbonToggleButton();
            this.ribbonSeparatorLargeBlocks = new RibbonSeparator();
            this.ribHighlightBlock_Solid = new RibbonToggleButton();
            this.ribHighlightBlock_Outline = new RibbonToggleButton();
            this.ribGroupTradeCONFIGURE = new RibbonGroup();
            this.ribBTTradeCONFIGURE = new RibbonButton();
            this.ribToolbarTrading1 = new RibbonToolBar();
            this.ribCBTradingEnable = new RibbonCheckBox();
            this.ribBtTradeShow = new RibbonToggleButton();
            this.ribBtTradeAutoHide = new RibbonToggleButton();
            this.ribCBShowOpenOrders = new RibbonCheckBox();
            this.ribBtHotkeys = new RibbonButton();
            this.ribBtSavedOrders = new RibbonButton();
            this.ribBtLocateReserve = new MTLocateReserveC1RibbonButton();
            this.ribGroupTradeAction = new RibbonGroup();
            this.ribBTTradeFlatten = new RibbonButton();
            this.ribBTTradeReverse = new RibbonButton();
            this.ribbonTopToolBar1 = new RibbonTopToolBar();
            this.ribbonBottomToolBar1 = new RibbonBottomToolBar();
            this.ribbonTopToolBar2 = new RibbonTopToolBar();
            this.ribbonBottomToolBar2 = new RibbonBottomToolBar();
            this.panSource = new Panel();
            this.SourceName = new Label();
            this.splitLevel1 = new SplitContainer();
            this.labelLast = new Label();
            this.labelValLast = new Label();
            this.labelChange = new Label();
            this.labelValChange = new Label();
            this.labelVolume = new Label();
            this.labelValVolume = new Label();
            this.labelPosQTY = new Label();
            this.labelValPosQTY = new Label();
            this.labelVWAP = new Label();
            this.labelValVWAP = new Label();
            this.labelHighLow = new Label();
            this.labelValHighLow = new Label();
            this.labelOpen = new Label();
            this.labelValOpen = new Label();
            this.labelPrevClose = new Label();
            this.labelValPrevClose = new Label();
            this.labelPosPAID = new Label();
            this.labelValPosPAID = new Label();
            this.labelExch = new Label();
            this.labelValExch = new Label();
            this.panGraph = new Panel();
            this.AggGraph = new PictureBox();
            this.panAgg = new Panel();
            this.AggGrid = new BaseGrid();
            this.Grid = new BaseGrid();
            this.panTradeTicketUC = new Panel();
            this.qtyPanel = new TradeQTYTabs();
            this.balancesPanel = new BalancesPanel();
            this.labelTradeNotice = new LinkLabel();
            this.btLocateReserve = new MTLocateReservePictureBox();
            this.btHalted = new MTHaltButton();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.AggGrid)).BeginInit();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            //
            // Ribbon
            //
            this.Ribbon.Tabs.Add(this.ribbonTabData);
            this.Ribbon.Tabs.Add(this.ribbonTabView);
            this.ribbonTopToolBar1.Name = "ribbonTopToolBar1";
            this.ribbonBottomToolBar1.Name = "ribbonBottomToolBar1";
            this.ribbonTopToolBar2.Name = "ribbonTopToolBar2";
            this.ribbonBottomToolBar2.Name = "ribbonBottomToolBar2";
            //
            // ribbonTabData
            //
            this.ribbonTabData.Groups.Add(this.ribbonGroup3);
            this.ribbonTabData.Groups.Add(this.ribGroupTradeCONFIGURE);
            this.ribbonTabData.Groups.Add(this.ribGroupTradeAction);
            this.ribbonTabData.Name = "ribbonTabData";
            this.ribbonTabData.Text = "Data";
            this.ribbonGroup3.HasLauncherButton = true;
            this.ribbonGroup3.Items.Add(this.ribbonToolBar1);
            this.ribbonGroup3.Items.Add(this.ribbonToolBar2);
            this.ribbonGroup3.Items.Add(this.ribbonToolBar3);
            this.ribbonGroup3.Name = "ribbonGroup3";
            this.ribbonGroup3.Text = "Data";
            this.ribbonGroup3.DialogLauncherClick += new System.EventHandler(this.ribbonGroup3_DialogLauncherClick);
            this.ribbonToolBar1.Items.Add(this.ribToggleStart);
            this.ribbonToolBar1.Items.Add(this.ribStartSeparator);
            this.ribbonToolBar1.Items.Add(this.ribRefreshRate);
            this.ribbonToolBar1.Items.Add(this.ribFreqSeparator);
            this.ribbonToolBar1.Items.Add(this.ribBtManualRefresh);
            this.ribbonToolBar1.Name = "ribbonToolBar1";
            this.ribToggleStart.Name = "ribToggleStart";
            this.ribToggleStart.Text = "Start";
            this.ribToggleStart.ToolTip = "Start/Stop the data";
            this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
            this.ribStartSeparator.Name = "ribStartSeparator";
            this.ribRefreshRate.Label = "Refresh";
            this.ribRefreshRate.Minimum = 0;
            this.ribRefreshRate.Maximum = 3600;
            this.ribRefreshRate.Name = "ribRefreshRate";
            this.ribRefreshRate.ValueChanged += new System.EventHandler(this.ribRefreshRate_ValueChanged);
            this.ribFreqSeparator.Name = "ribFreqSeparator";
            this.ribBtManualRefresh.Name = "ribBtManualRefresh";
            this.ribBtManualRefresh.Text = "Refresh";
            this.ribBtManualRefresh.Click += new System.EventHandler(this.ribBtManualRefresh_Click);
            this.ribbonToolBar2.Items.Add(this.ribTxtSymbol);
            this.ribbonToolBar2.Items.Add(this.ribCmbSource);
            this.ribbonToolBar2.Name = "ribbonToolBar2";
            this.ribTxtSymbol.Name = "ribTxtSymbol";
            this.ribTxtSymbol.ChangeCommitted += new System.EventHandler(this.ribTxtSymbol_ChangeCommitted);
            this.ribTxtSymbol.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
            this.ribTxtSymbol.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
            this.ribCmbSource.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbSource.Label = "Source";
            this.ribCmbSource.Name = "ribCmbSource";
            this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
            this.ribbonToolBar3.Items.Add(this.ribBtAddOption);
            this.ribbonToolBar3.Items.Add(this.ribBtClear);
            this.ribbonToolBar3.Items.Add(this.ribBtTEST);
            this.ribbonToolBar3.Name = "ribbonToolBar3";
            this.ribBtAddOption.Name = "ribBtAddOption";
            this.ribBtAddOption.Text = "Option";
            this.ribBtAddOption.ToolTip = "Pick an option of the symbol";
            this.ribBtAddOption.Click += new System.EventHandler(this.ribBtAddOption_Click);
            this.ribBtClear.Name = "ribBtClear";
            this.ribBtClear.Text = "Clear";
            this.ribBtClear.Click += new System.EventHandler(this.ribBtClear_Click);
            this.ribBtTEST.Name = "ribBtTEST";
            this.ribBtTEST.Text = "TEST";
            this.ribBtTEST.Click += new System.EventHandler(this.ribBtTEST_Click);
            //
            // trading groups
            //
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBTTradeCONFIGURE);
            this.ribGroupTradeMain.Items.Add(this.ribToolbarTrading1); // the constructor moves it to the front of the main trade group
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtHotkeys);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtSavedOrders);
            this.ribGroupTradeCONFIGURE.Items.Add(this.ribBtLocateReserve);
            this.ribGroupTradeCONFIGURE.Name = "ribGroupTradeCONFIGURE";
            this.ribGroupTradeCONFIGURE.Text = "Trading";
            this.ribBTTradeCONFIGURE.Name = "ribBTTradeCONFIGURE";
            this.ribBTTradeCONFIGURE.Text = "Configure Trading";
            this.ribBTTradeCONFIGURE.Click += new System.EventHandler(this.ribBTTradeCONFIGURE_Click);
            this.ribToolbarTrading1.Items.Add(this.ribCBTradingEnable);
            this.ribToolbarTrading1.Items.Add(this.ribBtTradeShow);
            this.ribToolbarTrading1.Items.Add(this.ribBtTradeAutoHide);
            this.ribToolbarTrading1.Items.Add(this.ribCBShowOpenOrders);
            this.ribToolbarTrading1.Name = "ribToolbarTrading1";
            this.ribCBTradingEnable.Name = "ribCBTradingEnable";
            this.ribCBTradingEnable.Text = "Trading";
            this.ribCBTradingEnable.Click += new System.EventHandler(this.ribCBTradingEnable_Click);
            this.ribBtTradeShow.Name = "ribBtTradeShow";
            this.ribBtTradeShow.Text = "Ticket";
            this.ribBtTradeShow.PressedChanged += new System.EventHandler(this.ribBtTradeShow_PressedChanged);
            this.ribBtTradeAutoHide.Name = "ribBtTradeAutoHide";
            this.ribBtTradeAutoHide.Text = "Auto Hide";
            this.ribBtTradeAutoHide.PressedChanged += new System.EventHandler(this.ribBtTradeAutoHide_PressedChanged);
            this.ribCBShowOpenOrders.Name = "ribCBShowOpenOrders";
            this.ribCBShowOpenOrders.Text = "Show Orders";
            this.ribCBShowOpenOrders.CheckedChanged += new System.EventHandler(this.ribCBShowOpenOrders_CheckedChanged);
            this.ribBtHotkeys.Name = "ribBtHotkeys";
            this.ribBtHotkeys.Text = "Hotkeys";
            this.ribBtHotkeys.Click += new System.EventHandler(this.ribBtHotkeys_Click);
            this.ribBtSavedOrders.Name = "ribBtSavedOrders";
            this.ribBtSavedOrders.Text = "Saved Orders";
            this.ribBtSavedOrders.Click += new System.EventHandler(this.ribBtSavedOrders_Click);
            this.ribBtLocateReserve.Name = "ribBtLocateReserve";
            this.ribGroupTradeAction.Items.Add(this.ribBTTradeFlatten);
            this.ribGroupTradeAction.Items.Add(this.ribBTTradeReverse);
            this.ribGroupTradeAction.Name = "ribGroupTradeAction";
            this.ribGroupTradeAction.Text = "Position";
            this.ribBTTradeFlatten.Name = "ribBTTradeFlatten";
            this.ribBTTradeFlatten.Text = "Flatten";
            this.ribBTTradeFlatten.ToolTip = "Flatten the position";
            this.ribBTTradeFlatten.Click += new System.EventHandler(this.ribBTTradeFlatten_Click);
            this.ribBTTradeReverse.Name = "ribBTTradeReverse";
            this.ribBTTradeReverse.Text = "Reverse";
            this.ribBTTradeReverse.ToolTip = "Reverse the position";
            this.ribBTTradeReverse.Click += new System.EventHandler(this.ribBTTradeReverse_Click);
            //
            // ribbonTabView
            //
            this.ribbonTabView.Groups.Add(this.ribbonGroupDisplay);
            this.ribbonTabView.Groups.Add(this.ribbonGroup1);
            this.ribbonTabView.Groups.Add(this.ribbonGroupHighlighting);
            this.ribbonTabView.Name = "ribbonTabView";
            this.ribbonTabView.Text = "View";
            this.ribbonGroupDisplay.Items.Add(this.ribToolbarFontSize);
            this.ribbonGroupDisplay.Items.Add(this.ribColors);
            this.ribbonGroupDisplay.Items.Add(this.ribMenuPanels);
            this.ribbonGroupDisplay.Items.Add(this.ribMenuColumns);
            this.ribbonGroupDisplay.Items.Add(this.ribMenuOptions);
            this.ribbonGroupDisplay.Items.Add(this.ribSetDefault);
            this.ribbonGroupDisplay.Name = "ribbonGroupDisplay";
            this.ribbonGroupDisplay.Text = "Display";
            this.ribToolbarFontSize.Items.Add(this.ribBtFontGrow);
            this.ribToolbarFontSize.Items.Add(this.ribBtFontShrink);
            this.ribToolbarFontSize.Items.Add(this.ribbonSeparator1);
            this.ribToolbarFontSize.Name = "ribToolbarFontSize";
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.Text = "A+";
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.Text = "A-";
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            this.ribbonSeparator1.Name = "ribbonSeparator1";
            this.ribColors.Name = "ribColors";
            this.ribColors.Text = "Colors";
            this.ribMenuPanels.Items.Add(this.ribLabelPanelsDUMMY);
            this.ribMenuPanels.Name = "ribMenuPanels";
            this.ribMenuPanels.Text = "Panels";
            this.ribMenuPanels.DropDown += new System.EventHandler(this.ribMenuPanels_DropDown);
            this.ribLabelPanelsDUMMY.Name = "ribLabelPanelsDUMMY";
            this.ribLabelPanelsDUMMY.Text = " ";
            this.ribMenuColumns.Name = "ribMenuColumns";
            this.ribMenuColumns.Text = "Columns";
            this.ribMenuColumns.DropDown += new System.EventHandler(this.ribMenuColumns_DropDown);
            this.ribMenuOptions.Name = "ribMenuOptions";
            this.ribMenuOptions.Text = "Options";
            this.ribMenuOptions.DropDown += new System.EventHandler(this.ribMenuOptions_DropDown);
            this.ribSetDefault.Name = "ribSetDefault";
            this.ribSetDefault.Text = "Set Default";
            this.ribSetDefault.Click += new System.EventHandler(this.ribSetDefault_Click);
            this.ribbonGroup1.Items.Add(this.ribMenuSort);
            this.ribbonGroup1.Items.Add(this.ribNumAggregates);
            this.ribbonGroup1.Items.Add(this.ribToggleMirrorView);
            this.ribbonGroup1.Items.Add(this.ribbonLabel1);
            this.ribbonGroup1.Name = "ribbonGroup1";
            this.ribbonGroup1.Text = "Book";
            this.ribMenuSort.Items.Add(this.ribSortSize);
            this.ribMenuSort.Items.Add(this.ribSortTime);
            this.ribMenuSort.Items.Add(this.ribSortMMID);
            this.ribMenuSort.Name = "ribMenuSort";
            this.ribMenuSort.Text = "Sort";
            SetToggle(this.ribSortSize, "ribSortSize", "Size", "L2Sort");
            SetToggle(this.ribSortTime, "ribSortTime", "Time", "L2Sort");
            SetToggle(this.ribSortMMID, "ribSortMMID", "MMID", "L2Sort");
            this.ribSortSize.Pressed = true;
            this.ribSortSize.PressedChanged += new System.EventHandler(this.ribSortTime_PressedButtonChanged);
            this.ribSortTime.PressedChanged += new System.EventHandler(this.ribSortTime_PressedButtonChanged);
            this.ribSortMMID.PressedChanged += new System.EventHandler(this.ribSortTime_PressedButtonChanged);
            this.ribNumAggregates.Label = "Levels";
            this.ribNumAggregates.Minimum = 0;
            this.ribNumAggregates.Maximum = 20;
            this.ribNumAggregates.Value = 3;
            this.ribNumAggregates.Name = "ribNumAggregates";
            this.ribNumAggregates.ValueChanged += new System.EventHandler(this.ribNumAggregates_ValueChanged);
            this.ribToggleMirrorView.Name = "ribToggleMirrorView";
            this.ribToggleMirrorView.Text = "Mirror";
            this.ribToggleMirrorView.Click += new System.EventHandler(this.ribToggleMirrorView_Click);
            this.ribbonLabel1.Name = "ribbonLabel1";
            this.ribbonGroupHighlighting.Items.Add(this.ribCbHighlightBlocks);
            this.ribbonGroupHighlighting.Items.Add(this.ribHighlightBlockSize);
            this.ribbonGroupHighlighting.Items.Add(this.ribHighlightBlockOptions);
            this.ribbonGroupHighlighting.Name = "ribbonGroupHighlighting";
            this.ribbonGroupHighlighting.Text = "Highlighting";
            this.ribCbHighlightBlocks.Name = "ribCbHighlightBlocks";
            this.ribCbHighlightBlocks.Text = "Blocks";
            this.ribCbHighlightBlocks.Click += new System.EventHandler(this.ribCbHighlightBlocks_Click);
            this.ribHighlightBlockSize.Label = "Size";
            this.ribHighlightBlockSize.Minimum = 0;
            this.ribHighlightBlockSize.Maximum = 100000000;
            this.ribHighlightBlockSize.Name = "ribHighlightBlockSize";
            this.ribHighlightBlockSize.ValueChanged += new System.EventHandler(this.ribHighlightBlockSize_ValueChanged);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_Volume);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_WholeRow);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_Separator);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_Bold);
            this.ribHighlightBlockOptions.Items.Add(this.ribbonSeparatorLargeBlocks);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_Solid);
            this.ribHighlightBlockOptions.Items.Add(this.ribHighlightBlock_Outline);
            this.ribHighlightBlockOptions.Name = "ribHighlightBlockOptions";
            this.ribHighlightBlockOptions.Text = "Options";
            this.ribHighlightBlockOptions.DropDown += new System.EventHandler(this.ribHighlightBlockOptions_DropDown);
            SetToggle(this.ribHighlightBlock_Volume, "ribHighlightBlock_Volume", "Size Cell", "BlockArea");
            SetToggle(this.ribHighlightBlock_WholeRow, "ribHighlightBlock_WholeRow", "Whole Row", "BlockArea");
            SetToggle(this.ribHighlightBlock_Bold, "ribHighlightBlock_Bold", "Bold", null);
            SetToggle(this.ribHighlightBlock_Solid, "ribHighlightBlock_Solid", "Solid", null);
            SetToggle(this.ribHighlightBlock_Outline, "ribHighlightBlock_Outline", "Outline", null);
            this.ribHighlightBlock_Volume.Click += new System.EventHandler(this.ribHighlightBlock_Click);
            this.ribHighlightBlock_WholeRow.Click += new System.EventHandler(this.ribHighlightBlock_Click);
            this.ribHighlightBlock_Bold.Click += new System.EventHandler(this.ribHighlightBlock_Click);
            this.ribHighlightBlock_Solid.Click += new System.EventHandler(this.ribHighlightBlock_Click);
            this.ribHighlightBlock_Outline.Click += new System.EventHandler(this.ribHighlightBlock_Click);
            this.ribHighlightBlock_Separator.Name = "ribHighlightBlock_Separator";
            this.ribbonSeparatorLargeBlocks.Name = "ribbonSeparatorLargeBlocks";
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
            // splitLevel1: last, change, open, position quantity, VWAP on the left; previous close,
            // volume, high/low, position paid, exchange on the right
            //
            this.splitLevel1.Dock = DockStyle.Top;
            this.splitLevel1.Height = 80;
            this.splitLevel1.IsSplitterFixed = true;
            this.splitLevel1.Name = "splitLevel1";
            AddL1Row(this.splitLevel1.Panel1, this.labelLast, "labelLast", "Last", this.labelValLast, "labelValLast", 0);
            AddL1Row(this.splitLevel1.Panel1, this.labelChange, "labelChange", "Chg", this.labelValChange, "labelValChange", 15);
            AddL1Row(this.splitLevel1.Panel1, this.labelOpen, "labelOpen", "Open", this.labelValOpen, "labelValOpen", 30);
            AddL1Row(this.splitLevel1.Panel1, this.labelPosQTY, "labelPosQTY", "Pos", this.labelValPosQTY, "labelValPosQTY", 45);
            AddL1Row(this.splitLevel1.Panel1, this.labelVWAP, "labelVWAP", "VWAP", this.labelValVWAP, "labelValVWAP", 60);
            AddL1Row(this.splitLevel1.Panel2, this.labelPrevClose, "labelPrevClose", "Close", this.labelValPrevClose, "labelValPrevClose", 0);
            AddL1Row(this.splitLevel1.Panel2, this.labelVolume, "labelVolume", "Vol", this.labelValVolume, "labelValVolume", 15);
            AddL1Row(this.splitLevel1.Panel2, this.labelHighLow, "labelHighLow", "Hi/Lo", this.labelValHighLow, "labelValHighLow", 30);
            AddL1Row(this.splitLevel1.Panel2, this.labelPosPAID, "labelPosPAID", "Paid", this.labelValPosPAID, "labelValPosPAID", 45);
            AddL1Row(this.splitLevel1.Panel2, this.labelExch, "labelExch", "Exch", this.labelValExch, "labelValExch", 60);
            this.labelValLast.DoubleClick += new System.EventHandler(this.labelLast_DoubleClick);
            //
            // panGraph, panAgg: the aggregate levels' bar graph and grid
            //
            this.panGraph.Controls.Add(this.AggGraph);
            this.panGraph.Dock = DockStyle.Top;
            this.panGraph.Height = 40;
            this.panGraph.Name = "panGraph";
            this.AggGraph.Dock = DockStyle.Fill;
            this.AggGraph.Name = "AggGraph";
            this.panAgg.Controls.Add(this.AggGrid);
            this.panAgg.Dock = DockStyle.Top;
            this.panAgg.Height = 60;
            this.panAgg.Name = "panAgg";
            this.AggGrid.Dock = DockStyle.Fill;
            this.AggGrid.Name = "AggGrid";
            //
            // Grid
            //
            this.Grid.Dock = DockStyle.Fill;
            this.Grid.Name = "Grid";
            this.Grid.Click += new System.EventHandler(this.Grid_Click);
            this.Grid.MouseMove += new MouseEventHandler(this.Grid_MouseMove);
            this.Grid.MouseLeave += new System.EventHandler(this.Grid_MouseLeave);
            //
            // trading panels
            //
            this.panTradeTicketUC.Dock = DockStyle.Bottom;
            this.panTradeTicketUC.Height = 110;
            this.panTradeTicketUC.Name = "panTradeTicketUC";
            this.qtyPanel.Dock = DockStyle.Bottom;
            this.qtyPanel.Name = "qtyPanel";
            this.balancesPanel.Dock = DockStyle.Bottom;
            this.balancesPanel.Name = "balancesPanel";
            this.labelTradeNotice.Dock = DockStyle.Bottom;
            this.labelTradeNotice.Name = "labelTradeNotice";
            this.labelTradeNotice.Visible = false;
            this.btLocateReserve.Name = "btLocateReserve";
            this.btLocateReserve.Size = new Size(16, 16);
            this.btLocateReserve.Visible = false;
            this.btHalted.Name = "btHalted";
            this.btHalted.Size = new Size(16, 16);
            this.btHalted.Visible = false;
            //
            // panelMain: the grids first, then the panels UpdatePanelPositions orders after panGraph
            //
            this.panelMain.Controls.Add(this.Grid);
            this.panelMain.Controls.Add(this.panAgg);
            this.panelMain.Controls.Add(this.panGraph);
            this.panelMain.Controls.Add(this.splitLevel1);
            this.panelMain.Controls.Add(this.panSource);
            this.panelMain.Controls.Add(this.balancesPanel);
            this.panelMain.Controls.Add(this.qtyPanel);
            this.panelMain.Controls.Add(this.panTradeTicketUC);
            this.panelMain.Controls.Add(this.labelTradeNotice);
            this.panelMain.Controls.Add(this.btLocateReserve);
            this.panelMain.Controls.Add(this.btHalted);
            //
            // LevelIIWindow
            //
            this.ClientSize = new Size(420, 640);
            this.KeyPreview = true;
            this.Name = "LevelIIWindow";
            this.Text = "Level II";
            this.KeyDown += new KeyEventHandler(this.LevelIIWindow_KeyDown);
            this.Deactivate += new System.EventHandler(this.LevelIIWindow_Deactivate);
            ((System.ComponentModel.ISupportInitialize)(this.AggGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void AddL1Row(Control parent, Label caption, string captionName, string text, Label value, string valueName, int y)
        {
            caption.AutoSize = false;
            caption.Location = new Point(0, y);
            caption.Name = captionName;
            caption.Size = new Size(40, 15);
            caption.Text = text;
            value.AutoSize = false;
            value.Location = new Point(40, y);
            value.Name = valueName;
            value.Size = new Size(80, 15);
            value.TextAlign = ContentAlignment.MiddleRight;
            parent.Controls.Add(caption);
            parent.Controls.Add(value);
        }

        private static void SetToggle(RibbonToggleButton button, string name, string text, string toggleGroup)
        {
            button.Name = name;
            button.Text = text;
            button.CanDepress = true;
            if (toggleGroup != null) button.ToggleGroupName = toggleGroup;
        }
    }
}
