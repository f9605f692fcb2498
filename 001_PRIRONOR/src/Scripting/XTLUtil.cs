using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using FastColoredTextBoxNS;

namespace PRIRONOR.Scripting
{
}
