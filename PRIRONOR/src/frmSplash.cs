using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The start's splash: the program's name, what the start is doing and how far it got. It runs
	/// on its own thread (App.CreateSplash waits for App.Splash to be set) and owns the start's
	/// message boxes.
	/// </summary>
	public class frmSplash : ProgressWindow
	{
		private readonly Label lblName = new Label();

		public frmSplash()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(420, 150);
			BackColor = Color.FromArgb(28, 44, 72);
			lblName.Text = "ChartPattern Trader";
			lblName.Font = new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold);
			lblName.ForeColor = Color.White;
			lblName.SetBounds(12, 16, 396, 40);
			TextColor = Color.White;
			lblText.SetBounds(12, 70, 396, 36);
			progressBar.SetBounds(12, 112, 396, 16);
			Controls.Add(lblName);
		}

		/// <summary>
		/// Starts the splash's thread; App.Splash is set once the splash can take calls.
		/// </summary>
		public static bool CreateInThread()
		{
			Program.CurrentApp.Splash = StartInThread(() => new frmSplash());
			return true;
		}
	}
}
