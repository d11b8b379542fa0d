using Microsoft.Xna.Framework;

namespace Triangulator
{
    internal struct LineSegment
    {
        public Vertex A;

        public Vertex B;

        public LineSegment(Vertex a, Vertex b)
        {
            A = a;
            B = b;
        }

        /// <summary>
        /// Casts a finite probe segment from the origin along the direction and returns the
        /// distance to where it crosses this segment, or null when it misses.
        /// </summary>
        public float? IntersectsWithRay(Vector2 origin, Vector2 direction)
        {
            // Probe length is twice the larger X gap from origin to either endpoint, so a mostly
            // vertical direction may give a probe too short to reach.
            float num = MathHelper.Max(A.Position.X - origin.X, B.Position.X - origin.X) * 2f;
            LineSegment segment = new LineSegment(new Vertex(origin, 0), new Vertex(origin + direction * num, 0));
            Vector2? vector = FindIntersection(this, segment);
            return vector.HasValue ? new float?(Vector2.Distance(origin, vector.Value)) : default(float?);
        }

        public static Vector2? FindIntersection(LineSegment a, LineSegment b)
        {
            float x = a.A.Position.X;
            float y = a.A.Position.Y;
            float x2 = a.B.Position.X;
            float y2 = a.B.Position.Y;
            float x3 = b.A.Position.X;
            float y3 = b.A.Position.Y;
            float x4 = b.B.Position.X;
            float y4 = b.B.Position.Y;
            // Cross-product denominator; zero when the segments are parallel, and the divisions
            // then yield infinity or NaN, which fail the clamp test.
            float num = (y4 - y3) * (x2 - x) - (x4 - x3) * (y2 - y);
            float value = ((x4 - x3) * (y - y3) - (y4 - y3) * (x - x3)) / num;
            float value2 = ((x2 - x) * (y - y3) - (y2 - y) * (x - x3)) / num;
            // Both parameters must lie in 0..1, so only crossings inside both segments count,
            // endpoints included.
            if (MathHelper.Clamp(value, 0f, 1f) != value || MathHelper.Clamp(value2, 0f, 1f) != value2)
            {
                return default(Vector2?);
            }

            return a.A.Position + (a.B.Position - a.A.Position) * value;
        }
    }
}
