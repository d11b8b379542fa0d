/*
 * Shows a loading screen: a background plus either a controller-scheme image or one randomly
 * chosen gameplay tip. The screen ends itself by calling the scene interface controller's
 * CleanupLoadingScreen. Construction runs SetupScreen, which on first use binds the base interface
 * as owner, builds the screen objects, then creates and submits the two sprite containers.
 * DisplayPressStart makes the screen wait for listed controllers to press Start, and
 * ResetLoadingScreen reuses the same instance for another load, swapping a controller scheme back
 * to a tip. The Skip prompt and the Start or Y exit both depend on the controller's CanSkipTips
 * flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


using WeltaLia;

namespace BeamMachine
{
    public class LoadingScreen : Screen
    {
        #region Constants
        /// <summary>
        /// Load time used when a tip is shown; the controller-scheme case uses 1 and a reset uses
        /// 2000 instead.
        /// </summary>
        private const float MIN_LOAD_TIME = 5000.0f;
        #endregion
        #region Fields
        /// <summary>
        /// Controller indices set by DisplayPressStart; while non-null, only a Start press on one
        /// of them ends the screen, and the tip-skip path in HandleInput is bypassed.
        /// </summary>
        private List<int> _controllers;
        /// <summary>
        /// Set by ResetLoadingScreen and not cleared anywhere in this class, so it marks an
        /// instance that has been reused.
        /// </summary>
        public bool WasReset;
        #endregion Fields

        #region Properties
        public float TimeToLoad;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Name is assigned before SetupScreen and _CreateScreenName run.
        /// </summary>
        public LoadingScreen()
            : base(false)
        {
            Name = "Loading...";
            SetupScreen();
            _CreateScreenName();
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Prepares this instance for another load. It restores the title that DisplayPressStart
        /// replaced, and if no tip is present (the last load showed the controller scheme) it drops
        /// the scheme sprite and adds a tip, so the two are not shown together.
        /// </summary>
        public void ResetLoadingScreen()
        {
            WasReset = true;
            // The press-start controllers of the last load no longer end this one.
            _controllers = null;

            //Reset the name of the loading screen and setup new tips.
            if (_textInfo.ContainsKey("screenName"))
            {
                TextInfo screenNameInfo = _textInfo["screenName"];
                screenNameInfo.Text = Name;
            }

            // Checking tipBody keeps _InitTips from adding its two text entries a second time when
            // a tip is already shown.
            if (!_textInfo.ContainsKey("tipBody"))
            {
                if (_dynamicSpriteInfo.ContainsKey("controllerScheme"))
                {
                    _dynamicSpriteInfo.Remove("controllerScheme");
                }
                _InitTips();
            }

            TimeToLoad = 2000.0f;
        }

        /// <summary>
        /// Null checks make repeated calls create only what is missing; _InitScreenObjects runs
        /// once, on the call that first sets _owner, before the sprite containers exist.
        /// </summary>
        public override void SetupScreen()
        {
            if (_owner == null)
            {
                _owner = BeamMachineGame.Instance.SceneInterfaceController.BaseInterface;
                _InitScreenObjects();
            }
            if (_dynamicSpriteContainer == null)
            {
                _dynamicSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
                _owner.ObjectManager.Submit(_dynamicSpriteContainer);
            }


            if (_staticSpriteContainer == null)
            {
                _staticSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
                _owner.ObjectManager.Submit(_staticSpriteContainer);
            }

        }


        public override void Update(GameTime gametime)
        {
            // The Count check adds the Skip prompt once, on the first frame tips become skippable,
            // rather than every frame.
            if (BeamMachineGame.Instance.SceneInterfaceController.CanSkipTips && _buttonPrompts.Count == 0)
            {
                _buttonPrompts.Add(new ButtonPrompt("Skip", Buttons.Y));
                _SetupButtonPrompts(Color.Black);
            }

            base.Update(gametime);

            
        }

        protected override void _InitScreenObjects()
        {
            base._InitScreenObjects();
            
            _InitBackground();

            // A non-empty LoadingControllers list shows the controller scheme with TimeToLoad 1;
            // otherwise a tip is shown with MIN_LOAD_TIME.
            if (BeamMachineGame.Instance.SceneInterfaceController.LoadingControllers.Count > 0)
            {
                TimeToLoad = 1.0f;
                _InitControllerScheme();
            }
            else
            {
                TimeToLoad = MIN_LOAD_TIME;
                _InitTips();
            }
        }

        private void _InitTips()
        {
            TextInfo tipLabel = new TextInfo();
            tipLabel.Position = new Vector2(300, 300);
            tipLabel.Color = Color.Yellow;
            tipLabel.FontType = Fonts.FontTypes.PromptBodyFont;

            TextInfo tipBody = new TextInfo();
            tipBody.Size = Vector2.One * 0.8f;
            tipBody.Color = Color.Black;
            tipBody.FontType = Fonts.FontTypes.PromptBodyFont;
            Random tipSelect = new Random();
            // Next(0, 7) returns 0 to 6; 6 picks the default tip below.
            int tipNum = tipSelect.Next(0, 7);
            switch (tipNum)
            {
                case 0:
                    tipLabel.Text = "The Claw";
                    tipBody.Text = "You can move the claw by simply pressing the left or right trigger.  This will not only help you if a column of balls gets too high, but will also make aligning your target easier.";
                    break;
                case 1:
                    tipLabel.Text = "Difficulty";
                    tipBody.Text = "Is the game too difficult or too easy for you?  Go into the Options Menu from the Main Menu and adjust your difficulty settings.";
                    break;
                case 2:
                    tipLabel.Text = "Arcade Mode";
                    tipBody.Text = "Try starting on a higher difficulty level. Sure, it may be harder, but you will acquire more points quicker.";
                    break;
                case 3:
                    tipLabel.Text = "Nemesis Battles";
                    tipBody.Text = "Not only is playing against your friends more fun, but you can become their Nemesis. Simply beat them more times than any other player to become their Nemesis.";
                    break;
                case 4:
                    tipLabel.Text = "Gray Balls";
                    tipBody.Text = "When the opposing player makes a group of four or more balls, a gray ball will drop on your board.  To clear gray balls, complete a group of four or more colored balls that are adjacent to that gray ball.";
                    break;
                case 5:
                    tipLabel.Text = "Need More Help?";
                    tipBody.Text = "Access the How To Play section from the Main Menu for more tips and advice!";
                    break;
                default:
                    tipLabel.Text = "Combos";
                    tipBody.Text = "Attempt to get multiple sets of balls destroyed in one turn. Doing so will not only boost your score, but will also drop more gray balls on your opponent.";
                    break;
            }

            // Wraps the tip at width 680 for the body's 0.8 scale, so the height measured below
            // covers every wrapped line.
            tipBody.Text = Fonts.BreakTextIntoLines(tipBody.Text, Fonts.GetFontType(Fonts.FontTypes.PromptBodyFont), tipBody.Size, 680);

            // Measured height is scaled by the body's Y size, then halved; a 100-unit measurement
            // at 0.8 gives 80, halved to 40, placing the body at y 415.
            float height = Fonts.GetFontType(tipBody.FontType).MeasureString(tipBody.Text).Y * tipBody.Size.Y;

            height /= 2;

            tipBody.Position = new Vector2(300, 375 + height);

            _textInfo.Add("tipName", tipLabel);
            _textInfo.Add("tipBody", tipBody);
        }

        protected void _InitBackground()
        {
            SpriteInfo background = new SpriteInfo();
            background.SpriteName = "loadingScreenBG";
            background.Position = new Vector2(640, 360);
            background.Depth = 0.9f;

            _dynamicSpriteInfo.Add("background", background);
        }

        protected void _InitControllerScheme()
        {
            SpriteInfo controllerScheme = new SpriteInfo();
            controllerScheme.SpriteName = "controllerScheme";
            controllerScheme.Position = new Vector2(640, 360);
            controllerScheme.Depth = 0.8f;

            _dynamicSpriteInfo.Add("controllerScheme", controllerScheme);
        }

        /// <summary>
        /// Switches the title to a Start prompt and arms HandleInput to wait on the given
        /// controllers; a screenName entry must already exist.
        /// </summary>
        public void DisplayPressStart(List<int> controllers)
        {
            _controllers = controllers;
            TextInfo screenNameInfo = _textInfo["screenName"];
            screenNameInfo.Text = "Press Start To Play";
        }

        /// <summary>
        /// With press-start controllers, Start on any of them ends the screen; without them and
        /// with CanSkipTips, Start or Y on the active controller does; otherwise input is ignored.
        /// </summary>
        public override void HandleInput(object caller, HandleInputEventArgs e)
        {
            if (_controllers != null)
            {
                for (int i = 0; i < _controllers.Count; i++)
                {
                    PlayerIndex player = (PlayerIndex)_controllers[i];
                    if(BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, player, out player))
                    {
                        BeamMachineGame.Instance.SceneInterfaceController.CleanupLoadingScreen();
                    }
                }
            }
            else if (BeamMachineGame.Instance.SceneInterfaceController.CanSkipTips)
            {
                PlayerIndex index;
                // ActiveController is cast to PlayerIndex only when it lies in 0 to
                // MAX_CONTROLLERS - 1; any other value takes the branch that passes null as the
                // player.
                if (BeamMachineGame.Instance.ActiveController >= 0 && BeamMachineGame.Instance.ActiveController < GameManager.MAX_CONTROLLERS)
                {
                    index = (PlayerIndex)(BeamMachineGame.Instance.ActiveController);

                    if(BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, index, out index))
                    {
                        BeamMachineGame.Instance.SceneInterfaceController.CleanupLoadingScreen();
                    }

                    if(BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Y, index, out index))
                    {
                        BeamMachineGame.Instance.SceneInterfaceController.CleanupLoadingScreen();
                    }
                }
                else
                {
                    index = PlayerIndex.One;
                    if(BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, null, out index))
                    {
                        BeamMachineGame.Instance.SceneInterfaceController.CleanupLoadingScreen();
                    }

                    if(BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Y, null, out index))
                    {
                        BeamMachineGame.Instance.SceneInterfaceController.CleanupLoadingScreen();
                    }
                }
            }
        }
        #endregion Methods
    }
}
