using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.TaskbarNotifier {
   /// <summary>
   /// The borderless popup both notification windows derive from: a skin bitmap with a title, a
   /// content text, an icon and a close button. Show places it in the PopupCorner of the screen
   /// named by MonitorID, stacked beside the popups already shown there, slides (or fades) it in,
   /// keeps it for the staying time and slides it out again; then it closes. A click on the
   /// title or content reports "TitleClick" or "ContentClick" through UserAction, with the
   /// event's Payload, and closes the popup; a click on the close button closes it.
   /// </summary>
   public class TBNotifyWinBase : Form {
      public enum ShowMethods { SlideOut, Fade }

      protected enum States { Hidden, Appearing, Visible, Disappearing }

      /// <summary>
      /// Every popup being shown, of every thread; a new one takes the first free slot beside
      /// their StackBounds.
      /// </summary>
      private static readonly List<TBNotifyWinBase> OpenWindows = new List<TBNotifyWinBase>();

      private const int StepInterval = 10;

      private readonly Timer timer = new Timer();
      protected States State = States.Hidden;
      protected int timeToStay, timeToHide;
      private int increment, shownHeight;
      private double opacityStep;

      private string titleText, contentText;
      private bool overTitle, overContent, overClose, closePressed;

      public TBNotifyWinBase() {
         FormBorderStyle = FormBorderStyle.None;
         StartPosition = FormStartPosition.Manual;
         ShowInTaskbar = false;
         TopMost = true;
         BackgroundImageLayout = ImageLayout.None;
         DoubleBuffered = true;
         timer.Tick += OnTimer;
      }

      public TBNotifyEventBase NotifyEvent { get; set; }
      public TBNotifyManager NotifyManager { get; set; }

      public ShowMethods ShowMethod { get; set; } = ShowMethods.SlideOut;
      /// <summary>How transparent (in percent) the popup is once fully shown.</summary>
      public int MaxTransparency { get; set; } = 0;

      public bool TitleClickable { get; set; }
      public bool ContentClickable { get; set; }
      public bool CloseClickable { get; set; }
      /// <summary>Frames the clickable title or content under the mouse.</summary>
      public bool EnableSelectionRectangle { get; set; }
      /// <summary>The popup does not start hiding while the mouse is over it.</summary>
      public bool KeepVisibleOnMousOver { get; set; }
      /// <summary>A hiding popup comes back when the mouse moves over it.</summary>
      public bool ReShowOnMouseOver { get; set; }

      public string MonitorID { get; set; }
      public ContentAlignment PopupCorner { get; set; } = ContentAlignment.BottomRight;

      public Rectangle TitleRectangle { get; set; }
      public Rectangle ContentRectangle { get; set; }

      public Color BackgroundTransparencyColor {
         get { return TransparencyKey; }
         set { TransparencyKey = value; }
      }

      /// <summary>The skin; the popup takes its size.</summary>
      public override Image BackgroundImage {
         get { return base.BackgroundImage; }
         set {
            base.BackgroundImage = value;
            if( value != null )
               ClientSize = value.Size;
         }
      }

      /// <summary>Three states side by side: normal, mouse over, pressed.</summary>
      public Image CloseImage { get; set; }
      public Color CloseTransparencyColor { get; set; } = Color.Empty;
      public Point CloseBitmapLocation { get; set; }

      public Image IconImage { get; set; }
      public Color IconTransparencyColor { get; set; } = Color.Empty;
      public Point IconBitmapLocation { get; set; }

      public string TitleText { get { return titleText; } }
      public string ContentText { get { return contentText; } }

      /// <summary>Where the popup stands once fully shown.</summary>
      public Rectangle StackBounds { get; private set; }

      public event TBNotifyEventHandler UserAction;

      protected override bool ShowWithoutActivation { get { return true; } }

      /// <summary>
      /// Raises the popup over the other windows without activating it, as it is shown: a
      /// top-level form's own BringToFront activates it, which took the focus from the window in
      /// use and closed its open menu each time the notifier brought its popups forward.
      /// </summary>
      public new void BringToFront() {
         TopMost = false;
         TopMost = true;
      }

      private Rectangle CloseRectangle {
         get { return CloseImage == null ? Rectangle.Empty : new Rectangle( CloseBitmapLocation, new Size( CloseImage.Width / 3, CloseImage.Height ) ); }
      }

      private double FullOpacity { get { return 1d - Math.Min( 100, Math.Max( 0, MaxTransparency ) ) / 100d; } }

      private bool IsTop { get { return PopupCorner == ContentAlignment.TopLeft || PopupCorner == ContentAlignment.TopCenter || PopupCorner == ContentAlignment.TopRight; } }

      /// <summary>
      /// Shows the texts: a hidden popup is placed and brought in over timeToShow ms, stays
      /// timeToStay ms and goes over timeToHide ms; one already shown takes the new texts and
      /// timings and stays again.
      /// </summary>
      public void Show( string title, string content, int timeToShow, int timeToStay, int timeToHide ) {
         this.timeToStay = timeToStay;
         this.timeToHide = timeToHide;
         SetTexts( title, content );

         if( State != States.Hidden ) {
            Reshow( title, content );
            return;
         }

         Rectangle slot = FindSlot();
         StackBounds = slot;
         lock( OpenWindows )
            OpenWindows.Add( this );

         State = States.Appearing;
         SetSteps( timeToShow );
         if( ShowMethod == ShowMethods.Fade ) {
            Bounds = slot;
            Opacity = 0;
         }
         else {
            Opacity = FullOpacity;
            SetHeight( Math.Min( increment, slot.Height ) );
         }
         InitShow();
      }

      /// <summary>Makes the popup visible and starts it appearing.</summary>
      public virtual void InitShow() {
         Visible = true;
         timer.Interval = StepInterval;
         timer.Start();
      }

      /// <summary>
      /// Takes new texts; a popup shown or hiding stands fully shown again and stays its time anew.
      /// </summary>
      public void Reshow( string title, string content ) {
         SetTexts( title, content );
         if( State == States.Visible || State == States.Disappearing )
            ShowFully();
      }

      /// <summary>
      /// Takes the popup away at once, freeing its slot; it then closes (see OnHidden).
      /// </summary>
      public new void Hide() {
         timer.Stop();
         if( State == States.Hidden )
            return;
         State = States.Hidden;
         lock( OpenWindows )
            OpenWindows.Remove( this );
         OnHidden();
      }

      protected virtual void OnHidden() {
         Close();
         // Mono ignores Close while a modal box of another window is active: the popup goes from
         // the screen now and closes on a later tick
         if( !IsDisposed ) {
            Visible = false;
            timer.Interval = StepInterval;
            timer.Start();
         }
      }

      protected virtual void OnUserAction( string action, object actionPayload = null ) {
         UserAction?.Invoke( this, new TBNotifyEventArgs( action, actionPayload ) );
      }

      protected virtual void OnTitleClick() {
         OnUserAction( "TitleClick", NotifyEvent?.Payload );
         Hide();
      }

      protected virtual void OnContentClick() {
         OnUserAction( "ContentClick", NotifyEvent?.Payload );
         Hide();
      }

      private void SetTexts( string title, string content ) {
         titleText = title;
         contentText = content;
         Text = title;
         Invalidate();
      }

      /// <summary>Splits a slide or fade of the given ms into steps of StepInterval.</summary>
      private void SetSteps( int time ) {
         int steps = Math.Max( 1, time / StepInterval );
         increment = Math.Max( 1, ( StackBounds.Height + steps - 1 ) / steps );
         opacityStep = FullOpacity / steps;
      }

      private void ShowFully() {
         timer.Stop();
         Bounds = StackBounds;
         shownHeight = StackBounds.Height;
         Opacity = FullOpacity;
         State = States.Visible;
         timer.Interval = Math.Max( 1, timeToStay );
         timer.Start();
      }

      /// <summary>
      /// The popup's full rectangle in the corner of the working area, moved past (up from a
      /// bottom or middle corner, down from a top one) every popup already standing there.
      /// </summary>
      private Rectangle FindSlot() {
         Screen screen = Screen.AllScreens.FirstOrDefault( s => s.DeviceName == MonitorID ) ?? Screen.PrimaryScreen;
         Rectangle work = screen.WorkingArea;
         Size size = BackgroundImage != null ? BackgroundImage.Size : StackBounds.IsEmpty ? Size : StackBounds.Size;
         int x;
         switch( PopupCorner ) {
            case ContentAlignment.TopLeft:
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.BottomLeft:
               x = work.Left; break;
            case ContentAlignment.TopCenter:
            case ContentAlignment.MiddleCenter:
            case ContentAlignment.BottomCenter:
               x = work.Left + ( work.Width - size.Width ) / 2; break;
            default:
               x = work.Right - size.Width; break;
         }
         int y = IsTop ? work.Top : PopupCorner.ToString().StartsWith( "Middle" ) ? work.Top + ( work.Height - size.Height ) / 2 : work.Bottom - size.Height;
         Rectangle slot = new Rectangle( new Point( x, y ), size );

         lock( OpenWindows ) {
            for( int i = 0; i <= OpenWindows.Count; i++ ) {
               TBNotifyWinBase other = OpenWindows.FirstOrDefault( w => w != this && w.StackBounds.IntersectsWith( slot ) );
               if( other == null )
                  break;
               slot.Y = IsTop ? other.StackBounds.Bottom : other.StackBounds.Top - size.Height;
            }
         }
         return slot;
      }

      /// <summary>Shows the given height of the popup, grown from the slot's screen-side edge.</summary>
      private void SetHeight( int height ) {
         height = Math.Max( 1, Math.Min( height, StackBounds.Height ) );
         // kept here: the window system may keep the window higher (Mono and the window manager
         // hold a small window at a least height), which must not stop the slide
         shownHeight = height;
         int top = IsTop ? StackBounds.Top : StackBounds.Bottom - height;
         SetBounds( StackBounds.Left, top, StackBounds.Width, height );
      }

      private bool MouseIsOver { get { return StackBounds.Contains( Cursor.Position ); } }

      private void OnTimer( object sender, EventArgs e ) {
         switch( State ) {
            case States.Appearing:
               if( ShowMethod == ShowMethods.Fade && Opacity + opacityStep < FullOpacity )
                  Opacity += opacityStep;
               else if( ShowMethod == ShowMethods.SlideOut && shownHeight + increment < StackBounds.Height )
                  SetHeight( shownHeight + increment );
               else
                  ShowFully();
               break;

            case States.Visible:
               if( KeepVisibleOnMousOver && MouseIsOver )
                  break;
               State = States.Disappearing;
               SetSteps( timeToHide );
               timer.Interval = StepInterval;
               break;

            case States.Disappearing:
               if( ReShowOnMouseOver && MouseIsOver )
                  ShowFully();
               else if( ShowMethod == ShowMethods.Fade && Opacity - opacityStep > 0.01 )
                  Opacity -= opacityStep;
               else if( ShowMethod == ShowMethods.SlideOut && shownHeight - increment > 0 )
                  SetHeight( shownHeight - increment );
               else
                  Hide();
               break;

            case States.Hidden:
               Close();
               break;
         }
      }

      protected override void OnMouseMove( MouseEventArgs e ) {
         base.OnMouseMove( e );
         bool title = TitleClickable && TitleRectangle.Contains( e.Location );
         bool content = ContentClickable && ContentRectangle.Contains( e.Location );
         bool close = CloseClickable && CloseRectangle.Contains( e.Location );
         if( title != overTitle || content != overContent || close != overClose ) {
            overTitle = title;
            overContent = content;
            overClose = close;
            Cursor = title || content || close ? Cursors.Hand : Cursors.Default;
            Invalidate();
         }
      }

      protected override void OnMouseLeave( EventArgs e ) {
         base.OnMouseLeave( e );
         overTitle = overContent = overClose = closePressed = false;
         Cursor = Cursors.Default;
         Invalidate();
      }

      protected override void OnMouseDown( MouseEventArgs e ) {
         base.OnMouseDown( e );
         if( e.Button == MouseButtons.Left && CloseClickable && CloseRectangle.Contains( e.Location ) ) {
            closePressed = true;
            Invalidate();
         }
      }

      protected override void OnMouseUp( MouseEventArgs e ) {
         base.OnMouseUp( e );
         if( e.Button != MouseButtons.Left )
            return;
         bool pressed = closePressed;
         closePressed = false;
         if( CloseClickable && CloseRectangle.Contains( e.Location ) ) {
            if( pressed )
               Hide();
         }
         else if( TitleClickable && TitleRectangle.Contains( e.Location ) )
            OnTitleClick();
         else if( ContentClickable && ContentRectangle.Contains( e.Location ) )
            OnContentClick();
      }

      protected override void OnPaint( PaintEventArgs e ) {
         base.OnPaint( e );
         Graphics g = e.Graphics;
         // Drawn as the full popup, so a bottom slot shows its upper part first while sliding in.
         if( CloseImage != null ) {
            Rectangle r = CloseRectangle;
            int state = closePressed ? 2 : overClose ? 1 : 0;
            DrawKeyed( g, CloseImage, r, new Rectangle( r.Width * state, 0, r.Width, r.Height ), CloseTransparencyColor );
         }
         if( IconImage != null )
            DrawKeyed( g, IconImage, new Rectangle( IconBitmapLocation, IconImage.Size ), new Rectangle( Point.Empty, IconImage.Size ), IconTransparencyColor );

         using( StringFormat sf = new StringFormat { Trimming = StringTrimming.EllipsisCharacter } )
         using( Font titleFont = new Font( Font, FontStyle.Bold ) )
         using( Brush brush = new SolidBrush( ForeColor ) ) {
            g.DrawString( titleText ?? "", titleFont, brush, TitleRectangle, sf );
            g.DrawString( contentText ?? "", Font, brush, ContentRectangle, sf );
         }
         if( EnableSelectionRectangle && ( overTitle || overContent ) )
            ControlPaint.DrawFocusRectangle( g, overTitle ? TitleRectangle : ContentRectangle );
      }

      /// <summary>Draws part of an image, leaving out the pixels of the key color (none if it is empty or transparent).</summary>
      private static void DrawKeyed( Graphics g, Image image, Rectangle dest, Rectangle src, Color key ) {
         using( var attributes = new System.Drawing.Imaging.ImageAttributes() ) {
            if( key.A != 0 )
               attributes.SetColorKey( key, key );
            g.DrawImage( image, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes );
         }
      }

      protected override void OnFormClosed( FormClosedEventArgs e ) {
         timer.Stop();
         State = States.Hidden;
         lock( OpenWindows )
            OpenWindows.Remove( this );
         base.OnFormClosed( e );
      }

      protected override void Dispose( bool disposing ) {
         if( disposing )
            timer.Dispose();
         base.Dispose( disposing );
      }
   }
}
