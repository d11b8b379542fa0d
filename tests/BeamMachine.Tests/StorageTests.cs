using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace BeamMachine.Tests;

/// <summary>
/// Saving and loading in the full game (trial turned off here), and the storage and sign-in
/// prompts. Pad A/B/stick come from SDL's virtual game controller, held by each test.
/// </summary>
[Collection("game")]
public class StorageTests : IDisposable
{

    private const int A = 0, B = 1, Start = 6;
    private readonly GameFixture _game;
    private readonly VirtualPad _pad;
    private readonly string _statsFile, _settingsFile;

    public StorageTests(GameFixture game)
    {
        _game = game;
        _statsFile = Path.Combine(game.DataFolder, "Beam Machine Highscores", StatManagerComponent.ProfileStatsFilename);
        _settingsFile = Path.Combine(game.DataFolder, "Beam Machine Settings - Tester", "settings.lst");
        foreach (string file in new[] { _settingsFile, _statsFile })
            if (File.Exists(file))
                File.Delete(file);
        _pad = new VirtualPad(game);
        game.StepUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected, 30);
    }

    private Prompt SystemPrompt => _game.Get(() => BeamMachineGame.Instance.SceneInterfaceController.Prompt);

    private string PromptText => _game.Get(() => SystemPrompt?.TextInfoDictionary["bodyText"].Text.Replace("\n", " "));

    private void Pad(int button) => _pad.Press(button);

    private void Stick(short x)
    {
        _pad.Axis(0, x);
        _game.Step(4);
        _pad.Axis(0, 0);
        _game.Step(2);
    }

    /// <summary>
    /// OK on the prompt, Start on the loading screen once its tips may be skipped, until the title
    /// screen is up.
    /// </summary>
    private static List<ProfileStatData> ReadStats(string file)
    {
        using FileStream stream = File.OpenRead(file);
        return (List<ProfileStatData>)new XmlSerializer(typeof(List<ProfileStatData>)).Deserialize(stream);
    }

    /// <summary>
    /// The title screen's full-game path: autosave warning, storage selected, stats then settings
    /// loaded, main menu. `whileLoading` runs once the first load has started.
    /// </summary>
    private void TitleToMainMenu(Action whileLoading = null)
    {
        _game.PressUntil(Keys.Enter, () => _game.Screen is Prompt);
        Assert.Equal("Autosave Warning", _game.Screen.Name);
        _pad.Set(A, true);
        if (whileLoading != null)
        {
            _game.StepUntil(() => StorageManager.Instance.IsLoading, 10);
            _game.Do(whileLoading);
        }
        Pad(A);
        if (whileLoading != null)
            return;
        _game.WaitFor<MainMenu>();
        Assert.True(_game.Get(() => BeamMachineGame.Instance.DoSaveGame && BeamMachineGame.Instance.ActiveControllerSignedIn));
    }

    /// <summary>
    /// Trial off and a gamer signs in on the trial main menu: the sign-in change sends the game
    /// back to the title screen, which then takes the full-game path.
    /// </summary>
    private void StartFullGame(Action whileLoading = null)
    {
        _game.Do(() => { Guide.SetTrialModeForTests(false); SignedInGamer.SignIn(PlayerIndex.One, "Tester"); });
        _game.Step();
        Assert.Equal("SIGN IN CHANGE", SystemPrompt?.Name);
        _pad.ToTitle();
        TitleToMainMenu(whileLoading);
    }

    public void Dispose()
    {
        _pad.ToTrialMainMenu();
        _pad.Dispose();
        _game.Step(3);
    }

    [Fact]
    public void SettingsAndStatsAreSavedAndLoadedAtStart()
    {
        // A rival's record already on the device is loaded with the title screen's stats.
        Directory.CreateDirectory(Path.GetDirectoryName(_statsFile));
        using (FileStream stream = File.Create(_statsFile))
            new XmlSerializer(typeof(List<ProfileStatData>)).Serialize(stream, new List<ProfileStatData> { new ProfileStatData { ProfileName = "Rival", ArcadeHighScore = 9000, MultiplayerHighScore = 10 } });
        StartFullGame();
        Assert.Equal(new[] { "Rival", "Tester" }, _game.Get(() => BeamMachineGame.Instance.StatManagerComponent.StatData.Select(p => p.ProfileName).ToArray()));

        // Options: Difficulty (first entry), one step right, confirm, back out: saved on leaving.
        _game.PressUntil(Keys.Down, () => MainMenu.Instance.Menu.HighlightedEntry == 2);
        Pad(A);
        _game.WaitFor<OptionsMenu>();
        Pad(A);
        Stick(short.MaxValue);
        Pad(A);
        Pad(B);
        _game.WaitFor<MainMenu>();
        _game.StepUntil(() => !StorageManager.Instance.SharedSaveDevice.IsBusy, 60);
        Assert.Contains("<Difficulty>Hard</Difficulty>", File.ReadAllText(_settingsFile));

        // An arcade result: a higher score replaces score, retries and level together; a lower one
        // changes nothing. Rank follows the arcade high scores.
        _game.Do(() =>
        {
            StatManagerComponent stats = BeamMachineGame.Instance.StatManagerComponent;
            GameManager.Instance.ControllerIndexes = new List<int> { 0 };
            stats.UpdateArcadeStatData(5000, 2, 7);
            stats.UpdateArcadeStatData(4000, 0, 9);
            ProfileStatData tester = stats.StatData.Single(p => p.ProfileName == "Tester");
            Assert.Equal((5000, 2, 7), (tester.ArcadeHighScore, tester.ArcadeNumRetries, tester.ArcadeLevelReached));
            Assert.Equal(2, stats.GetArcadeRank());
            stats.UpdateArcadeStatData(9500, 1, 12);
            Assert.Equal(1, stats.GetArcadeRank());
        });
        _game.StepUntil(() => !StorageManager.Instance.SharedSaveDevice.IsBusy, 60);
        ProfileStatData saved = ReadStats(_statsFile).Single(p => p.ProfileName == "Tester");
        Assert.Equal((9500, 1, 12), (saved.ArcadeHighScore, saved.ArcadeNumRetries, saved.ArcadeLevelReached));

        // Start again: back to the title (B), whose reset clears settings and stats and which
        // drops the last start's device once it is idle, then load.
        Pad(B);
        _game.StepUntil(() => _game.Screen is TitleScreen, 30);
        _game.Do(() => Assert.Equal(Settings.DifficultyEnum.Medium, BeamMachineGame.Instance.Settings.Difficulty));
        _game.StepUntil(() => StorageManager.Instance.SharedSaveDevice == null, 300);
        TitleToMainMenu();
        _game.Do(() =>
        {
            Assert.Equal(Settings.DifficultyEnum.Hard, BeamMachineGame.Instance.Settings.Difficulty);
            Assert.Equal(9500, BeamMachineGame.Instance.StatManagerComponent.GetArcadeHighScore(0));
            // The main menu's leaderboard lists the loaded profiles by multiplayer score.
            Assert.Equal("Rival", MainMenu.Instance.TextInfoDictionary["leaderboardName0"].Text);
            Assert.Equal("Tester", MainMenu.Instance.TextInfoDictionary["leaderboardName1"].Text);
        });
    }

    [Fact]
    public void DamagedStatsBringUpCorruptedPromptAndYesOverwritesThem()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_statsFile));
        File.WriteAllText(_statsFile, "<ArrayOfProfileStatData><Profile");
        StartFullGame();
        _game.StepUntil(() => SystemPrompt != null, 60);
        Assert.Contains("save data is corrupted", PromptText);
        Pad(A);
        _game.StepUntil(() => SystemPrompt == null && !StorageManager.Instance.SharedSaveDevice.IsBusy, 60);
        Assert.Equal("Tester", ReadStats(_statsFile).Single().ProfileName);
        Assert.True(File.Exists(_settingsFile));
    }

    [Fact]
    public void DeviceLostDuringLoadBringsUpUnavailablePromptAndTitleScreen()
    {
        StartFullGame(() => Directory.Delete(_game.DataFolder, true));
        _game.StepUntil(() => SystemPrompt != null, 30);
        Assert.Contains("Unable to access the storage device", PromptText);
        Assert.False(_game.Get(() => BeamMachineGame.Instance.DoSaveGame));
        Pad(A);
        _game.StepUntil(() => SystemPrompt == null && _game.Screen is TitleScreen);
    }

    [Fact]
    public void SignOutReturnsToTitleScreen()
    {
        StartFullGame();
        _game.Do(() => SignedInGamer.SignOut(PlayerIndex.One));
        _game.Step();
        Assert.Equal("SIGN IN CHANGE", SystemPrompt?.Name);
        _pad.ToTitle();
        Assert.Equal(-1, _game.Get(() => BeamMachineGame.Instance.ActiveController));
    }

    [Fact]
    public void PurchaseDuringPlayOffersStorage()
    {
        // A signed-in trial player gets the purchase check.
        _game.Do(() => SignedInGamer.SignIn(PlayerIndex.One, "Tester"));
        _game.Step();
        _pad.ToTitle();
        _game.PressEnterToMainMenu();
        Pad(A);
        _game.WaitFor<SinglePlayerMenu>();
        _game.Step(30);
        Assert.Null(SystemPrompt);

        _game.Do(() => Guide.SetTrialModeForTests(false));
        _game.Step();
        Assert.Equal("Initialize Storage", SystemPrompt?.Name);
        Pad(A);
        _game.StepUntil(() => SystemPrompt == null && BeamMachineGame.Instance.DoSaveGame, 30);
        Assert.True(_game.Get(() => StorageManager.Instance.SharedSaveDevice.IsReady));
    }
}
