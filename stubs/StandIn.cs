// Stand-in state shared by the XNA 3.1 and DirectInput stand-ins: the key script's current frame
// and the text drawn during a frame. Not part of any real API.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    internal static class StandIn
    {
        /// <summary>Tokens held in the key script's current line (XNA Keys names and ButtonN).</summary>
        public static readonly HashSet<string> Held = new HashSet<string>();

        /// <summary>Strings drawn by SpriteBatch.DrawString during the current frame.</summary>
        public static readonly List<string> FrameText = new List<string>();
    }
}
