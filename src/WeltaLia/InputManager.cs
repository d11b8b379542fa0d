/*
 * Polls keyboard and gamepad state for four players once per Update. It keeps the previous frame's
 * state beside the current one, so the query methods can detect presses and releases as edges
 * between the two. After polling, Update routes one HandleInputEventArgs to a single receiver: an
 * open prompt's menu first, otherwise a loading screen, otherwise the HandleInput subscribers.
 * While CanHandleInput is false, polling is skipped and both state arrays stay frozen.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BeamMachine;

namespace WeltaLia
{
    /// <summary>
    /// Custom EventArgs subclass that allows events to query input and have the input routed to whoever is subscribed.
    /// </summary>
    public class HandleInputEventArgs : EventArgs
    {
        /// <summary>
        /// The current GameTime
        /// </summary>
        public GameTime GameTime { get; set; }
    }

    public class InputManager
    {
        /// <summary>
        /// This is the array size for per-player state; indices 0 to 3 are cast straight to
        /// PlayerIndex One to Four.
        /// </summary>
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// An entry is set to true the first time its pad reports connected and is never reset in
        /// this class.
        /// </summary>
        public readonly Boolean[] GamePadWasConnected;

        //Publisher event
        EventHandler<HandleInputEventArgs> HandleInputEvent;

        public event EventHandler<HandleInputEventArgs> HandleInput
        {
            add
            {
                EventHandler<HandleInputEventArgs> oldHandler;
                EventHandler<HandleInputEventArgs> assumedHandler;
                // Subscribes without a lock: it reads the current delegate, builds the combined
                // one, and swaps it in only if the field still holds what was read. If another
                // thread changed the field meanwhile, CompareExchange returns that other value and
                // the loop retries.
                do
                {
                    oldHandler = HandleInputEvent;
                    EventHandler<HandleInputEventArgs> newHandler =
                        (EventHandler<HandleInputEventArgs>)System.Delegate.Combine(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<EventHandler<HandleInputEventArgs>>(
                        ref HandleInputEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
            remove
            {
                EventHandler<HandleInputEventArgs> oldHandler;
                EventHandler<HandleInputEventArgs> assumedHandler;
                // Uses the same retry loop as add, with Delegate.Remove; removing a handler that
                // is not subscribed leaves the list unchanged.
                do
                {
                    oldHandler = HandleInputEvent;
                    EventHandler<HandleInputEventArgs> newHandler =
                        (EventHandler<HandleInputEventArgs>)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<EventHandler<HandleInputEventArgs>>(
                        ref HandleInputEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
        }

        internal bool CanHandleInput
        {
            // True when something can receive input (a subscriber, a prompt or a loading screen)
            // and no save is in progress.
            get { return (HandleInputEvent != null|| BeamMachineGame.Instance.SceneInterfaceController.Prompt != null || BeamMachineGame.Instance.SceneInterfaceController.LoadingScreen != null) && !BeamMachine.StorageManager.Instance.IsSaving; }
        }

        public InputManager()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new Boolean[MaxInputs];
        }

        public void Update(GameTime gametime)
        {
            if (CanHandleInput)
            {
                for (int i = 0; i < MaxInputs; i++)
                {
                    // Current is copied to Last before new state is read, which is what makes the
                    // IsNew methods compare consecutive frames.
                    LastKeyboardStates[i] = CurrentKeyboardStates[i];
                    LastGamePadStates[i] = CurrentGamePadStates[i];

                    CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                    CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                    // Keep track of whether a gamepad has ever been
                    // connected, so we can detect if it is unplugged.
                    if (CurrentGamePadStates[i].IsConnected)
                    {
                        GamePadWasConnected[i] = true;
                    }
                }

                HandleInputEventArgs e = new HandleInputEventArgs();
                e.GameTime = gametime;
                // A prompt takes input ahead of the loading screen and subscribers, so nothing
                // else reacts while it is open.
                if (BeamMachineGame.Instance.SceneInterfaceController.Prompt != null)
                {
                    BeamMachineGame.Instance.SceneInterfaceController.Prompt.Menu.HandleInput(this, e);
                }
                else if (BeamMachineGame.Instance.SceneInterfaceController.LoadingScreen != null)
                {
                    BeamMachineGame.Instance.SceneInterfaceController.LoadingScreen.HandleInput(this, e);
                }
                else
                {
                    // This branch is reached only when neither a prompt nor a loading screen
                    // exists, so CanHandleInput being true means a subscriber is attached.
                    HandleInputEvent(this, e);
                }
            }
        }

        public Boolean IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Without a controlling player, only player one's keyboard is read and playerIndex is
            // set to One.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // A new press means the key is down this frame and was up the previous one, so a
                // key held across frames reports true only once.
                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Read keyboard input from player one.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex));
            }
        }

        public Boolean IsNewButtonDown(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Without a controlling player, pads are tried One to Four and the first match wins: a
            // press on pad Two returns true with playerIndex Two. If none matched, playerIndex is
            // left as Four from the last call.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (i != -1 && CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonDown(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonDown(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonDown(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonDown(button, PlayerIndex.Four, out playerIndex));
            }
        }

        public Boolean IsNewButtonUp(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // This is the reverse edge of IsNewButtonDown: it is true on the frame that a
                // button which was down is released.
                return (i != -1 && LastGamePadStates[i].IsButtonDown(button) && CurrentGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonUp(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonUp(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonUp(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonUp(button, PlayerIndex.Four, out playerIndex));
            }
        }
    }
}
