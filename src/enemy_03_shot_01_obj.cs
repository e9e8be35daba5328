/*
 * Holds the state of one enemy shot as a value type: position, velocity, heading, spin, lifetime,
 * colour, HP, damage and hit size. set_obj fills the movement and lifetime fields from degree
 * angles and resets the action timer, but leaves HP, damage and hit_size to their own setters.
 * Update then moves and spins the shot once per call. It returns false once HP is below zero, the
 * lifetime has run out, or the shot has left the screen box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using System.Runtime.InteropServices;

namespace jalvaNex
{
    /// <summary>
    /// ゲームオブジェクト
    /// </summary>
    public struct enemy_03_shot_01_obj
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;
        public Vector3 Velocity;
        public Vector3 RollV;
        /// <summary>
        /// Heading angle in radians, copied from the initial rotation. Update moves along Velocity
        /// rotated by its Z part.
        /// </summary>
        public Vector3 move_roll;
        public float LifeTime;
        /// <summary>
        /// Starting lifetime, kept for ratios against the current LifeTime.
        /// </summary>
        public float LifeTime_def;
        public float scall_vect;
        public float alfa_def;
        public Vector4 hit_size;
        public float HP;
        public float damage;
        public int ID;
        public int ID_count;
        public float action_timer;

        /// <summary>
        /// Angles in R and RS arrive in degrees and are stored in radians, except R.W, which is
        /// copied as is. R.Z = 90 gives a heading of π/2, which turns a velocity of (0, 1, 0) into
        /// a step of (-1, 0, 0) per call.
        /// </summary>
        public void set_obj(int id, int idc, Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            ID = id;
            ID_count = idc;
            Position = P;
            Velocity = V;
            RotateAxis.X = MathHelper.ToRadians(R.X);
            RotateAxis.Y = MathHelper.ToRadians(R.Y);
            RotateAxis.Z = MathHelper.ToRadians(R.Z);
            move_roll = RotateAxis;
            Rotation = R.W;
            RollV.X = MathHelper.ToRadians(RS.X);
            RollV.Y = MathHelper.ToRadians(RS.Y);
            RollV.Z = MathHelper.ToRadians(RS.Z);
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
            action_timer = 0f;
        }

        /// <summary>
        /// HPセット
        /// </summary>
        /// <param name="h"></param>
        public void set_HP(float h)
        {
            HP = h;
        }
        /// <summary>
        /// HP積算
        /// </summary>
        /// <param name="h"></param>
        public void add_HP(float h)
        {
            HP += h;
        }
        /// <summary>
        /// HP値
        /// </summary>
        /// <returns></returns>
        public float get_HP()
        {
            return HP;
        }
        /// <summary>
        /// ダメージセット
        /// </summary>
        /// <param name="h"></param>
        public void set_damage(float h)
        {
            damage = h;
        }
        public float get_damage()
        {
            return damage;
        }
        /// <summary>
        /// ゲームオブジェクトの更新
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            // action_timer counts calls since the last set_obj.
            action_timer++;
            Vector3 M = Velocity;
            M = Vector3.Transform(M, Matrix.CreateRotationZ(move_roll.Z));
            Position.X += M.X;
            Position.Y += M.Y;
            Position.Z += M.Z;
            // Spins X and Y by RollV on each call; RotateAxis.Z keeps its initial value here.
            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            // LifeTime is only checked here, not reduced. Reaching zero or below forces HP to -1,
            // so expiry is reported the same way as destruction.
            if (LifeTime <= 0)
            {
                HP = -1;
            }
            if (HP < 0)
            {
                return false;
            }
            // Each bound comes from eye.get_sand_box with margin k. Indices 0 and 1 bound X from
            // above and below, and 2 and 3 do the same for Y.
            if (Position.X > eye.get_sand_box(0, k)) { return false; }
            if (Position.X < eye.get_sand_box(1, k)) { return false; }
            if (Position.Y > eye.get_sand_box(2, k)) { return false; }
            if (Position.Y < eye.get_sand_box(3, k)) { return false; }
            return LifeTime > 0;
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
        /// Squared radius, for comparison with squared distances: a hit_size.X of 3 gives 9.
        /// </summary>
        public float get_hit_range()
        {
            return hit_size.X * hit_size.X;
        }

        public static int SizeInBytes
        {
            // Byte size of the whole struct as the marshaller lays it out.
            get { return Marshal.SizeOf(typeof(enemy_03_shot_01_obj)); }
        }

        /// <summary>
        /// Declares a vertex layout on stream 0: a two-float position at offset 0, a packed colour
        /// at offset 8 and a three-float texture coordinate at offset 12.
        /// </summary>
        public static VertexElement[] VertexElements = new[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 2 * sizeof(float), VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 3 * sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
            };
    }
}
