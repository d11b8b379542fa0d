/*
 * Runs the in-game pause screen. When it transitions on, it pauses every board's siren and hum
 * sounds and the game music. It builds a menu of Resume, an optional Restart and Quit to Main
 * Menu, and resumes play when Resume is chosen or Start is newly pressed on one of its
 * controllers. Restart and Quit each open a warning Prompt whose confirm callback is _RestartGame
 * or _QuitGame. The constructor sets the static Instance, and ClearInstance nulls it and unhooks
 * the input handler.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WeltaLia;
using static WeltaLia.Fonts;

namespace BeamMachine
{
    public class PauseMenu : Screen
    {
        /// <summary>
        /// Set by the constructor and nulled by ClearInstance, so Instance returns null until a
        /// PauseMenu is built and again after it is cleared.
        /// </summary>
        protected static PauseMenu _instance;
        public static PauseMenu Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly Vector2 _menuNameOffset = new Vector2(200, 150);
        /// <summary>
        /// The constructor replaces this empty list with the caller's list itself, not a copy. The
        /// same list is also handed to the MenuSystem and to every Prompt this screen opens.
        /// </summary>
        private List<int> _controllerIndexes = new List<int>();

        public PauseMenu(List<int> indexes)
            : base(true)
        {
            Name = "Pause Menu";

            _controllerIndexes = indexes;
            _instance = this;
        }

        public override void ClearInstance()
        {
            this.InitInactive();
            base.ClearInstance();

            // Unhooking HandleInput must go with the nulling below, because HandleInput reads
            // _controllerIndexes.Count and would fault on a null list if still subscribed.
            BeamMachineGame.Instance.InputManager.HandleInput -= HandleInput;
            _instance = null;
            _controllerIndexes = null;
        }

        public override void InitTransitionOn()
        {
            //Init menu
            if (_menu == null)
            {
                // The menu is built only on the first transition on. Later pauses reuse it, and
                // the entry count check keeps _CreateMenu from adding a second set of entries.
                _menu = new MenuSystem(this, _controllerIndexes);
                _menu.FirstEntryPosition = new Vector2(1200, 400);

                if(_menu.MenuEntries.Count == 0)
                {
                    this._CreateMenu();
                }
            }

            //Pause game sounds
            for (int i = 0; i < GameManager.Instance.Boards.Count; ++i)
            {
                GameManager.Instance.Boards[i].PauseSirenSound();
                GameManager.Instance.Boards[i].PauseConnectionHumSound();
            }
            GameManager.Instance.PauseGameMusic();

            Vector2 screenNamePos = new Vector2(100, 100);
            this._CreateScreenName(screenNamePos, TextAlignment.Left, Color.White, new Vector2(1, 1), FontTypes.MainMenu);

            base.InitTransitionOn();
        }

        public override void HandleInput(object caller, HandleInputEventArgs e)
        {
            // Only listed controllers are polled, and an index outside 0 to MAX_CONTROLLERS-1,
            // such as -1, is skipped before it is cast to PlayerIndex. Returning after the first
            // hit closes the menu at most once per input pass.
            for (int i = 0; i < _controllerIndexes.Count; ++i)
            {
                if (_controllerIndexes[i] >= 0 && _controllerIndexes[i] < GameManager.MAX_CONTROLLERS)
                {
                    PlayerIndex index = (PlayerIndex)_controllerIndexes[i];
                    if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, index, out index))
                    {
                        _ClosePauseMenu(null, null);
                        return;
                    }
                }
            }
        }

        protected override void _InitScreenObjects()
        {
            this._InitMenuBG();

            base._InitScreenObjects();
        }

        private void _InitMenuBG()
        {
            // The background panel keeps a 2 by 8 size and slides from x 1500 to x 1040 at y 360
            // as the screen transitions on.
            SpriteInfo info = new SpriteInfo();
            info.SpriteName = "menuBG";
            info.Depth = .3f;
            info.Visible = true;
            info.UseBaseInterfaceDictionary = true;
            info.Size = new Vector2(2, 8);
            info.Position = new Vector2(1500, 360);

            TransitionInfo transInfo = new TransitionInfo();
            transInfo.SpriteInfo = info;
            transInfo.InitialSize = new Vector2(2, 8);
            transInfo.ActiveSize = new Vector2(2, 8);
            transInfo.InitialPosition = new Vector2(1500, 360);
            transInfo.ActivePosition = new Vector2(1040, 360);
            transInfo.ManagerTransitionOn = true;
            transInfo.ManagerTransitionOff = false;
            transInfo.InterpolatePosition = true;
            _transitionInfo.Add("menuBG", transInfo);
            _dynamicSpriteInfo.Add("menuBG", info);
        }

        /// <summary>
        /// Resume is always first and Quit is always last, while Restart is added only outside
        /// Arcade mode. This gives three entries normally and two in Arcade.
        /// </summary>
        private void _CreateMenu()
        {
            MenuEntry resume = new MenuEntry("");
            resume.Text = "Resume";
            resume.MenuOwner = this;
            resume.FontType = WeltaLia.Fonts.FontTypes.MainMenu;
            resume.Selected += _ClosePauseMenu;

            _menu.MenuEntries.Add(resume);

            if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
            {
                MenuEntry restart = new MenuEntry("");
                restart.Text = "Restart";
                restart.MenuOwner = this;
                restart.FontType = WeltaLia.Fonts.FontTypes.MainMenu;
                restart.Selected += _CreateRestartPrompt;

                _menu.MenuEntries.Add(restart);
            }

            MenuEntry mainMenu = new MenuEntry("");
            mainMenu.Text = "Quit to Main Menu";
            mainMenu.MenuOwner = this;
            mainMenu.FontType = WeltaLia.Fonts.FontTypes.MainMenu;
            mainMenu.Selected += _CreateQuitPrompt;

            _menu.MenuEntries.Add(mainMenu);

            _menu.Initialize(true, 0);
        }

        /// <summary>
        /// Runs only as the confirm callback of the quit prompt. It disables the menu, then goes to
        /// the Trial End screen group if a trial has played two or more games, or to the main menu
        /// otherwise.
        /// </summary>
        protected void _QuitGame(object o, EventArgs e)
        {
            _menu.IsMenuActive = false;
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && BeamMachineGame.Instance.TrialGamesPlayed >= 2)
            {
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Trial End", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
            else
            {
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Main Menu", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
        }

        /// <summary>
        /// Undoes what InitTransitionOn paused: it switches back to the play screen, clears the
        /// Paused flag and resumes each board's sounds and the music. Resume, Start and a confirmed
        /// restart all end here.
        /// </summary>
        protected void _ClosePauseMenu(object o, EventArgs e)
        {
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.SetNextScreen(GameManager.Instance.PlayScreen);
            GameManager.Instance.Paused = false;

            for (int i = 0; i < GameManager.Instance.Boards.Count; ++i)
            {
                GameManager.Instance.Boards[i].UnPauseSirenSound();
                GameManager.Instance.Boards[i].UnPauseConnectionHumSound();
            }

            GameManager.Instance.UnPauseGameMusic();
        }

        protected void _CreateRestartPrompt(object o, EventArgs e)
        {
            String message = "Are you sure you want to restart? All current progress will be lost.";

            // Confirming calls _RestartGame. The second callback slot is left null.
            Prompt prompt = new Prompt("Warning", message, _RestartGame, null, _controllerIndexes, this, true);
            _owner.ScreenManager.SetNextScreen(prompt);
        }

        protected void _CreateQuitPrompt(object o, EventArgs e)
        {
            String message = "Are you sure you want to quit? All current progress will be lost.";

            Prompt prompt = new Prompt("Warning", message, _QuitGame, null, _controllerIndexes, this, true);
            _owner.ScreenManager.SetNextScreen(prompt);
        }

        /// <summary>
        /// Uses the same trial check as _QuitGame, so a trial with two or more games played leaves
        /// for Trial End instead of restarting. Otherwise the game is reset and then unpaused
        /// through _ClosePauseMenu.
        /// </summary>
        protected void _RestartGame(object o, EventArgs e)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && BeamMachineGame.Instance.TrialGamesPlayed >= 2)
            {
                BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Trial End", true, BeamMachineGame.Instance.GraphicsDeviceManager);
            }
            else
            {
                GameManager.Instance.ResetGame();
                this._ClosePauseMenu(null, null);
            }
        }
    }
}
