/*
 * Builds an indicator's parameter-editing panel: CreateFields turns each parameter definition into
 * an optional label plus an input control and then lays them out in a grid of NumColumns columns.
 * Controls with common IDs go on a single row above the grid. When the parameter value with ID
 * 100005 is not positive, color and alert controls are kept out of the grid and placed in wrapped
 * rows below it. Derived classes hook in through the Cust* virtual methods, which CreateFields
 * calls in a fixed order: create, measure, then top, bottom and last positioning.
 * Filter_TextChanged keeps the help popup of the "Desc. Filter" box in step with whether its text
 * passes the filter check.
 */
using C1.Win.C1List;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
namespace PRIRONOR.Charting {
  public class IndEditor: BaseIndEditor {
    /// <summary>
    /// Number of grid items that exist once creation ends, copied from editItemCount before any
    /// positioning starts.
    /// </summary>
    protected int numStaticEditItems;
    /// <summary>
    /// editLabels and editItems are parallel arrays: slot i holds the label and the control of grid
    /// item i. The label is null for checkboxes, color controls, Misc/Label items and radio
    /// buttons. Only the first editItemCount slots are filled.
    /// </summary>
    protected Control[] editLabels = null;
    public Control[] editItems = null;
    /// <summary>
    /// Grid indexes whose control is widened to reach the right edge of the last column.
    /// </summary>
    public List<int> stretched = new List<int>();
    /// <summary>
    /// Keys are grid indexes into editItems, not parameter IDs.
    /// </summary>
    public Dictionary<int, MTHelpPopup> helptexts = new Dictionary<int, MTHelpPopup>();
    /// <summary>
    /// Controls whose parameter has a common ID; they are placed on their own row and never enter
    /// editItems.
    /// </summary>
    protected List<Control> editCommonItems = null;
    /// <summary>
    /// Reset to an empty list in CreateFields just before CustCreateControls, so a derived class
    /// adds the parameters it wants skipped inside that hook.
    /// </summary>
    protected List<IndParamDef> editExcludeParams = null;
    /// <summary>
    /// Running width of the panel content. It grows with the common row and with each grid item's
    /// right edge, and it later serves as the wrap limit for color and alert rows.
    /// </summary>
    protected int editMinWidth;
    protected int editLeftMargin;
    protected int editTopMargin;
    protected int editControlHeight;
    protected int editControlHSpacing;
    protected int editControlVSpacing;
    protected int editCheckboxYOffset;
    private int _editItemCount;
    protected int editItemCount {
      get { return _editItemCount; }
      set {
        _editItemCount = value;
      }
    }
    /// <summary>
    /// Y coordinate where the next row starts; it only moves down as rows are placed.
    /// </summary>
    protected int editItemTop;
    private int editNumColorParams;
    private int editNumAlertParams;
    /// <summary>
    /// Per-column arrays of length NumColumns, indexed by the grid position j modulo NumColumns.
    /// </summary>
    protected int[] editMaxLabelWidth;
    protected int[] editMaxItemWidth;
    protected int[] editColLabelMargin;
    protected int[] editColItemMargin;
    private System.ComponentModel.IContainer components = null;
    public IndEditor() {
      InitializeComponent();
      this.Initialize();
    }
    /// <summary>
    /// Called after the label and item arrays are allocated and before the parameter loop, so
    /// overrides can fill editExcludeParams.
    /// </summary>
    protected virtual void CustCreateControls() {
    }
    /// <summary>
    /// Called after the per-column arrays are allocated and before the measuring pass.
    /// </summary>
    protected virtual void CustMeasureControls() {
    }
    /// <summary>
    /// Called once column margins are final and before grid items are positioned.
    /// </summary>
    protected virtual void CustPositionTop() {
    }
    /// <summary>
    /// Called after the grid is placed and before the color and alert rows.
    /// </summary>
    protected virtual void CustPositionBottom() {
    }
    /// <summary>
    /// Called last inside the try block, after all standard positioning.
    /// </summary>
    protected virtual void CustPositionLast() {
    }
    /// <summary>
    /// Locates the popup registered for the sender's grid slot, then runs the filter check on the
    /// current text. On success it strips a previously added error prefix by keeping only the text
    /// after the first "&lt;BR&gt;&lt;BR&gt;". On an exception it prepends the error message. The
    /// popup's Error flag makes both changes happen once, so repeated edits never stack or
    /// over-strip prefixes.
    /// </summary>
    protected void Filter_TextChanged(object sender, EventArgs e) {
      TextBox t = (TextBox)sender;
      string text = t.Text;
      MTHelpPopup p = null;
      // Linear search, because helptexts is keyed by grid index and the sender is a control.
      foreach (KeyValuePair<int, MTHelpPopup> h in helptexts) {
        if (editItems[h.Key] == t) {
          p = h.Value;
          break;
        }
      }
      try {
        TextExpressionEval.CheckFilter(text, "something");
        if (p.Error) {
          string txt = p.HelpText;
          txt = txt.SubstringAfter("<BR><BR>", StringComparison.CurrentCulture);
          p.HelpText = txt;
          p.Error = false;
        }
      } catch (Exception) {
        // Prefix only on the transition into the error state; the flag is set either way.
        if (!p.Error) {
          string txt = p.HelpText;
          txt = "*** Syntax error in the string! ***" + "<BR><BR>" + txt;
          p.HelpText = txt;
        }
        p.Error = true;
      }
    }
    /// <summary>
    /// Does nothing if Params or ParamValues is null. Otherwise it runs in three stages: create
    /// controls, measure column widths, then position everything. Both grid passes count grid
    /// position j the same way, so an item lands in the same column it was measured in. Any
    /// exception is logged, and layout is resumed in the finally block.
    /// </summary>
    protected override void CreateFields() {
      if (Params == null || ParamValues == null)
        return;
      SuspendLayout();
      // Spacing and margin values are reset on every call, because the color and alert sections
      // below change editControlHSpacing and editLeftMargin.
      this.editMinWidth = 0;
      editLeftMargin = 3;
      editTopMargin = 3;
      editControlHeight = 20;
      editControlHSpacing = 2;
      editControlVSpacing = 2;
      editCheckboxYOffset = 1;
      editItemTop = editTopMargin;
      editExcludeParams = new List<IndParamDef>();
      try {
        if (MTLogging.Level(100))
          Debug.WriteLine($"IndEditor CreateFields START");
        editItemCount = 0;
        // One slot per parameter; skipped parameters leave unused slots at the end, and radio
        // buttons grow the arrays.
        editLabels = new Control[Params.Count];
        editItems = new Control[Params.Count];
        this.editCommonItems = new List<Control>();
        bool showcolordata = false;
        // A positive value puts color and alert controls in the grid; otherwise they get the
        // separate sections at the bottom.
        ParVal pv = this.ParamValues[100005];
        if (pv != null && pv.IntValue > 0)
          showcolordata = true;
        Control c = null;
        Control l = null;
        CustCreateControls();
        // A parameter is skipped if it is excluded, has a paint-bar dynamic ID, fails the
        // chart-type check or is hidden.
        foreach (IndParamDef l_ip in Params) {
          if (editExcludeParams.Contains(l_ip))
            continue;
          if (IndParamDef.IsPBDynamicParamID(l_ip.ID))
            continue;
          if (MTLogging.Level(100))
            Debug.WriteLine($"IndEditor CreateFields Creating: {l_ip.ID}, {l_ip.ParamType}");
          IndicatorShowType st = l_ip.AvailableOnChart;
          switch (st) {
            case (IndicatorShowType.OnlyOnMain):
            case (IndicatorShowType.OnlyOnSeparate):
              // OnlyOnMain and OnlyOnSeparate parameters appear only when the chart type matches.
              // Other show types always pass.
              if (ParamValues.OnChart != l_ip.AvailableOnChart)
                continue;
              break;
          }
          if (l_ip.HideParam)
            continue;
          c = null;
          l = null;
          ParVal v = ParamValues[l_ip.ID];
          switch (l_ip.ParamType) {
            case (IndParamTypes.StringText):
              l = MakeLabel(l_ip.Label);
              c = MakeStringControl(l_ip, v);
              // String_TextChanged is detached from TextChanged and attached to the C1TextBox
              // ValueChanged event instead; the cast requires MakeStringControl to return a
              // C1TextBox.
              c.TextChanged -= String_TextChanged;
              (c as C1.Win.C1Input.C1TextBox).ValueChanged += String_TextChanged;
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              // Only the parameter labelled "Desc. Filter" gets live filter validation.
              if (l_ip.Label == "Desc. Filter") {
                c.TextChanged += Filter_TextChanged;
              }
              break;
            case (IndParamTypes.IntegerText):
              l = MakeLabel(l_ip.Label);
              c = MakeIntegerControl(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            case (IndParamTypes.FloatText):
              l = MakeLabel(l_ip.Label);
              c = MakeFloatControl(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            case (IndParamTypes.IntegerSpin):
              l = MakeLabel(l_ip.Label);
              c = MakeIntegerSpinControl(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            case (IndParamTypes.Date):
              l = MakeLabel(l_ip.Label);
              c = MakeDateControl(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            case (IndParamTypes.FloatSpin):
              l = MakeLabel(l_ip.Label);
              c = MakeFloatSpinControl(l_ip, v, null);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            // Checkboxes carry their own text, so no separate label is made and l stays null.
            case (IndParamTypes.CheckBox):
              c = MakeCheckBox(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              break;
            case (IndParamTypes.ComboBox):
              l = MakeLabel(l_ip.Label);
              c = MakeComboBox(l_ip, v);
              c.Size = new Size(MeasureCMB(c as C1.Win.C1List.C1Combo, l_ip), editControlHeight);
              break;
            case IndParamTypes.ShapeComboBox:
              l = MakeLabel(l_ip.Label);
              c = MakeShapeComboBox(l_ip, v);
              c.Size = new Size(50, editControlHeight);
              break;
            case (IndParamTypes.Color):
              l_ip.MinControlWidth = "ABCDE";
              c = MakeColorControl(l_ip, v, false, false, true);
              break;
            case (IndParamTypes.ColorStyleThickness):
              l_ip.MinControlWidth = "ABCDE";
              c = MakeColorControl(l_ip, v, true, true, true);
              break;
            case (IndParamTypes.ColorThickness):
              l_ip.MinControlWidth = "ABCDE";
              c = MakeColorControl(l_ip, v, true, false, true);
              break;
            case (IndParamTypes.ColorShading):
              l_ip.MinControlWidth = "ABCDE";
              c = MakeColorShadingControl(l_ip, v, true);
              break;
            case (IndParamTypes.ColorShadingNoCB):
              l_ip.MinControlWidth = "ABCDE";
              c = MakeColorShadingControl(l_ip, v, false);
              break;
            // Blank spacer of fixed width: v.IntValue with a minimum of 12, and any result over
            // 1000 becomes 0. For example, IntValue 5 gives 12, 40 gives 40 and 2000 gives 0.
            case IndParamTypes.Misc:
              l_ip.MinControlWidth = "A";
              c = MakeLabel(" ");
              (c as Label).AutoSize = false;
              c.Tag = v;
              c.Size = new Size(Math.Max(12, v.IntValue), editControlHeight);
              if (c.Width > 1000) c.Width = 0;
              break;
            // The label's alignment is taken from the parameter's MinValue cast to
            // ContentAlignment.
            case IndParamTypes.Label:
              l_ip.MinControlWidth = "A";
              c = MakeLabel(l_ip.Label);
              (c as Label).TextAlign = (ContentAlignment)l_ip.MinValue;
              (c as Label).AutoSize = false;
              c.Tag = v;
              c.Size = new Size(Math.Max(12, v.IntValue), editControlHeight);
              break;
            case IndParamTypes.PaintBarSelector:
              l = MakeLabel(l_ip.Label);
              c = MakePBComboBox(l_ip, v);
              // The name "PBCombo" makes the positioning pass stretch this combo across the first
              // two columns.
              c.Name = "PBCombo";
              c.Size = new Size(MeasureCMB(c as C1.Win.C1List.C1Combo, l_ip), editControlHeight);
              break;
            case IndParamTypes.PaintBarAlert:
              l = MakeLabel(l_ip.Label);
              c = MakePaintbarAlert(l_ip, v);
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), c.Height);
              c.Name = "PBAlert";
              break;
          }
          // Disabled parameters keep their slot but are made invisible, so they still occupy grid
          // positions.
          if (c != null) {
            if (l_ip.HideParam || l_ip.DisableParam) {
              if (l != null)
                l.Visible = false;
              if (c != null)
                c.Visible = false;
            }
            // Common items are collected apart and laid out on one row before the grid.
            if (IndParamDef.IsCommonID(l_ip.ID))
            {
              editCommonItems.Add(c);
            }
            else {
              editLabels[editItemCount] = l;
              editItems[editItemCount] = c;
              if (l_ip.StretchAcross)
                stretched.Add(editItemCount);
              if (!String.IsNullOrEmpty(l_ip.HelpText)) {
                MTHelpPopup popup = new MTHelpPopup();
                popup.Faded = false;
                popup.HelpText = l_ip.HelpText;
                helptexts.Add(editItemCount, popup);
                // The popup is registered and the control stored at this index first, because
                // Filter_TextChanged finds the popup through editItems. This call sets the initial
                // error state from the current text.
                if (l_ip.Label == "Desc. Filter")
                  Filter_TextChanged(c, EventArgs.Empty);
              }
              editItemCount++;
            }
          }
          else if (l_ip.ParamType == IndParamTypes.RadioButtons) {
            // Each radio option becomes its own grid item. Every option shares the same (null)
            // label. The arrays hold one slot per parameter, so they grow by the other options.
            if (l_ip.ComboValues.Count > 1) {
              // The arrays hold one slot per parameter, so an N-option group adds N-1 slots; three
              // options grow each array by 2.
              Array.Resize(ref editItems, editItems.Length + l_ip.ComboValues.Count - 1);
              Array.Resize(ref editLabels, editLabels.Length + l_ip.ComboValues.Count - 1);
            }
            foreach (IndComboItem cmi in l_ip.ComboValues) {
              // Every button is bound to the same parameter value and distinguished by its option
              // ID.
              c = MakeRadioButton(l_ip, ParamValues[l_ip.ID], cmi.ID);
              c.Text = cmi.Text;
              c.Size = new Size(c.MeasureString(l_ip.MinControlWidth, c.Width), editControlHeight);
              editLabels[editItemCount] = l;
              editItems[editItemCount] = c;
              editItemCount++;
            }
          }
        }
        numStaticEditItems = editItemCount;
        // ResumeLayout(true) performs pending layout before layout is suspended again for the
        // positioning stages.
        ResumeLayout(true);
        SuspendLayout();
        if (MTLogging.Level(100))
          Debug.WriteLine($"IndEditor CreateFields 1");
        // Common items are placed left to right. editMinWidth ends at the last item's right edge
        // plus one spacing, and editItemTop moves below the tallest item.
        if (editCommonItems.Count > 0) {
          int x = editLeftMargin;
          int maxHeight = 0;
          foreach (Control item in editCommonItems) {
            item.Location = new Point(x, editItemTop);
            x += item.Width + editControlHSpacing;
            maxHeight = Math.Max(maxHeight, item.Height);
            this.editMinWidth = x;
          }
          editItemTop += editControlVSpacing + maxHeight;
        }
        editMaxLabelWidth = new int[NumColumns];
        editMaxItemWidth = new int[NumColumns];
        editColLabelMargin = new int[NumColumns];
        editColItemMargin = new int[NumColumns];
        CustMeasureControls();
        int j = 0;
        // Measuring pass. j counts only items that will be placed in the grid, so j % NumColumns
        // is the column. NoAlign items do not widen their column; their labels auto-size instead.
        for (int i = 0; i < editItemCount; i++) {
          if (!showcolordata && editItems[i].Tag as ParVal != null && (IndParamDef.IsColorID((editItems[i].Tag as ParVal).ID) || IndParamDef.IsAlertID((editItems[i].Tag as ParVal).ID)))
            continue;
          bool noalign = editItems[i].Tag is ParVal ? Params[(editItems[i].Tag as ParVal).ID].NoAlign : false;
          if (editLabels[i] != null) {
            if (!noalign)
              editMaxLabelWidth[j % NumColumns] = Math.Max(editMaxLabelWidth[j % NumColumns], editLabels[i].Width);
            (editLabels[i] as Label).AutoSize = noalign;
            (editLabels[i] as Label).TextAlign = ContentAlignment.MiddleRight;
            editLabels[i].Padding = new Padding(0, 0, 0, 1);
          }
          if (!noalign)
            editMaxItemWidth[j % NumColumns] = Math.Max(editMaxItemWidth[j % NumColumns], editItems[i].Size.Width);
          j++;
        }
        // Worked example with NumColumns 2, label widths 50/40, item widths 100/80, margin 3 and
        // spacing 2. Column 0: label at 3, item at 55. Column 1: label at 158, item at 200. That
        // gives w = 280.
        editColLabelMargin[0] = editLeftMargin;
        editColItemMargin[0] = editColLabelMargin[0] + editMaxLabelWidth[0] + editControlHSpacing;
        // w is computed only from columns 1 and up, so with a single column it stays 0. nnmi
        // counts the columns after the first that have items.
        int w = 0;
        int nnmi = 0;
        for (int m = 1; m < NumColumns; m++) {
          editColLabelMargin[m] = editColItemMargin[m - 1] + editMaxItemWidth[m - 1] + editLeftMargin;
          editColItemMargin[m] = editColLabelMargin[m] + editMaxLabelWidth[m] + editControlHSpacing;
          w = Math.Max(editColItemMargin[m] + editMaxItemWidth[m], w);
          if (editMaxItemWidth[m] > 0)
            nnmi++;
        }
        // Spare width is divided into NumColumns + 1 parts. With editMinWidth 310 and w 280 over 2
        // columns, d = 10. Column 0's items widen by 10 and its label margin shifts by d / nnmi.
        // Nothing changes if d is not positive or nnmi is 0.
        int d = (this.editMinWidth - w) / (NumColumns + 1);
        if (d > 0 && nnmi > 0) {
          editMaxItemWidth[0] += d;
          editColLabelMargin[0] += d / nnmi;
          editColItemMargin[0] = editColLabelMargin[0] + editMaxLabelWidth[0] + editControlHSpacing;
          // Columns with zero item width keep the margins from the first pass.
          for (int m = 1; m < NumColumns; m++) {
            if (editMaxItemWidth[m] > 0) {
              editMaxItemWidth[m] += d;
              editColLabelMargin[m] = editColItemMargin[m - 1] + editMaxItemWidth[m - 1] + editLeftMargin;
              editColItemMargin[m] = editColLabelMargin[m] + editMaxLabelWidth[m] + editControlHSpacing;
            }
          }
        }
        editNumColorParams = 0;
        editNumAlertParams = 0;
        CustPositionTop();
        int rh;
        int colCount;
        rh = colCount = 0;
        j = 0;
        // Positioning pass. When color and alert items are held out of the grid they are only
        // counted here and placed in the sections below.
        for (int i = 0; i < editItemCount; i++) {
          if (!showcolordata && editItems[i].Tag as ParVal != null && IndParamDef.IsColorID((editItems[i].Tag as ParVal).ID)) {
            editNumColorParams++;
            continue;
          }
          if (!showcolordata && editItems[i].Tag as ParVal != null && IndParamDef.IsAlertID((editItems[i].Tag as ParVal).ID)) {
            editNumAlertParams++;
            continue;
          }
          // Each new row starts below the previous row's height rh. For the first row rh is 0, so
          // only the spacing is added.
          if (j % NumColumns == 0) {
            editItemTop += editControlVSpacing + rh;
            rh = 0;
            colCount = 0;
          }
          // colCount is reused to hold the height of the row's first item, which the checkbox
          // centering compares against.
          if (colCount == 0)
            colCount = editItems[i].Size.Height;
          int yoff = 0;
          // A checkbox is centered vertically. In column 0 it is centered against the next item,
          // unless that item is a color control. In other columns it is centered against the
          // tallest item so far. Next item 22 high and checkbox 16 high gives yoff = 1 + 3 = 4.
          if (editItems[i] is CheckBox) {
            if (j % NumColumns == 0) {
              if (i < editItemCount - 1 && (editItems[i + 1].Tag as ParVal == null || !IndParamDef.IsColorID((editItems[i + 1].Tag as ParVal).ID)))
                yoff = editCheckboxYOffset + ((editItems[i + 1].Height - editItems[i].Height) / 2);
            }
            else {
              yoff = editCheckboxYOffset + ((colCount - editItems[i].Height) / 2);
            }
          }
          if (editItems[i] is ShapeComboBox) {
          }
          else if (editItems[i].Name == "PBCombo") {
            // The width runs from column 0's item margin to the end of column 1's items, which
            // needs NumColumns of at least 2.
            editItems[i].Size = new Size(editColItemMargin[1] + editMaxItemWidth[1] - editColItemMargin[0], editItems[i].Size.Height);
          }
          else
            editItems[i].Size = new Size(editMaxItemWidth[j % NumColumns], editItems[i].Size.Height);
          bool noalign = editItems[i].Tag is ParVal ? Params[(editItems[i].Tag as ParVal).ID].NoAlign : false;
          editItems[i].Location = new Point(editColItemMargin[j % NumColumns], editItemTop + yoff);
          if (stretched.Contains(i)) {
            editItems[i].Width = editColItemMargin[editColItemMargin.Length - 1] + editMaxItemWidth[editMaxItemWidth.Length - 1] - editItems[i].Left;
          }
          // The control is narrowed by the popup's width and the popup sits at its right edge,
          // sharing its parent.
          if (helptexts.TryGetValue(i, out MTHelpPopup hp)) {
            hp.Faded = false;
            hp.Parent = editItems[i].Parent;
            editItems[i].Width -= hp.Width;
            hp.Location = new Point(editItems[i].Right, editItems[i].Top);
          }
          colCount = Math.Max(colCount, editItems[i].Size.Height);
          // The label uses the item's row and height. With NoAlign, the item moves right after the
          // label and the label is centered vertically on it.
          if (editLabels[i] != null) {
            var tmpy = editItems[i].Location.Y;
            editLabels[i].Location = new Point(editColLabelMargin[j % NumColumns], tmpy);
            editLabels[i].Size = new Size(editMaxLabelWidth[j % NumColumns], editItems[i].Size.Height);
            if (noalign) {
              editItems[i].Left = editLabels[i].Left + editLabels[i].Width + 2;
              editLabels[i].Top = editItems[i].Top + editItems[i].Height / 2 - editLabels[i].Height / 2;
            }
          }
          editMinWidth = Math.Max(editMinWidth, editItems[i].Left + editItems[i].Width);
          rh = Math.Max(rh, editItems[i].Size.Height + yoff);
          j++;
        }
        // Closes the last grid row.
        editItemTop += editControlVSpacing + rh;
        rh = 0;
        CustPositionBottom();
        if (!showcolordata) {
          int x = editLeftMargin;
          int nel = 0;   //number of editable controls per line

          // First, the widths of the non-label color controls are summed. If they leave spare
          // room, the spacing grows to share it and the left margin becomes twice the old margin
          // plus half a share. Example: editMinWidth 300, margin 3, width sum 200 over 4
          // parameters: ew = 23, spacing 23, margin 17.
          if (editNumColorParams > 0) {
            int mw = 0;
            for (int i = 0; i < editItemCount; i++) {
              if (editItems[i].Tag as ParVal == null || !IndParamDef.IsColorID((editItems[i].Tag as ParVal).ID))
                continue;
              if ((editItems[i] is Label))
                continue;
              mw += editItems[i].Width;
            }
            if (mw < this.editMinWidth - (editLeftMargin * 2) - (editControlHSpacing * (editNumColorParams - 1))) {
              int ew = (editMinWidth - mw - (editLeftMargin * 2)) / editNumColorParams;
              this.editControlHSpacing = Math.Max(editControlHSpacing, ew);
              editLeftMargin += editLeftMargin + ew / 2;
              x = editLeftMargin;
            }
            // Placement pass. A Label among the color items forces a new row and is not placed. A
            // row also wraps once it holds more than two items and the next item's midpoint would
            // pass editMinWidth. colwidths tracks the widest item at each position across rows.
            // Placement stops at the first disabled paint-bar color.
            List<int> colwidths = new List<int>();
            int colheight = 0;
            int cwi = 0;
            int rowtop = int.MinValue;
            for (int i = 0; i < editItemCount; i++) {
              if (editItems[i].Tag as ParVal == null || !IndParamDef.IsColorID((editItems[i].Tag as ParVal).ID))
                continue;
              if (IndParamDef.IsPaintbarColorID(((ParVal)editItems[i].Tag).ID) && ((ParVal)editItems[i].Tag).Disabled) {
                break;
              }
              if ((editItems[i] is Label) || (nel > 2 && x + editItems[i].Width / 2 > editMinWidth)) {
                nel = 0;
                this.editItemTop += this.editControlVSpacing + colheight;
                rh = 0;
                x = editLeftMargin;
                colheight = 0;
                cwi = 0;
                if ((editItems[i] is Label))
                  continue;
              }

              if (!(cwi < colwidths.Count))
                colwidths.Add(editItems[i].Width);
              else
                colwidths[cwi] = Math.Max(colwidths[cwi], editItems[i].Width);
              editItems[i].Location = new Point(x, editItemTop);
              x += editItems[i].Width + editControlHSpacing;
              nel++;
              colheight = Math.Max(colheight, editItems[i].Height);
              rh = Math.Max(rh, editItems[i].Size.Height);
              cwi++;
            }
            // Centering pass. Each control is centered in the width of its column position; a
            // change in Top compared with the previous control marks a new row.
            cwi = 0;
            x = editLeftMargin;
            for (int i = 0; i < editItemCount; i++) {
              if (editItems[i].Tag as ParVal == null || !IndParamDef.IsColorID((editItems[i].Tag as ParVal).ID))
                continue;
              if ((editItems[i] is Label))
                continue;
              if (IndParamDef.IsPaintbarColorID(((ParVal)editItems[i].Tag).ID) && ((ParVal)editItems[i].Tag).Disabled) {
                break;
              }
              if (cwi >= colwidths.Count || editItems[i].Top != rowtop) {
                x = editLeftMargin;
                cwi = 0;
              }
              rowtop = editItems[i].Top;
              editItems[i].Location = new Point(x + colwidths[cwi] / 2 - editItems[i].Width / 2, editItems[i].Top);
              x += colwidths[cwi] + editControlHSpacing;
              cwi++;
            }

          }

          // nel is not reset here, so the alert rows start with the count left by the last color
          // row.
          x = editLeftMargin;

          // Same width sharing and wrapping as the color section, without centering, stopping at
          // the first disabled alert.
          if (editNumAlertParams > 0) {
            editItemTop += editControlVSpacing + rh;
            rh = 0;
            int mw = 0;
            for (int i = 0; i < editItemCount; i++) {
              if (editItems[i].Tag as ParVal == null || !IndParamDef.IsAlertID((editItems[i].Tag as ParVal).ID))
                continue;
              mw += editItems[i].Width;
            }
            if (mw < this.editMinWidth - (editLeftMargin * 2) - (editControlHSpacing * (editNumAlertParams - 1))) {
              int ew = (editMinWidth - mw - (editLeftMargin * 2)) / editNumAlertParams;
              this.editControlHSpacing = Math.Max(editControlHSpacing, ew);
              editLeftMargin += editLeftMargin + ew / 2;
              x = editLeftMargin;
            }
            int colheight = 0;
            for (int i = 0; i < editItemCount; i++) {
              if (editItems[i].Tag as ParVal == null || !IndParamDef.IsAlertID((editItems[i].Tag as ParVal).ID))
                continue;
              if ((editItems[i].Tag as ParVal).Disabled) {
                break;
              }
              if (nel > 2 && x + editItems[i].Width / 2 > editMinWidth) {
                nel = 0;
                editItemTop += editControlVSpacing + colheight;
                x = editLeftMargin;
                colheight = 0;
                rh = 0;
              }
              editItems[i].Location = new Point(x, editItemTop);
              x += editItems[i].Width + editControlHSpacing;
              nel++;
              colheight = Math.Max(colheight, editItems[i].Height);
              rh = Math.Max(rh, editItems[i].Size.Height);
            }

          }
        }
        CustPositionLast();
      }
      catch (Exception ex) {
        // Failures are logged at low severity and not rethrown, so the panel keeps whatever was
        // created before the error.
        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "IndEditor - create");
        MTError.AddError(err);
      }
      finally {
        if (MTLogging.Level(100))
          Debug.WriteLine($"IndEditor CreateFields END");
        ResumeLayout(true);
      }
    }

    private void IndEditor_BackColorChanged(object sender, EventArgs e) {

    }

    /// <summary>
    /// Disposes the designer container only when disposing managed resources, then defers to the
    /// base class.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer setup: a 255 by 150 control with font-based autoscaling and a BackColorChanged
    /// handler attached.
    /// </summary>
    private void InitializeComponent() {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "IndEditor";
      this.Size = new Size(255, 150);
      this.BackColorChanged += new EventHandler(this.IndEditor_BackColorChanged);
      this.ResumeLayout(false);
    }
  }
}
