/*
 * Extends a fall group with a designated main ball, a stored main position and the direction in
 * which a second ball lies. IsVertical is derived from that direction, so setting
 * SecondBallDirection is what changes it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights;

namespace BeamMachine
{
  public class ControlledFallGroup : FallGroup
  {
    private BallComponent _mainBall;
    private Direction _secondBallDir;
    private Vector2 _mainPosition;

    #region C# Properties

    public Direction SecondBallDirection 
    {
      get { return _secondBallDir; } 
      set { _secondBallDir = value; }
    }

    public bool IsVertical
    {
      // True only for Up or Down. Any other Direction value, such as Left or Right, makes the
      // group count as not vertical.
      get { return (_secondBallDir == Direction.Up || _secondBallDir == Direction.Down); }
    }

    public BallComponent MainBall
    {
      get { return _mainBall; }
      set { _mainBall = value; }
    }

    public Vector2 MainPosition
    {
      get { return _mainPosition; }
      set { _mainPosition = value; }
    }
    
    #endregion
  }
}
