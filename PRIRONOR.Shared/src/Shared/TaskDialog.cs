using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.TaskDialog
{
    /// <summary>
    /// Standard button sets. The first members keep the order of PRIRONOR.Shared.PromptButtons.
    /// </summary>
    public enum eTaskDialogButtons { YesNo, YesNoCancel, OKCancel, OK, Close, Cancel, None, YesNoCustom, Continue, Ok = OK }

    /// <summary>
    /// Icons. The first members keep the order of PRIRONOR.Shared.PromptIcons.
    /// </summary>
    public enum eSysIcons { Information, Question, Warning, Error, None, Tip, Application, Shield }

    /// <summary>
    /// What to do when a dialog with the same EventID is already open.
    /// </summary>
    public enum DupEventAction { DoNothing, IGNORE_EVENT, CloseExisting, TurnOffMessage }

    /// <summary>
    /// Everything that describes one dialog.
    /// </summary>
    public class TaskDialogParams
    {
        public IWin32Window Owner;
        public string Title;
        public string MainInstruction;
        public string Content;
        public string ExpandedInfo;
        public string Footer;
        public string VerificationText;
        /// <summary>Radio button captions separated by '|'.</summary>
        public string RadioButtons;
        /// <summary>Command button captions separated by '|'.</summary>
        public string CommandButtons;
        public eTaskDialogButtons Buttons = eTaskDialogButtons.OK;
        public eSysIcons MainIcon = eSysIcons.Information;
        public eSysIcons FooterIcon = eSysIcons.Information;
        public int DefaultIndex;
        public bool IsModal = true;
        /// <summary>Seconds before the dialog closes by itself with PromptTimeoutAction (0 = never).</summary>
        public int PromptTimeoutSeconds;
        public DialogResult PromptTimeoutAction = DialogResult.Cancel;
        public string EventID;
        public DupEventAction DuplicateEventHandling = DupEventAction.DoNothing;
        public DialogResult DuplicateEventAction = DialogResult.None;
        public bool CloseOnLinkClick;
        /// <summary>Called with the result when a modeless dialog closes.</summary>
        public Action<DialogResult> ModalessCloseAction;
    }

    /// <summary>
    /// The emulated task dialog window.
    /// </summary>
    public class frmTaskDialog : Form
    {
        public frmTaskDialog(TaskDialogParams p)
        {
            Params = p;
            Text = p.Title ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = p.Owner == null;
            StartPosition = p.Owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            int width = TaskDialog.EmulatedFormWidth;
            // A DialogResult closes a modal box only: a modeless one is closed with its answer.
            Action<DialogResult> answer = r => { DialogResult = r; if (!Modal) Close(); };
            var flow = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(10), MaximumSize = new Size(width, 0) };
            Action<string, bool> addText = (text, bold) =>
            {
                if (string.IsNullOrEmpty(text)) return;
                // The texts are the program's own markup: <A href="...">title</A> becomes a link, "&" stays itself.
                // A text without a link gets a plain label: Mono's LinkLabel measures each line as a
                // range of its own, which GDI+ refuses past 32 lines (a long error's stack trace).
                Label lbl;
                if (text.IndexOf("<A ", StringComparison.OrdinalIgnoreCase) < 0)
                    lbl = new Label { AutoSize = true, MaximumSize = new Size(width - 30, 0), UseMnemonic = false, Text = text };
                else
                {
                    var link = new LinkLabel { AutoSize = true, MaximumSize = new Size(width - 30, 0), UseMnemonic = false };
                    link.ParseLinks(text);
                    link.LinkClicked += (s, e) =>
                    {
                        TaskDialog.LinkClicked?.Invoke(s, e);
                        TaskDialog.LinkClickedResult = true;
                        if (p.CloseOnLinkClick) Close();
                    };
                    lbl = link;
                }
                if (bold) lbl.Font = new Font(lbl.Font.FontFamily, lbl.Font.Size * 1.2f, FontStyle.Bold);
                // A text taller than half the screen (a stack trace) scrolls in a box of that height, so the box and its buttons stay on screen
                int maxHeight = Screen.PrimaryScreen.WorkingArea.Height / 2;
                if (lbl.GetPreferredSize(new Size(width - 30, 0)).Height <= maxHeight) flow.Controls.Add(lbl);
                else
                {
                    lbl.MaximumSize = new Size(width - 30 - SystemInformation.VerticalScrollBarWidth, 0);
                    var scroll = new Panel { AutoScroll = true, Size = new Size(width - 30, maxHeight) };
                    scroll.Controls.Add(lbl);
                    flow.Controls.Add(scroll);
                }
            };
            addText(p.MainInstruction, true);
            addText(p.Content, false);
            addText(p.ExpandedInfo, false);

            var radios = Split(p.RadioButtons);
            for (int i = 0; i < radios.Length; i++)
            {
                int index = i;
                var rb = new RadioButton { AutoSize = true, Text = radios[i], Checked = i == p.DefaultIndex };
                rb.CheckedChanged += (s, e) => { if (rb.Checked) RadioButtonResult = index; };
                if (rb.Checked) RadioButtonResult = i;
                flow.Controls.Add(rb);
            }
            var commands = Split(p.CommandButtons);
            for (int i = 0; i < commands.Length; i++)
            {
                int index = i;
                var cb = new Button { AutoSize = true, Text = commands[i] };
                cb.Click += (s, e) => { CommandButtonResult = index; answer(DialogResult.OK); };
                flow.Controls.Add(cb);
            }
            if (!string.IsNullOrEmpty(p.VerificationText))
            {
                Verification = new CheckBox { AutoSize = true, Text = p.VerificationText };
                flow.Controls.Add(Verification);
            }
            addText(p.Footer, false);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
            foreach (var r in TaskDialog.ButtonResults(p.Buttons).Reverse())
            {
                var b = new Button { Text = r.Item1, DialogResult = r.Item2 };
                b.Click += (s, e) => answer(b.DialogResult);
                buttons.Controls.Add(b);
                if (r.Item2 == DialogResult.Cancel || r.Item2 == DialogResult.No) CancelButton = b;
            }
            Controls.Add(flow);
            flow.Controls.Add(buttons);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Mono sizes the flow before its wrapped texts take their height: once laid out, it reaches its last item
            Load += (s, e) => { Control last = flow.Controls[flow.Controls.Count - 1]; flow.MinimumSize = new Size(0, last.Bottom + last.Margin.Bottom + flow.Padding.Bottom); };

            if (p.PromptTimeoutSeconds > 0)
            {
                var timer = new Timer { Interval = p.PromptTimeoutSeconds * 1000 };
                timer.Tick += (s, e) => { timer.Stop(); answer(p.PromptTimeoutAction); };
                Shown += (s, e) => timer.Start();
                FormClosed += (s, e) => timer.Dispose();
            }
        }

        private static string[] Split(string items) => string.IsNullOrEmpty(items) ? new string[0] : items.Split('|');

        public TaskDialogParams Params { get; }
        public CheckBox Verification { get; }
        public int RadioButtonResult { get; private set; } = -1;
        public int CommandButtonResult { get; private set; } = -1;
    }

    /// <summary>
    /// Shows task dialogs (always emulated with a WinForms window). The answers of the last modal
    /// dialog stay readable in the static result fields.
    /// </summary>
    public static class TaskDialog
    {
        public static bool ForceEmulationMode = true;
        public static int EmulatedFormWidth = 450;
        public static int DefaultPromptTimeoutSeconds = 0;
        public static float DPIX = 96, DPIY = 96;
        public static float DPIRatio = 1, DPIRatioX = 1, DPIRatioY = 1;
        /// <summary>Handler for links shown in dialogs.</summary>
        public static LinkLabelLinkClickedEventHandler LinkClicked;

        public static bool VerificationChecked;
        public static int RadioButtonResult = -1;
        public static int CommandButtonResult = -1;
        public static bool LinkClickedResult;

        /// <summary>
        /// Captions and results of a standard button set, in display order.
        /// </summary>
        public static Tuple<string, DialogResult>[] ButtonResults(eTaskDialogButtons buttons)
        {
            Func<string, DialogResult, Tuple<string, DialogResult>> b = Tuple.Create;
            switch (buttons)
            {
                case eTaskDialogButtons.None:
                case eTaskDialogButtons.YesNo:
                case eTaskDialogButtons.YesNoCustom: return new[] { b("&Yes", DialogResult.Yes), b("&No", DialogResult.No) };
                case eTaskDialogButtons.YesNoCancel: return new[] { b("&Yes", DialogResult.Yes), b("&No", DialogResult.No), b("Cancel", DialogResult.Cancel) };
                case eTaskDialogButtons.OKCancel: return new[] { b("OK", DialogResult.OK), b("Cancel", DialogResult.Cancel) };
                case eTaskDialogButtons.OK: return new[] { b("OK", DialogResult.OK) };
                case eTaskDialogButtons.Close: return new[] { b("&Close", DialogResult.OK) };
                case eTaskDialogButtons.Cancel: return new[] { b("Cancel", DialogResult.Cancel) };
                case eTaskDialogButtons.Continue: return new[] { b("&Continue", DialogResult.OK) };
                default: return new Tuple<string, DialogResult>[0];
            }
        }

        public static DialogResult ShowTaskDialogBox(TaskDialogParams p)
        {
            VerificationChecked = false;
            RadioButtonResult = -1;
            CommandButtonResult = -1;
            if (p.PromptTimeoutSeconds == 0) p.PromptTimeoutSeconds = DefaultPromptTimeoutSeconds;
            var form = new frmTaskDialog(p);
            if (!p.IsModal)
            {
                form.FormClosed += (s, e) => p.ModalessCloseAction?.Invoke(form.DialogResult);
                form.Show(p.Owner);
                return DialogResult.None;
            }
            using (form)
            {
                DialogResult result = form.ShowDialog(p.Owner);
                VerificationChecked = form.Verification?.Checked ?? false;
                RadioButtonResult = form.RadioButtonResult;
                CommandButtonResult = form.CommandButtonResult;
                return result;
            }
        }

        public static DialogResult ShowTaskDialogBox(IWin32Window Owner, string Title, string MainInstruction, string Content = null, string ExpandedInfo = null,
            string Footer = null, string VerificationText = null, string RadioButtons = null, string CommandButtons = null,
            eTaskDialogButtons Buttons = eTaskDialogButtons.YesNo, eSysIcons MainIcon = eSysIcons.Question, eSysIcons FooterIcon = eSysIcons.Information,
            int DefaultIndex = 0, Action<DialogResult> ModalessCloseAction = null, bool Modeless = false)
        {
            return ShowTaskDialogBox(new TaskDialogParams
            {
                Owner = Owner, Title = Title, MainInstruction = MainInstruction, Content = Content, ExpandedInfo = ExpandedInfo,
                Footer = Footer, VerificationText = VerificationText, RadioButtons = RadioButtons, CommandButtons = CommandButtons,
                Buttons = Buttons, MainIcon = MainIcon, FooterIcon = FooterIcon, DefaultIndex = DefaultIndex,
                ModalessCloseAction = ModalessCloseAction, IsModal = !Modeless,
            });
        }

        public static DialogResult MessageBox(string Title, string MainInstruction, string Content, string ExpandedInfo, string Footer,
            string VerificationText, eTaskDialogButtons Buttons, eSysIcons MainIcon, eSysIcons FooterIcon)
        {
            return ShowTaskDialogBox(null, Title, MainInstruction, Content, ExpandedInfo, Footer, VerificationText, null, null, Buttons, MainIcon, FooterIcon);
        }
    }
}
