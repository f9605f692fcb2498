/*
 * Provides a base user control for editor panels that run inside a WinHost or an MTManagedWindow.
 * Initialize captures the UI thread's SynchronizationContext and a TaskScheduler on it, and the
 * UIPost and UISend overloads then marshal callbacks onto that context. They return false, and
 * record an MTErrorObj through MTError, instead of throwing when the editor is closed, disposed or
 * the post fails. On load and when shown, the control derives NeededWidth and NeededHeight from
 * its visible children and raises NeededSizeChanged. Dirty state, host changes and parameter
 * changes are reported through events, and Escape posts a cancel to the host.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public class BaseWinEditor : MTUserControlBase, IUIThreading
    {
        #region data
        /// <summary>
        /// Backs IsDirty so that IsDirtyChanged fires only on a real transition.
        /// </summary>
        bool _isDirty = false;
        /// <summary>
        /// Both stay null until Initialize runs, and Dispose sets them back to null.
        /// </summary>
        SynchronizationContext _syncContext = null;
        TaskScheduler _uiTaskScheduler = null;
        /// <summary>
        /// Shared by all four UIPost and UISend methods and incremented with Interlocked, so it
        /// counts failures from any thread.
        /// </summary>
        long _postErrorCount = 0;
        WinHost _host;
        /// <summary>
        /// Set by OnLoad before CreateFields, so field creation and the first sizing run at most
        /// once per instance.
        /// </summary>
        protected bool IsLoaded = false;

        #endregion data
        #region functions
        /// <summary>
        /// Must run on the UI thread before any UIPost or UISend call, because those use the
        /// captured context. TaskScheduler.FromCurrentSynchronizationContext throws
        /// InvalidOperationException when the calling thread has no current context.
        /// </summary>
        protected void Initialize()
        {
            _syncContext = SynchronizationContext.Current;
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// The base control is disposed first. Subscribers are then dropped from the listed events
        /// so that they are no longer held by this control. Setting Host to null still raises
        /// HostChanged once if a host was set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Host = null;
            ParameterChanged = null;
            NeededSizeChanged = null;
            IsDirtyChanged = null;
            ListDropDownClosed = null;
            ListDropDown = null;
            _uiTaskScheduler = null;
            _syncContext = null;
        }

        #endregion functions 
        #region properties

        /// <summary>
        /// These attributes keep the runtime-only properties out of the property grid and out of
        /// designer-generated code.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual object[] Params 
        { 
            get; 
            set; 
        }


        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NeededHeight
        {
            get;
            protected set;
        }

        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NeededWidth
        {
            get;
            protected set;
        }

        /// <summary>
        /// The setter raises IsDirtyChanged only when the value actually changes, so setting true
        /// twice raises it once.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsDirty
        {
            get { return _isDirty; }
            protected set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    OnIsDirtyChanged();
                }
            }
        }

        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SynchronizationContext SyncContext => _syncContext;

        /// <summary>
        /// Assigning the same host again does nothing, and any other assignment, including null,
        /// raises HostChanged.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WinHost Host
        {
            get
            {
                return _host;
            }
            set
            {
                    if (_host != value)
                    {
                    _host = value;
                        OnHostChanged();
                    }                
            }
        }
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsHosted => Host != null;

        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool RealTimeUpdates { get; set; }

        /// <summary>
        /// A hosted editor asks its host. An unhosted one is treated as closed unless its parent
        /// form is an MTManagedWindow that reports itself open. An editor with no parent form, or
        /// placed in any other form, therefore counts as closed, and the UIPost and UISend calls
        /// then return false without running.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsClosed => IsHosted
            ? Host?.IsClosed ?? true
            : (ParentForm as MTManagedWindow)?.IsClosed ?? true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler 
        { 
            get => _uiTaskScheduler; 
            protected set => _uiTaskScheduler = value;
        }

        #endregion properties
        #region public methods
        /// <summary>
        /// Apply and Cancel succeed by default and are virtual so that derived editors can validate
        /// or discard their edits.
        /// </summary>
        public virtual bool Apply()
        {
            return true;
        }

        public virtual bool Cancel()
        {
            return true;
        }

        #endregion public methods
        #region protected methods
        /// <summary>
        /// Returns the control's current width for null or empty text. Otherwise the width comes
        /// from the Measure extension with the control's font and is rounded mostly upward: a width
        /// of 10.2 becomes 10.699 and rounds to 11, while 10.0 becomes 10.499 and stays 10.
        /// </summary>
        protected int MeasureString(Control control, string value)
        {
            // Measure the text's width.
            if (string.IsNullOrEmpty(value))
                return control.Width;

            float width = value.Measure(control.Font).Width;
            int w = (int)Math.Round(width + 0.499f);
            return w;
        }

        /// <summary>
        /// Only visible children count. The width is the rightmost edge plus twice the left margin,
        /// and the height is the bottom edge plus 2 plus four times the top margin, with each
        /// margin at least 2. For example, children spanning Left 10, Top 5, right edge 200 and
        /// bottom 80 give 200 + 20 = 220 by 2 + 80 + 20 = 102. With no visible children the
        /// starting values remain, giving 1998 by 3998.
        /// </summary>
        protected virtual void ResizeCanvas()
        {


            int minLeft = 999;
            int minTop = 999;
            int maxRight = 0;
            int maxBottom = 0;
            foreach (Control ctl in Controls)
            {
                if (!ctl.Visible)
                    continue;
                if (minLeft > ctl.Left)
                {
                    minLeft = ctl.Left;
                }

                if (minTop > ctl.Top)
                {
                    minTop = ctl.Top;
                }
                if (maxRight < ctl.Left + ctl.Width)
                {
                    maxRight = ctl.Left + ctl.Width;
                }
                if (maxBottom < ctl.Top + ctl.Height)
                {
                    maxBottom = ctl.Top + ctl.Height;
                }
            }
            NeededWidth = maxRight + 2 * Math.Max(2, minLeft);
            NeededHeight = 2 + maxBottom + 4 * Math.Max(2, minTop);

        }

        /// <summary>
        /// A hook that OnLoad calls once, before the first sizing, so that the controls created
        /// here are measured.
        /// </summary>
        protected virtual void CreateFields()
        {

        }

        #endregion protected methods
        #region Interface Implementations

        #region IUIThreading

        /// <summary>
        /// Queues the callback asynchronously and returns at once. A delegate that is not a
        /// SendOrPostCallback fails the cast with InvalidCastException, which neither handler
        /// catches. Passing Actions.None selects Log and ShowToUser, so the caller cannot ask for
        /// no action.
        /// </summary>
        public bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed)
                return false;
            try
            {
                SyncContext.Post((SendOrPostCallback)code, state);
            }
            catch (InvalidOperationException ex)
            {
                // Only this failure path is counted, and its error record carries the stack trace
                // and a state summary at Low severity. The InvalidAsynchronousStateException path
                // below is recorded at High severity without either of these.
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.Low,
                            errorAction,
                            null,
                            MiscUtil.StackTrace,
                            ex,
                            $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}"
                            );
                MTError.AddError(err);
                return false;
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error, 
                            MTErrorObj.Severities.High, 
                            errorAction,
                            null, 
                            null, 
                            e, 
                            null
                            );
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as the Delegate overload, without the cast.
        /// </summary>
        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed)
                return false;
            try
            {
                SyncContext.Post(code, state);
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.Low,
                            errorAction,
                            null,
                            MiscUtil.StackTrace,
                            ex,
                            $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}"
                            );
                MTError.AddError(err);
                return false;
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.High,
                            errorAction,
                            null,
                            null,
                            e,
                            null
                            );
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike UIPost, Send blocks the caller until the callback has finished on the UI thread.
        /// Calling it from a thread that the UI thread is itself waiting on can therefore block
        /// both threads.
        /// </summary>
        public bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed)
                return false;
            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);
            }
            catch (InvalidOperationException ex)
            {
                // Send failures increment the same counter as Post failures, so PostErrorCount
                // covers both.
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.Low,
                            errorAction,
                            null,
                            MiscUtil.StackTrace,
                            ex,
                            $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}"
                            );
                MTError.AddError(err);
                return false;
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.High,
                            errorAction,
                            null,
                            null,
                            e,
                            null
                            );
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as the Delegate overload of UISend, without the cast.
        /// </summary>
        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (IsClosed || IsDisposed)
                return false;
            try
            {
                SyncContext.Send(code, state);
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.Low,
                            errorAction,
                            null,
                            MiscUtil.StackTrace,
                            ex,
                            $"Type={GetType()}, IsDisposed={IsDisposed}, IsClosed={IsClosed}, _postErrorCount={_postErrorCount}"
                            );
                MTError.AddError(err);
                return false;
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTErrorObj
                    err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.High,
                            errorAction,
                            null,
                            null,
                            e,
                            null
                            );
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exposes the failure count that is also written into the error text, for callers that
        /// watch marshalling health.
        /// </summary>
        public long PostErrorCount => _postErrorCount;


        #endregion

        #endregion Interface Implementations
        #region overloads

        /// <summary>
        /// A left press lands here only when the parent form is a WinHost whose tsdd is set. In
        /// that case mouse capture is released first, so that the message sent to tsdd's handle is
        /// handled without this control still holding the mouse.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && ParentForm is WinHost && (ParentForm as WinHost).tsdd != null)
            {
                WinAPI.ReleaseCapture();
                WinAPI.SendMessage((ParentForm as WinHost).tsdd.Handle, 161u, new UIntPtr(2u), IntPtr.Zero);
            }

        }
        #endregion overloads
        #region events

        public event EventHandler HostChanged;
        protected virtual void OnHostChanged()
        {
            HostChanged?.Invoke(this, EventArgs.Empty); 
        }


        public event EventHandler IsDirtyChanged;

        protected void OnIsDirtyChanged()
        {
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The cancel is posted rather than called, so it runs after key processing returns. True
        /// is returned even when the post fails because the editor is closed.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                UIPost((a) => { Host.Cancel(); });
                return true;
            }
            else return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Both key paths catch Escape, because a given key may reach either one depending on
        /// focus. This one tolerates a null Host when the posted callback runs.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                UIPost((a) => { Host?.Cancel(); });
                return true;
            }
            else return base.ProcessCmdKey(ref msg, keyData);
        }

        public event EventHandler Shown;

        /// <summary>
        /// The size is measured again on show because layout can change after load.
        /// NeededSizeChanged fires before Shown, so Shown handlers see the current NeededWidth and
        /// NeededHeight.
        /// </summary>
        public virtual void OnShown(EventArgs e)
        {
            ResizeCanvas();
            OnNeededSizeChanged();

            Shown?.Invoke(this, e);
        }

        public virtual void OnChangedVisualStyleOrTheme()
        {

        }

        /// <summary>
        /// Any exception is logged and shown instead of thrown. Because IsLoaded is set first, a
        /// failure in CreateFields or ResizeCanvas is not retried on a later load, and the later
        /// steps, including the theme colour, are skipped.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                if (IsLoaded)
                    return;
                IsLoaded = true;
                CreateFields();
                ResizeCanvas();
                OnNeededSizeChanged();
                BackColor = MTThemes.GetColor(Theme_Color.SurfaceBase);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        /// <summary>
        /// Both drop-down events are raised with a null sender, so handlers cannot tell which
        /// editor raised them.
        /// </summary>
        public virtual event EventHandler ListDropDown;
        public void OnListDropDown()
        {
            ListDropDown?.Invoke(null, new EventArgs());
        }

        public virtual event EventHandler ListDropDownClosed;
        public void OnListDropDownClosed()
        {
            ListDropDownClosed?.Invoke(null, new EventArgs());
        }
        public virtual event EventHandler NeededSizeChanged;

        protected void OnNeededSizeChanged()
        {
            NeededSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual event PropertyChangedEventHandler ParameterChanged;

        /// <summary>
        /// Raised synchronously on the calling thread, with the parameter ID as the property name.
        /// </summary>
        protected void OnParameterChanged(string ParamID)
        {
            ParameterChanged?.Invoke(this, new PropertyChangedEventArgs(ParamID));
        }

        /// <summary>
        /// The handler list is copied now, so handlers added before the posted callback runs are
        /// not called. Nothing is posted when there are no subscribers, and the notification is
        /// dropped if UIPost refuses because the editor is closed or disposed.
        /// </summary>
        protected void OnParameterChangedAsync(string ParamID)
        {
            PropertyChangedEventHandler _event = ParameterChanged;
            if (_event != null)
            {
                UIPost((a) =>
                {
                    _event?.Invoke(this, new PropertyChangedEventArgs(ParamID));
                });
            }
        }
        #endregion events
        #region unused
        /// <summary>
        /// Sets the designer name and a 642 by 150 size inside a layout suspension.
        /// ResumeLayout(false) skips an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // BaseWinEditor
            // 
            Name = nameof(BaseWinEditor);
            Size = new Size(642, 150);
            ResumeLayout(false);
        }

        #endregion unused
    }
}
