/*
 * Queues popup notification events and shows them as windows on a dedicated WinForms UI thread,
 * with at most MaxShown displayed at once. Every tracked event is in Items, and those still
 * waiting for a window are also in PendingItems, so the difference between the two counts is the
 * number already shown. AddEvent, the removal methods and the enable flags all call ShowNextEvent,
 * which restarts a delayed action that posts _showNextEvent to the UI thread to move queued events
 * into windows. Start must run first: the hidden helper form's Load handler captures the
 * SynchronizationContext that UIPost and UISend rely on, and sets IsReady, without which nothing
 * is displayed. _rootLock guards both lists, and the window calls happen outside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.TaskbarNotifier
{
    public enum MTNotifyEventType { General = 0, Alert = 1, Trade = 2 };

    /// <summary>
    /// Each member is a separate bit, so a set of buttons is a bitwise OR of members, e.g.
    /// AllNoSymbol = 0x01 | 0x02 | 0x04 | 0x08 = 0x0F.
    /// </summary>
    [Flags]
    public enum AlertButtonEnum
    {
        None = 0, Clear = 0x00000001, Edit = 0x00000002, Disable = 0x00000004, Delete = 0x00000008, LINK = 0x00000010, TRADE = 0x00000020,
        OpenNEWS = 0x00000040, OpenCHART = 0x00000080,
        OpenPort = 0x000000100, OpenPortList = 0x00000200,
        /// <summary>
        /// AllNoPort adds the LINK, TRADE, OpenNEWS and OpenCHART bits to 0x0F, giving 0xFF; All
        /// then adds 0x100 and 0x200 for 0x3FF.
        /// </summary>
        AllNoSymbol = Clear | Edit | Disable | Delete, AllNoPort = AllNoSymbol | LINK | TRADE | OpenNEWS | OpenCHART,
        All = AllNoPort | OpenPort | OpenPortList,
    };

    /// <summary>
    /// Signature for handlers that receive a notification event together with its
    /// TBNotifyEventArgs.
    /// </summary>
    public delegate void TBNotifyEventHandler(object sender, TBNotifyEventArgs e);

    /// <summary>
    /// Every member that reads or writes Items or PendingItems takes _rootLock; work on windows
    /// goes through UIPost or UISend to the thread created by Start.
    /// </summary>
    public class TBNotifyManager
    {
        /// <summary>
        /// This initial value does not pass through the MaxShown setter; only later assignments are
        /// clamped to 1..30.
        /// </summary>
        private int _maxShown = 10;   // <= 30 or not shown. Please wait until one disappears or increase this values (which will free up more screen areas.
        /// <summary>
        /// Pause is a counter rather than a flag, so nested pauses hold until each one has been
        /// released.
        /// </summary>
        private long _pauseShowingEventsCount = 0;

        public TBNotifyManager()
        { }

        #region External controls
        /// <summary>
        /// Until the helper form has loaded, IsReady and therefore Enabled are false, so added
        /// events stay queued and are shown once Load sets IsReady.
        /// </summary>
        public void Start()
        {
            CreateUIThread();
        }

        /// <summary>
        /// The order matters: clearing IsReady first makes the ShowNextEvent calls made during
        /// Clear return early, and the timer is stopped so BringToFront ticks no longer reach the
        /// form being torn down.
        /// </summary>
        public void Shutdown()
        {
            if (MTLogging.Level(10))
                Trace.WriteLine("TBNotifyManager.Shutdown START");
            IsReady = false;       // This prevents new events from appearing, but will allow the current ones to finish showing       
            if (btfTimer != null)
            {
                btfTimer.Dispose();
                btfTimer = null;
            }
            // This runs before the close is posted because RemoveEvent hides windows through
            // UISend, which does nothing once UIForm is null or disposed.
            Clear();               // This will stop any current events.
            // Posting returns at once; closing the form fires its Closed handler, OnThreadExit, on
            // the UI thread.
            bool success = this.UIPost((object e) =>
            {
                try
                {
                    if(UIForm != null) UIForm.Close();
                    UIForm = null;
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                    MTError.AddError(err);
                }
            });

            // False means UIForm was already gone or the post threw; the latter is counted and
            // reported inside UIPost.
            if (!success)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine("TBNotifyManager.Shutdown UI form close was not posted");
            }
        }

        /// <summary>
        /// ShowNextEvent restarts this delayed action on every call instead of posting directly.
        /// </summary>
        private MTDelayedAction ShowNextEventDelayedAction = new MTDelayedAction(10, "TBNotifyManager.ShowNextEvent");

        /// <summary>
        /// Clamps to 1..30: for example 0 becomes 1, 50 becomes 30 and 12 stays 12.
        /// </summary>
        public int MaxShown { get => _maxShown; set => _maxShown = Math.Min(Math.Max(1, value), 30); }


        /// <summary>
        /// Events that have no window yet, in arrival order; _showNextEvent always takes index 0
        /// first.
        /// </summary>
        private List<TBNotifyEventBase> PendingItems = new List<TBNotifyEventBase>();
        /// <summary>
        /// Every tracked event, pending or shown; AddEvent keeps IDs unique here.
        /// </summary>
        private readonly List<TBNotifyEventBase> Items = new List<TBNotifyEventBase>();

        /// <summary>
        /// A duplicate ID returns false and leaves both lists untouched; otherwise the event goes
        /// to the end of both lists and display is scheduled.
        /// </summary>
        public bool AddEvent(TBNotifyEventBase newEvent)
        {
            lock (_rootLock)
            {
                if (Items.Exists(X => X.ID == newEvent.ID))
                    return false;

                Items.Add(newEvent);
                PendingItems.Add(newEvent);
                ShowNextEvent();
                return true;
            }
        }

        /// <summary>
        /// Returns the first match in Items order, or null; the predicate runs while _rootLock is
        /// held.
        /// </summary>
        public TBNotifyEventBase FindEvent(Func<TBNotifyEventBase, bool> predicate)
        {
            lock (_rootLock)
            {
                TBNotifyEventBase retv = Items.FirstOrDefault(predicate);
                return retv;
            }
        }

        /// <summary>
        /// The whole replacement runs synchronously on the UI thread, so when the helper form is
        /// missing, UISend returns false and nothing changes. The new event takes the old one's
        /// slot in Items and, if it is still queued, in PendingItems, so order is kept; an unknown
        /// old ID makes it a plain add.
        /// </summary>
        public void UpdateEvent(TBNotifyEventBase oldEvent, TBNotifyEventBase newEvent)
        {
            UISend((object e) =>
            {
                try
                {
                    bool addNew = false;
                    lock (_rootLock)
                    {
                        int index = Items.FindIndex(X => X.ID == oldEvent.ID);
                        if (index < 0)
                            addNew = true;
                        else
                        {
                            // The stored item hands its event wiring to newEvent before it is
                            // dropped from the list.
                            Items[index].CopyEventsTo(newEvent);
                            Items.RemoveAt(index);
                            Items.Insert(index, newEvent);
                            int pendingIndex = PendingItems.FindIndex(X => X.ID == oldEvent.ID);
                            if (pendingIndex >= 0)
                            {
                                PendingItems.RemoveAt(pendingIndex);
                                PendingItems.Insert(pendingIndex, newEvent);
                            }
                            else
                            {
                                // When the old event is no longer pending it already has a window,
                                // so that window is updated in place instead of a new one being
                                // queued.
                                oldEvent.UpdateWindow(newEvent);
                            }
                        }
                    }
                    // AddEvent runs after the lock block ends; it takes _rootLock itself and can
                    // reject the event if another thread added the same ID meanwhile.
                    if (addNew)
                        AddEvent(newEvent);
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
            });
        }

        /// <summary>
        /// A null list returns false; otherwise the result is true even if no payload matched.
        /// Display stays paused for the whole batch and each removal skips rescheduling, so pending
        /// events are shown once by the single ShowNextEvent call at the end.
        /// </summary>
        public bool RemoveEvents(List<object> payloads)
        {
            if (payloads == null)
                return false;

            // The finally block below releases this pause even if a removal throws, so showing is
            // not left paused.
            PauseShowingEvents = true;
            try
            {
                try
                {
                    TBNotifyEventBase item = null;
                    foreach (object payload in payloads)
                    {
                        if (payload == null)
                            continue;

                        // Only the lookup holds the lock; RemoveEvent looks the ID up again, so an
                        // event removed by another thread in between just returns false.
                        lock (_rootLock)
                        {
                            // Payloads are matched with Equals, and only the first matching event
                            // is removed for each payload.
                            item = Items.FirstOrDefault(new Func<TBNotifyEventBase, bool>((X) => X.Payload != null && X.Payload.Equals(payload)));
                        }
                        if (item != null)
                        {
                            if (RemoveEvent(item.ID, true))
                            {
                                if (MTLogging.Level(10))
                                    Trace.WriteLine($"TBNotifyManager.RemoveEvents({payload}) for item.ID={item.ID}");
                            }
                        }
                        else 
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine($"TBNotifyManager.RemoveEvents({payload}) NOT FOUND");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
            }
            finally
            {
                PauseShowingEvents = false;
            }

            ShowNextEvent();
            return true;
        }

        /// <summary>
        /// A null payload does nothing; otherwise the first event whose payload equals it is
        /// removed and display is rescheduled.
        /// </summary>
        public bool RemoveEvent(object payload)
        {
            if (payload == null)
                return false;

            if(RemoveEvent( (X) => X.Payload != null  && X.Payload.Equals(payload)))
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"TBNotifyManager.RemoveEvent({payload})");
            }

            return false;
        }

        /// <summary>
        /// The search runs under the lock, and a null result goes to the event overload, which
        /// returns false.
        /// </summary>
        public bool RemoveEvent(Func<TBNotifyEventBase, bool> predicate)
        {
            TBNotifyEventBase e = null;
            lock (_rootLock)
            {
                e = Items.FirstOrDefault(predicate);
            }
            return RemoveEvent(e);
        }

        /// <summary>
        /// Identity is by ID, so any event object carrying the same ID removes the stored one.
        /// </summary>
        public bool RemoveEvent(TBNotifyEventBase removeEvent)
        {
            if (removeEvent == null)
                return false;

            return RemoveEvent(removeEvent.ID);
        }

        /// <summary>
        /// Returns false when no event has this ID. The lists change under the lock, but the window
        /// is hidden afterwards through a synchronous UISend, so the caller waits until the hide
        /// has run on the UI thread. InternalProcess true leaves rescheduling to the caller, as
        /// RemoveEvents does.
        /// </summary>
        public bool RemoveEvent(long eventID, bool InternalProcess = false)
        {
            bool retv = true;
            try
            {
                TBNotifyEventBase item = null;
                lock (_rootLock)
                {
                    item = Items.FirstOrDefault(X => X.ID == eventID);
                    if (item == null)
                        retv = false;
                    else
                    {
                        // Removing from both lists together keeps PendingItems a subset of Items,
                        // which the shown count in HasReadyPendingEvents relies on.
                        PendingItems.RemoveAll(X => X.ID == eventID);
                        Items.RemoveAll(X => X.ID == eventID);
                    }
                }

                // A pending event has no window, so leaving the queue is enough for it.
                if (item != null && item.IsShown)
                {
                    UISend((object e) =>
                    {
                        try
                        {
                            // IsShown and the window are checked again on the UI thread because
                            // they may have changed before the send ran.
                            if (item.IsShown && item.NotificationWindow != null)
                                 item.NotificationWindow.Hide();
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                            MTError.AddError(err);
                        }
                    });
                }

                if(!InternalProcess)
                   ShowNextEvent();        // always reshuffle the deck
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
            return retv;
        }

        /// <summary>
        /// Removes from a snapshot because each RemoveEvent changes Items; every removal also
        /// reschedules display unless Enabled is false.
        /// </summary>
        public void Clear()
        {
            List<TBNotifyEventBase> copyList = null;
            lock (_rootLock)
            {
                copyList = Items.ToList();
            }

            foreach (TBNotifyEventBase evt in copyList)
            {
                RemoveEvent(evt.ID);
            }
        }

        /// <summary>
        /// Called every two seconds by btfTimer from a thread pool thread. It does nothing when not
        /// ready or when the application is not focused; otherwise it either raises the windows
        /// directly with cross-thread checks switched off, restoring them in finally, or runs the
        /// same work synchronously on the UI thread.
        /// </summary>
        public void BringToFront()
        {
            if (!IsReady)
                return;

            if (!WinAPI.AppIsFocused)   // will void extra reodering of displayed alerts
                return;

            if (WinAPI.UseNewCrossThreadMethod)
            {
                try
                {
                    WinAPI.CheckForIllegalCrossThreadCalls = false;
                    _bringToFront();
                }
                finally
                {
                    WinAPI.CheckForIllegalCrossThreadCalls = true;
                }
            }
            else
                UISend(_bringToFront, errorAction: MTErrorObj.Actions.ShowToUser);
        }

        /// <summary>
        /// The lock is held while windows are raised so Items cannot change mid-loop; focus is
        /// rechecked for each window.
        /// </summary>
        private void _bringToFront(object dummy = null)
        {
            try
            {
                lock (_rootLock)
                {
                    foreach (TBNotifyEventBase evt in Items)
                    {
                        if (evt.IsShown && evt.NotificationWindow != null && WinAPI.AppIsFocused)
                            evt.NotificationWindow.BringToFront();
                    }
                }
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Items.Count minus PendingItems.Count is the number of events already taken off the
        /// queue. With MaxShown 10, 14 items and 5 pending, 9 are shown, so this is true; after one
        /// more is shown, 10 &lt; 10 fails and it becomes false.
        /// </summary>
        public bool HasReadyPendingEvents
        {
            get
            {
                lock (_rootLock)
                {
                    return PendingItems.Count > 0 && Items.Count - PendingItems.Count < MaxShown;
                }
            }
        }

        /// <summary>
        /// Each true must be matched by a false; display resumes only when the count is back to
        /// zero.
        /// </summary>
        public bool PauseShowingEvents
        {
            get => _pauseShowingEventsCount > 0; 
            set => _pauseShowingEvents(value);
        }
        public void _pauseShowingEvents(bool value)
        {
            if(value)
            {
                Interlocked.Increment(ref _pauseShowingEventsCount);
            }
            else
            {
                Interlocked.Decrement(ref _pauseShowingEventsCount);
            }
        }
        /// <summary>
        /// Returns without scheduling while disabled, not ready or paused, so events queued in that
        /// time wait for the next call. When the delayed action fires, inShowEvent is swapped to 1
        /// and a run already in progress or queued makes it return. After more than five failed
        /// posts, errors are only logged instead of shown to the user.
        /// </summary>
        public void ShowNextEvent()
        {
            if (!Enabled || PauseShowingEvents)
                return;

            ShowNextEventDelayedAction.ActionDelayedRestart(() =>
            {
                // this will prevent the power call stacks from queing up
                if (0 < Interlocked.Exchange(ref inShowEvent, 1))
                    return;

                UIPost(_showNextEvent, errorAction: PostErrorCount > 5 ? MTErrorObj.Actions.Log : MTErrorObj.Actions.ShowToUser);
            }, ignoreIfActive: false);
        }

        /// <summary>
        /// Runs on the UI thread and keeps taking the oldest pending event while a display slot is
        /// free. Windows are created outside the lock, and each one's FormClosed is hooked so that
        /// closing a popup removes its event and frees a slot. Each window is placed using the
        /// current MonitorID and PopupCorner.
        /// </summary>
        private void _showNextEvent(object dummy = null)
        {
            try
            {
                TBNotifyEventBase showEvent = null;
                while (HasReadyPendingEvents)
                {
                    showEvent = null;
                    lock (_rootLock)
                    {
                        if (PendingItems.Count > 0)
                        {
                            showEvent = PendingItems[0];
                            PendingItems.RemoveAt(0);
                        }
                    }

                    // Another thread may have emptied the queue between the check in the loop and
                    // this lock.
                    if (showEvent == null)
                        break;

                    if (MTLogging.Level(10))
                        Trace.WriteLine($"TBNotifyManager._showNextEvent - CreateWindow for ID={showEvent.ID} PAYLOAD={showEvent.Payload}");

                    TBNotifyWinBase window = showEvent.CreateWindow(this);

                    if (window != null)
                    {
                        window.FormClosed += EventForm_FormClosed;
                        showEvent.ShowNotification(MonitorID, PopupCorner);
                    }
                }

                // this will allow another call to _showNextEvent
                Interlocked.Exchange(ref inShowEvent, 0);

                // if the first batch was full, check for more events that may be ready
                if (HasReadyPendingEvents)
                    ShowNextEvent();
            }
            catch (Exception ex)
            {
                // The flag is reset here as well so one failure does not block every later run.
                Interlocked.Exchange(ref inShowEvent, 0);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// A sender that is not a TBNotifyWinBase gives null, and the removal then returns false.
        /// </summary>
        private void EventForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            RemoveEvent((sender as TBNotifyWinBase)?.NotifyEvent);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Counts both shown and pending events.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_rootLock)
                {
                    return Items.Count;
                }
            }
        }

        public int PendingCount
        {
            get
            {
                lock (_rootLock)
                {
                    return PendingItems.Count;
                }
            }
        }
        private bool _isReady = false;
        /// <summary>
        /// Only this class sets it: true from UIForm_Load and false in Shutdown. Becoming true
        /// schedules the events queued before the form loaded.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            private set
            {
                _isReady = value;
                if (_isReady && Enabled)
                    ShowNextEvent();
            }
        }

        private bool _enabled = true;
        /// <summary>
        /// The getter also requires IsReady, so it reads false before the form loads and after
        /// Shutdown even when the flag is true. Re-enabling schedules queued events; disabling does
        /// not hide windows already shown.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled && IsReady; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (Enabled)
                        ShowNextEvent();
                }
            }
        }

        // These are the TaskbarNotify pref values.
        public string MonitorID = null;
        /// <summary>
        /// Read each time a window is shown, so changing this or MonitorID only affects later
        /// popups.
        /// </summary>
        public ContentAlignment PopupCorner = ContentAlignment.BottomRight;
        #endregion
        #region UI thread creation that will manage a Windows Form thread
        /// <summary>
        /// Guards Items and PendingItems.
        /// </summary>
        private object _rootLock = new object();

        /// <summary>
        /// Created in UIForm_Load and disposed in Shutdown.
        /// </summary>
        System.Threading.Timer btfTimer = null;

        /// <summary>
        /// Counts failures of both UIPost and UISend.
        /// </summary>
        private long _postErrorCount = 0;

        /// <summary>
        /// It stays 1 from the time a run is scheduled until _showNextEvent resets it.
        /// </summary>
        private int inShowEvent = 0;            // this is used to only run _showNextEvent once at a time

        /// <summary>
        /// Builds the thread body: visual styles, the custom synchronization context, then a 1x1
        /// form placed off screen and shown so its Load fires. If UIThreadSyncContext.RunShared
        /// takes the body, no thread is created here; otherwise it runs on a new thread. Either way
        /// the result is true, and failures inside the body are only logged.
        /// </summary>
        private bool CreateUIThread()
        {
            ThreadStart start = () =>
            {
                Form form = null;
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    PRIRONOR.Util.UIThreadSyncContext.Install();
                    form = Activator.CreateInstance(typeof(Form)) as Form;
                    if (form != null)
                    {
                        this.UIForm = form;
                        form.Name = "TaskbarNotifyManagerUIForm";
                        form.Width = 1;                                // may not be able to go smaller than 1x1
                        form.Height = 1;
                        form.Left = -2000;                             // not completely off screen
                        form.Top = -2000;                              // this will let this window live on the other screen
                        // Load is hooked before Show, because Load is raised when the form is
                        // first shown.
                        form.Load += UIForm_Load;
                        form.Show(null);
                        // Closed is raised when Shutdown closes the form, and it ends this UI
                        // thread through OnThreadExit.
                        form.Closed += (object sender2, EventArgs e2) => OnThreadExit();
                        PRIRONOR.Util.UIThreadSyncContext.Run(form);
                    }
                    else
                    {
                        var ex = new System.ApplicationException(String.Format("Unable to create new Form instance"));
                        ex.Source = "TaskbarNotifyManager.CreateUIThread";
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
            };
            if (PRIRONOR.Util.UIThreadSyncContext.RunShared(start)) return true;

            Thread thread = new Thread(start);
            // WinForms windows need a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            if (thread.Name == null)
                thread.Name = String.Format("Form : TaskbarNotifyManager ");
            thread.Start();

            return true;
        }

        private SynchronizationContext _syncContext = null;
        private TaskScheduler _uiTaskScheduler = null;

        /// <summary>
        /// Runs on the UI thread. It captures that thread's SynchronizationContext and a
        /// TaskScheduler built from it, which every UIPost, UISend and UITaskScheduler user depends
        /// on, then marks the manager ready, posts a hide of the helper form and starts the timer
        /// with a first tick after 5000 ms and then every 2000 ms.
        /// </summary>
        private void UIForm_Load(object sender, EventArgs e)
        {
            if (DesignTimeHelper.IsInDesignMode)
                return;

            try
            {
                // _syncContext starts null, so this debug line is written on the first load as
                // well.
                if (_syncContext != System.Threading.SynchronizationContext.Current)
                    System.Diagnostics.Debug.WriteLine("TBNotifyManager.UIForm_Load - SyncContect is different for " + (sender as Control)?.Name);
                _syncContext = System.Threading.SynchronizationContext.Current;
                _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                IsReady = true;

                // Posted so the hide runs after this Load handler has returned.
                UIPost((object aa) =>
                {
                    try
                    {
                        UIForm.Hide();  // runs in UI thread
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                        MTError.AddError(err);
                    }
                });

                btfTimer = new System.Threading.Timer(btfTimerCallback, null, 5000, 2000);
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }
        /// <summary>
        /// Virtual so a subclass can change what each timer tick does; it runs on a thread pool
        /// thread.
        /// </summary>
        public virtual void btfTimerCallback(object state)
        {
            BringToFront();
        }

        /// <summary>
        /// On a shared thread it returns without touching the thread; otherwise it disposes
        /// Paintbox's static resources and ends this thread's message loop.
        /// </summary>
        private void OnThreadExit()
        {
            if (PRIRONOR.Util.UIThreadSyncContext.OnShared) return;
            Paintbox.StaticDispose();

            Application.ExitThread();
        }

        public long PostErrorCount { get => _postErrorCount; }
        /// <summary>
        /// Returns false without reporting when the helper form is missing. The delegate is cast to
        /// SendOrPostCallback, so any other delegate type throws here and is counted and reported
        /// by the catch.
        /// </summary>
        public bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (UIForm == null || UIForm.IsDisposed) return false;
            try
            {
                // Between the form being created and its Load running, SyncContext is still null,
                // so a call in that window throws and is handled below.
                SyncContext.Post((SendOrPostCallback)code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                // With no action given, the failure is both shown to the user and logged.
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;

                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
                MTError.AddError(err);
                return false;
            }
        }

        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (UIForm == null || UIForm.IsDisposed) return false;
            try
            {
                SyncContext.Post(code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
                MTError.AddError(err);
                return false;
            }
        }


        /// <summary>
        /// Same checks as UIPost, but Send makes the caller wait until the code has run on the UI
        /// thread.
        /// </summary>
        public bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (UIForm == null || UIForm.IsDisposed) return false;
            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
                MTError.AddError(err);
                return false;
            }
        }

        /// <summary>
        /// The SendOrPostCallback form needs no cast; failures are counted in the same
        /// PostErrorCount as posts.
        /// </summary>
        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (UIForm == null || UIForm.IsDisposed) return false;
            try
            {
                SyncContext.Send(code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                    errorAction = MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction, null, MiscUtil.StackTrace, ex, code.ToString());
                MTError.AddError(err);
                return false;
            }
        }
        /*
        It is important to know that the SynchronizationContext object instances are per-thread.
        Thus, each thread has a different instance (in most cases). In the aforementioned object's documentation,
        we can read that the Post method must "dispatch an asynchronous message to the synchronization context".
        This specific implementation of a synchronization context uses the WinForms control.BeginInvoke method to do the job.
        */

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Form UIForm { get; set; }

        /// <summary>
        /// Null until UIForm_Load has run.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SynchronizationContext SyncContext { get => _syncContext; }


        /// <summary>
        /// Lets tasks be scheduled onto the UI thread; null until UIForm_Load has run.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler { get => _uiTaskScheduler; }
        #endregion
    }
}
