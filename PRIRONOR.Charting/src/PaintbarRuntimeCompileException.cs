/*
 * Exception for a failed runtime paintbar compile; it keeps the compiler's error collection and
 * can render it as text.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;

namespace PRIRONOR.Charting
{
    public class PaintbarRuntimeCompileException : Exception
    {
        public PaintbarRuntimeCompileException(CompilerErrorCollection compileErrors)
            : base("Runtime Paintbar compiling failed")
        {
            CompileErrors = compileErrors;
        }
        public PaintbarRuntimeCompileException(string message, CompilerErrorCollection compileErrors)
            : base(message)
        {
            CompileErrors = compileErrors;
        }

        public CompilerErrorCollection CompileErrors { get; private set; }
        public string CompileErrorsStr
        {
            get
            {
                StringBuilder SB = new StringBuilder();
                bool first = true;
                // Produces one line per error, with line breaks only between entries; an empty
                // collection gives an empty string, and a null one makes the foreach throw.
                foreach (System.CodeDom.Compiler.CompilerError compileError in CompileErrors)
                {
                    if (!first) SB.AppendLine(); else first = false;
                    // The first number in the parentheses is the error's Column and the second is
                    // its Line.
                    SB.AppendFormat("Compile Error at ({0},{1}): Error# {2}: {3}",
                        compileError.Column,
                        compileError.Line,
                        compileError.ErrorNumber,
                        compileError.ErrorText);
                }
                return SB.ToString();
            }
        }
    }
}
