/*
 * Runs one enemy type through a fixed script timed by each instance's action_timer. For the first
 * 60 ticks it is pulled toward move_target_pos. Up to 120 it fires bursts and opens its
 * shot_motion. Up to 180 it steers, by homing or by easing to move_target_roll. Up to 360 it
 * speeds up along its heading and fires shot01 every 15 ticks, and after that it keeps speeding
 * up. It owns two shot pools that run as their own game components; hit checks and the shot
 * queries are passed to them by the index sn (0 or 1). shot_motion also links damage and drawing:
 * a closed shot_motion cuts the damage taken, and it sets how big each model part is drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

namespace jalvaNex
{
    //ハンモック
    class st2_enemy_01 : CHARACTER_INC
    {
        //モデル最大数
        const int MOD_MAX = 1;

        /// <summary>
        /// Aimed pool: it gets target_pos every update and fires during the third phase; shot02 is
        /// the spread burst of the first reaction.
        /// </summary>
        st2_enemy_01_shot_01 shot01;
        st2_enemy_01_shot_02 shot02;

        //**********

        public st2_enemy_01(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            //ID
            ID = id;
            ID_count = 0;

            // Only slot 0 is filled, because MOD_MAX is 1.
            mod_name[0] = "MODEL/ENEMY/ST2/e01/enemy_01";

            shot01 = new st2_enemy_01_shot_01(game, E, AL, Random_Seed);
            // Adding the pools to Components lets the game update and draw them apart from this
            // class; Dispose below disposes them along with the enemy.
            this_game.Components.Add(shot01);

            shot02 = new st2_enemy_01_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            damage = 100;

            DrawOrder = 50;
        }

        //**********

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            base.Dispose(disposing);
        }

        //**********

        //クラス個別更新
        protected override void UpdateGameObjects()
        {
            // The aim point is refreshed before the loop, so any shot01 shots fired this frame use
            // this frame's target.
            shot01.set_target_pos(target_pos);

            int i = 0;
            // i only moves forward on the live branch; after void_obj the same slot i is checked
            // again.
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    float tm;
                    tm = 60.0f;

                    //動き
                    float tm_base = 0.0f;

                    // Pulls the offset from move_target_pos in by a factor that falls with time:
                    // at timer 0 it is scaled by 0.915, at 30 by 0.9575, and it nears 1 as the
                    // timer nears 60.
                    if (gameObjects[i].action_timer < tm)
                    {
                        //機体座標をグローバルに幾分戻す
                        gameObjects[i].move_roll.Z = 180;
                        gameObjects[i].Position -= gameObjects[i].move_target_pos;
                        gameObjects[i].Position *= 1.0f - 0.085f * ((tm - gameObjects[i].action_timer) / tm);
                        gameObjects[i].Position += gameObjects[i].move_target_pos;
                    }

                    //一回目反応
                    tm_base = tm;
                    // Each phase window is open at both ends, so this one runs for 60 < timer <
                    // 120.
                    tm += 60.0f;
                    if (gameObjects[i].action_timer > tm_base && gameObjects[i].action_timer < tm)
                    {
                        // Given the outer window, this only passes at timer 70 (in (60,75] and a
                        // multiple of 10), so the burst fires once.
                        if (gameObjects[i].action_timer >= tm_base && gameObjects[i].action_timer <= tm_base + 15.0f && gameObjects[i].action_timer % 10.0f == 0.0f)
                        {
                            Vector4 col = new Vector4(0.0f, 1.0f, 0.3f, 1.0f);
                            // Mode 0 bursts are blue; every other mode stays green.
                            if (gameObjects[i].action_mode == 0) col = new Vector4(0.0f, 0.3f, 1.0f, 1.0f);
                            all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 30.0f, 2.2f, 0.4f, col);

                            // The spread shot only fires when get_hard() returns exactly 1.0.
                            if (all_e.get_hard() == 1.0f)
                            {
                                // w takes -3 to 2, so six shots leave at Z angles of -180, -120,
                                // -60, 0, 60 and 120 degrees, one every 60 degrees around the
                                // enemy.
                                for (float w = -3.0f; w < 3.0f; w++)
                                {
                                    shot02.set_obj(gameObjects[i].Position, new Vector3(0.0f, 0.0f, 60.0f * w), 40.0f, 1.5f, 0.25f, col);
                                }
                            }
                        }
                        // Matches timer 75, 80 and 85.
                        if (gameObjects[i].action_timer > tm_base + 10.0f && gameObjects[i].action_timer < tm - 30.0f && gameObjects[i].action_timer % 5.0f == 0.0f)
                        {
                            all_e.tex_st2.set_text_flg(0, gameObjects[i].Position, Vector3.One);
                        }
                        // From timer 91 to 119 shot_motion grows 4 per tick, so starting from 0 it
                        // reaches 60 at timer 105 and stops at 100.
                        if (gameObjects[i].action_timer > tm_base + 30.0f)
                        {
                            shot_motion_update(i, 1.0f);
                        }

                        //エフェクト
                        if (gameObjects[i].action_timer % 8.0f == 0.0f)
                        {
                            // rnd.Next(0, 6) gives 0 to 5, so the random flag index is 6 to 11.
                            all_e.tex_st2.set_text_flg(6 + rnd.Next(0, 6), gameObjects[i].Position, Vector3.One * 1.02f);
                        }
                    }

                    //二回目反応
                    tm_base = tm;
                    // Second window: 120 < timer < 180.
                    tm += 60.0f;
                    if (gameObjects[i].action_timer > tm_base && gameObjects[i].action_timer < tm)
                    {
                        // Drift of 0.12 along local -Y, turned by the heading in degrees; with
                        // move_roll.Z at 180 this becomes (0, +0.12, 0).
                        Vector3 vv = new Vector3(0, -0.12f, 0);
                        vv = Vector3.Transform(vv,
                            (Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z))));
                        gameObjects[i].Position += vv;
                        // Velocity loses 0.5% each tick here, which lowers the speed the third
                        // phase starts from.
                        gameObjects[i].Velocity *= 0.995f;

                        if (gameObjects[i].action_mode == 0)
                        {
                            // homing runs twice per tick, which doubles the turn of its 1.5 step.
                            for (int k = 0; k < 2; k++)
                            {
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position,
                                    gameObjects[i].move_roll, target_pos, 1.5f);
                            }
                        }
                        if (gameObjects[i].action_mode == 1)
                        {
                            // Eases the heading toward move_target_roll, closing 10% of the gap
                            // per tick: from 180 toward 90 it goes 180, then 171, then 162.9.
                            gameObjects[i].move_roll.Z -= gameObjects[i].move_target_roll;
                            gameObjects[i].move_roll.Z *= 0.9f;
                            gameObjects[i].move_roll.Z += gameObjects[i].move_target_roll;
                        }

                        // Shots take the heading as it stands at the end of this phase.
                        gameObjects[i].shot_roll = gameObjects[i].move_roll;
                    }

                    //三回目反応
                    tm_base = tm;
                    // Third window: 180 < timer < 360.
                    tm += 180.0f;
                    if (gameObjects[i].action_timer > tm_base && gameObjects[i].action_timer < tm)
                    {
                        // Speed is raised by 0.10 while it is below 0.10, then by 0.015 per tick
                        // until it passes 0.35; for example 0.05 becomes 0.15, then 0.165, and so
                        // on.
                        if (gameObjects[i].Velocity.Y < 0.10f) gameObjects[i].Velocity.Y += 0.10f;
                        else if (gameObjects[i].Velocity.Y < 0.35f) gameObjects[i].Velocity.Y += 0.015f;

                        // The local velocity is turned by the heading, so the enemy flies along
                        // move_roll.Z.
                        Vector3 vv = gameObjects[i].Velocity;
                        vv = Vector3.Transform(vv,
                            (Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z))));
                        gameObjects[i].Position += vv;

                        // Fires at each multiple of 15 inside the window; the color depends on
                        // mode 0 or 1.
                        if (gameObjects[i].action_timer % 15.0f == 0.0f)
                        {
                            if (gameObjects[i].action_mode == 0) shot01.set_obj(gameObjects[i].Position, gameObjects[i].move_roll, 1.0f, new Vector4(0.2f, 0.5f, 1.5f, 0.8f));
                            if (gameObjects[i].action_mode == 1) shot01.set_obj(gameObjects[i].Position, gameObjects[i].move_roll, 1.0f, new Vector4(0.2f, 1.5f, 0.5f, 0.8f));
                        }
                    }

                    //四回目反応
                    tm_base = tm;
                    // This last phase has no end. Speed grows by 0.02 per tick up to a cap near
                    // 0.8.
                    if (gameObjects[i].action_timer > tm_base)
                    {
                        if (gameObjects[i].Velocity.Y < 0.80f) gameObjects[i].Velocity.Y += 0.020f;

                        Vector3 vv = gameObjects[i].Velocity;
                        vv = Vector3.Transform(vv,
                            (Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z))));
                        gameObjects[i].Position += vv;
                    }

                    //回転
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The Z axis is not summed each tick: it is taken straight from the heading,
                    // in degrees turned to radians.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(
                        MathHelper.ToRadians(gameObjects[i].move_roll.Z));
                    // The model spins by 1 degree per tick.
                    gameObjects[i].Rotation = FastMath.NormalizeRotation(
                        gameObjects[i].Rotation + MathHelper.ToRadians(1.0f));

                    //テクスチャサイズ
                    float vect = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1.0f));
                    // The sine of the timer in degrees is mapped to 0..1, so Tex_scale swings
                    // between 0.5 and 1.0 with a period of 360 ticks.
                    vect = vect * 0.5f + 0.5f;
                    gameObjects[i].Tex_scale = 0.5f + 0.5f * vect;

                    i++;
                }
                else
                {
                    //死亡時
                    if (gameObjects[i].HP < 0)
                    {
                        // Calls this class's set_bom, which adds an orange burst to the base
                        // explosion.
                        set_bom(i);

                        //アイテム出す候補
                        all_e.item.set_obj(gameObjects[i].Position, 30, new Vector4(0.2f, 0.7f, 1.0f, 1.0f), 2.5f, 0.7f, 180);

                        //得点加算
                        all_e.add_score(1000);

                        //効果音
                        all_e.se.play_se_bom(1);

                        //画面エフェクト
                        all_e.tex_st2.set_text_flg(1, gameObjects[i].Position, Vector3.One);
                        // Same random 6 to 11 flag range as in flight, drawn slightly larger.
                        all_e.tex_st2.set_text_flg(6 + rnd.Next(0, 6),
                            gameObjects[i].Position, Vector3.One * 1.08f);
                    }

                    //オブジェクト削除
                    void_obj(i);
                }
            }

            // If targetObjectCount has been lowered, the instances past it are cut off.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        //shot_motion更新
        void shot_motion_update(int i, float stm)
        {
            // A positive stm opens by 4 per tick up to 100. Any other value closes by 2 per tick
            // down to 0. The only call passes 1.0.
            if (stm > 0.0f)
            {
                if (gameObjects[i].shot_motion < 100) gameObjects[i].shot_motion += 4;
                else gameObjects[i].shot_motion = 100;
            }
            else
            {
                if (gameObjects[i].shot_motion > 0) gameObjects[i].shot_motion -= 2;
                else gameObjects[i].shot_motion = 0;
            }
        }

        //死ぬ時の演出
        public override void set_bom(int i)
        {
            // Base explosion first; this class then adds an extra orange burst at the same
            // position.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4.0f, 0.6f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }

        //構築（TP追加）
        public void set_obj_TP(Vector3 P, Vector3 TP, int act, float tr)
        {
            // When the pool is full the request is dropped without any notice.
            if (gameObjectCount < targetObjectCount)
            {
                // Starts with upward speed 0.1, heading 180 degrees, and a random Y spin rate in
                // [-7.5, 7.5).
                Vector3 velocity = new Vector3(0, 0.1f, 0);
                Vector4 m_roll = new Vector4(0, 0, 180, 0);
                Vector3 m_v = new Vector3(0, ((float)rnd.NextDouble() - 0.5f) * 15.0f, 0);
                gameObjects[gameObjectCount++].set_obj(P, TP, 2.5f, velocity,
                        m_roll, m_v,
                        new Vector4(1.0f, 1.0f, 1.0f, 1.0f), ID_count++); ;
                // ID_count wraps, so instances get IDs 0 to 29 in turn.
                if (ID_count >= 30) ID_count = 0;

                //行動パターン
                gameObjects[gameObjectCount - 1].action_mode = act;

                //HP関連
                float shp = 1000 + all_e.get_dif() * 500;
                // HP grows with difficulty: get_dif() of 2 gives 1000 + 2*500 = 2000.
                gameObjects[gameObjectCount - 1].set_HP(shp);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3, 0, 0, 10550.5f));

                //移動
                gameObjects[gameObjectCount - 1].move_target_roll = tr;
            }
        }

        //攻撃判定を呼ぶ場合
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // The damage both shot pools deal to the probe (P, H, D) is added together.
            float r = 0.0f;

            r += shot01.hit_check_damage(P, H, D);
            r += shot02.hit_check_damage(P, H, D);

            return r;
        }

        //属性耐性
        public override Vector4 get_resist(int i)
        {
            return new Vector4(1, 1, 1, 1);
        }

        //**********
        //攻撃取得

        //攻撃タイプ
        public override int get_shot_type()
        {
            return 2;
        }

        //存在数
        public override int get_shot_max(int sn)
        {
            // sn 0 maps to shot01 and sn 1 to shot02. Any other sn gets a zero or empty result,
            // and for hit_shot_damage nothing is done.
            if (sn == 0) return shot01.get_max();
            if (sn == 1) return shot02.get_max();

            return 0;
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0) return shot01.get_pos(i);
            if (sn == 1) return shot02.get_pos(i);

            return Vector3.Zero;
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0) return shot01.get_hit_size(i);
            if (sn == 1) return shot02.get_hit_size(i);

            return Vector4.Zero;
        }
        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0) return shot01.get_damage(i);
            if (sn == 1) return shot02.get_damage(i);

            return 0;
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0) shot01.set_damage(i, D);
            if (sn == 1) shot02.set_damage(i, D);
        }

        //ダメージ
        public override void hit_damage(int i, float d)
        {
            // While shot_motion is below 60 only 70% of the damage lands, so 100 damage takes off
            // 70 HP. After that the full amount lands.
            if (gameObjects[i].shot_motion < 60)
            {
                gameObjects[i].add_HP(-d * 0.7f);
            }
            else
            {
                gameObjects[i].add_HP(-d * 1.0f);
            }
        }

        //ヒットサイズ
        public override Vector4 get_hit_size(int i)
        {
            // An index above gameObjectCount returns Vector4.Zero.
            if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }

        //描画

        //インスタンス描画
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int mi = 0; mi < M_MAX; mi++)
            {
                int tdi = 0;
                foreach (InstancedModelPart part in instancedModel[mi].ModelParts)
                {
                    // The shared parameter arrays grow to the largest batch any part takes; they
                    // never shrink.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect tde = part.Effect;

                    float fr = 1.0f;

                    // Parts whose emissive color has a length above 1 are drawn with flag 1, and
                    // the same flag is given to Begin_tec and End_tec.
                    Vector3 ecol = tde.Parameters["EmissiveColor"].GetValueVector3();
                    int ef = 0;
                    if (ecol.Length() > 1.0f) ef = 1;

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), ef);
                    int count = 0;
                    while (count < gameObjectCount)
                    {
                        // Instances are sent in batches of at most MaxInstances per Draw call.
                        int instanceCount = Math.Min(gameObjectCount - count, part.MaxInstances);
                        for (int i = 0; i < instanceCount; i++)
                        {
                            instanceParam0[i].X = gameObjects[count].Position.X;
                            instanceParam0[i].Y = gameObjects[count].Position.Y;
                            instanceParam0[i].Z = gameObjects[count].Tex_scale;
                            if (tdi == 0)
                            {
                                // The first part is drawn at Scale*(2 - shot_motion/100): double
                                // size when closed, normal size at 100. At shot_motion 60 it is
                                // 1.4 times Scale.
                                instanceParam0[i].W = gameObjects[count].Scale * (1.0f + ((100 - gameObjects[count].shot_motion) / 100.0f));
                            }
                            if (tdi > 0)
                            {
                                // The other parts grow with shot_motion/100 and are drawn at size
                                // zero while it is 0; at 60 they are 0.6 times Scale.
                                instanceParam0[i].W = gameObjects[count].Scale * ((gameObjects[count].shot_motion) / 100.0f);
                            }

                            instanceParam1[i].X = gameObjects[count].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[count].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[count].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[count].Rotation;

                            instanceParam2[i].X = gameObjects[count].color.X;
                            instanceParam2[i].Y = gameObjects[count].color.Y;
                            instanceParam2[i].Z = gameObjects[count].color.Z;
                            // fr is 1, so alpha passes through as it is.
                            instanceParam2[i].W = gameObjects[count].color.W * fr;

                            count++;
                        }
                        tde.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        tde.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        tde.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // Sends the changed arrays to the effect that is already running, so the
                        // Draw that follows renders this batch.
                        tde.CommitChanges();

                        part.Draw(instanceCount);
                    }
                    part.End_tec(ef);

                    tdi++;
                }
            }
        }
    }
}
