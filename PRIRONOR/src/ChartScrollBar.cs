using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// The horizontal scroll bar under a chart: the track stands for the whole X range of the data and the
    /// thumb for the part shown. Dragging the thumb moves the shown part; dragging either end of the thumb
    /// widens or narrows it. Each change is reported through Changed.
    /// </summary>
    public class ChartScrollBar : Control
    {
        public delegate void ChangeHandler(double newPos, double newSpan, bool SpanDraggedLeft, bool SpanDraggedRight);
        public event ChangeHandler Changed;

        private double _min = 0, _max = 1, _pos = 0, _span = 1;
        private const int EdgeGrip = 5;
        private const int MinThumb = 8;

        private enum DragKind { None, Thumb, Left, Right }
        private DragKind _drag = DragKind.None;
        private int _dragStartX;
        private double _dragStartPos, _dragStartSpan;
        private bool _themed = false;

        /// <summary>The X values are times (candle positions otherwise); kept for the owner.</summary>
        public bool TimeBased { get; set; } = true;
        /// <summary>How far one arrow step or wheel notch moves.</summary>
        public double SmallChange { get; set; } = 1;
        /// <summary>The least span a drag of either end of the thumb may narrow it to, in X units (0: only the thumb's least width).</summary>
        public double MinTime { get; set; } = 0;
        /// <summary>
        /// Marks the part of the track right of the thumb while the shown part does not reach the end of the data
        /// (the view is behind the latest values). Windows whose X is not time (a price axis) turn it off.
        /// </summary>
        public bool DrawNonFlush { get; set; } = true;

        public double CurrentPos { get { return _pos; } }
        public double CurrentSpan { get { return _span; } }
        public double Minimum { get { return _min; } }
        public double Maximum { get { return _max; } }

        /// <summary>The shown part reaches the end of the data (within a thousandth of the span).</summary>
        public bool IsFlushRight { get { return _pos + _span >= _max - Math.Max(_span, 1e-9) * 0.001; } }
        public bool IsFlushLeft { get { return _pos <= _min + Math.Max(_span, 1e-9) * 0.001; } }

        public ChartScrollBar()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Height = 14;
            SetTheme(false);
        }

        /// <summary>Sets the data range and the shown part without raising Changed.</summary>
        public void SetRange(double min, double max, double pos, double span)
        {
            SetRange(min, max, pos, span, false, false, false, false);
        }

        /// <summary>
        /// Sets the data range and the shown part. RaiseChanged reports the new part through Changed (with
        /// the two span flags as given); KeepFlushRight keeps a bar that was flush right at the end of the
        /// new range.
        /// </summary>
        public void SetRange(double min, double max, double pos, double span, bool RaiseChanged, bool SpanDraggedLeft, bool SpanDraggedRight, bool KeepFlushRight)
        {
            bool wasFlushRight = IsFlushRight;
            if (max < min) { double t = max; max = min; min = t; }
            _min = min;
            _max = Math.Max(max, min);
            _span = Math.Max(0, span);
            _pos = pos;
            if (KeepFlushRight && wasFlushRight) _pos = _max - _span;
            Invalidate();
            if (RaiseChanged) Changed?.Invoke(_pos, _span, SpanDraggedLeft, SpanDraggedRight);
        }

        public void ScrollLeft(double numUnits)
        {
            MoveTo(_pos - numUnits * SmallChange);
        }

        public void ScrollRight(double numUnits)
        {
            MoveTo(_pos + numUnits * SmallChange);
        }

        private void MoveTo(double newPos)
        {
            newPos = Math.Max(Math.Min(_min, _max - _span), Math.Min(newPos, _max - _span));
            if (newPos == _pos) return;
            _pos = newPos;
            Invalidate();
            Changed?.Invoke(_pos, _span, false, false);
        }

        public void SetTheme(bool themed)
        {
            _themed = themed;
            BackColor = themed ? SystemColors.ControlDark : Color.FromArgb(40, 40, 40);
            ForeColor = themed ? SystemColors.ControlLightLight : Color.FromArgb(120, 120, 120);
            Invalidate();
        }

        private double Whole { get { return Math.Max(_max - _min, _span); } }

        private Rectangle ThumbRect()
        {
            int w = Math.Max(1, ClientSize.Width);
            double whole = Whole;
            if (whole <= 0) return new Rectangle(0, 1, w, ClientSize.Height - 2);
            int x1 = (int)Math.Round((_pos - _min) / whole * w);
            int tw = Math.Max(MinThumb, (int)Math.Round(_span / whole * w));
            x1 = Math.Max(0, Math.Min(x1, w - tw));
            return new Rectangle(x1, 1, tw, Math.Max(1, ClientSize.Height - 2));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = ThumbRect();
            if (DrawNonFlush && !IsFlushRight && r.Right < ClientSize.Width)
                using (var nb = new SolidBrush(Color.FromArgb(60, ForeColor)))
                    e.Graphics.FillRectangle(nb, r.Right, r.Top, ClientSize.Width - r.Right, r.Height);
            using (var b = new SolidBrush(ForeColor))
                e.Graphics.FillRectangle(b, r);
            using (var p = new Pen(_themed ? SystemColors.ControlText : Color.Silver))
            {
                e.Graphics.DrawLine(p, r.Left + 2, r.Top + 2, r.Left + 2, r.Bottom - 3);
                e.Graphics.DrawLine(p, r.Right - 3, r.Top + 2, r.Right - 3, r.Bottom - 3);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            Rectangle r = ThumbRect();
            if (Math.Abs(e.X - r.Left) <= EdgeGrip) _drag = DragKind.Left;
            else if (Math.Abs(e.X - r.Right) <= EdgeGrip) _drag = DragKind.Right;
            else if (r.Contains(e.Location)) _drag = DragKind.Thumb;
            else
            {
                // a click on the track pages towards it
                MoveTo(e.X < r.Left ? _pos - _span : _pos + _span);
                return;
            }
            _dragStartX = e.X;
            _dragStartPos = _pos;
            _dragStartSpan = _span;
            Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Rectangle r = ThumbRect();
            if (_drag == DragKind.None)
            {
                Cursor = (Math.Abs(e.X - r.Left) <= EdgeGrip || Math.Abs(e.X - r.Right) <= EdgeGrip) ? Cursors.SizeWE : Cursors.Default;
                return;
            }
            double perPixel = Whole / Math.Max(1, ClientSize.Width);
            double d = (e.X - _dragStartX) * perPixel;
            switch (_drag)
            {
                case DragKind.Thumb:
                    _pos = Math.Max(_min, Math.Min(_dragStartPos + d, _max - _span));
                    Changed?.Invoke(_pos, _span, false, false);
                    break;
                case DragKind.Left:
                    {
                        double newPos = Math.Max(_min, Math.Min(_dragStartPos + d, _dragStartPos + _dragStartSpan - Math.Max(perPixel * MinThumb, MinTime)));
                        _span = _dragStartSpan + (_dragStartPos - newPos);
                        _pos = newPos;
                        Changed?.Invoke(_pos, _span, true, false);
                        break;
                    }
                case DragKind.Right:
                    _span = Math.Max(Math.Max(perPixel * MinThumb, MinTime), Math.Min(_dragStartSpan + d, _max - _dragStartPos));
                    Changed?.Invoke(_pos, _span, false, true);
                    break;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _drag = DragKind.None;
            Capture = false;
        }
    }
}
