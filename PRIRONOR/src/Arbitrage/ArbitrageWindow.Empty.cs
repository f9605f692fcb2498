using System.Windows.Forms;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PRIRONOR.Util;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {        
    }
}
