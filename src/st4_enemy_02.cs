/*
 * Drives one enemy type. Each frame it runs every active object through a timed script: a spinning
 * approach, a spin-down, an aimed orbit with a volley attack, a second attack with faster fire,
 * then a retreat. It also handles destruction rewards and shader-instanced drawing. The object
 * owns two shot emitters, registered as separate game components. shot01 is the only set exposed
 * through the get_shot_* queries, while both sets are counted by hit_check. Each object's
 * shot_motion value ramps it in over ten frames. Until it reaches 100, the object takes no damage,
 * has a zero hit size and is drawn shrunken and faded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using InstancePipeline;

namespace jalvaNex
{
    class st4_enemy_02 : CHARACTER_INC
    {
        const int MOD_MAX = 1;   // モデルの数

        /// <summary>
        /// First emitter: fires the attack-1 volleys and the hard-mode spray in attack 2, and backs
        /// every get_shot_* query below.
        /// </summary>
        st4_enemy_02_shot_01 shot01;
        /// <summary>
        /// Second emitter: fires the periodic attack-2 shots and is checked with
        /// hit_check_damage_sord in hit_check.
        /// </summary>
        st4_enemy_02_shot_02 shot02;

        /// <summary>
        /// Degrees in [0, 360], advanced by 4 each update and passed in radians to the shader's
        /// "timer" parameter during drawing, so one wave cycle lasts 90 updates.
        /// </summary>
        float wave_timer;

        /////////////////////////////////////////
        //
        // イニシャライザ
        //
        /////////////////////////////////////////
        public st4_enemy_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            // ID_count is the running tag handed to each new object in set_obj_TP and wraps back
            // to 0 at 30.
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST4/e02/enemy_02";

            shot01 = new st4_enemy_02_shot_01(game, E, AL, Random_Seed);
            // Adding the emitters to Components lets the game update and draw them on their own
            // schedule; this enemy only feeds them new shots.
            this_game.Components.Add(shot01);

            shot02 = new st4_enemy_02_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            // lost_range is passed to each object's Update in UpdateGameObjects.
            damage = 100;
            lost_range = 1.5f;

            DrawOrder = 50;
        }

        /////////////////////////////////////////
        //
        // アンロード
        //
        /////////////////////////////////////////
        protected override void Dispose(bool disposing)
        {
            // The emitters are disposed here because this object created them in its constructor.
            this.shot01.Dispose();
            this.shot02.Dispose();

            base.Dispose(disposing);
        }

        // 特定のサイズかどうか
        public bool get_big_size()
        {
            // Returns true as soon as any active object has Scale 5 or more; with no active
            // objects it returns false.
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].Scale >= 5) return true;
            }

            return false;
        }



        ///////////////////////////////////////
        //
        // オブジェクトをアップデート
        //
        ///////////////////////////////////////
        protected override void UpdateGameObjects()
        {
            // Subtracting 360 instead of resetting keeps the step even: 358 + 4 = 362 becomes 2.
            wave_timer += 4f;
            if (wave_timer > 360f) wave_timer -= 360f;

            // 更新
            int i = 0;
            // i advances only for live objects. After void_obj the same index is checked again, so
            // the loop ends only once Update returns true there or gameObjectCount drops below i.
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    // Always called with stm 1, so shot_motion climbs by 10 per frame toward 100
                    // while the object is alive.
                    shot_motion_update(i, 1);

                    // アクションモード
                    if (gameObjects[i].Position.Z < 0)
                    {
                        // Approach while the object is below Z 0: it spins 2.5° per frame and
                        // closes in with Z = (Z + 0.25) * 0.995. For example, -10 becomes
                        // -9.70125. action_timer is lowered by 1 each of these frames.
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + MathHelper.ToRadians(2.5f));
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.995f;
                        gameObjects[i].action_timer -= 1f;
                    }
                    else
                    {
                        // Once the object reaches Z 0 it is pinned there, so the orbit and retreat
                        // below move it only in X and Y.
                        gameObjects[i].Position.Z = 0;
                    }

                    // アクションタイマー
                    {
                        // Schedule on action_timer, all bounds exclusive. 2–30 slows the spin,
                        // 30–90 slows it faster, 90–120 spins in reverse, 120–540 is attack 1,
                        // 540–860 is attack 2, and above 860 the object retreats. A timer of
                        // exactly 30, 90, 120, 540 or 860 falls in no phase for that frame.
                        float timer = 30f;      // 挿入部

                        float timer_back = 0f;  // 遅延部

                        // 静止
                        if (gameObjects[i].action_timer > 2 && gameObjects[i].action_timer < timer)
                        {
                            gameObjects[i].RotateAxis.Y *= 0.95f;
                        }

                        // 加速移動
                        timer_back = timer;
                        timer += 60;
                        if (gameObjects[i].action_timer > timer_back && gameObjects[i].action_timer < timer)
                        {
                            gameObjects[i].RotateAxis.Y *= 0.9f;
                        }

                        // 反転遅延
                        timer_back = timer;
                        timer += 30;
                        if (gameObjects[i].action_timer > timer_back && gameObjects[i].action_timer < timer)
                        {
                            // During the reverse spin, shot_roll is copied from move_roll every
                            // frame, so the aim starts attack 1 from the heading the object was
                            // placed with.
                            gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y - MathHelper.ToRadians(5f));
                            gameObjects[i].shot_roll = gameObjects[i].move_roll;
                        }

                        // 攻撃１
                        timer_back = timer;
                        timer += 420;
                        if (gameObjects[i].action_timer > timer_back && gameObjects[i].action_timer < timer)
                        {
                            // action_mode acts as an orbit radius around move_target_pos, and 0
                            // leaves the object where it is. move_target_roll gains RollV.Z
                            // degrees per frame. For example, radius 20 at 90° puts the object at
                            // move_target_pos + (-20, 0, 0).
                            if (gameObjects[i].action_mode != 0)
                            {
                                gameObjects[i].move_target_roll += gameObjects[i].RollV.Z;
                                Vector3 add = new Vector3(0, gameObjects[i].action_mode, 0);
                                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_target_roll)));
                                add = add + gameObjects[i].move_target_pos;
                                gameObjects[i].Position = add;
                            }

                            gameObjects[i].RotateAxis.Y *= 0.85f;

                            // all_e.homing is called twice per frame with step 2, turning
                            // shot_roll toward target_pos.
                            for (int j = 0; j < 2; j++)
                                gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 2f);


                            // Muzzle point 6 units along the aim direction; shots and bomb effects
                            // spawn there.
                            Vector3 pos = new Vector3(0,6,0);
                            pos = Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

                            float ss = 90;
                            // shot_timer counts 1..180, then goes 181 → 0, giving a 181-frame
                            // firing cycle within the 420-frame phase.
                            gameObjects[i].shot_timer++;
                            if (gameObjects[i].shot_timer > ss * 2) gameObjects[i].shot_timer = 0;

                            float timer2 = gameObjects[i].action_timer;

                            // The colour follows the phase offset (timer_back is 120 here). Red
                            // rises 0.02 per frame until 440 and then fades 0.01. Green rises only
                            // before 150 or after 500. Blue falls 0.02 until 440 and then rises
                            // 0.01.
                            if (timer2 < timer_back + 320)
                            {
                                gameObjects[i].color.X += 0.02f;
                            }
                            else
                            {
                                gameObjects[i].color.X -= 0.01f;
                            }

                            if (timer2 < timer_back + 30 || timer2 > timer_back + 380)
                            {
                                gameObjects[i].color.Y += 0.01f;
                            }

                            if (timer2 > timer_back + 320)
                            {
                                gameObjects[i].color.Z += 0.01f;
                            }
                            else
                            {
                                gameObjects[i].color.Z -= 0.02f;
                            }

                            // Each channel is clamped to [0, 1]. Attack 2 raises this ceiling to
                            // 2.
                            if (gameObjects[i].color.X > 1f) gameObjects[i].color.X = 1f;
                            if (gameObjects[i].color.Y > 1f) gameObjects[i].color.Y = 1f;
                            if (gameObjects[i].color.Z > 1f) gameObjects[i].color.Z = 1f;

                            if (gameObjects[i].color.X < 0f) gameObjects[i].color.X = 0f;
                            if (gameObjects[i].color.Y < 0f) gameObjects[i].color.Y = 0f;
                            if (gameObjects[i].color.Z < 0f) gameObjects[i].color.Z = 0f;

                            // Shot strength passed to set_obj_2 is 3, or 4 when get_hard() is 1,
                            // plus 2 for Scale 4.5 or more. For example, a hard, Scale-5 object
                            // gives 6.
                            float r = 3;
                            if (all_e.get_hard() == 1) r = 4;

                            if (gameObjects[i].Scale >= 4.5f) r += 2;   // サイズ大きいと攻撃力アップ

                            // In the first 24 frames of each shot_timer cycle, a single shot along
                            // the aim goes out on every action_timer divisible by 8.
                            if (gameObjects[i].shot_timer < 25)
                            {
                                if (gameObjects[i].action_timer % 8 == 0)
                                {
                                    shot01.set_obj_2(gameObjects[i].Position + pos, gameObjects[i].shot_roll + new Vector3(0,0,0), 1.2f, -0.05f, gameObjects[i].color, r);
                                }
                            }

                            if (gameObjects[i].shot_timer > 50 && gameObjects[i].shot_timer < 75)
                            {
                                if (gameObjects[i].action_timer % 8 == 0)
                                {

                                    // j takes only -1 and 1, so shot_timer 51–74 fires a pair at
                                    // ±45° from the aim instead of straight ahead.
                                    for (int j = -1; j < 2; j += 2)
                                    {
                                        shot01.set_obj_2(gameObjects[i].Position + pos, gameObjects[i].shot_roll + new Vector3(0, 0, j * 45), 1.2f, -0.05f, gameObjects[i].color, r);
                                    }
                                }
                            }


                            // A trail effect in the object's current colour is spawned every other
                            // shot_timer frame.
                            if (gameObjects[i].shot_timer % 2 == 0)
                            {
                                // ボムエフェクト
                                all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + pos, 1, 20, new Vector2(1f, 1f), 0.07f, 0.05f, 2f + (float)rnd.NextDouble() * 1.5f, -0.05f, gameObjects[i].color); ;
                            }

                        }

                        // 攻撃２
                        timer_back = timer;
                        timer += 320;
                        if (gameObjects[i].action_timer > timer_back && gameObjects[i].action_timer < timer)
                        {
                            // Same orbit as in attack 1, so the circling continues from the angle
                            // attack 1 left off.
                            if (gameObjects[i].action_mode != 0)
                            {
                                gameObjects[i].move_target_roll += gameObjects[i].RollV.Z;
                                Vector3 add = new Vector3(0, gameObjects[i].action_mode, 0);
                                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_target_roll)));
                                add = add + gameObjects[i].move_target_pos;
                                gameObjects[i].Position = add;
                            }

                            Vector3 pos = new Vector3(0, 6, 0);
                            pos = Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

                            // All four channels climb 0.05 per frame. RGB is capped at 2 and alpha
                            // at 1, so the object brightens past the 1.0 ceiling used in attack 1.
                            gameObjects[i].color += Vector4.One * 0.05f;

                            if (gameObjects[i].color.X > 2.0f) gameObjects[i].color.X = 2.0f;
                            if (gameObjects[i].color.Y > 2.0f) gameObjects[i].color.Y = 2.0f;
                            if (gameObjects[i].color.Z > 2.0f) gameObjects[i].color.Z = 2.0f;
                            if (gameObjects[i].color.W > 1.0f) gameObjects[i].color.W = 1.0f;

                            // Three homing calls at step 0.5 per frame, a slower aim correction
                            // than in attack 1.
                            for (int j = 0; j < 3; j++)
                                gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 0.5f);


                            // The first 90 frames of attack 2 (timer 540–630) fire nothing, while
                            // the object brightens and tracks.
                            if (gameObjects[i].action_timer > timer_back + 90)
                            {
                                if (all_e.get_hard() == 1 && gameObjects[i].action_timer % 15 == 0)
                                {
                                    // Hard mode only: every 15th frame, a shot01 spray is fired
                                    // with a random offset of -70..70° (Next's upper bound is
                                    // exclusive), a randomised speed and a blue-toned colour.
                                    shot01.set_obj(gameObjects[i].Position + pos, gameObjects[i].shot_roll + new Vector3(0, 0, rnd.Next(-70, 71)), 1f + rnd.Next(-2, 5) * 0.25f, 1f + rnd.Next(-3, 3) * 0.2f, new Vector4(0.2f, rnd.Next(3, 8) * 0.1f, 1f, 1f));
                                }

                                if (gameObjects[i].action_timer % 17 == 0)
                                {
                                    // Every 17th frame, shot02 fires from the object's centre, not
                                    // the muzzle, within ±10° of the aim.
                                    shot02.set_obj(gameObjects[i].Position, gameObjects[i].shot_roll + new Vector3(0, 0, rnd.Next(-10, 11)), 2f, 1.35f);
                                }
                            }

                            if (gameObjects[i].action_timer % 1 == 0)
                            {
                                // ボムエフェクト
                                all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + pos, 1, 30, new Vector2(1f, 1f), 0.07f, 0.05f, 2f + (float)rnd.NextDouble() * 1.5f, -0.05f, new Vector4(0.2f, 0.8f, 1.2f, 1)); ;
                            }

                        }

                        // 離脱
                        timer_back = timer;
                        timer += 210;
                        if (gameObjects[i].action_timer > timer_back)
                        {
                            // Velocity.Y drops 0.01 per frame and is rotated by the aim before
                            // being added. The object therefore accelerates away opposite to the
                            // muzzle direction, and the drift keeps growing for as long as it
                            // survives.
                            gameObjects[i].Velocity.Y -= 0.01f;

                            Vector3 Velocity = gameObjects[i].Velocity;
                            Velocity = Vector3.Transform(Velocity, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                            gameObjects[i].Position += Velocity;
                        }
                    }

                    // RollV.X and RollV.Y act as per-frame spin rates on those axes. The Z axis is
                    // taken directly from move_roll in degrees.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

                    gameObjects[i].Rotation = FastMath.NormalizeRotation(gameObjects[i].Rotation + MathHelper.ToRadians(1f));



                    // sin of action_timer in degrees is mapped from [-1, 1] to [0, 1] and then to
                    // [0.5, 1]. The texture scale therefore pulses between half and full over 360
                    // frames.
                    float tex_scale = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1));
                    tex_scale = tex_scale * 0.5f + 0.5f;
                    gameObjects[i].Tex_scale = 0.5f + tex_scale * 0.5f;

                    i++;
                }
                else
                {
                    // Only HP strictly between -9999 and 0 counts as a kill with explosion, item
                    // drop, 5000 points and sound. A removed object with other HP values gets none
                    // of these.
                    if (gameObjects[i].HP < 0 & gameObjects[i].HP > -9999)
                    {
                        set_bom(i);

                        all_e.item.set_obj(gameObjects[i].Position, 50, gameObjects[i].color * 2.5f, 2.5f, 0.7f, 180);
                        all_e.add_score(5000);

                        all_e.se.play_se_bom(1); 
                    }

                    // Removal happens whether or not the reward branch ran. i is deliberately not
                    // advanced afterwards.
                    void_obj(i);
                }
            }

            // Trims the active count when targetObjectCount has been lowered, dropping objects
            // past the new limit.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }


        ///////////////////////////////////////
        //
        // モーションをアップデート
        //
        ///////////////////////////////////////
        private void shot_motion_update(int i, float stm)
        {
            // モーション系
            if (stm > 0)
            {
                // Rises 10 per step. From 0 it reaches 100 exactly; from a value such as 95 it
                // briefly reads 105 before the next call sets it to 100.
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 10;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }
            }
            else
            {
                // Unreached in this file (stm is always 1), but it would fade the value by 2 per
                // frame down to 0.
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


        ///////////////////////////////////////
        //
        // ボムオブジェクト設定
        //
        ///////////////////////////////////////
        public override void set_bom(int i)
        {
            // The base explosion runs first, then an orange burst of bom_ef_3 is added at the same
            // position.
            base.set_bom(i);

            // ボムエフェクト
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4f, 0.6f, new Vector4(1f, 0.4f, 0f, 1));
        }


        /////////////////////////////////////////
        //
        // 目標値を指定してオブジェクトを追加（作る場所、飛ぶ目標地点、目標回転値、サイズ、回転速度）
        //
        /////////////////////////////////////////
        public void set_obj_TP(Vector3 P, Vector3 TP, Vector3 TR, float SCL, float rs, int act, float HP)
        {
            // When every slot up to targetObjectCount is in use, the request is silently dropped.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 rad = new Vector3(0, 0.1f, 0);
                Vector4 add = new Vector4(0, 0, TR.Z + 180, 0);
                Vector3 rs2 = Vector3.Zero;
                // rs2 starts at zero, so this branch always runs and every object is created with
                // rs2 (0, 0, 1). The rs argument is applied separately to RollV.Z below.
                if (rs2.Z == 0) rs2.Z = 1;
                // Objects start pure red (1, 0, 0, 1). The attack phases then shift the colour
                // frame by frame.
                gameObjects[gameObjectCount++].set_obj(P, TP, SCL, rad, add, rs2, new Vector4(1f, 0, 0, 1), ID_count++);
                // ID_count gives 0..29 and then repeats, so tags are shared once more than 30
                // objects have been created.
                if (ID_count >= 30) ID_count = 0;

                // Starting orbit angle in degrees; RollV.Z = rs is the orbit speed in degrees per
                // frame, and act is the orbit radius used in the attack phases.
                gameObjects[gameObjectCount - 1].move_target_roll = TR.Z;

                gameObjects[gameObjectCount - 1].RollV.Z = rs;

                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP);
                // The hit size's X component is 1.5 × the requested scale.
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(SCL * 1.5f, 0, 0, 11095.99f));
            }
        }


        /////////////////////////////////////////
        //
        // 当たり判定
        //
        /////////////////////////////////////////
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Sums the damage that both emitters' shots deal to the probe at P with size H and
            // strength D. Zero means no shot touched it.
            float ret = 0f;

            ret += shot01.hit_check_damage(P, H, D);
            ret += shot02.hit_check_damage_sord(P, H, D);

            return ret;
        }

        // 耐性取得
        public override Vector4 get_resist(int i)
        {
            // The same value is returned for every object index.
            return new Vector4(1, 1, 1, 1);
        }

        // ショット情報
        public override int get_shot_type()
        {
            // Reports a single shot type; the sn arguments below are ignored and every query goes
            // to shot01.
            return 1;
        }

        public override int get_shot_max(int sn)
        {
            return shot01.get_max();
        }

        public override Vector3 get_shot_pos(int sn, int i)
        {
            return shot01.get_pos(i);
        }

        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            return shot01.get_hit_size(i);
        }

        public override float get_shot_damage(int sn, int i)
        {
            return shot01.get_damage(i);
        }

        public override void hit_shot_damage(int sn, int i, float D)
        {
            shot01.set_damage(i, D);
        }


        //////////////////////////////////////////
        ///
        /// オブジェクトにダメージ
        ///
        //////////////////////////////////////////
        public override void hit_damage(int i, float d)
        {
            // While shot_motion is below 100 (the ten-frame ramp-in), damage is replaced by
            // add_HP(0), so the object cannot be hurt.
            if (gameObjects[i].shot_motion < 100)
            {
                gameObjects[i].add_HP(0);
            }
            else
            {
                gameObjects[i].add_HP(-d);
            }
        }

        // 当たり判定サイズ
        public override Vector4 get_hit_size(int i)
        {
            // Returns a zero hit size during the ramp-in, matching hit_damage, so the object
            // cannot be hit then.
            if (gameObjects[i].shot_motion < 100)
            {
                return Vector4.Zero;
            }

            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
            {
                return Vector4.Zero;
            }
        }


        /////////////////////////////////////////
        //
        // シェーダーインスタンシング描画
        //
        /////////////////////////////////////////
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // Draws each model part in batches of up to part.MaxInstances objects. j counts parts
            // within a model: part 0 is the body and later parts are aimed along shot_roll.
            for (int i = 0; i < M_MAX; i++)
            {
                int j = 0;

                foreach (InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    // The parameter arrays only grow, to the largest MaxInstances seen. Stale
                    // entries beyond num_instances stay in them but are not drawn.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;
                    float alpha = 1;

                    // シェーダー側のパラメータにアクセスするハンドル
                    Vector3 eColor = effect.Parameters["EmissiveColor"].GetValueVector3();
                    // wave_timer goes to the shader in radians, so all objects of this type share
                    // one wave phase.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    int ret = 0;
                    // An emissive colour longer than 1 selects the alternate technique via ret,
                    // and the same value must be passed to End_tec.
                    if (eColor.Length() > 1) ret = 1;

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), ret);

                    int num_instances = 0;

                    for (int I = 0; I < gameObjectCount; I += num_instances)
                    {
                        num_instances = Math.Min(gameObjectCount - I, part.MaxInstances);

                        // Fill in a block of instancing parameters.
                        for (int J = 0; J < num_instances; J++)
                        {
                            instanceParam0[J].X = gameObjects[I + J].Position.X;
                            instanceParam0[J].Y = gameObjects[I + J].Position.Y;
                            instanceParam0[J].Z = gameObjects[I + J].Position.Z;

                            instanceParam1[J].X = gameObjects[I + J].RotateAxis.X;
                            instanceParam1[J].Y = gameObjects[I + J].RotateAxis.Y;
                            instanceParam1[J].Z = gameObjects[I + J].RotateAxis.Z;
                            instanceParam1[J].W = gameObjects[I + J].Rotation;

                            if (j == 0)
                            {
                                // Body scale runs from 20 % of Scale at shot_motion 0 to 100 % at
                                // 100. At 50 it is 1 - 0.5 × 0.8 = 0.6 of Scale.
                                instanceParam0[J].W = gameObjects[I + J].Scale * (1 - ((100f - gameObjects[I + J].shot_motion) / 100f) * 0.8f);
                            }

                            if (j > 0)
                            {
                                // Later parts scale linearly with shot_motion, so they are
                                // invisible at 0. Their Z rotation is replaced by the aim angle so
                                // they point where shots go.
                                instanceParam0[J].W = gameObjects[I + J].Scale * (gameObjects[I + J].shot_motion / 100f);

                                instanceParam1[J].Z = MathHelper.ToRadians(gameObjects[I + J].shot_roll.Z);
                            }

                            instanceParam2[J].X = gameObjects[I + J].color.X;
                            instanceParam2[J].Y = gameObjects[I + J].color.Y;
                            instanceParam2[J].Z = gameObjects[I + J].color.Z;

                            // Alpha uses the same 0.2–1 ramp as the body scale, so new objects
                            // fade in as they grow.
                            instanceParam2[J].W = gameObjects[I + J].color.W * alpha * (1 - ((100f - gameObjects[I + J].shot_motion) / 100f) * 0.8f);
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // CommitChanges pushes the new arrays to the effect before each batch is
                        // drawn, because the arrays are reused between batches.
                        effect.CommitChanges();

                        part.Draw(num_instances);
                    }

                    part.End_tec(ret);
                    j++;
                }
            }
        }

    }
}
