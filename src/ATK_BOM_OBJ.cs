/*
 * Holds one short-lived attack particle: set_obj fills it once, then Update is called each frame
 * to move, spin, fade and resize it until it returns false. Angles given in degrees are turned
 * into radians at setup. The starting angles are kept in move_roll, so the direction of travel
 * stays fixed while RotateAxis keeps spinning. Update also writes the current Scale into the X of
 * hit_size, so the hit radius follows the drawn size.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex {
    public struct ATK_BOM_OBJ
    {
        public Vector3 Position;
        public float Scale;

        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;
        public Vector3 move_roll;

        public float LifeTime;
        private float LifeTime_def;
        private float scall_vect;
        private float alfa_def;
        private Vector4 hit_size;//放射状の値 xで半径
        private float damage;
        public int shake_flg;

        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C, int shf)
        {
            Position = P;
            Velocity = V;
            // X, Y and Z of R are degrees, but R.W is stored as Rotation without conversion.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = RotateAxis;
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
            shake_flg = shf;
        }

        public void set_damage(float h)
        {
            damage = h;
        }

        public float get_damage()
        {
            return damage;
        }

        public bool Update(float k, EYE_STATE eye)
        {
            Vector3 s = Velocity;

            // Velocity is turned by the fixed starting Z angle, not the spinning one; a start of
            // 90 degrees turns (1,0,0) into about (0,1,0).
            s = Vector3.Transform(s, Matrix.CreateRotationZ(move_roll.Z));

            Position.X += s.X;
            Position.Y += s.Y;
            Position.Z += s.Z;

            RotateAxis.X = FastMath.NormalizeRotation( RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

            LifeTime--;
            // Alpha falls linearly with the life left: with alfa_def 1 and LifeTime_def 60, after
            // 30 updates it is 0.5.
            color.W = alfa_def * LifeTime / LifeTime_def;

            Scale += scall_vect;
            if (Scale < 0) { return false; }

            // Replaces any X given earlier through set_hit_size.
            hit_size.X = Scale;

            // Indices 0 and 1 bound X from above and below, and 2 and 3 do the same for Y; leaving
            // that box ends the particle.
            if (Position.X > eye.get_sand_box(0,k)) { return false; }
            if (Position.X < eye.get_sand_box(1,k)) { return false; }
            if (Position.Y > eye.get_sand_box(2,k)) { return false; }
            if (Position.Y < eye.get_sand_box(3,k)) { return false; }

            return (LifeTime > 0);

        }

        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }
        public Vector4 get_hit_size()
        {
            return hit_size;
        }

        public float get_hit_range()
        {
            // Squared radius: a radius of 3 gives 9.
            return hit_size.X * hit_size.X;
        }
        

        public static Int32 SizeInBytes { get { return Marshal.SizeOf(typeof(ATK_BOM_OBJ)); } }

        /// <summary>
        /// Each vertex has its position at byte 0, its colour at byte 8 and its texture coordinates
        /// at byte 12.
        /// </summary>
        public static VertexElement[] VertexElements = {
	new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
	new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
	new VertexElement(0, 12, VertexElementFormat.Vector3,  VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
};

    }
}
