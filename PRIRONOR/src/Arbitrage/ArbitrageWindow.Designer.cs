namespace PRIRONOR.Arbitrage
{
    partial class ArbitrageWindow
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArbitrageWindow));
            this.ribTabData = new C1.Win.C1Ribbon.RibbonTab();
            this.ribGrpTrade = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribToolbarAcct1 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribCmbAccount1 = new C1.Win.C1Ribbon.RibbonComboBox();
            this.ribBTAccountRefresh1 = new C1.Win.C1Ribbon.RibbonButton();
            this.ribLab11 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab12 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab13 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab14 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribToolbarAcct2 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribCmbAccount2 = new C1.Win.C1Ribbon.RibbonComboBox();
            this.ribBTAccountRefresh2 = new C1.Win.C1Ribbon.RibbonButton();
            this.ribLab21 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab22 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab23 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab24 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribToolbarAcct3 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribCmbAccount3 = new C1.Win.C1Ribbon.RibbonComboBox();
            this.ribBTAccountRefresh3 = new C1.Win.C1Ribbon.RibbonButton();
            this.ribLab31 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab32 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab33 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLab34 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribbonGroupTotals = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribTBTotals1 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribLabT11 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLabT12 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribTBTotals2 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribLabT21 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLabT22 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribTBTotals3 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribLabT31 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribLabT32 = new C1.Win.C1Ribbon.RibbonLabel();
            this.ribbonGroupSettings = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribbonToolBar1 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribCBWait = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribNumWaitSec = new C1.Win.C1Ribbon.RibbonNumericBox();
            this.ribCBAllowInceasing = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribbonToolBar2 = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribBTArbDetailWin = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBTRecordTotalsQTY = new C1.Win.C1Ribbon.RibbonButton();
            this.ribCBAllowNegative = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribGroupLayouts = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribSettingsLoad = new C1.Win.C1Ribbon.RibbonSplitButton();
            this.ribSettingsSave = new C1.Win.C1Ribbon.RibbonSplitButton();
            this.ribbonTopToolBar1 = new C1.Win.C1Ribbon.RibbonTopToolBar();
            this.ribbonBottomToolBar1 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
            this.ribbonTopToolBar2 = new C1.Win.C1Ribbon.RibbonTopToolBar();
            this.ribbonBottomToolBar2 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
            this.WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            this.labelSymbol = new System.Windows.Forms.Label();
            this.btStart = new C1.Win.C1Input.C1Button();
            this.btStop = new C1.Win.C1Input.C1Button();
            this.SiteGrid = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.PairGrid = new PRIRONOR.BaseGrid();
            this.l2Delay = new PRIRONOR.Trading.MTNumericEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.btTriple = new C1.Win.C1Input.C1Button();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.txtOrders = new System.Windows.Forms.TextBox();
            this.textQty = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSymbol = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labSite1Transfer = new System.Windows.Forms.Label();
            this.btWithdraw1 = new MTC1Button();
            this.labSite1TransferCurrency = new System.Windows.Forms.Label();
            this.labSite1ActionCurrency = new System.Windows.Forms.Label();
            this.labSite1TransferQTY = new System.Windows.Forms.Label();
            this.txtSite1EstTransferQTY = new System.Windows.Forms.TextBox();
            this.labSite1USDValue = new System.Windows.Forms.Label();
            this.labSite1BTCValue = new System.Windows.Forms.Label();
            this.txtSite1TradeQTY = new System.Windows.Forms.TextBox();
            this.labSite1QTY = new System.Windows.Forms.Label();
            this.labSite1Action = new System.Windows.Forms.Label();
            this.labSite1Name = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labSite2Transfer = new System.Windows.Forms.Label();
            this.btWithdraw2 = new MTC1Button();
            this.labSite2TransferCurrency = new System.Windows.Forms.Label();
            this.labSite2ActionCurrency = new System.Windows.Forms.Label();
            this.labSite2TransferQTY = new System.Windows.Forms.Label();
            this.txtSite2EstTransferQTY = new System.Windows.Forms.TextBox();
            this.labSite2USDValue = new System.Windows.Forms.Label();
            this.labSite2BTCValue = new System.Windows.Forms.Label();
            this.txtSite2TradeQTY = new System.Windows.Forms.TextBox();
            this.labSite2QTY = new System.Windows.Forms.Label();
            this.labSite2Action = new System.Windows.Forms.Label();
            this.labSite2Name = new System.Windows.Forms.Label();
            this.btTRADE = new MTC1Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.splitContainer = new C1.Win.C1SplitContainer.C1SplitContainer();
            this.splitterPanel1 = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.splitterPanel2 = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.panTrigger = new System.Windows.Forms.Panel();
            this.cbReloadTrigger = new C1.Win.C1Input.C1CheckBox();
            this.labAverage = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cbTriggerArmed = new C1.Win.C1Input.C1CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textTriggerPercent = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btCalcProfit = new C1.Win.C1Input.C1Button();
            this.c1Button1 = new C1.Win.C1Input.C1Button();
            this.label6 = new System.Windows.Forms.Label();
            this.txtTripleSetup = new System.Windows.Forms.TextBox();
            this.c1Button2 = new C1.Win.C1Input.C1Button();
            this.label7 = new System.Windows.Forms.Label();
            this.txtBTCQty = new System.Windows.Forms.TextBox();
            this.txtTripleSite = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.c1Button3 = new C1.Win.C1Input.C1Button();
            this.cbLimit = new C1.Win.C1Input.C1CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btStop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SiteGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PairGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.l2Delay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btTriple)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btWithdraw1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btWithdraw2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btTRADE)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.SuspendLayout();
            this.splitterPanel1.SuspendLayout();
            this.splitterPanel2.SuspendLayout();
            this.panTrigger.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbReloadTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTriggerArmed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCalcProfit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLimit)).BeginInit();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(1424, 155);
            this.Ribbon.Tabs.Add(this.ribTabData);
            // 
            // ribTabData
            // 
            this.ribTabData.Groups.Add(this.ribGrpTrade);
            this.ribTabData.Groups.Add(this.ribbonGroupTotals);
            this.ribTabData.Groups.Add(this.ribbonGroupSettings);
            this.ribTabData.Groups.Add(this.ribGroupLayouts);
            this.ribTabData.KeyTip = "M";
            this.ribTabData.Name = "ribTabData";
            this.ribTabData.Text = "Main";
            // 
            // ribGrpTrade
            // 
            this.ribGrpTrade.Items.Add(this.ribToolbarAcct1);
            this.ribGrpTrade.Items.Add(this.ribToolbarAcct2);
            this.ribGrpTrade.Items.Add(this.ribToolbarAcct3);
            this.ribGrpTrade.Name = "ribGrpTrade";
            this.ribGrpTrade.Text = "Trade Accounts                                     TOTALS:       AAA           |    BBB       |     CCC          |     DDD";
            // 
            // ribToolbarAcct1
            // 
            this.ribToolbarAcct1.Items.Add(this.ribCmbAccount1);
            this.ribToolbarAcct1.Items.Add(this.ribBTAccountRefresh1);
            this.ribToolbarAcct1.Items.Add(this.ribLab11);
            this.ribToolbarAcct1.Items.Add(this.ribLab12);
            this.ribToolbarAcct1.Items.Add(this.ribLab13);
            this.ribToolbarAcct1.Items.Add(this.ribLab14);
            this.ribToolbarAcct1.MarginBottom = 0;
            this.ribToolbarAcct1.MarginTop = 0;
            this.ribToolbarAcct1.Name = "ribToolbarAcct1";
            // 
            // ribCmbAccount1
            // 
            this.ribCmbAccount1.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
            this.ribCmbAccount1.Label = "Account 1";
            this.ribCmbAccount1.MaxDropDownItems = 17;
            this.ribCmbAccount1.Name = "ribCmbAccount1";
            this.ribCmbAccount1.TextAreaWidth = 170;
            this.ribCmbAccount1.SelectedIndexChanged += new System.EventHandler(this.ribCmbAccount_SelectedIndexChanged);
            // 
            // ribBTAccountRefresh1
            // 
            this.ribBTAccountRefresh1.Name = "ribBTAccountRefresh1";
            this.ribBTAccountRefresh1.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribBTAccountRefresh1.Click += new System.EventHandler(this.ribBTAccountRefresh_Click);
            // 
            // ribLab11
            // 
            this.ribLab11.MinTextWidth = 58;
            this.ribLab11.Name = "ribLab11";
            this.ribLab11.Text = "0";
            // 
            // ribLab12
            // 
            this.ribLab12.MinTextWidth = 58;
            this.ribLab12.Name = "ribLab12";
            this.ribLab12.Text = "0";
            // 
            // ribLab13
            // 
            this.ribLab13.MinTextWidth = 58;
            this.ribLab13.Name = "ribLab13";
            this.ribLab13.Text = "0";
            // 
            // ribLab14
            // 
            this.ribLab14.MinTextWidth = 58;
            this.ribLab14.Name = "ribLab14";
            this.ribLab14.Text = "0";
            // 
            // ribToolbarAcct2
            // 
            this.ribToolbarAcct2.Items.Add(this.ribCmbAccount2);
            this.ribToolbarAcct2.Items.Add(this.ribBTAccountRefresh2);
            this.ribToolbarAcct2.Items.Add(this.ribLab21);
            this.ribToolbarAcct2.Items.Add(this.ribLab22);
            this.ribToolbarAcct2.Items.Add(this.ribLab23);
            this.ribToolbarAcct2.Items.Add(this.ribLab24);
            this.ribToolbarAcct2.MarginBottom = 0;
            this.ribToolbarAcct2.MarginTop = 0;
            this.ribToolbarAcct2.Name = "ribToolbarAcct2";
            // 
            // ribCmbAccount2
            // 
            this.ribCmbAccount2.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
            this.ribCmbAccount2.Label = "Account 2";
            this.ribCmbAccount2.MaxDropDownItems = 17;
            this.ribCmbAccount2.Name = "ribCmbAccount2";
            this.ribCmbAccount2.TextAreaWidth = 170;
            this.ribCmbAccount2.SelectedIndexChanged += new System.EventHandler(this.ribCmbAccount_SelectedIndexChanged);
            // 
            // ribBTAccountRefresh2
            // 
            this.ribBTAccountRefresh2.Name = "ribBTAccountRefresh2";
            this.ribBTAccountRefresh2.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribBTAccountRefresh2.Click += new System.EventHandler(this.ribBTAccountRefresh_Click);
            // 
            // ribLab21
            // 
            this.ribLab21.MinTextWidth = 58;
            this.ribLab21.Name = "ribLab21";
            this.ribLab21.Text = "0";
            // 
            // ribLab22
            // 
            this.ribLab22.MinTextWidth = 58;
            this.ribLab22.Name = "ribLab22";
            this.ribLab22.Text = "0";
            // 
            // ribLab23
            // 
            this.ribLab23.MinTextWidth = 58;
            this.ribLab23.Name = "ribLab23";
            this.ribLab23.Text = "0";
            // 
            // ribLab24
            // 
            this.ribLab24.MinTextWidth = 58;
            this.ribLab24.Name = "ribLab24";
            this.ribLab24.Text = "0";
            // 
            // ribToolbarAcct3
            // 
            this.ribToolbarAcct3.Items.Add(this.ribCmbAccount3);
            this.ribToolbarAcct3.Items.Add(this.ribBTAccountRefresh3);
            this.ribToolbarAcct3.Items.Add(this.ribLab31);
            this.ribToolbarAcct3.Items.Add(this.ribLab32);
            this.ribToolbarAcct3.Items.Add(this.ribLab33);
            this.ribToolbarAcct3.Items.Add(this.ribLab34);
            this.ribToolbarAcct3.MarginBottom = 0;
            this.ribToolbarAcct3.MarginTop = 0;
            this.ribToolbarAcct3.Name = "ribToolbarAcct3";
            // 
            // ribCmbAccount3
            // 
            this.ribCmbAccount3.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
            this.ribCmbAccount3.Label = "Account 3";
            this.ribCmbAccount3.MaxDropDownItems = 17;
            this.ribCmbAccount3.Name = "ribCmbAccount3";
            this.ribCmbAccount3.TextAreaWidth = 170;
            this.ribCmbAccount3.SelectedIndexChanged += new System.EventHandler(this.ribCmbAccount_SelectedIndexChanged);
            // 
            // ribBTAccountRefresh3
            // 
            this.ribBTAccountRefresh3.Name = "ribBTAccountRefresh3";
            this.ribBTAccountRefresh3.SmallImage = global::PRIRONOR.Properties.Resources.RefreshBlue;
            this.ribBTAccountRefresh3.Click += new System.EventHandler(this.ribBTAccountRefresh_Click);
            // 
            // ribLab31
            // 
            this.ribLab31.MinTextWidth = 58;
            this.ribLab31.Name = "ribLab31";
            this.ribLab31.Text = "0";
            // 
            // ribLab32
            // 
            this.ribLab32.MinTextWidth = 58;
            this.ribLab32.Name = "ribLab32";
            this.ribLab32.Text = "0";
            // 
            // ribLab33
            // 
            this.ribLab33.MinTextWidth = 58;
            this.ribLab33.Name = "ribLab33";
            this.ribLab33.Text = "0";
            // 
            // ribLab34
            // 
            this.ribLab34.MinTextWidth = 58;
            this.ribLab34.Name = "ribLab34";
            this.ribLab34.Text = "0";
            // 
            // ribbonGroupTotals
            // 
            this.ribbonGroupTotals.Items.Add(this.ribTBTotals1);
            this.ribbonGroupTotals.Items.Add(this.ribTBTotals2);
            this.ribbonGroupTotals.Items.Add(this.ribTBTotals3);
            this.ribbonGroupTotals.Name = "ribbonGroupTotals";
            this.ribbonGroupTotals.Text = "Totals";
            // 
            // ribTBTotals1
            // 
            this.ribTBTotals1.Items.Add(this.ribLabT11);
            this.ribTBTotals1.Items.Add(this.ribLabT12);
            this.ribTBTotals1.MarginBottom = 0;
            this.ribTBTotals1.MarginTop = 0;
            this.ribTBTotals1.Name = "ribTBTotals1";
            // 
            // ribLabT11
            // 
            this.ribLabT11.MinTextWidth = 25;
            this.ribLabT11.Name = "ribLabT11";
            this.ribLabT11.Text = "0";
            // 
            // ribLabT12
            // 
            this.ribLabT12.MinTextWidth = 60;
            this.ribLabT12.Name = "ribLabT12";
            this.ribLabT12.Text = "0";
            // 
            // ribTBTotals2
            // 
            this.ribTBTotals2.Items.Add(this.ribLabT21);
            this.ribTBTotals2.Items.Add(this.ribLabT22);
            this.ribTBTotals2.MarginBottom = 0;
            this.ribTBTotals2.MarginTop = 0;
            this.ribTBTotals2.Name = "ribTBTotals2";
            // 
            // ribLabT21
            // 
            this.ribLabT21.MinTextWidth = 25;
            this.ribLabT21.Name = "ribLabT21";
            this.ribLabT21.Text = "0";
            // 
            // ribLabT22
            // 
            this.ribLabT22.MinTextWidth = 60;
            this.ribLabT22.Name = "ribLabT22";
            this.ribLabT22.Text = "0";
            // 
            // ribTBTotals3
            // 
            this.ribTBTotals3.Items.Add(this.ribLabT31);
            this.ribTBTotals3.Items.Add(this.ribLabT32);
            this.ribTBTotals3.MarginBottom = 0;
            this.ribTBTotals3.MarginTop = 0;
            this.ribTBTotals3.Name = "ribTBTotals3";
            // 
            // ribLabT31
            // 
            this.ribLabT31.MinTextWidth = 25;
            this.ribLabT31.Name = "ribLabT31";
            this.ribLabT31.Text = "0";
            // 
            // ribLabT32
            // 
            this.ribLabT32.MinTextWidth = 60;
            this.ribLabT32.Name = "ribLabT32";
            this.ribLabT32.Text = "0";
            // 
            // ribbonGroupSettings
            // 
            this.ribbonGroupSettings.Items.Add(this.ribbonToolBar1);
            this.ribbonGroupSettings.Items.Add(this.ribCBAllowInceasing);
            this.ribbonGroupSettings.Items.Add(this.ribbonToolBar2);
            this.ribbonGroupSettings.Items.Add(this.ribCBAllowNegative);
            this.ribbonGroupSettings.Name = "ribbonGroupSettings";
            this.ribbonGroupSettings.Text = "Group";
            // 
            // ribbonToolBar1
            // 
            this.ribbonToolBar1.Items.Add(this.ribCBWait);
            this.ribbonToolBar1.Items.Add(this.ribNumWaitSec);
            this.ribbonToolBar1.MarginBottom = 0;
            this.ribbonToolBar1.MarginTop = 0;
            this.ribbonToolBar1.Name = "ribbonToolBar1";
            // 
            // ribCBWait
            // 
            this.ribCBWait.Name = "ribCBWait";
            this.ribCBWait.Text = "Wait";
            // 
            // ribNumWaitSec
            // 
            this.ribNumWaitSec.Label = "Sec";
            this.ribNumWaitSec.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.ribNumWaitSec.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.ribNumWaitSec.Name = "ribNumWaitSec";
            this.ribNumWaitSec.TextAreaWidth = 21;
            this.ribNumWaitSec.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // ribCBAllowInceasing
            // 
            this.ribCBAllowInceasing.Name = "ribCBAllowInceasing";
            this.ribCBAllowInceasing.Text = "Allow Increasing";
            // 
            // ribbonToolBar2
            // 
            this.ribbonToolBar2.Items.Add(this.ribBTArbDetailWin);
            this.ribbonToolBar2.Items.Add(this.ribBTRecordTotalsQTY);
            this.ribbonToolBar2.MarginBottom = 0;
            this.ribbonToolBar2.MarginTop = 0;
            this.ribbonToolBar2.Name = "ribbonToolBar2";
            // 
            // ribBTArbDetailWin
            // 
            this.ribBTArbDetailWin.Name = "ribbonButton1";
            this.ribBTArbDetailWin.Text = "Arb Detail";
            this.ribBTArbDetailWin.Click += new System.EventHandler(this.ribBTArbDetailWin_Click);
            // 
            // ribBTRecordTotalsQTY
            // 
            this.ribBTRecordTotalsQTY.Name = "ribBTRecordTotalsQTY";
            this.ribBTRecordTotalsQTY.Text = "Record QTY";
            this.ribBTRecordTotalsQTY.Click += new System.EventHandler(this.ribBTRecordTotalsQTY_Click);
            // 
            // ribCBAllowNegative
            // 
            this.ribCBAllowNegative.Name = "ribCBAllowNegative";
            this.ribCBAllowNegative.Text = "Allow NEG";
            // 
            // ribGroupLayouts
            // 
            this.ribGroupLayouts.Items.Add(this.ribSettingsLoad);
            this.ribGroupLayouts.Items.Add(this.ribSettingsSave);
            this.ribGroupLayouts.Name = "ribGroupLayouts";
            this.ribGroupLayouts.Text = "Save / Load";
            // 
            // ribSettingsLoad
            // 
            this.ribSettingsLoad.KeyTip = "L";
            this.ribSettingsLoad.LargeImage = ((System.Drawing.Image)(resources.GetObject("ribSettingsLoad.LargeImage")));
            this.ribSettingsLoad.MaxDropDownItems = 17;
            this.ribSettingsLoad.Name = "ribSettingsLoad";
            this.ribSettingsLoad.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribSettingsLoad.SmallImage")));
            this.ribSettingsLoad.Text = "Load";
            this.ribSettingsLoad.Click += new System.EventHandler(this.ribSettingsLoad_Click);
            this.ribSettingsLoad.DropDown += new System.EventHandler(this.ribSettingsLoad_DropDown);
            // 
            // ribSettingsSave
            // 
            this.ribSettingsSave.KeyTip = "S";
            this.ribSettingsSave.LargeImage = ((System.Drawing.Image)(resources.GetObject("ribSettingsSave.LargeImage")));
            this.ribSettingsSave.MaxDropDownItems = 17;
            this.ribSettingsSave.Name = "ribSettingsSave";
            this.ribSettingsSave.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribSettingsSave.SmallImage")));
            this.ribSettingsSave.Text = "Save";
            this.ribSettingsSave.ToolTip = resources.GetString("ribSettingsSave.ToolTip");
            this.ribSettingsSave.Click += new System.EventHandler(this.ribSettingsSave_Click);
            this.ribSettingsSave.DropDown += new System.EventHandler(this.ribSettingsSave_DropDown);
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
            // WindowToolTip
            // 
            this.WindowToolTip.AutoPopDelay = 10000;
            this.WindowToolTip.Font = new System.Drawing.Font("Tahoma", 8F);
            this.WindowToolTip.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.WindowToolTip.ShowAlways = true;
            // 
            // labelSymbol
            // 
            this.labelSymbol.AutoSize = true;
            this.labelSymbol.Location = new System.Drawing.Point(234, 178);
            this.labelSymbol.Name = "labelSymbol";
            this.labelSymbol.Size = new System.Drawing.Size(41, 13);
            this.labelSymbol.TabIndex = 1;
            this.labelSymbol.Text = "Symbol";
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(227, 245);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(62, 24);
            this.btStart.TabIndex = 5;
            this.btStart.Text = "START";
            this.btStart.UseVisualStyleBackColor = true;
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(299, 245);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(57, 24);
            this.btStop.TabIndex = 6;
            this.btStop.Text = "STOP";
            this.btStop.UseVisualStyleBackColor = true;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // SiteGrid
            // 
            this.SiteGrid.AllowResizing = C1.Win.C1FlexGrid.AllowResizingEnum.None;
            this.SiteGrid.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
            this.SiteGrid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.FixedSingle;
            this.SiteGrid.ColumnInfo = "0,0,0,0,0,95,Columns:";
            this.SiteGrid.ExtendLastCol = true;
            this.SiteGrid.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
            this.SiteGrid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.SiteGrid.Location = new System.Drawing.Point(0, 156);
            this.SiteGrid.Name = "SiteGrid";
            this.SiteGrid.Rows.Count = 0;
            this.SiteGrid.Rows.DefaultSize = 19;
            this.SiteGrid.Rows.Fixed = 0;
            this.SiteGrid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
            this.SiteGrid.Size = new System.Drawing.Size(226, 111);
            this.SiteGrid.TabIndex = 7;
            this.SiteGrid.Click += new System.EventHandler(this.SiteGrid_Click);
            // 
            // PairGrid
            // 
            this.PairGrid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.PairGrid.AllowResizing = C1.Win.C1FlexGrid.AllowResizingEnum.None;
            this.PairGrid.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
            this.PairGrid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.FixedSingle;
            this.PairGrid.ColumnInfo = "0,0,0,0,0,95,Columns:";
            this.PairGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PairGrid.DrawMode = C1.Win.C1FlexGrid.DrawModeEnum.OwnerDraw;
            this.PairGrid.ExtendLastCol = true;
            this.PairGrid.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
            this.PairGrid.HighlightFullRow = true;
            this.PairGrid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.PairGrid.Location = new System.Drawing.Point(0, 0);
            this.PairGrid.MinimumSize = new System.Drawing.Size(2, 75);
            this.PairGrid.Name = "PairGrid";
            this.PairGrid.Rows.Count = 0;
            this.PairGrid.Rows.DefaultSize = 19;
            this.PairGrid.Rows.Fixed = 0;
            this.PairGrid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
            this.PairGrid.Size = new System.Drawing.Size(1424, 91);
            this.PairGrid.TabIndex = 17;
            this.PairGrid.SelChange += new System.EventHandler(this.PairGrid_SelChange);
            this.PairGrid.OwnerDrawCell += new C1.Win.C1FlexGrid.OwnerDrawCellEventHandler(this.PairGrid_OwnerDrawCell);
            this.PairGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PairGrid_MouseClick);
            this.PairGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.PairGrid_MouseDoubleClick);
            // 
            // l2Delay
            // 
            this.l2Delay.AllowNull = false;
            this.l2Delay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.l2Delay.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.l2Delay.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.l2Delay.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.l2Delay.DelayInitialEdit = false;
            this.l2Delay.ImagePadding = new System.Windows.Forms.Padding(0);
            this.l2Delay.Location = new System.Drawing.Point(275, 155);
            this.l2Delay.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.l2Delay.MinSpinIncrement = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.l2Delay.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.l2Delay.Name = "l2Delay";
            this.l2Delay.Size = new System.Drawing.Size(82, 18);
            this.l2Delay.TabIndex = 18;
            this.l2Delay.Tag = null;
            this.l2Delay.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.l2Delay.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(228, 157);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 19;
            this.label1.Text = "L2Delay";
            // 
            // btTriple
            // 
            this.btTriple.Location = new System.Drawing.Point(1064, 220);
            this.btTriple.Name = "btTriple";
            this.btTriple.Size = new System.Drawing.Size(51, 23);
            this.btTriple.TabIndex = 20;
            this.btTriple.Text = "Start";
            this.btTriple.UseVisualStyleBackColor = true;
            this.btTriple.Click += new System.EventHandler(this.btTriple_Click);
            // 
            // txtPath
            // 
            this.txtPath.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtPath.Location = new System.Drawing.Point(1121, 247);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(788, 20);
            this.txtPath.TabIndex = 21;
            // 
            // txtOrders
            // 
            this.txtOrders.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtOrders.Location = new System.Drawing.Point(1121, 224);
            this.txtOrders.Name = "txtOrders";
            this.txtOrders.Size = new System.Drawing.Size(678, 20);
            this.txtOrders.TabIndex = 24;
            // 
            // textQty
            // 
            this.textQty.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textQty.Location = new System.Drawing.Point(275, 199);
            this.textQty.Name = "textQty";
            this.textQty.Size = new System.Drawing.Size(42, 20);
            this.textQty.TabIndex = 26;
            this.textQty.Text = "20";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(252, 202);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(23, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Qty";
            // 
            // txtSymbol
            // 
            this.txtSymbol.FormattingEnabled = true;
            this.txtSymbol.Items.AddRange(new object[] {
            "#ETH.BTC",
            "#LTC.BTC",
            "#BTC.USDC"});
            this.txtSymbol.Location = new System.Drawing.Point(275, 176);
            this.txtSymbol.Name = "txtSymbol";
            this.txtSymbol.Size = new System.Drawing.Size(82, 21);
            this.txtSymbol.TabIndex = 27;
            this.txtSymbol.Text = "#ETH.BTC";
            this.txtSymbol.SelectedIndexChanged += new System.EventHandler(this.txtSymbol_TextChanged);
            this.txtSymbol.TextChanged += new System.EventHandler(this.txtSymbol_TextChanged);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.labSite1Transfer);
            this.panel1.Controls.Add(this.btWithdraw1);
            this.panel1.Controls.Add(this.labSite1TransferCurrency);
            this.panel1.Controls.Add(this.labSite1ActionCurrency);
            this.panel1.Controls.Add(this.labSite1TransferQTY);
            this.panel1.Controls.Add(this.txtSite1EstTransferQTY);
            this.panel1.Controls.Add(this.labSite1USDValue);
            this.panel1.Controls.Add(this.labSite1BTCValue);
            this.panel1.Controls.Add(this.txtSite1TradeQTY);
            this.panel1.Controls.Add(this.labSite1QTY);
            this.panel1.Controls.Add(this.labSite1Action);
            this.panel1.Controls.Add(this.labSite1Name);
            this.panel1.Location = new System.Drawing.Point(358, 162);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(182, 100);
            this.panel1.TabIndex = 28;
            // 
            // labSite1Transfer
            // 
            this.labSite1Transfer.AutoSize = true;
            this.labSite1Transfer.Location = new System.Drawing.Point(3, 78);
            this.labSite1Transfer.Name = "labSite1Transfer";
            this.labSite1Transfer.Size = new System.Drawing.Size(46, 13);
            this.labSite1Transfer.TabIndex = 35;
            this.labSite1Transfer.Text = "Transfer";
            // 
            // btWithdraw1
            // 
            this.btWithdraw1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btWithdraw1.Location = new System.Drawing.Point(108, 39);
            this.btWithdraw1.Name = "btWithdraw1";
            this.btWithdraw1.Size = new System.Drawing.Size(72, 34);
            this.btWithdraw1.TabIndex = 32;
            this.btWithdraw1.Tag = "0";
            this.btWithdraw1.Text = "Withdraw";
            this.btWithdraw1.UseVisualStyleBackColor = true;
            this.btWithdraw1.Click += new System.EventHandler(this.btWithdraw_Click);
            // 
            // labSite1TransferCurrency
            // 
            this.labSite1TransferCurrency.Location = new System.Drawing.Point(48, 78);
            this.labSite1TransferCurrency.Name = "labSite1TransferCurrency";
            this.labSite1TransferCurrency.Size = new System.Drawing.Size(30, 13);
            this.labSite1TransferCurrency.TabIndex = 11;
            this.labSite1TransferCurrency.Text = "t.Currency";
            // 
            // labSite1ActionCurrency
            // 
            this.labSite1ActionCurrency.Location = new System.Drawing.Point(44, 19);
            this.labSite1ActionCurrency.Name = "labSite1ActionCurrency";
            this.labSite1ActionCurrency.Size = new System.Drawing.Size(35, 13);
            this.labSite1ActionCurrency.TabIndex = 10;
            this.labSite1ActionCurrency.Text = "a.Currency";
            // 
            // labSite1TransferQTY
            // 
            this.labSite1TransferQTY.AutoSize = true;
            this.labSite1TransferQTY.Location = new System.Drawing.Point(76, 78);
            this.labSite1TransferQTY.Name = "labSite1TransferQTY";
            this.labSite1TransferQTY.Size = new System.Drawing.Size(32, 13);
            this.labSite1TransferQTY.TabIndex = 8;
            this.labSite1TransferQTY.Text = "QTY:";
            // 
            // txtSite1EstTransferQTY
            // 
            this.txtSite1EstTransferQTY.Location = new System.Drawing.Point(108, 75);
            this.txtSite1EstTransferQTY.Name = "txtSite1EstTransferQTY";
            this.txtSite1EstTransferQTY.Size = new System.Drawing.Size(72, 20);
            this.txtSite1EstTransferQTY.TabIndex = 7;
            // 
            // labSite1USDValue
            // 
            this.labSite1USDValue.AutoSize = true;
            this.labSite1USDValue.Location = new System.Drawing.Point(3, 57);
            this.labSite1USDValue.Name = "labSite1USDValue";
            this.labSite1USDValue.Size = new System.Drawing.Size(33, 13);
            this.labSite1USDValue.TabIndex = 5;
            this.labSite1USDValue.Text = "USD:";
            // 
            // labSite1BTCValue
            // 
            this.labSite1BTCValue.AutoSize = true;
            this.labSite1BTCValue.Location = new System.Drawing.Point(3, 38);
            this.labSite1BTCValue.Name = "labSite1BTCValue";
            this.labSite1BTCValue.Size = new System.Drawing.Size(34, 13);
            this.labSite1BTCValue.TabIndex = 4;
            this.labSite1BTCValue.Text = "BTC: ";
            // 
            // txtSite1TradeQTY
            // 
            this.txtSite1TradeQTY.Location = new System.Drawing.Point(108, 17);
            this.txtSite1TradeQTY.Name = "txtSite1TradeQTY";
            this.txtSite1TradeQTY.Size = new System.Drawing.Size(72, 20);
            this.txtSite1TradeQTY.TabIndex = 3;
            this.txtSite1TradeQTY.TextChanged += new System.EventHandler(this.txtSite1TradeQTY_TextChanged);
            // 
            // labSite1QTY
            // 
            this.labSite1QTY.AutoSize = true;
            this.labSite1QTY.Location = new System.Drawing.Point(76, 20);
            this.labSite1QTY.Name = "labSite1QTY";
            this.labSite1QTY.Size = new System.Drawing.Size(32, 13);
            this.labSite1QTY.TabIndex = 2;
            this.labSite1QTY.Text = "QTY:";
            // 
            // labSite1Action
            // 
            this.labSite1Action.AutoSize = true;
            this.labSite1Action.Location = new System.Drawing.Point(3, 19);
            this.labSite1Action.Name = "labSite1Action";
            this.labSite1Action.Size = new System.Drawing.Size(37, 13);
            this.labSite1Action.TabIndex = 1;
            this.labSite1Action.Text = "Action";
            // 
            // labSite1Name
            // 
            this.labSite1Name.AutoSize = true;
            this.labSite1Name.Location = new System.Drawing.Point(3, 2);
            this.labSite1Name.Name = "labSite1Name";
            this.labSite1Name.Size = new System.Drawing.Size(31, 13);
            this.labSite1Name.TabIndex = 0;
            this.labSite1Name.Text = "Site1";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.labSite2Transfer);
            this.panel2.Controls.Add(this.btWithdraw2);
            this.panel2.Controls.Add(this.labSite2TransferCurrency);
            this.panel2.Controls.Add(this.labSite2ActionCurrency);
            this.panel2.Controls.Add(this.labSite2TransferQTY);
            this.panel2.Controls.Add(this.txtSite2EstTransferQTY);
            this.panel2.Controls.Add(this.labSite2USDValue);
            this.panel2.Controls.Add(this.labSite2BTCValue);
            this.panel2.Controls.Add(this.txtSite2TradeQTY);
            this.panel2.Controls.Add(this.labSite2QTY);
            this.panel2.Controls.Add(this.labSite2Action);
            this.panel2.Controls.Add(this.labSite2Name);
            this.panel2.Location = new System.Drawing.Point(601, 162);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(181, 100);
            this.panel2.TabIndex = 28;
            // 
            // labSite2Transfer
            // 
            this.labSite2Transfer.AutoSize = true;
            this.labSite2Transfer.Location = new System.Drawing.Point(4, 78);
            this.labSite2Transfer.Name = "labSite2Transfer";
            this.labSite2Transfer.Size = new System.Drawing.Size(46, 13);
            this.labSite2Transfer.TabIndex = 34;
            this.labSite2Transfer.Text = "Transfer";
            // 
            // btWithdraw2
            // 
            this.btWithdraw2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btWithdraw2.Location = new System.Drawing.Point(108, 39);
            this.btWithdraw2.Name = "btWithdraw2";
            this.btWithdraw2.Size = new System.Drawing.Size(71, 34);
            this.btWithdraw2.TabIndex = 33;
            this.btWithdraw2.Tag = "1";
            this.btWithdraw2.Text = "Withdraw";
            this.btWithdraw2.UseVisualStyleBackColor = true;
            this.btWithdraw2.Click += new System.EventHandler(this.btWithdraw_Click);
            // 
            // labSite2TransferCurrency
            // 
            this.labSite2TransferCurrency.Location = new System.Drawing.Point(48, 78);
            this.labSite2TransferCurrency.Name = "labSite2TransferCurrency";
            this.labSite2TransferCurrency.Size = new System.Drawing.Size(30, 13);
            this.labSite2TransferCurrency.TabIndex = 11;
            this.labSite2TransferCurrency.Text = "t.Currency";
            // 
            // labSite2ActionCurrency
            // 
            this.labSite2ActionCurrency.Location = new System.Drawing.Point(44, 19);
            this.labSite2ActionCurrency.Name = "labSite2ActionCurrency";
            this.labSite2ActionCurrency.Size = new System.Drawing.Size(35, 13);
            this.labSite2ActionCurrency.TabIndex = 10;
            this.labSite2ActionCurrency.Text = "a.Currency";
            // 
            // labSite2TransferQTY
            // 
            this.labSite2TransferQTY.AutoSize = true;
            this.labSite2TransferQTY.Location = new System.Drawing.Point(76, 78);
            this.labSite2TransferQTY.Name = "labSite2TransferQTY";
            this.labSite2TransferQTY.Size = new System.Drawing.Size(32, 13);
            this.labSite2TransferQTY.TabIndex = 8;
            this.labSite2TransferQTY.Text = "QTY:";
            // 
            // txtSite2EstTransferQTY
            // 
            this.txtSite2EstTransferQTY.Location = new System.Drawing.Point(108, 75);
            this.txtSite2EstTransferQTY.Name = "txtSite2EstTransferQTY";
            this.txtSite2EstTransferQTY.Size = new System.Drawing.Size(71, 20);
            this.txtSite2EstTransferQTY.TabIndex = 7;
            // 
            // labSite2USDValue
            // 
            this.labSite2USDValue.AutoSize = true;
            this.labSite2USDValue.Location = new System.Drawing.Point(3, 57);
            this.labSite2USDValue.Name = "labSite2USDValue";
            this.labSite2USDValue.Size = new System.Drawing.Size(33, 13);
            this.labSite2USDValue.TabIndex = 5;
            this.labSite2USDValue.Text = "USD:";
            // 
            // labSite2BTCValue
            // 
            this.labSite2BTCValue.AutoSize = true;
            this.labSite2BTCValue.Location = new System.Drawing.Point(3, 38);
            this.labSite2BTCValue.Name = "labSite2BTCValue";
            this.labSite2BTCValue.Size = new System.Drawing.Size(34, 13);
            this.labSite2BTCValue.TabIndex = 4;
            this.labSite2BTCValue.Text = "BTC: ";
            // 
            // txtSite2TradeQTY
            // 
            this.txtSite2TradeQTY.Location = new System.Drawing.Point(108, 17);
            this.txtSite2TradeQTY.Name = "txtSite2TradeQTY";
            this.txtSite2TradeQTY.Size = new System.Drawing.Size(71, 20);
            this.txtSite2TradeQTY.TabIndex = 3;
            this.txtSite2TradeQTY.TextChanged += new System.EventHandler(this.txtSite1TradeQTY_TextChanged);
            // 
            // labSite2QTY
            // 
            this.labSite2QTY.AutoSize = true;
            this.labSite2QTY.Location = new System.Drawing.Point(76, 20);
            this.labSite2QTY.Name = "labSite2QTY";
            this.labSite2QTY.Size = new System.Drawing.Size(32, 13);
            this.labSite2QTY.TabIndex = 2;
            this.labSite2QTY.Text = "QTY:";
            // 
            // labSite2Action
            // 
            this.labSite2Action.AutoSize = true;
            this.labSite2Action.Location = new System.Drawing.Point(3, 19);
            this.labSite2Action.Name = "labSite2Action";
            this.labSite2Action.Size = new System.Drawing.Size(37, 13);
            this.labSite2Action.TabIndex = 1;
            this.labSite2Action.Text = "Action";
            // 
            // labSite2Name
            // 
            this.labSite2Name.AutoSize = true;
            this.labSite2Name.Location = new System.Drawing.Point(3, 2);
            this.labSite2Name.Name = "labSite2Name";
            this.labSite2Name.Size = new System.Drawing.Size(31, 13);
            this.labSite2Name.TabIndex = 0;
            this.labSite2Name.Text = "Site2";
            // 
            // btTRADE
            // 
            this.btTRADE.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btTRADE.Location = new System.Drawing.Point(541, 210);
            this.btTRADE.Name = "btTRADE";
            this.btTRADE.Size = new System.Drawing.Size(59, 61);
            this.btTRADE.TabIndex = 29;
            this.btTRADE.Text = "SEND TRADES";
            this.btTRADE.UseVisualStyleBackColor = true;
            this.btTRADE.Click += new System.EventHandler(this.btTRADE_Click);
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(0, 0);
            this.txtLog.MinimumSize = new System.Drawing.Size(4, 50);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(1424, 170);
            this.txtLog.TabIndex = 30;
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
            this.splitContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(195)))), ((int)(((byte)(235)))));
            this.splitContainer.CollapsingAreaColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(238)))));
            this.splitContainer.FixedLineColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
            this.splitContainer.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(139)))));
            this.splitContainer.Location = new System.Drawing.Point(0, 273);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panels.Add(this.splitterPanel1);
            this.splitContainer.Panels.Add(this.splitterPanel2);
            this.splitContainer.Size = new System.Drawing.Size(1424, 265);
            this.splitContainer.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
            this.splitContainer.TabIndex = 31;
            this.splitContainer.ToolTipGradient = C1.Win.C1SplitContainer.ToolTipGradient.Green;
            this.splitContainer.SplitterMoved += this.splitContainer_SplitterMoved;
            // 
            // splitterPanel1
            // 
            this.splitterPanel1.Controls.Add(this.PairGrid);
            this.splitterPanel1.Height = 91;
            this.splitterPanel1.Location = new System.Drawing.Point(0, 0);
            this.splitterPanel1.MinHeight = 75;
            this.splitterPanel1.Name = "splitterPanel1";
            this.splitterPanel1.Size = new System.Drawing.Size(1424, 91);
            this.splitterPanel1.SizeRatio = 34.866D;
            this.splitterPanel1.TabIndex = 0;
            // 
            // splitterPanel2
            // 
            this.splitterPanel2.Controls.Add(this.txtLog);
            this.splitterPanel2.Height = 170;
            this.splitterPanel2.Location = new System.Drawing.Point(0, 95);
            this.splitterPanel2.Name = "splitterPanel2";
            this.splitterPanel2.Size = new System.Drawing.Size(1424, 170);
            this.splitterPanel2.TabIndex = 1;
            // 
            // panTrigger
            // 
            this.panTrigger.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panTrigger.Controls.Add(this.cbReloadTrigger);
            this.panTrigger.Controls.Add(this.labAverage);
            this.panTrigger.Controls.Add(this.label5);
            this.panTrigger.Controls.Add(this.cbTriggerArmed);
            this.panTrigger.Controls.Add(this.label4);
            this.panTrigger.Controls.Add(this.textTriggerPercent);
            this.panTrigger.Controls.Add(this.label3);
            this.panTrigger.Location = new System.Drawing.Point(782, 162);
            this.panTrigger.Name = "panTrigger";
            this.panTrigger.Size = new System.Drawing.Size(127, 78);
            this.panTrigger.TabIndex = 32;
            // 
            // cbReloadTrigger
            // 
            this.cbReloadTrigger.BackColor = System.Drawing.Color.Transparent;
            this.cbReloadTrigger.BorderColor = System.Drawing.Color.Transparent;
            this.cbReloadTrigger.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbReloadTrigger.ForeColor = System.Drawing.Color.Black;
            this.cbReloadTrigger.Location = new System.Drawing.Point(51, 0);
            this.cbReloadTrigger.Name = "cbReloadTrigger";
            this.cbReloadTrigger.Padding = new System.Windows.Forms.Padding(1);
            this.cbReloadTrigger.Size = new System.Drawing.Size(73, 17);
            this.cbReloadTrigger.TabIndex = 44;
            this.cbReloadTrigger.Text = "RELOAD";
            this.cbReloadTrigger.UseVisualStyleBackColor = true;
            this.cbReloadTrigger.Value = false;
            // 
            // labAverage
            // 
            this.labAverage.AutoSize = true;
            this.labAverage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labAverage.ForeColor = System.Drawing.Color.White;
            this.labAverage.Location = new System.Drawing.Point(71, 54);
            this.labAverage.Name = "labAverage";
            this.labAverage.Size = new System.Drawing.Size(21, 20);
            this.labAverage.TabIndex = 12;
            this.labAverage.Text = "--";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(-2, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 20);
            this.label5.TabIndex = 11;
            this.label5.Text = "Average";
            // 
            // cbTriggerArmed
            // 
            this.cbTriggerArmed.BackColor = System.Drawing.Color.Transparent;
            this.cbTriggerArmed.BorderColor = System.Drawing.Color.Transparent;
            this.cbTriggerArmed.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbTriggerArmed.ForeColor = System.Drawing.Color.Black;
            this.cbTriggerArmed.Location = new System.Drawing.Point(1, 0);
            this.cbTriggerArmed.Name = "cbTriggerArmed";
            this.cbTriggerArmed.Padding = new System.Windows.Forms.Padding(1);
            this.cbTriggerArmed.Size = new System.Drawing.Size(53, 17);
            this.cbTriggerArmed.TabIndex = 10;
            this.cbTriggerArmed.Text = "ARM";
            this.cbTriggerArmed.UseVisualStyleBackColor = true;
            this.cbTriggerArmed.Value = false;
            this.cbTriggerArmed.CheckedChanged += new System.EventHandler(this.cbTriggerArmed_Changed);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(112, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(15, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "%";
            // 
            // textTriggerPercent
            // 
            this.textTriggerPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textTriggerPercent.Location = new System.Drawing.Point(65, 19);
            this.textTriggerPercent.Name = "textTriggerPercent";
            this.textTriggerPercent.Size = new System.Drawing.Size(46, 26);
            this.textTriggerPercent.TabIndex = 5;
            this.textTriggerPercent.Text = "0.5";
            this.textTriggerPercent.TextChanged += new System.EventHandler(this.textTriggerPercent_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Arb reaches:";
            // 
            // btCalcProfit
            // 
            this.btCalcProfit.Location = new System.Drawing.Point(541, 155);
            this.btCalcProfit.Name = "btCalcProfit";
            this.btCalcProfit.Size = new System.Drawing.Size(59, 52);
            this.btCalcProfit.TabIndex = 33;
            this.btCalcProfit.Text = "CALC PROFIT";
            this.btCalcProfit.UseVisualStyleBackColor = true;
            this.btCalcProfit.Click += new System.EventHandler(this.btCalcProfit_Click);
            // 
            // c1Button1
            // 
            this.c1Button1.Location = new System.Drawing.Point(782, 242);
            this.c1Button1.Name = "c1Button1";
            this.c1Button1.Size = new System.Drawing.Size(73, 27);
            this.c1Button1.TabIndex = 34;
            this.c1Button1.Text = "Record Pair Balances";
            this.c1Button1.UseVisualStyleBackColor = true;
            this.c1Button1.Click += new System.EventHandler(this.c1Button1_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(1075, 190);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 13);
            this.label6.TabIndex = 35;
            this.label6.Text = "Setup";
            // 
            // txtTripleSetup
            // 
            this.txtTripleSetup.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtTripleSetup.Location = new System.Drawing.Point(1121, 182);
            this.txtTripleSetup.Multiline = true;
            this.txtTripleSetup.Name = "txtTripleSetup";
            this.txtTripleSetup.Size = new System.Drawing.Size(317, 39);
            this.txtTripleSetup.TabIndex = 36;
            this.txtTripleSetup.Text = "#XRB.BTC #ETH.XRB #ETH.BTC \r\nBTC XRB ETH";
            // 
            // c1Button2
            // 
            this.c1Button2.Location = new System.Drawing.Point(1064, 245);
            this.c1Button2.Name = "c1Button2";
            this.c1Button2.Size = new System.Drawing.Size(51, 23);
            this.c1Button2.TabIndex = 37;
            this.c1Button2.Text = "Stop";
            this.c1Button2.UseVisualStyleBackColor = true;
            this.c1Button2.Click += new System.EventHandler(this.c1Button2_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(1242, 163);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(47, 13);
            this.label7.TabIndex = 38;
            this.label7.Text = "BTC Qty";
            // 
            // txtBTCQty
            // 
            this.txtBTCQty.Location = new System.Drawing.Point(1295, 160);
            this.txtBTCQty.Name = "txtBTCQty";
            this.txtBTCQty.Size = new System.Drawing.Size(74, 20);
            this.txtBTCQty.TabIndex = 39;
            this.txtBTCQty.Text = "0.3";
            // 
            // txtTripleSite
            // 
            this.txtTripleSite.Location = new System.Drawing.Point(1121, 160);
            this.txtTripleSite.Name = "txtTripleSite";
            this.txtTripleSite.Size = new System.Drawing.Size(115, 20);
            this.txtTripleSite.TabIndex = 41;
            this.txtTripleSite.Text = "BITGRAILSNAP";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(1092, 163);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(25, 13);
            this.label8.TabIndex = 40;
            this.label8.Text = "Site";
            // 
            // c1Button3
            // 
            this.c1Button3.Location = new System.Drawing.Point(854, 242);
            this.c1Button3.Name = "c1Button3";
            this.c1Button3.Size = new System.Drawing.Size(82, 27);
            this.c1Button3.TabIndex = 42;
            this.c1Button3.Text = "Compare Pair Balances";
            this.c1Button3.UseVisualStyleBackColor = true;
            this.c1Button3.Click += new System.EventHandler(this.c1Button3_Click);
            // 
            // cbLimit
            // 
            this.cbLimit.BackColor = System.Drawing.Color.Transparent;
            this.cbLimit.BorderColor = System.Drawing.Color.Transparent;
            this.cbLimit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbLimit.ForeColor = System.Drawing.Color.Black;
            this.cbLimit.Location = new System.Drawing.Point(274, 223);
            this.cbLimit.Name = "cbLimit";
            this.cbLimit.Padding = new System.Windows.Forms.Padding(1);
            this.cbLimit.Size = new System.Drawing.Size(52, 17);
            this.cbLimit.TabIndex = 43;
            this.cbLimit.Text = "Limit";
            this.cbLimit.UseVisualStyleBackColor = true;
            this.cbLimit.Value = false;
            // 
            // ArbitrageWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1424, 538);
            this.Controls.Add(this.c1Button3);
            this.Controls.Add(this.txtTripleSite);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtBTCQty);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.c1Button2);
            this.Controls.Add(this.txtTripleSetup);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.c1Button1);
            this.Controls.Add(this.btCalcProfit);
            this.Controls.Add(this.panTrigger);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.btTRADE);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtSymbol);
            this.Controls.Add(this.textQty);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtOrders);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.btTriple);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.l2Delay);
            this.Controls.Add(this.SiteGrid);
            this.Controls.Add(this.btStop);
            this.Controls.Add(this.btStart);
            this.Controls.Add(this.labelSymbol);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.cbLimit);
            this.DoubleBuffered = true;
            this.Name = "ArbitrageWindow";
            this.Text = "OptionRiskWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ArbitrageWindow_FormClosing);
            this.Controls.SetChildIndex(this.cbLimit, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.labelSymbol, 0);
            this.Controls.SetChildIndex(this.btStart, 0);
            this.Controls.SetChildIndex(this.btStop, 0);
            this.Controls.SetChildIndex(this.SiteGrid, 0);
            this.Controls.SetChildIndex(this.l2Delay, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.btTriple, 0);
            this.Controls.SetChildIndex(this.txtPath, 0);
            this.Controls.SetChildIndex(this.txtOrders, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.textQty, 0);
            this.Controls.SetChildIndex(this.txtSymbol, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.btTRADE, 0);
            this.Controls.SetChildIndex(this.splitContainer, 0);
            this.Controls.SetChildIndex(this.panTrigger, 0);
            this.Controls.SetChildIndex(this.btCalcProfit, 0);
            this.Controls.SetChildIndex(this.c1Button1, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.txtTripleSetup, 0);
            this.Controls.SetChildIndex(this.c1Button2, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.txtBTCQty, 0);
            this.Controls.SetChildIndex(this.label8, 0);
            this.Controls.SetChildIndex(this.txtTripleSite, 0);
            this.Controls.SetChildIndex(this.c1Button3, 0);
            this.Controls.SetChildIndex(this.Ribbon, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btStop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SiteGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PairGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.l2Delay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btTriple)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btWithdraw1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btWithdraw2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btTRADE)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.splitterPanel1.ResumeLayout(false);
            this.splitterPanel2.ResumeLayout(false);
            this.splitterPanel2.PerformLayout();
            this.panTrigger.ResumeLayout(false);
            this.panTrigger.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbReloadTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTriggerArmed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCalcProfit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Button3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLimit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private C1.Win.C1Ribbon.RibbonGroup ribbonGroup4;
        private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar4;
        private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar5;
        private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar6;
        private C1.Win.C1FlexGrid.C1FlexGrid ExchangeGrid;
    }
}
