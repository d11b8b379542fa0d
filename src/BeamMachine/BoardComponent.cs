/*
 * Runs one player's board: a tile grid whose tile size comes from the board texture, the pair of
 * balls the player steers, loose falling groups, matched connection groups, the score, and the
 * board's lights, combo stamp and gray-ball siren. Update drives a per-frame state machine. It
 * sets some next states itself; for the others it calls the controller, connection checker, score
 * manager or spawn controller, which are built with a reference to this board and can reach its
 * state and lists through the public properties. The constructor's order matters: the grid is
 * built before it is positioned, and the gray-ball light sprites are registered before any code
 * looks them up by key. SetupController must run before Update or ResetBoard, since both call into
 * _controller, and CleanupBoard sets it back to null.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Lights;

#endregion

namespace BeamMachine
{
    /// <summary>
    /// One player's game board.
    /// </summary>
    public class BoardComponent
    {
        public const float BALL_DEPTH = 0.025f;
        /// <summary>
        /// Seconds the DeleteConnections state waits before deleting. The wait is kept in _timer.
        /// The check is strictly greater and the timer only grows on frames that do not delete, so
        /// at about 0.0167 s per frame the delete happens on roughly the 61st frame.
        /// </summary>
        public const float WAIT_BEFORE_DELETE_TIME = 1f;

        /// <summary>
        /// Update's switch has no case for Busy, so the board stays Busy until other code sets
        /// CurrentState, or WaitingForWin turns it into GameOver. Paused and GameOver skip the
        /// switch entirely.
        /// </summary>
        public enum BoardState
        {
            Initializing = 0,
            DropBalls,
            DropGrayBalls,
            BallsControlFall,
            BallsFall,
            CheckConnections,
            DeleteConnections,
            Busy,
            UpdateScore,
            Paused,
            GameOver
        }

        private Grid _grid;
        private Vector2 _gridSize;

        /// <summary>
        /// Pixel corners of the grid, centred on the board sprite; _PositionBoardGrid computes
        /// them. PlaceBallInGrid snaps balls relative to the top-left corner.
        /// </summary>
        private Vector2 _topLeftBoardExtent;
        private Vector2 _bottomRightBoardExtent;

        /// <summary>
        /// Shared delay timer for DeleteConnections. It is set back to zero after a delete, and on
        /// loss, win and reset.
        /// </summary>
        private float _timer = 0;

        /// <summary>
        /// Holds the steered pair that InitControlledFallGroup fills. When a win arrives during a
        /// controlled fall, the same object is added to _fallGroups.
        /// </summary>
        private ControlledFallGroup _controlledFallGroup;
        private List<FallGroup> _fallGroups = new List<FallGroup>();
        /// <summary>
        /// Tiles that received a ball in PlaceBallInGrid, exposed through TilesToCheck. ResetBoard
        /// clears them.
        /// </summary>
        private List<GridTile> _tilesToCheck = new List<GridTile>();
        private List<ConnectionGroup> _connectionGroups = new List<ConnectionGroup>();
        private BallSpawnController _ballSpawnController;
        /// <summary>
        /// While this list has any balls, Update turns on the rotating red lights and the siren.
        /// </summary>
        private List<BallComponent> _grayBalls = new List<BallComponent>();
        /// <summary>
        /// Two spotlights at the same position that point in opposite directions. Index 0 and index
        /// 1 are mirrored by _RotateGrayBallLights.
        /// </summary>
        private SpotLight[] _grayBallLights = new SpotLight[2];

        /// <summary>
        /// Angle in radians. It grows by elapsed milliseconds divided by 50, which is 20 radians
        /// per second.
        /// </summary>
        private double _currentRotation = 0;
        private Vector3 _grayBallLightDiffuseColor = new Vector3(10, 0, 0);
        /// <summary>
        /// True from the moment the gray lights switch on until _TurnOffGrayBallLight runs. It
        /// stops Update from switching them on again every frame.
        /// </summary>
        private bool _rotateGrayBallLight = false;
        /// <summary>
        /// Seconds the rotating lights have kept running after _grayBalls became empty. Once it
        /// passes 1, the lights turn off.
        /// </summary>
        private float _turnOffTimer = 0;
        private BoardState _boardState;
        private int _boardNum;
        /// <summary>
        /// Only ever incremented, by InitializeWin and InitializeLoss. ResetBoard does not clear
        /// them.
        /// </summary>
        private int _boardWins;
        private int _boardLosses;

        private Controller _controller;
        private ScoreManager _scoreManager;
        private BoardConnectionChecker _connChecker;

        private SpriteInfo _boardSprite;
        private PlayScreen _screen;
        private SpotLight _boardLight;

        private SpriteInfo _comboSprite;
        private TextInfo _comboText;
        /// <summary>
        /// Seconds since the combo stamp appeared. _AnimateComboSprite reads it to choose between
        /// fading in and fading out.
        /// </summary>
        private float _timeComboSpriteVisible;
        /// <summary>
        /// Set by InitializeWin. While it is true, Update stops the normal spawn tick and
        /// controller update and moves the claws off screen instead.
        /// </summary>
        public bool WaitingForWin;
        private bool _didWin;

        /// <summary>
        /// Cue returned when the siren starts. It is stopped and disposed in _TurnOffGrayBallLight,
        /// and the pause helpers guard it against null or disposed.
        /// </summary>
        private Cue _siren;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public BoardComponent(Vector2 gridSize, PlayScreen screen, int boardNum)
        {
            _gridSize = gridSize;
            _screen = screen;
            _boardNum = boardNum;

            // Board 1 sits on the left at x 260; any other number sits on the right at x 1020. The
            // sprite key includes the board number so both boards can share the screen's
            // dictionary.
            _boardSprite = new SpriteInfo();
            _boardSprite.Depth = 0.05f;
            if( boardNum == 1 )
            {
                _boardSprite.Position = new Vector2( 260, 370 );
            }
            else
            {
                _boardSprite.Position = new Vector2( 1020, 370 );
            }

            _boardSprite.SpriteName = "board";

            screen.DynamicSpriteInfoDictionary.Add("board"+boardNum, _boardSprite);

            // Order matters: _CreateGrid reads the texture named by _boardSprite.SpriteName,
            // _PositionBoardGrid needs the grid and the sprite position, and _InitComboSprite
            // centres on that same position.
            _CreateGrid();
            _PositionBoardGrid();

            _InitScoreManager();
            _InitConnChecker();
            _InitComboSprite();
            _SetupGrayBallLights();

            _controlledFallGroup = new ControlledFallGroup();
            _controlledFallGroup.Name = "controlled";
            _ballSpawnController = new BallSpawnController(this);
            // The board starts Paused, so Update does no state work until something outside sets
            // CurrentState.
            _boardState = BoardState.Paused;
        }

        /// <summary>
        /// Empties every occupied tile with sound and glass effects. For each ball it plays
        /// glassFall, and DeleteBallFromScene adds ballPop and glass particles. InitializeLoss uses
        /// it; ClearBallsFromGrid is the silent version.
        /// </summary>
        private void _BreakAllBalls()
        {
            // Go through the grid and remove any balls
            for ( int x = 0; x < _grid.MapSize.X; x++ )
            {
                for ( int y = 0; y < _grid.MapSize.Y; y++ )
                {
                    if ( _grid.GetTileByGridCoords( x, y ).Object != null )
                    {
                        BallComponent ball = _grid.GetTileByGridCoords( x, y ).Object as BallComponent;
                        SoundManager.Instance.PlaySound( "inGameSG", "glassFall" );
                        DeleteBallFromScene( false , true , false , ball );

                        // DeleteBallFromScene only removes the sprite, so the tile must be cleared
                        // here as well.
                        _grid.GetTileByGridCoords( x, y ).Object = null;
                    }
                }
            }
        }

        public WeltaLia.PlayScreen Screen
        {
            get { return _screen; }
        }

        public SpriteInfo BoardSpriteInfo
        {
            get { return _boardSprite; }
        }

        public int BoardNum
        {
            get { return _boardNum; }
        }

        public int Wins
        {
            get { return _boardWins; }
        }

        public bool DidWin
        {
            get { return _didWin; }
        }

        public int Losses
        {
            get { return _boardLosses; }
        }

        /// <summary>
        /// Vector2 is a struct, so the grid got its own copy of the size at construction. Setting
        /// these later changes only _gridSize and does not resize the existing grid.
        /// </summary>
        public int GridSizeX
        {
            get { return (int) _gridSize.X; }
            set { _gridSize.X = value; }
        }
        public int GridSizeY
        {
            get { return (int)_gridSize.Y; }
            set { _gridSize.Y = value; }
        }
        public Grid Grid
        {
            get { return _grid; }
        }
        public Vector2 BottomRightBoardExtent
        {
            get { return _bottomRightBoardExtent; }
        }
        public Vector2 TopLeftBoardExtent
        {
            get { return _topLeftBoardExtent; }
        }
        /// <summary>
        /// Public setter through which collaborators holding this board move the state machine on.
        /// </summary>
        public BoardState CurrentState
        {
            get { return _boardState; }
            set { _boardState = value; }
        }
        public ControlledFallGroup ControlledFallGroup
        {
            get { return _controlledFallGroup; }
        }
        public List<FallGroup> FallGroups
        {
            get { return _fallGroups; }
        }
        public List<GridTile> TilesToCheck
        {
            get { return _tilesToCheck; }
        }
        public List<ConnectionGroup> ConnectionGroups
        {
            get { return _connectionGroups; }
        }
        public ScoreManager ScoreManager
        {
            get { return _scoreManager; }
        }
        public Controller Controller
        {
            get { return _controller; }
        }
        public BallSpawnController BallSpawnController
        {
            get { return _ballSpawnController; }
        }
        public List<BallComponent> GrayBalls
        {
            get { return _grayBalls; }
        }

        /// <summary>
        /// Per-frame entry point. Gray-ball lighting and the combo stamp animate even while the
        /// game is paused; state handling and ticking run only when the game is started and not
        /// paused.
        /// </summary>
        public virtual void Update(GameTime gametime)
        {
            float elapsedTimeMS = (float) gametime.ElapsedGameTime.TotalMilliseconds;
            float elapsedTime = elapsedTimeMS / 1000f;

            // Gray balls waiting to drop switch on the rotating red lights and siren, once per
            // episode.
            if( _grayBalls.Count > 0 && !_rotateGrayBallLight )
            {
                _SetupGrayBallLightsForRotation();
            }

            if( _rotateGrayBallLight )
            {
                _RotateGrayBallLights( gametime );
            }

            if( _comboSprite.Visible )
            {
                _AnimateComboSprite( elapsedTime );
            }

            if( !GameManager.Instance.Paused && GameManager.Instance.IsGameStarted )
            {
                // On a win, a pair still being steered is turned into an ordinary fall group so it
                // finishes landing. When the board next becomes Busy, the win is settled as
                // GameOver, which then skips the switch.
                if( WaitingForWin )
                {
                    // If the Opponent's board has gameOvered this board wins, might have to delete combos + spawn controlled fall
                    if ( _boardState == BoardState.BallsControlFall )
                    {
                        _fallGroups.Add(_controlledFallGroup);
                        _boardState = BoardState.BallsFall;
                    }

                    if( _boardState == BoardState.Busy )
                    {
                        WaitingForWin = false;
                        _boardState = BoardState.GameOver;
                    }
                }

                if(_boardState != BoardState.Paused && _boardState != BoardState.GameOver )
                {
                    switch ( _boardState )
                    {
                        case BoardState.Initializing:
                            // Initializing ends when DropClawsDuringInit reports true. The board
                            // then goes Busy while the first balls drop.
                            if ( _ballSpawnController.DropClawsDuringInit( elapsedTime ) )
                            {
                                _boardState = BoardState.Busy;
                                _ballSpawnController.DropBalls();
                            }
                            break;

                        case BoardState.BallsControlFall:

                            _controller.HandleControlledAutoFall( elapsedTime );
                            break;

                        case BoardState.BallsFall:

                            _controller.HandleFall( elapsedTime );
                            break;

                        case BoardState.CheckConnections:

                            _connChecker.CheckConnections();
                            break;

                        case BoardState.DeleteConnections:

                            if ( _timer > WAIT_BEFORE_DELETE_TIME )
                            {
                                _connChecker.DeleteConnections();
                                _timer = 0;
                            }
                            else
                            {
                                _timer += elapsedTime;
                            }
                            break;

                        case BoardState.UpdateScore:

                            // After scoring, a board with no pending gray balls goes back to
                            // normal drops; otherwise gray balls are dropped first.
                            _scoreManager.UpdateScore();

                            if ( GrayBalls.Count == 0 )
                            {
                                _boardState = BoardState.DropBalls;
                            }
                            else
                            {
                                _boardState = BoardState.DropGrayBalls;
                            }
                            break;
                        case BoardState.DropBalls:

                            // Stays in DropBalls, so it is checked again each frame, until the
                            // spawn controller's minimum control time has run out.
                            if ( _ballSpawnController.HasMinControlTimeExpired )
                            {
                                _boardState = BoardState.Busy;
                                _ballSpawnController.DropClawToDropBalls();
                            }
                            break;
                        case BoardState.DropGrayBalls:

                            // Gray balls are dropped in a single frame, with no waiting condition.
                            _ballSpawnController.DropGrayBalls();
                            _boardState = BoardState.Busy;
                            break;

                        default: break;
                    }
                }

                // Ticks stop once the board is waiting to settle a win or is over. From then on
                // the claws are only moved away.
                if( !WaitingForWin && _boardState != BoardState.GameOver )
                {
                    _ballSpawnController.ProcessTick( elapsedTime );
                    _controller.Update(elapsedTime);
                }
                else
                {
                    _ballSpawnController.MoveClawsOffScreen( elapsedTime );
                }
            }
        }

        public void HandleGameOver()
        {
            _TurnOffGrayBallLight();
        }

        /// <summary>
        /// Removes the sprites of at most the first two balls, which covers the pair
        /// InitControlledFallGroup adds. With deleteBallSprites false, the balls stay on screen and
        /// are only dropped from the group. In both cases the list and BottomBall are cleared.
        /// </summary>
        public void ClearControlledFallGroup( bool deleteBallSprites)
        {
            if ( deleteBallSprites && _controlledFallGroup.Balls.Count > 0 )
            {
                DeleteBallFromScene( false, false, false, _controlledFallGroup.Balls[0] );
                if (deleteBallSprites && _controlledFallGroup.Balls.Count > 1)
                {
                    DeleteBallFromScene(false, false, false, _controlledFallGroup.Balls[1]);
                }
            }

            _controlledFallGroup.Balls.Clear();
            _controlledFallGroup.BottomBall = null;
        }

        /// <summary>
        /// Removes every ball sprite in every fall group, empties each group, then empties the
        /// list. Grid tiles are not touched.
        /// </summary>
        public void ClearFallGroups()
        {
            for ( int i = 0; i < _fallGroups.Count; i++ )
            {
                for ( int j = 0; j < _fallGroups[i].Balls.Count; j++ )
                {
                    DeleteBallFromScene( false, false, false, _fallGroups[i].Balls[j] );
                }
                _fallGroups[i].BottomBall = null;
                _fallGroups[i].Balls.Clear();
            }

            _fallGroups.Clear();
        }

        /// <summary>
        /// Removes the electricity sprites of every connection, but leaves the connection groups in
        /// the list.
        /// </summary>
        public void CleanupBoard()
        {
            for ( int x = 0; x < _connectionGroups.Count; x++ )
            {
                for ( int y = 0; y < _connectionGroups[x].Connections.Count; y++ )
                {
                    _connectionGroups[x].Connections[y].DeleteElectricitySprites();
                }
            }

            // After this, neither Update nor ResetBoard can run, because both call into
            // _controller, and a player's controller takes no more input.
            if ( _controller is PlayerController )
                BeamMachineGame.Instance.InputManager.HandleInput -= ( _controller as PlayerController ).HandleInput;
            _controller = null;
        }

        /// <summary>
        /// Silent counterpart of _BreakAllBalls: sprites are removed with no sound or particles,
        /// and each tile is set back to null.
        /// </summary>
        public void ClearBallsFromGrid()
        {
            // Go through the grid and remove any balls
            for ( int x = 0; x < _grid.MapSize.X; x++ )
            {
                for ( int y = 0; y < _grid.MapSize.Y; y++ )
                {
                    if ( _grid.GetTileByGridCoords( x, y ).Object != null )
                    {
                        BallComponent ball = _grid.GetTileByGridCoords( x, y ).Object as BallComponent;
                                DeleteBallFromScene( false , false , false , ball );

                        _grid.GetTileByGridCoords( x, y ).Object = null;
                    }
                }
            }
        }

        /// <summary>
        /// Always removes at index 0 until the lists are empty. RemoveLightFromScene is called once
        /// for each connection in a group, before that connection is removed.
        /// </summary>
        public void ClearConnections()
        {
            while ( _connectionGroups.Count > 0 )
            {
                while ( _connectionGroups[0].Connections.Count > 0 )
                {
                    _connectionGroups[0].Connections[0].DeleteElectricitySprites();
                    _connectionGroups[0].RemoveLightFromScene();
                    _connectionGroups[0].Connections.RemoveAt( 0 );
                }

                _connectionGroups.RemoveAt(0);
            }
        }

        /// <summary>
        /// Puts the board back to its starting state while keeping wins and losses. It calls
        /// _controller.ResetController, so it needs a controller. It ends Paused, like a new board.
        /// </summary>
        public void ResetBoard()
        {
            Screen.HUD.ResetHUD();
            
            ClearControlledFallGroup(true);
            ClearFallGroups();
            ClearConnections();
            ClearBallsFromGrid();
            ScoreManager.ResetScores();
            _ResetLights();
            _controller.ResetController();
            _tilesToCheck.Clear();
            _boardState = BoardState.Paused;
            _ballSpawnController.Reset();
            WaitingForWin = false;
            _timer = 0;
        }

        public void PlaceFallGroupInGrid( FallGroup fallGroup )
        {
            for ( int i = 0; i < fallGroup.Balls.Count; i++ )
            {
                PlaceBallInGrid( fallGroup.Balls[i] );
            }
        }

        /// <summary>
        /// A ball inside the grid is snapped to its tile's centre. For example, with tile size
        /// (40,40), top-left extent (100,50) and grid position (2,3): (80,120) + (20,20) + (100,50)
        /// = (200,190). The tile is then queued for the connection check.
        /// </summary>
        public void PlaceBallInGrid( BallComponent ball )
        {
            SpriteInfo ballSprite = ball.BallSpriteInfo;

            if ( _grid.IsPositionOnGrid( ballSprite.Position ) )
            {
                GridTile tile = _grid.PickTile( ballSprite.Position );
                ballSprite.Position = tile.GridPosition * _grid.TileSize + _grid.TileSize / 2f + this._topLeftBoardExtent;
                tile.Object = ball;
                _tilesToCheck.Add( tile );
                return;
            }

            // ball is on the clawController
            DeleteBallFromScene( true, true, true, ball );
        }

        /// <summary>
        /// Plays only the effects asked for, then removes the ball's sprite by its key. Setting
        /// ball to null affects only this parameter, so callers clear grid tiles and group lists
        /// themselves. A null ball does nothing.
        /// </summary>
        public void DeleteBallFromScene( bool useSmokeParticle , bool useGlassParticle , bool useSparkParticle , BallComponent ball )
        {
            if ( ball != null )
            {
                if( useSmokeParticle )
                {
                    BeamMachineGame.Instance.ParticleManager.ParticleGroupings["smoke"].AddParticles( ball.BallSpriteInfo.Position );
                }
                if( useGlassParticle )
                {
                    SoundManager.Instance.PlaySound( "inGameSG", "ballPop" );
                    BeamMachineGame.Instance.ParticleManager.ParticleGroupings["glass"].AddParticles( ball.BallSpriteInfo.Position );
                }
                if( useSparkParticle )
                {
                    SoundManager.Instance.PlaySound( "inGameSG", "sparks" );
                    BeamMachineGame.Instance.ParticleManager.ParticleGroupings["spark"].AddParticles( ball.BallSpriteInfo.Position, ball.Type );
                }

                _screen.DynamicSpriteInfoDictionary.Remove(ball.Key);

                ball = null;
            }
        }

        /// <summary>
        /// Replaces any previous pair. Whichever ball UpdateBottomBall picks as the bottom one
        /// becomes MainBall, and the second ball starts above it.
        /// </summary>
        public void InitControlledFallGroup( BallComponent mainBall, BallComponent secondaryBall)
        {
            if ( _controlledFallGroup.Balls.Count != 0 )
            {
                _controlledFallGroup.Balls.Clear();
            }

            _controlledFallGroup.Balls.Add( mainBall );
            _controlledFallGroup.Balls.Add( secondaryBall );
            _controlledFallGroup.UpdateBottomBall();
            _controlledFallGroup.MainBall = _controlledFallGroup.BottomBall;
            _controlledFallGroup.SecondBallDirection = Direction.Up;
        }

        /// <summary>
        /// Only pauses the state machine; lights, balls and counters are left as they are.
        /// </summary>
        public void EndGame()
        {
            _boardState = BoardState.Paused;
        }

        #region LOSS & WIN HANDLING
        /// <summary>
        /// Records the loss, blacks out the board light, stops the gray-ball lights and siren, and
        /// breaks every ball. GameOver then stops all state handling in Update.
        /// </summary>
        public void InitializeLoss()
        {
            _boardLosses++;

            _boardLight.DiffuseColor = Vector3.Zero;
            _TurnOffGrayBallLight();

            ClearConnections();
            ClearControlledFallGroup(true);
            _BreakAllBalls();

            _timer = 0;
            _boardState = BoardState.GameOver;
            _didWin = false;
        }

        /// <summary>
        /// Unlike a loss, this does not change the state. WaitingForWin lets Update finish the
        /// current fall and then move to GameOver. The board light is brightened from 0.5 to 3 on
        /// each channel.
        /// </summary>
        public void InitializeWin()
        {
            _boardWins++;
            _boardLight.DiffuseColor = Vector3.One * 3;
            _timer = 0;
            WaitingForWin = true;
            _didWin = true;
        }
        #endregion LOSS & WIN

        /// <summary>
        /// An index inside 0 to MAX_CONTROLLERS-1 gives a human player's controller. Any other
        /// value gives an AI controller, created with index -1. Both receive half a tile's height.
        /// </summary>
        public void SetupController( int controllerIdx )
        {
            if ( controllerIdx >= 0 && controllerIdx < GameManager.MAX_CONTROLLERS )
            {
                _controller = new PlayerController( this, _controlledFallGroup, _grid.TileSize.Y / 2f, controllerIdx );
            }
            else
            {
                _controller = new AIController( this, _controlledFallGroup, _grid.TileSize.Y / 2f, -1 );
            }
        }

        #region COMBO SPRITE
        /// <summary>
        /// Levels below 2 show nothing. Otherwise the stamp and its text, for example "3x" for
        /// level 3, become visible at zero opacity and fade in through _AnimateComboSprite. The
        /// colour is blue for 2, blue-violet for 3, violet for 4 and red for 5 or more.
        /// </summary>
        public void ShowComboSprite(int comboLevel)
        {
            if(comboLevel < 2)
            {
                return;
            }

            _comboText.Text = comboLevel + "x";
            _comboText.Visible = true;
            _comboText.VisibilityLevel = 0.0f;

            _comboSprite.Visible = true;
            _comboSprite.VisibilityLevel = 0.0f;
            switch(comboLevel)
            {
                case 2:
                    _comboSprite.Color = Color.Blue;
                    break;
                case 3:
                    _comboSprite.Color = Color.BlueViolet;
                    break;
                case 4:
                    _comboSprite.Color = Color.Violet;
                    break;
                default:
                    _comboSprite.Color = Color.Red;
                    break;
            }
        }

        /// <summary>
        /// Growth is per frame: the stamp grows 3% and the text 6% each call, whatever dt is.
        /// Lerp(a, b, t) gives a + (b - a) * t. Fading in, at t of about 0.0167, the opacity goes
        /// from 0 to 1 - 0.233 = 0.767, then to about 0.95 on the next frame.
        /// </summary>
        private void _AnimateComboSprite(float dt)
        {
            _timeComboSpriteVisible += dt;
            _comboSprite.Size *= 1.03f;
            _comboText.Size *= 1.06f;
            if(_timeComboSpriteVisible < 0.25f)
            {
                _comboSprite.VisibilityLevel = MathHelper.Lerp(1.0f, _comboSprite.VisibilityLevel, 0.25f - _timeComboSpriteVisible);
                // The text copies the stamp's newly updated opacity, so the two fade together.
                _comboText.VisibilityLevel = MathHelper.Lerp(1.0f, _comboSprite.VisibilityLevel, 0.25f - _timeComboSpriteVisible);
            }
            else
            {
                // After 0.25 s the opacity is pulled toward 0 by a factor of 1 - t. From 1.0 at t
                // = 0.267 it drops to about 0.73, then about 0.53, and so on, until it falls below
                // 0.1.
                _comboSprite.VisibilityLevel = MathHelper.Lerp(0.0f, _comboSprite.VisibilityLevel, 1.0f - _timeComboSpriteVisible);
                _comboText.VisibilityLevel = MathHelper.Lerp(0.0f, _comboSprite.VisibilityLevel, 1.0f - _timeComboSpriteVisible);

                // Hides both and restores the starting sizes and the timer, ready for the next
                // ShowComboSprite.
                if(_comboSprite.VisibilityLevel < 0.1f)
                {
                    _comboSprite.Visible = false;
                    _comboSprite.Size = Vector2.One * 0.5f;
                    _comboSprite.VisibilityLevel = 0.0f;
                    _comboText.Visible = false;
                    _comboText.VisibilityLevel = 0.0f;
                    _comboText.Size = Vector2.One;
                    _timeComboSpriteVisible = 0.0f;
                }
            }
        }
        #endregion COMBO SPRITE

        /// <summary>
        /// Restores the board light's starting grey of 0.5 per channel and stops the gray-ball
        /// alarm.
        /// </summary>
        private void _ResetLights()
        {
            _boardLight.DiffuseColor = new Vector3( 0.5f, 0.5f, 0.5f );
            _TurnOffGrayBallLight();
        }

        /// <summary>
        /// Tile size is the board texture size divided by the tile count on each axis. For example,
        /// a 400×800 texture on a 6×12 grid gives tiles of about 66.7×66.7 pixels.
        /// </summary>
        protected void _CreateGrid()
        {
            _grid = new Grid();
            _grid.MapSize = _gridSize;
            Texture2D boardTexture = _screen.Owner.TextureDictionary[_boardSprite.SpriteName];
            _grid.TileSize = new Vector2( boardTexture.Width, boardTexture.Height ) / _gridSize;
            _grid.CreateGridTiles();
        }

        /// <summary>
        /// Builds the gray-ball warning lamp: an always-visible lamp sprite, an "on" overlay that
        /// starts hidden, and two spotlights with zero diffuse colour, so they light nothing until
        /// _SetupGrayBallLightsForRotation colours them. Board 1's set sits on the left; any other
        /// board's is mirrored on the right.
        /// </summary>
        protected void _SetupGrayBallLights()
        {
            SpriteInfo grayBallLight = new SpriteInfo();
            grayBallLight.SpriteName = "GrayBallLight";
            grayBallLight.Depth = 0.05f;

            SpriteInfo grayBallLightOn = new SpriteInfo();
            grayBallLightOn.Visible = false;
            grayBallLightOn.Depth = 0.04f;
            grayBallLightOn.SpriteName = "GrayBallLightOn";

            SpotLight grayBallSpotLight = new SpotLight();
            SpotLight grayBallSpotLight2 = new SpotLight();

            if(_boardNum == 1)
            {
                grayBallSpotLight.Position = new Vector3( 5.65f, 2f, 0.2f );
                grayBallSpotLight2.Position = new Vector3( 5.65f, 2f, 0.2f );
                grayBallLight.Position = new Vector2( 83, 162 );
                grayBallLightOn.Position = new Vector2( 83, 162 );

            }
            else
            {
                grayBallSpotLight.Position = new Vector3( -5.65f, 2f, 0.2f );
                grayBallSpotLight2.Position = new Vector3( -5.65f, 2f, 0.2f );
                grayBallLight.Position = new Vector2( 1197, 162 );
                grayBallLightOn.Position = new Vector2( 1197, 162 );
            }

            grayBallSpotLight.Radius = 2f;
            grayBallSpotLight.DiffuseColor = new Vector3( 0, 0, 0 );
            grayBallSpotLight.FalloffStrength = 1.0f;
            grayBallSpotLight.FillLight = true;
            grayBallSpotLight.Angle = 120f;
            grayBallSpotLight.Volume = 0.0f;
            grayBallSpotLight.Direction = new Vector3( 1, 0, 0.5f );

            grayBallSpotLight2.Radius = 2f;
            grayBallSpotLight2.DiffuseColor = new Vector3( 0, 0, 0 );
            grayBallSpotLight2.FalloffStrength = 1.0f;
            grayBallSpotLight2.Angle = 120f;
            grayBallSpotLight2.Volume = 0.0f;
            grayBallSpotLight2.Direction = new Vector3( -1, 0, 0.5f );

            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Submit(grayBallSpotLight);
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Submit(grayBallSpotLight2);

            // _SetupGrayBallLightsForRotation and _TurnOffGrayBallLight look the overlay up again
            // by this same key.
            _screen.DynamicSpriteInfoDictionary.Add( "board"+_boardNum+"GrayBallLight", grayBallLight );
            _screen.DynamicSpriteInfoDictionary.Add( "board"+_boardNum+"GrayBallLightOn", grayBallLightOn );
            _grayBallLights[0] = grayBallSpotLight;
            _grayBallLights[1] = grayBallSpotLight2;
        }

        /// <summary>
        /// Centres the grid on the board sprite. For example, with position (260,370), map (6,12)
        /// and tile (40,40), the half-extent is (120,240), so the corners are (140,130) and
        /// (380,610).
        /// </summary>
        protected void _PositionBoardGrid()
        {
            SpriteInfo boardSprite = _boardSprite;
            _grid.Position = boardSprite.Position;

            _topLeftBoardExtent = _grid.Position - 0.5f * _grid.MapSize * _grid.TileSize;
            _bottomRightBoardExtent = _grid.Position + 0.5f * _grid.MapSize * _grid.TileSize;

            _SetupBoardLight();
        }

        /// <summary>
        /// The board light is mirrored in x between the two boards, so it points in toward the play
        /// area, and it is handed to the scene's light manager.
        /// </summary>
        private void _SetupBoardLight()
        {
            _boardLight = new SpotLight();

            if ( _boardNum == 1 )
            {
                _boardLight.Position = new Vector3( 4.0f, 1.15f, -6.0f );
                _boardLight.Direction = new Vector3(-0.15f, -0.25f, 0.95f  );
            }
            else
            {
                _boardLight.Position = new Vector3( -4.0f, 1.15f, -6.0f );
                _boardLight.Direction = new Vector3(0.15f, -0.25f, 0.95f );
            }
            
            _boardLight.Radius = 9.5f;
            _boardLight.Intensity = 2;
            _boardLight.DiffuseColor = Vector3.One * .5f;
            _boardLight.FillLight = false;
            _boardLight.Angle = 68f;
            _boardLight.Volume = 1.6f;

            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Submit( _boardLight );
        }

        private void _InitScoreManager()
        {
            _scoreManager = new ScoreManager(this);
        }

        private void _InitConnChecker()
        {
            _connChecker = new BoardConnectionChecker(this);
        }

        /// <summary>
        /// The combo stamp and text are centred on the board. Their keys include the board number
        /// so both boards can register them.
        /// </summary>
        private void _InitComboSprite()
        {
            _comboSprite = new SpriteInfo();
            _comboSprite.Depth = 0.1f;
            _comboSprite.SpriteName = "comboStamp";
            _comboSprite.Size = Vector2.One * 0.5f;
            _comboSprite.Position = _boardSprite.Position;
            _comboSprite.Visible = false;

            GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Add("comboSprite"+_boardNum, _comboSprite);

            _comboText = new TextInfo();
            _comboText.Alignment = WeltaLia.Fonts.TextAlignment.Center;
            _comboText.Position = _boardSprite.Position;
            _comboText.Rotation = 0.35f;
            _comboText.Visible = false;
            _comboText.Text = String.Empty;
            _comboText.Color = Color.Yellow;

            GameManager.Instance.PlayScreen.TextInfoDictionary.Add("comboText" + _boardNum, _comboText);
        }

        #region GRAY BALL LIGHTING & ROTATION
        /// <summary>
        /// Shows the lit overlay, colours both spotlights red, sets the rotation flag so Update
        /// does not repeat this, and starts the siren.
        /// </summary>
        private void _SetupGrayBallLightsForRotation()
        {
            SpriteInfo grayBallLightOn = _screen.DynamicSpriteInfoDictionary[ "board"+_boardNum+"GrayBallLightOn" ];
            grayBallLightOn.Visible = true;
            _grayBallLights[0].DiffuseColor = _grayBallLightDiffuseColor;
            _grayBallLights[1].DiffuseColor = _grayBallLightDiffuseColor;
            _rotateGrayBallLight = true;
            _siren = BeamMachine.SoundManager.Instance.PlaySound("inGameSG","siren");
        }

        /// <summary>
        /// Sweeps the two lights around in opposite directions at 20 radians per second. Once no
        /// gray balls remain, they keep turning for just over a second and then switch off.
        /// </summary>
        private void _RotateGrayBallLights( GameTime gametime )
        {
            float elapsedTimeMS = (float) gametime.ElapsedGameTime.TotalMilliseconds;
            _currentRotation += elapsedTimeMS / 50;

            float cos = (float) Math.Cos( _currentRotation );
            float sin = (float) Math.Sin( _currentRotation );

            _grayBallLights[0].Direction = new Vector3( cos, sin, 0.5f );
            _grayBallLights[1].Direction = new Vector3( -cos, -sin, 0.5f );

            if ( _grayBalls.Count == 0 )
            {
                _turnOffTimer += elapsedTimeMS / 1000;

                if ( _turnOffTimer > 1 )
                {
                    _TurnOffGrayBallLight();
                }
            }
        }

        /// <summary>
        /// Hides the overlay, blacks out both spotlights, clears the rotation flag and timer, and
        /// stops and disposes the siren if it is still live. Reset, loss, game over and the end of
        /// the rotation all come here.
        /// </summary>
        private void _TurnOffGrayBallLight()
        {
            SpriteInfo grayBallLightOn = _screen.DynamicSpriteInfoDictionary["board" + _boardNum + "GrayBallLightOn"];
            grayBallLightOn.Visible = false;
            _grayBallLights[0].DiffuseColor = Vector3.Zero;
            _grayBallLights[1].DiffuseColor = Vector3.Zero;
            _rotateGrayBallLight = false;
            _turnOffTimer = 0;
            if ( _siren != null && !_siren.IsDisposed )
            {
                _siren.Stop( AudioStopOptions.Immediate );
                _siren.Dispose();
            }
        }
        #endregion GRAY BALL LIGHTING & ROTATION

        /// <summary>
        /// Pauses the siren only while it is playing. The disposed check keeps a stopped cue from
        /// being touched.
        /// </summary>
        public void PauseSirenSound()
        {
            if (_siren != null && !_siren.IsDisposed && _siren.IsPlaying)
                _siren.Pause();
        }

        public void UnPauseSirenSound()
        {
            if (_siren != null && !_siren.IsDisposed && _siren.IsPaused)
                _siren.Resume();
        }

        /// <summary>
        /// Pauses the hum of every connection in every group. UnPauseConnectionHumSound mirrors it.
        /// </summary>
        public void PauseConnectionHumSound()
        {
            for (int n = 0; n < _connectionGroups.Count; ++n)
            {
                for (int i = 0; i < _connectionGroups[n].Connections.Count; ++i)
                {
                    _connectionGroups[n].Connections[i].PauseConnectionHumSound();
                }
            }
        }

        public void UnPauseConnectionHumSound()
        {
            for (int n = 0; n < _connectionGroups.Count; ++n)
            {
                for (int i = 0; i < _connectionGroups[n].Connections.Count; ++i)
                {
                    _connectionGroups[n].Connections[i].UnPauseConnectionHumSound();
                }
            }

        }
    }
}
