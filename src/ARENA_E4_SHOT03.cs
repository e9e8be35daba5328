/*
 * Drives one enemy arm that acts as a blade, with all poses relative to the body pose in jiki_pos
 * and jiki_roll. Each frame, move eases the arm's roll, scale and position toward targets picked
 * by the shared selected_flg and action_flg, and the timers selected_timer and action_timer. While
 * selected_timer is above zero, move rebuilds the blade vector sord_col_vect and the hand offset
 * sord_pos and feeds a trail effect. hit_check and hit_check_EX test points against that blade,
 * sweeping it through the roll change stored in arm_set_roll_d, and spawn chip and light effects
 * on hits. draw_sub renders each active arm with a world matrix that uses the same rotation order
 * as the blade vector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class ARENA_E4_SHOT03 : ARM_BASE
    {
        /// <summary>
        /// JIKI_MAX sizes every per-arm array here and is passed to the base as the arm count.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        All_effect all_e;
        /// <summary>
        /// arm_set_pos is the unrotated local offset of the arm, and arm_set_roll is its target
        /// roll in degrees; move copies arm_set_roll into roll at the end of each pass.
        /// </summary>
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Holds how far the roll moved during the last frame; hit_check_damage_sord sweeps the
        /// blade by this amount.
        /// </summary>
        Vector3[] arm_set_roll_d = new Vector3[JIKI_MAX];
        /// <summary>
        /// Scale taken in the constructor (2 on every axis); every easing target in move is a
        /// multiple of it.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        Chip_effect_01 chip;
        /// <summary>
        /// One trail effect per arm, fed in move while the blade exists.
        /// </summary>
        jiki_arm_01_pori_effect_01_enemy[] pori = new jiki_arm_01_pori_effect_01_enemy[JIKI_MAX];

        /// <summary>
        /// Ranges from 0 to 100: it rises by 2 per frame while selected and falls by 5 while not,
        /// and it controls both the blade and how far the arm is pulled back.
        /// </summary>
        float selected_timer;

        /// <summary>
        /// sord_col_vect runs from hand to tip in world orientation, and sord_pos is the hand's
        /// offset from pos.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        Vector3[] sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Blade length is scale.X times this; with scale.X eased to 6 the blade is 14.4 units and
        /// the hand offset 2.88.
        /// </summary>
        float d_scl = 2.4f;

        public ARENA_E4_SHOT03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_arm_07_right";
            for (int k = 0; k < MAX; k++)
            {
                HP[k] = 100f;
                pos[k] = Vector3.Zero;
                roll[k] = Vector3.Zero;
                scale[k] = Vector3.One * 2;
                scale_def[k] = scale[k];
                timer[k] = 0;
                dead_timer[k] = 0;
                flg[k] = false;
                arm_set_pos[k] = Vector3.Zero;
                arm_set_roll[k] = Vector3.Zero;
                sord_col_vect[k] = Vector3.Zero;
                sord_pos[k] = Vector3.Zero;
                // W of hit_size is 1 and X is 0.5 for every arm.
                hit_size[k] = new Vector4(0.5f, 0, 0, 1);
            }
            // move overwrites this every frame, with 0.45 while selected and 1.0 while not.
            boost_roll_speed = 0.5f;

            chip = new Chip_effect_01(game, E, Random_Seed);
            // Both effects are added to game.Components, so the framework updates and draws them
            // apart from this arm; Dispose releases them together with the arm.
            game.Components.Add(chip);
            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed); game.Components.Add(pori[0]);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            base.Dispose(disposing);
        }
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                // Side sign: index 0 gives 1 and index 1 would give -1, mirroring offsets and roll
                // directions.
                float lr = -i * 2 + 1;
                // Cycles through 0 to 99.
                timer[i] += 1;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }
                // The arm responds to selection only while all_e reports the body flag; otherwise
                // the death branch shrinks it.
                if (all_e.get_jiki_flg())
                {

                    if (selected_flg)
                    {
                        // selected_timer and action_timer are single fields, so every pass of the
                        // loop steps them.
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }
                        if (action_flg)
                        {//action
                            // While swinging, action_timer counts down by 2, so a swing from full
                            // charge emits for 50 frames.
                            action_timer -= 2;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            // The Z roll climbs by 15 degrees per frame for index 0 and stops at
                            // 240; only this upper bound is clamped.
                            arm_set_roll[i].Z += lr * 15;
                            if (arm_set_roll[i].Z > 240)
                            {
                                arm_set_roll[i].Z = 240;
                            }

                            if (action_timer > 0)
                            {

                                // An explosion and an attack effect sit at the blade tip every
                                // frame until action_timer reaches 0.
                                all_e.bom_ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 1, 3, new Vector4(1f, 0.2f, 0f, 1f));
                                all_e.atk_bom.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 5f, 3f, -0.2f, 50f, Vector4.One, 0);
                            }
                        }
                        else
                        {//non action
                            // While recovering, action_timer charges back by 2 per frame and the
                            // roll returns by 12 degrees per frame, clamped at -60 for positive lr
                            // and at 60 for negative lr.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                            arm_set_roll[i].Z -= lr * 12;
                            if (arm_set_roll[i].Z < -60 && lr > 0)
                            {
                                arm_set_roll[i].Z = -60;
                            }
                            if (arm_set_roll[i].Z > 60 && lr < 0)
                            {
                                arm_set_roll[i].Z = 60;
                            }
                            // The tip keeps emitting until the charge is full at 100.
                            if (action_timer < 100)
                            {
                                all_e.bom_ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 1, 3, new Vector4(1f, 0.2f, 0f, 1f));
                            }
                        }

                        float def_scl = 1f;
                        // Eases scale 10% of the way toward three times scale_def each frame by
                        // shifting the target to the origin, damping and shifting back; from 2
                        // toward 6, one frame gives (2-6)*0.9+6 = 2.4.
                        scale[i] -= scale_def[i] * 3 * def_scl;
                        scale[i] *= 0.9f;
                        scale[i] += scale_def[i] * 3 * def_scl;
                        // The X roll decays toward 0.
                        arm_set_roll[i].X *= 0.9f;
                        boost_roll_speed = 0.45f;
                    }
                    else
                    {
                        boost_roll_speed = 1.0f;
                        // Out of selection both timers fall by 5 per frame, so selected_timer goes
                        // from 100 to 0 in 20 frames.
                        selected_timer -= 5;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }
                        action_timer -= 5;
                        if (action_timer < 0)
                        {
                            action_timer = 0;
                        }
                        // Uses the same shift, damp and shift-back easing, moving the roll 10% of
                        // the way toward (-90, 0, -90*lr) each frame.
                        arm_set_roll[i] -= new Vector3(-90, 0, -90 * lr);
                        arm_set_roll[i] *= 0.9f;
                        arm_set_roll[i] += new Vector3(-90, 0, -90 * lr);

                        // Each axis has its own target and rate: X eases toward 1.5 times default
                        // at 20% per frame, Y toward default at 5%, and Z toward 2.5 times default
                        // at 5%.
                        scale[i].X -= scale_def[i].X * 1.5f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 1.5f;

                        scale[i].Y -= scale_def[i].Y * 1f;
                        scale[i].Y *= 0.95f;
                        scale[i].Y += scale_def[i].Y * 1f;

                        scale[i].Z -= scale_def[i].Z * 2.5f;
                        scale[i].Z *= 0.95f;
                        scale[i].Z += scale_def[i].Z * 2.5f;

                    }
                    // The blade vectors are refreshed only while selected_timer is positive; at 0
                    // they keep their last values.
                    if (selected_timer > 0)
                    {
                        // The blade starts along local X with length scale.X*d_scl, mirrored by
                        // lr, then takes the arm's X, Y and Z rolls and then the body's, the same
                        // order as the world matrix in draw_ramber_EX, so it follows the drawn
                        // model.
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * lr, 0, 0);
                        #region vect
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        #endregion
                        // The hand point lies 20% of the blade length along the same direction.
                        Vector3 hand_v = new Vector3(scale[i].X * d_scl * lr * 0.2f, 0, 0);

                        #region hand_v
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        hand_v = Vector3.Transform(hand_v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        #endregion
                        sord_pos[i] = hand_v;

                        #region eff_part

                        // The trail is centred halfway along the blade and sized at 0.55 of the
                        // blade length.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f, 25, arm_set_roll[i], jiki_roll, new Vector3(0f, -0.1f, 0f), sord_col_vect[i].Length() * 0.55f, new Vector4(1f, 0.25f, 0.1f, 0.5f));
                        #endregion
                    }
                    
                }
                else
                {//death
                    // In the death branch, scale eases 5% per frame toward half of scale_def.
                    scale[i] -= scale_def[i] * 0.5f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.5f;
                }



                // Local X offset is lr at action_timer 0 and 1.7*lr at 100, so the arm reaches
                // further as it recharges; it is then turned by the body Z roll and the arm Z
                // roll.
                arm_set_pos[i] = new Vector3((lr + lr * action_timer / 100f * 0.7f), 0, 0);
                Vector3 v = arm_set_pos[i];
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                // Pulls the arm back and down: the factor is 1 when selected_timer is 0 and 0 at
                // 100, and at 50 this gives (-0.5, -0.125, 0).
                Vector3 v2 = new Vector3(-1, -0.25f, 0);
                v2 *= ((100f - selected_timer) / 100);
                v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + v + v2;
                // The delta must be taken before roll is overwritten; the hit sweep depends on it.
                arm_set_roll_d[i] = arm_set_roll[i] - roll[i];
                roll[i] = arm_set_roll[i];

            }


        }
        public float get_select_timer()
        {
            return selected_timer;
        }
        /// <summary>
        /// Blade damage counts only while selected_flg and the body flag are both set, and the
        /// total is scaled by the Y component of get_resist.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

                if (selected_flg && all_e.get_jiki_flg())
                {
                    damage += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
                }

           

            damage *= all_e.get_resist().Y;

            return damage;
        }
        /// <summary>
        /// Works like hit_check but passes EX_V and EX_N on; an EX_N of 1 mutes the hit sound.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0;

                if (selected_flg && all_e.get_jiki_flg())
                {
                    damage += hit_check_damage_sord(P, H, D, EX_V, EX_N);
                }



            damage *= all_e.get_resist().Y;

            return damage;
        }
       
        //sord
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float ans = 0;

            // Samples seven blade angles, with jt from -1.5 to 1.5 in steps of 0.5; each turns the
            // blade by -arm_set_roll_d.Z*jt degrees about Z, covering this frame's swing arc and
            // half of it again past either end.
            for (float jt = -1.5f; jt <= 1.5f; jt += 0.5f)
            {
                for (int i = 0; i < MAX; i++)
                {
                    // Inactive arms are skipped.
                    if (flg[i] == false)
                    {
                        continue;
                    }
                    float lr = -i * 2 + 1;

                    // An extension of length H.X, along the arm's current Z roll plus the body's,
                    // lengthens the blade by the target's radius.
                    Vector3 new_sord_col_vect = new Vector3(H.X * lr, 0, 0);
                    #region vect
                    new_sord_col_vect = Vector3.Transform(new_sord_col_vect, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                    #endregion

                    Vector3 s_v = sord_col_vect[i];

                    s_v = Vector3.Transform(s_v, Matrix.CreateRotationZ(MathHelper.ToRadians(-arm_set_roll_d[i].Z * jt)));


                    Vector3 col_v_2 = (s_v + new_sord_col_vect);

                    // Vector from the hand to the tested point.
                    Vector3 t2p_v1 = P - (pos[i] + sord_pos[i]);


                    // ld1 and ld2 are projection parameters, dot(v,t)/|v|^2, giving where the
                    // point's foot falls along each vector: 0 at the hand, 1 at the vector's end.
                    // If H.X is 0, ld2 divides by zero and gives NaN or infinity, so only the ld1
                    // test can pass.
                    float ld1 = (col_v_2.X * t2p_v1.X + col_v_2.Y * t2p_v1.Y + col_v_2.Z * t2p_v1.Z) / (col_v_2.X * col_v_2.X + col_v_2.Y * col_v_2.Y + col_v_2.Z * col_v_2.Z);
                    float ld2 = (new_sord_col_vect.X * t2p_v1.X + new_sord_col_vect.Y * t2p_v1.Y + new_sord_col_vect.Z * t2p_v1.Z) / (new_sord_col_vect.X * new_sord_col_vect.X + new_sord_col_vect.Y * new_sord_col_vect.Y + new_sord_col_vect.Z * new_sord_col_vect.Z);
                    if ((ld1 > 0 && ld1 < 1) || (ld2 > -1 && ld2 < 0))
                    {
                        // touen_v1 is the foot of the perpendicular on the blade line; the squared
                        // distance to it is compared with H.X squared plus scale.Y*d_scl*0.4.
                        Vector3 touen_v1;
                        touen_v1.X = ld1 * col_v_2.X;
                        touen_v1.Y = ld1 * col_v_2.Y;
                        touen_v1.Z = ld1 * col_v_2.Z;

                        if ((t2p_v1 - touen_v1).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.4f)
                        {
                            eye.set_shake(0.5f, 0.9f);
                            // Each arm that hits in a sample adds a fixed 5.5.
                            ans += 5.5f;

                            // H.W is split in three steps through get_hit_type, with each part's
                            // weighted value subtracted before the next part is read.
                            float ht = H.W;
                            float hit_type = all_e.get_hit_type(0, ht);
                            ht -= hit_type * 10000;
                            float hit_type_2 = all_e.get_hit_type(1, ht);
                            ht -= hit_type_2 * 100;
                            float kind = all_e.get_hit_type(2, ht);
                            ht -= kind * 100;

                            if (EX_N != 1 && hit_type == 1)
                            {
                                all_e.se.play_se_hit(3);
                            }
                            // Sparks appear unless H.W is 999 or the first hit type is 9, in which
                            // case the duller effect is used.
                            if (H.W != 999 && hit_type != 9)
                            {//spark effect

                                // Four orange chips within 60 degrees of 180, then four blue chips
                                // within 120 degrees, all placed at fraction ld1 along the current
                                // blade.
                                for (int fi = 0; fi < 4; fi++)
                                {
                                    float sita = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * ld1, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble() * 1f, -0.01f, new Vector3((0), 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0f, 0f, sita, 0f), new Vector4(1f, 0.4f, 0, 1f));
                                }
                                for (int fi = 0; fi < 4; fi++)
                                {
                                    float sita = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * ld1, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0f, new Vector3((0), 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0f, 0f, sita, 0f), new Vector4(0.2f, 0.5f, 1, 1f));
                                }

                                // gensu is 1, so one flash is made, angled at 90*lr plus up to
                                // 22.5 degrees either way.
                                float gensu = 1;
                                float sita2 = ((float)rnd.NextDouble() - 0.5f) * 45;
                                sita2 += 90 * lr;
                                for (float i2 = 0; i2 < gensu; i2++)
                                {
                                    float n_r = (2f + (float)rnd.NextDouble() * 2) * 3.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * ld1, 15, new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, sita2), Vector3.Zero, n_r, -n_r * 0.08f, new Vector4(0.15f, 0.5f, 1f, 0.2f));
                                }
                            }
                            else
                            {//dirty effect
                                // gensu is 1, so the term 360 / gensu * i2 is 0 and a single flash
                                // gets a random angle from 0 to 180.
                                float gensu = 1;
                                float sita = (float)rnd.NextDouble() * 180;
                                for (float i2 = 0; i2 < gensu; i2++)
                                {
                                    float n_r = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * ld1, 10, new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360 / gensu * i2 + sita), Vector3.Zero, n_r, -n_r * 0.05f, new Vector4(1f, 0.4f, 0.15f, 0.2f));
                                }                                
                            }


                        }
                    }
                }

                // The first sample with any hit returns, so hits from later angles are not added.
                if (ans > 0)
                {
                    return ans;
                }
            }

            // ans is always 0 once the loop finishes.
            if (ans > 0)
            {
                return ans;
            }
            return 0;
        }

        
        /// <summary>
        /// Picks an explosion by ht: 0 gives a small one, 1 a larger one and 100 the second effect
        /// type; any other value spawns nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 c0 = new Vector4(0f, 1f, 1f, 1f);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, c0);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, c0);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1, 1), 0.1f, 0.1f, 0.8f, -0.005f, c0);
            }
        }
        /// <summary>
        /// Draw renders nothing; the model is drawn through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
        public override void draw_sub()
        {

            draw_ramber_EX(1.0f, 1.0f);


        }



        #region draw_ramber_EX
        protected void draw_ramber_EX(float scl, float alfa)
        {

            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Pass 1 is used unless the part's EmissiveColor vector is longer than
                            // 1, which selects pass 0.
                            int mode = 1;
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                mode = 0;
                            }

                            // The effect and then the pass are begun here and ended in reverse
                            // order after drawing.
                            part.Effect.Begin();

                            part.Effect.CurrentTechnique.Passes[mode].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());

                            part.Effect.Parameters["alfa"].SetValue(1.0f * alfa);

                            Matrix world = Matrix.Identity;
                            Matrix iworld = Matrix.Identity;
                            // Rows multiply left to right, so scale comes first, then the arm's
                            // rolls, then the body's rolls.
                            world *= Matrix.CreateScale(scale[i] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before translation, so iworld covers only scale
                            // and rotation.
                            iworld = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[i]);
                            part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(part, iworld);

                            // Parameters set after the pass has begun need CommitChanges before
                            // drawing.
                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives
                                (
                                    PrimitiveType.TriangleList,
                                    part.BaseVertex, 0, part.NumVertices,
                                    part.StartIndex, part.PrimitiveCount
                                );
                            part.Effect.CurrentTechnique.Passes[mode].End();
                            part.Effect.End();

                        }
                    }

                }
            }
        }
        #endregion



    }

}
