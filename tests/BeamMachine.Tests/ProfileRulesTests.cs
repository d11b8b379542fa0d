/*
 * Checks settings, stat and leaderboard rules by driving standalone Settings and
 * StatManagerComponent objects and the game's own stat manager inside the game thread. Each test
 * changes shared state such as sign-ins, the active controller, save flags, trial mode and
 * controller indexes. It puts that state back in a finally block, so later tests in the "game"
 * collection see the game as it was.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace BeamMachine.Tests;

/// <summary>Settings, stats and leaderboard rules.</summary>
[Collection("game")]
public class ProfileRulesTests
{
    private readonly GameFixture _game;

    public ProfileRulesTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void WithoutASignedInSaveOrAReadyDeviceSettingsFallBackToDefaultsAndStatsKeepOneRecordPerGamertag()
    {
        // Both objects start on non-default values, so the final check can only pass if
        // InitializeSettings replaced them with defaults.
        var settings = new Settings { Difficulty = Settings.DifficultyEnum.Expert, MusicVolume = 10, EffectsVolume = 20, DrLisVolume = 30 };
        var waiting = new Settings { Difficulty = Settings.DifficultyEnum.Expert, MusicVolume = 10, EffectsVolume = 20, DrLisVolume = 30 };
        var stats = new StatManagerComponent();
        List<int> indexes = _game.Get(() => GameManager.Instance.ControllerIndexes);
        BeamMachineGame g = _game.Game;
        _game.Do(() =>
        {
            settings.InitializeSettings();
            // Signed in on the active pad and saving, while the device is still being selected.
            g.ClearSignOutHandlers();
            SignedInGamer.SignIn(PlayerIndex.One, "RulesOne");
            g.ActiveController = 0;
            g.DoSaveGame = true;
            // Storage selection starts here but is not finished when waiting.InitializeSettings
            // runs, which is the "device not ready" case.
            g.InitializeSharedStorage();
            try
            {
                waiting.InitializeSettings();
            }
            finally
            {
                // Dropping the device and turning saving off before the sign-out keeps the
                // half-selected storage from outliving this test.
                StorageManager.Instance.InvalidateSharedSaveDevice();
                g.DoSaveGame = false;
                g.ClearSignOutHandlers();
                SignedInGamer.SignOut(PlayerIndex.One);
                g.ActiveController = 0;
            }
            _game.Game.Settings.ApplySettings();
            SignedInGamer.SignIn(PlayerIndex.Three, "RulesThree");
            try
            {
                // Repeating the call for the same pad must not add a second record for RulesThree;
                // pad 1 has no gamer, so it adds no profile record.
                stats.InitializeProfileStatData(2);
                stats.InitializeProfileStatData(2);
                stats.InitializeProfileStatData(1);
                // A best arcade run is replaced only by a higher score, retries and level with it.
                GameManager.Instance.ControllerIndexes = new List<int> { 2, -1 };
                stats.UpdateArcadeStatData(500, 2, 7);
                // 300 is below 500, so the retries 0 and level 9 are ignored as well, even though
                // level 9 is higher than 7.
                stats.UpdateArcadeStatData(300, 0, 9);
                ProfileStatData p = Assert.Single(stats.StatData);
                Assert.Equal(("RulesThree", 500, 2, 7), (p.ProfileName, p.ArcadeHighScore, p.ArcadeNumRetries, p.ArcadeLevelReached));
                // 800 beats 500, so score, retries and level are all replaced together: 800, 1, 8.
                stats.UpdateArcadeStatData(800, 1, 8);
                Assert.Equal((800, 1, 8), (stats.GetArcadeHighScore(2), p.ArcadeNumRetries, p.ArcadeLevelReached));
                // Pad 1 has nobody signed in and gets a no-profile entry, while pad 2 has a gamer
                // and gets none.
                Assert.NotNull(stats.NoProfileStatData[1]);
                Assert.Null(stats.NoProfileStatData[2]);
            }
            finally
            {
                SignedInGamer.SignOut(PlayerIndex.Three);
                GameManager.Instance.ControllerIndexes = indexes;
            }
        });
        foreach (Settings s in new[] { settings, waiting })
            Assert.Equal((Settings.DifficultyEnum.Medium, 100, 100, 100), (s.Difficulty, s.MusicVolume, s.EffectsVolume, s.DrLisVolume));
    }

    [Fact]
    public void ArcadeRankAndTheLeaderboardFollowTheSortedScoresAndOnlyTheFullGameListsThem()
    {
        BeamMachineGame g = _game.Game;
        var screen = new Bare(false);
        _game.Do(() =>
        {
            StatManagerComponent stats = g.StatManagerComponent;
            List<ProfileStatData> saved = stats.StatData.ToList();
            // With no gamer signed in on the active pad, there is no record to rank, so the rank
            // is -1.
            Assert.Equal(-1, stats.GetArcadeRank());
            // The active pad's gamer signs in without the sign-in-change prompt the game raises;
            // setting the active controller again attaches the handler that fits.
            void Detach() { for (int i = 0; i < 4; i++) g.ClearSignOutHandlers(); }
            Detach();
            SignedInGamer.SignIn((PlayerIndex)g.ActiveController, "RulesActive");
            g.ActiveController = g.ActiveController;
            try
            {
                stats.StatData.Clear();
                // Scores run 0 to 110 in steps of 10, and RulesActive is i = 7 with 70.
                for (int i = 0; i < 12; i++)
                    stats.StatData.Add(new ProfileStatData { ProfileName = i == 7 ? "RulesActive" : "P" + i, ArcadeHighScore = i * 10 });
                // Sorted high to low as 110, 100, 90, 80, 70, RulesActive's 70 is fifth.
                Assert.Equal(5, stats.GetArcadeRank());

                var board = new Leaderboard(screen, Leaderboard.LeaderboardFilterEnum.ArcadeScore);
                board.FillLeaderboard();
                // In trial mode, the leaderboard shows a purchase notice and no rows.
                Assert.StartsWith("Purchase", screen.TextInfoDictionary["notification"].Text);
                Assert.False(screen.TextInfoDictionary.ContainsKey("leaderboardName0"));

                Guide.SetTrialModeForTests(false);
                board.ClearLeaderboard();
                board.FillLeaderboard();
                string Text(string key) => screen.TextInfoDictionary[key].Text;
                Assert.Equal("Arcade High Scores", Text("leaderboardTitle"));
                // In the full game, ten rows are filled: row 0 is P11 with 110, row 4 is
                // RulesActive, and row 9 is P2 with 20. P1 and P0 fall off the end.
                Assert.Equal(new[] { "1", "P11", "110" }, new[] { Text("leaderboardNumbers0"), Text("leaderboardName0"), Text("leaderboardScore0") });
                Assert.Equal(new[] { "5", "RulesActive", "70" }, new[] { Text("leaderboardNumbers4"), Text("leaderboardName4"), Text("leaderboardScore4") });
                Assert.Equal("P2", Text("leaderboardName9"));
                Assert.False(screen.TextInfoDictionary.ContainsKey("leaderboardName10") || screen.TextInfoDictionary.ContainsKey("notification"));
            }
            finally
            {
                Guide.SetTrialModeForTests(true);
                stats.StatData.Clear();
                stats.StatData.AddRange(saved);
                Detach();
                SignedInGamer.SignOut((PlayerIndex)g.ActiveController);
                g.ActiveController = g.ActiveController;
            }
        });
        // After the cleanup sign-out, stepping frames shows that no sign-in change prompt came up
        // and the main menu is still current.
        _game.Step(5);
        Assert.Null(_game.Get(() => g.SceneInterfaceController.Prompt));
        Assert.IsType<MainMenu>(_game.Screen);
    }
}
