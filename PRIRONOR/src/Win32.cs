namespace PRIRONOR
{
    /// <summary>
    /// Windows message numbers the windows' message filters compare against.
    /// </summary>
    internal static class Win32
    {
        public enum WM
        {
            MOUSEWHEEL = 0x020A,
        }
    }
}
