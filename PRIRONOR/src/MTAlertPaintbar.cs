using System;
using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// Paintbar alerts (or alert: alert, or scan alert
	/// </summary>
	[Serializable]
	public class MTAlertPaintbar : MTAlertBase
	{
		/// <summary>
		/// Marks a special case for a "SCAN" style paintbar alert.  This affects behaviors in certain places--and also overrides the AlertType.
		/// </summary>
		public bool IsScan = false;

		/// <summary>
		/// Constructor for the MTAlertPaintbar class.
		/// </summary>
		public MTAlertPaintbar()
		{
			// New paintbar alerts notify with a popup window and a row highlight by default.
			this.NotifyFlags = MTAlertNotifyFlags.PopupWindow | MTAlertNotifyFlags.HighlightRow;
		}

		/// <summary>
		/// This is an override which will return the correct flag depending on whether this is a SCAN alert or not.
		/// </summary>
		public override MTAlertType AlertType
		{
			// The alert type comes only from IsScan, so assigning AlertType has no effect.
			get { return IsScan ? MTAlertType.Scan : MTAlertType.Paintbar; }
			set { }
		}

		/// <summary>
		/// The real name/key of the Paintbar alert to map to in the AlertData.
		/// </summary>
		public string PBAlertName { get; set; }

		/// <summary>
		/// Clones this alerttrigger for the event passed in
		/// </summary>
		/// <returns>The copy</returns>
		public override MTAlertBase Copy()
		{
			return this.CopyTo(new MTAlertPaintbar());
		}

		/// <summary>
		/// Copies this object to an existing target object
		/// </summary>
		/// <param name="passedTarget">The destination object</param>
		public override MTAlertBase CopyToCore(MTAlertBase passedTarget)
		{
			// Both the name and the scan flag are copied so that a copy keeps the same alert type.
			if (passedTarget is MTAlertPaintbar)
			{
				MTAlertPaintbar target = passedTarget as MTAlertPaintbar;

				target.PBAlertName = this.PBAlertName;
				target.IsScan = this.IsScan;
			}

			return base.CopyToCore(passedTarget);
		}
	}
}
