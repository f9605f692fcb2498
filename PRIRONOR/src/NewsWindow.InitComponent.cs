/*
 * Builds the news window: Main and Filter ribbon tabs above a splitter holding symbol, headline
 * and browser panels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PRIRONOR.Config;


using C1.Win.C1Input;
using Microsoft.Web.WebView2.Core;

namespace PRIRONOR
{
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        /// <summary>
        /// Layout is suspended before any property is set and resumed only at the end, so positions
        /// are computed once.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewsWindow));
            this.SymbolGrid = new BaseGrid();
            this.c1SplitContainer1 = new MTC1SplitContainer();
            this.c1SplitterPanelSymbols = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.c1SplitterPanelHeadlines = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.HeadlineGrid = new BaseGrid();
            this.panelScroll = new System.Windows.Forms.Panel();
            this.c1SplitterBrowser = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.browserHeader = new System.Windows.Forms.Panel();
            this.btForward = new System.Windows.Forms.Button();
            this.btBack = new System.Windows.Forms.Button();
            this.btRefresh = new System.Windows.Forms.Button();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.ribbonTabMain = new C1.Win.C1Ribbon.RibbonTab();
            this.ribbonGroup2 = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
            this.ribGroupReadingPane = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBrowserOn = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribBrowserOff = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribGroupMain = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribClearAllBulbs = new C1.Win.C1Ribbon.RibbonButton();
            this.ribMarkAllRead = new C1.Win.C1Ribbon.RibbonButton();
            this.ribRestart = new C1.Win.C1Ribbon.RibbonButton();
            this.ribSettings = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonGroup1 = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBTDoubleClickToOpen = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribbonTabFilter = new C1.Win.C1Ribbon.RibbonTab();
            this.FilterGroup = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribCheckSymbols = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCheckHeadline = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCheckSource = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCheckBoxReplace = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribHelpSymbols = new PRIRONOR.Charting.MTHelpPopupRibbonButton();
            this.ribHelpHeadline = new PRIRONOR.Charting.MTHelpPopupRibbonButton();
            this.ribHelpSource = new PRIRONOR.Charting.MTHelpPopupRibbonButton();
            this.ribHelpBoxReplace = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribTextSymbols = new C1.Win.C1Ribbon.RibbonTextBox();
            this.ribTextHeadline = new C1.Win.C1Ribbon.RibbonTextBox();
            this.ribTextSource = new C1.Win.C1Ribbon.RibbonTextBox();
            this.ribTextBoxReplace = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribTXT = new C1.Win.C1Ribbon.RibbonTextBox();
            this.ribEditSymbols = new C1.Win.C1Ribbon.RibbonButton();
            this.ribEditHeadline = new C1.Win.C1Ribbon.RibbonButton();
            this.ribEditSource = new C1.Win.C1Ribbon.RibbonButton();
            this.ribEditReplace = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribButFilter = new C1.Win.C1Ribbon.RibbonButton();
            this.txtFilter = new MTC1TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SymbolGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1SplitContainer1)).BeginInit();
            this.c1SplitContainer1.SuspendLayout();
            this.c1SplitterPanelSymbols.SuspendLayout();
            this.c1SplitterPanelHeadlines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.HeadlineGrid)).BeginInit();
            this.browserHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtFilter)).BeginInit();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(594, 156);
            this.Ribbon.Tabs.Add(this.ribbonTabMain);
            this.Ribbon.Tabs.Add(this.ribbonTabFilter);
            this.Ribbon.Resize += new System.EventHandler(this.Ribbon_Resize);
            // 
            // ThemeController
            // 
            this.ThemeController.Theme = "(none)";
            // 
            // SymbolGrid
            // 
            this.SymbolGrid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.SymbolGrid.AllowEditing = false;
            this.SymbolGrid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.Light3D;
            this.SymbolGrid.ColumnInfo = "0,0,0,0,0,95,Columns:";
            this.SymbolGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SymbolGrid.DropMode = C1.Win.C1FlexGrid.DropModeEnum.Manual;
            this.SymbolGrid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.SymbolGrid.Location = new System.Drawing.Point(0, 0);
            this.SymbolGrid.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.SymbolGrid.MouseWheelScrollWithoutFucus = false;
            this.SymbolGrid.Name = "SymbolGrid";
            this.SymbolGrid.Rows.Count = 0;
            this.SymbolGrid.Rows.DefaultSize = 19;
            this.SymbolGrid.Rows.Fixed = 0;
            this.SymbolGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.SymbolGrid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
            this.SymbolGrid.Size = new System.Drawing.Size(30, 354);
            this.SymbolGrid.StyleInfo = resources.GetString("SymbolGrid.StyleInfo");
            this.SymbolGrid.TabIndex = 0;
            this.SymbolGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            // 
            // c1SplitContainer1
            // 
            this.c1SplitContainer1.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
            this.c1SplitContainer1.BackColor = System.Drawing.Color.FromArgb(164, 195, 235);
            this.c1SplitContainer1.CollapsingAreaColor = System.Drawing.Color.FromArgb(221, 231, 238);
            this.c1SplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.c1SplitContainer1.FixedLineColor = System.Drawing.Color.FromArgb(119, 147, 185);
            this.c1SplitContainer1.ForeColor = System.Drawing.Color.FromArgb(21, 66, 139);
            this.c1SplitContainer1.HeaderHeight = 0;
            this.c1SplitContainer1.Location = new System.Drawing.Point(0, 156);
            this.c1SplitContainer1.Name = "c1SplitContainer1";
            this.c1SplitContainer1.Panels.Add(this.c1SplitterPanelSymbols);
            this.c1SplitContainer1.Panels.Add(this.c1SplitterPanelHeadlines);
            this.c1SplitContainer1.Panels.Add(this.c1SplitterBrowser);
            this.c1SplitContainer1.Size = new System.Drawing.Size(594, 354);
            this.c1SplitContainer1.SplitterColor = System.Drawing.Color.FromArgb(119, 147, 185);
            this.c1SplitContainer1.TabIndex = 1;
            this.c1SplitContainer1.ToolTipGradient = C1.Win.C1SplitContainer.ToolTipGradient.Blue;
            // 
            // c1SplitterPanelSymbols
            // 
            this.c1SplitterPanelSymbols.Controls.Add(this.SymbolGrid);
            this.c1SplitterPanelSymbols.Dock = C1.Win.C1SplitContainer.PanelDockStyle.Left;
            this.c1SplitterPanelSymbols.KeepRelativeSize = false;
            this.c1SplitterPanelSymbols.Location = new System.Drawing.Point(0, 0);
            this.c1SplitterPanelSymbols.MinWidth = 30;
            this.c1SplitterPanelSymbols.Name = "c1SplitterPanelSymbols";
            this.c1SplitterPanelSymbols.Resizable = false;
            this.c1SplitterPanelSymbols.Size = new System.Drawing.Size(30, 354);
            this.c1SplitterPanelSymbols.SizeRatio = 5.059D;
            this.c1SplitterPanelSymbols.TabIndex = 0;
            this.c1SplitterPanelSymbols.Text = "Symbols";
            this.c1SplitterPanelSymbols.Width = 30;
            this.c1SplitterPanelSymbols.Resize += new System.EventHandler(this.c1SplitterPanelSymbols_Resize);
            // 
            // c1SplitterPanelHeadlines
            // 
            this.c1SplitterPanelHeadlines.Controls.Add(this.HeadlineGrid);
            this.c1SplitterPanelHeadlines.Controls.Add(this.panelScroll);
            this.c1SplitterPanelHeadlines.Height = 175;
            this.c1SplitterPanelHeadlines.Location = new System.Drawing.Point(31, 0);
            this.c1SplitterPanelHeadlines.Name = "c1SplitterPanelHeadlines";
            this.c1SplitterPanelHeadlines.Size = new System.Drawing.Size(563, 175);
            this.c1SplitterPanelHeadlines.TabIndex = 1;
            this.c1SplitterPanelHeadlines.Text = "Headlines";
            // 
            // HeadlineGrid
            // 
            this.HeadlineGrid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.HeadlineGrid.AllowEditing = false;
            this.HeadlineGrid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.Light3D;
            this.HeadlineGrid.ColumnInfo = "0,0,0,0,0,95,Columns:";
            this.HeadlineGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeadlineGrid.DropMode = C1.Win.C1FlexGrid.DropModeEnum.Manual;
            this.HeadlineGrid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.HeadlineGrid.Location = new System.Drawing.Point(0, 0);
            this.HeadlineGrid.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.HeadlineGrid.MouseWheelScrollWithoutFucus = false;
            this.HeadlineGrid.Name = "HeadlineGrid";
            this.HeadlineGrid.Rows.Count = 0;
            this.HeadlineGrid.Rows.DefaultSize = 19;
            this.HeadlineGrid.Rows.Fixed = 0;
            this.HeadlineGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.HeadlineGrid.ScrollOptions = C1.Win.C1FlexGrid.ScrollFlags.AlwaysVisible;
            this.HeadlineGrid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.RowRange;
            this.HeadlineGrid.Size = new System.Drawing.Size(535, 175);
            this.HeadlineGrid.StyleInfo = resources.GetString("HeadlineGrid.StyleInfo");
            this.HeadlineGrid.TabIndex = 1;
            this.HeadlineGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            this.HeadlineGrid.Resize += new System.EventHandler(this.HeadlineGrid_Resize);
            // 
            // panelScroll
            // 
            this.panelScroll.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.panelScroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelScroll.Location = new System.Drawing.Point(535, 0);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new System.Drawing.Size(28, 175);
            this.panelScroll.TabIndex = 3;
            // 
            // c1SplitterBrowser
            // 
            this.c1SplitterBrowser.Height = 175;
            this.c1SplitterBrowser.Location = new System.Drawing.Point(31, 179);
            this.c1SplitterBrowser.Name = "c1SplitterBrowser";
            this.c1SplitterBrowser.Size = new System.Drawing.Size(563, 175);
            this.c1SplitterBrowser.TabIndex = 2;
            // 
            // browserHeader
            // 
            this.browserHeader.Controls.Add(this.btForward);
            this.browserHeader.Controls.Add(this.btBack);
            this.browserHeader.Controls.Add(this.btRefresh);
            this.browserHeader.Controls.Add(this.txtURL);
            this.browserHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.browserHeader.Location = new System.Drawing.Point(0, 0);
            this.browserHeader.Name = "browserHeader";
            this.browserHeader.Size = new System.Drawing.Size(563, 24);
            this.browserHeader.TabIndex = 2;
            // 
            // btForward
            // 
            this.btForward.Enabled = false;
            this.btForward.FlatAppearance.BorderSize = 0;
            this.btForward.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btForward.Image = global::PRIRONOR.Properties.Resources.bigarrowright_white;
            this.btForward.Location = new System.Drawing.Point(30, 2);
            this.btForward.Name = "btForward";
            this.btForward.Size = new System.Drawing.Size(30, 20);
            this.btForward.TabIndex = 5;
            this.btForward.UseVisualStyleBackColor = true;
            this.btForward.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btForward_MouseClick);
            // 
            // btBack
            // 
            this.btBack.Enabled = false;
            this.btBack.FlatAppearance.BorderSize = 0;
            this.btBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btBack.Image = global::PRIRONOR.Properties.Resources.bigarrowleft_white;
            this.btBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBack.Location = new System.Drawing.Point(0, 2);
            this.btBack.Name = "btBack";
            this.btBack.Size = new System.Drawing.Size(30, 20);
            this.btBack.TabIndex = 4;
            this.btBack.UseVisualStyleBackColor = true;
            this.btBack.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btBack_MouseClick);
            // 
            // btRefresh
            // 
            this.btRefresh.FlatAppearance.BorderSize = 0;
            this.btRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefresh.Image = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.btRefresh.Location = new System.Drawing.Point(60, 2);
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(20, 20);
            this.btRefresh.TabIndex = 3;
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btRefresh_MouseClick);
            // 
            // txtURL
            // 
            this.txtURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtURL.Location = new System.Drawing.Point(86, 2);
            this.txtURL.Name = "txtURL";
            this.txtURL.ReadOnly = true;
            this.txtURL.Size = new System.Drawing.Size(476, 20);
            this.txtURL.TabIndex = 1;
            // 
            // ribbonTabMain
            // 
            this.ribbonTabMain.Groups.Add(this.ribbonGroup2);
            this.ribbonTabMain.Groups.Add(this.ribGroupReadingPane);
            this.ribbonTabMain.Groups.Add(this.ribGroupMain);
            this.ribbonTabMain.Groups.Add(this.ribbonGroup1);
            this.ribbonTabMain.Name = "ribbonTabMain";
            this.ribbonTabMain.Text = "Main";
            // 
            // ribbonGroup2
            // 
            this.ribbonGroup2.Items.Add(this.ribBtFontGrow);
            this.ribbonGroup2.Items.Add(this.ribBtFontShrink);
            this.ribbonGroup2.Name = "ribbonGroup2";
            // 
            // ribBtFontGrow
            // 
            this.ribBtFontGrow.KeyTip = "+";
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Add)));
            this.ribBtFontGrow.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribBtFontGrow.SmallImage")));
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            // 
            // ribBtFontShrink
            // 
            this.ribBtFontShrink.KeyTip = "-";
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Subtract)));
            this.ribBtFontShrink.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribBtFontShrink.SmallImage")));
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            // 
            // ribGroupReadingPane
            // 
            this.ribGroupReadingPane.Items.Add(this.ribBrowserOn);
            this.ribGroupReadingPane.Items.Add(this.ribBrowserOff);
            this.ribGroupReadingPane.Name = "ribGroupReadingPane";
            this.ribGroupReadingPane.Text = "Reading Pane";
            // 
            // ribBrowserOn
            // 
            this.ribBrowserOn.KeyTip = "S";
            this.ribBrowserOn.Name = "ribBrowserOn";
            this.ribBrowserOn.SmallImage = global::PRIRONOR.Properties.Resources.ReadPaneOSmall;
            this.ribBrowserOn.Text = "Show";
            this.ribBrowserOn.Click += new System.EventHandler(this.ribBrowserShow_Click);
            // 
            // ribBrowserOff
            // 
            this.ribBrowserOff.KeyTip = "H";
            this.ribBrowserOff.Name = "ribBrowserOff";
            this.ribBrowserOff.SmallImage = global::PRIRONOR.Properties.Resources.ReadPaneOffSmall;
            this.ribBrowserOff.Text = "Hide";
            this.ribBrowserOff.Click += new System.EventHandler(this.ribBrowserShow_Click);
            // 
            // ribGroupMain
            // 
            this.ribGroupMain.Items.Add(this.ribClearAllBulbs);
            this.ribGroupMain.Items.Add(this.ribMarkAllRead);
            this.ribGroupMain.Items.Add(this.ribRestart);
            this.ribGroupMain.Items.Add(this.ribSettings);
            this.ribGroupMain.Name = "ribGroupMain";
            // 
            // ribClearAllBulbs
            // 
            this.ribClearAllBulbs.Name = "ribClearAllBulbs";
            this.ribClearAllBulbs.Text = "Clear All Bulbs";
            this.ribClearAllBulbs.Click += new System.EventHandler(this.ribClearAllBulbs_Click);
            // 
            // ribMarkAllRead
            // 
            this.ribMarkAllRead.Name = "ribMarkAllRead";
            this.ribMarkAllRead.Text = "Mark All Read";
            this.ribMarkAllRead.Click += new System.EventHandler(this.ribMarkAllRead_Click);
            // 
            // ribRestart
            // 
            this.ribRestart.LargeImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribRestart.Name = "ribRestart";
            this.ribRestart.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribRestart.Text = "Restart News Sources";
            this.ribRestart.Click += new System.EventHandler(this.ribRestart_Click);
            // 
            // ribSettings
            // 
            this.ribSettings.KeyTip = "N";
            this.ribSettings.LargeImage = global::PRIRONOR.Properties.Resources.gearLarge;
            this.ribSettings.Name = "ribSettings";
            this.ribSettings.SmallImage = global::PRIRONOR.Properties.Resources.GearSmall16;
            this.ribSettings.Text = "News Settings";
            this.ribSettings.Click += new System.EventHandler(this.ribSettings_Click);
            // 
            // ribbonGroup1
            // 
            this.ribbonGroup1.Items.Add(this.ribBTDoubleClickToOpen);
            this.ribbonGroup1.Name = "ribbonGroup1";
            // 
            // ribBTDoubleClickToOpen
            // 
            this.ribBTDoubleClickToOpen.Name = "ribBTDoubleClickToOpen";
            this.ribBTDoubleClickToOpen.Text = "Double Click to View Headline";
            this.ribBTDoubleClickToOpen.Click += new System.EventHandler(this.ribBTDoubleClickToOpen_Click);
            // 
            // ribbonTabFilter
            // 
            this.ribbonTabFilter.Groups.Add(this.FilterGroup);
            this.ribbonTabFilter.Name = "ribbonTabFilter";
            this.ribbonTabFilter.Text = "Filter";
            // 
            // FilterGroup
            // 
            this.FilterGroup.Items.Add(this.ribCheckSymbols);
            this.FilterGroup.Items.Add(this.ribCheckHeadline);
            this.FilterGroup.Items.Add(this.ribCheckSource);
            this.FilterGroup.Items.Add(this.ribCheckBoxReplace);
            this.FilterGroup.Items.Add(this.ribHelpSymbols);
            this.FilterGroup.Items.Add(this.ribHelpHeadline);
            this.FilterGroup.Items.Add(this.ribHelpSource);
            this.FilterGroup.Items.Add(this.ribHelpBoxReplace);
            this.FilterGroup.Items.Add(this.ribTextSymbols);
            this.FilterGroup.Items.Add(this.ribTextHeadline);
            this.FilterGroup.Items.Add(this.ribTextSource);
            this.FilterGroup.Items.Add(this.ribTextBoxReplace);
            this.FilterGroup.Items.Add(this.ribTXT);
            this.FilterGroup.Items.Add(this.ribEditSymbols);
            this.FilterGroup.Items.Add(this.ribEditHeadline);
            this.FilterGroup.Items.Add(this.ribEditSource);
            this.FilterGroup.Items.Add(this.ribEditReplace);
            this.FilterGroup.Items.Add(this.ribButFilter);
            this.FilterGroup.Name = "FilterGroup";
            this.FilterGroup.Text = "Filters";
            // 
            // ribCheckSymbols
            // 
            this.ribCheckSymbols.Name = "ribCheckSymbols";
            this.ribCheckSymbols.CheckedChanged += new System.EventHandler(this.ribCheckSymbols_CheckedChanged);
            // 
            // ribCheckHeadline
            // 
            this.ribCheckHeadline.Name = "ribCheckHeadline";
            this.ribCheckHeadline.CheckedChanged += new System.EventHandler(this.ribCheckSymbols_CheckedChanged);
            // 
            // ribCheckSource
            // 
            this.ribCheckSource.Name = "ribCheckSource";
            this.ribCheckSource.CheckedChanged += new System.EventHandler(this.ribCheckSymbols_CheckedChanged);
            // 
            // ribCheckBoxReplace
            // 
            this.ribCheckBoxReplace.Name = "ribCheckBoxReplace";
            this.ribCheckBoxReplace.Visible = false;
            // 
            // ribHelpSymbols
            // 
            this.ribHelpSymbols.Error = false;
            this.ribHelpSymbols.Faded = true;
            this.ribHelpSymbols.HelpText = null;
            this.ribHelpSymbols.HideOnMouseUp = true;
            this.ribHelpSymbols.Name = "ribHelpSymbols";
            this.ribHelpSymbols.SmallImage = global::PRIRONOR.Properties.Resources.Help16trans;
            // 
            // ribHelpHeadline
            // 
            this.ribHelpHeadline.Error = false;
            this.ribHelpHeadline.Faded = true;
            this.ribHelpHeadline.HelpText = null;
            this.ribHelpHeadline.HideOnMouseUp = true;
            this.ribHelpHeadline.Name = "ribHelpHeadline";
            this.ribHelpHeadline.SmallImage = global::PRIRONOR.Properties.Resources.Help16trans;
            // 
            // ribHelpSource
            // 
            this.ribHelpSource.Error = false;
            this.ribHelpSource.Faded = true;
            this.ribHelpSource.HelpText = null;
            this.ribHelpSource.HideOnMouseUp = true;
            this.ribHelpSource.Name = "ribHelpSource";
            this.ribHelpSource.SmallImage = global::PRIRONOR.Properties.Resources.Help16trans;
            // 
            // ribHelpBoxReplace
            // 
            this.ribHelpBoxReplace.Name = "ribHelpBoxReplace";
            this.ribHelpBoxReplace.Visible = false;
            // 
            // ribTextSymbols
            // 
            this.ribTextSymbols.Label = "Symbols";
            this.ribTextSymbols.LabelWidth = 50;
            this.ribTextSymbols.MaxLength = 99999;
            this.ribTextSymbols.Name = "ribTextSymbols";
            this.ribTextSymbols.TextAreaWidth = 200;
            this.ribTextSymbols.TextChanged += new System.EventHandler(this.ribTextSymbols_TextChanged);
            // 
            // ribTextHeadline
            // 
            this.ribTextHeadline.Label = "Headline";
            this.ribTextHeadline.LabelWidth = 50;
            this.ribTextHeadline.MaxLength = 99999;
            this.ribTextHeadline.Name = "ribTextHeadline";
            this.ribTextHeadline.TextAreaWidth = 200;
            this.ribTextHeadline.TextChanged += new System.EventHandler(this.ribTextSymbols_TextChanged);
            // 
            // ribTextSource
            // 
            this.ribTextSource.Label = "Source";
            this.ribTextSource.LabelWidth = 50;
            this.ribTextSource.MaxLength = 99999;
            this.ribTextSource.Name = "ribTextSource";
            this.ribTextSource.TextAreaWidth = 200;
            this.ribTextSource.TextChanged += new System.EventHandler(this.ribTextSymbols_TextChanged);
            // 
            // ribTextBoxReplace
            // 
            this.ribTextBoxReplace.Name = "ribTextBoxReplace";
            this.ribTextBoxReplace.Visible = false;
            // 
            // ribTXT
            // 
            this.ribTXT.Label = "Text Box";
            this.ribTXT.Name = "ribTXT";
            this.ribTXT.Visible = false;
            // 
            // ribEditSymbols
            // 
            this.ribEditSymbols.Name = "ribEditSymbols";
            this.ribEditSymbols.Text = "🞃";
            this.ribEditSymbols.Click += new System.EventHandler(this.ribEditSymbols_Click);
            // 
            // ribEditHeadline
            // 
            this.ribEditHeadline.Name = "ribEditHeadline";
            this.ribEditHeadline.Text = "🞃";
            this.ribEditHeadline.Click += new System.EventHandler(this.ribEditSymbols_Click);
            // 
            // ribEditSource
            // 
            this.ribEditSource.Name = "ribEditSource";
            this.ribEditSource.Text = "🞃";
            this.ribEditSource.Click += new System.EventHandler(this.ribEditSymbols_Click);
            // 
            // ribEditReplace
            // 
            this.ribEditReplace.Name = "ribEditReplace";
            this.ribEditReplace.Text = " ";
            this.ribEditReplace.Visible = false;
            // 
            // ribButFilter
            // 
            this.ribButFilter.CanBeAddedToQat = false;
            this.ribButFilter.LargeImage = global::PRIRONOR.Properties.Resources.filter32x32blue;
            this.ribButFilter.Name = "ribButFilter";
            this.ribButFilter.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribButFilter.SmallImage")));
            this.ribButFilter.SupportedGroupSizing = C1.Win.C1Ribbon.SupportedGroupSizing.LargeImageOnly;
            this.ribButFilter.Text = "Filter";
            this.ribButFilter.TextImageRelation = C1.Win.C1Ribbon.TextImageRelation.ImageAboveText;
            this.ribButFilter.Click += new System.EventHandler(this.ribButFilter_Click);
            // 
            // txtFilter
            // 
            this.txtFilter.BackColor = System.Drawing.Color.FromArgb(234, 242, 255);
            this.txtFilter.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.txtFilter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtFilter.Location = new System.Drawing.Point(402, 74);
            this.txtFilter.Multiline = true;
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(164, 20);
            this.txtFilter.TabIndex = 2;
            this.txtFilter.Tag = null;
            this.txtFilter.TextDetached = true;
            this.txtFilter.Visible = false;
            this.txtFilter.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.txtFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFilter_KeyDown);
            this.txtFilter.Leave += new System.EventHandler(this.txtFilter_Leave);
            // 
            // NewsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 510);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.c1SplitContainer1);
            this.Name = "NewsWindow";
            this.Text = "News";
            this.Controls.SetChildIndex(this.Ribbon, 0);
            this.Controls.SetChildIndex(this.c1SplitContainer1, 0);
            this.Controls.SetChildIndex(this.txtFilter, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SymbolGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1SplitContainer1)).EndInit();
            this.c1SplitContainer1.ResumeLayout(false);
            this.c1SplitterPanelSymbols.ResumeLayout(false);
            this.c1SplitterPanelHeadlines.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.HeadlineGrid)).EndInit();
            this.browserHeader.ResumeLayout(false);
            this.browserHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtFilter)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
