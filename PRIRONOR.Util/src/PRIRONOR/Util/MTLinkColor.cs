using System.ComponentModel;

namespace PRIRONOR.Util
{
	public enum MTLinkColor
	{
		None,
		Blue,
		Green,
		Red,
		Cyan,
		Brown,
		Black,
		Gray,
		Pink,
		Purple,
		/// <summary>
		/// Embedded resources named Pin&lt;Name&gt;Cursor follow these names. Renaming a member
		/// breaks the cursor lookup.
		/// </summary>
		[Description("Lawn Green")] LawnGreen, //this will just use a plain green - paler than pure green
		Maroon,
		Yellow,
		Olive,
		Iris,
		Tan,
		Apricot,
		Beige,
		Mint,
		Lime,
		Salmon,
		[Description("Neon Pink")]NeonPink,
		Crimson,
		Khaki,
		Teal,
		Chocolate,
		[Description("Active Window")] Active, //this will just use text color - maybe a darker version of the window color
		/// <summary>
		/// Loops running to LAST include Active. Move LAST if a colour is added after Active.
		/// </summary>
		LAST = Active,
		// Kinds the program's files name past LAST: the option-symbol link of the option chain, and the
		// end marker that sizes per-colour tables.
		OptionSymbol = Active + 1,
		NULL = Active + 2,
	}
}
