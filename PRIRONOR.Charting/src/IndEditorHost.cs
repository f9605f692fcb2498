/*
 * Shows a parameter editor for one indicator in a popup form, usually hosted inside a
 * ToolStripDropDown that OpenDropDown builds, sizes and places. The editor control is created by
 * reflection from a type derived from BaseIndEditor. The host keeps its own parameter values, and
 * unless updates are real-time the editor works on deep clones that Apply copies back before it
 * raises ParameterChanged. Editor_NeededSizeChanged fits the form, its drop-down item and the
 * drop-down to the editor plus caption, button row and sidebar. Closing can start from the form or
 * from the drop-down, and two flags make each side close the other once before the controls are
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// A borderless form that wraps one BaseIndEditor with a caption row, an optional button row at
    /// the bottom and an optional sidebar of action buttons on the left; callers read DialogResult,
    /// SidebarButtonClicked and SetAsDefaultSelected, or listen to ParameterChanged.
    /// </summary>
    public class IndEditorHost : MTRibbonForm, IHelpContext
    {
        /// <summary>
        /// Created in the constructor and docked into panelFull; OnFormClosed removes, disposes and
        /// nulls it, so members that reach through it only work while the form is open.
        /// </summary>
        public BaseIndEditor Editor;
        /// <summary>
        /// The host's own definitions; outside real-time mode the editor only ever gets deep clones
        /// of this collection.
        /// </summary>
        private IndParamCollection _params;
        /// <summary>
        /// The committed values; IsDirty compares them with the editor's working copy, and Apply
        /// replaces them with a clone of that copy.
        /// </summary>
        private IndParamValueCollection _paramValues;

        private C1.Win.C1Input.C1Button btOK;
        private C1.Win.C1Input.C1Button btCancel;
        private C1.Win.C1Input.C1Button btApply;
        private System.Windows.Forms.Panel panelCaption;
        private System.Windows.Forms.Panel panelControl;
        private System.Windows.Forms.Panel panelFull;
        private System.Windows.Forms.Label labelCaption;
        private C1.Win.C1Input.C1Button btSetAsDefault;
        protected System.Windows.Forms.Panel panelSidebar;
        private C1.Win.C1SuperTooltip.C1SuperTooltip c1SuperTooltip1;
        private MTHelpPopup IndDescIcon;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Seeds AutoClose for every new host; the Indicator overload of OpenDropDown also uses it
        /// to decide whether a paintbar or scan editor gets an Apply button.
        /// </summary>
        public static bool DefaultPopupAutoClose { get; set; } = true;

        /// <summary>
        /// Top of the next sidebar button; CreateSidebarButton adds the button height plus 3 each
        /// time, so buttons land at 16, 42, 68 and so on.
        /// </summary>
        private int sidebarNextYLocation = 16;

        /// <summary>
        /// Bit flags for which buttons the host shows; Default (0) leaves the choice to
        /// Editor_NeededSizeChanged, which then reads RealTimeUpdates and AutoClose.
        /// </summary>
        [Flags]
        public enum DialogButtons
        {
            Default = 0,

            /// <summary>
            /// Hides the whole bottom button row when it is the only value.
            /// </summary>
            None = 1,
            OK = 2,
            Cancel = 4,
            Apply = 8,
            SetDefault = 16,

            Copy = 32,
            Delete = 64,
            Mirror = 128,

            AlertAdd = 256,
            AlertEdit = 512,
            AlertDelete = 1024,

            ConvertToFibRetracements = 2048,
            ConvertToFibFans = 4096,
            ConvertToLine = 8192,

            PaintbarEdit = 16384,
            ShowError = 32768,

            PaintbarAddIndicators = 65536,

            /// <summary>
            /// The sum of every flag from Copy (32) through PaintbarAddIndicators (65536), which is
            /// 131072 - 32; InitSidebar shows the sidebar only when Buttons shares a bit with it.
            /// </summary>
            SidebarButtons = 131040,
            // Kinds the program's files name that no member above covers.
            PrevNext = 131072,
            // Other spellings used by the program's files (aliases).
            CloseSelect = OK,
            OkCancel = OK | Cancel,
            EditAlert = AlertEdit,
        }

        /// <summary>
        /// Stays None until a sidebar button other than ShowError is pressed; that press stores the
        /// button's flag here and then closes through OK, so callers read it after the form closes.
        /// </summary>
        public IndEditorHost.DialogButtons SidebarButtonClicked = IndEditorHost.DialogButtons.None;

        /// <summary>
        /// Text that the ShowError sidebar button hands to Indicator.ShowTempFile.
        /// </summary>
        public String PBCompileErrors = null;
        /// <summary>
        /// Set by InitSidebar to the ShowError button, which starts hidden, so other code can show
        /// it once there are errors.
        /// </summary>
        public C1.Win.C1Input.C1Button ShowErrorsButton = null;

        /// <summary>
        /// True while a combo box inside the editor has its list open; tsdd_Closing and
        /// ProcessDialogKey check it so clicks and Escape or Enter keys meant for that list do not
        /// close or commit the editor.
        /// </summary>
        private Boolean InCMBDropdown = false;
        private object cmbDropdownControl = null;

        /// <summary>
        /// Set when the form's close started first and then closed the drop-down; tsdd_Closed reads
        /// it and skips closing the form a second time.
        /// </summary>
        private Boolean HostInitiatedClose = false;
        /// <summary>
        /// Set when the drop-down closed on its own; tsddHost_FormClosed then leaves the drop-down
        /// alone and disposes the child controls.
        /// </summary>
        private Boolean TSDDtInitiatedClose = false;

        private Boolean _autoClose = true;
        /// <summary>
        /// Starts as Cancel, so a drop-down that closes by itself discards the edits unless a
        /// caller changes this to OK.
        /// </summary>
        private DialogResult _resultOnClose = DialogResult.Cancel;

        /// <summary>
        /// Captured on the constructing thread; every UIPost and UISend call runs its code through
        /// this context.
        /// </summary>
        private SynchronizationContext _syncContext = null;
        private TaskScheduler _uiTaskScheduler = null;

        /// <summary>
        /// Backing field of the tsdd property, which also copies AutoClose onto the drop-down it is
        /// given.
        /// </summary>
        public ToolStripDropDown _tsdd = null;

        /// <summary>
        /// The drop-down item that wraps this form; tsdd_Closed disposes it and sets it to null.
        /// </summary>
        public ToolStripControlHost tsch = null;

        /// <summary>
        /// Supplies the theme and the font, and gets focus back when an editor combo box closes.
        /// </summary>
        public Control DropDownParent = null;

        private Boolean allowTooltip = false;

        /// <summary>
        /// Builds the form and its editor; the second constructor and OpenDropDown finish the
        /// setup, so this one alone leaves Buttons at Default and Hosted false.
        /// </summary>
        public IndEditorHost(Control dropdownParent, System.Type editorType)
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost INIT START"));

            // The designer setup of the C1 controls runs under the shared lock when one is in use,
            // and the finally block releases it even if InitializeComponent throws.
            Boolean useC1Lock = MTManagedWindow.UseC1Lock;
            if (useC1Lock) System.Threading.Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
            }
            finally
            {
                if (useC1Lock) System.Threading.Monitor.Exit(MTManagedWindow.C1Lock);
            }

            SuspendLayout();
            DropDownParent = dropdownParent;

            if (DropDownParent is MTRibbonForm)
            {
                VisualStyleOrTheme = (DropDownParent as MTRibbonForm).VisualStyleOrTheme;
            }

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost INIT END"));

            // The tsdd property is still null here, so this only sets the field; OpenDropDown
            // later hands the value to the drop-down through the tsdd setter.
            AutoClose = IndEditorHost.DefaultPopupAutoClose;

            // The button row stays hidden until Editor_NeededSizeChanged works out which buttons
            // apply.
            panelControl.Visible = false;

            _syncContext = SynchronizationContext.Current;

            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            panelFull.BorderStyle = BorderStyle.Fixed3D;

            // The theme is already set when the editor is created, so OnVisualThemeChanged hands
            // the editor the parent's theme; OpenDropDown checks beforehand that the type derives
            // from BaseIndEditor.
            Editor = Activator.CreateInstance(editorType) as BaseIndEditor;
            Editor.OnVisualThemeChanged(VisualStyleOrTheme);
            panelFull.Controls.Add(Editor);
            Editor.BringToFront();
            Editor.Dock = DockStyle.Fill;
            Editor.Name = "Editor";
            // Parameter edits either go straight to listeners or only update the Apply button, and
            // size requests resize the whole host.
            Editor.ParameterChanged += Editor_ParameterChanged;
            Editor.NeededSizeChanged += Editor_NeededSizeChanged;

            FormBorderStyle = FormBorderStyle.FixedSingle;

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost CONSTRUCTOR END"));

            ResumeLayout(false);
        }

        /// <summary>
        /// Once the form is placed in a container, it gives that container the editor's type name
        /// when the name contains "Annotation" and the form's own name otherwise, and in both cases
        /// takes IndicatorName as its help context.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (this.Parent != null)
            {
                String n = Editor.GetType().Name;
                if (n.Contains("Annotation"))
                {
                    this.Parent.Name = n;
                    this.HelpCustomContext = this.IndicatorName;
                }
                else
                {
                    this.Parent.Name = this.Name;
                    this.HelpCustomContext = this.IndicatorName;
                }
            }
        }

        /// <summary>
        /// Hosted and Buttons must be set before InitSidebar because it reads Buttons; the location
        /// and direction are kept for placing a form that is not hosted.
        /// </summary>
        public IndEditorHost(Control dropdownParent, Point location, ToolStripDropDownDirection direction,
            Type editorType, IndEditorHost.DialogButtons buttons = DialogButtons.Default, Boolean hosted = false) : this(dropdownParent, editorType)
        {
            this.Hosted = hosted;
            this.Buttons = buttons;
            InitSidebar();

            passedDirection = direction;
            passedLocation = location;
            if (Hosted)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.panelFull.BorderStyle = BorderStyle.Fixed3D;
            }

            if (MTLogging.Level(100)) Debug.WriteLine(String.Format("IndEditorHost CONSTRUCTOR END 2"));
        }

        /// <summary>
        /// Fills in the arguments from an Indicator and adds paintbar buttons for paintbar and scan
        /// indicators. For example, Default buttons, realTime false and DefaultPopupAutoClose false
        /// give OK|Cancel|SetDefault|Apply|PaintbarEdit|ShowError; with DefaultPopupAutoClose true
        /// the Apply flag is left out.
        /// </summary>
        public static IndEditorHost OpenDropDown(Control dropdownParent, Point location, ToolStripDropDownDirection direction, String colorSetID, Color chartBackgroundColor, Indicator indicator,
            Boolean realTime = false, IndEditorHost.DialogButtons buttons = DialogButtons.Default, String passedIndicatorDesc = null, bool _forPaintbar = false, bool _IsInitialInIndicatorPicker = false)
        {
            if ((indicator.GetType().Implements(typeof(Ind_Paintbar)) || indicator.IndicatorTypeID.Contains("Ind_Paintbar")) ||
                indicator.IndicatorTypeID.Contains("Ind_Scan"))
            {
                if (buttons == DialogButtons.Default && !realTime)
                    buttons = DialogButtons.OK | DialogButtons.Cancel | DialogButtons.SetDefault | (DefaultPopupAutoClose ? DialogButtons.Default : DialogButtons.Apply);
                buttons = buttons | DialogButtons.PaintbarEdit | DialogButtons.ShowError;
            }

            return OpenDropDown(dropdownParent, location, direction, colorSetID, chartBackgroundColor, indicator.Name,
                indicator.ParamDefinitions, indicator.ParamValues, indicator.GetParamEditorType(), indicator.GetParamEditorNumColumns(),
                realTime, buttons, passedIndicatorDesc, _forPaintbar, _IsInitialInIndicatorPicker);
        }

        /// <summary>
        /// Creates the drop-down and the host, copies the settings and parameters into it, shows
        /// it, sizes it and opens the drop-down at the adjusted location. RealTimeUpdates is
        /// assigned before Params and ParamValues because their setters use it to decide whether
        /// the editor shares the collections or gets clones.
        /// </summary>
        public static IndEditorHost OpenDropDown(Control dropdownParent, Point location, ToolStripDropDownDirection direction,
            String colorSetID, Color chartBackgroundColor, String passedIndicatorName,
            IndParamCollection passedParams, IndParamValueCollection passedParamValues, Type editorType,
            int editorNumColumns = 0,
            Boolean realTime = false, IndEditorHost.DialogButtons buttons = DialogButtons.Default, String passedIndicatorDesc = null, bool _forPaintbar = false, bool _IsInitialInIndicatorPicker = false)
        {
            // A type that does not derive from BaseIndEditor is rejected here, before any control
            // is created.
            if (!(editorType.Implements(typeof(BaseIndEditor))))
            {
                throw new ArgumentException("editorType must be based on BaseIndEditor class", "editorType");
            }

            ToolStripDropDown tsdd = new ToolStripDropDown();
            Color toolstripBackColor = Color.Empty;

            // The drop-down does not size itself; it takes its size from the item and from
            // Editor_NeededSizeChanged.
            tsdd.AutoSize = false;
            tsdd.AutoClose = true;

            ToolStripControlHost tsch = null;

            IndEditorHost host = new IndEditorHost(dropdownParent, location, direction, editorType, buttons, hosted: true);

            host.IndDescIcon.HelpText = passedIndicatorDesc;
            host.ColorSetID = colorSetID;
            host.Editor.ForPaintbar = _forPaintbar;
            // The cast goes through object so the compiler accepts the conversion from
            // BaseIndEditor to Editor_Paintbar; the is test in the condition guards it.
            if (_IsInitialInIndicatorPicker && host.Editor is Editor_Paintbar)
                ((Editor_Paintbar)(object)host.Editor).InitSpecialPaintbar();

            // Theme and back color come from the parent ribbon form when there is one, and the
            // host's theme is locked to it; otherwise the default theme color is used.
            if (dropdownParent is MTRibbonForm)
            {
                host.VisualStyleOrTheme = (dropdownParent as MTRibbonForm).VisualStyleOrTheme;
                host.LockStyleOrTheme();
                toolstripBackColor = MTThemes.GetColor((dropdownParent as MTRibbonForm).VisualStyleOrTheme, Theme_Color.Control_BackLight1);
            }
            else
                toolstripBackColor = MTThemes.GetColor(Theme_Color.Control_BackLight1);

            tsdd.BackColor = toolstripBackColor;

            tsdd.Font = dropdownParent.Font;

            // Zero keeps the editor's own column count.
            if (editorNumColumns != 0)
            {
                host.Editor.NumColumns = editorNumColumns;
            }

            host.ChartBackgroundColor = chartBackgroundColor;

            // A form can only sit inside a ToolStripControlHost as a child control, so it must
            // stop being top-level first.
            host.TopLevel = false;
            host.RealTimeUpdates = realTime;

            // Because RealTimeUpdates is already set, these setters either share the collections
            // with the editor or give it deep clones.
            host.Params = passedParams;

            host.ParamValues = passedParamValues;
            host.IndicatorName = passedIndicatorName;

            host.IndicatorDesc = passedIndicatorDesc;

            host.Font = new System.Drawing.Font("Arial", host.Font.Size);

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost OpenDropDown - AboutToShow"));

            // Wraps the form as the drop-down's only item; tsdd_Closed later removes it as item 0.
            tsch = new ToolStripControlHost(host);
            if (dropdownParent != null)
            {
                tsch.Font = new System.Drawing.Font("Arial", host.Font.Size);
                tsch.BackColor = toolstripBackColor;
            }

            host.Show();
            // Sized again now that it shows: sized before, its button row read as hidden and was left out of the height, so
            // the row covered the editor's last fields. Its item takes the new size (on Mono it does not follow the form).
            host.Editor_NeededSizeChanged(host.Editor, EventArgs.Empty);
            tsch.Size = host.Size;

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost OpenDropDown - Shown"));

            // Fixes the item's size so the drop-down layout does not shrink or grow it.
            tsch.AutoSize = false;
            tsch.BackColor = tsdd.BackColor;
            tsch.Control.Location = new System.Drawing.Point(0, 0);

            tsdd.Items.Add(tsch);

            // Assigning through the property copies the host's AutoClose onto the drop-down.
            host.tsdd = tsdd;
            host.tsch = tsch;

            // Closing and Closed of the drop-down and FormClosed of the form coordinate who closes
            // whom; the combo-box events are added through accessors that attach them to the
            // editor's own events.
            tsdd.Closing += host.tsdd_Closing;
            tsdd.Closed += host.tsdd_Closed;
            host.FormClosed += host.tsddHost_FormClosed;
            host.CMBDropdown += host.host_CMBDropdown;
            host.CMBDropdownClosed += host.host_CMBDropdownClosed;

            tsch.Control.Dock = DockStyle.Fill;

            // Runs after the sizing above because the Above and Left directions subtract the
            // form's width and height.
            location = host.GetAdjustedLocation(direction, location);

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost OpenDropDown - TSDD AboutToShow"));

            tsdd.Show(location);

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost OpenDropDown - TSDD Shown"));

            // The drop-down is given the item's size again after showing, since it does not size
            // itself.
            tsdd.Size = tsch.Size;

            tsch.Focus();

            return host;
        }

        /// <summary>
        /// Adds one sidebar button for each sidebar flag in Buttons, always in the order listed
        /// below, stacked from the top. For example Copy|AlertAdd gives Copy at y 16 and the alert
        /// button at y 42. With no sidebar flag the panel is hidden and no width is set aside for
        /// it.
        /// </summary>
        private void InitSidebar()
        {
            if ((this.Buttons & DialogButtons.SidebarButtons) == 0)
            {
                panelSidebar.Visible = false;
                return;
            }

            this.panelSidebar.SuspendLayout();
            panelSidebar.Visible = true;

            if (((int)this.Buttons & (int)DialogButtons.Copy) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.Copy);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.CopySmall);
                this.c1SuperTooltip1.SetToolTip(btn, "Copy");
            }
            if (((int)this.Buttons & (int)DialogButtons.Delete) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.Delete);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.DeleteSmall);
                this.c1SuperTooltip1.SetToolTip(btn, "Delete");
            }
            if (((int)this.Buttons & (int)DialogButtons.Mirror) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.Mirror);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.MirrorViewSmall);
                this.c1SuperTooltip1.SetToolTip(btn, "Mirror Copy");
            }
            if (((int)this.Buttons & (int)DialogButtons.AlertAdd) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.AlertAdd);
                btn.Image = MTUtil.GetAlertIndicator();
                this.c1SuperTooltip1.SetToolTip(btn, "SET Alert");
            }
            if (((int)this.Buttons & (int)DialogButtons.AlertEdit) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.AlertEdit);
                // The alert icon is drawn with the edit icon combined onto it, using transparent
                // as the key color.
                System.Drawing.Image alertIcon = System.Drawing.ImageExtensions.CombineWith(MTUtil.GetAlertIndicator(), Properties.Resources.EditSmall, Color.Transparent);
                btn.Image = alertIcon;
                this.c1SuperTooltip1.SetToolTip(btn, "EDIT the Alert");
            }
            if (((int)this.Buttons & (int)DialogButtons.AlertDelete) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.AlertDelete);
                System.Drawing.Image alertIcon = System.Drawing.ImageExtensions.CombineWith(MTUtil.GetAlertIndicator(), Properties.Resources.DeleteSmall, Color.Transparent);
                btn.Image = alertIcon;
                this.c1SuperTooltip1.SetToolTip(btn, "REMOVE the Alert (leave the line)");
            }

            if (((int)this.Buttons & (int)DialogButtons.ConvertToFibRetracements) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.ConvertToFibRetracements);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.Draw_Icon_FibTrace);
                // When the theme calls for brighter images, the drawing icon is faded toward
                // white.
                if (MTRibbonForm.ShouldBrightenImage)
                    btn.Image = MTThemes.FadeImage(btn.Image, System.Drawing.Color.White, 0.99);
                this.c1SuperTooltip1.SetToolTip(btn, "Convert to a Fib. Retracement");
            }
            if (((int)this.Buttons & (int)DialogButtons.ConvertToFibFans) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.ConvertToFibFans);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.Draw_Icon_Fans);
                if (MTRibbonForm.ShouldBrightenImage)
                    btn.Image = MTThemes.FadeImage(btn.Image, System.Drawing.Color.White, 0.99);
                this.c1SuperTooltip1.SetToolTip(btn, "Convert to Fib. Fans");
            }

            if (((int)this.Buttons & (int)DialogButtons.ConvertToLine) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.ConvertToLine);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.Draw_Icon_Line);
                if (MTRibbonForm.ShouldBrightenImage)
                    btn.Image = MTThemes.FadeImage(btn.Image, System.Drawing.Color.White, 0.99);
                this.c1SuperTooltip1.SetToolTip(btn, "Convert to a Trendline");
            }

            if (((int)this.Buttons & (int)DialogButtons.PaintbarEdit) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.PaintbarEdit);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.paintbar16);
                this.c1SuperTooltip1.SetToolTip(btn, "EDIT the Paintbar");
            }
            // The error button starts hidden and is kept in ShowErrorsButton so other code can
            // reveal it.
            if (((int)this.Buttons & (int)DialogButtons.ShowError) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.ShowError);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.ErrorTriangleSmall);
                btn.Visible = false;
                this.c1SuperTooltip1.SetToolTip(btn, "Show Paintbar Definition Errors");
                this.ShowErrorsButton = btn;
            }
            if (((int)this.Buttons & (int)DialogButtons.PaintbarAddIndicators) > 0)
            {
                C1.Win.C1Input.C1Button btn = CreateSidebarButton(DialogButtons.PaintbarAddIndicators);
                btn.Image = new System.Drawing.Bitmap(Properties.Resources.pbindadd);
                this.c1SuperTooltip1.SetToolTip(btn, "Add the Paintbar's Indicators to the Chart");
            }

            panelSidebar.ResumeLayout(false);
        }

        /// <summary>
        /// Makes a 26x23 button below the previous one and stores its flag in Tag, where
        /// SidebarButton_Click reads it; the name is "Sidebar" followed by the flag's name.
        /// </summary>
        private C1.Win.C1Input.C1Button CreateSidebarButton(DialogButtons buttonType)
        {
            var b = new C1.Win.C1Input.C1Button();
            b.Location = new Point(0, sidebarNextYLocation);
            b.Name = "Sidebar"+buttonType.ToString();
            b.Size = new System.Drawing.Size(26, 23);
            b.TabIndex = 1;
            b.UseVisualStyleBackColor = true;
            b.Tag = buttonType;
            b.Click += SidebarButton_Click;
            // Moves the next button 3 pixels below this one: a height of 23 gives a step of 26.
            sidebarNextYLocation += b.Height + 3;
            panelSidebar.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Clicks from controls whose Tag is not a DialogButtons value are ignored. ShowError opens
        /// the compile errors and keeps the editor open, and any failure there is logged at low
        /// severity. Every other sidebar button records its flag and then runs OK, which applies
        /// the edits and closes the editor.
        /// </summary>
        private void SidebarButton_Click(Object sender, EventArgs e)
        {
            if (!((sender as Control).Tag is DialogButtons)) return;

            this.SidebarButtonClicked = (DialogButtons)(sender as Control).Tag;
            if (this.SidebarButtonClicked == DialogButtons.ShowError)
            {
                try
                {
                    Indicator.ShowTempFile(PBCompileErrors);
                }
                catch (System.Exception exc)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.Log, null, null, exc);
                }
            }
            else this.OK();
        }

        /// <summary>
        /// Only used by Editor_NeededSizeChanged to place a form that is not hosted.
        /// </summary>
        private Point passedLocation { get; set; }
        private ToolStripDropDownDirection passedDirection { get; set; }
        /// <summary>
        /// True when the form lives inside the drop-down; it removes the border, adds the caption
        /// to the size and lets the size logic resize the drop-down.
        /// </summary>
        private Boolean Hosted { get; set; }

        protected override void WndProc(ref Message m)
        {
            // In its drop-down the form has no frame for the user to move or size; Mono takes a move or size of it by
            // its item for the user's (SC_MOVE / SC_SIZE) and closes the drop-down as if clicked away.
            if (Hosted && m.Msg == 0x0112 && ((m.WParam.ToInt32() & 0xFFF0) == 0xF010 || (m.WParam.ToInt32() & 0xFFF0) == 0xF000)) return;
            base.WndProc(ref m);
        }
        /// <summary>
        /// Must be set before InitSidebar runs; Editor_NeededSizeChanged reads it again on every
        /// resize.
        /// </summary>
        public IndEditorHost.DialogButtons Buttons { get; set; }

        /// <summary>
        /// Turns the requested anchor point into the form's top-left corner, using the current
        /// size. For example, with a point (500, 300) and a form of 340x200, AboveLeft gives (160,
        /// 100), AboveRight (500, 100) and BelowLeft (160, 300). BelowRight, Right and any
        /// direction not listed keep the point as it is.
        /// </summary>
        private Point GetAdjustedLocation(ToolStripDropDownDirection direction, Point location)
        {
            Point pt = location;
            switch (direction)
            {
                case ToolStripDropDownDirection.AboveLeft:
                    pt = new Point(location.X - this.Width, location.Y - this.Height);
                    break;
                case ToolStripDropDownDirection.AboveRight:
                    pt = new Point(location.X, location.Y - this.Height);
                    break;
                case ToolStripDropDownDirection.BelowRight:
                case ToolStripDropDownDirection.Right:
                    break;
                case ToolStripDropDownDirection.BelowLeft:
                case ToolStripDropDownDirection.Left:
                    pt = new Point(location.X - this.Width, location.Y);
                    break;
            }
            return pt;
        }

        /// <summary>
        /// While an editor combo box list is open, clicks and focus changes elsewhere in the
        /// application do not close the drop-down. A focus change that stays inside the application
        /// is cancelled, and a form Close is posted instead, so the closing goes through
        /// tsddHost_FormClosed. Every other close reason goes ahead.
        /// </summary>
        private void tsdd_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDIT HOST - tsdd_Closing reason: {0} WinAPI.AppIsFocused: {1}",
                e.CloseReason, WinAPI.AppIsFocused));

            if (InCMBDropdown)
            {
                switch (e.CloseReason)
                {
                    case ToolStripDropDownCloseReason.AppFocusChange:
                    case ToolStripDropDownCloseReason.AppClicked:
                        e.Cancel = true;
                        break;

                    default:
                        break;
                }
            }
            else if (e.CloseReason == ToolStripDropDownCloseReason.AppFocusChange && WinAPI.AppIsFocused)
            {
                e.Cancel = true;
                UIPost(code: (object a) => Close());
            }
        }

        /// <summary>
        /// Only matters while the drop-down exists; the sender is kept and the flag is set until
        /// the list closes.
        /// </summary>
        private void host_CMBDropdown(object sender, EventArgs e)
        {
            if (tsdd == null || tsdd.IsDisposed) return;

            InCMBDropdown = true;
            cmbDropdownControl = sender;
        }

        /// <summary>
        /// The flag is cleared in a posted call, so anything handled before that call still sees
        /// the list as open; focus then goes to the parent and back to this form so keys reach the
        /// editor again.
        /// </summary>
        private void host_CMBDropdownClosed(object sender, EventArgs e)
        {
            if (tsdd == null || tsdd.IsDisposed) return;

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - AutoClose = true, FOCUSED = {0}", this.Focused));

            UIPost(code: (object a) =>
            {
                InCMBDropdown = false;
                if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDIT HOST - InCMBDropdown changed to FALSE"));               
            });

            if (MTLogging.Level(100)) Debug.WriteLine(String.Format("EDIT HOST - CMBDropDownClosed, tsdd.AutoClose = {0}", tsdd.AutoClose));

            if (DropDownParent != null)
            {
                DropDownParent.Focus();
            }

            this.Focus();
        }

        /// <summary>
        /// The accessors attach the handlers to the editor itself, so they can only be used while
        /// Editor is not null and they go away with the editor.
        /// </summary>
        private event EventHandler CMBDropdown
        {
            add { Editor.CMBDropDown += value; }
            remove { Editor.CMBDropDown -= value; }
        }

        private event EventHandler CMBDropdownClosed
        {
            add { Editor.CMBDropDownClosed += value; }
            remove { Editor.CMBDropDownClosed -= value; }
        }

        /// <summary>
        /// When the form closes first and the drop-down is still showing, HostInitiatedClose is set
        /// before closing the drop-down, so tsdd_Closed neither applies nor closes the form again.
        /// When the drop-down started the close, or is already gone, the child controls are
        /// disposed here. Failures are logged as critical.
        /// </summary>
        private void tsddHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP HOST - OnFormClosed"));

                if (!TSDDtInitiatedClose && tsdd != null && !tsdd.IsDisposed && tsdd.Visible)
                {
                    if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP HOST - OnFormClosed - closing ToolStrip"));

                    HostInitiatedClose = true;
                    tsdd.Close();
                }
                else
                {
                    ClearDisposeControls();
                }
            }
            catch (Exception ex)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                    MTErrorObj.Actions.Log, null, null, ex, "TOOLSTRIP HOST Closed");
                MTError.AddError(me);
            }
        }

        /// <summary>
        /// The controls are copied to a list first so that clearing and disposing them does not
        /// change the Controls collection while it is being read; controls already disposed are
        /// skipped.
        /// </summary>
        private void ClearDisposeControls()
        {
            List<Control> disposeList = new List<Control>();
            foreach (Control control in Controls)
            {
                disposeList.Add(control);
            }
            Controls.Clear();
            foreach (Control control in disposeList)
            {
                if (!control.IsDisposed)
                    control.Dispose();
            }
            disposeList.Clear();
        }

        /// <summary>
        /// When the drop-down closes on its own, the edits are applied only outside real-time mode
        /// and only if ResultOnClose is OK, and then the form is closed. In both cases the item is
        /// removed and disposed, and the drop-down's own disposal is posted so that it runs after
        /// this Closed handler returns.
        /// </summary>
        private void tsdd_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            try
            {
                if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - OnClosed - HostInitiated={0}", HostInitiatedClose));

                if (!HostInitiatedClose)
                {
                    // Set before Close so that tsddHost_FormClosed, which Close triggers, does not
                    // try to close the drop-down again.
                    TSDDtInitiatedClose = true;

                    if (!RealTimeUpdates && ResultOnClose == DialogResult.OK) { Apply(); }
                    Close();
                }

                if (tsdd == null || tsdd.IsDisposed) return;

                if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - OnClosed - Dispose Started"));

                // Item 0 is the only item OpenDropDown added, the ToolStripControlHost around this
                // form.
                tsdd.Items.RemoveAt(0);

                try
                {
                    tsch.Dispose();
                }
                catch (Exception) { }
                tsch = null;

                SyncContext.Post((object a) =>
                {
                    tsdd.Dispose();
                    tsdd = null;

                    if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - OnClosed  POST - Dispose DONE "));

                }, null);
            }
            catch (Exception ex)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                    MTErrorObj.Actions.Log, null, null, ex, "TOOLSTRIP Close");
                MTError.AddError(me);
            }
        }

        /// <summary>
        /// Works out the size the form needs from the editor's NeededWidth and NeededHeight plus
        /// the caption, button row, borders and sidebar. If the size has changed it resizes the
        /// form and, when hosted, its item and the drop-down. The caption text is refreshed on
        /// every call, even when the editor is null.
        /// </summary>
        private void Editor_NeededSizeChanged(object sender, EventArgs e)
        {
            labelCaption.Text = String.Format("Parameters for {0}", IndicatorName);

            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost Editor_NeededSizeChanged - START"));

            if (this.Editor == null)
            {
                if (MTLogging.Level(10)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost Editor_NeededSizeChanged - ABORTED: EDITOR is NULL"));
                return;
            }

            // The row is hidden for None, and for Default in real-time mode. For Default without
            // real-time, Set as Default, OK and Cancel are shown, and Apply is switched on when
            // AutoClose is off. Any other value shows exactly the buttons whose flags are set.
            if ((Buttons == DialogButtons.None) || ((RealTimeUpdates) && (Buttons == DialogButtons.Default)))
            {
                panelControl.Visible = false;
            }
            else
            {
                panelControl.Visible = true;

                if (Buttons == DialogButtons.Default)
                {
                    btSetAsDefault.Visible = true;
                    btOK.Visible = true;
                    btCancel.Visible = true;

                    if (!AutoClose)
                    {
                        btApply.Visible = true;
                    }
                }
                else
                {
                    btSetAsDefault.Visible = Buttons.HasFlag(DialogButtons.SetDefault);
                    btOK.Visible = Buttons.HasFlag(DialogButtons.OK);
                    btCancel.Visible = Buttons.HasFlag(DialogButtons.Cancel);
                    btApply.Visible = Buttons.HasFlag(DialogButtons.Apply);
                }
            }
            // Worked example: pad = 3. With Apply, Cancel and OK visible, Apply
            // goes to 440 - 3 - 75 = 362, Cancel to 284 and OK to 206. The width then grows 3, 81,
            // 159, 237, +100 for Set as Default = 337, and a final +3 gives 340.
            int headerHeight = 0;
            int minNeededWidth = 0;

            // Only a hosted form counts the caption. Its minimum width is the label's left margin
            // on both sides plus the label and the description icon; for example 3*2 + 150 + 16 =
            // 172.
            if (Hosted)
            {
                headerHeight += panelCaption.Height;
                minNeededWidth = (labelCaption.Left * 2) + labelCaption.Width + IndDescIcon.Width;
            }

            if (panelControl.Visible)
            {
                int pad = btApply.Top;   // the designer's margin, 440 - 362 - 75: Mono lays out no hidden control, so a hidden Apply keeps its place when the row is resized and no longer shows it
                // Buttons are laid out leftward from the row's right edge in the order Apply,
                // Cancel, OK. Set as Default stays at its designer place on the left and only adds
                // to the width.
                int btLocation = panelControl.Width;
                int buttonsWidth = pad;

                if (btApply.Visible)
                {
                    btLocation = btLocation - pad - btApply.Width;
                    btApply.Left = btLocation;
                    buttonsWidth = buttonsWidth + btApply.Width + pad;
                }

                if (btCancel.Visible)
                {
                    btLocation = btLocation - pad - btCancel.Width;
                    btCancel.Left = btLocation;
                    buttonsWidth = buttonsWidth + btCancel.Width + pad;
                }

                if (btOK.Visible)
                {
                    btLocation = btLocation - pad - btOK.Width;
                    btOK.Left = btLocation;
                    buttonsWidth = buttonsWidth + btOK.Width + pad;
                }

                if (btSetAsDefault.Visible)
                {
                    buttonsWidth = buttonsWidth + btSetAsDefault.Width + pad;
                }

                buttonsWidth = buttonsWidth + pad;

                // The wider of the caption and the button row becomes the lower limit for the
                // editor's width.
                minNeededWidth = Math.Max(minNeededWidth, buttonsWidth);
                headerHeight += panelControl.Height;
            }

            int neededWidth = Editor.NeededWidth;
            // The editor's height gets the caption and button rows added to it, plus the frame of
            // panelFull.
            int neededHeight = Editor.NeededHeight + headerHeight + (panelFull.Height - panelFull.ClientSize.Height);   // with the border around the editor and its rows

            // The editor's own needed width is raised to whatever the caption and buttons require.
            // The border and the sidebar width are added afterwards because they sit outside that area.
            if (neededWidth < minNeededWidth) neededWidth = minNeededWidth;
            neededWidth += panelFull.Width - panelFull.ClientSize.Width;

            // The sidebar sits outside the editor area, so its width is added on top of the
            // border.
            if (panelSidebar.Visible)
                neededWidth += panelSidebar.Width;

            // This is the primary computation needed to size the drop-down accordingly
            if ((this.Height != neededHeight) || (this.Width != neededWidth))
            {
                this.Size = new Size(neededWidth, neededHeight);   // in one step: Mono takes a size X reports in between for the user resizing the form, which closes the drop-down

                // Only a hosted form whose parent really is the drop-down resizes that drop-down,
                // making it 3 pixels taller than the form, and then moves it back onto the screen.
                if (Hosted && this.Parent is ToolStripDropDown)
                {
                    tsch.Size = this.Size;   // .NET's host item follows its form's size; Mono's does not, and its layout would size the form back
                    (this.Parent as ToolStripDropDown).Height = neededHeight + 3;
                    (this.Parent as ToolStripDropDown).Width = neededWidth;
                    Rectangle onScreen = Parent.Bounds;
                    MTUtil.ValidateWinPosition(Parent.Location, ref onScreen);   // Mono's drop-down, sized after it shows, does not keep itself on the screen
                    Parent.Location = onScreen.Location;
                }

            }


            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("IndEditorHost Editor_NeededSizeChanged - END"));

            // Docking is set again after the resize so the editor fills the panel.
            Editor.Dock = DockStyle.Fill;
            // A form that is not hosted places itself from the stored anchor and direction, using
            // its new size.
            if (!Hosted)
            {
                this.Location = GetAdjustedLocation(passedDirection, passedLocation);
            }

        }

        /// <summary>
        /// The description icon shows only when a description is set. The caption, button row and
        /// sidebar take their back color from the nearest MTRibbonForm parent's theme, or from the
        /// default theme when there is none.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            IndDescIcon.Visible = !String.IsNullOrWhiteSpace(IndicatorDesc);

            MTRibbonForm p = MTRibbonForm.FindMTRibbonFormParent(this);

            if (p == null)
            {
                panelCaption.BackColor = MTThemes.GetColor(Theme_Color.Control_Back);
                labelCaption.BackColor = Color.Transparent;
                panelControl.BackColor = MTThemes.GetColor(Theme_Color.Control_Back);
                panelSidebar.BackColor = MTThemes.GetColor(Theme_Color.Control_Back);
            }
            else
            {
                panelCaption.BackColor = MTThemes.GetColor(p.VisualStyleOrTheme, Theme_Color.Control_Back);
                labelCaption.BackColor = Color.Transparent;
                panelControl.BackColor = MTThemes.GetColor(p.VisualStyleOrTheme, Theme_Color.Control_Back);
                panelSidebar.BackColor = MTThemes.GetColor(p.VisualStyleOrTheme, Theme_Color.Control_Back);
            }
        }


        /// <summary>
        /// With no parameter values there is nothing to edit, so a close is posted to run after
        /// Shown has finished. Otherwise Apply starts enabled only if the editor already differs
        /// from the values, and OK becomes the accept button.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (ParamValues == null)
            {
                UIPost(code: (object a) => Close());
            }
            else
            {
                btApply.Enabled = IsDirty;
                this.AcceptButton = btOK;
            }
        }

        /// <summary>
        /// The first description that is not blank, kept so that passing a blank value to
        /// UpdateIndDesc restores it.
        /// </summary>
        private String initialDesc = null;
        /// <summary>
        /// Replaces the help text of the description icon, or restores the first description when
        /// the value is blank; the icon's visibility still follows IndicatorDesc, not the value
        /// passed in.
        /// </summary>
        public void UpdateIndDesc( String value)
        {
            if (string.IsNullOrWhiteSpace(initialDesc)) initialDesc = IndicatorDesc;

            if (String.IsNullOrWhiteSpace(value))
                IndDescIcon.HelpText = initialDesc;
            else
                IndDescIcon.HelpText = value;

            IndDescIcon.Visible = !String.IsNullOrWhiteSpace(IndicatorDesc);
        }

        /// <summary>
        /// In real-time mode the editor shares the host's collections, so each edit is passed
        /// straight on with its parameter name; otherwise the edit only updates whether Apply is
        /// enabled.
        /// </summary>
        private void Editor_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RealTimeUpdates)
            {
                OnParameterChanged(e.PropertyName);
            }
            else
            {
                btApply.Enabled = IsDirty;
            }
        }

        /// <summary>
        /// True when the editor's working values differ from the committed ones; false when there
        /// are no committed values.
        /// </summary>
        private Boolean IsDirty
        {
            get { return (ParamValues == null ? false : !ParamValues.DeepEquals(Editor.ParamValues)); }
        }

        /// <summary>
        /// Commits a clone of the editor's values, so further edits do not change the committed
        /// copy, and raises ParameterChanged with a null name. The field is set directly, bypassing
        /// the ParamValues setter, so the editor keeps its working copy. Nothing happens when
        /// nothing changed.
        /// </summary>
        private void Apply()
        {
            if (IsDirty)
            {
                _paramValues = Editor.ParamValues.DeepClone();
                OnParameterChanged(null);
            }
        }

        /// <summary>
        /// Decides whether edits reach listeners immediately through shared collections or only on
        /// Apply or OK; it must be set before Params and ParamValues.
        /// </summary>
        public Boolean RealTimeUpdates { get; set; }

        /// <summary>
        /// Every change is copied onto the drop-down when there is one; the tsdd setter copies it
        /// the other way when the drop-down is attached later.
        /// </summary>
        public Boolean AutoClose { get { return _autoClose; }
            set { _autoClose = value;  if (tsdd != null) { tsdd.AutoClose = value; } }
        }

        /// <summary>
        /// Assigning the same reference again does nothing. A new collection is shared with the
        /// editor in real-time mode and deep-cloned for it otherwise.
        /// </summary>
        public IndParamCollection Params
        {
            get { return _params; }
            set
            {
                if (_params != value)
                {
                    _params = value;
                    if (RealTimeUpdates)
                    {
                        Editor.Params = _params;
                    }
                    else
                    {
                        Editor.Params = _params.DeepClone();
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as Params: the same reference is ignored, and a new collection is shared in
        /// real-time mode and cloned otherwise, which resets the editor's working copy.
        /// </summary>
        public IndParamValueCollection ParamValues
        {
            get { return _paramValues; }
            set
            {
                if (_paramValues != value)
                {
                    _paramValues = value;
                    if (RealTimeUpdates)
                    {
                        Editor.ParamValues = _paramValues;
                    }
                    else
                    {
                        Editor.ParamValues = _paramValues.DeepClone();
                    }
                }
            }
        }

        /// <summary>
        /// Stored only on the editor, so it needs a live Editor.
        /// </summary>
        public String ColorSetID
        {
            get { return Editor.ColorSetID; }
            set { Editor.ColorSetID = value; }
        }

        /// <summary>
        /// Returns Color.Empty and ignores assignments once the editor is gone.
        /// </summary>
        public Color ChartBackgroundColor
        {
            get
            {
                return (Editor == null ? Color.Empty : Editor.ChartBackgroundColor);
            }
            set
            {
                if (Editor == null) return;
                Editor.ChartBackgroundColor = value;
            }
        }

        public String IndicatorName { get; set; }
        public String IndicatorDesc { get; set; }

        /// <summary>
        /// Read by tsdd_Closed to decide whether a drop-down that closes by itself applies the
        /// edits.
        /// </summary>
        public DialogResult ResultOnClose { get { return _resultOnClose; } set { _resultOnClose = value; } }

        private void btSetAsDefault_Click(object sender, EventArgs e)
        {
            SetAsDefault();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            OK();
        }

        /// <summary>
        /// After Apply the values match, so the button turns disabled until the next edit.
        /// </summary>
        private void btApply_Click(object sender, EventArgs e)
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDITOR HOST - APPLY Click"));

            Apply();
            btApply.Enabled = IsDirty;

            // Each Apply click keeps the drop-down's AutoClose in line with the AutoClose property.
            // The AutoClose property and the button layout keep their old values.
            if (tsdd != null) tsdd.AutoClose = AutoClose;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Toggled by the Set as Default button; callers read it after the editor closes.
        /// </summary>
        public Boolean SetAsDefaultSelected { get; protected set; }

        /// <summary>
        /// Toggles the flag, shows a green check on the button when it is on, and raises
        /// ParameterChanged named "SetAsDefaultSelected" in both modes so listeners can tell this
        /// apart from a parameter edit.
        /// </summary>
        internal void SetAsDefault()
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDITOR HOST - SetAsDefault Click"));

            SetAsDefaultSelected = !SetAsDefaultSelected;

            if (SetAsDefaultSelected)
            {
                btSetAsDefault.Image = new System.Drawing.Bitmap(Properties.Resources.CheckGreen2);
                btSetAsDefault.TextAlign = ContentAlignment.MiddleRight;
            }
            else
            {
                btSetAsDefault.Image = null;
                btSetAsDefault.TextAlign = ContentAlignment.MiddleCenter;
            }

            OnParameterChanged("SetAsDefaultSelected");
        }

        /// <summary>
        /// Commits the edits, sets the result and closes the form. Through tsddHost_FormClosed the
        /// close also shuts the drop-down with HostInitiatedClose set.
        /// </summary>
        internal void OK()
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDITOR HOST - OK Click"));

            Apply();
            DialogResult = DialogResult.OK;
            Close();
            if (!IsDisposed) tsdd?.Close();   // Mono closes no form while another (the dialog that opened the editor) is modal: the drop-down's close disposes it
        }

        /// <summary>
        /// Closes without Apply, so the editor's clone is thrown away; in real-time mode the edits
        /// have already reached the listeners.
        /// </summary>
        internal void Cancel()
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDITOR HOST - CANCEL Click"));

            DialogResult = DialogResult.Cancel;
            Close();
            if (!IsDisposed) tsdd?.Close();
        }

        /// <summary>
        /// Raised with a parameter name for single real-time edits, with null after Apply, and with
        /// "SetAsDefaultSelected" by SetAsDefault.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler ParameterChanged;
        private void OnParameterChanged(string paramName)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new System.ComponentModel.PropertyChangedEventArgs(paramName));
            }
        }

        /// <summary>
        /// Takes a copy of the handler list first, then posts the call so listeners run on the UI
        /// context after the current message.
        /// </summary>
        private void OnParameterChangedAsync(string paramName)
        {
            var handler = ParameterChanged;
            if (handler != null)
            {
                UIPost(code: (object a) => handler(this, new PropertyChangedEventArgs(paramName)));
            }
        }

        /// <summary>
        /// Queues the code on the captured context without waiting for it, does nothing once the
        /// form is disposed, and logs InvalidAsynchronousStateException at medium severity instead
        /// of throwing it.
        /// </summary>
        public void UIPost( Delegate code, object state = null)
        {
            if (this.IsDisposed) return;

            try
            {
                SyncContext.Post((code as SendOrPostCallback), state);
            }
            catch (InvalidAsynchronousStateException exc)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, exc);
                MTError.AddError(me);
            }
        }

        public void UIPost(SendOrPostCallback code, object state = null)
        {
            if (this.IsDisposed) return;

            try
            {
                SyncContext.Post(code, state);
            }
            catch (InvalidAsynchronousStateException exc)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, exc);
                MTError.AddError(me);
            }
        }

        /// <summary>
        /// Like UIPost but waits until the code has run on the captured context.
        /// </summary>
        public void UISend(Delegate code, object state = null)
        {
            if (this.IsDisposed) return;

            try
            {
                SyncContext.Send((code as SendOrPostCallback), state);
            }
            catch (InvalidAsynchronousStateException exc)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, exc);
                MTError.AddError(me);
            }
        }

        public void UISend(SendOrPostCallback code, object state = null)
        {
            if (this.IsDisposed) return;

            try
            {
                SyncContext.Send(code, state);
            }
            catch (InvalidAsynchronousStateException exc)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, exc);
                MTError.AddError(me);
            }
        }

        /// <summary>
        /// The context captured in the constructor; tsdd_Closed also posts the drop-down's disposal
        /// through it.
        /// </summary>
        public SynchronizationContext SyncContext
        {
            get { return this._syncContext; }
        }

        /// <summary>
        /// A scheduler for tasks that must run on the thread that built the form.
        /// </summary>
        public TaskScheduler UITaskScheduler
        {
            get { return this._uiTaskScheduler; }
        }

        /// <summary>
        /// Removes and disposes the editor after the base close handling; from then on Editor is
        /// null.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("EDITOR HOST - OnFormClosed"));

            base.OnFormClosed(e);

            if (Editor != null)
            {
                panelFull.Controls.Remove(Editor);
                Editor.Dispose();
                Editor = null;
            }
        }

        /// <summary>
        /// Alt+F4 closes the form through the normal close path, which also takes down the
        /// drop-down.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Alt | Keys.F4))
            {
                Close();
                return true;
            }

            Boolean processed = base.ProcessCmdKey(ref msg, keyData);

            return processed;
        }

        /// <summary>
        /// While a combo list is open, Escape and Enter go to the base handling so the list can
        /// deal with them. Otherwise Escape posts Cancel and Enter moves focus to OK and runs OK at
        /// once. Alt alone when AutoClose is on, Alt with the Menu key, and any Ctrl+Alt
        /// combination are swallowed.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape && !InCMBDropdown)
            {
                UIPost(code: (object a) => Cancel());
                return true;
            }
            else if (keyData == Keys.Enter && !InCMBDropdown)
            {
                btOK.Focus();
                OK();
                return true;
            }
            else if (AutoClose && keyData == Keys.Alt)
            {
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.Menu))
            {
                return true;
            }
            else if ((keyData & (Keys.Alt | Keys.Control)) == (Keys.Alt | Keys.Control))
            {
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Attaching a drop-down copies the host's AutoClose onto it; assigning null only clears
        /// the reference.
        /// </summary>
        public ToolStripDropDown tsdd
        {
            get { return _tsdd; }
            set { _tsdd = value;  if (value != null)  _tsdd.AutoClose = AutoClose; }
        }

        /// <summary>
        /// A left press on the caption releases the mouse capture and sends the drop-down a
        /// non-client button-down on its caption area, so the system drags the drop-down with the
        /// mouse.
        /// </summary>
        private void control_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                WinAPI.ReleaseCapture();
                WinAPI.SendMessage(tsdd.Handle, (uint)WinAPI.WindowMessages.WM_NCLBUTTONDOWN, new UIntPtr((uint)WinAPI.HitTest.HTCAPTION), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Set in OnParentChanged to IndicatorName, for the help system to look up.
        /// </summary>
        public String HelpCustomContext { get; set; }

        /// <summary>
        /// Passes the request to the current help system before the base handling.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"IndEditorHost.OnHelpRequested - Name={this.Name} FOCUS: {(this.ActiveControl ?? this).Name}", "~INF~");

            HelpSystem.Current.OnHelpRequested(this, hevent);
            base.OnHelpRequested(hevent);
        }

        /// <summary>
        /// Any exception while disposing the components or the base form is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the fixed layout: panelFull fills the form, with the 28-pixel sidebar docked
        /// left, the 19-pixel caption docked top and the 28-pixel button row docked bottom; the
        /// editor is added later and fills what remains. Every BeginInit and SuspendLayout here has
        /// a matching EndInit or ResumeLayout at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btOK = new C1.Win.C1Input.C1Button();
            this.btCancel = new C1.Win.C1Input.C1Button();
            this.btApply = new C1.Win.C1Input.C1Button();
            this.panelCaption = new System.Windows.Forms.Panel();
            this.IndDescIcon = new PRIRONOR.Charting.MTHelpPopup();
            this.labelCaption = new System.Windows.Forms.Label();
            this.panelControl = new System.Windows.Forms.Panel();
            this.btSetAsDefault = new C1.Win.C1Input.C1Button();
            this.panelFull = new System.Windows.Forms.Panel();
            this.panelSidebar = new System.Windows.Forms.Panel();
            this.c1SuperTooltip1 = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btApply)).BeginInit();
            this.panelCaption.SuspendLayout();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btSetAsDefault)).BeginInit();
            this.panelFull.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btOK.Location = new System.Drawing.Point(200, 3);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(281, 3);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btApply
            // 
            this.btApply.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btApply.Location = new System.Drawing.Point(362, 3);
            this.btApply.Name = "btApply";
            this.btApply.Size = new System.Drawing.Size(75, 23);
            this.btApply.TabIndex = 3;
            this.btApply.Text = "Apply";
            this.btApply.UseVisualStyleBackColor = true;
            this.btApply.Click += new System.EventHandler(this.btApply_Click);
            // 
            // panelCaption
            // 
            this.panelCaption.Controls.Add(this.IndDescIcon);
            this.panelCaption.Controls.Add(this.labelCaption);
            this.panelCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelCaption.Location = new System.Drawing.Point(28, 0);
            this.panelCaption.Name = "panelCaption";
            this.panelCaption.Size = new System.Drawing.Size(440, 19);
            this.panelCaption.TabIndex = 4;
            this.panelCaption.MouseDown += control_MouseDown;
			// 
			// IndDescIcon
			// 
			this.IndDescIcon.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.IndDescIcon.Faded = false;
			this.IndDescIcon.HelpText = null;
			this.IndDescIcon.HideOnMouseUp = true;
			this.IndDescIcon.Location = new System.Drawing.Point(421, 0);
			this.IndDescIcon.Name = "IndDescIcon";
			this.IndDescIcon.Size = new System.Drawing.Size(16, 16);
			this.IndDescIcon.TabIndex = 2;
			ThemeController.SetTheme(this.IndDescIcon, "(default)");
			// 
			// labelCaption
			// 
			this.labelCaption.AutoSize = true;
			this.labelCaption.Location = new System.Drawing.Point(3, 3);
			this.labelCaption.Name = "labelCaption";
			this.labelCaption.Size = new System.Drawing.Size(13, 13);
			this.labelCaption.TabIndex = 0;
			this.labelCaption.Text = "c";
			this.labelCaption.MouseDown += control_MouseDown;
			// 
			// panelControl
			// 
			this.panelControl.Controls.Add(this.btSetAsDefault);
			this.panelControl.Controls.Add(this.btApply);
			this.panelControl.Controls.Add(this.btCancel);
			this.panelControl.Controls.Add(this.btOK);
			this.panelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelControl.Location = new System.Drawing.Point(28, 349);
			this.panelControl.Name = "panelControl";
			this.panelControl.Size = new System.Drawing.Size(440, 28);
			this.panelControl.TabIndex = 5;
			// 
			// btSetAsDefault
			// 
			this.btSetAsDefault.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btSetAsDefault.Location = new System.Drawing.Point(3, 3);
			this.btSetAsDefault.Name = "btSetAsDefault";
			this.btSetAsDefault.Size = new System.Drawing.Size(97, 23);
			this.btSetAsDefault.TabIndex = 4;
			this.btSetAsDefault.Text = "Set as Default";
			this.btSetAsDefault.UseVisualStyleBackColor = true;
			this.btSetAsDefault.Click += new System.EventHandler(this.btSetAsDefault_Click);
			// 
			// panelFull
			// 
			this.panelFull.Controls.Add(this.panelControl);
			this.panelFull.Controls.Add(this.panelCaption);
			this.panelFull.Controls.Add(this.panelSidebar);
			this.panelFull.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelFull.Location = new System.Drawing.Point(0, 0);
			this.panelFull.Name = "panelFull";
			this.panelFull.Size = new System.Drawing.Size(468, 377);
			this.panelFull.TabIndex = 6;
			// 
			// panelSidebar
			// 
			this.panelSidebar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelSidebar.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelSidebar.Location = new System.Drawing.Point(0, 0);
			this.panelSidebar.Name = "panelSidebar";
			this.panelSidebar.Size = new System.Drawing.Size(28, 377);
			this.panelSidebar.TabIndex = 6;
			// 
			// c1SuperTooltip1
			// 
			this.c1SuperTooltip1.Font = new System.Drawing.Font("Tahoma", 8F);
			this.c1SuperTooltip1.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
			// 
			// IndEditorHost
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(468, 377);
			this.Controls.Add(this.panelFull);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IndEditorHost";
			this.Text = "IndEditorHost";
			ThemeController.SetTheme(this, "(default)");
			((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btApply)).EndInit();
			this.panelCaption.ResumeLayout(false);
			this.panelCaption.PerformLayout();
			this.panelControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.btSetAsDefault)).EndInit();
			this.panelFull.ResumeLayout(false);
			this.ResumeLayout(false);

        }
    }
}
