using System;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Message and GetBaseException return only what was passed to the constructor, so Message can
    /// be null; GetBaseException returns this exception when none was passed.
    /// </summary>
    public class VirtualTicksException : Exception
    {
        private string _message = null;
        private Exception _baseEx = null;

        public VirtualTicksException() :base()
        {
        }
        public VirtualTicksException(string message) : this()
        {
            _message = message;
        }
        public VirtualTicksException(string paramName, string message) : this()
        {
            ParamName = paramName;
            _message = message;
        }

        public VirtualTicksException(Exception ex) : this()
        {
            _baseEx = ex;
        }
        public VirtualTicksException(Exception ex, string message) : this(ex)
        {
            _message = message;
        }
        public VirtualTicksException(Exception ex, string paramName, string message) : this(ex)
        {
            ParamName = paramName;
            _message = message;
        }

        /// <summary>
        /// Null when constructed without a message.
        /// </summary>
        public override string Message => _message;
        public string ParamName { get; private set; }
        
        public override Exception GetBaseException()
        {
            return _baseEx ?? this;
        }


    }
}
