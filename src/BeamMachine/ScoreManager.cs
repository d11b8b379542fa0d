/*
 * Tracks one board's scoring. Groups cleared in a chain build a combo score, each chain step
 * multiplies it by its level squared into the turn score, and UpdateScore sends gray balls to the
 * opponent, applies the score modifier, folds the turn into the totals and pushes them to the HUD.
 * LinkToHUD must run before UpdateScore, because _HUD is null until then.
 */
namespace BeamMachine
{
    public class ScoreManager
    {
        int _score;

        BoardComponent _owner;

        int _comboLevel;
        int _turnScore;
        int _comboScore;

        int _numConnections;

        int _highestCombos;
        int _highestTurnScore;
        int _totalCombos;
        int _ballsBroken;

        HUDComponent _HUD;

        const int POINTS_FOR_COMPLETED_GROUP = 100;
        const int POINTS_FOR_EXTRA_BALLS = 50;

        public ScoreManager(BoardComponent board)
        {
            _owner = board;
        }

        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }

        public int ComboScore
        {
            get { return _comboScore; }
        }

        public int TurnScore
        {
            get { return _turnScore; }
        }

        public int HighestTurnScore
        {
            get { return _highestTurnScore; }
        }

        public int MostCombos
        {
            get { return _highestCombos; }
        }

        public void ResetTurnScore()
        {
            _comboLevel = 0;
            _turnScore = 0;
            _comboLevel = 0;

            ResetComboScore();
        }

        public void ResetComboScore()
        {
            _numConnections = 0;
            _comboScore = 0;
        }

        /// <summary>
        /// In Arcade, board 1 keeps its totals, matching HUDComponent.ResetHUD.
        /// </summary>
        public void ResetScores()
        {
            if (GameManager.Instance.GameType == GameManager.GameTypeEnum.Arcade && _owner.BoardNum == 1)
            {
                return;
            }

            _ballsBroken = 0;
            _comboLevel = 0;
            _comboScore = 0;
            _highestCombos = 0;
            _highestTurnScore = 0;
            _score = 0;
            _turnScore = 0;
            _totalCombos = 0;
        }

        /// <summary>
        /// Each group counts 4 balls plus extras; its points rise by 100 per group already in the
        /// chain, plus 50 per extra ball. E.g. a first group with 1 extra gives 150 and a plain
        /// second group 200, for 350 points and 9 balls.
        /// </summary>
        public void AddCompletedGroupScoreToComboScore(int extraBalls)
        {
            _numConnections++;
            _ballsBroken += (4 + extraBalls);
            _comboScore += (POINTS_FOR_COMPLETED_GROUP * _numConnections) + (extraBalls * POINTS_FOR_EXTRA_BALLS);
        }

        /// <summary>
        /// Levels 2 and up also show the combo sprite and play its sound. E.g. a combo score of 200
        /// at level 2 adds 800 to the turn.
        /// </summary>
        public void CalculateTurnScore()
        {
            _comboLevel++;

            if (_comboLevel >= 2)
            {
                _owner.ShowComboSprite(_comboLevel);
                GameManager.Instance.PlayComboSound(_comboLevel);
            }

            _comboScore *= _comboLevel * _comboLevel;
            _turnScore += _comboScore;
        }

        public void UpdateScore()
        {
            int opponentIndex = 0;

            if (_owner.BoardNum == 1)
            {
                opponentIndex = 1;
            }

            // Gray balls go to the other board. GetBoard takes a list index, so board 1 sends to
            // index 1 (board 2) and board 2 to index 0 (board 1). The raw turn score is used,
            // before the score modifier is applied.
            GameManager.Instance.GetBoard(opponentIndex).BallSpawnController.SpawnGrayBalls(_turnScore);
            // The cast drops fractions; e.g. 350 with a modifier of 1.5 gives 525.
            _turnScore = (int)(GameManager.Instance.ScoreModifier * _turnScore);

            if (_turnScore > _highestTurnScore)
            {
                _highestTurnScore = _turnScore;
                _HUD.UpdateHighestTurnScore("" + _turnScore, _owner.BoardNum);
            }

            if (_comboLevel > _highestCombos)
            {
                _highestCombos = _comboLevel;
                _HUD.UpdateHighestCombo("" + _highestCombos, _owner.BoardNum);
            }

            _score += _turnScore;
            _totalCombos += _comboLevel;

            _HUD.UpdateScoreText("" + _score, _owner.BoardNum);
            _HUD.UpdateTotalCombos("" + _totalCombos, _owner.BoardNum);
            _HUD.UpdateBallsBroken("" + _ballsBroken, _owner.BoardNum);

            // Clears the turn and combo counters so the next turn starts from zero.
            ResetTurnScore();
        }

        public void LinkToHUD()
        {
            _HUD = _owner.Screen.HUD;
        }
    }
}
