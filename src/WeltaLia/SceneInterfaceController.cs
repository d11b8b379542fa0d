using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeamMachine;
using System.Threading;

#region File Description
//-----------------------------------------------------------------------------
// SceneInterfaceController.cs
//
//-----------------------------------------------------------------------------
#endregion

namespace WeltaLia
{
    /// <summary>
    /// Owns the active screen group and swaps in the next one behind a loading screen. It also
    /// draws the shared prompt layer and the short saving and loading notices over whatever group
    /// is showing.
    /// </summary>
    public class SceneInterfaceController
    {
        public SceneInterfaceController(GraphicsDevice device)
        {
            _loadingControllers = new List<int>();
            // A single white pixel, tinted and stretched at draw time. Scaled by (1280, 720) it
            // becomes the half-black 1280x720 overlay behind prompts.
            _screenStackTexture = new Texture2D(BeamMachineGame.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            _screenStackTexture.SetData<Color>(new Color[] { Color.White });

            #region Base Interface

            _baseInterface = new ScreenGroupInterface(false, BeamMachineGame.Instance.GraphicsDeviceManager);

            _baseInterface.TextureDictionary.Add("promptBG", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/promptBackground"));
            _baseInterface.TextureDictionary.Add("loadingScreenBG", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/gameBackground"));
            _baseInterface.TextureDictionary.Add("controllerScheme", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/controllerScheme"));
            _baseInterface.TextureDictionary.Add("A", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/A"));
            _baseInterface.TextureDictionary.Add("B", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/B"));
            _baseInterface.TextureDictionary.Add("X", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/X"));
            _baseInterface.TextureDictionary.Add("Y", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Y"));
            _baseInterface.TextureDictionary.Add("menuBG", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/menuBG"));
            #endregion
        }

        /// <summary>
        /// CurrentInterface must already be set, so this only works after a swap has completed.
        /// </summary>
        public void SetupNewScreenGroup()
        {
            CurrentInterface.ScreenManager.SetNextScreen(CurrentInterface.FirstScreen);
        }

        #region Saving and Loading Prompt
        public void CreateSavingPrompt()
        {
            // Built only when none is showing, so a second save request while the notice is up
            // keeps the original timer instead of restarting it.
            if (_savingPrompt == null)
            {
                _savingPrompt = new TextInfo();
                _savingPrompt.Text = "Saving Game. Please don't power off your console.";
                _savingPrompt.FontType = Fonts.FontTypes.PromptBodyFont;
                _savingPrompt.Size = Vector2.One * 0.6f;
                _savingPrompt.Color = Color.GreenYellow;
                _savingPrompt.Position = new Vector2(100f, 600f);
                _timeShowingSavingPrompt = 0;
            }
        }

        public void CreateLoadingPrompt()
        {
            // Same rule as the saving notice: a repeat request while it is showing does not
            // restart its 3 s.
            if(_loadingPrompt == null)
            {
                _loadingPrompt = new TextInfo();
                _loadingPrompt.Text = "Loading...";
                _loadingPrompt.FontType = Fonts.FontTypes.PromptBodyFont;
                _loadingPrompt.Size = Vector2.One * 0.6f;
                _loadingPrompt.Color = Color.Yellow;
                _loadingPrompt.Position = new Vector2(100f, 650f);
                _timeShowingLoadingPrompt = 0;
            }
        }

        public void ClearLoadingAndSavingPrompt()
        {
            _loadingPrompt = null;
            _savingPrompt = null;
        }
        #endregion

        #region Update

        /// <summary>
        /// Event created to alert the GameplayComponent to unload any textures created 
        /// for its own little loading screen. We do this so that we don't
        /// raceto delete the loading screen that the menu needs before it's finished displaying.
        /// </summary>
        public event EventHandler<EventArgs> OnCleanupLoadingScreen;
        public void Update(GameTime gametime)
        {
            // First swap step. The MarkedForDeletion check makes it run once per request, so the
            // loading screen is not recreated on later frames while the current group waits to be
            // torn down.
            if (_nextInterface != null && !_loadingNextInterface)
            {
                if (_currentInterface != null)
                {
                    if (_currentInterface != null && !_currentInterface.MarkedForDeletion)
                    {
                        _currentInterface.MarkedForDeletion = true;
                        _CreateLoadingScreen();
                        _waitingForInput = false;
                    }
                }
                else
                {
                    // There is no current group, so the first group is loaded right here on the
                    // update thread, behind a loading screen if it wants one.
                    AddNewScreenGroup();
                }
            }


            if (_currentInterface != null && !_loadingNextInterface)
            {
                if (_currentInterface.MarkedForDeletion)
                {
                    // Set before the thread starts so later frames neither start a second swap
                    // thread nor update the group being unloaded. AddNewScreenGroup clears it once
                    // Load returns, and the field is volatile so this thread sees that write.
                    _loadingNextInterface = true;
                    Thread addNewScreenGroup = new Thread(AddNewScreenGroup);
                    addNewScreenGroup.IsBackground = true;
                    addNewScreenGroup.Start();

                    // Returning skips the prompt, notice and loading screen updates for this frame
                    // only.
                    return;
                }

                for (int i = 0; i < _currentInterface.ScreenManager.ScreenStack.Count; i++)
                    L2DAnimationController.UpdateAnimations(_currentInterface.ScreenManager.ScreenStack[i], gametime);

                _currentInterface.Update(gametime);
            }

            if (_prompt != null)
                _prompt.Update(gametime);

            if (_savingPrompt != null)
                _UpdateSavingPrompt(gametime);

            if (_loadingPrompt != null)
                _UpdateLoadingPrompt(gametime);


            #region Loading Screen
            if (_loadingScreen != null)
            {
                // Update loading screen
                _loadingScreen.Update(gametime);
                // Adds this step's milliseconds; at 60 frames a second that is about 16.7 per frame.
                _timeLoading += (float)gametime.ElapsedGameTime.TotalMilliseconds;
                // The loading screen closes only once its minimum time has run and the background
                // load has finished. _waitingForInput stops DisplayPressStart from being called
                // again on every later frame.
                if (_timeLoading >= _loadingScreen.TimeToLoad && !_loadingNextInterface && !_waitingForInput)
                {
                    // If there is a controller index in the loading stuff, then make it so we have to press 
                    // a button to dismiss it.
                    if (_loadingControllers.Count > 0)
                    {
                        _waitingForInput = true;
                        _loadingScreen.DisplayPressStart(_loadingControllers);
                    }
                    else
                    {
                        // Otherwise, just get rid of it.
                        CleanupLoadingScreen();
                    }


                }
            }
            #endregion
        }

        /// <summary>
        /// Requires a live loading screen, which is dereferenced without a check. Listeners are
        /// told first so they release their own loading textures before this one is cleared. The
        /// collection runs after the last reference is dropped.
        /// </summary>
        public void CleanupLoadingScreen()
        {
            if (OnCleanupLoadingScreen != null)
                OnCleanupLoadingScreen(this, null);

            _loadingScreen.InitInactive();
            _loadingScreen.ClearInstance();
            _loadingScreen = null;
            _loadingControllers.Clear();
            System.GC.Collect();
        }
        #endregion

        #region Draw
        public void Draw(GameTime gametime)
        {
            // With BackToFront, layer depth decides stacking, not call order. Depth 0 is
            // frontmost, so the notices at 0 sit over the overlay at .1001.
            _baseInterface.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // Draw Loading Interface
            if (_loadingScreen != null)
                _loadingScreen.Render(gametime, 0);

            // Draw Current Interface
            if (_currentInterface != null && _loadingScreen == null)
            {
                // The current group stays hidden while a loading screen exists, which covers the
                // teardown and load in between.
                _currentInterface.Draw(gametime);
            }

            if (_prompt != null)
            {
                // Darkens everything drawn behind depth .1001 so the prompt stands out.
                _baseInterface.SpriteBatch.Draw(
                    _screenStackTexture,
                    Vector2.Zero,
                    null,
                    Color.Black * .5f,
                    0f,
                    new Vector2(0f, 0f),
                    new Vector2(1280f, 720f),
                    SpriteEffects.None,
                    .1001f); 
                _prompt.Render(gametime, 9);
            }

            if (_savingPrompt != null)
                _RenderSavingPrompt();

            if (_loadingPrompt != null)
                _RenderLoadingPrompt();

            _baseInterface.SpriteBatch.End();

        }
        #endregion

        #region Properties
        /// <summary>
        /// The current interface that the screen manager is updating and rendering to the screen.
        /// </summary>
        public ScreenGroupInterface CurrentInterface { get { return _currentInterface; } }
        public ScreenGroupInterface NextInterface { get { return _nextInterface; } set { _nextInterface = value; } }
        public ScreenGroupInterface BaseInterface { get { return _baseInterface; } }
        public Prompt Prompt { get { return _prompt; } }
        public LoadingScreen LoadingScreen { get { return _loadingScreen; } }

        /// <summary>
        /// This is the gatekeeper that controls whether the current screen will be switched with the next one.
        /// </summary>
        public bool LoadingNextInterface
        {
            get { return _loadingNextInterface; }
            set { _loadingNextInterface = value; }
        }

        public Texture2D StackTexture { get { return _screenStackTexture; } }

        public List<int> LoadingControllers { get { return _loadingControllers; } }
        public TextInfo SavingPrompt { get { return _savingPrompt; } }

        public Boolean CanSkipTips
        {
            get
            {
                // Reads _loadingScreen without a null check, so this is only valid while a loading
                // screen exists. It is true only when the load is done, no press-start is shown or
                // queued, and the screen was not reset.
                return
                    (!_loadingNextInterface) &&
                    (!_waitingForInput) &&
                    (_loadingControllers.Count == 0) &&
                    (!_loadingScreen.WasReset);

            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Update and/or delete the Saving Prompt.
        /// </summary>
        /// <param name="gametime">Timestep for Update method.</param>
        private void _UpdateSavingPrompt(GameTime gametime)
        {
            // Converts to seconds, so the notice goes after a little over 3 s.
            float elapsedTime = ((float)gametime.ElapsedGameTime.TotalMilliseconds / 1000.0f);
            _timeShowingSavingPrompt += elapsedTime;
            // Delete Saving Prompt
            if (_timeShowingSavingPrompt > 3.0f)
                _savingPrompt = null;
        }

        private void _UpdateLoadingPrompt(GameTime gametime)
        {
            float elapsedTime = ((float)gametime.ElapsedGameTime.TotalMilliseconds / 1000.0f);
            _timeShowingLoadingPrompt += elapsedTime;

            if (_timeShowingLoadingPrompt > 3.0f)
                _loadingPrompt = null;
        }

        private void _RenderSavingPrompt()
        {
            _baseInterface.SpriteBatch.DrawString(
                    Fonts.GetFontType(_savingPrompt.FontType),
                    _savingPrompt.Text,
                    _savingPrompt.Position,
                    _savingPrompt.Color * _savingPrompt.VisibilityLevel,
                    _savingPrompt.Rotation,
                    _savingPrompt.Size / 2f,
                    _savingPrompt.Size,
                    _savingPrompt.SpriteEffect,
                    0f);
        }

        private void _RenderLoadingPrompt()
        {
            _baseInterface.SpriteBatch.DrawString(
                    Fonts.GetFontType(_loadingPrompt.FontType),
                    _loadingPrompt.Text,
                    _loadingPrompt.Position,
                    _loadingPrompt.Color * _loadingPrompt.VisibilityLevel,
                    _loadingPrompt.Rotation,
                    _loadingPrompt.Size / 2f,
                    _loadingPrompt.Size,
                    _loadingPrompt.SpriteEffect,
                    0f);
        }
        #endregion

        #region Feature - Prompt

        public void CreatePrompt(
            String name,
            String body,
            EventHandler<EventArgs> yesHandler,
            EventHandler<EventArgs> noHandler,
            List<int> controllers,
            Screen caller = null,
            Boolean canBeCanceled = false)
        {
            // Replaces any prompt already showing.
            _prompt = new Prompt(
                name,
                body,
                yesHandler,
                noHandler,
                controllers,
                caller,
                canBeCanceled);

            _prompt.SetupScreen();
        }

        /// <summary>
        /// Deletes any active prompt.
        /// </summary>
        public void DestroyPrompt()
        {
            // Does nothing when no prompt is active.
            if (_prompt != null)
            {
                _prompt.InitInactive();
                _prompt.ClearInstance();
                _prompt = null;
            }
        }
        #endregion

        #region Feature - Loading Screen
        /// <summary>
        /// Creates a Loading Screen.
        /// </summary>
        private void _CreateLoadingScreen()
        {
            // Only the first call of a swap restarts the timer, so the extra calls from
            // AddNewScreenGroup do not lengthen the minimum display time.
            if (_loadingScreen == null)
            {
                _timeLoading = 0;
                _loadingScreen = new LoadingScreen();
            }
        }

        /// <summary>
        /// Restarts the minimum display time and forgets queued controllers. Unless someone presses
        /// again, the screen then closes itself once TimeToLoad passes.
        /// </summary>
        public void ResetLoadingScreen()
        {
            if (_loadingScreen != null)
            {
                _waitingForInput = false;
                _timeLoading = 0;
                _loadingControllers.Clear();
                _loadingScreen.ResetLoadingScreen();
            }
        }
        #endregion

        /// <summary>
        /// Puts a new screen group on the screen.
        /// </summary>
        public void AddNewScreenGroup()
        {
            // Usually runs on the background thread started from Update. The one synchronous call
            // is for the first group, when there is no current group. _nextInterface must be set.
            _loadingNextInterface = true;
            // Create a loading screen if needed
            if (_nextInterface.RequiresLoadingScreen)
            {
                _CreateLoadingScreen();
            }

            if (_currentInterface != null)
            {
                _CreateLoadingScreen();

                // Teardown order: deactivate and clear every screen, drop all particle groupings
                // so old effects do not carry over, then unload the group itself.
                for (int i = 0; i < _currentInterface.ScreenManager.ScreenStack.Count; i++)
                {
                    _currentInterface.ScreenManager.ScreenStack[i].InitInactive();
                    _currentInterface.ScreenManager.ScreenStack[i].ClearInstance();
                }

                BeamMachineGame.Instance.ParticleManager.ParticleGroupings.Clear();

                _currentInterface.Unload();
                _currentInterface.MarkedForDeletion = true;

                _currentInterface.UnloadScreenGroup();
            }

            // The new group becomes current before Load. Update and Draw leave it alone until the
            // flag below is cleared and the loading screen is gone.
            _currentInterface = _nextInterface;
            _nextInterface = null;
            _currentInterface.Load();

            System.GC.Collect();

            // Cleared last, because this is what lets Update close the loading screen and start
            // updating the new group.
            _loadingNextInterface = false;
        }

        #region Members
        /// <summary>
        /// The current interface that is being updated and drawn on the screen.
        /// </summary>
        private ScreenGroupInterface _currentInterface;
        /// <summary>
        /// The next interface that will be displayed to the screen.
        /// </summary>
        private ScreenGroupInterface _nextInterface;

        /// <summary>
        /// The base layer used for drawing prompts and any necessary loading interface elements.
        /// </summary>
        private ScreenGroupInterface _baseInterface;
        /// <summary>
        /// Prompts will only be on the second layer. That is more for viewing options within the in-game settings.
        /// This interface will also lock the ScreenGroupInterface until the user presses "No" or "Yes".
        /// </summary>
        private Prompt _prompt;
        /// <summary>
        /// If we are switching between interfaces, this little guy activates and will cover the screen. 
        /// This allows us to do updates and animation inits to our two interfaces without the user being 
        /// the wiser.
        /// </summary>
        private LoadingScreen _loadingScreen;
        /// <summary>
        /// This locks the screen interface until the next ReadyToSwitch screen sets it to true.
        /// Tells the thread that updates and draws the screen stack to pause while we're whipping up a new one.
        /// </summary>
        private volatile Boolean _loadingNextInterface;

        /// <summary>
        /// True while the loading screen shows its press-start message. It is cleared when a new
        /// swap starts or the screen is reset.
        /// </summary>
        private Boolean _waitingForInput;

        /// <summary>
        /// In milliseconds.
        /// </summary>
        private float _timeLoading;

        /// <summary>
        /// This will hold all controller indexes that have pressed "A" while the loading screen was on. 
        /// If there's an index in here, the loading screen waits for a button press once our time has run out.
        /// </summary>
        private List<int> _loadingControllers;

        private TextInfo _savingPrompt;
        private TextInfo _loadingPrompt;
        /// <summary>
        /// In seconds, unlike _timeLoading.
        /// </summary>
        private float _timeShowingSavingPrompt;
        private float _timeShowingLoadingPrompt;


        /// <summary>
        /// Used in a spritebatch to draw behind the prompt so that the user is focused on the current prompt.
        /// </summary>
        private Texture2D _screenStackTexture;
        #endregion
    }
}
