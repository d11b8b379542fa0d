using WeltaLia;
using static WeltaLia.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace BeamMachine
{
    /// <summary>
    /// Results screen shown after every match. Outside arcade mode it shows a Winner/Loser pair and
    /// offers rematch or quit. In arcade mode it runs either a continue countdown (player lost) or
    /// a next-level countdown (player won). After an arcade loss, or a win on the last arcade
    /// level, it steps through a timed sequence of score lines ending in a leaderboard rank.
    /// </summary>
    public class MatchResultsScreen : Screen
    {
        #region The Scoring (from GDD)
        //When the player’s Human Body color gets hit by an incorrect color, they either get teleported to the surface or 
        //they get hit by a beam of incorrect color.  If the former, the enemy is then the winner.  If the latter, we show 
        //a continue screen for 10 seconds.  If the player does not continue, they are the loser and the enemy is the winner.  
        //If the player does continue, they are the winner and the enemy is the loser.  

        //If the player looses (arcade mode), then we get to the beam results screen.  The loser screen says “Next Level” and 
        //displays for 3 seconds or until the player presses continue/retry.  If the winner screen comes up, the winner screen 
        //allows the player to press continue/retry/2nd level: “Press continue for the second level”
        //Arcade R - Arcade Restart button: Arcade mode only. Goes to Pregame Menu to start over on level 1.
        //Camp Rematch button: In Campaign mode and Arcade mode, players, can restart the level they are on. Goes to pregame menu. You do not get a chance to alter your setup, you just restart the level with cannon placement from the level. 

        public const int MAX_ARCADE_LEVEL = 20;

        //which side lost the match (1 is the player, 2 is the enemy)
        private int _loser;
        /// <summary>
        /// Seconds left in the current countdown or state delay. Outside arcade mode Update never
        /// decrements it. In arcade mode it also doubles as the fade amount for the congratulations
        /// and stats transitions, so states that fade set it to values between 1 and 2.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Only created by _InitTimerText. Update writes to it on every arcade frame until
        /// _handleArcadeCompletion is set, so every arcade path that leaves it null must set that
        /// flag first.
        /// </summary>
        private TextInfo _timerText;

        //ways to keep track of where we are in the arcade completion screens
        private bool _handleArcadeCompletion;
        /// <summary>
        /// Order matters. The handlers advance with ++ and _SkipToNextState compares with &lt;
        /// against StatsTransitionOn and Done. Inserting or reordering members changes which states
        /// count as the congratulations part and which count as stats.
        /// </summary>
        public enum ArcadeCompletionState
        {
            CongratulationsText,
            YouBeatDrLi,
            StatsTransitionOn,
            ScoreCountUp,
            BestLevelScoreCountUp,
            BestTurnScoreUp,
            LevelReachedBeforeRetryMultiplyer,
            LevelReachedMultiplyer,
            CompletionBonus,
            NumRetries,
            FinalScoreCalculation,
            Rank,
            Done
        }
        /// <summary>
        /// Only read while _handleArcadeCompletion is true. Before then it keeps the default,
        /// CongratulationsText.
        /// </summary>
        private ArcadeCompletionState _completionState;

        //string objects to find later on to set the alpha levels on when transitioning on and off the arcade completion screens
        private TextInfo _congratulationsText;
        private TextInfo _youBeatDrLiText;
        private SpriteInfo _statsBG;

        #region Scoring objects

        //all the difference scoring nonsense
        private TextInfo _score;
        private TextInfo _bestLevelScore;
        private TextInfo _turnScore;
        private TextInfo _finalScoreInfo;

        //the final score (after all the multipliers and offsets)
        private int _finalScore;

        //incremental score that gets used when coundown up to the actual scores
        private int _tempScore;


        //if the player chooses to skip to the end, then the scores should not count up
        private bool _createScoresInstantly;

        /// <summary>
        /// Final score = score + best match score + best turn score + LEVEL_BEFORE_RETRY_BONUS *
        /// levels before retry + LEVELS_COMPLETED_BONUS * current level + (ARCADE_COMPLETION_BONUS
        /// when level 20 is won) - RETRY_SUBTRACTION * retries. For example, 5000 + 3000 + 800 +
        /// 10000*4 + 10000*6 + 0 - 30000*2 = 48800.
        /// </summary>
        public const int LEVEL_BEFORE_RETRY_BONUS = 10000;
        public const int LEVELS_COMPLETED_BONUS   = 10000;
        /// <summary>
        /// The penalty is never clamped, so enough retries make _finalScore negative. In that case
        /// _CreateFinalScore shows the total at once and _HandleFinalScoreCountUp skips the
        /// count-up.
        /// </summary>
        public const int RETRY_SUBTRACTION        = 30000;
        public const int ARCADE_COMPLETION_BONUS  = 100000;
        #endregion

        #endregion
 
        /// <summary>
        /// creates the screen and defaults everything
        /// </summary>
        /// <param name="loser"></param>
        public MatchResultsScreen(int loser)
            : base(true)
        {
            // 1 means the player lost and 2 means the enemy lost. Any other value falls into the
            // "player won" branches of the arcade code, and into the "enemy won" layout of
            // _CreateResultText.
            _loser = loser;
            
            TransitionOnTime = System.TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// handle the starting of the screen by playing the winner jingle
        /// </summary>
        public override void InitActive()
        {
            // Arcade mode gets neither the game-over jingle nor the profile stat update here.
            // Arcade stats are only written in _CreateRank, and only when a new high score is
            // reached.
            if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
            {
                SoundManager.Instance.PlaySound("inGameSG", "gameOver");
                BeamMachineGame.Instance.StatManagerComponent.UpdateProfileStatData();
            }

            base.InitActive();
        }

        /// <summary>
        /// Create all the different arcade completion states and always update the timer
        /// </summary>
        /// <param name="gametime"></param>
        public override void Update(GameTime gametime)
        {
            // The base update runs first so screen transitions advance even on frames where the
            // arcade branch returns early.
            base.Update(gametime);

            //only arcade has timers
            if (GameManager.Instance.GameType == GameManager.GameTypeEnum.Arcade)
            {
                //update the timer
                _timer -= ((float)gametime.ElapsedGameTime.TotalMilliseconds / 1000.0f);

                // Once the completion sequence starts, the continue/next-level logic below must
                // not run. _timerText has been removed or was never created, and _timer no longer
                // means a countdown.
                if (_handleArcadeCompletion)
                {
                    // The state handlers read _timer directly, so the argument is not needed by
                    // them.
                    _HandleArcadeCompletion(_timer);
                    return;
                }

                //set the timer text if there is one
                _timerText.Text = ((int)_timer).ToString();

                // Timeout on the continue screen (player lost) moves to the stats sequence.
                // Timeout on the next-level screen (player won) advances the level.
                if (_timer <= 0)
                {
                    //if this screen is a winner or a loser
                    if (_loser == 1)//the player lost
                    {
                        //recreate the backgrounds and set the state variables accordingly
                        _CleanupContinueScreen();
                        // This flag must be set before the next Update, because
                        // _CleanupContinueScreen removed the timer text that the lines above would
                        // otherwise write to.
                        _handleArcadeCompletion = true;

                        _CreateStatsBackground();
                        // _timer is already at or below 0 here, so the stats fade finishes on the
                        // next frame and no fade-in is visible.
                        _completionState = ArcadeCompletionState.StatsTransitionOn;
                    }
                    else//the player won
                        GameManager.Instance.GoToNextLevel();
                }
            }
            
        }

        /// <summary>
        /// handle the input during this screen
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="e"></param>
        public override void HandleInput(object caller, HandleInputEventArgs e)
        {
            // Overwritten by both IsNewButtonDown calls and never read afterwards.
            PlayerIndex playerIndex = 0;

            #region Continue
            // A is continue. Depending on mode and state it means rematch, next level, retry, skip
            // ahead or quit.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, null, out playerIndex))
            {
                // Non-arcade modes always rematch on A, subject to the trial limit in _Rematch.
                if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
                {
                    _Rematch();
                }
                else
                {
                    //if the player won and we are in arcade mode and it gets to this place, then go on
                    if (_loser == 2 && !_handleArcadeCompletion)
                        GameManager.Instance.GoToNextLevel();

                    //if the player lost, then they can hit continue to retry the last level
                    else if (_loser == 1 && !_handleArcadeCompletion)
                        GameManager.Instance.RetryLastLevel();
                    else if (_handleArcadeCompletion && _completionState != ArcadeCompletionState.Done)
                        _SkipToNextState();
                    else
                        _QuitGame();
                }
            }
            #endregion
            #region Cancel
            // B is cancel. Outside arcade mode it quits. In arcade mode it quits once the stats
            // are done, or skips the continue countdown straight to the stats after a loss.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B, null, out playerIndex))
            {
                // Non-arcade modes quit on B, subject to the trial limit in _QuitGame.
                if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
                {
                    _QuitGame();
                }
                else
                {
                    //if its done or we are in multiplayer mode, then you can only quit on cancel
                    if (_completionState == ArcadeCompletionState.Done && _handleArcadeCompletion)
                    {
                        // Only reached once the stats sequence has reached Done. B during the
                        // countdown on a won level does nothing.
                        _QuitGame();
                    }
                    else if(_loser == 1 && !_handleArcadeCompletion)//else if you lost
                    {
                        //start the stats screen
                        _CreateStatsBackground();

                        //set the stuff accordingly just like it were a timer that went off
                        _CleanupContinueScreen();
                        // Must be set in the same call as the cleanup, so the next Update takes
                        // the completion branch instead of writing to the removed timer text.
                        _handleArcadeCompletion = true;
                        _completionState = ArcadeCompletionState.StatsTransitionOn;
                        // One second gives the stats background a one-second fade-in, unlike the
                        // timeout path, which starts the fade with the timer already expired.
                        _timer = 1.0f;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// setup the screen depending on the game type and the winner
        /// </summary>
        protected override void _InitScreenObjects()
        {
            // Which screen is built depends on the mode and, in arcade mode, on whether the final
            // level was just won.
            if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
            {
                _CreateResultText();
                _InitGameOverSprite();
            }
            //if the player won and the last level was completed
            else if (GameManager.Instance.CurrentArcadeLevel == MatchResultsScreen.MAX_ARCADE_LEVEL && _loser == 2)
            {
                // Winning level 20 goes straight to the completion sequence. _timerText is never
                // created on this path, which is why _handleArcadeCompletion must already be true
                // before Update touches it.
                _CreateArcadeCompletionScreen();
            }
            else//else its in processing of being arcade mode 
            {
                //figure out what screen we are dealing with
                if(_loser == 1)
                    _CreateContinueScreen();
                else
                    _CreateNextLevelScreen();

                // Must run after _CreateContinueScreen or _CreateNextLevelScreen, because the
                // initial text is taken from the _timer value they set.
                _InitTimerText();
            }

            // The base call runs last so it sees every sprite and text entry added above.
            base._InitScreenObjects();
        }

        /// <summary>
        /// defaults the arcade completion variables
        /// </summary>
        private void _CreateArcadeCompletionScreen()
        {
            //set the high score on the arcade file
            GameManager.Instance.UpdateBestMatchScore();

            // Two seconds drives the congratulations fade: from 2 down to 1 the text goes from 0
            // to 1 visibility, then it holds for a second.
            _timer = 2.0f;
            _handleArcadeCompletion = true;
            _completionState = ArcadeCompletionState.CongratulationsText;

            _CreateCongratulationsBackground();
            _CreateCongratulationsText();
        }

        /// <summary>
        /// creates a nice background to go along with the text
        /// </summary>
        private void _CreateCongratulationsBackground()
        {

            SpriteInfo congratsBG = new SpriteInfo();
            congratsBG.SpriteName = "congratulationsBackground";
            congratsBG.Depth = 0.75f;
            congratsBG.Visible = true;
            congratsBG.Size = Vector2.One;
            congratsBG.Position = new Vector2(640, 360f);
            _dynamicSpriteInfo.Add("congratulationsBackground", congratsBG);
        }

        /// <summary>
        /// creates a text info object and sets it up on the screen
        /// </summary>
        private void _CreateCongratulationsText()
        {
            _congratulationsText = new TextInfo();
            _congratulationsText.Depth = 0.01f;
            _congratulationsText.Size = Vector2.One * 0.8f;
            _congratulationsText.Text = "Congratulations!";
            _congratulationsText.Alignment = TextAlignment.Center;
            _congratulationsText.Color = Color.MediumPurple;
            // This text starts invisible. _HandleCongratulationsTextState raises its visibility as
            // _timer falls from 2 to 1.
            _congratulationsText.FontType = FontTypes.LargeFont;
            _congratulationsText.Position = new Vector2(640, 200);
            _congratulationsText.VisibilityLevel = 0.0f;
            _textInfo.Add("congratulationsText", _congratulationsText);

            SoundManager.Instance.PlaySound("inGameSG", "congratulations");
        }

        /// <summary>
        /// setup the continue screen and set the timer to 10 seconds
        /// </summary>
        private void _CreateContinueScreen()
        {
            SpriteInfo continueScreen = new SpriteInfo();
            continueScreen.SpriteName = "continueScreen";
            continueScreen.Depth = 0.5f;
            continueScreen.Visible = true;
            continueScreen.Size = Vector2.One;
            continueScreen.Position = new Vector2(640, 360f);
            _dynamicSpriteInfo.Add("continueScreen", continueScreen);

            // The extra 0.9 seconds makes the displayed integer start at "10" and show "0" for
            // almost no time. For example, 10.9 truncates to 10, and the switch happens at 0.
            _timer = 10.9f;
        }

        /// <summary>
        /// sets up the beam results screen and sets the timer to 3.9 
        /// </summary>
        private void _CreateNextLevelScreen()
        {
            //update the high score because they won
            GameManager.Instance.UpdateBestMatchScore();

            SpriteInfo nextLevelScreen = new SpriteInfo();
            nextLevelScreen.SpriteName = "nextLevelScreen";
            nextLevelScreen.Depth = 0.5f;
            nextLevelScreen.Visible = true;
            nextLevelScreen.Size = Vector2.One;
            nextLevelScreen.Position = new Vector2(640, 360f);

            _dynamicSpriteInfo.Add("nextLevelScreen", nextLevelScreen);
            // Gives a displayed countdown of 3, 2, 1 before the level advances when _timer reaches
            // 0.
            _timer = 3.9f;
        }

        private void _InitTimerText()
        {
            _timerText = new TextInfo();
            _timerText.Depth = 0.01f;
            _timerText.Size = Vector2.One * 0.8f;
            _timerText.Text = ((int)_timer).ToString();
            _timerText.Alignment = TextAlignment.Center;
            _timerText.Color = Color.White;

            // Different font and position for each case: the continue countdown is centred on
            // screen, the next-level countdown sits lower.
            if (_loser == 1)
            {
                _timerText.FontType = FontTypes.MainMenu;
                _timerText.Position = new Vector2(640, 360);
            }
            else
            {
                _timerText.FontType = FontTypes.LargeFont;
                _timerText.Position = new Vector2(640, 480);
            }

            _textInfo.Add("timerText", _timerText);
        }

        private void _InitGameOverSprite()
        {
            SpriteInfo gameOverSprite = new SpriteInfo();

            gameOverSprite.SpriteName = "gameOver";
            gameOverSprite.Depth = 0.5f;
            gameOverSprite.Visible = true;
            gameOverSprite.Size = Vector2.One;
            gameOverSprite.Position = new Vector2(640, -300f);

            // The game-over sprite slides from above the screen to y=200 on transition on, and
            // back up off-screen on transition off.
            TransitionInfo trans =  new TransitionInfo();
            trans.SpriteInfo = gameOverSprite;
            trans.ActiveSize = Vector2.One;
            trans.InitialPosition = new Vector2(640, -300f);
            trans.ActivePosition = new Vector2(640, 200);
            trans.TransOffPosition = new Vector2(640, -400);
            trans.ManagerTransitionOn = true;
            trans.ManagerTransitionOff = true;
            trans.InterpolatePosition = true;
            _transitionInfo.Add("gameOver", trans);

            _dynamicSpriteInfo.Add("gameOver", gameOverSprite);
        }

        private void _CreateResultText()
        {
            TextInfo winner = new TextInfo();
            TextInfo loser = new TextInfo();

            winner.Size = Vector2.One * 0.9f;
            winner.Depth = 0.01f;
            winner.Text = "Winner";
            winner.Alignment = TextAlignment.Center;
            winner.Rotation = -.75f;
            winner.Color = Color.DarkRed;
            winner.FontType = FontTypes.LargeFont;


            loser.Size = Vector2.One * 0.9f;
            loser.Depth = 0.01f;
            loser.Text = "Loser";
            loser.Color = Color.Yellow;
            loser.Alignment = TextAlignment.Center;
            loser.Rotation = 0.75f;
            loser.FontType = FontTypes.LargeFont;


            //if the player won
            if (_loser == 2) 
            {
                winner.Position = new Vector2(260, 370);
            }
            else //the enemy won
            {
                winner.Position = new Vector2(1020, 370);
            }

            _textInfo.Add("winner", winner);


            if (_loser == 2)
            {
                loser.Position = new Vector2(1020, 370);
            }
            else
            {
                loser.Position = new Vector2(260, 370);
            }

            _textInfo.Add("loser", loser);

        }

        /// <summary>
        /// remove the sprites and text objects for the continue screen
        /// </summary>
        private void _CleanupContinueScreen()
        {
            //remove the sprites and text objects for the continue screen
            _dynamicSpriteInfo.Remove("continueScreen");
            // Removes the countdown so it is no longer drawn. After this Update must not write to
            // _timerText.
            _textInfo.Remove("timerText");
        }

        /// <summary>
        /// handles all the stuff that happens after the match when the player has either won the last level in arcade mode or they lost
        /// </summary>
        /// <param name="timeLeft"></param>
        private void _HandleArcadeCompletion(float timeLeft)
        {
            // Called once per arcade frame. Each handler advances _completionState itself once its
            // delay or count-up is finished.
            switch (_completionState)
            {
                case ArcadeCompletionState.CongratulationsText:
                    _HandleCongratulationsTextState();
                    break;
                case ArcadeCompletionState.YouBeatDrLi:
                    _HandleYouBeatDrLiTextState();
                    break;
                case ArcadeCompletionState.StatsTransitionOn:
                    _HandleStatsTransition();
                    break;
                case ArcadeCompletionState.ScoreCountUp:
                    _HandleScoreCountUp();
                    break;
                case ArcadeCompletionState.BestLevelScoreCountUp:
                    _HandleBestLevelScoreCountUp();
                    break;
                case ArcadeCompletionState.BestTurnScoreUp:
                    _HandleBestTurnScoreCountUp();
                    break;
                case ArcadeCompletionState.LevelReachedBeforeRetryMultiplyer:
                    _HandleLevelReachedBeforeRetry();
                    break;
                case ArcadeCompletionState.LevelReachedMultiplyer:
                    _HandleLevelReached();
                    break;
                case ArcadeCompletionState.CompletionBonus:
                    _HandleCompletionBonus();
                    break;
                case ArcadeCompletionState.NumRetries:
                    _HandleNumRetriesSubtraction();
                    break;
                case ArcadeCompletionState.FinalScoreCalculation:
                    _HandleFinalScoreCountUp();
                    break;
                case ArcadeCompletionState.Rank:
                    _HandleRank();
                    break;
                default:
                    break;

            
            }
        }

        /// <summary>
        /// Drives the congratulations fade. Visibility is Lerp(1, 0, _timer - 1): at _timer 2 it is
        /// 0, at _timer 1 it is 1. Below 1 the text stays fully visible until the state ends.
        /// </summary>
        private void _HandleCongratulationsTextState()
        {
            //fade out in one second
            if (_timer >= 1)
            {
                float amount = _timer - 1;
                _congratulationsText.VisibilityLevel = MathHelper.Lerp(1, 0, amount);
            }

            //advance the state when the timer hits zero
            if (_timer <= 0)
            {
                // Moves to YouBeatDrLi. The two-second timer repeats the same fade pattern for the
                // second line of text.
                _completionState++;
                _timer = 2.0f;
                _CreateYouBeatDrLiText();
            }
        }

        /// <summary>
        /// create the you beat dr li text on the screen
        /// </summary>
        private void _CreateYouBeatDrLiText()
        {

            _youBeatDrLiText = new TextInfo();
            _youBeatDrLiText.Depth = 0.01f;
            _youBeatDrLiText.Size = Vector2.One * 0.4f;
            _youBeatDrLiText.Text = "You beat Dr Li's Arcade Mode!";
            _youBeatDrLiText.Alignment = TextAlignment.Center;
            _youBeatDrLiText.Color = Color.MediumPurple;
            _youBeatDrLiText.FontType = FontTypes.LargeFont;
            _youBeatDrLiText.Position = new Vector2(640, 500);
            _youBeatDrLiText.VisibilityLevel = 0.0f;
            _textInfo.Add("youBeatDrLi", _youBeatDrLiText);
        }

        /// <summary>
        /// handle fading the text in and out and start up the stats screen
        /// </summary>
        private void _HandleYouBeatDrLiTextState()
        {
            //fade out in one second
            if (_timer >= 1)
            {
                float amount = _timer - 1;
                _youBeatDrLiText.VisibilityLevel = MathHelper.Lerp(1, 0, amount);
            }

            //advance the state when the timer hits zero
            if (_timer <= 0)
            {
                // Moves to StatsTransitionOn. The one-second timer sets the length of the stats
                // background fade.
                _completionState++;
                _CleanupCongratulationsScreen();
                _timer = 1.0f;
                _CreateStatsBackground();
            }
        }

        /// <summary>
        /// cleanup the text so it can draw the stats screen
        /// </summary>
        private void _CleanupCongratulationsScreen()
        {
            _textInfo.Remove("youBeatDrLi");
            _textInfo.Remove("congratulationsText");

            // Cleared so they are not referenced once removed from _textInfo. _SkipToNextState may
            // call this again, and Remove on a missing key is harmless for a dictionary.
            _youBeatDrLiText = null;
            _congratulationsText = null;
        }

        /// <summary>
        /// make a blank stats background
        /// </summary>
        private void _CreateStatsBackground()
        {
            _statsBG = new SpriteInfo();

            _statsBG.SpriteName = "arcadeStats";
            _statsBG.Depth = 0.7f;
            _statsBG.Visible = true;
            // The background starts invisible. _HandleStatsTransition fades it in over whatever
            // _timer holds when this state begins.
            _statsBG.VisibilityLevel = 0;
            _statsBG.Size = Vector2.One;
            _statsBG.Position = new Vector2(640, 360f);

            _dynamicSpriteInfo.Add("arcadeStats", _statsBG);
        }

        /// <summary>
        /// peaceful screen transition and creating the stats
        /// </summary>
        private void _HandleStatsTransition()
        {
            // Lerp(1, 0, _timer) gives visibility 0 at _timer 1 and 1 at _timer 0. With _timer
            // already negative (timeout path) the result goes above 1.
            float amount = _timer;

            _statsBG.VisibilityLevel = MathHelper.Lerp(1, 0, amount);

            //change the state when the timer is out
            if (_timer <= 0)
            {
                _completionState++;
                _CreateScoreText();
            }
        }

        /// <summary>
        /// create the score on the screen and begin the count up to the final score
        /// </summary>
        private void _CreateScoreText()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Score";
            scoreTitle.Position = new Vector2(150, 175);
            _textInfo.Add("scoreText", scoreTitle);

            //info int
            _score = new TextInfo();
            _score.Color = Color.White;
            _score.FontType = FontTypes.PromptBodyFont;
            _score.Size = Vector2.One * 0.9f;
            _score.Alignment = TextAlignment.Right;
            if (_createScoresInstantly)
                _score.Text = GameManager.Instance.Boards[0].ScoreManager.Score.ToString();
            else
                _score.Text = "0";
            _score.Position = new Vector2(750, 175);
            _textInfo.Add("score", _score);


            //figure out how many points they get (dictated in the score manager)
            _tempScore = 0;
            // _finalScore is built up across the _Create* methods with +=. It starts from 0 only
            // at construction or in _CreateAllStatsInstantly, so each creator must run exactly
            // once per tally.
            _finalScore += GameManager.Instance.Boards[0].ScoreManager.Score;
        }

        /// <summary>
        /// do all the framerate independant stuff for incrementing the high score
        /// </summary>
        private void _HandleScoreCountUp()
        {
            //see if we need to increment the score
            if (_tempScore < GameManager.Instance.Boards[0].ScoreManager.Score)
            {
                SoundManager.Instance.PlaySound("inGameSG", "scoreCountUp");
                // Counts up 50 points per frame, so the time taken depends on frame rate. For
                // example, 5000 points takes 100 frames.
                _tempScore += 50;

                //if its over the score, then set it to the score
                if (_tempScore > GameManager.Instance.Boards[0].ScoreManager.Score)
                    _tempScore = GameManager.Instance.Boards[0].ScoreManager.Score;

                _score.Text = _tempScore.ToString();
                // Each increment resets the one-second hold, so the state only advances one second
                // after the count-up reaches the real value.
                _timer = 1.0f;
            }
            else if (_timer <= 0)//if the board is not in play, then go on to the next state and timer
            {
                ++_completionState;
                _CreateBestLevelScoreText();
            }
        }

        /// <summary>
        /// create the best level score text
        /// </summary>
        private void _CreateBestLevelScoreText()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Best Match Score";
            scoreTitle.Position = new Vector2(150, 225);
            _textInfo.Add("bestLevelScoreText", scoreTitle);

            //info int
            _bestLevelScore = new TextInfo();
            _bestLevelScore.Color = Color.White;
            _bestLevelScore.FontType = FontTypes.PromptBodyFont;
            _bestLevelScore.Size = Vector2.One * 0.9f;
            _bestLevelScore.Alignment = TextAlignment.Right;
            if (_createScoresInstantly)
                _bestLevelScore.Text = GameManager.Instance.BestLevelScore.ToString();
            else
                _bestLevelScore.Text = "0";
            _bestLevelScore.Position = new Vector2(750, 225);
            _textInfo.Add("bestLevelScore", _bestLevelScore);


            //figure out how many points they get (dictated in the score manager)
            _tempScore = 0;
            // Uses the best match score from GameManager rather than from the board, unlike the
            // score and turn lines.
            _finalScore += GameManager.Instance.BestLevelScore;

        }

        private void _HandleBestLevelScoreCountUp()
        {
            //see if we need to increment the score
            if (_tempScore < GameManager.Instance.BestLevelScore)
            {
                SoundManager.Instance.PlaySound("inGameSG", "scoreCountUp");
                _tempScore += 50;

                //if its over the score, then set it to the score
                if (_tempScore > GameManager.Instance.BestLevelScore)
                    _tempScore = GameManager.Instance.BestLevelScore;

                _bestLevelScore.Text = _tempScore.ToString();
                _timer = 1.0f;
            }
            else if (_timer <= 0)//if the board is not in play, then go on to the next state and timer
            {
                ++_completionState;
                _CreateTurnScoreText();
            }
        }

        /// <summary>
        /// create text for the best turn score
        /// </summary>
        private void _CreateTurnScoreText()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Best Turn Score";
            scoreTitle.Position = new Vector2(150, 275);
            _textInfo.Add("turnScoreText", scoreTitle);

            //info int
            _turnScore = new TextInfo();
            _turnScore.Color = Color.White;
            _turnScore.FontType = FontTypes.PromptBodyFont;
            _turnScore.Size = Vector2.One * 0.9f;
            _turnScore.Alignment = TextAlignment.Right;
            if (_createScoresInstantly)
                _turnScore.Text = GameManager.Instance.Boards[0].ScoreManager.HighestTurnScore.ToString();
            else
                _turnScore.Text = "0";
            _turnScore.Position = new Vector2(750, 275);
            _textInfo.Add("turnScore", _turnScore);

            //figure out how many points they get (dictated in the score manager)
            _tempScore = 0;
            _finalScore += GameManager.Instance.Boards[0].ScoreManager.HighestTurnScore;
        }

        private void _HandleBestTurnScoreCountUp()
        {
            //see if we need to increment the score
            if (_tempScore < GameManager.Instance.Boards[0].ScoreManager.HighestTurnScore)
            {
                SoundManager.Instance.PlaySound("inGameSG", "scoreCountUp");
                _tempScore += 50;

                //if its over the score, then set it to the score
                if (_tempScore > GameManager.Instance.Boards[0].ScoreManager.HighestTurnScore)
                    _tempScore = GameManager.Instance.Boards[0].ScoreManager.HighestTurnScore;

                _turnScore.Text = _tempScore.ToString();
                _timer = 1.0f;
            }
            else if (_timer <= 0)//if the board is not in play, then go on to the next state and timer
            {
                ++_completionState;
                _CreateLevelReachedBeforeRetryText();
            }
        }

        /// <summary>
        /// create text for the level retry bonus
        /// </summary>
        private void _CreateLevelReachedBeforeRetryText()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Level Before Retry Bonus";
            scoreTitle.Position = new Vector2(150, 325);
            _textInfo.Add("levelReachedRetryText", scoreTitle);

            //info int
            TextInfo levelRetryBonusDisp = new TextInfo();
            levelRetryBonusDisp.Color = Color.White;
            levelRetryBonusDisp.FontType = FontTypes.PromptBodyFont;
            levelRetryBonusDisp.Size = Vector2.One * 0.9f;
            levelRetryBonusDisp.Alignment = TextAlignment.Right;
            levelRetryBonusDisp.Text = LEVEL_BEFORE_RETRY_BONUS.ToString();
            levelRetryBonusDisp.Position = new Vector2(750, 325);
            _textInfo.Add("levelReachedRetryBonus", levelRetryBonusDisp);

            TextInfo multiplyerInfo = new TextInfo();
            multiplyerInfo.Color = Color.White;
            multiplyerInfo.FontType = FontTypes.PromptBodyFont;
            multiplyerInfo.Size = Vector2.One * 0.9f;
            multiplyerInfo.Alignment = TextAlignment.Left;
            // The multiplier is drawn left-aligned at the same x as the right-aligned bonus, so it
            // appears directly after the number. For example, "10000  x  4".
            multiplyerInfo.Text = "  x  " + GameManager.Instance.LevelReachedBeforeRetry.ToString();
            multiplyerInfo.Position = new Vector2(750, 325);
            _textInfo.Add("levelReachedRetryMultiplyer", multiplyerInfo);

            //don't allow the counter to go on until a second has passed so the player sees the display
            _timer = 1.0f;

            //update the score
            _finalScore += LEVEL_BEFORE_RETRY_BONUS * GameManager.Instance.LevelReachedBeforeRetry;
        }

        private void _HandleLevelReachedBeforeRetry()
        {
            if (_timer <= 0)
            {
                ++_completionState;
                _CreateLevelReachedBonusText();
            }
        }

        /// <summary>
        /// create text for the level percentage max point bonus
        /// </summary>
        private void _CreateLevelReachedBonusText()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Level Reached Bonus";
            scoreTitle.Position = new Vector2(150, 375);
            _textInfo.Add("levelReachedText", scoreTitle);

            //info int
            TextInfo levelMaxBonusDisp = new TextInfo();
            levelMaxBonusDisp.Color = Color.White;
            levelMaxBonusDisp.FontType = FontTypes.PromptBodyFont;
            levelMaxBonusDisp.Size = Vector2.One * 0.9f;
            levelMaxBonusDisp.Alignment = TextAlignment.Right;
            levelMaxBonusDisp.Text = LEVELS_COMPLETED_BONUS.ToString();
            levelMaxBonusDisp.Position = new Vector2(750, 375);
            _textInfo.Add("levelReachedBonus", levelMaxBonusDisp);

            TextInfo multiplyerInfo = new TextInfo();
            multiplyerInfo.Color = Color.White;
            multiplyerInfo.FontType = FontTypes.PromptBodyFont;
            multiplyerInfo.Size = Vector2.One * 0.9f;
            multiplyerInfo.Alignment = TextAlignment.Left;
            // Uses the current arcade level, which at completion is MAX_ARCADE_LEVEL. For example,
            // 10000 x 20 adds 200000.
            multiplyerInfo.Text = "  x  " + GameManager.Instance.CurrentArcadeLevel.ToString();
            multiplyerInfo.Position = new Vector2(750, 375);
            _textInfo.Add("levelReachedMultiplyer", multiplyerInfo);

            //don't allow the counter to go on until a second has passed so the player sees the display
            _timer = 1.0f;

            //update the score
            _finalScore += LEVELS_COMPLETED_BONUS * GameManager.Instance.CurrentArcadeLevel;
        }

        private void _HandleLevelReached()
        {
            if (_timer <= 0)
            {
                ++_completionState;
                _CreateCompletionBonus();
            }
        }
        
        /// <summary>
        /// create a reasonably high arcade completion bonus if the player has completed arcade mode
        /// </summary>
        private void _CreateCompletionBonus()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Arcade Mode Completed";
            scoreTitle.Position = new Vector2(150, 425);
            _textInfo.Add("arcadeCompleted", scoreTitle);

            //info int
            TextInfo completionBonusDisp = new TextInfo();
            completionBonusDisp.Color = Color.White;
            completionBonusDisp.FontType = FontTypes.PromptBodyFont;
            completionBonusDisp.Size = Vector2.One * 0.9f;
            completionBonusDisp.Alignment = TextAlignment.Right;
            // The bonus only applies when the last level was won. Every loss shows 0 here.
            if (GameManager.Instance.CurrentArcadeLevel == MatchResultsScreen.MAX_ARCADE_LEVEL && _loser == 2)
                completionBonusDisp.Text = MatchResultsScreen.ARCADE_COMPLETION_BONUS.ToString();
            else
                completionBonusDisp.Text = "0";
            completionBonusDisp.Position = new Vector2(750, 425);
            _textInfo.Add("arcadeCompletionBonus", completionBonusDisp);

            //don't allow the counter to go on until a second has passed so the player sees the display
            _timer = 1.0f;

            //update the score
            if (GameManager.Instance.CurrentArcadeLevel == MatchResultsScreen.MAX_ARCADE_LEVEL && _loser == 2)
                _finalScore += MatchResultsScreen.ARCADE_COMPLETION_BONUS;
        }
        
        /// <summary>
        /// handle creating the number of retries and adding it to the final score
        /// </summary>
        private void _HandleCompletionBonus()
        {
            if (_timer <= 0)
            {
                ++_completionState;
                _CreateNumRetriesSubtraction();
            }
        }

        /// <summary>
        /// create text for the number of retries and update the final score
        /// </summary>
        private void _CreateNumRetriesSubtraction()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.1f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "Num Retries";
            scoreTitle.Position = new Vector2(150, 475);
            _textInfo.Add("numRetriesText", scoreTitle);

            //info int
            TextInfo retriesDisp = new TextInfo();
            retriesDisp.Color = Color.OrangeRed;
            retriesDisp.FontType = FontTypes.PromptBodyFont;
            retriesDisp.Size = Vector2.One * 0.9f;
            retriesDisp.Alignment = TextAlignment.Right;
            retriesDisp.Text = MatchResultsScreen.RETRY_SUBTRACTION.ToString();
            retriesDisp.Position = new Vector2(750, 475);
            _textInfo.Add("numRetriesSubtraction", retriesDisp);

            TextInfo multiplyerInfo = new TextInfo();
            multiplyerInfo.Color = Color.OrangeRed;
            multiplyerInfo.FontType = FontTypes.PromptBodyFont;
            multiplyerInfo.Size = Vector2.One * 0.9f;
            multiplyerInfo.Alignment = TextAlignment.Left;
            multiplyerInfo.Text = "  x  " + GameManager.Instance.NumRetries.ToString();
            multiplyerInfo.Position = new Vector2(750, 475);
            _textInfo.Add("numRetriesMultiplyer", multiplyerInfo);

            //don't allow the counter to go on until a second has passed so the player sees the display
            _timer = 1.0f;

            //update the score
            _finalScore -= MatchResultsScreen.RETRY_SUBTRACTION * GameManager.Instance.NumRetries;
        }
        
        /// <summary>
        /// handle the final score state and timer
        /// </summary>
        private void _HandleNumRetriesSubtraction()
        {
            if (_timer <= 0)
            {
                ++_completionState;
                _CreateFinalScore();
            }
        }

        /// <summary>
        /// create textinfo and start the count up
        /// </summary>
        private void _CreateFinalScore()
        {
            //title
            TextInfo scoreTitle = new TextInfo();
            scoreTitle.Color = Color.Yellow;
            scoreTitle.Size = Vector2.One * 1.3f;
            scoreTitle.FontType = FontTypes.PromptBodyFont;
            scoreTitle.Text = "FINAL SCORE";
            scoreTitle.Position = new Vector2(150, 550);
            _textInfo.Add("finalScoreText", scoreTitle);

            //info int
            _finalScoreInfo = new TextInfo();
            _finalScoreInfo.Color = Color.GreenYellow;
            _finalScoreInfo.FontType = FontTypes.PromptBodyFont;
            _finalScoreInfo.Size = Vector2.One * 0.9f;
            _finalScoreInfo.Alignment = TextAlignment.Right;
            if (_createScoresInstantly || _finalScore < 0)
                _finalScoreInfo.Text = _finalScore.ToString();
            else
                _finalScoreInfo.Text = "0";
            _finalScoreInfo.Position = new Vector2(750, 550);
            _textInfo.Add("finalScore", _finalScoreInfo);


            //delay the countup until a second goes by
            _timer = 1.0f;
            // The count-up restarts from 0 for the final total. Unlike the earlier lines it counts
            // in steps of 1000.
            _tempScore = 0;
        }

        /// <summary>
        /// handle the count up for the final score
        /// </summary>
        private void _HandleFinalScoreCountUp()
        {
            //see if we need to increment the score
            if (_tempScore < _finalScore)
            {
                SoundManager.Instance.PlaySound("inGameSG", "scoreCountUp");
                //increment by 1000 only
                _tempScore += 1000;

                //if its over the score, then set it to the score
                if (_tempScore > _finalScore)
                    _tempScore = _finalScore;

                _finalScoreInfo.Text = _tempScore.ToString();
                _timer = 1.0f;
            }
            else if (_timer <= 0)//if the board is not in play, then go on to the next state and timer
            {
                ++_completionState;
                _CreateRank();
                // Gives the rank display two seconds before the state becomes Done and A/B quit.
                _timer = 2.0f;
            }
        }

        private void _HandleRank()
        {
            if (_timer <= 0.0f)
            {
                ++_completionState;
            }
        }

        /// <summary>
        /// create the final rank
        /// </summary>
        private void _CreateRank()
        {
            _CreateRankText();

            //find out if the profile has logged in and use their info in to figure it out.  if not, then say they should log in.
            int rank = 0;
            // A rank is only looked up for a signed-in controller. Otherwise a sign-in prompt is
            // shown and nothing is saved.
            if (BeamMachineGame.Instance.ActiveControllerSignedIn)
            {
                int prevScore = BeamMachineGame.Instance.StatManagerComponent.GetArcadeHighScore(BeamMachineGame.Instance.ActiveController);
                // Stats are only written when the new total beats the stored arcade high score. A
                // tie counts as no new high score.
                if (_finalScore > prevScore)
                {
                    BeamMachineGame.Instance.StatManagerComponent.UpdateArcadeStatData(_finalScore, GameManager.Instance.NumRetries,
                                                                                       GameManager.Instance.CurrentArcadeLevel);
                    rank = BeamMachineGame.Instance.StatManagerComponent.GetArcadeRank();
                    _CreateRankNumber(rank);

                }
                else
                {
                    _CreateNoNewHighScoreText(prevScore);
                }
            }
            else
            {
                _CreateSignInToGetRankText();
            }
        }

        /// <summary>
        /// create some text that says they did not get a new high score
        /// </summary>
        /// <param name="previousScore"></param>
        private void _CreateNoNewHighScoreText(int previousScore)
        {
            TextInfo noNewRankText = new TextInfo();
            noNewRankText.Color = Color.White;
            noNewRankText.Size = Vector2.One * 0.7f;
            noNewRankText.FontType = FontTypes.PromptBodyFont;
            noNewRankText.Alignment = TextAlignment.Center;

            string text = "Oh No! You did not surpass\n" + "  your previous high score.";
            noNewRankText.Text = text;
            noNewRankText.Position = new Vector2(1000, 225);
            _textInfo.Add("noNewRankText", noNewRankText);

            TextInfo prevHighScoreText = new TextInfo();
            prevHighScoreText.Color = Color.White;
            prevHighScoreText.Size = Vector2.One * 0.8f;
            prevHighScoreText.FontType = FontTypes.PromptBodyFont;
            prevHighScoreText.Alignment = TextAlignment.Center;
            prevHighScoreText.Position = new Vector2(1000, 375);
            prevHighScoreText.Text = "PREVIOUS HIGH SCORE";
            prevHighScoreText.Alignment = TextAlignment.Center;
            _textInfo.Add("prevHighScoreText", prevHighScoreText);

            TextInfo prevScoreText = new TextInfo();
            prevScoreText.Color = Color.GreenYellow;
            prevScoreText.Size = Vector2.One * 0.8f;
            prevScoreText.FontType = FontTypes.PromptBodyFont;
            prevScoreText.Alignment = TextAlignment.Center;
            prevScoreText.Position = new Vector2(1000, 405);
            prevScoreText.Text = previousScore.ToString();
            prevScoreText.Alignment = TextAlignment.Center;
            _textInfo.Add("prevHighScore", prevScoreText);

            TextInfo prevRankText = new TextInfo();
            prevRankText.Color = Color.White;
            prevRankText.Size = Vector2.One * 0.8f;
            prevRankText.FontType = FontTypes.PromptBodyFont;
            prevRankText.Alignment = TextAlignment.Center;
            prevRankText.Position = new Vector2(1000, 475);
            prevRankText.Text = "PREVIOUS RANK";
            prevRankText.Alignment = TextAlignment.Center;
            _textInfo.Add("prevRankText", prevRankText);

            TextInfo prevRank = new TextInfo();
            prevRank.Color = Color.GreenYellow;
            prevRank.Size = Vector2.One * 0.8f;
            prevRank.FontType = FontTypes.PromptBodyFont;
            prevRank.Alignment = TextAlignment.Center;
            prevRank.Position = new Vector2(1000, 505);
            // The rank is read after no update was made, so it is the player's existing rank.
            prevRank.Text = BeamMachineGame.Instance.StatManagerComponent.GetArcadeRank().ToString();
            prevRank.Alignment = TextAlignment.Center;
            _textInfo.Add("prevRank", prevRank);
        }

        /// <summary>
        /// create rank text (boaring)
        /// </summary>
        private void _CreateRankText()
        {
            TextInfo rank = new TextInfo();
            rank.Color = Color.Yellow;
            rank.Size = Vector2.One * 1.3f;
            rank.FontType = FontTypes.PromptBodyFont;
            rank.Text = "RANK";
            rank.Alignment = TextAlignment.Center;
            rank.Position = new Vector2(1000, 175);
            _textInfo.Add("rankText", rank);
        }

        /// <summary>
        /// create a ribbon if the rank is one, two, or three
        /// </summary>
        /// <param name="rank"></param>
        private void _CreateRankNumber(int rank)
        {
            //if we are getting a ribbon for first, second, or third
            if (rank >= 1 && rank <= 3)
            {
                _CreateRibbon(rank);
            }

            //the number
            TextInfo rankText = new TextInfo();
            rankText.Color = Color.White;
            rankText.Size = Vector2.One * 1.3f;
            // Depth 0 draws the number above the black copy at 0.1, which is offset by (5, 4) to
            // give it a shadow.
            rankText.Depth = 0.0f;
            rankText.FontType = FontTypes.PromptBodyFont;
            rankText.Text = rank.ToString();
            rankText.Alignment = TextAlignment.Center;
            rankText.Position = new Vector2(1000, 325);
            _textInfo.Add("rankNumber", rankText);

            //the background of the number
            TextInfo rankTextBG = new TextInfo();
            rankTextBG.Color = Color.Black;
            rankTextBG.Depth = 0.1f;
            rankTextBG.Size = Vector2.One * 1.3f;
            rankTextBG.FontType = FontTypes.PromptBodyFont;
            rankTextBG.Text = rank.ToString();
            rankTextBG.Alignment = TextAlignment.Center;
            rankTextBG.Position = new Vector2(1005, 329);
            _textInfo.Add("rankNumberBG", rankTextBG);
        }

        /// <summary>
        /// create a ribbon based on the rank
        /// </summary>
        /// <param name="rank"></param>
        private void _CreateRibbon(int rank)
        {
            //the circle part
            SpriteInfo ribbonCircle = new SpriteInfo();
            ribbonCircle.SpriteName = "ribbonCircle";
            ribbonCircle.Depth = 0.2f;
            ribbonCircle.Size = Vector2.One * 0.5f;
            ribbonCircle.Position = new Vector2(1000, 325f);

            //the square at the bottom part
            SpriteInfo ribbonBottom = new SpriteInfo();
            ribbonBottom.Depth = 0.3f;
            ribbonBottom.Position = new Vector2(1000, 455f);
            ribbonBottom.Size = Vector2.One * 0.5f;
            ribbonBottom.SpriteName = "ribbonBottom";

            // For ranks outside 1 to 3 the sprites keep their default colour, but
            // _CreateRankNumber only calls this for 1 to 3.
            switch (rank)
            {
                case 1://blue
                    ribbonCircle.Color = Color.Blue;
                    ribbonBottom.Color = Color.Blue;
                    break;
                case 2://red
                    ribbonCircle.Color = Color.Red;
                    ribbonBottom.Color = Color.Red;
                    break;
                case 3://yellow
                    ribbonCircle.Color = Color.Yellow;
                    ribbonBottom.Color = Color.Yellow;
                    break;
            }

            //add the sprites
            _dynamicSpriteInfo.Add("ribbonCircle", ribbonCircle);
            _dynamicSpriteInfo.Add("ribbonBottom", ribbonBottom);
        }

        /// <summary>
        /// tell the player that they need to log on
        /// </summary>
        private void _CreateSignInToGetRankText()
        {
            TextInfo signInText = new TextInfo();
            signInText.Color = Color.Yellow;
            signInText.Size = Vector2.One * 0.9f;
            signInText.FontType = FontTypes.PromptBodyFont;

            string text = "You are not currently signed in to a gamer profile.  In order to track your " +
                          "arcade high scores, please sign in to a gamer profile.";

            // Wraps the message to 350 pixels at the text's own scale so it fits in the right-hand
            // column.
            text = Fonts.BreakTextIntoLines(text, Fonts.GetFontType(FontTypes.PromptBodyFont), 
                signInText.Size, 350);
            signInText.Text = text;
            signInText.Alignment = TextAlignment.Center;
            signInText.Position = new Vector2(1000, 275);
            _textInfo.Add("signInToGetRankText", signInText);
        }

        /// <summary>
        /// fast forward to the next state
        /// </summary>
        private void _SkipToNextState()
        {
            //congratulations state
            if (_completionState < ArcadeCompletionState.StatsTransitionOn)
            {
                //skip straight to the stats screen
                _CleanupCongratulationsScreen();
                _timer = 1.0f;
                _CreateStatsBackground();
                _completionState = ArcadeCompletionState.StatsTransitionOn;
            }
            else if (_completionState < ArcadeCompletionState.Done)
            {
                // In the Rank state every line and the rank are already built, so rebuilding would
                // call _CreateRank again. On a signed-in high score that would save stats twice.
                if(_completionState != ArcadeCompletionState.Rank)
                _CreateAllStatsInstantly();
                // A skip during the stats fade-in ends the fade, so the background shows in full.
                _statsBG.VisibilityLevel = 1;

                // Jumping to Done means the next A or B quits.
                _completionState = ArcadeCompletionState.Done;
            }
        }

        /// <summary>
        /// recreate all the stats with the instant flag turned on 
        /// </summary>
        private void _CreateAllStatsInstantly()
        {
            // Resets the tally because every creator below adds to _finalScore again. Without this
            // the skipped total would include the partial sums twice.
            _finalScore = 0;
            // Removes all texts, including any half-built lines, because the creators below Add
            // the same keys again and a duplicate key would throw.
            _textInfo.Clear();
            // Set before the creators so each shows its real value instead of "0". It is never
            // reset, which is fine because a skip always ends at Done.
            _createScoresInstantly = true;

            _CreateScoreText();
            _CreateBestLevelScoreText();
            _CreateTurnScoreText();
            _CreateLevelReachedBeforeRetryText();
            _CreateLevelReachedBonusText();
            _CreateCompletionBonus();
            _CreateNumRetriesSubtraction();
            _CreateFinalScore();
            // Runs the rank lookup immediately. This can update stored arcade stats even though
            // the player skipped the animation.
            _CreateRank();
        }

        /// <summary>
        /// if the player is in trial mode and has used up the trial games, then they cannot rematch anymore
        /// </summary>
        private void _Rematch()
        {
            // In trial mode, once two trial games have been played, the rematch goes to the trial
            // end menu instead.
            if (Guide.IsTrialMode && BeamMachineGame.Instance.TrialGamesPlayed >= 2)
            {
                // go to the trial end menu
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Trial End", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
            else
            {
                // restart the match
                GameManager.Instance.Rematch();
            }
        }

        /// <summary>
        /// if the player is in trial mode, then they will go back to the trial menu
        /// </summary>
        private void _QuitGame()
        {
            // The same trial limit as _Rematch. Quitting a trial after two games goes to the trial
            // end menu instead of the main menu.
            if (Guide.IsTrialMode && BeamMachineGame.Instance.TrialGamesPlayed >= 2)
            {
                // go to the trial end menu
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Trial End", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
            else
            {
                // go back to the main menu
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Main Menu", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
        }
    }
}
