/*
 * Routes keyboard and menu actions for a chart window to zooming, scrolling, drawing, trading,
 * indicator-visibility and account commands, and passes any action it does not handle to the base
 * class. It also builds the right-click menu for the indicator whose legend entry is under the
 * mouse, using MouseOverLegendChartNum and MouseOverLegend, which are set elsewhere, to pick that
 * indicator. It opens the parameter editor for an indicator and hooks the editor's change and
 * close events. Most menu handlers change chartIndicators or CandlePatterns and then call
 * LoadAndSetupCharts, so the charts are rebuilt from the new state. Printing reports the window as
 * printable and hands rendering to MTPrintPreview with an 8 mm top margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System.Threading;
using System.Diagnostics;

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Printing;

using System.Runtime.CompilerServices;


using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// ChartWindow displays a chart for one symbol.
	/// </summary>
	public partial class ChartWindow 
	{
		/// <summary>
		/// The menu is created on first access. Its items are rebuilt on every Opening event from
		/// whichever legend entry is under the mouse at that moment.
		/// </summary>
		public MTThemedContextMenu IndicatorMenu
		{
			get
			{
				if (_indicatorMenu == null)
				{
					_indicatorMenu = new MTThemedContextMenu();
					// The handler reads the property rather than the field, so each opening goes
					// through SkinIt again on the same menu instance.
					_indicatorMenu.Opening += (sender, e) => { PopulateIndicatorMenu(this.IndicatorMenu); };
					// A blank item is added when the menu is created. PopulateIndicatorMenu clears
					// it once it finds an indicator; on its early returns the existing items stay
					// as they are.
					_indicatorMenu.Items.Add(new ToolStripMenuItem());
				}
				return _indicatorMenu.SkinIt();
			}
		}


		#region Action and Print
		/// <summary>
		/// Returns true when the action was handled or consumed here. Returns false when it should
		/// be left for another handler, as when a text control has focus, so that keys like arrows
		/// or Home reach the text box. Symbols is used only when the action is passed to
		/// base.MainAction.
		/// </summary>
		public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
		{
			// The time is stamped before the switch, so every action updates it, including
			// rejected ones and ones passed to the base class.
			LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

			switch (menuAction)
			{
				case MTShortcuts.Action.Many_Backfill:
					Backfill();
					return true;

				case MTShortcuts.Action.Reserved_EditCopy:
					CopyImage(false);
					return true;

				case MTShortcuts.Action.Chart_NewIndicator:
					EditIndicators();
					return true;
				case MTShortcuts.Action.Chart_SetToStandardSize1:
					Width = 1920;
					Height = 1080;
					ForceOnScreen(null, new Size(1920, 1080));
					return true;
				case MTShortcuts.Action.Chart_SetToStandardSize2:
					// Width - mainChart.Width is the part of the window that is not the main
					// chart, so the main chart ends up 693 wide; for example a 900-wide window
					// with an 800-wide chart becomes 693 + 100 = 793.
					Width = 693 + (Width - mainChart.Width);
					int addheight = 0;
					// Sums every chart pane's height plus 2 pixels per pane, then keeps the rest
					// of the window's height and gives the panes 750 in total; for example a
					// 1000-high window with panes of 400 and 300 gives addheight 704 and a new
					// height of 750 + 1000 - 704 - 2 = 1044.
					foreach (ChartInfo ci in Charts)
					{
						addheight += ci.TheChart.Height + 2;
					}
					Height = 750 + Height - addheight - 2;
					ForceOnScreen(null, null);
					return true;
				case MTShortcuts.Action.Chart_StartFixedFontText:
					LastMousePos = Cursor.Position;
					StartFixedFontText(null);
					return true;
				case MTShortcuts.Action.Chart_HideIndicatorsAll:
					// The 'all' and 'main' toggles both take their new state from
					// HideMainIndicators; the 'separate' toggle uses HideSeparateIndicators.
					SetHideIndicatorsAll(!Charts.HideMainIndicators);
					return true;
				case MTShortcuts.Action.Chart_HideIndicatorsMain:
					SetHideIndicatorsMain(!Charts.HideMainIndicators);
					return true;
				case MTShortcuts.Action.Chart_HideIndicatorsSeparate:
					SetHideIndicatorsSeparate(!Charts.HideSeparateIndicators);
					return true;
				case MTShortcuts.Action.Global_APIInfoSend:
					SendInfoToAPI(null);
					return true;
				// Every zoom shortcut variant zooms by the same single step.
				case MTShortcuts.Action.Chart_ZoomIn:
				case MTShortcuts.Action.Chart_ZoomIn_1:
				case MTShortcuts.Action.Chart_ZoomIn_2:
				case MTShortcuts.Action.Chart_ZoomIn_3:
					ZoomIn(1);
					return true;
				case MTShortcuts.Action.Chart_ZoomOut:
				case MTShortcuts.Action.Chart_ZoomOut_1:
				case MTShortcuts.Action.Chart_ZoomOut_2:
				case MTShortcuts.Action.Chart_ZoomOut_3:
				case MTShortcuts.Action.Chart_ZoomOut_4:
				case MTShortcuts.Action.Chart_ZoomOut_5:
					ZoomOut(1);
					return true;
				case MTShortcuts.Action.Chart_GoToStart:
				case MTShortcuts.Action.Chart_GoToStart_1:
					// Navigation, quantity and edit shortcuts return false while a text control
					// has focus, so the key is not swallowed by the chart.
					if (IsInsideTextControl) return false;
					ScrollStart();
					return true;
				case MTShortcuts.Action.Chart_GoToEnd:
				case MTShortcuts.Action.Chart_GoToEnd_1:
					if (IsInsideTextControl) return false;
					ScrollEnd();
					return true;
				case MTShortcuts.Action.Chart_ScrollLeft:
				case MTShortcuts.Action.Chart_ScrollLeft_1:
					if (IsInsideTextControl) return false;
					ScrollLeft(1);
					return true;
				case MTShortcuts.Action.Chart_ScrollRight:
				case MTShortcuts.Action.Chart_ScrollRight_1:
					if (IsInsideTextControl) return false;
					ScrollRight(1);
					return true;
				case MTShortcuts.Action.Chart_PageLeft:
				case MTShortcuts.Action.Chart_PageLeft_1:
					if (IsInsideTextControl) return false;
					ScrollLeftPage();
					return true;
				case MTShortcuts.Action.Chart_PageRight:
				case MTShortcuts.Action.Chart_PageRight_1:
					if (IsInsideTextControl) return false;
					ScrollRightPage();
					return true;
				case MTShortcuts.Action.Chart_ScrollUp:
					if (IsInsideTextControl) return false;
					ScrollUp();
					return true;
				case MTShortcuts.Action.Chart_ScrollDown:
					if (IsInsideTextControl) return false;
					ScrollDown();
					return true;
				case MTShortcuts.Action.Chart_TradeQtyUp:
					if (IsInsideTextControl) return false;
					ribTradeQty.SpinUp();
					return true;
				case MTShortcuts.Action.Chart_TradeQtyDown:
					if (IsInsideTextControl) return false;
					ribTradeQty.SpinDown();
					return true;

				case MTShortcuts.Action.Chart_DeleteAnnotation:
					if (IsInsideTextControl) return false;
					// Without a selected drawing item nothing happens, but the action is still
					// reported as handled.
					if (DrawingItemSelectedNum >= 0)
						DeleteDrawingItem(-1);
					return true;
				case MTShortcuts.Action.Chart_CopyAnnotation:
					if (IsInsideTextControl) return false;
					if (DrawingItemSelectedNum >= 0)
						CopyCurrentlySelectedDrawItem(false, null);
					return true;
				case MTShortcuts.Action.Chart_EditAnnotation:
					if (IsInsideTextControl) return false;
					// Errors from the annotation editor are reported through MTError instead of
					// propagating, and the action counts as handled either way.
					try
					{
						if (DrawingItemSelectedNum >= 0)
							EditCurrentlySelectedDrawItem(null, Cursor.Position.X, Cursor.Position.Y);
					}
					catch (Exception ex)
					{
						MTErrorObj.Actions ErrorAction = MTErrorObj.Actions.ShowToUser;
						if (!(IsClosed || IsDisposed)) ErrorAction |= MTErrorObj.Actions.ShowToUser;
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorAction, null, null, ex);
					}
					return true;
				case MTShortcuts.Action.Chart_ToggleTradeBeads:
					// Trade bead actions are consumed even when trading is disabled, in which case
					// they do nothing.
					if (TradingEnabled)
						ribTradeBeads_Click(ribTradeBeads, EventArgs.Empty);
					return true;
				case MTShortcuts.Action.Chart_ClearTradeBeads:
					if (TradingEnabled)
					{
						// Clearing replaces the bead array with a new one of TRADEBEADS_MAX empty
						// slots, then refreshes the bead display and notifies.
						TradeBeads = new TradeBead[TRADEBEADS_MAX];
						UpdateTradeBeads(true);
						SetCurrentBeadsAndNotify();
					}
					return true;
				case MTShortcuts.Action.Many_BuyAtBid:
				case MTShortcuts.Action.Many_SellAtAsk:
				case MTShortcuts.Action.Many_BuyAtMarket:
				case MTShortcuts.Action.Many_SellAtMarket:
				case MTShortcuts.Action.Chart_Buy:
				case MTShortcuts.Action.Chart_BuyAtAsk:
				case MTShortcuts.Action.Chart_Sell:
				case MTShortcuts.Action.Chart_SellAtBid:
				case MTShortcuts.Action.Chart_DropCapsule:
					// All order-entry shortcuts share TradeAction, which receives the action
					// itself to tell them apart.
					if (IsInsideTextControl) return false;
					TradeAction(menuAction, 0, 0);
					return true;
				case MTShortcuts.Action.Many_Flatten:
					TRADE_FlattenReverse(TradeCommandType.FlattenCurrent);
					return true;
				case MTShortcuts.Action.Many_Reverse:
					TRADE_FlattenReverse(TradeCommandType.ReverseCurrent);
					return true;
				// Chart keys for this are easily conflicted and eliminated, therefore 'Many'. No need for quote keys.
				case MTShortcuts.Action.Many_CancelAllBuys:
					// The flags are combined with bitwise OR: the buy side covers Cover, Buy and
					// Reverse, the sell side covers Sell, Short and Reverse, and cancel-all covers
					// all five.
					TRADE_CancelAll(OrderAction.Cover | OrderAction.Buy | OrderAction.Cover | OrderAction.Reverse, CapsuleType.SubCapsule, null);
					return true;
				case MTShortcuts.Action.Many_CancelAllSells:
					TRADE_CancelAll(OrderAction.Sell | OrderAction.Short | OrderAction.Sell | OrderAction.Reverse, CapsuleType.SubCapsule, null);
					return true;
				case MTShortcuts.Action.Many_CancelAll:
					TRADE_CancelAll(OrderAction.Cover | OrderAction.Buy | OrderAction.Sell | OrderAction.Short | OrderAction.Cover | OrderAction.Reverse | OrderAction.Sell | OrderAction.Reverse, CapsuleType.SubCapsule, null);
					return true;

				case MTShortcuts.Action.Many_HalfQty:
					if (IsInsideTextControl) return false;
					HalfTheQty();
					return true;
				case MTShortcuts.Action.Many_DoubleQty:
					if (IsInsideTextControl) return false;
					DoubleTheQty();
					return true;

				case MTShortcuts.Action.Chart_ReloadPaintbars:
					Charts.ResetAllPaintbars();
					return true;
				case MTShortcuts.Action.Chart_HideAnnotations:
					if (IsInsideTextControl) return false;
					// The button's pressed state is flipped first, and then its click handler runs
					// as if the button had been clicked, so the handler sees the new state.
					ribDrawHide.Pressed = !ribDrawHide.Pressed;
					ribDrawHide_Click(ribDrawHide, new EventArgs());
					return true;
				case MTShortcuts.Action.Chart_HideTraceBox:
					if (IsInsideTextControl) return false;
					MTSettings.CHART_AlwaysTrace = !MTSettings.CHART_AlwaysTrace;
					return false;
				case MTShortcuts.Action.Global_AccountView:
					// When trading is enabled and AccountKey is not blank, this opens the account
					// view for that account through CreateInThread. Otherwise it asks the
					// dashboard to run its "TradeAccountView" action, marshalled onto the
					// dashboard's thread with Invoke.
					string isTradingEnabled = TradingEnabled ? AccountKey : null;
					if (String.IsNullOrWhiteSpace(isTradingEnabled))
					{
						DashboardUC UC = MTSettings.CurrentApp.Logo.Dashboard.dashboardUC;
						UC.Invoke((Action)delegate () { UC.DoActionByTag("TradeAccountView"); });
					}
					else
						TradeAccountView.CreateInThread(typeof(TradeAccountView), AccountKey);
					return true;
				case MTShortcuts.Action.Global_TradeTicket:
					// With trading disabled the trade ticket receives a null account key and only
					// the symbol.
					string doveKey = TradingEnabled ? AccountKey : null;
					MTSettings.SendToTradeTicket(Symbol, doveKey);
					return true;
				case MTShortcuts.Action.Many_ManualRefresh:
					// Without trading the action is left for other handlers. With trading, fresh
					// transactions and positions are requested from the account's trade streamer,
					// if one is found.
					if (!TradingEnabled) return false;
					if (MTLogging.Level(10)) Trace.WriteLine("ChartWindow - MANUAL REFRESH REQUESTED for: " + AccountKey);
					IBaseStreamer str = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);

					if (str != null)
					{
						str.TradeReqTransactions(Account.AccountID, true);
						str.TradeReqPositions(Account.AccountID, true);
					}
					return true;

				case MTShortcuts.Action.Chart_Draw_BASE:
				case MTShortcuts.Action.Chart_Draw_Text:
				case MTShortcuts.Action.Chart_Draw_Oval:
				case MTShortcuts.Action.Chart_Draw_Rectangle:
				case MTShortcuts.Action.Chart_Draw_FibRetracements:
				case MTShortcuts.Action.Chart_Draw_FibFans:
				case MTShortcuts.Action.Chart_Draw_AndrewsPitchfork:
				case MTShortcuts.Action.Chart_Draw_FibTime:
				case MTShortcuts.Action.Chart_Draw_Circle:
				case MTShortcuts.Action.Chart_Draw_AlertLine:
				case MTShortcuts.Action.Chart_Draw_Triangle:
				case MTShortcuts.Action.Chart_Draw_FibExpansions:
				case MTShortcuts.Action.Chart_Draw_Channel:
				case MTShortcuts.Action.Chart_Draw_DragScroll:
				case MTShortcuts.Action.Chart_Draw_Spiral:
				case MTShortcuts.Action.Chart_Draw_HLine:
				case MTShortcuts.Action.Chart_Draw_RiskReward:
					// The DrawType is the action's offset from Chart_Draw_BASE, narrowed to a
					// byte; Chart_Draw_BASE itself yields DrawType value 0.
					SetDrawingType((DrawType)((byte)(menuAction - MTShortcuts.Action.Chart_Draw_BASE)));
					return true;
				default:
					return base.MainAction(menuAction, Symbols);
			}
		}

		public override bool AllowPrint { get { return true; } }

		public override string PrintPreviewType { get { return "CHART"; } }

		// Margin TOP 8mm
		public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, CancellationToken cancelToken)
		{
			return MTPrintPreview.RenderChartWindow(this, printDoc, 8.0f, progressWin, cancelToken);
		}
		#endregion

		/// <summary>
		/// Copies the window image with the window title as its caption and the configured image
		/// mark placed on the right; NoDelay is passed through unchanged.
		/// </summary>
		public void CopyImage(bool NoDelay)
		{
			Copy(false, Text, MTSettings.ImageMark, MTMarkLocation.Right, NoDelay);
		}

		#region IndicatorMenu
		/// <summary>
		/// With InMainMenu false the whole menu is cleared and captions stay generic. With
		/// InMainMenu true, only the leading items tagged "IndicatorMenu" are removed, so the host
		/// menu's own items remain, and captions name the indicator. Every click handler captures
		/// ind, so it acts on the indicator that was under the mouse when the menu was built.
		/// </summary>
		private void PopulateIndicatorMenu(ContextMenuStrip menu, bool InMainMenu = false)
		{
			try
			{
				if (IsClosed || IsDisposed) return;
				// A chart number of -100 or a negative legend index leaves the menu as it was.
				if (MouseOverLegendChartNum == -100)
				{
					return;
				}
				if (MouseOverLegend < 0)
				{
					return;
				}
				if (Charts == null) return;
				ChartIndicator ind = Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend];
				if (ind == null) return;
				if (!InMainMenu) menu.Items.Clear();
				else
				{
					// Removal stops at the first item that does not carry the "IndicatorMenu"
					// string tag, so only an unbroken run at the top is removed.
					while (menu.Items.Count > 0 && menu.Items[0].Tag is string && (string)menu.Items[0].Tag == "IndicatorMenu")
						menu.Items.RemoveAt(0);
				}

				ToolStripLabel label = new ToolStripLabel(String.Format("Indicator: {0}", ind.LongNameWithParams));
				label.ForeColor = MTThemes.GetColor(Theme_Color.PanelTitleText);
				label.Tag = "IndicatorMenu";
				menu.Items.Add(label);

				ToolStripMenuItem item;
				// For pattern indicators the name comes from the inner indicator's
				// LongNameWithParams, and the edit caption changes to pattern selection.
				string nm = (InMainMenu ? ind.LongNameWithParams : null);

				if (nm != null && ind.Indicator is Ind_Patterns)
				{
					nm = ind.Indicator.LongNameWithParams;
					item = new ToolStripMenuItem("Edit Pattern Selection");
				}
				else
					item = new ToolStripMenuItem(String.Format("Edit Parameters{0}{1}", InMainMenu ? " for " : null, nm));
				item.Tag = "IndicatorMenu";
				item.Image = Properties.Resources.EditSmall;
				item.Click += (sender, e) =>
				{
					IndEdit(ind);
				};
				menu.Items.Add(item);

				// Copy and Paste for pattern Selections
				if (ind.Indicator is Ind_Patterns)
				{
					ToolStripSeparator sep = new ToolStripSeparator();
					sep.Tag = "IndicatorMenu";
					menu.Items.Add(sep);

					item = new ToolStripMenuItem("Copy");
					item.Tag = "IndicatorMenu";
					item.Image = Properties.Resources.CopySmall;
					item.Click += (sender, e) =>
					{
						// Copy is enabled only when at least one candle pattern is selected, and
						// the click checks again because the selection can change while the menu
						// is open.
						if (CandlePatterns != null && CandlePatterns.Selected != null && CandlePatterns.Selected.Count > 0)
						{
							CandlePatternSelection.Clipboard = CandlePatterns.Copy();
						}
					};
					item.Enabled = (CandlePatterns != null && CandlePatterns.Selected != null && CandlePatterns.Selected.Count > 0);
					menu.Items.Add(item);

					item = new ToolStripMenuItem("Paste");
					item.Tag = "IndicatorMenu";
					item.Image = Properties.Resources.Paste16;
					item.Click += (sender, e) =>
					{
						if (CandlePatternSelection.Clipboard != null && CandlePatternSelection.Clipboard.Selected != null && CandlePatternSelection.Clipboard.Selected.Count > 0)
						{
							// The chart's pattern selection is replaced with a copy taken from the
							// clipboard selection, and the charts are rebuilt.
							CandlePatterns = CandlePatternSelection.Clipboard.Copy();
							LoadAndSetupCharts(false);
						}
					};
					item.Enabled = (CandlePatternSelection.Clipboard != null && CandlePatternSelection.Clipboard.Selected != null && CandlePatternSelection.Clipboard.Selected.Count > 0);
					menu.Items.Add(item);
				}

				// Specific to Paintbar -> to tell user indicators can be added
				if (ind.Indicator is Ind_Paintbar && !(ind.Indicator is Ind_Patterns))
				{
					item = new ToolStripMenuItem("Add Indicators Used by the Paintbar to the Chart");
					item.Tag = "AddPBINdicators";
					item.Image = Properties.Resources.pbindadd;
					item.Click += (sender, e) =>
					{
						// Parameter 1 of the paintbar holds the indicator list; it is stored in
						// CreateIndicatorsForPaintbar before LoadAndSetupCharts(true) runs.
						string PB_Inds_To_add = ind.ParamValues[1].StringValue;
						CreateIndicatorsForPaintbar = PB_Inds_To_add;
						LoadAndSetupCharts(true);
					};
					menu.Items.Add(item);
				}


				item = new ToolStripMenuItem("Delete Indicator" + (nm == null ? "" : ": " + nm));
				item.Tag = "IndicatorMenu";
				item.Image = Properties.Resources.DeleteSmall;
				item.Click += (sender, e) =>
				{
					// Deleting the patterns indicator clears the pattern selection instead of
					// removing an entry from chartIndicators.
					if (ind.Indicator is Ind_Patterns)
					{
						CandlePatterns.Clear();
						LoadAndSetupCharts(false);
					}
					else
					{
						int indNum = chartIndicators.IndexOf(ind);
						if (indNum >= 0)
						{
							bool delegateRemoved = chartIndicators[indNum].Indicator is Ind_CompareSymbol;
							// If the previous indicator links to this one and this one links to
							// nothing further, the previous link is set to None, since its next
							// indicator is being removed.
							if (indNum > 0 && chartIndicators[indNum - 1].IsLinkedToNext && !ind.IsLinkedToNext)
								chartIndicators[indNum - 1].LinkedToNext = ChartIndicator.IndLinkType.None;
							// if a COMPARE SYMBOL is removed, then unsubscribe the streamer to the symbol
							if (chartIndicators.Remove(ind))
							{
								// The streamer subscription is updated only when the removal
								// succeeded and the removed indicator was a compare symbol.
								if (delegateRemoved) UpdateStreamerSubscription(Symbol, Symbol, true);
								LoadAndSetupCharts(false);
							}
						}
					}
				};
				menu.Items.Add(item);


				// Parameter 100001 holds the hidden flag: when it is true the item offers "Show".
				// The click flips the flag and, for patterns, copies it into CandlePatterns.Hidden
				// before the rebuild.
				if (ind.ParamValues[100001].Values[0].Boolean)
					item = new ToolStripMenuItem("Show Indicator" + (nm == null ? "" : ": " + nm));
				else
					item = new ToolStripMenuItem("Hide Indicator" + (nm == null ? "" : ": " + nm));
				item.Tag = "IndicatorMenu";
				item.Click += (sender, e) =>
				{
					ind.ParamValues[100001].BooleanValue = !ind.ParamValues[100001].BooleanValue;
					if (ind.Indicator is Ind_Patterns) CandlePatterns.Hidden = ind.ParamValues[100001].BooleanValue;
					LoadAndSetupCharts(false);
				};
				menu.Items.Add(item);

				if (ind.Indicator is Ind_CompareSymbol)
				{
					// Compare-symbol indicators get a Backfill item for their own symbol from
					// parameter 1. It uses the intraday source and type, or the daily source with
					// DayOrHigher, depending on Intraday.
					string indSymbol = ind.ParamValues[1].StringValue;
					item = new ToolStripMenuItem(String.Format("Backfill"));
					item.Tag = "IndicatorMenu";
					item.Image = Properties.Resources.BackfillSmall;
					item.Click += (sender, e) =>
					{
						string Source = (Intraday ? MTSettings.DefaultBackfillSourceID : MTSettings.DefaultHistBackfillSourceID);
						Backfill(Source, (Intraday ? MTSettings.DefaultBackfillType : StreamerSymbolSubType.DayOrHigher), indSymbol);
					};
					menu.Items.Add(item);

					// Anchor entries are added only when the type is exactly Ind_CompareSymbol,
					// not for types derived from it.
					if (ind.Indicator.GetType() == typeof(Ind_CompareSymbol))
						PopulateAnchorMenu(menu, true);
				}

				// Add a separator if adding this to the main menu
				if (InMainMenu)
				{
					ToolStripSeparator ts = new ToolStripSeparator();
					ts.Tag = "IndicatorMenu";
					menu.Items.Add(ts);
				}



				if (InMainMenu && ind.Indicator is Ind_Patterns)
				{
					// One Unselect item is added per hinted pattern, with patname captured on each
					// pass of the loop. Selected and BullBear are removed at the same index so the
					// two lists stay aligned.
					for (int i = 0; i < HintCandlePatterns.Count; i++)
					{
						item = new ToolStripMenuItem("Unselect " + CandlePatternDefinition.Patterns[HintCandlePatterns[i]].Name);
						item.Tag = "IndicatorMenu";
						item.Image = Properties.Resources.DeleteSmall;
						string patname = CandlePatternDefinition.Patterns[HintCandlePatterns[i]].Name;
						item.Click += (sender, e) =>
						{
							int pn = CandlePatterns.Selected.IndexOf(patname);
							if (pn >= 0)
							{
								CandlePatterns.Selected.RemoveAt(pn);
								CandlePatterns.BullBear.RemoveAt(pn);
								LoadAndSetupCharts(false);
							}
						};
						menu.Items.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj.Actions ErrorAction = MTErrorObj.Actions.ShowToUser;
				if (!(IsClosed || IsDisposed)) ErrorAction |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorAction, null, null, ex);
			}
		}
		#endregion

		/// <summary>
		/// Uses the chart's int Tag as its pane index and returns the first indicator whose
		/// LegendRect contains the point. Returns null when nothing matches, when the tag is not an
		/// int, or after an error has been reported.
		/// </summary>
		private ChartIndicator IndLegendClicked(TChart chart, Point location)
		{
			try
			{
				if (chart == null) return null;
				int chartNum = 0;
				if (chart.Tag is int)
				{
					chartNum = (int)chart.Tag;
					for (int j = 0; j < Charts[chartNum].Indicators.Count; j++)
					{
						if (Charts[chartNum].Indicators[j].LegendRect.Contains(location))
						{
							return Charts[chartNum].Indicators[j];
						}
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj.Actions ErrorAction = MTErrorObj.Actions.ShowToUser;
				if (!(IsClosed || IsDisposed)) ErrorAction |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorAction, null, null, ex);
			}
			return null;
		}

		#region Indicator Editing

		/// <summary>
		/// Pattern indicators open the candle pattern editor; other indicators open a drop-down
		/// editor placed at the legend's bottom-left, or at X,Y in chart coordinates when both are
		/// given. Returns true once an editor has started, and false on null input or error.
		/// FormWaitCursor is reset in finally on every path.
		/// </summary>
		private bool IndEdit(ChartIndicator ind, int X = -1, int Y = -1)
		{
			if (ind == null) return false;

			FormWaitCursor = true;
			try
			{
				if (ind.Indicator is Ind_Patterns)
					EditCandlePatterns();
				else
				{
					// The indicator and editedInd are recorded before the editor opens so that
					// indHost_ParameterChanged and indHost_FormClosed can work on them.
					ind.EditingIndicator = ind.Indicator;
					this.editedInd = ind;

					Point tocenter = (X == -1 || Y == -1) ? this.editedInd.Chart.PointToScreen(new Point(this.editedInd.LegendRect.Left, this.editedInd.LegendRect.Bottom)) :
											this.editedInd.Chart.PointToScreen(new Point(X, Y));

					IndEditorHost.DialogButtons DlgBtns = IndEditorHost.DialogButtons.CloseSelect | IndEditorHost.DialogButtons.PrevNext;
					// For price alerts, the alert under the mouse on the main chart is looked up.
					// If one is found, its ID is kept and an EditAlert button is added; otherwise
					// the ID is cleared so an earlier alert is not edited by mistake.
					if (ind.Indicator is Ind_PriceAlerts)
					{
						// find the alert under the cursor so it can be edited from the editor
						Point mouseOverPt = mainChart.PointToClient(Cursor.Position);
						MTAlertDisplayedOnChart showOnChartAlert = DisplayedAlerts.Detect(mouseOverPt.X, mouseOverPt.Y);
						if (showOnChartAlert != null)
						{
							PriceAlertEditingAlertID = showOnChartAlert.ID;
							DlgBtns |= IndEditorHost.DialogButtons.EditAlert;
						}
						else PriceAlertEditingAlertID = null;
					}

					indHost = IndEditorHost.OpenDropDown(this, tocenter, ToolStripDropDownDirection.BelowRight, ColorSetID, ChartBackgroundColor, this.editedInd.EditingIndicator, true, DlgBtns, ind.Description);
					indHost.ParameterChanged += indHost_ParameterChanged;
					indHost.FormClosed += indHost_FormClosed;
					indHost.DropDownParent = this;
				}
				return true;
			}
			catch (Exception ex)
			{
				MTErrorObj.Actions ErrorAction = MTErrorObj.Actions.ShowToUser;
				if (!(IsClosed || IsDisposed)) ErrorAction |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorAction, null, null, ex);
			}
			finally
			{
				FormWaitCursor = false;
			}
			return false;
		}

		//--------------------------------------------------------
		private bool MaxPainEdit(Point location)
		{
			// location is taken in mainChart coordinates, and the menu opens below and to the
			// right of it. The method returns false after showing the menu.
			MaxPainMenu.Show(mainChart, location, ToolStripDropDownDirection.BelowRight);
			return false;
		}
		#endregion
	}
}
