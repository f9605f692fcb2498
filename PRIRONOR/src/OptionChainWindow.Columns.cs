/*
 * Loads and applies option chain column layouts, builds the columns of the left, right and center
 * quote grids, and starts row population across all three grids. A layout loaded from disk goes to
 * the left grid as is and to the right grid mirrored when MirrorView is set, and then both grids
 * are repopulated. The collapse-most flags are set by PopulateRowsAsync; PopulateRowsLeft and
 * PopulateRowsRight read and clear their own flag, and put it back if their population pass
 * reports failure. Column building runs under each grid's CellUpdateLock, inside
 * BeginUpdate/EndUpdate, and sets CanPopulateRows once the grid's columns are configured.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1FlexGrid.Util.BaseControls;
using ScrollableControl = C1.Win.C1FlexGrid.Util.BaseControls.ScrollableControl;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1Themes;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using Newtonsoft.Json;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using WebSocketSharp;

namespace PRIRONOR;

public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
{
	/// <summary>
	/// Shows an open dialog for layout files and applies the chosen file through the string
	/// overload. Only a successful load is added to the recent-files list.
	/// </summary>
	private void LoadColLayout()
	{
		using OpenFileDialog openFileDialog = new OpenFileDialog();
		((FileDialog)openFileDialog).AddExtension = true;
		((FileDialog)openFileDialog).DefaultExt = "OptChainColLayout";
		((FileDialog)openFileDialog).Filter = $"Option Chain Column Layouts (*.{"OptChainColLayout"})|*.{"OptChainColLayout"}|All files (*.*)|*.*";
		((FileDialog)openFileDialog).FilterIndex = 1;
		((FileDialog)openFileDialog).RestoreDirectory = false;
		// Only the first use of a file dialog starts in the user save path; after the first OK the
		// flag is cleared.
		if (MTSettings.FileDlgFirstTime)
		{
			((FileDialog)openFileDialog).InitialDirectory = MTSettings.UserSavePath;
		}
		DialogResult dialogResult = DialogResult.Cancel;
		// Every registered window is disabled while the modal dialog is open, and the finally
		// block enables them again even if ShowDialog throws.
		MTManagedWindow.RegWinManager.AllWindowsEnable(base.WinID, false);
		try
		{
			BringToFrontSafe(false, false, false, false);
			dialogResult = ((CommonDialog)openFileDialog).ShowDialog();
		}
		finally
		{
			MTManagedWindow.RegWinManager.AllWindowsEnable(base.WinID, true);
		}
		if (dialogResult == DialogResult.OK)
		{
			MTSettings.FileDlgFirstTime = false;
			if (LoadColLayout(((FileDialog)openFileDialog).FileName))
			{
				MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptChainColLayout, ((FileDialog)openFileDialog).FileName);
			}
		}
	}

	/// <summary>
	/// Returns true only when the file yields a ColumnView and both side grids have been rebuilt
	/// from it. An object of any other type shows an error dialog and returns false. A missing file
	/// is logged at low severity and any other exception at medium severity; neither shows a
	/// dialog.
	/// </summary>
	private bool LoadColLayout(string FileName)
	{
		try
		{
			if (MTFiles.LoadObjectFile<ColumnView>(FileName) is ColumnView columnView)
			{
				// inCurrentViewChanged stays true while both CurrentView assignments and
				// repopulations run, and the finally block resets it even when one of them throws.
				inCurrentViewChanged = true;
				try
				{
					LeftGridUC.CurrentView = columnView;
					// The right grid gets the mirrored copy when MirrorView is set, so one layout
					// file serves both sides of the chain.
					RightGridUC.CurrentView = (MirrorView ? columnView.Mirror() : columnView);
					LeftGridUC.RepopulateEverything();
					RightGridUC.RepopulateEverything();
				}
				finally
				{
					inCurrentViewChanged = false;
				}
				return true;
			}
			TaskDialog.TaskDialog.ShowTaskDialogBox(null, $"{"ChartPattern Trader"} - Unable to load the Option Chain Column Layouts", "The specified Column Layout could not be loaded", $"Unable to load the Option Chain Column Layout from file: \"{FileName}\"", null, null, null, null, null, TaskDialog.eTaskDialogButtons.OK, TaskDialog.eSysIcons.Error);
		}
		catch (FileNotFoundException ex)
		{
			MTErrorObj mTErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"Unable to load the Option Chain Column Layout file \"{FileName}\".  The file is no longer at the specified location.", null, ex);
			MTError.AddError(mTErrorObj);
		}
		catch (Exception ex2)
		{
			MTErrorObj mTErrorObj2 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"Unable to load the Option Chain Column Layout file \"{FileName}\".  An error occurred: {ex2.Message}", null, ex2);
			MTError.AddError(mTErrorObj2);
		}
		return false;
	}

	/// <summary>
	/// PriceOnly skips the rebuild of spreads, strikes, both expiry lists and side panel
	/// visibility, and only repopulates the rows of the three grids. Resubscribe is passed to the
	/// left and right grids but not to the center grid.
	/// </summary>
	private void PopulateRowsAsync(bool Resubscribe = false, bool collapseMost = false, bool PriceOnly = false)
	{
		if (!PriceOnly)
		{
			PopulateSpreads();
			PopulateStrikes();
			PopulateExpire(1);
			PopulateExpire(2);
			ShowSideTables();
			// These flags are picked up later; PopulateRowsLeft and PopulateRowsRight read and
			// clear theirs on their next pass.
			if (collapseMost)
			{
				collapseMostLeft = true;
				collapseMostCenter = true;
				collapseMostRight = true;
			}
		}
		LeftGridUC.PopulateRowsAsync(Resubscribe);
		RightGridUC.PopulateRowsAsync(Resubscribe);
		CenterGridUC.PopulateRowsAsync();
	}

	/// <summary>
	/// Works out which side panels the current strategy needs, then applies that on the UI thread.
	/// When the strategy has neither side, the method returns early and leaves the panels as they
	/// are.
	/// </summary>
	private void ShowSideTables()
	{
		bool hasLeft = CurrentChainStrategy.HasLeft;
		bool hasRight = CurrentChainStrategy.HasRight;
		if (!hasLeft && !hasRight)
		{
			return;
		}
		UIPost(delegate
		{
			if (!this.IsClosed && !((Control)this).IsDisposed)
			{
				bool changed = false;
				// ResizePanels runs only when at least one panel actually changes visibility, so a
				// repeated call with the same sides does no layout work.
				changed = changed || hasLeft != ((Control)splitPanelLeft).Visible;
				changed = changed || hasRight != ((Control)splitPanelRight).Visible;
				if (changed)
				{
					((Control)splitPanelLeft).Visible = hasLeft;
					((Control)splitPanelRight).Visible = hasRight;
					ResizePanels();
				}
			}
		});
	}

	private void PopulateRowsSync(bool Resubscribe = false)
	{
		LeftGridUC.PopulateRowsSync(Resubscribe);
		RightGridUC.PopulateRowsSync(Resubscribe);
		CenterGridUC.PopulateRowsSync();
	}

	/// <summary>
	/// Matches the call/put ribbon buttons to the sides the current strategy supports. The window
	/// state is checked again inside the posted delegate because the window may close before it
	/// runs.
	/// </summary>
	private void PopulateSides()
	{
		if (this.IsClosed || this.IsDisposed)
		{
			return;
		}
		UIPost(delegate
		{
			if (!this.IsClosed && !this.IsDisposed && CurrentChainStrategy != null)
			{
				OptionSide sides = CurrentChainStrategy.GetSides();
				if (sides == OptionSide.None)
				{
					((RibbonItem)ribToobarCallPut).Visible = false;
					return;
				}
				((RibbonItem)ribToobarCallPut).Visible = true;
				((RibbonItem)ribBtOptionSideAll).Visible = (sides & OptionSide.All) != OptionSide.None;
				((RibbonItem)ribBtOptionSideCall).Visible = (sides & OptionSide.Call) != OptionSide.None;
				((RibbonItem)ribBtOptionSidePut).Visible = (sides & OptionSide.Put) != OptionSide.None;
				// If All was pressed but the strategy no longer offers it, Call is pressed instead
				// when available. Otherwise, when ChainSide is All, the All button is made to show
				// as pressed.
				if (ribBtOptionSideAll.Pressed && !((RibbonItem)ribBtOptionSideAll).Visible && ((RibbonItem)ribBtOptionSideCall).Visible)
				{
					ribBtOptionSideCall.Pressed = true;
				}
				else if (ChainSide == OptionSide.All && !ribBtOptionSideAll.Pressed)
				{
					ribBtOptionSideAll.Pressed = true;
				}
			}
		});
	}

	private void PopulateColumnsLeft()
	{
		_populateColumns(LeftGridUC);
	}

	private void PopulateColumnsRight()
	{
		_populateColumns(RightGridUC);
	}

	/// <summary>
	/// Rebuilds the center grid as one header row whose leading static columns are fixed and whose
	/// dynamic columns follow. Each caption comes from the strategy by column index.
	/// </summary>
	private void PopulateColumnsCenter()
	{
		BaseQuoteGridUC centerGridUC = CenterGridUC;
		int NumViewColumns = 0;
		int NumColumnsCreated = 0;
		int NumActualColumns = 0;
		lock (centerGridUC.Grid.CellUpdateLock)
		{
			((ScrollableControl)centerGridUC.Grid).BeginUpdate();
			int colIndex = 0;
			try
			{
				((C1FlexGridBase)centerGridUC.Grid).Clear();
				int numCenterColumnsStatic = CurrentChainStrategy.GetNumCenterColumnsStatic();
				int numCenterColumnsDynamic = CurrentChainStrategy.GetNumCenterColumnsDynamic();
				((RowColCollection)((C1FlexGridBase)centerGridUC.Grid).Cols).Count = numCenterColumnsStatic + numCenterColumnsDynamic;
				((RowColCollection)((C1FlexGridBase)centerGridUC.Grid).Rows).Count = 1;
				((RowColCollection)((C1FlexGridBase)centerGridUC.Grid).Cols).Fixed = numCenterColumnsStatic;
				((RowColCollection)((C1FlexGridBase)centerGridUC.Grid).Rows).Fixed = 1;
				foreach (Column item in (IEnumerable)((C1FlexGridBase)centerGridUC.Grid).Cols)
				{
					string centerCaption = CurrentChainStrategy.GetCenterCaption(item.Index);
					FormatCenterColumn(item, centerCaption);
				}
				// When the strategy has no dynamic columns, one hidden column is appended after
				// the fixed ones.
				if (numCenterColumnsDynamic == 0)
				{
					Column extraColumn = ((C1FlexGridBase)centerGridUC.Grid).Cols.Add();
					((RowCol)extraColumn).Visible = false;
				}
				centerGridUC.CanPopulateRows = true;
			}
			catch (InvalidOperationException e)
			{
				MTErrorObj mTErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
				MTError.AddError(mTErrorObj);
			}
			catch (Exception e2)
			{
				string context = $"colIndex={colIndex}, NumViewColumns={NumViewColumns}, NumColumnsCreated={NumColumnsCreated}, NumActualColumns={NumActualColumns}, Grid.Cols.Count={((RowColCollection)((C1FlexGridBase)centerGridUC.Grid).Cols).Count}";
				MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
				actions |= MTErrorObj.Actions.Log;
				MTErrorObj.ErrorTypes errorTypes = MTErrorObj.ErrorTypes.Error;
				MTErrorObj.Severities severities = MTErrorObj.Severities.Medium;
				MTErrorObj.Actions actions2 = actions;
				MTErrorObj error = new MTErrorObj(errorTypes, severities, actions2, null, null, e2, context);
				MTError.AddError(error);
			}
			finally
			{
				((ScrollableControl)centerGridUC.Grid).EndUpdate();
				// ResizeCenter runs in the finally block, so the center grid is resized even when
				// building its columns failed.
				ResizeCenter();
			}
		}
	}

	/// <summary>
	/// Center columns are fixed captions: they cannot be dragged, edited, resized or sorted, and
	/// Name and Caption share the same text.
	/// </summary>
	private void FormatCenterColumn(Column col, string colText)
	{
		col.Name = colText;
		col.Caption = colText;
		((RowCol)col).Visible = true;
		((RowCol)col).AllowDragging = false;
		((RowCol)col).AllowEditing = false;
		((RowCol)col).AllowResizing = false;
		col.AllowSorting = false;
	}

	/// <summary>
	/// Rebuilds one side grid's columns from its CurrentView. The existing row managers are
	/// disposed before the grid is cleared. callCount stops the retry: a
	/// non-InvalidOperationException failure on the first call (callCount 0) triggers exactly one
	/// more attempt with callCount 1.
	/// </summary>
	private void _populateColumns(BaseQuoteGridUC gridUC, int callCount = 0)
	{
		int numViewColumns = 0;
		int numColumnsCreated = 0;
		int NumActualColumns = 0;
		bool retry = false;
		if (this.IsDisposed || this.IsClosed)
		{
			return;
		}
		lock (gridUC.Grid.CellUpdateLock)
		{
			((ScrollableControl)gridUC.Grid).BeginUpdate();
			int colIndex = 0;
			try
			{
				List<QuoteRowManager> allQRMList = gridUC.GetAllQRMList();
				gridUC.LogQRMs(allQRMList, "DISPOSING - PopulateColumns");
				gridUC.DisposeQRMs(allQRMList);
				((C1FlexGridBase)gridUC.Grid).Clear();
				((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count = 1;
				// An empty view is filled with the default column set before validation, so the
				// grid never ends up with only its fixed columns.
				if (gridUC.CurrentView.Columns.Count < 1)
				{
					AllColumns.SetDefaultView(gridUC.CurrentView);
				}
				gridUC.AllColumns.Reset();
				// Invalid column entries are ignored during validation instead of causing a
				// failure.
				gridUC.CurrentView.Validate(gridUC.AllColumns, gridUC.AllColumns.ListType, ignoreInvalidColumns: true);
				ColParams symbolParams = gridUC.CurrentView.Columns.FirstOrDefault((ColParams X) => X.ID == "SYMBOL");
				// The count adds one column for SYMBOL if the view lacks it, one for TREEBASE if
				// it lacks it, and always one trailing dummy column. Example: 5 view columns that
				// include SYMBOL but not TREEBASE gives 0+1+1=2 extras and 7 columns: tree at 0,
				// symbol at 1, the other 4 at 2..5, dummy at 6.
				int extraColumns = ((symbolParams == null) ? 1 : 0) + ((gridUC.CurrentView.Columns.FirstOrDefault((ColParams X) => X.ID == "TREEBASE") == null) ? 1 : 0) + 1;
				((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count = gridUC.CurrentView.Columns.Count + extraColumns;
				((RowColCollection)((C1FlexGridBase)gridUC.Grid).Rows).Count = 1;
				((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Fixed = 2;
				((RowColCollection)((C1FlexGridBase)gridUC.Grid).Rows).Fixed = 1;
				numViewColumns = gridUC.CurrentView.Columns.Count;
				numColumnsCreated = gridUC.CurrentView.Columns.Count + extraColumns;
				NumActualColumns = ((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count;
				// A count mismatch is thrown so it reaches the general catch, which logs the
				// counters and allows the single retry.
				if (((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count != gridUC.CurrentView.Columns.Count + extraColumns)
				{
					throw new ApplicationException("Unable to create the columns needed for Option Chain View");
				}
				gridUC.colSymbol = null;
				gridUC.ResetCellImages();
				int colPos = 0;
				// The tree column always sits at index 0 and the symbol column at index 1,
				// matching the two fixed columns set above.
				Column treeColumn = ((C1FlexGridBase)gridUC.Grid).Cols[colPos++];
				treeColumn.Name = "TREEBASE";
				((RowCol)treeColumn).AllowResizing = false;
				treeColumn.AllowSorting = false;
				((RowCol)treeColumn).Visible = true;
				treeColumn.Width = 20;
				gridUC.colSymbol = ((C1FlexGridBase)gridUC.Grid).Cols[colPos++];
				gridUC.ConfigureColumn(gridUC.colSymbol, new ColParams("SYMBOL", 20, false));
				gridUC.colSymbol.Caption = "Symbol";
				((RowCol)gridUC.colSymbol).AllowResizing = false;
				gridUC.colSymbol.AllowSorting = false;
				CellStyle styleNew = ((RowCol)gridUC.colSymbol).StyleNew;
				styleNew.TextAlign = TextAlignEnum.LeftCenter;
				styleNew.ImageAlign = ImageAlignEnum.RightCenter;
				if (symbolParams != null)
				{
					// Bold and highlight settings are copied to the symbol column only when the
					// view contains a SYMBOL entry.
					gridUC.HightlightColumn(gridUC.colSymbol, symbolParams.Bold, symbolParams.Highlighted, false, false);
				}
				gridUC.DDManager.MaxDragColumn = gridUC.colSymbol.Index;
				// Dragging stops at the column just before the trailing dummy, so the dummy always
				// stays last.
				gridUC.DDManager.MaxDraggableColumn = ((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count - 2;
				int gridCol = ((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Fixed;
				// SYMBOL and TREEBASE entries in the view are skipped because those columns were
				// already placed at fixed positions 1 and 0; gridCol advances only for columns
				// actually configured.
				for (colIndex = 0; colIndex < gridUC.CurrentView.Columns.Count; colIndex++)
				{
					ColParams viewParams = gridUC.CurrentView.Columns[colIndex];
					if (!(viewParams.ID == "SYMBOL" || viewParams.ID == "TREEBASE"))
					{
						gridUC.ConfigureColumn(((C1FlexGridBase)gridUC.Grid).Cols[gridCol], viewParams);
						gridCol++;
					}
				}
				((RowCol)treeColumn).Visible = true;
				// The last column is the 1-pixel dummy with no caption.
				Column dummyColumn = ((C1FlexGridBase)gridUC.Grid).Cols[((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count - 1];
				((RowCol)dummyColumn).Visible = true;
				dummyColumn.Width = 1;
				dummyColumn.Caption = "";
				dummyColumn.Name = "DUMMY";
				((RowCol)dummyColumn).AllowDragging = false;
				((RowCol)dummyColumn).AllowResizing = false;
				dummyColumn.AllowSorting = false;
				gridUC.UpdateTickImages();
				gridUC.UpdateDisplayFormats();
				gridUC.CanPopulateRows = true;
				// The center grid gets no tree column. For the side grids, the tree column is set
				// under the shared C1Lock when that lock is enabled and the code is not running in
				// design mode.
				if (gridUC != CenterGridUC)
				{
					bool useLock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
					if (useLock)
					{
						Monitor.Enter(MTManagedWindow.C1Lock);
					}
					try
					{
						((C1FlexGridBase)gridUC.Grid).Tree.Column = ((RowCol)treeColumn).Index;
					}
					finally
					{
						if (useLock)
						{
							Monitor.Exit(MTManagedWindow.C1Lock);
						}
					}
				}
			}
			catch (InvalidOperationException e)
			{
				MTErrorObj mTErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
				MTError.AddError(mTErrorObj);
			}
			catch (Exception e2)
			{
				string context = $"colIndex={colIndex}, NumViewColumns={numViewColumns}, NumColumnsCreated={numColumnsCreated}, NumActualColumns={NumActualColumns}, Grid.Cols.Count={((RowColCollection)((C1FlexGridBase)gridUC.Grid).Cols).Count}";
				MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
				if (callCount > 0)
				{
					actions |= MTErrorObj.Actions.Log;
				}
				else
				{
					retry = true;
				}
				MTErrorObj.ErrorTypes errorTypes = MTErrorObj.ErrorTypes.Error;
				MTErrorObj.Severities severities = MTErrorObj.Severities.Medium;
				MTErrorObj.Actions actions2 = actions;
				MTErrorObj error = new MTErrorObj(errorTypes, severities, actions2, null, null, e2, context);
				MTError.AddError(error);
			}
			finally
			{
				((ScrollableControl)gridUC.Grid).EndUpdate();
			}
		}
		// The retry runs after the lock is released and EndUpdate has run, so the second attempt
		// starts from a fresh lock and update cycle.
		if (retry)
		{
			_populateColumns(gridUC, 1);
		}
	}

	/// <summary>
	/// Takes the collapse flag and clears it before populating, so only one pass uses it. If
	/// _populateRows returns false, the flag is put back for the next pass. symbolList is not read;
	/// the rows come from the strategy's left option groups.
	/// </summary>
	private void PopulateRowsLeft(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
	{
		bool collapseMost = collapseMostLeft;
		collapseMostLeft = false;
		DateTime startTime = DateTime.UtcNow;
		List<OptionChainStrategy.SideGroup> optionsLeft = CurrentChainStrategy.GetOptionsLeft();
		DateTime symbolsTime = DateTime.UtcNow;
		if (!_populateRows(LeftGridUC, optionsLeft, newSubtotalPosition, collapseMost))
		{
			collapseMostLeft = collapseMost;
		}
		DateTime endTime = DateTime.UtcNow;
		// Ticks are 100 ns, so dividing by 10000 gives milliseconds; for example, 25,000,000 ticks
		// is logged as 2500 ms. The SYMBOLS figure measures only the strategy call that returns
		// the option groups.
		if (MTLogging.Level(10) && MTSettings.IsDeveloper)
		{
			Trace.WriteLine($"POPULATE LEFT {CurrentChainStrategy.ChainType}, {(endTime.Ticks - startTime.Ticks) / 10000} ms, {endTime.Ticks - startTime.Ticks} ticks, SYMBOLS: {(symbolsTime.Ticks - startTime.Ticks) / 10000} ms, {symbolsTime.Ticks - startTime.Ticks} ticks");
		}
	}

	/// <summary>
	/// Right-side counterpart of PopulateRowsLeft: it uses collapseMostRight and the strategy's
	/// right option groups, and it also ignores symbolList.
	/// </summary>
	private void PopulateRowsRight(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
	{
		bool collapseMost = collapseMostRight;
		collapseMostRight = false;
		DateTime startTime = DateTime.UtcNow;
		List<OptionChainStrategy.SideGroup> optionsRight = CurrentChainStrategy.GetOptionsRight();
		DateTime symbolsTime = DateTime.UtcNow;
		if (!_populateRows(RightGridUC, optionsRight, newSubtotalPosition, collapseMost))
		{
			collapseMostRight = collapseMost;
		}
		DateTime endTime = DateTime.UtcNow;
		// This trace is gated on the development-environment setting, and unlike the left-side
		// trace it also logs the collapseMost value used.
		if (MTLogging.Level(10) && MTSettings.IsDevEnvironment)
		{
			Trace.WriteLine($"POPULATE RIGHT {CurrentChainStrategy.ChainType}, {(endTime.Ticks - startTime.Ticks) / 10000} ms, {endTime.Ticks - startTime.Ticks} ticks, SYMBOLS: {(symbolsTime.Ticks - startTime.Ticks) / 10000} ms, {symbolsTime.Ticks - startTime.Ticks} ticks collapseMost={collapseMost}");
		}
	}
}
