/*
 * Builds the news window, which shows a symbol grid, a headline grid and an embedded WebView2
 * story pane, and sets up the shared state that the rest of the partial class uses. The
 * constructor runs the designer setup and adds the browser to the story panel. Outside the
 * designer it then configures both grids, creates four delayed actions and two thread-pool timers,
 * and sets up drag-drop managers. It also subscribes to grid, settings, ribbon and browser events.
 * The browser handlers here keep the WebView2 core wired after initialization, send pop-up
 * requests back into the same view and keep the back and forward buttons in step with navigation
 * history.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// A window that shows news headlines in grids.
	/// </summary>
	public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
	{
		#region Fields (PRIRONOR.NewsWindow)

		/// <summary>
		/// When true, a double-click on a headline is what opens it; the ribbon check box for
		/// double-click opening reflects this choice.
		/// </summary>
		bool _doubleClickToViewHeadline = true;
		bool _isNavigating;
		bool _perSymbolView = true;
		ColumnView _currentView;
		long CellToolTipTag = 0;
		ImageList _newsBulbs;
		
		
		/// <summary>
		/// Filter state is public so other windows and shared objects can read or replace it;
		/// CurrentFilterLock is the object they are expected to lock on while doing so.
		/// </summary>
		public NewsFilter CurrentFilter;
		public  MTSymbol CurrentSymbol = null;
		public object CurrentFilterLock = new object();
		
		
		public  NewsFilter LastFilter;
		
		public NewsFilterResult LastFilterResult = new NewsFilterResult();
		
		
		C1.Win.C1Ribbon.RibbonTextBox EditingBox;
		C1.Win.C1Ribbon.RibbonButton EditingButton;
		NewsWindow.NewsItemShare _shareItem = null;
		
		
		C1.Win.C1SuperTooltip.C1SuperTooltip _cellToolTip;
		/// <summary>
		/// Named timing constants. Their units depend on the code that uses them and are not fixed
		/// here.
		/// </summary>
		const int GRID_RESORT_PERIOD = 5000;
		const int LINK_DELAY = 300;
		
		/// <summary>
		/// Flags and index arrays used by the filtering and population passes. IsFilteringLock
		/// guards IsFiltering and NeedToFilterAgain, so a request that arrives mid-filter can be
		/// recorded instead of starting a second pass at once.
		/// </summary>
		bool KillFilter = false;
		string LastPopulatedSymbol = null;
		const string DASH = "-";
		object NewsItemLock = new object();
		int[] newsIndex = null;
		int newsItemCount = 0;
		Bitmap _checkedImage;
		PRIRONOR.StoredData.NewsItem LastDrawNewsItem = null; //Handle double calls
		int lastDrawRow = 0;	//Handle double calls
		
		object IsFilteringLock = new object();
		bool IsFiltering = false;
		bool NeedToFilterAgain = false;
		int[] DisplayedNewsIndex = null;
		PRIRONOR.RegWin.MTThemedContextMenu _headlineMenu = null;
		bool HeadlineGridIgnoreSelChange = false;
		PRIRONOR.RegWin.MTThemedContextMenu _columnMenu = null;
		
		string LastNavigateURL = null;
		/// <summary>
		/// DateTime.MinValue marks this TTL as never set.
		/// </summary>
		System.DateTime _keepcurrentAsReadTTL = DateTime.MinValue;
		bool InLayoutLoad = false;
		string lastCaption = null;
		System.Threading.Timer LinkTimer = null;
		System.Threading.Timer NewsBulbTimer = null;
		System.Threading.Timer NewsAgeTimer = null;
		protected MTDragDropManager DDManagerSymbols = null;
		protected MTDragDropManager DDManagerHL = null;

		/// <summary>
		/// Timestamp of the last headline row refresh, stored in UTC so comparisons do not depend
		/// on the display time zone.
		/// </summary>
		DateTime lastRowUpdate = DateTime.UtcNow;
		/// <summary>
		/// Converts times to the user's chosen display zone. It is rebuilt from
		/// MTSettings.DisplayTimeZoneID when that setting changes.
		/// </summary>
		TimeConverter TimeConvert = null;
		int? TimeConvertIndex = null;
		C1.Win.C1FlexGrid.Column colSymbol = null;
		C1.Win.C1FlexGrid.Column colDefSort = null;
		readonly char[] noSignChars = new char[] { '+', '-', ' ' };
		bool showingLinkCursor = false;
		Cursor defaultCursor = null;
		bool InMouseDown = false;
		C1.Win.C1FlexGrid.Column colHeadlineRead = null;
		/// <summary>
		/// Cell styles for headlines of different ages. They are public so theming and drawing code
		/// outside this class can reach them.
		/// </summary>
		public C1.Win.C1FlexGrid.CellStyle ageStyleHot = null;
		public C1.Win.C1FlexGrid.CellStyle ageStyleNow = null;
		public C1.Win.C1FlexGrid.CellStyle ageStyleRecent = null;
		public C1.Win.C1FlexGrid.CellStyle ageStyleOther = null;
		/// <summary>
		/// Each MTDelayedAction runs its work later on the window's sync context, so bursts of
		/// requests are absorbed by the delayed action instead of hitting the grids one at a time.
		/// </summary>
		PRIRONOR.Shared.MTDelayedAction DelayedActionNewsBulbUpdate = null;
		PRIRONOR.Shared.MTDelayedAction DelayedActionPopulateSymbols = null;
		PRIRONOR.Shared.MTDelayedAction DelayedActionFilter = null;
		PRIRONOR.Shared.MTDelayedAction DelayedActionPopulateHeadlines = null;
		int ButtonPercent = 100;
		/// <summary>
		/// Help text shown for the filter box. It is HTML-like markup explaining and/or/not, the
		/// wildcards *, + and ?, parentheses and quoted phrases.
		/// </summary>
		string ExpressionHelpText = "\r\nThe filter expression can use <b>and</b>, <b>or</b> and <b>not</b> logical operators, \r\nas well as wildcards and parentheses.<BR>\r\n<center><table><tr><td>\r\n<b>*</b> - means zero or more letters<br>\r\n<b>+</b> - means one or more letters<br>\r\n<b>?</b> - means exactly one letter\r\n<td></tr></table></center>\r\n<br>\r\n<b>Example:</b> Earnings <b>and</b> (missed <b>or</b> underperf*)<BR><BR>\r\nTo match a phrase it should be put in quotes: \"like this\".\r\n";
		/// <summary>
		/// Records whether the ribbon was minimized when the text filter opened, so closing the
		/// filter can put the ribbon back the way it was.
		/// </summary>
		bool txtFilter_RibbonWasMinimized = false;
		#endregion Fields (PRIRONOR.NewsWindow)

		#region Other (PRIRONOR.NewsWindow)
		C1.Win.C1FlexGrid.CellStyle _symStyle = null;
		C1.Win.C1FlexGrid.CellStyle _disabledStyle = null;
		/// <summary>
		/// Column catalogue of the news list type, from which the headline grid's visible columns
		/// are chosen.
		/// </summary>
		protected MTColumns allColumns = new MTColumns(MTColumnListType.News);
		
		BaseGrid SymbolGrid;
		MTC1SplitContainer c1SplitContainer1;
		C1.Win.C1SplitContainer.C1SplitterPanel c1SplitterPanelSymbols;
		C1.Win.C1SplitContainer.C1SplitterPanel c1SplitterPanelHeadlines;
		BaseGrid HeadlineGrid;
		C1.Win.C1SplitContainer.C1SplitterPanel c1SplitterBrowser;
		C1.Win.C1Ribbon.RibbonTab ribbonTabMain;
		C1.Win.C1Ribbon.RibbonGroup ribGroupMain;
		C1.Win.C1Ribbon.RibbonButton ribSettings;
		PRIRONOR.Browser.MTWebBrowser Browser;
		System.Windows.Forms.Panel panelScroll;
		System.Windows.Forms.Panel browserHeader;
		System.Windows.Forms.Button btForward;
		System.Windows.Forms.Button btBack;
		System.Windows.Forms.Button btRefresh;
		System.Windows.Forms.TextBox txtURL;
		C1.Win.C1Ribbon.RibbonButton ribRestart;
		C1.Win.C1Ribbon.RibbonToggleButton ribBrowserOn;
		C1.Win.C1Ribbon.RibbonToggleButton ribBrowserOff;
		C1.Win.C1Ribbon.RibbonGroup ribGroupReadingPane;
		C1.Win.C1Ribbon.RibbonButton ribClearAllBulbs;
		C1.Win.C1Ribbon.RibbonGroup ribbonGroup1;
		C1.Win.C1Ribbon.RibbonCheckBox ribBTDoubleClickToOpen;
		C1.Win.C1Ribbon.RibbonGroup ribbonGroup2;
		C1.Win.C1Ribbon.RibbonButton ribBtFontGrow;
		C1.Win.C1Ribbon.RibbonButton ribBtFontShrink;
		C1.Win.C1Ribbon.RibbonButton ribMarkAllRead;
		C1.Win.C1Ribbon.RibbonTab ribbonTabFilter;
		C1.Win.C1Ribbon.RibbonGroup FilterGroup;
		C1.Win.C1Ribbon.RibbonTextBox ribTextSymbols;
		C1.Win.C1Ribbon.RibbonTextBox ribTextHeadline;
		C1.Win.C1Ribbon.RibbonTextBox ribTextSource;
		C1.Win.C1Ribbon.RibbonCheckBox ribCheckSymbols;
		C1.Win.C1Ribbon.RibbonCheckBox ribCheckHeadline;
		C1.Win.C1Ribbon.RibbonCheckBox ribCheckSource;
		C1.Win.C1Ribbon.RibbonButton ribButFilter;
		C1.Win.C1Ribbon.RibbonTextBox ribTXT;
		PRIRONOR.Charting.MTHelpPopupRibbonButton ribHelpSymbols;
		PRIRONOR.Charting.MTHelpPopupRibbonButton ribHelpHeadline;
		PRIRONOR.Charting.MTHelpPopupRibbonButton ribHelpSource;
		C1.Win.C1Ribbon.RibbonLabel ribCheckBoxReplace;
		C1.Win.C1Ribbon.RibbonLabel ribHelpBoxReplace;
		C1.Win.C1Ribbon.RibbonLabel ribTextBoxReplace;
		MTC1TextBox txtFilter;
		C1.Win.C1Ribbon.RibbonButton ribEditSymbols;
		C1.Win.C1Ribbon.RibbonButton ribEditHeadline;
		C1.Win.C1Ribbon.RibbonButton ribEditSource;
		C1.Win.C1Ribbon.RibbonLabel ribEditReplace;
		System.ComponentModel.IContainer components = null;
		#endregion Other (PRIRONOR.NewsWindow)


		#region Constructors (PRIRONOR.NewsWindow)

		/// <summary>
		/// The parameterless form passes a null layout; the cast selects the MTLayoutBase overload.
		/// </summary>
		public NewsWindow() : this((MTLayoutBase)null)
		{
		}

		/// <summary>
		/// All setup runs inside one try block. An exception is logged as "NEWS-Constructor" and is
		/// not rethrown, which leaves the window in whatever state it had reached.
		/// </summary>
		public NewsWindow(MTLayoutBase _layout) : base(_layout)
		{
			try
			{
				this.CanBeLocked = true;
				// When UseC1Lock is set, the shared C1Lock is held while controls are created, so
				// no other window builds controls at the same time. The finally block releases it
				// only if it was taken.
				bool useLockObj = MTManagedWindow.UseC1Lock;
				if(useLockObj)
					System.Threading.Monitor.Enter(MTManagedWindow.C1Lock);
				try
				{
					// InitializeComponent must run first because it creates c1SplitterBrowser, the
					// grids and the ribbon used below.
					InitializeComponent();
					
					// The browser is created by hand and added after the header. It docks Fill, so
					// the header, which was added first, keeps its edge and the browser takes the
					// rest of the panel.
					this.Browser = new PRIRONOR.Browser.MTWebBrowser();
					this.c1SplitterBrowser.Controls.Add(this.Browser);
					this.c1SplitterBrowser.Controls.Add(this.browserHeader);
					this.c1SplitterBrowser.Height = 175;
					this.c1SplitterBrowser.Location = new System.Drawing.Point(31, 179);
					this.c1SplitterBrowser.Name = "c1SplitterBrowser";
					this.c1SplitterBrowser.Size = new System.Drawing.Size(563, 175);
					this.c1SplitterBrowser.TabIndex = 2;
					this.c1SplitterBrowser.Text = "Story";
					
					this.Browser.Dock = System.Windows.Forms.DockStyle.Fill;
					this.Browser.Location = new System.Drawing.Point(0, 24);
					this.Browser.MinimumSize = new System.Drawing.Size(20, 10);
					this.Browser.Name = "Browser";
					this.Browser.Size = new System.Drawing.Size(563, 151);
					this.Browser.TabIndex = 0;
					
					// Setting the tree style can throw on the first attempt. The code retries once
					// after a 20 ms pause, and a second failure is logged with no user action, so
					// construction goes on.
					try
					{
						SymbolGrid.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.Symbols;
						HeadlineGrid.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.Symbols;
					}
					catch (Exception)
					{
						try
						{
							System.Threading.Thread.Sleep(20);
							SymbolGrid.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.Symbols;
							HeadlineGrid.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.Symbols;
						}
						catch (Exception e)
						{
							MTError.AddError(MTErrorObj.ErrorTypes.Error,
								MTErrorObj.Severities.High,
								MTErrorObj.Actions.None,
								null, null, e);
						}
					}
					
					// The ribbon event is hooked while still under the lock, so a layout change
					// already refreshes the filter image from here on.
					Ribbon.RibbonEvent += Ribbon_RibbonEvent;
				}
				finally
				{
					// Monitor.Exit must match the Enter above; both are guarded by the same local
					// flag, so a change to UseC1Lock mid-constructor cannot unbalance them.
					if(useLockObj)
						System.Threading.Monitor.Exit(MTManagedWindow.C1Lock);
				}

				// Stop here if in VS designer so we don't init settings, etc
				if(DesignTimeHelper.IsInDesignMode)
				{
					return;
				}

				// Runtime-only setup from here on. In the designer, none of the settings
				// subscriptions, timers or browser hooks exist.
				FilteringEnabled=true;
				
				// Setup properties
				OnTop = true;   // Start always on top
				MTSettings.WindowManagementChanged += new PropertyChangedEventHandler(MTSettings_WindowManagementChanged);
				// Whether this child window gets its own taskbar icon follows the global setting;
				// the WindowManagementChanged subscription above is how later changes reach the
				// window.
				this.MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;

				// The scroll panel is narrowed to 2 pixels wide while its height is kept.
				panelScroll.Size = new System.Drawing.Size(2, panelScroll.Size.Height);

				// The window's starting cursor is saved and tagged "DEFAULT" so later code can
				// tell it apart when switching cursors.
				defaultCursor = this.Cursor;
				defaultCursor.Tag = "DEFAULT";
				
				this.IsPrimaryFocus = true;
				
				// Setup News grid (+ global settings)
				SymbolGrid.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
				// Neither grid sorts itself from user clicks. The headline grid is owner-drawn, so
				// each cell passes through HeadlineGrid_OwnerDrawCell.
				SymbolGrid.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
				
				HeadlineGrid.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
				HeadlineGrid.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
				HeadlineGrid.DrawMode = C1.Win.C1FlexGrid.DrawModeEnum.OwnerDraw;
				HeadlineGrid.OwnerDrawCell += HeadlineGrid_OwnerDrawCell;
				
				// Three of the delayed actions use the performance sleep setting and a 100 ms
				// start delay. The refilter action uses zero for both, so a filter request is
				// acted on as soon as the sync context allows.
				DelayedActionNewsBulbUpdate = new PRIRONOR.Shared.MTDelayedAction(MTSettings.PERFORMANCE_NEWS_SLEEP, "NEWS WINDOW: NewsBulbUpdate", (string)null)
				                              	{
				                              		GetSyncContext = GetSyncContext,
				                              		StartDelay = 100L,
				                              		ErrorAction = MTErrorObj.Actions.Log
				                              	};
				DelayedActionPopulateSymbols = new PRIRONOR.Shared.MTDelayedAction(MTSettings.PERFORMANCE_NEWS_SLEEP, "NEWS WINDOW: PopulateSymbols", (string)null)
				                               {
				                               	GetSyncContext = GetSyncContext,
				                               	StartDelay = 100L,
				                               	ErrorAction = MTErrorObj.Actions.Log
				                               	};

				DelayedActionFilter = new PRIRONOR.Shared.MTDelayedAction(0, "NEWS WINDOW: Refilter", (string)null)
				                      {
				                      	GetSyncContext = GetSyncContext,
				                      	StartDelay = 0L,
				                      	ErrorAction = MTErrorObj.Actions.Log
				                      	};
				DelayedActionPopulateHeadlines = new PRIRONOR.Shared.MTDelayedAction(MTSettings.PERFORMANCE_NEWS_SLEEP,  "NEWS WINDOW: PopulateHeadlines", (string)null)
				                                 {
				                                 	GetSyncContext =  GetSyncContext,
				                                 	StartDelay = 100L,
				                                 	ErrorAction = MTErrorObj.Actions.Log
				                                 	};

				// The converter is built before the grid settings are applied, so time columns
				// format in the display zone from the first paint.
				TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);

				// Both grids get the same global grid settings; GridSettingsChanged, hooked below,
				// reapplies them later.
				UpdateGridSettings(SymbolGrid);
				UpdateGridSettings(HeadlineGrid);

				// Settings events are static, so these subscriptions tie the window to
				// application-wide changes in time zone, grid look, number formats and culture.
				MTSettings.DisplayTimeZoneIDChanged += new PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
				MTSettings.GridSettingsChanged += new PropertyChangedEventHandler(MTSettings_GridSettingsChanged);
				MTSettings.TypeFormatChanged += new PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
				MTSettings.AppCultureChanged += new PropertyChangedEventHandler(MTSettings_AppCultureChanged);

				// Symbols added to the application's symbol data raise an event here, so the
				// window can add them to its own list.
				MTSettings.CurrentApp.SDATA.AddedSymbol += new EventHandler(SDATA_AddedSymbol);
				
				//DragDrop
				DDManagerSymbols = new MTDragDropManager(this);
				// The symbol grid accepts only dropped symbol lists. Its rows can be dragged out,
				// its columns cannot, and there are no trash-can rows or insert marker.
				DDManagerSymbols.PermittedDropTypes = new string[] { "PRIRONOR.MTSymbols" };
				DDManagerSymbols.AllowRowDragging = true;
				DDManagerSymbols.AllowColDragging = false;
				DDManagerSymbols.MaxDragColumn = 0;
				DDManagerSymbols.MinDropRow = 0;
				DDManagerSymbols.UseTrashCanRows = false;
				DDManagerSymbols.UseInsertPoint = false;

				// Symbol grid handlers cover selection, drag-drop, hover and keys; selecting a
				// symbol there is what drives the headline grid.
				this.SymbolGrid.BeforeMouseDown += new C1.Win.C1FlexGrid.BeforeMouseDownEventHandler(this.SymbolGrid_BeforeMouseDown);
				this.SymbolGrid.BeforeSelChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.SymbolGrid_BeforeSelChange);
				this.SymbolGrid.AfterSelChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.SymbolGrid_AfterSelChange);
				this.SymbolGrid.DragDrop += new DragEventHandler(SymbolGrid_DragDrop);
				this.SymbolGrid.DragEnter += new DragEventHandler(SymbolGrid_DragEnter);
				this.SymbolGrid.DragOver += new DragEventHandler(SymbolGrid_DragOver);
				this.SymbolGrid.DragLeave += new System.EventHandler(SymbolGrid_DragLeave);
				this.SymbolGrid.GiveFeedback += new GiveFeedbackEventHandler(SymbolGrid_GiveFeedback);
				
				this.SymbolGrid.MouseEnter += new EventHandler(SymbolGrid_MouseEnter);
				this.SymbolGrid.MouseMove += new MouseEventHandler(SymbolGrid_MouseMove);
				this.SymbolGrid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SymbolGrid_MouseUp);
				this.SymbolGrid.MouseLeave += new EventHandler(SymbolGrid_MouseLeave);
				this.SymbolGrid.KeyDown += new KeyEventHandler(SymbolGrid_KeyDown);
				this.SymbolGrid.MouseClick += new MouseEventHandler(this.SymbolGrid_MouseClick);

				//DragDrop for the HL
				DDManagerHL = new MTDragDropManager(this);
				// The headline grid accepts both dropped columns and symbols. Columns can be
				// dragged from index 1 on, so column 0 stays fixed. Drops start at row 1, below
				// the header, and a column dragged onto the trash area is removed.
				DDManagerHL.PermittedDropTypes = new string[] {"PRIRONOR.QuoteGridColumn", "PRIRONOR.MTSymbols"};
				DDManagerHL.AllowRowDragging = false;
				DDManagerHL.AllowColDragging = true;
				DDManagerHL.MinDraggableColumn = 1;
				DDManagerHL.MaxDragColumn = 0;
				DDManagerHL.MinDropRow = 1;
				DDManagerHL.UseTrashCanColumns = true;

				// Headline grid handlers add double-click opening, column resize and sort hooks,
				// per-cell hover for tooltips and link cursors, and scroll tracking.
				this.HeadlineGrid.BeforeMouseDown += new C1.Win.C1FlexGrid.BeforeMouseDownEventHandler(this.HeadlineGrid_BeforeMouseDown);
				this.HeadlineGrid.BeforeSelChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.HeadlineGrid_BeforeSelChange);
				this.HeadlineGrid.AfterSelChange += new C1.Win.C1FlexGrid.RangeEventHandler(this.HeadlineGrid_AfterSelChange);
				this.HeadlineGrid.DragDrop += new DragEventHandler(HeadlineGrid_DragDrop);
				this.HeadlineGrid.DragEnter += new DragEventHandler(HeadlineGrid_DragEnter);
				this.HeadlineGrid.DragOver += new DragEventHandler(HeadlineGrid_DragOver);
				this.HeadlineGrid.DragLeave += new EventHandler(HeadlineGrid_DragLeave);
				this.HeadlineGrid.GiveFeedback += new GiveFeedbackEventHandler(HeadlineGrid_GiveFeedback);
				
				this.HeadlineGrid.MouseEnter += new EventHandler(HeadlineGrid_MouseEnter);
				this.HeadlineGrid.MouseMove += new MouseEventHandler(HeadlineGrid_MouseMove);
				this.HeadlineGrid.MouseUp += new MouseEventHandler(HeadlineGrid_MouseUp);
				this.HeadlineGrid.MouseDoubleClick += new MouseEventHandler(HeadlineGrid_MouseDoubleClick);
				this.HeadlineGrid.MouseLeave += new EventHandler(HeadlineGrid_MouseLeave);
				this.HeadlineGrid.KeyDown += new KeyEventHandler(HeadlineGrid_KeyDown);
				
				this.HeadlineGrid.AfterResizeColumn += new C1.Win.C1FlexGrid.RowColEventHandler(HeadlineGrid_AfterResizeColumn);
				this.HeadlineGrid.AfterSort += new C1.Win.C1FlexGrid.SortColEventHandler(HeadlineGrid_AfterSort);
				this.HeadlineGrid.BeforeSort += new C1.Win.C1FlexGrid.SortColEventHandler(HeadlineGrid_BeforeSort);
				this.HeadlineGrid.MouseClick += new MouseEventHandler(HeadlineGrid_MouseClick);
				this.HeadlineGrid.MouseEnterCell += new C1.Win.C1FlexGrid.RowColEventHandler(HeadlineGrid_MouseEnterCell);
				this.HeadlineGrid.MouseLeaveCell += new C1.Win.C1FlexGrid.RowColEventHandler(HeadlineGrid_MouseLeaveCell);
				
				this.HeadlineGrid.AfterScroll += new C1.Win.C1FlexGrid.RangeEventHandler(HeadlineGrid_AfterScroll);
				
				SymbolGrid.MouseWheelScrollWithoutFucus = true;
				HeadlineGrid.MouseWheelScrollWithoutFucus = true;

				// Only the symbol grid's color scheme event is hooked, so a scheme change reaches
				// the window through that grid.
				SymbolGrid.ColorSchemeChanged += new PRIRONOR.Shared.ValueChangedEventHandler<string>(Grid_ColorSchemeChanged);

				// System.Threading.Timer callbacks run on thread-pool threads. The bulb timer
				// fires every 300000 ms, or 5 minutes, after a 5-minute wait; the age timer fires
				// every 10000 ms, or 10 seconds.
				NewsBulbTimer = new System.Threading.Timer(NewsBulbTimerCallback, null, 300000, 300000);
				NewsAgeTimer = new System.Threading.Timer(NewsAgeTimerCallback, null, 10000, 10000);
				
				// Custom visual style lets the window's own cell styles, such as the age styles,
				// decide the look instead of a built-in theme.
				SymbolGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
				HeadlineGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
				
				DefaultMenuAction = MTShortcuts.Action.None;
                // If the core was already ready before this subscription, the event will not fire.
                // The handler is then called directly with args that carry no exception, so the
                // hookup still happens.
                this.Browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
                
                if (this.Browser.IsInitialized)
                    Browser_CoreWebView2InitializationCompleted(this.Browser, new Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs(null));

				// Navigation start and completion handlers are attached after the init hookup, so
				// they are in place before any story is loaded.
				this.Browser.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.Browser_NavigationStarting);
                this.Browser.NavigationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.Browser_NavigationCompleted);

                // Minimizing or restoring the ribbon closes an open text filter.
                Ribbon.MinimizedChanged += Ribbon_MinimizedChanged;
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error,
					MTErrorObj.Severities.High,
					MTErrorObj.Actions.Log,
					null, null, e, "NEWS-Constructor");
			}
		}

        void Ribbon_MinimizedChanged(object sender, EventArgs e)
		{
			//If the ribbon is minimized close the filter because they will not likely get back to it quickly.  Don't trigger a filter refresh because the filter might be kind of big.	
			TextFilterClose(false);
		}

		/// <summary>
		/// Only LayoutChanged is handled; the filter image is redrawn because a layout change can
		/// move or resize the filter controls.
		/// </summary>
		void Ribbon_RibbonEvent(object sender, C1.Win.C1Ribbon.RibbonEventArgs e)
		{
			switch(e.EventType)
			{
				case C1.Win.C1Ribbon.RibbonEventType.LayoutChanged:
				{
					UpdateFilterImage();
					break;
				}
			}
		}
		#endregion Constructors
		
		/// <summary>
		/// Nothing is wired if initialization failed or the window has already closed or been
		/// disposed. CoreWebView2 is not usable then.
		/// </summary>
		private void Browser_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
			if (e.IsSuccess && !IsClosed && !IsDisposed)
			{
                try
                {
                    // Each handler is removed before it is added because this method can run
                    // twice, once directly from the constructor and once from the real event. The
                    // removal keeps exactly one subscription.
                    Browser.CoreWebView2.HistoryChanged -= CoreWebView2_HistoryChanged;
                    Browser.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
                    Browser.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    Browser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                    // Only a dark theme changes the profile's preferred color scheme, so pages
                    // that honor it render dark. With any other theme the profile is left
                    // unchanged.
                    if (MTThemes.IsDark(CurrentTheme?.Name))
					{
                        Browser.CoreWebView2.Profile.PreferredColorScheme = Microsoft.Web.WebView2.Core.CoreWebView2PreferredColorScheme.Dark;
                    }
                }
                catch (Exception ex)
                {
                    MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                    MTError.AddError(e1);
                }
            }
        }

        /// <summary>
        /// A request to open a new window is satisfied by the sending view itself: setting
        /// NewWindow to the sender loads the target there, and Handled stops WebView2 from opening
        /// its own pop-up.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {

                System.Diagnostics.Trace.WriteLine("NewsWindow Browser - Canceling NEW WINDOW");
                e.NewWindow = (Microsoft.Web.WebView2.Core.CoreWebView2)sender;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(e1);
            }
        }

        /// <summary>
        /// Runs after every history change. It enables Back and Forward only when the browser can
        /// actually go that way, so the buttons never offer an empty step.
        /// </summary>
        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
            try
            {
                this.btForward.Enabled = Browser.CanGoForward;
                this.btBack.Enabled = Browser.CanGoBack;
            }
            catch (Exception ex)
            {
                MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(e1);
            }
        }
	}
}
