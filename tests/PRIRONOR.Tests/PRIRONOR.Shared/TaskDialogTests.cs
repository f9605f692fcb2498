/*
 * Drives TaskDialog boxes shown modelessly, then reaches into the frmTaskDialog form to press its
 * button or measure its layout. ShowTaskDialogBox returns at once for a modeless box. The form is
 * then found in Application.OpenForms by matching its Params object. Its first control holds a
 * single FlowLayoutPanel with the buttons.
 */
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.TaskDialog;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class TaskDialogTests
    {
        // a box a window owns (a plan's refusal over a chart) is modeless: its OK closes it with that answer
        [Fact]
        public void ModelessBox_ClosesOnItsOK()
        {
            DialogResult closedWith = DialogResult.None;
            var p = new TaskDialogParams { Title = "t", MainInstruction = "m", Buttons = eTaskDialogButtons.OK, IsModal = false, PromptTimeoutSeconds = 30, ModalessCloseAction = r => closedWith = r };
            // A modeless call returns None straight away; the real answer arrives later through
            // ModalessCloseAction.
            Assert.Equal(DialogResult.None, PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(p));
            var box = Application.OpenForms.OfType<frmTaskDialog>().Single(f => f.Params == p);
            // The buttons sit in the only FlowLayoutPanel inside the form's first control, and
            // with eTaskDialogButtons.OK there is exactly one.
            box.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single().PerformClick();
            // PerformClick raises Click synchronously. So by these checks the box must already be
            // disposed and the close action already called with OK.
            Assert.True(box.IsDisposed);
            Assert.Equal(DialogResult.OK, closedWith);
        }

        // an error with a stack trace longer than the screen: the box fits the screen, its text scrolls, its OK button is on screen
        [Fact]
        public void LongText_FitsTheScreen_TextScrolls_ButtonOnScreen()
        {
            // 150 trace lines, meant to be taller than the working area so the layout has to
            // shrink and scroll.
            string trace = string.Join("\n", Enumerable.Range(0, 150).Select(i => $"  at PRIRONOR.Arbitrage.ArbitrageWindow.Step{i} () [0x00010] in <0>:0"));
            var p = new TaskDialogParams { Title = "Error", MainInstruction = "encountered an Error", Content = "System.Net.WebException", ExpandedInfo = trace, Buttons = eTaskDialogButtons.OK, MainIcon = eSysIcons.Error, IsModal = false };
            PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(p);
            var box = Application.OpenForms.OfType<frmTaskDialog>().Single(f => f.Params == p);
            try
            {
                // DoEvents lets pending layout and show messages run before any bounds are read.
                Application.DoEvents();
                var screen = Screen.FromControl(box).WorkingArea;
                var flow = box.Controls[0];
                var ok = flow.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single();
                Assert.True(screen.Contains(box.Bounds), $"box {box.Bounds} on screen {screen}");
                Assert.True(screen.Contains(ok.RectangleToScreen(ok.ClientRectangle)), $"OK at {ok.RectangleToScreen(ok.ClientRectangle)}");
                // The full trace must sit in a Label inside an AutoScroll panel, so the extra
                // height scrolls instead of stretching the box.
                Assert.Contains(flow.Controls.OfType<Panel>(), c => c.AutoScroll && c.Controls.OfType<Label>().Any(l => l.Text == trace));
            }
            finally { box.Close(); }
        }
    }
}
