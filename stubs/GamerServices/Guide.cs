// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox Live): the Guide's sign-in and
// marketplace panes and GamerServicesComponent. The game is unpaid: it stays a trial, nothing is sold.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide. A pane it opens closes on the next update of a GamerServicesComponent.
    /// </summary>
    public static class Guide
    {
        private static bool _signInPending;

        public static bool IsTrialMode { get; private set; } = true;

        public static bool IsVisible { get; private set; }

        /// <summary>
        /// For tests only; nothing in the game calls this, so the game itself always runs as a trial.
        /// </summary>
        public static void SetTrialModeForTests(bool isTrialMode)
        {
            IsTrialMode = isTrialMode;
        }

        /// <summary>
        /// Opens the sign-in pane. On the next update one local profile, named after the machine's
        /// user, signs in on the lowest free PlayerIndex.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            _signInPending = true;
        }

        /// <summary>
        /// Opens the marketplace; it closes on the next update without a purchase.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
        }

        internal static void Update()
        {
            if (_signInPending)
            {
                _signInPending = false;
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    if (SignedInGamer.Find(i) == null)
                    {
                        SignedInGamer.SignIn(i, Environment.UserName);
                        break;
                    }
                }
            }
            IsVisible = false;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }
}
