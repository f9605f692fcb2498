// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Windows.Forms;

namespace C1.Win.Calendar
{
    /// <summary>The date box of this namespace: the input library's date box.</summary>
    public class C1DateEdit : C1.Win.C1Input.C1DateEdit
    {
    }

    public class C1Calendar : MonthCalendar { }
}
