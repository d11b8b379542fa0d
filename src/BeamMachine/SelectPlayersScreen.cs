/*
 * Runs the two-player setup screen. Each pad gets an icon in a middle column, and a push of the
 * left stick moves it onto the left or right board, with one pad per board. A readies a pad, B
 * unreadies it or returns to the main menu, and Start from either assigned pad, once both are
 * ready, launches multiplayer with the two pad indexes. Update drives a per-pad move cooldown,
 * flashing READY colours, the Press Start text, the nemesis banner animation and a once-a-second
 * connection scan. Board assignments are mirrored into two PlayerInfoTab panels, which SetupScreen
 * creates and ClearInstance cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using WeltaLia;
using static WeltaLia.Fonts;

namespace BeamMachine
{
    class SelectPlayersScreen : Screen
    {
        #region PRIVATE DATA

        /// <summary>
        /// Gap between the middle column at x 640 and each board, which puts the left board at x
        /// 440 and the right at x 840. Moves compare positions with exact equality, so icons must
        /// only ever sit on these three x values.
        /// </summary>
        private float _boardOffsetX = 200;
        /// <summary>
        /// Seconds since each pad last tried to move. A move needs at least 0.25.
        /// </summary>
        private float[] _timesSinceLastMove = new float[GameManager.MAX_CONTROLLERS];
        /// <summary>
        /// Connection state from the last check, compared against live state to spot plugs and
        /// unplugs.
        /// </summary>
        private bool[] _isControllerOn = new bool[GameManager.MAX_CONTROLLERS];

        /// <summary>
        /// Pad index seated on each board, or -1 when the board is empty.
        /// </summary>
        private int _leftBoardControllerIdx;
        private int _rightBoardControllerIdx;

        private bool _isLeftBoardReady;
        private bool _isRightBoardReady;

        /// <summary>
        /// Accumulated seconds, and a connection scan runs once this reaches 1.
        /// </summary>
        private float _timeSinceLastControllerDetection;

        private TextInfo _readyTextLeft;
        private TextInfo _readyTextRight;

        private TextInfo _pressStart = null;

        private SpriteInfo _nemesisInfo = null;
        /// <summary>
        /// Steps of the banner animation: 0 to 5 alternate grow and shrink, 6 settles to normal
        /// size, and 7 means done.
        /// </summary>
        private int _nemesisPulses = 0;

        private float _timeSinceLastColorChange = 0.0f;

        private PlayerInfoTab _leftPlayerInfoTab;
        private PlayerInfoTab _rightPlayerInfoTab;

        #endregion

        #region SINGLETON

        protected static SelectPlayersScreen _instance;
        /// <summary>
        /// Builds the screen on first access. The constructor stores itself in _instance, and after
        /// ClearInstance the next access builds a fresh one.
        /// </summary>
        public static SelectPlayersScreen Instance
        {
            get
            {
                if (_instance == null)
                    new SelectPlayersScreen();

                return _instance;
            }
        }

        #endregion

        #region CTOR

        public SelectPlayersScreen() : base(false)
        {
            TransitionOnTime = TimeSpan.FromSeconds(.5f);
            Name = "Select Player Screen";

            // -1 marks both boards as empty.
            _leftBoardControllerIdx = -1;
            _rightBoardControllerIdx = -1;

            _buttonPrompts.Add(new ButtonPrompt("Ready Up", Buttons.A));
            _buttonPrompts.Add(new ButtonPrompt("Back", Buttons.B));

            _instance = this;
        }

        #endregion

        /// <summary>
        /// Needs SetupScreen to have run first, since the two tabs it cleans up are created there.
        /// </summary>
        public override void ClearInstance()
        {
            _instance = null;
            // The sign-in watch from SetupScreen ends with the screen.
            SignedInGamer.SignedIn -= _UpdatePlayerInfo;
            SignedInGamer.SignedOut -= _UpdatePlayerInfo;
            _leftPlayerInfoTab.Cleanup();
            _rightPlayerInfoTab.Cleanup();
            base.ClearInstance();
        }

        public override void SetupScreen()
        {
            base.SetupScreen();

            // Sign-in and sign-out both go to one handler that refreshes the seated pads' panels.
            SignedInGamer.SignedIn += _UpdatePlayerInfo;
            SignedInGamer.SignedOut += _UpdatePlayerInfo;

            _leftPlayerInfoTab = new PlayerInfoTab(Direction.Left, this);
            _rightPlayerInfoTab = new PlayerInfoTab(Direction.Right, this);

            _staticSpriteContainer.Begin();

            Vector2 halfScreenSize = new Vector2(12.8f, 7.2f);

            _staticSpriteContainer.Add(_owner.EffectDictionary["background"], halfScreenSize, Vector2.Zero, MathHelper.Pi, 0);

            _staticSpriteContainer.End();
        }

        /// <summary>
        /// Re-pulls panel info for each pad that sits on a board, so profile changes show at once.
        /// Each refresh also reruns the nemesis check in _UpdatePlayerInfo.
        /// </summary>
        private void _UpdatePlayerInfo(object o, EventArgs e)
        {
            for (int i = 0; i < GameManager.MAX_CONTROLLERS; ++i)
            {
                if (_leftBoardControllerIdx == i)
                    _UpdatePlayerInfo(Direction.Left, i);
                else if (_rightBoardControllerIdx == i)
                    _UpdatePlayerInfo(Direction.Right, i);
            }
        }

        #region INIT

        protected override void _InitScreenObjects()
        {
            // These create _readyTextLeft, _readyTextRight and _pressStart, which Update reads
            // without null checks.
            this._InitControllers();
            this._InitReadyText();
            this._InitPressStartText();

            base._InitScreenObjects();
        }

        public override void InitTransitionOn()
        {
            _CreateScreenName();
            base.InitTransitionOn();
        }

        #endregion

        public override void HandleInput(object caller, HandleInputEventArgs args)
        {
            // A stick X beyond plus or minus 0.67 counts as a push, checked for every pad on every
            // input pass. The move cooldown keeps a held stick from moving on each pass.
            for (int i = 0; i < GameManager.MAX_CONTROLLERS; ++i)
            {
                GamePadState state = BeamMachineGame.Instance.InputManager.CurrentGamePadStates[i];

                if (state.ThumbSticks.Left.X > 0.67f)
                {
                    this._AttemptMoveRight(i);
                }
                else if (state.ThumbSticks.Left.X < -0.67f)
                {
                    this._AttemptMoveLeft(i);
                }
            }

            PlayerIndex index = PlayerIndex.One;
            // No pad is named, so the pad that pressed the button comes back through index and
            // decides which board is affected.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, null, out index))
            {
                this._ReadyUp((int)index);
            }

            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B, null, out index))
            {
                this._Unready((int)index);
            }

            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, null, out index))
            {
                this._StartGame((int)index);
            }
        }

        private void _InitControllers()
        {
            Vector2 offset = new Vector2(640, -200);
            // Each pad's icon starts at (640, -400) and slides down to (640, 175 + 100 * i). For
            // example, pad 1 ends at y 275, with pads stacked 100 apart.
            for (int i = 0; i < GameManager.MAX_CONTROLLERS; ++i)
            {
                SpriteInfo info = new SpriteInfo();
                info.Size = Vector2.One * 0.5f;

                TransitionInfo trInfo = new TransitionInfo();
                // Only pads connected now are marked on. Later changes are caught by
                // _DetectControllers.
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    info.SpriteName = "coloredController";
                    _isControllerOn[i] = true;
                }
                else
                {
                    info.SpriteName = "grayController";
                }

                trInfo.InitialPosition = offset + new Vector2(0, -200);
                trInfo.ActivePosition = offset + new Vector2(0, (375 + 100 * i));

                trInfo.ManagerTransitionOn = true;
                trInfo.InterpolatePosition = true;

                trInfo.SpriteInfo = info;

                _transitionInfo.Add("controller" + i, trInfo);
                _dynamicSpriteInfo.Add("controller" + i, info);
            }
        }

        private void _InitReadyText()
        {
            // The null guards keep a second init from adding the same dictionary keys again. An
            // empty Text means not ready to both Update and _Unready.
            if (_readyTextLeft == null)
            {
                _readyTextLeft = new TextInfo();
                _readyTextLeft.Color = Color.White;
                _readyTextLeft.Position = new Vector2(250, 550);
                _readyTextLeft.Text = string.Empty;
                _readyTextLeft.Alignment = TextAlignment.Center;

                _textInfo.Add("readTextLeft", _readyTextLeft);
            }

            if (_readyTextRight == null)
            {
                _readyTextRight = new TextInfo();
                _readyTextRight.Color = Color.White;
                _readyTextRight.Position = new Vector2(1030, 550);
                _readyTextRight.Alignment = TextAlignment.Center;
                _readyTextRight.Text = string.Empty;

                _textInfo.Add("readTextRight", _readyTextRight);
            }
        }

        private void _InitPressStartText()
        {
            _pressStart = new TextInfo();
            _pressStart.Alignment = TextAlignment.Center;
            // Stays hidden until both boards are ready, and Update toggles it.
            _pressStart.Visible = false;
            _pressStart.Position = new Vector2(640, 600);
            _pressStart.Color = Color.Black;
            _pressStart.Size = Vector2.One * 0.9f;
            _pressStart.Text = "Press Start";
            _pressStart.PulseTime = -1.0f;
            _pressStart.VisibilityMod = .1f;

            _textInfo.Add("pressStartText", _pressStart);
        }

        public override void Update(GameTime gametime)
        {
            // Converts elapsed milliseconds to seconds; for example, a 16.67 ms frame gives dt of
            // about 0.0167.
            float dt = (float)gametime.ElapsedGameTime.TotalMilliseconds;
            dt /= 1000.0f;

            for (int i = 0; i < _timesSinceLastMove.Length; ++i)
                _timesSinceLastMove[i] += dt;

            _timeSinceLastColorChange += dt;
            // After more than 0.3 seconds, each READY label that is visible and non-empty gets a
            // new random colour, and the timer restarts from zero.
            if (_timeSinceLastColorChange > .3f)
            {
                _timeSinceLastColorChange = 0;

                if (_readyTextLeft.Text != string.Empty)
                    if(_readyTextLeft.Visible)
                        _readyTextLeft.Color = _GenerateRandomColor();

                if (_readyTextRight.Text != string.Empty)
                    if(_readyTextRight.Visible)
                        _readyTextRight.Color = _GenerateRandomColor();
            }

            if (_isLeftBoardReady && _isRightBoardReady)
            {
                // VisibilityLevel is set only when the text turns visible, not on every frame.
                if (!_pressStart.Visible)
                {
                    _pressStart.Visible = true;
                    _pressStart.VisibilityLevel = 3;
                }
            }
            else
            {
                if (_pressStart.Visible)
                    _pressStart.Visible = false;
            }

            if (_nemesisInfo != null)
            {
                if (_nemesisInfo.Visible)
                {
                    // Even steps lerp the size toward 2.25 and odd steps toward 0.25, with factor
                    // dt * 15. At dt 0.0167 that covers about a quarter of the remaining gap per
                    // frame. A step ends once the size is within 0.05 of its target, so six steps
                    // make three grow and shrink cycles while the banner spins at dt * 20.
                    if (_nemesisPulses < 6)
                    {
                        if (_nemesisPulses % 2 == 0)
                        {
                            if (_nemesisInfo.Size.X < Vector2.One.X * 2.25f)
                                _nemesisInfo.Size = Vector2.Lerp(_nemesisInfo.Size, Vector2.One * 2.25f, dt * 15);

                            if (Vector2.One.X * 2.25f - _nemesisInfo.Size.X < 0.05f)
                                _nemesisPulses++;
                        }
                        else
                        {
                            if (_nemesisInfo.Size.X > Vector2.One.X * 0.25f)
                                _nemesisInfo.Size = Vector2.Lerp(_nemesisInfo.Size, Vector2.One * 0.25f, dt * 15);

                            if (_nemesisInfo.Size.X - Vector2.One.X * 0.25f < 0.05f)
                                _nemesisPulses++;
                        }

                        _nemesisInfo.Rotation += dt * 20;
                    }
                    else if (_nemesisPulses == 6)
                    {
                        // Eases size back to 1 and rotation to 0, then snaps rotation to exactly 0
                        // and moves to step 7, where the animation stops.
                        _nemesisInfo.Size = Vector2.Lerp(_nemesisInfo.Size, Vector2.One, dt * 10);
                        _nemesisInfo.Rotation = MathHelper.Lerp(_nemesisInfo.Rotation, 0, dt * 20);

                        if (Vector2.One.X - _nemesisInfo.Size.X < 0.05f)
                        {
                            _nemesisPulses++;
                            _nemesisInfo.Rotation = 0;
                        }
                    }
                }
            }

            _DetectControllers(dt);
            base.Update(gametime);
        }

        private Color _GenerateRandomColor()
        {
            // Next(0, 6) returns 0 to 5, so one of the six listed colours is picked and the White
            // default is never reached.
            Random rand = new Random();
            int randColor = rand.Next(0, 6);

            switch(randColor)
            {
                case 0: return Color.Red;
                case 1: return Color.Blue;
                case 2: return Color.Yellow;
                case 3: return Color.Green;
                case 4: return Color.Gold;
                case 5: return Color.Purple;
                default: return Color.White;
            }
        }

        #region CONTROLLER INPUT

        /// <summary>
        /// Only a pad seated on a board can ready up. A pad in the middle column is ignored.
        /// </summary>
        protected void _ReadyUp(int index)
        {
            if (_leftBoardControllerIdx == index)
            {
                _readyTextLeft.Text = "READY";
                _isLeftBoardReady = true;
                _readyTextLeft.Visible = true;
            }
            else if (_rightBoardControllerIdx == index)
            {
                _readyTextRight.Text = "READY";
                _isRightBoardReady = true;
                _readyTextRight.Visible = true;
            }
        }

        protected void _Unready(int index)
        {
            // A ready board's pad is unreadied first. A seated pad that is not ready, or any other
            // pad, falls through to the last check, and only the ActiveController pad then returns
            // to the main menu.
            if (_leftBoardControllerIdx == index && _readyTextLeft.Text != string.Empty)
            {
                _readyTextLeft.Text = "";
                _isLeftBoardReady = false;
            }
            else if (_rightBoardControllerIdx == index && _readyTextRight.Text != string.Empty)
            {
                _readyTextRight.Text = "";
                _isRightBoardReady = false;
            }
            else if (BeamMachineGame.Instance.ActiveController == index)
            {
                _owner.ScreenManager.SetNextScreen(new MainMenu(BeamMachineGame.Instance.ActiveController));
            }
        }

        protected void _StartGame(int index)
        {
            if(_isLeftBoardReady && _isRightBoardReady)
            {
                // Start counts only from one of the two seated pads, and only after both are
                // ready.
                if (_leftBoardControllerIdx == index || _rightBoardControllerIdx == index)
                {
                    // Left pad first, then right, and this order is passed to the loading,
                    // controller setup and gameplay group calls.
                    List<int> controllers = new List<int>();
                    controllers.Add(_leftBoardControllerIdx);
                    controllers.Add(_rightBoardControllerIdx);

                    GameManager.Instance.GameType = GameManager.GameTypeEnum.Multiplayer;
                    BeamMachineGame.Instance.SceneInterfaceController.LoadingControllers.AddRange(controllers);

                    BeamMachineGame.Instance.SetMultiplayerControllers(_leftBoardControllerIdx, _rightBoardControllerIdx);
                    BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new GameplayScreenGroup(controllers, true, BeamMachineGame.Instance.GraphicsDeviceManager);
                }
            }
        }

        #endregion

        #region CONTROLLER DETECTION

        private void _DetectControllers(float dt)
        {
            _timeSinceLastControllerDetection += dt;
            // Connection is checked about once a second instead of every frame.
            if (_timeSinceLastControllerDetection >= 1.0f)
            {
                for (int i = 0; i < GameManager.MAX_CONTROLLERS; ++i)
                {
                    if (GamePad.GetState((PlayerIndex)i).IsConnected)
                    {
                        // A newly connected pad only turns coloured and stays in the middle column
                        // until moved.
                        if (!_isControllerOn[i])
                        {
                            SpriteInfo info = _dynamicSpriteInfo["controller" + i];
                            info.SpriteName = "coloredController";
                            _isControllerOn[i] = true;
                        }
                    }
                    else if (_isControllerOn[i])
                    {
                        SpriteInfo info = _dynamicSpriteInfo["controller" + i];
                        info.SpriteName = "grayController";
                        // A disconnected pad is snapped back to the middle column and freed from
                        // its board, which also clears that board's tab, READY label and ready
                        // flag and hides the rivalry banner.
                        info.Position = new Vector2(640, info.Position.Y);
                        _isControllerOn[i] = false;

                        if (_leftBoardControllerIdx == i)
                        {
                            _ClearPlayerInfo(Direction.Left);
                            _readyTextLeft.Text = "";
                            if (_isLeftBoardReady)
                                _isLeftBoardReady = false;
                        }

                        if (_rightBoardControllerIdx == i)
                        {
                            _ClearPlayerInfo(Direction.Right);
                            _readyTextRight.Text = "";
                            if (_isRightBoardReady)
                                _isRightBoardReady = false;
                        }
                    }


                    _timeSinceLastControllerDetection = 0.0f;
                }
            }
        }

        protected void _AttemptMoveRight(int idx)
        {
            // The cooldown resets after every attempt, even one that does not move. A held stick
            // therefore steps once per 0.25 seconds: from the left board to the middle, then to
            // the right board if it is empty.
            if (_timesSinceLastMove[idx] >= .25f)
            {
                string key = "controller" + idx;

                SpriteInfo info = _dynamicSpriteInfo[key];

                //If on left side and not ready, move from left to right
                if (info.Position.X == 640 - _boardOffsetX && _leftBoardControllerIdx == idx && !_isLeftBoardReady)
                {
                    info.Position += new Vector2(_boardOffsetX, 0);
                    _ClearPlayerInfo(Direction.Left);
                }
                //If in middle and right side is empty, move to right side
                else if (info.Position.X == 640 && _rightBoardControllerIdx == -1)
                {
                    info.Position += new Vector2(_boardOffsetX, 0);
                    _UpdatePlayerInfo(Direction.Right, idx);
                }

                _timesSinceLastMove[idx] = 0;
            }
        }

        protected void _AttemptMoveLeft(int idx)
        {
            if (_timesSinceLastMove[idx] >= .25f)
            {
                string key = "controller" + idx;

                SpriteInfo info = _dynamicSpriteInfo[key];

                //If on right side and not ready, move from right to left
                if (info.Position.X == _boardOffsetX + 640 && _rightBoardControllerIdx == idx && !_isRightBoardReady)
                {
                    info.Position -= new Vector2(_boardOffsetX, 0);
                    _ClearPlayerInfo(Direction.Right);
                }
                //If in middle and left side is empty, move to left side
                else if (info.Position.X == 640 && _leftBoardControllerIdx == -1)
                {
                    info.Position -= new Vector2(_boardOffsetX, 0);
                    _UpdatePlayerInfo(Direction.Left, idx);
                }

                _timesSinceLastMove[idx] = 0;
            }
        }

        #endregion

        /// <summary>
        /// Any side other than Left is treated as the right board. Once both boards are seated,
        /// each gamertag is compared with the other panel's nemesis. If each names the other,
        /// _InitNemesisBattle runs twice in a row.
        /// </summary>
        private void _UpdatePlayerInfo(Direction side, int index)
        {
            switch(side)
            {
                case Direction.Left:
                    _leftBoardControllerIdx = index;
                    _leftPlayerInfoTab.UpdatePlayerInfo(index);
                    break;
                default:
                    _rightBoardControllerIdx = index;
                    _rightPlayerInfoTab.UpdatePlayerInfo(index);
                    break;
            }

            if (_rightBoardControllerIdx != -1 && _leftBoardControllerIdx != -1)
            {
                if (_rightPlayerInfoTab.Gamertag == _leftPlayerInfoTab.Nemesis)
                    _InitNemesisBattle();
                if (_leftPlayerInfoTab.Gamertag == _rightPlayerInfoTab.Nemesis)
                    _InitNemesisBattle();
            }
        }

        private void _InitNemesisBattle()
        {
            // The sprite is made and registered once. Later calls reuse it, which avoids a
            // duplicate "nemesisBattle" key.
            if (_nemesisInfo == null)
            {
                _nemesisInfo = new SpriteInfo();

                _nemesisInfo.SpriteName = "nemesisBattle";
                _nemesisInfo.Position = new Vector2(640, 300);

                _dynamicSpriteInfo.Add("nemesisBattle", _nemesisInfo);
            }

            // Each call restarts the animation from zero size at step 0 and plays the banner
            // sound.
            _nemesisInfo.Size = Vector2.Zero;
            _nemesisInfo.Visible = true;
            _nemesisPulses = 0;

            SoundManager.Instance.PlaySound("frontEndSG", "nemesisBattle");
        }

        private void _ClearNemesisBattle()
        {
            if (_nemesisInfo != null)
            {
                // The sprite is only hidden, kept for reuse by a later _InitNemesisBattle.
                _nemesisInfo.Visible = false;
            }

            _nemesisPulses = 0;
        }

        private void _ClearPlayerInfo(Direction side)
        {
            switch (side)
            {
                case Direction.Left:
                    _leftBoardControllerIdx = -1;
                    _leftPlayerInfoTab.ClearPlayerInfo();
                    break;
                default:
                    _rightBoardControllerIdx = -1;
                    _rightPlayerInfoTab.ClearPlayerInfo();
                    break;
            }
                
            // Freeing either board always hides the banner, since no pair remains seated.
            this._ClearNemesisBattle();
        }
    }
}
