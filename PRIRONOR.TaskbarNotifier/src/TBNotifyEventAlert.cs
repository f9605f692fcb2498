/*
 * Describes an alert notification. It names TBNotifyWinAlert as the window to build and keeps that
 * window open indefinitely. It also carries the button flags and the symbol that the window reads
 * when it lays out its buttons and tooltips. CreateWindow has the base class create the window,
 * then applies the alert skin, the text areas and the icon layout.
 */
using PRIRONOR.Util;
using System.Drawing;

namespace PRIRONOR.TaskbarNotifier
{
    public class TBNotifyEventAlert : TBNotifyEventBase
    {
        public TBNotifyEventAlert() : this(MTNotifyEventType.Alert) { }

        public TBNotifyEventAlert(MTNotifyEventType notifyEventType) : base(notifyEventType)
        {
            DisplayWindowClass = typeof(TBNotifyWinAlert);
            DelayStaying = int.MaxValue; // stay until clicked or closed manually
        }

        /// <summary>
        /// Flags combined with bitwise OR. TBNotifyWinAlert adds one button per set flag, and a
        /// value with no bit of All set hides both button panels.
        /// </summary>
        private AlertButtonEnum _alertButtons = AlertButtonEnum.None;
        public AlertButtonEnum AlertButtons
        {
            get { return _alertButtons; }
            set { _alertButtons = value; }
        }

        /// <summary>
        /// Read by TBNotifyWinAlert for tooltip text and as the portfolio lookup key; a null or
        /// blank symbol stops OpenPortList from fetching a list.
        /// </summary>
        public string Symbol = null;

        public override TBNotifyWinBase CreateWindow(TBNotifyManager notifyManager)
        {
            // force a create
            base.CreateWindow(notifyManager);

            // The base call fills NotificationWindow. Title and content share the x range 20 to
            // 290, stacked at y 13 and y 28, while the 10×24 icon sits at x 7, left of both.
            if (NotificationWindow != null)
            {
                NotificationWindow.BackgroundImage = Resources.skinMTAlert;
                NotificationWindow.TitleRectangle = new Rectangle(20, 13, 270, 14);
                NotificationWindow.ContentRectangle = new Rectangle(20, 28, 270, 60);
                NotificationWindow.TitleClickable = true;
                NotificationWindow.ContentClickable = true;
                NotificationWindow.EnableSelectionRectangle = true;
                NotificationWindow.KeepVisibleOnMousOver = true;
                NotificationWindow.ReShowOnMouseOver = true;
                NotificationWindow.IconTransparencyColor = Color.Transparent;
                NotificationWindow.IconImage = PRIRONOR.Shared.MTUtil.GetAlertIndicator(true, 0d).Resize(10, 24);
                NotificationWindow.IconBitmapLocation = new Point(7, 15);
            }

            return NotificationWindow;
        }
    }
}
