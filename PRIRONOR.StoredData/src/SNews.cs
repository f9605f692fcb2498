/*
 * Stores news items in a local SQLite file, removes duplicates by their Hash value, links each
 * item to symbol strings, keeps a latest-news time for each symbol, and notifies per-symbol
 * subscribers. Open resolves the path, creates or upgrades the schema and builds the prepared
 * commands, so it must run before the store and query methods; Close releases everything again.
 * All writes go through one connection, under DBWriteLock, with one transaction per operation,
 * while most reads use a second connection. AddNewsItem gathers symbols, StoreNewsItem inserts or
 * merges the row and its symbol links, and OnNewsChanged then dispatches events outside the
 * subscription lock.
 */
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Holds the state of one database file; the only state shared between instances is the static
    /// Current reference.
    /// </summary>
    public class SNews
    {
        /// <summary>
        /// The constructor overwrites this, so when several instances exist, Current is whichever
        /// one was constructed last.
        /// </summary>
        private static SNews _current;

        public SNews()
        {
            _current = this;
        }

        public static SNews Current
        {
            get => _current;
        }

        /// <summary>
        /// Two connections to the same file: DBWrite carries every insert, update and delete inside
        /// DBWriteLock transactions, and DBRead serves most lookups and listings. Both are null
        /// while closed, and the DBFileName and DataFolder setters treat a non-null DBWrite as
        /// "open".
        /// </summary>
        private SQLiteConnection DBWrite, DBRead;
        /// <summary>
        /// Retention window in days. AddNewsItem drops items dated before UtcNow minus this value,
        /// and _updateSymbolRecords only moves a symbol's latest time forward for items inside the
        /// window. With the default 60, an item dated 61 days ago is rejected.
        /// </summary>
        public double NumDaysToKeep { get; set; } = 60.0;

        private const string SQLITE_VER = "3";

        /// <summary>
        /// Holds the Header version, read again after CreateDB and at the end of Open.
        /// </summary>
        private int DBVersion = 0;

        /// <summary>
        /// Serializes all work on DBWrite: transactions, symbol record writes and cache clearing.
        /// _updateSymbolRecords uses its commands without its own lock and relies on the caller
        /// holding this lock.
        /// </summary>
        private object DBWriteLock = new object();

        /// <summary>
        /// The expected schema. Open compares these strings as text against the normalized SQL read
        /// back from sqlite_master. Any edit must match that normalized form exactly, or Open will
        /// see a mismatch and enter its upgrade path. The SymbolNewsItem cascade only fires while
        /// foreign keys are enabled on the connection.
        /// </summary>
        private string[] DatabaseStructure = new string[]
        {
            "CREATE TABLE 'Symbols' ( 'SymbolID' INTEGER, 'Symbol' TEXT, 'LatestTimestamp' INTEGER, PRIMARY KEY('SymbolID') )",
            "CREATE INDEX 'SymbolNames' ON 'Symbols' ( 'Symbol' )",
            "CREATE TABLE 'SymbolNewsItem' ( 'NewsItemID' INTEGER, 'SymbolID' INTEGER, PRIMARY KEY('NewsItemID','SymbolID'), FOREIGN KEY('NewsItemID') REFERENCES 'NewsItems'('NewsItemID') ON DELETE CASCADE )",
            "CREATE INDEX 'NewsItemsForSymbol' ON 'SymbolNewsItem' ('SymbolID')",
            "CREATE TABLE 'Header' ( 'Version' INTEGER )",
            "CREATE TABLE 'NewsItems' ( 'NewsItemID' INTEGER, 'Title' TEXT, 'Source' TEXT, 'URL' TEXT, 'Flags' INTEGER DEFAULT 0, 'Timestamp' INTEGER DEFAULT 0, 'ReceivedTimestamp' INTEGER, 'Hash' INTEGER, 'SymbolsStr' TEXT, PRIMARY KEY('NewsItemID') )",
            "CREATE INDEX 'NewsItemTimestamps' ON 'NewsItems' ( 'Timestamp' )",
            "CREATE INDEX 'NewsItemsReceived' ON 'NewsItems' ( 'ReceivedTimestamp' )",
            "CREATE INDEX 'NewsItemHash' ON 'NewsItems' ( 'Hash' )"
        };

        /// <summary>
        /// Cache of the latest news time for each symbol. GetLastNewsDateForSymbol fills it, and
        /// _updateSymbolRecords and the mark-as-read methods keep it in step. DateTime.MinValue
        /// means the symbol was marked read or has no stored time.
        /// </summary>
        private TDictionary<string, DateTime> LastTimeStamps = new TDictionary<string, DateTime>();

        #region prepared SQL Commands
        /// <summary>
        /// Prepared commands, built in Open and disposed in Close. Their parameter values are
        /// shared between calls, so each use either locks the command object itself or runs under
        /// DBWriteLock. The commands bound to DBWrite see rows written earlier in the same open
        /// transaction.
        /// </summary>
        private SQLiteCommand cmdFindNewsItemHash,
                           cmdInsertNewsItem,
                           cmdUpdateNewsItem,
                           cmdFindNewsItemByID,
                           cmdGetSymbolsForItemID,
                           cmdGetIndexSymbols,
                           cmdInsertIntoSymbols,
                           cmdUpdateSymbolTimestamp,
                           cmdInsertIntoNewsItemSymbols,
                           cmdCheckNewsItemSymbol,
                           cmdGetSymbolID,
                           cmdGetSymbolTimestamp;
        #endregion

        private string _dbFileName;
        /// <summary>
        /// Set true only as the last step of Open, and false in Close before the connections are
        /// closed. Most public methods return an empty or default result while it is false.
        /// </summary>
        public bool IsOpen = false;

        /// <summary>
        /// Reads the Version value from Header. When the table has no row, it writes 1001 through
        /// SetVersion and returns 1001, so the first call on a new database both creates and
        /// reports the version.
        /// </summary>
        public int GetVersion()
        {
            using (SQLiteCommand cmd = new SQLiteCommand("select Version from Header", DBRead))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    return (int)reader.GetInt64(0);
                }

                SetVersion(1001);
                return 1001;
            }
        }

        /// <summary>
        /// Inserts a Header row holding the given version on DBWrite. The return value is the
        /// constant 1001, whatever the argument.
        /// </summary>
        public int SetVersion(int version)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("insert into Header (Version) values (@Version)", DBWrite))
            {
                cmd.Parameters.Add(new SQLiteParameter("@Version"));
                cmd.Parameters["@Version"].Value = version;

                cmd.ExecuteNonQuery();
                return 1001;
            }
        }

        /// <summary>
        /// File name of the database, combined with DataFolder by DBQualifiedFileName. The setter
        /// throws while a connection is open, so it can only change before Open or after Close;
        /// Open assigns it itself when given a name.
        /// </summary>
        public string DBFileName
        {
            get => _dbFileName;

            set
            {
                if (DBWrite != null)
                {
                    var ex = new ApplicationException("Cannot change the DataFolder or FileName while the Database is open");
                    ex.Source = "SqlNews.DBFileName";
                    throw ex;
                }

                _dbFileName = value;
            }
        }

        private string _dataFolder;


        /// <summary>
        /// Folder placed in front of DBFileName; it has the same open-state guard as DBFileName.
        /// </summary>
        public string DataFolder
        {
            get => _dataFolder;

            set
            {
                if (DBWrite != null)
                {
                    var ex = new ApplicationException("Cannot change the DataFolder or FileName while the Database File is open");
                    ex.Source = "SqlNews.DataFolder";
                    throw ex;
                }

                _dataFolder = value;
            }
        }

        /// <summary>
        /// Full path used for both connections. It is null when DBFileName is blank, the bare file
        /// name when DataFolder is blank, and otherwise the Path.Combine result. For example,
        /// DataFolder "data" and DBFileName "news.db" give "data", the platform separator, then
        /// "news.db".
        /// </summary>
        public string DBQualifiedFileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DBFileName))
                    return null;

                string result = null;

                if (string.IsNullOrWhiteSpace(DataFolder))
                {
                    result = DBFileName;
                }
                else
                {
                    result = System.IO.Path.Combine(DataFolder, DBFileName);
                }

                return result;
            }
        }

        /// <summary>
        /// Raised at the start of Open, before any path is resolved, so a handler can still set
        /// DataFolder or DBFileName while the store is closed.
        /// </summary>
        public event EventHandler BeforeOpen;

        private void OnBeforeOpen()
        {
            BeforeOpen?.Invoke(this, EventArgs.Empty);
        }

        #region Database Management
        /// <summary>
        /// Reads the CREATE statements of the current database from sqlite_master. It returns them
        /// normalized so they can be compared with DatabaseStructure, and it also returns them
        /// through code as C# verbatim-string lines. Entries whose name starts with "sqlite_", such
        /// as automatic primary-key indexes, are skipped because they carry no SQL text.
        /// </summary>
        public string[] GetDBCreateCommands(out string code)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("select * from sqlite_master", DBRead))
            {
                List<string> Tables = new List<string>();
                StringBuilder sb = new StringBuilder();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (((string)reader["name"]).StartsWith("sqlite_"))
                            continue;

                        // The ReplaceAll calls rewrite double quotes as single quotes and turn
                        // newlines and tabs into spaces. This matches the single-line,
                        // single-quoted form used in DatabaseStructure.
                        string s = (string)reader["sql"];
                        s = s.ReplaceAll("\"", "'");
                        s = s.ReplaceAll("\n\t", " ");
                        s = s.ReplaceAll("\n", " ");
                        s = s.ReplaceAll("\t", " ");

                        Tables.Add(s);
                        // Each statement becomes @"sql" followed by a comma and CRLF.
                        sb.Append("@\"").Append(s).Append("\",").Append("\r\n");
                    }

                    // Removes the comma and CRLF after the last entry, so a single statement X
                    // ends up as @"X". On a database with no user objects the builder is empty,
                    // and this Remove call throws ArgumentOutOfRangeException.
                    sb.Remove(sb.Length - 3, 3);
                    code = sb.ToString();
                    return Tables.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds a fresh database at DBQualifiedFileName, deleting any existing file there first.
        /// It opens both connections, runs every DatabaseStructure statement on DBWrite, then reads
        /// the version, which also writes the first Header row.
        /// </summary>
        public void CreateDB(string QualifiedFileName)
        {
            if (File.Exists(DBQualifiedFileName)) File.Delete(DBQualifiedFileName);

            SQLiteConnection.CreateFile(DBQualifiedFileName);

            _openConnections();

            foreach (var sql in DatabaseStructure)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, DBWrite))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            DBVersion = GetVersion();
        }

        /// <summary>
        /// Disposes every prepared command under DBWriteLock. An inner finally then closes and
        /// nulls both connections, so they close even if disposal throws. Any exception is logged
        /// as critical rather than propagated.
        /// </summary>
        public void Close()
        {
            if (MTLogging.Level(MTNetMessageLevels.NetEvents))
                Trace.WriteLine("SNEWS: CLOSING!!! START");


            try
            {
                try
                {
                    lock (DBWriteLock)
                    {
                        if (cmdFindNewsItemHash != null) cmdFindNewsItemHash.Dispose();
                        cmdFindNewsItemHash = null;

                        if (cmdInsertNewsItem != null) cmdInsertNewsItem.Dispose();
                        cmdInsertNewsItem = null;

                        if (cmdUpdateNewsItem != null) cmdUpdateNewsItem.Dispose();
                        cmdUpdateNewsItem = null;

                        if (cmdInsertIntoSymbols != null) cmdInsertIntoSymbols.Dispose();
                        cmdInsertIntoSymbols = null;

                        if (cmdUpdateSymbolTimestamp != null) cmdUpdateSymbolTimestamp.Dispose();
                        cmdUpdateSymbolTimestamp = null;

                        if (cmdInsertIntoNewsItemSymbols != null) cmdInsertIntoNewsItemSymbols.Dispose();
                        cmdInsertIntoNewsItemSymbols = null;

                        if (cmdCheckNewsItemSymbol != null) cmdCheckNewsItemSymbol.Dispose();
                        cmdCheckNewsItemSymbol = null;

                        if (cmdGetSymbolID != null) cmdGetSymbolID.Dispose();
                        cmdGetSymbolID = null;

                        if (cmdGetSymbolTimestamp != null) cmdGetSymbolTimestamp.Dispose();
                        cmdGetSymbolTimestamp = null;

                        if (cmdFindNewsItemByID != null) cmdFindNewsItemByID.Dispose();
                        cmdFindNewsItemByID = null;

                        if (cmdGetSymbolsForItemID != null) cmdGetSymbolsForItemID.Dispose();
                        cmdGetSymbolsForItemID = null;

                        if (cmdGetIndexSymbols != null) cmdGetIndexSymbols.Dispose();
                        cmdGetIndexSymbols = null;
                    }
                }
                finally
                {
                    // Cleared before the connections close, so methods that check IsOpen stop
                    // using them.
                    IsOpen = false;

                    DBWrite?.Close();
                    DBWrite = null;

                    DBRead?.Close();
                    DBRead = null;
                }
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                        null, null, e, "SNEWS.Close");
            }
            finally
            {
                // Clears the provider's pooled connections, forces a garbage collection and waits
                // for pending finalizers. This way objects still holding the database file are
                // finalized before Close returns.
                SQLiteConnection.ClearAllPools();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (MTLogging.Level(MTNetMessageLevels.NetEvents))
                    Trace.WriteLine("SNEWS: CLOSING!!! FINISHED");
            }
        }

        /// <summary>
        /// Opens the database, creating it when startNew is set or the file is missing. It then
        /// checks the schema, upgrades a database that lacks the SymbolsStr column, and builds the
        /// prepared commands. A non-empty filename replaces DBFileName first, which throws if the
        /// store is already open.
        /// </summary>
        public void Open(string filename = null, bool startNew = false)
        {
            OnBeforeOpen();

            if (!string.IsNullOrEmpty(filename))
            {
                DBFileName = filename;
            }

            if (startNew ||
                !File.Exists(DBQualifiedFileName))
            {
                CreateDB(DBQualifiedFileName);
            }
            else
            {
                _openConnections();
            }

            // SQLite leaves foreign-key enforcement off per connection by default. Enabling it on
            // DBWrite makes deletes in CleanOldNewsItems cascade to the SymbolNewsItem rows.
            using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA foreign_keys=ON", DBWrite))
            {
                cmd.ExecuteNonQuery();
            }

            string DBCode = "";
            string[] Commands = GetDBCreateCommands(out DBCode);

            // The schema counts as out of date when the statement count differs, or when any
            // expected statement is missing from the normalized list.
            bool CreateUpdates = false;

            if (Commands.Length != DatabaseStructure.Length) CreateUpdates = true;
            else
            {
                for (int i = 0; i < Commands.Length; i++)
                {
                    if (!Commands.Contains(DatabaseStructure[i])) CreateUpdates = true;
                }
            }

            // Built before the upgrade block, because the backfill below calls GetNewsItemSymbols,
            // which uses this command.
            cmdGetSymbolsForItemID = new SQLiteCommand("select Symbol from SymbolNewsItem, Symbols where SymbolNewsItem.NewsItemID=@NewsItemID and Symbols.SymbolID=SymbolNewsItem.SymbolID", DBRead);
            cmdGetSymbolsForItemID.Parameters.Add(new SQLiteParameter("@NewsItemID"));

            // Matches symbols whose text begins with a dollar sign; GetIndexSymbols reads it.
            cmdGetIndexSymbols = new SQLiteCommand("select Symbol from Symbols where Symbols.Symbol like '$%'", DBRead);



            if (CreateUpdates)
            {
                // The only upgrade step is adding the SymbolsStr column. Other schema differences
                // leave CreateUpdates set but change nothing.
                bool AddSymbolsStrField = true;

                foreach (var s in Commands)
                    if (s.Contains("'SymbolsStr'"))
                        AddSymbolsStrField = false;     // Don't create the field if it already exists

                if (AddSymbolsStrField)
                {
                    // Upgrade existing database
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE NewsItems ADD 'SymbolsStr' TEXT", DBRead))
                    {
                        cmd.ExecuteNonQuery();
                    }


                    // Backfill: each existing item's linked symbols are read as one "|"-joined
                    // string and written into the new column. For example, an item linked to A and
                    // B gets "A|B".
                    var updateRowCMD = new SQLiteCommand("update NewsItems set SymbolsStr=@SymbolsStr where NewsItemID=@NewsItemID", DBRead);
                    updateRowCMD.Parameters.Add(new SQLiteParameter("@NewsItemID"));
                    updateRowCMD.Parameters.Add(new SQLiteParameter("@SymbolsStr"));

                    List<int> NewsItemIDS = new List<int>();
                    List<string> Symbols = new List<string>();

                    using (var listNewsIDCMD = new SQLiteCommand("select NewsItemID from NewsItems", DBRead))
                    using (var reader = listNewsIDCMD.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // An item whose ID or symbols cannot be read is skipped, and its
                                // SymbolsStr stays NULL.
                                try
                                {
                                    int id = reader.GetInt32(0);
                                    string Symbols2 = GetNewsItemSymbols(id);

                                    NewsItemIDS.Add(id);
                                    Symbols.Add(Symbols2);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        // It's faster this way:
                        var transaction = DBRead.BeginTransaction();

                        // All backfill updates run in one transaction on DBRead. On failure the
                        // transaction rolls back and the exception is rethrown with its original
                        // stack; otherwise the finally commits.
                        try
                        {
                            for (int i = 0; i < NewsItemIDS.Count; i++)
                            {
                                updateRowCMD.Parameters["@NewsItemID"].Value = (long)NewsItemIDS[i];
                                updateRowCMD.Parameters["@SymbolsStr"].Value = Symbols[i];
                                updateRowCMD.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            transaction = null;

                            var ei = ExceptionDispatchInfo.Capture(e);
                            ei.Throw();
                        }
                        finally
                        {
                            if (transaction != null)
                                transaction.Commit();
                        }
                    }
                }
            }

            DBVersion = GetVersion();

            // Hash lookups run on DBWrite, so StoreNewsItem, already inside a DBWrite transaction,
            // sees items it inserted earlier in that same transaction.
            cmdFindNewsItemHash = new SQLiteCommand("select * from NewsItems where Hash=@hash", DBWrite);
            cmdFindNewsItemHash.Parameters.Add(new SQLiteParameter("@hash"));

            cmdInsertNewsItem = new SQLiteCommand("insert into NewsItems (Title, Source, URL, Flags, Timestamp, ReceivedTimestamp, SymbolsStr, Hash) values (@Title, @Source, @URL, @Flags, @Timestamp, @ReceivedTimestamp, @SymbolsStr, @Hash)", DBWrite);
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@Title"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@Source"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@URL"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@Flags"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@Timestamp"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@ReceivedTimestamp"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@SymbolsStr"));
            cmdInsertNewsItem.Parameters.Add(new SQLiteParameter("@Hash"));

            cmdUpdateNewsItem = new SQLiteCommand("update NewsItems set Title=@Title, Source=@Source, URL=@URL, Flags=@Flags, Timestamp=@Timestamp, ReceivedTimestamp=@ReceivedTimestamp, SymbolsStr=@SymbolsStr, Hash=@Hash where NewsItemID=@NewsItemID", DBWrite);
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@NewsItemID"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@Title"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@Source"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@URL"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@Flags"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@Timestamp"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@ReceivedTimestamp"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@SymbolsStr"));
            cmdUpdateNewsItem.Parameters.Add(new SQLiteParameter("@Hash"));

            cmdInsertIntoSymbols = new SQLiteCommand("insert into Symbols (Symbol, LatestTimestamp) values (@Symbol, @LatestTimestamp)", DBWrite);
            cmdInsertIntoSymbols.Parameters.Add(new SQLiteParameter("@Symbol"));
            cmdInsertIntoSymbols.Parameters.Add(new SQLiteParameter("@LatestTimestamp"));

            // The WHERE clause only moves LatestTimestamp forward, except that a new value of 0 is
            // always written. With 1000 stored, a new value of 900 leaves 1000, and a new value of
            // 1200 writes 1200.
            cmdUpdateSymbolTimestamp = new SQLiteCommand("update Symbols set LatestTimestamp=@NewTimestamp where (SymbolID=@SymbolID and (@NewTimestamp=0 or LatestTimeStamp<@NewTimestamp))", DBWrite);
            cmdUpdateSymbolTimestamp.Parameters.Add(new SQLiteParameter("@SymbolID"));
            cmdUpdateSymbolTimestamp.Parameters.Add(new SQLiteParameter("@NewTimestamp"));

            cmdInsertIntoNewsItemSymbols = new SQLiteCommand("insert into SymbolNewsItem (SymbolID, NewsItemID) values (@SymbolID, @NewsItemID)", DBWrite);
            cmdInsertIntoNewsItemSymbols.Parameters.Add(new SQLiteParameter("@SymbolID"));
            cmdInsertIntoNewsItemSymbols.Parameters.Add(new SQLiteParameter("@NewsItemID"));

            cmdCheckNewsItemSymbol = new SQLiteCommand("select * from SymbolNewsItem where SymbolID=@SymbolID and NewsItemID=@NewsItemID", DBWrite);
            cmdCheckNewsItemSymbol.Parameters.Add(new SQLiteParameter("@SymbolID"));
            cmdCheckNewsItemSymbol.Parameters.Add(new SQLiteParameter("@NewsItemID"));

            // Runs on DBWrite, so _updateSymbolRecords sees symbols inserted earlier in the same
            // transaction. It returns the ID and the stored timestamp together.
            cmdGetSymbolID = new SQLiteCommand("select SymbolID, LatestTimestamp from Symbols where Symbol = @Symbol", DBWrite);
            cmdGetSymbolID.Parameters.Add(new SQLiteParameter("@Symbol"));

            // Bound to DBRead; only GetLastNewsDateForSymbol uses it.
            cmdGetSymbolTimestamp = new SQLiteCommand("select LatestTimestamp from Symbols where Symbol = @Symbol", DBRead);
            cmdGetSymbolTimestamp.Parameters.Add(new SQLiteParameter("@Symbol"));

            cmdFindNewsItemByID = new SQLiteCommand("select * from NewsItems where NewsItemID=@ID", DBRead);
            cmdFindNewsItemByID.Parameters.Add(new SQLiteParameter("@ID"));

            IsOpen = true;
        }

        /// <summary>
        /// Both connections use the same connection string and are opened at once.
        /// DBQualifiedFileName must already resolve to a path.
        /// </summary>
        private void _openConnections()
        {
            DBWrite = new SQLiteConnection("Data Source=" + DBQualifiedFileName + ";Version=" + SQLITE_VER + ";");
            DBWrite.Open();

            DBRead = new SQLiteConnection("Data Source=" + DBQualifiedFileName + ";Version=" + SQLITE_VER + ";");
            DBRead.Open();
        }
        #endregion


        /// <summary>
        /// Returns the first stored item whose Hash equals item.Hash, or null. Only the hash is
        /// compared, so StoreNewsItem treats two items with equal hashes but different URLs as the
        /// same item.
        /// </summary>
        public NewsItem NewsItemAlreadyExists(NewsItem item)
        {
            lock (cmdFindNewsItemHash)
            {
                cmdFindNewsItemHash.Parameters["@hash"].Value = item.Hash;

                using (var reader = cmdFindNewsItemHash.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // ReadItem advances the reader itself and closes it.
                        return ReadItem(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the SymbolID for an exact symbol match, or -1 when there is none. dt receives
        /// the stored latest timestamp as a DateTime, or default(DateTime) when the symbol is
        /// missing.
        /// </summary>
        public long SymbolAlreadyExists(string Symbol, out DateTime dt)
        {
            dt = default(DateTime);
            // The shared command object is locked because its parameter value is reused between
            // callers.
            lock (cmdGetSymbolID)
            {
                cmdGetSymbolID.Parameters["@Symbol"].Value = Symbol;
                long SymbolID = -1;

                using (var reader = cmdGetSymbolID.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();

                        SymbolID = (long)reader["SymbolID"];
                        long TimestampUnix = (long)reader["LatestTimestamp"];
                        dt = TimeConverter.UnixTimeToDateTime(TimestampUnix);

                        reader.Close();
                    }
                }

                return SymbolID;
            }
        }



        /// <summary>
        /// Runs count(*) on DBRead each time it is read; nothing is cached.
        /// </summary>
        public int NewsItemsCount
        {
            get
            {
                using (var cmd = new SQLiteCommand("select count(*) from NewsItems", DBRead))
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        return (int)reader.GetInt64(0);
                    }

                    return 0;
                }
            }
        }


        /// <summary>
        /// Copies every item of another open store into this one in Timestamp order, inside one
        /// DBWrite transaction. Three indexes are dropped before the bulk insert and recreated
        /// afterwards, all within the transaction, so a failure also rolls back the drops.
        /// </summary>
        public void MergeFrom(SNews OldNews)
        {
            var idx = OldNews.GetDateTimeIndex();
            // ForceInsert is passed as CheckIfExists, with UpdateIfExists false. With 0 rows here,
            // every source item is inserted without a hash lookup; with rows present, a hash match
            // only returns the existing ID.
            bool ForceInsert = NewsItemsCount > 0;

            lock (DBWriteLock)
            {
                var transaction = DBWrite.BeginTransaction();

                try
                {
                    using (var cmd = new SQLiteCommand("DROP INDEX 'NewsItemTimestamps'", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("DROP INDEX 'NewsItemsReceived'", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("DROP INDEX 'NewsItemsForSymbol'", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }


                    // GetDateTimeIndex returns null for a closed or empty source; then only the
                    // indexes are rebuilt.
                    if (idx != null)
                    {
                        foreach (var idx2 in idx)
                        {
                            // BypassCache stops the bulk read from filling the source store's item
                            // cache.
                            var item = OldNews.GetNewsItem(idx2, true);

                            if (item != null)
                                StoreNewsItem(item, OldNews.GetNewsItemSymbolsList(item.NewsItemID), ForceInsert, false);

                        }
                    }

                    using (var cmd = new SQLiteCommand("CREATE INDEX 'NewsItemTimestamps' ON 'NewsItems' ('Timestamp')", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("CREATE INDEX 'NewsItemsReceived' ON 'NewsItems' ('ReceivedTimestamp')", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (var cmd = new SQLiteCommand("CREATE INDEX 'NewsItemsForSymbol' ON 'SymbolNewsItem' ('SymbolID')", DBWrite))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    transaction = null;

                    var ei = ExceptionDispatchInfo.Capture(e);
                    ei.Throw();
                }
                finally
                {
                    if (transaction != null)
                        transaction.Commit();
                }
            }
        }



        /// <summary>
        /// Marks every symbol read. All LatestTimestamp values become 0, cached times become
        /// MinValue, and one Changed event goes out for every stored symbol plus "*ALL*". The event
        /// is raised after DBWriteLock is released.
        /// </summary>
        public void SetAllSymbolsRead()
        {
            if (!IsOpen)
                return;

            List<string> Symbols = new List<string>(10000);

            lock (DBWriteLock)
            {
                using (var cmd = new SQLiteCommand("update Symbols set LatestTimestamp=0", DBWrite))
                {
                    cmd.ExecuteNonQuery();
                }

                // The keys are copied to a list first, so the dictionary is not enumerated while
                // it is being written.
                var keys = LastTimeStamps.Keys.ToList();

                foreach (var k in keys)
                {
                    LastTimeStamps[k] = DateTime.MinValue;
                }


                using (var cmd = new SQLiteCommand("select Symbol from Symbols", DBWrite))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        Symbols.Add(reader.GetString(0));
                }

                Symbols.Add("*ALL*");
            }

            // new DateTime(0) and item ID 0 point to no item; subscribers only learn which symbols
            // changed.
            OnNewsChanged(Symbols, new DateTime(0), 0, ValueChangeType.Changed);
        }


        /// <summary>
        /// Returns the latest news time for a symbol, taken from LastTimeStamps when cached and
        /// otherwise from the Symbols table, then cached. A stored 0 or a missing symbol gives
        /// DateTime.MinValue, which is also the result on a closed store.
        /// </summary>
        public DateTime GetLastNewsDateForSymbol(string Symbol)
        {
            if (!IsOpen) return DateTime.MinValue;

            try
            {
                if (LastTimeStamps.TryGetValue(Symbol, out DateTime dt))
                    return dt;

                lock (cmdGetSymbolTimestamp)
                {
                    cmdGetSymbolTimestamp.Parameters["@Symbol"].Value = Symbol;

                    long TSUnix = 0;

                    using (var reader = cmdGetSymbolTimestamp.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();

                            TSUnix = (long)reader["LatestTimestamp"];

                            reader.Close();
                        }
                    }

                    if (TSUnix == 0)
                        dt = DateTime.MinValue;
                    else
                        dt = TimeConverter.UnixTimeToDateTime(TSUnix);

                    LastTimeStamps[Symbol] = dt;

                    return dt;
                }
            }
            catch (Exception e)
            {
                var ei = ExceptionDispatchInfo.Capture(e);
                ei.Throw();
                // C# cannot tell that ei.Throw never returns, so this return satisfies the rule
                // that every path returns a value.
                return DateTime.MinValue;
            }
        }



        /// <summary>
        /// Resets one symbol's LatestTimestamp to 0 and its cached time to MinValue, then raises an
        /// Added event for that symbol alone. A null or empty symbol and a closed store are
        /// ignored.
        /// </summary>
        public void SetSymbolAsRead(string S)
        {
            if (!IsOpen) return;
            if (string.IsNullOrEmpty(S)) return;

            lock (DBWriteLock)
            {
                using (var cmd = new SQLiteCommand("update Symbols set LatestTimestamp=0 where Symbol=@Symbol", DBWrite))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@Symbol"));
                    cmd.Parameters["@Symbol"].Value = S;

                    cmd.ExecuteNonQuery();
                }
            }

            LastTimeStamps[S] = DateTime.MinValue;
            OnNewsChanged(new string[] { S }, new DateTime(0), 0, ValueChangeType.Added);
        }



        /// <summary>
        /// Returns all item IDs sorted by Timestamp ascending. The result is null, not an empty
        /// array, when the store is closed or holds no items.
        /// </summary>
        public int[] GetDateTimeIndex()
        {
            if (!IsOpen)
                return null;

            List<int> NIDS = new List<int>(10000);

            using (var cmd = new SQLiteCommand("select NewsItemID from NewsItems order by NewsItems.Timestamp asc", DBRead))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    NIDS.Add((int)reader.GetInt64(0));
            }

            if (NIDS.Count == 0)
                return null;

            return NIDS.ToArray();
        }


        /// <summary>
        /// Returns the IDs of items linked to Sym in Timestamp order. GROUP BY folds duplicate join
        /// rows, so each ID appears once. The result is null when the store is closed or nothing
        /// matches.
        /// </summary>
        public int[] GetSymbolIndex(string Sym)
        {
            if (!IsOpen)
                return null;

            List<int> NIDS = new List<int>(1000);

            using (var cmd = new SQLiteCommand(@"select NewsItems.NewsItemID from Symbols, SymbolNewsItem, NewsItems 
                                                    where Symbols.Symbol=@Symbol and SymbolNewsItem.SymbolID=Symbols.SymbolID and NewsItems.NewsItemID=SymbolNewsItem.NewsItemID
                                                    group by NewsItems.NewsItemID
                                                    order by NewsItems.Timestamp asc", DBRead))
            {
                cmd.Parameters.Add(new SQLiteParameter("@Symbol"));
                cmd.Parameters["@Symbol"].Value = Sym;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        NIDS.Add((int)reader.GetInt64(0));
                }
            }

            if (NIDS.Count == 0)
                return null;

            return NIDS.ToArray();
        }


        /// <summary>
        /// Deletes items whose Timestamp is before Cutoff, in one transaction. With foreign keys
        /// on, their SymbolNewsItem rows go too, while Symbols rows remain. For example, a cutoff
        /// 30 days back removes a 31-day-old item.
        /// </summary>
        public void CleanOldNewsItems(DateTime Cutoff)
        {
            if (!IsOpen) return;

            var UnixCutoff = Convert.ToInt64(TimeConverter.DateTimeToUnixTime(Cutoff));

            string sql = "delete from NewsItems where Timestamp<@Cutoff";

            lock (DBWriteLock)
            {
                var transaction = DBWrite.BeginTransaction();

                try
                {
                    using (var cmd = new SQLiteCommand(sql, DBWrite))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@Cutoff"));
                        cmd.Parameters["@Cutoff"].Value = UnixCutoff;

                        int result = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    transaction = null;

                    var ei = ExceptionDispatchInfo.Capture(e);
                    ei.Throw();
                }
                finally
                {
                    if (transaction != null)
                        transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Returns the linked symbols joined with "|", such as "AAA|BBB", or "" when there are
        /// none. It shares cmdGetSymbolsForItemID and its lock with the two list variants. It skips
        /// the IsOpen check because Open calls it during the SymbolsStr backfill.
        /// </summary>
        public string GetNewsItemSymbols(int NewsItemID)
        {
            lock (cmdGetSymbolsForItemID)
            {
                cmdGetSymbolsForItemID.Parameters["@NewsItemID"].Value = (long)NewsItemID;

                StringBuilder sb = new StringBuilder();

                using (var reader = cmdGetSymbolsForItemID.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                            sb.Append(reader.GetString(0)).Append("|");
                    }

                    // Removes the trailing separator left by the loop.
                    if (sb.Length > 0)
                        sb.Remove(sb.Length - 1, 1);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Same query as GetNewsItemSymbols, returned as a list. The list is empty when the store
        /// is closed or the item has no links.
        /// </summary>
        public List<string> GetNewsItemSymbolsList(int NewsItemID)
        {
            List<string> result = new List<string>();
            if (!IsOpen) return result;

            lock (cmdGetSymbolsForItemID)
            {
                cmdGetSymbolsForItemID.Parameters["@NewsItemID"].Value = (long)NewsItemID;

                using (var reader = cmdGetSymbolsForItemID.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                            result.Add(reader.GetString(0));
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Same lookup, wrapping each symbol in MTSymbol. There is no IsOpen check, so Open must
        /// have run first.
        /// </summary>
        public List<MTSymbol> GetNewsItemMTSymbolsList(int NewsItemID)
        {
            List<MTSymbol> result = new List<MTSymbol>();

            lock (cmdGetSymbolsForItemID)
            {
                cmdGetSymbolsForItemID.Parameters["@NewsItemID"].Value = (long)NewsItemID;

                using (var reader = cmdGetSymbolsForItemID.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                            result.Add(new MTSymbol(reader.GetString(0)));
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Lists the stored symbols that begin with "$", using the command prepared in Open.
        /// </summary>
        public List<string> GetIndexSymbols()
        {
            lock (cmdGetIndexSymbols)
            {
                List<string> Symbols = new List<string>();

                using (var reader = cmdGetIndexSymbols.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                            Symbols.Add(reader.GetString(0));
                    }
                }

                return Symbols;
            }
        }


        #region News Data Functions
        /// <summary>
        /// Builds a NewsItem from the next row of a reader the caller has already checked for rows.
        /// It calls Read itself and closes the reader on success. Timestamps are converted back
        /// with TimeConverter, Flags is cast from the stored 64-bit integer, and a NULL SymbolsStr
        /// becomes "". Any read error is logged and yields null.
        /// </summary>
        private NewsItem ReadItem(SQLiteDataReader reader)
        {
            DateTime Timestamp, Received;

            reader.Read();

            try
            {
                Timestamp = TimeConverter.UnixTimeToDateTime(reader.GetInt64(reader.GetOrdinal("Timestamp")));
                Received = TimeConverter.UnixTimeToDateTime(reader.GetInt64(reader.GetOrdinal("ReceivedTimestamp")));

                var ret = new NewsItem(Timestamp, Received, reader["Title"].ToString(), reader["Source"].ToString(), reader["URL"].ToString(), (NewsFlags)(int)(long)reader["Flags"]);
                ret.NewsItemID = (int)(long)reader["NewsItemID"];

                if (reader.IsDBNull(reader.GetOrdinal("SymbolsStr")))
                    ret.SymbolsStr = "";
                else
                    ret.SymbolsStr = (string)reader["SymbolsStr"];

                reader.Close();

                return ret;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                        null, null, e, "GETNEWSITEM problem ");
                return null;
            }
        }


        /// <summary>
        /// Item cache keyed by NewsItemID. GetNewsItem reads and fills it, and StoreNewsItem
        /// refreshes an entry after an update.
        /// </summary>
        private MTCache<long, NewsItem> _cache = new MTCache<long, NewsItem>(2000, 3000);

        /// <summary>
        /// Returns an item by ID from the cache, or from DBRead on a miss, caching the result. With
        /// BypassCache the cache is neither read nor filled. The result is null when the store is
        /// closed or the ID is absent.
        /// </summary>
        public NewsItem GetNewsItem(int NewsItemID, bool BypassCache = false)
        {
            if (!IsOpen) return null;

            NewsItem ret = null;

            if (BypassCache || !_cache.TryGetValue(NewsItemID, out ret))
            {
                lock (cmdFindNewsItemByID)
                {
                    cmdFindNewsItemByID.Parameters["@ID"].Value = (long)NewsItemID;

                    using (var reader = cmdFindNewsItemByID.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            ret = ReadItem(reader);
                            if (!BypassCache)
                                _cache.Set(NewsItemID, ret);
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Validates and stores one incoming item, adding any symbols found in the title. When
        /// StoreNewsItem reports a stored or updated row, it raises an Added event for the item's
        /// symbols plus "*ALL*". It returns false for an item outside the retention window, an
        /// empty title, a closed store, or an exact duplicate.
        /// </summary>
        public bool AddNewsItem(DateTime timestamp, DateTime received, string title, string source, string theURL, IEnumerable<string> Symbols, NewsFlags flags = NewsFlags.None, bool parseTitleForSymbols = true)
        {
            #region Parameter Trapping
            // With NumDaysToKeep at 60, a timestamp 61 days before UtcNow returns false before
            // anything is stored.
            if (timestamp < DateTime.UtcNow.AddDays(-1 * NumDaysToKeep))  // Old news that's already outside the News Retention Window
                return false;

            if (!IsOpen) return false;

            #endregion

            StringBuilder add = null;
            List<string> AllSymbols;

            if (!IsOpen)
                return false;
            #region Validation

            if (string.IsNullOrEmpty(title))
                return false;


            if (MTLogging.Level(MTNetMessageLevels.MessageReceived))
                Trace.WriteLine(string.Format("SNEWS-Adding: ts={0} rcvd={1} title={2} source={3} Symbols={4} flags={5} url={6}",
                                              timestamp, received, title ?? "", source ?? "", (Symbols == null ? "" : string.Join("|", Symbols)), flags, theURL ?? ""), "~INF~");

            if (MTLogging.Level(MTNetMessageLevels.MessageReceived))
            {
                add = new StringBuilder("ADDNEWSITEM:");
            }

            #endregion

            AllSymbols = null;

            if (Symbols == null)
            {
                AllSymbols = new List<string>();
            }
            else
            {
                AllSymbols = Symbols.ToList();
            }

            if (parseTitleForSymbols)
            {
                Match m;

                // A trailing ">" followed by capitals counts as a symbol when the whole match is
                // under 9 characters. "Results >ABC" matches ">ABC" (4 characters) and adds "ABC".
                m = Regex.Match(title, ">[A-Z]+$");
                if (m.Success && m.Length < 9)
                {
                    string S = m.Value.Substring(1);
                    AllSymbols.Add(S);
                }


                // Capitals in parentheses count as symbols. Only the first match's length (under
                // 10) is checked before all matches are collected, so "Deal (XYZ) with (QQ)" adds
                // "XYZ" then "QQ". The character class also admits "^" and ")".
                m = Regex.Match(title, @"\([A-Z^\)]+\)");
                if (m.Success && m.Length < 10)
                {
                    while (m.Success)
                    {
                        AllSymbols.Add(m.Value.Substring(1, m.Value.Length - 2));
                        m = m.NextMatch();
                    }
                }
            }

            // Distinct keeps the first occurrence, so a symbol that arrives both in Symbols and in
            // the title is stored once.
            AllSymbols = AllSymbols.Distinct().ToList(); // Eliminate Dups

            NewsItem newsItem = new NewsItem(timestamp, received, title, source, theURL, flags);

            // newSymbols is the same list object as AllSymbols. "*ALL*" is appended only after
            // storage, so it is never stored as a link.
            var newSymbols = AllSymbols;

            var NewsItemID = StoreNewsItem(newsItem, AllSymbols);

            if (NewsItemID != -1)
            {
                newSymbols.Add("*ALL*");

                OnNewsChanged(newSymbols, timestamp, NewsItemID, ValueChangeType.Added);


                // Written only at MessageReceived level, the same condition under which add was
                // created.
                if (MTLogging.Level(MTNetMessageLevels.MessageReceived))
                    Trace.WriteLine(add.ToString());
            }

            add = null;

            return (NewsItemID != -1);
        }

        /// <summary>
        /// Empties the item cache under DBWriteLock, so it cannot interleave with StoreNewsItem's
        /// cache update.
        /// </summary>
        public void ClearCache()
        {
            lock (DBWriteLock)
            {
                _cache.Clear();
            }
        }

        /// <summary>
        /// Sets bit value 2 in Flags for every item linked to Sym, or for every item when Sym is
        /// null or empty. No event is raised.
        /// </summary>
        public void MarkAllAsRead(string Sym)
        {
            if (MTLogging.Level(MTNetMessageLevels.NetEvents))
                Trace.WriteLine("SNEWS: MarkAllAsRead(" + (Sym ?? "** NULL **") + ") START");

            lock (DBWriteLock)
            {
                if (!string.IsNullOrEmpty(Sym))
                {
                    using (var cmd = new SQLiteCommand("update NewsItems set Flags=Flags | 2 where NewsItemID in (select SymbolNewsItem.NewsItemID from SymbolNewsItem, Symbols where Symbols.Symbol=@Symbol and SymbolNewsItem.SymbolID=Symbols.SymbolID)", DBWrite))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@Symbol"));
                        cmd.Parameters["@Symbol"].Value = Sym;

                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (var cmd = new SQLiteCommand("update NewsItems set Flags=Flags | 2", DBWrite))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@Symbol"));
                        cmd.Parameters["@Symbol"].Value = Sym;

                        cmd.ExecuteNonQuery();
                    }

                }
            }

            if (MTLogging.Level(MTNetMessageLevels.NetEvents))
                Trace.WriteLine("SNEWS: MarkAllAsRead(" + (Sym ?? "** NULL **") + ") FINISHED");
        }


        public delegate void GotNewNewsItem(NewsItem item);

        /// <summary>
        /// Inserts or merges one item in a DBWrite transaction and returns its NewsItemID, or -1
        /// when the store is closed or the item is an exact duplicate with nothing new.
        /// CheckIfExists looks the item up by hash, and UpdateIfExists decides whether a match is
        /// rewritten or only returns its ID. ItExists declares the item to be the stored row, so
        /// the lookup is skipped and an update always follows.
        /// </summary>
        public int StoreNewsItem(NewsItem item, List<string> Symbols, bool CheckIfExists = true, bool UpdateIfExists = true, bool ItExists = false)
        {
            if (!IsOpen)
                return -1;

            SQLiteTransaction transaction = null;

            long NewsItemID = -1;

            // Computed once and used both for the Timestamp column and for the symbol timestamps.
            long TSUnix = Convert.ToInt64(TimeConverter.DateTimeToUnixTime(item.TimeStamp));

            lock (DBWriteLock)
            {
                transaction = DBWrite.BeginTransaction();

                try
                {
                    bool ExactDup = false;

                    #region Check if news already exists in the system
                    if (CheckIfExists ||
                        ItExists)
                    {
                        string SymList = null;
                        NewsItem exists = null;


                        // With ItExists, the passed item is taken as the stored row: its own
                        // SymbolsStr is the base list and no hash lookup runs.
                        if (ItExists)
                        {
                            SymList = item.SymbolsStr;
                            exists = item;
                        }
                        else
                        {
                            exists = NewsItemAlreadyExists(item);

                            if (exists != null)
                            {
                                SymList = exists.SymbolsStr;
                                // The stored and incoming Flags are OR-ed, so a bit set on either
                                // side survives the update.
                                item.Flags = (exists.Flags | item.Flags);
                                // The same hash and the same URL mark an exact duplicate, which is
                                // skipped below unless new symbols arrive.
                                ExactDup = (item.URL == exists.URL);
                            }
                        }


                        if (exists != null)
                        { // found it - update it

                            // When updates are off and ItExists is false, a match only yields its
                            // existing ID, which also stops the insert below from running.
                            if (UpdateIfExists ||
                                ItExists)
                            {


                                #region Do Update Code
                                // An exact duplicate keeps the stored received time instead of the
                                // new one.
                                if (ExactDup)
                                    item.Fetched = exists.Fetched;

                                NewsItemID = exists.NewsItemID;
                                // Starts from the stored symbol string; new symbols are appended
                                // below.
                                item.SymbolsStr = exists.SymbolsStr;

                                if (SymList == null) SymList = "";

                                lock (cmdUpdateNewsItem)
                                {
                                    cmdUpdateNewsItem.Parameters["@Title"].Value = item.Title;
                                    cmdUpdateNewsItem.Parameters["@Source"].Value = item.Source;
                                    cmdUpdateNewsItem.Parameters["@URL"].Value = item.URL;
                                    // The merged item.Flags is written here. With ItExists the
                                    // item and exists are the same object.
                                    cmdUpdateNewsItem.Parameters["@Flags"].Value = item.Flags;
                                    cmdUpdateNewsItem.Parameters["@Timestamp"].Value = TSUnix;
                                    cmdUpdateNewsItem.Parameters["@ReceivedTimestamp"].Value = Convert.ToInt64(TimeConverter.DateTimeToUnixTime(item.Fetched));
                                    cmdUpdateNewsItem.Parameters["@Hash"].Value = item.Hash;

                                    cmdUpdateNewsItem.Parameters["@NewsItemID"].Value = NewsItemID;

                                    if (Symbols != null &&
                                        Symbols.Count > 0)
                                    {
                                        var Syms = Symbols.ToList();

                                        if (Syms != null)
                                        {
                                            // The stored symbols are split on both comma and "|",
                                            // and each incoming symbol already present is removed.
                                            // The loop walks backwards so RemoveAt does not shift
                                            // unvisited entries. With "AAA|BBB" stored and BBB and
                                            // CCC incoming, only CCC remains, and SymList becomes
                                            // "AAA|BBB|CCC".
                                            string[] SymParts = SymList.Split(new char[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);

                                            for (int i = Syms.Count - 1; i >= 0; i--)
                                            {
                                                if (SymParts.Contains(Syms[i]))
                                                {
                                                    Syms.RemoveAt(i);
                                                }
                                            }

                                            if (Syms.Count != 0)
                                            {
                                                SymList = (SymList + "|" + string.Join("|", Syms)).Replace("||", "|");

                                                item.SymbolsStr = SymList;

                                                // Only the newly added symbols get Symbols rows,
                                                // timestamp updates and link rows.
                                                _updateSymbolRecords(item, Syms, TSUnix, NewsItemID);

                                                // New symbols turn an exact duplicate into a real
                                                // update.
                                                ExactDup = false;
                                            }
                                        }
                                    }

                                    cmdUpdateNewsItem.Parameters["@SymbolsStr"].Value = item.SymbolsStr;

                                    // An exact duplicate with no new symbols returns -1 without
                                    // writing. The finally still commits the transaction, and
                                    // AddNewsItem then reports false and raises no event.
                                    if (!ExactDup)
                                    {
                                        cmdUpdateNewsItem.ExecuteNonQuery();
                                        _cache.Update(NewsItemID, item);
                                    }
                                    else
                                        return -1;
                                }

                                #endregion
                            }
                            else
                                NewsItemID = exists.NewsItemID;
                        }
                    }
                    #endregion

                    // -1 here means no existing row was found or checked, so the item is inserted.
                    if (NewsItemID == -1)
                    {
                        lock (cmdInsertNewsItem)
                        {
                            long UnixFetched = Convert.ToInt64(TimeConverter.DateTimeToUnixTime(item.Fetched));

                            cmdInsertNewsItem.Parameters["@Title"].Value = item.Title;
                            cmdInsertNewsItem.Parameters["@Source"].Value = item.Source;
                            cmdInsertNewsItem.Parameters["@URL"].Value = item.URL;
                            cmdInsertNewsItem.Parameters["@Flags"].Value = item.Flags;
                            cmdInsertNewsItem.Parameters["@Timestamp"].Value = TSUnix;
                            cmdInsertNewsItem.Parameters["@ReceivedTimestamp"].Value = UnixFetched;
                            cmdInsertNewsItem.Parameters["@Hash"].Value = item.Hash;

                            List<string> SList = null;

                            // Explicit Symbols take precedence; otherwise the item's own
                            // SymbolsList supplies them. The joined string, such as "AAA|CCC",
                            // becomes SymbolsStr.
                            if (Symbols == null)
                            {
                                SList = item.SymbolsList;
                            }
                            else
                                SList = Symbols;

                            if (SList == null ||
                                SList.Count == 0)
                                item.SymbolsStr = "";
                            else
                            {
                                item.SymbolsStr = string.Join("|", SList);
                            }

                            cmdInsertNewsItem.Parameters["@SymbolsStr"].Value = item.SymbolsStr;

                            cmdInsertNewsItem.ExecuteNonQuery();

                            // The new NewsItemID comes from DBWrite's LastInsertRowId, read right
                            // after the insert while DBWriteLock keeps other writes out.
                            NewsItemID = DBWrite.LastInsertRowId;

                            _updateSymbolRecords(item, SList, TSUnix, NewsItemID);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The transaction is rolled back, then set to null so the finally does not
                    // also commit. ExceptionDispatchInfo rethrows with the original stack trace.
                    transaction.Rollback();
                    transaction = null;

                    var ei = ExceptionDispatchInfo.Capture(e);
                    ei.Throw();
                }
                finally
                {
                    if (transaction != null)
                        transaction.Commit();
                }
            }

            return (int)NewsItemID;
        }

        /// <summary>
        /// For each symbol, makes sure a Symbols row exists, moves its latest timestamp forward
        /// when the item qualifies, and links the symbol to the item. It runs inside the caller's
        /// DBWriteLock and transaction and uses the DBWrite-bound commands without further locking.
        /// </summary>
        private void _updateSymbolRecords(NewsItem item, List<string> newSymbols, long unixTimestamp, long NewsItemID)
        {
            foreach (var Sym in newSymbols)
            {
                DateTime dt;
                long SymbolID = SymbolAlreadyExists(Sym, out dt);

                // A new symbol starts with this item's timestamp, which is also cached in
                // LastTimeStamps.
                if (SymbolID == -1)
                {
                    cmdInsertIntoSymbols.Parameters["@Symbol"].Value = Sym;
                    cmdInsertIntoSymbols.Parameters["@LatestTimestamp"].Value = unixTimestamp;

                    cmdInsertIntoSymbols.ExecuteNonQuery();
                    SymbolID = DBWrite.LastInsertRowId;

                    LastTimeStamps[Sym] = item.TimeStamp;
                }
                else if (item.TimeStamp > dt &&
                        item.TimeStamp > Shared.MTUtil.UtcNowSynced.AddDays(-1 * NumDaysToKeep))
                {
                    // An existing symbol only moves forward, and only for items newer than
                    // NumDaysToKeep days before the synced UTC clock. For example, with 10:00
                    // stored and an item at 11:00 inside the window, 11:00 is written.
                    cmdUpdateSymbolTimestamp.Parameters["@SymbolID"].Value = SymbolID;
                    cmdUpdateSymbolTimestamp.Parameters["@NewTimestamp"].Value = unixTimestamp;

                    cmdUpdateSymbolTimestamp.ExecuteNonQuery();

                    LastTimeStamps[Sym] = item.TimeStamp;
                }

                try
                {
                    cmdInsertIntoNewsItemSymbols.Parameters["@SymbolID"].Value = SymbolID;
                    cmdInsertIntoNewsItemSymbols.Parameters["@NewsItemID"].Value = NewsItemID;

                    cmdInsertIntoNewsItemSymbols.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    // Error code 1555 is treated as the link already being recorded. The method
                    // returns at that point, so symbols later in the list are not processed.
                    if (e.ErrorCode == 1555) // Already recorded
                        return;
                }
                catch (Exception e2)
                {
                    // Other errors are logged, and the loop continues with the next symbol.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                        null, null, e2, $"SqlNews._updateSymbolRecords - InsertIntoNewsItemSymbols error SymbolID={SymbolID}, NewsItemID={NewsItemID}");
                }
            }
        }

        /// <summary>
        /// One event holder per symbol key. Handlers attach to it, and OnNewsChanged invokes it
        /// outside the subscription lock.
        /// </summary>
        private class NewsSubscription
        {
            public event NewsChangedEventHandler NewsChanged;
            internal virtual void OnNewsChanged(Object sender, NewsChangedEventArgs args)
            {
                NewsChanged?.Invoke(sender, args);
            }
        }

        /// <summary>
        /// Guards _newsChangedNotifyList. Every path here takes the write lock, including the
        /// lookup in OnNewsChanged.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim SubLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Maps symbol text, including the special "*ALL*" key, to its subscription. Entries are
        /// never removed, even after their last handler is.
        /// </summary>
        private Dictionary<string, NewsSubscription> _newsChangedNotifyList = new Dictionary<string, NewsSubscription>();
        #endregion


        #region Public Event Dispatching
        /// <summary>
        /// Splits on "|" only, so "A|B" subscribes to A and B, while "A,B" subscribes to the single
        /// key "A,B".
        /// </summary>
        public void Subscribe(string Symbols, NewsChangedEventHandler handler)
        {
            var sl = Symbols.Split('|').ToList();
            Subscribe(sl, handler);
        }

        /// <summary>
        /// A handler subscribed twice to the same symbol is attached twice and fires twice per
        /// event.
        /// </summary>
        public void Subscribe(List<string> SymbolList, NewsChangedEventHandler handler)
        {
            SubLock.EnterWriteLock();
            try
            {
                foreach (var Symbol in SymbolList)
                {
                    if (!_newsChangedNotifyList.TryGetValue(Symbol, out var sub))
                    {
                        sub = new NewsSubscription();
                        _newsChangedNotifyList.Add(Symbol, sub);
                    }

                    sub.NewsChanged += handler;
                }
            }
            finally
            {
                SubLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Splits on both "," and "|", so "A,B|C" unsubscribes from A, B and C.
        /// </summary>
        public void Unsubscribe(string Symbols, NewsChangedEventHandler handler)
        {
            var sl = Symbols.Split(',', '|').ToList();
            Unsubscribe(sl, handler);

        }

        /// <summary>
        /// Symbols with no entry are ignored.
        /// </summary>
        public void Unsubscribe(List<string> SymbolList, NewsChangedEventHandler handler)
        {
            SubLock.EnterWriteLock();
            try
            {
                foreach (var Symbol in SymbolList)
                {
                    if (_newsChangedNotifyList.TryGetValue(Symbol, out var sub))
                    {
                        sub.NewsChanged -= handler;
                    }
                }

            }
            finally
            {
                SubLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the handler from every symbol. ToList takes a snapshot of the keys before the
        /// loop.
        /// </summary>
        public void Unsubscribe(NewsChangedEventHandler handler)
        {
            SubLock.EnterWriteLock();
            try
            {
                foreach (var Symbol in _newsChangedNotifyList.Keys.ToList())
                {
                    _newsChangedNotifyList[Symbol].NewsChanged -= handler;
                }

            }
            finally
            {
                SubLock.ExitWriteLock();
            }
        }



        /// <summary>
        /// Raises Added events for the symbols in an item's SymbolsStr; a null item or a blank
        /// string does nothing. Unlike AddNewsItem, this path does not add "*ALL*".
        /// </summary>
        internal void OnNewsChanged(NewsItem item)
        {
            if (string.IsNullOrWhiteSpace(item?.SymbolsStr))
                return;

            OnNewsChanged(item.SymbolsStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries), item.TimeStamp, item.NewsItemID, ValueChangeType.Added);
        }

        /// <summary>
        /// Collects the matching subscriptions under the lock and invokes them after releasing it.
        /// A handler may therefore subscribe or unsubscribe without re-entering the lock, which
        /// allows no recursion by default. Each matching symbol gets its own args.
        /// </summary>
        private void OnNewsChanged(IEnumerable<string> SymbolList, DateTime DT, int newsItemID, ValueChangeType changeType = ValueChangeType.Added)
        {
            List<NewsSubscription> NList = new List<NewsSubscription>();
            List<string> SList = new List<string>();

            SubLock.EnterWriteLock();
            try
            {
                foreach (var Symbol in SymbolList)
                {
                    if (_newsChangedNotifyList.TryGetValue(Symbol, out var sub))
                    {
                        NList.Add(sub);
                        SList.Add(Symbol);
                    }
                }
            }
            finally
            {
                SubLock.ExitWriteLock();
            }

            for (int i = 0; i < NList.Count; i++)
            {
                NewsChangedEventArgs args = new NewsChangedEventArgs(SList[i], changeType, DT, newsItemID);

                // For symbols AAA, CCC and "*ALL*", the "*ALL*" handler sees all three names in
                // SymbolList.
                if (SList[i] == "*ALL*")
                    args.SymbolList = SymbolList.ToList();

                NList[i].OnNewsChanged(this, args);
            }

        }

        /// <summary>
        /// The separator that joins symbols in the SymbolsStr strings built here.
        /// </summary>
        public const char SYMBOL_SEPARATOR = '|';
        #endregion
    }
}
