/*
 * Holds named particle groupings and updates and draws each one in turn. It also owns one shared
 * Random, which RandomBetween uses; Particle.Initialize relies on it for random start rotations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParticleSystem
{
    public class ParticleManager
    {
        public Dictionary<string, ParticleGrouping> ParticleGroupings
        {
            get { return _particleGroupings; }
        }

        private Dictionary<string, ParticleGrouping> _particleGroupings;

        public ParticleManager()
        {
            _particleGroupings = new Dictionary<string, ParticleGrouping>();
        }

        public void Update(GameTime gameTime)
        {
            // Update walks a ToArray snapshot, so groupings can be added or removed from the
            // dictionary during an update without breaking the loop. Draw walks the live
            // dictionary.
            foreach (KeyValuePair<string, ParticleGrouping> kvp in _particleGroupings.ToArray())
            {
                kvp.Value.Update(gameTime);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (KeyValuePair<string, ParticleGrouping> kvp in _particleGroupings)
            {
                kvp.Value.Draw(gameTime, spriteBatch);
            }
        }

        static Random random = new Random();

        public static float RandomBetween(float min, float max)
        {
            // NextDouble is in [0, 1), so the result lies in [min, max): for example,
            // RandomBetween(0, TwoPi) gives an angle below 2π.
            return min + (float)random.NextDouble() * (max - min);
        }

        public static Random Random
        {
            get { return random; }
        }
    }
}
