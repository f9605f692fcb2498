// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace C1.Win.C1Input
{
    public enum FormatTypeEnum { DefaultFormat, UseEvent, CustomFormat, GeneralNumber, Currency, Percent, Integer, Scientific, ShortDate, LongDate, ShortTime, LongTime, DateTimeCustom, NumericSpin, LocalizedNumeric }

    [Flags]
    public enum FormatInfoInheritFlags { None = 0, FormatType = 1, CustomFormat = 2, NullText = 4, EmptyAsNull = 8, TrimStart = 16, TrimEnd = 32, CaseSensitive = 64, ShowWeekday = 128, ShowTimeDateDesignation = 256, DateTimeCustom = 512, All = 1023 }

    public enum PostValidationTypeEnum { ValuePresent, Type, Fix, Keypress, SnapValueIntoRange, PostValidatingEvent, ValuesAndIntervals, PreValidation }

    /// <summary>Format settings of a display or edit state.</summary>
    public class FormatInfo
    {
        public FormatTypeEnum FormatType { get; set; }
        public string CustomFormat { get; set; } = "";
        public FormatInfoInheritFlags Inherit { get; set; } = FormatInfoInheritFlags.All;
        public string NullText { get; set; } = "";
        public bool EmptyAsNull { get; set; }
        public bool TrimStart { get; set; }
        public bool TrimEnd { get; set; }
    }

    public class PostValidation
    {
        public PostValidationTypeEnum Validation { get; set; } = PostValidationTypeEnum.ValuePresent;
        public bool AllowDbNull { get; set; } = true;
    }

    public class UpDownButtonClickEventArgs : EventArgs
    {
        public UpDownButtonClickEventArgs(int delta) { Delta = delta; }
        /// <summary>+1 for up, -1 for down.</summary>
        public int Delta { get; }
        public bool Done { get; set; }
    }

    public delegate void UpDownButtonClickEventHandler(object sender, UpDownButtonClickEventArgs e);

    public class DropDownCalculator
    {
        public Color BackColor { get; set; }
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
    }

    public class DropDownCalendar
    {
        public RightToLeft RightToLeft { get; set; } = RightToLeft.No;
        public bool ShowToday { get; set; } = true;
        public bool SyncValueWithSelection { get; set; } = true;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
    }

    /// <summary>A text box with up/down (and drop-down) buttons: Up and Down keys or the mouse wheel spin the value.</summary>
    public class C1DropDownControl : C1TextBox
    {
        public DropDownControlButtonFlags VisibleButtons { get; set; } = DropDownControlButtonFlags.UpDown;
        public int ButtonWidth { get; set; } = 17;
        public bool InterceptArrowKeys { get; set; } = true;

        public bool ShowUpDownButtons
        {
            get => (VisibleButtons & DropDownControlButtonFlags.UpDown) != 0;
            set => VisibleButtons = value ? VisibleButtons | DropDownControlButtonFlags.UpDown : VisibleButtons & ~DropDownControlButtonFlags.UpDown;
        }

        public event UpDownButtonClickEventHandler UpDownButtonClick;

        public virtual void SpinUp() { }
        public virtual void SpinDown() { }

        /// <summary>Sets the value as an embedding editor would.</summary>
        public virtual void C1EditorSetValue(object value) => Value = value;

        /// <summary>Raises UpDownButtonClick; unless a handler says Done, spins the value.</summary>
        protected virtual void OnUpDownButtonClick(UpDownButtonClickEventArgs e)
        {
            UpDownButtonClick?.Invoke(this, e);
            if (e.Done) return;
            if (e.Delta > 0) SpinUp(); else SpinDown();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || !InterceptArrowKeys || !ShowUpDownButtons || (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down)) return;
            OnUpDownButtonClick(new UpDownButtonClickEventArgs(e.KeyCode == Keys.Up ? 1 : -1));
            e.Handled = true;
        }
    }

    /// <summary>A label that shows its Value (formatted) unless TextDetached, when it shows Text as set.</summary>
    public class C1Label : Label, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        object value;

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
        public bool TextDetached { get; set; }
        public bool UseFieldStyle { get; set; }
        public Color BorderColor { get; set; }
        /// <summary>
        /// FormatType and DataType are stored but never read: the Value setter formats only with
        /// CustomFormat, else it uses Convert.ToString, so a FormatType such as Currency or
        /// ShortDate changes nothing shown in this stub, unlike the real label, which formats its
        /// value by FormatType.
        /// </summary>
        public FormatTypeEnum FormatType { get; set; }
        public string CustomFormat { get; set; } = "";
        public Type DataType { get; set; } = typeof(string);
        public string NullText { get; set; } = "";

        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                if (!TextDetached)
                    Text = value == null ? NullText : (!string.IsNullOrEmpty(CustomFormat) && value is IFormattable f ? f.ToString(CustomFormat, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture));
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;
        public event UpDownButtonClickEventHandler UpDownButtonClick;

        // The size takes in the border, as on Windows: Mono's Label leaves it out (outside compatible text
        // rendering), so an AutoSize bordered label's line did not fit inside it and was not drawn.
        public override Size GetPreferredSize(Size proposedSize) =>
            base.GetPreferredSize(proposedSize) + (UseCompatibleTextRendering ? Size.Empty : Size - ClientSize);
    }

    public class C1PictureBox : PictureBox
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
    }

    public class C1SplitButton : Button
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public ContextMenuStrip DropDownMenu { get; set; }
    }
}
