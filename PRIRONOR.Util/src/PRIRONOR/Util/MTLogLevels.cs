namespace PRIRONOR.Util
{
    /// <summary>
    /// Named logging levels: a message is written when the set level is at least the value
    /// (MTLogging.Level). Errors are always written.
    /// </summary>
    public enum LogLevels
    {
        Error = 0,
        Warning = 5,
        Info = 10,
        Detailed = 20,
        Verbose = 100,
    }

    /// <summary>
    /// The logging level at which an area's trace lines are written.
    /// </summary>
    public enum LogTypes
    {
        RawDataWindow = 20,
        PopulateRawDataWindow = 30,
    }
}
