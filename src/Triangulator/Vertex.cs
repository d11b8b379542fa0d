/*
 * Pairs a 2D position with an integer index as an immutable value; two vertices are equal only
 * when both the position and the index match.
 */
using System;
using Microsoft.Xna.Framework;

namespace Triangulator
{
    internal struct Vertex
    {
        public readonly Vector2 Position;

        public readonly int Index;

        public Vertex(Vector2 position, int index)
        {
            Position = position;
            Index = index;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof (Vertex))
                return false;

            return Equals((Vertex) obj);
        }

        public bool Equals(Vertex obj)
        {
            return obj.Position.Equals(Position) && obj.Index == Index;
        }

        public override int GetHashCode()
        {
            // Combines both fields that Equals compares, so equal vertices always get equal
            // hashes.
            return Position.GetHashCode()*397 ^ Index;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Position, Index);
        }
    }
}
