/*
 * Advances frame-based sprite sheet animations for one screen. For every AnimatedSpriteInfo in the
 * screen's dynamic sprites, it first initializes the UV cell size and start frame if needed, then
 * adds elapsed seconds and moves to the next frame when TimePerFrame is reached. The frame number
 * is turned into a grid cell stored in UVPosition. Nothing advances while a loading screen is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using BeamMachine;

namespace WeltaLia
{
    /// <summary>
    /// This class is used to handle all animations that are 2D: SpriteAnimations,
    /// UVAnimations, etc.
    /// </summary>
    public class L2DAnimationController
    {
        public static void UpdateAnimations(Screen screen, GameTime gameTime)
        {
            //Loop through all animations
            foreach (KeyValuePair<string, SpriteInfo> pair in screen.DynamicSpriteInfoDictionary.ToArray())
            {
                // The loop exits completely, not just for this entry, so no animations advance
                // while a loading screen exists.
                if (BeamMachineGame.Instance.SceneInterfaceController.LoadingScreen != null)
                {
                    break;
                }

                //Find the ones that are SpriteAnimations and update their
                //UV coordinates
                if (pair.Value is AnimatedSpriteInfo)
                {
                    float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                    // Elapsed milliseconds become seconds to match TimePerFrame.
                    elapsedTime /= 1000;
                    AnimatedSpriteInfo animSpriteInfo = (AnimatedSpriteInfo)pair.Value;

                    if (!animSpriteInfo.IsInitialized)
                    {
                        // The cell size is a fraction of the texture. A sheet 2 wide and 3 tall
                        // gives (0.5, 0.333...).
                        float xSize = (1 / (float)animSpriteInfo.FramesWide);
                        float ySize = (1 / (float)animSpriteInfo.FramesTall);

                        animSpriteInfo.UVSize = new Vector2(xSize, ySize);
                        animSpriteInfo.FrameCount = animSpriteInfo.FinalFrame - animSpriteInfo.StartFrame + 1;

                        if (animSpriteInfo.RandomStartFrame)
                        {
                            Random randFrame = new Random();
                            // Random.Next excludes its upper bound, so a random start falls from
                            // StartFrame up to FinalFrame - 1.
                            animSpriteInfo.CurrentFrame = randFrame.Next(animSpriteInfo.StartFrame, animSpriteInfo.FinalFrame);
                        }
                        else
                        {
                            animSpriteInfo.CurrentFrame = animSpriteInfo.StartFrame;
                        }
                        animSpriteInfo.IsInitialized = true;
                    }

                    if (!animSpriteInfo.IsPaused)
                    {
                        animSpriteInfo.TimeOnCurrentFrame += elapsedTime;

                        if (animSpriteInfo.TimeOnCurrentFrame >= animSpriteInfo.TimePerFrame)
                        {
                            // The timer is reset to zero rather than reduced by TimePerFrame, so
                            // time beyond the threshold is dropped and at most one frame advances
                            // per call.
                            animSpriteInfo.TimeOnCurrentFrame = 0;
                            animSpriteInfo.CurrentFrame++;

                            //Reset the frame if it's at the end and cycle is on otherwise
                            //stop since it's not cycling
                            if (animSpriteInfo.CurrentFrame > animSpriteInfo.FinalFrame)
                            {
                                if (animSpriteInfo.Cycle)
                                {
                                    animSpriteInfo.CurrentFrame = animSpriteInfo.StartFrame;
                                }
                                else
                                {
                                    // A non-cycling animation steps back to FinalFrame and pauses
                                    // there, and the IsPaused check stops later updates.
                                    animSpriteInfo.CurrentFrame--;
                                    animSpriteInfo.IsPaused = true;
                                }
                            }

                            // The frame index is read row by row. With FramesWide 2, frame 5 gives
                            // cell (1, 2), the second column of the third row; UVPosition holds
                            // cell indices, not texture fractions.
                            int xPosition = animSpriteInfo.CurrentFrame % animSpriteInfo.FramesWide;
                            int yPosition = animSpriteInfo.CurrentFrame / animSpriteInfo.FramesWide;

                            animSpriteInfo.UVPosition = new Vector2(xPosition, yPosition);
                        }
                    }
                }
            }
        }
    }
}
