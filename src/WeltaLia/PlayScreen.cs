/*
 * The gameplay screen. The constructor stores the controller indexes and makes the new screen the
 * static Instance. On the first SetupScreen it adds the background, the board outline and two ball
 * tubes as static sprites, then hands itself to GameManager.SetupGame, which builds the boards.
 * When the screen is shown again for a rematch, retry or next level, GameManager still reports the
 * game as started, so setup is skipped and the existing boards carry on.
 */
using System.Collections.Generic;
using BeamMachine;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace WeltaLia
{
    /// <summary>
    /// The screen for gameplay. Contains the HUD, and boards.
    /// </summary>
    public class PlayScreen : Screen
    {
        #region Fields
        private List<int> _controllerIndexes;
        /// <summary>
        /// Always the most recently constructed screen, until ClearInstance resets it to null.
        /// </summary>
        protected static PlayScreen _instance;
        protected BeamMachine.HUDComponent _HUD;
        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the current instance of this screen.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static PlayScreen Instance
        {
            get { return _instance; }
        }

        public BeamMachine.HUDComponent HUD
        {
            get { return _HUD; }
        }

        public List<int> ControllerIndexes
        {
            get { return _controllerIndexes; }
        }

        public ScreenGroupInterface Owner
        {
            get { return _owner; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayScreen"/> class.
        /// </summary>
        public PlayScreen(List<int> indexes)
            : base(false)
        {
            Name = "Play Screen";
            // GameManager.SetupGame reads these by board number, so at least two are needed.
            _controllerIndexes = indexes;

            _instance = this;
        }
        #endregion

        #region Methods


        public override void ClearInstance()
        {
            _instance = null;
        }
        /// <summary>
        /// If not on retry etc. sets up the game, the board, the background, and the boardOutline.
        /// </summary>
        public override void SetupScreen()
        {
            base.SetupScreen();

            // GameManager.ResetGame keeps IsGameStarted true, which makes later calls skip this
            // block. After CleanupGame, a fresh GameManager reports false and setup runs again.
            if (!BeamMachine.GameManager.Instance.IsGameStarted)
            {
                _staticSpriteContainer.Begin();
                _staticSpriteContainer.Add(_owner.EffectDictionary["background"],
                    new Vector2(14, 8), Vector2.Zero, 3.14159f, 1.0f);
                _staticSpriteContainer.Add(_owner.EffectDictionary["boardOutline"],
                    new Vector2(13, 7.5f), Vector2.Zero, 3.14159f, .5f);

                // The two tube sprites differ only in the second vector's X, placing one on each
                // side.
                _staticSpriteContainer.Add(_owner.EffectDictionary["GrayBallTube"], 
                    new Vector2(.8f,7.4f), new Vector2(-5.7f,0.0f), 3.14159f, .95f);
                _staticSpriteContainer.Add(_owner.EffectDictionary["GrayBallTube"],
                    new Vector2(.8f, 7.4f), new Vector2(5.75f, 0.0f), 3.14159f, .95f);
                
                _staticSpriteContainer.End();
                // Runs after the static sprites are added, so GameManager builds its boards on a
                // screen that is already set up.
                BeamMachine.GameManager.Instance.SetupGame(this);
            }
        }

        #endregion
    }
}
