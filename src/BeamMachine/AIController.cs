using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamMachine
{
    /// <summary>
    /// Computer-controlled player. Each round it scans the board once and picks a target tile and
    /// which ball of the pair to aim with. Every frame after that it steers the controlled fall
    /// group toward the target.
    /// </summary>
    public class AIController : Controller
    {
        public enum Goal
        {
            ClearBoard,
            BuildCombo
        }

        /// <summary>
        /// Candidate landing tiles from the latest scan. After selection, index 0 is the tile the
        /// pair is steered toward.
        /// </summary>
        private List<TargetTile> _targetTiles;
        public List<TargetTile> TargetTiles
        {
            get { return _targetTiles; }
        }

        /// <summary>
        /// Tiles whose neighbours are only colours that are not in the current pair. These are the
        /// fallback when no other candidate is left.
        /// </summary>
        private List<TargetTile> _removedTargetTiles;
        public List<TargetTile> RemovedTargetTiles
        {
            get { return _removedTargetTiles; }
        }

        /// <summary>
        /// The ball of the falling pair that should land on the target tile. A null value means no
        /// choice has been made this round, and SelectTarget relies on that.
        /// </summary>
        private BallComponent _targetBall;
        private BallComponent _nonTargetBall;

        private bool _isBoardScanned;

        private AIInformation _AIinfo;
        public string AIName
        {
            get { return _AIinfo.Name; }
        }

        /// <summary>
        /// This column index is one-based, and the grid lookups subtract 1 from it. Column 3 is the
        /// start column, which ResetController restores.
        /// </summary>
        private int _clawColumn = 3;

        private Grid _predictionGrid;
        private Target _currentTarget;
        private Target _nextTarget;
        private List<PredictionConnectionGroup> _predictionConnectionGroups;

        public AIController(BoardComponent owner, ControlledFallGroup ctrlFallGroup, float controlFallDistance, int AIIndex) 
            : base(owner, ctrlFallGroup, controlFallDistance)
        {
            // create list of target tiles
            _targetTiles = new List<TargetTile>();
            _removedTargetTiles = new List<TargetTile>();

            // reset controller states
            ResetController();

            // generate the AI player info
            _GenerateAIPlayer();

            // create the prediction grid
            _predictionGrid = new Grid();
            // 6 columns by 12 rows. This matches the fixed 12-row loops and the column 6 checks in
            // the claw logic.
            _predictionGrid.MapSize = new Vector2(6, 12);
            _predictionGrid.CreateGridTiles();

            _predictionConnectionGroups = new List<PredictionConnectionGroup>();
        }

        private void _GenerateAIPlayer()
        {
            _AIinfo = new AIInformation();
            // Only solo mode sets the name and difficulty here. Other modes set them through
            // UpdateAIPlayer.
            if (GameManager.Instance.GameType == GameManager.GameTypeEnum.QuickPlay)
            {
                _AIinfo.Name = "COM";
                _AIinfo.Difficulty = BeamMachineGame.Instance.Settings.Difficulty;
            }
        }

        public void UpdateAIPlayer(string name, Settings.DifficultyEnum difficulty)
        {
            _AIinfo.Name = name;
            _AIinfo.Difficulty = difficulty;

            // The HUD may not exist yet when this is called. Slot 2 is this player.
            if (GameManager.Instance.PlayScreen.HUD != null)
            {
                GameManager.Instance.PlayScreen.HUD.UpdatePlayerName(2, _AIinfo.Name);
                GameManager.Instance.PlayScreen.HUD.UpdateGamerPic(2);
            }
        }

        /// <summary>
        /// Per-frame order: steer the pair, scan once per round, then adjust the claw. Scan and
        /// selection run together, so _targetTiles is filled before MoveToTarget indexes it.
        /// </summary>
        public override void Update(float dt)
        {
            if (!GameManager.Instance.Paused && GameManager.Instance.IsGameStarted)
            {
                switch (_owner.CurrentState)
                {
                    case BoardComponent.BoardState.BallsControlFall:
                        MoveToTarget();
                        break;
                }

                // scan the board if we haven't already yet
                if (!_isBoardScanned)
                {
                    // ScanBoard sets _isBoardScanned, so the scan runs once per round until
                    // ResetBoardScan is called.
                    ScanBoard();

                    // select the target for this round
                    SelectTarget();
                }

                // This runs before _MoveClaw, so in the same frame the claw already heads for the
                // column chosen here.
                _MoveClawIfColumnBlocked();

                // move the claw
                _MoveClaw();
            }
        }

        /// <summary>
        /// Moves the claw at most one step per frame toward the centre of _clawColumn. It stops
        /// only when the X values match exactly.
        /// </summary>
        private void _MoveClaw()
        {
            if (!_owner.BallSpawnController.CanMoveClaw)
                return;

            // determine the current columnt he claw is hovering over
            Vector2 currSpawnPos = _owner.BallSpawnController.CurrentBallSpawnPosition;

            // Centre X of column 1, and each further column adds one tile width. Example: extent
            // 100 and tile width 40 give a column 3 centre of 100 + 20 + 80 = 200.
            float columnCentreX = (_owner.TopLeftBoardExtent.X + (_owner.Grid.TileSize.X / 2)); // left part of board
            columnCentreX = columnCentreX + (_owner.Grid.TileSize.X * (_clawColumn - 1));

            if (currSpawnPos.X > columnCentreX)
            {
                _MoveActiveClawLeft();
            }
            else if (currSpawnPos.X < columnCentreX)
            {
                _MoveActiveClawRight();
            }
        }

        public override void ResetController()
        {
            // The scan state is cleared first, so the next Update rescans and selects a new
            // target.
            ResetBoardScan();

            _clawColumn = 3;

            base.ResetController();
        }

        /// <summary>
        /// Easy and Medium use _ShallowScan, and other difficulties use _DeepScan. Both fill
        /// _targetTiles the same way. _DeepScan first copies the board into the prediction
        /// structures.
        /// </summary>
        public void ScanBoard()
        {
            _isBoardScanned = true;

            // determine what we should use
            if (GameManager.Instance.CurrentDifficulty == Settings.DifficultyEnum.Easy ||
                GameManager.Instance.CurrentDifficulty == Settings.DifficultyEnum.Medium)
            {
                _ShallowScan();
            }
            else
            {
                _DeepScan();
            }
        }

        /// <summary>
        /// Only Hard and Expert relocate the claw. A ball in row 0 (the top row) of the claw column
        /// counts as blocked.
        /// </summary>
        private void _MoveClawIfColumnBlocked()
        {
            if (GameManager.Instance.CurrentDifficulty == Settings.DifficultyEnum.Hard ||
                GameManager.Instance.CurrentDifficulty == Settings.DifficultyEnum.Expert)
            {
                if (_owner.Grid.GetTileByGridCoords(_clawColumn - 1, 0).Object != null)
                {
                    _DetermineNewClawPositionForBlock(_owner.BallSpawnController.ActiveClaw.MainBall.Type,
                        _owner.BallSpawnController.ActiveClaw.SecondaryBall.Type);
                }
            }
        }

        /// <summary>
        /// Colour-blind fallback. It picks the column with the most empty rows above its top ball,
        /// and keeps column 1 when no column qualifies.
        /// </summary>
        private void _DetermineNewClawPositionForBlock()
        {
            int colWithMostConsecutiveEmptySpace = 1;
            int mostConsecutiveEmptySpace = 0;
            int consecutiveCount = 0;
            for (int col = 1; col <= _owner.Grid.MapSize.X; ++col)
            {
                // skip the current claw column
                if (col == _clawColumn)
                {
                    // if the current claw column is at the far right, ignore and exit loop
                    if (col >= _owner.Grid.MapSize.X)
                    {
                        break;
                    }
                    else
                    {
                        // advance to the next column ignoring this one
                        col++;
                    }
                }

                // each column is counted on its own
                consecutiveCount = 0;

                // Row 0 is the top, so the index of the first occupied row equals the number of
                // empty tiles above it.
                for (int row = 0; row < 12; row++)
                {
                    if (_owner.Grid.GetTileByGridCoords(col - 1, row).Object != null)
                    {
                        // continue to next column if we found full depths
                        if (row > 0)
                        {
                            // add to our consecutive count
                            // we will also include the tile the ball is on along with the ball
                            consecutiveCount += (row);

                            // pick a column that has
                            // 1) Most amount of consecutive empty
                            // 2) Non-claw Column
                            if (consecutiveCount > mostConsecutiveEmptySpace && consecutiveCount > 1)
                            {
                                mostConsecutiveEmptySpace = consecutiveCount;
                                colWithMostConsecutiveEmptySpace = col;
                            }

                            break;
                        }
                        else
                        {
                            if (consecutiveCount > mostConsecutiveEmptySpace && consecutiveCount > 1)
                            {
                                mostConsecutiveEmptySpace = consecutiveCount;
                                colWithMostConsecutiveEmptySpace = col-1;
                                break;
                            }

                            consecutiveCount = 0;
                            break;
                        }
                    }
                    else
                    {
                        // A column with no ball at all adds 11, not 12.
                        if (row == 11)
                        {
                            consecutiveCount += row;
                        }
                    }
                }

            }

            _clawColumn = colWithMostConsecutiveEmptySpace;
        }

        /// <summary>
        /// Prefers a column whose top ball matches one of the two colours in the claw. The value -1
        /// means no column qualified, and the colour-blind version is then used instead.
        /// </summary>
        private void _DetermineNewClawPositionForBlock(BallType type1, BallType type2)
        {
            int colWithMostConsecutiveEmptySpace = -1;
            int mostConsecutiveEmptySpace = 0;
            bool foundBallInCol = false;
            int consecutiveCount = 0;
            for (int col = 1; col <= _owner.Grid.MapSize.X; ++col)
            {
                // skip the current claw column
                if (col == _clawColumn)
                {
                    // if the current claw column is at the far right, ignore and exit loop
                    if (col >= _owner.Grid.MapSize.X)
                    {
                        break;
                    }
                    else
                    {
                        // advance to the next column ignoring this one
                        col++;
                    }
                }

                // each column is counted on its own
                consecutiveCount = 0;
                foundBallInCol = false;

                for (int row = 0; row < 12; row++)
                {
                    if (_owner.Grid.GetTileByGridCoords(col - 1, row).Object != null)
                    {
                        // Only the topmost ball of a column is inspected, because every branch
                        // below breaks out of the row loop.
                        BallType type = (_owner.Grid.GetTileByGridCoords(col - 1, row).Object as BallComponent).Type;

                        if (type == type1 ||
                            type == type2)
                        {
                            foundBallInCol = true;
                        }

                        // continue to next column if we found full depths
                        if (row > 0)
                        {
                            // add to our consecutive count
                            // we will also include the tile the ball is on along with the ball
                            consecutiveCount += (row);

                            // pick a column that has
                            // 1) Most amount of consecutive empty
                            // 2) contains the same color ball that is matching the same color ball in the claw.
                            // 3) Non-claw column
                            if (consecutiveCount > mostConsecutiveEmptySpace && foundBallInCol && consecutiveCount > 1)
                            {
                                mostConsecutiveEmptySpace = consecutiveCount;
                                colWithMostConsecutiveEmptySpace = col;
                            }
                            break;
                        }
                        else
                        {
                            if (consecutiveCount > mostConsecutiveEmptySpace)
                            {
                                if (foundBallInCol && consecutiveCount > 1)
                                {
                                    mostConsecutiveEmptySpace = consecutiveCount;
                                    colWithMostConsecutiveEmptySpace = col-1;
                                    break;
                                }
                            }

                            consecutiveCount = 0;
                            foundBallInCol = false;
                            break;
                        }
                    }
                    else
                    {
                        if (row == 11)
                        {
                            consecutiveCount += row;
                        }
                    }
                }

            }

            // found the column
            if (colWithMostConsecutiveEmptySpace != -1)
            {
                _clawColumn = colWithMostConsecutiveEmptySpace;
                return;
            }

            _DetermineNewClawPositionForBlock();
        }

        /// <summary>
        /// Walks each column from the bottom row upward. The first empty tile is the landing spot,
        /// and the tile above it is added as the second-in-column target for a vertical drop.
        /// </summary>
        private void _ShallowScan()
        {
            for (int x = 0; x < _owner.Grid.MapSize.X; ++x)
            {
                for (int y = (int)_owner.Grid.MapSize.Y - 1; y >= 0; --y)
                {
                    GridTile gridTile = _owner.Grid.GetTileByGridCoords(x, y);

                    // if we found a tile that doesn't contain a ball,
                    // add it to our list of target tiles
                    if (gridTile.Object == null)
                    {
                        TargetTile targetTile = new TargetTile();
                        targetTile.GridPosition = gridTile.GridPosition;
                        targetTile.IsSecondInCol = false;

                        // check to see if the tile above or to the left/right have balls
                        // if they do, add it to our adjecent ball target list
                        // target data order: up, left, right
                        bool upResult = _CheckGridTileForBall(targetTile, x, y + 1);
                        bool leftResult = _CheckGridTileForBall(targetTile, x - 1, y);
                        bool rightResult = _CheckGridTileForBall(targetTile, x + 1, y);

                        // if we didn't find any and this is the first empty space for this
                        // row, make it a gray target
                        if (upResult == false &&
                            leftResult == false &&
                            rightResult == false)
                        {
                            TargetTile.BallTargetData data = new TargetTile.BallTargetData();
                            data.BallCount = 1;
                            data.BallType = BallType.Gray;
                            targetTile.AdjacentBallTargetData.Add(data);
                        }

                        // add it to our list!
                        _targetTiles.Add(targetTile);

                        // check to see if we can get a second target tile in this column
                        if (y != 0)
                        {
                            int secondRow = y - 1;
                            GridTile secondTile = _owner.Grid.GetTileByGridCoords(x, secondRow);

                            TargetTile targetTile2 = new TargetTile();
                            targetTile2.GridPosition = secondTile.GridPosition;
                            targetTile2.IsSecondInCol = true; // needs to be rotated for this one

                            _CheckGridTileForBall(targetTile2, x - 1, secondRow);
                            _CheckGridTileForBall(targetTile2, x + 1, secondRow);

                            // add it to our list!
                            _targetTiles.Add(targetTile2);
                        }

                        // reset so that we check for other targets in the column
                        y = 0;
                    }
                }
            }
        }

        private void _DeepScan()
        {
            _CopyBoardGrid();

            _CopyConnectionGroups();

            for (int x = 0; x < _owner.Grid.MapSize.X; ++x)
            {
                for (int y = (int)_owner.Grid.MapSize.Y - 1; y >= 0; --y)
                {
                    GridTile gridTile = _owner.Grid.GetTileByGridCoords(x, y);

                    // if we found a tile that doesn't contain a ball,
                    // add it to our list of target tiles
                    if (gridTile.Object == null)
                    {
                        TargetTile targetTile = new TargetTile();
                        targetTile.GridPosition = gridTile.GridPosition;
                        targetTile.IsSecondInCol = false;

                        // check to see if the tile above or to the left/right have balls
                        // if they do, add it to our adjecent ball target list
                        // target data order: up, left, right
                        bool upResult = _CheckGridTileForBall(targetTile, x, y + 1);
                        bool leftResult = _CheckGridTileForBall(targetTile, x - 1, y);
                        bool rightResult = _CheckGridTileForBall(targetTile, x + 1, y);

                        // if we didn't find any and this is the first empty space for this
                        // row, make it a gray target
                        if (upResult == false &&
                            leftResult == false &&
                            rightResult == false)
                        {
                            TargetTile.BallTargetData data = new TargetTile.BallTargetData();
                            data.BallCount = 1;
                            data.BallType = BallType.Gray;
                            targetTile.AdjacentBallTargetData.Add(data);
                        }

                        // add it to our list!
                        _targetTiles.Add(targetTile);

                        // check to see if we can get a second target tile in this column
                        if (y != 0)
                        {
                            int secondRow = y - 1;
                            GridTile secondTile = _owner.Grid.GetTileByGridCoords(x, secondRow);

                            TargetTile targetTile2 = new TargetTile();
                            targetTile2.GridPosition = secondTile.GridPosition;
                            targetTile2.IsSecondInCol = true; // needs to be rotated for this one

                            _CheckGridTileForBall(targetTile2, x - 1, secondRow);
                            _CheckGridTileForBall(targetTile2, x + 1, secondRow);

                            // add it to our list!
                            _targetTiles.Add(targetTile2);
                        }

                        // reset so that we check for other targets in the column
                        y = 0;
                    }
                }
            }
        }

        /// <summary>
        /// GridTile is a class, so this copies references and the prediction grid shares tile
        /// objects with the board. Both grids must have the same tile count.
        /// </summary>
        private void _CopyBoardGrid()
        {
            for (int i = 0; i < _owner.Grid.GridTiles.Length; i++)
            {
                _predictionGrid.GridTiles[i] = _owner.Grid.GridTiles[i];
            }
        }

        /// <summary>
        /// Each connection joins two tiles. The Contains checks keep every tile only once per
        /// group.
        /// </summary>
        private void _CopyConnectionGroups()
        {
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                PredictionConnectionGroup group = new PredictionConnectionGroup();
                group.Tiles = new List<GridTile>();

                for (int c = 0; c < _owner.ConnectionGroups[i].Connections.Count; c++)
                {
                    if (!group.Tiles.Contains(_owner.ConnectionGroups[i].Connections[c].Tiles[0]))
                    {
                        group.Tiles.Add(_owner.ConnectionGroups[i].Connections[c].Tiles[0]);
                    }

                    if (!group.Tiles.Contains(_owner.ConnectionGroups[i].Connections[c].Tiles[1]))
                    {
                        group.Tiles.Add(_owner.ConnectionGroups[i].Connections[c].Tiles[1]);
                    }
                }
            }
        }

        public void ResetBoardScan()
        {
            // Clearing the flag and _targetBall lets the next Update scan and choose again.
            _isBoardScanned = false;

            _targetTiles.Clear();
            _removedTargetTiles.Clear();

            _targetBall = null;
        }

        private bool _DidCurrentTargetReachTarget()
        {
            return false;
        }

        private void _GetCurrentTarget()
        {
            // replace the current target when we reach the desired position
            if (_nextTarget != null)
            {
                if (_DidCurrentTargetReachTarget())
                {
                    _currentTarget = _nextTarget;
                    _nextTarget = null;
                }
            }
        }

        private void _GetNextTarget()
        {

        }

        /// <summary>
        /// On Easy or Medium, a random pick may set _targetBall first. A non-null _targetBall then
        /// skips the normal selection.
        /// </summary>
        public void SelectTarget()
        {
            // order: main, secondary
            BallComponent mainBall = _owner.BallSpawnController.ActiveClaw.MainBall;
            BallComponent secondaryBall = _owner.BallSpawnController.ActiveClaw.SecondaryBall;

            // medium should have a chance to pick a random spot to throw the ball
            if (_AIinfo.Difficulty == Settings.DifficultyEnum.Easy ||
                _AIinfo.Difficulty == Settings.DifficultyEnum.Medium)
            {
                _SelectRandomTile();
            }

            if (_targetBall != null)
            {
                return;
            }

            // This must run before the sort. It drops tiles whose data list became empty, so index
            // 0 exists for every remaining tile.
            _RemoveUndesirableTargetTiles(mainBall.Type, secondaryBall.Type);

            // process target list
            if (_targetTiles.Count > 0)
            {
                _SortTargetTilesByBallCount();

                // we want to pick the one with the highest amount
                // of surrouding balls
                if (_targetTiles[0].AdjacentBallTargetData[0].BallType == mainBall.Type)
                {
                    _targetBall = mainBall;
                }
                else
                {
                    _targetBall = secondaryBall;
                }
            }
            else // if there is none to target, 
            // try to build a combo in another column
            {
                // sort the list from bottom to top
                if (_removedTargetTiles.Count > 0)
                {
                    // Descending Y puts the lowest row first.
                    _removedTargetTiles.Sort(delegate(TargetTile t1, TargetTile t2)
                    {
                        return t2.GridPosition.Y.CompareTo(t1.GridPosition.Y);
                    });

                    // select the best option!
                    _targetTiles.Add(_removedTargetTiles[0]);
                }
                else // AI stops playing
                {
                    // Next excludes its upper bound, so the column is 0 to 4 on the bottom row.
                    System.Random rand = new System.Random();
                    int randCol = rand.Next(0, 5);

                    TargetTile target = new TargetTile();
                    target.GridPosition = new Vector2(randCol, 11);

                    _targetTiles.Add(target);
                }

                _targetBall = mainBall;
            }
        }

        /// <summary>
        /// Easy has a 20% chance and Medium a 10% chance. Next(0, 100) returns 0 to 99, so chance
        /// &lt; 20 covers 20 of 100 values.
        /// </summary>
        private void _SelectRandomTile()
        {
            // chance for picking random
            int randPercent = 0;

            if (_AIinfo.Difficulty == Settings.DifficultyEnum.Easy)
            {
                randPercent = 20;
            }
            else
            {
                randPercent = 10;
            }

            System.Random rand = new System.Random();
            int chance = rand.Next(0, 100);

            if (chance < randPercent)
            {
                chance = rand.Next(0, _targetTiles.Count);
                // The randomly chosen tile becomes the steering target at index 0.
                _targetTiles[0] = _targetTiles[chance];

                int fiftyFifty = rand.Next(0, 2);

                if (fiftyFifty == 0)
                {
                    _targetBall = _owner.BallSpawnController.ActiveClaw.MainBall;
                }
                else
                {
                    _targetBall = _owner.BallSpawnController.ActiveClaw.SecondaryBall;
                }
            }
        }

        /// <summary>
        /// Each call performs at most one action: rotation first, then horizontal movement, then a
        /// fast drop. Returning after a rotation keeps the move from using the pre-rotation
        /// position.
        /// </summary>
        public void MoveToTarget()
        {
            // rotate to target
            if (_targetTiles[0].IsSecondInCol)
            {
                if (_targetBall == _owner.ControlledFallGroup.BottomBall ||
                    !_owner.ControlledFallGroup.IsVertical)
                {
                    _AttemptRotateRight();
                    return;
                }
            }
            else
            {
                if (_targetBall != _owner.ControlledFallGroup.BottomBall)
                {
                    _AttemptRotateRight();
                    return;
                }
            }

            // obtain horizontal distance from the position we want to move to
            float posDifference = _targetBall.BallSpriteInfo.Position.X - 
                _targetTiles[0].GetWorldPosition(_owner.Grid).X;

            // move horizontal to position
            if (posDifference != 0)
            {
                if (posDifference > 0)
                {
                    _AttemptHorizontalMove(Direction.Left);
                }
                else
                {
                    _AttemptHorizontalMove(Direction.Right);
                }
            }
            else // move vertical to position so that it falls a lot faster
            {
                // Above Medium, the pair fast-drops at once. Medium fast-drops only once the
                // bottom ball is below Y 300. Easy lets the pair fall at normal speed.
                if (_AIinfo.Difficulty > Settings.DifficultyEnum.Medium)
                {
                    _AttemptVerticalMove();
                }
                else if (_AIinfo.Difficulty == Settings.DifficultyEnum.Medium &&
                    _owner.ControlledFallGroup.BottomBallPosition.Y > 300)
                {
                    _AttemptVerticalMove();
                }
            }
        }

        public Goal DetermineCurrentTurnGoal()
        {
            return Goal.ClearBoard;
        }

        /// <summary>
        /// Adds a neighbouring ball to the tile's data, merged by colour, and the count uses the
        /// size of the ball's whole connection group, once per group. It returns false when the
        /// position is off the board or empty. Example: a red group of 3 and a lone red ball next
        /// to the same tile give red a count of 4.
        /// </summary>
        private bool _CheckGridTileForBall(TargetTile targetTile, int col, int row)
        {
            if (col < 0 || col >= _owner.Grid.MapSize.X ||
                row < 0 || row >= _owner.Grid.MapSize.Y)
            {
                return false;
            }

            GridTile gridTile = _owner.Grid.GetTileByGridCoords(col, row);

            if (gridTile.Object == null)
            {
                return false;
            }

            // add to our list
            TargetTile.BallTargetData data = new TargetTile.BallTargetData();

            bool exists = false;
            // search the list to see if we already have data for this ball type
            for (int i = 0; i < targetTile.AdjacentBallTargetData.Count; i++)
            {
                if (targetTile.AdjacentBallTargetData[i].BallType ==
                    (gridTile.Object as BallComponent).Type)
                {
                    exists = true;
                    data = targetTile.AdjacentBallTargetData[i];
                    // BallTargetData is a struct, so data is a copy. The entry is removed here and
                    // re-added after it is updated.
                    targetTile.AdjacentBallTargetData.RemoveAt(i);
                    break;
                }
            }

            // add new data
            if (!exists)
            {
                data.BallType = (gridTile.Object as BallComponent).Type;
                data.BallCount = 0;
            }

            // search through connection groups
            // to see if we are connected to any and add
            // the balls that we are connected to as well
            int addedBalls = 1;
            for (int i = 0; i < _owner.ConnectionGroups.Count; i++)
            {
                if (_owner.ConnectionGroups[i].Contains(gridTile))
                {
                    // a group that touches the tile from two sides is counted once
                    addedBalls = targetTile.CountedGroups.Contains(_owner.ConnectionGroups[i]) ? 0 : _owner.ConnectionGroups[i].NumBalls;
                    targetTile.CountedGroups.Add(_owner.ConnectionGroups[i]);
                    break;
                }
            }

            data.BallCount = data.BallCount + addedBalls;

            // add to our list
            targetTile.AdjacentBallTargetData.Add(data);

            return true;
        }

        private bool _DoesTargetTileExist(int col, int row)
        {
            for (int i = 0; i < _targetTiles.Count; i++)
            {
                if (_targetTiles[i].GridPosition == new Vector2(col, row))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits each tile's data. Colours in the pair stay, and other colours move to a new
        /// TargetTile in _removedTargetTiles. Tiles left with no data are dropped, and the i-- and
        /// j-- keep indices correct after RemoveAt.
        /// </summary>
        private void _RemoveUndesirableTargetTiles(BallType type1, BallType type2)
        {
            for (int i = 0; i < _targetTiles.Count; i++)
            {
                TargetTile temp = new TargetTile();
                temp.GridPosition = _targetTiles[i].GridPosition;

                // clean up our target tiles list
                // remove anything NOT main/secondary ball type
                for (int j = 0; j < _targetTiles[i].AdjacentBallTargetData.Count; j++)
                {
                    if (_targetTiles[i].AdjacentBallTargetData[j].BallType != type1 &&
                        _targetTiles[i].AdjacentBallTargetData[j].BallType != type2)
                    {
                        temp.AdjacentBallTargetData.Add(_targetTiles[i].AdjacentBallTargetData[j]);

                        _targetTiles[i].AdjacentBallTargetData.RemoveAt(j);
                        j--;
                    }
                }

                // add our removed tiles to another list
                if (temp.AdjacentBallTargetData.Count > 0)
                {
                    _removedTargetTiles.Add(temp);
                }

                // if the amount is 0, remove it from the list
                if (_targetTiles[i].AdjacentBallTargetData.Count == 0)
                {
                    _targetTiles.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Sorts in descending order: each tile's own list first, then the tiles by their first
        /// entry. Every tile must have at least one entry.
        /// </summary>
        private void _SortTargetTilesByBallCount()
        {
            // sort the adjacent ball target data based on their counts
            for (int i = 0; i < _targetTiles.Count; i++)
            {
                _targetTiles[i].AdjacentBallTargetData.Sort(delegate(TargetTile.BallTargetData d1, TargetTile.BallTargetData d2)
                {
                    return d2.BallCount.CompareTo(d1.BallCount);
                });
            }

            // sort target tiles based on the AdjacentBallTargetData counts
            _targetTiles.Sort(delegate(TargetTile t1, TargetTile t2)
            {
                // t[i].Adjacent[0] stores the amount of whatever ball
                // has the most amount of balls surrounding this tile
                int t2Count = t2.AdjacentBallTargetData[0].BallCount;
                return t2Count.CompareTo(t1.AdjacentBallTargetData[0].BallCount);
            });
        }
    }
}
