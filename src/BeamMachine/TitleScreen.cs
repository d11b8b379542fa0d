/*
 * Plays a staged logo intro, waits for Start or Enter, then takes the player through an autosave
 * notice, a gamer profile check and storage selection before queuing the main menu. TitleScreen
 * registers each title sprite under a string key in _transitionInfo and _dynamicSpriteInfo.
 * TitleScreenAnimator looks those keys up through DynamicSpriteInfoDictionary and moves or scales
 * the sprites one step per call of the TransitionOn or TransitionOff delegate. A press during the
 * intro skips it. Later presses run through prompt callbacks that meet in _DetermineProfileAction
 * and end in _TransitionToMainMenu, which drops the storage event handlers and queues a new
 * MainMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace BeamMachine
{
    public class TitleScreen : Screen
    {
        /// <summary>
        /// Built in _InitScreenObjects after the sprite records exist; _HandleTransitionOn treats a
        /// null animator as an intro still running.
        /// </summary>
        private TitleScreenAnimator _titleScreenAnimator;
        /// <summary>
        /// Returned by Instance and set to null by ClearInstance.
        /// </summary>
        protected static TitleScreen _instance;
        /// <summary>
        /// Set by the _GoToMainMenu prompt callback and consumed by the next Update, so the switch
        /// to the menu happens in the update loop rather than inside the prompt's handler.
        /// </summary>
        private bool _transitionToMainMenu;
        /// <summary>
        /// Nothing here resets this, so the autosave notice appears at most once for each
        /// TitleScreen object.
        /// </summary>
        private bool _autosavePromptShown;
        /// <summary>
        /// Once set, _DetermineProfileAction returns at once, so storage is initialized and its
        /// events subscribed only one time.
        /// </summary>
        private bool _storageAlreadyInitialized;
        /// <summary>
        /// True only after the storage load path has run InitializeSettings; otherwise
        /// _TransitionToMainMenu calls it itself.
        /// </summary>
        private bool _settingsInitialized;
        /// <summary>
        /// While true, HandleInput ignores every start press.
        /// </summary>
        private bool _waitingForStorageDevice;
        /// <summary>
        /// Player index of the latest start press, read later by _DetermineProfileAction.
        /// </summary>
        private int _deviceUsed;

        public TitleScreen(bool resetToInitial) : base(false) { Name = "Title Screen"; }

        public static TitleScreen Instance { get { return _instance; } }

        public override void InitActive()
        {
            // _HandleStartPress also calls this directly when the intro is skipped, so the intro
            // sound starts whether the animation ends on its own or is cut short.
            SoundManager.Instance.PlaySound("frontEndSG", "intro");

            base.InitActive();
        }

        public override void Update(GameTime gametime)
        {
            //Wait for storage device to load and disable prompt if it pops up because we don't want it hanging around the title screen
            if (_waitingForStorageDevice && StorageManager.Instance.SharedSaveDevice.IsReady &&
                      !StorageManager.Instance.SharedSaveDevice.IsBusy)
            {
                // Dropping the idle leftover device and clearing the flag lets HandleInput accept
                // start presses again.
                StorageManager.Instance.InvalidateSharedSaveDevice();
                _waitingForStorageDevice = false;
            }
            if (_transitionToMainMenu)
            {
                // The flag was set from a prompt callback; the state is forced to Active before
                // the menu is queued, and the early return skips base.Update for this frame.
                _screenState = ScreenState.Active;
                _TransitionToMainMenu();
                // Cleared after the call so the menu is queued only once.
                _transitionToMainMenu = false;
                return;
            }
            base.Update(gametime);
        }

        public override void InitInactive()
        {
            base.InitInactive();
        }

        public override void InitTransitionOn()
        {
            // Each step handler removes itself once its animation reports it is finished, so one
            // subscription is enough for each transition.
            _transitionOn += TransitionOn;
            _transitionOff += TransitionOff;
            base.InitTransitionOn();

            // Must come before the check below: _ResetTitleScreen itself clears
            // _waitingForStorageDevice.
            _ResetTitleScreen();

            // A ready device left over from an earlier visit blocks start input until Update sees
            // it idle and drops it, so no selector prompt lingers here. A lost device never gets
            // ready again, so it is left for the next storage selection to replace.
            if (StorageManager.Instance.SharedSaveDevice != null && StorageManager.Instance.SharedSaveDevice.IsReady)
            {
                _waitingForStorageDevice = true;
            }
            // Silences any cues that are still playing when the screen comes back.
            SoundManager.Instance.StopAllCues();
        }

        public override void InitTransitionOff()
        {
            // Moves the animator into ShrinkLogo and hides both press-start sprites; TransitionOff
            // then shrinks the logo on each frame.
            _titleScreenAnimator.InitTransitionToMM();
            SoundManager.Instance.PlaySound("frontEndSG", "gonghit");
            base.InitTransitionOff();
        }

        public override void ClearInstance()
        {
            _instance = null;
            base.ClearInstance();
        }

        public override void SetupScreen()
        {
            base.SetupScreen();
            _staticSpriteContainer.Begin();
            // The background effect goes into the static container once, between Begin and End,
            // rather than being tracked as a dynamic sprite.
            _staticSpriteContainer.Add(_owner.EffectDictionary["background"], new Vector2(1280 * .01f, 720 * .01f), Vector2.Zero, 3.14159f, 0.0f);
            _staticSpriteContainer.End();
        }

        protected override void _InitScreenObjects()
        {
            // Each _Init call adds records under fixed keys; the animator is created after them
            // because its steps look those keys up.
            _InitExtremeBeamInfo();
            _InitMachineInfo();
            _InitDrLisInfo();
            _InitPressStartInfo();
            _titleScreenAnimator=new TitleScreenAnimator(this);
            _titleScreenAnimator.InitTitleScreenAnim();
            
            base._InitScreenObjects();
        }

        /// <summary>
        /// Builds a cycling six-frame animation (frames 0 to 5 in a grid two wide and three tall)
        /// at 0.4 per frame.
        /// </summary>
        private void _InitExtremeBeamInfo()
        {
            AnimatedSpriteInfo extremeBeamLogo = new AnimatedSpriteInfo();
            extremeBeamLogo.SpriteName = "extremeBeamLogoAnim";
            extremeBeamLogo.StartFrame = 0;
            extremeBeamLogo.Cycle = true;
            extremeBeamLogo.Depth = 0.3f;
            extremeBeamLogo.FinalFrame = 5;
            extremeBeamLogo.FramesTall = 3;
            extremeBeamLogo.FramesWide = 2;
            extremeBeamLogo.RandomStartFrame = false;
            extremeBeamLogo.Visible = true;
            extremeBeamLogo.TimePerFrame = 0.4f;

            TransitionInfo extremeBeamInfo=new TransitionInfo();
            extremeBeamInfo.SpriteInfo=extremeBeamLogo;
            // Starts at y -180, above the top of the 720-high layout; the animator lands it on its
            // own target of (640, 250) rather than on ActivePosition.
            extremeBeamInfo.InitialPosition=new Vector2(1280*.5f,-180);
            extremeBeamInfo.ActivePosition=new Vector2(1280*.5f,720*.5f-200);
            // Every title sprite has both manager transition flags set to false, and
            // TitleScreenAnimator moves them instead.
            extremeBeamInfo.ManagerTransitionOn=false;
            extremeBeamInfo.ManagerTransitionOff=false;
            extremeBeamInfo.InitialSize=new Vector2(1.0f,1.0f);
            extremeBeamInfo.ActiveSize=new Vector2(1.0f,1.0f);
            _transitionInfo.Add("extremeBeamLogoAnim",extremeBeamInfo);
            _dynamicSpriteInfo.Add("extremeBeamLogoAnim",extremeBeamLogo);
        }
        private void _InitMachineInfo()
        {
            WeltaLia.SpriteInfo machineLogo=new SpriteInfo();
            machineLogo.SpriteName = "machineLogo";
            machineLogo.Depth = 0.3f;
            machineLogo.Visible = true;

            TransitionInfo machineInfo = new TransitionInfo();
            machineInfo.SpriteInfo=machineLogo;
            // Starts at x 2000, beyond the right edge, on the final row y 385 (250 + 135), so the
            // slide only has to change x.
            machineInfo.InitialPosition=new Vector2(2000,720*.5f+25);
            machineInfo.ManagerTransitionOn = false;
            machineInfo.ManagerTransitionOff = false;
            machineInfo.InitialSize=new Vector2(1.0f,1.0f);
            _transitionInfo.Add("machineLogo",machineInfo);
            _dynamicSpriteInfo.Add("machineLogo",machineLogo);
        }
        private void _InitDrLisInfo()
        {
            WeltaLia.SpriteInfo drLisLogoBase = new SpriteInfo();
            drLisLogoBase.SpriteName = "drLisLogoBase";
            drLisLogoBase.Depth = 0.1f;
            drLisLogoBase.Visible = true;
            drLisLogoBase.Rotation = -.3f;

            TransitionInfo drLisLogoInfo = new TransitionInfo();
            drLisLogoInfo.SpriteInfo = drLisLogoBase;
            // Start x is 140, the same as the final x of 640 - 500, so the drop only changes y,
            // down to 195 (250 - 55).
            drLisLogoInfo.InitialPosition = new Vector2(1280 * .5f - 500, -200);
            drLisLogoInfo.ManagerTransitionOn = false;
            drLisLogoInfo.ManagerTransitionOff = false;
            drLisLogoInfo.InitialSize = new Vector2(1.0f, 1.0f);
            _transitionInfo.Add("drLisLogoBase", drLisLogoInfo);
            _dynamicSpriteInfo.Add("drLisLogoBase", drLisLogoBase);

            SpriteInfo drLisLogoGlow = new SpriteInfo();
            drLisLogoGlow.SpriteName = "drLisLogoGlow";
            drLisLogoGlow.Depth = 0.0f;
            drLisLogoGlow.Visible = true;
            drLisLogoGlow.Rotation = -.3f;
            drLisLogoGlow.PulseTime = 1.0f;
            // The glow sound is tied to the glow's pulse through PulseOn.
            drLisLogoGlow.PulseOn = _PlaySound;
            drLisLogoGlow.VisibilityLevel = .75f;

            TransitionInfo drLisLogoGlowInfo = new TransitionInfo();
            drLisLogoGlowInfo.SpriteInfo = drLisLogoGlow;
            // The glow shares the base's start point; the animator copies the base's position onto
            // it when the base lands.
            drLisLogoGlowInfo.InitialPosition = new Vector2(1280 * .5f - 500, -200);
            drLisLogoGlowInfo.ManagerTransitionOn = false;
            drLisLogoGlowInfo.ManagerTransitionOff = false;
            drLisLogoGlowInfo.InitialSize = new Vector2(1.0f, 1.0f);
            _transitionInfo.Add("drLisLogoGlow", drLisLogoGlowInfo);
            _dynamicSpriteInfo.Add("drLisLogoGlow", drLisLogoGlow);
        }

        private void _PlaySound(object invoker, EventArgs e)
        {
            SoundManager.Instance.PlaySound("frontEndSG", "drLiGlow");
        }

        private void _InitPressStartInfo()
        {
            SpriteInfo pressStart = new SpriteInfo();
            pressStart.SpriteName = "pressStart";
            pressStart.Depth = 0.0f;
            pressStart.Visible = true;
            pressStart.Size = Vector2.One;

            TransitionInfo pressStartInfo=new TransitionInfo();
            pressStartInfo.SpriteInfo=pressStart;
            // Both press-start sprites start at y 820, below the bottom edge, and rise to y 532.
            pressStartInfo.InitialPosition=new Vector2(1280*.5f,720+100);
            pressStartInfo.ManagerTransitionOn = false;
            pressStartInfo.ManagerTransitionOff = false;
            pressStartInfo.InitialSize=Vector2.One;
            
            SpriteInfo pressStartGlow = new SpriteInfo();
            pressStartGlow.SpriteName = "pressStartGlow";
            pressStartGlow.Depth = 0.1f;
            pressStartGlow.Visible = true;
            pressStartGlow.PulseTime = -1.0f;
            pressStartGlow.VisibilityMod = 0.05f;
            pressStartGlow.Size = Vector2.One;

            TransitionInfo pressStartGlowInfo = new TransitionInfo();
            pressStartGlowInfo.SpriteInfo = pressStartGlow;
            pressStartGlowInfo.InitialPosition = new Vector2(1280 * .5f, 720 + 100);
            pressStartGlowInfo.InitialSize = Vector2.One;
            pressStartGlowInfo.ManagerTransitionOn = false;
            pressStartGlowInfo.ManagerTransitionOff = false;

            _transitionInfo.Add("pressStartGlow", pressStartGlowInfo);
            _dynamicSpriteInfo.Add("pressStartGlow", pressStartGlow);
            _transitionInfo.Add("pressStart", pressStartInfo);
            _dynamicSpriteInfo.Add("pressStart", pressStart);
        }

        private void _ResetTitleScreen()
        {
            // Re-adds the intro step if the delegate has become empty, so a reset always has
            // something to drive the intro.
            if(_transitionOn==null)
            {
                _transitionOn=TransitionOn;
            }
            if(_titleScreenAnimator!=null)
            {
                _titleScreenAnimator.ResizeAnimObjects();
            }
            // Sends every tracked sprite back to its start position and size so a later visit
            // replays the whole intro from off screen.
            foreach (KeyValuePair<string, TransitionInfo> pair in _transitionInfo)
            {
                TransitionInfo ti = pair.Value;
                ScreenObjectInfo soi = ti.SpriteInfo;
                soi.Position = ti.InitialPosition;
                soi.Size = ti.InitialSize;
            }
            // Resets speed, bounce count and state to ExtremeBeam; this runs after the sizes and
            // positions are reset.
            _titleScreenAnimator.InitTitleScreenAnim();
            _screenState=ScreenState.TransitionOn;
            _waitingForStorageDevice = false;
            // Clears per-session state: no active controller (-1), purchase handler, settings,
            // stats and any loading or saving prompt.
            BeamMachineGame.Instance.ActiveController = -1;
            BeamMachineGame.Instance.ClearPurchaseHandler();
            BeamMachineGame.Instance.Settings.ResetSettings();
            BeamMachineGame.Instance.StatManagerComponent.ResetStats();
            BeamMachineGame.Instance.SceneInterfaceController.ClearLoadingAndSavingPrompt();
        }

        protected void TransitionOn(GameTime gametime)
        {
            // Converts milliseconds to seconds, e.g. a 16.67 ms frame becomes about 0.0167; when
            // the animator reports false the handler unsubscribes itself.
            float elapsed = (float)gametime.ElapsedGameTime.TotalMilliseconds;
            if(!_HandleTransitionOn(elapsed/1000))
            {
                _transitionOn-=TransitionOn;
            }
        }

        protected void TransitionOff(GameTime gametime)
        {
            // Same self-removing pattern as TransitionOn, driven by the shrink animation.
            float elapsed = (float)gametime.ElapsedGameTime.TotalMilliseconds;
            if(!_HandleTransitionOff(elapsed/1000))
            {
                _transitionOff-=TransitionOff;
            }
        }

        protected bool _HandleTransitionOn(float elapsed)
        {
            // A null animator counts as still running, so the handler stays subscribed until one
            // exists and finishes.
            return _titleScreenAnimator==null||_titleScreenAnimator.TransitionOnAnim();
        }

        protected bool _HandleTransitionOff(float elapsed)
        {
            // Returns false once the logo has reached its final half size.
            if(_titleScreenAnimator.TransitionOffAnim())
            {
                return true;
            }
            return false;
        }

        public override void HandleInput(object caller, HandleInputEventArgs e)
        {
            // Presses are accepted during TransitionOn too, so _HandleStartPress can use them to
            // skip the intro.
            if (_screenState == ScreenState.Active||_screenState==ScreenState.TransitionOn)
            {
                if (!_waitingForStorageDevice)
                {
                    PlayerIndex outIndex;
                    // Enter must be held now and also be a new press; IsNewKeyPress then supplies
                    // the player index through outIndex.
                    bool pressedStart = Keyboard.GetState().IsKeyDown(Keys.Enter);
                    if (pressedStart)
                    {
                        if (BeamMachineGame.Instance.InputManager.IsNewKeyPress(Keys.Enter, null, out outIndex))
                        {
                            pressedStart = false;
                            _HandleStartPress((int) outIndex);
                        }
                    }
                    // The gamepad Start button is checked on its own, after the keyboard check.
                    if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, null, out outIndex))
                    {
                        _HandleStartPress((int) outIndex);
                    }
                }
            }
        }

        private void _HandleStartPress(int deviceUsed)
        {
            _deviceUsed = deviceUsed;
            // A press while the intro is still running (neither Done nor ShrinkLogo) snaps every
            // sprite to its final place, marks the intro Done and goes Active. A later press shows
            // the autosave notice once, outside trial mode, and after that goes straight to the
            // profile check.
            if (_titleScreenAnimator.AnimState != TitleScreenAnimator.TitleScreenAnimState.Done &&
                _titleScreenAnimator.AnimState != TitleScreenAnimator.TitleScreenAnimState.ShrinkLogo)
            {
                _titleScreenAnimator.SkipTitleAnimation();
                _titleScreenAnimator.AnimState = TitleScreenAnimator.TitleScreenAnimState.Done;
                // The intro's step handler is done with, as when the animation ends on its own.
                _transitionOn -= TransitionOn;
                // Made Active by hand because the intro step, which is now removed, will not
                // report the end itself.
                InitActive();
            }
            else if(!_autosavePromptShown&&!Guide.IsTrialMode)
            {
                _autosavePromptShown = true;
                string message =
                    @"This title uses an autosave feature. It will automatically save your stats and any changes made to your settings, and will overwrite without confirmation. Please do not turn off your Xbox 360 console while the autosave message is displayed.";
                string title = "Autosave Warning";
                EventHandler<EventArgs> continueEH = _ClosePromptAndContinue;
                // The device index goes in the prompt's index list, where _GoToMainMenu reads
                // Indexes[0]. Both the handler passed here and the Canceled subscription lead to
                // _DetermineProfileAction.
                Prompt prompt = new Prompt(title, message, null, continueEH, new List<int>{deviceUsed}, this, true);
                prompt.Canceled += _DetermineProfileAction;
                _owner.ScreenManager.SetNextScreen(prompt);
            }
            else
            {
                _DetermineProfileAction(null, null);
            }
        }

        private void _ClosePromptAndContinue(object invoker, EventArgs e)
        {
            // Makes this screen the next one again before running the profile check.
            _owner.ScreenManager.SetNextScreen(this);
            _DetermineProfileAction(null,null);
        }

        private void _DetermineProfileAction(object invoker, EventArgs e)
        {
            // After storage has been started once, further calls do nothing; the storage events
            // take over from here.
            if (_storageAlreadyInitialized)
            {
                return;
            }
            bool validGamer = false;
            var gamers = SignedInGamer.SignedInGamers;
            // An index of 4 is folded into 0 before it is compared with gamer player indexes.
            if (_deviceUsed == 4)
            {
                _deviceUsed = 0;
            }
            // Valid when any signed-in gamer's PlayerIndex has the same number as the device; e.g.
            // device 1 matches a gamer on PlayerIndex.Two.
            for (int i = 0; i < gamers.Count; i++)
            {
                if ((int)gamers[i].PlayerIndex == _deviceUsed)
                {
                    validGamer = true;
                }
            }
            if (!validGamer)
            {
                // Without a profile, the full game asks the player to sign in (OK goes to
                // _ShowSignIn and cancel to _GoToMainMenu), while trial mode goes straight to the
                // menu with this controller.
                if (!Guide.IsTrialMode)
                {
                    string message =
                        "You must have a gamer profile signed in if you wish to save and load.  You are currently not signed into a Gamer Profile.  Would you like to sign into a Gamer Profile now?";
                    string title = "WARNING";
                    EventHandler<EventArgs> okEH = _ShowSignIn;
                    EventHandler<EventArgs> cancelEH = _GoToMainMenu;
                    Prompt prompt = new Prompt(title, message, okEH, cancelEH, new List<int> { _deviceUsed }, this, true);
                    _owner.ScreenManager.SetNextScreen(prompt);
                }
                else
                {
                    BeamMachineGame.Instance.ActiveController = _deviceUsed;
                    _TransitionToMainMenu();
                }
            }
            else
            {
                BeamMachineGame.Instance.ActiveController = _deviceUsed;
                // Trial mode adds the purchase handler and skips storage; the full game starts
                // storage and waits for DeviceSelected or DeviceReselectPromptClosed to move on.
                if (Guide.IsTrialMode)
                {
                    BeamMachineGame.Instance.AddPurchaseHandler();
                    _TransitionToMainMenu();
                }
                else
                {
                    if (!_storageAlreadyInitialized)
                    {
                        _storageAlreadyInitialized = true;
                        BeamMachineGame.Instance.InitializeStorage();
                        // _TransitionToMainMenu removes these subscriptions again.
                        StorageManager.Instance.SharedSaveDevice.DeviceSelected += _OnStorageSelected;
                        StorageManager.Instance.SharedSaveDevice.DeviceReselectPromptClosed += _NoStorageSelected;
                    }
                }
            }
        }

        private void _ShowSignIn(object invoker, EventArgs e)
        {
            // Opens a one-pane sign-in only if the guide is not already showing. The screen
            // returns here either way, so the next Start press runs the profile check again.
            if (!Guide.IsVisible)
            {
                Guide.ShowSignIn(1, false);
            }
            _owner.ScreenManager.SetNextScreen(this);
        }

        private void _GoToMainMenu(object invoker, EventArgs e)
        {
            // The invoker must be the Prompt created in _DetermineProfileAction; its first index
            // is the device that pressed Start. Saving is turned off for a session with no
            // profile.
            BeamMachineGame.Instance.ActiveController = (invoker as Prompt).Indexes[0];
            BeamMachineGame.Instance.DoSaveGame = false;
            _owner.ScreenManager.SetNextScreen(this);
            // The switch to the menu is deferred to the next Update through this flag.
            _transitionToMainMenu = true;
        }

        private void _TransitionToMainMenu()
        {
            _dynamicSpriteInfo["pressStart"].Visible = false;
            _dynamicSpriteInfo["pressStartGlow"].Visible = false;
            // Unsubscribing a handler that was never added does nothing, so this is also fine on
            // paths that never started storage.
            if (StorageManager.Instance.SharedSaveDevice != null)
            {
                StorageManager.Instance.SharedSaveDevice.DeviceSelected -= _OnStorageSelected;
                StorageManager.Instance.SharedSaveDevice.DeviceReselectPromptClosed -= _NoStorageSelected;
            }
            MainMenu menu = new MainMenu(BeamMachineGame.Instance.ActiveController);
            _owner.ScreenManager.SetNextScreen(menu);

            // On the trial, no-profile and no-storage paths the storage load never ran
            // InitializeSettings, so it happens here.
            if (!_settingsInitialized)
            {
                BeamMachineGame.Instance.Settings.InitializeSettings();
            }
        }

        private void _OnStorageSelected(object invoker, EventArgs e)
        {
            _dynamicSpriteInfo["pressStart"].Visible = false;
            _dynamicSpriteInfo["pressStartGlow"].Visible = false;
            // Starts a two-step chain: the next LoadCompleted goes to _InitSettings, and the one
            // after that goes to _DoneInitializingSettings.
            StorageManager.Instance.SharedSaveDevice.LoadCompleted += _InitSettings;
            _CreateStorageText();
            // Stats are initialized as soon as a device is chosen, alongside the storage text.
            BeamMachineGame.Instance.StatManagerComponent.Initialize();
        }

        private void _InitSettings(object invoker, EasyStorage.FileActionCompletedEventArgs e)
        {
            // Handlers are swapped before InitializeSettings is called, so any LoadCompleted
            // raised from then on, even from inside that call, reaches _DoneInitializingSettings.
            StorageManager.Instance.SharedSaveDevice.LoadCompleted -= _InitSettings;
            StorageManager.Instance.SharedSaveDevice.LoadCompleted += _DoneInitializingSettings;
            _settingsInitialized = true;
            BeamMachineGame.Instance.Settings.InitializeSettings();
        }

        private void _DoneInitializingSettings(object invoker, EasyStorage.FileActionCompletedEventArgs e)
        {
            // Unsubscribes itself so the menu is queued only once for this load.
            StorageManager.Instance.SharedSaveDevice.LoadCompleted -= _DoneInitializingSettings;
            _TransitionToMainMenu();
        }

        private void _CreateStorageText()
        {
            // Builds a right-aligned black notice at (1100, 600) that pulses with period 1.0 while
            // storage is being accessed.
            TextInfo storageInfo=new TextInfo();
            storageInfo.Text = "Accessing Storage Device";
            storageInfo.FontType = Fonts.FontTypes.PromptBodyFont;
            storageInfo.Position=new Vector2(1100,600);
            storageInfo.Alignment=Fonts.TextAlignment.Right;
            storageInfo.Color=Color.Black;
            storageInfo.PulseTime=1.0f;
            _textInfo.Add("storage",storageInfo);
            // Registered under the same "storage" key with the current interface's pulsing list.
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.AddPulsingObject(storageInfo, "storage");
        }

        private void _NoStorageSelected(object invoker, EventArgs e)
        {
            // Goes on without storage only when the device is not about to show its selector
            // again; otherwise the next DeviceSelected or prompt-closed event decides.
            if (!StorageManager.Instance.SharedSaveDevice.WaitingForShowSelector)
            {
                _TransitionToMainMenu();
            }
        }
    }

    /// <summary>
    /// A state machine for the title sprites. Each TransitionOnAnim call moves the current intro
    /// piece one step, in the order ExtremeBeam, Machine, DrLi, PressStart, and each
    /// TransitionOffAnim call shrinks the logo one step toward half size.
    /// </summary>
    internal class TitleScreenAnimator
    {
        /// <summary>
        /// With sizes starting at 1, 0.95^13 is about 0.513 and 0.95^14 about 0.488, so the shrink
        /// ends on its 14th step.
        /// </summary>
        private const float SHRINK_PERCENTAGE = 0.95f;
        /// <summary>
        /// Signed pixels per step; each phase change sets a new value, and negative means up or
        /// left.
        /// </summary>
        private float _moveSpeed;
        /// <summary>
        /// Bounce count shared by the beam drop and the press-start rise; it is reset before
        /// PressStart begins.
        /// </summary>
        private int _bounces;
        private TitleScreenAnimState _animState;
        private TitleScreen _owner;

        public TitleScreenAnimState AnimState
        {
            get { return _animState; }
            set { _animState = value; }
        }

        private Vector2 _pressStartTitleScreenPosition = new Vector2(640, 532);
        private Vector2 _extremeBeamTitleScreenPosition = new Vector2(640, 250);
        private Vector2 _drLisOffsetFromExtremeBeam = new Vector2(-500, -55);
        /// <summary>
        /// Layout offsets are taken from the beam logo's final position: the machine 135 below it
        /// and the DrLis logo 500 left and 55 up.
        /// </summary>
        private Vector2 _machineOffset = new Vector2(0, 135);
        /// <summary>
        /// Running product of all shrink factors; it scales the offsets so the pieces close in on
        /// the beam logo. E.g. after two steps it is 0.9025 and the machine sits at y 250 + 135 *
        /// 0.9025, about 371.8.
        /// </summary>
        private float _accumulatedShrinkPct = 1.0f;

        public TitleScreenAnimator(TitleScreen title)
        {
            _owner = title;
        }

        public bool TransitionOnAnim()
        {
            return _HandleInitialTitleScreenAnimation();
        }

        public bool TransitionOffAnim()
        {
            return _ShrinkLogo();
        }

        public void InitTitleScreenAnim()
        {
            _bounces = 0;
            _moveSpeed = -5.0f;
            _accumulatedShrinkPct = 1.0f;
            _animState = TitleScreenAnimState.ExtremeBeam;
            _InitLogo();
        }

        public void StopTitleScreenAnim()
        {
            // Forces the end state, snaps every piece to its final place and resets the listed
            // sizes to 1.
            _animState = TitleScreenAnimState.Done;
            SkipTitleAnimation();
            ResizeAnimObjects();
        }

        public void SkipTitleAnimation()
        {
            ScreenObjectInfo extremeBeam = _owner.DynamicSpriteInfoDictionary["extremeBeamLogoAnim"];
            extremeBeam.Position = _extremeBeamTitleScreenPosition;
            ScreenObjectInfo machine = _owner.DynamicSpriteInfoDictionary["machineLogo"];
            machine.Position = _extremeBeamTitleScreenPosition + _machineOffset;
            ScreenObjectInfo drLisBase = _owner.DynamicSpriteInfoDictionary["drLisLogoBase"];
            // The DrLis and glow positions are derived from the beam's final position, so the
            // skipped and animated layouts match.
            drLisBase.Position = extremeBeam.Position + _drLisOffsetFromExtremeBeam;
            ScreenObjectInfo drLisGlow = _owner.DynamicSpriteInfoDictionary["drLisLogoGlow"];
            drLisGlow.Position = drLisBase.Position;
            ScreenObjectInfo pressStart = _owner.DynamicSpriteInfoDictionary["pressStart"];
            pressStart.Position = _pressStartTitleScreenPosition;
            ScreenObjectInfo pressStartGlow = _owner.DynamicSpriteInfoDictionary["pressStartGlow"];
            pressStartGlow.Position = _pressStartTitleScreenPosition;
        }

        public void ResizeAnimObjects()
        {
            // Sets size 1 on exactly these five keys.
            string[] names = { "extremeBeamLogoAnim", "drLisLogoBase", "drLisLogoGlow", "machineLogo", "pressStart" };
            foreach (string name in names)
            {
                _owner.DynamicSpriteInfoDictionary[name].Size = Vector2.One;
            }
        }

        public void InitTransitionToMM()
        {
            // Once in ShrinkLogo, _HandleStartPress stops treating presses as intro skips.
            _animState = TitleScreenAnimState.ShrinkLogo;
            _owner.DynamicSpriteInfoDictionary["pressStart"].Visible = false;
            _owner.DynamicSpriteInfoDictionary["pressStartGlow"].Visible = false;
        }

        private void _InitLogo()
        {
        }

        private bool _HandleInitialTitleScreenAnimation()
        {
            // Each call advances one step of the current phase. False is returned only when
            // PressStart finishes; in Done or ShrinkLogo no case runs and true is returned.
            switch (_animState)
            {
                case TitleScreenAnimState.ExtremeBeam:
                    if (!_HandleExtremeFall())
                    {
                        // The machine then moves left 50 per step from x 2000; after 28 steps it
                        // is at 600, below 640, and snaps into place.
                        _moveSpeed = -50.0f;
                        _animState = TitleScreenAnimState.Machine;
                        SoundManager.Instance.PlaySound("frontEndSG", "machineSlide");
                    }
                    break;
                case TitleScreenAnimState.Machine:
                    if (!_HandleMachineMove())
                    {
                        // The DrLis logo starts moving up at 50 per step and slows by 4 each step,
                        // so it turns and falls, capped at 40, until it passes y 195.
                        _moveSpeed = -50.0f;
                        _animState = TitleScreenAnimState.DrLi;
                    }
                    break;
                case TitleScreenAnimState.DrLi:
                    if (!_HandleDrLisMove())
                    {
                        _bounces = 0;
                        // Press start first moves down 50, then speed drops by 20 each step (50,
                        // 30, 10, -10 and on to the -60 cap), so it dips below its start and then
                        // rises fast to the bounce limit.
                        _moveSpeed = 50.0f;
                        _animState = TitleScreenAnimState.PressStart;
                    }
                    break;
                case TitleScreenAnimState.PressStart:
                    if (!_HandlePressStartMove())
                    {
                        _animState = TitleScreenAnimState.Done;
                        return false;
                    }
                    break;
            }
            return true;
        }

        private bool _HandleExtremeFall()
        {
            ScreenObjectInfo extremeBeam = _owner.DynamicSpriteInfoDictionary["extremeBeamLogoAnim"];
            extremeBeam.Position += new Vector2(0, _moveSpeed);
            // After the second bounce the logo is moved once more, then snapped to its target, and
            // the phase ends.
            if (_bounces >= 2)
            {
                extremeBeam.Position = _extremeBeamTitleScreenPosition;
                return false;
            }

            // The bounce limit tightens with each bounce: y 260 for the first and 255 for the
            // second.
            float bounceLimit = _extremeBeamTitleScreenPosition.Y + (10 - _bounces * 5);
            if (extremeBeam.Position.Y > bounceLimit)
            {
                // The speed is reversed so the logo rises from y 250; gravity of 4 per step then
                // pulls it back down, e.g. -40 becomes 0 after 10 steps.
                _moveSpeed = -_moveSpeed;
                _bounces++;
                SoundManager.Instance.PlaySound("frontEndSG", "extremeBounce");
                extremeBeam.Position = _extremeBeamTitleScreenPosition;
            }
            else
            {
                _moveSpeed += 4.0f;
            }
            // Caps the falling speed at 40 pixels per step in both branches.
            _moveSpeed = Math.Min(_moveSpeed, 40.0f);
            return true;
        }

        private bool _HandleMachineMove()
        {
            ScreenObjectInfo machine = _owner.DynamicSpriteInfoDictionary["machineLogo"];
            machine.Position += new Vector2(_moveSpeed, 0);
            // Once x passes below the screen centre the machine snaps to (640, 385) and the phase
            // ends.
            if (machine.Position.X < 640)
            {
                machine.Position = _extremeBeamTitleScreenPosition + _machineOffset;
                return false;
            }
            return true;
        }

        private bool _HandleDrLisMove()
        {
            ScreenObjectInfo drLisBase = _owner.DynamicSpriteInfoDictionary["drLisLogoBase"];
            ScreenObjectInfo extremeBeam = _owner.DynamicSpriteInfoDictionary["extremeBeamLogoAnim"];
            drLisBase.Position += new Vector2(0, _moveSpeed);
            // Lands once it passes the beam's y minus 55; the glow is snapped to the base at the
            // same moment.
            if (drLisBase.Position.Y > extremeBeam.Position.Y + _drLisOffsetFromExtremeBeam.Y)
            {
                drLisBase.Position = extremeBeam.Position + _drLisOffsetFromExtremeBeam;
                _owner.DynamicSpriteInfoDictionary["drLisLogoGlow"].Position = drLisBase.Position;
                return false;
            }
            _moveSpeed = Math.Min(_moveSpeed + 4.0f, 40.0f);
            return true;
        }

        private bool _HandlePressStartMove()
        {
            ScreenObjectInfo pressStart = _owner.DynamicSpriteInfoDictionary["pressStart"];
            pressStart.Position += new Vector2(0, _moveSpeed);
            if (_bounces >= 2)
            {
                pressStart.Position = _pressStartTitleScreenPosition;
                _owner.DynamicSpriteInfoDictionary["pressStartGlow"].Position = _pressStartTitleScreenPosition;
                return false;
            }

            // Here upward is negative, so the limits are y 528 for the first bounce and 526 for
            // the second.
            float bounceLimit = _pressStartTitleScreenPosition.Y - (4 + _bounces * 2);
            if (pressStart.Position.Y < bounceLimit)
            {
                _moveSpeed = -_moveSpeed;
                _bounces++;
                pressStart.Position = _pressStartTitleScreenPosition;
            }
            else
            {
                _moveSpeed -= 20.0f;
            }
            // Max rather than Min because the rising speed is negative: the upward speed is capped
            // at 60 pixels per step.
            _moveSpeed = Math.Max(_moveSpeed, -60.0f);
            return true;
        }

        private bool _ShrinkLogo()
        {
            ScreenObjectInfo extremeBeam = _owner.DynamicSpriteInfoDictionary["extremeBeamLogoAnim"];
            ScreenObjectInfo machine = _owner.DynamicSpriteInfoDictionary["machineLogo"];
            ScreenObjectInfo drLisBase = _owner.DynamicSpriteInfoDictionary["drLisLogoBase"];
            ScreenObjectInfo drLisGlow = _owner.DynamicSpriteInfoDictionary["drLisLogoGlow"];

            _accumulatedShrinkPct *= SHRINK_PERCENTAGE;
            // The beam logo is scaled but not moved; the machine and DrLis positions come from
            // scaled offsets, so they draw in toward it.
            extremeBeam.Size *= SHRINK_PERCENTAGE;
            machine.Size *= SHRINK_PERCENTAGE;
            machine.Position = _machineOffset * _accumulatedShrinkPct + _extremeBeamTitleScreenPosition;
            drLisBase.Size *= SHRINK_PERCENTAGE;
            // The glow copies the base's size and position instead of being shrunk on its own,
            // which keeps the two exactly aligned.
            drLisGlow.Size = drLisBase.Size;
            drLisBase.Position = _drLisOffsetFromExtremeBeam * _accumulatedShrinkPct + _extremeBeamTitleScreenPosition;
            drLisGlow.Position = drLisBase.Position;

            // When the beam height drops below 0.5, all four shrinking sprites are set to exactly
            // 0.5 so the step that overshoots leaves no remainder.
            if (extremeBeam.Size.Y < 0.5f)
            {
                Vector2 finalSize = new Vector2(0.5f);
                extremeBeam.Size = finalSize;
                machine.Size = finalSize;
                drLisBase.Size = finalSize;
                drLisGlow.Size = finalSize;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Values 0 to 3 are the intro phases in order, Done follows the intro, and ShrinkLogo runs
        /// during the exit.
        /// </summary>
        public enum TitleScreenAnimState
        {
            ExtremeBeam = 0,
            Machine = 1,
            DrLi = 2,
            PressStart = 3,
            Done = 4,
            ShrinkLogo = 5,
        }
    }
}
