using System;
using System.Threading;
using System.Windows.Forms;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The window global hotkeys run in: hotkeys active everywhere (or sent to the dashboard),
    /// hotkeys the API sends (sendTradeFromHotkey) and pasted statements that name no window go
    /// through its JSONPaste, on the default trading account unless the statement names one. It
    /// lives on its own thread from the program's start to its end and is not shown.
    /// </summary>
    public class HotkeyGlobalWin : TradeWindowBase
    {
        private static Thread _thread = null;

        public HotkeyGlobalWin() : this(null)
        {
        }

        public HotkeyGlobalWin(MTLayoutBase _layout) : base(_layout)
        {
            Text = "Global Hotkeys";
            ShowInTaskbar = false;
            SaveSettings = false;
        }

        /// <summary>Never shown: it only runs hotkey statements.</summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }

        /// <summary>Hotkeys run on the default trading account when they name none.</summary>
        public override string JSONPaste(string strPaste, bool isPaste = false, bool isSavedOrder = false, string hotkeyID = null)
        {
            if (Account == null && !string.IsNullOrWhiteSpace(MTSettings.DefaultTradeAccountKey))
                AccountKey = MTSettings.DefaultTradeAccountKey;
            return base.JSONPaste(strPaste, isPaste, isSavedOrder, hotkeyID);
        }

        /// <summary>Makes the window on its own thread and publishes it as MTSettings.HotkeyWin.</summary>
        public static void Start()
        {
            if (_thread != null) return;
            ManualResetEventSlim ready = new ManualResetEventSlim(false);
            ThreadStart start = () =>
            {
                HotkeyGlobalWin win = null;
                try
                {
                    UIThreadSyncContext.Install();
                    win = new HotkeyGlobalWin();
                    IntPtr handle = win.Handle;     // the handle lets UIPost reach this thread
                    MTSettings.HotkeyWin = win;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "HotkeyGlobalWin.Start", null, ex);
                    return;
                }
                finally
                {
                    ready.Set();
                }
                if (UIThreadSyncContext.OnShared) return;
                Application.Run(new ApplicationContext());
                win.Dispose();
            };
            _thread = new Thread(start) { IsBackground = true, Name = "Global hotkeys" };
            if (UIThreadSyncContext.RunShared(start, true)) return;
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            ready.Wait(10000);
        }

        /// <summary>Closes the window and ends its thread.</summary>
        public static void Stop()
        {
            HotkeyGlobalWin win = MTSettings.HotkeyWin;
            MTSettings.HotkeyWin = null;
            _thread = null;
            if (win == null || win.IsDisposed) return;
            win.UIPost((SendOrPostCallback)(a =>
            {
                win.Close();
                if (!UIThreadSyncContext.OnShared) Application.ExitThread();
            }));
        }
    }
}
