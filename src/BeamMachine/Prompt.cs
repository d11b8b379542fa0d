/*
 * A modal dialog screen with a title, word-wrapped body text, and either a Yes/No pair or a single
 * OK entry. It is opened either by a calling Screen, to which it returns, or by the scene
 * controller's prompt system, in which case it attaches itself to the base interface. The Yes
 * entry raises YesSelected; No or OK goes through _ClosePrompt, which raises NoSelected or returns
 * to the caller. Pressing B closes the prompt the same way, or cancels it when the prompt allows
 * cancelling.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WeltaLia;

namespace BeamMachine
{
    public class Prompt : Screen
    {
        #region Enumerator
        public enum PromptType
        {
            OK,
            Yes_No
        }

        #endregion

        #region Variables

        #region Friend

        #region Event Variables

        /// <summary>
        /// Passed unchanged to MenuSystem; it stays null if the constructor gets null.
        /// </summary>
        private List<int> _ctrlIndexes;

        #endregion

        #region Misc Variables
        
        /// <summary>
        /// Null when the prompt system creates the prompt; this decides how SetupScreen and closing
        /// behave.
        /// </summary>
        private Screen _caller;
        private string _bodyText;
        private bool _canBeCanceled;

        #endregion
        
        #endregion
        #endregion
        #region Properties

        public List<int> Indexes
        {
            get { return _ctrlIndexes; }
        }

        #endregion
        #region Events
        public event EventHandler<EventArgs> YesSelected;
        public event EventHandler<EventArgs> NoSelected;
        public event EventHandler<EventArgs> Canceled;

        #endregion

        #region Method Groups
        #region Public

        #region Creation and Destruction
        public Prompt( string promptName, string bodyText, EventHandler<EventArgs> yesHandler, EventHandler<EventArgs> noHandler,
                       List<int> controllerIdx, Screen caller, bool canBeCanceled)
            : base( true )
        {
            Name = promptName;
            _bodyText = bodyText;
            _caller = caller;
            _canBeCanceled = canBeCanceled;

            // Handlers are stored before _CreatePrompt runs, because _CreateMenu checks
            // YesSelected to choose between Yes/No and OK.
            if( controllerIdx != null )
                _ctrlIndexes = controllerIdx;

            // YesSelected event handler
            if( yesHandler != null )
                YesSelected = yesHandler;

            // NoSelected event handler
            if( noHandler != null )
                NoSelected = noHandler;

            _CreatePrompt();
        }

        #endregion

        #region Instance Logic

        public override void SetupScreen()
        {
            // Check if this Prompt was instantiated as a Screen or as a Prompt system
            if( _caller != null )
                base.SetupScreen();
            else
            {
                // With no caller, the owner and sprite containers are created only when absent, so
                // calling this again does not add them twice.
                if( _owner == null )
                {
                    _owner = BeamMachineGame.Instance.SceneInterfaceController.BaseInterface;
                    _InitScreenObjects();
                }

                if( _dynamicSpriteContainer == null )
                {
                    _dynamicSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
                    _owner.ObjectManager.Submit( _dynamicSpriteContainer );
                }

                if( _staticSpriteContainer == null )
                {
                    _staticSpriteContainer = _owner.SpriteManager.CreateSpriteContainer();
                    _owner.ObjectManager.Submit( _staticSpriteContainer );
                }

                InitActive();
            }
        }

        public override void InitActive()
        {
            _menu.IsMenuActive = true;

            base.InitActive();
        }


        #endregion

        #region Input

        public override void HandleInput( object caller, HandleInputEventArgs e )
        {
            PlayerIndex playerIndex;

            // "Back" button pressed, so leave the prompt.
            if( BeamMachineGame.Instance.InputManager.IsNewButtonDown( Microsoft.Xna.Framework.Input.Buttons.B, null, out playerIndex ) )
            {
                // Close the Prompt and revert to the previous screen or cycle through the loading screen, etc.
                if( !_canBeCanceled )
                    _ClosePrompt( null, null );
                else
                    _CancelPrompt();
            }
        }

        #endregion

        #endregion

        #region Private
        private void _CancelPrompt()
        {
            // Canceled is raised at most once and then cleared.
            if( Canceled != null )
                Canceled( null, null );

            Canceled = null;

            // Check to see if the Prompt was instantiated by a Screen or by the Prompt System
            if( _caller != null )
                _owner.ScreenManager.SetNextScreen( _caller );
            else if( BeamMachineGame.Instance.SceneInterfaceController.Prompt != null )
                BeamMachineGame.Instance.SceneInterfaceController.DestroyPrompt();
            else
            {
                // With no caller and no system prompt, it goes back to the stack entry three from
                // the top. The stack needs more than two entries; otherwise it throws.
                int baseInterfaceScreenStackOffset = _owner.ScreenManager.ScreenStack.Count - 2;

                if( baseInterfaceScreenStackOffset > 0 )
                    _owner.ScreenManager.SetNextScreen( _owner.ScreenManager.ScreenStack[ baseInterfaceScreenStackOffset - 1 ] );
                else
                    throw new ArgumentException();
            }
        }

        private void _CreatePrompt()
        {
            _CreatePromptBackground();
            _CreateMenu();
            _CreatePromptText();
        }

        private void _CreatePromptText()
        {
            // Create Title text
            _CreateScreenName( new Vector2( 430, 220 ), Fonts.TextAlignment.Left, Color.DarkViolet, Vector2.One, Fonts.FontTypes.MainMenu, null );

            // Create Body text
            _CreatePromptBodyText();
        }

        /// <summary>
        /// Creates the body text of the prompt.
        /// </summary>
        private void _CreatePromptBodyText()
        {
            TextInfo info = new TextInfo();

            info.FontType    = Fonts.FontTypes.PromptBodyFont;
            info.Size        = Vector2.One * 0.7f;
            int linesOfText  = 0;
            // Lines are wrapped at 530 pixels, measured with the body font at the drawing scale.
            info.Text        = Fonts.BreakTextIntoLines( _bodyText, Fonts.GetFontType( info.FontType ), info.Size,
                                                         530, out linesOfText );
            info.Depth = 0;

            // The body text is lowered by half its scaled height; for example, a measured height
            // of 100 at scale 0.7 gives 70, halved to 35, so y is 285.
            float fontHeight = Fonts.GetFontType( info.FontType ).MeasureString( info.Text ).Y * info.Size.Y;
            fontHeight /= 2;
            info.Position = new Vector2( 430, 250 + fontHeight );

            _textInfo.Add( "bodyText", info );
        }
        private void _CreatePromptBackground()
        {
            SpriteInfo spriteInfo = new SpriteInfo();
            spriteInfo.SpriteName = "promptBG";

            spriteInfo.Position = new Vector2( 640, 360 );
            spriteInfo.Depth = 0.5f;

            _dynamicSpriteInfo.Add( "promptBG", spriteInfo );
        }

        private void _CreateMenu()
        {
            _menu                = new MenuSystem( this, _ctrlIndexes );
            _menu.Layout         = MenuSystem.MenuEntryLayout.Vertical;
            // Entry 0 is Yes when present, otherwise OK.
            _menu.DefaultEntry   = 0;
            MenuEntry entry      = new MenuEntry( "" );
            // With a Yes handler the menu starts higher at y 430 to fit two entries; the single OK
            // entry sits at y 500.
            if( YesSelected != null )
            {
                _menu.FirstEntryPosition = new Vector2( 840, 430 );
                MenuEntry yesEntry   = new MenuEntry( "" );
                yesEntry.Text        = "Yes";
                yesEntry.MenuOwner   = this;
                yesEntry.FontType    = Fonts.FontTypes.MainMenu;
                yesEntry.Selected   += YesSelected;
                _menu.MenuEntries.Add( yesEntry );

                entry.Text           = "No";
            }
            else
            {
                _menu.FirstEntryPosition = new Vector2( 840, 500 );
                entry.Text           = "OK";
            }
            entry.MenuOwner          = this;
            entry.FontType           = Fonts.FontTypes.MainMenu;
            // No and OK share this handler; only Yes goes to YesSelected.
            entry.Selected          += _ClosePrompt;
            _menu.MenuEntries.Add( entry );
            _menu.Initialize( false, 0 );
        }

        protected void _ClosePrompt( object o, EventArgs e )
        {
            // When NoSelected is set, it replaces the return to the caller; with neither a caller
            // nor NoSelected, nothing happens here.
            if( _caller != null && NoSelected == null )
                _owner.ScreenManager.SetNextScreen( _caller );

            if( NoSelected != null )
                NoSelected( this, EventArgs.Empty );
        }

        #endregion
        #endregion
        #region Structures

        #endregion
    } // End Prompt class
}
