using System.Linq;
using System.Windows.Forms;
using PRIRONOR.TaskDialog;
using Xunit;

namespace PRIRONOR.Tests.Part004
{
    public class TaskDialogTests
    {
        // a box a window owns (a plan's refusal over a chart) is modeless: its OK closes it with that answer
        [Fact]
        public void ModelessBox_ClosesOnItsOK()
        {
            DialogResult closedWith = DialogResult.None;
            var p = new TaskDialogParams { Title = "t", MainInstruction = "m", Buttons = eTaskDialogButtons.OK, IsModal = false, PromptTimeoutSeconds = 30, ModalessCloseAction = r => closedWith = r };
            Assert.Equal(DialogResult.None, PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(p));
            var box = Application.OpenForms.OfType<frmTaskDialog>().Single(f => f.Params == p);
            box.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single().PerformClick();
            Assert.True(box.IsDisposed);
            Assert.Equal(DialogResult.OK, closedWith);
        }
    }
}
