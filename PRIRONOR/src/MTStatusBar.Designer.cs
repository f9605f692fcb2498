#region Using Directives

using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

#endregion

namespace PRIRONOR
{
  public partial class MTStatusBar : C1.Win.C1Ribbon.C1StatusBar
  {
    private void InitializeComponent()
    {
      ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
      this.SuspendLayout();
      // 
      // MTStatusBar
      // 
      ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
