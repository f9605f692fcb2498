/*
 * Handles the chart window's ribbon commands: opening a new chart, clearing annotations, syncing
 * other open charts, resetting to defaults, and loading or saving chart templates. Layouts are
 * deep-cloned before use. The clone's symbol-specific data is replaced with this window's symbol
 * before it is used to create a window or is assigned to LayoutParams. SyncOpenCharts changes
 * layout values for each other registered chart of the same type, then queues LoadChartTemplate on
 * that chart through UIPost. Saved templates come from GetTemplate, are serialized, written as
 * UTF-8, and added to the intraday or historical recent-file list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1Input;
using C1.Win.C1SuperTooltip;
using C1.Win.C1SplitContainer;

using PRIRONOR.Config;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		/// <summary>
		/// The sender's Tag picks the source layout: "CURRENT" clones this window's layout, and a
		/// RecentFileItem loads that template file. With any other sender or tag, layout stays null
		/// and CreateInThread receives a null layout.
		/// </summary>
		private void ribBtNewChart_Click(object sender, EventArgs e)
		{
			// Declared outside the try so the FileNotFoundException handler can name the template
			// and remove its recent-file entry.
			RecentFileItem recentItem = null;
			
			try
			{
				MTLayoutChart layout = null;

				if (sender is RibbonItem)
				{
					if ("CURRENT".Equals((sender as RibbonItem).Tag))
					{
						if(MTLogging.Level(10)) Trace.WriteLine("ChartWindow.ribBtNewChart_Click(CURRENT)", "~INF~");

						// Deep clone, so later edits to the new window's layout cannot reach this
						// window's LayoutParams.
						layout = this.LayoutParams.DeepClone() as MTLayoutChart;
					}
					else
					{
						recentItem = (sender as RibbonItem).Tag as RecentFileItem;
						
						if (recentItem != null)
						{
							if (MTLogging.Level(10)) Trace.WriteLine("ChartWindow.ribBtNewChart_Click(" + recentItem.Name + ")", "~INF~"); 

							layout = MTFiles.LoadObjectFile<MTLayoutChart>(recentItem.FilePath);
							// Reached only if LoadObjectFile returned without throwing, so a
							// failed load does not mark the entry as used.
							recentItem.UpdateLastUsed();
						}
					}

					if (layout != null)
					{
						MTLayoutChart me = (MTLayoutChart)this.LayoutParams;

						// The new chart keeps this window's symbol instead of whatever symbol the
						// template was saved with.
						layout.StripSymbolData(me.Symbol);
						layout.Symbol = me.Symbol;
						// The instance number comes from the window registry for this window type
						// and symbol text; a null symbol passes null.
						layout.InstanceID = MTManagedWindow.RegWinManager.GetRegWindowsNextInstance(me.Type, me.Symbol == null ? null : me.Symbol.Symbol);

						bool noResize = true;

						WINDOWPLACEMENT p = me.WinPlacement;

						// Shifting left and top by TRADEBEADS_MAX places the new window down and
						// to the right of this one instead of directly on top of it.
						p.normalPosition.Left += TRADEBEADS_MAX;
						p.normalPosition.Top  += TRADEBEADS_MAX;
						// Width and height are set again from this window's placement after the
						// shift, so the new window keeps this window's size.
						p.normalPosition.Width = me.WinPlacement.normalPosition.Width;
						p.normalPosition.Height= me.WinPlacement.normalPosition.Height;

						// We can either just resize me (noResize = true) and these set win positions of all, or set my win position, so will be set on construction.
						if (noResize)
							layout.UpdateLocationAndSize(p);
						else
							layout.WinPlacement = p;
					}
				}

				// Builds a window of this window's runtime type for this window's Symbol, using
				// the prepared layout or null.
				MTContentWindow.CreateInThread(this.GetType(), this.Symbol, true, null, layout, false, true, false);
			}
			catch (FileNotFoundException ex)
			{
				// A missing template file is logged with the template's name, and its recent entry
				// is deleted for the matching intraday or historical list so it is not offered
				// again.
				MTErrorObj	err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, 
                                                 String.Format ("Unable to load the Chart Template file \"{0}\".  The file is no longer at the specified location.", recentItem.Name),
                                                 null, ex, null);

				MTError.AddError(err);

				MTSettings.RecentFileType t = this.Intraday ? MTSettings.RecentFileType.ChartIntraday : MTSettings.RecentFileType.ChartHistorical;
				MTSettings.RecentFileDelete(t, recentItem.NodeID);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}

		/// <summary>
		/// The clear menu is filled only while it has no items, so later drop-downs reuse the first
		/// build.
		/// </summary>
		private void ribBtClear_DropDown(object sender, EventArgs e)
		{
			if (this.ribBtClear.Items.Count == 0)
				PopulateRibBtClear();
		}

		protected virtual void ribBtClear_Click(object sender, EventArgs e)
		{
		}

		private void ribBtBackfill_DropDown(object sender, EventArgs e)
		{
			// Backfill and extended-hours menus are rebuilt on every drop-down, unlike the clear
			// menus.
			PopulateRibBackfill(this.ribBtBackfill);
		}

		private void ribExtendedHours_DropDown(object sender, EventArgs e)
		{
			PopulateRibExtendedHours();
		}

		private void ribZoomIn_Click(object sender, EventArgs e)
		{
			this.ZoomIn(1);
		}

		private void ribZoomOut_Click(object sender, EventArgs e)
		{
			this.ZoomOut(1);
		}

		private void ribDrawClear_Click(object sender, EventArgs e)
		{
            try
            {
                // The clicked item's Tag selects the action. The string "ALERTS" clears alert
                // items, a Type clears that draw-item class, and a null tag means clear
                // everything.
                bool isAlert       = (sender as RibbonItem).Tag is String && "ALERTS".Equals((String)(sender as RibbonItem).Tag);
                Type clearItemType = (sender as RibbonItem).Tag as Type;

                if (!isAlert && clearItemType == null)
                {
                    // Only the clear-all path asks for confirmation; any answer other than Yes
                    // returns with nothing removed.
                    if (TaskDialog.TaskDialog.ShowTaskDialogBox(null,
                                                                "Clear All Annotations", "Do you want to remove all Annotations?",
                                                                null, null, null, null, null,
                                                                null,
                                                                TaskDialog.eTaskDialogButtons.YesNo,
                                                                TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question,
                                                                1,
                                                                null, false) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }

                    ClearAllDrawItems(true);
                }
                else
                {
                    // For the alert button clearItemType is null, so isAlert alone selects what is
                    // cleared.
                    ClearDrawItems(clearItemType, isAlert, true);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
		}

		private void ribDrawClear_DropDown(object sender, EventArgs e)
		{
			// A full build adds fourteen items: Clear All, a separator and twelve buttons. More
			// than two items means the menu was already built; otherwise it is cleared and
			// rebuilt.
			if (this.ribDrawClear.Items.Count > 2)
				return;

			PopulateDrawClear();
		}

		/// <summary>
		/// Each button's Tag carries what ribDrawClear_Click should clear, and all buttons share
		/// that one handler. The Name values are distinct per button.
		/// </summary>
		private void PopulateDrawClear()
		{
			this.ribDrawClear.Items.Clear();

			RibbonButton btClearAll = null;

			btClearAll = new RibbonButton("Clear All Annotations");
			btClearAll.Font = Paintbox.Font(this.Ribbon.Font, FontStyle.Bold);
			btClearAll.Name = "CLEARDRAW_ALL";
			// A null Tag sends this button down the confirmed clear-all path in
			// ribDrawClear_Click.
			btClearAll.Tag = null;
			btClearAll.Click += new EventHandler(this.ribDrawClear_Click);
			btClearAll.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btClearAll);
			this.ribDrawClear.Items.Add(new RibbonSeparator());

			RibbonButton btSub = null;

			btSub = new RibbonButton("Clear Lines");
			// Each per-type button tags itself with the draw-item class it removes, and
			// ClearDrawItems receives that Type.
			btSub.Tag = typeof(ChartDrawItem_Line);
			btSub.Name = "CLEARDRAW_LINE";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Circles");
			btSub.Tag = typeof(ChartDrawItem_Circle);
			btSub.Name = "CLEARDRAW_CIRCLE";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Ovals");
			btSub.Tag = typeof(ChartDrawItem_Oval);
			btSub.Name = "CLEARDRAW_OVALS";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Boxes");
			btSub.Tag = typeof(ChartDrawItem_Box);
			btSub.Name = "CLEARDRAW_BOXES";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Triangles");
			btSub.Tag = typeof(ChartDrawItem_Triangle);
			btSub.Name = "CLEARDRAW_TRIANGLES";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Channels");
			btSub.Tag = typeof(ChartDrawItem_Channel);
			btSub.Name = "CLEARDRAW_CHANNELS";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Text");
			btSub.Tag = typeof(ChartDrawItem_Text);
			btSub.Name = "CLEARDRAW_TEXT";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Fibonacci Retracements");
			btSub.Tag = typeof(ChartDrawItem_FibTrace);
			btSub.Name = "CLEARDRAW_FIBRETRACE";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Fibonacci Fans");
			btSub.Tag = typeof(ChartDrawItem_FibFan);
			btSub.Name = "CLEARDRAW_FIBFANS";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Andrews Pitchforks");
			btSub.Tag = typeof(ChartDrawItem_Pitchfork);
			btSub.Name = "CLEARDRAW_ANDREWS";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("Clear Risk/Reward");
			btSub.Tag = typeof(ChartDrawItem_RiskReward);
			btSub.Name = "CLEARDRAW_RISKREWARD";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);

			btSub = new RibbonButton("ALERT Lines/Retracements");
			// A string tag rather than a Type, matched exactly by the "ALERTS" check in
			// ribDrawClear_Click.
			btSub.Tag = "ALERTS";
			btSub.Name = "CLEARDRAW_ALERTS";
			btSub.Click += new EventHandler(this.ribDrawClear_Click);
			btSub.CanBeAddedToQat = true;
			this.ribDrawClear.Items.Add(btSub);
		}

		protected void ribSyncOpen_DropDown(object sender, EventArgs e)
		{
			PopulateRibSyncOpen(false);
		}

		protected void ribSyncOpen_Click(object sender, EventArgs e)
		{
			// Syncing overwrites the other charts' settings, so it proceeds only on an explicit
			// Yes.
			if (TaskDialog.TaskDialog.ShowTaskDialogBox(null,
														"Syncronize Open Charts", "Do you want to syncronize all open charts, thus resetting their settings to be the same as this chart?",
														null, null, null, null, null,
														null,
														TaskDialog.eTaskDialogButtons.YesNo,
														TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question,
														1,
														null, false) != System.Windows.Forms.DialogResult.Yes)
			{
				return;
			}

			SyncOpenCharts();
		}

		private void ribResetToDefault_Click(object sender, EventArgs e)
		{
			// Reapplies the stored default for this form. If GetFormDefault yields no chart
			// layout, LoadChartTemplate returns at once and nothing changes.
			LoadChartTemplate( MTSettings.GetFormDefault(this) as MTLayoutChart, false, MTSettings.CHART_TemplateLoadResize);
		}

        private void ribSetDefault_Click(object sender, EventArgs e)
		{
			MTSettings.SaveFormDefault(this);
		}

		private void ribResetAll_Click(object sender, EventArgs e)
		{
			SetDefaultResetAll();
		}

		/// <summary>
		/// Other open charts are synced to this one only when the base reset reports success; the
		/// base result is passed back to the caller.
		/// </summary>
		public override bool SetDefaultResetAll()
		{
			if (base.SetDefaultResetAll())
			{
				SyncOpenCharts();
				return true;
			}

            return false;
        }

		public override string DisplayType
		{
			get
			{
				return "Chart";
			}
		}

		/// <summary>
		/// Syncronize all open charts to the settings of me, or operate a specific sync type
		/// </summary>
		private void SyncOpenCharts(SyncType syncType = SyncType.All)
		{
			// Only windows registered under this exact runtime type are synced; a null list means
			// there is nothing to do.
			List<RegWindowRec>	RWinsCharts = MTSettings.CurrentApp.RWinManager.GetRegWindows(this.GetType());

			if (RWinsCharts == null)
				return;

			// The PeriodChartType sync compares against this frequency type and skips charts whose
			// frequency type differs.
			MTChartFreqType  meType = MTChartUtil.GetFreqType(this.ChartType);

			MTLayoutChart	meClone = null;

			// For a full sync one template is built once and shared by every queued load.
			// LoadChartTemplate deep-clones its argument, so the charts do not edit a shared
			// object.
			if (syncType == SyncType.All)
				meClone = GetTemplate();

			foreach (RegWindowRec window in RWinsCharts)
			{
				try
				{
					ChartWindow chart = window.Win as ChartWindow;

					// Skips this window and any registered entry whose window is not a
					// ChartWindow.
					if (window.WinID == this.WinID || chart == null)
						continue;

					if (syncType == SyncType.All)
					{
						// Each full-sync load passes ResizeToTemplate true, so targets take this
						// chart's size but keep their own position.
						chart.UIPost(new SendOrPostCallback(delegate(object o)
						{
							chart.LoadChartTemplate(meClone, false, true);
						}));
					}
					else
					{
						// Clone can set values so we don't stomp on each other during the update.
						MTLayoutChart windowClone = chart.LayoutParams as MTLayoutChart;

						// Only the field for the chosen sync type is changed; every other value in
						// the target's layout goes back through LoadChartTemplate as it was.
						switch (syncType)
						{
							case SyncType.All:
								// NOP
								break;
							case SyncType.Period:
								windowClone.ChartPeriod = this.ChartPeriod.Copy();
								break;
							case SyncType.PeriodChartType:
								// continue skips this chart entirely, so no load is queued for it.
								if (meType != MTChartUtil.GetFreqType(windowClone.ChartType))
									continue;
								windowClone.ChartPeriod = this.ChartPeriod.Copy();
								break;
							case SyncType.Frequency:
								windowClone.ChartFreq = this._chartFreq;
								break;
							case SyncType.Indicators:
                                windowClone.IndValues = GetIndParamsStore();
								// The candle pattern selection is deep-cloned so each chart gets
								// its own object; null passes through as null.
								windowClone.CandlePatterns = this.CandlePatterns == null ? (CandlePatternSelection)null : ObjectUtil.DeepClone(this.CandlePatterns);
								break;
							case SyncType.ChartType:
								windowClone.ChartType = this.ChartType;
								// These flags together describe the chart-type style. All of them
								// are cleared on the target, then only those set on this chart are
								// added back. Example: target has ChartTypeHA and this chart has
								// ChartTypeSC, so the result has ChartTypeSC and not ChartTypeHA,
								// and unrelated flags are untouched.
								ChartLayoutFlags FlagsToStrip = ChartLayoutFlags.ChartTypeHA | ChartLayoutFlags.ChartTypeSC | ChartLayoutFlags.ChartTypeLC |
																ChartLayoutFlags.UseHighLow | ChartLayoutFlags.ChartTypeMIDPOINT | 
																ChartLayoutFlags.ChartTypeSolidHollow | ChartLayoutFlags.ChartTypeHLCOnly;

								windowClone.Flags &= ~FlagsToStrip;

								ChartLayoutFlags FlagsToAdd = FlagsToStrip & this.LayoutFlags;

								windowClone.Flags |= FlagsToAdd;
								break;
							case SyncType.ColorSets:
								windowClone.ColorSetID = this.ColorSetID;
								break;
							case SyncType.WindowSize:
								// Reads this window's live placement from its handle rather than
								// the stored layout value.
								windowClone.WinPlacementRaw = WinAPI.GetPlacement(this.SafeHandle);
								break;
						}

						// Warning: in this case, the race condition of using windowClone outside the delegate is probably safe.
						chart.UIPost(new SendOrPostCallback(delegate(object o)
						{
                            // Only a WindowSize sync resizes the target; all other sync types keep
                            // the target's own placement.
                            chart.LoadChartTemplate(windowClone, false, syncType == SyncType.WindowSize);
						}));
					}
				}
				catch (Exception ex )
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
				}
			}
		}

		public MTLayoutChart GetTemplate()
		{
			// Deep clone so stripping unique data and updating last-used never touch this window's
			// live layout; used both for syncing and for saving template files.
			MTLayoutChart	newLayout = (MTLayoutChart)this.LayoutParams.DeepClone();

			newLayout.StripUniqueData();
			newLayout.UpdateLastUsed();

			return newLayout;
		}

		public override void ResetLayoutToDefault(MTLayoutBase template = null)
		{
            // With no template given, a deep clone of the stored default for this window type is
            // used, keyed by GenerateDefaultStoredID.
            if (template == null)
                template = MTSettings.StoredWindows[MTContentWindow.GenerateDefaultStoredID(this.GetType())].DeepClone();

			// The "as" cast turns a non-chart layout into null, which LoadChartTemplate ignores.
			LoadChartTemplate( template as MTLayoutChart, false, true);
        }

		/// <summary>
		/// Resize windows to the requested layout but retain my window settings.
		/// </summary>
		public void LoadChartTemplate(MTLayoutChart template, bool ResizeAndPositionToTemplate = false, bool ResizeToTemplate = false)
		{
			// A null template is ignored, leaving the current layout unchanged.
			if (template == null)
				return;

			try
			{
				// Don't want to modify the template, so use a copy.
				MTLayoutChart newLayout = (MTLayoutChart)template.DeepClone();

				// Save off  the ones we don't want to change
				MTLayoutChart me = (MTLayoutChart)this.LayoutParams;

				// Identity fields come from the current layout, so a template changes how the
				// chart looks but not what it shows or which instance it is.
				newLayout.StripSymbolData(me.Symbol);
				newLayout.Symbol			=	me.Symbol;
				newLayout.InstanceID		=	me.InstanceID;
				newLayout.ChartTimeframeID	=	me.ChartTimeframeID;

                newLayout.SymbolLinkColor = me.SymbolLinkColor;    // don't sync symbol link color.  Actually loading a template will unlink exchanges, so don't need to retain exchange link colors.
                newLayout.TraceLinkColor = me.TraceLinkColor;   // don't sync symbol link or trace link color.

                // Three placement modes. The first takes the template's placement whole. The
                // second takes the template's size at this window's position. The third keeps this
                // window's placement entirely.
                if (ResizeAndPositionToTemplate)
				{
					// let it all through.  Still will look after resize for all windows, etc.
				}
				else if (ResizeToTemplate)	// Just resize, retain my position.  We can just resize since strategy windows don't care about trace anchors.
				{
					// Copies the template's size into this window's placement first, then hands
					// that placement to the new layout; the result has the template's size and
					// this window's position.
					me.UpdateWinSize(newLayout.WinPlacement);
					newLayout.WinPlacement = me.WinPlacement;
				}
				else
				{
					newLayout.WinPlacement = me.WinPlacement;	// All other info from new layout, then set window back to existing window position. 
				}

				newLayout.UpdateLastUsed();
				// Assigned last, after every retained field is copied, so the window receives a
				// complete layout in one assignment.
				this.LayoutParams 			= 	newLayout;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}

		public MTLinkTraceObject TraceLinkObject { get; private set; }

		private void ribResetSeparators_Click(object sender, EventArgs e)
		{
			ResetChartSeparators();
		}

		/// <summary>
		/// Only right clicks open the menu. The menu and its single item are built on the first
		/// click and reused, while SkinIt runs on every show.
		/// </summary>
		private void MainContainer_MouseClick(object sender, MouseEventArgs e)
		{
			if ((e.Button != MouseButtons.Right))
				return;

			if (this.ResetSeparatorsMenu == null)
			{
				this.ResetSeparatorsMenu = new MTThemedContextMenu();

				ToolStripMenuItem tsBtnItem = new ToolStripMenuItem(ribResetSeparators.Text, null, delegate(object clickSender, EventArgs clickArgs)
				{
					ResetChartSeparators();
				});

				this.ResetSeparatorsMenu.Items.Add(tsBtnItem); 
			}

			this.ResetSeparatorsMenu.SkinIt();
			this.ResetSeparatorsMenu.Show(this.MainContainer, e.Location); 
		}

		private void ribTemplateSave_Click(object sender, EventArgs e)
		{
			SaveChartTemplate();
		}

		/// <summary>
		/// The file extension and filter depend on Intraday, keeping intraday and historical
		/// templates apart.
		/// </summary>
		private void SaveChartTemplate()
		{
			using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
			{
				saveFileDialog1.AddExtension = true;
				if (this.Intraday)
				{
					saveFileDialog1.DefaultExt = "iChartTemplate";
					saveFileDialog1.Filter = string.Format("Intraday Chart Templates (*.{0})|*.{0}|All files (*.*)|*.*", "iChartTemplate");
				}
				else
				{
					saveFileDialog1.DefaultExt = "hChartTemplate";
					saveFileDialog1.Filter = string.Format("Historical Chart Templates (*.{0})|*.{0}|All files (*.*)|*.*", "hChartTemplate");
				}
				saveFileDialog1.FilterIndex = 1;
				saveFileDialog1.RestoreDirectory = false;
				saveFileDialog1.OverwritePrompt = true;

				// FileDlgFirstTime is cleared only after a successful save, so the user save path
				// is suggested until a template is actually saved.
				if (MTSettings.FileDlgFirstTime)
				{
					// Only do this first time to avoid annoying user if he changed directory and will do that again in future.
					saveFileDialog1.InitialDirectory = MTSettings.UserSavePath;
				}

				DialogResult  result  = DialogResult.Cancel;

				// Other windows are disabled while the dialog is open, and re-enabled in finally
				// even if showing the dialog throws.
				MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, false, false, false);						// close all other windows so the file dialog can bring itself to front ahead of others
				try
				{
					BringToFrontSafe(false, false, false, false);											// Really need this ALSO
					result = saveFileDialog1.ShowDialog();
				}
				finally
				{
					MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, true, false, false);
				}

				if (result == DialogResult.OK)
				{
					MTSettings.FileDlgFirstTime = false;
					// The file is written first and then added to the recent list matching this
					// chart's intraday or historical kind.
					SaveChartTemplate(saveFileDialog1.FileName);

					MTSettings.RecentFileType t = this.Intraday ? MTSettings.RecentFileType.ChartIntraday : MTSettings.RecentFileType.ChartHistorical;
					MTSettings.RecentFileAdd(t, saveFileDialog1.FileName);
				}
			}
		}

		public void SaveChartTemplate(string FileName)
		{
			// Null, empty or whitespace names are ignored without writing anything.
			if (string.IsNullOrWhiteSpace(FileName))
				return;

			MTLayoutChart newLayout = this.GetTemplate();

			// The template is serialized to text, then written as UTF-8 bytes through
			// SaveFileNoHeader.
			string data = Serializer.Serialize(newLayout, false);
			MTFiles.SaveFileNoHeader(FileName, System.Text.Encoding.UTF8.GetBytes(data), true);
		}

		private void ribTemplateLoad_DropDown(object sender, EventArgs e)
		{
			C1.Win.C1Ribbon.RibbonSplitButton this_ribBtTemplateLoad = sender as C1.Win.C1Ribbon.RibbonSplitButton;

			// When population succeeds with items, a heading is inserted at index 0. The grip
			// handle is shown only when the item count, heading included, exceeds
			// MaxDropDownItems. An empty list falls back to the plain load click handler.
			if (PopulateRibChartTemplates(	this_ribBtTemplateLoad.Items, 
											this.RibLoadTemplateItem_Click,
											false,
											1,		// only 1 for Load.  If 0, have to load all the layout files, sort, etc.
											true) 
				&& this_ribBtTemplateLoad.Items.Count > 0)
			{
				// we'll insert other few here in front of templates.
				this_ribBtTemplateLoad.Items.Insert(0, new RibbonLabel("Recent Templates"));
				this_ribBtTemplateLoad.GripHandleVisible = this_ribBtTemplateLoad.Items.Count > this_ribBtTemplateLoad.MaxDropDownItems; 
			}
			else if (this_ribBtTemplateLoad.Items.Count == 0)
				ribTemplateLoad_Click(sender, e);
		}

		private void ribTemplateSave_DropDown(object sender, EventArgs e)
		{
			C1.Win.C1Ribbon.RibbonSplitButton this_ribBtTemplateSave = sender as C1.Win.C1Ribbon.RibbonSplitButton;

			// Same pattern as the load menu, but with the save handler and a "Save As ..."
			// heading. An empty list falls back to the save dialog through ribTemplateSave_Click.
			if (PopulateRibChartTemplates(	this_ribBtTemplateSave.Items, 
											this.RibSaveTemplateItem_Click,
											false,
											1,
											false)
				&& this_ribBtTemplateSave.Items.Count > 0)
			{
				// we'll insert other few here in front of templates.
				this_ribBtTemplateSave.Items.Insert(0, new RibbonLabel("Save As ..."));
				this_ribBtTemplateSave.GripHandleVisible = this_ribBtTemplateSave.Items.Count > this_ribBtTemplateSave.MaxDropDownItems; 
			}
			else if (this_ribBtTemplateSave.Items.Count == 0)
				ribTemplateSave_Click(sender, e);
		}
	}
}
