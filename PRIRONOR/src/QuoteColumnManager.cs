using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;

namespace PRIRONOR
{
    /// <summary>
    /// Aligns columns after digits
    /// </summary>
    internal class QuoteColumnManager
    {
        private Column _parentColumn = null;
        public MTColumn MTCol = null;
        private int? _maxNumDigits = null;

        private bool HasSigns = false;
        private string DecimalSeparator = ".";
        private int? _alignWidth = null;
        private int _alignWidthDigits = -1;

        public QuoteColumnManager(Column newCol, MTColumn newMTCol)
        {
            ParentColumn = newCol;
            MTCol = newMTCol;
            MaxNumDigits = MTCol.AlignmentDigits;
            HasSigns = MTCol.ForceSign;
            ResetStyles();
        }

        /// <summary>
        /// Parent column.
        /// </summary>
        public Column ParentColumn
        {
            get
            {
                return this._parentColumn;
            }
            private set
            {
                this._parentColumn = value;
            }
        }
        /// <summary>
        /// Grid object.
        /// </summary>
        public C1FlexGrid Grid
        {
            get
            {
                return this._parentColumn.Grid as C1FlexGrid;
            }
        }
        /// <summary>
        /// Maximum number of digits for alignment.
        /// </summary>
        public int? MaxNumDigits
        {
            get
            {
                if (_maxNumDigits == -1)
                    return MTColumns.ALIGN_DefaultPriceDigits;
                return _maxNumDigits;
            }
            set
            {
                _maxNumDigits = value;
            }
        }

        /// <summary>
        /// Loads style at beginning of grid drawing.
        /// </summary>
        public void ResetStyles()
        {
            _alignWidth = null;
            DecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Per-instance cache keyed on digit count: the width is remeasured only when cleared by
        /// ResetStyles or when a different digit count is requested, so callers alternating counts
        /// pay a measurement each switch.
        /// </summary>
        private int GetAlignWidth(OwnerDrawCellEventArgs e, int maxNumDigits)
        {
            if (!_alignWidth.HasValue || _alignWidthDigits != maxNumDigits)
            {
                _alignWidthDigits = maxNumDigits;
                _alignWidth = GetAlignWidth(e, maxNumDigits, DecimalSeparator, HasSigns);
            }
            return _alignWidth.Value;

        }
        /// <summary>
        /// Gets maximum text width for assumed alignment.
        /// </summary>
        /// <param name="e">Draw event arguments.</param>
        /// <param name="maxNumDigits">Number of digits before the decimal separator.</param>
        /// <param name="DecimalSeparator">The decimal separator.</param>
        /// <param name="HasSigns">Whether or not the numbers have signs.</param>
        /// <returns>Maximum text width as integer.</returns>
        public static int GetAlignWidth(OwnerDrawCellEventArgs e, int maxNumDigits, string DecimalSeparator, bool HasSigns)
        {
            int alignWidth = 0;

            StringBuilder b = new StringBuilder();
            // A leading sign slot is reserved by measuring one extra character; it is skipped when
            // the setting suppresses signs on coloured cells, so those columns are not padded for
            // a sign that is never drawn.
            if (HasSigns && !MTSettings.GRID_NoSignOnColoredCells) b.Append(DecimalSeparator);
            for (int ti = 0; ti < maxNumDigits; ti++)
            {
                b.Append('0');
            }
            // The trailing '.' makes the measured width reach just past the separator, matching
            // the prefix measured per cell in DrawCellAlignedDigits.
            b.Append('.');
            // Adding 0.5 before rounding pushes the width up, e.g. 41.2 becomes 42 rather than 41,
            // so text is not clipped by a fractional pixel.
            alignWidth = (int)Math.Round(0.5 + b.ToString().Measure(e.Style.GetFont()).Width);
            return alignWidth;
        }

        /// <summary>
        /// Gets minimum width for decimal alignment column.
        /// </summary>
        /// <returns>Min width.</returns>
        public int GetMinWidth()
        {
            if (MaxNumDigits == null || MaxNumDigits == 0 || ParentColumn == null || ParentColumn.Grid == null || ParentColumn.Grid.Rows == null || ParentColumn.Grid.Rows.Count == 0)
                return 0;

            // Starts at one pixel of slack on top of margins and the measured text.
            int width = 1;

            StringBuilder b = new StringBuilder();
            if (HasSigns && !MTSettings.GRID_NoSignOnColoredCells) b.Append(DecimalSeparator);
            for (int i = 0; i < MaxNumDigits; i++)
            {
                b.Append('0');
            }
            b.Append('.');

            // Uses row 1 when it exists, otherwise row 0, so the sample style comes from a data
            // row when there is one; the guard above ensures at least one row.
            CellStyle cs = ParentColumn.Grid.GetCellStyleDisplay(Math.Min(1, ParentColumn.Grid.Rows.Count - 1), ParentColumn.Index);

            var xMargins = cs.GetMargins();
            width += xMargins.Left + xMargins.Right;

            string format = cs.GetFormat();
            // Appends one '0' per zero directly after the separator in the format, e.g. "0.00"
            // adds two, so the fraction digits count toward the minimum width; a '#'-only fraction
            // adds none.
            if (format != null && format.Contains(".0"))
            {
                int startPosition = format.IndexOf('.') + 1;
                for (int i = startPosition, iLen = format.Length; i < iLen; i++)
                    if (format[i] == '0')
                        b.Append('0');
                    else
                        break;
            }

            var font = cs.GetFont();
            width += (int)Math.Round(0.5 + b.ToString().Measure(font).Width);
            return width;
        }

        /// <summary>
        /// Draws cell aligning number after decimal separator.
        /// </summary>
        /// <param name="e">Draw event arguments.</param>
        /// <param name="maxNumDigits">Number of digits before the decimal separator; the column's setting if null.</param>
        /// <param name="foreColor">Text color; the style's fore color if default.</param>
        public virtual void DrawCellAlignedDigits(OwnerDrawCellEventArgs e, int? maxNumDigits = null, Color foreColor = default(Color))
        {
            if (e.Graphics == null)
                return;
            if (!maxNumDigits.HasValue)
                maxNumDigits = this.MaxNumDigits;

            if (!maxNumDigits.HasValue)
            {
                e.DrawCell(DrawCellFlags.Content);
                return;
            }

            DrawCellAlignedDigits(e, maxNumDigits.Value, GetAlignWidth(e, maxNumDigits.Value), DecimalSeparator, foreColor);
        }

        /// <summary>
        /// Draws cell aligning number after decimal separator.
        /// </summary>
        /// <param name="e">Draw event arguments.</param>
        /// <param name="maxNumDigits">Number of digits before the decimal separator.</param>
        /// <param name="alignWidth">Width up to and including the decimal separator.</param>
        /// <param name="DecimalSeparator">The decimal separator.</param>
        /// <param name="foreColor">Text color; the style's fore color if default.</param>
        public static void DrawCellAlignedDigits(OwnerDrawCellEventArgs e, int maxNumDigits, int alignWidth, string DecimalSeparator, Color foreColor = default(Color))
        {
            if (e.Graphics == null)
                return;

            if (maxNumDigits < 0)
            {
                e.DrawCell(DrawCellFlags.Content);
                return;
            }

            int XShift = 0;
            // The prefix up to and including the separator is measured, and the text is shifted
            // right by what it lacks of alignWidth, so all separators in the column land at the
            // same x.
            int p = e.Text.IndexOf(DecimalSeparator);
            Font font = e.Style.GetFont();
            Margins margin = e.Style.GetMargins();

            string text2 = e.Text;
            // With no separator the whole text is the integer part; p then points just past it and
            // a separator is appended so the Substring below includes one separator's width.
            if (p < 0)
            {
                p = text2.Length;
                text2 = e.Text + ".0";
            }

            float ActualWidth = text2.Substring(0, p + 1).Measure(font).Width;
            // Negative shifts clamp to zero: a value wider than the aligned width is drawn flush
            // left instead of spilling past the cell's left edge.
            XShift = (int)Math.Round(Math.Max(0f, alignWidth - ActualWidth));

            // During measuring the grid sizes the cell from an image, so a bitmap as wide as shift
            // plus left margin plus text is supplied and the text cleared, making autosize account
            // for the shift.
            if (e.Measuring)
            {
                e.Image = new Bitmap(XShift + margin.Left + (int)e.Text.Measure(font).Width, 5);
                e.Text = null;
            }
            else
            {
                Rectangle r = new Rectangle(e.Bounds.X + XShift + margin.Left, e.Bounds.Y + Math.Max(0, margin.Top - 1), e.Bounds.Width - XShift - margin.Left - margin.Right, e.Bounds.Height - margin.Top - margin.Bottom);

                // The clip is narrowed to the text rectangle and restored afterwards so shifted
                // text cannot paint over neighbouring cells.
                RectangleF oldClip = e.Graphics.ClipBounds;
                e.Graphics.SetClip(r);
                if (foreColor == default(Color))
                    foreColor = e.Style.GetForeColor();
                e.Graphics.DrawString(e.Text, font, Paintbox.SolidBrush(foreColor), r.X, r.Y + 1);
                e.Graphics.SetClip(oldClip);
            }
        }

        public bool Highlight { get; set; }
        public bool Bold { get; set; }

        /// <summary>
        /// Formats decimals; for crypto symbols trailing zeros are replaced by figure spaces.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="format">Format.</param>
        /// <param name="isCrypto">Is crypto symbol.</param>
        /// <param name="minCryptoDecimals">Minimum number of crypto decimals (default 1).</param>
        /// <returns>Formatted string.</returns>
        public static string MTCDecimalFormat(double value, string format, bool isCrypto, int minCryptoDecimals = 1)
        {
            string text;
            if (isCrypto)
            {
                // Prices of 10,000 or more show no decimals and 1,000 to under 10,000 show one,
                // whatever the passed format.
                if (value >= 1e+4)
                    text = value.ToString("###,###,###,##0");
                else if (value >= 1000)
                    text = value.ToString("###,##0.0");
                else
                    text = value.ToString(format);
                int dotIndex = text.IndexOf(MTSettings.AppCultureNumberDecimalSeparator);
                // Trimming only runs when the separator is not first and at least two characters
                // follow it.
                if (dotIndex > 0 && dotIndex < text.Length - 2)
                {
                    // truncate ending 0's
                    int lastcut = 0;
                    // Stops before dotIndex + minCryptoDecimals, so at least minCryptoDecimals
                    // fraction digits stay, e.g. "0.12000" with minimum 1 keeps "0.12".
                    for (int i = text.Length - 1; i > dotIndex + minCryptoDecimals; i--)
                    {
                        if (text[i] != '0')
                            break;
                        lastcut++;
                    }
                    // Removed zeros are replaced by U+2007 figure spaces, which are digit-wide, so
                    // the string keeps its length and trimmed values still line up with untrimmed
                    // ones.
                    text = text.Substring(0, text.Length - lastcut).PadRight(text.Length, '\u2007');
                }
            }
            else
                text = value.ToString(format);
            return text;
        }

    }
}
