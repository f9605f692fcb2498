/*
 * Collects English source strings into the shared MTTranslate.Main table under structured keys,
 * from three sources: live WinForms containers read by reflection, a settings topic bar walked by
 * position, and C# source trees parsed with NRefactory. For source trees, the CollectAll methods
 * call ParseProject, which recurses through folders and calls ParseItUp for each file. ParseItUp
 * rewrites the text, parses it and passes the tree and the mode tag to walktree. Collected is
 * per-file state: it is cleared before each parse and, in BALANCES mode, handed with the file path
 * to ProcessBalances afterwards.
 */
using PRIRONOR.Charting;
using ICSharpCode.NRefactory.CSharp;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class MTTranslateGather
    {
        /// <summary>
        /// Shared instance, so every caller works with one Collected buffer and one
        /// CurrentLanguage.
        /// </summary>
        public static MTTranslateGather MainGather = new MTTranslateGather();

        public MTLanguages CurrentLanguage = MTLanguages.NONE;

        private int SequenceInFile = 0;

        /// <summary>
        /// Filled during a single file's parse; ParseProject clears it first, so ProcessBalances
        /// only gets what was added while the current file was parsed.
        /// </summary>
        private List<string> Collected = new List<string>();

        public MTTranslateGather()
        {
        }

        public int NowLanguage { get { return (int)CurrentLanguage; } }

        #region ==== GatherContainer ====
        /// <summary>
        /// Cuts a leading "label" or "Label" off the string, then accepts it only if a letter
        /// remains. So "label1" becomes "1" and is rejected, while "Label Name" leaves " Name" and
        /// passes. The cut is a plain prefix match, so "labels" leaves "s" and also passes. Null,
        /// empty and whitespace-only strings are rejected before the cut.
        /// </summary>
        private bool TranslatableString(string S)
        {
            if (string.IsNullOrWhiteSpace(S))
                return false;

            if (S.StartsWith("label") || S.StartsWith("Label"))
                S = S.Remove(0, 5);
                // Must contain a letter
            for (var IX = 0; IX < S.Length; IX++)
                if (char.IsLetter(S[IX]))
                    return true;

            return false;
        }

        /// <summary>
        /// Judges an enum-like name from its case, spaces and underscores. Any underscore rejects
        /// it. An uppercase letter past index 0 rejects it unless the string also has both a
        /// lowercase letter and a space. "Open" and "Open Position" pass. "OPEN" fails because it
        /// has inner capitals and no lowercase letter. "OpenPosition" fails because it has an inner
        /// capital and no space, and "MY_VALUE" fails on its underscore.
        /// </summary>
        private bool TranslatableEnum(string S)
        {
            if (string.IsNullOrWhiteSpace(S))
                return false;

            bool SpaceFound = false;
            bool LowFound = false;
            bool LowFoundAfterFirstUpper = false;
            bool NoUnderscore = true;
            int IX = 0;
            foreach (var C in S)
            {
                if (C == ' ') SpaceFound = true;
                if (char.IsLower(C)) LowFound = true;
                // Despite its name, this flag records any uppercase letter after index 0, whether
                // or not a lowercase letter came before it.
                if (char.IsUpper(C) && IX != 0) LowFoundAfterFirstUpper = true;
                if (C == '_') NoUnderscore = false;
                IX++;
            }

            if (!NoUnderscore) return false;
            if (LowFoundAfterFirstUpper && !LowFound) return false;
            if (LowFoundAfterFirstUpper & LowFound && !SpaceFound) return false;
            return true;
        }

        #region ===== GatherContainer =====
        /// <summary>
        /// Walks every instance field of the container's runtime type, public or not. For each name
        /// in PropsToTranslate that the field's declared type has as a property, it reads the
        /// field's current value. A string value that passes TranslatableString is stored under
        /// Prefix_WindowProperties + form full type name + "." + field name + "." + property name.
        /// For example, field okButton on App.MainForm with Text "OK" yields a key ending
        /// App.MainForm.okButton.Text. Null fields and non-string values are skipped.
        /// </summary>
        public void ProcessContainer(ContainerControl frm)
        {
            try
            {
                var T = frm.GetType();
                var typeNAme = T.FullName;
                FieldInfo[] FI = ((Control)frm).GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo f in FI)
                {
                    var type = f.FieldType;
                    var FieldData = f.GetValue(frm);

                    foreach (var PropName in MTTranslate.PropsToTranslate)
                    {
                        // Each property lookup has its own try, so a reflection failure on one
                        // field and property is reported and the scan continues with the next
                        // property.
                        try
                        {
                            if (MTTranslate.ShouldSkip(type, PropName)) continue;

                            var P = type.GetProperty(PropName);


                            // The names are pipe-delimited so that the Contains check matches
                            // whole short type names only: "|TextBox|" is not found inside
                            // "|RibbonTextBox|". The Text of these input controls is never
                            // collected.
                            var TextBoxes = "|TextBox|MTSymbolRibbonTextBox|RibbonTextBox|RibbonComboBox|HotkeyEditorC1TextBox|C1TextBox|";
                            if (P != null)
                            {
                                if ((FieldData) != null)
                                {
                                    var P2 = P.GetValue(FieldData);
                                    // Just strings
                                    if (P2 is string)
                                    {
                                        // Special - If the field belongs to a textbox, dont translate it.
                                        if (PropName == "Text")
                                            if (TextBoxes.Contains("|" + f.FieldType.Name + "|")) continue;
                                        if (TranslatableString(P2 as string))
                                            MTTranslate.Main.SetItem(MTTranslate.Prefix_WindowProperties + typeNAme + "." + f.Name + "." + PropName, P2 as string);
                                    }
                                }
                            }
                        }
                        catch (Exception exx)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, exx);
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, exx);
            }
        }
        /// <summary>
        /// Stores the captions and tooltips of the settings topic bar by position. Page p is keyed
        /// Prefix_SettingsPage + p, plus a "_TT" variant for its tooltip. Link l on that page is
        /// keyed Prefix_SettingsLink + p + "_" + l, plus "_TT". The third link of the second page
        /// is therefore "1_2" and "1_2_TT". Because keys follow order, reordering pages or links
        /// changes which text a key refers to. One exception ends the whole walk after it is
        /// reported.
        /// </summary>
        public void ProcessContainer(C1.Win.C1Command.C1TopicBar topicBar)
        {
            try
            {
                var pageNum = 0;
                foreach (C1.Win.C1Command.C1TopicPage P in topicBar.Pages)
                {
                    MTTranslate.Main.SetItem(MTTranslate.Prefix_SettingsPage + pageNum.ToString(), P.Text, MTSettings.TranslateParseTag_SettingsLeftMenu);
                    MTTranslate.Main.SetItem(MTTranslate.Prefix_SettingsPage + pageNum.ToString() + "_TT", P.ToolTipText, MTSettings.TranslateParseTag_SettingsLeftMenu);
                    var linkNum = 0;
                    foreach (C1.Win.C1Command.C1TopicLink L in P.Links)
                    {
                        MTTranslate.Main.SetItem(MTTranslate.Prefix_SettingsLink + pageNum.ToString() + "_" + linkNum.ToString(), L.Text, MTSettings.TranslateParseTag_SettingsLeftMenu);
                        MTTranslate.Main.SetItem(MTTranslate.Prefix_SettingsLink + pageNum.ToString() + "_" + linkNum.ToString() + "_TT", L.ToolTipText, MTSettings.TranslateParseTag_SettingsLeftMenu);
                        linkNum++;
                    }
                    pageNum++;
                }
            }
            catch (Exception exx)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, exx);
            }
        }
        #endregion


        #region ==== GatherProject ====
        #region ---- GatherEnumerators ----
        public void CollectAllEnums()
        {
            // The ENUMS tag is passed unchanged through ParseProject and ParseItUp to walktree,
            // once for each folder under a fixed root.
            var folders = new string[] { "PRIRONOR", "MTShared", "RScriptBase", "Charting", "Util" };
            foreach (var folder in folders)
            {
               ParseProject(@"c:\JalveLor\" + folder, "ENUMS");
            }
        }
        public void CollectAllBalancesStrings()
        {
            var folders = new string[] { "RScriptBase" };
            foreach (var folder in folders)
            {
                // In BALANCES mode, ParseProject also hands each file's Collected strings to
                // ProcessBalances.
                ParseProject(@"c:\JalveLor\" + folder, "BALANCES");
            }

        }

        public void CollectAllMTProperties()
        {
            var folders = new string[] { "PRIRONOR", "Charting", "RScriptBase" };
            foreach (var folder in folders)
            {
                ParseProject(@"c:\JalveLor\" + folder, "MTPROP");
            }
        }
        /// <summary>
        /// Scans the MTColumns source text for each "new MTColumn(" call and reads its arguments by
        /// position, split on commas. The first argument is reduced to the text after its last dot.
        /// The second names a static MTColumns field whose string value is used. Each of the next
        /// three is taken from between its first pair of double quotes and stored under
        /// Prefix_Columns + index + "_" + name + ":" + 0, 1 or 2. So new MTColumn(Cols.Price,
        /// PriceName, "Price", "Px", "Last price", ...) gives keys ending Price_&lt;PriceName
        /// value&gt;:0 to :2.
        /// </summary>
        public void CollectAllColumnNames()
        {
            var TXT = File.ReadAllText(@"c:\JalveLor\PRIRONOR\MTColumns.cs");

            while (true)
            {
                // Find
                var IX = TXT.IndexOf("new MTColumn(");
                if (IX == -1) return;

                // TXT is consumed from the front as each argument is read, so the next IndexOf
                // finds the next call rather than the same one.
                TXT = TXT.Remove(0, IX + "new MTColumn(".Length);
                IX = TXT.IndexOf(",");
                var columnIndex = TXT.Substring(0, IX).Trim();
                while (columnIndex.Contains("."))
                    columnIndex = columnIndex.SubstringAfter(".");

                TXT = TXT.Remove(0, IX + 1);
                IX = TXT.IndexOf(",");
                var columnN = TXT.Substring(0, IX).Trim();
                FieldInfo F = typeof(MTColumns).GetField(columnN);
                // A second argument that is not an MTColumns field skips this call; the search
                // then resumes from the current position at the next "new MTColumn(".
                if (F == null) continue;
                columnN = F.GetValue(null) as string;

                TXT = TXT.Remove(0, IX + 1);
                for (var IT = 0; IT < 3; IT++)
                {
                    IX = TXT.IndexOf(",");
                    var S = TXT.Substring(0, IX).Trim();
                    TXT = TXT.Remove(0, IX + 1);
                    IX = S.IndexOf('"');
                    S = S.Remove(0, IX + 1);
                    IX = S.IndexOf('"');
                    S = S.Remove(IX);
                    MTTranslate.Main.SetItem(MTTranslate.Prefix_Columns + columnIndex + "_" + columnN + ":" + IT.ToString(), S);

                }
            }
        }
        #endregion

        /// <summary>
        /// Works depth-first: all .cs files in a folder come before its subfolders. Any subfolder
        /// whose full path contains "\test", in any letter case, is skipped, so "\Tests" and
        /// "\Testing" are skipped too.
        /// </summary>
        public void ParseProject(string sDir, string Which)
        {
            string[] sFiles = Directory.GetFiles(sDir, "*.cs");
            foreach (string sFile in sFiles)
            {
                Collected.Clear();
                ParseItUp(sFile, Which);
                // Only BALANCES mode uses Collected after the parse; the other modes leave it
                // unused here.
                if (Which == "BALANCES")
                   MTTranslate.Main.ProcessBalances(Collected,sFile);
            }

            string[] sDirs = Directory.GetDirectories(sDir);
            foreach (string Dir in sDirs)
            {
                if (Dir.Contains("\\test", StringComparison.OrdinalIgnoreCase))
                    continue;
                ParseProject(Dir, Which);
            }
        }

        /// <summary>
        /// Parses one source file with NRefactory after rewriting it: "?." becomes ".", "=&gt;"
        /// becomes ";", and preprocessor lines are blanked so that code from every #if and #else
        /// branch is parsed together. A parse error or an exception while walking the tree returns
        /// silently. The file then contributes nothing, or only what walktree gathered before the
        /// failure.
        /// </summary>
        public void ParseItUp(string sFile, string Which)
        {


            var MSParser = new CSharpParser();
            string sText = File.ReadAllText(sFile);
            string pureFile = Path.GetFileName(sFile);
            // Remove null-conditional operators and lambda arrows to simplify the search
            sText = sText.ReplaceAll("?.", ".");
            sText = sText.ReplaceAll("=>", ";");
            // Remove if's of pre processor directives
            var lines = sText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (var LX = 0; LX < lines.Length; LX++)
            {
                var line = lines[LX];
                if (line.StartsWith("#if") || line.StartsWith("#else") || line.StartsWith("#endif") || line.StartsWith("#elif"))
                    lines[LX] = "";
            }
            sText = string.Join("\n", lines);

            SyntaxTree T = null;
            try
            {
                try
                {
                    T = MSParser.Parse(sText);
                }
                catch (Exception)
                {
                    return;
                }

                walktree(T.Children, Which, pureFile);
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion GatherProject
        #endregion
    }
}
