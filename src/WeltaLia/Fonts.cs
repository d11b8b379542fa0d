using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WeltaLia
{
    public static class Fonts
    {
        // We keep one colour for unhighlighted menu items,
        // another for highlighted ones, and a third for any
        // items which the player is unable to move to. 

        public static readonly Color MenuSelectedColor = Color.Yellow;
        public static readonly Color UnhighlightedColor = new Color(225, 185, 0);
        public static readonly Color UnselectableColor = Color.DarkGray;

        private static SpriteFont mainMenuFont;
        public static SpriteFont MainMenuFont
        {
            get
            {
                return mainMenuFont;
            }
        }

        private static SpriteFont promptBodyFont;
        public static SpriteFont PromptBodyFont
        {
            get
            {
                return promptBodyFont;
            }
        }

        private static SpriteFont largeFont;
        public static SpriteFont LargeFont
        {
            get
            {
                return largeFont;
            }
        }

        /// <summary>
        /// The argument is checked, but the fonts load through the game instance's Content, so that
        /// must already be available.
        /// </summary>
        public static void LoadContent(ContentManager contentManager)
        {
            if (contentManager == null)
            {
                throw new ArgumentNullException("contentManager");
            }

            // Load the main menu font and the item name font.
            mainMenuFont =
                BeamMachine.BeamMachineGame.Instance.Content.Load<SpriteFont>( "Fonts/mash" );
           
            largeFont =
                BeamMachine.BeamMachineGame.Instance.Content.Load<SpriteFont>("Fonts/largeFont");

            promptBodyFont = 
                BeamMachine.BeamMachineGame.Instance.Content.Load<SpriteFont>("Fonts/promptBodyFont");
        }

        // As with other managers, we need an UnloadContentContent method even
        // though we don't have to unload anything.

        public static void UnloadContent()
        {
            // Nothing to unload. 
        }

        // This enum includes all of the names of our fonts,
        // so fonts can be selected by name instead of referring
        // to the static variables above. 
        public enum FontTypes
        {
            MainMenu,
            LargeFont,
            PromptBodyFont
        }

        public enum TextAlignment
        {
            Left,
            Right,
            Center
        }

        // MeasureString uses the vector2.X/Y as font resize value
        // uses the string based on the current font size!
        public static Vector2 MeasureString(FontTypes type, string text)
        {
            return GetFontType(type).MeasureString(text);
        }

        public static Vector2 MeasureString(FontTypes type, string text, Vector2 size)
        {
            return GetFontType(type).MeasureString(text) * size;
        }

        /// <summary>
        /// The position is treated as the text centre. Right shifts the centre left by half the
        /// width so the right edge sits at the position, and Left does the opposite.
        /// </summary>
        public static Vector2 DetermineAlignedPosition(Vector2 size, TextAlignment alignment, Vector2 position)
        {
            Vector2 alignPos = Vector2.Zero;

            switch (alignment)
            {
                case TextAlignment.Center:
                    alignPos = position;
                    break;

                case TextAlignment.Right:
                    alignPos = position - new Vector2(size.X / 2, 0);
                    break;

                case TextAlignment.Left:
                    alignPos = position + new Vector2(size.X / 2, 0);
                    break;
            }

            return alignPos;
        }

        /// <summary>
        /// Turns spaces into newlines in place, so the length is unchanged, with at most
        /// maximumLines breaks. Text shorter than the limit is returned unchanged.
        /// </summary>
        public static string BreakTextIntoLines(string text, int maximumCharactersPerLine, int maximumLines)
        {
            if (maximumLines <= 0)
            {
                throw new ArgumentOutOfRangeException("maximumLines");
            }

            if (maximumCharactersPerLine <= 0)
            {
                throw new ArgumentOutOfRangeException("maximumCharactersPerLine");
            }

            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (text.Length < maximumCharactersPerLine)
            {
                return text;
            }

            StringBuilder returnText = new StringBuilder(text);
            int lineStart = 0;

            // locate where we can break between words
            for (int line = 0, start = 0; (text.Length - lineStart) > maximumCharactersPerLine && line < maximumLines; ++line)
            {
                int index = start;
                // Advances through the spaces while they stay within the limit from lineStart.
                // Example: with a limit of 10, "hello big world" has spaces at 5 and 9, so the
                // break falls at 9.
                while (index >= 0 && index - lineStart < maximumCharactersPerLine)
                {
                    start = index;
                    index = text.IndexOf(' ', start + 1);
                }

                // stop when there is no space left to break at
                if (start < lineStart || text[start] != ' ')
                {
                    break;
                }

                // insert our new line
                returnText.Replace(' ', '\n', start, 1);
                lineStart = start + 1;
            }

            return returnText.ToString();
        }

        /// <summary>
        /// Same as the version above, but with no cap on the number of lines.
        /// </summary>
        public static string BreakTextIntoLines(string text, int maximumCharactersPerLine)
        {
            if (maximumCharactersPerLine <= 0)
            {
                throw new ArgumentOutOfRangeException("maximumCharactersPerLine");
            }

            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (text.Length < maximumCharactersPerLine)
            {
                return text;
            }

            StringBuilder returnText = new StringBuilder(text);
            int line = 0;
            int lineStart = 0;

            // locate where we can break between words
            for (int start = 0; (text.Length - lineStart) > maximumCharactersPerLine;)
            {
                int index = start;
                while (index >= 0 && index - lineStart < maximumCharactersPerLine)
                {
                    start = index;
                    index = text.IndexOf(' ', start + 1);
                }

                // stop when there is no space left to break at
                if (start < lineStart || text[start] != ' ')
                {
                    break;
                }

                // insert our new line
                returnText.Replace(' ', '\n', start, 1);
                lineStart = start + 1;

                line++;
            }

            return returnText.ToString();
        }

        /// <summary>
        /// Greedy wrap by measured pixel width. Each row takes at least one word, even if that word
        /// is wider than rowWidth. Two spaces follow '.', '?' and '!'. Empty text gives a list with
        /// one empty string.
        /// </summary>
        public static List<string> BreakTextIntoList(string text, SpriteFont font, int rowWidth)
        {
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            if (rowWidth <= 0)
            {
                throw new ArgumentOutOfRangeException("rowWidth");
            }

            List<string> returnText = new List<string>();

            if (string.IsNullOrEmpty(text))
            {
                returnText.Add(string.Empty);
                return returnText;
            }

            // check to see if the whole thing is less than the width anyway
            if (font.MeasureString(text).X <= rowWidth)
            {
                returnText.Add(text);
                return returnText;
            }

            // generate an array of arrays as we go along
            string[] textInPieces = text.Split(' ');

            // create our lines
            for (int y = 0; y < textInPieces.Length;)
            {
                int count = 0;
                string row = string.Empty;

                for (; y < textInPieces.Length; ++y)
                {
                    //adding a little bit of nice formatting:
                    string rowWithNextWord = row;
                    if (rowWithNextWord.Length < 1)
                    { rowWithNextWord += textInPieces[y]; }
                    else
                    {
                        if (rowWithNextWord[rowWithNextWord.Length - 1] == '.' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '?' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '!')
                        {
                            rowWithNextWord += "  " + textInPieces[y];
                        }
                        else
                            rowWithNextWord += " " + textInPieces[y];
                    }

                    // if it's too long, get to the next line
                    if (count > 0 && font.MeasureString(rowWithNextWord).X > rowWidth)
                    {
                        break;
                    }

                    row = rowWithNextWord;

                    count++;
                }

                // add the line
                returnText.Add(row);
            }

            return returnText;
        }

        /// <summary>
        /// Same wrap, with widths scaled by size.X. Every line ends with '\n', including the last
        /// one, but text that fits is returned without one.
        /// </summary>
        public static string BreakTextIntoLines(string text, SpriteFont font, Vector2 size, int rowWidth)
        {
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            if (rowWidth <= 0)
            {
                throw new ArgumentOutOfRangeException("rowWidth");
            }

            string returnText = string.Empty;
            if (string.IsNullOrEmpty(text))
            {
                return returnText;
            }

            // check to see if the whole thing is less than the width anyway
            if (font.MeasureString(text).X * size.X <= rowWidth)
            {
                returnText = text;
                return returnText;
            }

            // generate an array of arrays as we go along
            string[] textInPieces = text.Split(' ');

            // create our lines
            for (int y = 0; y < textInPieces.Length;)
            {
                int count = 0;
                string row = string.Empty;

                for (; y < textInPieces.Length; ++y)
                {
                    //adding a little bit of nice formatting:
                    string rowWithNextWord = row;
                    if (rowWithNextWord.Length < 1)
                    { rowWithNextWord += textInPieces[y]; }
                    else
                    {
                        if (rowWithNextWord[rowWithNextWord.Length - 1] == '.' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '?' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '!')
                        {
                            rowWithNextWord += "  " + textInPieces[y];
                        }
                        else
                            rowWithNextWord += " " + textInPieces[y];
                    }

                    // if it's too long, get to the next line
                    if (count > 0 && font.MeasureString(rowWithNextWord).X * size.X > rowWidth)
                    {
                        break;
                    }

                    row = rowWithNextWord;

                    count++;
                }

                // add the line
                returnText += row + "\n";
            }

            return returnText;
        }

        /// <summary>
        /// numLines counts the wrapped lines. It stays 0 when the text is empty or fits on one row.
        /// </summary>
        public static string BreakTextIntoLines(string text, SpriteFont font, Vector2 size, int rowWidth, out int numLines)
        {
            numLines = 0;

            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            if (rowWidth <= 0)
            {
                throw new ArgumentOutOfRangeException("rowWidth");
            }

            string returnText = string.Empty;
            if (string.IsNullOrEmpty(text))
            {
                return returnText;
            }

            // check to see if the whole thing is less than the width anyway
            if (font.MeasureString(text).X * size.X <= rowWidth)
            {
                returnText = text;
                return returnText;
            }

            // generate an array of arrays as we go along
            string[] textInPieces = text.Split(' ');

            // create our lines
            for (int y = 0; y < textInPieces.Length;)
            {
                int count = 0;
                string row = string.Empty;

                for (; y < textInPieces.Length; ++y)
                {
                    //adding a little bit of nice formatting:
                    string rowWithNextWord = row;
                    if (rowWithNextWord.Length < 1)
                    { rowWithNextWord += textInPieces[y]; }
                    else
                    {
                        if (rowWithNextWord[rowWithNextWord.Length - 1] == '.' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '?' ||
                        rowWithNextWord[rowWithNextWord.Length - 1] == '!')
                        {
                            rowWithNextWord += "  " + textInPieces[y];
                        }
                        else
                            rowWithNextWord += " " + textInPieces[y];
                    }

                    // if it's too long, get to the next line
                    if (count > 0 && font.MeasureString(rowWithNextWord).X * size.X > rowWidth)
                    {
                        break;
                    }

                    row = rowWithNextWord;

                    count++;
                }

                // add the line
                returnText += row + "\n";

                numLines++;
            }

            return returnText;
        }


        // This static method allows us to select a font using an entry
        // in the enum, rather than referring to the static variables. 
        public static SpriteFont GetFontType(FontTypes ft)
        {
            switch (ft)
            {
                case FontTypes.MainMenu:
                    return MainMenuFont;

                case FontTypes.LargeFont:
                    return LargeFont;

                case FontTypes.PromptBodyFont:
                    return PromptBodyFont;

                // This next line should never happen.
                default: return MainMenuFont;
            }
        }

        // Another potentially-handy method is one to return a 
        // number formatted for gold displaying.
        public static string GetGoldString(int gold)
        {
            // "n0" adds group separators in the current culture and shows no decimals.
            return string.Format("{0:n0}", gold);
        }
    }
}
