using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using WeltaLia;

namespace BeamMachine.Tests;

/// <summary>
/// The front end: title screen, main menu, options, How To Play, Credits and Trial End. Keys where
/// the game reads them (Enter, Up/Down, A); B, the A button and the stick through one SDL virtual
/// game controller, which is PlayerIndex.One, the active controller of a keyboard start.
/// </summary>
[Collection("game")]
public class FrontEndTests : IDisposable
{
    private const int A = 0, B = 1;

    private readonly GameFixture _game;
    private readonly VirtualPad _pad;

    public FrontEndTests(GameFixture game)
    {
        _game = game;
        _pad = new VirtualPad(game);
        _game.StepUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected, 30);
    }

    public void Dispose()
    {
        _pad.Dispose();
        _game.Step(3);
    }

    private void Button(int button) => _pad.Press(button);

    /// <summary>Pushes the left stick right (+1) or left (-1) for two frames.</summary>
    private void Stick(int direction)
    {
        _pad.Axis(0, (short)(direction * 32767));
        _game.Step(2);
        _pad.Axis(0, 0);
        _game.Step(2);
    }

    private T Open<T>(int entry) where T : Screen
    {
        MenuSystem menu = _game.Screen.Menu;
        _game.PressUntil(entry < _game.Get(() => menu.HighlightedEntry) ? Keys.Up : Keys.Down, () => menu.HighlightedEntry == entry);
        _game.Press(Keys.A);
        return _game.WaitFor<T>(300);
    }

    private void BackTo<T>() where T : Screen
    {
        Button(B);
        _game.WaitFor<T>(300);
    }

    private string[] Entries() => _game.Get(() => _game.Screen.Menu.MenuEntries.Select(e => e.Text).ToArray());

    private string PromptName() => _game.Get(() => (_game.Screen as Prompt)?.Name);

    /// <summary>
    /// Answers Yes on the named prompt. Menus read the A key as held, so the press that opened the
    /// prompt may already have answered it; that is seen by the answer's effect.
    /// </summary>
    private void AnswerYes(string prompt, Func<bool> answered)
    {
        _game.StepUntil(() => answered() || PromptName() == prompt && _game.Screen.CurrentState == Screen.ScreenState.Active, 120);
        if (!_game.Get(answered))
            _game.Press(Keys.A);
        _game.StepUntil(answered, 120);
    }

    private Settings Settings => _game.Game.Settings;

    private static float Volume(string category)
    {
        object engine = typeof(SoundManager).GetField("_audioEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundManager.Instance);
        object cat = ((AudioEngine)engine).GetCategory(category);
        return ((float[])typeof(AudioCategory).GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cat))[0];
    }

    private string SettingsFile => Path.Combine(_game.DataFolder, "Beam Machine Settings - " + Environment.UserName, "settings.lst");

    /// <summary>
    /// Main menu, B, title screen of the full game: Enter skips the logos, Enter again shows the
    /// autosave warning, OK; without a gamer the sign-in prompt, Yes, and Enter again; then storage
    /// selection and the stats and settings loads lead to the main menu.
    /// </summary>
    private void StartFullGame()
    {
        bool signIn = _game.Get(() => SignedInGamer.Find(PlayerIndex.One) == null);
        BackTo<TitleScreen>();
        _game.PressUntil(Keys.Enter, () => PromptName() == "Autosave Warning");
        _game.WaitFor<Prompt>();
        _game.Press(Keys.A);
        if (signIn)
        {
            AnswerYes("WARNING", () => SignedInGamer.Find(PlayerIndex.One) != null);
            _game.WaitFor<TitleScreen>();
            _game.Press(Keys.Enter);
        }
        _game.WaitFor<MainMenu>();
        Assert.True(_game.Get(() => _game.Game.DoSaveGame && StorageManager.Instance.SharedSaveDevice.IsReady));
    }

    /// <summary>Back to the trial's main menu with nobody signed in, through the title screen.</summary>
    private void BackToTrialMainMenu()
    {
        _game.Do(() =>
        {
            Guide.SetTrialModeForTests(true);
            _game.Game.ClearSignOutHandlers();
            SignedInGamer.SignOut(PlayerIndex.One);
            _game.Game.DoSaveGame = false;
        });
        if (!(_game.Screen is MainMenu))
            _game.WaitFor<MainMenu>();
        BackTo<TitleScreen>();
        _game.PressEnterToMainMenu();
    }

    [Fact]
    public void BReturnsToTitleWhereEnterSkipsTheLogosThenStarts()
    {
        Button(B);
        _game.StepUntil(() => _game.Screen is TitleScreen, 120);
        Vector2 PressStart() => _game.Get(() => _game.Screen.DynamicSpriteInfoDictionary["pressStart"].Position);
        Assert.Equal(Screen.ScreenState.TransitionOn, _game.Get(() => _game.Screen.CurrentState));
        Assert.NotEqual(new Vector2(640, 532), PressStart());

        _game.Press(Keys.Enter);
        Assert.IsType<TitleScreen>(_game.Screen);
        Assert.Equal(new Vector2(640, 532), PressStart());

        _game.Step(10);
        _game.Press(Keys.Enter);
        _game.WaitFor<MainMenu>();
    }

    [Fact]
    public void FullGameTitleWarnsSignsInSelectsStorageAndLoadsSettings()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        using (FileStream file = File.Create(SettingsFile))
            new XmlSerializer(typeof(Settings)).Serialize(file, new Settings { Difficulty = Settings.DifficultyEnum.Expert, MusicVolume = 30, EffectsVolume = 40, DrLisVolume = 50 });
        _game.Do(() => Guide.SetTrialModeForTests(false));
        try
        {
            StartFullGame();
            Assert.Equal((Settings.DifficultyEnum.Expert, 30, 40, 50), _game.Get(() => (Settings.Difficulty, Settings.MusicVolume, Settings.EffectsVolume, Settings.DrLisVolume)));
            Assert.Equal(0.3f, _game.Get(() => Volume("Music")), 3);
            Assert.DoesNotContain("Unlock Full Game", Entries());
            Assert.Contains(Environment.UserName, _game.Get(() => _game.Screen.TextInfoDictionary.Where(t => t.Key.StartsWith("leaderboardName")).Select(t => t.Value.Text).ToList()));
        }
        finally
        {
            if (File.Exists(SettingsFile))
                File.Delete(SettingsFile);
            BackToTrialMainMenu();
        }
    }

    [Fact]
    public void MainMenuListsTrialEntriesAndLeaderboardAndMovesWithUpDownA()
    {
        Assert.Equal(new[] { "Single Player", "Local Multiplayer", "Unlock Full Game", "Options", "How To Play", "Exit Game" }, Entries());
        Assert.Equal("Multiplayer High Scores", _game.Get(() => _game.Screen.TextInfoDictionary["leaderboardTitle"].Text));
        Assert.StartsWith("Purchase the full game", _game.Get(() => _game.Screen.TextInfoDictionary["notification"].Text));

        MenuSystem menu = _game.Screen.Menu;
        _game.PressUntil(Keys.Down, () => menu.HighlightedEntry == 1);
        _game.PressUntil(Keys.Up, () => menu.HighlightedEntry == 0);
        _game.PressUntil(Keys.Up, () => menu.HighlightedEntry == 5);
        Open<SinglePlayerMenu>(0);
        BackTo<MainMenu>();
    }

    [Fact]
    public void OptionsChangeDifficultyVolumesAndStorageAndSaveThemForTheNextStart()
    {
        _game.Do(() => Guide.SetTrialModeForTests(false));
        try
        {
            StartFullGame();
            Open<OptionsMenu>(2);
            Assert.Equal(new[] { "Difficulty", "Music Volume", "Effects Volume", "Dr Li's Voice Volume", "Change Storage Device", "Credits" }, Entries());
            for (int entry = 0; entry < 4; entry++)
            {
                MenuSystem menu = _game.Screen.Menu;
                _game.PressUntil(Keys.Down, () => menu.HighlightedEntry == entry);
                _game.Press(Keys.A);
                Stick(entry == 0 ? 1 : -1);
                Button(A);
                _game.Step(10);
            }
            Assert.Equal((Settings.DifficultyEnum.Hard, 90, 90, 90), _game.Get(() => (Settings.Difficulty, Settings.MusicVolume, Settings.EffectsVolume, Settings.DrLisVolume)));
            Assert.Equal(new[] { 0.9f, 0.9f, 0.9f }, _game.Get(() => new[] { Volume("Music"), Volume("Effects"), Volume("DrLi") }));

            // Change Storage Device: the warning's Yes selects the device again.
            object device = _game.Get(() => StorageManager.Instance.SharedSaveDevice);
            _game.PressUntil(Keys.Down, () => _game.Screen.Menu.HighlightedEntry == 4);
            _game.Press(Keys.A);
            AnswerYes("Warning", () => StorageManager.Instance.SharedSaveDevice != device);
            _game.WaitFor<OptionsMenu>();
            _game.StepUntil(() => StorageManager.Instance.SharedSaveDevice.IsReady, 60);

            // Leaving saves; the next start loads them again.
            BackTo<MainMenu>();
            _game.StepUntil(() => File.Exists(SettingsFile) && !StorageManager.Instance.IsSaving, 60);
            StartFullGame();
            Assert.Equal((Settings.DifficultyEnum.Hard, 90, 90, 90), _game.Get(() => (Settings.Difficulty, Settings.MusicVolume, Settings.EffectsVolume, Settings.DrLisVolume)));
        }
        finally
        {
            if (File.Exists(SettingsFile))
                File.Delete(SettingsFile);
            BackToTrialMainMenu();
        }
    }

    [Fact]
    public void ActivePadMovedFromASignedOutToASignedInGamerIgnoresOtherPadsSigningIn()
    {
        BeamMachineGame g = _game.Game;
        _game.Do(() =>
        {
            SignedInGamer.SignIn(PlayerIndex.Two, "Kim");
            g.ActiveController = 1;
            SignedInGamer.SignIn(PlayerIndex.Three, "Lou");
        });
        _game.Step();
        try
        {
            Assert.Null(_game.Get(() => g.SceneInterfaceController.Prompt));
        }
        finally
        {
            // Pad 0, signed out, is the active pad again before Kim and Lou leave.
            _game.Do(() =>
            {
                g.ActiveController = 0;
                SignedInGamer.SignOut(PlayerIndex.Two);
                SignedInGamer.SignOut(PlayerIndex.Three);
            });
        }
        _game.Step(5);
        Assert.IsType<MainMenu>(_game.Screen);
    }

    [Fact]
    public void HowToPlayAndCreditsOpenAndBGoesBack()
    {
        Open<HowToPlayScreen>(4);
        BackTo<MainMenu>();
        Open<OptionsMenu>(3);
        Open<Credits>(4);
        BackTo<OptionsMenu>();
        BackTo<MainMenu>();
    }

    [Fact]
    public void TrialEndPurchaseLeavesTheGameUnpaidAndBAsksToExit()
    {
        Open<TrialEndScreen>(5);
        // A without a gamer opens the sign-in; A again the marketplace, which sells nothing.
        Button(A);
        _game.Step(2);
        Assert.NotNull(_game.Get(() => SignedInGamer.Find(PlayerIndex.One)));
        Button(A);
        _game.Step(10);
        Assert.True(_game.Get(() => Guide.IsTrialMode));
        Assert.IsType<TrialEndScreen>(_game.Screen);

        // B quits: Game.Exit has the platform's run loop end. The fixture steps the game without
        // that loop, so the request is read and withdrawn here and the shared game runs on.
        object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_game.Game);
        FieldInfo isExiting = platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
        Button(B);
        Assert.Equal(1, _game.Get(() => (int)isExiting.GetValue(platform)));
        _game.Do(() =>
        {
            isExiting.SetValue(platform, 0);
            SignedInGamer.SignOut(PlayerIndex.One);
            // A purchase (here the test's) takes Trial End on to the main menu.
            Guide.SetTrialModeForTests(false);
        });
        _game.WaitFor<MainMenu>();
        BackToTrialMainMenu();
    }
}
