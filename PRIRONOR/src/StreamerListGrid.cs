/*
 * Shows one grid row for each loaded streamer, with its login state, status, bandwidth and
 * subscription counts, and keeps the rows current while the grid is running. Start subscribes to
 * the stream system's change events and to each streamer's change events. Pause posts a one-time
 * setup to the UI context the first time it is called after Start: backfill events, a two-second
 * bandwidth timer, the colour scheme and the column layout. Every change event ends in Populate,
 * which hands _populate to a delayed action; _populate clears all rows and rebuilds them from
 * GetStreamerList, keeping the selection and the sort. The timer refreshes the bandwidth and stats
 * cells in place and calls Populate on every third tick. Stop runs when the handle is destroyed;
 * it unhooks the events and disposes the timer, so a later Start begins from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;

using C1.Win.C1FlexGrid;

using PRIRONOR.RegWin;
using PRIRONOR.Streamer;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.RScriptBase;
using PRIRONOR.TaskbarNotifier;
namespace PRIRONOR
{
	/// <summary>
	/// An owner-drawn, read-only C1 grid that selects whole rows. Init must run on a thread that
	/// has a SynchronizationContext, because it captures that context, and UIPost, UISend and the
	/// delayed populate all use it.
	/// </summary>
	internal class StreamerListGrid : BaseGrid
	{
	#region fields and enums
		/// <summary>
		/// Owning ribbon form; it may stay null, as the parameterless constructor leaves it. When
		/// it is null or unthemed, the unthemed colour scheme and the default menu renderer are
		/// used.
		/// </summary>
		public MTRibbonForm	formParent;

		/// <summary>
		/// True until the setup posted by Pause has run, and Stop sets it back to true. It also
		/// lets the first Pause call through even when Paused already has the requested value.
		/// </summary>
		private bool		firstTimeUnpause = true;
		/// <summary>
		/// Set only at the end of PopulateColumns and cleared by Stop. Populate and the bandwidth
		/// timer do nothing while it is false, so no row is written before the columns exist.
		/// </summary>
		private bool		PopulateReady = false;
		/// <summary>
		/// Both flags are recomputed in PopulateColumns. Stats is shown whenever Imb is, so the
		/// grid has 9, 10 or 11 columns.
		/// </summary>
		private bool showStatsColumn = false;
		private bool showImbColumn = false;

		/// <summary>
		/// Column index equals the ColID value when every optional column is shown, so the enum order is the column order on screen. ID
		/// is the fixed column 0.
		/// </summary>
		private enum ColID
		{
			ID,
			State,
			Status,
			Bandwidth,
			L1,
			L2,
			Backfill,
			HistBackfill,
			News,
			/// <summary>
			/// LAST is an alias for News, value 8, so Imb takes 9 and Stats 10. The nine columns
			/// that are always present run from ID to LAST.
			/// </summary>
			LAST = News,
			Imb,
			Stats,
		}

		/// <summary>
		/// Streamer count seen by the last rebuild. _populate auto-sizes the ID and Status columns
		/// only when the count differs, so user widths survive ordinary refreshes.
		/// </summary>
		private int _lastNumStreamers = 0;
		/// <summary>
		/// Index of the State column, cached by _populate so that OnOwnerDrawCell can recognise
		/// that column while painting.
		/// </summary>
		private int colStateID = 0;

		/// <summary>
		/// Built lazily by StreamerMenu. UpdateGridSettings drops it so the next access picks up
		/// the current theme.
		/// </summary>
		private MTThemedContextMenu _streamerMenu = null;
		/// <summary>
		/// Start folder for the Load-from-file dialog.
		/// </summary>
		private string LastDirectory = @"C:\JalveLor\RScriptBase";

		/// <summary>
		/// Tick counter for the bandwidth timer; its remainders decide when a tick also calls
		/// Populate and when it logs the debug list.
		/// </summary>
		private long bwCount = 0;

		/// <summary>
		/// Notification IDs keyed by streamer. An entry is added when a fault balloon is added and
		/// removed by the balloon's key when it closes.
		/// </summary>
		private TDictionary<string,long> StreamerNotifyEvents = new TDictionary<string,long>();
		/// <summary>
		/// UTC time of the last fault balloon for each streamer instance ID. An entry less than one
		/// hour old suppresses another balloon for that instance.
		/// </summary>
		private TDictionary<long,DateTime> shownFaults = new  TDictionary<long,DateTime>();
	#endregion fields and enums

	#region constructors
		/// <summary>
		/// Parameterless path: there is no owning form, so theming stays unthemed until formParent
		/// is set.
		/// </summary>
		public StreamerListGrid() : base()
		{
			formParent = null;
			Init();
		}
	
		/// <summary>
		/// Init failures are logged here rather than thrown, so the control is still created.
		/// </summary>
		public StreamerListGrid(string runtimeKey) : base(runtimeKey)
		{
			try
			{
				Init();
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}
		}
	#endregion constructors instantiation



	#region private variables
		/// <summary>
		/// Cell styles indexed by (int)StatusLEDType; SetStatusStyles fills them and GetStateStyle
		/// reads them.
		/// </summary>
		private C1.Win.C1FlexGrid.CellStyle[] StatusStyles = null;
		/// <summary>
		/// Created on the first setup with a 2000 ms period and disposed in Stop. Its callback runs
		/// on a thread-pool thread and posts all grid work to the UI context.
		/// </summary>
		private System.Threading.Timer BandwidthTimer = null;
		private ScaleFormatter bwFormatter = new ScaleFormatter();
		/// <summary>
		/// Volatile because event handlers and the timer callback read these flags outside the UI
		/// context. Stopped starts true so the first Start goes through.
		/// </summary>
		private volatile bool Stopped = true;
		private volatile bool Paused = false;
		private MTDragDropManager DDManager = null;
		/// <summary>
		/// Created in Init; Populate routes every rebuild through it.
		/// </summary>
		private MTDelayedAction DelayedActionPopulate = null;
		private SynchronizationContext _syncContext = null;
		private TaskScheduler _uiTaskScheduler = null;
	#endregion private variables

	#region Init and Quit, Section and SaveSection
		private void Init()
		{
			// Design mode has no stream system to hook into, so nothing is captured or subscribed.
			if (DesignTimeHelper.IsInDesignMode)
				return;

			// Both captures need the calling thread to have a SynchronizationContext;
			// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException
			// when there is none.
			_syncContext = SynchronizationContext.Current;
			_uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

			// Populate requests go through this delayed action rather than rebuilding directly.
			// Its own error reporting is turned off because Populate and _populate log their own
			// errors.
			DelayedActionPopulate = new MTDelayedAction(MTSettings.PERFORMANCE_NEWS_SLEEP, "StreamerListGrid: Populate", SynchronizationContext.Current);
			DelayedActionPopulate.ErrorAction = MTErrorObj.Actions.None;

			// When UseC1Lock is on, the grid property setup is serialised on the shared C1Lock.
			// The finally block releases the lock even if a setter throws.
			bool useC1Lock = MTManagedWindow.UseC1Lock;
			if (useC1Lock)
				Monitor.Enter(MTManagedWindow.C1Lock);
			try
			{
				this.Tree.Style = TreeStyleFlags.None;	
				this.FocusRect = FocusRectEnum.None;		
				this.AllowSorting = AllowSortingEnum.SingleColumn;
				this.AllowEditing = false;
				this.VisualStyle = VisualStyle.Custom;
				this.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
				this.SelectionMode = SelectionModeEnum.Row;

				this.ExtendLastCol = true;
				// Owner draw is what routes painting through OnOwnerDrawCell, which restyles the
				// State cell of selected rows.
				this.DrawMode = DrawModeEnum.OwnerDraw;

				this.DropMode = DropModeEnum.Manual;
			}
			finally
			{
				if (useC1Lock)
					Monitor.Exit(MTManagedWindow.C1Lock);
			}

			MTSettings.GridSettingsChanged += new  System.ComponentModel.PropertyChangedEventHandler(MTSettings_GridSettingsChanged);
			MTSettings.TypeFormatChanged += new  System.ComponentModel.PropertyChangedEventHandler(MTSettings_TypeFormatChanged);

			// Drops are accepted only for QuoteGridColumn payloads. Column dragging is allowed and
			// row dragging is not.
			DDManager = new MTDragDropManager();
			DDManager.PermittedDropTypes = new string[] { "PRIRONOR.QuoteGridColumn" };
			DDManager.AllowRowDragging = false;
			DDManager.AllowColDragging = true;
			// Reading StreamerMenu here creates the menu.
			this.ContextMenuStrip = this.StreamerMenu;

			SetStatusStyles();
		}

		/// <summary>
		/// Registers five named cell styles and stores each at the index of its StatusLEDType
		/// value. Because the array has length 5, the LED values used must fall between 0 and 4.
		/// </summary>
		public void SetStatusStyles()
		{
			StatusStyles = new CellStyle[5];

			CellStyle cs = null;

			cs = this.Styles.Add("StatusNone");
			StatusStyles[(int)StatusLEDType.None] = cs;

			cs = this.Styles.Add("StatusRed");
			cs.BackColor = Color.Red;
			cs.ForeColor = Color.White;
			StatusStyles[(int)StatusLEDType.Red] = cs;

			cs = this.Styles.Add("StatusYellow");
			cs.BackColor = Color.Yellow;
			cs.ForeColor = Color.Black;
			StatusStyles[(int)StatusLEDType.Yellow] = cs;

			// The Green LED uses the style named StatusInactive and the Active LED uses
			// StatusActive (lime). GetStateStyle uses Green for logged-in streamers and for
			// streaming ones with subscriptions, and Active for streamers that are logging in.
			cs = this.Styles.Add("StatusInactive");
			cs.BackColor = Color.Green;
			cs.ForeColor = Color.White;
			StatusStyles[(int)StatusLEDType.Green] = cs;

			cs = this.Styles.Add("StatusActive");
			cs.BackColor = Color.Lime;
			cs.ForeColor = Color.Black;
			StatusStyles[(int)StatusLEDType.Active] = cs;
		}

		public void Start()
		{
			try
			{
				// Start returns at once if the grid is already running, so OnVisibleChanged can
				// call it on every show.
				if (Stopped == false)
					return;

				if (DesignTimeHelper.IsInDesignMode)
					return;

				if (MTLogging.Level(10))
					Debug.WriteLine(string.Format("StreamerListGrid - STARTING"), "~INF~");
	
				// Start leaves the grid paused. The Pause(false) that follows is what triggers the
				// first setup and population.
				Paused = true;
				Stopped = false;

				// StreamSys_StreamersChanged hooks streamers that appear later; this loop covers
				// the streamers already loaded.
				MTSettings.CurrentApp.StreamSys.StreamersChanged += new ValueChangedEventHandler<long>(StreamSys_StreamersChanged);

				List<Streamer.Streamer> streamerList = MTSettings.CurrentApp.StreamSys.GetStreamerList();
				if (streamerList != null)
				{
					foreach (Streamer.Streamer streamer in streamerList)
					{
						streamer.StateChanged += new Streamer.Streamer.StateChangedHandler(streamer_StateChanged);
						streamer.StatusChanged += new Streamer.Streamer.StatusChangedHandler(streamer_StatusChanged);
						streamer.SymbolListChanged += new SymbolListChangedHandler(streamer_SymbolListChanged);
					}
				}
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}
		}
		
		public void Stop()
		{
			// Resetting these three flags makes the next Start and Pause(false) redo
			// PopulateColumns, create the timer and subscribe to backfill events again.
			Stopped = true;
			PopulateReady = false;
			firstTimeUnpause = true;

			if (MTLogging.Level(10))
				Debug.WriteLine(string.Format("StreamerListGrid - STOPPED"), "~INF~");

			try
			{
				if (this.BandwidthTimer != null)
				{
					// Disposing stops further ticks. A tick that was already posted still runs,
					// but it returns because Stopped is now true.
					this.BandwidthTimer.Dispose();
					this.BandwidthTimer = null;
				}
			}
			catch (ArgumentNullException) { }

			try
			{
				// Each removal uses a new delegate instance, which still matches the earlier
				// subscription because delegates compare equal by target and method.
				MTSettings.CurrentApp.StreamSys.StreamersChanged -= new ValueChangedEventHandler<long>(StreamSys_StreamersChanged);
				ActiveBackfillManager.Current.BackfillActive -= new ActiveBackfillManager.BackfillActiveHandler(BackfillManager_BackfillActive);

				List<Streamer.Streamer> streamerList = MTSettings.CurrentApp.StreamSys.GetStreamerList();
				if (streamerList != null)
				{
					foreach (Streamer.Streamer streamer in streamerList)
					{
						try
						{
							streamer.StateChanged -= new Streamer.Streamer.StateChangedHandler(streamer_StateChanged);
							streamer.StatusChanged -= new Streamer.Streamer.StatusChangedHandler(streamer_StatusChanged);
							streamer.SymbolListChanged -= new SymbolListChangedHandler(streamer_SymbolListChanged);
						}
						catch (ArgumentNullException) { /* expect for NULL EventHandlers */}
					}
				}
			}
			catch (ArgumentNullException) { /* expect for NULL EventHandlers */}

		}

		public void Pause(bool value)
		{
			// Repeated calls with the same value are ignored, except before the first setup has
			// run.
			if (Paused == value && firstTimeUnpause == false)
				return;

			if (MTLogging.Level(10))
				Debug.WriteLine(string.Format("StreamerListGrid - {0}", value ? "PAUSED" : "UNPAUSED"), "~INF~");

			Paused = value;
			// Only the first call after Start posts work. Later pauses and unpauses just change
			// Paused, which the change handlers check before calling Populate.
			if (firstTimeUnpause == true && Stopped == false)
			{
				// The setup is posted to the UI context captured in Init and runs after the
				// current message finishes.
				UIPost(new SendOrPostCallback(arg => 
				{
					try
					{
						if (IsDisposed)
							return;

						// Checked again inside the posted callback because two quick calls can
						// both post before either one runs; only the first performs the setup.
						if (firstTimeUnpause == true)
						{
							ActiveBackfillManager.Current.BackfillActive += new ActiveBackfillManager.BackfillActiveHandler(BackfillManager_BackfillActive);

							if (this.BandwidthTimer == null)
							{
								this.BandwidthTimer = new System.Threading.Timer(BandwidthTimerCallback);
								// A due time of 0 fires the first tick at once, then one every
								// 2000 ms.
								this.BandwidthTimer.Change(0, 2000);
							}

							firstTimeUnpause = false;
							if (formParent == null  || formParent.IsThemed == false)
								SetColorScheme((string)null);
							else
								SetColorScheme(MTThemes.GetGridSchemeFromStyle(MTRibbonForm.AppVisualStyle));

							this.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
							// PopulateColumns sets PopulateReady, which the Populate call below
							// requires.
							PopulateColumns();
						}

						this.Populate();

					}
					catch (Exception e)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
					}
				}));
			}
		}

		/// <summary>
		/// The grid runs while it is shown (the dashboard's Sources tab is open) and pauses while
		/// hidden; it stops when its window goes.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (DesignTimeHelper.IsInDesignMode || IsDisposed)
				return;
			if (Visible)
			{
				Start();
				Pause(false);
			}
			else if (!Stopped)
				Pause(true);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// Stopping here unhooks the stream system and streamer events and disposes the timer
			// when the window handle goes.
			Stop();
			base.OnHandleDestroyed(e);
		}

		public void SaveView() 
		{

		}
	#endregion  Init and Quit, Section and SaveSection

		/// <summary>
		/// Resets the grid to one header row and 9 to 11 columns, and names each column after its
		/// ColID so that all other code finds columns by name, not by position. Example: with Stats
		/// shown and Imb hidden, numCols is 10 and index 9 would map to Imb, so it is bumped to
		/// Stats.
		/// </summary>
		private void PopulateColumns()
		{
			// CellUpdateLock keeps the bandwidth timer's cell writes from running while the layout
			// changes.
			lock (CellUpdateLock)
			{
				BeginUpdate();
				try
				{
					this.showImbColumn = MTSettings.IsDeveloper || MTSettings.IsDevEnvironment;
					this.showStatsColumn = MTSettings.IsDeveloper || MTSettings.IsDevEnvironment || MTSettings.DASHBOARD_ShowStats;

					int numCols = 9;
					if (this.showImbColumn)	numCols++;
					if (this.showStatsColumn) numCols++;

					this.Cols.Count = numCols;
					// Setting Rows.Count to 1 drops all streamer rows; _populate refills them.
					this.Rows.Count = 1;
					this.Cols.Fixed = 1;
					this.Rows.Fixed = 1;

					for (int c = 0; c < this.Cols.Count; c++)
					{
						Column column = this.Cols[c];
						ColID colId = (ColID)c;
						// Skipping Imb when it is hidden keeps every later column's name correct.
						// With both optional columns hidden the loop stops at News and never
						// reaches this case.
						if (!this.showImbColumn && colId >= ColID.Imb)
							colId++;
						column.Name = colId.ToString();

						switch (colId)
						{
							case ColID.ID:
								column.DataType = typeof(string);
								column.Caption = "ID";
								column.Width = 60;
								column.TextAlign = TextAlignEnum.LeftCenter;
								break;
							case ColID.State:
								column.DataType = typeof(string);
								column.Caption = "State";
								column.Width = 70;
								break;
							case ColID.Status:
								column.DataType = typeof(string);
								column.Caption = "Status";
								column.Width = 60;
								break;
							case ColID.Bandwidth:
								column.DataType = typeof(string);
								column.Caption = "Bwth";
								column.Width = 50;
								break;
							case ColID.L1:
								column.DataType = typeof(string);
								column.Caption = "L I";
								column.Width = 65;
								break;
							case ColID.L2:
								column.DataType = typeof(Int32);
								column.Caption = "L II";
								column.Width = 25;
								break;
							case ColID.Backfill:
								column.DataType = typeof(string);
								column.Caption = "BF";
								column.Width = 65;
								break;
							case ColID.HistBackfill:
								column.DataType = typeof(string);
								column.Caption = "H.BF";
								column.Width = 35;
								break;
							case ColID.News:
								column.DataType = typeof(Int32);
								column.Caption = "Nws";
								column.Width = 30;
								break;
							case ColID.Imb:
								column.DataType = typeof(string);
								column.Caption = "IMB.";
								column.Width = 50;
								break;
							case ColID.Stats:
								column.DataType = typeof(string);
								column.Caption = "Stats";
								column.Width = 100;
								break;
						}
					}

				}
				finally
				{
					EndUpdate();
					// Set in finally, so PopulateReady is set even if the column setup throws;
					// _populate still checks Cols.Count before its named lookups.
					PopulateReady = true;
				}
			}
		}

		/// <summary>
		/// Entry point for every refresh. It returns at once while the grid is disposed, stopped or
		/// not yet laid out; otherwise it hands _populate to DelayedActionPopulate, which was built
		/// with the UI SynchronizationContext and the PERFORMANCE_NEWS_SLEEP delay.
		/// </summary>
		public void Populate()
		{
			if (IsDisposed == true || Stopped == true || PopulateReady == false)
				return;

			try
			{
				DelayedActionPopulate.ActionDelayedRestart(_populate, false);
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.None, null, null, e, "StreamerListGrid.POPULATE");
			}
		}

		/// <summary>
		/// True only while _populate runs; its try/finally sets and clears it.
		/// </summary>
		public bool InPopulate {get; private set;}

		/// <summary>
		/// Rebuilds every row: filters the stream system's list and remembers the selected streamer
		/// by StreamerID plus InstanceID. It then clears the rows to the header and adds one row
		/// per streamer with counts, state, status, bandwidth and stats. Finally it reapplies the
		/// previous sort and restores the selection.
		/// </summary>
		private void _populate()
		{
			this.InPopulate = true;

			List<Streamer.Streamer> streamerList = null;

			try
			{
				if (IsDisposed == true || Stopped == true)
					return;

				string				selStreamerID = null;
				long				selStreamerInstanceID = 0;


				streamerList = MTSettings.CurrentApp.StreamSys.GetStreamerList();
				if (streamerList == null)
					return;

				// The H.EVENTS streamer is never listed.
				streamerList.RemoveAll(X => X.StreamerID == "H.EVENTS");

				// Only show social sources to developers.
				if (!MTSettings.IsDeveloper)
					streamerList.RemoveAll(x => x.SiteConfig.SupportedSubs.Equals("|SOCIAL|", StringComparison.InvariantCultureIgnoreCase));

				// Outside core development and the dev environment, notifier streamers still in
				// PreLogin are hidden.
				if (!MTSettings.IsCoreDeveloper && !MTSettings.IsDevEnvironment)
					streamerList.RemoveAll(X => X.State == StreamerStates.PreLogin && X.Status == StreamerStatus.Notifier);


				// Fewer than 8 columns means the grid has not been laid out, so the named column
				// lookups below are not attempted.
				if (Cols.Count < 8)
					return;

				Row			newSelectionRow = null;

				if (Selection.IsValid)
				{
					// Each row keeps its Streamer in UserData. That object identifies the
					// selection across the rebuild, because row indexes change.
					Streamer.Streamer currSel = Rows[Selection.r1].UserData as Streamer.Streamer;
					if (currSel != null)
					{
						selStreamerID = currSel.StreamerID;
						selStreamerInstanceID = currSel.InstanceID;
					}
				}

				// The selection is cleared here and restored from newSelectionRow in the finally
				// block.
				RowSel = -1;

				lock (CellUpdateLock)
				{
					int colStreamerID = this.Cols[ColID.ID.ToString()].Index;
					int colStatus = this.Cols[ColID.Status.ToString()].Index;

					BeginUpdate();
					try
					{
						Rows.Count = 1;
						// The sort column and direction are read before the rebuild because new
						// rows arrive in stream-system order; they are reapplied after the loop.
						SortFlags currentSort = ((SortColumn == null) ? SortFlags.None : SortColumn.Sort);
						int sortColIndex = ((SortColumn == null) ? -1 : SortColumn.Index);

						colStateID = Cols[ColID.State.ToString()].Index;
						int colBF = Cols[ColID.Backfill.ToString()].Index;
						int colL1 = Cols[ColID.L1.ToString()].Index;
						int colL2 = Cols[ColID.L2.ToString()].Index;
						int colHBF = Cols[ColID.HistBackfill.ToString()].Index;
						int colNews = Cols[ColID.News.ToString()].Index;
						// -1 stands for the hidden Imb column; the Imb cell is written only when
						// showImbColumn is true.
						int colImb = -1;
							if (this.showImbColumn)
								colImb = Cols[ColID.Imb.ToString()].Index;

						foreach (Streamer.Streamer streamer in streamerList)
						{
							Row r = Rows.Add();

							// Matching on both ID and instance means that a reloaded streamer with
							// the same ID but a new instance is not reselected.
							if (selStreamerID == streamer.StreamerID && selStreamerInstanceID == streamer.InstanceID)
								newSelectionRow = r;

							// When the streamer has trade user info, the ID cell reads "display
							// ID: user name".
							TradeSettingsUser streamerUser = streamer.UserSiteInfo as TradeSettingsUser;
							if (streamerUser != null)
								r[colStreamerID] = string.Format("{0}: {1}", streamer.StreamerIDDisplay, streamerUser.Name);
							else
								r[colStreamerID] = streamer.StreamerIDDisplay;
							// UserData links the row to its streamer for the selection, the menu,
							// the timer and owner drawing.
							r.UserData = streamer;

							CountRec rc = GetRowStreamerSubCount(streamer);

							// The loop visits every subtype value, but only six of them have a
							// column; the rest fall through.
							foreach (StreamerSymbolSubType subType in Enum.GetValues(typeof(StreamerSymbolSubType)))
							{
								switch (subType)
								{
									case StreamerSymbolSubType.Quote:
										// The L1 cell shows "quotes/accounts" when there are
										// account requests, otherwise "quotes/flag" when the quote
										// firehose is on, otherwise the plain count. Example: l1=5
										// and account=2 gives "5/2"; l1=5, account=0 and
										// firehoseQ="F" gives "5/F"; with all of them zero the
										// integer 0 is stored.
										if (rc.l1 + rc.account > 0 || rc.firehoseQ != null)
											r[colL1] = rc.account > 0 ? string.Format("{0}/{1}", rc.l1, rc.account) :
												rc.firehoseQ != null ? string.Format("{0}/{1}", rc.l1, rc.firehoseQ) :
												string.Format("{0}", rc.l1);
										else
											r[colL1] = rc.l1;
										break;
									case StreamerSymbolSubType.Quote2:
										// L2 and News are written only when positive, so on a
										// fresh row their cells stay empty.
										if (rc.l2 > 0)
												r[colL2] = rc.l2;
										break;
									case StreamerSymbolSubType.CurrentDayNotifications:
										// The Imb cell shows "count/flag" while the imbalance
										// firehose is on; for example imb=3 with firehoseI="FQ"
										// gives "3/FQ".
										if (this.showImbColumn && (rc.imb > 0  || rc.firehoseI != null))
											if (rc.firehoseI != null)
												r[colImb] = string.Format("{0}/{1}", rc.imb, rc.firehoseI);
											else
												r[colImb] = string.Format("{0}", rc.imb);
										break;
									case StreamerSymbolSubType.IntradayHistory:
										// Backfill cells read "active/total": 2 running out of 10
										// subscribed gives "2/10". When both are zero the cell is
										// cleared.
										if (rc.intradayBackfill + rc.intradayBackfillActive > 0)
											r[colBF] = string.Format("{0}/{1}", rc.intradayBackfillActive, rc.intradayBackfill);
										else
											r[colBF] = null;
										break;
									case StreamerSymbolSubType.NonIntradayHistory:
										if (rc.histBackfill + rc.histBackfillActive > 0)
											r[colHBF] = string.Format("{0}/{1}", rc.histBackfillActive, rc.histBackfill);
										else
											r[colHBF] = null;
										break;
									case StreamerSymbolSubType.News:
										if (rc.news > 0)
											r[colNews] = rc.news;
										break;
								}
							}

							switch (streamer.State)
							{
								case StreamerStates.PreLogin: r[colStateID] = "Pre Login"; break;
								case StreamerStates.LoginFailed: r[colStateID] = "Login Failed"; break;
								case StreamerStates.Faulted: 
									if (streamer.LoginLockedOut)
										r[colStateID] = "Locked Out";
									else
										r[colStateID] = "Faulted"; 
									break;
								case StreamerStates.LoggingIn: r[colStateID] = "Logging In"; break;
								case StreamerStates.LoggedIn: r[colStateID] = "Logged In"; break;
								case StreamerStates.LoggedOut: r[colStateID] = "Logged Out"; break;
								// A Streaming streamer with no subscriptions (Total 0) is shown as
								// Idle. GetStateStyle gets the same flag, so its LED is yellow
								// instead of green.
								case StreamerStates.Streaming:
									if (rc.Total > 0)
										r[colStateID] = "Streaming"; 
									else
										r[colStateID] = "Idle"; 
									break;
								// States without a label here show their enum name.
								default: r[colStateID] = streamer.State.ToString(); break;
							}
							SetCellStyle(r.Index, colStateID, GetStateStyle(streamer.State, rc.Total > 0));

								r[colStatus] = EnumUtil.GetEnumString(streamer.Status);

							// Bandwidth and stats use the same helpers as the timer tick, so a
							// rebuild shows current values at once.
							_updateStreamerBandwidth(r.Index, streamer);
							string stats = streamer.GetStreamerStats();
							_updateStreamerStats(r.Index, streamer, stats);
						}

						// Re-sorting with the saved direction restores the user's order; a
						// sortColIndex of -1 means no sort was active.
						if (sortColIndex >= 0)
							Sort(currentSort, sortColIndex);
					}
					catch (Exception e)
					{
						MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
						if (!MTSettings.CurrentApp.InShutdown)
							actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;

						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, actions, null, null, e, "StreamerListGrid.POPULATE");
					}
					finally
					{
						// The selection is restored after EndUpdate, at the index where the
						// matching streamer landed after sorting.
						EndUpdate();
						if (newSelectionRow != null)
						{
							this.Row = newSelectionRow.Index;
							this.RowSel = newSelectionRow.Index;
						}
					}

					//auto-size some columns here if the number of streamers has changed
					if (streamerList != null && _lastNumStreamers != streamerList.Count)
					{
						// The ID column is auto-sized and then capped at a width of 120; the
						// Status column is auto-sized with no cap.
						Column cmd = this.Cols[colStreamerID];
						this._lastNumStreamers = streamerList.Count;
						this.AutoSizeCol(colStreamerID);
						cmd.Width = Math.Min(cmd.Width, 120);

						this.AutoSizeCol(colStatus);
					}
				}
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}
			finally
			{
				this.InPopulate = false;
			}
		}

	#region Cell formatting events
		protected override void OnSelChange(EventArgs e)
		{
			base.OnSelChange(e);
		}
	
		/// <summary>
		/// Per-streamer subscription counts gathered by GetRowStreamerSubCount. firehoseQ and
		/// firehoseI are short text flags that stay null while the firehose is off.
		/// </summary>
		private struct CountRec
	{
		public int l1;
		public int l2;
		public int imb;
		public int intradayBackfill;
		public int intradayBackfillActive;
		public int histBackfill;
		public int histBackfillActive;
		public int news;
		public int account;

		public int firehoseCount;
		public string firehoseQ;
		public string firehoseI;

		/// <summary>
		/// Total decides Streaming versus Idle and the LED colour. Active backfill counts are left
		/// out. Example: l1=5 and news=2 with every other count zero gives 7.
		/// </summary>
		public int Total
		{
			get
			{
				return l1 + l2 + intradayBackfill + histBackfill + news + account + imb + firehoseCount;
			}
		}
	}

		/// <summary>
		/// Fills a CountRec by asking the streamer for the count of each subtype, and asking
		/// ActiveBackfillManager for the number of running backfills.
		/// </summary>
		private CountRec GetRowStreamerSubCount(Streamer.Streamer streamer)
		{
			CountRec retVal = default(CountRec);

			foreach (StreamerSymbolSubType subType in Enum.GetValues(typeof(StreamerSymbolSubType)))
			{
				switch (subType)
				{
					case StreamerSymbolSubType.Quote:
						// L1 is the count for the combined Quote and Quote2 flags. Account
						// requests are counted separately for the "quotes/accounts" display.
						retVal.l1 = streamer.GetSubCount(StreamerSymbolSubTypeFlags.Quote | StreamerSymbolSubTypeFlags.Quote2);
						retVal.account = streamer.GetSubCount(StreamerSymbolSubTypeFlags.AccountReqBasic | StreamerSymbolSubTypeFlags.AccountReqAdditional);
						break;
					case StreamerSymbolSubType.FirehoseMetatrader:
						// Firehose fields are filled only for the streamer whose ID is ALARICQ;
						// for every other streamer they stay zero and null.
						if (streamer.StreamerID == "ALARICQ")
						{
							retVal.firehoseCount = streamer.GetSubCount(StreamerSymbolSubType.FirehoseMetatrader);
							if (retVal.firehoseCount > 0 )
							{
								if (streamer.IsSubscribed(")FIREHOSEQUOTES*", StreamerSymbolSubType.FirehoseMetatrader))
									retVal.firehoseQ = "F";
								if (streamer.IsSubscribed(")FIREHOSEIMB*", StreamerSymbolSubType.FirehoseMetatrader))
								{
									// FIREHOSE_IMB_UseQuotes chooses the "FQ" flag over "F".
									if (PRIRONOR.RScriptBase.TORREREN_SharedData.FIREHOSE_IMB_UseQuotes)
										retVal.firehoseI = "FQ";
									else
										retVal.firehoseI = "F";
								}
							}
						}
						break;
					case StreamerSymbolSubType.Quote2:
						retVal.l2 = streamer.GetSubCount(subType);
						break;
					case StreamerSymbolSubType.CurrentDayNotifications:
						retVal.imb = streamer.GetSubCount(subType);
						break;
					case StreamerSymbolSubType.IntradayHistory:
						retVal.intradayBackfill = streamer.GetSubCount(StreamerSymbolSubTypeFlags.IntradayHistoryBasic | StreamerSymbolSubTypeFlags.IntradayHistoryAdditional | StreamerSymbolSubTypeFlags.IntradayHistoryLite);
						// Running backfills are counted by ActiveBackfillManager, looked up by
						// instance ID, not by the streamer.
						retVal.intradayBackfillActive = ActiveBackfillManager.Current.GetSubCount(streamer.InstanceID, subType);
						break;
					case StreamerSymbolSubType.NonIntradayHistory:
						retVal.histBackfill = streamer.GetSubCount(subType);
						retVal.histBackfillActive = ActiveBackfillManager.Current.GetSubCount(streamer.InstanceID, subType);
						break;
					case StreamerSymbolSubType.News:
						retVal.news = streamer.GetSubCount(subType);
						break;
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Values under 10000 use the app's integer format, and larger ones use a "K"-prefixed
		/// format string. bwFormatter is passed as the format provider that interprets both.
		/// Example: 9500 is formatted with "{0:" + IntegerFormat + "}", and 12000 with "{0:K" +
		/// IntegerFormat + ".#}".
		/// </summary>
		private void _updateStreamerBandwidth(int rowIndex, Streamer.Streamer streamer)
		{
			int colBandwidth = this.Cols[ColID.Bandwidth.ToString()].Index;

			int bw = streamer.GetBandwidth();
			string numStr = null;
			if (bw < 10000)
				numStr = "{0:" + MTSettings.IntegerFormat + "}";
			else
				numStr = "{0:K" + MTSettings.IntegerFormat + ".#}";

			numStr = string.Format(bwFormatter, numStr, bw);

			this.SetData(rowIndex, colBandwidth, numStr);
		}

		/// <summary>
		/// Writes what SubstringAfter returns for "|" into the Stats column, with null stats
		/// treated as "". Nothing is written when the column index is negative or the result is
		/// blank, so the cell keeps its previous text.
		/// </summary>
		private void _updateStreamerStats(int rowIndex, Streamer.Streamer streamer, string stats)
		{
			int colNum = this.Cols[ColID.Stats.ToString()]?.Index ?? -1;
			if (colNum >= 0)
			{
				var data = (stats ?? "").SubstringAfter("|", StringComparison.CurrentCulture);
				if (colNum >= 0 && String.IsNullOrWhiteSpace(data) == false)
					this.SetData(rowIndex, colNum, data);
			}
		}

	#endregion

		/// <summary>
		/// The placeholder item keeps the strip non-empty, because WinForms cancels Opening for an
		/// empty ContextMenuStrip. PopulateStreamerMenu then replaces it on every open with items
		/// for the current selection.
		/// </summary>
		public MTThemedContextMenu StreamerMenu
		{
			get
			{
				if (this._streamerMenu == null)
				{
					this._streamerMenu = new MTThemedContextMenu();
					this._streamerMenu.Opening += (sender, e) =>
					{
						PopulateStreamerMenu(this.StreamerMenu);
					};
					this._streamerMenu.Items.Add(new ToolStripMenuItem());
			
					// A themed owner gets a renderer built from its visual style; otherwise the
					// default renderer is used.
					if (formParent != null  && formParent.IsThemed)
						this._streamerMenu.Renderer = new PRIRONOR.RegWin.MTThemes.MTToolStripRenderer(new MTThemes.CustomMenuColors(formParent.VisualStyleOrTheme), formParent.VisualStyleOrTheme);
					else
					{
						this._streamerMenu.Renderer = null;
					}
				}
				return _streamerMenu.SkinIt();
			}
		}
		/// <summary>
		/// Builds the items from the top selected row's streamer. With no selection
		/// streamerInstanceID stays 0, which disables Force Re-Login and hides the kill item. Click
		/// handlers capture the streamer or ID as it was when the menu opened.
		/// </summary>
		private void PopulateStreamerMenu(ContextMenuStrip menu)
		{
			try
			{
				long			 streamerInstanceID = 0;
				string   selStreamerID = null;
				Streamer.Streamer selStreamer = null;
				if (this.Selection.IsValid && this.Rows[this.Selection.TopRow].UserData is Streamer.Streamer)
				{
					selStreamer = this.Rows[this.Selection.TopRow].UserData as Streamer.Streamer;
					selStreamerID = selStreamer.StreamerID;
					streamerInstanceID = selStreamer.InstanceID;
				}

				ToolStripMenuItem item = null;

				menu.Items.Clear();

				// The two backfill-cancel items appear only for quote streamers, and each is
				// enabled only when that kind of backfill has subscriptions.
				if (selStreamer?.ForQuotes == true)
				{
					CountRec rc = GetRowStreamerSubCount(selStreamer);

					item = new ToolStripMenuItem("Cancel All Intraday Backfills for " + selStreamer.Name);
					item.Click += (sender, e) => CancelAllBackfills(selStreamer, StreamerSymbolSubTypeFlags.IntradayHistoryBasic|StreamerSymbolSubTypeFlags.IntradayHistoryAdditional|StreamerSymbolSubTypeFlags.IntradayHistoryLite);
					item.Enabled = rc.intradayBackfill > 0;
					menu.Items.Add(item);
					item = new ToolStripMenuItem("Cancel All Historical Backfills for " + selStreamer.Name);
					item.Click += (sender, e) => CancelAllBackfills(selStreamer, StreamerSymbolSubTypeFlags.NonIntradayHistory);
					item.Enabled = rc.histBackfill > 0;
					menu.Items.Add(item);
				}
				
				
				// The kill/unload and load-from-file items are offered only while
				// CustDebuggingOptions is on.
				if (MTSettings.CustDebuggingOptions == true)
				{
					if (streamerInstanceID > 0)
					{
						item = new ToolStripMenuItem(string.Format("Kill and Unload {0} ({1})", selStreamerID, streamerInstanceID));
						item.Click += (sender, e) => UnloadStreamer(streamerInstanceID);
						item.Enabled = this.Rows.Count >= this.Rows.Fixed;
						menu.Items.Add(item);
					}

					item = new ToolStripMenuItem("Load from file");
					item.Click += (sender, e) => LoadStreamerFromFile();
					menu.Items.Add(item);
				}

				item = new ToolStripMenuItem("Force Re-Login");
				item.Click += (sender, e) => ForceRelogin(streamerInstanceID);
				item.Enabled = streamerInstanceID > 0;
				menu.Items.Add(item);

			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.None | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null);
			}
		}

		/// <summary>
		/// Removes every subscription matching the given flags from the streamer. A null streamer
		/// is ignored, and failures are reported without being rethrown.
		/// </summary>
		public void CancelAllBackfills(Streamer.Streamer streamer, StreamerSymbolSubTypeFlags backfillType)
		{
			if (streamer == null)
				return;

			try
			{
				streamer.RemoveSubscriptions(backfillType);
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, e, $"CancelAllBackfills: Streamer={streamer?.StreamerID} Streamer={streamer?.InstanceID} backfillType={backfillType}");
			}
		}

		private void UnloadStreamer(string streamerID)
		{
			MTSettings.CurrentApp.StreamSys.CloseOne(streamerID);		
		}
		private void UnloadStreamer(long streamerID)
		{
			MTSettings.CurrentApp.StreamSys.CloseOne(streamerID);		
		}

		/// <summary>
		/// Reloads the last manually loaded script unless Shift is held or no ID and file are
		/// stored. In that case the user picks a file whose name starts with "Streamer", and the ID
		/// is the text between that prefix and the first dot, so StreamerABC.cs gives ABC. Any
		/// streamer already loaded under that ID is closed before loading.
		/// </summary>
		private void LoadStreamerFromFile()
		{
			string loadStreamerID = MTSettings.LastManualScriptID;
			string loadScriptFile = MTSettings.LastManualScriptFile;

			if (ShiftPressed || String.IsNullOrWhiteSpace(loadStreamerID) || String.IsNullOrWhiteSpace(loadScriptFile))
			{
				loadStreamerID = null;
				loadScriptFile = null;
	
				using (OpenFileDialog dialog = new OpenFileDialog())
				{
					dialog.Title = string.Format("{0} Script File", "ChartPattern Trader");
					dialog.Multiselect = false;
					dialog.InitialDirectory = LastDirectory;
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						if (dialog.FileName.Length > 0)
						{
							string filename = Path.GetFileName(dialog.FileName);
							if (filename.StartsWith("Streamer", StringComparison.InvariantCultureIgnoreCase) == true)
							{
								loadScriptFile = dialog.FileName;
								int fileNameIndex = filename.IndexOf('.');
								// A file name with no dot gives no ID to parse, so loading stops
								// here.
								if (fileNameIndex < 0)
									return;
								// 8 is the length of "Streamer". The prefix check puts the first
								// dot at index 8 or later, so the length is never negative;
								// "Streamer.cs" gives an empty ID.
								loadStreamerID = filename.Substring(8, fileNameIndex - 8);
							}
						}
					}
					LastDirectory = dialog.InitialDirectory;
				}
				// Cancelling, or choosing a file without the Streamer prefix, leaves
				// loadScriptFile null, so the method ends without changing the stored settings.
				if (String.IsNullOrWhiteSpace(loadScriptFile))
					return;

				MTSettings.LastManualScriptFile = loadScriptFile;
				MTSettings.LastManualScriptID = loadStreamerID;
			}

			// The stored ID and file are read back after closing, so both branches load from the
			// same settings.
			UnloadStreamer(loadStreamerID);
			loadStreamerID = MTSettings.LastManualScriptID;
			loadScriptFile = MTSettings.LastManualScriptFile;

			MTSettings.CurrentApp.StreamSys.GetStreamer(loadStreamerID, (SiteSettingsUser)null, loadScriptFile, false, (string)null, false);
		}

		/// <summary>
		/// If the streamer no longer exists, a refresh is requested so its stale row is dropped;
		/// otherwise the streamer is told to log in again.
		/// </summary>
		private void ForceRelogin(long streamerID)
		{
			try
			{
				Streamer.Streamer logoutStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(streamerID, "StreamerListGrid.ForceRelogin");
				if (logoutStreamer == null)
					Populate();
				else
					logoutStreamer.ForceRelogin();
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}
		}

		private bool ShiftPressed
		{
			get
			{
				return (Control.ModifierKeys & Keys.Shift) != 0;
			}
		}

		/// <summary>
		/// Maps a streamer state to one of the StatusStyles entries; states not listed here get the
		/// None style. Streaming is green only when hasSubs is true, and otherwise yellow like
		/// PreLogin.
		/// </summary>
		public CellStyle GetStateStyle(StreamerStates streamerState, bool hasSubs)
		{
			StatusLEDType ledType = StatusLEDType.None;

			switch (streamerState)
			{
				case StreamerStates.PreLogin: ledType = StatusLEDType.Yellow; break;
				case StreamerStates.LoginFailed: ledType = StatusLEDType.Red; break;
				case StreamerStates.Faulted: ledType = StatusLEDType.Red; break;
				case StreamerStates.LoggingIn: ledType = StatusLEDType.Active; break;
				case StreamerStates.LoggedIn: ledType = StatusLEDType.Green; break;
				case StreamerStates.LoggedOut: ledType = StatusLEDType.Red; break;
				case StreamerStates.Streaming:
					if (hasSubs) ledType = StatusLEDType.Green; else ledType = StatusLEDType.Yellow;
					break;
			}

			return StatusStyles[(int)ledType];
		}

		/// <summary>
		/// Reapplies the grid-wide settings and the colour scheme. The menu is discarded and
		/// rebuilt so its renderer matches the current theme, and column 0 is left-aligned again.
		/// </summary>
		public void UpdateGridSettings()
		{
			try
			{
				if (this.IsDisposed == true)
					return;

				this.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
				this.SubtotalPosition = MTSettings.GRID_TotalsOnTop ? SubtotalPositionEnum.AboveData : SubtotalPositionEnum.BelowData;
				if (formParent == null  || formParent.IsThemed == false)
				{
					SetColorScheme(MTSettings.CurrentColorSchemeID);
				}
				else
					SetColorScheme(MTThemes.GetGridSchemeFromStyle(MTRibbonForm.AppVisualStyle));

				this._streamerMenu = null;
				this.ContextMenuStrip = this.StreamerMenu;
				this.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
				// The alternate row style is cleared and rebuilt from StyleAlternate only while
				// striping is on, so with striping off it stays empty.
				this.Styles.Alternate.Clear();
				if (this.StripeRows && StyleAlternate != null)
				{
					this.Styles.Alternate.MergeWith(StyleAlternate);
				}

				this.Cols[0].TextAlign = TextAlignEnum.LeftCenter;

			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}
		}

		//for the app formatting updates
		private void UpdateDisplayFormats()
		{
		}

	#region Notification handlers
		/// <summary>
		/// Both settings handlers post their work to the UI context. Settings are applied even
		/// while the grid is paused or stopped, but rows are rebuilt only while it is running and
		/// unpaused.
		/// </summary>
		private void MTSettings_GridSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			UIPost(new SendOrPostCallback(arg => 
			{
				UpdateGridSettings();
				if (Stopped == true || Paused == true)
					return;

				this.Populate();
			}));
		}

		private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
		{
			UIPost(new SendOrPostCallback(arg => 
			{
				UpdateDisplayFormats();
				if (Stopped == true || Paused == true)
					return;

				this.Populate();
			}));
		}

		/// <summary>
		/// Clicking the top-left header cell sorts by the ID column. It sorts ascending if no
		/// column or another column was sorted, and otherwise flips the current direction.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick (e);

			// allow resetting of sorting order
			HitTestInfo hitTest = this.HitTest(e.Location);
			if (hitTest.Row == 0 && hitTest.Column == 0)
			{
				if ((this.SortColumn == null) || (this.SortColumn.Index != 0))
				{
					this.Sort(SortFlags.Ascending, 0);
				}
				else
				{
					if (this.SortColumn.Sort == SortFlags.Ascending)
						this.Sort(SortFlags.Descending, 0);
					else
						this.Sort(SortFlags.Ascending, 0);
				}
			}
		}
		/// <summary>
		/// Marks a bandwidth update in progress; the timer thread skips posting a tick while it is
		/// set.
		/// </summary>
		private bool inBWUpdate = false;
		/// <summary>
		/// Held for the whole cell update. TryEnter lets a tick skip the update instead of waiting
		/// while another holds the lock.
		/// </summary>
		private object bwLock = new object();
		/// <summary>
		/// Runs on the timer's thread-pool thread and only posts; all grid work happens in the
		/// posted callback. Each tick refreshes the bandwidth and stats cells of every streamer
		/// row, and Paused is not checked. The counter calls Populate on every third tick (every 6
		/// s at 2000 ms), and at logging level 10 it dumps all stats on every tenth tick (every 20
		/// s).
		/// </summary>
		private void BandwidthTimerCallback(object state)
		{
			if (this.Stopped || !this.PopulateReady)
				return;

			if (this.inBWUpdate == true)
				return;

			const long BW_DEBUG_PERIOD = 10;
			const long BW_POPULATE_PERIOD = 3;

			try
			{
				UIPost(new SendOrPostCallback(arg =>
				{
					try
					{
						// State can change between the tick and the posted callback, so the checks
						// are repeated here. Fewer than 4 columns means there is no Bandwidth
						// column yet.
						if (this.IsDisposed || this.Cols == null || this.Stopped || this.PopulateReady == false || this.Cols.Count < 4)
							return;

						this.inBWUpdate = true;

						StringBuilder bwDbg = null;
						if (Monitor.TryEnter(bwLock))
						{
							lock (this.CellUpdateLock)
							{
								// Interlocked.Increment keeps the count exact even if ticks
								// overlap. Example: tick 30 is both a debug tick and a populate
								// tick.
								if (Interlocked.Increment(ref bwCount) % BW_DEBUG_PERIOD == 0 && MTLogging.Level(10))
									bwDbg = new StringBuilder();

								// Populate hands the rebuild to DelayedActionPopulate instead of
								// rebuilding inline.
								if (bwCount % BW_POPULATE_PERIOD == 0)
									Populate();

								string stats = null;
								try
								{
									int colStreamerID = this.Cols[ColID.ID.ToString()].Index;
									int fixedRowCount = this.Rows.Fixed;
									// The loop starts after the header row and skips rows without
									// a Streamer in UserData.
									for (int r = fixedRowCount; r < this.Rows.Count; r++)
									{
										Streamer.Streamer streamer = this.Rows[r].UserData as Streamer.Streamer;
										if (streamer == null)
											continue;
	
										_updateStreamerBandwidth(r, streamer);
										stats = streamer.GetStreamerStats();
										_updateStreamerStats(r, streamer, stats);
										if (bwDbg != null)
										{
											bwDbg.Append("\t");
											bwDbg.AppendLine(stats);
										}
									}
								}
								finally
								{
									this.inBWUpdate = false;
									Monitor.Exit(bwLock);
								}
							}
						}

						// The debug text is written after the locks are released.
						if (bwDbg != null && bwDbg.Length > 0)
						{
							Debug.WriteLine($"STREAMER BANDWIDTH LIST:\r\n{bwDbg.ToString()}", "~INF~");
						}
					}
					catch (Exception e)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, e, null);
					}
				}));
			}
			catch (InvalidOperationException invalidOp)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, invalidOp, null);
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,  MTErrorObj.Actions.Log, null, null, e, null);
			}


		}

		/// <summary>
		/// Symbol-list and status changes trigger a rebuild only while the grid is running and
		/// unpaused.
		/// </summary>
		private void streamer_SymbolListChanged(object sender, EventArgs e)
		{
			if (Stopped || Paused)
				return;

			this.Populate();
		}

		private void streamer_StatusChanged(object sender, Streamer.Streamer.StatusChangedEventArgs e)
		{
			if (Stopped || Paused)
				return;

			this.Populate();
		}

		/// <summary>
		/// Unlike the other streamer handlers, this one does not check Paused, so fault balloons
		/// are raised while the grid is hidden. The Populate it posts at the end returns early
		/// unless the grid is started and laid out.
		/// </summary>
		private void streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
		{
			if (Stopped)
				return;
	
			Streamer.Streamer streamer = sender as Streamer.Streamer;
			if (streamer == null)
				return;

			//notify user when a streamer is faulted, add balloon
			if (e.NewState == StreamerStates.Faulted || e.NewState == StreamerStates.LoginFailed)
			{
				// Only a move into a failed state from another state counts; going from Faulted to
				// LoginFailed, or back, raises no second balloon.
				if (e.OldState != StreamerStates.Faulted && e.OldState != StreamerStates.LoginFailed)
				{
					// A quote streamer with no subscriptions fails without a balloon. Non-quote
					// streamers notify whatever their subscription count is.
					if (streamer.ForQuotes == false || streamer.GetSubCount(default(StreamerSymbolSubType)) > 0)
					{
					DateTime faultShownAt = DateTime.MinValue;
					// A balloon is shown at most once an hour for each instance: a fault 30
					// minutes after the last balloon is skipped, and one 65 minutes after is
					// shown. The old entry is removed so that AddIfNotExists below can succeed.
					if (shownFaults.TryGetValue(((IStreamer)sender).InstanceID, out faultShownAt) == false || faultShownAt.AddHours(1) < DateTime.UtcNow)
					{
						shownFaults.Remove(((IStreamer)sender).InstanceID);
						// After a one-second delay the callback reads the state again and drops
						// the balloon if the streamer has already left the failed states.
						MTDelayedAction.DelayedAction(1000, (Action)(() =>
						{
							if (streamer.State != StreamerStates.LoginFailed && streamer.State != StreamerStates.Faulted)
							return;

							// AddIfNotExists also stops two queued callbacks for the same instance
							// from both showing a balloon.
							if (shownFaults.AddIfNotExists(((IStreamer)sender).InstanceID, DateTime.UtcNow) == false)
								return;

							string e2Str = null;
							switch (streamer.State)
							{
								case StreamerStates.LoginFailed: e2Str = "Login Failed"; break;
								case StreamerStates.Faulted: e2Str = "Faulted"; break;
							}
							string additionalInfo = null;
							// The message names the impact by role, checked in order: sharing,
							// then trading, otherwise market data.
							if (streamer.ForShare)
								additionalInfo = "Sharing will not function";
							else if (streamer.ForTrading)
								additionalInfo = "Trading transactions and market data will not function";
							else
								additionalInfo = "Market Data will not update";

							// The key combines the streamer ID and the trading flag. An older
							// balloon with the same key is removed before the new one is added.
							string eventKey = string.Format("FAIL:{0}:{1}", streamer.StreamerID, streamer.ForTrading);
							TBNotifyEventGeneral tbNotify = new TBNotifyEventGeneral()
								{
									NotifyTitle = streamer.Name + " Problem Notification",
									NotifyContent = streamer.Name + " " + e2Str + ".  " + additionalInfo,
									DelayStaying = 8000,
									DelayHiding = 600,
									Payload = eventKey,
								};
							// When the balloon closes, its key is read back from Payload and
							// removed from StreamerNotifyEvents.
							tbNotify.Closed += (s, args) =>
							{
								StreamerNotifyEvents.Remove((string)(s as TBNotifyEventGeneral).Payload);
							};
							tbNotify.UserAction += (s, args) =>
							{
								// Clicking the title or the body opens the dashboard on the
								// Sources tab.
								switch (args.Action)
								{
									case "ContentClick":
									case "TitleClick":
										MTSettings.CurrentApp.ShowDashboard(DashboardTab.Sources);
										break;
								}
							};
							StreamerNotifyEvents.Remove(eventKey);
								MTSettings.CurrentApp.NotifyManager.RemoveEvent(eventKey);

							if (MTSettings.CurrentApp.NotifyManager.AddEvent(tbNotify))
								StreamerNotifyEvents[streamer.StreamerID] = tbNotify.ID;
					}), "StreamerListGrid.streamer_StateChanged - notify of faulted state");
					}
				}
				}
			}
			else
			{
				//the streamer was manually logged back in.
				if (e.NewState == StreamerStates.LoggedIn || e.NewState == StreamerStates.Streaming)
					shownFaults.Remove(((IStreamer)sender).InstanceID);
				// Once the streamer leaves the failed states, any notification recorded for it is
				// removed.
				if (StreamerNotifyEvents.ContainsKey(streamer.StreamerID))
				{
					MTSettings.CurrentApp.NotifyManager.RemoveEvent(streamer.StreamerID);
				}
			}

			// The rebuild is posted in every case, even while paused; Populate's own checks decide
			// whether it goes ahead.
			UIPost(new SendOrPostCallback(arg => 
			{
				this.Populate();
			}));
		}
		/// <summary>
		/// Added streamers are hooked so their changes refresh the grid. Each handler is removed
		/// before it is added, so a streamer reported twice is not hooked twice. Removed streamers
		/// need no unhooking here, and the rebuild drops their rows.
		/// </summary>
		private void StreamSys_StreamersChanged(object sender, ValueChangedEventArgs<long> e)
		{
			if (Stopped)
				return; 

			switch (e.ChangeType)
			{
				case ValueChangeType.Added:		//either way, try to update or add to events
					Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(e.ChangedValue, "StreamSys_StreamersChanged");
					if (streamer != null)
					{
						streamer.StateChanged -= new Streamer.Streamer.StateChangedHandler(streamer_StateChanged);
						streamer.StateChanged += new Streamer.Streamer.StateChangedHandler(streamer_StateChanged);

						streamer.StatusChanged -= new Streamer.Streamer.StatusChangedHandler(streamer_StatusChanged);
						streamer.StatusChanged += new Streamer.Streamer.StatusChangedHandler(streamer_StatusChanged);

						streamer.SymbolListChanged -= new SymbolListChangedHandler(streamer_SymbolListChanged);
						streamer.SymbolListChanged += new SymbolListChangedHandler(streamer_SymbolListChanged);
					}
					break;
				case ValueChangeType.Removed:		//don't bother
					break;
			}
	
			if (Paused == false)
				Populate();
	
		}

		/// <summary>
		/// Backfill activity changes the active counts shown as "active/total", so it triggers a
		/// rebuild while the grid is running and unpaused.
		/// </summary>
		private void BackfillManager_BackfillActive(object sender, BackfillActiveEventArgs e)
		{
			if (Stopped || Paused)
				return;

			this.Populate();
		}
	#endregion Notification handlers Global/Node/Query events


	#region Drag and Drop
		/// <summary>
		/// The drag-drop manager sees the press first. If the click lands outside the current
		/// selection, the current row moves to the clicked row, so the context menu, which reads
		/// the selection, acts on that row.
		/// </summary>
		protected override void OnBeforeMouseDown(C1.Win.C1FlexGrid.BeforeMouseDownEventArgs e)
		{
			base.OnBeforeMouseDown (e);

			try
			{
				// the whole DragDropManager takes care of what columns are elligible for drag and dropping, leave all else to the base control.
				DDManager.OnGridBeforeMouseDown(this, e);

				int gridRow = this.HitTest(e.X, e.Y).Row;
				if (this.Selection.IsValid == false || gridRow < this.Selection.TopRow || gridRow > this.Selection.BottomRow)
				{
					BeginUpdate();
					Point pt = this.ScrollPosition;
					this.Row = gridRow;
					// Setting Row can scroll the grid; restoring the saved position keeps the view
					// still.
					this.ScrollPosition = pt;
					EndUpdate();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Each drag and mouse override runs the base behaviour first and then hands the event to
		/// DDManager.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter (e);
			DDManager.OnGridDragEnter (this, e);
		}
		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave (e);
			DDManager.OnGridDragLeave (this, e);
		}
		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver (e);
			DDManager.OnDragOver (this, e);
		}
		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop (e);
			DDManager.OnGridDragDrop(this, e, null);
		}
		protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
		{
			base.OnGiveFeedback (e);
			DDManager.OnGiveFeedback (this, e);
		}
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			DDManager.OnGridMouseEnter (this, e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			DDManager.OnGridMouseMove (this, e, null);
		}
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			if (DesignTimeHelper.IsInDesignMode)
				return;

			// The drag-drop manager is given the containing form again whenever the control is
			// re-parented.
			DDManager.ParentForm = this.FindForm();
		}
	#endregion Drag and Drop

	#region Adjust Cell Appearance
		/// <summary>
		/// With full-row highlighting on, the State cell of each selected row is drawn with the LED
		/// style computed from the streamer's current state and subscription count. Every other
		/// cell, and every cell when highlighting is off, is drawn normally.
		/// </summary>
		protected override void OnOwnerDrawCell(OwnerDrawCellEventArgs e)
		{
			if (e.Measuring==false && this.HighlightFullRow)
			{
				if (e.Col == colStateID && (e.Row >= this.Rows.Fixed && e.Row < this.Rows.Count && this.Selection.IsValid && this.Selection.Contains(e.Row, this.Selection.c1)))
				{
					Streamer.Streamer streamer = Rows[e.Row].UserData as Streamer.Streamer;

					if (streamer != null)
					{
						bool hasSubs = false;
						// Subscription counts are gathered only for Streaming, the one state whose
						// colour depends on them.
						if (streamer.State == StreamerStates.Streaming)
							{
								CountRec rc = GetRowStreamerSubCount(streamer);
		
								hasSubs = rc.Total > 0;
							}
						e.Style = GetStateStyle(streamer.State, hasSubs);
					}
				}

				e.DrawCell();
			}
			else
				e.DrawCell();
		}
	#endregion Adjust Cell Appearance
	#region Delegate Invocation and SynchronizationContext Logic
		/// <summary>
		/// Queues code on the context captured in Init and returns at once; nothing is queued once
		/// the control is disposed. This overload casts the delegate to SendOrPostCallback.
		/// </summary>
		public void UIPost(Delegate code, object state = null)
		{
			if (IsDisposed)
				return;
			
			try
			{
				SyncContext.Post((SendOrPostCallback)(object)code, state);
			}
			catch (InvalidAsynchronousStateException ex)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, ex, code.ToString()));
			}
		}
		/// <summary>
		/// The callback overload used throughout this class. InvalidOperationException and
		/// InvalidAsynchronousStateException raised while posting are logged at low severity
		/// instead of thrown.
		/// </summary>
		public void UIPost(SendOrPostCallback code, object state = null)
		{
			if (IsDisposed)
				return;
			
			try
			{
				SyncContext.Post(code, state);
			}
			catch (Exception ex) when (ex is InvalidOperationException ||
				   ex is InvalidAsynchronousStateException)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, MiscUtil.StackTrace, ex, code.ToString()));
			}
		}
		/// <summary>
		/// Runs code on the captured context and blocks the caller until it finishes.
		/// </summary>
		public void UISend(Delegate code, object state = null)
		{
			if (IsDisposed)
				return;
			
			try
			{
				SyncContext.Send((SendOrPostCallback)(object)code, state);
			}
			catch (InvalidAsynchronousStateException ex)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, ex, code.ToString()));
			}
		}
		public void UISend(SendOrPostCallback code, object state = null)
		{
			if (IsDisposed)
				return;
			
			try
			{
				SyncContext.Send(code, state);
			}
			catch (InvalidAsynchronousStateException ex)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, ex, code.ToString()));
			}
		}
	#endregion Delegate Invocation and SynchronizationContext Logic

	#region public Delegate Invocation and SynchronizationContext Properties
		/// <summary>
		/// Context captured in Init; it stays null if Init returned early in design mode.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SynchronizationContext SyncContext 
		{
			get
			{
				return _syncContext;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TaskScheduler UITaskScheduler
		{
			get
			{
				return _uiTaskScheduler;
			}
		}
	#endregion Delegate Invocation and SynchronizationContext Properties
	}
}
