/*
 * Builds the single-player menu screen: two text entries (quick play and arcade), logo and
 * background sprites that slide into place, and a leaderboard whose score filter follows the
 * highlighted entry. The constructor sets up a MenuSystem for one controller. _InitScreenObjects
 * creates the sprites and the leaderboard, and InitTransitionOn builds the entries. InitActive
 * then fills the leaderboard, enables the menu and hooks its OnScroll. Quick play hands control to
 * a gameplay screen group through the scene interface controller, while arcade mode and backing
 * out swap in other screens through the owner's screen manager.
 */
namespace BeamMachine
{
    using System;
    using System.Collections.Generic;
    using WeltaLia;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class SinglePlayerMenu : Screen
    {
        /// <summary>
        /// Points at the most recently constructed menu until ClearInstance sets it back to null.
        /// </summary>
        protected static SinglePlayerMenu _instance;

        public static SinglePlayerMenu Instance
        {
            get { return _instance; }
        }

        #region Fields

        private Leaderboard _leaderboard;
        /// <summary>
        /// Anchor for the logo cluster: the two offsets below are added to it, so moving this point
        /// moves every logo together.
        /// </summary>
        private Vector2 _extremeBeamMainMenuPosition = new Vector2(345.0f, 85.0f);
        /// <summary>
        /// Anchor plus this offset places the drLis logo and its glow at (95, 57.25); the machine
        /// offset below gives (345, 151.75).
        /// </summary>
        private Vector2 _drLisMainMenuOffset = new Vector2(-250.0f, -27.75f);
        private Vector2 _machineMainMenuOffset = new Vector2(0.0f, 66.75f);

        #endregion

        #region Constructors

        /// <summary>
        /// The menu listens only to the one controller index passed in; transition on takes a
        /// quarter second and transition off is immediate.
        /// </summary>
        public SinglePlayerMenu(int controllingPlayer)
            : base(false)
        {
            this.Name = "Single Player";
            this._menu = new MenuSystem(this, new List<int> { controllingPlayer });
            this._menu.FirstEntryPosition = new Vector2(1200f, 400);
            this.TransitionOnTime = TimeSpan.FromSeconds(0.25f);
            this.TransitionOffTime = TimeSpan.FromSeconds(0f);
            this._buttonPrompts.Add(new ButtonPrompt("Select", Buttons.A));
            this._buttonPrompts.Add(new ButtonPrompt("Back", Buttons.B));
            _instance = this;
        }

        #endregion
        /// <summary>
        /// Clear the instance.
        /// </summary>
        public override void ClearInstance()
        {
            _instance = null;
        }

        public override void InitTransitionOn()
        {
            // _CreateMenu leaves the menu inactive, so its entries show during the transition but
            // scrolling and selecting wait until InitActive or UpdateMenu turn it on.
            this._CreateMenu();
            this._CreateScreenName();
            base.InitTransitionOn();
        }

        public override void UpdateMenu()
        {
            // Removing the old entries' text keys first lets _CreateMenu register the new entries
            // under the same menuEntry keys.
            this._menu.CleanupMenu();
            this._CreateMenu();
            this._menu.IsMenuActive = true;

            // The rebuilt menu highlights quick play, so the table follows it; clearing first
            // keeps old rows out of the table when it is filled again.
            this._leaderboard.Filter = Leaderboard.LeaderboardFilterEnum.QuickPlayScore;
            this._leaderboard.ClearLeaderboard();
            this._leaderboard.FillLeaderboard();
        }

        public override void InitActive()
        {
            this._leaderboard.FillLeaderboard();
            this._menu.IsMenuActive = true;
            // Each scroll that actually moves the highlight flips the leaderboard filter.
            this._menu.OnScroll += this._UpdateLeaderboard;
            base.InitActive();
        }

        public override void SetupScreen()
        {
            base.SetupScreen();

            this._staticSpriteContainer.Begin();
            // The background is sized 1280/100 by 720/100, that is 12.8 by 7.2.
            this._staticSpriteContainer.Add(this._owner.EffectDictionary["background"], new Vector2(1280.0f / 100.0f, 720.0f / 100.0f), Vector2.Zero, 3.14159f, 0.0f);
            this._staticSpriteContainer.End();
        }

        /// <summary>
        /// Allows a screen to handle backing out
        /// </summary>
        public override void BackOut()
        {
            // A fresh main menu is built for the game's active controller each time this screen is
            // backed out of.
            this._owner.ScreenManager.SetNextScreen(new MainMenu(BeamMachineGame.Instance.ActiveController));
        }

        /// <summary>
        /// Toggles between ArcadeScore and QuickPlayScore rather than reading which entry is
        /// highlighted. It stays in step because there are two entries and the filter starts at
        /// QuickPlayScore with entry 0 highlighted, so moving to arcade sets ArcadeScore and moving
        /// back sets QuickPlayScore. When only one entry can be highlighted, a scroll lands back on
        /// it, OnScroll is not raised and the filter stays as it is.
        /// </summary>
        private void _UpdateLeaderboard(object caller, EventArgs e)
        {
            if (this._leaderboard.Filter == Leaderboard.LeaderboardFilterEnum.ArcadeScore)
            {
                this._leaderboard.Filter = Leaderboard.LeaderboardFilterEnum.QuickPlayScore;
            }
            else
            {
                this._leaderboard.Filter = Leaderboard.LeaderboardFilterEnum.ArcadeScore;
            }

            this._leaderboard.FillLeaderboard();
        }

        /// <summary>
        /// Each sprite is registered under its sprite name in both _transitionInfo and
        /// _dynamicSpriteInfo. The leaderboard that InitActive, UpdateMenu and _UpdateLeaderboard
        /// use is only created here.
        /// </summary>
        protected override void _InitScreenObjects()
        {
            this._InitExtremeBeamInfo();
            this._InitMachineInfo();
            this._InitDrLisInfo();
            this._InitLeaderboard();
            this._InitMenuBG();

            base._InitScreenObjects();
        }

        /// <summary>
        /// The menuBG panel keeps a 2 by 8 size. When the manager transitions the screen on, it
        /// slides along y 360 from x 1500 to x 1040; it has no manager transition off.
        /// </summary>
        private void _InitMenuBG()
        {
            SpriteInfo tempInfo = new SpriteInfo();
            tempInfo.SpriteName = "menuBG";
            tempInfo.Depth = 0.3f;
            tempInfo.Visible = true;
            tempInfo.UseBaseInterfaceDictionary = true;
            tempInfo.Size = new Vector2(2f, 8.0f);
            tempInfo.Position = new Vector2(1500.0f, 360.0f);
            TransitionInfo tempTransitionInfo = new TransitionInfo();
            tempTransitionInfo.SpriteInfo = tempInfo;
            tempTransitionInfo.InitialSize = new Vector2(2f, 8.0f);
            tempTransitionInfo.ActiveSize = new Vector2(2f, 8.0f);
            tempTransitionInfo.InitialPosition = new Vector2(1500.0f, 360.0f);
            tempTransitionInfo.ActivePosition = new Vector2(1040.0f, 360.0f);
            tempTransitionInfo.ManagerTransitionOn = true;
            tempTransitionInfo.ManagerTransitionOff = false;
            tempTransitionInfo.InterpolatePosition = true;
            this._transitionInfo.Add("menuBG", tempTransitionInfo);
            this._dynamicSpriteInfo.Add("menuBG", tempInfo);
        }

        private void _InitLeaderboard()
        {
            this._leaderboard = new Leaderboard(this, Leaderboard.LeaderboardFilterEnum.QuickPlayScore);
        }

        /// <summary>
        /// Six frames sit on a sheet two cells wide and three tall, so each UV cell is 0.5 by
        /// 0.333. With Cycle set, frames 0 to 5 repeat, each shown for 0.4 seconds, giving a 2.4
        /// second loop. No start position or size is set here, which leaves the start to the
        /// UseLastScreensFinal flags.
        /// </summary>
        private void _InitExtremeBeamInfo()
        {
            AnimatedSpriteInfo tempInfo = new AnimatedSpriteInfo();
            tempInfo.SpriteName = "extremeBeamLogoAnim";
            tempInfo.CurrentFrame = 0;
            tempInfo.Cycle = true;
            tempInfo.Depth = 0.3f;
            tempInfo.FinalFrame = 5;
            tempInfo.FrameCount = 6;
            tempInfo.FramesTall = 3;
            tempInfo.FramesWide = 2;
            tempInfo.RandomStartFrame = false;
            tempInfo.UVSize = new Vector2(0.5f, 0.333f);
            tempInfo.UVPosition = new Vector2(1f, 1f);
            tempInfo.Visible = true;
            tempInfo.TimePerFrame = 0.4f;
            tempInfo.Size = Vector2.One * 0.5f;

            TransitionInfo tempTransitionInfo = new TransitionInfo();
            tempTransitionInfo.SpriteInfo = tempInfo;
            tempTransitionInfo.ActivePosition = this._extremeBeamMainMenuPosition;
            tempTransitionInfo.ActiveSize = Vector2.One * 0.5f;
            tempTransitionInfo.ManagerTransitionOn = true;
            tempTransitionInfo.ManagerTransitionOff = false;
            tempTransitionInfo.InterpolatePosition = true;
            tempTransitionInfo.UseLastScreensFinalPos = true;
            tempTransitionInfo.UseLastScreensFinalSize = true;

            this._transitionInfo.Add("extremeBeamLogoAnim", tempTransitionInfo);
            this._dynamicSpriteInfo.Add("extremeBeamLogoAnim", tempInfo);
        }

        /// <summary>
        /// The static machine logo shares the animated logo's half scale and transition flags but
        /// sets InitialSize explicitly; it ends at (345, 151.75).
        /// </summary>
        private void _InitMachineInfo()
        {
            SpriteInfo tempInfo = new SpriteInfo();
            tempInfo.SpriteName = "machineLogo";
            tempInfo.Depth = 0.3f;
            tempInfo.Visible = true;
            tempInfo.Size = Vector2.One * 0.5f;

            TransitionInfo tempTransitionInfo = new TransitionInfo();
            tempTransitionInfo.SpriteInfo = tempInfo;
            tempTransitionInfo.InitialSize = Vector2.One * 0.5f;
            tempTransitionInfo.ActiveSize = Vector2.One * 0.5f;
            tempTransitionInfo.ActivePosition = this._machineMainMenuOffset + this._extremeBeamMainMenuPosition;
            tempTransitionInfo.ManagerTransitionOn = true;
            tempTransitionInfo.ManagerTransitionOff = false;
            tempTransitionInfo.InterpolatePosition = true;
            tempTransitionInfo.UseLastScreensFinalPos = true;
            tempTransitionInfo.UseLastScreensFinalSize = true;

            this._transitionInfo.Add("machineLogo", tempTransitionInfo);
            this._dynamicSpriteInfo.Add("machineLogo", tempInfo);
        }

        /// <summary>
        /// The drLis logo is two sprites with the same -0.3 rotation, half scale, transition flags
        /// and end point (95, 57.25): a base at depth 0.1, and a glow at depth 0.0 with a pulse
        /// time of 1.0 and a visibility level of 0.75.
        /// </summary>
        private void _InitDrLisInfo()
        {
            SpriteInfo tempInfo = new SpriteInfo();
            tempInfo.SpriteName = "drLisLogoBase";
            tempInfo.Depth = 0.1f;
            tempInfo.Visible = true;
            tempInfo.Rotation = -0.3f;
            tempInfo.Size = Vector2.One * 0.5f;

            TransitionInfo tempTransitionInfo = new TransitionInfo();
            tempTransitionInfo.SpriteInfo = tempInfo;
            tempTransitionInfo.ManagerTransitionOn = true;
            tempTransitionInfo.ManagerTransitionOff = false;
            tempTransitionInfo.InterpolatePosition = true;
            tempTransitionInfo.UseLastScreensFinalPos = true;
            tempTransitionInfo.UseLastScreensFinalSize = true;
            tempTransitionInfo.ActivePosition = this._drLisMainMenuOffset + this._extremeBeamMainMenuPosition;
            tempTransitionInfo.ActiveSize = Vector2.One * 0.5f;

            this._transitionInfo.Add("drLisLogoBase", tempTransitionInfo);
            this._dynamicSpriteInfo.Add("drLisLogoBase", tempInfo);

            SpriteInfo glowInfo = new SpriteInfo();
            glowInfo.SpriteName = "drLisLogoGlow";
            glowInfo.Depth = 0.0f;
            glowInfo.Visible = true;
            glowInfo.Rotation = -0.3f;
            glowInfo.PulseTime = 1.0f;
            glowInfo.VisibilityLevel = 0.75f;
            glowInfo.Size = Vector2.One * 0.5f;

            TransitionInfo glowTransitionInfo = new TransitionInfo();
            glowTransitionInfo.SpriteInfo = glowInfo;
            glowTransitionInfo.ManagerTransitionOn = true;
            glowTransitionInfo.ManagerTransitionOff = false;
            glowTransitionInfo.InterpolatePosition = true;
            glowTransitionInfo.UseLastScreensFinalPos = true;
            glowTransitionInfo.UseLastScreensFinalSize = true;
            glowTransitionInfo.ActivePosition = this._drLisMainMenuOffset + this._extremeBeamMainMenuPosition;
            glowTransitionInfo.ActiveSize = Vector2.One * 0.5f;

            this._transitionInfo.Add("drLisLogoGlow", glowTransitionInfo);
            this._dynamicSpriteInfo.Add("drLisLogoGlow", glowInfo);
        }

        /// <summary>
        /// Quick play is added first and arcade second, so they are indices 0 and 1.
        /// Initialize(false, 0) highlights quick play, matching the leaderboard's starting
        /// QuickPlayScore filter, and leaves the menu inactive until it is switched on.
        /// </summary>
        protected void _CreateMenu()
        {
            MenuEntry quickPlayEntry = new MenuEntry(string.Empty);
            quickPlayEntry.Text = "Quick Play";
            quickPlayEntry.MenuOwner = this;
            quickPlayEntry.FontType = Fonts.FontTypes.MainMenu;
            quickPlayEntry.Selected += new EventHandler<EventArgs>(this._PVCQuickPlay);
            this._menu.MenuEntries.Add(quickPlayEntry);

            MenuEntry arcadeModeEntry = new MenuEntry(string.Empty);
            arcadeModeEntry.Text = "Arcade Mode";
            arcadeModeEntry.MenuOwner = this;
            arcadeModeEntry.FontType = Fonts.FontTypes.MainMenu;
            // In trial mode the arcade entry is still shown, but without a handler it is greyed
            // out and scrolling skips it.
            if (!Guide.IsTrialMode)
            {
                arcadeModeEntry.Selected += new EventHandler<EventArgs>(this._ArcadeMode);
            }
            this._menu.MenuEntries.Add(arcadeModeEntry);

            this._menu.Initialize(false, 0);
        }

        /// <summary>
        /// Turns the menu off first, so MenuSystem ignores further presses. It then sets the game
        /// type to quick play before the active controller is queued for loading and the gameplay
        /// screen group is set as the next interface.
        /// </summary>
        private void _PVCQuickPlay(object o, EventArgs e)
        {
            List<int> newControllers = new List<int>();
            newControllers.Add(BeamMachineGame.Instance.ActiveController);
            newControllers.Add(-1);
            this._menu.IsMenuActive = false;
            GameManager.Instance.GameType = GameManager.GameTypeEnum.QuickPlay;
            BeamMachineGame.Instance.SceneInterfaceController.LoadingControllers.Add(BeamMachineGame.Instance.ActiveController);
            BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new GameplayScreenGroup(newControllers, true, BeamMachineGame.Instance.GraphicsDeviceManager);
        }

        /// <summary>
        /// Arcade mode goes on to the starting-difficulty screen through the screen manager; this
        /// handler is attached only outside trial mode.
        /// </summary>
        private void _ArcadeMode(object o, EventArgs e)
        {
            this._owner.ScreenManager.SetNextScreen(new StartingDifficultyScreen());
        }
    }
}
