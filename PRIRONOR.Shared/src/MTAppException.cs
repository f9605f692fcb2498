using System;

namespace PRIRONOR
{
    /// <summary>
    /// Application exception carrying an error id
    /// </summary>
    public class MTAppException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_errorID">Error id</param>
        /// <param name="_errorMessage">Error message</param>
        public MTAppException(string _errorID, string _errorMessage)
            : base(_errorMessage)
        {
            // ErrorID is stored as given; null or empty ids are accepted, so callers reading
            // ErrorID must allow for them.
            ErrorID = _errorID;
        }

        /// <summary>
        /// Constructor with inner exception
        /// </summary>
        /// <param name="_errorID">Error id</param>
        /// <param name="_errorMessage">Error message</param>
        /// <param name="_innerException">Inner exception</param>
        public MTAppException(string _errorID, string _errorMessage, Exception _innerException)
            : base(_errorMessage, _innerException)
        {
            // Same as the two-argument constructor; the inner exception is kept by the base
            // Exception for logging.
            ErrorID = _errorID;
        }

        /// <summary>
        /// Error id
        /// </summary>
        public string ErrorID { get; private set; }
    }
}
