using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

using BeamMachine;

namespace WeltaLia
{
    /// <summary>
    /// Manages the states and updating for all visual screens, using a Push concept.
    /// </summary>
    public class ScreenManager : ObjectManager
    {
        #region Fields
        /// <summary>
        /// A good guideline for what this screen is is that the Push/Pop functionality
        /// is only used if the previous screen is going to fade away leaving no visual trace.
        /// If the previous screen will still remain onscreen somehow (like dialogue boxes
        /// where the previous screen remains visible (although darkened) underneath), then
        /// the menu system works on a Peek/Replace basis instead of Push/Pop. Pop is for
        /// when the previous screen was not visible to the player anyways.
    
        /// When you change a screen, it's like changing a page in a book - you're
        /// stacking them one on top of another, but the page previously displayed
        /// is gone
        /// </summary>
        /// 
        #region Delegates
        public delegate void UpdateDelegate(GameTime gametime);
        #endregion Delegates

        #region Member Variables
        private Screen _currentScreen;
        private Screen _nextScreen;
        private bool _useSmoothStep;
        private List<Screen> _screenStack;
        private SpritePulseController _spritePulseController;

        private Texture2D _screenStackTexture;
        #endregion Member Variables

        protected bool _useTransitionAlpha = true;
        #endregion
        #region Constructors
        /// <summary>
        /// Sets up the ScreenManager's ScreenStack and the sprite pulse controller.
        /// </summary>
        public ScreenManager()
            : base()
        {
            _screenStack = new List<Screen>();
            _spritePulseController = new SpritePulseController();
        }


        #endregion
        #region Properties
        /// <summary>
        /// This is the key notion - every frame, we should be updating either the topmost screen,
        /// or if there's a screen changing, the next screen. 
        /// </summary>
        public Screen CurrentScreen
        {
            get { return _currentScreen; }
            set { _currentScreen = value; }
        }

        public Screen NextScreen
        {
            get { return _nextScreen; }
            set { _nextScreen = value; }
        }

        public List<Screen> ScreenStack
        {
            get { return _screenStack; }
        }

        public bool UseTransitionAlpha
        {
            get { return _useTransitionAlpha; }
            set { _useTransitionAlpha = value; }
        }

        public SpritePulseController SpritePulseController
        {
            get { return _spritePulseController; }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Depending on which screen state we're in, call the respective functions.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            base.Update(gametime);

            // Pulses advance before any screen update, so a blink or fade keeps running while
            // screens transition and even when no current screen exists.
            _spritePulseController.ProcessTick(gametime);

            if (_currentScreen != null)
            {
                switch (_currentScreen.CurrentState)
                {
                    case Screen.ScreenState.TransitionOn:
                        // A screen with no custom transition-on routine is ready once its position
                        // reaches 0, so it is made active this frame instead of interpolating
                        // again.
                        if (_currentScreen.TransitionOnUpdate == null && _currentScreen.TransitionPosition == 0f)
                        {
                            _InitCurrentScreenActive();
                            break;
                        }

                        if (_currentScreen.TransitionOnUpdate != null)
                        {
                            _currentScreen.TransitionOnUpdate(gametime);
                        }

                        // Interpolation stops once the position is exactly 0; a screen with a
                        // custom routine stays in TransitionOn until that routine changes its
                        // state.
                        if (_currentScreen.TransitionPosition != 0f)
                            UpdateTransition(_currentScreen, gametime);
                        break;
                    case Screen.ScreenState.TransitionOff:
                        // Without a queued next screen the outgoing screen stays frozen in
                        // TransitionOff; nothing advances it.
                        if (_nextScreen != null)
                        {
                            // Position 1 marks the end of the transition-off, so the swap to the
                            // next screen happens here, before the next screen is updated at all.
                            if (_currentScreen.TransitionOffUpdate == null && _currentScreen.TransitionPosition == 1f)
                            {
                                _ChangeNextScreenToCurrentScreen();
                                break;
                            }

                            if (_currentScreen.TransitionOffUpdate != null)
                            {
                                _currentScreen.TransitionOffUpdate(gametime);
                            }

                            if (_currentScreen.TransitionPosition != 1f)
                                UpdateTransition(_currentScreen, gametime);
                        }
                        break;
                    case Screen.ScreenState.Active:
                        // Only an Active screen receives its own Update, so input and logic never
                        // run during a transition.
                        _currentScreen.Update(gametime);
                        break;
                    default:
                        break;
                }
            }
        }

        public void AddPulsingObject(ScreenObjectInfo info, string name)
        {
            _spritePulseController.AddPulsingObject(info, name);
        }

        /// <summary>
        /// Uses a Dictionary<> as a temporary data structure to store the buttons in order.
        /// 
        /// This needs to be here because the menu entries always appear in the foreground,
        /// so if a menu is all being displayed, the title will be behind all the menu entries
        /// this removes the necessity of setting the draworder of all the transition info for
        /// the menu screen and the confirm menu screen.
        /// </summary>
        private void _CheckForScreenObjectCarryOver()
        {
            // Changes are gathered into this buffer and written back after each inner loop,
            // because assigning into a dictionary while enumerating it throws.
            Dictionary<string, TransitionInfo> tempDict = new Dictionary<string, TransitionInfo>();

            foreach (KeyValuePair<string, TransitionInfo> pair in _currentScreen.TransitionInfoDictionary)
            {
                TransitionInfo lastScreenInfo = pair.Value;
                bool foundMatch = false;

                foreach (KeyValuePair<string, TransitionInfo> pair2 in _nextScreen.TransitionInfoDictionary)
                {
                    TransitionInfo newScreenInfo = pair2.Value;
                    // This flag is reset for every entry on each outer pass, so an entry keeps
                    // true only if the last outgoing sprite compared against it shares its name.
                    newScreenInfo.FoundInLastScreen = false;
                    // Sprites are matched across screens by SpriteName alone; with duplicate
                    // names, every matching entry inherits the same outgoing position and size.
                    if (newScreenInfo.SpriteInfo.SpriteName == lastScreenInfo.SpriteInfo.SpriteName)
                    {
                        foundMatch = true;
                        newScreenInfo.FoundInLastScreen = true;
                        if (newScreenInfo.UseLastScreensFinalPos == true)
                        {
                            newScreenInfo.InitialPosition = lastScreenInfo.SpriteInfo.Position;
                            newScreenInfo.SpriteInfo.Position = lastScreenInfo.SpriteInfo.Position;
                        }
                        if (newScreenInfo.UseLastScreensFinalSize == true)
                        {
                            newScreenInfo.InitialSize = lastScreenInfo.SpriteInfo.Size;
                            newScreenInfo.SpriteInfo.Size = lastScreenInfo.SpriteInfo.Size;
                        }

                        // A key can be added at most once per outer pass, since the buffer is
                        // cleared at the end of each pass.
                        tempDict.Add(pair2.Key, newScreenInfo);
                    }
                }
                foreach (KeyValuePair<string, TransitionInfo> pair3 in tempDict)
                {
                    _nextScreen.TransitionInfoDictionary[pair3.Key] = pair3.Value;
                }

                // An outgoing sprite with no counterpart on the next screen loses its pulse entry,
                // but only if it was set to pulse.
                if (!foundMatch)
                {
                    if (lastScreenInfo.SpriteInfo.PulseTime != 0)
                    {
                        SpritePulseController.CheckObjectForCleanup(lastScreenInfo.SpriteInfo);
                    }
                }
                tempDict.Clear();
            }

            foreach (KeyValuePair<string, TransitionInfo> pair4 in _nextScreen.TransitionInfoDictionary)
            {
                TransitionInfo newScreenInfo = pair4.Value;

                // Entries with no counterpart start at their active position and size, so a
                // carry-over setting never leaves them at a stale value.
                if (!newScreenInfo.FoundInLastScreen)
                {
                    if (newScreenInfo.UseLastScreensFinalPos == true)
                    {
                        newScreenInfo.InitialPosition = newScreenInfo.ActivePosition;
                        newScreenInfo.SpriteInfo.Position = newScreenInfo.ActivePosition;
                    }
                    if (newScreenInfo.UseLastScreensFinalSize == true)
                    {
                        newScreenInfo.InitialSize = newScreenInfo.ActiveSize;
                        newScreenInfo.SpriteInfo.Size = newScreenInfo.ActiveSize;
                    }
                } 
                // The buffer is empty here, because it is cleared after every outer pass.
                tempDict.Add(pair4.Key, newScreenInfo);
            }
            foreach (KeyValuePair<string, TransitionInfo> pair5 in tempDict)
            {
                _nextScreen.TransitionInfoDictionary[pair5.Key] = pair5.Value;
            }

            GC.Collect();
        }

        private void _InitCurrentScreenActive()
        {
            _currentScreen.InitActive();
        }

        /// <summary>
        /// For every Sprite in each one of a screen's TransitionInfo dictionaries,
        /// update the translation using MathHelper's SmoothStep function
        /// and prepare for rendering.
        /// </summary>
        /// <param name="screen"></param>
        public void UpdateTransition(Screen screen, GameTime gametime)
        {
            // With smoothing on, each frame's position is eased again after the screen advances
            // it, so the easing compounds across frames instead of being applied once.
            screen.UpdateTransitionPosition(gametime);

            if (_useSmoothStep)
                screen.TransitionPosition = MathHelper.SmoothStep(0, 1, screen.TransitionPosition);

            foreach (KeyValuePair<string, TransitionInfo> pair in screen.TransitionInfoDictionary)
            {
                // Only transition-on moves sprites here; during transition-off just the position
                // advances, and sprites keep their last drawn state.
                if (screen.CurrentState == Screen.ScreenState.TransitionOn)
                {
                    TransitionInfo info = pair.Value;
                    if (info.ManagerTransitionOn)
                    {
                        ScreenObjectInfo spriteInfo = info.SpriteInfo;
                        if (info.InterpolatePosition)
                            spriteInfo.Position = Vector2.Lerp(info.ActivePosition, info.InitialPosition, screen.TransitionPosition);

                        if (info.InterpolateSize)
                            spriteInfo.Size = Vector2.Lerp(info.ActiveSize, info.InitialSize, screen.TransitionPosition);

                        if (info.InterpolateVisibility)
                            spriteInfo.VisibilityLevel = MathHelper.Lerp(1, 0, screen.TransitionPosition);
                    }
                }
            }
        }

        public void SetNextScreen(Screen screen)
        {
            if (_currentScreen != null)
            {
                _nextScreen = screen;

                // Moving to a screen already on the stack removes every pop-up above it first; -1
                // (not on the stack) removes nothing.
                int index = ScreenStack.IndexOf(_nextScreen);
                _CleanupPopups(index);

                if (!screen.IsPopup)
                {
                    _currentScreen.InitTransitionOff();
                }
                else
                {
                    // A pop-up leaves the current screen drawn underneath and swaps in at once,
                    // with no transition-off.
                    _currentScreen.InitBehindPopup();
                    _ChangeNextScreenToCurrentScreen();
                }
            }
            else
            {
                Console.WriteLine("THERE IS NO CURRENT SCREEN. CREATING THE FIRST");
                // The first screen is added only when the stack is empty; with no current screen
                // and a non-empty stack the call does nothing.
                if (_screenStack.Count == 0)
                {
                    _screenStack.Add(screen);
                    _currentScreen = screen;
                    _currentScreen.InitTransitionOn();
                }
            }
        }

        public void RenderScreenStackEffect(SpriteBatch spriteBatch)
        {
            // Layer depth falls by 0.1 per stacked screen: 1 screen gives 1.0 and 10 give 0.1, so
            // deeper stacks draw this overlay nearer the front; 11 or more give 0 or less.
            float layerDepth = 0.1f * (11-_screenStack.Count);
            // The texture is scaled by 1280x720, so it is taken as a 1x1 pixel that covers the
            // whole 720p screen at half-strength black.
            spriteBatch.Draw(BeamMachineGame.Instance.SceneInterfaceController.StackTexture, Vector2.Zero, null, Color.Black * 0.5f, 0.0f, Vector2.Zero, new Vector2(1280f, 720f), SpriteEffects.None, layerDepth);
        }
        #region Helper Functions
        /// <summary>
        /// If the next screen has already been created, just set InitActiveFromPopup(). Otherwise, it just gets boned and is added to the screenstack.
        /// If it was a Popup, set the _nextscreen to null, and don't change the _currentscreen if it is a popup that's already in the ScreenStack
        /// </summary>
        private void _ChangeNextScreenToCurrentScreen()
        {
            // A screen already on the stack is coming back from behind a pop-up, so it resumes
            // rather than running its intro transition again.
            if (!_screenStack.Contains(_nextScreen))
                _nextScreen.InitTransitionOn();
            else
                _nextScreen.InitActiveFromPopup();

            // A new pop-up is stacked on top and the screen below stays; any other change replaces
            // the top entry in place.
            if (_nextScreen.IsPopup && !_screenStack.Contains(_nextScreen))
            {
                _screenStack.Add(_nextScreen);
            }
            else
            {
                _currentScreen.InitInactive();
                _screenStack[_screenStack.Count - 1] = _nextScreen;
                // This must run before the current screen is cleared, because it reads the
                // outgoing sprites' final positions and sizes.
                _CheckForScreenObjectCarryOver();

                if (_currentScreen.CanBeDeleted)
                    _currentScreen.ClearInstance();
            }

            // From here the old screen is no longer referenced; it stays in the stack only when a
            // pop-up went on top of it.
            _currentScreen = null;
            _currentScreen = _nextScreen;
            _nextScreen = null;
        }

        private void _CleanupPopups(int index)
        {
            if (index != -1)
            {
                // The loop walks from the top down so RemoveAt never shifts indexes still to be
                // visited.
                for (int i = _screenStack.Count - 1; i > index; i--)
                {
                    _screenStack[i].ClearInstance();
                    _screenStack[i] = null;
                    _screenStack.RemoveAt(i);
                    GC.Collect();
                }
            }
        }
        #endregion
        #endregion
    }
}
