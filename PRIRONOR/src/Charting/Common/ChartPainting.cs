using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using PRIRONOR.Charting;

namespace PRIRONOR.Charting.Common
{
}
