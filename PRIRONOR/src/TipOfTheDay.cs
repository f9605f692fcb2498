/*
 * Shows the tips in MTSettings.TipsData one at a time, opening on a random tip, with Previous and
 * Next wrapping around the list. While loaded, the window registers itself as
 * MTSettings.CurrentTipOfTheDayWindow and removes that on close. The startup check box writes
 * MTSettings.ShowTipsOnStartup on each change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// Shows the tips of the day one at a time (Previous / Next), and whether they show at start
	/// (MTSettings.ShowTipsOnStartup).
	/// </summary>
	public class TipOfTheDay : MTManagedWindow
	{
		private readonly Label lblTip = new Label() { AutoSize = false, Dock = DockStyle.Fill, Padding = new Padding(10), Font = new Font(SystemFonts.DefaultFont.FontFamily, 10f) };
		private readonly Panel panBottom = new Panel() { Dock = DockStyle.Bottom, Height = 40 };
		private readonly CheckBox cbStartup = new CheckBox() { Text = "Show tips at startup", AutoSize = true };
		private readonly Button btPrev = new Button() { Text = "< Previous" };
		private readonly Button btNext = new Button() { Text = "Next >" };
		private readonly Button btClose = new Button() { Text = "Close" };
		private int Index = 0;

		public TipOfTheDay()
		{
			Text = "Tip of the Day";
			ClientSize = new Size(460, 220);
			StartPosition = FormStartPosition.CenterScreen;
			cbStartup.Location = new Point(10, 12);
			btPrev.SetBounds(200, 8, 80, 25);
			btNext.SetBounds(286, 8, 80, 25);
			btClose.SetBounds(372, 8, 80, 25);
			btPrev.Click += (s, e) => ShowTip(Index - 1);
			btNext.Click += (s, e) => ShowTip(Index + 1);
			btClose.Click += (s, e) => Close();
			// This also runs when OnLoad copies the setting into the box, which writes back the
			// same value.
			cbStartup.CheckedChanged += (s, e) => MTSettings.ShowTipsOnStartup = cbStartup.Checked;
			panBottom.Controls.AddRange(new Control[] { cbStartup, btPrev, btNext, btClose });
			Controls.Add(lblTip);
			Controls.Add(panBottom);
			CancelButton = btClose;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MTSettings.CurrentTipOfTheDayWindow = this;
			cbStartup.Checked = MTSettings.ShowTipsOnStartup;
			var tips = MTSettings.TipsData?.Items;
			// With no tips, 0 is passed and ShowTip shows the placeholder text.
			ShowTip(tips == null || tips.Count == 0 ? 0 : new Random().Next(tips.Count));
		}

		private void ShowTip(int index)
		{
			var tips = MTSettings.TipsData?.Items;
			if (tips == null || tips.Count == 0)
			{
				lblTip.Text = "No tips are available.";
				btPrev.Enabled = btNext.Enabled = false;
				return;
			}
			// Wraps the index both ways: with 5 tips, -1 gives (-1 % 5 + 5) % 5 = 4 and 5 gives 0.
			Index = (index % tips.Count + tips.Count) % tips.Count;
			lblTip.Text = tips[Index];
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Clears the slot only if it still points here, so a newer window that took it keeps
			// it.
			if (MTSettings.CurrentTipOfTheDayWindow == this) MTSettings.CurrentTipOfTheDayWindow = null;
			base.OnFormClosed(e);
		}
	}
}
