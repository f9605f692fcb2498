using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// A small slider popup for one value of a window: its translucency (the window's Translucency,
	/// 10-255) or the program's sound volume (MTSettings.GlobalSoundVolume, 0-100). The slider
	/// sets the value as it moves; the popup hides when it loses focus. For the volume it opens
	/// with its lower left corner at XPos/YPos, for the translucency over the middle of ForWindow.
	/// </summary>
	public class Translucency : Form
	{
		public enum ForValue { Translucency, Volume }

		public MacSlideBar.MACTrackBar track;
		public Label labVal;

		public ForValue Purpose { get; set; } = ForValue.Translucency;
		public Form ForWindow { get; set; }
		public int XPos { get; set; }
		public int YPos { get; set; }

		private bool _settingUp;

		public Translucency()
		{
			track = new MacSlideBar.MACTrackBar();
			labVal = new Label();
			SuspendLayout();
			track.Orientation = Orientation.Vertical;
			track.Dock = DockStyle.Fill;
			track.ValueChanged += (sender, value) => track_ValueChanged();
			labVal.Dock = DockStyle.Bottom;
			labVal.Height = 16;
			labVal.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(track);
			Controls.Add(labVal);
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			ClientSize = new Size(36, 140);
			ResumeLayout(false);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible) return;
			_settingUp = true;
			try
			{
				if (Purpose == ForValue.Volume)
				{
					track.Minimum = 0;
					track.Maximum = 100;
					track.Value = Math.Max(0, Math.Min(100, MTSettings.GlobalSoundVolume));
					Location = new Point(XPos, YPos - Height);
				}
				else
				{
					track.Minimum = 10;
					track.Maximum = 255;
					track.Value = (ForWindow as MTContentWindow)?.Translucency ?? 255;
					if (ForWindow != null)
						Location = new Point(ForWindow.Left + (ForWindow.Width - Width) / 2, ForWindow.Top + (ForWindow.Height - Height) / 2);
				}
				ShowValue();
			}
			finally
			{
				_settingUp = false;
			}
			Activate();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			Hide();
		}

		private void track_ValueChanged()
		{
			ShowValue();
			if (_settingUp) return;
			if (Purpose == ForValue.Volume)
				MTSettings.GlobalSoundVolume = track.Value;
			else if (ForWindow is MTContentWindow win)
				win.Translucency = track.Value;
		}

		private void ShowValue()
		{
			// The translucency shows as the window's opacity in percent.
			labVal.Text = Purpose == ForValue.Volume ? track.Value.ToString() : $"{track.Value * 100 / 255}%";
		}
	}
}
