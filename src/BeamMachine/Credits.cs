/*
 * A credits screen that shows a single "credits" sprite in the middle of the 1280x720 screen with
 * a "Back" button prompt on B. Backing out moves to the options menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using WeltaLia;

namespace BeamMachine
{
    public class Credits : Screen
    {
        #region Variables

        #region Friend
        #region Gameplay Variables

        #endregion

        #region Misc Variables

        #endregion
        #endregion
        #endregion
        #region Properties
        #endregion
        #region Events
        #endregion

        #region Method Groups
        #region Public

        #region Creation and Destruction
        public Credits()
            :base(false)
        {
            _buttonPrompts.Add( new ButtonPrompt( "Back", Microsoft.Xna.Framework.Input.Buttons.B ) );
        }

        public override void ClearInstance()
        {
            // Clears the inherited _instance reference for this screen type.
            _instance = null;
        }

        #endregion

        #region Instance Logic

        public override void InitTransitionOn()
        {
            base.InitTransitionOn();
        }

        protected override void _InitScreenObjects()
        {
            base._InitScreenObjects();
            // Base screen objects are set up first, then the credits sprite is added.
            _CreateScreen();
        }

        #endregion

        #region Input

        #endregion

        #endregion

        #region Private
        private void _CreateScreen()
        {
            SpriteInfo spriteInfo = new SpriteInfo();
            spriteInfo.SpriteName = "credits";

            // (640,360) is the centre of the 1280x720 back buffer.
            spriteInfo.Position = new Vector2( 640, 360 );
            spriteInfo.Depth = 0.5f;

            _dynamicSpriteInfo.Add( "credits", spriteInfo );
        }
        public override void BackOut()
        {
            // Always returns to a new OptionsMenu instead of a stacked screen.
            _owner.ScreenManager.SetNextScreen( new OptionsMenu() );
        }
        #endregion
        #endregion

        #region Structures

        #endregion
    } // End Credits class
}
