/*
 * Holds one polygon particle and advances it by one step per Update call: alpha fades in
 * proportion to remaining life, scale grows or shrinks, the position moves along a velocity turned
 * about Z, and the rotation angles spin. set_obj must run first to set the lifetime, and Update
 * returns false once the particle should be dropped. SizeInBytes and VertexElements describe a
 * vertex layout for the graphics device.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    public struct jiki_arm_01_pori_effect_01_obj
    {
        #region 初期化
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;
        public Vector3 move_roll;
        public Vector3 speed;
        private Vector3 RollV;
        public Vector3 jiki_roll;
        private float LifeTime;
        private float LifeTime_def;
        private float scall_vect;
        private float alfa_def;
        /// <summary>
        /// Angles in R, JR and RS arrive in degrees and are stored as radians, except move_roll,
        /// which stays in degrees because Update converts it. R.W goes into Rotation unchanged, and
        /// C.W is kept as the starting alpha.
        /// </summary>
        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 JR,Vector3 RS, Vector4 C)
        {
            Position = P;
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            jiki_roll = new Vector3(MathHelper.ToRadians(JR.X), MathHelper.ToRadians(JR.Y), MathHelper.ToRadians(JR.Z));
            Rotation = R.W;
            move_roll = new Vector3(R.X, R.Y, R.Z);
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            speed = V;
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
        }
        #endregion
        public bool Update()
        {
            // The rate uses life before this call's decrement: with LT 30 and alpha 0.8, alpha is
            // 0.8 on the first call and 0.4 when 15 remain. An LT of 0 gives 0/0, so alpha becomes
            // NaN.
            float rate = LifeTime / LifeTime_def;
            color.W = alfa_def * rate;


            Scale += scall_vect;
            // A scale at or below zero ends the particle before it moves.
            if (Scale <= 0f) { return false; }

            Position +=
                Vector3.Transform(speed, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);
            // With LT 30, Update returns true 29 times and false on the 30th call.
            LifeTime -= 1f;
            return LifeTime > 0f;
        }

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(jiki_arm_01_pori_effect_01_obj)); } }
        /// <summary>
        /// The Vector2 takes 8 bytes, so Color starts at 8; the packed color takes 4 bytes, so the
        /// Vector3 starts at 12, giving 24 bytes per vertex.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement( 0,  0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0)
                , new VertexElement( 0,  8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
                , new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
            };
    }
}
