/*
 * Animates a mirrored pair of arm pods that follow the jiki, and scores their hits. move() runs
 * every frame and eases each pod's roll, scale, reach and placement from the jiki position and
 * roll. While the pods are selected, move() also rebuilds each pod's blade segment (sord_pos plus
 * sord_col_vect) and passes it to that pod's polygon effect. hit_check and hit_check_EX test a
 * target against whichever segments the latest move() left behind. A hit adds damage and sets hit
 * stop, and it triggers shake, sound, chip and light effects through the shared All_effect.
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
    /// <summary>
    /// Keeps per-pod arrays sized JIKI_MAX (2) beside the base class arrays such as pos, roll,
    /// scale and timer, and loops over MAX to index them together.
    /// </summary>
    class POD_16_shot : ARM_BASE
    {
       /// <summary>
       /// Puts both pods in a neutral state at twice unit scale and copies that scale into
       /// scale_def, the reference every later scale target multiplies. action_timer starts at 100,
       /// the fully retracted end of the deploy blend in move().
       /// </summary>
       public POD_16_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            // The mod_name index matches the pod index used in every per-pod loop.
            mod_name[0] = "MODEL/jiki/body/jiki_pod_16_shot_right";
            mod_name[1] = "MODEL/jiki/body/jiki_pod_16_shot_left";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100.0f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2.0f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0.0f;
                flg[i] = false;
                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;
                arm_shot_long[i] = Vector3.Zero;
                arm_shot_speed[i] = 0.0f;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);

             }

            boost_roll_speed = 1;

            action_timer = 100;

            // The chip effect and one polygon effect per pod are added as game components, so they
            // update themselves; this class only hands them objects to spawn.
            chip = new Chip_effect_01(game, E,Random_Seed);
            game.Components.Add(chip);
            for (int i = 0; i < JIKI_MAX; i++)
            {
                pori[i] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
                game.Components.Add(pori[i]);
            }

            DrawOrder = 50;
            UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the child effects created in the constructor before the base class
            // disposes.
            chip.Dispose();
            for (int i = 0; i < JIKI_MAX; i++)
            {
                pori[i].Dispose();
            }
            base.Dispose(disposing);
        }
        //更新
        protected override void move()
        {
            // Easing steps in this method use the form x = (x - target) * k + target, which moves
            // x the fraction (1 - k) of the remaining gap each frame without overshooting.
            for (int i = 0; i < MAX; i++)
            {
                // w is +1 for index 0 and -1 for index 1, so every offset and rotation below is
                // mirrored between the two pods.
                float w = -i*2+1;
                // timer cycles through 0..99.
                timer[i]++;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }

                if (all_e.get_jiki_flg())
                {
                    // While selected, selected_timer climbs 2 per frame up to 100 and action_timer
                    // falls 5 per frame down to 0. Deployment therefore completes in 20 frames and
                    // the fade-in in 50.
                    if (selected_flg == true)
                    {
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }
                        action_timer -= 5;
                        if (action_timer < 0)
                        {
                            action_timer = 0;
                        }

                        // Each pod rolls 10 degrees per frame in opposite directions until it is
                        // clamped at +105 or -105, and only that clamp sets set_up.
                        arm_set_roll[i].Z += w*10;

                        // set_up is one field that is reset for every pod. It gates pod i's reach
                        // inside this iteration, so after the loop it holds index 1's result.
                        set_up = false;
                        if (arm_set_roll[i].Z > 105)
                        {
                            arm_set_roll[i].Z = 105;
                            set_up = true;
                        }
                        if (arm_set_roll[i].Z < -105)
                        {
                            arm_set_roll[i].Z = -105;
                            set_up = true;
                        }
                        // empty_flg overrides the clamp, so the reach decays instead of growing.
                        if (empty_flg == true)
                        {
                            set_up = false;
                        }
                        if (set_up == true)
                        {
                            // Once locked, the pod pushes outward along its rolled X axis by
                            // arm_shot_speed each frame. The length check runs before the add, so
                            // arm_shot_long can end slightly past 30.
                            Vector3 p = new Vector3(arm_shot_speed[i]*w, 0, 0);
                            p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));
                            if (arm_shot_long[i].Length() < 30)
                            {
                                arm_shot_long[i] += p;
                            }

                        }
                        else
                        {
                            // Without set_up the reach shrinks by 20% per frame back toward the
                            // pod.
                            arm_shot_long[i] *= 0.8f;
                        }
                        // Speed eases toward 2.5 with k 0.98. After a type-1 hit halves it, for
                        // example to 1.25, the next frame gives (1.25 - 2.5) * 0.98 + 2.5 = 1.275.
                        arm_shot_speed[i] -= 2.5f;
                        arm_shot_speed[i] *= 0.98f;
                        arm_shot_speed[i] += 2.5f;

                        float boost_scl = 1f;

                        // Scale eases toward 1.8 * scale_def with k 0.7. With scale_def at 2 the
                        // target is 3.6: 2 becomes 2.48, then 2.816.
                        scale[i] -= scale_def[i]*1.8f* boost_scl;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i]*1.8f* boost_scl;
                    }
                    else
                    {
                        // Unselected, speed eases toward 2 and both timers run back at 2 per
                        // frame, so retraction takes 50 frames.
                        set_up = false;
                        arm_shot_speed[i] -= 2f;
                        arm_shot_speed[i] *= 0.98f;
                        arm_shot_speed[i] += 2f;
                        selected_timer -= 2;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }
                        action_timer += 2;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }
                        arm_shot_long[i] *= 0.8f;
                        // The whole roll vector eases toward (0, 0, -30w): X and Y drift to 0 and
                        // Z settles on the side given by w.
                        arm_set_roll[i] -= new Vector3(0, 0, -30 * w);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0, 0, -30 * w);


                        // Scale eases toward 0.8 * scale_def (1.6 for the default 2) with k 0.8.
                        scale[i] -= scale_def[i] * 0.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 0.8f;
                    }
                    // The segment is rebuilt only while selected_timer is positive. Once it
                    // reaches 0, sord_col_vect and sord_pos keep their last values, but hit_check
                    // also stops testing once selection ends.
                    if (selected_timer > 0)
                    {
                        float scl = d_scl;
                        // The segment length is scale.X * d_scl, which is 3.6 * 1.5 = 5.4 at full
                        // selected scale. It lies along ±X and is rotated by the pod roll and then
                        // the jiki roll, in the same order as the world matrix in draw_ramber_EX,
                        // so it tracks the drawn model.
                        sord_col_vect[i] = new Vector3(scale[i].X*scl*w, 0, 0);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // Because the same rotations are applied to half the length, sord_pos
                        // equals half of sord_col_vect. The segment starts at pos + sord_pos,
                        // which is the origin hit_check_damage_sord measures from.
                        Vector3 pos_s = new Vector3(scale[i].X * scl * w*0.5f, 0, 0);
                        Vector3 pos_s_roll = pos_s;
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        pos_s_roll = Vector3.Transform(pos_s_roll, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        sord_pos[i] = pos_s_roll;
                        // pos + sord_pos + sord_col_vect * 0.5 is the midpoint of that segment,
                        // and the effect size is 0.55 of the segment length.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f,
                            30,
                            arm_set_roll[i],
                            jiki_roll,
                            new Vector3(0, -0.1f, 0),
                            sord_col_vect[i].Length() * 0.55f, new Vector4(0.1f, 1.2f, 0.8f, 0.7f));
                    }
                }
                else
                {
                    // When the jiki flag is off, scale eases toward 0.8 * scale_def more slowly,
                    // with k 0.95.
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.8f;
                }
                // The base X offset runs from 1.5w at action_timer 100 to w at 0. It is then
                // pulled in by 0.7w as deployment completes and by 0.2w while selection is
                // missing. For example, action 100 and selected 0 give 1.3w, and action 0 and
                // selected 100 give 0.3w.
                arm_set_pos[i] = new Vector3(w + w * action_timer / 100 * 0.5f, 0, 0);
                Vector3 set_pos = arm_set_pos[i];
                set_pos.X -= w * 0.7f*(100-action_timer)/100;
                set_pos.X -= w * 0.2f * (100 - selected_timer) / 100;
                // The offset turns with the jiki roll on Z and then with the pod's own Z roll, so
                // a rolled pod swings around the jiki.
                set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                // This pulls the pod back one unit along -Z at action_timer 100 and follows the
                // jiki's Y and Z rotation.
                Vector3 pnt = new Vector3(0, 0, -1 * action_timer / 100);
                pnt = Vector3.Transform(pnt, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                pnt = Vector3.Transform(pnt, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // Fully deployed, the pod moves 5w outward and adds its accumulated reach. Only
                // the jiki Z roll is applied, because arm_shot_long was already built along the
                // pod's rolled axis.
                Vector3 snp = new Vector3(w * 5 * (100 - action_timer) / 100, 0, 0) + arm_shot_long[i];
                snp = Vector3.Transform(snp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + set_pos  + pnt + snp ;
                // An X tilt of up to 45 degrees is added as action_timer approaches 0.
                roll[i] = arm_set_roll[i] + new Vector3(45 * (100 - action_timer) / 100, 0, 0);
             }
        }

        /// <summary>
        /// Returns the value left by the last move(), which reflects index 1.
        /// </summary>
        public bool get_set_up()
        {
            return set_up;
        }

        /// <summary>
        /// true keeps set_up false on every following move(), so the reach decays.
        /// </summary>
        public void set_empty_flg(bool F)
        {
            empty_flg = F;
        }
        //ジキ攻撃判定
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Damage counts only while the pods are selected and the jiki flag is on, and the
            // total is scaled by the Y component of get_resist(). Here P is the target centre; H.X
            // is used as its radius and H.W as its packed hit code.
            float damage = 0;
            if (selected_flg == true && all_e.get_jiki_flg())
            {
                damage += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }

            damage *= all_e.get_resist().Y;

            return damage;
        }
        /// <summary>
        /// Same gate and scaling as hit_check, but passes EX_V and EX_N so that an EX_N of 1 adds
        /// knockback and the burst effects.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0;
            if (selected_flg == true && all_e.get_jiki_flg())
            {
                damage += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }

            damage *= all_e.get_resist().Y;

            return damage;
        }
        /// <summary>
        /// Tests each pod's segment as a capsule: the segment is extended by the target radius, the
        /// target centre is projected onto it, and the distance to that projection is compared with
        /// a radius sum.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0;
            for (int i = 0; i < MAX; i++)
            {
                float w = -i * 2 + 1;

                // v is the target radius laid along the pod's rolled X axis. Adding it to
                // sord_col_vect lengthens the tested segment by H.X.
                Vector3 v = new Vector3(H.X * w, 0, 0);
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                Vector3 n = sord_col_vect[i] + v;

                Vector3 A = n;
                Vector3 B = P - (pos[i] + sord_pos[i]);

                float AB = A.X * B.X + A.Y * B.Y + A.Z * B.Z;
                float AA = A.X * A.X + A.Y * A.Y + A.Z * A.Z;

                float VV = v.X * v.X + v.Y * v.Y + v.Z * v.Z;
                float nv = v.X * B.X + v.Y * B.Y + v.Z * B.Z;

                // t is the fraction of A where B projects, and t2 is the matching fraction along
                // v. If either lies in its range, the distance test runs. For example, A = (5, 0,
                // 0) and B = (2, 1, 0) give t = 0.4, hantei = (2, 0, 0) and a squared distance of
                // 1.
                float t = AB / AA;
                float t2 = nv / VV;
                if ((t > 0 && t < 1) || (t2 > -1 && t2 < 0))
                {
                    Vector3 hantei;
                    hantei.X = t * A.X;
                    hantei.Y = t * A.Y;
                    hantei.Z = t * A.Z;

                    // The limit is H.X squared plus scale.Y * d_scl * 1.8. With H.X 0.5 and
                    // scale.Y 3.6 that is 0.25 + 9.72 = 9.97, so the example above hits. A
                    // zero-length A makes t NaN, so t alone never passes.
                    if ((B - hantei).LengthSquared() < (H.X * H.X + scale[i].Y * d_scl * 1.8f))
                    {
                        eye.set_shake( 0.4f, 0.9f);

                        // damage accumulates across both pods, so the boost and type multipliers
                        // below also apply to a hit already counted for index 0.
                        damage += 80;

                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            damage *= 1.5f;
                        }

                        // H.W packs three type fields and a time. Each decoded field is subtracted
                        // with its weight, and what remains becomes hit_time.
                        float hit_n = H.W;             
                        float hit_type = all_e.get_hit_type(0, hit_n);
                        hit_n -= hit_type * 10000;
                        float hit_type2 = all_e.get_hit_type(1, hit_n);
                        hit_n -= hit_type2 * 100;
                        float hit_type3 = all_e.get_hit_type(2, hit_n);
                        hit_n -= hit_type3 * 100;
                        float hit_time = hit_n;

                        // A type-1 hit halves this pod's push speed. Types 5 to 8 add 1000 damage,
                        // barely slow the push and cut hit_time to a tenth.
                        if (hit_type == 1)
                        {
                            arm_shot_speed[i] *= 0.5f;

                            hit_time *= 1;
                        }
                        else if(hit_type >= 5 && hit_type < 9)
                        {
                            arm_shot_speed[i] *= 0.995f;

                            hit_time *= 0.1f;

                            damage += 1000;

                        }

                        // set_hit_stop receives the time, then the third decoded type, then the
                        // second.
                        all_e.set_hit_stop(new Vector4(hit_time, hit_type3, hit_type2, 0));

                        // For a single pod hit without boost, type 6 gives (80 + 1000) * 0.2 =
                        // 216, type 8 gives 1080 * 4 = 4320, and type 7 gives 0.
                        if (hit_type == 6)
                        {
                            damage *= 0.2f;
                        }
                        if (hit_type == 7)
                        {
                            damage = 0;
                        }
                        if (hit_type == 8)
                        {
                            damage *= 4;
                        }

                        //EXをウェーブに代入
                        if (EX_N == 1)
                        {
                            // Knockback points from the target toward the hit point in the XY
                            // plane. Under 0.5 units it falls back to straight down, so that a
                            // near-zero vector is never normalized.
                            Vector3 wave_way = (pos[i] + sord_pos[i] + sord_col_vect[i] * t) - P;
                            wave_way.Z = 0;
                            if (wave_way.Length() < 0.5f)
                            {
                                wave_way = new Vector3(0, -1, 0);
                            }
                            wave_way.Normalize();

                            // add_hit_back takes a direction scaled by EX_V.X and EX_V.Y as its
                            // second argument.
                            all_e.add_hit_back(wave_way * EX_V.X, EX_V.Y);

                            //星エフェクト
                            float base_rot = ((float)rnd.NextDouble() - 0.5f) * 360;
                            // Runs for j = 1 and 2, so two light flashes with jittered rotation
                            // and bursts sized 20 and 30 spawn at the hit point.
                            for (float j = 1; j < 3; j++)
                            {
                                base_rot += ((float)rnd.NextDouble() - 0.5f) * 30;
                                float scl = (2 + (float)rnd.NextDouble() * 2) * 2;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t, 15, 
                                    new Vector3(0, 0.35f, 0),
                                    roll[i] + new Vector3(0, 0, base_rot),
                                    Vector3.Zero, scl, //半径
                                    -scl * 0.08f,//毎秒ピクセルの加速度
                                    new Vector4(1f, 0.2f, 0.2f, 0.8f));
                                all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t, 10 * (j + 1), 1.5f * (j + 1), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                            }
                            // EX hits play sound 4, and type-1 hits without EX play sound 3; other
                            // cases play no sound here.
                            all_e.se.play_se_hit(4);
                        }
                        else if (hit_type == 1)//何も無い
                        {
                            //SEを鳴らす
                            all_e.se.play_se_hit(3);
                        }

                        // Type 5 fails this test because of the strict > 5 check. Types 1, 6, 7
                        // and 8 spawn eight chips and a large star; everything else spawns one
                        // smaller star.
                        if (hit_type == 1 || (hit_type > 5 && hit_type < 9))
                        {
                            //コイン
                            int p;
                            float a;
                            for (p = 0; p < 4; p++)
                            {
                                // The first four chips fly within 180±60 degrees; the next four
                                // are smaller, rise faster and spread within 180±120.
                                a = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;

                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    1, 40 + rnd.Next(0, 20),
                                    1.5f + (float)rnd.NextDouble(),
                                    -0.01f, new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                    new Vector4(0, 0, a, 0),
                                    new Vector4(1, 0.4f, 0, 1));
                            }
                            for (p = 0; p < 4; p++)
                            {
                                a = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;

                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    1, 20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble(),
                                    -0f, new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                    new Vector4(0, 0, a, 0),
                                    new Vector4(1, 0.8f, 0, 1));
                            }
                            //星
                            float star_p = 1;
                            // The star tilts by up to ±22.5 degrees and turns 90w toward the pod's
                            // own side.
                            float base_rot = ((float)rnd.NextDouble() - 0.5f) * 45;
                            base_rot += 90 * w;
                            for (float j = 0; j < star_p; j++)
                            {
                                float scl = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t, 15, new Vector3(0, 0.35f, 0),
                                    roll[i] + new Vector3(0, 0, base_rot),
                                    Vector3.Zero, scl, //半径
                                    -scl * 0.08f,//毎秒ピクセルの加速度
                                    new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            //星
                            float star_p = 1;
                            // The smaller star uses a random rotation from 0 to 180 and a shorter
                            // lifetime value.
                            float base_rot = (float)rnd.NextDouble() * 180;
                            for (float j = 0; j < star_p; j++)
                            {
                                float scl = (1+ (float)rnd.NextDouble() * 1.5f)*1.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t, 10, new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, 360 / star_p * j + base_rot),
                                    Vector3.Zero, scl, //半径
                                    -scl * 0.05f,//毎秒ピクセルの加速度
                                    new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }

            // A total that is zero or negative is reported as 0.
            if (damage > 0)
            {
                return damage;
            }
            return 0;
        }
        /// <summary>
        /// ht 0 and ht 1 spawn a small and a larger burst on bom_ef, and ht 100 spawns a different
        /// bom_ef_2 burst. Any other ht spawns nothing, and every burst uses the fixed colour
        /// below.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 set_color = new Vector4(0, 1, 1, 1);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, set_color);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, set_color);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1, 1), 0.1f, 0.1f, 0.8f, -0.005f, set_color);
           }
        }
        //描画
        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Draws both pods at full scale and full alpha.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1, 1);
        }
        /// <summary>
        /// Skips any pod whose flg is false. Each mesh part is drawn with its own effect pass,
        /// using the shared eye projection and view.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
            {
            for (int P = 0; P < MAX; P++)
            {
                if (flg[P])
                {
                    foreach (ModelMesh mesh in mod[P].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Pass 1 is the default; parts whose EmissiveColor vector is longer
                            // than 1 switch to pass 0.
                            int pass_num = 1;
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                pass_num = 0;
                            }

                            // The effect must begin before its pass, and the pass must end before
                            // the effect, in that nesting order.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[pass_num].Begin();

                            GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());

                            part.Effect.Parameters["alfa"].SetValue(1 * alfa);

                            //ワールド
                            Matrix world = Matrix.Identity;
                            Matrix invers_world = Matrix.Identity;

                            // XNA multiplies row vectors, so scale applies first, then the pod
                            // roll, then the jiki roll. This is the same order move() uses for
                            // sord_col_vect.
                            world *= Matrix.CreateScale(scale[P] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[P].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[P].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[P].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before the translation, so it undoes only scale
                            // and rotation.
                            invers_world = Matrix.Invert(world);
                            world *= Matrix.CreateTranslation(pos[P]);

                            part.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(part, invers_world);
                            // Parameters set after the pass has begun take effect only once
                            // CommitChanges is called.
                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList, part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount);

                            part.Effect.CurrentTechnique.Passes[pass_num].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// JIKI_MAX sizes every per-pod array here, and the mirroring through w assumes exactly two
        /// pods.
        /// </summary>
        private const int JIKI_MAX = 2;
        private const int MOD_MAX = 2;

        All_effect all_e;
        Chip_effect_01 chip;

        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];

        /// <summary>
        /// Both pods share selected_timer, which is kept in the range 0..100.
        /// </summary>
        float selected_timer;

        Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// d_scl scales both the segment length and the hit radius term.
        /// </summary>
        float d_scl = 1.5f;

        /// <summary>
        /// arm_shot_long is the accumulated push per pod, and arm_shot_speed is the per-frame push
        /// length.
        /// </summary>
        Vector3[] arm_shot_long = new Vector3[JIKI_MAX];
        float[] arm_shot_speed = new float[JIKI_MAX];

        /// <summary>
        /// set_up is recomputed every move(); empty_flg is set only from outside through
        /// set_empty_flg.
        /// </summary>
        bool set_up;
        bool empty_flg;

        //ポリゴンエフェクト
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

        /// <summary>
        /// sord_col_vect is each pod's blade direction and length, and sord_pos is its start offset
        /// from pos.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        Vector3[] sord_pos = new Vector3[JIKI_MAX];
    }
}
