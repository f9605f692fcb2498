using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using Xunit;
using Notifier = PRIRONOR.TaskbarNotifier.TaskbarNotifier;

namespace PRIRONOR.Tests.Notifications
{
    [Collection("WinForms")]
    public class TBNotifyTests
    {
        /// <summary>Waits until the condition holds, pumping this thread's messages where asked.</summary>
        static bool WaitFor(Func<bool> condition, bool pump = true, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                if (pump) Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>A left click in the middle of the area, as the window's mouse handlers get it.</summary>
        static void Click(TBNotifyWinBase win, Rectangle area)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, area.X + area.Width / 2, area.Y + area.Height / 2, 0);
            foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win, new object[] { e });
        }

        static bool FullyShown(TBNotifyEventBase evt) =>
            evt.NotificationWindow != null && evt.NotificationWindow.Visible && evt.NotificationWindow.Bounds == evt.NotificationWindow.StackBounds;

        /// <summary>
        /// Mono serves every thread's WinForms posts through the thread that made the first one, so
        /// the manager, which runs its own UI thread, is tested in a fresh domain where that thread
        /// is its own.
        /// </summary>
        [Fact]
        public void Manager_ShowsAlertAndGeneralStacked_GeneralTimesOut_AlertClosesOnClick()
        {
            AppDomain domain = AppDomain.CreateDomain("TBNotify", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(ManagerRun); }
            finally { AppDomain.Unload(domain); }
        }

        static void ManagerRun()
        {
            var mgr = new TBNotifyManager();
            mgr.Start();
            try
            {
                Assert.True(WaitFor(() => mgr.Enabled, pump: false));
                var general = new TBNotifyEventGeneral { NotifyTitle = "Feed", NotifyContent = "Feed is back", DelayShowing = 20, DelayStaying = 600, DelayHiding = 20 };
                var alert = new TBNotifyEventAlert { NotifyTitle = "ALERT for ABC", NotifyContent = "ABC crossed 10", Symbol = "ABC", Payload = "alert-1", AlertButtons = AlertButtonEnum.Clear | AlertButtonEnum.OpenNEWS };
                TBNotifyEventArgs action = null;
                alert.UserAction += (s, e) => action = e;

                Assert.True(mgr.AddEvent(general));
                Assert.True(mgr.AddEvent(alert));
                Assert.False(mgr.AddEvent(general)); // the same event twice is refused

                Assert.True(WaitFor(() => FullyShown(general) && FullyShown(alert), pump: false));
                Assert.Equal("Feed", general.NotificationWindow.TitleText);
                Assert.Equal("ABC crossed 10", alert.NotificationWindow.ContentText);
                Assert.IsType<TBNotifyWinAlert>(alert.NotificationWindow);
                // Both in the bottom right corner, the later one standing on the earlier one.
                Rectangle g = general.NotificationWindow.StackBounds, a = alert.NotificationWindow.StackBounds;
                Assert.Equal(g.Right, a.Right);
                Assert.Equal(g.Top, a.Bottom);

                // The general one goes after its time; the alert stays until clicked.
                Assert.True(WaitFor(() => !general.IsShown && mgr.Count == 1, pump: false));
                Thread.Sleep(300);
                Assert.True(alert.IsShown);

                // Its buttons report their action and leave it shown; a click on the content closes it.
                TBNotifyWinBase alertWin = alert.NotificationWindow;
                Assert.Single(alertWin.Controls.Find("AlertOpenNEWS", true));
                mgr.UISend(_ => ((Button)alertWin.Controls.Find("AlertClear", true).Single()).PerformClick());
                Assert.True(WaitFor(() => action?.Action == "Clear", pump: false));
                Assert.True(alert.IsShown);
                mgr.UISend(_ => Click(alertWin, alertWin.ContentRectangle));
                Assert.True(WaitFor(() => action.Action != "Clear" && !alert.IsShown && mgr.Count == 0, pump: false));
                Assert.Equal("ContentClick", action.Action);
                Assert.Equal("alert-1", action.ActionPayload);
                Assert.True(alertWin.IsDisposed);
            }
            finally
            {
                mgr.Shutdown();
            }
        }

        // the program's exit calls Shutdown also when the popups' window is gone: the caller goes on
        [Fact]
        public void Shutdown_WithoutItsWindow_LeavesTheCallingThreadRunning()
        {
            bool carriedOn = false;
            var caller = new Thread(() => { new TBNotifyManager().Shutdown(); carriedOn = true; });
            caller.Start();
            Assert.True(caller.Join(5000));
            Assert.True(carriedOn);
        }

        // On the program's one UI thread a popup goes after its time, also while a modal box stands open (Mono ignores Close then)
        [Fact]
        public void Manager_OnSharedUIThread_PopupGoesAfterItsTime()
        {
            AppDomain domain = AppDomain.CreateDomain("TBNotifyShared", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(SharedRun); }
            finally { AppDomain.Unload(domain); }
        }

        static void SharedRun()
        {
            var mgr = new TBNotifyManager();
            var evt = new TBNotifyEventGeneral { NotifyTitle = "Layout Loaded", NotifyContent = "loaded", DelayStaying = 300, DelayHiding = 400 };
            var ui = new Thread(() =>
            {
                UIThreadSyncContext.Share();
                mgr.Start();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            try
            {
                Assert.True(WaitFor(() => mgr.Enabled, pump: false));
                Assert.True(mgr.AddEvent(evt));
                Assert.True(WaitFor(() => evt.IsShown, pump: false));
                // a box asked meanwhile (the feed's login) stands open while the popup goes
                UIThreadSyncContext.Shared.Post(_ =>
                {
                    var box = new Form();
                    var t = new System.Windows.Forms.Timer { Interval = 2500 };
                    t.Tick += (o, e) => { t.Stop(); box.Close(); };
                    box.Load += (o, e) => t.Start();
                    box.ShowDialog();
                }, null);
                Assert.True(WaitFor(() => !evt.IsShown && mgr.Count == 0, pump: false, ms: 8000), "the popup went");
            }
            finally
            {
                mgr.Shutdown();
            }
        }

        // a popup sliding out in small steps goes, though the window system keeps a small window higher than asked
        [Fact]
        public void Popup_SlidesAwayAfterItsTime()
        {
            using (var win = new TBNotifyWinGeneral { BackgroundImage = new Bitmap(350, 100) })
            {
                win.Show("Layout Loaded", "loaded", 50, 200, 400);
                Assert.True(WaitFor(() => win.IsDisposed, ms: 5000), "the popup went");
            }
        }

        [Fact]
        public void BlankActionFromWindow_IsLoggedAndReachesNoHandler()
        {
            var alert = new TBNotifyEventAlert { NotifyTitle = "ALERT", NotifyContent = "text" };
            bool handled = false;
            alert.UserAction += (s, e) => handled = true;
            Exception logged = null;
            MTError.OnErrorHandler onError = err => logged = logged ?? err.Exception;
            MTError.OnError += onError;
            try
            {
                using (TBNotifyWinBase win = alert.CreateWindow(null))
                {
                    typeof(TBNotifyWinBase).GetMethod("OnUserAction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win, new object[] { " ", null });
                    Thread.Sleep(200);
                }
            }
            finally
            {
                MTError.OnError -= onError;
            }
            Assert.False(handled);
            Assert.Equal("Action", Assert.IsType<ArgumentNullException>(logged).ParamName);
        }

        [Fact]
        public void TaskbarNotifier_ShowsQueuedItemsOneAfterAnother()
        {
            var notifier = new Notifier { DelayShowing = 20, DelayStaying = 400, DelayHiding = 20 };
            TaskbarNotifierWindow Window() => Application.OpenForms.OfType<TaskbarNotifierWindow>().LastOrDefault();
            notifier.Show("Dropped", "not enabled yet", "x", 1);
            Assert.True(Window() == null || !Window().Visible);

            Notifier.ClickEventArgs clicked = null;
            notifier.ContentClicked += e => clicked = e;
            notifier.Enabled = true;
            notifier.Show("First", "one", "open:1", 1);
            notifier.Show("Second", "two", null, 2);

            Assert.True(WaitFor(() => Window()?.Visible == true && Window().TitleText == "First"));
            Click(Window(), Window().ContentRectangle);
            Assert.Equal("open:1", clicked.Action);
            Assert.Equal(1, clicked.ID);

            // With the second waiting, the first stays half its time, then the second shows, not clickable.
            Assert.True(WaitFor(() => Window().Visible && Window().TitleText == "Second"));
            Assert.False(Window().ContentClickable);
            Assert.True(WaitFor(() => !Window().Visible));
        }
    }
}
