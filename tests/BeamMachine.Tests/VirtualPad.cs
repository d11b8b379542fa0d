using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using WeltaLia;

namespace BeamMachine.Tests;

/// <summary>
/// One of SDL's virtual game controllers, made in the test process on the game's thread. MonoGame's
/// GamePad reads it as the next free PlayerIndex, so its input goes through the game's InputManager.
/// Buttons and axes use SDL's game controller numbering (A 0, B 1, Start 6; left stick X 0, Y 1).
/// </summary>
public sealed class VirtualPad : IDisposable
{
    private const string Sdl = "libSDL2-2.0.so.0";
    [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
    [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);
    [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
    [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
    [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    private readonly GameFixture _game;
    private int _index;
    private IntPtr _joystick;

    public VirtualPad(GameFixture game)
    {
        _game = game;
        // Type 1 is a game controller: 6 axes, 21 buttons.
        game.Do(() => _joystick = SDL_JoystickOpen(_index = SDL_JoystickAttachVirtual(1, 6, 21, 0)));
    }

    public void Set(int button, bool down) => _game.Do(() => SDL_JoystickSetVirtualButton(_joystick, button, (byte)(down ? 1 : 0)));

    public void Axis(int axis, short value) => _game.Do(() => SDL_JoystickSetVirtualAxis(_joystick, axis, value));

    /// <summary>Holds the button down for two frames, then lets it go for two.</summary>
    public void Press(int button)
    {
        Set(button, true);
        _game.Step(2);
        Set(button, false);
        _game.Step(2);
    }

    /// <summary>Presses the button every few frames until the condition holds.</summary>
    public void PressUntil(int button, Func<bool> condition, int maxPresses = 20)
    {
        for (int i = 0; i < maxPresses && !_game.Get(condition); i++)
        {
            Press(button);
            _game.Step(10);
        }
        Assert.True(_game.Get(condition));
    }

    /// <summary>Holds the stick down until the board's falling pair has landed.</summary>
    public void Drop(BoardComponent board)
    {
        Axis(1, 32767);
        _game.StepUntil(() => board.CurrentState != BoardComponent.BoardState.BallsControlFall, 300);
        Axis(1, 0);
    }

    /// <summary>Waits until a loading screen's tips can be skipped, then presses Start.</summary>
    public void SkipTips()
    {
        SceneInterfaceController controller = _game.Game.SceneInterfaceController;
        _game.StepUntil(() => controller.LoadingScreen?.TextInfoDictionary.ContainsKey("tipBody") == true, 120);
        _game.StepUntil(() => controller.CanSkipTips, 600);
        Press(6);
    }

    /// <summary>
    /// Answers each prompt with A and leaves each loading screen's tips with Start until the title
    /// screen shows on its own.
    /// </summary>
    public void ToTitle()
    {
        SceneInterfaceController controller = _game.Game.SceneInterfaceController;
        for (int i = 0; i < 300 && !_game.Get(() => _game.Screen is TitleScreen && controller.Prompt == null && controller.LoadingScreen == null); i++)
        {
            if (_game.Get(() => controller.Prompt != null))
                Press(0);
            else if (_game.Get(() => controller.LoadingScreen != null && controller.CanSkipTips))
                Press(6);
            else
                _game.Step();
        }
        Assert.IsType<TitleScreen>(_game.Screen);
    }

    /// <summary>
    /// Back to the trial's main menu, not saving and with nobody signed in on pad 1, through the
    /// title screen.
    /// </summary>
    public void ToTrialMainMenu()
    {
        _game.Do(() =>
        {
            Guide.SetTrialModeForTests(true);
            _game.Game.DoSaveGame = false;
            SignedInGamer.SignOut(PlayerIndex.One);
        });
        ToTitle();
        _game.PressEnterToMainMenu();
    }

    public void Dispose() => _game.Do(() => { SDL_JoystickClose(_joystick); SDL_JoystickDetachVirtual(_index); });
}
