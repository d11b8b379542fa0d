/*
 * Sets up and draws the glass-shard particle effect. InitializeConstants fills the base grouping's
 * tuning fields: texture, speed, acceleration, lifetime, scale, particle count, spin, gravity and
 * alpha blending. Draw renders each active particle with a fade and growth that depend on its age.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystem
{
    public class GlassParticleGrouping : ParticleGrouping
    {
        public GlassParticleGrouping(int howManyEffects)
            : base(howManyEffects)
        {
           
        }

        protected override void InitializeConstants()
        {
            textureFilename = "Textures/Gameplay/glassParticle";

            minInitialSpeed = 1;
            maxInitialSpeed = 1;

            minAcceleration = -40;
            maxAcceleration = -50;

            minLifetime = 1;
            maxLifetime = 3;

            minScale = 0.3f;
            maxScale = 0.75f;

            minNumParticles = 10;
            maxNumParticles = 12;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            useGravity = true;
            blendState = BlendState.AlphaBlend;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Go through and draw all the particles in our little soup
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    float normalizedAge = p.TimeSinceStart / p.Lifetime;

                    // Fade in and out
                    float alpha = 4 * normalizedAge * (1 - normalizedAge);

                    alpha = MathHelper.Clamp(alpha, 0, 0.5f);

                    Color color = Color.White * alpha;

                    // Particles grow from 75% of their scale at birth to full scale at the end of
                    // life; at age 0.5, a scale of 0.6 is drawn at 0.525.
                    float scale = p.Scale * (.75f + .25f * normalizedAge);

                    spriteBatch.Draw(texture, p.Position, null, color, p.Rotation, origin, scale, SpriteEffects.None, 0);

                }
            }
        }
    }
}
