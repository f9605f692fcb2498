using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// Applies a Skin to a Form (one not themed through a ribbon): setting Form gives the form the
	/// skin's colours; setting it to null detaches the skin and leaves the form as it is.
	/// </summary>
	public class SkinForm
	{
		private Form _form;

		public AiSkin Skin { get; set; }

		public Form Form
		{
			get { return _form; }
			set
			{
				_form = value;
				if (_form == null || Skin == null) return;
				if (Skin.BackColor != Color.Empty) _form.BackColor = Skin.BackColor;
				if (Skin.ForeColor != Color.Empty) _form.ForeColor = Skin.ForeColor;
			}
		}
	}
}
