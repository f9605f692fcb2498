/*
 * A drop-down list of paintbar shapes that draws each entry itself instead of showing its raw
 * text. Populate fills the list once with the numeric byte value of each PBShape as item text and
 * then switches on owner drawing. OnDrawItem turns that text back into a PBShape and paints it:
 * "-Def-" or "Fill" as centered words, any other shape through PaintbarBase.DrawPBShape. The Value
 * property reads and writes the same numeric text. ValueChanged fires from TextChanged, which is
 * only hooked once Populate has run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Util;
using C1.Win.C1List;
using static PRIRONOR.Charting.PaintbarBase;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// C1Combo subclassed to draw Shape data items
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "ok for now")]
    [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1502:ElementMustNotBeOnSingleLine", Justification = "ok")]
    public class ShapeComboBox : C1Combo
    {
        #region variables
        /// <summary>
        /// When true, the selected row uses the system highlight colors; when false, it uses the
        /// gradient, border and fore colors from the four Selected* properties below.
        /// </summary>
        public bool StandardSelectedColors = true;
        Color _selectedBackColor1 = Color.FromArgb(255, 250, 210);
        Color _selectedBackColor2 = Color.FromArgb(255, 228, 145);
        Color _selectedForeColor = Color.Black;
        Color _selectedBorderColor = Color.FromArgb(255, 178, 102);
        /// <summary>
        /// Starts as null, so the first TextChanged with any text always counts as a change and
        /// raises ValueChanged.
        /// </summary>
        string _previousValue = null;
        #endregion
        #region Constructors
        public ShapeComboBox()
        {
            try
            {
                // The property assignments up to EndInit are made between BeginInit and EndInit as
                // one initialization batch.
                BeginInit();

                AddItemSeparator = ';';
                AllowColMove = false;
                AllowColSelect = true;
                AllowSort = false;
                Caption = "";
                CharacterCasing = CharacterCasing.Normal;
                ColumnHeaders = false;
                ColumnWidth = 100;
                // DropdownList with AddItem mode means the user can only pick rows, and rows come
                // from AddItem calls rather than a data source.
                ComboStyle = ComboStyleEnum.DropdownList;
                DataMode = DataModeEnum.AddItem;
                DeadAreaBackColor = Color.Empty;
                EditorFont = Paintbox.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, "Arial");
                EditorForeColor = SystemColors.WindowText;
                ExtendRightColumn = true;
                Location = new System.Drawing.Point(15, 78);
                MatchEntryTimeout = 2000;
                MaxDropDownItems = 16;
                MaxLength = 32767;
                MouseCursor = Cursors.Default;
                RowDivider.Style = LineStyleEnum.None;
                RowSubDividerColor = Color.DarkGray;
                HScrollBar.Style = ScrollBarStyleEnum.None;

                // Because the controls is not sized correctly. Somehow
                // it gets messed up with regards to the Height and need to add 3
                Height += 3;

                EndInit();
                if (DesignTimeHelper.IsInDesignMode)
                    return;
            }
            catch (Exception ex)
            {
                // Construction failures are logged with severity None and not rethrown, so the
                // control still exists with whatever settings were applied before the exception.
                MTErrorObj mte = new(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.None, MTErrorObj.Actions.Log, null, null, ex, "ShapeComboBox - create");
                MTError.AddError(mte);
            }
        }
        #endregion
        #region Public routines
        /// <summary>
        /// Runs only while the list is empty, so a second call adds no rows and does not attach the
        /// draw and text handlers a second time. NoDefault and NoFill leave those two entries out,
        /// which also changes which shape ends up at index 0.
        /// </summary>
        public void Populate(bool NoDefault = false, bool NoFill = false)
        {
            // This list will be populated with all the PBShapes with Default being first (Hidden would be last)
            if (ListCount is 0)
            {
                DrawMode = DrawMode.OwnerDrawFixed;

                // Enum.GetValues returns the values sorted by their underlying value, so after
                // Default and Fill the remaining shapes follow in numeric order, with None never
                // added.
                PBShape[] shapes = (PBShape[])Enum.GetValues(typeof(PBShape));
                if(!NoDefault) AddItem(((Byte)(PBShape.Default)).ToString());
                if (!NoFill) AddItem(((Byte)(PBShape.Fill)).ToString());
                foreach (PBShape shape in shapes)
                    if ((shape != PBShape.None) && (shape != PBShape.Fill) && (shape != PBShape.Default)) AddItem(((Byte)shape).ToString());
                // Selecting row 0 sets Text, but the TextChanged handler is attached further down,
                // so this initial selection raises no ValueChanged.
                SelectedIndex = 0;

                // The list has a single column, and all of its cells are painted by OnDrawItem.
                Splits[0].DisplayColumns[0].OwnerDraw = true;
                Splits[0].DisplayColumns[0].Width = 40;
                DropDownWidth = 57;
                DrawItem += new OwnerDrawCellEventHandler(OnDrawItem);
                BackColor = Color.White;
                TextChanged += ShapeComboBox_TextChanged;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Each of the four color setters calls Invalidate, so a change shows on the next paint.
        /// </summary>
        public Color SelectedBackColor1
        {
            get
            {
                return _selectedBackColor1;
            }
            set
            {
                _selectedBackColor1 = value;
                Invalidate();
            }
        }

        public Color SelectedBackColor2
        {
            get
            {
                return _selectedBackColor2;
            }
            set
            {
                _selectedBackColor2 = value;
                Invalidate();
            }
        }

        public Color SelectedForeColor
        {
            get
            {
                return _selectedForeColor;
            }
            set
            {
                _selectedForeColor = value;
                Invalidate();
            }
        }

        public Color SelectedBorderColor
        {
            get
            {
                return _selectedBorderColor;
            }
            set
            {
                _selectedBorderColor = value;
                Invalidate();
            }
        }

        private void ShapeComboBox_TextChanged(object sender, EventArgs e)
        {
            // TextChanged can be raised without the text actually differing; comparing against
            // _previousValue keeps ValueChanged to real changes.
            if (Text != _previousValue)
            {
                _previousValue = Text;
                OnValueChanged();
            }
        }

        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PBShape Value
        {
            get
            {
                int x = Math.Max(0, SelectedIndex);
                // Text holds the decimal byte value written by Populate or the setter. For example
                // "3" becomes the PBShape whose underlying value is 3. Text that is not a number
                // throws here.
                return (PBShape)(Byte)Convert.ToInt32(Text);
            }
            set
            {
                Text = ((Byte)value).ToString();
            }
        }

        public event EventHandler ValueChanged;
        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Private routines
        protected void OnDrawItem(object sender, OwnerDrawCellEventArgs e)
        {
            try
            {
                // Rows outside 0 to ListCount - 1 are skipped, leaving them to the control's
                // default drawing because Handled stays false.
                if ((e.Row < 0) || (e.Row > (ListCount - 1)))
                {
                    return;
                }

                Color forecolor = ForeColor;
                Font FontToUse = null;
                PBShape shape;

                if (e.Row == SelectedIndex)
                {
                    if (StandardSelectedColors)
                    {
                        // Selected item - standard colors
                        Rectangle rClip = e.CellRect;
                        Brush brush = Paintbox.Brush(SystemColors.Highlight);
                        e.Graphics.FillRectangle(brush, rClip);
                        forecolor = SystemColors.HighlightText;
                    }
                    else
                    {
                        // Selected item - color-fill, paintbar colors
                        Rectangle rClip = e.CellRect;
                        // Shrinks the cell by 2 pixels on the left and right and 1 pixel on top
                        // and bottom, so a 40 x 20 cell becomes a 36 x 18 highlight starting at
                        // (2, 1).
                        rClip.Inflate(-2, -1);
                        Pen pen = Paintbox.Pen(_selectedBorderColor);
                        LinearGradientBrush brush1 = new(rClip, _selectedBackColor1, _selectedBackColor2, LinearGradientMode.Vertical);
                        ColorBlend cb = new();
                        // The gradient runs from SelectedBackColor1 at the top to
                        // SelectedBackColor2 at 70% of the height, then stays SelectedBackColor2
                        // to the bottom.
                        cb.Colors = new Color[3] { SelectedBackColor1, SelectedBackColor2, SelectedBackColor2 };
                        cb.Positions = new float[3] { 0f, .7f, 1f };
                        brush1.InterpolationColors = cb;
                        e.Graphics.FillRectangle(brush1, rClip);
                        e.Graphics.DrawRectangle(pen, rClip);
                        forecolor = _selectedForeColor;
                    }
                }
                else
                {
                    e.Graphics.FillRectangle(Paintbox.Brush(BackColor), e.CellRect);
                }

                // Rows other than the selected one are filled with the style's back color and take
                // the style's fore color.
                if (e.Row != SelectedIndex)
                {
                    e.Graphics.FillRectangle(Paintbox.Brush(e.Style.BackColor), e.CellRect);
                    forecolor = e.Style.ForeColor;
                }
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                FontToUse = null;

                // The row text is the numeric byte written by Populate, so it maps straight back
                // to the shape to draw.
                shape = (PBShape)(Byte)Convert.ToInt32(e.Text);
                // Default and Fill have no glyph and are drawn as text centered on the cell. Other
                // shapes are drawn as a square 7 pixels smaller than the cell height, for example
                // 13 x 13 in a 20-pixel row, centered on the cell.
                if (shape == PBShape.Default)
                {
                    SizeF sizeText = "-Def-".Measure(Font);
                    e.Graphics.DrawString("-Def-", Font, Paintbox.Brush(forecolor),
                        e.CellRect.Center().X - sizeText.Width / 2, e.CellRect.Center().Y - sizeText.Height / 2);
                }
                else if (shape == PBShape.Fill)
                {
                    SizeF sizeText = "Fill".Measure(Font);
                    e.Graphics.DrawString("Fill", Font, Paintbox.Brush(forecolor),
                        e.CellRect.Center().X - sizeText.Width / 2, e.CellRect.Center().Y - sizeText.Height / 2);
                }
                else
                    PaintbarBase.DrawPBShape(false, e.Graphics, Rectangle.Empty, shape,
                        forecolor, e.CellRect.Center().X, e.CellRect.Center().Y,
                           e.CellRect.Height - 7, e.CellRect.Height - 7, ref FontToUse, 1.5f); // Both width and height must be the same for C1Calendar circle
                // Marks the cell as painted here, so the control does not draw the numeric text
                // over the shape.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Drawing errors are logged as Critical and swallowed, so a bad row leaves that
                // cell partly drawn instead of failing the whole paint.
                MTErrorObj mte = new(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, "ShapeComboBox - Draw");
                MTError.AddError(mte);
            }
        }
        #endregion
    }
}
