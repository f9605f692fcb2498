/*
 * Builds a borderless form where the user picks one or two colors, and shows it inside a
 * ToolStripDropDown through a ToolStripControlHost. OpenDropDown creates the host, dropdown and
 * control host, links them, offsets the anchor point by the opening direction and shows the
 * dropdown. The host form and the dropdown can each close first, so two flags let each close
 * handler tell which side started the close, and each side closes the other only once. Changes
 * from the color combs, the custom ColorDialog or the Original/Current/Default swatches update
 * SelectedColor1/SelectedColor2 and raise ParameterChanged. Callers seed the swatches with
 * SetColors. The constructor captures the thread's SynchronizationContext, which UIPost and UISend
 * later use.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using DevComponents.DotNetBar.ColorPickers;

namespace PRIRONOR.ChartPattern
{
    /// <summary>
    /// This is the Color Picker Host for IQXP - the back end support that implements the custom color dialog 
    /// </summary>
    public class IQXPColorPickHost : MTRibbonForm, IHelpContext
    {
        const int ITEMS_PER_COL = 5;    //Maximum number of standard colors that can fit per column within this picker
        const int ITEM_SIZE = 23;       // Size of each color item in the dropdown
        const int ITEM_SPACING = 3;     // Spacing between each color item in the drop down
        const int MIN_HEIGHT_PADDING = 0; // Constant used to add empty space at the bottom of the host

        /// <summary>
        /// Holds the Parent's location at mouse-down; panelFull_MouseMove places the Parent at this
        /// point plus the cursor's movement since then.
        /// </summary>
        private Point InitWindowLoc = new Point();

        #region ControlImps
        /// <summary>
        /// Added to the width computed in OnLoad, which leaves a small gap past the right edge of
        /// the last color comb.
        /// </summary>
        int                          MIN_WIDTH_PADDING = 4;
        C1.Win.C1SplitContainer.C1SplitterPanel[] splitPanels = null;

        /// <summary>
        /// Set only by tsddHost_FormClosed just before it closes the dropdown, so tsdd_Closed knows
        /// the form is already closing and does not close it again.
        /// </summary>
        bool HostInitiatedClose = false;            // used to signal host initiatedClose
        /// <summary>
        /// Set only by tsdd_Closed just before it closes the form, so tsddHost_FormClosed does not
        /// try to close the dropdown that is already closing.
        /// </summary>
        bool TSDDtInitiatedClose = false;           // used to signal toolStrip dropdown initiatedClose
        /// <summary>
        /// Starts true to match the dropdown, because OpenDropDown sets tsdd.AutoClose directly
        /// rather than through the AutoClose property.
        /// </summary>
        bool _autoClose = true;
        /// <summary>
        /// Read only in tsdd_Closed. Nothing in this class assigns it except the ResultOnClose
        /// setter.
        /// </summary>
        DialogResult _resultOnClose = DialogResult.Cancel;

        /// <summary>
        /// Both references are filled in by OpenDropDown after construction and cleared in
        /// tsdd_Closed, so they are null for a host built with the constructor alone.
        /// </summary>
        ToolStripDropDown tsdd = null;              // the tool strip dropdown that hosts this form
        ToolStripControlHost tsch = null;           // the control host placed within the tool strip dropdown

        /// <summary>
        /// Read only in tsdd_Closed. When it is false and ResultOnClose is OK, Apply runs as the
        /// dropdown closes.
        /// </summary>
        public bool RealTimeUpdates { get; set; }

        #endregion ControlImps

        /// <summary>
        /// Creates a new instance of a tool strip based drop down control with all of the actual functionality of this IQ standard color picker
        /// </summary>
        /// <param name="dropdownParent">Parent control that this is being created for - used for lookandfeel, fonts, size, back color, etc</param>
        /// <param name="location">Where within the dropdownParent this control should be positioned</param>
        /// <param name="direction">The opening direction for this ToolStripDropDown</param>
        /// <param name="_sName1">Caption for the first color</param>
        /// <param name="_sName2">Caption for the second color - when empty only one color is offered</param>
        /// <param name="realTime">True if changes are applied as they happen</param>
        /// <returns>A Reference to the new instance of this dropdown host - needed if you want to perform additional operations on the host after creation</returns>
        public static IQXPColorPickHost OpenDropDown(Control dropdownParent,
                                                   Point location,
                                                   ToolStripDropDownDirection direction,
                                                   string _sName1, string _sName2, bool realTime)
        {
            ToolStripDropDown tsdd = new ToolStripDropDown();           // the tool strip menu item that this host control will be placed into
            tsdd.BackColor = dropdownParent.BackColor;                          // copy the back color of the parent
            tsdd.Font = dropdownParent.Font;                                    // copy the font from the parent
            tsdd.AutoSize = false;                                              // don't autosize the host since we're going to control that

            tsdd.AutoClose = true;                                              // allow tsdd to close properly so that our host doesn't crash on click of ribbon

            ToolStripControlHost tsch = null;                                   // the control host that will be added to our tool strip menu item
            // When _sName2 is null or empty, the constructor hides the second row, and OnLoad then
            // sizes the form for a single color.
            IQXPColorPickHost tsddHost = new IQXPColorPickHost(_sName1, _sName2);  // the class instance for our host

            // A Form must stop being top-level before another control can parent it, which the
            // ToolStripControlHost below does.
            tsddHost.TopLevel = false;                                          // don't allow it to appear as a top level window on our screen
            if (dropdownParent is MTRibbonForm)
            {
                // The theme is copied only from an MTRibbonForm parent. Any other parent leaves
                // the host on its default look.
                tsddHost.VisualStyleOrTheme = (dropdownParent as MTRibbonForm).VisualStyleOrTheme;  // make sure this is themed properly i.e. match the ribbon
                tsddHost.LockStyleOrTheme();                                                        // can't modify the look and feel afterwards
            }
            
            tsddHost.RealTimeUpdates = realTime;                        // Set on the popout host the real time update value

            // Showing the form runs OnLoad, which sets Width and Height. The direction offsets
            // below read those values, so this call must come first.
            tsddHost.Show();                                                    // ensure that it's visible.  Otherwise it gets the wrong size initially

            tsch = new ToolStripControlHost(tsddHost);                          // create the tool strip control host that allows an arbitrary control to be hosted within the tool strip dropdown
            tsch.Font = dropdownParent.Font;                                    // match the font
            tsch.BackColor = dropdownParent.BackColor;                          // match the back color
            tsch.AutoSize = false;                                              // do not autosize, we'll set it ourselves
            tsch.BackColor = tsdd.BackColor;                                    // make sure tool strip back color matches the tool strip backcolor

            tsch.Control.Location = new Point(0, 0);
            tsdd.Items.Add(tsch);                                               // add the tool strip control host to the tool strip

            // Without these references, tsdd_Closed and tsddHost_FormClosed could not reach the
            // dropdown or the control host to close and dispose them.
            tsddHost.tsdd = tsdd;                                               // record the tool strip dropdown so we can control it indirectly
            tsddHost.tsch = tsch;                                               // record the custom tool strip control host so we can control it indirectly

            // tsdd_Closed is bound to this particular host instance. The HandleDestroyed handler
            // is static and only writes a log line.
            tsdd.Closed += tsddHost.tsdd_Closed;                                // want to know when the tool strip drop down closed so we can react
            tsdd.HandleDestroyed += tsdd_HandleDestroyed;                       // just interested in when this tsddHost went away within Windoze
            tsddHost.FormClosed += tsddHost.tsddHost_FormClosed;                // want to know when our host form is going away 

            // change the location of the control host from current origin -> docked in the center of the parent
            // this is so that host grip is not inset visibly within the host control
            tsch.Control.Dock = DockStyle.Fill;

            // tsdd.Show(Point) puts the dropdown's top-left corner at a screen point, so
            // directions that open upward or leftward shift the point by the host size. Example:
            // location (500,300) with a 288x204 host and AboveLeft gives (212,96). BelowRight,
            // Right and any unlisted value such as Default leave the point unchanged.
            switch (direction)
            {
                case ToolStripDropDownDirection.AboveLeft:
                    location = new Point(location.X - tsddHost.Width, location.Y - tsddHost.Height);
                    break;
                case ToolStripDropDownDirection.AboveRight:
                    location = new Point(location.X, location.Y - tsddHost.Height);
                    break;
                case ToolStripDropDownDirection.BelowRight:
                case ToolStripDropDownDirection.Right:
                    break;
                case ToolStripDropDownDirection.BelowLeft:
                case ToolStripDropDownDirection.Left:
                    location = new Point(location.X - tsddHost.Width, location.Y);
                    break;
            }


            tsdd.Show(location);

            // setting this will ultimately call the SCH.Autosize override and make sure the control order is fixed
            // this is important since modifying order within SCH.Autosize exception grows forever.
            tsdd.Size = tsch.Size;
            tsch.Control.Location = new Point(0, 0);                            // run through the procedure we go through when initially setting up

            tsch.Focus();                                                       // need to ensure that we can set focus on our embedded form

            // The caller uses the returned host to call SetColors, subscribe to ParameterChanged
            // or change AutoClose and ResultOnClose.
            return tsddHost;
        }

        //---------------------------------------------------------------------------------
        static void tsdd_HandleDestroyed(object sender, EventArgs e)
        {
            // This only logs, and only at logging level 101 or higher.
            if (MTLogging.Level(101))
                Debug.WriteLine(string.Format("TOOLSTRIP - HandleDestroyed"));
        }
        //---------------------------------------------------------------------------------
        /// <summary>
        /// This event is raised when the host control is removed from the tool strip drop down.  Typically this means
        /// the drop down was clicked elsewhere within our application and the tool strip dropdown was simply closed.
        /// We need to gracefully close our host in this case.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //---------------------------------------------------------------------------------
        private void tsddHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs after the form closes by OK, Cancel, Reset or a double-click. It also runs
            // after tsdd_Closed calls Close. Exceptions are logged and not rethrown, so closing
            // never throws out of this event.
            try
            {
                if (MTLogging.Level(101))
                    Debug.WriteLine(string.Format("TOOLSTRIP HOST - OnFormClosed"));

                // if TSDDT initiated the close or trying to dispose, we don't want to do anything
                if (!TSDDtInitiatedClose && tsdd != null && !tsdd.IsDisposed && tsdd.Visible)
                {
                    Debug.WriteLine(string.Format("TOOLSTRIP HOST - OnFormClosed - closing ToolStrip"));
                    HostInitiatedClose = true;
                    tsdd.Close();
                }
                else
                {// nice to close the host window if tsdd closing - keeps the root / window clear of orphans
                 // ensure we don't hang out with an embedded host which is now defunct
                    Controls.Clear();
                }

                if (MTLogging.Level(101))
                    Debug.WriteLine(string.Format("TOOLSTRIP HOST - OnFormClosed - Finished"));
            }
            catch (Exception ex)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.High,
                                                    MTErrorObj.Actions.None,
                                                    null, null,
                                                    ex,
                                                    "TOOLSTRIP HOST Closed");
                MTError.AddError(error);
            }
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// This event is raised whenever the tool strip dropdown is closed.  It's necessary to catch this so that we can remove 
        /// the host control (which is added into the history of each tool strip we create) and dispose of the host
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //---------------------------------------------------------------------------------
        private void tsdd_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Flow: if the dropdown closed on its own (for example a click outside it while
            // AutoClose is on), the form is still open, so it is closed here. Then the host
            // control is removed, the control host is disposed, and disposal of the dropdown is
            // queued.
            try
            {
                if (MTLogging.Level(101))
                    Debug.WriteLine(string.Format("TOOLSTRIP - OnFormClosed - HostInitiated={0}", HostInitiatedClose));

                // When the form started the close, it is already closing, so this block is skipped
                // and only the teardown below runs.
                if (!HostInitiatedClose)
                {   // flag to let us know that this is really a response from the host being removed
                    TSDDtInitiatedClose = true;

                    // actually close our host form

                    if( !RealTimeUpdates && ResultOnClose == DialogResult.OK)
                    {   Apply();
                    }
                    // Close raises FormClosed. tsddHost_FormClosed then sees TSDDtInitiatedClose
                    // and only clears this form's child controls.
                    this.Close();
                }

                // After the posted disposal has run, tsdd is null or disposed, and this returns
                // before the teardown would be repeated.
                if (tsdd == null || tsdd.IsDisposed) return;

                // destroy the toolstrip and it's menu item
                tsdd.Items.RemoveAt(0);                                   // remove the host control from the toolstrip drop down (otherwise it echoes back and we lose)

                // destroy the host control
                try { tsch.Dispose(); }
                catch (Exception) { }
                tsch = null;

                // destroy the tool strip
                SyncContext.Post(a =>
                {// This operation must be on the GUI thread.
                    tsdd.Dispose();
                    tsdd = null;
                }, null);

                if (MTLogging.Level(101))
                    Debug.WriteLine(string.Format("TOOLSTRIP - OnClosed - FINISHED"));
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed teardown does not escape the
                // dropdown's Closed event.
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                        MTErrorObj.Severities.High,
                                                        MTErrorObj.Actions.None,
                                                        null, null,
                                                        ex,
                                                        "TOOLSTRIP Close");
                MTError.AddError(error);
            }
        }

        //---------------------------------------------------------------------------------
        private void Apply()
        {
        }

        //---------------------------------------------------------------------------------
        #region Accessors
        /// <summary>
        /// If true will not close until mouse pointer leaves the host.  Otherwise it will close on any click outside of the host
        /// </summary>
        //---------------------------------------------------------------------------------
        public bool AutoClose
        {
            get { return _autoClose; }
            // The setter forwards to the dropdown only while one is attached. After tsdd_Closed
            // clears tsdd, only the field changes.
            set
            {
                _autoClose = value;
                if (tsdd != null)
                {
                    tsdd.AutoClose = value;
                }
            }
        }

        /// <summary>
        /// If the tsdd closed, when the host will not close until mouse pointer leaves the host, then this will 
        /// be the result code for the host.  Either DialogResult.OK or DialogResult.Cancel
        /// </summary>
        //---------------------------------------------------------------------------------
        public DialogResult ResultOnClose
        {
            // The value is used only by tsdd_Closed, and only when RealTimeUpdates is false.
            get { return _resultOnClose; }
            set { _resultOnClose = value; }
        }

        //---------------------------------------------------------------------------------
        public void SetColors(Color Sel1, Color Sel2, Color Def1, Color Def2)
        {
            // The Original ("Was") and Current swatches both start at the selected colors. The
            // Original swatches keep them for btCancel_Click, and the Current swatches are
            // repainted by OnParameterChanged. The color comb selections are not set here.
            SelectedColor1 = Sel1;
            SelectedColor2 = Sel2;

            DefaultColor1 = Def1;
            DefaultColor2 = Def2;

            panWas1.BackColor = Sel1;
            panWas2.BackColor = Sel2;

            panCurr1.BackColor = Sel1;
            panCurr2.BackColor = Sel2;

            panDef1.BackColor = Def1;
            panDef2.BackColor = Def2;
        }

        //---------------------------------------------------------------------------------
        public Color SelectedColor1 = Color.Empty;
        /// <summary>
        /// These are public fields. The combs, swatch clicks, custom dialog and Cancel write to
        /// them, and listeners read them when ParameterChanged fires.
        /// </summary>
        public Color SelectedColor2 = Color.Empty;
        public Color DefaultColor1 = Color.Empty;
        public Color DefaultColor2 = Color.Empty;

        #endregion Accessors
        //---------------------------------------------------------------------------------
        #region Events

        /// <summary>
        /// Notification raised from the host control when the host actually changes values
        /// </summary>
        //---------------------------------------------------------------------------------
        public event PropertyChangedEventHandler ParameterChanged;

        /// <summary>
        /// Signals the particulars of the actual change in values that occurred on the host control
        /// paramName is empty when a color changed or "DEFAULT" when a reset to the defaults was requested
        /// </summary>
        /// <param name="paramName">Name of Property bag which changed</param>
        //---------------------------------------------------------------------------------
        private void OnParameterChanged(string paramName)
        {
            // Subscribers run synchronously before the Current swatches are repainted, and they
            // see the updated SelectedColor fields. For "DEFAULT" the fields are unchanged, so the
            // swatches repaint with the same colors.
            ParameterChanged?.Invoke(this, new PropertyChangedEventArgs(paramName));
            panCurr1.BackColor = SelectedColor1;
            panCurr2.BackColor = SelectedColor2;
        }
        //---------------------------------------------------------------------------------
        /// <summary>
        /// Call the color change routine asynchronously so that it doesn't need to be delayed
        /// awaiting focus logic to occur that results in the ToopStripDropDown against all color
        /// pop down forms to be reactivated.
        /// </summary>
        /// <param name="paramName">Name of the changed values</param>
        //---------------------------------------------------------------------------------
        private void OnParameterChangedAsync(string paramName)
        {
            // Copying the delegate to a local means an unsubscribe after the null check cannot
            // leave the queued call with nothing to invoke. Unlike OnParameterChanged, this method
            // does not repaint the Current swatches.
            PropertyChangedEventHandler _event = this.ParameterChanged;
            if (_event != null)
            {
                // The lambda has no natural type, so this call resolves to the SendOrPostCallback
                // overload, not the Delegate one.
                UIPost(a =>
                {
                    _event(this, new PropertyChangedEventArgs(paramName));

                }, null);
            }
        }

        /// <summary>
        /// code must be a SendOrPostCallback. A delegate of another type fails the cast, and that
        /// exception is not the one caught below.
        /// </summary>
        public void UIPost(Delegate code, Object state = null)
        {
            // Once the form is disposed, work is dropped silently and nothing is queued.
            if (IsDisposed) return;

            try
            {
                // The callback is queued on the context captured in the constructor and runs later
                // on that thread. The caller does not wait for it.
                SyncContext.Post((SendOrPostCallback)code, state);
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException iase)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.Log,
                                                    null, null,
                                                    iase,
                                                    null);
                MTError.AddError(error);
            }
        }

        public void UIPost(SendOrPostCallback code, Object state = null)
        {
            if (IsDisposed) return;

            try
            {
                SyncContext.Post(code, state);
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException iase)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.Log,
                                                    null, null,
                                                    iase,
                                                    null);
                MTError.AddError(error);
            }
        }

        /// <summary>
        /// Unlike UIPost, Send blocks the caller until the callback has finished on the captured
        /// context's thread.
        /// </summary>
        public void UISend(Delegate code, Object state = null)
        {
            if (IsDisposed) return;

            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException iase)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.Log,
                                                    null, null,
                                                    iase,
                                                    null);
                MTError.AddError(error);
            }
        }

        public void UISend(SendOrPostCallback code, Object state = null)
        {
            if (IsDisposed) return;

            try
            {
                SyncContext.Send(code, state);
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException iase)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.Log,
                                                    null, null,
                                                    iase,
                                                    null);
                MTError.AddError(error);
            }
        }

        #endregion Events
        //---------------------------------------------------------------------------------
        #region Properties
        private SynchronizationContext _syncContext = null;
        /// <summary>
        /// Set once in the constructor from the constructing thread. All four UIPost and UISend
        /// overloads use it.
        /// </summary>
        public SynchronizationContext SyncContext
        {
            get { return _syncContext; }
        }
        private TaskScheduler _uiTaskScheduler = null;
        /// <summary>
        /// Schedules tasks on the same captured context, so their continuations run on the thread
        /// that created the form.
        /// </summary>
        public TaskScheduler UITaskScheduler
        {
            get { return _uiTaskScheduler; }
        }

        #endregion Properties
        //---------------------------------------------------------------------------------
        #region Constructors
        /// <summary>
        /// Constructor for host tool strip drop down host.  Creates the child controls on this element.
        /// </summary>
        //---------------------------------------------------------------------------------
        public IQXPColorPickHost(string sName1 = null, string sName2 = null)
        {
            // The flag is read once into a local so that Exit pairs with Enter even if UseC1Lock
            // changes during InitializeComponent. The finally block releases the lock even when
            // InitializeComponent throws.
            bool IsUsingLock = MTManagedWindow.UseC1Lock;
            if (IsUsingLock) Monitor.Enter(MTManagedWindow.C1Lock);

            try
            {
                InitializeComponent();
            }
            finally
            {
                if (IsUsingLock) Monitor.Exit(MTManagedWindow.C1Lock);
            }

            // TaskScheduler.FromCurrentSynchronizationContext throws when the thread has no
            // context, so the form must be built on a thread that has one, such as the UI thread.
            _syncContext = SynchronizationContext.Current;
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();


            // Without a border the form has no title bar. The 3D border on panelFull frames it,
            // and the panelFull mouse handlers let the user drag it instead.
            FormBorderStyle = FormBorderStyle.None;
            panelFull.BorderStyle = BorderStyle.Fixed3D;

            labFirst.Text = sName1;
            // One-color mode hides the second caption, comb and custom-color button. OnLoad then
            // checks colorComb2.Visible to choose the narrower layout.
            if (String.IsNullOrEmpty(sName2))
            {
                labSecond.Visible = false;
                colorComb2.Visible = false;
                btCustColor2.Visible = false;
            }
            else
            {
                labSecond.Text = sName2;
            }

       }
        #endregion Constructors
        //---------------------------------------------------------------------------------
        #region Startup
        //---------------------------------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // These locals hide the form's Width and Height properties, which is why the
            // assignments below go through this.
            int Width, Height;
            if (colorComb2.Visible)
            {
                // Adding the left margin of colorComb1 to the right edge of colorComb2 gives an
                // equal margin on both sides. With the layout values as set up and no theme: 14 +
                // 261 + 4 = 279 wide, and btOK.Bottom 181 + 23 = 204 tall.
                Width = colorComb1.Left + colorComb2.Right + MIN_WIDTH_PADDING + (IsThemed ? 6 : 0);
                Height = btOK.Bottom;
            }
            else
            {
                // In one-color mode the same idea applies to colorComb1 alone: 14 + 127 + 4 = 145
                // wide, and btReset.Bottom 206 + 23 = 229 tall, because Reset stays on its own
                // lower row.
                Width = colorComb1.Left + colorComb1.Right + MIN_WIDTH_PADDING + (IsThemed ? 6 : 0);
                Height = btReset.Bottom;
            }

            //-------------------------------------------------------------
            // Need to get the DPI for this surface so create a new
            // graphics from scratch
            float dpiX, dpiY;
            using (Graphics gr = CreateGraphics())
            {
                dpiX = gr.DpiX;
                dpiY = gr.DpiY;
            }

            try
            {
                this.Height = Height;
                this.Width = Width + 9;

                // Buttons are laid out right to left from the computed width. For 279: Cancel at
                // 279 - 7 - 66 = 206, OK at 206 - 6 - 66 = 134, and in two-color mode Reset moves
                // up to OK's row at 134 - 6 - 121 = 7.
                btCancel.Left = Width - 7 - btCancel.Width;
                btOK.Left = btCancel.Left - 6 - btOK.Width;

                if (colorComb2.Visible)
                {
                    btReset.Top = btOK.Top;
                    btReset.Left = btOK.Left - 6 - btReset.Width;
                }
                else
                {
                    // In one-color mode Reset stays below and is stretched from OK's left edge to
                    // Cancel's right edge, spanning both buttons.
                    btReset.Left = btOK.Left;
                    btReset.Width = btCancel.Right - btOK.Left;
                }
            }
            catch (Exception me)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.High,
                                                    MTErrorObj.Actions.None,
                                                    null, null,
                                                    me,
                                                    "Creating ColorPickHost");
                MTError.AddError(error);
            }
        }

        #endregion Startup

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (MTLogging.Level(101))
                Debug.WriteLine(string.Format("ColorPickHost - OnFormClosed"));

            // base.OnFormClosed raises FormClosed, which runs tsddHost_FormClosed after this log
            // line.
            base.OnFormClosed(e);
        }

        private void colorComb_SelectedColorChanged(object sender, EventArgs e)
        {
            // Both combs share this handler. Any sender that is not colorComb1 updates the second
            // color.
            if (sender == colorComb1)
                SelectedColor1 = colorComb1.SelectedColor;
            else
                SelectedColor2 = colorComb2.SelectedColor;

            OnParameterChanged("");
        }

        private void btCustColor_MouseClick(object sender, MouseEventArgs e)
        {
            // The dialog opens on the current color of the row whose button was clicked, with the
            // custom colors that MTColorPickerBase shares across pickers.
            Color Cur = sender == btCustColor1 ? SelectedColor1 : SelectedColor2;

            using (ColorDialog DIALOG = new ColorDialog())
            {
                DIALOG.AllowFullOpen = true;
                DIALOG.Color = Cur;
                DIALOG.CustomColors = MTColorPickerBase.CustomColors;

                if (DIALOG.ShowDialog() == DialogResult.OK)
                {
                    // Custom colors are saved back on OK even if the chosen color did not change.
                    MTColorPickerBase.CustomColors = DIALOG.CustomColors;

                    // Color equality compares more than ARGB: a named color and the same ARGB
                    // value are unequal, so such a pair still counts as a change.
                    if (Cur != DIALOG.Color)
                    {
                        if (sender == btCustColor1)
                            SelectedColor1 = DIALOG.Color;
                        else
                            SelectedColor2 = DIALOG.Color;

                        OnParameterChanged("");
                    }
                }
            }
        }

        #region Help Provider Interface
        //-------------------------------------------------------------------------
        public string HelpCustomContext { get; set; }


        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("ColorPickHost.OnHelpRequested - Name={0} FOCUS: {1}", Name, ((ActiveControl == null) ? this.Name : ActiveControl.Name)), "~INF~");

            // Help is passed to HelpSystem.Current before base raises HelpRequested for any other
            // subscribers.
            HelpSystem.Current.OnHelpRequested(this, hevent);
            base.OnHelpRequested(hevent);
        }
        //-------------------------------------------------------------------------
        #endregion Help Provider Interface

        private void panCurr1_Click(object sender, EventArgs e)
        {
            // This handler is wired to the Original, Current and Default swatches of the first
            // row, so a click takes that swatch's color. Clicking Current sets the same color
            // again but still raises ParameterChanged.
            SelectedColor1 = (sender as Control).BackColor;

            OnParameterChanged("");
        }

        private void panCurr2_Click(object sender, EventArgs e)
        {
            // This is the second-row counterpart, wired to panWas2, panCurr2 and panDef2.
            SelectedColor2 = (sender as Control).BackColor;

            OnParameterChanged("");
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // Closing the form raises FormClosed, and tsddHost_FormClosed then closes the
            // dropdown. ResultOnClose is not changed here.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // The Original swatches hold the colors passed to SetColors. Copying them back and
            // notifying lets listeners undo any changes already applied, and then the form closes.
            SelectedColor1 = panWas1.BackColor;
            SelectedColor2 = panWas2.BackColor;

            OnParameterChanged("");

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// -100000 is a marker meaning no drag is in progress. MouseMove checks only its X value.
        /// </summary>
        Point InitMouseLoc = new Point(-100000, -100000);

        private void panelFull_MouseDown(object sender, MouseEventArgs e)
        {
            // Parent is the container OpenDropDown placed this form into, so dragging moves the
            // whole dropdown. Capture keeps MouseMove events arriving after the cursor leaves the
            // panel.
            InitMouseLoc = Cursor.Position;
            InitWindowLoc = Parent.Location;
            panelFull.Capture = true;
        }

        private void panelFull_MouseMove(object sender, MouseEventArgs e)
        {
            if (InitMouseLoc.X != -100000)
            {
                // Screen coordinates keep the movement correct while the window moves under the
                // cursor. Example: pressed at (400,300) with the parent at (100,50), now at
                // (420,290), gives dx 20 and dy -10, which moves the parent to (120,40).
                int dx = Cursor.Position.X - InitMouseLoc.X;
                int dy = Cursor.Position.Y - InitMouseLoc.Y;

                Parent.Location = new Point(InitWindowLoc.X + dx, InitWindowLoc.Y + dy);
            }
        }

        private void panelFull_MouseUp(object sender, MouseEventArgs e)
        {
            // Resetting to the marker stops further moves until the next mouse-down.
            InitMouseLoc = new Point(-100000, -100000);
            panelFull.Capture = false;
        }

        private void panWas1_DoubleClick(object sender, EventArgs e)
        {
            // Wired to the double-clicks of all three first-row swatches. The color is adopted
            // again and the form closes with OK.
            panCurr1_Click(sender, e);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void panCurr2_DoubleClick(object sender, EventArgs e)
        {
            // Wired to the double-clicks of all three second-row swatches, the same as the first
            // row.
            panCurr2_Click(sender, e);

            DialogResult = DialogResult.OK;
            Close();
        }

        //Mouse down - is the second?
        DateTime CombClick = new DateTime();

        /// <summary>
        /// The screen position of the previous press. A second press must land within 2 pixels of
        /// it to count as a double-click.
        /// </summary>
        Point CombLastClick = new Point();

        private void colorComb1_MouseDown(object sender, MouseEventArgs e)
        {
            // DoubleClickTime is in milliseconds, and one millisecond is 10,000 ticks, so 500 ms
            // allows 5,000,000 ticks. CombClick starts at the minimum DateTime, so the first press
            // never qualifies.
            if ((DateTime.Now - CombClick).Ticks <= (SystemInformation.DoubleClickTime * 10000))
            {
                if (Math.Abs(Cursor.Position.X - CombLastClick.X) < 2 &&
                    Math.Abs(Cursor.Position.Y - CombLastClick.Y) < 2)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
            }

            // A press that is not a double-click is recorded and then starts a window drag.
            // MouseUp on the comb ends the drag.
            CombClick = DateTime.Now;
            CombLastClick = Cursor.Position;

            panelFull_MouseDown(sender, e);
        }

        private void btReset_Click(object sender, EventArgs e)
        {
            // SelectedColor1 and SelectedColor2 are left unchanged. Listeners must treat "DEFAULT"
            // as a request to reset to the defaults themselves.
            OnParameterChanged("DEFAULT");

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Every exception during disposal, including one from base.Dispose, is swallowed.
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
            catch (Exception){}
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelFull = new System.Windows.Forms.Panel();
            this.btReset = new C1.Win.C1Input.C1Button();
            this.panWas2 = new System.Windows.Forms.Panel();
            this.c1Label3 = new C1.Win.C1Input.C1Label();
            this.panDef2 = new System.Windows.Forms.Panel();
            this.panCurr2 = new System.Windows.Forms.Panel();
            this.c1Label4 = new C1.Win.C1Input.C1Label();
            this.c1Label6 = new C1.Win.C1Input.C1Label();
            this.panWas1 = new System.Windows.Forms.Panel();
            this.c1Label5 = new C1.Win.C1Input.C1Label();
            this.btCancel = new C1.Win.C1Input.C1Button();
            this.btOK = new C1.Win.C1Input.C1Button();
            this.panDef1 = new System.Windows.Forms.Panel();
            this.panCurr1 = new System.Windows.Forms.Panel();
            this.c1Label2 = new C1.Win.C1Input.C1Label();
            this.c1Label1 = new C1.Win.C1Input.C1Label();
            this.labSecond = new C1.Win.C1Input.C1Label();
            this.btCustColor2 = new C1.Win.C1Input.C1Button();
            this.colorComb2 = new DevComponents.DotNetBar.ColorPickers.ColorCombControl();
            this.labFirst = new C1.Win.C1Input.C1Label();
            this.btCustColor1 = new C1.Win.C1Input.C1Button();
            this.colorComb1 = new DevComponents.DotNetBar.ColorPickers.ColorCombControl();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            this.panelFull.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btReset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labSecond)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCustColor2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labFirst)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCustColor1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelFull
            // 
            this.panelFull.Controls.Add(this.btReset);
            this.panelFull.Controls.Add(this.panWas2);
            this.panelFull.Controls.Add(this.c1Label3);
            this.panelFull.Controls.Add(this.panDef2);
            this.panelFull.Controls.Add(this.panCurr2);
            this.panelFull.Controls.Add(this.c1Label4);
            this.panelFull.Controls.Add(this.c1Label6);
            this.panelFull.Controls.Add(this.panWas1);
            this.panelFull.Controls.Add(this.c1Label5);
            this.panelFull.Controls.Add(this.btCancel);
            this.panelFull.Controls.Add(this.btOK);
            this.panelFull.Controls.Add(this.panDef1);
            this.panelFull.Controls.Add(this.panCurr1);
            this.panelFull.Controls.Add(this.c1Label2);
            this.panelFull.Controls.Add(this.c1Label1);
            this.panelFull.Controls.Add(this.labSecond);
            this.panelFull.Controls.Add(this.btCustColor2);
            this.panelFull.Controls.Add(this.colorComb2);
            this.panelFull.Controls.Add(this.labFirst);
            this.panelFull.Controls.Add(this.btCustColor1);
            this.panelFull.Controls.Add(this.colorComb1);
            this.panelFull.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFull.Location = new System.Drawing.Point(0, 0);
            this.panelFull.Name = "panelFull";
            this.panelFull.Size = new System.Drawing.Size(446, 229);
            this.panelFull.TabIndex = 4;
            this.panelFull.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.panelFull.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.panelFull.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // btReset
            // 
            this.btReset.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btReset.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btReset.Location = new System.Drawing.Point(6, 206);
            this.btReset.Name = "btReset";
            this.btReset.Size = new System.Drawing.Size(121, 23);
            this.btReset.TabIndex = 24;
            this.btReset.Text = "Reset All to Default";
            this.ThemeController.SetTheme(this.btReset, "(default)");
            this.btReset.UseVisualStyleBackColor = true;
            this.btReset.Click += new System.EventHandler(this.btReset_Click);
            // 
            // panWas2
            // 
            this.panWas2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panWas2.Location = new System.Drawing.Point(157, 31);
            this.panWas2.Name = "panWas2";
            this.panWas2.Size = new System.Drawing.Size(18, 16);
            this.panWas2.TabIndex = 23;
            this.ThemeController.SetTheme(this.panWas2, "(default)");
            this.panWas2.Click += new System.EventHandler(this.panCurr2_Click);
            this.panWas2.DoubleClick += new System.EventHandler(this.panCurr2_DoubleClick);
            // 
            // c1Label3
            // 
            this.c1Label3.AutoSize = true;
            this.c1Label3.BackColor = System.Drawing.Color.Transparent;
            this.c1Label3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label3.ForeColor = System.Drawing.Color.Black;
            this.c1Label3.Location = new System.Drawing.Point(145, 16);
            this.c1Label3.Name = "c1Label3";
            this.c1Label3.Size = new System.Drawing.Size(42, 13);
            this.c1Label3.TabIndex = 22;
            this.c1Label3.Tag = null;
            this.c1Label3.Text = "Original";
            this.c1Label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label3.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label3, "(default)");
            this.c1Label3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // panDef2
            // 
            this.panDef2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panDef2.Location = new System.Drawing.Point(236, 31);
            this.panDef2.Name = "panDef2";
            this.panDef2.Size = new System.Drawing.Size(18, 16);
            this.panDef2.TabIndex = 21;
            this.ThemeController.SetTheme(this.panDef2, "(default)");
            this.panDef2.Click += new System.EventHandler(this.panCurr2_Click);
            this.panDef2.DoubleClick += new System.EventHandler(this.panCurr2_DoubleClick);
            // 
            // panCurr2
            // 
            this.panCurr2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panCurr2.Location = new System.Drawing.Point(196, 31);
            this.panCurr2.Name = "panCurr2";
            this.panCurr2.Size = new System.Drawing.Size(18, 16);
            this.panCurr2.TabIndex = 20;
            this.ThemeController.SetTheme(this.panCurr2, "(default)");
            this.panCurr2.Click += new System.EventHandler(this.panCurr2_Click);
            this.panCurr2.DoubleClick += new System.EventHandler(this.panCurr2_DoubleClick);
            // 
            // c1Label4
            // 
            this.c1Label4.AutoSize = true;
            this.c1Label4.BackColor = System.Drawing.Color.Transparent;
            this.c1Label4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label4.ForeColor = System.Drawing.Color.Black;
            this.c1Label4.Location = new System.Drawing.Point(225, 16);
            this.c1Label4.Name = "c1Label4";
            this.c1Label4.Size = new System.Drawing.Size(41, 13);
            this.c1Label4.TabIndex = 19;
            this.c1Label4.Tag = null;
            this.c1Label4.Text = "Default";
            this.c1Label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label4.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label4, "(default)");
            this.c1Label4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label4.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // c1Label6
            // 
            this.c1Label6.AutoSize = true;
            this.c1Label6.BackColor = System.Drawing.Color.Transparent;
            this.c1Label6.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label6.ForeColor = System.Drawing.Color.Black;
            this.c1Label6.Location = new System.Drawing.Point(185, 16);
            this.c1Label6.Name = "c1Label6";
            this.c1Label6.Size = new System.Drawing.Size(41, 13);
            this.c1Label6.TabIndex = 18;
            this.c1Label6.Tag = null;
            this.c1Label6.Text = "Current";
            this.c1Label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label6.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label6, "(default)");
            this.c1Label6.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label6.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label6.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // panWas1
            // 
            this.panWas1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panWas1.Location = new System.Drawing.Point(23, 31);
            this.panWas1.Name = "panWas1";
            this.panWas1.Size = new System.Drawing.Size(18, 16);
            this.panWas1.TabIndex = 17;
            this.ThemeController.SetTheme(this.panWas1, "(default)");
            this.panWas1.Click += new System.EventHandler(this.panCurr1_Click);
            this.panWas1.DoubleClick += new System.EventHandler(this.panWas1_DoubleClick);
            // 
            // c1Label5
            // 
            this.c1Label5.AutoSize = true;
            this.c1Label5.BackColor = System.Drawing.Color.Transparent;
            this.c1Label5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label5.ForeColor = System.Drawing.Color.Black;
            this.c1Label5.Location = new System.Drawing.Point(11, 16);
            this.c1Label5.Name = "c1Label5";
            this.c1Label5.Size = new System.Drawing.Size(42, 13);
            this.c1Label5.TabIndex = 16;
            this.c1Label5.Tag = null;
            this.c1Label5.Text = "Original";
            this.c1Label5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label5.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label5, "(default)");
            this.c1Label5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label5.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label5.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(77, 181);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(66, 23);
            this.btCancel.TabIndex = 15;
            this.btCancel.Text = "Cancel";
            this.ThemeController.SetTheme(this.btCancel, "(default)");
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btOK.Location = new System.Drawing.Point(6, 181);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(66, 23);
            this.btOK.TabIndex = 14;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // panDef1
            // 
            this.panDef1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panDef1.Location = new System.Drawing.Point(102, 31);
            this.panDef1.Name = "panDef1";
            this.panDef1.Size = new System.Drawing.Size(18, 16);
            this.panDef1.TabIndex = 9;
            this.ThemeController.SetTheme(this.panDef1, "(default)");
            this.panDef1.Click += new System.EventHandler(this.panCurr1_Click);
            this.panDef1.DoubleClick += new System.EventHandler(this.panWas1_DoubleClick);
            // 
            // panCurr1
            // 
            this.panCurr1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panCurr1.Location = new System.Drawing.Point(62, 31);
            this.panCurr1.Name = "panCurr1";
            this.panCurr1.Size = new System.Drawing.Size(18, 16);
            this.panCurr1.TabIndex = 8;
            this.ThemeController.SetTheme(this.panCurr1, "(default)");
            this.panCurr1.Click += new System.EventHandler(this.panCurr1_Click);
            this.panCurr1.DoubleClick += new System.EventHandler(this.panWas1_DoubleClick);
            // 
            // c1Label2
            // 
            this.c1Label2.AutoSize = true;
            this.c1Label2.BackColor = System.Drawing.Color.Transparent;
            this.c1Label2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label2.ForeColor = System.Drawing.Color.Black;
            this.c1Label2.Location = new System.Drawing.Point(91, 16);
            this.c1Label2.Name = "c1Label2";
            this.c1Label2.Size = new System.Drawing.Size(41, 13);
            this.c1Label2.TabIndex = 7;
            this.c1Label2.Tag = null;
            this.c1Label2.Text = "Default";
            this.c1Label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label2.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label2, "(default)");
            this.c1Label2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // c1Label1
            // 
            this.c1Label1.AutoSize = true;
            this.c1Label1.BackColor = System.Drawing.Color.Transparent;
            this.c1Label1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.c1Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.c1Label1.ForeColor = System.Drawing.Color.Black;
            this.c1Label1.Location = new System.Drawing.Point(51, 16);
            this.c1Label1.Name = "c1Label1";
            this.c1Label1.Size = new System.Drawing.Size(41, 13);
            this.c1Label1.TabIndex = 6;
            this.c1Label1.Tag = null;
            this.c1Label1.Text = "Current";
            this.c1Label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.c1Label1.TextDetached = true;
            this.ThemeController.SetTheme(this.c1Label1, "(default)");
            this.c1Label1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.c1Label1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.c1Label1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // labSecond
            // 
            this.labSecond.BackColor = System.Drawing.Color.Transparent;
            this.labSecond.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labSecond.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labSecond.ForeColor = System.Drawing.Color.Black;
            this.labSecond.Location = new System.Drawing.Point(152, 2);
            this.labSecond.Name = "labSecond";
            this.labSecond.Size = new System.Drawing.Size(113, 13);
            this.labSecond.TabIndex = 5;
            this.labSecond.Tag = null;
            this.labSecond.Text = "First";
            this.labSecond.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.labSecond.TextDetached = true;
            this.ThemeController.SetTheme(this.labSecond, "(default)");
            this.labSecond.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.labSecond.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.labSecond.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // btCustColor2
            // 
            this.btCustColor2.Image = global::PRIRONOR.Properties.Resources.ColorHS;
            this.btCustColor2.Location = new System.Drawing.Point(151, 129);
            this.btCustColor2.Name = "btCustColor2";
            this.btCustColor2.Size = new System.Drawing.Size(21, 21);
            this.btCustColor2.TabIndex = 4;
            this.ThemeController.SetTheme(this.btCustColor2, "(default)");
            this.btCustColor2.UseVisualStyleBackColor = true;
            this.btCustColor2.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btCustColor_MouseClick);
            // 
            // colorComb2
            // 
            this.colorComb2.Location = new System.Drawing.Point(148, 44);
            this.colorComb2.Name = "colorComb2";
            this.colorComb2.Size = new System.Drawing.Size(113, 120);
            this.colorComb2.TabIndex = 3;
            this.colorComb2.Text = "colorCombControl1";
            this.colorComb2.SelectedColorChanged += new System.EventHandler(this.colorComb_SelectedColorChanged);
            this.colorComb2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.colorComb1_MouseDown);
            this.colorComb2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.colorComb2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // labFirst
            // 
            this.labFirst.BackColor = System.Drawing.Color.Transparent;
            this.labFirst.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labFirst.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labFirst.ForeColor = System.Drawing.Color.Black;
            this.labFirst.Location = new System.Drawing.Point(19, 1);
            this.labFirst.Name = "labFirst";
            this.labFirst.Size = new System.Drawing.Size(113, 13);
            this.labFirst.TabIndex = 2;
            this.labFirst.Tag = null;
            this.labFirst.Text = "First";
            this.labFirst.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.labFirst.TextDetached = true;
            this.ThemeController.SetTheme(this.labFirst, "(default)");
            this.labFirst.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseDown);
            this.labFirst.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.labFirst.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // btCustColor1
            // 
            this.btCustColor1.Image = global::PRIRONOR.Properties.Resources.ColorHS;
            this.btCustColor1.Location = new System.Drawing.Point(17, 129);
            this.btCustColor1.Name = "btCustColor1";
            this.btCustColor1.Size = new System.Drawing.Size(21, 21);
            this.btCustColor1.TabIndex = 1;
            this.btCustColor1.UseVisualStyleBackColor = true;
            this.btCustColor1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btCustColor_MouseClick);
            // 
            // colorComb1
            // 
            this.colorComb1.Location = new System.Drawing.Point(14, 44);
            this.colorComb1.Name = "colorComb1";
            this.colorComb1.Size = new System.Drawing.Size(113, 120);
            this.colorComb1.TabIndex = 0;
            this.colorComb1.Text = "colorCombControl1";
            this.colorComb1.SelectedColorChanged += new System.EventHandler(this.colorComb_SelectedColorChanged);
            this.colorComb1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.colorComb1_MouseDown);
            this.colorComb1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseMove);
            this.colorComb1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelFull_MouseUp);
            // 
            // IQXPColorPickHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 229);
            this.Controls.Add(this.panelFull);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IQXPColorPickHost";
            this.Text = "ColorPickHost";
            this.ThemeController.SetTheme(this, "(default)");
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            this.panelFull.ResumeLayout(false);
            this.panelFull.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btReset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.c1Label1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labSecond)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCustColor2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labFirst)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCustColor1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Fills the form, gets its 3D border in the constructor, and receives the drag mouse
        /// events.
        /// </summary>
        private System.Windows.Forms.Panel panelFull;
        /// <summary>
        /// The Left edge of colorComb1 is the margin OnLoad uses for both layouts.
        /// </summary>
        private DevComponents.DotNetBar.ColorPickers.ColorCombControl colorComb1;
        private C1.Win.C1Input.C1Button btCustColor1;
        private C1.Win.C1Input.C1Label labSecond;
        private C1.Win.C1Input.C1Button btCustColor2;
        /// <summary>
        /// Its Visible state chooses between the one-color and two-color layouts in OnLoad.
        /// </summary>
        private DevComponents.DotNetBar.ColorPickers.ColorCombControl colorComb2;
        private C1.Win.C1Input.C1Label labFirst;
        /// <summary>
        /// Shows DefaultColor1. Clicking it makes that color the first selection.
        /// </summary>
        private System.Windows.Forms.Panel panDef1;
        /// <summary>
        /// Shows SelectedColor1 and is repainted on each ParameterChanged.
        /// </summary>
        private System.Windows.Forms.Panel panCurr1;
        private C1.Win.C1Input.C1Label c1Label2;
        private C1.Win.C1Input.C1Label c1Label1;
        private C1.Win.C1Input.C1Button btCancel;
        private C1.Win.C1Input.C1Button btOK;
        /// <summary>
        /// Holds the second color from SetColors, which Cancel restores.
        /// </summary>
        private System.Windows.Forms.Panel panWas2;
        private C1.Win.C1Input.C1Label c1Label3;
        private System.Windows.Forms.Panel panDef2;
        private System.Windows.Forms.Panel panCurr2;
        private C1.Win.C1Input.C1Label c1Label4;
        private C1.Win.C1Input.C1Label c1Label6;
        /// <summary>
        /// Holds the first color from SetColors, which Cancel restores.
        /// </summary>
        private System.Windows.Forms.Panel panWas1;
        private C1.Win.C1Input.C1Label c1Label5;
        /// <summary>
        /// OnLoad sets its position, and in one-color mode its width.
        /// </summary>
        private C1.Win.C1Input.C1Button btReset;
    }
}
