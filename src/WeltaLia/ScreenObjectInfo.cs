/*
 * Shared drawing state for a screen object: position, scale, depth, rotation, visibility, tint,
 * pulse timing and handlers. It can also hold an optional mount to another named object at an
 * offset.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace WeltaLia
{
    public class ScreenObjectInfo
    {
        public Vector2 Position;
        public Vector2 Size = Vector2.One;
        public float Depth;
        public float Rotation;
        public bool Visible = true;
        public SpriteEffects SpriteEffect = SpriteEffects.None;
        public float PulseTime = 0f;
        public float VisibilityMod = 0;
        public float VisibilityLevel = 1;
        public Color Color = Color.White;
        public EventHandler<EventArgs> PulseOn = null;
        public EventHandler<EventArgs> PulseOff = null;
        public string MountedToObjectName;
        public Vector2 MountOffset;
        public string Key;

        /// <summary>
        /// Takes effect only when no mount name is set yet; a later call is ignored and the first
        /// name and offset are kept.
        /// </summary>
        public void Mount(string name, Vector2 offset)
        {
            if (!string.IsNullOrEmpty(MountedToObjectName)) // no dual mounting system for now.
                return;
            MountedToObjectName = name;
            MountOffset = offset;
        }
    }
}
