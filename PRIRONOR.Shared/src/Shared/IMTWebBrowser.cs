namespace PRIRONOR.Browser
{
    /// <summary>
    /// The web browser control a login window shows its pages in.
    /// </summary>
    public interface IMTWebBrowser
    {
    }
}
