namespace PRIRONOR
{
	/// <summary>
	/// The display groups of the content windows (MTManagedWindow.DisplayGroup; 999 for windows
	/// of none): windows showing index symbols, application windows not tied to a symbol, and
	/// windows that follow a symbol link colour.
	/// </summary>
	public static class DisplayGroups
	{
		public const int IndexSymbols = 10;
		public const int App = 20;
		public const int SymLinked = 30;
	}

	/// <summary>
	/// The display group whose windows show the link colour choice on their tool bar.
	/// </summary>
	public static class toolBarDisplayGroup
	{
		public const int Color = DisplayGroups.SymLinked;
	}
}
