/*
 * Per-shot state for a timed projectile that fades as its lifetime runs out. set_obj stores the
 * starting lifetime and alpha in LifeTime_def and alfa_def, so the two update variants can scale
 * color.W against them. Each variant raises action_timer and reports false when HP is negative,
 * when the shot leaves the sand-box bounds, or when LifeTime is used up.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    public struct enemy_02_shot_01_obj
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;
        public Vector3 move_roll;
        public Vector3 sord_vector;
        /// <summary>
        /// LifeTime_def and alfa_def are baselines written once by set_obj; the fade ratios divide
        /// by LifeTime_def.
        /// </summary>
        public float LifeTime;
        public float LifeTime_def;
        public float scall_vect;
        public float alfa_def;
        public Vector4 hit_size;
        public float HP;
        public float damage;

        public float action_timer;

        public void set_obj(Vector3 P, float LT, float SC, float SCV,
            Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            Velocity = V;
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            // move_roll copies RotateAxis, so here it holds radians.
            move_roll = RotateAxis;
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            sord_vector = Vector3.Zero;
            color = C;
            alfa_def = C.W;
            action_timer = 0f;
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
        /// This method never lowers LifeTime while it is at or above 70% of LifeTime_def. Example:
        /// with def 100 and LifeTime 60, o = 60/70, about 0.857, scales the alpha, and LifeTime
        /// becomes 58. About 29 more calls reach 0, where HP is forced to -999 so that the HP test
        /// removes the shot.
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;
            if (LifeTime < LifeTime_def * 0.7f)
            {
                float o = LifeTime / (LifeTime_def * 0.7f);
                color.W = alfa_def * o;
                LifeTime -= 2f;
            }
            if (LifeTime <= 0)
            {
                HP = -999f;
            }

            if (HP < 0)
                return false;                           //　HPが０になれば消す
            
            if (Position.X > eye.get_sand_box(0,k))
                return false;
            if (Position.X < eye.get_sand_box(1,k))
                return false;
            if (Position.Y > eye.get_sand_box(2,k))
                return false;
            if (Position.Y < eye.get_sand_box(3,k))
                return false;

            return LifeTime > 0;                        // ライフがなくなれば消す
        }
        /// <summary>
        /// Linear fade over the whole life. Alpha uses LifeTime / LifeTime_def before the
        /// decrement, so with def 60 the 31st call sets half the starting alpha. LifeTime drops by
        /// 1 per call and HP is not forced negative; the final test ends the shot.
        /// </summary>
        public bool Update_mini(float k, EYE_STATE eye)
        {
            action_timer++;
            float ff = LifeTime / LifeTime_def;
            color.W = alfa_def * ff;

            LifeTime--;

            if (HP < 0)
                return false;                           //　HPが０になれば消す
            
            if (Position.X > eye.get_sand_box(0,k))
                return false;
            if (Position.X < eye.get_sand_box(1, k))
                return false;
            if (Position.Y > eye.get_sand_box(2, k))
                return false;
            if (Position.Y < eye.get_sand_box(3, k))
                return false;

            return LifeTime > 0;                        // ライフがなくなれば消す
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
        /// Returns the squared X radius so it can be compared with squared distances without a
        /// square root; a radius of 1.5 gives 2.25.
        /// </summary>
        public float get_hit_range()
        {
            float range = hit_size.X * hit_size.X;
            return range;
        }
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(enemy_02_shot_01_obj)); }
        }

        public static VertexElement[] VertexElements = new VertexElement[] {
			new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, sizeof(float) * 2, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, (sizeof(float) * 2) + 4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
    }
}
