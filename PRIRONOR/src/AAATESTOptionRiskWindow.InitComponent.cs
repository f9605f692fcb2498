/*
 * Builds the window's layout, with Main, Chart and View ribbon tabs, a quote strip, an order
 * panel, a quote grid and a chart with a greeks panel, and wires control events to their handlers.
 */
#region ---- using ----
using DevComponents.DotNetBar;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using RegWin;
using PRIRONOR.StoredData;
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
#endregion

namespace PRIRONOR
{
	public partial class AAATESTOptionRiskWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
	{
		#region ---- Windows Form Designer generated code ----
		/// <summary>
		/// Layout stays suspended until every property is set, so docking is worked out only once.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AAATESTOptionRiskWindow));
			this.ribTabData = new C1.Win.C1Ribbon.RibbonTab();
			this.ribbonGroup3 = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribToolBarStart = new C1.Win.C1Ribbon.RibbonToolBar();
			this.ribToggleStart = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribStartSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
			this.ribRefreshRate = new C1.Win.C1Ribbon.RibbonNumericBox();
			this.ribFreqSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
			this.ribBtManualRefresh = new C1.Win.C1Ribbon.RibbonButton();
			this.ribbonToolBar3 = new C1.Win.C1Ribbon.RibbonToolBar();
			this.ribTxtSymbol = new PRIRONOR.MTLookup.MTSymbolRibbonTextBox();
			this.ribCmbSource = new C1.Win.C1Ribbon.RibbonComboBox();
			this.ribbonToolBar1 = new C1.Win.C1Ribbon.RibbonToolBar();
			this.ribbonGroup2 = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribBtAddOption = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtAddStock = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtRemoveRow = new C1.Win.C1Ribbon.RibbonButton();
			this.ribClearAll = new C1.Win.C1Ribbon.RibbonButton();
			this.ribGroupLayouts = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribSettingsLoad = new C1.Win.C1Ribbon.RibbonSplitButton();
			this.ribSettingsSave = new C1.Win.C1Ribbon.RibbonSplitButton();
			this.ribSettingsMakePort = new C1.Win.C1Ribbon.RibbonButton();
			this.ribGrpTrade = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribBTTrade = new C1.Win.C1Ribbon.RibbonButton();
			this.ribbonGroup1 = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribViewOptions = new C1.Win.C1Ribbon.RibbonMenu();
			this.ribBottomViewAll = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomViewNone = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
			this.ribBottomPL = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomDelta = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomGamma = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomTheta = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomVega = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribBottomMaint = new C1.Win.C1Ribbon.RibbonToggleButton();
			this.ribSetDefault = new C1.Win.C1Ribbon.RibbonButton();
			this.ribLabelPanelsDUMMY = new C1.Win.C1Ribbon.RibbonLabel();
			this.ribTabView = new C1.Win.C1Ribbon.RibbonTab();
			this.ribbonGroupDisplay = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribToolbarFontSize = new C1.Win.C1Ribbon.RibbonToolBar();
			this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
			this.ribbonSeparator1 = new C1.Win.C1Ribbon.RibbonSeparator();
			this.ribColors = new C1.Win.C1Ribbon.RibbonMenu();
			this.rbZoom = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribRecenter = new C1.Win.C1Ribbon.RibbonButton();
			this.rbZoomIn = new C1.Win.C1Ribbon.RibbonButton();
			this.rbZoomOut = new C1.Win.C1Ribbon.RibbonButton();
			this.ribbonTopToolBar1 = new C1.Win.C1Ribbon.RibbonTopToolBar();
			this.ribbonBottomToolBar1 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
			this.ribbonTopToolBar2 = new C1.Win.C1Ribbon.RibbonTopToolBar();
			this.ribbonBottomToolBar2 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
			this.QuoteGrid = new PRIRONOR.BaseQuoteGridUC();
			this.GridPanel = new System.Windows.Forms.Panel();
			this.colPicker = new PRIRONOR.Charting.MTColorPicker();
			this.dtEdit = new System.Windows.Forms.DateTimePicker();
			this.numEdit = new PRIRONOR.Trading.MTNumericEdit();
			this.chart = new System.Windows.Forms.PictureBox();
			this.panGreeks = new System.Windows.Forms.Panel();
			this.GreeksPB = new System.Windows.Forms.PictureBox();
			this.MainScrollBar = new ChartScrollBar();
			this.tradePanel = new System.Windows.Forms.Panel();
			this.labOrderStatus = new C1.Win.C1Input.C1Label();
			this.btSubmit = new MTC1Button();
			this.cmbOrderType = new PRIRONOR.RegWin.MTThemedComboBox();
			this.pricePeg = new PRIRONOR.Trading.PricePegButton();
			this.numPrice = new PRIRONOR.Trading.MTNumericEdit();
			this.priceSlider = new MTValueSlider();
			this.cmbStrategies = new PRIRONOR.RegWin.MTThemedComboBox();
			this.GeneralToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
			this.ribTabChart = new C1.Win.C1Ribbon.RibbonTab();
			this.ribGroupLines = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribStepBy = new C1.Win.C1Ribbon.RibbonComboBox();
			this.ribDateItem = new C1.Win.C1Ribbon.RibbonButton();
			this.ribVolatilityItem = new C1.Win.C1Ribbon.RibbonButton();
			this.ribVolatility = new C1.Win.C1Ribbon.RibbonNumericBox();
			this.ribDate = new C1.Win.C1Ribbon.RibbonDatePicker();
			this.ribbonGroupParams = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribZeroRiskRate = new C1.Win.C1Ribbon.RibbonNumericBox();
			this.ribYield = new C1.Win.C1Ribbon.RibbonNumericBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.quotePanel = new PRIRONOR.Trading.QuotePanel();
			this.ribGroupTradeCONFIGURE = new C1.Win.C1Ribbon.RibbonGroup();
			this.ribBTTradeCONFIGURE = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtReverse = new C1.Win.C1Ribbon.RibbonButton();
			((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
			this.GridPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
			this.panGreeks.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.GreeksPB)).BeginInit();
			this.tradePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.btSubmit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pricePeg)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numPrice)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cmbStrategies)).BeginInit();
			this.SuspendLayout();
			// 
			// panelMain
			// 
			this.panelMain.Location = new System.Drawing.Point(2, 158);
			this.panelMain.Size = new System.Drawing.Size(783, 348);
			// 
			// ribTabTrading
			// 
			this.ribTabTrading.Groups.Add(this.ribGroupTradeCONFIGURE);
			this.ribTabTrading.KeyTip = "T";
			this.ribTabTrading.Text = "Trading";
			// 
			// Ribbon
			// 
			this.Ribbon.Size = new System.Drawing.Size(787, 156);
			this.Ribbon.Tabs.Add(this.ribTabData);
			this.Ribbon.Tabs.Add(this.ribTabChart);
			this.Ribbon.Tabs.Add(this.ribTabView);
			this.ThemeController.SetTheme(this.Ribbon, "(default)");
			// 
			// ribTabData
			// 
			this.ribTabData.Groups.Add(this.ribbonGroup3);
			this.ribTabData.Groups.Add(this.ribbonGroup2);
			this.ribTabData.Groups.Add(this.ribGroupLayouts);
			this.ribTabData.Groups.Add(this.ribGrpTrade);
			this.ribTabData.KeyTip = "M";
			this.ribTabData.Name = "ribTabData";
			this.ribTabData.Text = "Main";
			// 
			// ribbonGroup3
			// 
			this.ribbonGroup3.CanBeAddedToQat = false;
			this.ribbonGroup3.HasLauncherButton = true;
			this.ribbonGroup3.Items.Add(this.ribToolBarStart);
			this.ribbonGroup3.Items.Add(this.ribbonToolBar3);
			this.ribbonGroup3.Items.Add(this.ribCmbSource);
			this.ribbonGroup3.Items.Add(this.ribbonToolBar1);
			this.ribbonGroup3.Name = "ribbonGroup3";
			this.ribbonGroup3.Text = "Root Symbol / Data";
			this.ribbonGroup3.DialogLauncherClick += new System.EventHandler(this.ribbonGroup3_DialogLauncherClick);
			// 
			// ribToolBarStart
			// 
			this.ribToolBarStart.Items.Add(this.ribToggleStart);
			this.ribToolBarStart.Items.Add(this.ribStartSeparator);
			this.ribToolBarStart.Items.Add(this.ribRefreshRate);
			this.ribToolBarStart.Items.Add(this.ribFreqSeparator);
			this.ribToolBarStart.Items.Add(this.ribBtManualRefresh);
			this.ribToolBarStart.MarginBottom = 0;
			this.ribToolBarStart.MarginTop = 0;
			this.ribToolBarStart.Name = "ribToolBarStart";
			// 
			// ribToggleStart
			// 
			this.ribToggleStart.Description = "Start/Stop the streaming quotes";
			this.ribToggleStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.ribToggleStart.KeyTip = "S";
			this.ribToggleStart.Name = "ribToggleStart";
			this.ribToggleStart.SmallImage = global::PRIRONOR.Properties.Resources.StartSmall;
			this.ribToggleStart.SupportedGroupSizing = C1.Win.C1Ribbon.SupportedGroupSizing.LargeImageOnly;
			this.ribToggleStart.Text = "START";
			this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
			// 
			// ribStartSeparator
			// 
			this.ribStartSeparator.CanBeAddedToQat = false;
			this.ribStartSeparator.Name = "ribStartSeparator";
			// 
			// ribRefreshRate
			// 
			this.ribRefreshRate.KeyTip = "F";
			this.ribRefreshRate.Label = "Freq:";
			this.ribRefreshRate.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.ribRefreshRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.ribRefreshRate.Name = "ribRefreshRate";
			this.ribRefreshRate.TextAreaWidth = 18;
			this.ribRefreshRate.ToolTip = "Snapshot Quote Refresh Frequency (in seconds)";
			this.ribRefreshRate.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			this.ribRefreshRate.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
			this.ribRefreshRate.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
			this.ribRefreshRate.ValueChanged += new System.EventHandler(this.ribRefreshRate_ValueChanged);
			// 
			// ribFreqSeparator
			// 
			this.ribFreqSeparator.CanBeAddedToQat = false;
			this.ribFreqSeparator.Name = "ribFreqSeparator";
			// 
			// ribBtManualRefresh
			// 
			this.ribBtManualRefresh.Name = "ribBtManualRefresh";
			this.ribBtManualRefresh.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
			this.ribBtManualRefresh.Text = "Refresh";
			this.ribBtManualRefresh.Click += new System.EventHandler(this.ribBtManualRefresh_Click);
			// 
			// ribbonToolBar3
			// 
			this.ribbonToolBar3.Items.Add(this.ribTxtSymbol);
			this.ribbonToolBar3.MarginBottom = 0;
			this.ribbonToolBar3.MarginTop = 0;
			this.ribbonToolBar3.Name = "ribbonToolBar3";
			// 
			// ribTxtSymbol
			// 
			this.ribTxtSymbol.KeyTip = "S";
			this.ribTxtSymbol.Label = "Symbol";
			this.ribTxtSymbol.Name = "ribTxtSymbol";
			this.ribTxtSymbol.TextAreaWidth = 100;
			this.ribTxtSymbol.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
			this.ribTxtSymbol.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
			this.ribTxtSymbol.ChangeCommitted += new System.EventHandler(this.ribTxtSymbol_ChangeCommitted);
			// 
			// ribCmbSource
			// 
			this.ribCmbSource.CanBeAddedToQat = false;
			this.ribCmbSource.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
			this.ribCmbSource.Label = "Source";
			this.ribCmbSource.MaxDropDownItems = 17;
			this.ribCmbSource.Name = "ribCmbSource";
			this.ribCmbSource.TextAreaWidth = 130;
			this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
			// 
			// ribbonToolBar1
			// 
			this.ribbonToolBar1.Name = "ribbonToolBar1";
			// 
			// ribbonGroup2
			// 
			this.ribbonGroup2.Image = global::PRIRONOR.Properties.Resources.group_arrow;
			this.ribbonGroup2.Items.Add(this.ribBtAddOption);
			this.ribbonGroup2.Items.Add(this.ribBtAddStock);
			this.ribbonGroup2.Items.Add(this.ribBtReverse);
			this.ribbonGroup2.Items.Add(this.ribBtRemoveRow);
			this.ribbonGroup2.Items.Add(this.ribClearAll);
			this.ribbonGroup2.Name = "ribbonGroup2";
			this.ribbonGroup2.Text = "Options";
			// 
			// ribBtAddOption
			// 
			this.ribBtAddOption.LargeImage = global::PRIRONOR.Properties.Resources.AddChainLarge;
			this.ribBtAddOption.Name = "ribBtAddOption";
			this.ribBtAddOption.SmallImage = global::PRIRONOR.Properties.Resources.AddChainSmall;
			this.ribBtAddOption.Text = "Add Option";
			this.ribBtAddOption.Click += new System.EventHandler(this.ribBtAddOption_Click);
			// 
			// ribBtAddStock
			// 
			this.ribBtAddStock.LargeImage = global::PRIRONOR.Properties.Resources.AddRowLarge;
			this.ribBtAddStock.Name = "ribBtAddStock";
			this.ribBtAddStock.SmallImage = global::PRIRONOR.Properties.Resources.AddRowSmall;
			this.ribBtAddStock.Text = "Add Underlying";
			this.ribBtAddStock.Click += new System.EventHandler(this.ribBtAddStock_Click);
			// 
			// ribBtRemoveRow
			// 
			this.ribBtRemoveRow.LargeImage = global::PRIRONOR.Properties.Resources.DeleteRowLarge;
			this.ribBtRemoveRow.Name = "ribBtRemoveRow";
			this.ribBtRemoveRow.SmallImage = global::PRIRONOR.Properties.Resources.DeleteRowSmall;
			this.ribBtRemoveRow.Text = "Remove Row";
			this.ribBtRemoveRow.Click += new System.EventHandler(this.ribBtRemoveRow_Click);
			// 
			// ribClearAll
			// 
			this.ribClearAll.LargeImage = global::PRIRONOR.Properties.Resources.DeleteLarge;
			this.ribClearAll.Name = "ribClearAll";
			this.ribClearAll.SmallImage = global::PRIRONOR.Properties.Resources.DeleteSmall;
			this.ribClearAll.Text = "Clear All";
			this.ribClearAll.Click += new System.EventHandler(this.ribClearAll_Click);
			// 
			// ribGroupLayouts
			// 
			this.ribGroupLayouts.Items.Add(this.ribSettingsLoad);
			this.ribGroupLayouts.Items.Add(this.ribSettingsSave);
			this.ribGroupLayouts.Items.Add(this.ribSettingsMakePort);
			this.ribGroupLayouts.Name = "ribGroupLayouts";
			this.ribGroupLayouts.Text = "Save / Load";
			// 
			// ribSettingsLoad
			// 
			this.ribSettingsLoad.KeyTip = "L";
			this.ribSettingsLoad.LargeImage = global::PRIRONOR.Properties.Resources.OpenLarge;
			this.ribSettingsLoad.MaxDropDownItems = 17;
			this.ribSettingsLoad.Name = "ribSettingsLoad";
			this.ribSettingsLoad.SmallImage = global::PRIRONOR.Properties.Resources.OpenSmall;
			this.ribSettingsLoad.Text = "Load";
			this.ribSettingsLoad.Click += new System.EventHandler(this.ribSettingsLoad_Click);
			this.ribSettingsLoad.DropDown += new System.EventHandler(this.ribSettingsLoad_DropDown);
			// 
			// ribSettingsSave
			// 
			this.ribSettingsSave.KeyTip = "S";
			this.ribSettingsSave.LargeImage = global::PRIRONOR.Properties.Resources.SaveLarge;
			this.ribSettingsSave.MaxDropDownItems = 17;
			this.ribSettingsSave.Name = "ribSettingsSave";
			this.ribSettingsSave.SmallImage = global::PRIRONOR.Properties.Resources.SaveSmall;
			this.ribSettingsSave.Text = "Save";
			this.ribSettingsSave.ToolTip = resources.GetString("ribSettingsSave.ToolTip");
			this.ribSettingsSave.Click += new System.EventHandler(this.ribSettingsSave_Click);
			this.ribSettingsSave.DropDown += new System.EventHandler(this.ribSettingsSave_DropDown);
			// 
			// ribSettingsMakePort
			// 
			this.ribSettingsMakePort.KeyTip = "P";
			this.ribSettingsMakePort.LargeImage = global::PRIRONOR.Properties.Resources.NewLarge;
			this.ribSettingsMakePort.Name = "ribSettingsMakePort";
			this.ribSettingsMakePort.SmallImage = global::PRIRONOR.Properties.Resources.PortAdd16x16;
			this.ribSettingsMakePort.Text = "Make New Portfolio";
			this.ribSettingsMakePort.Click += new System.EventHandler(this.ribSettingsMakePort_Click);
			// 
			// ribGrpTrade
			// 
			this.ribGrpTrade.Items.Add(this.ribBTTrade);
			this.ribGrpTrade.Name = "ribGrpTrade";
			this.ribGrpTrade.Text = "Trade";
			// 
			// ribBTTrade
			// 
			this.ribBTTrade.LargeImage = global::PRIRONOR.Properties.Resources.GoldCoinTrade;
			this.ribBTTrade.Name = "ribBTTrade";
			this.ribBTTrade.SmallImage = global::PRIRONOR.Properties.Resources.GoldCoinTrade16x16;
			this.ribBTTrade.Text = "Trade All";
			this.ribBTTrade.Click += new System.EventHandler(this.ribBTTrade_Click);
			// 
			// ribbonGroup1
			// 
			this.ribbonGroup1.Items.Add(this.ribViewOptions);
			this.ribbonGroup1.Items.Add(this.ribSetDefault);
			this.ribbonGroup1.Items.Add(this.ribLabelPanelsDUMMY);
			this.ribbonGroup1.Name = "ribbonGroup1";
			// 
			// ribViewOptions
			// 
			this.ribViewOptions.Items.Add(this.ribBottomViewAll);
			this.ribViewOptions.Items.Add(this.ribBottomViewNone);
			this.ribViewOptions.Items.Add(this.ribBottomSeparator);
			this.ribViewOptions.Items.Add(this.ribBottomPL);
			this.ribViewOptions.Items.Add(this.ribBottomDelta);
			this.ribViewOptions.Items.Add(this.ribBottomGamma);
			this.ribViewOptions.Items.Add(this.ribBottomTheta);
			this.ribViewOptions.Items.Add(this.ribBottomVega);
			this.ribViewOptions.Items.Add(this.ribBottomMaint);
			this.ribViewOptions.KeyTip = "O";
			this.ribViewOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("ribViewOptions.LargeImage")));
			this.ribViewOptions.Name = "ribViewOptions";
			this.ribViewOptions.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribViewOptions.SmallImage")));
			this.ribViewOptions.Text = "Bottom Panel";
			this.ribViewOptions.DropDown += new System.EventHandler(this.ribViewOptions_DropDown);
			// 
			// ribBottomViewAll
			// 
			this.ribBottomViewAll.KeyTip = "A";
			this.ribBottomViewAll.Name = "ribBottomViewAll";
			this.ribBottomViewAll.SelectableInListItem = true;
			this.ribBottomViewAll.Text = "Show All";
			this.ribBottomViewAll.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomViewNone
			// 
			this.ribBottomViewNone.KeyTip = "N";
			this.ribBottomViewNone.Name = "ribBottomViewNone";
			this.ribBottomViewNone.SelectableInListItem = true;
			this.ribBottomViewNone.Text = "Show None";
			this.ribBottomViewNone.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomSeparator
			// 
			this.ribBottomSeparator.Name = "ribBottomSeparator";
			// 
			// ribBottomPL
			// 
			this.ribBottomPL.KeyTip = "P";
			this.ribBottomPL.Name = "ribBottomPL";
			this.ribBottomPL.SelectableInListItem = true;
			this.ribBottomPL.Text = "P&L";
			this.ribBottomPL.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomDelta
			// 
			this.ribBottomDelta.KeyTip = "D";
			this.ribBottomDelta.Name = "ribBottomDelta";
			this.ribBottomDelta.SelectableInListItem = true;
			this.ribBottomDelta.Text = "Delta";
			this.ribBottomDelta.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomGamma
			// 
			this.ribBottomGamma.KeyTip = "G";
			this.ribBottomGamma.Name = "ribBottomGamma";
			this.ribBottomGamma.SelectableInListItem = true;
			this.ribBottomGamma.Text = "Gamma";
			this.ribBottomGamma.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomTheta
			// 
			this.ribBottomTheta.KeyTip = "T";
			this.ribBottomTheta.Name = "ribBottomTheta";
			this.ribBottomTheta.SelectableInListItem = true;
			this.ribBottomTheta.Text = "Theta";
			this.ribBottomTheta.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomVega
			// 
			this.ribBottomVega.KeyTip = "V";
			this.ribBottomVega.Name = "ribBottomVega";
			this.ribBottomVega.SelectableInListItem = true;
			this.ribBottomVega.Text = "Vega";
			this.ribBottomVega.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribBottomMaint
			// 
			this.ribBottomMaint.KeyTip = "M";
			this.ribBottomMaint.Name = "ribBottomMaint";
			this.ribBottomMaint.SelectableInListItem = true;
			this.ribBottomMaint.Text = "Maint";
			this.ribBottomMaint.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribSetDefault
			// 
			this.ribSetDefault.Name = "ribSetDefault";
			this.ribSetDefault.Text = "Set as Default";
			this.ribSetDefault.Click += new System.EventHandler(this.ribViewOptions_Click);
			// 
			// ribLabelPanelsDUMMY
			// 
			this.ribLabelPanelsDUMMY.Name = "ribLabelPanelsDUMMY";
			// 
			// ribTabView
			// 
			this.ribTabView.Groups.Add(this.ribbonGroupDisplay);
			this.ribTabView.Groups.Add(this.ribbonGroup1);
			this.ribTabView.Groups.Add(this.rbZoom);
			this.ribTabView.KeyTip = "V";
			this.ribTabView.Name = "ribTabView";
			this.ribTabView.Text = "View";
			// 
			// ribbonGroupDisplay
			// 
			this.ribbonGroupDisplay.Items.Add(this.ribToolbarFontSize);
			this.ribbonGroupDisplay.Items.Add(this.ribBtFontGrow);
			this.ribbonGroupDisplay.Items.Add(this.ribBtFontShrink);
			this.ribbonGroupDisplay.Items.Add(this.ribbonSeparator1);
			this.ribbonGroupDisplay.Items.Add(this.ribColors);
			this.ribbonGroupDisplay.Name = "ribbonGroupDisplay";
			this.ribbonGroupDisplay.Text = "Display";
			// 
			// ribToolbarFontSize
			// 
			this.ribToolbarFontSize.Name = "ribToolbarFontSize";
			// 
			// ribBtFontGrow
			// 
			this.ribBtFontGrow.KeyTip = "+";
			this.ribBtFontGrow.Name = "ribBtFontGrow";
			this.ribBtFontGrow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Add)));
			this.ribBtFontGrow.SmallImage = global::PRIRONOR.Properties.Resources.FontSizeIncrease;
			this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
			// 
			// ribBtFontShrink
			// 
			this.ribBtFontShrink.KeyTip = "-";
			this.ribBtFontShrink.Name = "ribBtFontShrink";
			this.ribBtFontShrink.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Subtract)));
			this.ribBtFontShrink.SmallImage = global::PRIRONOR.Properties.Resources.FontSizeDecrease;
			this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
			// 
			// ribbonSeparator1
			// 
			this.ribbonSeparator1.Name = "ribbonSeparator1";
			// 
			// ribColors
			// 
			this.ribColors.KeyTip = "C";
			this.ribColors.LargeImage = global::PRIRONOR.Properties.Resources.ColorsLarge;
			this.ribColors.MaxDropDownItems = 17;
			this.ribColors.Name = "ribColors";
			this.ribColors.SmallImage = global::PRIRONOR.Properties.Resources.ColorsSmall;
			this.ribColors.Text = "Color Sets";
			this.ribColors.DropDown += new System.EventHandler(this.ribColors_DropDown);
			// 
			// rbZoom
			// 
			this.rbZoom.Items.Add(this.ribRecenter);
			this.rbZoom.Items.Add(this.rbZoomIn);
			this.rbZoom.Items.Add(this.rbZoomOut);
			this.rbZoom.Name = "rbZoom";
			this.rbZoom.Text = "Zoom";
			// 
			// ribRecenter
			// 
			this.ribRecenter.Name = "ribRecenter";
			this.ribRecenter.SmallImage = global::PRIRONOR.Properties.Resources.Center_16;
			this.ribRecenter.Text = "Recenter";
			this.ribRecenter.Click += new System.EventHandler(this.ribRecenter_Click);
			// 
			// rbZoomIn
			// 
			this.rbZoomIn.Name = "rbZoomIn";
			this.rbZoomIn.SmallImage = global::PRIRONOR.Properties.Resources.zoomin16;
			this.rbZoomIn.Text = "Zoom In";
			this.rbZoomIn.Click += new System.EventHandler(this.rbZoomIn_Click);
			// 
			// rbZoomOut
			// 
			this.rbZoomOut.Name = "rbZoomOut";
			this.rbZoomOut.SmallImage = global::PRIRONOR.Properties.Resources.zoomout16;
			this.rbZoomOut.Text = "Zoom Out";
			this.rbZoomOut.Click += new System.EventHandler(this.rbZoomOut_Click);
			// 
			// ribbonTopToolBar1
			// 
			this.ribbonTopToolBar1.Name = "ribbonTopToolBar1";
			// 
			// ribbonBottomToolBar1
			// 
			this.ribbonBottomToolBar1.Name = "ribbonBottomToolBar1";
			// 
			// ribbonTopToolBar2
			// 
			this.ribbonTopToolBar2.Name = "ribbonTopToolBar2";
			// 
			// ribbonBottomToolBar2
			// 
			this.ribbonBottomToolBar2.Name = "ribbonBottomToolBar2";
			// 
			// QuoteGrid
			// 
			this.QuoteGrid.AllowNonPortEdit = false;
			this.QuoteGrid.AllowSorting = false;
			this.QuoteGrid.colDefSort = null;
			this.QuoteGrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.QuoteGrid.LeftImageWidth = 0;
			this.QuoteGrid.Location = new System.Drawing.Point(0, 208);
			this.QuoteGrid.MinimumSize = new System.Drawing.Size(2, 40);
			this.QuoteGrid.Name = "QuoteGrid";
			this.QuoteGrid.Size = new System.Drawing.Size(787, 161);
			this.QuoteGrid.TabIndex = 3;
			this.QuoteGrid.Tag = "NoTheme";
			this.QuoteGrid.TileBackgroundBasedOnChange = false;
			this.QuoteGrid.UsePortfolios = false;
			// 
			// GridPanel
			// 
			this.GridPanel.Controls.Add(this.colPicker);
			this.GridPanel.Controls.Add(this.dtEdit);
			this.GridPanel.Controls.Add(this.numEdit);
			this.GridPanel.Controls.Add(this.chart);
			this.GridPanel.Controls.Add(this.panGreeks);
			this.GridPanel.Controls.Add(this.MainScrollBar);
			this.GridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridPanel.Location = new System.Drawing.Point(0, 369);
			this.GridPanel.Name = "GridPanel";
			this.GridPanel.Size = new System.Drawing.Size(787, 139);
			this.GridPanel.TabIndex = 10;
			// 
			// colPicker
			// 
			this.colPicker.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.colPicker.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
			this.colPicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.colPicker.LabelText = "Color/Style";
			this.colPicker.LabelVisible = false;
			this.colPicker.LineStyleOnRight = true;
			this.colPicker.Location = new System.Drawing.Point(149, 71);
			this.colPicker.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.colPicker.Name = "colPicker";
			this.colPicker.ShowLineStyle = true;
			this.colPicker.ShowThickness = true;
			this.colPicker.Size = new System.Drawing.Size(113, 20);
			this.colPicker.TabIndex = 31;
			this.colPicker.Visible = false;
			this.colPicker.ValueChanged += new System.ComponentModel.PropertyChangedEventHandler(this.colPicker_ValueChanged);
			// 
			// dtEdit
			// 
			this.dtEdit.CalendarFont = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dtEdit.CustomFormat = "MM/dd/yy";
			this.dtEdit.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtEdit.Location = new System.Drawing.Point(305, 56);
			this.dtEdit.MaxDate = new System.DateTime(2099, 1, 1, 0, 0, 0, 0);
			this.dtEdit.MinDate = new System.DateTime(2016, 1, 1, 0, 0, 0, 0);
			this.dtEdit.Name = "dtEdit";
			this.dtEdit.Size = new System.Drawing.Size(67, 20);
			this.dtEdit.TabIndex = 30;
			this.dtEdit.Visible = false;
			this.dtEdit.ValueChanged += new System.EventHandler(this.dtEdit_ValueChanged);
			// 
			// numEdit
			// 
			this.numEdit.AllowNull = false;
			this.numEdit.AllowTradeQtyShortcuts = false;
			this.numEdit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.numEdit.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
			this.numEdit.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
			this.numEdit.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
			this.numEdit.DelayInitialEdit = false;
			this.numEdit.FormatType = C1.Win.C1Input.FormatTypeEnum.LocalizedNumeric;
			this.numEdit.ImagePadding = new System.Windows.Forms.Padding(0);
			this.numEdit.Increment = 0.01M;
			this.numEdit.Location = new System.Drawing.Point(324, 94);
			this.numEdit.MaxLength = 5;
			this.numEdit.MaxValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numEdit.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numEdit.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numEdit.Name = "numEdit";
			this.numEdit.Size = new System.Drawing.Size(53, 18);
			this.numEdit.TabIndex = 29;
			this.numEdit.Tag = null;
			this.numEdit.Visible = false;
			this.numEdit.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
			this.numEdit.ValueChanged += new System.EventHandler(this.numEdit_ValueChanged);
			// 
			// chart
			// 
			this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chart.Location = new System.Drawing.Point(0, 0);
			this.chart.Name = "chart";
			this.chart.Size = new System.Drawing.Size(787, 48);
			this.chart.TabIndex = 28;
			this.chart.TabStop = false;
			this.chart.Paint += new System.Windows.Forms.PaintEventHandler(this.Overlay_Paint);
			this.chart.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseDoubleClick);
			this.chart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chart_MouseDown);
			this.chart.MouseLeave += new System.EventHandler(this.chart_MouseLeave);
			this.chart.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chart_MouseMove);
			this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
			this.chart.Resize += new System.EventHandler(this.chart_Resize);
			// 
			// panGreeks
			// 
			this.panGreeks.Controls.Add(this.GreeksPB);
			this.panGreeks.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panGreeks.Location = new System.Drawing.Point(0, 48);
			this.panGreeks.Name = "panGreeks";
			this.panGreeks.Size = new System.Drawing.Size(787, 75);
			this.panGreeks.TabIndex = 33;
			// 
			// GreeksPB
			// 
			this.GreeksPB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GreeksPB.Location = new System.Drawing.Point(0, 0);
			this.GreeksPB.Name = "GreeksPB";
			this.GreeksPB.Size = new System.Drawing.Size(787, 75);
			this.GreeksPB.TabIndex = 0;
			this.GreeksPB.TabStop = false;
			this.GreeksPB.Paint += new System.Windows.Forms.PaintEventHandler(this.panGreeks_Paint);
			// 
			// MainScrollBar
			// 
			this.MainScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.MainScrollBar.Location = new System.Drawing.Point(0, 123);
			this.MainScrollBar.Name = "MainScrollBar";
			this.MainScrollBar.Size = new System.Drawing.Size(787, 16);
			this.MainScrollBar.SmallChange = 1D;
			this.MainScrollBar.TabIndex = 32;
			this.MainScrollBar.TimeBased = false;
			// 
			// tradePanel
			// 
			this.tradePanel.Controls.Add(this.labOrderStatus);
			this.tradePanel.Controls.Add(this.btSubmit);
			this.tradePanel.Controls.Add(this.cmbOrderType);
			this.tradePanel.Controls.Add(this.pricePeg);
			this.tradePanel.Controls.Add(this.numPrice);
			this.tradePanel.Controls.Add(this.priceSlider);
			this.tradePanel.Controls.Add(this.cmbStrategies);
			this.tradePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.tradePanel.Location = new System.Drawing.Point(0, 170);
			this.tradePanel.Name = "tradePanel";
			this.tradePanel.Size = new System.Drawing.Size(787, 38);
			this.tradePanel.TabIndex = 12;
			// 
			// labOrderStatus
			// 
			this.labOrderStatus.BackColor = System.Drawing.Color.Transparent;
			this.labOrderStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.labOrderStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labOrderStatus.ForeColor = System.Drawing.Color.Black;
			this.labOrderStatus.Location = new System.Drawing.Point(694, 4);
			this.labOrderStatus.Name = "labOrderStatus";
			this.labOrderStatus.Size = new System.Drawing.Size(60, 22);
			this.labOrderStatus.TabIndex = 30;
			this.labOrderStatus.Tag = null;
			this.labOrderStatus.Text = "SUCCESS";
			this.labOrderStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labOrderStatus.TextDetached = true;
			this.ThemeController.SetTheme(this.labOrderStatus, "(default)");
			// 
			// btSubmit
			// 
			this.btSubmit.BackColor = System.Drawing.Color.PaleGreen;
			this.btSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.btSubmit.Location = new System.Drawing.Point(599, 3);
			this.btSubmit.Name = "btSubmit";
			this.btSubmit.Size = new System.Drawing.Size(92, 25);
			this.btSubmit.TabIndex = 29;
			this.btSubmit.Tag = "NoTheme";
			this.btSubmit.Text = "SEND ORDER";
			this.btSubmit.UseVisualStyleBackColor = false;
			this.btSubmit.Click += new System.EventHandler(this.btSubmit_Click);
			// 
			// cmbOrderType
			// 
			this.cmbOrderType.AllowSort = false;
			this.cmbOrderType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.cmbOrderType.Caption = "";
			this.cmbOrderType.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.cmbOrderType.ColumnHeaders = false;
			this.cmbOrderType.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
			this.cmbOrderType.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
			this.cmbOrderType.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.cmbOrderType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cmbOrderType.EditorBackColor = System.Drawing.SystemColors.Window;
			this.cmbOrderType.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbOrderType.Images"))));
			this.cmbOrderType.Location = new System.Drawing.Point(479, 6);
			this.cmbOrderType.MatchEntryTimeout = ((long)(2000));
			this.cmbOrderType.MaxDropDownItems = ((short)(15));
			this.cmbOrderType.MaxLength = 32767;
			this.cmbOrderType.MouseCursor = System.Windows.Forms.Cursors.Default;
			this.cmbOrderType.Name = "cmbOrderType";
			this.cmbOrderType.RowDivider.Style = C1.Win.C1List.LineStyleEnum.None;
			this.cmbOrderType.RowSubDividerColor = System.Drawing.Color.DarkGray;
			this.cmbOrderType.Size = new System.Drawing.Size(111, 19);
			this.cmbOrderType.TabIndex = 14;
			this.ThemeController.SetTheme(this.cmbOrderType, "(default)");
			this.cmbOrderType.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
			this.cmbOrderType.SelectionChangeCommitted += new System.EventHandler(this.CmbOrderType_SelectionChangeCommitted);
			this.cmbOrderType.PropBag = resources.GetString("cmbOrderType.PropBag");
			// 
			// pricePeg
			// 
			this.pricePeg.Location = new System.Drawing.Point(456, 3);
			this.pricePeg.Name = "pricePeg";
			this.pricePeg.OffsetField = null;
			this.pricePeg.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
			this.pricePeg.PegSetForeColor = System.Drawing.Color.Black;
			this.pricePeg.PriceField = this.numPrice;
			this.pricePeg.PriceLabel = null;
			this.pricePeg.Size = new System.Drawing.Size(17, 21);
			this.pricePeg.TabIndex = 13;
			this.pricePeg.TabStop = false;
			this.ThemeController.SetTheme(this.pricePeg, "(default)");
			this.pricePeg.UseVisualStyleBackColor = true;
			// 
			// numPrice
			// 
			this.numPrice.AllowNull = false;
			this.numPrice.AllowTradeQtyShortcuts = false;
			this.numPrice.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
			this.numPrice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.numPrice.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
			this.numPrice.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
			this.numPrice.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
			this.numPrice.DelayInitialEdit = false;
			this.numPrice.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.numPrice.FormatType = C1.Win.C1Input.FormatTypeEnum.LocalizedNumeric;
			this.numPrice.ImagePadding = new System.Windows.Forms.Padding(0);
			this.numPrice.Location = new System.Drawing.Point(362, 3);
			this.numPrice.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
			this.numPrice.MinSpinIncrement = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.numPrice.MinValue = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
			this.numPrice.Name = "numPrice";
			this.numPrice.NegativeForeColor = System.Drawing.Color.Black;
			this.numPrice.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.Fix;
			this.numPrice.Size = new System.Drawing.Size(94, 21);
			this.numPrice.TabIndex = 12;
			this.numPrice.Tag = null;
			this.ThemeController.SetTheme(this.numPrice, "(default)");
			this.numPrice.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numPrice.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
			this.numPrice.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
			this.numPrice.TextChanged += new System.EventHandler(this.NumPrice_TextChanged);
			// 
			// priceSlider
			// 
			this.priceSlider.LargeIncrement = 0.05m;
			this.priceSlider.Location = new System.Drawing.Point(132, 6);
			this.priceSlider.Max = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.priceSlider.MaxText = "Ask";
			this.priceSlider.MidText = "Mid";
			this.priceSlider.Min = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.priceSlider.MinText = "Bid";
			this.priceSlider.Name = "priceSlider";
			this.priceSlider.Size = new System.Drawing.Size(224, 25);
			this.priceSlider.SmallIncrement = 0.01m;
			this.priceSlider.TabIndex = 1;
			this.ThemeController.SetTheme(this.priceSlider, "(default)");
			this.priceSlider.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.priceSlider.ValueChanged += new System.EventHandler(this.priceSlider_ValueChanged);
			// 
			// cmbStrategies
			// 
			this.cmbStrategies.AllowColMove = false;
			this.cmbStrategies.AllowColSelect = true;
			this.cmbStrategies.AllowSort = false;
			this.cmbStrategies.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.cmbStrategies.Caption = "";
			this.cmbStrategies.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.cmbStrategies.ColumnHeaders = false;
			this.cmbStrategies.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
			this.cmbStrategies.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
			this.cmbStrategies.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.cmbStrategies.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbStrategies.EditorBackColor = System.Drawing.SystemColors.Window;
			this.cmbStrategies.ExtendRightColumn = true;
			this.cmbStrategies.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbStrategies.Images"))));
			this.cmbStrategies.Location = new System.Drawing.Point(5, 13);
			this.cmbStrategies.MatchEntryTimeout = ((long)(2000));
			this.cmbStrategies.MaxDropDownItems = ((short)(20));
			this.cmbStrategies.MaxLength = 32767;
			this.cmbStrategies.MouseCursor = System.Windows.Forms.Cursors.Default;
			this.cmbStrategies.Name = "cmbStrategies";
			this.cmbStrategies.RowDivider.Style = C1.Win.C1List.LineStyleEnum.None;
			this.cmbStrategies.RowSubDividerColor = System.Drawing.Color.DarkGray;
			this.cmbStrategies.Size = new System.Drawing.Size(121, 19);
			this.cmbStrategies.TabIndex = 0;
			this.cmbStrategies.Text = "cmbStrategies";
			this.ThemeController.SetTheme(this.cmbStrategies, "(default)");
			this.cmbStrategies.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
			this.cmbStrategies.PropBag = resources.GetString("cmbStrategies.PropBag");
			// 
			// WindowToolTip
			// 
			this.WindowToolTip.AutoPopDelay = 10000;
			this.WindowToolTip.Font = new System.Drawing.Font("Tahoma", 8F);
			this.WindowToolTip.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
			this.WindowToolTip.ShowAlways = true;
			// 
			// ribTabChart
			// 
			this.ribTabChart.Groups.Add(this.ribGroupLines);
			this.ribTabChart.Groups.Add(this.ribbonGroupParams);
			this.ribTabChart.Name = "ribTabChart";
			this.ribTabChart.Text = "Chart";
			// 
			// ribGroupLines
			// 
			this.ribGroupLines.Items.Add(this.ribStepBy);
			this.ribGroupLines.Items.Add(this.ribVolatility);
			this.ribGroupLines.Items.Add(this.ribDate);
			this.ribGroupLines.Name = "ribGroupLines";
			this.ribGroupLines.Text = "Lines";
			// 
			// ribStepBy
			// 
			this.ribStepBy.DropDownAlign = C1.Win.C1Ribbon.DropDownAlignment.Center;
			this.ribStepBy.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
			this.ribStepBy.GapBeforeTextArea = 21;
			this.ribStepBy.Items.Add(this.ribDateItem);
			this.ribStepBy.Items.Add(this.ribVolatilityItem);
			this.ribStepBy.Label = "Step By";
			this.ribStepBy.Name = "ribStepBy";
			this.ribStepBy.Text = "+Volatility";
			this.ribStepBy.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ribStepBy.TextAreaWidth = 45;
			this.ribStepBy.TextChanged += new System.EventHandler(this.ParamsMajorChange);
			// 
			// ribDateItem
			// 
			this.ribDateItem.Name = "ribDateItem";
			this.ribDateItem.Tag = "D";
			this.ribDateItem.Text = "Date";
			// 
			// ribVolatilityItem
			// 
			this.ribVolatilityItem.Name = "ribVolatilityItem";
			this.ribVolatilityItem.Tag = "V";
			this.ribVolatilityItem.Text = "+Volatility";
			// 
			// ribVolatility
			// 
			this.ribVolatility.Format = "+##0.##;-##0.###";
			this.ribVolatility.GapBeforeTextArea = 4;
			this.ribVolatility.Label = "+Volatility %";
			this.ribVolatility.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.ribVolatility.Name = "ribVolatility";
			this.ribVolatility.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ribVolatility.TextAreaWidth = 39;
			this.ribVolatility.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.ribVolatility.GotFocus += new System.EventHandler(this.ribField_GotFocus);
			this.ribVolatility.LostFocus += new System.EventHandler(this.ribField_LostFocus);
			this.ribVolatility.ValueChanged += new System.EventHandler(this.ParamsMajorChange);
			// 
			// ribDate
			// 
			this.ribDate.Format = "MM/dd/yyyy";
			this.ribDate.Label = "Date";
			this.ribDate.Name = "ribDate";
			this.ribDate.TextAreaWidth = 65;
			this.ribDate.Value = new System.DateTime(2017, 2, 17, 0, 0, 0, 0);
			this.ribDate.GotFocus += new System.EventHandler(this.ribField_GotFocus);
			this.ribDate.LostFocus += new System.EventHandler(this.ribField_LostFocus);
			this.ribDate.ValueChanged += new System.EventHandler(this.ParamsMajorChange);
			// 
			// ribbonGroupParams
			// 
			this.ribbonGroupParams.Items.Add(this.ribZeroRiskRate);
			this.ribbonGroupParams.Items.Add(this.ribYield);
			this.ribbonGroupParams.Name = "ribbonGroupParams";
			this.ribbonGroupParams.Text = "Parameters";
			// 
			// ribZeroRiskRate
			// 
			this.ribZeroRiskRate.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.ribZeroRiskRate.Label = "Zero Risk Rate %";
			this.ribZeroRiskRate.Name = "ribZeroRiskRate";
			this.ribZeroRiskRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ribZeroRiskRate.TextAreaWidth = 40;
			this.ribZeroRiskRate.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.ribZeroRiskRate.GotFocus += new System.EventHandler(this.ribField_GotFocus);
			this.ribZeroRiskRate.LostFocus += new System.EventHandler(this.ribField_LostFocus);
			this.ribZeroRiskRate.ValueChanged += new System.EventHandler(this.ParamsMinorChange);
			// 
			// ribYield
			// 
			this.ribYield.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.ribYield.Label = "                 Yield %";
			this.ribYield.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.ribYield.Name = "ribYield";
			this.ribYield.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ribYield.TextAreaWidth = 40;
			this.ribYield.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.ribYield.GotFocus += new System.EventHandler(this.ribField_GotFocus);
			this.ribYield.LostFocus += new System.EventHandler(this.ribField_LostFocus);
			this.ribYield.ValueChanged += new System.EventHandler(this.ParamsMinorChange);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.Color.Blue;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 369);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(787, 3);
			this.splitter1.TabIndex = 11;
			this.splitter1.TabStop = false;
			// 
			// quotePanel
			// 
			this.quotePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.quotePanel.Location = new System.Drawing.Point(0, 156);
			this.quotePanel.Name = "quotePanel";
			this.quotePanel.ShowSymbol = true;
			this.quotePanel.ShowTime = true;
			this.quotePanel.Size = new System.Drawing.Size(787, 14);
			this.quotePanel.TabIndex = 12;
			// 
			// ribGroupTradeCONFIGURE
			// 
			this.ribGroupTradeCONFIGURE.Items.Add(this.ribBTTradeCONFIGURE);
			this.ribGroupTradeCONFIGURE.Name = "ribGroupTradeCONFIGURE";
			this.ribGroupTradeCONFIGURE.Text = "Configure";
			// 
			// ribBTTradeCONFIGURE
			// 
			this.ribBTTradeCONFIGURE.LargeImage = global::PRIRONOR.Properties.Resources.gearLarge;
			this.ribBTTradeCONFIGURE.Name = "ribBTTradeCONFIGURE";
			this.ribBTTradeCONFIGURE.SmallImage = global::PRIRONOR.Properties.Resources.gearsmall;
			this.ribBTTradeCONFIGURE.Text = "Configure Trading";
			this.ribBTTradeCONFIGURE.Click += new System.EventHandler(this.ribBTTradeCONFIGURE_Click);
			// 
			// ribBtReverse
			// 
			this.ribBtReverse.LargeImage = global::PRIRONOR.Properties.Resources.reverse32x32;
			this.ribBtReverse.Name = "ribBtReverse";
			this.ribBtReverse.SmallImage = global::PRIRONOR.Properties.Resources.reverse16x16;
			this.ribBtReverse.Text = "Reverse";
			this.ribBtReverse.Click += new System.EventHandler(this.ribBtReverse_Click);
			// 
			// AAATESTOptionRiskWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(787, 508);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.GridPanel);
			this.Controls.Add(this.QuoteGrid);
			this.Controls.Add(this.tradePanel);
			this.Controls.Add(this.quotePanel);
			this.DoubleBuffered = true;
			this.Name = "AAATESTOptionRiskWindow";
			this.Text = "AAATESTOptionRiskWindow";
			this.ThemeController.SetTheme(this, "(default)");
			this.Controls.SetChildIndex(this.panelMain, 0);
			this.Controls.SetChildIndex(this.Ribbon, 0);
			this.Controls.SetChildIndex(this.quotePanel, 0);
			this.Controls.SetChildIndex(this.tradePanel, 0);
			this.Controls.SetChildIndex(this.QuoteGrid, 0);
			this.Controls.SetChildIndex(this.GridPanel, 0);
			this.Controls.SetChildIndex(this.splitter1, 0);
			((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
			this.GridPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
			this.panGreeks.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.GreeksPB)).EndInit();
			this.tradePanel.ResumeLayout(false);
			this.tradePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btSubmit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pricePeg)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numPrice)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cmbStrategies)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
