/*
 * Hosts a BaseWinEditor created from a passed type, either as a top-level popup or, through
 * OpenDropDown, as a child form inside a ToolStripDropDown, with a bottom row of buttons picked by
 * DialogButtons flags. Editor_NeededSizeChanged sizes and places the window from the editor's
 * needed size, the button row and a point plus direction. OK, Apply, drop-down dismissal and form
 * closing commit edits according to RealTimeUpdates and ResultOnClose. Two flags keep the
 * drop-down's close and the form's close from re-closing each other. UI work is posted through the
 * SynchronizationContext captured at construction, and refused once the form is closed or
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;

using System.Windows.Forms;
using System.Drawing;

using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using System.ComponentModel;
using PRIRONOR.Util;
using MTRegWin = PRIRONOR.RegWin;

namespace PRIRONOR
{
    /// <summary>
    /// host provides a standard frame for editing windows
    /// </summary>
    public class WinHost : PRIRONOR.RegWin.MTRibbonForm, PRIRONOR.HelpProvider.IHelpContext, PRIRONOR.Util.IUIThreading
    {
        /// <summary>
        /// Created by the constructor from editorType and set to null in OnFormClosed after it is
        /// disposed, so callbacks that can run after closing check IsClosed or null before touching
        /// it.
        /// </summary>
        public BaseWinEditor Editor;
        /// <summary>
        /// OpenDropDown sets this to the type of the first Form found above the drop-down's parent
        /// control; a host built directly with the constructor leaves it null.
        /// </summary>
        public Type ParentWindowType = null;

        /// <summary>
        /// The steps run in a fixed order: reset the close flags, build the designer controls, work
        /// out placement, create and wire the editor, then apply theme colours. With hosted true
        /// the form is not top-level, so it can sit inside a ToolStripControlHost. A non-hosted
        /// form is shrunk to 2x2, and its editor is made visible only by a callback posted at the
        /// end.
        /// </summary>
        public WinHost(
            Control dropdownParent, 
            Point location, 
            ToolStripDropDownDirection direction, 
            Type editorType, 
            object[] passedParams, 
            string passedCaption, 
            bool realTime = false, 
            DialogButtons buttons = DialogButtons.Default,
            bool hosted = false,
            bool caption = false)
        {
            inListDropdownCount = 0;
            HostInitiatedClose = false;
            TSDDtInitiatedClose = false;
            // These are the same two editor types that OpenDropDown checks when it picks
            // SettingsVisualStyle over AppVisualStyle.
            IsSettingsWindow = editorType == typeof(PRIRONOR.HotKeyPressEditor) || editorType == typeof(PRIRONOR.ShortcutsEditor);

            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost INIT START");

            // The flag is read once into a local, so Monitor.Exit in the finally block runs
            // exactly when Monitor.Enter ran, even if UseC1Lock changes while InitializeComponent
            // is running.
            bool lc4 = MTRegWin.MTManagedWindow.UseC1Lock;
            if (lc4) Monitor.Enter(MTRegWin.MTManagedWindow.C1Lock);
            try
            {
#pragma warning disable IDE0002 // Simplify Member Access
                this.InitializeComponent();
#pragma warning restore IDE0002 // Simplify Member Access
            }
            finally
            {
                if (lc4) Monitor.Exit(MTRegWin.MTManagedWindow.C1Lock);
            }

            if (caption) FormBorderStyle = FormBorderStyle.Sizable;
            VisualStyle = VisualStyle.Custom;
            Text = passedCaption;

            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost INIT END");


            // Hosted is still false and tsdd is still null here, so the setter only stores the
            // value. The tsdd setter copies it onto the drop-down once OpenDropDown attaches one.
            AutoClose = PRIRONOR.MTSettings.DefaultPopupAutoClose;

            // Both are captured on the constructing thread. UIPost, UISend and tsdd_Closed all go
            // through this context, so the host has to be built on the UI thread.
            // TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException
            // when no context is current.
            _syncContext = SynchronizationContext.Current;
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            this.Hosted = hosted;
            this.panelControl.Visible = false;
            this.Buttons = buttons;
            // A hosted form is wrapped in a ToolStripControlHost as a child control, and a
            // top-level form cannot be added to another control.
            TopLevel = !Hosted;

            // DropDownParent becomes the control itself when it is a Form, otherwise its
            // containing Form, and otherwise the control unchanged. A null dropdownParent leaves
            // it null.
            if (dropdownParent is Form)
                this.DropDownParent = dropdownParent;
            else
            {
                Form form = dropdownParent?.FindForm();
                this.DropDownParent = (form == null) ? dropdownParent : form; 
            }
            // A top-level popup opened over a form is kept above other windows.
            if (!Hosted && DropDownParent != null && DropDownParent is Form)
            {
                TopMost = true;
            }
            if (Owner is WinHost)
                TopMost = true;

            // Both values are kept so that Editor_NeededSizeChanged can place the window again
            // once its final size is known.
            this.passedDirection = direction;
            this.passedLocation = location;

            RealTimeUpdates = realTime;

            // This first placement uses the form's size at this moment, before the editor has
            // sized it. It is redone from the final size in Editor_NeededSizeChanged.
            if (!Hosted)
                this.Location = GetAdjustedLocation(passedDirection, passedLocation);

            // set up controls
            this.Icon = MTRegWin.MTManagedWindow.DefaultIcon;
            // editorType needs a public parameterless constructor and must derive from
            // BaseWinEditor, because the result of the as cast is used without a null check.
            // OpenDropDown checks the base type before calling here.
            this.Editor = Activator.CreateInstance(editorType) as BaseWinEditor;
            this.Editor.Host = this;
            this.Editor.RealTimeUpdates = this.RealTimeUpdates;
            // BringToFront puts the editor first in panelFull's child list. Docking handles that
            // position last, so once the editor is set to DockStyle.Fill it takes the space left
            // over by the caption and button panels.
            this.panelFull.Controls.Add(this.Editor);
            // A non-hosted form keeps the editor hidden until the callback posted at the end of
            // this constructor shows it.
            if (!Hosted)
                this.Editor.Visible = false;
            this.Editor.BringToFront();
            // Name is "WinHost" after InitializeComponent, so with ShortcutsEditor as the editor
            // type this gives "WinHost:PRIRONOR.ShortcutsEditor".
            this.HelpCustomContext = $"{Name}:{editorType.FullName}";
            this.Editor.Name = "Editor";

            RealTimeUpdates = realTime;
            // Params is passed straight through to Editor.Params, so it can only be set after the
            // editor exists.
            Params = passedParams;
            Caption = passedCaption;

            // ListDropdown and ListDropdownClosed are the forwarding events declared below, which
            // attach to the editor's own events. They must be wired after Editor is assigned.
            Editor.ParameterChanged += new PropertyChangedEventHandler(Editor_ParameterChanged);
            Editor.NeededSizeChanged += new EventHandler(Editor_NeededSizeChanged);
            Editor.IsDirtyChanged += new EventHandler(Editor_IsDirtyChanged);
            ListDropdown += new EventHandler(host_ListDropdown);
            ListDropdownClosed += new EventHandler(host_ListDropdownClosed);

            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost CONSTRUCTOR END");

            if (Hosted)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.panelFull.BorderStyle = BorderStyle.None;
                // A hosted form shows its own caption strip only when a caption text was passed. A
                // top-level form uses the window title instead.
                this.panelCaption.Visible = !string.IsNullOrEmpty(passedCaption);
            }
            else
            {
                this.FormBorderStyle = FormBorderStyle.FixedSingle;
                this.panelFull.BorderStyle = BorderStyle.None;
                this.panelCaption.Visible = false;
            }
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WinHost CONSTRUCTOR END 2");


            base.InitThemeHandling();

            // The drop-down parent's style is taken over when that parent is an MTRibbonForm whose
            // style maps to a non-blank theme name. Otherwise the application style is used.
            VisualStyle bgloc = AppVisualStyle;
            if (this.DropDownParent is MTRegWin.MTRibbonForm)
            {
                var pp = this.DropDownParent as MTRegWin.MTRibbonForm;
                string theme = PRIRONOR.RegWin.MTThemes.GetThemeNameFromStyle(pp.VisualStyleOrTheme);
                if (!string.IsNullOrWhiteSpace(theme))
                    bgloc = pp.VisualStyleOrTheme;
            }
            VisualStyleOrTheme = bgloc;

            // The four theme colours are pushed through the whole editor control tree, and then
            // the editor is told the style changed so it can update whatever it paints itself.
            var control1 = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Tsr_Bg1);
            var control2 = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Tsr_Bg2);
            var txtColor = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Elem_Text2);
            var bgColor = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Elem_Bg2);
            MTRegWin.MTRibbonForm.SwitchColors(this.Editor, this.Editor, control1, control2, bgColor, txtColor, AppVisualStyle);

            Editor.OnChangedVisualStyleOrTheme();

            this.panelCaption.BackColor = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Dialog_Bg);
            this.labelCaption.BackColor = Color.Transparent;

            this.panelControl.BackColor = MTRegWin.MTThemes.GetColor(MTRegWin.Theme_Color.App_Dialog_Bg);

            // The 2x2 size is replaced when the editor reports its needed size. The callback
            // checks IsClosed and IsDisposed because the form may be gone by the time the post
            // runs.
            if (!Hosted)
            {
                Width = 2;
                Height = 2;
                UIPost((a) =>
                {
                    if (IsClosed || IsDisposed) return;
                    Editor.Visible=true;
                });
            }
        }

        /// <summary>
        /// Creates a hosted WinHost, shows it, wraps it in a ToolStripControlHost inside a new
        /// ToolStripDropDown, wires the close handlers in both directions, positions the drop-down
        /// on screen and returns the host. It throws ArgumentException when editorType does not
        /// derive from BaseWinEditor.
        /// </summary>
        public static WinHost OpenDropDown(
            Control dropdownParent,
            Point location,
            ToolStripDropDownDirection direction,
            Type editorType,
            object[] passedParams,
            string passedCaption,
            bool realTime = false,
            DialogButtons buttons = DialogButtons.Default)
        {
            if (!editorType.Implements(typeof(BaseWinEditor)))
            {
                throw new ArgumentException("editorType must be based on BaseWinEditor class", nameof(editorType));
            }

            // Settings editors take their drop-down background from the settings style, and every
            // other editor takes it from the application style.
            VisualStyle vs = editorType == typeof(HotKeyPressEditor) || editorType == typeof(ShortcutsEditor)
                ? MTRegWin.MTRibbonForm.SettingsVisualStyle 
                : MTRegWin.MTRibbonForm.AppVisualStyle;
            ToolStripDropDown newtsdd = new ToolStripDropDown();
            newtsdd.BackColor = MTRegWin.MTThemes.GetColor(vs, MTRegWin.Theme_Color.App_Tsr_Bg2);
            newtsdd.Font = PRIRONOR.Util.Paintbox.Font("Microsoft Sans Serif", 8.25F);
            // AutoSize is off because the drop-down's size is copied by hand from the control
            // host, both here and in Editor_NeededSizeChanged.
            newtsdd.AutoSize = false;
            newtsdd.AutoClose = true;
            newtsdd.Padding = Padding.Empty;

            ToolStripControlHost newtsch = null;

            // dropdownParent must not be null: FindForm is called on it here, and the walk below
            // calls GetType on what it finds.
            WinHost host = new WinHost((dropdownParent is Form) ? dropdownParent : dropdownParent.FindForm(),
                location,  
                direction, 
                editorType, passedParams, passedCaption, realTime, buttons,
                true);
            // The walk climbs Parent links to the first Form. If no ancestor is a Form, p ends up
            // null and the GetType call throws, so the parent control must sit inside a form.
            Control p = dropdownParent;
            while (!(p is Form) && p != null)
                p = p.Parent;
            host.ParentWindowType = p.GetType();
            host.FormBorderStyle = FormBorderStyle.None;

            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost OpenDropDown - AboutToShow");
            // The host is shown as a child form before it is wrapped. Its OnShown override posts
            // the editor's own OnShown.
            host.Show();
            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost OpenDropDown - Shown");

            newtsch = new ToolStripControlHost(host);

            newtsch.BackColor = newtsdd.BackColor;
            newtsch.AutoSize = false;
            newtsch.Margin = Padding.Empty;
            newtsch.ControlAlign = ContentAlignment.TopLeft;
            newtsch.BackColor = newtsdd.BackColor;
            newtsch.Control.Location = new Point(0, 0);
            newtsdd.Items.Add(newtsch);
            // Assigning through the tsdd property copies the host's AutoClose onto the new
            // drop-down.
            host.tsdd = newtsdd;
            host.tsch = newtsch;
            // Closing can keep the drop-down open while a list is open. Closed and FormClosed are
            // the two ends of the shared close path, each guarded by HostInitiatedClose or
            // TSDDtInitiatedClose.
            newtsdd.Closing += new ToolStripDropDownClosingEventHandler(host.tsdd_Closing);
            newtsdd.Closed += new ToolStripDropDownClosedEventHandler(host.tsdd_Closed);
            host.FormClosed += new FormClosedEventHandler(host.tsddHost_FormClosed);
            newtsch.Control.Dock = DockStyle.Fill;

            // The unadjusted anchor point is kept as the reference that ValidateWinPosition
            // receives alongside the adjusted rectangle.
            Point original = location;
            location = host.GetAdjustedLocation(direction, location);

            // ValidateWinPosition takes the rectangle by ref and may change both its position and
            // its size, so both are read back and the size is applied to the host.
            var hostrect = new Rectangle(location, host.Size);
            PRIRONOR.Shared.MTUtil.ValidateWinPosition(original, ref hostrect);
            location = hostrect.Location;
            host.Size = hostrect.Size;

            // The drop-down is made exactly as large as the single control host inside it.
            // Editor_NeededSizeChanged later resizes the drop-down, the form and the control host
            // together.
            newtsdd.Size = newtsch.Size;
            newtsch.Control.Location = new Point(0, 0);
            newtsch.Control.Show();
            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost OpenDropDown - TSDD AboutToShow");

            newtsdd.Show(location);

            if (MTLogging.Level(100)) Debug.WriteLine($"WinHost OpenDropDown - TSDD Shown");
            newtsch.Focus();

            return host;
        }

        private Point passedLocation { get; set; }
        private ToolStripDropDownDirection passedDirection { get; set; }
        public bool Hosted { get; private set; }
        public DialogButtons Buttons { get; set; }

        /// <summary>
        /// Turns an anchor point and a ToolStripDropDownDirection into the window's top-left corner
        /// using the current size. For a 300x200 form at (1000,500): AboveLeft gives (700,300),
        /// AboveRight gives (1000,300), Left and BelowLeft give (700,500), and Right, BelowRight
        /// and any other value leave (1000,500). Because the result depends on Width and Height, it
        /// has to be recomputed after a resize.
        /// </summary>
        private Point GetAdjustedLocation(ToolStripDropDownDirection direction, Point location)
        {
            Point adjustedLocation = location;
            switch (direction)
            {
            case ToolStripDropDownDirection.AboveLeft:
                adjustedLocation = new Point(location.X - base.Width, location.Y - base.Height);
                break;
            case ToolStripDropDownDirection.AboveRight:
                adjustedLocation = new Point(location.X, location.Y - base.Height);
                break;
            case ToolStripDropDownDirection.BelowRight:
            case ToolStripDropDownDirection.Right:
                break;
            case ToolStripDropDownDirection.BelowLeft:
            case ToolStripDropDownDirection.Left:
                adjustedLocation = new Point(location.X - base.Width, location.Y);
                break;
            }
            return adjustedLocation;
        }

        /// <summary>
        /// Runs before the drop-down closes. It first handles the Mono Return case described below,
        /// then keeps the drop-down open against outside clicks and focus changes while the editor
        /// has a list open. Other close reasons are let through.
        /// </summary>
        private void tsdd_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDIT HOST - tsdd_Closing reason: {e.CloseReason}");
            // On Mono the open drop-down gets the keys first, and Return clicks its one item, this
            // form, closing it before the control being edited has taken the typed value. That
            // control is given the Return first, so the close applies what was typed. An error box it
            // shows for a value it refuses takes the focus; as for an open list, that does not close
            // the drop-down a second time inside this close.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && !HostInitiatedClose)
            {
                // The search follows ActiveControl down through nested container controls to the
                // innermost focused control, which is the one that gets the Enter key.
                Control c = this;
                while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) c = ((ContainerControl)c).ActiveControl;
                // The message is built with Keys.Enter as its wParam and handed to the focused
                // control's PreProcessMessage. InListDropdown is raised only while that call runs,
                // so a nested close it causes is cancelled by the check below.
                Message m = Message.Create(c.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
                InListDropdown = true;
                c.PreProcessMessage(ref m);
                InListDropdown = false;
            }
            // Only AppClicked and AppFocusChange are cancelled. Escape, keyboard, item-click and
            // explicit Close still close the drop-down while a list is open.
            if (InListDropdown)
            {
                switch (e.CloseReason)
                {
                    case ToolStripDropDownCloseReason.AppClicked:
                    case ToolStripDropDownCloseReason.AppFocusChange:
                        e.Cancel = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A counter rather than a flag, so overlapping list opens nest. Two opens and one close
        /// leave the count at 1 and the property true. A decrement that would go below zero is
        /// reset to zero, so an unmatched close leaves the property false.
        /// </summary>
        public bool InListDropdown { get { return inListDropdownCount > 0; } set
            {
                if (value)
                    System.Threading.Interlocked.Increment(ref inListDropdownCount);
                else
                {
                    System.Threading.Interlocked.Decrement(ref inListDropdownCount);
                    if (inListDropdownCount < 0)
                        inListDropdownCount = 0;
                }
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WinHost({Name}) InListDropdown.set={value}, count={inListDropdownCount}");
            } }
        private int inListDropdownCount;

        /// <summary>
        /// Counting happens only for a host with a live drop-down. A top-level host ignores list
        /// opens.
        /// </summary>
        private void host_ListDropdown(object sender, EventArgs e)
        {
            if (this.tsdd == null || this.tsdd.IsDisposed) return;
            InListDropdown = true;
        }

        /// <summary>
        /// The decrement is posted, so the Focus calls at the end of this handler run while the
        /// count is still raised. Any close that these focus changes start in the drop-down is then
        /// cancelled by tsdd_Closing.
        /// </summary>
        private void host_ListDropdownClosed(object sender, EventArgs e)
        {
            if (this.tsdd == null || this.tsdd.IsDisposed) return;
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP - AutoClose = true, FOCUSED = {this.Focused}");

            UIPost((a)=>
            {
                if (IsClosed||IsDisposed)
                    return;
                InListDropdown = false;
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDIT HOST - InListDropdown changed to FALSE");
            });

            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDIT HOST - ListDropDownClosed, tsdd.AutoClose = {tsdd.AutoClose}");

            // Invoke runs the focus change synchronously on the parent's own thread when called
            // from another thread. The form is checked for disposal inside the callback because it
            // may be disposed before the call runs.
            if (DropDownParent != null)
            {
                if (DropDownParent.InvokeRequired)
                {
                    DropDownParent.Invoke(new Action(() =>
                    {
                        if (DropDownParent.IsDisposed) return;

                        DropDownParent?.Focus();
                    }));

                }
                else
                    DropDownParent?.Focus();
            }
            base.Focus();
        }

        /// <summary>
        /// Adding or removing a handler goes straight to the editor's event, so subscribing or
        /// unsubscribing needs Editor to be non-null.
        /// </summary>
        private event EventHandler ListDropdown
        {
            add
            {
                this.Editor.ListDropDown += value;
            }
            remove
            {
                this.Editor.ListDropDown -= value;
            }
        }

        private event EventHandler ListDropdownClosed
        {
            add
            {
                this.Editor.ListDropDownClosed += value;
            }
            remove
            {
                this.Editor.ListDropDownClosed -= value;
            }
        }

        /// <summary>
        /// Runs when the form has closed. If the drop-down did not start this close and is still
        /// showing, HostInitiatedClose is set so that tsdd_Closed clears controls instead of
        /// closing the form again. The drop-down is then sent Escape, closed, disposed and dropped.
        /// In every case the form's child controls are disposed. Failures are reported to the user
        /// as critical.
        /// </summary>
        private void tsddHost_FormClosed(Object sender, FormClosedEventArgs e)
        {
            try
            {
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP HOST - OnFormClosed");

                if (!TSDDtInitiatedClose && this.tsdd != null && !this.tsdd.IsDisposed && this.tsdd.Visible)
                {
                    if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP HOST - OnFormClosed - closing ToolStrip");
                    this.HostInitiatedClose = true;
                    // Mono gives the keyboard back only when the drop-down dismisses itself, as on
                    // Escape; after a plain Close the next key would go to the disposed drop-down.
                    Message esc = Message.Create(tsdd.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
                    tsdd.PreProcessMessage(ref esc);
                    tsdd.Close();
                    tsdd.Dispose();
                    tsdd = null;

                    if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP - tsddHost_FormClosed- Dispose DONE ");
                    ClearDisposeControls();
                }
                else
                {
                    ClearDisposeControls();
                }
            }
            catch (Exception ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex, "TOOLSTRIP HOST Closed");
                MTError.AddError(mtEx);
            }
        }

        /// <summary>
        /// Takes a copy first because Controls.Clear empties the collection being walked. Only
        /// direct children are disposed here, and disposing a control also disposes the controls it
        /// contains. Controls that are already disposed are skipped.
        /// </summary>
        private void ClearDisposeControls()
        {
            List<Control> disposeMeList = new List<Control>();
            foreach (Control c in base.Controls)
            {
                disposeMeList.Add(c);
            }

            base.Controls.Clear();
            foreach (Control dc in disposeMeList)
            {
                if(!dc.IsDisposed)
                    dc.Dispose();
            }

            disposeMeList.Clear();
        }

        /// <summary>
        /// Marshals itself to the UI thread with a synchronous UISend. When the drop-down closed on
        /// its own, it marks TSDDtInitiatedClose so tsddHost_FormClosed does not close it again,
        /// commits edits if required, and closes the form. It then removes and disposes the control
        /// host. The disposal of a self-closed drop-down is posted, so it does not happen while the
        /// drop-down is still raising this event.
        /// </summary>
        private void tsdd_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.UISend((a) => { 
                    tsdd_Closed(sender, e);
                });
            }
            else
            {
                try
                {
                    if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP - OnClosed - HostInitiated={HostInitiatedClose}");
                    if (!HostInitiatedClose)
                    {
                        this.TSDDtInitiatedClose = true;

                        // Example: with RealTimeUpdates false and ResultOnClose set to OK,
                        // clicking outside the drop-down applies the edits. With the default
                        // ResultOnClose of Cancel, unapplied edits are dropped when the drop-down
                        // closes.
                        if (!this.RealTimeUpdates && this.ResultOnClose == DialogResult.OK)
                        {
                            Apply();
                            DialogResult = ResultOnClose;
                        }
                        this.Close();
                    }
                    else
                    {
                        try
                        {
                            this.Controls.Clear();
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, "TOOLSTRIP Clear");
                            MTError.AddError(mtEx);
                        }
                    }

                    if (this.tsdd == null || this.tsdd.IsDisposed) return;

                    if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"TOOLSTRIP - OnClosed - Dispose Started");
                    // Index 0 is the one ToolStripControlHost that OpenDropDown added.
                    this.tsdd.Items.RemoveAt(0);
                    try
                    {
                        tsch.Dispose();
                    }
                    catch (Exception){}
                    tsch = null;
                    if (TSDDtInitiatedClose)
                    {
                        var dd = this.tsdd;
                        this.tsdd = null;
                        SyncContext.Post((s) => { if (!dd.IsDisposed) dd.Dispose(); }, null);
                    }
                }
                catch (Exception ex)
                {
                    MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, "TOOLSTRIP Close");
                    MTError.AddError(mtEx);
                }
            }
        }

        /// <summary>
        /// HostInitiatedClose is set when the form closes the drop-down, and TSDDtInitiatedClose
        /// when the drop-down closes the form. Each handler checks the other flag so that neither
        /// close path starts the other a second time.
        /// </summary>
        private bool HostInitiatedClose;
        private bool TSDDtInitiatedClose;

        /// <summary>
        /// The getter derives the editor area from the current window size. Example: a 460x250
        /// window with WidthExtra 2, PanelHeight 47 and HeightExtra 3 gives 458x200. The setter
        /// stores a fixed size that, once it is not empty, replaces the editor's NeededWidth and
        /// NeededHeight when the window is sized.
        /// </summary>
        public Size EditorSize
        {
            get { return new Size(base.Size.Width - WidthExtra, base.Size.Height - PanelHeight - HeightExtra); }
            set { _editorSize = value; }
        }
        private Size _editorSize = Size.Empty;

        /// <summary>
        /// Write-once: the first assignment in Editor_NeededSizeChanged is kept and later
        /// assignments are ignored. It reads 0 until it is first set, so the height of the panels
        /// is fixed from the first layout.
        /// </summary>
        private int PanelHeight { get { return _panelHeight.GetValueOrDefault(); } set { if (!_panelHeight.HasValue) _panelHeight = value; } }
        private int? _panelHeight;

        /// <summary>
        /// Runs whenever the editor's needed size changes. It chooses which buttons are visible,
        /// lays them out from right to left, works out the window size from the editor, the panels
        /// and the border, sets a minimum width, resizes the form (and, when hosted, the drop-down
        /// and control host), and then places it again. Errors are logged, or ignored if the form
        /// is already closed.
        /// </summary>
        private void Editor_NeededSizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WinHost Editor_NeededSizeChanged - START");

                // The panel is hidden for exactly None, and also for Default when RealTimeUpdates
                // is on. Default otherwise shows OK and Cancel, and shows Apply only when
                // AutoClose is off.
                if (Buttons == WinHost.DialogButtons.None || (RealTimeUpdates && Buttons == WinHost.DialogButtons.Default))
                {
                    panelControl.Visible = false;
                }
                else
                {
                    panelControl.Visible = true;
                    if (Buttons == WinHost.DialogButtons.Default)
                    {
                        btOK.Visible = btCancel.Visible = true;
                        btCompareSymbol.Visible = btClear.Visible = btQuickShare.Visible = false;

                        btApply.Visible = !AutoClose;
                    }
                    else
                    {
                        // Any other value is read flag by flag. For example, OK|Cancel|Clear shows
                        // exactly those three buttons. A value combining None with other flags
                        // also lands here.
                        btCompareSymbol.Visible = Buttons.HasFlag(DialogButtons.CompareSymbol);
                        btClear.Visible = Buttons.HasFlag(DialogButtons.Clear);
                        btQuickShare.Visible = Buttons.HasFlag(DialogButtons.QuickShare);
                        btOK.Visible = Buttons.HasFlag(DialogButtons.OK);
                        btCancel.Visible = Buttons.HasFlag(DialogButtons.Cancel);
                        btApply.Visible = Buttons.HasFlag(DialogButtons.Apply);

                        if (btQuickShare.Visible)
                        {
                            StringBuilder tt = new StringBuilder();
                            string qst=null;
                            // If no display string is found, qst stays null and interpolates as
                            // empty text in the tooltip.
                            MTShortcuts.TryGetShortcutDisplayString(MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Global_QuickShare), out qst);

                            tt.Append("Set Quick Share to specify the current share options as being the ones you want to use going forward for \"Quick Share\". ");
                            tt.Append($"Once set, hitting {qst} will immediately execute the Quick Share for whatever screen you are on, without bringing up this window.");
                            WinToolTip.SetToolTip(this.btQuickShare, tt.ToString());
                        }
                    }
                }

                // A hosted caption adds its strip height and its label width plus the label's left
                // margin on both sides. With Left 3 and width 43 that gives 3*2+43 = 49.
                int hostedcaptiontextwidth = 0;
                int hostedcaptionheight = 0;
                int winWidth = 0;
                int winHeight = 0;
                if (Hosted)
                {
                    hostedcaptionheight = panelCaption.Height;
                    hostedcaptiontextwidth = (labelCaption.Left*2) + labelCaption.Width;
                }

                int controlsWidth = hostedcaptiontextwidth;
                // Apply, Cancel, OK and Compare Symbol are placed leftwards from the panel's right
                // edge with a 3 px gap before each. Clear is pinned at x=2. Quick Share only adds
                // to the width total. Example: a 458 px panel with Default buttons and AutoClose
                // off puts Apply at 380, Cancel at 302 and OK at 224, and cw = 3+78*3 = 237.
                if (this.panelControl.Visible)
                {
                    // The gap right of Apply in the designer layout, 458-380-75 = 3 px, is used as
                    // the spacing between every pair of buttons. It is taken from the designer's
                    // figures: Mono leaves a hidden anchored button where it was when the panel is
                    // resized, so a hidden Apply no longer tells the gap.
                    int leftRightMargin = 458 - 380 - 75;
                    int rightPos = panelControl.Width;
                    int cw = leftRightMargin;
                    if (btApply.Visible)
                    {
                        rightPos -= (leftRightMargin + btApply.Width);
                        btApply.Left = rightPos;
                        cw += btApply.Width + leftRightMargin;
                    }
                    if (btCancel.Visible)
                    {
                        rightPos -= (leftRightMargin + btCancel.Width);
                        btCancel.Left = rightPos;
                        cw += btCancel.Width + leftRightMargin;
                    }
                    if (btOK.Visible)
                    {
                        rightPos -= (leftRightMargin + btOK.Width);
                        btOK.Left = rightPos;
                        cw += btOK.Width + leftRightMargin;
                    }
                    if (btCompareSymbol.Visible)
                    {
                        rightPos -= (leftRightMargin + btCompareSymbol.Width);
                        btCompareSymbol.Left = rightPos;
                        cw += btCompareSymbol.Width + leftRightMargin;
                    }
                    if (btClear.Visible)
                    {
                        btClear.Left = 2;
                        cw += btClear.Width + leftRightMargin;
                    }
                    if (btQuickShare.Visible)
                    {
                        rightPos -= (leftRightMargin + btQuickShare.Width);
                        cw += btQuickShare.Width + leftRightMargin;
                    }
                    controlsWidth = Math.Max(controlsWidth, cw);
                }
                // Without a fixed EditorSize, PanelHeight is fixed on the first call to the
                // caption height (hosted only) plus the button panel height when it is visible.
                // Example: 19+28 = 47, so an editor needing 300x200 gives a 300x247 window before
                // the border is added.
                if (_editorSize.IsEmpty)
                {
                    if (this.panelControl.Visible)
                    {
                        hostedcaptionheight += panelControl.Height;
                    }
                    PanelHeight = hostedcaptionheight;
                    winWidth = Editor.NeededWidth;
                    winHeight = Editor.NeededHeight + PanelHeight;
                }
                else
                {
                    winWidth = (_editorSize).Width;
                    winHeight = ((_editorSize).Height + PanelHeight);
                }

                // The window is never narrower than the button row or the hosted caption text.
                if(winWidth< controlsWidth)
                    winWidth = controlsWidth;

                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WinHost Editor_NeededSizeChanged Width={Width}, Height={Height}, ClientWidth={ClientSize.Width}, ClientHeight={ClientSize.Height}");
                // The border thickness is the gap between window size and client size, recorded on
                // the first call only. HeightExtra stays 0 for a hosted form because its setter
                // ignores hosted forms.
                WidthExtra = Width - ClientSize.Width;
                HeightExtra = Height - ClientSize.Height;
                winWidth += WidthExtra;
                winHeight += HeightExtra;


                // A hosted form inside a drop-down resizes the drop-down (its Parent) and itself
                // to the same size.
                if (Hosted && Parent != null)
                {
                    Parent.Width = winWidth;
                    Parent.Height = winHeight;
                    Width = winWidth;
                    Height = winHeight;
                    // The item holding the form takes its size too; Mono's control host does not
                    // follow its control's size.
                    tsch.Size = Size;
                }
                else
                {
                    Width = winWidth;
                    Height = winHeight;
                }
                // The window's minimum width becomes the button-row width, while its minimum
                // height keeps its existing value.
                this.MinimumSize = new Size(controlsWidth, this.MinimumSize.Height);

                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WinHost Editor_NeededSizeChanged - END Width={Width}, Height={Height}, newWidth={winWidth}, newHeight={winHeight}, NeededWidth={Editor.NeededWidth}, NeededHeight={Editor.NeededHeight}, PanelHeight={PanelHeight}");
                // Fill is set only after the window size is final, so the editor takes up the
                // space left by the caption and button panels.
                Editor.Dock = DockStyle.Fill;
                // A hosted form that is not yet inside a drop-down is not moved here. OpenDropDown
                // places the drop-down itself.
                if(!Hosted || Parent != null)
                {
                    // The corner is worked out again from the final size, because the above-left
                    // and left directions depend on width and height. A hosted form moves its
                    // drop-down, which was placed before the editor had its size.
                    var loc = GetAdjustedLocation(passedDirection, passedLocation);
                    var outrect = new Rectangle(loc, Size);
                    PRIRONOR.Shared.MTUtil.ValidateWinPosition(passedLocation, ref outrect);
                    (Hosted ? Parent : this).Location = outrect.Location;
                    Size = outrect.Size;
                }
            }
            catch (Exception ex)
            {
                if (IsDisposed || IsClosed) return;
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return;
            }
        }
        public int WidthExtra { get { return _widthExtra.GetValueOrDefault(); } set { if (!_widthExtra.HasValue) _widthExtra = value; } }
        int? _widthExtra;

        public int HeightExtra { get { return _heightExtra.GetValueOrDefault(); } set { if (!_heightExtra.HasValue && !Hosted) _heightExtra = value; } }
        int? _heightExtra;

        /// <summary>
        /// After the base handling, Apply is enabled only if the editor is dirty, OK becomes the
        /// AcceptButton when OKOnEnter is set, and the caption is copied to both the label and the
        /// window title. The editor's OnShown is posted, so it runs after the form's own shown
        /// processing, and it is skipped if the form has closed by then.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            btApply.Enabled = IsDirty;

            if (OKOnEnter)
                AcceptButton = btOK;

            labelCaption.Text = Caption;
            Text = Caption;

            UIPost((a) =>
            {
                if (IsClosed || IsDisposed || Editor == null)   return;
                Editor?.OnShown(EventArgs.Empty);
            });
        }

        /// <summary>
        /// On Mono a ConfigureNotify of the host's window that comes late, with a size the form has
        /// since left, makes Mono send the form SC_SIZE (or SC_MOVE); the form answers by closing
        /// every open drop-down, this host's own too, which disposes the host in the middle of that
        /// message. A hosted form is never sized or moved by the user, so these are not passed on.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Masking WParam with 0xFFE0 clears its low five bits, so both 0xF000 and 0xF010
            // match. Other system commands, and every message to a non-hosted form, go to the base
            // handler.
            if (Hosted && m.Msg == 0x112 && ((int)m.WParam & 0xFFE0) == 0xF000) return;
            base.WndProc(ref m);
        }


        /// <summary>
        /// Keeps the Apply button enabled exactly while the editor reports unapplied changes.
        /// </summary>
        private void Editor_IsDirtyChanged(object sender, EventArgs e)
        {
            btApply.Enabled = IsDirty;
        }

        private void Editor_ParameterChanged(Object sender, PropertyChangedEventArgs e)
        {
            OnParameterChanged(e.PropertyName);
        }

        private bool IsDirty
        {
            get { return Editor.IsDirty; }
        }

        /// <summary>
        /// Calls Editor.Apply only when the editor is dirty, then raises ParameterChanged with a
        /// null name whatever Apply returned. It returns the editor's result, or true when there
        /// was nothing to apply. OK and Compare Symbol close the form only when this returns true.
        /// </summary>
        private bool Apply()
        {
            if (IsDirty)
            {
                bool ret =  Editor.Apply();
                OnParameterChanged(null);
                return ret;
            }
            else return true;
        }

        public bool RealTimeUpdates { get; set; }

        /// <summary>
        /// For a hosted form with a drop-down, the value is mirrored onto tsdd.AutoClose. For a
        /// top-level form, OnDeactivate closes the window when this is true. It also hides Apply
        /// among the Default buttons and changes how ProcessDialogKey treats Alt.
        /// </summary>
        public bool AutoClose
        {
            get { return _autoClose; }
            set
            {
                _autoClose = value;
                if (Hosted && tsdd != null)
                {
                    tsdd.AutoClose = value;
                }
            }
        }
        private bool _autoClose = true;

        /// <summary>
        /// Passed straight through to the editor, so it cannot be used after OnFormClosed has set
        /// Editor to null.
        /// </summary>
        public object[] Params { get => Editor.Params; set => Editor.Params = value; }

        public String Caption { get; set; }

        /// <summary>
        /// Defaults to Cancel. Unless it is set to OK, a close that does not come from the OK
        /// button leaves unapplied edits uncommitted, both in tsdd_Closed and in OnFormClosing.
        /// </summary>
        public DialogResult ResultOnClose { get { return _resultOnClose; } set { _resultOnClose = value; } }
        private DialogResult _resultOnClose = DialogResult.Cancel;

        private void btCompareSymbol_Click(object sender, EventArgs e)
        {
            CompareSymbol();
        }

        /// <summary>
        /// Called by the Clear button. If it is null, the click does nothing.
        /// </summary>
        public Action ClearSelection;
        private void btClear_Click(object sender, EventArgs e)
        {
            if (ClearSelection != null)
                ClearSelection();
        }

        private void btOK_Click(Object sender, EventArgs e)
        {
            OK();
        }
        private void btApply_Click(Object sender, EventArgs e)
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - APPLY Click");
            Apply();

            // After applying, the Apply button follows the editor's dirty state, and the
            // drop-down's AutoClose is set back to the host's value.
            btApply.Enabled = IsDirty;
            // Apply keeps the drop-down's AutoClose in line with the AutoClose property.
            if (tsdd != null)
                tsdd.AutoClose = AutoClose;
        }
        private void btCancel_Click(Object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Applies the edits and, if that succeeds, closes with DialogResult.Yes. OnFormClosing
        /// skips its own Apply when it sees Yes.
        /// </summary>
        internal void CompareSymbol()
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - COMPARE SYMBOL Click");
            if (Apply())
            {
                DialogResult = DialogResult.Yes;
                Close();
            }
        }


        private void btQuickShare_Click(Object sender, EventArgs e)
        {
            SetQuickShare();
        }

        /// <summary>
        /// Toggles on each click. When on, the button shows a green check with right-aligned text;
        /// when off, it shows no image and centred text. Listeners get ParameterChanged with the
        /// name "QuickSharetSelected".
        /// </summary>
        public bool QuickSharetSelected { get; protected set; }
        internal void SetQuickShare()
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - SetQuickShare Click");

            QuickSharetSelected = !QuickSharetSelected;
            if (QuickSharetSelected)
            {
                btQuickShare.Image = Properties.Resources.CheckGreen2;
                btQuickShare.TextAlign = ContentAlignment.MiddleRight;
            }
            else
            {
                btQuickShare.Image = null;
                btQuickShare.TextAlign = ContentAlignment.MiddleCenter;
            }
            OnParameterChanged("QuickSharetSelected");
        }




        /// <summary>
        /// Hides the tooltip unless the form is closed or disposed. Reading WinToolTip creates the
        /// tooltip if it does not exist yet. Errors are reported to the user.
        /// </summary>
        private void CellToolTipHide()
        {
            try
            {
                if (IsClosed || IsDisposed) return; 
                WinToolTip?.Hide();
            }
            catch (Exception ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                MTError.AddError(mtEx);
                return;
            }
        }

        /// <summary>
        /// Created lazily on first read, configured as a balloon with a 500 px maximum width, and
        /// themed to match this form. If an exception is thrown while it is built, it is reported
        /// and whatever was already assigned to the field is returned.
        /// </summary>
        private C1SuperTooltip WinToolTip
        {
            get
            {
                if (_winToolTip == null)
                {
                    try
                    {
                        this._winToolTip = new C1SuperTooltip();
                        _winToolTip.InitialDelay = 700;
                        _winToolTip.ReshowDelay = 700;
                        _winToolTip.UseFading = false;
                        this._winToolTip.AutomaticDelay = 1000;
                        this._winToolTip.AutoPopDelay = 5000;
                        this._winToolTip.HitTestVisible = false;
                        this._winToolTip.IsBalloon = true;
                        this._winToolTip.UseFading = false;
                        this._winToolTip.MaximumWidth = 500;

                        MTRegWin.MTRibbonForm.ThemeTheControl(this, this._winToolTip);
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                        MTError.AddError(mtEx);
                    }
                }
                return _winToolTip;
            }
        }

        private C1SuperTooltip _winToolTip;

        /// <summary>
        /// Applies the edits and closes with DialogResult.OK only if that succeeds. A failed Apply
        /// leaves the window open.
        /// </summary>
        internal void OK()
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - OK Click");
            if (Apply())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        /// <summary>
        /// Closes with DialogResult.Cancel only when Editor.Cancel returns true. A null editor
        /// counts as false, so nothing happens after close. Exceptions are logged.
        /// </summary>
        internal void Cancel()
        {
            try
            {
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - CANCEL Click");
                bool b = Editor?.Cancel() ?? false;
                if (b)
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return;
            }

        }

        /// <summary>
        /// Raised with the editor's own property names, with null after Apply, and with
        /// "QuickSharetSelected" from the Quick Share toggle.
        /// </summary>
        public event PropertyChangedEventHandler ParameterChanged;

        private void OnParameterChanged(string paramName)
        {
            ParameterChanged?.Invoke(this, new PropertyChangedEventArgs(paramName));
        }

        /// <summary>
        /// Takes a snapshot of the handler list first, then raises the event in a posted callback
        /// that is skipped if the form has closed meanwhile.
        /// </summary>
        private void OnParameterChangedAsync(string paramName)
        {
            PropertyChangedEventHandler _event = ParameterChanged;
            if (_event != null)
            {
                UIPost((a) =>
                {
                    if (IsClosed || this.IsDisposed) return;
                    _event(this, new PropertyChangedEventArgs(paramName));
                });
            }
        }

        /// <summary>
        /// Queues the callback on the captured context and returns without waiting. It returns
        /// false if the form is closed or disposed, or if posting throws. An
        /// InvalidOperationException is counted and, unless the caller chose other actions, shown
        /// to the user and logged. An InvalidAsynchronousStateException is only logged. The
        /// delegate is cast, so it must be a SendOrPostCallback.
        /// </summary>
        public bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed) return false;
            try
            {
                SyncContext.Post((SendOrPostCallback)code, state);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = MTErrorObj.Actions.ShowToUser;
                    errorAction |= MTErrorObj.Actions.Log;
                }
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}");
                MTError.AddError(mtEx);

                return false;
            }
            catch (InvalidAsynchronousStateException ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return false;
            }
        }
        /// <summary>
        /// The same as the Delegate overload, but it takes a typed callback, so no cast is needed.
        /// </summary>
        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed) return false;
            try
            {
                SyncContext.Post(code, state);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = MTErrorObj.Actions.ShowToUser;
                    errorAction |= MTErrorObj.Actions.Log;
                }
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}");
                MTError.AddError(mtEx);

                return false;
            }
            catch (InvalidAsynchronousStateException ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return false;
            }
        }


        /// <summary>
        /// Like UIPost but uses Send, so the caller waits until the callback has run on the UI
        /// thread. tsdd_Closed uses it to re-enter itself on that thread. The delegate must be a
        /// SendOrPostCallback because it is cast to one.
        /// </summary>
        public bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed) return false;
            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = MTErrorObj.Actions.ShowToUser;
                    errorAction |= MTErrorObj.Actions.Log;
                }
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}");
                MTError.AddError(mtEx);

                return false;
            }
            catch (InvalidAsynchronousStateException ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return false;
            }
        }
        /// <summary>
        /// The typed-callback form of UISend, with the same guards and error handling.
        /// </summary>
        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed) return false;
            try
            {
                SyncContext.Send(code, state);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = MTErrorObj.Actions.ShowToUser;
                    errorAction |= MTErrorObj.Actions.Log;
                }
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}");
                MTError.AddError(mtEx);

                return false;
            }
            catch (InvalidAsynchronousStateException ex)
            {
                MTErrorObj mtEx = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(mtEx);
                return false;
            }
        }

        /// <summary>
        /// Counts the InvalidOperationException failures from all four UIPost and UISend methods.
        /// The count is included in each error report.
        /// </summary>
        public long PostErrorCount => _postErrorCount;
        private long _postErrorCount;

        public SynchronizationContext SyncContext => _syncContext;
        private readonly SynchronizationContext _syncContext = null;
        public TaskScheduler UITaskScheduler => _uiTaskScheduler;
        private readonly TaskScheduler _uiTaskScheduler = null;
        /// <summary>
        /// When true, Enter runs OK through ProcessDialogKey and OnShown makes OK the AcceptButton.
        /// </summary>
        public bool OKOnEnter = true;

        /// <summary>
        /// Alt+F4 closes the form directly, hosted or not. The comparison is exact, so adding Shift
        /// or Control does not match. All other keys go to the base class, and the result is
        /// traced.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if ((int)keyData == ((int)Keys.Alt + (int)Keys.F4))
            {
                Close();
                return true;
            }
            bool retVal = base.ProcessCmdKey(ref msg, keyData);
            if (MTLogging.Level(100)) Trace.WriteLine($"WIN HOST ProcessCmdKey - keyData(code)={(int)keyData} keyData={keyData}, result={retVal}", "~INF~");
            return retVal;
        }

        /// <summary>
        /// Commits edits when the form closes with any result except Cancel, RealTimeUpdates is off
        /// and ResultOnClose is OK. Yes is skipped because Compare Symbol has already applied.
        /// Example: a plain Close with DialogResult None applies. Focus moves to OK before Apply,
        /// and a second Apply after tsdd_Closed does nothing if the editor is no longer dirty.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult != DialogResult.Cancel && !RealTimeUpdates && ResultOnClose == DialogResult.OK)
            {
                if (DialogResult != DialogResult.Yes)
                {
                    btOK.Focus();
                    Apply();
                    DialogResult = this.ResultOnClose;
                }
            }
        }
        /// <summary>
        /// Set once OnFormClosed has run the base handlers. Posted callbacks and the UIPost and
        /// UISend methods check it to stop work on a closed form.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// TopMost and Owner are cleared before the base raises FormClosed, which also runs
        /// tsddHost_FormClosed. IsClosed is set, and the editor removed and disposed, only after
        /// those handlers return.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"EDITOR HOST - OnFormClosed");
            TopMost = false;
            Owner = null;
            base.OnFormClosed(e);
            this.IsClosed = true;
            if (Editor != null)
            {
                panelFull.Controls.Remove(Editor);
                Editor.Dispose();
                Editor = null;
            }
        }

        /// <summary>
        /// While no list is open, Escape posts Cancel instead of running it inline, and Enter runs
        /// OK if OKOnEnter is set and the OK button can take focus. A hidden OK button cannot, so
        /// Enter then falls through. Alt alone (with AutoClose), Alt with Menu, and Alt+Control
        /// such as AltGr (with AutoClose) return false without reaching the base handler.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape && !InListDropdown)
            {
                UIPost((a) =>
                {
                    if (IsClosed || IsDisposed) return;
                    Cancel();
                });
                return true;
            }
            if (keyData == Keys.Enter && OKOnEnter && !InListDropdown)
            {
                if (btOK.Focus())
                {
                    OK();
                    return true;
                }
            }

            if (AutoClose && (int)keyData == ((int)Keys.Alt))
                return false;
            if((int)keyData == ((int)Keys.Alt + (int)Keys.Menu))
                return false;
            if (AutoClose && ((int)keyData & ((int)Keys.Alt + (int)Keys.Control)) == ((int)Keys.Alt + (int)Keys.Control) )
            {
                if (PRIRONOR.Util.MTLogging.Level(100)) Debug.WriteLine($"WIN HOST - ALT+CTRL Hit (ALT Gr).  Exact keyData is: {keyData}");
                return false;
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// The request goes to the current help system with this form as the help context, which
        /// carries HelpCustomContext. The base handler runs afterwards.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (MTLogging.Level(10))
                Trace.WriteLine($"WinHost.OnHelpRequested - Name={Name} FOCUS: {(ActiveControl ?? this).Name}", "~INF~");
            HelpProvider.HelpSystem.Current.OnHelpRequested(this, hevent);
            base.OnHelpRequested(hevent);
        }
        public string HelpCustomContext { get; set; }

        /// <summary>
        /// The setter copies the host's AutoClose onto each new non-null drop-down. Null is
        /// accepted and leaves nothing to update.
        /// </summary>
        public ToolStripDropDown tsdd
        {
            get {  return _tsdd; }
            set
            {
                _tsdd = value;
                if(value!=null)
                    _tsdd.AutoClose = AutoClose;
            }
        }
        /// <summary>
        /// A public field, so writing it directly skips the AutoClose copy that the tsdd setter
        /// does.
        /// </summary>
        public ToolStripDropDown _tsdd = null;
        public ToolStripControlHost tsch = null;
        /// <summary>
        /// Resolved in the constructor to a Form where one can be found. It receives focus back
        /// when an editor list closes.
        /// </summary>
        public Control DropDownParent = null;

        /// <summary>
        /// Wired to the caption strip and its label. A left-button press releases mouse capture and
        /// sends the drop-down's window a non-client button-down on its caption, so the system
        /// drags the whole drop-down. With no drop-down attached, nothing happens.
        /// </summary>
        private void control_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && tsdd != null)
            {
                WinAPI.ReleaseCapture();
                WinAPI.SendMessage(tsdd.Handle, WinAPI.WM_NCLBUTTONDOWN, (UIntPtr)WinAPI.HT_CAPTION, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Only a top-level form with AutoClose on closes when it loses activation. That path calls
        /// Close without the base handler, so no Deactivate event is raised. Hosted and
        /// already-closed forms just run the base handler.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            if (Hosted || IsClosed)
            {
                base.OnDeactivate(e);
            }
            else if (AutoClose)
            {
                Close();
            }
            else
                base.OnDeactivate(e);
        }




        #region Designer

        /// <summary>
        /// Disposes the designer components and then the base form. Any exception thrown during
        /// disposal is swallowed.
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
                if (!IsDisposed)
                    ClearDisposeControls();
            }
            catch (Exception) { }
        }

        private IContainer components = null;
        public MTC1Button btOK;
        public MTC1Button btCancel;
        private MTC1Button btApply;
        private System.Windows.Forms.Panel panelControl;
        private System.Windows.Forms.Panel panelFull;
        public MTC1Button btCompareSymbol;
        public MTC1Button btClear;
        public MTC1Button btQuickShare;
        public System.Windows.Forms.Panel panelCaption;
        public System.Windows.Forms.Label labelCaption;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btOK = new MTC1Button();
            this.btCancel = new MTC1Button();
            this.btApply = new MTC1Button();
            this.panelCaption = new Panel();
            this.labelCaption = new Label();
            this.panelControl = new Panel();
            this.btQuickShare = new MTC1Button();
            this.btCompareSymbol = new MTC1Button();
            this.btClear = new MTC1Button();
            this.panelFull = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btApply)).BeginInit();
            this.panelCaption.SuspendLayout();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btQuickShare)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCompareSymbol)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btClear)).BeginInit();
            panelFull.SuspendLayout();
            SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.btOK.Location = new Point(218, 3);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(299, 3);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // 
            // btApply
            // 
            this.btApply.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.btApply.Location = new Point(380, 3);
            this.btApply.Name = "btApply";
            this.btApply.Size = new Size(75, 23);
            this.btApply.TabIndex = 3;
            this.btApply.Text = "Apply";
            this.btApply.UseVisualStyleBackColor = true;
            this.btApply.Click += new EventHandler(this.btApply_Click);
            // 
            // panelCaption
            // 
            this.panelCaption.Controls.Add(this.labelCaption);
            this.panelCaption.Dock = DockStyle.Top;
            this.panelCaption.Location = new Point(0, 0);
            this.panelCaption.Name = "panelCaption";
            this.panelCaption.Size = new Size(458, 19);
            this.panelCaption.TabIndex = 4;
            this.panelCaption.BackColorChanged += new EventHandler(this.PanelCaption_BackColorChanged);
            this.panelCaption.MouseDown += new MouseEventHandler(this.control_MouseDown);
            // 
            // labelCaption
            // 
            this.labelCaption.AutoSize = true;
            this.labelCaption.Location = new Point(3, 3);
            this.labelCaption.Name = "labelCaption";
            this.labelCaption.Size = new Size(43, 13);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "Caption";
            this.labelCaption.MouseDown += new MouseEventHandler(this.control_MouseDown);
            // 
            // panelControl
            // 
            this.panelControl.Controls.Add(this.btQuickShare);
            this.panelControl.Controls.Add(this.btCompareSymbol);
            this.panelControl.Controls.Add(this.btClear);
            this.panelControl.Controls.Add(this.btApply);
            this.panelControl.Controls.Add(this.btCancel);
            this.panelControl.Controls.Add(this.btOK);
            this.panelControl.Dock = DockStyle.Bottom;
            this.panelControl.Location = new Point(0, 270);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new Size(458, 28);
            this.panelControl.TabIndex = 5;
            // 
            // btQuickShare
            // 
            this.btQuickShare.ImageAlign = ContentAlignment.MiddleLeft;
            this.btQuickShare.Location = new Point(3, 3);
            this.btQuickShare.Name = "btQuickShare";
            this.btQuickShare.Size = new Size(93, 23);
            this.btQuickShare.TabIndex = 5;
            this.btQuickShare.Text = "&Quick Share";
            this.btQuickShare.UseVisualStyleBackColor = true;
            this.btQuickShare.Click += new EventHandler(this.btQuickShare_Click);
            // 
            // btCompareSymbol
            // 
            this.btCompareSymbol.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.btCompareSymbol.Location = new Point(105, 3);
            this.btCompareSymbol.Name = "btCompareSymbol";
            this.btCompareSymbol.Size = new Size(107, 23);
            this.btCompareSymbol.TabIndex = 4;
            this.btCompareSymbol.Text = "&Compare Symbol";
            this.btCompareSymbol.UseVisualStyleBackColor = true;
            this.btCompareSymbol.Click += new EventHandler(this.btCompareSymbol_Click);
            // 
            // btClear
            // 
            this.btClear.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.btClear.Location = new Point(5, 3);
            this.btClear.Name = "btClear";
            this.btClear.Size = new Size(75, 23);
            this.btClear.TabIndex = 4;
            this.btClear.Text = "&Clear";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new EventHandler(this.btClear_Click);
            // 
            // panelFull
            // 
            this.panelFull.Controls.Add(this.panelControl);
            this.panelFull.Controls.Add(this.panelCaption);
            this.panelFull.Dock = DockStyle.Fill;
            this.panelFull.Location = new Point(0, 0);
            this.panelFull.Name = "panelFull";
            this.panelFull.Size = new Size(458, 298);
            this.panelFull.TabIndex = 6;
            // 
            // WinHost
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(458, 298);
            this.Controls.Add(panelFull);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WinHost";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "IndEditorHost";
            this.VisualStyle = VisualStyle.Custom;
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btApply)).EndInit();
            this.panelCaption.ResumeLayout(false);
            this.panelCaption.PerformLayout();
            this.panelControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btQuickShare)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCompareSymbol)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btClear)).EndInit();
            panelFull.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Exposes Control.IsDisposed as the IUIThreading member of the same name.
        /// </summary>
        bool PRIRONOR.Util.IUIThreading.IsDisposed => IsDisposed;

        #endregion


        private void PanelCaption_BackColorChanged(object sender, EventArgs e)
        {
        }

        private void MakeEditorVisible(object state)
        {
            if (IsClosed || IsDisposed) return;
            Editor.Visible = true;
        }

        /// <summary>
        /// Default is 0 and means the standard OK and Cancel row, with Apply added when AutoClose
        /// is off. None hides the panel only when it is the whole value. The remaining flags
        /// combine: OK|Cancel|Clear = 2+4+64 = 70.
        /// </summary>
        [Flags]
        public enum DialogButtons
        {
            Default = 0,
            None = 1,
            OK = 2,
            Cancel = 4,
            Apply = 8,
            CompareSymbol = 16,
            QuickShare = 32,
            Clear = 64,
        }
    }
}
