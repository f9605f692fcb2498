/*
 * Shows a delayed price quote tooltip over the chart and reports whether a line drawing item is
 * being dragged level or sloped. PriceTooltipShow schedules a restartable action through
 * DelayedActionShowPriceTooltip that builds a quote summary from the symbol data and shows it near
 * the mouse. PriceTooltipHide cancels pending runs and hides the tooltip. Both methods share
 * PriceToolTipShown and _priceTooltipLock, so a hide that lands between scheduling and display
 * keeps the tooltip from reappearing.
 */
using PRIRONOR.Shared;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows;
using System.Drawing.Text;
using System.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Linq.Expressions;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using Steema.TeeChart.Styles;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Steema.TeeChart;
using Newtonsoft.Json;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{

		// caller: UIThread
		void	PriceTooltipShow() {
			// Any exception is logged through MTError with the symbol and window text instead of
			// reaching the UI caller.
			try {
				if (MTSettings.CurrentApp.InLayoutReload)
					return;

				// If the charts or data are gone, or the flag is already cleared, the else branch
				// cancels scheduled runs and hides the tooltip.
				if (Charts!=null && ChartData!=null && PriceToolTipShown) { // else app closing

					// The action runs later, so the mouse position and quote values are read at
					// display time, not when the call was made.
					DelayedActionShowPriceTooltip.ActionDelayedRestart(()=>{ // executed on UiThread
						var mouse = MousePosition;
						// When the mouse has left the client area, the tooltip is hidden instead
						// of being shown at an outside point.
						if (PriceToolTipShown && ClientRectangle.Contains(PointToClient(mouse))==false) {
							PriceTooltipHide();
							return;
						}
						mouse.Offset(3, 3); // this is basically the same offset as standard Tooltip()

						var symdata=((SymbolPersistentData)ChartData.Symbol);
						// The percent line divides Change by the earlier price, Last minus Change:
						// for Last 105 and Change 5 it gives 5*100/100 = 5. Change and percent
						// pass double.MinValue as MinInc instead of the tick size.
						var s=string.Format("{0}"+
						                    "\r\n"+ " Last: {1}"+
						                    "\r\n"+ "   Bid: {2}"+
						                    "\r\n"+ "  Ask: {3}"+
						                    "\r\n"+ "High: {4}"+
						                    "\r\n"+ " Low: {5}"+
						                    "\r\n"+ " Chg: {6}"+
						                    "\r\n"+ "    %: {7}%"+
						                    "\r\n"+ "   Vol: {8}",
						                    Symbol,
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, symdata.Last,		1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: symdata.MinTickSize),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, symdata.Bid,		1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: symdata.MinTickSize),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, symdata.Ask,		1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: symdata.MinTickSize),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, symdata.High,		1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: symdata.MinTickSize),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, symdata.Low,		1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: symdata.MinTickSize),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, ChartData.Symbol.Change,	1, Charts[0].ChartValueFormatString, ForceIt: true, ForPrice: true, MinInc: double.MinValue),
						                    FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, ChartData.Symbol.Change*100/(symdata.Last-ChartData.Symbol.Change), 1, "##0.##", ForceIt: true, ForPrice: true, MinInc: double.MinValue),
						                    string.Format(VolumeFormatter, "{0:K#,##0.00}", symdata.Volume)) ;

						// The flag is checked again under the lock that PriceTooltipHide also
						// takes, so a hide that ran after scheduling is not undone.
						lock (_priceTooltipLock) {
							if (PriceToolTipShown) {
								PriceToolTip.Active=true; // make it visible - there can be an earlier new item inserted into cycle before this line
								PriceToolTip.ShowEvenIfInactiveAbsolute(this, s, mouse);
								PriceToolTipShown=true;
							}
						}
					});
				} else {
					// Clearing the flag first makes any action still queued skip display at its
					// own check, and the hide is posted to the UI thread.
					PriceToolTipShown=false;
					DelayedActionShowPriceTooltip.AbortAllRestarts();
					UIPost(new SendOrPostCallback(a=>{
						PriceTooltipHide();
					}), null);
				}

			} catch(Exception ex) {
				var e=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "CHART.PriceTooltipShow symbol="+StrSymbol+" : "+SafeText, null, ex);
				MTError.AddError(e);
			}
		}

		// caller: UIThread
		void PriceTooltipHide() {
			lock(_priceTooltipLock) {
				// Pending delayed shows are aborted, and the flag is cleared even when no tooltip
				// has been created.
				DelayedActionShowPriceTooltip.AbortAllRestarts();
				if (_priceToolTip!=null) {
					PriceToolTipShown = false;
					_priceToolTip.Hide(mainChart);
				} else PriceToolTipShown=false;
			}
		}

		/// <summary>
		/// True only while a ChartDrawItem_Line is being drawn with DrawingItemPoint equal to 5 and
		/// its first two coordinates share one Y, which makes it a level line.
		/// </summary>
		public bool DraggingHorizontalLine {
			get {
				if (DrawingItem!=null) {
					if (IsDrawingItem==true) {
						if (DrawingItem is ChartDrawItem_Line) {
							if (DrawingItemPoint==5) {
								if (DrawingItem.Coords[0].Y==DrawingItem.Coords[1].Y) {
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Same chain of tests as DraggingHorizontalLine with the Y comparison inverted, so the two
		/// are never both true, and both are false for other items or points.
		/// </summary>
		public bool DraggingNonHorizontalLine {
			get {
				if (DrawingItem!=null) {
					if (IsDrawingItem==true) {
						if (DrawingItem is ChartDrawItem_Line) {
							if (DrawingItemPoint==5) {
								if (DrawingItem.Coords[0].Y!=DrawingItem.Coords[1].Y) {
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}
	}
}
