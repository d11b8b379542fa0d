using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using BeamMachine;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BeamMachine.Tests;

/// <summary>
/// Starts the real game once, on a thread of its own (the window's GL context lives there), and
/// steps it frame by frame the way MonoGame's own run loop does: SDL events, one Tick, then the
/// actions other threads queued for the UI thread.
/// </summary>
public sealed class GameFixture : IDisposable
{
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetNativeEnv(string name, string value, int overwrite);

    private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
    private readonly Thread _thread;
    private Action _pumpEvents, _runUiThreadActions;
    private List<Keys> _keys;

    public BeamMachineGame Game { get; private set; }
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("beam-data").FullName;

    public GameFixture()
    {
        // Saves go to a fresh folder; OpenAL plays to no device where the machine has none.
        SetNativeEnv("XDG_DATA_HOME", DataFolder, 1);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        if (!Directory.Exists("/dev/snd"))
            SetNativeEnv("ALSOFT_DRIVERS", "null", 1);

        _thread = new Thread(() => { foreach (Action a in _work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        _thread.Start();
        Do(() =>
        {
            Game = new BeamMachineGame();
            Game.RunOneFrame();
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            _pumpEvents = (Action)Delegate.CreateDelegate(typeof(Action), platform, "SdlRunLoop");
            _runUiThreadActions = (Action)typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static).CreateDelegate(typeof(Action));
            _keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        });

        // Every test starts from the main menu of the trial game, with nobody signed in, and
        // leaves the game there.
        WaitFor<TitleScreen>();
        PressEnterToMainMenu();
    }

    /// <summary>From the title screen of the trial, Enter until the main menu is active.</summary>
    public void PressEnterToMainMenu()
    {
        PressUntil(Keys.Enter, () => Screen is MainMenu);
        WaitFor<MainMenu>();
    }

    /// <summary>The current screen of the current screen group.</summary>
    public Screen Screen => Get(() => Game.SceneInterfaceController?.CurrentInterface?.ScreenManager.CurrentScreen);

    /// <summary>Steps until a screen of type T is the active screen, and returns it.</summary>
    public T WaitFor<T>(int maxFrames = 1200) where T : Screen
    {
        StepUntil(() => Screen is T && Screen.CurrentState == Screen.ScreenState.Active, maxFrames);
        return (T)Screen;
    }

    /// <summary>Presses the key once a few frames until the condition holds.</summary>
    public void PressUntil(Keys key, Func<bool> condition, int maxPresses = 20)
    {
        for (int i = 0; i < maxPresses && !Get(condition); i++)
        {
            Press(key);
            Step(10);
        }
        Assert.True(Get(condition));
    }

    /// <summary>Runs the action on the game's thread and waits for it.</summary>
    public void Do(Action action)
    {
        if (Thread.CurrentThread == _thread)
        {
            action();
            return;
        }
        Exception error = null;
        using var done = new ManualResetEventSlim();
        _work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
        done.Wait();
        if (error != null)
            throw new AggregateException(error);
    }

    public T Get<T>(Func<T> func)
    {
        T result = default;
        Do(() => result = func());
        return result;
    }

    public void Step(int frames = 1)
    {
        Do(() =>
        {
            for (int i = 0; i < frames; i++)
            {
                _pumpEvents();
                Game.Tick();
                _runUiThreadActions();
            }
        });
    }

    /// <summary>Steps until the condition holds; fails after the given number of frames.</summary>
    public void StepUntil(Func<bool> condition, int maxFrames = 1200)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (Get(condition))
                return;
            Step();
        }
        throw new TimeoutException("condition not reached in " + maxFrames + " frames");
    }

    /// <summary>Holds a key down for two frames, then releases it, as a press on the keyboard.</summary>
    public void Press(Keys key)
    {
        Do(() => _keys.Add(key));
        Step(2);
        Do(() => _keys.Remove(key));
        Step();
    }

    public void Dispose()
    {
        _work.CompleteAdding();
        _thread.Join(5000);
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
