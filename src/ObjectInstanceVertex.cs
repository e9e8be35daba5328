/*
 * Holds the per-instance data for hardware instancing. Position with Scale, and RotateAxis with
 * Rotation, each pack into one Vector4. VertexElements reads them from vertex stream 1 as texture
 * coordinates 1 and 2.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{

    // オブジェクト情報定義
    public struct ObjectInstanceVertex
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
      


        public static int SizeInBytes
        {
            // Marshal.SizeOf gives the unmanaged size of the eight floats, 32 bytes, which matches
            // the offsets 0 and 16 in VertexElements.
            get { return Marshal.SizeOf(typeof(ObjectInstanceVertex)); }
        }


        // Vertex element description needed for hardware instancing.
        public static VertexElement[] VertexElements =
        {
            new VertexElement(1, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(1, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
        };

    }

}
