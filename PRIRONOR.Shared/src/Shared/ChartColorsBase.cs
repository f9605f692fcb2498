/*
 * Holds the colours and shading settings a chart draws with, as public fields with preset values
 * that callers read and change directly. The Back property turns the two background fields into
 * the one colour to use. Copy makes an independent duplicate, including fresh palette arrays, so
 * editing a copy leaves the source unchanged.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
	[Serializable]
	public class ChartColorsBase
	{
		public System.Drawing.Color Back1 = System.Drawing.Color.Black;
		public System.Drawing.Color Back2 = System.Drawing.Color.Blue;
		public bool Gradient = false;
		public bool GradientReverseOnInd = false;

		/// <summary>
		/// With Gradient off only Back1 is used. With it on, the result comes from Back1.Fade with
		/// Back2 at 0.5, so code that needs one solid colour still gets a single value.
		/// </summary>
		public System.Drawing.Color Back
		{
			get
			{
				if (Gradient)
				{
					return Back1.Fade(Back2, 0.5);
				}
				else
				{
					return Back1;
				}
			}
		}

		public System.Drawing.Color PremarketShading = Color.FromArgb(77, Color.Gray.R, Color.Gray.G, Color.Gray.B);
		public int PremarketShadingOpacity = 30;
		public System.Drawing.Color PostmarketShading = Color.FromArgb(77, Color.Gray.R, Color.Gray.G, Color.Gray.B);
		public int PostmarketShadingOpacity = 30;

		public Color FilledOrderBuy = Color.Lime;
		public Color FilledOrderSell = Color.Red;

		public System.Drawing.Color CandleUp = System.Drawing.Color.Lime;
		public System.Drawing.Color CandleDown = System.Drawing.Color.Red;
		public System.Drawing.Color CandleOutline = System.Drawing.Color.Yellow;

		public System.Drawing.Color Bid = System.Drawing.Color.Red;
		public System.Drawing.Color Ask = System.Drawing.Color.Lime;
		public System.Drawing.Color Last = System.Drawing.Color.Yellow;

		public System.Drawing.Color VolumeUp = System.Drawing.Color.Lime;
		public System.Drawing.Color VolumeDown = System.Drawing.Color.Red;

		public System.Drawing.Color Positive = System.Drawing.Color.Lime;
		public System.Drawing.Color Negative = System.Drawing.Color.Red;

		public System.Drawing.Color Grid = System.Drawing.Color.Green;
		public System.Drawing.Color Text = System.Drawing.Color.Yellow;
		public System.Drawing.Color Watermark = Color.Empty;                           // Empty will show the symbol as the watermark
		public System.Drawing.Color Annotations = System.Drawing.Color.Yellow;
		public System.Drawing.Color Selected = System.Drawing.Color.White;

		/// <summary>
		/// Palette for series on the main chart. Arrays are reference types, so two instances share
		/// this one unless Copy is used.
		/// </summary>
		public System.Drawing.Color[] DefMainChart =
		{
			System.Drawing.Color.Aqua,
			System.Drawing.Color.Lime,
			System.Drawing.Color.Red,
			System.Drawing.Color.Chocolate,
			System.Drawing.Color.DarkGreen,
			System.Drawing.Color.Magenta,
			System.Drawing.Color.Brown,
			System.Drawing.Color.Olive,
			System.Drawing.Color.DarkSalmon,
			System.Drawing.Color.DarkCyan,
			System.Drawing.Color.LightBlue,
			System.Drawing.Color.Pink
		};

		public System.Drawing.Color[] DefSepChart =
		{
			System.Drawing.Color.Aqua,
			System.Drawing.Color.Lime,
			System.Drawing.Color.Red,
			System.Drawing.Color.Chocolate,
			System.Drawing.Color.DarkGreen,
			System.Drawing.Color.Magenta,
			System.Drawing.Color.Brown,
			System.Drawing.Color.Olive,
			System.Drawing.Color.DarkSalmon,
			System.Drawing.Color.DarkCyan,
			System.Drawing.Color.LightBlue,
			System.Drawing.Color.Pink
		};

		/// <summary>
		/// MemberwiseClone copies every field, and Color is a struct, so those come across by
		/// value. The two arrays would still point at the same instances, so the clone gets new
		/// arrays of the same length with the entries copied in, which keeps later edits to either
		/// palette separate.
		/// </summary>
		public ChartColorsBase Copy()
		{
			ChartColorsBase CC = (ChartColorsBase)this.MemberwiseClone();
			CC.DefMainChart = new System.Drawing.Color[DefMainChart.Length];
			CC.DefSepChart = new System.Drawing.Color[DefSepChart.Length];
			Array.Copy(DefMainChart, CC.DefMainChart, DefMainChart.Length);
			Array.Copy(DefSepChart, CC.DefSepChart, DefSepChart.Length);
			return CC;
		}

	}
}
