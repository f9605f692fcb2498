using System.Windows.Forms;
using StoredData;
using Data;
using PRIRONOR.Trading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using PRIRONOR.Client;
using Microsoft.Win32;
using NetConnections;
using PRIRONOR.Util;
using PRIRONOR.MTControl;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {        
    }
}
