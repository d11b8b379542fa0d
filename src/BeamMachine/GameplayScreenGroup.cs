/*
 * Sets up the gameplay screen group. The constructor records which controllers are playing, then
 * Load fills the effect and texture lookups and registers and loads particle groupings. Load also
 * configures the lighting preferences, submits the gameplay light rig and registers the in-game
 * sound group. The first play screen is built in Load but only handed to the screen manager when
 * the loading-screen cleanup event fires StartGame. UnloadScreenGroup tears down the game state
 * and the sound group before the base cleanup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WeltaLia;
using ParticleSystem;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace BeamMachine
{
	public class GameplayScreenGroup : ScreenGroupInterface
	{
		public GameplayScreenGroup(List<int> indexes, bool requiresLoadingScreen, IGraphicsDeviceService graphics) : base(requiresLoadingScreen, graphics)
		{
			// Stores the controller list on the game-wide GameManager rather than on this object.
			// Load later reads it back to build the two-board play screen.
			GameManager.Instance.ControllerIndexes = indexes;
		}

		public override void Load()
		{
			// Effects are stored under string keys that other code uses for lookup. "GrayBall"
			// appears here and again in the texture lookup, which is a separate collection.
			_effectDictionary.Add("background", BeamMachineGame.Instance.Content.Load<SynapseGaming.LightingSystem.Effects.BaseRenderableEffect>("Materials/Gameplay/background"));
			_effectDictionary.Add("boardOutline", BeamMachineGame.Instance.Content.Load<SynapseGaming.LightingSystem.Effects.BaseRenderableEffect>("Materials/Gameplay/boardOutline"));
			_effectDictionary.Add("GrayBall", BeamMachineGame.Instance.Content.Load<SynapseGaming.LightingSystem.Effects.BaseRenderableEffect>("Materials/Gameplay/grayBall"));
			_effectDictionary.Add("GrayBallTube", BeamMachineGame.Instance.Content.Load<SynapseGaming.LightingSystem.Effects.BaseRenderableEffect>("Materials/Gameplay/grayBallTube"));

			// Every texture needed during play is loaded up front under a fixed key. Renaming a
			// key means updating each place that looks it up by that string.
			_textureDictionary.Add("board", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/boardComponent"));
			_textureDictionary.Add("RedBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/redBall"));
			_textureDictionary.Add("BlueBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/blueBall"));
			_textureDictionary.Add("GreenBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/greenBall"));
			_textureDictionary.Add("PurpleBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/purpleBall"));
			_textureDictionary.Add("GoldBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/goldBall"));
			_textureDictionary.Add("GrayBall", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/grayBall"));
			_textureDictionary.Add("RedBeam", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/redBeam"));
			_textureDictionary.Add("BlueBeam", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/blueBeam"));
			_textureDictionary.Add("GreenBeam", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/greenBeam"));
			_textureDictionary.Add("PurpleBeam", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/purpleBeam"));
			_textureDictionary.Add("GoldBeam", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/goldBeam"));
			_textureDictionary.Add("RedBallCenterGlow", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/redBallCenterGlow"));
			_textureDictionary.Add("BlueBallCenterGlow", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/blueBallCenterGlow"));
			_textureDictionary.Add("GreenBallCenterGlow", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/greenBallCenterGlow"));
			_textureDictionary.Add("PurpleBallCenterGlow", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/purpleBallCenterGlow"));
			_textureDictionary.Add("GoldBallCenterGlow", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/goldBallCenterGlow"));
			_textureDictionary.Add("GrayBallLight", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/grayBallLight"));
			_textureDictionary.Add("GrayBallLightOn", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/grayBallLightOn"));
			_textureDictionary.Add("claw", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/clawAnim"));
			_textureDictionary.Add("promptBG", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/promptBackground"));
			_textureDictionary.Add("easy", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/easy"));
			_textureDictionary.Add("medium", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/medium"));
			_textureDictionary.Add("hard", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/hard"));
			_textureDictionary.Add("expert", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/expert"));
			_textureDictionary.Add("laser", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/laserPointer"));
			_textureDictionary.Add("gameOver", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/gameOver"));
			_textureDictionary.Add("defaultGamerpic", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/FrontEnd/noGamerProfilePic"));
			_textureDictionary.Add("comboStamp", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/comboStamp"));
			_textureDictionary.Add("continueScreen", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/arcadeContinue"));
			_textureDictionary.Add("nextLevelScreen", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/nextLevelScreen"));
			_textureDictionary.Add("congratulationsBackground", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/congratulationsBackground"));
			_textureDictionary.Add("arcadeStats", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/arcadeStats"));
			_textureDictionary.Add("ribbonCircle", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/ribbonCircle"));
			_textureDictionary.Add("ribbonBottom", BeamMachineGame.Instance.Content.Load<Texture2D>("Textures/Gameplay/ribbonBottom"));

			// Groupings are added to the game-wide particle manager, not to this screen group. The
			// number passed to each constructor is forwarded unchanged.
			BeamMachineGame.Instance.ParticleManager.ParticleGroupings.Add("smoke", new ExplosionSmokeParticleGrouping(10));
			BeamMachineGame.Instance.ParticleManager.ParticleGroupings.Add("spark", new SparkParticleGrouping(10));
			BeamMachineGame.Instance.ParticleManager.ParticleGroupings.Add("glass", new GlassParticleGrouping(72));

			// Calls LoadContent on every grouping in the manager, including any added before this
			// Load, not just the three added above.
			foreach (KeyValuePair<string, ParticleGrouping> group in BeamMachineGame.Instance.ParticleManager.ParticleGroupings)
			{
				group.Value.LoadContent();
			}

			// Preferences are built fresh on each Load. Shadows are switched off entirely here:
			// detail Off and quality 0.
			_preferences = new LightingSystemPreferences();
			_preferences.EffectDetail = DetailPreference.High;
			_preferences.MaxAnisotropy = 4;
			_preferences.PostProcessingDetail = DetailPreference.High;
			_preferences.ShadowDetail = SynapseGaming.LightingSystem.Core.DetailPreference.Off;
			_preferences.ShadowQuality = 0f;
			_preferences.TextureSampling = SamplingPreference.Bilinear;
			_preferences.LightingDetail = DetailPreference.High;
			// The light rig scene is named and then submitted to both the light manager and the
			// object manager. Both the lights and the objects it holds are then part of this
			// group's scene. The preferences are applied after submission.
			SynapseGaming.LightingSystem.Rendering.Scene scene = BeamMachineGame.Instance.Content.Load<Scene>("Lights/light_rig_gameplay");
			scene.Name = "light_rig_gameplay";
			base.LightManager.Submit(scene);
			base.ObjectManager.Submit(scene);
			ApplyPreferences(_preferences);

			// Built now but not shown. StartGame passes it to the screen manager once the loading
			// screen has been cleaned up.
			_firstScreen = new TwoBoardPlayScreen(GameManager.Instance.ControllerIndexes);
      // Subscribes StartGame so the first screen appears only after the loading screen is gone.
      // StartGame removes this subscription itself.
      BeamMachineGame.Instance.SceneInterfaceController.OnCleanupLoadingScreen += StartGame;

      // Registered under "inGameSG". UnloadScreenGroup looks up the same name to unregister it, so
      // the two strings must match.
      SoundManager.Instance.RegisterSoundGroup("inGameSG", "Content/Sound/InGame.xwb", "Content/Sound/InGame.xsb");

		}
    /// <summary>
    /// Runs once per subscription because it unsubscribes itself. If _firstScreen is null no screen
    /// is set, but the handler is still removed.
    /// </summary>
    public void StartGame(object caller, EventArgs e)
    {
      if (_firstScreen != null)
        ScreenManager.SetNextScreen(_firstScreen);
      BeamMachineGame.Instance.SceneInterfaceController.OnCleanupLoadingScreen -= StartGame;
    }

		/// <summary>
		/// Order: game state is cleaned up first, then the sound group is released, and the base
		/// class cleanup runs last.
		/// </summary>
		public override void UnloadScreenGroup()
		{
			// Cleanup the game.
			GameManager.Instance.CleanupGame();
      SoundManager.Instance.UnregisterSoundGroup(SoundManager.Instance.GetSoundGroup("inGameSG"));
			base.UnloadScreenGroup();
		}
	}
}
