using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using PRIRONOR.Scripting;
using PRIRONOR.Streamer;
using System.Security.Cryptography.X509Certificates;
using C1.Win.Calendar;
using System.Security.Policy;

namespace PRIRONOR.Scripting
{
}
