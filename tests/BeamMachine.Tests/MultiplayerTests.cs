using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using WeltaLia;

namespace BeamMachine.Tests;

/// <summary>
/// Local Multiplayer with three SDL virtual game controllers (PlayerIndex One to Three). Pad 0 is
/// the active controller's pad (the keyboard started the game as controller 0, unsigned: a sign-in
/// there is a sign-in change), so gamers sign in on pads 1 and 2.
/// </summary>
[Collection("game")]
public class MultiplayerTests : IDisposable
{
    private const int A = 0, B = 1, Start = 6;

    private readonly GameFixture _game;
    private readonly List<VirtualPad> _pads = new();
    private readonly ProfileStatData _ann = new ProfileStatData { ProfileName = "Ann" };
    private readonly List<ProfileStatData> _statsBefore;

    public MultiplayerTests(GameFixture game)
    {
        _game = game;
        for (int i = 0; i < 3; i++)
            _pads.Add(new VirtualPad(game));
        _game.StepUntil(() => GamePad.GetState(PlayerIndex.Three).IsConnected, 30);
        _statsBefore = _game.Get(() => _game.Game.StatManagerComponent.StatData.ToList());
    }

    public void Dispose()
    {
        _game.Do(() =>
        {
            // Records made during the test are removed.
            _game.Game.StatManagerComponent.StatData.RemoveAll(p => !_statsBefore.Contains(p));
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                SignedInGamer.SignOut(i);
        });
        for (int i = _pads.Count - 1; i >= 0; i--)
            _pads[i].Dispose();
        _game.Step(5);
    }

    private void Button(int pad, int button) => _pads[pad].Press(button);

    /// <summary>Pushes the left stick to one side for some frames; Select Players takes one step a pad each 0.25 s.</summary>
    private void Stick(int pad, short x, int frames = 2)
    {
        _pads[pad].Axis(0, x);
        _game.Step(frames);
        _pads[pad].Axis(0, 0);
        _game.Step(16);
    }

    private static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    private Screen OpenSelectPlayers()
    {
        MenuSystem menu = _game.Screen.Menu;
        _game.PressUntil(Keys.Down, () => menu.HighlightedEntry == 1);
        _game.Press(Keys.A);
        _game.StepUntil(() => _game.Game.SceneInterfaceController.CurrentInterface.ScreenManager.CurrentScreen is Screen s
            && s.GetType().Name == "SelectPlayersScreen" && s.CurrentState == Screen.ScreenState.Active, 120);
        _game.Step(16); // a pad's first move waits 0.25 s of the active screen
        return _game.Screen;
    }

    private bool NemesisBannerShown(Screen screen) =>
        _game.Get(() => screen.DynamicSpriteInfoDictionary.TryGetValue("nemesisBattle", out SpriteInfo s) && s.Visible);

    [Fact]
    public void TwoGamersJoinPlayEachOtherToTheResultsAndRematch()
    {
        // Earlier tests' games count against the trial; this match and its rematch are its two games.
        _game.Do(() =>
        {
            _game.Game.TrialGamesPlayed = 0;
            SignedInGamer.SignIn(PlayerIndex.Two, "Kim");
            SignedInGamer.SignIn(PlayerIndex.Three, "Lou");
        });
        OpenSelectPlayers();
        Stick(1, -32767);
        Stick(2, 32767);
        Button(1, A);
        Button(2, A);
        Button(2, Start);

        _game.StepUntil(() => _game.Game.SceneInterfaceController.CurrentInterface is GameplayScreenGroup
            && _game.Game.SceneInterfaceController.LoadingScreen?.TextInfoDictionary["screenName"].Text == "Press Start To Play", 600);
        Button(1, Start);
        TwoBoardPlayScreen play = _game.WaitFor<TwoBoardPlayScreen>(300);
        Assert.Equal(new[] { 1, 2 }, _game.Get(() => GameManager.Instance.Boards.Select(b => (b.Controller as PlayerController)?.PlayerIndex ?? -1).ToArray()));
        // Each pad steers its own board's falling pair: the right pad's stick moves only the right pair.
        _game.StepUntil(() => GameManager.Instance.Boards.All(b => b.CurrentState == BoardComponent.BoardState.BallsControlFall), 300);
        float[] X() => _game.Get(() => GameManager.Instance.Boards.Select(b => b.ControlledFallGroup.Balls[0].BallSpriteInfo.Position.X).ToArray());
        float[] before = X();
        Stick(2, -32767, 20);
        float[] after = X();
        Assert.Equal(before[0], after[0]);
        Assert.True(after[1] < before[1]);

        // Lou's board fills: the results record Kim's win and Lou's loss, each against the other.
        string Hud(string key) => _game.Get(() => play.TextInfoDictionary[key].Text);
        string Record(string name) => _game.Get(() =>
        {
            ProfileStatData p = _game.Game.StatManagerComponent.StatData.Single(s => s.ProfileName == name);
            VersusPlayerStats v = p.VersusStats.Single();
            return $"{p.Wins}/{p.Losses} {v.PlayerName} {v.WinsVersus}/{v.LossesVersus}";
        });
        MatchTests.Lose(_game, _game.Get(() => GameManager.Instance.Boards[1]), _pads[2]);
        Assert.Equal(("1 / 0", "0 / 1"), (Hud("leftBoardRecord"), Hud("rightBoardRecord")));
        Assert.Equal(("1/0 Lou 1/0", "0/1 Kim 0/1"), (Record("Kim"), Record("Lou")));

        // A: the rematch, which Kim loses. Then B: the trial's two games are over.
        Button(1, A);
        _game.WaitFor<TwoBoardPlayScreen>(300);
        MatchTests.Lose(_game, _game.Get(() => GameManager.Instance.Boards[0]), _pads[1]);
        Assert.Equal(("1/1 Lou 1/1", "1/1 Kim 1/1"), (Record("Kim"), Record("Lou")));
        Button(1, B);
        _pads[0].SkipTips();
        _game.WaitFor<TrialEndScreen>(120);
        // Trial End watches no sign-ins or sign-outs: Kim and Lou leave without a sign-in change,
        // and the title screen sets the active pad's watch afresh.
        _game.Do(() =>
        {
            SignedInGamer.SignOut(PlayerIndex.Two);
            SignedInGamer.SignOut(PlayerIndex.Three);
            _game.Game.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("title screen", true, _game.Game.GraphicsDeviceManager);
        });
        _pads[0].ToTitle();
        _game.PressEnterToMainMenu();
    }

    [Fact]
    public void NemesisBattleOnlyWhenAGamerMeetsTheOneHeLostToMost()
    {
        foreach ((string name, int losses) in new[] { ("Cid", 1), ("Bob", 3), ("Eve", 2) })
            _ann.VersusStats.Add(new VersusPlayerStats { PlayerName = name, LossesVersus = losses });
        _game.Do(() => _game.Game.StatManagerComponent.StatData.Add(_ann));
        Screen screen = OpenSelectPlayers();
        string Gamertag(string side) => _game.Get(() =>
        {
            object tab = Field(screen, "_" + side + "PlayerInfoTab");
            return (string)tab.GetType().GetProperty("Gamertag").GetValue(tab);
        });

        // Pads 1 and 2 with nobody signed in: no gamertags, and they are no rivals.
        Stick(1, -32767);
        Stick(2, 32767);
        Assert.True(string.IsNullOrEmpty(Gamertag("left")) && string.IsNullOrEmpty(Gamertag("right")));
        Assert.False(NemesisBannerShown(screen));

        // Ann (pad 1) against a stranger; the sign-in refreshes her tab.
        Stick(2, -32767);
        _game.Do(() => { SignedInGamer.SignIn(PlayerIndex.Two, "Ann"); SignedInGamer.SignIn(PlayerIndex.Three, "Dan"); });
        Stick(2, 32767);
        Assert.Equal("Ann", Gamertag("left"));
        Assert.Equal("Dan", Gamertag("right"));
        Assert.False(NemesisBannerShown(screen));

        // Ann against Bob, whom she lost to most.
        Stick(2, -32767);
        _game.Do(() => { SignedInGamer.SignOut(PlayerIndex.Three); SignedInGamer.SignIn(PlayerIndex.Three, "Bob"); });
        Stick(2, 32767);
        Assert.True(NemesisBannerShown(screen));

        // B on the active controller's pad (0, on no side) goes back to the main menu. The screen
        // left behind follows sign-ins no more: a new gamer on Ann's pad gets no stat record.
        Button(0, B);
        _game.WaitFor<MainMenu>();
        _game.Do(() => { SignedInGamer.SignOut(PlayerIndex.Two); SignedInGamer.SignIn(PlayerIndex.Two, "Zed"); });
        Assert.DoesNotContain("Zed", _game.Get(() => _game.Game.StatManagerComponent.StatData.Select(p => p.ProfileName).ToList()));
    }
}
