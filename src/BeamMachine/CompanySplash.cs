/*
 * Splash screen that puts the effect stored under "companySplash" into the inherited static sprite
 * container during setup. On teardown it removes that container from the owner's object manager
 * and empties it before the base teardown runs.
 */
using WeltaLia;
using Microsoft.Xna.Framework;

using SynapseGaming.LightingSystem.Rendering;

namespace BeamMachine
{
    class CompanySplash: SplashScreen
    {
        public CompanySplash(Screen nextScreen)
            : base(nextScreen)
        {
        }
        public override void ClearInstance()
        {
            //remove everything added to the base renderer
            _owner.ObjectManager.Remove(_staticSpriteContainer);

            _staticSpriteContainer.Clear();
            base.ClearInstance();
        }
        public override void SetupScreen()
        {
            base.SetupScreen();
            _staticSpriteContainer.Begin();
            // If no effect is registered under this key, the container is still begun and ended
            // but stays empty.
            if (_owner.EffectDictionary.TryGetValue("companySplash", out SynapseGaming.LightingSystem.Effects.BaseRenderableEffect companyLogo))
            {
                _staticSpriteContainer.Add(companyLogo, new Vector2(12.8f, 7.2f), Vector2.Zero, 3.14159f, 1);

            }
            _staticSpriteContainer.End();
        }
    }
}
