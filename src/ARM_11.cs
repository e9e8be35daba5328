/*
 * Drives two mirrored arm models on the player ship. Each move call eases their roll and scale
 * toward poses set by selection and player state, places them around jiki_pos, and, while a blade
 * is out, rebuilds per-arm blade vectors that both the trail effect and the hit test read, so hits
 * use the pose from the last move. Holding key bit 0 while selected charges boost_timer, and
 * releasing it after more than 10 counts pushes the ship along its facing until the timer drains.
 * hit_check and hit_check_EX test a target against both blades and apply damage, hit stop,
 * knockback and sound by the target's packed hit type, and draw_sub renders the meshes.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class ARM_11 : ARM_BASE
    {
        /// <summary>
        /// Passed to the base as the arm count and model count; the per-arm arrays below hold two
        /// entries each.
        /// </summary>
        const int JIKI_MAX = 2;
        const int MOD_MAX = 2;

        All_effect all_e;
        Chip_effect_01 chip;

        /// <summary>
        /// arm_set_roll is the eased roll in degrees that move copies into roll each step;
        /// arm_set_pos is rebuilt every step from action_timer.
        /// </summary>
        Vector3 [] arm_set_pos  = {Vector3.Zero, Vector3.Zero};
        Vector3 [] arm_set_roll = {Vector3.Zero, Vector3.Zero};
        /// <summary>
        /// Scale captured at construction; every scale ease in move targets a multiple of it.
        /// </summary>
        Vector3 [] scale_def    = { Vector3.Zero, Vector3.Zero };

        /// <summary>
        /// selected_timer rises or falls by 2 per arm iteration, clamped to 0..100; any nonzero
        /// value keeps the blade active, and it also sets how far the arms drop.
        /// </summary>
        float selected_timer;
        /// <summary>
        /// boost_timer counts up to boost_timer_max while charging and counts down while boost_flg
        /// is 1, the release phase in which the ship is pushed.
        /// </summary>
        float boost_timer=0f;
        int boost_flg = 0;
        float boost_timer_max = 60f;

        jiki_arm_01_pori_effect_01 [] pori = new jiki_arm_01_pori_effect_01[2];

        /// <summary>
        /// sord_pos is the offset from pos to the blade base and sord_col_vect the blade direction
        /// and length; move writes both and hit_check_damage_sord reads them.
        /// </summary>
        Vector3 [] sord_col_vect = {Vector3.Zero, Vector3.Zero};
        Vector3 [] sord_pos      = { Vector3.Zero, Vector3.Zero };
        /// <summary>
        /// Blade length per unit of scale.X; at the default scale of 2 the blade is 4 long.
        /// </summary>
        float d_scl = 2f;

        public ARM_11(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game,E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = @"MODEL/ARENA/01/arm/ARENA1_arm_right";
            mod_name[1] = @"MODEL/ARENA/01/arm/ARENA1_arm_left";

            // MAX comes from the base, while the local arrays are sized for two arms, so MAX must
            // not exceed 2.
            for (int I=0;I<MAX;I++)
            {
                HP[I] = 100f;
                pos[I] = Vector3.Zero;
                roll[I] = Vector3.Zero;
                scale[I] = Vector3.One * 2f;
                scale_def[I] = scale[I];
                timer[I] = 0;
                dead_timer[I] = 0f;
                flg[I] = false;

                arm_set_pos[I] = Vector3.Zero;
                arm_set_roll[I] = Vector3.Zero;

                sord_col_vect[I] = Vector3.Zero;
                sord_pos[I] = Vector3.Zero;

                hit_size[I] = new Vector4(0.5f, 0, 0, 1f);
            }

            boost_roll_speed = 1f;

            // The effects are registered as game components so the framework runs them; Dispose
            // releases them before the base.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);

            this.DrawOrder = 50;
            UpdateOrder = 20;
        }


        protected override void Dispose(bool disposing)
        {            
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Spawns two exhaust puffs 5 units along the ship's rotated -Y, turned 45 degrees to
        /// either side, drifting along the rotated (0, -0.3, 0). Size is 2.5 * scl_s + 0.1, so a
        /// half charge (0.5) gives 1.35 and a full one 2.6.
        /// </summary>
        private void boost_effect(float scl_s)
        {
            Vector3 M = new Vector3(0f, -0.3f, 0f);
            M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

            for (int I = -1; I < 2; I += 2)
            {
                Vector3 T = new Vector3(0f, -5f, 0f);
                T = Vector3.Transform(T, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + 45 * I)));
                all_e.bom_ef.set_obj_4(jiki_pos + T, 1, 20f, 2.5f * scl_s + 0.1f, -0.02f, M, new Vector4(1f, 0.5f, 0f, 0.8f)); 
            }
        }

        protected override void move()
        {
            Vector3 mu,w,H2;

            for (int I = 0; I < MAX; I++)
            {
                // mulit is 1 for arm 0 (the right model) and -1 for arm 1 (the left), mirroring
                // every X offset and Z angle.
                float mulit = -I * 2 + 1;

                timer[I]++;
                if(timer[I]>=100)
                {
                    timer[I] = 0;
                }

            // The branches below update the shared selected_timer, action_timer and boost_timer
            // inside the per-arm loop, so each advances once per arm in a single call.
            if (all_e.get_jiki_flg())
            {
                //-------プレイヤー状態：アクション----------

                if (selected_flg)
                {
                    

                    selected_timer += 2f;
                    if (selected_timer > 100f) selected_timer = 100f;

                    // Opens the arm by 10 degrees a step, clamped at +90 for the right arm and -90
                    // for the left.
                    arm_set_roll[I].Z += mulit * 10f;
                    if (arm_set_roll[I].Z > 90f) arm_set_roll[I].Z = 90f;
                    if (arm_set_roll[I].Z < -90f) arm_set_roll[I].Z = -90f;
                    // Eases scale toward 1.2 times its default, keeping 70 percent of the gap:
                    // from 2 toward 2.4 it becomes 2.4 + (2 - 2.4) * 0.7 = 2.12.
                    scale[I] -= scale_def[I] * 1.2f;
                    scale[I] *= 0.7f;
                    scale[I] += scale_def[I] * 1.2f;

                    boost_roll_speed = 1f;

                    // While bit 0 is held the arms charge; boost_flg is cleared, so the next
                    // release starts a fresh push.
                    if ((all_e.key.get_key_log(0) & 1) == 1)
                    {

                        boost_roll_speed = 0.7f;
                        boost_timer++;
                        if (boost_timer > boost_timer_max) boost_timer = boost_timer_max;
                        boost_flg = 0;

                        // boost_timer moves in whole steps from 0, so these float modulo tests are
                        // exact: a puff on even counts, sized by the charge fraction, and a camera
                        // shake on every fifth.
                        if (boost_timer % 2f == 0) boost_effect(boost_timer / boost_timer_max);
                        if (boost_timer % 5f == 0) eye.set_shake(0.35f, 0.8f);

                    }
                    else
                    {
                        // A release only starts a push after more than 10 counts of charge; a
                        // shorter tap leaves boost_timer as it is until the next hold or deselect.
                        if(boost_timer>10f&&boost_flg==0)
                        {
                            boost_flg = 1;
                            all_e.se.play_se_bom(7);                            

                        }

                        if (boost_flg == 1)
                        {
                            // Push strength follows the remaining charge: at 60 counts it is 0.24
                            // along the ship's rotated Y, dropping by 0.004 with each count
                            // drained.
                            mu = new Vector3(0f, 0.004f * boost_timer, 0f);
                            mu = Vector3.Transform(mu, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                            all_e.add_jiki_move_vect(mu);

                            boost_timer--;
                            if (boost_timer % 2f == 0) boost_effect(1f);
                            // The timer reaches -1 before this resets it to 0 and ends the push.
                            if (boost_timer < 0f)
                            {
                                boost_timer = 0f;
                                boost_flg = 0;
                            }
                            boost_roll_speed = 0f;
                        }
                    }

                }
                else
                {
                    // When deselected, the charge is dropped and selected_timer counts down, so
                    // the blade stays active until it reaches 0.
                    boost_timer = 0f;
                    boost_roll_speed = 1f;

                    selected_timer -= 2f;
                    if (selected_timer < 0f) selected_timer = 0f;

                    action_timer += 2f;
                    if (action_timer > 100f) action_timer = 100f;

                    // Eases roll toward Z = -30 * mulit, keeping 95 percent of the gap, while X
                    // and Y decay toward 0. From 90 on the right arm: -30 + (90 + 30) * 0.95 = 84.
                    arm_set_roll[I] -= new Vector3(0, 0, -30f * mulit);
                    arm_set_roll[I] *= 0.95f;
                    arm_set_roll[I] += new Vector3(0, 0, -30f * mulit);
                    scale[I] -= scale_def[I] * 0.5f;
                    scale[I] *= 0.8f;
                    scale[I] += scale_def[I] * 0.5f;
                }

                //-------プレイヤー状態：剣----------

                if (selected_timer > 0f)
                {
                    float ARM_0 = 15f;
                    // The blade vector has length scale.X * d_scl along X, negated for the left
                    // arm, and is turned by the arm roll (with ARM_0 added on Z) and then by the
                    // ship roll, each in X, Y, Z order.
                    sord_col_vect[I] = new Vector3(scale[I].X * d_scl * mulit, 0f, 0f);

                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationX(MathHelper.ToRadians(roll[I].X)));
                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationY(MathHelper.ToRadians(roll[I].Y)));
                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[I].Z + ARM_0 * mulit)));

                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                    sord_col_vect[I] = Vector3.Transform(sord_col_vect[I], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                    // Blade base: down by 1.2 times scale.Y and out by a quarter of the blade
                    // length, then given the same rotations as the blade vector. At scale 2.4 this
                    // is (1.2 * mulit, -2.88, 0) before rotation.
                    H2 = new Vector3(scale[I].X * d_scl * mulit * 0.25f, 0f, 0f);
                    w = new Vector3(0f, -scale[I].Y * 1.2f, 0f) + H2;

                    w = Vector3.Transform(w, Matrix.CreateRotationX(MathHelper.ToRadians(roll[I].X)));
                    w = Vector3.Transform(w, Matrix.CreateRotationY(MathHelper.ToRadians(roll[I].Y)));
                    w = Vector3.Transform(w, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[I].Z + ARM_0 * mulit)));

                    w = Vector3.Transform(w, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                    w = Vector3.Transform(w, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                    w = Vector3.Transform(w, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                    sord_pos[I] = w;

                    // The trail is centred on the blade midpoint, with a length of 0.55 times the
                    // blade.
                    pori[I].set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * 0.5f, 25f,
                        arm_set_roll[I] + new Vector3(0f, 0f, ARM_0 * mulit),
                        jiki_roll, new Vector3(0f, -0.1f, 0f),
                        sord_col_vect[I].Length() * 0.55f,
                        new Vector4(1, 0.2f, 0f, 0.3f));
                }

            }
            else
            {
                // With the player flag off, boost state is cleared and scale eases toward 0.8 of
                // its default, keeping 95 percent of the gap; selected_timer and roll are left
                // unchanged.
                boost_timer = 0f;
                boost_flg = 0;

                scale[I] -= scale_def[I] * 0.8f;
                scale[I] *= 0.95f;
                scale[I] += scale_def[I] * 0.8f;

            }

                // Arm X offset is mulit * (1 + 0.5 * action_timer/100 - 0.7 * (100 -
                // action_timer)/100 - 0.25), which is 1.25 * mulit at action_timer 100 and 0.05 *
                // mulit at 0.
                arm_set_pos[I] = new Vector3(mulit + mulit * action_timer / 100f * 0.5f, 0f, 0f);
                w = arm_set_pos[I];
                w.X -= mulit * 0.7f * ((100f - action_timer) / 100f);
                w.X -= mulit * 0.25f;

                // Both turns are about Z, so together they rotate the offset by the ship roll plus
                // the arm roll.
                w = Vector3.Transform(w, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                w = Vector3.Transform(w, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[I].Z)));

                // Drops the arm by up to 2 units along the ship's rotated -Y, in proportion to
                // selected_timer.
                mu = new Vector3(0, -2f, 0f);
                mu.Y *= (selected_timer / 100f);
                mu = Vector3.Transform(mu, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[I] = jiki_pos + w + mu;

                roll[I] = arm_set_roll[I];

            }

        }

        /// <summary>
        /// Damage applies only while the arms are selected and the player flag is set, and is
        /// scaled by get_resist().Y; EX_N 0 skips knockback.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float DAM = 0f;
            if (selected_flg && all_e.get_jiki_flg())
            {
                DAM += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
           DAM *= all_e.get_resist().Y;
            return DAM;
        }

        /// <summary>
        /// Same gate and scaling as hit_check, but EX_V and EX_N are passed on, so EX_N 1 adds
        /// knockback and extra flashes.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float DAM = 0f;
            if (selected_flg && all_e.get_jiki_flg())
            {
                DAM += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            DAM *= all_e.get_resist().Y;
            return DAM;
        }

        /// <summary>
        /// Tests P, with radius H.X, against each arm's blade and returns the summed damage, or 0
        /// on a miss. H.W carries the packed hit type and hit stop timing.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float DAM = 0f;
            //攻撃判定

            for (int I=0;I<MAX;I++)
            {
                float mulit = -I * 2 + 1;

                // H1 extends the blade past its tip by H.X, turned by the ship Z roll plus the arm
                // Z roll.
                Vector3 H1 = new Vector3(H.X * mulit, 0f, 0f);
                H1 = Vector3.Transform(H1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[I].Z)));
                Vector3 SA = sord_col_vect[I] + H1;
                Vector3 SA2 = SA;
                Vector3 SA1 = P - (pos[I] + sord_pos[I]);

                // scolar is P's offset from the blade base projected onto the extended blade, as a
                // fraction of its length, so 0 to 1 means P lies alongside it. scolar2 measures
                // against H1, so -1 to 0 accepts a point up to H.X behind the base. If H.X is 0,
                // scolar2 is NaN and only the scolar test can pass.
                float scolar = (SA2.X * SA1.X + SA2.Y * SA1.Y + SA2.Z * SA1.Z) / (SA2.X * SA2.X + SA2.Y * SA2.Y + SA2.Z * SA2.Z);
                float scolar2 = (H1.X * SA1.X + H1.Y * SA1.Y + H1.Z * SA1.Z) / (H1.X * H1.X + H1.Y * H1.Y + H1.Z * H1.Z);

                if ((scolar > 0 && scolar < 1) || ( scolar2 > -1 && scolar2 < 0))
                {
                    Vector3 SA4;
                    SA4.X = scolar * SA2.X;
                    SA4.Y = scolar * SA2.Y;
                    SA4.Z = scolar * SA2.Z;
                    // SA4 is the nearest point on the extended blade line. The squared distance to
                    // it is compared with H.X squared plus scale.Y * d_scl * 0.25; at H.X 0.5 and
                    // scale.Y 2.4 that is 0.25 + 1.2 = 1.45.
                    if ((SA1 - SA4).LengthSquared() < (H.X * H.X + scale[I].Y * d_scl * 0.25f))
                    {
                        eye.set_shake(0.4f, 0.9f);
                        // Each arm that hits adds 35. The multipliers below act on the running
                        // total, so a hit by the second arm also rescales damage the first arm
                        // added.
                        DAM += 35f;
                        if (all_e.get_jiki_boost_roll_flg()) DAM *= 1.5f;

                        // H.W is unpacked in steps: the type from get_hit_type(0) is removed at
                        // weight 10000, then two fields at weight 100 each, and the remainder is
                        // the hit stop time.
                        float RN = H.W;
                        float H_TP = all_e.get_hit_type(0, RN);
                        RN -= H_TP * 10000f;
                        float H_W2 = all_e.get_hit_type(1, RN);
                        RN -= H_W2 * 100f;
                        float H_W3 = all_e.get_hit_type(2, RN);
                        RN -= H_W3 * 100f;
                        float H_TIME = RN;

                        // Type 1 lengthens hit stop by half. Types 5 to 8 cut it to a quarter and,
                        // during a boost push, raise damage by half.
                        if (H_TP == 1f) H_TIME *= 1.5f;
                        else if(H_TP>=5f&&H_TP<9f)
                        {
                            if (boost_flg == 1) DAM *= 1.5f;                            
                            H_TIME *= 0.25f;
                        }

                        // A hit during the boost push adds a flat 140 and lengthens hit stop by 20
                        // percent.
                        if (boost_flg == 1)
                        {
                            DAM += 140f;
                            H_TIME *= 1.2f;                        
                        }                                          

                        // Hit stop is set before the type 6, 7 and 8 damage rules, so a type 7 hit
                        // still triggers it even though its damage becomes 0.
                        all_e.set_hit_stop(new Vector4(H_TIME, H_W3, H_W2, 0f));

                        if (H_TP == 6f) DAM *= 0.2f;
                        if (H_TP == 7f) DAM = 0f;
                        if (H_TP == 8f) DAM *= 8f;

                        // The knockback direction runs in XY from P to the hit point and is scaled
                        // by EX_V.X. When the points are under 0.5 apart it falls back to (0, -1,
                        // 0), so Normalize never gets a near-zero vector.
                        if (EX_N == 1)
                        {
                            Vector3 SA3 = pos[I] + sord_pos[I] + sord_col_vect[I] * scolar;
                            SA3 -= P;
                            SA3.Z = 0f;
                            if (SA3.Length() < 0.5f)
                            {
                                SA3 = new Vector3(0f, -1f, 0f);
                                
                            }
                            else
                            {
                                SA3.Normalize();                                
                            }

                            all_e.add_hit_back(SA3 * EX_V.X, EX_V.Y);

                            float Ro0 = (((float)rnd.NextDouble() - 0.5f) * 360f);
                            // J2 takes the values 1 and 2, giving two flashes, and the second
                            // burst is larger.
                            for (float J2 = 1f; J2 < 3f; J2++)
                            {
                                Ro0 += ((float)rnd.NextDouble() - 0.5f) * 30f;
                                float light_scl = (2f + (float)(rnd.NextDouble()) * 2f) * 2f;
                                all_e.light_01.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar, 15f,
                                    new Vector3(0f, 0.35f, 0f), roll[I] + new Vector3(0f, 0f, Ro0),
                                    Vector3.Zero, light_scl, -light_scl * 0.08f,
                                    new Vector4(1f, 0.2f, 0.2f, 0.8f));

                                all_e.bom_ef_3.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar,
                                    10f * (J2 + 1f), 1.5f * (J2 + 1f), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                            }

                            all_e.se.play_se_hit(4);
                        }else if (H_TP == 1) all_e.se.play_se_hit(3);

                        // Types 1 and 6 to 8 throw four orange and four yellow chips plus a flash
                        // turned 90 degrees outward per arm; all other types get one small flash.
                        // This range leaves out 5, unlike the hit stop rule.
                        if (H_TP == 1f || (H_TP > 5 && H_TP < 9))
                        {

                            for (int i0 = 0; i0 < (2 + 2); i0++)
                            {
                                float roll0 = 180f + (((float)rnd.NextDouble() - 0.5f) * 120f);
                                chip.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar, 1, 40 + rnd.Next(0, 20),
                                    1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0f),
                                    new Vector4(0f, 0f, roll0, 0f), new Vector4(1f, 0.4f, 0f, 1f));
                            }

                            for (int i0 = 0; i0 < 4; i0++)
                            {
                                float roll0 = 180f + (((float)rnd.NextDouble() - 0.5f) * 240f);
                                chip.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar, 1, 20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble(), -0.00f, new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0f),
                                    new Vector4(0f, 0f, roll0, 0f), new Vector4(1f, 0.8f, 0f, 1f));
                            }


                            float J2_max = 1f;
                            float Ro = (((float)rnd.NextDouble() - 0.5f) * 45f);
                            Ro += 90f * mulit;
                            for (float J2 = 0f; J2 < J2_max; J2++)
                            {
                                float light_scl = (2f + (float)(rnd.NextDouble()) * 2f) * 3.2f;
                                all_e.light_01.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar, 15f,
                                    new Vector3(0f, 0.35f, 0f), roll[I] + new Vector3(0f, 0f, Ro),
                                    Vector3.Zero, light_scl, -light_scl * 0.08f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }else
                        {
                            float J2_max = 1f;
                            float Ro0 = ((float)rnd.NextDouble() * 180f);
                            for (float J2 = 0f; J2 < J2_max; J2++)
                            {
                                float light_scl = (1f + (float)(rnd.NextDouble()) * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(pos[I] + sord_pos[I] + sord_col_vect[I] * scolar, 10f,
                                    new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, 360f/J2_max * J2 + Ro0),
                                    Vector3.Zero, light_scl, -light_scl * 0.05f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }

            }

  
            // Any damage adds one to boost_timer, which also offsets one step of drain during a
            // push.
            if (DAM > 0f) 
            {
                boost_timer++;
                return DAM;
            }
            return 0f;
        }

        /// <summary>
        /// Spawns a cyan burst: ht 0 and ht 1 call bom_ef.set_obj with different arguments, and ht
        /// 100 uses bom_ef_2; other values spawn nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 bom_col = new Vector4(0f, 1f, 1f, 1f);


            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, bom_col);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, bom_col);
            }

            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, bom_col);
            }

        }


        /// <summary>
        /// Left empty; the meshes are drawn through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            
        }


        public override void draw_sub()
        {
            draw_ramber_EX(1f, 1f);
        }

        /// <summary>
        /// Draws each arm whose flg is set, one mesh part at a time, with scl multiplying the arm
        /// scale and alfa passed to the shader.
        /// </summary>
        protected void draw_ramber_EX(float scl ,float alfa)
        {
            for (int I = 0; I < MAX; I++)
            {
                if (flg[I])
                {
                    int J = 0;
                    foreach (ModelMesh mesh in mod[I].Meshes)
                    {
                        J = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            int draw_type = 1;
                            // Parts whose emissive colour is longer than 1 use pass 0 and all
                            // others use pass 1, so the technique needs both passes.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                draw_type = 0; //発光固定
                            }                            

                            part.Effect.Begin();

                            part.Effect.CurrentTechnique.Passes[draw_type].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;


                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());                            
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f * alfa);

                            Matrix world = Matrix.Identity;
                            Matrix w_r_inv = Matrix.Identity;

                            world *= Matrix.CreateScale(scale[I] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[I].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[I].Y));
                            // J counts parts within each mesh and is reset per mesh, so only the
                            // first two parts take the arm's Z roll; later parts keep only the
                            // arm's X and Y roll plus the ship roll.
                            if (J <= 1) world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[I].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before the translation, so w_r_inv undoes only
                            // scale and rotation; it is handed to set_effect_paramater_Lumber_i.
                            w_r_inv = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[I]);



                            part.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(part,w_r_inv);


                            // Parameter changes made after Begin take effect only once committed,
                            // so this must come before the draw call.
                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                 PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices,
                                 part.StartIndex, part.PrimitiveCount);
                            part.Effect.CurrentTechnique.Passes[draw_type].End();
                            part.Effect.End();
                            J++;
                        }
                    }

                }
            }
        }

    }
}
