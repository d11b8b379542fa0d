/*
 * Text description built on ScreenObjectInfo, holding the font type, string, origin and alignment
 * used to draw it.
 */
using Microsoft.Xna.Framework;

namespace WeltaLia
{
    public class TextInfo : ScreenObjectInfo
    {
        public Fonts.FontTypes FontType;
        public string Text;
        public Vector2 Origin;
        public Fonts.TextAlignment Alignment;

        /// <summary>
        /// Creates a new TextInfo from the given values with the font always set to MainMenu;
        /// fields not passed, such as Origin and Rotation, keep their defaults.
        /// </summary>
        public static void SetupTextInfo(string text, out TextInfo textInfo, Vector2 size, Vector2 pos, Fonts.TextAlignment alignment,float depth, Color color)
        {
            textInfo = new TextInfo();
            textInfo.Text = text;
            textInfo.Size = size;
            textInfo.Position = pos;
            textInfo.Color = color;
            textInfo.Alignment = alignment;
            textInfo.FontType = Fonts.FontTypes.MainMenu;
            textInfo.Depth = depth;
            
        }
    }

}
