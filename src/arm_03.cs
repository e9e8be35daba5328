/*
 * Drives one arm weapon that follows the player body: a blade that charges while input bit 1 is
 * held and fires a stretched thrust when released. move() updates timers, roll, scale and the
 * blade vector in sord_col_vect. The hit_check methods then test a target against that vector, and
 * draw_ramber_EX uses the same timers to stretch individual mesh parts. Charge, shot and timer
 * state (charge_timer, shot_flg, shot_timer) is shared by all three, so the blade's hit reach and
 * its drawn length come from the same numbers. Effect components are created in the constructor
 * and disposed in Dispose.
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
    /// <summary>
    /// Per-index arrays here hold one element, and every loop indexes them by i up to MAX, so these
    /// loops assume MAX is at most one; with i = 0 the side factor t is always 1.
    /// </summary>
    class ARM_03 : ARM_BASE
    {
        /// <summary>
        /// Target offset and roll for the arm; roll[i] is copied from arm_set_roll at the end of
        /// each move().
        /// </summary>
        Vector3[] arm_set_pos = new Vector3[1];
        Vector3[] arm_set_roll = new Vector3[1];

        /// <summary>
        /// Rest scale that scale[i] is eased back toward after it has been shrunk.
        /// </summary>
        Vector3[] scale_def = new Vector3[1];

        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        All_effect all_e;
        Chip_effect_01 chip;

        /// <summary>
        /// Ramps 0 to 100 by 3 per frame while selected and back down otherwise, and blends the arm
        /// between its two positions.
        /// </summary>
        float selected_timer;

        /// <summary>
        /// Grows by 1.25 per frame while the button is held, up to charge_max (100), so a full
        /// charge takes 80 frames.
        /// </summary>
        float charge_timer;
        float charge_max;
        bool shot_flg;
        /// <summary>
        /// Receives 60% of the remaining charge each frame of a shot and sets the blade length for
        /// both hits and drawing.
        /// </summary>
        float shot_timer;

        /// <summary>
        /// Converts shot_timer and charge_timer into model-space blade length.
        /// </summary>
        float sord_long;
        float sord_timer;

        jiki_arm_03_bom_effect bom;

        /// <summary>
        /// Trail effect drawn along the blade each frame it is out.
        /// </summary>
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[1];

        /// <summary>
        /// Blade vector from the arm base to its tip in world orientation, plus the base offset,
        /// which is currently always zero.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[1];
        Vector3[] sord_pos = new Vector3[1];

        /// <summary>
        /// Halves scale[i] wherever it feeds blade length or hit radius.
        /// </summary>
        float d_scl = 0.5f;


        //コンストラクタ
        public ARM_03(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_arm_03_right";

            // Default scale is 5 on every axis, and scale_def keeps that value so the easing code
            // in move() has a target.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;

                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 5;
                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;

                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;

                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;

                hit_size[i] = new Vector4(0.5f,0,0, 1);
            }

            boost_roll_speed = 1;

            charge_timer = 0;
            charge_max = 100;
            shot_flg = false;
            shot_timer = 0;

            sord_long = 0.06f;

            // Each effect is registered as a game component so the framework updates it; Dispose
            // releases them with this arm.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            bom = new jiki_arm_03_bom_effect(game, E, Random_Seed);
            game.Components.Add(bom);

            pori[0] = new jiki_arm_01_pori_effect_01(game, E,AL, Random_Seed);
            game.Components.Add(pori[0]);

            // UpdateOrder 20 sets where this arm's update falls among the other game components.
            base.DrawOrder = 50;
            base.UpdateOrder = 20;
        }

        //リソースの破棄
        protected override void Dispose(bool disposing)
        {
            // The effect components are disposed before the base class releases its own resources.
            chip.Dispose();
            bom.Dispose();

            for (int i = 0; i < MAX; i++)
            {
                pori[i].Dispose();
            }

            base.Dispose(disposing);
        }

        //データの更新
        protected override void move()
        {
            for (int i=0;i<MAX;i++)
            {
                // Side factor: i = 0 gives 1 and i = 1 would give -1, mirroring offsets and roll
                // direction.
                float t = -i * 2 + 1;

                // Cycles 0 to 99; the charge sound below fires when it hits a multiple of 20,
                // about every 20 frames.
                timer[i]++;
                if(timer[i]>=100)
                {
                    timer[i]=0;
                }

                // Everything down to the matching else runs only while get_jiki_flg is true;
                // otherwise the arm just shrinks its width.
                if (all_e.get_jiki_flg())
                {
                    if (selected_flg)
                    {
                        // Example: from 0 it takes 34 frames (102, clamped to 100) to reach full
                        // selection.
                        selected_timer += 3.0f;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }

                        // The arm swings 15 degrees per frame to ±90 on Z, and X roll decays by
                        // 20% per frame toward zero.
                        arm_set_roll[i].Z+=t*15;
                        if (arm_set_roll[i].Z > 90)
                        {
                            arm_set_roll[i].Z = 90;
                        }
                        if (arm_set_roll[i].Z < -90)
                        {
                            arm_set_roll[i].Z = -90;
                        }
                        arm_set_roll[i].X *= 0.8f;


                        // Bit 1 of key log 0 is the charge button; charging is ignored while a
                        // shot is still running.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            if(!shot_flg)
                            {
                                action_timer -= 5;
                                if (action_timer < 0)
                                {
                                    action_timer = 0;
                                }

                                // The charge sound plays only while the charge is still below its
                                // cap, so it stops once fully charged.
                                charge_timer+=1.25f;
                                if(charge_timer>charge_max)
                                {
                                    charge_timer=charge_max;
                                }
                                else
                                {
                                    if(timer[i]%20==0)
                                    {
                                        all_e.se.play_se_set(1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On release, a full charge starts a shot exactly once, because
                            // shot_flg blocks re-entry until the shot decays.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            if (charge_timer >= charge_max)
                            {
                                sord_timer++;

                                if (!shot_flg)
                                {
                                    shot_flg = true;

                                    //ショット
                                    all_e.se.play_se_bom(7);

                                    for(int j=0;j<10;j++)
                                    {
                                        // Ten sparks burst at 1.25 times the blade vector, just
                                        // past the tip, with random size 20 to 30 and random
                                        // drift.
                                        all_e.bom_ef.set_obj_4(pos[i] + sord_pos[i] + sord_col_vect[i] * 1.25f,
                                            1, (25.0f + rnd.Next(-5, 6)), 4, -0.1f,
                                            new Vector3(rnd.Next(-10, 11) * 0.05f, rnd.Next(-10, 11) * 0.05f, 0),
                                            new Vector4(1.0f, 0.4f, 0.05f, 1.0f));
                                    }

                                    bom.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 1.25f,roll[i] + jiki_roll + new Vector3(90,0,-90),15, 5, 0.8f,
                                                new Vector4(1.2f,0.3f,0,1));

                                }
                            }
                            else
                            {
                                sord_timer=0;
                            }

                        }

                        // Eases scale back to scale_def: the offset from rest shrinks by 20% per
                        // frame.
                        scale[i] -= scale_def[i];
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i];


                        // Slows the player's boost roll while this arm is selected; it resets to 1
                        // when deselected.
                        boost_roll_speed = 0.65f;
                    }
                    else
                    {
                        // When deselected, the selection, action and sword timers wind down and
                        // the arm swings away.
                        sord_timer = 0;

                        boost_roll_speed = 1;
                        selected_timer -= 3.0f;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }

                        action_timer -= 2;
                        if (action_timer < 0)
                        {
                            action_timer = 0;
                        }

                        // Swing speed is scaled by get_hit_stop(). The clamp to -180 only applies
                        // on the side whose swing moves negative (t > 0), and +180 only to the
                        // mirrored side.
                        arm_set_roll[i].Z -= t * 15 * all_e.get_hit_stop();
                        if (arm_set_roll[i].Z < -180 && t > 0)
                        {
                            arm_set_roll[i].Z = -180;
                        }
                        if (arm_set_roll[i].Z > 180 && t < 0)
                        {
                            arm_set_roll[i].Z = 180;
                        }
                        // Subtracting and adding -0 leave X unchanged, so this is a plain 2% per
                        // frame decay of X roll toward zero.
                        arm_set_roll[i].X -= -0;
                        arm_set_roll[i].X *= 0.98f;
                        arm_set_roll[i].X += -0;


                        // Width eases toward half of the rest width: the offset from 2.5 (with
                        // default scale 5) shrinks by 10% per frame.
                        scale[i].X -= scale_def[i].X * 0.5f;
                        scale[i].X *= 0.9f;
                        scale[i].X += scale_def[i].X * 0.5f;
                    }

                    // Each shot frame moves 60% of the charge into shot_timer. Example from 100:
                    // charge goes 40, 16, 6.4, 2.56, 1.024, 0.41 while shot_timer sums to about
                    // 99.6, and the shot ends once charge drops below 1.
                    if (shot_flg)
                    {
                        shot_timer += charge_timer * 0.6f;
                        charge_timer-=charge_timer*0.6f;
                        if(charge_timer<1)
                        {
                            shot_flg = false;
                        }
                    }
                    else
                    {
                        // After a shot, the blade shrinks by 2 per frame; a small negative
                        // overshoot is zeroed the next frame.
                        if(shot_timer>0)
                        {
                            shot_timer-=2;
                        }
                        else
                        {
                            shot_timer = 0;
                        }
                    }


                    if (selected_timer > 0)
                    {
                        if (shot_flg)
                        {
                            // With defaults, length is 5 × 0.5 × shot_timer × 0.06 + 2 = 0.15 ×
                            // shot_timer + 2, so shot_timer 60 gives 11. At rest it is 2.5 + 4.5 =
                            // 7.
                            sord_col_vect[i] = new Vector3(scale[i].X * d_scl * t * shot_timer * sord_long + 2, 0, 0);
                        }
                        else
                        {
                            sord_col_vect[i] = new Vector3(scale[i].X * d_scl * t + 4.5f, 0, 0);
                        }
                        // Rotation order is arm X, Y, Z, then body X, Y, Z, matching the world
                        // matrix in draw_ramber_EX so the hit vector lines up with the drawn
                        // blade.
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        Vector3 v1=new Vector3(0,0,0);
                        // The blade base is reset to the arm origin every frame.
                        sord_pos[i]=v1;

                        // The trail sits at the blade midpoint and is sized to 55% of the blade
                        // length, so it grows with a shot.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f,25, arm_set_roll[i], jiki_roll,
                            new Vector3(0,-0.1f, 0), sord_col_vect[i].Length()*0.55f,
                            new Vector4(1.0f, 0.2f, 0.2f, 1.0f));
                    }



                    
                }
                else
                {
                    // With no active player, width eases toward half of rest by 5% per frame.
                    scale[i].X -= scale_def[i].X * 0.5f;
                    scale[i].X *= 0.95f;
                    scale[i].X += scale_def[i].X * 0.5f;
                }


                // Blends two offsets by selection: the selected offset (2.5t, -2, 0) and the idle
                // offset (2t, -3.5, 0). Example at selected_timer 50: (1.25, -1) + (1, 0) + (0,
                // -1.75) = (2.25, -2.75).
                Vector3 pos_set = new Vector3(2.5f * t,-2f, 0);
                pos_set *= selected_timer / 100.0f;
                Vector3 pos_set_2 = new Vector3(2.0f * t, 0,0);
                pos_set_2 *= (100.0f - selected_timer)/ 100.0f;
                Vector3 pos_set_3= new Vector3(0, -3.5f, 0);
                pos_set_3 *= (100.0f - selected_timer) / 100.0f;
                pos_set+=pos_set_3+pos_set_2;

                // Only the body's Z roll is applied to the offset, then the result is placed
                // relative to jiki_pos.
                pos_set = Vector3.Transform(pos_set, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + pos_set;

                roll[i] = arm_set_roll[i];


            }
        }

        //当たり判定
        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float damage=0;

            // The blade can hit only while the arm is selected and get_jiki_flg is true; the
            // result is then scaled by the Y and Z resist factors.
            if (selected_flg && all_e.get_jiki_flg())
            {
                damage += hit_check_damage_sord(P, H,D, Vector3.Zero,0);
            }

            damage *= all_e.get_resist().Y;
            damage *= all_e.get_resist().Z;

            return damage;
        }

        /// <summary>
        /// Same as hit_check, but EX_V and EX_N are passed on so a hit can apply knockback.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D,Vector3 EX_V, int EX_N)
        {
            float damage = 0;

            if (selected_flg && all_e.get_jiki_flg())
            {
                damage += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }

            damage *= all_e.get_resist().Y;
            damage *= all_e.get_resist().Z;

            return damage;
        }

        /// <summary>
        /// Tests the target sphere at P with radius H.X against the blade segment and returns the
        /// damage. Hit stop, screen shake, knockback, sounds and particles are triggered as side
        /// effects for every hit found.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H,float D, Vector3 EX_V,int EX_N)
        {
            float damage=0;

            for (int i = 0; i < MAX; i++)
            {
                float t = -i * 2 + 1;
                // VV is a sideways offset one target radius long. Adding it to the blade vector
                // lengthens the segment, so targets near the tip still register.
                Vector3 VV = new Vector3(H.X * t, 0, 0);
                VV = Vector3.Transform(VV, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                Vector3 VAl = sord_col_vect[i] + VV;

                Vector3 V1 = VAl;
                Vector3 V2 = P - (pos[i] + sord_pos[i]);

                // k is the projection of the target onto the lengthened blade, in units of its
                // length; 0 < k < 1 means the target lies alongside it.
                float l2 = (V1.X * V1.X + V1.Y * V1.Y + V1.Z * V1.Z);
                float aa1 = (V1.X * V2.X + V1.Y * V2.Y + V1.Z * V2.Z);

                float l2_b = (VV.X * VV.X + VV.Y * VV.Y + VV.Z * VV.Z);
                float aa1_b = (VV.X * V2.X + VV.Y * V2.Y + VV.Z * V2.Z);

                // If H.X is zero, l2_b is zero and kk is not a number, so only the k test can
                // pass.
                float k = aa1 / l2;
                float kk = aa1_b / l2_b;

                // kk between -1 and 0 also accepts a target up to one radius behind the base; k
                // may then fall outside 0 to 1.
                if ((k > 0 && k < 1) || (kk > -1 && kk < 0))
                {
                    Vector3 H1;
                    H1.X = k * V1.X;
                    H1.Y = k * V1.Y;
                    H1.Z = k * V1.Z;

                    // H2 is the perpendicular from the blade line to the target centre.
                    Vector3 H2 = V2 - H1;

                    // The hit threshold adds H.X squared to an unsquared scale term. With default
                    // scale 5 and H.X 1, this is 1 + 5 = 6 normally (distance about 2.45) and 1 +
                    // 25 = 26 during a shot (about 5.1).
                    float size = 2;
                    if (shot_flg)
                    {
                        size = 10;
                    }

                    if (H2.LengthSquared() < H.X * H.X + scale[i].Y * d_scl * size)
                    {
                        // H.W is taken apart in steps. Each get_hit_type result is read from what
                        // remains, and its weighted value (10000, then 100, then 100) is taken
                        // off. The remainder becomes stop_power, which only feeds set_hit_stop; the
                        // returned damage comes from the fixed amounts below.
                        float hit_type = H.W;

                        float type_A = all_e.get_hit_type(0, hit_type);
                        hit_type -= type_A * 10000;

                        float type_B = all_e.get_hit_type(1, hit_type);
                        hit_type -= type_B * 100;

                        float type_C = all_e.get_hit_type(2, hit_type);
                        hit_type -= type_C * 100;

                        float stop_power = hit_type;
                        // type_A 1 doubles the hit stop, types 5 to 8 halve it, and the packed B
                        // and C values go to set_hit_stop alongside.
                        if (type_A == 1)
                        {
                            stop_power *= 2;
                        }
                        else if (type_A >= 5)
                        {
                            if (type_A < 9)
                            {
                                stop_power *= 0.5f;
                            }
                        }

                        all_e.set_hit_stop(new Vector4(stop_power, type_C, type_B, 0));

                        // A shot deals 1500 times (1 + charge fraction); charge is decaying during
                        // a shot, so charge 40 gives 2100. A normal hit deals 20.
                        if (shot_flg)
                        {
                            damage += 1500 * (1 + charge_timer / charge_max);

                            if (type_A == 1)
                            {
                                eye.set_shake(3, 0.6f);
                            }
                            else
                            {
                                eye.set_shake(0.3f, 0.8f);
                            }
                            
                        }
                        else
                        {
                            damage += 20;
                            
                            eye.set_shake(0.3f, 0.8f);
                        }

                        // Damage is multiplied while boost rolling, then adjusted by type_A.
                        // Example: a normal hit while rolling on type 8 gives 20 × 1.8 × 5 = 180;
                        // type 7 always gives 0.
                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            damage *= 1.8f;
                        }


                        if (type_A == 6)
                        {
                            damage *= 0.2f;
                        }
                        if (type_A == 7)
                        {
                            damage = 0;
                        }

                        if (type_A == 8)
                        {
                            damage *= 5;
                        }


                        // Knockback points from the target toward the contact point, flattened to
                        // XY. Under 0.5 units it falls back to straight down, which also avoids
                        // normalizing a near-zero vector.
                        if (EX_N == 1)
                        {
                            Vector3 vect = (pos[i] + sord_pos[i] + sord_col_vect[i] * k) - P;
                            vect.Z=0;
                            if(vect.Length()<0.5f)
                            {
                                vect = new Vector3(0,-1,0);
                            }
                            else
                            {
                                vect.Normalize();
                            }
                            // Shot knockback uses a factor of 0.05 against 0.5 for normal hits.
                            if (shot_flg)
                            {
                                all_e.add_hit_back(vect * EX_V.X * 0.05f, EX_V.Y);
                            }
                            else
                            {
                                all_e.add_hit_back(vect * EX_V.X * 0.5f, EX_V.Y);
                            }

                            // Two flashes, j = 1 and 2, share a random base angle with ±15 degree
                            // jitter and grow with j.
                            float r = ((float)rnd.NextDouble() - 0.5f) * 360;
                            for (float j = 1; j < 3; j++)
                            {
                                r += ((float)rnd.NextDouble() - 0.5f) * 30;
                                float scl = (2 + (float)rnd.NextDouble() * 2)*2;
                                //黒背景
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k, 20,
                                    new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, r), Vector3.Zero,
                                    scl, -scl * 0.08f,
                                    new Vector4(1.0f, 0.2f, 0.2f, 0.6f));

                                //ヒットエフェクト
                                all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k,
                                    10 * (j + 1), 1.5f * (j + 1), -0.4f,
                                    new Vector4(1.0f, 0.2f, 0.2f, 0.8f));
                            }

                            //他音
                            all_e.se.play_se_hit(4);
                        }
                        else if (type_A == 1)
                        {
                            all_e.se.play_se_hit(3);
                        }

                        // type_A 1 and 6 to 8 get orange and blue chips plus a blue flash; other
                        // types get a single orange flash.
                        if (type_A == 1 || (type_A > 5 && type_A < 9))
                        {
                            //チップ
                            for (int j = 0; j < 4; j++)
                            {
                                // Orange chips spread 180 ± 60 degrees, and the blue chips below
                                // spread 180 ± 120 degrees.
                                float kaku = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k,
                                            1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                            new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                            new Vector4(0, 0, kaku, 0),
                                            new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
                            }

                            for (int j = 0; j < 4; j++)
                            {
                                float kaku = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k,
                                            1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0,
                                            new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                            new Vector4(0, 0, kaku, 0),
                                            new Vector4(0.2f, 0.5f, 1.0f, 1.0f));
                            }

                            //ｶﾞｲﾄｽ
                            float rand_max = 1;

                            // The flash angle is ±22.5 degrees around 90 × t, so it leans to the
                            // arm's side.
                            float r = ((float)rnd.NextDouble() - 0.5f) * 45;
                            r += 90 * t;
                            for (float j = 0; j < rand_max; j++)
                            {
                                float scl = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                //黒背景
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k, 15,
                                    new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, r), Vector3.Zero,
                                    scl, -scl * 0.08f,
                                    new Vector4(0.15f, 0.5f, 1.0f, 0.2f));
                            }
                        }
                        else
                        {
                            // With rand_max 1 the loop runs once, at angle r.
                            float rand_max=1;

                            float r = (float)rnd.NextDouble() * 180;
                            for (float j = 0; j < rand_max; j++)
                            {
                                float scl = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * k, 10,
                                    new Vector3(0, 0.35f, 0), new Vector3(0,0, 360/rand_max*j + r), Vector3.Zero,
                                    scl, -scl * 0.05f,
                                    new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }

                        }
                    }
                }
            }

            // Keeps the result non-negative.
            if (damage > 0)
            {
                return damage;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Chooses a burst by ht: 0 small, 1 large, 100 a ring effect; any other value spawns
        /// nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht,Vector3 TP)
        {
            Vector4 bom_col = new Vector4(0, 1.0f, 1.0f, 1.0f);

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
                all_e.bom_ef_2.set_obj_2(P, 1, 90,
                    new Vector2(1, 1), 0.1f, 0.1f, 0.8f, -0.005f,
                    bom_col);
            }
        }

        //描画
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// All rendering happens here through draw_ramber_EX at full scale and opacity; Draw itself
        /// is left empty.
        /// </summary>
        public override void draw_sub()
        {
             draw_ramber_EX(1.0f, 1.0f);           
        }

        /// <summary>
        /// Draws each active instance part by part, and the part index within a mesh decides how
        /// that part is stretched.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                if(flg[i])
                {
            //モデル１つづつ描画
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        // m counts parts within the current mesh and restarts at 0 for each mesh.
                        int m = 0;
                        //メッシュ内の板ポリゴンの設定
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Parts whose EmissiveColor vector has length above 1 use pass 0; the
                            // others use pass 1.
                            int shader_num = 1;
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length()>1)
                            {
                                shader_num=0;
                            }

                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[shader_num].Begin();

                            //使用する板ポリゴンのセット
                            GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration =
                                part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            //vs設定
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1 * alfa);

                            Matrix mat = Matrix.Identity;

                            //ロールの計算
                            Matrix matalfa = Matrix.Identity;

                            // Part 2 is stretched on X by the shot: shot_timer 60 × 0.06 = 3.6.
                            if (m == 2)
                            {
                                Vector3 s = scale[i];
                                s.X = shot_timer * sord_long;
                                mat *= Matrix.CreateScale(s*scl);
                            }
                            else
                            {
                                // Parts 3 and up stretch with charge from 0.4 (none) to 100 ×
                                // 0.042 + 0.4 = 4.6 (full), and spin about X by charge × 5
                                // degrees, so 500 degrees at full charge.
                                if(m>=3)
                                {
                                    Vector3 s = scale[i];
                                    s.X = charge_timer * sord_long * 0.7f + 0.4f;

                                    mat *= Matrix.CreateScale(s * scl);
                                }
                                else
                                {
                                    mat *= Matrix.CreateScale(scale[i] * scl);
                                }
                            }

                            if (m >= 3)
                            {
                                mat *= Matrix.CreateRotationX(MathHelper.ToRadians(charge_timer * 5));
                            }


                            // With XNA row-vector matrices each *= applies after the previous one:
                            // scale, spin, arm roll, then body roll.
                            mat *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            mat *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            mat *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            //プレイヤーの羽部分
                            mat *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            mat *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            mat *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before the translation, so matalfa holds only
                            // scale and rotation for set_effect_paramater_Lumber_i.
                            matalfa = Matrix.Invert(mat);

                            mat *= Matrix.CreateTranslation(pos[i]);
                            part.Effect.Parameters["World"].SetValue(mat);

                            set_effect_paramater_Lumber_i(part, matalfa);


                            // Parameters were set after the pass began, so CommitChanges is needed
                            // to send them to the device before drawing.
                            part.Effect.CommitChanges();
                            //板ポリゴンの描画

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList, part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex,
                                part.PrimitiveCount);

                            part.Effect.CurrentTechnique.Passes[shader_num].End();
                            part.Effect.End();

                            m++;
                        }
                    }
                }
            }

        }

    }

}
