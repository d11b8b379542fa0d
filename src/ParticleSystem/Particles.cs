using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeamMachine;

namespace ParticleSystem
{
    #region Particles
    /// <summary>
    /// A particle stays alive while TimeSinceStart &lt; Lifetime. Initialize resets that, so one
    /// instance can be reused. A Lifetime of 0 or less is never active.
    /// </summary>
    public class Particle
    {
        #region Properties

        /// <summary>
		/// Current position of the particle.
		/// </summary>
        public Vector2 Position;

        /// <summary>
        /// Current velocity of the particle.
        /// </summary>
        public Vector2 Velocity;
		
		/// <summary>
        /// Current acceleration of the particle.
        /// </summary>
        public Vector2 Acceleration;
		
		/// <summary>
		/// Does the particle acceleration affect the particle
		/// </summary>
		public bool UseGravity;
		
		///<value>The range of time to stay alive (in seconds)</value>
		private float lifetime;
		
		///<value> The amount of time the parttile has been alive</value>
		private float timeSinceStart;
		
		///<value> The scale of the particle</value>
		private float scale;
		
		///<value> The amount of rotation the particle puts out</value>
		private float rotation;
		
		///<value>The amount of rotational speed of the particle</value>
        private float rotationSpeed;

        /// <summary>
		/// How long the particle should stay active for.
		/// </summary>
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }
		
		/// <summary>
		/// The current lifetime of the particle.
		/// </summary>
		public float TimeSinceStart
        {
            get { return timeSinceStart; }
            set { timeSinceStart = value;}
        }
		
		/// <summary>
		/// Scales the particles size
		/// </summary>
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }
		
		/// <summary>
        /// Rotation (angle, in radians).
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
			set { rotation = value;}
        }

        /// <summary>
        /// Rotation angular velocity. (radians/second)
        /// </summary>
        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }
		
		/// <summary>
		/// Returns true if the particle's time since start is less than its lifetime.
		/// </summary>
		public bool Active
        {
			// Becomes false on the update where accumulated time reaches Lifetime. Draw skips the
			// particle from then on.
			get { return TimeSinceStart < Lifetime; }
        }

        #endregion

        #region Initialization

		/// <summary>
        /// Initializes this particle. 
        /// </summary>
        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration,
			float lifetime, float scale, float rotationSpeed, bool useGravity)
        {
            Position = position;
            Velocity = velocity;
			Acceleration = acceleration;
			Lifetime = lifetime;
			Scale = scale;
            RotationSpeed = rotationSpeed;
			UseGravity = useGravity;
			
			// We initialize the currentTime to 0 to 'activate' the particle.
			TimeSinceStart = 0.0f;
			
			//Start with a random rotation
			Rotation = ParticleManager.RandomBetween(0, MathHelper.TwoPi);
		}

		#endregion

		#region Update

		/// <summary>
		/// Updates the particle using the given elapsed game time. This will integrate the
		/// particle's velocity and simulate gravity on it.
		/// </summary>
		/// <param name="dt"> Elapsed time since the last update, in seconds. </param>
		public void Update(float dt)
		{
			//Update the velocity and position with respect to the time elapsed
			Velocity += Acceleration * dt;
			
			// Adds a flat 5 per call regardless of dt. At 60 updates per second that is 300
			// units/s of speed gained each second.
			if(UseGravity)
				Velocity += new Vector2(0,5);
			
			// Uses the velocity already updated this step, so acceleration takes effect in the
			// same update.
			Position += Velocity * dt;
			
			Rotation += RotationSpeed * dt;
			
			//Add to the time since start
			TimeSinceStart += dt;
		}
		#endregion
	}
	
	////Spark Particle////////////////////////////////////////////////////
	public class SparkParticle : Particle
	{
		public BallType type;
	}
	#endregion
	
	#region ParticleGroupings
	/// <summary>
	/// Smoke puff: each AddParticles call spawns 5 to 7 particles, each living 0.3 to 0.8 s.
	/// </summary>
	public class ExplosionSmokeParticleGrouping : ParticleGrouping
    {
		public ExplosionSmokeParticleGrouping(int howManyEffects) : base(howManyEffects) 
		{
			
		}
        #region Initialization

        /// <summary>
        /// Loads the particle texture and sets the particle constants
        /// </summary>
        protected override void InitializeConstants()
        {
			textureFilename = "Textures/Gameplay/explosionSmokeParticle";

            // Equal bounds give every particle the same initial speed of 5.
            minInitialSpeed = 5;
            maxInitialSpeed = 5;

			minAcceleration = -40;
			maxAcceleration = -50;

			minLifetime = 0.3f;
			maxLifetime = 0.8f;

			minScale = 0.4f;
			maxScale = 0.75f;

            // number of particles that are added with each call to AddParticles().
            minNumParticles = 5;
            // Read together with minNumParticles as the per-call count range.
            maxNumParticles = 7;
			
			// At most π/4 rad/s either way, so over the longest 0.8 s life a particle turns at
			// most about 0.63 rad.
			minRotationSpeed = -MathHelper.PiOver4;
			maxRotationSpeed = MathHelper.PiOver4;
			
			// Blended by alpha, which is why Draw scales the color by relativeAge.
			blendState = BlendState.AlphaBlend;
        }
        #endregion
        #region Drawing
        /// <summary>
        /// Custom particle draw that adds color and a fade in and out effect to the
        /// particle system
        /// </summary>
        /// <param name="gameTime">GameTime</param>
        /// <param name="spriteBatch"></param>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (Particle particle in particles)
            {
                // Dead particles stay in the collection and are only skipped here.
                if (particle.Active)
                {
                    // Normalize the age of the particle so that it is between 0 and 1.
                    float normalizedLifetime = particle.TimeSinceStart / particle.Lifetime;

                    // relativeAge is 0 at the beginning, 1 at the midpoint, and 0 at the end.
                    float relativeAge = 4.0f * normalizedLifetime * (1.0f - normalizedLifetime);

                    //  Clamp between 0 and .5
                    relativeAge = MathHelper.Clamp(relativeAge, 0, .5f);

                    // Create the color based on relative age of particle
                    Color color = Color.White * relativeAge;

                    //Use the normalized lifetime so that the explosion starts to expand
                    float scale = particle.Scale * (.75f + .25f * normalizedLifetime);
                    // Opacity hits its 0.5 cap at about 15% of the lifetime and holds until about
                    // 85%. Scale grows from 75% to 100% of Scale, e.g. 0.4 goes from 0.3 to 0.4.
                    spriteBatch.Draw(texture, particle.Position, null, color,
                        particle.Rotation, origin, scale, SpriteEffects.None, 0);
                }
            }
        }
        #endregion
    }
	#endregion ParticleGroupings
}
