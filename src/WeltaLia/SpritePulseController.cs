/*
 * Drives a list of entries, each tied to one ScreenObjectInfo. On every ProcessTick an entry
 * either flips Visible once PulseTime seconds have built up, firing PulseOn or PulseOff, or, when
 * VisibilityMod is non-zero, steps VisibilityLevel and bounces it between about -1 and 3. Entries
 * with a null SpriteInfo are dropped during the tick.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace WeltaLia
{
    public class SpritePulseController
    {
        public List<PulsingObject> _pulsingObjects = new List<PulsingObject>();

        public List<PulsingObject> PulsingObjects
        {
            get { return _pulsingObjects; }
        }

        public void AddPulsingObject(ScreenObjectInfo info, string name)
        {
            // PulseTime and VisibilityMod are copied from info when the entry is added; adding the
            // same info twice makes two entries.
            PulsingObject pulse = new PulsingObject(info.PulseTime, info.VisibilityMod, info, name);
            _pulsingObjects.Add(pulse);
        }

        /// <summary>
        /// Removes only the first matching entry and detaches its PulseOn and PulseOff handlers.
        /// </summary>
        public void CheckObjectForCleanup(ScreenObjectInfo sceneObject)
        {
            for (int i = 0; i < _pulsingObjects.Count; i++)
            {
                if (_pulsingObjects[i].SpriteInfo == sceneObject)
                {
                    _pulsingObjects[i].SpriteInfo.PulseOn = null;
                    _pulsingObjects[i].SpriteInfo.PulseOff = null;
                    _pulsingObjects.RemoveAt(i);
                    return;
                }
            }
        }

        public void ProcessTick(GameTime gameTime)
        {
            for (int i = 0; i < _pulsingObjects.Count; i++)
            {
                if (_pulsingObjects[i].SpriteInfo != null)
                {
                    PulsingObject pulse = _pulsingObjects[i];
                    float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Milliseconds become seconds, so PulseTime is in seconds; at 16.7 ms per
                    // tick, a PulseTime of 0.5 flips the flag about every 30 ticks.
                    pulse.TimeSinceLastPulse += (time / 1000.0f);

                    if(pulse.VisibilityMod == 0f)
                    {
                        if (pulse.TimeSinceLastPulse >= pulse.PulseTime)
                        {
                            pulse.TimeSinceLastPulse = 0f;
                            pulse.SpriteInfo.Visible = !pulse.SpriteInfo.Visible;

                            if (pulse.SpriteInfo.Visible == true)
                            {
                                if (pulse.SpriteInfo.PulseOn != null)
                                {
                                    pulse.SpriteInfo.PulseOn(this, null);
                                }
                            }
                            else
                            {
                                if (pulse.SpriteInfo.PulseOff != null)
                                {
                                    pulse.SpriteInfo.PulseOff(this, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The step is not scaled by time. Past 3 or below -1 the sign flips before
                        // the add: 2.9 + 0.2 gives 3.1, so the next tick flips to -0.2 and returns
                        // to 2.9.
                        if (pulse.SpriteInfo.VisibilityLevel > 3.0f || pulse.SpriteInfo.VisibilityLevel < -1.0f)
                        {
                            pulse.VisibilityMod *= -1f;
                        }

                        pulse.SpriteInfo.VisibilityLevel += pulse.VisibilityMod;
                    }

                    // PulsingObject is a struct, so pulse is a copy; writing it back keeps the new
                    // timer and step.
                    _pulsingObjects[i] = pulse;
                }
                else
                {
                    _pulsingObjects.RemoveAt(i);
                    // Stepping back revisits the entry that shifted into the removed slot.
                    i--;
                }
            }
        }

        public struct PulsingObject
        {
            public float TimeSinceLastPulse;
            public float PulseTime;
            public float VisibilityMod;
            public ScreenObjectInfo SpriteInfo;
            public string Name; //For test reasons
            
            public PulsingObject(float pulseTime, float visibilityMod, ScreenObjectInfo spriteInfo, string name)
            {
                TimeSinceLastPulse = 0f;
                PulseTime = pulseTime;
                VisibilityMod = visibilityMod;
                SpriteInfo = spriteInfo;
                Name = name;
            }
        }
    }
}
