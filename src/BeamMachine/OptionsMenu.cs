/*
 * Lets the active controller view and change the difficulty and three volume levels, and reach
 * storage selection and the credits. Edits go to a private Settings copy. Choosing an entry sets
 * _state, shows the arrows, highlights that value and turns the menu off, so HandleInput's left
 * stick steps the value. A commits the copy to the game's settings and applies it, while B
 * discards it by copying the game's settings back. Both paths go through _ReturnFocusToMenu, which
 * re-enables the menu on the next Update, and settings are written to storage only in BackOut
 * after a commit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using WeltaLia;

namespace BeamMachine
{
    public class OptionsMenu : Screen
    {
        /// <summary>
        /// Working copy that the stick edits; the game's own settings change only when A commits
        /// it.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Set by every commit, even one that leaves every value unchanged; BackOut reads it to
        /// decide whether to write settings to storage.
        /// </summary>
        private bool _needsToSave = false;

        /// <summary>
        /// Which value the stick currently edits; None means the menu has focus and stick input
        /// changes nothing.
        /// </summary>
        public enum OptionState
        {
            None,
            ModifyingDifficulty,
            ModifyingMusicVolume,
            ModifyingEffectsVolume,
            ModifyingDrLis,
        }
        OptionState _state;

        /// <summary>
        /// Value labels, one per editable option, drawn at x 640 on rows y 230, 300, 370 and 440;
        /// _SetupArrows places the arrows on these same rows.
        /// </summary>
        TextInfo _difficultyInfo;
        TextInfo _musicVolumeInfo;
        TextInfo _effectsVolumeInfo;
        TextInfo _drLisVolumeInfo;

        /// <summary>
        /// Milliseconds since the last stick step. A step happens only once this exceeds 200, so
        /// holding the stick repeats a step a little over every 200 ms. It keeps growing while the
        /// stick is idle, so a fresh push acts at once.
        /// </summary>
        int _timeSinceLastScroll;

        /// <summary>
        /// Lets Update reactivate the menu on the following tick instead of HandleInput doing it
        /// straight away.
        /// </summary>
        bool _menuRefocusNextTick = false;

        /// <summary>
        /// Snapshots the game's current settings into _settings, so the working copy starts out
        /// equal to the stored values.
        /// </summary>
        public OptionsMenu() : base(false)
        {
            Name = "Options";
            _buttonPrompts.Add(new ButtonPrompt("Select", Buttons.A));
            _buttonPrompts.Add(new ButtonPrompt("Back", Buttons.B));

            // The menu listens only to the active controller and is laid out centred, with entries
            // 50 units apart starting at (640, 200).
            _menu = new MenuSystem(this, new List<int> { BeamMachineGame.Instance.ActiveController });

            _menu.FirstEntryPosition = new Vector2(640, 200);
            _menu.EntryScale = 0.8f;
            _menu.EntrySpacing = 50;
            _menu.Alignment = Fonts.TextAlignment.Center;

            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.Zero;

            _settings = new Settings();
            _CopySettings();
        }

        /// <summary>
        /// Entries are added here, not in the constructor, so they are built each time the screen
        /// transitions on.
        /// </summary>
        public override void InitTransitionOn()
        {
            _CreateMenu();
            base.InitTransitionOn();
        }

        /// <summary>
        /// Menu input is switched on when the screen becomes active, not during the transition in.
        /// </summary>
        public override void InitActive()
        {
            _menu.IsMenuActive = true;
            base.InitActive();
        }

        public override void SetupScreen()
        {
            base.SetupScreen();

            _staticSpriteContainer.Begin();
            _staticSpriteContainer.Add(_owner.EffectDictionary["background"], new Vector2(12.8f, 7.2f), Vector2.Zero, 3.14159f, 0.0f);
            _staticSpriteContainer.End();
        }

        private SpriteInfo _leftArrowGlow;
        private SpriteInfo _rightArrowGlow;
        private SpriteInfo _leftArrowBase;
        private SpriteInfo _rightArrowBase;

        public override void Update(GameTime gametime)
        {
            base.Update(gametime);

            // Consumes the request from _ReturnFocusToMenu: the flag is cleared and the menu
            // reactivated one Update after the button press that ended editing.
            if (_menuRefocusNextTick)
            {
                _menuRefocusNextTick = false;
                _menu.IsMenuActive = true;
            }
        }

        public override void HandleInput(object caller, HandleInputEventArgs e)
        {
            // Time accumulates on every input call whatever the state; only a stick step resets
            // it.
            _timeSinceLastScroll += (int)e.GameTime.ElapsedGameTime.TotalMilliseconds;

            PlayerIndex player = (PlayerIndex)BeamMachineGame.Instance.ActiveController;

            // Stick position is read directly from the active controller's current pad state.
            GamePadState gamepadState = BeamMachineGame.Instance.InputManager.CurrentGamePadStates[BeamMachineGame.Instance.ActiveController];

            // B has two meanings. While a value is being edited it cancels the edit and restores
            // the stored value; with the menu focused it leaves the screen.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B, player, out player))
            {
                if (_state != OptionState.None)
                {
                    _ReturnFocusToMenu(false);
                }
                else
                {
                    BackOut();
                }
            }

            // A commits only while a value is being edited and the menu is off. With the menu
            // focused this check does nothing, and selection goes through the entries' Selected
            // events.
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, player, out player))
            {
                if (_state != OptionState.None && !_menu.IsMenuActive)
                {
                    _ReturnFocusToMenu(true);
                }
            }

            // The stick must pass 0.67 in either direction before it counts, so slight tilts do
            // not step values.
            const float DEADZONE = 0.67f;

            // Pushing right steps a value up. Each case checks its upper bound, then steps,
            // refreshes the label and arrows and plays a tick. At the bound nothing changes and no
            // sound plays, but the 200 ms timer has still been reset; the same happens when _state
            // is None.
            if (gamepadState.ThumbSticks.Left.X > DEADZONE && _timeSinceLastScroll > 200)
            {
                _timeSinceLastScroll = 0;
                switch (_state)
                {
                    case OptionState.ModifyingDifficulty:
                        // Stops at Expert; the step relies on the difficulty values being
                        // consecutive from Easy.
                        if (_settings.Difficulty < Settings.DifficultyEnum.Expert)
                        {
                            _settings.Difficulty = _settings.Difficulty + 1;
                            _difficultyInfo.Text = _settings.Difficulty.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingMusicVolume:
                        // Volumes move by 10 within 0 to 100 provided they start on a multiple of
                        // 10; for example 90 steps to 100 and then stops.
                        if (_settings.MusicVolume < 100)
                        {
                            _settings.MusicVolume += 10;
                            _musicVolumeInfo.Text = _settings.MusicVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingEffectsVolume:
                        if (_settings.EffectsVolume<100)
                        {
                            _settings.EffectsVolume += 10;
                            _effectsVolumeInfo.Text = _settings.EffectsVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingDrLis:
                        if (_settings.DrLisVolume < 100)
                        {
                            _settings.DrLisVolume += 10;
                            _drLisVolumeInfo.Text = _settings.DrLisVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                }
            }

            // Pushing left mirrors the right-hand branch, stepping down and stopping at Easy or 0.
            if (gamepadState.ThumbSticks.Left.X < -DEADZONE && _timeSinceLastScroll > 200)
            {
                _timeSinceLastScroll = 0;
                switch (_state)
                {
                    case OptionState.ModifyingDifficulty:
                        if (_settings.Difficulty > Settings.DifficultyEnum.Easy)
                        {
                            _settings.Difficulty = _settings.Difficulty - 1;
                            _difficultyInfo.Text = _settings.Difficulty.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingMusicVolume:
                        if (_settings.MusicVolume > 0)
                        {
                            _settings.MusicVolume -= 10;
                            _musicVolumeInfo.Text = _settings.MusicVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingEffectsVolume:
                        if (_settings.EffectsVolume>0)
                        {
                            _settings.EffectsVolume -= 10;
                            _effectsVolumeInfo.Text = _settings.EffectsVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                    case OptionState.ModifyingDrLis:
                        if (_settings.DrLisVolume > 0)
                        {
                            _settings.DrLisVolume -= 10;
                            _drLisVolumeInfo.Text = _settings.DrLisVolume.ToString();
                            _UpdateArrows();
                            SoundManager.Instance.PlaySound("frontEndSG", "tick");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Copies every working value into the game's settings and marks them for saving; the
        /// caller then applies them.
        /// </summary>
        private void _UpdateSettings()
        {
            BeamMachineGame.Instance.Settings.Difficulty = _settings.Difficulty;
            BeamMachineGame.Instance.Settings.MusicVolume = _settings.MusicVolume;
            BeamMachineGame.Instance.Settings.EffectsVolume = _settings.EffectsVolume;
            BeamMachineGame.Instance.Settings.DrLisVolume = _settings.DrLisVolume;

            _needsToSave = true;
        }

        /// <summary>
        /// Overwrites the working copy with the game's values. It is used at construction and to
        /// throw away an edit when B is pressed.
        /// </summary>
        private void _CopySettings()
        {
            _settings.Difficulty = BeamMachineGame.Instance.Settings.Difficulty;
            _settings.MusicVolume = BeamMachineGame.Instance.Settings.MusicVolume;
            _settings.EffectsVolume = BeamMachineGame.Instance.Settings.EffectsVolume;
            _settings.DrLisVolume = BeamMachineGame.Instance.Settings.DrLisVolume;
        }


        /// <summary>
        /// Ends editing for both A (updateSettings true) and B (false). It clears _state, turns
        /// every label white and hides all arrows, then either commits and applies the working copy
        /// or reloads it from the game's settings. Finally all four labels are rewritten from
        /// _settings, so after a cancel a music volume stepped from 50 to 70 shows 50 again.
        /// </summary>
        private void _ReturnFocusToMenu(bool updateSettings)
        {
            _state = OptionState.None;
            // Reactivation waits for Update, which keeps the menu off for the rest of this input
            // pass.
            _menuRefocusNextTick = true;

            _difficultyInfo.Color = Color.White;
            _musicVolumeInfo.Color = Color.White;
            _effectsVolumeInfo.Color = Color.White;
            _drLisVolumeInfo.Color = Color.White;

            // _SetupArrows only ever turns glows on, so hiding them here means the next edit
            // starts with every glow hidden.
            _HideArrows();

            if (updateSettings)
            {
                _UpdateSettings();
                // ApplySettings runs only on commit, so the game acts on new values once A is
                // pressed, not while the stick is moving.
                BeamMachineGame.Instance.Settings.ApplySettings();
            }
            else
            {
                _CopySettings();
            }

            _difficultyInfo.Text = _settings.Difficulty.ToString();
            _musicVolumeInfo.Text = _settings.MusicVolume.ToString();
            _effectsVolumeInfo.Text = _settings.EffectsVolume.ToString();
            _drLisVolumeInfo.Text = _settings.DrLisVolume.ToString();
        }

        private void _HideArrows()
        {
            _leftArrowBase.Visible = false;
            _leftArrowGlow.Visible = false;

            _rightArrowBase.Visible = false;
            _rightArrowGlow.Visible = false;
        }


        /// <summary>
        /// Adds the entries top to bottom in the order shown, each bound to its Selected handler.
        /// The storage entry is added only when the active controller is signed in and the game is
        /// not in trial mode; otherwise Credits moves up one place.
        /// </summary>
        protected void _CreateMenu()
        {
            MenuEntry difficulty = new MenuEntry("");
            difficulty.Text = "Difficulty";
            difficulty.MenuOwner = this;
            difficulty.FontType = Fonts.FontTypes.MainMenu;
            difficulty.Selected += _Difficulty;
            _menu.MenuEntries.Add(difficulty);

            MenuEntry musicVolume = new MenuEntry("");
            musicVolume.Text = "Music Volume";
            musicVolume.MenuOwner = this;
            musicVolume.FontType = Fonts.FontTypes.MainMenu;
            musicVolume.Selected += _MusicVolume;
            _menu.MenuEntries.Add(musicVolume);

            MenuEntry effectsVolume = new MenuEntry("");
            effectsVolume.Text = "Effects Volume";
            effectsVolume.MenuOwner = this;
            effectsVolume.FontType = Fonts.FontTypes.MainMenu;
            effectsVolume.Selected += _EffectsVolume;
            _menu.MenuEntries.Add(effectsVolume);

            MenuEntry drLisVolume = new MenuEntry("");
            drLisVolume.Text = "Dr Li's Voice Volume";
            drLisVolume.MenuOwner = this;
            drLisVolume.FontType = Fonts.FontTypes.MainMenu;
            drLisVolume.Selected += _DrLisVolume;
            _menu.MenuEntries.Add(drLisVolume);

            if (BeamMachineGame.Instance.ActiveControllerSignedIn && !Guide.IsTrialMode)
            {
                MenuEntry changeStorageEntry = new MenuEntry("");
                changeStorageEntry.Text = "Change Storage Device";
                changeStorageEntry.MenuOwner = this;
                changeStorageEntry.FontType = Fonts.FontTypes.MainMenu;
                changeStorageEntry.Selected += _ChangeStoragePrompt;
                _menu.MenuEntries.Add(changeStorageEntry);
            }

            MenuEntry creditsEntry = new MenuEntry("");
            creditsEntry.Text = "Credits";
            creditsEntry.MenuOwner = this;
            creditsEntry.FontType = Fonts.FontTypes.MainMenu;
            creditsEntry.Selected += _Credits;
            _menu.MenuEntries.Add(creditsEntry);

            _menu.Initialize(false, 0);

            _CreateScreenName();
        }





        /// <summary>
        /// Labels and arrows are created before base setup. HandleInput, the selection handlers and
        /// _ReturnFocusToMenu all use these fields without null checks.
        /// </summary>
        protected override void _InitScreenObjects()
        {
            _InitDifficultyText();
            _InitMusicVolumeText();
            _InitEffectsVolumeText();
            _InitDrLisVolumeText();
            _CreateArrows();


            base._InitScreenObjects();
        }

        /// <summary>
        /// Creates a base sprite and a glow sprite for each side; the left ones are the same images
        /// flipped horizontally. All four start hidden, and _SetupArrows replaces these positions
        /// before they are shown.
        /// </summary>
        private void _CreateArrows()
        {
            _rightArrowBase = new SpriteInfo();
            _rightArrowBase.SpriteName = "arrowBase";
            _rightArrowBase.Position = new Vector2(720, 380);
            _rightArrowBase.Depth = 0.1f;
            _rightArrowBase.Visible = false;

            _leftArrowBase = new SpriteInfo();
            _leftArrowBase.SpriteName = "arrowBase";
            _leftArrowBase.SpriteEffect = SpriteEffects.FlipHorizontally;
            _leftArrowBase.Position = new Vector2(560, 380);
            _leftArrowBase.Depth = 0.1f;
            _leftArrowBase.Visible = false;

            _dynamicSpriteInfo.Add("rightArrowBase", _rightArrowBase);
            _dynamicSpriteInfo.Add("leftArrowBase", _leftArrowBase);


            _rightArrowGlow = new SpriteInfo();
            _rightArrowGlow.SpriteName = "arrowGlow";
            _rightArrowGlow.Position = new Vector2(720, 380);
            _rightArrowGlow.Visible = false;

            _leftArrowGlow = new SpriteInfo();
            _leftArrowGlow.SpriteName = "arrowGlow";
            _leftArrowGlow.SpriteEffect = SpriteEffects.FlipHorizontally;
            _leftArrowGlow.Position = new Vector2(560, 380);
            _leftArrowGlow.Visible = false;

            _dynamicSpriteInfo.Add("rightArrowGlow", _rightArrowGlow);
            _dynamicSpriteInfo.Add("leftArrowGlow", _leftArrowGlow);
        }

        /// <summary>
        /// Places each arrow pair 100 units either side of the edited label at x 640, on that
        /// label's row, and lights a glow only where a step is possible. For example, at music
        /// volume 100 the right glow stays off and the left one lights. Both base arrows are shown
        /// in every state.
        /// </summary>
        private void _SetupArrows()//Configures the arrows to match the current selection
        {
            switch (_state)
            {
                case OptionState.ModifyingDifficulty:
                    _leftArrowBase.Position = new Vector2(540, 230);
                    _leftArrowGlow.Position = new Vector2(540, 230);
                    if (_settings.Difficulty > Settings.DifficultyEnum.Easy)
                        _leftArrowGlow.Visible = true;
                    _rightArrowBase.Position = new Vector2(740, 230);
                    _rightArrowGlow.Position = new Vector2(740, 230);
                    if (_settings.Difficulty < Settings.DifficultyEnum.Expert)
                        _rightArrowGlow.Visible = true;
                    break;
                case OptionState.ModifyingEffectsVolume:
                    _leftArrowBase.Position = new Vector2(540, 370);
                    _leftArrowGlow.Position = new Vector2(540, 370);
                    if (_settings.EffectsVolume > 0)
                        _leftArrowGlow.Visible = true;
                    _rightArrowBase.Position = new Vector2(740, 370);
                    _rightArrowGlow.Position = new Vector2(740, 370);
                    if (_settings.EffectsVolume < 100)
                        _rightArrowGlow.Visible = true;
                    break;
                case OptionState.ModifyingMusicVolume:
                    _leftArrowBase.Position = new Vector2(540, 300);
                    _leftArrowGlow.Position = new Vector2(540, 300);
                    if (_settings.MusicVolume > 0)
                        _leftArrowGlow.Visible = true;
                    _rightArrowBase.Position = new Vector2(740, 300);
                    _rightArrowGlow.Position = new Vector2(740, 300);
                    if (_settings.MusicVolume < 100)
                        _rightArrowGlow.Visible = true;
                    break;
                case OptionState.ModifyingDrLis:
                    _leftArrowBase.Position = new Vector2(540, 440);
                    _leftArrowGlow.Position = new Vector2(540, 440);
                    if (_settings.DrLisVolume > 0)
                        _leftArrowGlow.Visible = true;
                    _rightArrowBase.Position = new Vector2(740, 440);
                    _rightArrowGlow.Position = new Vector2(740, 440);
                    if (_settings.DrLisVolume < 100)
                        _rightArrowGlow.Visible = true;
                    break;
            }
            
            _leftArrowBase.Visible = true;
            _rightArrowBase.Visible = true;
        }

        /// <summary>
        /// Runs after each step. Unlike _SetupArrows it turns each glow both on and off, so
        /// reaching a bound dims that side; stepping difficulty up to Expert turns the right glow
        /// off.
        /// </summary>
        private void _UpdateArrows()
        {
            switch (_state)
            {
                case OptionState.ModifyingDifficulty:
                    if (_settings.Difficulty > Settings.DifficultyEnum.Easy)
                        _leftArrowGlow.Visible = true;
                    else
                        _leftArrowGlow.Visible = false;
                    if (_settings.Difficulty < Settings.DifficultyEnum.Expert)
                        _rightArrowGlow.Visible = true;
                    else
                        _rightArrowGlow.Visible = false;
                    break;
                case OptionState.ModifyingEffectsVolume:
                    if (_settings.EffectsVolume > 0)
                        _leftArrowGlow.Visible = true;
                    else
                        _leftArrowGlow.Visible = false;
                    if (_settings.EffectsVolume < 100)
                        _rightArrowGlow.Visible = true;
                    else
                        _rightArrowGlow.Visible = false;
                    break;
                case OptionState.ModifyingMusicVolume:
                    if (_settings.MusicVolume > 0)
                        _leftArrowGlow.Visible = true;
                    else
                        _leftArrowGlow.Visible = false;
                    if (_settings.MusicVolume < 100)
                        _rightArrowGlow.Visible = true;
                    else
                        _rightArrowGlow.Visible = false;
                    break;
                case OptionState.ModifyingDrLis:
                    if (_settings.DrLisVolume > 0)
                        _leftArrowGlow.Visible = true;
                    else
                        _leftArrowGlow.Visible = false;
                    if (_settings.DrLisVolume < 100)
                        _rightArrowGlow.Visible = true;
                    else
                        _rightArrowGlow.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// The label text is taken from the game's settings, which match _settings until an edit
        /// begins, because the constructor copied them.
        /// </summary>
        private void _InitDifficultyText()
        {
            _difficultyInfo = new TextInfo();

            _difficultyInfo.Text = BeamMachineGame.Instance.Settings.Difficulty.ToString();
            _difficultyInfo.Size = Vector2.One * 0.8f;
            _difficultyInfo.Position = new Vector2(640, 230);
            _difficultyInfo.Alignment = Fonts.TextAlignment.Center;

            _textInfo.Add("difficultyText", _difficultyInfo);
        }

        private void _InitMusicVolumeText()
        {
            _musicVolumeInfo = new TextInfo();

            _musicVolumeInfo.Text = BeamMachineGame.Instance.Settings.MusicVolume.ToString();
            _musicVolumeInfo.Position = new Vector2(640, 300);
            _musicVolumeInfo.Size = Vector2.One * 0.8f;
            _musicVolumeInfo.Alignment = Fonts.TextAlignment.Center;

            _textInfo.Add("musicText", _musicVolumeInfo);
        }

        private void _InitEffectsVolumeText()
        {
            _effectsVolumeInfo = new TextInfo();

            _effectsVolumeInfo.Text = BeamMachineGame.Instance.Settings.EffectsVolume.ToString();
            _effectsVolumeInfo.Size = Vector2.One * 0.8f;
            _effectsVolumeInfo.Position = new Vector2(640, 370);
            _effectsVolumeInfo.Alignment = Fonts.TextAlignment.Center;

            _textInfo.Add("effectsText", _effectsVolumeInfo);
        }

        private void _InitDrLisVolumeText()
        {
            _drLisVolumeInfo = new TextInfo();

            _drLisVolumeInfo.Text = BeamMachineGame.Instance.Settings.DrLisVolume.ToString();
            _drLisVolumeInfo.Position = new Vector2(640, 440);
            _drLisVolumeInfo.Size = Vector2.One * 0.8f;
            _drLisVolumeInfo.Alignment = Fonts.TextAlignment.Center;

            _textInfo.Add("drLisTextText", _drLisVolumeInfo);
        }

        #region MenuSelections and UI Callbacks

        /// <summary>
        /// Each option handler sets _state before calling _SetupArrows, which switches on it.
        /// Turning the menu off hands stick and A/B input to HandleInput's editing branches.
        /// </summary>
        private void _Difficulty(object o, EventArgs e)
        {
            _state = OptionState.ModifyingDifficulty;
            _SetupArrows();
            _difficultyInfo.Color = Color.Purple;
            _menu.IsMenuActive = false;
        }

        private void _MusicVolume(object o, EventArgs e)
        {
            _state = OptionState.ModifyingMusicVolume;
            _SetupArrows();
            _musicVolumeInfo.Color = Color.Purple;
            _menu.IsMenuActive = false;
        }

        private void _EffectsVolume(object o, EventArgs e)
        {
            _state = OptionState.ModifyingEffectsVolume;
            _SetupArrows();
            _effectsVolumeInfo.Color = Color.Purple;
            _menu.IsMenuActive = false;
        }

        private void _DrLisVolume(object o, EventArgs e)
        {
            _state = OptionState.ModifyingDrLis;
            _SetupArrows();
            _drLisVolumeInfo.Color = Color.Purple;
            _menu.IsMenuActive = false;
        }

        private void _Credits(object o, EventArgs e)
        {
            _owner.ScreenManager.SetNextScreen(new Credits());
        }

        /// <summary>
        /// Runs when the warning prompt is confirmed: it starts storage selection again unless in
        /// trial mode, then makes this screen the next one.
        /// </summary>
        private void _ChangeStorageDevice(object o, EventArgs e)
        {
            if (!Guide.IsTrialMode)
            {
                BeamMachineGame.Instance.InitializeStorage();
            }

            _owner.ScreenManager.SetNextScreen(this);
        }

        /// <summary>
        /// The storage entry does not change device directly; it opens a warning Prompt for the
        /// active controller, with _ChangeStorageDevice as its handler.
        /// </summary>
        private void _ChangeStoragePrompt(object o, EventArgs e)
        {
            string body = "This game contains an autosave feature.  Selecting a new storage device may cause previously saved game progress on that storage device to be overwritten. \n\nContinue with the new storage selection?";
            const string title = "Warning";

            Prompt storagePrompt = new Prompt(title, body, _ChangeStorageDevice, null, new List<int> { BeamMachineGame.Instance.ActiveController }, this, true);
            _owner.ScreenManager.SetNextScreen(storagePrompt);
        }

        #endregion

        #region Screen Transition Methods
        /// <summary>
        /// Writes settings to storage only if an edit was committed during this visit, then returns
        /// to a new main menu for the active controller.
        /// </summary>
        public override void BackOut()
        {
            if (_needsToSave)
            {
                BeamMachineGame.Instance.Settings.SaveSettings();
            }
            _owner.ScreenManager.SetNextScreen(new MainMenu(BeamMachineGame.Instance.ActiveController));
        }
        #endregion
    }
}
