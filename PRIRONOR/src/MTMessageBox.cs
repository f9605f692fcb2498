namespace PRIRONOR
{
    /// <summary>
    /// Common parts of the program's message boxes.
    /// </summary>
    public static class MTMessageBox
    {
        /// <summary>The title message boxes name the program with.</summary>
        public static string Title { get { return MTSettings.AppName; } }
    }
}
