/*
 * Sets up the pool for spark bursts of 8 to 12 particles that slow down, live 0.2 to 0.5 seconds
 * and use an additive blend state. The ball type is stored on each free SparkParticle before the
 * base AddParticles picks particles, and Draw fades each spark from that type's colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeamMachine;

namespace ParticleSystem
{
    /// <summary>
    /// Short, fast sparks in the colour of the broken ball.
    /// </summary>
    public class SparkParticleGrouping : ParticleGrouping
    {
        public SparkParticleGrouping(int howManyEffects)
            : base(howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            textureFilename = "Textures/Gameplay/sparkParticle";

            minInitialSpeed = 150;
            maxInitialSpeed = 300;

            // Negative acceleration along the direction of travel slows the sparks down.
            minAcceleration = -200;
            maxAcceleration = -300;

            minLifetime = 0.2f;
            maxLifetime = 0.5f;

            minScale = 0.2f;
            maxScale = 0.4f;

            minNumParticles = 8;
            maxNumParticles = 12;

            minRotationSpeed = 0;
            maxRotationSpeed = 0;

            blendState = BlendState.Additive;
        }

        /// <summary>
        /// Every pooled particle is a SparkParticle, which the casting foreach loops in
        /// AddParticles and Draw rely on.
        /// </summary>
        protected override Particle CreateParticle()
        {
            return new SparkParticle();
        }

        public override void AddParticles(Vector2 where, BallType type)
        {
            // The free particles take the colour; AddParticles starts some of them.
            foreach (SparkParticle p in particles)
            {
                // Every inactive particle is recoloured, more than will start; those left free are
                // overwritten again on the next call.
                if (!p.Active)
                    p.type = type;
            }
            AddParticles(where);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (SparkParticle p in particles)
            {
                if (p.Active)
                {
                    // Fades out over the spark's life.
                    Color color = _GetColorFromBallType(p.type) * (1 - p.TimeSinceStart / p.Lifetime);
                    // Halfway through a 0.4 s life the factor is 1 - 0.2/0.4 = 0.5, so the spark
                    // draws at half intensity.
                    spriteBatch.Draw(texture, p.Position, null, color, p.Rotation, origin, p.Scale, SpriteEffects.None, 0);
                }
            }
        }

        private Color _GetColorFromBallType(BallType type)
        {
            switch (type)
            {
                // Gold is built from float components (1, 0.6, 0); any other unlisted type falls
                // back to white.
                case BallType.Gold: return new Color(1, 0.6f, 0);
                case BallType.Green: return Color.Lime;
                case BallType.Red: return Color.Red;
                case BallType.Blue: return Color.Blue;
                case BallType.Purple: return Color.Magenta;
                default: return Color.White;
            }
        }
    }
}
