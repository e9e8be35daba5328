/*
 * Drives an arm-mounted blade that follows the owner's position and roll (jiki_pos, jiki_roll). It
 * folds and unfolds with selected_flg and thrusts when set_CPU_atk passes 1. Each update, move
 * eases roll and scale toward folded or unfolded targets, steps the thrust state in atk_flg,
 * rebuilds the blade segment (sord_pos, sord_col_vect) and places the arm. hit_check and
 * hit_check_EX test targets against that segment, so they see the pose from the latest move;
 * damage and effects depend on the thrust state and the hit type packed in H.W. draw_sub renders
 * the model from the same pose, and the constructor creates two child effect components that
 * Dispose releases.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class ARENA_E2_SHOT03:ARM_BASE
    {
        /// <summary>
        /// Passed to the base constructor; the per-slot arrays below are all sized for one slot to
        /// match.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        /// <summary>
        /// Shared effect hub: supplies the owner-active check, hit-type decoding, knockback, and
        /// the light, burst and sound effects used on hits.
        /// </summary>
        All_effect all_e;
        /// <summary>
        /// Spark particles owned by this arm: created and registered in the constructor, disposed
        /// in Dispose.
        /// </summary>
        Chip_effect_01 chip;
        /// <summary>
        /// Mount offset and roll before the owner's roll is applied; move eases arm_set_roll toward
        /// its folded or unfolded angle and copies it to roll.
        /// </summary>
        Vector3[] arm_set_pos=new Vector3[1];
        Vector3[] arm_set_roll=new Vector3[1];

        /// <summary>
        /// Blend from 0 (folded) to 100 (unfolded), stepping 2 per frame; while it fades back to 0
        /// the blade collision and trail stay alive.
        /// </summary>
        float selected_timer=0f;
        /// <summary>
        /// Thrust state: 0 idle, 1 thrusting (adds bonus damage in the hit check), 2 pulling back
        /// until the tip passes X &gt; 0.
        /// </summary>
        float atk_flg=0f;
        /// <summary>
        /// Read every frame and never cleared here; exactly 1 starts a thrust whenever atk_flg is
        /// 0, so holding it at 1 repeats thrusts.
        /// </summary>
        float CPU_atk=0f;

        /// <summary>
        /// Trail effect fed once per frame with the blade midpoint and length.
        /// </summary>
        jiki_arm_01_pori_effect_01_enemy[] pori = new jiki_arm_01_pori_effect_01_enemy[1];

        /// <summary>
        /// Resting scale from the constructor; the easing targets in move are multiples of it.
        /// </summary>
        Vector3[] scale_def=new Vector3[1];

        /// <summary>
        /// Blade vector from base to tip in world orientation, length scale.X * d_scl; the hit
        /// check tests targets against this segment.
        /// </summary>
        Vector3[] sord_col_vect=new Vector3[1];
        /// <summary>
        /// Blade base offset from pos: sord_top_pos turned into world orientation.
        /// </summary>
        Vector3[] sord_pos=new Vector3[1];
        /// <summary>
        /// Blade length per unit of X scale; it also scales the hit radius term through scale.Y.
        /// </summary>
        float d_scl=4.2f;
        /// <summary>
        /// Thrust offset of the blade in arm space; for slot 0, X rests at 5 while unfolded and
        /// swings to about -12.5 during a thrust.
        /// </summary>
        Vector3[] sord_top_pos=new Vector3[1];

        /// <summary>
        /// Starts each slot inactive (flg false) with 100 HP, scale 2 and a zeroed pose; the child
        /// effects go into game.Components so the framework updates and draws them beside this arm.
        /// </summary>
        public ARENA_E2_SHOT03(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/ARENA/02/arm/ARENA2_arm";
            
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One*2f;

                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0f;
                flg[i] = false;

                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;

                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;

                sord_top_pos[i] = Vector3.Zero;

                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);
            }

            boost_roll_speed = 1f;

            chip = new Chip_effect_01(game, E,Random_Seed);
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);

            // XNA runs components with lower DrawOrder and UpdateOrder values first.
            DrawOrder = 50;
            UpdateOrder = 20;
        }
        /// <summary>
        /// Disposes the two child components made in the constructor before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            base.Dispose(disposing);
        }


        public void set_CPU_atk(float x)
        {
            CPU_atk = x;
        }

        /// <summary>
        /// Per slot and per update: eases between folded and unfolded, advances the thrust,
        /// rebuilds blade geometry for the hit check, then places the arm; the placement at the end
        /// runs even while flg is false.
        /// </summary>
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                // scl mirrors X offsets and angles per slot: slot 0 gets -1, so its arm sits on
                // the negative X side and its Z roll and thrust run negative.
                float scl=i*2-1;

                timer[i]++;
                // timer cycles 0 to 99.
                if (timer[i] >= 100){ timer[i] = 0; }

                if (flg[i])
                {
                    if (selected_flg)
                    {
                        selected_timer += 2f;
                        if (selected_timer > 100f) { selected_timer = 100f; }

                        // Unfolding: the Z roll moves 10 * scl per frame and is clamped to ±90;
                        // from the folded -70, slot 0 reaches the -90 clamp in two frames.
                        arm_set_roll[i].Z+=10*scl;
                        if(arm_set_roll[i].Z>90f){arm_set_roll[i].Z=90f;}
                        if(arm_set_roll[i].Z<-90f){arm_set_roll[i].Z=-90f;}

                        // Subtract, scale, add is a lerp that closes 30% of the gap to 1.8 ×
                        // scale_def per frame; with scale_def 2 the target is 3.6 and a scale of 2
                        // becomes 2.48.
                        scale[i] -= scale_def[i] * 1.8f;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 1.8f;


                        // A thrust starts only from idle; while returning (2), a held CPU_atk
                        // waits until the tip is back past 0.
                        if (CPU_atk == 1f && atk_flg==0f)
                        {
                            atk_flg = 1f;
                        }

                        if (atk_flg == 1f)
                        {
                            // For slot 0 the tip moves 2.5 toward -X per frame; from the rest
                            // value 5 it reaches -12.5 on the seventh frame, meets X <= -12 and
                            // switches to return.
                            sord_top_pos[i] += new Vector3(2.5f*scl, 0f, 0f);
                            if (sord_top_pos[i].X<=12*scl)
                            {
                                atk_flg = 2f;
                            }
                        }
                        else
                        {
                            // Idle and returning both move the tip back by 1.2 per frame and pin
                            // it at 5.
                            if (sord_top_pos[i].X<5f)
                            {
                                sord_top_pos[i].X += 1.2f;
                            }
                            else
                            {
                                sord_top_pos[i].X= 5f;
                            }
                        }

                        // From -12.5 it takes eleven frames at +1.2 to reach 0.7, which ends the
                        // return so a new thrust can begin.
                        if(atk_flg==2f && sord_top_pos[i].X > 0f)
                        {
                            atk_flg = 0f;
                        }

                        // Unfolded arms set the base's boost_roll_speed to half; folding restores
                        // 1.
                        boost_roll_speed = 0.5f;
                    }
                    else
                    {
                        // Folding: the tip shrinks to 40% per frame (0.8 then 0.5), and any thrust
                        // is cancelled.
                        sord_top_pos[i] *= 0.8f;
                        atk_flg = 0f;
                        boost_roll_speed = 1f;
                        sord_top_pos[i] *= 0.5f;

                        selected_timer-=2f;
                        if (selected_timer < 0) { selected_timer = 0; }
                        // action_timer only climbs here, to 100, and widens the mount offset
                        // below.
                        action_timer += 2f;
                        if (action_timer > 100f) { action_timer = 100f; }

                        // Lerp of 5% per frame toward a Z roll of 70 * scl (-70 for slot 0).
                        arm_set_roll[i] -= new Vector3(0f, 0f, 70f * scl);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0f, 0f, 70f * scl);

                        // Same lerp per axis at 20% per frame toward 0.8 × scale_def on X and 1.2
                        // × on Y and Z, a shorter, thicker folded shape.
                        scale[i].X -= scale_def[i].X * 0.8f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 0.8f;
                        scale[i].Y -= scale_def[i].Y * 1.2f;
                        scale[i].Y *= 0.8f;
                        scale[i].Y += scale_def[i].Y * 1.2f;
                        scale[i].Z -= scale_def[i].Z * 1.2f;
                        scale[i].Z *= 0.8f;
                        scale[i].Z += scale_def[i].Z * 1.2f;
                    }

                    // Geometry and trail keep updating while selected_timer fades out, not only
                    // while selected.
                    if(selected_timer > 0f)
                    {

                        // sr adds an extra Z angle to the blade and trail; at 0 it changes
                        // nothing.
                        float sr = 0f;

                        float pori_lt = 25f;

                        // Blade length is scale.X * d_scl, e.g. 3.6 * 4.2 = 15.12 fully unfolded,
                        // turned by the arm roll in X, Y, Z order and then by the owner roll in
                        // the same order.
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl *  scl, 0f, 0f);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + sr * scl)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        Vector3 w_tr = new Vector3(scale[i].X * d_scl * scl * 0f, 0f, 0f);

                        // w_tr and the Y term are multiplied by 0, so v_set is sord_top_pos turned
                        // the same way as the blade.
                        Vector3 v_set = new Vector3(0f, -scale[i].Y*0f, 0f)+ w_tr+sord_top_pos[i];
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + sr * scl)));
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        v_set = Vector3.Transform(v_set, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        sord_pos[i] = v_set;

                        // The trail is centred on the blade midpoint, with a size of 55% of the
                        // blade length.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i]*0.5f, pori_lt, arm_set_roll[i] + new Vector3(0f, 0f, sr * scl), jiki_roll, new Vector3(0f, -0.2f, 0f), sord_col_vect[i].Length()*0.55f, new Vector4(0.25f, 1.2f, 1.5f, 0.5f));

                    }

                }


                // Mount offset widens with action_timer: for slot 0, X goes from -2 at 0 to -3 at
                // 100.
                arm_set_pos[i] = new Vector3((scl + scl * action_timer / 100f * 0.5f)*2f,0f, 0f);

                Vector3 v_pos = arm_set_pos[i];

                // The pull toward the body fades as action_timer rises, then a fixed 0.25 comes
                // inward; at action_timer 100 X is -3 + 0.25 = -2.75, at 0 it is -2 + 0.7 + 0.25 =
                // -1.05.
                v_pos.X -= scl * 0.7f * (100f - action_timer) / 100f;

                v_pos.X -= scl * 0.25f;

                // Both turns are about Z, so they add and their order does not matter.
                v_pos = Vector3.Transform(v_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v_pos = Vector3.Transform(v_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));


                // Blends from hanging 4 below (selected_timer 0) to 1.8 sideways (selected_timer
                // 100); at 50 it is (-0.9, -2) for slot 0.
                Vector3 v_pos_col = new Vector3(scl * 1.8f, -4f, 0f);
                v_pos_col.X = v_pos_col.X * (selected_timer/100f);
                v_pos_col.Y = v_pos_col.Y * ((100f-selected_timer) / 100f);
                v_pos_col= Vector3.Transform(v_pos_col, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // Final world position and roll, read by the hit check and drawing.
                pos[i] = jiki_pos + v_pos + v_pos_col;
                roll[i] = arm_set_roll[i];
            }
        }

        /// <summary>
        /// Damage only while unfolded and while the hub reports the owner active; otherwise 0.
        /// Passes EX_N 0, so there is no knockback.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float a = 0;
            if (selected_flg && all_e.get_jiki_flg())
            {
                a += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            return a;
        }
        /// <summary>
        /// Same gate; EX_V and EX_N pass through, so EX_N 1 adds knockback scaled by EX_V.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V,int EX_N)
        {
            float a = 0;
            if (selected_flg && all_e.get_jiki_flg())
            {
                a += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            return a;
        }

        /// <summary>
        /// Tests a target sphere at P with radius H.X against each slot's blade and returns the
        /// summed damage; H.W carries the hit type that changes damage and effects.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0f;
            for (int i = 0; i < MAX; i++)
            {
                // Here slot 0 gets scl +1.
                float scl = -i * 2 + 1;

                // v_w lays the target radius along the arm's Z-turned X axis; adding it to the
                // blade lengthens the tested segment by H.X.
                Vector3 v_w = new Vector3(H.X*scl, 0f,0f);
                v_w = Vector3.Transform(v_w, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                Vector3 Q = sord_col_vect[i] + v_w;

                Vector3 RP = P - (pos[i] + sord_pos[i]);

                // t projects RP onto Q as a fraction of its length: 0 at the blade base, 1 at the
                // far end. tt projects onto v_w the same way.
                float t = (Q.X * RP.X + Q.Y * RP.Y + Q.Z * RP.Z) / (Q.X * Q.X + Q.Y * Q.Y + Q.Z * Q.Z);

                // With H.X 0, v_w is zero and tt is NaN, so only the t test can pass.
                float tt = (v_w.X * RP.X + v_w.Y * RP.Y + v_w.Z * RP.Z) / (v_w.X * v_w.X + v_w.Y * v_w.Y + v_w.Z * v_w.Z);

                // Accepts targets beside the segment, or up to one v_w length behind its base.
                if ((t > 0f && t < 1f)||(tt>-1f&&tt<0f))
                {
                    Vector3 v;
                    v.X = t * Q.X;
                    v.Y = t * Q.Y;
                    v.Z = t * Q.Z;
                    // Hit when the squared distance to the nearest point t * Q is under H.X² plus
                    // scale.Y * d_scl * 0.25; with H.X 0.5 and scale.Y 3.6 that is 0.25 + 3.78 =
                    // 4.03, a reach of about 2.0.
                    if ((RP - v).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.25f)
                    {

                        eye.set_shake(0.4f, 0.9f);

                        // Base damage is 4, or 10 during a thrust.
                        damage += 4f;
                        if (atk_flg == 1f)
                        {
                            damage += 6f;
                        }

                        // get_hit_type splits H.W in steps, removing each result times 10000, 100
                        // and 100; the first result, w_hit_type, picks the rules below.
                        float w_hit = H.W;

                        float w_hit_type = all_e.get_hit_type(0, w_hit);
                        w_hit -= w_hit_type * 10000;

                        float w_hit_type_2 = all_e.get_hit_type(1, w_hit);
                        w_hit -= w_hit_type_2 * 100;

                        float w_hit_type_3 = all_e.get_hit_type(2, w_hit);
                        w_hit -= w_hit_type_3 * 100;

                        float w_DX = (float)w_hit;

                        if (w_hit_type == 1f)
                        {
                            w_DX *= 1.5f;
                        }
                        else if (w_hit_type >= 5f && w_hit_type < 9f)
                        {
                            w_DX *= 0.8f;
                        }
                        // Type 6 cuts damage to a fifth (10 becomes 2 during a thrust), and type 7
                        // cancels it; both apply after the thrust bonus.
                        if (w_hit_type == 6f)
                        {
                            damage *= 0.2f;
                        }
                        if (w_hit_type == 7f)
                        {
                            damage = 0f;
                        }


                        // EX_N 1 pushes the target relative to the contact point t * Q in the XY
                        // plane only; contacts within 0.5 of P fall back to (0, -1, 0), since so
                        // short a vector gives no usable direction.
                        if(EX_N==1){
                                Vector3 Q1 = pos[i] + sord_pos[i] + sord_col_vect[i] * t;
                                Q1 -= (P);
                                Q1.Z = 0f;
                                if (Q1.Length() < 0.5f)
                                {
                                    Q1 = new Vector3(0f, -1f, 0f);
                                }
                                else
                                {
                                    ((Q1)).Normalize();
                                }

                                // EX_V.X scales the push vector, and EX_V.Y goes as the second
                                // argument.
                                all_e.add_hit_back(Q1 * EX_V.X, EX_V.Y);

                                // Two red streaks (j = 1 and 2) from one random base angle, each
                                // nudged up to ±15 degrees, with bursts of size 20 then 30.
                                float roll_s = ((float)rnd.NextDouble() - 0.5f) * 360f;
                                for (float j = 1f; j < 3f; j+=1f)
                                {
                                    roll_s += ((float)rnd.NextDouble() - 0.5f) * 30f;
                                    float ss = (2f + (float)rnd.NextDouble() * 2f) * 2f;
                                    all_e.light_01.set_obj(
                                        pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                        15f,
                                        new Vector3(0f, 0.35f, 0f),
                                        roll[i]+new Vector3(0f,0f,roll_s),
                                        Vector3.Zero,
                                        ss,
                                        -ss * 0.08f,
                                        new Vector4(1f, 0.2f, 0.2f, 0.8f)
                                        );
                                    all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t, 10f*(j+1f), 1.5f * (j + 1f), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                                }

                                all_e.se.play_se_hit(4);

                        }
                        else if(w_hit_type==1f)
                        {
                            // Without knockback, only type 1 plays a hit sound.
                            all_e.se.play_se_hit(3);
                        }


                        // Sparks unless H.W is exactly 999 or the type is 9: four orange chips
                        // spread 180 ± 60 degrees, four smaller yellow ones at 180 ± 120, then one
                        // streak near 90 * scl ± 22.5 degrees off the arm roll.
                        if (H.W!=999 && w_hit_type != 9f)
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                float roll_s=180f+((float)rnd.NextDouble()-0.5f)*120f;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    1,
                                    40 + rnd.Next(0, 20),
                                    1.5f + (float)rnd.NextDouble(),
                                    -0.01f,
                                    new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0f),
                                    new Vector4(0f, 0, roll_s, 0f),
                                    new Vector4(1f, 0.4f, 0f, 1)
                                    );
                            }
                            for (int j = 0; j < 4; j++)
                            {
                                float roll_s=180f+((float)rnd.NextDouble()-0.5f)*240f;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i]*t,
                                    1,
                                    20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble(),
                                    -0f,
                                    new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0f),
                                    new Vector4(0f, 0f , roll_s, 0f),
                                    new Vector4(1f, 0.8f, 0f, 1f)
                                    );
                            }
                            float n = 1f;
                            float roll_l = ((float)rnd.NextDouble() - 0.5f) * 45f;
                            roll_l += 90f * scl;
                            for (float j = 0f; j < n; j++)
                            {
                                float ss = (2f + (float)rnd.NextDouble() * 2f) * 3.2f;
                                all_e.light_01.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    15f,
                                    new Vector3(0f, 0.35f, 0f),
                                    roll[i] + new Vector3(0f, 0f, roll_l),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.08f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f)
                                    );
                            }

                        }
                        else 
                        {
                            // Otherwise one smaller, dimmer streak at a random angle from 0 to 180
                            // degrees.
                            float n = 1f;
                            float roll_s = (float)rnd.NextDouble() * 180f;
                            for (float j = 0f; j < n; j++)
                            {
                                float ss = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    10f,
                                    new Vector3(0f, 0.35f, 0f),
                                    new Vector3(0f, 0f, 360f / n * j + roll_s),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.05f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f)
                                    );
                            }
                        }
                    }
                }
            }

            // damage never drops below 0 above, so this returns it unchanged.
            if (damage > 0)
            {
                return damage;
            }

            return 0;
        }
        private void set_bom(Vector3 P,int ht,Vector3 TP)
        {
            
            Vector4 col = new Vector4(0f, 1f, 1f,1f);

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, col);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, col);
            }
        }



        /// <summary>
        /// Draw does nothing; rendering goes through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime) { }
        /// <summary>
        /// Renders at full scale and opacity.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1f, 1f);
        }

        /// <summary>
        /// Draws each active slot's model part by part with each part's own effect, multiplying the
        /// scale by scl and the opacity by alfa; part_num counts parts within each mesh and picks
        /// the transform.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                //描画する必要があるときだけ描画
                if (flg[i])
                {

                    //3Dモデルの描画
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        int part_num = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Parts whose EmissiveColor is longer than 1 use pass 0, the rest pass
                            // 1.
                            int pass = 1;
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                pass = 0;
                            }
                            // Effect and pass are begun here and ended in reverse order after
                            // drawing; CommitChanges below pushes the parameters set inside the
                            // pass.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[pass].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset,
                                part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            //シェーダーにてビュー射影行列に変換
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());

                            part.Effect.Parameters["alfa"].SetValue(1f * alfa);

                            Matrix world = Matrix.Identity;
                            // inv_world inverts scale and rotation only, since it is taken before
                            // any translation is added.
                            Matrix inv_world = Matrix.Identity;

                            world *= Matrix.CreateScale(scale[i] * scl);

                            // Parts 0 to 3 turn with the arm roll; later parts take only the owner
                            // roll.
                            if (part_num < 4)
                            {
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            }
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            inv_world = Matrix.Invert(world);

                            // Parts 0 and 1 also slide by the thrust offset sord_top_pos, turned
                            // by the Z rolls, so they move with the blade tip; parts 2 and 3 sit
                            // at pos, and later parts at jiki_pos.
                            if (part_num < 2)
                            {
                                Vector3 v_set=sord_top_pos[i];
                                v_set=Vector3.Transform(v_set, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                v_set=Vector3.Transform(v_set, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                                world *= Matrix.CreateTranslation(pos[i]+ v_set);
                            }
                            else
                            {
                                if (part_num < 4)
                                {
                                    world *= Matrix.CreateTranslation(pos[i]);
                                }
                                else
                                {
                                    world *= Matrix.CreateTranslation(jiki_pos);
                                }
                            }

                            part.Effect.Parameters["World"].SetValue(world);
                            // Hands inv_world to the base class's parameter setup for this part.
                            set_effect_paramater_Lumber_i(part, inv_world);

                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                part.BaseVertex, 0, part.NumVertices,
                                part.StartIndex, part.PrimitiveCount);


                            part.Effect.CurrentTechnique.Passes[pass].End();
                            part.Effect.End();
                            part_num+=1;

                        }

                    }
                }
            }
        }
    }
}
