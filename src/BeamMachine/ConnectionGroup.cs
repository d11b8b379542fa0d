/*
 * Groups connections among balls and drives one point light whose brightness follows the ball
 * count. The light is created on the first NumBalls assignment, colored by the type of the first
 * connection's first ball, and submitted to the light manager. Later assignments set its intensity
 * to 0.25 per ball, or remove it when the count is zero. Contains and CheckForDuplicateConnections
 * search the connection list by tile. AttemptIncrementNumBalls uses Contains to raise the count
 * only when a new pair brings in a tile the group does not yet hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;

namespace BeamMachine
{
    public class ConnectionGroup
    {
        public List<Connection> Connections
        {
            get { return this._connections; }
        }

        /// <summary>
        /// Created with the object, so Connections is never null.
        /// </summary>
        private List<Connection> _connections = new List<Connection>();

        private PointLight _light;
        public PointLight Light
        {
            get { return this._light; }
        }

        private int _numBallsConnected;
        public int NumBalls
        {
            get { return this._numBallsConnected; }
            // The first assignment reads _connections[0] and casts its first tile's object to
            // BallComponent. At least one connection must therefore be added before NumBalls is
            // first set.
            set
            {
                // set up light the first time we call this
                if (_light == null)
                {
                    this._light = new PointLight();
                    this._light.Enabled = true;
                    BallComponent ball = (BallComponent)this._connections[0].Tiles[0].Object;
                    this._light.DiffuseColor = this._GetLightColorFromBallType(ball.Type);
                    // Ball sprite positions are in XNA screen space; they are converted to the
                    // lighting system's space, and the light is placed at a depth of -1.
                    Vector2 pos = BeamMachineGame.Instance.ConvertXNAPositionToSynapsePosition(ball.BallSpriteInfo.Position);
                    this._light.Position = new Vector3(pos.X, pos.Y, -1f);
                    this._light.LightingType = LightingType.Radial;
                    this._light.Radius = 4.0f;
                    this._light.FalloffStrength = 0.4f;
                    BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Submit(this._light);
                }

                // For example, a value of 3 gives intensity 0.75. A value of 0 removes the light
                // and sets it to null, so the next nonzero assignment builds and submits a fresh
                // light.
                if (value == 0)
                    this.RemoveLightFromScene();
                else
                    this._light.Intensity = (0.25f * value);


                this._numBallsConnected = value;
            }
        }

        public bool Contains(GridTile tile)
        {
            for (int i = 0; i < this._connections.Count; i++)
            {
                // Compares tiles by reference against both ends of each connection.
                if (tile == this._connections[i].Tiles[0] || this._connections[i].Tiles[1] == tile)
                    return true;
            }
            return false;
        }

        public void RemoveLightFromScene()
        {
            if (this._light != null)
            {
                BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Remove(this._light);
                this._light = null;
            }
        }

        public bool CheckForDuplicateConnections(GridTile tile, GridTile tile2)
        {
            for (int i = 0; i < this._connections.Count; i++)
            {
                Connection conn = this._connections[i];
                // Matches a pair in either order, so a stored (B, A) counts as a duplicate of (A,
                // B).
                if ((conn.Tiles[0] == tile || conn.Tiles[0] == tile2) && (conn.Tiles[1] == tile || conn.Tiles[1] == tile2))
                {
                    return true;
                }
            }

            return false;
        }

        public void AttemptIncrementNumBalls(GridTile tile, GridTile tile2)
        {
            // Returns early only when both tiles are already in the group. Otherwise the count
            // rises by exactly one: with A and B present, adding B–C raises it by one, and a pair
            // of two new tiles also adds just one.
            if (this.Contains(tile) && this.Contains(tile2))
                return;

            this.NumBalls++;
        }

        /// <summary>
        /// Ball types not listed here fall through and return the zero vector, which is black.
        /// </summary>
        private Vector3 _GetLightColorFromBallType(BallType type)
        {
            Vector3 color = new Vector3();

            switch (type)
            {
                case BallType.Gold:
                    color = new Vector3(1, 0.6f, 0);
                    break;

                case BallType.Green:
                    color = new Vector3(0, 1, 0);
                    break;

                case BallType.Red:
                    color = new Vector3(1, 0, 0);
                    break;

                case BallType.Blue:
                    color = new Vector3(0, 0, 1);
                    break;

                case BallType.Purple:
                    color = new Vector3(1, 0, 1);
                    break;
            }
            return color;
        }
    }
}
