/*
 * Drives one kind of stage-2 enemy and the shots it fires. Each frame, UpdateGameObjects moves
 * each enemy in one of two ways: a swaying drift when no target point was given, or an ease toward
 * its target point followed by an exit. It then runs a repeating shot_timer cycle that shows
 * muzzle effects, turns the aim toward target_pos and fires through the owned shot01 component.
 * Destroyed enemies drop items, add score and play effects. The collision and shot query overrides
 * all forward to shot01, ignoring the shot-set index. The draw override uses a render technique
 * chosen by each model part's emissive color.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace jalvaNex
{
    /// <summary>
    /// エネミー(03)
    /// </summary>
    class st2_enemy_03 : CHARACTER_INC
    {
        // モデルの数
        const int MOD_MAX = 1;

        //ショット
        st2_enemy_03_shot_01 shot01;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">呼出元のゲーム</param>
        public st2_enemy_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL,MOD_MAX, Random_Seed)
        {
            // ID_count starts at 0 and is handed to each new enemy, cycling from 0 to 29.
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST2/e03/enemy_03";

            shot01 = new st2_enemy_03_shot_01(game, E, AL, Random_Seed);
            // The shot pool is its own game component, so it updates and draws by itself; Dispose
            // releases it with the enemy.
            this_game.Components.Add(shot01);

            damage = 100;

            // Enemies draw earlier than a DrawOrder of 70.
            base.DrawOrder = 50;
        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();

            base.Dispose(disposing);
        }

        protected override void UpdateGameObjects()
        {
            // i advances only when an enemy survives, so after void_obj the same index is checked
            // again.
            for (int i = 0; i < gameObjectCount; )
            {
                // オブジェクト位置を更新
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    // A target point shorter than 1 is treated as none, which selects the drifting
                    // movement.
                    if (gameObjects[i].move_target_pos.Length() < 1)
                    {
                        //登場
                        gameObjects[i].move_roll.Z = 180;

                        // The sway is 0.01 times action_mode (+1 or -1), turned by an angle that
                        // follows action_timer. Y is zeroed below, so the offset is
                        // 0.01·action_mode·cos(angle) along X.
                        Vector3 v = new Vector3(0.01f, 0, 0);
                        v.X *= gameObjects[i].action_mode;
                        v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians((gameObjects[i].action_timer % 360) * 0.8f)));
                        v.Y = 0;

                        Vector3 bVelocity = gameObjects[i].Velocity;
                        //発射角度による計算
                        bVelocity = Vector3.Transform(bVelocity, Matrix.CreateRotationZ((MathHelper.ToRadians(gameObjects[i].move_roll.Z))));

                        gameObjects[i].Position += (bVelocity + v);
                    }
                    else
                    {
                        //設定値
                        float doTimer = 90;
                        // Each frame keeps 94% of the gap to the target (92% on hard); a gap of 10
                        // becomes 9.4, then 8.836.
                        float YpPow = 0.94f;
                        // Acceleration per frame once the enemy leaves; 0.04 on hard.
                        float YvPow = 0.01f;

                        //難易度による変化
                        if (all_e.get_hard() == 1)
                        {
                            YvPow = 0.04f;
                            YpPow = 0.92f;
                            doTimer = 40;
                        }

                        // action_timer is not advanced in this method; until it reaches doTimer
                        // (90, or 40 on hard) the enemy eases in, and after that it flies off.
                        if (gameObjects[i].action_timer < doTimer)
                        {
                            gameObjects[i].Position -= gameObjects[i].move_target_pos;

                            // Scaling the offset from the target, then adding the target back,
                            // moves the position toward move_target_pos.
                            gameObjects[i].Position *= YpPow;

                            gameObjects[i].Position += gameObjects[i].move_target_pos;


                            //登場その後の移動
                            if (gameObjects[i].Position.X < 0)
                            {
                                // This velocity is stored for the exit phase and points back
                                // toward X = 0; at exactly X = 0 it is left unchanged.
                                gameObjects[i].Velocity = new Vector3(0.1f, 0, 0);
                            }
                            if (gameObjects[i].Position.X > 0)
                            {
                                gameObjects[i].Velocity = new Vector3(-0.1f, 0, 0);
                            }
                        }
                        else
                        {
                            //画面外へ継続移動
                            gameObjects[i].Velocity.Y += YvPow;

                            if (gameObjects[i].Velocity.X < 0)
                            {
                                // Each frame, the X speed grows in the direction it already has,
                                // and the Y speed grows too, so the enemy curves off the screen
                                // faster and faster.
                                gameObjects[i].Velocity.X -= YvPow;
                            }
                            if (gameObjects[i].Velocity.X > 0)
                            {
                                gameObjects[i].Velocity.X += YvPow;
                            }

                            gameObjects[i].Position += gameObjects[i].Velocity;
                        }
                    }

                    //射出位置計算
                    Vector3 shotPos = new Vector3(0, 0.5f, 0);
                    // The muzzle sits 0.5 units ahead along the current aim.
                    shotPos = Vector3.Transform(shotPos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

                    //ショット
                    gameObjects[i].Position.Z *= 0.95f;
                    if (gameObjects[i].Position.Z > -0.5f)
                    {
                        gameObjects[i].Position.Z = 0;
                    }

                    // The fire cycle only runs near the plane; starting at Z = -10, firing begins
                    // after 14 frames of decay.
                    if (gameObjects[i].Position.Z > -5)
                    {
                        gameObjects[i].shot_timer += 1;
                    }

                    // Muzzle flashes appear on even timer values from 2 to 48.
                    if ((gameObjects[i].shot_timer > 0 && gameObjects[i].shot_timer < 50) && gameObjects[i].shot_timer % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + shotPos, 1, 20, new Vector2(1f, 1f), 0.07f, 0.05f, 1f + (float)rnd.NextDouble() * 1, -0.01f, new Vector4(1, 0.5f, 0.15f, 1));
                    }

                    //ショット本体
                    float MK_timer = 0;
                    if (all_e.get_hard() == 1 && gameObjects[i].move_target_pos.Length() >= 1)
                    {
                        // On hard, enemies with a target point fire 15 frames earlier in the
                        // cycle.
                        MK_timer = -15;
                    }

                    // The firing window is timer values 31 to 44, or 16 to 29 with the hard
                    // offset. The aim turns quickly while it is open.
                    if (gameObjects[i].shot_timer > (30 + MK_timer) && gameObjects[i].shot_timer < (45 + MK_timer))
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            //方向転換
                            gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.5f);
                        }

                        // Every third frame in the window fires, at 33, 36, 39 and 42 (or 18, 21,
                        // 24 and 27), so there are four shots per cycle.
                        if (gameObjects[i].shot_timer % 3 == 0)
                        {
                            // The loop runs once, firing a single shot.
                            for (float j = 0; j < 1; j++)
                            {
                                //ばらつき
                                Vector3 fv = new Vector3((float)(rnd.NextDouble() - 0.5f)*0.5f, (float)(rnd.NextDouble() - 0.5f) * 0.5f, 0);
                                Vector3 fvr = new Vector3(0, 0, 0);

                                shot01.set_obj(gameObjects[i].Position + shotPos+fv, gameObjects[i].shot_roll+fvr, 1.2f, 0.8f);
                            }
                        }
                    }

                    //方向転換
                    for (int j = 0; j < 5; j++)
                    {
                        // The aim keeps turning toward target_pos every frame, more slowly than
                        // during the firing window.
                        gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1);
                    }

                    // The timer wraps to 0 once past 150, which restarts the flash and fire
                    // windows.
                    if (gameObjects[i].shot_timer > 150)
                    {
                        gameObjects[i].shot_timer = 0;
                    }

                    //回転
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The model's Z rotation follows the aim angle, converted from degrees.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));

                    gameObjects[i].Rotation = 0;

                    gameObjects[i].Tex_scale = 1;

                    i++;
                }
                else
                {
                    // Only enemies with negative HP drop an item, add score and play an explosion;
                    // others leave silently.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 20, new Vector4(1.5f, 0.4f, 0.1f, 1.0f) * 1.8f, 1.5f, 0.8f, 120);
                        all_e.add_score(250);

                        all_e.se.play_se_bom(1);
                    }

                    void_obj(i);
                }
            }

            // Trims the count if the cap is now below the number of live enemies.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// 削除時処理
        /// </summary>
        /// <param name="i"></param>
        public override void set_bom(int i)
        {
            // The base effect plays first, then this enemy's extra burst at the same position.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4, 0.6f, new Vector4(1.5f, 0.4f, 0.2f, 1.0f));

        }

        /// <summary>
        /// 登場
        /// </summary>
        /// <param name="P">発射座標</param>
        /// <param name="act">モーションターゲットの左右 1右 -1左</param>
        public void set_obj(Vector3 P, int act, Vector3 TP)
        {
            //最大数超え防止
            if (gameObjectCount < targetObjectCount)
            {
                //量
                Vector3 RVc = new Vector3(0, 0.16f, 0f);

                // The roll is in degrees; UpdateGameObjects converts it with ToRadians.
                Vector4 move_r = new Vector4(0f, 0f, 180f, 0f);
                //ランダム移動
                Vector3 smv = new Vector3(0, (float)(rnd.NextDouble() - 0.5f) * 10, 0);

                gameObjects[gameObjectCount++].set_obj(P, TP, 3.5f, RVc, move_r, smv, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), ID_count);
                ID_count++;

                // Keeps the IDs handed out within 0 to 29.
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                // The sign of action_mode sets which way the drift sways.
                gameObjects[gameObjectCount-1].action_mode = act;

                //HP
                float HP = 200 + all_e.get_dif() * 50;
                // For example, get_dif() = 2 gives 300 HP. On hard, enemies with a target point
                // longer than 1 get a flat 80 instead.
                if (all_e.get_hard() == 1 && TP.Length() > 1)
                {
                    HP = 80;
                }
                gameObjects[gameObjectCount - 1].set_HP(HP);

                gameObjects[gameObjectCount-1].set_hit_size(new Vector4(2, 0, 0, 10450.5f));
            }
        }

        /// <summary>
        /// 矩形範囲当たり判定
        /// </summary>
        /// <param name="P">対象座標</param>
        /// <param name="H">矩形サイズ</param>
        /// <param name="D">プレイヤーダメージ</param>
        /// <returns>ダメージ</returns>
        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float DA = 0;

            // Only shot01's shots are tested here, using their damage-returning check.
            DA += shot01.hit_check_damage_sord(P, H, D);

            return DA;
        }

        /// <summary>
        /// レジストの種類と吸収率を返す
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override Vector4 get_resist(int i)
        {
            return new Vector4(1, 2, 1, 1);
        }

        /// <summary>
        /// ショットの種類
        /// </summary>
        public override int get_shot_type()
        {
            return 0;
        }

        /// <summary>
        /// ショットの数を取得
        /// </summary>
        /// <param name="sn">対象</param>
        /// <returns></returns>
        public override int get_shot_max(int sn)
        {
            // Every shot query below ignores sn, because this enemy has a single shot set.
            return shot01.get_max();
        }

        /// <summary>
        /// ショットの座標
        /// </summary>
        /// <param name="sn">対象</param>
        /// <param name="i">ショット数</param>
        /// <returns></returns>
        public override Vector3 get_shot_pos(int sn, int i)
        {
            return shot01.get_pos(i);
        }

        /// <summary>
        /// ショットの矩形当たり判定を取得
        /// </summary>
        /// <param name="sn">対象</param>
        /// <param name="i">ショット数</param>
        /// <returns></returns>
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            return shot01.get_hit_size(i);
        }

        /// <summary>
        /// ショットのダメージを取得
        /// </summary>
        /// <param name="sn">対象</param>
        /// <param name="i">ショット数</param>
        /// <returns></returns>
        public override float get_shot_damage(int sn, int i)
        {
            return shot01.get_damage(i);
        }

        /// <summary>
        /// ショットに被弾
        /// </summary>
        /// <param name="sn">対象</param>
        /// <param name="i">ショット数</param>
        /// <param name="D">被弾ダメージ</param>
        public override void hit_shot_damage(int sn, int i, float D)
        {
            shot01.set_damage(i, D);
        }

        /// <summary>
        /// ゲーム内オブジェクトを描画
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // Each of the M_MAX models is drawn with every live enemy as an instance.
            for (int k = 0; k < M_MAX; k++)
            {
                int i = 0;

                // draw game objects
                // draw each part of the model separately
                foreach (InstancedModelPart part in instancedModel[k].ModelParts)
                {
                    //配列生成チェック
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;

                    //光るかどうかで描画替え
                    Vector3 ec = effect.Parameters["EmissiveColor"].GetValueVector3();

                    int tec_ef = 0;
                    // Parts whose emissive color has a length above 1 are drawn with technique
                    // variant 1, and the others with variant 0. The same value is passed to
                    // End_tec.
                    if (ec.Length() > 1.0f)
                    {
                        tec_ef = 1;
                    }

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_ef);

                    // startInstance advances inside the inner loop, drawing blocks of at most
                    // MaxInstances enemies.
                    for (int startInstance = 0; startInstance < gameObjectCount; )
                    {
                        // porcess the objects in blocks of part.MaxInstances
                        int numObjectsThisIteration = Math.Min(gameObjectCount - startInstance, part.MaxInstances);

                        for (int instance = 0; instance < numObjectsThisIteration; ++instance, startInstance++)
                        {
                            instanceParam0[instance].X = gameObjects[startInstance].Position.X;
                            instanceParam0[instance].Y = gameObjects[startInstance].Position.Y;
                            instanceParam0[instance].Z = gameObjects[startInstance].Position.Z;
                            instanceParam0[instance].W = gameObjects[startInstance].Scale;

                            instanceParam1[instance].X = gameObjects[startInstance].RotateAxis.X;
                            instanceParam1[instance].Y = gameObjects[startInstance].RotateAxis.Y;
                            instanceParam1[instance].Z = gameObjects[startInstance].RotateAxis.Z;
                            instanceParam1[instance].W = gameObjects[startInstance].Rotation;

                            // The tint is fixed at white; W carries the texture scale set to 1 in
                            // UpdateGameObjects.
                            instanceParam2[instance].X = 1;
                            instanceParam2[instance].Y = 1;
                            instanceParam2[instance].Z = 1;
                            instanceParam2[instance].W = gameObjects[startInstance].Tex_scale;
                        }

                        //効果設定
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();

                        part.Draw(numObjectsThisIteration);
                    }

                    part.End_tec(tec_ef);

                    i++;
                }
            }
        }
    }
}
