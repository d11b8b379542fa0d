/*
 * Checks that the game starts in trial mode, reaches the main menu and uses a 1280-pixel-wide
 * viewport.
 */
using Microsoft.Xna.Framework.GamerServices;
using WeltaLia;

namespace BeamMachine.Tests;

[Collection("game")]
public class StartTests
{
    private readonly GameFixture _game;

    public StartTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void StartsAsTrialAndReachesMainMenu()
    {
        Assert.True(_game.Get(() => Guide.IsTrialMode));
        Assert.IsType<MainMenu>(_game.Screen);
        Assert.Equal(1280, _game.Get(() => _game.Game.GraphicsDevice.Viewport.Width));
    }
}
