// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
namespace C1.Win.C1Ribbon
{
    /// <summary>Styles in the library's order; callers cast them to int (C1VisualStyleColors, MTThemes: 4 Black, 5 Blue, 6 Silver).</summary>
    public enum VisualStyle
    {
        Custom = 0,
        Office2007Black = 1,
        Office2007Blue = 2,
        Office2007Silver = 3,
        Office2010Black = 4,
        Office2010Blue = 5,
        Office2010Silver = 6,
        Windows7 = 7,
        Aqua = 8,
    }
}
