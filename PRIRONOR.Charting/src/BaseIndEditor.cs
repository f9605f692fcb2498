using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1List;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Base of the indicator parameter editors shown in an IndEditorHost. It holds the parameter
    /// definitions and the values being edited; once both are set and it is loaded, CreateFields builds the controls.
    /// Each Make... helper builds the control for one parameter, tags it with its ParVal, writes
    /// edits back into that ParVal and raises ParameterChanged with the parameter's ID.
    /// </summary>
    public class BaseIndEditor : MTUserControlBase
    {
        private IndParamCollection _params;
        private IndParamValueCollection _paramValues;
        private Color _chartBackgroundColor = Color.Empty;
        private SynchronizationContext _syncContext;

        /// <summary>Raised after a parameter value changed; PropertyName is the parameter's ID.</summary>
        public event PropertyChangedEventHandler ParameterChanged;
        /// <summary>Raised when the controls were rebuilt and NeededWidth/NeededHeight may differ.</summary>
        public event EventHandler NeededSizeChanged;
        public event EventHandler CMBDropDown;
        public event EventHandler CMBDropDownClosed;

        /// <summary>Columns of the parameter grid.</summary>
        public int NumColumns { get; set; } = 2;
        public bool ForPaintbar { get; set; }
        public virtual bool ForScan { get; set; }
        public string ColorSetID { get; set; }
        public int NeededWidth { get; private set; }
        public int NeededHeight { get; private set; }

        public Color ChartBackgroundColor
        {
            get { return _chartBackgroundColor; }
            set
            {
                _chartBackgroundColor = value;
                foreach (Control c in Controls)
                {
                    if (c is MTColorPicker cp) cp.ChartBackgroundColor = value;
                    else if (c is MTColorShadingPicker sp) sp.ChartBackgroundColor = value;
                }
            }
        }

        public IndParamCollection Params
        {
            get { return _params; }
            set { _params = value; RebuildFields(); }
        }

        public IndParamValueCollection ParamValues
        {
            get { return _paramValues; }
            set { _paramValues = value; RebuildFields(); }
        }

        /// <summary>Called by the editors' constructors: takes the UI thread's context for UIPost.</summary>
        protected void Initialize()
        {
            _syncContext = SynchronizationContext.Current;
            AutoScroll = false;
        }

        /// <summary>Builds the controls for Params and ParamValues; the editors override it.</summary>
        protected virtual void CreateFields()
        {
        }

        /// <summary>Drops the old controls, builds new ones and works out the size they need.</summary>
        private void RebuildFields()
        {
            if (_params == null || _paramValues == null || !Created) return;
            List<Control> old = new List<Control>();
            foreach (Control c in Controls) old.Add(c);
            Controls.Clear();
            foreach (Control c in old) c.Dispose();
            CreateFields();
            ResizeCanvas();
            OnNeededSizeChanged();
        }

        /// <summary>Builds the controls once loaded: a colour picker takes its size when it loads, which from now on it does as it is added.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RebuildFields();
        }

        /// <summary>Works out NeededWidth and NeededHeight from the controls shown.</summary>
        protected void ResizeCanvas()
        {
            int w = 0, h = 0;
            foreach (Control c in Controls)
            {
                if (!c.Visible && c.Top < 0) continue;
                w = Math.Max(w, c.Right);
                h = Math.Max(h, c.Bottom);
            }
            NeededWidth = w + 3;
            NeededHeight = h + 3;
        }

        protected void OnNeededSizeChanged()
        {
            NeededSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnParameterChanged(int ParamID)
        {
            ParameterChanged?.Invoke(this, new PropertyChangedEventArgs(ParamID.ToString(CultureInfo.InvariantCulture)));
        }

        public void UIPost(SendOrPostCallback code, object state = null)
        {
            if (_syncContext != null) _syncContext.Post(code, state);
            else if (IsHandleCreated) BeginInvoke(code, state);
            else code(state);
        }

        /// <summary>A date parameter is kept as its day number (days since 1/1/0001, as quote dates are).</summary>
        public static int DTToInt(DateTime dt)
        {
            return (int)(dt.Date.Ticks / TimeSpan.TicksPerDay);
        }

        public static DateTime IntToDT(int day)
        {
            return new DateTime(day * TimeSpan.TicksPerDay);
        }

        private T Add<T>(T c, ParVal paramValue) where T : Control
        {
            c.Tag = paramValue;
            Controls.Add(c);
            return c;
        }

        protected Label MakeLabel(string text)
        {
            Label l = new Label { Text = text ?? "", AutoSize = true, BackColor = Color.Transparent };
            Controls.Add(l);
            return l;
        }

        /// <summary>A horizontal line width pixels long at left, top.</summary>
        protected Label MakeHLine(int width, int left, int top)
        {
            return new Label { AutoSize = false, BorderStyle = BorderStyle.Fixed3D, Location = new Point(left, top), Size = new Size(Math.Max(0, width), 2) };
        }

        protected void String_TextChanged(object sender, EventArgs e)
        {
            Control c = sender as Control;
            ParVal pv = c?.Tag as ParVal;
            if (pv == null || pv.StringValue == c.Text) return;
            pv.StringValue = c.Text;
            OnParameterChanged(pv.ID);
        }

        protected virtual C1TextBox MakeStringControl(IndParamDef param, ParVal paramValue)
        {
            C1TextBox t = Add(new C1TextBox(), paramValue);
            if (param.MaxLength > 0) t.MaxLength = param.MaxLength;
            t.Text = paramValue.StringValue ?? "";
            t.TextChanged += String_TextChanged;
            return t;
        }

        /// <summary>A number box for param; edits within the definition's range are stored by store.</summary>
        private C1NumericEdit MakeNumber(IndParamDef param, ParVal paramValue, bool integer, bool spin, double value, Action<double> store)
        {
            C1NumericEdit n = Add(new C1NumericEdit(), paramValue);
            n.ShowUpDownButtons = spin;
            if (spin && param.SpinIncrement != 0) n.Increment = (decimal)param.SpinIncrement;
            n.Value = (decimal)value;
            n.ValueChanged += (s, e) =>
            {
                if (n.Value == null) return;
                double v = Convert.ToDouble(n.Value, CultureInfo.InvariantCulture);
                if (integer) v = Math.Round(v);
                if (param.MaxValue > param.MinValue && (v < param.MinValue || v > param.MaxValue)) return;
                store(v);
                OnParameterChanged(paramValue.ID);
            };
            return n;
        }

        protected C1NumericEdit MakeIntegerControl(IndParamDef param, ParVal paramValue)
        {
            return MakeNumber(param, paramValue, true, false, paramValue.IntValue, v => paramValue.IntValue = (int)v);
        }

        protected C1NumericEdit MakeIntegerSpinControl(IndParamDef param, ParVal paramValue)
        {
            return MakeNumber(param, paramValue, true, true, paramValue.IntValue, v => paramValue.IntValue = (int)v);
        }

        protected C1NumericEdit MakeFloatControl(IndParamDef param, ParVal paramValue)
        {
            return MakeNumber(param, paramValue, false, false, paramValue.FloatValue, v => paramValue.FloatValue = v);
        }

        protected C1NumericEdit MakeFloatSpinControl(IndParamDef param, ParVal paramValue, string format)
        {
            return MakeNumber(param, paramValue, false, true, paramValue.FloatValue, v => paramValue.FloatValue = v);
        }

        /// <summary>Makes spin (a number box of param) hold values of type: its range, step and the value in paramValue.</summary>
        protected void ResetNumericSpinControl(C1NumericEdit spin, IndParamDef param, ParVal paramValue, Type type)
        {
            spin.DataType = type;
            spin.Increment = param.SpinIncrement != 0 ? param.SpinIncrement : 1;
            spin.Value = type == typeof(int) ? (object)paramValue.IntValue : paramValue.FloatValue;
        }

        protected C1DateEdit MakeDateControl(IndParamDef param, ParVal paramValue)
        {
            C1DateEdit d = Add(new C1DateEdit(), paramValue);
            if (paramValue.IntValue > 0) d.Value = IntToDT(paramValue.IntValue);
            d.ValueChanged += (s, e) =>
            {
                if (!(d.Value is DateTime dt)) return;
                paramValue.IntValue = DTToInt(dt);
                OnParameterChanged(paramValue.ID);
            };
            return d;
        }

        protected CheckBox MakeCheckBox(IndParamDef param, ParVal paramValue)
        {
            CheckBox cb = Add(new CheckBox { Text = param.Label, AutoSize = true, Checked = paramValue.BooleanValue }, paramValue);
            cb.CheckedChanged += (s, e) => { paramValue.BooleanValue = cb.Checked; OnParameterChanged(paramValue.ID); };
            return cb;
        }

        protected RadioButton MakeRadioButton(IndParamDef param, ParVal paramValue, int value)
        {
            RadioButton rb = Add(new RadioButton { AutoSize = true, Checked = paramValue.IntValue == value }, paramValue);
            rb.CheckedChanged += (s, e) =>
            {
                if (!rb.Checked || paramValue.IntValue == value) return;
                paramValue.IntValue = value;
                OnParameterChanged(paramValue.ID);
            };
            return rb;
        }

        private void WireDropDown(C1Combo cmb)
        {
            cmb.DropDown += (s, e) => CMBDropDown?.Invoke(s, e);
            cmb.DropDownClosed += (s, e) => CMBDropDownClosed?.Invoke(s, e);
        }

        /// <summary>A list of the definition's items; choosing one stores its ID.</summary>
        protected C1Combo MakeComboBox(IndParamDef param, ParVal paramValue)
        {
            C1Combo cmb = Add(new C1Combo { DropDownStyle = ComboBoxStyle.DropDownList }, paramValue);
            List<IndComboItem> items = param.ComboValues ?? new List<IndComboItem>();
            foreach (IndComboItem it in items) cmb.Items.Add(it);
            cmb.SelectedIndex = items.FindIndex(it => it.ID == paramValue.IntValue);
            cmb.SelectedIndexChanged += (s, e) =>
            {
                if (!(cmb.SelectedItem is IndComboItem it) || paramValue.IntValue == it.ID) return;
                paramValue.IntValue = it.ID;
                OnParameterChanged(paramValue.ID);
            };
            WireDropDown(cmb);
            return cmb;
        }

        /// <summary>Width a combo needs for its widest item (or the definition's MinControlWidth), plus its button.</summary>
        protected int MeasureCMB(C1Combo cmb, IndParamDef param)
        {
            int w = cmb.MeasureString(param.MinControlWidth, 0);
            foreach (object o in cmb.Items) w = Math.Max(w, cmb.MeasureString(o.ToString(), 0));
            return w + SystemInformation.VerticalScrollBarWidth + 8;
        }

        /// <summary>The paintbars available; choosing one stores its ID as the value's string.</summary>
        protected C1Combo MakePBComboBox(IndParamDef param, ParVal paramValue)
        {
            C1Combo cmb = Add(new C1Combo { DropDownStyle = ComboBoxStyle.DropDownList }, paramValue);
            foreach (string id in Indicator.AvailablePaintbars.GetIDList()) cmb.Items.Add(id);
            if (!String.IsNullOrEmpty(paramValue.StringValue)) cmb.SelectedItem = paramValue.StringValue;
            cmb.SelectedIndexChanged += (s, e) =>
            {
                string id = cmb.SelectedItem as string;
                if (id == null || id == paramValue.StringValue) return;
                paramValue.StringValue = id;
                OnParameterChanged(paramValue.ID);
            };
            WireDropDown(cmb);
            return cmb;
        }

        protected ShapeComboBox MakeShapeComboBox(IndParamDef param, ParVal paramValue)
        {
            ShapeComboBox cmb = Add(new ShapeComboBox(), paramValue);
            cmb.Populate();
            cmb.Value = (PaintbarBase.PBShape)paramValue.IntValue;
            cmb.ValueChanged += (s, e) => { paramValue.IntValue = (int)cmb.Value; OnParameterChanged(paramValue.ID); };
            WireDropDown(cmb);
            return cmb;
        }

        /// <summary>An alert on/off button; its check state is the value.</summary>
        protected PBAlertButton MakePaintbarAlert(IndParamDef param, ParVal paramValue)
        {
            PBAlertButton b = Add(new PBAlertButton { Text = param.Label, Checked = paramValue.BooleanValue }, paramValue);
            b.CheckedChanged += (s, e) => { paramValue.BooleanValue = b.Checked; OnParameterChanged(paramValue.ID); };
            return b;
        }

        /// <summary>A colour picker, with thickness and line style when asked; values: colour, thickness, dash style.</summary>
        protected MTColorPicker MakeColorControl(IndParamDef param, ParVal paramValue, bool showThickness, bool showLineStyle, bool doTransparency)
        {
            MTColorPicker cp = new MTColorPicker(showThickness, showLineStyle);
            cp.ColorSetID = ColorSetID;
            cp.ChartBackgroundColor = _chartBackgroundColor;
            cp.LabelText = param.Label;
            cp.ValueColor = paramValue.ColorValue;
            if (showThickness) cp.ValueThickness = paramValue.ExtraIntValue;
            if (showLineStyle) cp.ValueLineStyle = (DashStyle)paramValue.Values[2].Int;
            Add(cp, paramValue);   // last: added to the loaded editor, it lays itself out at once, by its label and boxes
            cp.DropDown += (s, e) => CMBDropDown?.Invoke(s, e);
            cp.DropDownClosed += (s, e) => CMBDropDownClosed?.Invoke(s, e);
            cp.ValueChanged += (s, e) =>
            {
                paramValue.ColorValue = cp.ValueColor;
                if (showThickness) paramValue.ExtraIntValue = cp.ValueThickness;
                if (showLineStyle) paramValue.Values[2].Int = (int)cp.ValueLineStyle;
                OnParameterChanged(paramValue.ID);
            };
            return cp;
        }

        /// <summary>A shading picker; values: colour, opacity, on/off.</summary>
        protected MTColorShadingPicker MakeColorShadingControl(IndParamDef param, ParVal paramValue, bool showCheckBox)
        {
            MTColorShadingPicker sp = new MTColorShadingPicker(showCheckBox);
            Add(sp, paramValue);
            sp.ColorSetID = ColorSetID;
            sp.ChartBackgroundColor = _chartBackgroundColor;
            sp.LabelText = param.Label;
            sp.ValueColor = paramValue.Values[0].Color;
            sp.ValueOpacity = paramValue.Values[1].Double;
            sp.ValueChecked = paramValue.Values[2].Boolean;
            sp.DropDown += (s, e) => CMBDropDown?.Invoke(s, e);
            sp.DropDownClosed += (s, e) => CMBDropDownClosed?.Invoke(s, e);
            sp.ValueChanged += (s, e) =>
            {
                paramValue.Values[0].Color = sp.ValueColor;
                paramValue.Values[1].Double = sp.ValueOpacity;
                paramValue.Values[2].Boolean = sp.ValueChecked;
                OnParameterChanged(paramValue.ID);
            };
            return sp;
        }
    }
}
