/*
 * Runs a fixed pool of particles for one kind of effect. The subclass's InitializeConstants fills
 * the ranges and texture name first, because the constructor sizes the pool from maxNumParticles,
 * and CreateParticle lets a subclass supply its own particle type. LoadContent must run before
 * Draw, which draws every active particle with the shared texture. AddParticles takes particles
 * from the free queue, and Update puts each particle back on that queue in the update where it
 * stops being active.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeamMachine;

namespace ParticleSystem
{
    /// <summary>
    /// A pool of particles for up to howManyEffects simultaneous effects. Subclasses set the
    /// constants; each AddParticles call starts one effect from the free particles.
    /// </summary>
    public abstract class ParticleGrouping
    {
        #region Fields

        protected string textureFilename;
        protected Texture2D texture;
        protected Vector2 origin;
        protected BlendState blendState;
        protected bool useGravity;

        protected float minInitialSpeed, maxInitialSpeed;
        protected float minAcceleration, maxAcceleration;
        protected float minLifetime, maxLifetime;
        protected float minScale, maxScale;
        protected float minRotationSpeed, maxRotationSpeed;
        protected int minNumParticles, maxNumParticles;

        protected Particle[] particles;
        private Queue<Particle> _freeParticles;

        #endregion

        protected ParticleGrouping(int howManyEffects)
        {
            // This virtual call runs the subclass override before the subclass constructor body,
            // and maxNumParticles must be set by it because the next line sizes the pool from it.
            InitializeConstants();

            // Enough particles for every effect to run at its largest count at once.
            particles = new Particle[howManyEffects * maxNumParticles];
            _freeParticles = new Queue<Particle>(particles.Length);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = CreateParticle();
                _freeParticles.Enqueue(particles[i]);
            }
        }

        protected abstract void InitializeConstants();

        protected virtual Particle CreateParticle()
        {
            return new Particle();
        }

        public void LoadContent()
        {
            texture = BeamMachineGame.Instance.Content.Load<Texture2D>(textureFilename);
            // Integer halves, so a 5x5 texture gives origin (2,2); particles rotate and scale
            // about this point.
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
        }

        public void UnloadParticleContent()
        {
            // Only drops the reference, so LoadContent must run again before the next Draw.
            texture = null;
        }

        /// <summary>
        /// Starts minNumParticles to maxNumParticles particles at where, moving in random
        /// directions; an exhausted pool starts fewer.
        /// </summary>
        public void AddParticles(Vector2 where)
        {
            // Next's upper bound is exclusive, hence the +1: with 8 and 12 the count is 8 to 12
            // inclusive.
            int count = ParticleManager.Random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && _freeParticles.Count > 0; i++)
            {
                float angle = ParticleManager.RandomBetween(0, MathHelper.TwoPi);
                // A unit vector, so the speed and acceleration below act as magnitudes along one
                // heading.
                Vector2 direction = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));

                _freeParticles.Dequeue().Initialize(where,
                    direction * ParticleManager.RandomBetween(minInitialSpeed, maxInitialSpeed),
                    direction * ParticleManager.RandomBetween(minAcceleration, maxAcceleration),
                    ParticleManager.RandomBetween(minLifetime, maxLifetime),
                    ParticleManager.RandomBetween(minScale, maxScale),
                    ParticleManager.RandomBetween(minRotationSpeed, maxRotationSpeed),
                    useGravity);
            }
        }

        /// <summary>
        /// This version ignores the ball type; SparkParticleGrouping overrides it to colour the
        /// particles.
        /// </summary>
        public virtual void AddParticles(Vector2 where, BallType type)
        {
            AddParticles(where);
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Scans the whole array rather than the queue, since active particles are kept in no
            // other list.
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    p.Update(dt);
                    // A particle that ends this update goes back to the pool.
                    if (!p.Active)
                        _freeParticles.Enqueue(p);
                }
            }
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (Particle p in particles)
            {
                if (p.Active)
                    spriteBatch.Draw(texture, p.Position, null, Color.White, p.Rotation, origin, p.Scale, SpriteEffects.None, 0);
            }
        }
    }
}
