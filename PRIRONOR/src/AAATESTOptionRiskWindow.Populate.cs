/*
 * Configures the option risk window from a saved layout and builds its grid of option legs.
 * SetParams turns any incoming layout into an option-risk layout and copies its settings into the
 * window. It also rebuilds the leg list Opt, reusing symbol data from legs that already existed.
 * OnLayoutLoaded and OnLoadCompleted push layout values into the ribbon controls, then call
 * Populate and ResetTheChart. _populateColumns lays out a fixed leading block of columns followed
 * by the view's other columns, and PopulateRows fills one row per leg, binds each row to a
 * QuoteRowManager, subscribes to streaming, and finally rebuilds the chart and the combined symbol
 * data built from the enabled legs.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Xml.Serialization;

using DynamicExpresso;

using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1Input;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;

#endregion

namespace PRIRONOR
{
	public partial class AAATESTOptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
	{
		/// <summary>
		/// Order matters: the restricted-symbol rewrite happens before the base class sees the
		/// layout, and the window fields are copied only from the layout the base returns.
		/// </summary>
		protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
			// Set restricted Symbol if necessary
			String orsym = MTSymbolContract.GetRestrictedSymbol((value as MTLayoutOptionRisk)?.UnderlyingSymbol, MTSettings.ACCOUNT_RestrictOptRiskSymbols);
			// When a restricted symbol comes back, the layout's Symbol is replaced by it before
			// the base call.
			if (String.IsNullOrWhiteSpace(orsym) == false)
			{
				// if an Option Risk layout has a restricted symbol AND option legs, don't set restricted symbol.
				if (orsym == "N/A" || (orsym != (value as MTLayoutOptionRisk)?.UnderlyingSymbol && value is MTLayoutOptionRisk orLayout && orLayout.Opt?.Count > 0))
				{
					// Example: underlying "ABC", restricted "XYZ", two legs, so both
					// UnderlyingSymbol and Symbol become "**NA**". With no legs, Symbol becomes
					// "XYZ" while UnderlyingSymbol stays "ABC".
					orsym = "**NA**";
					(value as MTLayoutOptionRisk).UnderlyingSymbol = orsym;
				}
				value.Symbol = new MTSymbol(orsym);
			}



			// From here on the returned layout is used, not the one passed in.
			MTLayoutBase ret = base.SetParams(value, InUIThread);

			if (ret is MTLayoutTradeBase)
			{
				// The account key is run through StreamerSystem.ValidateAccountKey before it is
				// stored.
				AccountKey = PRIRONOR.Streamer.StreamerSystem.ValidateAccountKey((ret as MTLayoutTradeBase).AccountKey);
				KeepAccountLinked = (ret as MTLayoutTradeBase).KeepAccountLinked;
			}

			// A layout of another type is wrapped in a new option-risk layout. When the window is
			// already loaded, the current window state is copied into it, so the block below
			// assigns those same values back instead of the new layout's defaults.
			if (ret != null && !(ret is MTLayoutOptionRisk))
			{
				ret = new MTLayoutOptionRisk(ret);
				if (IsLoaded)
				{
					(ret as MTLayoutOptionRisk).StreamerID = StreamerID;
					(ret as MTLayoutOptionRisk).QuotesActive = QuotesActive;
					// quotePanel can be null at this point. The refresh interval is then left as
					// the new layout holds it.
					if (quotePanel != null) (ret as MTLayoutOptionRisk).StreamRefreshInterval = quotePanel.StreamRefreshInterval;
					(ret as MTLayoutOptionRisk).FontSizeIncrease = FontSizeIncrease;
					(ret as MTLayoutOptionRisk).ColorSetID = ColorSetID;
					(ret as MTLayoutOptionRisk).ShowLevelI = ShowLevelI;
					(ret as MTLayoutOptionRisk).ViewOptions = ViewOptions;
					(ret as MTLayoutOptionRisk).CurrentView = QuoteGrid.CurrentView;
				}
			}


			// The previous legs are kept so their symbol data can be reused. Opt is emptied even
			// when no option-risk layout results, and in that case it stays empty.
			TList<OptionRiskInfo> opt_old = Opt;
			Opt = new TList<OptionRiskInfo>();
				MTLayoutOptionRisk layout = ret as MTLayoutOptionRisk;
				if (layout != null)
				{
					StreamerID = layout.StreamerID;
					QuotesActive = layout.QuotesActive;
					StreamRefreshInterval = (ret as MTLayoutOptionRisk).StreamRefreshInterval;
					FontSizeIncrease = layout.FontSizeIncrease;
					ColorSetID = layout.ColorSetID;
					ShowLevelI = layout.ShowLevelI;
					ViewOptions = layout.ViewOptions;
					QuoteGrid.CurrentView = layout.CurrentView;

					if (layout.Opt != null)
					{
						//If the card for the symbol already exists, copy it
						foreach (var item in layout.Opt)
						{
							bool found = false;
							// A fresh snapshot of the old legs is taken for each layout item.
							List<OptionRiskInfo> curItems = new List<OptionRiskInfo>(opt_old);

							foreach (OptionRiskInfo opt in curItems) //find the valid card, if exists, then updqte it
								if (opt.Symbol == item.Symbol && opt.SymData != null)
								{
									// The first old leg with the same Symbol and non-null SymData
									// wins. If two layout legs share a symbol, both get that same
									// SymData.
									Opt.Add(new OptionRiskInfo(item) { SymData = opt.SymData });
									found = true;
									break;
								}

							if (!found)
							{
								// Layout legs with no match start without symbol data.
								Opt.Add(new OptionRiskInfo(item) { SymData = null });
							}
						}
					}

					// Runs only after Opt holds the complete new leg list.
					SyncSymbols();

					PriceRadius = layout.PriceRadius;
					SelectedLine = layout.SelectedLine;						 

					if(!LegendPos.IsEmpty)
						LegendPos = layout.LegendPos;
					

					if (layout.VolLines != null)
					{
						// The loop is bounded by the chart's array, not the layout's. If the
						// layout array is shorter, the exception for each missing index is logged
						// and that chart slot keeps its old line. Null entries copy as null.
						for (int i = 0; i < Chart.VolLines.Length; i++)
							try
							{
								Chart.VolLines[i] = layout.VolLines[i]?.Copy();
							}
							catch (Exception ex)
							{
								MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
							}
					}
					if (layout.DateLines != null)
					{
						for (int i = 0; i < Chart.DateLines.Length; i++)
							try
							{
								Chart.DateLines[i] = layout.DateLines[i]?.Copy();
							}
							catch (Exception ex)
							{
								MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
							}
					}
				}


			// The refresh interval is clamped to 1 through 999, so 0 becomes 1 and 1500 becomes
			// 999.
			ribRefreshRate.Value = Math.Max(1, Math.Min(999, quotePanel.StreamRefreshInterval));
			if (string.IsNullOrWhiteSpace(StreamerID))
			{
				if (!string.IsNullOrWhiteSpace(MTSettings.LastL1SourceID))
				{
					StreamerID = MTSettings.LastL1SourceID;
				}
			}
			return ret;
		}

		/// <summary>
		/// Supplies an empty option-risk layout as the default parameters object.
		/// </summary>
		protected override MTLayoutBase GetNewParamsObj()
		{
			return new MTLayoutOptionRisk();
		}

		/// <summary>
		/// After the base load, skips setup if the window is already closed. Otherwise it applies
		/// the colour scheme, order types and trade button colours, and shows any exception to the
		/// user.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			try
			{
				if (IsClosed || IsDisposed)
					return;

				SetColorScheme(null);
				PopulateOrderType(cmbOrderType);
				SetColorTradeButtons();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}

		/// <summary>
		/// Copies the saved layout values into the splitter and ribbon controls, then fills the
		/// grid and chart.
		/// </summary>
		protected override void OnLayoutLoaded()
		{
			base.OnLayoutLoaded();

			try
			{
				if (IsClosed || IsDisposed)
					return;

				MTLayoutOptionRisk OptRiskPrms = _layoutParams as MTLayoutOptionRisk;

				// A split position of zero or less, a zero spot price or a blank step-by value
				// leaves the current control value in place.
				if (OptRiskPrms.SplitPosition > 0) splitter1.SplitPosition = OptRiskPrms.SplitPosition;
				if (OptRiskPrms.SpotPrice != 0) SpotValue = OptRiskPrms.SpotPrice;
				if (!String.IsNullOrWhiteSpace(OptRiskPrms.StepBy)) ribStepBy.Text = OptRiskPrms.StepBy;

				ribVolatility.Value = (decimal)OptRiskPrms.Volatility;
				ribYield.Value = (decimal)OptRiskPrms.Yield;

				// The line date may not be earlier than the date of UTC minus five hours. Example:
				// at 03:00 UTC on day N that date is day N-1, so a saved date of day N-2 becomes
				// day N-1.
				if(OptRiskPrms.LineDate < DateTime.UtcNow.AddHours(-5).Date)
					OptRiskPrms.LineDate = DateTime.UtcNow.AddHours(-5).Date;

				ribDate.Value = OptRiskPrms.LineDate;
				ribZeroRiskRate.Value = (decimal)ZeroRiskRate;
				ribYield.Value = (decimal)OptRiskPrms.Yield;

				// Quotes are subscribed before Populate when the layout had them active.
				if(QuotesActive) StreamSubscribe(false, false);


				// Cleared only after the controls above have been assigned.
				IgnoreCMBChange = false;

				// A zero rate falls back to the rate in settings.
				if (ribZeroRiskRate.Value == 0) ribZeroRiskRate.Value = (decimal)MTSettings.OPT_ZeroRiskRate;

				GridFontChange(0f);

				Populate();
				ResetTheChart();
				numEdit.SetCustomIncrement(0.01m);

				UpdateFontTootips();

				// The scroll bar handlers are attached with +=, so every call to this method adds
				// another subscription.
				MainScrollBar.Changed += new ChartScrollBar.ChangeHandler(MainScrollBar_Changed);
				MainScrollBar.MouseUp += new System.Windows.Forms.MouseEventHandler(MainScrollBar_MouseUp);
				MainScrollBar.MinTime = MINSPAN;
			}
			catch (Exception ex)
			{
				// Exceptions raised after the window closed are dropped. Others are logged.
				if (IsClosed || IsDisposed)
					return;

				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
			}
		}

		private void MainScrollBar_MouseUp(object sender, MouseEventArgs e)
		{
			ResetTheChart();
		}

		/// <summary>
		/// Floor rounds down to a multiple of 0.5 with a minimum of 0.1, so 7.3 gives 7.0 and 0.4
		/// gives 0.1. Ceil returns its value unchanged.
		/// </summary>
		private double Floor(double val) { return Math.Max(0.1, Math.Floor(val / .5) * .5); }
		private double Ceil(double val) { return val; }


		/// <summary>
		/// Here max holds the lower chart bound and min the upper. Example, resized right: newPos
		/// 90, newSpan 20, Chart.MinimumX 80, so mid is 100, min is 110 and max stays 80.
		/// PriceRadius ends at 15 and SpotValue at 95.
		/// </summary>
		private void MainScrollBar_Changed(double newPos, double newSpan, bool ResizedLeft, bool ResizedRight)
		{
			double max = Chart.MinimumX;
			double min = Chart.MaximumX;
			double mid = newPos + newSpan / 2;
			if (ResizedRight)
			{
				PriceRadius = newSpan / 2;
				min = Ceil(mid + PriceRadius);
			}
			else if (ResizedLeft)
			{
				PriceRadius = newSpan / 2;
				max = Floor(mid - PriceRadius);
			}
			else
			{
				min = Ceil(mid + PriceRadius);
				max = Floor(mid - PriceRadius);
			}
			PriceRadius = (min - max) / 2;
			mid = (min + max) / 2;
			SpotValue = mid;
			ResetTheChart();
		}

		/// <summary>
		/// Adds a PictureBox at child index 0, the front of the z-order, painted by Overlay_Paint.
		/// No size or position is set here.
		/// </summary>
		public PictureBox MakeNewOverlay()
		{
			PictureBox Overlay = new PictureBox();
			Overlay.Name = "Overlay";
			Overlay.Visible = true;
			Overlay.Paint += new System.Windows.Forms.PaintEventHandler(Overlay_Paint);
			Controls.Add(Overlay);
			Controls.SetChildIndex(Overlay, 0);
			return Overlay;
		}

		/// <summary>
		/// PopulateSources and UpdateVisualStyle are posted to the UI queue, and the closed check
		/// is repeated there because the window may close before the post runs.
		/// </summary>
		protected override void OnLoadCompleted(EventArgs e)
		{
			if (IsClosed || IsDisposed)
				return;

			base.OnLoadCompleted(e);

			UIPost(delegate
			{
				if (IsClosed || IsDisposed)
					return;

				PopulateSources();
				UpdateVisualStyle();
			}, null);

			// Uses the local date here, not the UTC-minus-five date used in OnLayoutLoaded.
			ribDate.Value = DateTime.Now.Date;

			MakeParamsVisByStep();

             
			Populate(); //fill opt_rows here
			ResetTheChart();
		}


		/// <summary>
		/// A normal call with callCount 0, which allows one retry.
		/// </summary>
		private void PopulateColumns()
		{
			_populateColumns(0);
		}

		/// <summary>
		/// Runs under Grid.CellUpdateLock with updates suspended. It disposes the existing row
		/// managers, clears the grid and rebuilds all columns. On the first call only, a failure
		/// other than InvalidOperationException sets retried, and the method runs once more after
		/// the lock is released. An InvalidOperationException is shown to the user and is not
		/// retried.
		/// </summary>
		private void _populateColumns(int callCount = 0)
		{
			if (IsDisposed || IsClosed)
				return;

			int i = 0;
			int NumViewColumns = 0, NumColumnsCreated = 0, NumActualColumns = 0;
			bool retried = false;
			lock(Grid.CellUpdateLock)
			{
			Grid.BeginUpdate();
			try
			{
				if (MTLogging.Level(10)) Trace.WriteLine($"OptionRiskWindow.PopulateColumns STARTED for {WinID}");

				var QRMs = QuoteGrid.GetAllQRMList();
				QuoteGrid.LogQRMs(QRMs, "DISPOSING - PopulateColumns");
				QuoteGrid.DisposeQRMs(QRMs);

				Grid.Clear(ClearFlags.All);
				Grid.Cols.Count = 1;

				// An empty view is replaced by the default view.
				if (QuoteGrid.CurrentView.Columns.Count < 1)
					QuoteGrid.CurrentView = AllColumns.SetDefaultView();

				AllColumns.Reset(); //do not remove

				QuoteGrid.CurrentView.Validate(AllColumns, AllColumns.ListType, false);
				// DEFAULTSORT is dropped from the view because a hidden sort column of that name
				// is created in the fixed block below.
				QuoteGrid.CurrentView.Columns.RemoveAll(delegate(ColParams X) { return (X.ID == "DEFAULTSORT"); });

				// Eleven fixed columns are built below: RowChecked, COMMAND, SYMBOL, DEFAULTSORT,
				// BUYSELL, CALLPUT, STRIKEPRICE, EXPDATE, QUANTITY, PRICE and TRD_COMMAND.
				int buttonColumns = 11;
				Grid.Cols.Count = QuoteGrid.CurrentView.Columns.Count + buttonColumns;
				Grid.Rows.Count = 1;
				Grid.Cols.Fixed = 0;
				Grid.Rows.Fixed = 1;

				NumViewColumns = QuoteGrid.CurrentView.Columns.Count;
				NumColumnsCreated = QuoteGrid.CurrentView.Columns.Count + buttonColumns;
				NumActualColumns = Grid.Cols.Count;


				// A column count mismatch throws into the general catch, which leads to the single
				// retry.
				if ((Grid.Cols.Count != (QuoteGrid.CurrentView.Columns.Count + buttonColumns)))
					throw new ApplicationException("Unable to create the columns needed for ORA View");


				int colIndex = 0;
				QuoteGrid.colSymbol = null;
				QuoteGrid.ResetCellImages();

				Column cp = null;
				ColParams cm = null;

				//These columns will always be the same, ORA or whatever
				//Will always be one RowChecked column
				cp = Grid.Cols[colIndex++];
				// Each fixed column takes its settings from the view when the view has it,
				// otherwise a default ColParams with the width shown.
				cm = QuoteGrid.CurrentView.GetColumn("RowChecked") ?? new ColParams("RowChecked", 20, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.AllowResizing = false;
				cp.AllowSorting = false;
				cp.AllowEditing = true;
				cp.DataType = typeof(bool);

				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("COMMAND") ?? new ColParams("COMMAND", 20, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.AllowResizing = false;
				cp.AllowSorting = false;

				cp = QuoteGrid.colSymbol = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("SYMBOL") ?? new ColParams("SYMBOL", 55, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				QuoteGrid.colSymbol.AllowResizing = false;
				QuoteGrid.colSymbol.AllowSorting = false;
				CellStyle st = cp.StyleNew;
				st.TextAlign = TextAlignEnum.LeftCenter;
				st.ImageAlign = ImageAlignEnum.RightCenter;

				// A hidden ascending long column with no ColParams behind it.
				QuoteGrid.colDefSort = Grid.Cols[colIndex++];
				QuoteGrid.colDefSort.Sort = SortFlags.Ascending;
				QuoteGrid.colDefSort.Visible = false;
				QuoteGrid.colDefSort.Name = "DEFAULTSORT";
				QuoteGrid.colDefSort.DataType = typeof(long);

				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("BUYSELL") ?? new ColParams("BUYSELL", 80, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.DataType = typeof(string);
				cp.AllowResizing = false;
				cp.AllowSorting = false;

				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("CALLPUT") ?? new ColParams("CALLPUT", 80, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.DataType = typeof(string);
				cp.AllowResizing = false;
				cp.AllowSorting = false;			

				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("STRIKEPRICE") ?? new ColParams("STRIKEPRICE", 70, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.DataType = typeof(double);
				cp.AllowResizing = false;
				cp.AllowSorting = false;
				cp.AllowEditing = true;
				cp.TextAlign = TextAlignEnum.RightCenter;

				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("EXPDATE") ?? new ColParams("EXPDATE", 110, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.DataType = typeof(DateTime);
				cp.Format = "MMM dd, yyyy";
				cp.AllowResizing = false;
				cp.AllowSorting = false;
				cp.AllowEditing = true;

				{
					cp = Grid.Cols[colIndex++];
					cm = QuoteGrid.CurrentView.GetColumn("QUANTITY") ?? new ColParams("QUANTITY", 80, true);
					QuoteGrid.ConfigureColumn(cp, cm);
					cp.DataType = typeof(double);
					cp.AllowResizing = false;
					cp.AllowSorting = false;
					cp.AllowEditing = true;

					cp = Grid.Cols[colIndex++];
					cm = QuoteGrid.CurrentView.GetColumn("PRICE") ?? new ColParams("PRICE", 70, true);
					QuoteGrid.ConfigureColumn(cp, cm);
					cp.DataType = typeof(double);
					cp.AllowResizing = false;
					cp.AllowSorting = false;
					cp.AllowEditing = true;
					cp.TextAlign = TextAlignEnum.RightCenter;
					// PRICE is shown only while ORA trading is disabled.
					cp.Visible = !ORATradingEnabled;
				}


				cp = Grid.Cols[colIndex++];
				cm = QuoteGrid.CurrentView.GetColumn("TRD_COMMAND") ?? new ColParams("TRD_COMMAND", 20, true);
				QuoteGrid.ConfigureColumn(cp, cm);
				cp.AllowResizing = false;
				cp.AllowSorting = false;


				// Dragging starts after the fixed block.
				DDManager.MinDraggableColumn = colIndex;
				DDManager.MaxDragColumn = colIndex - 1;


				// Freezing the fixed block keeps it in place while the grid scrolls horizontally.
				Grid.Cols.Frozen = colIndex;

				for (i = 0; i < QuoteGrid.CurrentView.Columns.Count; i++)
				{
					ColParams col = QuoteGrid.CurrentView.Columns[i];

					if (col.ID == "RowChecked" || col.ID == "COMMAND" || col.ID == "SYMBOL"
						|| col.ID == "BUYSELL" || col.ID == "CALLPUT"
						|| col.ID == "STRIKEPRICE"
						|| col.ID == "EXPDATE" || col.ID == "QUANTITY"
						|| col.ID == "TRD_COMMAND"
						|| col.ID == "PRICE"
						)
						continue;

					// View columns whose IDs are not in the fixed block take the next free grid
					// column, in view order.
					QuoteGrid.ConfigureColumn(Grid.Cols[colIndex], col);

					colIndex++;
				}

				// The grid is trimmed to the columns actually used. Example: a view of 15 columns,
				// 6 of them fixed IDs, allocates 26 and keeps 11 plus 9, which is 20.
				Grid.Cols.Count = colIndex;

				QuoteGrid.UpdateDisplayFormats();

				// Set only after the columns exist. PopulateRows returns early until then.
				QuoteGrid.CanPopulateRows = true;

				UpdateDisplayFormats();
			}
			catch (InvalidOperationException ex)
			{
				var errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(errobj);
			}
			catch (Exception ex)
			{
				// Labelled colIndex, but the value reported is i, the view-column loop index.
				string moreinfo = $"colIndex={i}, NumViewColumns={NumViewColumns}, NumColumnsCreated={NumColumnsCreated}, NumActualColumns={NumActualColumns}, Grid.Cols.Count={Grid.Cols.Count}";

				var actions = MTErrorObj.Actions.Log;
				if (callCount > 0)
				{
					actions |= MTErrorObj.Actions.Log;
				}
				else
					retried = true;

				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, actions, null, null, ex, moreinfo));
			}
			finally
			{
				Grid.EndUpdate();

				if (MTLogging.Level(10)) Trace.WriteLine($"OptionRiskWindow.PopulateColumns FINISHED for {WinID}");
			}
			}

			// The retry runs outside the lock and after EndUpdate.
			if (retried) _populateColumns(1);
		}


		/// <summary>
		/// Row filling is handed to QuoteGrid.PopulateRowsAsync.
		/// </summary>
		private void Populate()
		{
			QuoteGrid.PopulateRowsAsync();
		}

		/// <summary>
		/// Returns without work until the window is shown, the columns are built and the symbol
		/// column exists.
		/// </summary>
		private void PopulateRows(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
		{
			if (IsDisposed || IsClosed || !IsShown || QuoteGrid == null)
				return;

			if (!QuoteGrid.CanPopulateRows)
				return;

			if (QuoteGrid.colSymbol == null)
				return;

			Row r = null;
			QuoteRowManager QRM = null;

			Dictionary<string, QuoteRowManager> oldQRMs = null;

			Grid.BeginUpdate();
			try
			{
				QuoteGrid.StreamerID = StreamerID;
				QuoteGrid.GetAllQRMs(out oldQRMs, true);
				if(oldQRMs == null) oldQRMs = new Dictionary<string, QuoteRowManager>();

				// Old row managers are detached from their rows so GetQRM can bind them to the new
				// rows. Whatever remains in oldQRMs is disposed in finally.
				foreach (var a in oldQRMs)
					a.Value.Row = null;


				// The selection and scroll position are saved before the rows are cleared. They
				// are restored only if the old row index still exists.
				int selRow = Grid.Row;
				Point sp = Grid.ScrollPosition;

				Grid.Rows.Count = 1;

				if (ORATradingEnabled)
					Grid.Cols["TRD_COMMAND"].Visible = false;

				// The loop works on a copy of Opt.
				List<OptionRiskInfo> op = new List<OptionRiskInfo>(Opt);
				foreach (var o in op)
				{
					// Option legs are appended, and their Symbol is rebuilt on every populate from
					// StrSymbol, expiry, strike and call/put.
					if(o.IsOption)
					{

						r = Grid.Rows.Add();
						r["CALLPUT"] = o.Call ? "Call" : "Put";
						r["STRIKEPRICE"] = o.Strike;
						r["EXPDATE"] = o.Exp;

						MTSymbolContract contract = new MTSymbolContract();
						contract.SymbolType = SymbolType.Option;
						contract.Symbol = StrSymbol;
						contract.ExpireDate = o.Exp;
						contract.StrikePrice = o.Strike.ToDecimal(MidpointRounding.ToEven, 10);
						contract.CallPut = o.Call;
						o.Symbol = contract.GetSystemSymbol();
 
					}
					else
					{
						// Underlying legs are inserted at row 1, directly under the header, so a
						// later underlying leg sits above an earlier one.
						o.Symbol = StrSymbol;
						r = Grid.Rows.Insert(1);
						r["CALLPUT"] = "Underlying";
					}

					QRM = QuoteGrid.GetQRM(oldQRMs, r, o);

					r.UserData = QRM;

					if (MTSettings.IsDevEnvironment) Trace.WriteLine($"** OptionRiskWindow COMBO DATA: QRM PopulateRows for {QRM.GridSymbol.Symbol}  : GridSymbol.ItemID={QRM.GridSymbol.ItemID}, InstanceID={QRM.SymbolData?.InstanceID}  Bid={QRM.SymbolData?.Bid}   Ask={QRM.SymbolData?.Ask}", "ORADEBUG");

					r["SYMBOL"] = o.Symbol;
					r["RowChecked"] = o.Enabled;
					r["BUYSELL"] = o.BuySell ? "Buy" : "Sell";
					r["QUANTITY"] = o.Qty;
					r["PRICE"] = o.AtPrice;

					// Every row gets the cancel image. The trade image is set only when ORA
					// trading is disabled, matching the TRD_COMMAND column hidden above.
					Grid.SetCellImage(r.Index, Grid.Cols["COMMAND"].Index, cmdImageCancel);
					if(!ORATradingEnabled)
						Grid.SetCellImage(r.Index, Grid.Cols["TRD_COMMAND"].Index, cmdImageTrade);

				}

				if (selRow >= Grid.Rows.Fixed && selRow < Grid.Rows.Count)
				{
					Grid.Row = selRow;
					Grid.ScrollPosition = sp;
				}

				QuoteGrid.ResetRowNum();
				QuoteGrid.UpdateRowAsync(false);
				QuoteGrid.UpdateRow(null);
				QuoteGrid.ResizeSymbolColumn();

				// Streaming is subscribed only after every row is bound to its manager.
				StreamSubscribe(false, true);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
			finally
			{
				// The chart, combined symbol data and slider are refreshed even when filling the
				// rows failed.
				QuoteGrid.DisposeQRMs(oldQRMs);
				Grid.EndUpdate();

				ResetTheChart();
				UpdateComboSymData();
				priceSlider.ResetMaxRightWidth();
			}

		}

		/// <summary>
		/// Rebuilds the combined symbol from the enabled legs only. Quantity is signed by side, so
		/// Buy 3 adds +3 and Sell 3 adds -3.
		/// </summary>
		private void UpdateComboSymData()
		{
			try
			{
				comboSymData.ClearSymbols();

				List<OptionRiskInfo> op = new List<OptionRiskInfo>(Opt);


				foreach (var o in op)
				{
					if (o.Enabled)
						comboSymData.AddUpdateBaseSymbol(o.Symbol, o.QTY * (o.BuySell ? 1 : -1), o.SymData as PRIRONOR.StoredData.SymbolData);
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}
	}
}
