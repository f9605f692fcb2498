/*
 * Extends the base color picker with an optional numeric thickness spinner and an optional
 * line-style combo, both sized and placed by UpdateUI. The Spin and Cmb properties create these
 * parts the first time any code touches them, which also adds them to Controls. UpdateUI touches
 * only the parts whose Show flag is set, and the ValueThickness getter reads _spin directly, so
 * neither creates an unused part. Edits are reported through OnParameterChanged as "Thickness",
 * "LineStyle" or "Color". Thickness and color are also pushed into the combo so its preview lines
 * match. Layout runs from the Initialize override and, in design mode, whenever a Show or
 * placement flag changes.
 */
using C1.Win.C1Input;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Color picker with a dispaly panel and Thickness & style values
    /// </summary>
    public class MTColorPicker : MTColorPickerBase
    {
        #region Public methods
        /// <summary>
        /// Width reserved for the combo when it sits to the right of the button and spinner; it is
        /// also the combo's width in that layout.
        /// </summary>
        public const int CMBWidth = 55;
        private bool _lineStyleOnRight = false;
        #endregion
        #region Private objects
        private C1.Win.C1Input.C1NumericEdit _spin = null;
        private LineStyleComboBox _cmb = null;
        /// <summary>
        /// Kept here as well as on the combo, so a combo created later is seeded with it.
        /// </summary>
        private Color _chartBackgroundColor;
        private bool _showThickness;
        private bool _showLineStyle;
        #endregion
        #region Constructor
        public MTColorPicker()
            : this(false, false)
        {
        }
        public MTColorPicker(bool showThickness, bool showLineStyle = false)
        {
            InitializeComponent();
            ShowThickness = showThickness;
            ShowLineStyle = showLineStyle;
        }
        #endregion
        #region Public properties
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ValueThickness
        {
            // Reads _spin directly, so asking for the thickness never creates the spinner; with no
            // spinner, or a value that is not an int, the result is 0.
            get { if (_spin != null && _spin.Value is int) return (int)_spin.Value; else return 0; }
            set
            {
                // Clamped to 0..20, the same range spinvaluechanged enforces, so 25 becomes 20 and
                // -3 becomes 0; going through Spin creates the spinner if it does not exist yet.
                if (value > 20) value = 20;
                if (value < 0) value = 0;
                Spin.Value = value;
            }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DashStyle ValueLineStyle
        {
            get
            {
                // Reading through Cmb creates the combo on first use; LineStyleComboBox.Value
                // turns the item text into a DashStyle.
                return Cmb.Value;
            }
            set { Cmb.Value = value; }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color ChartBackgroundColor
        {
            get { return _chartBackgroundColor; }
            set
            {
                _chartBackgroundColor = value;
                // Before the combo exists only the field is stored; Cmb copies the value in when
                // it creates the combo.
                if (_cmb != null)
                {
                    _cmb.BackColor = value;
                    _cmb.LineBackColor = value;
                }
            }
        }
        public bool ShowThickness
        {
            get { return _showThickness; }
            set
            {
                _showThickness = value;
                // Outside design mode the flag takes effect only at the next UpdateUI, which runs
                // from Initialize.
                if (DesignTimeHelper.IsInDesignMode) { UpdateUI(); }
            }
        }
        public bool ShowLineStyle
        {
            get { return _showLineStyle; }
            set
            {
                _showLineStyle = value;
                if (DesignTimeHelper.IsInDesignMode) { UpdateUI(); }
            }
        }
        public bool LineStyleOnRight
        {
            // A label text of exactly "---" forces the right-hand combo layout whatever the stored
            // flag says.
            get { return (this.Label != null && this.Label.Text == "---") || _lineStyleOnRight; }
            set
            {
                _lineStyleOnRight = value;
                if (DesignTimeHelper.IsInDesignMode) { UpdateUI(); }
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Runs the layout each time the base class calls Initialize.
        /// </summary>
        protected override void Initialize()
        {
            UpdateUI();
        }
        #endregion
        #region Event Handlers
        private void cmb_DropDown(object sender, EventArgs e)
        {
            OnDropDown();
        }
        private void cmb_DropDownClosed(object sender, EventArgs e)
        {
            OnDropDownClosed();
        }
        private void cmb_ValueChanged(object sender, EventArgs e)
        {
            OnParameterChanged("LineStyle");
        }
        private void spin_ValueChanged(object sender, EventArgs e)
        {
            OnParameterChanged("Thickness");
            // Keeps the combo's preview lines as thick as the chosen value; LineThickness turns 0
            // into 1.
            if (_cmb != null) _cmb.LineThickness = ValueThickness;
        }
        protected override void OnParameterChanged(string valueName)
        {
            base.OnParameterChanged(valueName);
            // Color changes reach the combo both here and through the ValueColor setter.
            if (valueName == "Color")
            {
                if (_cmb != null) _cmb.LineColor = ValueColor;
            }
        }
        #endregion
        #region UpdateUI
        private void UpdateUI()
        {
            // Layout is suspended while sizes change, and ResumeLayout(false) in finally releases
            // it without forcing an immediate layout pass.
            SuspendLayout();
            try
            {
                int xPad = HorizontalPadding;

                // The base 58 by 33 fits the button, the spinner and a 13-pixel label row; without
                // the spinner the width drops to 24. A right-hand combo adds CMBWidth plus padding
                // to the width, and a lower combo adds its height plus 2 to the height.
                int newWidth = 58;
                int newHeight = 33;
                int newCmbHeight = newHeight;
                if (!ShowThickness)
                {
                    newWidth = 24;
                }
                if (ShowLineStyle)
                {
                    if (LineStyleOnRight) newWidth += (CMBWidth + xPad);
                    else newHeight += Cmb.Height + 2;
                }

                int yOffset = 0;
                if (LabelVisible)
                {
                    // The label's current text width plus 2 replaces a narrower box, and half the
                    // excess goes to xPad to keep the button centred; for example, a 58-wide box
                    // and a 78-wide label give a width of 78 and add 10 to xPad.
                    int strw = Label.MeasureString(Label.Text, 50) + 2;
                    if (strw > newWidth)
                    {
                        xPad += (strw - newWidth) / 2;
                        newWidth = strw;
                    }
                    Label.Text = this.LabelText;
                    Label.Size = new Size(newWidth, LabelHeight);
                    yOffset += 13;
                }
                else
                {
                    // Without a label, the 13-pixel caption row is taken off the height instead.
                    newHeight -= 13;
                    if ((!ShowLineStyle) && (!ShowThickness))
                    {
                        // A lone color button with no label keeps the control's current width and
                        // fills it edge to edge.
                        newWidth = Width;
                        xPad = 0;
                    }
                }
                this.Size = new Size(newWidth, newHeight);

                int yPad = 4;
                int spinOffset = 0;

                if (ShowLineStyle && (LineStyleOnRight)) spinOffset = CMBWidth;

                // Width shared by the button and spinner, leaving spinOffset for a right-hand
                // combo.
                int spinWidth = Width - spinOffset;

                // Edit Area
                button.Top = yOffset;
                button.Left = xPad;
                // Button height starts as the base 33 minus the 13-pixel label row, which is 20,
                // before any later match to the spinner.
                button.Height = newCmbHeight - 13;
                // Example with xPad 2, spinner and right-hand combo, and a control width of 115:
                // spinWidth is 60, the button is 30-2-4-1 = 23 wide, the spinner starts at 26 and
                // is 32 wide, and the combo then starts at 26+32+2 = 60 and is 55 wide.
                if (ShowThickness) button.Width = spinWidth / 2 - xPad - yPad - 1;
                else button.Width = spinWidth - (xPad * 2);

                // Spin Color Area
                if (ShowThickness)
                {
                    Spin.Top = yOffset;
                    Spin.Width = spinWidth / 2 - xPad + yPad;
                    Spin.Left = spinWidth / 2 - yPad;
                    // The spinner takes the full control height, which includes the label row when
                    // a label is shown.
                    Spin.Height = Height;
                }

                if (ShowLineStyle)
                {
                    if (LineStyleOnRight)
                    {
                        int newCmbTop = button.Top;

                        int newCmbLeft = 0;
                        if (ShowThickness) newCmbLeft = Spin.Left + Spin.Width + xPad;
                        else newCmbLeft = button.Left + button.Width + xPad;

                        Cmb.Top = newCmbTop;
                        Cmb.Left = newCmbLeft;
                        Cmb.Width = spinOffset;
                    }
                    else
                    {
                        // we assume that ShowLineStyle was done
                        Cmb.Top = button.Top + button.Height + 2;
                        Cmb.Width = spinWidth;
                        Cmb.Left = 0;
                    }
                    // The drop-down list is at least 90 wide; for the lower combo spinOffset is 0,
                    // so it is exactly 90.
                    Cmb.DropDownWidth = Math.Max(spinOffset, 90);
                    // Matches the spin height only when the thickness spin is shown.
                    if (ShowThickness) button.Height = Spin.Height;

                    // The lower combo's earlier Top is replaced here so it sits flush under the
                    // button after the button may have grown to the spinner's height, aligned with
                    // the button's left edge.
                    if (!LineStyleOnRight)
                    {
                        // only the combo below is placed under the button
                        Cmb.Top = button.Top + button.Height;
                        Cmb.Left = button.Left;
                    }

                }
            }
            catch (System.Exception e)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, "UpdateUI");
                MTError.AddError(err);
            }
            finally
            {
                ResumeLayout(false);
            }
        }
        #endregion
        #region Components
        private C1.Win.C1Input.C1NumericEdit Spin
        {
            get
            {
                if (_spin == null)
                {
                    // _spin is assigned before the handlers are attached, so the Spin reference on
                    // the last hookup line returns this same instance.
                    _spin = new C1.Win.C1Input.C1NumericEdit();
                    _spin.VisibleButtons = DropDownControlButtonFlags.UpDown;
                    _spin.DataType = typeof(int);
                    ((System.ComponentModel.ISupportInitialize)(_spin)).BeginInit();
                    _spin.Location = new System.Drawing.Point(16, 16);
                    _spin.ShowUpDownButtons = true;
                    _spin.Name = "spin";
                    _spin.Size = new System.Drawing.Size(81, 22);
                    _spin.TextAlign = HorizontalAlignment.Center;
                    _spin.ButtonWidth = 12;
                    // Handlers are attached in this order: clamping first, then spin_ValueChanged,
                    // which reports the change and updates the combo.
                    _spin.ValueChanged += new System.EventHandler(spinvaluechanged);
                    this.Controls.Add(_spin);
                    ((System.ComponentModel.ISupportInitialize)(_spin)).EndInit();
                    Spin.ValueChanged += new EventHandler(spin_ValueChanged);
                }
                return _spin;
            }
        }
        /// <summary>
        /// Keeps the spinner within 0..20; assigning the clamped Value raises ValueChanged again,
        /// and that nested call finds the value in range and stops.
        /// </summary>
        private void spinvaluechanged(object o, EventArgs e)
        {
            // Nothing to clamp when Value is not an int, such as when the editor is empty.
            if (!(Spin.Value is int)) return;
            if ((int)Spin.Value > 20) Spin.Value = 20;
            if ((int)Spin.Value < 0) Spin.Value = 0;
        }
        /// <summary>
        /// Besides storing the color in the base class, pushes it to an existing combo so its lines
        /// are redrawn in the new color.
        /// </summary>
        public override Shared.MTColor ValueColor { get => base.ValueColor; set { base.ValueColor = value; if (_cmb != null) _cmb.LineColor = value; } }
        private LineStyleComboBox Cmb
        {
            get
            {
                if (_cmb == null)
                {
                    // _cmb is set first, so the Cmb references below return this instance rather
                    // than creating another.
                    _cmb = new LineStyleComboBox();
                    this.Controls.Add(_cmb);
                    // 
                    // styleCMB
                    // 
                    this._cmb.DrawMode = DrawMode.OwnerDrawVariable;
                    this._cmb.ItemHeight = 15;
                    this._cmb.Location = new System.Drawing.Point(60, 59);
                    this._cmb.Margin = new Padding(0);
                    this._cmb.MaxDropDownItems = 10;
                    this._cmb.Name = "cmb";
                    this._cmb.Size = new System.Drawing.Size(60, 21);
                    // Any text change on the combo is reported as "LineStyle" through
                    // OnParameterChanged.
                    this._cmb.TextChanged += new System.EventHandler(cmb_ValueChanged);

                    // The item texts are numbers that the combo reads back as DashStyle; the list
                    // shows them in this order.
                    Cmb.AddItem("0");
                    Cmb.AddItem("6");
                    Cmb.AddItem("7");
                    Cmb.AddItem("8");
                    Cmb.AddItem("9");
                    Cmb.AddItem("1");
                    Cmb.AddItem("2");
                    Cmb.AddItem("3");
                    Cmb.AddItem("4");
                    _cmb.ColumnWidth = _cmb.Width;
                    // Selects the first item, "0"; the combo's _previousIndex is already 0, so its
                    // selection handler raises no ValueChanged for this.
                    _cmb.SelectedIndex = 0;
                    // Seeds the combo from the picker's current color, background and thickness; a
                    // thickness of 0 is stored as 1.
                    _cmb.LineColor = ValueColor;
                    _cmb.BackColor = ChartBackgroundColor;
                    _cmb.LineBackColor = ChartBackgroundColor;
                    _cmb.LineThickness = ValueThickness;
                    // Opening and closing the list are forwarded as the picker's own drop-down
                    // notifications.
                    _cmb.BeforeOpen += new CancelEventHandler(this.cmb_DropDown);
                    _cmb.Close += new C1.Win.C1List.CloseEventHandler(this.cmb_DropDownClosed);
                }
                return _cmb;
            }
        }
        public bool Enabled
        {
            // Only the color button is enabled or disabled; the spinner and combo are left as they
            // are.
            get => button.Enabled;
            set => button.Enabled = value;
        }
        #endregion
        /// <summary>
        /// Sets flat styles and margins for the base button and the control; the spinner and combo
        /// are not created here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.button.FlatStyle = FlatStyle.Flat;
            // 
            // MTColorPicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ButtonFlatStyle = FlatStyle.Flat;
            this.Margin = new Padding(48, 22, 48, 22);
            this.Name = "MTColorPicker";
            this.ResumeLayout(false);
        }
    }
}
