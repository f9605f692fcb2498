/*
 * Keeps per-language tables of translatable strings keyed by prefixed IDs, and both reads and
 * builds them. Each table sits in LangFiles at its language's number, with slot 0 left null.
 * SetItem, GetMiscString and ProcessBalances write the same English text into each table from slot
 * 1 upward, so any table can supply the English for an ID. Lookups fall back from translation to
 * English text to a caller default, and TranslateContainer pushes found strings into a form's
 * fields by reflection. Writers mark items isChanged and stamp LastChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Reflection;
using System.Data;
using System.Diagnostics;
using PRIRONOR.Threaded;


namespace PRIRONOR.Util
{
    public class MTTranslate
    {
        /// <summary>
        /// Each prefix marks the kind of string an ID belongs to: TranslateContainer builds WPR-
        /// IDs, GetMiscString builds MSC- IDs, and ProcessBalances picks out its own entries by
        /// BAL-.
        /// </summary>
        public static string Prefix_Columns = "COL-";
        public static string Prefix_WindowProperties = "WPR-";
        public static string Prefix_MTProperties = "MPP-";
        public static string Prefix_MTValues = "MTV-";
        public static string Prefix_Enums = "ENM-";
        public static string Prefix_Balances = "BAL-";
        public static string Prefix_DetailedFundFields = "DFF-";
        public static string Prefix_Misc = "MSC-";
        public static string Prefix_SettingsPage = "PAG-";
        public static string Prefix_SettingsLink = "LNK-";
        /// <summary>
        /// Indexed by language number. Slot 0 stays null, so anything indexing by language must
        /// cope with a null table there.
        /// </summary>
        public TDictionary<string, MTTranslateItem>[] LangFiles;
        public TDictionary<string, MTTranslateItem>[] BalancesStrings;
        /// <summary> Static object to call methods from </summary>
        public static MTTranslate Main = new MTTranslate();
        /// <summary>
        /// Gathering runs only when the flag is set, translation is enabled and the shared Main
        /// instance, not this one, has English selected.
        /// </summary>
        public static bool BuilderEnabled { get { return _builderEnabled && Enabled && Main._currentLanguage == MTLanguages.English; } set { _builderEnabled = value; } }
        private static bool _builderEnabled = false;
        /// <summary> Needs to be set to true to have the translation work </summary>
        public static bool Enabled { get; set; } = false;
        public static bool CoreDeveloper { get; set; } = false;
        public static string sMainFilePath = "";
        public static string sMainFileName = "trnfile";
        public static string sTranExtension = ".trn";
        public static string[] PropsToTranslate = new string[] { "Text", "Caption", "Label", "HelpText" };
        public static string[] SkipProps = new string[] { "C1.Win.C1InputPanel.InputComboBox.Text", "C1.Win.C1Command.C1DockingTab.Text" };

        public MTTranslate()
        {
            // TotalLanguages is an instance field initialised before this body runs, so with 2
            // both arrays get length 3 and slots 1 and 2 receive empty tables.
            LangFiles = new TDictionary<string, MTTranslateItem>[TotalLanguages + 1];
            for (int i = 1; i < LangFiles.Length; i++)
                LangFiles[i] = new TDictionary<string, MTTranslateItem>();
            BalancesStrings = new TDictionary<string, MTTranslateItem>[TotalLanguages + 1];
            for (int i = 1; i < BalancesStrings.Length; i++)
                BalancesStrings[i] = new TDictionary<string, MTTranslateItem>();
        }

        public DateTime LastChanged { get; set; }
        public DateTime LastSaved { get; set; }
        private MTLanguages _currentLanguage = MTLanguages.English;
        public MTLanguages CurrentLanguage
        {
            get
            {
                // With translation off every reader sees English, which makes CurrentLangFile null
                // and GetString return the caller's default.
                if (!Enabled) return MTLanguages.English;
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
            }
        }
        public int NowLanguage { get { return (int)CurrentLanguage; } }

        public int TotalLanguages = 2;// For future expansion


        public bool IsChanged(int langIndex)
        {
            if (langIndex < 0 || langIndex >= LangFiles.Length) return false;

            if (LangFiles[langIndex] == null) return false;
            foreach (MTTranslateItem item in LangFiles[langIndex].Values)
            {
                if (item.isChanged) return true;
            }
            return false;
        }

        public bool IsAvailable(int langIndex)
        {
            if (langIndex < 0 || langIndex >= LangFiles.Length) return false;
            // Slot 0 needs no table. Any other language counts as available only once its table
            // holds at least one entry.
            if (langIndex == 0) return true; //English is always available
            else
            {
                if (LangFiles[langIndex] == null) return false;
                return LangFiles[langIndex].Count > 0;
            }

        }

        /// <summary>
        /// After this, IsChanged reports false for the language until SetItem or ProcessBalances
        /// marks an item again. Bad indexes and null tables are ignored.
        /// </summary>
        public void ClearChanged(int langIndex)
        {
            if (langIndex < 0 || langIndex >= LangFiles.Length) return;
            if (LangFiles[langIndex] == null) return;

            foreach (MTTranslateItem item in LangFiles[langIndex].Values)
            {
                item.isChanged = false;
            }
        }

        private TDictionary<string, MTTranslateItem> CurrentLangFile
        {
            get
            {
                // English has no table of its own. Returning null sends GetString straight to its
                // default and makes GetEnglishString fall back to table 1.
                if (CurrentLanguage == MTLanguages.English) return null;
                else return LangFiles[(int)CurrentLanguage];
            }
        }
        private TDictionary<string, MTTranslateItem> CurrentBalancesStrings
        {
            get
            {
                if (CurrentLanguage == MTLanguages.English) return null;
                else return BalancesStrings[(int)CurrentLanguage];
            }
        }

        public string GetEnglishString(string ID, MTLanguages Lang = MTLanguages.Current)
        {
            MTTranslateItem sx;
            TDictionary<string, MTTranslateItem> targetLangFile = Lang == MTLanguages.Current ? CurrentLangFile : LangFiles[(int)Lang];
            // A null table, as for English, falls back to table 1, which holds the same English
            // text as the other tables because the builders write it to each.
            if (targetLangFile == null) targetLangFile = LangFiles[1];
            if (targetLangFile.TryGetValue(ID, out sx))
            {
                return sx.English;
            }
            else
                return null;
        }


        public string GetString(string ID  , MTLanguages Lang = MTLanguages.Current, string defaultValue = null)
        {
            MTTranslateItem sx;
            TDictionary<string, MTTranslateItem> targetLangFile = Lang == MTLanguages.Current ? CurrentLangFile : LangFiles[(int)Lang];
            // Fallback order: a missing table or unknown ID gives defaultValue, and a hidden item
            // gives defaultValue. An empty Translation gives the English text, and empty English
            // gives defaultValue again. For example, an empty Translation with English "Save"
            // returns "Save".
            if (targetLangFile == null) return defaultValue;
            else if (targetLangFile.TryGetValue(ID, out sx))
            {
                if (!sx.ShowToTranslator) return defaultValue;
                string val;
                if (string.IsNullOrEmpty(sx.Translation))
                    val = sx.English;
                else
                    val = sx.Translation;
                if (string.IsNullOrEmpty(val))
                    val = defaultValue;
                return val;
            }
            else
                return defaultValue;
        }

        public string GetString(ContainerControl form , string ControlName, string Prop, MTLanguages Lang = MTLanguages.Current, string defaultValue = null)
        {
            // IDs here take the form FormTypeFullName.ControlName:Prop, unlike the WPR- IDs that
            // TranslateContainer looks up.
            string sID = form.GetType().FullName + "." + ControlName + ":" + Prop;
            return GetString(sID, Lang, defaultValue);
        }

        public static bool ShouldSkip(Type fieldtype, string sprop)
        {
            if (Array.IndexOf(SkipProps, (fieldtype.FullName + "." + sprop)) >= 0) return true;
            return false;
        }


        public void ProcessBalances(List<string> Collected, string FileName)
        {
            while (FileName.Contains("\\")) FileName = FileName.SubstringAfter("\\");//Strip Path
            if (!FileName.StartsWith("Streamer_"))//Not Streamer File
                return;

            // The suffix is wrapped in underscores so this file's keys can be found with Contains.
            // With a suffix of _Main_, the keys written below are BAL-_Main_0, BAL-_Main_1 and so
            // on.
            string FNSuffix = "_" + FileName.SubstringAfter("Streamer_").SubstringBefore(".") + "_";
            // Duplicates are dropped so each balance text gets one key. Reassigning the parameter
            // leaves the caller's list untouched.
            Collected = Collected.Distinct().ToList();
            bool anyChanged = false;

            for (int i = 1; i < LangFiles.Length; i++)
            {
                TDictionary<string, MTTranslateItem> langData = LangFiles[i];
                if (langData == null)
                    langData = new TDictionary<string, MTTranslateItem>();
                List<string> balancesAlreadyThere = langData.KeyList;
                // Only BAL- keys containing this file's suffix are taken, so balances from other
                // streamer files are left alone.
                balancesAlreadyThere = balancesAlreadyThere.Cast<string>().Where(key => key.StartsWith(Prefix_Balances) && key.Contains(FNSuffix)).ToList();
                TDictionary<string, MTTranslateItem> balancesExist = new TDictionary<string, MTTranslateItem>();


                // Existing items are re-keyed by English text, keeping the first on duplicates.
                // They are then removed from the table so they can be renumbered from 0.
                foreach (string key in balancesAlreadyThere)
                {
                    MTTranslateItem item = langData[key];
                    if (!balancesExist.ContainsKey(item.English)) balancesExist.Add(item.English, item);
                }
                foreach (string key in balancesAlreadyThere) langData.Remove(key);


                List<string> keys = balancesExist.KeyList;
                // Balances no longer in the collected list are dropped, and that alone counts as a
                // change.
                foreach (string key in keys)
                {
                    if (Collected.Contains(key)) continue;
                    balancesExist.Remove(key);
                    anyChanged = true;
                }

                int cnt = 0;
                foreach (string eng in Collected)
                {
                    if (!balancesExist.ContainsKey(eng))
                    {
                        if (!string.IsNullOrEmpty(eng.Trim()))
                        {
                            MTTranslateItem addItem = new MTTranslateItem(eng);
                            addItem.English = eng;
                            addItem.SourceFile = FileName;
                            addItem.GatheredChanged = DateTime.UtcNow;
                            addItem.isChanged = anyChanged = true;

                            balancesExist.Add(eng, addItem);
                        }
                    }

                }
                //Write back to langData
                foreach (var kvp in balancesExist)
                {
                    // anyChanged is shared across the language loop, so after any change every
                    // item written back from then on is marked changed.
                    if (anyChanged) kvp.Value.isChanged = true;
                    // An Add that throws, such as for a key already present, is swallowed, and
                    // that item is not written back.
                    try
                    {
                        langData.Add(Prefix_Balances + FNSuffix + (cnt++).ToString(), kvp.Value);
                    }
                    catch { }
                }
            }
            if (anyChanged) LastChanged = DateTime.UtcNow;


        }

        public string GetMiscString(string sID, string English, bool SaveIfNotThere = true)
        {
            // The English text is the default, so a missing entry shows the English passed in.
            string trans = GetString(Prefix_Misc + sID, MTLanguages.Current, English);
            if (SaveIfNotThere && BuilderEnabled)
            {
                string sEnglish = GetEnglishString(Prefix_Misc + sID);
                // A missing entry gives null here, so it is recorded just like one whose English
                // text has changed.
                if (sEnglish != English)  //ie Not already there
                {
                    // Frame 1 is the method that called GetMiscString. Its type and name are
                    // stored as the item's SourceFile.
                    MethodBase md = new StackTrace(false).GetFrame(1).GetMethod();
                    SetItem(Prefix_Misc + sID, English, md.DeclaringType.ToString() + "." + md.Name);
                    // Once the English is recorded, the passed English is returned rather than any
                    // stored translation.
                    trans = English;
                }
            }
            return trans;
        }

        public void SetItem(string sID, string S, string FileName = null)
        {
            bool anyChanged = false;
            for (int i = 1; i < LangFiles.Length; i++)
            {
                TDictionary<string, MTTranslateItem> langData = LangFiles[i];
                if (langData == null)
                    langData = new TDictionary<string, MTTranslateItem>();

                MTTranslateItem item;
                if (langData.TryGetValue(sID, out item))
                {
                    // Locked items are left exactly as they are, even when the English text or
                    // source differs.
                    if (!item.IsLocked)
                    {
                        if (item.English != S)
                        {
                            item.isChanged = anyChanged = true;
                            // GatheredChanged moves only when the English text changes, not when
                            // only the source changes. IsUpdated compares it with Translated.
                            item.GatheredChanged = DateTime.UtcNow;
                            item.English = S;
                        }
                        if (item.SourceFile != FileName)
                        {
                            item.isChanged = anyChanged = true;
                            item.SourceFile = FileName;
                        }
                    }
                }
                else
                {
                    item = new MTTranslateItem(sID);
                    item.GatheredChanged = DateTime.UtcNow;
                    item.English = S;
                    item.ShowToTranslator = true;
                    item.SourceFile = FileName;
                    item.isChanged = anyChanged = true;
                    // New items start visible to the translator and are marked changed in every
                    // non-English table.
                    langData[sID] = item;
                }
            }
            if (anyChanged) LastChanged = DateTime.UtcNow;
        }


        public void TranslateContainer(ContainerControl frm, MTLanguages Lang = MTLanguages.Current)
        { //Loop through all the properties.
            if (!Enabled) return;
            if (Lang == MTLanguages.Current) Lang = CurrentLanguage;

            Type tx = frm.GetType();
            string f = tx.FullName;

            // Instance fields of both visibilities are read, so private control fields are
            // translated too.
            FieldInfo[] fields = frm.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            foreach (FieldInfo o in fields)
            {
                Type tF = o.FieldType;
                object x = o.GetValue(frm);
                foreach (string sprop in PropsToTranslate)
                {
                    if (ShouldSkip(tF, sprop)) continue;
                    if (sprop == "Text" && tF.FullName == "C1.Win.C1InputPanel.InputComboBox") continue;//Type skip
                    PropertyInfo Prop = tF.GetProperty(sprop);
                    if (Prop != null)
                    {
                        if (x != null)
                        {
                            // The ID form is WPR-FormTypeFullName.FieldName.Property. A language
                            // whose table is null returns null here, and nothing is set.
                            string o1 = GetString(Prefix_WindowProperties + f + "." + o.Name + "." + sprop, Lang);
                            if (o1 != null)
                            {
                                // Where the field's type has a TextDetached property, it is set to
                                // true before the new text is assigned.
                                PropertyInfo Prop2 = tF.GetProperty("TextDetached");
                                if (Prop2 != null) Prop2.SetValue(x, true);
                                Prop.SetValue(x, o1);
                            }
                        }
                    }
                }
            }
        }

        public string GetBalanceString(string fromstreamer, string orig)
        {
            string key = fromstreamer + ":" + orig;
            TDictionary<string, MTTranslateItem> balances = CurrentBalancesStrings;
            if (balances == null) 
                return orig;
            if (balances.TryGetValue(key, out MTTranslateItem value))
            {
                string val;
                if (string.IsNullOrEmpty(value.Translation))
                    val = value.English;
                else
                    val = value.Translation;
                // Same fallback as GetString, but it ends at the original text rather than a
                // caller default.
                if (string.IsNullOrEmpty(val))
                    val = orig;
                return val;
            }
            return orig;
        }
    }

    public class MTTranslateItem
    {
        /// <summary>
        /// Being private, Json.NET's default settings neither write nor read it, so it is set only
        /// through the constructor.
        /// </summary>
        private string ID = null;
        [JsonIgnore]
        public bool isChanged { get; set; }
        public string English = null;
        public string Translation = null;
        /// <summary>
        /// A non-null Locked time makes IsLocked true, which stops SetItem from altering the item.
        /// </summary>
        public DateTime? Locked = null;
        [JsonIgnore]
        public bool IsLocked { get { return Locked != null; } }
        public bool ShowToTranslator = true;
        public DateTime? Translated = null;
        [JsonIgnore]
        public bool IsTranslated { get { return Translated != null; } }
        [JsonIgnore]
        public bool IsUpdated { get { return IsTranslated && Translated < GatheredChanged; } }
        /// <summary>
        /// Declared without override, so it hides object.ToString and applies only through an
        /// MTTranslateItem reference. It returns Translation, which may be null.
        /// </summary>
        public string ToString()
        {
            return Translation;
        }

        public DateTime GatheredChanged = DateTime.MinValue;
        public string SourceFile = null;

        public MTTranslateItem(string _ID)
        {
            ID = _ID;
        }
    }
}
