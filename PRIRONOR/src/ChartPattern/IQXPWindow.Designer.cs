using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;

namespace PRIRONOR.ChartPattern
{
	public partial class IQXPWindow
	{
		/// <summary>
		/// Builds the window's controls: the ribbon tab (data source and start, grid font, the bid, ask
		/// and mid sounds) and two pages, the trade display (panLast, with the sound volume slider that
		/// shows along its bottom) and the symbol list (the grid, and beside it the volume threshold,
		/// the ad hoc symbol entry, the on/off/delete/clear buttons and the sound delay).
		/// IQXPWindow_Resize places the controls of the edit panel.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ribbonTabMain = new RibbonTab();
			this.ribbonGroup3 = new RibbonGroup();
			this.ribbonToolBar2 = new RibbonToolBar();
			this.ribToggleStart = new RibbonToggleButton();
			this.ribCmbSource = new RibbonComboBox();
			this.ribGroupFont = new RibbonGroup();
			this.ribBtFontGrow = new RibbonButton();
			this.ribBtFontShrink = new RibbonButton();
			this.ribbonGroup1 = new RibbonGroup();
			this.rbCheckBid = new RibbonCheckBox();
			this.rbSoundBid = new RibbonComboBox();
			this.rbPlayBid = new RibbonButton();
			this.rbCheckAsk = new RibbonCheckBox();
			this.rbSoundAsk = new RibbonComboBox();
			this.rbPlayAsk = new RibbonButton();
			this.rbCheckMid = new RibbonCheckBox();
			this.rbSoundMid = new RibbonComboBox();
			this.rbPlayMid = new RibbonButton();
			this.Tabs = new C1.Win.C1Command.C1DockingTab();
			this.pageTradeDisplay = new C1.Win.C1Command.C1DockingTabPage();
			this.panDisp = new Panel();
			this.panLast = new IQXPPanel();
			this.labSound = new C1.Win.C1Input.C1Label();
			this.barVolume = new MacSlideBar.MACTrackBar();
			this.pageSymbolList = new C1.Win.C1Command.C1DockingTabPage();
			this.panSymbols = new Panel();
			this.Grid = new BaseGrid();
			this.labNoSymbols = new C1.Win.C1Input.C1Label();
			this.panelEditSymbols = new Panel();
			this.labVol = new C1.Win.C1Input.C1Label();
			this.rbVolume = new PRIRONOR.RegWin.C1VisualRadioButton();
			this.rbAmount = new PRIRONOR.RegWin.C1VisualRadioButton();
			this.labDollar = new Label();
			this.numVol = new PRIRONOR.Util.MTNumericUpDown();
			this.btSetSelected = new C1.Win.C1Input.C1Button();
			this.labAdHoc = new C1.Win.C1Input.C1Label();
			this.panSyms = new Panel();
			this.txtAdHoc = new C1.Win.C1Input.C1TextBox();
			this.btAddHoc = new C1.Win.C1Input.C1Button();
			this.picHelp = new PictureBox();
			this.labSelected = new C1.Win.C1Input.C1Label();
			this.panSelected = new Panel();
			this.btOn = new C1.Win.C1Input.C1Button();
			this.btOff = new C1.Win.C1Input.C1Button();
			this.btDel = new C1.Win.C1Input.C1Button();
			this.btClear = new C1.Win.C1Input.C1Button();
			this.labSoundSep = new C1.Win.C1Input.C1Label();
			this.panPort = new Panel();
			this.numSoundDelay = new PRIRONOR.Util.MTNumericUpDown();
			this.labSoundDelay = new C1.Win.C1Input.C1Label();
			this.btTicks = new C1.Win.C1Input.C1Button();
			((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
			this.SuspendLayout();
			//
			// Ribbon
			//
			this.Ribbon.Tabs.Add(this.ribbonTabMain);
			this.ribbonTabMain.Groups.Add(this.ribbonGroup3);
			this.ribbonTabMain.Groups.Add(this.ribGroupFont);
			this.ribbonTabMain.Groups.Add(this.ribbonGroup1);
			this.ribbonTabMain.Name = "ribbonTabMain";
			this.ribbonTabMain.Text = "IQXP";
			this.ribbonGroup3.HasLauncherButton = true;
			this.ribbonGroup3.Items.Add(this.ribbonToolBar2);
			this.ribbonGroup3.Name = "ribbonGroup3";
			this.ribbonGroup3.Text = "Data";
			this.ribbonGroup3.DialogLauncherClick += new System.EventHandler(this.ribbonGroup3_DialogLauncherClick);
			this.ribbonToolBar2.Items.Add(this.ribToggleStart);
			this.ribbonToolBar2.Items.Add(this.ribCmbSource);
			this.ribbonToolBar2.Name = "ribbonToolBar2";
			this.ribToggleStart.Name = "ribToggleStart";
			this.ribToggleStart.Text = "START";
			this.ribToggleStart.ToolTip = "Start/Stop the data";
			this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
			this.ribCmbSource.DropDownStyle = RibbonComboBoxStyle.DropDownList;
			this.ribCmbSource.Label = "Source";
			this.ribCmbSource.Name = "ribCmbSource";
			this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
			this.ribGroupFont.Items.Add(this.ribBtFontGrow);
			this.ribGroupFont.Items.Add(this.ribBtFontShrink);
			this.ribGroupFont.Name = "ribGroupFont";
			this.ribGroupFont.Text = "Font";
			this.ribBtFontGrow.Name = "ribBtFontGrow";
			this.ribBtFontGrow.Text = "A+";
			this.ribBtFontGrow.ToolTip = "Larger font";
			this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
			this.ribBtFontShrink.Name = "ribBtFontShrink";
			this.ribBtFontShrink.Text = "A-";
			this.ribBtFontShrink.ToolTip = "Smaller font";
			this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
			this.ribbonGroup1.Name = "ribbonGroup1";
			this.ribbonGroup1.Text = "Sounds";
			// One row per side: play it or not, its sound file and a preview; the Tag tells the
			// shared handlers which side ("B", "A", "M") an item sets.
			SetupSoundRow(this.rbCheckBid, this.rbSoundBid, this.rbPlayBid, "Bid", "B", true);
			SetupSoundRow(this.rbCheckAsk, this.rbSoundAsk, this.rbPlayAsk, "Ask", "A", true);
			SetupSoundRow(this.rbCheckMid, this.rbSoundMid, this.rbPlayMid, "Mid", "M", false);
			//
			// Tabs
			//
			this.Tabs.Controls.Add(this.pageTradeDisplay);
			this.Tabs.Controls.Add(this.pageSymbolList);
			this.Tabs.Dock = DockStyle.Fill;
			this.Tabs.Name = "Tabs";
			this.Tabs.TabIndex = 0;
			this.pageTradeDisplay.Controls.Add(this.panDisp);
			this.pageTradeDisplay.Name = "pageTradeDisplay";
			// the pages' size in the window's default size: laid out narrower, the edit panel beside the grid would
			// be squeezed to nothing and its right-anchored panels would keep that
			this.pageTradeDisplay.Size = new Size(553, 283);
			this.pageTradeDisplay.Text = "Trades";
			this.pageSymbolList.Controls.Add(this.panSymbols);
			this.pageSymbolList.Name = "pageSymbolList";
			this.pageSymbolList.Size = new Size(553, 283);
			this.pageSymbolList.Text = "Symbols";
			//
			// trade display
			//
			this.panDisp.Controls.Add(this.panLast);
			this.panDisp.Dock = DockStyle.Fill;
			this.panDisp.Name = "panDisp";
			this.panLast.Controls.Add(this.labSound);
			this.panLast.Controls.Add(this.barVolume);
			this.panLast.Dock = DockStyle.Fill;
			this.panLast.Name = "panLast";
			this.panLast.Paint += new PaintEventHandler(this.panLast_Paint);
			this.panLast.MouseMove += new MouseEventHandler(this.panLast_MouseMove);
			this.panLast.MouseClick += new MouseEventHandler(this.panLast_MouseClick);
			this.panLast.MouseLeave += new System.EventHandler(this.PanLast_MouseLeave);
			// The volume slider and its label sit along the bottom of the display and show while
			// the mouse is over that strip (panLast_MouseMove).
			this.labSound.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.labSound.AutoSize = true;
			this.labSound.Location = new Point(4, 178);
			this.labSound.Name = "labSound";
			this.labSound.Text = "Volume";
			this.labSound.Visible = false;
			this.barVolume.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.barVolume.Location = new Point(56, 174);
			this.barVolume.Maximum = 1000;
			this.barVolume.Minimum = 0;
			this.barVolume.Name = "barVolume";
			this.barVolume.Orientation = Orientation.Horizontal;
			this.barVolume.Size = new Size(220, 22);
			this.barVolume.Value = 1000;
			this.barVolume.Visible = false;
			this.barVolume.ValueChanged += new MacSlideBar.MACTrackBar.ValueChangedHandler(this.barVolume_ValueChanged);
			this.barVolume.MouseLeave += new System.EventHandler(this.barVolume_MouseLeave);
			//
			// symbol list
			//
			this.panSymbols.Controls.Add(this.panelEditSymbols);
			this.panSymbols.Controls.Add(this.Grid);
			this.panSymbols.Dock = DockStyle.Fill;
			this.panSymbols.Name = "panSymbols";
			// The grid takes the width its columns need (AutoResizeAllColumns); the edit panel
			// fills the rest.
			this.Grid.AllowEditing = false;
			this.Grid.Controls.Add(this.labNoSymbols);
			this.Grid.Dock = DockStyle.Left;
			this.Grid.DrawMode = C1.Win.C1FlexGrid.DrawModeEnum.OwnerDraw;
			this.Grid.Name = "Grid";
			this.Grid.Rows.Count = 1;
			this.Grid.Rows.Fixed = 1;
			this.Grid.Cols.Count = 7;
			this.Grid.Cols.Fixed = 0;
			this.Grid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.ListBox;
			this.Grid.Size = new Size(260, 200);
			this.Grid.OwnerDrawCell += new C1.Win.C1FlexGrid.OwnerDrawCellEventHandler(this.Grid_OwnerDrawCell);
			this.Grid.SelChange += new System.EventHandler(this.Grid_SelChange);
			this.Grid.MouseClick += new MouseEventHandler(this.Grid_MouseClick_1);
			this.labNoSymbols.AutoSize = true;
			this.labNoSymbols.Name = "labNoSymbols";
			this.labNoSymbols.Text = "No symbols - add them on the right";
			this.panelEditSymbols.Controls.Add(this.labVol);
			this.panelEditSymbols.Controls.Add(this.rbVolume);
			this.panelEditSymbols.Controls.Add(this.rbAmount);
			this.panelEditSymbols.Controls.Add(this.labDollar);
			this.panelEditSymbols.Controls.Add(this.numVol);
			this.panelEditSymbols.Controls.Add(this.btSetSelected);
			this.panelEditSymbols.Controls.Add(this.labAdHoc);
			this.panelEditSymbols.Controls.Add(this.panSyms);
			this.panelEditSymbols.Controls.Add(this.labSelected);
			this.panelEditSymbols.Controls.Add(this.panSelected);
			this.panelEditSymbols.Controls.Add(this.labSoundSep);
			this.panelEditSymbols.Controls.Add(this.panPort);
			this.panelEditSymbols.Name = "panelEditSymbols";
			this.panelEditSymbols.Size = new Size(250, 230);
			this.labVol.AutoSize = true;
			this.labVol.Location = new Point(4, 4);
			this.labVol.Name = "labVol";
			this.labVol.Text = "Minimum trade size";
			// Volume (shares) or amount (dollars) of a trade that counts; labDollar marks the
			// amount mode in front of the number.
			this.rbVolume.AutoSize = true;
			this.rbVolume.Checked = true;
			this.rbVolume.Location = new Point(120, 2);
			this.rbVolume.Name = "rbVolume";
			this.rbVolume.Size = new Size(68, 24);
			this.rbVolume.Text = "Volume";
			this.rbVolume.CheckedChanged += new System.EventHandler(this.rbVolume_CheckedChanged);
			this.rbAmount.AutoSize = true;
			this.rbAmount.Location = new Point(190, 2);
			this.rbAmount.Name = "rbAmount";
			this.rbAmount.Size = new Size(72, 24);
			this.rbAmount.Text = "Amount";
			this.labDollar.AutoSize = true;
			this.labDollar.Location = new Point(4, 24);
			this.labDollar.Name = "labDollar";
			this.labDollar.Text = "$";
			this.labDollar.Visible = false;
			this.numVol.Increment = 10;
			this.numVol.Location = new Point(16, 22);
			this.numVol.Maximum = 100000000;
			this.numVol.Minimum = 0;
			this.numVol.Name = "numVol";
			this.numVol.Size = new Size(120, 20);
			this.numVol.Value = 100;
			this.btSetSelected.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.btSetSelected.Location = new Point(142, 22);
			this.btSetSelected.Name = "btSetSelected";
			this.btSetSelected.Text = "Set Selected";
			this.btSetSelected.Click += new System.EventHandler(this.btSetSelected_Click);
			this.labAdHoc.AutoSize = true;
			this.labAdHoc.Location = new Point(4, 48);
			this.labAdHoc.Name = "labAdHoc";
			this.labAdHoc.Text = "Add symbols";
			this.panSyms.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panSyms.BorderStyle = BorderStyle.FixedSingle;
			this.panSyms.Controls.Add(this.txtAdHoc);
			this.panSyms.Controls.Add(this.btAddHoc);
			this.panSyms.Controls.Add(this.picHelp);
			this.panSyms.Location = new Point(2, 56);
			this.panSyms.Name = "panSyms";
			this.panSyms.Size = new Size(240, 70);
			// the box and the button beside it follow the panel's width (IQXPWindow_Resize places them in it), as the
			// Set Selected button does, when the grid beside the panel widens for its symbols
			this.txtAdHoc.AcceptsReturn = false;
			this.txtAdHoc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtAdHoc.CharacterCasing = CharacterCasing.Upper;
			this.txtAdHoc.Multiline = true;
			this.txtAdHoc.Name = "txtAdHoc";
			this.txtAdHoc.KeyPress += new KeyPressEventHandler(this.txtAdHoc_KeyPress);
			this.btAddHoc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btAddHoc.Name = "btAddHoc";
			this.btAddHoc.Text = "Add";
			this.btAddHoc.Click += new System.EventHandler(this.btAddHoc_Click);
			this.picHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.picHelp.Image = global::PRIRONOR.Properties.Resources.Help16trans;
			this.picHelp.Name = "picHelp";
			this.picHelp.Size = new Size(16, 16);
			this.picHelp.SizeMode = PictureBoxSizeMode.Zoom;
			this.picHelp.MouseDown += new MouseEventHandler(this.picHelp_MouseDown);
			this.picHelp.MouseUp += new MouseEventHandler(this.picHelp_MouseUp);
			this.labSelected.AutoSize = true;
			this.labSelected.Location = new Point(4, 130);
			this.labSelected.Name = "labSelected";
			this.labSelected.Text = "Selected symbols";
			this.panSelected.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panSelected.BorderStyle = BorderStyle.FixedSingle;
			this.panSelected.Controls.Add(this.btOn);
			this.panSelected.Controls.Add(this.btOff);
			this.panSelected.Controls.Add(this.btDel);
			this.panSelected.Controls.Add(this.btClear);
			this.panSelected.Location = new Point(2, 138);
			this.panSelected.Name = "panSelected";
			this.panSelected.Size = new Size(240, 34);
			this.panSelected.Resize += new System.EventHandler(this.panSelected_Resize);
			this.btOn.Name = "btOn";
			this.btOn.Text = "On";
			this.btOn.Click += new System.EventHandler(this.butOn_Click);
			this.btOff.Name = "btOff";
			this.btOff.Text = "Off";
			this.btOff.Click += new System.EventHandler(this.butOff_Click);
			this.btDel.Name = "btDel";
			this.btDel.Text = "Delete";
			this.btDel.Click += new System.EventHandler(this.btDel_Click);
			this.btClear.Name = "btClear";
			this.btClear.Text = "Clear";
			this.btClear.Click += new System.EventHandler(this.butClear_Click);
			this.labSoundSep.AutoSize = true;
			this.labSoundSep.Location = new Point(4, 176);
			this.labSoundSep.Name = "labSoundSep";
			this.labSoundSep.Text = "Sound";
			this.panPort.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panPort.Controls.Add(this.numSoundDelay);
			this.panPort.Controls.Add(this.labSoundDelay);
			this.panPort.Location = new Point(2, 184);
			this.panPort.Name = "panPort";
			this.panPort.Size = new Size(240, 30);
			this.numSoundDelay.Location = new Point(4, 6);
			this.numSoundDelay.Maximum = 500;
			this.numSoundDelay.Minimum = 0;
			this.numSoundDelay.Name = "numSoundDelay";
			this.numSoundDelay.Size = new Size(50, 20);
			this.numSoundDelay.Value = 10;
			this.numSoundDelay.ValueChanged += new System.EventHandler(this.numSoundDelay_ValueChanged);
			this.labSoundDelay.AutoSize = true;
			this.labSoundDelay.Location = new Point(60, 9);
			this.labSoundDelay.Name = "labSoundDelay";
			this.labSoundDelay.Text = "ms between sounds";
			// the edit panel fills the page once its controls are placed in its size above: those anchored right
			// keep their distance to its edge
			this.panelEditSymbols.Dock = DockStyle.Fill;
			// The ticks window button sits on the tab strip, at its right end.
			this.btTicks.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btTicks.Location = new Point(480, 1);
			this.btTicks.Name = "btTicks";
			this.btTicks.Size = new Size(60, 20);
			this.btTicks.Text = "Ticks";
			this.btTicks.Click += new System.EventHandler(this.butTicks_Click);
			//
			// the pages fill the window below the ribbon (in front, so they are docked last)
			//
			this.Controls.Add(this.btTicks);
			this.Controls.Add(this.Tabs);
			this.Tabs.BringToFront();
			this.btTicks.BringToFront();
			//
			// IQXPWindow
			//
			this.ClientSize = new Size(560, 380);
			this.KeyPreview = true;
			this.Name = "IQXPWindow";
			this.Text = "IQXP";
			this.KeyPress += new KeyPressEventHandler(this.IQXPWindow_KeyPress);
			this.Resize += new System.EventHandler(this.IQXPWindow_Resize);
			((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void SetupSoundRow(RibbonCheckBox check, RibbonComboBox sound, RibbonButton play, string text, string tag, bool on)
		{
			check.Checked = on;
			check.Name = "rbCheck" + text;
			check.Tag = tag;
			check.Text = text;
			check.CheckedChanged += new System.EventHandler(this.rbCheckBid_CheckedChanged);
			sound.Name = "rbSound" + text;
			sound.Tag = tag;
			sound.TextChanged += new System.EventHandler(this.rbSound_TextChanged);
			play.Name = "rbPlay" + text;
			play.Tag = tag;
			play.Text = "Play";
			play.ToolTip = "Play the " + text.ToLower() + " sound";
			play.Click += new System.EventHandler(this.rbPlay_Click);
			this.ribbonGroup1.Items.Add(check);
			this.ribbonGroup1.Items.Add(sound);
			this.ribbonGroup1.Items.Add(play);
		}
	}
}
