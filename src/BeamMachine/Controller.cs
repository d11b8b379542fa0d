/*
 * Moves balls on the board in game time. It handles the player's two-ball ControlledFallGroup and
 * the free-falling FallGroups that come out of connection removal or from splitting a pair.
 * HandleControlledAutoFall adds up dt and drops the pair by _controlledFallDistance once each
 * interval. When the pair can go no further, it is placed in the grid and the board is switched to
 * CheckConnections or BallsFall. HandleFall moves each FallGroup down in fixed steps until it
 * lands, then returns the board to CheckConnections. Protected helpers for horizontal moves,
 * drops, rotation and claw movement check the rate-limit timers that the auto-fall method
 * advances.
 */
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace BeamMachine
{
    /// <summary>
    /// This class is used internally by the BoardComponent to control logic of moving groups and balls around the board.  Keeps these methods out of the board so 
    /// the board can be used by a cpu player.
    /// </summary>
    public class Controller
    {
        #region Consts
        /// <summary>
        /// Distance each FallGroup moves on every HandleFall call.
        /// </summary>
        private const float AUTO_FALL_DISTANCE = 8.0f;

        /// <summary>
        /// Lowest value the ControlledFallInterval setter accepts.
        /// </summary>
        private const float MIN_CONTROL_FALL_INTERVAL = 0.01f;

        private const float MIN_TIME_BEFORE_CONTROL_HORIZONTAL_MOVE = 0.25f;    // This is time in seconds

        private const float MIN_TIME_BEFORE_CONTROL_VERTICAL_MOVE = 0.05f;      // this is time in seconds

        private const float MIN_TIME_BEFORE_CONTROL_ROTATE = 0.05f;             // this is time in seconds      
        #endregion
        #region Instance Properties
        /// <summary>
        /// The player's pair. Its Balls[0] is the pivot for rotation, and Balls[1] is the ball
        /// whose side is given by SecondBallDirection.
        /// </summary>
        protected ControlledFallGroup _ctrlFallGroup;
        protected BoardComponent _owner;
        /// <summary>
        /// Seconds between automatic drops of the controlled pair. It is set from the difficulty
        /// setting and can be changed through ControlledFallInterval or
        /// SetupStartingControlFallInterval.
        /// </summary>
        protected float _controlFallInterval = 0.25f;   // seconds

        protected float _timeSinceLastAutomaticMove;

        protected float _timeSinceLastControlledHorizontalMove;

        protected float _timeSinceLastControlledVerticalMove;

        protected float _timeSinceLastRotation;     // in seconds
        /// <summary>
        /// Distance the pair moves on each automatic or player-requested drop. It is replaced by
        /// the constructor argument.
        /// </summary>
        protected float _controlledFallDistance = 20.0f;
        #endregion                     

        #region Public Methods

        public Controller(BoardComponent owner, ControlledFallGroup ctrlFallGroup, float controlledFallDistance)
        {
            _owner = owner;
            _ctrlFallGroup = ctrlFallGroup;
            _controlledFallDistance = controlledFallDistance;
            // Sets the interval from the difficulty once the fields are assigned.
            // BeamMachineGame.Instance must therefore exist before a Controller is built.
            _SetupStartingControlFallInterval();
        }

        /// <summary>
        /// Harder levels use shorter intervals, for example 0.3 s on Easy and 0.05 s on Expert. Any
        /// other value falls back to 0.25 s.
        /// </summary>
        private void _SetupStartingControlFallInterval()
        {
            switch (BeamMachineGame.Instance.Settings.Difficulty)
            {
                case (global::BeamMachine.Settings.DifficultyEnum.Easy):
                    {
                        _controlFallInterval = 0.3f;
                        break;
                    }
                case (global::BeamMachine.Settings.DifficultyEnum.Medium):
                    {
                        _controlFallInterval = 0.25f;
                        break;
                    }
                case (global::BeamMachine.Settings.DifficultyEnum.Hard):
                    {
                        _controlFallInterval = 0.1f;
                        break;
                    }
                case (global::BeamMachine.Settings.DifficultyEnum.Expert):
                    {
                        _controlFallInterval = 0.05f;
                        break;
                    }
                default:
                    {
                        _controlFallInterval = 0.25f;
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the interval directly, with no check against MIN_CONTROL_FALL_INTERVAL.
        /// </summary>
        public void SetupStartingControlFallInterval(float fallInterval)
        {
            _controlFallInterval = fallInterval;
        }
        #endregion

        #region Properties
        public ControlledFallGroup ControlledFallGroup
        {
            get
            {
                return _ctrlFallGroup;
            }
        }

        public float ControlledFallInterval
        {
            get
            {
                return _controlFallInterval;
            }
            set
            {
                // Values below 0.01 s are ignored and the current interval is kept.
                if (value >= MIN_CONTROL_FALL_INTERVAL)
                {
                    _controlFallInterval = value;
                }
            }
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Does nothing here. Subclasses override it to read their input and call the protected
        /// move, rotate and claw helpers.
        /// </summary>
        public virtual void Update(float dt) { }

        /// <summary>
        /// Resets the move timers but not _timeSinceLastRotation. In Arcade games the current fall
        /// interval is kept; in other game types it is restored from the difficulty.
        /// </summary>
        public virtual void ResetController()
        {
            _timeSinceLastAutomaticMove = 0.0f;
            _timeSinceLastControlledHorizontalMove = 0.0f;
            _timeSinceLastControlledVerticalMove = 0.0f;

            if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
            {
                _SetupStartingControlFallInterval();
            }
        }
        #endregion

        #region Controlled Component Methods
        /// <summary>
        /// Handle moving falling control balls
        /// </summary>
        /// <param name="dt">dt</param>
        public void HandleControlledAutoFall(float dt)
        {
            // The drop happens on the first call after the time passes the interval, and the time
            // then restarts from zero, not from the overshoot. For example, with a 0.25 s interval
            // and dt = 0.1, three calls bring it to about 0.3 and the fourth call drops the pair.
            if (_timeSinceLastAutomaticMove < _controlFallInterval)
            {
                _timeSinceLastAutomaticMove += dt;
            }
            else
            {
                _timeSinceLastAutomaticMove = 0.0f;
                Vector2 nextMove = new Vector2(0, _controlledFallDistance);
                if (_IsValidControlledVerticalMove(nextMove.Y))
                {
                    _MoveFallGroup(_ctrlFallGroup, nextMove);                    
                }
                else
                {
                    _HandleFailedVerticalMove();
                }
            }
            // These timers always advance here, so the rate limits on player moves only run while
            // auto-fall is being driven.
            _timeSinceLastControlledVerticalMove += dt;

            _timeSinceLastControlledHorizontalMove += dt;

            _timeSinceLastRotation += dt;
        }


        /// <summary>
        /// A vertical pair is tested only at its bottom ball. A horizontal pair tests both balls.
        /// If just one is blocked, the free ball is moved out into a new board FallGroup and the
        /// method returns false, so the caller stops the pair. The rest of the pair is then placed
        /// while the split ball falls.
        /// </summary>
        protected bool _IsValidControlledVerticalMove(float dPos)
        {
            if (_ctrlFallGroup.IsVertical)
            {
                return _IsValidVerticalMove(_ctrlFallGroup.BottomBallPosition, dPos);
            }
            else
            {                
                int collideValue = 0;
                // collideValue works as a bit set: 1 means ball 0 is blocked, 2 means ball 1 is
                // blocked, and 3 means both are.
                if (!_IsValidVerticalMove(_ctrlFallGroup.Balls[0].BallSpriteInfo.Position, dPos))
                {
                    collideValue += 1;
                }
                if (!_IsValidVerticalMove(_ctrlFallGroup.Balls[1].BallSpriteInfo.Position, dPos))
                {
                    collideValue += 2;
                }                
                switch (collideValue)
                {
                    case (0):
                        {
                            return true;
                        }                        
                    case (1):
                    case (2):
                        {
                            // After the decrement, 0 means ball 0 is blocked and 1 means ball 1 is
                            // blocked. The index of the other ball, the one still free, goes into
                            // freeBallIndex.
                            collideValue--;
                            int freeBallIndex = 0;
                            FallGroup freeBallGroup = new FallGroup();
                            if (collideValue == 0)
                            {
                                // For example, collideValue 1 becomes 0 here, so ball 1 is the
                                // free ball. collideValue 2 becomes 1, so ball 0 is.
                                freeBallIndex = collideValue + 1;
                            }
                            else
                            {
                                freeBallIndex = collideValue - 1;
                            }
                            freeBallGroup.Balls.Add(_ctrlFallGroup.Balls[freeBallIndex]);
                            _ctrlFallGroup.Balls.RemoveAt(freeBallIndex);
                            _owner.FallGroups.Add(freeBallGroup);
                            break;
                        }
                    case (3):
                        {
                            break;
                        }
                }
            }
            return false;
        }
        #endregion

        #region FallGroup Methods
        /// <summary>
        /// The state is chosen before the pair is placed. A non-empty FallGroups list, for example
        /// after a split, sends the board to BallsFall so those balls land before connections are
        /// checked.
        /// </summary>
        protected void _HandleFailedVerticalMove()
        {
            if (_owner.FallGroups.Count == 0)
            {
                _owner.CurrentState = BoardComponent.BoardState.CheckConnections;
            }
            else
            {
                _owner.CurrentState = BoardComponent.BoardState.BallsFall;                
            }            
            _owner.PlaceFallGroupInGrid(_ctrlFallGroup);
        }
        #endregion

        #region Falling Method
        /// <summary>
        /// Handle process of balls falling down to the bottom of column
        /// </summary>
        /// <param name="dt">dt</param>
        public void HandleFall(float dt)
        {
            for (int i = 0; i < _owner.FallGroups.Count; i++)
            {
                // The probe reaches half a tile past the step, so a group stops when the space
                // under its bottom ball is taken, rather than when it overlaps it. For example,
                // with TileSize.Y = 40 it tests 28 units ahead but moves 8.
                if (_IsValidVerticalFallGroupMove(_owner.FallGroups[i], AUTO_FALL_DISTANCE + (_owner.Grid.TileSize.Y / 2)))
                {
                    _MoveFallGroup(_owner.FallGroups[i], new Vector2(0.0f, AUTO_FALL_DISTANCE));                    
                }
                else
                {
                    // Once a group has landed it is placed in the grid and removed from the list,
                    // and i-- makes sure the next group is not skipped.
                    _owner.PlaceFallGroupInGrid(_owner.FallGroups[i]);
                    _owner.FallGroups.RemoveAt(i);
                    i--;
                }
            }
            // The board goes back to CheckConnections only after every falling group has landed.
            if (_owner.FallGroups.Count == 0)
            {
                _owner.CurrentState = BoardComponent.BoardState.CheckConnections;
            }
        }
        #endregion

        #region Ball Moving Methods
        /// <summary>
        /// JustMoved can only be set to true here, never cleared.
        /// </summary>
        public void MoveBallToPos(BallComponent ball, Vector2 pos, bool updateJustMoved)
        {
            if (!ball.JustMoved && updateJustMoved)
            {
                ball.JustMoved = true;
            }
            ball.BallSpriteInfo.Position = pos;
        }

        /// <summary>
        /// A group named "controlled" is routed to the controlled-pair check, which acts on
        /// _ctrlFallGroup and not on the group passed in.
        /// </summary>
        private bool _IsValidVerticalFallGroupMove(FallGroup fallGroup, float dPos)
        {
            if (fallGroup.BottomBallNotSet)
            {
                fallGroup.UpdateBottomBall();
            }
            if (fallGroup.Name == "controlled")
            {
                return _IsValidControlledVerticalMove(dPos);
            }
            return _IsValidVerticalMove(fallGroup.BottomBallPosition, dPos);
        }

        /// <summary>
        /// Tests the target of the leading ball: the right-hand ball when moving right and the
        /// left-hand one when moving left. A vertical pair uses its bottom ball. The target must
        /// lie strictly inside the board's X extents, and its tile must be empty.
        /// </summary>
        private bool _IsValidHorizontalMove(float dPos)
        {
            Vector2 nextPos;
            if (_ctrlFallGroup.IsVertical)
            {
                nextPos = _ctrlFallGroup.BottomBallPosition + new Vector2(dPos, 0);
            }
            else
            {
                if (dPos > 0)
                {
                    if (_ctrlFallGroup.SecondBallDirection == Direction.Right)
                    {
                        nextPos = _ctrlFallGroup.Balls[1].BallSpriteInfo.Position + new Vector2(dPos, 0);
                    }
                    else
                    {
                        nextPos = _ctrlFallGroup.Balls[0].BallSpriteInfo.Position + new Vector2(dPos, 0);
                    }
                }
                else
                {
                    if (_ctrlFallGroup.SecondBallDirection == Direction.Right)
                    {
                        nextPos = _ctrlFallGroup.Balls[0].BallSpriteInfo.Position + new Vector2(dPos, 0);
                    }
                    else
                    {
                        nextPos = _ctrlFallGroup.Balls[1].BallSpriteInfo.Position + new Vector2(dPos, 0);
                    }
                }
            }
            if (nextPos.X <= _owner.TopLeftBoardExtent.X || nextPos.X >= _owner.BottomRightBoardExtent.X || _owner.Grid.PickTile(nextPos).Object != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the bottom extent and whether the tile is occupied are checked; the X position is
        /// not checked.
        /// </summary>
        private bool _IsValidVerticalMove(Vector2 ballPosition, float dPos)
        {
            Vector2 nextPos = ballPosition + new Vector2(0, dPos);
            if (nextPos.Y >= _owner.BottomRightBoardExtent.Y || _owner.Grid.PickTile(nextPos).Object != null)
            {
                return false;
            }
            return true;
        }

        protected void _MoveFallGroup(FallGroup fallGroup, Vector2 dPos)
        {
            for (int i = 0; i < fallGroup.Balls.Count; i++)
            {                
                _MoveBallByDeltaPos(fallGroup.Balls[i], dPos);                
            }
        }

        protected void _MoveBallByDeltaPos(BallComponent ball, Vector2 dPos)
        {
            MoveBallToPos(ball, ball.BallSpriteInfo.Position + dPos, true);
        }
        #endregion

        #region Move Checking Methodes
        /// <summary>
        /// Moves the pair one tile width left or right at most once every 0.25 s. The timer
        /// restarts even when the move is blocked.
        /// </summary>
        protected void _AttemptHorizontalMove(Direction dir)
        {
            if (_timeSinceLastControlledHorizontalMove >= MIN_TIME_BEFORE_CONTROL_HORIZONTAL_MOVE)
            {
                _timeSinceLastControlledHorizontalMove = 0.0f;
                
                float mult = 1;
                if (dir == Direction.Left)
                {
                    mult = -1;
                }
                float movement = _owner.Grid.TileSize.X * mult;
                if (_IsValidHorizontalMove(movement))
                {
                    _MoveFallGroup(_ctrlFallGroup, new Vector2(movement, 0.0f));
                }
            }            
        }

        /// <summary>
        /// Player-requested drop, limited to once every 0.05 s. If it is blocked, the pair lands
        /// just as it does in auto-fall.
        /// </summary>
        protected void _AttemptVerticalMove()
        {
            if (_timeSinceLastControlledVerticalMove >= MIN_TIME_BEFORE_CONTROL_VERTICAL_MOVE)
            {
                _timeSinceLastControlledVerticalMove = 0.0f;
                if (_IsValidControlledVerticalMove(_controlledFallDistance))
                {
                    _MoveFallGroup(_ctrlFallGroup, new Vector2(0.0f, _controlledFallDistance));
                }
                else
                {
                    _HandleFailedVerticalMove();
                }
            }            
        }

        protected void _AttemptRotateRight()
        {
            if (!GameManager.Instance.Paused)
            {
                _AttemptRotate(Direction.Right);        
            }
        }

        protected void _AttemptRotateLeft()
        {
            if (!GameManager.Instance.Paused)
            {
                _AttemptRotate(Direction.Left);
            }
        }

        /// <summary>
        /// Rotation only works in the BallsControlFall state. It first tries to swing Balls[1]
        /// around the pivot. If that is blocked, it tries a kick: Balls[1] takes the pivot's place
        /// and the pivot moves by the offset. The rotation timer restarts only when one of the two
        /// succeeds, and SecondBallDirection and the bottom ball are updated afterwards.
        /// </summary>
        protected void _AttemptRotate(Direction dir)
        {
            if (_timeSinceLastRotation >= MIN_TIME_BEFORE_CONTROL_ROTATE)
            {
                if (_owner.CurrentState == BoardComponent.BoardState.BallsControlFall)
                {
                    Vector2 posDelta = _GetDeltaRotationPos(dir);
                    if (_IsValidRotation(posDelta))
                    {
                        _timeSinceLastRotation = 0.0f;
                        BallComponent ball = _ctrlFallGroup.Balls[1];
                        MoveBallToPos(ball, ball.BallSpriteInfo.Position + posDelta, true);

                        _UpdateSecondaryBallPosition(dir);
                        _ctrlFallGroup.UpdateBottomBall();
                    }
                    else
                    {
                        Vector2 offset = _GetDeltaRotationOffset(dir);
                        if (_IsValidOffsetRotation(offset))
                        {
                            _timeSinceLastRotation = 0.0f;
                            BallComponent pivotBall = _ctrlFallGroup.Balls[0];
                            BallComponent ball = _ctrlFallGroup.Balls[1];
                            MoveBallToPos(ball, pivotBall.BallSpriteInfo.Position, true);
                            MoveBallToPos(pivotBall, pivotBall.BallSpriteInfo.Position + offset, true);
                            _UpdateSecondaryBallPosition(dir);
                            _ctrlFallGroup.UpdateBottomBall();
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Checks the target tile of Balls[1] against the bottom and side extents and requires the
        /// tile to be empty.
        /// </summary>
        protected bool _IsValidRotation(Vector2 dPos)
        {
            Vector2 nextPos = _ctrlFallGroup.Balls[1].BallSpriteInfo.Position + dPos;
            if (nextPos.Y >= _owner.BottomRightBoardExtent.Y || nextPos.X <= _owner.TopLeftBoardExtent.X || nextPos.X >= _owner.BottomRightBoardExtent.X || _owner.Grid.PickTile(nextPos).Object != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the kicked pivot position against the same rules as _IsValidRotation.
        /// </summary>
        protected bool _IsValidOffsetRotation(Vector2 dPos)
        {
            Vector2 nextPos = _ctrlFallGroup.Balls[0].BallSpriteInfo.Position + dPos;   //offset is to get a ball out of the way
            if (nextPos.Y >= _owner.BottomRightBoardExtent.Y || nextPos.X <= _owner.TopLeftBoardExtent.X || nextPos.X >= _owner.BottomRightBoardExtent.X || _owner.Grid.PickTile(nextPos).Object != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delta that takes Balls[1] a quarter turn around the pivot, with Y growing downward. For
        /// example, SecondBallDirection Up rotated Right gives (+TileSize.X, +TileSize.Y), which
        /// moves the ball from above the pivot to its right.
        /// </summary>
        protected Vector2 _GetDeltaRotationPos(Direction dir)
        {
            Vector2 ret = new Vector2();
            switch (_ctrlFallGroup.SecondBallDirection)
            {
                case (Direction.Up):
                    {                        
                        ret.X = (dir == Direction.Right) ? _owner.Grid.TileSize.X : -_owner.Grid.TileSize.X;
                        ret.Y = _owner.Grid.TileSize.Y;
                        break;
                    }
                case (Direction.Right):
                    {
                        ret.X = -_owner.Grid.TileSize.X;
                        ret.Y = (dir == Direction.Right) ? _owner.Grid.TileSize.Y : -_owner.Grid.TileSize.Y;
                        break;
                    }
                case (Direction.Down):
                    {
                        ret.X = (dir == Direction.Right) ? -_owner.Grid.TileSize.X : _owner.Grid.TileSize.X;
                        ret.Y = -_owner.Grid.TileSize.Y;
                        break;
                    }
                case (Direction.Left):
                    {
                        ret.X = _owner.Grid.TileSize.X;
                        ret.Y = (dir == Direction.Right) ? -_owner.Grid.TileSize.Y : _owner.Grid.TileSize.Y;
                        break;
                    }
            }
            return ret;
        }
        /// <summary>
        /// Pivot shift used when a direct rotation is blocked. For example, Up rotated Right gives
        /// -TileSize.X: the pivot moves one tile left and Balls[1] drops into its old tile, so
        /// Balls[1] ends up on the pivot's right.
        /// </summary>
        protected Vector2 _GetDeltaRotationOffset(Direction dir)
        {
            Vector2 ret = Vector2.Zero;
            switch (_ctrlFallGroup.SecondBallDirection)
            {
                case (Direction.Up):
                    {
                        ret.X = (dir == Direction.Right) ? -_owner.Grid.TileSize.X : _owner.Grid.TileSize.X;
                        break;
                    }
                case (Direction.Right):
                    {
                        ret.Y = (dir == Direction.Right) ? -_owner.Grid.TileSize.Y : 0;
                        break;
                    }
                case (Direction.Down):
                    {
                        ret.X = (dir == Direction.Right) ? _owner.Grid.TileSize.X : -_owner.Grid.TileSize.X;
                        break;
                    }
                case (Direction.Left):
                    {
                        ret.Y = (dir == Direction.Right) ? 0 : -_owner.Grid.TileSize.Y;
                        break;
                    }
            }
            return ret;
        }

        /// <summary>
        /// Turns SecondBallDirection a quarter turn in direction dir (Up → Right → Down → Left when
        /// rotating Right). This matches where the two move paths above leave Balls[1].
        /// </summary>
        private void _UpdateSecondaryBallPosition(Direction dir)
        {
            switch (_ctrlFallGroup.SecondBallDirection)
            {
                case (Direction.Up):
                    {
                        _ctrlFallGroup.SecondBallDirection = (dir == Direction.Right) ? Direction.Right : Direction.Left;
                        break;
                    }
                case (Direction.Right):
                    {                        
                        _ctrlFallGroup.SecondBallDirection = (dir == Direction.Right) ? Direction.Down : Direction.Up;
                        break;
                    }
                case (Direction.Down):
                    {                        
                        _ctrlFallGroup.SecondBallDirection = (dir == Direction.Right) ? Direction.Left : Direction.Right;
                        break;
                    }
                case (Direction.Left):
                    {                        
                        _ctrlFallGroup.SecondBallDirection = (dir == Direction.Right) ? Direction.Up : Direction.Down;
                        break;
                    }
            }
        }
        #endregion

        #region Claw Moving Methods
        /// <summary>
        /// Moves the spawn position one tile sideways, but only while the active claw is sliding in
        /// and the game is not over. A move that would reach or pass a board extent is ignored.
        /// </summary>
        protected void _MoveActiveClaw(Direction dir)
        {
            if (_owner.BallSpawnController.ActiveClaw.State == Claw.ClawState.SlideToActive || _owner.BallSpawnController.ActiveClaw.State == Claw.ClawState.SlideToActiveOffBoard)
            {
                if (!GameManager.Instance.IsGameOver)
                {
                    float nextPos;

                    if (dir == Direction.Right)
                    {
                        nextPos = _owner.BallSpawnController.CurrentBallSpawnPosition.X + _owner.Grid.TileSize.X;

                        // check if new position is off board
                        if (nextPos - _owner.BottomRightBoardExtent.X < 0)
                        {
                            _owner.BallSpawnController.CurrentBallSpawnPosition = new Vector2(nextPos, _owner.BallSpawnController.CurrentBallSpawnPosition.Y);
                        }
                    }
                    else  // left
                    {
                        nextPos = _owner.BallSpawnController.CurrentBallSpawnPosition.X - _owner.Grid.TileSize.X;

                        // check if new position is off board
                        if (nextPos - _owner.TopLeftBoardExtent.X > 0)
                        {
                            _owner.BallSpawnController.CurrentBallSpawnPosition = new Vector2(nextPos, _owner.BallSpawnController.CurrentBallSpawnPosition.Y);
                        }
                    }
                }
            }
        }

        protected void _MoveActiveClawLeft()
        {
            _MoveActiveClaw(Direction.Left);                
        }

        protected void _MoveActiveClawRight()
        {
            _MoveActiveClaw(Direction.Right);
        }
        #endregion
    }
}
