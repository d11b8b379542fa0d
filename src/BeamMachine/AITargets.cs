using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace BeamMachine
{
    public class Target
    {
        public enum OrientationEnum
        {
            Vertical,
            HorizontalLeft,
            HorizontalRight
        }

        public TargetTile TargetTile;
        public OrientationEnum Orientation;

        public Target()
        {

        }
    }

    /// <summary>
    /// Tile used on GridAI represents a point on the grid
    /// </summary>
    public class GridTile
    {
        /// <summary>
        /// What we have occupying this tile
        /// </summary>
        private Object _obj;

        /// <summary>
        /// Position on the grid: not world space
        /// </summary>
        private Vector2 _gridPosition;

        /// <summary>
        /// Position on the grid: not world space
        /// </summary>
        public Vector2 GridPosition
        {
            get { return _gridPosition; }
            set { _gridPosition = value; }
        }

        /// <summary>
        /// Gets or sets the object occupying this tile
        /// </summary>
        public Object Object
        {
            get { return _obj; }
            set { _obj = value; }
        }

        /// <summary>
        /// World position is the grid's position plus the tile's offset from the grid centre.
        /// </summary>
        public Vector2 GetWorldPosition(Grid grid)
        {
            return GetWorldPosition(grid.Position, grid.MapSize, grid.TileSize);
        }
        
        public Vector2 GetWorldPosition(Vector2 gridPos, Vector2 gridSize, Vector2 tileSize)
        {
            // Find tile
            Vector2 tileLocalPos = this.GetTileLocalPosition(gridSize, tileSize);

            return tileLocalPos + gridPos; // return world position
        }

        /// <summary>
        /// Offset from the grid centre to the tile centre. Example: with 6 columns of width 40,
        /// column 0 gives 0 + 20 - 120 = -100.
        /// </summary>
        public Vector2 GetTileLocalPosition(Vector2 mapSize, Vector2 tileSize)
        {
            return new Vector2((_gridPosition.X) * tileSize.X + tileSize.X / 2 - mapSize.X * tileSize.X / 2, 
                _gridPosition.Y * tileSize.Y + tileSize.Y / 2 - mapSize.Y * tileSize.Y / 2); // return world position
        }

        public Vector2 GetTileLocalPosition(Grid grid)
        {
            return GetTileLocalPosition(grid.MapSize, grid.TileSize);
        }
    }

    /// <summary>
    /// A candidate landing tile, together with the ball counts per colour next to it.
    /// </summary>
    public class TargetTile : GridTile
    {
        public struct BallTargetData
        {
            public BallType BallType;
            public int BallCount;
        }

        private List<BallTargetData> _adjacentData;
        public List<BallTargetData> AdjacentBallTargetData
        {
            get { return _adjacentData; }
        }

        // targeting two spaces, so allow to set if this is the other space
        public bool IsSecondInCol;

        public bool IsSecondaryTarget;

        // connection groups already counted in the adjacent data
        public List<ConnectionGroup> CountedGroups = new List<ConnectionGroup>();

        public TargetTile()
        {
            _adjacentData = new List<BallTargetData>();
        }
    }

    public class PredictionConnectionGroup
    {
        public List<GridTile> Tiles;
    }
}
