/*
 * Runs the main menu screen inside a FrontEndScreenGroup, whose texture and effect dictionaries
 * supply the logos and background by key. Construction sets up a one-player MenuSystem and
 * registers the screen as the static Instance. _InitScreenObjects then queues sprite and
 * transition data for the logos and the sliding menu panel, and creates the leaderboard. Each time
 * the screen transitions on, the menu entries are built; when it becomes active, the group's music
 * starts, profile stats load for the active controller and the leaderboard fills. Menu entries and
 * BackOut move on by handing a new or shared screen to the owner's ScreenManager.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using WeltaLia;
using static WeltaLia.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
#endregion


namespace BeamMachine
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MainMenu : Screen
    {
        /// <summary>
        /// Created in _InitLeaderboard and used by InitActive and UpdateMenu, so screen objects
        /// must be initialized before either of those runs.
        /// </summary>
        private Leaderboard _leaderboard;

        #region singleton items
            /// <summary>
            /// Set by the constructor to the most recently built MainMenu and reset to null by
            /// ClearInstance; it is null before any MainMenu is constructed.
            /// </summary>
            protected static MainMenu _instance;
            public static MainMenu Instance
            {
                get { return _instance; }
            }
        #endregion

        /// <summary>
        /// Target position of the animated logo. The other two logo targets are offsets added to
        /// this point, so moving it moves the whole logo cluster.
        /// </summary>
        private Vector2 _extremeBeamMainMenuPosition = new Vector2(345, 85); //the point the first logo item will go to
        /// <summary>
        /// Added to the anchor above, this gives the drLis logo and its glow a target of (95,
        /// 57.25).
        /// </summary>
        private Vector2 _drLisMainMenuOffset = new Vector2(-250, -27.75f);   //the offset for the dr lis logo
        /// <summary>
        /// Added to the anchor above, this keeps the machine text at the anchor's x and 66.75
        /// further along y.
        /// </summary>
        private Vector2 _machineMainMenuOffset = new Vector2(0, 66.75f);     //the offset for the machine text
     
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controllingPlayer"></param>
        public MainMenu(int controllingPlayer)
            : base(false)
        {
            Name = "Main Menu";
            // The menu accepts input only from the one controller passed in, which
            // FrontEndScreenGroup sets to the game's active controller.
            _menu = new MenuSystem(this, new List<int> {controllingPlayer});
            _menu.FirstEntryPosition = new Vector2(1200, 400);
            
            TransitionOnTime = TimeSpan.FromSeconds(0.25); //Set the transition on time for the screen
            TransitionOffTime = TimeSpan.Zero;
            _buttonPrompts.Add(new ButtonPrompt("Select", Buttons.A));
            _buttonPrompts.Add(new ButtonPrompt("Back", Buttons.B));
            _instance = this;
        }

        #endregion

        #region overriden screen functions
            /// <summary>
            /// Drops the static reference set by the constructor; after this, Instance returns
            /// null.
            /// </summary>
            public override void ClearInstance()
            {
                _instance = null;
            }

            /// <summary>
            /// Transition on finished
            /// </summary>
            public override void InitTransitionOn()
            {
                // When saving is turned off, any shared save device still held by StorageManager
                // is invalidated each time the menu comes on. The null check skips this when no
                // device is held.
                if (!BeamMachineGame.Instance.DoSaveGame)
                {
                    if (StorageManager.Instance.SharedSaveDevice != null)
                    {
                        StorageManager.Instance.InvalidateSharedSaveDevice();
                    }
                }
                // Entries are built here rather than in the constructor, so Guide.IsTrialMode is
                // read at the moment the screen transitions on.
                _CreateMenu();
                _CreateScreenName();
                base.InitTransitionOn();
            }

            /// <summary>
            /// Called when the screen is completely active
            /// </summary>
            public override void InitActive()
            {
                // The as-cast yields null when the owner is not a FrontEndScreenGroup, and the
                // next line then throws NullReferenceException, so this screen must live in a
                // front-end group. PlayFrontEndMusic leaves a track that is still playing alone,
                // so returning to the menu does not restart it.
                FrontEndScreenGroup sg = _owner as FrontEndScreenGroup;
                sg.PlayFrontEndMusic();

                // Runs on every activation, so stats follow whichever controller is active at that
                // moment.
                BeamMachineGame.Instance.StatManagerComponent.InitializeProfileStatData(BeamMachineGame.Instance.ActiveController);

                _leaderboard.FillLeaderboard();
                // Menu input is enabled only once the screen is fully active and the leaderboard
                // has been filled.
                _menu.IsMenuActive = true;
                base.InitActive();
            }

            /// <summary>
            /// Setup the sprites and effects to be drawn
            /// </summary>
            public override void SetupScreen()
            {
                base.SetupScreen();

                // The background effect comes from the owning group's EffectDictionary, which
                // FrontEndScreenGroup.Load fills under the key "background". The indexer throws
                // KeyNotFoundException if the owner did not load that key.
                _staticSpriteContainer.Begin();
                    //redraw the background in case the other screen updated to the end point when showing the transition off
                _staticSpriteContainer.Add(_owner.EffectDictionary["background"], new Vector2(12.8f, 7.2f),
                    Vector2.Zero, 3.14159f, 0f);
                _staticSpriteContainer.End();
            }

            /// <summary>
            /// Rebuilds the menu and the leaderboard in place. CleanupMenu runs before _CreateMenu,
            /// which only appends entries, and the leaderboard is cleared before it is filled
            /// again. ScreenGroupInterface.UpdateScreenStackMenus calls this for each stacked
            /// screen that has a menu and is not a Prompt.
            /// </summary>
            public override void UpdateMenu()
            {
                _menu.CleanupMenu();
                _CreateMenu();
                _menu.IsMenuActive = true;
                _leaderboard.ClearLeaderboard();
                _leaderboard.FillLeaderboard();
            }

            /// <summary>
            /// Backing out always goes to a freshly built TitleScreen(true) rather than to an
            /// earlier screen instance.
            /// </summary>
            public override void BackOut()
            {
                _owner.ScreenManager.SetNextScreen(new TitleScreen(true));
            }

        #endregion

        #region Initalize Screen Objects
            /// <summary>
            /// Registers sprite and transition data under each sprite's name. Dictionary.Add throws
            /// on a repeated key, so every name here must be unique within this screen's
            /// dictionaries. The logos and leaderboard are set up before the menu panel, and the
            /// base call runs last.
            /// </summary>
            protected override void _InitScreenObjects()
            {
                _InitExtremeBeamInfo();
                _InitMachineInfo();
                _InitDrLisInfo();
                _InitLeaderboard();

                _InitMenuBG();

                base._InitScreenObjects();
            }

            #region object initialization (sprites, animated sprites, etc)
                /// <summary>
                /// initialize the menu BG's info
                /// </summary>
                private void _InitMenuBG()
                {
                    SpriteInfo menuInfo = new SpriteInfo();
                    menuInfo.SpriteName = "menuBG";
                    menuInfo.Depth = 0.3f;
                    menuInfo.Visible = true;
                    // "menuBG" is not among the keys FrontEndScreenGroup.Load adds, and this
                    // sprite sets UseBaseInterfaceDictionary.
                    menuInfo.UseBaseInterfaceDictionary = true;
                    menuInfo.Size = new Vector2(2f, 8f);
                    menuInfo.Position = new Vector2(1500, 360);

                    TransitionInfo menuTInfo = new TransitionInfo();
                    menuTInfo.SpriteInfo = menuInfo;

                    menuTInfo.InitialSize = new Vector2(2f, 8f);
                    menuTInfo.ActiveSize = new Vector2(2f, 8f);
                    menuTInfo.InitialPosition = new Vector2(1500, 360);
                    // The panel keeps its size of (2, 8) and, with InterpolatePosition set, slides
                    // along x from 1500 to 1040 (a move of 460) at a fixed y of 360.
                    menuTInfo.ActivePosition = new Vector2(1040, 360);
                    menuTInfo.ManagerTransitionOn = true;
                    // The screen manager animates this sprite in but not out, which fits the
                    // screen's zero TransitionOffTime.
                    menuTInfo.ManagerTransitionOff = false;
                    menuTInfo.InterpolatePosition = true;

                    _transitionInfo.Add("menuBG", menuTInfo);
                    _dynamicSpriteInfo.Add("menuBG", menuInfo);
                }

                /// <summary>
                /// initialize the extreme beam info/menu BG
                /// </summary>
                private void _InitExtremeBeamInfo()
                {
                    AnimatedSpriteInfo extremeBeamMainMenuInfo = new AnimatedSpriteInfo();
                    extremeBeamMainMenuInfo.SpriteName = "extremeBeamLogoAnim";
                    extremeBeamMainMenuInfo.CurrentFrame = 0;
                    extremeBeamMainMenuInfo.Cycle = true;
                    extremeBeamMainMenuInfo.Depth = 0.3f;
                    // The sheet is 2 frames wide and 3 tall, giving six cells numbered 0 to 5.
                    // With FinalFrame 5 and Cycle set, the logo loops through all six; at 0.4 s
                    // per frame, one loop takes 6 × 0.4 = 2.4 s.
                    extremeBeamMainMenuInfo.FinalFrame = 5;
                    extremeBeamMainMenuInfo.FramesTall = 3;
                    extremeBeamMainMenuInfo.FramesWide = 2;
                    extremeBeamMainMenuInfo.RandomStartFrame = false;
                    extremeBeamMainMenuInfo.UVPosition = new Vector2(1, 1);
                    extremeBeamMainMenuInfo.UVSize = new Vector2(0.5f, 0);
                    extremeBeamMainMenuInfo.Visible = true;
                    extremeBeamMainMenuInfo.TimePerFrame = 0.4f;
                    extremeBeamMainMenuInfo.IsInitialized = false;
                    extremeBeamMainMenuInfo.Size = Vector2.One * 0.5f;

                    TransitionInfo extremeBeamMainMenuTInfo = new TransitionInfo();
                    extremeBeamMainMenuTInfo.SpriteInfo = extremeBeamMainMenuInfo;
                    extremeBeamMainMenuTInfo.ActivePosition = _extremeBeamMainMenuPosition;
                    extremeBeamMainMenuTInfo.ActiveSize = Vector2.One * 0.5f;
                    extremeBeamMainMenuTInfo.ManagerTransitionOn = true;
                    extremeBeamMainMenuTInfo.ManagerTransitionOff = false;
                    extremeBeamMainMenuTInfo.InterpolatePosition = true;
                    // No InitialPosition or InitialSize is set. With UseLastScreensFinalPos and
                    // UseLastScreensFinalSize, the logo starts from the previous screen's final
                    // position and size and moves to the anchor (345, 85).
                    extremeBeamMainMenuTInfo.UseLastScreensFinalPos = true;
                    extremeBeamMainMenuTInfo.UseLastScreensFinalSize = true;

                    _transitionInfo.Add("extremeBeamLogoAnim", extremeBeamMainMenuTInfo);
                    _dynamicSpriteInfo.Add("extremeBeamLogoAnim", extremeBeamMainMenuInfo);
                }

                /// <summary>
                /// initialize the machine info/menu BG
                /// </summary>
                private void _InitMachineInfo()
                {
                    SpriteInfo machineMainMenuInfo = new SpriteInfo();
                    machineMainMenuInfo.SpriteName = "machineLogo";             
                    machineMainMenuInfo.Depth = 0.3f;
                    machineMainMenuInfo.Visible = true;
                    machineMainMenuInfo.Size = Vector2.One * 0.5f;

                    // This TransitionInfo belongs to the machine text sprite.
                    TransitionInfo machineMainMenuTInfo = new TransitionInfo();
                    machineMainMenuTInfo.SpriteInfo = machineMainMenuInfo;
                    machineMainMenuTInfo.InitialSize = Vector2.One * 0.5f;
                    machineMainMenuTInfo.ActiveSize = Vector2.One * 0.5f;
                    // The target is offset plus anchor: (0, 66.75) + (345, 85) = (345, 151.75).
                    // Like the animated logo, this sprite starts from the previous screen's final
                    // position and size.
                    machineMainMenuTInfo.ActivePosition = _machineMainMenuOffset + _extremeBeamMainMenuPosition;
                    machineMainMenuTInfo.ManagerTransitionOn = true;
                    machineMainMenuTInfo.ManagerTransitionOff = false;
                    machineMainMenuTInfo.InterpolatePosition = true;
                    machineMainMenuTInfo.UseLastScreensFinalPos = true;
                    machineMainMenuTInfo.UseLastScreensFinalSize = true;

                    _transitionInfo.Add("machineLogo", machineMainMenuTInfo);
                    _dynamicSpriteInfo.Add("machineLogo", machineMainMenuInfo);
                }

                /// <summary>
                /// initialize the dr. lis logo base/menu BG
                /// </summary>
                private void _InitDrLisInfo()
                {
                    SpriteInfo drLisMainMenuInfo = new SpriteInfo();
                    drLisMainMenuInfo.SpriteName = "drLisLogoBase";
                    // The base logo sits at depth 0.1, between the glow at 0 and the other logos
                    // and menu panel at 0.3.
                    drLisMainMenuInfo.Depth = 0.1f;
                    drLisMainMenuInfo.Visible = true;
                    drLisMainMenuInfo.Rotation = -0.3f;
                    drLisMainMenuInfo.Size = Vector2.One * 0.5f;

                    TransitionInfo drLisMainMenuTInfo = new TransitionInfo();
                    drLisMainMenuTInfo.SpriteInfo = drLisMainMenuInfo;
                    drLisMainMenuTInfo.ManagerTransitionOn = true;
                    drLisMainMenuTInfo.ManagerTransitionOff = false;
                    drLisMainMenuTInfo.InterpolatePosition = true;
                    drLisMainMenuTInfo.UseLastScreensFinalPos = true;
                    drLisMainMenuTInfo.UseLastScreensFinalSize = true;
                    // The target is (-250, -27.75) + (345, 85) = (95, 57.25). The glow uses the
                    // same target, the same -0.3 rotation and the same 0.5 size, so it stays lined
                    // up with the base while both move.
                    drLisMainMenuTInfo.ActivePosition = _drLisMainMenuOffset + _extremeBeamMainMenuPosition;
                    drLisMainMenuTInfo.ActiveSize = Vector2.One * 0.5f;

                    _transitionInfo.Add("drLisLogoBase", drLisMainMenuTInfo);
                    _dynamicSpriteInfo.Add("drLisLogoBase", drLisMainMenuInfo);

                    SpriteInfo drLisLogoLight = new SpriteInfo();
                    drLisLogoLight.SpriteName = "drLisLogoGlow";
                    drLisLogoLight.Depth = 0f;
                    drLisLogoLight.Visible = true;
                    drLisLogoLight.Rotation = -0.3f;
                    // Only the glow layer sets PulseTime (one second) and a 0.75 VisibilityLevel;
                    // the base sets neither field.
                    drLisLogoLight.PulseTime = 1f;
                    drLisLogoLight.VisibilityLevel = 0.75f;
                    drLisLogoLight.Size = Vector2.One * 0.5f;

                    TransitionInfo drLisLogoLightTInfo = new TransitionInfo();
                    drLisLogoLightTInfo.SpriteInfo = drLisLogoLight;
                    drLisLogoLightTInfo.ManagerTransitionOn = true;
                    drLisLogoLightTInfo.ManagerTransitionOff = false;
                    drLisLogoLightTInfo.InterpolatePosition = true;
                    drLisLogoLightTInfo.UseLastScreensFinalPos = true;
                    drLisLogoLightTInfo.UseLastScreensFinalSize = true;
                    drLisLogoLightTInfo.ActivePosition = _drLisMainMenuOffset + _extremeBeamMainMenuPosition;
                    drLisLogoLightTInfo.ActiveSize = Vector2.One * 0.5f;

                    // Registered after the base under its own key, "drLisLogoGlow", which is also
                    // the texture key FrontEndScreenGroup.Load uses for it.
                    _transitionInfo.Add("drLisLogoGlow", drLisLogoLightTInfo);
                    _dynamicSpriteInfo.Add("drLisLogoGlow", drLisLogoLight);
                }

                /// <summary>
                /// initalize the leaderboard
                /// </summary>
                private void _InitLeaderboard()
                {
                    // Filters to multiplayer scores; the board is first filled when InitActive
                    // runs.
                    _leaderboard = new Leaderboard(this, Leaderboard.LeaderboardFilterEnum.MultiplayerScore);
                }
            #endregion
        #endregion

        #region menu interactions
                /// <summary>
                /// Adds entries in display order: Single Player, Local Multiplayer, Unlock Full
                /// Game (trial mode only), Options, How To Play, Exit Game. That gives six entries
                /// in trial mode and five otherwise, so Options and every later entry shift by one
                /// position between the two modes.
                /// </summary>
                protected void _CreateMenu()
                {
                    MenuEntry singlePlayerMenuEntry = new MenuEntry("");
                    singlePlayerMenuEntry.Text = "Single Player";
                    singlePlayerMenuEntry.MenuOwner = this;
                    singlePlayerMenuEntry.FontType = FontTypes.MainMenu;
                    singlePlayerMenuEntry.Selected += _SinglePlayerMenu;
                    _menu.MenuEntries.Add(singlePlayerMenuEntry);

                    MenuEntry multiPlayerMenuEntry = new MenuEntry("");
                    multiPlayerMenuEntry.Text = "Local Multiplayer";
                    multiPlayerMenuEntry.MenuOwner = this;
                    multiPlayerMenuEntry.FontType = FontTypes.MainMenu;
                    multiPlayerMenuEntry.Selected += _StartPVPMode;
                    _menu.MenuEntries.Add(multiPlayerMenuEntry);

                    if(Guide.IsTrialMode)
                    {
                        MenuEntry marketplaceMenuEntry = new MenuEntry("");
                        marketplaceMenuEntry.Text = "Unlock Full Game";
                        marketplaceMenuEntry.MenuOwner = this;
                        marketplaceMenuEntry.FontType = FontTypes.MainMenu;
                        marketplaceMenuEntry.Selected += _OpenMarketplace;
                        _menu.MenuEntries.Add(marketplaceMenuEntry);
                    }

                    MenuEntry optionsMenuEntry = new MenuEntry("");
                    optionsMenuEntry.Text = "Options";
                    optionsMenuEntry.MenuOwner = this;
                    optionsMenuEntry.FontType = FontTypes.MainMenu;
                    optionsMenuEntry.Selected += _OptionsMenu;
                    _menu.MenuEntries.Add(optionsMenuEntry);

                    MenuEntry howToPlayMenuEntry = new MenuEntry("");
                    howToPlayMenuEntry.Text = "How To Play";
                    howToPlayMenuEntry.MenuOwner = this;
                    howToPlayMenuEntry.FontType = FontTypes.MainMenu;
                    howToPlayMenuEntry.Selected += _HowToPlayMenu;
                    _menu.MenuEntries.Add(howToPlayMenuEntry);

                    MenuEntry quitMenuEntry = new MenuEntry("");
                    quitMenuEntry.Text = "Exit Game";
                    quitMenuEntry.MenuOwner = this;
                    quitMenuEntry.FontType = FontTypes.MainMenu;
                    quitMenuEntry.Selected += _Quit;
                    _menu.MenuEntries.Add(quitMenuEntry);

                    // Called only after every entry is added, so the menu is set up with the full
                    // list.
                    _menu.Initialize(false, 0);
                }

                /// <summary>
                /// triggered when a gamer wants to start a single player game
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _SinglePlayerMenu(object o, EventArgs e)
                {
                    // The single-player menu is bound to the controller that is active at the
                    // moment of selection.
                    _owner.ScreenManager.SetNextScreen(new SinglePlayerMenu(BeamMachineGame.Instance.ActiveController));
                }

                /// <summary>
                /// triggered when a gamer wants to go to the how to play menu
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _HowToPlayMenu(object o, EventArgs e)
                {
                    _owner.ScreenManager.SetNextScreen(new HowToPlayScreen());
                }

                /// <summary>
                /// triggered when the user wants to go to the options menu
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _OptionsMenu(object o, EventArgs e)
                {
                    _owner.ScreenManager.SetNextScreen(new OptionsMenu());
                }

                /// <summary>
                /// triggered when a player wants to exit the game
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _Quit(object o, EventArgs e)
                {
                    // In trial mode, Exit Game leads to TrialEndScreen instead of closing the
                    // game; only the full game calls Exit directly.
                    if(Guide.IsTrialMode)
                    {
                        _owner.ScreenManager.SetNextScreen(new TrialEndScreen());
                    }
                    else
                    {
                        BeamMachineGame.Instance.Exit();
                    }
                }

                /// <summary>
                /// Starts a pvp game
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _StartPVPMode(object o, EventArgs e)
                {
                    // Unlike the other entries, this one reuses the shared
                    // SelectPlayersScreen.Instance instead of constructing a new screen.
                    _owner.ScreenManager.SetNextScreen(SelectPlayersScreen.Instance);
                }

                /// <summary>
                /// Open up the marketplace if the active gamer is signed in and may purchase content
                /// </summary>
                /// <param name="o"></param>
                /// <param name="e"></param>
                private void _OpenMarketplace(object o, EventArgs e)
                {
                    // A value of -1 means no signed-in gamer was found. foundPlayerIndex starts at
                    // PlayerIndex.One but is only used after a match sets it.
                    int foundGamerIndex = -1;
                    PlayerIndex foundPlayerIndex = PlayerIndex.One;

                    for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                    {
                        // A signed-in gamer matches when their PlayerIndex, cast to int, equals
                        // the active controller number; for example, controller 2 matches
                        // PlayerIndex.Three. The first match ends the search.
                        if ((int)Gamer.SignedInGamers[i].PlayerIndex == BeamMachineGame.Instance.ActiveController)
                        {
                            foundGamerIndex = i;
                            foundPlayerIndex = Gamer.SignedInGamers[i].PlayerIndex;
                            break;
                        }
                    }

                    //make sure the player is signed in first.
                    if (foundGamerIndex != -1)
                    {
                        //make sure the player can purchase content

                        if (Gamer.SignedInGamers[foundGamerIndex].Privileges.AllowPurchaseContent)
                        {
                            // The marketplace opens only for a signed-in gamer on the active
                            // controller whose privileges allow purchases.
                            Guide.ShowMarketplace(foundPlayerIndex);
                        }
                        else
                        {
                            //not allowed to purchase content
                            string errorMessage = "The current active gamer profile is not allowed to purchase content.  " +
                                "In order to purchase the game, please sign in to a profile that allows the purchasing of content.";

                            // The prompt is given this screen and a list holding only the active
                            // controller, the same pattern the constructor uses for the
                            // MenuSystem.
                            Prompt showPrompt = new Prompt("Cannot Purchase Content", errorMessage, null, null,
                                new List<int> { BeamMachineGame.Instance.ActiveController }, this, true);

                            // When no gamer on the active controller is signed in, the outer else
                            // branch opens the sign-in guide instead, with one pane and without
                            // requiring an online profile.
                            _owner.ScreenManager.SetNextScreen(showPrompt);
                        }
                    }
                    else
                    {
                        //not signed in, request a signin
                        Guide.ShowSignIn(1, false);
                    }
                }
            #endregion
        }
    }
