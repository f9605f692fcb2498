using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Header at the start (page 0) of the stored-data file, read and written as raw bytes. It
	/// ends with the fixed table of the symbol pages, one slot per symbol.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	unsafe public struct FileHeader
	{
		public SavedPropEnum SavedProperly;
		public int FileVersion;
		public VersionStruct AppVersion;
		/// <summary>
		/// 64 or 32: the bitness of the process that wrote the file.
		/// </summary>
		public short x64;
		internal HeaderFlags Flags;
		public int TickSize;
		public int TicksPerDataPage;
		public int DataPageSize;
		public long Capacity;
		/// <summary>
		/// The next page never used yet; pages below it are either filled or on the free list.
		/// </summary>
		public int LastFilled;
		public int FirstEmptyPage;
		public int NumFilled;
		public int NumEmpty;
		public int NumSymbols;
		public int MaxStoredDays;
		public DateTime LastCapIncreaseDT;
		public long LastCapIncreasePages;
		public fixed int SymbolPage[SData.MAX_NUM_SYMBOLS];
	}
}
