/*
 * Abstract base for game screens that holds each screen's dynamic sprites, text, menu and button
 * prompts and moves the screen through a lifecycle of states. InitTransitionOn runs SetupScreen,
 * which on first use binds the screen to the current interface, creates and submits the two sprite
 * containers, and subscribes HandleInput. InitActive registers pulsing items, hooks menu input and
 * adds button prompts, while InitBehindPopup and InitActiveFromPopup unhook and rehook input
 * around a popup and InitInactive removes the containers and clears all content. Each frame
 * UpdateTransitionPosition moves a 0 to 1 position, and Render draws the dictionaries' sprites and
 * then their text in a depth band chosen by the screen's stack position. SetupScreen must run
 * before Render, InitActive, InitInactive or ClearInstance, because those use the owner and
 * containers it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;

using BeamMachine;

namespace WeltaLia
{
    /// <summary>
    /// Holds all current data/visual elements of a given screen.
    /// </summary>
    public abstract class Screen : INamedObject
    {
        /// <summary>
        /// Lifecycle states; the Init methods below set TransitionOn, TransitionOff, Active,
        /// BehindPopup and Inactive.
        /// </summary>
        public enum ScreenState { TransitionOn, Active, TransitionOff, Hidden, BehindPopup, Inactive, MarkedForDeletion }
        /// <summary>
        /// Same signature as a per-frame update, so a transition effect can be driven once per
        /// frame with the game time.
        /// </summary>
        public delegate void UpdateDelegate(GameTime gametime);
        protected string _name;
        protected TimeSpan _transitionOnTime = TimeSpan.Zero;
        /// <summary>
        /// Starts at 1, the fully-off end: TransitionAlpha is 0 here and reaches 255 when a
        /// transition on has driven the position down to 0.
        /// </summary>
        protected float _transitionPosition = 1.0f;
        protected TimeSpan _transitionOffTime = TimeSpan.Zero;
        protected ScreenState _screenState;
        protected UpdateDelegate _transitionOn;
        protected UpdateDelegate _transitionOff;
        protected bool _isPopup;
        /// <summary>
        /// Only exposed read-only through CanBeDeleted, so only subclasses can change it.
        /// </summary>
        protected bool _canBeDeleted = true;
        /// <summary>
        /// The three dictionaries are keyed by name, and Dictionary.Add throws on a key already
        /// present, so the helpers at the end of the class need keys that are not yet in use.
        /// </summary>
        protected Dictionary<string, TransitionInfo> _transitionInfo = new Dictionary<string, TransitionInfo>();
        protected Dictionary<string, SpriteInfo> _dynamicSpriteInfo = new Dictionary<string, SpriteInfo>();
        protected Dictionary<string, TextInfo> _textInfo = new Dictionary<string, TextInfo>();
        protected MenuSystem _menu;
        protected ScreenGroupInterface _owner;
        protected SpriteContainer _staticSpriteContainer;
        protected SpriteContainer _dynamicSpriteContainer;
        /// <summary>
        /// Default position for the parameterless _CreateScreenName.
        /// </summary>
        protected Vector2 _screenNamePos = new Vector2(1200, 50);
        /// <summary>
        /// Static, so this one slot is shared by every Screen subclass and is what Instance
        /// returns.
        /// </summary>
        protected static Screen _instance;
        /// <summary>
        /// Each entry becomes one right-aligned text item and one button sprite when
        /// _SetupButtonPrompts runs.
        /// </summary>
        protected List<ButtonPrompt> _buttonPrompts;

        public static Screen Instance { get { return _instance; } }

        public Screen(bool isPopup)
        {
            _buttonPrompts = new List<ButtonPrompt>();
            _isPopup = isPopup;
        }

        /// <summary>
        /// Name of the screen.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Whether or not the screen is a popup or not.  Popups just dim out the screen below instead of changing screens.
        /// </summary>
        public bool IsPopup { get { return _isPopup; } protected set { _isPopup = value; } }

        /// <summary>
        /// Whether or not the screen can be deleted.
        /// </summary>
        public bool CanBeDeleted { get { return _canBeDeleted; } }

        /// <summary>
        /// Whether or not the screen is being transitioned on or off of the screen.
        /// </summary>
        public ScreenState CurrentState { get { return _screenState; } protected set { _screenState = value; } }

        /// <summary>
        /// A modifiable delegate that can be used to assign a transition on effect to the screen.
        /// </summary>
        public UpdateDelegate TransitionOnUpdate { get { return _transitionOn; } }

        /// <summary>
        /// A modifiable delegate that can be used to assign a transition off effect to the screen.
        /// </summary>
        public UpdateDelegate TransitionOffUpdate { get { return _transitionOff; } }

        /// <summary>
        /// A dictionary of all the transition information for the screen, including visual elements, animations, and particles.
        /// </summary>
        public Dictionary<string, TransitionInfo> TransitionInfoDictionary { get { return _transitionInfo; } }

        /// <summary>
        /// A dictionary of dynamic sprites associated with the screen that are stored here if they need to be accessed once submitted.
        /// </summary>
        public Dictionary<string, SpriteInfo> DynamicSpriteInfoDictionary { get { return _dynamicSpriteInfo; } }

        /// <summary>
        /// A dictionary of dynamic text associated with the screen that are stored here if they need to be accessed once submitted.
        /// </summary>
        public Dictionary<string, TextInfo> TextInfoDictionary { get { return _textInfo; } }

        /// <summary>
        /// Container for all sprites that are static from the screen.
        /// </summary>
        public SpriteContainer StaticSpriteContainer { get { return _staticSpriteContainer; } }

        /// <summary>
        /// Controls menu items and allows modification of their deactivation status.
        /// </summary>
        public MenuSystem Menu { get { return _menu; } set { _menu = value; } }

        /// <summary>
        /// Amount of time to transition on.
        /// </summary>
        public TimeSpan TransitionOnTime { get { return _transitionOnTime; } protected set { _transitionOnTime = value; } }

        /// <summary>
        /// Amount of time to transition off.
        /// </summary>
        public TimeSpan TransitionOffTime { get { return _transitionOffTime; } protected set { _transitionOffTime = value; } }

        /// <summary>
        /// Position of the transition screen, governs how much the screen slides in or out.
        /// </summary>
        public float TransitionPosition { get { return _transitionPosition; } set { _transitionPosition = value; } }

        /// <summary>
        /// Controls the level of transparency the screen has when transitioning.
        /// </summary>
        public byte TransitionAlpha { get { return (byte)(byte.MaxValue - (TransitionPosition * byte.MaxValue)); } }

        /// <summary>
        /// Sets the transition's new position, which controls how far along it is with the transition on or off.
        /// </summary>
        public bool UpdateTransitionPosition(GameTime gametime)
        {
            // Moves the position by elapsed time over the transition length: toward 0 (direction
            // -1) in every state except TransitionOff, and toward 1 when transitioning off. For
            // example, with a 500 ms on-time and a 16 ms frame the step is 0.032, so the position
            // goes from 1 to 0.968.
            float timeModifier;
            int modifier = -1;
            TimeSpan transitionTime = _transitionOnTime;

            if (_screenState == ScreenState.TransitionOff)
            {
                transitionTime = _transitionOffTime;
                modifier = 1;
            }

            // A zero length would divide by zero, so a full step of 1 is taken instead and the
            // transition completes in a single call.
            if (transitionTime == TimeSpan.Zero)
            {
                timeModifier = 1.0f;
            }
            else
            {
                timeModifier = (float)(gametime.ElapsedGameTime.TotalMilliseconds / transitionTime.TotalMilliseconds);
            }

            _transitionPosition += timeModifier * modifier;

            // Once the position reaches or passes either end it is clamped into 0 to 1 and false
            // tells the caller the transition has finished; true means it is still moving.
            if ((_transitionPosition <= 0) || (_transitionPosition >= 1))
            {
                _transitionPosition = MathHelper.Clamp(_transitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        public virtual void UpdateMenu()
        {
        }

        public virtual void Update(GameTime gametime)
        {
        }

        /// <summary>
        /// Draws dynamic sprites and then text. The layer depth is 0.1 times the clamped item
        /// depth, plus 0.1 for each step the stack position is below 9, plus 0.001, so each stack
        /// position gets its own 0.1-wide band. For example, depth 0.5 at stack position 2 gives
        /// 0.05 + 0.7 + 0.001 = 0.751.
        /// </summary>
        public virtual void Render(GameTime gametime, int screenStackPosition)
        {
            #region Render Dynamic Sprites

            // The container exists only after SetupScreen; with no dynamic entries, Begin and End
            // are skipped entirely.
            if (_dynamicSpriteInfo.Count > 0 && _dynamicSpriteContainer != null)
            {
                _dynamicSpriteContainer.Begin();

                foreach (KeyValuePair<string, SpriteInfo> pair in _dynamicSpriteInfo)
                {
                    // Materials keep this zero origin; texture sprites replace it with the
                    // texture's centre below.
                    Vector2 originCenter = Vector2.Zero;
                    SpriteInfo spriteInfo = pair.Value;

                    float layerDepth = MathHelper.Clamp(spriteInfo.Depth, 0.0f, 1.0f);
                    layerDepth = (float)((0.1 * layerDepth) + (0.1f * (9 - screenStackPosition)) + 0.001);

                    // Hidden items and items with a null or empty name are skipped but still kept
                    // in the dictionary.
                    if (spriteInfo.Visible && spriteInfo.SpriteName != string.Empty && spriteInfo.SpriteName != null)
                    {
                        if (spriteInfo.IsMaterial)
                        {
                            // Material sprites look their effect up by name in the owner's effect
                            // dictionary and are rotated by an extra half turn, which texture
                            // sprites are not.
                            BaseRenderableEffect effect = _owner.EffectDictionary[spriteInfo.SpriteName];

                            // A non-zero UVSize selects the overload with UV data, as for texture
                            // sprites below, so a sprite at cell (0,0) still draws only that cell.
                            if (spriteInfo.UVSize != Vector2.Zero)
                            {
                                _dynamicSpriteContainer.Add(effect, spriteInfo.Size, spriteInfo.Position, spriteInfo.Rotation + MathHelper.Pi, 
                                    originCenter, spriteInfo.UVSize, spriteInfo.UVPosition, layerDepth);
                            }
                            else
                            {
                                _dynamicSpriteContainer.Add(effect, spriteInfo.Size, spriteInfo.Position, spriteInfo.Rotation + MathHelper.Pi, layerDepth);
                            }
                        }
                        else
                        {
                            Texture2D tempTexture = null;

                            // The texture comes either from the base interface's dictionary or
                            // from the owning interface's dictionary, depending on the sprite's
                            // flag.
                            if (spriteInfo.UseBaseInterfaceDictionary)
                            {
                                if (BeamMachineGame.Instance.SceneInterfaceController.BaseInterface.TextureDictionary[spriteInfo.SpriteName] != null)
                                {
                                    tempTexture = BeamMachineGame.Instance.SceneInterfaceController.BaseInterface.TextureDictionary[spriteInfo.SpriteName];
                                }
                            }
                            else
                            {
                                if (_owner.TextureDictionary[spriteInfo.SpriteName] != null)
                                    tempTexture = _owner.TextureDictionary[spriteInfo.SpriteName];
                            }

                            if (tempTexture != null)
                            {
                                // The origin is the texture centre in whole pixels, using integer
                                // division. With UV data it is scaled by UVSize to the centre of
                                // one cell: a 256-pixel-wide texture with UVSize.X 0.25 gives an
                                // origin X of 128 × 0.25 = 32.
                                originCenter = new Vector2(tempTexture.Width / 2, tempTexture.Height / 2);

                                if (spriteInfo.UVSize != Vector2.Zero)
                                {
                                    originCenter = originCenter * spriteInfo.UVSize;

                                    // UVPosition counts whole cells, not pixels. For example, a
                                    // 256-pixel-wide texture with UVSize.X 0.25 has 64-pixel
                                    // cells, so UVPosition.X 2 starts at x = 128.
                                    float x = spriteInfo.UVPosition.X * (spriteInfo.UVSize.X * tempTexture.Width);
                                    float y = spriteInfo.UVPosition.Y * (spriteInfo.UVSize.Y * tempTexture.Height);

                                    float width = spriteInfo.UVSize.X * tempTexture.Width;
                                    float height = spriteInfo.UVSize.Y * tempTexture.Height;

                                    // The fractional pixel values are truncated to integers for
                                    // the source rectangle.
                                    Rectangle sourceRectangle = new Rectangle((int)x, (int)y, (int)width, (int)height);
                                    // The colour is multiplied by VisibilityLevel, so that level
                                    // fades the sprite.
                                    _owner.SpriteBatch.Draw(tempTexture, spriteInfo.Position, sourceRectangle, spriteInfo.Color * spriteInfo.VisibilityLevel, spriteInfo.Rotation, originCenter,
                                        spriteInfo.Size, spriteInfo.SpriteEffect, layerDepth);
                                }
                                else
                                {
                                    // A null source rectangle draws the whole texture.
                                    _owner.SpriteBatch.Draw(tempTexture, spriteInfo.Position, null, spriteInfo.Color * spriteInfo.VisibilityLevel, spriteInfo.Rotation, originCenter, spriteInfo.Size,
                                        spriteInfo.SpriteEffect, layerDepth);
                                }
                            }
                        }
                    }
                }

                _dynamicSpriteContainer.End();
            }

            #endregion

            #region Render Text

            // Text is drawn whether or not any dynamic sprites were, using the same depth formula
            // as the sprites.
            foreach (KeyValuePair<string, TextInfo> pair in _textInfo)
            {
                TextInfo textInfo = pair.Value;

                if (textInfo.Text != null && textInfo.Text != string.Empty && textInfo.Visible)
                {
                    Vector2 finalPos;

                    float layerDepth = MathHelper.Clamp(textInfo.Depth, 0.0f, 1.0f);
                    layerDepth = (float)((0.1 * layerDepth) + (0.1f * (9 - screenStackPosition)) + 0.001);
                    // The text is measured unscaled, aligned using its scaled size, and drawn with
                    // an origin of half the unscaled size, because SpriteBatch applies the scale
                    // about the origin given in unscaled text space.
                    Vector2 texSize = Fonts.MeasureString(textInfo.FontType, textInfo.Text);

                    finalPos = Fonts.DetermineAlignedPosition(texSize * textInfo.Size, textInfo.Alignment, textInfo.Position);

                    _owner.SpriteBatch.DrawString(Fonts.GetFontType(textInfo.FontType), textInfo.Text, finalPos, textInfo.Color * textInfo.VisibilityLevel, textInfo.Rotation, texSize / 2, textInfo.Size,
                        textInfo.SpriteEffect, layerDepth);
                }
            }

            #endregion 
        }

        /// <summary>
        /// Clears both containers and the dynamic sprite entries and stops HandleInput, leaving
        /// text and the menu in place. Both containers must already exist.
        /// </summary>
        public virtual void ClearInstance()
        {
            _dynamicSpriteContainer.Clear();
            _dynamicSpriteInfo.Clear();
            _staticSpriteContainer.Clear();

            BeamMachineGame.Instance.InputManager.HandleInput -= HandleInput;
        }

        /// <summary>
        /// Items with a non-zero PulseTime, whether sprites or text, are wrapped in a new
        /// PulsingObject and handed to the screen manager's pulse controller along with their
        /// VisibilityMod.
        /// </summary>
        public virtual void InitActive()
        {
            foreach (KeyValuePair<string, SpriteInfo> pair in _dynamicSpriteInfo)
            {
                SpriteInfo tempSpriteInfo = pair.Value;
                if (tempSpriteInfo.PulseTime != 0)
                {
                    SpritePulseController.PulsingObject pulseObject = new SpritePulseController.PulsingObject();
                    pulseObject.PulseTime = tempSpriteInfo.PulseTime;
                    pulseObject.SpriteInfo = tempSpriteInfo;
                    pulseObject.VisibilityMod = tempSpriteInfo.VisibilityMod;
                    if (!_owner.ScreenManager.SpritePulseController.PulsingObjects.Contains(pulseObject))
                        _owner.ScreenManager.SpritePulseController.PulsingObjects.Add(pulseObject);
                }
            }

            foreach (KeyValuePair<string, TextInfo> pair in _textInfo)
            {
                TextInfo tempTextInfo = pair.Value;
                if (tempTextInfo.PulseTime != 0)
                {
                    SpritePulseController.PulsingObject pulseObject = new SpritePulseController.PulsingObject();
                    pulseObject.PulseTime = tempTextInfo.PulseTime;
                    // Text entries go into the same SpriteInfo slot as sprites.
                    pulseObject.SpriteInfo = tempTextInfo;
                    pulseObject.VisibilityMod = tempTextInfo.VisibilityMod;
                    if(!_owner.ScreenManager.SpritePulseController.PulsingObjects.Contains(pulseObject))
                        _owner.ScreenManager.SpritePulseController.PulsingObjects.Add(pulseObject);
                }
            }

            if (_menu != null)
            {
                // Only the menu's handler is hooked here; the screen's own HandleInput was hooked
                // by SetupScreen.
                BeamMachineGame.Instance.InputManager.HandleInput += this._menu.HandleInput;
            }

            // This adds prompt entries with fixed keys, so the dictionaries must not still hold
            // them from an earlier activation; InitInactive clears them.
            _SetupButtonPrompts();

            // The state becomes Active only after pulses, menu input and prompts are in place.
            _screenState = ScreenState.Active;
        }

        /// <summary>
        /// Takes both containers out of the owner's object manager but keeps the objects, so a
        /// later SetupScreen can submit them again. It then empties sprites and text, drops the
        /// menu, and unsubscribes HandleInput.
        /// </summary>
        public virtual void InitInactive()
        {
            if (_dynamicSpriteContainer != null)
            {
                _owner.ObjectManager.Remove(_dynamicSpriteContainer);
            }

            if (_staticSpriteContainer != null)
            {
                _owner.ObjectManager.Remove(_staticSpriteContainer);
            }

            _dynamicSpriteContainer.Clear();
            _dynamicSpriteInfo.Clear();
            _staticSpriteContainer.Clear();
            _textInfo.Clear();

            if (_menu != null)
            {
                BeamMachineGame.Instance.InputManager.HandleInput -= this._menu.HandleInput;
                // The menu's handler is removed before CleanupMenu runs and the reference is
                // cleared, so a later activation needs a new menu.
                _menu.CleanupMenu();
                _menu = null;
            }

            _screenState = ScreenState.Inactive;
            BeamMachineGame.Instance.InputManager.HandleInput -= HandleInput;
            // Forces a full garbage collection after the screen's content has been released.
            GC.Collect();
        }

        /// <summary>
        /// Removes both input handlers so that this screen stops reacting to input while a popup is
        /// over it; its sprites and text stay untouched.
        /// </summary>
        public virtual void InitBehindPopup()
        {
            if (_menu != null)
            {
                BeamMachineGame.Instance.InputManager.HandleInput -= this._menu.HandleInput;
            }

            BeamMachineGame.Instance.InputManager.HandleInput -= HandleInput;
            _screenState = ScreenState.BehindPopup;
        }

        /// <summary>
        /// The reverse of InitBehindPopup, re-adding the screen's handler and then the menu's.
        /// </summary>
        public virtual void InitActiveFromPopup()
        {
            BeamMachineGame.Instance.InputManager.HandleInput += HandleInput;
            if (_menu != null)
            {
                BeamMachineGame.Instance.InputManager.HandleInput += this._menu.HandleInput;
            }
            _screenState = ScreenState.Active;
        }

        public virtual void InitTransitionOn()
        {
            // Setup runs before the state changes, so the containers and owner exist by the time
            // the transition starts.
            SetupScreen();
            _screenState = ScreenState.TransitionOn;
        }

        public virtual void InitTransitionOff()
        {
            _screenState = ScreenState.TransitionOff;
        }

        public virtual void BackOut()
        {
        }

        /// <summary>
        /// The owner is taken from the current interface only on the first call, so
        /// _InitScreenObjects also runs only once for each screen instance.
        /// </summary>
        public virtual void SetupScreen()
        {
            if (_owner == null)
            {
                _owner = BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface;
                _InitScreenObjects();
            }

            // The containers are submitted on every setup, because InitInactive removes them from
            // the object manager but keeps them for a later showing.
            if (_dynamicSpriteContainer == null)
            {
                _dynamicSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
            }
            _owner.ObjectManager.Submit(_dynamicSpriteContainer);

            if (_staticSpriteContainer == null)
            {
                _staticSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
            }
            _owner.ObjectManager.Submit(_staticSpriteContainer);

            // Delegate += adds another subscription on each call, so it must be balanced by the
            // removals in InitBehindPopup, InitInactive or ClearInstance to avoid handling a press
            // twice.
            BeamMachineGame.Instance.InputManager.HandleInput += HandleInput;
        }

        /// <summary>
        /// A new press of B on the active controller calls BackOut, which is empty here unless a
        /// subclass overrides it.
        /// </summary>
        public virtual void HandleInput(object caller, HandleInputEventArgs e)
        {
            PlayerIndex controllerIndex = (PlayerIndex)BeamMachineGame.Instance.ActiveController;
            // The out argument overwrites controllerIndex with the index the call reports back.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B, controllerIndex, out controllerIndex))
            {
                BackOut();
            }
        }

        protected virtual void _InitScreenObjects()
        {
        }

        protected void _SetupButtonPrompts()
        {
            _SetupButtonPrompts(Color.White);
        }

        protected void _SetupButtonPrompts(Color color)
        {
            // Prompts are laid out from right to left along y = 650, starting at x = 1200. For
            // example, a name that measures 100 pixels at scale 0.7 is right-aligned at 1200, its
            // button goes at 1200 − 120 = 1080, and the next name is right-aligned at 1040.
            float x = 1200;
            string promptNames = String.Empty;

            for (int i = 0; i < _buttonPrompts.Count; i++)
            {
                TextInfo promptText = new TextInfo();
                SpriteInfo actionButton = new SpriteInfo();

                promptText.Text = _buttonPrompts[i].Name;
                promptText.Alignment = Fonts.TextAlignment.Right;
                promptText.Position = new Vector2(x, 650);
                promptText.Size = Vector2.One * 0.7f;
                promptText.Color = color;
                // The prompt's name is its text key, so two prompts with the same name would make
                // Add throw.
                _textInfo.Add(promptText.Text, promptText);

                // The width is measured with the MainMenu font and the 0.7 scale, plus a 20-pixel
                // gap before the button.
                x -= (Fonts.MeasureString(Fonts.FontTypes.MainMenu, promptText.Text, promptText.Size).X) + 20.0f;

                actionButton = _buttonPrompts[i].ButtonSpriteInfo;
                actionButton.Position = new Vector2(x, 650);
                // The sprite key is "buttonPrompt" plus the sprite name, so two prompts with the
                // same button sprite would make Add throw.
                _dynamicSpriteInfo.Add("buttonPrompt" + actionButton.SpriteName, actionButton);

                // A further 40 pixels are left for the button before the next prompt's text.
                x -= 40.0f;
            }
        }

        protected void _CreateScreenName()
        {
            // Uses the default position, right alignment, black, 1.5 scale and the MainMenu font,
            // with the screen's Name as the text.
            _CreateScreenName(_screenNamePos, Fonts.TextAlignment.Right, Color.Black, new Vector2(1.5f, 1.5f), Fonts.FontTypes.MainMenu, null);
        }

        protected void _CreateScreenName(Vector2 textPos, Fonts.TextAlignment alignment, Color textColor, Vector2 textScale, Fonts.FontTypes fontType, string menuName = null)
        {
            TextInfo screenName = new TextInfo();

            // A null menuName falls back to the screen's Name.
            if (menuName == null)
                menuName = Name;

            screenName.Text = menuName;
            screenName.Size = textScale;
            screenName.Color = textColor;
            screenName.Alignment = alignment;
            screenName.FontType = fontType;
            screenName.Position = textPos;
            // Depth 0 puts the name at the back of this screen's depth band.
            screenName.Depth = 0.0f;

            // The fixed key "screenName" means a second call before the text is cleared makes Add
            // throw.
            _textInfo.Add("screenName", screenName);
        }
    }
}
