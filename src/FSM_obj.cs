/*
 * Per-object state records for game objects, held as mutable structs that can be updated in place
 * inside arrays. Each struct's set_obj resets its fields from packed vectors. The X, Y and Z of R
 * are taken as degrees and converted to radians for RotateAxis, while move_roll and shot_roll keep
 * the raw degree values. Update adds one to action_timer and returns false once the object should
 * be dropped, judged against four bounds read from eye.get_sand_box. These structs only store
 * Velocity and RollV; nothing here applies them to Position or rotation.
 */
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;


namespace jalvaNex
{
    /// <summary>
    /// Because this is a struct, set_obj, add_HP and Update change the stored object only when
    /// called on a variable or array element; calling them on a copy leaves the original unchanged.
    /// </summary>
    public struct CIObject
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;
        public float Tex_scale;
        public Vector3 move_target_pos;
        public float move_target_roll;
        public Vector3 Velocity;
        public Vector3 RollV;
        /// <summary>
        /// Private, unlike the other fields; read and written only through set_hit_size and
        /// get_hit_size.
        /// </summary>
        private Vector4 hit_size;
        public float HP;
        public Vector3 move_roll;
        public Vector3 shot_roll;
        public float shot_timer;
        public float shot_motion;
        public float action_timer;
        public int action_mode;

        public int ID;

        /// <summary>
        /// Example: R = (0, 0, 90, 0.5) gives RotateAxis.Z of about 1.5708, move_roll.Z of 90 and
        /// Rotation 0.5, since R.W is stored without conversion. HP, hit_size and move_target_roll
        /// are not touched here, so they keep earlier values until set_HP or set_hit_size is
        /// called.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 TP, float SC,
        Vector3 V, Vector4 R, Vector3 RS, Vector4 C, int id)
        {
            move_target_pos = TP;
            Position = P;
            Velocity = V;
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = new Vector3(R.X, R.Y, R.Z);
            shot_roll = move_roll;
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Tex_scale = 1;
            Scale = SC;
            shot_timer = 0f;
            shot_motion = 0f;
            color = C;
            action_timer = 0f;
            action_mode = 0;
            ID = id;
        }
        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }
        public Vector4 get_hit_size()
        {
            return hit_size;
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
        /// <summary>
        /// action_timer rises before any check, so the call that returns false still counts. HP
        /// must drop below zero to remove the object, so an HP of exactly 0 passes. The bounds are
        /// inclusive: a position equal to a sand-box value is kept.
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;


            if (HP < 0)
                return false;                           //　HPが０になれば消す

            // Indices 0 and 1 give the upper and lower X limits, and 2 and 3 give the upper and
            // lower Y limits, each fetched with the same k.
            if (Position.X > eye.get_sand_box(0, k))
                return false;
            if (Position.X < eye.get_sand_box(1, k))
                return false;
            if (Position.Y > eye.get_sand_box(2, k))
                return false;
            if (Position.Y < eye.get_sand_box(3, k))
                return false;

            return true;
        }
        /// <summary>
        /// Computed through Marshal.SizeOf on every read, and it covers every field, including the
        /// private hit_size.
        /// </summary>
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(CIObject)); }
        }

        /// <summary>
        /// Three elements in stream 0: a Vector2 at byte 0, a Color at byte 8 and a Vector3 at byte
        /// 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[] {
			new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, sizeof(float) * 2, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, (sizeof(float) * 2) + 4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
    }
    /// <summary>
    /// Same call pattern as CIObject, with extra fields for eye, back and death motion. Its set_obj
    /// takes no target position and resets target_pos to zero instead.
    /// </summary>
    public struct BOSS01Object
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;
        public Vector3 Velocity;
        public Vector3 RollV;
        private Vector4 hit_size;
        public float HP;
        public Vector3 move_roll;
        public Vector3 shot_roll;
        public float shot_timer;
        public float shot_motion;
        public float action_timer;
        public int action_mode;
        public bool action_flg;
        public int ID;

        public float eye_roll;

        public float back_motion;
        public float back_roll;
        public float dead_timer;
        public int dead_flg;

        public Vector3 target_pos;
        public void set_obj(Vector3 P , float SC,
            Vector3 V, Vector4 R, Vector3 RS, Vector4 C, int id)
        {
            action_flg = true;
            Position = P;
            Velocity = V;
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = new Vector3(R.X, R.Y, R.Z);
            shot_roll = move_roll;
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            shot_timer = 0f;
            shot_motion = 0f;
            color = C;
            action_timer = 0f;
            action_mode = 0;
            eye_roll = 0;
            back_roll = 0;
            back_motion = 0;
            target_pos = Vector3.Zero;
            dead_flg = 0;
            dead_timer = 0f;

            ID = id;
        }
        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }
        public Vector4 get_hit_size()
        {
            return hit_size;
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
        /// <summary>
        /// Unlike CIObject.Update there is no HP test here. The object leaves only by crossing a
        /// sand-box bound or reaching dead_flg 4, and action_timer still rises first.
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;
            if (Position.X > eye.get_sand_box(0, k))
                return false;
            if (Position.X < eye.get_sand_box(1, k))
                return false;
            if (Position.Y > eye.get_sand_box(2, k))
                return false;
            if (Position.Y < eye.get_sand_box(3, k))
                return false;


            if(dead_flg == 4)
                return false;

            return true;
        }
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(BOSS01Object)); }
        }

        public static VertexElement[] VertexElements = new VertexElement[] {
			new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, sizeof(float) * 2, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, (sizeof(float) * 2) + 4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
    }
}
