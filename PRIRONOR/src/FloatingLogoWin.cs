using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// The floating logo: a small borderless window that stays on top, runs on its own thread
	/// (FloatingLogo.FloatingLogoWinInThread) and drives the dashboard (FloatingLogo). A click
	/// shows or hides the dashboard, a right click opens the menu, dragging moves it (MoveByUserStart,
	/// then MoveByUser on each move) and its small X asks to close the program (CloseClick).
	/// </summary>
	public class FloatingLogoWin : MTManagedWindow
	{
		private const int LogoSize = 48;
		private const int CloseSize = 12;
		private const int DragThreshold = 4;
		private Point _mouseDownScreen = Point.Empty;
		private Point _mouseDownLocation = Point.Empty;
		private bool _mouseDown = false;
		private bool _dragging = false;

		public event EventHandler MoveByUser;
		public event EventHandler MoveByUserStart;
		public event EventHandler CloseClick;
		public event EventHandler ThreadExit;

		public FloatingLogoWin()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			ClientSize = new Size(LogoSize, LogoSize);
			BackColor = Color.FromArgb(28, 44, 72);
			DoubleBuffered = true;
			Opacity = 0;
			Text = "ChartPattern Trader";
		}

		/// <summary>
		/// Where the logo was placed before the window took it over (FloatingLogo keeps it).
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point BaseLocation { get; set; }

		/// <summary>
		/// While set, activating or leaving the logo does not count as activating or leaving the
		/// program (the logo's own clicks show and hide the dashboard).
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IgnoreAppActivationEvents { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MTDashboard Dashboard { get; set; }

		private Rectangle CloseRect => new Rectangle(ClientSize.Width - CloseSize - 2, 2, CloseSize, CloseSize);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (var brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(52, 92, 150), Color.FromArgb(20, 34, 60), 90f))
				g.FillRectangle(brush, ClientRectangle);
			using (var font = new Font(FontFamily.GenericSansSerif, 13f, FontStyle.Bold, GraphicsUnit.Pixel))
			using (var fmt = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				g.DrawString("CPT", font, Brushes.White, new RectangleF(0, 6, ClientSize.Width, ClientSize.Height - 6), fmt);
			Rectangle r = CloseRect;
			using (var pen = new Pen(Color.White, 1.5f))
			{
				g.DrawLine(pen, r.Left + 3, r.Top + 3, r.Right - 3, r.Bottom - 3);
				g.DrawLine(pen, r.Right - 3, r.Top + 3, r.Left + 3, r.Bottom - 3);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && !CloseRect.Contains(e.Location))
			{
				_mouseDown = true;
				_dragging = false;
				_mouseDownScreen = Cursor.Position;
				_mouseDownLocation = Location;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_mouseDown)
			{
				Point p = Cursor.Position;
				int dx = p.X - _mouseDownScreen.X, dy = p.Y - _mouseDownScreen.Y;
				if (!_dragging && (Math.Abs(dx) > DragThreshold || Math.Abs(dy) > DragThreshold))
				{
					_dragging = true;
					MoveByUserStart?.Invoke(this, EventArgs.Empty);
				}
				if (_dragging)
				{
					Location = new Point(_mouseDownLocation.X + dx, _mouseDownLocation.Y + dy);
					MoveByUser?.Invoke(this, EventArgs.Empty);
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_mouseDown = false;
			base.OnMouseUp(e);
		}

		/// <summary>
		/// A click on the X asks to close; the end of a drag is no click.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && CloseRect.Contains(e.Location))
			{
				CloseClick?.Invoke(this, EventArgs.Empty);
				return;
			}
			if (_dragging)
			{
				_dragging = false;
				return;
			}
			base.OnMouseClick(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			if (IgnoreAppActivationEvents) return;
			base.OnActivated(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			if (IgnoreAppActivationEvents) return;
			base.OnDeactivate(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			ThreadExit?.Invoke(this, EventArgs.Empty);
		}
	}
}
