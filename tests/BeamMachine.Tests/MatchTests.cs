using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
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
    private const string Sdl = "libSDL2-2.0.so.0";
    [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
    [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);
    [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
    [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
    [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
    private const int A = 0, B = 1, Start = 6, LeftShoulder = 9, RightShoulder = 10, DPadUp = 11, LeftX = 0, LeftY = 1, TriggerLeft = 4, TriggerRight = 5;

    private readonly GameFixture _game;
    private int _index;
    private IntPtr _pad;

    public MatchTests(GameFixture game)
    {
        _game = game;
        _game.Do(() =>
        {
            _game.Game.TrialGamesPlayed = 0;
            _index = SDL_JoystickAttachVirtual(1, 6, 21, 0);
            _pad = SDL_JoystickOpen(_index);
        });
        _game.StepUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected, 30);
    }

    public void Dispose()
    {
        _game.Do(() =>
        {
            Guide.SetTrialModeForTests(true);
            SDL_JoystickClose(_pad);
            SDL_JoystickDetachVirtual(_index);
        });
        _game.Step(5);
    }

    private void Button(int button)
    {
        _game.Do(() => SDL_JoystickSetVirtualButton(_pad, button, 1));
        _game.Step(2);
        _game.Do(() => SDL_JoystickSetVirtualButton(_pad, button, 0));
        _game.Step(2);
    }

    private void Axis(int axis, short value, int frames)
    {
        _game.Do(() => SDL_JoystickSetVirtualAxis(_pad, axis, value));
        _game.Step(frames);
        _game.Do(() => SDL_JoystickSetVirtualAxis(_pad, axis, 0));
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

    /// <summary>Start pauses; up wraps to Quit to Main Menu; A confirms; the loading screen's tips lead to the main menu.</summary>
    private void QuitToMainMenu()
    {
        Button(Start);
        _game.WaitFor<PauseMenu>(120);
        MenuSystem menu = _game.Screen.Menu;
        int last = _game.Get(() => menu.MenuEntries.Count - 1);
        for (int i = 0; i < 10 && _game.Get(() => menu.HighlightedEntry) != last; i++)
        {
            Button(DPadUp);
            _game.Step(10);
        }
        Button(A);
        _game.WaitFor<Prompt>(120);
        Button(A);
        _game.StepUntil(() => Loading != null, 120);
        _game.WaitFor<MainMenu>();
    }

    private static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

    private static int _keys;

    /// <summary>Lays balls on a board as a landed pair leaves them: rows of B R G P Y (colours) and X (gray), '.' empty.</summary>
    private static void Lay(BoardComponent board, int y, string row)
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

    /// <summary>Holds the stick down until the player's pair has landed.</summary>
    private void Drop()
    {
        _game.Do(() => SDL_JoystickSetVirtualAxis(_pad, LeftY, 32767));
        _game.StepUntil(() => Boards[0].CurrentState != BoardComponent.BoardState.BallsControlFall, 300);
        _game.Do(() => SDL_JoystickSetVirtualAxis(_pad, LeftY, 0));
    }

    /// <summary>Once the board waits for its next pair, fills it with gray balls up to the top: the pair can't come in.</summary>
    private MatchResultsScreen Lose(int board)
    {
        if (board == 0)
        {
            _game.StepUntil(() => Boards[0].CurrentState == BoardComponent.BoardState.BallsControlFall, 600);
            Drop();
        }
        _game.StepUntil(() => Boards[board].CurrentState == BoardComponent.BoardState.DropBalls, 1200);
        _game.Do(() => { for (int y = 0; y < 12; y++) Lay(Boards[board], y, "XXXXXX"); });
        return _game.WaitFor<MatchResultsScreen>(600);
    }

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
        
        // A red pair lands beside two reds, under two blues: the four reds break, the blues fall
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
        Drop();
        _game.StepUntil(() => me.ConnectionGroups.Count == 4, 30);
        ConnectionGroup gold = _game.Get(() => me.ConnectionGroups.Single(g => g.NumBalls == 2 && ((BallComponent)g.Connections[0].Tiles[0].Object).Type == BallType.Gold));
        Cue hum = _game.Get(() => Field<Cue>(gold.Connections[0], "_hum"));
        Assert.True(_game.Get(() => hum.IsPlaying));
        var lights = new List<SynapseGaming.LightingSystem.Lights.BaseLight>();
        _game.Do(() => _game.Game.SceneInterfaceController.CurrentInterface.LightManager.Find(lights, SynapseGaming.LightingSystem.Core.ObjectFilter.All));
        Assert.Contains(gold.Light, lights);

        // The break: glass, smoke and sparks fly, and end with their lifetime.
        var groupings = _game.Get(() => _game.Game.ParticleManager.ParticleGroupings);
        int Live(string name) => _game.Get(() => Field<ParticleSystem.Particle[]>(groupings[name], "particles").Count(p => p.Active));
        _game.StepUntil(() => me.CurrentState == BoardComponent.BoardState.BallsFall, 120);
        Assert.All(new[] { "glass", "smoke", "spark" }, n => Assert.True(Live(n) > 0, n));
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
        _game.StepUntil(() => Loading?.TextInfoDictionary.ContainsKey("tipBody") == true, 120);
        _game.StepUntil(() => _game.Game.SceneInterfaceController.CanSkipTips, 600);
        Button(Start);
        _game.WaitFor<TrialEndScreen>(60);
        _game.Do(() => _game.Game.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Main Menu", true, _game.Game.GraphicsDeviceManager));
        _game.StepUntil(() => Loading != null && _game.Game.SceneInterfaceController.CanSkipTips, 600);
        Button(Start);
        _game.WaitFor<MainMenu>();
    }
}
