/*
 * Represents a segment between two vertices and tests it for crossings. FindIntersection solves
 * the two parametric line equations and returns the crossing point only when it lies within both
 * segments. IntersectsWithRay turns a ray into a long finite probe segment, reuses
 * FindIntersection on it, and returns the distance from the ray origin to the hit.
 */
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

        public float? IntersectsWithRay(Vector2 origin, Vector2 direction)
        {
            // The probe length is twice the larger X distance from the origin to either endpoint.
            // For example, with the origin at x=0 and endpoints at x=3 and x=5, the length is 10.
            float probeLength = MathHelper.Max(A.Position.X - origin.X, B.Position.X - origin.X) * 2f;
            LineSegment segment = new LineSegment(new Vertex(origin, 0), new Vertex(origin + direction * probeLength, 0));
            Vector2? intersection = FindIntersection(this, segment);
            return intersection.HasValue ? Vector2.Distance(origin, intersection.Value) : null;
        }

        public static Vector2? FindIntersection(LineSegment a, LineSegment b)
        {
            float x1 = a.A.Position.X;
            float y1 = a.A.Position.Y;
            float x2 = a.B.Position.X;
            float y2 = a.B.Position.Y;
            float x3 = b.A.Position.X;
            float y3 = b.A.Position.Y;
            float x4 = b.B.Position.X;
            float y4 = b.B.Position.Y;
            // A zero denominator means the lines are parallel or collinear. The divisions then
            // give infinity or NaN, neither of which survives the clamp comparison, so null is
            // returned.
            float denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            float ua = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / denominator;
            float ub = ((x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3)) / denominator;
            // ua and ub are positions along a and b; a value outside [0,1] puts the crossing
            // beyond an endpoint.
            if (MathHelper.Clamp(ua, 0f, 1f) != ua || MathHelper.Clamp(ub, 0f, 1f) != ub)
            {
                return null;
            }

            // For example, a from (0,0) to (4,0) with ua=0.25 gives (1,0).
            return a.A.Position + (a.B.Position - a.A.Position) * ua;
        }
    }
}
