using System;
using System.Windows.Forms;
using PRIRONOR.StoredData;
using PRIRONOR;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    #region Delegates
	/// <summary>
	/// Prototype delegate for event to handle the Alerts associated with this paintbar.
	/// Call this delegate when an alert occurs.
	/// </summary>
	public delegate bool PBAlertTriggerDelegate(PaintbarBase paintbar, int alertIndex, ref string alertXML, string alertMessage);

    /// <summary>
    /// A delegate prototype for the PBExecuteHotkey that is called.
    /// </summary>
    public delegate void PBExecuteHotkeyDelegate(Object ParentWindow, string HotkeyID, HotkeyPassedVars PassedVars);
    #endregion //delegates

    #region enums
    public enum PivotPeriodType
    {
        /// <summary>
        /// Zero is what an unset field of this type holds, so Default is the pivot period unless
        /// one is assigned.
        /// </summary>
        Default = 0,
        Weekly = 1,
        Monthly = 2,
        Yearly = 3,
        Daily = 4,
        Quarterly = 5,
        Expiration = 6,
        SemiYearly = 7
    }

    public enum VWAPPeriod
    {
        Visible = 0,
        All = 1,
        /// <summary>
        /// Values are explicit and not in listed order (Weekly is 4, Yearly is 2), so members can
        /// be reordered, but renumbering changes which member a stored or cast integer maps to.
        /// </summary>
        Weekly = 4,
        Yearly = 2,
        Monthly = 3,
        Quarterly = 5,
        OptExp = 6,
        Anchored = 7
    }

    /// <summary>
    /// The Value by Price period types. 
    /// </summary>
    public enum VbPPeriodType
    {
        /// <summary>
        /// Yearly is zero, so it is the value an unset field of this type holds.
        /// </summary>
        Yearly = 0,
        Visible = 1,
        Monthly = 2,
        Weekly = 3,
        Quarterly = 4,
        OptExp = 5
    }
    #endregion //enums
}
