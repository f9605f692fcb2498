/*
 * Runs an editor window for hotkey and saved-order records. CreateInThread reuses an open editor
 * for the same key ID, or builds one on the shared UI thread or on its own STA thread. The
 * constructor flattens the global-variable keys into plain names, drops command entries that carry
 * a ChartType, and picks the save handler and visual style. It also lists the enabled trade
 * accounts. Static helpers split tree-node text of the form name:expression and rename a variable
 * across the nodes, while instance helpers warn about variables that the checked window types
 * cannot supply and build an expression evaluator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1ScrollBar;
using C1.Win.C1SuperTooltip;
using DynamicExpresso;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using static PRIRONOR.RegWin.MTManagedWindow;
namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : MTManagedWindow, IContentWin
    {
        /// <summary>
        /// Bounds of the window that opened the editor, copied from the constructor argument; it
        /// stays the default empty rectangle when the caller gives none.
        /// </summary>
        private Rectangle ParentRect;
        public MTHotkeys HotkeysBeingEdited;
        public C1.Win.C1Ribbon.VisualStyle HotkeyEditorVisualStyle;

        /// <summary>
        /// The record being edited; StrSymbol and LinkedSymbol both expose its UniqueID as the
        /// window identity.
        /// </summary>
        private MTHotkeyRec CurrentKey;
        /// <summary>
        /// Set in the constructor to the caller's delegate, or to DEFAULT_SaveHotKeyFromEditor when
        /// the caller passes null.
        /// </summary>
        private SaveHotkeyMethod SaveHotkeyHandler;
        MTInterpreter _varEvaluator;
        bool HasColorSymbol;
        List<TreeNode> VarsNodeList;
        public Color MainBackColor;
        public Color AltBackColor;
        public Color MainForeColor;
        public Color InputBackColor;
        public Color InputForeColor;
        public Color ButtonBackColor;
        public Color ButtonForeColor;
        string ErrorToolTipText;
        C1SuperTooltip _HelpToolTip;
        string butImportText;
        string butExportText;
        C1SuperTooltip _DescToolTip;
        private Panel mainPan;
        private Panel flowPanel;
        private SectionPanel sectionHead;
        private SectionPanel sectionVars;
        private C1CheckBox cbChartH;
        private C1Label labDesc;
        private HotkeyEditorC1TextBox txtDesc;
        private C1CheckBox cbView;
        private C1CheckBox cbTicket;
        private C1CheckBox cbLevel2;
        private C1CheckBox cbDOM;
        private C1Label labWinType;
        private C1CheckBox cbChartI;
        private HotkeyEditorC1TextBox txtName;
        private C1CheckBox cbEnabled;
        private C1Label labName;
        private C1VScrollBar VScroll;
        private HotkeyEditorTreeView Tree;
        private PictureBox delPic;
        private PRIRONOR.MTLookup.MTSymbolTextBox txtTreeEdit;
        private MTC1Button btCancel;
        private MTC1Button btOK;
        private C1Button butCommand;
        private HotkeyButton btUp;
        private HotkeyButton btDn;
        private HotkeyButton btAddSimple;
        private HotkeyButton btAddCond;
        private HotkeyButton btRemoveVars;
        private C1Button butVariables;
        public C1Button btReset;
        private HotkeyButton btEdit;
        private C1CheckBox cbSavedOrder;
        public MTC1Button btApply;
        private HotkeyEditorC1TextBox txtButtonText;
        private C1Label labButtonText;
        private Panel panTop;
        private C1SuperLabel labWarning;
        private C1Label labButtonColor;
        private MTColorPicker cpButton;
        private C1CheckBox cbGlobal;
        private C1SuperLabel labGlobalWarning;
        private C1Button butImport;
        private C1Button butExport;

        /// <summary>
        /// Turns the parent form's location and size into a rectangle and defers to the rectangle
        /// overload, so _parent must not be null.
        /// </summary>
        public static bool CreateInThread(
                            MTHotkeys _BeingEdited,
                            MTHotkeyRec _key,
                            MTHotkeyRec _globalvars,
                            SaveHotkeyMethod _saveHotkeyHandler,
                            bool UseSettingsStyle,
                            Form _parent)
        {
            Rectangle rect = new Rectangle(_parent.Location, _parent.Size);
            return CreateInThread(_BeingEdited, _key, _globalvars, _saveHotkeyHandler, UseSettingsStyle, rect);
        }

        /// <summary>
        /// Returns a comma-joined list of the context-dependent variable names found in the
        /// expression that the checked window types cannot supply, or null when there are none.
        /// Matching is a case-insensitive substring test, so a longer word that contains a listed
        /// name is flagged too. For example, "mybarlow" is flagged as BarLow when needsSymbol is
        /// false.
        /// </summary>
        private string CheckForVarsThatMayNotWork(string expression)
        {
            string exp = expression.ToLower();
            // check for variables that rely on charttype/symbol and are
            // put in a window type that can't supply them
            bool IsGlobal = cbGlobal.Checked;
            bool IsChart = cbChartH.Checked || cbChartI.Checked;
            bool IsTicket = cbTicket.Checked;
            bool IsDom = cbDOM.Checked;
            bool IsLevel2 = cbLevel2.Checked;
            bool IsView = cbView.Checked;

            // Each needsX flag is true when the current checkbox combination can supply that kind
            // of value, and a variable is flagged when its flag is false. needsSymbol holds only
            // for a chart with no other window type, and never when Global is checked. With Chart
            // and DOM checked, needsSymbol is false and needsClick is true, so BarOpen is flagged
            // but PriceAtMouse is not.
            bool needsSymbol = !IsGlobal & IsChart && !IsTicket && !IsDom && !IsLevel2 && !IsView;
            bool needsClick = !IsGlobal && (IsChart || IsDom) && !IsTicket && !IsLevel2 && !IsView;
            // Ticket prices are available only when Level2 or Ticket is checked without Chart, DOM
            // or View.
            bool needsTicket = !IsGlobal && (IsLevel2 || IsTicket) && !IsChart && !IsDom && !IsView;
            // DefaultQty is accepted for any trading window type, but not when View or Global is
            // checked.
            bool needsAll = !IsGlobal && (IsChart || IsDom || IsLevel2 || IsTicket) && !IsView;
            List<String> vlist = new List<string>();
            if (exp.Contains("DefaultQty".ToLower()) && !needsAll)
                vlist.Add("DefaultQty");
            if (exp.Contains("TicketLimitPrice".ToLower()) && !needsTicket)
                vlist.Add("TicketLimitPrice");
            if (exp.Contains("TicketStopPrice".ToLower()) && !needsTicket)
                vlist.Add("TicketStopPrice");
            if (exp.Contains("PriceAtMouse".ToLower()) && !needsClick)
                vlist.Add("PriceAtMouse");
            if (exp.Contains("BarOpen".ToLower()) && !needsSymbol)
                vlist.Add("BarOpen");
            if (exp.Contains("BarHigh".ToLower()) && !needsSymbol)
                vlist.Add("BarHigh");
            if (exp.Contains("BarLow".ToLower()) && !needsSymbol)
                vlist.Add("BarLow");
            if (exp.Contains("BarClose1".ToLower()) && !needsSymbol)
                vlist.Add("BarClose1");
            if (exp.Contains("BarClose2".ToLower()) && !needsSymbol)
                vlist.Add("BarClose2");
            if (exp.Contains("BarClose3".ToLower()) && !needsSymbol)
                vlist.Add("BarClose3");
            if (exp.Contains("RiskRewardQty".ToLower()) && !needsSymbol)
                vlist.Add("RiskRewardQty");
            if (exp.Contains("RiskRewardEntry".ToLower()) && !needsSymbol)
                vlist.Add("RiskRewardEntry");
            if (exp.Contains("RiskRewardTarget".ToLower()) && !needsSymbol)
                vlist.Add("RiskRewardTarget");
            if (exp.Contains("RiskRewardStop".ToLower()) && !needsSymbol)
                vlist.Add("RiskRewardStop");
            if (exp.Contains("CapPrice".ToLower()) && !needsClick)
                vlist.Add("CapPrice");
            if (exp.Contains("CapQty".ToLower()) && !needsClick)
                vlist.Add("CapQty");
            if (exp.Contains("CapAction".ToLower()) && !needsClick)
                vlist.Add("CapAction");
            if (exp.Contains("CapOrderType".ToLower()) && !needsClick)
                vlist.Add("CapOrderType");
            // Callers can test for null instead of an empty string when nothing needs a warning.
            if (vlist.Count == 0)
                return null;
            return String.Join(",", vlist);
        }

        /// <summary>
        /// Returns true on every path, including when the window fails inside its thread, where the
        /// error is only logged. _key must be non-null because its UniqueID picks out an existing
        /// editor.
        /// </summary>
        public static bool CreateInThread(MTHotkeys _BeingEdited,
                            MTHotkeyRec _key,
                            MTHotkeyRec _globalvars,
                            SaveHotkeyMethod _saveHotkeyHandler,
                            bool UseSettingsStyle,
                            Rectangle _parentRect = default)
        {
            // see if there's already a window with this ID.
            RegWindowRec regwin = RegWinManager.GetRegWindowExisting(typeof(HotkeyEditor), _key.UniqueID);
            if (regwin != null)
            {
                // there's already one with this ID.  Just bring it to the front
                if (MTLogging.Level(10)) Trace.WriteLine(String.Format("MTContentWindow.CreateInThread - USING EXISTING: type={0}, WinID={1}, Symbol={2}, InstanceID={3}", regwin.Type, regwin.WinID, regwin.Symbol, regwin.InstanceID), "~INF~");
                // An editor for this key is already registered, so it is restored and no second
                // window is built.
                MTContentWindow.RestoreExistingWinState(null, regwin);
                return true;
            }

            // The window body, which runs either on the shared UI thread or on a new dedicated
            // thread.
            ThreadStart start = () =>
            {
                HotkeyEditor w = null;
                try
                {
                    // Monitor.Enter is taken on this thread. Here it is released only on the
                    // general exception path; the normal release happens elsewhere.
                    Monitor.Enter(WinStartupLock);
                    w = new HotkeyEditor(_BeingEdited, _key, _globalvars, _saveHotkeyHandler, UseSettingsStyle, _parentRect);
                    // Ties the thread-exit bookkeeping to the window's Closed event so it runs
                    // however the window is closed.
                    w.Closed += (sender2, e2) => w.OnThreadExit();
                    // Cross-thread checks stay off while the window is shown. After Show they are
                    // restored at once, because Show returns immediately. After ShowDialog they
                    // are restored only when the window closes.
                    WinAPI.CheckForIllegalCrossThreadCalls = false;
                    if (UIThreadSyncContext.OnShared) w.Show();    // the shared UI thread's loop runs already
                    else w.ShowDialog();
                    WinAPI.CheckForIllegalCrossThreadCalls = true;
                } catch (ThreadAbortException _Exception)
                {
                    MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Info, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, _Exception, "HotkeyEditor.CreateInThread: ABORT");
                    return;
                } catch (Exception _Exception) {
                    // The startup lock is released only if this thread still holds it, and a
                    // failure during the release is ignored so the original error is still logged.
                    if (Monitor.IsEntered(WinStartupLock))
                    {
                        try
                        {
                            Monitor.Exit(WinStartupLock);
                        } catch (Exception ) { }
                    }
                    MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Info, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, _Exception, null);
                    MTError.AddError(errobj);
                }
            };
            // When the shared UI thread accepts the body, no dedicated thread is created.
            if (UIThreadSyncContext.RunShared(start)) return true;
            Thread T = new Thread(start);
            // Windows Forms windows need a single-threaded apartment thread.
            T.SetApartmentState(ApartmentState.STA);
            // A freshly created thread has no name, so it always gets the type name here.
            if (T.Name == null) T.Name = typeof(HotkeyEditor).ToString();
            T.Priority = MTSettings.WinThreadPriority;
            T.Start();
            return true;
        }

        // The Tuple contains Value and Name/Label
        public List<Tuple<string, string>> Tradeaccounts = new List<Tuple<string, string>>();
        /// <summary>
        /// Chosen in the constructor from the key, and it decides whether NameIt reads as a saved
        /// order or a hotkey.
        /// </summary>
        bool IsSavedOrder = false;
        string NameIt = "Hotkey";
        /// <summary>
        /// Last segments of the global-variable key paths, without "Condition" and without
        /// duplicates; GlobalVarsListLower holds the same names lower-cased at the same indexes.
        /// </summary>
        List<string> GlobalVarsList = new List<string>();
        List<string> GlobalVarsListLower = new List<string>();
        TimeOffset[] offsets = null;
        List<LookupSymbols.SymbolItem> VarNames = new List<LookupSymbols.SymbolItem>();
        bool IsGlobal = false;
        List<string> sGlobalAction = new List<string>();
        List<string> sGlobalParam = new List<string>();
        List<string> sGlobalNoAction = new List<string>();
        public List<CommandPanel> _commandSections = new List<CommandPanel>();
        string sCommand = "";
        bool Loading = false;
        int VarNameKnt = 1;
        int minvarwidth = 0;
        bool ForceDirty = false;
        int ShowingTreeEditor = 0;
        bool ForceClose = false;
        JObject DirtyJSON = null;
        public bool HelpToolTipShown = false;
        public TreeNode HelpToolTipNode = null;
        string HelpToolTipText = null;
        int HelpToolTipIndex = 0;
        CancellationTokenSource HelpToolTipTokenSource = new CancellationTokenSource();
        public bool CloseWithPrejudice = false;
        MTThemedContextMenu _addMenu = null;
        public SectionPanel TreeMenuPanel = null;
        MTThemedContextMenu _treeMenu = null;
        /// <summary>
        /// Name of the command section that is kept out of saved orders.
        /// </summary>
        string SavedOrderSectionNotAllowed = "ChangeOrder";
        int butImportWidth = 0;
        int butExportWidth = 0;
        private IContainer components = null;
        /// <summary>
        /// Prepares data before InitializeComponent and control settings after it, so any step that
        /// touches a control must stay below that call.
        /// </summary>
        public HotkeyEditor(MTHotkeys BeingEdited,
                            MTHotkeyRec _key,
                            MTHotkeyRec _globalvars,
                            SaveHotkeyMethod _saveHotkeyHandler,
                            bool UseSettingsStyle,
                            Rectangle _parentRect = default)
        {
            // Forces the invariant culture on the window so numbers in expressions parse and print
            // the same way on every machine.
            this.SetCulture(CultureInfo.InvariantCulture.Name);
            HotkeysBeingEdited = BeingEdited;

            if (_globalvars != null)
            {
                JObject jglobal = _globalvars.JSON;
                System.Collections.Generic.List<string> levels;
                // GetAllKeys returns dotted key paths from the global-variables JSON.
                GlobalVarsList = JSONUtil.GetAllKeys(jglobal, out levels);
                // Walks backward so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = GlobalVarsList.Count - 1; i >= 0; i--)
                {
                    string var = GlobalVarsList[i];
                    int pos = var.LastIndexOf('.');
                    // Keeps only the text after the last dot, so "Orders.Entry.Qty" becomes "Qty";
                    // a name without a dot is left as it is.
                    if (pos >= 0) var = var.Substring(pos + 1, var.Length - (pos + 1));
                    if (var == "Condition")
                        GlobalVarsList.RemoveAt(i);
                    else
                        GlobalVarsList[i] = var;
                }
                // Shortening can make paths collide, for example "A.Qty" and "B.Qty" both become
                // "Qty", so the list is de-duplicated after the loop.
                GlobalVarsList = GlobalVarsList.Distinct().ToList();
                GlobalVarsListLower.Clear();
                for (int i = 0; i < GlobalVarsList.Count; i++)
                    GlobalVarsListLower.Add(GlobalVarsList[i].ToLower());

            }

            ParentRect = _parentRect;

            // The key's own flag wins; only a null key falls back to the style choice, where a
            // non-settings style means a saved order.
            IsSavedOrder = _key?.IsSavedOrder ?? !UseSettingsStyle;
            NameIt = IsSavedOrder ? MTTranslate.Main.GetMiscString("SAVEDORDER", "Saved Order")
                    : MTTranslate.Main.GetMiscString("HOTKEY", "Hotkey");
            CurrentKey = _key;
            // Array-form commands lose each object entry that has a ChartType key, walking
            // backward so the removals keep indexes valid.
            if (_key.JSON["Command"] is JArray)
            {
                JArray carray = (JArray)_key.JSON["Command"];
                for (int i = carray.Count - 1; i >= 0; i--)
                {
                    JToken tok = carray[i];
                    if (tok is JObject)
                    {
                        if (((JObject)tok).ContainsKey("ChartType"))
                        {
                            carray.RemoveAt(i);
                        }
                    }
                }
            }

            // A single object command with ChartType cannot be trimmed like the array form, so the
            // whole record JSON is replaced with an empty object.
            if (_key.JSON["Command"] is JObject)
            {
                JObject jcommand = (JObject)_key.JSON["Command"];
                if (jcommand.ContainsKey("ChartType"))
                {
                    // this is the old, incorrect way of saving it.
                    // just start from scratch instead of assuming it's right
                    _key.JSON = new JObject();
                }
            }
            // Without a caller handler, saves go through DEFAULT_SaveHotKeyFromEditor into the
            // global hotkey store.
            SaveHotkeyHandler = _saveHotkeyHandler ?? new SaveHotkeyMethod(DEFAULT_SaveHotKeyFromEditor);

            InitializeComponent();
            
            // labWarning exists only after InitializeComponent, which is why the link handler is
            // attached after that call.
            labWarning.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;

            IsSettingsWindow = true;
            OnTop = true;

            HotkeyEditorVisualStyle = UseSettingsStyle ? MTRibbonForm.SettingsVisualStyle : MTRibbonForm.AppVisualStyle;

            // Rebuilt from the enabled accounts of every trade site. Item1 is the account key and
            // Item2 the label "Site: Account", for example "SiteA: Main".
            Tradeaccounts.Clear();

            List<TradeSettingsUser> tradesitesList = MTSettings.TradeSites.Values.ToList();
            foreach (TradeSettingsUser tradesite in tradesitesList)
            {
                foreach (TradeAccount act in tradesite.Accounts)
                {
                    if (!act.Enabled)
                        continue;
                    Tradeaccounts.Add(new Tuple<string, string>(act.AccountKey, String.Format("{0}: {1}", tradesite.Name, act.Name)));
                }
            }

        }

        public string StrSymbol
        {
            get { return CurrentKey?.UniqueID; }
        }

        public string LinkedSymbol
        {
            get { return StrSymbol; }
        }

        /// <summary>
        /// Always 0, and assignments are ignored; the editor's identity comes from the key's
        /// UniqueID instead.
        /// </summary>
        public int InstanceID
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Always null.
        /// </summary>
        public string StoredID { get { return null; } }
        /// <summary>
        /// The base method applies the theme first, and the posted action then sets the warning
        /// strip back to light yellow with black text. This is posted through UIPost, so it runs
        /// after the base method returns.
        /// </summary>
        protected override void OnVisualStyleChanged(System.EventArgs e)
        {
            base.OnVisualStyleChanged(e);
            UIPost((a) =>
            {
                labWarning.BackColor = Color.FromArgb(255, 255, 255, 192);
                panTop.BackColor = Color.FromArgb(255, 255, 255, 192);
                labWarning.ForeColor = Color.Black;
                labWarning.Margin = new System.Windows.Forms.Padding(3);
            },
            null);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Keys whose UniqueID contains ":nosave" are returned unchanged and are never stored.
        /// Other keys are added to MTSettings.Hotkeys, the active keys are recalculated, and the
        /// final UniqueID is returned.
        /// </summary>
        public string DEFAULT_SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm)
        {
            if (key.UniqueID.Contains(":nosave"))
                return key.UniqueID;

            if (key.UniqueID.StartsWith("new"))
            {
                key.UniqueID = null;    // this forces a new one to be allocated
                // Writes back the value the getter now reports, so the key keeps that newly
                // allocated ID.
                key.UniqueID = key.UniqueID;
            }
            MTSettings.Hotkeys.AddItem(key, true);
            MTSettings.Hotkeys.RecalcActiveKeys();
            return key.UniqueID;
        }

        /// <summary>
        /// Builds a case-insensitive DynamicExpresso interpreter that rejects every assignment
        /// operator and registers the decimal helper functions listed below.
        /// </summary>
        private DynamicExpresso.Interpreter CreateEvaluator()
        {
            DynamicExpresso.Interpreter _evaluator = new DynamicExpresso.Interpreter(InterpreterOptions.PrimitiveTypes | InterpreterOptions.SystemKeywords | InterpreterOptions.CaseInsensitive);
            _evaluator.EnableAssignment(AssignmentOperators.None);

            // aliases, mostly
            Func<decimal, decimal> abs = x => Math.Abs(x);
            _evaluator.SetFunction("abs", abs);
            Func<decimal, decimal, decimal> min = (x, y) => Math.Min(x, y);
            _evaluator.SetFunction("min", min);
            Func<decimal, decimal, decimal> max = (x, y) => Math.Max(x, y);
            _evaluator.SetFunction("max", max);

            // Formats a signed whole number. 3 gives "+3", -2 gives "-2", zero gives "+0", and 2.6
            // rounds to "+3".
            Func<decimal, string> offset = x => x.ToString("+0;-0;+0");
            _evaluator.SetFunction("offset", offset);

            // Math.Round on a decimal uses banker's rounding by default, so round(2.5) is 2 and
            // round(3.5) is 4.
            Func<decimal, decimal> round = x => Math.Round(x);
            _evaluator.SetFunction("round", round);
            // The digit count comes from Convert.ToInt32, which rounds the decimal to the nearest
            // whole number; Math.Round accepts only 0 to 28 digits.
            Func<decimal, decimal, decimal> round_dig = (x, numdig) => Math.Round(x, Convert.ToInt32(numdig));
            _evaluator.SetFunction("round_dig", round_dig);
            // Rounds to a multiple of inc. For 7.3 and 0.25, 7.3/0.25 is 29.2, which rounds to 29
            // and gives 7.25. An inc of zero throws DivideByZeroException.
            Func<decimal, decimal, decimal> round_inc = (x, inc) => (Math.Round(x / inc) * inc);
            _evaluator.SetFunction("round_inc", round_inc);

            Func<decimal, decimal> floor = x => Math.Floor(x);
            _evaluator.SetFunction("floor", floor);
            Func<decimal, decimal, decimal> floor_dig = (x, numdig) => HotkeyRun.FloorToDigits(x, Convert.ToInt32(numdig));
            _evaluator.SetFunction("floor_dig", floor_dig);
            // Floors to a multiple: 7.3 with 0.5 gives 14.6, then 14, then 7.0.
            Func<decimal, decimal, decimal> floor_inc = (x, inc) => (Math.Floor(x / inc) * inc);
            _evaluator.SetFunction("floor_inc", floor_inc);

            Func<decimal, decimal> ceil = x => Math.Ceiling(x);
            _evaluator.SetFunction("ceil", ceil);
            Func<decimal, decimal, decimal> ceil_dig = (x, numdig) => HotkeyRun.CeilToDigits(x, Convert.ToInt32(numdig));
            _evaluator.SetFunction("ceil_dig", ceil_dig);
            // Ceils to a multiple: 7.3 with 0.5 gives 14.6, then 15, then 7.5.
            Func<decimal, decimal, decimal> ceil_inc = (x, inc) => (Math.Ceiling(x / inc) * inc);
            _evaluator.SetFunction("ceil_inc", ceil_inc);

            // bead, intervar, intervarg and chartvar return zero whatever their argument, so
            // expressions that use them can still be parsed and evaluated in the editor.
            Func<decimal, decimal> bead = x => 0;
            _evaluator.SetFunction("bead", bead);
            Func<string, decimal> intervar = x => (decimal)0;
            _evaluator.SetFunction("intervar", intervar);
            Func<string, decimal> intervarg = x => (decimal)0;
            _evaluator.SetFunction("intervarg", intervarg);
            Func<string, decimal> chartvar = x => (decimal)0;
            _evaluator.SetFunction("chartvar", chartvar);

            return _evaluator;
        }

        /// <summary>
        /// Turns each escaped quote \" into a plain quote, trims spaces, then strips matching outer
        /// quote pairs repeatedly. "ab" gives ab, ""x"" gives x, "" gives an empty string, and a
        /// lone quote is kept.
        /// </summary>
        public static string TrimText(string S)
        {
            S = S.ReplaceAll("\\\"", "\"");
            S = S.Trim(new char[] { ' ' });
            while (S.Length > 1 && S.StartsWith("\"") && S.EndsWith("\""))
            {
                S = S.Length == 2 ? "" : S.Substring(1, S.Length - 2);
            }

            return S;
        }

        /// <summary>
        /// Returns the name part before the colon of a "name:expression" node text, trimmed of
        /// spaces; only the non-display form is lower-cased for comparisons.
        /// </summary>
        public static string GetVarName(string S, bool ForDisplay)
        {
            if (ForDisplay)
                return S.SubstringBefore(":", StringComparison.CurrentCulture).Trim(new char[] { ' ' });
            return S.SubstringBefore(":", StringComparison.CurrentCulture).Trim(new char[] { ' ' }).ToLower();
        }

        /// <summary>
        /// Returns the part after the colon, passed through TrimText; as in GetVarName, only the
        /// non-display form is lower-cased.
        /// </summary>
        public static string GetExpression(string S, bool ForDisplay)
        {
            if (ForDisplay)
                return TrimText(S.SubstringAfter(":", StringComparison.CurrentCulture));
            return TrimText(S.SubstringAfter(":", StringComparison.CurrentCulture)).ToLower();
        }

        /// <summary>
        /// Renames sOld to sNew in the VAR and COND nodes of the list and returns false when
        /// currentnode redefines a name that an earlier node already declares. In that case only
        /// currentnode is changed, so nodes that refer to the earlier definition keep the old name.
        /// </summary>
        public static bool ReplaceAllVars(TreeNode currentnode, List<TreeNode> list, string sOld, string sNew, bool ExpressionOnly)
        {
            // First, see if the current node redefines a name that an earlier node already uses
            sOld = sOld.ToLower();
            bool bAlreadyDefined = false;
            bool bNoneFound = true;
            foreach (TreeNode node in list)
            {
                string nodevarname = GetVarName(node.Text, true);
                // bAlreadyDefined is set only when the loop reaches currentnode, its name matches
                // sOld, and some earlier node matched; a match after currentnode does not count.
                if (node == currentnode && nodevarname.ToLower() == sOld.ToLower() && !bNoneFound)
                {
                    bAlreadyDefined = true;
                    break;
                }
                if (nodevarname.ToLower() == sOld.ToLower())
                    bNoneFound = false;
            }

            // now do the replace
            foreach (TreeNode node in list)
            {
                if (bAlreadyDefined && node != currentnode)
                    continue;
                string tag = GetTag(node);

                string expression;
                bool ex;
                // COND nodes get only their expression words replaced; VAR nodes also get their
                // declared name replaced unless ExpressionOnly is set; every other tag is skipped.
                switch (tag)
                {
                    case "COND":
                        expression = GetExpression(node.Text, true);
                        ex = false;
                        break;
                    case "VAR":
                        expression = GetExpression(node.Text, true);
                        ex = !ExpressionOnly;
                        break;
                    default:
                        continue;
                }
                {
                    if (ex)
                    {
                        string varname = GetVarName(node.Text, false);
                        if (varname == sOld)
                            node.Text = sNew + ":" + expression;
                    }

                    List<String> words;
                    List<int> indexes;
                    // Words are compared whole and case-insensitively, so renaming "qty" leaves
                    // "qty2" untouched.
                    HotkeyRun.SplitIntoWords(expression, out words, out indexes);
                    bool dirty = false;
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j].ToLower() == sOld)
                        {
                            words[j] = sNew;
                            dirty = true;
                        }
                    }
                    if (dirty)
                        node.Text = GetVarName(node.Text, true) + ":" + String.Join("", words);
                }
            }
            return !bAlreadyDefined;
        }
    }
}
