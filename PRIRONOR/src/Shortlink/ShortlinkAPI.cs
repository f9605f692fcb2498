using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR.Shortlink
{
}
