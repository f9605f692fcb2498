/*
 * Exposes chart, backfiller, application, notification, time-sync, language, culture and
 * number-format settings as static properties of the partial MTSettings class, each reading and
 * writing through RUserConfig, LUserConfig, AppConfig, AppSettings or the current user's registry.
 * Many setters write only when the value really differs, then raise a PropertyChangedEventHandler
 * event (ChartSettingsChanged, TimeSyncOffsetChanged, AppCultureChanged, TypeFormatChanged)
 * through OnPropertyChangedAsync. Last-used chart frequencies sit in two lists indexed by
 * MTChartFreqType, one for historical charts and one for the rest, padded on demand before reads
 * and writes. Popup monitor choices are stored as tagged bounds-and-name strings and resolved back
 * to a device name. A language change can save and reload the whole layout, with the choice held
 * as pending until AppLanguageCommit stores it.
 */
using PRIRONOR.Util;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using System.ComponentModel;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Speech.Synthesis;
using System.Threading;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        // ************************  P R O P E R T I E S     ***********************************
        #region PROPERTIES

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Load Template Resizes Charts", PropDisplayType.CheckBox)]
        public static bool CHART_TemplateLoadResize { get { return RUserConfig.CHART_TemplateLoadResize; }
                                                // Only a real change is stored and announced;
                                                // assigning the current value raises no
                                                // ChartSettingsChanged event. The highlight options
                                                // below follow the same compare, store, then notify
                                                // pattern.
                                                set { if (RUserConfig.CHART_TemplateLoadResize != value) { RUserConfig.CHART_TemplateLoadResize = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_TemplateLoadResize"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Default Annotation Drawing type on charts")]
        public static DrawType CHART_DefaultDrawItemType { get { return RUserConfig.CHART_DefaultDrawItemType; } 
                                                            // Stores unconditionally and raises no change event,
                                                            // unlike the checkbox options around it.
                                                            set { RUserConfig.CHART_DefaultDrawItemType = value; } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Highlight the indicator when mouse moves over it.")]
        public static bool CHART_IndSelectHighlight { get { return RUserConfig.CHART_IndSelectHighlight; } 
                                                        set { if (RUserConfig.CHART_IndSelectHighlight != value) { RUserConfig.CHART_IndSelectHighlight = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IndSelectHighlight"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Highlight indicator by changing it's color")]
        public static bool CHART_IndSelectColor { get { return RUserConfig.CHART_IndSelectColor; } 
                                                    set { if (RUserConfig.CHART_IndSelectColor != value) { RUserConfig.CHART_IndSelectColor = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IndSelectColor"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Highlight indicator by changing it's thickness")]
        public static bool CHART_IndSelectThickness { get { return RUserConfig.CHART_IndSelectThickness; } 
                                                        set { if (RUserConfig.CHART_IndSelectThickness != value) { RUserConfig.CHART_IndSelectThickness = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IndSelectThickness"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Highlight indicator by showing it's value in a balloon")]
        public static bool CHART_IndSelectValue { get { return RUserConfig.CHART_IndSelectValue; }
                                                set { if (RUserConfig.CHART_IndSelectValue != value) { RUserConfig.CHART_IndSelectValue = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IndSelectValue"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Make mouse cursor a Hand when mosuHighlight indicator by showing it's value in a balloon")]
        public static bool CHART_IndHandCursor { get { return RUserConfig.CHART_IndHandCursor; }
                                             set { if (RUserConfig.CHART_IndHandCursor != value) { RUserConfig.CHART_IndHandCursor = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_IndHandCursor"); } } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Edit Indicator On..")]
        public static IndicatorEditHandling CHART_IndEditAction
        {
            get { return RUserConfig.CHART_IndEditAction; }
            // Plain pass-through with no change check or event; the trendline delete prompt below
            // works the same way.
            set { RUserConfig.CHART_IndEditAction = value; }
        }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Show confirmation prompt when deleting Alert Trendline")]
        public static bool CHART_AlertTrendlineDeletePrompt
        {
            get { return RUserConfig.CHART_AlertTrendlineDeletePrompt; }
            set { RUserConfig.CHART_AlertTrendlineDeletePrompt = value; }
        }

        /// <summary>
        /// Live list from RUserConfig, indexed by (int)MTChartFreqType. There is no setter; entries
        /// are replaced in place by SetLastUsedChartFreq and padded by growLastUsedChartFreq.
        /// </summary>
        public static List<ChartFrequency> CHART_LastUsedFreq
        {
            get { return RUserConfig.CHART_LastUsedFreq; }
        }

        /// <summary>
        /// Same layout as CHART_LastUsedFreq but kept separately for historical charts, so each
        /// chart kind remembers its own period per frequency type.
        /// </summary>
        public static List<ChartFrequency> CHART_LastUsedHistFreq
        {
            get { return RUserConfig.CHART_LastUsedHistFreq; }
        }

        /// <summary>
        /// Returns a copy of the remembered frequency for a frequency type, padding the list first
        /// so the index is valid. If the slot had to be created, it holds a copy of defaultFreq or,
        /// without one, a zero-valued frequency of the matching type.
        /// </summary>
        public static ChartFrequency GetLastUsedChartFreq(bool IsHistorical, MTChartFreqType type, ChartFrequency defaultFreq = null)
        {
            // The enum's integer value is the list position; a type whose value is 4 reads
            // list[4].
            int index = (int)type;
            growLastUsedChartFreq(IsHistorical, index, defaultFreq);
            var list = IsHistorical ? CHART_LastUsedHistFreq : CHART_LastUsedFreq;
            // Read outside the lock taken in growLastUsedChartFreq. The remapping below changes,
            // and the caller receives, the Copy() result rather than the list entry.
            var result = list[index].Copy();

            if (!IsHistorical)
            {
                // The stored entry keeps its Min1 to Min5 type and only the returned object is
                // switched, so a later historical request for the same slot still sees the minute
                // type.
                switch (result.FreqType)
                {
                    case MTChartFreqType.Min1:
                    case MTChartFreqType.Min2:
                    case MTChartFreqType.Min3:
                    case MTChartFreqType.Min4:
                    case MTChartFreqType.Min5:
                        // for Non-Historical (mostly Streaming) charts, we can't display Min1-5 frequencies.
                        // so if Min1-5, we'll show Tick instead.  This way if change from HIST to STREAM chart,
                        // we can quickly find the last used Tick time period on any previously viewed chart with
                        // this security.
                        result.FreqType = MTChartFreqType.SecTick;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Pads the chosen list until index is a valid position. Example: with 3 entries and index
        /// 5, entries for positions 3, 4 and 5 are appended. Each is a copy of defaultFreq, or,
        /// when that is null, a ChartFrequency with value 0 whose type is the position it fills.
        /// </summary>
        private static void growLastUsedChartFreq(bool IsHistorical, int index, ChartFrequency defaultFreq = null)
        {
            var list = IsHistorical? CHART_LastUsedHistFreq : CHART_LastUsedFreq;
            // Unlocked check first; index > Count - 1 is the same as index >= Count, so an index
            // already in range takes no lock.
            if (index > list.Count - 1)
            {
                lock (list)
                {
                    // Re-checked under the lock because another thread may have grown the list
                    // between the first check and acquiring the lock; the loop condition stops
                    // padding exactly at the needed size.
                    while (index > list.Count - 1)
                    {
                        // list.Count is evaluated before Add, so each new default entry's type
                        // equals the index it lands on.
                        list.Add(defaultFreq == null ? new ChartFrequency(0, (MTChartFreqType)list.Count) : defaultFreq.Copy());
                    }
                }
            }
        }

        /// <summary>
        /// Records value as the last used frequency for type. A zero Value is ignored, so an empty
        /// frequency never overwrites a remembered one.
        /// </summary>
        public static void SetLastUsedChartFreq(bool IsHistorical, MTChartFreqType type, ChartFrequency value)
        {
            if (value.Value == 0) return;
            int index = (int)type;
            // Growing with value as the default means every newly created slot up to index, not
            // just the target one, starts as a copy of value.
            growLastUsedChartFreq(IsHistorical, index, value);
            var list = IsHistorical ? CHART_LastUsedHistFreq : CHART_LastUsedFreq;
            // When the stored entry and value compare unequal under ChartFrequency's != operator,
            // the slot is replaced with value.Copy() rather than value itself.
            if (list[index] != value)
            {
                list[index] = value.Copy();
            }
        }

        [CategoryAttribute("ChartsGeneral")]
        public static ChartExtendedHoursDisplay CHART_ShowExtendedHours {
            get { return RUserConfig.CHART_ShowExtendedHours; }
            set { if (RUserConfig.CHART_ShowExtendedHours != value) { RUserConfig.CHART_ShowExtendedHours = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_ShowExtendedHours");} }
        }

        [CategoryAttribute("ChartsGeneral")]
        public static DayOfWeek CHART_StartOfWeek
        {
            get { return RUserConfig.CHART_StartOfWeek; }
            // Indicator.StartOfWeekFromSettings is refreshed on every assignment, outside the
            // change check, so even setting the same day resyncs it with the stored value; the
            // event still fires only on a real change.
            set { if (RUserConfig.CHART_StartOfWeek != value) { RUserConfig.CHART_StartOfWeek = value; OnPropertyChangedAsync(ChartSettingsChanged, "CHART_StartOfWeek"); } PRIRONOR.Charting.Indicator.StartOfWeekFromSettings = RUserConfig.CHART_StartOfWeek; }
        }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("Custom ALT+PrintScreen handling for charts (leave checked unless having issues)")]
        public static bool CHART_CustPrintScreenHandling { get { return RUserConfig.CHART_CustPrintScreenHandling; } }

        [CategoryAttribute("ChartsGeneral")]
        [MTPropertyAttribute("PRINTING - Change to Black && White colors")]
        public static bool CHART_PrintBlackWhite { get { return RUserConfig.CHART_PrintBlackWhite; }
                                             set { RUserConfig.CHART_PrintBlackWhite = value; } }

        [CategoryAttribute("ChartsFib")]
        public static double[] CHART_CustFibTraceLevels
        {
            // The getter hands out the stored array itself, which the setter below keeps at least
            // CHART_MaxCustFibLevels long.
            get { return RUserConfig.CHART_CustFibTraceLevels; }
            set
            {
                // Arrays compare by reference, so assigning a new array with the same numbers
                // still counts as a change and raises the event.
                if (RUserConfig.CHART_CustFibTraceLevels != value)
                {
                    // Null becomes a fresh zero-filled array of CHART_MaxCustFibLevels entries, so
                    // this setter never stores null.
                    if (value == null)
                        RUserConfig.CHART_CustFibTraceLevels = new double[CHART_MaxCustFibLevels];
                    else
                    {
                        RUserConfig.CHART_CustFibTraceLevels = value;
                        // Short arrays are padded with zeros: 5 levels with a maximum of 10 become
                        // 10 entries whose last 5 are 0. Longer arrays keep their full length.
                        // Array.Resize builds a new array, so the stored array is then no longer
                        // the caller's instance; it can be passed by ref because
                        // CHART_CustFibTraceLevels is a field.
                        if (RUserConfig.CHART_CustFibTraceLevels.Length < CHART_MaxCustFibLevels)
                            Array.Resize<double>(ref RUserConfig.CHART_CustFibTraceLevels, CHART_MaxCustFibLevels);
                    }
                    OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CustFibTraceLevels");
                }
            }
        }

        [CategoryAttribute("ChartsFib")]
        public static double[] CHART_CustFibFanLevels
        {
            // Same reference comparison, null handling and zero padding as
            // CHART_CustFibTraceLevels, applied to the fan levels.
            get { return RUserConfig.CHART_CustFibFanLevels; }
            set 
            {
                if (RUserConfig.CHART_CustFibFanLevels != value)
                {
                    if (value == null)
                        RUserConfig.CHART_CustFibFanLevels = new double[CHART_MaxCustFibLevels];
                    else
                    {
                        RUserConfig.CHART_CustFibFanLevels = value;
                        if (RUserConfig.CHART_CustFibFanLevels.Length < CHART_MaxCustFibLevels)
                            Array.Resize<double>(ref RUserConfig.CHART_CustFibFanLevels, CHART_MaxCustFibLevels);
                    }
                    OnPropertyChangedAsync(ChartSettingsChanged, "CHART_CustFibFanLevels");
                }
            }
        }

        #endregion
        // ************************  C H A R T   E V E N T S     ***********************************
        #region CHART EVENTS

        /// <summary>
        /// Occurs when settings that relate to Options Chain Data prducts changes.
        /// </summary>
        public static event PropertyChangedEventHandler OptChainSettingsChanged;

        /// <summary>
        /// Occurs when settings that relate to Chart display changes.
        /// </summary>
        public static event PropertyChangedEventHandler ChartSettingsChanged;

        /// <summary>
        /// Occurs when data source filtering settings are changed.
        /// </summary>
        public static event PropertyChangedEventHandler DataFilterChanged;
        
        #endregion

        #region BACKFILLER Properties

        public static Size LastBFSourceSelectorSize { 
            get { return RUserConfig.LastBFSourceSelectorSize; } 
            set { RUserConfig.LastBFSourceSelectorSize = value; } 
        }

        /// <summary>
        /// Chart Indicators
        /// </summary>
        public static int CHARTIND_Width
        {
            // These window sizes and the split position live in LUserConfig, not RUserConfig;
            // their setters only skip redundant writes and raise no event.
            get { return LUserConfig.CHARTIND_Width; }
            set
            {
                if (LUserConfig.CHARTIND_Width != value)
                {
                    LUserConfig.CHARTIND_Width = value;
                }
            }
        }

        public static int CHARTIND_Height
        {
            get { return LUserConfig.CHARTIND_Height; }
            set
            {
                if (LUserConfig.CHARTIND_Height != value)
                {
                    LUserConfig.CHARTIND_Height = value;
                }      
            }
        }

        public static double CHARTIND_SplitPosition
        {
            get { return LUserConfig.CHARTIND_SplitPosition; }
            set
            {
                if (LUserConfig.CHARTIND_SplitPosition != value)
                {
                    LUserConfig.CHARTIND_SplitPosition = value;
                }
                
            }
        }

        public static bool CHARTIND_RemoveOnDoubleClick
        {
            // Stored in RUserConfig, unlike the LUserConfig-backed sizes around it.
            get { return RUserConfig.CHARTIND_RemoveOnDoubleClick; }
            set
            {
                RUserConfig.CHARTIND_RemoveOnDoubleClick = value;
            }
        }

        /// <summary>
        /// Chart Pattern Scan results screen
        /// </summary>
        public static int CPATTERN_Width
        {
            get { return LUserConfig.CPATTERN_Width; }
            set
            {
                if (LUserConfig.CPATTERN_Width != value)
                {
                    LUserConfig.CPATTERN_Width = value;
                }
            }
        }

        public static int CPATTERN_Height
        {
            get { return LUserConfig.CPATTERN_Height; }
            set
            {
                if (LUserConfig.CPATTERN_Height != value)
                {
                    LUserConfig.CPATTERN_Height = value;
                }
            }
        }

        #endregion
        // ************************  A P P L I C A T I O N    S E T T I N G S    ***********************************
        #region APPLICATION SETTINGS

        #region window/data monitoring

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Prompt if Quotes on a Portfolio Stay Inactive for Extended Time")]
        public static bool PromptInactiveWindows
        {
            get { return RUserConfig.PromptInactiveWindows; }
            set { RUserConfig.PromptInactiveWindows = value; }
        }

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Prevent PC from sleeping while program is running")]
        public static bool PreventPCSleep
        {
            // The getter returns false when LUserConfig is null; the setter writes through
            // LUserConfig directly.
            get { return LUserConfig?.PreventPCSleep ?? false; }
            set { LUserConfig.PreventPCSleep = value; }
        }

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Check for updates on: ", PropDisplayType.RadiosHorz)]
        [MTDisplayValuesAttribute(new string[] { "Start", "Exit" })]
        public static bool CheckUpdatesOnStartup
        {
            // Returns true when RUserConfig is null. The settings UI shows this flag as two
            // horizontal radio choices labelled Start and Exit.
            get { return RUserConfig?.CheckUpdatesOnStartup ?? true; }
            set { RUserConfig.CheckUpdatesOnStartup = value; }
        }

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Prompt if Open Orders on App Exit")]
        public static bool CheckOpenOrdersOnExit
        {
            // Both exit prompts read as true when no RUserConfig is loaded.
            get { return RUserConfig?.CheckOpenOrdersOnExit ?? true; }
            set { RUserConfig.CheckOpenOrdersOnExit = value; }
        }

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Prompt if Open Intraday Positions on App Exit")]
        public static bool CheckOpenPositionsOnExit
        {
            get { return RUserConfig?.CheckOpenPositionsOnExit ?? true; }
            set { RUserConfig.CheckOpenPositionsOnExit = value; }
        }

        [CategoryAttribute("AppGeneral")]
        [MTPropertyAttribute("Show Beta Versions When Checking for Updates")]
        public static bool ShowBetaUpdates
        {
            // Stored in AppConfig, not in RUserConfig or LUserConfig.
            get { return AppConfig.ShowBetaUpdates; }
            set { AppConfig.ShowBetaUpdates = value; }
        }

        public static bool PromptCloseDashboard
        {
            get { return RUserConfig.PromptCloseDashboard; }
            set { RUserConfig.PromptCloseDashboard = value; }
        }

        public static bool PromptScanPortChange
        {
            get { return RUserConfig.PromptScanPortChange; }
            set { RUserConfig.PromptScanPortChange = value; }
        }
        #endregion window/data monitoring
        //-------   Logging       --------
        #region logging
        // NEWS

        public static double NEWS_NumDaysToKeep
        {
            get { return RUserConfig.NEWS_NumDaysToKeep; }
            set
            {
                RUserConfig.NEWS_NumDaysToKeep = value;
                // The value is always saved, but it reaches the current news store only when it is
                // positive and a store exists; zero or negative values stay in settings without
                // touching the live store.
                if (value > 0 && StoredData.SNews.Current != null) StoredData.SNews.Current.NumDaysToKeep = value;
            }
        }
        #endregion logging
        //-------   Notifications  --------
        #region NOTIFICATION SETTINGS
        // NEW/CHANGED/CONFIG Notification Display

        public static string NotifyPopupMonitorID
        {
            get { return LUserConfig.NotifyPopupMonitorID; }
            set
            { 
                if (LUserConfig.NotifyPopupMonitorID != value)
                {
                    LUserConfig.NotifyPopupMonitorID = value;
                    // The stored ID may be a tagged bounds-and-name string; the notification
                    // manager receives the device name resolved by GetScreenDeviceName instead.
                    CurrentApp.NotifyManager.MonitorID = GetScreenDeviceName(value);
                    // At logging level 10 the chosen monitor and corner are traced, along with a
                    // description of every screen.
                    if (MTLogging.Level(10))
                    {
                        Trace.WriteLine(string.Format("NOTIFICATION POPUP - Default Popup location set to Monitor {0} {1} Corner", CurrentApp.NotifyManager.MonitorID, CurrentApp.NotifyManager.PopupCorner));
                        Trace.WriteLine(string.Format("All Screens - details: \r\n{0}", WinAPI.GetAllScreenDesc()));
                    }
                }
            }
        }

        /// <summary>
        /// Turns a stored monitor ID into a current Screen.DeviceName. IDs without the
        /// &lt;BOUNDS&gt; tag are returned unchanged. Null or blank IDs give the primary screen's
        /// device name, or null when there is no primary screen.
        /// </summary>
        public static string GetScreenDeviceName(string MTMonitorID)
        {
            if (!string.IsNullOrWhiteSpace(MTMonitorID))
            {
                Screen selected = null;
                // Tagged IDs have the form built by GetScreenMTID, e.g.
                // <BOUNDS>{X=0,Y=0,Width=1920,Height=1080}</BOUNDS><NAME>D</NAME>, where the
                // bounds text is Rectangle.ToString() and D is the device name.
                if (MTMonitorID.Contains("<BOUNDS>"))
                {
                    int fallBack = -1;
                    string monBounds = null;
                    string fallBackName = null;
                    // If reading runs past the end of the text, the caught EndOfStreamException
                    // leaves any part not yet read as null, and the search below then cannot match
                    // it.
                    MTPageReader mReader = new MTPageReader(MTMonitorID);
                    try
                    {
                        mReader.SkipToTag("BOUNDS");
                        monBounds = mReader.ReadToTag("/BOUNDS");
                        mReader.SkipToTag("NAME");
                        fallBackName = mReader.ReadToTag("/NAME");
                    }
                    catch (EndOfStreamException)
                    {
                        //suspress error - falls through to the primary screen below...
                    }

                    // An exact bounds match wins at once; the bounds text must equal what
                    // GetScreenMTID saved, character for character. A device-name match is only
                    // remembered, and a later screen with the same name would replace it.
                    Screen[] screens = Screen.AllScreens;
                    if (screens != null)
                        for (int i = 0; i < screens.Length; i++)
                        {
                            if (screens[i].Bounds.ToString() == monBounds)
                                return screens[i].DeviceName;    //locate the monitor with these exact bounds...
                            if (screens[i].DeviceName == fallBackName)
                                fallBack = i;  //remember fallback - device by DeviceName.
                        }
                    // Reached when no screen has the saved bounds, e.g. after a resolution change,
                    // so the screen with the saved device name is used. With neither match,
                    // control falls through to the primary screen.
                    if (fallBack >= 0) 
                        return screens[fallBack].DeviceName;    //cant locate monitor with these exact bounds... return one with the DeviceName
                }
                else
                    return MTMonitorID;
            }
            // Also the result for blank IDs; null only when Screen.PrimaryScreen is null.
            Screen s = Screen.PrimaryScreen;
            return s?.DeviceName;
        }

        /// <summary>
        /// Builds the tagged monitor ID that GetScreenDeviceName parses. An unknown or null
        /// DeviceName falls back to the primary screen, so the ID then describes the primary
        /// monitor; null is returned only when no screen is found at all.
        /// </summary>
        public static string GetScreenMTID(string DeviceName)
        {
            Screen s = Screen.PrimaryScreen;
            Screen[] screens = Screen.AllScreens;
            if (screens != null)
                for (int i = 0; i < screens.Length; i++)
                {
                    if (screens[i].DeviceName == DeviceName)
                    {
                        s = screens[i];
                        break;
                    }
                }
            if (s == null) return null;

            // Saving both bounds and name lets the monitor be found again by exact position, or by
            // name if its bounds change.
            string result = string.Format("<BOUNDS>{0}</BOUNDS><NAME>{1}</NAME>",
                                               s.Bounds.ToString(),
                                               s.DeviceName);
            return result;            
        }

        public static System.Drawing.ContentAlignment NotifyPopupCorner
        {
            get { return LUserConfig.NotifyPopupCorner; }
            set
            {
                if (LUserConfig.NotifyPopupCorner != value)
                {
                    LUserConfig.NotifyPopupCorner = value;
                    // The notification manager is given the new corner at once, alongside the
                    // stored setting.
                    CurrentApp.NotifyManager.PopupCorner = value;
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("NOTIFICATION POPUP - Default Popup location set to Monitor {0} {1} Corner", CurrentApp.NotifyManager.MonitorID, CurrentApp.NotifyManager.PopupCorner));
                }
            }
        }

        #region SystemTime Sync

        public static event PropertyChangedEventHandler TimeSyncOffsetChanged;
        /// <summary>
        /// Milliseconds added to DateTime.UtcNow by GetUtcNowSynced; reads as 0 when LUserConfig is
        /// null. TimeSyncOffsetChanged fires only when the offset actually changes.
        /// </summary>
        public static double TimeSyncOffset
        {
            get { return LUserConfig?.TimeSyncOffset??0;  }
            set { if (LUserConfig.TimeSyncOffset != value)
                {
                    LUserConfig.TimeSyncOffset = value;
                    OnPropertyChangedAsync(TimeSyncOffsetChanged, "TimeSyncOffset");
                }
            }
        }

        /// <summary>
        /// The Last Time the system Time was synchronized (in UTC)
        /// </summary>
        public static DateTime LastTimeSync { 
            get { return LUserConfig.LastTimeSync; }
            set { if (LUserConfig.LastTimeSync != value) { LUserConfig.LastTimeSync = value; } } 
        }

        public static Version LastTimeSyncVersion
        {
            get { return LUserConfig.LastTimeSyncVersion; }
            set { LUserConfig.LastTimeSyncVersion = value;}
        }
        public static DateTime LastSDATAClearExpired
        {
            get { return LUserConfig.LastSDATAClearExpired; }
            set { LUserConfig.LastSDATAClearExpired = value; }
        }

        public static DateTime LastSDATAOrphanCheck
        {
            get { return LUserConfig.LastSDATAOrphanCheck; }
            set { LUserConfig.LastSDATAOrphanCheck = value; }
        }

        public static bool CompileErrorsLastRun
        {
            get
            {
                // Kept in the current user's registry as 1 or 0 instead of a config object. Any
                // stored value above 0 reads as true, and 0 is the default passed to ReadLong.
                var reg = new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser };
                return 0 < reg.ReadLong("CompileErrorsLastRun", 0); ;
            }
            set
            {
                var reg = new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser };
                // A failed registry write is logged as a low-severity MTErrorObj instead of being
                // thrown to the caller.
                try
                {
                    reg.Write("CompileErrorsLastRun", value ? 1 : 0);
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                    MTErrorObj.Severities.Low,
                                                    MTErrorObj.Actions.Log,
                                                    details: "unable to write to the registry",
                                                    exception: ex);
                    MTError.AddError(err);
                }
            }
        }

        public static bool AvastPrompted
        {
            get
            {
                // Same current-user registry 1/0 storage as CompileErrorsLastRun; any positive
                // value reads as true.
                ModifyRegistry reg = new ModifyRegistry() { BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser };
                return 0 < reg.ReadLong("AvastPrompted", 0);
            }
            set
            {
                ModifyRegistry reg = new ModifyRegistry() { BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser };
                reg.Write("AvastPrompted", value ? 1 : 0);
            }
        }

        /// <summary>
        /// How long to wait successive TCP requests for TimeSync
        /// </summary>
        public static long MinTimeSyncInterval { get { return AppSettings.MinTimeSyncInterval; } }

        /// <summary>
        /// How long to wait before hammering for TimeSync after a TCP error.
        /// </summary>
        public static long MinTimeSyncRetryInterval { get { return AppSettings.MinTimeSyncRetryInterval; } }

        public static DateTime UtcNowSynced
        {
            get { return GetUtcNowSynced(); }
        }

        public static DateTime GetUtcNowSynced()
        {
            // Example: an offset of 250 gives a time 0.25 seconds ahead of the local UTC clock; a
            // negative offset moves it back.
            return DateTime.UtcNow.AddMilliseconds(TimeSyncOffset);
        }

        #endregion SystemTime Sync

        #endregion NOTIFICATION SETTINGS


        //-------   Localization (language, culture, formatting)  --------
        #region LANGUAGE, CULTURE, FORMATTING

        /// <summary>
        /// Indicates a desire to force language reload....
        /// </summary>
        public static bool AppLanguageForceReload { get; set; }
        /// <summary>
        /// Re-entrancy guard for the AppLanguage setter, held for the whole duration of a language
        /// change.
        /// </summary>
        private static bool inAppLanguageReload { get; set; }

        [CategoryAttribute("AppGeneral")]
        public static MTLanguages AppLanguage
        {
            get { return RUserConfig.AppLanguage; }
            set
            {
                // A change proceeds when the language differs or AppLanguageForceReload asks to
                // reload the same language. It never starts while another change is running, so
                // any assignment made during the layout reload is ignored.
                if (!inAppLanguageReload && (RUserConfig.AppLanguage != value || AppLanguageForceReload))
                {
                    MTLanguages curLang = AppLanguage;
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SETTINGS: STARTING Changing Language from {0} to {1}  TRANSLATE ENABLED: {2}", curLang, value, MTTranslate.Enabled));
                    inAppLanguageReload = true;
                    try
                    {
                        // The force flag is cleared before any work is done, so it triggers only
                        // this one reload.
                        AppLanguageForceReload = false;
                        // The request is staged as pending. With translation enabled it reaches
                        // RUserConfig only through AppLanguageCommit.
                        AppLanguagePENDING = value;
                        // With translation disabled, the pending value is committed at once by the
                        // same two writes AppLanguageCommit makes.
                        if (!MTTranslate.Enabled)
                        {
                            RUserConfig.AppLanguage = AppLanguagePENDING;
                            MTTranslate.Main.CurrentLanguage = AppLanguagePENDING;
                        }
                        else
                        {
                            //Language has been migrated over - attempt switch....
                            bool windowOpen = CurrentSettingsWindow != null && !CurrentSettingsWindow.IsDisposed;

                            string tmpLayoutFile = null;
                            string tmpLayoutFilePersist = null;
                            // Path.GetTempFileName creates an empty file in the system temp folder
                            // and returns its path; only the generated file name is kept, placed
                            // under SessionTempUpdatePath.
                            tmpLayoutFile = Path.Combine(SessionTempUpdatePath, Path.GetFileName(Path.GetTempFileName()));
                            // The persistent copy goes in the streamer's temp path, which is
                            // created first if missing so File.Copy below has a target directory.
                            if (!Directory.Exists(RScriptBase.streamerBase.TempPath))
                            {
                                Directory.CreateDirectory(RScriptBase.streamerBase.TempPath);
                            }
                            tmpLayoutFilePersist = Path.Combine(RScriptBase.streamerBase.TempPath, "AppLanguageReload.layout");

                            if (MTLogging.Level(10)) Trace.WriteLine("AppLanguage CHANGE - LAYOUT RELOAD - SAVE Layout to: " + tmpLayoutFilePersist + "\r\n");
                            // The current layout is saved and copied over any earlier
                            // AppLanguageReload.layout. FullLayoutReload then reopens that
                            // persistent copy, not the session temp file.
                            CurrentApp.SaveLayout(tmpLayoutFile, true);
                            File.Copy(tmpLayoutFile, tmpLayoutFilePersist, true);
                            // Both caches are cleared before the reload starts.
                            _clearDataIntradayOptions = null; //blow out cache
                            _tipsData = null;  //blow out cache
                            CurrentApp.Logo.FullLayoutReload(tmpLayoutFilePersist, true);
                        }
                    }
                    finally
                    {
                        // The guard is released in finally, so a failure while saving or reloading
                        // the layout does not block later language changes.
                        if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SETTINGS: FINISHED Changing Language from {0} to {1} and PENDING={2}.  Actual value is {3}", curLang, value, AppLanguagePENDING, AppLanguage));
                        inAppLanguageReload = false;
                    }
                }
            }
        }
        /// <summary>
        /// Makes the pending language the stored and active one; in a translated switch this is the
        /// step that writes RUserConfig.AppLanguage.
        /// </summary>
        public static void AppLanguageCommit()
        {
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SETTINGS: COMMITED Changing Language from {0} to {1}.", RUserConfig.AppLanguage, AppLanguagePENDING));
            RUserConfig.AppLanguage = AppLanguagePENDING;
            MTTranslate.Main.CurrentLanguage = AppLanguagePENDING;
        }
        public static MTLanguages AppLanguagePENDING
        {
            // Falls back to the stored AppLanguage when nothing is pending. AppLanguageCommit does
            // not clear the pending value; it stays set until replaced.
            get { return _appLanguagePENDING == null ? AppLanguage : _appLanguagePENDING.Value; }
            set { _appLanguagePENDING = value; }
        }

        #region CULTURE

        public static string AppCultureName
        {
            get
            {
                // In design mode, or while no account username is set, the name is always
                // _originalCulture and RUserConfig is not read.
                if (DesignTimeHelper.IsInDesignMode || string.IsNullOrWhiteSpace(AppAccount.Username)) return _originalCulture;
                else
                {
                    string result = RUserConfig.AppCulture;
                    // A blank stored value also means the original culture.
                    if (string.IsNullOrWhiteSpace(result)) 
                    {
                        result = _originalCulture;
                    }
                    return result; 
                }
            }
            set
            {
                //hacky - save values not true to MT3 original or new user blank as NULL so that future new values are pulled from MTPreferences
                if (_originalCulture == value) value = null;  
                // Example: if _originalCulture is en-US, assigning en-US stores null, so the
                // getter keeps following _originalCulture instead of holding a fixed copy of it.
                if (RUserConfig.AppCulture != value)
                {
                    if (value == null) RUserConfig.AppCulture = value;   //if null, allow setting, it may ne MTPreferences fromt previous version...
                    else
                        try
                        {
                            // The name is checked by constructing a CultureInfo. An unknown name
                            // throws, and the setter returns before anything is saved, leaving the
                            // old culture in place.
                            var ac = new System.Globalization.CultureInfo(value);
                            ac.Force2DigitDayMonth();
                            if (ac != null) _appCulture = ac;  //only if we can successfully instantiate the culture...
                        }
                        catch (Exception)
                        {
                            return;   //not allowed, dont save it off....
                        }

                    RUserConfig.AppCulture = value;
                    // Rebuilt from AppCultureName so that a null stored value resolves to
                    // _originalCulture.
                    _appCulture = new System.Globalization.CultureInfo(AppCultureName);
                    // The same instance is shared with MiscUtil. After Force2DigitDayMonth adjusts
                    // its date formats, it becomes the default culture and UI culture for threads.
                    MiscUtil._appCulture = _appCulture;
                    if (_appCulture != null)
                    {
                        _appCulture.Force2DigitDayMonth();
                        CultureInfo.DefaultThreadCurrentCulture = _appCulture;
                        CultureInfo.DefaultThreadCurrentUICulture = _appCulture;
                    }

                    // Only the first character of the decimal separator is cached; de-DE gives ','
                    // and en-US gives '.'.
                    AppCultureNumberDecimalSeparator = AppCulture.NumberFormat.NumberDecimalSeparator[0];
                    // Raised after all culture state is updated, so handlers see the new
                    // AppCulture and separator.
                    OnPropertyChangedAsync(AppCultureChanged, "AppCultureName");
                }
            }
        }

        public static CultureInfo AppCulture { get { return _appCulture; } }
        public static char AppCultureNumberDecimalSeparator { get; private set; }

        public static event PropertyChangedEventHandler AppCultureChanged;

        #endregion CULTURE

        #region OUTPUT FORMATTING
        
        public static bool ShowDecimalsOnTotals
        {
            get { return RUserConfig.ShowDecimalsOnTotals; }
            set
            {
                if (RUserConfig.ShowDecimalsOnTotals != value)
                {
                    RUserConfig.ShowDecimalsOnTotals = value;
                    // TypeFormatChanged is the event shared by every output format setting below.
                    OnPropertyChangedAsync(TypeFormatChanged, "ShowDecimalsOnTotals");
                }
            }
        }

        [System.ComponentModel.DefaultValue("#,###,###,##0.00##")]
        public static string PriceFormat
        {
            get { return RUserConfig.PriceFormat; }
            set
            {
                // The comparison is against the raw input. Reassigning a value that has a ';'
                // section therefore differs from the stripped stored value and raises
                // TypeFormatChanged again.
                if (RUserConfig.PriceFormat != value)
                {
                    // The raw value is stored first and then cut at the first ';'. For example,
                    // "#,##0.00;(#,##0.00)" becomes "#,##0.00", which drops the negative-number
                    // section of the .NET custom format.
                    RUserConfig.PriceFormat = value;
                    //if user has a ;{string} value at the end of the string, strip that part off
                    if (RUserConfig.PriceFormat.Contains(';'))
                    {
                        RUserConfig.PriceFormat = RUserConfig.PriceFormat.Substring(0, RUserConfig.PriceFormat.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "PriceFormat");
                }
            }
        }

        public static string ChangeFormat
        {
            // Read-only; no setter or ';' stripping applies to this format.
            get { return RUserConfig.ChangeFormat; }
        }

        [System.ComponentModel.DefaultValue("#,###,###,##0")]
        public static string IntegerFormat
        {
            get { return RUserConfig.IntegerFormat; }
            set
            {
                if (RUserConfig.IntegerFormat != value)
                {
                    // Same ';' stripping as PriceFormat; "#,##0;-0" is stored as "#,##0".
                    RUserConfig.IntegerFormat = value;
                    //if user has a ;{string} value at the end of the string, strip that part off
                    if (RUserConfig.IntegerFormat.Contains(';'))
                    {
                        RUserConfig.IntegerFormat = RUserConfig.IntegerFormat.Substring(0, RUserConfig.IntegerFormat.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "IntegerFormat");
                }
            }
        }

        [System.ComponentModel.DefaultValue("#,###,###,##0.########")]
        public static string QuantityFormat
        {
            get { return RUserConfig.QuantityFormat; }
            set
            {
                if (RUserConfig.QuantityFormat != value)
                {
                    // Same ';' stripping; a quantity format with a second section keeps only the
                    // part before the first ';'.
                    RUserConfig.QuantityFormat = value;
                    //if user has a ;{string} value at the end of the string, strip that part off
                    if (RUserConfig.QuantityFormat.Contains(';'))
                    {
                        RUserConfig.QuantityFormat = RUserConfig.QuantityFormat.Substring(0, RUserConfig.QuantityFormat.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "QuantityFormat");
                }
            }
        }

        [System.ComponentModel.DefaultValue("#,###,###,##0")]
        public static string Dec0Format
        {
            get { return RUserConfig.Dec0Format; }
            set
            {
                if (RUserConfig.Dec0Format != value)
                {
                    // Same stripping and TypeFormatChanged notification as the other formats.
                    RUserConfig.Dec0Format = value;
                    //if user has a ;{string} value at the end of the string, strip that part off
                    if (RUserConfig.Dec0Format.Contains(';'))
                    {
                        RUserConfig.Dec0Format = RUserConfig.Dec0Format.Substring(0, RUserConfig.Dec0Format.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "Dec0Format");
                }
            }
        }

        [System.ComponentModel.DefaultValue("#,###,###,##0.0")]
        public static string Dec1Format
        {
            get { return RUserConfig.Dec1Format; }
            set
            {
                if (RUserConfig.Dec1Format != value)
                {
                    // Same stripping; "#,##0.0;(#,##0.0)" is stored as "#,##0.0".
                    RUserConfig.Dec1Format = value;
                    //if user has a ;{string} value at the end of the string, strip that part off
                    if (RUserConfig.Dec1Format.Contains(';'))
                    {
                        RUserConfig.Dec1Format = RUserConfig.Dec1Format.Substring(0, RUserConfig.Dec1Format.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "Dec1Format");
                }
            }
        }
        #endregion OUTPUT FORMATTING
        #endregion LANGUAGE, CULTURE, FORMATTING

        #endregion APPLICATION SETTINGS
    }
}
