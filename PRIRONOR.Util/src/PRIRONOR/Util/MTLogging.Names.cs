namespace PRIRONOR.Util
{
    public static partial class MTLogging
    {
        /// <summary>
        /// Log level at which debug detail is written (see Level).
        /// </summary>
        public const int DEBUG = 20;

        /// <summary>
        /// Trace categories, short names of CAT_Info, CAT_Warning and CAT_Error.
        /// </summary>
        public const string INFO = CAT_Info;
        public const string INF = CAT_Info;
        public const string WARN = CAT_Warning;
        public const string ERRR = CAT_Error;
    }
}
