/*
 * Holds one stroke particle as a struct. set_obj fills its position, velocity, rotation, scale,
 * lifetime and color, converting the angle inputs from degrees to radians. Update advances it one
 * tick and reports whether it stays alive. The static SizeInBytes and VertexElements members
 * supply the size and vertex layout used for instanced drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace jalvaNex
{
    public struct stroke_obj
    {
        public Vector3 Position;
        public float Scale;

        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;

        public float LifeTime;
        public float LifeTime_def;

        public float scall_vect;
        public float alfa_def;
        public float uv_pos;

        public Vector2 Scale_wh;

        public void set_obj(Vector3 P, float LT, float SC,Vector2 SCWH, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C, float UV)
        {
            Position = P;
            Velocity = V;

            // Rotation is taken from the initial Z angle and Update never changes it. The velocity
            // is therefore always turned by the spawn angle while RotateAxis keeps spinning by
            // RollV.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            Rotation = RotateAxis.Z;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            Scale_wh = SCWH;

            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
            uv_pos = UV;
        }

        // Update the position and LifeTime
        public bool Update(float k,EYE_STATE eye)
        {
            // Alpha fades linearly with remaining life. With LifeTime_def 60 and 30 ticks left,
            // color.W is half of alfa_def.
            float x = LifeTime / LifeTime_def;
            // Update alpha according to current LifeTime
            color.W = alfa_def*x;
            Scale += scall_vect;
            // A scale that shrinks to zero or below ends the particle before it moves or loses
            // life.
            if (Scale <= 0)
                return false;
            // Update position according to current velocity

            Vector3 move_r = Velocity;
            move_r = Vector3.Transform(move_r, Matrix.CreateRotationZ(Rotation));
            Position += move_r;

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

            // Update LT
            LifeTime--;

            // eye.get_sand_box gives the play-area bounds at margin k: index 0 is the upper X
            // bound, 1 the lower X, 2 the upper Y and 3 the lower Y. Leaving any side ends the
            // particle even with life left.
            if (Position.X > eye.get_sand_box(0, k))
                return false;
            if (Position.X < eye.get_sand_box(1, k))
                return false;
            if (Position.Y > eye.get_sand_box(2, k))
                return false;
            if (Position.Y < eye.get_sand_box(3, k))
                return false;
            // if LifeTime left is 0 or negative return false;
            return LifeTime > 0;
        }

        // Size of this structure in bytes (required for instancing)
        public static int SizeInBytes
        {
            // Computed from the struct's marshaled size, so the value follows any change to its
            // fields.
            get { return Marshal.SizeOf(typeof(stroke_obj)); }
        }

        // Vertex declaration (required for instancing)
        public static VertexElement[] VertexElements =
        {
			new VertexElement(0,  0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position,     0),
			new VertexElement(0,  8, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color,        0),
			new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
    }
}
