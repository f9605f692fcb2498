/*
 * Edits copies of the user's time frames in Frames. One frame at a time is shown in the boxes on
 * the right, and each change is written straight back into it. Loading is raised while the page
 * fills the list or the boxes, so Editor_Changed and ShowFrame ignore the events that causes. New
 * adds a frame under the first free USERn ID, and Delete removes the shown one. Apply refuses
 * blank or duplicate IDs, then stores copies of Frames and saves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The user's own trading time frames (MTSettings.UserTimeFrames): ID, name, time zone,
	/// session and trading days. Apply stores the edited list.
	/// </summary>
	public class SettingsChartsTimeframes : SettingsPageBase
	{
		private readonly ListBox lstFrames = new ListBox() { IntegralHeight = false };
		private readonly Button btNew = new Button() { Text = "New" };
		private readonly Button btDelete = new Button() { Text = "Delete" };
		private readonly TextBox txtID = new TextBox();
		private readonly TextBox txtName = new TextBox();
		private readonly ComboBox cmbZone = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly DateTimePicker dtStart = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true };
		private readonly DateTimePicker dtEnd = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true };
		private readonly CheckBox[] cbDays = new CheckBox[7];
		/// <summary>
		/// The working list. The stored frames are replaced only by Apply.
		/// </summary>
		private List<TimeFrame> Frames = new List<TimeFrame>();
		private TimeFrame Shown = null;
		/// <summary>
		/// True while the page itself fills the list or the boxes.
		/// </summary>
		private bool Loading = false;

		public SettingsChartsTimeframes()
		{
			Text = "Charts - Timeframes";
			lstFrames.SetBounds(10, 10, 220, 300);
			btNew.SetBounds(10, 316, 70, 25);
			btDelete.SetBounds(86, 316, 70, 25);
			lstFrames.SelectedIndexChanged += (s, e) => ShowFrame(lstFrames.SelectedItem as TimeFrame);
			btNew.Click += BtNew_Click;
			btDelete.Click += BtDelete_Click;
			Controls.AddRange(new Control[] { lstFrames, btNew, btDelete });

			int y = 10;
			AddRow("ID:", txtID, ref y);
			AddRow("Name:", txtName, ref y);
			foreach (var tz in TimeZoneInfo.GetSystemTimeZones()) cmbZone.Items.Add(tz.Id);
			AddRow("Time zone:", cmbZone, ref y);
			AddRow("Session start:", dtStart, ref y);
			AddRow("Session end:", dtEnd, ref y);
			string[] names = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
			for (int i = 0; i < 7; i++)
			{
				cbDays[i] = new CheckBox() { Text = names[i] };
				// Box i stands for TZDayOfWeek[i], with Sunday at index 0.
				cbDays[i].SetBounds(340 + i * 52, y, 50, 22);
				cbDays[i].CheckedChanged += Editor_Changed;
				Controls.Add(cbDays[i]);
			}
			foreach (Control c in new Control[] { txtID, txtName }) c.TextChanged += Editor_Changed;
			cmbZone.SelectedIndexChanged += Editor_Changed;
			dtStart.ValueChanged += Editor_Changed;
			dtEnd.ValueChanged += Editor_Changed;

			// Runs after every handler is hooked up. Loading keeps the first fill from marking the
			// page dirty through Editor_Changed.
			LoadFrames();
		}

		private void AddRow(string label, Control ctl, ref int y)
		{
			var lbl = new Label() { Text = label, TextAlign = ContentAlignment.MiddleRight };
			lbl.SetBounds(240, y, 95, 22);
			ctl.SetBounds(340, y, 220, 22);
			Controls.Add(lbl); Controls.Add(ctl);
			// Rows lie 28 px apart. After the five rows, y is 10 + 5 × 28 = 150, where the day
			// boxes go.
			y += 28;
		}

		private void LoadFrames()
		{
			var user = MTSettings.UserTimeFrames;
			Frames = user == null ? new List<TimeFrame>() : user.Items.Select(X => X.Copy()).ToList();
			FillList(null);
			// The page starts clean, even though FillList selected a frame.
			SetDirty(false);
		}

		private void FillList(TimeFrame select)
		{
			Loading = true;
			try
			{
				lstFrames.Items.Clear();
				foreach (var f in Frames) lstFrames.Items.Add(f);
				// The list shows each frame's ID.
				lstFrames.DisplayMember = nameof(TimeFrame.ID);
			}
			finally { Loading = false; }
			if (select != null) lstFrames.SelectedItem = select;
			else if (Frames.Count > 0) lstFrames.SelectedIndex = 0;
			else ShowFrame(null);
		}

		private void ShowFrame(TimeFrame f)
		{
			if (Loading) return;
			Shown = f;
			Loading = true;
			try
			{
				foreach (Control c in new Control[] { txtID, txtName, cmbZone, dtStart, dtEnd }) c.Enabled = f != null;
				foreach (var cb in cbDays) cb.Enabled = f != null;
				// A return inside try still runs finally, so Loading is reset even with no frame
				// shown.
				if (f == null) return;
				txtID.Text = f.ID ?? "";
				txtName.Text = f.Name ?? "";
				// A time frame's name is set once (TimeFrame.Name).
				txtName.ReadOnly = !string.IsNullOrWhiteSpace(f.Name);
				cmbZone.SelectedItem = f.tzID;
				// Only the time of day is read back from the pickers, so today's date only gives
				// them a full DateTime.
				dtStart.Value = DateTime.Today + f.Session.TZStart;
				dtEnd.Value = DateTime.Today + f.Session.TZEnd;
				// A missing or short day array leaves the remaining boxes unchecked.
				for (int i = 0; i < 7; i++) cbDays[i].Checked = f.TZDayOfWeek != null && i < f.TZDayOfWeek.Length && f.TZDayOfWeek[i];
			}
			finally { Loading = false; }
		}

		/// <summary>
		/// The boxes go into the shown time frame as they change.
		/// </summary>
		private void Editor_Changed(object sender, EventArgs e)
		{
			// Ignores the page's own filling, and edits made while no frame is shown.
			if (Loading || Shown == null) return;
			Shown.ID = txtID.Text.Trim();
			// a name not yet set is typed a letter at a time: it is taken as a revision until the page shows the frame again
			if (!txtName.ReadOnly) { Shown.Flags |= MiscRecFlag.IsMinorRevision; Shown.Name = txtName.Text.Trim(); Shown.Flags &= ~MiscRecFlag.IsMinorRevision; }
			// Assigned only when a zone is chosen and differs from the current one.
			if (cmbZone.SelectedItem is string zone && zone != Shown.tzID) Shown.tzID = zone;
			// The session is rebuilt on every change from both pickers, with the zone that may
			// just have been set.
			Shown.Session = new TimeFrameTimePeriod(dtStart.Value.TimeOfDay, dtEnd.Value.TimeOfDay, Shown.tzID);
			Shown.TZDayOfWeek = cbDays.Select(X => X.Checked).ToArray();
			// A separate array holding the same days as TZDayOfWeek.
			Shown.UTCDayOfWeek = Shown.TZDayOfWeek.ToArray();
			int i = lstFrames.SelectedIndex;
			Loading = true;
			// Putting the frame back at its index refreshes its shown ID. Loading guards against
			// the events this causes.
			try { if (i >= 0) lstFrames.Items[i] = Shown; }
			finally { Loading = false; }
			SetDirty(true);
		}

		private void BtNew_Click(object sender, EventArgs e)
		{
			int n = 1;
			while (Frames.Any(X => X.ID == "USER" + n)) n++;
			var f = new TimeFrame("USER" + n) { Flags = MiscRecFlag.UserDefined };
			Frames.Add(f);
			FillList(f);
			SetDirty(true);
		}

		private void BtDelete_Click(object sender, EventArgs e)
		{
			if (Shown == null) return;
			// FillList(null) then selects the first frame, or clears and disables the boxes when
			// none is left.
			Frames.Remove(Shown);
			FillList(null);
			SetDirty(true);
		}

		/// <summary>
		/// Refused while a time frame has no ID or shares it with another.
		/// </summary>
		public override bool Apply()
		{
			var user = MTSettings.UserTimeFrames;
			if (user == null) { LastError = "Time frames are available once you are signed in."; return false; }
			var blank = Frames.FirstOrDefault(X => string.IsNullOrWhiteSpace(X.ID));
			// Blank IDs are checked first, and the frame at fault is selected so it is shown.
			if (blank != null) { LastError = "Each time frame needs an ID."; lstFrames.SelectedItem = blank; return false; }
			// IDs differing only in case, such as usr1 and USR1, count as the same.
			var dup = Frames.GroupBy(X => X.ID, StringComparer.InvariantCultureIgnoreCase).FirstOrDefault(X => X.Count() > 1);
			if (dup != null) { LastError = $"The time frame ID {dup.Key} is used twice."; return false; }

			// The stored list gets copies of Frames' entries, so later edits on the page do not
			// reach it before the next Apply.
			user.Items = Frames.Select(X => X.Copy()).ToList();
			user.SetUserDefined();
			MTSettings.SaveAsync();
			return base.Apply();
		}
	}
}
