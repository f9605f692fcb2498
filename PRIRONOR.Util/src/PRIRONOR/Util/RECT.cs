using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The Win32 RECT: left, top, right and bottom edges. Width and Height move the right and bottom
	/// edges.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public RECT(Rectangle r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

		[XmlIgnore, JsonIgnore]
		public int Width { get { return Right - Left; } set { Right = Left + value; } }

		[XmlIgnore, JsonIgnore]
		public int Height { get { return Bottom - Top; } set { Bottom = Top + value; } }

		[XmlIgnore, JsonIgnore]
		public Point Location { get { return new Point(Left, Top); } }

		[XmlIgnore, JsonIgnore]
		public POINT LOCATION { get { return new POINT(Left, Top); } }

		[XmlIgnore, JsonIgnore]
		public Point Center { get { return new Point(Left + Width / 2, Top + Height / 2); } }

		/// <summary>
		/// Moves the rectangle so its top left corner is at p, keeping its size.
		/// </summary>
		public void MoveTo(POINT p)
		{
			Right += p.X - Left;
			Bottom += p.Y - Top;
			Left = p.X;
			Top = p.Y;
		}

		public RECT Copy() { return this; }

		public Rectangle ToRect() { return Rectangle.FromLTRB(Left, Top, Right, Bottom); }

		public override string ToString() { return $"{{Left={Left},Top={Top},Right={Right},Bottom={Bottom}}}"; }
	}
}
