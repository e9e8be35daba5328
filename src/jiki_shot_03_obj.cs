/*
 * Holds one player shot as a value type: position, heading, spin, color, lifetime, HP, damage, hit
 * radius and target data. set_obj fills it, and one of three Update variants advances it each
 * step. Each variant returns false once the shot should be removed: HP below zero, outside the
 * view bounds, or lifetime used up. Update moves and spins the shot, Update_mini only spins and
 * ages it, and Update_minimam only ages it. Because it is a struct, changes persist only when made
 * in place, such as through an array element.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace jalvaNex
{
    public struct jiki_shot_03_obj
    {
        public Vector3 Position;        // 座標
        public float Scale;             // 大きさ
        public Vector3 RotateAxis;      // 回転軸
        public float Rotation;          // 回転角
        public Vector4 color;

        public Vector3 Velocity;     // 横断の移動量
        public Vector3 RollV;        // 回転の移動量

        /// <summary>
        /// Heading in degrees as passed to set_obj. Update turns Velocity by move_roll.Z and keeps
        /// RotateAxis.Z matched to it.
        /// </summary>
        public Vector3 move_roll;        // 回転


        public float LifeTime;          // 有効時間
        public float LifeTime_def;      // 有効時間初期値
        public float scall_vect;

        /// <summary>
        /// Alpha of the color passed to set_obj.
        /// </summary>
        public float alfa_def;

        public Vector4 hit_size;

        public float HP;
        public float damage;

        // ターゲット情報
        public int target_id;
        public Vector3 target_pos;


        public float action_timer;
        public float action_mode;

        // セットアップ
        public void set_obj(Vector3 P , float LT, float SC , float SCV,Vector3 V, Vector4 R, Vector3 RS , Vector4 C,float act)
        {
            Position = P;
            Velocity = V;

            // R.X..Z are degrees, converted to radians for RotateAxis but kept raw in move_roll;
            // R.W goes to Rotation unchanged. RS becomes per-step spin in radians. R.Z 90 gives
            // RotateAxis.Z ≈ 1.571 and move_roll.Z 90.
            RotateAxis = new Vector3(
                MathHelper.ToRadians(R.X),
                MathHelper.ToRadians(R.Y),
                MathHelper.ToRadians(R.Z));
            move_roll = new Vector3(R.X, R.Y, R.Z);
            Rotation = R.W;



            RollV = new Vector3(
                MathHelper.ToRadians(RS.X),
                MathHelper.ToRadians(RS.Y),
                MathHelper.ToRadians(RS.Z));

            Scale = SC;
            scall_vect = SCV;

            LifeTime = LT;
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;
            // act is the starting action_timer, which Update and Update_mini raise by one per
            // step. action_mode starts at 0.
            action_timer = act;
            action_mode = 0;
        }

        public void set_HP(float h)
        {
            HP = h;
        }
        /// <summary>
        /// A negative h deals damage. HP of exactly 0 still passes the HP &lt; 0 test.
        /// </summary>
        public void add_HP(float h)        {            HP += h;        }
        public float get_HP()        {            return HP;        }
        public void set_damage(float h)        {            damage = h;        }
        public float get_damage()        {            return damage;        }

        public void set_target(int id, Vector3 tp)
        {
            target_id = id;
            target_pos = tp;
        }
        public void set_target_pos(Vector3 tp)
        {
            target_pos = tp;
        }

        // 更新
        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;
            // Velocity itself stays unrotated; each step it is turned about Z by move_roll.Z
            // degrees. Velocity (0, 0.7, 0) with move_roll.Z 90 gives a step of (-0.7, 0, 0).
            Vector3 tmp_vel = this.Velocity;
            tmp_vel = Vector3.Transform(tmp_vel, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));

            Position.X += tmp_vel.X;
            Position.Y += tmp_vel.Y;
            Position.Z += tmp_vel.Z;

            // X and Y accumulate spin and are normalised. Z is overwritten with the heading every
            // step, so RollV.Z has no effect.
            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));

            // Lifetime drops before the checks, so a shot set with LT 1 is removed on its first
            // update.
            LifeTime -- ;
            
            if (HP < 0)
            {
                return false;
            }

            // get_sand_box indices 0 to 3 give the max X, min X, max Y and min Y limits for factor
            // k. Z is not checked.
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
            
            return (LifeTime > 0);
        }


        // 更新
        public bool Update_mini(float k, EYE_STATE eye)
        {
            // Same as Update but without movement: Position stays fixed while spin and lifetime
            // advance.
            action_timer++;

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));

            LifeTime--;

            if (HP < 0)
            {
                return false;
            }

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

            return (LifeTime > 0);
        }


        public bool Update_minimam(float k, EYE_STATE eye)
        {


            // Ages and bounds-checks only; neither rotation nor action_timer changes.
            LifeTime--;

            if (HP < 0)
            {
                return false;
            }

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
        public float get_hit_range()
        {
            // Returns the squared radius, for comparison against squared distances.
            return hit_size.X * hit_size.X;
        }
        public static int SizeInBytes
        {
            get
            {
                // Marshalled size of the whole struct.
                return Marshal.SizeOf(typeof(jiki_shot_03_obj));
            }
        }

        // VertexElementオブジェクトの配列
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, 0,  
                VertexElementFormat.Vector2, VertexElementMethod.Default,
                VertexElementUsage.Position, 0 ),

            new VertexElement( 0, 8,  
                VertexElementFormat.Color, VertexElementMethod.Default,
                VertexElementUsage.Color, 0 ),

            new VertexElement( 0, 12,  
                VertexElementFormat.Vector3, VertexElementMethod.Default,
                VertexElementUsage.TextureCoordinate, 0 ),
               
        };


    }
}
