/*
 * Holds one particle's state and steps it frame by frame. set_obj seeds position, rotation, spin,
 * velocity, scale change, lifetime and colour. Each Update call then fades alpha with the
 * remaining life, changes scale and moves the particle, returning false when it should be dropped.
 * The static members describe a vertex layout for drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace jalvaNex
{
    public struct PORI_obj
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;

        public Vector3 move_roll;
        public Vector3 speed;
        Vector3 RollV;
        float LifeTime;
        float LifeTime_def;

        float scall_vect;
        float alfa_def;


        public void set_obj(Vector3 P, float LT, float SC, float SCV,
            Vector3 V, Vector4 R,Vector3 RS, Vector4 C)
        {
            Position = P;
            // Degree inputs become radians here, while move_roll keeps the raw degrees and Update
            // converts move_roll.Z itself.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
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

        public bool Update()
        {
            // Alpha is set before the lifetime decrement, so with LT 10 and alpha 1 the first call
            // keeps full alpha, and the tenth call runs at 0.1 and then returns false.
            float t = LifeTime / LifeTime_def;
            color.W = alfa_def * t;
            Scale += scall_vect;
            // A shrinking particle is dropped here, before it moves on that call.
            if (Scale <= 0)
                return false;
            
            Vector3 V = speed;
            V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));

            Position += V;
            LifeTime -= 1;
            if (LifeTime <= 0)
                return false;
            else
                return true;
        }

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(PORI_obj)); } }
        /// <summary>
        /// Offsets follow element sizes: an 8-byte Vector2 at 0, a 4-byte packed Color at 8, then a
        /// Vector3 at 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
         {
             // Vertex.position
	        new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
             new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
             new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
         };

    }
}
