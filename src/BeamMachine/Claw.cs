/*
 * Holds a claw sprite that can carry up to two balls, along with its state and active flag, and
 * keeps those balls under the claw as it moves. SetPosition places the sprite first. It then puts
 * the secondary ball at a fixed vertical offset below it, and the main ball one grid tile lower
 * still, using the tile height from the controller's board.
 */
using Microsoft.Xna.Framework;
using WeltaLia;

namespace BeamMachine
{
    public class Claw
    {
        public enum ClawState
        { RaiseFromActive, MoveToInactiveOffscreen, DropToInactive, SlideToActive, SlideToActiveOffBoard,
            DropToReleaseBalls, Idle }
        AnimatedSpriteInfo _clawSprite;
        BallComponent _mainBall;
        BallComponent _secondaryBall;

        bool _isActive;
        ClawState _state;
        BallSpawnController _controller;

        public Claw(BallSpawnController controller)
        {
            _controller = controller;
        }
        
        public ClawState State { get { return _state; } set { _state = value; } }
        public bool IsActive { get { return _isActive; } set { _isActive = value; } }
        public AnimatedSpriteInfo ClawSprite { get { return _clawSprite; } set { _clawSprite = value; } }
        public BallComponent MainBall { get { return _mainBall; } set { _mainBall = value; } }
        public BallComponent SecondaryBall { get { return _secondaryBall; } set { _secondaryBall = value; } }

        public void SetPosition(Vector2 position)
        {
            _clawSprite.Position = position;
            // Either ball may be absent, so each is moved only if set. For example, with the claw
            // at y=100, an offset of 20 and a tile height of 32, the secondary ball lands at y=120
            // and the main ball at y=152.
            if(_mainBall != null)
                _mainBall.BallSpriteInfo.Position = position + new Vector2(0, BallSpawnController.CLAW_TO_BALL_OFFSET_Y) + new Vector2(0, _controller.Board.Grid.TileSize.Y);
           if (_secondaryBall != null)
               _secondaryBall.BallSpriteInfo.Position = position + new Vector2(0, BallSpawnController.CLAW_TO_BALL_OFFSET_Y);
        }
    }
}
