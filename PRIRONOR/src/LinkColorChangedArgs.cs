using System;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// A window's symbol link colour changed from OldValue to NewValue.
	/// </summary>
	public class LinkColorChangedArgs : EventArgs
	{
		public MTLinkColor OldValue { get; private set; }
		public MTLinkColor NewValue { get; private set; }

		public LinkColorChangedArgs(MTLinkColor oldValue, MTLinkColor newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}

	public delegate void LinkColorChangedEventHandler(object sender, LinkColorChangedArgs e);
}
