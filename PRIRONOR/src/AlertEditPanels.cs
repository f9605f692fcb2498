/*
 * Maps the fields of an alert to panel controls and back. AlertEditValuePanel builds its rows from
 * the constructor arguments: a null label leaves a part out. LoadValues copies the alert's type,
 * MainValue, MainDuration and flags into the controls. IsDirty and Apply read the controls through
 * the same conversions, so one compares and the other writes. Subclasses pick their parts through
 * the base constructor and fill the direction list; some do this in LoadValues before calling the
 * base, because the base looks up the alert's type in that list. Some return a fixed type, and
 * some add controls and alert fields of their own around the base calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// The common shape of most alert panels: a direction choice (which of the Up/Down/UpDown
	/// types), a main value (price, points, percent, size or volume, optionally "in percent"), a
	/// duration and the price the alert is based on. Each panel below picks the parts it needs.
	/// </summary>
	public class AlertEditValuePanel : AlertEditBase
	{
		/// <summary>
		/// Added to the layout only when a direction label is given; without it Directions stays
		/// empty and GetUIAlertType falls back to the alert's own type.
		/// </summary>
		protected readonly ComboBox cbDirection = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		protected readonly MTNumericEdit numValue = new MTNumericEdit();
		protected readonly CheckBox cbPercent = new CheckBox();
		protected readonly MTNumericEdit numDuration = new MTNumericEdit();
		protected readonly ComboBox cbBasedOn = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };

		/// <summary>
		/// Pairs each direction text with its type; an entry's index here is the index of its item
		/// in cbDirection, which SetDirections keeps in step.
		/// </summary>
		private List<KeyValuePair<string, MTAlertType>> Directions = new List<KeyValuePair<string, MTAlertType>>();
		/// <summary>
		/// Fixed by the constructor; each flag guards both the row and the loading, comparing and
		/// writing of that part, so a panel without a part leaves that alert field alone.
		/// </summary>
		private readonly bool HasValue, HasPercent, HasDuration, HasBasedOn;
		/// <summary>Ticks per unit of the duration box (a minute, or an hour for news).</summary>
		protected long DurationUnitTicks = TimeSpan.TicksPerMinute;
		/// <summary>
		/// Top of the next row; AddRow adds the row height plus 6, so rows of default height sit at
		/// 4, 31, 58 and so on.
		/// </summary>
		protected int NextTop = 4;

		/// <summary>
		/// The order here is the item order of cbBasedOn; index 0 is also used when an alert's
		/// basis is not among these four.
		/// </summary>
		private static readonly KeyValuePair<string, MTAlertFlags>[] BasedOnChoices =
		{
			new KeyValuePair<string, MTAlertFlags>("Last inside bid/ask", MTAlertFlags.BasedOnLASTInsideSpread),
			new KeyValuePair<string, MTAlertFlags>("Last", MTAlertFlags.BasedOnLAST),
			new KeyValuePair<string, MTAlertFlags>("Bid", MTAlertFlags.BasedOnBID),
			new KeyValuePair<string, MTAlertFlags>("Ask", MTAlertFlags.BasedOnASK),
		};

		/// <summary>
		/// A derived constructor with no explicit base call lands here and gets a panel with no
		/// shared rows, as AlertEditReminder does before adding its own.
		/// </summary>
		public AlertEditValuePanel() : this(null, null, false, null, false) { }

		/// <summary>
		/// A null label leaves that row out; hasPercent puts a "%" box to the right of the value
		/// box.
		/// </summary>
		protected AlertEditValuePanel(string directionLabel, string valueLabel, bool hasPercent, string durationLabel, bool hasBasedOn)
		{
			HasValue = valueLabel != null;
			HasPercent = hasPercent;
			HasDuration = durationLabel != null;
			HasBasedOn = hasBasedOn;

			SuspendLayout();
			if (directionLabel != null) AddRow(directionLabel, cbDirection);
			if (HasValue)
			{
				// The value box accepts 0 to 999,999,999, so negative values cannot be entered.
				numValue.MinValue = 0;
				numValue.MaxValue = 999999999m;
				AddRow(valueLabel, numValue);
				if (HasPercent)
				{
					cbPercent.Text = "%";
					// numValue sits at x 166 and is 150 wide, so the percent box starts at 322 on
					// the same row.
					cbPercent.SetBounds(numValue.Right + 6, numValue.Top, 50, 21);
					Controls.Add(cbPercent);
				}
			}
			if (HasDuration)
			{
				// Duration is entered in whole units of DurationUnitTicks, 0 to 99999.
				numDuration.MinValue = 0;
				numDuration.MaxValue = 99999m;
				AddRow(durationLabel, numDuration);
			}
			if (HasBasedOn)
			{
				foreach (var b in BasedOnChoices) cbBasedOn.Items.Add(b.Key);
				AddRow("Based on:", cbBasedOn);
			}
			ClientSize = new Size(435, 300);
			ResumeLayout(false);
		}

		/// <summary>
		/// The label is right-aligned in a 160 wide column from x 1, and the control starts at x
		/// 166; rows keep the order of the calls.
		/// </summary>
		protected void AddRow(string label, Control ctl, int width = 150, int height = 21)
		{
			var lbl = new Label() { Text = label, AutoSize = false, TextAlign = ContentAlignment.MiddleRight };
			lbl.SetBounds(1, NextTop, 160, height);
			ctl.SetBounds(166, NextTop, width, height);
			Controls.Add(lbl);
			Controls.Add(ctl);
			NextTop += height + 6;
		}

		/// <summary>
		/// The choices of the direction box, e.g. ("Above", PriceUp), ("Below", PriceDown).
		/// </summary>
		protected void SetDirections(params KeyValuePair<string, MTAlertType>[] directions)
		{
			// Replaces both the list and the combo items, so it has to run before LoadValues
			// selects an entry.
			Directions = directions.ToList();
			cbDirection.Items.Clear();
			foreach (var d in Directions) cbDirection.Items.Add(d.Key);
		}

		protected static KeyValuePair<string, MTAlertType> Dir(string text, MTAlertType type) => new KeyValuePair<string, MTAlertType>(text, type);

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			bool valid = base.LoadValues(baseAlert, typeUpdate);
			if (valid)
			{
				// An alert type not in the list selects the last entry, which in every panel here
				// is the "either direction" choice. For example, PriceUp selects index 0, while a
				// type not in the price list selects "Above or below". GetUIAlertType then returns
				// that entry's type, so IsDirty reports a change.
				int dir = Directions.FindIndex(X => X.Value == baseAlert.AlertType);
				if (Directions.Count > 0) cbDirection.SelectedIndex = dir < 0 ? Directions.Count - 1 : dir;
				if (HasValue) numValue.Value = (decimal)baseAlert.MainValue;
				if (HasPercent) cbPercent.Checked = (baseAlert.AlertFlags & MTAlertFlags.MainValuePercent) != 0;
				// Negative durations show as 0, and the long division drops any remainder: 90
				// seconds is 900,000,000 ticks, which divided by 600,000,000 loads as 1 minute.
				// IsDirty then compares 1 minute with 90 seconds.
				if (HasDuration) numDuration.Value = (decimal)(Math.Max(0, baseAlert.MainDuration) / DurationUnitTicks);
				if (HasBasedOn)
				{
					// Only the basis bits are compared; a basis not in BasedOnChoices selects
					// "Last inside bid/ask".
					var basedOn = baseAlert.AlertFlags & MTAlertFlags.BasedOnMASK;
					int b = Array.FindIndex(BasedOnChoices, X => X.Value == basedOn);
					cbBasedOn.SelectedIndex = b < 0 ? 0 : b;
				}
			}
			return valid;
		}

		public override bool IsDirty
		{
			get
			{
				// The checks run in order and stop at the first difference. Each reads the
				// controls the way Apply writes them, so a freshly loaded panel is clean unless
				// loading changed a value.
				bool dirty = base.IsDirty;
				var a = CurrentAlert;
				if (!dirty && a != null)
				{
					if (GetUIAlertType() != a.AlertType) dirty = true;
					else if (HasValue && a.MainValue != NumValueChanged(numValue, a.MainValue)) dirty = true;
					else if (HasDuration && a.MainDuration != DurationTicks()) dirty = true;
					else if (GetUIFlags(a.AlertFlags) != a.AlertFlags) dirty = true;
				}
				return dirty;
			}
		}

		public override bool Apply()
		{
			bool valid = base.Apply();
			if (valid)
			{
				var a = CurrentAlert;
				// The type comes first from the direction choice, or from the subclass's fixed
				// type. An empty value box keeps the old MainValue through NumValueChanged.
				a.AlertType = GetUIAlertType();
				if (HasValue) a.MainValue = NumValueChanged(numValue, a.MainValue);
				if (HasDuration) a.MainDuration = DurationTicks();
				a.AlertFlags = GetUIFlags(a.AlertFlags);
			}
			return valid;
		}

		private long DurationTicks()
		{
			// An empty box counts as 0; for example, 15 minutes gives 15 × 600,000,000 =
			// 9,000,000,000 ticks.
			return Convert.ToInt64(numDuration.Value ?? 0m) * DurationUnitTicks;
		}

		/// <summary>
		/// The alert's flags with the panel's percent and price-basis choices put in.
		/// </summary>
		protected virtual MTAlertFlags GetUIFlags(MTAlertFlags flags)
		{
			// Only the bits this panel owns are set or cleared; every other flag of the alert
			// passes through unchanged.
			if (HasPercent)
			{
				if (cbPercent.Checked) flags |= MTAlertFlags.MainValuePercent;
				else flags &= ~MTAlertFlags.MainValuePercent;
			}
			// With no basis selected the alert's basis bits stay as they were; otherwise they are
			// replaced by the chosen one.
			if (HasBasedOn && cbBasedOn.SelectedIndex >= 0)
				flags = (flags & ~MTAlertFlags.BasedOnMASK) | BasedOnChoices[cbBasedOn.SelectedIndex].Value;
			return flags;
		}

		protected override MTAlertType GetUIAlertType()
		{
			// Panels without directions, or with nothing selected, keep the alert's type unless a
			// subclass overrides this.
			if (Directions.Count > 0 && cbDirection.SelectedIndex >= 0) return Directions[cbDirection.SelectedIndex].Value;
			return base.GetUIAlertType();
		}
	}

	/// <summary>Price above/below a level.</summary>
	public class AlertEditPrice : AlertEditValuePanel
	{
		public AlertEditPrice() : base("Alert when price is:", "Price:", false, null, true)
		{
			SetDirections(Dir("Above", MTAlertType.PriceUp), Dir("Below", MTAlertType.PriceDown), Dir("Above or below", MTAlertType.PriceUpDown));
		}
	}

	/// <summary>Price crossing a level.</summary>
	public class AlertEditCross : AlertEditValuePanel
	{
		public AlertEditCross() : base("Alert when price crosses:", "Price:", false, null, true)
		{
			SetDirections(Dir("Up", MTAlertType.CrossingUp), Dir("Down", MTAlertType.CrossingDown), Dir("Up or down", MTAlertType.CrossingUpDown));
		}
	}

	/// <summary>Price crossing a percent of the daily range.</summary>
	public class AlertEditCrossRange : AlertEditValuePanel
	{
		public AlertEditCrossRange() : base("Alert when price crosses:", "% of daily range:", false, null, true)
		{
			SetDirections(Dir("Up", MTAlertType.CrossingUpRangePercent), Dir("Down", MTAlertType.CrossingDownRangePercent), Dir("Up or down", MTAlertType.CrossingUpDownRangePercent));
		}
	}

	/// <summary>Price moving by points within a time.</summary>
	public class AlertEditMove : AlertEditValuePanel
	{
		public AlertEditMove() : base("Alert when price moves:", "By points:", false, "Within minutes:", true)
		{
			SetDirections(Dir("Up", MTAlertType.MovingUp), Dir("Down", MTAlertType.MovingDown), Dir("Up or down", MTAlertType.MovingUpDown));
		}
	}

	/// <summary>Price moving by a percent within a time.</summary>
	public class AlertEditMovePT : AlertEditValuePanel
	{
		public AlertEditMovePT() : base("Alert when price moves:", "By %:", false, "Within minutes:", true)
		{
			SetDirections(Dir("Up", MTAlertType.MovingUpPT), Dir("Down", MTAlertType.MovingDownPT), Dir("Up or down", MTAlertType.MovingUpDownPT));
		}
	}

	/// <summary>New daily or 52-week high/low, or within an offset of it.</summary>
	public class AlertEditHiLo : AlertEditValuePanel
	{
		/// <summary>
		/// There are no directions here because the daily and 52-week sets depend on the loaded
		/// alert. The value is an offset, optionally in percent.
		/// </summary>
		public AlertEditHiLo() : base("Alert on new:", "Or within:", true, null, true)
		{
		}

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			// The daily and the 52 week types share the panel; the alert's type picks the set.
			if (baseAlert != null && (baseAlert.AlertType & MTAlertType.NewHighLow52) != 0)
				SetDirections(Dir("52 week high", MTAlertType.NewHigh52), Dir("52 week low", MTAlertType.NewLow52), Dir("52 week high or low", MTAlertType.NewHighLow52));
			else
				SetDirections(Dir("Daily high", MTAlertType.NewHigh), Dir("Daily low", MTAlertType.NewLow), Dir("Daily high or low", MTAlertType.NewHighLow));
			// The direction set must be in place before this call, since the base looks up the
			// alert's type in it.
			return base.LoadValues(baseAlert, typeUpdate);
		}
	}

	/// <summary>A trade of at least a size.</summary>
	public class AlertEditTradeSize : AlertEditValuePanel
	{
		public AlertEditTradeSize() : base(null, "Trade size at least:", false, null, false)
		{
		}

		/// <summary>
		/// There is no direction row, so the type is fixed here for load, compare and apply.
		/// </summary>
		protected override MTAlertType GetUIAlertType() => MTAlertType.TradeSize;
	}

	/// <summary>Volume in the last minutes at least a size.</summary>
	public class AlertEditVolume : AlertEditValuePanel
	{
		public AlertEditVolume() : base(null, "Volume at least:", false, "In the last minutes:", false)
		{
		}

		protected override MTAlertType GetUIAlertType() => MTAlertType.Volume;
	}

	/// <summary>Trailing stop by points or percent from the low/high since the alert was set.</summary>
	public class AlertEditTStop : AlertEditValuePanel
	{
		public AlertEditTStop() : base("Trailing stop:", "Trail by:", true, null, true)
		{
			SetDirections(Dir("Buy (up from low)", MTAlertType.TrailingStopUp), Dir("Sell (down from high)", MTAlertType.TrailingStopDown), Dir("Buy or sell", MTAlertType.TrailingStopUpDown));
		}
	}

	/// <summary>Price crossing a chart trendline or Fibonacci line (the line comes from the chart).</summary>
	public class AlertEditTrendline : AlertEditValuePanel
	{
		/// <summary>
		/// There is no value row: the panel holds only the direction and the price basis.
		/// </summary>
		public AlertEditTrendline() : base("Alert when price crosses:", null, false, null, true)
		{
		}

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			// A null alert gets the trendline set. Fib retracement is tested first, then Fib
			// expansion, so a type sharing bits with both takes the retracement set.
			var t = baseAlert?.AlertType ?? MTAlertType.TrendlineUpDown;
			if ((t & MTAlertType.FibRetracementUpDown) != 0)
				SetDirections(Dir("Up", MTAlertType.FibRetracementUp), Dir("Down", MTAlertType.FibRetracementDown), Dir("Up or down", MTAlertType.FibRetracementUpDown));
			else if ((t & MTAlertType.FibExpansionUpDown) != 0)
				SetDirections(Dir("Up", MTAlertType.FibExpansionUp), Dir("Down", MTAlertType.FibExpansionDown), Dir("Up or down", MTAlertType.FibExpansionUpDown));
			else
				SetDirections(Dir("Up", MTAlertType.TrendlineUp), Dir("Down", MTAlertType.TrendlineDown), Dir("Up or down", MTAlertType.TrendlineUpDown));
			return base.LoadValues(baseAlert, typeUpdate);
		}
	}

	/// <summary>Price crossing a pivot point of a pivot type.</summary>
	public class AlertEditPivotPoint : AlertEditValuePanel
	{
		private readonly ComboBox cbPivotType = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly ComboBox cbPoint = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };

		private static readonly MTAlertPivotPoints.PivotFlags[] PivotTypes =
		{
			MTAlertPivotPoints.PivotFlags.Type_PivotPoints, MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots, MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots,
			MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots, MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots, MTAlertPivotPoints.PivotFlags.Type_MyPivots,
		};
		private static readonly MTAlertPivotPoints.PivotFlags[] Points =
		{
			MTAlertPivotPoints.PivotFlags.Point_Pivot, MTAlertPivotPoints.PivotFlags.Point_R1, MTAlertPivotPoints.PivotFlags.Point_R2, MTAlertPivotPoints.PivotFlags.Point_R3, MTAlertPivotPoints.PivotFlags.Point_R4,
			MTAlertPivotPoints.PivotFlags.Point_S1, MTAlertPivotPoints.PivotFlags.Point_S2, MTAlertPivotPoints.PivotFlags.Point_S3, MTAlertPivotPoints.PivotFlags.Point_S4,
		};
		/// <summary>
		/// The union of the nine point flags. It masks PPFlags when loading and stands for "Any"
		/// when storing.
		/// </summary>
		private const MTAlertPivotPoints.PivotFlags AllPoints = MTAlertPivotPoints.PivotFlags.Point_Pivot | MTAlertPivotPoints.PivotFlags.Point_R1 | MTAlertPivotPoints.PivotFlags.Point_R2 | MTAlertPivotPoints.PivotFlags.Point_R3 | MTAlertPivotPoints.PivotFlags.Point_R4
			| MTAlertPivotPoints.PivotFlags.Point_S1 | MTAlertPivotPoints.PivotFlags.Point_S2 | MTAlertPivotPoints.PivotFlags.Point_S3 | MTAlertPivotPoints.PivotFlags.Point_S4;

		public AlertEditPivotPoint() : base("Alert when price crosses:", null, false, null, true)
		{
			SetDirections(Dir("Up", MTAlertType.PivotPointUp), Dir("Down", MTAlertType.PivotPointDown), Dir("Up or down", MTAlertType.PivotPointUpDown));
			// Item text is the enum name without its prefix, for example "Type_DeMarkPivots" shows
			// as "DeMarkPivots".
			foreach (var t in PivotTypes) cbPivotType.Items.Add(t.ToString().Replace("Type_", ""));
			// "Any" is item 0, so a cbPoint index is the Points index plus 1.
			cbPoint.Items.Add("Any");
			foreach (var p in Points) cbPoint.Items.Add(p.ToString().Replace("Point_", ""));
			AddRow("Pivot type:", cbPivotType);
			AddRow("Point:", cbPoint);
		}

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			bool valid = base.LoadValues(baseAlert, typeUpdate);
			var pp = baseAlert as MTAlertPivotPoints;
			if (valid && pp != null)
			{
				// A pivot type not in PivotTypes shows as the first type.
				int t = Array.IndexOf(PivotTypes, pp.PPType);
				cbPivotType.SelectedIndex = t < 0 ? 0 : t;
				// Only an exact single point matches. R1 alone is Points index 1, so combo index
				// 2. Two points set, or none, give -1 and show as "Any", which stores AllPoints.
				int p = Array.IndexOf(Points, pp.PPFlags & AllPoints);
				cbPoint.SelectedIndex = p < 0 ? 0 : p + 1;
			}
			return valid;
		}

		private MTAlertPivotPoints.PivotFlags UIFlags()
		{
			// With no type selected the first type is used.
			var type = PivotTypes[Math.Max(0, cbPivotType.SelectedIndex)];
			var point = cbPoint.SelectedIndex <= 0 ? AllPoints : Points[cbPoint.SelectedIndex - 1];
			return type | point;
		}

		/// <summary>
		/// The stored flags must equal exactly the chosen type plus point(s), so any other bit in
		/// PPFlags counts as a change.
		/// </summary>
		public override bool IsDirty => base.IsDirty || (CurrentAlert is MTAlertPivotPoints pp && pp.PPFlags != UIFlags());

		public override bool Apply()
		{
			bool valid = base.Apply();
			// PPFlags is replaced as a whole by the type and point bits.
			if (valid && CurrentAlert is MTAlertPivotPoints pp) pp.PPFlags = UIFlags();
			return valid;
		}
	}

	/// <summary>News no older than some hours, optionally filtered on headline and source.</summary>
	public class AlertEditNews : AlertEditValuePanel
	{
		private readonly TextBox txtHeadline = new TextBox();
		private readonly TextBox txtSource = new TextBox();

		public AlertEditNews() : base(null, null, false, "News no older than hours:", false)
		{
			// News durations are in hours, so 24 in the box stores 864,000,000,000 ticks. This is
			// set before any LoadValues, which is the only time the unit is read.
			DurationUnitTicks = TimeSpan.TicksPerHour;
			AddRow("Headline filter:", txtHeadline, 250);
			AddRow("Source filter:", txtSource, 250);
		}

		protected override MTAlertType GetUIAlertType() => MTAlertType.News;

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			bool valid = base.LoadValues(baseAlert, typeUpdate);
			if (valid)
			{
				// Null filters show as empty text.
				txtHeadline.Text = baseAlert.FilterHeadline;
				txtSource.Text = baseAlert.FilterSource;
			}
			return valid;
		}

		/// <summary>
		/// Null filters compare as empty strings, so an alert loaded with no filters is clean.
		/// </summary>
		public override bool IsDirty => base.IsDirty || (CurrentAlert != null && ((CurrentAlert.FilterHeadline ?? "") != txtHeadline.Text || (CurrentAlert.FilterSource ?? "") != txtSource.Text));

		public override bool Apply()
		{
			bool valid = base.Apply();
			if (valid)
			{
				// Empty or whitespace-only filters are stored as null.
				CurrentAlert.FilterHeadline = string.IsNullOrWhiteSpace(txtHeadline.Text) ? null : txtHeadline.Text;
				CurrentAlert.FilterSource = string.IsNullOrWhiteSpace(txtSource.Text) ? null : txtSource.Text;
			}
			return valid;
		}
	}

	/// <summary>
	/// A reminder at a date and time (UTC ticks in MainDuration) or daily at a time of day (the
	/// offset from UTC midnight, with ReminderDailyTime).
	/// </summary>
	public class AlertEditReminder : AlertEditValuePanel
	{
		/// <summary>
		/// The picker works in local time with minute precision; UITicks converts back to UTC.
		/// </summary>
		private readonly DateTimePicker dtWhen = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
		private readonly CheckBox cbDaily = new CheckBox() { Text = "Every day at this time" };

		/// <summary>
		/// Takes the parameterless base, so these two are the panel's first rows, starting at
		/// NextTop 4.
		/// </summary>
		public AlertEditReminder()
		{
			AddRow("Remind at:", dtWhen, 160);
			AddRow("", cbDaily, 200);
		}

		protected override MTAlertType GetUIAlertType() => MTAlertType.Reminder;

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			bool valid = base.LoadValues(baseAlert, typeUpdate);
			if (valid)
			{
				cbDaily.Checked = (baseAlert.AlertFlags & MTAlertFlags.ReminderDailyTime) != 0;
				DateTime utc;
				// For a daily reminder MainDuration is an offset from midnight, laid on today's
				// UTC date. For a one-off it is absolute UTC ticks, and a value of zero or less
				// defaults to one hour from now.
				if (cbDaily.Checked) utc = DateTime.UtcNow.Date.AddTicks(Math.Max(0, baseAlert.MainDuration));
				else utc = baseAlert.MainDuration > 0 ? new DateTime(baseAlert.MainDuration) : DateTime.UtcNow.AddHours(1);
				// The value is marked as UTC so ToLocalTime shifts it by the local offset before
				// it is shown.
				dtWhen.Value = DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
			}
			return valid;
		}

		private long UITicks()
		{
			// Seconds are dropped: a local time that converts to 14:30:45 UTC becomes 14:30:00.
			// Daily keeps only the time of day, 14.5 × 36,000,000,000 = 522,000,000,000 ticks;
			// otherwise the full ticks are kept.
			DateTime utc = dtWhen.Value.ToUniversalTime();
			utc = new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerMinute);
			return cbDaily.Checked ? utc.TimeOfDay.Ticks : utc.Ticks;
		}

		protected override MTAlertFlags GetUIFlags(MTAlertFlags flags)
		{
			flags = base.GetUIFlags(flags);
			// Daily sets ReminderDailyTime and ReminderDailyAdjust. One-off clears those and
			// ReminderDailyDST as well.
			return cbDaily.Checked ? flags | MTAlertFlags.ReminderDailyTime | MTAlertFlags.ReminderDailyAdjust : flags & ~(MTAlertFlags.ReminderDailyTime | MTAlertFlags.ReminderDailyAdjust | MTAlertFlags.ReminderDailyDST);
		}

		/// <summary>
		/// The base panel has no duration row, so MainDuration is compared here against the
		/// picker's ticks.
		/// </summary>
		public override bool IsDirty => base.IsDirty || (CurrentAlert != null && CurrentAlert.MainDuration != UITicks());

		public override bool Apply()
		{
			bool valid = base.Apply();
			if (valid) CurrentAlert.MainDuration = UITicks();
			return valid;
		}
	}

	/// <summary>Order fills of a trade account: full, partial or any, of buys, sells or both.</summary>
	public class AlertEditTradeFills : AlertEditValuePanel
	{
		private readonly ComboBox cbSide = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };

		/// <summary>
		/// There is no value or basis row; the order side is stored in the basis bits instead.
		/// </summary>
		public AlertEditTradeFills() : base("Alert on:", null, false, null, false)
		{
			SetDirections(Dir("Full fills", MTAlertType.TradeFillFull), Dir("Partial fills", MTAlertType.TradeFillPartial), Dir("Full or partial fills", MTAlertType.TradeFill));
			cbSide.Items.AddRange(new object[] { "Buy or sell orders", "Buy orders", "Sell orders" });
			AddRow("Of:", cbSide);
		}

		public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			bool valid = base.LoadValues(baseAlert, typeUpdate);
			if (valid)
			{
				var side = baseAlert.AlertFlags & MTAlertFlags.BasedOnMASK;
				// BasedOnBID selects "Buy orders", BasedOnASK selects "Sell orders", and anything
				// else selects both.
				cbSide.SelectedIndex = side == MTAlertFlags.BasedOnBID ? 1 : side == MTAlertFlags.BasedOnASK ? 2 : 0;
			}
			return valid;
		}

		/// <summary>The handler reads BasedOnBID as buys only and BasedOnASK as sells only.</summary>
		protected override MTAlertFlags GetUIFlags(MTAlertFlags flags)
		{
			// The basis bits are cleared first, so "Buy or sell orders" stores none. The base is
			// not called because this panel has no percent or basis row.
			flags &= ~MTAlertFlags.BasedOnMASK;
			if (cbSide.SelectedIndex == 1) flags |= MTAlertFlags.BasedOnBID;
			else if (cbSide.SelectedIndex == 2) flags |= MTAlertFlags.BasedOnASK;
			return flags;
		}
	}

	/// <summary>Types with nothing of their own to edit (paintbar, scan, column, custom).</summary>
	public class AlertEditBlank : AlertEditBase
	{
	}
}
