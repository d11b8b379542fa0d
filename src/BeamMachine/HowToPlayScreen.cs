/*
 * Shows one instructions sprite and goes back to the main menu when the player backs out. The
 * sprite is registered in _InitScreenObjects after the base setup has run. The only prompt offered
 * is B for Back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WeltaLia;

namespace BeamMachine
{
    public class HowToPlayScreen : Screen
    {
        public HowToPlayScreen() : base(false)
        {
            _buttonPrompts.Add(new ButtonPrompt("Back", Microsoft.Xna.Framework.Input.Buttons.B));
        }

        public override void ClearInstance()
        {
            _instance = null;
        }

        public override void InitTransitionOn()
        {
            base.InitTransitionOn();
        }

        protected override void _InitScreenObjects()
        {
            base._InitScreenObjects();
            _CreateScreen();
        }

        private void _CreateScreen()
        {
            SpriteInfo howToPlayScreen = new SpriteInfo();
            howToPlayScreen.SpriteName = "howToPlay";
            howToPlayScreen.Position = new Vector2(640, 360);
            howToPlayScreen.Depth = 0.5f;

            _dynamicSpriteInfo.Add("howToPlay", howToPlayScreen);
        }

        #region Screen Transition Methods

        public override void BackOut()
        {
            // Backing out always builds a new MainMenu bound to the active controller instead of
            // returning to an existing menu screen.
            _owner.ScreenManager.SetNextScreen(new MainMenu(BeamMachineGame.Instance.ActiveController));
        }

        #endregion
    }
}
