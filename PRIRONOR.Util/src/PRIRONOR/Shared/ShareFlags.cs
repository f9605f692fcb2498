using System;

namespace PRIRONOR.Shared
{
	[Flags]
	public enum ShareTypes
	{
		/// <summary>
		/// Values are single bits so several targets can be combined, for example Email | SMS =
		/// 0x0C.
		/// </summary>
		None = 0x00,
		File = 0x01, //not used
		Clipboard = 0x02, //not used
		Email = 0x04,
		SMS = 0x08,
		Twitter = 0x10,
		StockTwits = 0x20,
		Facebook = 0x40,
		Trading = 0x80,

		// Other spellings used by the program's files (aliases).
		Unknown = None,
		Save_To_File = File,
		Copy_To_ClipBoard = Clipboard,
		Text = SMS,
		Tweet = Twitter,
		Stocktwit = StockTwits,
	}

	[Flags]
	public enum ShareFlags
	{
		None = 0x00,
		Image = 0x01,
		Text = 0x02,
		ShortText = 0x04,
		SelectedText = 0x08,
		TextDelimiter = 0x10,
		TextHeaders = 0x20,
		HTML = 0x40,

		// Other spellings used by the program's files (aliases).
		SupportsImage = Image,
		SupportsText = Text,
		SupportsTextShort = ShortText,
		SocialMedia = ShortText,
		Message = Text,
		// Kinds the program's files name that no member above covers.
		GoogleEarth = 0x80,
		BalancesPanel = 0x100,
		LevelII = 0x200,
		TradeTicket = 0x400,
		QTYTabs = 0x800,
		// Other spellings used by the program's files (aliases, after the members so those keep their names).
		Snapshot = Image,
		Email = Text,
		Classic = SelectedText,
		All = Image|Text|ShortText|SelectedText|TextDelimiter|TextHeaders|HTML|GoogleEarth,
	}
}
