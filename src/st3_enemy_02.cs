/*
 * Runs an enemy type through a timed attack cycle keyed on each instance's action_timer. It rises
 * to the play plane, homes in slowly, homes with wave rings, turns sharply, fires for a long
 * stretch, stops and releases its bullets, then spins out with HP set to -9999 so it leaves
 * without exploding. It owns two shot pools: shot01 bullets are tracked by enemy ID, and shot02
 * receives missile fans. Damage and hit size are off until shot_motion reaches 100, which also
 * sets drawn size and alpha. Outside collision and shot queries are forwarded to the pools.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;
//追加


namespace jalvaNex
{
    class st3_enemy_02 : CHARACTER_INC
    {
        

        /// <summary>
        /// Passed to the base constructor as the model count; mod_name[0] fills the only slot.
        /// </summary>
        private const int MOD_MAX = 1;

        //-------------------------------
        //敵の武器
        //-------------------------------
        st3_enemy_02_shot_01 shot01;
        /// <summary>
        /// shot01 is addressed per enemy ID (set_pos_ID, shot_ID, void_ID), while shot02 only
        /// receives missile spawns and the target position.
        /// </summary>
        st3_enemy_02_shot_02 shot02;
        /// <summary>
        /// Phase angle in degrees that advances 4 per frame and drops by 360 once past 360. The
        /// draw code passes it to the shader in radians.
        /// </summary>
        float wave_timer = 0;



        //-----------------------------------------
        //初期化
        //-----------------------------------------
        public st3_enemy_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            // Next ID for a spawned enemy; set_obj_TP cycles it through 0..29.
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST3/e02/enemy_02";
            shot01 = new st3_enemy_02_shot_01(game, E, AL, Random_Seed);
            // Both pools are separate game components that update and draw on their own; this
            // class disposes them.
            Game.Components.Add(shot01);
            shot02 = new st3_enemy_02_shot_02(game, E, AL, Random_Seed);
            Game.Components.Add(shot02);
            damage = 100;

            this.DrawOrder = 50;

        }


        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            base.Dispose(disposing);

        }


        //-----------------------------------------
        //移動
        //-----------------------------------------
        protected override void UpdateGameObjects()
        {
            wave_timer += 4.0f;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }


            // Same compaction loop as the shot pools: i advances only for survivors, because
            // void_obj moves the last live enemy into slot i.
            for (int i = 0; i < gameObjectCount; )
            {

                // lost_range comes from the base class. A false return sends the enemy to the
                // removal branch.
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    //攻撃前は小さくする
                    shot_motion_update(i, 1);

                    //上昇と停止時
                    if (gameObjects[i].Position.Z < 0)
                    {
                        // Below the plane the enemy spins and rises. Adding 0.25 then multiplying
                        // by 0.995 brings Z toward 0: -10 becomes -9.70125. action_timer is
                        // decremented on each of these frames.
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation
                            (gameObjects[i].RotateAxis.Y + MathHelper.ToRadians(2.5f));
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.995f;
                        gameObjects[i].action_timer--;

                        for (int p = 0; p < 1; p++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 2.0f);
                        }

                    }
                    else
                    {
                        // Once Z is at or above 0 it is pinned to 0.
                        gameObjects[i].Position.Z = 0;
                    }


                    //低速ホーミング
                    float s = 30;
                    float sh = 0;
                    // Phases are back-to-back action_timer windows built by adding to s. Their
                    // bounds are exclusive, so a timer exactly on a boundary (30, 90, 120, …) is
                    // in no phase. In this first window the enemy is pulled toward move_target_pos
                    // by a pull that weakens as the timer rises: the offset shrinks by 1.8% at 3
                    // and by 1% at 15.
                    if (gameObjects[i].action_timer > 2 && gameObjects[i].action_timer < s)
                    {
                        gameObjects[i].RotateAxis.Y *= 0.95f;
                        gameObjects[i].Position -= gameObjects[i].move_target_pos;
                        gameObjects[i].Position *= (1 - 0.02f * ((s - gameObjects[i].action_timer) / s));
                        gameObjects[i].Position += gameObjects[i].move_target_pos;
                        for (int p = 0; p < 1; p++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 2.0f);
                        }
                    }

                    //ホーミング
                    sh = s;
                    s += 60;
                    // Timer 30 to 90: homing at rate 2, with a wave ring every 25 ticks, so at 50
                    // and 75.
                    if (gameObjects[i].action_timer > sh && gameObjects[i].action_timer < s)
                    {
                        for (int p = 0; p < 1; p++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 2.0f);
                        }
                        gameObjects[i].RotateAxis.Y *= 0.9f;

                        if (gameObjects[i].action_timer % 25 == 0)
                        {
                            all_e.wave.set_obj(gameObjects[i].Position, 60, 6.0f, 0.3f, new Vector4(0.2f, 1.0f, 1.0f, 1));
                        }

                    }

                    //プレイヤー自機の方向へ向く
                    sh = s;
                    s += 30;
                    // Timer 90 to 120: two homing steps at rate 4 per frame turn the enemy
                    // quickly. shot_roll copies the heading so the later fans aim along it.
                    if (gameObjects[i].action_timer > sh && gameObjects[i].action_timer < s)
                    {
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                            gameObjects[i].RotateAxis.Y - MathHelper.ToRadians(5));
                        for (int p = 0; p < 2; p++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 4.0f);
                        }
                        gameObjects[i].shot_roll = gameObjects[i].move_roll;
                    }



                    //全方位スターレイザー
                    sh = s;
                    // Firing window from 120 to 420, cut to 120 to 320 when get_hard() is 1.
                    s += 300;
                    if (all_e.get_hard() == 1)
                    {
                        s -= 100;
                    }
                    if (gameObjects[i].action_timer > sh && gameObjects[i].action_timer < s)
                    {
                        //低速ホーミング
                        gameObjects[i].RotateAxis.Y *= 0.85f;

                        for (int p = 0; p < 1; p++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 1.5f);
                        }
                        gameObjects[i].shot_roll = gameObjects[i].move_roll;


                        int H = 10;
                        if (all_e.get_hard() == 1)
                        {
                            H = 9;
                        }
                        // While shot01.sort_one for this ID is below 100, a volley fires every H
                        // ticks: four bullets at -90, -30, 30 and 90 degrees from the heading.
                        if (shot01.sort_one(gameObjects[i].ID) < 100 && gameObjects[i].action_timer % H == 0)
                        {
                            for (int n = 0; n < 4; n++)
                            {
                                Vector3 v = gameObjects[i].move_roll + new Vector3(0, 0, -90 + n * 60);
                                Vector3 p = new Vector3(0, 4, 0);
                                // move_roll.Z is in degrees in this class. The (0,4,0) offset is
                                // turned by each bullet's angle, so at -90 it becomes (4,0,0).
                                p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(v.Z)));
                                shot01.set_obj(gameObjects[i].ID, gameObjects[i].Position + p, v, 1.0f);
                            }
                        }


                        //全弾ミサイル型
                        int M = 90;
                        // Missile fans start M ticks into the window: 90 normally, at once on
                        // hard.
                        if (all_e.get_hard() == 1)
                        {
                            M = 0;
                        }
                        if (gameObjects[i].action_timer >= sh + M)
                        {
                            // Fan interval: 150 ticks, or 90 on hard.
                            int H2 = 150;
                            if (all_e.get_hard() == 1)
                            {
                                H2 = 90;
                            }
                            if ((gameObjects[i].action_timer - sh + M) % H2 == 0)
                            {
                                int max = 3;
                                if (all_e.get_hard() == 1)
                                {
                                    max = 5;
                                }
                                // n takes every second value from -max to max. With max 3 the
                                // angles added to shot_roll are -240, -200, -160 and -120 degrees,
                                // centred on -180. With max 5, -280 and -80 are added, giving six
                                // missiles.
                                for (int n = -max; n < max + 1; n += 2)
                                {
                                    shot02.set_obj(gameObjects[i].Position,
                                        gameObjects[i].shot_roll + new Vector3(0, 0, -180 + 20 * n), 1.7f, 0.6f);
                                }
                            }
                        }
                    }




                    //行動を停止して終了する
                    sh = s;
                    s += 100;
                    // Stop phase of 100 ticks. Homing slows to rate 1 for the first 30 ticks,
                    // shot01 gets shot_ID once at sh + 30, and after sh + 40 the enemy drifts 0.15
                    // per tick along negative Y, rotated by its heading.
                    if (gameObjects[i].action_timer > sh && gameObjects[i].action_timer < s)
                    {
                        if (gameObjects[i].action_timer < sh + 30)
                        {
                            for (int p = 0; p < 2; p++)
                            {
                                gameObjects[i].move_roll =
                                    all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 1.0f);
                            }
                        }

                        if (gameObjects[i].action_timer == sh + 30)
                        {
                            shot01.shot_ID(gameObjects[i].ID);
                        }


                        if (gameObjects[i].action_timer > sh + 40)
                        {
                            Vector3 H = new Vector3(0, -0.15f, 0);
                            H = Vector3.Transform(H, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                            gameObjects[i].Position += H;
                        }

                    }

                    sh = s;
                    s += 30;
                    // Final 30 ticks: spin of -15 degrees per tick and a wave ring every 10 ticks.
                    // At s - 5, HP becomes -9999, which the removal branch below excludes from
                    // explosion, score and ID cleanup.
                    if (gameObjects[i].action_timer > sh && gameObjects[i].action_timer < s)
                    {
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                            gameObjects[i].RotateAxis.Y + MathHelper.ToRadians(-15f));
                        if (gameObjects[i].action_timer % 10 == 0)
                        {
                            all_e.wave.set_obj(gameObjects[i].Position, 60, 4.0f, 0.3f, new Vector4(0.2f, 1.0f, 1.0f, 1));
                        }
                        if (gameObjects[i].action_timer == s - 5)
                        {
                            gameObjects[i].HP = -9999;
                        }

                    }


                    // X and Y accumulate RollV, Z is set from the heading in degrees, and Rotation
                    // advances 1 degree per frame.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(
                        (MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                    gameObjects[i].Rotation = FastMath.NormalizeRotation(
                        gameObjects[i].Rotation + MathHelper.ToRadians(1));

                    // Tex_scale swings between 0.5 and 1 on a sine of action_timer in degrees: 1
                    // at timer 90, 0.5 at 270.
                    float s1 = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1));
                    s1 = s1 * 0.5f + 0.5f;
                    gameObjects[i].Tex_scale = 0.5f + 0.5f * s1;


                    // Every frame shot01 gets this enemy's position and orientation, keyed by its
                    // ID.
                    shot01.set_pos_ID(gameObjects[i].ID, gameObjects[i].Position, gameObjects[i].RotateAxis);

                    // Every live enemy passes the same target_pos, so shot02 ends up with that
                    // value.
                    shot02.set_target_pos(target_pos);

                    i++;
                }
                else
                {
                    //爆発
                    if (gameObjects[i].HP < 0 & gameObjects[i].HP >-9999)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 45, new Vector4(1.2f, 0.6f, 0.2f, 1), 2.5f, 0.7f, 180);
                        all_e.add_score(5000);

                        all_e.se.play_se_bom(1);
                        all_e.wave.set_obj(gameObjects[i].Position, 40, 6.0f, 0.5f, new Vector4(2.5f, 0.4f, 0.2f, 1));

                        //ID削除
                        shot01.void_ID(gameObjects[i].ID);

                    }


                    // void_obj moves the last live enemy into slot i, so i stays put.
                    void_obj(i);

                }
            }

            // If targetObjectCount has been lowered, the live count is trimmed to it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        //ショットの出現状態
        private void shot_motion_update(int i, float stm)
        {
            // With stm above 0, shot_motion rises 10 per call and snaps to 100 once it is no
            // longer below 100. Otherwise it falls by 2 toward 0. UpdateGameObjects always passes
            // 1, so starting from 0 it reaches 100 after ten frames.
            if (stm > 0)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 10;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }
            }

            if (stm <= 0)
            {
                if (gameObjects[i].shot_motion > 0)
                {
                    gameObjects[i].shot_motion -= 2;
                }
                else
                {
                    gameObjects[i].shot_motion = 0;
                }
            }
        }




        //----------------------------------
        //爆発エフェクト
        //----------------------------------
        public override void set_bom(int i)
        {

            // Adds a red burst on bom_ef_3 on top of the base class explosion.
            base.set_bom(i);

            //赤爆発
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25,
                4.0f, 0.6f,
                new Vector4(1, 0.4f, 0.0f, 1));


        }





        //----------------------
        //-----------------------------------------
        //新しいオブジェクトの設定
        //Pにオブジェクトの出現位置
        //-----------------------------------------
        public void set_obj_TP(Vector3 P, Vector3 TP, int act)
        {
            // Spawns an enemy at P with target TP and action mode act if the pool has room. Its ID
            // comes from ID_count, which wraps after 29. Before the first set_pos_ID, shot01
            // receives set_ID_timer(ID, 0) and void_shot_ID_count for that ID.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 S = new Vector3(0, 0.1f, 0);
                Vector4 R = new Vector4(0, 0, 180, 0);
                Vector3 v = new Vector3(0, 0, 0);

                gameObjects[gameObjectCount++].set_obj(P, TP, 2.5f, S, R, v,
                    new Vector4(1, 1, 1, 1), ID_count);
                shot01.set_ID_timer(ID_count, 0);
                shot01.void_shot_ID_count(ID_count);

                shot01.set_pos_ID(ID_count, gameObjects[gameObjectCount - 1].Position, gameObjects[gameObjectCount - 1].RotateAxis);
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;

                // HP is 7000 plus 1500 per difficulty step, times 1.4 on hard. Difficulty 2 on
                // hard gives (7000 + 3000) * 1.4 = 14000.
                float H = 7000 + (all_e.get_dif() * 1500);
                if (all_e.get_hard() == 1)
                {
                    H *= 1.4f;
                }
                gameObjects[gameObjectCount - 1].set_HP(H);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3.0f, 0, 0, 11095.99f));
            }
        }


        //------------------------------------
        //敵弾に対する当たり判定
        //------------------------------------
        //空判定
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Adds the damage both shot pools report for the same probe; this sum is what
            // hit_check returns.
            float d = 0;

            d+=shot01.hit_check_damage(P, H, D);
            d+=shot02.hit_check_damage_sord(P, H, D);

            return d;

        }




        //----------------------
        public override int get_shot_type()
        {
            return 1;

        }

        //敵弾のマックス数を返す
        public override int get_shot_max(int sn)
        {
            // sn is ignored here and in the next queries: max, position, hit size, damage and
            // damage updates all go to shot01 only.
            return shot01.get_max();
        }

        //ポジションを返す
        public override Vector3 get_shot_pos(int sn, int i)
        {

            return shot01.get_pos(i);
        }

        //判定情報を返す
        public override Vector4 get_shot_hit_size(int sn, int i)
        {

            return shot01.get_hit_size(i);
        }

        //威力を返す
        public override float get_shot_damage(int sn, int i)
        {
            return shot01.get_damage(i);
        }

        //当たった時のダメージの変化
        public override void hit_shot_damage(int sn, int i, float D)
        {
            shot01.set_damage(i, D);
        }

        //ダメージ
        public override void hit_damage(int i, float d)
        {
            // Damage is ignored until shot_motion reaches 100; add_HP(0) leaves HP as it is.
            if (gameObjects[i].shot_motion < 100)
            {
                gameObjects[i].add_HP(0);

            }
            else
            {
                gameObjects[i].add_HP(-d);
            }
        }

        //描画判定情報を返す
        public override Vector4 get_hit_size(int i)
        {
            //攻撃姿勢時には判定が消える
            if (gameObjects[i].shot_motion < 100)
            {
                // Returns a zero hit size while shot_motion is below 100, so callers get no
                // collision area during those frames.
                return Vector4.Zero;
            }

            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }






        //-----------------------------------------
        //描画
        //-----------------------------------------
        protected override void DrawGameObjectsWithShaderInstancing()
        {

            // mp counts the model parts. Part 0 is drawn at 20% of Scale when shot_motion is 0 and
            // at full Scale at 100. Later parts grow from nothing to full Scale as shot_motion
            // goes from 0 to 100.
            for (int n = 0; n < M_MAX; n++)
            {


                //エフェクトにより描画を変える
                int mp = 0;
                foreach (InstancedModelPart part in instancedModel[n].ModelParts)
                {
                    // Ensure instancing buffer is big enough for the number of instances we were asked to draw.
                    // The usual MaxInstances=1024 should be enough for most possibilities.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    // Set the shader parameters
                    Effect effect = part.Effect;

                    // Stays 1, so alpha depends only on shot_motion.
                    float color_scale = 1.0f;

                    // If EmissiveColor is longer than 1, the part uses technique block 1 in
                    // Begin_tec and End_tec, otherwise block 0. For example (1,1,0) has length
                    // about 1.41 and uses block 1.
                    Vector3 ev = effect.Parameters["EmissiveColor"].GetValueVector3();




                    //合成シェーダ切り替え
                    //通常の光 発射光
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    int block = 0;
                    if (ev.Length() > 1)
                    {
                        block = 1;
                    }
                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), block);






                    // Same batching as the shot pools: at most MaxInstances enemies per Draw call,
                    // with start moving through the live range.
                    int start = 0;
                    while (start < gameObjectCount)
                    {
                        int len = Math.Min(gameObjectCount - start, part.MaxInstances);

                        for (int i = 0; i < len; i++)
                        {
                            instanceParam0[i].X = gameObjects[start].Position.X;
                            instanceParam0[i].Y = gameObjects[start].Position.Y;
                            instanceParam0[i].Z = gameObjects[start].Position.Z;

                            if (mp == 0)
                            {
                                instanceParam0[i].W = gameObjects[start].Scale * (1 - ((100 - gameObjects[start].shot_motion) / 100) * 0.8f);
                                
                            }
                            if (mp > 0)
                            {
                                instanceParam0[i].W = gameObjects[start].Scale * (gameObjects[start].shot_motion / 100);
                            }

                            instanceParam1[i].X = gameObjects[start].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[start].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[start].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[start].Rotation;

                            instanceParam2[i].X = gameObjects[start].color.X;
                            instanceParam2[i].Y = gameObjects[start].color.Y;
                            instanceParam2[i].Z = gameObjects[start].color.Z;
                            instanceParam2[i].W = gameObjects[start].color.W;

                            // Alpha drops to 20% when shot_motion is 0 and is full at 100,
                            // matching part 0's scale.
                            instanceParam2[i].W *= color_scale * (1 - ((100 - gameObjects[start].shot_motion) / 100) * 0.8f);


                            start++;

                        }

                        // Set the instancing parameters on the effect.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();

                        part.Draw(len);

                    }
                    // End_tec takes the same block that was passed to Begin_tec.
                    part.End_tec(block);


                    mp++;

                }
            }


        }





    }
}
