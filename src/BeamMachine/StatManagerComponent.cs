using System;
using System.Collections.Generic;
using System.Linq;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using EasyStorage;
using System.Xml.Serialization;

#region File Description
//-----------------------------------------------------------------------------
// StatManagerComponent.cs
//
//-----------------------------------------------------------------------------
#endregion

namespace BeamMachine
{
    #region StatManagerComponent
    /// <summary>
    /// Keeps one record per signed-in gamertag in _statData, which is what gets saved. It keeps one
    /// record per controller slot for players not signed in, which lives only in memory.
    /// </summary>
    public class StatManagerComponent
    {
        public static readonly String ProfileStatsFilename = "stats.lst";
        private List<ProfileStatData> _statData;
        private ProfileStatData[] _noProfileStatData;

        public List<ProfileStatData> StatData { get { return _statData; } }
        public ProfileStatData[] NoProfileStatData { get { return _noProfileStatData; } }

        public StatManagerComponent()
        {
            _statData = new List<ProfileStatData>();
            // One guest slot for each controller index 0 to 3. Each stays null until
            // InitializeProfileStatData runs for that index while no gamer is signed in there.
            _noProfileStatData = new ProfileStatData[GameManager.MAX_CONTROLLERS];
        }

        #region ProfileStats
        /// <summary>
        /// Will record the wins, loses, streaks, and high score for waves.
        /// </summary>
        public void UpdateProfileStatData()
        {
            List<int> controllersIndexes;
            controllersIndexes = GameManager.Instance.ControllerIndexes;
            // Loop through all profiles
            for (int i = 0; i < controllersIndexes.Count; i++)
            {
                /// if the controller # has an index and they were signed in when they started
                /// the challenge, go ahead and make them record any stats.
                if(controllersIndexes[i] >= 0 && controllersIndexes[i] < GameManager.MAX_CONTROLLERS)
                {
                    // The loop index is the board and the stored value is its controller. Values
                    // outside 0 to 3, such as -1, record nothing.
                    ProfileStatData profile = _GetProfileStats(controllersIndexes[i]);
                    // profile is null for a signed-in gamer without a record, so
                    // InitializeProfileStatData must have run for every playing controller first.
                    _UpdateProfileStatData(ref profile, i);
                }
            }
            if (BeamMachineGame.Instance.DoSaveGame)
            {
                SaveProfileStats();
            }
        }

        /// <summary>
        /// Will save the high score and corresponding score data when a new high score set is made.
        /// </summary>
        public void UpdateArcadeStatData(
            int score,
            int numRetries,
            int levelReached)
        {
            // Only the first controller's record changes. Retries and level are replaced only
            // together with a higher score, so they always describe the best run.
            ProfileStatData profile = _GetProfileStats(GameManager.Instance.ControllerIndexes[0]);
            if (profile.ArcadeHighScore < score)
            {
                profile.ArcadeHighScore = score;
                profile.ArcadeNumRetries = numRetries;
                profile.ArcadeLevelReached = levelReached;
            }

            if (BeamMachineGame.Instance.DoSaveGame)
            {
                SaveProfileStats();
            }
        }

        public void SaveProfileStats()
        {
            // Saving is asynchronous; the list is serialized whenever the save device runs the
            // callback.
            if (StorageManager.Instance.SharedSaveDevice.IsReady && BeamMachineGame.Instance.DoSaveGame)
            {
                StorageManager.Instance.BeginSave();
                StorageManager.Instance.SharedSaveDevice.SaveAsync(
                    StorageManager.Instance.StorageName,
                    ProfileStatsFilename,
                    stream =>
                    {
                        XmlSerializer serializer = new XmlSerializer(_statData.GetType());
                        serializer.Serialize(stream, _statData);
                        stream.Close();
                    });
            }
        }

        public void LoadHighScores()
        {
            if (StorageManager.Instance.SharedSaveDevice.IsReady)
            {
                StorageManager.Instance.BeginLoad();
                StorageManager.Instance.SharedSaveDevice.LoadAsync(
                   StorageManager.Instance.StorageName, ProfileStatsFilename,
                   stream =>
                   {
                       XmlSerializer serializer = new XmlSerializer(_statData.GetType());
                       // The loaded list replaces _statData entirely, so records added before the
                       // load finishes are lost.
                       _statData = (List<ProfileStatData>) serializer.Deserialize(stream);
                       stream.Close();
                   });
            }
        }
        #endregion

        public void Initialize()
        {
            if (BeamMachineGame.Instance.DoSaveGame)
            {
                LoadHighScores();
            }
        }

        public Int32 GetArcadeRank()
        {
            // -1 when the active controller is not signed in or has no record; otherwise a
            // position counted from 1.
            int rank = -1;
            if (BeamMachineGame.Instance.ActiveControllerSignedIn)
            {
                // Rank is the list position, so the list is sorted first. Equal scores may come
                // out in either order.
                SortByArcadeScore();
                rank = _GetArcadeRank();
            }
            return rank;
        }
        public void SortByMultiplayerScore()
        {
            // Descending, since y is compared to x: scores 50, 90, 70 sort to 90, 70, 50.
            _statData.Sort((x, y) => y.MultiplayerHighScore.CompareTo(x.MultiplayerHighScore));
        }

        public void SortByQuickPlayScore()
        {
            _statData.Sort((x, y) => y.QuickPlayHighScore.CompareTo(x.QuickPlayHighScore));
        }

        public void SortByArcadeScore()
        {
            _statData.Sort((x, y) => y.ArcadeHighScore.CompareTo(x.ArcadeHighScore));
        }

        /// <summary>
        /// Will setup all profile stat data.
        /// 
        /// This is necessary in case we want to make a profile stats file on the HDD.
        /// </summary>
        public void InitializeProfileStatData(
            int index)
        {
            String name = String.Empty;
            SignedInGamerCollection gamers = Gamer.SignedInGamers;
            for (int i = 0; i < gamers.Count; i++)
            {
                // Without a signed-in gamer on this index, the guest slot is replaced, so calling
                // this again wipes that guest's stats. A signed-in gamertag gets a record only if
                // it has none yet.
                if(gamers[i].PlayerIndex == (PlayerIndex)index)
                {
                    name = gamers[i].Gamertag;
                }
            }

            if (name != String.Empty)
            {
                // This is to make sure we don't have pumped out duplicate tag data.
                for (int i = 0; i < _statData.Count; i++)
                {
                    if (_statData[i].ProfileName == name)
                    {
                        return;
                    }
                }
            }
            else
            {
                _noProfileStatData[index] = new ProfileStatData();
                return;
            }


            ProfileStatData data = new ProfileStatData();
            data.ProfileName = name;
            _statData.Add(data);
        }


        /// <summary>
        /// This will search our profiles and return the saved high score.
        /// </summary>
        /// <param name="index">The ControllerIndex to search with.</param>
        /// <returns></returns>
        public Int32 GetArcadeHighScore(int index)
        {
            ProfileStatData profile = _GetProfileStats(index);
            return profile.ArcadeHighScore;
        }

        /// <summary>
        /// Resets any stats gathered in the game.
        /// </summary>
        public void ResetStats()
        {
            // Clears signed-in records only; guest slots are kept.
            if (_statData != null && _statData.Count > 0)
                _statData.Clear();
        }

        #region Private Methods
        /// <summary>
        /// Takes a gamertag from the index and finds its stat data.
        /// </summary>
        /// <param name="index">The controller Index of the player.</param>
        /// <returns>Returns the statdata associated with the gamer.</returns>
        private ProfileStatData _GetProfileStats(int index)
        {
            SignedInGamerCollection gamers = Gamer.SignedInGamers;
            String name = String.Empty;
            for (int i = 0; i < gamers.Count; i++)
            {
                if (gamers[i].PlayerIndex == (PlayerIndex)index)
                {
                    name = gamers[i].Gamertag;
                    break;
                }
            }

            // Null comes back for a signed-in gamer without a record. A not-signed-in index
            // returns its guest slot, so index must be 0 to 3.
            if (name != String.Empty)
            {
                for (int i = 0; i < _statData.Count; i++)
                {
                    if (_statData[i].ProfileName == name)
                    {
                        return _statData[i];
                    }
                }
            }
            else
            {
                return _noProfileStatData[index];
            }
            return null;
        }

        private int _GetArcadeRank()
        {
            SignedInGamerCollection gamers = Gamer.SignedInGamers;
            String name = String.Empty;
            
            for (int i = 0; i < gamers.Count; i++)
            {
                if (gamers[i].PlayerIndex == (PlayerIndex)BeamMachineGame.Instance.ActiveController)
                {
                    name = gamers[i].Gamertag;
                    break;
                }
            }

            if (name != String.Empty)
            {
                for (int i = 0; i < _statData.Count; i++)
                {
                    if (_statData[i].ProfileName == name)
                    {
                        return i + 1; // plus one because we are depending on 0th index into statData.
                    }
                }
            }
            return -1; // special case
        }

        /// <summary>
        /// Updates the corresponding stat data based on the game type and how the player ended the game.
        /// </summary>
        /// <param name="data">The ProfileStatData.Reference of the data that has won or lost a game.</param>
        /// <param name="boardIndex">The boardIndex that will determine how much to add to the wins and losses.</param>
        private void _UpdateProfileStatData(ref ProfileStatData data, int boardIndex)
        {
            BoardComponent board = GameManager.Instance.Boards[boardIndex];
            if (board.DidWin)
            {
                // A win clears the lose streak and a loss clears the win streak: WinStreak 3
                // followed by a loss gives WinStreak 0, LoseStreak 1.
                data.LoseStreak = 0;
                data.WinStreak++;
                data.Wins++;
            }
            else
            {
                data.WinStreak = 0;
                data.LoseStreak++;
                data.Losses++;
            }

            // Update the high scores
            if (GameManager.Instance.GameType == GameManager.GameTypeEnum.Multiplayer)
            {
                // High scores only rise. Multiplayer and quick play keep separate bests, while
                // turn score and combos are shared across modes.
                if(data.MultiplayerHighScore < board.ScoreManager.Score)
                {
                    data.MultiplayerHighScore = board.ScoreManager.Score;
                }
                _UpdateVersusStats(ref data.VersusStats, board.DidWin, boardIndex);
            }
            else
            {
                if (data.QuickPlayHighScore < board.ScoreManager.Score)
                {
                    data.QuickPlayHighScore = board.ScoreManager.Score;
                }
            }
            if (data.HighestTurnScore < board.ScoreManager.HighestTurnScore)
            {
                data.HighestTurnScore = board.ScoreManager.HighestTurnScore;
            }
            if (data.MostCombos < board.ScoreManager.MostCombos)
            {
                data.MostCombos = board.ScoreManager.MostCombos;
            }
        }

        /// <summary>
        /// Board 0 is paired with board 1, and every other board with board 0. An opponent who is
        /// not signed in leaves the list unchanged. A new opponent entry starts at one win or one
        /// loss.
        /// </summary>
        private void _UpdateVersusStats(ref List<VersusPlayerStats> data, bool didWin, int boardIndex)
        {
            // If boardIndex == 0, then put the opponentIndex as 1, otherwise the oppponent is boardIndex 0
            int opponentIndex = (boardIndex == 0) ? 1 : 0;
            String name = String.Empty;
            SignedInGamerCollection gamers = Gamer.SignedInGamers;
            for (int i = 0; i < gamers.Count; i++)
            {
                if (gamers[i].PlayerIndex == (PlayerIndex)GameManager.Instance.ControllerIndexes[opponentIndex])
                {
                    name = gamers[i].Gamertag;
                    break;
                }
            }

            if (name != String.Empty)
            {
                for (int i = 0; i < data.Count; i++)
                {
                    if (didWin)
                    {
                        if (data[i].PlayerName == name)
                        {
                            data[i].WinsVersus++;
                            return;
                        }
                    }
                    else
                    {
                        if (data[i].PlayerName == name)
                        {
                            data[i].LossesVersus++;
                            return;
                        }
                    }
                }

                // Here the gamername was not found
                if (didWin)
                {
                    VersusPlayerStats versus = new VersusPlayerStats();
                    versus.PlayerName = name;
                    versus.WinsVersus++;
                    data.Add(versus);
                }
                else
                {
                    VersusPlayerStats versus = new VersusPlayerStats();
                    versus.PlayerName = name;
                    versus.LossesVersus++;
                    data.Add(versus);
                }
            }
        }
        #endregion
    }
    #endregion
}
