using System;
using System.CodeDom.Compiler;
using System.Text;

namespace PRIRONOR
{
    /// <summary>
    /// Thrown by RuntimeScript.Compile when a script (indicator, paintbar, site script) does not
    /// compile; carries the compiler's error list.
    /// </summary>
    public class RuntimeCompileException : Exception
    {
        public RuntimeCompileException(CompilerErrorCollection compileErrors)
            : base("Runtime compiling failed")
        {
            CompileErrors = compileErrors;
        }

        public RuntimeCompileException(string message, CompilerErrorCollection compileErrors)
            : base(message)
        {
            CompileErrors = compileErrors;
        }

        public CompilerErrorCollection CompileErrors { get; private set; }

        /// <summary>the errors, one a line: "(line,column): Error# number: text"</summary>
        public string CompileErrorsStr
        {
            get
            {
                StringBuilder SB = new StringBuilder();
                if (CompileErrors == null) return "";
                foreach (CompilerError compileError in CompileErrors)
                {
                    if (SB.Length > 0) SB.AppendLine();
                    SB.AppendFormat("Compile Error at ({0},{1}): Error# {2}: {3}", compileError.Line, compileError.Column, compileError.ErrorNumber, compileError.ErrorText);
                }
                return SB.ToString();
            }
        }
    }
}
