using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    public static class FastMath
    {
        /// <summary>
        /// The specified value is normalized to [0.0f, 2*PI].
        /// </summary>
        /// <param name="value">The value to normalize.</param>
        public static float NormalizeRotation(float value)
        {
            // Adds or subtracts whole turns until the value is in range, so the cost grows with
            // how far out the input is. A value equal to 2π is returned as is.
            while (value < 0.0f)
                value += (float)(2.0f * Math.PI);
            while (value > (float)(2.0f * Math.PI))
                value -= (float)(2.0f * Math.PI);
            return value;
        }

    }

}
