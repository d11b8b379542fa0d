using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using WeltaLia;

namespace BeamMachine
{
    /// <summary>
    /// One side's tab on the Select Players screen: background, gamer picture and gamertag of
    /// the gamer on that side's pad. Its sprites and text live in the owner's dictionaries.
    /// </summary>
    internal class PlayerInfoTab
    {
        private SelectPlayersScreen _owner;
        private string _key;
        private SpriteInfo _tab;
        private SpriteInfo _picture;
        private TextInfo _gamertagText;
        private string _gamertag;
        private string _nemesis;

        /// <summary>
        /// Empty when no gamer is signed in on the side's pad; Nemesis is then null, so two such
        /// pads never match.
        /// </summary>
        public string Gamertag { get { return _gamertag; } }

        /// <summary>
        /// The opponent this gamer has lost to most, or null.
        /// </summary>
        public string Nemesis { get { return _nemesis; } }

        public PlayerInfoTab(Direction side, SelectPlayersScreen owner)
        {
            _owner = owner;
            _key = side.ToString() + "InfoTab";
            // Same columns as the READY labels: x=250 on the left, x=1030 on the right.
            float x = (side == Direction.Left) ? 250 : 1030;

            _tab = new SpriteInfo();
            _tab.SpriteName = "playerInfoTab";
            _tab.Position = new Vector2(x, 380);
            _tab.Depth = 0.4f;

            _picture = new SpriteInfo();
            _picture.Position = new Vector2(x, 340);
            _picture.Depth = 0.5f;

            _gamertagText = new TextInfo();
            _gamertagText.Position = new Vector2(x, 450);
            _gamertagText.Alignment = Fonts.TextAlignment.Center;
            _gamertagText.Depth = 0.5f;

            ClearPlayerInfo();
        }

        public void UpdatePlayerInfo(int controllerIndex)
        {
            ClearPlayerInfo();
            // The side's player needs a stat record before the match's end records to it.
            BeamMachineGame.Instance.StatManagerComponent.InitializeProfileStatData(controllerIndex);
            _owner.DynamicSpriteInfoDictionary[_key] = _tab;
            _owner.DynamicSpriteInfoDictionary[_key + "Picture"] = _picture;
            _owner.TextInfoDictionary[_key + "Gamertag"] = _gamertagText;

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == (PlayerIndex)controllerIndex)
                {
                    _gamertag = gamer.Gamertag;
                    _gamertagText.Text = _gamertag;
                    BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.TextureDictionary[_key] =
                        Texture2D.FromStream(BeamMachineGame.Instance.GraphicsDevice, gamer.GetProfile().GetGamerPicture());
                    _picture.SpriteName = _key;
                    _nemesis = _FindNemesis(_gamertag);
                }
            }
        }

        public void ClearPlayerInfo()
        {
            _gamertag = string.Empty;
            _nemesis = null;
            _gamertagText.Text = _gamertag;
            _picture.SpriteName = "defaultGamerPic";
            Cleanup();
        }

        public void Cleanup()
        {
            _owner.DynamicSpriteInfoDictionary.Remove(_key);
            _owner.DynamicSpriteInfoDictionary.Remove(_key + "Picture");
            _owner.TextInfoDictionary.Remove(_key + "Gamertag");
        }

        private string _FindNemesis(string gamertag)
        {
            string nemesis = null;
            int mostLosses = 0;
            foreach (ProfileStatData profile in BeamMachineGame.Instance.StatManagerComponent.StatData)
            {
                if (profile.ProfileName != gamertag)
                    continue;

                foreach (VersusPlayerStats versus in profile.VersusStats)
                {
                    if (versus.LossesVersus > mostLosses)
                    {
                        mostLosses = versus.LossesVersus;
                        nemesis = versus.PlayerName;
                    }
                }
            }
            return nemesis;
        }
    }
}
