namespace PRIRONOR.Trading
{
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        // The controls' fields are declared once, in TradeTicketUC.cs.

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TradeTicketUC));
            this.labSymbol = new C1.Win.C1Input.C1Label();
            this.txtSymbol = new PRIRONOR.MTLookup.MTSymbolC1TextBox();
            this.labQTY = new C1.Win.C1Input.C1Label();
            this.numQTY = new MTNumericEdit();
            this.labAction = new C1.Win.C1Input.C1Label();
            this.cmbAction = new PRIRONOR.RegWin.MTThemedComboBox();
            this.cmbOrderType = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labOrderType = new C1.Win.C1Input.C1Label();
            this.numPrice1 = new MTNumericEdit();
            this.labPrice1 = new C1.Win.C1Input.C1Label();
            this.pricePeg1 = new PricePegButton();
            this.cmbTIF = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labTIF = new C1.Win.C1Input.C1Label();
            this.labTIFDate = new C1.Win.C1Input.C1Label();
            this.dateTIFDate = new PRIRONOR.MTC1DateEdit();
            this.cmbRoute = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labRoute = new C1.Win.C1Input.C1Label();
            this.btSubmit = new PRIRONOR.MTC1Button();
            this.cmbSpInst = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labSpInst = new C1.Win.C1Input.C1Label();
            this.pricePeg2 = new PricePegButton();
            this.numPrice2 = new MTNumericEdit();
            this.labPrice2 = new C1.Win.C1Input.C1Label();
            this.numDisplaySize = new MTNumericEdit();
            this.labDisplaySize = new C1.Win.C1Input.C1Label();
            this.labOrderStatus = new C1.Win.C1Input.C1Label();
            this.labEstimateLab = new C1.Win.C1Input.C1Label();
            this.labOrderEstimate = new C1.Win.C1Input.C1Label();
            this.btBuy = new PRIRONOR.MTC1Button();
            this.btCover = new PRIRONOR.MTC1Button();
            this.btShort = new PRIRONOR.MTC1Button();
            this.btSell = new PRIRONOR.MTC1Button();
            this.btOptionChain = new System.Windows.Forms.PictureBox();
            this.btQtyHalf = new PRIRONOR.MTC1Button();
            this.WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            this.cmbLeg1Action = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labLeg1Action = new C1.Win.C1Input.C1Label();
            this.cbPlusLeg1 = new C1.Win.C1Input.C1CheckBox();
            this.cmbLeg1OrderType = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labLeg1OrderType = new C1.Win.C1Input.C1Label();
            this.numLeg1Price1 = new MTNumericEdit();
            this.labLeg1Price1 = new C1.Win.C1Input.C1Label();
            this.numLeg1Price2 = new MTNumericEdit();
            this.labLeg1Price2 = new C1.Win.C1Input.C1Label();
            this.numLeg2Price2 = new MTNumericEdit();
            this.labLeg2Price2 = new C1.Win.C1Input.C1Label();
            this.numLeg2Price1 = new MTNumericEdit();
            this.labLeg2Price1 = new C1.Win.C1Input.C1Label();
            this.cmbLeg2OrderType = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labLeg2OrderType = new C1.Win.C1Input.C1Label();
            this.cmbLeg2Action = new PRIRONOR.RegWin.MTThemedComboBox();
            this.labLeg2Action = new C1.Win.C1Input.C1Label();
            this.groupConditional = new System.Windows.Forms.GroupBox();
            this.labLeg2Value2 = new C1.Win.C1Input.C1Label();
            this.labLeg2Value1 = new C1.Win.C1Input.C1Label();
            this.labLeg1Value2 = new C1.Win.C1Input.C1Label();
            this.labLeg1Value1 = new C1.Win.C1Input.C1Label();
            this.pricePegPlus21 = new PricePegButton();
            this.pricePegPlus11 = new PricePegButton();
            this.pricePegPlus22 = new PricePegButton();
            this.pricePegPlus12 = new PricePegButton();
            this.cbPlusLeg2 = new C1.Win.C1Input.C1CheckBox();
            this.btHalted = new PRIRONOR.MTHaltButton();
            this.btLocateReserve = new PRIRONOR.MTLocateReservePictureBox();
            this.panelConditionals = new System.Windows.Forms.Panel();
            this.cbConditionalNone = new C1.Win.C1Input.C1CheckBox();
            this.cbOTT = new C1.Win.C1Input.C1CheckBox();
            this.cbOTOTA = new C1.Win.C1Input.C1CheckBox();
            this.cbOTOCA = new C1.Win.C1Input.C1CheckBox();
            this.cbOTA = new C1.Win.C1Input.C1CheckBox();
            this.cbOCA = new C1.Win.C1Input.C1CheckBox();
            this.cbShowConditional = new C1.Win.C1Input.C1CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.labSymbol)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSymbol)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labQTY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numQTY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labPrice1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTIF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labTIF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labTIFDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTIFDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbRoute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labRoute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSubmit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSpInst)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labSpInst)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labPrice2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDisplaySize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labDisplaySize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labEstimateLab)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderEstimate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btBuy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCover)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btShort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSell)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOptionChain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btQtyHalf)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg1Action)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Action)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlusLeg1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg1OrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1OrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg1Price1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Price1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg1Price2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Price2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg2Price2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Price2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg2Price1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Price1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg2OrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2OrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg2Action)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Action)).BeginInit();
            this.groupConditional.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Value2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Value1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Value2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Value1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus21)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus22)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlusLeg2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalted)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btLocateReserve)).BeginInit();
            this.panelConditionals.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbConditionalNone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTT)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTOTA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTOCA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOCA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbShowConditional)).BeginInit();
            this.SuspendLayout();
            // 
            // labSymbol
            // 
            this.labSymbol.BackColor = System.Drawing.Color.Transparent;
            this.labSymbol.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labSymbol.ForeColor = System.Drawing.Color.Black;
            this.labSymbol.Location = new System.Drawing.Point(3, 31);
            this.labSymbol.Name = "labSymbol";
            this.labSymbol.Size = new System.Drawing.Size(41, 13);
            this.labSymbol.TabIndex = 2;
            this.labSymbol.Tag = null;
            this.labSymbol.Text = "Symbol";
            this.labSymbol.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labSymbol.TextDetached = true;
            this.labSymbol.Value = "Symbol";
            // 
            // txtSymbol
            // 
            this.txtSymbol.AcceptsEscape = false;
            this.txtSymbol.AcceptsReturn = true;
            this.txtSymbol.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSymbol.DisplayFormat.Inherit = ((C1.Win.C1Input.FormatInfoInheritFlags)(158));
            this.txtSymbol.DisplayFormat.TrimStart = false;
            this.txtSymbol.DoLookups = true;
            this.txtSymbol.Location = new System.Drawing.Point(43, 28);
            this.txtSymbol.LookupSource = PRIRONOR.Shared.LookupSymbols.Source.Any;
            this.txtSymbol.Name = "txtSymbol";
            this.txtSymbol.Size = new System.Drawing.Size(114, 18);
            this.txtSymbol.SuppressInitialTextChanged = true;
            this.txtSymbol.TabIndex = 3;
            this.txtSymbol.Tag = null;
            this.txtSymbol.TrimStart = true;
            this.txtSymbol.ValueChanged += new System.EventHandler(this.txtSymbol_ValueChanged);
            this.txtSymbol.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSymbol_KeyDown);
            this.txtSymbol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSymbol_KeyPress);
            // 
            // labQTY
            // 
            this.labQTY.BackColor = System.Drawing.Color.Transparent;
            this.labQTY.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labQTY.ForeColor = System.Drawing.Color.Black;
            this.labQTY.Location = new System.Drawing.Point(15, 55);
            this.labQTY.Name = "labQTY";
            this.labQTY.Size = new System.Drawing.Size(29, 13);
            this.labQTY.TabIndex = 4;
            this.labQTY.Tag = null;
            this.labQTY.Text = "QTY";
            this.labQTY.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labQTY.TextDetached = true;
            this.labQTY.Value = "QTY";
            // 
            // numQTY
            // 
            this.numQTY.AllowNull = false;
            this.numQTY.AllowTradeQtyShortcuts = true;
            this.numQTY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numQTY.Calculator
            // 
            this.numQTY.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numQTY.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numQTY.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numQTY.DataType = typeof(double);
            this.numQTY.DelayInitialEdit = false;
            this.numQTY.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numQTY.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numQTY.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numQTY.Label = this.labQTY;
            this.numQTY.Location = new System.Drawing.Point(43, 51);
            this.numQTY.MaxValue = new decimal(new int[] {
            -727379969,
            232,
            0,
            0});
            this.numQTY.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numQTY.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numQTY.Name = "numQTY";
            this.numQTY.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numQTY.Size = new System.Drawing.Size(98, 21);
            this.numQTY.TabIndex = 5;
            this.numQTY.Tag = null;
            this.numQTY.Value = ((object)(0d));
            this.numQTY.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numQTY.ValueChanged += new System.EventHandler(this.numQTY_ValueChanged);
            // 
            // labAction
            // 
            this.labAction.BackColor = System.Drawing.Color.Transparent;
            this.labAction.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labAction.ForeColor = System.Drawing.Color.Black;
            this.labAction.Location = new System.Drawing.Point(7, 7);
            this.labAction.Name = "labAction";
            this.labAction.Size = new System.Drawing.Size(37, 13);
            this.labAction.TabIndex = 0;
            this.labAction.Tag = null;
            this.labAction.Text = "Action";
            this.labAction.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labAction.TextDetached = true;
            this.labAction.Value = "Action";
            // 
            // cmbAction
            // 
            this.cmbAction.AllowSort = false;
            this.cmbAction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbAction.Caption = "";
            this.cmbAction.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbAction.ColumnHeaders = false;
            this.cmbAction.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbAction.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbAction.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbAction.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbAction.FetchRowStyles = true;
            this.cmbAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbAction.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbAction.Images"))));
            this.cmbAction.Location = new System.Drawing.Point(43, 3);
            this.cmbAction.MatchEntryTimeout = ((long)(2000));
            this.cmbAction.MaxDropDownItems = ((short)(15));
            this.cmbAction.MaxLength = 32767;
            this.cmbAction.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbAction.Name = "cmbAction";
            this.cmbAction.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbAction.Size = new System.Drawing.Size(114, 19);
            this.cmbAction.TabIndex = 1;
            this.cmbAction.SelectionChangeCommitted += new System.EventHandler(this.cmbAction_SelectionChangeCommitted);
            this.cmbAction.FetchRowStyle += new C1.Win.C1List.FetchRowStyleEventHandler(this.cmbAction_FetchRowStyle);
            this.cmbAction.TextChanged += new System.EventHandler(this.cmbAction_TextChanged);
            this.cmbAction.PropBag = resources.GetString("cmbAction.PropBag");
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
            this.cmbOrderType.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbOrderType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbOrderType.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbOrderType.Images"))));
            this.cmbOrderType.Location = new System.Drawing.Point(225, 3);
            this.cmbOrderType.MatchEntryTimeout = ((long)(2000));
            this.cmbOrderType.MaxDropDownItems = ((short)(15));
            this.cmbOrderType.MaxLength = 32767;
            this.cmbOrderType.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbOrderType.Name = "cmbOrderType";
            this.cmbOrderType.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbOrderType.Size = new System.Drawing.Size(111, 19);
            this.cmbOrderType.TabIndex = 8;
            this.cmbOrderType.TextChanged += new System.EventHandler(this.cmbOrderType_TextChanged);
            this.cmbOrderType.PropBag = resources.GetString("cmbOrderType.PropBag");
            // 
            // labOrderType
            // 
            this.labOrderType.BackColor = System.Drawing.Color.Transparent;
            this.labOrderType.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labOrderType.ForeColor = System.Drawing.Color.Black;
            this.labOrderType.Location = new System.Drawing.Point(158, 7);
            this.labOrderType.Name = "labOrderType";
            this.labOrderType.Size = new System.Drawing.Size(67, 13);
            this.labOrderType.TabIndex = 7;
            this.labOrderType.Tag = null;
            this.labOrderType.Text = "Order Type";
            this.labOrderType.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labOrderType.TextDetached = true;
            this.labOrderType.Value = "Order Type";
            // 
            // numPrice1
            // 
            this.numPrice1.AllowNull = false;
            this.numPrice1.AllowTradeQtyShortcuts = false;
            this.numPrice1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numPrice1.Calculator
            // 
            this.numPrice1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numPrice1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice1.DelayInitialEdit = false;
            this.numPrice1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numPrice1.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numPrice1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numPrice1.Label = this.labPrice1;
            this.numPrice1.Location = new System.Drawing.Point(225, 27);
            this.numPrice1.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numPrice1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.Name = "numPrice1";
            this.numPrice1.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numPrice1.Size = new System.Drawing.Size(94, 21);
            this.numPrice1.TabIndex = 10;
            this.numPrice1.Tag = null;
            this.numPrice1.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numPrice1.ValueChanged += new System.EventHandler(this.numPrice1_ValueChanged);
            // 
            // labPrice1
            // 
            this.labPrice1.BackColor = System.Drawing.Color.Transparent;
            this.labPrice1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labPrice1.ForeColor = System.Drawing.Color.Black;
            this.labPrice1.Location = new System.Drawing.Point(158, 31);
            this.labPrice1.Name = "labPrice1";
            this.labPrice1.Size = new System.Drawing.Size(67, 13);
            this.labPrice1.TabIndex = 9;
            this.labPrice1.Tag = null;
            this.labPrice1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labPrice1.Value = "";
            // 
            // pricePeg1
            // 
            this.pricePeg1.Location = new System.Drawing.Point(319, 27);
            this.pricePeg1.Name = "pricePeg1";
            this.pricePeg1.OffsetField = null;
            this.pricePeg1.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePeg1.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePeg1.PriceField = this.numPrice1;
            this.pricePeg1.PriceLabel = null;
            this.pricePeg1.Size = new System.Drawing.Size(17, 21);
            this.pricePeg1.TabIndex = 11;
            this.pricePeg1.TabStop = false;
            this.pricePeg1.UseVisualStyleBackColor = false;
            // 
            // cmbTIF
            // 
            this.cmbTIF.AllowSort = false;
            this.cmbTIF.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbTIF.Caption = "";
            this.cmbTIF.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbTIF.ColumnHeaders = false;
            this.cmbTIF.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbTIF.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbTIF.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbTIF.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbTIF.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbTIF.Images"))));
            this.cmbTIF.Location = new System.Drawing.Point(390, 3);
            this.cmbTIF.MatchEntryTimeout = ((long)(2000));
            this.cmbTIF.MaxDropDownItems = ((short)(15));
            this.cmbTIF.MaxLength = 32767;
            this.cmbTIF.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbTIF.Name = "cmbTIF";
            this.cmbTIF.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbTIF.Size = new System.Drawing.Size(78, 19);
            this.cmbTIF.TabIndex = 16;
            this.cmbTIF.TextChanged += new System.EventHandler(this.cmbTIF_TextChanged);
            this.cmbTIF.PropBag = resources.GetString("cmbTIF.PropBag");
            // 
            // labTIF
            // 
            this.labTIF.BackColor = System.Drawing.Color.Transparent;
            this.labTIF.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labTIF.ForeColor = System.Drawing.Color.Black;
            this.labTIF.Location = new System.Drawing.Point(340, 7);
            this.labTIF.Name = "labTIF";
            this.labTIF.Size = new System.Drawing.Size(50, 13);
            this.labTIF.TabIndex = 15;
            this.labTIF.Tag = null;
            this.labTIF.Text = "TIF";
            this.labTIF.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labTIF.TextDetached = true;
            this.labTIF.Value = "TIF";
            // 
            // labTIFDate
            // 
            this.labTIFDate.BackColor = System.Drawing.Color.Transparent;
            this.labTIFDate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labTIFDate.ForeColor = System.Drawing.Color.Black;
            this.labTIFDate.Location = new System.Drawing.Point(340, 31);
            this.labTIFDate.Name = "labTIFDate";
            this.labTIFDate.Size = new System.Drawing.Size(50, 13);
            this.labTIFDate.TabIndex = 17;
            this.labTIFDate.Tag = null;
            this.labTIFDate.Text = "TIF Date";
            this.labTIFDate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labTIFDate.TextDetached = true;
            this.labTIFDate.Value = "TIF Date";
            this.labTIFDate.Visible = false;
            // 
            // dateTIFDate
            // 
            this.dateTIFDate.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.dateTIFDate.ImagePadding = new System.Windows.Forms.Padding(0);
            this.dateTIFDate.Location = new System.Drawing.Point(390, 27);
            this.dateTIFDate.MaxDate = new System.DateTime(((long)(0)));
            this.dateTIFDate.MinDate = new System.DateTime(((long)(0)));
            this.dateTIFDate.Name = "dateTIFDate";
            this.dateTIFDate.Size = new System.Drawing.Size(78, 18);
            this.dateTIFDate.TabIndex = 18;
            this.dateTIFDate.Tag = null;
            this.dateTIFDate.Value = new System.DateTime(((long)(0)));
            this.dateTIFDate.Visible = false;
            this.dateTIFDate.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.dateTIFDate.ValueChanged += new System.EventHandler(this.dateTIFDate_ValueChanged);
            // 
            // cmbRoute
            // 
            this.cmbRoute.AllowSort = false;
            this.cmbRoute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbRoute.Caption = "";
            this.cmbRoute.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.cmbRoute.ColumnHeaders = false;
            this.cmbRoute.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbRoute.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbRoute.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbRoute.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbRoute.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbRoute.Images"))));
            this.cmbRoute.Location = new System.Drawing.Point(390, 75);
            this.cmbRoute.MatchEntryTimeout = ((long)(2000));
            this.cmbRoute.MaxDropDownItems = ((short)(15));
            this.cmbRoute.MaxLength = 32767;
            this.cmbRoute.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbRoute.Name = "cmbRoute";
            this.cmbRoute.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbRoute.Size = new System.Drawing.Size(78, 19);
            this.cmbRoute.TabIndex = 22;
            this.cmbRoute.SelectionChanging += new System.ComponentModel.CancelEventHandler(this.CmbRoute_SelectionChanging);
            this.cmbRoute.TextChanged += new System.EventHandler(this.cmbRoute_TextChanged);
            this.cmbRoute.Enter += new System.EventHandler(this.CmbRoute_Enter);
            this.cmbRoute.Leave += new System.EventHandler(this.cmbRoute_Leave);
            this.cmbRoute.MouseEnter += new System.EventHandler(this.CmbRoute_MouseEnter);
            this.cmbRoute.PropBag = resources.GetString("cmbRoute.PropBag");
            // 
            // labRoute
            // 
            this.labRoute.BackColor = System.Drawing.Color.Transparent;
            this.labRoute.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labRoute.ForeColor = System.Drawing.Color.Black;
            this.labRoute.Location = new System.Drawing.Point(340, 79);
            this.labRoute.Name = "labRoute";
            this.labRoute.Size = new System.Drawing.Size(50, 13);
            this.labRoute.TabIndex = 21;
            this.labRoute.Tag = null;
            this.labRoute.Text = "Route";
            this.labRoute.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labRoute.TextDetached = true;
            this.labRoute.Value = "Route";
            // 
            // btSubmit
            // 
            this.btSubmit.BackColor = System.Drawing.Color.PaleGreen;
            this.btSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btSubmit.Location = new System.Drawing.Point(472, 27);
            this.btSubmit.Name = "btSubmit";
            this.btSubmit.Size = new System.Drawing.Size(60, 69);
            this.btSubmit.TabIndex = 28;
            this.btSubmit.Tag = "NoTheme";
            this.btSubmit.Text = "SEND TRADE";
            this.btSubmit.UseVisualStyleBackColor = false;
            this.btSubmit.Visible = false;
            this.btSubmit.Click += new System.EventHandler(this.btSubmit_Click);
            this.btSubmit.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btSubmit.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // cmbSpInst
            // 
            this.cmbSpInst.AllowSort = false;
            this.cmbSpInst.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbSpInst.Caption = "";
            this.cmbSpInst.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbSpInst.ColumnHeaders = false;
            this.cmbSpInst.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbSpInst.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbSpInst.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbSpInst.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbSpInst.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbSpInst.Images"))));
            this.cmbSpInst.Location = new System.Drawing.Point(390, 51);
            this.cmbSpInst.MatchEntryTimeout = ((long)(2000));
            this.cmbSpInst.MaxDropDownItems = ((short)(15));
            this.cmbSpInst.MaxLength = 32767;
            this.cmbSpInst.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbSpInst.Name = "cmbSpInst";
            this.cmbSpInst.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbSpInst.Size = new System.Drawing.Size(78, 19);
            this.cmbSpInst.TabIndex = 20;
            this.cmbSpInst.TextChanged += new System.EventHandler(this.cmbSpInst_TextChanged);
            this.cmbSpInst.PropBag = resources.GetString("cmbSpInst.PropBag");
            // 
            // labSpInst
            // 
            this.labSpInst.BackColor = System.Drawing.Color.Transparent;
            this.labSpInst.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labSpInst.ForeColor = System.Drawing.Color.Black;
            this.labSpInst.Location = new System.Drawing.Point(340, 55);
            this.labSpInst.Name = "labSpInst";
            this.labSpInst.Size = new System.Drawing.Size(50, 13);
            this.labSpInst.TabIndex = 19;
            this.labSpInst.Tag = null;
            this.labSpInst.Text = "Sp.Inst.";
            this.labSpInst.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labSpInst.TextDetached = true;
            this.labSpInst.Value = "Sp. Inst.";
            // 
            // pricePeg2
            // 
            this.pricePeg2.Location = new System.Drawing.Point(319, 51);
            this.pricePeg2.Name = "pricePeg2";
            this.pricePeg2.OffsetField = null;
            this.pricePeg2.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePeg2.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePeg2.PriceField = this.numPrice2;
            this.pricePeg2.PriceLabel = null;
            this.pricePeg2.Size = new System.Drawing.Size(17, 21);
            this.pricePeg2.TabIndex = 14;
            this.pricePeg2.TabStop = false;
            this.pricePeg2.UseVisualStyleBackColor = false;
            // 
            // numPrice2
            // 
            this.numPrice2.AllowNull = false;
            this.numPrice2.AllowTradeQtyShortcuts = false;
            this.numPrice2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numPrice2.Calculator
            // 
            this.numPrice2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numPrice2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice2.DelayInitialEdit = false;
            this.numPrice2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numPrice2.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numPrice2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numPrice2.Label = this.labPrice2;
            this.numPrice2.Location = new System.Drawing.Point(225, 51);
            this.numPrice2.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numPrice2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.Name = "numPrice2";
            this.numPrice2.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numPrice2.Size = new System.Drawing.Size(94, 21);
            this.numPrice2.TabIndex = 11;
            this.numPrice2.Tag = null;
            this.numPrice2.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numPrice2.EntryModeChanged += new System.EventHandler(this.numPrice2_EntryModeChanged);
            this.numPrice2.ValueChanged += new System.EventHandler(this.numPrice2_ValueChanged);
            // 
            // labPrice2
            // 
            this.labPrice2.BackColor = System.Drawing.Color.Transparent;
            this.labPrice2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labPrice2.ForeColor = System.Drawing.Color.Black;
            this.labPrice2.Location = new System.Drawing.Point(158, 55);
            this.labPrice2.Name = "labPrice2";
            this.labPrice2.Size = new System.Drawing.Size(67, 13);
            this.labPrice2.TabIndex = 12;
            this.labPrice2.Tag = null;
            this.labPrice2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labPrice2.Value = "";
            // 
            // numDisplaySize
            // 
            this.numDisplaySize.AllowNull = false;
            this.numDisplaySize.AllowTradeQtyShortcuts = false;
            this.numDisplaySize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numDisplaySize.Calculator
            // 
            this.numDisplaySize.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numDisplaySize.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numDisplaySize.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numDisplaySize.DataType = typeof(double);
            this.numDisplaySize.DelayInitialEdit = false;
            this.numDisplaySize.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numDisplaySize.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numDisplaySize.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numDisplaySize.Label = this.labDisplaySize;
            this.numDisplaySize.Location = new System.Drawing.Point(225, 51);
            this.numDisplaySize.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numDisplaySize.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numDisplaySize.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numDisplaySize.Name = "numDisplaySize";
            this.numDisplaySize.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numDisplaySize.Size = new System.Drawing.Size(94, 21);
            this.numDisplaySize.TabIndex = 13;
            this.numDisplaySize.Tag = null;
            this.numDisplaySize.Value = ((object)(0d));
            this.numDisplaySize.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numDisplaySize.ValueChanged += new System.EventHandler(this.numDisplaySize_ValueChanged);
            // 
            // labDisplaySize
            // 
            this.labDisplaySize.BackColor = System.Drawing.Color.Transparent;
            this.labDisplaySize.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labDisplaySize.ForeColor = System.Drawing.Color.Black;
            this.labDisplaySize.Location = new System.Drawing.Point(158, 55);
            this.labDisplaySize.Name = "labDisplaySize";
            this.labDisplaySize.Size = new System.Drawing.Size(67, 13);
            this.labDisplaySize.TabIndex = 12;
            this.labDisplaySize.Tag = null;
            this.labDisplaySize.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labDisplaySize.Value = "Display Size";
            // 
            // labOrderStatus
            // 
            this.labOrderStatus.BorderColor = System.Drawing.Color.Black;
            this.labOrderStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labOrderStatus.Location = new System.Drawing.Point(472, 3);
            this.labOrderStatus.Name = "labOrderStatus";
            this.labOrderStatus.Size = new System.Drawing.Size(60, 22);
            this.labOrderStatus.TabIndex = 23;
            this.labOrderStatus.Tag = null;
            this.labOrderStatus.Text = "SUCCESS";
            this.labOrderStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labOrderStatus.TextDetached = true;
            // 
            // labEstimateLab
            // 
            this.labEstimateLab.BackColor = System.Drawing.Color.Transparent;
            this.labEstimateLab.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labEstimateLab.ForeColor = System.Drawing.Color.Black;
            this.labEstimateLab.Location = new System.Drawing.Point(158, 55);
            this.labEstimateLab.Name = "labEstimateLab";
            this.labEstimateLab.Size = new System.Drawing.Size(67, 13);
            this.labEstimateLab.TabIndex = 12;
            this.labEstimateLab.Tag = null;
            this.labEstimateLab.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labEstimateLab.TextDetached = true;
            this.labEstimateLab.Visible = false;
            // 
            // labOrderEstimate
            // 
            this.labOrderEstimate.BackColor = System.Drawing.Color.Transparent;
            this.labOrderEstimate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labOrderEstimate.ForeColor = System.Drawing.Color.Black;
            this.labOrderEstimate.Location = new System.Drawing.Point(225, 55);
            this.labOrderEstimate.Name = "labOrderEstimate";
            this.labOrderEstimate.Size = new System.Drawing.Size(94, 13);
            this.labOrderEstimate.TabIndex = 9;
            this.labOrderEstimate.Tag = null;
            this.labOrderEstimate.TextDetached = true;
            this.labOrderEstimate.Value = "";
            this.labOrderEstimate.Visible = false;
            // 
            // btBuy
            // 
            this.btBuy.BackColor = System.Drawing.Color.PaleGreen;
            this.btBuy.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btBuy.Location = new System.Drawing.Point(472, 27);
            this.btBuy.Name = "btBuy";
            this.btBuy.Size = new System.Drawing.Size(66, 28);
            this.btBuy.TabIndex = 24;
            this.btBuy.Tag = "NoTheme";
            this.btBuy.Text = "BUY";
            this.btBuy.UseVisualStyleBackColor = false;
            this.btBuy.Click += new System.EventHandler(this.btSubmit_Click);
            this.btBuy.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btBuy.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btCover
            // 
            this.btCover.BackColor = System.Drawing.Color.PaleTurquoise;
            this.btCover.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btCover.Location = new System.Drawing.Point(542, 27);
            this.btCover.Name = "btCover";
            this.btCover.Size = new System.Drawing.Size(66, 28);
            this.btCover.TabIndex = 25;
            this.btCover.Tag = "NoTheme";
            this.btCover.Text = "Cover";
            this.btCover.UseVisualStyleBackColor = false;
            this.btCover.Click += new System.EventHandler(this.btSubmit_Click);
            this.btCover.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btCover.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btShort
            // 
            this.btShort.BackColor = System.Drawing.Color.Pink;
            this.btShort.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btShort.Location = new System.Drawing.Point(542, 60);
            this.btShort.Name = "btShort";
            this.btShort.Size = new System.Drawing.Size(65, 28);
            this.btShort.TabIndex = 27;
            this.btShort.Tag = "NoTheme";
            this.btShort.Text = "Short";
            this.btShort.UseVisualStyleBackColor = false;
            this.btShort.Click += new System.EventHandler(this.btSubmit_Click);
            this.btShort.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btShort.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btSell
            // 
            this.btSell.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(160)))), ((int)(((byte)(148)))));
            this.btSell.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btSell.Location = new System.Drawing.Point(472, 60);
            this.btSell.Name = "btSell";
            this.btSell.Size = new System.Drawing.Size(66, 28);
            this.btSell.TabIndex = 26;
            this.btSell.Tag = "NoTheme";
            this.btSell.Text = "SELL";
            this.btSell.UseVisualStyleBackColor = false;
            this.btSell.Click += new System.EventHandler(this.btSubmit_Click);
            this.btSell.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btSell.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btOptionChain
            // 
            this.btOptionChain.Image = global::PRIRONOR.Properties.Resources.ChainSmall;
            this.btOptionChain.Location = new System.Drawing.Point(572, 4);
            this.btOptionChain.Name = "btOptionChain";
            this.btOptionChain.Size = new System.Drawing.Size(17, 17);
            this.btOptionChain.TabIndex = 34;
            this.btOptionChain.TabStop = false;
            this.btOptionChain.Click += new System.EventHandler(this.btOptionChain_Click);
            // 
            // btQtyHalf
            // 
            this.btQtyHalf.Location = new System.Drawing.Point(141, 51);
            this.btQtyHalf.Name = "btQtyHalf";
            this.btQtyHalf.Size = new System.Drawing.Size(17, 21);
            this.btQtyHalf.TabIndex = 6;
            this.btQtyHalf.Text = "½";
            this.WindowToolTip.SetToolTip(this.btQtyHalf, resources.GetString("btQtyHalf.ToolTip"));
            this.btQtyHalf.UseVisualStyleBackColor = true;
            this.btQtyHalf.Click += new System.EventHandler(this.btQtyHalf_Click);
            // 
            // WindowToolTip
            // 
            this.WindowToolTip.AutoPopDelay = 10000;
            this.WindowToolTip.Font = new System.Drawing.Font("Tahoma", 8F);
            this.WindowToolTip.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.WindowToolTip.ShowAlways = true;
            // 
            // cmbLeg1Action
            // 
            this.cmbLeg1Action.AllowSort = false;
            this.cmbLeg1Action.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbLeg1Action.Caption = "";
            this.cmbLeg1Action.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbLeg1Action.ColumnHeaders = false;
            this.cmbLeg1Action.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbLeg1Action.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbLeg1Action.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbLeg1Action.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbLeg1Action.FetchRowStyles = true;
            this.cmbLeg1Action.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbLeg1Action.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbLeg1Action.Images"))));
            this.cmbLeg1Action.Location = new System.Drawing.Point(55, 21);
            this.cmbLeg1Action.MatchEntryTimeout = ((long)(2000));
            this.cmbLeg1Action.MaxDropDownItems = ((short)(15));
            this.cmbLeg1Action.MaxLength = 32767;
            this.cmbLeg1Action.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbLeg1Action.Name = "cmbLeg1Action";
            this.cmbLeg1Action.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbLeg1Action.Size = new System.Drawing.Size(74, 19);
            this.cmbLeg1Action.TabIndex = 2;
            this.cmbLeg1Action.SelectionChangeCommitted += new System.EventHandler(this.cmbPlusAction_SelectionChangeCommitted);
            this.cmbLeg1Action.PropBag = resources.GetString("cmbLeg1Action.PropBag");
            // 
            // labLeg1Action
            // 
            this.labLeg1Action.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1Action.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1Action.ForeColor = System.Drawing.Color.Black;
            this.labLeg1Action.Location = new System.Drawing.Point(18, 25);
            this.labLeg1Action.Name = "labLeg1Action";
            this.labLeg1Action.Size = new System.Drawing.Size(37, 13);
            this.labLeg1Action.TabIndex = 1;
            this.labLeg1Action.Tag = null;
            this.labLeg1Action.Text = "Action";
            this.labLeg1Action.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1Action.TextDetached = true;
            this.labLeg1Action.Value = "Action";
            // 
            // cbPlusLeg1
            // 
            this.cbPlusLeg1.AutoSize = true;
            this.cbPlusLeg1.BackColor = System.Drawing.Color.Transparent;
            this.cbPlusLeg1.BorderColor = System.Drawing.Color.Transparent;
            this.cbPlusLeg1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbPlusLeg1.ForeColor = System.Drawing.Color.Black;
            this.cbPlusLeg1.Location = new System.Drawing.Point(3, 24);
            this.cbPlusLeg1.Name = "cbPlusLeg1";
            this.cbPlusLeg1.Padding = new System.Windows.Forms.Padding(1);
            this.cbPlusLeg1.Size = new System.Drawing.Size(17, 16);
            this.cbPlusLeg1.TabIndex = 0;
            this.cbPlusLeg1.UseVisualStyleBackColor = true;
            this.cbPlusLeg1.Value = null;
            this.cbPlusLeg1.Click += new System.EventHandler(this.cbPlus_Click);
            // 
            // cmbLeg1OrderType
            // 
            this.cmbLeg1OrderType.AllowSort = false;
            this.cmbLeg1OrderType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbLeg1OrderType.Caption = "";
            this.cmbLeg1OrderType.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbLeg1OrderType.ColumnHeaders = false;
            this.cmbLeg1OrderType.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbLeg1OrderType.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbLeg1OrderType.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbLeg1OrderType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbLeg1OrderType.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbLeg1OrderType.Images"))));
            this.cmbLeg1OrderType.Location = new System.Drawing.Point(189, 21);
            this.cmbLeg1OrderType.MatchEntryTimeout = ((long)(2000));
            this.cmbLeg1OrderType.MaxDropDownItems = ((short)(15));
            this.cmbLeg1OrderType.MaxLength = 32767;
            this.cmbLeg1OrderType.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbLeg1OrderType.Name = "cmbLeg1OrderType";
            this.cmbLeg1OrderType.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbLeg1OrderType.Size = new System.Drawing.Size(94, 19);
            this.cmbLeg1OrderType.TabIndex = 4;
            this.cmbLeg1OrderType.SelectionChangeCommitted += new System.EventHandler(this.cmbPlusOrderType_SelectionChangeCommitted);
            this.cmbLeg1OrderType.PropBag = resources.GetString("cmbLeg1OrderType.PropBag");
            // 
            // labLeg1OrderType
            // 
            this.labLeg1OrderType.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1OrderType.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1OrderType.ForeColor = System.Drawing.Color.Black;
            this.labLeg1OrderType.Location = new System.Drawing.Point(130, 25);
            this.labLeg1OrderType.Name = "labLeg1OrderType";
            this.labLeg1OrderType.Size = new System.Drawing.Size(60, 13);
            this.labLeg1OrderType.TabIndex = 3;
            this.labLeg1OrderType.Tag = null;
            this.labLeg1OrderType.Text = "Order Type";
            this.labLeg1OrderType.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1OrderType.TextDetached = true;
            this.labLeg1OrderType.Value = "Order Type";
            // 
            // numLeg1Price1
            // 
            this.numLeg1Price1.AllowEntryModePercentChange = true;
            this.numLeg1Price1.AllowNull = false;
            this.numLeg1Price1.AllowTradeQtyShortcuts = false;
            this.numLeg1Price1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numLeg1Price1.Calculator
            // 
            this.numLeg1Price1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numLeg1Price1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg1Price1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg1Price1.DelayInitialEdit = false;
            this.numLeg1Price1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numLeg1Price1.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numLeg1Price1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numLeg1Price1.Label = this.labLeg1Price1;
            this.numLeg1Price1.Location = new System.Drawing.Point(329, 21);
            this.numLeg1Price1.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numLeg1Price1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg1Price1.MinValue = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numLeg1Price1.Name = "numLeg1Price1";
            this.numLeg1Price1.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numLeg1Price1.Size = new System.Drawing.Size(84, 21);
            this.numLeg1Price1.TabIndex = 6;
            this.numLeg1Price1.Tag = null;
            this.numLeg1Price1.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg1Price1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // labLeg1Price1
            // 
            this.labLeg1Price1.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1Price1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1Price1.ForeColor = System.Drawing.Color.Black;
            this.labLeg1Price1.Location = new System.Drawing.Point(273, 25);
            this.labLeg1Price1.Name = "labLeg1Price1";
            this.labLeg1Price1.Size = new System.Drawing.Size(59, 13);
            this.labLeg1Price1.TabIndex = 5;
            this.labLeg1Price1.Tag = null;
            this.labLeg1Price1.Text = "Limit";
            this.labLeg1Price1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1Price1.TextDetached = true;
            this.labLeg1Price1.Value = "Limit";
            // 
            // numLeg1Price2
            // 
            this.numLeg1Price2.AllowEntryModePercentChange = true;
            this.numLeg1Price2.AllowNull = false;
            this.numLeg1Price2.AllowTradeQtyShortcuts = false;
            this.numLeg1Price2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numLeg1Price2.Calculator
            // 
            this.numLeg1Price2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numLeg1Price2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg1Price2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg1Price2.DataType = typeof(double);
            this.numLeg1Price2.DelayInitialEdit = false;
            this.numLeg1Price2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numLeg1Price2.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numLeg1Price2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numLeg1Price2.Label = this.labLeg1Price2;
            this.numLeg1Price2.Location = new System.Drawing.Point(442, 21);
            this.numLeg1Price2.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numLeg1Price2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg1Price2.MinValue = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numLeg1Price2.Name = "numLeg1Price2";
            this.numLeg1Price2.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numLeg1Price2.Size = new System.Drawing.Size(84, 21);
            this.numLeg1Price2.TabIndex = 10;
            this.numLeg1Price2.Tag = null;
            this.numLeg1Price2.Value = ((object)(0d));
            this.numLeg1Price2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // labLeg1Price2
            // 
            this.labLeg1Price2.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1Price2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1Price2.ForeColor = System.Drawing.Color.Black;
            this.labLeg1Price2.Location = new System.Drawing.Point(410, 25);
            this.labLeg1Price2.Name = "labLeg1Price2";
            this.labLeg1Price2.Size = new System.Drawing.Size(33, 13);
            this.labLeg1Price2.TabIndex = 9;
            this.labLeg1Price2.Tag = null;
            this.labLeg1Price2.Text = "Stop";
            this.labLeg1Price2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1Price2.TextDetached = true;
            this.labLeg1Price2.Value = "Stop";
            // 
            // numLeg2Price2
            // 
            this.numLeg2Price2.AllowEntryModePercentChange = true;
            this.numLeg2Price2.AllowNull = false;
            this.numLeg2Price2.AllowTradeQtyShortcuts = false;
            this.numLeg2Price2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numLeg2Price2.Calculator
            // 
            this.numLeg2Price2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numLeg2Price2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg2Price2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg2Price2.DataType = typeof(double);
            this.numLeg2Price2.DelayInitialEdit = false;
            this.numLeg2Price2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numLeg2Price2.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numLeg2Price2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numLeg2Price2.Label = this.labLeg2Price2;
            this.numLeg2Price2.Location = new System.Drawing.Point(442, 59);
            this.numLeg2Price2.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numLeg2Price2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg2Price2.MinValue = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numLeg2Price2.Name = "numLeg2Price2";
            this.numLeg2Price2.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numLeg2Price2.Size = new System.Drawing.Size(84, 21);
            this.numLeg2Price2.TabIndex = 23;
            this.numLeg2Price2.Tag = null;
            this.numLeg2Price2.Value = ((object)(0d));
            this.numLeg2Price2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // labLeg2Price2
            // 
            this.labLeg2Price2.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2Price2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2Price2.ForeColor = System.Drawing.Color.Black;
            this.labLeg2Price2.Location = new System.Drawing.Point(410, 63);
            this.labLeg2Price2.Name = "labLeg2Price2";
            this.labLeg2Price2.Size = new System.Drawing.Size(33, 13);
            this.labLeg2Price2.TabIndex = 22;
            this.labLeg2Price2.Tag = null;
            this.labLeg2Price2.Text = "Stop";
            this.labLeg2Price2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2Price2.TextDetached = true;
            this.labLeg2Price2.Value = "Stop";
            // 
            // numLeg2Price1
            // 
            this.numLeg2Price1.AllowEntryModePercentChange = true;
            this.numLeg2Price1.AllowNull = false;
            this.numLeg2Price1.AllowTradeQtyShortcuts = false;
            this.numLeg2Price1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // 
            // numLeg2Price1.Calculator
            // 
            this.numLeg2Price1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numLeg2Price1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg2Price1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numLeg2Price1.DelayInitialEdit = false;
            this.numLeg2Price1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numLeg2Price1.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numLeg2Price1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numLeg2Price1.Label = this.labLeg2Price1;
            this.numLeg2Price1.Location = new System.Drawing.Point(329, 59);
            this.numLeg2Price1.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numLeg2Price1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg2Price1.MinValue = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numLeg2Price1.Name = "numLeg2Price1";
            this.numLeg2Price1.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.SnapValueIntoRange;
            this.numLeg2Price1.Size = new System.Drawing.Size(84, 21);
            this.numLeg2Price1.TabIndex = 19;
            this.numLeg2Price1.Tag = null;
            this.numLeg2Price1.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numLeg2Price1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // labLeg2Price1
            // 
            this.labLeg2Price1.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2Price1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2Price1.ForeColor = System.Drawing.Color.Black;
            this.labLeg2Price1.Location = new System.Drawing.Point(273, 63);
            this.labLeg2Price1.Name = "labLeg2Price1";
            this.labLeg2Price1.Size = new System.Drawing.Size(59, 13);
            this.labLeg2Price1.TabIndex = 18;
            this.labLeg2Price1.Tag = null;
            this.labLeg2Price1.Text = "Limit";
            this.labLeg2Price1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2Price1.TextDetached = true;
            this.labLeg2Price1.Value = "Limit";
            // 
            // cmbLeg2OrderType
            // 
            this.cmbLeg2OrderType.AllowSort = false;
            this.cmbLeg2OrderType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbLeg2OrderType.Caption = "";
            this.cmbLeg2OrderType.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbLeg2OrderType.ColumnHeaders = false;
            this.cmbLeg2OrderType.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbLeg2OrderType.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbLeg2OrderType.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbLeg2OrderType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbLeg2OrderType.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbLeg2OrderType.Images"))));
            this.cmbLeg2OrderType.Location = new System.Drawing.Point(189, 59);
            this.cmbLeg2OrderType.MatchEntryTimeout = ((long)(2000));
            this.cmbLeg2OrderType.MaxDropDownItems = ((short)(15));
            this.cmbLeg2OrderType.MaxLength = 32767;
            this.cmbLeg2OrderType.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbLeg2OrderType.Name = "cmbLeg2OrderType";
            this.cmbLeg2OrderType.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbLeg2OrderType.Size = new System.Drawing.Size(94, 19);
            this.cmbLeg2OrderType.TabIndex = 17;
            this.cmbLeg2OrderType.SelectionChangeCommitted += new System.EventHandler(this.cmbPlusOrderType_SelectionChangeCommitted);
            this.cmbLeg2OrderType.PropBag = resources.GetString("cmbLeg2OrderType.PropBag");
            // 
            // labLeg2OrderType
            // 
            this.labLeg2OrderType.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2OrderType.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2OrderType.ForeColor = System.Drawing.Color.Black;
            this.labLeg2OrderType.Location = new System.Drawing.Point(130, 63);
            this.labLeg2OrderType.Name = "labLeg2OrderType";
            this.labLeg2OrderType.Size = new System.Drawing.Size(60, 13);
            this.labLeg2OrderType.TabIndex = 16;
            this.labLeg2OrderType.Tag = null;
            this.labLeg2OrderType.Text = "Order Type";
            this.labLeg2OrderType.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2OrderType.TextDetached = true;
            this.labLeg2OrderType.Value = "Order Type";
            // 
            // cmbLeg2Action
            // 
            this.cmbLeg2Action.AllowSort = false;
            this.cmbLeg2Action.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbLeg2Action.Caption = "";
            this.cmbLeg2Action.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbLeg2Action.ColumnHeaders = false;
            this.cmbLeg2Action.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbLeg2Action.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbLeg2Action.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbLeg2Action.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbLeg2Action.FetchRowStyles = true;
            this.cmbLeg2Action.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbLeg2Action.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbLeg2Action.Images"))));
            this.cmbLeg2Action.Location = new System.Drawing.Point(55, 59);
            this.cmbLeg2Action.MatchEntryTimeout = ((long)(2000));
            this.cmbLeg2Action.MaxDropDownItems = ((short)(15));
            this.cmbLeg2Action.MaxLength = 32767;
            this.cmbLeg2Action.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbLeg2Action.Name = "cmbLeg2Action";
            this.cmbLeg2Action.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbLeg2Action.Size = new System.Drawing.Size(74, 19);
            this.cmbLeg2Action.TabIndex = 15;
            this.cmbLeg2Action.SelectionChangeCommitted += new System.EventHandler(this.cmbPlusAction_SelectionChangeCommitted);
            this.cmbLeg2Action.PropBag = resources.GetString("cmbLeg2Action.PropBag");
            // 
            // labLeg2Action
            // 
            this.labLeg2Action.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2Action.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2Action.ForeColor = System.Drawing.Color.Black;
            this.labLeg2Action.Location = new System.Drawing.Point(18, 63);
            this.labLeg2Action.Name = "labLeg2Action";
            this.labLeg2Action.Size = new System.Drawing.Size(37, 13);
            this.labLeg2Action.TabIndex = 14;
            this.labLeg2Action.Tag = null;
            this.labLeg2Action.Text = "Action";
            this.labLeg2Action.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2Action.TextDetached = true;
            this.labLeg2Action.Value = "Action";
            // 
            // groupConditional
            // 
            this.groupConditional.Controls.Add(this.labLeg2Value2);
            this.groupConditional.Controls.Add(this.labLeg2Value1);
            this.groupConditional.Controls.Add(this.labLeg1Value2);
            this.groupConditional.Controls.Add(this.labLeg1Value1);
            this.groupConditional.Controls.Add(this.pricePegPlus21);
            this.groupConditional.Controls.Add(this.pricePegPlus11);
            this.groupConditional.Controls.Add(this.pricePegPlus22);
            this.groupConditional.Controls.Add(this.pricePegPlus12);
            this.groupConditional.Controls.Add(this.cbPlusLeg2);
            this.groupConditional.Controls.Add(this.numLeg2Price2);
            this.groupConditional.Controls.Add(this.cmbLeg1Action);
            this.groupConditional.Controls.Add(this.numLeg2Price1);
            this.groupConditional.Controls.Add(this.cbPlusLeg1);
            this.groupConditional.Controls.Add(this.cmbLeg2OrderType);
            this.groupConditional.Controls.Add(this.cmbLeg1OrderType);
            this.groupConditional.Controls.Add(this.numLeg1Price1);
            this.groupConditional.Controls.Add(this.cmbLeg2Action);
            this.groupConditional.Controls.Add(this.numLeg1Price2);
            this.groupConditional.Controls.Add(this.labLeg1Action);
            this.groupConditional.Controls.Add(this.labLeg2Action);
            this.groupConditional.Controls.Add(this.labLeg2Price2);
            this.groupConditional.Controls.Add(this.labLeg1Price2);
            this.groupConditional.Controls.Add(this.labLeg1OrderType);
            this.groupConditional.Controls.Add(this.labLeg2OrderType);
            this.groupConditional.Controls.Add(this.labLeg2Price1);
            this.groupConditional.Controls.Add(this.labLeg1Price1);
            this.groupConditional.Location = new System.Drawing.Point(3, 94);
            this.groupConditional.Name = "groupConditional";
            this.groupConditional.Size = new System.Drawing.Size(543, 84);
            this.groupConditional.TabIndex = 29;
            this.groupConditional.TabStop = false;
            // 
            // labLeg2Value2
            // 
            this.labLeg2Value2.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2Value2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2Value2.ForeColor = System.Drawing.Color.Black;
            this.labLeg2Value2.Location = new System.Drawing.Point(442, 45);
            this.labLeg2Value2.Name = "labLeg2Value2";
            this.labLeg2Value2.Size = new System.Drawing.Size(84, 13);
            this.labLeg2Value2.TabIndex = 25;
            this.labLeg2Value2.Tag = null;
            this.labLeg2Value2.Text = "123.62";
            this.labLeg2Value2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2Value2.TextDetached = true;
            this.labLeg2Value2.Value = "Limit";
            // 
            // labLeg2Value1
            // 
            this.labLeg2Value1.BackColor = System.Drawing.Color.Transparent;
            this.labLeg2Value1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg2Value1.ForeColor = System.Drawing.Color.Black;
            this.labLeg2Value1.Location = new System.Drawing.Point(329, 45);
            this.labLeg2Value1.Name = "labLeg2Value1";
            this.labLeg2Value1.Size = new System.Drawing.Size(84, 13);
            this.labLeg2Value1.TabIndex = 21;
            this.labLeg2Value1.Tag = null;
            this.labLeg2Value1.Text = "123.62";
            this.labLeg2Value1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg2Value1.TextDetached = true;
            this.labLeg2Value1.Value = "Limit";
            // 
            // labLeg1Value2
            // 
            this.labLeg1Value2.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1Value2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1Value2.ForeColor = System.Drawing.Color.Black;
            this.labLeg1Value2.Location = new System.Drawing.Point(442, 7);
            this.labLeg1Value2.Name = "labLeg1Value2";
            this.labLeg1Value2.Size = new System.Drawing.Size(84, 13);
            this.labLeg1Value2.TabIndex = 12;
            this.labLeg1Value2.Tag = null;
            this.labLeg1Value2.Text = "123.62";
            this.labLeg1Value2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1Value2.TextDetached = true;
            this.labLeg1Value2.Value = "123.62";
            // 
            // labLeg1Value1
            // 
            this.labLeg1Value1.BackColor = System.Drawing.Color.Transparent;
            this.labLeg1Value1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labLeg1Value1.ForeColor = System.Drawing.Color.Black;
            this.labLeg1Value1.Location = new System.Drawing.Point(329, 7);
            this.labLeg1Value1.Name = "labLeg1Value1";
            this.labLeg1Value1.Size = new System.Drawing.Size(84, 13);
            this.labLeg1Value1.TabIndex = 8;
            this.labLeg1Value1.Tag = null;
            this.labLeg1Value1.Text = "123.62";
            this.labLeg1Value1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labLeg1Value1.TextDetached = true;
            this.labLeg1Value1.Value = "Limit";
            // 
            // pricePegPlus21
            // 
            this.pricePegPlus21.ForConditionalOrder = true;
            this.pricePegPlus21.Location = new System.Drawing.Point(413, 59);
            this.pricePegPlus21.Name = "pricePegPlus21";
            this.pricePegPlus21.OffsetField = this.numLeg2Price1;
            this.pricePegPlus21.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePegPlus21.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePegPlus21.PriceField = null;
            this.pricePegPlus21.PriceLabel = this.labLeg2Value1;
            this.pricePegPlus21.Size = new System.Drawing.Size(17, 21);
            this.pricePegPlus21.TabIndex = 20;
            this.pricePegPlus21.TabStop = false;
            this.pricePegPlus21.UseVisualStyleBackColor = false;
            this.pricePegPlus21.Visible = false;
            // 
            // pricePegPlus11
            // 
            this.pricePegPlus11.ForConditionalOrder = true;
            this.pricePegPlus11.Location = new System.Drawing.Point(413, 21);
            this.pricePegPlus11.Name = "pricePegPlus11";
            this.pricePegPlus11.OffsetField = this.numLeg1Price1;
            this.pricePegPlus11.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePegPlus11.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePegPlus11.PriceField = null;
            this.pricePegPlus11.PriceLabel = this.labLeg1Value1;
            this.pricePegPlus11.Size = new System.Drawing.Size(17, 21);
            this.pricePegPlus11.TabIndex = 7;
            this.pricePegPlus11.TabStop = false;
            this.pricePegPlus11.UseVisualStyleBackColor = false;
            this.pricePegPlus11.Visible = false;
            // 
            // pricePegPlus22
            // 
            this.pricePegPlus22.ForConditionalOrder = true;
            this.pricePegPlus22.Location = new System.Drawing.Point(526, 59);
            this.pricePegPlus22.Name = "pricePegPlus22";
            this.pricePegPlus22.OffsetField = this.numLeg2Price2;
            this.pricePegPlus22.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePegPlus22.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePegPlus22.PriceField = null;
            this.pricePegPlus22.PriceLabel = this.labLeg2Value2;
            this.pricePegPlus22.Size = new System.Drawing.Size(17, 21);
            this.pricePegPlus22.TabIndex = 24;
            this.pricePegPlus22.TabStop = false;
            this.pricePegPlus22.UseVisualStyleBackColor = false;
            this.pricePegPlus22.Visible = false;
            // 
            // pricePegPlus12
            // 
            this.pricePegPlus12.ForConditionalOrder = true;
            this.pricePegPlus12.Location = new System.Drawing.Point(526, 21);
            this.pricePegPlus12.Name = "pricePegPlus12";
            this.pricePegPlus12.OffsetField = this.numLeg1Price2;
            this.pricePegPlus12.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePegPlus12.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePegPlus12.PriceField = null;
            this.pricePegPlus12.PriceLabel = this.labLeg1Value2;
            this.pricePegPlus12.Size = new System.Drawing.Size(17, 21);
            this.pricePegPlus12.TabIndex = 11;
            this.pricePegPlus12.TabStop = false;
            this.pricePegPlus12.UseVisualStyleBackColor = false;
            this.pricePegPlus12.Visible = false;
            // 
            // cbPlusLeg2
            // 
            this.cbPlusLeg2.AutoSize = true;
            this.cbPlusLeg2.BackColor = System.Drawing.Color.Transparent;
            this.cbPlusLeg2.BorderColor = System.Drawing.Color.Transparent;
            this.cbPlusLeg2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbPlusLeg2.ForeColor = System.Drawing.Color.Black;
            this.cbPlusLeg2.Location = new System.Drawing.Point(3, 62);
            this.cbPlusLeg2.Name = "cbPlusLeg2";
            this.cbPlusLeg2.Padding = new System.Windows.Forms.Padding(1);
            this.cbPlusLeg2.Size = new System.Drawing.Size(17, 16);
            this.cbPlusLeg2.TabIndex = 13;
            this.cbPlusLeg2.UseVisualStyleBackColor = true;
            this.cbPlusLeg2.Value = null;
            this.cbPlusLeg2.Click += new System.EventHandler(this.cbPlus_Click);
            // 
            // btHalted
            // 
            this.btHalted.Location = new System.Drawing.Point(156, 48);
            this.btHalted.Name = "btHalted";
            this.btHalted.Size = new System.Drawing.Size(16, 16);
            this.btHalted.TabIndex = 26;
            this.btHalted.TabStop = false;
            this.btHalted.Visible = false;
            // 
            // btLocateReserve
            // 
            this.btLocateReserve.Location = new System.Drawing.Point(156, 27);
            this.btLocateReserve.Name = "btLocateReserve";
            this.btLocateReserve.Size = new System.Drawing.Size(16, 16);
            this.btLocateReserve.TabIndex = 57;
            this.btLocateReserve.TabStop = false;
            this.btLocateReserve.Visible = false;
            // 
            // panelConditionals
            // 
            this.panelConditionals.BackColor = System.Drawing.Color.Transparent;
            this.panelConditionals.Controls.Add(this.cbConditionalNone);
            this.panelConditionals.Controls.Add(this.cbOTT);
            this.panelConditionals.Controls.Add(this.cbOTOTA);
            this.panelConditionals.Controls.Add(this.cbOTOCA);
            this.panelConditionals.Controls.Add(this.cbOTA);
            this.panelConditionals.Controls.Add(this.cbOCA);
            this.panelConditionals.Controls.Add(this.cbShowConditional);
            this.panelConditionals.Location = new System.Drawing.Point(3, 78);
            this.panelConditionals.Name = "panelConditionals";
            this.panelConditionals.Size = new System.Drawing.Size(346, 19);
            this.panelConditionals.TabIndex = 56;
            // 
            // cbConditionalNone
            // 
            this.cbConditionalNone.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbConditionalNone.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbConditionalNone.Location = new System.Drawing.Point(79, 0);
            this.cbConditionalNone.Margin = new System.Windows.Forms.Padding(0);
            this.cbConditionalNone.Name = "cbConditionalNone";
            this.cbConditionalNone.Size = new System.Drawing.Size(46, 19);
            this.cbConditionalNone.TabIndex = 1;
            this.cbConditionalNone.Text = "None";
            this.cbConditionalNone.UseVisualStyleBackColor = false;
            this.cbConditionalNone.Value = null;
            this.cbConditionalNone.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbOTT
            // 
            this.cbOTT.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOTT.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbOTT.Location = new System.Drawing.Point(309, 0);
            this.cbOTT.Margin = new System.Windows.Forms.Padding(0);
            this.cbOTT.Name = "cbOTT";
            this.cbOTT.Size = new System.Drawing.Size(37, 19);
            this.cbOTT.TabIndex = 6;
            this.cbOTT.Text = "OTT";
            this.cbOTT.UseVisualStyleBackColor = false;
            this.cbOTT.Value = null;
            this.cbOTT.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbOTOTA
            // 
            this.cbOTOTA.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOTOTA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbOTOTA.Location = new System.Drawing.Point(255, 0);
            this.cbOTOTA.Margin = new System.Windows.Forms.Padding(0);
            this.cbOTOTA.Name = "cbOTOTA";
            this.cbOTOTA.Size = new System.Drawing.Size(54, 19);
            this.cbOTOTA.TabIndex = 5;
            this.cbOTOTA.Text = "OTOTA";
            this.cbOTOTA.UseVisualStyleBackColor = false;
            this.cbOTOTA.Value = null;
            this.cbOTOTA.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbOTOCA
            // 
            this.cbOTOCA.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOTOCA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbOTOCA.Location = new System.Drawing.Point(201, 0);
            this.cbOTOCA.Margin = new System.Windows.Forms.Padding(0);
            this.cbOTOCA.Name = "cbOTOCA";
            this.cbOTOCA.Size = new System.Drawing.Size(54, 19);
            this.cbOTOCA.TabIndex = 4;
            this.cbOTOCA.Text = "OTOCA";
            this.cbOTOCA.UseVisualStyleBackColor = false;
            this.cbOTOCA.Value = null;
            this.cbOTOCA.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbOTA
            // 
            this.cbOTA.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOTA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbOTA.Location = new System.Drawing.Point(164, 0);
            this.cbOTA.Margin = new System.Windows.Forms.Padding(0);
            this.cbOTA.Name = "cbOTA";
            this.cbOTA.Size = new System.Drawing.Size(37, 19);
            this.cbOTA.TabIndex = 3;
            this.cbOTA.Text = "OTA";
            this.cbOTA.UseVisualStyleBackColor = false;
            this.cbOTA.Value = null;
            this.cbOTA.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbOCA
            // 
            this.cbOCA.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOCA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbOCA.Location = new System.Drawing.Point(125, 0);
            this.cbOCA.Margin = new System.Windows.Forms.Padding(0);
            this.cbOCA.Name = "cbOCA";
            this.cbOCA.Size = new System.Drawing.Size(39, 19);
            this.cbOCA.TabIndex = 2;
            this.cbOCA.Text = "OCA";
            this.cbOCA.UseVisualStyleBackColor = false;
            this.cbOCA.Value = null;
            this.cbOCA.Click += new System.EventHandler(this.cbConditional_Click);
            // 
            // cbShowConditional
            // 
            this.cbShowConditional.AutoSize = true;
            this.cbShowConditional.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cbShowConditional.Location = new System.Drawing.Point(0, 1);
            this.cbShowConditional.Name = "cbShowConditional";
            this.cbShowConditional.Size = new System.Drawing.Size(83, 17);
            this.cbShowConditional.TabIndex = 0;
            this.cbShowConditional.Text = "Conditionals";
            this.cbShowConditional.UseVisualStyleBackColor = false;
            this.cbShowConditional.Value = null;
            this.cbShowConditional.Click += new System.EventHandler(this.cbShowConditional_Click);
            // 
            // TradeTicketUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btLocateReserve);
            this.Controls.Add(this.panelConditionals);
            this.Controls.Add(this.btQtyHalf);
            this.Controls.Add(this.btOptionChain);
            this.Controls.Add(this.btHalted);
            this.Controls.Add(this.btShort);
            this.Controls.Add(this.btSell);
            this.Controls.Add(this.btCover);
            this.Controls.Add(this.btBuy);
            this.Controls.Add(this.labOrderStatus);
            this.Controls.Add(this.numDisplaySize);
            this.Controls.Add(this.pricePeg2);
            this.Controls.Add(this.numPrice2);
            this.Controls.Add(this.labPrice2);
            this.Controls.Add(this.labEstimateLab);
            this.Controls.Add(this.labOrderEstimate);
            this.Controls.Add(this.cmbSpInst);
            this.Controls.Add(this.btSubmit);
            this.Controls.Add(this.cmbRoute);
            this.Controls.Add(this.dateTIFDate);
            this.Controls.Add(this.cmbTIF);
            this.Controls.Add(this.pricePeg1);
            this.Controls.Add(this.numPrice1);
            this.Controls.Add(this.cmbOrderType);
            this.Controls.Add(this.numQTY);
            this.Controls.Add(this.labQTY);
            this.Controls.Add(this.txtSymbol);
            this.Controls.Add(this.labSymbol);
            this.Controls.Add(this.cmbAction);
            this.Controls.Add(this.labAction);
            this.Controls.Add(this.groupConditional);
            this.Controls.Add(this.labDisplaySize);
            this.Controls.Add(this.labPrice1);
            this.Controls.Add(this.labOrderType);
            this.Controls.Add(this.labSpInst);
            this.Controls.Add(this.labRoute);
            this.Controls.Add(this.labTIFDate);
            this.Controls.Add(this.labTIF);
            this.Name = "TradeTicketUC";
            this.Size = new System.Drawing.Size(609, 172);
            ((System.ComponentModel.ISupportInitialize)(this.labSymbol)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSymbol)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labQTY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numQTY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labPrice1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTIF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labTIF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labTIFDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTIFDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbRoute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labRoute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSubmit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSpInst)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labSpInst)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labPrice2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDisplaySize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labDisplaySize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labEstimateLab)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderEstimate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btBuy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCover)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btShort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSell)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOptionChain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btQtyHalf)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg1Action)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Action)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlusLeg1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg1OrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1OrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg1Price1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Price1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg1Price2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Price2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg2Price2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Price2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeg2Price1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Price1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg2OrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2OrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbLeg2Action)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Action)).EndInit();
            this.groupConditional.ResumeLayout(false);
            this.groupConditional.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Value2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg2Value1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Value2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labLeg1Value1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus21)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus22)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePegPlus12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlusLeg2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalted)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btLocateReserve)).EndInit();
            this.panelConditionals.ResumeLayout(false);
            this.panelConditionals.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbConditionalNone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTT)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTOTA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTOCA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOTA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbOCA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbShowConditional)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
