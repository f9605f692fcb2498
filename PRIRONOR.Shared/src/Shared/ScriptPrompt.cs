/*
 * Holds application-wide settings and hooks as static members, and turns script prompt requests
 * into task dialogs. Hosting code assigns the delegates and the action queue; until then some text
 * properties fall back to defaults and NotifyEvent does nothing. Both Prompt overloads build the
 * title and parameters on the calling thread, then post the display to the action queue, so the
 * caller returns before the user answers. Time-change notifications enter through
 * SystemEvents_TimeChanged and are re-raised to SystemTimeChanged subscribers, with any handler
 * exception logged.
 */
using System;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.TaskDialog;

namespace PRIRONOR.Shared
{
    public class ScriptPrompt
    {
        public static string DEBUG_Symbols { get; set; } = "";
        public static bool DEBUG_ActivateImbanances { get; set; } = false;
        /// <summary>
        /// Payload handed to the notification sink; unset fields keep their defaults, so
        /// CloseExisting is true unless a caller clears it.
        /// </summary>
        public class NotificationEventRec
        {
            public string EventID;

            public string StreamerID;
            public string Title;
            public string Message;
            public string ClickURL;
            public int DelayStaying;
            public bool CloseExisting = true;
        }

        #region Public Properties

        public delegate string GetDisplayNameFromAccountKeyFunction(string Key);

        /// <summary>
        /// Sink for NotifyEvent; while it is null, notifications are dropped.
        /// </summary>
        public static Action<NotificationEventRec> _notifyEvent = null;
        public static Func<string, bool> LaunchLink = null;
        public static Action<DateTime> SetSyncTime = null;
        public static string PL_UserID = null;
        public static string PL_Password = null;

        public static bool DEBUG_Flag1 = false;
        public static bool LEVELII_SaveBidAskSize = false;
        public static string APIPermittedTYPE = null;

        public static GetDisplayNameFromAccountKeyFunction GetDisplayNameFromAccountKey;

        private static IActionQueue _actionQueue;
        /// <summary>
        /// Set-once: the setter stores a value only while the field is still null, so later
        /// assignments are ignored; both Prompt overloads dereference it, so it must be assigned
        /// first or a NullReferenceException results.
        /// </summary>
        public static IActionQueue ActionQueue
        {
            get { return _actionQueue; }
            set { if (_actionQueue == null) _actionQueue = value; }
        }

        private static string _supportEmail;
        public static string SupportEmail
        {
            // A null, empty or whitespace-only stored value yields a built-in default address;
            // assigning null restores that default.
            get
            {
                if (string.IsNullOrWhiteSpace(_supportEmail)) return @"support@tradingapp.example";
                return _supportEmail;
            }
            set
            {
                _supportEmail = value;
            }
        }

        private static string _appName;
        public static string AppName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_appName)) return Application.ProductName;
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }

        private static string _appID;
        public static string AppID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_appID)) return "MT";
                return _appID;
            }
            set
            {
                _appID = value;
            }
        }

        public static Version AppVersion { get; set; }

        public static string LogPath { get; set; }
        public static string ExternalIP { get; set; }
        public static bool IsDeveloper { get; set; }
        public static bool IsCoreDeveloper { get; set; }
        public static bool IsDevEnvironment { get; set; }
        public static bool IsFenmeno { get; set; }

        public static bool InShutdown { get; set; }
        public static bool ShortInactivityKeepAlive { get; set; }

        public static string Username { get; set; }
        public static bool IsAlphaRelease { get; set; }
        public static bool MaxSymbolsOverride { get; set; }
        public static bool AMTD_ExtraServers { get; set; }

        public static bool IsPremium { get; set; } = false;

        public static int MaxDaysOnCharts { get; set; } = 0;

        public static bool InLayoutReload { get; set; }
        #endregion Public Properties

        #region Helper Prompt

        public static void NotifyEvent(string _streamerID, string _eventID, string _title, string _message)
        {
            // Fills only the identifying and text fields, leaving ClickURL null, DelayStaying 0
            // and CloseExisting true.
            NotifyEvent(new NotificationEventRec()
            {
                EventID = _eventID,
                StreamerID = _streamerID,
                Title = _title,
                Message = _message,
            });
        }
        public static void NotifyEvent(NotificationEventRec eventRec)
        {
            // The sink runs synchronously on the caller's thread.
            _notifyEvent?.Invoke(eventRec);
        }

        public static void Prompt(string Title, string MainInstruction, string Content, string ExpandedInfo,
                                 PromptButtons Buttons, PromptIcons MainIcon, bool IsModal = true, int timeoutSeconds=0)
        {
            TaskDialogParams dlgParams = new TaskDialogParams();
            // Uses Application.ProductName directly rather than AppName, so an AppName override
            // does not appear here; Title "Alert" in a product named X gives "X - Alert".
            dlgParams.Title = string.Format("{0} - {1}", Application.ProductName, Title);
            dlgParams.MainInstruction = MainInstruction;
            dlgParams.Content = Content;
            dlgParams.ExpandedInfo = ExpandedInfo;
            // The prompt enums are cast by numeric value to the dialog enums, so each member must
            // share its number with its dialog counterpart.
            dlgParams.Buttons = (eTaskDialogButtons)Buttons;
            dlgParams.MainIcon = (eSysIcons)MainIcon;
            dlgParams.IsModal = IsModal;
            dlgParams.PromptTimeoutSeconds = timeoutSeconds;

            // The dialog shows later from the queue and its result is discarded, so this overload
            // is fire-and-forget even when IsModal is true.
            ActionQueue.AddActionPost( () =>
            {
                var result = TaskDialog.TaskDialog.ShowTaskDialogBox(dlgParams);
            }, null, "ScriptPrompt.Prompt 1(Title=" + Title + ")");

        }

        public static void Prompt(string Title, string MainInstruction, string Content, string ExpandedInfo,
                          string Footer, string VerificationText, string RadioButtons, string CommandButtons,
                          PromptButtons Buttons, PromptIcons MainIcon, PromptIcons FooterIcon, int DefaultIndex, ScriptPromptResponse responseDelegate = null)
        {
            ActionQueue.AddActionPost( () =>
            {
                // Cleared before the dialog so LinkClicked reports false unless this dialog sets
                // it.
                TaskDialog.TaskDialog.LinkClickedResult = false;
                var result = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - {1}", Application.ProductName, Title),
                    MainInstruction, Content, ExpandedInfo, Footer, VerificationText, RadioButtons, CommandButtons,
                    (eTaskDialogButtons)Buttons, (eSysIcons)MainIcon, (eSysIcons)FooterIcon, DefaultIndex, null, false);
                if (responseDelegate != null)
                {
                    // The radio, command, verification and link values are static on TaskDialog,
                    // so they are read immediately after the dialog returns, inside the same
                    // queued action; the callback runs wherever that action runs.
                    Result Result = new Result(result, TaskDialog.TaskDialog.RadioButtonResult, TaskDialog.TaskDialog.CommandButtonResult, TaskDialog.TaskDialog.VerificationChecked, TaskDialog.TaskDialog.LinkClickedResult);
                    responseDelegate(Result);
                }
            }, null, "ScriptPrompt.Prompt 2(Title=" + Title + ")");

        }

        public static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Matches the EventHandler signature so it can be attached directly to a time-change
            // event source.
            OnSystemTimeChanged(sender, e);
        }

        #endregion Helper Prompt
        #region Event
        public static event EventHandler SystemTimeChanged;
        protected static void OnSystemTimeChanged(object sender, EventArgs e)
        {
            try
            {
                // A multicast invoke stops at the first handler that throws, so later subscribers
                // miss that change; the exception is logged at low severity instead of reaching
                // the event source.
                SystemTimeChanged?.Invoke(sender, e);
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.None,
                                                    null, null, err, "TIME CHANGE");
            }
        }
        #endregion Event
    }
}
