#region Using Statements

using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

using EasyStorage;

using WeltaLia;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;


#endregion

namespace BeamMachine
{
    #region Settings Class

    /// <summary>
    /// Holds all the user-configurable settings
    /// </summary>
    public class Settings
    {
        #region Declarations

        /// <summary>
        /// These defaults are used when no save is loaded or on ResetSettings; volumes are
        /// percentages from 0 to 100.
        /// </summary>
        private const DifficultyEnum DEFAULT_DIFFICULTY = DifficultyEnum.Medium;
        private const int DEFAULT_MUSIC_VOLUME = 100;
        private const int DEFAULT_DR_LIS_VOLUME = 100;
        private const int DEFAULT_EFFECTS_VOLUME = 100;
        

        private int _musicVolume;
        private int _effectsVolume;
        private int _drLisVolume;
        private DifficultyEnum _difficulty;

        /// <summary>
        /// These two fields are private and readonly, so XmlSerializer would not write them anyway.
        /// </summary>
        [XmlIgnore]
        private readonly string _containerName = "Beam Machine Settings - ";
        [XmlIgnore]
        private readonly string _settingsFilename = "settings.lst";

        private string _gamertag;

        #endregion

        #region Enums

        /// <summary>
        /// Describe the difficulty levels
        /// </summary>
        public enum DifficultyEnum
        {
            Easy,
            Medium,
            Hard,
            Expert
        }



        #endregion

        #region Properties

        /// <summary>
        /// Retrieve the value of the difficulty setting
        /// </summary>
        public DifficultyEnum Difficulty
        {
            get { return _difficulty; }
            set { _difficulty = value; }
        }

        public int MusicVolume
        {
            get { return _musicVolume; }
            set { _musicVolume = value; }
        }
        public int EffectsVolume
        {
            get { return _effectsVolume; }
            set { _effectsVolume = value; }
        }
        public int DrLisVolume
        {
            get { return _drLisVolume; }
            set { _drLisVolume = value; }
        }

        #endregion

        #region Methods

		/// <summary>
		/// Load the settings.
		/// </summary>
		public void InitializeSettings()
		{
            // With an empty gamertag the container name becomes just the prefix, and the gamertag
            // stays empty if no signed-in gamer matches the active controller.
            _gamertag = string.Empty;

		    // When saving is off or nobody is signed in, defaults are applied straight away;
		    // otherwise the fields keep their current values until the asynchronous load finishes.
		    if ( BeamMachineGame.Instance.ActiveControllerSignedIn && BeamMachineGame.Instance.DoSaveGame )
		    {
                _GetGamerTag();

                // If the save device is not ready, nothing is loaded and the defaults apply.
                if ( StorageManager.Instance.SharedSaveDevice.IsReady )
                {                    
                    // Start loading the settings file...
                    StorageManager.Instance.BeginLoad();
                    // The container is named per gamertag so each signed-in player has separate
                    // settings.
                    StorageManager.Instance.SharedSaveDevice.LoadAsync(
                        _containerName + _gamertag,
                        _settingsFilename,
                        stream =>
                        {
                            // Create a new instance of the serializer...
                            XmlSerializer serializer = new XmlSerializer(GetType());
                            // And use it to read the file back into a new settings object...
                            Settings loadedSettings = (Settings)serializer.Deserialize(stream);

                            // Copy the resulting properties in loadedSettings to this instance...
                            _InitSettings(loadedSettings);

                            stream.Close();
                        }
                    );
                }
                else
                {
                    _InitDefaultSettings();
                }
		    }
		    else
		    {
		        _InitDefaultSettings();
		    }
		}
        /// <summary>
        /// internal call to get the users gamertag to specify the save
        /// </summary>
        private void _GetGamerTag()
        {
            for(int i=0; i<Gamer.SignedInGamers.Count; i++)
            {
                // Only the gamer on the active controller is used; if none matches, the gamertag
                // from before is kept.
                if(Gamer.SignedInGamers[i].PlayerIndex == (PlayerIndex)BeamMachineGame.Instance.ActiveController)
                {
                    _gamertag = Gamer.SignedInGamers[i].Gamertag;
                }
            }


        }
        /// <summary>
        /// Initializes the settings with settings provided
        /// </summary>
        private void _InitSettings(Settings settings)
        {
            _musicVolume = settings._musicVolume;
            _effectsVolume = settings._effectsVolume;
            _drLisVolume = settings._drLisVolume;
            _difficulty = settings._difficulty;

            // Applying right after copying makes loaded volumes take effect without a further
            // call.
            ApplySettings();
        }


        /// <summary>
        /// Resets the settings to their defaults
        /// </summary>
        public void ResetSettings()
        {
            _InitDefaultSettings();
            // _InitDefaultSettings already applies the settings, so they are applied twice here.
            ApplySettings();
        }


        /// <summary>
        /// Save the settings.
        /// </summary>
        public void SaveSettings()
        {
            // Uses the same conditions as loading so a save and its later load resolve to the same
            // container.
            if(BeamMachineGame.Instance.DoSaveGame && BeamMachineGame.Instance.ActiveControllerSignedIn && StorageManager.Instance.SharedSaveDevice.IsReady)
            {
                // The gamertag is read again before saving since the signed-in gamer may have
                // changed since loading.
                _GetGamerTag();
                // Begin saving process...
                StorageManager.Instance.BeginSave();
                StorageManager.Instance.SharedSaveDevice.SaveAsync(
                    _containerName + _gamertag,
                    _settingsFilename,
                    stream =>
                    {
                        // Create a new instance of the serializer...
                        XmlSerializer serializer = new XmlSerializer(GetType());
                        // And write ourselves out to the file...
                        serializer.Serialize(stream, this);

                        stream.Close();
                    }
                );
            }

        }

        /// <summary>
        /// Internal method to initialize the default settings
        /// </summary>
        private void _InitDefaultSettings()
        {
            _musicVolume = DEFAULT_MUSIC_VOLUME;
            _effectsVolume = DEFAULT_EFFECTS_VOLUME;
            _drLisVolume = DEFAULT_DR_LIS_VOLUME;
            _difficulty = DEFAULT_DIFFICULTY;

            ApplySettings();
        }

        /// <summary>
        /// Applies the settings to the game
        /// </summary>
        public void ApplySettings()
        {
            // Stored volumes are percentages, so dividing by 100 gives a 0 to 1 scale; 75 becomes
            // 0.75.
            SoundManager.Instance.SetVolume("Effects", _effectsVolume / 100.0f);
            SoundManager.Instance.SetVolume("Music", _musicVolume / 100.0f);
            SoundManager.Instance.SetVolume("DrLi", _drLisVolume / 100.0f);
        }

        #endregion
    }

    #endregion

    #region AIInformation Struct

    /// <summary>
    /// Name and difficulty of a computer opponent
    /// </summary>
    public struct AIInformation
    {
        public string Name;
        public Settings.DifficultyEnum Difficulty;
    }

    #endregion
}
