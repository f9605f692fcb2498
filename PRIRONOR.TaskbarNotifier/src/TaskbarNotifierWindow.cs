using System;
using System.Drawing;

namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// The single popup TaskbarNotifier reuses for each item: hiding it only hides it (and raises
	/// Hidden), and title and content clicks are raised as TitleClick and ContentClick.
	/// </summary>
	public class TaskbarNotifierWindow : TBNotifyWinBase
	{
		public enum Skin { Outlook2010 }

		public event EventHandler TitleClick;
		public event EventHandler ContentClick;
		public event EventHandler Hidden;

		/// <summary>The staying and hiding times of the item shown; a change applies from its next phase.</summary>
		public int TimeToStay { get { return timeToStay; } set { timeToStay = value; } }
		public int TimeToHide { get { return timeToHide; } set { timeToHide = value; } }

		public void SetSkin( Skin skin )
		{
			BackgroundTransparencyColor = Color.FromArgb( 255, 0, 255 );
			BackgroundImage = Resources.skinOutlook;
			CloseTransparencyColor = Color.FromArgb( 255, 0, 255 );
			CloseImage = Resources.skinOutlookClose;
			CloseBitmapLocation = new Point( 331, 8 );
			CloseClickable = true;
			TitleRectangle = new Rectangle( 20, 13, 281, 14 );
			ContentRectangle = new Rectangle( 20, 28, 326, 65 );
			EnableSelectionRectangle = true;
		}

		protected override void OnHidden()
		{
			Visible = false;
			Hidden?.Invoke( this, EventArgs.Empty );
		}

		protected override void OnTitleClick()
		{
			TitleClick?.Invoke( this, EventArgs.Empty );
		}

		protected override void OnContentClick()
		{
			ContentClick?.Invoke( this, EventArgs.Empty );
		}
	}
}
