/*
 * Counts how many times Draw runs per second of game time and prints the last full second's count
 * near the top-left corner with a dark shadow. Update measures the time window and Draw does the
 * counting, so the figure is draws per second, not updates per second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BeamMachine
{
    public class FrameRateCounter :DrawableGameComponent
    {
        #region Fields
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        /// <summary>
        /// Holds the count from the last completed second, so it reads 0 for the whole first
        /// second.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;
        #endregion

        #region Constructor
        public FrameRateCounter(Game game): base(game)
        {
        }
        #endregion

        /// <summary>
        /// Sets the sprite batch and sprite font.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="font">The font.</param>
        public void SetSpriteBatchAndSpriteFont(SpriteBatch batch, SpriteFont font)
        {
            spriteBatch = batch;
            spriteFont = font;
        }

        public override void Update(GameTime gameTime)
        {
            // Subtracting one second instead of zeroing keeps any overshoot, so 1.02 s accumulated
            // leaves 0.02 s toward the next window. The test is strict, so exactly one second
            // waits for the following update.
            elapsedTime += gameTime.ElapsedGameTime;
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn or counted until SetSpriteBatchAndSpriteFont has supplied a batch.
            if (spriteBatch != null)
            {
                frameCounter++;

                string fps = string.Format("fps: {0}", frameRate);

                spriteBatch.Begin();

                // The black copy goes one pixel right and down, and the white copy is drawn over
                // it.
                spriteBatch.DrawString(spriteFont, fps, new Vector2(33, 33), Color.Black);
                spriteBatch.DrawString(spriteFont, fps, new Vector2(32, 32), Color.White);

                spriteBatch.End();
            }
        }
    }
}
