using System;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Sent with a SymbolData change notification: what kind of change happened.
	/// </summary>
	public class SymbolDataEventArgs : EventArgs
	{
		public SymbolDataChangeType ChangeType { get; }

		public SymbolDataEventArgs(SymbolDataChangeType changeType)
		{
			ChangeType = changeType;
		}
	}
}
