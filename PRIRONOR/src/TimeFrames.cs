using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// A list of trading time frames: the program's (timeframes.xml in the app data) or the
	/// user's own (<user>_timeframes.xml). Looked up by ID or by position.
	/// </summary>
	public class TimeFrames : MTConfigBase
	{
		public List<TimeFrame> Items = new List<TimeFrame>();

		public int Count => Items.Count;

		public TimeFrame this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;

		public TimeFrame this[string id] => string.IsNullOrWhiteSpace(id) ? null : Items.FirstOrDefault(X => X.ID == id);

		/// <summary>
		/// Marks every time frame of this list as the user's own.
		/// </summary>
		public void SetUserDefined()
		{
			foreach (TimeFrame tf in Items) tf.Flags |= MiscRecFlag.UserDefined;
		}
	}
}
