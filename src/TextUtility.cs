/*
 * Defines two flag enums for text formatting: options for appending numbers, and an alignment
 * built from horizontal and vertical bits.
 */
using System;
using Microsoft.Xna.Framework;

namespace jalvaNex
{
    [Flags]
    public enum AppendNumberOptions
    {
        None = 0,
        PositiveSign = 1,
        NumberGroup = 2,
    }
    [Flags]
    public enum Alignment
    {
        None = 0,

        Left = 1 << 0,
        Right = 1 << 1,
        HorizontalCenter = 1 << 2,

        Top = 1 << 3,
        Bottom = 1 << 4,
        VerticalCenter = 1 << 5,

        /// <summary>
        /// Combined values OR one vertical bit with one horizontal bit, so TopLeft is 8 | 1 = 9.
        /// </summary>
        TopLeft = Top | Left,
        TopRight = Top | Right,
        TopCenter = Top | HorizontalCenter,

        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
        BottomCenter = Bottom | HorizontalCenter,

        CenterLeft = VerticalCenter| Left,
        CenterRight = VerticalCenter | Right,
        Center = VerticalCenter | HorizontalCenter
    }
}
