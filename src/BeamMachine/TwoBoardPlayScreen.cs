/*
 * Play screen for two boards. On setup it starts the game through GameManager if none is running,
 * reads the names of boards 0 and 1, and builds a HUD from the position constants, linking both
 * boards' score managers to it. While the screen is behind a popup, neither the screen nor
 * GameManager is updated.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

using WeltaLia;

namespace BeamMachine
{
    public class TwoBoardPlayScreen : PlayScreen
    {
        public const int SCORE_POSITION_X = 590;
        public const int GAMERTAG_POSITION_X = 280;
        public const int GAMERPIC_POSITION_X = 500;

        public const int SCORE_POSITION_Y = 320;
        public const int GAMERTAG_POSITION_Y = 670;
        public const int GAMERPIC_POSITION_Y = 170;

        public TwoBoardPlayScreen(List<int> indexes)
            : base(indexes)
        {
        }

        public override void SetupScreen()
        {
            base.SetupScreen();

            // This check stops a repeated SetupScreen call from starting another game or building
            // a second HUD.
            if (!GameManager.Instance.IsGameStarted)
            {
                GameManager.Instance.StartGame(true);
                string leftBoardName = GameManager.Instance.GetBoardName(0);
                string rightBoardName = GameManager.Instance.GetBoardName(1);

                _SetupHUD(leftBoardName, rightBoardName); // this could have been add named to the model, but what the heck.
            }
        }

        public override void Update(GameTime gametime)
        {
            if (_screenState != Screen.ScreenState.BehindPopup)
            {
                base.Update(gametime);
                GameManager.Instance.Update(gametime);
            }
        }

        protected void _SetupHUD(string leftBoardName, string rightBoardName)
        {
            Vector2 scorePosition = new Vector2(SCORE_POSITION_X, SCORE_POSITION_Y);
            Vector2 gamerPicPosition = new Vector2(GAMERPIC_POSITION_X, GAMERPIC_POSITION_Y);
            Vector2 gamerTagPosition = new Vector2(GAMERTAG_POSITION_X, GAMERTAG_POSITION_Y);
            _HUD = new HUDComponent(leftBoardName, rightBoardName, gamerPicPosition, scorePosition, gamerTagPosition, this);

            // Runs after _HUD is assigned, and needs GameManager.Boards to hold at least two
            // boards.
            GameManager.Instance.Boards[0].ScoreManager.LinkToHUD();
            GameManager.Instance.Boards[1].ScoreManager.LinkToHUD();
        }

    }
}
