/*
 * Builds the screen group for the front-end menus. The constructor picks the first screen from a
 * case-insensitive name. Load fills the shared effect and texture dictionaries and registers the
 * front-end sound group, then base.Load queues that first screen. Screens such as MainMenu read
 * these assets by key through their owning group, and they call PlayFrontEndMusic and StopMusic,
 * which share one cue field. UnloadScreenGroup releases the sound group and cue before the base
 * class clears the dictionaries, so a later Load can add the same keys again without a
 * duplicate-key exception.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Effects;
using WeltaLia;

namespace BeamMachine
{
    /// <summary>
    /// Used for the screen group that'll load the front end screens
    /// </summary>
    public class FrontEndScreenGroup : ScreenGroupInterface
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// <param name="startingScreen">
        /// the screen that the screen group will start on
        /// </param>
        /// </summary>
        public FrontEndScreenGroup(string startingScreen, bool requiresLoadingScreen, IGraphicsDeviceService graphics)
            : base(requiresLoadingScreen, graphics)
        {
            // The name is lower-cased before matching, so "Main Menu" and "main menu" both pick
            // the menu, and a null name throws NullReferenceException here. Any unmatched name
            // falls through to the same TitleScreen(true) that "title screen" gives.
            switch (startingScreen.ToLower())
            {
                case "title screen":
                    _firstScreen = new TitleScreen(true);
                    break;
                case "main menu":
                    // The main menu is bound to whichever controller the game treats as active
                    // when the group is built.
                    _firstScreen = new MainMenu(BeamMachineGame.Instance.ActiveController);
                    break;
                case "splash":
                    // The splash screen is constructed with its own TitleScreen(true) instance,
                    // the same screen the default path starts on.
                    _firstScreen = new CompanySplash(new TitleScreen(true));
                    break;
                case "trial end":
                    _firstScreen = new TrialEndScreen();
                    break;
                default:
                    _firstScreen = new TitleScreen(true);
                    break;
            }
        }
        #endregion

        #region overriden functions
        /// <summary>
        /// load the basic fixtures of the screen
        /// </summary>
        public override void Load()
        {
            // Screens look up these keys, not the asset paths. For example, MainMenu reads
            // EffectDictionary["background"] and uses "machineLogo" as a sprite name even though
            // the asset is machineText. Dictionary.Add throws on a key that is already present, so
            // Load must not run twice unless UnloadScreenGroup clears the dictionaries in between.
            _effectDictionary.Add("companySplash", BeamMachineGame.Instance.Content.Load<BaseRenderableEffect>("Materials/companySplash"));
            _effectDictionary.Add("background", BeamMachineGame.Instance.Content.Load<BaseRenderableEffect>("Materials/FrontEnd/background"));

            _textureDictionary.Add("extremeBeamLogoAnim", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/extremeBeamLogoAnim"));
            _textureDictionary.Add("machineLogo",         BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/machineText"));
            _textureDictionary.Add("drLisLogoBase",       BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/drLisLogo"));
            _textureDictionary.Add("drLisLogoGlow",       BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/drLisLightLogo"));
            _textureDictionary.Add("pressStart",          BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/pressStartToPlay"));
            _textureDictionary.Add("pressStartGlow",      BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/pressStartToPlayGlow"));
            _textureDictionary.Add("coloredController",   BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/coloredController"));
            _textureDictionary.Add("grayController",      BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/grayscaleController"));
            _textureDictionary.Add("promptBG",            BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/promptBackground"));
            _textureDictionary.Add("defaultGamerPic",     BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/noGamerProfilePic"));
            _textureDictionary.Add("playerInfoTab",       BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/playerInfoTab"));
            _textureDictionary.Add("leaderboard",         BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/leaderboard"));
            _textureDictionary.Add("nemesisBattle",       BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/nemesisBattle"));
            _textureDictionary.Add("arrowGlow",           BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/arrowSelectable"));
            _textureDictionary.Add("arrowBase",           BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/arrowNonSelectable"));
            _textureDictionary.Add("howToPlay",           BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/howToPlay"));
            _textureDictionary.Add("credits",             BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/credits"));

            // PlayFrontEndMusic plays cues from the "frontEndSG" group, so music can only start
            // after this registration.
            SoundManager.Instance.RegisterSoundGroup("frontEndSG", "Content/Sound/FrontEnd.xwb", "Content/Sound/FrontEnd.xsb");

            // Called last because the base Load queues the first screen through
            // ScreenManager.SetNextScreen, and every asset above must already be in the
            // dictionaries when that screen comes up.
            base.Load();
        }

        /// <summary>
        /// Plays the front end music if it is not already playing
        /// </summary>
        public void PlayFrontEndMusic()
        {
            // The cue is kept rather than started on every call, so repeated calls from
            // MainMenu.InitActive do not stack copies of the track. A cue that has stopped playing
            // or has been disposed, as StopMusic leaves it, is replaced by a fresh one from the
            // sound group.
            if (_frontEndMusic == null)
            {
                _frontEndMusic = SoundManager.Instance.PlaySound("frontEndSG", "frontEndMusic");
            }
            else
            {
                if (!_frontEndMusic.IsPlaying || _frontEndMusic.IsDisposed)
                    _frontEndMusic = SoundManager.Instance.PlaySound("frontEndSG", "frontEndMusic");
            }
        }

        /// <summary>
        /// Stops the playing music
        /// </summary>
        public void StopMusic()
        {
            // The cue is stopped as authored and disposed, but the field keeps the reference, so
            // IsDisposed is what later calls use to tell that it is gone.
            if (_frontEndMusic != null)
            {
                if(!_frontEndMusic.IsDisposed)
                {
                    _frontEndMusic.Stop(AudioStopOptions.AsAuthored);
                    _frontEndMusic.Dispose();
                }
            }
        }

        /// <summary>
        /// Unloads the scene group so the content does not remain in memory
        /// </summary>
        public override void UnloadScreenGroup()
        {
            // The sound group is looked up by the name Load registered. It is unregistered before
            // the cue is disposed and before base.UnloadScreenGroup clears the managers and
            // dictionaries.
            SoundManager.Instance.UnregisterSoundGroup(SoundManager.Instance.GetSoundGroup("frontEndSG"));

            if (_frontEndMusic != null)
            {
                if (!_frontEndMusic.IsDisposed)
                {
                    // Unlike StopMusic, this path disposes the cue without calling Stop first.
                    _frontEndMusic.Dispose();
                }
            }

            base.UnloadScreenGroup();
        }
        #endregion

        #region member variables
        /// <summary>
        /// Stores the current cue of the music being played
        /// </summary>
        private Cue _frontEndMusic;
        #endregion
    }
}
