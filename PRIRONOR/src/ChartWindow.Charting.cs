using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1SuperTooltip;

using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using Newtonsoft.Json;

namespace PRIRONOR
{
	public partial class ChartWindow
	{

		// ---------------------------------------- Fixedfont annotation using txtFixed:

		// Applies the current text in fixedfont and draws as an annotation box.
		private void CreateFixedFontAnnotation()
		{
			// A null FixedFontText means no edit is in progress, so a second focus-loss call after
			// the box was already committed does nothing.
			if (null == FixedFontText)                                    // Just in case lost focus further than usual (yes, that can happen)
				return;

			FixedFontText = txtFixed.Text;

			ChartInfo ci = Charts[0];                                 // We don't support fixedfont for C2 just 1 (bug waiting to happen if we do that)

			// Measure the text to be annotated.  Then we can add the constant to it.
			Size Msize = FixedFontMeasureText(true);
			ChartDrawItem item;

			if (null != FixedFontItemAlreadyExists)
			{
				item = FixedFontItemAlreadyExists;
				item.PixelCoord[0] = new PointF(FixedFontRect.X, FixedFontRect.Y);
				item.PixelCoord[1] = new PointF(FixedFontRect.X + Msize.Width, FixedFontRect.Y + Msize.Height);
				// And reset the alt pixel coords based on the new size:
				item.ResetPixelCoords(0);

				item.Text = FixedFontText;

			}
			else
			{
				item = new ChartDrawItem_Text();
				item.TextColor = ChartColors.Text;
				item.PixelCoord[0] = new PointF(FixedFontRect.X, FixedFontRect.Y);
				item.PixelCoord[1] = new PointF(FixedFontRect.X + Msize.Width, FixedFontRect.Y + Msize.Height);
				// And reset the alt pixel coords based on the new size:
				item.ResetPixelCoords(0);


				item.FillColor = ChartColors.Back;
				item.FillOpacity = 100;
				item.LineColor = ChartColors.Text;
				item.Flags &= ~DrawItemFlags.NodeSnapHigh;
				item.Flags &= ~DrawItemFlags.NodeSnapClose;
				item.Flags |= DrawItemFlags.DrawPriceRect;
				item.Flags |= DrawItemFlags.SnapToPixel;
				// Saved defaults are applied only when defaults exist for the selected draw type,
				// and they can override the colours set above.
				if (MTSettings.IndicatorDefaults.ContainsKey(SelectedDrawType.ToString()))
				{
					AnnotationParamEditor AP = new AnnotationParamEditor();
					AP.DrawingType = SelectedDrawType;
					if (AP.LoadDefaults())
					{
						AP.GetParams(item);
					}
				}
				item.Text = FixedFontText;
				item.Flags |= DrawItemFlags.Fixed;
			}
			ci.SetDrawingItem(item, true, false, true, false);

			// Only a new, non-empty item is stored with the symbol's drawings and added to the
			// chart list; an edited existing item is updated in place and is not added twice.
			if (null == FixedFontItemAlreadyExists && !string.IsNullOrEmpty(FixedFontText))
			{
				// SDRAW is read and written under SDRAWLock; it may be null, in which case the
				// item stays on the chart only.
				lock (MTSettings.SDRAWLock)
				{
					SDraw sdraw = MTSettings.SDRAW;
					if (null != sdraw)
					{
						sdraw.AddDrawItem(DrawListSymbol, item, 0, false);
					}
				}
				ci.ChartDrawItems.Add(item);
			}
			NotifyDrawItemChanges();

			// Clearing FixedFontText marks the edit as finished, which makes any later call return
			// at the top.
			FixedFontText = null;
			txtFixed.Visible = false;
			Charts[0].RefreshOverlay(false);
			Charts.RefreshAll(true);
		}

	}
}
