using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using static BeamMachine.BoardComponent.BoardState;

namespace BeamMachine.Tests;

/// <summary>
/// The board's rules, in a real Quick Play match whose boards are emptied, laid out by hand and
/// then run through their own state machine (BoardComponent.Update) without waiting real time.
/// Rows are written left to right: B R G P Y for the colours, X for gray, '.' for empty.
/// </summary>
[Collection("game")]
public class BoardRulesTests
{
    private const string Kinds = "BRGPY";
    private static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
    private static int _keys;
    private readonly GameFixture _game;

    public BoardRulesTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void LinksMergeGroupsOfFourBreakWithTheirGrayNeighboursAndGrayDropsFillEveryColumn()
    {
        InMatch(Settings.DifficultyEnum.Medium, b =>
        {
            BoardComponent board = b[0];
            Lay(board, 10, "BXB..X");
            Lay(board, 11, "RR.RRX");
            Run(board, CheckConnections, UpdateScore);
            // Two red pairs, no group of four; gray balls never link.
            Assert.Equal(new[] { 2, 2 }, board.ConnectionGroups.Select(g => g.NumBalls));

            // The middle red joins both pairs into one group of five, which breaks with the gray
            // balls touching it; the balls above the gaps fall, the untouched gray (5,10) too.
            Lay(board, 11, "..R...");
            Run(board, CheckConnections, DropBalls);
            Assert.Equal(new[] { "......", "B.B..X" }, Rows(board, 10, 11));
            Assert.Empty(board.ConnectionGroups);

            // 850 points queue eight gray balls: a full row of six and two in distinct columns.
            board.BallSpawnController.SpawnGrayBalls(850);
            Assert.Equal(8, board.GrayBalls.Count);
            Run(board, UpdateScore, DropBalls);
            Assert.Empty(board.GrayBalls);
            string[] columns = Enumerable.Range(0, 6).Select(x => new string(Rows(board, 0, 11).Select(r => r[x]).ToArray())).ToArray();
            // Nothing hangs over a gap, and every column took one or two of the eight.
            Assert.All(columns, c => Assert.Matches("^\\.*[^.]+$", c));
            int[] before = { 1, 0, 1, 0, 0, 1 };
            Assert.Equal(new[] { 1, 1, 1, 1, 2, 2 }, columns.Select((c, x) => c.Trim('.').Length - before[x]).Order());
        });
    }

    [Fact]
    public void ChainStepsMultiplyTheComboAndTheTurnSendsGrayBallsBeforeTheScoreModifier()
    {
        InMatch(Settings.DifficultyEnum.Hard, b =>
        {
            for (int y = 6; y < 10; y++)
                Lay(b[0], y, "....G.");
            Lay(b[0], 10, "...BGB");
            Lay(b[0], 11, "RRRRBB");
            Run(b[0], CheckConnections, DropBalls);
            // Step 1: red 4 and green 5 give 100 + (200 + 50). The blue that falls completes a
            // second step: 100 x 2². Turn 750 sends 7 gray balls; Hard doubles only the score.
            ScoreManager s = b[0].ScoreManager;
            Assert.Equal(7, b[1].GrayBalls.Count);
            Assert.Equal((1500, 1500, 2, 0), (s.Score, s.HighestTurnScore, s.MostCombos, s.TurnScore));
            Assert.Equal("2x", b[0].Screen.TextInfoDictionary["comboText1"].Text);
            Assert.All(Rows(b[0], 0, 11), r => Assert.Equal("......", r));

            // Stats of the guest on pad 0: a win then a loss; best scores only ever rise.
            var stats = new StatManagerComponent();
            stats.InitializeProfileStatData(GameManager.Instance.ControllerIndexes[0]);
            b[0].InitializeWin();
            stats.UpdateProfileStatData();
            s.Score = 200;
            b[0].InitializeLoss();
            stats.UpdateProfileStatData();
            ProfileStatData p = stats.NoProfileStatData[GameManager.Instance.ControllerIndexes[0]];
            Assert.Equal((1, 1, 0, 1, 1500, 1500, 2), (p.Wins, p.Losses, p.WinStreak, p.LoseStreak, p.QuickPlayHighScore, p.HighestTurnScore, p.MostCombos));
        });
    }

    [Fact]
    public void ThePairTurnsRoundItsMainBallKicksOffTheWallAndSplitsWhenOneSideLands()
    {
        InMatch(Settings.DifficultyEnum.Medium, b =>
        {
            // Every board speeds up by 0.9 once the Medium interval (40 s) has passed; a fall
            // interval under 0.01 s is refused.
            float interval = b[1].Controller.ControlledFallInterval;
            b[1].Controller.ControlledFallInterval = 0.005f;
            GameManager.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(41)));
            GameManager.Instance.Update(Frame);
            Assert.Equal(interval * 0.9f, b[1].Controller.ControlledFallInterval, 5);

            BoardComponent board = b[0];
            Run(board, DropBalls, BallsControlFall);
            ControlledFallGroup pair = board.ControlledFallGroup;
            BallComponent main = pair.Balls[0], second = pair.Balls[1];
            Vector2 tile = board.Grid.TileSize;
            var pad = new Pad(board);
            Assert.Equal((Direction.Up, new Vector2(0, -tile.Y)), (pair.SecondBallDirection, Offset(main, second)));
            foreach (Direction dir in new[] { Direction.Right, Direction.Down, Direction.Left, Direction.Up })
            {
                pad.Rotate(Direction.Right);
                Vector2 step = dir == Direction.Right ? Vector2.UnitX : dir == Direction.Left ? -Vector2.UnitX : dir == Direction.Down ? Vector2.UnitY : -Vector2.UnitY;
                Assert.Equal((dir, step * tile), (pair.SecondBallDirection, Offset(main, second)));
                Assert.Equal(Math.Max(main.BallSpriteInfo.Position.Y, second.BallSpriteInfo.Position.Y), pair.BottomBallPosition.Y);
            }
            for (int i = 0; i < 5; i++)
                pad.Move(Direction.Right);
            Assert.Equal(5, Column(board, main));
            // No room to turn right at the wall: ball 1 takes ball 0's place and ball 0 steps left.
            pad.Rotate(Direction.Right);
            Assert.Equal((Direction.Right, 4, 5), (pair.SecondBallDirection, Column(board, main), Column(board, second)));

            // Ball 1 lands on the gray stack; ball 0 splits off and falls on to the floor.
            for (int y = 6; y < 12; y++)
                Lay(board, y, ".....X");
            Run(board, BallsControlFall, DropBalls);
            Assert.Same(second, board.Grid.GetTileByGridCoords(5, 5).Object);
            Assert.Same(main, board.Grid.GetTileByGridCoords(4, 11).Object);
            Assert.Equal(board.Grid.GetTileByGridCoords(4, 11).GetWorldPosition(board.Grid), main.BallSpriteInfo.Position);
        });
    }

    [Fact]
    public void TheComputerAimsAtTheTileTouchingMostBallsOfItsPairElseAtTheLowestFreeTile()
    {
        InMatch(Settings.DifficultyEnum.Hard, b =>
        {
            BoardComponent board = b[1];
            var ai = (AIController)board.Controller;
            Lay(board, 9, "..R...");
            Lay(board, 10, "B.R...");
            Lay(board, 11, "BBR.R.");
            Run(board, CheckConnections, UpdateScore);

            // (1,10) touches the blue group of three from two sides, but the pair is red and gold:
            // (3,11) touches the red group of three and the lone red, four in all.
            Aim(board, ai, BallType.Red, BallType.Gold);
            TargetTile target = ai.TargetTiles[0];
            Assert.Equal(new Vector2(3, 11), target.GridPosition);
            Assert.Equal((BallType.Red, 4), (target.AdjacentBallTargetData[0].BallType, target.AdjacentBallTargetData[0].BallCount));

            // Nothing matches gold: the lowest of the set-aside tiles is the target.
            Aim(board, ai, BallType.Gold, BallType.Gold);
            Assert.Equal(11, Assert.Single(ai.TargetTiles).GridPosition.Y);
            Assert.NotEmpty(ai.RemovedTargetTiles);
        });
    }

    [Fact]
    public void OnHardTheComputerMovesABlockedClawToTheColumnWithMostRoomPreferringItsPairsColour()
    {
        InMatch(Settings.DifficultyEnum.Hard, b =>
        {
            // Column 3, the claw's, is full; the others have 2, 4, -, 10, 6 and 8 empty rows, and
            // the ball on top of column 5 is red.
            BoardComponent board = b[1];
            var ai = (AIController)board.Controller;
            int[] top = { 2, 4, 0, 10, 6, 8 };
            for (int y = 0; y < 12; y++)
                Lay(board, y, new string(top.Select((t, x) => y < t ? '.' : x == 4 && y == t ? 'R' : 'X').ToArray()));
            int Claw(BallType main)
            {
                board.BallSpawnController.ActiveClaw.MainBall.Type = main;
                board.BallSpawnController.ActiveClaw.SecondaryBall.Type = BallType.Gold;
                ai.ResetController();
                ai.Update(0);
                return (int)typeof(AIController).GetField("_clawColumn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ai);
            }
            Assert.Equal(4, Claw(BallType.Blue));
            Assert.Equal(5, Claw(BallType.Red));
        });
    }

    /// <summary>Reaches the protected moves the pads drive.</summary>
    private sealed class Pad : Controller
    {
        public Pad(BoardComponent board) : base(board, board.ControlledFallGroup, board.Grid.TileSize.Y / 2)
        {
        }

        public void Rotate(Direction dir)
        {
            _timeSinceLastRotation = 1;
            _AttemptRotate(dir);
        }

        public void Move(Direction dir)
        {
            _timeSinceLastControlledHorizontalMove = 1;
            _AttemptHorizontalMove(dir);
        }
    }

    private static Vector2 Offset(BallComponent main, BallComponent second) =>
        second.BallSpriteInfo.Position - main.BallSpriteInfo.Position;

    private static int Column(BoardComponent board, BallComponent ball) =>
        (int)((ball.BallSpriteInfo.Position.X - board.TopLeftBoardExtent.X) / board.Grid.TileSize.X);

    private static void Aim(BoardComponent board, AIController ai, BallType main, BallType second)
    {
        board.BallSpawnController.ActiveClaw.MainBall.Type = main;
        board.BallSpawnController.ActiveClaw.SecondaryBall.Type = second;
        ai.ResetBoardScan();
        ai.ScanBoard();
        ai.SelectTarget();
    }

    private static void Lay(BoardComponent board, int y, string row)
    {
        for (int x = 0; x < row.Length; x++)
        {
            if (row[x] == '.')
                continue;
            var ball = new BallComponent { Type = row[x] == 'X' ? BallType.Gray : (BallType)Kinds.IndexOf(row[x]), Key = "rulesBall" + _keys++ };
            ball.BallSpriteInfo.SpriteName = ball.Type + "Ball";
            ball.BallSpriteInfo.Position = board.Grid.GetTileByGridCoords(x, y).GetWorldPosition(board.Grid);
            board.Screen.DynamicSpriteInfoDictionary.Add(ball.Key, ball.BallSpriteInfo);
            ball.JustMoved = true;
            board.PlaceBallInGrid(ball);
        }
    }

    private static string[] Rows(BoardComponent board, int first, int last) =>
        Enumerable.Range(first, last - first + 1).Select(y => new string(Enumerable.Range(0, 6).Select(x =>
            board.Grid.GetTileByGridCoords(x, y).Object is BallComponent ball ? (ball.Type == BallType.Gray ? 'X' : Kinds[(int)ball.Type]) : '.').ToArray())).ToArray();

    /// <summary>Sets the state, then updates the board frame by frame until it reaches another.</summary>
    private static void Run(BoardComponent board, BoardComponent.BoardState from, BoardComponent.BoardState until)
    {
        board.CurrentState = from;
        for (int i = 0; i < 5000 && board.CurrentState != until; i++)
            board.Update(Frame);
        Assert.Equal(until, board.CurrentState);
    }

    /// <summary>
    /// Main menu → Single Player → Quick Play at the given difficulty; runs the body on the game
    /// thread with both boards paused and empty, then quits to the main menu as the pause menu
    /// does and restores the difficulty and the trial game count.
    /// </summary>
    private void InMatch(Settings.DifficultyEnum difficulty, Action<BoardComponent[]> body)
    {
        BeamMachineGame g = _game.Game;
        var (saved, played) = _game.Get(() => (g.Settings.Difficulty, g.TrialGamesPlayed));
        try
        {
            _game.Do(() => g.Settings.Difficulty = difficulty);
            _game.Press(Keys.A);
            _game.WaitFor<SinglePlayerMenu>();
            _game.Press(Keys.A);
            _game.StepUntil(() => g.SceneInterfaceController.LoadingScreen?.TextInfoDictionary["screenName"].Text == "Press Start To Play");
            _game.Do(() => g.SceneInterfaceController.CleanupLoadingScreen());
            _game.WaitFor<TwoBoardPlayScreen>();
            _game.Do(() =>
            {
                BoardComponent[] boards = GameManager.Instance.Boards.ToArray();
                foreach (BoardComponent board in boards)
                {
                    board.CurrentState = Paused;
                    board.ClearControlledFallGroup(true);
                    board.ClearFallGroups();
                    board.ClearConnections();
                    board.ClearBallsFromGrid();
                    board.TilesToCheck.Clear();
                }
                body(boards);
            });
        }
        finally
        {
            _game.Do(() =>
            {
                g.Settings.Difficulty = saved;
                g.TrialGamesPlayed = played;
                g.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("Main Menu", true, g.GraphicsDeviceManager);
            });
            _game.WaitFor<MainMenu>();
        }
    }
}
