/*
 * Sprite descriptions built on ScreenObjectInfo. The plain form adds a sprite name, a UV position
 * and size and two flags, and the animated form adds sprite-sheet frame layout and timing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WeltaLia
{
    public class SpriteInfo : ScreenObjectInfo
    {
        public string SpriteName;
        public Vector2 UVPosition;
        public Vector2 UVSize;
        public bool IsMaterial = false;
        public bool UseBaseInterfaceDictionary;

    }
    // even if a sprite is marked as animated, you have to call the animator for it to do animate type things.
    public class AnimatedSpriteInfo:SpriteInfo
    {
        public float TimePerFrame;
        public int CurrentFrame;
        public int FinalFrame;
        public bool Cycle;
        public int FramesWide;
        public int FramesTall;
        public float TimeOnCurrentFrame;
        public bool IsPaused = false;
        public int FrameCount;
        public int StartFrame;
        public bool RandomStartFrame;
        public bool IsInitialized=false;
        /// <summary>
        /// Maps a frame number onto a grid that is FramesWide cells across and stores the column
        /// and row in UVPosition; frame 7 with FramesWide 3 gives column 1, row 2. FramesWide must
        /// be non-zero.
        /// </summary>
        public void SetFrame(int frame)
        {
            CurrentFrame = frame;
            int column = CurrentFrame % FramesWide;
            int row = CurrentFrame / FramesWide;
            UVPosition = new Vector2(column, row);
        }
    }

}
