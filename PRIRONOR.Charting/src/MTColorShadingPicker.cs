/*
 * A color picker for shading that adds an opacity spin box and an optional enabling check box
 * beside the inherited swatch. The spin value is kept between 0 and 100, and the check box enables
 * or disables both swatch and spin box together. Changes reach listeners through the base
 * ValueChanged event as "Opacity", "Checked" or "Color". Handlers and layout are applied in
 * Initialize at load, so ShowCheckBox and LabelVisible set before load shape the layout.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
	public class MTColorShadingPicker : MTColorPickerBase
	{
		private System.Drawing.Color _chartBackgroundColor;
		private C1.Win.C1Input.C1NumericEdit spin;
		private C1.Win.C1Input.C1CheckBox cb;
		private ToolTip opacityToolTip;

		public MTColorShadingPicker() : this(false) {}

		public MTColorShadingPicker(bool showCheckBox)
		{
			// This class's own InitializeComponent, run after the base constructor has built the
			// button.
			this.InitializeComponent();

			ShowCheckBox= showCheckBox;
			opacityToolTip.SetToolTip(this.spin, "The opacity % for the selected Shade color");
		}

		#region Shading object properties

		/// <summary>
		/// Property for access to the Opacity of the shading
		/// </summary>
		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double ValueOpacity
		{
			get {return Convert.ToDouble(this.spin.Value);}
			// Clamps into 0 to 100: 150 becomes 100 and -5 becomes 0.
			set {this.spin.Value = Math.Max(Decimal.Zero, Math.Min((decimal)value,100));}
		}

		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ValueChecked
		{
			get {return cb.Checked;}
			set {cb.Checked = value;
				// Button and spin box follow the checked state; the label stays enabled either
				// way.
				button.Enabled = value; spin.Enabled = value;Label.Enabled=true;}
		}

		public bool ShowCheckBox
		{
			get;set;
		}

		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Drawing.Color ChartBackgroundColor
		{
			get {return this._chartBackgroundColor;}
			set {this._chartBackgroundColor = value;}
		}

		#endregion

		protected override void Initialize()
		{
			// Attached at load, so value changes made before then raise no ValueChanged.
			this.spin.ValueChanged += new EventHandler(spin_ValueChanged);
			this.cb.CheckedChanged += new EventHandler(cb_CheckedChanged);
			UpdateUI();
		}

		private void cb_CheckedChanged(object sender, EventArgs e)
		{
			// Enables or disables the button and spin box to match before listeners hear
			// "Checked".
			ValueChecked = cb.Checked;
			OnParameterChanged("Checked");
		}

		private void spin_ValueChanged(object sender, EventArgs e)
		{
			OnParameterChanged("Opacity");
		}

		/// <summary>
		/// With the label shown the button starts at y 13 and is 33 - 13 = 20 high; without it the
		/// control shrinks to 20 and the button starts at 0, still 20 high.
		/// </summary>
		private void UpdateUI()
		{
			this.SuspendLayout();

			int tw = this.Width;
			int th = 33;		// Height of control
			int bt = th;		// Height of button
			int bw = 24;		//Width of button

			int ytop = 0;
			if (this.LabelVisible)
			{
				this.Label.Text = this.LabelText;
				this.Label.Size=new System.Drawing.Size(Width,Label.Height);
				ytop = LabelHeight;
			}
			else
			{
				th -= LabelHeight;
			}

			this.Size = new System.Drawing.Size(tw,th);

			int wpad = 4;
			int lw = this.Width - this.HorizontalPadding * 2;	// Width of Label
			int left = this.HorizontalPadding;	// Start Position for calculations after checkbox (if checkbox is shown)

			this.button.Top = ytop;
			this.button.Height = bt - LabelHeight;

			// Checkbox
			if (this.ShowCheckBox)
			{
				lw -= cb.Width;
				cb.AutoSize = true;
				cb.UseVisualStyleBackColor = true;
				cb.Text = "";
				cb.Padding=new Padding(1);
				cb.Size = new System.Drawing.Size(15,14);
				cb.Visible=true;
				cb.Top = this.button.Top + (this.button.Height - cb.Height)/2; // Center vertically with the button
				cb.Left=left;

				left += cb.Width+1;
			}
			else
			{
				cb.Visible = false;
			}

			// At width 83 with no padding and no check box, lw/2 - 4 - 1 = 36, so the button is 24
			// wide and the spin box gets 83 - 24 = 59 starting at x 25.
			this.button.Width = Math.Min(bw,lw/2-wpad-1);
			this.button.Left = left;

			left += button.Width+1;

			spin.Top = ytop;
			spin.DataType = typeof(Int32);
			spin.Width = lw - this.button.Width;
			spin.Left = left;
			spin.Increment = 5;


			this.ResumeLayout(false);
		}

		/// <summary>
		/// Attached in InitializeComponent, so this clamp into 0 to 100 also runs before load.
		/// </summary>
		private void spinvaluechanged(object o , EventArgs e)
		{
			if (Convert.ToInt32(spin.Value) > 100)
				spin.Value = 100;
			if (Convert.ToInt32(spin.Value) < 0)
				spin.Value = 0;

		}

		/// <summary>
		/// Each SetChildIndex(…, 0) brings its control to the front, leaving spin box, button,
		/// check box in that order from front.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.spin = new C1.Win.C1Input.C1NumericEdit();
			this.cb = new C1.Win.C1Input.C1CheckBox();
			this.opacityToolTip = new ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.spin)).BeginInit();
			this.SuspendLayout();
			// 
			// button
			// 
			this.button.Location = new System.Drawing.Point(15, 10);
			this.button.Size = new System.Drawing.Size(21, 23);
			this.spin.Increment = 5;
			this.spin.Location = new System.Drawing.Point(31, 16);
			this.spin.Name = "spin";
			this.spin.Size = new System.Drawing.Size(48, 20);
			this.spin.TabIndex = 3;
			this.spin.Value=0;

			this.spin.VisibleButtons=C1.Win.C1Input.DropDownControlButtonFlags.UpDown;

			this.spin.ValueChanged += new EventHandler(spinvaluechanged);

			//
			// C1CheckBox
			//
			this.cb.AutoSize = true;
			this.cb.Checked = true;
			this.cb.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb.Location = new System.Drawing.Point(-6, 13);
			this.cb.Name = "cb";
			this.cb.TabIndex = 1;
			this.cb.UseVisualStyleBackColor = true;

			this.opacityToolTip.ToolTipTitle = "Opacity";

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.spin);
			this.Controls.Add(this.cb);
			this.Name = "MTColorShadingPicker";
			this.Size = new System.Drawing.Size(83, 33);
			this.Controls.SetChildIndex(this.cb, 0);
			this.Controls.SetChildIndex(this.button, 0);
			this.Controls.SetChildIndex(this.spin, 0);
			((System.ComponentModel.ISupportInitialize)(this.spin)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
