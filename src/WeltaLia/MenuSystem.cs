/*
 * Keeps a list of menu entries for a screen, moves a highlight through them from gamepad and
 * keyboard input, and selects the highlighted entry when A is newly pressed. Scrolling wraps
 * around, skips entries that cannot be highlighted, and is throttled by separate up and down
 * timers. A highlight change recolours the two entries involved, plays a sound and raises
 * OnScroll. Callers fill MenuEntries and then call Initialize, which registers each entry's text
 * with the owning screen; CleanupMenu undoes that before a rebuild. Scrolling and selecting act
 * only while the menu is active and the owner screen is Active.
 */
namespace WeltaLia
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public class MenuSystem
    {
        #region Declarations

        /// <summary>
        /// Seconds that must pass between two scrolls in the same direction. The up and down timers
        /// are separate, so reversing direction is not held back by a recent scroll the other way.
        /// </summary>
        protected const float MIN_TIME_BEFORE_SCROLL = 0.2f;

        protected int _highlightedEntry;
        protected float _timeSinceLastScrollDown;
        protected float _timeSinceLastScrollUp;
        /// <summary>
        /// Holds the caller's list by reference, not a copy.
        /// </summary>
        protected List<int> _controllers;
        protected int _defaultHighlightedEntry;
        protected MenuEntryLayout _layout;
        protected Vector2 _firstEntryPosition;
        protected bool _isMenuActive;
        protected Screen _owner;

        protected List<MenuEntry> _menuEntries = new List<MenuEntry>();
        protected int _spacing = 20;
        protected float _scale = 1f;
        protected bool _useAlphaTransitionForMenuEntries = true;
        #endregion

        public enum MenuEntryLayout
        {
            Vertical,
            Horizontal,
            Radial
        }

        #region Events
        /// <summary>
        /// A public delegate field rather than an event; it is invoked with the MenuSystem as
        /// sender and null EventArgs.
        /// </summary>
        public EventHandler<EventArgs> OnScroll;
        #endregion

        #region Constructors

        public MenuSystem(Screen screen, List<int> controlIndexes)
        {
            this._owner = screen;
            this._controllers = controlIndexes;
        }
        #endregion
        private Fonts.TextAlignment _alignment = Fonts.TextAlignment.Right;
        protected List<Buttons> _buttonsDownLastTick = new List<Buttons>();

        #region Properties

        public IList<MenuEntry> MenuEntries
        {
            get { return this._menuEntries; }
        }

        /// <summary>
        /// Returns null when the highlighted index lies outside the entry list, for example after
        /// CleanupMenu has emptied it.
        /// </summary>
        protected MenuEntry SelectedMenuEntry
        {
            get
            {
                if ((this._highlightedEntry < 0) || (this._highlightedEntry >= this._menuEntries.Count))
                {
                    return null;
                }

                return this._menuEntries[this._highlightedEntry];
            }
        }

        public bool IsMenuActive
        {
            get { return this._isMenuActive; }
            set { this._isMenuActive = value; }
        }

        public Fonts.TextAlignment Alignment
        {
            get { return this._alignment; }
            set { this._alignment = value; }
        }

        /// <summary>
        /// Gets or sets the default entry
        /// </summary>
        public int DefaultEntry
        {
            get { return this._defaultHighlightedEntry; }
            set { this._defaultHighlightedEntry = value; }
        }

        /// <summary>
        /// Gets or sets the highlighted entry.
        /// </summary>
        /// <value>The highlighted entry.</value>
        public int HighlightedEntry
        {
            get
            {
                return this._highlightedEntry;
            }
            set
            {
                this._highlightedEntry = value;
            }
        }

        public Vector2 FirstEntryPosition
        {
            get { return this._firstEntryPosition; }
            set { this._firstEntryPosition = value; }
        }

        public MenuEntryLayout Layout
        {
            get { return this._layout; }
            set { this._layout = value; }
        }

        /// <summary>
        /// Gets or sets the entry spacing.
        /// </summary>
        /// <value>The entry spacing.</value>
        public int EntrySpacing
        {
            get
            { return this._spacing; }
            set
            { this._spacing = value; }
        }

        /// <summary>
        /// Gets or sets the entry scale.
        /// </summary>
        /// <value>The entry scale.</value>
        public float EntryScale
        {
            get
            { return this._scale; }
            set
            { this._scale = value; }
        }

        public bool UseAlphaTransitioningForMenuEntries
        {
            get
            { return this._useAlphaTransitionForMenuEntries; }
            set
            { this._useAlphaTransitionForMenuEntries = value; }
        }
        #endregion

        #region Mehtods
        /// <summary>
        /// Each call adds the elapsed time to both scroll timers in seconds; for example, a 16.67
        /// ms frame adds 0.01667. A held direction therefore repeats once just over 0.2 seconds
        /// have built up.
        /// </summary>
        public void HandleInput(object caller, HandleInputEventArgs e)
        {
            float elapsedMilliseconds = (float)e.GameTime.ElapsedGameTime.TotalMilliseconds;
            this._timeSinceLastScrollDown += elapsedMilliseconds / 1000.0f;
            this._timeSinceLastScrollUp += elapsedMilliseconds / 1000.0f;
            for (int i = 0; i < this._controllers.Count; i++)
            {
                // Only indices from 0 to MAX_CONTROLLERS - 1 are read, so a slot such as -1 is
                // skipped.
                if (this._controllers[i] >= 0 && this._controllers[i] < BeamMachine.GameManager.MAX_CONTROLLERS)
                {
                    GamePadState tempState = GamePad.GetState((PlayerIndex)this._controllers[i]);

                    // D-pad and stick can both fire in one call, and so can several controllers.
                    // The first scroll resets its timer to 0, so later ones fail the time check,
                    // and the highlight moves at most one step per direction per call.
                    if (tempState.IsButtonDown(Buttons.DPadUp))
                    {
                        this._ScrollUp();
                    }

                    if (tempState.IsButtonDown(Buttons.DPadDown))
                    {
                        this._ScrollDown();
                    }

                    // The stick counts only when pushed past 0.67 up or down.
                    if (tempState.ThumbSticks.Left.Y > 0.67f)
                    {
                        this._ScrollUp();
                    }

                    if (tempState.ThumbSticks.Left.Y < -0.67f)
                    {
                        this._ScrollDown();
                    }

                    PlayerIndex tempIndex = (PlayerIndex)this._controllers[i];
                    // A selects only on a new press, unlike scrolling, which repeats while held.
                    if (BeamMachine.BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, tempIndex, out tempIndex))
                    {
                        this._SelectEntry();
                    }
                }
            }

            // The keyboard is read whatever controllers are assigned. Like the gamepad A button,
            // the A key selects only when newly pressed.
            KeyboardState tempKeyboardState = Keyboard.GetState();
            if (tempKeyboardState.IsKeyDown(Keys.Down))
            {
                this._ScrollDown();
            }

            tempKeyboardState = Keyboard.GetState();
            if (tempKeyboardState.IsKeyDown(Keys.Up))
            {
                this._ScrollUp();
            }

            PlayerIndex keyboardIndex;
            if (BeamMachine.BeamMachineGame.Instance.InputManager.IsNewKeyPress(Keys.A, null, out keyboardIndex))
            {
                this._SelectEntry();
            }
        }

        /// <summary>
        /// Entries must already be added, and defaultEntry must index an entry whose TextInfo is
        /// not null; an empty list or an index outside the list makes the indexer throw
        /// ArgumentOutOfRangeException. Each entry's text is registered with the owner as
        /// "menuEntry" plus its index, for example menuEntry0, which are the keys CleanupMenu
        /// removes. allowControl becomes IsMenuActive.
        /// </summary>
        public void Initialize(bool allowControl, int defaultEntry)
        {
            for (int i = 0; i < this.MenuEntries.Count; i++)
            {
                this.MenuEntries[i].Initialize();
                if (this.MenuEntries[i].TextInfo != null)
                    this._owner.TextInfoDictionary.Add("menuEntry" + i, this.MenuEntries[i].TextInfo);
            }

            this._isMenuActive = allowControl;

            this.DefaultEntry = defaultEntry;
            this.HighlightedEntry = this.DefaultEntry;
            this.MenuEntries[this.DefaultEntry].TextInfo.Color = Fonts.MenuSelectedColor;

            this.SetEntryPositions();
        }

        /// <summary>
        /// Removes keys by index up to the current count, so it must run before the entry list
        /// changes size; it then empties the list, ready for the next Initialize.
        /// </summary>
        public void CleanupMenu()
        {
            for (int i = 0; i < this.MenuEntries.Count; i++)
            {
                this._owner.TextInfoDictionary.Remove("menuEntry" + i);
            }

            this.MenuEntries.Clear();
        }

        /// <summary>
        /// Only the exact values 1 and -1 scroll; anything else, such as 0.5, does nothing.
        /// </summary>
        protected void _Scroll(float val)
        {
            if (val == 1.0f)
            {
                this._ScrollUp();
            }

            if (val == -1.0f)
            {
                this._ScrollDown();
            }
        }

        protected void _ScrollUp()
        {
            // Disallowed entries are skipped with wraparound; if no entry can be highlighted, the
            // loop stops back at the old entry.
            if ((this._timeSinceLastScrollUp > MenuSystem.MIN_TIME_BEFORE_SCROLL) &&
                this._owner.CurrentState == Screen.ScreenState.Active &&
                this._isMenuActive &&
                this._menuEntries.Count != 0)
            {
                // Example with two entries and entry 0 highlighted: the loop steps to 1. If 1
                // cannot be highlighted, it steps back to 0, which equals oldEntry, so the loop
                // ends and _ChangeHighlightedEntry sees no change. The timer is still reset.
                int oldEntry = this._highlightedEntry;
                do
                {
                    this._highlightedEntry--;
                    if (this._highlightedEntry < 0)
                    {
                        this._highlightedEntry = this._menuEntries.Count - 1;
                    }
                }
                while (!this.MenuEntries[this._highlightedEntry].CanHighlight && this._highlightedEntry != oldEntry);

                this._ChangeHighlightedEntry(oldEntry);

                this._timeSinceLastScrollUp = 0.0f;
            }
        }

        /// <summary>
        /// Mirrors _ScrollUp, moving forward and wrapping from the last index to 0.
        /// </summary>
        protected void _ScrollDown()
        {
            if ((this._timeSinceLastScrollDown > MenuSystem.MIN_TIME_BEFORE_SCROLL) &&
                this._owner.CurrentState == Screen.ScreenState.Active &&
                this._isMenuActive &&
                this._menuEntries.Count != 0)
            {
                int oldEntry = this._highlightedEntry;
                do
                {
                    this._highlightedEntry++;
                    if (this._highlightedEntry >= this._menuEntries.Count)
                    {
                        this._highlightedEntry = 0;
                    }
                }
                while (!this.MenuEntries[this._highlightedEntry].CanHighlight && this._highlightedEntry != oldEntry);

                this._ChangeHighlightedEntry(oldEntry);

                this._timeSinceLastScrollDown = 0.0f;
            }
        }

        /// <summary>
        /// Does nothing when the index did not move, so a scroll that lands back on the old entry
        /// plays no sound and raises no OnScroll. Otherwise it recolours the new and old entries,
        /// plays the menuScroll sound and raises OnScroll.
        /// </summary>
        protected void _ChangeHighlightedEntry(int old)
        {
            if (old != this._highlightedEntry)
            {
                if (this.MenuEntries[this._highlightedEntry].TextInfo != null)
                {
                    this.MenuEntries[this._highlightedEntry].TextInfo.Color = Fonts.MenuSelectedColor;
                }

                if (this.MenuEntries[old].TextInfo != null)
                {
                    this.MenuEntries[old].TextInfo.Color = Fonts.UnhighlightedColor;
                }
                BeamMachine.SoundManager.Instance.PlaySound("globalSG", "menuScroll");

                if (this.OnScroll != null)
                {
                    this.OnScroll(this, null);
                }
            }
        }

        /// <summary>
        /// Only Vertical and Horizontal place entries; Radial leaves positions as they are.
        /// Vertical is the default layout because it is the enum's first value.
        /// </summary>
        public void SetEntryPositions()
        {
            switch (this._layout)
            {
                case MenuEntryLayout.Vertical:
                    {
                        float currentYPosition = this._firstEntryPosition.Y;
                        for (int i = 0; i < this.MenuEntries.Count; i++)
                        {
                            MenuEntry tempEntry = this.MenuEntries[i];
                            Console.WriteLine(tempEntry.Text);
                            // An entry with empty text has no TextInfo; it only takes up spacing.
                            if (tempEntry.TextInfo != null)
                                tempEntry.TextInfo.Position = new Vector2(this._firstEntryPosition.X, currentYPosition);
                            // Each step down adds the measured text height plus _spacing. With the
                            // first entry at y 400, text 40 high and spacing 20, the second entry
                            // sits at y 460. Vertical layout measures without _scale.
                            currentYPosition += Fonts.MeasureString(tempEntry.FontType, tempEntry.Text).Y + this._spacing;
                        }
                    }
                    break;
                case MenuEntryLayout.Horizontal:
                    {
                        float currentXPosition = this._firstEntryPosition.X;
                        for (int i = 0; i < this.MenuEntries.Count; i++)
                        {
                            MenuEntry tempEntry = this.MenuEntries[i];
                            if (tempEntry.TextInfo != null)
                                tempEntry.TextInfo.Position = new Vector2(currentXPosition, this._firstEntryPosition.Y);
                            // Each entry goes right of the previous one by its text width at the
                            // entry scale plus the spacing.
                            currentXPosition += Fonts.MeasureString(tempEntry.FontType, tempEntry.Text, Vector2.One * this._scale).X + this._spacing;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected void _SelectEntry()
        {
            if (this._owner.CurrentState == Screen.ScreenState.Active && this._isMenuActive && this._menuEntries.Count != 0)
            {
                this._OnSelectEntry(this._highlightedEntry);
            }
        }

        /// <summary>
        /// The base version acts on the entry at _highlightedEntry and repeats the non-empty and
        /// active checks.
        /// </summary>
        protected virtual void _OnSelectEntry(int entryIndex)
        {
            if (this._menuEntries.Count != 0 &&
                this._isMenuActive)
            {
                this._menuEntries[this._highlightedEntry].OnSelectEntry();
            }
        }

        protected virtual void _OnCancel()
        {
        }

        /// <summary>
        /// Matches the EventHandler signature so it can be subscribed to an event, and forwards to
        /// the overridable _OnCancel.
        /// </summary>
        protected void _OnCancel(object sender, EventArgs e)
        {
            this._OnCancel();
        }

        /// <summary>
        /// Clears the entries without removing their menuEntry keys from the owner, unlike
        /// CleanupMenu.
        /// </summary>
        private void _DeleteMenu()
        {
            this.MenuEntries.Clear();
        }
        #endregion
    }
}
