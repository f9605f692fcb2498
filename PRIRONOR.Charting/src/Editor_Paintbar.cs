/*
 * Builds and lays out the paintbar-specific part of an indicator editor. When the paintbar name
 * changes, or on a full rebuild, it resolves the paintbar's class on a background task, drops the
 * previous dynamic controls, creates controls for the dynamic parameters the paintbar defines, and
 * stacks them below the static controls in three passes: numeric inputs, then colour boxes, then
 * alerts. A name, placement or full change then sets control visibility from the placement and
 * from the paintbar's cloud and shape flags. Compile errors of an unusable paintbar go to the
 * hosting form. A lock guards the shared editItems/editLabels arrays and editItemCount during
 * clearing, creation and layout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using C1.Win.C1SplitContainer;
using C1.Win.C1Ribbon;
using C1.Win.C1Input;
using PRIRONOR.Util;


namespace PRIRONOR.Charting
{
    /// <summary>
    /// Static controls occupy editItems/editLabels below numStaticEditItems; everything from that
    /// index up to editItemCount is dynamic and is rebuilt whenever a paintbar is loaded.
    /// </summary>
    public class Editor_Paintbar : IndEditor
    {
        /// <summary>
        /// Passed as the parameter ID to OnParameterChanged to request a full rebuild instead of a
        /// reaction to one changed parameter.
        /// </summary>
        private const int ID_ALL_PARAMS = 0;
        // The Ind_Paintbar parameters this editor shows or hides: the paintbar's name, its
        // placement and its default shape. Ind_Paintbar has no colour-mode, shape-definition,
        // shape-list or flip-flop parameter, so those IDs match no control.
        private const int ID_PB_NAME = Ind_Paintbar.ID_Paintbar;
        private const int ID_PB_PLACEMENT = Ind_Paintbar.ID_Placement;
        private const int ID_PB_EXTRADATA = Ind_Paintbar.ID_Shape;
        private const int ID_PB_COLORS = -1;
        private const int ID_PB_SHAPEDEF = -1;
        private const int ID_PB_SHAPES = -1;
        private const int ID_PB_FLIPFLOP = -1;
        /// <summary>
        /// Logging thresholds checked with MTLogging.Level: 11 gates start/end traces, 100 gates a
        /// trace for each control created.
        /// </summary>
        private const int LogLevelIndDetail = 11;
        private const int LogLevelIndDebug = 100;

        /// <summary>
        /// Copied from the shape parameter's integer value each time a paintbar is loaded; zero
        /// hides the shape controls in the visibility pass. Starts at 1, so shapes are allowed
        /// until a paintbar has been read.
        /// </summary>
        int ShowShapeParam = 1;

        /// <summary>
        /// Name of the most recently requested paintbar, compared after the await so that a result
        /// for an older request is dropped.
        /// </summary>
        private string lastPBID = null;

        #region Visual Studio Form Generated

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, then lets the base class dispose the control and its
        /// children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // IndEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "IndEditor";
            this.Size = new System.Drawing.Size(255, 150);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion

        public Editor_Paintbar() : base()
        {
            Initialize();
        }

        /// <summary>
        /// Schedules a rebuild about one second later, posted back to the UI thread as a name
        /// change, so the current paintbar's fields are recreated once the editor is in place.
        /// </summary>
        public void InitSpecialPaintbar()
        {
            MTDelayedAction.DelayedAction(1000, () => { UIPost((a) => { OnParameterChanged(ID_PB_NAME); }, null); }, "PaintbarIndicator", default(CancellationToken), false);
        }

        /// <summary>
        /// The setter discards assignments, so the scan layout follows ForPaintbar alone.
        /// </summary>
        public override Boolean ForScan { get { return ForPaintbar; } set { } }

        /// <summary>
        /// Lets the base build its static fields first, so numStaticEditItems and their bounds
        /// exist before the dynamic fields are placed below them.
        /// </summary>
        protected override void CreateFields()
        {
            base.CreateFields();

            OnParameterChanged(ID_ALL_PARAMS);
        }

        /// <summary>
        /// Serializes clearing, creation and layout of dynamic fields, since overlapping calls can
        /// resume after the await in OnParameterChanged.
        /// </summary>
        private object fieldLock = new object();

        /// <summary>
        /// Declared async void, so nothing reaches the caller; the two catch blocks log every
        /// failure through MTError instead. A name change rebuilds the dynamic controls; a name,
        /// placement or full change then recomputes visibility.
        /// </summary>
        protected override async void OnParameterChanged(int ParamID)
        {
            try
            {
                // On a full rebuild the base handler is skipped and non-empty saved colours are
                // kept; otherwise the base reacts to the single change first.
                bool createAllFields = ParamID == ID_ALL_PARAMS;

                // Clears any earlier error display up front; it is set again below if the newly
                // chosen paintbar has errors.
                SetCompileErrors(null, null);

                if (!createAllFields)
                    base.OnParameterChanged(ParamID);

                // These locals are assigned only inside the name branch, so on a placement-only
                // change HideShapeParam and hasCloud keep their false initial values in the
                // visibility pass.
                bool HideShapeParam = false;
                bool FieldCreated = false;
                bool hasCloud = false;
                int li = 0;
                PaintbarBase pb = null;

                try
                {
                    if (ParamID == ID_PB_NAME || createAllFields)
                    {
                        string pbName = ParamValues[ID_PB_NAME].StringValue;
                        // Returns before anything is cleared, so an empty name leaves the current
                        // controls unchanged.
                        if (String.IsNullOrEmpty(pbName))
                            return;

                        Type pbType = null;
                        lastPBID = pbName;

                        PaintbarFileHeader pbDef = Indicator.AvailablePaintbars[pbName];
                        // The class is resolved only for a known definition that is either not
                        // flagged with errors or carries no error text; otherwise pbType stays
                        // null and the error text is shown instead.
                        if (pbDef != null && (pbDef.HasErrors == false || String.IsNullOrWhiteSpace(pbDef.CompileErrors)))
                        {
                            lastPBID = pbName;
                            // Resolution runs off the UI thread so that a slow lookup does not
                            // freeze the editor.
                            pbType = await getPBType(pbName).LogExceptions("Editor_Paintbar.OnParametersChanged");
                            // Another call may have picked a different paintbar meanwhile, or the
                            // editor may have closed; either way this stale result is abandoned
                            // before any control is touched.
                            if (lastPBID != pbName || this.ParentForm == null || IsDisposed)
                                return;
                        }

                        lock (fieldLock)
                        {
                            if (MTLogging.Level(LogLevelIndDetail) && pbDef != null)
                                Debug.WriteLine($"Editor_Paintbar OnParameterChanged NEW PB START: pbDef.Name={pbDef.Name}, ParamValues.Count={ParamValues.Count} editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");

                            // clear out old fields if they exist
                            _clearDynamicFields();

                            FieldCreated = false;

                            if (pbType == null)
                            {
                                // With no definition at all this passes null, which clears the
                                // error display rather than showing a message.
                                SetCompileErrors(pbDef?.CompileErrors, pbName);
                            }
                            else
                            {
                                // A throwaway instance supplies the parameter definitions, default
                                // values and HasDefaultShape used by the layout below.
                                pb = Activator.CreateInstance(pbType) as PaintbarBase;

                                ShowShapeParam = ParamValues[ID_PB_EXTRADATA].IntValue;

                                // The hosting form, when present, shows the paintbar's
                                // description.
                                var host = ParentForm as IndEditorHost;
                                if (host != null)
                                    host.UpdateIndDesc(Indicator.GetDescription(pbType));

                                _createDynamicFields(pb);

                                if (pbDef != null)
                                    hasCloud = pbDef.HasCloud;

                                int vpos = 0, rpos = 0,
                                    boxSpacing = 5,
                                    maxBot = 0;

                                int numLines = 3;

                                // Shape controls are hidden when the paintbar has no default
                                // shape.
                                HideShapeParam = !pb.HasDefaultShape;

                                int labelWidth = 0;

                                // In scan mode numeric labels are right-aligned to a common
                                // column; labelWidth is the widest numeric label, measured with
                                // the font of the first existing label.
                                if (ForScan)
                                {
                                    for (var i = 0; i < editLabels.Length; i++)
                                    {
                                        if (editLabels[i] != null)
                                        {
                                            foreach (var pd in pb.ParamDefinitions)
                                            {
                                                if (IndParamDef.IsNumericParamID(pd.ID))
                                                {
                                                    var t = (pd.Label == null ? "" : pd.Label);
                                                    labelWidth = Math.Max(labelWidth, Convert.ToInt32(t.Measure(editLabels[i].Font).Width));
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }

                                // The dynamic controls start under the lowest static control;
                                // rpos, the rightmost static edge, centres numeric inputs outside
                                // scan mode.
                                for (var i = 0; i < numStaticEditItems; i++)
                                {
                                    if (editItems[i] == null)
                                        continue;
                                    maxBot = Math.Max(editItems[i].Bottom, maxBot);
                                    rpos = Math.Max(rpos, editItems[i].Right);
                                }

                                int boxCount = pb.ParamDefinitions.Where(item => IndParamDef.IsPaintbarColorID(item.ID)).Count();
                                int alertCount = pb.ParamDefinitions.Where(item => IndParamDef.IsAlertID(item.ID)).Count();

                                // Colour boxes per row follow the colour count: 4 colours give 2
                                // per row, 7 or 8 give 4, any other count gives 3.
                                int numRads;
                                switch (boxCount)
                                {
                                    case 4:
                                        numRads = 2;
                                        break;
                                    case 7:
                                    case 8:
                                        numRads = 4;
                                        break;
                                    default:
                                        numRads = 3;
                                        break;
                                }

                                // Alerts go 3 per row, or 4 per row when there are 7 or more.
                                int numAlert = 3;
                                if (alertCount >= 7)
                                    numAlert = 4;

                                vpos = maxBot;

                                int testVpos = 0;
                                // Pass 0 places numeric inputs, pass 1 colour boxes, pass 2
                                // alerts; each pass starts at the bottom of the last control
                                // placed by the previous pass.
                                for (var vi = 0; vi < numLines; vi++)
                                {
                                    testVpos = vpos;
                                    foreach (var pd in pb.ParamDefinitions)
                                    {
                                        int paramID = pd.ID;

                                        bool isBox = IndParamDef.IsPaintbarColorID(paramID);
                                        bool isAlert = IndParamDef.IsAlertID(paramID);
                                        bool isNum = IndParamDef.IsNumericParamID(paramID);


                                        // Definitions without a stored value in this editor get no
                                        // control.
                                        if (ParamValues[paramID] == null)
                                            continue;

                                        int row = 0, col = 0;

                                        // Reset for each definition and zeroed after its first
                                        // control is placed, so only that first control gets the
                                        // extra 5 pixels of gap.
                                        boxSpacing = 5;

                                        switch (vi)
                                        {
                                            case 0:
                                                if (!isNum)
                                                    continue;

                                                // Numeric parameters stack one per row in ID order
                                                // from the numeric start ID.
                                                row = (paramID - IndParamDef.ID_PaintbarParameterStartNumeric) / 1; // always 1 pp
                                                col = 0;
                                                break;

                                            case 1:
                                                if (!isBox)
                                                    continue;

                                                // Reaching here without a full rebuild means a new
                                                // paintbar was chosen, so its own default colours
                                                // replace the stored ones; a full rebuild keeps
                                                // saved colours and fills only the empty ones.
                                                if (ParamValues[paramID].ColorValue.IsEmpty
                                                    || !createAllFields)
                                                {
                                                    ParamValues[paramID].ColorValue = pb.ParamValues[paramID].ColorValue;
                                                }

                                                // Grid position from the offset: with 4 per row,
                                                // offset 5 gives row 5/4 = 1 and column 5 - 4 = 1.
                                                row = (paramID - IndParamDef.ID_Paintbar_Colors_Start) / numRads;
                                                col = (paramID - IndParamDef.ID_Paintbar_Colors_Start - (row * numRads));
                                                break;

                                            case 2:
                                                if (!isAlert)
                                                    continue;

                                                // Same grid rule for alerts: with 4 per row, offset
                                                // 6 gives row 1, column 2.
                                                row = (paramID - IndParamDef.ID_Alert_Start) / numAlert;
                                                col = (paramID - IndParamDef.ID_Alert_Start - (row * numAlert));
                                                break;
                                        }

                                        // Searches the dynamic range for controls whose ParVal tag
                                        // carries this parameter ID; every match is laid out.
                                        for (li = numStaticEditItems; li < editItemCount; li++)
                                        {
                                            if (editItems[li] == null || editItems[li].Tag as ParVal == null || (editItems[li].Tag as ParVal).ID != paramID)
                                                continue;

                                            // Colour boxes other than radio buttons get the
                                            // definition's label and current colour; the ParVal is
                                            // disabled when the label equals a fixed marker
                                            // string.
                                            if (isBox && !(editItems[li] is RadioButton))
                                            {
                                                ((MTColorPicker)editItems[li]).LabelText = pd.Label;
                                                (editItems[li].Tag as ParVal).Disabled = pd.Label == "ABCDEFGHIJKLMNO";
                                                editItems[li].Visible = true;
                                                ((MTColorPicker)editItems[li]).ValueColor = ParamValues[paramID].ColorValue;
                                            }

                                            // Alert buttons use the definition's label as their
                                            // text and both tooltips, with the same marker test
                                            // for disabling.
                                            if (isAlert)
                                            {
                                                editItems[li].Visible = true;
                                                if (editItems[li] is PBAlertButton)
                                                {
                                                    ((PBAlertButton)editItems[li]).LabelText = pd.Label;
                                                    ((PBAlertButton)editItems[li]).MainTooltip = pd.Label;
                                                    ((PBAlertButton)editItems[li]).CheckboxTooltip = pd.Label;
                                                }
                                                (editItems[li].Tag as ParVal).Disabled = pd.Label == "IJKLMNOABCDEFGH";
                                            }

                                            if (isNum)
                                            {
                                                (editItems[li].Tag as ParVal).Disabled = false;
                                                var temp = pd.Label;
                                                // A numeric label is expected to be non-empty and to
                                                // begin with a type letter: 'I' selects an integer
                                                // spinner, any other letter a double; for example
                                                // "IPeriod" is shown as "Period" with integer steps.
                                                var isInt = temp[0] == 'I';

                                                temp = temp.Remove(0, 1); // remove "I" or "D" so typeof(int/double) can be applied
                                                editLabels[li].Text = temp;

                                                if (editItems[li] is C1NumericEdit)
                                                    ResetNumericSpinControl((C1.Win.C1Input.C1NumericEdit)editItems[li], pd, editItems[li].Tag as ParVal, isInt ? typeof(int) : typeof(double));
                                                else if (editItems[li] is C1CheckBox)
                                                {
                                                    var checkBox = editItems[li] as C1CheckBox;
                                                    // Any nonzero stored integer shows as checked.
                                                    checkBox.Checked = (editItems[li].Tag as ParVal).IntValue != 0 ? true : false;
                                                }

                                                if (!createAllFields)
                                                {
                                                    // A newly chosen paintbar resets the spinner to its
                                                    // default clamped to the allowed range; for example
                                                    // default 50 with maximum 40 yields 40.
                                                    if (editItems[li] is C1NumericEdit)
                                                        ((C1TextBox)(C1NumericEdit)editItems[li]).Value = Math.Max(pd.MinValue, Math.Min(pd.MaxValue, pd.DefaultValue.FloatValue));
                                                }


                                                editLabels[li].Visible = true;

                                                // Inputs are sized to fit an eleven-digit sample
                                                // string in their own font.
                                                editItems[li].Width = Convert.ToInt32(("01234567890").Measure(editItems[li].Font).Width);

                                                if (ForScan)
                                                {
                                                    var t = (editLabels[li].Text == null ? "" : editLabels[li].Text);
                                                    var lw = Convert.ToInt32(t.Measure(editLabels[li].Font).Width);

                                                    // Right-aligns each label at labelWidth: with
                                                    // labelWidth 80 and text width 50, the label spans
                                                    // 20 to 80 and the input starts at 80.
                                                    editLabels[li].Width = lw + 10;
                                                    editLabels[li].Left = labelWidth - lw - 10;
                                                    editItems[li].Left = editLabels[li].Right;
                                                }
                                                else
                                                {
                                                    // Places the input halfway across the static area:
                                                    // with rpos 210 it starts at 110, and the label
                                                    // fills 10 to 110.
                                                    editItems[li].Left = 10 + (rpos - 10) / 2;
                                                    editLabels[li].Left = 10;
                                                    editLabels[li].Width = editItems[li].Left - 10;
                                                }

                                                editItems[li].Visible = true;
                                            }

                                            // Top from the pass start, row and gaps: with testVpos
                                            // 100, row 2 and height 20 this is 100 + 44 +
                                            // editControlVSpacing + boxSpacing.
                                            editItems[li].Top = testVpos + (row * (editItems[li].Height + 2)) + editControlVSpacing + boxSpacing;

                                            // Boxes and alerts take their left edge from the
                                            // column times their own width; numeric inputs keep
                                            // the left edge set above, and their label follows
                                            // them down.
                                            if (!isNum)
                                                editItems[li].Left = editLeftMargin + (col * editItems[li].Width) + editControlHSpacing;
                                            else
                                                editLabels[li].Top = editItems[li].Top;

                                            boxSpacing = 0;

                                            // Ends as the bottom of the last control placed, which
                                            // becomes the next pass's starting line.
                                            vpos = editItems[li].Bottom;
                                        }

                                    }
                                }
                            }

                            if (MTLogging.Level(LogLevelIndDetail) && pbDef != null)
                                Debug.WriteLine($"Editor_Paintbar OnParameterChanged NEW PB end: pbDef.Name={pbDef.Name}, ParamValues.Count={ParamValues.Count} editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");
                        }
                        // Resize and theme the UC
                        ResizeCanvas();
                        // Resizing and notifying run after the lock is released; re-theming gives
                        // the newly created controls the ribbon form's theme.
                        OnNeededSizeChanged();
                        var ribbonForm = MTRibbonForm.FindMTRibbonFormParent(this);
                        if (ribbonForm != null)
                        {
                            ribbonForm.SetTheme(this, false);
                        }
                    }

                    // Now set visibilities of the appropriate controls
                    if (ParamID == ID_PB_NAME || ParamID == ID_PB_PLACEMENT || createAllFields)
                    {
                        FieldCreated = false;

                        // Only candle-colour, band and above/below-candle placements show colour
                        // choices; any other placement hides radio buttons and the colour and
                        // shape controls.
                        PaintbarBase.PBPlacement placement = (PaintbarBase.PBPlacement)ParamValues[ID_PB_PLACEMENT].IntValue;
                        bool showColors = false;
                        switch (placement)
                        {
                            case PaintbarBase.PBPlacement.CandleColor:
                            case PaintbarBase.PBPlacement.BandTop:
                            case PaintbarBase.PBPlacement.BandMiddle:
                            case PaintbarBase.PBPlacement.BandBottom:
                            case PaintbarBase.PBPlacement.AboveCandle:
                            case PaintbarBase.PBPlacement.BelowCandle:
                                showColors = true;
                                break;
                        }

                        // Walks the whole array, static and dynamic slots alike, skipping empty
                        // ones.
                        for (var i = 0; i < editItems.Length; i++)
                        {
                            if (editItems[i] == null)
                                continue;

                            if (editItems[i] is RadioButton)
                            {
                                editItems[i].Visible = showColors;
                            }
                            else if (editItems[i].Tag is ParVal)
                            {
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_COLORS)
                                {
                                    editItems[i].Visible = showColors && !hasCloud;
                                    editLabels[i].Visible = showColors && !hasCloud;
                                }
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_PLACEMENT)
                                {
                                    editItems[i].Visible = !hasCloud;
                                    editLabels[i].Visible = !hasCloud;
                                }
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_EXTRADATA)
                                {
                                    // Shape controls need colours shown, a nonzero shape value, a
                                    // default shape on the paintbar and no cloud.
                                    editItems[i].Visible = showColors && ShowShapeParam != 0 && !HideShapeParam && !hasCloud;
                                    editLabels[i].Visible = showColors && ShowShapeParam != 0 && !HideShapeParam && !hasCloud;
                                }
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_SHAPEDEF)
                                {
                                    editItems[i].Visible = showColors && ShowShapeParam != 0 && !hasCloud;
                                }
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_SHAPES)
                                {
                                    editItems[i].Visible = showColors && !hasCloud;
                                }
                                if ((editItems[i].Tag as ParVal).ID == ID_PB_FLIPFLOP)
                                {
                                    editItems[i].Visible = !hasCloud;
                                    editLabels[i].Visible = !hasCloud;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure with the paintbar name, counts and li, the index of the
                    // control being placed when it failed.
                    var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"PB.Name={pb?.Name}, PB.ParamValues.Count={pb?.ParamValues?.Count} ParamValues.Count={ParamValues.Count} editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems} itemInde{li}");
                    MTError.AddError(errObj);
                }
                finally
                {
                    if (FieldCreated == true)
                    {
                        lock (fieldLock)
                            _clearDynamicFields();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the inner block, such as failures in the base handler
                // or the error display, since an async void method has no caller to receive them.
                var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(errObj);
            }
        }

        /// <summary>
        /// Removes dynamic controls from the top index down to numStaticEditItems, disposing and
        /// nulling each label and input, then shrinks editItemCount so static controls are all that
        /// remain; with no dynamic controls the loop does nothing. Layout is suspended throughout
        /// and resumed even on failure.
        /// </summary>
        protected void _clearDynamicFields()
        {
            SuspendLayout();
            if (MTLogging.Level(LogLevelIndDetail))
                Debug.WriteLine($"Editor_Paintbar._clearDynamicFields START: editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");
            try
            {
                for (var i = editItemCount - 1; i >= numStaticEditItems; i--)
                {
                    if (editLabels[i] != null)
                    {
                        Controls.Remove(editLabels[i]);
                        editLabels[i].Dispose();
                        editLabels[i] = null;
                    }
                    if (editItems[i] != null)
                    {
                        Controls.Remove(editItems[i]);
                        editItems[i].Dispose();
                        editItems[i] = null;
                    }
                }
                editItemCount = numStaticEditItems;
            }
            finally
            {
                if (MTLogging.Level(LogLevelIndDetail))
                    Debug.WriteLine($"Editor_Paintbar._clearDynamicFields  end: editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");
                ResumeLayout();
            }
        }

        /// <summary>
        /// Returns without change when the paintbar or the editor's parameter lists are missing.
        /// </summary>
        protected void _createDynamicFields(PaintbarBase PB)
        {
            if (PB == null || Params == null || ParamValues == null)
                return;

            SuspendLayout();
            try
            {
                if (MTLogging.Level(LogLevelIndDetail))
                    Debug.WriteLine($"Editor_Paintbar CreateFields START: PB.Name={PB.Name}, PB.ParamValues.Count={PB.ParamValues.Count} ParamValues.Count={ParamValues.Count}");

                Control fld = null;
                Label lbl = null;

                foreach (var par in Params)
                {
                    // Only visible parameters in the paintbar's dynamic ID range that this
                    // paintbar defines get a control.
                    if (par.HideParam || !IndParamDef.IsPBDynamicParamID(par.ID))
                        continue;

                    var pd = PB.ParamDefinitions[par.ID];
                    if (pd == null)
                        continue;

                    if (MTLogging.Level(LogLevelIndDebug))
                        Debug.WriteLine($"IndEditor CreateFields Creating: {par.ID}, {par.ParamType}");

                    switch (par.AvailableOnChart)
                    {
                        case IndicatorShowType.OnlyOnMain:
                        case IndicatorShowType.OnlyOnSeparate:
                            // Main-only and separate-only parameters are kept only when the edited
                            // chart matches; other show types always pass.
                            if (!(ParamValues.OnChart == par.AvailableOnChart))     // see if it's the right chart
                                continue;
                            break;
                    }

                    fld = null;
                    lbl = null;

                    ParVal pBase = ParamValues[par.ID];

                    switch (par.ParamType)
                    {
                        case IndParamTypes.FloatSpin:
                            // A float parameter that the paintbar defines as a check box becomes a
                            // 20-pixel check box instead of a spinner.
                            if (pd.ParamType == IndParamTypes.CheckBox)
                            {
                                fld = MakeCheckBox(par, pBase);
                                fld.Size = new System.Drawing.Size(20, editControlHeight);
                            }
                            else
                            {
                                fld = MakeFloatSpinControl(par, pBase, null);
                                fld.Size = new System.Drawing.Size(fld.MeasureString(par.MinControlWidth, fld.Width), editControlHeight);
                            }
                            lbl = MakeLabel(par.Label);
                            lbl.AutoSize = false;
                            break;
                        case IndParamTypes.IntegerSpin:
                            lbl = MakeLabel(par.Label);
                            lbl.AutoSize = false;
                            fld = MakeIntegerSpinControl(par, pBase);
                            fld.Size = new System.Drawing.Size(fld.MeasureString(par.MinControlWidth, fld.Width), editControlHeight);
                            break;
                        case IndParamTypes.Color:
                            // Colour controls are sized from a five-character sample; colours and
                            // alerts get no label, leaving a null entry in editLabels.
                            par.MinControlWidth = "ABCDE";
                            fld = MakeColorControl(par, pBase, false, false, true);
                            break;
                        case IndParamTypes.PaintBarAlert:
                            fld = MakePaintbarAlert(par, pBase);
                            fld.Size = new System.Drawing.Size(fld.MeasureString(par.MinControlWidth, fld.Width), fld.Height);
                            fld.Name = "PBAlert";
                            break;
                    }

                    // Parameter types with no case here produce no control and take no slot;
                    // created controls are appended at editItemCount in Params order.
                    if (fld != null)
                    {
                        editLabels[editItemCount] = lbl;
                        editItems[editItemCount] = fld;
                        editItemCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"Editor_Paintbar - CREATE: PB.Name={PB.Name}, PB.ParamValues.Count={PB.ParamValues.Count} ParamValues.Count={ParamValues.Count} editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");
                MTError.AddError(errObj);
            }
            finally
            {
                if (MTLogging.Level(LogLevelIndDetail))
                    Debug.WriteLine($"Editor_Paintbar CreateFields END: PB.Name={PB.Name}, PB.ParamValues.Count={PB.ParamValues.Count} ParamValues.Count={ParamValues.Count} editItemCount={editItemCount}  numStaticEditItems={numStaticEditItems}");
                ResumeLayout();
            }
        }

        /// <summary>
        /// Looks the class up on a thread-pool task; lookup exceptions are logged inside the task
        /// and yield null, as does a paintbar with no resolvable class.
        /// </summary>
        protected async Task<Type> getPBType(string sID)
        {
            Type pbType = null;

            var xxx= Task.Factory.StartNew(() =>
            {
                string err;
                try
                {
                    pbType = Indicator.AvailablePaintbars.GetClassType(sID, out err);
                }
                catch (Exception ex)
                {
                    var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(errObj);
                }
            });
            // The captured pbType is read only after the task finishes; ConfigureAwait(false) lets
            // the rest of this method run off the UI thread.
            await xxx.LogExceptions("Edit_Paintbar.GetPBType").ConfigureAwait(false);

            return pbType;
        }

        string compileErrors = null;
        /// <summary>
        /// Stores the errors and updates the host: null or whitespace clears its message and hides
        /// its errors button; otherwise a header is built, e.g. ID "PB1" with short name "Trend"
        /// gives Compile Errors in Paintbar ID: PB1, "Trend" followed by a new line and the errors.
        /// </summary>
        private void SetCompileErrors(string value, string paintbarID = null)
        {
            compileErrors = value;
            var host = ParentForm as IndEditorHost;
            if (host != null)
            {
                if (String.IsNullOrWhiteSpace(compileErrors))
                {
                    host.PBCompileErrors = null;
                    if (host.ShowErrorsButton != null)
                        host.ShowErrorsButton.Visible = false;
                }
                else
                {
                    // The short name comes from the paintbar list, so a non-empty error text needs
                    // paintbarID to be a known paintbar.
                    host.PBCompileErrors = "Compile Errors in Paintbar ID: " + paintbarID + @", """
                        + Indicator.AvailablePaintbars[paintbarID].ShortName + "\"\r\n" + compileErrors;
                    if (host.ShowErrorsButton != null)
                        host.ShowErrorsButton.Visible = true;
                }
            }
        }
    }
}
