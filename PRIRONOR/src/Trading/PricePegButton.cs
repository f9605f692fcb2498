/*
 * Keeps an order-entry price control pegged to live market data: the button's mode (Bid, Ask,
 * Last, Mid, a fixed offset or a percent offset) decides how each new quote or main-field price
 * becomes a price shown in the attached field or label. Quotes arrive through
 * PegSymbolData.DataChanged, and offset modes can instead follow PegMainPriceField or the
 * OffsetField. UpdateSymbolSubs decides whether the quote feed is needed, UpdatePrice or
 * PegMainPriceField_ValueChanged computes a value, and _updatePrice snaps it to MinTickSize and
 * posts the write to the form's UI thread. Editing the price by hand clears the peg, and
 * SuspendPriceUpdates/ResumePriceUpdates pause the flow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime;
using System.Threading;
using System.Linq;
using System.Timers;
using System.Windows.Forms;

using C1.Win.C1Input;

using PRIRONOR.RegWin;
using PRIRONOR.Util;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Trading
{
	public class PricePegButton : PRIRONOR.MTC1Button
	{
		private MTNumericEdit _offsetField;
		/// <summary>
		/// Holds either a C1NumericEdit or a C1Label; PriceField and PriceLabel are typed views of
		/// this one field, so setting one replaces the other.
		/// </summary>
		Control _priceControl = null;
		PRIRONOR.Shared.IMTData _pegSymbolData = null;
		MTNumericEdit _pegMainPriceField = null;

		private PricePegMode _pegMode = PricePegMode.Unknown;
		private Color _petSetBackColor = Color.FromArgb(255, 255, 191);
		private Color _pegSetForeColor = Color.Black;
		/// <summary>
		/// Nesting counter for SuspendPriceUpdates; updates resume only when it drops back to zero.
		/// </summary>
		private int _suspendPriceUpdates = 0;
		double _suspendedPegPrice = 0;

		private MTThemedContextMenu _mainPopupMenu = null;
		/// <summary>
		/// Last quote passed to UpdatePrice, reused to recompute when mode, offset or sources
		/// change without a new tick.
		/// </summary>
		private SymbolData lastSymData = null;

		public PricePegButton()
			: base()
		{
			this.PegMode = PricePegMode.None;

			Initialize();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double CurrentPegPrice { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public decimal MinTickSize { get; set; }

		public MTNumericEdit OffsetField
		{
			get
			{
				return _offsetField;
			}
			set
			{
				// Detaching an old field resets PegOffsetType to None; attaching a new one sets
				// Main and derives the mode from the field's entry mode, percent giving OffsetPT.
				if (_offsetField == value) return;

				if (_offsetField != null)
				{
					_offsetField.ValueChanged -= OffsetField_ValueChanged;
					_offsetField.EntryModeChanged -= OffsetField_EntryModeChanged;
					this.PegOffsetType = PricePegOffsetType.None;
				}

				_offsetField = value;

				// At design time the field is stored but no handlers are attached.
				if (PRIRONOR.Util.DesignTimeHelper.IsInDesignMode) return;

				if (_offsetField != null)
				{
					_offsetField.ValueChanged += OffsetField_ValueChanged;
					_offsetField.EntryModeChanged += OffsetField_EntryModeChanged;
					this.PegOffsetType = PricePegOffsetType.Main;
					// If I have an offset field, set this one to that.
					if (this.OffsetField.EntryModeOffset)
					{
						if (this.OffsetField.EntryModePercent) this.PegMode = PricePegMode.OffsetPT;
						else this.PegMode = PricePegMode.Offset;
					}
					else this.PegMode = PricePegMode.None;
				}
			}
		}

		public C1NumericEdit PriceField
		{
			get { return _priceControl as C1NumericEdit; }
			set
			{
				// Returning when both old and new are null avoids dropping a label held in
				// _priceControl just because no numeric field was assigned.
				if (_priceControl == value
					|| (value == null && PriceField == null)) return;

				var button = _priceControl as C1NumericEdit;
				if (button != null)
				{
					button.VisibleChanged -= PriceField_VisibleChanged;
					button.DoubleClick -= PriceField_DoubleClick;
					button.UpDownButtonClick -= PriceField_UpDownButtonClick;
					button.KeyDown -= PriceField_KeyDown;
				}

				_priceControl = value;

				if (PRIRONOR.Util.DesignTimeHelper.IsInDesignMode) return;

				button = _priceControl as C1NumericEdit;
				if (button != null)
				{
					button.VisibleChanged += PriceField_VisibleChanged;
					button.DoubleClick += PriceField_DoubleClick;
					button.UpDownButtonClick += PriceField_UpDownButtonClick;
					button.KeyDown += PriceField_KeyDown;

					// The button is shown only while it is enabled and the price field is visible.
					this.Visible = this.Enabled && button != null && button.Visible;
				}
			}
		}

		public C1Label PriceLabel
		{
			get { return _priceControl as C1Label; }
			set
			{
				if (_priceControl == value
					|| (value == null && PriceLabel == null)) return;

				// A label receives no event handlers, so only an outgoing numeric field has to be
				// unhooked.
				var oldField = _priceControl as C1NumericEdit;
				if (oldField != null)
				{
					oldField.VisibleChanged -= PriceField_VisibleChanged;
					oldField.DoubleClick -= PriceField_DoubleClick;
					oldField.UpDownButtonClick -= PriceField_UpDownButtonClick;
					oldField.KeyDown -= PriceField_KeyDown;
				}

				_priceControl = value;
			}
		}

		[DefaultValue(false)]
		public bool ForConditionalOrder { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PRIRONOR.Shared.IMTData PegSymbolData
		{
			get
			{
				return _pegSymbolData;
			}
			set
			{
				if (_pegSymbolData == value) return;

				if (_pegSymbolData != null)
				{
					_pegSymbolData.DataChanged -= SymbolData_DataChanged;
				}

				_pegSymbolData = value;

				// Re-evaluates whether the new source should feed prices for the current mode and
				// subscribes to it if so.
				UpdateSymbolSubs();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MTNumericEdit PegMainPriceField
		{
			get
			{
				return _pegMainPriceField;
			}
			set
			{
				if (_pegMainPriceField == value) return;

				if (_pegMainPriceField != null)
					_pegMainPriceField.ValueChanged -= PegMainPriceField_ValueChanged;

				_pegMainPriceField = value;

				if (PRIRONOR.Util.DesignTimeHelper.IsInDesignMode) return;

				if (_pegMainPriceField != null)
				{
					_pegMainPriceField.ValueChanged += PegMainPriceField_ValueChanged;
					// Computes a price from the new main field at once instead of waiting for its
					// next value change.
					PegMainPriceField_ValueChanged(null, EventArgs.Empty);
				}
				else if (lastSymData?.Symbol == PegSymbolData?.Symbol)
					UpdatePrice(lastSymData);

				// Having or lacking a main field changes whether offset modes need the quote feed,
				// so subscriptions are rebuilt.
				UpdateSymbolSubs();
			}
		}

		public void UpdatePegColor()
		{
			if (PriceField != null)
			{
				if (PriceField is MTNumericEdit)
					(PriceField as MTNumericEdit).IsPegged = this._pegMode != PricePegMode.None;
				// Pegged fields take the peg colors; unpegged ones return to the theme's window
				// and control-text colors.
				PriceField.BackColor = this._pegMode == PricePegMode.None ? MTThemes.GetColor(PRIRONOR.RegWin.Theme_Color.Window) : PegSetBackColor;
				PriceField.ForeColor = this._pegMode == PricePegMode.None ? MTThemes.GetColor(PRIRONOR.RegWin.Theme_Color.ControlText) : PegSetForeColor;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PricePegMode PegMode
		{
			get
			{
				return _pegMode;
			}

			set
			{
				// Setting the same mode or Unknown changes nothing, but in the offset modes it
				// still reruns UpdateSymbolSubs to refresh the subscription and price.
				if (_pegMode == value || value == PricePegMode.Unknown)
				{
					switch (_pegMode)
					{
						case PricePegMode.Offset:
						case PricePegMode.OffsetPT:
							UpdateSymbolSubs();
							break;
					}
				}
				else
				{
					_pegMode = value;
					// The button caption is the short mode text, so Text can only change through
					// PegMode.
					this.Text = GetModeText(this.PegMode);

					// Subscriptions are rebuilt before recoloring; UpdateSymbolSubs may
					// immediately push a price for the new mode.
					UpdateSymbolSubs();
					UpdatePegColor();
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PricePegOffsetType PegOffsetType { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double PegOffsetAmount { get; set; }

		public Color PegSetBackColor
		{
			get
			{
				return _petSetBackColor;
			}

			set
			{
				_petSetBackColor = value;
			}
		}
		public Color PegSetForeColor
		{
			get
			{
				return _pegSetForeColor;
			}

			set
			{
				_pegSetForeColor = value;
			}
		}

		public void SuspendPriceUpdates()
		{
			// Only the outermost call snapshots the current price and, through UpdateSymbolSubs,
			// detaches the quote feed; nested calls only count.
			if (1 == Interlocked.Increment(ref _suspendPriceUpdates))
			{
				this._suspendedPegPrice = this.CurrentPegPrice;
				UpdateSymbolSubs();
			}
		}

		public void ResumePriceUpdates()
		{
			// When the last suspension ends, the snapshot is pushed through _updatePrice and the
			// feed is reattached, which may overwrite it with a fresh quote.
			if (Interlocked.Decrement(ref _suspendPriceUpdates) == 0)
			{
				_updatePrice(_suspendedPegPrice);
				UpdateSymbolSubs();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool PriceUpdatesSuspended => _suspendPriceUpdates > 0;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new String Text
		{
			get
			{
				return base.Text;
			}

			private set
			{
				base.Text = value;
			}
		}

		bool inInit = false;
		/// <summary>
		/// inInit stops OnSizeChanged from calling back into Initialize while Size is being set
		/// here.
		/// </summary>
		private void Initialize()
		{
			inInit = true;

			this.Size = new Size(17, 21); // force the display "text into its" position.
			this.TabStop = false;

			inInit = false;
		}

		#region PopupMenu stuff

		protected string GetModeText(PricePegMode mode)
		{
			switch (mode)
			{
				// None shows a dash and OffsetPT a percent sign; other modes show their name's
				// first letter, e.g. Bid gives "B" and Offset gives "O".
				case PricePegMode.None:
					return "-";
				case PricePegMode.OffsetPT:
					return "%";
				default:
					return mode.ToString()[0].ToString();
			}
		}

		private MTThemedContextMenu MainPopupMenu
		{
			get
			{
				// Created lazily with one empty placeholder item; the Opening handler treats fewer
				// than two items as unpopulated and replaces the placeholder with the real list.
				if (this._mainPopupMenu == null)
				{
					this._mainPopupMenu = new MTThemedContextMenu();
					this._mainPopupMenu.Opening += (sender, e) =>
						{
							if (this.MainPopupMenu.Items.Count < 2)
								this.PopulateMainPopupMenu(this.MainPopupMenu);
							this.MainMenuUpdateSelectItem();
						};
					this._mainPopupMenu.Items.Add(new ToolStripMenuItem());
				}
				// Skinning is applied on every access so the menu follows the current theme.
				return this._mainPopupMenu.SkinIt();
			}
		}

		private void MainMenuUpdateSelectItem()
		{
			foreach (ToolStripMenuItem item in this._mainPopupMenu.Items)
			{
				// Checks only the item whose tagged mode equals the current PegMode.
				item.Checked = item.Tag is PricePegMode && (PricePegMode)item.Tag == this.PegMode;
			}
		}

		private void PopulateMainPopupMenu(ContextMenuStrip menu)
		{
			if (menu == null) return;

			try
			{
				menu.Items.Clear();
				//
				// add menu items.
				ToolStripItem newItem = null;
				List<ToolStripItem> items = new List<ToolStripItem>();
				PricePegMode[] vals = null;
				// Conditional orders are limited to None and the two offset modes; otherwise every
				// enum value is offered, with Distinct removing alias duplicates and Unknown
				// skipped below.
				if (ForConditionalOrder)
					vals = new PricePegMode[] { PricePegMode.None, PricePegMode.Offset, PricePegMode.OffsetPT };
				else
					vals = Enum.GetValues(typeof(PricePegMode)).Cast<PricePegMode>().Distinct().ToArray();   // an alias (NONE) is listed once

				foreach (PricePegMode v in vals)
				{
					PricePegMode ppm = v;
					if (ppm == PricePegMode.Unknown)
					{
						continue;
					}

					newItem = new ToolStripMenuItem(ppm.GetEnumString());
					newItem.Tag = ppm;
					newItem.Click += MainPopupMenuItem_Click;
					items.Add(newItem);
				}
				menu.Items.AddRange(items.ToArray());
			}
			catch (Exception ex)
			{
				// A failure while building the menu is reported to the user and leaves whatever
				// items were already added.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}

		protected void MainPopupMenuItem_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem
				&& (sender as ToolStripMenuItem).Tag is PricePegMode)
			{
				PricePegMode newMode = (PricePegMode)(sender as ToolStripMenuItem).Tag;
				// Offset modes are not applied directly; they open the offset options drop-down,
				// and the mode is set only when that closes with OK.
				switch (newMode)
				{
					case PricePegMode.Offset:
					case PricePegMode.OffsetPT:
						if (this.ForConditionalOrder) this.PegOffsetType = PricePegOffsetType.Main;
						this.ShowPegOffsetOptions(newMode);
						break;
					default:
						if (this.ForConditionalOrder) this.PegOffsetType = PricePegOffsetType.Main;
						this.PegMode = newMode;
						break;
				}
			}
		}
		#endregion


		/// <summary>
		/// Always removes the handler before possibly re-adding it, so the feed handler is never
		/// attached twice.
		/// </summary>
		private void UpdateSymbolSubs()
		{
			var symData = this.PegSymbolData;
			if (symData == null) return;

			bool addEvent = true;
			switch (PegMode)
			{
				case PricePegMode.Unknown:
				case PricePegMode.None:
					addEvent = false;
					break;
				case PricePegMode.Offset:
				case PricePegMode.OffsetPT:
					// An offset pegged to the main price field takes its base from that field, so
					// the quote feed is not needed.
					if (PegOffsetType == PricePegOffsetType.Main && _pegMainPriceField != null) addEvent = false;
					break;
			}

			symData.DataChanged -= SymbolData_DataChanged;

			if (addEvent)
			{
				// While suspended the handler stays detached, and ResumePriceUpdates calls back
				// here to reattach it.
				if (!this.PriceUpdatesSuspended)
				{
					symData.DataChanged += SymbolData_DataChanged;
					// Reuses the last quote when it is for the peg symbol; otherwise uses the
					// source itself, which yields null in UpdatePrice if it is not a SymbolData.
					if (lastSymData?.Symbol == PegSymbolData?.Symbol)
						UpdatePrice(lastSymData);
					else UpdatePrice(symData as SymbolData);
				}

				if (_pegMainPriceField != null)
				{
					PegMainPriceField_ValueChanged(null, EventArgs.Empty);
				}
			}
		}

		public void UpdatePrice()
		{
			UpdatePrice(lastSymData);
		}

		///<summary>Expects BID or ASK in the symData-argument </summary>
		private void UpdatePrice(SymbolData symData)
		{
			// Nothing is computed while suspended, with no target control, or before the button
			// sits on an open form.
			if (PriceUpdatesSuspended
				|| this._priceControl == null
				|| this.ParentForm == null || ParentForm.IsClosed || ParentForm.IsDisposed)
				return;
			Shared.MTSymbolContract symbol = null;


			// Only an offset off the main field can work without a quote; every other mode needs
			// symData and returns when it is null.
			bool checkSymData = true;
			switch (PegMode)
			{
				case PricePegMode.Offset:
				case PricePegMode.OffsetPT:
					if (this.PegOffsetType == PricePegOffsetType.Main && this.PegMainPriceField != null)
						checkSymData = false;
					break;
			}

			if (checkSymData && symData == null) return;
			if (checkSymData)
				symbol = new MTSymbolContract(symData.Symbol);

			// Stored even when null in the main-field offset case, which the null-conditional
			// symbol checks elsewhere allow for.
			this.lastSymData = symData;

			double newValue = 0;
			switch (this.PegMode)
			{
				case PricePegMode.Bid:
					newValue = MTUtil.PriceRound(symData.Bid, -1, symbol);
					break;
				case PricePegMode.Ask:
					newValue = MTUtil.PriceRound(symData.Ask, 1, symbol);
					break;
				case PricePegMode.Last:
					newValue = MTUtil.PriceRound(symData.Last, 0, symbol);
					break;
				case PricePegMode.Mid:
					newValue = MTUtil.PriceRound((symData.Bid + symData.Ask) / 2, 0, symbol);
					break;
				case PricePegMode.Offset:
				case PricePegMode.OffsetPT:
					double offsetBase = 0;
					// Chooses the base price the offset is applied to; Main reads the main field,
					// falling back to Last when no field is set.
					switch (this.PegOffsetType)
					{
						case PricePegOffsetType.Bid:
							offsetBase = symData.Bid;
							break;
						case PricePegOffsetType.Ask:
							offsetBase = symData.Ask;
							break;
						case PricePegOffsetType.Last:
							offsetBase = symData.Last;
							break;
						case PricePegOffsetType.Main:
							if (this.PegMainPriceField == null) offsetBase = symData.Last;
							else offsetBase = (double)this.PegMainPriceField.GetValue(0.0M);
							break;
					}
					// Without a quote there is no contract to round against, so a cash contract is
					// used for rounding.
					if (symbol == null)
					{
						symbol = new Shared.MTSymbolContract()
						{
							SymbolType = Shared.SymbolType.Cash
						};
					}
					// Percent offsets scale the base, e.g. 50 with 2 gives 50 × 1.02 = 51; plain
					// offsets add, e.g. 50 + 0.25 = 50.25.
					if (this.PegMode == PricePegMode.OffsetPT) newValue = MTUtil.PriceRound(offsetBase * (1.0 + this.PegOffsetAmount / 100.0), 0, symbol);
					else newValue = MTUtil.PriceRound(offsetBase + this.PegOffsetAmount, 0, symbol);
					break;
				default:
					return; // don't update anything
			}

			// A zero result is treated as missing data and leaves the displayed price untouched.
			if (newValue == 0) return;

			this._updatePrice(newValue);
		}

		// newValue should already be rounded to the correct tick!!!
		private void _updatePrice(double newValue)
		{
			// Truncates to a whole number of ticks, e.g. 10.237 with tick 0.01 gives 1023.7, cut
			// to 1023, so 10.23.
			if (MinTickSize != 0) newValue = (double)((decimal)(long)((decimal)newValue / MinTickSize) * MinTickSize);

			// While suspended the price control is not written.
			if (PriceUpdatesSuspended)
			{
				_suspendedPegPrice = CurrentPegPrice;
				return;
			}

			// CurrentPegPrice is set at once on the calling thread, while the control write runs
			// later on the UI thread.
			CurrentPegPrice = newValue;
			ParentForm.UIPost(a =>
			 {
				 try
				 {
					 // Rechecked inside the posted action because the peg may be cleared or the
					 // form closed before it runs.
					 if (PegMode == PricePegMode.None
					 || ParentForm.IsClosed || ParentForm.IsDisposed)
						 return;
					 if (PriceField != null)
					 {
						 PriceField.Value = (decimal)newValue;
					 }
					 else if (this.PriceLabel != null)
						 this.PriceLabel.Text = newValue.ToString(PRIRONOR.MTSettings.PriceFormat, MiscUtil.AppCulture);
				 }
				 catch (Exception e)
				 {
					 MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High
						 , MTErrorObj.Actions.Log
						 , exception: e);
				 }
			 }, null, ParentForm.PostErrorCount > 5 ? MTErrorObj.Actions.ShowToUser : MTErrorObj.Actions.Log);
		}

		private void OffsetField_EntryModeChanged(object sender, EventArgs e)
		{
			if (this.OffsetField.EntryModeOffset)
			{
				// The offset field holds a fraction in percent mode, so it is scaled by 100, e.g.
				// 0.015 becomes 1.5.
				if (this.OffsetField.EntryModePercent)
				{
					this.PegMode = PricePegMode.OffsetPT;
					this.PegOffsetAmount = 100.0 * (double)this.OffsetField.GetValue((decimal)this.PegOffsetAmount);
				}
				else
				{
					this.PegMode = PricePegMode.Offset;
					this.PegOffsetAmount = (double)this.OffsetField.GetValue((decimal)this.PegOffsetAmount);
				}
			}
			else this.PegMode = PricePegMode.None;

			// Recomputes from the last quote so the new mode shows at once.
			this.UpdatePrice(lastSymData);
		}

		private void OffsetField_ValueChanged(object sender, EventArgs e)
		{
			// Only an offset of type Main follows the offset field.
			if (this.PegOffsetType != PricePegOffsetType.Main || this.OffsetField == null) return;
			decimal newValue = decimal.Zero;

			switch (this.PegMode)
			{
				case PricePegMode.Offset:
					switch (this.PegOffsetType)
					{
						case PricePegOffsetType.Main:
							// decimal.MinValue is passed as the default so an empty field can be
							// told apart from zero and ignored.
							if (decimal.MinValue == (newValue = this.OffsetField.GetValue(decimal.MinValue))) return;
							break;
						default:
							break;
					}
					break;
				case PricePegMode.OffsetPT:
					switch (this.PegOffsetType)
					{
						case PricePegOffsetType.Main:
							if (decimal.MinValue == (newValue = this.OffsetField.GetValue(decimal.MinValue))) return;
							newValue *= 100.0M;
							break;
						default:
							break;
					}
					break;
				default:
					return;
			}

			// An unchanged amount does not trigger a recompute.
			if (this.PegOffsetAmount == (double)newValue) return;

			this.PegOffsetAmount = (double)newValue;

			this.UpdatePrice(lastSymData);
		}

		private void PegMainPriceField_ValueChanged(object sender, EventArgs e)
		{
			if (this.PegOffsetType != PricePegOffsetType.Main || this.PegMainPriceField == null) return;
			decimal newValue = decimal.Zero;

			// The contract used for rounding falls back to the literal placeholder symbol when no
			// peg symbol is set.
			MTSymbolContract symbol = new MTSymbolContract(this.PegSymbolData?.Symbol ?? "**NA**");

			switch (this.PegMode)
			{
				case PricePegMode.Offset:
					switch (this.PegOffsetType)
					{
						case PricePegOffsetType.Main:
							// A zero main price means no base yet, so nothing is computed;
							// otherwise, e.g. 100 + 0.5 = 100.5 before rounding.
							if (decimal.Zero == (newValue = this.PegMainPriceField.GetValue(decimal.Zero)))
								return;
							else
								newValue += (decimal)this.PegOffsetAmount;
							newValue = MTUtil.PriceRound(newValue, 0, symbol);
							break;
						default:
							break;
					}
					break;
				case PricePegMode.OffsetPT:
					switch (this.PegOffsetType)
					{
						case PricePegOffsetType.Main:
							// Percent offset on the main price, e.g. 100 with 2 gives 100 × 1.02 =
							// 102.
							if (decimal.Zero == (newValue = this.PegMainPriceField.GetValue(decimal.Zero)))
								return;
							else
								newValue *= (decimal.One + (decimal)this.PegOffsetAmount / 100.0M);
							newValue = MTUtil.PriceRound(newValue, 0, symbol);
							break;
						default:
							break;
					}
					break;
				default:
					return;
			}

			if (newValue == decimal.Zero) return;

			_updatePrice(newValue.ToDouble(MidpointRounding.ToEven));
		}

		private IUIThreading _parentForm = null;
		/// <summary>
		/// Resolved lazily through FindForm and cached once found; a content window also gets a
		/// FormClosed hook that detaches the quote feed.
		/// </summary>
		private IUIThreading ParentForm
		{
			get
			{
				if (this._parentForm == null)
				{
					this._parentForm = this.FindForm() as IUIThreading;
					if (this._parentForm is MTContentWindow)
						(this._parentForm as MTContentWindow).FormClosed += ParentForm_FormClosed;
				}
				return this._parentForm;
			}
		}

		PRIRONOR.WinHost offsetHost = null;
		PricePegOffsetType selectedOffsetType = PricePegOffsetType.None;
		double selectedOffsetAmount = 0;
		PricePegMode selectedOffsetPegMode = PricePegMode.None;

		/// <summary>
		/// Opens the offset options drop-down below the button, or focuses the one already open
		/// instead of opening a second.
		/// </summary>
		private void ShowPegOffsetOptions(PricePegMode pegMode)
		{
			var location = this.Parent.PointToScreen(this.Location);
			location.Y += this.Height;

			string title = "Price Peg Offset Options";

			try
			{
				if (this.offsetHost != null)
				{
					this.offsetHost.Focus();
					return;
				}

				WinHost.DialogButtons btns = WinHost.DialogButtons.Default;
				btns = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;

				selectedOffsetType = this.PegOffsetType;
				// With no offset type yet, the dialog's default base follows the current mode: Bid
				// and Ask map to themselves, Last and Mid map to Last.
				if (this.PegOffsetType == PricePegOffsetType.None)
				{
					switch (this.PegMode)
					{
						case PricePegMode.Bid:
							selectedOffsetType = PricePegOffsetType.Bid;
							break;
						case PricePegMode.Ask:
							selectedOffsetType = PricePegOffsetType.Ask;
							break;
						case PricePegMode.Last:
						case PricePegMode.Mid:
							selectedOffsetType = PricePegOffsetType.Last;
							break;
						case PricePegMode.Offset:
						case PricePegMode.OffsetPT:
							break;
					}
				}
				selectedOffsetAmount = this.PegOffsetAmount;
				selectedOffsetPegMode = pegMode;
				// Parameter order is offset type, mode, amount; offsetHost_ParameterChanged reads
				// back positions 0 and 2.
				this.offsetHost = WinHost.OpenDropDown(this.Parent, location, ToolStripDropDownDirection.BelowRight
					, typeof(PricePegSelector), new object[] { selectedOffsetType, pegMode, selectedOffsetAmount }
					, title, false
					, btns);
				this.offsetHost.ResultOnClose = DialogResult.OK;
				this.offsetHost.ParameterChanged += new PropertyChangedEventHandler(offsetHost_ParameterChanged);
				this.offsetHost.FormClosed += new FormClosedEventHandler(offsetHost_FormClosed);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}

		private void offsetHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
		{
			WinHost host = sender as WinHost;
			if (host == null) return;

			object[] parameters = host.Params;
			if (string.IsNullOrWhiteSpace(e.PropertyName))
			{
				if (MTLogging.Level(10))
					System.Diagnostics.Debug.WriteLine(string.Format("PricePeg Offset Host - PARAMETER CHANGED: NULL PARAM ID "), "~INF~");
			}
			else
			{
				if (MTLogging.Level(10)) System.Diagnostics.Debug.WriteLine(string.Format("PricePeg Offset Host - PARAMETER CHANGED: Name=\"{0}\"", e.PropertyName), "~INF~");

				// Needs all three parameters before reading the selection back.
				if (!(parameters.Length < 3))
				{
					this.selectedOffsetType = (PricePegOffsetType)parameters[0];
					this.selectedOffsetAmount = (double)parameters[2];
				}
			}
		}

		private void offsetHost_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				if (this.offsetHost == null) return;

				if (MTLogging.Level(10)) System.Diagnostics.Debug.WriteLine(string.Format("PricePeg Offset Host - Closed with {0}", this.offsetHost.DialogResult), "~INF~");

				// Offset type and amount are set before PegMode because the PegMode setter
				// recomputes subscriptions and price from them.
				if (this.offsetHost.DialogResult == DialogResult.OK)
				{
					if (this.ForConditionalOrder)
						this.PegOffsetType = PricePegOffsetType.Main;
					else
						this.PegOffsetType = this.selectedOffsetType;
					this.PegOffsetAmount = this.selectedOffsetAmount;
					this.PegMode = this.selectedOffsetPegMode;
					// Recomputes from the main field, which returns at once unless the offset type
					// is Main.
					PegMainPriceField_ValueChanged(null, EventArgs.Empty);
				}

				// Cleared after closing whatever the result, so the next menu choice opens a fresh
				// drop-down.
				this.offsetHost.Dispose();
				this.offsetHost = null;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
			}
		}

		private void SymbolData_DataChanged(PRIRONOR.Shared.IMTData dataSource, EventArgs e)
		{
			UpdatePrice(dataSource as SymbolData);
		}

		private void PriceField_VisibleChanged(object sender, EventArgs e)
		{
			this.Visible = this.Enabled && this.PriceField != null && this.PriceField.Visible;
		}

		private void PriceField_DoubleClick(object sender, EventArgs e)
		{
			this.PegMode = PricePegMode.None;
		}

		private void PriceField_KeyDown(object sender, KeyEventArgs e)
		{
			// Shift or Control alone, or any key with a modifier, leave the peg; a plain key means
			// the price is being typed by hand, so pegging ends.
			switch (e.KeyCode)
			{
				case Keys.ShiftKey:
				case Keys.Control:
					return;
				default:
					switch (e.Modifiers)
					{
						case Keys.None:
							break;
						default:
							return;
					}
					break;
			}
			// if keypress is [Shift] key, don't clear out manual mode 

			this.PegMode = PricePegMode.None;
		}

		private void PriceField_UpDownButtonClick(object sender, UpDownButtonClickEventArgs e)
		{
			// Stepping the price by hand clears the peg.
			this.PegMode = PricePegMode.None;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);


			var location = new Point(0, this.Height);
			this.MainPopupMenu.Show(this, location, ToolStripDropDownDirection.BelowRight);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);

			if (this.PriceField != null)
			{
				// A button that becomes hidden also clears the peg, so a field can't stay pegged
				// with no way to see or change the mode.
				this.Visible = this.Enabled && this.PriceField.Visible;

				if (!this.Visible)
				{
					this.PegMode = PricePegMode.None;
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			// At design time a resize is undone by reapplying the fixed size.
			if (!inInit && PRIRONOR.Util.DesignTimeHelper.IsInDesignMode) Initialize();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			if (this.Parent != null)
			{
				Initialize();
			}
		}

		private void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			var symData = this.PegSymbolData;
			if (symData == null) return;

			symData.DataChanged -= SymbolData_DataChanged;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			var symData = this.PegSymbolData;
			if (symData == null) return;

			symData.DataChanged -= SymbolData_DataChanged;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color backColor = _pegMode == PricePegMode.None ? MTThemes.GetColor(PRIRONOR.RegWin.Theme_Color.Window) : PegSetBackColor;
			Color foreColor = _pegMode == PricePegMode.None ? MTThemes.GetColor(PRIRONOR.RegWin.Theme_Color.ControlText) : PegSetForeColor;


			base.OnPaint(e);

			// When pegged, the inset area is filled with the peg back color and the mode text is
			// drawn over it.
			if (_pegMode != PricePegMode.None)
			{
				using (var foreBrush = new SolidBrush(foreColor))
				using (var backBrush = new SolidBrush(backColor))
				{
					var rect = e.ClipRectangle;
					rect.Inflate(-1, -1);

					e.Graphics.FillRectangle(backBrush, rect);
					e.Graphics.DrawString(this.Text, this.Font, foreBrush, 4, 4);
				}
			}

			// The arrow drawn below is at most 7 pixels wide and 5 high, from the top-left corner
			// of the clip area.
			var bounds = new RectangleF(e.ClipRectangle.X + 2, e.ClipRectangle.Y + 2, Math.Min(7, e.ClipRectangle.Width - 6), 5);

			// Outlines a small left-pointing triangle and then draws a horizontal line to the
			// right edge of bounds.
			PointF[] points = new PointF[5];
			points[0].X = bounds.X;
			points[0].Y = bounds.Y + 2;
			points[1].X = bounds.X + 2;
			points[1].Y = bounds.Y;
			points[2].X = bounds.X + 2;
			points[2].Y = bounds.Y + 4;
			points[3].X = bounds.X;
			points[3].Y = bounds.Y + 2;
			points[4].X = bounds.X + bounds.Width;
			points[4].Y = bounds.Y + 2;

			e.Graphics.DrawLines(PRIRONOR.Util.Paintbox.Pen(foreColor), points);
		}

		protected override void OnVisualStyleChanged(EventArgs e)
		{
			base.OnVisualStyleChanged(e);
		}

	}
}
