using System;
using System.Collections.Generic;
using System.Linq;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace BeamMachine
{
	/// <summary>
	/// Lazily created singleton that owns the shared save device, one slot per player for player
	/// save devices, and the saving and loading flags the rest of the game polls.
	/// </summary>
	public sealed class StorageManager
	{
		#region Storage Members

		private SharedSaveDevice _sharedSaveDevice;
		private PlayerSaveDevice[] _playerSaveDevices = new PlayerSaveDevice[GameManager.MAX_CONTROLLERS];
		private string _storageName = string.Empty;
		private Microsoft.Xna.Framework.Storage.StorageContainer _container;
		private bool _isSaving;
		private bool _isLoading;

		#endregion
		#region Static Singleton Access

		private static StorageManager _instance;

		public static StorageManager Instance
		{
			get
			{
				// The first access also makes sure a GamerServicesComponent exists, since the
				// storage prompts need gamer services; one is added and initialized only if none
				// is already registered.
				if (_instance == null)
				{
					_instance = new StorageManager();
					bool gamerServices = false;
					foreach (var component in BeamMachineGame.Instance.Components)
					{
						// The cast throws if any registered component is not a GameComponent.
						GameComponent gameComponent = (GameComponent)component;
						if (gameComponent is GamerServicesComponent)
						{
							gamerServices = true;
						}
					}
					if (!gamerServices)
					{
						var gamerServicesComponent = new GamerServicesComponent(BeamMachineGame.Instance);
						BeamMachineGame.Instance.Components.Add(gamerServicesComponent);
						gamerServicesComponent.Initialize();
					}
				}
				return _instance;
			}
		}
		#endregion

		#region Singleton Initializer

		private StorageManager()
		{
		}

		#endregion

		#region C# Properties

		public bool IsSaving
		{
			get { return _isSaving; }
		}

		public bool IsLoading
		{
			get { return _isLoading; }
		}

		#endregion

		#region StorageHandling Accessors

		public Microsoft.Xna.Framework.Storage.StorageContainer Container
		{
			get { return _container; }
		}

		public SharedSaveDevice SharedSaveDevice
		{
			get { return _sharedSaveDevice; }
		}

		public PlayerSaveDevice[] PlayerSaveDevices
		{
			get { return _playerSaveDevices; }
		}

		public string StorageName
		{
			// Starts empty; the first non-empty value assigned becomes permanent and later
			// assignments are ignored.
			get { return _storageName; }
			set
			{
				// can't change once it's set.
				if (_storageName != string.Empty)
					return;
				_storageName = value;
			}
		}

		#endregion

		#region Initialize Storage Methods

		/// <summary>
		/// Initializes the SharedSaveDevice.  This must be called before any device selection prompts are shown.
		/// The suggested place for shared device initialization is Game.Initialize()
		/// </summary>
		public void InitializeSharedSaveDevice()
		{
			// Called again before each player device is made, so both kinds of device show their
			// prompts in English.
			EasyStorageSettings.SetSupportedLanguages(Language.English);

			_sharedSaveDevice = new SharedSaveDevice();

			// Set the default cases to prompt the user for what to do.
			_sharedSaveDevice.DeviceSelectorCanceled += _PromptForDevice;
			_sharedSaveDevice.DeviceDisconnected += _PromptForDevice;

			_sharedSaveDevice.DeviceSelected += BeamMachineGame.Instance.StorageSelected;
			_sharedSaveDevice.DeviceReselectPromptClosed += BeamMachineGame.Instance.StorageNotSelected;

			// Guarded so that calling this twice does not register the same component twice.
			if (!BeamMachineGame.Instance.Components.Contains(Instance.SharedSaveDevice))
				BeamMachineGame.Instance.Components.Add(Instance.SharedSaveDevice);

			// Must come after the handlers are attached, or a quick selection would be missed.
			_sharedSaveDevice.PromptForDevice();
		}

		/// <summary>
		/// The shared device's default case: a canceled selector or a lost device prompts the user.
		/// One named handler, so InvalidateSharedSaveDevice can release it.
		/// </summary>
		private static void _PromptForDevice(object s, SaveDeviceEventArgs e)
		{ e.Response = SaveDeviceEventResponse.Prompt; }

		public void ChangeSharedSaveDevice()
		{
			_sharedSaveDevice.ForcePromptForDevice();
		}

		/// <summary>
		/// Prepares the storage manager for a save operation.  Shows the saving prompt and waits for the
		/// shared device to report that the save has completed.
		/// </summary>
		public void BeginSave()
		{
			_isSaving = true;
			BeamMachineGame.Instance.SceneInterfaceController.CreateSavingPrompt();
			// The handler is detached again in EndSave, so every BeginSave must be paired with a
			// completed save or the flag stays true.
			_sharedSaveDevice.SaveCompleted += new SaveCompletedEventHandler(EndSave);
		}

		public void EndSave(object invoker, EasyStorage.FileActionCompletedEventArgs e)
		{
			// Stop caring about this event.
			_sharedSaveDevice.SaveCompleted -= new SaveCompletedEventHandler(EndSave);

			_isSaving = false;
		}

		/// <summary>
		/// Prepares the game for a load operation.  Shows the loading prompt and waits for the
		/// shared device to report that the load has completed.
		/// </summary>
		public void BeginLoad()
		{
			_isLoading = true;
			BeamMachineGame.Instance.SceneInterfaceController.CreateLoadingPrompt();
			_sharedSaveDevice.LoadCompleted += new LoadCompletedEventHandler(EndLoad);

		}

		public void EndLoad(object invoker, EasyStorage.FileActionCompletedEventArgs e)
		{
			// Stop caring about this event.
			_sharedSaveDevice.LoadCompleted -= new LoadCompletedEventHandler(EndLoad);

			if (e.Error != null)
			{
				// Only an InvalidOperationException reaches the prompts; a missing file or any
				// other error just clears the loading flag.
				if (!(e.Error is System.IO.FileNotFoundException) && e.Error is System.InvalidOperationException)
				{
					// A device that is not ready means storage cannot be reached, so every
					// controller is offered a dismiss-only warning and the game goes back to the
					// title screen.
					if (!StorageManager.Instance.SharedSaveDevice.IsReady)
					{
						string helpText = "Unable to access the storage device at this time.  Returning to the Title Screen to prevent data corruption.";
						BeamMachineGame.Instance.SceneInterfaceController.CreatePrompt(
							"WARNING",
							helpText,
							null,
							BeamMachineGame.Instance.DestroyPrompt,
							new List<int>() { (int)Microsoft.Xna.Framework.PlayerIndex.One, (int)Microsoft.Xna.Framework.PlayerIndex.Two, (int)Microsoft.Xna.Framework.PlayerIndex.Three, (int)Microsoft.Xna.Framework.PlayerIndex.Four },
							null,
							false
						);
						BeamMachineGame.Instance.SceneInterfaceController.NextInterface = new FrontEndScreenGroup("title screen", false, BeamMachineGame.Instance.GraphicsDeviceManager);
					}
					else
					{
						// A ready device that still failed is treated as corrupt data, and only
						// the active controller may choose to overwrite it.
						string helpText = "The current save data is corrupted and needs to be deleted.  Would you like to overwrite the save data now?";
						BeamMachineGame.Instance.SceneInterfaceController.CreatePrompt(
							"WARNING",
							helpText,
							BeamMachineGame.Instance.OverwriteSaveData,
							BeamMachineGame.Instance.DestroyPrompt,
							new List<int>() { BeamMachineGame.Instance.ActiveController },
							null,
							true
						);
					}
				}
			}
			// Cleared on every path, including after an error prompt is shown.
			_isLoading = false;
		}

		/// <summary>
		/// Initializes the specified PlayerSaveDevice.  This must be called before any device initalization methods
		/// can be called.  Suggested place for PlayerIndex device initialization is before a save or load operation,
		/// or when a player selects or logs onto his name in the Gamer Services lobby.
		/// 
		/// NOTE:  When promptForDevice is true, this method will ask the player to select a device.
		/// </summary>
		/// <param name="index">The player whose save device is initialized.</param>
		/// <param name="promptForDevice">Whether the player is asked to select a device.</param>
		public void InitializePlayerSaveDevice(Microsoft.Xna.Framework.PlayerIndex index, bool promptForDevice)
		{
			// A player who already has a device keeps it; no new prompt or handlers are added.
			for (int i = 0; i < _playerSaveDevices.Length; i++)
			{
				if (_playerSaveDevices[i] != null && _playerSaveDevices[i].Player == index)
				{
					return;
				}
			}

			EasyStorageSettings.SetSupportedLanguages(Language.English);

			PlayerSaveDevice playerDevice = new PlayerSaveDevice(index);
			// The player index is used as the slot, so the four slots match PlayerIndex One to
			// Four.
			_playerSaveDevices[(int)index] = playerDevice;

			if (promptForDevice)
			{
				// Set the default cases to force a device selection.
				playerDevice.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e)
				{ e.Response = SaveDeviceEventResponse.Force; };
				playerDevice.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
				{ e.Response = SaveDeviceEventResponse.Force; };

				playerDevice.PromptForDevice();
			}
		}

		/// <summary>
		/// Invalidates all devices.  Always call this method when exiting the game.
		/// </summary>
		public void InvalidateSharedSaveDevice()
		{
			// release all events.
			if (_sharedSaveDevice != null)
			{
				// Set the default cases
				_sharedSaveDevice.DeviceSelectorCanceled -= _PromptForDevice;
				_sharedSaveDevice.DeviceDisconnected -= _PromptForDevice;

				_sharedSaveDevice.DeviceSelected -= BeamMachineGame.Instance.StorageSelected;
				_sharedSaveDevice.DeviceReselectPromptClosed -= BeamMachineGame.Instance.StorageNotSelected;
				BeamMachineGame.Instance.Components.Remove(Instance.SharedSaveDevice);
				_sharedSaveDevice = null;
			}

			// dump container
			if (_container != null)
			{
				// Releases the open container so it is not held after exit.
				_container.Dispose();
				_container = null;
			}
		}

		#endregion
	}
}
