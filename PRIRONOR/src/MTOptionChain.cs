using PRIRONOR.Streamer;
using PRIRONOR.Util;
using System.Windows.Forms;
using PRIRONOR.Shared;
using System.Drawing.Printing;

namespace PRIRONOR
{
}
