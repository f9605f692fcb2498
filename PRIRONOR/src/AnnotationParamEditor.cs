using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Edits a drawing's settings (line, fill, text, extension, price) in the indicator editor, through an
    /// Ind_AnnotationParams holding them as parameters. SetParams reads a drawing into the editor, GetParams
    /// writes the editor's values back into a drawing. Defaults are kept per drawing type in
    /// MTSettings.IndicatorDefaults (alert lines under the Alert type).
    /// </summary>
    public class AnnotationParamEditor
    {
        private Ind_AnnotationParams _params = new Ind_AnnotationParams(DrawType.Line);
        private IndEditorHost _host = null;
        private IndParamValueCollection _opened = null;   // the values before the open editor's first change
        private bool _intraday = true;
        private bool _showPrice = false;

        /// <summary>Raised while the editor is open, after any setting changed.</summary>
        public event EventHandler PropertyChanged;
        /// <summary>Raised when the editor closed; SidebarButtonClicked then tells which side button closed it.</summary>
        public event EventHandler EditorClosed;

        public string ColorSetID { get; set; } = MTColor.COLORSET_ID_DEFAULT;
        public Color ChartBackgroundColor { get; set; } = Color.Black;
        public IndEditorHost.DialogButtons SidebarButtonClicked { get; private set; } = IndEditorHost.DialogButtons.None;
        /// <summary>Where the editor was on screen when it closed.</summary>
        public Point HostLocation { get; private set; }

        /// <summary>The drawing type the settings and defaults are for.</summary>
        public DrawType DrawingType
        {
            get { return _params.DrawingType; }
            set
            {
                if (_params.DrawingType == value) return;
                var values = _params.ParamValues;
                _params = new Ind_AnnotationParams(value);
                _params.ParamValues.Update(values);
            }
        }

        private bool LoadDefaultsFor(string key)
        {
            if (!MTSettings.IndicatorDefaults.ContainsKey(key)) return false;
            System.Collections.Generic.List<ParVal> saved = MTSettings.IndicatorDefaults[key];
            if (saved == null) return false;
            _params.ParamValues.Update(saved);
            return true;
        }

        /// <summary>Takes the saved defaults of the drawing type; false when there are none.</summary>
        public bool LoadDefaults()
        {
            return LoadDefaultsFor(DrawingType.ToString());
        }

        /// <summary>Takes the saved defaults of alert lines; false when there are none.</summary>
        public bool LoadAlertDefaults()
        {
            return LoadDefaultsFor(DrawType.Alert.ToString());
        }

        /// <summary>
        /// Reads a drawing's settings into the editor. ShowPrice offers the price of a horizontal line
        /// (ConfigHLine) for typing in.
        /// </summary>
        public void SetParams(ChartDrawItem item, bool timeBased, bool intraday, bool ShowPrice)
        {
            DrawingType = item.DrawType;
            _intraday = intraday;
            _showPrice = ShowPrice;
            var v = _params.ParamValues;
            ParVal line = v[(int)KnownID.Color];
            line.ColorValue = item.LineColor ?? new MTColor(Color.White);
            line.ExtraIntValue = item.LineWidth;
            line.Values[2].Int = (int)item.LineStyle;
            ParVal fill = v[(int)KnownID.Fill];
            fill.Values[0].Color = item.FillColor ?? new MTColor(Color.Gray);
            fill.Values[1].Double = item.FillOpacity;
            fill.Values[2].Boolean = item.DoFill != 0;
            v[(int)KnownID.TextColor].ColorValue = item.TextColor ?? item.LineColor ?? new MTColor(Color.White);
            v[(int)KnownID.Text].StringValue = item.Text ?? "";
            v[(int)KnownID.ExtendLeft].BooleanValue = (item.Flags & DrawItemFlags.ExtendLeft) != 0;
            v[(int)KnownID.ExtendRight].BooleanValue = (item.Flags & DrawItemFlags.ExtendRight) != 0;
            v[(int)KnownID.ShowInBackground].BooleanValue = item.DrawBehind;
            v[(int)KnownID.Price].FloatValue = item.Coords[0].Y;
        }

        /// <summary>Writes the editor's settings into a drawing.</summary>
        public void GetParams(ChartDrawItem item)
        {
            var v = _params.ParamValues;
            ParVal line = v[(int)KnownID.Color];
            if (line.ColorValue != null && line.ColorValue.GetColor(ColorSetID) != Color.Empty) item.LineColor = line.ColorValue;
            if (line.ExtraIntValue > 0) item.LineWidth = (byte)Math.Min(255, line.ExtraIntValue);
            item.LineStyle = (DashStyle)line.Values[2].Int;
            ParVal fill = v[(int)KnownID.Fill];
            item.FillColor = fill.Values[0].Color;
            item.FillOpacity = (byte)Math.Max(0, Math.Min(100, fill.Values[1].Double));
            item.DoFill = (byte)(fill.Values[2].Boolean ? 1 : 0);
            item.TextColor = v[(int)KnownID.TextColor].ColorValue;
            if (item.DrawType == DrawType.Text || item.DrawType == DrawType.TEXTBOX)
                item.Text = v[(int)KnownID.Text].StringValue ?? "";
            item.Flags = v[(int)KnownID.ExtendLeft].BooleanValue ? item.Flags | DrawItemFlags.ExtendLeft : item.Flags & ~DrawItemFlags.ExtendLeft;
            item.Flags = v[(int)KnownID.ExtendRight].BooleanValue ? item.Flags | DrawItemFlags.ExtendRight : item.Flags & ~DrawItemFlags.ExtendRight;
            item.DrawBehind = v[(int)KnownID.ShowInBackground].BooleanValue;
            if (_showPrice)
            {
                // a typed price moves every anchor of the horizontal line
                double price = v[(int)KnownID.Price].FloatValue;
                for (int i = 0; i < item.Coords.Length; i++) item.Coords[i].Y = price;
            }
        }

        /// <summary>The side buttons the drawing's editor offers: copy, delete, alert and type changes for lines and Fibonacci tools.</summary>
        private IndEditorHost.DialogButtons SideButtons()
        {
            var b = IndEditorHost.DialogButtons.Copy | IndEditorHost.DialogButtons.Mirror | IndEditorHost.DialogButtons.Delete;
            switch (DrawingType)
            {
                case DrawType.Line:
                case DrawType.HLine:
                    b |= IndEditorHost.DialogButtons.AlertAdd | IndEditorHost.DialogButtons.AlertEdit | IndEditorHost.DialogButtons.AlertDelete
                        | IndEditorHost.DialogButtons.ConvertToFibRetracements | IndEditorHost.DialogButtons.ConvertToFibFans;
                    break;
                case DrawType.FibRet:
                    b |= IndEditorHost.DialogButtons.ConvertToFibFans | IndEditorHost.DialogButtons.ConvertToLine;
                    break;
                case DrawType.FibFan:
                    b |= IndEditorHost.DialogButtons.ConvertToFibRetracements | IndEditorHost.DialogButtons.ConvertToLine;
                    break;
            }
            return b | IndEditorHost.DialogButtons.OK | IndEditorHost.DialogButtons.Cancel | IndEditorHost.DialogButtons.SetDefault;
        }

        /// <summary>Opens the editor as a drop-down at the given screen point.</summary>
        public void Show(Control owner, Point location, ToolStripDropDownDirection direction)
        {
            SidebarButtonClicked = IndEditorHost.DialogButtons.None;
            if (_host != null && !_host.IsDisposed) _host.Close();
            _host = IndEditorHost.OpenDropDown(owner, location, direction, ColorSetID, ChartBackgroundColor,
                DrawingType.ToString(), _params.ParamDefinitions, _params.ParamValues.DeepClone(), typeof(AnnotationEditor), 0, true, SideButtons());
            _host.DropDownParent = owner;
            _opened = null;
            _host.ParameterChanged += (s, e) =>
            {
                if (_opened == null) _opened = _params.ParamValues.DeepClone();
                _params.ParamValues.Update(_host.ParamValues);
                PropertyChanged?.Invoke(this, EventArgs.Empty);
            };
            _host.FormClosed += Host_FormClosed;
        }

        private void Host_FormClosed(object sender, FormClosedEventArgs e)
        {
            IndEditorHost host = sender as IndEditorHost;
            if (host == null) return;
            SidebarButtonClicked = host.SidebarButtonClicked;
            HostLocation = host.tsdd != null ? host.tsdd.Bounds.Location : host.Location;
            if (host.DialogResult != DialogResult.Cancel)
                _params.ParamValues.Update(host.ParamValues);
            else if (_opened != null)
            {
                // changes were applied as made, so Cancel puts back the values the editor opened with
                _params.ParamValues.Update(_opened);
                PropertyChanged?.Invoke(this, EventArgs.Empty);
            }
            if (host.SetAsDefaultSelected)
                MTSettings.SaveIndicatorDefault(_params, DrawingType.ToString());
            if (ReferenceEquals(host, _host)) _host = null;
            EditorClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
