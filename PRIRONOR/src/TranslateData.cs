/*
 * Moves translation tables between the per-language files and MTTranslate.Main. Load fills
 * LangFiles and rebuilds BalancesStrings for every language after NONE; Save writes tables back
 * with a header and rotating copies, for developers only. In developer mode, clear files that were
 * loaded are listed in _watchFiles and watched by one FileSystemWatcher. Events for them queue the
 * language, and a delayed handler reloads after two quiet seconds. _inLoad and _inSave, set under
 * lock(this), keep loads or saves from overlapping.
 */
using PRIRONOR.Config;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class TranslateData
    {
        private object _objLock = new object();
        /// <summary>
        /// Set while a full Load runs. A second Load during that time returns true at once, and
        /// handlePendingLangLoad postpones itself while the flag is set.
        /// </summary>
        private bool _inLoad = false;
        private bool _inSave = false;
        /// <summary>
        /// Full paths of the clear-format language files loaded in developer mode; only events for
        /// these paths are acted on, compared ignoring case.
        /// </summary>
        private List<string> _watchFiles = new List<string>();
        public FileSystemWatcher FileWatcher = null;

        /// <summary>
        /// Languages waiting for reload; EnqueueIfNotExist keeps one entry per language however
        /// many events arrive.
        /// </summary>
        private TQueue<MTLanguages> _pendingReloadQueue = new TQueue<MTLanguages>();
        /// <summary>
        /// Time of the latest queued change, used to wait until changes have stopped for 2000 ms.
        /// </summary>
        private DateTime _pendingReloadLastAdd = DateTime.UtcNow;


        #region ===== Load =====
        /// <summary>
        /// The result of each per-language Load is ignored, so this returns true unless an
        /// exception reaches it. The watcher is created only on a Load that finds watched files and
        /// no existing watcher.
        /// </summary>
        public bool Load()
        {
            lock (this)
            {
                if (_inLoad)
                    return true;
                _inLoad = true;
            }
            try
            {
                var txLoader = MTTranslate.Main;
                if (MTLogging.Level(10)) Trace.WriteLine($"TRANSLATE: starting LOAD from {MTSettings.TranslateGlobalDefPath}", MTLogging.INF);

                // Must start at 1, none is obviously not needed
                for (var ix = 1; ix < txLoader.LangFiles.Length; ix++)
                {
                    Load((MTLanguages) ix);
                }

                if(MTSettings.IsDeveloper && _watchFiles.Count > 0 && FileWatcher == null)
                {
                    try
                    {
                        // The filter uses the pattern _getLangPathName produces, with "*" in place
                        // of the language name. Path.GetFileName removes any folder part, because
                        // FileSystemWatcher filters match file names only.
                        FileWatcher = new FileSystemWatcher(MTTranslate.sMainFilePath);
                        var langNameSearch = MTTranslate.sMainFileName + "_*" + MTTranslate.sTranExtension;

                        FileWatcher.Filter = Path.GetFileName(langNameSearch);
                        FileWatcher.NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName;
                        // All four event kinds go to one handler, which only acts on Changed and
                        // Renamed.
                        FileWatcher.Changed += FileWatcher_Changed;
                        FileWatcher.Deleted += FileWatcher_Changed; ;
                        FileWatcher.Created += FileWatcher_Changed; ;
                        FileWatcher.Renamed += FileWatcher_Changed; ;
                        FileWatcher.EnableRaisingEvents = true;
                    }
                    catch (Exception exy)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, exy);
                        // Dropping a half-built watcher leaves FileWatcher null, so the next Load
                        // tries again.
                        if (FileWatcher != null)
                        {
                            FileWatcher.Dispose();
                            FileWatcher = null;
                        }
                    }
                }

                return true;
            }
            catch (Exception exx)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.None, null, null, exx);
            }
            finally
            {
                lock (this)
                {
                    _inLoad = false;
                }
                if (MTLogging.Level(10))
                    Trace.WriteLine($"TRANSLATE: Finished LOAD from {MTSettings.TranslateGlobalDefPath}", MTLogging.INF);
            }
            return false;
        }
        /// <summary>
        /// Reads one language file, drops its leading "//" lines, deserializes the rest as a
        /// key-to-item table and replaces that language's LangFiles and BalancesStrings entries. It
        /// returns false and keeps the current table when the file is missing or yields no text, or
        /// when the parse gives a null or empty table.
        /// </summary>
        private bool Load(MTLanguages langID)
        {
            var langIX = (int)langID;
            var txLoader = MTTranslate.Main;
            string filename = null;
            string clear = null;
            try
            {
                filename = this._getLangPathName(langID);
                if (!File.Exists(filename))
                {
                    if (MTLogging.Level(20)) Trace.WriteLine("TRANSLATE: FILE NOT FOUND: " + filename, MTLogging.INF);
                    return false;
                }

                if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: Loading: " + filename, MTLogging.INF);
                clear = Shared.MTFiles.LoadAppFile(filename, MTSettings.AppCryptObj, 1, MTSettings.IsDeveloper || MTSettings.IsCoreDeveloper);


                var sHeader = Shared.MTFiles.ReadAppFileHeader(clear);
                var schema = Serializer.Deserialize<Shared.MTFileInfoHeader>(sHeader, false);

                if (string.IsNullOrWhiteSpace(clear))
                {
                   if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: Did not get CLEAR data: " + filename, MTLogging.INF);
                   return false;
                }

                var reader = new StringReader(clear);
                var sBuffer = new StringBuilder();
                // Only lines before the first non-comment line are examined. "//" lines there are
                // dropped, the first other line is kept with a line break, and everything after it
                // is appended unchanged, including any later "//" lines.
                while (true)
                {
                    var S = reader.ReadLine();
                    if(S == null)
                    {
                        break;
                    }
                    if (S.StartsWith("//"))
                        continue;
                    else
                    {
                        sBuffer.AppendLine(S);
                        break;
                    }
                }
                // Append rest
                sBuffer.Append(reader.ReadToEnd());
                clear = sBuffer.ToString();

            }
            catch (Exception exx)
            {
                var OP = MTErrorObj.Actions.ShowToUser;
                if (MTSettings.IsDevEnvironment)
                    OP |= MTErrorObj.Actions.Log | MTErrorObj.Actions.None;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, OP, null, null, exx, "FileName=" + filename);
                return false;
            }



            // Malformed JSON is reported here as a read error is, and the language is skipped, keeping its loaded entries.
            TDictionary<string, MTTranslateItem> data = null;
            try
            {
                data = Newtonsoft.Json.JsonConvert.DeserializeObject<TDictionary<string, MTTranslateItem>>(clear);
            }
            catch (Exception exx)
            {
                var OP = MTErrorObj.Actions.ShowToUser;
                if (MTSettings.IsDevEnvironment)
                    OP |= MTErrorObj.Actions.Log | MTErrorObj.Actions.None;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, OP, null, null, exx, "FileName=" + filename);
                return false;
            }
            if (data != null && data.Count > 0)
            {
                // The whole table is replaced, not merged, so keys absent from the file disappear
                // from memory.
                txLoader.LangFiles[langIX] = data;

                var keys = txLoader.LangFiles[langIX].KeyList;
                // Builds a second index for balances entries, keyed by streamer name and English
                // text. An item with SourceFile "Streamer_Alpha.cs" and English "Bid" is stored as
                // "Alpha:Bid". Items whose SourceFile yields no streamer part produce ":" and are
                // skipped. An Add that throws is ignored, and that entry is left out.
                keys = keys.Cast<string>().Where(X => X.StartsWith(MTTranslate.Prefix_Balances)).ToList();

                var LocalBalances = new TDictionary<string, MTTranslateItem>();

                foreach (var key in keys)
                {
                    var L = txLoader.LangFiles[langIX][key];
                    var StreamerAndFile = L.SourceFile.SubstringAfter("Streamer_").SubstringBefore(".") + ":";
                    if (StreamerAndFile == ":") continue;
                    try
                    {
                        LocalBalances.Add(StreamerAndFile + L.English, L);
                    }
                    catch (Exception)
                    {

                    }
                }
                txLoader.BalancesStrings[langIX] = LocalBalances;

                // Only files already in clear form are watched, and only for developers; the
                // Contains check keeps repeated loads from listing the same path twice.
                if (MTSettings.IsDeveloper && Shared.MTFiles.IsFileClear(filename))
                {
                    if (!_watchFiles.Contains(filename))
                        _watchFiles.Add(filename);
                }

                if (MTLogging.Level(10))
                    Trace.WriteLine($"TRANSLATE: LOADED {langID} Count={data.Count} from {filename}", MTLogging.INF);
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: Could not Deserialize: " + filename + " | DATA: " + clear, MTLogging.INF);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds sMainFilePath combined with sMainFileName + "_" + the language's long description
        /// + sTranExtension. A language described as "English" maps to sMainFileName + "_English" +
        /// sTranExtension.
        /// </summary>
        private string _getLangPathName(MTLanguages langID)
        {
            var filename = MTTranslate.sMainFileName + "_" + langID.GetEnumLongDescription() + MTTranslate.sTranExtension;
            filename = Path.Combine(MTTranslate.sMainFilePath, filename);
            return filename;
        }
        /// <summary>
        /// Reverses _getLangPathName by taking the file-name text after "_" and before ".". That
        /// text is compared, ignoring case, to the long descriptions of enum values 0, 1 and 2
        /// only. Anything else, including a blank path, gives NONE, which handlePendingLangLoad
        /// still passes to Load but never prompts for.
        /// </summary>
        private MTLanguages _getLangIDFromFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return MTLanguages.NONE;

            var langName = Path.GetFileName(fileName).SubstringAfter("_").SubstringBefore(".");
            for(var ix=0; ix < 3; ix++)
            {
                if (((MTLanguages)ix).GetEnumLongDescription().Equals(langName, StringComparison.InvariantCultureIgnoreCase))
                    return (MTLanguages)ix;
            }
            return MTLanguages.NONE;
        }
        #endregion
        /// <summary>
        /// Logs every event. For a watched file's Changed or Renamed event, it queues the language,
        /// restarts the quiet-period clock and schedules handlePendingLangLoad in 2000 ms. Created
        /// and Deleted events go no further than the log. For Renamed, FullPath is the new name, so
        /// only a rename onto a watched path counts.
        /// </summary>
        private void FileWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            Trace.WriteLine($"TRANSLATEDATA.FileWatcher_Changed: ChangeType={e.ChangeType} FullPath={e.FullPath}", MTLogging.INF);
            if (!_watchFiles.Contains(e.FullPath, StringComparison.CurrentCultureIgnoreCase))
                return;

            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Renamed:
                    var langID = _getLangIDFromFileName(e.FullPath);
                    _pendingReloadQueue.EnqueueIfNotExist(langID);
                    _pendingReloadLastAdd = DateTime.UtcNow;
                    Shared.MTDelayedAction.DelayedAction(2000, handlePendingLangLoad, "TranslateLang - Reload");
                    break;
            }
        }
        /// <summary>
        /// Waits for 2000 ms without events and for no full Load to be running, rescheduling itself
        /// every 1000 ms otherwise. With events at 0 s and 1.5 s, the call at 2 s sees 1.5 + 2 =
        /// 3.5 s still ahead, so it retries at 3 s and runs at 4 s. It then reloads every queued
        /// language and prompts only if one of them is the current app language. Nothing happens
        /// during shutdown.
        /// </summary>
        private void handlePendingLangLoad()
        {
            if (MTSettings.CurrentApp.InShutdown)
                return;

            if (_inLoad || _pendingReloadLastAdd.AddMilliseconds(2000) > DateTime.UtcNow)
            {
                Shared.MTDelayedAction.DelayedAction(1000, handlePendingLangLoad, "TranslateLang - Reload");
                return;
            };
            var prompt = false;
            var curLang = MTSettings.AppLanguage;
            while (_pendingReloadQueue.Count > 0)
            {
                MTLanguages T;
                try
                {
                    T = _pendingReloadQueue.Dequeue();
                }
                catch (Exception)
                {
                    // A failed Dequeue ends the drain; whatever remains stays queued until a later
                    // run.
                    break;
                }

                if (curLang == T && T != MTLanguages.NONE) prompt = true;
                Load(T);
            }
            if (prompt)
            {
                var R = DialogResult.Yes;
                TaskDialogParams TD = new TaskDialogParams();
                TD.Title = $"{"ChartPattern Trader"} - Language Reload ({curLang})";
                TD.MainInstruction = $"The translations for {curLang} have changed.  Do you want to reload the windows so all the changes can take effect?";
                TD.Buttons = eTaskDialogButtons.YesNo;
                TD.DefaultIndex = 1;                     // Select Yes
                TD.MainIcon = eSysIcons.Information;         // Use the information icon
                TD.FooterIcon = eSysIcons.Information;        // And also for the lower portion.
                TD.PromptTimeoutSeconds = 20;                                   // After 20 seconds elapse, the task dialog will dismiss itself
                TD.PromptTimeoutAction = DialogResult.Yes;              // If the timer elapses, this is the action we should take - assume the user would have wanted to continue
                R = TaskDialog.TaskDialog.ShowTaskDialogBox(TD);

                if(R == DialogResult.Yes)
                {
                    // The force flag is set before the language is assigned to itself, so the
                    // assignment of an unchanged value is paired with the request to rebuild the
                    // windows.
                    MTSettings.AppLanguageForceReload = true;
                    MTSettings.AppLanguage = MTSettings.AppLanguage;
                }
            }

        }
        #region ===== Save =====
        /// <summary>
        /// Non-developers get true with nothing written. Each non-empty table is written as
        /// indented JSON after a header, then has its changed mark cleared; with OnlyIfChanged,
        /// only tables marked changed are written. LastSaved is set only if the loop finishes. An
        /// exception stops at that language, leaves later ones unsaved and returns false.
        /// </summary>
        public bool Save(bool OnlyIfChanged = false)
        {
            if (!MTSettings.IsDeveloper)
                return true;

            lock (this)
            {
                if (_inSave)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVE SKIPPED - Already in save", MTLogging.INF);
                    return true;
                }
                _inSave = true;
                // Watcher events are switched off while writing so the app's own saves do not
                // queue reloads; the finally block turns them back on.
                if (FileWatcher != null)
                    FileWatcher.EnableRaisingEvents = false;
            }

            if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVE: STARTING", MTLogging.INF);
            try
            {
                var txLoader = MTTranslate.Main;
                for (var ix = 1; ix < txLoader.LangFiles.Length; ix++)
                {
                    var langName = _getLangPathName((MTLanguages)ix);
                    // An empty table is never written, so emptying a language in memory does not
                    // empty its file.
                    if (txLoader.LangFiles[ix] == null || txLoader.LangFiles[ix].Count == 0)
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVE SKIPPED for " + langName + ": EMPTY", MTLogging.INF);
                        continue;
                    }
                    if (OnlyIfChanged && !txLoader.IsChanged(ix))
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVE SKIPPED for " + langName + ": Nothing changed", MTLogging.INF);
                        continue;
                    }

                    if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVING: " + langName, MTLogging.INF);

                    var sData = JsonConvert.SerializeObject(txLoader.LangFiles[ix], Newtonsoft.Json.Formatting.Indented);
                    sData = AddHeader(langName,sData, ((MTLanguages)ix).GetEnumLongDescription());

                    Shared.MTFiles.SaveFileNoHeader(langName, Encoding.UTF8.GetBytes(sData), true, true);

                    // Keeps two backups. The old .COPY is moved to .COPY.BAK, deleting any older
                    // .BAK first because File.Move fails when the target exists, and then the new
                    // file is copied to .COPY. After saves A then B, .COPY holds B and .COPY.BAK
                    // holds A.
                    if (File.Exists(langName+".COPY"))
                    {
                        if (File.Exists(langName + ".COPY.BAK"))
                            File.Delete(langName + ".COPY.BAK");
                        File.Move(langName + ".COPY", langName + ".COPY.BAK");
                    }
                    File.Copy(langName, langName + ".COPY", true);
                    txLoader.ClearChanged(ix);
                }
                txLoader.LastSaved = DateTime.UtcNow;
                return true;
            }
            catch (Exception exx)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.None, null, null, exx);
            }
            finally
            {
                lock (this)
                {
                    _inSave = false;
                    if (FileWatcher != null)
                        FileWatcher.EnableRaisingEvents = true;
                }
                if (MTLogging.Level(10)) Trace.WriteLine("TRANSLATE: SAVE: FINISHED", MTLogging.INF);
            }
            return false;
        }
        /// <summary>
        /// Returns the header XML followed directly by the JSON. An existing file keeps its own
        /// name, ID and version, so saving does not reset them. A new file gets the name
        /// "Translation: " + lang, ID lang and version 1.1.1.1.
        /// </summary>
        public string AddHeader(string fileName, string source, string lang)
        {
            Shared.MTFileInfoHeader schema = null;

            // Get the existing header if we are writing to an existing file
            if (File.Exists(fileName))
            {
                var fileData = Shared.MTFiles.LoadAppFile(fileName, MTSettings.AppCryptObj, 1, MTSettings.IsDeveloper);
                var sHeader = Shared.MTFiles.ReadAppFileHeader(fileData);
                schema = Serializer.Deserialize<Shared.MTFileInfoHeader>(sHeader, false);
            }
            else
            {
                schema = new Shared.MTFileInfoHeader();
                schema.Name = "Translation: " + lang;
                schema.ShortName = schema.Name;
                schema.Description = null;
                schema.ID = lang;
                schema.Version = new Version(1, 1, 1, 1);
            }

            string sXML = schema.GetXML();
            source = sXML + source;

            return source;
        }
#endregion
    }
}
