using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using C1.Win.C1List;
using C1.Win.C1Themes;
using C1.Win.C1Tile;
using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace C1.Win.C1Tile
{
    public static class C1TileExtensions
    {

        #region Tile

        // Returns a Screen Point of given tile.
        // Tiles are generally specified in Client coordinates.
        // Empty PT will be returned on any fault.


        public static Point GetTileLocation(this Tile tile)
        {
            // A tile whose control is not on a form gives Point.Empty.
            Form form = tile.TileControl.FindForm();
            if (form == null)
                return Point.Empty;

            // not including any manual padding/offset here
            Point ptTile = new Point(tile.X + tile.TileControl.SurfacePadding.Left, tile.Y + tile.TileControl.SurfacePadding.Top + tile.TileControl.Padding.Top);

            // tile tab scroll offset, similar to C1TileControlExtensions.GetTileOffsetRect
            switch (tile.TileControl.Orientation)
            {
                // The scroll offset is added along the layout axis only.
                case LayoutOrientation.Horizontal:
                    ptTile.X += tile.TileControl.ScrollOffset;
                    break;
                case LayoutOrientation.Vertical:
                    ptTile.Y += tile.TileControl.ScrollOffset;
                    break;
            }

            // need grid coord for tile group relative to tile control
            for (int i = 0; i < tile.Group.Index; i++)
            {
                // current orientation size less its spacing on both sides (group spacing = tile spacing)          
                switch (tile.TileControl.Orientation)
                {
                    // Adds the full width or height of every group before this tile's group; group
                    // spacing is not added separately.
                    case LayoutOrientation.Horizontal: ptTile.X += tile.TileControl.Groups[i].Width; break;
                    case LayoutOrientation.Vertical: ptTile.Y += tile.TileControl.Groups[i].Height; break;
                }
            }

            // translate tile control client coordinates to screen, then from there directly to the form's client
            ptTile = form.PointToClient(tile.TileControl.PointToScreen(ptTile));
            // The result is relative to the form's client area, not the screen.
            return ptTile;
        }

        public static Size GetTileSize(this Tile tile)
        {
            return new Size(tile.Width, tile.Height);
        }

        // alternate Tile size calc in pixels
        // this function may not be necessary since Measure() does provide dynamic size calc, taking into account borders,
        // surface and group padding, etx.
        //

        public static Size GetTileSizeCalc(this Tile tile)
        {
            C1TileControl tc = tile.TileControl;
            if (tc == null)
                return Size.Empty;

            // Example: a tile 2 cells wide with CellWidth 100 and CellSpacing 10 gives 2*100 +
            // 1*10 = 210.
            Size size = new Size(
                tile.HorizontalSize * tc.CellWidth + (tile.HorizontalSize - 1) * tc.CellSpacing,
                tile.VerticalSize * tc.CellHeight + (tile.VerticalSize - 1) * tc.CellSpacing
                );

            return size;
        }

        public static Rectangle GetTileRect(this Tile tile)
        {
            if (tile == null)
                return Rectangle.Empty;

            // Uses the tile's own Width and Height, not the computed cell size.
            Rectangle rect = new Rectangle(tile.GetTileLocation(), tile.GetTileSize());
            return rect;
        }

        public static Tile GetTileFromLocation(this C1TileControl tileControl, Point screenLocation)
        {
            // convert to tilecontrol client coordinates : This method of Control class will eventaully work with positioned forms
            Point control_pt = tileControl.PointToClient(screenLocation);

            // first get the client rect - otherwise we have to use the entire form's estate
            Rectangle clientRect = new Rectangle(
                tileControl.SurfacePadding.Left, tileControl.SurfacePadding.Top,
                tileControl.Width - (tileControl.SurfacePadding.Left + tileControl.SurfacePadding.Right),
                tileControl.Height - (tileControl.SurfacePadding.Top + tileControl.SurfacePadding.Bottom)
                );

            // subtract scroll offset depending on orientation from the rect
            switch (tileControl.Orientation)
            {
                // The clipping rect moves by the scroll offset and shrinks by the same amount, so
                // the right or bottom edge stays fixed.
                case LayoutOrientation.Horizontal:
                    clientRect.X += tileControl.ScrollOffset;
                    clientRect.Width -= tileControl.ScrollOffset;
                    break;

                case LayoutOrientation.Vertical:
                    clientRect.Y += tileControl.ScrollOffset;
                    clientRect.Height -= tileControl.ScrollOffset;
                    break;
            }

            // now check the bounds quickly
            if (!(control_pt.X >= clientRect.X && control_pt.X <= clientRect.Right && control_pt.Y >= clientRect.Y && control_pt.Y <= clientRect.Bottom))
                return null;

            // subtract group size from rect until we have the group containing our point in client coordinates 
            int g = 0;
            switch (tileControl.Orientation)
            {
                case LayoutOrientation.Horizontal:
                    for (g = 0; g < tileControl.Groups.Count; g++)
                    {
                        // A point exactly on a group's far edge belongs to that group, because the
                        // test is strict greater-than.
                        if (control_pt.X > (clientRect.X + tileControl.Groups[g].Width))
                        {
                            clientRect.X += tileControl.Groups[g].Width;
                            clientRect.Width -= tileControl.Groups[g].Width;
                        }
                        else
                        {
                            // Once the containing group is found, the rect is narrowed to that
                            // group so tile offsets are measured from its origin.
                            clientRect.Width = tileControl.Groups[g].Width;
                            break;
                        }
                    }
                    break;

                case LayoutOrientation.Vertical:
                    for (g = 0; g < tileControl.Groups.Count; g++)
                    {
                        if (control_pt.Y > (clientRect.Y + tileControl.Groups[g].Height))
                        {
                            clientRect.Y += tileControl.Groups[g].Height;
                            clientRect.Height -= tileControl.Groups[g].Height;
                        }
                        else
                        {
                            clientRect.Height = tileControl.Groups[g].Height;
                            break;
                        }
                    }
                    break;
            }

            // now this will only happen if we were out of our head and didn't check the point bounds above at all
            if (g >= tileControl.Groups.Count)
                return null;

            // Our Point now within this group : check if it is within each tile size
            for (int t = 0; t < tileControl.Groups[g].Tiles.Count; t++)
            {
                Rectangle tileRect = new Rectangle(
                    clientRect.Left + tileControl.Groups[g].Tiles[t].X,
                    clientRect.Top + tileControl.Groups[g].Tiles[t].Y,
                    tileControl.Groups[g].Tiles[t].Width, tileControl.Groups[g].Tiles[t].Height
                    );

                // Hidden tiles are not hit, and the first visible tile containing the point wins.
                if (tileRect.Contains(control_pt) && tileControl.Groups[g].Tiles[t].Visible)
                {
                    return tileControl.Groups[g].Tiles[t];
                }
            }



            return null;
        }
        #endregion Tile
    }
}
