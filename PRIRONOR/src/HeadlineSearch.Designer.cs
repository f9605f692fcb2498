using C1.Win.C1Input;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Runtime.CompilerServices;

namespace PRIRONOR
{
    public partial class HeadlineSearch : MTContentWindow
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRIRONOR.HeadlineSearch));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbPriceUnder = new PRIRONOR.RegWin.MTThemedComboBox();
            this.numMaxPrice1 = new PRIRONOR.Trading.MTNumericEdit();
            this.labelMaxPrice1 = new C1.Win.C1Input.C1Label();
            this.cmbURL1 = new PRIRONOR.RegWin.MTThemedComboBox();
            this.dateMinDate1 = new C1.Win.Calendar.C1DateEdit();
            this.numMaxPages1 = new PRIRONOR.Trading.MTNumericEdit();
            this.txtSearch1 = new System.Windows.Forms.TextBox();
            this.btRun1 = new System.Windows.Forms.Button();
            this.labelScanner1URL1 = new C1.Win.C1Input.C1Label();
            this.labelMaxSymbols1 = new C1.Win.C1Input.C1Label();
            this.labelMinDate1 = new C1.Win.C1Input.C1Label();
            this.labelSearch1 = new C1.Win.C1Input.C1Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Tabs = new C1.Win.C1Command.C1DockingTab();
            this.tabPageFinViz = new C1.Win.C1Command.C1DockingTabPage();
            this.tabPageDocohNEWS = new C1.Win.C1Command.C1DockingTabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtLoginPassword2 = new C1.Win.C1Input.C1TextBox();
            this.txtLoginID2 = new C1.Win.C1Input.C1TextBox();
            this.labelPassword2 = new C1.Win.C1Input.C1Label();
            this.labelUsername2 = new C1.Win.C1Input.C1Label();
            this.numMaxPrice2 = new PRIRONOR.Trading.MTNumericEdit();
            this.labelMaxPrice2 = new C1.Win.C1Input.C1Label();
            this.txtSearch2 = new System.Windows.Forms.TextBox();
            this.labelSearch2 = new C1.Win.C1Input.C1Label();
            this.cmbURL2 = new PRIRONOR.RegWin.MTThemedComboBox();
            this.dateMinDate2 = new C1.Win.Calendar.C1DateEdit();
            this.numMaxPages2 = new PRIRONOR.Trading.MTNumericEdit();
            this.btRun2 = new System.Windows.Forms.Button();
            this.labelScanner1URL2 = new C1.Win.C1Input.C1Label();
            this.labelMaxPages2 = new C1.Win.C1Input.C1Label();
            this.labMinDate2 = new C1.Win.C1Input.C1Label();
            this.tabPageDocohFILINGS = new C1.Win.C1Command.C1DockingTabPage();
            this.splitResults = new C1.Win.C1SplitContainer.C1SplitContainer();
            this.splitResultsRaw = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.txtResults = new System.Windows.Forms.TextBox();
            this.splitResultsSymbols = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.GridSymbols = new BaseGrid();
            this.splitResultsBrowser = new C1.Win.C1SplitContainer.C1SplitterPanel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.numScrollUnits = new PRIRONOR.Trading.MTNumericEdit();
            this.txtLoginPassword4 = new C1.Win.C1Input.C1TextBox();
            this.txtLoginID4 = new C1.Win.C1Input.C1TextBox();
            this.labelPassword4 = new C1.Win.C1Input.C1Label();
            this.labelUsername4 = new C1.Win.C1Input.C1Label();
            this.numMaxPrice4 = new PRIRONOR.Trading.MTNumericEdit();
            this.labelMaxPrice4 = new C1.Win.C1Input.C1Label();
            this.txtSearch4 = new System.Windows.Forms.TextBox();
            this.labelSearch4 = new C1.Win.C1Input.C1Label();
            this.cmbURL4 = new PRIRONOR.RegWin.MTThemedComboBox();
            this.dateMinDate4 = new C1.Win.Calendar.C1DateEdit();
            this.numMaxPages4 = new PRIRONOR.Trading.MTNumericEdit();
            this.btRun4 = new System.Windows.Forms.Button();
            this.labelScannerURL4 = new C1.Win.C1Input.C1Label();
            this.labelMaxPages4 = new C1.Win.C1Input.C1Label();
            this.labelMinDate4 = new C1.Win.C1Input.C1Label();
            this.btBrowserResultsOnRight = new PRIRONOR.RegWin.C1VisualCheckBox();
            this.tabPageSymbolDL = new C1.Win.C1Command.C1DockingTabPage();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.numMinPrice3 = new PRIRONOR.Trading.MTNumericEdit();
            this.cmbTargetPort = new PRIRONOR.RegWin.MTThemedComboBox();
            this.txtLoginPassword3 = new C1.Win.C1Input.C1TextBox();
            this.txtLoginID3 = new C1.Win.C1Input.C1TextBox();
            this.numMaxPrice3 = new PRIRONOR.Trading.MTNumericEdit();
            this.cbAMEX3 = new C1.Win.C1Input.C1CheckBox();
            this.cbNYSE3 = new C1.Win.C1Input.C1CheckBox();
            this.cbNASDAQ3 = new C1.Win.C1Input.C1CheckBox();
            this.labelMaxSymbols3 = new C1.Win.C1Input.C1Label();
            this.numMaxSymbols3 = new PRIRONOR.Trading.MTNumericEdit();
            this.btRun3 = new System.Windows.Forms.Button();
            this.labelPrice3 = new C1.Win.C1Input.C1Label();
            this.labelSendToPort3 = new C1.Win.C1Input.C1Label();
            this.labelPassword3 = new C1.Win.C1Input.C1Label();
            this.labelUsername3 = new C1.Win.C1Input.C1Label();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbPriceUnder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScanner1URL1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxSymbols1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMinDate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Tabs)).BeginInit();
            this.Tabs.SuspendLayout();
            this.tabPageFinViz.SuspendLayout();
            this.tabPageDocohNEWS.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScanner1URL2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPages2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labMinDate2)).BeginInit();
            this.tabPageDocohFILINGS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitResults)).BeginInit();
            this.splitResults.SuspendLayout();
            this.splitResultsRaw.SuspendLayout();
            this.splitResultsSymbols.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridSymbols)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numScrollUnits)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScannerURL4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPages4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMinDate4)).BeginInit();
            this.tabPageSymbolDL.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinPrice3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTargetPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAMEX3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbNYSE3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbNASDAQ3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxSymbols3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxSymbols3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPrice3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSendToPort3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername3)).BeginInit();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(755, 50);
            this.ThemeController.SetTheme(this.Ribbon, "(default)");
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Location = new System.Drawing.Point(0, 55);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(753, 275);
            this.textBox1.TabIndex = 12;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmbPriceUnder);
            this.panel1.Controls.Add(this.numMaxPrice1);
            this.panel1.Controls.Add(this.labelMaxPrice1);
            this.panel1.Controls.Add(this.cmbURL1);
            this.panel1.Controls.Add(this.dateMinDate1);
            this.panel1.Controls.Add(this.numMaxPages1);
            this.panel1.Controls.Add(this.txtSearch1);
            this.panel1.Controls.Add(this.btRun1);
            this.panel1.Controls.Add(this.labelScanner1URL1);
            this.panel1.Controls.Add(this.labelMaxSymbols1);
            this.panel1.Controls.Add(this.labelMinDate1);
            this.panel1.Controls.Add(this.labelSearch1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(753, 55);
            this.panel1.TabIndex = 42;
            // 
            // cmbPriceUnder
            // 
            this.cmbPriceUnder.AllowSort = false;
            this.cmbPriceUnder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbPriceUnder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbPriceUnder.Caption = "";
            this.cmbPriceUnder.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbPriceUnder.ColumnHeaders = false;
            this.cmbPriceUnder.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbPriceUnder.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbPriceUnder.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmbPriceUnder.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbPriceUnder.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbPriceUnder.ExtendRightColumn = true;
            this.cmbPriceUnder.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbPriceUnder.Images"))));
            this.cmbPriceUnder.Location = new System.Drawing.Point(602, 7);
            this.cmbPriceUnder.MatchEntryTimeout = ((long)(2000));
            this.cmbPriceUnder.MaxDropDownItems = ((short)(15));
            this.cmbPriceUnder.MaxLength = 32767;
            this.cmbPriceUnder.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbPriceUnder.Name = "cmbPriceUnder";
            this.cmbPriceUnder.RowDivider.Style = C1.Win.C1List.LineStyleEnum.Single;
            this.cmbPriceUnder.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbPriceUnder.Size = new System.Drawing.Size(88, 19);
            this.cmbPriceUnder.TabIndex = 82;
            this.ThemeController.SetTheme(this.cmbPriceUnder, "(default)");
            this.cmbPriceUnder.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
            this.cmbPriceUnder.PropBag = resources.GetString("cmbPriceUnder.PropBag");
            // 
            // numMaxPrice1
            // 
            this.numMaxPrice1.AllowNull = false;
            this.numMaxPrice1.AllowTradeQtyShortcuts = false;
            this.numMaxPrice1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPrice1.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPrice1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPrice1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPrice1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice1.DelayInitialEdit = false;
            this.numMaxPrice1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPrice1.Location = new System.Drawing.Point(62, 32);
            this.numMaxPrice1.MaxValue = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numMaxPrice1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice1.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice1.Name = "numMaxPrice1";
            this.numMaxPrice1.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPrice1.RestrictToSpinValues = false;
            this.numMaxPrice1.Size = new System.Drawing.Size(59, 18);
            this.numMaxPrice1.TabIndex = 80;
            this.numMaxPrice1.Tag = null;
            this.numMaxPrice1.Value = new decimal(new int[] {
            500,
            0,
            0,
            131072});
            this.numMaxPrice1.Visible = false;
            this.numMaxPrice1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPrice1.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice1.TextChanged += new System.EventHandler(this.numMaxPrice_TextChanged);
            // 
            // labelMaxPrice1
            // 
            this.labelMaxPrice1.AutoSize = true;
            this.labelMaxPrice1.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxPrice1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxPrice1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxPrice1.ForeColor = System.Drawing.Color.Black;
            this.labelMaxPrice1.Location = new System.Drawing.Point(5, 35);
            this.labelMaxPrice1.Name = "labelMaxPrice1";
            this.labelMaxPrice1.Size = new System.Drawing.Size(57, 13);
            this.labelMaxPrice1.TabIndex = 81;
            this.labelMaxPrice1.Tag = null;
            this.labelMaxPrice1.Text = "Max Price:";
            this.labelMaxPrice1.TextDetached = true;
            this.labelMaxPrice1.Visible = false;
            // 
            // cmbURL1
            // 
            this.cmbURL1.AllowSort = false;
            this.cmbURL1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbURL1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbURL1.Caption = "";
            this.cmbURL1.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbURL1.ColumnHeaders = false;
            this.cmbURL1.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbURL1.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbURL1.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmbURL1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbURL1.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbURL1.ExtendRightColumn = true;
            this.cmbURL1.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbURL1.Images"))));
            this.cmbURL1.Location = new System.Drawing.Point(78, 7);
            this.cmbURL1.MatchEntryTimeout = ((long)(2000));
            this.cmbURL1.MaxDropDownItems = ((short)(15));
            this.cmbURL1.MaxLength = 32767;
            this.cmbURL1.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbURL1.Name = "cmbURL1";
            this.cmbURL1.RowDivider.Style = C1.Win.C1List.LineStyleEnum.Single;
            this.cmbURL1.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbURL1.Size = new System.Drawing.Size(522, 19);
            this.cmbURL1.TabIndex = 71;
            this.cmbURL1.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
            this.cmbURL1.PropBag = resources.GetString("cmbURL1.PropBag");
            // 
            // dateMinDate1
            // 
            this.dateMinDate1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateMinDate1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.dateMinDate1.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.dateMinDate1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dateMinDate1.Calendar.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.dateMinDate1.Calendar.ShowToday = true;
            this.dateMinDate1.Calendar.SyncValueWithSelection = true;
            this.dateMinDate1.Calendar.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.dateMinDate1.DisplayFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate1.DisplayFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate1.EditFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate1.EditFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate1.FormatType = C1.Win.C1Input.FormatTypeEnum.ShortDate;
            this.dateMinDate1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.dateMinDate1.Location = new System.Drawing.Point(570, 32);
            this.dateMinDate1.Name = "dateMinDate1";
            this.dateMinDate1.Size = new System.Drawing.Size(94, 18);
            this.dateMinDate1.TabIndex = 69;
            this.dateMinDate1.Tag = null;
            this.dateMinDate1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.dateMinDate1.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // numMaxPages1
            // 
            this.numMaxPages1.AllowNull = false;
            this.numMaxPages1.AllowTradeQtyShortcuts = false;
            this.numMaxPages1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numMaxPages1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPages1.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPages1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPages1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPages1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages1.DelayInitialEdit = false;
            this.numMaxPages1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPages1.Increment = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages1.Location = new System.Drawing.Point(692, 31);
            this.numMaxPages1.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numMaxPages1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages1.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages1.Name = "numMaxPages1";
            this.numMaxPages1.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPages1.Size = new System.Drawing.Size(58, 18);
            this.numMaxPages1.TabIndex = 60;
            this.numMaxPages1.Tag = null;
            this.numMaxPages1.Value = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPages1.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // txtSearch1
            // 
            this.txtSearch1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtSearch1.Location = new System.Drawing.Point(163, 30);
            this.txtSearch1.Name = "txtSearch1";
            this.txtSearch1.Size = new System.Drawing.Size(356, 20);
            this.txtSearch1.TabIndex = 59;
            // 
            // btRun1
            // 
            this.btRun1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRun1.Location = new System.Drawing.Point(692, 5);
            this.btRun1.Name = "btRun1";
            this.btRun1.Size = new System.Drawing.Size(58, 25);
            this.btRun1.TabIndex = 57;
            this.btRun1.Text = "RUN";
            this.btRun1.UseVisualStyleBackColor = true;
            this.btRun1.Click += new System.EventHandler(this.btRun_Click);
            // 
            // labelScanner1URL1
            // 
            this.labelScanner1URL1.AutoSize = true;
            this.labelScanner1URL1.BackColor = System.Drawing.Color.Transparent;
            this.labelScanner1URL1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelScanner1URL1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelScanner1URL1.ForeColor = System.Drawing.Color.Black;
            this.labelScanner1URL1.Location = new System.Drawing.Point(4, 10);
            this.labelScanner1URL1.Name = "labelScanner1URL1";
            this.labelScanner1URL1.Size = new System.Drawing.Size(72, 13);
            this.labelScanner1URL1.TabIndex = 55;
            this.labelScanner1URL1.Tag = null;
            this.labelScanner1URL1.Text = "Scanner URL";
            this.labelScanner1URL1.TextDetached = true;
            // 
            // labelMaxSymbols1
            // 
            this.labelMaxSymbols1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxSymbols1.AutoSize = true;
            this.labelMaxSymbols1.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxSymbols1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxSymbols1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxSymbols1.ForeColor = System.Drawing.Color.Black;
            this.labelMaxSymbols1.Location = new System.Drawing.Point(664, 34);
            this.labelMaxSymbols1.Name = "labelMaxSymbols1";
            this.labelMaxSymbols1.Size = new System.Drawing.Size(30, 13);
            this.labelMaxSymbols1.TabIndex = 70;
            this.labelMaxSymbols1.Tag = null;
            this.labelMaxSymbols1.Text = "Max:";
            this.labelMaxSymbols1.TextDetached = true;
            // 
            // labelMinDate1
            // 
            this.labelMinDate1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinDate1.AutoSize = true;
            this.labelMinDate1.BackColor = System.Drawing.Color.Transparent;
            this.labelMinDate1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMinDate1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMinDate1.ForeColor = System.Drawing.Color.Black;
            this.labelMinDate1.Location = new System.Drawing.Point(522, 34);
            this.labelMinDate1.Name = "labelMinDate1";
            this.labelMinDate1.Size = new System.Drawing.Size(50, 13);
            this.labelMinDate1.TabIndex = 68;
            this.labelMinDate1.Tag = null;
            this.labelMinDate1.Text = "Min Date";
            this.labelMinDate1.TextDetached = true;
            // 
            // labelSearch1
            // 
            this.labelSearch1.AutoSize = true;
            this.labelSearch1.BackColor = System.Drawing.Color.Transparent;
            this.labelSearch1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelSearch1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSearch1.ForeColor = System.Drawing.Color.Black;
            this.labelSearch1.Location = new System.Drawing.Point(124, 34);
            this.labelSearch1.Name = "labelSearch1";
            this.labelSearch1.Size = new System.Drawing.Size(41, 13);
            this.labelSearch1.TabIndex = 58;
            this.labelSearch1.Tag = null;
            this.labelSearch1.Text = "Search";
            this.labelSearch1.TextDetached = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // Tabs
            // 
            this.Tabs.Controls.Add(this.tabPageFinViz);
            this.Tabs.Controls.Add(this.tabPageDocohNEWS);
            this.Tabs.Controls.Add(this.tabPageDocohFILINGS);
            this.Tabs.Controls.Add(this.tabPageSymbolDL);
            this.Tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tabs.Location = new System.Drawing.Point(0, 50);
            this.Tabs.Name = "Tabs";
            this.Tabs.SelectedIndex = 0;
            this.Tabs.Size = new System.Drawing.Size(755, 355);
            this.Tabs.TabIndex = 43;
            this.Tabs.TabsSpacing = 5;
            this.Tabs.VisualStyle = C1.Win.C1Command.VisualStyle.Office2007Blue;
            this.Tabs.VisualStyleBase = C1.Win.C1Command.VisualStyle.Office2007Blue;
            // 
            // tabPageFinViz
            // 
            this.tabPageFinViz.Controls.Add(this.textBox1);
            this.tabPageFinViz.Controls.Add(this.panel1);
            this.tabPageFinViz.Location = new System.Drawing.Point(1, 24);
            this.tabPageFinViz.Name = "tabPageFinViz";
            this.tabPageFinViz.Size = new System.Drawing.Size(753, 330);
            this.tabPageFinViz.TabIndex = 0;
            this.tabPageFinViz.Text = "FinViz";
            // 
            // tabPageDocohNEWS
            // 
            this.tabPageDocohNEWS.Controls.Add(this.panel2);
            this.tabPageDocohNEWS.Location = new System.Drawing.Point(1, 24);
            this.tabPageDocohNEWS.Name = "tabPageDocohNEWS";
            this.tabPageDocohNEWS.Size = new System.Drawing.Size(753, 330);
            this.tabPageDocohNEWS.TabIndex = 1;
            this.tabPageDocohNEWS.Text = "Docoh/NEWS";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtLoginPassword2);
            this.panel2.Controls.Add(this.txtLoginID2);
            this.panel2.Controls.Add(this.labelPassword2);
            this.panel2.Controls.Add(this.labelUsername2);
            this.panel2.Controls.Add(this.numMaxPrice2);
            this.panel2.Controls.Add(this.labelMaxPrice2);
            this.panel2.Controls.Add(this.txtSearch2);
            this.panel2.Controls.Add(this.labelSearch2);
            this.panel2.Controls.Add(this.cmbURL2);
            this.panel2.Controls.Add(this.dateMinDate2);
            this.panel2.Controls.Add(this.numMaxPages2);
            this.panel2.Controls.Add(this.btRun2);
            this.panel2.Controls.Add(this.labelScanner1URL2);
            this.panel2.Controls.Add(this.labelMaxPages2);
            this.panel2.Controls.Add(this.labMinDate2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(753, 55);
            this.panel2.TabIndex = 43;
            // 
            // txtLoginPassword2
            // 
            this.txtLoginPassword2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginPassword2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginPassword2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginPassword2.Location = new System.Drawing.Point(615, 31);
            this.txtLoginPassword2.Name = "txtLoginPassword2";
            this.txtLoginPassword2.PasswordChar = '*';
            this.txtLoginPassword2.Size = new System.Drawing.Size(76, 18);
            this.txtLoginPassword2.TabIndex = 93;
            this.txtLoginPassword2.Tag = null;
            this.txtLoginPassword2.TextDetached = true;
            this.ThemeController.SetTheme(this.txtLoginPassword2, "(default)");
            this.txtLoginPassword2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // txtLoginID2
            // 
            this.txtLoginID2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginID2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginID2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginID2.Location = new System.Drawing.Point(615, 7);
            this.txtLoginID2.Name = "txtLoginID2";
            this.txtLoginID2.Size = new System.Drawing.Size(76, 18);
            this.txtLoginID2.TabIndex = 91;
            this.txtLoginID2.Tag = null;
            this.txtLoginID2.TextDetached = true;
            this.ThemeController.SetTheme(this.txtLoginID2, "(default)");
            this.txtLoginID2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // labelPassword2
            // 
            this.labelPassword2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPassword2.AutoSize = true;
            this.labelPassword2.BackColor = System.Drawing.Color.Transparent;
            this.labelPassword2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelPassword2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword2.ForeColor = System.Drawing.Color.Black;
            this.labelPassword2.Location = new System.Drawing.Point(559, 33);
            this.labelPassword2.Name = "labelPassword2";
            this.labelPassword2.Size = new System.Drawing.Size(59, 13);
            this.labelPassword2.TabIndex = 92;
            this.labelPassword2.Tag = null;
            this.labelPassword2.Text = "Password: ";
            this.labelPassword2.TextDetached = true;
            this.ThemeController.SetTheme(this.labelPassword2, "(default)");
            // 
            // labelUsername2
            // 
            this.labelUsername2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelUsername2.AutoSize = true;
            this.labelUsername2.BackColor = System.Drawing.Color.Transparent;
            this.labelUsername2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelUsername2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUsername2.ForeColor = System.Drawing.Color.Black;
            this.labelUsername2.Location = new System.Drawing.Point(559, 9);
            this.labelUsername2.Name = "labelUsername2";
            this.labelUsername2.Size = new System.Drawing.Size(61, 13);
            this.labelUsername2.TabIndex = 90;
            this.labelUsername2.Tag = null;
            this.labelUsername2.Text = "Username: ";
            this.labelUsername2.TextDetached = true;
            this.ThemeController.SetTheme(this.labelUsername2, "(default)");
            // 
            // numMaxPrice2
            // 
            this.numMaxPrice2.AllowNull = false;
            this.numMaxPrice2.AllowTradeQtyShortcuts = false;
            this.numMaxPrice2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPrice2.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPrice2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPrice2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPrice2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice2.DelayInitialEdit = false;
            this.numMaxPrice2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPrice2.Location = new System.Drawing.Point(62, 32);
            this.numMaxPrice2.MaxValue = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numMaxPrice2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice2.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice2.Name = "numMaxPrice2";
            this.numMaxPrice2.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPrice2.Size = new System.Drawing.Size(59, 18);
            this.numMaxPrice2.TabIndex = 84;
            this.numMaxPrice2.Tag = null;
            this.numMaxPrice2.Value = new decimal(new int[] {
            500,
            0,
            0,
            131072});
            this.numMaxPrice2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPrice2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice2.TextChanged += new System.EventHandler(this.numMaxPrice_TextChanged);
            // 
            // labelMaxPrice2
            // 
            this.labelMaxPrice2.AutoSize = true;
            this.labelMaxPrice2.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxPrice2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxPrice2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxPrice2.ForeColor = System.Drawing.Color.Black;
            this.labelMaxPrice2.Location = new System.Drawing.Point(5, 35);
            this.labelMaxPrice2.Name = "labelMaxPrice2";
            this.labelMaxPrice2.Size = new System.Drawing.Size(57, 13);
            this.labelMaxPrice2.TabIndex = 85;
            this.labelMaxPrice2.Tag = null;
            this.labelMaxPrice2.Text = "Max Price:";
            this.labelMaxPrice2.TextDetached = true;
            // 
            // txtSearch2
            // 
            this.txtSearch2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtSearch2.Location = new System.Drawing.Point(162, 30);
            this.txtSearch2.Name = "txtSearch2";
            this.txtSearch2.Size = new System.Drawing.Size(187, 20);
            this.txtSearch2.TabIndex = 73;
            // 
            // labelSearch2
            // 
            this.labelSearch2.AutoSize = true;
            this.labelSearch2.BackColor = System.Drawing.Color.Transparent;
            this.labelSearch2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelSearch2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSearch2.ForeColor = System.Drawing.Color.Black;
            this.labelSearch2.Location = new System.Drawing.Point(123, 34);
            this.labelSearch2.Name = "labelSearch2";
            this.labelSearch2.Size = new System.Drawing.Size(41, 13);
            this.labelSearch2.TabIndex = 72;
            this.labelSearch2.Tag = null;
            this.labelSearch2.Text = "Search";
            this.labelSearch2.TextDetached = true;
            // 
            // cmbURL2
            // 
            this.cmbURL2.AllowSort = false;
            this.cmbURL2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbURL2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbURL2.Caption = "";
            this.cmbURL2.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbURL2.ColumnHeaders = false;
            this.cmbURL2.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbURL2.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbURL2.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmbURL2.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbURL2.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbURL2.ExtendRightColumn = true;
            this.cmbURL2.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbURL2.Images"))));
            this.cmbURL2.Location = new System.Drawing.Point(78, 7);
            this.cmbURL2.MatchEntryTimeout = ((long)(2000));
            this.cmbURL2.MaxDropDownItems = ((short)(15));
            this.cmbURL2.MaxLength = 32767;
            this.cmbURL2.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbURL2.Name = "cmbURL2";
            this.cmbURL2.RowDivider.Style = C1.Win.C1List.LineStyleEnum.Single;
            this.cmbURL2.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbURL2.Size = new System.Drawing.Size(480, 19);
            this.cmbURL2.TabIndex = 71;
            this.cmbURL2.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
            this.cmbURL2.TextChanged += new System.EventHandler(this.cmbURL2_TextChanged);
            this.cmbURL2.PropBag = resources.GetString("cmbURL2.PropBag");
            // 
            // dateMinDate2
            // 
            this.dateMinDate2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateMinDate2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.dateMinDate2.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.dateMinDate2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dateMinDate2.Calendar.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.dateMinDate2.Calendar.ShowToday = true;
            this.dateMinDate2.Calendar.SyncValueWithSelection = true;
            this.dateMinDate2.Calendar.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.dateMinDate2.DisplayFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate2.DisplayFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate2.EditFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate2.EditFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate2.FormatType = C1.Win.C1Input.FormatTypeEnum.ShortDate;
            this.dateMinDate2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.dateMinDate2.Location = new System.Drawing.Point(395, 32);
            this.dateMinDate2.Name = "dateMinDate2";
            this.dateMinDate2.Size = new System.Drawing.Size(81, 18);
            this.dateMinDate2.TabIndex = 69;
            this.dateMinDate2.Tag = null;
            this.dateMinDate2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.dateMinDate2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // numMaxPages2
            // 
            this.numMaxPages2.AllowNull = false;
            this.numMaxPages2.AllowTradeQtyShortcuts = false;
            this.numMaxPages2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numMaxPages2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPages2.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPages2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPages2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPages2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages2.DelayInitialEdit = false;
            this.numMaxPages2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPages2.Increment = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages2.Location = new System.Drawing.Point(504, 31);
            this.numMaxPages2.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numMaxPages2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages2.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages2.Name = "numMaxPages2";
            this.numMaxPages2.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPages2.Size = new System.Drawing.Size(53, 18);
            this.numMaxPages2.TabIndex = 60;
            this.numMaxPages2.Tag = null;
            this.numMaxPages2.Value = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPages2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // btRun2
            // 
            this.btRun2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRun2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btRun2.Location = new System.Drawing.Point(692, 5);
            this.btRun2.Name = "btRun2";
            this.btRun2.Size = new System.Drawing.Size(58, 25);
            this.btRun2.TabIndex = 57;
            this.btRun2.Text = "RUN";
            this.btRun2.UseVisualStyleBackColor = true;
            this.btRun2.Click += new System.EventHandler(this.btRun_Click);
            // 
            // labelScanner1URL2
            // 
            this.labelScanner1URL2.AutoSize = true;
            this.labelScanner1URL2.BackColor = System.Drawing.Color.Transparent;
            this.labelScanner1URL2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelScanner1URL2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelScanner1URL2.ForeColor = System.Drawing.Color.Black;
            this.labelScanner1URL2.Location = new System.Drawing.Point(4, 10);
            this.labelScanner1URL2.Name = "labelScanner1URL2";
            this.labelScanner1URL2.Size = new System.Drawing.Size(72, 13);
            this.labelScanner1URL2.TabIndex = 55;
            this.labelScanner1URL2.Tag = null;
            this.labelScanner1URL2.Text = "Scanner URL";
            this.labelScanner1URL2.TextDetached = true;
            // 
            // labelMaxPages2
            // 
            this.labelMaxPages2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxPages2.AutoSize = true;
            this.labelMaxPages2.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxPages2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxPages2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxPages2.ForeColor = System.Drawing.Color.Black;
            this.labelMaxPages2.Location = new System.Drawing.Point(476, 34);
            this.labelMaxPages2.Name = "labelMaxPages2";
            this.labelMaxPages2.Size = new System.Drawing.Size(30, 13);
            this.labelMaxPages2.TabIndex = 70;
            this.labelMaxPages2.Tag = null;
            this.labelMaxPages2.Text = "Max:";
            this.labelMaxPages2.TextDetached = true;
            // 
            // labMinDate2
            // 
            this.labMinDate2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labMinDate2.AutoSize = true;
            this.labMinDate2.BackColor = System.Drawing.Color.Transparent;
            this.labMinDate2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labMinDate2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labMinDate2.ForeColor = System.Drawing.Color.Black;
            this.labMinDate2.Location = new System.Drawing.Point(347, 34);
            this.labMinDate2.Name = "labMinDate2";
            this.labMinDate2.Size = new System.Drawing.Size(50, 13);
            this.labMinDate2.TabIndex = 68;
            this.labMinDate2.Tag = null;
            this.labMinDate2.Text = "Min Date";
            this.labMinDate2.TextDetached = true;
            // 
            // tabPageDocohFILINGS
            // 
            this.tabPageDocohFILINGS.Controls.Add(this.splitResults);
            this.tabPageDocohFILINGS.Controls.Add(this.panel4);
            this.tabPageDocohFILINGS.Location = new System.Drawing.Point(1, 24);
            this.tabPageDocohFILINGS.Name = "tabPageDocohFILINGS";
            this.tabPageDocohFILINGS.Size = new System.Drawing.Size(753, 330);
            this.tabPageDocohFILINGS.TabIndex = 1;
            this.tabPageDocohFILINGS.Text = "Docoh/FILINGS";
            this.tabPageDocohFILINGS.Click += new System.EventHandler(this.btRun_Click);
            // 
            // splitResults
            // 
            this.splitResults.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
            this.splitResults.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(221)))), ((int)(((byte)(238)))));
            this.splitResults.CollapsingAreaColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(245)))), ((int)(((byte)(250)))));
            this.splitResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitResults.FixedLineColor = System.Drawing.Color.FromArgb(((int)(((byte)(145)))), ((int)(((byte)(166)))), ((int)(((byte)(194)))));
            this.splitResults.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
            this.splitResults.Location = new System.Drawing.Point(0, 55);
            this.splitResults.Name = "splitResults";
            this.splitResults.Panels.Add(this.splitResultsRaw);
            this.splitResults.Panels.Add(this.splitResultsSymbols);
            this.splitResults.Panels.Add(this.splitResultsBrowser);
            this.splitResults.Size = new System.Drawing.Size(753, 275);
            this.splitResults.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(145)))), ((int)(((byte)(166)))), ((int)(((byte)(194)))));
            this.splitResults.TabIndex = 46;
            this.splitResults.ToolTipGradient = C1.Win.C1SplitContainer.ToolTipGradient.Metallic;
            // 
            // splitResultsRaw
            // 
            this.splitResultsRaw.Controls.Add(this.txtResults);
            this.splitResultsRaw.Height = 41;
            this.splitResultsRaw.KeepRelativeSize = false;
            this.splitResultsRaw.Location = new System.Drawing.Point(0, 0);
            this.splitResultsRaw.Name = "splitResultsRaw";
            this.splitResultsRaw.ResizeWhileDragging = true;
            this.splitResultsRaw.Size = new System.Drawing.Size(753, 41);
            this.splitResultsRaw.SizeRatio = 15.129D;
            this.splitResultsRaw.TabIndex = 2;
            // 
            // txtResults
            // 
            this.txtResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtResults.Location = new System.Drawing.Point(0, 0);
            this.txtResults.Multiline = true;
            this.txtResults.Name = "txtResults";
            this.txtResults.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtResults.Size = new System.Drawing.Size(753, 41);
            this.txtResults.TabIndex = 45;
            this.ThemeController.SetTheme(this.txtResults, "(default)");
            // 
            // splitResultsSymbols
            // 
            this.splitResultsSymbols.Controls.Add(this.GridSymbols);
            this.splitResultsSymbols.Height = 109;
            this.splitResultsSymbols.Location = new System.Drawing.Point(0, 45);
            this.splitResultsSymbols.Name = "splitResultsSymbols";
            this.splitResultsSymbols.ResizeWhileDragging = true;
            this.splitResultsSymbols.Size = new System.Drawing.Size(753, 109);
            this.splitResultsSymbols.SizeRatio = 48.23D;
            this.splitResultsSymbols.TabIndex = 0;
            // 
            // GridSymbols
            // 
            this.GridSymbols.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.GridSymbols.ColumnInfo = "1,1,0,0,0,-1,Columns:";
            this.GridSymbols.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridSymbols.Location = new System.Drawing.Point(0, 0);
            this.GridSymbols.MouseWheelScrollWithoutFucus = false;
            this.GridSymbols.Name = "GridSymbols";
            this.GridSymbols.Rows.Count = 1;
            this.GridSymbols.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.RowRange;
            this.GridSymbols.ShowThemedHeaders = C1.Win.C1FlexGrid.ShowThemedHeadersEnum.Rows;
            this.GridSymbols.Size = new System.Drawing.Size(753, 109);
            this.GridSymbols.TabIndex = 0;
            this.ThemeController.SetTheme(this.GridSymbols, "(default)");
            this.GridSymbols.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            // 
            // splitResultsBrowser
            // 
            this.splitResultsBrowser.Height = 117;
            this.splitResultsBrowser.Location = new System.Drawing.Point(0, 158);
            this.splitResultsBrowser.Name = "splitResultsBrowser";
            this.splitResultsBrowser.ResizeWhileDragging = true;
            this.splitResultsBrowser.Size = new System.Drawing.Size(753, 117);
            this.splitResultsBrowser.TabIndex = 1;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.numScrollUnits);
            this.panel4.Controls.Add(this.txtLoginPassword4);
            this.panel4.Controls.Add(this.txtLoginID4);
            this.panel4.Controls.Add(this.labelPassword4);
            this.panel4.Controls.Add(this.labelUsername4);
            this.panel4.Controls.Add(this.numMaxPrice4);
            this.panel4.Controls.Add(this.labelMaxPrice4);
            this.panel4.Controls.Add(this.txtSearch4);
            this.panel4.Controls.Add(this.labelSearch4);
            this.panel4.Controls.Add(this.cmbURL4);
            this.panel4.Controls.Add(this.dateMinDate4);
            this.panel4.Controls.Add(this.numMaxPages4);
            this.panel4.Controls.Add(this.btRun4);
            this.panel4.Controls.Add(this.labelScannerURL4);
            this.panel4.Controls.Add(this.labelMaxPages4);
            this.panel4.Controls.Add(this.labelMinDate4);
            this.panel4.Controls.Add(this.btBrowserResultsOnRight);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(753, 55);
            this.panel4.TabIndex = 44;
            this.ThemeController.SetTheme(this.panel4, "(default)");
            // 
            // numScrollUnits
            // 
            this.numScrollUnits.AllowNull = false;
            this.numScrollUnits.AllowTradeQtyShortcuts = false;
            this.numScrollUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numScrollUnits.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numScrollUnits.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numScrollUnits.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numScrollUnits.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numScrollUnits.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numScrollUnits.DelayInitialEdit = false;
            this.numScrollUnits.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numScrollUnits.Increment = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numScrollUnits.Location = new System.Drawing.Point(697, 30);
            this.numScrollUnits.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numScrollUnits.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numScrollUnits.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numScrollUnits.Name = "numScrollUnits";
            this.numScrollUnits.NegativeForeColor = System.Drawing.Color.Black;
            this.numScrollUnits.Size = new System.Drawing.Size(53, 18);
            this.numScrollUnits.TabIndex = 90;
            this.numScrollUnits.Tag = null;
            this.ThemeController.SetTheme(this.numScrollUnits, "(default)");
            this.numScrollUnits.Value = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numScrollUnits.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numScrollUnits.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numScrollUnits.ValueChanged += new System.EventHandler(this.numScrollUnits_ValueChanged);
            // 
            // txtLoginPassword4
            // 
            this.txtLoginPassword4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginPassword4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginPassword4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginPassword4.Location = new System.Drawing.Point(615, 31);
            this.txtLoginPassword4.Name = "txtLoginPassword4";
            this.txtLoginPassword4.PasswordChar = '*';
            this.txtLoginPassword4.Size = new System.Drawing.Size(76, 18);
            this.txtLoginPassword4.TabIndex = 89;
            this.txtLoginPassword4.Tag = null;
            this.txtLoginPassword4.TextDetached = true;
            this.ThemeController.SetTheme(this.txtLoginPassword4, "(default)");
            this.txtLoginPassword4.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // txtLoginID4
            // 
            this.txtLoginID4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginID4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginID4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginID4.Location = new System.Drawing.Point(615, 7);
            this.txtLoginID4.Name = "txtLoginID4";
            this.txtLoginID4.Size = new System.Drawing.Size(76, 18);
            this.txtLoginID4.TabIndex = 87;
            this.txtLoginID4.Tag = null;
            this.txtLoginID4.TextDetached = true;
            this.ThemeController.SetTheme(this.txtLoginID4, "(default)");
            this.txtLoginID4.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // labelPassword4
            // 
            this.labelPassword4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPassword4.AutoSize = true;
            this.labelPassword4.BackColor = System.Drawing.Color.Transparent;
            this.labelPassword4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelPassword4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword4.ForeColor = System.Drawing.Color.Black;
            this.labelPassword4.Location = new System.Drawing.Point(559, 33);
            this.labelPassword4.Name = "labelPassword4";
            this.labelPassword4.Size = new System.Drawing.Size(59, 13);
            this.labelPassword4.TabIndex = 88;
            this.labelPassword4.Tag = null;
            this.labelPassword4.Text = "Password: ";
            this.labelPassword4.TextDetached = true;
            this.ThemeController.SetTheme(this.labelPassword4, "(default)");
            // 
            // labelUsername4
            // 
            this.labelUsername4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelUsername4.AutoSize = true;
            this.labelUsername4.BackColor = System.Drawing.Color.Transparent;
            this.labelUsername4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelUsername4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUsername4.ForeColor = System.Drawing.Color.Black;
            this.labelUsername4.Location = new System.Drawing.Point(559, 9);
            this.labelUsername4.Name = "labelUsername4";
            this.labelUsername4.Size = new System.Drawing.Size(61, 13);
            this.labelUsername4.TabIndex = 86;
            this.labelUsername4.Tag = null;
            this.labelUsername4.Text = "Username: ";
            this.labelUsername4.TextDetached = true;
            this.ThemeController.SetTheme(this.labelUsername4, "(default)");
            // 
            // numMaxPrice4
            // 
            this.numMaxPrice4.AllowNull = false;
            this.numMaxPrice4.AllowTradeQtyShortcuts = false;
            this.numMaxPrice4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPrice4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPrice4.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPrice4.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice4.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice4.DelayInitialEdit = false;
            this.numMaxPrice4.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPrice4.Location = new System.Drawing.Point(62, 32);
            this.numMaxPrice4.MaxValue = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numMaxPrice4.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice4.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice4.Name = "numMaxPrice4";
            this.numMaxPrice4.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPrice4.Size = new System.Drawing.Size(59, 18);
            this.numMaxPrice4.TabIndex = 84;
            this.numMaxPrice4.Tag = null;
            this.ThemeController.SetTheme(this.numMaxPrice4, "(default)");
            this.numMaxPrice4.Value = new decimal(new int[] {
            500,
            0,
            0,
            131072});
            this.numMaxPrice4.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPrice4.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice4.TextChanged += new System.EventHandler(this.numMaxPrice_TextChanged);
            // 
            // labelMaxPrice4
            // 
            this.labelMaxPrice4.AutoSize = true;
            this.labelMaxPrice4.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxPrice4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxPrice4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxPrice4.ForeColor = System.Drawing.Color.Black;
            this.labelMaxPrice4.Location = new System.Drawing.Point(5, 35);
            this.labelMaxPrice4.Name = "labelMaxPrice4";
            this.labelMaxPrice4.Size = new System.Drawing.Size(57, 13);
            this.labelMaxPrice4.TabIndex = 85;
            this.labelMaxPrice4.Tag = null;
            this.labelMaxPrice4.Text = "Max Price:";
            this.labelMaxPrice4.TextDetached = true;
            // 
            // txtSearch4
            // 
            this.txtSearch4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtSearch4.Location = new System.Drawing.Point(162, 30);
            this.txtSearch4.Name = "txtSearch4";
            this.txtSearch4.Size = new System.Drawing.Size(187, 20);
            this.txtSearch4.TabIndex = 73;
            // 
            // labelSearch4
            // 
            this.labelSearch4.AutoSize = true;
            this.labelSearch4.BackColor = System.Drawing.Color.Transparent;
            this.labelSearch4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelSearch4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSearch4.ForeColor = System.Drawing.Color.Black;
            this.labelSearch4.Location = new System.Drawing.Point(123, 34);
            this.labelSearch4.Name = "labelSearch4";
            this.labelSearch4.Size = new System.Drawing.Size(41, 13);
            this.labelSearch4.TabIndex = 72;
            this.labelSearch4.Tag = null;
            this.labelSearch4.Text = "Search";
            this.labelSearch4.TextDetached = true;
            // 
            // cmbURL4
            // 
            this.cmbURL4.AllowSort = false;
            this.cmbURL4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbURL4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbURL4.Caption = "";
            this.cmbURL4.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbURL4.ColumnHeaders = false;
            this.cmbURL4.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbURL4.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbURL4.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmbURL4.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbURL4.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbURL4.ExtendRightColumn = true;
            this.cmbURL4.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbURL4.Images"))));
            this.cmbURL4.Location = new System.Drawing.Point(78, 7);
            this.cmbURL4.MatchEntryTimeout = ((long)(2000));
            this.cmbURL4.MaxDropDownItems = ((short)(15));
            this.cmbURL4.MaxLength = 32767;
            this.cmbURL4.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbURL4.Name = "cmbURL4";
            this.cmbURL4.RowDivider.Style = C1.Win.C1List.LineStyleEnum.Single;
            this.cmbURL4.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbURL4.Size = new System.Drawing.Size(422, 19);
            this.cmbURL4.TabIndex = 71;
            this.cmbURL4.VisualStyle = C1.Win.C1List.VisualStyle.Office2010Blue;
            this.cmbURL4.TextChanged += new System.EventHandler(this.cmbURL4_TextChanged);
            this.cmbURL4.PropBag = resources.GetString("cmbURL4.PropBag");
            // 
            // dateMinDate4
            // 
            this.dateMinDate4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateMinDate4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.dateMinDate4.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.dateMinDate4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dateMinDate4.Calendar.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.dateMinDate4.Calendar.ShowToday = true;
            this.dateMinDate4.Calendar.SyncValueWithSelection = true;
            this.dateMinDate4.Calendar.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.dateMinDate4.DisplayFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate4.DisplayFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate4.EditFormat.FormatType = C1.Win.C1Input.FormatTypeEnum.DateTimeCustom;
            this.dateMinDate4.EditFormat.Inherit = (C1.Win.C1Input.FormatInfoInheritFlags.ShowTimeDateDesignation | C1.Win.C1Input.FormatInfoInheritFlags.DateTimeCustom | C1.Win.C1Input.FormatInfoInheritFlags.ShowWeekday);
            this.dateMinDate4.FormatType = C1.Win.C1Input.FormatTypeEnum.ShortDate;
            this.dateMinDate4.ImagePadding = new System.Windows.Forms.Padding(0);
            this.dateMinDate4.Location = new System.Drawing.Point(395, 32);
            this.dateMinDate4.Name = "dateMinDate4";
            this.dateMinDate4.Size = new System.Drawing.Size(81, 18);
            this.dateMinDate4.TabIndex = 69;
            this.dateMinDate4.Tag = null;
            this.dateMinDate4.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.dateMinDate4.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // numMaxPages4
            // 
            this.numMaxPages4.AllowNull = false;
            this.numMaxPages4.AllowTradeQtyShortcuts = false;
            this.numMaxPages4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numMaxPages4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPages4.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPages4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPages4.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPages4.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages4.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPages4.DelayInitialEdit = false;
            this.numMaxPages4.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPages4.Increment = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages4.Location = new System.Drawing.Point(504, 31);
            this.numMaxPages4.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numMaxPages4.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages4.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPages4.Name = "numMaxPages4";
            this.numMaxPages4.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPages4.Size = new System.Drawing.Size(53, 18);
            this.numMaxPages4.TabIndex = 60;
            this.numMaxPages4.Tag = null;
            this.numMaxPages4.Value = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxPages4.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPages4.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // btRun4
            // 
            this.btRun4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRun4.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btRun4.Location = new System.Drawing.Point(692, 5);
            this.btRun4.Name = "btRun4";
            this.btRun4.Size = new System.Drawing.Size(58, 25);
            this.btRun4.TabIndex = 57;
            this.btRun4.Text = "RUN";
            this.btRun4.UseVisualStyleBackColor = true;
            this.btRun4.Click += new System.EventHandler(this.btRun_Click);
            // 
            // labelScannerURL4
            // 
            this.labelScannerURL4.AutoSize = true;
            this.labelScannerURL4.BackColor = System.Drawing.Color.Transparent;
            this.labelScannerURL4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelScannerURL4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelScannerURL4.ForeColor = System.Drawing.Color.Black;
            this.labelScannerURL4.Location = new System.Drawing.Point(4, 10);
            this.labelScannerURL4.Name = "labelScannerURL4";
            this.labelScannerURL4.Size = new System.Drawing.Size(72, 13);
            this.labelScannerURL4.TabIndex = 55;
            this.labelScannerURL4.Tag = null;
            this.labelScannerURL4.Text = "Scanner URL";
            this.labelScannerURL4.TextDetached = true;
            // 
            // labelMaxPages4
            // 
            this.labelMaxPages4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxPages4.AutoSize = true;
            this.labelMaxPages4.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxPages4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxPages4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxPages4.ForeColor = System.Drawing.Color.Black;
            this.labelMaxPages4.Location = new System.Drawing.Point(476, 34);
            this.labelMaxPages4.Name = "labelMaxPages4";
            this.labelMaxPages4.Size = new System.Drawing.Size(30, 13);
            this.labelMaxPages4.TabIndex = 70;
            this.labelMaxPages4.Tag = null;
            this.labelMaxPages4.Text = "Max:";
            this.labelMaxPages4.TextDetached = true;
            // 
            // labelMinDate4
            // 
            this.labelMinDate4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinDate4.AutoSize = true;
            this.labelMinDate4.BackColor = System.Drawing.Color.Transparent;
            this.labelMinDate4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMinDate4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMinDate4.ForeColor = System.Drawing.Color.Black;
            this.labelMinDate4.Location = new System.Drawing.Point(347, 34);
            this.labelMinDate4.Name = "labelMinDate4";
            this.labelMinDate4.Size = new System.Drawing.Size(50, 13);
            this.labelMinDate4.TabIndex = 68;
            this.labelMinDate4.Tag = null;
            this.labelMinDate4.Text = "Min Date";
            this.labelMinDate4.TextDetached = true;
            // 
            // btBrowserResultsOnRight
            // 
            this.btBrowserResultsOnRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btBrowserResultsOnRight.AutoSize = true;
            this.btBrowserResultsOnRight.Location = new System.Drawing.Point(502, 8);
            this.btBrowserResultsOnRight.Name = "btBrowserResultsOnRight";
            this.btBrowserResultsOnRight.Size = new System.Drawing.Size(65, 17);
            this.btBrowserResultsOnRight.TabIndex = 91;
            this.btBrowserResultsOnRight.Text = "OnRight";
            this.ThemeController.SetTheme(this.btBrowserResultsOnRight, "(default)");
            this.btBrowserResultsOnRight.UseVisualStyleBackColor = true;
            this.btBrowserResultsOnRight.Click += new System.EventHandler(this.btBrowserResultsOnRight_Click);
            // 
            // tabPageSymbolDL
            // 
            this.tabPageSymbolDL.Controls.Add(this.textBox3);
            this.tabPageSymbolDL.Controls.Add(this.panel3);
            this.tabPageSymbolDL.Location = new System.Drawing.Point(1, 24);
            this.tabPageSymbolDL.Name = "tabPageSymbolDL";
            this.tabPageSymbolDL.Size = new System.Drawing.Size(753, 330);
            this.tabPageSymbolDL.TabIndex = 2;
            this.tabPageSymbolDL.Text = "Symbol DL";
            // 
            // textBox3
            // 
            this.textBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox3.Location = new System.Drawing.Point(0, 55);
            this.textBox3.Multiline = true;
            this.textBox3.Name = "textBox3";
            this.textBox3.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox3.Size = new System.Drawing.Size(753, 275);
            this.textBox3.TabIndex = 45;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.numMinPrice3);
            this.panel3.Controls.Add(this.cmbTargetPort);
            this.panel3.Controls.Add(this.txtLoginPassword3);
            this.panel3.Controls.Add(this.txtLoginID3);
            this.panel3.Controls.Add(this.numMaxPrice3);
            this.panel3.Controls.Add(this.cbAMEX3);
            this.panel3.Controls.Add(this.cbNYSE3);
            this.panel3.Controls.Add(this.cbNASDAQ3);
            this.panel3.Controls.Add(this.labelMaxSymbols3);
            this.panel3.Controls.Add(this.numMaxSymbols3);
            this.panel3.Controls.Add(this.btRun3);
            this.panel3.Controls.Add(this.labelPrice3);
            this.panel3.Controls.Add(this.labelSendToPort3);
            this.panel3.Controls.Add(this.labelPassword3);
            this.panel3.Controls.Add(this.labelUsername3);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(753, 55);
            this.panel3.TabIndex = 43;
            // 
            // numMinPrice3
            // 
            this.numMinPrice3.AllowNull = false;
            this.numMinPrice3.AllowTradeQtyShortcuts = false;
            this.numMinPrice3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMinPrice3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMinPrice3.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMinPrice3.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinPrice3.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinPrice3.DelayInitialEdit = false;
            this.numMinPrice3.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMinPrice3.Location = new System.Drawing.Point(35, 32);
            this.numMinPrice3.MaxValue = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numMinPrice3.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMinPrice3.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMinPrice3.Name = "numMinPrice3";
            this.numMinPrice3.NegativeForeColor = System.Drawing.Color.Black;
            this.numMinPrice3.Size = new System.Drawing.Size(59, 18);
            this.numMinPrice3.TabIndex = 84;
            this.numMinPrice3.Tag = null;
            this.ThemeController.SetTheme(this.numMinPrice3, "(default)");
            this.numMinPrice3.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMinPrice3.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMinPrice3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinPrice3.TextChanged += new System.EventHandler(this.numMinPrice_TextChanged);
            // 
            // cmbTargetPort
            // 
            this.cmbTargetPort.AllowSort = false;
            this.cmbTargetPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbTargetPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbTargetPort.Caption = "";
            this.cmbTargetPort.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbTargetPort.ColumnHeaders = false;
            this.cmbTargetPort.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbTargetPort.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbTargetPort.DeadAreaBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmbTargetPort.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbTargetPort.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbTargetPort.ExtendRightColumn = true;
            this.cmbTargetPort.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbTargetPort.Images"))));
            this.cmbTargetPort.Location = new System.Drawing.Point(267, 30);
            this.cmbTargetPort.MatchEntryTimeout = ((long)(2000));
            this.cmbTargetPort.MaxDropDownItems = ((short)(15));
            this.cmbTargetPort.MaxLength = 32767;
            this.cmbTargetPort.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbTargetPort.Name = "cmbTargetPort";
            this.cmbTargetPort.RowDivider.Style = C1.Win.C1List.LineStyleEnum.Single;
            this.cmbTargetPort.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbTargetPort.Size = new System.Drawing.Size(287, 19);
            this.cmbTargetPort.TabIndex = 82;
            this.cmbTargetPort.Text = "Select a Portfolio";
            this.cmbTargetPort.PropBag = resources.GetString("cmbTargetPort.PropBag");
            // 
            // txtLoginPassword3
            // 
            this.txtLoginPassword3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginPassword3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginPassword3.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.txtLoginPassword3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginPassword3.Location = new System.Drawing.Point(615, 31);
            this.txtLoginPassword3.Name = "txtLoginPassword3";
            this.txtLoginPassword3.PasswordChar = '*';
            this.txtLoginPassword3.Size = new System.Drawing.Size(76, 18);
            this.txtLoginPassword3.TabIndex = 81;
            this.txtLoginPassword3.Tag = null;
            this.txtLoginPassword3.TextDetached = true;
            this.txtLoginPassword3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // txtLoginID3
            // 
            this.txtLoginID3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLoginID3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.txtLoginID3.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.txtLoginID3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLoginID3.Location = new System.Drawing.Point(615, 7);
            this.txtLoginID3.Name = "txtLoginID3";
            this.txtLoginID3.Size = new System.Drawing.Size(76, 18);
            this.txtLoginID3.TabIndex = 79;
            this.txtLoginID3.Tag = null;
            this.txtLoginID3.TextDetached = true;
            this.txtLoginID3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // numMaxPrice3
            // 
            this.numMaxPrice3.AllowNull = false;
            this.numMaxPrice3.AllowTradeQtyShortcuts = false;
            this.numMaxPrice3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxPrice3.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxPrice3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxPrice3.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxPrice3.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice3.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice3.DelayInitialEdit = false;
            this.numMaxPrice3.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxPrice3.Location = new System.Drawing.Point(102, 32);
            this.numMaxPrice3.MaxValue = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numMaxPrice3.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice3.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxPrice3.Name = "numMaxPrice3";
            this.numMaxPrice3.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxPrice3.Size = new System.Drawing.Size(59, 18);
            this.numMaxPrice3.TabIndex = 76;
            this.numMaxPrice3.Tag = null;
            this.numMaxPrice3.Value = new decimal(new int[] {
            500,
            0,
            0,
            131072});
            this.numMaxPrice3.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxPrice3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxPrice3.TextChanged += new System.EventHandler(this.numMaxPrice_TextChanged);
            // 
            // cbAMEX3
            // 
            this.cbAMEX3.AutoSize = true;
            this.cbAMEX3.BackColor = System.Drawing.Color.Transparent;
            this.cbAMEX3.BorderColor = System.Drawing.Color.Transparent;
            this.cbAMEX3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbAMEX3.ForeColor = System.Drawing.Color.Black;
            this.cbAMEX3.Location = new System.Drawing.Point(135, 6);
            this.cbAMEX3.Name = "cbAMEX3";
            this.cbAMEX3.Padding = new System.Windows.Forms.Padding(1);
            this.cbAMEX3.Size = new System.Drawing.Size(58, 19);
            this.cbAMEX3.TabIndex = 73;
            this.cbAMEX3.Text = "AMEX";
            this.cbAMEX3.UseVisualStyleBackColor = true;
            this.cbAMEX3.Value = null;
            this.cbAMEX3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // cbNYSE3
            // 
            this.cbNYSE3.AutoSize = true;
            this.cbNYSE3.BackColor = System.Drawing.Color.Transparent;
            this.cbNYSE3.BorderColor = System.Drawing.Color.Transparent;
            this.cbNYSE3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbNYSE3.ForeColor = System.Drawing.Color.Black;
            this.cbNYSE3.Location = new System.Drawing.Point(77, 6);
            this.cbNYSE3.Name = "cbNYSE3";
            this.cbNYSE3.Padding = new System.Windows.Forms.Padding(1);
            this.cbNYSE3.Size = new System.Drawing.Size(57, 19);
            this.cbNYSE3.TabIndex = 72;
            this.cbNYSE3.Text = "NYSE";
            this.cbNYSE3.UseVisualStyleBackColor = true;
            this.cbNYSE3.Value = null;
            this.cbNYSE3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // cbNASDAQ3
            // 
            this.cbNASDAQ3.AutoSize = true;
            this.cbNASDAQ3.BackColor = System.Drawing.Color.Transparent;
            this.cbNASDAQ3.BorderColor = System.Drawing.Color.Transparent;
            this.cbNASDAQ3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbNASDAQ3.ForeColor = System.Drawing.Color.Black;
            this.cbNASDAQ3.Location = new System.Drawing.Point(3, 6);
            this.cbNASDAQ3.Name = "cbNASDAQ3";
            this.cbNASDAQ3.Padding = new System.Windows.Forms.Padding(1);
            this.cbNASDAQ3.Size = new System.Drawing.Size(73, 19);
            this.cbNASDAQ3.TabIndex = 71;
            this.cbNASDAQ3.Text = "NASDAQ";
            this.cbNASDAQ3.UseVisualStyleBackColor = true;
            this.cbNASDAQ3.Value = null;
            this.cbNASDAQ3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // labelMaxSymbols3
            // 
            this.labelMaxSymbols3.AutoSize = true;
            this.labelMaxSymbols3.BackColor = System.Drawing.Color.Transparent;
            this.labelMaxSymbols3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelMaxSymbols3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMaxSymbols3.ForeColor = System.Drawing.Color.Black;
            this.labelMaxSymbols3.Location = new System.Drawing.Point(194, 9);
            this.labelMaxSymbols3.Name = "labelMaxSymbols3";
            this.labelMaxSymbols3.Size = new System.Drawing.Size(72, 13);
            this.labelMaxSymbols3.TabIndex = 70;
            this.labelMaxSymbols3.Tag = null;
            this.labelMaxSymbols3.Text = "Max Symbols:";
            this.labelMaxSymbols3.TextDetached = true;
            // 
            // numMaxSymbols3
            // 
            this.numMaxSymbols3.AllowNull = false;
            this.numMaxSymbols3.AllowTradeQtyShortcuts = false;
            this.numMaxSymbols3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(255)))));
            this.numMaxSymbols3.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMaxSymbols3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMaxSymbols3.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMaxSymbols3.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxSymbols3.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMaxSymbols3.DelayInitialEdit = false;
            this.numMaxSymbols3.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMaxSymbols3.Increment = ((object)(new decimal(new int[] {
            100,
            0,
            0,
            0})));
            this.numMaxSymbols3.Location = new System.Drawing.Point(267, 6);
            this.numMaxSymbols3.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numMaxSymbols3.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxSymbols3.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMaxSymbols3.Name = "numMaxSymbols3";
            this.numMaxSymbols3.NegativeForeColor = System.Drawing.Color.Black;
            this.numMaxSymbols3.Size = new System.Drawing.Size(67, 18);
            this.numMaxSymbols3.TabIndex = 60;
            this.numMaxSymbols3.Tag = null;
            this.numMaxSymbols3.Value = ((object)(new decimal(new int[] {
            1200,
            0,
            0,
            0})));
            this.numMaxSymbols3.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numMaxSymbols3.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // btRun3
            // 
            this.btRun3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRun3.Location = new System.Drawing.Point(692, 5);
            this.btRun3.Name = "btRun3";
            this.btRun3.Size = new System.Drawing.Size(58, 25);
            this.btRun3.TabIndex = 57;
            this.btRun3.Text = "RUN";
            this.btRun3.UseVisualStyleBackColor = true;
            this.btRun3.Click += new System.EventHandler(this.btRun3_Click);
            // 
            // labelPrice3
            // 
            this.labelPrice3.AutoSize = true;
            this.labelPrice3.BackColor = System.Drawing.Color.Transparent;
            this.labelPrice3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelPrice3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPrice3.ForeColor = System.Drawing.Color.Black;
            this.labelPrice3.Location = new System.Drawing.Point(5, 35);
            this.labelPrice3.Name = "LabelPrice3";
            this.labelPrice3.Size = new System.Drawing.Size(34, 13);
            this.labelPrice3.TabIndex = 77;
            this.labelPrice3.Tag = null;
            this.labelPrice3.Text = "Price:";
            this.labelPrice3.TextDetached = true;
            // 
            // labelSendToPort3
            // 
            this.labelSendToPort3.AutoSize = true;
            this.labelSendToPort3.BackColor = System.Drawing.Color.Transparent;
            this.labelSendToPort3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelSendToPort3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSendToPort3.ForeColor = System.Drawing.Color.Black;
            this.labelSendToPort3.Location = new System.Drawing.Point(195, 33);
            this.labelSendToPort3.Name = "labelSendToPort3";
            this.labelSendToPort3.Size = new System.Drawing.Size(73, 13);
            this.labelSendToPort3.TabIndex = 83;
            this.labelSendToPort3.Tag = null;
            this.labelSendToPort3.Text = "Send To Port:";
            this.labelSendToPort3.TextDetached = true;
            // 
            // labelPassword3
            // 
            this.labelPassword3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPassword3.AutoSize = true;
            this.labelPassword3.BackColor = System.Drawing.Color.Transparent;
            this.labelPassword3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelPassword3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword3.ForeColor = System.Drawing.Color.Black;
            this.labelPassword3.Location = new System.Drawing.Point(559, 33);
            this.labelPassword3.Name = "labelPassword3";
            this.labelPassword3.Size = new System.Drawing.Size(59, 13);
            this.labelPassword3.TabIndex = 80;
            this.labelPassword3.Tag = null;
            this.labelPassword3.Text = "Password: ";
            this.labelPassword3.TextDetached = true;
            // 
            // labelUsername3
            // 
            this.labelUsername3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelUsername3.AutoSize = true;
            this.labelUsername3.BackColor = System.Drawing.Color.Transparent;
            this.labelUsername3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelUsername3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUsername3.ForeColor = System.Drawing.Color.Black;
            this.labelUsername3.Location = new System.Drawing.Point(559, 9);
            this.labelUsername3.Name = "labelUsername3";
            this.labelUsername3.Size = new System.Drawing.Size(61, 13);
            this.labelUsername3.TabIndex = 78;
            this.labelUsername3.Tag = null;
            this.labelUsername3.Text = "Username: ";
            this.labelUsername3.TextDetached = true;
            // 
            // HeadlineSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(755, 405);
            this.Controls.Add(this.Tabs);
            this.Name = "HeadlineSearch";
            this.Text = "Headline Search";
            this.ThemeController.SetTheme(this, "(default)");
            this.Controls.SetChildIndex(this.Ribbon, 0);
            this.Controls.SetChildIndex(this.Tabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbPriceUnder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScanner1URL1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxSymbols1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMinDate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Tabs)).EndInit();
            this.Tabs.ResumeLayout(false);
            this.tabPageFinViz.ResumeLayout(false);
            this.tabPageFinViz.PerformLayout();
            this.tabPageDocohNEWS.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScanner1URL2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPages2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labMinDate2)).EndInit();
            this.tabPageDocohFILINGS.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitResults)).EndInit();
            this.splitResults.ResumeLayout(false);
            this.splitResultsRaw.ResumeLayout(false);
            this.splitResultsRaw.PerformLayout();
            this.splitResultsSymbols.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridSymbols)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numScrollUnits)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPrice4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSearch4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbURL4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMinDate4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelScannerURL4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxPages4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMinDate4)).EndInit();
            this.tabPageSymbolDL.ResumeLayout(false);
            this.tabPageSymbolDL.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinPrice3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTargetPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginPassword3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLoginID3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPrice3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAMEX3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbNYSE3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbNASDAQ3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelMaxSymbols3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxSymbols3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPrice3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelSendToPort3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelPassword3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelUsername3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
