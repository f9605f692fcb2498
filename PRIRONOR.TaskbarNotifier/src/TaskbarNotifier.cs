/*
 * Queues notifications and shows them one at a time in a single skinned window. Show enqueues an
 * item and starts it if nothing is showing; when the window raises Hidden, OnHidden clears the
 * current item and starts the next. While others are waiting, the current item stays for half of
 * DelayStaying and hides instantly, so the backlog drains faster. Title and content clicks report
 * the current item's action and ID.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PRIRONOR.TaskbarNotifier
{
	public class TaskbarNotifier
	{
		public class NotifyItem
		{
			public string Title;
			public string Content;
			public string Action;
			public long ID;

			public NotifyItem(string newTitle,
				string newContent,
				string newAction,
				long newID)
			{
				Title = newTitle;
				Content = newContent;
				Action = newAction;
				ID = newID;
			}
		}

		public class ClickEventArgs : EventArgs
		{
			private string _action;
			private long _id;
			public ClickEventArgs(
				string newAction,
				long newID)
			{
				_action = newAction;
				_id = newID;
			}

			public long ID { get { return _id; } }
			public string Action { get { return _action; } }
		}

		private TaskbarNotifierWindow NotifyWindow;
		public int DelayShowing { get; set; }
		public int DelayStaying { get; set; }
		public int DelayHiding { get; set; }

		private bool _enabled = false;
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					if (!_enabled)
					{
						// The queue is emptied before hiding, so nothing queued is shown after
						// disabling.
						DisplayQueue.Clear();
						Hide();
					}
				}
			}
		}

		public int MaxTransparency
		{
			get { return NotifyWindow.MaxTransparency; }
			// Values of zero or below become 1.
			set { NotifyWindow.MaxTransparency = Math.Max( 1, value ); }
		}

		private Queue<NotifyItem> DisplayQueue = new Queue<NotifyItem>();
		private bool currentlyShowing = false;
		private NotifyItem currentNotification = null;

		public delegate void ClickEventHandler( TaskbarNotifier.ClickEventArgs e );

		public event ClickEventHandler TitleClicked;
		public event ClickEventHandler ContentClicked;

		public TaskbarNotifier()
		{
			NotifyWindow = new TaskbarNotifierWindow();
			NotifyWindow.TitleClick += new EventHandler( OnTitleClick );
			NotifyWindow.ContentClick += new EventHandler( OnContentClick );
			NotifyWindow.Hidden += new EventHandler( OnHidden );

			NotifyWindow.SetSkin( TaskbarNotifierWindow.Skin.Outlook2010 );
		}

		public void Show( string Title, string Content, string Action, long ID )
		{
			if (!Enabled)
				return;

			DisplayQueue.Enqueue( new NotifyItem( Title, Content, Action, ID ) );
			if (!currentlyShowing)
			{
				ShowNextNotification();
			}
			else if (DisplayQueue.Count == 1)
			{
				// Only the first item waiting behind a visible one shortens the current display:
				// the stay becomes DelayStaying / 2 (5000 gives 2500) and the hide time 0. When
				// later items arrive, Count is above 1 and nothing changes.
				NotifyWindow.TimeToStay = DelayStaying / 2;
				NotifyWindow.TimeToHide = 0;
			}
		}

		public void Hide()
		{
			NotifyWindow.Hide();
		}

		private void ShowNextNotification()
		{
			// Guards against a second item starting while one is on screen, and against an empty
			// queue.
			if (currentlyShowing || DisplayQueue.Count == 0)
				return;

			currentlyShowing = true;
			currentNotification = DisplayQueue.Dequeue();
			// An item with no action has nothing to report, so title and content clicks are turned
			// off.
			if (string.IsNullOrEmpty( currentNotification.Action ))
			{
				NotifyWindow.ContentClickable = false;
				NotifyWindow.TitleClickable = false;
			}
			else
			{
				NotifyWindow.ContentClickable = true;
				NotifyWindow.TitleClickable = true;
			}

			if (DisplayQueue.Count == 0)
			{
				NotifyWindow.Show( currentNotification.Title, currentNotification.Content, DelayShowing, DelayStaying, DelayHiding );
			}
			else
			{
				// Other items are waiting, so this one gets the shortened stay and no hide
				// animation.
				NotifyWindow.Show( currentNotification.Title, currentNotification.Content, DelayShowing, DelayStaying / 2, 0 );
			}
		}

		private void OnTitleClick( object obj, EventArgs ea )
		{
			// A click after the item has been hidden finds currentNotification null and is
			// ignored.
			if (TitleClicked != null && currentNotification != null)
			{
				TitleClicked( new ClickEventArgs( currentNotification.Action, currentNotification.ID ) );
			}
		}

		private void OnContentClick( object obj, EventArgs ea )
		{
			if (ContentClicked != null && currentNotification != null)
			{
				ContentClicked( new ClickEventArgs( currentNotification.Action, currentNotification.ID ) );
			}
		}

		private void OnHidden( object obj, EventArgs ea )
		{
			// The flag must be cleared before the call, or ShowNextNotification would return
			// without showing the next item.
			currentlyShowing = false;
			currentNotification = null;
			ShowNextNotification();
		}
	}
}
