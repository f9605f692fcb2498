/*
 * Declares an exception that adds nothing to System.Exception and forwards an optional message and
 * inner exception to its base constructors.
 */
using System;

namespace PRIRONOR.RegWin
{
    [Serializable]
    public class NonUIThreadException : System.Exception
    {
        public NonUIThreadException()
            : base() { }
        public NonUIThreadException(string message)
            : base(message) { }
        public NonUIThreadException(string message, System.Exception inner)
            : base(message, inner) { }
        /// <summary>
        /// Lets serializers rebuild the exception from stored data, together with the Serializable
        /// attribute.
        /// </summary>
        protected NonUIThreadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        :base(info, context)
        { }
    }
}
