namespace PRIRONOR
{
    /// <summary>
    /// The name the program gives itself in agreements and notices.
    /// </summary>
    public static class Brand
    {
        public static string LegalOwner { get { return MTSettings.AppName; } }
    }
}
