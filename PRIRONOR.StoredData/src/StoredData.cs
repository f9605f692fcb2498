/*
 * Holds the low-level layout types and contracts for a tick store built on memory-mapped files, in
 * which a symbol's ticks sit on numbered pages linked forward and back. HeaderFlags and the two
 * fixed-layout structs describe raw file regions. ISData is the store: it opens or creates the
 * mapping, finds or adds symbols, and reads, writes, deletes and relinks ticks on pages.
 * ITickIndexer and ISymbolData give per-symbol read access to those ticks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static PRIRONOR.StoredData.SData;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.StoredData
{
    #region HeaderFlags
    [Flags]
    enum HeaderFlags : uint
    {
        [Description("None")]
        None = 0x00,
        NeedConsolidate = 0x01,
        NeedValidate = 0x02,
        /// <summary>
        /// 0x03 has both the NeedConsolidate and NeedValidate bits set, so a HasFlag test for
        /// either of those also succeeds on this value.
        /// </summary>
        NeedClearLastBackfillTime = 0x03,
    }
    #endregion
    #region HeaderV1
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    unsafe public struct FileHeaderBottom
    {
        /// <summary>
        /// A fixed inline array of 20,000 Int32 values (80,000 bytes), packed with no padding so it
        /// can be laid directly over the mapped bytes.
        /// </summary>
        public fixed int SymbolPage[20000];
    }
    #endregion
    #region SymbolPage
    [StructLayout(LayoutKind.Explicit)]
    unsafe internal struct PageHeader
    {
        /// <summary>
        /// Kept as a constant so that code can reach TicksInPage by its byte offset in a page, and
        /// it also serves as that field's FieldOffset.
        /// </summary>
        public const int TicksInPagePositionInPage = 14;

        [FieldOffset(0)]
        public Int32 NextPage;
        [FieldOffset(4)]
        public Int32 PrevPage;
        [FieldOffset(8)]
        public Int32 TotalDeleted;
        /// <summary>
        /// PageFlags is a UInt16, so it takes bytes 12 and 13 and ends exactly where TicksInPage
        /// begins at 14.
        /// </summary>
        [FieldOffset(12)]
        public PageFlags Flags;
        [FieldOffset(TicksInPagePositionInPage)]
        public Int32 TicksInPage;
    }
    #endregion
    #region IStoredData
    /// <summary>
    /// Page operations take a page number and, for ticks, a slot number within that page; the
    /// overloads without a SymbolData relink pages by number alone.
    /// </summary>
    public interface ISData
    {
        bool IsOpen { get; }
        void Dispose();

        SymbolData FindSymbolItem(MTSymbol symbol, bool LockData = true);
        SymbolData FindSymbolItem(string symbol, bool LockData = true);
        SymbolData GetSymbolItem(int Ind);
        SymbolData AddSymbolItem(MTSymbol symbol);

        
        string MMFFileName { get; }
        string MMFQualifiedFileName { get; }

        void EmptyPage(int PageNum, int NumPages);

        void SaveSymbolData(SymbolData symbol, bool noLock = false);
        
        int TicksPerPage { get; }
        int MaxStoredDays { get; set; }

        /// <summary>
        /// Copies TicksToCopy quotes, starting at Ticks[ArrayIndex], into the page beginning at
        /// slot TickNum.
        /// </summary>
        void AddTicksToPage(SymbolData Symbol, int PageNum, int TickNum, TickQuote[] Ticks, int ArrayIndex, int TicksToCopy);
        void AddTickToPage(SymbolData Symbol, int PageNum, int TickNum, TickQuote Tick);
        int DeleteTicksOnPage(SymbolData Symbol, int PageNum, IEnumerable<int> TickNums);

        void UpdatePageNext(SymbolData Symbol, int PageNum, int newNextPage);
        void UpdatePageNext(int PageNum, int newNextPage);
        void UpdatePageLinks(SymbolData Symbol, int PageNum, int newPrevPage, int newNextPage);
        void UpdatePageLinks(int PageNum, int newPrevPage, int newNextPage);

        SData.TickIndexer Ticks { get; }

        TickQuote GetTickFromPage(SymbolData Symbol, int PageNum, int TickNum);
        /// <summary>
        /// Generic over any struct, so the same call can fill arrays of types other than TickQuote;
        /// it returns an int count.
        /// </summary>
        int GetTicksFromPage<T>(SymbolData Symbol, int PageNum, int startTickNum, int endTickNum, T[] tickArray, int arrayStartIndex) where T : struct;

        /// <summary>
        /// Closes all of the Memory Mapped Files
        /// </summary>
        void CloseMMF();
        /// <summary>
        /// Creates a memory mapped file for 
        /// use by the application
        /// </summary>
        void CreateMMF(string filename = null, int TicksPerPage = 1, long InitialCapacity = 1);
        /// <summary>
        /// Opens a memory mapped file for use 
        /// by the application
        /// </summary>
        /// <param name="filename">name of memory mapped file</param>
        void OpenMMF(string filename = null);

        string DataFolder { get; set; }
    }

    public interface ITickIndexer
    {
        TickQuote this[int tickIndex] { get; }
    }

    /// <summary>
    /// Joins three shared interfaces with read-only quote fields, the symbol's flags and the
    /// change-notification hooks.
    /// </summary>
    public interface ISymbolData : IMTExposedSymbolData, ICostMult, IMTData
    {
        string Symbol { get; }

        int NumTicks { get; }
        ITickIndexer Ticks { get; }

        char AskTick { get; }
        char BidTick { get; }

        double ChangeHigh52PT { get; }
        double ChangeLow52PT { get; }
        double ChangeOp { get; }
        double DayRangePT { get; }
        double Range52PT { get; }
        double VolPT { get; }

        ShortableEnum Shortable { get; }
        string TimeFrameID { get; }
        DateTime TimeStamp { get; }

        SymbolDataFlag SymbolFlags { get; }
        SymbolDataChangeType LastNotifyChangeType { get; }
        SymbolDataChangeType UpdateLastNotifyChangeType(SymbolDataChangeType newValue);
        void NotifySync(SymbolDataChangeType changeType, bool syncOnly);
    }

    #endregion

}
