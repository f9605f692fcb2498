/*
 * Hosts a grid and trade display for quote data, with a ribbon for choosing the data source, the
 * alert sounds and the text size, and a status LED on the start toggle. The constructor builds the
 * controls, possibly under a shared lock, then wires the settings, ribbon, grid and drag-drop
 * events and the LED helpers. Setting StreamerID drops any old subscription and looks up and
 * subscribes to the new streamer. QuotesActive turns the stream subscription on or off once the
 * window is loaded. Sorting runs on the UI thread under the grid's cell-update lock, and column
 * captions are picked to fit each column's width.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1Command;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Streamer;
using PRIRONOR.RScriptBase;
using PRIRONOR.Threaded;
using System.Diagnostics;
using PRIRONOR.ChartPattern;
using System.Linq;
using System.ComponentModel;
using System.Threading;

namespace PRIRONOR.ChartPattern
{
	public partial class IQXPWindow : MTContentWindow, ISharableObject
	{
		/// <summary>
		/// Passes a null layout to the main constructor, so all the setup there runs here too.
		/// </summary>
		public IQXPWindow()
			: this(null)
		{
		}
		private const long SOUND_EXPIRE_TTL = 3000L;
		/// <summary>
		/// Filled from MTSettings at the end of the constructor; PopulateSounds lists the .mp3
		/// files in this folder.
		/// </summary>
		private string IQXPSoundPath = null;
		/// <summary>
		/// Set in PopulateSounds' finally block, so it becomes true even when the sound folder is
		/// missing or the listing fails.
		/// </summary>
		private bool FullyLoaded = false;
		private IQXPInfo LastSymbolInfo;

		private Color BackTop;
		private Color BackBot;

		/// <summary>
		/// Flags telling the sharing code which formats GetShareImage and GetShareText can supply.
		/// </summary>
		public ShareFlags SupportedSharing { get; } = ShareFlags.Text | ShareFlags.Image | ShareFlags.TextDelimiter | ShareFlags.TextHeaders;


		private ColumnView _currentView;

		MTDelayedAction _delayedActionPopulate;
		/// <summary>
		/// Both delayed actions get their sync context from GetSyncContext in the constructor.
		/// </summary>
		private MTDelayedAction DelayedScreenUpdate = new MTDelayedAction(2, "IQXP DelayedScreenUpdate");
		private MTDelayedAction DelayedTableUpdate = new MTDelayedAction(350, "IQXP DelayedTableUpdate");


		/// <summary>
		/// Keyed by string; the keys and values are not touched in this part of the class.
		/// </summary>
		private TDictionary<string, IQXPRec> Symbols = new TDictionary<string, IQXPRec>();
		private string LastSymbol = "";
		private IQXPColorSet ColorSet = new IQXPColorSet();

		PRIRONOR.Streamer.Streamer CurrentStreamer = null;

		private string _streamerID = null;

		private bool _quotesActive = false;
		private const int LINK_DELAY = 300;
	

		C1SuperTooltip _DescToolTip;

		private Bitmap MainBMP;
		int knt = 0;

		Point LastCursorPos;
		Point LastMousePos;

		/// <summary>
		/// Gate for LEDUpdater_LEDChanged: only the change that raises it from 0 to 1 posts a UI
		/// update, and it goes back to 0 once that update has run or failed to post.
		/// </summary>
		long LEDUpdaterCount = 0;
		/// <summary>
		/// Set and cleared by Ribbon_RibbonEvent while a menu of the minimized ribbon is open.
		/// </summary>
		bool pauseLED = false;

		int colOn = 0;
		int colSym = 0;
		int colVol = 0;
		int colBids = 0;
		int colAsks = 0;
		int colMid = 0;
		int colTot = 0;

		bool _populateNeedsFull = false;

		string SelectedPortID = "";
		private List<String> portIDs = new List<string>();
		private int LogLastCount = 0;
		private Int64 LogLastUpdatedTicks = 0;
		private List<MTSymbol> subSymbolList = null;

		private DateTime BidLastDT = new DateTime();
		private DateTime AskLastDT = new DateTime();
		private DateTime MidLastDT = new DateTime();
		private DateTime SoundLastDT = new DateTime();
		private DateTime LastQuoteChanged = new DateTime();
		private int SoundDelay = 10;

		bool InMouseDown = false;

		private PRIRONOR.RegWin.MTThemedContextMenu _columnMenu = null;
		private bool IgnoreCMBChange = true;

		private StatusLED StreamerLED = null;
		private LEDStreamerUpdater LEDUpdater = null;

		public int SoundVolume = 1000;
		/// <summary>
		/// The bid and ask sounds are on by default and the mid sound is off.
		/// </summary>
		public Boolean PlaySoundBid = true, PlaySoundAsk = true, PlaySoundMid = false;
		/// <summary>
		/// PopulateSounds writes these names into the three sound combo boxes after filling their
		/// lists.
		/// </summary>
		public string sSoundBid = "--DefaultBid", sSoundAsk = "--DefaultAsk", sSoundMid;

		PRIRONOR.Util.TimeConverter TimeConvert = null;
		int? TimeConvertIndex = null;

		Column colDefSort = null;

		long StreamSubID = 0L;

		protected MTColumns allColumns = new MTColumns(MTColumnListType.IQXP);
		protected MTDragDropManager DDManager = null;

		Cursor defaultCursor = null;
		bool showingLinkCursor = false;

		public Column colSymbol = null;

		int MouseDownRow = -1;

		System.Threading.Timer LinkTimer = null;

		protected bool IgnoreCMBSiteChange = true;
		long oldestProcessedLog = 0;

		string _AddLogLastSymbol = null;

		private bool NeedToRedrawMainBMP = true;
		private bool NewBMP = true;
		private string MaxSymString = "AAAAA";
		/// <summary>
		/// Thirteen figure spaces (U+2007), each as wide as a digit.
		/// </summary>
		private string DigitSpace = "\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007\u2007";
		private string LastHint = null;
		private MTDelayedAction DelayedMouseMove = new MTDelayedAction(100, "IQXP MOuseMove");
		private bool ColorHostUp = false;
		int HostIndex = -1;

		private System.ComponentModel.IContainer components = null;

		private C1.Win.C1Ribbon.RibbonTab ribbonTabMain;
		private C1.Win.C1Command.C1DockingTab Tabs;
		private C1.Win.C1Command.C1DockingTabPage pageTradeDisplay;
		private System.Windows.Forms.Panel panDisp;
		private C1.Win.C1Command.C1DockingTabPage pageSymbolList;
		private System.Windows.Forms.Panel panSymbols;
		private BaseGrid Grid;
		private C1.Win.C1Input.C1Label labNoSymbols;
		private System.Windows.Forms.Panel panelEditSymbols;
		private C1.Win.C1Input.C1Button btSetSelected;
		private C1.Win.C1Input.C1Label labSelected;
		private System.Windows.Forms.Panel panSelected;
		private C1.Win.C1Input.C1Button btClear;
		private C1.Win.C1Input.C1Button btDel;
		private C1.Win.C1Input.C1Button btOff;
		private C1.Win.C1Input.C1Button btOn;
		private PRIRONOR.Util.MTNumericUpDown numVol;
		private C1.Win.C1Input.C1Label labVol;
		private System.Windows.Forms.Panel panSyms;
		private C1.Win.C1Input.C1TextBox txtAdHoc;
		private C1.Win.C1Input.C1Button btAddHoc;
		private C1.Win.C1Input.C1Label labSoundSep;
		private System.Windows.Forms.Panel panPort;
		private C1.Win.C1Input.C1Label labAdHoc;
		private System.Windows.Forms.PictureBox picHelp;
		private IQXPPanel panLast;
		private C1.Win.C1Ribbon.RibbonGroup ribbonGroup3;
		private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar2;
		private C1.Win.C1Ribbon.RibbonToggleButton ribToggleStart;
		private C1.Win.C1Ribbon.RibbonComboBox ribCmbSource;
		private C1.Win.C1Ribbon.RibbonButton ribBtFontGrow;
		private C1.Win.C1Ribbon.RibbonButton ribBtFontShrink;
		private C1.Win.C1Ribbon.RibbonGroup ribGroupFont;
		private C1.Win.C1Ribbon.RibbonGroup ribbonGroup1;
		private C1.Win.C1Ribbon.RibbonComboBox rbSoundMid;
		private C1.Win.C1Ribbon.RibbonComboBox rbSoundBid;
		private C1.Win.C1Ribbon.RibbonComboBox rbSoundAsk;
		private C1.Win.C1Ribbon.RibbonCheckBox rbCheckBid;
		private C1.Win.C1Ribbon.RibbonCheckBox rbCheckAsk;
		private C1.Win.C1Ribbon.RibbonCheckBox rbCheckMid;
		private MacSlideBar.MACTrackBar barVolume;
		private C1.Win.C1Input.C1Label labSound;
		private C1.Win.C1Ribbon.RibbonButton rbPlayMid;
		private C1.Win.C1Ribbon.RibbonButton rbPlayBid;
		private C1.Win.C1Ribbon.RibbonButton rbPlayAsk;
		private C1.Win.C1Input.C1Button btTicks;
		private PRIRONOR.Util.MTNumericUpDown numSoundDelay;
		private C1.Win.C1Input.C1Label labSoundDelay;
		private PRIRONOR.RegWin.C1VisualRadioButton rbVolume;
		private PRIRONOR.RegWin.C1VisualRadioButton rbAmount;
		private System.Windows.Forms.Label labDollar;

		/// <summary>
		/// Passed through Grid.FontSizeChange in SetColorScheme, so the font change carries over to
		/// a new color scheme.
		/// </summary>
		private float FontSizeIncrease
		{
			get;
			set;
		}

		#region Lifecycle

		/// <summary>
		/// Builds the window for a layout. When the designer is running, it stops right after the
		/// controls are built, before any runtime events are wired.
		/// </summary>
		public IQXPWindow(MTLayoutBase _layout)
			: base(_layout)
		{
			// Registers this instance as the current IQXP window in the global settings.
			MTSettings.CurrentIQXPWindow = this;

			// Initializing the window

			CanBeLocked = true;

			// The flag is read once, so Monitor.Exit in the finally block pairs with the Enter
			// even if the setting changes while the controls are built.
			bool useC1Lock = MTManagedWindow.UseC1Lock;
			if (useC1Lock)
				Monitor.Enter(MTManagedWindow.C1Lock);
			try
			{
				// InitializeComponent and the tree style run inside the optional lock and are
				// released by the finally block on every path.
				InitializeComponent();
				try
				{
					Grid.Tree.Style = TreeStyleFlags.Complete;
				}
				catch (Exception ex)
				{
					// If setting the tree style fails, it waits 20 ms and tries once more. A
					// second failure is only logged as a warning, so the window still opens.
					try
					{
						System.Threading.Thread.Sleep(20);
						Grid.Tree.Style = TreeStyleFlags.Complete;
					}
					catch (Exception e)
					{
						//don't be fatal, it is just the symbols
						MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
					}
				}
			}
			finally
			{
				if (useC1Lock)
					Monitor.Exit(MTManagedWindow.C1Lock);
			}
			// in case there is a design issue
			if(DesignTimeHelper.IsInDesignMode)
			{
				return;
			}

			// The default cursor is kept and tagged so it can be told apart from the link cursor
			// used by showingLinkCursor.
			defaultCursor = Cursor;
			defaultCursor.Tag = "DEFAULT";

			OnTop = true;
			this.Ribbon.Minimized = true;
			this.MTShowInTaskbar = MTSettings.SeparateIconForTradingWindowsGET;
			this.IsPrimaryFocus = false;
			Grid.FocusRect = FocusRectEnum.None;
			Grid.AllowSorting = AllowSortingEnum.None;

			TimeConvert = PRIRONOR.Util.TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			// The time converter is built for the display time zone set now; the
			// DisplayTimeZoneIDChanged handler below responds when that setting changes.
			MTSettings.DisplayTimeZoneIDChanged += new PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
			MTSettings.GridSettingsChanged += new PropertyChangedEventHandler(MTSettings_GridSettingsChanged);
			MTSettings.TypeFormatChanged += new PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
			MTSettings.AppCultureChanged += new PropertyChangedEventHandler(MTSettings_AppCultureChanged);
			MTSettings.WindowManagementChanged += new PropertyChangedEventHandler(MTSettings_WindowManagementChanged);

			MTSettings.Portfolios.ValueChanged += new ValueChangedEventHandler<string>(Portfolios_ValueChanged);

			StreamerIDChanged += new EventHandler(Window_StreamerIDChanged);
			QuotesActiveChanged += new EventHandler(Window_QuotesActiveChanged);
			Ribbon.RibbonEvent += new RibbonEventHandler(Ribbon_RibbonEvent);

			//setup drag drop manager
			DDManager = new MTDragDropManager(this)
			{
				PermittedDropTypes = new string[] { "PRIRONOR.QuoteGridColumn" },
				AllowRowDragging = false,
				AllowColDragging = true,
				MaxDragColumn = 0,
				UseTrashCanColumns = true
			};
			// Grid input, drag and sort events are routed to this window's handlers. The drag-drop
			// manager above accepts only quote-grid column drops and allows column dragging but
			// not row dragging.
			Grid.BeforeMouseDown += new BeforeMouseDownEventHandler(Grid_BeforeMouseDown);
			Grid.BeforeSelChange += new RangeEventHandler(Grid_BeforeSelChange);
			Grid.DragDrop += new DragEventHandler(Grid_DragDrop);
			Grid.DragEnter += new DragEventHandler(Grid_DragEnter);
			Grid.DragOver += new DragEventHandler(Grid_DragOver);
			Grid.DragLeave += new EventHandler(Grid_DragLeave);
			Grid.GiveFeedback += new GiveFeedbackEventHandler(Grid_GiveFeedback);
			Grid.MouseEnter += new EventHandler(Grid_MouseEnter);
			Grid.MouseMove += new MouseEventHandler(Grid_MouseMove);
			Grid.MouseUp += new MouseEventHandler(Grid_MouseUp);
			Grid.MouseLeave += new EventHandler(Grid_MouseLeave);
			Grid.AfterResizeColumn += new RowColEventHandler(Grid_AfterResizeColumn);

			Grid.AfterSort += new SortColEventHandler(Grid_AfterSort);
			Grid.BeforeSort += new SortColEventHandler(Grid_BeforeSort);
			
			Grid.MouseClick += new MouseEventHandler(Grid_MouseClick);
			Grid.Resize += new EventHandler(Grid_Resize);
			Grid.KeyDown += new KeyEventHandler(Grid_KeyDown);

			Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;

			DefaultMenuAction = MTShortcuts.Action.Global_IntradayChart;

			// The LED helpers must exist before LEDUpdater_LEDChanged can draw StreamerLED images.
			SetupLED();

			// Gives both delayed actions the window's sync context, so the work they queue can run
			// on the UI context.
			DelayedScreenUpdate.GetSyncContext = GetSyncContext;
			DelayedTableUpdate.GetSyncContext = GetSyncContext;

			IQXPSoundPath = MTSettings.IQXPSoundPath;
		}

		#region LED

		/// <summary>
		/// The updater's level count is copied from the LED, so each fade level it reports has a
		/// matching image in StreamerLED.GetImage.
		/// </summary>
		private void SetupLED()
		{
			StreamerLED = new StatusLED()
			{
				CanvasSize = 16,
				ImageSize = 13
			};
			LEDUpdater = new LEDStreamerUpdater()
			{
				NumLevels = this.StreamerLED.NumLevels
			};
		}

		#endregion LED

		#region Sounds

		/// <summary>
		/// Fills the bid, ask and mid sound combo boxes with the base names of the .mp3 files in
		/// IQXPSoundPath, with "---NONE---" at the top, then shows the saved choices. The unused
		/// parameter lets it serve as a callback. If the folder is missing it returns early, but
		/// the finally block still sets FullyLoaded and clears LastSymbol.
		/// </summary>
		private void PopulateSounds(object dummy = null)
		{
			try
			{
				string SoundDir = IQXPSoundPath;

				if (!Directory.Exists(SoundDir))
				{
					return;
				}
				// The first sort orders full paths; the list is sorted again below once the paths
				// are cut down to names.
				List<String> Files = Directory.GetFiles(SoundDir, "*.mp3").ToList();
				Files.Sort();
				for (int i = 0; i < Files.Count; i++)
				{
					// The path is cut after the last backslash and at the first dot, so
					// ".../s/bell.long.mp3" becomes "bell".
					int j = Files[i].LastIndexOf(Path.DirectorySeparatorChar);
					Files[i] = Files[i].Substring(j + 1);
					j = Files[i].IndexOf('.');
					Files[i] = Files[i].Substring(0, j);
				}
				// Ordinal comparison sorts by character code, so "Zip" comes before "bell".
				Files.Sort(new Comparison<string>((a, b) => string.CompareOrdinal(a, b)));

				// Inserted after sorting so the no-sound entry always stays first.
				Files.Insert(0, "---NONE---");

				foreach (string sfi in Files)
				{
					rbSoundBid.Items.Add(sfi);
					rbSoundAsk.Items.Add(sfi);
					rbSoundMid.Items.Add(sfi);
				}
				rbSoundBid.Text = sSoundBid;
				rbSoundAsk.Text = sSoundAsk;
				rbSoundMid.Text = sSoundMid;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
			}
			finally
			{
				FullyLoaded = true;
				LastSymbol = "";
			}
		}

		#endregion

		#region Sources DropDown

		/// <summary>
		/// Rebuilds the source combo from the Level II sites, with pinned sites first and each
		/// group ordered by name, then reselects the current StreamerID. Errors are shown to the
		/// user, not only logged.
		/// </summary>
		private void PopulateSources(object dummy = null)
		{
			var previousSiteId = StreamerID;
			int indexNew = -1;
			int i = 0;

			try
			{
				var siteList = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.BaseType_LevelII);
				var siteSettings = MTSettings.Sites.Values.ToList();
				// Sort key: true for a site whose settings entry has the same NodeID and Pinned
				// set; descending puts those first.
				var pinnedListsWithFiltering = siteList
					.OrderByDescending(site => siteSettings.Exists(X => X.NodeID == site.ID && X.Pinned))
					.ThenBy(site => site.Name).ToList();

				ribCmbSource.Items.Clear();
				string previousItemName = null;
				if (pinnedListsWithFiltering != null && pinnedListsWithFiltering.Count > 0)
				{
					previousItemName = pinnedListsWithFiltering[0].Name;
				}
				foreach (SiteSettingsGeneric siteItem in pinnedListsWithFiltering)
				{
					// A separator goes in when a name sorts before the one above it, which can
					// only happen where the unpinned group starts. Example: pinned "Zeta" then
					// unpinned "Alpha" gets a separator, but pinned "Alpha" then unpinned "Beta"
					// does not.
					if (previousItemName != null && siteItem.Name.CompareTo(previousItemName) < 0)
					{
						i = ribCmbSource.Items.Add(new RibbonLabel("---------------------------------"));
					}
					previousItemName = siteItem.Name;

					RibbonButton item = new RibbonButton()
					{
						Name = siteItem.ID,
						Text = siteItem.Name,
						Tag = siteItem,
					};
					i = ribCmbSource.Items.Add(item);
					if (siteItem.ID == previousSiteId)
					{
						indexNew = i;
					}
				}
				// If the previous source is no longer listed, the combo text is cleared and
				// StreamerID is left as it was.
				if (indexNew >= 0)
				{
					ribCmbSource.SelectedIndex = indexNew;
				}
				else
					ribCmbSource.Text = null;
				// Separator labels count as items, so they can make the grip handle appear.
				ribCmbSource.GripHandleVisible = ribCmbSource.Items.Count > ribCmbSource.MaxDropDownItems;
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
			}
		}

		#endregion

		public override bool AllowPrint => true;

		public override string PrintPreviewType
		{
			get
			{
				return "IQXP";
			}
		}

		public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, CancellationToken cancelToken)
		{
			string name = "IQXP";
			// Prints through the shared log-window renderer, using this grid and its column set.
			return MTPrintPreview.RenderLogWindow(this, name, Grid, allColumns, printDoc, 8.0F, progressWin, cancelToken);
		}

		#region ISharableObject Members

		public Image GetShareImage(ShareAction shareParams)
		{
			// Image marks are left out when the share request asks for that; otherwise the
			// settings' mark is placed outside the upper-right corner.
			return GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark,
				MTMarkLocation.Outside_UpperRight);
		}

		public string GetShareText(ShareAction shareParams)
		{
			// Delimiter use and headers follow the share request's flags.
			return Grid.CopyText(shareParams.TextDelimiter, shareParams.Flags.HasFlag(ShareFlags.TextDelimiter), shareParams.IsSetTextHeaders);
		}

		public string ShareFileBaseName
		{
			get { return "IQXP"; }
		}

		public string ShareContentIdentifier
		{
			get { return StrSymbol; }
		}

		public string ShareCaptionText
		{
			get { return SafeText; }
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Setting a new ID cancels the old subscription and resets CurrentStreamer and StreamSubID
		/// before anything else. It returns early if the ID is blank, the site does not exist or no
		/// streamer is found. The quote stream itself starts only if QuotesActive is already true.
		/// </summary>
		public string StreamerID
		{
			get
			{
				return _streamerID;
			}
			set
			{
				// Updated on every assignment, even when the ID is unchanged.
				LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);

				if (_streamerID != value)
				{
					try
					{
						if (MTLogging.Level(10)) Trace.WriteLine(string.Format("IQXPWindow.StreamerID SET - Changing from {0} to {1}", _streamerID, value));

						//always have to first unsubsribe and subscribe to current one
						StreamUnsubscribe();
						CurrentStreamer = null;
						StreamSubID = 0L;

						_streamerID = value;
						if (String.IsNullOrWhiteSpace(_streamerID))
						{
							return;
						}
						if (!Program.CurrentApp.SiteExists(_streamerID))
						{
							return;
						}
						CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false,"LevelII", false);

						if (CurrentStreamer == null)
						{
							return;
						}
						// Subscribes to the streamer with the argument 10L and keeps the returned
						// ID in StreamSubID.
						StreamSubID = CurrentStreamer.Subscribe(10L);
						if (QuotesActive)
						{
							StreamSubscribe();
						}
					}
					finally
					{
						// In a finally block, so StreamerIDChanged fires after every real change,
						// including the early returns and any exception.
						OnStreamerIDChanged(EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Only a real change does anything. Subscribing or unsubscribing happens only when the
		/// window is loaded and no layout reload is running, but QuotesActiveChanged fires in every
		/// case.
		/// </summary>
		private bool QuotesActive
		{
			get
			{
				return _quotesActive;
			}
			set
			{
				if (_quotesActive != value)
				{
					_quotesActive = value;

					if (IsLoaded && !MTSettings.CurrentApp.InLayoutReload)
					{
						if (value)
						{
							StreamSubscribe();
						}
						else
						{
							StreamUnsubscribe();
						}
					}

					OnQuotesActiveChanged(EventArgs.Empty);
				}
			}
		}

		#endregion

		#region QuotesActive Changed

		public event EventHandler QuotesActiveChanged;

		protected virtual void OnQuotesActiveChanged(EventArgs e)
		{
			// The handler is copied first, so a concurrent unsubscribe between the null check and
			// the call cannot make the call fail.
			EventHandler handler = QuotesActiveChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion

		#region StreamerID

		public event EventHandler StreamerIDChanged;

		protected virtual void OnStreamerIDChanged(EventArgs e)
		{
			EventHandler handler = StreamerIDChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion

		#region LED Updater

		/// <summary>
		/// Posts at most one pending LED image update to the UI thread, however often the updater
		/// fires.
		/// </summary>
		private void LEDUpdater_LEDChanged(object sender, LEDChangedEventArgs e)
		{
			//if this window is not ready for this update, do so
			if (!IsClosed && (IsHandleCreated && !IsDisposed) && LEDUpdater.IsLEDChangedSubscribed)
			{

				if (SyncContext != null && StreamerLED != null)
				{
					if (1L == System.Threading.Interlocked.Increment(ref LEDUpdaterCount))
					{
						// The window state is checked again inside the posted work, because the
						// window may close between posting and running. If UIPost returns false,
						// the gate is reset at once so later changes are not blocked forever.
						if (!UIPost((o) =>
						{
							try
							{
								if (!IsClosed && (IsHandleCreated && !IsDisposed) && LEDUpdater.IsLEDChangedSubscribed)
								{
									if (ribToggleStart == null)
									{
										return;
									}
									Image newImage = StreamerLED.GetImage(LEDUpdater.CurrentLEDType, LEDUpdater.LEDFadeLevel);
									// The image is skipped only when the LED is paused, the window
									// is themed and UpdateLEDForThemed is off.
									if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
										ribToggleStart.SmallImage = newImage;
								}
							}
							finally
							{
								System.Threading.Interlocked.Exchange(ref (LEDUpdaterCount), (Int64)0L);
							}
						}, null, MTErrorObj.Actions.None))
							System.Threading.Interlocked.Exchange(ref (LEDUpdaterCount), (Int64)0L);
					}
				}
			}
		}
		#endregion LED Updater

		#region Ribbon handlers

		private void Ribbon_RibbonEvent(object sender, RibbonEventArgs e)
		{
			// A menu can only pause the LED while the ribbon is minimized and shown. In any other
			// ribbon state, the pause is cleared.
			if (RibbonMinimized && RibbonShown)
			{
				switch (e.EventType)
				{
					case RibbonEventType.MenuDropDown:
						this.pauseLED = true;
						break;
					case RibbonEventType.MenuCloseUp:
						this.pauseLED = false;
						break;
					default:
						break;
				}
			}
			else
			{
				pauseLED = false;
			}
		}

		#endregion Ribbon handlers

		#region ColorSchemes

		public void SetColorScheme(string colorSchemeID)
		{
			SetColorScheme(colorSchemeID, false);
		}

		/// <summary>
		/// Does nothing for a blank ID. The top visible row is kept across the scheme and font
		/// change. It repopulates only when the window is loaded and either Force is set or the
		/// scheme ID actually changed.
		/// </summary>
		public void SetColorScheme(string colorSchemeID, bool Force)
		{
			if (String.IsNullOrWhiteSpace(colorSchemeID))
				return;

			int oldsym = Grid.TopRow;

			string oldId = Grid.ColorSchemeID;
			Grid.SetColorScheme(colorSchemeID);
			FontSizeIncrease = Grid.FontSizeChange(FontSizeIncrease);

			Grid.TopRow = oldsym;

			if (IsLoaded && (Force || oldId != colorSchemeID))
			{
				Populate();
			}
		}
		#endregion ColorSchemes

		#region Columns

		#region CurrentView

		/// <summary>
		/// The getter creates the default view on first use. The setter ignores null, so once
		/// created the view is never null again.
		/// </summary>
		protected ColumnView CurrentView
		{
			get
			{
				if (_currentView == null)
				{
					_currentView = allColumns.SetDefaultView();
				}
				return _currentView;
			}
			// allow setting of view from a layout
			set
			{
				if (value != null)
				{
					_currentView = value;
				}
			}
		}

		/// <summary>
		/// Rebuilds the current view from the grid's non-fixed columns in their current order,
		/// saving each column's name, width, visibility, bold and highlight. The CurrentView getter
		/// runs first so that _currentView is set before it is used directly.
		/// </summary>
		public void SaveView()
		{
			if (Grid.Cols == null || Grid.Cols.Count == 0)
				return;

			CurrentView.Columns.Clear();

			for (int i = Grid.Cols.Fixed; i < Grid.Cols.Count; i++)
			{
				_currentView.Columns.Add(new ColParams(Grid.Cols[i].Name, Grid.Cols[i].Width, Grid.Cols[i].Visible)
				{
					Bold = Grid.Cols[i].IsBold(),
					Highlighted = Grid.Cols[i].IsHighlighted()
				});
			}
		}

		#endregion CurrentView

		#region SortColumn

		/// <summary>
		/// Returns the default sort column's index unless the view names a sort column that exists
		/// in the grid.
		/// </summary>
		protected int GetSortColumnIndex()
		{
			int indexSort = colDefSort.Index;

			if (!String.IsNullOrWhiteSpace(CurrentView.SortColumn))
			{
				Column col = Grid.Cols[CurrentView.SortColumn];
				if (col != null)
					indexSort = col.Index;
			}

			return indexSort;
		}

		/// <summary>
		/// Calls from other threads are sent to the UI thread with a blocking Invoke. The work
		/// holds Grid.CellUpdateLock so cell updates cannot run during the sort.
		/// </summary>
		protected void SetSortColumn(bool Conditional = false)
		{
			if (colDefSort == null || IsDisposed)
				return;
			if (InvokeRequired)
			{
				Invoke(new Action(() => { SetSortColumn(Conditional); }));
			}
			else
			{
				lock (Grid.CellUpdateLock)
				{
					try
					{
						SortFlags columnSort = SortFlags.Ascending;
						int sortedColIndex = -1;

						if (!String.IsNullOrWhiteSpace(CurrentView.SortColumn))
						{
							Column col = CurrentView == null ? null : Grid.Cols[CurrentView.SortColumn];
							if (col != null)
							{
								col.Sort = CurrentView.SortOrder;
								columnSort = CurrentView.SortOrder;
								sortedColIndex = col.Index;
							}
						}

						// only do the final setting once
						Grid.Sort(colDefSort.Sort, colDefSort.Index);
						if (sortedColIndex >= 0) CustomSort(columnSort, sortedColIndex);

						if (sortedColIndex >= 0)
						{
							// Only the Ascending and Descending bits are passed, so the header
							// shows just the direction.
							Grid.ShowSortAt(Grid.Cols[sortedColIndex].Sort & (SortFlags.Ascending | SortFlags.Descending), sortedColIndex);
						}
					}
					catch (Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "SetSortColumn");
					}
				}
			}
		}
		#endregion SortColumn

		/// <summary>
		/// Chooses the longest caption that fits the column's width, measured in the fixed-cell
		/// style font: full name, then short name, otherwise the shortest name without measuring
		/// it. Example: width 60, full name 90 wide, short name 50 wide gives the short name.
		/// Columns without a QuoteColumnManager are left unchanged.
		/// </summary>
		public void UpdateColumnText(Column col)
		{
			if (col.UserData is QuoteColumnManager)
			{
				int iLen = col.Width;
				float sLen = 0;
				QuoteColumnManager colInfo = col.UserData as QuoteColumnManager;

				Font font = Grid.Styles.Fixed.GetFont();

				sLen = colInfo.MTCol.FullName.Measure(font).Width;
				if (sLen <= iLen)
				{
					col.Caption = colInfo.MTCol.FullName;
				}
				else
				{
					sLen = colInfo.MTCol.ShortName.Measure(font).Width;
					if (sLen <= iLen)
					{
						col.Caption = colInfo.MTCol.ShortName;
					}
					else
					{
						col.Caption = colInfo.MTCol.ShortestName;
					}
				}
			}
		}
		#endregion Columns
	}
}
