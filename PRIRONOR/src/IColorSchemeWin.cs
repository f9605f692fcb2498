namespace PRIRONOR
{
    /// <summary>
    /// A window whose grid colors follow a color scheme; changing a scheme's colors re-applies it
    /// to every such window.
    /// </summary>
    public interface IColorSchemeWin
    {
        void SetColorScheme(string colorSchemeID);
    }

    /// <summary>
    /// A saved layout that names the color scheme of its window.
    /// </summary>
    public interface IColorSchemeLayout
    {
        string ColorSchemeID { get; set; }
    }
}
