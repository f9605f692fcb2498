// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
namespace C1.Win.C1Command
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
}
