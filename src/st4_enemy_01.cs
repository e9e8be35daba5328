/*
 * Runs a stage-4 enemy group whose members fly into formation slots, spin, and fire aimed bursts
 * through an owned shot component. set_obj_TP spawns members. set_target_id lays out their slots
 * in a line behind a leader point, and sort_target_id closes gaps when a slot's ID disappears.
 * UpdateGameObjects moves members, counts their firing timer, fires, and removes them, giving
 * items and score on a kill. Incoming damage is ignored until shot_motion reaches 100 and is then
 * scaled by shot_timer; drawing animates the model parts from the same two values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class st4_enemy_01 : CHARACTER_INC
    {
        const int MOD_MAX = 1;

        st4_enemy_01_shot shot01;

        /// <summary>
        /// The shot component is added to the game's components here and disposed in Dispose.
        /// lost_range is the base distance for removing members in UpdateGameObjects.
        /// </summary>
        public st4_enemy_01
            (int id,Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST4/e01/enemy_01";

            shot01 = new st4_enemy_01_shot(game, E, AL,Random_Seed);
            this_game.Components.Add(shot01);

            lost_range = 1.1f;
            damage = 100;

            this.DrawOrder = 50;
        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
         
            base.Dispose(disposing);
        }

        protected override void UpdateGameObjects()
        {
            // i advances only when a member survives, so after void_obj(i) the same index is
            // examined again.
            for (int i = 0; i < gameObjectCount; )
            {
                // The removal range grows with size: a member of Scale 2 uses 1.1 + 0.1 = 1.2.
                if (gameObjects[i].Update(lost_range + gameObjects[i].Scale * 0.05f, eye))
                {
                    shot_motion_update(i, 1);

                    // A negative Z climbs toward zero: Z = -10 becomes -9.75 * 0.985 ≈ -9.60 in
                    // one frame. Once Z is no longer negative it is pinned to 0.
                    if (gameObjects[i].Position.Z < 0)
                    {
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.985f;
                    }
                    else
                    {
                        gameObjects[i].Position.Z = 0;
                    }

                    // After 10 frames, RollV.X rises by 1 per frame up to 400. set_target_id reads
                    // it in hard mode.
                    if (gameObjects[i].action_timer > 10)
                    {/*弾登場後の挙動*/
                        if (gameObjects[i].ID != 999)
                        {
                            gameObjects[i].RollV.X += 1.0f;
                            if (gameObjects[i].RollV.X > 400)
                            {
                                gameObjects[i].RollV.X = 400;
                            }

                            // Each frame, the offset from move_target_pos is multiplied by rate.
                            // At action_timer 30 the offset keeps 80%, and from 150 on rate is 0,
                            // so the member sits exactly on its slot. ID 999 has no slot and
                            // instead drifts down 0.1 per frame.
                            float rate = (1 - gameObjects[i].action_timer / 150.0f);
                            if (rate < 0) { rate = 0; }

                            gameObjects[i].Position -= gameObjects[i].move_target_pos;
                             gameObjects[i].Position *= rate;
                             gameObjects[i].Position += gameObjects[i].move_target_pos;
                        }
                        else
                        {
                            gameObjects[i].Position += new Vector3(0, -0.1f, 0);
                        }
                    }

                    // shot_timer counts only after 60 frames, in action_mode 1, and while X lies
                    // strictly between the two get_sand_box bounds. Outside those bounds the timer
                    // freezes mid-cycle.
                    if (gameObjects[i].action_timer > 60)
                    {
                        if (gameObjects[i].action_mode == 1 && gameObjects[i].Position.X > (eye.get_sand_box(0, -0.95f)) && gameObjects[i].Position.X < (eye.get_sand_box(0, 0.95f)))
                        {   //gameObjects[i].action_mode == 1 は発射モードの意味
                            gameObjects[i].shot_timer += 1;
                        }

                        if (gameObjects[i].shot_timer > 100)
                        {
                            for (int j = 0; j < 1; j += 1)
                            {
                                // The single pass turns shot_roll toward target_pos at rate 1.0
                                // every frame once the timer passes 100, so the aim keeps tracking
                                // between bursts.
                                gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
                            }
                            // shot_timer values 129 to 139 fire one bullet per frame, 11 per
                            // burst. Each bullet starts 1.5 * Scale out along the aim angle, with
                            // a jitter of -2 to 2 on its Z angle and a speed of 1.5 + (-10..14) *
                            // 0.1, which is 0.5 to 2.9.
                            if (gameObjects[i].shot_timer > 128 && gameObjects[i].shot_timer < 140 && gameObjects[i].shot_timer % 1 == 0)
                            {
                                Vector3 a = new Vector3(0, 1.5f * gameObjects[i].Scale, 0);
                                a = Vector3.Transform(a, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                                shot01.set_obj(gameObjects[i].Position + a, gameObjects[i].shot_roll + new Vector3(0, 0, rnd.Next(-2, 3)), 1.5f + rnd.Next(-10, 15) * 0.1f);
                            }

                            // The timer resets to 100 once it passes 180 for IDs below 100, 240
                            // for other IDs except 999, and 210 for ID 999. Bursts therefore
                            // repeat about every 81, 141 or 111 counted frames.
                            if (gameObjects[i].ID != 999)
                            {
                                if (gameObjects[i].ID < 100)
                                {
                                    if (gameObjects[i].shot_timer > 100 + 80)
                                    {
                                        gameObjects[i].shot_timer = 100;
                                    }
                                }
                                else
                                {
                                    if (gameObjects[i].shot_timer > 100 + 140)
                                    {
                                        gameObjects[i].shot_timer = 100;
                                    }
                                }
                            }
                            else
                            {
                                if (gameObjects[i].shot_timer > 100 + 110)
                                {
                                    gameObjects[i].shot_timer = 100;
                                }
                            }
                        }
                    }

                    // Rotation advances 1 degree per frame. The axis Z follows move_roll.Z, which
                    // is in degrees, and all angles are normalized.
                    gameObjects[i].RotateAxis.X = 0;
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation((gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y));
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

                    gameObjects[i].Rotation = FastMath.NormalizeRotation((gameObjects[i].Rotation + MathHelper.ToRadians(1)));

                    // Tex_scale pulses between 0.5 and 1.0, one full cycle per 360 frames of
                    // action_timer.
                    float val = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1f));
                    val = val * 0.5f + 0.5f;
                    gameObjects[i].Tex_scale = 0.5f + 0.5f * val;
                    i++;
                }
                else
                {
                    // Only members with HP below zero are treated as killed; those that left range
                    // are removed silently. Score is 1000 * Scale², so Scale 2 gives 4000, and the
                    // item count is 15 * Scale truncated.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position,
                                           (int)(15.0f * gameObjects[i].Scale),
                                           new Vector4(1.5f, 0.5f, 0.1f, 1.0f) * 1.5f,
                                           1.0f * (1.0f + gameObjects[i].Scale * 0.5f),
                                           0.7f, 180);

                        all_e.add_score(1000 * gameObjects[i].Scale * gameObjects[i].Scale);
                        all_e.se.play_se_bom(1);
                    }
                    void_obj(i);
                }
            }

            // If the capacity was lowered, the live count is cut down to it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// shot_motion ramps up 5 per call to 100 (20 calls from 0) when stm &gt; 0, otherwise it
        /// falls 2 per call to 0. This file only passes 1.
        /// </summary>
        void shot_motion_update(int i, float stm)
        {
            if (stm > 0)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 5;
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
        /// Adds an orange burst on top of the base class explosion.
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15.0f, 3.0f, 0.6f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }

        /// <summary>
        /// Spawns only while below targetObjectCount; extra calls are ignored. R serves both as the
        /// rotation and speed vector and as the initial aim.
        /// </summary>
        public void set_obj_TP(Vector3 P, Vector3 R, float SCL, Vector3 TP, Vector3 RS,int act,int id)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 TV = new Vector3(0, 0.1f, 0);//進行方向
                Vector4 MV = new Vector4(R.X, R.Y, R.Z, 0);//回転方向＆移動速度
                gameObjects[gameObjectCount++].set_obj(P, TP, SCL, TV, MV, new Vector3(0, 0, 0), new Vector4(1, 1, 1, 1), id);

                gameObjects[gameObjectCount - 1].action_mode = act;

                // For example, get_dif() = 2 gives 10200 HP, and ID 999 would get 80% of that,
                // 8160. The hit radius X is 1.5 * SCL + 1.
                float HP = (4200 + all_e.get_dif() * 3000);
                if (id == 999)
                {
                    HP *= 0.8f;
                }

                gameObjects[gameObjectCount - 1].set_HP(HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f * SCL + 1, 0, 0, 10550.5f));

                gameObjects[gameObjectCount - 1].shot_roll = R;
                // RollV.X starts at 100, so hard mode's X easing factor starts at 0.995 - 0.1 =
                // 0.895.
                gameObjects[gameObjectCount - 1].RollV.X = 100;
            }
        }

        /// <summary>
        /// Slot q for IDs id..id+9 sits at P + LIST_POS * Scale * q, where LIST_POS is (0,-3,0)
        /// rotated by R.Z taken as radians. With q = 2, Scale 1 and R.Z = 0, the slot is P +
        /// (0,-6,0).
        /// </summary>
        public void set_target_id(int id, Vector3 P,Vector3 R)
        {
            Vector3 LIST_POS = new Vector3(0,-3,0);
            LIST_POS = Vector3.Transform(LIST_POS, Matrix.CreateRotationZ(R.Z));

            for (int q = 0; q < 10; q++)
            {
                for (int i = 0; i < gameObjectCount; i++)
                {
                    if (gameObjects[i].ID ==(id + q))
                    {
                        // When get_hard() returns 1, Y and Z snap to the slot, but the X offset is
                        // multiplied each call by 0.995 - 0.1 * RollV.X / 100. At RollV.X 400 that
                        // factor is 0.595, so X catches up faster as RollV.X grows.
                        if (all_e.get_hard() == 1)
                        {
                            gameObjects[i].move_target_pos.Y = (P + LIST_POS * (gameObjects[i].Scale * q)).Y;
                            gameObjects[i].move_target_pos.Z = (P + LIST_POS * (gameObjects[i].Scale * q)).Z;

                            gameObjects[i].move_target_pos.X -= (P + LIST_POS * (gameObjects[i].Scale * q)).X;
                            gameObjects[i].move_target_pos.X *= (0.995f - 0.1f*(gameObjects[i].RollV.X / 100.0f));
                            gameObjects[i].move_target_pos.X += (P + LIST_POS * (gameObjects[i].Scale * q)).X;
                        }
                        else
                        {
                            gameObjects[i].move_target_pos = P + LIST_POS * (gameObjects[i].Scale * q);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each of the IDs id..id+9 that has no member, members with IDs strictly between it
        /// and id+9 move down one ID. Their RollV.X is reset to 0, so in hard mode they ease slowly
        /// toward the new slot at first.
        /// </summary>
        public void sort_target_id(int id)
        {
            for (int qq = 0; qq < 10; qq++)
            {
                bool flg = false;
                //指定のIDがいた場合
                for (int ii = 0; ii < gameObjectCount; ii++)
                {
                    if (gameObjects[ii].ID == (id + qq))
                    {
                        flg = true;
                    }
                }

                if (flg == false)
                {//指定のものがいなくなった場合、後ろについてるものの座標を更新する
                    for (int ii = 0; ii < gameObjectCount; ii++)
                    {
                        if (gameObjects[ii].ID > (id + qq) && gameObjects[ii].ID < (id + 9))
                        {
                            gameObjects[ii].ID--;
                            gameObjects[ii].RollV.X = 0;
                        }
                    }
                }
            }
        }

        /*当たり判定*/
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Only the shot component's bullets deal damage here. Body contact goes through
            // get_contact_flg, which returns 40 for every member.
            float damage = 0;

            damage += shot01.hit_check_damage(P, H, D);

            return damage;
        }

        public override Vector4 get_resist(int i)
        {
            return new Vector4(1,1,1,1);
        }

        /*発射したショットのデータ*/
        public override int get_shot_type() { return 1; }
        /// <summary>
        /// The single shot type maps to shot01, and sn is ignored.
        /// </summary>
        public override int get_shot_max(int sn) { return shot01.get_max(); }

        public override Vector3 get_shot_pos(int sn, int i) { return shot01.get_pos(i); }
        public override Vector4 get_shot_hit_size(int sn, int i) { return shot01.get_hit_size(i); }
        public override float get_shot_damage(int sn, int i) { return shot01.get_damage(i); }

        public override void hit_shot_damage(int sn, int i, float D) { shot01.set_damage(i, D); }

        public override void hit_damage(int i, float d)
        {
            // No damage is taken until the member is fully deployed (shot_motion 100).
            if (gameObjects[i].shot_motion < 100)
            {
                return;
            }

            // Damage scales with the firing cycle: shot_timer below 5 takes 10%, below 30 takes
            // 40%, otherwise full. For example, d = 100 at shot_timer 10 removes 40 HP.
            if (gameObjects[i].shot_timer < 5)
            {
                gameObjects[i].add_HP(-d * 0.1f);
            }
            else if (gameObjects[i].shot_timer < 30)
            {
                gameObjects[i].add_HP(-d * 0.4f);
            }
            else
            {
                gameObjects[i].add_HP(-d);
            }
        }

        /*当たり判定用データの渡し*/
        public override Vector4 get_hit_size(int i) { 
            // A zero hit size until shot_motion reaches 100 keeps the player's shots from
            // registering, which matches hit_damage.
            if (gameObjects[i].shot_motion < 100)
            {
                return new Vector4(0, 0, 0, 0);
            }

            if (i <= gameObjectCount) { return gameObjects[i].get_hit_size(); }
            return Vector4.Zero; 
        }

        public override float get_contact_flg(int i)
        {
            return 40;
        }

        /// <summary>
        /// Members are drawn per model part in batches of up to MaxInstances. The instance arrays
        /// grow when a part allows more instances, and parts_id counts the parts of a model in
        /// order so that parts 1 to 6 get their own animation.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int d = 0; d < M_MAX; d++)
            {
                int parts_id = 0;
                foreach (InstancedModelPart instancedPart in instancedModel[d].ModelParts)
                {
                    if (instanceParam0.Length < instancedPart.MaxInstances)
                    {
                        instanceParam0 = new Vector4[instancedPart.MaxInstances];
                        instanceParam1 = new Vector4[instancedPart.MaxInstances];
                        instanceParam2 = new Vector4[instancedPart.MaxInstances];
                    }

                    Effect effect = instancedPart.Effect;
                    int tec_n = 0;
                    instancedPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_n);

                    for (int index = 0; index < gameObjectCount; )
                    {
                        int numInstances = Math.Min(gameObjectCount - index, instancedPart.MaxInstances);
                        for (int i = 0; i < numInstances; i++)
                        {
                            instanceParam0[i].X = gameObjects[index].Position.X;
                            instanceParam0[i].Y = gameObjects[index].Position.Y;
                            instanceParam0[i].Z = gameObjects[index].Position.Z;

                            //発射時の弾カウンタアニメ(Z移動)
                            if (parts_id >= 2 && parts_id <= 5)
                            {
                                float pz;
                                pz = gameObjects[index].shot_timer * 1.0f;
                                if (pz > 100) { pz = 100; }
                                Vector3 a = new Vector3(0, 0, -1.3f * gameObjects[index].Scale * (gameObjects[index].shot_motion / 100.0f));
                                a.Z *= ((100.0f - pz) / 100.0f);
                                instanceParam0[i].Z += a.Z;
                            }

                            //発射時の弾カウンタアニメ(表示)
                            if (parts_id == 5 || parts_id == 6)
                            {
                                float pz;
                                pz = gameObjects[index].shot_timer * 1.0f;
                                if (pz > 100) { pz = 100; }
                                float rate;
                                rate = (pz - 50) / 50.0f;
                                if (rate < 0) { rate = 0; }
                                instanceParam0[i].W = gameObjects[index].Scale * (gameObjects[index].shot_motion / 100.0f) * rate;
                            }
                            else
                            {
                                instanceParam0[i].W = gameObjects[index].Scale * (gameObjects[index].shot_motion / 100.0f);
                            }

                            instanceParam1[i].X = gameObjects[index].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[index].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[index].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[index].Rotation;

                            // Parts 3 to 6 take their Z angle from the aim (shot_roll.Z in
                            // degrees), so they turn with the homing.
                            if (parts_id >= 3 && parts_id <= 6)
                            {
                                instanceParam1[i].Z = MathHelper.ToRadians(gameObjects[index].shot_roll.Z);
                            }

                            //発射前後の動作(カウンタの移動先の緩急)
                            if (parts_id == 1)
                            {
                                float counter;
                                counter = gameObjects[index].shot_timer * 1.0f;
                                if (counter > 100) { counter = 100; }
                                Vector3 a = new Vector3(0, -1.3f * gameObjects[index].Scale * (gameObjects[index].shot_motion / 100.0f), 0);
                                a = Vector3.Transform(a, Matrix.CreateRotationZ(gameObjects[index].RotateAxis.Z));
                                instanceParam0[i].X += a.X;
                                instanceParam0[i].Y += a.Y;

                                float bx;
                                bx = 90.0f * (counter / 60);
                                if (bx > 90) { bx = 90; }
                                instanceParam1[i].X += MathHelper.ToRadians(bx);

                                //発射後はカウンタを遠ざける
                                if (counter > 60)
                                {
                                    instanceParam0[i].Z += -2.5f * gameObjects[index].Scale * ((counter - 60) / 40.0f);
                                }
                            }

                            instanceParam2[i].X = gameObjects[index].color.X;
                            instanceParam2[i].Y = gameObjects[index].color.Y;
                            instanceParam2[i].Z = gameObjects[index].color.Z;

                            // Alpha runs from 20% of color.W at shot_motion 0 to full at 100;
                            // shot_motion 50 gives 60%.
                            instanceParam2[i].W = gameObjects[index].color.W * (1.0f - (100 - gameObjects[index].shot_motion) / 100.0f * 0.8f);
                            index++;
                        }
                        // The parameters are set and committed for each batch before Draw, so each
                        // draw call uses that batch's instance data.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();

                        // Draw all instanced copies of this model part in one call.
                        instancedPart.Draw(numInstances);
                    }

                    instancedPart.End_tec(tec_n);

                    parts_id++;
                }
            }
        }
    }
}
