namespace PRIRONOR.HelpProvider
{
	/// <summary>
	/// A window that names its own help context; HelpSystem uses HelpCustomContext, when set, in
	/// place of the window's type name.
	/// </summary>
	public interface IHelpContext
	{
		string HelpCustomContext { get; set; }
	}
}
