/*
 * Links two grid tiles that each hold a ball and manages everything the link puts on screen. The
 * constructor starts a hum sound cue. It builds two animated beam sprites, one at each ball, turns
 * them to face each other, and adds them to the current screen's dynamic sprite dictionary. It
 * also gives each ball a center glow if the ball has none. Each ball records the link's direction
 * in its ConnectionDirections: the first ball gets the computed direction and the second gets the
 * opposite. DeleteElectricitySprites undoes this: it stops and disposes the cue, removes the beams
 * from the play screen's dictionary, takes back the recorded directions and drops a ball's glow
 * once it has no directions left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeltaLia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BeamMachine
{
    public class Connection
    {
        /// <summary>
        /// Tiles[0] is tile1 and Tiles[1] is tile2. The order matters because the stored direction
        /// is measured from tile1's ball toward tile2's ball.
        /// </summary>
        private GridTile[] _tiles;
        public GridTile[] Tiles
        {
            get { return this._tiles; }
        }

        /// <summary>
        /// Index 0 is placed on the first ball and index 1 on the second. Each slot is set to null
        /// once DeleteElectricitySprites has removed it.
        /// </summary>
        private AnimatedSpriteInfo[] _electricitySprites;
        public AnimatedSpriteInfo[] ElectricitySprites
        {
            get { return this._electricitySprites; }
        }

        /// <summary>
        /// Direction as seen from the first ball. It is kept so deletion can remove this entry from
        /// ball1 and its opposite from ball2.
        /// </summary>
        private Direction _connectionDirection;

        /// <summary>
        /// Sound cue started by the constructor. After DeleteElectricitySprites disposes it, the
        /// pause and unpause methods leave it alone.
        /// </summary>
        private Cue _hum;

        public Connection(GridTile tile1, GridTile tile2)
        {
            this._tiles = new GridTile[2];
            this._tiles[0] = tile1;
            this._tiles[1] = tile2;

            
            // The constructor reads members of both balls without null checks, so each tile must
            // hold a BallComponent when the connection is built.
            BallComponent ball1 = tile1.Object as BallComponent;
            BallComponent ball2 = tile2.Object as BallComponent;


            this._hum = SoundManager.Instance.PlaySound("inGameSG", "connectionHum");

            /* -----------------
             *  Creating Electricity Sprites
             * ----------------*/
            string ballType = ball1.Type.ToString();
            // Both beams, and any glow created below for either ball, take their sprite names from
            // ball1's type; ball2's type is never read.
            this._electricitySprites = new AnimatedSpriteInfo[2];
            this._electricitySprites[0] = new AnimatedSpriteInfo();
            this._electricitySprites[1] = new AnimatedSpriteInfo();

            this._electricitySprites[0].Position = ball1.BallSpriteInfo.Position;
            this._electricitySprites[0].Depth = 0.02f;

            this._electricitySprites[1].Position = ball2.BallSpriteInfo.Position;
            this._electricitySprites[1].Depth = 0.02f;

            this._electricitySprites[0].SpriteName = ballType + "Beam";
            this._electricitySprites[1].SpriteName = ballType + "Beam";

            this._electricitySprites[0].Size = Vector2.One * 0.8f;
            this._electricitySprites[1].Size = Vector2.One * 0.8f;


            // The sheet is 2 by 2 frames, each a quarter of the texture (UVSize 0.5 by 0.5).
            // FinalFrame 3 is the last of frames 0 to 3, and at 0.13 s per frame with Cycle on,
            // one loop takes about 0.52 s.
            this._electricitySprites[0].FramesWide = 2;
            this._electricitySprites[1].FramesWide = 2;

            this._electricitySprites[0].FramesTall = 2;
            this._electricitySprites[1].FramesTall = 2;

            this._electricitySprites[0].UVSize = new Vector2(0.5f, 0.5f);
            this._electricitySprites[1].UVSize = new Vector2(0.5f, 0.5f);

            this._electricitySprites[0].FinalFrame = 3;
            this._electricitySprites[1].FinalFrame = 3;

            this._electricitySprites[0].TimePerFrame = 0.13f;
            this._electricitySprites[1].TimePerFrame = 0.13f;

            this._electricitySprites[0].Cycle = true;
            this._electricitySprites[1].Cycle = true;

            // Keys stay unique because each read post-increments the shared BallCounter. For
            // example, a Red ball with the counter at 7 gives "RedBeam7" and "RedBeam8" and leaves
            // the counter at 9.
            this._electricitySprites[0].Key = ballType + "Beam" + GameManager.Instance.BallCounter++;
            this._electricitySprites[1].Key = ballType + "Beam" + GameManager.Instance.BallCounter++;


            // ROTATE ELECRICITY SPRITES
            this._connectionDirection = this._RotateElectricitySprites(ball1, ball2);

            // Dictionary.Add throws on a key that is already present; the counter-based keys above
            // prevent that.
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.CurrentScreen.
                DynamicSpriteInfoDictionary.Add(this._electricitySprites[0].Key, this._electricitySprites[0]);

            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.CurrentScreen.
                DynamicSpriteInfoDictionary.Add(this._electricitySprites[1].Key, this._electricitySprites[1]);

            /* --------------------------
             *  CENTER GLOW SPRITE 
             * -------------------------- */
            if (ball1.CenterGlow == null)
            {
                // One center glow serves all of a ball's connections. Only the first connection
                // that finds none creates it, and DeleteElectricitySprites removes it when the
                // ball's last direction is gone.
                ball1.CenterGlow = new SpriteInfo();
                ball1.CenterGlow.Position = ball1.BallSpriteInfo.Position;
                ball1.CenterGlow.Depth = 0.015000001f;
                ball1.CenterGlow.Size = Vector2.One * 0.8f;
                ball1.CenterGlow.SpriteName = ballType + "BallCenterGlow";
                ball1.CenterGlow.Key = ballType + "BallCenterGlow" + GameManager.Instance.BallCounter++;
                BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.CurrentScreen.DynamicSpriteInfoDictionary.Add(ball1.CenterGlow.Key, ball1.CenterGlow);
            }

            if (ball2.CenterGlow == null)
            {
                ball2.CenterGlow = new SpriteInfo();
                ball2.CenterGlow.Position = ball2.BallSpriteInfo.Position;
                ball2.CenterGlow.Depth = 0.015000001f;
                ball2.CenterGlow.Size = Vector2.One * 0.8f;
                ball2.CenterGlow.SpriteName = ballType + "BallCenterGlow";
                ball2.CenterGlow.Key = ballType + "BallCenterGlow" + GameManager.Instance.BallCounter++;
                BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.ScreenManager.CurrentScreen.DynamicSpriteInfoDictionary.Add(ball2.CenterGlow.Key, ball2.CenterGlow);
            }
        }
    

        /// <summary>
        /// Pauses the connection hum sound
        /// </summary>
        public void PauseConnectionHumSound()
        {
            // Checks null, then disposed, then playing, so a cue already disposed by
            // DeleteElectricitySprites is never paused.
            if (this._hum != null && !this._hum.IsDisposed && this._hum.IsPlaying)
            {
                this._hum.Pause();
            }
        }
        /// <summary>
        /// Unpauses the connection hum sound
        /// </summary>
        public void UnPauseConnectionHumSound()
        {
            // Resumes only a live cue that is actually paused; a cue that is still playing or
            // already stopped is left as it is.
            if (this._hum != null && !this._hum.IsDisposed && this._hum.IsPaused)
            {
                this._hum.Resume();
            }
        }

        /// <summary>
        /// deletes the animated sprites created because of a connection, and removes any
        /// other sprites created due to a connection
        /// </summary>
        public void DeleteElectricitySprites()
        {
            // stop hum sound
            if (!this._hum.IsDisposed)
            {
                // Stops at once only if the cue is still playing. If it was already disposed, the
                // whole block is skipped, so a second call does not dispose it again.
                if (this._hum.IsPlaying)
                {
                    this._hum.Stop(AudioStopOptions.Immediate);
                }
                this._hum.Dispose();
            }

            // Setting the slot to null after removal means a repeated call skips the dictionary
            // removal for this beam.
            if (this._electricitySprites[0] != null)
            {
                GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Remove(this._electricitySprites[0].Key);
                // set as null
                this._electricitySprites[0] = null;
            }

            if (this._electricitySprites[1] != null)
            {
                GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Remove(this._electricitySprites[1].Key);
                // set as null
                this._electricitySprites[1] = null;
            }

            // The balls are read from the tiles again at deletion time; a tile whose object is no
            // longer a BallComponent gives null and is skipped.
            BallComponent ball1 = this._tiles[0].Object as BallComponent;
            BallComponent ball2 = this._tiles[1].Object as BallComponent;

            if (ball1 != null && ball1.CenterGlow != null)
            {
                // remove connection direction from this ball
                ball1.ConnectionDirections.Remove(this._connectionDirection);
                // Once a ball has no directions left, no connection uses it and its glow is
                // removed. For example, a ball linked both Up and Left keeps its glow when only
                // one of those links is deleted.
                if (ball1.ConnectionDirections.Count == 0)
                {
                    // remove the center glow
                    GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Remove(ball1.CenterGlow.Key);
                    ball1.CenterGlow = null;
                }
            }

            if (ball2 != null && ball2.CenterGlow != null)
            {
                ball2.ConnectionDirections.Remove(this._GetOppositeDir(this._connectionDirection));
                if (ball2.ConnectionDirections.Count == 0)
                {
                    // remove the center glow
                    GameManager.Instance.PlayScreen.DynamicSpriteInfoDictionary.Remove(ball2.CenterGlow.Key);
                    ball2.CenterGlow = null;
                }
            }
        }

        /// <summary>
        /// Finds the direction from ball1 to ball2, sets both beam rotations, and records the
        /// direction on ball1 and the opposite on ball2. It returns the direction so deletion can
        /// undo the same entries.
        /// </summary>
        private Direction _RotateElectricitySprites(BallComponent ball1, BallComponent ball2)
        {

            // first rotate the electricity sprites
            Vector2 ball1Pos = ball1.BallSpriteInfo.Position;
            Vector2 ball2Pos = ball2.BallSpriteInfo.Position;
            Direction dir = this._DetermineConnectionOrientation(ball1Pos, ball2Pos);
            // In every case the two rotations differ by Pi, so the beams point opposite ways along
            // the link and face each other. A value outside these four cases leaves both rotations
            // unset.
            switch (dir)
            {
                case Direction.Up:
                    this._electricitySprites[0].Rotation = MathHelper.Pi;
                    this._electricitySprites[1].Rotation = 0;
                    break;

                case Direction.Right:
                    this._electricitySprites[0].Rotation = MathHelper.Pi + (MathHelper.Pi / 2);
                    this._electricitySprites[1].Rotation = (MathHelper.Pi / 2);
                    break;

                case Direction.Left:
                    this._electricitySprites[0].Rotation = (MathHelper.Pi / 2);
                    this._electricitySprites[1].Rotation = (MathHelper.Pi + (MathHelper.Pi / 2));
                    break;

                case Direction.Down:
                    this._electricitySprites[0].Rotation = 0;
                    this._electricitySprites[1].Rotation = MathHelper.Pi;
                    break;

            }

            // add the direction to each ball
            ball1.ConnectionDirections.Add(dir);
            ball2.ConnectionDirections.Add(this._GetOppositeDir(dir));
            return dir;
        }

        /// <summary>
        /// Any value other than the four handled directions returns Left.
        /// </summary>
        private Direction _GetOppositeDir(Direction dir)
        {
            switch (dir)
            {
                case Direction.Up: return Direction.Down;
                case Direction.Down: return Direction.Up;
                case Direction.Left: return Direction.Right;
                case Direction.Right: return Direction.Left;
                default: return Direction.Left;
            }
        }

        /// <summary>
        /// Horizontal offset decides first: any nonzero X difference gives Left or Right even if Y
        /// also differs. For example, pos1 (64,32) and pos2 (32,32) give a result of (32,0), so X
        /// &gt; 0 and the answer is Left. Equal positions fall through to Down.
        /// </summary>
        private Direction _DetermineConnectionOrientation(Vector2 pos1, Vector2 pos2)
        {
            Vector2 result = pos1 - pos2;

            if (result.X != 0)
            {
                if (result.X > 0)
                {
                    return Direction.Left;
                }
                else
                {
                    return Direction.Right;
                }
            }
            else
            {
                // With XNA's downward Y axis, a positive Y difference means ball1 is lower on
                // screen than ball2, so the link runs Up from ball1.
                if (result.Y > 0)
                {
                    return  Direction.Up;
                }
                else
                {
                    return  Direction.Down;
                }
            }
        }
    }
}
