/*
 * Stores chart drawing items in a SQLite file, one DrawItems row per item, grouped under a row in
 * ChartSymbols. Open must run first: it creates or opens the file, upgrades the schema by one
 * version step if needed, prepares the reusable commands and purges expired items. Close disposes
 * those commands and the two connections. Writes go through DBWrite under DBWriteLock, mostly
 * inside a transaction that is committed in a finally block. List queries and existence checks use
 * the separate DBRead connection, so they see only committed rows. The alert cleanup methods match
 * stored AlertIDs against a caller's sorted list and take turns on AlertFileLock.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Owns two connections to the same file and a set of prepared commands. These are valid only
	/// between Open and Close, and Close can be followed by another Open.
	/// </summary>
	public class SDraw : IDisposable
	{
		public bool IsDev;
		/// <summary>
		/// DBWrite carries every insert, update, delete and transaction. DBRead serves the list
		/// queries, the alert scans and ItemHasBeenRemoved.
		/// </summary>
		private SQLiteConnection DBWrite = null, DBRead = null;
		private const string SQLITE_VER = "3";
		/// <summary>
		/// Open upgrades a file stamped exactly one below this value by adding the
		/// AlreadyLoadedNonUniques table.
		/// </summary>
		private const int CURRENT_DB_VERSION = 1002;
		private string _dbFileName = null, _dataFolder = null;

		/// <summary>
		/// Each prepared command keeps its parameter values between calls, so code that sets
		/// parameters and executes first locks the command object itself.
		/// </summary>
		private SQLiteCommand cmdDeleteDrawItem = null;
		private SQLiteCommand cmdDeleteAllForSymbol = null;

		private SQLiteCommand cmdFindChartSymbol = null;
		private SQLiteCommand cmdInsertChartSymbol = null;
		/// <summary>
		/// The R variant runs on DBRead and sees only committed rows. The W variant runs on
		/// DBWrite, where AddDrawItem uses it inside its own open transaction.
		/// </summary>
		private SQLiteCommand cmdCheckIfItemExistsR = null;
		private SQLiteCommand cmdCheckIfItemExistsW = null;
		private SQLiteCommand cmdUpdateDrawItem = null;
		private SQLiteCommand cmdInsertDrawItem = null;
		private SQLiteCommand cmdInsertDrawItemWithID = null;
		private SQLiteCommand cmdGetDrawItemsForSymbol = null;
		private SQLiteCommand cmdGetDrawItemsForSymbolLike = null;
		private SQLiteCommand cmdGetDrawItem = null;
		private SQLiteCommand cmdAlreadyLoadedNonUnique = null;
		private SQLiteCommand cmdInsertLoadedNonUnique = null;
		/// <summary>
		/// A number of market days. Open converts it to calendar days to find the cutoff for
		/// purging expired items.
		/// </summary>
		public const int CHART_MAX_ANNOTATION_CUTOFF = 125;

		/// <summary>
		/// Column positions in DrawItems result rows. InitOrdinals fills them on first use and
		/// GetItemFromReader reads them for every row.
		/// </summary>
		private int ordDrawItemID;
		private int ordChartSymbolID;
		private int ordText;
		private int ordDrawType;
		private int ordWhichChart;
		private int ordCoord_Y_1;
		private int ordCoord_XDT_1;
		private int ordCoord_XDTEnd_1;
		private int ordCoord_XDTEndOffset_1;
		private int ordCoord_XDTStart_1;
		private int ordCoord_XDTStartOffset_1;
		private int ordCoord_Y_2;
		private int ordCoord_XDT_2;
		private int ordCoord_XDTEnd_2;
		private int ordCoord_XDTEndOffset_2;
		private int ordCoord_XDTStart_2;
		private int ordCoord_XDTStartOffset_2;
		private int ordCoord_Y_3;
		private int ordCoord_XDT_3;
		private int ordCoord_XDTEnd_3;
		private int ordCoord_XDTEndOffset_3;
		private int ordCoord_XDTStart_3;
		private int ordCoord_XDTStartOffset_3;
		private int ordCoord_Y_4;
		private int ordCoord_XDT_4;
		private int ordCoord_XDTEnd_4;
		private int ordCoord_XDTEndOffset_4;
		private int ordCoord_XDTStart_4;
		private int ordCoord_XDTStartOffset_4;
		private int ordFlags;
		private int ordIsAlert;
		private int ordAlertID;
		private int ordLineWidth;
		private int ordLineColor;
		private int ordLineStyle;
		private int ordFillColor;
		private int ordFillOpacity;
		private int ordDoFill;
		private int ordTextColor;
		private int ordRotateAngle;

		public bool IsOpen;
		/// <summary>
		/// Only the write mode is ever entered. It makes the three alert cleanup methods run one at
		/// a time.
		/// </summary>
		private ReaderWriterLockSlim AlertFileLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Guards DBWrite and its transactions. Methods that also lock a command take this lock
		/// first, then the command lock.
		/// </summary>
		private object DBWriteLock = new object();

		/// <summary>
		/// The query methods pass their readers through here. The caller owns the returned reader
		/// and must dispose it.
		/// </summary>
		public SQLiteDataReader ExecuteRead(SQLiteCommand comm)
		{
			SQLiteDataReader result;
			result = comm.ExecuteReader();
			return result;
		}

		/// <summary>
		/// The non-query statements run through here and return the provider's changed-row count.
		/// </summary>
		public int ExecuteNonQuery(SQLiteCommand comm)
		{
			int result;
			result = comm.ExecuteNonQuery();
			return result;
		}
		private int DBVersion = 0;

		/// <summary>
		/// Reads the version stamp from DrawHeader. Any failure in the query or the read is logged,
		/// the header is then stamped with CURRENT_DB_VERSION, and that value is returned.
		/// </summary>
		public int GetVersion()
		{
			try
			{
				using (SQLiteCommand comm = new SQLiteCommand("select max(Version) from DrawHeader", DBRead))
				{
					using (SQLiteDataReader reader = ExecuteRead(comm))
					{
						// An aggregate like max always yields one row, so on an empty header table
						// the value read here is null rather than a missing row.
						if (reader.HasRows)
						{
							reader.Read();
							return (int)reader.GetInt64(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
			}
			SetVersion(CURRENT_DB_VERSION);
			return CURRENT_DB_VERSION;
		}

		/// <summary>
		/// Replaces the DrawHeader contents with a single row holding version. If trans is given,
		/// the work joins it and the caller commits. Otherwise the method runs its own transaction
		/// and returns 0 when that transaction fails and is rolled back.
		/// </summary>
		public int SetVersion(int version, SQLiteTransaction trans = null)
		{
			SQLiteTransaction LocalTrans = null; lock (DBWriteLock)
			{
				// Deletes every header row before inserting, so exactly one version row remains.
				// GetVersion's max therefore reads back the value written here.
				Func<int> DoWork = () =>
				{
					using (SQLiteCommand comm = new SQLiteCommand("delete from DrawHeader", DBWrite))
					{
						comm.Parameters.Add(new SQLiteParameter("@Version"));
						comm.Parameters["@Version"].Value = version;
						ExecuteNonQuery(comm);
					}
					using (SQLiteCommand command2 = new SQLiteCommand(@"insert into DrawHeader (Version) values (@Version)", DBWrite))
					{
						command2.Parameters.Add(new SQLiteParameter("@Version"));
						command2.Parameters["@Version"].Value = version;
						ExecuteNonQuery(command2);
					}
					return version;
				};
				if (trans == null)
				{
					// The transaction begins on DBWrite, and both commands in DoWork use that
					// connection, so they run inside it.
					LocalTrans = trans = DBWrite.BeginTransaction();
					try
					{
						return DoWork();
					}
					catch (Exception ex)
					{
						LocalTrans.Rollback();
						LocalTrans = null;
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.EraseAll");
					}
					finally
					{
						// LocalTrans is cleared only on the failure path. A successful DoWork
						// therefore commits here after its return value has been computed.
						if (LocalTrans != null)
							LocalTrans.Commit();
					}
				}
				else
				{
					return DoWork();
				}
			} return 0;
		}

		/// <summary>
		/// Reads the live schema from sqlite_master. It returns each statement as a flattened
		/// string, and through code it returns the same statements as C# verbatim-string lines in
		/// the shape DatabaseStructure uses.
		/// </summary>
		public string[] GetDBCreateCommands(out string code)
		{
			using (SQLiteCommand comm = new SQLiteCommand(@"select * from sqlite_master", DBRead))
			{
				List<string> values = new List<string>();
				StringBuilder builder = new StringBuilder();
				using (SQLiteDataReader reader = ExecuteRead(comm))
				{
					while (reader.Read())
					{
						// Skips internal objects, such as the automatic index that SQLite builds
						// for the UNIQUE ChartSymbol column. Such an index has no SQL text, so the
						// cast below would fail on it.
						if ((((string)reader["name"]).StartsWith("sqlite_")))
							continue;
						string v = (string)reader["sql"];
						v = v.ReplaceAll("\"", "'");
						v = v.ReplaceAll("\n\t", " ");
						v = v.ReplaceAll("\n", " ");
						v = v.ReplaceAll("\t", " ");
						values.Add(v);
						// Each entry is written as @"...", with a comma and a line break after it.
						// The three characters trimmed below are that final comma plus "\r\n".
						builder.Append("@\"").Append(v).Append("\",").Append("\r\n");
					}
					// Needs at least one user object in the schema. With none, the builder is
					// empty and Remove is called with a negative start.
					builder.Remove(builder.Length - 3, 3);
					code = builder.ToString();
					return values.ToArray();
				}
			}
		}

		/// <summary>
		/// The schema that CreateDB runs in order on a new file. DrawItemID is an INTEGER PRIMARY
		/// KEY, so inserts that omit it get a new rowid. The AlreadyLoadedNonUniques statement is
		/// also repeated in Open's version upgrade, so the two copies must stay identical.
		/// </summary>
		private string[] DatabaseStructure = new string[]
		{
			@"CREATE TABLE 'DrawHeader' ( 'Version' INTEGER )",
			@"CREATE TABLE 'ChartSymbolDrawItem' ( 'DrawItemID' INTEGER, 'ChartSymbolID' INTEGER, FOREIGN KEY('DrawItemID') REFERENCES 'DrawItems'('DrawItemID') ON DELETE CASCADE, PRIMARY KEY('DrawItemID','ChartSymbolID') )",
			@"CREATE TABLE 'ChartSymbols' ( 'ChartSymbolID' INTEGER, 'ChartSymbol' TEXT UNIQUE, 'LastSaved' INTEGER, PRIMARY KEY('ChartSymbolID') )",
			@"CREATE INDEX 'ChartSymbolsText' ON 'ChartSymbols' ( 'ChartSymbol' )",
			@"CREATE TABLE 'DrawItems' ( 'DrawItemID' INTEGER, 'ChartSymbolID' INTEGER, 'Text' TEXT, 'DrawType' INTEGER DEFAULT 0, 'WhichChart' NUMERIC DEFAULT 0, 'CutoffDT' REAL, 'Coord_Y_1' REAL, 'Coord_XDT_1' REAL, 'Coord_XDTEnd_1' REAL, 'Coord_XDTEndOffset_1' REAL, 'Coord_XDTStart_1' REAL, 'Coord_XDTStartOffset_1' REAL, 'Coord_Y_2' REAL, 'Coord_XDT_2' REAL, 'Coord_XDTEnd_2' REAL, 'Coord_XDTEndOffset_2' REAL, 'Coord_XDTStart_2' REAL, 'Coord_XDTStartOffset_2' REAL, 'Coord_Y_3' REAL, 'Coord_XDT_3' REAL, 'Coord_XDTEnd_3' REAL, 'Coord_XDTEndOffset_3' REAL, 'Coord_XDTStart_3' REAL, 'Coord_XDTStartOffset_3' REAL, 'Coord_Y_4' REAL, 'Coord_XDT_4' REAL, 'Coord_XDTEnd_4' REAL, 'Coord_XDTEndOffset_4' REAL, 'Coord_XDTStart_4' REAL, 'Coord_XDTStartOffset_4' REAL, 'Flags' INTEGER, 'IsAlert' INTEGER, 'AlertID' TEXT, 'LineWidth' INTEGER, 'LineColor' INTEGER, 'LineStyle' INTEGER, 'FillColor' INTEGER, 'FillOpacity' INTEGER, 'DoFill' INTEGER, 'TextColor' BLOB, 'RotateAngle' REAL, PRIMARY KEY('DrawItemID') )",
			@"CREATE INDEX 'DrawItemsSymbolID' ON 'DrawItems' ( 'ChartSymbolID' )",
			@"CREATE TABLE 'AlreadyLoadedNonUniques' ( 'ChartSymbolID' INTEGER, 'LoadedDT' INTEGER, PRIMARY KEY('ChartSymbolID') )"
		};

		/// <summary>
		/// Replaces any existing file with an empty one, opens both connections, creates the tables
		/// and stamps the current version. The schema statements run without a transaction, each
		/// committing on its own.
		/// </summary>
		public void CreateDB(string QualifiedFileName)
		{
			if (File.Exists(QualifiedFileName))
				File.Delete(QualifiedFileName);
			SQLiteConnection.CreateFile(QualifiedFileName);
			// Opens the connections here, which is why Open only calls _openConnections itself
			// when the file already exists.
			_openConnections();
			string[] commands = DatabaseStructure;
			foreach (string command in commands)
			{
				using (SQLiteCommand Command = new SQLiteCommand(command, DBWrite))
				{
					ExecuteNonQuery(Command);
				}
			}
			SetVersion(CURRENT_DB_VERSION);
			return;
		}

		/// <summary>
		/// The setter is private and refuses changes while IsOpen is true. Open is the only place
		/// that sets it.
		/// </summary>
		public string DBFileName
		{
			get
			{
				return _dbFileName;
			}

			private set
			{
				if (IsOpen)
					throw new ApplicationException("Cannot change the DataFolder or FileName while the database is open") { Source = "SDraw.DBFileName" };
				_dbFileName = value;
			}
		}

		public string DataFolder
		{
			get
			{
				return _dataFolder;
			}

			// Checks DBWrite rather than IsOpen, so the folder also stays locked from the moment
			// connections exist during Open, before IsOpen is set.
			set
			{
				if (DBWrite != null)
					throw new ApplicationException("Cannot change the DataFolder or FileName while the database is open") { Source = "SDraw.DataFolder" };
				_dataFolder = value;
			}
		}

		/// <summary>
		/// Returns null when no file name is set and the bare file name when no folder is set. For
		/// example, folder "data" and name "draw.sqlite" are combined by Path.Combine.
		/// </summary>
		public string DBQualifiedFileName
		{
			get
			{
				if (String.IsNullOrWhiteSpace(DBFileName))
					return null;
				if (String.IsNullOrWhiteSpace(DataFolder))
					return DBFileName;
				return Path.Combine(DataFolder, DBFileName);
			}
		}

		private void _openConnections()
		{
			DBWrite = new SQLiteConnection("Data Source=" + DBQualifiedFileName + ";Version=" + SQLITE_VER + ";");
			DBWrite.Open();
			DBRead = new SQLiteConnection("Data Source=" + DBQualifiedFileName + ";Version=" + SQLITE_VER + ";");
			DBRead.Open();
			return;
		}

		/// <summary>
		/// An empty or null filename keeps the previously set DBFileName. Setting a name while
		/// already open throws from the DBFileName setter.
		/// </summary>
		public void Open(string filename = null)
		{
			if (!String.IsNullOrEmpty(filename))
			{
				DBFileName = filename;
			}
			if (MTLogging.Level(10))
				System.Diagnostics.Trace.WriteLine("OPENING SDRAW: File Name=" + DBFileName + " at: " + DBQualifiedFileName + " Stack:\r\n" + MiscUtil.GetStackTrace(6));
			if (!File.Exists(DBQualifiedFileName))
			{
				CreateDB(DBQualifiedFileName);
			}
			else
			{
				_openConnections();
			}
			// Foreign keys are enabled on DBWrite only. Deletes from DrawItems made through it
			// cascade to ChartSymbolDrawItem rows.
			using (SQLiteCommand pragmacom = new SQLiteCommand("PRAGMA foreign_keys=ON", DBWrite))
			{
				ExecuteNonQuery(pragmacom);
			}
			DBVersion = GetVersion();

			{
				// Only a file exactly one version behind is upgraded. The new table and the new
				// stamp are written in one transaction, so a failure rolls both back and leaves
				// the old version in place.
				if (DBVersion == (CURRENT_DB_VERSION - 1))
				{
					lock (DBWriteLock)
					{
						SQLiteTransaction LocalTrans = DBWrite.BeginTransaction();
						string cStmt = null;
						try
						{
							cStmt = @"CREATE TABLE 'AlreadyLoadedNonUniques' ( 'ChartSymbolID' INTEGER, 'LoadedDT' INTEGER, PRIMARY KEY('ChartSymbolID') )";
							using (SQLiteCommand comm = new SQLiteCommand(cStmt, DBWrite))
							{
								ExecuteNonQuery(comm);
							}
							// Passes LocalTrans so SetVersion joins this transaction instead of
							// starting its own.
							DBVersion = SetVersion(CURRENT_DB_VERSION, LocalTrans);
						}
						catch (Exception ex)
						{
							LocalTrans.Rollback();
							LocalTrans = null;
							MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.EraseAll");
						}
						finally
						{
							if (LocalTrans != null)
								LocalTrans.Commit();
						}
					}
				}
			}

			// Commands bound to DBWrite take part in whatever transaction is open on that
			// connection. Commands bound to DBRead see only committed data.
			cmdDeleteDrawItem = new SQLiteCommand("delete from DrawItems where DrawItemID=@DrawItemID", DBWrite);
			cmdDeleteDrawItem.Parameters.Add(new SQLiteParameter("@DrawItemID"));

			cmdDeleteAllForSymbol = new SQLiteCommand("delete from DrawItems where ChartSymbolID in (select ChartSymbolID from ChartSymbols where ChartSymbol = @ChartSymbol)", DBWrite);
			cmdDeleteAllForSymbol.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			// Runs on DBWrite so that, inside AddDrawItem's or SetAlreadyLoadedChartSymbol's
			// transaction, it sees a symbol row inserted earlier in that same transaction.
			cmdFindChartSymbol = new SQLiteCommand("select ChartSymbolID from ChartSymbols where ChartSymbol=@ChartSymbol", DBWrite);
			cmdFindChartSymbol.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			cmdAlreadyLoadedNonUnique = new SQLiteCommand("select * from AlreadyLoadedNonUniques where ChartSymbolID in (select ChartSymbolID from ChartSymbols where ChartSymbol = @ChartSymbol)", DBRead);
			cmdAlreadyLoadedNonUnique.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			cmdInsertChartSymbol = new SQLiteCommand("insert into ChartSymbols (ChartSymbol) values (@ChartSymbol)", DBWrite);
			cmdInsertChartSymbol.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			cmdInsertLoadedNonUnique = new SQLiteCommand("insert into AlreadyLoadedNonUniques (ChartSymbolID, LoadedDT) values (@ChartSymbolID, @LoadedDT)", DBWrite);
			cmdInsertLoadedNonUnique.Parameters.Add(new SQLiteParameter("@ChartSymbolID"));
			cmdInsertLoadedNonUnique.Parameters.Add(new SQLiteParameter("@LoadedDT"));

			cmdCheckIfItemExistsR = new SQLiteCommand("select DrawItemID from DrawItems where DrawItemID=@DrawItemID", DBRead);
			cmdCheckIfItemExistsR.Parameters.Add(new SQLiteParameter("@DrawItemID"));

			cmdCheckIfItemExistsW = new SQLiteCommand("select DrawItemID from DrawItems where DrawItemID=@DrawItemID", DBWrite);
			cmdCheckIfItemExistsW.Parameters.Add(new SQLiteParameter("@DrawItemID"));

			cmdGetDrawItemsForSymbol = new SQLiteCommand("select * from DrawItems where ChartSymbolID = (select ChartSymbolID from ChartSymbols where ChartSymbol = @ChartSymbol)", DBRead);
			cmdGetDrawItemsForSymbol.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			// Joins DrawItems with ChartSymbols and matches the symbol name with LIKE, so Symbol
			// is treated as a pattern. DrawItems columns come first in select *, which lets
			// InitOrdinals work for both this reader and the plain one.
			cmdGetDrawItemsForSymbolLike = new SQLiteCommand("select * from DrawItems a,ChartSymbols b where a.ChartSymbolID = (select b.ChartSymbolID from ChartSymbols where b.ChartSymbol like @ChartSymbol) AND a.ChartSymbolID=b.ChartSymbolID", DBRead);
			cmdGetDrawItemsForSymbolLike.Parameters.Add(new SQLiteParameter("@ChartSymbol"));

			cmdGetDrawItem = new SQLiteCommand("select * from DrawItems where DrawItemID = @DrawItemID", DBWrite);
			cmdGetDrawItem.Parameters.Add(new SQLiteParameter("@DrawItemID"));

			// The parameter names in the SQL must match the names added to the collection, because
			// AddDrawItem assigns values by name.
			cmdUpdateDrawItem = new SQLiteCommand($@"update DrawItems 
                    set ChartSymbolID=@ChartSymbolID,
                        Text=@Text,
                        DrawType=@DrawType,
                        WhichChart=@WhichChart,

                        Coord_Y_1=@Coord_Y_1,
                        Coord_XDT_1=@Coord_XDT_1,
                        Coord_XDTEnd_1=@Coord_XDTEnd_1,
                        Coord_XDTEndOffset_1=@Coord_XDTEndOffset_1,
                        Coord_XDTStart_1=@Coord_XDTStart_1,
                        Coord_XDTStartOffset_1=@Coord_XDTStartOffset_1,

                        Coord_Y_2=@Coord_Y_2,
                        Coord_XDT_2=@Coord_XDT_2,
                        Coord_XDTEnd_2=@Coord_XDTEnd_2,
                        Coord_XDTEndOffset_2=@Coord_XDTEndOffset_2,
                        Coord_XDTStart_2=@Coord_XDTStart_2,
                        Coord_XDTStartOffset_2=@Coord_XDTStartOffset_2,

                        Coord_Y_3=@Coord_Y_3,
                        Coord_XDT_3=@Coord_XDT_3,
                        Coord_XDTEnd_3=@Coord_XDTEnd_3,
                        Coord_XDTEndOffset_3=@Coord_XDTEndOffset_3,
                        Coord_XDTStart_3=@Coord_XDTStart_3,
                        Coord_XDTStartOffset_3=@Coord_XDTStartOffset_3,

                        Coord_Y_4=@Coord_Y_4,
                        Coord_XDT_4=@Coord_XDT_4,
                        Coord_XDTEnd_4=@Coord_XDTEnd_4,
                        Coord_XDTEndOffset_4=@Coord_XDTEndOffset_4,
                        Coord_XDTStart_4=@Coord_XDTStart_4,
                        Coord_XDTStartOffset_4=@Coord_XDTStartOffset_4,

                        Flags=@Flags,
                        IsAlert=@IsAlert,
                        AlertID=@AlertID,
                        CutoffDT=@CutoffDT,
                        LineWidth=@LineWidth,
                        LineColor=@LineColor,
                        LineStyle=@LineStyle,
                        FillColor=@FillColor,
                        FillOpacity=@FillOpacity,
                        DoFill=@DoFill,
                        TextColor=@TextColor,
                        RotateAngle=@RotateAngle

                        where DrawItemID = @DrawItemID
            ", DBWrite);

			cmdUpdateDrawItem.Parameters.AddRange(new SQLiteParameter[] {
				new SQLiteParameter("@ChartSymbolID"),
				new SQLiteParameter("@Text"),
				new SQLiteParameter("@DrawType"),
				new SQLiteParameter("@WhichChart"),

				new SQLiteParameter("@Coord_Y_1"),
				new SQLiteParameter("@Coord_XDT_1"),
				new SQLiteParameter("@Coord_XDTEnd_1"),
				new SQLiteParameter("@Coord_XDTEndOffset_1"),
				new SQLiteParameter("@Coord_XDTStart_1"),
				new SQLiteParameter("@Coord_XDTStartOffset_1"),

				new SQLiteParameter("@Coord_Y_2"),
				new SQLiteParameter("@Coord_XDT_2"),
				new SQLiteParameter("@Coord_XDTEnd_2"),
				new SQLiteParameter("@Coord_XDTEndOffset_2"),
				new SQLiteParameter("@Coord_XDTStart_2"),
				new SQLiteParameter("@Coord_XDTStartOffset_2"),

				new SQLiteParameter("@Coord_Y_3"),
				new SQLiteParameter("@Coord_XDT_3"),
				new SQLiteParameter("@Coord_XDTEnd_3"),
				new SQLiteParameter("@Coord_XDTEndOffset_3"),
				new SQLiteParameter("@Coord_XDTStart_3"),
				new SQLiteParameter("@Coord_XDTStartOffset_3"),

				new SQLiteParameter("@Coord_Y_4"),
				new SQLiteParameter("@Coord_XDT_4"),
				new SQLiteParameter("@Coord_XDTEnd_4"),
				new SQLiteParameter("@Coord_XDTEndOffset_4"),
				new SQLiteParameter("@Coord_XDTStart_4"),
				new SQLiteParameter("@Coord_XDTStartOffset_4"),

				new SQLiteParameter("@Flags"),
				new SQLiteParameter("@IsAlert"),
				new SQLiteParameter("@AlertID"),
				new SQLiteParameter("@CutoffDT"),
				new SQLiteParameter("@LineWidth"),
				new SQLiteParameter("@LineColor"),
				new SQLiteParameter("@LineStyle"),
				new SQLiteParameter("@FillColor"),
				new SQLiteParameter("@FillOpacity"),
				new SQLiteParameter("@DoFill"),
				new SQLiteParameter("@TextColor"),
				new SQLiteParameter("@RotateAngle"),

				new SQLiteParameter("@DrawItemID")
			});

			// Note duplicates upon cloning below

			string baseCommand = @"insert into DrawItems(
                    DrawItemID,
                    ChartSymbolID,
                    Text,
                    DrawType,
                    WhichChart,
                    Coord_Y_1,
                    Coord_XDT_1,
                    Coord_XDTEnd_1,
                    Coord_XDTEndOffset_1,
                    Coord_XDTStart_1,
                    Coord_XDTStartOffset_1,
                    Coord_Y_2,
                    Coord_XDT_2,
                    Coord_XDTEnd_2,
                    Coord_XDTEndOffset_2,
                    Coord_XDTStart_2,
                    Coord_XDTStartOffset_2,
                    Coord_Y_3,
                    Coord_XDT_3,
                    Coord_XDTEnd_3,
                    Coord_XDTEndOffset_3,
                    Coord_XDTStart_3,
                    Coord_XDTStartOffset_3,
                    Coord_Y_4,
                    Coord_XDT_4,
                    Coord_XDTEnd_4,
                    Coord_XDTEndOffset_4,
                    Coord_XDTStart_4,
                    Coord_XDTStartOffset_4,
                    Flags,
                    IsAlert,
                    AlertID,
                    CutoffDT,
                    LineWidth,
                    LineColor,
                    LineStyle,
                    FillColor,
                    FillOpacity,
                    DoFill,
                    TextColor,
                    RotateAngle)
                  values
                  (
                    @DrawItemID,
                    @ChartSymbolID,
                    @Text,
                    @DrawType,
                    @WhichChart,
                    @Coord_Y_1,
                    @Coord_XDT_1,
                    @Coord_XDTEnd_1,
                    @Coord_XDTEndOffset_1,
                    @Coord_XDTStart_1,
                    @Coord_XDTStartOffset_1,
                    @Coord_Y_2,
                    @Coord_XDT_2,
                    @Coord_XDTEnd_2,
                    @Coord_XDTEndOffset_2,
                    @Coord_XDTStart_2,
                    @Coord_XDTStartOffset_2,
                    @Coord_Y_3,
                    @Coord_XDT_3,
                    @Coord_XDTEnd_3,
                    @Coord_XDTEndOffset_3,
                    @Coord_XDTStart_3,
                    @Coord_XDTStartOffset_3,
                    @Coord_Y_4,
                    @Coord_XDT_4,
                    @Coord_XDTEnd_4,
                    @Coord_XDTEndOffset_4,
                    @Coord_XDTStart_4,
                    @Coord_XDTStartOffset_4,
                    @Flags,
                    @IsAlert,
                    @AlertID,
                    @CutoffDT,
                    @LineWidth,
                    @LineColor,
                    @LineStyle,
                    @FillColor,
                    @FillOpacity,
                    @DoFill,
                    @TextColor,
                    @RotateAngle)

            ";


			// This list belongs to the insert that writes an explicit DrawItemID. The auto-id
			// insert built below gets clones of every entry except the first.
			SQLiteParameter[] paramList = new SQLiteParameter[]
			{
				new SQLiteParameter("@DrawItemID"),
				new SQLiteParameter("@ChartSymbolID"),
				new SQLiteParameter("@Text"),
				new SQLiteParameter("@DrawType"),
				new SQLiteParameter("@WhichChart"),
				new SQLiteParameter("@Coord_Y_1"),
				new SQLiteParameter("@Coord_XDT_1"),
				new SQLiteParameter("@Coord_XDTEnd_1"),
				new SQLiteParameter("@Coord_XDTEndOffset_1"),
				new SQLiteParameter("@Coord_XDTStart_1"),
				new SQLiteParameter("@Coord_XDTStartOffset_1"),
				new SQLiteParameter("@Coord_Y_2"),
				new SQLiteParameter("@Coord_XDT_2"),
				new SQLiteParameter("@Coord_XDTEnd_2"),
				new SQLiteParameter("@Coord_XDTEndOffset_2"),
				new SQLiteParameter("@Coord_XDTStart_2"),
				new SQLiteParameter("@Coord_XDTStartOffset_2"),
				new SQLiteParameter("@Coord_Y_3"),
				new SQLiteParameter("@Coord_XDT_3"),
				new SQLiteParameter("@Coord_XDTEnd_3"),
				new SQLiteParameter("@Coord_XDTEndOffset_3"),
				new SQLiteParameter("@Coord_XDTStart_3"),
				new SQLiteParameter("@Coord_XDTStartOffset_3"),
				new SQLiteParameter("@Coord_Y_4"),
				new SQLiteParameter("@Coord_XDT_4"),
				new SQLiteParameter("@Coord_XDTEnd_4"),
				new SQLiteParameter("@Coord_XDTEndOffset_4"),
				new SQLiteParameter("@Coord_XDTStart_4"),
				new SQLiteParameter("@Coord_XDTStartOffset_4"),
				new SQLiteParameter("@Flags"),
				new SQLiteParameter("@IsAlert"),
				new SQLiteParameter("@AlertID"),
				new SQLiteParameter("@CutoffDT"),
				new SQLiteParameter("@LineWidth"),
				new SQLiteParameter("@LineColor"),
				new SQLiteParameter("@LineStyle"),
				new SQLiteParameter("@FillColor"),
				new SQLiteParameter("@FillOpacity"),
				new SQLiteParameter("@DoFill"),
				new SQLiteParameter("@TextColor"),
				new SQLiteParameter("@RotateAngle")
			};

			cmdInsertDrawItemWithID = new SQLiteCommand(baseCommand, DBWrite);
			cmdInsertDrawItemWithID.Parameters.AddRange(paramList);

			// "@DrawItemID," must be removed before "DrawItemID,". In the other order, the second
			// Replace would strip the name out of the parameter and leave a bare "@" in the values
			// list.
			baseCommand = baseCommand.Replace("@DrawItemID,", "");
			baseCommand = baseCommand.Replace("DrawItemID,", "");

			cmdInsertDrawItem = new SQLiteCommand(baseCommand, DBWrite);
			List<SQLiteParameter> fromList = new List<SQLiteParameter>();
			// Starting at 1 skips @DrawItemID. Cloning gives the second command its own parameter
			// objects, so setting values on one command does not change the other.
			for (int tx = 1; tx < paramList.Length; tx++) // to exclude DrawItemID
				fromList.Add((SQLiteParameter)paramList[tx].Clone());
			cmdInsertDrawItem.Parameters.AddRange(fromList.ToArray());

			// The purge cutoff is CHART_MAX_ANNOTATION_CUTOFF market days converted to calendar
			// days on the default time frame. For example, a conversion result of 175 puts the
			// cutoff 175 days before now.
			TimeFrame defaultTimeFrame = MTUtil.GetTimeFrameOrDefault("DEFAULT");
			int calendarDays = defaultTimeFrame.MarketDaysToCalendarDays(DateTime.UtcNow, CHART_MAX_ANNOTATION_CUTOFF, default(DateTime));
			// Ticks divided by TicksPerMillisecond gives milliseconds counted from DateTime's zero
			// point, in local time. CutoffDT values are compared against this number.
			long utxCutoff = DateTime.Now.AddDays(-calendarDays).Ticks / TimeSpan.TicksPerMillisecond;
			// Deletes items whose CutoffDT is below the cutoff, but only for symbols whose name
			// contains "~I~". Items with a null CutoffDT fail the comparison and are kept.
			using (SQLiteCommand command = new SQLiteCommand($"delete from DrawItems where DrawItemID in (select DrawItems.DrawItemID from DrawItems, ChartSymbols where DrawItems.CutoffDT<{utxCutoff} and ChartSymbols.ChartSymbolID = DrawItems.ChartSymbolID and ChartSymbols.ChartSymbol like '%~I~%')", DBWrite))
			{
				int cnt = ExecuteNonQuery(command);
				System.Diagnostics.Trace.WriteLine(string.Format("Sql DRAW: {0} items deleted for cutoff {1}", cnt, DateTime.Now.AddDays(-calendarDays).ToString()));
			}

			// Set only after every command is prepared. From here on, DBFileName can no longer
			// change.
			IsOpen = true;
			return;
		}

		/// <summary>
		/// Caches the ordinals on first use. A zero in ordRotateAngle means not yet filled, which
		/// works because RotateAngle is never the first column. The cache assumes every reader
		/// passed here lists the DrawItems columns in the same positions.
		/// </summary>
		private void InitOrdinals(SQLiteDataReader reader)
		{
			if (ordRotateAngle == 0)
			{
				ordDrawItemID = reader.GetOrdinal("DrawItemID");
				ordChartSymbolID = reader.GetOrdinal("ChartSymbolID");
				ordText = reader.GetOrdinal("Text");
				ordDrawType = reader.GetOrdinal("DrawType");
				ordWhichChart = reader.GetOrdinal("WhichChart");
				ordCoord_Y_1 = reader.GetOrdinal("Coord_Y_1");
				ordCoord_XDT_1 = reader.GetOrdinal("Coord_XDT_1");
				ordCoord_XDTEnd_1 = reader.GetOrdinal("Coord_XDTEnd_1");
				ordCoord_XDTEndOffset_1 = reader.GetOrdinal("Coord_XDTEndOffset_1");
				ordCoord_XDTStart_1 = reader.GetOrdinal("Coord_XDTStart_1");
				ordCoord_XDTStartOffset_1 = reader.GetOrdinal("Coord_XDTStartOffset_1");
				ordCoord_Y_2 = reader.GetOrdinal("Coord_Y_2");
				ordCoord_XDT_2 = reader.GetOrdinal("Coord_XDT_2");
				ordCoord_XDTEnd_2 = reader.GetOrdinal("Coord_XDTEnd_2");
				ordCoord_XDTEndOffset_2 = reader.GetOrdinal("Coord_XDTEndOffset_2");
				ordCoord_XDTStart_2 = reader.GetOrdinal("Coord_XDTStart_2");
				ordCoord_XDTStartOffset_2 = reader.GetOrdinal("Coord_XDTStartOffset_2");
				ordCoord_Y_3 = reader.GetOrdinal("Coord_Y_3");
				ordCoord_XDT_3 = reader.GetOrdinal("Coord_XDT_3");
				ordCoord_XDTEnd_3 = reader.GetOrdinal("Coord_XDTEnd_3");
				ordCoord_XDTEndOffset_3 = reader.GetOrdinal("Coord_XDTEndOffset_3");
				ordCoord_XDTStart_3 = reader.GetOrdinal("Coord_XDTStart_3");
				ordCoord_XDTStartOffset_3 = reader.GetOrdinal("Coord_XDTStartOffset_3");
				ordCoord_Y_4 = reader.GetOrdinal("Coord_Y_4");
				ordCoord_XDT_4 = reader.GetOrdinal("Coord_XDT_4");
				ordCoord_XDTEnd_4 = reader.GetOrdinal("Coord_XDTEnd_4");
				ordCoord_XDTEndOffset_4 = reader.GetOrdinal("Coord_XDTEndOffset_4");
				ordCoord_XDTStart_4 = reader.GetOrdinal("Coord_XDTStart_4");
				ordCoord_XDTStartOffset_4 = reader.GetOrdinal("Coord_XDTStartOffset_4");
				ordFlags = reader.GetOrdinal("Flags");
				ordIsAlert = reader.GetOrdinal("IsAlert");
				ordAlertID = reader.GetOrdinal("AlertID");
				ordLineWidth = reader.GetOrdinal("LineWidth");
				ordLineColor = reader.GetOrdinal("LineColor");
				ordLineStyle = reader.GetOrdinal("LineStyle");
				ordFillColor = reader.GetOrdinal("FillColor");
				ordFillOpacity = reader.GetOrdinal("FillOpacity");
				ordDoFill = reader.GetOrdinal("DoFill");
				ordTextColor = reader.GetOrdinal("TextColor");
				ordRotateAngle = reader.GetOrdinal("RotateAngle");
			}
		}


		/// <summary>
		/// Maps one DrawItems row onto a new DrawItem. DrawItemID goes to FilePage and
		/// ChartSymbolID goes to ChartWindowSymbolIndex. A cell that the typed helpers cannot read
		/// becomes 0, and the failure is logged. IsAlert and CutoffDT are not read back.
		/// </summary>
		private DrawItem GetItemFromReader(SQLiteDataReader reader)
		{
			InitOrdinals(reader);

			DrawItem retval = new DrawItem();
			retval.FilePage = getint(ordDrawItemID, reader);
			retval.ChartWindowSymbolIndex = getint(ordChartSymbolID, reader);
			// A null Text becomes an empty string, while a null AlertID below stays null.
			retval.Text = reader.IsDBNull(ordText) ? "" : reader.GetString(ordText);
			retval.DrawType = (DrawType)getint(ordDrawType, reader);
			retval.WhichChart = getlong(ordWhichChart, reader);

			retval.Coords[0].Y = getdbl(ordCoord_Y_1, reader);
			retval.Coords[0].XDT = getdbl(ordCoord_XDT_1, reader);
			retval.Coords[0].XDTEnd = getdbl(ordCoord_XDTEnd_1, reader);
			retval.Coords[0].XDTEndOffset = getdbl(ordCoord_XDTEndOffset_1, reader);
			retval.Coords[0].XDTStart = getdbl(ordCoord_XDTStart_1, reader);
			retval.Coords[0].XDTStartOffset = getdbl(ordCoord_XDTStartOffset_1, reader);

			retval.Coords[1].Y = getdbl(ordCoord_Y_2, reader);
			retval.Coords[1].XDT = getdbl(ordCoord_XDT_2, reader);
			retval.Coords[1].XDTEnd = getdbl(ordCoord_XDTEnd_2, reader);
			retval.Coords[1].XDTEndOffset = getdbl(ordCoord_XDTEndOffset_2, reader);
			retval.Coords[1].XDTStart = getdbl(ordCoord_XDTStart_2, reader);
			retval.Coords[1].XDTStartOffset = getdbl(ordCoord_XDTStartOffset_2, reader);

			retval.Coords[2].Y = getdbl(ordCoord_Y_3, reader);
			retval.Coords[2].XDT = getdbl(ordCoord_XDT_3, reader);
			retval.Coords[2].XDTEnd = getdbl(ordCoord_XDTEnd_3, reader);
			retval.Coords[2].XDTEndOffset = getdbl(ordCoord_XDTEndOffset_3, reader);
			retval.Coords[2].XDTStart = getdbl(ordCoord_XDTStart_3, reader);
			retval.Coords[2].XDTStartOffset = getdbl(ordCoord_XDTStartOffset_3, reader);

			retval.Coords[3].Y = getdbl(ordCoord_Y_4, reader);
			retval.Coords[3].XDT = getdbl(ordCoord_XDT_4, reader);
			retval.Coords[3].XDTEnd = getdbl(ordCoord_XDTEnd_4, reader);
			retval.Coords[3].XDTEndOffset = getdbl(ordCoord_XDTEndOffset_4, reader);
			retval.Coords[3].XDTStart = getdbl(ordCoord_XDTStart_4, reader);
			retval.Coords[3].XDTStartOffset = getdbl(ordCoord_XDTStartOffset_4, reader);

			retval.Flags = (DrawItemFlags)getlong(ordFlags, reader);
			retval.AlertID = reader.IsDBNull(ordAlertID) ? null : reader.GetString(ordAlertID);
			retval.LineWidth = (Byte)getint(ordLineWidth, reader);
			retval.LineColor = (MTColor)getlong(ordLineColor, reader);
			retval.LineStyle = (DashStyle)getint(ordLineStyle, reader);
			retval.FillColor = (MTColor)getlong(ordFillColor, reader);
			retval.FillOpacity = (Byte)getint(ordFillOpacity, reader);
			retval.DoFill = (Byte)getint(ordDoFill, reader);
			retval.TextColor = (MTColor)getlong(ordTextColor, reader);
			retval.RotateAngle = getfloat(ordRotateAngle, reader);

			return retval;
		}

		/// <summary>
		/// Finds an alert trendline by AlertID and renames the ChartSymbols row it belongs to,
		/// which moves every item sharing that symbol ID. If several rows match, the last one read
		/// wins. Returns false when none match, and true once one is found, even when the update
		/// fails and is rolled back.
		/// </summary>
		public bool SwitchDrawItemAlertIDToNewSymbol(string AlertID, string ChartSymbol)
		{
			using (SQLiteCommand cmd = new SQLiteCommand($"select ChartSymbolID from DrawItems where IsAlert=1 and AlertID=@AlertID and DrawType in ({(int)DrawType.Trendline})", DBRead))
			{
				cmd.Parameters.Add(new SQLiteParameter("@AlertID", AlertID ?? ""));
				long chartsymbolID = -1;
				using (SQLiteDataReader reader = ExecuteRead(cmd))
				{
					while (reader.Read())
					{
						chartsymbolID = (long)reader["ChartSymbolID"];
					}
				}
				if (chartsymbolID != -1) lock (DBWriteLock)
				{
					SQLiteTransaction myTrans = DBWrite.BeginTransaction();
					// ChartSymbol is UNIQUE, so renaming to a name that another row already holds
					// fails. The failure is caught, rolled back and logged below.
					string commandText = $"update ChartSymbols set ChartSymbol=@ChartSymbol where ChartSymbolID={chartsymbolID}";
					try
					{
						using (SQLiteCommand command = new SQLiteCommand(commandText, DBWrite))
						{
							command.Parameters.Add(new SQLiteParameter("@ChartSymbol", ChartSymbol ?? ""));
							ExecuteNonQuery(command);
						}
					}
					catch (Exception ex)
					{
						myTrans.Rollback();
						myTrans = null;
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, commandText, null, ex, "SDRAW.SwitchDrawItemAlertIDToNewSymbol");
					}
					finally
					{
						if (myTrans != null)
							myTrans.Commit();
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null, not an empty list, when the symbol has no items. The command stays
		/// locked until the rows are read and the reader is closed.
		/// </summary>
		public List<DrawItem> GetDrawItemsForSymbol(string Symbol, bool like = false)
		{
			SQLiteDataReader reader = null;
			// The lock is held until the rows are read and the reader is disposed. This keeps
			// another caller from changing @ChartSymbol or executing the same command in between.
			lock (cmdGetDrawItemsForSymbol)
			{
				cmdGetDrawItemsForSymbol.Parameters["@ChartSymbol"].Value = Symbol;
				reader = ExecuteRead(cmdGetDrawItemsForSymbol);
			if (reader != null)
				try
				{
					if (!reader.HasRows)
						return null;
					List<DrawItem> retval = new List<DrawItem>();
					while (reader.Read())
					{
						DrawItem newItem = GetItemFromReader(reader);
						// Tags each item with the symbol it was requested under. The database ID
						// is copied both here and into FilePage by GetItemFromReader.
						newItem.DrawItemStringID = Symbol;
						newItem.DrawItemIDFromDB = (int)(long)reader["DrawItemID"];
						retval.Add(newItem);
					}
					return retval;
				}
				finally
				{
					reader.Dispose();
				}
			}
			return null;
		}

		public List<DrawItem> GetDrawItemsForSymbolLike(string Symbol)
		{
			SQLiteDataReader reader = null;
			// Same flow as GetDrawItemsForSymbol, except that each item is tagged with the pattern
			// passed in, not the symbol name that matched it.
			lock (cmdGetDrawItemsForSymbolLike)
			{
				cmdGetDrawItemsForSymbolLike.Parameters["@ChartSymbol"].Value = Symbol;
				reader = ExecuteRead(cmdGetDrawItemsForSymbolLike);
			if (reader != null)
				try
				{
					if (!reader.HasRows)
						return null;
					List<DrawItem> retval = new List<DrawItem>();
					while (reader.Read())
					{
						DrawItem newItem = GetItemFromReader(reader);
						newItem.DrawItemStringID = Symbol;
						newItem.DrawItemIDFromDB = (int)(long)reader["DrawItemID"];
						retval.Add(newItem);
					}
					return retval;
				}
				finally
				{
					reader.Dispose();
				}
			}
			return null;
		}
		/// <summary>
		/// Reads through DBWrite, so a row written in an uncommitted transaction on that connection
		/// is also visible. Returns null when the ID is absent. The ID comes back only in FilePage.
		/// </summary>
		public DrawItem GetDrawItem(int ID)
		{
			SQLiteDataReader reader = null;
			lock (cmdGetDrawItem)
			{
				cmdGetDrawItem.Parameters["@DrawItemID"].Value = ID;
				reader = ExecuteRead(cmdGetDrawItem);
			if (reader != null)
				try
				{
					if (!reader.HasRows)
						return null;
					reader.Read();
					DrawItem item = GetItemFromReader(reader);
					return item;
				}
				finally
				{
					reader.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// Clears both tables in one transaction, so either both are emptied or, on failure,
		/// neither is. AlreadyLoadedNonUniques is left alone; EraseLoadedNonUniques clears it.
		/// ChartSymbolDrawItem rows go through the cascade from DrawItems.
		/// </summary>
		public void EraseAll()
		{
			lock (DBWriteLock)
			{
				SQLiteTransaction LocalTrans = DBWrite.BeginTransaction();
				try
				{
					using (SQLiteCommand comm = new SQLiteCommand("delete from ChartSymbols", DBWrite))
					{
						ExecuteNonQuery(comm);
					}
					using (SQLiteCommand comm = new SQLiteCommand("delete from DrawItems", DBWrite))
					{
						ExecuteNonQuery(comm);
					}
				}
				catch (Exception ex)
				{
					LocalTrans.Rollback();
					LocalTrans = null;
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.EraseAll");
				}
				finally
				{
					if (LocalTrans != null)
						LocalTrans.Commit();
				}
			}
		}

		public void EraseLoadedNonUniques()
		{
			lock (DBWriteLock)
			{
				SQLiteTransaction LocalTrans = DBWrite.BeginTransaction();
				try
				{
					using (SQLiteCommand comm = new SQLiteCommand("delete from AlreadyLoadedNonUniques", DBWrite))
					{
						ExecuteNonQuery(comm);
					}
				}
				catch (Exception ex)
				{
					LocalTrans.Rollback();
					LocalTrans = null;
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.EraseLoadedNonUniques");
				}
				finally
				{
					if (LocalTrans != null)
						LocalTrans.Commit();
				}
			}
		}

		/// <summary>
		/// Runs without an explicit transaction, so the delete commits on its own unless a
		/// transaction is already open on DBWrite. Errors are swallowed, and they are reported to
		/// the user only when logging level 0 is enabled.
		/// </summary>
		public void RemoveDrawItem(int ID)
		{
				lock (DBWriteLock)
				{
				try
				{
					lock(cmdDeleteDrawItem)
					{
						cmdDeleteDrawItem.Parameters["@DrawItemID"].Value = ID;
						ExecuteNonQuery(cmdDeleteDrawItem);
					}
				}
				catch (Exception ex)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "SDraw.RemoveDrawItem - ERROR");
				}
			}
		}

		/// <summary>
		/// Removes the symbol's items but keeps its ChartSymbols row and any
		/// AlreadyLoadedNonUniques entry. A later add for the same symbol therefore reuses the same
		/// ID.
		/// </summary>
		public void DeleteAllDrawItemsForSymbol(string ChartSymbol)
		{
			lock (DBWriteLock)
			{
				try
				{
					lock (cmdDeleteAllForSymbol)
					{
						cmdDeleteAllForSymbol.Parameters["@ChartSymbol"].Value = ChartSymbol;
						int iii = ExecuteNonQuery(cmdDeleteAllForSymbol);
					}
				}
				catch (Exception ex)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDraw.DeleteAllDrawItemsForSymbol - ERROR");
				}
			}
		}

		/// <summary>
		/// ExecuteScalar returns null when no row exists, so this is true until
		/// SetAlreadyLoadedChartSymbol has recorded the symbol. It reads through DBRead, so only
		/// committed records count.
		/// </summary>
		public bool DidNotAlreadyLoadNonUnique(string ChartSymbol)
		{
			lock (cmdAlreadyLoadedNonUnique)
			{
				cmdAlreadyLoadedNonUnique.Parameters["@ChartSymbol"].Value = ChartSymbol;
				return cmdAlreadyLoadedNonUnique.ExecuteScalar() == null;
			}
		}

		/// <summary>
		/// Find-or-create. It returns the existing ID, or else inserts the name and returns the new
		/// rowid. Both commands use DBWrite so LastInsertRowId refers to that insert. The command
		/// lock also covers the insert command. Callers holding DBWriteLock get the insert inside
		/// their transaction.
		/// </summary>
		public int GetChartSymbolID(string ChartSymbol)
		{
			lock (cmdFindChartSymbol)
			{
				cmdFindChartSymbol.Parameters["@ChartSymbol"].Value = ChartSymbol;
				object retval = cmdFindChartSymbol.ExecuteScalar();
				if (retval != null)
					return (int)(long)retval;
				cmdInsertChartSymbol.Parameters["@ChartSymbol"].Value = ChartSymbol;
				ExecuteNonQuery(cmdInsertChartSymbol);
				return (int)DBWrite.LastInsertRowId;
			}
		}

		/// <summary>
		/// Records the symbol as loaded, creating its ChartSymbols row if needed, with LoadedDT
		/// taken from the synced clock. ChartSymbolID is the primary key, so a second call for the
		/// same symbol fails. That exception reaches the caller, and the finally still commits the
		/// earlier steps.
		/// </summary>
		public void SetAlreadyLoadedChartSymbol(string ChartSymbol)
		{
			SQLiteTransaction LocalTrans = null;
			lock (DBWriteLock)
			{
				LocalTrans = DBWrite.BeginTransaction();
				try
				{
					int chartsymbolid = GetChartSymbolID(ChartSymbol);
					SQLiteCommand cmd = cmdInsertLoadedNonUnique;
					cmd.Parameters["@ChartSymbolID"].Value = chartsymbolid;
					cmd.Parameters["@LoadedDT"].Value = TimeConverter.DateTimeToUnixTime(MTUtil.UtcNowSynced);
					ExecuteNonQuery(cmd);
				}
				finally
				{
					if (LocalTrans != null)
						LocalTrans.Commit();
				}
			}
			return;
		}

		/// <summary>
		/// Writes Item and returns its database ID, which is also stored in Item.FilePage. For
		/// example, CurrentID 42 with an existing row updates it and returns 42. A missing 42 with
		/// PreservePage inserts row 42. Without PreservePage, SQLite picks the next rowid. A
		/// CurrentID of 0 or less never triggers an update.
		/// </summary>
		public int AddDrawItem(string ChartSymbol, DrawItem Item, int CurrentID, bool PreservePage = false)
		{
			bool doingUpdateID = false;
			SQLiteTransaction LocalTrans = null;
			lock (DBWriteLock)
			{
				LocalTrans = DBWrite.BeginTransaction();
				try
				{
					int chartsymbolid = GetChartSymbolID(ChartSymbol);
					Item.ChartWindowSymbolIndex = chartsymbolid;
					if (CurrentID > 0)
					{
						// The existence check runs on DBWrite inside this transaction, so it sees
						// rows added earlier on the same connection.
						lock (cmdCheckIfItemExistsW)
						{
							cmdCheckIfItemExistsW.Parameters["@DrawItemID"].Value = CurrentID;
							doingUpdateID = cmdCheckIfItemExistsW.ExecuteScalar() != null;
						}
					}
					SQLiteCommand cmd;
					if (doingUpdateID)
						cmd = cmdUpdateDrawItem;
					else if (PreservePage)
						cmd = cmdInsertDrawItemWithID;
					else
						cmd = cmdInsertDrawItem;
					// The auto-id insert has no @DrawItemID parameter, so indexing it by that name
					// there would throw. That is why the value is set only for update and
					// preserve-page.
					if (doingUpdateID || PreservePage)
						cmd.Parameters["@DrawItemID"].Value = CurrentID;
					cmd.Parameters["@ChartSymbolID"].Value = chartsymbolid;
					cmd.Parameters["@Text"].Value = Item.Text;
					cmd.Parameters["@DrawType"].Value = (int)Item.DrawType;
					cmd.Parameters["@WhichChart"].Value = Item.WhichChart;

					cmd.Parameters["@Coord_Y_1"].Value = Item.Coords[0].Y;
					cmd.Parameters["@Coord_XDT_1"].Value = Item.Coords[0].XDT;
					cmd.Parameters["@Coord_XDTEnd_1"].Value = Item.Coords[0].XDTEnd;
					cmd.Parameters["@Coord_XDTEndOffset_1"].Value = Item.Coords[0].XDTEndOffset;
					cmd.Parameters["@Coord_XDTStart_1"].Value = Item.Coords[0].XDTStart;
					cmd.Parameters["@Coord_XDTStartOffset_1"].Value = Item.Coords[0].XDTStartOffset;


					cmd.Parameters["@Coord_Y_2"].Value = Item.Coords[1].Y;
					cmd.Parameters["@Coord_XDT_2"].Value = Item.Coords[1].XDT;
					cmd.Parameters["@Coord_XDTEnd_2"].Value = Item.Coords[1].XDTEnd;
					cmd.Parameters["@Coord_XDTEndOffset_2"].Value = Item.Coords[1].XDTEndOffset;
					cmd.Parameters["@Coord_XDTStart_2"].Value = Item.Coords[1].XDTStart;
					cmd.Parameters["@Coord_XDTStartOffset_2"].Value = Item.Coords[1].XDTStartOffset;


					cmd.Parameters["@Coord_Y_3"].Value = Item.Coords[2].Y;
					cmd.Parameters["@Coord_XDT_3"].Value = Item.Coords[2].XDT;
					cmd.Parameters["@Coord_XDTEnd_3"].Value = Item.Coords[2].XDTEnd;
					cmd.Parameters["@Coord_XDTEndOffset_3"].Value = Item.Coords[2].XDTEndOffset;
					cmd.Parameters["@Coord_XDTStart_3"].Value = Item.Coords[2].XDTStart;
					cmd.Parameters["@Coord_XDTStartOffset_3"].Value = Item.Coords[2].XDTStartOffset;


					cmd.Parameters["@Coord_Y_4"].Value = Item.Coords[3].Y;
					cmd.Parameters["@Coord_XDT_4"].Value = Item.Coords[3].XDT;
					cmd.Parameters["@Coord_XDTEnd_4"].Value = Item.Coords[3].XDTEnd;
					cmd.Parameters["@Coord_XDTEndOffset_4"].Value = Item.Coords[3].XDTEndOffset;
					cmd.Parameters["@Coord_XDTStart_4"].Value = Item.Coords[3].XDTStart;
					cmd.Parameters["@Coord_XDTStartOffset_4"].Value = Item.Coords[3].XDTStartOffset;

					cmd.Parameters["@Flags"].Value = (long)Item.Flags;
					// Derived from the IsAlert flag bit and stored as 0 or 1, so the alert scans
					// can filter on IsAlert=1 without decoding Flags.
					cmd.Parameters["@IsAlert"].Value = (Item.Flags & DrawItemFlags.IsAlert) == 0 ? 0 : 1;
					cmd.Parameters["@AlertID"].Value = Item.AlertID;
					cmd.Parameters["@CutoffDT"].Value = Item.Cutoff;
					cmd.Parameters["@LineWidth"].Value = Item.LineWidth;
					// A null or empty color is stored as 0. Any other color is stored as its long
					// value, which GetItemFromReader casts back to MTColor.
					cmd.Parameters["@LineColor"].Value = Item.LineColor == null || Item.LineColor.IsEmpty ? 0 : Item.LineColor.GetLongValue();
					cmd.Parameters["@LineStyle"].Value = (int)Item.LineStyle;
					cmd.Parameters["@FillColor"].Value = Item.FillColor == null || Item.FillColor.IsEmpty ? 0 : Item.FillColor.GetLongValue();
					cmd.Parameters["@FillOpacity"].Value = Item.FillOpacity;
					cmd.Parameters["@DoFill"].Value = Item.DoFill;
					cmd.Parameters["@TextColor"].Value = Item.TextColor == null || Item.TextColor.IsEmpty ? 0 : Item.TextColor.GetLongValue();
					cmd.Parameters["@RotateAngle"].Value = Item.RotateAngleNoConversion;
					ExecuteNonQuery(cmd);
					if (!doingUpdateID)
					{
						// After an insert, the last rowid on DBWrite is the new row's ID, whether
						// it was given explicitly or assigned.
						Item.FilePage = (int)DBWrite.LastInsertRowId;
						return Item.FilePage;
					}
					Item.FilePage = CurrentID;
					return Item.FilePage;
				}
				finally
				{
					// There is no catch. A failed write is still followed by this commit of any
					// earlier steps, and the exception then reaches the caller.
					if (LocalTrans != null)
						LocalTrans.Commit();
				}
			}
		}

		/// <summary>
		/// Checks through DBRead, so a row added in a still-open write transaction counts as
		/// removed until it commits.
		/// </summary>
		public bool ItemHasBeenRemoved(int ID)
		{
			lock (cmdCheckIfItemExistsR)
			{
				cmdCheckIfItemExistsR.Parameters["@DrawItemID"].Value = ID;
				return cmdCheckIfItemExistsR.ExecuteScalar() == null;
			}
		}

		/// <summary>
		/// IDs must be sorted with the default string comparer for BinarySearch to work. Each alert
		/// drawing found in IDs removes that entry, and drawings not found are deleted. For
		/// example, IDs [a,b,c] and drawings with AlertIDs a and d leave IDs as [b,c] and delete d.
		/// On any error, IDs is cleared.
		/// </summary>
		public void RemoveOrphanedTrendlines(ref List<string> IDs)
		{
			AlertFileLock.EnterWriteLock();
			try
			{
				List<int> toremoves = new List<int>();

				using (SQLiteCommand cmd = new SQLiteCommand($"select DrawItemID, AlertID from DrawItems where IsAlert=1 and DrawType in ({(int)DrawType.Trendline}, {(int)DrawType.HorizontalLineAlert}, {(int)DrawType.NonPersistentTrendline})", DBRead))
				{
					using (SQLiteDataReader reader = ExecuteRead(cmd))
					{
						while (reader.Read())
						{
							string refID = reader["AlertID"] as string;
							if (!string.IsNullOrEmpty(refID))
							{
								int lstIndex = IDs.BinarySearch(refID);
								if (lstIndex > -1)
								{
									// Removing the match means a second drawing with the same
									// AlertID will not find it, so that drawing is deleted as an
									// orphan.
									IDs.RemoveAt(lstIndex); // still good, so leave it
								}
								else
								{
									toremoves.Add((int)(long)reader["DrawItemID"]);
								}
							}
						}
					}
				}
				// Deletes run after the reader is closed. Each one goes through RemoveDrawItem and
				// commits by itself.
				if (toremoves.Count > 0)
				{
					foreach (var rex in toremoves)
					{
						RemoveDrawItem(rex);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "SDRAW.RemoveOrphanedTrendlines");
				IDs.Clear();
			}
			finally
			{
				AlertFileLock.ExitWriteLock();
			}

		}
		/// <summary>
		/// Same scan as RemoveOrphanedTrendlines, with the same sorted-list rule, but it deletes
		/// nothing. It only drops from IDs the entries that have a drawing. For example, IDs
		/// [a,b,c] with drawing a leaves [b,c]. On error, IDs is cleared.
		/// </summary>
		public void LeaveOnlyOrphanedAlertIDs(ref List<string> IDs)
		{
			AlertFileLock.EnterWriteLock();
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand($"select DrawItemID, AlertID from DrawItems where IsAlert=1 and DrawType in ({(int)DrawType.Trendline}, {(int)DrawType.HorizontalLineAlert}, {(int)DrawType.NonPersistentTrendline})", DBRead))
				{
					using (SQLiteDataReader reader = ExecuteRead(cmd))
					{
						while (reader.Read())
						{
							string refID = reader["AlertID"] as string;
							if (!string.IsNullOrEmpty(refID))
							{
								int lstIndex = IDs.BinarySearch(refID);
								if (lstIndex >= 0)
								{
									IDs.RemoveAt(lstIndex); // still good, so leave it
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "SDRAW.LeaveOnlyOrphanedAlertIDs");
				IDs.Clear();
			}
			finally
			{
				AlertFileLock.ExitWriteLock();
			}

		}
		/// <summary>
		/// Sorts the caller's list in place, then deletes every alert drawing whose AlertID is in
		/// it. The sort and the BinarySearch below use the same default comparer. On error, the
		/// list is cleared.
		/// </summary>
		public void RemoveTrendlinesForAlertIDs(List<string> IDs)
		{
			IDs.Sort();
			AlertFileLock.EnterWriteLock();
			try
			{
				List<int> toremoves = new List<int>();
				using (SQLiteCommand cmd = new SQLiteCommand($"select DrawItemID, AlertID from DrawItems where IsAlert=1 and DrawType in ({(int)DrawType.Trendline}, {(int)DrawType.HorizontalLineAlert}, {(int)DrawType.NonPersistentTrendline})", DBRead))
				{
					using (SQLiteDataReader reader = ExecuteRead(cmd))
					{
						while (reader.Read())
						{
							string refID = reader["AlertID"] as string;
							if (!string.IsNullOrEmpty(refID))
							{
								if (IDs.BinarySearch(refID) >= 0)
								{
									toremoves.Add((int)(long)reader["DrawItemID"]);
								}
							}
						}
					}
				}
				if (toremoves.Count > 0)
				{
					foreach (var rex in toremoves)
					{
						RemoveDrawItem(rex);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "SDRAW.RemoveTrendlinesForAlertIDs");
				IDs.Clear();
			}
			finally
			{
				AlertFileLock.ExitWriteLock();
			}

		}

		/// <summary>
		/// Disposes each prepared command that exists and closes both connections. IsOpen and the
		/// connections are reset in the finally block, even if disposing a command throws, so a
		/// later Open can set a new file name.
		/// </summary>
		public void Close(bool forExit = false)
		{
			if (MTLogging.Level(10))
				System.Diagnostics.Trace.WriteLine("CLOSING SDRAW: File Name=" + DBFileName + " at: " + DBQualifiedFileName + " Stack:\r\n" + MiscUtil.GetStackTrace(6));
			lock (DBWriteLock)
			{
				try
				{
					if (cmdDeleteDrawItem != null)
					{
						cmdDeleteDrawItem.Dispose();
						cmdDeleteDrawItem = null;
					}
					if (cmdDeleteAllForSymbol != null)
					{
						cmdDeleteAllForSymbol.Dispose();
						cmdDeleteAllForSymbol = null;
					}
					if (cmdFindChartSymbol != null)
					{
						cmdFindChartSymbol.Dispose();
						cmdFindChartSymbol = null;
					}
					if (cmdInsertChartSymbol != null)
					{
						cmdInsertChartSymbol.Dispose();
						cmdInsertChartSymbol = null;
					}
					if (cmdCheckIfItemExistsR != null)
					{
						cmdCheckIfItemExistsR.Dispose();
						cmdCheckIfItemExistsR = null;
					}
					if (cmdCheckIfItemExistsW != null)
					{
						cmdCheckIfItemExistsW.Dispose();
						cmdCheckIfItemExistsW = null;
					}
					if (cmdUpdateDrawItem != null)
					{
						cmdUpdateDrawItem.Dispose();
						cmdUpdateDrawItem = null;
					}
					if (cmdInsertDrawItem != null)
					{
						cmdInsertDrawItem.Dispose();
						cmdInsertDrawItem = null;
					}
					if (cmdInsertDrawItemWithID != null)
					{
						cmdInsertDrawItemWithID.Dispose();
						cmdInsertDrawItemWithID = null;
					}
					if (cmdGetDrawItemsForSymbol != null)
					{
						cmdGetDrawItemsForSymbol.Dispose();
						cmdGetDrawItemsForSymbol = null;
					}
					if (cmdGetDrawItemsForSymbolLike != null)
					{
						cmdGetDrawItemsForSymbolLike.Dispose();
						cmdGetDrawItemsForSymbolLike = null;
					}
					if (cmdGetDrawItem != null)
					{
						cmdGetDrawItem.Dispose();
						cmdGetDrawItem = null;
					}
					if (cmdAlreadyLoadedNonUnique != null)
					{
						cmdAlreadyLoadedNonUnique.Dispose();
						cmdAlreadyLoadedNonUnique = null;
					}
					if (cmdInsertLoadedNonUnique != null)
					{
						cmdInsertLoadedNonUnique.Dispose();
						cmdInsertLoadedNonUnique = null;
					}
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.Close");
				}
				finally
				{
					IsOpen = false;
					try
					{
						DBWrite?.Close();
						DBWrite = null;
					}
					catch (Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.Close DBWrite");
					}
					try
					{
						DBRead?.Close();
						DBRead = null;
					}
					catch (Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "SDRAW.Close DBRead");
					}
				}
			}
			// Pools are cleared and a collection is forced. With forExit true, the wait for
			// pending finalizers is skipped.
			SQLiteConnection.ClearAllPools();
			GC.Collect(); if (!forExit)
				GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Runs Close for an instance that was never disposed. Dispose suppresses this finalizer.
		/// </summary>
		~SDraw() // finalizer
		{
			Close();
			Dispose(false);
		}

		/// <summary>
		/// Releases AlertFileLock and suppresses the finalizer, so the finalizer's Close no longer
		/// runs. The connections are released only by an explicit Close.
		/// </summary>
		public void Dispose() // cleaner
		{
			AlertFileLock.Dispose();
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Overridable hook for subclasses. This class releases nothing here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{


		}

		/// <summary>
		/// Each typed helper logs any exception from its read, with the column ordinal, and returns
		/// zero. A bad cell therefore never stops GetItemFromReader.
		/// </summary>
		private static double getdbl(int which, SQLiteDataReader reader)
		{
			try
			{
				return reader.GetDouble(which);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("Cannot read double {0} from sdraw", which), null, ex, "SDRAW.GetValue");
			}
			return 0d;
		}

		private static int getint(int which, SQLiteDataReader reader)
		{
			try
			{
				return reader.GetInt32(which);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("Cannot read int32 {0} from sdraw", which), null, ex, "SDRAW.GetValue");
			}
			return 0;
		}

		private static long getlong(int which, SQLiteDataReader reader)
		{
			try
			{
				return reader.GetInt64(which);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("Cannot read int64 {0} from sdraw", which), null, ex, "SDRAW.GetValue");
			}
			return 0L;
		}

		private static float getfloat(int which, SQLiteDataReader reader)
		{
			try
			{
				return reader.GetFloat(which);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, string.Format("Cannot read Float {0} from sdraw", which), null, ex, "SDRAW.GetValue");
			}
			return 0f;
		}
	}
}
