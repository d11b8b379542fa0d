using System;
using Microsoft.Xna.Framework;

namespace WeltaLia
{
    /// <summary>
    /// Shows for a few seconds, then hands on to the next screen.
    /// </summary>
    public class SplashScreen : Screen
    {
        private static readonly TimeSpan DISPLAY_TIME = TimeSpan.FromSeconds(3);

        private Screen _nextScreen;
        private TimeSpan _timeShown = TimeSpan.Zero;

        public SplashScreen(Screen nextScreen)
            : base(false)
        {
            _nextScreen = nextScreen;
        }

        public override void Update(GameTime gametime)
        {
            base.Update(gametime);

            // ScreenManager updates only the active screen, so the display time starts once the
            // splash is fully shown, and the hand-on happens once.
            _timeShown += gametime.ElapsedGameTime;
            if (_timeShown >= DISPLAY_TIME)
                _owner.ScreenManager.SetNextScreen(_nextScreen);
        }
    }
}
