/*
 * Stores tick quotes and historical quotes for many symbols in one memory-mapped file cut into
 * pages of Header.DataPageSize bytes. Page 0 holds the FileHeader. Each symbol owns a SymData page
 * for its serialized metadata, plus tick, history and event pages joined by PrevPage/NextPage
 * links; freed pages form a singly linked free list that starts at Header.FirstEmptyPage. NewPage
 * and EmptyPage allocate and free pages, and NewPage grows the file by disposing and remapping it
 * larger, while the page helpers turn page and tick numbers into byte offsets. FileLock guards the
 * mapping: page reads and writes take it shared, together with each symbol's MMFViewLock for its
 * cached view, while allocation, freeing, growth, save-all and close take it exclusively.
 * CreateMMF or OpenMMF must run before any page operation, and Consolidate rebuilds everything
 * into a compact temporary file that then replaces the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Cryptography;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Threaded;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Stored Market Quote Data
    /// </summary>
    public partial class SData : IDisposable
    {
        /// <summary>
        /// Static switch read by the constructor; when it is true before an SData is built, new
        /// files start with 30000 pages instead of INITIAL_CAPACITY's default of 3.
        /// </summary>
        public static bool FLOODVERSION = false; //MOD004 added
        const int FLOODVERSION_INITIAL_CAPACITY = 30000; //MOD004 added
        /// <summary>
        /// One process-wide manager of in-memory symbols and scan results, independent of any
        /// mapped file and of SData.Current.
        /// </summary>
        public static readonly FireHoseManager Firehose = new FireHoseManager();
        public delegate void AddedSymbolEventHandler(object sender, StoredDataAddedSymbolEventArgs e);


        /// <summary>
        /// Backing value for MMFFileName; combined with DataFolder by MMFQualifiedFileName to
        /// locate the mapped file.
        /// </summary>
        private string _mmfFileName = null;

        /// <summary>
        /// Gets or sets the full filename to save the stored data in. If this is blank, tick data recording will not occur.
        /// The file itself is opened or created immediately.
        /// </summary>
        // This file will contain two streams of data. The tick meta-data and quotes, and the holiday list
        // It is a memory mapped file to provide the fastest access and to enable multiple processes to access the same data simultaneously.
        public string MMFFileName
        {
            get => _mmfFileName;
            set
            {
                // The name feeds MMFQualifiedFileName, which close, consolidate, grow and reopen
                // all use to find the mapped file, so it is frozen while a mapping exists; the
                // constructors set it before any mapping is made.
                if (MMF != null)
                {
                    var ae = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open");
                    ae.Source = "SData.MMFFileName";
                    throw ae;
                }
                _mmfFileName = value;
            }
        }
        private string _dataFolder = null;
        /// <summary>
        /// Folder part of MMFQualifiedFileName; blank means the file name is used as given,
        /// relative to the current directory.
        /// </summary>
        public string DataFolder
        {
            get => _dataFolder;
            set
            {
                // Same rule as MMFFileName: the folder may only change while no mapping is open.
                if (MMF != null)
                {
                    var ae = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open");
                    ae.Source = "SData.DataFolder";
                    throw ae;
                }
                _dataFolder = value;
            }
        }

        /// <summary>
        /// Sizes the Items array and the number of Header.SymbolPage slots LoadAllSymbols scans;
        /// AddSymbolItem refuses a new symbol at this count and requests consolidation once within
        /// 500 of it.
        /// </summary>
        public const int MAX_NUM_SYMBOLS = 20000;
        public const int MAX_PAGES_PER_SYMBOL = 20000;
        public const int MAX_HIST_PAGES_PER_SYMBOL = 5;
        /// <summary>
        /// Default ticks per data page; a page then holds DEF_PAGE_SIZE tick slots plus one leading
        /// slot for its PageHeader, so DataPageSize = TickSize * 5001.
        /// </summary>
        public const int DEF_PAGE_SIZE = 5000; //MOD004 changed from 20000
        /// <summary>
        /// Page 0 is the file header, so 0 doubles as "no page": a NextPage of 0 ends chains, and a
        /// FirstEmptyPage of 0 means the free list is empty.
        /// </summary>
        public const int PAGE_NONE = 0;

        /// <summary>
        /// CurrentFileVersion is stamped into every created or opened header; CheckVersion compares
        /// the stored value against it and against EraseBelowFileVersion, and Consolidate uses the
        /// two Convert… values to decide which volume conversions to apply while copying.
        /// </summary>
        public const int CurrentFileVersion = 11;
        public const int CheckIsPortfolioVersion = 10;
        public const int ConvertToDoubleVolumesVersion = 8;
        public const int ConvertToTickVolumesVersion = 9;
        public const int EraseBelowFileVersion = 6;
        /// <summary>
        /// Version read from disk before OpenMMF overwrites Header.FileVersion with the current
        /// one; Consolidate and SymbolData.AdjustNumTicks still need the old value.
        /// </summary>
        public int OldFileVersion = CurrentFileVersion;

        /// <summary>
        /// Struct copy of the on-disk header; edits here reach the file only when SaveHeader runs,
        /// and saving may be deferred while BatchMode is on.
        /// </summary>
        public FileHeader Header;
        /// <summary>
        /// Null whenever the file is closed; IsOpen and many early-outs test this field.
        /// </summary>
        private MemoryMappedFile MMF = null;

        /// <summary>
        /// Name given to the mapping; left null for temporary instances, which OpenMMF therefore
        /// refuses and CreateMMF names from the file name.
        /// </summary>
        private string MMF_NAME { get; set; }

        /// <summary>
        /// Created once by the constructor and only forwards to GetTickFromPage.
        /// </summary>
        public TickIndexer _ticks = null;

        public TickIndexer Ticks { get { return _ticks; } }

        /// <summary>
        /// Requested storage days; ActualStoredDays clamps it between 1 and MaxStoredDays.
        /// </summary>
        private int _actualStoredDays = 60;

        /// <summary>
        /// Guards add and remove of the two SData-level change events so SubCount reads a
        /// consistent invocation list.
        /// </summary>
        private object DataChangedLock = new object();

        /// <summary>
        /// Non-recursive reader/writer lock over the mapping: a thread holding it shared must not
        /// call a method that takes it exclusively (NewPage, EmptyPage, Save, CloseMMF), or the
        /// lock throws.
        /// </summary>
        private ReaderWriterLockSlim FileLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Items[0..ItemCount) holds the loaded symbols in slot order, and ItemsIndex maps each
        /// trimmed upper-case symbol to its position; Header.NumSymbols counts the matching
        /// Header.SymbolPage entries.
        /// </summary>
        private int ItemCount = 0;
        private SymbolData[] Items = null;
        private Dictionary<string, int> ItemsIndex = null;

        /// <summary>
        /// Placeholder SymbolData objects created by Subscribe for symbols not yet stored;
        /// AddSymbolItem adopts a placeholder so handlers already attached to it keep receiving
        /// notifications.
        /// </summary>
        private List<SubCacheEntry> SubCache = new List<SubCacheEntry>();

        /// <summary>
        /// Page capacity used by CreateMMF when the caller passes -1; replaced by 30000 in the
        /// constructor when FLOODVERSION is set.
        /// </summary>
        int INITIAL_CAPACITY = 3;           //MOD004 changed from -1
        /// <summary>
        /// Last known file size in bytes, kept only for LogInfo output.
        /// </summary>
        long initFileSize = 0;

        #region Static

        /// <summary>
        /// Process-wide copy of the tick size, shared by every SData instance and set by CreateMMF
        /// and OpenMMF.
        /// </summary>
        private static int _ticksize = 0;


        public const string RSAPK4 = "RSA_KEY_PART_PLACEHOLDER";
        public const string RSASendPK4 = "RSA_SEND_KEY_PART_PLACEHOLDER";

        /// <summary>
        /// Prefix for mapping names, letting different executables use distinct mapping names for
        /// the same file path.
        /// </summary>
        public static string ExeID { get; set; } = null;

        /// <summary>
        /// Set by every non-temporary constructor, so the most recently built non-temporary
        /// instance wins; the finalizer clears it only if it still points to that instance.
        /// </summary>
        private static SData _current = null;
        /// <summary>
        /// ONLY ONE SDATA CAN BE ACTIVE AT A TIME IN AN EXE
        /// </summary>
        public static SData Current { get { return _current; } }

        #endregion


        /// <summary>
        /// Constructs an empty SData Object
        /// </summary>
        public SData() : this(false) {}

        /// <summary>
        /// Non-temporary instances get mapping name ExeID + "MMF" and become Current; temporary
        /// ones stay unnamed. TickSize and DataPageSize are filled in at once because LoadHeader
        /// uses this DataPageSize to size its first view before the real header is read.
        /// </summary>
        public unsafe SData(bool IsTemp)
        {
            // Applied before any file exists, so only files created afterwards by this instance
            // pick up the larger default.
            if (FLOODVERSION) INITIAL_CAPACITY = FLOODVERSION_INITIAL_CAPACITY; //MOD004 added

            if (!IsTemp) { MMF_NAME = SData.ExeID + "MMF"; _current = this; }
            else MMF_NAME = null;
            _ticks = new TickIndexer(this);

            // Fixed array that never grows; AddSymbolItem and LoadAllSymbols write at ItemCount,
            // bounded by MAX_NUM_SYMBOLS.
            Items = new SymbolData[MAX_NUM_SYMBOLS];
            ItemCount = 0;
            ItemsIndex = new Dictionary<string, int>();
            Header.TickSize = sizeof(TickQuote);
            // One extra tick-sized slot per page holds the PageHeader at offset 0;
            // GetFileTickOffset adds 1 to every tick number to skip it.
            Header.DataPageSize = Header.TickSize * (DEF_PAGE_SIZE + 1);
        }

        /// <summary>
        /// Chains to the flag constructor first; no mapping exists yet, so the DataFolder setter
        /// cannot throw.
        /// </summary>
        public SData(string path, bool IsTemp) : this(IsTemp) { DataFolder = path; }

        /// <summary>
        /// Sets the folder, then the file name; the file itself is not touched until CreateMMF or
        /// OpenMMF.
        /// </summary>
        public SData(string path, string fileName, bool IsTemp) : this(path, IsTemp) { MMFFileName = fileName; }


        /// <summary>
        /// Get or set the amount of days to store tick data.  This number is divided by the maximum number of days per
        /// tick page to determine the capacity of the tick file. So there is some wiggle room in these numbers because
        /// quote files can span multiple pages
        /// </summary>
        public int MaxStoredDays
        {
            get 
            { 
                // Reads straight from the header, so the value is the stored one after OpenMMF and
                // 0 on a fresh header until set.
                return Header.MaxStoredDays;
            }
            set 
            {
                // Zero and negative values are ignored, leaving the previous setting in place.
                if (value > 0)
                {
                    Header.MaxStoredDays = value;
                }
            }
        }

        /// <summary>
        /// This is the actual days that is used for storage
        /// </summary>
        public int ActualStoredDays
        {
            // Clamped into [1, MaxStoredDays]: with 60 requested and MaxStoredDays 30 it returns
            // 30; with MaxStoredDays still 0 it returns 1.
            get => Math.Max(1, Math.Min(_actualStoredDays, this.MaxStoredDays));
            set => _actualStoredDays = value;
        }


        public string MMFQualifiedFileName
        {
            get
            {
                // Without a file name there is no path at all; callers such as OpenMMF then get
                // null from File.Exists checks.
                if (String.IsNullOrWhiteSpace(MMFFileName)) return null;

                string PathFileName = null;

                if (String.IsNullOrWhiteSpace(DataFolder))
                {
                    PathFileName = MMFFileName;
                }
                else
                {
                    // Path.Combine also returns MMFFileName unchanged when that is already a
                    // rooted path.
                    PathFileName = Path.Combine(DataFolder, MMFFileName);
                }
                return PathFileName;
            }
        }

        /// <summary>
        /// Stamped into the header on create and on open, and compared by CheckVersion against
        /// fixed thresholds on the next open.
        /// </summary>
        public Version AppVersion { get; set; }

        /// <summary>
        /// Returns true if the MMF is open.  It can be closed manually by calling CloseMMF
        /// </summary>
        public bool IsOpen
        {
            get { return (MMF != null); }
        }

        /// <summary>
        /// Get the number of ticks per page
        /// </summary>
        public int TicksPerPage
        {
            // Comes from the header, so it is 0 until CreateMMF or LoadHeader has run; all
            // page-count arithmetic divides by it.
            get { return Header.TicksPerDataPage; }
        }

        /// <summary>
        /// Get the number of symbols in the list
        /// </summary>
        public int NumSymbols
        {
            get { return Header.NumSymbols; }
        }

        public bool HasPossibleOrphans
        {
            // LastFilled is the first never-used page number, so every page below it should be
            // either filled or on the free list; e.g. LastFilled 100 with 90 filled and 5 empty
            // leaves pages unaccounted for and returns true.
            get => Header.LastFilled > Header.NumFilled + Header.NumEmpty;
        }

        #region Data Change Notification

        /// <summary>
        /// Subscribers here are called by Notify; add and remove share DataChangedLock with
        /// HistDataChanged and SubCount.
        /// </summary>
        public event DataChangedHandler DataChanged
        {
            add
            {
                lock (DataChangedLock)
                    _dataChanged += value;
            }
            remove
            {
                lock (DataChangedLock)
                    _dataChanged -= value;
            }
        }
        private event DataChangedHandler _dataChanged;

        /// <summary>
        /// Subscribers here are called by HistNotify, under the same lock as DataChanged.
        /// </summary>
        public event DataChangedHandler HistDataChanged
        {
            add
            {
                lock (DataChangedLock)
                    _histDataChanged += value;
            }
            remove
            {
                lock (DataChangedLock)
                    _histDataChanged -= value;
            }
        }
        private event DataChangedHandler _histDataChanged;

        /// <summary>
        /// Sums the invocation-list lengths of both events under the lock, so a handler attached to
        /// both counts twice.
        /// </summary>
        public int SubCount
        {
            get
            {
                lock (DataChangedLock)
                {
                    int Count = 0;
                    if (_dataChanged != null) Count += _dataChanged.GetInvocationList().Length;
                    if (_histDataChanged != null) Count += _histDataChanged.GetInvocationList().Length;

                    return Count;
                }
            }
        }

        /// <summary>
        /// Reads the delegate once into a local so an unsubscribe between the null check and the
        /// call cannot null it. A handler that throws is logged as critical, and handlers later in
        /// the multicast list are then not called for that change.
        /// </summary>
        internal void Notify(IMTData dataSource, SymbolDataChangeType changeType)
        {
            DataChangedHandler temp = _dataChanged;
            
            // If there are no subscribers, just return.
            if (temp == null)
                return;

            try
            {
                temp(dataSource, new SymbolDataEventArgs(changeType));
            }
            catch(Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, "uncaught exception in symdata.notify: " + ex.Message, null, ex, "SYMDATA");
            }
        }
        /// <summary>
        /// Same pattern as Notify, for the historical-data event.
        /// </summary>
        internal void HistNotify(IMTData dataSource, SymbolDataChangeType changeType)
        {
            DataChangedHandler temp = _histDataChanged;

            // If there are no subscribers, just return.
            if (temp == null)
                return;

            try
            {
                temp(dataSource, new SymbolDataEventArgs(changeType));
            }
            catch(Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, "uncaught exception in symdata.histNotify: " + ex.Message, null, ex, "SYMDATA");
            }
        }
        #endregion



        /// <summary>
        /// Creates a new memory mapped file and fills in the header correctly.  
        /// The file must be created before any other operations are done
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="TicksPerPage"></param>
        public unsafe void CreateMMF(string filename = null, int TicksPerPage = DEF_PAGE_SIZE, long InitialCapacity = -1L) //MOD004 changed from 4096
        {
            // -1 selects INITIAL_CAPACITY (3, or 30000 in flood mode); the minimum of 2 pages
            // exists because page 0 is always the file header.
            if (InitialCapacity == -1L) InitialCapacity = INITIAL_CAPACITY;

            if (!String.IsNullOrEmpty(filename))
            {
                // A name passed here replaces MMFFileName and throws if a mapping is already open;
                // a temporary instance with no mapping name takes ExeID plus the file's base name.
                MMFFileName = filename;
                if (String.IsNullOrWhiteSpace(MMF_NAME)) MMF_NAME = ExeID + Path.GetFileNameWithoutExtension(filename);
            }

            if (String.IsNullOrWhiteSpace(MMFFileName))
            {
                var ae = new ArgumentNullException("MMFFileName", "MMFFileName cannot be null");
                ae.Source = "SData.CreateMMF";
                throw ae;
            }
            // The page layout divides by ticks per page, so a zero or negative count is rejected
            // before anything is written.
            if (TicksPerPage < 1)
            {
                var ae = new ArgumentOutOfRangeException("TicksPerPage", "TicksPerPage has to be greater than 0");
                ae.Source = "SData.CreateMMF";
                throw ae;
            }
            if (InitialCapacity < 2)
            {
                var ae = new ArgumentOutOfRangeException("InitialCapacity", "InitialCapacity has to be greater than 1");
                ae.Source = "SData.CreateMMF";
                throw ae;
            }

            //one more check.  If the file already exists, back it up
            if (File.Exists(MMFQualifiedFileName))
            {
                try
                {
                    // An existing file is renamed to .bak, replacing any older .bak; if that fails
                    // the error is only logged and FileMode.Create below truncates the file
                    // anyway.
                    if (File.Exists(MMFQualifiedFileName + ".bak"))
                    {
                        File.Delete(MMFQualifiedFileName + ".bak");
                    }
                    File.Move(MMFQualifiedFileName, MMFQualifiedFileName + ".bak");
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, "SDATA.CreateMMF - Error backing up existing file");
                }
            }
            else if(!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(MMFQualifiedFileName))))
            {
                // Creates the missing folder so CreateFromFile below does not fail on a new data
                // folder.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(MMFQualifiedFileName)));
            }

            // A brand-new header zeroes every counter, flag and SymbolPage slot, so nothing from a
            // previously open file carries over.
            Header = new FileHeader();
            Header.SavedProperly = SavedPropEnum.Yes;
            Header.FileVersion = CurrentFileVersion;
            OldFileVersion = CurrentFileVersion;
            // Records whether the creating process was 64-bit, based on pointer size.
            Header.x64 = (IntPtr.Size == 8) ? (short)64 : (short)32; //Determine if we're in 32 or 64 bit mode
            Header.AppVersion = new VersionStruct(this.AppVersion); //MOD005 added

            Header.TicksPerDataPage = TicksPerPage;

            Header.TickSize = sizeof(TickQuote);
            TickSize = Header.TickSize;
            Header.DataPageSize = Header.TickSize * (TicksPerPage + 1); //the plus one is so we have a place at the end of each set of ticks to store the header

            Header.Capacity = InitialCapacity;
            // Page 0 is the header, so the first NewPage returns page 1; FirstEmptyPage 0 means
            // the free list starts empty.
            Header.LastFilled = 1;
            Header.FirstEmptyPage = 0;
            Header.NumSymbols = 0;
            // Only the count and index are reset; old Items entries stay in the array but lie
            // beyond ItemCount and are never read.
            ItemCount = 0;
            ItemsIndex.Clear();

            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("CREATING SDATA: File MMF_NAME={0} Capacity={1} at: {2}", MMF_NAME, Header.Capacity, MMFQualifiedFileName));

            // The file is sized to Capacity whole pages, e.g. 3 pages of DataPageSize bytes for
            // the default; FileMode.Create truncates any file still at that path.
            MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Create, MMF_NAME, Header.Capacity * Header.DataPageSize);
            // Not forced, so inside BatchMode the header write is only marked pending.
            SaveHeader(false);
            if (MTLogging.Level(CheckIsPortfolioVersion))
            {
                Trace.WriteLine(String.Format("CREATED SDATA: File at: {0}", MMFQualifiedFileName));
                Trace.WriteLine(String.Format("CREATED SDATA:{0}" +
                                                    " File File Ver={1:N0}, App Ver={2}, Capacity={3:N0}, DataPageSize={4:N0}, TickSize={5:N0}, TicksPerDataPage={6:N0}," +
                                                    " Filled={7:N0}, Empty={8:N0}, NumSymbols={9:N0} ",
                            PAGE_NONE,
                            Header.FileVersion,
                            Header.AppVersion.ToVersion().ToString(),
                            Header.Capacity,
                            Header.DataPageSize,
                            Header.TickSize,
                            Header.TicksPerDataPage,
                            Header.LastFilled,
                            Header.FirstEmptyPage,
                            Header.NumSymbols), "~INF~");
            }
        }

        /// <summary>
        /// When structures are passed as generic types, the compiler can't do sizeof(), so do it once and remember the value
        /// </summary>
        public static int TickSize
        {
            get { return _ticksize; }
            private set { _ticksize = value; }
        }


        /// <summary>
        /// Open the memory mapped file and initialize all symbols in it
        /// </summary>
        public void OpenMMF(string filename = null)
        {
            // Raised before any validation, so handlers run even when the call then throws.
            OnBeforeOpenMMF();

            // Temporary instances have no mapping name and may only create files, never open
            // existing ones.
            if (String.IsNullOrWhiteSpace(MMF_NAME)) throw new InvalidOperationException("Cannot OpenMMF on a temporary MMF File. Can only create");

            if (!String.IsNullOrEmpty(filename))
            {
                MMFFileName = filename;
            }
            
            if (!System.IO.File.Exists(MMFQualifiedFileName))
            {
                // A missing file is created empty with default page size, and AfterOpenMMF is
                // still raised.
                CreateMMF(null, DEF_PAGE_SIZE);
                OnAfterOpenMMF();
            }
            else
            {
                initFileSize = new System.IO.FileInfo(MMFQualifiedFileName).Length;
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine("OPENING SDATA: File MMF_NAME="+MMF_NAME+" at: " + MMFQualifiedFileName);
                // A capacity of 0 maps the whole existing file at its current size.
                MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME, 0L);
                LoadHeader();
                // Captured before LoadAllSymbols rewrites Header.SavedProperly, so the property
                // reports how the file was left at the last close.
                SavedProperly = Header.SavedProperly;

                // Evaluated before the version is overwritten: zero filled and zero empty
                // counters, or exactly EraseBelowFileVersion, means the counters must be rebuilt
                // once the symbols are loaded.
                bool NeedsCheckOrphans = (Header.NumEmpty == 0 && Header.NumFilled == 0) || Header.FileVersion == EraseBelowFileVersion;

                try
                {
                    // An incompatible file is closed and recreated empty; CreateMMF first renames
                    // the old file to .bak.
                    CheckVersion();
                }
                catch (StoredDataVersionException)
                {
                    Trace.WriteLine(String.Format("SDATA VERSION is from an Older, Incompatible version. Clearing, Recreating.  Existing File Ver={0:N0}, App Ver={1}. CurrentFileVersion={2} EraseBelowFileVersion={3}",
                                                                            Header.FileVersion,
                                                                            Header.AppVersion.ToVersion().ToString(),
                                                                            CurrentFileVersion,
                                                                            EraseBelowFileVersion), "~INF~");

                    CloseMMF();

                    CreateMMF(null, DEF_PAGE_SIZE);
                    OnAfterOpenMMF();
                    return;
                }
                // The old version is kept for conversions and the header is stamped current; this
                // reaches disk with the next header save.
                OldFileVersion = Header.FileVersion;
                Header.FileVersion = CurrentFileVersion;
                TickSize = Header.TickSize;

                if (MTLogging.Level(CheckIsPortfolioVersion))
                {
                    Trace.WriteLine("Opened SDATA: File at: " + MMFQualifiedFileName);
                    Trace.WriteLine("SDATA INFO: " + LogInfo(false), "~INF~");
                }

                // Must run before the orphan check, because GetPageMap walks the Items array that
                // this call fills.
                LoadAllSymbols();
                Header.AppVersion = new VersionStruct(this.AppVersion); //MOD005 added

                // More header symbols than array slots cannot come from this code's own writes, so
                // the file is treated as corrupt.
                if (NumSymbols > Items.Length)
                {
                    throw new ApplicationException("The SDATA File is corrupt");
                }

                if (NeedsCheckOrphans)
                {
                    if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA - OpenMMF Rebuilding Counts"), "~INF~");
                    // Recounts pages and frees pages that no symbol or free-list entry reaches;
                    // skipped when the page map reports a circular free list.
                    CheckOrphanPages(UpdateHeader: true);
                }
                OnAfterOpenMMF();
            }
        }

        public string LogInfo(bool getFileSize=false)
        {
            // Optionally re-reads the size from disk; a failure leaves it at 0 and is only logged.
            if (getFileSize)
            {
                try
                {
                    initFileSize = 0L;
                    if (File.Exists(MMFQualifiedFileName))
                    {
                        initFileSize = new System.IO.FileInfo(MMFQualifiedFileName).Length;
                    }
                }
                catch (Exception ex)
                {
                    if (MTLogging.Level(0))
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, string.Format("SDATA.CloseMMF - ERROR getting file size: {0}", ex.Message), null, ex, "SDATA");
                    }

                }
            }
            return string.Format("SavedProperly={0} File Size={1:N0}, File Ver={2:N0}, App Ver={3}, Capacity={4:N0}, NumFilled={5:N0}, NumEmpty={6:N0},\r\n                DataPageSize={7:N0}, TickSize={8:N0}, TicksPerDataPage={9:N0}, LastFilled={10:N0}, FirstEmpty={11:N0}, NumSymbols={12:N0} ",
                                                            Header.SavedProperly,
                                                            initFileSize,
                                                            Header.FileVersion,
                                                            Header.AppVersion.ToVersion().ToString(),
                                                            Header.Capacity,
                                                            Header.NumFilled, Header.NumEmpty,
                                                            Header.DataPageSize,
                                                            Header.TickSize,
                                                            Header.TicksPerDataPage,
                                                            Header.LastFilled,
                                                            Header.FirstEmptyPage,
                                                            Header.NumSymbols);
        }

        public SavedPropEnum SavedProperly { get; private set; }

        /// <summary>
        /// The property flips to Yes while the header is written as No and flushed, so a crash
        /// before the next clean close is counted as a failure at the next open.
        /// </summary>
        public void ResetSavedProperly()
        {
            if (SavedProperly != SavedPropEnum.Yes)
            {
                SavedProperly = SavedPropEnum.Yes;
                Header.SavedProperly = SavedPropEnum.No;
                SaveHeader(true);
            }
        }

        private void CheckVersion()
        {
            //Check the version
            // * If it is older version, clear the datafile and build it again
            if (Header.FileVersion != CurrentFileVersion)
            {
                if(MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA VERSION MISMATCH: Current Version should be {0}.  Read in version {1}", CurrentFileVersion, Header.FileVersion), "~WRN~");
                // Throws for any version below EraseBelowFileVersion, or equal to it when the
                // stored app version is at or above a fixed threshold; e.g. a version-5 file is
                // recreated while a version-7 file is only logged and kept.
                if (Header.FileVersion < EraseBelowFileVersion || (Header.FileVersion == EraseBelowFileVersion && Header.AppVersion.ToVersion() >= new Version(1, 0, 4708, 2132)))
                {
                    var se = new StoredDataVersionException("The data file version is old or does not match", CurrentFileVersion, Header.FileVersion);
                    se.Source = "SData.CheckVersion";
                    throw se;
                }
            }

            // Files last written by app versions below these thresholds get maintenance flags set
            // in the header; both take effect once the header is saved and read on a later start.
            if (Header.AppVersion.ToVersion() < new Version(1, 0, 7339, 1501)) ConsolidateOnStartup = true;

            if (Header.AppVersion.ToVersion() < new Version(1, 0, 7354, 1621)) ClearBackfillTimeOnStartup = true;

        }


        /// <summary>
        /// Raised by CloseMMF before FileLock is taken, so handlers may still call locked SData
        /// methods.
        /// </summary>
        public event EventHandler BeforeCloseMMF;
        private void OnBeforeCloseMMF()
        {
            BeforeCloseMMF?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after every successful open or create done through OpenMMF, including the
        /// recreate paths.
        /// </summary>
        public event EventHandler AfterOpenMMF;
        private void OnAfterOpenMMF()
        {
            AfterOpenMMF?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler BeforeOpenMMF;
        public void OnBeforeOpenMMF()
        {
            BeforeOpenMMF?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set by ConsolidateData for the duration of its run; CloseMMF polls it before closing.
        /// </summary>
        private bool InConsolidateData = false;

        /// <summary>
        /// Close the MMF after writing all updates to it. You need to Open the MMF again before you can use it.
        /// </summary>
        public void CloseMMF()
        {
            // Waits up to 30 seconds in 20 ms steps for ConsolidateData to finish, then closes
            // anyway; ConsolidateData checks IsOpen per symbol and stops once the file is gone.
            if (InConsolidateData)
            {
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.CoseMMF - Waiting for CONSOLIDATE to finish"));
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                while (InConsolidateData && DateTime.UtcNow < end)
                {
                    System.Threading.Thread.Sleep(20);
                }
            }

            OnBeforeCloseMMF();

            // Exclusive lock: no page read or write can run while views are flushed and the
            // mapping is disposed.
            FileLock.EnterWriteLock();
            try
            {
                if (MMF != null)
                {
                    if(MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.CoseMMF - CLOSE STARTING "));

                    // Cached per-symbol views are flushed and disposed first, then every symbol's
                    // metadata is written with the lock already held (noLock).
                    FlushCachedAccessors();
                    WriteAllSymbols();
                    try
                    {
                        // Yes is written and flushed only here, on a clean close; LoadAllSymbols
                        // turns it back to No on the next open.
                        Header.SavedProperly = SavedPropEnum.Yes;
                        SaveHeader(true);
                    }
                    catch (Exception e)
                    {
                        if (MTLogging.Level(0))
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, string.Format("SDATA.CloseMMF - ERROR: {0}", e.Message), null, e, "SDATA");
                        }
                    }
                    // Once the mapping is null, IsOpen is false and a second CloseMMF skips
                    // straight to releasing the lock.
                    MMF.Dispose();
                    MMF = null;
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
                if(MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.CoseMMF - CLOSE FINISHED. MMF is CLOSED"));
            }
        }


        /// <summary>
        /// Returns a SymbolData item if found in the list
        /// </summary>
        /// <param name="Ind"></param>
        /// <returns></returns>
        public SymbolData GetSymbolItem(int Ind)
        {
            // Takes no lock; valid positions are 0 to ItemCount - 1, matching the order symbols
            // were loaded or added.
            if (Ind < 0 || Ind >= ItemCount)
            {
                var ae = new ArgumentOutOfRangeException(String.Format("Trying to get SData symbol item #{0} - ItemCount={1}", Ind, ItemCount));
                ae.Source = "SData.GetSymbolItem";
                throw ae;
            }
            return Items[Ind];
        }

        /// <summary>
        /// Returns the SembolData item for the symbol, null if not found
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public SymbolData FindSymbolItem(MTSymbol symbol, bool LockData = true)
        {
            // A null object throws here; a blank Symbol string is rejected by the string overload.
            if (symbol == null)
            {
                var ae = new ArgumentNullException("symbol", "Symbol object cannot be null");
                ae.Source = "SData.FindSymbolItem";
                throw ae;
            }
            return FindSymbolItem(symbol.Symbol, LockData);
        }
        public SymbolData FindSymbolItem(string symbol, bool LockData = true)
        {
            // Keys are normalized the same way as ItemsIndex: " aapl " becomes "AAPL"; blank or
            // null input throws ArgumentNullException.
            symbol = (symbol ?? "").Trim().ToUpperInvariant();

            if (String.IsNullOrWhiteSpace(symbol))
            {
                var ae = new ArgumentNullException("symbol", "symbol value cannot be null");
                ae.Source = "SData.FindSymbolItem";
                throw ae;
            }

            // Callers already holding FileLock pass LockData false, because the lock is not
            // recursive.
            if(LockData) FileLock.EnterReadLock();
            try
            {
                int SymIndex = -1;
                // Only symbols stored in the file are found; placeholders in SubCache are not
                // searched.
                if (ItemsIndex.TryGetValue(symbol, out SymIndex)) return Items[SymIndex];
                return null;
            }
            finally
            {
                if (LockData) FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Saves a symol data object that you typed in manuaally.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public unsafe SymbolData AddSymbolItem(MTSymbol symbol)
        {
            bool SymbolAddedOk = false;
            SymbolData sd = null;

            // Fast path under a shared lock, so adding an existing symbol never takes the
            // upgradeable lock.
            sd = FindSymbolItem(symbol, true);

            if (sd != null) return sd;

            // Only one thread at a time may hold the upgradeable lock, so two threads adding the
            // same symbol serialize and the second one finds the first one's entry on the
            // re-check.
            FileLock.EnterUpgradeableReadLock();
            try
            {
                sd = FindSymbolItem(symbol, false);

                if (sd != null) return sd;

                // Within 500 of the limit, a consolidation is requested; Consolidate copies only
                // symbols that have ticks or history, which can free slots.
                if (Header.NumSymbols >= SData.MAX_NUM_SYMBOLS - 500)
                {
                    ConsolidateOnStartup = true;
                }

                if (Header.NumSymbols >= SData.MAX_NUM_SYMBOLS)
                {
                    var ae = new ApplicationException(String.Format("Cannot add more symbols. Already at capacity ({0:N0})", Header.NumSymbols));
                    ae.Source = "SData.AddSymbolItem";
                    throw ae;
                }

                // Normalized like the index key, so the new entry is found by FindSymbolItem.
                string strSymbol = (symbol.Symbol ?? "").Trim().ToUpperInvariant();
                // Allocated before the exclusive lock; NewPage takes the write lock itself, which
                // is allowed from an upgradeable read lock.
                int PageNum = NewPage(PageFlags.SymData);

                FileLock.EnterWriteLock();
                try
                {
                    //see if the symbol is already here before finishing and getting new page
                    var existing = SubCache.FirstOrDefault(C => C.Symbol.Equals(strSymbol));
                    // A placeholder made by Subscribe is bound to the new page and slot, so
                    // handlers already attached to it keep working.
                    if(existing != null)
                    {
                        sd = existing.SymbolData;
                        SubCache.Remove(existing);
                        sd.Update(this, PageNum, ItemCount);
                    }
                    else
                    {
                        // When the argument is itself a SymbolData, as during Consolidate, its
                        // stored fields are copied into the new entry.
                        sd = new SymbolData(this, PageNum, ItemCount, strSymbol);
                        if (symbol is SymbolData) (symbol as SymbolData).CopyTo(sd);
                    }

                    // ItemCount is increased only after the index add succeeds; a duplicate key is
                    // logged and rethrown with its original stack, leaving ItemCount unchanged.
                    Items[ItemCount] = sd;
                    try
                    {
                        ItemsIndex.Add(sd.Symbol, ItemCount);
                    }
                    catch (Exception ex)
                    {
                        var existingIndex = -1;
                        if (ItemsIndex.ContainsKey(sd.Symbol)) existingIndex = ItemsIndex[sd.Symbol];
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format("SDATA.AddSymbolItem INDEX ERROR: Symbol={0} ItemCount={1} existingIndex={2}  IsOpen={3} ERROR: {4}",
                                    sd.Symbol, ItemCount, existingIndex, IsOpen, ex.Message), null, ex, "SDATA");
                        var edi = ExceptionDispatchInfo.Capture(ex);
                        edi.Throw();
                    }

                    ItemCount++;

                    // Header.SymbolPage is a fixed buffer inside the header struct, so it is
                    // written through a pinned pointer; LoadAllSymbols rebuilds the symbol list
                    // from these slots.
                    fixed (int* pArray = Header.SymbolPage)
                    {
                        pArray[Header.NumSymbols] = PageNum;
                    }
                    Header.NumSymbols++;

                    // Header and symbol metadata are written while the exclusive lock is held,
                    // hence noLock on the metadata save.
                    SaveHeader(false);
                    SaveSymbolData(sd, true);
                    SymbolAddedOk = true;
                }
                finally
                {
                    FileLock.ExitWriteLock();
                }
            }
            finally
            {
                FileLock.ExitUpgradeableReadLock();
            }

            // Raised after every lock is released, so handlers may call back into SData.
            if (SymbolAddedOk)
            {
                OnAddedSymbol(sd);
            }
            return sd;
        }

        protected virtual void OnAddedSymbol(SymbolData sd)
        {
            AddedSymbol?.Invoke(this, new StoredDataAddedSymbolEventArgs(sd));
        }
        public event EventHandler AddedSymbol;

        /// <summary>
        /// Returns the list of symbol data items
        /// </summary>
        /// <returns></returns>
        public List<SymbolData> GetSymbolList(bool IncludeEmpty = true)
        {
            // Walks Header.NumSymbols entries; with IncludeEmpty false only symbols with ticks are
            // kept, so history-only symbols are left out.
            var symList = new List<SymbolData>();

            FileLock.EnterReadLock();
            try
            {
                for (int n = 0; n < NumSymbols; n++)
                {
                    if (Items[n] != null && (IncludeEmpty || Items[n].NumTicks > 0))
                    {
                        symList.Add(Items[n]);
                    }
                }
            }
            finally 
            { 
                FileLock.ExitReadLock(); 
            }

            return symList;
        }


        /// <summary>
        /// Returns a copy of the list of Symbol objects
        /// </summary>
        /// <returns></returns>
        public List<MTSymbol> GetMTSymbolList()
        {
            // The list is new, but its elements are the live SymbolData objects, not copies; only
            // symbols with ticks are included.
            var symList = new List<MTSymbol>();

            FileLock.EnterReadLock();
            try
            {
                for (int n = 0; n < NumSymbols; n++)
                {
                    if (Items[n] != null && Items[n].NumTicks > 0)
                    {
                        symList.Add(Items[n]);
                    }
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
            return symList;
        }

        public List<String> GetStrSymbolList(string Root = null, string Exchange = null)
        {
            var symList = new List<String>();

            // Root is matched with a plain StartsWith against the stored upper-case symbol, so a
            // lower-case root matches nothing.
            bool CheckRoot = !String.IsNullOrWhiteSpace(Root);
            bool CheckExchange = !String.IsNullOrWhiteSpace(Exchange);

            FileLock.EnterReadLock();
            try
            {
                // One contract object is reused for every symbol to parse the exchange out of the
                // system symbol.
                MTSymbolContract sSymContract = new MTSymbolContract();
                for (int n = 0; n < NumSymbols; n++)
                {
                    if (Items[n] != null && (!CheckRoot || Items[n].Symbol.StartsWith(Root)))
                    {
                        sSymContract.SetSystemSymbol(Items[n].Symbol);
                        // With an exchange given, only exact matches are kept; without one, only
                        // symbols whose parsed exchange is blank or "SMART".
                        if((CheckExchange && sSymContract.Exchange == Exchange) 
                            || (!CheckExchange && (String.IsNullOrWhiteSpace(sSymContract.Exchange) || sSymContract.Exchange=="SMART")))
                        { 
                            symList.Add(Items[n].Symbol);
                        }
                    }
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
            return symList;
        }



        /// <summary>
        /// GetMTSymbol list that the AccountTrades can use
        /// </summary>
        /// <param name="stringList"></param>
        /// <returns></returns>
        public List<MTSymbol> GetMTSymbolList(IEnumerable<string> stringList)
        {
            // A null list gives an empty result; unknown names become plain MTSymbol objects and
            // known ones are cloned, so callers get no live entries; a blank name throws from
            // FindSymbolItem.
            var symList = new List<MTSymbol>();
            if (stringList != null)
            {
                FileLock.EnterReadLock();
                try
                {
                    foreach (var item in stringList)
                    {
                        var sym = FindSymbolItem(item, false);
                        if (sym == null) symList.Add(new MTSymbol(item));
                        else symList.Add(sym.Clone());
                    }
                }
                finally
                {
                    FileLock.ExitReadLock();
                }
            }
            return symList;
        }

        /// <summary>
        /// Pairs a normalized symbol with the placeholder object that holds its subscribers.
        /// </summary>
        private class SubCacheEntry
        {
            public string Symbol;
            public SymbolData SymbolData;
            public SubCacheEntry(string symbol, SymbolData symbolData)
            {
                this.Symbol = symbol;
                this.SymbolData = symbolData;
            }
        }


        /// <summary>
        /// Shorthand for a DataChanged subscription.
        /// </summary>
        public SymbolData Subscribe(string symbol, DataChangedHandler dataChangedCallback)
        {
            return Subscribe(symbol, SubscribeType.DataChanged, dataChangedCallback);
        }

        /// <summary>
        /// The alias members share values with DataChanged and HistDataChanged, so switches here
        /// treat QuoteChanged and Ticks as DataChanged and Daily as HistDataChanged.
        /// </summary>
        public enum SubscribeType
        {
            DataChanged,
            DataChangedSync,
            HistDataChanged,

            // Other spellings used by the program's files (aliases, after the members so those keep their names).
            QuoteChanged = DataChanged,
            Ticks = DataChanged,
            Daily = HistDataChanged,
        }

        /// <summary>
        /// Subscribe to receive notifications for changes to this symbol.  Subscribing to an invalid symbol does not cause any immediate problems, but
        /// may not return any notifications in the future
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="dataChangedCallback"></param>
        public SymbolData Subscribe(string symbol, SubscribeType subType, DataChangedHandler dataChangedCallback)
        {
            // Blank symbols return null without touching any lock.
            if (String.IsNullOrWhiteSpace(symbol)) return null;

            SymbolData sd = null;
            FileLock.EnterUpgradeableReadLock();
            try
            {
                symbol = (symbol == null) ? null : symbol.Trim().ToUpperInvariant();
                // The upgradeable lock is already held, so the lookup runs without locking again.
                sd = FindSymbolItem(symbol, false);

                //it might be in our unsubscribe cache
                if (sd == null)
                {
                    // A symbol not in the file may already have a placeholder from an earlier
                    // subscription.
                    var sdSubCache = SubCache.FirstOrDefault(C => C.Symbol.Equals(symbol));
                    if (sdSubCache != null)
                    {
                        sd = sdSubCache.SymbolData;
                    }
                }

                //not in cache, fake it
                if (sd == null)
                {
                    // The write lock is entered from the upgradeable lock to add a new
                    // placeholder, so other readers are excluded only while the list changes.
                    FileLock.EnterWriteLock();
                    try
                    {
                        sd = new SymbolData(symbol);
                        SubCache.Add(new SubCacheEntry(symbol, sd));
                    }
                    finally
                    {
                        FileLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                FileLock.ExitUpgradeableReadLock();
            }

            // Handlers are attached outside FileLock; removing before adding keeps each callback
            // attached at most once per event, so repeated subscriptions do not double
            // notifications. A null callback just returns the object.
            if (sd != null)
            {
                if(dataChangedCallback != null)
                {
                    switch (subType)
                    {
                        case SubscribeType.DataChanged:
                            sd.DataChanged -= dataChangedCallback;
                            sd.DataChanged += dataChangedCallback;
                            break;
                        case SubscribeType.DataChangedSync:
                            sd.DataChangedSync -= dataChangedCallback;
                            sd.DataChangedSync += dataChangedCallback;
                            break;
                        case SubscribeType.HistDataChanged:
                            sd.HistDataChanged -= dataChangedCallback;
                            sd.HistDataChanged += dataChangedCallback;
                            break;
                        default:
                            break;
                    }
                }

            }
            return sd;
        }


        public bool Unsubscribe(string symbol, DataChangedHandler dataChangedCallback)
        {
            return Unsubscribe(symbol, SubscribeType.DataChanged, dataChangedCallback);
        }
        /// <summary>
        /// Unsubscribe from receivng notifications for changes to this symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="dataChangedCallback"></param>
        public bool Unsubscribe(string symbol, SubscribeType subType, DataChangedHandler dataChangedCallback)
        {
            // Blank symbols return false; otherwise the result is true whenever the symbol is
            // found and the type is one of the three, whether or not the callback was attached.
            if (String.IsNullOrWhiteSpace(symbol)) return false;

            bool Ret = false;

            SymbolData sd = null;
            SubCacheEntry sdSubCache = null;
            // A shared lock is enough here, since only the SymbolData events change.
            FileLock.EnterReadLock();
            try
            {
                sd = FindSymbolItem(symbol, false);

                //it might be in our unsubscribe cache
                if (sd == null)
                {
                    sdSubCache = SubCache.FirstOrDefault(C => C.Symbol.Equals(symbol));
                    if (sdSubCache != null)
                    {
                        sd = sdSubCache.SymbolData;
                    }
                }

                if (sd != null)
                {
                    switch (subType)
                    {
                        case SubscribeType.DataChanged:
                            sd.DataChanged -= dataChangedCallback;
                            Ret = true;
                            break;
                        case SubscribeType.DataChangedSync:
                            sd.DataChangedSync -= dataChangedCallback;
                            Ret = true;
                            break;
                        case SubscribeType.HistDataChanged:
                            sd.HistDataChanged -= dataChangedCallback;
                            Ret = true;
                            break;
                        default:
                            break;
                    }
                }

            }
            finally
            {
                FileLock.ExitReadLock();
            }
            // The placeholder leaves SubCache once it has no subscribers left; the count is
            // checked again under the write lock because another thread may subscribe between the
            // two locks.
            if(Ret && sdSubCache != null && sdSubCache.SymbolData.SubCount == 0)
            {
                FileLock.EnterWriteLock();
                try
                {
                    if(sdSubCache.SymbolData.SubCount == 0)
                    {
                        SubCache.Remove(sdSubCache);
                    }
                }
                finally
                {
                    FileLock.ExitWriteLock();
                }
            }
            return Ret;
        }


        /// <summary>
        /// This function looks for any intraday data that is more than _actualDays days old.  It will pass the data to consolidate to hit the next largest bar width multiple
        /// </summary>
        /// <param name="numTickDays"></param>
        public void ConsolidateData(int numTickDays, CancellationToken cancelToken, bool intraday)
        {
            // Returns early if already cancelled, or if the requested tick days reach
            // MaxStoredDays, since there is then nothing older to consolidate.
            if (cancelToken.IsCancellationRequested) return;
            if (numTickDays >= MaxStoredDays) return;

            //save the datatimes for later
            List<SymbolData> localSymbolList = new List<SymbolData>();

            DateTime start = MTUtil.UtcNowSynced;

            // Lets CloseMMF wait for this run; the flag is cleared in the final finally even on
            // failure.
            InConsolidateData = true;

            try
            {
                // Symbols with ticks or history are captured under a shared lock so the slow
                // per-symbol work below runs without holding FileLock.
                FileLock.EnterReadLock();
                try
                {
                    for (int n = 0; n < NumSymbols; n++)
                    {
                        if (Items[n] != null && (Items[n].NumTicks > 0 || Items[n].NumHistQuotes > 0))
                        {
                            localSymbolList.Add(Items[n]);
                        }
                    }
                }
                finally
                {
                    FileLock.ExitReadLock();
                }

                foreach (var sd in localSymbolList)
                {
                    try
                    {
                        // Stops early on cancellation or when another thread has closed the file.
                        if (cancelToken.IsCancellationRequested || !IsOpen)
                        {
                            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.ConsolidateData - ABORTED"));
                            break;
                        }

                        // Only symbols spanning more than three tick pages are consolidated.
                        if (sd.TickPages > 3)       //we should have at-least 4 pages worth before we try and consolidate
                        {
                            int OldTickCount = sd.NumTicks;
                            if (sd.ConsolidateToOneMinuteData(numTickDays))
                            {
                                sd.Notify(SymbolDataChangeType.Consolidated);
                                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("*** SDATA.ConsolidateData(Days: {0}) ONE MINUTE DATA Symbol={1} InitialTicks={2} newTicks={3}", numTickDays, sd.Symbol, OldTickCount, sd.NumTicks));
                            }

                            // After the one-minute pass, a symbol still above 2,000,000 ticks also
                            // gets odd-lot consolidation.
                            if (sd.NumTicks > 2000000)
                            {
                                if (sd.ConsolidateOddLotsData())
                                {
                                    sd.Notify(SymbolDataChangeType.Consolidated);
                                    if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("*** SDATA.ConsolidateData(Days: {0}) ODD LOTS DATA Symbol={1} InitialTicks={2} newTicks={3}", numTickDays, sd.Symbol, OldTickCount, sd.NumTicks));
                                }
                            }
                            // Pauses 10 ms (the value of CheckIsPortfolioVersion) after each
                            // consolidated symbol.
                            Thread.Sleep(SData.CheckIsPortfolioVersion); //cook the disk for a bit before the next file
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one symbol is logged and the loop moves to the next.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, string.Format("SDATA.Consolidate - Symbol={0} IsCancellationRequested={1} IsOpen={2} ERROR: {3}",
                                        sd.Symbol, cancelToken.IsCancellationRequested, IsOpen, ex.Message), null, ex, "SDATA");
                    }
                }
            }
            finally
            {
                try
                {
                    // Metadata for every captured symbol is written back only if the file is still
                    // open; the flag is cleared even when that save throws.
                    if (IsOpen) SaveSymbolDataLight(localSymbolList);
                }
                finally
                {
                    InConsolidateData = false;
                }
            }
        }
        public void ClearBackfillTime()
        {
            List<SymbolData> localSymbolList = new List<SymbolData>();

            // Resets all backfill markers on every symbol with data, then clears the header flag;
            // the metadata save in finally runs even if the reset throws.
            DateTime start = MTUtil.UtcNowSynced;

            try
            {


                FileLock.EnterReadLock();
                try
                {
                    for (int n = 0; n < NumSymbols; n++)
                    {
                        if (Items[n] != null && (Items[n].NumTicks > 0 || Items[n].NumHistQuotes > 0))
                        {
                            localSymbolList.Add(Items[n]);
                        }
                    }
                }
                finally
                {
                    FileLock.ExitReadLock();
                }

                foreach (var sd in localSymbolList)
                {
                    sd.LastBackfillDataDate = DateTime.MinValue;
                    sd.FirstBackfillDataDate = DateTime.MinValue;
                    sd.LastHistBackfillDataDate = 0;
                }
                // The flag change lives in the header and persists with the next header save.
                ClearBackfillTimeOnStartup = false;
            }
            finally
            {
                SaveSymbolData(localSymbolList, false);
            }
        }

        /// <summary>
        /// Clear the data for symbols that should be marked as data expired - Do this periodically and right at startup because we might not have been connected when
        /// the old data expired.
        /// </summary>
        /// <param name="allPortSymbols"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public bool ClearDataExpired(List<string> allPortSymbols, CancellationToken cancelToken)
        {
            // Returns true if any symbol's data was cleared; a symbol list is captured under a
            // shared lock first, since the loop is slow.
            if (cancelToken.IsCancellationRequested) return false;
            bool Ret = false;

            //save off list since this is slow
            List<SymbolData> localSymbolList = new List<SymbolData>();

            DateTime start = MTUtil.UtcNowSynced;

            try
            {

                FileLock.EnterReadLock();
                try
                {
                    for (int n = 0; n < NumSymbols; n++)
                    {
                        if (Items[n] != null && (Items[n].NumTicks > 0 || Items[n].NumHistQuotes > 0))
                        {
                            localSymbolList.Add(Items[n]);
                        }
                    }
                }
                finally
                {
                    FileLock.ExitReadLock();
                }

                foreach (var sd in localSymbolList)
                {
                    if (cancelToken.IsCancellationRequested || !IsOpen) break;
                    bool ClearResult = false;
                    if(sd.NumTicks > 0)
                    {
                        // Tick data of symbols not in allPortSymbols whose last quote is more than
                        // 7 days old is cleared entirely; all other tick data is trimmed with
                        // ClearDataOffset(0).
                        if(!allPortSymbols.Contains(sd.Symbol) && sd.QuoteDate < start.AddDays(-7.0))
                        {
                            ClearResult = sd.ClearData();
                        }
                        else ClearResult = sd.ClearDataOffset(0);
                        Ret = ClearResult | Ret;
                    }
                    // History-only symbols without subscribers have their daily quotes loaded so
                    // the last date can be checked, and their loaded history is released again in
                    // finally.
                    if(sd.NumTicks == 0 && sd.NumHistQuotes > 0 && sd.SubCount == 0)
                    {
                        sd.LoadHistQuotes();
                        try
                        {
                            lock (sd.HistQuotes)
                            {
                                var lastQuote = sd.HistQuotes[sd.HistQuotes.Count - 1];
                                // Dates are compared as whole days since DateTime.MinValue (ticks
                                // / TicksPerDay); a last daily quote more than 30 days old or more
                                // than 5 days ahead clears the history.
                                if (lastQuote.QuoteDate < start.Date.AddDays(-30).Ticks / TimeSpan.TicksPerDay ||
                                                lastQuote.QuoteDate > start.Date.AddDays(5).Ticks / TimeSpan.TicksPerDay)
                                {
                                    sd.ClearHistData();
                                    Ret = true;
                                }
                            }
                        }
                        finally
                        {
                            sd.UnloadHistEvents();
                        }
                    }
                    // Deleted notifications are raised only for tick-data clears, not for history
                    // clears.
                    if (ClearResult) sd.Notify(SymbolDataChangeType.Deleted);
                    // 20 ms pause between symbols.
                    Thread.Sleep(20);
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown only while the file is still open; after a close they are
                // swallowed and the partial result is returned.
                if (IsOpen)
                {
                    var edi = ExceptionDispatchInfo.Capture(ex);
                    edi.Throw();
                }
            }
            finally
            {
                SaveSymbolData(localSymbolList, false);
            }
            return Ret;
        }


        /// <summary>
        /// Attept to clear all the data
        /// </summary>
        /// <param name="clearDays"></param>
        /// <returns>True if the data was cleared</returns>
        public bool ClearData(int clearDays = 0)
        {
            // Includes symbols without ticks; clearDays is passed through unchanged.
            List<SymbolData> localSymbolList = GetSymbolList();
            return ClearData(localSymbolList, clearDays);
        }

        /// <summary>
        /// Attept to clear the data
        /// </summary>
        /// <param name="clearDays"></param>
        /// <param name="symbolDataList">A list of symbols to clear</param>
        /// <returns>True if the data was cleared</returns>
        public bool ClearData(IEnumerable<SymbolData> symbolDataList, int clearDays = 0)
        {
            // clearDays 0 clears everything; a non-zero value is turned into a day number of the
            // trading-day offsets and passed to each symbol's ClearDataOffset, falling back to a
            // full clear when that day lies outside the stored range.
            bool Ret = false;

            long CapTicks;
            long OldestTick = DateTime.MaxValue.Ticks;
            long NewestTick = 0;
            CapTicks = 0;
            SymbolData Bottom = null;
            int firstDayNum = 0;
            List<SymbolData> localSymbolList = null;
            try
            {
                // Copied so the caller's collection may change while this runs.
                localSymbolList = symbolDataList.ToList(); //make a copy fo the list if we can

                if (MTLogging.Level(CheckIsPortfolioVersion))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var obj in localSymbolList)
                    {
                        sb.Append(obj.Symbol);
                        sb.Append(", ");
                    }
                    Trace.WriteLine(string.Format("SDATA.ClearData({0}, clearDays={1})", sb, clearDays));
                }

                // The oldest first tick (negative days) or the newest last tick (positive days)
                // across all symbols anchors the day count; if no symbol has ticks, nothing is
                // cleared and false is returned.
                if (clearDays != 0)
                {
                    //If user wants to limit to lookback time set, we have to find the oldest time across all symbols
                    foreach (var sd in localSymbolList)
                    {
                        if (sd.NumTicks > 0)
                        {
                            if (clearDays < 0)
                            {
                                CapTicks = sd.GetFirstTick().QuoteTimeTicks;
                                if (CapTicks < OldestTick)
                                {
                                    OldestTick = CapTicks;
                                    Bottom = sd;
                                }
                            }
                            else
                            {
                                CapTicks = sd.GetLastTick().QuoteTimeTicks;
                                if (CapTicks > NewestTick)
                                {
                                    NewestTick = CapTicks;
                                    Bottom = sd;
                                }
                            }
                        }
                    }

                    //if we did't find anything, we can't clear any of it
                    if (Bottom == null) return false;

                    var tf = MTUtil.GetTimeFrameOrDefault(Bottom.TimeFrameID);

                    var dt = MTUtil.UtcNowSynced;
                    var offsets = MTUtil.CalcTimeOffsets(dt, ActualStoredDays, tf, ChartExtendedHoursDisplay.Overnight);

                    if (clearDays < 0)
                    {
                        // Picks the latest day whose start is at or before the oldest tick; an
                        // entry with OrigTo 0 means no match, and the first day is used.
                        var curdayoffset = offsets.Where(val => val.OrigFrom <= OldestTick).OrderByDescending(val => val.OrigFrom).FirstOrDefault();
                        if (curdayoffset.OrigTo == 0) curdayoffset = offsets[0];

                        // E.g. clearDays -2 with the oldest tick on DayNum 3 gives day 4; reaching
                        // the last day's number falls back to a full clear.
                        firstDayNum = (-1 * clearDays) + curdayoffset.DayNum - 1;
                        if (firstDayNum >= offsets[offsets.Length - 1].DayNum)
                        {
                            clearDays = 0;
                        }
                    }
                    else
                    {
                        // Picks the earliest day whose end is at or after the newest tick; no
                        // match falls back to the last day.
                        var curdayoffset = offsets.Where(val => val.OrigTo >= NewestTick).OrderBy(val => val.OrigTo).FirstOrDefault();
                        if (curdayoffset.OrigTo == 0) curdayoffset = offsets[offsets.Length - 1];

                        // E.g. newest tick on DayNum 10 with clearDays 3 gives day 8; a result of
                        // 0 or less falls back to a full clear.
                        firstDayNum = curdayoffset.DayNum - clearDays + 1;
                        if (firstDayNum <= 0)
                        {
                            clearDays = 0;
                        }
                    }
                }

                if (clearDays == 0)
                {
                    foreach (var sd in localSymbolList)
                    {
                        Ret = sd.ClearData(clearDays, false) | Ret;
                    }
                }
                else
                {
                    // The negative-days case passes a negated day number, so ClearDataOffset
                    // receives the direction through the sign.
                    if (clearDays < 0) firstDayNum *= -1; 
                    foreach (var sd in localSymbolList)
                    {
                        Ret = sd.ClearDataOffset(firstDayNum) | Ret;
                    }
                }
                return Ret;
            }
            catch (Exception ex)
            {
                // Errors are logged and the result gathered so far is returned.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, "SDATA.ClearAllData - ERROR: " + ex.Message, null, ex, "SDATA");
            }
            finally
            {
                //if there is an error clearing data, we don't want it left in the cache.
                Task.Factory.StartNew(() => SaveSymbolData(localSymbolList, false)).LogExceptions("ClearData", false);
            }
            // Reached only after an exception; the save in finally is queued on a separate task,
            // so metadata may not be written yet when this returns.
            return Ret;
        }

        public bool ClearAllHistData(bool IgnoreEmptyPages = false)
        {
            // Returns true if at least one symbol exists; an exception stops the loop, is logged,
            // and the metadata of every symbol is still saved.
            List<SymbolData> localList = GetSymbolList();
            bool Ret = false;
            try
            {
                foreach (var sd in localList)
                {
                    sd.ClearHistData(IgnoreEmptyPages);
                    Ret = true;
                }
                return Ret;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, string.Format("SDATA.ClearAllHistData - ERROR: {0}", ex.Message), null, ex, "SDATA");
            }
            finally
            {
                SaveSymbolData(localList, false);
            }
            return Ret;
        }

        public void NotifyAll(SymbolDataChangeType changeType)
        {
            int i = 0;
            // No lock is taken; a failure in one symbol's notification is logged and the rest
            // still run.
            for (i = 0; i < ItemCount; i++)
            {
                try
                {
                    Items[i].Notify(changeType);
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, string.Format("SDATA.NotifyAll {0} - ERROR: {1}", Items[i], e.Message), null, e, "SDATA");
                }
            }
        }


        public void NotifyList(IEnumerable<SymbolData> symbolDataList, SymbolDataChangeType changeType)
        {
            if (symbolDataList == null) return;
            // Materialized once so the caller's enumerable is walked a single time.
            var localList = symbolDataList.ToList();
            foreach (var sd in localList)
            {
                try
                {
                    sd.Notify(changeType);
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, string.Format("SDATA.NotifyAll {0} - ERROR: {1}", sd, e.Message), null, e, "SDATA");
                }
            }
        }




        /// <summary>
        /// Save all the SymbolData objects this point to disk. This is relatively expensive but is a good periodic
        /// sanity check for the data
        /// </summary>
        public void SaveSymbolData(SymbolData symbol, bool noLock = false)
        {
            // Logs before the lock, so the symbol argument must not be null.
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.SaveSymbolData 1: IsInCache={0} Symbol={1}, TickPages={2}, NumTicks={3}, inc={4}, LAST={5}", symbol.IsInCache, symbol.Symbol, symbol.TickPages, symbol.NumTicks, symbol.tickSaveIncrement, symbol.Last.ToString(CultureInfo.InvariantCulture)));
            if (!noLock) FileLock.EnterReadLock();
            try
            {
                // Symbols marked IsInCache are skipped, and a closed file is a silent no-op.
                if (symbol.IsInCache || !this.IsOpen) return;

                //Only save the symbols that aren't in our last Ticks Cache
                int PageNum = symbol.MMFPageNum;
                // Metadata is written starting right after the page's PageHeader slot and limited
                // to DataPageSize - TickSize bytes, so ToStream output must fit in one page.
                using (BinaryWriter writer = new BinaryWriter(MMF.CreateViewStream(GetFileTickOffset(PageNum, 0), Header.DataPageSize - Header.TickSize)))
                {
                    symbol.ToStream(writer);
                }
            }
            finally
            {
                if (!noLock) FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same write as the single-symbol overload, but each symbol's cached page view is flushed
        /// first; noLock is for callers already holding FileLock.
        /// </summary>
        public void SaveSymbolData(IEnumerable<SymbolData> symbols, bool noLock = false)
        {
            if (!noLock) FileLock.EnterReadLock();
            try
            {
                foreach (var oneSymbol in symbols)
                {
                    if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.SaveSymbolData 2: IsInCache={0} Symbol={1}, TickPages={2}, NumTicks={3}", oneSymbol.IsInCache, oneSymbol.Symbol, oneSymbol.TickPages, oneSymbol.NumTicks));
                    if (!oneSymbol.IsInCache)
                    {
                        lock (oneSymbol.MMFViewLock)
                        {
                            if (oneSymbol.MMFView != null)
                            {
                                oneSymbol.MMFView.Flush();
                            }
                        }
                        //Only save the symbols that aren't in our last Ticks Cache
                        int PageNum = oneSymbol.MMFPageNum;
                        using (BinaryWriter writer = new BinaryWriter(MMF.CreateViewStream(GetFileTickOffset(PageNum, 0), Header.DataPageSize - Header.TickSize)))
                        {
                            oneSymbol.ToStream(writer);
                        }
                    }
                }
            }
            finally
            {
                if (!noLock) FileLock.ExitReadLock();
            }
        }
        /// <summary>
        /// The shared lock is taken and released per symbol, with a 10 ms pause after each, so
        /// writers waiting for the exclusive lock can get in between symbols.
        /// </summary>
        public void SaveSymbolDataLight(IEnumerable<SymbolData> symbols)
        {
            foreach (var oneSymbol in symbols)
            {
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.SaveSymbolData 3: IsInCache={0} Symbol={1}, TickPages={2}, NumTicks={3}", oneSymbol.IsInCache, oneSymbol.Symbol, oneSymbol.TickPages, oneSymbol.NumTicks));
                if (!oneSymbol.IsInCache)
                {
                    FileLock.EnterReadLock();
                    try
                    {
                        lock (oneSymbol.MMFViewLock)
                        {
                            if (oneSymbol.MMFView != null)
                            {
                                oneSymbol.MMFView.Flush();
                            }
                        }
                        //Only save the symbols that aren't in our last Ticks Cache
                        int PageNum = oneSymbol.MMFPageNum;
                        using (BinaryWriter writer = new BinaryWriter(MMF.CreateViewStream(GetFileTickOffset(PageNum, 0), Header.DataPageSize - Header.TickSize)))
                        {
                            oneSymbol.ToStream(writer);
                        }
                    }
                    finally
                    {
                        FileLock.ExitReadLock();
                    }
                }
                Thread.Sleep(SData.CheckIsPortfolioVersion);
            }
        }

        /// <summary>
        /// Read a single tick from a page.
        /// </summary>
        /// <param name="PageNum">The page ID - 1 for the first page, 2 for 2nd, etc.</param>
        /// <param name="TickNum">The tickIndex Index within the page - 0 based</param>
        /// <returns>The tick stored at that position</returns>
        public TickQuote GetTickFromPage(SymbolData Symbol, int PageNum, int TickNum)
        {
            // Reads one tick at PageNum * DataPageSize + (TickNum + 1) * TickSize; e.g. page 2,
            // tick 0 starts one tick-size past the start of page 2.
            FileLock.EnterReadLock();
            try
            {
                TickQuote ret;
                using (var a = MMF.CreateViewAccessor(GetFileTickOffset(PageNum, TickNum), Header.TickSize))
                {
                    a.Read<TickQuote>(0, out ret);
                    return ret;
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        public int GetTicksFromPage<T>(SymbolData Symbol, int PageNum, int startTickNum, int endTickNum, T[] tickArray, int arrayStartIndex) where T : struct
        {
            // The array length is captured only for the error report below.
            var initArrayLength = -1;
            initArrayLength = tickArray.Length;
            // Both bounds are inclusive; e.g. start 0 and end 9 read 10 values into tickArray from
            // arrayStartIndex on. The view spans size * TickSize bytes, so T is expected to be
            // TickSize bytes wide.
            endTickNum = Math.Min(endTickNum, TicksPerPage); //This adds one to the end which we want for getting data stored at the end of the page
            initArrayLength = tickArray.Length;

            long OffsetStart = GetFileTickOffset(PageNum, startTickNum);
            initArrayLength = tickArray.Length;
            long OffsetEnd = GetFileTickOffset(PageNum, endTickNum);
            initArrayLength = tickArray.Length;
            int size = endTickNum - startTickNum + 1;
            initArrayLength = tickArray.Length;

            FileLock.EnterReadLock();
            try
            {
                try
                {
                    initArrayLength = tickArray.Length;
                    using (MemoryMappedViewAccessor a = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                    {
                        a.ReadArray(0, tickArray, arrayStartIndex, size);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged with every input and header figure and then rethrown
                    // with the original stack.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "SDATA.GetTicksFromPage error - details following");
                    StringBuilder sb = new StringBuilder("SDATA.GetTicksFromPage issue : ");
                    try
                    {
                        sb.Append("Symbol=" + Symbol.Symbol + " ");
                        sb.Append("NumTick=" + Symbol.NumTicks + " ");
                        sb.Append("PageNum=" + PageNum + " ");
                        sb.Append("startTickNum=" + startTickNum + " ");
                        sb.Append("endTickNum=" + endTickNum + " ");
                        sb.Append("arrayStartIndex=" + arrayStartIndex + " ");
                        sb.Append("size=" + size + " ");
                        sb.Append("Header.LastFilled=" + Header.LastFilled + " ");
                        sb.Append("Header.Capacity=" + Header.Capacity + " ");
                        sb.Append("Header.TickSize=" + Header.TickSize + " ");
                        sb.Append("(size * Header.TickSize)=" + (size * Header.TickSize) + " ");
                        sb.Append("initArrayLength=" + initArrayLength + " ");
                        sb.Append("tickArray.Length=" + tickArray.Length + " ");
                    }
                    catch (Exception ex2)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex2, "SDATA.GetTicksFromPage EXCEPTION IN EXCEPTION");
                    }
                    Trace.WriteLine(sb.ToString(), "~ERR~");
                    var edi = ExceptionDispatchInfo.Capture(ex);
                    edi.Throw();
                    return -1;
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
            return size;
        }

        public int GetTicksFromPage(SymbolData Symbol, int PageNum, int startTickNum, int endTickNum, ref TickQuote[] tickArray, int arrayStartIndex)
        {
            var initArrayLength = -1;
            initArrayLength = tickArray.Length;
            // Capped at the last tick slot of the page; the range is inclusive, so start 0 and end
            // 4999 read 5000 ticks at the default page size.
            endTickNum = Math.Min(endTickNum, TicksPerPage - 1);

            long OffsetStart = GetFileTickOffset(PageNum, startTickNum);
            long OffsetEnd = GetFileTickOffset(PageNum, endTickNum);
            int size = endTickNum - startTickNum + 1;

            FileLock.EnterReadLock();
            try
            {
                try
                {
                    using (MemoryMappedViewAccessor a = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                    {
                        a.ReadArray<TickQuote>(0, tickArray, arrayStartIndex, size);
                    }
                }
                catch (Exception ex)
                {
                    // If the file was closed by another thread, the read failure returns -1
                    // instead of throwing.
                    if (!IsOpen) return -1;

                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "SDATA.GetTicksFromPage error - details following");
                    StringBuilder sb = new StringBuilder("SDATA.GetTicksFromPage issue : ");
                    try
                    {
                        sb.Append("Symbol=" + Symbol.Symbol + " ");
                        sb.Append("NumTick=" + Symbol.NumTicks + " ");
                        sb.Append("PageNum=" + PageNum + " ");
                        sb.Append("startTickNum=" + startTickNum + " ");
                        sb.Append("endTickNum=" + endTickNum + " ");
                        sb.Append("arrayStartIndex=" + arrayStartIndex + " ");
                        sb.Append("size=" + size + " ");
                        sb.Append("Header.LastFilled=" + Header.LastFilled + " ");
                        sb.Append("Header.Capacity=" + Header.Capacity + " ");
                        sb.Append("Header.TickSize=" + Header.TickSize + " ");
                        sb.Append("(size * Header.TickSize)=" + (size * Header.TickSize) + " ");
                        sb.Append("initArrayLength=" + initArrayLength + " ");
                        sb.Append("tickArray.Length=" + tickArray.Length + " ");
                    }
                    catch (Exception ex2)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex2, "SDATA.GetTicksFromPage EXCEPTION IN EXCEPTION");
                    }
                    Trace.WriteLine(sb.ToString(), "~ERR~");
                    var edi = ExceptionDispatchInfo.Capture(ex);
                    edi.Throw();
                    return -1;
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
            return size;
        }

        /// <summary>
        /// Writes the int at byte 14 of the page header, which the tick-adding methods below store
        /// as the page's tick count; FileLock is taken before the symbol's MMFViewLock, the same
        /// order every page method uses.
        /// </summary>
        public void AdjustNumTicksOnPage(SymbolData Symbol, int PageNum, int NewNumTicks)
        {
            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    Symbol.MMFView.Write<int>(14, ref NewNumTicks);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// This is useful for when you are prepending page from another page lin, you know how many will fit, and you want to put them on the end of the new page
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="PageNum"></param>
        public int GetNumTicksOnPage(SymbolData Symbol, int PageNum)
        {
            // Reads that same tick-count slot through the symbol's cached view of the page.
            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    int Ret;
                    Symbol.MMFView.Read<int>(14, out Ret);
                    return Ret;
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        public void AddTickToPage(SymbolData Symbol, int PageNum, int TickNum, TickQuote Tick)
        {
            // A closed file makes the call a no-op; a tick time of 0 is rejected with an
            // exception.
            if (!(TickNum >= 0 && Tick.QuoteTimeTicks != 0) || !IsOpen)
            {
                if (!IsOpen) return;

                if (Tick.QuoteTimeTicks == 0) throw new ArgumentOutOfRangeException("Tick", String.Format("Tick has 0 as QuoteTimeTicks: {0}", Tick));
                if (TickNum == 0) throw new ArgumentOutOfRangeException("TickNum", String.Format("TickNum={0} is invalid", TickNum));
            }

            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    // The tick goes into slot TickNum + 1, and TickNum + 1 is stored as the page
                    // count; e.g. writing tick 41 sets the count to 42, so writes are expected in
                    // order.
                    Symbol.MMFView.Write<TickQuote>(GetPageTickOffset(TickNum), ref Tick);
                    TickNum++;
                    Symbol.MMFView.Write<int>(14, ref TickNum);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Add a num ticks to a page, increment the number of ticks on the page.
        /// </summary>
        /// <param name="PageNum">The page ID - 1 for the first page, 2 for 2nd, etc.</param>
        /// <param name="TickNum">The tickIndex Index within the page - 0 based</param>
        /// <param name="Ticks">The ticks to add</param>
        public void AddTicksToPage<T>(SymbolData Symbol, int PageNum, int TickNum, T[] Ticks, int ArrayIndex, int TicksToCopy) where T : struct
        {
            // Writes TicksToCopy elements from ArrayIndex and sets the count to TickNum +
            // TicksToCopy; e.g. 50 ticks at position 100 leave a count of 150.
            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    Symbol.MMFView.WriteArray<T>(GetPageTickOffset(TickNum), Ticks, ArrayIndex, TicksToCopy);
                    TickNum += TicksToCopy;
                    Symbol.MMFView.Write<int>(14, ref TickNum);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Apply a split ratio to the values of the stored data.  Divide the price, ask, and bid
        /// fields by the ratio and multiply the volume by it.
        /// </summary>
        /// <param name="PageNum"></param>
        /// <param name="UpToTick"></param>
        /// <param name="Ratio"></param>
        public void SplitAdjust(int PageNum, int UpToTick, double Ratio)
        {
            // The ratio is cast to float for prices and kept as double for volume; a ratio of 2
            // turns price 100 into 50 and volume 300 into 600. Zero or negative ratios do nothing.
            var R = (float)Ratio;
            if (R <= 0f) return;

            long OffsetStart = GetFileTickOffset(PageNum, 0);
            long OffsetEnd = GetFileTickOffset(PageNum, UpToTick);
            // Ticks 0 through UpToTick inclusive are read, rewritten and written back in one
            // block.
            int size = UpToTick + 1;

            FileLock.EnterReadLock();
            try
            {

                using (MemoryMappedViewAccessor a = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                {
                    TickQuote[] ret = new TickQuote[size];

                    a.ReadArray<TickQuote>(0, ret, 0, size);

                    for (int n = 0; n < ret.Length; n++)
                    {
                        ret[n].Ask /= R;
                        ret[n].Bid /= R;
                        ret[n].Price /= R;
                       ret[n].Volume *= Ratio;
                    }

                    a.WriteArray<TickQuote>(0, ret, 0, size);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Mark ticks as Deleted on the page.  Deleted ticks are not evaluated for any calculation
        /// </summary>
        /// <param name="PageNum"></param>
        /// <param name="TickNums"></param>
        public int DeleteTicksOnPage(SymbolData Symbol, int PageNum, IEnumerable<int> TickNums)
        {
            // Returns 0 for no input or any index past the last slot (nothing changed), and -1
            // when exactly TicksPerPage indexes are given, so the caller can drop the whole page
            // instead.
            if (TickNums == null || TickNums.Count() == 0) return 0; //do nothing
            if (TickNums.Count() == TicksPerPage) return -1; //entire page can be deleted, so don't bother adding the ticks

            //Validate parameters
            int lastTickNum = TicksPerPage - 1;
            foreach (int tickNum in TickNums)
            {
                if (tickNum > lastTickNum) return 0; //Invalid data found - return none deleted
            }

            //Do Work
            bool IsEntirePageDeleted = false;
            int ret = 0;

            //Find the first and last ticks to load into the buffer, only these should be included in our buffer
            TickNums = TickNums.OrderBy(v => v).ToArray();
            int firstTickNum = TickNums.First();
            int endTickNum = TickNums.Last();

            long OffsetStart = GetFileTickOffset(PageNum, firstTickNum);
            long OffsetEnd = GetFileTickOffset(PageNum, endTickNum);
            int size = endTickNum - firstTickNum + 1;

            FileLock.EnterReadLock();
            try
            {
                PageHeader ph = new PageHeader();
                // The page header is read through a full-page view so its TotalDeleted counter can
                // grow with each newly deleted tick.
                using (var a = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize))
                {
                    a.Read<PageHeader>(0, out ph);
                    using (MemoryMappedViewAccessor b = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                    {
                        TickQuote[] Ticks = new TickQuote[size];
                        b.ReadArray<TickQuote>(0, Ticks, 0, size);

                        int startIndex = TickNums.First();
                        foreach (int tickNum in TickNums)
                        {
                            if (!Ticks[tickNum - startIndex].IsDeleted)
                            {
                                Ticks[tickNum - startIndex].IsDeleted = true;
                                ph.TotalDeleted++;
                                ret++;
                                // Once every tick on the page is deleted, marking stops and -1 is
                                // returned after the buffer and header are written.
                                if (ph.TotalDeleted == TicksPerPage)
                                {
                                    IsEntirePageDeleted = true;
                                    break;
                                }
                            }
                        }
                        b.WriteArray<TickQuote>(0, Ticks, 0, size);
                    }
                    a.Write<PageHeader>(0, ref ph);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }

            return (IsEntirePageDeleted ? -1 : ret);
        }

        /// <summary>
        /// Mark ticks as Filtered on the page.  Filtered ticks are not evaluated for any calculation
        /// </summary>
        /// <param name="PageNum"></param>
        /// <param name="TickNums"></param>
        public int FilterTicksOnPage(SymbolData Symbol, int PageNum, IEnumerable<int> TickNums)
        {
            // Same checks and buffer handling as DeleteTicksOnPage, but it sets IsFiltered and
            // keeps no page counter; the header is read and written back unchanged.
            if (TickNums == null || TickNums.Count() == 0) return 0; //do nothing
            if (TickNums.Count() == TicksPerPage) return -1; //entire page can be filtered, so don't bother adding the ticks

            //Validate parameters
            int lastTickNum = TicksPerPage - 1;
            foreach (int tickNum in TickNums)
            {
                if (tickNum > lastTickNum) return 0; //Invalid data found - return none filtered
            }

            //Do Work
            int ret = 0;

            //Find the first and last ticks to load into the buffer, only these should be included in our buffer
            TickNums = TickNums.OrderBy(v => v).ToArray();
            int firstTickNum = TickNums.First();
            int endTickNum = TickNums.Last();

            long OffsetStart = GetFileTickOffset(PageNum, firstTickNum);
            long OffsetEnd = GetFileTickOffset(PageNum, endTickNum);
            int size = endTickNum - firstTickNum + 1;

            FileLock.EnterReadLock();
            try
            {
                PageHeader ph = new PageHeader();
                using (var a = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize))
                {
                    a.Read<PageHeader>(0, out ph);
                    using (MemoryMappedViewAccessor b = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                    {
                        TickQuote[] Ticks = new TickQuote[size];
                        b.ReadArray<TickQuote>(0, Ticks, 0, size);

                        int startIndex = TickNums.First();
                        foreach (int tickNum in TickNums)
                        {
                            if (!Ticks[tickNum - startIndex].IsFiltered)
                            {
                                Ticks[tickNum - startIndex].IsFiltered = true;
                                ret++;
                            }
                        }
                        b.WriteArray<TickQuote>(0, Ticks, 0, size);
                    }
                    a.Write<PageHeader>(0, ref ph);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }

            return ret;
        }

        public int ClearFilterTicksOnPage(SymbolData Symbol, int PageNum)
        {
            // Clears IsFiltered on every slot of the page, filled or not, and always returns
            // TicksPerPage.
            int lastTickNum = TicksPerPage - 1;
            long OffsetStart = GetFileTickOffset(PageNum, 0);
            long OffsetEnd = GetFileTickOffset(PageNum, lastTickNum);
            int size = lastTickNum + 1;

            FileLock.EnterReadLock();
            try
            {
                PageHeader ph = new PageHeader();
                using (var a = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize))
                {
                    a.Read<PageHeader>(0, out ph);
                    using (MemoryMappedViewAccessor b = MMF.CreateViewAccessor(OffsetStart, size * Header.TickSize))
                    {
                        TickQuote[] Ticks = new TickQuote[size];
                        b.ReadArray<TickQuote>(0, Ticks, 0, size);
                        for (int n = 0; n < size; n++)
                        {
                            Ticks[n].IsFiltered = false;
                        }
                        b.WriteArray<TickQuote>(0, Ticks, 0, size);
                    }
                    a.Write<PageHeader>(0, ref ph);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }

            return TicksPerPage;
        }

        /// <summary>
        /// Read-modify-write of NextPage through a short-lived view, not through any symbol's
        /// cached view.
        /// </summary>
        public void UpdatePageNext(int PageNum, int newNextPage)
        {
            FileLock.EnterReadLock();
            try
            {
                using (var a = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize))
                {
                    PageHeader PH = new PageHeader();
                    a.Read<PageHeader>(0, out PH);
                    PH.NextPage = newNextPage;
                    a.Write<PageHeader>(0, ref PH);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same change as above, made through the symbol's cached view under its MMFViewLock.
        /// </summary>
        public void UpdatePageNext(SymbolData Symbol, int PageNum, int newNextPage)
        {
            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    PageHeader pageHeader = new PageHeader();
                    Symbol.MMFView.Read(0, out pageHeader);
                    pageHeader.NextPage = newNextPage;
                    Symbol.MMFView.Write(0, ref pageHeader);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Sets both links in one read-modify-write through a short-lived view.
        /// </summary>
        public void UpdatePageLinks(int PageNum, int newPrevPage, int newNextPage)
        {
            FileLock.EnterReadLock();
            try
            {
                using (var a = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize))
                {
                    PageHeader PH = new PageHeader();
                    a.Read<PageHeader>(0, out PH);
                    PH.PrevPage = newPrevPage;
                    PH.NextPage = newNextPage;
                    a.Write<PageHeader>(0, ref PH);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Both links are set through the symbol's cached view under its MMFViewLock.
        /// </summary>
        public void UpdatePageLinks(SymbolData Symbol, int PageNum, int newPrevPage, int newNextPage)
        {
            FileLock.EnterReadLock();
            try
            {
                lock (Symbol.MMFViewLock)
                {
                    UpdateSymbolAccessor(Symbol, PageNum);
                    PageHeader pageHeader = new PageHeader();
                    Symbol.MMFView.Read(0, out pageHeader);
                    pageHeader.PrevPage = newPrevPage;
                    pageHeader.NextPage = newNextPage;
                    Symbol.MMFView.Write(0, ref pageHeader);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Return a new empty page from the MMF
        /// </summary>
        /// <returns></returns>
        internal int NewPage(PageFlags FlagMask, int prevPage=0)
        {
            // Takes the exclusive lock itself, so a caller must not hold FileLock in shared or
            // exclusive mode; holding it upgradeable, as AddSymbolItem does, is allowed.
            long result = 0;
            long offset = 0;

            long newBottom = 0, newFileSize = 0;

            FileLock.EnterWriteLock();
            try
            {
                EchoPageHeader(6, "BEFORE NEW PAGE");

                // Kept only for the error report below.
                newBottom = Header.FirstEmptyPage;
                // Reuses the head of the free list first: that page's NextPage becomes the new
                // head and the empty count drops by one.
                if (Header.FirstEmptyPage > 0)
                {
                    result = Header.FirstEmptyPage;
                    using (var a = MMF.CreateViewAccessor(GetFilePageOffset(result), Header.DataPageSize, MemoryMappedFileAccess.Read))
                    {
                        PageHeader pHeader;
                        a.Read<PageHeader>(0, out pHeader);
                        Header.FirstEmptyPage = pHeader.NextPage;
                    }
                    Header.NumEmpty--;
                }
                else
                { //need to make more space if we're out
                    // With no free page and every allocated page used, the file grows before
                    // LastFilled advances.
                    if (Header.LastFilled == Header.Capacity)
                    {
                        var start = DateTime.UtcNow;
                        long origCapacity = Header.Capacity;
                        long CapacityIncrease = GetIncreasedCapacity();
                        newFileSize = (Header.Capacity + CapacityIncrease) * Header.DataPageSize;
                        if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SData - INCREASING CAPACITY from {0:N0} by {1:N0} pages, {2:N0} bytes.", origCapacity, CapacityIncrease, newFileSize), "~INF~");

                        // The header is saved and flushed, cached views are released and all
                        // metadata is written, because the mapping is disposed next and those
                        // views would no longer be usable.
                        SaveHeader(true);

                        FlushCachedAccessors();
                        WriteAllSymbols();
                        if (MTLogging.Level(CheckIsPortfolioVersion))
                        {
                            Trace.WriteLine(String.Format("SDATA: GROW File at: {0}, increased capacity from {1} to {2}. File Size={3}", MMFQualifiedFileName, origCapacity, Header.Capacity, newFileSize), "~INF~");
                        }
                        MMF.Dispose();
                        MMF = null;
                        if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine("OPENING SDATA: File MMF_NAME=" + MMF_NAME +" newFileSize=" + newFileSize + " at: " + MMFQualifiedFileName);
                        try
                        {
                            // Mapping with a larger capacity extends the file; e.g. 1000 pages
                            // plus an increase of 150 gives a file of 1150 * DataPageSize bytes.
                            MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME, newFileSize);
                        }
                        catch(Exception ex)
                        {
                            // A failed remap is logged and rethrown, leaving the mapping null and
                            // Capacity unchanged.
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, String.Format(String.Format("FAILED creating new MMF file! Size: {0} msg: {1}", newFileSize, ex.Message), result, offset, newBottom, Header.Capacity));
                            var edi = ExceptionDispatchInfo.Capture(ex);
                            edi.Throw();
                        }
                       

                        // Capacity grows only after the remap succeeds; the growth time and size
                        // feed GetIncreasedCapacity's next estimate.
                        Header.Capacity += CapacityIncrease;
                        SaveHeader(true);
                        var end = DateTime.UtcNow;
                        Header.LastCapIncreaseDT = DateTime.UtcNow;
                        Header.LastCapIncreasePages = CapacityIncrease;
                        if (MTLogging.Level(CheckIsPortfolioVersion))
                        {
                            Trace.WriteLine(String.Format("SData - CAPACITY INCREASED from {0:N0} to {1:N0} pages, {2:N0} bytes. Took: {3:N6} seconds",
                                    origCapacity, Header.Capacity, newFileSize, (end - start).TotalSeconds), "~INF~");
                        }
                    }
                    // Takes the next never-used page; e.g. LastFilled 1000 returns page 1000 and
                    // moves LastFilled to 1001.
                    result = Header.LastFilled;
                    Header.LastFilled++;
                }
                // Counted as filled on both paths, from the free list or from the end of the file.
                Header.NumFilled++;
                offset = GetFilePageOffset(result);
                // A fresh header is written with no ticks, the given flags, the given previous
                // page and no next page; the rest of the page keeps whatever bytes it had.
                using (var a = MMF.CreateViewAccessor(offset, Header.DataPageSize))
                {
                    PageHeader PH = new PageHeader();
                    PH.TicksInPage = 0;
                    PH.Flags = FlagMask;
                    PH.PrevPage = prevPage;
                    PH.NextPage = 0;
                    a.Write<PageHeader>(0, ref PH);
                    if (MTLogging.Level(20)) Trace.WriteLine(String.Format("NEW PAGE PageNum={0}, PrevPage={1}, NextPage={2}, Flags={3}, OFFSET={4}", result, PH.PrevPage, PH.NextPage, PH.Flags, offset), "~INF~");
                }
                SaveHeader(false);
                EchoPageHeader(6, "AFTER NEW PAGE");
                return (int)result;
            }
            catch (UnauthorizedAccessException uaex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, uaex, String.Format("SDATA.NewPage result={0}, offset={1} init FirstEmptyPage={2}, Header.Capacity={3}", result, offset, newBottom, Header.Capacity));
                var edi = ExceptionDispatchInfo.Capture(uaex);
                edi.Throw();
                return -1;
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
        }

        private void EchoPageHeader(int pageNum, string AddedLog)
        {
        }

        /// <summary>
        /// Empty a page our return it to the pool of available pages.
        /// </summary>
        /// <param name="PageNum">The page ID - 1 for the first page, 2 for 2nd, etc.</param>
        public void EmptyPage(int PageNum, int NumPages, bool IgnoreEmptyPages = false, bool AdjustLinkedList = true)
        {
            // Frees up to NumPages pages along the NextPage chain from PageNum, pushing each onto
            // the free list head, then splices the chain's neighbours together. E.g. chain
            // 5→8→9→12 with EmptyPage(8, 2) frees 8 and 9 and links 5 to 12.
            Trace.Assert(PageNum < Header.Capacity, String.Format("SData.EmptyPage - Invalid PageNum ({0}), It is greater than Capacity", PageNum));
            Trace.Assert(PageNum >= 0, String.Format("SData.EmptyPage - Invalid PageNum ({0}).  Cannot be less than zero", PageNum));
            FileLock.EnterWriteLock();
            try
            {
                // A page at or beyond LastFilled was never allocated; the call throws and requests
                // consolidation.
                if (PageNum >= Header.LastFilled)
                {
                    ConsolidateOnStartup = true;
                    var ae = new ArgumentOutOfRangeException("PageNum", string.Format("EmptyPage called with page # {0} - outside of range. LastFilled={1}, Capacity={2}.  Set ConsolidateOnStartup = true", PageNum, Header.LastFilled, Header.Capacity));
                    ae.Source = "SData.EmptyPage";
                    throw ae;
                }
                int prevPage = -1;
                int nextPage = 0;
                PageHeader pHeader = new PageHeader();
                while (PageNum != 0)
                {
                    EchoPageHeader(6, "BEFORE EMPTY PAGE");
                    try
                    {
                        long offset = GetFilePageOffset(PageNum);
                        using (var a = MMF.CreateViewAccessor(offset, Header.DataPageSize))
                        {
                            a.Read<PageHeader>(0, out pHeader);
                            if (MTLogging.Level(20)) Trace.WriteLine(String.Format("EMPTY PAGE PageNum={0}, NumPages={1}, Flags={2}, OFFSET = {3}", PageNum, NumPages, pHeader.Flags, offset), "~INF~");
                            // An already-empty page throws unless IgnoreEmptyPages is set; then
                            // only that one page is re-pushed and the walk stops.
                            if (pHeader.Flags.HasFlag(PageFlags.Empty))
                            {
                                if (!IgnoreEmptyPages)
                                {
                                    ConsolidateOnStartup = true;
                                    var ae = new ArgumentException(String.Format("EmptyPage called with page # {0} - page is already empty. LastFilled={1}, Capacity={2}", PageNum, Header.LastFilled, Header.Capacity));
                                    ae.Source = "SData.EmptyPage";
                                    throw ae;
                                }
                                if(NumPages != 1) NumPages = 1;
                            }
                            // The previous link comes only from the first page freed, and the next
                            // link from the last one.
                            if (prevPage == -1) prevPage = pHeader.PrevPage;
                            nextPage = pHeader.NextPage;

                            pHeader.Flags = PageFlags.Empty;
                            pHeader.TicksInPage = 0;
                            // Push onto the free list: freed runs therefore appear in reverse
                            // order on the list.
                            pHeader.NextPage = Header.FirstEmptyPage;
                            Header.FirstEmptyPage = PageNum;
                            Header.NumEmpty++;
                            // With IgnoreEmptyPages the filled count is left alone, as
                            // CheckOrphanPages needs for pages that were never counted as filled.
                            if (!IgnoreEmptyPages) Header.NumFilled--;
                            a.Write<PageHeader>(0, ref pHeader);

                            // Stops at the end of the chain or once NumPages pages are freed; a
                            // starting PageNum of 0 frees nothing.
                            if (nextPage == 0 || NumPages==1) break;
                            NumPages--;
                            PageNum = nextPage;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rethrows with the original stack; pages already freed stay changed in
                        // the in-memory header, which is not saved on this path.
                        var edi = ExceptionDispatchInfo.Capture(ex);
                        edi.Throw();
                    }
                }

                SaveHeader(false);
                // CheckOrphanPages turns this off, since orphan pages are not part of any live
                // chain.
                if (AdjustLinkedList)
                {
                    if (prevPage > 0)
                    {
                        //fix the next of the prev
                        using (var a = MMF.CreateViewAccessor(GetFilePageOffset(prevPage), Header.DataPageSize))
                        {
                            a.Read<PageHeader>(0, out pHeader);
                            pHeader.NextPage = nextPage;
                            a.Write<PageHeader>(0, ref pHeader);
                        }
                    }
                    if (nextPage > 0)
                    {
                        //fix the prev of the nxt
                        using (var a = MMF.CreateViewAccessor(GetFilePageOffset(nextPage), Header.DataPageSize))
                        {
                            a.Read<PageHeader>(0, out pHeader);
                            pHeader.PrevPage = prevPage;
                            a.Write<PageHeader>(0, ref pHeader);
                        }
                    }
                }
                EchoPageHeader(6, "AFTER EMPTY PAGE");
            }
            finally
            {   
                FileLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Builds a full page map that reads every free-list page header, so this is costly; any
        /// error is logged and reported as false.
        /// </summary>
        public bool IsConsolidateNeeded
        {
            get
            {
                bool Ret = false;
                try
                {
                    var stats = GetCapacityStats(true);
                    return stats.IsConsolidateNeeded;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "SDATA.ConsolidateNeeded");
                }
                return Ret;
            }
        }

        public bool ConsolidateOnStartup
        {
            // Stored as a bit in Header.Flags, so it persists only when the header is saved.
            get { return (Header.Flags & HeaderFlags.NeedConsolidate) == HeaderFlags.NeedConsolidate; }
            set
            {
                if (value)
                {
                    Header.Flags |= HeaderFlags.NeedConsolidate;
                }
                else
                {
                    Header.Flags &= ~HeaderFlags.NeedConsolidate;
                }
            }
        }

        public bool ValidateOnStartup
        {
            // Header bit cleared by ValidateData once validation has run.
            get { return (Header.Flags & HeaderFlags.NeedValidate) == HeaderFlags.NeedValidate; }
            set
            {
                if (value)
                {
                    Header.Flags |= HeaderFlags.NeedValidate;
                }
                else
                {
                    Header.Flags &= ~HeaderFlags.NeedValidate;
                }
            }
        }

        public bool ClearBackfillTimeOnStartup
        {
            // Header bit set by CheckVersion for old app versions and cleared by
            // ClearBackfillTime.
            get { return (Header.Flags & HeaderFlags.NeedClearLastBackfillTime) == HeaderFlags.NeedClearLastBackfillTime; }
            set
            {
                if (value)
                {
                    Header.Flags |= HeaderFlags.NeedClearLastBackfillTime;
                }
                else
                {
                    Header.Flags &= ~HeaderFlags.NeedClearLastBackfillTime;
                }
            }
        }


        public bool Consolidate(IStatusUpdate statusUpdate = null)
        {
            string SDataFileName = null;
            // Files at or below each version threshold get the matching volume conversion applied
            // to every tick while copying.
            bool AddingVolumes = (OldFileVersion <= ConvertToDoubleVolumesVersion) ? true : false;
            bool AddingTickVolumes = (OldFileVersion <= ConvertToTickVolumesVersion) ? true : false;
            string InitialStatus = null;
            int InitialProgress = 0;
            if (statusUpdate != null)
            {
                // The caller's status text and progress are restored in finally, whatever the
                // outcome.
                InitialStatus = statusUpdate.UpdateText;
                InitialProgress = statusUpdate.Progress;
            }
            try
            {
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA - CONSOLIDATE - STARTING"));

                var statsBefore = GetCapacityStats();
                // New capacity is the live page count plus a growth allowance from
                // GetIncreasedCapacity.
                long newCapacity = statsBefore.ConsolidateCapacity;

                // A temporary instance has no mapping name and does not replace SData.Current.
                SData sdTemp = new SData(true);
                sdTemp.AppVersion = AppVersion;
                sdTemp.DataFolder = DataFolder;
                // GetTempFileName creates an empty file; it is deleted and only its base name
                // kept, so the new file is created under that name inside DataFolder.
                SDataFileName = Path.GetTempFileName();
                File.Delete(SDataFileName);
                SDataFileName = Path.GetFileName(SDataFileName);
                sdTemp.CreateMMF(SDataFileName, SData.DEF_PAGE_SIZE, newCapacity);
                sdTemp.MaxStoredDays = MaxStoredDays;
                sdTemp.ActualStoredDays = ActualStoredDays;
                sdTemp.ClearBackfillTimeOnStartup = ClearBackfillTimeOnStartup;
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA - CONSOLIDATE - Created new file size {0}", newCapacity));
                int myProgress = 0;
                int curProgress = 0;
                string myStatus = null;


                DateTime startInTicks = DateTime.UtcNow;

                //*** GET THE TICK DATA
                myProgress = 0;
                curProgress = 70;
                myStatus = "Consolidating Intraday Data";
                if (statusUpdate != null) statusUpdate.Update(myStatus, myProgress);

                // Progress runs from 0 to 70 over this tick pass; a failure on one symbol is
                // logged and the symbol skipped.
                for (int n = 0; n < ItemCount; n++)
                {
                    try
                    {
                        var sd = Items[n];
                        if (sd != null && sd.NumTicks > 0)
                        {
                            // All ticks are read before copying so they can be converted in
                            // memory.
                            var ticks = sd.GetTicks(0, sd.NumTicks - 1);
                            // A non-portfolio display name longer than 3 times the symbol, or
                            // longer than 2 times it and containing a space, is reset; e.g. "ABC"
                            // with a 10-character display name loses it.
                            if (!sd.IsPortfolio && (sd.DisplaySymbol.Length > sd.Symbol.Length * 3 || (sd.DisplaySymbol.Length > sd.Symbol.Length * 2 && sd.DisplaySymbol.Contains(' ')))) sd.DisplaySymbol = null;

                            // AddSymbolItem copies the symbol's fields into the new file because
                            // the argument is a SymbolData.
                            var newSd = sdTemp.AddSymbolItem(sd);
                            if (AddingVolumes)
                            {
                                for (int n1 = 0; n1 < ticks.Length; n1++)
                                {
                                    ticks[n1].Volume = ticks[n1].VolumeInt;
                                }
                            }
                            // Converts running totals into per-tick volumes, walking backwards so
                            // each step uses an unchanged predecessor: 100, 150, 140, 200 become
                            // 0, 50, 0, 60, with negatives clamped to 0.
                            if (AddingTickVolumes)
                            {
                                for (int n1 = ticks.Length - 1; n1 > 0; n1--)
                                {
                                    var diff = ticks[n1].Volume - ticks[n1 - 1].Volume;
                                    if (diff < 0) diff = 0;
                                    ticks[n1].Volume = diff;
                                }
                                ticks[0].Volume = 0;
                            }

                            if (newSd != null) newSd.AddTickArray(ticks);
                        }

                        if (statusUpdate != null) statusUpdate.Update(myStatus, (int)(myProgress + ((double)n / ItemCount * curProgress)));
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "SDATA.Consolidate 2");
                    }
                }
                DateTime end = DateTime.UtcNow;
                long TotalTicks = end.Ticks - startInTicks.Ticks;
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("*** SDATA.Consolidate - COPY INTRADAY took {0} ticks, {1} milliseconds", TotalTicks, TotalTicks / TimeSpan.TicksPerMillisecond));

                //*** GET THE HISTORICAL DATA
                startInTicks = DateTime.UtcNow;
                myProgress += curProgress;
                curProgress = 20;
                myStatus = "Consolidating Historical Data";
                if (statusUpdate != null) statusUpdate.Update(myStatus, myProgress);

                // History pass, progress 70 to 90; symbols copied in the tick pass are found again
                // by AddSymbolItem instead of being added twice.
                for (int n = 0; n < ItemCount; n++)
                {
                    var sd = Items[n];
                    if (sd != null)
                    {
                        sd.LoadHistQuotes();
                        if (sd.HistQuotes != null && sd.HistQuotes.Count > 0)
                        {
                            sd.LoadHistEvents();
                            SymbolData sdNew = sdTemp.AddSymbolItem(sd);
                            if (sdNew != null)
                            {
                                // Both files share one event list object here.
                                sdNew.HistEvents = sd.HistEvents; //copying the reference here instead of calling the setter - more efficient
                                sdNew.SaveHistQuotes(sd.HistQuotes, false, false);
                                sdNew.SaveHistEvents(sd.HistEvents, false, false);
                            }
                        }
                    }
                    if (statusUpdate != null) statusUpdate.Update(myStatus, (int)(myProgress + ((double)n / ItemCount * curProgress)));
                }
                end = DateTime.UtcNow;
                TotalTicks = end.Ticks - startInTicks.Ticks;
                if (MTLogging.Level(CheckIsPortfolioVersion) && Debugger.IsAttached) Trace.WriteLine(String.Format("*** SDATA.Consolidate - COPY HISTORICAL took {0} ticks, {1} milliseconds", TotalTicks, TotalTicks / TimeSpan.TicksPerMillisecond));
                //** END OF HIST DATA

                myProgress += curProgress;
                curProgress = 5;
                myStatus = "Updating Data File";
                if (statusUpdate != null) statusUpdate.Update(myStatus, myProgress);

                startInTicks = DateTime.UtcNow;
                // The temporary file is closed, then this instance closes, which flushes
                // everything, before the files are swapped.
                sdTemp.CloseMMF();
                //next line is still needed because we CLOSE automatically at the end
                CloseMMF();
                // Rotation: drop any stale .BAK, move the current file to .BAK, move the new file
                // into place, delete .BAK and reopen.
                File.Delete(MMFQualifiedFileName + ".BAK");
                File.Move(MMFQualifiedFileName, MMFQualifiedFileName + ".BAK");
                File.Move(sdTemp.MMFQualifiedFileName, MMFQualifiedFileName);
                File.Delete(MMFQualifiedFileName + ".BAK");
                // Reopening loads fresh SymbolData objects into Items, so references obtained
                // before Consolidate no longer point at entries in this instance.
                OpenMMF();
                end = DateTime.UtcNow;
                TotalTicks = end.Ticks - startInTicks.Ticks;
                if (MTLogging.Level(CheckIsPortfolioVersion) && Debugger.IsAttached) Trace.WriteLine(String.Format("*** SDATA.Consolidate - MOVE FILES took {0} ticks, {1} milliseconds", TotalTicks, TotalTicks / TimeSpan.TicksPerMillisecond));

                // Cleared in the header after the reopen; it reaches disk with the next header
                // save.
                ConsolidateOnStartup = false;
                return true;
            }
            catch (IOException ex)
            {
                // Errors are logged and false returned; the temporary file name is then removed.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "SDATA.Consolidate");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "SDATA.Consolidate");
            }
            finally
            {
                if (statusUpdate != null) statusUpdate.Update(InitialStatus, InitialProgress);
            }
            // Reached only after a failure, since success returns above.
            if (!String.IsNullOrWhiteSpace(SDataFileName))
            {
                try
                {
                    File.Delete(SDataFileName);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "SDATA.Consolidate.Cleanup");
                }
            }
            return false;
        }

        public struct CapacityStats
        {
            public bool IsConsolidateNeeded
            {
                get
                {
                    // True on a detected problem, or when all three hold: no growth in the last 2
                    // days, compact capacity under half the current one, and a file over 300 MiB.
                    // E.g. a 1000 MiB file with 400 MiB of live pages, last grown a week ago,
                    // gives true.
                    bool Ret = ProblemDetected || ((LastCapacityIncreaseDT < DateTime.UtcNow.AddDays(-2) && (ConsolidateCapacity < CurrentCapacity * 0.5) && CurrentFileSize > 300 * 1048576));
                    return Ret;
                }
            }
            public long NumFilled { get; internal set; }
            public long NumEmpty { get; internal set; }
            public long CurrentCapacity { get; internal set; }
            public long ConsolidateCapacity { get; internal set; }
            public long CurrentFileSize { get; internal set; }
            public long ConsolidateFileSize { get; internal set; }
            public DateTime LastCapacityIncreaseDT { get; internal set; }
            public bool ProblemDetected { get; internal set; }
        }

        public CapacityStats GetCapacityStats(bool IncludeEmpty = false)
        {
            // A closed file returns an all-default struct; no FileLock is taken while the page map
            // is built.
            CapacityStats CS = new CapacityStats();
            if (!IsOpen) return CS;

            int numHeaders, numData, numFilled;
            int numEmpty;
            DateTime start, end;
            long TotalTicks;
            bool ProblemDetected = false;
            start = DateTime.UtcNow;

            var pageMap = GetPageMap(true, IncludeEmpty, out numHeaders, out numData, out numEmpty, out ProblemDetected);
            // Filled counts the file header page, one SymData page per symbol, and every data
            // page.
            numFilled = numHeaders + numData;

            end = DateTime.UtcNow;
            TotalTicks = end.Ticks - start.Ticks;
            if (MTLogging.Level(CheckIsPortfolioVersion) && Debugger.IsAttached) Trace.WriteLine(String.Format("*** SDATA.GetCapacityStats - GetPageMap took {0} ticks, {1} milliseconds", TotalTicks, TotalTicks / TimeSpan.TicksPerMillisecond));

            long CapacityIncrease = GetIncreasedCapacity(numFilled);

            CS.ProblemDetected = ProblemDetected;
            CS.NumFilled = numFilled;
            CS.NumEmpty = numEmpty;
            CS.CurrentCapacity = Header.Capacity;
            // Capacity a consolidated file would get: live pages plus the same growth formula,
            // based on that live count.
            CS.ConsolidateCapacity = numFilled + CapacityIncrease;
            CS.CurrentFileSize = CS.CurrentCapacity * Header.DataPageSize;
            CS.ConsolidateFileSize = CS.ConsolidateCapacity * Header.DataPageSize;
            CS.LastCapacityIncreaseDT = Header.LastCapIncreaseDT;
            return CS;
        }

        public List<int> CheckOrphanPages(bool UpdateHeader = false, bool AssertIfNeeded = false)
        {
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH START"));

            // Replaced by GetPageMap below; any page below LastFilled that ends up unmarked is an
            // orphan.
            bool[] pages = new bool[Header.LastFilled];

            int numHeaders, numData, numFilled = 0;
            int numEmpty = 0;
            bool problemDetected = false;

            int PreviouslyFilled = 0;
            int PreviouslyEmpty = 0;



            // Exclusive when counts will be rewritten, shared otherwise.
            if (UpdateHeader) FileLock.EnterWriteLock();
            else FileLock.EnterReadLock();
            try
            {
                PreviouslyFilled = Header.NumFilled;
                PreviouslyEmpty = Header.NumEmpty;

                pages = GetPageMap(true, true, out numHeaders, out numData, out numEmpty, out problemDetected);
                numFilled = numHeaders + numData;

                if (UpdateHeader)
                {
                    // Counts are reset to what the map found; EmptyPage below then adds each freed
                    // orphan to NumEmpty.
                    Header.NumFilled = numFilled;
                    Header.NumEmpty = numEmpty;

                    SaveHeader(false);
                }
            }
            finally
            {
                if (UpdateHeader) FileLock.ExitWriteLock();
                else FileLock.ExitReadLock();
            }

            List<int> foundOrphans = new List<int>();
            for (int n = 0; n < pages.Length; n++)
            {
                if (!pages[n]) foundOrphans.Add(n);
            }

            // Orphans are freed one page at a time after the lock is released, since EmptyPage
            // takes the exclusive lock itself; a circular free list skips this step.
            if (UpdateHeader && !problemDetected)
            {
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH: Emptying {0} orphan pages", foundOrphans.Count));
                foreach (int page in foundOrphans)
                {
                    EmptyPage(page, 1, true, false);
                }
            }
            if (problemDetected)
            {
                Trace.WriteLine(String.Format("SDATA - PROBLEM DETECTED. Most likely circular reference. Need consolidation"));
            }
            if (MTLogging.Level(CheckIsPortfolioVersion))
            {
                Trace.WriteLine(String.Format("SDATA - HEADER Had: FILLED Pages: {0} EMPTY Pages: {1}", PreviouslyFilled, PreviouslyEmpty));
                Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH: Header Pages: {0}", numHeaders));
                Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH: Data   Pages: {0}", numData));
                Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH: EMPTY  Pages: {0}", numEmpty));
                Trace.WriteLine(String.Format("SDATA - ORPHAN SEARCH: ORPHANS: {0} out of {1}", foundOrphans.Count, Header.LastFilled));
            }


            // Asserts only when the caller asks for it and orphans were found.
            Trace.Assert(!AssertIfNeeded || foundOrphans.Count == 0, String.Format("SDATA 0 ORPHAN SEARCH Found {0} Orphan pages. out of {1}", foundOrphans.Count, Header.LastFilled));

            return foundOrphans;
        }

        private bool[] GetPageMap(bool IncludeFilled, bool IncludeEmpty, out int numHeaders, out int numData, out int numEmpty, out bool problemDetected)
        {
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.PageMap - Starting"));
            // One flag per page below LastFilled; page 0, the file header, is always marked.
            bool[] pages = new bool[Header.LastFilled];

            pages[0] = true;
            numHeaders = 1; //We know the file header itself is the first page
            numData = 0;
            numEmpty = 0;
            problemDetected = false;

            if (IncludeFilled)
            {
                // Walks Items, so symbols must be loaded first; no FileLock is taken here.
                for (int i = 0; i < ItemCount; i++)
                {
                    if (Items[i] != null)
                    {
                        //page used for the pointer back to this symbol header info 
                        numHeaders++;
                        pages[Items[i].MMFPageNum] = true;

                        //pages used for the ticks
                        var TickPages = (Items[i].NumTicks - 1) / TicksPerPage + 1;
                        var TickPageMap = Items[i].PageMap;
                        for (int n = 0; n < TickPages; n++)
                        {
                            if (TickPageMap[n] > 0)
                            {
                                pages[TickPageMap[n]] = true;
                                numData++;
                            }
                        }

                        //pages used for the hist quotes
                        var HistPages = (Items[i].NumHistQuotes - 1) / TicksPerPage + 1;
                        var HistPageMap = Items[i].HistPageMap;
                        for (int n = 0; n < HistPages; n++)
                        {
                            if (HistPageMap[n] > 0)
                            {
                                pages[HistPageMap[n]] = true;
                                numData++;
                            }
                        }

                        // Hist Events Pages
                        if (Items[i].HistEventsPage > 0)
                        {
                            pages[Items[i].HistEventsPage] = true;
                            numData++;
                        }
                    }
                }
            }

            if (IncludeEmpty)
            {
                long Next = Header.FirstEmptyPage;
                while (Next > 0)
                {
                    // A free-list page that is already marked (used by a symbol or seen twice)
                    // means the free list loops or overlaps; the walk stops and consolidation is
                    // requested.
                    if (pages[Next])
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | (Debugger.IsAttached ? MTErrorObj.Actions.Log : 0), "SDATA.PageMap - Problem detected. Circular reference.", String.Format("Page {0} is already used", Next), null, "SDATA");
                        problemDetected = true;
                        break;
                    }
                    pages[Next] = true;

                    numEmpty++;
                    using (var a = MMF.CreateViewAccessor(GetFilePageOffset(Next), Header.DataPageSize, MemoryMappedFileAccess.Read))
                    {
                        PageHeader pHeader;
                        a.Read<PageHeader>(0, out pHeader);
                        Next = pHeader.NextPage;
                    }
                }
            }
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.PageMap - FINISHED"));
            if (problemDetected) ConsolidateOnStartup = true;
            return pages;
        }

        #region Header Functions

        private void LoadHeader()
        {
            try
            {
                // The view is three pages long, using the DataPageSize set by the constructor,
                // because the real header is not known until it is read.
                using (var a = MMF.CreateViewAccessor(0, Header.DataPageSize * 3))
                {
                    // Read through the view's pointer, as in SaveHeader (Mono cannot pass a struct
                    // this large to the accessor's generic Read).
                    unsafe
                    {
                        byte* p = null;
                        a.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                        try
                        {
                            fixed (FileHeader* h = &Header)
                                Buffer.MemoryCopy(p + a.PointerOffset, h, sizeof(FileHeader), sizeof(FileHeader));
                        }
                        finally { a.SafeMemoryMappedViewHandle.ReleasePointer(); }
                    }
                }
                // A missing growth time is set to now, so GetIncreasedCapacity treats the file as
                // recently grown.
                if (Header.LastCapIncreaseDT == DateTime.MinValue) Header.LastCapIncreaseDT = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so OpenMMF fails with the original exception.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, String.Format("SDATA.LoadHeader DataPageSize={0} - ERROR: {1}", Header.DataPageSize, ex.Message), null, ex, "SDATA");
                var edi = ExceptionDispatchInfo.Capture(ex);
                edi.Throw();
            }
        }

        /// <summary>
        /// Writes Header to the start of the file. While BatchMode is on, a save that is not
        /// forced is only marked as pending and done when the batch ends. A forced save is also
        /// flushed to disk.
        /// </summary>
        private unsafe void SaveHeader(bool Force)
        {
            // Unforced saves inside BatchMode are only marked pending, and the BatchMode setter
            // writes them when the count returns to zero.
            if (!Force && BatchMode)
            {
                _batchModeSave = true;
                return;
            }
            using (var a = MMF.CreateViewAccessor(0, sizeof(FileHeader)))
            {
                // Copied through the view's pointer: Mono cannot pass a struct this large to
                // the accessor's generic Write.
                byte* p = null;
                a.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                try
                {
                    fixed (FileHeader* h = &Header)
                        Buffer.MemoryCopy(h, p + a.PointerOffset, sizeof(FileHeader), sizeof(FileHeader));
                }
                finally { a.SafeMemoryMappedViewHandle.ReleasePointer(); }
                // Forced saves are flushed so the header is on disk before anything that depends
                // on it, such as a remap or a close.
                if (Force) a.Flush();
            }
        }


        /// <summary>
        /// Counts nested batch operations.  When the last one ends, a pending header save is done.
        /// </summary>
        private long _batchMode = 0;
        /// <summary>
        /// Nesting counter: each true increments and each false decrements it. E.g. LoadAllSymbols
        /// sets it around loading, so many EmptyPage header saves collapse into one write at the
        /// end.
        /// </summary>
        public bool BatchMode
        {
            get => Interlocked.Read(ref _batchMode)>0;
            set
            {
                if (value) Interlocked.Increment(ref _batchMode);
                else
                {
                    if (Interlocked.Decrement(ref _batchMode) <= 0 && _batchModeSave)
                    {
                        _batchModeSave = false;
                        SaveHeader(false);
                    }
                }
            }
        }
        private bool _batchModeSave = false;

        #endregion


        #region ReadWrite Helper Functions
        /// <summary>
        /// Point a symbol's accessor at an appropriate filter in the MMF
        /// </summary>
        /// <param name="PageNum"></param>
        private void UpdateSymbolAccessor(SymbolData Symbol, int PageNum)
        {
            // Reuses the symbol's cached single-page view and remaps it only when the page
            // changes; callers hold FileLock shared and the symbol's MMFViewLock. A closed file
            // returns without a view.
            if (!IsOpen) return;

            Trace.Assert(PageNum < Header.Capacity, String.Format("SData.UpdateSymbolAccessor - Invalid PageNum ({0}), It is greater than Capacity", PageNum));
            Trace.Assert(PageNum >= 0, String.Format("SData.UpdateSymbolAccessor - Invalid PageNum ({0}).  Cannot be less than zero", PageNum));
            {
                if (PageNum != Symbol.MMFViewPage || Symbol.MMFView == null)
                {
                    Symbol.MMFViewPage = PageNum;
                    if (Symbol.MMFView != null)
                    {
                        Symbol.MMFView.Dispose();
                    }
                    Symbol.MMFView = MMF.CreateViewAccessor(GetFilePageOffset(PageNum), Header.DataPageSize);
                }
            }
        }

        /// <summary>
        /// Flush all cached accessors.  They will be re-created when needed, worst case, it will waste a little time
        /// </summary>
        private void FlushCachedAccessors()
        {
            // Every Items entry below ItemCount must be non-null; views must be released before
            // the mapping is disposed.
            for (int n = 0; n < ItemCount; n++)
            {
                {
                    lock (Items[n].MMFViewLock)
                    {
                        if (Items[n].MMFView != null)
                        {
                            Items[n].MMFView.Flush();
                            Items[n].MMFView.Dispose();
                            Items[n].MMFView = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes every loaded symbol's metadata with noLock, so the caller must already hold
        /// FileLock.
        /// </summary>
        private void WriteAllSymbols()
        {
            for (int n = 0; n < ItemCount; n++)
            {
                SaveSymbolData(Items[n], true);
            }
        }

        /// <summary>
        /// Allow external entities to ask this MMF to save all opened symbol objects.  This might be expensive.
        /// It would be a good idea to call this every hour or something
        /// </summary>
        public void Save()
        {
            // Takes the exclusive lock, so all page reads and writes wait while metadata is
            // written.
            FileLock.EnterWriteLock();
            try
            {
                WriteAllSymbols();
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
        }

        private void LoadAllSymbols()
        {
            // BatchMode coalesces the header saves of any EmptyPage calls made while loading; it
            // is turned off in finally even if loading throws.
            BatchMode = true;
            try { 
            ItemCount = 0;
            ItemsIndex.Clear();

            int n1 = 0;
            int numFound = 0;
            int n;
            // Scans all MAX_NUM_SYMBOLS slots, not just NumSymbols, so nonzero entries anywhere in
            // the table are found.
            for (n = 0; n < MAX_NUM_SYMBOLS; n++)
            {
                unsafe
                {
                    fixed (int* pArray = Header.SymbolPage)
                    {
                        if (pArray[n] > 0)
                        {
                            numFound++;
                            long pageNum = pArray[n];

                            //Check to see if this is even the right kind of page - this read is expensive, worried about app start time
                            Trace.Assert(pageNum < Header.Capacity, String.Format("SData.LoadAllSymbols - Invalid PageNum ({0}), It is greater than Capacity", pageNum));
                            Trace.Assert(pageNum >= 0, String.Format("SData.LoadAllSymbols - Invalid PageNum ({0}).  Cannot be less than zero", pageNum));
                            using (var a = MMF.CreateViewAccessor(pageNum * Header.DataPageSize, Header.DataPageSize))
                            {
                                PageHeader PH;
                                a.Read<PageHeader>(0, out PH);
                                // A slot pointing at a page without the SymData flag aborts
                                // loading, and OpenMMF fails.
                                if (!PH.Flags.HasFlag(PageFlags.SymData))
                                    throw new ApplicationException(String.Format("Initial read of MMF file - corrupt - page #{0} is NOT a symbol data page!", pageNum));
                            }

                            SymbolData sd = new SymbolData(this, pageNum, ItemCount);
                            // Metadata starts one tick slot into the page, after the PageHeader,
                            // as SaveSymbolData writes it.
                            using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(((long)pageNum * Header.DataPageSize + Header.TickSize), (Header.DataPageSize - Header.TickSize))))
                            {
                                sd.FromStream(reader);
                            }
                            // Symbols with neither ticks nor history are dropped and their page
                            // freed.
                            if (sd.NumTicks == 0 && sd.NumHistQuotes == 0)
                            {
                                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA cleanup: symbol {0} on page {1} zero ticks", sd.Symbol, pageNum));
                                EmptyPage((int)pageNum, 1, AdjustLinkedList: true);
                            }
                            else
                            {
                                sd.AdjustNumTicks(OldFileVersion);
                                Items[ItemCount] = sd;
                                try
                                {
                                    // A duplicate name is logged, but the entry still takes an
                                    // Items slot and ItemCount still advances, while the index
                                    // keeps pointing at the first one.
                                    ItemsIndex.Add((sd.Symbol ?? "").Trim().ToUpperInvariant(), ItemCount);
                                }
                                catch (Exception ex)
                                {
                                    var existingIndex = -1;
                                    if (ItemsIndex.ContainsKey(sd.Symbol)) existingIndex = ItemsIndex[sd.Symbol];
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, String.Format("SDATA.AddSymbolItem INDEX ERROR: Symbol={0} ItemCount={1} existingIndex={2}  IsOpen={3} ERROR: {4}",
                                                sd.Symbol, ItemCount, existingIndex, IsOpen, ex.Message), null, ex, "SDATA");
                                }

                                ItemCount++;
                                // Kept page numbers are packed to the front of the table; e.g.
                                // slots 7, 12, 15 with symbol 12 dropped become 7, 15, and slot 2
                                // is zeroed below.
                                pArray[n1] = pArray[n];
                                n1++;
                            }
                        }
                    }
                }
            }

            // A file closed cleanly (Yes) is marked No until the next clean close; otherwise each
            // unclean start adds the next failure bit, Fail1 then Fail2 then Fail3, and
            // ValidateData refuses once all three are set.
            if (Header.SavedProperly == SavedPropEnum.Yes) Header.SavedProperly = SavedPropEnum.No;
            else
            {
                if ((Header.SavedProperly & SavedPropEnum.StartedAfterFail3) != 0) { } // Do nothing here, we're done.
                else if ((Header.SavedProperly & SavedPropEnum.StartedAfterFail2) != 0) Header.SavedProperly |= SavedPropEnum.StartedAfterFail3; // Increase error causes to three
                else if ((Header.SavedProperly & SavedPropEnum.StartedAfterFail1) != 0) Header.SavedProperly |= SavedPropEnum.StartedAfterFail2; // Increase error causes to two
                else Header.SavedProperly |= SavedPropEnum.StartedAfterFail1; // Increase error counts to one
            }

            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("Cleaning up SDATA: was {0}, now {1}", numFound, ItemCount));

            //clean up the rest of the items, they are duplicates
            unsafe
            {
                fixed (int* pArray = Header.SymbolPage)
                {
                    for (int p = n1; p < numFound; p++)
                    {
                        pArray[p] = 0;
                    }
                }
            }

                // NumSymbols changes only when entries were dropped.
                if (numFound != n1)
                {
                    Header.NumSymbols = n1;
                }
            }
            finally { BatchMode = false; }
        }


        #endregion


        /// <summary>
        /// This function validates all symbols, tick-pages clear themselves when we ask for the ticks, the hist quotes are validated here. It also checks
        /// the empty page list to be sure we don't have any invalid ones.
        /// 
        /// Consider saving a snapshot right before calling this - this is done by dbmaint
        /// </summary>
        public List<string> ValidateData(IStatusUpdate statusUpdate = null)
        {
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.ValidateData START"));
            // Uses the state read at open time; three unclean starts in a row make the file
            // unusable here.
            if ((SavedProperly & (SavedPropEnum.StartedAfterFail1 | SavedPropEnum.StartedAfterFail2 | SavedPropEnum.StartedAfterFail3)) == (SavedPropEnum.StartedAfterFail1 | SavedPropEnum.StartedAfterFail2 | SavedPropEnum.StartedAfterFail3))
            {
                throw new ApplicationException("The SDATA File is corrupt.  Started multiple times");
            }

            List<SymbolData> localSymbolList = GetSymbolList();
            List<string> resetSymbols = new List<string>();
            bool problemDetected = false;
            string InitialStatus = null;
            int InitialProgress = 0;
            if (statusUpdate != null)
            {
                InitialStatus = statusUpdate.UpdateText ?? "";
                InitialProgress = statusUpdate.Progress;
            }
            try
            {
                int myProgress = 0;
                int curProgress = 100;
                string myStatus = null;

                myProgress = 0;
                curProgress = 100;
                // An incoming status already starting with "Validating" is kept so the caller's
                // wording stays on screen.
                if (InitialStatus != null && InitialStatus.StartsWith("Validating", StringComparison.InvariantCulture)) myStatus = InitialStatus;
                else myStatus = "Validating stored data";
                if (statusUpdate != null) statusUpdate.Update(myStatus, myProgress);

                for(var ind=0;ind<localSymbolList.Count;ind++)
                {
                    var sd = localSymbolList[ind];
                    bool ReadError = false;

                    if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.ValidateData Symbol: {0}", sd.Symbol));
                    // A symbol failing validation has its tick data cleared; after the first clear
                    // failure, later clears pass true and the failing one is retried once with
                    // true.
                    if (!sd.ValidateData())
                    {
                        resetSymbols.Add(sd.Symbol);
                        try
                        {
                            sd.ClearData(0, problemDetected);
                        }
                        catch (Exception ex)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, String.Format("SDATA.ValidateData 1 - ERROR: {0}", ex.Message));
                            if (!problemDetected)
                            {
                                problemDetected = true;
                                try
                                {
                                    sd.ClearData(0, true);
                                }
                                catch (Exception ex2)
                                {
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex2, String.Format("SDATA.ValidateData 2 - ERROR: {0}", ex2.Message));
                                }
                            }
                        }
                        ReadError = true;
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, null, String.Format("DATA VALIDATION FAILED for {0} and has been cleared", sd.Symbol));
                    }
                    // History is validated separately; a symbol is listed only once even if both
                    // checks fail.
                    if (!sd.ValidateHistData())
                    {
                        if (!ReadError) resetSymbols.Add(sd.Symbol);
                        sd.ClearHistData();
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, null, String.Format("HIST DATA VALIDATION FAILED for {0} and has been cleared", sd.Symbol));
                    }


                    if (!problemDetected)
                    {
                        // Once a problem is found, page checks stop for all remaining symbols;
                        // each tick page must be below LastFilled and not flagged empty.
                        for (int n = 0; n < sd.TickPages; n++)
                        {
                            // The assignment records the result of each page check so the loop can
                            // stop on the first bad page.
                            if (problemDetected = !ValidatePage(sd.PageMap[n], false, true)) break;
                        }
                    }
                    if (!problemDetected && sd.NumHistQuotes > 0)
                    {
                        var HistPages = (sd.NumHistQuotes - 1) / TicksPerPage + 1;
                        var HistPageMap = sd.HistPageMap;
                        for (int n = 0; n < HistPages; n++)
                        {
                            if (HistPageMap[n] > 0 && (problemDetected = !ValidatePage(sd.HistPageMap[n], false, true))) break;
                        }
                    }
                    if (statusUpdate != null) statusUpdate.Update(myStatus, (int)(myProgress + ((double)ind / localSymbolList.Count * curProgress)));
                }
            }
            finally
            {
                if (statusUpdate != null) statusUpdate.Update(InitialStatus, InitialProgress);
            }
            // The free list is checked only if no earlier problem was found.
            if (!problemDetected)
            {
                problemDetected = !ValidateEmptyPages();
            }
            // Any problem requests consolidation; the validate request is cleared in every case.
            if (problemDetected) ConsolidateOnStartup = true;
            ValidateOnStartup = false;
            if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine(String.Format("SDATA.ValidateData END"));
            return resetSymbols;
        }

        public bool ValidatePage(int PageNum, bool ShouldBeEmpty, bool nolocks = false)
        {
            bool ret = true; //we want it to by ok, until we find something wrong
            Trace.Assert(PageNum < Header.Capacity, String.Format("SData.ValidatePage - Invalid PageNum ({0}), It is greater than Capacity", PageNum));
            Trace.Assert(PageNum >= 0, String.Format("SData.ValidatePage - Invalid PageNum ({0}).  Cannot be less than zero", PageNum));
            if(!nolocks) FileLock.EnterReadLock();
            try
            {
                // Pages at or beyond LastFilled were never allocated and always fail.
                if (PageNum >= Header.LastFilled) ret = false;
                else
                {
                    try
                    {
                        PageHeader pHeader;
                        long offset = GetFilePageOffset(PageNum);
                        using (var a = MMF.CreateViewAccessor(offset, Header.DataPageSize))
                        {
                            a.Read<PageHeader>(0, out pHeader);
                            if (MTLogging.Level(20)) Trace.WriteLine(String.Format("EMPTY PAGE PageNum={0}, Flags={1}, OFFSET={2}", PageNum, pHeader.Flags, offset), "~INF~");
                            // Valid only when the page's Empty flag matches what the caller
                            // expects; a read error also fails.
                            if (pHeader.Flags.HasFlag(PageFlags.Empty) != ShouldBeEmpty) ret = false;
                        }
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }
                }
            }
            finally
            {
                if (!nolocks) FileLock.ExitReadLock();
            }
            return ret;
        }

        public bool ValidateEmptyPages()
        {
            // Walks the free list without taking FileLock; a page seen twice or a page without the
            // Empty flag makes the list invalid.
            bool[] pages = new bool[Header.LastFilled];

            pages[0] = true;
            bool isValid = true;

            long offset = 0;
            long Next = 0;
            PageHeader pHeader;
            try
            {
                EchoPageHeader(6, "BEFORE ValidateEmptyPages");

                Next = Header.FirstEmptyPage;
                while (isValid && Next > 0)
                {
                    if (pages[Next])
                    {
                        isValid = false;
                        break;
                    }
                    offset = GetFilePageOffset(Next);

                    pages[Next] = true;
                    using (var a = MMF.CreateViewAccessor(offset, Header.DataPageSize))
                    {
                        a.Read<PageHeader>(0, out pHeader);
                        if (!pHeader.Flags.HasFlag(PageFlags.Empty))
                        {
                            isValid = false;
                            break;
                        }
                        Next = pHeader.NextPage;
                    }
                }
                EchoPageHeader(6, "AFTER ValidateEmptyPages");
                return isValid;
            }
            catch (UnauthorizedAccessException uaex)
            {
                // Only access errors are caught and reported as invalid; other errors propagate to
                // the caller.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, uaex, String.Format("SDATA.ValidateEmptyPages result={0}, offset={1} PageNum={2}", isValid, offset, Next));
            }
            return false;
        }



        /// <summary>
        /// Determines the number of pages to add when detrmining if the MMF needs to be consolidated or is out of room
        /// </summary>
        /// <param name="basedOnCapacity"></param>
        /// <returns></returns>
        private long GetIncreasedCapacity(long basedOnCapacity = 0)
        {
            //allocate at-least about an hours worth
            long CapacityIncrease = 20;

            //if we're opening a new instance or guessing the amount to consolidate into, use the current capacity
            if (basedOnCapacity == 0)
            {
                // Growth starts at 20 pages; with no base given the current capacity is used and
                // recent growth raises it. Then at least twice the active symbols, at least 5% of
                // the base, capped at max(700, 15% of the base). E.g. capacity 10000, grown 400
                // five minutes ago, 300 active: max(800, 600, 500) = 800, under the cap of 1500.
                basedOnCapacity = Header.Capacity;

                //if we added pages last 10 minutes, increase at 2x that number, or at-least 20
                if ((DateTime.UtcNow - Header.LastCapIncreaseDT).TotalMinutes < 10)
                {
                    // Growth within the last 10 minutes doubles the previous increase.
                    CapacityIncrease = Math.Max(CapacityIncrease, 2 * Header.LastCapIncreasePages);
                }
                //else if we added pages last 20 minutes, increase at 1.5x that number, or at-least 20
                else if ((DateTime.UtcNow - Header.LastCapIncreaseDT).TotalMinutes < 20)
                {
                    // Growth within the last 20 minutes uses 1.5 times the previous increase.
                    CapacityIncrease = Math.Max(CapacityIncrease, (long)(1.5 * Header.LastCapIncreasePages));
                }
            }

            //allocate at-least about 2x what we're doing right now
            CapacityIncrease = Math.Max(CapacityIncrease, (long)2 * GetActiveSymbols());

            //allocate at-least 5% to lower our chances of having to reallocate
            CapacityIncrease = Math.Max(CapacityIncrease, (long)(0.05 * basedOnCapacity));

            //try to prevent jumping from 2GB to 4GB in one eval, and don't alloc insanely large capacity 
            CapacityIncrease = Math.Min(CapacityIncrease, Math.Max(700, (long)(0.15 * basedOnCapacity)));

            // E.g. capacity 1000, no recent growth, 10 active symbols: max(20, 20, 50) = 50 pages,
            // under the cap of 700.
            return CapacityIncrease;
        }

        /// <summary>
        /// Make an educated guess about the number of actively updating symbols
        /// </summary>
        /// <returns></returns>
        private int GetActiveSymbols()
        {
            // Counts symbols whose TimeStamp falls in the last 24 hours, walking Header.NumSymbols
            // entries, each of which must be loaded.
            int ret = 0;
            DateTime OneDayAgo = DateTime.UtcNow.AddDays(-1);
            for (int n = 0; n < Header.NumSymbols; n++)
            {
                if (Items[n].TimeStamp > OneDayAgo) ret++;
            }
            return ret;
        }

        /// <summary>
        /// Page n starts at n * DataPageSize, so page 0 is the file header and page 3 starts at 3 *
        /// DataPageSize.
        /// </summary>
        private long GetFilePageOffset(long PageNum)
        {
            //pagenum is 1 based;
            return PageNum * Header.DataPageSize;
        }

        /// <summary>
        /// Returns the offsdet to read the ticks for the tick specified
        /// </summary>
        /// <param name="PageNum"></param>
        /// <param name="TickNum"></param>
        /// <returns></returns>
        private long GetFileTickOffset(long PageNum, int TickNum)
        {
            //put a single header at the bottom of every page, and an index tickIndex page at the top
            return (PageNum * Header.DataPageSize) + (((long)TickNum + 1) * Header.TickSize);
        }

        /// <summary>
        /// Offset inside a single page view, used with a symbol's cached view: tick 0 sits one
        /// TickSize past the page start, after the header slot. GetFileTickOffset adds the page
        /// start on top of this.
        /// </summary>
        private long GetPageTickOffset(int TickNum)
        {
            return (((long)TickNum + 1) * (long)(Header.TickSize));
        }

        #region IDisposable Members

        ~SData()
        {
            // The finalizer still closes the file through Dispose(false), which writes metadata
            // and the header under FileLock.
            if (_current == this) _current = null;
            Dispose(false);
        }

        /// <summary>
        /// Closes the file if open and suppresses finalization, so the finalizer's close does not
        /// run again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free other managed objects that implement
                // IDisposable only
            }

            //Close the file nicely
            if (IsOpen) CloseMMF();
        }
        #endregion

        #region TEST functions
        public SymbolData[] TEST_GetSymbols()
        {
            // Copies the first ItemCount entries into a new array.
            SymbolData[] ret = new SymbolData[ItemCount];
            for (int n = 0; n < ItemCount; n++)
            {
                ret[n] = Items[n];
            }
            return ret;
        }

        public int TEST_FirstEmpty()
        {
            // Head of the free list; 0 means it is empty.
            return Header.FirstEmptyPage;
        }
        #endregion



        /// <summary>
        /// Indexer view over GetTickFromPage; each access takes the shared lock and maps a fresh
        /// one-tick view.
        /// </summary>
        public class TickIndexer
        {
            private SData _sData = null;
            public TickIndexer(SData parentSData)
            {
                _sData = parentSData;
            }
            public TickQuote this[SymbolData Symbol, int PageNum, int TickNum]
            {
                get
                {
                    return _sData.GetTickFromPage(Symbol, PageNum, TickNum);
                }
            }
        }

        /// <summary>
        /// Keeps SymbolData objects that live only in memory, keyed by the strings given to Init,
        /// plus scan definitions and per-scan results; lookups normalize to trimmed upper case, so
        /// keys must be stored that way to be found.
        /// </summary>
        public class FireHoseManager
        {
            private TDictionary<string, SymbolData> Items = new TDictionary<string, SymbolData>();
            private TDictionary<string, ScanDescription> _availableScans = new TDictionary<string, ScanDescription>();
            public void Init(IEnumerable<string> allSymbols, bool forceInit=false)
            {
                // allSymbols is enumerated several times, so it should be a stable collection.
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine($"FIREHOSE INIT STARTING allSymbols.Count={allSymbols.Count()}, forceInit={forceInit}");
                lock(this)
                {
                    // The first call (empty dictionary) builds it and forces the reset below;
                    // later calls do nothing unless forceInit is set.
                    if (Items.Count == 0) {
                        forceInit = true;
                        Items = new TDictionary<string, SymbolData>(allSymbols.Count() + 100);
                        foreach (var symbol in allSymbols)
                        {
                            Items.Add(symbol, new SymbolData(symbol));
                        }
                        // Initialized only when at least one symbol was supplied.
                        Initialized = Items.Count > 0;
                    }
                    else if (forceInit)
                    {
                        foreach (var symbol in allSymbols)
                        {
                            // Listed symbols missing from the dictionary are added, and each
                            // listed symbol is cleared.
                            var sd = Items.GetValueAddIfNotExist(symbol, () => new SymbolData(symbol));
                            sd.Clear(false);
                            // ** BUT DOES NOT CLEAR HIGH/LOW, quote of data, isRegTrading
                        }
                    }
                    if (forceInit)
                    {
                        // On forced init every held symbol, listed or not, has its high, low,
                        // 52-week and LULD values reset and treats its next tick as the first.
                        foreach (var sd in Items.Values)
                        {
                            sd.NextTickIsFirst = true; //force HI LO to be reset
                            sd.High = 0;
                            sd.High52 = 0;
                            sd.Low = 0;
                            sd.Low52 = 0;
                            sd.LULDHigh = 0;
                            sd.LULDLow = 0;
                            sd.LULDReceived = false;
                        }
                    }
                }
                if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine($"FIREHOSE INIT FINISHED forceInit={forceInit}");
            }

            public bool Initialized { get; private set; }

            public SymbolData FindSymbolItem(MTSymbol symbol)
            {
                if (symbol == null)
                {
                    var ae = new ArgumentNullException("symbol", "Symbol object cannot be null");
                    ae.Source = "SData.Firehose.FindSymbolItem";
                    throw ae;
                }
                return FindSymbolItem(symbol.Symbol);
            }

            public SymbolData FindSymbolItem(string symbol)
            {
                // Normalized to trimmed upper case; blank or null throws ArgumentNullException.
                symbol = (symbol ?? "").Trim().ToUpperInvariant();

                if (string.IsNullOrWhiteSpace(symbol))
                {
                    var ae = new ArgumentNullException("symbol", "symbol value cannot be null");
                    ae.Source = "SData.Firehose.FindSymbolItem";
                    throw ae;
                }

                SymbolData ret = null;
                Items.TryGetValue(symbol, out ret);
                return ret;
            }

            public SymbolData Subscribe(string symbol, DataChangedHandler dataChangedCallback)
            {
                return Subscribe(symbol, SData.SubscribeType.DataChanged, dataChangedCallback);
            }


            public SymbolData Subscribe(string symbol, SubscribeType subType, DataChangedHandler dataChangedCallback)
            {
                // Unlike SData.Subscribe, an unknown symbol returns null and no placeholder is
                // created.
                if (String.IsNullOrWhiteSpace(symbol)) return null;
                symbol = symbol.Trim().ToUpperInvariant();
                var sd = FindSymbolItem(symbol);

                if (sd != null)
                {
                    if (dataChangedCallback != null)
                    {
                        // Only the two data-changed events are handled; a history subscription
                        // returns the symbol without attaching anything. Removing before adding
                        // keeps each callback attached once.
                        switch (subType)
                        {
                            case SData.SubscribeType.DataChanged:
                                sd.DataChanged -= dataChangedCallback;
                                sd.DataChanged += dataChangedCallback;
                                break;
                            case SData.SubscribeType.DataChangedSync:
                                sd.DataChangedSync -= dataChangedCallback;
                                sd.DataChangedSync += dataChangedCallback;
                                break;
                        }
                    }
                }
                return sd;
            }


            public bool Unsubscribe(string symbol, DataChangedHandler dataChangedCallback)
            {
                return Unsubscribe(symbol, SubscribeType.DataChanged, dataChangedCallback);
            }
            public bool Unsubscribe(string symbol, SubscribeType subType, DataChangedHandler dataChangedCallback)
            {
                // Returns true when the symbol is found and the type is one of the two
                // data-changed events.
                if (String.IsNullOrWhiteSpace(symbol)) return false;


                bool Ret = false;

                SymbolData sd = null;
                SubCacheEntry sdSubCache = null;

                sd = FindSymbolItem(symbol);

                if (sd != null)
                {
                    switch (subType)
                    {
                        case SubscribeType.DataChanged:
                            sd.DataChanged -= dataChangedCallback;
                            Ret = true;
                            break;
                        case SubscribeType.DataChangedSync:
                            sd.DataChangedSync -= dataChangedCallback;
                            Ret = true;
                            break;
                        default:
                            break;
                    }
                }

                return Ret;
            }


            public List<KeyValuePair<string, T>> GetAllValues<T>(Func<SymbolData, T> valueHandler)
            {
                var ret = new List<KeyValuePair<string, T>>();
                // Each symbol is projected through the handler and paired with its symbol string.
                var symItemValues = Items.ValueList;
                foreach (var value in symItemValues)
                {
                    ret.Add(new KeyValuePair<string, T>(value.Symbol, valueHandler(value)));
                }
                return ret;
            }

            public List<KeyValuePair<string, bool>> Filter(SorterFilter filter)
            {
                // Prepared once, then each symbol is tested; the result pairs every symbol with
                // its filter outcome.
                filter.PrepFilter();
                var symItemValues = Items.ValueList;
                List<KeyValuePair<string, bool>> ret = new List<KeyValuePair<string, bool>>(symItemValues.Count);
                foreach (var value in symItemValues)
                {
                    ret.Add(new KeyValuePair<string, bool>(value.Symbol, filter.IsFiltered(value)));
                }
                return ret;

            }

            /// <summary>
            /// ColumnNames length sets how many values each ScanResult holds.
            /// </summary>
            public class ScanDescription
            {
                public String ScanID;
                public String Name;
                public String[] ColumnNames;
            }
            public void ScansSet(List<ScanDescription> newlist)
            {
                // A null list leaves the scans unchanged.
                if (newlist == null) return;
                var newIDs = new List<string>();
                foreach (var scan in newlist) newIDs.Add(scan.ScanID);
                var needClear = new List<string>();
                try
                {
                    // The whole replacement runs inside the dictionary's lock; IDs absent from the
                    // new list are collected for clearing.
                    _availableScans.CallLocked(new Action(() =>
                    {
                        needClear = _availableScans.KeyListNoLock.Except(newIDs).ToList();
                        _availableScans.ClearNoLock();
                        foreach (var scan in newlist)
                        {
                            _availableScans.AddNoLock(scan.ScanID, scan);
                        }
                    }), true);
                }
                finally { OnAvailableScansChanged(); }

                // Stored results whose column count differs from the new definition are also
                // queued for clearing.
                foreach (var scan in _availableScans.Values)
                {
                    if (_scanResults.ContainsKey(scan.ScanID))
                    {
                        var numValues = _scanResults[scan.ScanID];
                        if (numValues != null && numValues.Count > 0 && numValues.First().Value.Values.Length != scan.ColumnNames.Length)
                            needClear.Add(scan.ScanID);
                    }
                }
                // Each queued ID goes through ScanClearResults.
                foreach (var scan in needClear)
                {
                    ScanClearResults(scan);
                }
            }

            public List<ScanDescription> ScanGetAvailable()
            {
                // Returns the dictionary's list of current scan definitions.
                return _availableScans.ValueList;
            }
            public ScanDescription ScanGetAvailable(string scanID)
            {
                ScanDescription ret;
                // Unknown IDs return null.
                if (_availableScans.TryGetValue(scanID, out ret)) return ret;
                return null;
            }


            public event EventHandler AvailableScansChanged;
            private void OnAvailableScansChanged()
            {
                AvailableScansChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// This is sent to the Plugin to see if the Plugin's scanner is running
            /// </summary>
            /// <param name="scanID"></param>
            /// <returns></returns>
            public bool ScanExists(string scanID)
            {
                // Blank IDs count as not running.
                if (String.IsNullOrWhiteSpace(scanID)) return false;
                return (_availableScans.ContainsKey(scanID));
            }

            /// <summary>
            /// Results per scan ID, then per system symbol.
            /// </summary>
            private TDictionary<string, TDictionary<string, ScanResult>> _scanResults = new TDictionary<string, TDictionary<string, ScanResult>>();

            /// <summary>
            /// This is sent to the Plugin to have it start filling the ScanResult Firehosemanager
            /// </summary>
            /// <param name="scanID"></param>
            public bool ScanClearResults(string scanID)
            {
                // Only a known scan that already has results gets a fresh, empty result set;
                // returns false for unknown scans.
                if (!ScanExists(scanID)) return false;
                if (_scanResults.ContainsKey(scanID)) _scanResults[scanID] = new TDictionary<string, ScanResult>();
                return true;
            }

            [DebuggerDisplay("Value={Value}, ColorValue={ColorValue}")]
            public class ScanValue
            {
                public Object Value;
                public int ColorValue;
            }
            public bool ScanAddValue(string ScanID, string systemSymbol, DateTime scanDT, int ColNumber, object Value, int valueColor)
            {
                // The per-scan dictionary is created on first use.
                if (!_scanResults.ContainsKey(ScanID)) _scanResults.AddIfNotExists(ScanID, new TDictionary<string, ScanResult>());

                ScanResult sr = null;
                // Locks the per-scan dictionary only while finding or creating the symbol's
                // result; the value write below happens outside that lock.
                lock (_scanResults[ScanID])
                {
                    if (!_scanResults[ScanID].TryGetValue(systemSymbol, out sr))
                    {
                        // A new result gets one slot per column of the scan's definition.
                        sr = new ScanResult(_availableScans[ScanID].ColumnNames.Length, systemSymbol);
                        _scanResults[ScanID].Add(systemSymbol, sr);
                    }
                }
                sr.ScanDT = scanDT;
                // Column slots are created lazily; ColNumber must lie within the column count.
                if (sr.Values[ColNumber] == null) sr.Values[ColNumber] = new ScanValue();
                sr.Values[ColNumber].Value = Value;
                sr.Values[ColNumber].ColorValue = valueColor;

                //notify the Symdata that it should Receive this
                var sd = Firehose.FindSymbolItem(systemSymbol);
                if (sd == null)
                {
                    if (MTLogging.Level(CheckIsPortfolioVersion)) Trace.WriteLine("SDATA.FirehoseManager.ScanAddValue: SYMDATA NOT FOUND!!! Symbol=" + systemSymbol + " ScanID=" + ScanID);
                    return false;
                }
                else sd.Notify(SymbolDataChangeType.Added);
                return true;
            }

            [DebuggerDisplay("Symbol={Symbol}, ScanDT={ScanDT}, Values={Values}")]
            public class ScanResult
            {
                public String Symbol;
                public DateTime ScanDT;
                public ScanValue[] Values = null;
                public ScanResult(int numValues, string symbol)
                {
                    Values = new ScanValue[numValues];
                    Symbol = symbol;
                }

                /// <summary>
                /// True when any non-null value is a true Boolean or a nonzero number of the listed
                /// types; any other type counts as triggered. E.g. [null, 0, 0.0] is false, while
                /// [0, "x"] is true.
                /// </summary>
                public bool IsTriggered
                {
                    get
                    {
                        foreach (var val in Values)
                        {
                            if ((val?.Value) == null) continue;
                            switch (val.Value.GetType().FullName)
                            {
                                case "System.Boolean":
                                    if ((Boolean)val.Value) return true;
                                    break;
                                case "System.Int32":
                                    if ((Int32)val.Value != 0) return true;
                                    break;
                                case "System.Int16":
                                    if ((Int16)val.Value != 0) return true;
                                    break;
                                case "System.UInt16":
                                    if ((UInt16)val.Value != 0) return true;
                                    break;
                                case "System.Int64":
                                    if ((Int64)val.Value != 0) return true;
                                    break;
                                case "System.Single":
                                    if ((Single)val.Value != 0) return true;
                                    break;
                                case "System.Decimal":
                                    if ((Decimal)val.Value != 0) return true;
                                    break;
                                case "System.Double":
                                    if ((Double)val.Value != 0) return true;
                                    break;
                                default:
                                    return true;
                            }
                        }
                        return false;
                    }
                }
                public int GetFirstScanResultColor()
                {
                    try
                    {
                        // Returns the first nonzero color in column order, or 0 when none is set.
                        var numVals = Values?.Length ?? 0;
                        if (numVals == 0) return 0;
                        for (int n = 0; n < numVals; n++)
                        {
                            if (Values[n] != null && Values[n].ColorValue != 0) return Values[n].ColorValue;
                        }
                    }
                    catch { }
                    return 0;
                }

                public int GetScanResultColor(int resultNum)
                {
                    // A missing slot, an empty column or an out-of-range index all return 0.
                    try
                    {
                        if (Values == null) return 0;
                        return Values[resultNum]?.ColorValue ?? 0;
                    }
                    catch
                    {
                        return 0;
                    }
                }

            }

            /// <summary>
            /// Searches the list of query scan results for one that matches the scanID
            /// </summary>
            /// <param name="scanID"></param>
            /// <param name="symbol"></param>
            /// <returns></returns>
            public ScanResult ScanGetValue(string scanID, string symbol)
            {
                // Null when either the scan or the symbol has no result.
                if (_scanResults.ContainsKey(scanID))
                {
                    ScanResult result;
                    if (_scanResults[scanID].TryGetValue(symbol, out result)) return result;
                }
                return null;
            }

            public bool ScanIsTriggered(string scanID, string symbol)
            {
                TDictionary<string, ScanResult> symbols;
                // False when there is no result; otherwise the result's IsTriggered.
                if (_scanResults.TryGetValue(scanID, out symbols))
                {
                    ScanResult symbolResult;
                    if (symbols.TryGetValue(symbol, out symbolResult)) return symbolResult.IsTriggered;
                }
                return false;
            }

        }
    }
}
