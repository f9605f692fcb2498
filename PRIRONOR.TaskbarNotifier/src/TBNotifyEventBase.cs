/*
 * Describes one taskbar notification: its title, content, timings and the window type that
 * displays it. CreateWindow must run first: it creates that window, applies the skin and layout,
 * and hooks the window's close and user-action events. ShowNotification then positions the window
 * and shows it, and raises Shown. UpdateWindow passes an already shown window to a newer event and
 * reshows it with the new text. When the window closes, IsShown is cleared and Closed is raised;
 * user actions from the window are re-raised as UserAction on a separate task.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR.TaskbarNotifier {
   public class TBNotifyEventBase {
      public TBNotifyEventBase() : this( MTNotifyEventType.General ) { }

      /// <summary>
      /// Set once in the constructor from a static counter with Interlocked.Increment, so IDs stay
      /// unique even when events are created on different threads: the first is 1, the next 2.
      /// </summary>
      public readonly long ID;

      public object Payload { get; set; }

      public MTNotifyEventType NotifyEventType { get; set; }

      /// <summary>
      /// When true, CreateWindow uses a bitmap filled with a single theme colour as the background
      /// instead of the skin image.
      /// </summary>
      public bool RedNotify = false;

      public TBNotifyEventBase( MTNotifyEventType notifyEventType ) {
         ID = Interlocked.Increment( ref _newEventID );

         NotifyEventType = notifyEventType;
         IsShown = false;

         // Defaults passed unchanged to the window's Show in ShowNotification: 50 to appear, 5000
         // to stay, 50 to hide.
         DelayShowing = 50;
         DelayStaying = 5000;
         DelayHiding = 50;
      }

      private Type _displayWindowClass;

      public Type DisplayWindowClass {
         get { return _displayWindowClass; }
         set {
            // A non-null type that fails the Implements check is ignored and the old value is
            // kept. Null is accepted, but CreateWindow then fails in Activator.CreateInstance,
            // logs the error and returns null.
            if( value != null && !value.Implements( typeof( TBNotifyWinBase ) ) )
               return;
            _displayWindowClass = value;
         }
      }
      public int DelayShowing { get; set; }

      public int DelayStaying { get; set; }

      public int DelayHiding { get; set; }


      public string NotifyTitle { get; set; }
      public string NotifyContent { get; set; }

      public bool IsShown { get; set; }

      /// <summary>
      /// RedBitmap is static and shared by every instance, while RedColor is per instance and holds
      /// the colour this instance last painted it with.
      /// </summary>
      static Bitmap RedBitmap;
      Color RedColor;

      public TBNotifyWinBase NotificationWindow { get; private set; }

      public event EventHandler Shown;
      public event EventHandler Closed;
      public event TBNotifyEventHandler UserAction;

      /// <summary>
      /// Adds only the handlers subscribed right now, on top of any the target already has;
      /// handlers added to this event later are not carried over.
      /// </summary>
      public void CopyEventsTo( TBNotifyEventBase target ) {
         target.Shown += Shown;
         target.Closed += Closed;
         target.UserAction += UserAction;
      }

      #region on...

      protected virtual void OnShown() {
         try {
            Shown?.Invoke( this, EventArgs.Empty );
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
      }
      protected virtual void OnClosed() {
         try {
            Closed?.Invoke( this, EventArgs.Empty );
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
      }
      /// <summary>
      /// A blank action throws inside the try, so it is only logged. Handlers run on a new task, so
      /// the window does not wait for them. Their exceptions are logged inside the task, and the
      /// null check is repeated there because subscribers may change before the task runs.
      /// </summary>
      protected virtual void OnUserAction( string action, object actionPayload = null ) {
         try {
            if( string.IsNullOrWhiteSpace( action ) )
               throw new ArgumentNullException( "Action" );

            if( UserAction != null ) {
               System.Diagnostics.Debug.WriteLine( $">>>OnUserAction ({ID}:{action}:{actionPayload})" );
               Task.Factory.StartNew( () => {
                  try {
                     UserAction?.Invoke( this, new TBNotifyEventArgs( action, actionPayload ) );
                  }
                  catch( Exception e ) {
                     MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
                  }
               } ).LogExceptions( null, false );
            }
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
      }
      #endregion

      public virtual TBNotifyWinBase CreateWindow( TBNotifyManager notifyManager ) {
         // The shared bitmap is rebuilt only on first red use, or when the theme's BlueBolt colour
         // differs from RedColor. It is filled completely with that colour at the skin image's
         // size.
         if( RedNotify && ( RedBitmap == null || MTThemes.GetColor( Theme_Color.BlueBolt ) != RedColor ) ) {
            var skin = Resources.skinMTNotify;
            RedColor = MTThemes.GetColor( Theme_Color.BlueBolt );
            RedBitmap = new Bitmap( skin.Width, skin.Height );
            using( var gr = Graphics.FromImage( RedBitmap ) ){
               using( var brush = new SolidBrush( RedColor ) ) {
                  gr.FillRectangle( brush, 0, 0, skin.Width, skin.Height );
               }
            }
         }

         try {
            // The as cast gives null if the instance is not a TBNotifyWinBase; IsShown then stays
            // false, no events are hooked and null is returned.
            NotificationWindow = Activator.CreateInstance( DisplayWindowClass ) as TBNotifyWinBase;
            
            if( NotificationWindow != null ) {
               // Set at creation, before ShowNotification; UpdateWindow checks this flag to decide
               // whether it can reuse the window.
               IsShown = true;

               NotificationWindow.NotifyEvent = this;
               NotificationWindow.NotifyManager = notifyManager;

               NotificationWindow.ShowMethod = TBNotifyWinBase.ShowMethods.SlideOut;
               NotificationWindow.MaxTransparency = 10;
               NotificationWindow.CloseClickable = true;

               // Both the background and close images treat magenta (255, 0, 255) as their
               // transparent colour; the positions below are pixel coordinates on the skin.
               NotificationWindow.BackgroundTransparencyColor = Color.FromArgb( 255, 0, 255 );
               NotificationWindow.BackgroundImage = RedNotify ? RedBitmap : Resources.skinMTNotify;

               NotificationWindow.CloseTransparencyColor = Color.FromArgb( 255, 0, 255 );
               NotificationWindow.CloseImage = Resources.skinOutlookClose;
               NotificationWindow.CloseBitmapLocation = new Point( 331, 8 );

               NotificationWindow.TitleRectangle = new Rectangle( 20, 13, 281, 14 );
               NotificationWindow.ContentRectangle = new Rectangle( 20, 28, 326, 65 );

               // These handlers stay bound to this instance even after UpdateWindow passes the
               // window to another event, so closes and actions are still reported through this
               // instance's events and its IsShown.
               NotificationWindow.FormClosed += new FormClosedEventHandler( NotificationWindow_FormClosed );
               NotificationWindow.UserAction += new TBNotifyEventHandler( NotificationWindow_UserAction );
            }
            return NotificationWindow;
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
         return null;
      }

      /// <summary>
      /// Does something only while this event's window is shown. Only newEvent's title and content
      /// are used; its timings and window type are not. If nothing is shown, newEvent is left
      /// without a window.
      /// </summary>
      public virtual void UpdateWindow( TBNotifyEventBase newEvent ) {
         try {
            if( IsShown == true ) {
               newEvent.IsShown = this.IsShown;
               newEvent.NotificationWindow = this.NotificationWindow;
               newEvent.NotificationWindow.NotifyEvent = newEvent;
               newEvent.NotificationWindow.Reshow( newEvent.NotifyTitle, newEvent.NotifyContent );
            }
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
      }

      void NotificationWindow_UserAction( object sender, TBNotifyEventArgs e ) {
         OnUserAction( e.Action, e.ActionPayload );
      }

      /// <summary>
      /// Needs a window from CreateWindow. Without one, NotificationWindow is null, and the
      /// resulting exception is caught and logged without raising Shown.
      /// </summary>
      public virtual void ShowNotification( string monitorID = null,
                                                    ContentAlignment popupCorner = ContentAlignment.BottomRight ) {
         try {
            if( MTLogging.Level( MTLoggingType.Trace ) )
               System.Diagnostics.Trace.WriteLine( $"TBNotifyEventBase.ShowNotification: monitorID={monitorID}, popupCorner={popupCorner}, NotifyTitle={NotifyTitle}, NotifyContent={NotifyContent}" );

            NotificationWindow.MonitorID = monitorID;
            NotificationWindow.PopupCorner = popupCorner;
            NotificationWindow.Show( NotifyTitle, NotifyContent, DelayShowing, DelayStaying, DelayHiding );
            OnShown();
         }
         catch( Exception e ) {
            MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, null );
         }
      }

      void NotificationWindow_FormClosed( object sender, FormClosedEventArgs e ) {
         // Clearing the flag stops a later UpdateWindow from reusing the closed window.
         IsShown = false;
         OnClosed();
      }

      /// <summary>
      /// Starts at 0, so the first ID handed out is 1.
      /// </summary>
      private static long _newEventID = 0;
   }
}
