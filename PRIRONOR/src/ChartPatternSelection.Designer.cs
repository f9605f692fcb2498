using System;
using System.Windows.Forms;

namespace PRIRONOR
{
   public partial class ChartPatternSelection : PRIRONOR.RegWin.MTManagedWindow
   {
	  #region Windows Form Designer generated code
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartPatternSelection));
         this.panel1 = new System.Windows.Forms.Panel();
         this.mtC1Button1 = new MTC1Button();
         this.btSelectNone = new MTC1Button();
         this.btSelectAll = new MTC1Button();
         this.btApply = new MTC1Button();
         this.btCancel = new MTC1Button();
         this.btOk = new MTC1Button();
         this.c1InputPanel2 = new C1.Win.C1InputPanel.C1InputPanel();
         this.rbAll = new C1.Win.C1InputPanel.InputRadioButton();
         this.rbVis = new C1.Win.C1InputPanel.InputRadioButton();
         this.panParams = new System.Windows.Forms.Panel();
         this.mtHelpPopup7 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup5 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup6 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup3 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup4 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup2 = new PRIRONOR.Charting.MTHelpPopup();
         this.mtHelpPopup1 = new PRIRONOR.Charting.MTHelpPopup();
         this.cmbShapeBear = new PRIRONOR.Charting.ShapeComboBox();
         this.labBear = new C1.Win.C1Input.C1Label();
         this.labBull = new C1.Win.C1Input.C1Label();
         this.c1Label11 = new C1.Win.C1Input.C1Label();
         this.panel4 = new System.Windows.Forms.Panel();
         this.cmbSize = new PRIRONOR.RegWin.MTThemedComboBox();
         this.c1Label4 = new C1.Win.C1Input.C1Label();
         this.cmbShapeBull = new PRIRONOR.Charting.ShapeComboBox();
         this.c1Label3 = new C1.Win.C1Input.C1Label();
         this.cmbPlace = new PRIRONOR.RegWin.MTThemedComboBox();
         this.labPlace = new C1.Win.C1Input.C1Label();
         this.labParam = new C1.Win.C1Input.C1Label();
         this.c1Label10 = new C1.Win.C1Input.C1Label();
         this.c1Label9 = new C1.Win.C1Input.C1Label();
         this.c1Label8 = new C1.Win.C1Input.C1Label();
         this.c1Label7 = new C1.Win.C1Input.C1Label();
         this.c1Label6 = new C1.Win.C1Input.C1Label();
         this.cmbNearPercent = new PRIRONOR.RegWin.MTThemedComboBox();
         this.cmbShortPercent = new PRIRONOR.RegWin.MTThemedComboBox();
         this.cmbSmallWickPercent = new PRIRONOR.RegWin.MTThemedComboBox();
         this.cmbLongWickPercent = new PRIRONOR.RegWin.MTThemedComboBox();
         this.cmbDojiPercent = new PRIRONOR.RegWin.MTThemedComboBox();
         this.cmbRangeAveragePeriod = new PRIRONOR.RegWin.MTThemedComboBox();
         this.c1Label5 = new C1.Win.C1Input.C1Label();
         this.cmbTrendLength = new PRIRONOR.RegWin.MTThemedComboBox();
         this.PatColorBull = new PRIRONOR.Charting.MTColorPicker();
         this.labSize = new C1.Win.C1Input.C1Label();
         this.PatColorBear = new PRIRONOR.Charting.MTColorPicker();
         this.panFilter = new System.Windows.Forms.Panel();
         this.cbBear = new C1.Win.C1Input.C1CheckBox();
         this.cbBull = new C1.Win.C1Input.C1CheckBox();
         this.panel3 = new System.Windows.Forms.Panel();
         this.cbCandles5 = new C1.Win.C1Input.C1CheckBox();
         this.cbCandles4 = new C1.Win.C1Input.C1CheckBox();
         this.cbCandles3 = new C1.Win.C1Input.C1CheckBox();
         this.cbCandles2 = new C1.Win.C1Input.C1CheckBox();
         this.cbCandles1 = new C1.Win.C1Input.C1CheckBox();
         this.labCandles = new C1.Win.C1Input.C1Label();
         this.cbContinuation = new C1.Win.C1Input.C1CheckBox();
         this.cbReversal = new C1.Win.C1Input.C1CheckBox();
         this.c1InputPanel1 = new C1.Win.C1InputPanel.C1InputPanel();
         this.cbShowAll = new C1.Win.C1InputPanel.InputRadioButton();
         this.cbFilter = new C1.Win.C1InputPanel.InputRadioButton();
         this.EditPanel = new System.Windows.Forms.Panel();
         this.labEditBear = new C1.Win.C1Input.C1Label();
         this.btReset = new System.Windows.Forms.PictureBox();
         this.EditShapeBull = new PRIRONOR.Charting.ShapeComboBox();
         this.labEditShape = new C1.Win.C1Input.C1Label();
         this.EditShapeBear = new PRIRONOR.Charting.ShapeComboBox();
         this.EditColorBear = new PRIRONOR.Charting.MTColorPicker();
         this.EditColorBull = new PRIRONOR.Charting.MTColorPicker();
         this.ShowAsToolTip = new System.Windows.Forms.ToolTip(this.components);
         this.Grid = new BaseGrid();
         ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
         this.panel1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.mtC1Button1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btSelectNone)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btSelectAll)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btApply)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btCancel)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btOk)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1InputPanel2)).BeginInit();
         this.panParams.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.cmbShapeBear)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labBear)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labBull)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label11)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbSize)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label4)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbShapeBull)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label3)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbPlace)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labPlace)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labParam)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label10)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label9)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label8)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label7)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label6)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbNearPercent)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbShortPercent)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbSmallWickPercent)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbLongWickPercent)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbDojiPercent)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbRangeAveragePeriod)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1Label5)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cmbTrendLength)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labSize)).BeginInit();
         this.panFilter.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.cbBear)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbBull)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbCandles5)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbCandles4)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbCandles3)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbCandles2)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbCandles1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labCandles)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbContinuation)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.cbReversal)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.c1InputPanel1)).BeginInit();
         this.EditPanel.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.labEditBear)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.btReset)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.EditShapeBull)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.labEditShape)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.EditShapeBear)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();

         this.SuspendLayout();
         this.panel1.Controls.Add(this.mtC1Button1);
         this.panel1.Controls.Add(this.btSelectNone);
         this.panel1.Controls.Add(this.btSelectAll);
         this.panel1.Controls.Add(this.btApply);
         this.panel1.Controls.Add(this.btCancel);
         this.panel1.Controls.Add(this.btOk);
         this.panel1.Controls.Add(this.c1InputPanel2);
         this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.panel1.Location = new System.Drawing.Point(0, 419);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(1021, 34);
         this.panel1.TabIndex = 2;
         // 
         // mtC1Button1
         // 
         this.mtC1Button1.Location = new System.Drawing.Point(303, 2);
         this.mtC1Button1.Name = "mtC1Button1";
         this.mtC1Button1.Size = new System.Drawing.Size(117, 28);
         this.mtC1Button1.TabIndex = 4;
         this.mtC1Button1.Text = "Reset Shape/Color to Default";
         this.mtC1Button1.UseVisualStyleBackColor = true;
         this.mtC1Button1.Click += new System.EventHandler(this.mtC1Button1_Click);
         // 
         // btSelectNone
         // 
         this.btSelectNone.Location = new System.Drawing.Point(222, 3);
         this.btSelectNone.Name = "btSelectNone";
         this.btSelectNone.Size = new System.Drawing.Size(80, 26);
         this.btSelectNone.TabIndex = 3;
         this.btSelectNone.Text = "Un-select";
         this.btSelectNone.UseVisualStyleBackColor = true;
         this.btSelectNone.Click += new System.EventHandler(this.btSelectNone_Click);
         // 
         // btSelectAll
         // 
         this.btSelectAll.Location = new System.Drawing.Point(141, 3);
         this.btSelectAll.Name = "btSelectAll";
         this.btSelectAll.Size = new System.Drawing.Size(80, 26);
         this.btSelectAll.TabIndex = 2;
         this.btSelectAll.Text = "Select";
         this.btSelectAll.UseVisualStyleBackColor = true;
         this.btSelectAll.Click += new System.EventHandler(this.btSelectAll_Click);
         // 
         // btApply
         // 
         this.btApply.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
         this.btApply.Location = new System.Drawing.Point(943, 4);
         this.btApply.Name = "btApply";
         this.btApply.Size = new System.Drawing.Size(75, 23);
         this.btApply.TabIndex = 7;
         this.btApply.Text = "Apply";
         this.btApply.UseVisualStyleBackColor = true;
         this.btApply.Click += new System.EventHandler(this.btApply_Click);
         // 
         // btCancel
         // 
         this.btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
         this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.btCancel.Image = global::PRIRONOR.Properties.Resources.Cancel16;
         this.btCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btCancel.Location = new System.Drawing.Point(863, 4);
         this.btCancel.Name = "btCancel";
         this.btCancel.Size = new System.Drawing.Size(75, 23);
         this.btCancel.TabIndex = 6;
         this.btCancel.Text = "Cancel";
         this.btCancel.UseVisualStyleBackColor = true;
         // 
         // btOk
         // 
         this.btOk.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
         this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.btOk.Image = ((System.Drawing.Image)(resources.GetObject("btOk.Image")));
         this.btOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btOk.Location = new System.Drawing.Point(783, 4);
         this.btOk.Name = "btOk";
         this.btOk.Size = new System.Drawing.Size(75, 23);
         this.btOk.TabIndex = 5;
         this.btOk.Text = "Ok";
         this.btOk.UseVisualStyleBackColor = true;
         this.btOk.Click += new System.EventHandler(this.btOk_Click);

         // 
         // c1InputPanel2
         // 
         this.c1InputPanel2.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
         this.c1InputPanel2.ChildSpacing = new System.Drawing.Size(2, 0);
         this.c1InputPanel2.Font = new System.Drawing.Font("Segoe UI", 9F);
         this.c1InputPanel2.Items.Add(this.rbAll);
         this.c1InputPanel2.Items.Add(this.rbVis);
         this.c1InputPanel2.Location = new System.Drawing.Point(-11, 3);
         this.c1InputPanel2.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
         this.c1InputPanel2.Name = "c1InputPanel2";
         this.c1InputPanel2.Size = new System.Drawing.Size(175, 32);
         this.c1InputPanel2.TabIndex = 12;

            //
            // rbAll
            //
            this.rbAll.Break = C1.Win.C1InputPanel.BreakType.Column;
            this.rbAll.Name = "rbAll";
            this.rbAll.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.rbAll.Tag = "All";
            this.rbAll.Text = "All";

            this.rbVis.Checked = true;
            this.rbVis.Name = "rbVis";
            this.rbVis.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.rbVis.Tag = "Filt";
            this.rbVis.Text = "Only Filtered";


            // 
            // panParams
            // 
            this.panParams.Controls.Add(this.mtHelpPopup7);
            this.panParams.Controls.Add(this.mtHelpPopup5);
            this.panParams.Controls.Add(this.mtHelpPopup6);
            this.panParams.Controls.Add(this.mtHelpPopup3);
            this.panParams.Controls.Add(this.mtHelpPopup4);
            this.panParams.Controls.Add(this.mtHelpPopup2);
            this.panParams.Controls.Add(this.mtHelpPopup1);
            this.panParams.Controls.Add(this.cmbShapeBear);
            this.panParams.Controls.Add(this.labBear);
            this.panParams.Controls.Add(this.labBull);
            this.panParams.Controls.Add(this.c1Label11);
            this.panParams.Controls.Add(this.panel4);
            this.panParams.Controls.Add(this.cmbSize);
            this.panParams.Controls.Add(this.c1Label4);
            this.panParams.Controls.Add(this.cmbShapeBull);
            this.panParams.Controls.Add(this.c1Label3);
            this.panParams.Controls.Add(this.cmbPlace);
            this.panParams.Controls.Add(this.labPlace);
            this.panParams.Controls.Add(this.labParam);
            this.panParams.Controls.Add(this.c1Label10);
            this.panParams.Controls.Add(this.c1Label9);
            this.panParams.Controls.Add(this.c1Label8);
            this.panParams.Controls.Add(this.c1Label7);
            this.panParams.Controls.Add(this.c1Label6);
            this.panParams.Controls.Add(this.cmbNearPercent);
            this.panParams.Controls.Add(this.cmbShortPercent);
            this.panParams.Controls.Add(this.cmbSmallWickPercent);
            this.panParams.Controls.Add(this.cmbLongWickPercent);
            this.panParams.Controls.Add(this.cmbDojiPercent);
            this.panParams.Controls.Add(this.cmbRangeAveragePeriod);
            this.panParams.Controls.Add(this.c1Label5);
            this.panParams.Controls.Add(this.cmbTrendLength);
            this.panParams.Controls.Add(this.PatColorBull);
            this.panParams.Controls.Add(this.labSize);
            this.panParams.Controls.Add(this.PatColorBear);
            this.panParams.Dock = System.Windows.Forms.DockStyle.Left;
            this.panParams.Location = new System.Drawing.Point(0, 0);
            this.panParams.Name = "panParams";
            this.panParams.Size = new System.Drawing.Size(138, 419);
            this.panParams.TabIndex = 0;
            // 
            // mtHelpPopup7
            // 
            this.mtHelpPopup7.Faded = true;
            this.mtHelpPopup7.HelpText = resources.GetString("mtHelpPopup7.HelpText");
            this.mtHelpPopup7.HideOnMouseUp = true;
            this.mtHelpPopup7.Location = new System.Drawing.Point(105, 372);
            this.mtHelpPopup7.Name = "mtHelpPopup7";
            this.mtHelpPopup7.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup7.TabIndex = 77;
            this.ThemeController.SetTheme(this.mtHelpPopup7, "(default)");
            // 
            // mtHelpPopup5
            // 
            this.mtHelpPopup5.Faded = true;
            this.mtHelpPopup5.HelpText = "<b>Short Percent</b> - the body length, in % of <b>Range Average</b> (see&nbsp;above" +
    "), that would make the candle a short one.";
            this.mtHelpPopup5.HideOnMouseUp = true;
            this.mtHelpPopup5.Location = new System.Drawing.Point(105, 336);
            this.mtHelpPopup5.Name = "mtHelpPopup5";
            this.mtHelpPopup5.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup5.TabIndex = 76;
            this.ThemeController.SetTheme(this.mtHelpPopup5, "(default)");
            // 
            // mtHelpPopup6
            // 
            this.mtHelpPopup6.Faded = true;
            this.mtHelpPopup6.HelpText = @"<b>Small Wick Percent</b> - the length of the wick, in % of <b>Range Average</b> (see&nbsp;above), that would make it a short wick, suitable, for example, for <b>Doji</b> and <b>Maribozu</b> candles.";
            this.mtHelpPopup6.HideOnMouseUp = true;
            this.mtHelpPopup6.Location = new System.Drawing.Point(105, 300);
            this.mtHelpPopup6.Name = "mtHelpPopup6";
            this.mtHelpPopup6.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup6.TabIndex = 75;
            this.ThemeController.SetTheme(this.mtHelpPopup6, "(default)");
            // 
            // mtHelpPopup3
            // 
            this.mtHelpPopup3.Faded = true;
            this.mtHelpPopup3.HelpText = "<b>Long Wick Percent</b> - the length of the wick, in % of the candle body size, " +
    "that would make it a long wick.";
            this.mtHelpPopup3.HideOnMouseUp = true;
            this.mtHelpPopup3.Location = new System.Drawing.Point(105, 264);
            this.mtHelpPopup3.Name = "mtHelpPopup3";
            this.mtHelpPopup3.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup3.TabIndex = 74;
            this.ThemeController.SetTheme(this.mtHelpPopup3, "(default)");
            // 
            // mtHelpPopup4
            // 
            this.mtHelpPopup4.Faded = true;
            this.mtHelpPopup4.HelpText = "<b>Doji Percent</b> - the % of <b>Range Average</b> (see&nbsp;above) that is used" +
    " to determine the maximum candle body size for a Doji candle.";
            this.mtHelpPopup4.HideOnMouseUp = true;
            this.mtHelpPopup4.Location = new System.Drawing.Point(105, 228);
            this.mtHelpPopup4.Name = "mtHelpPopup4";
            this.mtHelpPopup4.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup4.TabIndex = 73;
            this.ThemeController.SetTheme(this.mtHelpPopup4, "(default)");
            // 
            // mtHelpPopup2
            // 
            this.mtHelpPopup2.Faded = true;
            this.mtHelpPopup2.HelpText = resources.GetString("mtHelpPopup2.HelpText");
            this.mtHelpPopup2.HideOnMouseUp = true;
            this.mtHelpPopup2.Location = new System.Drawing.Point(105, 192);
            this.mtHelpPopup2.Name = "mtHelpPopup2";
            this.mtHelpPopup2.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup2.TabIndex = 72;
            this.ThemeController.SetTheme(this.mtHelpPopup2, "(default)");
            // 
            // mtHelpPopup1
            // 
            this.mtHelpPopup1.Faded = true;
            this.mtHelpPopup1.HelpText = "<b>Trend Length</b> - the number of candles required to<br>establish the up or do" +
    "wn trend that precedes the pattern.";
            this.mtHelpPopup1.HideOnMouseUp = true;
            this.mtHelpPopup1.Location = new System.Drawing.Point(105, 156);
            this.mtHelpPopup1.Name = "mtHelpPopup1";
            this.mtHelpPopup1.Size = new System.Drawing.Size(16, 16);
            this.mtHelpPopup1.TabIndex = 71;
            this.ThemeController.SetTheme(this.mtHelpPopup1, "(default)");
            // 
            // cmbShapeBear
            // 
            this.cmbShapeBear.AllowColMove = false;
            this.cmbShapeBear.AllowColSelect = true;
            this.cmbShapeBear.AllowSort = false;
            this.cmbShapeBear.Caption = "";
            this.cmbShapeBear.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbShapeBear.ColumnHeaders = false;
            this.cmbShapeBear.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbShapeBear.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbShapeBear.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbShapeBear.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbShapeBear.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbShapeBear.ExtendRightColumn = true;
            this.cmbShapeBear.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.cmbShapeBear.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbShapeBear.Images"))));
            this.cmbShapeBear.ItemHeight = 18;
            this.cmbShapeBear.Location = new System.Drawing.Point(86, 47);
            this.cmbShapeBear.MatchEntryTimeout = ((long)(2000));
            this.cmbShapeBear.MaxDropDownItems = ((short)(16));
            this.cmbShapeBear.MaxLength = 32767;
            this.cmbShapeBear.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbShapeBear.Name = "cmbShapeBear";
            this.cmbShapeBear.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbShapeBear.SelectedBackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(250)))), ((int)(((byte)(210)))));
            this.cmbShapeBear.SelectedBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(228)))), ((int)(((byte)(145)))));
            this.cmbShapeBear.SelectedBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(178)))), ((int)(((byte)(102)))));
            this.cmbShapeBear.SelectedForeColor = System.Drawing.Color.Black;
            this.cmbShapeBear.Size = new System.Drawing.Size(48, 21);
            this.cmbShapeBear.TabIndex = 70;
            this.cmbShapeBear.Tag = "-1";
            this.cmbShapeBear.TextChanged += new System.EventHandler(this.cmbShapeBull_TextChanged);
            this.cmbShapeBear.PropBag = resources.GetString("cmbShapeBear.PropBag");
            // 
            // labBear
            // 
            this.labBear.AutoSize = true;
            this.labBear.BackColor = System.Drawing.Color.Transparent;
            this.labBear.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labBear.ForeColor = System.Drawing.Color.Black;
            this.labBear.Location = new System.Drawing.Point(20, 52);
            this.labBear.Name = "labBear";
            this.labBear.Size = new System.Drawing.Size(29, 13);
            this.labBear.TabIndex = 68;
            this.labBear.Tag = null;
            this.labBear.Text = "Bear";
            this.labBear.TextDetached = true;
            // 
            // labBull
            // 
            this.labBull.AutoSize = true;
            this.labBull.BackColor = System.Drawing.Color.Transparent;
            this.labBull.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labBull.ForeColor = System.Drawing.Color.Black;
            this.labBull.Location = new System.Drawing.Point(25, 25);
            this.labBull.Name = "labBull";
            this.labBull.Size = new System.Drawing.Size(24, 13);
            this.labBull.TabIndex = 67;
            this.labBull.Tag = null;
            this.labBull.Text = "Bull";
            this.labBull.TextDetached = true;
            // 
            // c1Label11
            // 
            this.c1Label11.AutoSize = true;
            this.c1Label11.BackColor = System.Drawing.Color.Transparent;
            this.c1Label11.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label11.ForeColor = System.Drawing.Color.Black;
            this.c1Label11.Location = new System.Drawing.Point(18, 132);
            this.c1Label11.Name = "c1Label11";
            this.c1Label11.Size = new System.Drawing.Size(104, 13);
            this.c1Label11.TabIndex = 66;
            this.c1Label11.Tag = "params";
            this.c1Label11.Text = "Common Parameters";
            this.c1Label11.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label11.TextDetached = true;
            this.c1Label11.UseFieldStyle = false;
            // 
            // panel4
            // 
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Location = new System.Drawing.Point(6, 139);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(127, 1);
            this.panel4.TabIndex = 65;
            this.panel4.Tag = "params";
            // 
            // cmbSize
            // 
            this.cmbSize.AllowColMove = false;
            this.cmbSize.AllowColSelect = true;
            this.cmbSize.AllowSort = false;
            this.cmbSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbSize.Caption = "";
            this.cmbSize.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbSize.ColumnHeaders = false;
            this.cmbSize.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbSize.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbSize.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbSize.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbSize.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbSize.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbSize.ExtendRightColumn = true;
            this.cmbSize.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbSize.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbSize.Images"))));
            this.cmbSize.Location = new System.Drawing.Point(33, 107);
            this.cmbSize.MatchEntryTimeout = ((long)(2000));
            this.cmbSize.MaxDropDownItems = ((short)(16));
            this.cmbSize.MaxLength = 32767;
            this.cmbSize.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbSize.Name = "cmbSize";
            this.cmbSize.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbSize.Size = new System.Drawing.Size(46, 19);
            this.cmbSize.TabIndex = 3;
            this.cmbSize.PropBag = resources.GetString("cmbSize.PropBag");
            // 
            // c1Label4
            // 
            this.c1Label4.AutoSize = true;
            this.c1Label4.BackColor = System.Drawing.Color.Transparent;
            this.c1Label4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label4.ForeColor = System.Drawing.Color.Black;
            this.c1Label4.Location = new System.Drawing.Point(14, 2);
            this.c1Label4.Name = "c1Label4";
            this.c1Label4.Size = new System.Drawing.Size(68, 13);
            this.c1Label4.TabIndex = 38;
            this.c1Label4.Tag = null;
            this.c1Label4.Text = "Default Color";
            this.c1Label4.TextDetached = true;
            // 
            // cmbShapeBull
            // 
            this.cmbShapeBull.AllowColMove = false;
            this.cmbShapeBull.AllowColSelect = true;
            this.cmbShapeBull.AllowSort = false;
            this.cmbShapeBull.Caption = "";
            this.cmbShapeBull.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbShapeBull.ColumnHeaders = false;
            this.cmbShapeBull.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbShapeBull.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbShapeBull.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbShapeBull.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbShapeBull.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbShapeBull.ExtendRightColumn = true;
            this.cmbShapeBull.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.cmbShapeBull.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbShapeBull.Images"))));
            this.cmbShapeBull.ItemHeight = 18;
            this.cmbShapeBull.Location = new System.Drawing.Point(86, 19);
            this.cmbShapeBull.MatchEntryTimeout = ((long)(2000));
            this.cmbShapeBull.MaxDropDownItems = ((short)(16));
            this.cmbShapeBull.MaxLength = 32767;
            this.cmbShapeBull.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbShapeBull.Name = "cmbShapeBull";
            this.cmbShapeBull.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbShapeBull.SelectedBackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(250)))), ((int)(((byte)(210)))));
            this.cmbShapeBull.SelectedBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(228)))), ((int)(((byte)(145)))));
            this.cmbShapeBull.SelectedBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(178)))), ((int)(((byte)(102)))));
            this.cmbShapeBull.SelectedForeColor = System.Drawing.Color.Black;
            this.cmbShapeBull.Size = new System.Drawing.Size(48, 21);
            this.cmbShapeBull.TabIndex = 1;
            this.cmbShapeBull.Tag = "1";
            this.cmbShapeBull.TextChanged += new System.EventHandler(this.cmbShapeBull_TextChanged);
            this.cmbShapeBull.PropBag = resources.GetString("cmbShapeBull.PropBag");
            // 
            // c1Label3
            // 
            this.c1Label3.AutoSize = true;
            this.c1Label3.BackColor = System.Drawing.Color.Transparent;
            this.c1Label3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label3.ForeColor = System.Drawing.Color.Black;
            this.c1Label3.Location = new System.Drawing.Point(83, 2);
            this.c1Label3.Name = "c1Label3";
            this.c1Label3.Size = new System.Drawing.Size(38, 13);
            this.c1Label3.TabIndex = 37;
            this.c1Label3.Tag = null;
            this.c1Label3.Text = "Shape";
            this.c1Label3.TextDetached = true;
            // 
            // cmbPlace
            // 
            this.cmbPlace.AllowColMove = false;
            this.cmbPlace.AllowColSelect = true;
            this.cmbPlace.AllowSort = false;
            this.cmbPlace.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbPlace.Caption = "";
            this.cmbPlace.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbPlace.ColumnHeaders = false;
            this.cmbPlace.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbPlace.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbPlace.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbPlace.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbPlace.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbPlace.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbPlace.ExtendRightColumn = true;
            this.cmbPlace.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbPlace.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbPlace.Images"))));
            this.cmbPlace.Location = new System.Drawing.Point(33, 79);
            this.cmbPlace.MatchEntryTimeout = ((long)(2000));
            this.cmbPlace.MaxDropDownItems = ((short)(16));
            this.cmbPlace.MaxLength = 32767;
            this.cmbPlace.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbPlace.Name = "cmbPlace";
            this.cmbPlace.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbPlace.Size = new System.Drawing.Size(101, 19);
            this.cmbPlace.TabIndex = 2;
            this.cmbPlace.PropBag = resources.GetString("cmbPlace.PropBag");
            // 
            // labPlace
            // 
            this.labPlace.AutoSize = true;
            this.labPlace.BackColor = System.Drawing.Color.Transparent;
            this.labPlace.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labPlace.ForeColor = System.Drawing.Color.Black;
            this.labPlace.Location = new System.Drawing.Point(0, 83);
            this.labPlace.Name = "labPlace";
            this.labPlace.Size = new System.Drawing.Size(34, 13);
            this.labPlace.TabIndex = 61;
            this.labPlace.Tag = null;
            this.labPlace.Text = "Place";
            this.labPlace.TextDetached = true;
            // 
            // labParam
            // 
            this.labParam.AutoSize = true;
            this.labParam.BackColor = System.Drawing.Color.Transparent;
            this.labParam.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labParam.ForeColor = System.Drawing.Color.Black;
            this.labParam.Location = new System.Drawing.Point(13, 151);
            this.labParam.Name = "labParam";
            this.labParam.Size = new System.Drawing.Size(40, 26);
            this.labParam.TabIndex = 40;
            this.labParam.Tag = "params";
            this.labParam.Text = "Trend\r\nLength";
            this.labParam.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.labParam.TextDetached = true;
            this.labParam.UseFieldStyle = false;
            // 
            // c1Label10
            // 
            this.c1Label10.AutoSize = true;
            this.c1Label10.BackColor = System.Drawing.Color.Transparent;
            this.c1Label10.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label10.ForeColor = System.Drawing.Color.Black;
            this.c1Label10.Location = new System.Drawing.Point(12, 374);
            this.c1Label10.Name = "c1Label10";
            this.c1Label10.Size = new System.Drawing.Size(41, 13);
            this.c1Label10.TabIndex = 53;
            this.c1Label10.Tag = "params";
            this.c1Label10.Text = "Near %";
            this.c1Label10.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label10.TextDetached = true;
            // 
            // c1Label9
            // 
            this.c1Label9.AutoSize = true;
            this.c1Label9.BackColor = System.Drawing.Color.Transparent;
            this.c1Label9.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label9.ForeColor = System.Drawing.Color.Black;
            this.c1Label9.Location = new System.Drawing.Point(2, 331);
            this.c1Label9.Name = "c1Label9";
            this.c1Label9.Size = new System.Drawing.Size(51, 26);
            this.c1Label9.TabIndex = 52;
            this.c1Label9.Tag = "params";
            this.c1Label9.Text = "Short\r\nCandle %";
            this.c1Label9.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label9.TextDetached = true;
            // 
            // c1Label8
            // 
            this.c1Label8.AutoSize = true;
            this.c1Label8.BackColor = System.Drawing.Color.Transparent;
            this.c1Label8.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label8.ForeColor = System.Drawing.Color.Black;
            this.c1Label8.Location = new System.Drawing.Point(10, 295);
            this.c1Label8.Name = "c1Label8";
            this.c1Label8.Size = new System.Drawing.Size(43, 26);
            this.c1Label8.TabIndex = 51;
            this.c1Label8.Tag = "params";
            this.c1Label8.Text = "Small\r\nWick %";
            this.c1Label8.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label8.TextDetached = true;
            // 
            // c1Label7
            // 
            this.c1Label7.AutoSize = true;
            this.c1Label7.BackColor = System.Drawing.Color.Transparent;
            this.c1Label7.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label7.ForeColor = System.Drawing.Color.Black;
            this.c1Label7.Location = new System.Drawing.Point(10, 259);
            this.c1Label7.Name = "c1Label7";
            this.c1Label7.Size = new System.Drawing.Size(43, 26);
            this.c1Label7.TabIndex = 50;
            this.c1Label7.Tag = "params";
            this.c1Label7.Text = "Long\r\nWick %";
            this.c1Label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label7.TextDetached = true;
            // 
            // c1Label6
            // 
            this.c1Label6.AutoSize = true;
            this.c1Label6.BackColor = System.Drawing.Color.Transparent;
            this.c1Label6.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label6.ForeColor = System.Drawing.Color.Black;
            this.c1Label6.Location = new System.Drawing.Point(17, 230);
            this.c1Label6.Name = "c1Label6";
            this.c1Label6.Size = new System.Drawing.Size(36, 13);
            this.c1Label6.TabIndex = 49;
            this.c1Label6.Tag = "params";
            this.c1Label6.Text = "Doji %";
            this.c1Label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label6.TextDetached = true;
            // 
            // cmbNearPercent
            // 
            this.cmbNearPercent.AllowColMove = false;
            this.cmbNearPercent.AllowColSelect = true;
            this.cmbNearPercent.AllowSort = false;
            this.cmbNearPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbNearPercent.Caption = "";
            this.cmbNearPercent.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbNearPercent.ColumnHeaders = false;
            this.cmbNearPercent.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbNearPercent.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbNearPercent.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbNearPercent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbNearPercent.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbNearPercent.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbNearPercent.ExtendRightColumn = true;
            this.cmbNearPercent.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbNearPercent.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbNearPercent.Images"))));
            this.cmbNearPercent.Location = new System.Drawing.Point(56, 370);
            this.cmbNearPercent.MatchEntryTimeout = ((long)(2000));
            this.cmbNearPercent.MaxDropDownItems = ((short)(16));
            this.cmbNearPercent.MaxLength = 32767;
            this.cmbNearPercent.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbNearPercent.Name = "cmbNearPercent";
            this.cmbNearPercent.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbNearPercent.Size = new System.Drawing.Size(46, 19);
            this.cmbNearPercent.TabIndex = 10;
            this.cmbNearPercent.Tag = "params";
            this.cmbNearPercent.PropBag = resources.GetString("cmbNearPercent.PropBag");
            // 
            // cmbShortPercent
            // 
            this.cmbShortPercent.AllowColMove = false;
            this.cmbShortPercent.AllowColSelect = true;
            this.cmbShortPercent.AllowSort = false;
            this.cmbShortPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbShortPercent.Caption = "";
            this.cmbShortPercent.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbShortPercent.ColumnHeaders = false;
            this.cmbShortPercent.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbShortPercent.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbShortPercent.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbShortPercent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbShortPercent.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbShortPercent.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbShortPercent.ExtendRightColumn = true;
            this.cmbShortPercent.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbShortPercent.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbShortPercent.Images"))));
            this.cmbShortPercent.Location = new System.Drawing.Point(56, 334);
            this.cmbShortPercent.MatchEntryTimeout = ((long)(2000));
            this.cmbShortPercent.MaxDropDownItems = ((short)(16));
            this.cmbShortPercent.MaxLength = 32767;
            this.cmbShortPercent.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbShortPercent.Name = "cmbShortPercent";
            this.cmbShortPercent.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbShortPercent.Size = new System.Drawing.Size(46, 19);
            this.cmbShortPercent.TabIndex = 9;
            this.cmbShortPercent.Tag = "params";
            this.cmbShortPercent.PropBag = resources.GetString("cmbShortPercent.PropBag");
            // 
            // cmbSmallWickPercent
            // 
            this.cmbSmallWickPercent.AllowColMove = false;
            this.cmbSmallWickPercent.AllowColSelect = true;
            this.cmbSmallWickPercent.AllowSort = false;
            this.cmbSmallWickPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbSmallWickPercent.Caption = "";
            this.cmbSmallWickPercent.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbSmallWickPercent.ColumnHeaders = false;
            this.cmbSmallWickPercent.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbSmallWickPercent.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbSmallWickPercent.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbSmallWickPercent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbSmallWickPercent.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbSmallWickPercent.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbSmallWickPercent.ExtendRightColumn = true;
            this.cmbSmallWickPercent.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbSmallWickPercent.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbSmallWickPercent.Images"))));
            this.cmbSmallWickPercent.Location = new System.Drawing.Point(56, 298);
            this.cmbSmallWickPercent.MatchEntryTimeout = ((long)(2000));
            this.cmbSmallWickPercent.MaxDropDownItems = ((short)(16));
            this.cmbSmallWickPercent.MaxLength = 32767;
            this.cmbSmallWickPercent.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbSmallWickPercent.Name = "cmbSmallWickPercent";
            this.cmbSmallWickPercent.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbSmallWickPercent.Size = new System.Drawing.Size(46, 19);
            this.cmbSmallWickPercent.TabIndex = 8;
            this.cmbSmallWickPercent.Tag = "params";
            this.cmbSmallWickPercent.PropBag = resources.GetString("cmbSmallWickPercent.PropBag");
            // 
            // cmbLongWickPercent
            // 
            this.cmbLongWickPercent.AllowColMove = false;
            this.cmbLongWickPercent.AllowColSelect = true;
            this.cmbLongWickPercent.AllowSort = false;
            this.cmbLongWickPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbLongWickPercent.Caption = "";
            this.cmbLongWickPercent.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbLongWickPercent.ColumnHeaders = false;
            this.cmbLongWickPercent.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbLongWickPercent.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbLongWickPercent.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbLongWickPercent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbLongWickPercent.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbLongWickPercent.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbLongWickPercent.ExtendRightColumn = true;
            this.cmbLongWickPercent.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbLongWickPercent.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbLongWickPercent.Images"))));
            this.cmbLongWickPercent.Location = new System.Drawing.Point(56, 262);
            this.cmbLongWickPercent.MatchEntryTimeout = ((long)(2000));
            this.cmbLongWickPercent.MaxDropDownItems = ((short)(16));
            this.cmbLongWickPercent.MaxLength = 32767;
            this.cmbLongWickPercent.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbLongWickPercent.Name = "cmbLongWickPercent";
            this.cmbLongWickPercent.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbLongWickPercent.Size = new System.Drawing.Size(46, 19);
            this.cmbLongWickPercent.TabIndex = 7;
            this.cmbLongWickPercent.Tag = "params";
            this.cmbLongWickPercent.PropBag = resources.GetString("cmbLongWickPercent.PropBag");
            // 
            // cmbDojiPercent
            // 
            this.cmbDojiPercent.AllowColMove = false;
            this.cmbDojiPercent.AllowColSelect = true;
            this.cmbDojiPercent.AllowSort = false;
            this.cmbDojiPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbDojiPercent.Caption = "";
            this.cmbDojiPercent.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbDojiPercent.ColumnHeaders = false;
            this.cmbDojiPercent.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbDojiPercent.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbDojiPercent.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbDojiPercent.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbDojiPercent.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbDojiPercent.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbDojiPercent.ExtendRightColumn = true;
            this.cmbDojiPercent.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbDojiPercent.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbDojiPercent.Images"))));
            this.cmbDojiPercent.Location = new System.Drawing.Point(56, 226);
            this.cmbDojiPercent.MatchEntryTimeout = ((long)(2000));
            this.cmbDojiPercent.MaxDropDownItems = ((short)(16));
            this.cmbDojiPercent.MaxLength = 32767;
            this.cmbDojiPercent.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbDojiPercent.Name = "cmbDojiPercent";
            this.cmbDojiPercent.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbDojiPercent.Size = new System.Drawing.Size(46, 19);
            this.cmbDojiPercent.TabIndex = 6;
            this.cmbDojiPercent.Tag = "params";
            this.cmbDojiPercent.PropBag = resources.GetString("cmbDojiPercent.PropBag");
            // 
            // cmbRangeAveragePeriod
            // 
            this.cmbRangeAveragePeriod.AllowColMove = false;
            this.cmbRangeAveragePeriod.AllowColSelect = true;
            this.cmbRangeAveragePeriod.AllowSort = false;
            this.cmbRangeAveragePeriod.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbRangeAveragePeriod.Caption = "";
            this.cmbRangeAveragePeriod.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbRangeAveragePeriod.ColumnHeaders = false;
            this.cmbRangeAveragePeriod.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbRangeAveragePeriod.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbRangeAveragePeriod.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbRangeAveragePeriod.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbRangeAveragePeriod.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbRangeAveragePeriod.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbRangeAveragePeriod.ExtendRightColumn = true;
            this.cmbRangeAveragePeriod.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbRangeAveragePeriod.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbRangeAveragePeriod.Images"))));
            this.cmbRangeAveragePeriod.Location = new System.Drawing.Point(56, 190);
            this.cmbRangeAveragePeriod.MatchEntryTimeout = ((long)(2000));
            this.cmbRangeAveragePeriod.MaxDropDownItems = ((short)(16));
            this.cmbRangeAveragePeriod.MaxLength = 32767;
            this.cmbRangeAveragePeriod.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbRangeAveragePeriod.Name = "cmbRangeAveragePeriod";
            this.cmbRangeAveragePeriod.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbRangeAveragePeriod.Size = new System.Drawing.Size(46, 19);
            this.cmbRangeAveragePeriod.TabIndex = 5;
            this.cmbRangeAveragePeriod.Tag = "params";
            this.cmbRangeAveragePeriod.PropBag = resources.GetString("cmbRangeAveragePeriod.PropBag");
            // 
            // c1Label5
            // 
            this.c1Label5.AutoSize = true;
            this.c1Label5.BackColor = System.Drawing.Color.Transparent;
            this.c1Label5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label5.ForeColor = System.Drawing.Color.Black;
            this.c1Label5.Location = new System.Drawing.Point(6, 181);
            this.c1Label5.Name = "c1Label5";
            this.c1Label5.Size = new System.Drawing.Size(47, 39);
            this.c1Label5.TabIndex = 42;
            this.c1Label5.Tag = "params";
            this.c1Label5.Text = "Range\r\nAverage\r\nPeriod";
            this.c1Label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.c1Label5.TextDetached = true;
            // 
            // cmbTrendLength
            // 
            this.cmbTrendLength.AllowColMove = false;
            this.cmbTrendLength.AllowColSelect = true;
            this.cmbTrendLength.AllowSort = false;
            this.cmbTrendLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbTrendLength.Caption = "";
            this.cmbTrendLength.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbTrendLength.ColumnHeaders = false;
            this.cmbTrendLength.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbTrendLength.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbTrendLength.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbTrendLength.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbTrendLength.EditorBackColor = System.Drawing.SystemColors.Window;
            this.cmbTrendLength.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbTrendLength.ExtendRightColumn = true;
            this.cmbTrendLength.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
            this.cmbTrendLength.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbTrendLength.Images"))));
            this.cmbTrendLength.Location = new System.Drawing.Point(56, 154);
            this.cmbTrendLength.MatchEntryTimeout = ((long)(2000));
            this.cmbTrendLength.MaxDropDownItems = ((short)(16));
            this.cmbTrendLength.MaxLength = 32767;
            this.cmbTrendLength.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbTrendLength.Name = "cmbTrendLength";
            this.cmbTrendLength.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbTrendLength.Size = new System.Drawing.Size(46, 19);
            this.cmbTrendLength.TabIndex = 4;
            this.cmbTrendLength.Tag = "params";
            this.cmbTrendLength.PropBag = resources.GetString("cmbTrendLength.PropBag");
            // 
            // PatColorBull
            // 
            this.PatColorBull.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PatColorBull.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
            this.PatColorBull.LabelText = "";
            this.PatColorBull.LabelVisible = true;
            this.PatColorBull.LineStyleOnRight = false;
            this.PatColorBull.Location = new System.Drawing.Point(39, 8);
            this.PatColorBull.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.PatColorBull.Name = "PatColorBull";
            this.PatColorBull.ShowLineStyle = false;
            this.PatColorBull.ShowThickness = false;
            this.PatColorBull.Size = new System.Drawing.Size(52, 33);
            this.PatColorBull.TabIndex = 0;
            this.PatColorBull.Tag = "1";
            this.PatColorBull.ValueChanged += new System.ComponentModel.PropertyChangedEventHandler(this.PatColor_ValueChanged);
            // 
            // labSize
            // 
            this.labSize.AutoSize = true;
            this.labSize.BackColor = System.Drawing.Color.Transparent;
            this.labSize.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labSize.ForeColor = System.Drawing.Color.Black;
            this.labSize.Location = new System.Drawing.Point(7, 111);
            this.labSize.Name = "labSize";
            this.labSize.Size = new System.Drawing.Size(27, 13);
            this.labSize.TabIndex = 63;
            this.labSize.Tag = null;
            this.labSize.Text = "Size";
            this.labSize.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.labSize.TextDetached = true;
            this.labSize.UseFieldStyle = false;
            // 
            // PatColorBear
            // 
            this.PatColorBear.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PatColorBear.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
            this.PatColorBear.LabelText = "";
            this.PatColorBear.LabelVisible = true;
            this.PatColorBear.LineStyleOnRight = false;
            this.PatColorBear.Location = new System.Drawing.Point(39, 36);
            this.PatColorBear.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.PatColorBear.Name = "PatColorBear";
            this.PatColorBear.ShowLineStyle = false;
            this.PatColorBear.ShowThickness = false;
            this.PatColorBear.Size = new System.Drawing.Size(52, 33);
            this.PatColorBear.TabIndex = 69;
            this.PatColorBear.Tag = "-1";
            this.PatColorBear.ValueChanged += new System.ComponentModel.PropertyChangedEventHandler(this.PatColor_ValueChanged);
            // 
            // panFilter
            // 
            this.panFilter.Controls.Add(this.cbBear);
            this.panFilter.Controls.Add(this.cbBull);
            this.panFilter.Controls.Add(this.panel3);
            this.panFilter.Controls.Add(this.cbCandles5);
            this.panFilter.Controls.Add(this.cbCandles4);
            this.panFilter.Controls.Add(this.cbCandles3);
            this.panFilter.Controls.Add(this.cbCandles2);
            this.panFilter.Controls.Add(this.cbCandles1);
            this.panFilter.Controls.Add(this.labCandles);
            this.panFilter.Controls.Add(this.cbContinuation);
            this.panFilter.Controls.Add(this.cbReversal);
            this.panFilter.Controls.Add(this.c1InputPanel1);
            this.panFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panFilter.Location = new System.Drawing.Point(138, 0);
            this.panFilter.Name = "panFilter";
            this.panFilter.Size = new System.Drawing.Size(883, 27);
            this.panFilter.TabIndex = 3;
            // 
            // cbBear
            // 
            this.cbBear.AutoSize = true;
            this.cbBear.BackColor = System.Drawing.Color.Transparent;
            this.cbBear.BorderColor = System.Drawing.Color.Transparent;
            this.cbBear.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbBear.Checked = true;
            this.cbBear.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbBear.ForeColor = System.Drawing.Color.Black;
            this.cbBear.Location = new System.Drawing.Point(346, 4);
            this.cbBear.Name = "cbBear";
            this.cbBear.Padding = new System.Windows.Forms.Padding(1);
            this.cbBear.Size = new System.Drawing.Size(50, 19);
            this.cbBear.TabIndex = 10;
            this.cbBear.Tag = "Rev";
            this.cbBear.Text = "Bear";
            this.cbBear.UseVisualStyleBackColor = true;
            this.cbBear.Value = true;
            this.cbBear.Click += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbBull
            // 
            this.cbBull.AutoSize = true;
            this.cbBull.BackColor = System.Drawing.Color.Transparent;
            this.cbBull.BorderColor = System.Drawing.Color.Transparent;
            this.cbBull.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbBull.Checked = true;
            this.cbBull.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbBull.ForeColor = System.Drawing.Color.Black;
            this.cbBull.Location = new System.Drawing.Point(302, 4);
            this.cbBull.Name = "cbBull";
            this.cbBull.Padding = new System.Windows.Forms.Padding(1);
            this.cbBull.Size = new System.Drawing.Size(45, 19);
            this.cbBull.TabIndex = 9;
            this.cbBull.Tag = "Rev";
            this.cbBull.Text = "Bull";
            this.cbBull.UseVisualStyleBackColor = true;
            this.cbBull.Value = true;
            this.cbBull.Click += new System.EventHandler(this.cbFilter_Click);
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(74, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1, 27);
            this.panel3.TabIndex = 2;
            // 
            // cbCandles5
            // 
            this.cbCandles5.AutoSize = true;
            this.cbCandles5.BackColor = System.Drawing.Color.Transparent;
            this.cbCandles5.BorderColor = System.Drawing.Color.Transparent;
            this.cbCandles5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbCandles5.Checked = true;
            this.cbCandles5.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCandles5.ForeColor = System.Drawing.Color.Black;
            this.cbCandles5.Location = new System.Drawing.Point(591, 4);
            this.cbCandles5.Name = "cbCandles5";
            this.cbCandles5.Padding = new System.Windows.Forms.Padding(1);
            this.cbCandles5.Size = new System.Drawing.Size(34, 19);
            this.cbCandles5.TabIndex = 8;
            this.cbCandles5.Tag = "5";
            this.cbCandles5.Text = "5";
            this.cbCandles5.UseVisualStyleBackColor = true;
            this.cbCandles5.Value = true;
            this.cbCandles5.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbCandles4
            // 
            this.cbCandles4.AutoSize = true;
            this.cbCandles4.BackColor = System.Drawing.Color.Transparent;
            this.cbCandles4.BorderColor = System.Drawing.Color.Transparent;
            this.cbCandles4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbCandles4.Checked = true;
            this.cbCandles4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCandles4.ForeColor = System.Drawing.Color.Black;
            this.cbCandles4.Location = new System.Drawing.Point(557, 4);
            this.cbCandles4.Name = "cbCandles4";
            this.cbCandles4.Padding = new System.Windows.Forms.Padding(1);
            this.cbCandles4.Size = new System.Drawing.Size(34, 19);
            this.cbCandles4.TabIndex = 7;
            this.cbCandles4.Tag = "4";
            this.cbCandles4.Text = "4";
            this.cbCandles4.UseVisualStyleBackColor = true;
            this.cbCandles4.Value = true;
            this.cbCandles4.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbCandles3
            // 
            this.cbCandles3.AutoSize = true;
            this.cbCandles3.BackColor = System.Drawing.Color.Transparent;
            this.cbCandles3.BorderColor = System.Drawing.Color.Transparent;
            this.cbCandles3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbCandles3.Checked = true;
            this.cbCandles3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCandles3.ForeColor = System.Drawing.Color.Black;
            this.cbCandles3.Location = new System.Drawing.Point(523, 4);
            this.cbCandles3.Name = "cbCandles3";
            this.cbCandles3.Padding = new System.Windows.Forms.Padding(1);
            this.cbCandles3.Size = new System.Drawing.Size(34, 19);
            this.cbCandles3.TabIndex = 6;
            this.cbCandles3.Tag = "3";
            this.cbCandles3.Text = "3";
            this.cbCandles3.UseVisualStyleBackColor = true;
            this.cbCandles3.Value = true;
            this.cbCandles3.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbCandles2
            // 
            this.cbCandles2.AutoSize = true;
            this.cbCandles2.BackColor = System.Drawing.Color.Transparent;
            this.cbCandles2.BorderColor = System.Drawing.Color.Transparent;
            this.cbCandles2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbCandles2.Checked = true;
            this.cbCandles2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCandles2.ForeColor = System.Drawing.Color.Black;
            this.cbCandles2.Location = new System.Drawing.Point(489, 4);
            this.cbCandles2.Name = "cbCandles2";
            this.cbCandles2.Padding = new System.Windows.Forms.Padding(1);
            this.cbCandles2.Size = new System.Drawing.Size(34, 19);
            this.cbCandles2.TabIndex = 5;
            this.cbCandles2.Tag = "2";
            this.cbCandles2.Text = "2";
            this.cbCandles2.UseVisualStyleBackColor = true;
            this.cbCandles2.Value = true;
            this.cbCandles2.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbCandles1
            // 
            this.cbCandles1.AutoSize = true;
            this.cbCandles1.BackColor = System.Drawing.Color.Transparent;
            this.cbCandles1.BorderColor = System.Drawing.Color.Transparent;
            this.cbCandles1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbCandles1.Checked = true;
            this.cbCandles1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCandles1.ForeColor = System.Drawing.Color.Black;
            this.cbCandles1.Location = new System.Drawing.Point(455, 4);
            this.cbCandles1.Name = "cbCandles1";
            this.cbCandles1.Padding = new System.Windows.Forms.Padding(1);
            this.cbCandles1.Size = new System.Drawing.Size(34, 19);
            this.cbCandles1.TabIndex = 4;
            this.cbCandles1.Tag = "1";
            this.cbCandles1.Text = "1";
            this.cbCandles1.UseVisualStyleBackColor = true;
            this.cbCandles1.Value = true;
            this.cbCandles1.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // labCandles
            // 
            this.labCandles.AutoSize = true;
            this.labCandles.BackColor = System.Drawing.Color.Transparent;
            this.labCandles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labCandles.ForeColor = System.Drawing.Color.Black;
            this.labCandles.Location = new System.Drawing.Point(404, 6);
            this.labCandles.Name = "labCandles";
            this.labCandles.Size = new System.Drawing.Size(48, 13);
            this.labCandles.TabIndex = 5;
            this.labCandles.Tag = null;
            this.labCandles.Text = "Candles:";
            this.labCandles.TextDetached = true;
            this.labCandles.Value = "4";
            // 
            // cbContinuation
            // 
            this.cbContinuation.AutoSize = true;
            this.cbContinuation.BackColor = System.Drawing.Color.Transparent;
            this.cbContinuation.BorderColor = System.Drawing.Color.Transparent;
            this.cbContinuation.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbContinuation.Checked = true;
            this.cbContinuation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbContinuation.ForeColor = System.Drawing.Color.Black;
            this.cbContinuation.Location = new System.Drawing.Point(208, 4);
            this.cbContinuation.Name = "cbContinuation";
            this.cbContinuation.Padding = new System.Windows.Forms.Padding(1);
            this.cbContinuation.Size = new System.Drawing.Size(87, 19);
            this.cbContinuation.TabIndex = 3;
            this.cbContinuation.Tag = "Cont";
            this.cbContinuation.Text = "Continuation";
            this.cbContinuation.UseVisualStyleBackColor = true;
            this.cbContinuation.Value = true;
            this.cbContinuation.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // cbReversal
            // 
            this.cbReversal.AutoSize = true;
            this.cbReversal.BackColor = System.Drawing.Color.Transparent;
            this.cbReversal.BorderColor = System.Drawing.Color.Transparent;
            this.cbReversal.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbReversal.Checked = true;
            this.cbReversal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbReversal.ForeColor = System.Drawing.Color.Black;
            this.cbReversal.Location = new System.Drawing.Point(142, 4);
            this.cbReversal.Name = "cbReversal";
            this.cbReversal.Padding = new System.Windows.Forms.Padding(1);
            this.cbReversal.Size = new System.Drawing.Size(70, 19);
            this.cbReversal.TabIndex = 2;
            this.cbReversal.Tag = "Rev";
            this.cbReversal.Text = "Reversal";
            this.cbReversal.UseVisualStyleBackColor = true;
            this.cbReversal.Value = true;
            this.cbReversal.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            // 
            // c1InputPanel1
            // 
            this.c1InputPanel1.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
            this.c1InputPanel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.c1InputPanel1.Items.Add(this.cbShowAll);
            this.c1InputPanel1.Items.Add(this.cbFilter);
            this.c1InputPanel1.Location = new System.Drawing.Point(-9, 2);
            this.c1InputPanel1.Name = "c1InputPanel1";
            this.c1InputPanel1.Size = new System.Drawing.Size(187, 30);
            this.c1InputPanel1.TabIndex = 11;
            //
            // cbShowAll
            //
            this.cbShowAll.Break = C1.Win.C1InputPanel.BreakType.Column;
            this.cbShowAll.Checked = true;
            this.cbShowAll.Name = "cbShowAll";
            this.cbShowAll.Tag = "All";
            this.cbShowAll.Text = "Show All";
            this.cbShowAll.CheckedChanged += new System.EventHandler(this.cbFilter_Click);
            this.cbShowAll.SelectedIndexChanged += new System.EventHandler(this.cbShowAll_SelectedIndexChanged);
            //
            // cbFilter
            //
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Tag = "Filt";
            this.cbFilter.Text = "Filter";
            this.cbFilter.CheckedChanged += new System.EventHandler(this.cbFilter_Click);

            // 
            // EditPanel
            // 
            this.EditPanel.Controls.Add(this.labEditBear);
            this.EditPanel.Controls.Add(this.btReset);
            this.EditPanel.Controls.Add(this.EditShapeBull);
            this.EditPanel.Controls.Add(this.labEditShape);
            this.EditPanel.Controls.Add(this.EditShapeBear);
            this.EditPanel.Controls.Add(this.EditColorBear);
            this.EditPanel.Controls.Add(this.EditColorBull);
            this.EditPanel.Location = new System.Drawing.Point(270, 149);
            this.EditPanel.Name = "EditPanel";
            this.EditPanel.Size = new System.Drawing.Size(186, 100);
            this.EditPanel.TabIndex = 40;
            this.EditPanel.Visible = false;
            // 
            // labEditBear
            // 
            this.labEditBear.AutoSize = true;
            this.labEditBear.BackColor = System.Drawing.Color.Transparent;
            this.labEditBear.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labEditBear.ForeColor = System.Drawing.Color.Black;
            this.labEditBear.Location = new System.Drawing.Point(12, 41);
            this.labEditBear.Name = "labEditBear";
            this.labEditBear.Size = new System.Drawing.Size(58, 13);
            this.labEditBear.TabIndex = 46;
            this.labEditBear.Tag = null;
            this.labEditBear.Text = "Col/Shape";
            this.labEditBear.TextDetached = true;
            // 
            // btReset
            // 
            this.btReset.Image = global::PRIRONOR.Properties.Resources.DeleteSmall;
            this.btReset.InitialImage = null;
            this.btReset.Location = new System.Drawing.Point(156, 61);
            this.btReset.Name = "btReset";
            this.btReset.Size = new System.Drawing.Size(16, 16);
            this.btReset.TabIndex = 43;
            this.btReset.TabStop = false;
            this.btReset.Click += new System.EventHandler(this.btReset_Click);
            // 
            // EditShapeBull
            // 
            this.EditShapeBull.AllowColMove = false;
            this.EditShapeBull.AllowColSelect = true;
            this.EditShapeBull.AllowSort = false;
            this.EditShapeBull.Caption = "";
            this.EditShapeBull.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.EditShapeBull.ColumnHeaders = false;
            this.EditShapeBull.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.EditShapeBull.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.EditShapeBull.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.EditShapeBull.EditorBackColor = System.Drawing.SystemColors.Window;
            this.EditShapeBull.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.EditShapeBull.ExtendRightColumn = true;
            this.EditShapeBull.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.EditShapeBull.Images.Add(((System.Drawing.Image)(resources.GetObject("EditShapeBull.Images"))));
            this.EditShapeBull.ItemHeight = 18;
            this.EditShapeBull.Location = new System.Drawing.Point(81, 54);
            this.EditShapeBull.MatchEntryTimeout = ((long)(2000));
            this.EditShapeBull.MaxDropDownItems = ((short)(16));
            this.EditShapeBull.MaxLength = 32767;
            this.EditShapeBull.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.EditShapeBull.Name = "EditShapeBull";
            this.EditShapeBull.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.EditShapeBull.SelectedBackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(250)))), ((int)(((byte)(210)))));
            this.EditShapeBull.SelectedBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(228)))), ((int)(((byte)(145)))));
            this.EditShapeBull.SelectedBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(178)))), ((int)(((byte)(102)))));
            this.EditShapeBull.SelectedForeColor = System.Drawing.Color.Black;
            this.EditShapeBull.Size = new System.Drawing.Size(43, 23);
            this.EditShapeBull.TabIndex = 1;
            this.EditShapeBull.Tag = "1";
            this.EditShapeBull.TextChanged += new System.EventHandler(this.EditShape_TextChanged);
            this.EditShapeBull.PropBag = resources.GetString("EditShapeBull.PropBag");
            // 
            // labEditShape
            // 
            this.labEditShape.AutoSize = true;
            this.labEditShape.BackColor = System.Drawing.Color.Transparent;
            this.labEditShape.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labEditShape.ForeColor = System.Drawing.Color.Black;
            this.labEditShape.Location = new System.Drawing.Point(17, 17);
            this.labEditShape.Name = "labEditShape";
            this.labEditShape.Size = new System.Drawing.Size(58, 13);
            this.labEditShape.TabIndex = 40;
            this.labEditShape.Tag = null;
            this.labEditShape.Text = "Col/Shape";
            this.labEditShape.TextDetached = true;
            // 
            // EditShapeBear
            // 
            this.EditShapeBear.AllowColMove = false;
            this.EditShapeBear.AllowColSelect = true;
            this.EditShapeBear.AllowSort = false;
            this.EditShapeBear.Caption = "";
            this.EditShapeBear.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.EditShapeBear.ColumnHeaders = false;
            this.EditShapeBear.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.EditShapeBear.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.EditShapeBear.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.EditShapeBear.EditorBackColor = System.Drawing.SystemColors.Window;
            this.EditShapeBear.EditorFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.EditShapeBear.ExtendRightColumn = true;
            this.EditShapeBear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, 0);
            this.EditShapeBear.Images.Add(((System.Drawing.Image)(resources.GetObject("EditShapeBear.Images"))));
            this.EditShapeBear.ItemHeight = 18;
            this.EditShapeBear.Location = new System.Drawing.Point(52, 69);
            this.EditShapeBear.MatchEntryTimeout = ((long)(2000));
            this.EditShapeBear.MaxDropDownItems = ((short)(16));
            this.EditShapeBear.MaxLength = 32767;
            this.EditShapeBear.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.EditShapeBear.Name = "EditShapeBear";
            this.EditShapeBear.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.EditShapeBear.SelectedBackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(250)))), ((int)(((byte)(210)))));
            this.EditShapeBear.SelectedBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(228)))), ((int)(((byte)(145)))));
            this.EditShapeBear.SelectedBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(178)))), ((int)(((byte)(102)))));
            this.EditShapeBear.SelectedForeColor = System.Drawing.Color.Black;
            this.EditShapeBear.Size = new System.Drawing.Size(43, 23);
            this.EditShapeBear.TabIndex = 45;
            this.EditShapeBear.Tag = "-1";
            this.EditShapeBear.TextChanged += new System.EventHandler(this.EditShape_TextChanged);
            this.EditShapeBear.PropBag = resources.GetString("EditShapeBear.PropBag");
            // 
            // EditColorBear
            // 
            this.EditColorBear.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.EditColorBear.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
            this.EditColorBear.LabelText = "";
            this.EditColorBear.LabelVisible = true;
            this.EditColorBear.LineStyleOnRight = false;
            this.EditColorBear.Location = new System.Drawing.Point(37, 9);
            this.EditColorBear.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.EditColorBear.Name = "EditColorBear";
            this.EditColorBear.ShowLineStyle = false;
            this.EditColorBear.ShowThickness = false;
            this.EditColorBear.Size = new System.Drawing.Size(52, 33);
            this.EditColorBear.TabIndex = 44;
            this.EditColorBear.Tag = "-1";
            this.EditColorBear.ValueChanged += new System.ComponentModel.PropertyChangedEventHandler(this.EditColor_ValueChanged);
            // 
            // EditColorBull
            // 
            this.EditColorBull.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.EditColorBull.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
            this.EditColorBull.LabelText = "";
            this.EditColorBull.LabelVisible = true;
            this.EditColorBull.LineStyleOnRight = false;
            this.EditColorBull.Location = new System.Drawing.Point(66, -6);
            this.EditColorBull.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.EditColorBull.Name = "EditColorBull";
            this.EditColorBull.ShowLineStyle = false;
            this.EditColorBull.ShowThickness = false;
            this.EditColorBull.Size = new System.Drawing.Size(52, 33);
            this.EditColorBull.TabIndex = 0;
            this.EditColorBull.Tag = "1";
            this.EditColorBull.ValueChanged += new System.ComponentModel.PropertyChangedEventHandler(this.EditColor_ValueChanged);
            // 
            // ShowAsToolTip
            // 
            this.ShowAsToolTip.AutoPopDelay = 999999;
            this.ShowAsToolTip.InitialDelay = 500;
            this.ShowAsToolTip.ReshowDelay = 100;
            // 
            // Grid
            // 
            this.Grid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            this.Grid.AllowEditing = false;
            this.Grid.AllowResizing = C1.Win.C1FlexGrid.AllowResizingEnum.None;
            this.Grid.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
            this.Grid.BorderStyle = C1.Win.C1FlexGrid.Util.BaseControls.BorderStyleEnum.Light3D;
            this.Grid.ColumnInfo = resources.GetString("Grid.ColumnInfo");
            this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Grid.ExtendLastCol = true;
            this.Grid.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
            this.Grid.HighLight = C1.Win.C1FlexGrid.HighLightEnum.Never;
            this.Grid.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.Grid.Location = new System.Drawing.Point(138, 27);
            this.Grid.MouseWheelScrollWithoutFucus = false;
            this.Grid.Name = "Grid";
            this.Grid.Rows.Count = 2;
            this.Grid.Rows.DefaultSize = 19;
            this.Grid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Grid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
            this.Grid.Size = new System.Drawing.Size(883, 392);
            this.Grid.StyleInfo = resources.GetString("Grid.StyleInfo");
            this.Grid.TabIndex = 1;
            this.Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            this.Grid.AfterScroll += new C1.Win.C1FlexGrid.RangeEventHandler(this.Grid_AfterScroll);
            this.Grid.SelChange += new System.EventHandler(this.Grid_SelChange);
            this.Grid.OwnerDrawCell += new C1.Win.C1FlexGrid.OwnerDrawCellEventHandler(this.gridPat_OwnerDrawCell);
            this.Grid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseClick);
            this.Grid.MouseHover += new System.EventHandler(this.Grid_MouseHover);
            this.Grid.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseMove_1);
            // 
            // ChartPatternSelection
            
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1021, 453);
            this.Controls.Add(this.EditPanel);
            this.Controls.Add(this.Grid);
            this.Controls.Add(this.panFilter);
            this.Controls.Add(this.panParams);
            this.Controls.Add(this.panel1);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChartPatternSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Candle Pattern Selection";
            this.ThemeController.SetTheme(this, "(default)");
            this.Resize += new System.EventHandler(this.ChartPatternSelection_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mtC1Button1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSelectNone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSelectAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btApply)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1InputPanel2)).EndInit();
            this.panParams.ResumeLayout(false);
            this.panParams.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbShapeBear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labBear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labBull)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbShapeBull)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbPlace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labPlace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labParam)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbNearPercent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbShortPercent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSmallWickPercent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLongWickPercent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDojiPercent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbRangeAveragePeriod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTrendLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labSize)).EndInit();
            this.panFilter.ResumeLayout(false);
            this.panFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbBear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbBull)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCandles5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCandles4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCandles3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCandles2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCandles1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labCandles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbContinuation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbReversal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1InputPanel1)).EndInit();
            this.EditPanel.ResumeLayout(false);
            this.EditPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.labEditBear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btReset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.EditShapeBull)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labEditShape)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.EditShapeBear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            this.ResumeLayout(false);
         }
        
	  #endregion
    }
}
