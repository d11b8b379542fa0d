/*
 * Builds a ten-row high-score table on a screen by registering text and sprite entries in the
 * screen's dictionaries under fixed keys. The constructor adds a background sprite with a slide-in
 * transition. FillLeaderboard then writes a title, has the stat manager order its data for the
 * current filter, and adds rank, name and score text for up to ten entries. If the game is a trial
 * or the active controller is not signed in, it adds a single notification instead. Every text
 * entry replaces any earlier one with the same key, so the table can be refilled after Filter
 * changes.
 */
using System;
using System.Collections.Generic;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SynapseGaming.LightingSystem.Core;

namespace BeamMachine
{
    public class Leaderboard
    {
        WeltaLia.Screen _screen;

        private LeaderboardFilterEnum _leaderboardFilter;
        /// <summary>
        /// A new filter takes effect on the next FillLeaderboard call, which re-sorts and rebuilds
        /// the title and scores.
        /// </summary>
        public LeaderboardFilterEnum Filter
        {
            get { return  _leaderboardFilter; }
            set { _leaderboardFilter = value; }
        }

        /// <summary>
        /// This is the anchor for the whole table: ranks sit at X 120, names at 160 and scores at
        /// 420, and each row is 25 below the last starting at Y 310. The title sits 65 above and
        /// notifications 100 below.
        /// </summary>
        private readonly Vector2 _initialNamePosition = new Vector2(120, 310);

        public Leaderboard(WeltaLia.Screen screen, LeaderboardFilterEnum filter)
        {
            _screen = screen;
            _leaderboardFilter = filter;
            _CreateLeaderboardBG();
        }

        public void ClearLeaderboard()
        {
            // Removes only the notification; the title and row entries stay in the screen's
            // dictionary.
            if (_screen.TextInfoDictionary.ContainsKey("notification"))
            {
                _screen.TextInfoDictionary.Remove("notification");
            }
        }

        public void FillLeaderboard()
        {
            // Sorting must come before the rows are added, because each row reads StatData by
            // index i, so the order of the stat list decides who appears at which rank.
            _CreateLeaderboardTitle();
            _SortLeaderboardByFilter();
            _AddNamesAndScores();
        }

        public enum LeaderboardFilterEnum
        {
            MultiplayerScore,
            QuickPlayScore,
            HighestTurnScore,
            MostCombos,
            ArcadeScore
        }

        private void _CreateLeaderboardTitle()
        {
            string title = string.Empty;
            // Filters with no case here, such as HighestTurnScore and MostCombos, leave the title
            // as an empty string.
            switch(_leaderboardFilter)
            {
                case LeaderboardFilterEnum.MultiplayerScore:
                    title = "Multiplayer High Scores";
                    break;
                case LeaderboardFilterEnum.QuickPlayScore:
                    title = "Quick Play High Scores";
                    break;
                case LeaderboardFilterEnum.ArcadeScore:
                    title = "Arcade High Scores";
                    break;
            }

            Vector2 size = new Vector2(0.9f, 0.9f);

            TextInfo titleText = new TextInfo();
            titleText.Size = size;
            titleText.Alignment = Fonts.TextAlignment.Left;
            titleText.Color = Color.Yellow;
            titleText.FontType = Fonts.FontTypes.MainMenu;
            titleText.Depth = 0;
            titleText.Text = title;
            titleText.Position = new Vector2(_initialNamePosition.X, _initialNamePosition.Y - 65);
            titleText.Visible = true;

            if (_screen.TextInfoDictionary.ContainsKey("leaderboardTitle"))
            {
                _screen.TextInfoDictionary.Remove("leaderboardTitle");
            }

            _screen.TextInfoDictionary.Add("leaderboardTitle", titleText);
        }

        private void _SortLeaderboardByFilter()
        {
            // Asks the shared stat manager to order its data for the filter; HighestTurnScore and
            // MostCombos trigger no sort.
            switch(_leaderboardFilter)
            {
                case LeaderboardFilterEnum.MultiplayerScore:
                    BeamMachineGame.Instance.StatManagerComponent.SortByMultiplayerScore();
                    break;
                case LeaderboardFilterEnum.QuickPlayScore:
                    BeamMachineGame.Instance.StatManagerComponent.SortByQuickPlayScore();
                    break;
                case LeaderboardFilterEnum.ArcadeScore:

                    BeamMachineGame.Instance.StatManagerComponent.SortByArcadeScore();

                    break;
            }
        }

        private void _AddNamesAndScores()
        {
            string notification = string.Empty;

            // Trial mode is checked before sign-in, so a trial player sees only the purchase
            // message, and in either case no rows are built.
            if(Guide.IsTrialMode)
            {
                notification = "Purchase the full game to see you and other player's high scores here!";
                _CreateNotificationText(notification);
                return;
            }
            if (!BeamMachineGame.Instance.ActiveControllerSignedIn)
            {
                notification = "Sign in to a gamer profile in order to keep track of your high scores and other stats!";
                _CreateNotificationText(notification);
                return;
            }
            // This caps the table at ten rows: with 4 entries rows 0 to 3 are built, and with 25
            // entries only the first ten after sorting are shown.
            if (BeamMachineGame.Instance.StatManagerComponent.StatData.Count < 10)
            {
                for (int i = 0; i < BeamMachineGame.Instance.StatManagerComponent.StatData.Count; i++)
                {
                    _CreateNumbers(i);
                    _CreateNames(i);
                    _CreateScores(i);
                }
                return;
            }
            for (int i = 0; i < 10; i++)
            {
                _CreateNumbers(i);
                _CreateNames(i);
                _CreateScores(i);
            }
        }

        private void _CreateNotificationText(string text)
        {
            TextInfo textInfo = new TextInfo();
            textInfo.Alignment = Fonts.TextAlignment.Left;
            textInfo.Color = Color.White;
            textInfo.FontType = Fonts.FontTypes.PromptBodyFont;
            textInfo.Depth = 0;
            // The message is broken into lines with a limit of 400, and the single notification
            // key means only one message shows at a time.
            textInfo.Text = Fonts.BreakTextIntoLines(text, Fonts.GetFontType(Fonts.FontTypes.PromptBodyFont), Vector2.One, 400);
            textInfo.Position = new Vector2(_initialNamePosition.X, _initialNamePosition.Y + 100);
            textInfo.Visible = true;

            if (_screen.TextInfoDictionary.ContainsKey("notification"))
            {
                _screen.TextInfoDictionary.Remove("notification");
            }

            _screen.TextInfoDictionary.Add("notification", textInfo);
        }

        private void _CreateNumbers(int i)
        {
            // Ranks are one-based, so row index 0 shows 1 and index 9 shows 10.
            string rank = (i + 1).ToString();

            TextInfo rankText = new TextInfo();
            rankText.Size = new Vector2(0.75f, 0.75f);
            rankText.Alignment = Fonts.TextAlignment.Left;
            // mod 2 so the rows alternate for easier reading
            if (i % 2 == 0)
            {
                rankText.Color = Color.Yellow;
            }
            else
            {
                rankText.Color = Color.White;
            }
            rankText.FontType = Fonts.FontTypes.MainMenu;
            rankText.Depth = 0;
            rankText.Text = rank;
            // Row i is drawn at Y 310 + 25i, so the tenth row (i = 9) lands at 535.
            rankText.Position = new Vector2(_initialNamePosition.X, _initialNamePosition.Y + i * 25);
            rankText.Visible = true;

            // Each row uses its own key suffixed with i, and an existing entry is removed first so
            // a refill overwrites it rather than clashing with it.
            if (_screen.TextInfoDictionary.ContainsKey("leaderboardNumbers" + i))
            {
                _screen.TextInfoDictionary.Remove("leaderboardNumbers" + i);
            }

            _screen.TextInfoDictionary.Add("leaderboardNumbers" + i, rankText);
        }
        private void _CreateNames(int i)
        {
            // Expects i to be below StatData.Count, which _AddNamesAndScores keeps to.
            string name = BeamMachineGame.Instance.StatManagerComponent.StatData[i].ProfileName;

            TextInfo nameText = new TextInfo();
            nameText.Size = new Vector2(0.75f, 0.75f);
            nameText.Alignment = Fonts.TextAlignment.Left;
            // mod 2 so the rows alternate for easier reading
            if (i % 2 == 0)
            {
                nameText.Color = Color.Yellow;
            }
            else
            {
                nameText.Color = Color.White;
            }
            nameText.FontType = Fonts.FontTypes.MainMenu;
            nameText.Depth = 0;
            nameText.Text = name;
            nameText.Position = new Vector2(_initialNamePosition.X + 40, _initialNamePosition.Y + i * 25);
            nameText.Visible = true;

            if (_screen.TextInfoDictionary.ContainsKey("leaderboardName" + i))
            {
                _screen.TextInfoDictionary.Remove("leaderboardName" + i);
            }

            _screen.TextInfoDictionary.Add("leaderboardName" + i, nameText);
        }

        private void _CreateScores(int i)
        {
            string score = string.Empty;

            // Appending the numeric high score to an empty string turns it into text; filters with
            // no case leave the score cell blank.
            switch(_leaderboardFilter)
            {
                case LeaderboardFilterEnum.QuickPlayScore:
                    score += BeamMachineGame.Instance.StatManagerComponent.StatData[i].QuickPlayHighScore;
                    break;
                case LeaderboardFilterEnum.MultiplayerScore:
                    score += BeamMachineGame.Instance.StatManagerComponent.StatData[i].MultiplayerHighScore;
                    break;
                case LeaderboardFilterEnum.ArcadeScore:
                    score += BeamMachineGame.Instance.StatManagerComponent.StatData[i].ArcadeHighScore;
                    break;
            }

            TextInfo scoreText = new TextInfo();
            scoreText.Text = score;
            scoreText.Size = new Vector2(0.75f, 0.75f);
            scoreText.Alignment = Fonts.TextAlignment.Left;
            // mod 2 so the rows alternate for easier reading
            if (i % 2 == 0)
            {
                scoreText.Color = Color.Yellow;
            }
            else
            {
                scoreText.Color = Color.White;
            }
            scoreText.FontType = Fonts.FontTypes.MainMenu;
            scoreText.Depth = 0;
            // Scores start 300 to the right of the rank column, which leaves names the space
            // between X 160 and 420.
            scoreText.Position = new Vector2(_initialNamePosition.X + 300, _initialNamePosition.Y + i * 25);
            scoreText.Visible = true;

            if (_screen.TextInfoDictionary.ContainsKey("leaderboardScore" + i))
            {
                _screen.TextInfoDictionary.Remove("leaderboardScore" + i);
            }

            _screen.TextInfoDictionary.Add("leaderboardScore" + i, scoreText);
        }

        private void _CreateLeaderboardBG()
        {
            SpriteInfo leaderboard = new SpriteInfo();
            leaderboard.SpriteName = "leaderboard";
            leaderboard.Depth = 0.5f;
            leaderboard.Visible = true; // must visible because not using transInfo to set visible to true
            leaderboard.Size = Vector2.One;
            // The sprite starts at Y 1000. The transition moves it to (400, 400) when the screen
            // comes on and to Y -400 when it goes off.
            leaderboard.Position = new Vector2(400, 1000);

            TransitionInfo leaderboardTransInfo = new TransitionInfo
                {
                    SpriteInfo = leaderboard,
                    ActiveSize = Vector2.One,
                    InitialPosition = new Vector2(400, 1000),
                    ActivePosition = new Vector2(400, 400),
                    TransOffPosition = new Vector2(400, -400),

                    ManagerTransitionOn = true,
                    ManagerTransitionOff = true,
                    InterpolatePosition = true,
                };

            // Both dictionaries use the same "leaderboard" key, and the transition holds this same
            // SpriteInfo, so it moves the sprite that is drawn.
            _screen.TransitionInfoDictionary.Add("leaderboard", leaderboardTransInfo);
            _screen.DynamicSpriteInfoDictionary.Add("leaderboard", leaderboard);
        }

        private void _FillLeaderboard()
        {

        }
    }
}
