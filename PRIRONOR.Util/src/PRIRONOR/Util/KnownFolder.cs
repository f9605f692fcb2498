namespace PRIRONOR.Util
{
	//https://social.msdn.microsoft.com/Forums/vstudio/en-US/94041f0b-cb9b-4449-8bd8-6d2de12cdf31/open-the-downloads-windows-folder-using-winapi?forum=csharpgeneral

	/// <summary>
	/// Values that represent Windows Shell's Known Folders.
	/// </summary>
	public enum KnownFolder
	{
		/// <summary>Contacts</summary>
		Contacts,
		/// <summary>Desktop</summary>
		Desktop,
		/// <summary>Documents</summary>
		Documents,
		/// <summary>Downloads</summary>
		Downloads,
		/// <summary>Favorites</summary>
		Favorites,
		/// <summary>Links</summary>
		Links,
		/// <summary>Music</summary>
		Music,
		/// <summary>Pictures</summary>
		Pictures,
		/// <summary>SavedGames</summary>
		SavedGames,
		/// <summary>SavedSearches</summary>
		SavedSearches,
		/// <summary>Videos</summary>
		Videos
	}
}
