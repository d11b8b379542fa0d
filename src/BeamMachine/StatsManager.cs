using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;

namespace BeamMachine
{
    /// <summary>
    /// All stats tied to a specific profile.
    /// </summary>
    public class ProfileStatData
    {
        public string ProfileName;

        public int Wins = 0;
        public int Losses = 0;

        public int MostCombos = 0;
        public int WinStreak = 0;
        public int LoseStreak = 0;
        public int HighestTurnScore = 0;

        public int QuickPlayHighScore = 0;
        public int MultiplayerHighScore = 0;
        public int ArcadeHighScore = 0;

        public int ArcadeNumRetries = 0;
        public int ArcadeLevelReached = 0;

        /// <summary>
        /// One entry per opponent name.
        /// </summary>
        public List<VersusPlayerStats> VersusStats = new List<VersusPlayerStats>();
    }

    /// <summary>
    /// Container for the stats of the versus matches against specific player names.
    /// </summary>
    public class VersusPlayerStats
    {
        public int WinsVersus = 0;
        public int LossesVersus = 0;
        public string PlayerName;
    }
}
