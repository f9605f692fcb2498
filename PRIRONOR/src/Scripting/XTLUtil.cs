using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace PRIRONOR.Scripting
{
}
