using System;

namespace RenriBex
{
    /// <summary>
    /// Which corners of a rectangle DrawingCommon rounds; the others stay square.
    /// </summary>
    [Flags]
    public enum Corners
    {
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }
}
