/*
 * Holds one enemy shot as a value type. set_obj seeds its motion, spin, scale, lifetime and color,
 * and Update then advances it once per call and reports whether it should stay alive. Movement
 * follows Velocity turned about Z by move_roll.Z degrees, and spin accumulates in RotateAxis.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using InstancePipeline;

namespace jalvaNex
{
    public struct st2_enemy_02_shot_01_obj
    {
        public Vector3 Position;
        public float Scale;

        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;

        public Vector3 move_roll; //actionTurn

        public float LifeTime;
        public float LifeTime_def;
        public float scall_def;
        private float alfa_def;

        private Vector4 hit_size;
        public float HP;
        private float damage;

        public float action_timer;


        /// <summary>
        /// Angles in R and RS arrive in degrees. R.X–Z are converted to radians for RotateAxis but
        /// kept unconverted in move_roll, which Update reads as degrees. R.W goes to Rotation as
        /// given. The *_def fields keep the starting scale, lifetime and alpha.
        /// </summary>
        public void set_obj(Vector3 P, float LT, float SC,float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            Velocity = V;
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));

            move_roll.X = R.X;
            move_roll.Y = R.Y;
            move_roll.Z = R.Z;

            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            scall_def = SC;


            LifeTime = LT;
            LifeTime_def = LifeTime;

            color = C;
            alfa_def = C.W;


            action_timer = 0;
        }

        

        public void set_HP(float h)
        {
            HP = h;
        }
        public void add_HP(float h)
        {
            HP += h;
        }
        public float get_HP()
        {
            return HP;
        }

        public void set_damage(float h)
        {
            damage = h;
        }
        public float get_damage()
        {
            return damage;
        }

        /// <summary>
        /// Returns false when HP is negative or Position lies outside the view box that eye gives
        /// for k, and true otherwise. Example: move_roll.Z = 90 turns Velocity (1,0,0) into roughly
        /// (0,1,0).
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;

            //continuation + move + spin + LifeCut
            Vector3 vec = Velocity;
            vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));
            Position.X += vec.X;
            Position.Y += vec.Y;
            Position.Z += vec.Z;


            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            // Z is rebuilt from move_roll.Z on each call rather than accumulated from RollV.Z, so
            // it always matches the heading used for movement above.
            RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));

            // An expired lifetime is turned into negative HP, so both end conditions share the HP
            // < 0 exit.
            if (LifeTime <= 0) HP = -1;
            if (HP < 0) return false; //強制終了


            //視認範囲判定
            if (Position.X > eye.get_sand_box(0, k)) return false;
            if (Position.X < eye.get_sand_box(1, k)) return false;
            if (Position.Y > eye.get_sand_box(2, k)) return false;
            if (Position.Y < eye.get_sand_box(3, k)) return false;

            return true;
        }

        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }
        public Vector4 get_hit_size()
        {
            return hit_size;
        }
        /// <summary>
        /// Square of hit_size.X, for comparing against a squared distance without taking a root.
        /// </summary>
        public float get_hit_range()
        {
            return hit_size.X * hit_size.X;
        }

        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(st2_enemy_02_shot_01_obj));
            }
        }

        /// <summary>
        /// Three elements in stream 0 at byte offsets 0, 8 and 12: a Vector2 position (8 bytes), a
        /// packed Color (4 bytes), then a Vector3 texture coordinate.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    

   
}
