// Stand-in for SunBurn's lights (SynapseGaming.LightingSystem.Lights): light types and the light manager,
// which keeps what is submitted. No light is rendered.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Lights
{
    public enum LightingType { Radial }

    public class BaseLight
    {
        public bool Enabled { get; set; } = true;
        public Vector3 DiffuseColor { get; set; }
        public Vector3 Position { get; set; }
        public float Radius { get; set; }
        public float Intensity { get; set; }
        public float FalloffStrength { get; set; }
    }

    public class PointLight : BaseLight
    {
        public LightingType LightingType { get; set; }
    }

    public class SpotLight : BaseLight
    {
        public Vector3 Direction { get; set; }
        public bool FillLight { get; set; }
        public float Angle { get; set; }
        public float Volume { get; set; }
    }

    /// <summary>
    /// Keeps the scenes and lights submitted to it.
    /// </summary>
    public class LightManager : IManagerService
    {
        private readonly List<object> _submitted = new List<object>();

        public void Submit(Scene scene)
        {
            lock (_submitted)
                _submitted.Add(scene);
        }

        public void Submit(BaseLight light)
        {
            lock (_submitted)
                _submitted.Add(light);
        }

        public void Remove(BaseLight light)
        {
            lock (_submitted)
                _submitted.Remove(light);
        }

        /// <summary>
        /// Adds every submitted light to results.
        /// </summary>
        public void Find(List<BaseLight> results, ObjectFilter filter)
        {
            lock (_submitted)
                results.AddRange(_submitted.OfType<BaseLight>());
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Clear()
        {
            lock (_submitted)
                _submitted.Clear();
        }
    }
}
