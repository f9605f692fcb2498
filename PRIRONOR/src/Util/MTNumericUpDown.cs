using System.Windows.Forms;

namespace PRIRONOR.Util
{
    /// <summary>
    /// The numeric spin box of the program's panels: whole numbers shown with thousands
    /// separators (a volume such as 100,000,000 reads at a glance).
    /// </summary>
    public class MTNumericUpDown : NumericUpDown
    {
        public MTNumericUpDown()
        {
            ThousandsSeparator = true;
            DecimalPlaces = 0;
        }
    }
}
