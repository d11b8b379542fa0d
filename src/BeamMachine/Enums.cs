#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace BeamMachine
{
    /// <summary>
    /// The BallTypes that can be set in the maps json
    /// </summary>
    public enum BallType
    {
        Blue,
        Red,
        Green,
        Purple,
        Gold,
        /// <summary>
        /// Gray is pinned at 99 so it stays apart from the colours above, and adding a new colour
        /// does not shift its value.
        /// </summary>
        Gray=99
    }

    /// <summary>
    /// Direction to orient towards
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Values are numbered from zero in this order, so reordering would change what any stored
        /// or numeric direction means.
        /// </summary>
        Down,
        Left,
        Right,
        Up

    }
}
