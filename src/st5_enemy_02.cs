/*
 * Runs a pool of large stage-5 enemies on top of CHARACTER_INC. set_obj fills the next free slot,
 * UpdateGameObjects moves, steers and fires every live enemy once per call, and
 * DrawGameObjectsWithShaderInstancing draws them all in batches for each model part. The enemies
 * share two bullet pools, shot01 and shot02, made in the constructor and added to the game's
 * components. Player hit checks add the damage from both pools, but the shield-lock queries read
 * only shot02. The color vector also holds per-enemy state: X is an animation phase, and Y and Z
 * are lagging headings in degrees that the draw method turns into part rotations.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex {
    //--中ボスステージ用--//
    class st5_enemy_02 : CHARACTER_INC {

        //----メンバ変数----//
        const int MOD_MAX = 1;
        /// <summary>
        /// Filled by the aimed bursts fired from the enemy's front, and checked against the player
        /// with hit_check_damage_sord.
        /// </summary>
        st5_enemy_03_shot shot01;
        /// <summary>
        /// Filled by the three-way ring volleys; it is the only pool the shield-lock overrides
        /// expose.
        /// </summary>
        st5_enemy_03_shot_2 shot02;

        public st5_enemy_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed) {
            ID = id;
            // ID_count is passed to each new object in set_obj and wraps back to 0 at 30.
            ID_count = 0;
            //--オブジェクトのモデル名をセット--//
            mod_name[0] = "MODEL/ENEMY/ST5/e03/enemy_03_big";

            // Both bullet pools are separate game components, so they update and draw outside this
            // class; Dispose disposes them before the base class.
            shot01 = new st5_enemy_03_shot(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            shot02 = new st5_enemy_03_shot_2(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            damage = 100;
            DrawOrder = 50;//--表示順--//
            // lost_range is passed to every object's Update together with the eye on each frame.
            lost_range = 1.7f;//--継続距離--//
        }

        protected override void Dispose(bool disposing) {
            shot01.Dispose();
            shot02.Dispose();
            base.Dispose(disposing);
        }

        //--オブジェクトの更新処理--//
        protected override void UpdateGameObjects() {
            int j;
            // j is incremented only in the live branch, so after void_obj(j) the same index is
            // checked again.
            for (j = 0; j < gameObjectCount; ) {
                if (gameObjects[j].Update(lost_range, eye)) {//--オブジェクトが生存中の場合--//
                    // color.X grows by 21 per frame and is used as a sine phase in degrees for
                    // parts 2 and 3 in drawing; at 210 the sine is -0.5, a swing of -22.5 degrees.
                    gameObjects[j].color.X += 21;//--色--//
                    // action_mode holds the act value from set_obj: the enemy steers until
                    // action_timer reaches it, and after that it only slows along its last
                    // heading.
                    if (gameObjects[j].action_timer < gameObjects[j].action_mode) {//--最初の回転開始位置まで--//
                        // Z shrinks by 2% per frame toward 0, for example 10, then 9.8, then
                        // 9.604.
                        gameObjects[j].Position.Z *= 0.98f;
                        // Speed is forced to at least 0.3. After frame 60 it rises by 0.001 per
                        // frame up to 0.55, which takes about 250 frames starting from 0.3.
                        if (gameObjects[j].Velocity.Y < 0.3f) {
                            gameObjects[j].Velocity.Y = 0.3f;//--速度--//
                        } else if (gameObjects[j].action_timer > 60 && gameObjects[j].Velocity.Y < 0.55f) {
                            gameObjects[j].Velocity.Y += 0.001f;//--移動速度がだんだん速くなる--//
                        }
                        Vector3 tmp_v;//--オブジェクトの進行方向--//
                        tmp_v = gameObjects[j].Velocity;
                        // The velocity is rotated by move_roll.Z degrees about Z, so Velocity.Y
                        // acts as the forward speed along the heading.
                        tmp_v = Vector3.Transform(tmp_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[j].move_roll.Z)));
                        gameObjects[j].Position += tmp_v;//--移動--//

                        Vector3 r_v = new Vector3(gameObjects[j].RollV.X, gameObjects[j].RollV.Y, 0);//--回転方向--//
                        //--自機の方向を取得--//
                        float gv = all_e.homing_get_roll(gameObjects[j].Position, gameObjects[j].move_roll, r_v, 0);
                        // move_target_pos.Y acts as a turning budget. After frame 60 it drops by 1
                        // on each frame the test fails, and after frame 420 it also drops by 1 on
                        // every frame, so once it reaches 0 the enemy stops turning.
                        // move_target_pos.Z is the turn rate, which grows by 0.005 per frame up to
                        // 1.45.
                        if (gv > 2 && gameObjects[j].move_target_pos.Y > 0) {
                            if (gameObjects[j].move_target_pos.Z < 1.45f) {
                                gameObjects[j].move_target_pos.Z += 0.005f;
                            }
                            // The loop body runs exactly once.
                            for (int i = 0; i < 1; i++) {
                                gameObjects[j].move_roll = all_e.homing(gameObjects[j].Position, gameObjects[j].move_roll, r_v, gameObjects[j].move_target_pos.Z);
                            }
                        } else if (gameObjects[j].action_timer > 60) {
                            gameObjects[j].move_target_pos.Y -= 1;
                        }
                        if (gameObjects[j].action_timer > 30 * 14) {
                            gameObjects[j].move_target_pos.Y -= 1;
                        }

                        //--ショット１(自機仕様)--//
                        //--対象が自機と反転する場合はダメ--//
                        if (gameObjects[j].action_timer > 60 && gameObjects[j].action_timer % 45 > 20 && gameObjects[j].action_timer % 2 == 0) {
                            // jj takes the values -1, 0 and 1, which give the angles 60, 180 and
                            // 300. Each bullet starts 3 units out in that direction from
                            // shot_roll.Z and flies along that angle.
                            for (float jj = -1; jj < 1.5; jj++) {
                                float kakudo = 180 + 120 * jj;//--角度位置--//
                                Vector3 r_p = new Vector3(0, 3, 0);//--回転位置-- //
                                r_p = Vector3.Transform(r_p, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[j].shot_roll.Z + kakudo)));//--オブジェクトの進行方向--//

                                shot02.set_obj(gameObjects[j].Position + r_p, gameObjects[j].shot_roll + new Vector3(0, 0, kakudo), 2);
                            }
                        }

                    } else {//--回転終了後--//
                        // No floor is applied here, so the forward speed goes negative and the
                        // enemy backs away; from 0.55 it is below zero after 12 frames.
                        gameObjects[j].Velocity.Y -= 0.05f;//--速度--//
                        Vector3 tmp_v;
                        tmp_v = gameObjects[j].Velocity;
                        tmp_v = Vector3.Transform(tmp_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[j].move_roll.Z)));
                        gameObjects[j].Position += tmp_v;//--移動--//
                    }



                    // This point 0.5 units ahead along shot_roll is the muzzle for the charge
                    // effect and for shot01.
                    Vector3 mae_jiki_space = new Vector3(0, 0.5f, 0);//--前方の自機相対位置-- //
                    mae_jiki_space = Vector3.Transform(mae_jiki_space, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[j].shot_roll.Z)));//--オブジェクトの進行方向--//

                    // set_obj starts shot_timer at -15 or lower, so the first charge waits until
                    // it passes 0.
                    gameObjects[j].shot_timer++;//--ショット開始タイマー--//
                    //--ショット準備中--//
                    if (gameObjects[j].shot_timer > 0 && gameObjects[j].shot_timer < 50 && gameObjects[j].shot_timer % 2 == 0) {
                        all_e.bom_ef_2.set_obj_2(gameObjects[j].Position + mae_jiki_space, 1, 20, new Vector2(1, 1), 0.07f, 0.05f, 1 + (float)rnd.NextDouble() * 1, -0.01f, new Vector4(1, 0.5f, 0.15f, 1));
                    }

                    //--ショット発射--//
                    if (gameObjects[j].shot_timer > 30 && gameObjects[j].shot_timer < 30 + 15) {
                        //--自機への方向に補正--//
                        for (int z = 0; z < 10; z++) {
                            gameObjects[j].shot_roll = all_e.homing(gameObjects[j].Position, gameObjects[j].shot_roll, target_pos, 1.5f);
                        }

                        //--ランダム角度に発射--//
                        if (gameObjects[j].shot_timer > 0 && gameObjects[j].shot_timer % 3 == 0) {
                            for (float jj = -1; jj < 2; jj++) {
                                // A random offset of up to ±0.5 on X and Y scatters the spawn
                                // points.
                                Vector3 r_p = new Vector3((float)(rnd.NextDouble() - 0.5) * 1, (float)(rnd.NextDouble() - 0.5) * 1, 0);//--回転位置-- //
                                Vector3 r_p2 = new Vector3(0, 0, 0);
                                // With a nonzero RollV.Z the three shots spread by -60, 0 and +60
                                // degrees, plus a 5-degree sine wobble phased by action_timer and
                                // ID. Otherwise all three follow shot_roll.
                                if (gameObjects[j].RollV.Z != 0)//--左右移動時の場合はずらして発射--//
                                    r_p2 = new Vector3(0, 0, 60 * jj + 5 * (float)Math.Sin(MathHelper.ToRadians(gameObjects[j].action_timer * 2 - gameObjects[j].ID * 45)));
                                shot01.set_obj(gameObjects[j].Position + mae_jiki_space + r_p, gameObjects[j].shot_roll + r_p2, 1, 0.8f);
                            }
                        }
                    }

                    //--自機への方向に補正--//
                    for (int z = 0; z < 5; z++) {
                        gameObjects[j].shot_roll = all_e.homing(gameObjects[j].Position, gameObjects[j].shot_roll, target_pos, 1);
                    }


                    // After the first pass the timer cycles over 21 to 80, so charge and fire
                    // repeat every 60 frames.
                    if (gameObjects[j].shot_timer > 20 + 60) {//--リセット--//
                        gameObjects[j].shot_timer = 20;
                    }

                    //--オブジェクト回転--//--さっと回転--//
                    gameObjects[j].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[j].move_roll.Z));
                    //--うねうね回転--//
                    float rot;
                    // color.Y is first unwrapped to within 180 degrees of move_roll.Z and then
                    // moves 4% toward it. Example: move_roll.Z 170 and color.Y -170 give rot 340,
                    // so color.Y becomes 190, then 170 + 20*0.96 = 189.2. color.Z trails color.Y
                    // the same way at 3.5% per frame.
                    rot = gameObjects[j].move_roll.Z - gameObjects[j].color.Y;
                    if (rot > 180) gameObjects[j].color.Y += 360;
                    if (rot < -180) gameObjects[j].color.Y -= 360;
                    gameObjects[j].color.Y -= gameObjects[j].move_roll.Z;
                    gameObjects[j].color.Y *= 0.96f;//--反転不具合対策--到着距離を調整した場合は不要？--//
                    gameObjects[j].color.Y += gameObjects[j].move_roll.Z;
                    rot = gameObjects[j].color.Y - gameObjects[j].color.Z;
                    if (rot > 180) gameObjects[j].color.Z += 360;
                    if (rot < -180) gameObjects[j].color.Z -= 360;
                    gameObjects[j].color.Z -= gameObjects[j].color.Y;
                    gameObjects[j].color.Z *= 0.965f;
                    gameObjects[j].color.Z += gameObjects[j].color.Y;


                    // Rotation and Tex_scale are reset on every frame for live objects.
                    gameObjects[j].Rotation = 0;//--回転--//
                    gameObjects[j].Tex_scale = 1;//--スケール--//
                    j++;
                } else {//--オブジェクトの生存が無い--//
                    // HP below 0 means the enemy was destroyed rather than lost by range. Only
                    // then do the explosion, the item drop, the 250 points and the sound happen;
                    // both cases free the slot.
                    if (gameObjects[j].HP < 0) {//--倒された場合は爆発エフェクト作成--//
                        set_bom(j);//--爆発--//
                        //--アイテム作成--//
                        all_e.item.set_obj(gameObjects[j].Position, 45, new Vector4(2, 0.4f, 0.1f, 1) * 2, 2, 1, 120);
                        all_e.add_score(250);//--スコア加点--//
                        all_e.se.play_se_bom(1);//--効果音--//
                    }
                    //--オブジェクトは削除状態にする--//
                    void_obj(j);
                }
            }
            //--現存数が削除扱いのオブジェクトで減ってしまった時用--//
            if (targetObjectCount < gameObjectCount) {
                gameObjectCount = targetObjectCount;
            }
        }


        public override void set_bom(int i) {
            // The base explosion runs first, then a larger orange burst is added at the same
            // position.
            base.set_bom(i);
            //--爆発--//
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4, 0.6f, new Vector4(1.5f, 0.4f, 0.2f, 1));
        }

        //--オブジェクトの作成--//
        //--P:位置--act:移動開始位置--TP:終着位置(移動スピード、向いている角度も込み)--//
        public void set_obj(Vector3 P, int act, Vector3 TP, Vector3 T_SP) {
            // When gameObjectCount has reached targetObjectCount the call does nothing and no
            // enemy is made.
            if (gameObjectCount < targetObjectCount) {//--数が足りない時--//
                Vector3 s = new Vector3(0, 0, 0);//--大きさ--//
                Vector4 r = new Vector4(0, 0, 180, 0);//--座標軸回転--//
                // A random Y offset in the range -5 to 5 is passed to the object's set_obj.
                Vector3 h_pos = new Vector3(0, (float)(rnd.NextDouble() - 0.5) * 10, 0);//--ずれ具合-- //
                //--初期化--//
                gameObjects[gameObjectCount++].set_obj(P, TP, 6, s, r, h_pos, new Vector4(1, 1, 1, 1), ID_count++);
                if (ID_count >= 30) ID_count = 0;
                // RollV keeps T_SP. X and Y form the rotation vector given to homing_get_roll and
                // homing, and Z selects the spread fire and the staggered start.
                gameObjects[gameObjectCount - 1].RollV = T_SP;//--速度--//

                gameObjects[gameObjectCount - 1].action_mode = act;

                //--時々ばらけるように--//
                if (T_SP.Z == 0) {
                    gameObjects[gameObjectCount - 1].shot_timer = -15;
                    //--固定--//
                } else {
                    gameObjects[gameObjectCount - 1].shot_timer = -15 + rnd.Next(-15, 5 + 1);
                    //--ランダム--//
                }

                //--体力--//
                float hp;
                // HP grows with the difficulty value; a difficulty of 2 gives 20000 + 30000 =
                // 50000.
                hp = 20000 + all_e.get_dif() * 15000;
                gameObjects[gameObjectCount - 1].set_HP(hp);//--プレイヤー３発--//
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(6, 0, 0, 10000 + 450 + 0.5f));//--頭--//
                //--向き--//
                gameObjects[gameObjectCount - 1].move_roll.Z = TP.X;
                gameObjects[gameObjectCount - 1].color.Y = r.Z;//--向き--//
                gameObjects[gameObjectCount - 1].color.Z = r.Z;//--向き--//
            }
        }


        
        //--自機用気弾と自機ヒット判定--//--ダメージを返す--//
        public override float hit_check(Vector3 P, Vector4 H, float D) {
            // Adds the player damage from both bullet pools for the given position, hit size and
            // D.
            float dam = 0;
            dam += shot01.hit_check_damage_sord(P, H, D);
            dam += shot02.hit_check_damage(P, H, D);
            return dam;
        }

        //--耐性を返す--//
        //--xが斬撃、yが光、zが闇--//--1が標準、0が無効、2が倍--//
        public override Vector4 get_resist(int i) {
            // Returns the same value for every i: light attacks do 2.5 times damage and the rest
            // do normal damage.
            return new Vector4(1, 2.5f, 1, 1);
        }


        //--シールドロック状態用--//
        //--シールド固定(0:攻賊--1:当身--2:気霊)-- //
        public override int get_shot_type() { return 1; }//--敵から出る気弾のシールドタイプを返す--//
        //--気弾の個数を返す--//
        public override int get_shot_max(int sn) {
            // sn is ignored; every shield query goes to shot02.
            return shot02.get_max();
        }
        //--指定された気弾の位置を返す--//
        public override Vector3 get_shot_pos(int sn, int i) {
            return shot02.get_pos(i);
        }
        //--指定された気弾の当たり位置を返す--//
        public override Vector4 get_shot_hit_size(int sn, int i) {
            return shot02.get_hit_size(i);
        }
        //--指定された気弾のダメージを返す--//
        public override float get_shot_damage(int sn, int i) {
            return shot02.get_damage(i);
        }
        //--指定された気弾にダメージを与える--//
        public override void hit_shot_damage(int sn, int i, float D) {
            shot02.set_damage(i, D);
        }


        //--オブジェクト描画--//
        protected override void DrawGameObjectsWithShaderInstancing() {
            // The destination blend is saved here and restored after all parts are drawn, because
            // parts 2 and 3 switch it to additive.
            Blend defaultDestinationBlend = this.GraphicsDevice.RenderState.DestinationBlend;
            //--モデルの数だけ--//
            for (int Mn = 0; Mn < M_MAX; ++Mn) {
                int i = 0;//--識別用--//
                //--各モデルの頂点バッファのパーツをすべて表示する--//
                foreach (var part in instancedModel[Mn].ModelParts) {
                    // Parts 2 and 3 are drawn additively with Blend.One; every other part uses
                    // normal alpha blending.
                    if (i == 2 || i == 3) {
                        this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                    } else {
                        this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                    }

                    // The arrays only grow, to fit the largest MaxInstances seen so far.
                    if (instanceParam0.Length < part.MaxInstances) {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    var effect = part.Effect;

                    //--フェードイン--//
                    float blend_r = 1;
                    Vector3 e_col = effect.Parameters["EmissiveColor"].GetValueVector3();
                    int emi = 0;
                    // Parts whose EmissiveColor has a length over 1 are flagged as emissive for
                    // Begin_tec and End_tec.
                    if (e_col.Length() > 1) emi = 1;//発光物の場合//

                    //--情報を入力し、エフェクトを開始する--//
                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), emi);

                    // Objects are sent in batches of at most MaxInstances. k moves on inside the
                    // fill loop, and the same arrays are refilled and drawn for each batch.
                    int k = 0;
                    while (k < gameObjectCount) {
                        //オブジェクト数がバッファの一度にシェーダできるインスタンスの数以下の場合// 
                        int instancesToDraw = Math.Min(gameObjectCount - k, part.MaxInstances);
                        //--インスタンスの数だけ行列を作成する--//
                        for (int j = 0; j < instancesToDraw; j++) {
                            instanceParam0[j].X = gameObjects[k].Position.X;
                            instanceParam0[j].Y = gameObjects[k].Position.Y;
                            instanceParam0[j].Z = gameObjects[k].Position.Z;
                            instanceParam0[j].W = gameObjects[k].Scale;
                            instanceParam1[j].X = gameObjects[k].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[k].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[k].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[k].Rotation;
                            instanceParam2[j].X = 1;
                            instanceParam2[j].Y = 1;
                            instanceParam2[j].Z = 1;
                            // Parts 2 and 3 flap with sin(color.X), mirrored between the two, up
                            // to 45 degrees on Y and 6 degrees on Z, at 70% alpha.
                            if (i == 2 || i == 3) {
                                float f = (float)Math.Sin(MathHelper.ToRadians(gameObjects[k].color.X));
                                if (i == 3) f *= -1;
                                instanceParam1[j].Y += MathHelper.ToRadians(f * 45);
                                instanceParam1[j].Z += MathHelper.ToRadians(f * -6);
                                instanceParam2[j].W = gameObjects[k].color.W * blend_r * 0.7f;
                            } else {
                                instanceParam2[j].W = gameObjects[k].color.W * blend_r;
                                // Parts 4 and 5 sit 0.8×Scale behind the body along its heading
                                // and turn to the lagging heading color.Y.
                                if (i == 4 || i == 5) {
                                    Vector3 tmp_v;//--ずらし位置--//
                                    tmp_v = new Vector3(0, -0.8f * gameObjects[k].Scale, 0);
                                    tmp_v = Vector3.Transform(tmp_v, Matrix.CreateRotationZ(gameObjects[k].RotateAxis.Z));
                                    instanceParam0[j].X += tmp_v.X;
                                    instanceParam0[j].Y += tmp_v.Y;
                                    instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[k].color.Y);
                                }
                                // Parts 6 and 7 hang a further 1.2×Scale along color.Y from that
                                // joint and turn to color.Z, so the chain follows the body's turns
                                // with more and more delay.
                                if (i == 6 || i == 7) {//--レーザー部分--//
                                    Vector3 tmp_v, tmp_v2;//--ずらし位置--//
                                    tmp_v = new Vector3(0, -0.8f * gameObjects[k].Scale, 0);
                                    tmp_v = Vector3.Transform(tmp_v, Matrix.CreateRotationZ(gameObjects[k].RotateAxis.Z));
                                    tmp_v2 = new Vector3(0, -1.2f * gameObjects[k].Scale, 0);
                                    tmp_v2 = Vector3.Transform(tmp_v2, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[k].color.Y)));
                                    instanceParam0[j].X += tmp_v.X + tmp_v2.X;
                                    instanceParam0[j].Y += tmp_v.Y + tmp_v2.Y;
                                    instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[k].color.Z);
                                }
                            }
                            ++k;
                        }
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();//--値のアップデート--//

                        //--描画実行--//
                        part.Draw(instancesToDraw);
                    }
                    //--終了処理--//
                    part.End_tec(emi);
                    ++i;
                }
            }
            // The saved blend is put back so that later draws are not left in additive mode.
            this.GraphicsDevice.RenderState.DestinationBlend = defaultDestinationBlend;
        }//--描画メソッド終了--//
    }

}
