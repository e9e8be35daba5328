/*
 * Holds the per-frame state of one boss projectile: placement, rotation, colour, lifetime, HP,
 * damage and hit size. set_obj fills the motion and appearance fields, and the HP, damage and
 * hit-size setters fill the rest. Each frame, Update counts lifetime down and reports whether the
 * object should stay, using bounds taken from the EYE_STATE. A static vertex layout and size
 * describe the struct to the graphics side.
 */
using Microsoft.Xna.Framework;               // import Vector3, Vector4, MathHelper
using Microsoft.Xna.Framework.Graphics;      // ← VertexElement用の修正
using System.Runtime.InteropServices;   // ← Marshal用の修正

namespace jalvaNex
{

    public struct boss_01_shot_03_obj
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
        public float LifeTime_def;
        public float scall_vect;
        private float alfa_def;
        private Vector4 hit_size;
        public float HP;
        private float damage;


        /// <summary>
        /// R's X, Y and Z are converted from degrees to radians, while R.W goes to Rotation
        /// unchanged. LifeTime_def and alfa_def keep the starting lifetime and alpha.
        /// </summary>
        public void set_obj(Vector3 P,
                            float LT,
                            float SC,
                            float SCV,
                            Vector3 V,
                            Vector4 R,  // 角度
                            Vector3 RS, // 回転方向
                            Vector4 C)  // 色
        {
            Position = P;
            Velocity = V;
            // For example, R.X of 90 becomes about 1.571 radians; move_roll starts as a copy of
            // this axis.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = RotateAxis;
            Rotation = R.W;
            RollV = RS;
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;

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
        // damage
        public void set_damage(float h)
        {
            damage = h;
        }
        public float get_damage()
        {
            return damage;
        }


        /// <summary>
        /// Returns false when the object should be removed. k is passed through to every bounds
        /// lookup.
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            // 寿命チェック
            LifeTime--;

            // Expiry is turned into a negative HP so the single HP check below handles it. For
            // example, LifeTime 1 becomes 0, HP becomes -999, and the method returns false.
            if (LifeTime <= 0)
            {
                HP = -999;
            }

            // HP of exactly 0 passes. The bounds lookups then use indices 0 and 1 as upper and
            // lower X limits, and 2 and 3 as upper and lower Y limits.
            if (HP < 0)
            {
                return false;
            }

            // 画面外チェック
            if (Position.X > eye.get_sand_box(0, k))
            {
                return false;
            }
            if (Position.X < eye.get_sand_box(1, k))
            {
                return false;
            }
            if (Position.Y > eye.get_sand_box(2, k))
            {
                return false;
            }
            if (Position.Y < eye.get_sand_box(3, k))
            {
                return false;
            }



            // LifeTime is always positive here, so this returns true.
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
        /// <summary>
        /// Squares hit_size.X, so 3 gives 9; the other components are not used here.
        /// </summary>
        public float get_hit_range()
        {
            return hit_size.X * hit_size.X;
        }


        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(boss_01_shot_03_obj)); } }
        /// <summary>
        /// Offsets follow the element sizes: a Vector2 at 0 takes 8 bytes, a packed Color at 8
        /// takes 4, and the Vector3 starts at 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
    {
        // struct内の使用順に記述すること
        new VertexElement(0,  0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0), //位置P// メモ：65 533*16以下までの数の管理
        new VertexElement(0,  8, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color, 0), //色C　 // メモ：65 533*16以下までの数の管理
        new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0), //長さS
    };










    }




}
