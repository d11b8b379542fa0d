/*
 * Exercises the screen framework on the running game shared through GameFixture: transition timing
 * on a bare screen, the screen manager's stack with popups and replacements, menu scrolling and
 * selection, sprite resubmission, the loading screen of a first screen group, and text breaking.
 * Game state is changed through _game.Do and read back through _game.Get rather than touched
 * directly from the test thread. Tests that change screens put a main menu back in a finally
 * block, so the next test in the "game" collection starts from it with the first entry
 * highlighted.
 */
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Effects;
using WeltaLia;

namespace BeamMachine.Tests;

/// <summary>A screen with nothing of its own, to drive the screen manager and hold a leaderboard.</summary>
internal sealed class Bare : Screen
{
    /// <summary>
    /// With the default of 0 no transition-on time is given; a test passes milliseconds to see the
    /// transition advance step by step.
    /// </summary>
    public Bare(bool isPopup, int transitionOnMs = 0) : base(isPopup)
    {
        TransitionOnTime = TimeSpan.FromMilliseconds(transitionOnMs);
    }
}

/// <summary>The screen framework's rules: transitions, the screen stack, menus and text breaking.</summary>
[Collection("game")]
public class FrameworkRulesTests
{
    private readonly GameFixture _game;

    public FrameworkRulesTests(GameFixture game)
    {
        _game = game;
    }

    /// <summary>
    /// Read anew on each use, so it follows whichever screen group is current at the time.
    /// </summary>
    private ScreenManager Manager => _game.Get(() => _game.Game.SceneInterfaceController.CurrentInterface.ScreenManager);

    [Fact]
    public void TransitionsAdvanceByTheFrameShareOfTheirTimeAndFinishClampedAtTheEnds()
    {
        var screen = new Bare(false, 500);
        var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(200));
        // With 500 ms to transition on and 200 ms frames, each step moves the position by 200 /
        // 500 = 0.4: from 1 to 0.6, then to 0.2, then past 0, where it is clamped and the call
        // returns false to say the transition is over.
        Assert.True(screen.UpdateTransitionPosition(frame));
        Assert.Equal(0.6f, screen.TransitionPosition, 5);
        Assert.True(screen.UpdateTransitionPosition(frame));
        Assert.False(screen.UpdateTransitionPosition(frame));
        // Fully on means position 0 and full alpha.
        Assert.Equal((0f, (byte)255), (screen.TransitionPosition, screen.TransitionAlpha));
        // A transition off with no time set ends on its first step.
        screen.InitTransitionOff();
        Assert.False(screen.UpdateTransitionPosition(frame));
        Assert.Equal(1f, screen.TransitionPosition);
    }

    [Fact]
    public void APopupStacksOverTheScreenWhichTakesNoInputUntilItIsOnTopAgain()
    {
        ScreenManager manager = Manager;
        MainMenu menu = _game.WaitFor<MainMenu>();
        var popup = new Bare(true);
        // A popup is pushed rather than swapped in, so the stack holds two screens at once and the
        // menu is marked BehindPopup.
        _game.Do(() => manager.SetNextScreen(popup));
        Assert.Equal((2, Screen.ScreenState.BehindPopup), _game.Get(() => (manager.ScreenStack.Count, menu.CurrentState)));
        _game.WaitFor<Bare>();
        // The Down press goes to the popup on top, so the menu's highlight stays on entry 0.
        Scroll(Keys.Down);
        Assert.Equal(0, _game.Get(() => menu.Menu.HighlightedEntry));

        // Going back to a screen on the stack drops every popup above it.
        _game.Do(() => manager.SetNextScreen(menu));
        _game.WaitFor<MainMenu>();
        Assert.Equal(new Screen[] { menu }, _game.Get(() => manager.ScreenStack.ToArray()));
        Assert.Equal(Screen.ScreenState.Inactive, popup.CurrentState);
        Scroll(Keys.Down);
        // With the popup gone, input reaches the menu again and Down moves the highlight from 0 to
        // 1.
        Assert.Equal(1, _game.Get(() => menu.Menu.HighlightedEntry));
        // Moves the highlight back to entry 0, which the following tests start from.
        Scroll(Keys.Up);
    }

    [Fact]
    public void ANewScreenReplacesTheTopAndStartsMatchingSpritesWhereTheOldScreenLeftThem()
    {
        ScreenManager manager = Manager;
        MainMenu menu = _game.WaitFor<MainMenu>();
        // Picks a sprite name used by exactly one of the menu's transitions, so the match in the
        // new screen is unambiguous.
        SpriteInfo old = _game.Get(() => menu.TransitionInfoDictionary.Values.GroupBy(t => t.SpriteInfo.SpriteName).First(n => n.Count() == 1).Single().SpriteInfo);
        var next = new Bare(false);
        next.TransitionInfoDictionary.Add("kept", new TransitionInfo { SpriteInfo = new SpriteInfo { SpriteName = old.SpriteName }, UseLastScreensFinalPos = true, ActivePosition = Vector2.One });
        // "fresh" has a name the menu does not use, so it has nothing to start from and is
        // expected at its ActivePosition of (5, 5).
        next.TransitionInfoDictionary.Add("fresh", new TransitionInfo { SpriteInfo = new SpriteInfo { SpriteName = "rulesNone" }, UseLastScreensFinalPos = true, ActivePosition = new Vector2(5, 5) });
        try
        {
            _game.Do(() => manager.SetNextScreen(next));
            _game.WaitFor<Bare>();
            // A screen that is not a popup replaces the top instead of stacking over it.
            Assert.Equal(new Screen[] { next }, _game.Get(() => manager.ScreenStack.ToArray()));
            Assert.Equal(Screen.ScreenState.Inactive, menu.CurrentState);
            TransitionInfo kept = next.TransitionInfoDictionary["kept"], fresh = next.TransitionInfoDictionary["fresh"];
            // "kept" found its namesake, so it starts, and still sits, where the menu's sprite
            // was.
            Assert.Equal((true, old.Position, old.Position), (kept.FoundInLastScreen, kept.InitialPosition, kept.SpriteInfo.Position));
            Assert.Equal((false, new Vector2(5, 5)), (fresh.FoundInLastScreen, fresh.SpriteInfo.Position));
        }
        finally
        {
            // The replaced menu is no longer on the stack, so a new MainMenu is put back.
            _game.Do(() => manager.SetNextScreen(new MainMenu(_game.Game.ActiveController)));
            _game.WaitFor<MainMenu>();
        }
    }

    [Fact]
    public void MenusWrapAtBothEndsAndSkipEntriesThatCannotBeSelected()
    {
        MainMenu menu = _game.WaitFor<MainMenu>();
        int last = _game.Get(() => menu.Menu.MenuEntries.Count - 1);
        // Up from the first entry wraps to the last one.
        Scroll(Keys.Up);
        Assert.Equal(last, Highlighted());
        // Down from the last entry wraps back to the first.
        Scroll(Keys.Down);
        Assert.Equal(0, Highlighted());

        // In the trial, Arcade Mode has no handler: it is greyed out and scrolling passes it by.
        _game.Press(Keys.A);
        SinglePlayerMenu single = _game.WaitFor<SinglePlayerMenu>();
        Assert.False(_game.Get(() => single.Menu.MenuEntries[1].CanHighlight));
        // Down from 0 skips entry 1, and no other entry is reached, so the highlight comes back to
        // 0.
        Scroll(Keys.Down);
        Assert.Equal(0, Highlighted());
        Scroll(Keys.Up);
        Assert.Equal(0, Highlighted());
        _game.Do(single.BackOut);
        _game.WaitFor<MainMenu>();
    }

    [Fact]
    public void MenusLayOutEntriesWithoutTextSelectOncePerPressAndStopWhenNothingCanBeHighlighted()
    {
        ScreenManager manager = Manager;
        MainMenu main = _game.WaitFor<MainMenu>();
        var screen = new Bare(true);
        var menu = new ScrollMenu(screen);
        screen.Menu = menu;
        int selected = 0;
        // The empty middle entry gives a menu where entries 0 and 2 are separated by one with no
        // text.
        foreach (string text in new[] { "Yes", "", "No" })
            menu.MenuEntries.Add(new MenuEntry(text) { MenuOwner = screen });
        menu.MenuEntries[0].Selected += (s, e) => selected++;
        _game.Do(() =>
        {
            // The entry without text has no TextInfo and only takes up its place.
            menu.Initialize(true, 0);
            TextInfo yes = menu.MenuEntries[0].TextInfo, no = menu.MenuEntries[2].TextInfo;
            // The offset from the first to the third entry is the measured size of both earlier
            // texts plus 40 on each axis, so the empty entry adds only its measured size.
            Vector2 past = Fonts.MeasureString(Fonts.FontTypes.MainMenu, "Yes") + Fonts.MeasureString(Fonts.FontTypes.MainMenu, "") + Vector2.One * 40;
            Assert.Equal(yes.Position.Y + past.Y, no.Position.Y);
            // Side by side, each entry starts past the text of the one before it.
            menu.Layout = MenuSystem.MenuEntryLayout.Horizontal;
            // Recomputes the positions for the horizontal layout.
            menu.SetEntryPositions();
            Assert.Equal(yes.Position.X + past.X, no.Position.X);
        });
        _game.Do(() => manager.SetNextScreen(screen));
        _game.WaitFor<Bare>();
        try
        {
            // The A key held over two frames selects once.
            _game.Press(Keys.A);
            Assert.Equal(1, selected);
            // With no entry left to highlight, scrolling either way stops where it began.
            menu.MenuEntries[0].CanHighlight = false;
            // Run on another thread with a 5 second limit, so a scroll that never stops fails the
            // test instead of hanging it.
            Assert.True(Task.Run(menu.ScrollBothWays).Wait(5000));
            Assert.Equal(0, menu.HighlightedEntry);
        }
        finally
        {
            _game.Do(() => manager.SetNextScreen(main));
            _game.WaitFor<MainMenu>();
        }
    }

    [Fact]
    public void AScreenShownAgainSubmitsItsSpritesAndAMaterialCellAtTheOriginKeepsItsCellSize()
    {
        ScreenManager manager = Manager;
        _game.WaitFor<MainMenu>();
        ScreenGroupInterface group = _game.Get(() => _game.Game.SceneInterfaceController.CurrentInterface);
        var screen = new Bare(false);
        // A material sprite that shows only a quarter of its texture, placed at the default
        // position.
        screen.DynamicSpriteInfoDictionary.Add("cell", new SpriteInfo { SpriteName = "rulesCell", IsMaterial = true, UVSize = new Vector2(0.5f, 0.5f) });
        // The effect is registered under the sprite's name on the game thread and removed again in
        // the finally block.
        _game.Do(() => group.EffectDictionary.Add("rulesCell", new BaseRenderableEffect(_game.Game.GraphicsDevice)));
        try
        {
            _game.Do(() => manager.SetNextScreen(screen));
            _game.WaitFor<Bare>();
            // One more frame, so the sprite has been added to the screen's dynamic container.
            _game.Step();
            // Reads through reflection the first entry of the container's private sprite list.
            object sprite = _game.Get(() => MatchTests.Field<IList>(MatchTests.Field<object>(screen, "_dynamicSpriteContainer"), "_sprites")[0]);
            // The cell at the origin keeps the UV size it was given, 0.5 by 0.5.
            Assert.Equal(new Vector2(0.5f, 0.5f), sprite.GetType().GetProperty("UVSize").GetValue(sprite));

            _game.Do(() => manager.SetNextScreen(new Bare(false)));
            // Another full screen replaces it, and the test waits until it is Inactive.
            _game.StepUntil(() => screen.CurrentState == Screen.ScreenState.Inactive);
            _game.Do(() => manager.SetNextScreen(screen));
            _game.WaitFor<Bare>();
            // Shown again, the screen's static container is back among the ObjectManager's
            // objects.
            Assert.Contains(screen.StaticSpriteContainer, _game.Get(() => MatchTests.Field<IList>(group.ObjectManager, "_objects").Cast<object>().ToArray()));
        }
        finally
        {
            _game.Do(() => manager.SetNextScreen(new MainMenu(_game.Game.ActiveController)));
            _game.WaitFor<MainMenu>();
            _game.Do(() => group.EffectDictionary.Remove("rulesCell"));
        }
    }

    [Fact]
    public void AFirstScreenGroupThatWantsALoadingScreenIsLoadedBehindOne()
    {
        // The game's own controller is set aside inside a single Do and put back in the finally
        // block, so the game is left with its own controller when the Do returns.
        FieldInfo field = typeof(BeamMachineGame).GetField("_sceneInterfaceController", BindingFlags.NonPublic | BindingFlags.Instance);
        _game.Do(() =>
        {
            object game = field.GetValue(_game.Game);
            var controller = new SceneInterfaceController(_game.Game.GraphicsDevice);
            field.SetValue(_game.Game, controller);
            try
            {
                var group = new EmptyGroup();
                controller.NextInterface = group;
                // One update makes the group current and, since the group asks for one, creates a
                // loading screen.
                controller.Update(new GameTime());
                Assert.Same(group, controller.CurrentInterface);
                Assert.NotNull(controller.LoadingScreen);
                // Removes the loading screen before the game's own controller is restored.
                controller.CleanupLoadingScreen();
            }
            finally
            {
                field.SetValue(_game.Game, game);
            }
        });
    }

    [Fact]
    public void TextBreaksAtTheLastSpaceThatFitsAndNeverInsideAWord()
    {
        // A line breaks at the last space within the width in characters: "hello big" is 9
        // characters and fits in 10, so "world" goes to the next line.
        Assert.Equal("hello big\nworld", Fonts.BreakTextIntoLines("hello big world", 10, 5));
        // With 2 as the last argument only two breaks are made, leaving "cc dd" together, while
        // without it each word gets its own line at width 3.
        Assert.Equal("aa\nbb\ncc dd", Fonts.BreakTextIntoLines("aa bb cc dd", 3, 2));
        Assert.Equal("aa\nbb\ncc\ndd", Fonts.BreakTextIntoLines("aa bb cc dd", 3));
        // No space falls within the first 4 characters, so the text is left whole.
        Assert.Equal("abcdefgh ij", Fonts.BreakTextIntoLines("abcdefgh ij", 4, 5));

        // By width: every row fits unless it is one word, and the rows give back the words.
        const string text = "Connect four balls of one colour. Then break them all! Supercalifragilistic";
        _game.Do(() =>
        {
            SpriteFont font = Fonts.MainMenuFont;
            List<string> rows = Fonts.BreakTextIntoList(text, font, 300);
            Assert.True(rows.Count > 2);
            // A row may be wider than 300 only if it is a single word, like the long one at the
            // end.
            Assert.All(rows, r => Assert.True(font.MeasureString(r).X <= 300 || !r.Contains(' ')));
            Assert.Equal(text, string.Join(" ", rows).Replace("  ", " "));
            // At half scale the text takes fewer lines, and the count given back matches the line
            // breaks in the result.
            string half = Fonts.BreakTextIntoLines(text, font, Vector2.One * 0.5f, 300, out int lines);
            Assert.Equal(half.Count(c => c == '\n'), lines);
            // At least one break is still needed, but fewer than at full size.
            Assert.InRange(lines, 1, rows.Count - 1);
        });
    }

    /// <summary>A menu whose scrolling can be called without waiting out the scroll delay.</summary>
    private sealed class ScrollMenu : MenuSystem
    {
        public ScrollMenu(Screen screen) : base(screen, new List<int>()) { }

        public void ScrollBothWays()
        {
            // Setting both timers past the scroll delay lets each call scroll at once.
            _timeSinceLastScrollUp = _timeSinceLastScrollDown = 1;
            _ScrollUp();
            _ScrollDown();
        }
    }

    /// <summary>A screen group with nothing to load.</summary>
    private sealed class EmptyGroup : ScreenGroupInterface
    {
        /// <summary>
        /// True asks for a loading screen, which is what the loading-screen test expects to see.
        /// </summary>
        public EmptyGroup() : base(true, BeamMachineGame.Instance.GraphicsDeviceManager) { }

        public override void Load() { }
    }

    /// <summary>
    /// Reads the menu of whichever screen is current, so it follows the single player menu once
    /// that opens.
    /// </summary>
    private int Highlighted() => _game.Get(() => _game.Screen.Menu.HighlightedEntry);

    /// <summary>Waits out the menu's scroll delay, then presses the key.</summary>
    private void Scroll(Keys key)
    {
        // Fifteen frames pass before the press, so the previous scroll's delay does not swallow
        // it.
        _game.Step(15);
        _game.Press(key);
    }
}
