/*
 * Holds one boss bullet's position, motion, spin, colour, lifetime and hit data, all set by
 * set_obj. Update is called once per frame and returns false when the bullet should be removed. A
 * bullet is removed when its HP drops below zero, it leaves the eye's sand box, or its lifetime
 * runs out. The static members describe the vertex layout used to draw bullets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Runtime.InteropServices;

namespace jalvaNex
{
    public struct boss_01_shot_02_obj
    {
        public Vector3 Position;//(表示中心)
        public float Scale;//(拡大率)
        public Vector3 RotateAxis;//(回転軸)
        public float Rotation;
        public Vector4 color;//(色＆アルファ値)
        public Vector3 Velocity;//速度
        public Vector3 RollV;//回転速度

        public Vector3 move_roll;//移動中の回転角

        public float LifeTime;//出現後の生存時間
        public float LifeTime_def;
        public int mode;
        public float alfa_def;
        public Vector4 hit_size;
        public float HP;
        public float damage;

        public float action_timer;

        //各弾オブジェクトの初期化
        public void set_obj(int M, Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;//初期座標
            Velocity = V;//初期速度
            // R.X, R.Y and R.Z are taken as degrees and converted to radians, while R.W is stored
            // as Rotation without conversion.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = RotateAxis;
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            mode = M;
            LifeTime = LT;
            // The starting lifetime is kept so Update can measure how much of it remains.
            LifeTime_def = LifeTime;
            color = C;
            // The starting alpha is kept as the base value for the fade.
            alfa_def = C.W;
            action_timer = 0;
        }

        public void set_HP(float h) { HP = h; }
        public void add_HP(float h) { HP += h; }
        public float get_HP() { return HP; }
        public void set_damage(float h) { damage = h; }
        public float get_damage() { return damage; }

        //弾の移動を現在の座標速度から計算し、Exit条件に当てはまれば弾を消す条件判定
        public bool Update(float k, EYE_STATE eye)
        {

            // Counts Update calls since set_obj reset it to zero.
            action_timer++;

            // Below 70% of the starting lifetime, alpha scales with what remains. For example,
            // with a start of 100 and LifeTime at 35, d = 35/70 = 0.5, so alpha is halved, and
            // LifeTime then drops by 2.
            if (LifeTime < LifeTime_def * 0.7f)
            {
                float d = LifeTime / (LifeTime_def * 0.7f);
                color.W = alfa_def * d;
                LifeTime -= 2;
            }
            
            
            if (LifeTime <= 0)
            {
                // Forcing HP to -1 sends an expired bullet through the same exit as a destroyed
                // one.
                HP = -1;
            }
            //HPがマイナスならExitに行く
            if (HP < 0)
            {
                return false;
            }


            //演出上の箱（Exitの条件）より当たったならばfalse
            if (Position.X > eye.get_sand_box(0, k)) { return false; }
            // Indices 0 to 3 of get_sand_box are compared as max X, min X, max Y and min Y for k.
            if (Position.X < eye.get_sand_box(1, k)) { return false; }
            if (Position.Y > eye.get_sand_box(2, k)) { return false; }
            if (Position.Y < eye.get_sand_box(3, k)) { return false; }
            //寿命の制限
            if (LifeTime <= 0) { return false; }

            // true means the bullet stays alive.
            return true;

        }

        public void set_hit_size(Vector4 HS) { hit_size = HS; }
        public Vector4 get_hit_size() { return hit_size; }
        /// <summary>
        /// Squares the radius held in hit_size.X.
        /// </summary>
        public float get_hit_range() { return hit_size.X * hit_size.X; }

        //頂点バッファを使て弾を描画するために必要な処理
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(boss_01_shot_02_obj)); } }
        /// <summary>
        /// Offsets are in bytes: a Vector2 position at 0, a colour at 8 and a Vector3 texture
        /// coordinate at 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),//Position
            new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),//color
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),//T
       };
    }
}
