using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SynapseGaming.LightingSystem.Core;

using BeamMachine;

namespace WeltaLia
{
    /// <summary>
    /// A simple helper class which most classes in an application will subclass from
    /// which allows this class to be more abstract, and be moved to a separate file.
    /// </summary>
    public class MenuEntry
    {
        #region Fields

        public event EventHandler<System.EventArgs> Selected;
        public void Initialize()
        {
            // Text is built only for a non-empty label; MenuOwner must already be set, because its
            // menu supplies alignment and scale.
            if (_text != string.Empty)
            {
                _SetupText();
            }
        }

        protected void _SetupText()
        {
            _textInfo = new TextInfo();
            _textInfo.Text = _text;
            _textInfo.Alignment = _menuOwner.Menu.Alignment;
            _textInfo.Size = Vector2.One * _menuOwner.Menu.EntryScale;
            _textInfo.FontType = _fontType;

            // An entry counts as selectable only if a handler was attached before this call; one
            // attached later leaves it grey and not highlightable.
            if (Selected != null)
            {
                _textInfo.Color = Fonts.UnhighlightedColor;
                _canHighlight = true; 
            }
            else
                _textInfo.Color = Fonts.UnselectableColor; 
        }

        /// <summary>
        /// This method will be overridable in every subclass. For example, with the Confirmation Menu option the overridden
        /// version could just execute on entry change on override. In the case of a slider option, the option is changed when
        /// the entry is selected, not when the entry is changed. For normal entries, this is getting toggled when the user returns
        /// to the previous menu.
        /// </summary>
        protected internal virtual void OnSelectEntry()
        {
            // The select sound plays only when a handler exists, so entries that cannot be
            // selected stay silent.
            if (Selected != null)
            {
                SoundManager.Instance.PlaySound("globalSG", "menuSelect");
                Selected(this, EventArgs.Empty);
            }
        }

        private string _text;
        private string _description;
        private Fonts.FontTypes _fontType;
        private string _menuOwnerName;
        private Screen _menuOwner;
        private uint _entryNumber;
        private bool _canHighlight;
        private TextInfo _textInfo;
        #endregion

        #region Constructors

        public MenuEntry()
            : this("")
        {
        }

        /// <summary>
        /// This is an important constructor to have in case of a simple derivation - I'm still trying to make this as free from
        /// subclass derivations as possible.
        /// </summary>
        /// <param name="text"></param>
        public MenuEntry(string text)
        {
            _text = text;

            //Setup the text if the entries are complete.
            if (_text != string.Empty && _menuOwner != null)
            {
                _SetupText();
            }
        }
        #endregion

        #region Properties

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public TextInfo TextInfo
        {
            get { return _textInfo; }
            set { _textInfo = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string MenuOwnerName
        {
            get { return _menuOwnerName; }
            set { _menuOwnerName = value; }
        }

        public Screen MenuOwner
        {
            get { return _menuOwner; }
            set { _menuOwner = value; }
        }

        public uint EntryNumber
        {
            get { return _entryNumber; }
            set { _entryNumber = value; }
        }

        public Fonts.FontTypes FontType
        {
            get { return _fontType; }
            set { _fontType = value; }
        }

        public bool CanHighlight
        {
            get { return _canHighlight; }
            set { _canHighlight = value; }
        }
        #endregion Properties
    }
}
