/*
 * Shows the screen that appears when the trial has ended: a background, logo sprites, a sales
 * pitch and A/B prompts for Purchase and Quit. The constructor sets the name, the transition
 * timing and the prompts. SetupScreen removes the game's sign-out handlers and draws the
 * background, and InitInactive adds the handlers back. _InitScreenObjects fills the sprite,
 * transition and text dictionaries before handing off to the base class. HandleInput opens the
 * marketplace or exits, and Update polls Guide.IsTrialMode each frame so it can request the
 * MainMenu screen once the game has been bought.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WeltaLia;

namespace BeamMachine
{
	public class TrialEndScreen : Screen
	{
		#region Declarations
		
		/// <summary>
		/// Starts true and is cleared the first time Update sees the full game unlocked, so
		/// SetNextScreen(new MainMenu(...)) is requested only once even though Update keeps
		/// running.
		/// </summary>
		bool _continueUpdates; 
		
		#endregion
		//----------------------------------------------------------------------
		#region Init
		
        Vector2 _extremeBeamMainMenuPosition = new Vector2(345, 85);
        /// <summary>
        /// Added to _extremeBeamMainMenuPosition, so the Dr Lis logos sit at (345 - 250, 85 -
        /// 27.75) = (95, 57.25).
        /// </summary>
        Vector2 _drLisMainMenuOffset = new Vector2(-250, -27.75f); //Offset From the main menu logo
        /// <summary>
        /// Added to the same base, so the machine logo sits at (345, 151.75), directly below the
        /// animated logo.
        /// </summary>
        Vector2 _machineMainMenuOffset = new Vector2(0, 66.75f); //Offset From the main menu logo
		
		public TrialEndScreen()
			: base(false) 
		{
			Name = "Purchase Game";
						
			// Setup content transitions
			TransitionOnTime = TimeSpan.FromSeconds(0.25);
			// A zero off-time means the screen has no transition when it leaves.
			TransitionOffTime = TimeSpan.Zero;
			
			_continueUpdates = true;
			
            // These prompts match the A and B buttons that HandleInput checks.
            _buttonPrompts.Add(new ButtonPrompt("Purchase", Buttons.A));
            _buttonPrompts.Add(new ButtonPrompt("Quit", Buttons.B));
		}
		
		public override void SetupScreen()
		{
			base.SetupScreen();
			
			// Sign-out handlers stay off while this screen is set up and are re-added in
			// InitInactive.
			BeamMachineGame.Instance.ClearSignOutHandlers();
			
			_staticSpriteContainer.Begin();
			_staticSpriteContainer.Add(_owner.EffectDictionary["background"], new Vector2(12.8f, 7.2f), Vector2.Zero, 3.14159f, 0f);
            _staticSpriteContainer.End();
            
		}
		
		public override void InitInactive() 
		{
			base.InitInactive();
		
			BeamMachineGame.Instance.AddSignOutHandlers();
		}
		
		public override void Update (GameTime gametime)
		{
			base.Update(gametime);
		
			// All three conditions must hold: the trial flag is off (the game was bought), the
			// game instance reports active, and the switch has not yet been requested.
			if (!Guide.IsTrialMode && (BeamMachineGame.Instance.IsActive && _continueUpdates))
			{
				_continueUpdates = false;
			
				// The next screen is built for the controller that was active on this one.
				_owner.ScreenManager.SetNextScreen(new MainMenu(BeamMachineGame.Instance.ActiveController));
			}
		}
		
        private void _SetupButtonPrompts()
        {
            float promptX = 1200; //starting point for rigt side
            for (int index = 0; index < _buttonPrompts.Count; index++)
            {
                TextInfo text = new TextInfo();
                SpriteInfo buttonSprite = new SpriteInfo();

                text.Text = _buttonPrompts[index].Name;
                text.Alignment = Fonts.TextAlignment.Right;
                text.Position = new Vector2(promptX, 650);
                text.Size = Vector2.One * 1.5f;
                _textInfo.Add(text.Text, text);

                promptX -= Fonts.MeasureString(Fonts.FontTypes.MainMenu, text.Text, text.Size).X + 40;
                buttonSprite = _buttonPrompts[index].ButtonSpriteInfo;
                buttonSprite.Size = Vector2.One * 0.6f;
                buttonSprite.Position = new Vector2(promptX, 650);
                _dynamicSpriteInfo.Add("buttonPrompt" + buttonSprite.SpriteName, buttonSprite);
                promptX -= 80;
            }
        }
		
		/// <summary>
		/// The three logo setups and _InitText fill _transitionInfo, _dynamicSpriteInfo and
		/// _textInfo before the base class implementation runs.
		/// </summary>
		protected override void _InitScreenObjects()
		{
			_InitExtremeBeamInfo();
			_InitMachineInfo();
			_InitDrLisInfo();
			
			_InitText();

            base._InitScreenObjects();
		}
		
		private void _InitText()
		{
			// This black copy and the yellow copy below share text, font and size. The yellow one
			// sits 3 pixels up and to the left, at (87, 297) against (90, 300), so the black one
			// shows as a drop shadow.
			TextInfo purchaseGameText = new TextInfo();
			purchaseGameText.Text = "Your trial period has expired, but you can purchase \n" +
				"the full game for only 80 MS points!";
			purchaseGameText.FontType = Fonts.FontTypes.PromptBodyFont;
			purchaseGameText.Color = Color.Black;
			purchaseGameText.Size = Vector2.One * 1.2f;
			purchaseGameText.Position = new Vector2(90f,300f);
			// Only the black shadow copy sets a depth of .1; the yellow copy keeps whatever
			// TextInfo defaults to.
			purchaseGameText.Depth = .1f;
			
			// Both copies need distinct keys ("purchaseText" and "purchaseText2") because
			// _textInfo is keyed by name.
			_textInfo.Add("purchaseText", purchaseGameText);
			
			purchaseGameText = new TextInfo();
			purchaseGameText.Text = "Your trial period has expired, but you can purchase \n" +
				"the full game for only 80 MS points!";
			purchaseGameText.FontType = Fonts.FontTypes.PromptBodyFont;
			purchaseGameText.Color = Color.Yellow;
			purchaseGameText.Size = Vector2.One * 1.2f;
			purchaseGameText.Position = new Vector2(87, 297);
			
			_textInfo.Add("purchaseText2", purchaseGameText);
			
			TextInfo purchaseInfo = new TextInfo();
			
			purchaseInfo.Text = "- Purchase now and unlock Arcade Mode !";
			
			// Line breaks and leading spaces in the string do the bullet indentation, since the
			// whole block is one TextInfo drawn at (90, 500).
			purchaseInfo.Text += "\n     - Play through 20 levels of increasingly more difficult AI and record\n" +
				"       your scores to the leaderboard.";
			
			purchaseInfo.Text += "\n\n - Save all of your scores to the leaderboard and keep track of your\n   Multiplayer stats!";
			
			purchaseInfo.Text += "\n\n - Unlimited gameplay and ulimited fun!";
			
			purchaseInfo.FontType = Fonts.FontTypes.PromptBodyFont;
			purchaseInfo.Color = Color.Black;
			purchaseInfo.Position = new Vector2(90,500);
			
			_textInfo.Add("purchase", purchaseInfo);
		}
		
		private void _InitExtremeBeamInfo()
		{
			// The sheet is read as 2 frames wide by 3 tall, giving frames 0 to 5. Because
			// IsInitialized is false, L2DAnimationController.UpdateAnimations replaces the UVSize
			// set here with (1/2, 1/3) and resets the frame on its first pass. At .4 seconds per
			// frame, one cycle of 6 frames lasts 2.4 seconds.
			AnimatedSpriteInfo extremeBeamAnimInfo = new AnimatedSpriteInfo();
            extremeBeamAnimInfo.SpriteName = "extremeBeamLogoAnim";
            extremeBeamAnimInfo.CurrentFrame = 0;
            extremeBeamAnimInfo.Cycle = true;
            extremeBeamAnimInfo.Depth = .3f;
            extremeBeamAnimInfo.FinalFrame = 5;
            extremeBeamAnimInfo.FramesTall = 3;
            extremeBeamAnimInfo.FramesWide = 2;
            extremeBeamAnimInfo.RandomStartFrame = false;
            extremeBeamAnimInfo.UVPosition = new Vector2(1, 1);
            extremeBeamAnimInfo.UVSize = new Vector2(.5f, 0);
            extremeBeamAnimInfo.Visible = true;
            extremeBeamAnimInfo.TimePerFrame = .4f;
            extremeBeamAnimInfo.IsInitialized = false;
            extremeBeamAnimInfo.Size = Vector2.One * .5f;
         
            TransitionInfo extremeBeamTransInfo = new TransitionInfo();
            
            // The same sprite object is stored in _transitionInfo and _dynamicSpriteInfo under the
            // same key, so the transition and the drawn sprite refer to one instance.
            extremeBeamTransInfo.SpriteInfo = extremeBeamAnimInfo;
            extremeBeamTransInfo.ActivePosition = _extremeBeamMainMenuPosition;
            extremeBeamTransInfo.ActiveSize = Vector2.One * .5f;
            extremeBeamTransInfo.ManagerTransitionOn = true;
            extremeBeamTransInfo.ManagerTransitionOff = false;
            extremeBeamTransInfo.InterpolatePosition = true;
            extremeBeamTransInfo.UseLastScreensFinalPos = true;
            extremeBeamTransInfo.UseLastScreensFinalSize = true;
            
            _transitionInfo.Add("extremeBeamLogoAnim", extremeBeamTransInfo);
            _dynamicSpriteInfo.Add("extremeBeamLogoAnim", extremeBeamAnimInfo);
		}
		
		private void _InitMachineInfo()
		{
			SpriteInfo machineLogo = new SpriteInfo();
            machineLogo.SpriteName = "machineLogo";
            machineLogo.Depth = .3f;
            machineLogo.Visible = true;
            machineLogo.Size = Vector2.One * .5f;
         
            TransitionInfo machineTransInfo = new TransitionInfo();
            
            machineTransInfo.SpriteInfo = machineLogo;
            machineTransInfo.InitialSize = Vector2.One * .5f;
            machineTransInfo.ActiveSize = Vector2.One * .5f;
            // This resolves to (345, 151.75), the machine logo's resting place on this screen.
            machineTransInfo.ActivePosition = _machineMainMenuOffset + _extremeBeamMainMenuPosition;
            machineTransInfo.ManagerTransitionOn = true;
            machineTransInfo.ManagerTransitionOff = false;
            machineTransInfo.InterpolatePosition = true;
            machineTransInfo.UseLastScreensFinalPos = true;
            machineTransInfo.UseLastScreensFinalSize = true;
            
            _transitionInfo.Add("machineLogo", machineTransInfo);
            _dynamicSpriteInfo.Add("machineLogo", machineLogo);
		}
		
		
		private void _InitDrLisInfo()
		{
			// Base and glow share rotation -.3, size .5 and the same active position, so the glow
			// lies exactly over the base; only their depths (.1 and 0), the glow's pulse time and
			// its visibility level differ.
			SpriteInfo drLisBase = new SpriteInfo();
            drLisBase.SpriteName = "drLisLogoBase";
            drLisBase.Depth = .1f;
            drLisBase.Visible = true;
            drLisBase.Rotation = -.3f;
            drLisBase.Size = Vector2.One * .5f;
         
            TransitionInfo drLisTransInfo = new TransitionInfo();
            
            drLisTransInfo.SpriteInfo = drLisBase;
            drLisTransInfo.ManagerTransitionOn = true;
            drLisTransInfo.ManagerTransitionOff = false;
            drLisTransInfo.InterpolatePosition = true;
            drLisTransInfo.UseLastScreensFinalPos = true;
            drLisTransInfo.UseLastScreensFinalSize = true;
            drLisTransInfo.ActivePosition = _drLisMainMenuOffset + _extremeBeamMainMenuPosition;
            drLisTransInfo.ActiveSize = Vector2.One * .5f;
            _transitionInfo.Add("drLisLogoBase", drLisTransInfo);
            _dynamicSpriteInfo.Add("drLisLogoBase", drLisBase);
         
			SpriteInfo drLisGlow = new SpriteInfo();
            drLisGlow.SpriteName = "drLisLogoGlow";
            drLisGlow.Depth = 0f;
            drLisGlow.Visible = true;
            drLisGlow.Rotation = -.3f;
            drLisGlow.PulseTime = 1f;
            drLisGlow.VisibilityLevel = .75f;
            drLisGlow.Size = Vector2.One * .5f;
         
            TransitionInfo drLisGlowTransInfo = new TransitionInfo();
            
            drLisGlowTransInfo.SpriteInfo = drLisGlow;
            drLisGlowTransInfo.ManagerTransitionOn = true;
            drLisGlowTransInfo.ManagerTransitionOff = false;
            drLisGlowTransInfo.InterpolatePosition = true;
            drLisGlowTransInfo.UseLastScreensFinalPos = true;
            drLisGlowTransInfo.UseLastScreensFinalSize = true;
            drLisGlowTransInfo.ActivePosition = _drLisMainMenuOffset + _extremeBeamMainMenuPosition;
            drLisGlowTransInfo.ActiveSize = Vector2.One * .5f;
            
            _transitionInfo.Add("drLisLogoGlow", drLisGlowTransInfo);
            _dynamicSpriteInfo.Add("drLisLogoGlow", drLisGlow);
            
		}
		
		public override void HandleInput(object caller, HandleInputEventArgs e)
		{
			// A is checked before B, and both checks run each call, so both actions can fire in
			// the same frame.
			PlayerIndex playerIndex = (PlayerIndex)BeamMachineGame.Instance.ActiveController;
			
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.A, playerIndex, out playerIndex))
            {
				_PurchaseGame();
            }
			
            if (BeamMachineGame.Instance.InputManager.IsNewButtonDown(Buttons.B, playerIndex, out playerIndex))
            {
				_Quit();
            }
		}
		
		/// <summary>
		/// Shows the marketplace for purchasing the game
		/// </summary>
		private void _PurchaseGame()
		{
			// -1 stays as the marker for no signed-in gamer on the active controller, which sends
			// the flow to the sign-in branch.
			int gamerIndex = -1;
			PlayerIndex playerIndex = PlayerIndex.One;
		
			//Find the gamer index
			for(int i = 0; i < Gamer.SignedInGamers.Count; i++)
			{
				if (Gamer.SignedInGamers[i].PlayerIndex == (PlayerIndex)BeamMachineGame.Instance.ActiveController)
				{
					gamerIndex = i;
					playerIndex = Gamer.SignedInGamers[i].PlayerIndex;
					break;
				}
				
			}

			
			//If we found it, then show the marketplace if we have permission to
			//otherwise, show a prompt
			if (gamerIndex != -1)
			{
				// The marketplace opens only if the found gamer's privileges allow purchases;
				// otherwise a prompt screen explains why.
				if (Gamer.SignedInGamers[gamerIndex].Privileges.AllowPurchaseContent)
				{
					Guide.ShowMarketplace(playerIndex);
				}
				else
				{
					string message = "The current active gamer profile is not allowed to purchase content.  In order to purchase the game, please sign in to a profile that allows the purchasing of content.";
					
					// The prompt is built for the active controller alone and is given this screen
					// as an argument.
					Prompt prompt = new Prompt("Cannot Purchase Content", message, null, null, new System.Collections.Generic.List<int>(){BeamMachineGame.Instance.ActiveController}, this, true);
					_owner.ScreenManager.SetNextScreen(prompt);
				}
			}
			else
			{
				// Guide.ShowSignIn takes a pane count and an online-only flag, so this opens one
				// sign-in pane that also accepts local profiles.
				Guide.ShowSignIn(1, false);
			}
		}
		
		private void _Quit()
		{
			// B quits the whole game rather than going back to an earlier screen.
			BeamMachineGame.Instance.Exit();
		}
		
		#endregion
	}
}
