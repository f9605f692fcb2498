/*
 * Ribbon handlers and helpers for the chart window: main-chart and separate-pane indicator
 * visibility, candle pattern clipboard and visibility actions, saved-order dropdown actions,
 * fixed-text key handling, and the API JSON snapshot. The visibility flags live on Charts. The
 * setters write those flags and then call LoadAndSetupCharts to rebuild the chart.
 * UpdateHideIndicatorsUI reads each indicator's own flag to relabel and enable the ribbon buttons.
 * Saved orders are hotkey records in MTSettings.Hotkeys; their JSON is rewritten as text and
 * handed to JSONPaste.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.SettingsUI;
using PRIRONOR.Charting;
using C1.Win.C1Ribbon;
using Steema.TeeChart.Styles;
using Steema.TeeChart;
using System.Collections.Concurrent;

using PRIRONOR.Threaded;
using PRIRONOR.TaskDialog;

using static PRIRONOR.Shared.MTUtil;
using Newtonsoft.Json.Linq;

namespace PRIRONOR {
	public partial class ChartWindow {

		/// <summary>
		/// Makes one pass over chartIndicators, sorting each into main (ForChart 0) or separate
		/// (any other value) and noting whether any in that group has its ParamValues[100006]
		/// Boolean set. With updateProperties true, those results are written back to Charts so its
		/// flags match the indicators.
		/// </summary>
		private void UpdateHideIndicatorsUI(bool updateProperties = false) {
			// With no indicator list the buttons keep their previous text and enabled state.
			if (chartIndicators == null) return;

			bool hasMainIndicators = false;
			bool hasSeparateIndicators = false;

			bool bMainIndHiddenExists = false;
			bool bSeparateIndHiddenExists = false;
			foreach (var item in chartIndicators) {
				if (item.ForChart == 0) {
					hasMainIndicators = true;
					if (item.ParamValues[100006].Values[0].Boolean == true) bMainIndHiddenExists = true;
				} else {
					hasSeparateIndicators = true;
					if (item.ParamValues[100006].Values[0].Boolean == true) bSeparateIndHiddenExists = true;
				}
			}

			// Replace only acts when the word is present, so repeated calls are harmless. For
			// example, "Hide All" becomes "Show All" once any indicator in either group is hidden,
			// and a label already reading "Show" is left unchanged.
			if (bMainIndHiddenExists || bSeparateIndHiddenExists) ribBTEditInd_HideAll.Text = ribBTEditInd_HideAll.Text.Replace("Hide", "Show");
			else ribBTEditInd_HideAll.Text = ribBTEditInd_HideAll.Text.Replace("Show", "Hide");

			if (bMainIndHiddenExists) ribBTEditInd_HideMain.Text = ribBTEditInd_HideMain.Text.Replace("Hide", "Show");
			else ribBTEditInd_HideMain.Text = ribBTEditInd_HideMain.Text.Replace("Show", "Hide");

			if (bSeparateIndHiddenExists) ribBTEditInd_HideSeparate.Text = ribBTEditInd_HideSeparate.Text.Replace("Hide", "Show");
			else ribBTEditInd_HideSeparate.Text = ribBTEditInd_HideSeparate.Text.Replace("Show", "Hide");

			// With an empty indicator list all three buttons are disabled.
			ribBTEditInd_HideAll.Enabled = hasMainIndicators | hasSeparateIndicators;
			ribBTEditInd_HideMain.Enabled = hasMainIndicators;
			ribBTEditInd_HideSeparate.Enabled = hasSeparateIndicators;

			if (updateProperties && Charts != null) {
				Charts.HideMainIndicators = bMainIndHiddenExists;
				Charts.HideSeparateIndicators = bSeparateIndHiddenExists;
			}
			// The large button shows the hidden-variant icon whenever any indicator in either
			// group is hidden.
			ribBTEditIndicators.LargeImage = (!(bMainIndHiddenExists || bSeparateIndHiddenExists)) ? Properties.Resources.IndicatorsLarge : Properties.Resources.IndicatorsLargeHidden;
		}

		/// <summary>
		/// Sets both flags, but rebuilds only when IsLoaded, so calls made before loading just
		/// store the values.
		/// </summary>
		private void SetHideIndicatorsAll(bool value) {
			if (Charts == null) return;
			Charts.HideMainIndicators = value;
			Charts.HideSeparateIndicators = value;
			if (IsLoaded) {
				LoadAndSetupCharts();
			}
		}

		private void SetHideIndicatorsMain(bool value) {
			if (Charts == null) return;
			Charts.HideMainIndicators = value;
			if (IsLoaded) LoadAndSetupCharts();
		}

		public override Newtonsoft.Json.Linq.JObject MakeAPIJSON() {
			var json = base.MakeAPIJSON();

			// Takes the cursor's Y in mainChart client coordinates and converts it to a price on
			// the left axis, or on the right axis when the left is not visible. The value is
			// negated when IsInverted is true.
			int y = mainChart.PointToClient(Cursor.Position).Y;

			var axis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
			var yPos = axis.CalcPosPoint(y);
			SetFormattedPrice(json, "priceAtMouse", IsInverted ? -yPos : yPos);
			
			// A position object is added only when CurrentPositions exists and has an entry for
			// the current symbol.
			var pos = CurrentPositions?.GetItemBySymbol(Symbol.Symbol);
			if (pos != null) {
				var position = new JObject();
				position["qty"] = pos.QTY;
				position["paid"] = pos.Paid;
				json["position"] = position;
			}

			json["TradeQty"] = ribTradeQty.GetValue(0);

			return json;
		}

		/// <summary>
		/// Unlike the other two setters, this one rebuilds without checking IsLoaded.
		/// </summary>
		private void SetHideIndicatorsSeparate(bool value) {
			if (Charts == null) return;
			Charts.HideSeparateIndicators = value;
			LoadAndSetupCharts();
		}

		void ribBTEditPatterns_Click(object sender, EventArgs e) {
			EditCandlePatterns();
		}

		void rbPatternCopy_Click(object sender, EventArgs e) {
			// Copying happens only when at least one pattern is selected; otherwise the clipboard
			// keeps its previous contents.
			if (CandlePatterns.Selected != null && CandlePatterns.Selected.Count > 0) {
				CandlePatternSelection.Clipboard = CandlePatterns.Copy();
			}
		}

		void rbPatternPaste_Click(object sender, EventArgs e) {
			if (CandlePatternSelection.Clipboard.Selected != null && CandlePatternSelection.Clipboard.Selected.Count > 0) {
				// The current pattern set is replaced as a whole by a copy of the clipboard set,
				// then the chart is rebuilt.
				CandlePatterns = CandlePatternSelection.Clipboard.Copy();
				LoadAndSetupCharts();
			}
		}

		void rbPatternHide_Click(object sender, EventArgs e) {
			if (CandlePatterns != null && CandlePatterns.Selected != null && CandlePatterns.Selected.Count > 0) {
				// Flips Hidden for the whole pattern set, not per pattern.
				CandlePatterns.Hidden = !CandlePatterns.Hidden;
				LoadAndSetupCharts();
			}
		}

		void rbPatternDelete_Click(object sender, EventArgs e) {
			if (CandlePatterns != null && CandlePatterns.Selected != null && CandlePatterns.Selected.Count > 0) {
				CandlePatterns.Clear();
				LoadAndSetupCharts();
			}
		}

		private void ribColors_DropDown(object sender, EventArgs e) {
			// The color list is filled lazily on the first dropdown, while it holds fewer than two
			// items.
			if (ribColors.Items.Count < 2) PopulateColors();
		}
		private void ribPortDisplayType_DropDown(object sender, EventArgs e) {
			if (ribPortDisplayType.Items.Count < 1) PopulateRibPortDisplayType();
		}

		private void ribChartType_DropDown(object sender, EventArgs e) {
			UpdateRibChartType();
		}

		private void ChartWindow_KeyDown(object sender, KeyEventArgs e) {
			// Stamps the time of the last user input for auto-scroll. Handled stays false so the
			// key still reaches other handlers.
			LastKeyboardOrMouseAction_ForAutoScroll = UtcNowSynced;
			e.Handled = false;
		}

		private void ribViewOptions_DropDown(object sender, EventArgs e) {
			// "Show entire day" is enabled only for time-based charts; a null ChartData disables
			// it.
			ribShowEntireDay.Enabled = (ChartData?.ChartIsTimeBased == true);
		}

		private void ribBtHotkeys_Click(object sender, EventArgs e) {
			// The panel is shown alone when the settings window is closed or is open without its
			// menu.
			SettingsWindow.ShowOnlyThePanel = !MTSettings.IsSettingsWindowOpen || MTSettings.IsSettingsWindowOpenWithNoMenu == true;
			MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys));
		}

		/// <summary>
		/// Drop and Send edit the hotkey JSON as plain text. The patterns require the exact spacing
		/// produced by JObject.ToString(), with one space after the colon, so differently formatted
		/// JSON would pass through unchanged. Both branches store the rewritten JSON back into the
		/// record before pasting it.
		/// </summary>
		void DoSavedOrders(StoredOrderDropdownActions action, string ID) {
			switch (action) {
				case StoredOrderDropdownActions.Drop:
					var hk = MTSettings.Hotkeys.GetItem(ID);
					if (hk != null) {
						var json = hk.JSON.ToString();
						// Drop turns every Send variant, including the cancel-then-send ones, into
						// "false" and sets Drop to "true".
						json = json.ReplaceAll("\"Send\": \"true\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"false\"");
						json = json.ReplaceAll("\"Drop\": \"false\"", "\"Drop\": \"true\"");

						hk.JSON = JSONUtil.JObjectParse(json);
						if (hk != null) JSONPaste(hk.JSON.ToString(), false, true, hk.UniqueID);
					}

					break;
				case StoredOrderDropdownActions.Send:
					var hk2 = MTSettings.Hotkeys.GetItem(ID);
					if (hk2 != null) {
						var json = hk2.JSON.ToString();
						// Send maps "false" and every cancel-then-send variant to "true", and also
						// sets Drop to "true".
						json = json.ReplaceAll("\"Send\": \"false\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"true\"");
						json = json.ReplaceAll("\"Drop\": \"false\"", "\"Drop\": \"true\"");

						hk2.JSON = JSONUtil.JObjectParse(json);
						if (hk2 != null) JSONPaste(hk2.JSON.ToString(), false, true, hk2.UniqueID);
					}

					break;
				case StoredOrderDropdownActions.Default:
					var hk1 = MTSettings.Hotkeys.GetItem(ID);
					// Default pastes the stored order unchanged.
					if (hk1 != null) JSONPaste(hk1.JSON.ToString(), false, true, hk1.UniqueID);

					break;
				case StoredOrderDropdownActions.Delete:
					var hk3 = MTSettings.Hotkeys.GetItem(ID);
					if (hk3 != null) {
						// The record is removed only if the user confirms with OK.
						var result = TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Delete Saved Order", $"Delete Saved Order named \"{hk3.ShortDesc}\"?", "", null, null, null, null, null, eTaskDialogButtons.OKCancel, eSysIcons.Question, eSysIcons.Warning, 1, null, false);
						if (result == DialogResult.OK) {
							MTSettings.Hotkeys.Remove(ID);
						}
					}
					break;
				case StoredOrderDropdownActions.Edit:
					EditSavedOrder(ID);
					break;
			}
		}
		void EditSavedOrder(string orderID) {
			var hk = MTSettings.Hotkeys.GetItem(orderID);
			// The editor works on a copy, so the stored record changes only when
			// SaveHotKeyFromEditor adds the edited key back. The UniqueID is tracked in
			// OpenedEditors without duplicates.
			hk = hk.Copy();
			HotkeyEditor.CreateInThread(MTSettings.Hotkeys, hk, MTSettings.Hotkeys.GlobalVars, SaveHotKeyFromEditor, false, this);
			if (!OpenedEditors.Contains(hk.UniqueID)) OpenedEditors.Add(hk.UniqueID);
		}
		public string SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm) {
			// Keys whose UniqueID contains ":nosave" are not stored. Otherwise the key is added or
			// replaced, and the active key set is recalculated.
			if (!key.UniqueID.Contains(":nosave")) {
				MTSettings.Hotkeys.AddItem(key, true);
				MTSettings.Hotkeys.RecalcActiveKeys();
			}

			if (RemoveForm) OpenedEditors.Remove(key.UniqueID);
			return key.UniqueID;
		}

		void ribBtSavedOrders_Click(object sender, EventArgs e) {
			// The callback ignores the dropdown's result value and forwards only the chosen action
			// and order ID.
			StoredOrderDropdown.ShowStoredOrders(this, (dltResult, actions, storedOrderID) => {
				DoSavedOrders(actions, storedOrderID);
			}, StoredOrderDropdownActions.Base, default(Point), ToolStripDropDownDirection.BelowRight);
		}

		void txtFixed_KeyPress(object sender, KeyPressEventArgs e) {
			// Escape (27) cancels editing. Enter without Shift or Ctrl commits the annotation,
			// while Shift+Enter and Ctrl+Enter are left unhandled.
			if (e.KeyChar == 27) {
				CancelFixedTextEditing();
				e.Handled = true;
				return;
			}

			if (e.KeyChar == '\r') {
				if (!ShiftPressed && !ControlPressed) {
					CreateFixedFontAnnotation();
					e.Handled = true;
					return;
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Borrow is disposed and cleared whether or not disposing is true, before the designer
			// components and the base class are disposed.
			Borrow.DisposeIt();
			Borrow = null;
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
