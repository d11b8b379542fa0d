using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WeltaLia;

namespace BeamMachine.Tests;

/// <summary>
/// Single player matches against COM, driven with one SDL virtual game controller on PlayerIndex
/// One (the active controller: the keyboard's Enter started the game as controller 0).
/// </summary>
[Collection("game")]
public class MatchTests : IDisposable
{
    private const int A = 0, B = 1, Start = 6, LeftShoulder = 9, RightShoulder = 10, DPadDown = 12, LeftX = 0, TriggerLeft = 4, TriggerRight = 5;

    private readonly GameFixture _game;
    private readonly VirtualPad _pad;

    public MatchTests(GameFixture game)
    {
        _game = game;
        _game.Do(() => _game.Game.TrialGamesPlayed = 0);
        _pad = new VirtualPad(game);
        _game.StepUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected, 30);
    }

    public void Dispose()
    {
        _game.Do(() =>
        {
            Guide.SetTrialModeForTests(true);
            _game.Game.TrialGamesPlayed = 0;
        });
        _pad.Dispose();
        _game.Step(5);
    }

    private void Button(int button) => _pad.Press(button);

    private void Axis(int axis, short value, int frames)
    {
        _pad.Axis(axis, value);
        _game.Step(frames);
        _pad.Axis(axis, 0);
        _game.Step(2);
    }

    private LoadingScreen Loading => _game.Get(() => _game.Game.SceneInterfaceController.LoadingScreen);
    private List<BoardComponent> Boards => _game.Get(() => GameManager.Instance.Boards);

    /// <summary>Quick Play from the main menu: Single Player, Quick Play, then Start on the loading screen.</summary>
    private TwoBoardPlayScreen StartQuickPlay()
    {
        _game.Press(Keys.A);
        _game.WaitFor<SinglePlayerMenu>();
        _game.Press(Keys.A);
        _game.StepUntil(() => Loading?.TextInfoDictionary["screenName"].Text == "Press Start To Play", 600);
        Button(Start);
        return _game.WaitFor<TwoBoardPlayScreen>(300);
    }

    /// <summary>Moves the highlight of the current screen's menu down to the entry, then selects it with A.</summary>
    private void Choose(int entry)
    {
        MenuSystem menu = _game.Screen.Menu;
        for (int i = 0; i < 10 && _game.Get(() => menu.HighlightedEntry) != entry; i++)
        {
            Button(DPadDown);
            _game.Step(10);
        }
        Button(A);
    }

    /// <summary>Start pauses; Quit to Main Menu, confirmed on its prompt; Start skips the loading screen's tips.</summary>
    private void QuitToMainMenu()
    {
        Button(Start);
        _game.WaitFor<PauseMenu>(120);
        Choose(_game.Get(() => _game.Screen.Menu.MenuEntries.Count - 1));
        _game.WaitFor<Prompt>(120);
        Button(A);
        _pad.SkipTips();
        _game.WaitFor<MainMenu>();
    }

    internal static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

    private static int _keys;

    /// <summary>Lays balls on a board as a landed pair leaves them: rows of B R G P Y (colours) and X (gray), '.' empty.</summary>
    internal static void Lay(BoardComponent board, int y, string row)
    {
        for (int x = 0; x < row.Length; x++)
        {
            if (row[x] == '.' || board.Grid.GetTileByGridCoords(x, y).Object != null)
                continue;
            var ball = new BallComponent { Type = row[x] == 'X' ? BallType.Gray : (BallType)"BRGPY".IndexOf(row[x]), Key = "matchBall" + _keys++ };
            ball.BallSpriteInfo.SpriteName = ball.Type + "Ball";
            ball.BallSpriteInfo.Position = board.Grid.GetTileByGridCoords(x, y).GetWorldPosition(board.Grid);
            board.Screen.DynamicSpriteInfoDictionary.Add(ball.Key, ball.BallSpriteInfo);
            ball.JustMoved = true;
            board.PlaceBallInGrid(ball);
        }
    }

    /// <summary>
    /// Once the board waits for its next pair, fills it with gray balls up to the top: the pair
    /// can't come in. A player's pad first drops the pair that is falling.
    /// </summary>
    internal static MatchResultsScreen Lose(GameFixture game, BoardComponent board, VirtualPad pad = null)
    {
        if (pad != null)
        {
            game.StepUntil(() => board.CurrentState == BoardComponent.BoardState.BallsControlFall, 600);
            pad.Drop(board);
        }
        game.StepUntil(() => board.CurrentState == BoardComponent.BoardState.DropBalls, 1200);
        game.Do(() => { for (int y = 0; y < 12; y++) Lay(board, y, "XXXXXX"); });
        return game.WaitFor<MatchResultsScreen>(600);
    }

    private MatchResultsScreen Lose(int board) => Lose(_game, Boards[board], board == 0 ? _pad : null);

    [Fact]
    public void QuickPlayMatchAgainstCom()
    {
        TwoBoardPlayScreen play = StartQuickPlay();
        BoardComponent me = Boards[0], com = Boards[1];
        Assert.IsType<PlayerController>(me.Controller);
        Assert.IsType<AIController>(com.Controller);
        string Hud(string key) => _game.Get(() => play.TextInfoDictionary[key].Text);
        Assert.Equal(("Player 1", "COM"), (Hud("leftBoardGamertag"), Hud("rightBoardGamertag")));

        // The claws bring the first pairs; the player's pair falls by itself.
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.BallsControlFall, 600);
        ControlledFallGroup pair = me.ControlledFallGroup;
        Vector2 Pos(int i) => _game.Get(() => pair.Balls[i].BallSpriteInfo.Position);
        float tile = _game.Get(() => me.Grid.TileSize.X);
        Vector2 start = Pos(0);
        _game.Step(40);
        Assert.True(Pos(0).Y > start.Y);

        // Stick left moves the pair a column; the right shoulder turns the second ball to the
        // side, the left one turns it back above.
        start = Pos(0);
        Axis(LeftX, -32767, 3);
        Assert.Equal(start.X - tile, Pos(0).X);
        _game.Step(15);
        Axis(LeftX, 32767, 3);
        Assert.Equal(start.X, Pos(0).X);
        Button(RightShoulder);
        Assert.Equal(Pos(0).Y, Pos(1).Y);
        Button(LeftShoulder);
        Assert.Equal(Pos(0).X, Pos(1).X);
        Assert.True(Pos(1).Y < Pos(0).Y);

        // The triggers move the claw that brings the next pair.
        float Claw() => _game.Get(() => me.BallSpawnController.CurrentBallSpawnPosition.X);
        float claw = Claw();
        Axis(TriggerRight, 32767, 2);
        Assert.Equal(claw + tile, Claw());
        Axis(TriggerLeft, 32767, 2);
        Assert.Equal(claw, Claw());

        // A red pair lands beside two reds that hold up two blues: the four reds break, the blues fall
        // beside two more blues and break too, a combo. The two golds stay linked by a beam.
        _game.Do(() =>
        {
            foreach (BallComponent ball in pair.Balls)
            {
                ball.Type = BallType.Red;
                ball.BallSpriteInfo.SpriteName = "RedBall";
            }
            Lay(me, 8, ".B....");
            Lay(me, 9, ".B....");
            Lay(me, 10, "BR...Y");
            Lay(me, 11, "BR...Y");
        });
        _pad.Drop(me);
        _game.StepUntil(() => me.ConnectionGroups.Count == 4, 30);
        ConnectionGroup gold = _game.Get(() => me.ConnectionGroups.Single(g => g.NumBalls == 2 && ((BallComponent)g.Connections[0].Tiles[0].Object).Type == BallType.Gold));
        Cue hum = _game.Get(() => Field<Cue>(gold.Connections[0], "_hum"));
        Assert.True(_game.Get(() => hum.IsPlaying && play.DynamicSpriteInfoDictionary.ContainsKey(gold.Connections[0].ElectricitySprites[0].Key)));

        // The break: glass, smoke and sparks fly, and end with their lifetime.
        var groupings = _game.Get(() => _game.Game.ParticleManager.ParticleGroupings);
        int Live(string name) => _game.Get(() => Field<ParticleSystem.Particle[]>(groupings[name], "particles").Count(p => p.Active));
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.BallsFall, 120);
        Assert.All(new[] { "glass", "smoke", "spark" }, n => Assert.True(Live(n) > 0, n));
        string[] cues = _game.Get(() => Field<List<CueTracker>>(SoundManager.Instance, "_cues").Select(c => c.Cue.Name).ToArray());
        Assert.Subset(cues.ToHashSet(), new HashSet<string> { "glassFall", "ballPop", "sparks" });
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.DropBalls, 300);
        Assert.Equal(("2", "8"), (Hud("leftBoardComboScore"), Hud("leftBoardBrokenBalls")));
        Assert.Equal(_game.Get(() => me.ScoreManager.Score.ToString()), Hud("leftBoardScore"));
        Assert.Equal("5", Hud("rightBoardGrayBalls"));
        _game.Step(200);
        Assert.All(new[] { "glass", "smoke", "spark" }, n => Assert.Equal(0, Live(n)));

        // The five gray balls wait with a siren until COM's pair is down, then drop on its board,
        // where COM has been playing its own pairs.
        _game.Step(2);
        Assert.True(_game.Get(() => Field<Cue>(com, "_siren").IsPlaying));
        _game.StepUntil(() => com.Grid.GridTiles.Count(t => (t.Object as BallComponent)?.Type == BallType.Gray) == 5, 1200);
        Assert.True(_game.Get(() => com.Grid.GridTiles.Count(t => t.Object is BallComponent b && b.Type != BallType.Gray)) >= 2);

        // COM can't take its next pair: the player wins. The music, played through the
        // SoundManager, is cleaned up (stopped and disposed) for the results.
        Cue music = _game.Get(() => Field<Cue>(GameManager.Instance, "_gameMusic"));
        Assert.True(_game.Get(() => music.IsPlaying));
        MatchResultsScreen results = Lose(1);
        Assert.True(_game.Get(() => music.IsDisposed));
        Assert.Equal(260, _game.Get(() => results.TextInfoDictionary["winner"].Position.X));
        Assert.Equal(("1 / 0", "0 / 1"), (Hud("leftBoardRecord"), Hud("rightBoardRecord")));

        // A: a rematch, the trial's second game, which the player loses. Then B: the trial is over.
        Button(A);
        _game.WaitFor<TwoBoardPlayScreen>(300);
        results = Lose(0);
        Assert.Equal(260, _game.Get(() => results.TextInfoDictionary["loser"].Position.X));
        Assert.Equal(("1 / 1", "1 / 1"), (Hud("leftBoardRecord"), Hud("rightBoardRecord")));
        Button(B);
        _pad.SkipTips();
        _game.WaitFor<TrialEndScreen>(60);
        _game.Do(() => _game.Game.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Main Menu", true, _game.Game.GraphicsDeviceManager));
        _pad.SkipTips();
        _game.WaitFor<MainMenu>();
    }

    [Fact]
    public void PauseMenuResumesRestartsAndQuits()
    {
        TwoBoardPlayScreen play = StartQuickPlay();
        BoardComponent me = Boards[0];
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.BallsControlFall, 600);
        Cue music = _game.Get(() => Field<Cue>(GameManager.Instance, "_gameMusic"));
        Vector2 Pair() => _game.Get(() => me.ControlledFallGroup.Balls[0].BallSpriteInfo.Position);

        // Enter pauses: the match and its music stand still. Resume carries on.
        _game.Press(Keys.Enter);
        _game.WaitFor<PauseMenu>(120);
        Vector2 paused = Pair();
        _game.Step(40);
        Assert.Equal(paused, Pair());
        Assert.True(_game.Get(() => GameManager.Instance.Paused && music.IsPaused));
        Choose(0);
        _game.WaitFor<TwoBoardPlayScreen>(120);
        _game.Step(40);
        Assert.True(_game.Get(() => !GameManager.Instance.Paused && music.IsPlaying && !music.IsPaused));
        Assert.True(Pair().Y > paused.Y);

        // Restart, confirmed: a fresh match on the same screen, the trial's second game.
        _game.Do(() => Lay(me, 11, "BXRXGX"));
        Button(Start);
        _game.WaitFor<PauseMenu>(120);
        Choose(1);
        _game.WaitFor<Prompt>(120);
        Button(A);
        _game.WaitFor<TwoBoardPlayScreen>(120);
        Assert.Same(play, _game.Screen);
        Assert.True(_game.Get(() => me.Grid.GridTiles.All(t => t.Object == null) && !GameManager.Instance.Paused));
        Assert.Equal(2, _game.Get(() => _game.Game.TrialGamesPlayed));

        _game.Do(() => _game.Game.TrialGamesPlayed = 0);
        QuitToMainMenu();
        // The quit match's pad controller takes no more input.
        Delegate input = _game.Get(() => Field<Delegate>(_game.Game.InputManager, "HandleInputEvent"));
        Assert.DoesNotContain(input.GetInvocationList(), h => h.Target is PlayerController);
    }

    [Fact]
    public void DebugOverlayMarksTheMatchLights()
    {
        StartQuickPlay();
        BoardComponent me = Boards[0];
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.BallsControlFall, 600);
        _game.Do(() => Lay(me, 11, "YY...."));
        _pad.Drop(me);
        _game.StepUntil(() => me.ConnectionGroups.Count > 0, 30);

        // The light of the two golds' group, found by the light manager, is marked where the balls are.
        Color[] Overlay(bool on) => _game.Get(() =>
        {
            var device = _game.Game.GraphicsDevice;
            using var target = new RenderTarget2D(device, 1280, 720);
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            DebugManager.Instance.LoadContent();
            DebugManager.Instance.DebugBoard = on;
            DebugManager.Instance.Draw(new GameTime());
            DebugManager.Instance.DebugBoard = false;
            device.SetRenderTarget(null);
            var pixels = new Color[1280 * 720];
            target.GetData(pixels);
            return pixels;
        });
        Vector2 at = _game.Get(() => me.Grid.GetTileByGridCoords(0, 11).GetWorldPosition(me.Grid));
        var lights = new List<SynapseGaming.LightingSystem.Lights.BaseLight>();
        _game.Do(() => _game.Game.SceneInterfaceController.CurrentInterface.LightManager.Find(lights, SynapseGaming.LightingSystem.Core.ObjectFilter.All));
        Assert.Contains(_game.Get(() => me.ConnectionGroups[0].Light), lights);
        bool Marked(Color[] p) => Enumerable.Range(0, 30).Any(dy => Enumerable.Range(0, 30).Any(dx => p[((int)at.Y + dy) * 1280 + (int)at.X + dx] != Color.Black));
        Assert.False(Marked(Overlay(false)));
        Assert.True(Marked(Overlay(true)));
        Assert.Single(_game.Game.Components.OfType<FrameRateCounter>());
        QuitToMainMenu();
    }

    /// <summary>OK on prompts, Start on loading screens, until the title screen is up.</summary>
    [Fact]
    public void ArcadeFromAStartingLevelToTheRank()
    {
        // The full game, a gamer signed in on the pad: the sign-in change sends the game back to
        // the title, whose full-game path (autosave warning, storage) leads to the main menu.
        _game.Do(() => { Guide.SetTrialModeForTests(false); SignedInGamer.SignIn(PlayerIndex.One, "Tester"); });
        _pad.ToTitle();
        _game.PressUntil(Keys.Enter, () => _game.Screen is Prompt);
        Button(A);
        _game.WaitFor<MainMenu>();

        // Single Player, Arcade Mode: the stick sets the starting level, from 1 up to 20 at most.
        StartingDifficultyScreen Levels()
        {
            _game.Press(Keys.A);
            _game.WaitFor<SinglePlayerMenu>();
            _game.PressUntil(Keys.Down, () => _game.Screen.Menu.HighlightedEntry == 1);
            _game.Press(Keys.A);
            return _game.WaitFor<StartingDifficultyScreen>(120);
        }
        TwoBoardPlayScreen Play()
        {
            Button(A);
            _game.StepUntil(() => Loading?.TextInfoDictionary["screenName"].Text == "Press Start To Play", 600);
            Button(Start);
            return _game.WaitFor<TwoBoardPlayScreen>(300);
        }
        StartingDifficultyScreen levels = Levels();
        string Level() => _game.Get(() => levels.TextInfoDictionary["startingLevel"].Text);
        Assert.Equal("1", Level());
        Axis(LeftX, 32767, 180);
        Assert.Equal("20", Level());
        Axis(LeftX, -32767, 3);
        Assert.Equal("19", Level());
        TwoBoardPlayScreen play = Play();
        string Com() => _game.Get(() => play.TextInfoDictionary["rightBoardGamertag"].Text);
        GameManager game = _game.Get(() => GameManager.Instance);
        Assert.Equal((GameManager.GameTypeEnum.Arcade, 1, 19, "LEVEL 1"), _game.Get(() => (game.GameType, game.CurrentArcadeLevel, game.CurrentArcadeDifficultyLevel, Com())));

        // A won level: the next level counts down; A goes on to level 2.
        MatchResultsScreen results = Lose(1);
        Assert.True(_game.Get(() => results.DynamicSpriteInfoDictionary.ContainsKey("nextLevelScreen")));
        Button(A);
        _game.WaitFor<TwoBoardPlayScreen>(120);
        Assert.Equal((2, "LEVEL 2"), _game.Get(() => (game.CurrentArcadeLevel, Com())));

        // A lost level: continue counts down from 10; A retries the level.
        results = Lose(0);
        Assert.Equal("10", _game.Get(() => results.DynamicSpriteInfoDictionary.ContainsKey("continueScreen") ? results.TextInfoDictionary["timerText"].Text : null));
        Button(A);
        _game.WaitFor<TwoBoardPlayScreen>(120);
        Assert.Equal((2, 1), _game.Get(() => (game.CurrentArcadeLevel, game.NumRetries)));

        // Winning the last level: congratulations, then (A skips ahead) the final score, a new
        // high score for the gamer and its rank.
        _game.Do(() => game.CurrentArcadeLevel = MatchResultsScreen.MAX_ARCADE_LEVEL);
        results = Lose(1);
        Assert.Equal("Congratulations!", _game.Get(() => results.TextInfoDictionary["congratulationsText"].Text));
        _pad.PressUntil(A, () => results.TextInfoDictionary.ContainsKey("score"));
        _pad.PressUntil(A, () => results.TextInfoDictionary.ContainsKey("rankNumber"));
        StatManagerComponent stats = _game.Game.StatManagerComponent;
        Assert.Equal(_game.Get(() => Field<int>(results, "_finalScore")), _game.Get(() => stats.GetArcadeHighScore(0)));
        Assert.Equal(_game.Get(() => stats.GetArcadeRank().ToString()), _game.Get(() => results.TextInfoDictionary["rankNumber"].Text));
        _pad.PressUntil(B, () => Loading != null);
        _pad.SkipTips();
        _game.WaitFor<MainMenu>();

        // Losing the last level, from a new game at level 1: B gives up the continue for the
        // stats, A skips to their end. 20 levels reached before a retry and 20 reached make
        // 400000, with no completion bonus.
        Levels();
        Play();
        _game.Do(() => GameManager.Instance.CurrentArcadeLevel = MatchResultsScreen.MAX_ARCADE_LEVEL);
        results = Lose(0);
        _pad.PressUntil(B, () => results.DynamicSpriteInfoDictionary.ContainsKey("arcadeStats"));
        _pad.PressUntil(A, () => results.TextInfoDictionary.ContainsKey("finalScore"));
        Assert.Equal(("0", "400000"), _game.Get(() => (results.TextInfoDictionary["arcadeCompletionBonus"].Text, results.TextInfoDictionary["finalScore"].Text)));
        _pad.PressUntil(B, () => Loading != null);
        _pad.SkipTips();
        _game.WaitFor<MainMenu>();
        _pad.ToTrialMainMenu();
    }
}
