/*
 * A button with a checkbox image near its right edge and an optional caption row above it. Clicks
 * on the button at or right of the checkbox's X position toggle Checked and raise CheckedChanged;
 * clicks elsewhere raise Click. LabelText shows or hides the caption, appending " Alert" when that
 * word is missing. It also grows or shrinks the control by the caption row's height, using heights
 * captured in the constructor from the designer layout.
 */
using PRIRONOR.RegWin;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
    public class PBAlertButton : MTUserControlBase
    {
        private string _mainTooltip;
        private string _checkboxTooltip;
        private string _text = "View/Edit";
        private bool _checked = false;
        private string _labelText;

        private PictureBox btCheck;
        private C1.Win.C1Input.C1Button btMain;
        public Label label;

        private Image imgChecked = null;
        private Image imgUnchecked = null;

        /// <summary>
        /// Height without the caption row, the caption row's height, and the height currently
        /// applied; OnLoad applies the last one again.
        /// </summary>
        int controlBaseHeight = 0;
        int controlLabelHeight = 0;
        int controlHeight = 0;


        private System.ComponentModel.IContainer components = null;

        public PBAlertButton()
        {
            InitializeComponent();
            // This runs before the images are loaded, so btCheck gets no image here; the
            // UpdateChecked call in OnLoad shows the real one.
            Checked = false;

            label.Text = "";
            label.Visible = false;
            controlLabelHeight = label.Height;
            // With the designer height of 36 and a 13-high label, the base height is 23.
            this.controlBaseHeight = Height - controlLabelHeight;
            this.controlHeight = controlBaseHeight;

            imgChecked = Properties.Resources.checkbox_checked;
            imgUnchecked = Properties.Resources.checkbox_empty;
        }

        #region Public properties
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Setting Checked does not raise CheckedChanged; only a user toggle through
                // btCheck_Click does.
                _checked = value;
                UpdateChecked();
                Text = Text; // Refresh
            }
        }
        public string Text     // Main text line
        {
            get { return _text; }
            set
            {
                _text = value;
                btMain.Text = _text;
            }
        }
        public string MainTooltip
        {
            get { return _mainTooltip; }
            set { _mainTooltip = value; }
        }
        public string CheckboxTooltip
        {
            get { return _checkboxTooltip; }
            set { _checkboxTooltip = value; }
        }
        public string LabelText
        {
            get { return _labelText; }
            set
            {
                if (_labelText == value) return;

                _labelText = value;
                string labeltext = value ?? "";
                // "price" becomes "price Alert", while "Price alert" stays as given because the
                // check ignores case.
                if (!labeltext.Contains("Alert", StringComparison.InvariantCultureIgnoreCase))
                    labeltext += " Alert";
                label.Text = labeltext;
                // Height changes only when the caption switches between hidden and visible, so
                // repeated non-empty texts never add the caption height twice.
                if (string.IsNullOrWhiteSpace(value))
                {
                    label.Visible = false;
                    this.controlHeight = this.controlBaseHeight;
                    this.Height = this.controlHeight;
                }
                else
                {
                    if (!label.Visible)
                    {
                        label.Visible = true;
                        this.controlHeight = this.controlBaseHeight + this.controlLabelHeight;
                        this.Height = this.controlHeight;
                    }
                }
            }
        }
        #endregion

        #region Events
        public event EventHandler CheckedChanged;
        public event EventHandler Click;

        private void OnClick()
        {
            if (Click != null) Click.Invoke(this, EventArgs.Empty);
        }
        private void OnCheckChanged()
        {
            if (CheckedChanged != null) CheckedChanged.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Overrides
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Applies the height chosen by LabelText, and sets the checkbox image and button text
            // now that the images are loaded.
            this.Height = this.controlHeight;
            UpdateChecked();
            btMain.Text = Text;
        }
        #endregion

        #region Event handlers
        private void btMain_MouseClick(object sender, MouseEventArgs e)
        {
            // e.X is in btMain coordinates, and btMain fills the control from X 0, so this
            // compares against the checkbox's left edge, which is 65 in the 90-wide designer
            // layout.
            if (e.X >= btCheck.Location.X)
            {
                btCheck_Click(btCheck, EventArgs.Empty);
            }
            else
            {
                OnClick();
            }
        }
        private void btCheck_Click(object sender, EventArgs e)
        {
            // Toggles first and then notifies, so handlers read the new value.
            Checked = !Checked;
            OnCheckChanged();
        }

        private void UpdateChecked()
        {
            if (Checked)
                btCheck.Image = imgChecked;
            else
                btCheck.Image = imgUnchecked;
        }

        private void BtMain_BackColorChanged(object sender, EventArgs e)
        {
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btCheck = new System.Windows.Forms.PictureBox();
            this.btMain = new C1.Win.C1Input.C1Button();
            this.label = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.btCheck)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btMain)).BeginInit();
            this.SuspendLayout();
            // 
            // btCheck
            // 
            this.btCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btCheck.ErrorImage = null;
            this.btCheck.InitialImage = global::PRIRONOR.Charting.Properties.Resources.checkbox_empty;
            this.btCheck.Location = new System.Drawing.Point(65, 16);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(16, 16);
            this.btCheck.TabIndex = 53;
            this.btCheck.TabStop = false;
            this.btCheck.Tag = "1";
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
            // 
            // btMain
            // 
            this.btMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btMain.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btMain.Location = new System.Drawing.Point(0, 13);
            this.btMain.Name = "btMain";
            this.btMain.Size = new System.Drawing.Size(90, 23);
            this.btMain.TabIndex = 1;
            this.btMain.Text = "View/Edit";
            this.btMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btMain.UseVisualStyleBackColor = false;
            this.btMain.BackColorChanged += new System.EventHandler(this.BtMain_BackColorChanged);
            this.btMain.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btMain_MouseClick);
            // 
            // label
            // 
            this.label.Dock = System.Windows.Forms.DockStyle.Top;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(90, 13);
            this.label.TabIndex = 54;
            this.label.Text = "Label";
            this.label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // PBAlertButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btCheck);
            this.Controls.Add(this.btMain);
            this.Controls.Add(this.label);
            this.Name = "PBAlertButton";
            this.Size = new System.Drawing.Size(90, 36);
            ((System.ComponentModel.ISupportInitialize)(this.btCheck)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btMain)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
