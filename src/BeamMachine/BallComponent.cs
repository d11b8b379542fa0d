/*
 * Holds the per-ball state for the board: its type, lookup key, sprites, the directions it
 * connects in, and four per-side check flags. Setting JustMoved to true raises all four check
 * flags, and ClearTileChecks lowers them, so the flags mark which neighbours still need examining
 * after a move. Gray balls ignore JustMoved entirely.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using WeltaLia;

namespace BeamMachine
{
    public class BallComponent
    {
        BallType _type;
        bool _justMoved;
        bool _checkLeft, _checkRight, _checkUp, _checkDown;
        WeltaLia.SpriteInfo _centerGlow;
        WeltaLia.SpriteInfo _spriteInfo;
        /// <summary>
        /// The list is created once and exposed through a getter only, so callers add and remove
        /// directions on this same list instance.
        /// </summary>
        List<Direction> _connDirections = new List<Direction>();
        string _key;

        public BallComponent()
        {
            // Stays null until a glow sprite is assigned through CenterGlow.
            _centerGlow = null;
            _spriteInfo = new SpriteInfo();
        }

        public WeltaLia.SpriteInfo BallSpriteInfo
        {
            get { return _spriteInfo; }
            set { _spriteInfo = value; }
        }

        public BallType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Key {
            get { return _key; }
            set { _key = value; }
        }

        public bool JustMoved
        {
            get { return _justMoved; }
            // For a Gray ball the setter does nothing, so the moved flag and the side checks all
            // keep their values. Setting false clears only the moved flag, and ClearTileChecks
            // lowers the four checks separately.
            set
            {
                if (Type != BallType.Gray)
                {
                    if (value)
                    {
                        _checkDown = _checkLeft = _checkRight = _checkUp = value;
                    }
                    _justMoved = value;
                }
            }
        }
        public bool CheckLeft
        {
            get { return _checkLeft; }
            set { _checkLeft = value; }
        }
        public bool CheckRight
        {
            get { return _checkRight; }
            set { _checkRight = value; }
        }
        public bool CheckDown
        {
            get { return _checkDown; }
            set { _checkDown = value; }
        }
        public bool CheckUp
        {
            get { return _checkUp; }
            set { _checkUp = value; }
        }

        public List<Direction> ConnectionDirections
        {
            get
            {
                return _connDirections;
            }
        }

        public WeltaLia.SpriteInfo CenterGlow
        {
            get { return _centerGlow; }
            set { _centerGlow = value; }
        }

        public override string ToString()
        {
            return Type.ToString();
        }

        public void ClearTileChecks()
        {
            _checkDown = _checkRight = _checkLeft = _checkUp = false;
        }
    }
}
