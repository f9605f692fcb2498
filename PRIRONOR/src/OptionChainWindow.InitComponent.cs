/*
 * Builds the option chain window: two ribbon tabs, a quote strip, three side-by-side quote grids
 * in a split container, a scrollbar and a status bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Newtonsoft.Json;

using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1ScrollBar;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.MTLookup;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        /// <summary>
        /// Layout stays suspended until every control and handler is set, then resumes once.
        /// </summary>
        private void InitializeComponent()
        {
            this.LeftGridUC = new PRIRONOR.BaseQuoteGridUC();
            this.ribToggleStart = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribbonTabMain = new C1.Win.C1Ribbon.RibbonTab();
            this.ribGroupData = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribToolBarStart = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribStartSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribRefreshRate = new C1.Win.C1Ribbon.RibbonNumericBox();
            this.ribFreqSeparator = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribBtManualRefresh = new C1.Win.C1Ribbon.RibbonButton();
            this.ribTxtSymbol = new PRIRONOR.MTLookup.MTSymbolRibbonTextBox();
            this.ribCmbSource = new C1.Win.C1Ribbon.RibbonComboBox();
            this.ribGroupDetails = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribChainType = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribToobarCallPut = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribBtOptionSideCall = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribbonSeparator1 = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribBtOptionSidePut = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribbonSeparator2 = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribBtOptionSideAll = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribBtReloadChain = new C1.Win.C1Ribbon.RibbonButton();
            this.ribGroupFilter = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribChainStrikes = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribChainExpire = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribChainExpire2 = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribChainSpread = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribCBShowNSOptions = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBCalcGreeks = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribbonTabView = new C1.Win.C1Ribbon.RibbonTab();
            this.ribGroupDisplaySettings = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonSeparatorFont = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribCbShowStatusBar = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCollapse = new C1.Win.C1Ribbon.RibbonButton();
            this.ribExpand = new C1.Win.C1Ribbon.RibbonButton();
            this.ribColors = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribGroupLayouts = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribColLayoutLoad = new C1.Win.C1Ribbon.RibbonSplitButton();
            this.ribColLayoutSave = new C1.Win.C1Ribbon.RibbonSplitButton();
            this.ribColumnChooser = new C1.Win.C1Ribbon.RibbonButton();
            this.StatusBar = new PRIRONOR.MTStatusBar();
            this.ribbonTopToolBar1 = new C1.Win.C1Ribbon.RibbonTopToolBar();
            this.ribbonBottomToolBar1 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
            this.splitPanel = new PRIRONOR.MTC1SplitContainer();
            this.splitPanelLeft = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.splitPanelCenter = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.CenterGridUC = new PRIRONOR.BaseQuoteGridUC();
            this.splitPanelRight = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.RightGridUC = new PRIRONOR.BaseQuoteGridUC();
            this.vScroll = new C1.Win.C1ScrollBar.C1VScrollBar();
            this.quotePanel = new PRIRONOR.Trading.QuotePanel();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StatusBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel)).BeginInit();
            this.splitPanel.SuspendLayout();
            this.splitPanelLeft.SuspendLayout();
            this.splitPanelCenter.SuspendLayout();
            this.splitPanelRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(742, 156);
            this.Ribbon.Tabs.Add(this.ribbonTabMain);
            this.Ribbon.Tabs.Add(this.ribbonTabView);
            // 
            // ribQat
            // 
            this.ribQat.ItemLinks.Add(this.ribToggleStart);
            // 
            // LeftGridUC
            // 
            this.LeftGridUC.AllowNonPortEdit = false;
            this.LeftGridUC.AllowSorting = true;
            this.LeftGridUC.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.LeftGridUC.colDefSort = null;
            this.LeftGridUC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LeftGridUC.LeftImageWidth = 0;
            this.LeftGridUC.Location = new System.Drawing.Point(0, 0);
            this.LeftGridUC.Name = "LeftGridUC";
            this.LeftGridUC.Size = new System.Drawing.Size(325, 212);
            this.LeftGridUC.TabIndex = 1;
            this.LeftGridUC.TileBackgroundBasedOnChange = false;
            this.LeftGridUC.UsePortfolios = false;
            this.LeftGridUC.Enter += new System.EventHandler(this.GridUC_Enter);
            // 
            // ribToggleStart
            // 
            this.ribToggleStart.Description = "Start/Stop the streaming quotes";
            this.ribToggleStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ribToggleStart.Name = "ribToggleStart";
            this.ribToggleStart.Text = "START";
            this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
            // 
            // ribbonTabMain
            // 
            this.ribbonTabMain.Groups.Add(this.ribGroupData);
            this.ribbonTabMain.Groups.Add(this.ribGroupDetails);
            this.ribbonTabMain.Groups.Add(this.ribGroupFilter);
            this.ribbonTabMain.KeyTip = "M";
            this.ribbonTabMain.Name = "ribbonTabMain";
            this.ribbonTabMain.Text = "Main";
            // 
            // ribGroupData
            // 
            this.ribGroupData.HasLauncherButton = true;
            this.ribGroupData.Items.Add(this.ribToolBarStart);
            this.ribGroupData.Items.Add(this.ribTxtSymbol);
            this.ribGroupData.Items.Add(this.ribCmbSource);
            this.ribGroupData.LauncherToolTip = "Root Symbol and Data Source";
            this.ribGroupData.Name = "ribGroupData";
            this.ribGroupData.Text = "Symbol && Data";
            this.ribGroupData.DialogLauncherClick += new System.EventHandler(this.ribGroupData_DialogLauncherClick);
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
            // ribTxtSymbol
            // 
            this.ribTxtSymbol.KeyTip = "S";
            this.ribTxtSymbol.Label = "Root Symbol";
            this.ribTxtSymbol.MaxLength = 15000;
            this.ribTxtSymbol.Name = "ribTxtSymbol";
            this.ribTxtSymbol.TextAreaWidth = 136;
            this.ribTxtSymbol.ToolTip = "The root equity for which the option chain is displayed.";
            this.ribTxtSymbol.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
            this.ribTxtSymbol.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
            this.ribTxtSymbol.ChangeCommitted += new System.EventHandler(this.ribTxtSymbol_ChangeCommitted);
            // 
            // ribCmbSource
            // 
            this.ribCmbSource.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
            this.ribCmbSource.KeyTip = "R";
            this.ribCmbSource.Label = "Source";
            this.ribCmbSource.MaxDropDownItems = 17;
            this.ribCmbSource.Name = "ribCmbSource";
            this.ribCmbSource.TextAreaWidth = 150;
            this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
            // 
            // ribGroupDetails
            // 
            this.ribGroupDetails.HasLauncherButton = true;
            this.ribGroupDetails.Items.Add(this.ribChainType);
            this.ribGroupDetails.Items.Add(this.ribToobarCallPut);
            this.ribGroupDetails.Items.Add(this.ribBtReloadChain);
            this.ribGroupDetails.Name = "ribGroupDetails";
            this.ribGroupDetails.Text = "Chain Details";
            this.ribGroupDetails.DialogLauncherClick += new System.EventHandler(this.ribGroupDetails_DialogLauncherClick);
            // 
            // ribChainType
            // 
            this.ribChainType.MaxDropDownItems = 17;
            this.ribChainType.Name = "ribChainType";
            this.ribChainType.Text = "Chain Type";
            // 
            // ribToobarCallPut
            // 
            this.ribToobarCallPut.Items.Add(this.ribBtOptionSideCall);
            this.ribToobarCallPut.Items.Add(this.ribbonSeparator1);
            this.ribToobarCallPut.Items.Add(this.ribBtOptionSidePut);
            this.ribToobarCallPut.Items.Add(this.ribbonSeparator2);
            this.ribToobarCallPut.Items.Add(this.ribBtOptionSideAll);
            this.ribToobarCallPut.MarginBottom = 0;
            this.ribToobarCallPut.MarginTop = 0;
            this.ribToobarCallPut.Name = "ribToobarCallPut";
            // 
            // ribBtOptionSideCall
            // 
            this.ribBtOptionSideCall.Name = "ribBtOptionSideCall";
            this.ribBtOptionSideCall.Text = "Call";
            this.ribBtOptionSideCall.ToggleGroupName = "SIDE";
            this.ribBtOptionSideCall.Click += new System.EventHandler(this.OptionSide_Click);
            // 
            // ribbonSeparator1
            // 
            this.ribbonSeparator1.CanBeAddedToQat = false;
            this.ribbonSeparator1.Name = "ribbonSeparator1";
            // 
            // ribBtOptionSidePut
            // 
            this.ribBtOptionSidePut.Name = "ribBtOptionSidePut";
            this.ribBtOptionSidePut.Text = "Put";
            this.ribBtOptionSidePut.ToggleGroupName = "SIDE";
            this.ribBtOptionSidePut.Click += new System.EventHandler(this.OptionSide_Click);
            // 
            // ribbonSeparator2
            // 
            this.ribbonSeparator2.CanBeAddedToQat = false;
            this.ribbonSeparator2.Name = "ribbonSeparator2";
            // 
            // ribBtOptionSideAll
            // 
            this.ribBtOptionSideAll.Name = "ribBtOptionSideAll";
            this.ribBtOptionSideAll.Text = "Call && Put";
            this.ribBtOptionSideAll.ToggleGroupName = "SIDE";
            this.ribBtOptionSideAll.Click += new System.EventHandler(this.OptionSide_Click);
            // 
            // ribBtReloadChain
            // 
            this.ribBtReloadChain.Name = "ribBtReloadChain";
            this.ribBtReloadChain.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribBtReloadChain.Text = "Reload Chain";
            this.ribBtReloadChain.Click += new System.EventHandler(this.ribBtReloadChain_Click);
            // 
            // ribGroupFilter
            // 
            this.ribGroupFilter.HasLauncherButton = true;
            this.ribGroupFilter.Items.Add(this.ribChainStrikes);
            this.ribGroupFilter.Items.Add(this.ribChainExpire);
            this.ribGroupFilter.Items.Add(this.ribChainExpire2);
            this.ribGroupFilter.Items.Add(this.ribChainSpread);
            this.ribGroupFilter.Items.Add(this.ribCBShowNSOptions);
            this.ribGroupFilter.Items.Add(this.ribCBCalcGreeks);
            this.ribGroupFilter.Name = "ribGroupFilter";
            this.ribGroupFilter.Text = "Filter";
            this.ribGroupFilter.DialogLauncherClick += new System.EventHandler(this.ribGroupFilter_DialogLauncherClick);
            // 
            // ribChainStrikes
            // 
            this.ribChainStrikes.MaxDropDownItems = 17;
            this.ribChainStrikes.Name = "ribChainStrikes";
            this.ribChainStrikes.Text = "Strike";
            // 
            // ribChainExpire
            // 
            this.ribChainExpire.MaxDropDownItems = 17;
            this.ribChainExpire.Name = "ribChainExpire";
            this.ribChainExpire.Text = "Expire";
            // 
            // ribChainExpire2
            // 
            this.ribChainExpire2.MaxDropDownItems = 17;
            this.ribChainExpire2.Name = "ribChainExpire2";
            this.ribChainExpire2.Text = "Expire 2";
            // 
            // ribChainSpread
            // 
            this.ribChainSpread.MaxDropDownItems = 17;
            this.ribChainSpread.Name = "ribChainSpread";
            this.ribChainSpread.Text = "Spread";
            // 
            // ribCBShowNSOptions
            // 
            this.ribCBShowNSOptions.Name = "ribCBShowNSOptions";
            this.ribCBShowNSOptions.Text = "Include Non-Standard Options";
            this.ribCBShowNSOptions.Click += new System.EventHandler(this.ribCBShowNSOptions_Click);
            // 
            // ribCBCalcGreeks
            // 
            this.ribCBCalcGreeks.Checked = true;
            this.ribCBCalcGreeks.Name = "ribCBCalcGreeks";
            this.ribCBCalcGreeks.Text = "Calc Greeks";
            this.ribCBCalcGreeks.Click += new System.EventHandler(this.ribCBCalcGreeks_Click);
            // 
            // ribbonTabView
            // 
            this.ribbonTabView.Groups.Add(this.ribGroupDisplaySettings);
            this.ribbonTabView.Groups.Add(this.ribGroupLayouts);
            this.ribbonTabView.KeyTip = "V";
            this.ribbonTabView.Name = "ribbonTabView";
            this.ribbonTabView.Text = "View";
            // 
            // ribGroupDisplaySettings
            // 
            this.ribGroupDisplaySettings.CanBeAddedToQat = false;
            this.ribGroupDisplaySettings.HasLauncherButton = true;
            this.ribGroupDisplaySettings.Items.Add(this.ribBtFontGrow);
            this.ribGroupDisplaySettings.Items.Add(this.ribBtFontShrink);
            this.ribGroupDisplaySettings.Items.Add(this.ribbonSeparatorFont);
            this.ribGroupDisplaySettings.Items.Add(this.ribCbShowStatusBar);
            this.ribGroupDisplaySettings.Items.Add(this.ribCollapse);
            this.ribGroupDisplaySettings.Items.Add(this.ribExpand);
            this.ribGroupDisplaySettings.Items.Add(this.ribColors);
            this.ribGroupDisplaySettings.Name = "ribGroupDisplaySettings";
            this.ribGroupDisplaySettings.Text = "Display Settings";
            this.ribGroupDisplaySettings.DialogLauncherClick += new System.EventHandler(this.ribGroupDisplaySettings_DialogLauncherClick);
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
            // ribbonSeparatorFont
            // 
            this.ribbonSeparatorFont.CanBeAddedToQat = false;
            this.ribbonSeparatorFont.Name = "ribbonSeparatorFont";
            // 
            // ribCbShowStatusBar
            // 
            this.ribCbShowStatusBar.Name = "ribCbShowStatusBar";
            this.ribCbShowStatusBar.Text = "Show Status Bar";
            this.ribCbShowStatusBar.Click += new System.EventHandler(this.ribCbShowStatusBar_Click);
            // 
            // ribCollapse
            // 
            this.ribCollapse.Name = "ribCollapse";
            this.ribCollapse.SmallImage = global::PRIRONOR.Properties.Resources.collapse;
            this.ribCollapse.Text = "Collapse All";
            this.ribCollapse.Click += new System.EventHandler(this.ribCollapse_Click);
            // 
            // ribExpand
            // 
            this.ribExpand.Name = "ribExpand";
            this.ribExpand.SmallImage = global::PRIRONOR.Properties.Resources.expand;
            this.ribExpand.Text = "Expand All";
            this.ribExpand.Click += new System.EventHandler(this.ribExpand_Click);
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
            // ribGroupLayouts
            // 
            this.ribGroupLayouts.Items.Add(this.ribColLayoutLoad);
            this.ribGroupLayouts.Items.Add(this.ribColLayoutSave);
            this.ribGroupLayouts.Items.Add(this.ribColumnChooser);
            this.ribGroupLayouts.Name = "ribGroupLayouts";
            this.ribGroupLayouts.Text = "Column Layouts";
            // 
            // ribColLayoutLoad
            // 
            this.ribColLayoutLoad.KeyTip = "L";
            this.ribColLayoutLoad.LargeImage = global::PRIRONOR.Properties.Resources.OpenLarge;
            this.ribColLayoutLoad.MaxDropDownItems = 17;
            this.ribColLayoutLoad.Name = "ribColLayoutLoad";
            this.ribColLayoutLoad.SmallImage = global::PRIRONOR.Properties.Resources.OpenSmall;
            this.ribColLayoutLoad.Text = "Load";
            this.ribColLayoutLoad.Click += new System.EventHandler(this.ribColLayoutLoad_Click);
            this.ribColLayoutLoad.DropDown += new System.EventHandler(this.ribColLayoutLoad_DropDown);
            // 
            // ribColLayoutSave
            // 
            this.ribColLayoutSave.KeyTip = "S";
            this.ribColLayoutSave.LargeImage = global::PRIRONOR.Properties.Resources.SaveLarge;
            this.ribColLayoutSave.MaxDropDownItems = 17;
            this.ribColLayoutSave.Name = "ribColLayoutSave";
            this.ribColLayoutSave.SmallImage = global::PRIRONOR.Properties.Resources.SaveSmall;
            this.ribColLayoutSave.Text = "Save";
            this.ribColLayoutSave.Click += new System.EventHandler(this.ribColLayoutSave_Click);
            this.ribColLayoutSave.DropDown += new System.EventHandler(this.ribColLayoutSave_DropDown);
            // 
            // ribColumnChooser
            // 
            this.ribColumnChooser.LargeImage = global::PRIRONOR.Properties.Resources.ColumnsSmall;
            this.ribColumnChooser.Name = "ribColumnChooser";
            this.ribColumnChooser.SmallImage = global::PRIRONOR.Properties.Resources.ColumnsSmall;
            this.ribColumnChooser.Text = "Column Chooser";
            this.ribColumnChooser.Click += new System.EventHandler(this.ribColumnChooser_Click);
            // 
            // StatusBar
            // 
            this.StatusBar.Location = new System.Drawing.Point(0, 382);
            this.StatusBar.MemoryUsage = "";
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.ShowMemoryUsage = false;
            this.StatusBar.Size = new System.Drawing.Size(742, 23);
            // 
            // ribbonTopToolBar1
            // 
            this.ribbonTopToolBar1.Name = "ribbonTopToolBar1";
            // 
            // ribbonBottomToolBar1
            // 
            this.ribbonBottomToolBar1.Name = "ribbonBottomToolBar1";
            // 
            // splitPanel
            // 
            this.splitPanel.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
            this.splitPanel.BackColor = System.Drawing.Color.Silver;
            this.splitPanel.CollapsingAreaColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(238)))));
            this.splitPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitPanel.FixedLineColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
            this.splitPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(139)))));
            this.splitPanel.Location = new System.Drawing.Point(0, 170);
            this.splitPanel.Name = "splitPanel";
            this.splitPanel.Panels.Add(this.splitPanelLeft);
            this.splitPanel.Panels.Add(this.splitPanelCenter);
            this.splitPanel.Panels.Add(this.splitPanelRight);
            this.splitPanel.Size = new System.Drawing.Size(725, 212);
            this.splitPanel.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
            this.splitPanel.TabIndex = 11;
            this.splitPanel.ToolTipGradient = C1.Win.C1SplitContainer.ToolTipGradient.Office2k7Silver;
            this.splitPanel.UseParentVisualStyle = false;
            // 
            // splitPanelLeft
            // 
            this.splitPanelLeft.Controls.Add(this.LeftGridUC);
            this.splitPanelLeft.Dock = C1.Win.C1SplitContainer.PanelDockStyle.Left;
            this.splitPanelLeft.Location = new System.Drawing.Point(0, 0);
            this.splitPanelLeft.Name = "splitPanelLeft";
            this.splitPanelLeft.Resizable = false;
            this.splitPanelLeft.Size = new System.Drawing.Size(325, 212);
            this.splitPanelLeft.SizeRatio = 45D;
            this.splitPanelLeft.TabIndex = 0;
            this.splitPanelLeft.Width = 325;
            // 
            // splitPanelCenter
            // 
            this.splitPanelCenter.Controls.Add(this.CenterGridUC);
            this.splitPanelCenter.Dock = C1.Win.C1SplitContainer.PanelDockStyle.Left;
            this.splitPanelCenter.Location = new System.Drawing.Point(326, 0);
            this.splitPanelCenter.Name = "splitPanelCenter";
            this.splitPanelCenter.Resizable = false;
            this.splitPanelCenter.Size = new System.Drawing.Size(40, 212);
            this.splitPanelCenter.SizeRatio = 9.828D;
            this.splitPanelCenter.TabIndex = 1;
            this.splitPanelCenter.Width = 40;
            // 
            // CenterGridUC
            // 
            this.CenterGridUC.AllowNonPortEdit = false;
            this.CenterGridUC.AllowSorting = true;
            this.CenterGridUC.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.CenterGridUC.colDefSort = null;
            this.CenterGridUC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CenterGridUC.LeftImageWidth = 0;
            this.CenterGridUC.Location = new System.Drawing.Point(0, 0);
            this.CenterGridUC.Name = "CenterGridUC";
            this.CenterGridUC.Size = new System.Drawing.Size(40, 212);
            this.CenterGridUC.TabIndex = 9;
            this.CenterGridUC.TileBackgroundBasedOnChange = false;
            this.CenterGridUC.UsePortfolios = false;
            this.CenterGridUC.Enter += new System.EventHandler(this.GridUC_Enter);
            // 
            // splitPanelRight
            // 
            this.splitPanelRight.Controls.Add(this.RightGridUC);
            this.splitPanelRight.Dock = C1.Win.C1SplitContainer.PanelDockStyle.Right;
            this.splitPanelRight.Height = 212;
            this.splitPanelRight.Location = new System.Drawing.Point(367, 0);
            this.splitPanelRight.Name = "splitPanelRight";
            this.splitPanelRight.Resizable = false;
            this.splitPanelRight.ResizeWhileDragging = true;
            this.splitPanelRight.Size = new System.Drawing.Size(358, 212);
            this.splitPanelRight.SizeRatio = 100D;
            this.splitPanelRight.TabIndex = 2;
            this.splitPanelRight.Width = 358;
            // 
            // RightGridUC
            // 
            this.RightGridUC.AllowNonPortEdit = false;
            this.RightGridUC.AllowSorting = true;
            this.RightGridUC.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.RightGridUC.colDefSort = null;
            this.RightGridUC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RightGridUC.LeftImageWidth = 0;
            this.RightGridUC.Location = new System.Drawing.Point(0, 0);
            this.RightGridUC.Name = "RightGridUC";
            this.RightGridUC.Size = new System.Drawing.Size(358, 212);
            this.RightGridUC.TabIndex = 2;
            this.RightGridUC.TileBackgroundBasedOnChange = false;
            this.RightGridUC.UsePortfolios = false;
            this.RightGridUC.Enter += new System.EventHandler(this.GridUC_Enter);
            // 
            // vScroll
            // 
            this.vScroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScroll.Location = new System.Drawing.Point(725, 170);
            this.vScroll.Name = "vScroll";
            this.vScroll.Size = new System.Drawing.Size(17, 212);
            this.vScroll.TabIndex = 12;
            this.vScroll.TabStop = false;
            // 
            // quotePanel
            // 
            this.quotePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.quotePanel.Location = new System.Drawing.Point(0, 156);
            this.quotePanel.Name = "quotePanel";
            this.quotePanel.ShowSymbol = true;
            this.quotePanel.ShowTime = true;
            this.quotePanel.Size = new System.Drawing.Size(742, 14);
            this.quotePanel.TabIndex = 14;
            // 
            // OptionChainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 405);
            this.Controls.Add(this.splitPanel);
            this.Controls.Add(this.vScroll);
            this.Controls.Add(this.quotePanel);
            this.Controls.Add(this.StatusBar);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "OptionChainWindow";
            this.Text = "OptionChainWindow";
            this.Controls.SetChildIndex(this.StatusBar, 0);
            this.Controls.SetChildIndex(this.Ribbon, 0);
            this.Controls.SetChildIndex(this.quotePanel, 0);
            this.Controls.SetChildIndex(this.vScroll, 0);
            this.Controls.SetChildIndex(this.splitPanel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StatusBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel)).EndInit();
            this.splitPanel.ResumeLayout(false);
            this.splitPanelLeft.ResumeLayout(false);
            this.splitPanelCenter.ResumeLayout(false);
            this.splitPanelRight.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
