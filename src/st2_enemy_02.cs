/*
 * Runs a stage-2 enemy type through a fixed, frame-counted script keyed on each object's
 * action_timer: it spins in, fires a burst of shots, homes on target_pos, fires spreads for 420
 * frames, and then marks itself for removal. The enemy owns three shot pools that are registered
 * as game components, and hit_check adds up their damage against other objects. A charge value,
 * shot_motion, grows during the attack phase. It both raises the damage the enemy takes and sizes
 * its two drawn model parts. Objects are created through set_obj_TP and drawn in instanced
 * batches.
 */
using System;
using System.Linq;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using jalvaNex;

namespace jalvaNex
{
    // ST2 敵２
    class st2_enemy_02 : CHARACTER_INC
    {
        #region フィールド
        /// <summary>
        /// shot01 fires the four-way spread, shot02 the three-shot volleys, and shot03 the six-way
        /// ring.
        /// </summary>
        st2_enemy_02_shot_01 shot01; // ショット１ショット種類を指定
        st2_enemy_02_shot_02 shot02; // ショット１ショット種類を指定
        st2_enemy_01_shot_02 shot03; // ショット１ショット種類を指定

        private const int MOD_MAX = 1; // 使うモデル数
        #endregion

        /// <summary>
        /// The three shot pools are added to game.Components so the game updates and draws them.
        /// This class only feeds them positions and reads back hits.
        /// </summary>
        public st2_enemy_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
           // モデル、テクスチャ設定-----------------
           ID = id;
           ID_count = 0;
           mod_name[0] = "MODEL/ENEMY/ST2/e02/enemy_02";

           shot01 = new st2_enemy_02_shot_01(game, E, AL, Random_Seed);
           game.Components.Add(shot01); // 弾描画

           shot02 = new st2_enemy_02_shot_02(game, E, AL, Random_Seed);
           game.Components.Add(shot02); // 弾描画

           shot03 = new st2_enemy_01_shot_02(game, E, AL, Random_Seed);
           game.Components.Add(shot03); // 弾描画

           damage = 100;

           this.DrawOrder = 50;

        }//Enemy

        /// <summary>
        /// The shot pools are disposed here before the base cleanup, since this enemy created them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // 解放
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();

            base.Dispose(disposing);
        }

        //-----------------------------------------------------------
        // 作成したオブジェクトの更新
        //-----------------------------------------------------------
        protected override void UpdateGameObjects()
        {
            // shot01 is given target_pos once per frame before any shots are placed.
            shot01.set_target_pos(target_pos); // 目標位置をセット

            // 敵のアクション
            for (int i = 0; i < gameObjectCount; )
            {
                // The loop advances i only in the live branch. On removal, i is left unchanged so
                // that the next pass reads the same index again after void_obj.
                if (gameObjects[i].Update(lost_range, eye) == true)
                {

                    // NO1 出現---------------
                    float time1 = 30;
                    float time0 = 0;

                    // Spawn phase, timer below 30: the object spins 10 degrees a frame on Y. Its
                    // offset from move_target_pos is scaled by 1 - 0.2*(30-t)/30, which is 0.8 at
                    // t=0, 0.9 at t=15 and about 0.993 at t=29.
                    if (gameObjects[i].action_timer < time1)
                    {
                        // くるくる
                        gameObjects[i].RotateAxis.Y =
                            FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + MathHelper.ToRadians(10));
                        gameObjects[i].move_roll.Z = 180;
                        // 広がる＋移動した分原点も移動したことにして戻す
                        gameObjects[i].Position -= gameObjects[i].move_target_pos;
                        gameObjects[i].Position *= (1 - 0.2f * ((time1 - gameObjects[i].action_timer) / time1));
                        gameObjects[i].Position += gameObjects[i].move_target_pos;
                    }//if

                    // NO2 光エフェクトを出してショット---------------
                    time0 = time1; time1 += 60;
                    // Attack phase, timer 31 to 89. time0 and time1 are chained, so each phase
                    // starts where the previous one ended: 30, 90, 120, 540 and 570.
                    if (gameObjects[i].action_timer > time0 &&
                        gameObjects[i].action_timer < time1)
                    {
                        // With the outer test requiring the timer to be above 30, the only
                        // multiple of 10 in 30..45 is 40, so the burst fires once at timer 40. j
                        // runs from -3 to 2, giving six shot03 rolls of -180, -120, -60, 0, 60 and
                        // 120 degrees, a full ring 60 degrees apart.
                        if (gameObjects[i].action_timer >= time0 &&
                        gameObjects[i].action_timer <= time0 + 15 &&
                        gameObjects[i].action_timer % 10 == 0)
                        {
                            Vector4 col = new Vector4(1.0f, 0.25f, 0.0f, 1.0f);
                            all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 30, 2.2f, 0.4f, col);
                            for (float j = -3; j < 3; j++)
                            {
                                shot03.set_obj(gameObjects[i].Position,
                                    new Vector3(0, 0, 60 * j), 30, 1, 0.25f, col);
                            }
                            
                        }
                       
                        // Damping Y by 0.9 each frame lets the spawn spin die out during the
                        // attack.
                        gameObjects[i].RotateAxis.Y *= 0.9f;
                        // 文字を表示
                        if (gameObjects[i].action_timer > time0 + 10 &&
                            gameObjects[i].action_timer < time1 - 30 &&
                            gameObjects[i].action_timer % 5 == 0)
                        {
                            all_e.tex_st2.set_text_flg(0, gameObjects[i].Position, Vector3.One);
                        }
                        if (gameObjects[i].action_timer % 8 == 0)
                        {
                            // rnd.Next(0, 6) returns 0 to 5, so text slots 6 to 11 are chosen at
                            // random every 8 frames.
                            all_e.tex_st2.set_text_flg(6 + rnd.Next(0, 6), gameObjects[i].Position, Vector3.One * 1.02f);
                        }

                        // ショットの光モーション---------------
                        if (gameObjects[i].action_timer > time0 + 30)
                        {
                            // From timer 61, shot_motion climbs by 4 a frame. Starting from 0 it
                            // reaches 60 at timer 75 and 100 at timer 85.
                            shot_motion_update(i, 1);
                        }//if
                    }//if

                    // NO3 ホーミング---------------
                    time0 = time1; time1 += 30;
                    // Homing phase, timer 91 to 119. homing is applied twice per frame with
                    // argument 4, each result fed back in as the new move_roll. shot_roll copies
                    // the result so later shots follow the same heading.
                    if (gameObjects[i].action_timer > time0 &&
                        gameObjects[i].action_timer < time1)
                    {
                        gameObjects[i].RotateAxis.Y =
                            FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y - MathHelper.ToRadians(5));
                       
                        for (int j = 0; j < 2; j++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(
                                    gameObjects[i].Position,
                                    gameObjects[i].move_roll,
                                    target_pos, 4);
                        }//for
                        gameObjects[i].shot_roll = gameObjects[i].move_roll;
                    }//if

                    // NO4 ショット４方向に---------------
                    time0 = time1; time1 += 420;
                    // Spread phase, timer 121 to 539, with a single gentler homing step of 1.5 per
                    // frame.
                    if (gameObjects[i].action_timer > time0 &&
                        gameObjects[i].action_timer < time1)
                    {
                        gameObjects[i].RotateAxis.Y *= 0.85f;

                        for (int j = 0; j < 1; j++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(
                                    gameObjects[i].Position,
                                    gameObjects[i].move_roll,
                                    target_pos, 1.5f);
                        }//for
                        gameObjects[i].shot_roll = gameObjects[i].move_roll;

                        // ショット
                        if (gameObjects[i].action_timer % 10 == 0)
                        {                            
                            // Every 10 frames, four shots leave at move_roll.Z -90, -30, 30 and 90
                            // degrees. Each starts 4 units out along its own direction. With
                            // move_roll.Z at 0, the first one's (0,4,0) rotated -90 degrees about
                            // Z lands at (4,0,0).
                            for (int j = 0; j < 4; j++)
                            {
                                Vector3 s_roll_temp
                                    = gameObjects[i].move_roll
                                    + new Vector3(0, 0, -90 + (j * 60));

                                Vector3 s_pos_temp = new Vector3(0, 4, 0);
                                s_pos_temp = Vector3.Transform(s_pos_temp,
                                    Matrix.CreateRotationZ(MathHelper.ToRadians(s_roll_temp.Z)));
                                shot01.set_obj(gameObjects[i].Position 
                                    + s_pos_temp, s_roll_temp, 1); // ショット 
                            }
                        }//if

                        // The timer must be above 210 and a multiple of 120, so the volleys fire
                        // at 240, 360 and 480.
                        if (gameObjects[i].action_timer > time0 + 90 && gameObjects[i].action_timer % 120 == 0)
                        {
                            // j takes -1, 0 and 1, placing three shot02 side by side 0.7 apart
                            // across the shot_roll heading.
                            for (float j = -1; j < 2; j++)
                            {
                                Vector3 s_pos_temp
                                   = new Vector3(j * 0.7f, 0, 0);

                                s_pos_temp = Vector3.Transform(s_pos_temp,
                                    Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                                shot02.set_obj(gameObjects[i].Position
                                    + s_pos_temp, gameObjects[i].shot_roll, 1.7f, 0.5f); // ショット 
                            }
                        }
                    }//if

                    // NO5 文字を表示
                    time0 = time1; time1 += 30;
                    // Exit phase, timer 541 to 569: text is shown every 10 frames. At timer 565,
                    // HP is set to the -9999 marker.
                    if (gameObjects[i].action_timer > time0 &&
                        gameObjects[i].action_timer < time1)
                    {
                       // 文字を表示
                        if (gameObjects[i].action_timer % 10 == 0)
                        {
                            all_e.tex_st2.set_text_flg(3, gameObjects[i].Position, Vector3.One);
                        }
                        if (gameObjects[i].action_timer % 10 == 0)
                        {
                            all_e.tex_st2.set_text_flg(6 + rnd.Next(0, 6), gameObjects[i].Position, Vector3.One * 1.01f);
                        }
                        if (gameObjects[i].action_timer == time1 - 5)
                        {
                            // -9999 is excluded by the removal branch below, so this scripted exit
                            // gives no bomb, item, score or sound.
                            gameObjects[i].HP = -9999;
                        }
                    }//if

                    gameObjects[i].RotateAxis.X =
                        FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y =
                        FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // Unlike X and Y, which accumulate RollV, Z is rebuilt from move_roll.Z every
                    // frame, so the model always faces its travel heading.
                    gameObjects[i].RotateAxis.Z = 
                        FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

                    gameObjects[i].Rotation =
                        FastMath.NormalizeRotation(gameObjects[i].Rotation + MathHelper.ToRadians(1));

                    {
                        // sin of the timer in degrees has a 360-frame period. It is mapped to 0..1
                        // and then to a Tex_scale of 0.5..1: 1.0 at timer 90 and 0.5 at timer 270.
                        float sin = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1));
                        sin = sin * 0.5f + 0.5f;

                        gameObjects[i].Tex_scale = 0.5f + 0.5f*sin;
                    }

                    ++i;
                }
                else
                {
                    // やられたとき
                    if (gameObjects[i].HP < 0 && gameObjects[i].HP != -9999)
                    {
                        // Only deaths with negative HP other than -9999 reward the player: bomb
                        // effects, an item, 5000 score, a sound and text.
                        set_bom(i); // ボムセット

                        // アイテム
                        all_e.item.set_obj(gameObjects[i].Position, 24,
                            new Vector4(1.2f, 0.6f, 0.2f, 1.0f), 2.5f,
                            0.7f, 180);
                        all_e.add_score(5000);

                        // 音
                        all_e.se.play_se_bom(1);

                       // 文字を表示
                        all_e.tex_st2.set_text_flg(1, gameObjects[i].Position, Vector3.One);
                        all_e.tex_st2.set_text_flg(6 + rnd.Next(0, 6), gameObjects[i].Position, Vector3.One * 1.08f);
                    }//if
                    // void_obj is called for every object whose Update reports it finished,
                    // whether it was destroyed or scripted out.
                    void_obj(i); // オブジェクト非表示
                }//else
            }//for

            // Clamps the live count if targetObjectCount was lowered while objects were still
            // active.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }//UpdateGameObjects

        //----------------
        // ショットの光モーション
        //----------------
        private void shot_motion_update(int i, float stm)
        {
            // A positive stm charges by 4 up to 100, otherwise the value drains by 2 down to 0.
            // Stepping by 4 from 0 lands exactly on 100, so the cap holds. This class only ever
            // passes 1.
            if (stm > 0)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 4;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }//else
            }
            else
            {
                if (gameObjects[i].shot_motion > 0)
                {
                    gameObjects[i].shot_motion -= 2;
                }
                else
                {
                    gameObjects[i].shot_motion = 0;
                }//else
            }//else
        }//shot_motion

        //-----------------------------------------------------------
        // ボムを置く
        //-----------------------------------------------------------
        public override void set_bom(int i)
        {
            // パーティクル
            base.set_bom(i);  
            // Adds a larger orange burst on top of the base class's bomb effect.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4f, 0.6f,
                new Vector4(1.0f, 0.4f, 0f, 1));
        }//set_bom

        //-----------------------------------------------------------
        // 未使用オブジェクトを探して情報をセット
        //-----------------------------------------------------------
        // is_charaを持っていないものについてはこちら
        public void set_obj_TP(Vector3 P, Vector3 TP, int act) // オブジェクトキャラクター情報をセット
        {
            // Does nothing once targetObjectCount slots are in use. Otherwise it fills the next
            // free slot, and gameObjectCount - 1 then addresses it.
            if (gameObjectCount < targetObjectCount) // 設定した数になるまで
            {
                Vector3 SS = new Vector3(0, 0.1f, 0); // 見た目サイズ設定

                // 情報をセット
                Vector4 R = new Vector4(0, 0, 180, 0);
                Vector3 M = new Vector3(0, 0, 0);

                gameObjects[gameObjectCount++].set_obj(P, TP, 3, SS, R, M, new Vector4(1,1,1,1), ID_count);
                // ID
                ID_count++;
                // ID_count cycles 0 to 29 and then wraps to 0.
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }//if

                // 敵毎の動作パターン
                gameObjects[gameObjectCount - 1].action_mode = act;

                // HP grows 1500 per difficulty step. A difficulty of 2 gives 3500 + 3000 = 6500.
                float HP_wk = 3500 + all_e.get_dif() * 1500;

                gameObjects[gameObjectCount - 1].set_HP(HP_wk);          
                
                // The hit size vector is passed to the object unchanged.
                Vector4 hit_size_temp = new Vector4(3, 0.0f, 0.0f, 10550.5f);
                gameObjects[gameObjectCount - 1].set_hit_size(hit_size_temp);

            }//if
        }//set_obj_TP

        //-------------------------------------
        // 他ゲームオブジェクトとのヒット確認
        //-------------------------------------
        // 引数（P座標、ヒット範囲、攻撃力）
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Adds up the damage from all three shot pools against the given position, hit size
            // and attack power. shot02 uses its own hit_check_damage_sord test.
            float damage_temp = 0;
            // ショット（弾）
            damage_temp += shot01.hit_check_damage(P, H, D);
            damage_temp += shot02.hit_check_damage_sord(P, H, D);
            damage_temp += shot03.hit_check_damage(P, H, D);

            return damage_temp;
        }//hit_check

        //-------------------------------------
        // 自分のショット情報を返す
        //-------------------------------------
        public override int get_shot_type()
        {
            // The indexed accessors below expose two pools: 0 maps to shot01 and 1 to shot03. Any
            // other index returns zero values and does nothing.
            return 2; // 2種類
        }//get_shot_type

        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot01.get_max();
            }
            else if (sn == 1)
            {
                return shot03.get_max();
            }
            return 0;
        }//get_shot_max

        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_pos(i);
            }
            else if (sn == 1)
            {
                return shot03.get_pos(i);
            }
            return Vector3.Zero;
        }//get_shot_pos

        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_hit_size(i);
            }
            else if (sn == 1)
            {
                return shot03.get_hit_size(i);
            }
            return Vector4.Zero;
        }//get_shot_hit_size

        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_damage(i);
            }
            else if (sn == 1)
            {
                return shot03.get_damage(i);
            }
            return 0;
        }//get_shot_damage

        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)
            {
                shot01.set_damage(i, D);
            }
            else if (sn == 1)
            {
                shot03.set_damage(i, D);
            }
        }//hit_shot_damage

        /// <summary>
        /// While shot_motion is below 60 the enemy takes 70 percent of each hit: 100 damage removes
        /// 70 HP. Once charged to 60 or more it takes the full 100.
        /// </summary>
        public override void hit_damage(int i, float d) 
        {
            if (gameObjects[i].shot_motion < 60)
            {
                gameObjects[i].add_HP(-d * 0.7f); // ダメージ与える
            }
            else
            {
                gameObjects[i].add_HP(-d); // ダメージ与える
            }
        }//hit_damage

        //---------------------------------
        // ヒット範囲を返す
        //---------------------------------
        public override Vector4 get_hit_size(int i)
        {
            // Any index above gameObjectCount returns a zero vector.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }//get_hit_size

        //-------------------------
        // インスタンシング描画
        //-------------------------
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int m = 0; m < M_MAX; ++m)
            {
                int part_count = 0;
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[m].ModelParts)
                {
                    // The parameter arrays only ever grow, to fit the largest MaxInstances of any
                    // part seen.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        // パラメータのサイズが足りなかったので作りなおす
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;

                    float emissive_temp = 1;
                    Vector3 E = effect.Parameters["EmissiveColor"].GetValueVector3();
                    int tec_num = 0;
                    // The technique is picked per part: 1 when the part's EmissiveColor is longer
                    // than 1, otherwise 0. The same number is passed to End_tec.
                    if (E.Length() > 1)
                    {
                        tec_num = 1;
                    }

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_num);

                    // 何回かに分けて
                    for (int ibatch = 0; ibatch < gameObjectCount; ibatch += part.MaxInstances)
                    {
                        // SetValueの回数
                        int instTimes = Math.Min(gameObjectCount - ibatch, part.MaxInstances);

                        // 座標
                        for (int inst = 0; inst < instTimes; inst++)
                        {
                            
                               instanceParam0[inst].X = gameObjects[ibatch + inst].Position.X;
                               instanceParam0[inst].Y = gameObjects[ibatch + inst].Position.Y;
                               instanceParam0[inst].Z = gameObjects[ibatch + inst].Tex_scale;
                               // サイズ
                               if (part_count == 0)
                               {
                                   // The first part shrinks as the charge builds, and later parts
                                   // grow. At shot_motion 0 they draw at 2 times Scale and 0. At
                                   // 100 both draw at Scale.
                                   instanceParam0[inst].W = gameObjects[ibatch + inst].Scale * (1 + (100 - gameObjects[ibatch + inst].shot_motion) / 100);
                               }
                               if (part_count > 0)
                               {
                                   instanceParam0[inst].W = gameObjects[ibatch + inst].Scale * (gameObjects[ibatch + inst].shot_motion / 100);
                               }
                               
                    
                               // ワールド変換情報
                               instanceParam1[inst].X = gameObjects[ibatch + inst].RotateAxis.X;
                               instanceParam1[inst].Y = gameObjects[ibatch + inst].RotateAxis.Y;
                               instanceParam1[inst].Z = gameObjects[ibatch + inst].RotateAxis.Z;
                               instanceParam1[inst].W = gameObjects[ibatch + inst].Rotation;
                    
                               // カラー＆透明度
                               instanceParam2[inst].X = gameObjects[ibatch + inst].color.X;
                               instanceParam2[inst].Y = gameObjects[ibatch + inst].color.Y;
                               instanceParam2[inst].Z = gameObjects[ibatch + inst].color.Z;
                    
                               // emissive_temp is 1, so alpha passes through unchanged.
                               instanceParam2[inst].W = gameObjects[ibatch + inst].color.W * emissive_temp;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(
                            instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(
                            instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(
                            instanceParam2);

                        // Parameters changed after Begin_tec only reach the shader once
                        // CommitChanges is called, so it comes before each batch is drawn.
                        effect.CommitChanges();

                        part.Draw(instTimes);
                    }
                    part.End_tec(tec_num);

                    part_count++;
                }

            }
        }//DrawGameObjectsWithShaderInstancing

    }//Enemy
}//jalvaNex
