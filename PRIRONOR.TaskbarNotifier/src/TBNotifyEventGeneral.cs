/*
 * Describes a general notification shown in TBNotifyWinGeneral. CreateWindow has the base class
 * build the window, then makes title and content clickable and keeps the window shown while the
 * mouse is over it.
 */
namespace PRIRONOR.TaskbarNotifier
{
    public class TBNotifyEventGeneral : TBNotifyEventBase
    {
        public TBNotifyEventGeneral() : this(MTNotifyEventType.General) { }

        public TBNotifyEventGeneral(MTNotifyEventType notifyEventType)
        {
            DisplayWindowClass = typeof(TBNotifyWinGeneral);
        }

        public override TBNotifyWinBase CreateWindow(TBNotifyManager notifyManager)
        {
            // force a create
            base.CreateWindow(notifyManager);

            // NotificationWindow is filled by the base call; if it is still null, nothing is set
            // and null is returned.
            if (NotificationWindow != null)
            {
                NotificationWindow.TitleClickable = true;
                NotificationWindow.ContentClickable = true;
                NotificationWindow.EnableSelectionRectangle = true;
                NotificationWindow.KeepVisibleOnMousOver = true;
                NotificationWindow.ReShowOnMouseOver = true;
            }

            return NotificationWindow;
        }
    }
}
