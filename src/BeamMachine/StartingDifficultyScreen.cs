/*
 * Menu screen where the active controller picks the arcade level to start on, from 1 up to
 * MatchResultsScreen.MAX_ARCADE_LEVEL. Initialization fills the inherited sprite and text
 * dictionaries with a prompt background, a title, explanatory text, the level number and two
 * arrows. The two arrow glow sprites are also kept as fields. On each input pass the left
 * thumbstick steps the level, throttled by a timer that the input handler advances. The A and
 * Start buttons launch arcade play through GameManager and the scene interface controller, and B
 * returns to the previous screen on the stack.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Microsoft.Xna.Framework.Audio;

using WeltaLia;
using EasyStorage;

namespace BeamMachine
{
    public class StartingDifficultyScreen : Screen
    {
        #region Fields
        /// <summary>
        /// Chosen level; stays within 1..MatchResultsScreen.MAX_ARCADE_LEVEL because both step
        /// methods check their bound before changing it.
        /// </summary>
        int _startingDifficultyLevel = 1;
        TextInfo _startingLevelInfo = null;
        /// <summary>
        /// Seconds since the level last changed; a step is accepted only once this exceeds 0.1,
        /// which limits how fast a held stick scrolls.
        /// </summary>
        float _timeSinceLastScroll = 0f;
        /// <summary>
        /// Glow overlays whose visibility shows which directions still have a level to move to.
        /// </summary>
        SpriteInfo _leftArrowGlow = null;
        SpriteInfo _rightArrowGlow = null;
        #endregion

        #region Initialization
        public StartingDifficultyScreen()
            : base(true)
        {
            Name = "Starting Level";
        }
        protected override void _InitScreenObjects()
        {
            _CreatePrompt();
            base._InitScreenObjects();
        }

        void _CreatePrompt()
        {
            _CreatePromptBackground();
            _CreatePromptText();
            _CreateArrows();
        }

        void _CreateArrows()
        {
            SpriteInfo rightArrowBaseSpriteInfo = new SpriteInfo();
            rightArrowBaseSpriteInfo.SpriteName = "arrowBase";
            rightArrowBaseSpriteInfo.Position = new Vector2(720, 380);
            rightArrowBaseSpriteInfo.Depth = 0.1f;

            SpriteInfo leftArrowBaseSpriteInfo = new SpriteInfo();
            leftArrowBaseSpriteInfo.SpriteName = "arrowBase";
            leftArrowBaseSpriteInfo.SpriteEffect = SpriteEffects.FlipHorizontally;
            leftArrowBaseSpriteInfo.Position = new Vector2(560, 380);
            leftArrowBaseSpriteInfo.Depth = 0.1f;

            _dynamicSpriteInfo.Add("rightArrowBase", rightArrowBaseSpriteInfo);
            _dynamicSpriteInfo.Add("leftArrowBase", leftArrowBaseSpriteInfo);

            // The starting state matches level 1, with the right glow shown and the left hidden.
            // _UpdateArrows only runs after a step, so these defaults must agree with the initial
            // _startingDifficultyLevel.
            _rightArrowGlow = new SpriteInfo();
            _rightArrowGlow.SpriteName = "arrowGlow";
            _rightArrowGlow.Position = new Vector2(720, 380);

            _leftArrowGlow = new SpriteInfo();
            _leftArrowGlow.SpriteName = "arrowGlow";
            _leftArrowGlow.SpriteEffect = SpriteEffects.FlipHorizontally;
            _leftArrowGlow.Position = new Vector2(560, 380);
            _leftArrowGlow.Visible = false;

            _dynamicSpriteInfo.Add("rightArrowGlow", _rightArrowGlow);
            _dynamicSpriteInfo.Add("leftArrowGlow", _leftArrowGlow);
        }
        /// <summary>
        /// Shows the left glow while the level can still go down and the right glow while it can
        /// still go up; at level 1 only the right glow shows, at the maximum only the left.
        /// </summary>
        void _UpdateArrows()
        {
            if (_startingDifficultyLevel > 1)
                _leftArrowGlow.Visible = true;
            else
                _leftArrowGlow.Visible = false;

            if (_startingDifficultyLevel < MatchResultsScreen.MAX_ARCADE_LEVEL)
                _rightArrowGlow.Visible = true;
            else
                _rightArrowGlow.Visible = false;
        }

        void _CreatePromptText()
        {
            _CreateScreenName(new Vector2(430, 220), Fonts.TextAlignment.Left, Color.DarkViolet, Vector2.One, Fonts.FontTypes.MainMenu, null);
            _CreateBodyText();
        }
        void _CreateBodyText()
        {
            string textBody = "Select the level you would like to start on.  The higher the level, the more difficult it will be, but the more points you will earn.";
            TextInfo bodyTextInfo = new TextInfo();
            bodyTextInfo.FontType = Fonts.FontTypes.PromptBodyFont;
            bodyTextInfo.Size = Vector2.One * .7f;
            int numLines;
            bodyTextInfo.Text = Fonts.BreakTextIntoLines(textBody, Fonts.GetFontType(bodyTextInfo.FontType), bodyTextInfo.Size, 530, out numLines);
            bodyTextInfo.Depth = 0f;

            // Half the scaled height of the wrapped text is added to the base y of 250, so taller
            // text is pushed further down; a measured height of 100 at scale 0.7 gives 35, placing
            // the text at y 285.
            float bodyOffsetY = Fonts.GetFontType(bodyTextInfo.FontType).MeasureString(bodyTextInfo.Text).Y * bodyTextInfo.Size.Y;
            bodyOffsetY /= 2;

            bodyTextInfo.Position = new Vector2(430, 250 + bodyOffsetY);

            _textInfo.Add("bodyText", bodyTextInfo);

            _startingLevelInfo = new TextInfo();
            _startingLevelInfo.FontType = Fonts.FontTypes.PromptBodyFont;
            _startingLevelInfo.Alignment = Fonts.TextAlignment.Center;
            _startingLevelInfo.Text = _startingDifficultyLevel.ToString();
            _startingLevelInfo.Depth = 0f;

            _startingLevelInfo.Position = new Vector2(640, 380);

            _textInfo.Add("startingLevel", _startingLevelInfo);
        }

        void _CreatePromptBackground()
        {
            SpriteInfo promptBG = new SpriteInfo();
            promptBG.SpriteName = "promptBG";
            promptBG.Position = new Vector2(640, 360);
            promptBG.Depth = 0.5f;

            _dynamicSpriteInfo.Add("promptBG", promptBG);
        }
        #endregion

        #region Input Handling
        public override void HandleInput(object caller, HandleInputEventArgs args)
        {
            // Only the active controller's pad is read for the stick.
            GamePadState gps = BeamMachineGame.Instance.InputManager.CurrentGamePadStates[BeamMachineGame.Instance.ActiveController];
   
            // Past ±0.67 on the left stick X a step method is called on every input pass, and the
            // 0.1 s timer decides whether the step is taken.
            if (gps.ThumbSticks.Left.X > 0.67f)
            {
                _IncreaseDifficulty();
            }

            if (gps.ThumbSticks.Left.X < -0.67f)
            {
                _DecreaseDifficulty();
            }

            PlayerIndex playerIndex;
            // A and Start both start arcade mode. Only the first of A, B and Start pressed on a
            // call acts, so arcade mode starts once.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, (PlayerIndex)BeamMachineGame.Instance.ActiveController,
                out playerIndex))
            {
                _StartArcadeMode();
            }
            else if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B,
                (PlayerIndex)BeamMachineGame.Instance.ActiveController, out playerIndex))
            {
                _BackOut();
            }
            else if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, 
                (PlayerIndex)BeamMachineGame.Instance.ActiveController, out playerIndex))
            {
                _StartArcadeMode();
            }

            // The timer advances after the step checks, so an accepted step resets it to 0 and
            // then receives this pass's time. At about 16.7 ms per pass, a held stick steps once
            // every six passes.
            _timeSinceLastScroll += (float)args.GameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
        }
        void _DecreaseDifficulty()
        {
            // Refused at level 1 or within 0.1 s of the last step. Only an accepted step resets
            // the timer, updates the arrows and plays the tick.
            if (_startingDifficultyLevel > 1 && _timeSinceLastScroll > 0.1)
            {
                _timeSinceLastScroll = 0;

                _startingDifficultyLevel--;
                _UpdateArrows();

                SoundManager.Instance.PlaySound("frontEndSG", "tick");
            }

            // Runs even when the step is refused, so the shown number always matches the field.
            _startingLevelInfo.Text = _startingDifficultyLevel.ToString();
        }
        void _IncreaseDifficulty()
        {
            if (_startingDifficultyLevel < MatchResultsScreen.MAX_ARCADE_LEVEL && _timeSinceLastScroll > 0.1)
            {
                _timeSinceLastScroll = 0;

                _startingDifficultyLevel++;
                _UpdateArrows();
                SoundManager.Instance.PlaySound("frontEndSG", "tick");
            }

            _startingLevelInfo.Text = _startingDifficultyLevel.ToString();
        }
        void _BackOut()
        {
            // The screen just below the top of ScreenStack becomes the next screen, so the stack
            // must hold at least two screens.
            int index = _owner.ScreenManager.ScreenStack.Count - 2;
            _owner.ScreenManager.SetNextScreen(_owner.ScreenManager.ScreenStack[index]);
        }
        void _StartArcadeMode()
        {
            // Stores the chosen level on GameManager. It then hands a new GameplayScreenGroup,
            // built with the active controller followed by -1, to the scene interface controller
            // as its next interface, after adding the active controller to LoadingControllers.
            GameManager.Instance.CurrentArcadeDifficultyLevel = _startingDifficultyLevel;
            List<int> controllers = new List<int>();
            controllers.Add(BeamMachineGame.Instance.ActiveController);
            controllers.Add(-1);
            GameManager.Instance.GameType = GameManager.GameTypeEnum.Arcade;
            BeamMachineGame.Instance.SceneInterfaceController.LoadingControllers.Add(BeamMachineGame.Instance.ActiveController);

            BeamMachineGame.Instance.SceneInterfaceController.NextInterface =
                new GameplayScreenGroup(controllers, true, BeamMachineGame.Instance.GraphicsDeviceManager);
        }
        #endregion
    }
}
