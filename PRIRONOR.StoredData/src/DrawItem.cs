using System;
using System.Linq;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// One stored chart drawing: its type, up to four anchor points and its look. SDraw keeps one
	/// row per item; the chart's drawing classes derive from it and copy from it with CopyTo.
	/// </summary>
	public class DrawItem
	{
		public const int MAX_COORDS = 4;

		/// <summary>
		/// One anchor: a price (Y) and a time given as a date-time value plus start/end offsets.
		/// </summary>
		public struct AnchorCoord
		{
			public double Y;
			public double XDT;
			public double XDTEnd;
			public double XDTEndOffset;
			public double XDTStart;
			public double XDTStartOffset;
		}

		/// <summary>
		/// Row key of the item in the drawing store; 0 when not saved yet.
		/// </summary>
		public int FilePage = 0;
		/// <summary>
		/// Link to a continuation record; -1 when there is none.
		/// </summary>
		public int ExtensionItem = -1;
		public int ChartWindowSymbolIndex = 0;
		public string DrawItemStringID = null;
		public int DrawItemIDFromDB = 0;

		public virtual string Text { get; set; } = "";
		public DrawType DrawType;
		/// <summary>
		/// Which chart (drawing ID) of the window the item belongs to.
		/// </summary>
		public long WhichChart;
		public AnchorCoord[] Coords = new AnchorCoord[MAX_COORDS];
		public DrawItemFlags Flags = DrawItemFlags.None;
		public string AlertID = null;
		/// <summary>
		/// The latest time of its anchors, in DateTime ticks / TimeSpan.TicksPerMillisecond (the X of
		/// an intraday chart): the store purges intraday items whose latest anchor is too old.
		/// </summary>
		public long Cutoff => (long)Coords.Max(c => Math.Max(c.XDT, Math.Max(c.XDTEnd, c.XDTStart)));

		public byte LineWidth = 1;
		public MTColor LineColor = null;
		public DashStyle LineStyle = DashStyle.Solid;
		public MTColor FillColor = null;
		public byte FillOpacity = 0;
		public byte DoFill = 0;
		public MTColor TextColor = null;

		protected float _rotateAngle = 0;
		public virtual float RotateAngle
		{
			get { return _rotateAngle; }
			set { _rotateAngle = value; }
		}
		/// <summary>
		/// The stored angle as kept, without what a derived class may do in RotateAngle.
		/// </summary>
		public float RotateAngleNoConversion => _rotateAngle;

		/// <summary>
		/// Copies every stored value of this item into Dest; the anchors are copied, not shared.
		/// </summary>
		public virtual void CopyTo(DrawItem Dest)
		{
			Dest.FilePage = FilePage;
			Dest.ExtensionItem = ExtensionItem;
			Dest.ChartWindowSymbolIndex = ChartWindowSymbolIndex;
			Dest.DrawItemStringID = DrawItemStringID;
			Dest.DrawItemIDFromDB = DrawItemIDFromDB;
			Dest.Text = Text;
			Dest.DrawType = DrawType;
			Dest.WhichChart = WhichChart;
			Dest.Coords = (AnchorCoord[])Coords.Clone();
			Dest.Flags = Flags;
			Dest.AlertID = AlertID;
			Dest.LineWidth = LineWidth;
			Dest.LineColor = LineColor;
			Dest.LineStyle = LineStyle;
			Dest.FillColor = FillColor;
			Dest.FillOpacity = FillOpacity;
			Dest.DoFill = DoFill;
			Dest.TextColor = TextColor;
			Dest._rotateAngle = _rotateAngle;
		}
	}
}
