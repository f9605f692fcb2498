using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
    #region HotkeyEditor class
    /// <summary>
    /// Hotkey editing panel
    /// </summary>
    public partial class HotkeyEditor : MTManagedWindow, IContentWin
    {
        #region InitializeComponent
        /// <summary>
        /// Several checkboxes share handlers: GLOBAL and all window-type boxes use
        /// cbChartI_ValueChanged; Saved Order also fires cbEnabled_ValueChanged.
        /// </summary>
        private void InitializeComponent()
        {
            mainPan = new System.Windows.Forms.Panel();
            butExport = new C1.Win.C1Input.C1Button();
            butImport = new C1.Win.C1Input.C1Button();
            btReset = new C1.Win.C1Input.C1Button();
            butVariables = new C1.Win.C1Input.C1Button();
            butCommand = new C1.Win.C1Input.C1Button();
            btApply = new MTC1Button();
            btCancel = new MTC1Button();
            btOK = new MTC1Button();
            flowPanel = new System.Windows.Forms.Panel();
            sectionHead = new PRIRONOR.SettingsUI.SectionPanel();
            cbGlobal = new C1.Win.C1Input.C1CheckBox();
            labButtonColor = new C1.Win.C1Input.C1Label();
            cpButton = new PRIRONOR.Charting.MTColorPicker();
            txtButtonText = new PRIRONOR.SettingsUI.HotkeyEditorC1TextBox();
            labButtonText = new C1.Win.C1Input.C1Label();
            labDesc = new C1.Win.C1Input.C1Label();
            txtDesc = new PRIRONOR.SettingsUI.HotkeyEditorC1TextBox();
            cbView = new C1.Win.C1Input.C1CheckBox();
            cbTicket = new C1.Win.C1Input.C1CheckBox();
            cbDOM = new C1.Win.C1Input.C1CheckBox();
            labWinType = new C1.Win.C1Input.C1Label();
            txtName = new PRIRONOR.SettingsUI.HotkeyEditorC1TextBox();
            labName = new C1.Win.C1Input.C1Label();
            cbChartH = new C1.Win.C1Input.C1CheckBox();
            cbSavedOrder = new C1.Win.C1Input.C1CheckBox();
            cbEnabled = new C1.Win.C1Input.C1CheckBox();
            cbChartI = new C1.Win.C1Input.C1CheckBox();
            cbLevel2 = new C1.Win.C1Input.C1CheckBox();
            labGlobalWarning = new C1.Win.C1SuperTooltip.C1SuperLabel();
            sectionVars = new PRIRONOR.SettingsUI.SectionPanel();
            btEdit = new PRIRONOR.SettingsUI.HotkeyButton();
            btRemoveVars = new PRIRONOR.SettingsUI.HotkeyButton();
            delPic = new System.Windows.Forms.PictureBox();
            btUp = new PRIRONOR.SettingsUI.HotkeyButton();
            btDn = new PRIRONOR.SettingsUI.HotkeyButton();
            btAddSimple = new PRIRONOR.SettingsUI.HotkeyButton();
            btAddCond = new PRIRONOR.SettingsUI.HotkeyButton();
            txtTreeEdit = new PRIRONOR.MTLookup.MTSymbolTextBox();
            Tree = new PRIRONOR.SettingsUI.HotkeyEditorTreeView();
            VScroll = new C1.Win.C1ScrollBar.C1VScrollBar();
            panTop = new System.Windows.Forms.Panel();
            labWarning = new C1.Win.C1SuperTooltip.C1SuperLabel();
            ((System.ComponentModel.ISupportInitialize)this.ThemeController).BeginInit();
            mainPan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)butExport).BeginInit();
            ((System.ComponentModel.ISupportInitialize)butImport).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btReset).BeginInit();
            ((System.ComponentModel.ISupportInitialize)butVariables).BeginInit();
            ((System.ComponentModel.ISupportInitialize)butCommand).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btApply).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btCancel).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btOK).BeginInit();
            flowPanel.SuspendLayout();
            sectionHead.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)cbGlobal).BeginInit();
            ((System.ComponentModel.ISupportInitialize)labButtonColor).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtButtonText).BeginInit();
            ((System.ComponentModel.ISupportInitialize)labButtonText).BeginInit();
            ((System.ComponentModel.ISupportInitialize)labDesc).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtDesc).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbView).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbTicket).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbDOM).BeginInit();
            ((System.ComponentModel.ISupportInitialize)labWinType).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtName).BeginInit();
            ((System.ComponentModel.ISupportInitialize)labName).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbChartH).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbSavedOrder).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbEnabled).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbChartI).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbLevel2).BeginInit();
            sectionVars.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)btEdit).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btRemoveVars).BeginInit();
            ((System.ComponentModel.ISupportInitialize)delPic).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btUp).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btDn).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btAddSimple).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btAddCond).BeginInit();
            panTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPan
            // 
            mainPan.Controls.Add(butExport);
            mainPan.Controls.Add(butImport);
            mainPan.Controls.Add(btReset);
            mainPan.Controls.Add(butVariables);
            mainPan.Controls.Add(butCommand);
            mainPan.Controls.Add(btApply);
            mainPan.Controls.Add(btCancel);
            mainPan.Controls.Add(btOK);
            mainPan.Controls.Add(flowPanel);
            mainPan.Controls.Add(VScroll);
            mainPan.Location = new System.Drawing.Point(0, 19);
            mainPan.Name = "mainPan";
            mainPan.Size = new System.Drawing.Size(667, 426);
            mainPan.TabIndex = 0;
            mainPan.Resize += mainPan_Resize;
            // 
            // butExport
            // 
            butExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            butExport.Font = new System.Drawing.Font("Segoe UI Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butExport.Image = Properties.Resources.btExport_SmallImage;
            butExport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            butExport.Location = new System.Drawing.Point(275, 399);
            butExport.Name = "butExport";
            butExport.Size = new System.Drawing.Size(67, 23);
            butExport.TabIndex = 8;
            butExport.Text = "Export";
            butExport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            butExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.ThemeController.SetTheme(butExport, "(default)");
            butExport.UseVisualStyleBackColor = true;
            butExport.Click += butExport_Click;
            // 
            // butImport
            // 
            butImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            butImport.Font = new System.Drawing.Font("Segoe UI Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butImport.Image = Properties.Resources.btImport_SmallImage;
            butImport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            butImport.Location = new System.Drawing.Point(202, 399);
            butImport.Name = "butImport";
            butImport.Size = new System.Drawing.Size(67, 23);
            butImport.TabIndex = 7;
            butImport.Text = "Import";
            butImport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            butImport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.ThemeController.SetTheme(butImport, "(default)");
            butImport.UseVisualStyleBackColor = true;
            butImport.Click += butImport_Click;
            // 
            // btReset
            // 
            btReset.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btReset.Location = new System.Drawing.Point(410, 399);
            btReset.Name = "btReset";
            btReset.Size = new System.Drawing.Size(61, 23);
            btReset.TabIndex = 3;
            btReset.Text = "Reset";
            btReset.UseVisualStyleBackColor = true;
            btReset.Click += btReset_Click;
            // 
            // butVariables
            // 
            butVariables.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            butVariables.Font = new System.Drawing.Font("Segoe UI Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butVariables.Location = new System.Drawing.Point(70, 399);
            butVariables.Name = "butVariables";
            butVariables.Size = new System.Drawing.Size(76, 23);
            butVariables.TabIndex = 2;
            butVariables.Text = "➕ Variables";
            butVariables.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            butVariables.UseVisualStyleBackColor = true;
            butVariables.Click += butVariables_Click;
            // 
            // butCommand
            // 
            butCommand.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            butCommand.Font = new System.Drawing.Font("Segoe UI Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butCommand.Location = new System.Drawing.Point(5, 399);
            butCommand.Name = "butCommand";
            butCommand.Size = new System.Drawing.Size(61, 23);
            butCommand.TabIndex = 1;
            butCommand.Text = "➕ Action";
            butCommand.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            butCommand.UseVisualStyleBackColor = true;
            butCommand.Click += butCommand_Click;
            // 
            // btApply
            // 
            btApply.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btApply.Location = new System.Drawing.Point(605, 399);
            btApply.Name = "btApply";
            btApply.Size = new System.Drawing.Size(61, 23);
            btApply.TabIndex = 6;
            btApply.Text = "Apply";
            btApply.UseVisualStyleBackColor = true;
            btApply.Click += btApply_Click;
            // 
            // btCancel
            // 
            btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btCancel.Location = new System.Drawing.Point(540, 399);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(61, 23);
            btCancel.TabIndex = 5;
            btCancel.Text = "Cancel";
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += btCancel_Click;
            // 
            // btOK
            // 
            btOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btOK.Location = new System.Drawing.Point(475, 399);
            btOK.Name = "btOK";
            btOK.Size = new System.Drawing.Size(61, 23);
            btOK.TabIndex = 4;
            btOK.Text = "OK";
            btOK.UseVisualStyleBackColor = true;
            btOK.Click += btOK_Click;
            // 
            // flowPanel
            // 
            flowPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            flowPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            flowPanel.Controls.Add(sectionHead);
            flowPanel.Controls.Add(sectionVars);
            flowPanel.Location = new System.Drawing.Point(-1, 0);
            flowPanel.Margin = new System.Windows.Forms.Padding(0);
            flowPanel.Name = "flowPanel";
            flowPanel.Size = new System.Drawing.Size(656, 395);
            flowPanel.TabIndex = 0;
            flowPanel.MouseDown += sectionVars_MouseDown;
            flowPanel.Resize += flowPanel_Resize;
            // 
            // sectionHead
            // 
            sectionHead.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            sectionHead.Caption = null;
            sectionHead.CaptionClosed = null;
            sectionHead.CaptionOpened = null;
            sectionHead.Controls.Add(cbGlobal);
            sectionHead.Controls.Add(labButtonColor);
            sectionHead.Controls.Add(cpButton);
            sectionHead.Controls.Add(txtButtonText);
            sectionHead.Controls.Add(labButtonText);
            sectionHead.Controls.Add(labDesc);
            sectionHead.Controls.Add(txtDesc);
            sectionHead.Controls.Add(cbView);
            sectionHead.Controls.Add(cbTicket);
            sectionHead.Controls.Add(cbDOM);
            sectionHead.Controls.Add(labWinType);
            sectionHead.Controls.Add(txtName);
            sectionHead.Controls.Add(labName);
            sectionHead.Controls.Add(cbChartH);
            sectionHead.Controls.Add(cbSavedOrder);
            sectionHead.Controls.Add(cbEnabled);
            sectionHead.Controls.Add(cbChartI);
            sectionHead.Controls.Add(cbLevel2);
            sectionHead.Controls.Add(labGlobalWarning);
            sectionHead.Location = new System.Drawing.Point(0, 3);
            sectionHead.Name = "sectionHead";
            sectionHead.OpenedHeight = 155;
            sectionHead.RolledUp = false;
            sectionHead.Size = new System.Drawing.Size(655, 155);
            sectionHead.TabIndex = 0;
            // 
            // labGlobalWarning
            // 
            labGlobalWarning.BackColor = Color.FromArgb(255, 255, 192);
            labGlobalWarning.Font = new Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labGlobalWarning.Location = new System.Drawing.Point(404, 106);
            labGlobalWarning.Name = "labGlobalWarning";
            labGlobalWarning.Size = new System.Drawing.Size(244, 46);
            labGlobalWarning.TabIndex = 46;
            labGlobalWarning.Tag = "DONT";
            this.ThemeController.SetTheme(labGlobalWarning, "(default)");
            labGlobalWarning.UseMnemonic = false;
            // 
            // cbGlobal
            // 
            cbGlobal.BackColor = Color.Transparent;
            cbGlobal.BorderColor = Color.Transparent;
            cbGlobal.BorderStyle = BorderStyle.None;
            cbGlobal.ForeColor = Color.Black;
            cbGlobal.Location = new System.Drawing.Point(328, 114);
            cbGlobal.Name = "cbGlobal";
            cbGlobal.Padding = new Padding(1, 1, 1, 1);
            cbGlobal.Size = new System.Drawing.Size(77, 25);
            cbGlobal.TabIndex = 12;
            cbGlobal.Text = "GLOBAL";
            this.ThemeController.SetTheme(cbGlobal, "(default)");
            cbGlobal.UseVisualStyleBackColor = true;
            cbGlobal.Value = null;
            cbGlobal.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbGlobal.ValueChanged += cbChartI_ValueChanged;
            // 
            // labButtonColor
            // 
            labButtonColor.AutoSize = true;
            labButtonColor.BackColor = Color.Transparent;
            labButtonColor.BorderStyle = BorderStyle.None;
            labButtonColor.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labButtonColor.ForeColor = Color.Black;
            labButtonColor.Location = new System.Drawing.Point(424, 49);
            labButtonColor.Name = "labButtonColor";
            labButtonColor.Size = new System.Drawing.Size(31, 13);
            labButtonColor.TabIndex = 45;
            labButtonColor.Tag = null;
            labButtonColor.Text = "Color";
            labButtonColor.TextDetached = true;
            // 
            // cpButton
            // 
            this.cpButton.ButtonFlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cpButton.DropDownDirection = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
            this.cpButton.LabelText = "TEST";
            this.cpButton.LabelVisible = false;
            this.cpButton.LineStyleOnRight = false;
            cpButton.Location = new System.Drawing.Point(455, 46);
            cpButton.Margin = new Padding(0, 3, 0, 3);
            cpButton.Name = "cpButton";
            this.cpButton.ShowLineStyle = false;
            this.cpButton.ShowThickness = false;
            this.cpButton.Size = new System.Drawing.Size(24, 20);
            this.cpButton.TabIndex = 4;
            this.cpButton.ValueChanged += cpButton_ValueChanged;
            // 
            // txtButtonText
            // 
            txtButtonText.AutoSize = false;
            txtButtonText.BackColor = Color.FromArgb(234, 242, 255);
            txtButtonText.BorderColor = SystemColors.WindowFrame;
            txtButtonText.BorderStyle = BorderStyle.FixedSingle;
            txtButtonText.Location = new System.Drawing.Point(290, 47);
            txtButtonText.Name = "txtButtonText";
            txtButtonText.Size = new System.Drawing.Size(132, 18);
            txtButtonText.TabIndex = 3;
            txtButtonText.Tag = null;
            txtButtonText.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            txtButtonText.Watermark = "Button Text";
            txtButtonText.TextChanged += txtButtonText_TextChanged;
            // 
            // labButtonText
            // 
            labButtonText.AutoSize = true;
            labButtonText.BackColor = Color.Transparent;
            labButtonText.BorderStyle = BorderStyle.None;
            labButtonText.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labButtonText.ForeColor = Color.Black;
            labButtonText.Location = new System.Drawing.Point(229, 49);
            labButtonText.Name = "labButtonText";
            labButtonText.Size = new System.Drawing.Size(62, 13);
            labButtonText.TabIndex = 43;
            labButtonText.Tag = null;
            labButtonText.Text = "Button Text";
            labButtonText.TextDetached = true;
            // 
            // labDesc
            // 
            labDesc.AutoSize = true;
            labDesc.BackColor = Color.Transparent;
            labDesc.BorderStyle = BorderStyle.None;
            labDesc.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labDesc.ForeColor = Color.Black;
            labDesc.Location = new System.Drawing.Point(0, 67);
            labDesc.Name = "labDesc";
            labDesc.Size = new System.Drawing.Size(60, 13);
            labDesc.TabIndex = 41;
            labDesc.Tag = null;
            labDesc.Text = "Description";
            labDesc.TextDetached = true;
            // 
            // txtDesc
            // 
            txtDesc.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtDesc.BackColor = Color.FromArgb(234, 242, 255);
            txtDesc.BorderColor = SystemColors.WindowFrame;
            txtDesc.BorderStyle = BorderStyle.FixedSingle;
            txtDesc.Location = new System.Drawing.Point(60, 67);
            txtDesc.Multiline = true;
            txtDesc.Name = "txtDesc";
            txtDesc.Size = new System.Drawing.Size(590, 39);
            txtDesc.TabIndex = 5;
            txtDesc.Tag = null;
            txtDesc.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            txtDesc.Watermark = "Hotkey Description";
            txtDesc.TextChanged += txtDesc_TextChanged;
            // 
            // cbView
            // 
            cbView.BackColor = Color.Transparent;
            cbView.BorderColor = Color.Transparent;
            cbView.BorderStyle = BorderStyle.None;
            cbView.ForeColor = Color.Black;
            cbView.Location = new System.Drawing.Point(229, 127);
            cbView.Name = "cbView";
            cbView.Padding = new Padding(1, 1, 1, 1);
            cbView.Size = new System.Drawing.Size(94, 25);
            cbView.TabIndex = 11;
            cbView.Text = "Account View";
            cbView.UseVisualStyleBackColor = true;
            cbView.Value = null;
            cbView.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbView.ValueChanged += cbChartI_ValueChanged;
            // 
            // cbTicket
            // 
            cbTicket.BackColor = Color.Transparent;
            cbTicket.BorderColor = Color.Transparent;
            cbTicket.BorderStyle = BorderStyle.None;
            cbTicket.ForeColor = Color.Black;
            cbTicket.Location = new System.Drawing.Point(229, 105);
            cbTicket.Name = "cbTicket";
            cbTicket.Padding = new Padding(1, 1, 1, 1);
            cbTicket.Size = new System.Drawing.Size(103, 25);
            cbTicket.TabIndex = 10;
            cbTicket.Text = "Trade Ticket";
            cbTicket.UseVisualStyleBackColor = true;
            cbTicket.Value = null;
            cbTicket.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbTicket.ValueChanged += cbChartI_ValueChanged;
            // 
            // cbDOM
            // 
            cbDOM.BackColor = Color.Transparent;
            cbDOM.BorderColor = Color.Transparent;
            cbDOM.BorderStyle = BorderStyle.None;
            cbDOM.ForeColor = Color.Black;
            cbDOM.Location = new System.Drawing.Point(165, 127);
            cbDOM.Name = "cbDOM";
            cbDOM.Padding = new Padding(1, 1, 1, 1);
            cbDOM.Size = new System.Drawing.Size(53, 25);
            cbDOM.TabIndex = 9;
            cbDOM.Text = "DOM";
            cbDOM.UseVisualStyleBackColor = true;
            cbDOM.Value = null;
            cbDOM.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbDOM.ValueChanged += cbChartI_ValueChanged;
            // 
            // labWinType
            // 
            labWinType.AutoSize = true;
            labWinType.BackColor = Color.Transparent;
            labWinType.BorderStyle = BorderStyle.None;
            labWinType.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labWinType.ForeColor = Color.Black;
            labWinType.Location = new System.Drawing.Point(13, 113);
            labWinType.Name = "labWinType";
            labWinType.Size = new System.Drawing.Size(46, 26);
            labWinType.TabIndex = 33;
            labWinType.Tag = null;
            labWinType.Text = "Window\r\nType";
            labWinType.TextAlign = ContentAlignment.MiddleRight;
            labWinType.TextDetached = true;
            // 
            // txtName
            // 
            txtName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtName.BackColor = Color.FromArgb(234, 242, 255);
            txtName.BorderColor = SystemColors.WindowFrame;
            txtName.BorderStyle = BorderStyle.FixedSingle;
            txtName.Location = new System.Drawing.Point(60, 27);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(590, 18);
            txtName.TabIndex = 0;
            txtName.Tag = null;
            txtName.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            txtName.Watermark = "Hotkey Short Name";
            txtName.TextChanged += txtName_TextChanged;
            // 
            // labName
            // 
            labName.AutoSize = true;
            labName.BackColor = Color.Transparent;
            labName.BorderStyle = BorderStyle.None;
            labName.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labName.ForeColor = Color.Black;
            labName.Location = new System.Drawing.Point(24, 29);
            labName.Name = "labName";
            labName.Size = new System.Drawing.Size(35, 13);
            labName.TabIndex = 31;
            labName.Tag = null;
            labName.Text = "Name";
            labName.TextDetached = true;
            // 
            // cbChartH
            // 
            cbChartH.BackColor = Color.Transparent;
            cbChartH.BorderColor = Color.Transparent;
            cbChartH.BorderStyle = BorderStyle.None;
            cbChartH.ForeColor = Color.Black;
            cbChartH.Location = new System.Drawing.Point(61, 127);
            cbChartH.Name = "cbChartH";
            cbChartH.Padding = new Padding(1, 1, 1, 1);
            cbChartH.Size = new System.Drawing.Size(109, 25);
            cbChartH.TabIndex = 7;
            cbChartH.Text = "Chart (Historical)";
            cbChartH.UseVisualStyleBackColor = true;
            cbChartH.Value = null;
            cbChartH.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbChartH.ValueChanged += cbChartI_ValueChanged;
            // 
            // cbSavedOrder
            // 
            cbSavedOrder.BackColor = Color.Transparent;
            cbSavedOrder.BorderColor = Color.Transparent;
            cbSavedOrder.BorderStyle = BorderStyle.None;
            cbSavedOrder.ForeColor = Color.Black;
            cbSavedOrder.Location = new System.Drawing.Point(138, 44);
            cbSavedOrder.Name = "cbSavedOrder";
            cbSavedOrder.Padding = new Padding(1, 1, 1, 1);
            cbSavedOrder.Size = new System.Drawing.Size(104, 25);
            cbSavedOrder.TabIndex = 2;
            cbSavedOrder.Text = "Saved Order";
            cbSavedOrder.UseVisualStyleBackColor = true;
            cbSavedOrder.Value = null;
            cbSavedOrder.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbSavedOrder.CheckedChanged += cbSavedOrder_CheckedChanged;
            cbSavedOrder.ValueChanged += cbEnabled_ValueChanged;
            // 
            // cbEnabled
            // 
            cbEnabled.BackColor = Color.Transparent;
            cbEnabled.BorderColor = Color.Transparent;
            cbEnabled.BorderStyle = BorderStyle.None;
            cbEnabled.ForeColor = Color.Black;
            cbEnabled.Location = new System.Drawing.Point(60, 44);
            cbEnabled.Name = "cbEnabled";
            cbEnabled.Padding = new Padding(1, 1, 1, 1);
            cbEnabled.Size = new System.Drawing.Size(75, 25);
            cbEnabled.TabIndex = 1;
            cbEnabled.Text = "Enabled";
            cbEnabled.UseVisualStyleBackColor = true;
            cbEnabled.Value = null;
            cbEnabled.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbEnabled.ValueChanged += cbEnabled_ValueChanged;
            // 
            // cbChartI
            // 
            cbChartI.BackColor = Color.Transparent;
            cbChartI.BorderColor = Color.Transparent;
            cbChartI.BorderStyle = BorderStyle.None;
            cbChartI.ForeColor = Color.Black;
            cbChartI.Location = new System.Drawing.Point(61, 105);
            cbChartI.Name = "cbChartI";
            cbChartI.Padding = new Padding(1, 1, 1, 1);
            cbChartI.Size = new System.Drawing.Size(104, 25);
            cbChartI.TabIndex = 6;
            cbChartI.Text = "Chart (Intraday)";
            cbChartI.UseVisualStyleBackColor = true;
            cbChartI.Value = null;
            cbChartI.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbChartI.ValueChanged += cbChartI_ValueChanged;
            // 
            // cbLevel2
            // 
            cbLevel2.BackColor = Color.Transparent;
            cbLevel2.BorderColor = Color.Transparent;
            cbLevel2.BorderStyle = BorderStyle.None;
            cbLevel2.ForeColor = Color.Black;
            cbLevel2.Location = new System.Drawing.Point(165, 105);
            cbLevel2.Name = "cbLevel2";
            cbLevel2.Padding = new Padding(1, 1, 1, 1);
            cbLevel2.Size = new System.Drawing.Size(66, 25);
            cbLevel2.TabIndex = 8;
            cbLevel2.Text = "Level II";
            cbLevel2.UseVisualStyleBackColor = true;
            cbLevel2.Value = null;
            cbLevel2.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            cbLevel2.ValueChanged += cbChartI_ValueChanged;
            // 
            // sectionVars
            // 
            sectionVars.Caption = "Vars and Conditionals";
            sectionVars.CaptionClosed = "Vars and Conditionals";
            sectionVars.CaptionOpened = "Vars and Conditionals";
            sectionVars.Controls.Add(btEdit);
            sectionVars.Controls.Add(btRemoveVars);
            sectionVars.Controls.Add(delPic);
            sectionVars.Controls.Add(btUp);
            sectionVars.Controls.Add(btDn);
            sectionVars.Controls.Add(btAddSimple);
            sectionVars.Controls.Add(btAddCond);
            sectionVars.Controls.Add(txtTreeEdit);
            sectionVars.Controls.Add(Tree);
            sectionVars.Location = new System.Drawing.Point(4, 164);
            sectionVars.Name = "sectionVars";
            sectionVars.OpenedHeight = 163;
            sectionVars.RolledUp = false;
            sectionVars.Size = new System.Drawing.Size(789, 163);
            sectionVars.TabIndex = 1;
            sectionVars.MouseDown += sectionVars_MouseDown;
            // 
            // btEdit
            // 
            btEdit.BackColor = Color.Transparent;
            btEdit.BorderColor = SystemColors.ControlText;
            btEdit.BorderStyle = BorderStyle.None;
            btEdit.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btEdit.ForeColor = Color.Black;
            btEdit.Location = new System.Drawing.Point(401, 19);
            btEdit.Name = "btEdit";
            btEdit.Size = new System.Drawing.Size(18, 17);
            btEdit.TabIndex = 56;
            btEdit.Tag = "NoTheme";
            btEdit.Text = "...";
            btEdit.TextAlign = ContentAlignment.TopCenter;
            btEdit.TextDetached = true;
            btEdit.Visible = false;
            btEdit.Click += btEdit_Click;
            // 
            // btRemoveVars
            // 
            btRemoveVars.BackColor = Color.Transparent;
            btRemoveVars.BorderColor = SystemColors.ControlText;
            btRemoveVars.BorderStyle = BorderStyle.None;
            btRemoveVars.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btRemoveVars.ForeColor = Color.Black;
            btRemoveVars.Image = Properties.Resources.DeleteSmall;
            btRemoveVars.ImageAlign = ContentAlignment.MiddleLeft;
            btRemoveVars.Location = new System.Drawing.Point(744, 23);
            btRemoveVars.Name = "btRemoveVars";
            btRemoveVars.Padding = new Padding(3, 0, 2, 2);
            btRemoveVars.Size = new System.Drawing.Size(72, 17);
            btRemoveVars.TabIndex = 54;
            btRemoveVars.Tag = "NoTheme";
            btRemoveVars.Text = "Remove";
            btRemoveVars.TextAlign = ContentAlignment.MiddleRight;
            btRemoveVars.TextDetached = true;
            btRemoveVars.Click += btRemoveVars_Click;
            // 
            // delPic
            // 
            delPic.Image = Properties.Resources.DeleteSmall;
            delPic.Location = new System.Drawing.Point(481, 20);
            delPic.Name = "delPic";
            delPic.Size = new System.Drawing.Size(15, 15);
            delPic.TabIndex = 44;
            delPic.TabStop = false;
            delPic.Visible = false;
            delPic.MouseClick += delPic_Click;
            delPic.MouseLeave += Tree_MouseLeave;
            delPic.MouseMove += Tree_MouseMove;
            // 
            // btUp
            // 
            btUp.BackColor = Color.Transparent;
            btUp.BorderColor = SystemColors.ControlText;
            btUp.BorderStyle = BorderStyle.None;
            btUp.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btUp.ForeColor = Color.Black;
            btUp.Location = new System.Drawing.Point(111, 20);
            btUp.Margin = new Padding(3, 0, 1, 0);
            btUp.Name = "btUp";
            btUp.Padding = new Padding(1, 0, 0, 3);
            btUp.Size = new System.Drawing.Size(22, 18);
            btUp.TabIndex = 53;
            btUp.Tag = "NoTheme";
            btUp.Text = "▲";
            btUp.TextAlign = ContentAlignment.MiddleCenter;
            btUp.TextDetached = true;
            btUp.ForeColorChanged += btUp_ForeColorChanged;
            btUp.Click += btUp_Click;
            // 
            // btDn
            // 
            btDn.BackColor = Color.Transparent;
            btDn.BorderColor = SystemColors.ControlText;
            btDn.BorderStyle = BorderStyle.None;
            btDn.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btDn.ForeColor = Color.Black;
            btDn.Location = new System.Drawing.Point(134, 20);
            btDn.Margin = new Padding(0, 0, 0, 0);
            btDn.Name = "btDn";
            btDn.Padding = new Padding(1, 0, 0, 2);
            btDn.Size = new System.Drawing.Size(22, 18);
            btDn.TabIndex = 52;
            btDn.Tag = "NoTheme";
            btDn.Text = "▼";
            btDn.TextAlign = ContentAlignment.MiddleCenter;
            btDn.TextDetached = true;
            btDn.Click += btDn_Click;
            // 
            // btAddSimple
            // 
            btAddSimple.BackColor = Color.Transparent;
            btAddSimple.BorderColor = SystemColors.ControlText;
            btAddSimple.BorderStyle = BorderStyle.None;
            btAddSimple.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btAddSimple.ForeColor = Color.Black;
            btAddSimple.Location = new System.Drawing.Point(255, 39);
            btAddSimple.Name = "btAddSimple";
            btAddSimple.Size = new System.Drawing.Size(64, 17);
            btAddSimple.TabIndex = 51;
            btAddSimple.Tag = "NoTheme";
            btAddSimple.Text = "➕ Variable";
            btAddSimple.TextAlign = ContentAlignment.MiddleCenter;
            btAddSimple.TextDetached = true;
            btAddSimple.Click += btAddSimple_Click;
            // 
            // btAddCond
            // 
            btAddCond.BackColor = Color.Transparent;
            btAddCond.BorderColor = SystemColors.ControlText;
            btAddCond.BorderStyle = BorderStyle.None;
            btAddCond.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btAddCond.ForeColor = Color.Black;
            btAddCond.Location = new System.Drawing.Point(162, 39);
            btAddCond.Name = "btAddCond";
            btAddCond.Size = new System.Drawing.Size(89, 17);
            btAddCond.TabIndex = 50;
            btAddCond.Tag = "NoTheme";
            btAddCond.Text = "➕ Conditional";
            btAddCond.TextAlign = ContentAlignment.MiddleCenter;
            btAddCond.TextDetached = true;
            btAddCond.Click += btAddCond_Click;
            // 
            // txtTreeEdit
            // 
            txtTreeEdit.BorderStyle = BorderStyle.FixedSingle;
            txtTreeEdit.ForceLookup = null;
            txtTreeEdit.Location = new System.Drawing.Point(236, 19);
            txtTreeEdit.LookupSource = PRIRONOR.Shared.LookupSymbols.Source.All;
            txtTreeEdit.Name = "txtTreeEdit";
            txtTreeEdit.Size = new System.Drawing.Size(159, 20);
            txtTreeEdit.TabIndex = 49;
            txtTreeEdit.Visible = false;
            txtTreeEdit.Watermark = null;
            txtTreeEdit.TextChanged += txtTreeEdit_TextChanged;
            // 
            // Tree
            // 
            Tree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            Tree.BorderStyle = BorderStyle.None;
            Tree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            Tree.FullRowSelect = true;
            Tree.HideSelection = false;
            Tree.Indent = 19;
            Tree.Location = new System.Drawing.Point(3, 20);
            Tree.Name = "Tree";
            Tree.ShowLines = false;
            Tree.ShowNodeToolTips = true;
            Tree.Size = new System.Drawing.Size(782, 102);
            Tree.TabIndex = 43;
            Tree.BeforeCollapse += Tree_BeforeCollapse;
            Tree.DrawNode += Tree_DrawNode;
            Tree.AfterSelect += Tree_AfterSelect;
            Tree.MouseClick += Tree_MouseClick;
            Tree.MouseDoubleClick += Tree_MouseDoubleClick;
            Tree.MouseLeave += Tree_MouseLeave;
            Tree.MouseHover += Tree_MouseHover;
            Tree.MouseMove += Tree_MouseMove;
            // 
            // VScroll
            // 
            VScroll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            VScroll.LargeChange = 20;
            VScroll.Location = new System.Drawing.Point(654, 0);
            VScroll.Name = "VScroll";
            VScroll.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            VScroll.Size = new System.Drawing.Size(13, 394);
            VScroll.SmallChange = 10;
            VScroll.TabIndex = 1;
            VScroll.TabStop = false;
            VScroll.Text = "c1VScrollBar1";
            VScroll.ValueChanged += VScroll_ValueChanged;
            // 
            // panTop
            // 
            panTop.Controls.Add(labWarning);
            panTop.Dock = System.Windows.Forms.DockStyle.Top;
            panTop.Location = new System.Drawing.Point(0, 0);
            panTop.Name = "panTop";
            panTop.Size = new System.Drawing.Size(667, 18);
            panTop.TabIndex = 1;
            // 
            // labWarning
            // 
            labWarning.BackColor = Color.FromArgb(255, 255, 192);
            labWarning.Font = new Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labWarning.Location = new System.Drawing.Point(7, 1);
            labWarning.Name = "labWarning";
            labWarning.Size = new System.Drawing.Size(542, 19);
            labWarning.TabIndex = 2;
            labWarning.Tag = "DONT";
            labWarning.UseMnemonic = false;
            // 
            // HotkeyEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            ClientSize = new System.Drawing.Size(667, 445);
            Controls.Add(mainPan);
            Controls.Add(panTop);
            DoubleBuffered = true;
            KeyPreview = true;
            Name = "HotkeyEditor";
            StartPosition = FormStartPosition.Manual;
            Text = "Hotkey Editor";
            this.ThemeController.SetTheme(this, "(default)");
            KeyDown += HotkeyEditor_KeyDown;
            Resize += HotkeyEditor_Resize;
            ((System.ComponentModel.ISupportInitialize)this.ThemeController).EndInit();
            mainPan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)butExport).EndInit();
            ((System.ComponentModel.ISupportInitialize)butImport).EndInit();
            ((System.ComponentModel.ISupportInitialize)btReset).EndInit();
            ((System.ComponentModel.ISupportInitialize)butVariables).EndInit();
            ((System.ComponentModel.ISupportInitialize)butCommand).EndInit();
            ((System.ComponentModel.ISupportInitialize)btApply).EndInit();
            ((System.ComponentModel.ISupportInitialize)btCancel).EndInit();
            ((System.ComponentModel.ISupportInitialize)btOK).EndInit();
            flowPanel.ResumeLayout(false);
            sectionHead.ResumeLayout(false);
            sectionHead.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)cbGlobal).EndInit();
            ((System.ComponentModel.ISupportInitialize)labButtonColor).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtButtonText).EndInit();
            ((System.ComponentModel.ISupportInitialize)labButtonText).EndInit();
            ((System.ComponentModel.ISupportInitialize)labDesc).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtDesc).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbView).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbTicket).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbDOM).EndInit();
            ((System.ComponentModel.ISupportInitialize)labWinType).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtName).EndInit();
            ((System.ComponentModel.ISupportInitialize)labName).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbChartH).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbSavedOrder).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbEnabled).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbChartI).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbLevel2).EndInit();
            sectionVars.ResumeLayout(false);
            sectionVars.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)btEdit).EndInit();
            ((System.ComponentModel.ISupportInitialize)btRemoveVars).EndInit();
            ((System.ComponentModel.ISupportInitialize)delPic).EndInit();
            ((System.ComponentModel.ISupportInitialize)btUp).EndInit();
            ((System.ComponentModel.ISupportInitialize)btDn).EndInit();
            ((System.ComponentModel.ISupportInitialize)btAddSimple).EndInit();
            ((System.ComponentModel.ISupportInitialize)btAddCond).EndInit();
            panTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
    #endregion
}
