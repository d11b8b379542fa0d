#region Using Statements


using Microsoft.Xna.Framework;

using WeltaLia;

using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;

#endregion


namespace BeamMachine
{
    /// <summary>
    /// A record of all the tiles in our Grid
    /// </summary>
    public class Grid
    {
        #region Declarations

        private Vector2 _position;      // Position of the grid
        private Vector2 _tileSize;      // Size of the tiles
        private Vector2 _mapSize;       // Number of tiles in the grid

        private GridTile[] _gridTiles;


        #endregion

        #region Properties

        /// <summary>
        /// Get and set the map size
        /// </summary>
        public Vector2 MapSize
        {
            get { return _mapSize; }
            set { _mapSize = value; }
        }

        /// <summary>
        /// Get and set the tile size
        /// </summary>
        public Vector2 TileSize
        {
            get { return _tileSize; }
            set { _tileSize = value; }
        }

        /// <summary>
        /// Get and set the position;
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Get the grid tile array
        /// </summary>
        public GridTile[] GridTiles
        {
            get { return _gridTiles; }
        }

        #endregion



        #region Methods

        /// <summary>
        /// Generates all the tiles in the grid based on the size of the grid
        /// </summary>
        public void CreateGridTiles()
        {
            // Tiles are stored row by row, so tile (i, j) sits at index i + j * MapSize.X; a 4x3
            // map gives 12 tiles and (1, 2) lands at index 9.
            int size = (int)(_mapSize.X * _mapSize.Y);
            _gridTiles = new GridTile[size];
            int index = 0;
            for(int j=0; j<_mapSize.Y;j++)
            {
                for(int i=0; i<_mapSize.X;i++, index++)
                {
                    _gridTiles[index] = new GridTile();
                    _gridTiles[index].GridPosition = new Vector2(i,j);
                }
            }
        }

        public GridTile PickTile(Vector2 worldPos)
        {
            // Position is the centre of the grid, so half the map size is added to shift into tile
            // units from the top-left corner; with Position at 0, tile size 32 and an 8 wide map,
            // world X 40 gives 40/32 + 4 = 5.25, which is column 5.
            float x = (worldPos.X - _position.X) / _tileSize.X + _mapSize.X * 0.5f;
            float y = (worldPos.Y - _position.Y) / _tileSize.Y + _mapSize.Y * 0.5f;
            // Clamping means a point off the grid still picks the nearest edge tile, so callers
            // that need an exact hit must check IsPositionOnGrid first.
            x = MathHelper.Clamp(x, 0, _mapSize.X - 1);
            y = MathHelper.Clamp(y, 0, _mapSize.Y - 1);
            return GetTileByGridCoords((int)x, (int)y);
        }


        public bool IsPositionOnGrid(Vector2 worldPos)
        {
            float x = (worldPos.X - _position.X) / _tileSize.X + _mapSize.X * 0.5f;
            float y = (worldPos.Y - _position.Y) / _tileSize.Y + _mapSize.Y * 0.5f;
            // The upper bounds are inclusive, so a point exactly on the far edge counts as on the
            // grid even though PickTile clamps it to the last tile.
            if (x < 0 || x > _mapSize.X || y < 0 || y > _mapSize.Y) return false;
            return true;
        }

        public GridTile GetTileByGridCoords(int x, int y)
        {
            int maxX = (int)_mapSize.X;
            // Only the flat index is bounds checked, so an x past the row width wraps onto the
            // next row instead of failing.
            int id = x + y * maxX;
            // Returns null past the end of the array; a negative id from negative coordinates is
            // not caught here.
            if (id < _gridTiles.Length) return _gridTiles[id];
            return null;
        }

        public bool SetTileByGridCoords(int x, int y, GridTile tile)
        {
            int id = x + y * (int)_mapSize.X;
            // Lets tiles be set before CreateGridTiles has run, sizing the array from the current
            // MapSize.
            if (_gridTiles == null) _gridTiles = new GridTile[(int)_mapSize.X * (int)_mapSize.Y];
            if (id >= _gridTiles.Length) return false;
            
            GridTile prevTile = _gridTiles[id];
            // Setting the same tile again is treated as success and leaves its GridPosition
            // untouched.
            if (tile == prevTile) return true;
            // A null tile clears the slot; otherwise the tile takes on these coordinates so it
            // stays in step with its index.
            if (tile != null) tile.GridPosition = new Vector2(x,y);
            
            _gridTiles[id] = tile;
            
            return true;
        }

        #endregion
    }
}
