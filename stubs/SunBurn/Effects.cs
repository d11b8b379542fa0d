// Stand-in for SunBurn's materials (SynapseGaming.LightingSystem.Effects): BaseRenderableEffect and its
// content reader. It derives from BasicEffect, which MonoGame builds without shader bytecode of our own.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SynapseGaming.LightingSystem.Effects
{
    public class BaseRenderableEffect : BasicEffect
    {
        public BaseRenderableEffect(GraphicsDevice device)
            : base(device)
        {
        }
    }

    /// <summary>
    /// Reads a material from an .xnb; the placeholder materials carry no data.
    /// </summary>
    public class BaseRenderableEffectReader : ContentTypeReader<BaseRenderableEffect>
    {
        protected override BaseRenderableEffect Read(ContentReader input, BaseRenderableEffect existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return existingInstance ?? new BaseRenderableEffect(graphics.GraphicsDevice);
        }
    }
}
