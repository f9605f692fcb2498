// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace C1.Win.C1Input
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }

    [Flags]
    public enum DropDownControlButtonFlags { None = 0, DropDown = 1, Modal = 2, UpDown = 4, Custom = 8 }

    public class C1Button : Button
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBaseStyle { get; set; } = VisualStyle.Office2010Blue;
    }

    public class C1CheckBox : CheckBox
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
    }

    public class PostValidationEventArgs : EventArgs
    {
        public PostValidationEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public delegate void PostValidationEventHandler(object sender, PostValidationEventArgs e);

    /// <summary>
    /// A TextBox holding a typed Value (of DataType). Setting Value shows it as text; text typed in
    /// that reads as a DataType value becomes the Value and raises ValueChanged. PostValidating is
    /// raised after the control is validated.
    /// </summary>
    public class C1TextBox : TextBox
    {
        object value;
        Type dataType = typeof(string);
        bool showing;

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;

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
                try { Text = v == null ? "" : string.Format(CultureInfo.CurrentCulture, "{0}", v); }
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
            return System.Convert.ChangeType(v, dataType, CultureInfo.CurrentCulture);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (showing) return;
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
            base.OnValidated(e);
            PostValidating?.Invoke(this, new PostValidationEventArgs(Value));
        }
    }

    /// <summary>A number box (decimal unless DataType says otherwise); Up and Down keys step the value by Increment.</summary>
    public class C1NumericEdit : C1TextBox
    {
        public C1NumericEdit()
        {
            DataType = typeof(decimal);
            Value = 0m;
        }

        public object Increment { get; set; } = 1;
        public DropDownControlButtonFlags VisibleButtons { get; set; } = DropDownControlButtonFlags.UpDown;
        public int ButtonWidth { get; set; } = 17;

        public bool ShowUpDownButtons
        {
            get => (VisibleButtons & DropDownControlButtonFlags.UpDown) != 0;
            set => VisibleButtons = value ? VisibleButtons | DropDownControlButtonFlags.UpDown : VisibleButtons & ~DropDownControlButtonFlags.UpDown;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || !ShowUpDownButtons || (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down)) return;
            decimal step = System.Convert.ToDecimal(Increment ?? 1, CultureInfo.InvariantCulture);
            decimal cur = Value == null ? 0m : System.Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
            Value = e.KeyCode == Keys.Up ? cur + step : cur - step;
            e.Handled = true;
        }
    }

    public class C1DateEdit : C1TextBox
    {
        public C1DateEdit()
        {
            DataType = typeof(DateTime);
        }
    }
}
