using System.Drawing;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// A skin made from a C1 theme: the container colours a SkinForm paints its form with.
	/// </summary>
	public class AiSkin
	{
		public C1.Win.C1Themes.C1Theme Theme { get; set; }

		public Color BackColor => GetColor("WinForms\\Containers\\BackColor");
		public Color ForeColor => GetColor("WinForms\\Containers\\ForeColor");

		private Color GetColor(string path)
		{
			return Theme != null && Theme.HasValue(path) ? Theme.GetColor(path) : Color.Empty;
		}
	}
}
