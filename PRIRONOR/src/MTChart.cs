using System.Windows.Forms;
using PRIRONOR.Shared;
using Steema.TeeChart;

namespace PRIRONOR
{
    /// <summary>
    /// The chart control of a chart window: a TChart that hands the keys it processes to its window
    /// (CustProcessCmdKey), so chart shortcuts work while the chart has the focus.
    /// </summary>
    public class MTChart : TChart
    {
        public CustProcessCmdKeyHandler CustProcessCmdKey;

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = base.ProcessCmdKey(ref msg, keyData);
            var handler = CustProcessCmdKey;
            return handler != null ? handler(ref msg, keyData, result) : result;
        }
    }
}
