/*
 * Builds the dashboard's tile launcher: it switches tiles between large and small layouts,
 * recolours the tile control from a numbered palette, and builds the context and main menus that
 * hide tiles or create portfolios. SetSmallIcons saves each tile's large-layout captions once,
 * before overwriting them, so that a later switch back can restore them. Menu items tagged with a
 * string are wired to shared click and mouse handlers and take the matching tile's image. The
 * hide-tile and new-portfolio menus are created lazily and kept for reuse, with an open flag that
 * is cleared 200 ms after each menu closes.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Tile;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Media;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PRIRONOR
{
    public partial class DashboardUC : BaseWinEditor, PRIRONOR.Config.IContentWin
    {
        public TradeAccount SelectedTradeAccount { get; set; }
        #region Properties

        /// <summary>
        /// Hosting forces the small layout whatever was stored; the setter only records the choice,
        /// and SetSmallIcons is what changes the layout.
        /// </summary>
        public bool UseSmallTiles
        {
          get => IsHosted || _useSmallTiles;
          set => _useSmallTiles = value;
        }

        public bool AutoMinimize
        {
          get => _autoMinimize;
          set {
            // Assigning the current value returns early, so settings are not stored again for a
            // no-op change.
            if (_autoMinimize == value) return;
            _autoMinimize = value;
            // Settings are stored only once the control has loaded, so values assigned during
            // initialisation are not written back.
            if (IsLoaded) StoreParams();
          }
        }
        public string TileOrder { get; set; }

        /// <summary>
        /// Returns the one shared hide menu, rebuilt with a single item for the given tile; a null
        /// tile returns null and leaves the menu as it was.
        /// </summary>
        public MTThemedContextMenu GetHideTileMenu(Tile tile)
        {
          if (tile == null) return null;
          // The previous tile's item, including the placeholder added when the menu was created,
          // is dropped so the menu only ever offers the current tile.
          HideTileMenu.Items.Clear();

          ToolStripMenuItem menuItem = null;

          // The handler reads the tile back from the item's Tag rather than from the tile
          // argument. It hides the tile, refreshes the trade tiles when the trade-account selector
          // was the tile hidden, then resizes and stores settings so the hidden state is kept.
          menuItem = new ToolStripMenuItem(string.Format("Hide Tile: {0}", tile.Text), null, (sender, e) => {
            ((ToolStripItem)sender).Tag.As<Tile>().Visible = false;
            if (((ToolStripItem)sender).Tag.As<Tile>() == this.tileTradeSelectAccount)
              this.UpdateTradeTiles();
            UpdateSize();
            StoreParams();
          }, "Hide Tile");

          // The Tag set here is what the click handler above casts back to a Tile.
          menuItem.Tag = tile;

          HideTileMenu.Items.Add(menuItem);

          return HideTileMenu;
        }

        /// <summary>
        /// Created on first access and reused afterwards; its events report drop-down open and
        /// close through OnListDropDown and OnListDropDownClosed.
        /// </summary>
        public MTThemedContextMenu HideTileMenu
        {
          get {
            if (_hideTileMenu == null) {
              _hideTileMenu = new MTThemedContextMenu();
              _hideTileMenu.Opening += (sender, e) => {
                OnListDropDown();
              };

              _hideTileMenu.Opened += (sender, e) => {
                _hideTileMenuIsOpen = true;
              };

              _hideTileMenu.Closing += (sender, e) => {
                // Close notification is skipped when the close was cancelled or the control is
                // already disposed or closed, so a menu that stays open is not reported as closed.
                if (!IsDisposed && !IsClosed && !e.Cancel) OnListDropDownClosed();
              };
              _hideTileMenu.Closed += (sender, e) => {
                // The open flag stays true for about 200 ms after the menu closes, because a
                // long-running background task sleeps before posting the reset to the UI thread.
                // Code that checks the flag during that window still sees the menu as open.
                Task.Factory.StartNew(() => {
                  Thread.Sleep(200);
                  UIPost((a) => { _hideTileMenuIsOpen = false; });
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions(null, false);
              };

              // A WinForms context menu with no items cancels its own opening, so this placeholder
              // lets the menu show; GetHideTileMenu replaces it before use.
              _hideTileMenu.Items.Add(new ToolStripMenuItem());
            }
            // The skin is applied on every access, not only at creation, so a reused menu picks up
            // the current theme.
            _hideTileMenu.SkinIt();
            return _hideTileMenu;
          }
        }


        /// <summary>
        /// Built like HideTileMenu, except that its items are rebuilt in Opening each time it is
        /// shown, so the placeholder only exists so that the first opening is not cancelled.
        /// </summary>
        public MTThemedContextMenu NewPortMenu
        {
          get {
            if (_newPortMenu == null) {
              _newPortMenu = new MTThemedContextMenu();

              // Items are repopulated before the drop-down is reported open, so the menu always
              // shows a fresh item set.
              _newPortMenu.Opening += (sender, e) => {
                PopulateNewPortMenu(NewPortMenu.Items);
                OnListDropDown();
              };

              _newPortMenu.Opened += (sender, e) => {
                _newPortMenuIsOpen = true;
              };

              _newPortMenu.Closing += (sender, e) => {
                if (!IsDisposed && !IsClosed && !e.Cancel) OnListDropDownClosed();
              };
              _newPortMenu.Closed += (sender, e) => {
                Task.Factory.StartNew(() => {
                  Thread.Sleep(200);
                  UIPost((a) => { _newPortMenuIsOpen = false; });
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions(null, false);
              };

              _newPortMenu.Items.Add(new ToolStripMenuItem());
            }
            _newPortMenu.SkinIt();
            return _newPortMenu;
          }
        }

        /// <summary>
        /// Fills the given collection with two creation items; it serves both the context menu and
        /// the main menu's portfolio submenu. Any exception is recorded through MTError rather than
        /// rethrown, and the finished trace is still written after a failure.
        /// </summary>
        private void PopulateNewPortMenu(ToolStripItemCollection Items)
        {
          try {
            if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - PopulateNewPortMenu STARTING", "~INF~");
            ToolStripMenuItem newItem = null;
            // Clearing first keeps repeated openings from stacking duplicate items.
            Items.Clear();
            newItem = new ToolStripMenuItem(string.Format("New Simple Portfolio"), null, (sender, e) => {
              // Each click adds a portfolio with the placeholder title to the shared settings
              // list, opens a PortfolioWindow for its PortID in its own thread, and then minimizes
              // the dashboard.
              var port = new PortfolioSimple("*** New Portfolio ***");
              MTSettings.Portfolios.Add(port);
              MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(port.PortID));
              Minimize(false);
            }, "SimplePortfolio");

            Items.Add(newItem);
            
            newItem = new ToolStripMenuItem("New Watchlist", null, (sender, e) => {
              var port = new PortfolioWatchlist("*** New Watchlist ***");
              MTSettings.Portfolios.Add(port);
              MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(port.PortID));
              Minimize(false);
            }, "Watchlist");

            Items.Add(newItem);
          }
          catch (Exception ex) {
            // Errors are logged with high severity and no follow-up action; the menu may be left
            // with fewer than two items.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
          }
          if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - PopulateNewPortMenu FINISGED", "~INF~");
        }

        public FloatingLogo ParentLogo { get; set; }

        public MenuStrip MainMenu => mainMenu;

        public bool MainMenuDragEnabled
        {
          get => _mainMenuDragEnabled;
          set => _mainMenuDragEnabled = value;
        }

        /// <summary>
        /// Must run on the UI thread. It fills the dynamic submenus before wiring events, so the
        /// wiring pass below also reaches their new items.
        /// </summary>
        private void UpdateMenusFromTiles()
        {
          ThrowIfNotUIThread();
          PopulateNewPortMenu(this.menuCreatePortfolio.DropDownItems);
          PopulateClearMenu(this.menuDataClearAllIntraday.DropDownItems);
          // Each top-level item starts at level 0, which is the level whose items get the drag
          // mouse handlers.
          foreach (ToolStripItem item in mainMenu.Items) {
            _setMenuEvents(item, 0);
          }

          // When hosted, opening and closing the main menu are reported as a drop-down opening and
          // closing, the same as for the context menus.
          if (IsHosted){
            mainMenu.MenuActivate += (sender, e) => {
              OnListDropDown();
              if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - MENU Activate - autoClose set to FALSE", "~INF~");
            };
            mainMenu.MenuDeactivate += (sender, e) => {
              OnListDropDownClosed(); 
              if (MTLogging.Level(10)) Trace.WriteLine("MTDashboard - MENU Dectivate - autoClose set to TRUE", "~INF~");
            };
          }
        }

        /// <summary>
        /// Wires the children of a drop-down item at the given level, or the item itself when it
        /// has no children. Items that are not drop-down items, such as separators, are skipped.
        /// </summary>
        private void _setMenuEvents(ToolStripItem topMenu, int level)
        {
          if (topMenu is ToolStripDropDownItem) {
            if ((topMenu as ToolStripDropDownItem).DropDownItems.Count > 0) {
              foreach (ToolStripItem subMenu in (topMenu as ToolStripDropDownItem).DropDownItems) {
                _setMenuItemEvents(subMenu, level);
              }
            } else _setMenuItemEvents(topMenu, level);
          }
        }

        /// <summary>
        /// Recurses into sub-drop-downs at level + 1 before wiring this item. Only items whose Tag
        /// is a non-blank string get handlers.
        /// </summary>
        private void _setMenuItemEvents(ToolStripItem subMenu, int level)
        {
          // An item counts as a branch only when it has at least one child; an empty drop-down is
          // treated as a leaf and so receives a click handler.
          bool hasDropDown = subMenu is ToolStripDropDownItem && (subMenu as ToolStripDropDownItem).DropDownItems != null && (subMenu as ToolStripDropDownItem).DropDownItems.Count > 0;
          if (hasDropDown) {
            _setMenuEvents(subMenu, level + 1);
          }
          if (subMenu.Tag is string && !string.IsNullOrWhiteSpace(subMenu.Tag.As<string>())) {
            // Only leaves get the click handler, so opening a branch does not also fire
            // subMenu_Click.
            if (!hasDropDown)
              subMenu.Click += subMenu_Click;
            // Mouse down, move and up are wired only at level 0, meaning the children of top-level
            // items, or a top-level item with no children. These handlers go on branches as well
            // as leaves.
            if (level == 0) {
              subMenu.MouseDown += subMenu_MouseDown;
              subMenu.MouseMove += subMenu_MouseMove;
              subMenu.MouseUp += subMenu_MouseUp;
            }
            // An image set in the designer is kept; otherwise the tile whose tag matches supplies
            // its image, if it has one.
            if (subMenu.Image == null) {
              var tile = GetTileByTag(subMenu.Tag.As<string>());
              if (tile != null && tile.Image != null) subMenu.Image = tile.Image;
            }
          }
        }

        /// <summary>
        /// Applies one text colour across every template of the tile control, walking each element
        /// tree.
        /// </summary>
        private void SetTextElementForeColor(Color value)
        {
          foreach (var template in tileControl.Templates) {
            foreach (BaseElement el in template.Elements) {
              _setTextElementForeColor(el,value);
            }
          }
        }

        /// <summary>
        /// Recursive helper: text elements are switched to use their own fixed ForeColor instead of
        /// a selector-derived colour, panels are walked into, and any other element type is left
        /// alone.
        /// </summary>
        private void _setTextElementForeColor(BaseElement el, Color value)
        {
          if (el == null) return;
          if (el is TextElement) {
            (el as TextElement).ForeColorSelector = ForeColorSelector.ForeColor;
            (el as TextElement).ForeColor = value;
          }
          else if (el is PanelElement) {
            if ((el as PanelElement).Children != null) {
              foreach (BaseElement child in (el as PanelElement).Children) {
                _setTextElementForeColor(child, value);
              }
            }
          }
        }

        /// <summary>
        /// Captures group 0's non-blank captions once, keyed "TileName:n" where n is 0 for Text and
        /// 1 to 6 for Text1 to Text6. For example, a tile named tileAlertLog with Text "Alert Log"
        /// gives the key "tileAlertLog:0". Later calls return early, so the first capture stays the
        /// large-layout baseline. Tile names in group 0 must be unique, because Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        private void SaveInitialLargeTileValues()
        {
          if (_initTileTextVal != null) return;
          _initTileTextVal = new Dictionary<string, string>();
          // Only the first group is read; tiles in other groups are not captured.
          var group = tileControl.Groups[0];
          foreach(var tile in group.Tiles) {
            if (!string.IsNullOrWhiteSpace(tile.Text)) _initTileTextVal.Add(string.Format("{0}:0",tile.Name),tile.Text);
            if (!string.IsNullOrWhiteSpace(tile.Text1)) _initTileTextVal.Add(string.Format("{0}:1", tile.Name), tile.Text1);
            if (!string.IsNullOrWhiteSpace(tile.Text2)) _initTileTextVal.Add(string.Format("{0}:2", tile.Name), tile.Text2);
            if (!string.IsNullOrWhiteSpace(tile.Text3)) _initTileTextVal.Add(string.Format("{0}:3", tile.Name), tile.Text3);
            if (!string.IsNullOrWhiteSpace(tile.Text4)) _initTileTextVal.Add(string.Format("{0}:4", tile.Name), tile.Text4);
            if (!string.IsNullOrWhiteSpace(tile.Text5)) _initTileTextVal.Add(string.Format("{0}:5", tile.Name), tile.Text5);
            if (!string.IsNullOrWhiteSpace(tile.Text6)) _initTileTextVal.Add(string.Format("{0}:6", tile.Name), tile.Text6);
          }
        }
        
        /// <summary>
        /// Writes the captured captions back by tile name and index suffix. Nothing happens if
        /// nothing was captured, and tiles no longer found in group 0 are skipped. Captions that
        /// were blank when captured are not in the dictionary, so they keep whatever value they
        /// have now.
        /// </summary>
        private void RestoreInitialLargeTileValues()
        {
          if (_initTileTextVal == null) return;
          var group = tileControl.Groups[0];
          Tile tile = null;
          foreach (var kvp in _initTileTextVal) {
            // Tile names must not contain ':' because the key is split on it and only the first
            // two parts are used.
            var s = kvp.Key.Split(':');
            tile = group.Tiles[s[0]];
            if (tile == null) continue;
            switch (s[1].TryParse(0)) {
              case 0: tile.Text = kvp.Value; break;
              case 1: tile.Text1 = kvp.Value; break;
              case 2: tile.Text2 = kvp.Value; break;
              case 3: tile.Text3 = kvp.Value; break;
              case 4: tile.Text4 = kvp.Value; break;
              case 5: tile.Text5 = kvp.Value; break;
              case 6: tile.Text6 = kvp.Value; break;
            }
          }
        }
        /// <summary>
        /// true saves the large captions, shortens or strips tile text and scales the cells down;
        /// false restores the large cell size and captions. Both paths then reset the minimum size,
        /// refresh the dependent tiles and re-translate the control.
        /// </summary>
        public void SetSmallIcons(bool value = true)
        {
          
          if (value) {
            // The save must come before any caption is changed, or the small-layout text would be
            // recorded as the baseline.
            SaveInitialLargeTileValues();
            foreach (var grp in tileControl.Groups) {
              foreach (Tile tile in grp.Tiles) {
                // Named tiles either get a short fixed caption or keep their text unchanged
                // through an empty case. The default case clears Text1 to Text6 but keeps the main
                // Text, and renamed tiles keep their secondary lines.
                switch (tile.Name) {
                  case "tilePaintbars": tile.Text = "Scans & Paintbars"; break;
                  case "tileOptionRisk": tile.Text = "Opt.Risk Analysis"; break;
                  case "tileDataBFSource": tile.Text = "BF. Source"; break;
                  case "tileDataHBFSource": tile.Text = "H.BF. Source"; break;
                  case "tileAlertEditor": break;
                  case "tileAlertLog": break;
                  case "tileTradeLog": break;
                  case "tileTradeTicket": break;
                  case "tileTradeAccountView": break;
                  case "tileTradeSelectAccount": tile.Text = "Trade Acct."; break;
                  default:
                    tile.Text1 = null;
                    tile.Text2 = null;
                    tile.Text3 = null;
                    tile.Text4 = null;
                    tile.Text5 = null;
                    tile.Text6 = null;
                    break;
                }
              }
            }
            // For example, a large cell of 150 by 108 becomes Math.Round(110.0) = 110 wide and
            // Math.Round(94.0) = 94 high.
            tileControl.CellWidth = (int)Math.Round(cellWidthLarge * 0.7333);
            tileControl.CellHeight = (int)Math.Round(cellHeightLarge * 0.8704);
          }
          else {
            // Restoring uses the stored large sizes directly rather than reversing the scaling, so
            // no rounding error builds up over repeated switches.
            tileControl.CellWidth = cellWidthLarge;
            tileControl.CellHeight = cellHeightLarge;
            RestoreInitialLargeTileValues();
          }
          // The control can shrink to exactly one cell, plus _palX of extra height.
          this.MinimumSize = new Size(tileControl.CellWidth, tileControl.CellHeight +_palX);
          // The check mark follows UseSmallTiles rather than the argument, so while hosted it
          // stays checked even when value is false.
          useSmallTilesToolStripMenuItem.Checked = UseSmallTiles;
          // These updates run after the base captions are set, so any dynamic text they apply is
          // not overwritten by the loop or the restore above.
          UpdateTradeTiles();
          UpdateAlertEditorTile();
          UpdateAlertLogTile();
          UpdateTradeLogTile();
          UpdateBackfillTiles();
          UpdatePortfolioTiles();
          UpdatePaintbarTile();
          
          UpdateLocateReserveTile();
          // Translation runs only after loading and only when it is enabled, and it re-translates
          // the captions that were just rewritten in English.
          if (IsLoaded && MTTranslate.Enabled) {
            MTTranslate.Main.TranslateContainer(this);
          }

        }

        /// <summary>
        /// Hides every tile in every group whose template is named "separatorTemplate"; the match
        /// is by template name, not by reference.
        /// </summary>
        private void HideSectionTiles()
        {
          foreach(var grp in tileControl.Groups) {
            for(var i=0;i<grp.Tiles.Count;i++) {
              var tile = grp.Tiles[i];
              if (tile.Template != null && tile.Template.Name == "separatorTemplate") tile.Visible = false;
            }
          }
        }
        #endregion

        #region ColorPalette

        /// <summary>
        /// Recolours the tile control for palette index newIndex, 0 to 24. The index also selects
        /// the image column of the icon template, which assumes Elements[0] is a panel whose first
        /// child is an image element. Any index outside 0 to 24 still sets the image column but
        /// leaves every colour at Color.Empty, which is then applied as is.
        /// </summary>
        private void UpdateColorPalette(int newIndex) {
          var panel = ((PanelElement)iconTextTemplate.Elements[0]);
          var ie = (ImageElement)panel.Children[0];
          ie.ColumnIndex = newIndex;
          Color fc = Color.Empty, pc1 = Color.Empty, pc2 = Color.Empty, lf = Color.Empty, lp1 = Color.Empty, lp2 = Color.Empty;
          // Cases 0 to 3 share the same dark tile, hot and separator backgrounds and differ only
          // in accent colours. From case 4 on, every colour is specific to its case.
          switch (newIndex) {
            case 0: //rgb(244,179,0)
              fc = Color.FromArgb(29,29,29);
              pc1 = Color.FromArgb(244,179,0);
              pc2 = Color.FromArgb(58,58,58);
              lp2 = Color.FromArgb(246,188,35);
              lp1 = Color.FromArgb(38,38,38);
              lf = Color.FromArgb(255,200,63);
              break;
            case 1: //rgb(118,182,0)
              fc = Color.FromArgb(29, 29, 29);
              pc1 = Color.FromArgb(118,182,0);
              pc2 = Color.FromArgb(58, 58, 58);
              lp2 = Color.FromArgb(137,192,35);
              lp1 = Color.FromArgb(38, 38, 38);
              lf = Color.FromArgb(139,216,0);
              break;
            case 2: //rgb(38,115,236)
              fc = Color.FromArgb(29, 29, 29);
              pc1 = Color.FromArgb(38,115,236);
              pc2 = Color.FromArgb(58, 58, 58);
              lp2 = Color.FromArgb(68,133,239);
              lp1 = Color.FromArgb(38, 38, 38);
              lf = Color.FromArgb(54, 158, 255);
              break;
            case 3: //rgb(174,17,61)
              fc = Color.FromArgb(29, 29, 29);
              pc1 = Color.FromArgb(174,17,61);
              pc2 = Color.FromArgb(58, 58, 58);
              lp2 = Color.FromArgb(185,50,88);
              lp1 = Color.FromArgb(38, 38, 38);
              lf = Color.FromArgb(240, 0, 67);
              break;
            case 4: //rgb(99,47,0)
              fc = Color.FromArgb(38,19,0);
              pc1 = Color.FromArgb(99,47,0);
              pc2 = Color.FromArgb(66,50,33);
              lp2 = Color.FromArgb(120,76,35);
              lp1 = Color.FromArgb(51, 26, 0);
              lf = Color.FromArgb(209,105,22);
              break;
            case 5: //rgb(176,30,0)
              fc = Color.FromArgb(56,0,0);
              pc1 = Color.FromArgb(176,30,0);
              pc2 = Color.FromArgb(82,33,33);
              lp2 = Color.FromArgb(187,61,35);
              lp1 = Color.FromArgb(74,0,0);
              lf = Color.FromArgb(255,42,0);
              break;
            case 6: //rgb(193,0,79)
              fc = Color.FromArgb(64,0,46);
              pc1 = Color.FromArgb(193,0,79);
              pc2 = Color.FromArgb(88,32,72);
              lp2 = Color.FromArgb(202,35,103);
              lp1 = Color.FromArgb(78,0,56);
              lf = Color.FromArgb(244,0,133);
              break;
            case 7: //rgb(114,0,172)
              fc = Color.FromArgb(37,0,64);
              pc1 = Color.FromArgb(114,0,172);
              pc2 = Color.FromArgb(65,33,89);
              lp2 = Color.FromArgb(133,35,183);
              lp1 = Color.FromArgb(51,0,87);
              lf = Color.FromArgb(196,80,255);
              break;
            case 8: //rgb(70,23,180)
              fc = Color.FromArgb(24,0,82);
              pc1 = Color.FromArgb(70,23,180);
              pc2 = Color.FromArgb(54,33,104);
              lp2 = Color.FromArgb(95,55,190);
              lp1 = Color.FromArgb(33,0,110);
              lf = Color.FromArgb(146,92,255);
              break;
            case 9: //rgb(0,106,193)
              fc = Color.FromArgb(0,25,64);
              pc1 = Color.FromArgb(0,106,193);
              pc2 = Color.FromArgb(33,55,89);
              lp2 = Color.FromArgb(35,126,202);
              lp1 = Color.FromArgb(0,31,82);
              lf = Color.FromArgb(50,163,255);
              break;
            case 10: //rgb(0,130,135)
              fc = Color.FromArgb(0,64,80);
              pc1 = Color.FromArgb(0,130,135);
              pc2 = Color.FromArgb(33,89,103);
              lp2 = Color.FromArgb(35,146,151);
              lp1 = Color.FromArgb(0,73,92);
              lf = Color.FromArgb(82,238,255);
              break;
            case 11: //rgb(25,153,0)
              fc = Color.FromArgb(0,62,0);
              pc1 = Color.FromArgb(25,153,0);
              pc2 = Color.FromArgb(33,87,33);
              lp2 = Color.FromArgb(57,167,35);
              lp1 = Color.FromArgb(0,71,0);
              lf = Color.FromArgb(38,236,0);
              break;
            case 12: //rgb(0,193,63)
              fc = Color.FromArgb(18,128,35);
              pc1 = Color.FromArgb(0,193,63);
              pc2 = Color.FromArgb(49,144,63);
              lp2 = Color.FromArgb(35,202,88);
              lp1 = Color.FromArgb(20,140,40);
              lf = Color.FromArgb(0,255,83);
              break;
            case 13:
              fc = Color.FromArgb(191,90,21);
              pc1 = Color.FromArgb(255,152,29);
              pc2 = Color.FromArgb(199,111,51);
              lp2 = Color.FromArgb(255,166,60);
              lp1 = Color.FromArgb(201,99,30);
              lf = Color.FromArgb(255,202,96);
              break;
            case 14:
              fc = Color.FromArgb(154,22,22);
              pc1 = Color.FromArgb(255,46,18);
              pc2 = Color.FromArgb(167,52,52);
              lp2 = Color.FromArgb(255,75,51);
              lp1 = Color.FromArgb(171,26,26);
              lf = Color.FromArgb(255,120,67);
              break;
            case 15:
              fc = Color.FromArgb(154,22,90);
              pc1 = Color.FromArgb(255,29,119);
              pc2 = Color.FromArgb(167,52,111);
              lp2 = Color.FromArgb(255,60,138);
              lp1 = Color.FromArgb(168,25,99);
              lf = Color.FromArgb(255,93,192);
              break;
            case 16:
              fc = Color.FromArgb(87,22,154);
              pc1 = Color.FromArgb(170,64,255);
              pc2 = Color.FromArgb(109,52,167);
              lp2 = Color.FromArgb(182,90,255);
              lp1 = Color.FromArgb(101,26,176);
              lf = Color.FromArgb(82,238,255);
              break;
            case 17:
              fc = Color.FromArgb(22,73,154);
              pc1 = Color.FromArgb(31,174,255);
              pc2 = Color.FromArgb(52,97,167);
              lp2 = Color.FromArgb(62,185,255);
              lp1 = Color.FromArgb(25,80,168);
              lf = Color.FromArgb(0,198,255);
              break;
            case 18:
              fc = Color.FromArgb(67,144,223);
              pc1 = Color.FromArgb(86,197,255);
              pc2 = Color.FromArgb(91,158,227);
              lp2 = Color.FromArgb(109,205,255);
              lp1 = Color.FromArgb(88,154,219);
              lf = Color.FromArgb(65,255,255);
              break;
            case 19:
              fc = Color.FromArgb(0,142,142);
              pc1 = Color.FromArgb(0,216,204);
              pc2 = Color.FromArgb(33,157,157);
              lp2 = Color.FromArgb(35,221,210);
              lp1 = Color.FromArgb(0,153,153);
              lf = Color.FromArgb(0,255,241);
              break;
            case 20:
              fc = Color.FromArgb(120,170,28);
              pc1 = Color.FromArgb(145,209,0);
              pc2 = Color.FromArgb(137,181,57);
              lp2 = Color.FromArgb(159,215,35);
              lp1 = Color.FromArgb(128,181,29);
              lf = Color.FromArgb(185,255,20);
              break;
            case 21:
              fc = Color.FromArgb(194,144,8);
              pc1 = Color.FromArgb(225,183,0);
              pc2 = Color.FromArgb(202,158,40);
              lp2 = Color.FromArgb(229,193,35);
              lp1 = Color.FromArgb(199,154,30);
              lf = Color.FromArgb(255,243,47);
              break;
            case 22:
              fc = Color.FromArgb(220,79,173);
              pc1 = Color.FromArgb(255,118,188);
              pc2 = Color.FromArgb(225,102,184);
              lp2 = Color.FromArgb(255,137,197);
              lp1 = Color.FromArgb(229,90,183);
              lf = Color.FromArgb(255,166,198);
              break;
            case 23:
              fc = Color.FromArgb(88,88,88);
              pc1 = Color.FromArgb(0,164,164);
              pc2 = Color.FromArgb(110,110,110);
              lp2 = Color.FromArgb(35,175,176);
              lp1 = Color.FromArgb(97,97,97);
              lf = Color.FromArgb(0,212,212);
              break;
            case 24:
              fc = Color.FromArgb(88,88,88);
              pc1 = Color.FromArgb(255,125,35);
              pc2 = Color.FromArgb(110,110,110);
              lp2 = Color.FromArgb(255,143,65);
              lp1 = Color.FromArgb(97,97,97);
              lf = Color.FromArgb(255,158,56);
              break;
          }
          // fc serves as both the control and tile background. pc1 is the checked background, pc2
          // the hot background and lp2 the hot checked background.
          tileControl.BackColor = fc;
          tileControl.TileBackColor = fc as Color?;
          tileControl.CheckBackColor = pc1 as Color?;
          tileControl.HotBackColor = pc2 as Color?;
          tileControl.HotCheckBackColor = lp2 as Color?;

          // Assumes the separator template's first element is a panel with a panel at child 0 and
          // a text element at child 1; a different layout throws InvalidCastException here.
          panel = (PanelElement)separatorTemplate.Elements[0];
          // The text element is read from the outer panel before panel is reassigned below, so
          // these two steps must stay in this order.
          TextElement te = ((TextElement)panel.Children[1]);
          te.ForeColor = lf;
          
          // The inner panel takes the separator's bar colour, lp1, while its caption takes lf.
          panel = ((PanelElement)panel.Children[0]);
          panel.BackColor = lp1;

          // The chosen index is recorded before repainting, so panelCOLORS can draw the current
          // selection.
          _currentIndex = newIndex;
          panelCOLORS.Invalidate();
        }
        #endregion
    }
}
