/*
 * Exposes user settings as static properties of a partial static class, almost all backed by the
 * RUserConfig store and one by LUserConfig. Many setters return early when the value is unchanged,
 * store it, and then call OnPropertyChangedAsync on a named event (grid, option chain, backfill,
 * chart or DOM) with the property name, so listeners can refresh. The VisualStyle setter applies
 * the new style at once and defers the rest to a delayed action. If the MTThemes.IsTheme result
 * flips, it saves the layout to temp files, raises VisualStyleChanged and reloads that layout.
 * Otherwise it raises the event, waits on a shared Interlocked counter for handlers to finish, and
 * restores window z-order. Last-used source IDs live in a keyed dictionary with fallbacks, and
 * account validation can cap how many enabled accounts count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1Ribbon;

using PRIRONOR.Config;
using PRIRONOR.RScriptBase;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;

using PRIRONOR.SettingsUI;

using PRIRONOR.Streamer;

using PRIRONOR.StoredData;

using PRIRONOR.Threaded;

using PRIRONOR.Util;

using static PRIRONOR.MTMessageBox;

using FastColoredTextBoxNS;




namespace PRIRONOR
{
  public static partial class MTSettings
  {
    #region Visual Settings

    public static bool ShowFloatingLogo
    {
      get { return RUserConfig.ShowFloatingLogo;}
      set
      {
        // An equal value returns before the store is written, and no change event is raised either
        // way.
        if (RUserConfig.ShowFloatingLogo == value) return;

        RUserConfig.ShowFloatingLogo = value;
      }
    }

    public static VisualStyle DefaultVisualStyle
    {
      // Fixed value that is not read from config, unlike the stored VisualTheme name.
      get { return VisualStyle.Aqua; }
    }

    /// <summary>
    /// Get a friendly name of the default visual style;
    /// </summary>
    public static string VisualTheme
    {
      // Returns the stored theme name, which the VisualStyle setter keeps in step through
      // MTThemes.GetThemeNameFromStyle; assigning here writes only the name and does not change
      // the active VisualStyle.
      get { return RUserConfig.VisualTheme; }
      set
      {
        RUserConfig.VisualTheme = value;
      }
    }
    [Category("AppGeneral")]
    public static VisualStyle VisualStyle
    {
      get { return _visualStyle; }
      set
      {
        // An unchanged style skips everything below, so there is no layout save, no delayed action
        // and no VisualStyleChanged event.
        if (_visualStyle == value) return;

        bool oldIsLight = MTThemes.IsTheme(_visualStyle);
        bool newIsLight = MTThemes.IsTheme(value);
        // A full layout reload happens only when MTThemes.IsTheme gives different answers for the
        // old and new style, and the app is neither starting up nor already reloading a layout.
        // For example, if both styles return false, DoReload is false and only the event and
        // z-order path runs.
        bool DoReload = (oldIsLight != newIsLight) && !CurrentApp.InStartup && !CurrentApp.InLayoutReload;

        bool isSettingsOpen = CurrentSettingsWindow != null && !CurrentSettingsWindow.IsDisposed;

        #region VisualStyle Change - Layout SAVE

        // Both paths stay null when no reload is needed; the delayed action reads them only in its
        // reload branch.
        string tempLayoutFile = null;
        string tempStreamerLayoutLocation = null;

        if (DoReload) 
        {
          // Pauses property-change handling for the reload. The matching
          // PropertyChangedPause(false, true) is made inside the delayed action, after
          // VisualStyleChanged is raised and just before the layout is loaded.
          PropertyChangedPause(true, false);

          // Only the file name of the temp file that Path.GetTempFileName creates is reused, and
          // the layout is written under SessionTempUpdatePath.
          tempLayoutFile = Path.Combine(SessionTempUpdatePath, Path.GetFileName(Path.GetTempFileName()));
          // File.Copy below needs the target folder to exist, so it is created first.
          if (!Directory.Exists(streamerBase.TempPath)) Directory.CreateDirectory(streamerBase.TempPath);
          tempStreamerLayoutLocation = Path.Combine(streamerBase.TempPath, "VisStyleReload.layout");
          if (MTLogging.Level(TRADELOG_NUMDAYSSAVED)) Trace.WriteLine("VisualStyle CHANGE - LAYOUT RELOAD - SAVE Layout to: " + tempStreamerLayoutLocation + "\r\n");
          // The saved copy in tempLayoutFile is what LoadLayout reads back later, even though the
          // log lines name the streamer copy.
          CurrentApp.SaveLayout(tempLayoutFile, true);

          // Overwrite is true so a VisStyleReload.layout left from an earlier style change is
          // replaced.
          File.Copy(tempLayoutFile, tempStreamerLayoutLocation, true);
        }
        #endregion VisualStyle Change - Layout SAVE

        // The ribbon style, the backing field, the stored theme name and the FastColoredTextBox
        // style are all set before the delayed action runs, so handlers of VisualStyleChanged read
        // the new value.
        MTRibbonForm.AppVisualStyle = value;

        _visualStyle = value;

        RUserConfig.VisualTheme = MTThemes.GetThemeNameFromStyle(value);

        FastColoredTextBox.VisualStyle = value;

        // The lambda captures DoReload and the temp paths and runs later through MTDelayedAction
        // under the name "MTSettings.VisualStyle_set", so the setter returns before any event or
        // layout work happens.
        MTDelayedAction.DelayedAction(TRADELOG_NUMDAYSSAVED, () =>
        {
          if (DoReload)
          {
            #region Layout LOAD

            // Passes an empty list of layouts, then raises the event with the counter raised,
            // resumes property changes and loads the saved layout file.
            CurrentApp.CloseWindowsNotInLayout(new List<MTLayoutBase>(), false);

            // The true/false pair around the synchronous raise keeps _inVisualStyleChangedCounter
            // above zero while the handlers run.
            SetInVisualStyleChanged(true, "MTSettings");
            OnPropertyChanged(VisualStyleChanged, "VisualStyle");
            SetInVisualStyleChanged(false, "MTSettings");

            PropertyChangedPause(false, true);

            if (MTLogging.Level(TRADELOG_NUMDAYSSAVED)) Trace.WriteLine("VisualStyle CHANGE - LAYOUT RELOAD - LOADING Layout from: " + tempStreamerLayoutLocation + "\r\n");
            CurrentApp.LoadLayout(tempLayoutFile);

            #endregion Layout LOAD
          }
          else
          {
            #region NO  Layout RELOAD

            // Z-order is updated before the style event, and RestoreZOrder runs only after the
            // handlers have settled.
            CurrentApp.RWinManager.UpdateRegWindowsZOrder();

            // Resetting to zero keeps counts left from earlier changes from stalling the wait
            // below. After the pair of calls around the raise, the counter is back to zero unless
            // a handler incremented it without a matching decrement yet.
            _inVisualStyleChangedCounter = 0;

            SetInVisualStyleChanged(true, "MTSettings");
            OnPropertyChanged(VisualStyleChanged, "VisualStyle");
            SetInVisualStyleChanged(false, "MTSettings");

            // Polls every 20 ms for at most 20 seconds, which is about 1000 checks. Handlers that
            // call SetInVisualStyleChanged(true) and later (false) hold the wait open until they
            // finish.
            DateTime EndTime = DateTime.UtcNow.AddSeconds(20);

            while (_inVisualStyleChangedCounter > 0 && DateTime.UtcNow < EndTime)
            {
              Thread.Sleep(20); // wait for all events to happen
            }

            // If the counter is still above zero when the deadline passes, the z-order restore and
            // the settings window raise are both skipped.
            if (_inVisualStyleChangedCounter == 0)
            {
              if (MTLogging.Level(TRADELOG_NUMDAYSSAVED) || IsCoreDeveloper) Trace.WriteLine("777777 VisualStyle = RESTORE Z ORDER ");
              CurrentApp.RWinManager.RestoreZOrder(CurrentSettingsWindow);

              if (CurrentSettingsWindow != null && !CurrentSettingsWindow.IsClosed && !CurrentSettingsWindow.IsDisposed)
              {
                // The settings window is checked again after the 400 ms pause because it can be
                // closed or disposed during the sleep.
                Thread.Sleep(400);
                if (CurrentSettingsWindow != null && !CurrentSettingsWindow.IsClosed && !CurrentSettingsWindow.IsDisposed) CurrentSettingsWindow.BringToFrontSafe(true, false, false, false);
              }
            }

            #endregion NO Layout RELOAD
          }
        },
          "MTSettings.VisualStyle_set", default(CancellationToken), false);
      }
    }

    public static void SetInVisualStyleChanged(bool value, string caller)
    {
      // Interlocked keeps the count exact when calls come from several threads. Each true must be
      // paired with a false, or the wait in the VisualStyle setter runs to its 20-second limit and
      // skips the z-order restore.
      if (value)
        Interlocked.Increment(ref _inVisualStyleChangedCounter);
      else
        Interlocked.Decrement(ref _inVisualStyleChangedCounter);
    }

    /// <summary>
    /// Scales 32 pixels by DPIRatio, and the +0.5 before the int cast rounds to the nearest pixel.
    /// For example, a ratio of 1.3 gives 41.6 + 0.5 = 42.1, which becomes 42.
    /// </summary>
    public static int CBColWidth => (int)(32 * CurrentApp.DPIRatio + 0.5);

    [Category("AppGeneral")]
    [MTProperty("Ribbon Show/Hide Resizes Window")]
    public static bool RibbonDisplayResizesForm
    {
      // Passes straight through to RUserConfig with no equality check and no event, like the
      // symbol lookup, DOM scroll and type-to-filter settings below.
      get { return RUserConfig.RibbonDisplayResizesForm; }
      set
      {
        RUserConfig.RibbonDisplayResizesForm = value;
      }
    }
    [Category("AppGeneral")]
    [MTProperty("Show Auto-Complete Symbol Lookup when available")]
    public static bool SymbolLookupAutoComplete
    {
      get { return RUserConfig.SymbolLookupAutoComplete; }
      set { RUserConfig.SymbolLookupAutoComplete = value; }
    }

    [Category("AppGeneral")]
    [MTProperty("DOM - Static Scrolling (Otherwise, auto scroll when mouse is off the window)")]
    public static bool DOM_StaticScroll
    {
      get { return RUserConfig.DOM_StaticScroll; }
      set { RUserConfig.DOM_StaticScroll = value; }
    }

    [Category("AppGeneral")]
    [MTProperty("Typing on the Alert Log window filters it by the typed text")]
    public static bool TypeToFilter_AlertLog
    {
      get { return RUserConfig.TypeToFilter_AlertLog; }
      set { RUserConfig.TypeToFilter_AlertLog = value; }
    }

    [Category("AppGeneral")]
    [MTProperty("Typing on the Trade Log window filters it by the typed text")]
    public static bool TypeToFilter_TradeLog
    {
      get { return RUserConfig.TypeToFilter_TradeLog; }
      set { RUserConfig.TypeToFilter_TradeLog = value; }
    }


    [Category("AppGeneral")]
    [MTProperty("Typing on the Account View window filters it by the typed text")]
    public static bool TypeToFilter_AccountView
    {
      get { return RUserConfig.TypeToFilter_AccountView; }
      set { RUserConfig.TypeToFilter_AccountView = value; }
    }
    #endregion Visual Settings


    #region BACK UP (just settings)

    [Category("AppBackup")]
    [MTProperty("Auto-Backup Enabled")]
    public static bool AUTOBACKUP_Enabled
    {
      // Reads as disabled while RUserConfig is null; the setter has no such guard.
      get { return RUserConfig?.AUTOBACKUP_Enabled ?? false; }
      set
      {
        RUserConfig.AUTOBACKUP_Enabled = value;
      }
    }

    [Category("AppBackup")]
    [MTProperty("On session: ", PropDisplayType.Selection)]
    [MTDisplayValues(new string[] { "Start", "Exit" })]
    public static bool AUTOBACKUP_SessionStart  // false = On session exit
    {
      // Reads true while RUserConfig is null. The display values list "Start" then "Exit", and per
      // the inline note false means on session exit.
      get { return RUserConfig?.AUTOBACKUP_SessionStart ?? true; }
      set
      {
        RUserConfig.AUTOBACKUP_SessionStart = value;
      }
    }

    [Category("AppBackup")]
    [MTProperty("First start session of the day")]
    public static bool AUTOBACKUP_OnceADay
    {
      get { return RUserConfig.AUTOBACKUP_OnceADay; }
      set
      {
        RUserConfig.AUTOBACKUP_OnceADay = value;
      }
    }

    public static DateTime AUTOBACKUP_LastBackupDate
    {
      get { return RUserConfig.AUTOBACKUP_LastBackupDate; }
      set
      {
        RUserConfig.AUTOBACKUP_LastBackupDate = value;
      }
    }

    [Category("AppBackup")]
    [MTProperty("Backup Folder")]
    public static string AUTOBACKUP_Dir
    {
      get
      {
        // A blank stored folder, or one that no longer exists, falls back to the default, so a
        // deleted folder silently reverts to Documents\Backup.
        if (string.IsNullOrWhiteSpace(RUserConfig.AUTOBACKUP_Dir) || !Directory.Exists(RUserConfig.AUTOBACKUP_Dir)) return AUTOBACKUP_DefaultDir;
        return RUserConfig.AUTOBACKUP_Dir;
      }
      set
      {
        // Blank input or the default path (compared case-insensitively) is stored as null, so
        // config holds only custom folders. For example, with DocumentsPath D:\Docs, setting
        // "d:\docs\BACKUP" stores null, and reads then follow DocumentsPath.
        if (string.IsNullOrWhiteSpace(value) || value.Equals(AUTOBACKUP_DefaultDir, StringComparison.InvariantCultureIgnoreCase))  RUserConfig.AUTOBACKUP_Dir = null;
        else RUserConfig.AUTOBACKUP_Dir = value;
      }
    }

    public static string AUTOBACKUP_DefaultDir
    {
      // Rebuilt from DocumentsPath on every read, so nothing here is cached.
      get { return Path.Combine(DocumentsPath, "Backup"); }
    }

    [Category("AppBackup")]
    [MTProperty("# of backups to keep", PropDisplayType.Numeric, 10)]
    [MTDisplayMinMax(1, 999)]
    public static int AUTOBACKUP_NumBackups
    {
      get { return RUserConfig.AUTOBACKUP_NumBackups; }
      // The setter does not clamp the value; the 1–999 range and the default of 10 come only from
      // the display attributes.
      set { RUserConfig.AUTOBACKUP_NumBackups= value; }
    }

    public static string AUTOBACKUP_FileNameRoot
    {
      // The interpolation holds only a verbatim literal, so this always yields the same fixed root
      // name.
      get { return $"{@"VALBETOR"}_AUTO_BAK"; }
    }

    public static ExportContent AUTOBACKUP_Content
    {
      // None means no choice has been saved: the backup holds what an export holds by default.
      get { return RUserConfig.AUTOBACKUP_Content == ExportContent.None ? DefaultExportContent : RUserConfig.AUTOBACKUP_Content; }
      set { RUserConfig.AUTOBACKUP_Content = value; }
    }
    #endregion

    #region Export DEFAULTs

    public static ExportContent DefaultExportContent
    {
      get
      { var defContent = RUserConfig.DefaultExportContent;
        // A stored None is replaced by the union of fourteen content flags. Setting None stores
        // None, so the next read returns that full set again, and AUTOBACKUP_Content falls through
        // to the same set when it is also None.
        if (defContent == ExportContent.None) defContent = ExportContent.UserSettings | ExportContent.Portfolios | ExportContent.CurrentLayout | ExportContent.ChartColorSets | ExportContent.TimeframesHolidays | ExportContent.Layouts | ExportContent.ColumnLayouts | ExportContent.ChartTemplates | ExportContent.Alerts | ExportContent.Paintbars | ExportContent.KeyboardShortcuts | ExportContent.OptionRiskSettings | ExportContent.Hotkeys | ExportContent.UserLogs;
        return defContent;
      }
      set {RUserConfig.DefaultExportContent= value;}
    }

    public static string DefaultExportLocation
    {
      get { return LUserConfig.DefaultExportLocation; }
      set
      {
        // The value goes to LUserConfig, not RUserConfig. A blank path or a folder that is missing
        // at set time is stored as null, and the getter does not re-check that the folder exists.
        if (string.IsNullOrWhiteSpace(value) || !Directory.Exists(value)) value = null;
        LUserConfig.DefaultExportLocation = value;
      }
    }

    #endregion Export Defaults

    #region Defaults


    public static bool OPTSELECT_LastPutCall
    {
      // These two properties only remember the last put/call and strike-range choice, with no
      // event.
      get { return RUserConfig.OPTSELECT_LastPutCall; }
      set { RUserConfig.OPTSELECT_LastPutCall = value; }
    }

    public static OptionStrikeRange OPTSELECT_LastStrikeRange
    {
      get { return RUserConfig.OPTSELECT_LastStrikeRange; }
      set { RUserConfig.OPTSELECT_LastStrikeRange = value; }
    }

    [Category("SourcesOptionChains")]
    [MTProperty(" Near the Money - # of contracts away from current price", PropDisplayType.Numeric, 10)]
    [MTDisplayMinMax(1, 999)]
    public static int OPT_NearMoneyNumStrikes
    {
      get { return RUserConfig.OPT_NearMoneyNumStrikes; }
      set
      {
        // Option chain numeric settings skip unchanged values and then raise
        // OptChainSettingsChanged asynchronously, naming the property. The 1–999 range exists only
        // in the attributes.
        if (RUserConfig.OPT_NearMoneyNumStrikes == value) return;
        RUserConfig.OPT_NearMoneyNumStrikes = value;
        OnPropertyChangedAsync(OptChainSettingsChanged, "OPT_NearMoneyNumStrikes");
      }
    }

    [Category("SourcesOptionChains")]
    [MTProperty("Use quote source on Option Chain Window to get chain", PropDisplayType.Toggle, true)]
    public static bool OPT_ChainUseQuoteSource
    {
      get { return RUserConfig.OPT_ChainUseQuoteSource; }
      set
      {
        // No change event is raised, unlike the other option chain settings.
        RUserConfig.OPT_ChainUseQuoteSource = value;
      }
    }

    public static string DefaultOptionSourceID
    {
      get
      {
        var defID = RUserConfig.DefaultOptionSourceID;
        // A blank stored ID reads as "SMART". Every read also assigns OptionChains.StreamerID, so
        // the getter has that side effect.
        if (String.IsNullOrWhiteSpace(RUserConfig.DefaultOptionSourceID)) defID = "SMART";
        OptionChains.StreamerID = defID;// set full display name
        return defID;
      }
      set
      {
        // Stores the value without a blank check; a blank value reads back as "SMART".
        RUserConfig.DefaultOptionSourceID = value;
        OptionChains.StreamerID = value;// set full display name
      }
    }

    [Category("SourcesOptionChains")]
    public static OptGreekBasisEnum OPT_GreekCalcBasis
    {
      get { return RUserConfig.OPT_GreekCalcBasis; }
      set
      {
        // Same pattern as the strike count: unchanged values are skipped, and a real change raises
        // OptChainSettingsChanged.
        if (RUserConfig.OPT_GreekCalcBasis == value) return;
        RUserConfig.OPT_GreekCalcBasis = value;
        OnPropertyChangedAsync(OptChainSettingsChanged, "OPT_GreekCalcBasis");
      }
    }

    [Category("SourcesOptionChains")]
    [MTProperty(" Zero Risk Rate %", PropDisplayType.Numeric, 1.01)]
    [MTDisplayMinMax(.01, 50)]
    public static double OPT_ZeroRiskRate
    {
      get { return RUserConfig.OPT_ZeroRiskRate; }
      set
      {
        // Compares doubles exactly, so any difference at all counts as a change. The .01–50 range
        // and the default of 1.01 come only from the attributes.
        if (RUserConfig.OPT_ZeroRiskRate== value) return;
        RUserConfig.OPT_ZeroRiskRate = value;
        OnPropertyChangedAsync(OptChainSettingsChanged, "OPT_ZeroRiskRate");
      }
    }

    [Category("SourcesOptionChains")]
    [MTProperty("On open, collapse all but the first section", PropDisplayType.Toggle, true)]
    public static bool OPT_ChainAutoCollapse
    {
      get { return RUserConfig.OPT_ChainAutoCollapse; }
      set
      {
        RUserConfig.OPT_ChainAutoCollapse = value;
      }
    }

    public static string DefaultBackfillSourceID
    {
      get
      {
        // A blank stored ID reads as "SMART".
        if (string.IsNullOrWhiteSpace(RUserConfig.DefaultBackfillSourceID)) return "SMART";
        return RUserConfig.DefaultBackfillSourceID;
      }
      set
      {
        // Compares against the raw stored value, not the getter. So setting "SMART" while the
        // store is blank is a change and raises BackfillSourceChanged.
        if (RUserConfig.DefaultBackfillSourceID != value)
        {
          RUserConfig.DefaultBackfillSourceID = value;
          OnPropertyChangedAsync(BackfillSourceChanged, "DefaultBackfillSourceID");
        }
        
      }
    }


    public static StreamerSymbolSubType DefaultBackfillType
    {
      get
      {
        return RUserConfig.DefaultBackfillType;
      }
      set
      {
        // Only STOCK, FUTURE, INDEX and MUTUALFUND are accepted. Any other subtype returns without
        // storing and without an event.
        switch (value)
        {
          case StreamerSymbolSubType.STOCK:
          case StreamerSymbolSubType.FUTURE:
          case StreamerSymbolSubType.INDEX:
          case StreamerSymbolSubType.MUTUALFUND:
            break;
          default:
            return;
        }

        if (RUserConfig.DefaultBackfillType != value)
        {
          RUserConfig.DefaultBackfillType = value;
          OnPropertyChangedAsync(BackfillSourceChanged, "DefaultBackfillType");
        }
      }
    }


    public static string DefaultHistBackfillSourceID
    {
      get
      {
        // Same fallback and change check as DefaultBackfillSourceID, and it raises the same
        // BackfillSourceChanged event.
        if (string.IsNullOrWhiteSpace(RUserConfig.DefaultHistBackfillSourceID)) return "SMART";
        return RUserConfig.DefaultHistBackfillSourceID;
      }
      set
      {
        if (RUserConfig.DefaultHistBackfillSourceID != value)
        {
          RUserConfig.DefaultHistBackfillSourceID = value;
          OnPropertyChangedAsync(BackfillSourceChanged, "DefaultHistBackfillSourceID");
        }
        
      }
    }

    #region BackfillSourceChanged

    /// <summary>
    /// Raised asynchronously by the three backfill setters with the changed property's name.
    /// </summary>
    public static event PropertyChangedEventHandler BackfillSourceChanged;

    #endregion

    #endregion

    #region Last Used

    public static string GetLastUsedID(string key, string defaultID = null)
    {
      string ret = defaultID;
      try
      {
        // A blank key skips the lookup and returns defaultID, and a missing key also returns
        // defaultID. A stored null is found by TryGetValue and is returned as null, not as the
        // default. Exceptions are logged and not rethrown.
        if (!string.IsNullOrWhiteSpace(key))
          if (!RUserConfig.LastUsedID.TryGetValue(key, out ret)) return defaultID;
      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
      }
      return ret;
    }

    public static void SetLastUsedID(string key, string value)
    {
      try
      {
        // A blank key is ignored, and the indexer adds the key or overwrites it. Exceptions are
        // logged and not rethrown, so callers cannot tell whether the write happened.
        if (!string.IsNullOrWhiteSpace(key))
          RUserConfig.LastUsedID[key] = value;
      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
      }
    }


    public static string LastL1SourceID
    {
      // Each property uses its own name as the dictionary key and falls back to the matching
      // Default…SourceID when nothing is stored.
      get { return GetLastUsedID("LastL1SourceID", DefaultL1SourceID); }
      set { SetLastUsedID("LastL1SourceID", value); }
    }


    public static string LastL2SourceID
    {
      get { return GetLastUsedID("LastL2SourceID", DefaultL2SourceID); }
      set { SetLastUsedID("LastL2SourceID", value); }
    }

    public static string LastOptChainSourceID
    {
      get { return GetLastUsedID("LastOptChainSourceID", DefaultOptChainSourceID); }
      set { SetLastUsedID("LastOptChainSourceID", value); }
    }

    #endregion




    #region Generic ??? for Properties

    public static string DefaultTimeframeID
    {
      get { return RUserConfig.DefaultTimeframeID; }
      set
      {
        RUserConfig.DefaultTimeframeID = value;
        // There is no equality check, so ChartSettingsChanged is raised on every assignment, even
        // an unchanged one.
        OnPropertyChangedAsync(ChartSettingsChanged, "DefaultTimeframeID");
      }
    }


    #endregion




    #region Trading

    public static string DefaultTradeAccountKey
    {
      get { return RUserConfig.DefaultTradeAccountKey; }
      set { RUserConfig.DefaultTradeAccountKey = value; }
    }

    public static bool ValidateAccountKey(string value = null)
    {
      // A null argument means the default trade account is checked; a blank key is never valid.
      if (value == null) value = DefaultTradeAccountKey;

      if (string.IsNullOrWhiteSpace(value)) return false;

      #region Filter for ACCOUNT_RestrictTradingAccounts

      if (ACCOUNT_RestrictTradingAccounts)
      {
        // Under the restriction, only the first restrictCount enabled accounts from non-exempt
        // sites, counted in SiteID order, can validate. Enabled accounts on the two exempt site
        // IDs always can. For example, with a limit of 2 and enabled accounts A, B, C on other
        // sites, C gets count 3, which is over 2, so C's key returns false.
        var restrictCount = ACCOUNT_RestrictNumTradingAccounts;
        int count3c = 0;

        // restrict orderby siteid so it is deterministic (all accounts are not in a determinitic order)
        var users = TradeSites.Values.OrderBy(X => X.SiteID).ToList();

        foreach (var user in users)
        {
          // Iterates a copy of the account list rather than user.Accounts itself.
          var accounts = new List<TradeAccount>(user.Accounts);
          foreach (var account in accounts)
          {
            if (!account.Enabled) continue;

            switch (account.SiteID)
            {
              case "TRADEKING":
              case "MBT":
                // don't count these towards the limit
                break;
              default:
                count3c++;
                if (count3c > restrictCount) continue;
                break;
            }

            if (account.AccountKey == value) return true;
          }
        }
      }
      #endregion
      else
      {
        // Without the restriction, any enabled account found by key is valid.
        var acct = GetTradeAccountByKey(value);
        if (acct != null && acct.Enabled) return true;
      }

      return false;
    }

    public static string GetAccountDisplayName(string key)
    {
      // Returns "site name: account name" for the first enabled account with the key, in
      // TradeSites order, for example "Main: IRA". It returns an empty string for a blank key, for
      // no match, or when only disabled accounts match.
      if (string.IsNullOrWhiteSpace(key)) return "";
      var users = TradeSites.Values.ToList();
      foreach (var user in users)
      {
        // Sites with no account list are skipped.
        if (user.Accounts == null) continue;
        var act = user.Accounts.Where(act0 => act0.AccountKey == key && act0.Enabled).FirstOrDefault();
        if (act != null) return $"{user.Name}: {act.Name}";
      }

      return "";
    }

    #endregion

    #region UserWindow Stuff


    public static System.Drawing.Size SettingsWinSize
    {
      get { return RUserConfig.SettingsWinSize; }
      set
      {
        // Writes to config only when the size actually differs.
        if (RUserConfig.SettingsWinSize != value)
        {
          RUserConfig.SettingsWinSize = value;
        }

      }
    }

    public static string LayoutLibraryLastUsedScreenDeviceName
    {
      get { return RUserConfig.LayoutLibraryLastUsedScreenDeviceName; }
      set
      {
        RUserConfig.LayoutLibraryLastUsedScreenDeviceName = value;
      }
    }


    #endregion


    #region TRADEADMIN Stuff
    public static TList<string> TRADEADMIN_SyncedAccounts
    {
      get
      {
        var ret = RUserConfig.TRADEADMIN_SyncedAccounts;
        // The new empty list is stored back into config, so later reads and any callers that add
        // to it share the same instance.
        if (ret == null) ret = RUserConfig.TRADEADMIN_SyncedAccounts = new TList<string>();  // should be initted on first READ but let's just make sure
        return ret;
      }
    }


    #endregion

    #region GRIDS


    #region GridSettingsChanged

    public static event PropertyChangedEventHandler GridSettingsChanged;

    #endregion;

    /// <summary>
    /// Always true; nothing stores this value.
    /// </summary>
    public static bool GRID_DisplayTypePerPortfolio => true;

    public static bool GRID_HighlightFullRow
    {
      get { return RUserConfig.GRID_HighlightFullRow; }
      set
      {
        // Grid settings follow one pattern: skip an unchanged value, store it, then raise
        // GridSettingsChanged asynchronously with the property name.
        if (RUserConfig.GRID_HighlightFullRow == value) return;
        RUserConfig.GRID_HighlightFullRow = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_HighlightFullRow");
      }
    }

    public static bool GRID_SubTotalsAsSymbols
    {
      get { return RUserConfig.GRID_SubTotalsAsSymbols; }
      set
      {
        if (RUserConfig.GRID_SubTotalsAsSymbols == value) return;
        RUserConfig.GRID_SubTotalsAsSymbols = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_SubTotalsAsSymbols");
      }
    }

    public static bool GRID_BoldSubTotals
    {
      get { return RUserConfig.GRID_BoldSubTotals; }
      set
      {
        if (RUserConfig.GRID_BoldSubTotals == value) return;
        RUserConfig.GRID_BoldSubTotals = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_BoldSubTotals");
      }
    }

    public static bool GRID_LASTColoringByRange
    {
      get { return RUserConfig.GRID_LASTColoringByRange; }
      set
      {
        if (RUserConfig.GRID_LASTColoringByRange == value) return;
        RUserConfig.GRID_LASTColoringByRange = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_LASTColoringByRange");
      }
    }



    public static bool GRID_NoSignOnColoredCells
    {
      get { return RUserConfig.GRID_NoSignOnColoredCells; }
      set
      {
        if (RUserConfig.GRID_NoSignOnColoredCells == value) return;
        RUserConfig.GRID_NoSignOnColoredCells = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_NoSignOnColoredCells");
      }
    }
    public static bool GRID_ShowPercentSign {
      get {return RUserConfig.GRID_ShowPercentSign;}
      set
      {
        if (RUserConfig.GRID_ShowPercentSign == value) return;
        RUserConfig.GRID_ShowPercentSign = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_ShowPercentSign");
      }
    }

    public static bool GRID_StripeRows
    {
      get { return RUserConfig.GRID_StripeRows; }
      set
      {
        if (RUserConfig.GRID_StripeRows == value) return;
        RUserConfig.GRID_StripeRows = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_StripeRows");
      }
    }


    public static bool GRID_HighlightHighLow
    {
      // The config field is GRID_HighlightDayHighLow, but the event carries the property name
      // GRID_HighlightHighLow, which is what listeners see.
      get { return RUserConfig.GRID_HighlightDayHighLow; }
      set
      {
        if (RUserConfig.GRID_HighlightDayHighLow == value) return;
        RUserConfig.GRID_HighlightDayHighLow = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_HighlightHighLow");
      }
    }




    public static bool GRID_HighlightBidAsk
    {
      get { return RUserConfig.GRID_HighlightBidAsk; }
      set
      {
        if (RUserConfig.GRID_HighlightBidAsk == value) return;
        RUserConfig.GRID_HighlightBidAsk = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_HighlightBidAsk");
      }
    }

    public static bool GRID_SolidHighlightsHiLo
    {
      get { return RUserConfig.GRID_SolidHighlightsHiLo; }
      set
      {
        if (RUserConfig.GRID_SolidHighlightsHiLo == value) return;
        RUserConfig.GRID_SolidHighlightsHiLo = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_SolidHighlightsHiLo");
      }
    }

    public static bool GRID_SolidHighlightsBidAsk
    {
      get { return RUserConfig.GRID_SolidHighlightsBidAsk; }
      set
      {
        if (RUserConfig.GRID_SolidHighlightsBidAsk == value) return;
        RUserConfig.GRID_SolidHighlightsBidAsk = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_SolidHighlightsBidAsk");
      }
    }

    public static bool GRID_TotalsOnTop
    {
      get { return RUserConfig.GRID_TotalsOnTop; }
      set
      {
        if (RUserConfig.GRID_TotalsOnTop == value) return;
        RUserConfig.GRID_TotalsOnTop = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_TotalsOnTop");
      }
    }




    public static bool GRID_ShowNameNotesTooltip
    {
      get { return RUserConfig.GRID_ShowNameNotesTooltip; }
      set
      {
        if (RUserConfig.GRID_ShowNameNotesTooltip == value) return;
        RUserConfig.GRID_ShowNameNotesTooltip = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_ShowNameNotesTooltip");
      }
    }

    public static bool GRID_SortNullsAtEnd
    {
      // The config field is GRID_SortNullAtEnd, while the event carries "GRID_SortNullsAtEnd".
      get { return RUserConfig.GRID_SortNullAtEnd; }
      set
      {
        if (RUserConfig.GRID_SortNullAtEnd == value) return;
        RUserConfig.GRID_SortNullAtEnd = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_SortNullsAtEnd");
      }
    }

    public static bool GRID_HideEmptyGroups
    {
      get { return RUserConfig.GRID_HideEmptyGroups; }
      set
      {
        if (RUserConfig.GRID_HideEmptyGroups == value) return;
        RUserConfig.GRID_HideEmptyGroups = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_HideEmptyGroups");
      }
    }

    public static bool GRID_TypeToAddSymbol
    {
      get { return RUserConfig.GRID_TypeToAddSymbol; }
      // No change event, unlike the other grid settings.
      set { RUserConfig.GRID_TypeToAddSymbol = value; }
    }

    #region General Alignment settings

    [Category("AppAppearance")]
    [MTProperty("Decimal Alignment - # of Integer Digits", PropDisplayType.Numeric, 3)]
    [MTDisplayMinMax(1, 4)]
    public static int GRID_AlignMinPriceDigits
    {
      get { return RUserConfig.GRID_AlignMinPriceDigits; }
      set
      {
        // The 1–4 range comes only from the attributes. MTColumns.ALIGN_DefaultPriceDigits is
        // updated before the event so handlers read the new digit count.
        if (RUserConfig.GRID_AlignMinPriceDigits == value) return;
        RUserConfig.GRID_AlignMinPriceDigits= value;
        MTColumns.ALIGN_DefaultPriceDigits = value;
        OnPropertyChangedAsync(GridSettingsChanged, "GRID_AlignMinPriceDigits");
      }
    }

    #endregion
    #endregion


    #region DOM

    #region LEVEL II

    [Category("AppAppearance")]
    [PRIRONOR.Shared.MTProperty("LEVEL II - Reverse Price/Volume", PropDisplayType.Toggle)]
    public static bool LEVELII_ReversePriceVol
    {
      get { return RUserConfig.LEVELII_ReversePriceVol; }
      set
      {
        // Unchanged values are skipped, and a change raises DOMSettingsChanged rather than
        // GridSettingsChanged.
        if (RUserConfig.LEVELII_ReversePriceVol == value) return;
        RUserConfig.LEVELII_ReversePriceVol = value;
        OnPropertyChangedAsync(DOMSettingsChanged, "LEVELII_ReversePriceVol");
      }
    }
    #endregion
    #endregion



  }
}
