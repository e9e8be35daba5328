/*
 * Drives one boss body whose single object is pinned each frame to a pose supplied from outside
 * through set_jiki_state. An outside caller also sets arm targets, arm mode, door flags, a tint
 * target and set_flg through the public setters. UpdateGameObjects advances a wave timer and eases
 * the tint toward its target, then either pins each live object to jiki_pos and jiki_roll or, when
 * the object's Update returns false, spawns an explosion and removes it. get_arm_top_pos builds a
 * hand-tip offset from the arm base, the door angle, the arm roll and the stored roll. set_obj
 * seeds jiki_pos and arm_pos, so it must run before these are read, and the draw pass hands the
 * wave timer and tint to the shader for each model part.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

using InstancePipeline;





namespace jalvaNex
{
    /*================================================================================
    //
    //
    //
    //================================================================================*/
    internal class boss_04_box : BOSS_01_INC
    {
        //-------
        private const int MOD_MAX = 1;
        /// <summary>
        /// Handed to every object spawned by set_obj through set_HP.
        /// </summary>
        private float HP_def = 50000;       //HP
        //-------


        //-------
        private const int ARM_MAX = 1;
        /// <summary>
        /// All arm arrays are sized ARM_MAX and indexed by the i passed to the setters, which do no
        /// bounds check, so callers must keep i in 0..ARM_MAX-1.
        /// </summary>
        private Vector3[] arm_pos = new Vector3[ARM_MAX];           //左60
        private Vector3[] arm_roll = new Vector3[ARM_MAX];            //回転行列

        private Vector3[] arm_roll_target = new Vector3[ARM_MAX];   //左パーツの動かし方
        private float[] arm_mode = new float[ARM_MAX];              //モード
        private bool[] open_flg = new bool[ARM_MAX];                //扉
        /// <summary>
        /// Read as degrees in get_arm_top_pos; the constructor starts it at 180.
        /// </summary>
        private float[] open_timer = new float[ARM_MAX];            //扉制御

        /// <summary>
        /// Written by set_jiki_state and by set_obj; each update copies it onto the live object,
        /// and get_arm_top_pos reads it.
        /// </summary>
        private Vector3 jiki_roll;
        private Vector3 jiki_pos;

        //-------
        private Vector4 add_color = Vector4.Zero;
        /// <summary>
        /// add_color moves 3% of the way toward this value each frame in UpdateGameObjects.
        /// </summary>
        private Vector4 target_add_color = Vector4.Zero;

        //-------
        float wave_timer;

        //-------
        bool set_flg;
        //-------

        /*********************************************************/


        public boss_04_box(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, AL, MOD_MAX, Random_Seed)      //コンストラクタ
        {
            ID = id;
            // Stamped on each spawned object and wrapped back to 0 at 30 by set_obj.
            ID_count = 0;

            // MOD_MAX is 1, so this is the only model slot passed to the base.
            mod_name[0] = "MODEL/ENEMY/ST4/BOSS/box/boss_04_box";


            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;


            for (int i = 0; i < ARM_MAX; i++)
            {
                arm_mode[i] = 0;

                arm_pos[i] = Vector3.Zero;
                arm_roll[i] = Vector3.Zero;
                arm_roll_target[i] = Vector3.Zero;
                open_flg[i] = false;
                // At 180 the hand-tip vector (-25,0,0) in get_arm_top_pos is turned half a circle
                // about Y to about (25,0,0).
                open_timer[i] = 180;
            }


            damage = 100;
            atk_damage = 100;           //攻撃
            DrawOrder = 21;       //描画順
            limit_timer = 6000;
        }
        //---------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
        //---------------------------------------------------------------------
        private void roll_convert_set(int i, Vector3 R)         //オブジェクトの回転方向設定
        {
            // Takes degrees and stores radians; roll_convert_deg does the reverse for the same
            // object.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        //---------------------------------------------------------------------
        private Vector3 roll_convert_deg(int i)         //オブジェクトの回転方向設定
        {
            Vector3 ret = Vector3.Zero;

            ret.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            ret.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            ret.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return ret;
        }
        //---------------------------------------------------------------------
        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }
        //---------------------------------------------------------------------
        public void set_arm_roll(int i, Vector3 R)
        {
            arm_roll_target[i] = R;
        }
        //---------------------------------------------------------------------
        public void set_arm_mode(int i, float x)
        {
            arm_mode[i] = x;
        }
        //---------------------------------------------------------------------
        public void set_open_flg(int i, bool F)
        {
            open_flg[i] = F;
        }
        //---------------------------------------------------------------------
        public void set_set_flg(bool F)
        {
            set_flg = F;
        }
        //---------------------------------------------------------------------
        public void void_part()
        {
            // Runs each object's Update once and sets dead_flg to 4 on those whose Update returns
            // true; no object is removed here, so i always advances.
            for (int i = 0; i < gameObjectCount; )        //バッファオーバーしたオブジェクトへのアクセス防止
            {
                if (gameObjects[i].Update(lost_range, eye))       //死亡判定
                {
                    gameObjects[i].dead_flg = 4;
                }
                ++i;
            }
        }
        //---------------------------------------------------------------------
        public Vector3 get_arm_top_pos(int i)   //手の先の位置
        {
            // sig is 1 for arm 0 and -1 for arm 1, which mirrors both the tip's X offset and the
            // door angle.
            float sig = 1 - (i * 2);

            //腕（根本）の位置
            Vector3 ret2 = arm_pos[i] - jiki_pos;
             
            //手（先端）開く
            Vector3 AT = new Vector3(-25 * sig, 0, 0);
            // Rotations are applied in order: door angle, arm roll Z, then the stored roll Z and
            // Y; matrix rotations don't commute, so reordering moves the tip.
            AT = Vector3.Transform(AT, Matrix.CreateRotationY(MathHelper.ToRadians(open_timer[i] * sig)));

            //弾く場合の動き
            AT = Vector3.Transform(AT, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[i].Z)));

            //実機が動く
            AT = Vector3.Transform(AT, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
            AT = Vector3.Transform(AT, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));

            

            // Right after set_obj, arm_pos and jiki_pos are both P, so ret2 is zero and the result
            // is just the rotated tip offset.
            return (ret2 + AT);
        }
        //---------------------------------------------------------------------
        public void set_add_color(Vector4 COL)
        {

            target_add_color = COL;
        }
        //---------------------------------------------------------------------
        protected override void UpdateGameObjects()     //box
        {
            //---------------色変更---------------

            wave_timer += 4;
            // Advances 4 per frame and wraps at 1440, so it cycles every 360 frames; the draw pass
            // sends it to the shader as radians.
            if (wave_timer > 360 * 4) wave_timer -= 360 * 4;


            // Equivalent to add_color = target + (add_color - target) * 0.97, so the gap shrinks
            // by 3% per frame; with target 1 and start 0 it reads 0.03 after one frame and about
            // 0.26 after ten.
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;

            //----------------------発射準備
            for (int i = 0; i < gameObjectCount; )        //バッファオーバーしたオブジェクトへのアクセス防止
            {
                // i advances only for live objects; after a removal the same index is checked
                // again.
                if (gameObjects[i].Update(lost_range,eye))       //死亡判定
                {
                    //--------------------位置移動モード
                    if (set_flg == true)
                    {
                        // The live object takes the outside pose every frame, so no motion of its
                        // own carries over between frames.
                        gameObjects[i].Position = jiki_pos;
                        gameObjects[i].RotateAxis = jiki_roll;
                    }
                    else
                    {
                        gameObjects[i].Position = jiki_pos;
                        gameObjects[i].RotateAxis = jiki_roll;
                    }
                    ++i;
                }
                else
                {
                    //---------------死亡時の処理----------
                    set_bom(i);

                    void_obj(i);
                }
            }

            if (targetObjectCount < gameObjectCount)        //作りすぎは消す
            {
                // Drops any objects above the current cap.
                gameObjectCount = targetObjectCount;        //作れる最大数
            }



        }
        //---------------------------------------------------------------------
        private void shot_motion_update(int i,float stm)
        {
            // With stm 1 the value climbs by 4 toward 100, otherwise it falls by 2 toward 0; from
            // 98 it can reach 102 for one frame before being set to 100, and from 1 it can reach
            // -1 before being set to 0.
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 4;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }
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
                }
            }
        }
        /// <summary>
        /// Same rise-by-4 and fall-by-2 rule as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i,float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                {
                    gameObjects[i].back_motion += 4;
                }
                else
                {
                    gameObjects[i].back_motion = 100;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0)
                {
                    gameObjects[i].back_motion -= 2;
                }
                else
                {
                    gameObjects[i].back_motion = 0;
                }
            }
        }
        //---------------------------------------------------------------------
        public override void set_bom(int i)
        {
            base.set_bom(i);
            // Adds an orange burst from the bom_ef_3 effect at the object's position on top of the
            // base explosion.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.5f * 0.6f, new Vector4(1.0f, 0.4f, 0, 1));
        }
        //---------------------------------------------------------------------
        public override void set_obj(Vector3 P, int act)
        {
            // A spawn happens only below the cap, but the arm and body positions below are reset
            // to P in every case.
            if (gameObjectCount < targetObjectCount)        //もし最大数以下なら
            {
                Vector3 V = new Vector3(0, 0.23f, 0);      //向き
                Vector4 R = new Vector4(0,0,180, 0);     //回転向き

                // Gives a random Z spin rate in the range -2.5..2.5.
                Vector3 Rsp = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);      //回転方向

                gameObjects[gameObjectCount++].set_obj(P, 6,
                                        V,
                                        R,
                                        Rsp,
                                        new Vector4(1f, 1f, 1f, 1.0f), ID_count);
                ++(ID_count);

                // Keeps the stamped IDs in 0..29.
                if (ID_count >= 30) ID_count = 0;

                gameObjects[gameObjectCount - 1].action_mode = act;
                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                //当たり判定のセット
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2, 0, 0, 10520.7f));

            }


            //動きのメイン
            for (int i = 0; i < M_MAX; i++)
            {
                //攻撃パーツ
                arm_pos[i] = P;
            }
            //まず先に機体の位置が出現
            jiki_pos = P;
        }

        //---------------------------------------------------------------------
        public override void hit_damage(int i, float d)     //entityに当たったら
        {
            // Damage is taken only while dead_timer is 0.
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }          
        }
        public override void hit_bom_damage(int i, float d)     //entityに当たったら
        {
            if (gameObjects[i].dead_timer == 0)
            {
                // Bomb hits deal a quarter of d; a 400-point bomb removes 100 HP.
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }
        //---------------------------------------------------------------------
        public override int get_shot_type()
        {
            // This boss always reports shot type 0.
            return 0;
        }
        //---------------------------------------------------------------------
        protected override void DrawGameObjectsWithShaderInstancing()
        {

            //---------------------------------過去
            for (int cl = 0; cl < M_MAX; cl++)
            {
                //--------------------------------
                int cnt2 = 0;
                // tc picks the shader technique per model part: part 0 gets 1, part 1 gets 0, and
                // every later part gets 1.
                int tc = 0;
                foreach (InstancedModelPart part in instancedModel[cl].ModelParts)
                {
                    // Resize the instancing array if needed.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        // The arrays only grow, to the largest MaxInstances seen so far.
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    // Set shader parameters.
                    Effect effect = part.Effect;
                    float INSLCL = 1.0f;

                    if (cnt2 == 1)//ETC
                    {
                        tc = 0;
                    }
                    else
                    {
                        tc = 1;
                    }

                    // wave_timer runs 0..1440, so the shader receives an angle of up to four full
                    // turns.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);


                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tc);

                    for (int i = 0; i < gameObjectCount; )
                    {
                        // Objects are sent in chunks no larger than MaxInstances; 130 objects with
                        // MaxInstances 50 draw as 50, 50 and 30.
                        int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                        // Fill in the instancing array.
                        for (int j = 0; j < batchSize; j++)
                        {
                            //pos
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            instanceParam0[j].W = gameObjects[i].Scale * INSLCL;

                            //rotate
                            instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[i].Rotation;

                            //color
                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;

                            ++i;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // Commits the parameter changes so this batch uses the arrays just filled.
                        effect.CommitChanges();

                        // Draw the batch.
                        part.Draw(batchSize);
                    }
                    part.End_tec(tc);
                    // cnt2 counts parts so the next part picks its technique.
                    cnt2++;
                }
                //--------------------------------
            }
            //---------------------------------
        }

    }
}
