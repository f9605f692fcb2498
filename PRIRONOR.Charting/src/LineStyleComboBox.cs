/*
 * Owner-drawn C1 list combo that draws each item as a horizontal sample line, in the dash style
 * given by the item's numeric text, using color and thickness values set by its host. The
 * constructor sets the list up as an add-item drop-down list with no headers or dividers. At
 * runtime it also hooks selection changes so that ValueChanged fires only when the selected index
 * really moves. Value converts between the current item text and a DashStyle. Drawing, repainting
 * and the selection hook are all skipped in design mode.
 */
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// A ComboBox that displays all line styles
    /// </summary>
    /// <remarks>
    /// this was originall written just as a ComboBox, but in design time it would never invoke
    /// the OnDrawItem event and the only way was to use a custom combo that has been re-coded as
    /// needed by developers of the users control code.
    /// </remarks>
    class LineStyleComboBox : MTThemedComboBox
    {
        #region Private fields
        /// <summary>
        /// Both colors start as black until the host assigns them; OnDrawItem swaps their roles for
        /// the highlighted row.
        /// </summary>
        private Color _lineColor = Color.Black;
        private Color _lineBackColor = Color.Black;
        private int _lineThickness = 1;
        /// <summary>
        /// Index last reported through ValueChanged; because it starts at 0, selecting the first
        /// item right after creation raises nothing.
        /// </summary>
        private int _previousIndex = 0;
        #endregion
        #region Constructor
        public LineStyleComboBox()
        {
            // EndInit sits in finally, so it runs even after the design-mode early return or a
            // logged exception.
            BeginInit();
            try
            {
                FlatStyle = C1.Win.C1List.FlatModeEnum.Popup;
                DrawMode = DrawMode.OwnerDrawVariable;
                MaxDropDownItems = 10;
                ItemHeight = 15;
                AddItemSeparator = ';';
                AllowSort = false;
                BorderStyle = BorderStyle.FixedSingle;
                Caption = "";
                CharacterCasing = CharacterCasing.Normal;
                ColumnHeaders = false;
                ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
                DataMode = C1.Win.C1List.DataModeEnum.AddItem;
                DeadAreaBackColor = System.Drawing.Color.Empty;
                ExtendRightColumn = true;
                FlatStyle = C1.Win.C1List.FlatModeEnum.Popup;
                MaxDropDownItems = 15;
                MaxLength = 32767;
                RowDivider.Style = C1.Win.C1List.LineStyleEnum.None;
                RowSubDividerColor = System.Drawing.Color.DarkGray;
                Size = new System.Drawing.Size(239, 19);
                TabIndex = 31;
                // In design mode the constructor stops here, so no selection handler is attached
                // and ValueChanged never fires in the designer.
                if (DesignTimeHelper.IsInDesignMode)
                {
                    return;
                }
                this.SelectedValueChanged += new EventHandler(LineStyleComboBox_SelectedIndexChanged);
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "LineStyleComboBox - create");
                MTError.AddError(err);
            }
            finally
            {
                EndInit();
            }
        }
        #endregion
        #region ComboBox Overrides
        private void LineStyleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedValueChanged can repeat for the same row; comparing with the stored index
            // limits ValueChanged to one event per actual move.
            if (SelectedIndex != _previousIndex)
            {
                _previousIndex = SelectedIndex;
                OnValueChanged();
            }
        }
        private void OnMeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 15;
        }
        #endregion
        #region Public properties
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                if (_lineColor == value) return;
                _lineColor = value;
                // this does not work in design time, so just live with the fact that it's in runtime
                if (!DesignTimeHelper.IsInDesignMode) Invalidate();
            }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color LineBackColor
        {
            get { return _lineBackColor; }
            set
            {
                if (_lineBackColor == value) return;
                _lineBackColor = value;
                // this does not work in design time, so just live with the fact that it's in runtime
                if (!DesignTimeHelper.IsInDesignMode) Invalidate();
            }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int LineThickness
        {
            get
            {
                return _lineThickness;
            }
            set
            {
                if (_lineThickness == value) return;
                // Values below 1 become 1, so a thickness of 0 or a negative still draws a
                // one-pixel line; the equality test above uses the raw value, so setting 0 while
                // already at 1 writes 1 again and invalidates.
                _lineThickness = Math.Max(1, value);
                // this does not work in design time, so just live with the fact that it's in runtime
                if (!DesignTimeHelper.IsInDesignMode) Invalidate();
            }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DashStyle Value
        {
            get
            {
                // The text must be a whole number; it is cast to DashStyle with no range check,
                // and empty or non-numeric text makes Convert.ToInt32 throw.
                int idx = Convert.ToInt32(this.Text);
                return (DashStyle)idx;
            }
            // Stores the enum's number as the control text, the same form the items use.
            set { this.Text = ((int)value).ToString(); }
        }
        #endregion
        #region Events
        public event EventHandler ValueChanged;
        private void OnValueChanged()
        {
            if (ValueChanged != null) ValueChanged.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Item Draw
        protected override void OnDrawItem(object sender, C1.Win.C1List.OwnerDrawCellEventArgs e)
        {

            if (DesignTimeHelper.IsInDesignMode)
            {
                return;
            }

            base.OnDrawItem(sender, e);

            try
            {
                int value = Convert.ToInt32(e.Text);

                LineStyleComboBox cmb = (LineStyleComboBox)sender;
                // The highlighted row is detected by its style back color matching the combo's
                // SelectedStyle back color; for that row the line and background colors are
                // swapped so it stands out.
                var selected = e.Style.BackColor == cmb.SelectedStyle.BackColor;
                var backcalor = selected ? this.LineColor : this.LineBackColor;
                var itemcolor = selected ? this.LineBackColor : this.LineColor;

                using (SolidBrush bgBrush = new SolidBrush(backcalor))
                { e.Graphics.FillRectangle(bgBrush, e.CellRect); }

                int pad = 2;
                // The sample line runs through the vertical middle of the cell, inset by pad on
                // both sides; a cell at X 0, Y 15, 60 wide and 15 high gives (2, 22) to (58, 22),
                // since 15 / 2 is 7 in integer math.
                Point pLeft = new Point(e.CellRect.Left + pad, e.CellRect.Y + e.CellRect.Height / 2);
                Point pRight = new Point(e.CellRect.Right - pad, e.CellRect.Y + e.CellRect.Height / 2);
                // The item number is passed on unchanged as a DashStyle, and MTUtil.SetLineStyle
                // applies it to the pen.
                DashStyle dashStyle = (DashStyle)value;
                using (Pen pen = new Pen(itemcolor, LineThickness))
                {
                    MTUtil.SetLineStyle(pen, dashStyle);
                    e.Graphics.DrawLine(pen, pLeft, pRight);
                }
            }
            catch (Exception ex)
            {
                // Faults in a single row, such as non-numeric item text, are logged at low
                // severity, and later rows are still drawn on their own calls.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "LineStyleComboBox - Draw");
                MTError.AddError(err);
            }
        }
        #endregion
    }
}
