namespace Triangulator
{
    /// <summary>
    /// WindingOrder
    /// </summary>
    /// <remarks>
    /// A graphical term. AKA the winding direction of a surface.
    /// </remarks>
    public enum WindingOrder
    {
        Clockwise,
        CounterClockwise
    }
}
