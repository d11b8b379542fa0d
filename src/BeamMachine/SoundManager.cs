using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BeamMachine
{
    /// <summary>
    /// Singleton wrapper over XACT. A sound group is a wave bank and its sound bank kept under a
    /// name; every cue played is tracked so it can be stopped or cleaned up later. Groups are
    /// registered on the loading thread while cues play on the game thread, so all work is locked.
    /// </summary>
    public sealed class SoundManager
    {
        #region Sound Group

        public class SoundGroup
        {
            public String Name;
            public WaveBank WaveBank;
            public SoundBank SoundBank;
        }

        #endregion
        #region Members

        private static readonly SoundManager _instance = new SoundManager();

        private readonly object _lock = new object();
        private readonly Dictionary<String, SoundGroup> _soundGroups = new Dictionary<String, SoundGroup>();
        private readonly List<CueTracker> _cues = new List<CueTracker>();
        private AudioEngine _audioEngine;

        #endregion
        #region Static Singleton Access

        public static SoundManager Instance
        {
            get { return _instance; }
        }

        private SoundManager()
        {
        }

        #endregion
        #region Engine and Groups

        public void Initialize(String xgsPath)
        {
            lock (_lock)
                _audioEngine = new AudioEngine(xgsPath);
        }

        public void RegisterSoundGroup(String name, String waveBankPath, String soundBankPath)
        {
            lock (_lock)
            {
                SoundGroup group = new SoundGroup();
                group.Name = name;
                group.WaveBank = new WaveBank(_audioEngine, waveBankPath);
                group.SoundBank = new SoundBank(_audioEngine, soundBankPath);
                _soundGroups[name] = group;
            }
        }

        public SoundGroup GetSoundGroup(String name)
        {
            lock (_lock)
                return _soundGroups.GetValueOrDefault(name);
        }

        /// <summary>
        /// Removes the group, stops and disposes the cues played from it, then disposes its banks.
        /// </summary>
        public void UnregisterSoundGroup(SoundGroup group)
        {
            lock (_lock)
            {
                if (group == null || !_soundGroups.Remove(group.Name))
                    return;

                _cues.RemoveAll(tracker => tracker.SoundGroupName == group.Name && _StopAndDispose(tracker));
                group.SoundBank.Dispose();
                group.WaveBank.Dispose();
            }
        }

        #endregion
        #region Cues

        /// <summary>
        /// Plays the named cue from the group's sound bank and returns it; null if no such group is
        /// registered.
        /// </summary>
        public Cue PlaySound(String soundGroupName, String cueName)
        {
            lock (_lock)
            {
                SoundGroup group;
                if (!_soundGroups.TryGetValue(soundGroupName, out group))
                    return null;

                Cue cue = group.SoundBank.GetCue(cueName);
                cue.Play();
                _cues.Add(new CueTracker(soundGroupName, cue));
                return cue;
            }
        }

        public void SetVolume(String categoryName, float volume)
        {
            lock (_lock)
                _audioEngine.GetCategory(categoryName).SetVolume(volume);
        }

        /// <summary>
        /// Updates the engine and forgets cues that have finished or were disposed.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            lock (_lock)
            {
                _audioEngine.Update();
                _cues.RemoveAll(tracker => tracker.Cue.IsDisposed || tracker.Cue.IsStopped);
            }
        }

        public void StopAllCues()
        {
            lock (_lock)
            {
                foreach (CueTracker tracker in _cues)
                {
                    if (!tracker.Cue.IsDisposed)
                        tracker.Cue.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        public void CleanAllCues()
        {
            lock (_lock)
            {
                foreach (CueTracker tracker in _cues)
                    _StopAndDispose(tracker);
                _cues.Clear();
            }
        }

        private static bool _StopAndDispose(CueTracker tracker)
        {
            if (!tracker.Cue.IsDisposed)
            {
                tracker.Cue.Stop(AudioStopOptions.Immediate);
                tracker.Cue.Dispose();
            }
            return true;
        }

        #endregion
    }
}
