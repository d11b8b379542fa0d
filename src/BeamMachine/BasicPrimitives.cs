/*
 * Keeps one line segment and draws it by stretching a white 1x1 texture: CreateLine stores the
 * endpoints, then RenderLinePrimitive draws into an already begun SpriteBatch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeamMachine
{
    /// <summary>
    /// Draws a 2D line with a stretched one-pixel texture inside an open SpriteBatch.
    /// </summary>
    public class BasicPrimitives
    {
        private Texture2D _pixel;
        private Vector2 _start;
        private Vector2 _end;

        public BasicPrimitives(GraphicsDevice device)
        {
            _pixel = new Texture2D(device, 1, 1, false, SurfaceFormat.Color);
            _pixel.SetData<Color>(new Color[] { Color.White });
        }

        public void CreateLine(Vector2 start, Vector2 end)
        {
            _start = start;
            _end = end;
        }

        public void RenderLinePrimitive(SpriteBatch spriteBatch)
        {
            Vector2 line = _end - _start;
            float angle = (float)Math.Atan2(line.Y, line.X);
            // Scaling x by the length turns the pixel into a bar one pixel thick; a (3,4) vector
            // draws 5 long, rotated about _start.
            spriteBatch.Draw(_pixel, _start, null, Color.White, angle, Vector2.Zero, new Vector2(line.Length(), 1), SpriteEffects.None, 0);
        }
    }
}
