using System;
using System.Windows.Forms;
using C1.Win.C1Tile;
using PRIRONOR.Shared;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Lets a window see a key before (or after) a grid or tile control handles it. The result
    /// tells whether the key was handled; existingResult is the control's own result.
    /// </summary>
    public delegate bool CustProcessCmdKeyHandler(ref Message msg, Keys keyData, bool existingResult);
}

namespace PRIRONOR
{
    /// <summary>
    /// The tile that the user moved to another place.
    /// </summary>
    public class MTTileMoveEventArgs : EventArgs
    {
        public MTTileMoveEventArgs(Tile tile, Group oldGroup, int oldIndex)
        {
            Tile = tile;
            OldGroup = oldGroup;
            OldIndex = oldIndex;
        }

        public Tile Tile { get; private set; }
        public Group OldGroup { get; private set; }
        public int OldIndex { get; private set; }
    }
}

namespace PRIRONOR.RegWin
{
    /// <summary>
    /// A tile control that passes keys to CustProcessCmdKey and raises TileMoved when a drag
    /// leaves a tile at another index or in another group.
    /// </summary>
    public class MTTileControl : C1TileControl
    {
        public CustProcessCmdKeyHandler CustProcessCmdKey;

        public event EventHandler<MTTileMoveEventArgs> TileMoved;
        protected virtual void OnTileMoved(MTTileMoveEventArgs e)
        {
            TileMoved?.Invoke(this, e);
        }

        private Tile _downTile = null;
        private Group _downGroup = null;
        private int _downIndex = -1;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _downTile = this.GetTileFromLocation(PointToScreen(e.Location));
            _downGroup = _downTile?.Group;
            _downIndex = _downTile?.Index ?? -1;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Tile tile = _downTile;
            _downTile = null;
            if (tile == null || !AllowRearranging) return;
            if (tile.Group != _downGroup || tile.Index != _downIndex)
                OnTileMoved(new MTTileMoveEventArgs(tile, _downGroup, _downIndex));
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool ret = base.ProcessCmdKey(ref msg, keyData);
            if (CustProcessCmdKey != null)
                ret |= CustProcessCmdKey(ref msg, keyData, ret);
            return ret;
        }
    }
}
