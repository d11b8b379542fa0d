/*
 * Runs the game loop and holds the game-wide services: graphics, lighting, input, particles,
 * sound, stats, settings and the scene interface controller, all reachable through the static
 * Instance. Update and Draw only pass control to the base Game until the splash component reports
 * it is done; after that, input, sound and the scene controller run each frame. The active
 * controller's sign-in state decides whether a sign-out or a sign-in handler is attached to
 * SignedInGamer. Those handlers, and storage failures, raise a prompt and queue the title screen.
 * PurchaseHandler is polled every frame so that a purchase made during trial mode leads to a
 * storage-selection prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

using WeltaLia;
using Color = Microsoft.Xna.Framework.Color;
using ParticleSystem;

namespace BeamMachine
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class BeamMachineGame : Microsoft.Xna.Framework.Game
    {
        #region Variables

        #region Friend

        // Instance Variables
        private static BeamMachineGame _instance;

        // Lighting Variables
        LightingSystemManager _lightingSystemManager;

        // Splash Variables
        private SplashScreenGameComponent _splashScreenGameComponent;

        // Interface Variables
        private SceneInterfaceController _sceneInterfaceController;

        // Device Variables
        private GraphicsDeviceManager _graphics;

        // Input Variables
        private InputManager _inputManager;

        // Effect Variables
        private ParticleManager _particleManager;

        // Stat Tracking Variables
        private StatManagerComponent _statManager;

        // Settings Variables
        private Settings _settings;

        // Misc Variables
        private int _activeController;
        private bool _activeControllerSignedIn;
        /// <summary>
        /// Gates saving of settings; StorageSelected sets it only outside trial mode.
        /// </summary>
        private bool _saveGame;
        /// <summary>
        /// These two flags are only set to true in SetMultiplayerControllers and only cleared in
        /// ClearMultiplayerControllers.
        /// </summary>
        private bool _multiplayerControllerOneSignedIn;
        private bool _multiplayerControllerTwoSignedIn;
        #endregion

        #region Public

        public int TrialGamesPlayed;
        /// <summary>
        /// Public delegate field, invoked once per frame from Update with null arguments while it
        /// is non-null.
        /// </summary>
        public EventHandler<EventArgs> PurchaseHandler;

        #endregion

        #endregion

        #region Properties
        #region Public

        #region Static

        public static BeamMachineGame Instance
        {
            get { return _instance; }
        }

        #endregion

        /// <summary>
        /// The setter compares references, so assigning the same Settings object does nothing, and
        /// a new one is saved only when saving is enabled and the active controller is signed in.
        /// </summary>
        public Settings Settings
        {
            get { return _settings; }
            set
            {
                if( _settings != value )
                {
                    _settings = value;
                    if( _saveGame && _activeControllerSignedIn )
                        _settings.SaveSettings();
                }
            }
        }

        public InputManager InputManager
        {
            get { return _inputManager; }
        }

        public ParticleManager ParticleManager
        {
            get { return _particleManager; }
        }

        public SceneInterfaceController SceneInterfaceController
        {
            get { return _sceneInterfaceController; }
        }

        public StatManagerComponent StatManagerComponent
        {
            get { return _statManager; }
        }

        public bool ActiveControllerSignedIn
        {
            get { return _activeControllerSignedIn; }
        }

        public bool DoSaveGame
        {
            get { return _saveGame; }
            set { _saveGame = value; }
        }

        /// <summary>
        /// A value outside 0 to MAX_CONTROLLERS-1 leaves _activeController as it was, but clears
        /// the signed-in flag and detaches both handlers.
        /// </summary>
        public int ActiveController
        {
            get { return _activeController; }
            set
            {
                if( value >= GameManager.MAX_CONTROLLERS || value < 0 )
                {
                    _activeControllerSignedIn = false;
                    SignedInGamer.SignedOut -= _ActiveControllerSignOut;
                    SignedInGamer.SignedIn -= _ActiveControllerSignIn;
                }
                else
                {
                    _activeController = value;
                    // The handlers of the last controller go first, so one of the two is attached
                    // at a time and only once.
                    SignedInGamer.SignedOut -= _ActiveControllerSignOut;
                    SignedInGamer.SignedIn -= _ActiveControllerSignIn;
                    // A linear scan of the signed-in gamers decides which handler to attach; for
                    // example, with value 1 and only PlayerIndex.Two signed in, signedIn stays
                    // true.
                    SignedInGamerCollection sic = Gamer.SignedInGamers;

                    bool signedIn = false;
                    for( int i = 0; i < sic.Count; i++ )
                    {
                        if( sic[ i ].PlayerIndex == ( PlayerIndex )value )
                            signedIn = true;
                    }

                    if( signedIn )
                    {
                        _activeControllerSignedIn = true;
                        // A signed-in controller watches for sign-out, and a signed-out one waits
                        // for sign-in.
                        SignedInGamer.SignedOut += _ActiveControllerSignOut;
                    }
                    else
                    {
                        _activeControllerSignedIn = false;
                        SignedInGamer.SignedIn += _ActiveControllerSignIn;
                    }


                }
            }
        }

        public int[] SecondaryActiveControllers
        {
            get { return _multiplayerControllers; }
        }

        #endregion

        #region Private

        #endregion
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Constructor of the system.
        /// </summary>
        public BeamMachineGame()
        {
            _instance = this;
            
            // Two slots for the secondary controllers; -1 marks an empty slot.
            _multiplayerControllers = new int[2];

            // Create Graphics Manager.
            _graphics = new GraphicsDeviceManager(this);

            // Set graphics device properties
            _graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            // A 1280x720 back buffer; the conversion methods below use half of these sizes in
            // metres (6.4, 3.6).
            _graphics.PreferredBackBufferHeight = 720;
             _graphics.PreferredBackBufferWidth = 1280;

            Content.RootDirectory = "Content";

            _inputManager = new InputManager();

            // Create the LightingSystemManager.
            _lightingSystemManager = new LightingSystemManager(Services, Content);
           
            // Instantiate the particle manager.
            _particleManager = new ParticleManager();

            // Set up splashScreenGameComponent
            _splashScreenGameComponent = new SplashScreenGameComponent(this, _graphics);
            _splashScreenGameComponent.ShowDuringDevelopment = true;
            Components.Add(_splashScreenGameComponent);

            // Add GamerServicesComponent
            Components.Add(new GamerServicesComponent(this));
        }
        #endregion

        #region Methods

        #region Protected

        #region Initialization

        protected override void Initialize()
        {
            // Base Initialize runs LoadContent, so fonts are loaded before the screens below are
            // created.
            base.Initialize();

            _settings = new Settings();
            _statManager = new StatManagerComponent();

            // Initialize storage objects for saving. 
            StorageManager.Instance.StorageName = "Beam Machine Highscores";
            
            SoundManager.Instance.Initialize(@"Content/Sound/BeamMachineSounds.xgs");
            SoundManager.Instance.RegisterSoundGroup("globalSG", @"Content/Sound/Global.xwb", @"Content/Sound/Global.xsb");

            _sceneInterfaceController = new SceneInterfaceController(GraphicsDevice);
            // The first interface is the splash front end, which takes over once the splash
            // component finishes.
            _sceneInterfaceController.NextInterface = new FrontEndScreenGroup( "splash", false, _graphics );
            GraphicsDevice.Clear( Color.Black );
        }

        protected override void LoadContent()
        {
            Fonts.LoadContent(Content);
        }

        protected override void UnloadContent()
        {
        }

        #endregion

        #region Update and Render

        protected override void Update(GameTime gameTime)
        {
            // While the splash runs, only components update; input, sound and the scene controller
            // wait.
            if( !SplashScreenGameComponent.DisplayComplete )
            {
                base.Update( gameTime );
                return;  // GUI code will handle drawing of splash screen
            }

            // Input and sound pause while the window is inactive, but the scene controller still
            // updates.
            if( IsActive )
            {
                _inputManager.Update( gameTime );
                SoundManager.Instance.Update( gameTime );
            }
            
            _sceneInterfaceController.Update( gameTime );

            // While trial mode lasts, _HandleGamePurchase does nothing here; once it ends, the
            // handler prompts once and removes itself.
            if( PurchaseHandler!=null)
                PurchaseHandler( this, null );
            
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear( Color.Black );

            // Splash screen drawing handled by GUI code
            if( !SplashScreenGameComponent.DisplayComplete )
            {
                base.Draw( gameTime );
                return;
            }

            _sceneInterfaceController.Draw(gameTime);
           
            base.Draw(gameTime);
        }
        #endregion

        #endregion

        #region Public

        #region Static

        /// <summary>
        /// Maps pixels to metres with the origin at screen centre and both axes reversed: (640,360)
        /// becomes (0,0), (0,0) becomes (6.4,3.6), and (1280,720) becomes (-6.4,-3.6).
        /// </summary>
        public Vector2 ConvertXNAPositionToSynapsePosition( Vector2 vector )
        {
            Vector2 output = vector;

            // convert to meters
            output /= 100;
            output.X = 6.4f - output.X;
            output.Y = 3.6f - output.Y;

            return output;
        }

        /// <summary>
        /// Exact inverse of ConvertXNAPositionToSynapsePosition: (0,0) metres gives (640,360)
        /// pixels.
        /// </summary>
        public Vector2 ConvertSynapsePositionToXNAPosition( Vector2 vector )
        {
            Vector2 output = vector;

            output.X = 6.4f - output.X;
            output.Y = 3.6f - output.Y;

            // convert to pixels
            output *= 100;
            
            return output;
        }

        #endregion

        #region General

        public void InitializeStorage()
        {
            // Init Shared
            InitializeSharedStorage();
        }

        public void InitializeProfileStorage()
        {
            // Player one's save device is added as a component only once, even if this is called
            // repeatedly.
            if( !Components.Contains( StorageManager.Instance.PlayerSaveDevices[ (int)PlayerIndex.One ] ) )
            {
                StorageManager.Instance.InitializePlayerSaveDevice(PlayerIndex.One, false);
                Components.Add( StorageManager.Instance.PlayerSaveDevices[(int)PlayerIndex.One] );
            }
        }

        public void InitializeSharedStorage()
        {
            // Invalidate any existing shared device.
            if( StorageManager.Instance.SharedSaveDevice != null )
                StorageManager.Instance.InvalidateSharedSaveDevice();

            StorageManager.Instance.InitializeSharedSaveDevice();
        }

        public void HandleContainerException()
        {
            string helpText = "The system was unable to access the storage device at this time. " +
                              "Please try again. Returning to the Title Screen to avoid data corruption.";
            // Shown to all four controllers; its OK handler resets the active controller and
            // closes the prompt, while the title screen is queued at once.
            SceneInterfaceController.CreatePrompt( "WARNING", helpText, null, new EventHandler<EventArgs>( SignInChangeOKSelected ), new List<int>{0,1,2,3} );
            SceneInterfaceController.NextInterface = new FrontEndScreenGroup( "title screen", true, _graphics );
        }


        #endregion

        #region Multiplayer

        public void SetMultiplayerControllers( int playerOne, int playerTwo )
        {
            // A slot equal to the active controller is stored as -1; for example, with active 0,
            // (0,2) gives [-1,2].
            if( playerOne != _activeController )
                _multiplayerControllers[ 0 ] = playerOne;
            else
                _multiplayerControllers[ 0 ] = -1;

            if( playerTwo != _activeController )
                _multiplayerControllers[ 1 ] = playerTwo;
            else
                _multiplayerControllers[ 1 ] = -1;

            SignedInGamerCollection sic = Gamer.SignedInGamers;
            for( int i = 0; i < sic.Count; i++ )
            {
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_multiplayerControllers[ 0 ] )
                    _multiplayerControllerOneSignedIn = true;
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_multiplayerControllers[ 1 ] )
                    _multiplayerControllerTwoSignedIn = true;
            }

            // When the active controller is signed in, its setter has already attached the
            // sign-out handler, so it is attached here only otherwise; removing before adding
            // keeps a single subscription.
            if( _multiplayerControllerOneSignedIn || _multiplayerControllerTwoSignedIn )
            {
                if( !_activeControllerSignedIn )
                {
                    SignedInGamer.SignedOut -= _ActiveControllerSignOut;
                    SignedInGamer.SignedOut += _ActiveControllerSignOut;
                }
            }
        }

        public void ClearMultiplayerControllers()
        {
            _multiplayerControllers[ 0 ] = -1;
            _multiplayerControllers[ 1 ] = -1;
            _multiplayerControllerOneSignedIn = false;
            _multiplayerControllerTwoSignedIn = false;
            // The sign-out handler is still needed when the active controller is signed in, so it
            // is detached only otherwise.
            if( !_activeControllerSignedIn )
                SignedInGamer.SignedOut -= _ActiveControllerSignOut;
        }

        #endregion

        #region Sign Changes

        public void ClearSignOutHandlers()
        {
            SignedInGamer.SignedIn -= _ActiveControllerSignIn;
            SignedInGamer.SignedOut -= _ActiveControllerSignOut;
        }

        public void AddSignOutHandlers()
        {
            // Attaches only the sign-out handler; the sign-in handler stays detached.
            SignedInGamer.SignedOut += _ActiveControllerSignOut;
        }

        /// <summary>
        /// Setting -1 directly bypasses the ActiveController setter, so the sign-out handler is
        /// removed and the signed-in flag cleared here.
        /// </summary>
        public void SignInChangeOKSelected( object caller, EventArgs e )
        {
            _activeController = -1;
            _activeControllerSignedIn = false;
            SignedInGamer.SignedOut -= _ActiveControllerSignOut;
            DestroyPrompt( null, null );
        }


        #endregion

        #region Storage Requests

        public void OverwriteSaveData( object caller, EventArgs e )
        {
            // Stats are saved before settings, and the prompt is closed afterwards.
            this.StatManagerComponent.SaveProfileStats();
            this.Settings.SaveSettings();
            this.DestroyPrompt( null, null );
        }

        #endregion

        public void StorageSelected( object invoker, EventArgs e )
        {
            if( !Guide.IsTrialMode )
                _saveGame = true;
        }

        public void StorageNotSelected( object invoker, EventArgs e )
        {
            _saveGame = false;
        }

        public void DestroyPrompt( object caller, EventArgs e )
        {
             _sceneInterfaceController.DestroyPrompt();
        }

        public void ClearPurchaseHandler()
        {
            PurchaseHandler = null;
        }

        public void AddPurchaseHandler()
        {
            if( Guide.IsTrialMode )
                PurchaseHandler += _HandleGamePurchase;
        }

        #endregion

        #region Internal

        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return _graphics; }
        }
        #endregion
        #endregion

        #region Private

        private int[] _multiplayerControllers;

        #region Events

        /// <summary>
        /// Polled each frame through PurchaseHandler; acts once trial mode has ended, then detaches
        /// itself so the storage prompt appears only once.
        /// </summary>
        private void _HandleGamePurchase( object invoker, EventArgs e )
        {
            if( !Guide.IsTrialMode )
            {
                string helpText = "Thank you for purchasing the game! In order to enable saving game data, a storage device must now be " +
                                  "selected.  Would you like to select a storage device now?";
                // Yes starts storage selection and closes the prompt; No closes it and shows a
                // follow-up prompt explaining how to choose a device later.
                _sceneInterfaceController.CreatePrompt( "Initialize Storage", helpText, new EventHandler<EventArgs>( _InitStorageDevice ), new EventHandler<EventArgs>( _CreateStorageDevicePrompt ), 
                                                        new List<int> { _activeController } );
                _sceneInterfaceController.CurrentInterface.UpdateScreenStackMenus();
                PurchaseHandler -= _HandleGamePurchase;
            }
        }

        private void _InitStorageDevice( object caller, EventArgs e )
        {
            InitializeStorage();
            DestroyPrompt( null, null );
        }

        private void _CreateStorageDevicePrompt( object caller, EventArgs e )
        {
            // The current prompt is closed before the explanatory one is created.
            DestroyPrompt( null, null );

            string helpText = "No storage device was selected.  To select a storage device, either return to the Title Screen or select Change Storage Device " +
                              "from the Options Menu.";
            _sceneInterfaceController.CreatePrompt( "Storage Not Initialized", helpText, null, new EventHandler<EventArgs>( DestroyPrompt ), new List<int> { _activeController } );
        }


        /// <summary>
        /// Runs on any sign-out; a flag stays true when no signed-in gamer still matches that
        /// index, for example active 0 with [1,-1] and slot one flagged, and controller 1 leaving
        /// gives signOutOne true.
        /// </summary>
        private void _ActiveControllerSignOut( object caller, EventArgs e )
        {
            SignedInGamerCollection sic = Gamer.SignedInGamers;

            bool signOutActive = true;
            bool signOutOne = true;
            bool signOutTwo = true;
            for( int i = 0; i < sic.Count; i++ )
            {
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_activeController )
                    signOutActive = false;
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_multiplayerControllers[ 0 ] && _multiplayerControllerOneSignedIn )
                    signOutOne = false;
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_multiplayerControllers[ 1 ] && _multiplayerControllerTwoSignedIn)
                    signOutTwo = false;
            }

            // A multiplayer slot counts only if it was flagged as signed in, so empty or
            // never-signed-in slots do not trigger the prompt.
            if( signOutActive || ( signOutOne && _multiplayerControllerOneSignedIn ) || ( signOutTwo && _multiplayerControllerTwoSignedIn ) )
            {
                _sceneInterfaceController.ResetLoadingScreen();
                string helpText = "A sign in change has been detected. You will now be returned to the Title Screen.";
                _sceneInterfaceController.CreatePrompt( "SIGN IN CHANGE", helpText, null, new EventHandler<EventArgs>( SignInChangeOKSelected ), 
                                                        new List<int> { _activeController } );
                // The prompt's OK handler clears the active controller, and the title screen is
                // queued at the same time.
                _sceneInterfaceController.NextInterface = new FrontEndScreenGroup( "title screen", true, _graphics );
            }
        }

        /// <summary>
        /// Attached only while the active controller is signed out; it reacts when a gamer signs in
        /// at the active controller's index.
        /// </summary>
        private void _ActiveControllerSignIn( object caller, EventArgs e )
        {
            SignedInGamerCollection sic = Gamer.SignedInGamers;

            bool signedIn = false;
            for( int i = 0; i < sic.Count; i++ )
            {
                if( sic[ i ].PlayerIndex == ( PlayerIndex )_activeController )
                    signedIn = true;
            }

            if( signedIn )
            {
                _sceneInterfaceController.ResetLoadingScreen();
                string helpText = "A sign in change has been detected. You will now be returned to the Title Screen.";
                _sceneInterfaceController.CreatePrompt( "SIGN IN CHANGE", helpText, null, new EventHandler<EventArgs>( SignInChangeOKSelected ), 
                                                        new List<int> { _activeController } );
                _sceneInterfaceController.NextInterface = new FrontEndScreenGroup( "title screen", true, _graphics );
            }
        }

        #endregion

        #endregion

        #region Static class

        static class Program
        {
            /// <summary>
            /// The main entry point for the application.
            /// </summary>
            [STAThread]
            static void Main( string[] args )
            {
                // The using block disposes the game after Run returns.
                using( BeamMachineGame game = new BeamMachineGame() )
                {
                    game.Run();
                }
            }
        }

        #endregion
    } // End BeamMachineGame class
}
