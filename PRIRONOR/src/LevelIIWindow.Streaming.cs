/*
 * Manages the streaming side of the Level II window and the sizing of its grids. It fills the
 * ribbon's source and color lists, subscribes to or unsubscribes from a streamer for level 1
 * quotes and level 2 depth, and handles limit-up/limit-down (LULD) updates. It also sizes the
 * depth and aggregate grid columns from the available width and the measured size text. The
 * subscription ID `StreamSubID` links `StreamSubscribe`, `SetQuotesActive` and
 * `StreamUnsubscribe`: 0 means no subscription, and it is set back to 0 only by a full
 * unsubscribe. Column sizing runs under each grid's `CellUpdateLock`.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Ribbon;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Shared;
using static System.Char;
using Debug = System.Diagnostics.Debug;
using Trace = System.Diagnostics.Trace;
using CultureInfo = System.Globalization.CultureInfo;

namespace PRIRONOR
{
	#region UI

	public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
	{
		#region Stream Subscriptions

		/// <summary>
		/// Rebuilds the source list from the Level2 site list, with pinned sites first and each
		/// group sorted by name. It then selects the entry whose ID matches the current
		/// `StreamerID`, or clears the text if no entry matches.
		/// </summary>
		private void PopulateSources( object dummy = null )
		{
			if ( IsClosed ||  IsDisposed ) return;
			string curSiteStreamerID = StreamerID;
			int idx = -1;

			int addIDX = 0;

			try
			{
				List<SiteSettingsUser> siteSettings = MTSettings.Sites.Values.ToList();
				List<PRIRONOR.RScriptBase.SiteSettingsGeneric> sites = MTSettings.CurrentApp.GetSiteList( StreamerSymbolSubType.Level2 );
				List<PRIRONOR.RScriptBase.SiteSettingsGeneric> sitesAlpha = sites.OrderByDescending( site => siteSettings.Exists( X => X.NodeID == site.ID && X.Pinned ) ).ThenBy( site => site.Name ).ToList();
				ribCmbSource.Items.Clear();

				// reset indexes for sites list and re-pop site list
				string lastSiteFirstLetter = null;
				if ( sitesAlpha != null && sitesAlpha.Count > 0 ) lastSiteFirstLetter = sitesAlpha[0].Name;
				foreach ( PRIRONOR.RScriptBase.SiteSettingsGeneric site in sitesAlpha )
				{
					// The sort puts pinned sites first and then sorts by name inside each group,
					// so a name that sorts before the previous one marks the start of the unpinned
					// group. A separator label goes there. For example, pinned "Zeta" followed by
					// unpinned "Alpha" gives `"Alpha".CompareTo("Zeta") < 0`, so a separator is
					// added between them.
					if ( lastSiteFirstLetter != null && site.Name.CompareTo( lastSiteFirstLetter ) < 0 ) // note CompareTo is case sensative
					{
						addIDX = ribCmbSource.Items.Add( new RibbonLabel( "---------------------------------" ) );
					}
					lastSiteFirstLetter = site.Name;
					RibbonButton rbb = new RibbonButton()
					{
						Name = site.ID,
						Text = site.Name,
						Tag = site
					};

					addIDX = ribCmbSource.Items.Add( rbb );

					if ( site.ID == curSiteStreamerID )
					{
						// `Add` returns the position the item took, counting separator labels, so
						// `idx` can be passed straight to `SelectedIndex`.
						idx = addIDX;
					}
				}

				if ( idx >= 0 )
				{
					ribCmbSource.SelectedIndex = idx;
				}
				else ribCmbSource.Text = null;

				// The grip handle appears only when the list holds more items than the drop-down
				// can show at once.
				this.ribCmbSource.GripHandleVisible = this.ribCmbSource.Items.Count > this.ribCmbSource.MaxDropDownItems;
			}
			catch ( Exception err )
			{
				MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null );
			}
		}

		/// <summary>
		/// Rebuilds the color scheme menu as toggle buttons in one "Colors" group and presses the
		/// button for the current `ColorSchemeID`. A separator follows, then a grid-lines toggle in
		/// its own group, so pressing it does not release the scheme buttons.
		/// </summary>
		private void PopulateColors( object dummy = null )
		{
			if ( IsClosed ||  IsDisposed ) return;
			int addIDX = 0;

			try
			{
				List<ColorScheme> currentSchemes = MTSettings.CurrentApp.ColorSchemes.GetSchemeList( ColorSchemeType.LevelII );
				// Clearing first keeps repeated calls from stacking duplicate buttons. Each new
				// button gets its own `Click` handler.
				ribColors.Items.Clear();

				foreach ( ColorScheme scheme in currentSchemes )
				{
					RibbonToggleButton rbb = new RibbonToggleButton
					{
						Name = scheme.ID,
						Text = scheme.Name,
						Tag = scheme,
						SelectableInListItem = false,
						CanDepress = true,
						ToggleGroupName = "Colors",
						CanBeAddedToQat = false,
					};
					rbb.Click += new EventHandler( ribColors_Click );

					addIDX = ribColors.Items.Add( rbb );

					if ( scheme.ID == ColorSchemeID )
					{
						rbb.Pressed = true;
					}
				}

				ribColors.Items.Add( new RibbonSeparator() );
				var rbbGridLines = new RibbonToggleButton
				{
					Name = "ShowGridLines",
					Text = "Show Grid Lines",
					Tag = "ShowGridLines",
					SelectableInListItem = false,
					CanDepress = true,
					ToggleGroupName = "gridLines",
					CanBeAddedToQat = false,
				};
				rbbGridLines.Pressed = ShowGridLines;
				rbbGridLines.Click += new EventHandler( ribColors_GridLinesClick );
				ribColors.Items.Add( rbbGridLines );

				this.ribColors.GripHandleVisible = this.ribColors.Items.Count > this.ribColors.MaxDropDownItems;
			}
			catch ( Exception err )
			{
				// If the window closed while the menu was being built, the error is dropped rather
				// than logged.
				if ( IsClosed || IsDisposed ) return;
				MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null );
			}
		}

		[Browsable( false )]
		[Localizable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public PRIRONOR.Shared.StreamerSymbolSubType L1SubType
		{
			get
			{
				return StreamerSymbolSubType.Quote;
			}
		}


		/// <summary>
		/// Starts a stopped streamer, or resumes a disconnected one only when `ForceReconnect` is
		/// set. It gets a subscription ID if none is held, registers the quote and depth handlers,
		/// and then adds the symbol for level 1 and, unless `Level1Only` is set, for level 2.
		/// </summary>
		private void StreamSubscribe( bool ForceReconnect = false, bool Level1Only = false )
		{
			if ( MTLogging.Level( 1 ) )
			{
				Trace.WriteLine( $"LevelIIWindow.StreamSubscribe START CurrentStreamer {( CurrentStreamer == null ? "IS" : "is NOT " )} null, Level1Only={Level1Only}, {( CurrentStreamer == null ? "" : "L2 Subs=" + CurrentStreamer.GetSubCount( StreamerSymbolSubType.Level2 ).ToString() )}, Symbol={Symbol}, Form:{this.Text})", "~INF~" );
			}

			if ( CurrentStreamer != null )
			{
				try
				{
					if ( this.CurrentStreamer.Status == StreamerStatus.Stopped )
					{
						this.CurrentStreamer.Start();
					}
					else if ( ForceReconnect && this.CurrentStreamer.Status == StreamerStatus.Disconnected )
					{
						this.CurrentStreamer.Resume();
					}

					// A `StreamSubID` of 0 means no subscription is held. Reusing a nonzero ID
					// lets repeated calls add symbols to the same subscription.
					if ( StreamSubID == 0 )
					{
						StreamSubID = CurrentStreamer.Subscribe( StreamRefreshInterval );
					}



					if ( IsL1Streamer )
					{
						if ( L1SubType == StreamerSymbolSubType.LastTrade )
						{
							UpdateLULDsub();
							MTSettings.CurrentApp.SDATA.Subscribe( StrSymbol, Data_QuoteChanged );
						}
						else
						{
							PRIRONOR.Streamer.NotifySubManager.Current.Subscribe( CurrentStreamer, Symbol, typeof( PRIRONOR.StoredData.SymbolData ), Data_QuoteChanged );
						}
					}

					// The depth handler is registered before the symbol is added to the streamer
					// for Level2, so it is in place when depth data for the symbol begins.
					if ( !Level1Only )
					{
						PRIRONOR.Streamer.NotifySubManager.Current.Subscribe( CurrentStreamer, Symbol, typeof( L2FullRecord ), Data_DepthChanged );
					}
					if ( IsL1Streamer )
					{
						if ( L1SubType == StreamerSymbolSubType.LastTrade )
						{
							PRIRONOR.StoredData.SymbolData matchSym = PRIRONOR.StoredData.SData.Current.FindSymbolItem( Symbol );
							if ( matchSym != null ) RedrawQuote( matchSym );
						}

						CurrentStreamer.SymbolAdd( new MTSymbol[] { this.Symbol }, StreamSubID, L1SubType );
					}

					if ( !Level1Only ) CurrentStreamer.SymbolAdd( new MTSymbol[] { this.Symbol }, StreamSubID, StreamerSymbolSubType.Level2 );

					// Clearing the resize deadline and resizing at once sizes the columns for the
					// new subscription. `ResizeAllGridColumns` then pushes `nextColResizeTTL` ten
					// seconds ahead.
					nextColResizeTTL = 0;
					ResizeAllGridColumns();
				}
				catch ( Exception err )
				{
					MTErrorObj err1 = new MTErrorObj( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null );
					MTError.AddError( err1 );
				}

				if ( MTLogging.Level( 1 ) )
				{
					Trace.WriteLine( $"LevelIIWindow.StreamSubscribe END CurrentStreamer {( CurrentStreamer == null ? "IS" : "is NOT " )} null, Level1Only={Level1Only}, Symbol={( CurrentStreamer == null ? "" : "L2 Subs=" + CurrentStreamer.GetSubCount( StreamerSymbolSubType.Level2 ).ToString() )}, Form:{this.Text})", "~INF~" );
				}
			}
		}

		/// <summary>
		/// Any existing LULD source is stopped and dropped first, so at most one is active. A new
		/// one is created only for a level 1 streamer that shows LULD, does not supply LULD itself,
		/// and uses the `LastTrade` subtype.
		/// </summary>
		private void UpdateLULDsub()
		{
			if ( LULD != null )
			{
				LULD.Stop();
				LULD = null;
			}

			if ( IsL1Streamer && ShowLULD && !StreamerSupportsLULD && L1SubType == StreamerSymbolSubType.LastTrade )
			{
				LULD = new LULDEncapsulated( this.StrSymbol, StreamerID, this );
				LULD.ValueUpdated += new EventHandler( LULD_ValueUpdated );
			}
		}

		private void LULD_ValueUpdated( object sender, EventArgs e )
		{
			// LULD values are copied into the cached symbol data only when the feed has not
			// already supplied them (`LULDReceived`). The depth is then refetched and redrawn on
			// the UI thread.
			if ( lastSymData != null )
			{
				if ( !lastSymData.LULDReceived )
				{
					lastSymData.LULDLow = LULD.LULDValueDn;
					lastSymData.LULDHigh = LULD.LULDValueUp;
				}
				UIPost( ( a ) =>
				{
					// The posted action may run after the window has closed, so it checks again
					// before touching the grid.
					if ( IsClosed || IsDisposed ) return;
					try
					{
						GetDepthData();
						RedrawDepth();
					}
					catch ( Exception err ) { MTError.AddError( PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, err ); }
				}, null, MTErrorObj.Actions.Log );
			}
		}

		/// <summary>
		/// Removes the handlers and streamer subscription for `symbol`, which defaults to the
		/// current symbol. With `Level2Only` set, the level 1 handlers, the LULD source and
		/// `StreamSubID` are kept, and only the Level2 subtype is dropped from the subscription.
		/// </summary>
		private void StreamUnsubscribe( MTSymbol symbol = null, bool Level2Only = false )
		{
			if ( MTLogging.Level( 1 ) )
			{
				Trace.WriteLine( $"LevelIIWindow.StreamUnsubscribe START CurrentStreamer {( CurrentStreamer == null ? "IS" : "is NOT " )} null, Level1Only={Level2Only}, {( CurrentStreamer == null ? "" : "L2 Subs=" + CurrentStreamer.GetSubCount( StreamerSymbolSubType.Level2 ).ToString() )}, Symbol={Symbol}, Form:{this.Text})", "~INF~" );
			}

			symbol = symbol ?? this.Symbol;
			if ( CurrentStreamer != null )
			{
				if ( symbol != null )
				{
					if ( !Level2Only )
					{
						if ( L1SubType == StreamerSymbolSubType.LastTrade )
						{
							MTSettings.CurrentApp.SDATA.Unsubscribe( StrSymbol, Data_QuoteChanged );
							if ( LULD != null )
							{
								LULD.Stop();
								LULD = null;
							}
						}
						else
							PRIRONOR.Streamer.NotifySubManager.Current.Unsubscribe( CurrentStreamer, symbol, typeof( PRIRONOR.StoredData.SymbolData ), Data_QuoteChanged );
					}
					PRIRONOR.Streamer.NotifySubManager.Current.Unsubscribe( CurrentStreamer, symbol, typeof( L2FullRecord ), Data_DepthChanged );
					this._lastNotifyDataSource = null;
				}

				try
				{
					if ( MTLogging.Level( 1 ) ) Trace.WriteLine( $"LevelIIWindow.StreamUnsubscribe CurrentStreamer.Unsubscribe({StreamSubID}, L2Only={Level2Only})", "~INF~" );
					if ( Level2Only ) CurrentStreamer.Unsubscribe( StreamSubID, StreamerSymbolSubType.Level2 );
					else
					{
						CurrentStreamer.Unsubscribe( StreamSubID );
						// Setting `StreamSubID` back to 0 after a full unsubscribe makes the next
						// `StreamSubscribe` ask the streamer for a new ID.
						StreamSubID = 0;
					}
				}
				catch ( Exception err )
				{
					MTErrorObj Error = new MTErrorObj( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null );
					MTError.AddError( Error );
				}
			}
			if ( MTLogging.Level( 1 ) )
			{
				Trace.WriteLine( $"LevelIIWindow.StreamUnsubscribe END CurrentStreamer {( CurrentStreamer == null ? "IS" : "is NOT " )} null, Level2Only={Level2Only}, {( CurrentStreamer == null ? "" : "L2 Subs=" + CurrentStreamer.GetSubCount( StreamerSymbolSubType.Level2 ).ToString() )} Form:{this.Text})", "~INF~" );
			}
		}
		#endregion Stream Subscriptions

		/// <summary>
		/// A plain change, or any deactivation, goes through the `QuotesActive` property. A forced
		/// activation while inactive sets the backing field directly, subscribes with
		/// `ForceReconnect` so a disconnected streamer is resumed, and raises the change event
		/// itself. A forced activation when already active does nothing.
		/// </summary>
		public void SetQuotesActive( bool value, bool ForceReconnect = false )
		{
			if ( !ForceReconnect || !value ) QuotesActive = value;
			else if ( _quotesActive != value )
			{
				_quotesActive = true;
				StreamSubscribe( true, false );
				OnQuotesActiveChanged( EventArgs.Empty );
			}
		}

		public bool IsCryptoCurrency
		{
			get
			{
				return _isCryptoCurrency;
			}
			set
			{
				// Formats are rebuilt only when the flag actually changes.
				if ( _isCryptoCurrency != value )
				{
					_isCryptoCurrency = value;
					UpdateDisplayFormats();
				}

			}
		}

		private void UpdateDisplayFormats()
		{
			PriceFormat = MTSettings.PriceFormat;
			IntFormat = MTSettings.IntegerFormat;
			TimeFormat = MTSettings.LongTimeFormat;

			// Crypto sizes always show five decimals, while other sizes show up to five only as
			// needed. For example, 1.5 shows as "1.50000" in the first case and "1.5" in the
			// second.
			if ( IsCryptoCurrency ) SizeFormat = "#,###,###,##0.00000";
			else SizeFormat = "#,###,###,##0.#####";
		}

		/// <summary>
		/// Splits the grid's scrollable width evenly among the visible data columns. Separator and
		/// tick columns get fixed widths, and both size columns widen to fit the widest measured
		/// size text. It then records the separator's geometry, refreshes the captions, and works
		/// out the right-hand area width.
		/// </summary>
		protected void ResizeAllGridColumns( bool FullResize = false )
		{
			if ( !_columnsPopulated || !IsLoaded || Grid.Cols.Count == 0 ) return;

			lock ( Grid.CellUpdateLock )
			{
				try
				{
					// One second is 10,000,000 ticks, so this sets the next resize deadline ten
					// seconds from now.
					nextColResizeTTL = DateTime.UtcNow.Ticks + 100000000L; // 10 seconds

					int ssBackupX = ( Grid.ScrollableRectangle.Width );
					C1.Win.C1FlexGrid.Column col = Grid.Cols["SEPARATOR"];
					if ( col != null )
					{
						ssBackupX -= 9;
					}

					// see if we can determine Bid Size font size before splitting up the grid columns:
					int maxBidSizeLength = 0;

					// Only the first 30 rows on each side are measured, each in its row-level
					// font, and only rows the grid can hold. Bid and ask sizes share one maximum,
					// so both size columns get the same width.
					if ( Grid.Cols["BIDSIZE"].Visible )
					{
						Font fixedFont = Grid.Styles.Fixed.GetFont();

						lock ( localDataLock )
						{
							int arrayLimit = Math.Min( 30, BidItems.Length );
							if ( BidItems.Length > 0 )
							{
								for ( int i = 0; i < arrayLimit; i++ )
								{
									if ( i < Grid.Rows.Count - 1 )
									{
										Font thisFont = GetRowLevelStyle( BidItems[i].ColorLevel, false, false ).Font ?? fixedFont;

										String sizeStr = BidItems[i].Size != 0 ? QuoteColumnManager.MTCDecimalFormat( BidItems[i].Size, SizeFormat, IsCryptoCurrency ) : "";
										maxBidSizeLength = Math.Max( maxBidSizeLength, (int)sizeStr.Measure( thisFont ).Width );
									}
								}
							}
							arrayLimit = Math.Min( 30, AskItems.Length );
							if ( AskItems.Length > 0 )
							{
								for ( int i = 0; i < arrayLimit; i++ )
								{
									if ( i < Grid.Rows.Count - 1 )
									{
										Font thisFont = GetRowLevelStyle( AskItems[i].ColorLevel, false, false ).Font ?? fixedFont;

										String sizeStr = AskItems[i].Size != 0 ? QuoteColumnManager.MTCDecimalFormat( AskItems[i].Size, SizeFormat, IsCryptoCurrency ) : "";
										maxBidSizeLength = Math.Max( maxBidSizeLength, (int)sizeStr.Measure( thisFont ).Width );
									}
								}
							}
						}
					}

					int modForFixWidths = 0;
					foreach ( C1.Win.C1FlexGrid.Column column in Grid.Cols )
					{
						if ( column.Visible ) modForFixWidths++;
					}
					// The divisor starts at one less than the number of visible columns. When the
					// tick columns show, they drop out of the divisor and their fixed widths are
					// taken from the space to share.
					modForFixWidths--;

					if ( Grid.Cols["BIDTICK"].Visible )
					{
						modForFixWidths -= 2;
						ssBackupX -= ( ( TickImageWidth + 4 ) * 2 );
					}

					int availWidth = ssBackupX / modForFixWidths;

					// see if the Bid Size column needs to exceed splitthirds
					if ( maxBidSizeLength > 0 )
					{
						// For example, a width of 900 less 9 for the separator gives 891. With 9
						// visible columns the divisor is 8, and the tick columns make it 6. With a
						// `TickImageWidth` of 16, the space is 891 - 40 = 851, and 851 / 6 = 141.
						// A measured size of 160 then gives (851 - 320) / 4 = 132 for each
						// remaining column.
						if ( availWidth < maxBidSizeLength ) availWidth = ( ssBackupX - maxBidSizeLength * 2 ) / ( modForFixWidths - 2 );
					}

					foreach ( C1.Win.C1FlexGrid.Column column in Grid.Cols )
					{
						switch ( column.Name )
						{
							case "SEPARATOR":
								column.Width = 9;
								break;

							case "BIDTICK":
							case "ASKTICK":
								column.Width = TickImageWidth + 4;
								break;

							case "BIDSIZE":
							case "ASKSIZE":

								column.Width = Math.Max( maxBidSizeLength, availWidth );
								break;

							default:
								column.Width = availWidth;
								break;
						}
					}

					LeftTransWidth = 0;
					RightTransLeft = 0;
					foreach ( C1.Win.C1FlexGrid.Column column in Grid.Cols )
					{
						try
						{
							if ( column.Visible )
							{
								switch ( column.Name )
								{
									case "SEPARATOR":
										// The separator's left and right edges mark where the left
										// and right areas end and begin. `colSepX` and `colSepY`
										// hold its center point.
										LeftTransWidth = column.Left;
										RightTransLeft = column.Right;
										colSepX = ( column.Left + column.Right ) / 2;
										colSepY = Grid.Top + Grid.RowHeight / 2;
										break;

									default:
										UpdateColumnText( column );
										break;
								}
							}
						}
						catch ( Exception e )
						{
							MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"LevelIIWindow SizingdColumns Task ERROR: {e.Message}", null, e, "LEVELII-SizingColumns" );
						}
					}
					/* put this at the end of try - don't reset RightTransWidth on end separator error */
					RightTransWidth = Grid.Width;
					// The scroll bar state saved on the previous pass decides whether its width is
					// removed. The current state is stored afterwards for the next pass.
					if ( _lastVertScScrollBarVisible ) RightTransWidth -= SystemInformation.VerticalScrollBarWidth;
					RightTransWidth -= RightTransLeft;


					_lastVertScScrollBarVisible = IsVertScrollBarVisible;

				}
				catch ( Exception e )
				{
					MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"LevelIIWindow ResizeAllGridColumns Task ERROR: {e.Message}", null, e, "LEVELII-ResizeAllGridColumns" );
				}
				// Runs after the try block, so it runs even when sizing fails, and it still runs
				// inside the grid lock.
				PositionLocateReserveHalt( true );
			}
		}

		/// <summary>
		/// Gives the aggregate grid's 6 columns, or 4 when the dollar volume columns are hidden, an
		/// equal share of its width. Leftover pixels go either to BID and ASK as a bias or to the
		/// other columns one at a time, and the separator takes whatever remains.
		/// </summary>
		protected void ResizeAllAggGridColumns( bool FullResize = false )
		{
			if ( !_columnsPopulated || !IsLoaded || this.ShowAggregateLevels == 0 ) return;

			int sepWidth = 3; // initial seperator width but may be more to share odd pixel portions amoung other columns
			lock ( AggGrid.CellUpdateLock )
			{
				AggGrid.BeginUpdate();
				try
				{
					int colcount = AggGrid.Cols["BIDVOLDLR"].Visible ? 6 : 4;

					int ssBackupX = ( AggGrid.Width );

					C1.Win.C1FlexGrid.Column col = AggGrid.Cols["SEPARATOR"];
					if ( col != null ) ssBackupX -= sepWidth;

					int availWidth = ssBackupX / colcount;
					int modForFixWidths = ssBackupX - availWidth * colcount;

					int sBidBiasWidth = 0;
					if ( Grid.Cols["BID"].Visible )
					{
						sBidBiasWidth = modForFixWidths;
						// For example, a width of 404 less 3 gives 401, and 6 columns get 66 each
						// with 5 pixels left over. The bias becomes 6 / 2 = 3, so BID and ASK get
						// 69 each and the separator gets 3 - 1 = 2, which adds up to 404. An even
						// remainder of 4 gives 68 each and leaves the separator at 3.
						if ( ( modForFixWidths % 2 ) == 1 )
						{
							sBidBiasWidth++;
							modForFixWidths = -1;
						}
						else
							modForFixWidths = 0;
						sBidBiasWidth /= 2;
					}

					foreach ( C1.Win.C1FlexGrid.Column column in AggGrid.Cols )
					{
						try
						{

							if ( column.Visible )
							{
								switch ( column.Name )
								{
									case "SEPARATOR":
										break; // always handled at end

									case "BID":
									case "ASK":
										column.Width = availWidth + sBidBiasWidth;
										break;

									default:
										column.Width = availWidth;
										if ( modForFixWidths > 0 )
										{
											column.Width++;
											modForFixWidths--;
										}
										break;
								}
							}
						}
						catch ( Exception )
						{
						}
					}

					if ( col != null ) col.Width = sepWidth + modForFixWidths;
				}
				catch ( Exception e )
				{
					MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, $"LevelIIWindow ResizeAllAggGrid Task ERROR: {e.Message}", null, e, "LEVELII-ResizeAllAggGrid" );
				}
				finally
				{
					AggGrid.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Picks the longest caption that fits the column width when measured in the fixed-row
		/// font, trying the full name, then the short name, then the shortest name.
		/// </summary>
		protected void UpdateColumnText( C1.Win.C1FlexGrid.Column col )
		{
			if ( col.UserData is QuoteColumnManager )
			{
				int adjColWidth = col.Width;
				float colWidth = 0;

				QuoteColumnManager thisCol = col.UserData as QuoteColumnManager;

				Font fixedFont = Grid.Styles.Fixed.GetFont();
				colWidth = thisCol.MTCol.FullName.Measure( fixedFont ).Width;
				if ( colWidth <= adjColWidth ) col.Caption = thisCol.MTCol.FullName;
				else
				{
					colWidth = thisCol.MTCol.ShortName.Measure( fixedFont ).Width;
					if ( colWidth <= adjColWidth ) col.Caption = thisCol.MTCol.ShortName;
					else col.Caption = thisCol.MTCol.ShortestName; // may cut too short.
				}
			}
		}

		/// <summary>
		/// Gives every row a `ColorLevel` that goes up by one each time the price changes. The
		/// level stops rising at `RowLevelStyles.Count - 2`. After that, the third further price
		/// change moves it up once more to the last style, and every remaining row shares that
		/// style.
		/// </summary>
		private void SetRowColorLevels( L2Element[] rows )
		{
			int styleCount = RowLevelStyles.Count;
			if ( rows.Length < 1 ) return;
			double activeLevelPrice = rows[0].Price;
			// When the first row has a negative `NumOrders` and a second row exists, the starting
			// price is taken from the second row.
			if ( rows[ 0 ].NumOrders < 0 && rows.Length > 1) activeLevelPrice = rows[1].Price;
			int equalLevelFound = 0;
			int activeLevelIndex = 0;
			int x = 0;

			for ( x = 0; x < rows.Length; x++ )
			{
				if ( ! activeLevelPrice.AlmostEqualTo( rows[ x ].Price ) )
				{
					activeLevelPrice = rows[ x ].Price;
					if ( activeLevelIndex < styleCount - 2 ) activeLevelIndex++;
					else
					{
						equalLevelFound++;
						// For example, with 5 styles the levels go 0, 1, 2, 3 as prices change.
						// The next two changes stay at 3, and the third sets level 4 and ends the
						// loop. The loop below then assigns 4 to that row and every row after it.
						if ( equalLevelFound > 2 )
						{
							activeLevelIndex++;
							break;
						}
					}
				}
				rows[ x ].ColorLevel = activeLevelIndex;
			}

			//       just use last style
			for ( ; x < rows.Length; x++ )
			{
				rows[ x ].ColorLevel = activeLevelIndex;
			}
		}

		private CellStyle GetRowLevelStyle( int Level, bool isBold, bool highlight, bool IsBid = true )
		{
			CellStyle retStyle = null;

			// A negative level, or an empty style list, falls back to the grid's Normal style. A
			// level above the last style is clamped to the last one.
			if ( Level < 0 || RowLevelStyles.Count < 1 ) retStyle = Grid.Styles.Normal;
			else
			{
				if ( Level > RowLevelStyles.Count - 1 ) Level = RowLevelStyles.Count - 1;

				retStyle = ( isBold ) ? RowLevelStylesBold[Level] : RowLevelStyles[Level];
				if ( highlight )
				{
					// The `Block_Bold` highlight flag forces the bold variant. `Block_Solid` uses
					// the shared solid highlight styles, and any other highlight uses the
					// per-level outline styles.
					isBold = isBold || ( HighlightType & DataHighlightType.Block_Bold ) != 0;

					if ( ( HighlightType & DataHighlightType.Block_Solid ) != 0 )
					{
						if ( isBold ) retStyle = RowStyleHighlightSolidBold;
						else retStyle = RowStyleHighlightSolid;
					}
					else
					{
						if ( isBold ) retStyle = RowLevelStylesHighlightBoldOutline[Level];
						else retStyle = RowLevelStylesHighlightOutline[Level];
					}
				}
			}

			return retStyle;
		}

		private Color GetRowLevelColor( int Level )
		{
			// With fixed back colors the level is shown by the foreground color, so that color is
			// returned. Otherwise the back color is returned.
			if ( ColorSetFixedBackColors ) return GetRowLevelStyle( Level, false, false ).GetForeColor();
			else return GetRowLevelStyle( Level, false, false ).GetBackColor();

		}
	}
	#endregion UI
}
