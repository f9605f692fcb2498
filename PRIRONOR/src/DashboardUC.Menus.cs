/*
 * Builds and handles the dashboard's menus: the data-clearing submenu, the layout toggles, and the
 * submenu items that open a tile or can be dragged onto the tile control. Dragging is a small
 * state machine shared through DragRect, DraggingItem and DragCursor: it is armed in
 * subMenu_MouseDown, started in subMenu_MouseMove, followed in OnMouseMove, and finished in
 * OnMouseUp, or cancelled by Escape or TurnOffDragging. OnLoad runs its setup once, guarded by
 * IsLoaded. That setup applies stored params, removes tiles and menu items the account or settings
 * do not allow, and, when not hosted, subscribes to the settings and trade events that refresh
 * tiles. GetParams and SetParams carry the layout (auto-minimize, small tiles, tile order) to and
 * from an MTLayoutLogo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Win.C1Ribbon;
using C1.Win.C1Tile;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class DashboardUC : BaseWinEditor, PRIRONOR.Config.IContentWin
	{
		/// <summary>
		/// Rebuilds the clear-data submenu from the intraday clear options: each key becomes an
		/// item's Tag and name suffix, and a "---" value becomes a separator. Items are cleared
		/// first, so an exception part-way through leaves a partial menu rather than duplicates.
		/// </summary>
		private void PopulateClearMenu(ToolStripItemCollection Items)
		{
			if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - PopulateClearMenu STARTING", "~INF~");
			Items.Clear();
			ToolStripItem item = null;
			try
			{
				var intraOptions = MTSettings.ClearDataIntradayOptions;
				foreach (KeyValuePair<int, string> kv in intraOptions)
				{
					if (kv.Value == "---")
					{
						Items.Add(new System.Windows.Forms.ToolStripSeparator());
					}
					else
					{
						item = new ToolStripMenuItem() { Tag = kv.Key, Text = kv.Value, Name = string.Format("Clear{0}", kv.Key) };
						item.Click += ClearAllItem_Click;
						Items.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - PopulateClearMenu FINISHED", "~INF~");
		}
		/// <summary>
		/// Accepts a Tag that is either an int, as set by PopulateClearMenu, or a numeric string;
		/// any other Tag, or a string that does not parse, returns without clearing anything.
		/// </summary>
		private void ClearAllItem_Click(object sender, EventArgs e)
		{
			try
			{
				var item = sender as ToolStripItem;
				if (item == null) return;
				int tag = 0;
				if (item.Tag is string)
				{
					if (!int.TryParse((string)item.Tag, out tag)) return;
				}
				else if (item.Tag is int)
				{
					tag = (int)item.Tag;
				}
				else return;
				MTSettings.ClearAllData(tag);
				OnListDropDownClosed();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		/// <summary>
		/// Flips the small-tile setting and mirrors it on the clicked item's check mark before
		/// resizing the tiles.
		/// </summary>
		private void useSmallTilesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UseSmallTiles = !UseSmallTiles;
			(sender as ToolStripMenuItem).Checked = UseSmallTiles;
			SetSmallIcons(UseSmallTiles);
		}
		private void resetDashboardLayoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ResetDashboardSettings();
		}
		/// <summary>
		/// Runs a tile's click action as if it had been clicked, using the current screen cursor
		/// position as the action location; an unknown tag does nothing.
		/// </summary>
		public void DoActionByTag(string Tag)
		{
			var t = GetTileByTag(Tag);
			if (t != null)
			{
				Point actionLocation = Cursor.Position;
				TileClickHandler(t, actionLocation);
			}
		}
		/// <summary>
		/// Dragging is turned off even after an error or an unknown tag, so a click always ends any
		/// half-started drag.
		/// </summary>
		private void subMenu_Click(object sender, EventArgs e)
		{
			try
			{
				var item = sender as ToolStripMenuItem;
				if (item == null || !(item.Tag is string) || string.IsNullOrWhiteSpace((string)item.Tag)) return;
				if (MTLogging.Level(10)) Trace.WriteLine(string.Format("subMenu_Click: name={0}, tag={1}", item.Name, item.Tag));
				var t = GetTileByTag((string)item.Tag);
				if (t != null)
				{
					Point itemCenter = Cursor.Position;
					Point actionLocation = itemCenter;
					TileClickHandler(t, actionLocation);
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			TurnOffDragging();
		}
		/// <summary>
		/// Only arms a drag; the drag itself starts in subMenu_MouseMove once the pointer leaves
		/// DragRect.
		/// </summary>
		private void subMenu_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				if (MainMenuDragEnabled)
				{
					var item = sender as ToolStripMenuItem;
					if (item == null || !(item.Tag is string) || string.IsNullOrWhiteSpace((string)item.Tag)) return;
					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("subMenu_MouseDown: name={0}, tag={1}, loc={2}", item.Name, item.Tag, e.Location));
					// The arming rectangle is the system drag size centred on the press point. For
					// example, a 4x4 drag size and a press at (10,8) give the rectangle (8,6,4,4);
					// small jitter inside it stays a click.
					var dragSize = SystemInformation.DragSize;
					Point pDrag = new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2));
					DragRect = new Rectangle(pDrag, SystemInformation.DragSize);
					DraggingItem = null;
				}
				else
				{
					DragRect = Rectangle.Empty;
					DraggingItem = null;
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		private void subMenu_MouseUp(object sender, MouseEventArgs e)
		{
			DragRect = Rectangle.Empty;
		}
		/// <summary>
		/// A drag starts only when one is armed (DragRect not empty), none is already running, and
		/// the pointer has left the armed rectangle.
		/// </summary>
		private void subMenu_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				var item = sender as ToolStripMenuItem;
				if (item == null || !(item.Tag is string) || string.IsNullOrWhiteSpace((string)item.Tag)) return;
				if ((DragRect != Rectangle.Empty) && (DraggingItem == null) && (!DragRect.Contains(e.Location)))
				{
					var tile = GetTileByTag(item.Tag as string);
					// Tags with no matching tile cannot be dropped, so the armed state is cleared
					// instead.
					if (tile == null)
					{
						TurnOffDragging();
						return;
					}
					DraggingItem = item;
					// Capturing the mouse on this control routes later moves and the release to
					// OnMouseMove and OnMouseUp, even while the menu still has focus.
					Capture = true;
					DragRect = Rectangle.Empty;
					Image dragimage = GetMenuItemImage(item);
					DragDropManager.SetDragImage(dragimage, 1);
					DragDropManager.InitialCursor = this.Cursor;
					// A tile that is already visible shows the no-drop cursor; a hidden tile shows
					// the copy cursor, because dropping it adds it to the dashboard.
					if (tile.Visible) DragCursor = DragDropManager.DragCursors[DragDropEffects.None];
					else DragCursor = DragDropManager.DragCursors[DragDropEffects.Copy];
					this.Cursor = DragCursor;
					if (!IsHosted)
					{
						// Climbs the OwnerItem chain to the top-level menu item and closes its
						// whole drop-down, so the open menus do not cover the drop target.
						ToolStripMenuItem ownerTSMI = DraggingItem;
						while ((ownerTSMI.OwnerItem != null) && (ownerTSMI.OwnerItem is ToolStripMenuItem))
						{
							ownerTSMI = ownerTSMI.OwnerItem as ToolStripMenuItem;
						}
						((ToolStripDropDownItem)ownerTSMI).HideDropDown();
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		/// <summary>
		/// Renders the item's text, with '&amp;' mnemonics removed, in 12-point Arial on a bitmap
		/// two pixels larger than the measured text and framed in black. For example, a measured
		/// size of 40.3 x 18.6 gives a 42 x 21 bitmap. The font is disposed here, but the caller
		/// owns the returned bitmap.
		/// </summary>
		public Image GetMenuItemImage(ToolStripMenuItem item)
		{
			if (item == null) return null;
			string text = item.Text.Replace("&", "");
			SizeF strSizF;
			var font = new Font("Arial", 12);
			try
			{
				strSizF = text.Measure(font);
				int width = Convert.ToInt32(strSizF.Width + 2);
				int height = Convert.ToInt32(strSizF.Height + 2);
				var bmp = new Bitmap(width, height);
				using (var graphics = Graphics.FromImage(bmp))
				{
					graphics.Clear(item.BackColor);
					graphics.DrawRectangle(Pens.Black, new Rectangle(0, 0, width, height));
					graphics.DrawString(text, font, Brushes.Black, 1, 1);
				}
				return bmp;
			}
			finally
			{
				if (font != null) font.Dispose();
			}
		}
		/// <summary>
		/// Resets every piece of drag state and restores the cursor saved when the drag began; it
		/// is safe to call when no drag is running.
		/// </summary>
		private void TurnOffDragging()
		{
			mainMenu.Capture = false;
			Capture = false;
			if (DragDropManager.InitialCursor != null) this.Cursor = DragDropManager.InitialCursor;
			DraggingItem = null;
			DragRect = Rectangle.Empty;
		}
		/// <summary>
		/// Completes a drag: the drop is applied only if the release point lies inside the tile
		/// control's bounds, and otherwise the drag is simply cancelled.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			try
			{
				if (DraggingItem != null)
				{
					// The dragged item is kept in a local before TurnOffDragging clears
					// DraggingItem, because the menu chain still has to be walked afterwards.
					ToolStripMenuItem ownerTSMI = DraggingItem;
					Point mp = e.Location;
					if (tileControl.Bounds.Contains(mp))
					{
						DragDropMenu(DraggingItem, mp);
					}
					TurnOffDragging();
					// In a hosted menu the drop-down chain is still open and is closed here;
					// otherwise the menus were already hidden when the drag started, so only the
					// list-closed handling runs.
					if (IsHosted)
					{
						while ((ownerTSMI.OwnerItem != null) && (ownerTSMI.OwnerItem is ToolStripMenuItem))
						{
							ownerTSMI = ownerTSMI.OwnerItem as ToolStripMenuItem;
						}
						((ToolStripDropDownItem)ownerTSMI).HideDropDown();
					}
					else OnListDropDownClosed();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		/// <summary>
		/// While dragging, the cursor shows the drag cursor over the tile control and the no-drop
		/// cursor anywhere else.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			try
			{
				if (DraggingItem != null)
				{
					Point mp = e.Location;
					if (tileControl.Bounds.Contains(mp)) this.Cursor = DragCursor;
					else this.Cursor = DragDropManager.DragCursors[DragDropEffects.None];
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		/// <summary>
		/// Escape cancels a running drag without dropping.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape && DraggingItem != null)
			{
				TurnOffDragging();
			}
		}
		/// <summary>
		/// Toggles the floating logo setting and then repositions and locates the logo, so the
		/// change is visible at once; errors here are shown to the user rather than only logged.
		/// </summary>
		private void showFloatingLogoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				MTSettings.ShowFloatingLogo = !MTSettings.ShowFloatingLogo;
				ParentLogo.Visible = MTSettings.ShowFloatingLogo;
				ParentLogo.PositionLogo(false);
				ParentLogo.ShowLocator();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
			}
		}
		/// <summary>
		/// All setup is skipped on later loads. IsLoaded is set in the finally block, so even a
		/// failed first load is not repeated.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Dashboard.OnLoad START"), "~INF~");
			try
			{
				if (!IsLoaded)
				{
					// The large cell size is captured only once, while cellWidthLarge is still 0;
					// SetParams performs the same capture if it runs before load.
					if (cellWidthLarge == 0)
					{
						cellWidthLarge = tileControl.CellWidth;
						cellHeightLarge = tileControl.CellHeight;
					}
					//We need to make the initial push from the reg now since the MTConentWin.Params
					//was not set (as OnSiteChanged has not fired yet)...
					if (Params != null && Params.Length > 0)
					{
						// A hosted dashboard also restores its tile order here, before the menu is
						// added and the menus are synced to the tiles.
						SetParams(Params[0] as MTLayoutLogo, true);
						if (IsHosted) LoadTileOrder();
					}
					// ADD MENU AFTER RETRIEVING THE TILE ORDER.
					if (IsHosted)
					{
						this.Controls.Add(mainMenu);
					}
					UpdateTileColors();
					if (MTSettings.ValidateAccountKey()) SelectedTradeAccount = MTSettings.GetTradeAccountByKey(MTSettings.DefaultTradeAccountKey);
					useSmallTilesToolStripMenuItem.Checked = UseSmallTiles;
					SetSmallIcons(UseSmallTiles);
					if (IsHosted) UpdateMenusFromTiles();
					// Each feature gate below removes the gated tile from the first tile group by
					// key and hides its menu item, so neither entry point remains.
					if (!MTSettings.AppAccount.ClearIndicatorsPermitted)
					{
						tileControl.Groups[0].Tiles.Remove("tileTESTReloadInd");
						testReloadIndToolStripMenuItem.Visible = false;
					}
					if (!MTSettings.AppOptionsEnabled)
					{
						tileControl.Groups[0].Tiles.Remove("tileOptionRisk");
						testReloadIndToolStripMenuItem.Visible = false;
					}
					if (!MTSettings.AppAccount.ReplayPermitted)
					{
						tileControl.Groups[0].Tiles.Remove("tileReplay");
						replayToolStripMenuItem.Visible = false;
					}
					// The test separator shows if either the developer flag or headline search
					// allows at least one test item beneath it.
					testToolStripSeparator.Visible = MTSettings.IsDeveloper || MTSettings.AllowHeadlineSearch;
					if (!MTSettings.IsDeveloper)
					{
						tileControl.Groups[0].Tiles.Remove("tileTESTLauncher");
						tileControl.Groups[0].Tiles.Remove("tileTEST");
						testLauncherToolStripMenuItem.Visible = false;
						testToolStripMenuItem.Visible = false;
					}
					else
					{
						testLauncherToolStripMenuItem.Visible = true;
						testToolStripMenuItem.Visible = true;
					}
					if (!MTSettings.AllowHeadlineSearch && !MTSettings.IsDeveloper)
					{
						tileControl.Groups[0].Tiles.Remove("testHeadlineSearch");
						testHeadlineSearchToolStripMenuItem.Visible = false;
					}
					if (!MTSettings.CryptoArbitragePermitted)
					{
						tileControl.Groups[0].Tiles.Remove("tileCryptoArbitrage");
						cryptoArbitrageToolstropMenuItem.Visible = false;
					}
					// A hosted dashboard takes its size and logo from its host, so those two
					// toggles are hidden.
					if (IsHosted)
					{
						useSmallTilesToolStripMenuItem.Visible = false;
						showFloatingLogoToolStripMenuItem.Visible = false;
					}
					Tile t = tileControl.Groups[0].Tiles["tileAlertEditor"];
					if (t != null)
					{
						// Builds square _palX-sized alert images with the indicator placed at the
						// right edge and centred vertically. For example, a size of 32 and a 12x12
						// indicator gives the point (20,10).
						int size = _palX;
						Image a = MTUtil.GetAlertIndicator(true, 0);
						Image b = MTUtil.GetAlertIndicator(false, 0);
						imageAlertActive = new Bitmap(size, size).MergeWith(a, Color.Transparent,
							new Point(size - a.Width, (size - a.Height) / 2));
						imageAlertPassive = new Bitmap(size, size).MergeWith(b, Color.Transparent,
							new Point(size - b.Width, (size - b.Height) / 2));
					}
					// Only the stand-alone dashboard listens to settings, alert, trade and
					// paintbar changes to keep its tiles current.
					if (!IsHosted)
					{
						MTSettings.Alerts.AlertTriggered += Alerts_AlertTriggered;
						MTSettings.Alerts.Items.ValueChanged += AlertItems_ValueChanged;
						MTSettings.Alerts.AlertLog.ItemsChanged += AlertLog_ItemsChanged;
						MTSettings.BackfillSourceChanged += MTSettings_BackfillSourceChanged;
						MTSettings.Portfolios.ValueChanged += Portfolios_ValueChanged;
						MTTradeManager.Current.TradeLog.ItemsChanged += TradeLog_ItemsChanged;
						MTSettings.TradeSites.ValueChanged += TradeSites_ValueChanged;
						Indicator.AvailablePaintbars.ItemsChanged += AvailablePaintbars_ItemsChanged;
					}
					if (MTTranslate.Enabled)
					{
						MTTranslate.Main.TranslateContainer(this, MTLanguages.SpanishLatinAmerica);
					}
				}
				base.OnLoad(e);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			finally
			{
				if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Dashboard.OnLoad END"), "~INF~");
				IsLoaded = true;
			}
		}
		/// <summary>
		/// Stand-alone: the menu checks are synced to the tiles whenever the control gets a parent.
		/// Hosted: it hooks the host form's closing events, but only if a parent form already
		/// exists at that point.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (Parent == null) return;
			// if toolstrip is hosted by something else (e.g. logo window), set toolstrip visibility and 
			// update toolstrip item checks when host is unloaded
			if (!IsHosted) // CHART VIEW ONLY:
			{
				UpdateMenusFromTiles();
			}
			else
			{
				if (ParentForm == null) return;
				ParentForm.FormClosing += ParentForm_FormClosing;
				ParentForm.FormClosed += ParentForm_FormClosed;
			}
		}
		#region STUFF OTHER THAN TRADE SITE INFORMATION (FROM MTDashboard.cs)...
		private void TradeLog_ItemsChanged(object sender, EventArgs e) { UpdateTradeLogTile(); }
		private void MTSettings_BackfillSourceChanged(object sender, PropertyChangedEventArgs e) { UpdateBackfillTiles(); }
		private void AlertLog_ItemsChanged(object sender, EventArgs e) { UpdateAlertLogTile(); }
		private void AlertItems_ValueChanged(object sender, ValueChangedEventArgs<string> e) { UpdateAlertEditorTile(); }
		private void Alerts_AlertTriggered(object sender, AlertTriggeredEventArgs e) { UpdateAlertEditorTile(); }
		/// <summary>
		/// A cleared portfolio list does not trigger a refresh; every other change type does.
		/// </summary>
		private void Portfolios_ValueChanged(object sender, ValueChangedEventArgs<string> e)
		{
			if (e.ChangeType != ValueChangeType.Cleared) UpdatePortfolioTiles();
		}
		/// <summary>
		/// Re-resolves the selected account by key, because the trade sites may have been replaced.
		/// If the account is gone, or none was selected, it falls back to the default account when
		/// that key validates. With trading unconfigured, the selection is cleared. The tile
		/// refresh is posted to the UI thread.
		/// </summary>
		private void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
		{
			if (!MTSettings.TradingIsConfigured) SelectedTradeAccount = null;
			else
			{
				if (SelectedTradeAccount != null) SelectedTradeAccount = MTSettings.GetTradeAccountByKey(SelectedTradeAccount.AccountKey);
				if (SelectedTradeAccount == null && MTSettings.ValidateAccountKey()) SelectedTradeAccount = MTSettings.GetTradeAccountByKey(MTSettings.DefaultTradeAccountKey);
			}
			UIPost((a) => { UpdateTradeTiles(); });
		}
		/// <summary>
		/// Only Added and Reset refresh the paintbar tile; Cleared and any other change type are
		/// ignored.
		/// </summary>
		private void AvailablePaintbars_ItemsChanged(object sender, ValueChangedEventArgs<string> e)
		{
			switch (e.ChangeType)
			{
				case ValueChangeType.Added:
				case ValueChangeType.Reset:
					UpdatePaintbarTile();
					break;
				case ValueChangeType.Cleared: break;
			}
		}
		/// <summary>
		/// Each delayed action below is created lazily. Interlocked.CompareExchange lets only the
		/// first creator publish its instance and configure it with the sync context, the error
		/// action and 200 ms delays; a losing caller's instance is discarded.
		/// </summary>
		private MTDelayedAction _delayedActionAlert = null;
		public MTDelayedAction DelayedActionAlert { get { if (_delayedActionAlert == null) if (Interlocked.CompareExchange(ref _delayedActionAlert, new MTDelayedAction(100, "DashboardAlertUpdates"), null) == null) { _delayedActionAlert.GetSyncContext = GetSyncContext; _delayedActionAlert.ErrorAction = MTErrorObj.Actions.ShowToUser; _delayedActionAlert.StartDelay = 200; _delayedActionAlert.RestartDelay = 200; } return _delayedActionAlert; } }
		private MTDelayedAction _delayedActionLocateReserve = null;
		public MTDelayedAction DelayedActionLocateReserve { get { if (_delayedActionLocateReserve == null) if (Interlocked.CompareExchange(ref _delayedActionLocateReserve, new MTDelayedAction(100, "DashboardLocateReseriveUpdates"), null) == null) { _delayedActionLocateReserve.GetSyncContext = GetSyncContext; _delayedActionLocateReserve.ErrorAction = MTErrorObj.Actions.ShowToUser; _delayedActionLocateReserve.StartDelay = 200; _delayedActionLocateReserve.RestartDelay = 200; } return _delayedActionLocateReserve; } }
		private MTDelayedAction _delayedActionPaintbars = null;
		public MTDelayedAction DelayedActionPaintbars { get { if (_delayedActionPaintbars == null) if (Interlocked.CompareExchange(ref _delayedActionPaintbars, new MTDelayedAction(100, "DashboardPaintbarUpdates"), null) == null) { _delayedActionPaintbars.GetSyncContext = GetSyncContext; _delayedActionPaintbars.ErrorAction = MTErrorObj.Actions.ShowToUser; _delayedActionPaintbars.StartDelay = 200; _delayedActionPaintbars.RestartDelay = 200; } return _delayedActionPaintbars; } }
		private MTDelayedAction _delayedActionAlertLog = null;
		public MTDelayedAction DelayedActionAlertLog { get { if (_delayedActionAlertLog == null) if (Interlocked.CompareExchange(ref _delayedActionAlertLog, new MTDelayedAction(100, "DashboardAlertLOGUpdates"), null) == null) { _delayedActionAlertLog.GetSyncContext = GetSyncContext; _delayedActionAlertLog.ErrorAction = MTErrorObj.Actions.ShowToUser; _delayedActionAlertLog.StartDelay = 200; _delayedActionAlertLog.RestartDelay = 200; } return _delayedActionAlertLog; } }
		private MTDelayedAction _delayedActionTradeLog = null;
		public MTDelayedAction DelayedActionTradeLog { get { if (_delayedActionTradeLog == null) if (Interlocked.CompareExchange(ref _delayedActionTradeLog, new MTDelayedAction(100, "DashboardTradeLOGUpdates"), null) == null) { _delayedActionTradeLog.GetSyncContext = GetSyncContext; _delayedActionTradeLog.ErrorAction = MTErrorObj.Actions.ShowToUser; _delayedActionTradeLog.StartDelay = 200; _delayedActionTradeLog.RestartDelay = 200; } return _delayedActionTradeLog; } }
		#endregion
		#region MTConentWin STUFF:
		/// <summary>Gets Whether The Current Content Is Dirty (changed since last SetParams()).</summary>
		public override bool IsDirty { get { return true; } }
		public MTSymbol Symbol
		{
			get { return new MTSymbol("**NA**"); }
			set { /* NOTHING */ }
		}
		/// <summary>
		/// Always 0, and the setter ignores its value.
		/// </summary>
		public int InstanceID
		{
			get { return 0; } //InstanceID = 0 for all Logo Windows
			set { /* DO NOTHING */ }
		}
		/// <summary>
		/// Used only for its side effect: GetParams writes the current layout into Params[0].
		/// </summary>
		private void StoreParams()
		{
			GetParams();
		}
		/// <summary>
		/// Created lazily against the parent form at first use; if two threads race, the first
		/// instance published is the one kept.
		/// </summary>
		public MTDragDropManager DragDropManager
		{
			get
			{
				if (_dragDropManager == null)
				{
					Interlocked.CompareExchange(ref _dragDropManager, new MTDragDropManager(ParentForm), null);
				}
				return _dragDropManager;
			}
		}
		/// <summary>Gets the derived classes Params.</summary>
		public virtual MTLayoutLogo GetParams(MTLayoutLogo passedParams = null)
		{
			try
			{
				if (passedParams == null) passedParams = _layoutParams;
				if (passedParams == null) passedParams = new MTLayoutLogo();
				passedParams.AutoMinimize = AutoMinimize;
				passedParams.UseSmallTiles = UseSmallTiles;
				passedParams.TileOrder = GetTileOrderStr();
				if (Params != null && Params.Length > 0)
				{
					Params[0] = passedParams;
				}
				return passedParams;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			return null;
		}
		/// <summary>Sets the derived classes Params.</summary>
		public virtual MTLayoutLogo SetParams(MTLayoutLogo value, bool InUIThread = false)
		{
			if (value != null)
			{
				try
				{
					_layoutParams = value;
					if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - SetParams() STARTED", "~INF~");
					if (value != null && MTLogging.Level(10)) Trace.WriteLine(string.Format("MTDashboard - SetParams() LOCATION.normalPosition={0}, {1}", _layoutParams.WinPlacement.normalPosition, _layoutParams.WinPlacement.showCmd), "~INF~");
					AutoMinimize = value.AutoMinimize;
					UseSmallTiles = value.UseSmallTiles;
					TileOrder = value.TileOrder;
					if (!IsLoaded && cellWidthLarge == 0)
					{
						cellWidthLarge = tileControl.CellWidth;
						cellHeightLarge = tileControl.CellHeight;
					}
					return value;
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
				}
			}
			return null;
		}
		/// <summary>Throws an exception if the content window is not being run on the UI thread.</summary>
		public void ThrowIfNotUIThread()
		{
			if (InvokeRequired)
			{
				string msg = null;
				if (ParentForm is MTManagedWindow) msg = string.Format("Being called from NON-UI Thread. Handle={0} Text={1}", (ParentForm as MTManagedWindow).SafeHandle, (ParentForm as MTManagedWindow).SafeText);
				else msg = "Being called from NON-UI Thread";
				throw new NonUIThreadException(msg);
			}
		}
		/// <summary>
		/// Returns null once the handle is gone or the control is closed, so the delayed actions
		/// have no context to post to after shutdown.
		/// </summary>
		public SynchronizationContext GetSyncContext()
		{
			if (IsHandleCreated && !IsClosed) return SyncContext;
			else return null;
		}
		#endregion
		/// <summary>
		/// Opens the site login at the account pricing page.
		/// </summary>
		private void tileSIGNUP_Click(object sender, EventArgs e)
		{
			MTSettings.SiteLogin("https://vendor.example/account/pricing/#");
		}
		/// <summary>
		/// Turns off the core-developer flag first if it is set; only when it is already off does a
		/// click turn off the developer flag, hide this item, and disable the help builder.
		/// </summary>
		private void devOffMenuItem_Click(object sender, EventArgs e)
		{
			if (MTSettings.IsCoreDeveloper)
			{
				MTSettings.IsCoreDeveloperBASE = false;
				ScriptPrompt.IsCoreDeveloper = MTSettings.IsCoreDeveloper;
				devOffMenuItem.Text = "DEV OFF";
			}
			else if (MTSettings.IsDeveloper)
			{
				devOffMenuItem.Visible = true;
				MTSettings.IsDeveloper = false;
				devOffMenuItem.Visible = false;
				PRIRONOR.HelpProvider.HelpSystem.Current.BuilderEnabled = false;
			}
		}
	}
}
