/*
 * Keeps a small set of status icons for one grid cell or tile, one slot per ImageClickType, then
 * draws them and maps mouse points back to the icon under them. SetImageValue turns an icon code
 * into a bitmap through GetValueImage and caches both, while the indexer lets callers store a
 * ready-made image. News and Alert icons form a left group, and every other kind forms a right
 * group, each combined left to right in enum order with ImageMargin between images. The draw
 * methods and the hit-test methods must use the same layout rules, so a change to one needs the
 * same change in the other. One lock guards both cache arrays; public members take it, and private
 * helpers expect the caller to hold it already.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.VisualStyles;
using C1.Win.C1FlexGrid;
using C1.Win.C1Tile;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using IconEnum = PRIRONOR.Shared.MTSymbolImageCode;
using IconDictEnum = PRIRONOR.RScriptBase.LocateReserve.HTBIcons;
using ImageClickType = PRIRONOR.MTCellImage.ImageClickType;

namespace PRIRONOR
{
	public class MTCellImage
	{
		#region Enum
		/// <summary>
		/// Each kind except None maps to array slot value minus one, so LAST sets the array length:
		/// one slot per clickable kind, and None has no slot.
		/// </summary>
		public enum ImageClickType
		{
			None = 0,
			News,
			Alert,
			UPC,
			FSI,
			Delayed,
			Halted,
			Locate,
			LAST = Locate,
		}
		#endregion Enum

		#region Member
		/// <summary>
		/// Cached rendered image per kind; a null slot means that kind is not shown and takes no
		/// space in width, height, count or hit tests.
		/// </summary>
		private Image[] _images = new Image[(int)ImageClickType.LAST];
		/// <summary>
		/// Icon code each cached image was built from, kept so an unchanged code can skip a rebuild
		/// and so right-side images can be rebuilt later with other colours.
		/// </summary>
		private IconEnum[] _values = new IconEnum[(int)ImageClickType.LAST];
		private int _imageMargin = 2;
		/// <summary>
		/// Every read or write of _images and _values goes through this lock; Monitor locks are
		/// reentrant, so nested locking in the helpers does not deadlock.
		/// </summary>
		private object _imageLock = new object();
		#endregion Member

		#region Constructor
		public MTCellImage()
		{
		}
		#endregion Constructor
		#region Property
		public int ImageMargin { get { return _imageMargin; } set { _imageMargin = value; } }
		#endregion Property
		#region Methods
		/// <summary>
		/// Returns false for None or when the code equals the stored one, and then nothing is
		/// rebuilt; otherwise it stores the code and replaces the cached image, which may become
		/// null.
		/// </summary>
		public bool SetImageValue(ImageClickType imgType, IconEnum value, Color BackColor, Color ForeColor, int RowHeight = 17)
		{
			lock (_imageLock)
			{
				if (imgType == 0 || _values[(int)imgType - 1] == value) return false;
				_values[(int)imgType - 1] = value;
				_images[(int)imgType - 1] = GetValueImage(imgType, value, BackColor, ForeColor, RowHeight);
			}
			return true;
		}
		/// <summary>
		/// Builds the bitmap for one kind and icon code, or returns null when that code shows
		/// nothing; BackColor is accepted but no branch here reads it.
		/// </summary>
		public Image GetValueImage(ImageClickType imgType, IconEnum value, Color BackColor, Color ForeColor, int RowHeight = 17)
		{
			Image rvalue = null;
			switch (imgType)
			{
				// News always yields null, so a News image can only come in through the indexer or
				// ImageNews.
				case ImageClickType.News: break;	// can't do it here.
				case ImageClickType.Halted:
					if (value == IconEnum.H_None) return null;
					if (value == IconEnum.HS_SSR)
						return Properties.Resources.SSRI;
					return Properties.Resources.redstop;
				case ImageClickType.Locate:
					// Reads the same code as a set of flag bits, which the branches below test.
					IconDictEnum value2 = (IconDictEnum)value;	// IconEnum is a sbyte.. could get negative value
					if (value2 == IconDictEnum.None) return null;
					// With CanLocate set, NiceToReserve picks the green family, Locatable the
					// yellow one and neither the gray one; in each family CanBeBroken is checked
					// before CanInvert, and both only count while ShowImbalances is on.
					if ((value2 & IconDictEnum.CanLocate) != 0)
					{
						if ((value2 & IconDictEnum.NiceToReserve) != 0)
						{
							if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanBeBroken) != 0)
								return Properties.Resources.bgreenred1;
							if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanInvert) != 0)
								return Properties.Resources.bgreengreen1;
							return Properties.Resources.BGreen;
						}
						else
						{
							if ((value2 & IconDictEnum.Locatable) != 0)
							{
								if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanBeBroken) != 0)
									return Properties.Resources.ByellowRed1;
								if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanInvert) != 0)
									return Properties.Resources.Byellowgreen1;
								return Properties.Resources.Byellow;
							}
							if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanBeBroken) != 0)
								return Properties.Resources.BgrayRed1;
							if (MTSettings.ShowImbalances && (value2 & IconDictEnum.CanInvert) != 0)
								return Properties.Resources.BgrayGreen1;
							return Properties.Resources.BGray;
						}
					}
					else
					{
						// Without CanLocate, only the imbalance arrows can show, buy when
						// CanInvert is set and sell otherwise, and only while ShowImbalances is
						// on.
						if (MTSettings.ShowImbalances)
						{
							if ((value2 & IconDictEnum.CanInvert) != 0)
								return Properties.Resources.ImbalanceBuy;
							return Properties.Resources.ImbalanceSell;
						}
						return null;
					}

				case ImageClickType.Alert:
					switch (value)
					{
						case IconEnum.AC_AlertComp:
							rvalue = MTUtil.GetAlertIndicator(true);
							break;
						case IconEnum.AS_ParkedOrder:
							rvalue = MTUtil.GetAlertIndicator(false);
							break;
						default:
							rvalue = null;
							break;
					}
					break;
				case ImageClickType.UPC:
					// The icon code itself is cast to a char and drawn as a text glyph in the
					// foreground colour, sized to the row height.
					if (value == IconEnum.U_Recent)
						rvalue = MTUtil.GetTextImage((char)value, Color.Transparent, ForeColor, VerticalAlignment.Top, RowHeight);
					break;
				case ImageClickType.FSI:
					switch (value)
					{
						case IconEnum.H_None:
						case IconEnum.FI_PermSnapshot:
						case IconEnum.C_None:
							break;
						default:
							rvalue = MTUtil.GetTextImage((char)value, Color.Transparent, ForeColor, VerticalAlignment.Top, RowHeight);
							break;
					}
					break;
				case ImageClickType.Delayed:
					// Delayed is drawn as a letter at the bottom of the row, while UPC and FSI
					// glyphs are aligned to the top.
					if (value == IconEnum.DE_Delayed) rvalue = MTUtil.GetTextImage('D', Color.Transparent, ForeColor, VerticalAlignment.Bottom, RowHeight);
					break;
			}
			return rvalue;
		}
		/// <summary>
		/// Rebuilds cached right-side images with new colours and row height; left images (News,
		/// Alert) and empty slots stay as they are.
		/// </summary>
		public void ResetImages(Color BackColor, Color ForeColor, int RowHeight = 17)
		{
			lock (_imageLock)
			{
				for (int j = 0; j < (int)ImageClickType.LAST; j++)
				{
					if (_images[j] != null && !IsLeft((ImageClickType)(j + 1)))
					{	// reset right images only.
						_images[j] = GetValueImage((ImageClickType)(j + 1), _values[j], BackColor, ForeColor, RowHeight);
					}
				}
			}
		}
		#endregion Methods

		#region Properties
		public Image this[ImageClickType imgType]
		{
			get
			{
				lock (_imageLock)
				{
					// None has no slot, so reading it yields null and writing it is ignored.
					if (imgType == ImageClickType.None) return null;
					return _images[(int)imgType - 1];
				}
			}
			set
			{
				lock (_imageLock)
				{
					if (imgType == ImageClickType.None) return;
					_images[(int)imgType - 1] = value;
					// Clearing an image also resets its stored code, so a later SetImageValue with
					// the earlier code is not taken as unchanged.
					if (value == null) _values[(int)imgType - 1] = IconEnum.H_None;
				}
			}
		}
		public Image ImageNews { get { return this[ImageClickType.News]; } set { this[ImageClickType.News] = value; } }
		public Image ImageAlert { get { return this[ImageClickType.Alert]; } set { this[ImageClickType.Alert] = value; } }
		public Image ImageLocate { get { return this[ImageClickType.Locate]; } set { this[ImageClickType.Locate] = value; } }
		public Image ImageDelayed { get { return this[ImageClickType.Delayed]; } set { this[ImageClickType.Delayed] = value; } }
		public Image ImageFSI { get { return this[ImageClickType.FSI]; } set { this[ImageClickType.FSI] = value; } }
		public Image ImageUPC { get { return this[ImageClickType.UPC]; } set { this[ImageClickType.UPC] = value; } }

		/// <summary>
		/// Combined width of the left group, the same figure GetImageRectLeft uses for drawing and
		/// hit tests.
		/// </summary>
		public int WidthLeft
		{
			get
			{
				lock (_imageLock)
				{
					return GetWidthLeft();
				}
			}
		}

		public int WidthRight
		{
			get
			{
				lock (_imageLock)
				{
					return GetWidthRight();
				}
			}
		}

		public int HeightLeft
		{
			get
			{
				lock (_imageLock)
				{
					return GetHeight(true);
				}
			}
		}

		public int HeightRight
		{
			get
			{
				lock (_imageLock)
				{
					return GetHeight(false);
				}
			}
		}

		/// <summary>
		/// Number of images.
		/// </summary>
		public int Count
		{
			get
			{
				int count = 0;
				lock (_imageLock)
				{
					for (int j = 0; j < (int)ImageClickType.LAST; j++)
					{
						if (_images[j] != null) count++;
					}
				}
				return count;
			}
		}
		/// <summary>
		/// Number of images that are to the left.
		/// </summary>
		public int CountLeft
		{
			get
			{
				int count = 0;
				lock (_imageLock)
				{
					for (int j = 0; j < (int)ImageClickType.LAST; j++)
					{
						if (_images[j] != null && IsLeft((ImageClickType)(j + 1))) count++;
					}
				}
				return count;
			}
		}
		/// <summary>
		/// Number of images that are to the right.
		/// </summary>
		public int CountRight
		{
			get
			{
				int count = 0;
				lock (_imageLock)
				{
					for (int j = 0; j < (int)ImageClickType.LAST; j++)
					{
						if (_images[j] != null && !IsLeft((ImageClickType)(j + 1))) count++;
					}
				}
				return count;
			}
		}
		#endregion Properties

		#region DrawImage
		/// <summary>
		/// Picks images and rectangles while holding the lock, then draws after releasing it, so
		/// painting does not block other threads that update the icons.
		/// </summary>
		public void DrawImage(Graphics g, Rectangle cellRect, Color BackColor = default(Color), Color ForeColor = default(Color))
		{
			Image imgLeft = null, imgRight = null;
			Rectangle cellRectLeft = new Rectangle(), cellRectRight = new Rectangle();
			lock (_imageLock)
			{
				imgLeft = GetImageLeft();
				// With no BackColor given, the cached right images are used; otherwise right
				// images are rebuilt in the given colours at each cached image's height.
				if (BackColor == default(Color)) imgRight = GetImageRight();
				else imgRight = GetImageRight(BackColor, ForeColor);
				if (imgLeft == null && imgRight == null) return;
				if (imgLeft != null)
					cellRectLeft = GetImageRectLeft(cellRect);
				if (imgRight != null)
					cellRectRight = GetImageRectRight(cellRect);
			}
			if (imgLeft != null)
				g.DrawImageUnscaledAndClipped(imgLeft, cellRectLeft);
			if (imgRight != null)
				g.DrawImageUnscaledAndClipped(imgRight, cellRectRight);
		}
		#endregion DrawImage

		#region DrawTileImage
		/// <summary>
		/// Anchors the icons at the tile's top-right corner, inset by ImageMargin, and lays them
		/// out right to left: the left group first, and the right group either beside it or on a
		/// second row.
		/// </summary>
		public void DrawTileImage(Graphics g, Rectangle tileRect, int IconRows = 1)
		{
			Image imgRight = null, imgLeft = null;
			Rectangle imgrc2 = new Rectangle();
			Rectangle imgrcRight = new Rectangle();
			imgrc2.Y = tileRect.Y + ImageMargin;
			imgrc2.X = tileRect.X + tileRect.Width - ImageMargin;
			imgrcRight = imgrc2;     // right justify
			lock (_imageLock)
			{
				imgRight = GetImageRight();
				imgLeft = GetImageLeft();
				if (imgRight == null && imgLeft == null) return;
			}
			if (imgLeft != null)
			{
				imgrc2.Size = imgLeft.Size;
				imgrc2.X -= imgrc2.Width;
			}
			if (imgRight != null)
			{
				imgrcRight.Size = imgRight.Size;
				// With more than one row, the right group is right-justified under the left group;
				// with one row it sits left of the left group with a margin gap. Example: X 100,
				// width 200, margin 2 puts the anchor at 298; a 30-wide left group then starts at
				// 268, and a 20-wide right image at 268 - 20 - 2 = 246.
				if (IconRows > 1)
				{
					imgrcRight.X -= imgrcRight.Width;     // line it up with the bottom of the price line.
					if (imgLeft != null)
						imgrcRight.Y += imgLeft.Height + ImageMargin;
				}
				else
				{
					imgrcRight.X = imgrc2.X - imgrcRight.Width;
					if (imgLeft != null)
						imgrcRight.X -= ImageMargin;
				}
			}
			if (imgRight != null)
				g.DrawImageUnscaledAndClipped(imgRight, imgrcRight);
			if (imgLeft != null)
				g.DrawImageUnscaledAndClipped(imgLeft, imgrc2);
		}

		/// <summary>
		/// Returns the area one icon row takes, laid out as in DrawTileImage; with two rows, row 0
		/// holds only the left group and row 1 only the right group, placed below it. Hit tests use
		/// this rectangle's location as the starting point.
		/// </summary>
		private Rectangle _getTileImageRect(Rectangle tileRect, int rowNum, int numRows)
		{
			Image imgRight = GetImageRight();
			Image imgLeft = GetImageLeft();
			if (imgRight == null && imgLeft == null) return Rectangle.Empty;

			Rectangle imgrc = new Rectangle
			{
				Y = tileRect.Y + ImageMargin,
				X = tileRect.X + tileRect.Width - ImageMargin
			};
			if (imgLeft != null)
			{
				if (rowNum == 1 && numRows == 2 && imgRight != null)
				{
					//skip this part -- don't make room for the 'empty' right.
				}
				else
				{
					imgrc.Size = imgLeft.Size;
					imgrc.X -= imgrc.Width;
				}
			}
			if (imgRight != null)
			{
				if (rowNum == 0 && numRows == 2 && imgLeft != null)
				{
					//skip this part -- don't make room for the 'empty' left.
				}
				else
				{
					imgrc.Width += imgRight.Width;
					imgrc.Height = Math.Max(imgrc.Height, imgRight.Height);
					imgrc.X -= imgRight.Width;
					// In two-row layout the right group moves down past the left group; in one row
					// the margin gap between the groups is added to the left and to the width.
					if (numRows == 2 && imgLeft != null)
						imgrc.Y += imgLeft.Height + ImageMargin;
					else
					{
						imgrc.X -= ImageMargin;
						imgrc.Width += ImageMargin;
					}
				}
			}
			return imgrc;
		}
		#endregion DrawTileImage

		#region Internal_Stuff

		#region Image_Methods
		/// <summary>
		/// Combines the non-null left images in enum order, spaced by ImageMargin; callers treat a
		/// null result as nothing to draw.
		/// </summary>
		private Image GetImageLeft()
		{
			List<Image> imgList = new List<Image>();
			lock (_imageLock)
			{
				for (int j = 0; j < (int)ImageClickType.LAST; j++)
				{
					if (_images[j] != null && IsLeft((ImageClickType)(j + 1)))
					{
						imgList.Add(_images[j]);
					}
				}
				return WinAPI.ImageCombine(imgList, Color.Transparent, ImageMargin);
			}
		}
		private Image GetImageRight()
		{
			List<Image> imgList = new List<Image>();
			lock (_imageLock)
			{
				for (int j = 0; j < (int)ImageClickType.LAST; j++)
				{
					if (_images[j] != null && !IsLeft((ImageClickType)(j + 1)))
					{
						imgList.Add(_images[j]);
					}
				}
				return WinAPI.ImageCombine(imgList, Color.Transparent, ImageMargin);
			}
		}
		private Image GetImageRight(Color BackColor, Color ForeColor)
		{
			List<Image> imgList = new List<Image>();
			lock (_imageLock)
			{
				for (int j = 0; j < (int)ImageClickType.LAST; j++)
				{
					if (_images[j] != null && !IsLeft((ImageClickType)(j + 1)))
					{
						imgList.Add(GetValueImage((ImageClickType)(j + 1), _values[j], BackColor, ForeColor, _images[j].Height));
					}
				}
				return WinAPI.ImageCombine(imgList, Color.Transparent, ImageMargin);
			}
		}

		/// <summary>
		/// Caller must hold _imageLock. Sums widths with one margin between neighbours only, e.g.
		/// widths 12 and 10 with margin 2 give 24.
		/// </summary>
		private int GetWidthLeft()
		{
			int width = 0;
			for (int j = 0; j < (int)ImageClickType.LAST; j++)
			{
				if (_images[j] != null && IsLeft((ImageClickType)(j + 1)))
				{
					if (width > 0) width += ImageMargin;
					width += _images[j].Width;
				}
			}
			return width;
		}

		private int GetWidthRight()
		{
			int width = 0;
			for (int j = 0; j < (int)ImageClickType.LAST; j++)
			{
				if (_images[j] != null && !IsLeft((ImageClickType)(j + 1)))
				{
					if (width > 0) width += ImageMargin;
					width += _images[j].Width;
				}
			}
			return width;
		}

		/// <summary>
		/// Height of the tallest image on the chosen side, or 0 when that side is empty.
		/// </summary>
		private int GetHeight(bool Left)
		{
			int height = 0;
			for (int j = 0; j < (int)ImageClickType.LAST; j++)
			{
				if (_images[j] != null && Left == IsLeft((ImageClickType)(j + 1)))
				{
					height = Math.Max(height, _images[j].Height);
				}
			}
			return height;
		}

		/// <summary>
		/// Left group starts ImageMargin inside the cell's left edge and is centred vertically when
		/// the cell is taller, e.g. cell Y 40 and height 20 with images 12 high give Y 44 and
		/// height 12; a shorter cell keeps its own height.
		/// </summary>
		private Rectangle GetImageRectLeft(Rectangle cellRect)
		{
			Rectangle imgrc = cellRect;
			imgrc.X += ImageMargin;
			imgrc.Width = GetWidthLeft();

			int height = GetHeight(true);
			if (imgrc.Height > height)
			{
				imgrc.Y += (imgrc.Height - height) / 2;
				imgrc.Height = height;
			}
			return imgrc;
		}

		/// <summary>
		/// Right-justifies the right group, ImageMargin inside the cell's right edge, and centres
		/// it vertically the same way as the left group.
		/// </summary>
		private Rectangle GetImageRectRight(Rectangle cellRect)
		{
			Rectangle imgrc = cellRect;
			int width = GetWidthRight();
			imgrc.X = imgrc.X + imgrc.Width - width - ImageMargin;
			imgrc.Width = width;

			int height = GetHeight(false);
			if (imgrc.Height > height)
			{
				imgrc.Y += (imgrc.Height - height) / 2;
				imgrc.Height = height;
			}
			return imgrc;
		}
		#endregion Image_Methods

		#region Mouse
		public ImageClickType GetImageClickType(C1FlexGrid Grid, int X, int Y)
		{
			return GetImageClickType(Grid, new Point(X, Y));
		}
		/// <summary>
		/// Determines if the point intersects one of the small images.
		/// Makes the image a little wider so it's easier to drag to the left or right.
		/// </summary>
		/// <param name="location">coordinates of point to test</param>
		/// <returns>one of the clickable images that intersects the specified point -- None if none.</returns>
		public ImageClickType GetImageClickType(C1FlexGrid Grid, Point location)
		{
			ImageClickType imgType = ImageClickType.None;
			if (Grid == null) return imgType;
			lock (_imageLock)
			{
				int imageCount = this.Count;
				if (imageCount == 0) return imgType;
				HitTestInfo info = Grid.HitTest(location);
				if (info.Row >= 0 && info.Column >= 0)
				{
					Rectangle cellRect = Grid.GetCellRect(info.Row, info.Column);
					// Walks the images in enum order and moves each side's rectangle past the
					// previous image on that side plus the margin, the same order GetImageLeft and
					// GetImageRight combine them in.
					Rectangle imgrc, imgrcLeft = GetImageRectLeft(cellRect), imgrcRight = GetImageRectRight(cellRect);
					int ImageIndexLeft = -1, ImageIndexRight = -1;
					for (int j = 0; j < (int)ImageClickType.LAST; j++)
					{
						if (_images[j] == null) continue;
						if (IsLeft((ImageClickType)(j + 1)))
						{
							if (ImageIndexLeft >= 0) imgrcLeft.X += ImageMargin + _images[ImageIndexLeft].Width;
							imgrcLeft.Width = _images[j].Width;
							imgrc = imgrcLeft;
							ImageIndexLeft = j;
						}
						else
						{
							if (ImageIndexRight >= 0) imgrcRight.X += ImageMargin + _images[ImageIndexRight].Width;
							imgrcRight.Width = _images[j].Width;
							imgrc = imgrcRight;
							ImageIndexRight = j;
						}
						// Widening by one pixel on each side splits the margin gap between
						// neighbours, so a point in the gap still hits an image; the first
						// rectangle containing the point wins.
						if (ImageMargin >= 2) imgrc.Inflate(1, 0);
						if (imgrc.Contains(location))
						{
							imgType = (ImageClickType)(j + 1);
							break;
						}
					}
				}
			}
			return imgType;
		}

		/// <summary>
		/// Caller must hold _imageLock. Row 0 of the loop tests right images and row 1 tests left
		/// images; with one icon row both loop rows run and ImageIndex carries over, so X keeps
		/// moving along one line, right group first. With two icon rows, IconRowNum 0 runs only the
		/// left images and IconRowNum 1 only the right ones, matching _getTileImageRect.
		/// </summary>
		public ImageClickType _getImageClickType(Tile tile, Point location, int IconRowNum, int IconNumRows)
		{
			ImageClickType imgType = ImageClickType.None;
			int imageCount = this.Count;
			if (imageCount == 0) return imgType;
			Rectangle tileRect = tile.GetTileRect();
			Rectangle tileRectL = _getTileImageRect(tileRect, IconRowNum, IconNumRows);
			Rectangle imgrc = Rectangle.Empty;
			Point ptImg = tileRectL.Location;
			int ImageIndex = -1;
			// Example: IconNumRows 2 and IconRowNum 0 give start 1 and end 2, so only left images
			// are tested; IconRowNum 1 gives start 0 and end 1, so only right images are tested.
			int numRows = (IconNumRows == 1) ? 2 : ((IconRowNum == 0) ? 2 : 1);
			for (int row = (IconNumRows == 1 ? 0 : (IconRowNum == 0 ? 1 : 0)); row < numRows; row++)
			{
				for (int j = 0; j < (int)ImageClickType.LAST; j++)
				{
					if (_images[j] == null) continue;
					if ((row == 1) == IsLeft((ImageClickType)(j + 1)))
					{
						if (ImageIndex >= 0) ptImg.X += ImageMargin + _images[ImageIndex].Width;
						imgrc = new Rectangle(ptImg, _images[j].Size);
						ImageIndex = j;
						if (ImageMargin >= 2) imgrc.Inflate(1, 0);
						if (imgrc.Contains(location))
						{
							imgType = (ImageClickType)(j + 1);
							break;
						}
					}
				}
			}
			return imgType;
		}

		public ImageClickType GetImageClickType(Tile tile, Point location, int IconRows)
		{
			ImageClickType imgType = ImageClickType.None;
			if (tile == null) return imgType;
			lock (_imageLock)
			{
				// Two-row hit testing is used only when both groups have images; otherwise the
				// icons lie on one line, so the one-row layout is tested.
				if (IconRows == 1 || GetWidthLeft() == 0 || GetWidthRight() == 0)
					imgType = _getImageClickType(tile, location, 0, 1);
				else
				{
					if ((imgType = _getImageClickType(tile, location, 0, IconRows)) == ImageClickType.None)
						imgType = _getImageClickType(tile, location, 1, IconRows);
				}
			}
			return imgType;
		}
		#endregion Mouse

		/// <summary>
		/// News and Alert are the only left-group kinds; this split decides which group every
		/// per-side width, height, count, draw and hit test uses.
		/// </summary>
		private static bool IsLeft(ImageClickType imgType)
		{
			return (imgType == ImageClickType.News || imgType == ImageClickType.Alert) ? true : false;
		}
		#endregion Internal_Stuff
	}
}
