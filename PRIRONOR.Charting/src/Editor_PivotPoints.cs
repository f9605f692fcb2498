/*
 * Lays out the pivot-points editor by building controls for the indicator's parameters, sorting
 * them into groups and placing them by hand. Common parameters fill a top row. Next come the
 * period label and combo, with the show-lines, show-labels and pivot-settings check boxes to their
 * right. Pivot levels then form a grid of columns, each holding a check box, a colour picker and a
 * second check box, with horizontal rules between rows. Each column's first check box enables or
 * disables its picker and second box, once when built and again on every mouse click.
 */
namespace PRIRONOR.Charting
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System;
    using System.Linq;
    using System.Drawing;

    using PRIRONOR.Shared;
    using PRIRONOR.Util;
    using System.Diagnostics;

    public partial class Editor_PivotPoints : BaseIndEditor
    {
        public Editor_PivotPoints()
        {
            this.InitializeComponent();

            this.Initialize();
        }

        /// <summary>
        /// Parameter IDs used to look up Params and ParamValues. The period and three check-box IDs
        /// get hand-placed controls and are skipped by the general loop.
        /// </summary>
        const int ID_NUMLEVELSPIVOTS = 100005;
        const int ID_PERIODINDEX = 100010;
        const int ID_SHOWPIVOTLINES = 100011;
        const int ID_SHOWPIVOTLABELS = 100012;
        const int ID_PIVOTSETTINGS = 100013;

        /// <summary>
        /// checkBoxes holds two entries per pivot level in order: the enabling box at i*2 and the
        /// second box at i*2+1. colorPickers holds one per level, so index i in colorPickers pairs
        /// with those two.
        /// </summary>
        List<Control> checkBoxes = new List<Control>();
        List<Control> colorPickers = new List<Control>();
        /// <summary>
        /// Filled during layout with each level's enabling box, so a box's position in this list is
        /// the pivot index passed to EnablePivot.
        /// </summary>
        List<CheckBox> CheckBoxValueEnabled = new List<CheckBox>();
        protected override void CreateFields()
        {
            // Nothing is built until both parameter definitions and values are present.
            if (this.Params == null || this.ParamValues == null) return;

            this.SuspendLayout();
            try
            {
                /*
                 * Periods             [   ]  ,  ,   
                 * 
                 *  P [x] ==R== ==== R1 [x]  ==== R2 [x]  ==== R3 [x]
                 *  
                 *    ==S== ==== S1 [x]  ==== S2 [x]  ==== S3 [x]
                 *  
                 * S [ ] -----------------------
                 * 
                 * R [x] -----------------------
                 * 
                 * SM [x] ----------------------
                 * 
                 * RM [x] ----------------------
                 */

                Control[] indControls = new Control[this.Params.Count];
                List<Control> otherControls = new List<Control>();

                Control theControl = null;
                int maxWidth = 0;
                int indControlsIndex = 0;

                int ControlTop = 3;
                int ControlLeft = 3;
                int ControlHeight = 20;
                int ControlVSpace = 2;
                int ControlHSpace = 2;

                int currentTop = ControlTop;
                int currentLeft = ControlLeft;
                int currentMaxHeight = 0;

                IndParamDef periodDef = this.Params[ID_PERIODINDEX];
                Control labelPeriod = null;
                Control comboPeriod = null;
                if (periodDef != null && !periodDef.HideParam)
                {
                    labelPeriod = this.MakeLabel(periodDef.Label);
                    comboPeriod = this.MakeComboBox(periodDef, this.ParamValues[periodDef.ID]);
                    // The period combo takes the width MeasureCMB returns, at the standard
                    // 20-pixel row height.
                    comboPeriod.Size = new Size(this.MeasureCMB(comboPeriod as C1.Win.C1List.C1Combo, periodDef), ControlHeight);
                }


                IndParamDef showLinesDef = this.Params[ID_SHOWPIVOTLINES];
                Control showLines = null;

                IndParamDef showLabelsDef = this.Params[ID_SHOWPIVOTLABELS];
                Control showLabels = null;

                IndParamDef colorsDef = this.Params[ID_PIVOTSETTINGS];
                Control colorsForPanel = null;

                if (showLinesDef != null && !showLinesDef.HideParam)
                {
                    showLines = this.MakeCheckBox(showLinesDef, this.ParamValues[showLinesDef.ID]);
                }
                if (showLabelsDef != null && !showLabelsDef.HideParam)
                {
                    showLabels = this.MakeCheckBox(showLabelsDef, this.ParamValues[showLabelsDef.ID]);
                }
                if (colorsDef != null && !colorsDef.HideParam)
                {
                    colorsForPanel = this.MakeCheckBox(colorsDef, this.ParamValues[colorsDef.ID]);
                }


                foreach (IndParamDef param in this.Params)
                {
                    switch (param.AvailableOnChart)
                    {
                        case IndicatorShowType.OnlyOnMain:
                        case IndicatorShowType.OnMain:
                            // A parameter limited to a main-chart show type is skipped unless the
                            // current values are on that same type. Every other show type passes.
                            if (this.ParamValues.OnChart != param.AvailableOnChart)
                            {
                                continue;
                            }
                            else break;
                        default:
                            break;
                    }

                    // A hidden check box still gets a control, which is kept in checkBoxes and
                    // made invisible, so it keeps its place in the i*2 pairing. Hidden parameters
                    // of other types get no control.
                    if (param.HideParam && param.ParamType != IndParamTypes.CheckBox)
                    {
                        continue;
                    }
                    if (param.ID == ID_SHOWPIVOTLINES)
                    {
                        continue;
                    }
                    if (param.ID == ID_PERIODINDEX)
                    {
                        continue;
                    }
                    theControl = null;

                    switch (param.ParamType)
                    {
                        case IndParamTypes.CheckBox:
                            if (param.ID == ID_SHOWPIVOTLINES)
                                continue;
                            else if (param.ID == ID_SHOWPIVOTLABELS)
                                continue;
                            else if (param.ID == ID_PIVOTSETTINGS)
                                continue;
                            else
                            {
                                theControl = this.MakeCheckBox(param, this.ParamValues[param.ID]);
                                theControl.Size = new Size(theControl.MeasureString(param.MinControlWidth, theControl.Width), ControlHeight);

                                // Only non-common check boxes enter checkBoxes, so common ones
                                // never shift the pairing used by the grid.
                                if (!IndParamDef.IsCommonID(param.ID)) this.checkBoxes.Add(theControl);
                                if (param.HideParam) theControl.Visible = false;
                            }
                            break;
                        case IndParamTypes.Color:
                            // Colour parameters get a fixed minimum-width text. Plain Color
                            // controls are not added to colorPickers, so they never form pivot
                            // columns.
                            param.MinControlWidth = "ABCDE";
                            theControl = this.MakeColorControl(param, this.ParamValues[param.ID], false, false, doTransparency: true);
                            break;
                        case IndParamTypes.ColorShading:
                            param.MinControlWidth = "ABCDE";
                            theControl = this.MakeColorShadingControl(param, this.ParamValues[param.ID], false);
                            this.colorPickers.Add(theControl);
                            break;
                        case IndParamTypes.ColorStyleThickness:
                            param.MinControlWidth = "ABCDE";
                            theControl = this.MakeColorControl(param, this.ParamValues[param.ID], true, true, doTransparency: false);
                            this.colorPickers.Add(theControl);
                            break;
                        default:
                            break;
                    }
                    if (theControl is Control)
                    {
                        // Common parameters go to the top row. All others are stored in
                        // indControls in creation order, and the pivot loop reads them back by
                        // level index.
                        if (IndParamDef.IsCommonID(param.ID)
                            && param.ID != ID_SHOWPIVOTLINES
                            && param.ID != ID_SHOWPIVOTLABELS
                            && param.ID != ID_PIVOTSETTINGS)
                        {
                            otherControls.Add(theControl);
                            if (param.HideParam) theControl.Visible = false;
                        }
                        else
                        {
                            indControls[indControlsIndex] = theControl;
                            if (param.HideParam) theControl.Visible = false;
                            indControlsIndex++;
                        }
                    }
                }

                // Layout is resumed with a pass before positioning begins, then suspended again.
                // The finally block ends whichever suspension is still open.
                this.ResumeLayout(true);

                this.SuspendLayout();
                if (otherControls.Count > 0)
                {
                    foreach (Control ctrl in otherControls)
                    {
                        // Visible controls run left to right and the row height is the tallest of
                        // them. Hidden ones take no space and are moved above the visible area.
                        if (ctrl.Visible)
                        {
                            ctrl.Location = new Point(currentLeft, currentTop);
                            currentLeft += ctrl.Width + ControlHSpace;
                            currentMaxHeight = Math.Max(currentMaxHeight, ctrl.Height);
                        }
                        else ctrl.Top = -100;
                    }
                    currentTop += ControlVSpace + currentMaxHeight;
                }

                if (periodDef != null && labelPeriod != null)
                {
                    (labelPeriod as Label).TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                    labelPeriod.Padding = new Padding(0, 0, 0, 1);
                    // The label is right-aligned and centred vertically on the combo. For example,
                    // a 20-pixel combo and a 13-pixel label give an offset of 3 by integer
                    // division.
                    labelPeriod.Location = new Point(ControlLeft, currentTop + (comboPeriod.Height - labelPeriod.Height) / 2);
                    comboPeriod.Location = new Point(ControlLeft + labelPeriod.Width + ControlHSpace, currentTop);
                }

                if (showLines != null && comboPeriod != null)
                {
                    // The box sits 20 pixels right of the combo, centred on it. The row advances
                    // only when both exist, so without a combo the next section starts on the same
                    // line.
                    showLines.Location = new Point(comboPeriod.Left + comboPeriod.Width + 20, currentTop + comboPeriod.Height / 2 - showLines.Height / 2);
                    currentTop += ControlVSpace + comboPeriod.Height;
                }
                if (showLabels != null && showLines != null)
                {
                    // Show-labels and then the pivot-settings box chain rightward 20 pixels apart,
                    // each only when the control before it exists.
                    showLabels.Location = new Point(showLines.Right + 20, showLines.Top);
                }
                if (colorsForPanel != null && showLabels != null)
                {
                    colorsForPanel.Location = new Point(showLabels.Right + 20, showLabels.Top);
                }

                // Columns per row are capped by both the configured level count and the number of
                // pickers built.
                int pivotsToShow = Math.Min(this.colorPickers.Count, this.ParamValues[ID_NUMLEVELSPIVOTS].IntValue);
                int padding = 0;
                if (this.checkBoxes.Count >= 2)
                {
                    // Column width comes from checkBoxes[1], the second box of the first level.
                    padding = this.checkBoxes[1].Width;// yes, second checkbox
                }
                // currLeft1 is the width of a full row; for 3 columns of 60 pixels it is 3 + 180 +
                // 4 = 187. The spare width maxWidth minus currLeft1 is split into pivotsToShow + 1
                // gaps and added only when positive. maxWidth still holds 0 at this point.
                int currLeft1 = ControlLeft + padding * pivotsToShow + ControlHSpace * (pivotsToShow - 1);
                int paddingBetweenVertControls = (maxWidth - currLeft1) / (pivotsToShow + 1);
                if (paddingBetweenVertControls > 0)
                {
                    padding += paddingBetweenVertControls;
                    ControlLeft += paddingBetweenVertControls;
                }
                int heightOfSecondLineOfControlPivots = 0;
                int k = 0;
                for (int i = 0; i < colorPickers.Count; i++)
                {
                    // A new row starts at i == pivotsToShow and at i == 2*pivotsToShow - 1, with a
                    // rule and k reset to 1. With 3 columns, level 0 uses column 0 and levels 1–2
                    // use columns 1–2. Levels 3–4 fill columns 1–2 of the second row, and level 5
                    // starts a third row.
                    if (i > 0 && (i == pivotsToShow || i == pivotsToShow * 2 - 1))
                    {
                        k = 1;
                        currentTop += heightOfSecondLineOfControlPivots;
                        int stdPadding = ControlVSpace + 10;
                        // The rule spans pivotsToShow column pitches minus the last gap and sits
                        // in the middle of a 12-pixel band.
                        Label label = this.MakeHLine((padding + ControlHSpace) * (pivotsToShow) - ControlHSpace, ControlLeft, currentTop + (stdPadding / 2));
                        Controls.Add(label);
                        currentTop += stdPadding;
                    }

                    CheckBoxValueEnabled.Add(checkBoxes[i * 2] as CheckBox);
                    // The enabling box's current state decides whether its picker and second box
                    // start enabled.
                    EnablePivot(i, (checkBoxes[i * 2] as CheckBox).Checked);
                    checkBoxes[i * 2].MouseClick += CheckBoxValueEnabled_MouseClick;

                    // Each column stacks the enabling box, the picker directly below it and the
                    // second box below the picker, all at the same left edge.
                    checkBoxes[i * 2].Location = new Point(ControlLeft + (padding + ControlHSpace) * k, currentTop);
                    colorPickers[i].Location = new Point(ControlLeft + (padding + ControlHSpace) * k, currentTop + checkBoxes[i * 2].Height);
                    checkBoxes[i * 2 + 1].Location = new Point(ControlLeft + (padding + ControlHSpace) * k, colorPickers[i].Top + colorPickers[i].Height);

                    maxWidth = Math.Max(maxWidth, indControls[i].Left + indControls[i].Width);
                    // Tallest column so far, measured from the current row top. It is added to
                    // currentTop when the next row starts and after the loop.
                    heightOfSecondLineOfControlPivots = Math.Max(heightOfSecondLineOfControlPivots, checkBoxes[i * 2 + 1].Top + checkBoxes[i * 2 + 1].Height - currentTop);
                    k++;
                    // k wraps to 1, not 0, so column 0 is used only by the first level.
                    if (k >= pivotsToShow) k = 1;
                }
                currentTop += ControlVSpace + heightOfSecondLineOfControlPivots;
            }
            catch (Exception ee)
            {
                // A failure is logged as a high-severity error, and the editor keeps whatever
                // controls were already created.
                MTErrorObj eo = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee, "Editor_PivotPoints - create");
                MTError.AddError(eo);
            }
            finally
            {
                this.ResumeLayout(false);
                this.PerformLayout();
            }
        }

        private void CheckBoxValueEnabled_MouseClick(object sender, MouseEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null) return;

            // The position in CheckBoxValueEnabled is the pivot index. Clicks on boxes not in the
            // list are ignored.
            int i = CheckBoxValueEnabled.FindIndex(CB => CB == cb);
            if (i < 0) return;
            // A CheckBox toggles Checked during its click before MouseClick is raised, so this
            // applies the new state.
            EnablePivot(i, cb.Checked);
        }

        private void EnablePivot(int index, bool value)
        {
            Trace.WriteLine("COLOR ENAB " + index.ToString() + " " + value);
            // Shading pickers stay enabled and switch ValueChecked instead. Any other picker is
            // disabled outright.
            if (!(colorPickers[index] is MTColorShadingPicker)) colorPickers[index].Enabled = value;
            else
            {
                ((MTColorShadingPicker)colorPickers[index]).Enabled = true;
                ((MTColorShadingPicker)colorPickers[index]).ValueChecked = value;
            }
            // The level's second check box follows the same enabled state.
            checkBoxes[index * 2 + 1].Enabled = value;
        }
    }

    public partial class Editor_PivotPoints // IDisposable
    {
        #region public void Dispose()
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Create Panel

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Editor_PivotPoints
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Editor_PivotPoints";
            this.Size = new System.Drawing.Size(255, 150);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
