// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace C1.Win.C1Input
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }

    [Flags]
    public enum DropDownControlButtonFlags { None = 0, DropDown = 1, Modal = 2, UpDown = 4, Custom = 8 }

    public class C1Button : Button, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        VisualStyle visualStyle = VisualStyle.Custom;

        public event EventHandler VisualStyleChanged;

        protected virtual void OnVisualStyleChanged(EventArgs e) => VisualStyleChanged?.Invoke(this, e);
        public System.Drawing.Image InitialImage { get; set; }
        public VisualStyle VisualStyle
        {
            get => visualStyle;
            set { if (visualStyle == value) return; visualStyle = value; OnVisualStyleChanged(EventArgs.Empty); }
        }
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;

        /// <summary>C1's button draws its caption over its whole face. The base button keeps a 4-pixel margin round
        /// the caption and, on Mono, draws none where a whole line does not fit there (a button 21 pixels high, as
        /// windows size them from their font): there the caption is drawn over the whole face.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (string.IsNullOrEmpty(Text) || ClientSize.Height - Padding.Vertical - 8 >= TextRenderer.MeasureText(e.Graphics, Text, Font).Height) return;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : System.Drawing.SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }

    /// <summary>A check box; Value is the checked state as an object (true/false).</summary>
    public class C1CheckBox : CheckBox, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
        public BorderStyle BorderStyle { get; set; } = BorderStyle.None;
        public System.Drawing.Color BorderColor { get; set; }

        public object Value
        {
            get => Checked;
            set => Checked = value is bool b ? b : value != null && !(value is DBNull) && System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public event EventHandler ValueChanged;

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            ValueChanged?.Invoke(this, e);
        }
    }

    public class PostValidationEventArgs : EventArgs
    {
        public PostValidationEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public delegate void PostValidationEventHandler(object sender, PostValidationEventArgs e);

    /// <summary>
    /// A TextBox holding a typed Value (of DataType). Setting Value shows it as text; text typed in
    /// that reads as a DataType value becomes the Value on Enter, on leaving the box or on its
    /// validation and raises ValueChanged. PostValidating is
    /// raised after the control is validated.
    /// </summary>
    public class C1TextBox : TextBox, System.ComponentModel.ISupportInitialize
    {
        object value;
        Type dataType = typeof(string);
        bool showing;

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
        public System.Drawing.Color BorderColor { get; set; }
        public bool EmptyAsNull { get; set; }
        public string NullText { get; set; } = "";
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public PostValidation PostValidation { get; } = new PostValidation();
        public DropDownCalculator Calculator { get; } = new DropDownCalculator();
        public bool DelayInitialEdit { get; set; }
        public bool TextDetached { get; set; }
        public bool AcceptsEscape { get; set; } = true;
        /// <summary>Leading blanks are dropped from typed text.</summary>
        public bool TrimStart { get; set; }
        public bool AllowNull { get; set; }
        /// <summary>A control (usually a label) tied to this box.</summary>
        public Control Label { get; set; }
        public Padding ImagePadding { get; set; }
        public System.Drawing.Color NegativeForeColor { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>How the Value is shown: with CustomFormat for the custom kinds, as a short date for ShortDate.</summary>
        public FormatTypeEnum FormatType { get; set; } = FormatTypeEnum.DefaultFormat;
        public string CustomFormat { get; set; } = "";

        /// <summary>The text shown for a value.</summary>
        protected string FormatValue(object v)
        {
            if (v == null) return NullText ?? "";
            switch (FormatType)
            {
                case FormatTypeEnum.CustomFormat:
                case FormatTypeEnum.DateTimeCustom:
                    if (!string.IsNullOrEmpty(CustomFormat) && v is IFormattable f) return f.ToString(CustomFormat, CultureInfo.CurrentCulture);
                    break;
                case FormatTypeEnum.ShortDate:
                    if (v is DateTime d) return d.ToShortDateString();
                    break;
                case FormatTypeEnum.LongDate:
                    if (v is DateTime ld) return ld.ToLongDateString();
                    break;
                case FormatTypeEnum.ShortTime:
                    if (v is DateTime st) return st.ToShortTimeString();
                    break;
            }
            return string.Format(CultureInfo.CurrentCulture, "{0}", v);
        }

        public Type DataType
        {
            get => dataType;
            set
            {
                dataType = value ?? typeof(string);
                if (this.value != null) Value = this.value;
            }
        }

        public object Value
        {
            get => value;
            set
            {
                object v = Convert(value);
                bool changed = !Equals(v, this.value);
                this.value = v;
                showing = true;
                try { Text = FormatValue(v); }
                finally { showing = false; }
                if (changed) OnValueChanged(EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;
        public event PostValidationEventHandler PostValidating;

        protected virtual void OnValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);

        /// <summary>The value in DataType; a null, DBNull or empty text gives null.</summary>
        protected object Convert(object v)
        {
            if (v == null || v is DBNull || (v is string s && s.Length == 0 && dataType != typeof(string))) return null;
            if (dataType.IsInstanceOfType(v)) return v;
            if (v is string str && dataType == typeof(DateTime) && !string.IsNullOrEmpty(CustomFormat)
                && DateTime.TryParseExact(str, CustomFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dt)) return dt;
            if (v is string ns && NullText.Length > 0 && ns == NullText) return null;
            return System.Convert.ChangeType(v, Nullable.GetUnderlyingType(dataType) ?? dataType, CultureInfo.CurrentCulture);
        }

        /// <summary>Enter commits the typed text.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) Commit();
            base.OnKeyDown(e);
        }

        /// <summary>Leaving the box commits the typed text.</summary>
        protected override void OnLeave(EventArgs e)
        {
            Commit();
            base.OnLeave(e);
        }

        void Commit()
        {
            if (showing || Text == FormatValue(value)) return;   // nothing typed: an empty box holding no value commits no empty text
            object v;
            try { v = Convert(Text); }
            catch (FormatException) { return; }
            catch (OverflowException) { return; }
            if (!Equals(v, value))
            {
                value = v;
                OnValueChanged(EventArgs.Empty);
            }
        }

        protected override void OnValidated(EventArgs e)
        {
            Commit();
            base.OnValidated(e);
            PostValidating?.Invoke(this, new PostValidationEventArgs(Value));
        }
    }

    /// <summary>A number box (decimal unless DataType says otherwise); Up and Down keys step the value by Increment.</summary>
    public class C1NumericEdit : C1DropDownControl
    {
        public C1NumericEdit()
        {
            DataType = typeof(decimal);
            Value = 0m;
        }

        public object Increment { get; set; } = 1;

        /// <summary>Steps the value by Increment.</summary>
        public override void SpinUp() => Step(1);
        public override void SpinDown() => Step(-1);

        void Step(int dir)
        {
            decimal step = System.Convert.ToDecimal(Increment ?? 1, CultureInfo.InvariantCulture);
            decimal cur = Value == null ? 0m : System.Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
            Value = cur + dir * step;
        }
    }

    /// <summary>A date box; spinning moves the value a day.</summary>
    public class C1DateEdit : C1DropDownControl
    {
        public C1DateEdit()
        {
            DataType = typeof(DateTime);
            VisibleButtons = DropDownControlButtonFlags.DropDown;
        }

        public DropDownCalendar Calendar { get; } = new DropDownCalendar();

        public override void SpinUp() => Value = (Value is DateTime d ? d : DateTime.Today).AddDays(1);
        public override void SpinDown() => Value = (Value is DateTime d ? d : DateTime.Today).AddDays(-1);
    }
}
