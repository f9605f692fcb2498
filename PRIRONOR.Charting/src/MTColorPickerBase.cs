/*
 * A color swatch button with an optional caption above it, used as a base control for picking
 * colors. Clicking the button raises DropDown, gets pick lists for the current ColorSetID from the
 * static GetPickLists delegate, and opens a ColorPickHost just below the button. A color chosen
 * there flows back through ColorPickHost_ParameterChanged into ValueColor and out as a
 * ValueChanged event, and closing the host raises DropDownClosed. The swatch color is the selected
 * MTColor resolved through ColorSetID, so setting either one recolors the button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;

namespace PRIRONOR.Charting
{
	public class MTColorPickerBase : MTUserControlBase
	{
		protected System.Windows.Forms.Button button;

		protected System.ComponentModel.IContainer components;

		public const int LabelHeight = 13;
		private ToolTip _buttonToolTip = null;
		/// <summary>
		/// Resting border color, captured whenever ValueColor or ButtonFlatStyle picks black or
		/// white, so button_MouseLeave can restore it after the silver hover border.
		/// </summary>
		private Color BorderColor = Color.Black;

		public MTColorPickerBase()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Places the button at y = LabelHeight (13) with size 55 x 77 and sizes the control 50
		/// wide and 13 + 77 = 90 high; the caption label is created later by Label, not here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button
			// 
			this.button.FlatStyle = FlatStyle.Popup;
			this.button.Location = new System.Drawing.Point(0, LabelHeight);
			this.button.Name = "button";
			this.button.Dock = DockStyle.None;
			this.button.Size = new System.Drawing.Size(55, 77);
			this.button.TabIndex = 0;
			this.button.UseVisualStyleBackColor = false;
			this.button.Tag = "NoTheme";
			this.button.MouseClick += new MouseEventHandler(button_MouseClick);
			this.button.MouseEnter += new EventHandler(button_MouseEnter);
			this.button.MouseLeave += new EventHandler(button_MouseLeave);
			this.button.MouseHover +=new EventHandler(button_MouseHover);
			// 
			// MTColorPickerBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(50F,13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.button);
			this.Name = "MTColorPickerBase";
			this.Size = new System.Drawing.Size(50,LabelHeight+button.Height);
			this.ResumeLayout(false);
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container also owns the tooltip made by ButtonToolTip, so it is
			// disposed here too.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// ToolTip for button control
		/// </summary>
		protected ToolTip ButtonToolTip
		{
			get
			{
				if (_buttonToolTip == null)
				{
					_buttonToolTip = new ToolTip(components);
					_buttonToolTip.ToolTipTitle = "Predefined Color";
				}

				return _buttonToolTip;
			}
		}
		/// <summary>
		/// Label for the control
		/// </summary>
		private Label _label = null;
		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Label Label
		{
			get
			{
				// The first read of Label, including through LabelText or LabelForeColor, builds
				// the label and adds it to Controls.
				if (_label == null)
				{
					// 
					// _label
					// (if the label is missing, create it)
					// 
					_label = new Label();
					this._label.FlatStyle = FlatStyle.Flat;
					this._label.Location = new System.Drawing.Point(0, 0);
					this._label.Margin = new System.Windows.Forms.Padding(0);;
					this._label.Dock = DockStyle.None;
					this._label.Name = "label";
					this._label.Size = new System.Drawing.Size(100, LabelHeight);
					this._label.TabIndex = 2;
					this._label.TextAlign = ContentAlignment.TopCenter;
					// Takes the current LabelVisible flag; unlike the LabelVisible setter, this
					// does not check for the "---" text.
					this._label.Visible = LabelVisible;
					this.Controls.Add(_label);
				}
				return _label;
			}
		}
		/// <summary>
		/// Property for the Text of the button label
		/// </summary>
		public string LabelText
		{
			get {return this.Label.Text;}
			set {this.Label.Text = value;}
		}
		/// <summary>
		/// Property for the ForeColor of the button label
		/// </summary>
		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color LabelForeColor
		{
			get {return this.Label.ForeColor;}
			set {this.Label.ForeColor = value;}
		}

		/// <summary>
		/// Property for the Visible of the button label
		/// </summary>
		private bool _labelVisible = true;
		public bool LabelVisible
		{
			get {return this._labelVisible;}
			set
			{
				this._labelVisible = value;
				// A label whose text is exactly "---" stays hidden even when LabelVisible is true.
				if (this._label != null)
					this._label.Visible = this._labelVisible && this._label.Text != "---";
			}
		}

		/// <summary>
		/// Property for the Color of the button color
		/// </summary>
		private PRIRONOR.Shared.MTColor _selectedColor = null;

		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual MTColor ValueColor
		{
			get {return this._selectedColor;}
			set
			{
				// A null color is stored but leaves the button's color, tooltip and border
				// unchanged.
				this._selectedColor = value;
				if (this._selectedColor != null)
				{
					this.button.BackColor = _selectedColor.GetColor(ColorSetID);
					if (this.ButtonFlatStyle == FlatStyle.Flat)
					{
						// In flat style the hover and pressed colors match the swatch so the
						// button does not change color under the mouse.
						this.button.FlatAppearance.MouseOverBackColor = this.button.BackColor;
						this.button.FlatAppearance.MouseDownBackColor = this.button.BackColor;
						// Dark or mostly transparent swatches get a white border, others black:
						// brightness 0.3 or alpha 50 gives white, brightness 0.8 at alpha 255
						// gives black.
						if (this.button.BackColor.GetBrightness() < 0.6f || this.button.BackColor.A < 100)
							this.button.FlatAppearance.BorderColor = Color.White;
						else
							this.button.FlatAppearance.BorderColor = Color.Black;
					}
					ButtonToolTip.SetToolTip(this.button,this._selectedColor.Name);
						// The tooltip with the color's name is active only for colors whose
						// ColorCode is non-zero.
						ButtonToolTip.Active = this._selectedColor.ColorCode != 0;

					this.button.FlatAppearance.BorderSize = 1;
					this.BorderColor = this.button.FlatAppearance.BorderColor;
				}
			}
		}

		/// <summary>
		/// Property for the Flat style of the button control
		/// </summary>
		public FlatStyle ButtonFlatStyle
		{
			get {return this.button.FlatStyle;}
			set
			{
				// Popup is stored as Flat; System leaves the current style in place, but the
				// border below is still recomputed.
				switch (value)
				{
					case FlatStyle.Flat:
					case FlatStyle.Popup:
						this.button.FlatStyle = FlatStyle.Flat;
						this.button.FlatAppearance.MouseOverBackColor = this.button.BackColor;
						this.button.FlatAppearance.MouseDownBackColor = this.button.BackColor;
						break;
					case FlatStyle.Standard:
						this.button.FlatStyle = value;
						this.button.FlatAppearance.MouseOverBackColor = Color.Empty;
						this.button.FlatAppearance.MouseDownBackColor = Color.Empty;
						break;
					case FlatStyle.System:
						break;
				}
				// Same contrast rule as in ValueColor, applied to the current back color.
				if (this.button.BackColor.GetBrightness() < 0.6f || this.button.BackColor.A < 100)
					this.button.FlatAppearance.BorderColor = Color.White;
				else
					this.button.FlatAppearance.BorderColor = Color.Black;

				this.button.FlatAppearance.BorderSize = 1;
				this.BorderColor = this.button.FlatAppearance.BorderColor;
			}
		}

		/// <summary>
		/// Property for the Horizontal Padding of the button control
		/// </summary>
		private int _horizontalPadding = 0;

		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int HorizontalPadding
		{
			get {return this._horizontalPadding;}
			set
			{
				// Values outside 0 to 50 are ignored and the old padding kept.
				if (value < 0 || value > 50) return;

				this._horizontalPadding = value;
			}
		}

		private string _colorSetID;

		/// <summary>
		/// Property and methods to manage the associated ColorSetID used for color lookup
		/// This must be set what ever MTColor is assigned
		/// </summary>
		[Browsable(false), Localizable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ColorSetID
		{
			get
			{
				return _colorSetID;
			}
			set
			{
				// The ID is stored even when no color exists yet; any failure while resolving the
				// color is logged through MTError instead of reaching the caller.
				try
				{
					_colorSetID = value;
					if (this.button == null || this._selectedColor == null)
						return;
					this.button.BackColor = _selectedColor.GetColor(_colorSetID);
					if (this.ButtonFlatStyle == FlatStyle.Flat)
					{
						this.button.FlatAppearance.MouseOverBackColor = this.button.BackColor;
						this.button.FlatAppearance.MouseDownBackColor = this.button.BackColor;
					}
				}
				catch(Exception ex)
				{
					MTErrorObj newError = new MTErrorObj(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,MTErrorObj.Actions.Log,null,null,ex,null);
					MTError.AddError(newError);
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Initialize runs at load, after construction, so subclasses hook events and lay out
			// once the control is on a form.
			Initialize();
		}

		protected virtual void Initialize()
		{
		}

		/// <summary>
		/// Event handlers and support for ColorPick dropdown
		/// </summary>
		public static int[] CustomColors;

		/// <summary>
		/// Supplies pick lists for a color set ID; the static GetPickLists field is shared by every
		/// picker.
		/// </summary>
		public delegate List<ColorPickCollection> GetColorPickLists(string ColorSetID);
		public static GetColorPickLists GetPickLists;

		protected void button_MouseClick(object sender, MouseEventArgs e)
		{
			OnDropDown();


			List<ColorPickCollection> CustomColorPickColors = null;
			if (GetPickLists != null)
				CustomColorPickColors = GetPickLists(this.ColorSetID);

			// Launch appropriate pop-up context in which to execute appropriate color picking:
			Point pnt = this.PointToScreen(button.Location);
			// The button origin in screen coordinates, moved down by the button height so the
			// popup opens just under the button.
			pnt = new Point(pnt.X, pnt.Y + this.button.Height);

			ColorPickHost host = ColorPickHost.OpenDropDown(this.ParentForm, pnt, this.DropDownDirection, CustomColorPickColors, this.ColorSetID,false);

			// The color is seeded before subscribing, so a change event raised by this assignment
			// cannot reach this control.
			host.SelectedColor = this.ValueColor;
			host.ParameterChanged += new PropertyChangedEventHandler(ColorPickHost_ParameterChanged);
			host.FormClosed += new FormClosedEventHandler(host_FormClosed);
		}

		private ToolStripDropDownDirection _dropDownDirection = ToolStripDropDownDirection.BelowRight;

		public ToolStripDropDownDirection DropDownDirection
		{
			get {return this._dropDownDirection;}
			set {this._dropDownDirection = value;}
		}

		protected void host_FormClosed(object sender, FormClosedEventArgs e)
		{
			OnDropDownClosed();
		}

		protected void ColorPickHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
		{
			ColorPickHost host = sender as ColorPickHost;
			// Any sender other than a ColorPickHost is ignored.
			if (host == null) return;

			MTColor selectedValue = host.SelectedColor;
			// Set our color property
			if (selectedValue != null)
			{
				// ValueColor already sets these colors; here the hover and pressed colors are
				// applied whatever the flat style, then both controls are repainted.
				this.ValueColor = selectedValue;
				button.BackColor = this.ValueColor.GetColor(this.ColorSetID);
				button.FlatAppearance.MouseOverBackColor = this.button.BackColor;
				button.FlatAppearance.MouseDownBackColor = this.button.BackColor;
				button.Invalidate();
				this.Invalidate();

				if (MTLogging.Level(100)) Debug.WriteLine(String.Format("COLOR PICK Selected MTColor is: Int: {0} Long: {1}, Color: {2}",(int)(long)selectedValue,(long)selectedValue,(Color)selectedValue));
			}
			else
			{
				if (MTLogging.Level(100)) Debug.WriteLine(String.Format("COLOR PICK Selected MTColor is NULL"));
			}

			// ValueChanged("Color") is raised even when the host reports a null color.
			OnParameterChanged("Color");
		}

		public event EventHandler DropDown;
		public event EventHandler DropDownClosed;

		protected void OnDropDown()
		{
			if (MTLogging.Level(100)) Debug.WriteLine(String.Format("COLOR PICKER Base - DropDown"));
			// Raised only when there are subscribers, the same pattern DropDownClosed and
			// ValueChanged use.
			if (this.DropDown != null)
				this.DropDown(this, EventArgs.Empty);
		}

		protected void OnDropDownClosed()
		{
			if (MTLogging.Level(100)) Debug.WriteLine(String.Format("COLOR PICKER Base - DropDown CLOSED"));
			if (this.DropDownClosed != null)
				this.DropDownClosed(this, EventArgs.Empty);
		}

		public event PropertyChangedEventHandler ValueChanged;

		/// <summary>
		/// Subclasses raise this with names such as "Opacity" or "Checked"; listeners receive it
		/// through ValueChanged.
		/// </summary>
		protected virtual void OnParameterChanged(string valueName)
		{
			if (this.ValueChanged != null)
				this.ValueChanged(this, new PropertyChangedEventArgs(valueName));
		}
		#region Button Event Handling

		private void button_MouseEnter(object sender, EventArgs e)
		{
			this.button.FlatAppearance.BorderColor = Color.Silver;
		}

		private void button_MouseLeave(object sender, EventArgs e)
		{
			// Restores the border saved by the last ValueColor or ButtonFlatStyle set.
			this.button.FlatAppearance.BorderColor = this.BorderColor;
		}

		private void button_MouseHover(object sender, EventArgs e)
		{
			this.button.FlatAppearance.BorderColor = Color.Silver;
		}

		#endregion
	}
}
