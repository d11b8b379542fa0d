/*
 * Holds a named set of balls that fall together and finds which one is lowest, meaning the one
 * with the greatest sprite Y. The bottom ball is computed lazily on first read of BottomBall, or
 * on demand through UpdateBottomBall. It can also be assigned directly.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights;

namespace BeamMachine
{
  public class FallGroup
  {
    private string _name;
    private BallComponent _bottomBall;
    private List<BallComponent> _balls = new List<BallComponent>();

    #region C# Properties

    /// <summary>
    /// Returns Vector2.Zero when no bottom ball is known, so a real ball at the origin looks the
    /// same as none. Check BottomBallNotSet to tell the two apart.
    /// </summary>
    public Vector2 BottomBallPosition
    {
      get 
      {
        if (_bottomBall != null)
        {
          return _bottomBall.BallSpriteInfo.Position;
        }
        else return Vector2.Zero;
      }
    }

    public bool BottomBallNotSet
    {
      get { return (_bottomBall == null); }
    }

    public BallComponent BottomBall
    {
      // Calls UpdateBottomBall only while unset. With an empty Balls list the result stays null.
      get { if (_bottomBall == null) { UpdateBottomBall(); } return _bottomBall; }
      set { _bottomBall = value; }
    }

    public List<BallComponent> Balls
    {
      get { return _balls; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public int NumBalls
    {
      get { return _balls.Count; }
    }

    #endregion

    #region Public Methods

    public void UpdateBottomBall()
    {
      for (int i = 0; i < _balls.Count; i++)
      {
        var ball = _balls[i];
        // Starts from the current bottom ball rather than resetting it, so the result never moves
        // to a smaller Y. Ties keep the earlier ball. Example: Y values 10, 40, 25 pick the ball
        // at 40.
        if (_bottomBall == null || BottomBallPosition.Y < ball.BallSpriteInfo.Position.Y)
        {
         _bottomBall = _balls[i];
        }
      }
    }

    #endregion
  }
}
