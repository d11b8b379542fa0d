/*
 * Finds same-coloured neighbouring balls, groups them, and clears groups of four or more, driving
 * the board's state machine. CheckConnections empties the board's TilesToCheck queue. For each
 * tile it compares the ball with its four neighbours and adds each matching pair to the board's
 * shared ConnectionGroups. It then sets the state to DeleteConnections or UpdateScore.
 * DeleteConnections removes the completed groups and any gray balls next to them. It then scans
 * the affected columns and turns the balls left hanging above gaps into FallGroups, which moves
 * the board to BallsFall.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace BeamMachine
{
    /// <summary>
    /// This class is used internally by the BoardComponent to help determine which balls are connected and to handle deleting those balls if they are connected.
    /// Saves the BoardComponent from handling this additional logic and allows it to be used by the cpu player.
    /// </summary>
    public class BoardConnectionChecker
    {
        /// <summary>
        /// A group counts as complete once its NumBalls reaches this value; anything above it is
        /// passed to scoring as extra balls.
        /// </summary>
        private const int MIN_BALLS_FOR_COMPLETE_CONNECTION = 4;

        /// <summary>
        /// The board whose grid, TilesToCheck, ConnectionGroups, FallGroups and CurrentState this
        /// class reads and changes; the checker keeps no state of its own.
        /// </summary>
        private BoardComponent _owner;

        #region Public Methods
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="board">BoardComponent</param>
        public BoardConnectionChecker(BoardComponent board)
        {
            // The board is shared, not copied, so every change made here shows up in the board at
            // once.
            _owner = board;
        }
        #endregion

        #region Checking Methods
        /// <summary>
        /// Processes the queue front to back and removes each entry only after its four direction
        /// checks have run. Gray balls are dequeued without being checked, so they never start a
        /// connection. The final state is set only when the board is not waiting for a win and not
        /// in GameOver, so those states are left alone. The state also stays Busy until the next
        /// state is chosen.
        /// </summary>
        public void CheckConnections()
        {
            _owner.CurrentState = BoardComponent.BoardState.Busy;
            while (_owner.TilesToCheck.Count > 0)
            {
                // Every queued tile must hold a BallComponent, because centerBall is used without
                // a null check.
                GridTile tile = _owner.TilesToCheck[0];
                BallComponent centerBall = tile.Object as BallComponent; 
                if (centerBall.Type != BallType.Gray)
                {
                    
                    _CheckDown(tile);

                    _CheckLeft(tile);

                    _CheckRight(tile);

                    _CheckUp(tile);
                }
                _owner.TilesToCheck.RemoveAt(0);
            }
            // If no group has reached four balls, control goes straight to UpdateScore and nothing
            // is deleted.
            if(!_owner.WaitingForWin && _owner.CurrentState != BoardComponent.BoardState.GameOver)
            {
                if (_CheckForCompletedConnectionGroup())
                {
                    _owner.CurrentState = BoardComponent.BoardState.DeleteConnections;
                }
                else
                {
                    _owner.CurrentState = BoardComponent.BoardState.UpdateScore;
                }
            }            
        }
        #endregion

        #region Delete Connections Methods
        /// <summary>
        /// Called in the DeleteConnections state. It goes to BallsFall only when the removal left
        /// balls that must fall, and otherwise goes to UpdateScore.
        /// </summary>
        public void DeleteConnections()
        {            
            if(_DeleteCompletedConnectionGroup())
            {
                _owner.CurrentState = BoardComponent.BoardState.BallsFall;
            }
            else
            {
                _owner.CurrentState = BoardComponent.BoardState.UpdateScore;
            }            
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Grid Y grows downward, so the tile below is Y + 1, and the last row (MapSize.Y - 1) has
        /// nothing below it. Clearing the neighbour's CheckUp stops the same pair from being tested
        /// again when that neighbour is dequeued. Clearing CheckDown even at the edge or beside an
        /// empty tile marks this direction as finished for this ball.
        /// </summary>
        protected void _CheckDown(GridTile tile)
        {
            BallComponent ball = tile.Object as BallComponent;
            if (ball.CheckDown)
            {
                if (tile.GridPosition.Y < _owner.Grid.MapSize.Y - 1)
                {
                    GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X, (int)tile.GridPosition.Y + 1);
                    BallComponent otherBall = otherTile.Object as BallComponent;
                    if (otherBall != null)
                    {
                        if (ball.Type == otherBall.Type)
                        {
                            _CheckExistingConnectionGroups(tile, otherTile, Direction.Down);
                        }
                        // This is cleared whether or not the colours matched, so every pair of
                        // adjacent balls is compared at most once.
                        otherBall.CheckUp = false;
                    }
                }
                ball.CheckDown = false;
            }
        }

        /// <summary>
        /// Mirrors _CheckDown for the column to the left (X - 1). Column 0 has no left neighbour,
        /// and the neighbour's CheckRight is cleared so the pair is compared only once.
        /// </summary>
        protected void _CheckLeft(GridTile tile)
        {
            BallComponent ball = tile.Object as BallComponent;
            if (ball.CheckLeft)
            {
                if (tile.GridPosition.X > 0)
                {
                    GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X - 1, (int)tile.GridPosition.Y);
                    BallComponent otherBall = otherTile.Object as BallComponent;
                    if (otherBall != null)
                    {
                        if (ball.Type == otherBall.Type)
                        {
                            _CheckExistingConnectionGroups(tile, otherTile, Direction.Left);
                        }
                        otherBall.CheckRight = false;
                    }
                }
                ball.CheckLeft = false;
            }
        }

        /// <summary>
        /// Mirrors _CheckDown for the column to the right (X + 1). The last column, MapSize.X - 1,
        /// is skipped, and the neighbour's CheckLeft is cleared.
        /// </summary>
        protected void _CheckRight(GridTile tile)
        {
            BallComponent ball = tile.Object as BallComponent;
            if (ball.CheckRight)
            {
                if (tile.GridPosition.X < _owner.Grid.MapSize.X - 1)
                {
                    GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X + 1, (int)tile.GridPosition.Y);
                    BallComponent otherBall = otherTile.Object as BallComponent;
                    if (otherBall != null)
                    {
                        if (ball.Type == otherBall.Type)
                        {
                            _CheckExistingConnectionGroups(tile, otherTile, Direction.Right);
                        }
                        otherBall.CheckLeft = false;
                    }
                }
                ball.CheckRight = false;
            }
        }

        /// <summary>
        /// Mirrors _CheckDown for the row above (Y - 1). Row 0 has nothing above it, and the
        /// neighbour's CheckDown is cleared.
        /// </summary>
        protected void _CheckUp(GridTile tile)
        {
            BallComponent ball = tile.Object as BallComponent;
            if (ball.CheckUp)
            {
                if (tile.GridPosition.Y > 0)
                {
                    GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X, (int)tile.GridPosition.Y - 1);
                    BallComponent otherBall = otherTile.Object as BallComponent;
                    if (otherBall != null)
                    {
                        if (ball.Type == otherBall.Type)
                        {
                            _CheckExistingConnectionGroups(tile, otherTile, Direction.Up);
                        }
                        otherBall.CheckDown = false;
                    }
                }
                ball.CheckUp = false;
            }
        }

        /// <summary>
        /// Deletes every gray ball in the four tiles around the given tile, both from the scene and
        /// from the grid. It returns the column of each one deleted, so the caller can look for
        /// falls there. The same column can appear twice. For example, a tile at (3,5) with gray
        /// balls above and below returns [3, 3]. The caller removes such duplicates.
        /// </summary>
        protected List<int> _CheckForAdjacentGrayBalls(GridTile tile)
        {
            List<int> ret = new List<int>();
            if (tile.GridPosition.Y > 0)
            {
                GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X, (int)tile.GridPosition.Y - 1);
                BallComponent otherBall = otherTile.Object as BallComponent;
                if (otherBall != null && otherBall.Type == BallType.Gray)
                {
                    ret.Add((int)otherTile.GridPosition.X);
                    _owner.DeleteBallFromScene(true, true, true, otherBall);
                    otherTile.Object = null;
                }
            }
            if (tile.GridPosition.X < _owner.Grid.MapSize.X - 1)
            {
                GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X + 1, (int)tile.GridPosition.Y);
                BallComponent otherBall = otherTile.Object as BallComponent;
                if (otherBall != null && otherBall.Type == BallType.Gray)
                {
                    ret.Add((int)otherTile.GridPosition.X);
                    _owner.DeleteBallFromScene(true, true, true, otherBall);
                    otherTile.Object = null;
                }
            }
            if (tile.GridPosition.X > 0)
            {
                GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X - 1, (int)tile.GridPosition.Y);
                BallComponent otherBall = otherTile.Object as BallComponent;
                if (otherBall != null && otherBall.Type == BallType.Gray)
                {
                    ret.Add((int)otherTile.GridPosition.X);
                    _owner.DeleteBallFromScene(true, true, true, otherBall);
                    otherTile.Object = null;
                }
            }
            if (tile.GridPosition.Y < _owner.Grid.MapSize.Y - 1)
            {
                GridTile otherTile = _owner.Grid.GetTileByGridCoords((int)tile.GridPosition.X, (int)tile.GridPosition.Y + 1);
                BallComponent otherBall = otherTile.Object as BallComponent;
                if (otherBall != null && otherBall.Type == BallType.Gray)
                {
                    ret.Add((int)otherTile.GridPosition.X);
                    _owner.DeleteBallFromScene(true, true, true, otherBall);
                    otherTile.Object = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks for groups that already hold either tile of the new matching pair. With none, it
        /// starts a new two-ball group. With one, it adds the pair unless that connection is
        /// already there. With two, it merges the groups and then adds the pair. If three or more
        /// groups match, nothing changes.
        /// </summary>
        protected void _CheckExistingConnectionGroups(GridTile tile, GridTile tile2, Direction dir)
        {
            List<int> groupIndices = new List<int>();
            
            // The indices are collected in ascending order, so groupIndices[0] < groupIndices[1].
            // _MergeConnectionGroups relies on this.
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                ConnectionGroup tempGroup = _owner.ConnectionGroups[i];
                if (tempGroup.Contains(tile) || tempGroup.Contains(tile2))
                {
                    groupIndices.Add(i);
                }
            }            
            switch (groupIndices.Count)
            {
                case (0):
                    {
                        // create new connection group, so add this new connection to it
                        ConnectionGroup newGroup = new ConnectionGroup();
                        Connection connection = new Connection(tile, tile2);
                        newGroup.Connections.Add(connection);
                        newGroup.NumBalls = 2;  // We know this is correct because GridTile only exists if it is not null.
                        _owner.ConnectionGroups.Add(newGroup);
                        break;
                    }
                case(1):
                    {
                        ConnectionGroup group = _owner.ConnectionGroups[groupIndices[0]];
                        if (!group.CheckForDuplicateConnections(tile, tile2))
                        {
                            // add this the group 
                            Connection connection = new Connection(tile, tile2);
                            // NumBalls is updated through the group's own method before the
                            // connection is added, so the group can decide whether either tile is
                            // new to it.
                            group.AttemptIncrementNumBalls(tile, tile2);
                            group.Connections.Add(connection);
                        }
                        break;
                    }
                case(2):
                    {
                        // Merge The two lists
                        int ci = _MergeConnectionGroups(groupIndices[0], groupIndices[1]);
                        Connection connection = new Connection(tile, tile2);
                        ConnectionGroup group = _owner.ConnectionGroups[ci];
                        if (!group.CheckForDuplicateConnections(tile, tile2))
                        {
                            group.Connections.Add(connection);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Folds the group at index2 into the group at index1 by moving its connections, adding its
        /// NumBalls and removing its light. It then drops index2 from the list. Because callers
        /// pass index2 &gt; index1, the removal does not shift index1, and the returned index is
        /// still valid.
        /// </summary>
        private int _MergeConnectionGroups(int index1, int index2)
        {
            // group 1 = group1 + group2
            _owner.ConnectionGroups[index1].Connections.AddRange(_owner.ConnectionGroups[index2].Connections);
            _owner.ConnectionGroups[index1].NumBalls += _owner.ConnectionGroups[index2].NumBalls;
            _owner.ConnectionGroups[index2].RemoveLightFromScene();

            // remove group 2
            _owner.ConnectionGroups.RemoveAt(index2);
            return index1;
        }

        /// <summary>
        /// Returns true as soon as any group holds at least MIN_BALLS_FOR_COMPLETE_CONNECTION
        /// balls; with no groups it returns false.
        /// </summary>
        private bool _CheckForCompletedConnectionGroup()
        {
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                ConnectionGroup group = _owner.ConnectionGroups[i];
                if (group.NumBalls >= MIN_BALLS_FOR_COMPLETE_CONNECTION)
                {
                    return true;    // finish loops as soon as you find an end group
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the removal leads to falling balls. If no group is complete, or
        /// nothing needs to fall, it returns false.
        /// </summary>
        private bool _DeleteCompletedConnectionGroup()
        {
            bool ret = false;            
            List<int> columnsToCheck = new List<int>();

            _owner.ScoreManager.ResetComboScore();  // We made it to the delete connections point, so we need to wipe
                                                    // out the previous points, beause we have new complete balls

            /*----------------------------------------- Start Section: treat connection groups that are >= 4 balls*/
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                // When a group is removed, i is decremented at the end so the next group, which
                // shifts into slot i, is not skipped.
                ConnectionGroup group = _owner.ConnectionGroups[i];
                if (group.NumBalls >= MIN_BALLS_FOR_COMPLETE_CONNECTION)    // if there are atleast 4 balls, delete connections
                {
                    SoundManager.Instance.PlaySound("inGameSG", "glassFall");    
                    // Only the balls beyond the minimum are passed on. For example, a six-ball
                    // group adds 6 - 4 = 2.
                    _owner.ScoreManager.AddCompletedGroupScoreToComboScore(group.NumBalls - MIN_BALLS_FOR_COMPLETE_CONNECTION);
                    group.RemoveLightFromScene();

                    for (int j = 0; j < group.Connections.Count; j++)
                    {
                        group.Connections[j].DeleteElectricitySprites();

                        if (group.Connections[j].Tiles[0].Object != null)
                        {
                            BallComponent bc1 = group.Connections[j].Tiles[0].Object as BallComponent;
                            // A ball is deleted only when its ConnectionDirections list is empty.
                            // A tile already set to null by an earlier connection in this group is
                            // skipped by the null check above.
                            if (bc1.ConnectionDirections.Count == 0)
                            {
                                _owner.DeleteBallFromScene(true, true, true, bc1);
                                // remove from grid
                                group.Connections[j].Tiles[0].Object = null;
                            }
                        }

                        if (group.Connections[j].Tiles[1].Object != null)
                        {
                            BallComponent bc2 = group.Connections[j].Tiles[1].Object as BallComponent;
                            if (bc2.ConnectionDirections.Count == 0)
                            {
                                _owner.DeleteBallFromScene(true, true, true, bc2);
                                // remove from grid
                                group.Connections[j].Tiles[1].Object = null;
                            }
                        }

                        // Both tiles of each connection, plus any gray neighbours just deleted,
                        // add their columns to the list. Each column is added only once.
                        for (int k = 0; k < 2; k++) // track grid positions whether they have a ball in them or not
                        {
                            int tileColumn = (int)group.Connections[j].Tiles[k].GridPosition.X;
                            List<int> tempGray = _CheckForAdjacentGrayBalls(group.Connections[j].Tiles[k]);
                            tempGray.Add(tileColumn);
                            for (int gi = 0; gi < tempGray.Count; gi++)
                            {
                                if (columnsToCheck.Count == 0 || !columnsToCheck.Contains(tempGray[gi]))
                                {
                                    columnsToCheck.Add(tempGray[gi]);
                                }
                            }
                        }
                    }
                    _owner.ConnectionGroups.RemoveAt(i);
                    i--;
                }
            }
            /*----------------------------------------- End Section: end of treating connection groups that are >= 4 balls*/

            /*---------------------- Start Section: Check for falls in board, after all connections have been removed*/
            if (columnsToCheck.Count > 0)
            {
                // The turn score is worked out only when something was actually removed.
                _owner.ScoreManager.CalculateTurnScore();
                ret = _CheckColumnsForFalls(columnsToCheck);
            }

            return ret;
        }

        /// <summary>
        /// Each entry in the list is a column index. The method scans each column
        /// from the bottom up, and every run of balls sitting above a gap becomes one fall group.
        /// </summary>
        private bool _CheckColumnsForFalls(List<int> columns)
        {
            // A fall group is started only after a gap has been seen lower in the same column. For
            // example, in an 8-row column with a ball at row 7, an empty row 6, balls at rows 5
            // and 4 and an empty row 3: row 6 sets makeFall, then rows 5 and 4 form one fall group
            // and are cleared from the grid.
            for (int i = 0; i < columns.Count; i++)
            {
                // this checks each column individually, will loop by x position
                bool makeFall = false;
                int column = columns[i];
                for (int j = _owner.GridSizeY - 1; j >= 0; j--)
                {                    
                    if (_owner.Grid.GetTileByGridCoords(column, j).Object == null)
                    {
                        makeFall = true;
                    }
                    else
                    {
                        if (makeFall)
                        {
                            makeFall = false;
                            // add all balls in the fall column to a new fall group until you reach a null space
                            FallGroup tempGroup = new FallGroup();
                            // start to append falling balls to fall group
                            while (j >= 0 && _owner.Grid.GetTileByGridCoords(column, j).Object != null)
                            {                                
                                GridTile tile = _owner.Grid.GetTileByGridCoords(column, j);
                                // get ball object
                                BallComponent ball = tile.Object as BallComponent;                                
                                ball.JustMoved = true;
                                tempGroup.Balls.Add(ball);
                                // The ball leaves the grid, so any connections through its tile
                                // are dropped before the tile is cleared.
                                _RemoveTileFromConnectionGroups(tile);
                                tile.Object = null;                                
                                j--;
                            }
                            // When the run stopped at a gap, makeFall stays set, so the next ball
                            // higher up in this column starts another fall group.
                            if (j != 0)
                            {
                                makeFall = true;
                            }
                            tempGroup.UpdateBottomBall();
                            _owner.FallGroups.Add(tempGroup);
                        }
                    }
                }
            }

            // if we added a fall , let the board know not to delete the connections
            if (_owner.FallGroups.Count > 0)
            {
                // This counts every group in the board's FallGroups list, not only the ones just
                // added.
                return true;
            }
            return false;            
        }

        /// <summary>
        /// Removes every connection that touches the tile and lowers the group's NumBalls by one
        /// for each. A group left with no connections has its light removed and is dropped from the
        /// list. The j-- and i-- steps keep the loops from skipping the entry that shifts into the
        /// freed slot.
        /// </summary>
        private void _RemoveTileFromConnectionGroups(GridTile tile)
        {
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                for (int j = 0; j < _owner.ConnectionGroups[i].Connections.Count; j++)
                {
                    // If this connection group contains the deleted tile, remove the connection
                    if (_owner.ConnectionGroups[i].Connections[j].Tiles[0] == tile || _owner.ConnectionGroups[i].Connections[j].Tiles[1] == tile)
                    {
                        _owner.ConnectionGroups[i].Connections[j].DeleteElectricitySprites();
                        _owner.ConnectionGroups[i].NumBalls -= 1;
                        _owner.ConnectionGroups[i].Connections.RemoveAt(j);
                        j--;
                    }
                }

                // cleanup any remaining groups that are empty
                if (_owner.ConnectionGroups[i].Connections.Count == 0)
                {
                    _owner.ConnectionGroups[i].RemoveLightFromScene();
                    _owner.ConnectionGroups.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// This function fixes a bug that would cause two balls who are facing each other to both be added to the tilesToCheck
        /// even so only one would form a connection.  This made it so when you paired two balls, then in the connection group array
        /// you could get two cases of that individual ball.
        /// </summary>
        /// <param name="tile">GridTile</param>
        /// <param name="dir">Direction of previous ball</param>
        private void _MarkOppositeDirectionChecked(GridTile tile, Direction dir)
        {
            // Clears the check flag that points back toward a neighbour found in direction dir.
            // For example, dir Up clears CheckDown.
            BallComponent ball = tile.Object as BallComponent;
            switch (dir)
            {
                case (Direction.Up):
                    {                        
                        ball.CheckDown = false;
                        break;
                    }
                case (Direction.Right):
                    {
                        ball.CheckLeft = false;
                        break;
                    }
                case (Direction.Down):
                    {
                        ball.CheckUp = false;
                        break;
                    }
                case (Direction.Left):
                    {                        
                        ball.CheckRight = false;
                        break;
                    }
            }
        }
        #endregion
    }
}
