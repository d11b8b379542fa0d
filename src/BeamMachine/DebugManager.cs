/*
 * Draws developer overlays on top of the game. On first access, a singleton builds a SpriteBatch,
 * a primitive line drawer and a frame-rate counter, and registers the counter as a game component
 * so the game's own loop updates and draws it. LoadContent then passes the shared SpriteBatch and
 * the menu font to the counter, which draws nothing until that happens. When DebugBoard is on,
 * Draw reads the boards from GameManager and puts a label on every point light in the current
 * scene. This class and the counter each call Begin and End on the same SpriteBatch inside their
 * own draw calls, so neither may draw while the other has the batch open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;

namespace BeamMachine
{
    public class DebugManager
    {
        #region Fields

        /// <summary>
        /// Instance creates this lazily. The constructor reads
        /// BeamMachineGame.Instance.GraphicsDevice, so the first access must come after the game
        /// and its graphics device exist.
        /// </summary>
        private static DebugManager _instance = null;
        /// <summary>
        /// False by default, so Draw renders nothing until DebugBoard is set.
        /// </summary>
        private bool _debugBoard = false;

        private SpriteBatch _spriteBatch;
        private BasicPrimitives _basicPrim;
        private SpriteFont _font;
        private FrameRateCounter _frameRateCounter;
        #endregion

        #region Properties
        public static DebugManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DebugManager();
                }

                return _instance;
            }
        }

        #endregion

        #region Constructors
        private DebugManager()
        {
            _spriteBatch = new SpriteBatch(BeamMachineGame.Instance.GraphicsDevice);
            _basicPrim = new BasicPrimitives(BeamMachineGame.Instance.GraphicsDevice);
            _frameRateCounter = new FrameRateCounter(BeamMachineGame.Instance);
            // Adding the counter to Components is what makes the game call its Update and Draw
            // every frame; this class never calls them itself.
            BeamMachineGame.Instance.Components.Add(_frameRateCounter);
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Loads the content.
        /// </summary>
        public void LoadContent()
        {
            // The font is read from WeltaLia.Fonts when this runs, so the fonts must already be
            // loaded. The counter's Draw stays silent until this call gives it the SpriteBatch.
            _font = WeltaLia.Fonts.MainMenuFont;
            _frameRateCounter.SetSpriteBatchAndSpriteFont(_spriteBatch, _font);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [debug board].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [debug board]; otherwise, <c>false</c>.
        /// </value>
        public bool DebugBoard
        {
            get { return _debugBoard; }
            set { _debugBoard = value; }
        }

        /// <summary>
        /// Draws the debug info.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public void DrawBoardDebugInfo(GameTime gameTime)
        {
            // Boards is GameManager's lazily created list, so before a game is set up the loop
            // body simply doesn't run.
            List<BoardComponent> boards = GameManager.Instance.Boards;

            // One Begin/End pair wraps the work for all boards. The helper only issues DrawString
            // calls and relies on the batch already being begun here.
            _spriteBatch.Begin();
            for (int i = 0; i < boards.Count; ++i)
            {
                _DrawLightInfo(boards[i]);
            }
            _spriteBatch.End();
        }

        private void _DrawAIInfo(BoardComponent board)
        {
            if (board.Controller is AIController)
            {
                AIController ai = board.Controller as AIController;
                for (int i = 0; i < ai.TargetTiles.Count; i++)
                {
                    Vector2 pos = ai.TargetTiles[i].GetWorldPosition(board.Grid);
                    ToPixelSpace(ref pos);
                }
                for (int i = 0; i < ai.RemovedTargetTiles.Count; i++)
                {
                    Vector2 pos = ai.RemovedTargetTiles[i].GetWorldPosition(board.Grid);
                    ToPixelSpace(ref pos);
                }
            }
        }

        private void _DrawLightInfo(BoardComponent board)
        {
            List<BaseLight> lights = new List<BaseLight>();
            // Find fills the list it is given with every light the current scene's light manager
            // holds. A new list each call keeps the results from piling up across frames.
            BeamMachineGame.Instance.SceneInterfaceController.CurrentInterface.LightManager.Find(lights, ObjectFilter.All);

            for (int i = 0; i < lights.Count; i++)
            {
                // Only point lights are labelled; every other light type is skipped.
                if (lights[i] is PointLight)
                {
                    PointLight pl = (PointLight)lights[i];
                    Vector2 pos = new Vector2(pl.Position.X, pl.Position.Y);
                    // Mirrors the light's X and Y about 6.4 and 3.6, then scales by 100 to get a
                    // screen position; Z is ignored. For example, a light at (1.4, 0.6) becomes
                    // (5.0, 3.0) and then pixel (500, 300).
                    pos.X = 6.4f - pos.X;
                    pos.Y = 3.6f - pos.Y;
                    pos *= 100;
                    // The black letter is drawn first and the white one 3 pixels right and down,
                    // so the white letter sits on top with a dark edge showing.
                    _spriteBatch.DrawString(_font, "L", pos, Color.Black);
                    _spriteBatch.DrawString(_font, "L", pos + Vector2.One * 3, Color.White);
                }
            }
        }

        private void _DrawBoardTileText(List<BoardComponent> boards)
        {
            _spriteBatch.Begin();
            for (int j = 0; j < boards.Count; ++j)
            {
                Grid grid = boards[j].Grid;
                for (int i = 0; i < grid.GridTiles.Length; i++)
                {
                    if (grid.GridTiles[i].Object != null)
                    {
                        Vector2 pos = grid.GridTiles[i].GetWorldPosition(grid);
                        string ballType = (grid.GridTiles[i].Object as BallComponent).ToString();
                        _spriteBatch.DrawString(_font, ballType.Substring(0, 1), pos, Color.White);
                    }
                }
            }
            _spriteBatch.End();
        }

        private void _DrawNumBallsInConnectionGroup(List<BoardComponent> boards)
        {
            for (int k = 0; k < boards.Count; ++k)
            {
                Grid grid = boards[k].Grid;
                for (int i = 0; i < boards[k].ConnectionGroups.Count; ++i)
                {
                    string text = "" + boards[k].ConnectionGroups[i].NumBalls;
                    Vector2 pos = boards[k].ConnectionGroups[i].Connections[0].Tiles[0].GetWorldPosition(grid);
                    _spriteBatch.DrawString(_font, text, pos, Color.White);
                }
            }
        }

        private void _DrawBoardConnectionLines(List<BoardComponent> boards)
        {
            _spriteBatch.Begin();
            for (int k = 0; k < boards.Count; ++k)
            {
                for (int j = 0; j < boards[k].ConnectionGroups.Count; ++j)
                {
                    for (int i = 0; i < boards[k].ConnectionGroups[j].Connections.Count; ++i)
                    {
                        Connection conn = boards[k].ConnectionGroups[j].Connections[i];
                        Vector2 pos1 = conn.Tiles[0].GetWorldPosition(boards[k].Grid);
                        Vector2 pos2 = conn.Tiles[1].GetWorldPosition(boards[k].Grid);
                        ToPixelSpace(ref pos1);
                        ToPixelSpace(ref pos2);
                        _basicPrim.CreateLine(pos1, pos2);
                        _basicPrim.RenderLinePrimitive(_spriteBatch);
                    }
                }
            }
            _spriteBatch.End();
        }

        public void ToPixelSpace(ref Vector2 vec)
        {
        }
        
        /// <summary>
        /// Entry point for the overlay; nothing is drawn unless DebugBoard is true.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (DebugBoard)
            {
                DrawBoardDebugInfo(gameTime);
            }
        }
        
        #endregion
    }
}
