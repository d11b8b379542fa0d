using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;

namespace WeltaLia
{
    /// <summary>
    /// Groups a collection of screens into a single component that will allow the user to pause and
    /// and go back into different screens while retaining or recreating the transition states for 
    /// each screen
    /// </summary>
    public class ScreenGroupInterface : SceneInterface
    {
        #region Member Variables
            /// <summary>
            /// Only stored here; it is set by the constructor argument or the property.
            /// </summary>
            protected bool _requiresLoadingScreen;   //determines if a loading screen should be put up

            /// <summary>
            /// Returns true if the screen group requires a loading screen when it is instantiated
            /// </summary>
            public bool RequiresLoadingScreen
            {
                get { return _requiresLoadingScreen; }
                set { _requiresLoadingScreen = value; }
            }
        
            protected Screen _firstScreen;    //the first screen that is loaded
        
            /// <summary>
            /// Returns the first screen that was loaded in the group
            /// </summary>
            public Screen FirstScreen
            {
                get { return _firstScreen; }
            }

            protected List<Screen> _screens;  //a collection of all of the screens that can be accessed in the group

            /// <summary>
            /// Returns the collection of screens accessible in the group
            /// </summary>
            public List<Screen> Screens
            {
                get { return _screens; }
            }

            protected FrameBuffers _frameBuffers;                       //the frame buffers for the scene graph
            protected SceneState _sceneState;                           //the current state of the scene graph
            protected LightingSystemManager _lightingManager;           //the lighting manager for the scene graph
            protected LightingSystemPreferences _preferences = null;    //the preferences for the scene graph

            protected ScreenManager _screenManager; //Stores the screens that will be shown and active

            /// <summary>
            /// Returns the screen manager associated with the screen group
            /// </summary>
            public ScreenManager ScreenManager
            {
                get { return _screenManager; }
            }

            /// <summary>
            /// Returns the sprite manager assocaited with the screen group
            /// </summary>
            public SynapseGaming.LightingSystem.Rendering.SpriteManager SpriteManager
            {
                get
                {
                    // The sprite manager is looked up through the scene's manager list each time
                    // it is read, not cached.
                    return GetManager<SynapseGaming.LightingSystem.Rendering.SpriteManager>(true);
                }
            }

            protected SpriteBatch _spriteBatch;     //the sprite batch used for drawing the sprites

            /// <summary>
            /// Returns the sprite batch
            /// </summary>
            public SpriteBatch SpriteBatch
            {
                get { return _spriteBatch; }
            }

            /// <summary>
            /// Determines if the scene group is marked for deletion
            /// </summary>
            public volatile bool MarkedForDeletion;

            protected Dictionary<string, BaseRenderableEffect> _effectDictionary = new Dictionary<string, BaseRenderableEffect>();

            /// <summary>
            /// Returns the main effect dictionary for the screen group
            /// </summary>
            public Dictionary<string, BaseRenderableEffect> EffectDictionary
            {
                get { return _effectDictionary; }
            }

            protected Dictionary<string, Texture2D> _textureDictionary = new Dictionary<string, Texture2D>();

            /// <summary>
            /// Returns the main texture dictionary for the screen group
            /// </summary>
            public Dictionary<string, Texture2D> TextureDictionary
            {
                get { return _textureDictionary; }
            }
        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requiresLoadingScreen"></param>
        /// <param name="graphics"></param>
        public ScreenGroupInterface(bool requiresLoadingScreen, IGraphicsDeviceService graphics) : base(graphics)
        {
            _requiresLoadingScreen = requiresLoadingScreen;

            _screens = new List<Screen>();

            _lightingManager = new LightingSystemManager(BeamMachine.BeamMachineGame.Instance.Services, BeamMachine.BeamMachineGame.Instance.Content);
            _sceneState      = new SceneState();
            _spriteBatch     = new SpriteBatch(graphics.GraphicsDevice);

            // Default managers are created before the screen and sprite managers are added, so
            // GetManager finds the sprite manager added here.
            this.CreateDefaultManagers(false);
            _screenManager = new ScreenManager();
            this.AddManager(_screenManager);
            this.AddManager(new SynapseGaming.LightingSystem.Rendering.SpriteManager(graphics));

            _frameBuffers = new FrameBuffers(graphics, DetailPreference.Off, DetailPreference.Off);
            // The frame buffers are handed to the resource manager after creation, matching the
            // buffers later passed to BeginFrameRendering in Draw.
            ResourceManager.AssignOwnership(_frameBuffers);
            ShowConsole = true;
        }
        #endregion
        #region public functions
            /// <summary>
            /// Loads the content needed for the screen
            /// </summary>
            public virtual void Load()
            {
                _preferences = new LightingSystemPreferences();
                _preferences.EffectDetail = DetailPreference.Off;
                _preferences.MaxAnisotropy = 4;
                _preferences.PostProcessingDetail = DetailPreference.Off;
                _preferences.ShadowDetail = DetailPreference.High;
                _preferences.ShadowQuality = 0;
                _preferences.TextureSampling = SamplingPreference.Anisotropic;
                _preferences.LightingDetail = DetailPreference.Off;

                SynapseGaming.LightingSystem.Rendering.Scene lightRig = BeamMachine.BeamMachineGame.Instance.Content.Load<SynapseGaming.LightingSystem.Rendering.Scene>("Lights/light_rig");
                lightRig.Name = "light_rig";
                // The light rig goes to both the light manager and the object manager so its
                // lights and objects both enter the scene.
                LightManager.Submit(lightRig);
                ObjectManager.Submit(lightRig);

                // Preferences are applied after the rig is submitted, and the first screen is
                // queued last, so screens only start once content and lighting are ready.
                ApplyPreferences(_preferences);

                ScreenManager.SetNextScreen(_firstScreen);
            }

            /// <summary>
            /// Unloads the scene graph so the content can be unloaded from memory
            /// </summary>
            public virtual void UnloadScreenGroup()
            {

                // Each manager is cleared before removal, and the null checks allow unloading a
                // group whose managers are already gone.
                if (LightManager != null)
                {
                    LightManager.Clear();
                    RemoveManager(LightManager);
                }

                if (ObjectManager != null)
                {
                    ObjectManager.Clear();
                    RemoveManager(ObjectManager);
                }

                if (ScreenManager != null)
                {
                    ScreenManager.Clear();
                    RemoveManager(ScreenManager);
                }
        
                // Particle groupings belong to the game, not to this group, yet their content is
                // unloaded here whenever any group unloads.
                foreach (KeyValuePair<string, ParticleSystem.ParticleGrouping> pair in BeamMachine.BeamMachineGame.Instance.ParticleManager.ParticleGroupings)
                {
                    pair.Value.UnloadParticleContent();
                }

                _effectDictionary.Clear();

                _firstScreen = null;
                _frameBuffers = null;

                _textureDictionary.Clear();
                _screens.Clear();

                // With _sceneState null, Draw becomes a no-op, so an unloaded group can stay in
                // the draw loop without touching released resources.
                _sceneState = null;
                _lightingManager = null;

                _spriteBatch.Dispose();
                _spriteBatch = null;
                _preferences = null;

                Clear();
            }

        /// <summary>
        /// Updates the menus for all the screens in the screen manager
        /// </summary>
        public void UpdateScreenStackMenus()
        {
            for (int i = 0; i < _screenManager.ScreenStack.Count; i++)
            {
                // Prompts are skipped, so an open prompt never has its menu rebuilt behind it.
                if (!(_screenManager.ScreenStack[i] is BeamMachine.Prompt))
                {
                    if (_screenManager.ScreenStack[i].Menu != null)
                    {
                      _screenManager.ScreenStack[i].UpdateMenu();
                    }
                }
            }
        }
            /// <summary>
            /// Update the scene if the loading screen is off
            /// </summary>
            /// <param name="gameTime"></param>
            public override void Update(GameTime gameTime)
            {
                // The whole scene, particles included, is frozen while a loading screen is up.
                if (BeamMachine.BeamMachineGame.Instance.SceneInterfaceController.LoadingScreen == null)
                {
                    base.Update(gameTime);

                    if (BeamMachine.BeamMachineGame.Instance.ParticleManager != null)
                    {
                        BeamMachine.BeamMachineGame.Instance.ParticleManager.Update(gameTime);
                    }
                }
            }
        
        /// <summary>
        /// Draws all of the screens in the scene group
        /// </summary>
        /// <param name="gametime"></param>
        public virtual void Draw(GameTime gametime)
        {
            if (_sceneState != null)
            {
                // 12.8 matches the background placement in MainMenu.SetupScreen and sets the
                // visible width of the scene.
                _sceneState.BeginFrameRendering(Vector2.Zero, 12.8f,
                    BeamMachine.BeamMachineGame.Instance.GraphicsDevice.Viewport.AspectRatio, 
                    gametime, null, _frameBuffers, true);
                
                BeginFrameRendering(_sceneState);

                RenderManager.Render();

                // A single back-to-front batch covers every screen, the stack effect and the
                // particles. Order within it comes from sprite depth, not call order.
                _spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                for (int i = 0; i < ScreenManager.ScreenStack.Count; i++)
                {
                    // Screens are drawn bottom to top, and each receives its stack index.
                    ScreenManager.ScreenStack[i].Render(gametime, i);
                }

                // The stack effect is drawn only when a screen is layered over another.
                if (ScreenManager.ScreenStack.Count > 1)
                {
                    ScreenManager.RenderScreenStackEffect(_spriteBatch);
                }

                //particles are the top of the render queue
                if (BeamMachine.BeamMachineGame.Instance.ParticleManager != null)
                {
                    BeamMachine.BeamMachineGame.Instance.ParticleManager.Draw(gametime, _spriteBatch);
                }
                _spriteBatch.End();

                EndFrameRendering();
                _sceneState.EndFrameRendering();
            }
        }

        /// <summary>
        /// action that happens on a scene group when a new scene group is done
        /// </summary>
        protected void _DoneLoading()
        {
            // A full collection is forced while loading, before the controller is told that the
            // next interface has finished.
            GC.Collect();
            BeamMachine.BeamMachineGame.Instance.SceneInterfaceController.LoadingNextInterface = false;
        }
        #endregion
    }
}
