// Stand-in for SunBurn's core (SynapseGaming.LightingSystem.Core): the scene interface that holds and
// updates the managers, the frame state, preferences and the splash component. No lighting is rendered.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    public enum DetailPreference { Off, High }

    public enum SamplingPreference { Bilinear, Anisotropic }

    public enum ObjectFilter { All }

    public interface INamedObject
    {
        string Name { get; set; }
    }

    /// <summary>
    /// A manager held by a SceneInterface, updated and cleared through it.
    /// </summary>
    public interface IManagerService
    {
        void Update(GameTime gameTime);
        void Clear();
    }

    public class LightingSystemPreferences
    {
        public DetailPreference EffectDetail { get; set; }
        public int MaxAnisotropy { get; set; }
        public DetailPreference PostProcessingDetail { get; set; }
        public DetailPreference ShadowDetail { get; set; }
        public float ShadowQuality { get; set; }
        public SamplingPreference TextureSampling { get; set; }
        public DetailPreference LightingDetail { get; set; }
    }

    public class LightingSystemManager
    {
        public LightingSystemManager(IServiceProvider services, ContentManager content)
        {
        }
    }

    /// <summary>
    /// Per-frame view state. Nothing is projected, as nothing is rendered in 3D.
    /// </summary>
    public class SceneState
    {
        public void BeginFrameRendering(Vector2 viewPosition, float viewWidth, float aspectRatio, GameTime gameTime,
            object environment, FrameBuffers frameBuffers, bool renderingToScreen)
        {
        }

        public void EndFrameRendering()
        {
        }
    }

    public class SceneInterface
    {
        private readonly List<IManagerService> _managerList = new List<IManagerService>();

        public LightManager LightManager { get; private set; }
        public ObjectManager ObjectManager { get; private set; }
        public RenderManager RenderManager { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        public bool ShowConsole { get; set; }

        public SceneInterface(IGraphicsDeviceService graphics)
        {
        }

        public void CreateDefaultManagers(bool deferredRendering)
        {
            AddManager(LightManager = new LightManager());
            AddManager(ObjectManager = new ObjectManager());
            AddManager(RenderManager = new RenderManager());
            AddManager(ResourceManager = new ResourceManager());
        }

        public void AddManager(IManagerService manager)
        {
            lock (_managerList)
                _managerList.Add(manager);
        }

        public void RemoveManager(IManagerService manager)
        {
            lock (_managerList)
                _managerList.Remove(manager);
            if (manager == LightManager) LightManager = null;
            if (manager == ObjectManager) ObjectManager = null;
            if (manager == RenderManager) RenderManager = null;
            if (manager == ResourceManager) ResourceManager = null;
        }

        /// <summary>
        /// Returns the first added manager of type T; throws if there is none and it is required.
        /// </summary>
        public T GetManager<T>(bool required) where T : class
        {
            foreach (IManagerService manager in _CopyManagers())
                if (manager is T found)
                    return found;
            if (required)
                throw new InvalidOperationException("No " + typeof(T).Name + " has been added to the scene.");
            return null;
        }

        /// <summary>
        /// Updates every added manager, in the order they were added.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            foreach (IManagerService manager in _CopyManagers())
                manager.Update(gameTime);
        }

        /// <summary>
        /// Nothing to apply: the stand-in has no lighting, shadows or post-processing.
        /// </summary>
        public void ApplyPreferences(LightingSystemPreferences preferences)
        {
        }

        public void BeginFrameRendering(SceneState state)
        {
        }

        public void EndFrameRendering()
        {
        }

        /// <summary>
        /// Empties every manager (scenes, lights, sprite containers, owned resources).
        /// </summary>
        public void Clear()
        {
            foreach (IManagerService manager in _CopyManagers())
                manager.Clear();
        }

        /// <summary>
        /// Nothing is held on the device, so unloading drops what the managers keep.
        /// </summary>
        public void Unload()
        {
            Clear();
        }

        // The managers are touched from the game thread and the loading thread.
        private IManagerService[] _CopyManagers()
        {
            lock (_managerList)
                return _managerList.ToArray();
        }
    }

    /// <summary>
    /// Holds back the game for a short display before it starts, clearing the screen meanwhile.
    /// </summary>
    public class SplashScreenGameComponent : DrawableGameComponent
    {
        private static readonly TimeSpan _displayTime = TimeSpan.FromSeconds(2);
        private TimeSpan _shownFor;

        public static bool DisplayComplete { get; private set; }

        public bool ShowDuringDevelopment { get; set; }

        public SplashScreenGameComponent(Game game, IGraphicsDeviceService graphics)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            _shownFor += gameTime.ElapsedGameTime;
            if (!ShowDuringDevelopment || _shownFor >= _displayTime)
                DisplayComplete = true;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!DisplayComplete)
                GraphicsDevice.Clear(Color.Black);
        }
    }
}
