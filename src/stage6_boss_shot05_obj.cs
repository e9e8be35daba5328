/*
 * Holds one boss projectile's state as a mutable struct, so changes must be made through the array
 * element rather than a copy. set_obj resets the struct, taking angles in degrees and storing
 * RotateAxis and RollV in radians. Update is called once per tick: it advances the timer, moves
 * along the heading and reports whether the object survives. The hit-size, HP and damage accessors
 * serve collision code.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace jalvaNex
{
    public struct stage6_boss_shot05_obj
    {
        /// <summary>生存時間</summary>
        public float LifeTime;
        /// <summary>
        /// Keeps the lifetime given to set_obj after LifeTime starts counting down.
        /// </summary>
        public float LifeTime_def;
        /// <summary>リングの回数</summary>
        public const int R_MAX = 10;
        /// <summary>ポジション</summary>
        public Vector3 Position;
        /// <summary> スケール</summary>
        public float Scale;
        /// <summary>表示の角度</summary>
        public Vector3 RotateAxis;
        public float Rotation;
        public Vector4 color;
        /// <summary>移動Vector</summary>
        public Vector3 Velocity;
        public Vector3 RollV;
        /// <summary>ピッチ、ヨー、ロール</summary>
        public Vector3 move_roll;
        /// <summary>スケール速度</summary>
        public float scall_vect;
        /// <summary>当たり判定の大きさ</summary>
        public Vector4 hit_size;
        public float HP;
        public float damage;
        public float action_timer;
        public int[] ring_flg;
        public Vector4 ring_col;

        public void set_obj(
            Vector3 P,
            float LT,
            float SC,
            float SCV,
            Vector3 V,
            Vector4 R,
            Vector3 RS,
            Vector4 C,
            float act
            )
        {
            Position = P;
            //速度の設定
            Velocity = V;
            //傾きの設定
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            // move_roll keeps the degree values used for the heading, while Rotation takes R.W
            // unchanged.
            move_roll = new Vector3(R.X, R.Y, R.Z);
            Rotation = R.W;
            //ツイスト速度の設定
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));

            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            action_timer = act;
            // A new array is allocated on every set_obj, with each of the R_MAX entries set to -1.
            ring_flg = new int[R_MAX];
            for (int i = 0; i < R_MAX; i++)
            {
                ring_flg[i] = -1;
            }
            ring_col = Vector4.One;
        }
        /// <summary>
        /// Objのヒットポイント
        /// </summary>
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
        /// ダメージ判定
        /// </summary>
        public void set_damage(float h)
        {
            damage = h;
        }

        public float get_damage()
        {
            return damage;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public bool Update(float k, EYE_STATE eye)
        {
            //各種動作
            action_timer++;
            //Z軸を中心に回転
            Vector3 V = Velocity;
            V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));
            Position.X += V.X;
            Position.Y += V.Y;
            Position.Z += V.Z;

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            // Z is not accumulated from RollV; it follows the heading in move_roll.Z each tick.
            RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));
            //寿命を減らして一定値で消滅
            LifeTime--;
            //ヒットポイントが尽きた
            if (HP < 0)
            {
                return false;
            }
            //画面外に出たら消滅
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
            //寿命が残存フラグ
            return LifeTime > 0;
        }
        //全体の当たり判定の大きさ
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
            // This returns the squared radius, so callers can compare it with a squared distance
            // without a square root.
            return hit_size.X * hit_size.X;
        }

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(jiki_shot_03_obj)); } }
        /// <summary>
        /// The offsets follow element sizes: an 8-byte Vector2, then a 4-byte Color at 8, so the
        /// Vector3 starts at 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
            {
                //ストリーム、オフセット、データの形式、方法、使い方、使用インデックス
                new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
            };
    }
}
