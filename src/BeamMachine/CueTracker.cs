/*
 * Value pair that ties a sound cue to the name of the sound group it came from.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace BeamMachine
{
    public struct CueTracker
    {
        public string SoundGroupName;
        public Cue Cue;

        public CueTracker(String soundGroupName, Cue cue)
        {
            SoundGroupName = soundGroupName;
            Cue = cue;
        }
    }
}
