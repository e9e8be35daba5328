/*
 * Holds one light-effect particle. set_obj fills it from spawn values given in degrees. Each
 * Update call then moves it along a fixed rotated direction, spins and rescales it, fades its
 * alpha, and returns false once it has run out of life, shrunk to zero, or left the X or Y bounds
 * from EYE_STATE.get_sand_box. SizeInBytes and VertexElements describe a vertex layout for the
 * graphics device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Security.Cryptography;

namespace jalvaNex
{
    public struct Light_effect_01_obj
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;
        public float scale_vect;

        public Vector3 move_roll;


        public float LifeTime;
        public float LifeTime_def;
        public float alfa_def;

        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;

            Velocity = V;
            // R.X, R.Y and R.Z arrive in degrees and are stored as radians, while R.W is copied
            // into Rotation unconverted.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X),
                                        MathHelper.ToRadians(R.Y),
                                        MathHelper.ToRadians(R.Z));

            // move_roll keeps the spawn angles as a fixed travel direction, while RotateAxis keeps
            // spinning in Update.
            move_roll = RotateAxis;

            Rotation = R.W;
            // RS is a per-update spin in degrees; for example, RS.Z = 6 adds about 0.105 radians
            // on each call.
            RollV = new Vector3(MathHelper.ToRadians(RS.X),
                                        MathHelper.ToRadians(RS.Y),
                                        MathHelper.ToRadians(RS.Z));


            Scale = SC;
            scale_vect = SCV;

            LifeTime = LT;
            LifeTime_def=LifeTime;

            color = C;
            alfa_def = C.W;
        }

        public bool Update(float k, EYE_STATE eye)
        {

            // Alpha falls linearly with remaining life: alfa_def 0.8, LifeTime_def 60 and LifeTime
            // 30 give 0.4.
            color.W = alfa_def * LifeTime / LifeTime_def;

            Vector3 RollMove = Velocity;
            // Velocity is rotated about X, then Y, then Z by the spawn angles, and this order
            // matters because the rotations do not commute.
            RollMove = Vector3.Transform(RollMove, Matrix.CreateRotationX(move_roll.X));
            RollMove = Vector3.Transform(RollMove, Matrix.CreateRotationY(move_roll.Y));
            RollMove = Vector3.Transform(RollMove, Matrix.CreateRotationZ(move_roll.Z));

            Position.X += RollMove.X;
            Position.Y += RollMove.Y;
            Position.Z += RollMove.Z;


            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);


            // A negative scale_vect shrinks the particle and ends it once Scale reaches zero.
            Scale += scale_vect;
            if (Scale <= 0)
                return false;

            LifeTime--;
            // Indices 0 and 1 of get_sand_box bound X from above and below, and 2 and 3 do the
            // same for Y; Z is not checked.
            if (Position.X > eye.get_sand_box(0,k))
                return false;
            if (Position.X < eye.get_sand_box(1, k))
                return false;


            if (Position.Y > eye.get_sand_box(2, k))
                return false;

            if (Position.Y < eye.get_sand_box(3, k))
                return false;

            return LifeTime > 0;
        }
        public static int SizeInBytes
        {
            get
            {
                return System.Runtime.InteropServices.Marshal.SizeOf(typeof(Light_effect_01_obj));
            }
        }
        /// <summary>
        /// The layout is a two-float position at offset 0, a packed color at offset 8 and a
        /// three-float texture coordinate at offset 12, all in stream 0.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0,VertexElementFormat.Vector2,VertexElementMethod.Default,VertexElementUsage.Position,0),
            new VertexElement(0, 
                              sizeof(float)*2, 
                              VertexElementFormat.Color, 
                              VertexElementMethod.Default, 
                              VertexElementUsage.Color, 
                              0),
            new VertexElement(0, sizeof(float )*2+sizeof(uint) 
                                ,VertexElementFormat.Vector3,
                                VertexElementMethod.Default,
                                VertexElementUsage.TextureCoordinate,
                                0)
        };

    }


}
