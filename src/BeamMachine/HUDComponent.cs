/*
 * Builds and updates a two-sided scoreboard for a play screen. The constructor creates text
 * entries for score stats, player names and gray-ball counts, registers them in the screen's text
 * dictionary under fixed keys, and sets up both gamer pictures. Each right-side item mirrors its
 * left-side twin across a 1280-wide screen, with text alignment flipped. After that, callers push
 * new values as strings through the Update methods, where board 1 selects the left side and every
 * other number the right. A side's picture comes from a signed-in profile, a default sprite, or a
 * difficulty sprite for the computer.
 */
using Microsoft.Xna.Framework;
using WeltaLia;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace BeamMachine
{
    public class HUDComponent
    {
        /// <summary>
        /// Value texts that the Update methods rewrite; the yellow heading texts are only stored in
        /// the screen dictionary, not kept here.
        /// </summary>
        TextInfo _leftBoardScore;
        TextInfo _leftBoardGamertag;
        TextInfo _rightBoardScore;
        TextInfo _rightBoardGamertag;
        TextInfo _leftBoardTurnScore;
        TextInfo _rightBoardTurnScore;
        TextInfo _leftBoardComboScore;
        TextInfo _rightBoardComboScore;
        TextInfo _leftBoardTotalCombos;
        TextInfo _rightBoardTotalCombos;
        TextInfo _leftBoardBrokenBalls;
        TextInfo _rightBoardBrokenBalls;
        TextInfo _leftBoardRecord;
        TextInfo _rightBoardRecord;
        TextInfo _leftBoardGrayBalls;
        TextInfo _rightBoardGrayBalls;

        /// <summary>
        /// Left-side anchor positions; right-side positions are derived as 1280 minus X at the same
        /// Y.
        /// </summary>
        Vector2 _gamerPicPos;
        Vector2 _scoreboardPos;
        Vector2 _gamertagPos;

        /// <summary>
        /// Textures loaded from profile pictures, one per side; null until a picture is loaded, and
        /// each new load disposes the previous one.
        /// </summary>
        Texture2D _leftGamerpicTex;
        Texture2D _rightGamerpicTex;

        /// <summary>
        /// Owning screen; it supplies the text and sprite dictionaries the HUD registers into, and
        /// the controller index for each side.
        /// </summary>
        PlayScreen _screen;

        /// <summary>
        /// Positions and the screen are stored first because every setup step reads them.
        /// </summary>
        public HUDComponent(string leftName, string rightName, Vector2 gamerPicPos, Vector2 scoreboardPos, Vector2 gamertagPos, PlayScreen screen)
        {
            _gamerPicPos = gamerPicPos;
            _gamertagPos = gamertagPos;
            _scoreboardPos = scoreboardPos;

            _screen = screen;

            _SetupScoreboardHUD();
            _SetupGamerpics();
            _SetupGamertagHUD(leftName, rightName);
        }

        /// <summary>
        /// Board 1 writes the left text; any other board number, not only 2, writes the right. The
        /// other Update methods follow the same rule and show the string as given.
        /// </summary>
        public void UpdateScoreText(string score, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardScore.Text = score;
            }
            else
            {
                _rightBoardScore.Text = score;
            }
        }

        public void UpdateHighestTurnScore(string score, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardTurnScore.Text = score;
            }
            else
            {
                _rightBoardTurnScore.Text = score;
            }
        }

        public void UpdateHighestCombo(string score, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardComboScore.Text = score;
            }
            else
            {
                _rightBoardComboScore.Text = score;
            }
        }

        public void UpdateTotalCombos(string score, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardTotalCombos.Text = score;
            }
            else
            {
                _rightBoardTotalCombos.Text = score;
            }
        }

        public void UpdateBallsBroken(string score, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardBrokenBalls.Text = score;
            }
            else
            {
                _rightBoardBrokenBalls.Text = score;
            }
        }

        /// <summary>
        /// Gray-ball counters are the rotated texts placed away from the stats column.
        /// </summary>
        public void UpdateGrayBallCount(string count, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardGrayBalls.Text = count;
            }
            else
            {
                _rightBoardGrayBalls.Text = count;
            }
        }

        /// <summary>
        /// Formats wins, a spaced slash, then losses; e.g. 3 wins and 1 loss gives "3 / 1", the
        /// same shape as the initial "0 / 0".
        /// </summary>
        public void UpdateRecord(int wins, int losses, int boardNum)
        {
            if (boardNum == 1)
            {
                _leftBoardRecord.Text = "" + wins + " / " + losses;
            }
            else
            {
                _rightBoardRecord.Text = "" + wins + " / " + losses;
            }
        }

        public void UpdatePlayerName(int boardNum, string name)
        {
            if (boardNum == 1)
            {
                _leftBoardGamertag.Text = name;
            }
            else
            {
                _rightBoardGamertag.Text = name;
            }
        }

        /// <summary>
        /// Re-reads this side's controller index from the screen, slot 0 for board 1 and slot 1
        /// otherwise. The existing sprite entry is reused, so only its sprite name or texture
        /// changes.
        /// </summary>
        public void UpdateGamerPic(int boardNum)
        {
            int playerIndex = 0;
            if (boardNum == 1)
            {
                playerIndex = _screen.ControllerIndexes[0];
                _SetupGamerpic(Direction.Left, playerIndex);
            }
            else
            {
                playerIndex = _screen.ControllerIndexes[1];
                _SetupGamerpic(Direction.Right, playerIndex);
            }
        }

        /// <summary>
        /// Sets the six numeric stats back to "0"; names, pictures and W/L records are untouched.
        /// In Arcade games the left side keeps its values, matching ScoreManager.ResetScores, which
        /// leaves board 1 alone in Arcade.
        /// </summary>
        public void ResetHUD()
        {
            if (GameManager.Instance.GameType != GameManager.GameTypeEnum.Arcade)
            {
                _leftBoardScore.Text = "0";
                _leftBoardTurnScore.Text = "0";
                _leftBoardComboScore.Text = "0";
                _leftBoardTotalCombos.Text = "0";
                _leftBoardBrokenBalls.Text = "0";
                _leftBoardGrayBalls.Text = "0";
            }

            _rightBoardScore.Text = "0";
            _rightBoardTurnScore.Text = "0";
            _rightBoardComboScore.Text = "0";
            _rightBoardTotalCombos.Text = "0";
            _rightBoardBrokenBalls.Text = "0";
            _rightBoardGrayBalls.Text = "0";
        }

        /// <summary>
        /// Each stat is a yellow heading with a white value below it, on both sides. Offsets from
        /// the anchor: score heading at 0 and value at +30 (value scaled 0.8), then 0.6-scale pairs
        /// every 50 pixels: best turn 70/90, most combos 120/140, total combos 170/190, balls
        /// busted 220/240, record 270/290. Headings get their own keys but no fields, so their text
        /// is not changed later.
        /// </summary>
        void _SetupScoreboardHUD()
        {
            TextInfo header;
            // The header local is reassigned by each out call, so it is added to the dictionary
            // right after each call, before the next call replaces it.
            TextInfo.SetupTextInfo("SCORE", out header, Vector2.One, _scoreboardPos, Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardScoreText", header);

            // Right-side mirror: an anchor X of 400 puts this heading at 880, and alignment flips
            // to Left.
            TextInfo.SetupTextInfo("SCORE", out header, Vector2.One, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardScoreText", header);

            TextInfo.SetupTextInfo("0", out _leftBoardScore, Vector2.One * 0.8f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 30), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0", out _rightBoardScore, Vector2.One * 0.8f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 30), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardScore", _leftBoardScore);
            _screen.TextInfoDictionary.Add("rightBoardScore", _rightBoardScore);

            TextInfo.SetupTextInfo("BEST TURN SCORE", out header, Vector2.One * 0.6f, _scoreboardPos + new Vector2(0f, 70f), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardTurnScoreText", header);

            TextInfo.SetupTextInfo("BEST TURN SCORE", out header, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 70), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardTurnScoreText", header);

            TextInfo.SetupTextInfo("0", out _leftBoardTurnScore, Vector2.One * 0.6f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 90), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0", out _rightBoardTurnScore, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 90), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardTurnScore", _leftBoardTurnScore);
            _screen.TextInfoDictionary.Add("rightBoardTurnScore", _rightBoardTurnScore);

            TextInfo.SetupTextInfo("MOST COMBOS", out header, Vector2.One * 0.6f, _scoreboardPos + new Vector2(0f, 120f), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardComboScoreText", header);

            TextInfo.SetupTextInfo("MOST COMBOS", out header, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 120), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardComboScoreText", header);

            TextInfo.SetupTextInfo("0", out _leftBoardComboScore, Vector2.One * 0.6f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 140), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0", out _rightBoardComboScore, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 140), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardComboScore", _leftBoardComboScore);
            _screen.TextInfoDictionary.Add("rightBoardComboScore", _rightBoardComboScore);

            TextInfo.SetupTextInfo("TOTAL COMBOS", out header, Vector2.One * 0.6f, _scoreboardPos + new Vector2(0f, 170f), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardTotalCombosText", header);

            TextInfo.SetupTextInfo("TOTAL COMBOS", out header, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 170f), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardTotalCombosText", header);

            TextInfo.SetupTextInfo("0", out _leftBoardTotalCombos, Vector2.One * 0.6f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 190), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0", out _rightBoardTotalCombos, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 190), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardTotalCombos", _leftBoardTotalCombos);
            _screen.TextInfoDictionary.Add("rightBoardTotalCombos", _rightBoardTotalCombos);

            TextInfo.SetupTextInfo("Balls Busted", out header, Vector2.One * 0.6f, _scoreboardPos + new Vector2(0f, 220f), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardBrokenBallsText", header);

            TextInfo.SetupTextInfo("Balls Busted", out header, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 220), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardBrokenBallsText", header);

            TextInfo.SetupTextInfo("0", out _leftBoardBrokenBalls, Vector2.One * 0.6f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 240), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0", out _rightBoardBrokenBalls, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 240), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardBrokenBalls", _leftBoardBrokenBalls);
            _screen.TextInfoDictionary.Add("rightBoardBrokenBalls", _rightBoardBrokenBalls);

            // Gray-ball counters sit 50 pixels above the anchor, full size and yellow, shifted
            // sideways: left at X minus 500, right at the mirrored X plus 520. Both use Right
            // alignment, unlike the other right-side texts.
            TextInfo.SetupTextInfo("0", out _leftBoardGrayBalls, Vector2.One, new Vector2(_scoreboardPos.X - 500f, _scoreboardPos.Y - 50), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            TextInfo.SetupTextInfo("0", out _rightBoardGrayBalls, Vector2.One, new Vector2(1280f - _scoreboardPos.X + 520f, _scoreboardPos.Y - 50), Fonts.TextAlignment.Right, 0f, Color.Yellow);

            // A quarter turn makes both counters read vertically.
            _leftBoardGrayBalls.Rotation = -MathHelper.PiOver2;
            _rightBoardGrayBalls.Rotation = -MathHelper.PiOver2;

            _screen.TextInfoDictionary.Add("leftBoardGrayBalls", _leftBoardGrayBalls);
            _screen.TextInfoDictionary.Add("rightBoardGrayBalls", _rightBoardGrayBalls);

            TextInfo.SetupTextInfo("Record (W/L)", out header, Vector2.One * 0.6f, _scoreboardPos + new Vector2(0f, 270f), Fonts.TextAlignment.Right, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("leftBoardRecordText", header);

            TextInfo.SetupTextInfo("Record (W/L)", out header, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 270f), Fonts.TextAlignment.Left, 0f, Color.Yellow);
            _screen.TextInfoDictionary.Add("rightBoardRecordText", header);

            // Starts in the same "wins / losses" form that UpdateRecord writes.
            TextInfo.SetupTextInfo("0 / 0", out _leftBoardRecord, Vector2.One * 0.6f, new Vector2(_scoreboardPos.X, _scoreboardPos.Y + 290f), Fonts.TextAlignment.Right, 0f, Color.White);
            TextInfo.SetupTextInfo("0 / 0", out _rightBoardRecord, Vector2.One * 0.6f, new Vector2(1280f - _scoreboardPos.X, _scoreboardPos.Y + 290f), Fonts.TextAlignment.Left, 0f, Color.White);

            _screen.TextInfoDictionary.Add("leftBoardRecord", _leftBoardRecord);
            _screen.TextInfoDictionary.Add("rightBoardRecord", _rightBoardRecord);
        }

        /// <summary>
        /// Screen slot 0 feeds the left picture and slot 1 the right; UpdateGamerPic uses the same
        /// mapping later.
        /// </summary>
        void _SetupGamerpics()
        {
            int playerIndex = 0;

            playerIndex = _screen.ControllerIndexes[0];
            _SetupGamerpic(Direction.Left, playerIndex);

            playerIndex = _screen.ControllerIndexes[1];
            _SetupGamerpic(Direction.Right, playerIndex);
        }

        /// <summary>
        /// On first use, creates the side's sprite entry keyed "LeftGamerpic" or "RightGamerpic"
        /// from the enum name, then picks its image. An index from 0 up to but not including
        /// MAX_CONTROLLERS is a human: the first signed-in gamer with that PlayerIndex supplies a
        /// picture, else the default sprite is used. Any other index, such as -1, is the computer
        /// and shows the current difficulty's sprite; an unlisted difficulty leaves the sprite name
        /// as it was.
        /// </summary>
        void _SetupGamerpic(Direction dir, int index)
        {
            SpriteInfo gamerpicSpriteInfo;
            if (!_screen.DynamicSpriteInfoDictionary.TryGetValue(dir.ToString() + "Gamerpic", out gamerpicSpriteInfo))
            {
                // Depth and size are set only at creation; later calls keep them.
                gamerpicSpriteInfo = new SpriteInfo();
                gamerpicSpriteInfo.Depth = 0.8f;
                gamerpicSpriteInfo.Size = Vector2.One * 1.5f;

                _screen.DynamicSpriteInfoDictionary.Add(dir.ToString() + "Gamerpic", gamerpicSpriteInfo);

                if (dir == Direction.Left)
                {
                    gamerpicSpriteInfo.Position = _gamerPicPos;
                    // Registers the side's texture under the sprite's key in the current scene
                    // interface's dictionary; during construction this field is still null until a
                    // picture is loaded below.
                    BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.TextureDictionary.Add(dir.ToString() + "Gamerpic", _leftGamerpicTex);
                }
                else
                {
                    gamerpicSpriteInfo.Position = new Vector2(1280f - _gamerPicPos.X, _gamerPicPos.Y);
                    BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.TextureDictionary.Add(dir.ToString() + "Gamerpic", _rightGamerpicTex);
                }
            }

            if (index >= 0 && index < GameManager.MAX_CONTROLLERS)
            {
                bool inGame = false;
                // The sprite name is set to the texture key first, then swapped for the default
                // below if no signed-in gamer matches.
                gamerpicSpriteInfo.SpriteName = dir.ToString() + "Gamerpic";
                int gamerIndex = 0;

                // The match's list position is kept, because positions in SignedInGamers need not
                // equal controller indexes.
                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (Gamer.SignedInGamers[i].PlayerIndex == (PlayerIndex)index)
                    {
                        inGame = true;
                        gamerIndex = i;
                        break;
                    }
                }

                if (inGame)
                {
                    // The picture stream stays open until the end of this block, after the texture
                    // has been read from it.
                    GamerProfile profile = Gamer.SignedInGamers[gamerIndex].GetProfile();
                    using Stream stream = profile.GetGamerPicture();

                    if (dir == Direction.Left)
                    {
                        // Replaces the texture stored under this side's key, and disposes the
                        // texture that was there before.
                        if (_leftGamerpicTex != null)
                            _leftGamerpicTex.Dispose();
                        _leftGamerpicTex = Texture2D.FromStream(BeamMachineGame.Instance.GraphicsDevice, stream);
                        BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.TextureDictionary[dir.ToString() + "Gamerpic"] = _leftGamerpicTex;
                    }
                    else
                    {
                        if (_rightGamerpicTex != null)
                            _rightGamerpicTex.Dispose();
                        _rightGamerpicTex = Texture2D.FromStream(BeamMachineGame.Instance.GraphicsDevice, stream);
                        BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.TextureDictionary[dir.ToString() + "Gamerpic"] = _rightGamerpicTex;
                    }
                }
                else
                {
                    // No signed-in gamer on that controller: the shared default picture is shown
                    // and the side's loaded texture is left as is.
                    gamerpicSpriteInfo.SpriteName = "defaultGamerpic";
                }
            } //human
            else
            {
                // Computer opponent: the picture follows the current difficulty, e.g. Hard shows
                // the "hard" sprite.
                switch (GameManager.Instance.CurrentDifficulty)
                {
                    case Settings.DifficultyEnum.Easy:
                        gamerpicSpriteInfo.SpriteName = "easy";
                        break;

                    case Settings.DifficultyEnum.Medium:
                        gamerpicSpriteInfo.SpriteName = "medium";
                        break;

                    case Settings.DifficultyEnum.Hard:
                        gamerpicSpriteInfo.SpriteName = "hard";
                        break;

                    case Settings.DifficultyEnum.Expert:
                        gamerpicSpriteInfo.SpriteName = "expert";
                        break;

                    default:
                        break;
                }
            } //computer
        }

        /// <summary>
        /// Names are centered on each side's gamertag anchor, the right one mirrored to 1280 minus
        /// X; UpdatePlayerName replaces them later.
        /// </summary>
        void _SetupGamertagHUD(string leftName, string rightName)
        {
            TextInfo.SetupTextInfo(leftName, out _leftBoardGamertag, Vector2.One, _gamertagPos, Fonts.TextAlignment.Center, 0f, Color.Yellow);
            TextInfo.SetupTextInfo(rightName, out _rightBoardGamertag, Vector2.One, new Vector2(1280f - _gamertagPos.X, _gamertagPos.Y), Fonts.TextAlignment.Center, 0f, Color.Yellow);

            _screen.TextInfoDictionary.Add("leftBoardGamertag", _leftBoardGamertag);
            _screen.TextInfoDictionary.Add("rightBoardGamertag", _rightBoardGamertag);
        }
    }
}
