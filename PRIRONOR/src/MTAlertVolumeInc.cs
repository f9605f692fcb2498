using System;
using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// Volume Incr (or decr) alerts.   Volume is accumulated over the time-frame of the chart.
	/// </summary>
	[Serializable]
	public class MTAlertVolumeInc : MTAlertBase
	{
		/// <summary>
		/// Minimal daily volume to allow the alert to trigger
		/// </summary>
		public double MinVolume { get; set; }

		/// <summary>
		/// Clones this alerttrigger for the event passed in
		/// </summary>
		/// <returns>The copy</returns>
		public override MTAlertBase Copy()
		{
			return this.CopyTo(new MTAlertVolumeInc());
		}

		/// <summary>
		/// MinVolume is only copied when the target is also a volume alert; the base fields are
		/// copied in every case.
		/// </summary>
		public override MTAlertBase CopyToCore(MTAlertBase passedTarget)
		{
			if (passedTarget is MTAlertVolumeInc)
			{
				MTAlertVolumeInc target = passedTarget as MTAlertVolumeInc;

				// The handler compares MinVolume with the last minute's volume, not the daily
				// volume.
				target.MinVolume = this.MinVolume;
			}

			return base.CopyToCore(passedTarget);
		}

		/// <summary>
		/// Factors added
		/// </summary>
		/// <param name="compareAlert">The alert obj to compare</param>
		public override bool IsEqualCore(MTAlertBase compareAlert)
		{
			// Alerts that differ only in MinVolume count as different.
			if (base.IsEqualCore(compareAlert) && compareAlert is MTAlertVolumeInc)
			{
				MTAlertVolumeInc target = compareAlert as MTAlertVolumeInc;
				if (target.MinVolume == this.MinVolume)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Constructor for the MTAlertVolumeInc class.
		/// </summary>
		public MTAlertVolumeInc()
		{
		}
	}
}
