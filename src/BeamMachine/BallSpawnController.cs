/*
 * Runs the two claws that carry each pair of colored balls onto one board, and that board's queue
 * of gray penalty balls. ProcessTick advances a control timer, moves each claw according to its
 * own ClawState, then steps the gray-ball drop states. The claws swap roles through DropBalls and
 * _ChangeActiveClaw, so one claw releases its pair while the other is refilled from
 * GameManager.Instance.BallGroups at _ballIndex. SpawnGrayBalls queues gray balls in pairs, a real
 * ball plus a small display ball. DropGrayBalls later turns the real ones into column FallGroups
 * on the board.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WeltaLia;

namespace BeamMachine
{
    // This class is basically a wrapper around two Claw instances.
    // It is responsible for moving the claw objects around and telling them to spawn balls when necessary.
    public class BallSpawnController
    {
        /// <summary>
        /// Steps of a gray-ball drop, advanced once per tick by _DetermineGrayBallSpawnAction. Idle
        /// keeps the display column settling, and RaisingToDropPosition moves the display balls
        /// until they pass a threshold. The two dropper states last one tick each before the active
        /// claw is sent back.
        /// </summary>
        public enum GrayBallDropState
        {
            Idle,
            RaisingToDropPosition,
            LowerGrayBallDropper,
            RaiseGrayBallDropper
        }
        /// <summary>
        /// Read by HasMinControlTimeExpired, in the same units as the dt passed to ProcessTick; the
        /// timer restarts on every claw swap and on Reset.
        /// </summary>
        public const float MIN_CLAW_CONTROL_TIME = 1.0f;
        /// <summary>
        /// Subtracted from the computed drop point in the constructor to get the claw's resting
        /// spawn position.
        /// </summary>
        public const int CLAW_TO_BALL_OFFSET_Y = 90;

        BoardComponent _board;
        /// <summary>
        /// Point the active claw descends to when releasing; setting it through
        /// CurrentBallSpawnPosition also moves the laser sprite.
        /// </summary>
        Vector2 _currentBallSpawnPosition;
        /// <summary>
        /// Kept 250 units above the spawn position; a claw rises here after releasing its pair.
        /// </summary>
        Vector2 _activeClawOffscreenTarget;
        Vector2 _secondaryClawOffscreenTarget;
        Vector2 _secondaryClawOnscreenTarget;
        /// <summary>
        /// Where the active claw waits while gray balls drop, 100 units back toward the spawn
        /// column from the secondary claw's spot.
        /// </summary>
        Vector2 _activeClawOffboardTarget;
        /// <summary>
        /// Anchor of the display column of gray balls; only the sign of X differs between board 1
        /// and other boards.
        /// </summary>
        Vector2 _firstGrayBallPosition;
        GrayBallDropState _grayBallDropState;
        /// <summary>
        /// Display-only gray balls, added one-for-one with _board.GrayBalls by SpawnGrayBalls and
        /// cleared with them.
        /// </summary>
        List<BallComponent> _fakeGrayBalls;
        /// <summary>
        /// Index into GameManager.Instance.BallGroups of the group most recently loaded or about to
        /// be loaded into a claw.
        /// </summary>
        int _ballIndex = 0;
        int _numGrayBallsToShow;
        Vector2 _defaultBallSpawnPosition;
        Claw[] _claws = new Claw[2];
        float _clawControlTime = 0f;
        SpriteInfo _laser;

        public BallSpawnController(BoardComponent board)
        {
            _board = board;
            // hardcoded to make first ball drop aligned properly
            float x = _board.TopLeftBoardExtent.X + 3f * _board.Grid.TileSize.X - _board.Grid.TileSize.X / 2f;
            float y = _board.TopLeftBoardExtent.Y - _board.Grid.TileSize.Y * 1.5f;
            _defaultBallSpawnPosition = new Vector2(x, y) - new Vector2(0f, CLAW_TO_BALL_OFFSET_Y);
            _currentBallSpawnPosition = _defaultBallSpawnPosition;

            _activeClawOffscreenTarget = _currentBallSpawnPosition + new Vector2(0f, -250f);

            _fakeGrayBalls = new List<BallComponent>();

            _laser = new SpriteInfo();
            _laser.SpriteName = "laser";
            _laser.Depth = 0.8f;
            _laser.Position = _currentBallSpawnPosition;
            // Keyed by board number, so each board owns one laser entry.
            GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Add("laser" + _board.BoardNum, _laser);


            // Board 1 keeps its spare claw 275 units to the right; other boards keep it 225 units
            // to the left. The off-board wait point sits 100 units back toward the spawn column in
            // both cases.
            if (_board.BoardNum == 1)
            {
                _secondaryClawOnscreenTarget = _defaultBallSpawnPosition + new Vector2(275f, -20f);
                _activeClawOffboardTarget = _secondaryClawOnscreenTarget + new Vector2(-100f, 0);
                _firstGrayBallPosition = new Vector2(5.7f, -3.8f);
            }
            else
            {
                _secondaryClawOnscreenTarget = _defaultBallSpawnPosition + new Vector2(-225f, -20f);
                _activeClawOffboardTarget = _secondaryClawOnscreenTarget + new Vector2(100f, 0);
                _firstGrayBallPosition = new Vector2(-5.7f, -3.8f);
            }

            _numGrayBallsToShow = 8;
            _grayBallDropState = GrayBallDropState.Idle;

            // The spare claw hides 150 units above its on-screen spot and drops from there after
            // being refilled.
            _secondaryClawOffscreenTarget = _secondaryClawOnscreenTarget + new Vector2(0, -150f);

            // set up claws
            _SetupClaws();
            // _PlaceInitialBallsInClaws reads _claws and their sprites, so it must run after
            // _SetupClaws.
            _PlaceInitialBallsInClaws();

            // Both claws start above the screen; DropClawsDuringInit brings them down.
            _claws[0].SetPosition(_activeClawOffscreenTarget);
            _claws[1].SetPosition(_secondaryClawOffscreenTarget);
        }

        /// <summary>
        /// Becomes true once 1.0 has passed since the last claw swap or Reset.
        /// </summary>
        public bool HasMinControlTimeExpired { get { return _clawControlTime >= MIN_CLAW_CONTROL_TIME; } }

        public BoardComponent Board { get { return _board; } }

        public Vector2 CurrentBallSpawnPosition
        {
            get
            {
                return _currentBallSpawnPosition;
            }
            set
            {
                _currentBallSpawnPosition = value;
                // Keeps the laser drawn at the new spawn point.
                _laser.Position = _currentBallSpawnPosition;
            }
        }
        /// <summary>
        /// SlideToActive never leaves that state by itself in _DetermineClawAction, so this stays
        /// true while the active claw waits at the spawn column. It turns false once a drop starts.
        /// </summary>
        public bool CanMoveClaw
        {
            get
            {
                return ActiveClaw.State == Claw.ClawState.SlideToActive || ActiveClaw.State == Claw.ClawState.SlideToActiveOffBoard;

            }
        }

        /// <summary>
        /// Only claw 0's flag is tested: claw 0 counts as active whenever its flag is set, and claw
        /// 1 is returned otherwise. The setter replaces whichever slot the getter would return.
        /// </summary>
        public Claw ActiveClaw
        {
            get
            {
                return _claws[0].IsActive ? _claws[0] : _claws[1];
            }
            set
            {
                if (_claws[0].IsActive)
                    _claws[0] = value;
                else
                    _claws[1] = value;
            }
        }

        public Claw SecondaryClaw
        {
            get
            {
                return _claws[0].IsActive ? _claws[1] : _claws[0];
            }
        }

        /// <summary>
        /// _ballIndex must be zero before _ResetClaws, because refilling the claws reads BallGroups
        /// starting at that index.
        /// </summary>
        public void Reset()
        {
            _ballIndex = 0;
            _clawControlTime = 0f;
            _ResetGrayBalls();
            _ResetClaws();
        }

        /// <summary>
        /// Removes the real queued gray balls from the scene and the list, then unregisters the
        /// display balls' sprites. Both lists end empty and the drop state returns to Idle.
        /// </summary>
        void _ResetGrayBalls()
        {
            _grayBallDropState = GrayBallDropState.Idle;

            while (_board.GrayBalls.Count > 0)
            {
                _board.DeleteBallFromScene(false, false, false, _board.GrayBalls[0]);
                _board.GrayBalls.RemoveAt(0);
            }

            while (_fakeGrayBalls.Count > 0)
            {
                _board.Screen.DynamicSpriteInfoDictionary.Remove(_fakeGrayBalls[0].Key);
                _fakeGrayBalls.RemoveAt(0);
            }
        }

        void _ResetClaws()
        {
            // Sets the field directly, so the laser is moved separately two lines below.
            _currentBallSpawnPosition = _defaultBallSpawnPosition;
            _activeClawOffscreenTarget = _currentBallSpawnPosition + new Vector2(0f, -250f);
            _laser.Position = _currentBallSpawnPosition;

            // The old pairs are removed from the scene before _PlaceInitialBallsInClaws creates
            // and registers fresh ones.
            _board.DeleteBallFromScene(false, false, false, _claws[0].MainBall);
            _board.DeleteBallFromScene(false, false, false, _claws[0].SecondaryBall);
            _board.DeleteBallFromScene(false, false, false, _claws[1].MainBall);
            _board.DeleteBallFromScene(false, false, false, _claws[1].SecondaryBall);

            _claws[0].SetPosition(_activeClawOffscreenTarget);
            _claws[1].SetPosition(_secondaryClawOffscreenTarget);

            _claws[0].State = Claw.ClawState.Idle;
            _claws[1].State = Claw.ClawState.Idle;
            // After a reset claw 0 is always the active claw and claw 1 the spare, both with a
            // paused sprite on frame 0.
            _claws[0].IsActive = true;
            _claws[1].IsActive = false;
            _claws[0].ClawSprite.SetFrame(0);
            _claws[1].ClawSprite.SetFrame(0);
            _claws[0].ClawSprite.IsPaused = true;
            _claws[1].ClawSprite.IsPaused = true;

            _PlaceInitialBallsInClaws();
        }

        public void InitializePlayScreenPositions()
        {
        }
        /// <summary>
        /// Claws move before the gray-ball step, so a claw state set by the gray-ball step takes
        /// effect on the next tick.
        /// </summary>
        public void ProcessTick(float dt)
        {
            _clawControlTime += dt;
            _DetermineClawAction(dt);
            _DetermineGrayBallSpawnAction(dt);
        }

        /// <summary>
        /// The name is matched case-insensitively and only "active" is recognised; any other name
        /// leaves both claws unchanged.
        /// </summary>
        public void SetClawState(string claw, Claw.ClawState state)
        {
            claw = claw.ToLower();

            // identify claws
            if (claw == "active")
            {
                if (_claws[0].IsActive)
                    _claws[0].State = state;
                else
                    _claws[1].State = state;
            }
        }

        /// <summary>
        /// Each case either keeps working toward a target or moves to the next state, so a full
        /// drop spans several ticks.
        /// </summary>
        void _DetermineGrayBallSpawnAction(float dt)
        {
            switch (_grayBallDropState)
            {
                case GrayBallDropState.Idle:
                    _SlideGrayBallsIntoPosition(dt);
                    break;

                case GrayBallDropState.RaisingToDropPosition:
                    _InitializeGrayBallDrop(dt);
                    break;

                case GrayBallDropState.LowerGrayBallDropper:
                    // Lowering takes a single tick here; the state only marks that the board has
                    // just entered BallsFall.
                    _grayBallDropState = GrayBallDropState.RaiseGrayBallDropper;
                    break;

                case GrayBallDropState.RaiseGrayBallDropper:
                    // Brings the active claw back from its off-board wait to follow the spawn
                    // column again.
                    ActiveClaw.State = Claw.ClawState.SlideToActive;          
                    _grayBallDropState = GrayBallDropState.Idle;
                    break;
            }
        }

        /// <summary>
        /// Moves all display balls by 8 units per second in +Y until the last one reaches Y 3.8.
        /// Settled at Y -3.4, that ball needs 7.2 / 8 = 0.9 seconds. The index uses
        /// _board.GrayBalls.Count, so the two lists must be the same length and non-empty.
        /// </summary>
        void _InitializeGrayBallDrop(float dt)
        {
            if (_fakeGrayBalls[_board.GrayBalls.Count - 1].BallSpriteInfo.Position.Y < 3.8f)
            {
                for (int i = 0; i < _fakeGrayBalls.Count; i++)
                {
                    _fakeGrayBalls[i].BallSpriteInfo.Position += new Vector2(0, 8 * dt);
                }
            }
            else
            {
                // Once past the threshold the display sprites are unregistered and the real balls
                // are handed to the board as falling groups.
                for (int i = 0; i < _fakeGrayBalls.Count; i++)
                {
                    _board.Screen.DynamicSpriteInfoDictionary.Remove(_fakeGrayBalls[i].Key);
                }
                _fakeGrayBalls.Clear();
                _SetupGrayBallFallGroups();
                _board.CurrentState = BoardComponent.BoardState.BallsFall;
                _grayBallDropState = GrayBallDropState.LowerGrayBallDropper;
            }
        }
        /// <summary>
        /// Empties _board.GrayBalls into up to six column FallGroups, filling whole rows while six
        /// or more remain and scattering the rest over distinct random columns. With 14 balls: rows
        /// 1 and 2 take 6 each, then the last 2 go to two different random columns in row 3.
        /// </summary>
        void _SetupGrayBallFallGroups()
        {
            Random rnd = new Random();
            int rowNumber = 1;
            int ball_counter = 0;
            float x, y;
            
            // list to keep track of which columns we've used
            List<int> filledChoices = new List<int>();

            FallGroup[] columnGroups = new FallGroup[6];

            while (_board.GrayBalls.Count > 0)
            {
                // ball_counter is 0 before any random placement, so a full row runs exactly when 6
                // or more remain. Once scattering starts, both sides drop by one per ball and it
                // continues to the end.
                if (_board.GrayBalls.Count < 6 - ball_counter)
                {
                    // 0-5 inclusibilty
                    int choice = 0;
                    // At most 5 balls are scattered, so an unused column always exists among the
                    // six and the loop ends.
                    do
                    {
                        choice = rnd.Next(0, 6);
                    } while (filledChoices.Contains(choice));
                    filledChoices.Add(choice);
                    
                    if (columnGroups[choice] == null)
                    {
                        columnGroups[choice] = new FallGroup();
                    }
                    // hardcoding some numbers since these are adjusted based on screen resolution.
                    x = _board.TopLeftBoardExtent.X + (_board.Grid.TileSize.X / 2) + (_board.Grid.TileSize.X * choice);
                    // Row 1 starts at Y -70 and each later row sits one tile further into negative
                    // Y.
                    y = -70 - (_board.Grid.TileSize.Y * (rowNumber - 1));
                    _board.GrayBalls[0].BallSpriteInfo.Position = new Vector2(x, y);
                    _board.GrayBalls[0].BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;
                    columnGroups[choice].Balls.Add(_board.GrayBalls[0]);
                    _board.GrayBalls.RemoveAt(0);
                    ball_counter++;
                }
                else
                {
                    // if we don't have enough balls to have any randomness just fill em up bub
                    for (int i = 0; i < 6; i++)
                    {
                        if (columnGroups[i] == null)
                        {
                            columnGroups[i] = new FallGroup();
                        }
                        // hardcoding some numbers since these are adjusted based on screen resolution.
                        x = _board.TopLeftBoardExtent.X + (_board.Grid.TileSize.X / 2) + (_board.Grid.TileSize.X * i);
                        y = -70 - (_board.Grid.TileSize.Y * (rowNumber - 1));
                        _board.GrayBalls[0].BallSpriteInfo.Position = new Vector2(x, y);
                        _board.GrayBalls[0].BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;
                        columnGroups[i].Balls.Add(_board.GrayBalls[0]);
                        _board.GrayBalls.RemoveAt(0);
                        ball_counter++;
                    }
                    ball_counter = 0;
                    rowNumber++;

                }
            }

            // Only columns that received balls become fall groups, added in column order.
            for (int i = 0; i < 6; i++)
            {
                if (columnGroups[i] != null && columnGroups[i].Balls.Count > 0)
                {
                    _board.FallGroups.Add(columnGroups[i]);
                }
            }

            // All balls were moved into groups, so this reports a count of zero.
            _board.Screen.HUD.UpdateGrayBallCount("" + _board.GrayBalls.Count, _board.BoardNum);

        }

        /// <summary>
        /// Each lerp moves a fixed fraction of the remaining distance per tick (dt times the
        /// factor). A claw at Y -200 heading to 50 with dt 1/60 and factor 3 moves 12.5 units on
        /// the first tick. Arrival is checked on one axis only, then the claw snaps exactly onto
        /// the target.
        /// </summary>
        void _DetermineClawAction(float dt)
        {
            for (int i = 0; i < _claws.Length; i++)
            {
                switch (_claws[i].State)
                {
                    // Descends to the spawn point; on arrival DropBalls releases the pair and
                    // swaps claw roles, which puts this claw into RaiseFromActive.
                    case Claw.ClawState.DropToReleaseBalls:
                        _claws[i].SetPosition(Vector2.Lerp(_claws[i].ClawSprite.Position,
                                                           _currentBallSpawnPosition,
                                                           dt * 10f));
                        if (MathHelper.Distance(_currentBallSpawnPosition.Y, _claws[i].ClawSprite.Position.Y) < 0.05f)
                        {
                            _claws[i].SetPosition(_currentBallSpawnPosition);
                            DropBalls();
                        }
                        break;

                    // On reaching the top, the sprite is paused on frame 0, ending the open
                    // animation started in DropBalls.
                    case Claw.ClawState.RaiseFromActive:
                        _claws[i].SetPosition(Vector2.Lerp(_claws[i].ClawSprite.Position,
                                                           _activeClawOffscreenTarget,
                                                           dt * 8f));
                        if (MathHelper.Distance(_activeClawOffscreenTarget.Y, _claws[i].ClawSprite.Position.Y) < 0.05f)
                        {
                            _claws[i].SetPosition(_activeClawOffscreenTarget);
                            _claws[i].State = Claw.ClawState.MoveToInactiveOffscreen;
                            _claws[i].ClawSprite.SetFrame(0);
                            _claws[i].ClawSprite.IsPaused = true;
                        }
                        break;

                    // Follows the spawn X at the spare claw's height and never changes state here,
                    // so it tracks later spawn moves until a drop starts.
                    case Claw.ClawState.SlideToActive:
                        _claws[i].SetPosition(Vector2.Lerp(_claws[i].ClawSprite.Position, new Vector2(_currentBallSpawnPosition.X, _secondaryClawOnscreenTarget.Y), dt * 3f));
                        if (MathHelper.Distance(_currentBallSpawnPosition.X, _claws[i].ClawSprite.Position.X) < 0.05f)
                        {
                            _claws[i].SetPosition(new Vector2(_currentBallSpawnPosition.X, _secondaryClawOnscreenTarget.Y));
                        }
                        break;

                    case Claw.ClawState.SlideToActiveOffBoard:
                        _claws[i].SetPosition(Vector2.Lerp(_claws[i].ClawSprite.Position, _activeClawOffboardTarget, dt * 6f));
                        if (MathHelper.Distance(_activeClawOffboardTarget.X, _claws[i].ClawSprite.Position.X) < 0.05f)
                        {
                            _claws[i].SetPosition(_activeClawOffboardTarget);
                            _claws[i].State = Claw.ClawState.Idle;
                        }
                        break;

                    // Lasts one tick: the claw is already inactive after the swap, so
                    // _CreateNextBalls fills it, and it is moved to the spare's hiding spot.
                    case Claw.ClawState.MoveToInactiveOffscreen:
                        _CreateNextBalls();
                        _claws[i].SetPosition(_secondaryClawOffscreenTarget);
                        _claws[i].State = Claw.ClawState.DropToInactive;
                        break;

                    case Claw.ClawState.DropToInactive:
                        _claws[i].SetPosition(Vector2.Lerp(_claws[i].ClawSprite.Position, _secondaryClawOnscreenTarget, dt * 12f));
                        if (MathHelper.Distance(_secondaryClawOnscreenTarget.Y, _claws[i].ClawSprite.Position.Y) < 0.05f)
                        {
                            _claws[i].SetPosition(_secondaryClawOnscreenTarget);
                            _claws[i].State = Claw.ClawState.Idle;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds two identical four-frame claw sprites, paused, and registers them under
        /// board-numbered keys.
        /// </summary>
        void _SetupClaws()
        {
            _claws[0] = new Claw(this);
            AnimatedSpriteInfo activeClaw = new AnimatedSpriteInfo();
            activeClaw.SpriteName = "claw";
            activeClaw.Depth = 0.04f;
            activeClaw.FinalFrame = 3;
            activeClaw.StartFrame = 0;
            activeClaw.TimePerFrame = 0.016f;
            activeClaw.FramesTall = 1;
            activeClaw.FramesWide = 4;
            activeClaw.IsPaused = true;
            _claws[0].ClawSprite = activeClaw;
            SpriteInfo activeClawBase = new SpriteInfo();
            activeClawBase.Mount(activeClaw.SpriteName, Vector2.Zero);
            _claws[0].IsActive = true;

            _claws[1] = new Claw(this);
            AnimatedSpriteInfo secondClaw = new AnimatedSpriteInfo();
            secondClaw.SpriteName = "claw";
            secondClaw.Depth = 0.04f;
            secondClaw.FinalFrame = 3;
            secondClaw.StartFrame = 0;
            secondClaw.TimePerFrame = 0.016f;
            secondClaw.FramesTall = 1;
            secondClaw.FramesWide = 4;
            secondClaw.IsPaused = true;
            _claws[1].ClawSprite = secondClaw;
            new SpriteInfo();
            activeClawBase.Mount(secondClaw.SpriteName, Vector2.Zero);
            // Both flags end true here; because selectors test claw 0 first, claw 0 acts as active
            // until the first swap.
            _claws[1].IsActive = true;


            _claws[0].State = Claw.ClawState.Idle;
            _claws[1].State = Claw.ClawState.Idle;

            _board.Screen.DynamicSpriteInfoDictionary.Add("board" + _board.BoardNum + "claw0", activeClaw);
            _board.Screen.DynamicSpriteInfoDictionary.Add("board" + _board.BoardNum + "claw1", secondClaw);

        }

        /// <summary>
        /// The active claw goes up and out while the other slides in to take over. The control
        /// timer restarts, so HasMinControlTimeExpired is false again.
        /// </summary>
        void _ChangeActiveClaw()
        {
            if (_claws[0].IsActive)
            {
                _claws[0].State = Claw.ClawState.RaiseFromActive;
                _claws[0].IsActive = false;
                _claws[1].State = Claw.ClawState.SlideToActive;
                _claws[1].IsActive = true;
            }
            else
            {
                _claws[1].State = Claw.ClawState.RaiseFromActive;
                _claws[1].IsActive = false;
                _claws[0].State = Claw.ClawState.SlideToActive;
                _claws[0].IsActive = true;
            }
            _clawControlTime = 0f;
        }

        void _PlaceInitialBallsInClaws()
        {
            // Claw 0 takes BallGroups[_ballIndex] and the index advances. _CreateNextBalls then
            // loads the next group into claw 1, whose placeholder balls here are replaced.
            _claws[0].SecondaryBall = new BallComponent();
            _claws[0].MainBall = new BallComponent();
            _claws[1].SecondaryBall = new BallComponent();
            _claws[1].MainBall = new BallComponent();

            // Set up balls. Claws always start full on game load
            _claws[0].SecondaryBall.Type = GameManager.Instance.BallGroups[_ballIndex].BallOne;
            // BallOne goes into SecondaryBall and BallTwo into MainBall, the same mapping
            // _CreateNextBalls uses.
            _claws[0].MainBall.Type = GameManager.Instance.BallGroups[_ballIndex].BallTwo;
            _ballIndex++;
            string mainString = _claws[0].SecondaryBall.Type.ToString();
            string secondString = _claws[0].MainBall.Type.ToString();
            _claws[0].SecondaryBall.BallSpriteInfo.SpriteName = mainString + "Ball";
            _claws[0].MainBall.BallSpriteInfo.SpriteName = secondString + "Ball";

            _claws[0].SecondaryBall.BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;
            _claws[0].MainBall.BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;

            _claws[0].SecondaryBall.BallSpriteInfo.Size = Vector2.One * 0.8f;
            _claws[0].MainBall.BallSpriteInfo.Size = Vector2.One * 0.8f;

            // Post-increment of the shared counter gives each ball its own dictionary key.
            _claws[0].SecondaryBall.Key = "ball" + GameManager.Instance.BallCounter++;
            _claws[0].MainBall.Key = "ball" + GameManager.Instance.BallCounter++;
            _board.Screen.DynamicSpriteInfoDictionary.Add(_claws[0].SecondaryBall.Key, _claws[0].SecondaryBall.BallSpriteInfo);
            _board.Screen.DynamicSpriteInfoDictionary.Add(_claws[0].MainBall.Key, _claws[0].MainBall.BallSpriteInfo);
            _claws[0].SetPosition(_claws[0].ClawSprite.Position);

            // create the next set immediately
            _CreateNextBalls();
        }

        /// <summary>
        /// No snapping or state change; the caller keeps calling it each tick until the claws are
        /// high enough.
        /// </summary>
        public void MoveClawsOffScreen(float dt)
        {
            _claws[0].SetPosition(Vector2.Lerp(_claws[0].ClawSprite.Position, _activeClawOffscreenTarget, dt * 3f));
            _claws[1].SetPosition(Vector2.Lerp(_claws[1].ClawSprite.Position, _secondaryClawOffscreenTarget, dt * 3f));
        }

        /// <summary>
        /// Lowers both claws toward their start spots and reports arrival. The check uses the
        /// signed Y difference, so a claw anywhere past its target also counts.
        /// </summary>
        public bool DropClawsDuringInit(float dt)
        {
            bool atTargetDestination = false;
            _claws[0].SetPosition(Vector2.Lerp(_claws[0].ClawSprite.Position, _defaultBallSpawnPosition, dt * 3f));
            _claws[1].SetPosition(Vector2.Lerp(_claws[1].ClawSprite.Position, _secondaryClawOnscreenTarget, dt * 3f));
            if (_defaultBallSpawnPosition.Y - _claws[0].ClawSprite.Position.Y < 0.05f)
            {
                atTargetDestination = true;
                _claws[0].SetPosition(_defaultBallSpawnPosition);
            }
            if (_secondaryClawOnscreenTarget.Y - _claws[1].ClawSprite.Position.Y < 0.05f)
            {
                // This leaves the result unchanged, so the return value reflects claw 0 alone;
                // claw 1 is only snapped when it arrives.
                atTargetDestination = atTargetDestination && true;
                _claws[1].SetPosition(_secondaryClawOnscreenTarget);
            }

            return atTargetDestination;
        }
        /// <summary>
        /// Ends the game for this board when the spawn tile is occupied. Otherwise it only starts
        /// the descent; the release happens in _DetermineClawAction once the claw reaches the spawn
        /// point.
        /// </summary>
        public void DropClawToDropBalls()
        {
            if (IsSpawnBlocked())
            {
                GameManager.Instance.EndGame(Board.BoardNum);
                return;
            }

            if (_claws[0].IsActive)
                _claws[0].State = Claw.ClawState.DropToReleaseBalls;
            else
                _claws[1].State = Claw.ClawState.DropToReleaseBalls;

        }

        /// <summary>
        /// Previous control is cleared and the AI rescans the board before the new pair is handed
        /// over.
        /// </summary>
        public void DropBalls()
        {
            _board.ClearControlledFallGroup(false);
            if (_board.Controller is AIController)
            {
                var ai = _board.Controller as AIController;
                ai.ResetBoardScan();
                ai.ScanBoard();
                ai.SelectTarget();
            }
            
            BallComponent main;
            BallComponent secondary;
            if (_claws[0].IsActive)
            {
                main = _claws[0].MainBall;
                secondary = _claws[0].SecondaryBall;
                _claws[0].MainBall = null;
                _claws[0].SecondaryBall = null; 
                // Unpausing from frame 0 plays the open animation; RaiseFromActive pauses it again
                // at the top.
                _claws[0].ClawSprite.SetFrame(0);
                _claws[0].ClawSprite.IsPaused = false;
            }
            else
            {
                main = _claws[1].MainBall;
                secondary = _claws[1].SecondaryBall;
                _claws[1].MainBall = null;
                _claws[1].SecondaryBall = null;

                _claws[1].ClawSprite.SetFrame(0);
                _claws[1].ClawSprite.IsPaused = false;
            }

            _board.InitControlledFallGroup(main, secondary);

            // Example: starting at 1 after both claws were filled, this makes 2. The raised claw
            // is then refilled from group 2 when it reaches MoveToInactiveOffscreen.
            _ballIndex++;
            _ChangeActiveClaw();
            _board.CurrentState = BoardComponent.BoardState.BallsControlFall;
        }

        /// <summary>
        /// Loads BallGroups[_ballIndex] into whichever claw is currently inactive, registering both
        /// ball sprites.
        /// </summary>
        void _CreateNextBalls()
        {
            // When no group exists past _ballIndex, for example index 1 with 2 groups, GameManager
            // is asked to create another first.
            if (_ballIndex + 1 >= GameManager.Instance.BallGroups.Count)
                GameManager.Instance.CreateBallGroup();

            BallComponent main = new BallComponent();
            BallComponent secondary = new BallComponent();
            main.Type = GameManager.Instance.BallGroups[_ballIndex].BallOne;
            secondary.Type = GameManager.Instance.BallGroups[_ballIndex].BallTwo;

            string mainString = main.Type.ToString();
            string secondString = secondary.Type.ToString();
            main.BallSpriteInfo.SpriteName = mainString + "Ball";
            secondary.BallSpriteInfo.SpriteName = secondString + "Ball";

            main.BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;
            secondary.BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;

            main.BallSpriteInfo.Size = Vector2.One * 0.8f;
            secondary.BallSpriteInfo.Size = Vector2.One * 0.8f;

            main.Key = "ball" + GameManager.Instance.BallCounter++;
            secondary.Key = "ball" + GameManager.Instance.BallCounter++;
            _board.Screen.DynamicSpriteInfoDictionary.Add(main.Key, main.BallSpriteInfo);
            _board.Screen.DynamicSpriteInfoDictionary.Add(secondary.Key, secondary.BallSpriteInfo);
            if (_claws[0].IsActive)
            {
                // Claw 0 active means claw 1 is the spare being refilled, and the reverse.
                _claws[1].SecondaryBall = main;
                _claws[1].MainBall = secondary;
                _claws[1].SetPosition(_claws[1].ClawSprite.Position);
            }
            else
            {
                _claws[0].SecondaryBall = main;
                _claws[0].MainBall = secondary;
                _claws[0].SetPosition(_claws[0].ClawSprite.Position);
            }

            // Each newly loaded pair starts a fresh turn score.
            _board.ScoreManager.ResetTurnScore();
        }

        public bool IsSpawnBlocked()
        {
            // Samples the tile half a tile below the spawn point; any object there counts as
            // blocked.
            var spawnTilePosition = _currentBallSpawnPosition + new Vector2(0, _board.Grid.TileSize.Y / 2);
            var bc = _board.Grid.PickTile(spawnTilePosition).Object;
            if (bc != null)
            {
                _claws[0].ClawSprite.CurrentFrame = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues score / 100 gray balls using integer division: 250 gives 2, and below 100 gives
        /// none. Each call adds to balls already queued.
        /// </summary>
        public void SpawnGrayBalls(int score)
        {
            int grayBallCount = score / 100;

            for (int i = 0; i < grayBallCount; i++)
            {
                // 1 of the balls drop and one of the balls show up on the list
                BallComponent ball = new BallComponent();
                ball.Type = BallType.Gray;
                ball.BallSpriteInfo.SpriteName = "GrayBall";
                ball.BallSpriteInfo.Position = new Vector2(0, -50);
                ball.BallSpriteInfo.Depth = BoardComponent.BALL_DEPTH;
                ball.BallSpriteInfo.Size = Vector2.One * 0.625f;
                ball.Key = "ball" + GameManager.Instance.BallCounter++;
                _board.GrayBalls.Add(ball);
                _board.Screen.DynamicSpriteInfoDictionary.Add(ball.Key, ball.BallSpriteInfo);

                BallComponent fake = new BallComponent();
                fake.Type = BallType.Gray;
                fake.BallSpriteInfo.SpriteName = "GrayBall";
                // New display balls start 0.5 units before the anchor; _SlideGrayBallsIntoPosition
                // stacks them on the next Idle tick.
                fake.BallSpriteInfo.Position = _firstGrayBallPosition - new Vector2(0, 0.5f);
                fake.BallSpriteInfo.Depth = 0.09f;
                fake.BallSpriteInfo.IsMaterial = true;
                fake.BallSpriteInfo.Size = Vector2.One * 0.4f;
                fake.Key = "grayball" + GameManager.Instance.BallCounter++;
                _fakeGrayBalls.Add(fake);
                _board.Screen.DynamicSpriteInfoDictionary.Add(fake.Key, fake.BallSpriteInfo);

            }

            // Shows the total queued for this board, including earlier calls.
            _board.Screen.HUD.UpdateGrayBallCount("" + _board.GrayBalls.Count, _board.BoardNum);
        }

        /// <summary>
        /// Ball 0 eases toward anchor Y + 0.4 per queued ball, capped at 8 balls, and each later
        /// ball is placed 0.4 before the one before it. With 3 balls and anchor -3.8, ball 0 heads
        /// to -2.6 and the others settle at -3.0 and -3.4. Beyond 8, ball 0 stops moving further
        /// and extra balls extend past the anchor.
        /// </summary>
        public void _SlideGrayBallsIntoPosition(float dt)
        {
            for (int i = 0; i < _fakeGrayBalls.Count; i++)
            {
                float y;
                if (i != 0)
                {
                    y = _fakeGrayBalls[i - 1].BallSpriteInfo.Position.Y - 0.4f;
                    _fakeGrayBalls[i].BallSpriteInfo.Position = new Vector2(_firstGrayBallPosition.X, y);

                }
                else
                {
                    if (_fakeGrayBalls.Count <= _numGrayBallsToShow)
                    {
                        y = _firstGrayBallPosition.Y + (0.4f * _fakeGrayBalls.Count);
                    }
                    else
                    {
                        y = _firstGrayBallPosition.Y + (0.4f * _numGrayBallsToShow);
                    }
                    Vector2 pos = new Vector2(_firstGrayBallPosition.X, y);
                    _fakeGrayBalls[i].BallSpriteInfo.Position = Vector2.Lerp(_fakeGrayBalls[i].BallSpriteInfo.Position, pos, dt * 2.0f);
                }
            }
        }

        /// <summary>
        /// Only starts the sequence; the display balls move and the real balls are released over
        /// later ticks in _DetermineGrayBallSpawnAction.
        /// </summary>
        public void DropGrayBalls()
        {
            ActiveClaw.State = Claw.ClawState.SlideToActiveOffBoard;
            _grayBallDropState = GrayBallDropState.RaisingToDropPosition;
        }
    }
}
