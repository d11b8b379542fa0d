// Stand-in for SunBurn's renderer (SynapseGaming.LightingSystem.Rendering): object, sprite, render and
// resource managers that keep what they are given, scenes and their content reader. It draws nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    public class Scene : INamedObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Reads a Scene from an .xnb; the placeholder scenes carry no objects or lights.
    /// </summary>
    public class SceneReader : ContentTypeReader<Scene>
    {
        protected override Scene Read(ContentReader input, Scene existingInstance)
        {
            return existingInstance ?? new Scene();
        }
    }

    public class FrameBuffers
    {
        public FrameBuffers(IGraphicsDeviceService graphics, DetailPreference precision, DetailPreference antiAliasing)
        {
        }
    }

    /// <summary>
    /// Keeps the scenes and sprite containers submitted to it.
    /// </summary>
    public class ObjectManager : IManagerService
    {
        private readonly List<object> _objects = new List<object>();

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Submit(Scene scene)
        {
            lock (_objects)
                _objects.Add(scene);
        }

        public void Submit(SpriteContainer container)
        {
            lock (_objects)
                _objects.Add(container);
        }

        public void Remove(SpriteContainer container)
        {
            lock (_objects)
                _objects.Remove(container);
        }

        public void Clear()
        {
            lock (_objects)
                _objects.Clear();
        }
    }

    /// <summary>
    /// A batch of material sprites, refilled between Begin and End.
    /// </summary>
    public class SpriteContainer
    {
        private record struct Sprite(Effect Material, Vector2 Size, Vector2 Position, float Rotation,
            Vector2 Origin, Vector2 UVSize, Vector2 UVPosition, float LayerDepth);

        private readonly List<Sprite> _sprites = new List<Sprite>();

        /// <summary>
        /// Starts a new batch, dropping the sprites of the previous one.
        /// </summary>
        public void Begin()
        {
            Clear();
        }

        public void Add(Effect material, Vector2 size, Vector2 position, float rotation, float layerDepth)
        {
            Add(material, size, position, rotation, Vector2.Zero, Vector2.One, Vector2.Zero, layerDepth);
        }

        public void Add(Effect material, Vector2 size, Vector2 position, float rotation, Vector2 origin,
            Vector2 uvSize, Vector2 uvPosition, float layerDepth)
        {
            lock (_sprites)
                _sprites.Add(new Sprite(material, size, position, rotation, origin, uvSize, uvPosition, layerDepth));
        }

        public void End()
        {
        }

        public void Clear()
        {
            lock (_sprites)
                _sprites.Clear();
        }
    }

    public class SpriteManager : IManagerService
    {
        public SpriteManager(IGraphicsDeviceService graphics)
        {
        }

        public SpriteContainer CreateSpriteContainer()
        {
            return new SpriteContainer();
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Clear()
        {
        }
    }

    /// <summary>
    /// Renders no 3D scene and no material sprites; SpriteBatch drawing is the game's own.
    /// </summary>
    public class RenderManager : IManagerService
    {
        public void Render()
        {
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Clear()
        {
        }
    }

    /// <summary>
    /// Keeps the resources handed to it until it is cleared.
    /// </summary>
    public class ResourceManager : IManagerService
    {
        private readonly List<object> _owned = new List<object>();

        public void AssignOwnership(FrameBuffers frameBuffers)
        {
            lock (_owned)
                _owned.Add(frameBuffers);
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Clear()
        {
            lock (_owned)
                _owned.Clear();
        }
    }
}
