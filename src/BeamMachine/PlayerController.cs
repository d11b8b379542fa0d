/*
 * Turns one gamepad's input into moves on a board's falling ball group and its claws, and pauses
 * the game on Start or keyboard Enter. The constructor subscribes HandleInput to the input
 * manager's event, so it runs on every input tick. Nothing happens while the game is paused or not
 * yet started. Movement and rotation apply only while the board is in the controlled-fall state;
 * claw moves and pausing work in any state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WeltaLia;

namespace BeamMachine
{
    public class PlayerController : Controller
    {

        /// <summary>
        /// Cast to XNA's PlayerIndex for gamepad lookups, so it is expected to be 0 to 3.
        /// </summary>
        private int _playerIndex;

        public int PlayerIndex
        {
            get { return this._playerIndex; }
        }


        public PlayerController(BoardComponent owner, ControlledFallGroup ctrlFallGroup, float controlFallDistance, int playerIndex)
            : base(owner, ctrlFallGroup, controlFallDistance)
        {
            this._playerIndex = playerIndex;

            // Subscribing here means every instance keeps receiving input until the board's
            // CleanupBoard removes the handler when the game is torn down.
            BeamMachineGame.Instance.InputManager.HandleInput += HandleInput;
            
        }

        public void HandleInput(object caller, HandleInputEventArgs e)
        {
            if (GameManager.Instance.Paused || !GameManager.Instance.IsGameStarted)
                return;

            PlayerIndex pi = (PlayerIndex)this._playerIndex;

            // The stick and D-pad are read from the raw held state, so their moves are tried on
            // every call while held. The shoulders, triggers and Start go through IsNewButtonDown
            // and act once per press.
            GamePadState gps = GamePad.GetState(pi);

            // if the current state is controlled falling
            // we can rotate the group
            if (this._owner.CurrentState == BoardComponent.BoardState.BallsControlFall)
            {
                // A stick deflection of at least 0.67 counts as a move. The stick and the D-pad
                // can both fire in the same call, which tries the same move twice.
                if (gps.ThumbSticks.Left.X >= 0.67f)
                {
                    this._AttemptHorizontalMove(Direction.Right);
                }

                if (gps.ThumbSticks.Left.X <= -0.67f)
                {
                    this._AttemptHorizontalMove(Direction.Left);
                }

                if (gps.ThumbSticks.Left.Y <= -0.67f)
                {
                    this._AttemptVerticalMove();
                }

                // The shoulder buttons rotate the falling group one step each time they are newly
                // pressed.
                if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.RightShoulder, pi, out pi))
                {
                    this._AttemptRotateRight();
                }

                if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.LeftShoulder, pi, out pi))
                {
                    this._AttemptRotateLeft();
                }

                if (gps.IsButtonDown(Buttons.DPadRight))
                {
                    this._AttemptHorizontalMove(Direction.Right);
                }

                if (gps.IsButtonDown(Buttons.DPadLeft))
                {
                    this._AttemptHorizontalMove(Direction.Left);
                }

                if (gps.IsButtonDown(Buttons.DPadDown))
                {
                    this._AttemptVerticalMove();
                }

                
            }

            /* -------------------------------
             * CLaw Moving
             * ------------------------------- */
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.RightTrigger, pi, out pi))
            {
                this._MoveActiveClawRight();
            }

            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.LeftTrigger, pi, out pi))
            {
                this._MoveActiveClawLeft();
            }


            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.Start, pi, out pi) &&
                !GameManager.Instance.Paused && !GameManager.Instance.IsGameOver)
            {
                this._PauseGame();
            }

            // Keyboard Enter pauses under the same not-paused and not-game-over conditions as
            // Start.
            if (BeamMachineGame.Instance.InputManager.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Enter, null, out pi) &&
                !GameManager.Instance.Paused && !GameManager.Instance.IsGameOver)
            {
                this._PauseGame();
            }
        }
        /// <summary>
        /// interpolates anything (animated sprites, solid/vertical trails etc...)
        /// </summary>
        /// <param name="k">the factor passed for lerping</param>
        public virtual void InterpolateTick(float k)
        {
        }

        /// <summary>
        /// Only sets Paused; once it is true, the early return in HandleInput blocks all further
        /// input from this controller.
        /// </summary>
        private void _PauseGame()
        {
            if (!GameManager.Instance.Paused)
            {
                GameManager.Instance.Paused = true;
            }
        }

    }
}
