/*
 * Holds the state of one effect particle as a value type and, on each Update call, decides whether
 * it stays alive. set_obj sets its position, motion, rotation, scale, lifetime and colour. Update
 * fades its alpha over the last 60 frames of life. Update drops the particle when its HP goes
 * negative, when it leaves the camera's sand box, or when its lifetime runs out. The static
 * members describe the struct to XNA as vertex data.
 */
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    public struct Itemobj
    {
        // 自身のパーティクルが持つ変数
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;

        private float LifeTime;
        private float LifeTime_def;
        private float alfa_def;
        private bool alfa_able;

        private Vector4 hit_size;
        public float HP;
        public Vector3 move_roll;
        public int root_flg;
        public float root_timer;
        public float action_timer;
        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            Velocity = V;
            // The X, Y and Z of R are read as degrees and stored here in radians, while move_roll
            // keeps the same three values in degrees and R.W goes into Rotation unconverted.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = new Vector3(R.X, R.Y, R.Z);
            Rotation = R.W;
            // RS is likewise converted from degrees to radians on each axis.
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            LifeTime = LT;
            // The starting lifetime and starting alpha are kept so Update can scale from them
            // rather than from a value it has already faded.
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
            // HP and hit_size are left as they were; set_HP and set_hit_size set them.
            root_flg = 0;
            root_timer = 0.0f;
            action_timer = 0.0f;
            alfa_able = true;
        }

        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }

        public Vector4 get_hit_size()
        {
            return hit_size;
        }
        public void set_alfa_able(bool F)
        {
            alfa_able = F;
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
        public float get_life_timer()
        {
            return LifeTime;
        }

        /// <summary>
        /// Returns true while the object should be kept. The fade uses LifeTime before this call's
        /// decrement: with alfa_def 1.0 and LifeTime 30, alpha becomes 0.5, and it reaches 0 as
        /// LifeTime reaches 0.
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;
            if (alfa_able)
            {
                if (LifeTime < 60)
                {
                    float c = LifeTime / 60.0f;
                    color.W = alfa_def *c;

                }
            }
            else
            {
                // With fading disabled, alpha is put back to its starting value on every call.
                color.W = alfa_def;
            }
            // An object with root_flg 1 is kept without ageing and without any HP or bounds check.
            if (root_flg == 1)
            {
                return true;
            }
            LifeTime--;
            if (HP < 0.0f)
            {
                return false;
            }
            // get_sand_box indices 0 to 3 are compared as maximum X, minimum X, maximum Y and
            // minimum Y; Z is not checked.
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
            // Only once every check has passed does the remaining lifetime decide.
            return LifeTime > 0;
        }


        // 変数の大きさ合計
        public static int SizeInBytes
        {
            get
            {
                // Marshal.SizeOf measures the whole struct as laid out for interop.
                return Marshal.SizeOf(typeof(Itemobj));
            }
        }
        // それぞれの変数が、どのような扱いかをXNAに説明しているリスト
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, 0, VertexElementFormat.Vector2,VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement( 0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
