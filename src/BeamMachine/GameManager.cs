/*
 * Runs a two-board match as a lazily created singleton. SetupGame must come first: it makes the
 * first ball group and both boards, assigns controllers, and chooses the speed and score tuning
 * either from the difficulty setting or from the arcade level. StartGame, ResetGame,
 * GoToNextLevel, RetryLastLevel and Rematch then start or restart play on the same boards. Each
 * frame, Update advances the boards and periodically shortens every controller's fall interval.
 * After EndGame, Update counts down a timeout and then switches to the match results screen.
 * CleanupGame releases the boards and clears the singleton, so the next Instance access starts
 * from a fresh manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using Microsoft.Xna.Framework.Graphics;

namespace BeamMachine
{
    public class GameManager
    {
        public const int MAX_CONTROLLERS = 4;
        /// <summary>
        /// Seconds of unpaused play between speed-ups, because Update feeds elapsed seconds into
        /// _CheckForIncreaseFallSpeed. A smaller value means speed-ups come more often.
        /// </summary>
        private const float TIME_BEFORE_SPEED_INCREASE_EASY = 50.0f;
        private const float TIME_BEFORE_SPEED_INCREASE_MEDIUM = 40.0f;
        private const float TIME_BEFORE_SPEED_INCREASE_HARD = 20.0f;
        private const float TIME_BEFORE_SPEED_INCREASE_EXPERT = 15.0f;
        /// <summary>
        /// Each speed-up multiplies every controller's fall interval by this, so an interval of 0.3
        /// becomes 0.27 and then 0.243.
        /// </summary>
        private const float FALL_SPEED_FALLOFF = 0.9f;
        /// <summary>
        /// These are exposed through ScoreModifier. The arcade tuning blends between neighbouring
        /// values rather than using only these exact ones.
        /// </summary>
        private const float EASY_SCORE_MODIFIER = 0.7f;
        private const float MEDIUM_SCORE_MODIFIER = 1.0f;
        private const float HARD_SCORE_MODIFIER = 2.0f;
        private const float EXPERT_SCORE_MODIFIER = 4.0f;

        /// <summary>
        /// CleanupGame sets this back to null, which makes the next Instance access build a new
        /// manager with default state.
        /// </summary>
        private static GameManager _instance = null;

        private WeltaLia.PlayScreen _screen;
        private MatchResultsScreen _matchResults;
        private GameTypeEnum _gameType;

        private List<BallGroup> _ballGroups;
        private List<BoardComponent> _boards;

        private float _timeSinceSpeedIncrease = 0;
        /// <summary>
        /// Chosen by _SetupSpeedAndScoreModifier or _SetArcadeSpeedAndDifficulty; it stays 0 until
        /// one of them runs.
        /// </summary>
        private float _currentSpeedIncreaseInterval = 0;
        private float _scoreModifier = 0;

        private List<int> _indexes;
        /// <summary>
        /// -1 means no main controller has been chosen.
        /// </summary>
        private int _mainActiveControllerIdx = -1;

        /// <summary>
        /// -1 until the first RetryLastLevel, which records the level being retried. Later retries
        /// leave it unchanged.
        /// </summary>
        private int _levelBeforeRetry = -1;

        private bool _isPaused;
        private bool _isGameStarted;
        private bool _gameOver;

        private int _ballCounter;

        /// <summary>
        /// Seconds since EndGame, advanced by Update only while _endingGame is true.
        /// </summary>
        private float _gameOverTimeout = 0;
        private bool _endingGame;
        private Cue _gameMusic;
        private Cue _comboSound;
        /// <summary>
        /// Combo value of the cue in _comboSound, used to decide whether a new combo may interrupt
        /// it.
        /// </summary>
        private int _comboSoundLevel = 0;

        /// <summary>
        /// _currentArcadeLevel is the level being played. _currentArcadeDifficultyLevel is the
        /// highest level reached, and it alone drives the arcade tuning.
        /// </summary>
        private int _currentArcadeLevel;
        private int _currentArcadeDifficultyLevel;

        private Settings.DifficultyEnum _currentDifficulty;

        private int _numRetries = 0;
        private int _bestMatchScore = 0;
        /// <summary>
        /// Board 0's score when the current level began. It is used to work out the score for one
        /// level and to restore the score on a retry.
        /// </summary>
        private int _lastLevelScore = 0;

        public static GameManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameManager();
                }

                return _instance;
            }
        }

        #region Members
        public GameTypeEnum GameType
        {
            get { return _gameType; }
            set { _gameType = value; }
        }

        /// <summary>
        /// Creates an empty list on demand so callers such as the debug overlay can loop safely
        /// before SetupGame. _CreateBoards later replaces the list with a new one.
        /// </summary>
        public List<BoardComponent> Boards
        {
            get
            {
                if(_boards == null)
                {
                    _boards = new List<BoardComponent>();
                }

                return _boards;
            }
        }

        public Settings.DifficultyEnum CurrentDifficulty
        {
            get { return _currentDifficulty; }
            set { _currentDifficulty = value; }
        }

        public float ScoreModifier
        {
            get { return _scoreModifier; }
        }

        public int CurrentArcadeLevel
        {
            get { return _currentArcadeLevel; }
            set { _currentArcadeLevel = value; }
        }

        public int CurrentArcadeDifficultyLevel
        {
            get { return _currentArcadeDifficultyLevel; }
            set { _currentArcadeDifficultyLevel = value; }
        }

        public int BestLevelScore
        {
            get { return _bestMatchScore; }
        }

        public int NumRetries
        {
            get { return _numRetries; }
        }

        /// <summary>
        /// Before any retry this follows the live level. After a retry it stays fixed at the level
        /// that was first retried.
        /// </summary>
        public int LevelReachedBeforeRetry
        {
            get 
            { 
                if(_levelBeforeRetry == -1 )
                {
                    return _currentArcadeLevel;
                }
                return _levelBeforeRetry; 
            }
        }

        /// <summary>
        /// Null until SetupGame or ResetGame runs _CreateFirstBalls.
        /// </summary>
        public List<BallGroup> BallGroups
        {
            get { return _ballGroups; }
        }

        public List<int> ControllerIndexes
        {
            get { return _indexes; }
            set { _indexes = value; }
        }

        public int MainActiveController
        {
            get { return _mainActiveControllerIdx; }
            set { _mainActiveControllerIdx = value; }
        }

        public WeltaLia.PlayScreen PlayScreen
        {
            get { return _screen; }
            set { _screen = value; }
        }

        public int BallCounter
        {
            get { return _ballCounter; }
            set { _ballCounter = value; }
        }

        /// <summary>
        /// Setting true opens the pause menu, creating it if none exists, and freezes every
        /// animated sprite whose key contains "Beam". Setting false only unfreezes those sprites.
        /// Neither case touches the game music.
        /// </summary>
        public bool Paused
        {
            get { return _isPaused; }
            set 
            {
                if (value)
                {
                    if (PauseMenu.Instance == null)
                    {
                        // The new menu isn't stored here; the next line reaches it only through
                        // PauseMenu.Instance.
                        new PauseMenu(GameManager.Instance.ControllerIndexes);
                    }
                    WeltaLia.ScreenManager sm = BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager;
                    sm.SetNextScreen(PauseMenu.Instance);
                    // PlayScreen must already be set, which SetupGame does.
                    foreach (KeyValuePair<string, WeltaLia.SpriteInfo> entry in PlayScreen.DynamicSpriteInfoDictionary)
                    {
                        if (entry.Value is WeltaLia.AnimatedSpriteInfo && entry.Key.Contains("Beam"))
                        {
                            WeltaLia.AnimatedSpriteInfo asi = (WeltaLia.AnimatedSpriteInfo)entry.Value;
                            asi.IsPaused = true;
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, WeltaLia.SpriteInfo> entry in PlayScreen.DynamicSpriteInfoDictionary)
                    {
                        if (entry.Value is WeltaLia.AnimatedSpriteInfo && entry.Key.Contains("Beam"))
                        {
                            WeltaLia.AnimatedSpriteInfo asi = (WeltaLia.AnimatedSpriteInfo)entry.Value;
                            asi.IsPaused = false;
                        }
                    }
                }
                // The flag is stored last, after the screen change and sprite updates are done.
                _isPaused = value; 
            }
        }

        public bool IsGameStarted
        {
            get { return _isGameStarted; }
        }

        public bool IsGameOver
        {
            get { return _gameOver; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Setups the game.
        /// </summary>
        public void SetupGame(WeltaLia.PlayScreen screen)
        {
            _screen = screen;
            // Balls come before boards, and boards before controllers. Each board i takes the
            // screen's controller index i, so the screen must supply at least two indexes.
            _CreateFirstBalls();
            _CreateBoards(screen);
            for (int i = 0; i < _boards.Count; i++)
            {
                _boards[i].SetupController(_screen.ControllerIndexes[i]);
            }
            // Arcade mode replaces this with a band-based difficulty in
            // _SetArcadeSpeedAndDifficulty.
            _currentDifficulty = BeamMachineGame.Instance.Settings.Difficulty;
            if(_gameType != GameTypeEnum.Arcade)
            {
                _SetupSpeedAndScoreModifier();
            }
            else
            {
                // This path needs both boards to exist and board 1's controller to be an
                // AIController.
                _SetupArcadeMode();
            }
        }

        private void _SetupSpeedAndScoreModifier()
        {
            // Reads the setting directly. Values that aren't listed fall back to the Medium
            // tuning.
            switch (BeamMachineGame.Instance.Settings.Difficulty)
            {
                case Settings.DifficultyEnum.Easy:
                    _currentSpeedIncreaseInterval = TIME_BEFORE_SPEED_INCREASE_EASY;
                    _scoreModifier = EASY_SCORE_MODIFIER;
                    break;
                case Settings.DifficultyEnum.Medium:
                    _currentSpeedIncreaseInterval = TIME_BEFORE_SPEED_INCREASE_MEDIUM;
                    _scoreModifier = MEDIUM_SCORE_MODIFIER;
                    break;
                case Settings.DifficultyEnum.Hard:
                    _currentSpeedIncreaseInterval = TIME_BEFORE_SPEED_INCREASE_HARD;
                    _scoreModifier = HARD_SCORE_MODIFIER;
                    break;
                case Settings.DifficultyEnum.Expert:
                    _currentSpeedIncreaseInterval = TIME_BEFORE_SPEED_INCREASE_EXPERT;
                    _scoreModifier = EXPERT_SCORE_MODIFIER;
                    break;
                default:
                    _currentSpeedIncreaseInterval = TIME_BEFORE_SPEED_INCREASE_MEDIUM;
                    _scoreModifier = MEDIUM_SCORE_MODIFIER;
                    break;
            }
        }

        private void _SetupArcadeMode()
        {
            // Only the level is reset to 1. _currentArcadeDifficultyLevel keeps whatever was set
            // through its property, and that value decides the tuning.
            _currentArcadeLevel = 1;
            _SetArcadeSpeedAndDifficulty();
        }

        public void UpdateBestMatchScore()
        {
            // The score for this level alone is board 0's total minus the total at the level's
            // start. For example, 5200 − 4000 = 1200, which replaces the best only if it is
            // higher.
            if(_boards[0].ScoreManager.Score - _lastLevelScore > _bestMatchScore)
            {
                _bestMatchScore = _boards[0].ScoreManager.Score - _lastLevelScore;
            }
        }

        public void GoToNextLevel()
        {
            // The difficulty level only ever rises, so replaying earlier levels never makes the
            // tuning easier.
            _currentArcadeLevel++;
            if (_currentArcadeLevel > _currentArcadeDifficultyLevel)
            {
                _currentArcadeDifficultyLevel = _currentArcadeLevel;
            }
            _SetArcadeSpeedAndDifficulty();

            // The score snapshot is taken before ResetGame, so the next level's score counts up
            // from here.
            _lastLevelScore = _boards[0].ScoreManager.Score;

            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.SetNextScreen(
                GameManager.Instance.PlayScreen);
            ResetGame();
        }

        /// <summary>
        /// Replays the current level without advancing it. Board 0's score goes back to what it was
        /// when the level began, and the tuning is reapplied.
        /// </summary>
        public void RetryLastLevel()
        {
            _numRetries++;
            if (_levelBeforeRetry == -1)
            {
                _levelBeforeRetry = _currentArcadeLevel;
            }

            _boards[0].ScoreManager.Score = _lastLevelScore;

            _SetArcadeSpeedAndDifficulty();

            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.SetNextScreen(
                GameManager.Instance.PlayScreen);
            ResetGame();
        }

        /// <summary>
        /// Divides difficulty levels into bands of five. Within a band, value = (6 − levelInBand) /
        /// 5 blends from the band's easier end (value 1) toward its harder end. Level 1 gives a 50
        /// s interval, a 0.7 modifier and a 0.3 fall base. Level 5 gives value 0.2, an interval of
        /// Lerp(40, 50, 0.2) = 42, a modifier of 0.94 and a fall base of 0.26. Level 6 starts the
        /// next band at exactly 40, 1.0 and 0.25.
        /// </summary>
        private void _SetArcadeSpeedAndDifficulty()
        {
            Settings.DifficultyEnum diff = Settings.DifficultyEnum.Easy;
            // Every branch below overwrites this starting value.
            float controlFallBase = 30.0f / 100.0f;
            float value;

            if (_currentArcadeDifficultyLevel <= 5)
            {
                value = (6 - _currentArcadeDifficultyLevel) / 5.0f;
                _currentSpeedIncreaseInterval = MathHelper.Lerp(TIME_BEFORE_SPEED_INCREASE_MEDIUM, TIME_BEFORE_SPEED_INCREASE_EASY, value);
                _scoreModifier = MathHelper.Lerp(MEDIUM_SCORE_MODIFIER, EASY_SCORE_MODIFIER, value);
                controlFallBase = MathHelper.Lerp(25.0f / 100.0f, 30.0f / 100.0f, value);
            }
            else if (_currentArcadeDifficultyLevel > 5 && _currentArcadeDifficultyLevel <= 10)
            {
                int levelInBand = _currentArcadeDifficultyLevel - 5;
                value = (6 - levelInBand) / 5.0f;
                _currentSpeedIncreaseInterval = MathHelper.Lerp(TIME_BEFORE_SPEED_INCREASE_HARD, TIME_BEFORE_SPEED_INCREASE_MEDIUM, value);
                _scoreModifier = MathHelper.Lerp(HARD_SCORE_MODIFIER, MEDIUM_SCORE_MODIFIER, value);
                controlFallBase = MathHelper.Lerp(10.0f / 100.0f, 25.0f / 100.0f, value);
                diff = Settings.DifficultyEnum.Medium;
            }
            else if (_currentArcadeDifficultyLevel > 10 && _currentArcadeDifficultyLevel <= 15)
            {
                int levelInBand = _currentArcadeDifficultyLevel - 10;
                value = (6 - levelInBand) / 5.0f;
                _currentSpeedIncreaseInterval = MathHelper.Lerp(TIME_BEFORE_SPEED_INCREASE_EXPERT, TIME_BEFORE_SPEED_INCREASE_HARD, value);
                _scoreModifier = MathHelper.Lerp(EXPERT_SCORE_MODIFIER, HARD_SCORE_MODIFIER, value);
                controlFallBase = MathHelper.Lerp(5.0f / 100.0f, 10.0f / 100.0f, value);
                diff = Settings.DifficultyEnum.Hard;
            }
            else
            {
                // The last band has no upper limit, and MathHelper.Lerp doesn't clamp. Level 21
                // gives value 0, an interval of 9 and a modifier of 5. Level 22 gives value −0.2,
                // which pushes past those to an interval of 7.8.
                int levelInBand = _currentArcadeDifficultyLevel - 15;
                value = (6 - levelInBand) / 5.0f;
                _currentSpeedIncreaseInterval = MathHelper.Lerp(TIME_BEFORE_SPEED_INCREASE_EXPERT - 6, TIME_BEFORE_SPEED_INCREASE_EXPERT, value);
                _scoreModifier = MathHelper.Lerp(EXPERT_SCORE_MODIFIER + 1, EXPERT_SCORE_MODIFIER, value);
                controlFallBase = MathHelper.Lerp(2.5f / 100.0f, 5.0f / 100.0f, value);
                diff = Settings.DifficultyEnum.Expert;
            }
            _currentDifficulty = diff;
            (_boards[1].Controller as AIController).UpdateAIPlayer("LEVEL " + _currentArcadeLevel, diff);
            for (int i = 0; i < _boards.Count; i++)
            {
                // Every controller, player or AI, gets the same starting fall interval.
                _boards[i].Controller.SetupStartingControlFallInterval(controlFallBase);
            }
        }

        /// <summary>
        /// initialize only decides whether the boards are put into Initializing. The music cue
        /// starts and the trial counter advances on every call.
        /// </summary>
        public void StartGame(bool initialize)
        {
            for (int i = 0; i < _boards.Count; i++)
            {
                if (initialize)
                {
                    _boards[i].CurrentState = BoardComponent.BoardState.Initializing;
                }
            }

            _gameMusic = SoundManager.Instance.PlaySound("inGameSG", "gameMusic");

            _isGameStarted = true;
            _isPaused = false;

            if(Guide.IsTrialMode)
            {
                BeamMachineGame.Instance.TrialGamesPlayed++;
            }
        }

        public void PauseGameMusic()
        {
            if(_gameMusic != null && !_gameMusic.IsDisposed && _gameMusic.IsPlaying)
            {
                _gameMusic.Pause();
            }
        }

        public void UnPauseGameMusic()
        {
            if(_gameMusic != null && !_gameMusic.IsDisposed && _gameMusic.IsPaused)
            {
                _gameMusic.Resume();
            }
        }

        /// <summary>
        /// Restarts play on the existing boards. _isGameStarted stays true, so
        /// PlayScreen.SetupScreen skips its one-time setup when the screen is shown again. Music
        /// and pause state are left as they are.
        /// </summary>
        public void ResetGame()
        {
            if(Guide.IsTrialMode)
            {
                BeamMachineGame.Instance.TrialGamesPlayed++;
            }

            _gameOver = false;
            // The old list is cleared and then replaced by _CreateFirstBalls with a new list
            // holding one fresh group.
            _ballGroups.Clear();
            _CreateFirstBalls();
            _gameOverTimeout = 0;
            _endingGame = false;
            for (int i = 0; i < _boards.Count; i++)
            {
                _boards[i].ResetBoard();
                _boards[i].CurrentState = BoardComponent.BoardState.Initializing;
            }
            _timeSinceSpeedIncrease = 0;
            _isGameStarted = true;
        }

        /// <summary>
        /// Clearing _instance doesn't stop this call. The rest of the method still runs on this
        /// object, while the next Instance access builds a new one.
        /// </summary>
        public void CleanupGame()
        {
            if (_boards != null)
            {
                for (int i = 0; i < _boards.Count; ++i)
                {
                    _boards[i].CleanupBoard();
                }
            }

            _isGameStarted = false;
            _instance = null;
            if (_gameType == GameTypeEnum.Multiplayer)
            {
                BeamMachineGame.Instance.ClearMultiplayerControllers();
            }

            if (_gameMusic != null && !_gameMusic.IsDisposed)
            {
                _gameMusic.Stop(AudioStopOptions.Immediate);
            }
        }

        public void CreateBallGroup()
        {
            // Random.Next(0, 5) excludes its upper bound, so each ball type is one of the first
            // five BallType values (0–4).
            BallGroup group = new BallGroup();
            Random rand = new Random();
            group.BallOne = (BallType)rand.Next(0, 5);
            group.BallTwo = (BallType)rand.Next(0, 5);
            _ballGroups.Add(group);
        }

        /// <summary>
        /// A loser of 1 means board 0 loses; any other value means board 1 loses. The results
        /// screen is built now but only shown once Update's timeout has passed.
        /// </summary>
        public void EndGame(int loser)
        {
            _endingGame = true;
            if (loser == 1)
            {
                _boards[0].InitializeLoss();
                _boards[1].InitializeWin();
            }
            else
            {
                _boards[0].InitializeWin();
                _boards[1].InitializeLoss();
            }
            _matchResults = new MatchResultsScreen(loser);
        }

        public BoardComponent GetBoard(int index)
        {
            return _boards[index];
        }

        public void Rematch()
        {
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.SetNextScreen(
                GameManager.Instance.PlayScreen);
            ResetGame();
        }

        /// <summary>
        /// Does nothing while paused or after game over. If the game window loses focus, it pauses
        /// through the Paused setter, which also opens the pause menu.
        /// </summary>
        public virtual void Update(GameTime gametime)
        {
            if (!_isPaused && !_gameOver)
            {
                if (!BeamMachineGame.Instance.IsActive)
                {
                    Paused = true;
                    return;
                }
                if (_boards != null)
                {
                    float dt = (float)gametime.ElapsedGameTime.TotalSeconds;
                    _CheckForIncreaseFallSpeed(dt);
                    for (int i = 0; i < _boards.Count; i++)
                    {
                        _boards[i].Update(gametime);
                    }

                    // The timeout is checked before dt is added. For example, at 60 updates per
                    // second the results appear about 181 updates after EndGame.
                    if (_gameOverTimeout > 3.0f)
                    {
                        // _gameOver stops all further updates. Clearing _endingGame stops the
                        // timeout from growing.
                        _gameOver = true;
                        _endingGame = false;
                        PlayScreen.HUD.UpdateRecord(_boards[0].Wins, _boards[0].Losses,1);
                        PlayScreen.HUD.UpdateRecord(_boards[1].Wins, _boards[1].Losses, 2);
                        _boards[0].HandleGameOver();
                        _boards[1].HandleGameOver();

                        SoundManager.Instance.CleanAllCues();

                        BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.SetNextScreen(
                        _matchResults);
                    }

                    if (_endingGame)
                    {
                        _gameOverTimeout += dt;
                    }
                }
            }
        }

        public string GetBoardName(int boardNum)
        {
            string name = string.Empty;
            // Any controller that isn't a PlayerController is treated as an AIController.
            if (_boards[boardNum].Controller is PlayerController)
            {
                PlayerController pc = (_boards[boardNum].Controller as PlayerController);
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    // Uses the gamertag of the signed-in gamer whose PlayerIndex matches. If none
                    // matches, the name becomes "Player n" with a 1-based number, so controller 0
                    // is "Player 1".
                    if ((int)gamer.PlayerIndex == pc.PlayerIndex)
                    {
                        name = gamer.Gamertag;
                    }
                }
                if (name == string.Empty)
                {
                    name = "Player " + (pc.PlayerIndex + 1);
                }
            }
            else
            {
                AIController ai = (_boards[boardNum].Controller as AIController);
                name = ai.AIName;
            }
            return name;
        }

        /// <summary>
        /// A combo below 2 is ignored. A cue that is still playing is interrupted only by a higher
        /// combo. For example, with combo 3 playing, a 2 is dropped and a 4 stops it and plays
        /// combo4. Any combo of 4 or more uses the combo4 cue.
        /// </summary>
        public void PlayComboSound(int combo)
        {
            if(combo < 2)
            {
                return;
            }
            if(_comboSound != null && !_comboSound.IsDisposed)
            {
                if(_comboSound.IsPlaying)
                {
                    if(combo > _comboSoundLevel)
                    {
                        _comboSound.Stop(AudioStopOptions.Immediate);
                    }
                    else
                    {
                        return;
                    }
                }

                // Reached when the old cue has finished or was just stopped; it is disposed before
                // a new one replaces it.
                _comboSound.Dispose();
            }

            _comboSoundLevel = combo;
            switch (combo)
            {
                case 2:
                    _comboSound = SoundManager.Instance.PlaySound("inGameSG", "combo2");
                    break;
                case 3:
                    _comboSound = SoundManager.Instance.PlaySound("inGameSG", "combo3");
                    break;
                case 4:
                    _comboSound = SoundManager.Instance.PlaySound("inGameSG", "combo4");
                    break;
                default:
                    _comboSound = SoundManager.Instance.PlaySound("inGameSG", "combo4");
                    break;
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Checks for increase fall speed.
        /// </summary>
        /// <param name="dt">The dt.</param>
        private void _CheckForIncreaseFallSpeed(float dt)
        {
            // Checked before dt is added, and reset to 0 rather than reduced, so any time beyond
            // the interval is dropped. At the Medium setting, all fall intervals shrink by 10%
            // roughly every 40 seconds.
            if (_timeSinceSpeedIncrease > _currentSpeedIncreaseInterval)
            {
                _timeSinceSpeedIncrease = 0;
                for (int i = 0; i < _boards.Count; i++)
                {
                    _boards[i].Controller.ControlledFallInterval = _boards[i].Controller.ControlledFallInterval * FALL_SPEED_FALLOFF;
                }
            }
            _timeSinceSpeedIncrease += dt;
        }

        /// <summary>
        /// Creates the first balls.
        /// </summary>
        private void _CreateFirstBalls()
        {
            _ballGroups = new List<BallGroup>();
            CreateBallGroup();
        }

        /// <summary>
        /// Creates the boards.
        /// </summary>
        /// <param name="screen">The screen.</param>
        private void _CreateBoards(WeltaLia.PlayScreen screen)
        {
            // Exactly two boards of size (6, 12) with ids 1 and 2. Other methods index boards 0
            // and 1 directly.
            _boards = new List<BoardComponent>();
            //create player 1 board
            _boards.Add(new BoardComponent(new Vector2(6, 12), screen, 1));

            //create player 2 board
            _boards.Add(new BoardComponent(new Vector2(6, 12), screen, 2));
        }

        #endregion

        #region BallGroup

        /// <summary>
        /// A group of two balls
        /// </summary>
        public struct BallGroup
        {
            /// <summary>
            /// BallGroup is a struct, so an element read from BallGroups is a copy. Changing it has
            /// no effect unless it is written back into the list.
            /// </summary>
            private BallType _ballOne;
            private BallType _ballTwo;

            public BallType BallOne
            {
                get { return _ballOne; }
                set { _ballOne = value; }
            }

            public BallType BallTwo
            {
                get { return _ballTwo; }
                set { _ballTwo = value; }
            }
        }


        #endregion

        /// <summary>
        /// Arcade chooses the arcade tuning in SetupGame. Multiplayer makes CleanupGame clear the
        /// multiplayer controllers.
        /// </summary>
        public enum GameTypeEnum
        {
            QuickPlay,
            Multiplayer,
            Arcade,
            Practice
        }
    }
}
