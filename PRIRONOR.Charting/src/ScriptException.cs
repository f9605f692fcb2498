/*
 * ScriptException carries an error code, a script ID and a symbol along with its message. When the
 * error code is blank, the message is prefixed with the script ID and symbol; when a code is
 * given, the message is used unchanged. The first constructor takes its message from the inner
 * exception, so it needs a non-null ex, or reading ex.Message throws NullReferenceException.
 */
using System;

namespace PRIRONOR.Charting
{
    public class  ScriptException:Exception
    {

        public ScriptException(Exception ex,string errorCode, string scriptID, string symbol) : this(ex, errorCode, ex.Message, scriptID, symbol)
        {

        }

        /// <summary>
        /// Keeps ex as InnerException; blank means null, empty or whitespace only.
        /// </summary>
        public ScriptException(Exception ex, string errorCode, string message, string scriptID, string symbol) : base(
            String.IsNullOrWhiteSpace(errorCode) ? $"Script Exception ScriptID={scriptID} Symbol={symbol}: {message}" : message
            , ex)
        {
            this.ErrorCode = errorCode;
            this.ScriptID = scriptID;
            this.Symbol = symbol;
        }

        /// <summary>
        /// Builds the message the same way as the constructor above, but with no inner exception.
        /// </summary>
        public ScriptException( string message, string errorCode, string scriptID, string symbol) : base(
            String.IsNullOrWhiteSpace(errorCode) ? $"Script Exception ScriptID={scriptID} Symbol={symbol}: {message}" : message
            )
        {
            this.ErrorCode = errorCode;
            this.ScriptID = scriptID;
            this.Symbol = symbol;
        }

        public string ErrorCode { get; private set; }
        public string ScriptID { get; private set; }
        public string Symbol { get; private set; }

    }

}
