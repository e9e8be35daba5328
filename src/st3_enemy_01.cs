/*
 * Runs a family of enemy objects that rise into the play plane from negative Z, travel by one of
 * three movement modes chosen by action_mode % 10, and, when action_mode is above 9, fire from two
 * arm tips through the companion shot01 component. UpdateGameObjects advances every live object
 * each frame. It ramps shot_motion toward 100, and that value gates contact damage, incoming
 * damage, hit size and how large the model parts are drawn. set_obj_TP fills the next free slot of
 * gameObjects, and hit_check combines the arm contact test with shot01's own test. wave_timer is
 * advanced in the update and read by the instanced draw as a shader parameter.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Each object is a body with two arms, and each arm tip sits at Scale * 4.5 from the centre,
    /// rotated by -100 and +100 degrees. The same tip formula appears in UpdateGameObjects and in
    /// hit_check_damage_sord, so both places must change together.
    /// </summary>
    class st3_enemy_01 : CHARACTER_INC
    {
        /// <summary>
        /// Passed to the base constructor as the model count. Only mod_name[0] is filled below, so
        /// raising this also needs a path for each new index.
        /// </summary>
        private const int MOD_MAX = 1;//モデルの種類の数
        //***************************************
        private st3_enemy_01_shot_01 shot01;

        /// <summary>
        /// Angle in degrees shared by all objects. It advances 4 per update and goes to the shader
        /// as radians in DrawGameObjectsWithShaderInstancing.
        /// </summary>
        float wave_timer;

        public st3_enemy_01(int id, Game game,EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game, E, AL,MOD_MAX, Random_Seed)
        {            
            this.ID = id;
            this.ID_count = 0;

            
            //モデルのパス指定（ワイルドカード対応のため順番必須 *_e**_**.x）

            this.mod_name[0] = "MODEL/ENEMY/ST3/e01/enemy_01";
            
            //※キャラに割り当てられた武器があればここで登録
            shot01 = new st3_enemy_01_shot_01(game, E, AL,Random_Seed);
            // shot01 is registered as a separate game component, and Dispose below disposes it
            // together with this enemy.
            this.Game.Components.Add(shot01);//ゲームに追加            

            // Base lose distance for the Update call in UpdateGameObjects, where Scale * 0.05 is
            // added per object.
            this.lost_range = 1.1f;
            this.damage = 100f;
            this.DrawOrder = 50;
        }
        protected override void Dispose(bool disposing)
        {
            // The companion shot component is disposed first, then the base class releases its own
            // resources.
            shot01.Dispose();            
            base.Dispose(disposing);
        }



        protected override void UpdateGameObjects()
        {
            // The wrap keeps the angle in (0, 360]. For example 358 + 4 = 362 becomes 2.
            wave_timer += 4f;
            if (wave_timer > 360f)
            {
                wave_timer -= 360f;
            }

            //ゲームｵﾌﾞｼﾞｪｸﾄの更新*******************
            int b = 0;
            while (b < gameObjectCount)
            {
                //近すぎたら消去
                if (gameObjects[b].Update(lost_range + gameObjects[b].Scale * 0.05f, eye))
                {
                    // Always called with a positive rate here. From 0, shot_motion reaches 100
                    // after 20 updates, and only then are the arms drawn full size, able to hurt
                    // and able to be hurt.
                    shot_motion_update(b,1f);

                    // While below the plane the object climbs: 0.25 is added and the result
                    // shrinks by 1.5%, so Z approaches 0 from below. action_timer loses 1 per
                    // frame during the climb. Once Z is not negative it is pinned to exactly 0,
                    // which the shot_timer check relies on.
                    if (gameObjects[b].Position.Z < 0f)
                    {
                        gameObjects[b].Position.Z += 0.25f;
                        gameObjects[b].Position.Z *= 0.985f;
                        gameObjects[b].action_timer -= 1f;
                    }
                    else
                    {
                        gameObjects[b].Position.Z = 0f;
                    }

                    // Mode 1 eases the heading toward move_target_pos.Z, keeping 97% of the gap
                    // each frame. For example, heading 180 with target 90 leaves a gap of 90 that
                    // becomes 87.3, giving a heading of 177.3.
                    if (gameObjects[b].action_mode % 10 == 1)
                    {                        
                        gameObjects[b].move_roll.Z -= gameObjects[b].move_target_pos.Z;
                        gameObjects[b].move_roll.Z *= 0.97f;
                        gameObjects[b].move_roll.Z += gameObjects[b].move_target_pos.Z;
                    }


                    //固定砲台モード************************
                    if (gameObjects[b].action_mode % 10 == 2)
                    {
                        // Mode 2 eases toward its target heading only for the first 30 timer
                        // units.
                        if (gameObjects[b].action_timer < 30f)
                        {
                            gameObjects[b].move_roll.Z -= gameObjects[b].move_target_pos.Z;
                            gameObjects[b].move_roll.Z *= 0.97f;
                            gameObjects[b].move_roll.Z += gameObjects[b].move_target_pos.Z;
                        }
                        if (gameObjects[b].action_timer > 30f && gameObjects[b].action_timer < 210f)
                        {
                            // Between 30 and 210 the heading turns by a fixed RollV.Z (converted
                            // to degrees) each frame. A constant turn rate with constant speed
                            // traces an arc whose radius grows as the rate shrinks.
                            gameObjects[b].move_roll.Z += MathHelper.ToDegrees(gameObjects[b].RollV.Z);//ここの計算所与で平行移動の半径が変わる
                        }
                    }
                    //ホーミング移動モード***********************
                    if (gameObjects[b].action_mode % 10 == 3)
                    {
                        // RollV.X was copied from RS.X in set_obj_TP and is the timer limit for
                        // homing in mode 3.
                        float tm = gameObjects[b].RollV.X;
                        // The turn strength grows linearly over the first 90 timer units and then
                        // stays at full. For example, at timer 45 it is half of RollV.Z in
                        // degrees. Vector3.Zero is passed as the target point.
                        float v = gameObjects[b].action_timer/90f;
                        if (v > 1f) { v = 1f; }

                        if (gameObjects[b].action_timer < tm)
                        {                            
                            gameObjects[b].move_roll = all_e.homing(gameObjects[b].Position, gameObjects[b].move_roll, Vector3.Zero, MathHelper.ToDegrees(gameObjects[b].RollV.Z) * v);
                            
                        }                        
                    }

                    //弾を撃つよｙ********************
                    if (gameObjects[b].action_mode > 9)
                    {
                        // shot_timer only advances while Z is exactly 0, so the firing cycle waits
                        // until the climb is over.
                        if (gameObjects[b].Position.Z == 0f)
                        {
                            gameObjects[b].shot_timer += 1f;
                        }
                        
                        //刀を撃つ

                        for (float k = -1; k < 2; k += 2)
                        {
                            // shot_roll keeps two arm aims: Z holds the k = -1 arm and Y holds the
                            // k = 1 arm. The Y value is moved into Z before the homing call and
                            // written back after it.
                            Vector3 SP = gameObjects[b].shot_roll;
                            if (k == 1)
                            {
                                SP.Z = SP.Y;
                            }
                            // Arm tip offset: a vector of length Scale * 4.5 is rotated 100
                            // degrees to either side, then by the model's RotateAxis Y and Z, so
                            // the tip follows the model's spin and heading.
                            Vector3 pos = new Vector3(0, gameObjects[b].Scale * 4.5f, 0);
                            pos = Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.ToRadians(100f * k)));
                            pos = Vector3.Transform(pos, Matrix.CreateRotationY(gameObjects[b].RotateAxis.Y));
                            pos = Vector3.Transform(pos, Matrix.CreateRotationZ(gameObjects[b].RotateAxis.Z));

                            // Each arm turns its aim toward target_pos from its own tip, with a
                            // turn amount of 4.
                            SP = all_e.homing(gameObjects[b].Position + pos, SP, target_pos, 4f);
                            if (k == 1)
                            {
                                gameObjects[b].shot_roll.Y = SP.Z;
                            }
                            else
                            {
                                gameObjects[b].shot_roll.Z = SP.Z;
                            }
                                                       
                            //リング上の球体増減します
                            if (gameObjects[b].shot_timer > 0f && gameObjects[b].shot_timer < 60f)
                            {
                                all_e.bom_ef_2_enemy.set_obj_2(gameObjects[b].Position + pos, 1, 10f, new Vector2(1f, 1f), 0.07f, 0.05f, 1f + (float)rnd.NextDouble() * 1.5f, -0.01f, new Vector4(1.2f, 0.3f, 0.01f, 1f));
                            }
                            // With shot_timer rising by 1 from 0, the values in (40, 48) that
                            // divide by 3 are 42 and 45. That gives two shots per arm per cycle,
                            // each sized 0.7 * Scale.
                            if (gameObjects[b].shot_timer > 40f && gameObjects[b].shot_timer < 48f && gameObjects[b].shot_timer%3==0)
                            {
                                Vector3 shot_R = gameObjects[b].shot_roll;
                                if (k == 1)
                                {
                                    shot_R.Z = shot_R.Y;
                                }
                                shot01.set_obj(gameObjects[b].Position + pos, shot_R, 0.7f * gameObjects[b].Scale, 1.25f);
                            }

                            // The cycle restarts once shot_timer passes 80, or 65 when get_hard
                            // returns 1. The reset sits inside the arm loop, so it can happen
                            // while the first arm is handled and the second arm then sees 0.
                            float time_max = 80f;
                            if (all_e.get_hard() == 1f)
                            {
                                time_max = 65f;
                            }
                            if (gameObjects[b].shot_timer > time_max)
                            {
                                gameObjects[b].shot_timer = 0;
                            }
                        }
                        if (gameObjects[b].Scale >= 4f && gameObjects[b].shot_timer > 90f)
                        {
                            gameObjects[b].shot_timer = 0;
                        }
                    }


                    
                    float timer;
                    // timer mirrors action_timer but never drops below 1. It is used only for the
                    // modulo test on the ripple effect.
                    if (gameObjects[b].action_timer < 1f)
                    {
                        timer = 1f;
                    }
                    else
                    {
                        timer = gameObjects[b].action_timer;
                    }

                    // The window is the open interval (1, 6). With whole-number timer values, only
                    // 3 also passes the % 3 test, so one ripple is spawned on arrival.
                    float time1 = 1f; float time2 = 0f;
                    time2 = time1; time1 += 5f;
                    if (gameObjects[b].action_timer > time2 && gameObjects[b].action_timer < time1)
                    {
                        if (timer % 3 == 0)
                        {
                            all_e.wave.set_obj(gameObjects[b].Position, 60f, 2f, 0.2f, new Vector4(0.2f, 1f, 1f, 1f));
                        }
                    }

                    // After timer 6 the object moves every frame along its heading.
                    time2 = time1; time1 += 60f;
                    if (gameObjects[b].action_timer > time2)
                    {
                        //登場演出
                        Vector3 SP = new Vector3(0f, 0.3f, 0f);
                        // Base speed is 0.3, or 0.12 above Scale 8. Mode 2 multiplies it by 1.15,
                        // hard by 1.25 and mode 3 by 1.2. For example, mode 2 on hard moves 0.3 *
                        // 1.15 * 1.25 = 0.43125 per frame.
                        if (gameObjects[b].Scale > 8f)
                        {
                            SP.Y = 0.12f;
                        }
                        if (gameObjects[b].action_mode % 10 == 2)
                        {
                            SP.Y *= 1.15f;
                        }
                        if (all_e.get_hard() == 1f)
                        {
                            SP *= 1.25f;
                        }
                        if(gameObjects[b].action_mode % 10 == 3)
                        {
                            SP *= 1.2f;
                        }

                        // The step is rotated about Z by the heading in degrees. A heading of 180
                        // turns (0, 0.3, 0) into roughly (0, -0.3, 0).
                        SP = Vector3.Transform(SP, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[b].move_roll.Z)));
                        gameObjects[b].Position += SP;
                    }



                    //モデルの回転***************************
                    //Z軸             
                    gameObjects[b].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[b].RotateAxis.Y + gameObjects[b].RollV.Y);
                    // The model's Z rotation is the heading itself, so the body always faces its
                    // travel direction.
                    gameObjects[b].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[b].move_roll.Z));

                    //コインぽい回転================
                    gameObjects[b].Rotation = FastMath.NormalizeRotation(gameObjects[b].Rotation + MathHelper.ToRadians(1f));
                    // The sine of action_timer in degrees is mapped from [-1, 1] to [0, 1], so
                    // Tex_scale swings between 0.5 and 1 over 360 timer units.
                    float cr = (float)Math.Sin(MathHelper.ToRadians(gameObjects[b].action_timer * 1f));
                    cr = (cr * 0.5f) + 0.5f;
                    gameObjects[b].Tex_scale = 0.5f + (0.5f * cr);

                    //オート消化==================================
                    b++;
                    //ゲームオーバーオブジェクトの更新******************
                }
                else
                {     

                    //中ボスの死
                    if (gameObjects[b].HP < 0f)
                    {
                        // Only objects with HP below zero get the explosion, item drop, score and
                        // sound. Every object that reaches this branch then goes to void_obj while
                        // b is not advanced, so the loop only progresses if that call changes slot
                        // b or the count. The item amount is 20 * (0.5 + 0.5 * Scale squared), for
                        // example 50 at Scale 2, and the score is 1000 * Scale squared, for
                        // example 4000.
                        set_bom(b);
                        all_e.item.set_obj(gameObjects[b].Position, (int)((float)20f * (0.5f + gameObjects[b].Scale * gameObjects[b].Scale * 0.5f)), gameObjects[b].color * 1.5f, 1.25f * (1f + gameObjects[b].Scale * 0.5f), 0.7f, 180f);

                        //スコア===================
                        all_e.add_score(1000f * gameObjects[b].Scale * gameObjects[b].Scale);

                        //死亡演出
                        all_e.se.play_se_bom(1);
                        all_e.wave.set_obj(gameObjects[b].Position, 40f, (2.5f * gameObjects[b].Scale), 0.4f, new Vector4(2.5f, 0.4f, 0.2f, 1f));
                    }

                    //共通
                    void_obj(b);
                }
            }
            //空いてたら待機部隊が入るよ！*****************
            //弾丸数をここで調整しましょ
            if (targetObjectCount < gameObjectCount)
            {
                // If the allowed count was lowered, the objects beyond it are cut off at the end
                // of the frame.
                gameObjectCount = targetObjectCount;
            }
            //**************************
        }
        /// <summary>
        /// A positive stm adds 5 up to 100, and any other value removes 2 down to 0. The clamp runs
        /// on the call after the limit is crossed, so a value that is not a multiple of 5 can sit
        /// above 100 for one frame, where the == 100 test in hit_check_damage_sord fails.
        /// </summary>
        private void shot_motion_update(int i,float stm)
        {
            if (stm > 0f)
            {
                if (gameObjects[i].shot_motion < 100f)
                {
                    gameObjects[i].shot_motion += 5f;
                }
                else
                {
                    gameObjects[i].shot_motion = 100f;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0f)
                {
                    gameObjects[i].shot_motion -= 2f;
                }
                else
                {
                    gameObjects[i].shot_motion = 0f;
                }
            }
        }

        
        //特殊死亡演出*******************************
        public override void set_bom(int i)
        {
            base.set_bom(i);
            // Adds a larger orange burst on top of the base class explosion.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25f, 4f, 0.6f, new Vector4(1f, 0.4f, 0f, 1f));
        }      
        //*****************************************
        //オブジェクトをセットする時に使います
        //*****************************************/
        public void set_obj_TP(Vector3 P, float SCL, Vector3 TP, Vector3 RS,int act)
        {
            // When every slot up to targetObjectCount is taken, the request is dropped without
            // notice.
            if (gameObjectCount < targetObjectCount)
            {

                Vector3 mp = new Vector3(0f, 0.1f, 0f);
                Vector4 mr = new Vector4(0f, 0f, 180f, 0f);
                if (act % 10 == 3)
                {
                    // Mode 3 starts with the heading taken from TP.Z instead of 180.
                    mr.Z = TP.Z;
                }
                Vector4 c = new Vector4(0.1f, 0.7f, 1.5f, 1f);
                // Shooting variants, with act above 9, are tinted red-orange and the others blue.
                if(act>9){ c = new Vector4(1.4f, 0.25f, 0.05f, 1f); }

                gameObjects[gameObjectCount++].set_obj(P, TP, SCL, mp, mr, RS,c, ID_count++);
                // ID_count cycles through 0 to 29.
                if (ID_count >= 30) { ID_count = 0; }
                gameObjects[gameObjectCount - 1].action_mode = act;

                // RS.X becomes the homing time limit read by mode 3 in UpdateGameObjects.
                gameObjects[gameObjectCount - 1].RollV.X = RS.X;
                //体力を決める /////////////
                float vm=450f + all_e.get_dif() * 500f;
                if (act > 9) { vm -= 250f; }
                if (act % 10 == 3) { vm -= 150f; }
                // HP grows with the cube of (1 + 0.4 * SCL). For example, get_dif of 1 with act 13
                // and SCL 1 gives vm = 450 + 500 - 250 - 150 = 550, and HP = 550 * 2.744 = 1509.2.
                gameObjects[gameObjectCount - 1].set_HP(vm * (1f + 0.4f * SCL) * (1f + 0.4f * SCL) * (1f + 0.4f * SCL));

                //当たり判定の設定
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + SCL, 0f, 0f, 10550.5f));
            }
        }

        //全てのオブジェｸﾄ
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float sp = 0f;
            // Total damage dealt to the probe is shot01's own contact damage plus the arm contact
            // damage of these bodies.
            sp += shot01.hit_check_damage_sord(P, H, D);//これ一つで十分
            sp += hit_check_damage_sord(P, H, D);//これ一つで十分
            return sp;
        }
        //***************************************/
        //強さを変える時
        //****************************************/
        public override Vector4 get_resist(int i)
        {
            // The same resistance vector is returned for every index.
            return new Vector4(1, 2, 1, 1);
        }
        //***************************************
        //個々のオブジェｸﾄ
        //****************************************/
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {

            float damege = 0f;

            //①相手の位置②自分の当たり判定③攻撃判定
            for (int b = 0; b < gameObjectCount; b++)
            {
                // Arms only cut when fully extended and the object has left the negative Z range.
                if (gameObjects[b].shot_motion == 100f && gameObjects[b].Position.Z >= 0f)
                {
                    for (int k = -1; k < 2; k += 2)
                    {
                        Vector3 pos = new Vector3(0, gameObjects[b].Scale * 4.5f, 0);
                        pos = Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.ToRadians(100 * k)));
                        pos = Vector3.Transform(pos, Matrix.CreateRotationY(gameObjects[b].RotateAxis.Y));
                        pos = Vector3.Transform(pos, Matrix.CreateRotationZ(gameObjects[b].RotateAxis.Z));
                        
                        // Cyan sparks fall from each arm tip on timer values divisible by 4.
                        if (gameObjects[b].action_timer % 4f == 0)
                        {
                            all_e.pop.set_obj(gameObjects[b].Position + pos,
                                 new Vector3(rnd.Next(-10, 11) * 0.012f, rnd.Next(10, 35) * 0.01f, 0), (30f + rnd.Next(-10, 5)), rnd.Next(5, 15) * 0.01f * gameObjects[b].Scale, 0.01f, new Vector4(0f, 1f, 1f, 0.8f));
                        }

                        //シンプルだよ～
                        Vector3 A = pos; Vector3 V = P - gameObjects[b].Position;
                        // A is the arm from the body centre to the tip, and V is the offset from
                        // the body to the probe point P.
                        float into = Vector3.Dot(A, V);//内積
                        // t is where the target's offset V projects onto the blade arm A, as a
                        // fraction of the arm: 0 at the body centre, 1 at the tip. Only
                        // projections strictly between them count, so the arm acts as a line
                        // segment and not an infinite line.
                        float t = into / Vector3.Dot(A, A);
                        if (t > 0f && t < 1f)
                        {
                            Vector3 H_P = A * t;

                            // The hit radius is the square root of H.X squared plus 4. For
                            // example, H.X = 1.5 gives 2.25 + 4 = 6.25, which is a distance of 2.5
                            // from the arm.
                            if ((V - H_P).LengthSquared() < (H.X * H.X) + 4f)
                            {
                                if (H.W != 999f && H.W < 100f)
                                {
                                    all_e.set_hit_stop(new Vector4(2f, 0.9f, 10f, 0f));
                                    eye.set_shake(3f, 0.8f);

                                    // The loop starts at 1 and stops before 2, so it spawns
                                    // exactly one light.
                                    for (float i = 1f; i < 2f; i++)
                                    {
                                        float u = ((float)rnd.NextDouble() - 0.5f) * 90f;
                                        float hso = (2f + (float)rnd.NextDouble() * 2f) * 2f;
                                        all_e.light_01.set_obj(gameObjects[b].Position + pos * t, 10f,
                                            new Vector3(0f, 0.35f, 0f),
                                            new Vector3(0f, 0f, u), Vector3.Zero,
                                            hso, -hso * 0.08f,
                                            gameObjects[b].color);
                                    }
                                }
                                // Each arm touching the point adds 1.5 * Scale, so one object can
                                // deal up to 3 * Scale when both arms hit.
                                damege += 1.5f * gameObjects[b].Scale;
                            }
                        }
                    }
                }
            }
            if (damege > 0) { return damege; }
            return 0;
        }
        //*************************************************
        //殺傷能力ありのデータを入手！！！！
        //*************************************************/

        //モデル最大数
        public override int get_shot_type()
        {
            // Only one shot type exists, so every shot query below ignores sn and forwards to
            // shot01.
            return 0;
        }
        public override int get_shot_max(int sn)
        {            
            return shot01.get_max();            
        }

        //殺傷能力のデータ入手！
        public override Vector3 get_shot_pos(int sn,int i)
        {
            return shot01.get_pos(i);
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            return shot01.get_hit_size(i);
        }
        public override float get_shot_damage(int sn,int i)
        {
            return shot01.get_damage(i);
        }
        //殺傷能力にダメージ与える時
        public override void hit_shot_damage(int sn,int i, float D)
        {
            shot01.set_damage(i, D);
        }


        //敵そのものにダメージを与える時
        public override void hit_damage(int i, float d)
        {
            // Damage is ignored until the arms are fully out.
            if (gameObjects[i].shot_motion >= 100f)
            {
                gameObjects[i].add_HP(-d);
            }            
        }
        public override Vector4 get_hit_size(int i)
        {
            // A zero hit size is returned while the arms are still extending, and also when i is
            // greater than gameObjectCount.
            if (gameObjects[i].shot_motion < 100) { return Vector4.Zero; }

            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
            {
                return Vector4.Zero;
            }
        }





        //***************************************
        //ビルボード用の描画
        //*************************************
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int i = 0; i < M_MAX; i++)//モデルの数
            {
                int p_cnt = 0;//モデルのパーツカウント
                foreach (InstancedModelPart part in instancedModel[i].ModelParts)//モデルのパーツごと
                {

                    // The instance arrays are shared by every part and only ever grow to the
                    // largest MaxInstances seen.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    //*****************************
                    Effect effect = part.Effect;

                    //****
                    float em_boost = 1f;
                    Vector3 emm = effect.Parameters["EmissiveColor"].GetValueVector3();


                    //射撃の腕
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer)); 


                    int a_mode = 0;
                    // Parts whose emissive colour is longer than 1 are drawn with technique mode
                    // 1. The same mode must be passed to End_tec.
                    if (emm.Length() > em_boost) { a_mode = 1; }
                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), a_mode);

                    //*****************************
                    int offset = 0;
                    while (offset < gameObjectCount)//オブジェの数
                    {
                        // Objects are sent in batches no larger than the part's instance limit.
                        // For example, 70 objects with a limit of 32 draw as 32, 32 and 6.
                        int batchSize = Math.Min(gameObjectCount - offset, part.MaxInstances);
                        for (int num = 0; num < batchSize; num++)
                        {
                            instanceParam0[num].X = gameObjects[offset].Position.X;
                            instanceParam0[num].Y = gameObjects[offset].Position.Y;
                            instanceParam0[num].Z = gameObjects[offset].Position.Z;
                            //
                            if (p_cnt == 0)
                            {
                                // Part 0, the body, grows from 0.2 * Scale at shot_motion 0 to
                                // full Scale at 100. At 50 it is drawn at 0.6 * Scale.
                                instanceParam0[num].W = gameObjects[offset].Scale * (1f - ((100f - gameObjects[offset].shot_motion) / 100f * 0.8f));
                            }
                            if (p_cnt > 0)
                            {
                                // Every later part grows from nothing to full Scale in proportion
                                // to shot_motion. At 50 it is half size.
                                instanceParam0[num].W = gameObjects[offset].Scale * (gameObjects[offset].shot_motion / 100f);

                            }
                            //

                            instanceParam1[num].X = gameObjects[offset].RotateAxis.X;
                            instanceParam1[num].Y = gameObjects[offset].RotateAxis.Y;
                            instanceParam1[num].Z = gameObjects[offset].RotateAxis.Z;
                            instanceParam1[num].W = gameObjects[offset].Rotation;

                            //
                            instanceParam2[num].X = gameObjects[offset].color.X;
                            instanceParam2[num].Y = gameObjects[offset].color.Y;
                            instanceParam2[num].Z = gameObjects[offset].color.Z;

                            // Colour alpha follows the same 0.2 to 1 factor as the body scale, so
                            // objects fade in while they extend.
                            instanceParam2[num].W = gameObjects[offset].color.W * em_boost * (1f - ((100f - gameObjects[offset].shot_motion) / 100f * 0.8f));

                            offset++;
                        }

                        //*********************************
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // The parameter changes are committed before each batch draw so that the
                        // batch uses the arrays just filled.
                        effect.CommitChanges();
                        part.Draw(batchSize);
                    }

                    //*********
                    part.End_tec(a_mode);
                    p_cnt++;
                }
            }
        }
    }
}
