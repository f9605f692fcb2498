/*
 * A notification window with the base behaviour and a 292 by 94 client area.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.TaskbarNotifier {
   public class TBNotifyWinGeneral : TBNotifyWinBase {
      public TBNotifyWinGeneral() {
         InitializeComponent();
      }

      private void InitializeComponent() {
         SuspendLayout();
         ClientSize = new Size( 292, 94 );
         Location = new Point( 0, 0 );
         Name = "TBNotifyWinGeneral";
         ResumeLayout( false );
      }
   }
}
