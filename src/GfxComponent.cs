using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    public static class GfxComponent
    {
        /// <summary>
        /// A depth stencil of the render target's size and multisampling, for drawing into it.
        /// </summary>
        public static DepthStencilBuffer CreateDepthStencil(RenderTarget2D renderTarget, DepthFormat format)
        {
            return new DepthStencilBuffer(renderTarget.GraphicsDevice, renderTarget.Width, renderTarget.Height,
                format, renderTarget.MultiSampleType, renderTarget.MultiSampleQuality);
        }
    }
}
