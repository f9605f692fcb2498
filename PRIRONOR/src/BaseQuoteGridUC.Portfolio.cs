#region Imports
using C1.Win.C1FlexGrid;
using C1.Win.C1List;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static PRIRONOR.MTContentWindow;
using static PRIRONOR.MTSettings;
using static PRIRONOR.Util.MTLogging;
#endregion

namespace PRIRONOR
{
	/// <summary>
	/// NOTE: Follow rules for setting Group ID column.  Upon re-sort of group nodes, CustRow will NOT be updated.
	///       Hence, Group ID must be sortable and immutable.  That is the value must never change when the grid
	///       is repopulated.  Example: For Watch List, we need to use the Watch List ID, not name/caption, 
	///       because a user can change the name in between sorts.
	/// </summary>
	public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, PRIRONOR.Util.IUIThreading
	{
		#region Scan-Related

		#region Scan Manager

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScanManager ScanManager
		{
			get
			{
				if (_scanManager == null)
				{
					if (MTLogging.Level(10))
						Trace.WriteLine(String.Format("CREATING SCAN MANAGER:  CREATED FOR: WinID={0} : {1}", MTParent?.WinID, MTParent?.SafeText), "SCAN");
					if (Interlocked.CompareExchange(ref _scanManager, new ScanManager(this), null) == null)
					{
						_scanManager.ScanStarted += ScanManager_ScanStarted;
						_scanManager.ScanStopped += ScanManager_ScanStopped;
					}
				}
				return _scanManager;
			}
		}
		public bool ScanManagerInitialized
		{
			get { return _scanManager != null; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowNodeCounts
		{ get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Shared.CustProcessCmdKeyHandler CustProcessCmdKey
		{
			get { return Grid.CustProcessCmdKey; }
			set
			{
				Grid.CustProcessCmdKey = value;
				if (_tileControl != null)
					_tileControl.CustProcessCmdKey = value;
			}
		}
		#endregion

		#endregion


		private void ScanManager_ScanStopped(object sender, EventArgs e)
		{
			if (DDManager == null) return;
			DDManager.AllowRowMove = true;
			DDManager.UseTrashCanRows = true;
		}

		private void ScanManager_ScanStarted(object sender, EventArgs e)
		{
			DDManager.AllowRowMove = false;
			DDManager.UseTrashCanRows = false;
		}

		public virtual bool SetPortfolio(PortfolioBase value)
		{
			if (MTParent.IsClosed) return false;
			if (!UsePortfolios) return true;
			try
			{
				bool bRet;
				if (ReferenceEquals(_portfolio, value))
				{
					if (GRID_DisplayTypePerPortfolio && _portfolio != null)
					{
						SetDisplayType(_portfolio.DisplayType);
						TileBackgroundBasedOnChange = _portfolio.TileBackgroundBasedOnChange;
					}
					return true;
				}
				SavePortfolio();
				bool wasActive = QuotesActive;
				QuotesActive = false;

				if (_portfolio != null)
				{
					_portfolio.ItemsChanged -= BasePort_ItemsChanged;
				}

				if (value == null)
				{
					if (_portfolio != null)
						_portfolio.ItemsChanged += BasePort_ItemsChanged;
					QuotesActive = wasActive;
					return false;
				}

				// Prior to making the changes we need to make sure that we are allowed to leave this window.
				bRet = MTParent.ChangeSymbol(value.PortID);
				if (bRet)
				{
					_portfolio = value;
					_portfolio.UpdateLastUsed();
					DDManager.AllowRowDragging = _portfolio.CanReorder;
					DDManager.UseTrashCanRows = _portfolio.CanDelete;
					if (GRID_DisplayTypePerPortfolio)
					{
						SetDisplayType(_portfolio.DisplayType);
						TileBackgroundBasedOnChange = _portfolio.TileBackgroundBasedOnChange;
					}

					var settings = MTSettings.GetWindowSettings(MTContentWindow.GenerateStoredID(MTParent.GetType(), MTParent.Symbol, MTParent.InstanceID)) as MTLayoutQuoteGrid;
					if (settings != null)
					{
						SetInlineChartPeriod(settings.InlineChartHist, settings.InlineChartPeriod);
						CurrentView = settings.CurrentView;
						if (MTParent.IsLoaded)
						{
							if (PopulateColumns == null)
							{
								throw new ArgumentNullException("PopulateColumns", "PopulateColumns delegate has not been configured");
							}
							SetColorScheme(settings.ColorSchemeID);
							PopulateColumns();
							UpdateColumnsAfterColorSet();
							FirstNonfixedColumn = -1;
							OnColumnsChanged();
						}
					}
					SetCaption(_portfolio.Name);

					// Now that we have set everything up we can populate it.
					PopulateRowsAsync(PortfolioGetSymbols(), true, false);
					
					SetSortColumn(false);

					StreamRefreshInterval = _portfolio.RefreshInterval;

					if (string.IsNullOrWhiteSpace(_portfolio.StreamerID))
					{
						StreamerID = MTSettings.LastL1SourceID;
					}
					else
					{
						StreamerID = _portfolio.StreamerID;
						MTSettings.LastL1SourceID = _portfolio.StreamerID;
					}
					QuotesActive = _portfolio.QuotesActive;
					AutoRefreshTimeFrameID = _portfolio.RefreshTimeFrameID;
				}
				else
				{
					// If we fail we need to revert everything back to the way it was.
					// The results are based on which mode we are in.
					QuotesActive = wasActive;
				}
				// IMPORTANT:  We must attach to Items changed prior to setting the chart, other wise we will never get the IQRM
				// This is why we now set this event only after the Portfolio loads / passes OK.
				_portfolio.ItemsChanged += BasePort_ItemsChanged;
				return bRet;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			finally
			{
				if (_portfolio != null)
				{
					MTParent.Symbol = new MTSymbol(Portfolio.PortID, Portfolio.Name);
				}
			}
			return false;
		}

		public virtual void SavePortfolio()
		{
			if (_portfolio == null) return;
			_portfolio.StreamerID = StreamerID;
			_portfolio.QuotesActive = QuotesActive && StreamRefreshInterval != PassiveRefreshInterval;
			_portfolio.RefreshTimeFrameID = AutoRefreshTimeFrameID;
			_portfolio.DisplayType = DisplayType;
			_portfolio.TileBackgroundBasedOnChange = TileBackgroundBasedOnChange;
		}

		private List<KeyValuePair<bool, bool>> GetHighlightValues()
		{
			List<KeyValuePair<bool, bool>> ret = new List<KeyValuePair<bool, bool>>();
			for (int i = 0; i < Grid.Cols.Count; i++)
			{
				ret.Add(new KeyValuePair<bool, bool>(Grid.Cols[i].IsBold(), Grid.Cols[i].IsHighlighted()));
			}
			return ret;
		}

		private void RestoreHighlightValues(List<KeyValuePair<bool, bool>> values)
		{
			if (values == null || values.Count == 0)
				return;
			MTDelayedAction.DelayedAction(10, () =>
			{
				if ((this.IsDisposed) || this.MTParent == null || this.MTParent.IsClosed || this.MTParent.IsDisposed)
					return;
				bool locked = MTManagedWindow.UseC1Lock;
				if (locked)
					Monitor.Enter(MTManagedWindow.C1Lock);
				try
				{
					for (int i = 0; i < values.Count; i++)
					{
						if (!values[i].Key && !values[i].Value)
						{
							continue;
						}
						HightlightColumn(Grid.Cols[i], values[i].Key, values[i].Value, NotifyChanged: false, forceUpdate: true);
					}
				}
				finally
				{
					if (locked) Monitor.Exit(MTManagedWindow.C1Lock);
				}
			}, $"RestoreHighlightValues  WinID={MTParent?.WinID}", null, GetSyncContext);
		}

		/// <summary>Applies a scheme object by its ID; null takes the application's first scheme
		/// (ColorSchemes[null] falls back to it), which is what Parent_LoadCompleted wants.</summary>
		public void SetColorScheme(ColorScheme newColors)
		{
			SetColorScheme(newColors?.ID);
		}

		public virtual void SetColorScheme(string colorSchemeID)
		{
			if ((this.IsDisposed) || this.MTParent == null || this.MTParent.IsClosed || this.MTParent.IsDisposed)
				return;
			int top = Grid.TopRow;
			string origColorSchemeID = Grid.ColorSchemeID;
			List<KeyValuePair<bool, bool>> oldvalues = null;
			bool locked = MTManagedWindow.UseC1Lock;
			if (locked)
				Monitor.Enter(MTManagedWindow.C1Lock);
			try
			{
				oldvalues = GetHighlightValues();
				Grid.SetColorScheme(colorSchemeID);
			}
			finally
			{
				if (locked) Monitor.Exit(MTManagedWindow.C1Lock);
			}
			UpdateDisplayFormats();
			UpdateTileChartColorScheme(Grid.CurrentColorScheme);
			Grid.TopRow = top;
			if (MTParent != null && MTParent.IsLoaded)
			{
				if (DisplayType != BaseQuoteGridDisplayType.Grid)
					PopulateRowsAsync(false);
			}
			if (ShowImbalances)
			{
				StyleImbalanceBuy = Grid.Styles.Add("Imb_Buy");
				StyleImbalanceBuy.MergeWith(Grid.StyleLastPriceRangeFore);
				StyleImbalanceBuy.BackColor = Grid.CurrentColorScheme.LastPriceRangeHigh;
				StyleImbalanceBuy.ForeColor = Color.Black;
				StyleImbalanceBuy.Font = new Font(StyleImbalanceBuy.Font,FontStyle.Bold);
				StyleImbalanceBuy.TextAlign = TextAlignEnum.CenterCenter;

				StyleImbalanceSell = Grid.Styles.Add("Imb_Sell");
				StyleImbalanceSell.MergeWith(Grid.StyleLastPriceRangeFore);
				StyleImbalanceSell.BackColor = Grid.CurrentColorScheme.LastPriceRangeLow;
				StyleImbalanceSell.ForeColor = Color.Black;
				StyleImbalanceSell.Font = new Font(StyleImbalanceBuy.Font, FontStyle.Bold);
				StyleImbalanceSell.TextAlign = TextAlignEnum.CenterCenter;
			}

			UpdateColumnsAfterColorSet();
			if (this.DisplayType == BaseQuoteGridDisplayType.Grid && MTParent != null && MTParent.IsLoaded)
			{
				RestoreHighlightValues(oldvalues);
			}
		}

		protected virtual void UpdateColumnsAfterColorSet()
		{
			foreach (Column c in Grid.Cols)
			{
				QuoteColumnManager cm = c.UserData as QuoteColumnManager;

				if (cm != null)
				{
					if (cm.MTCol.DataType == typeof(string)) c.TextAlign = TextAlignEnum.LeftCenter;
					if (cm.MTCol.DataType == typeof(Int32) || cm.MTCol.DataType == typeof(Int64)) c.TextAlign = TextAlignEnum.RightCenter;
				}
			}
		}

		private void UpdateTileChartColorScheme(ColorScheme value)
		{
			if (DisplayType == BaseQuoteGridDisplayType.Grid) return;
			if (tileHandler == null || !tileHandler.IncludeChart) return;
			foreach (Row r in Grid.Rows)
			{
				QuoteRowManager qrm = r.UserData as QuoteRowManager;
				if (qrm == null || qrm.Chart == null) continue;
				qrm.Chart.ColorScheme = value;
			}
		}

		public virtual bool Copy(bool symbolsOnly)
		{
			try
			{
				var rValue = GridGetDragData(Grid, true, symbolsOnly);
				if (rValue == null) return false;
				Clipboard.SetDataObject(rValue, true, 5, 100);
				return true;
			}
			catch (Exception)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "The requested Clipboard operation did not succeed");
				Trace.WriteLine(String.Format("BaseQuoteGridUC.Copy - ERROR: rows {0}-{1} Stack Trace: \r\n{2}", Grid.Selection.TopRow,
						Grid.Selection.BottomRow, MiscUtil.GetStackTrace(10)));
			}
			return false;
		}

		public virtual bool Cut()
		{
			if (!Copy(false)) return false;
			if ((Portfolio != null && Portfolio.CanDelete) || AllowNonPortEdit) Delete();
			return true;
		}

		public bool Delete()
		{
			if (!Grid.IsSelectionValid) return false;
			int first = Grid.Selection.TopRow;
			int last = Grid.Selection.BottomRow;

			// DELETE ONLY VISIBLE ROWS ... So if someone is filtering, they will only get the rows that are currently visible
			IEnumerable<int> ids = Grid.Rows.Cast<Row>().Where(r => r.Visible && r.UserData is QuoteRowManager && IsSymbolRow(r) && r.Index >= first && r.Index <= last).Select(r => r.Index);
			RemoveRows(ids);
			return true;
		}

		public bool Paste()
		{
			IDataObject iData = Clipboard.GetDataObject();
			if (iData == null) return false; // Nothing to paste
			if (iData.GetDataPresent("Text"))
			{
				string text = ((string)iData.GetData("Text")).Trim(new char[] { ' ', '\t', '\r', '\n' });
				if (text.StartsWith("{") || text.StartsWith("[")) return false;
			}
			int custRowIndex = Grid.Row;
			if (DateTime.UtcNow < OffRowClickTTL)
			{
				custRowIndex = Math.Max(Grid.Row, Grid.Rows.Count - 1);
				if (MTLogging.Level(10))
					Trace.WriteLine(String.Format("BaseQuoteGridUC.Paste OFF ROW CLICK handling: custRowIndex={0} Grid.Row={1}", custRowIndex, Grid.Row));
			}
			DDManager.OnPaste(Grid, GridDropHandler, custRowIndex);
			return true;
		}

		public void SelectAll()
		{
			if (!(Grid.Rows.Count > Grid.Rows.Fixed)) return;
			int top = Grid.Rows.Fixed;
			int bottom = Grid.Rows.Count - 1;
			if (UseGroups)
			{
				if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
					top++;
				else
					bottom--;
			}
			// Handle abnormal groups
			top = Math.Min(top, Grid.Rows.Count - 1);
			bottom = Math.Max(bottom, Grid.Rows.Fixed);
			// We need to make sure that there are symbols at the boundaries that actually changed.
			if (!IsSymbolRow(Grid.Rows[top])) top++;
			if (!IsSymbolRow(Grid.Rows[bottom]) && !(Grid.Rows[bottom].UserData is MTTradeTransaction)) bottom--;
			// Adjust again in case an edge case exists (Grid has 1-2 rows)
			top = Math.Min(top, Grid.Rows.Count - 1);
			bottom = Math.Max(bottom, Grid.Rows.Fixed);
			Grid.Row = top;
			Grid.RowSel = bottom;
		}

		protected List<PortItem> GetCurrentSymbolList()
		{
			if (Grid.Nodes.Count() == 0) return new List<PortItem>();
			try
			{
				List<PortItem> symbols = new List<PortItem>();

				List<C1.Win.C1FlexGrid.Node> nodes = new List<C1.Win.C1FlexGrid.Node>();
				if (Grid.Nodes.Count() == 0) return symbols;
				if (Grid.Nodes[0].Nodes.Count() == 0) nodes.Add(Grid.Nodes[0]);
				else
				{
					int index = colGroupID.Index;
					nodes = Grid.Nodes[0].Nodes.Cast<C1.Win.C1FlexGrid.Node>().OrderBy(n => n.Row.Index).ToList();
				}

				foreach (C1.Win.C1FlexGrid.Node node in nodes)
				{
					var innerRange = node.GetCellRange();
					var top = innerRange.TopRow;
					var bottom = innerRange.BottomRow;
					// Skip subtotals
					if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData) top++;
					else bottom--;
					var newSymbols = Grid.Rows.Cast<Row>()
						.Where(r => r.UserData is QuoteRowManager && r.Index >= top && r.Index <= bottom)
						.OrderBy(r => ((QuoteRowManager)r.UserData).PortItemSymbol.Pos)
						.Select(r => ((QuoteRowManager)r.UserData).PortItemSymbol);
					symbols.AddRange(newSymbols);
					if (node.Level > 0) symbols.Add(((QuoteRowManager)node.Row.UserData).PortItemSymbol);
				}
				if (symbols.Count > 0 && symbols[0].IsSeparator) symbols.RemoveAt(0);
				return symbols;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("BaseQuoteGrid.GetCurrentSymbolList - ERROR: {0}", ex.Message), null, ex, "GRID");
#if DEBUG
				Trace.WriteLine(String.Format("{0}.GetCurrentSymbolList - ERROR: {1}", this.GetType().Name, MiscUtil.GetStackTrace(10)));
#endif
			}
			return null;
		}

		internal List<PortItem> GetSymbolList(bool visibleOnly = false)
		{
			if (Grid.Nodes.Count() == 0) return new List<PortItem>();
			try
			{
				int sIndex = colDefSort.Index;
				int gIndex = colGroupID?.Index ?? sIndex;
				List<PortItem> symbols = new List<PortItem>();

				List<C1.Win.C1FlexGrid.Node> nodes = new List<C1.Win.C1FlexGrid.Node>();
				if (Grid.Nodes.Count() == 0) return symbols;
				if (Grid.Nodes[0].Nodes.Count() == 0) nodes.Add(Grid.Nodes[0]);
				else
				{
					nodes = Grid.Nodes[0].Nodes.Cast<C1.Win.C1FlexGrid.Node>().OrderBy(n => n.Row[gIndex]).ToList();
				}

				foreach (C1.Win.C1FlexGrid.Node node in nodes)
				{
					var innerRange = node.GetCellRange();
					var top = innerRange.TopRow;
					var bottom = innerRange.BottomRow;
					// Skip subtotals
					if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData) top++;
					else bottom--;
					var newSymbols = Grid.Rows.Cast<Row>()
						.Where(r => r.UserData is QuoteRowManager && r.Index >= top && r.Index <= bottom && (!visibleOnly || r.Visible) && ((QuoteRowManager)r.UserData).GridSymbol is PortItem)
						.OrderBy(r => r[gIndex])
						.ThenBy(r => r[sIndex])
						.Select(r => ((QuoteRowManager)r.UserData).PortItemSymbol);
					symbols.AddRange(newSymbols);
					if (node.Level > 0) symbols.Add(((QuoteRowManager)node.Row.UserData).PortItemSymbol);
				}
				if (symbols.Count > 0 && symbols[0].IsSeparator) symbols.RemoveAt(0);
				return symbols;
			}
			catch (Exception ex)
			{
				StringBuilder detailLog = new StringBuilder();
				detailLog.AppendFormat("IsLoaded={0}", this.IsLoaded);
				if (this.ParentForm != null)
					detailLog.AppendFormat(" Parent type={0} name={1}", this.ParentForm.GetType().FullName, MTParent?.SafeText);
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"BaseQuoteGrid.GetSymbolList - ERROR for {detailLog}: {ex.Message}", null, ex, "GRID");
				Trace.WriteLine(String.Format("BaseQuoteGrid.GetSymbolList - ERROR: Stack Trace: \r\n{0}", MiscUtil.StackTrace));
			}
			return null;
		}
	}
}
