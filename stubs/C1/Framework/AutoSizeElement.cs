// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
namespace C1.Framework
{
    public enum AutoSizeElement { None, Width, Height, Both }
}
