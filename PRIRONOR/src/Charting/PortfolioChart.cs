using System.Windows.Forms;

using System.Xml.Serialization;
using PRIRONOR.Util;
using Steema.TeeChart.Functions;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Charting.Common;

namespace PRIRONOR.Charting
{
}
