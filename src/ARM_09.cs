/*
 * Drives two mirrored arm pieces attached to the player craft: index 0 with muki +1 and index 1
 * with muki -1. While selected they swing out, grow, and work as a blade hitbox that can be pushed
 * further out in a timed extension. move() steps the per-arm roll, scale and position from
 * jiki_pos and jiki_roll, and stores the blade vectors sord_col_vect and sord_pos. hit_check and
 * hit_check_EX read the vectors stored by the last move() through hit_check_damage_sord to score
 * hits and spawn effects. draw_sub renders the models, stretching later mesh parts by the same
 * arm_shot_timer that drives the hitbox length.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class ARM_09 : ARM_BASE
    {
        /// <summary>
        /// Passed to the base constructor as the arm count and used to size every per-arm array
        /// here; the loops run to the base field MAX and index these arrays with it.
        /// </summary>
        private const int JIKI_MAX = 2;
        /// <summary>
        /// Passed to the base as the model count; the constructor fills mod_name slots 0 and 1
        /// only.
        /// </summary>
        private const int MOD_MAX = 2;
        /// <summary>
        /// Shared hub used here for input, craft flags, resist values, hit stop, hit-back, sounds
        /// and the shared light and explosion effects.
        /// </summary>
        private All_effect all_e;

        // メンバー変数の宣言
        private Chip_effect_01 chip;
        /// <summary>
        /// Kept in 0..100 by the clamps at the selected and idle branches; it sets how far the arms
        /// spread out (arm_set_pos and trans_pos2) and must be above 0 for the blade vectors and
        /// pori to be refreshed.
        /// </summary>
        private float selected_timer;   //選択中フラグ
        /// <summary>
        /// Recomputed at the start of every move() from arm_shot_timer: 3.5 at timer 0 and 3.5 + 7
        /// = 10.5 at timer 100.
        /// </summary>
        private float arm_long;          //アーム伸び率
        /// <summary>
        /// Extension state kept as a float: 0 idle, 1 extending (timer rising), 2 full reach
        /// reached and decaying; it drops back to 0 when the timer decays to 0.
        /// </summary>
        private float arm_shot_flg;
        /// <summary>
        /// 0..100 extension progress, shared by both arms; it lengthens the hitbox in move() and
        /// stretches the mesh in draw_ramber_EX.
        /// </summary>
        private float arm_shot_timer;

        /// <summary>
        /// Local offset from the craft before rotation, recomputed each frame from selected_timer.
        /// </summary>
        private Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Only Z is ever changed, so X and Y stay 0; Z is held within ±120 while selected and
        /// eased toward -30*muki otherwise.
        /// </summary>
        private Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Rest scale (2,2,2) captured in the constructor; every easing step in move() targets a
        /// multiple of it.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];
        /// <summary>
        /// One trail or polygon effect per arm, fed a new object each frame while selected_timer is
        /// above 0.
        /// </summary>
        private jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

        //当たり判定
        private Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        /// <summary>
        /// sord_col_vect is the rotated blade axis and sord_pos the rotated offset of the blade's
        /// base from pos[i]; move() writes both and the hit test reads them, so a hit check between
        /// frames uses the last stored values.
        /// </summary>
        private Vector3[] sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Multiplies scale.X into the blade length, e.g. scale.X 3.6 gives a 3.96-long axis.
        /// </summary>
        private float d_scl = 1.1f;

        /*************************/
        public ARM_09(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_arm_09_right";
            mod_name[1] = "MODEL/jiki/body/jiki_arm_09_left";

            // Every arm starts at rest scale 2, with zeroed timers and vectors and flg false, so
            // draw_ramber_EX skips it until flg is set elsewhere.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }
            // Inherited field; only set here.
            boost_roll_speed = 1;

            // The chip and both pori objects are added to game.Components so the framework updates
            // and draws them; Dispose releases the same three objects.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01(
                                    game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01(
                                   game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);

            // XNA processes lower Order values first, so this updates and draws relative to other
            // components by these numbers.
            DrawOrder = 50;
            UpdateOrder = 20;
        }
        //Dispose***********************
        protected override void Dispose(bool disposing)
        {
            // Child effects are disposed before the base so that all three constructor-created
            // objects are released with this arm.
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();

            base.Dispose(disposing);
        }
        //動き**************************
        protected override void move()
        {
            //発射時
            arm_long = 3.5f + (arm_shot_timer / 100.0f) * 7.0f;

            // The whole body runs once per arm; the shared fields (selected_timer, arm_shot_timer,
            // arm_shot_flg, action_timer) are stepped on each pass, so they move twice per move()
            // call, e.g. selected_timer gains 5 + 5 = 10 per frame while selected.
            for (int i = 0; i < MAX; i++)
            {
                // i = 0 gives +1 and i = 1 gives -1; every sideways offset and roll is multiplied
                // by it to mirror the two arms.
                float muki = (-i * 2 + 1);
                // Cycles 0..99 per arm.
                timer[i]++;
                if (timer[i] >= 100) timer[i] = 0;

                //動きの設定
                {
                    // With the craft flag off, only the scale eases back (below); roll, timers and
                    // blade vectors keep their last values.
                    if (all_e.get_jiki_flg())
                    {
                        if (selected_flg)
                        {
                            // Selected: the spread timer grows and each arm's roll is pushed
                            // outward by 10 per pass, arm 0 toward +120 and arm 1 toward -120,
                            // then clamped.
                            selected_timer += 5.0f;
                            if (selected_timer > 100) selected_timer = 100;

                            arm_set_roll[i].Z += muki * 10;
                            if (arm_set_roll[i].Z > 120)
                            {
                                arm_set_roll[i].Z = 120;
                            }
                            if (arm_set_roll[i].Z < -120)
                            {
                                arm_set_roll[i].Z = -120;
                            }

                            // Extension state machine: while the state is 1 the timer rises 10 per
                            // pass and, once past 100, clamps and switches to 2; in any other
                            // state it decays 1.5 per pass and returns the state to 0 at zero.
                            if (arm_shot_flg == 1)
                            {
                                arm_shot_timer += 10;
                                if (arm_shot_timer > 100)
                                {
                                    arm_shot_timer = 100;
                                    arm_shot_flg = 2;
                                }
                            }
                            else
                            {
                                arm_shot_timer -= 1.5f;
                                if (arm_shot_timer < 0)
                                {
                                    arm_shot_timer = 0;
                                    arm_shot_flg = 0;
                                }
                            }

                            // An arm counts as finished swinging only once its roll sits at a ±120
                            // limit.
                            Boolean end_flg = false;
                            if (arm_set_roll[i].Z >= 120) end_flg = true;
                            if (arm_set_roll[i].Z <= -120) end_flg = true;

                            // Bit 0 of key log entry 0: at the limit it starts the extension, but
                            // only when the timer is fully back at 0; before the limit it adds
                            // extra roll and spread instead.
                            if ((all_e.key.get_key_log(0) & 1) == 1)
                            {
                                if (end_flg)
                                {
                                    // The state check above runs before this increment, so the
                                    // first timer step comes on the next pass; once the timer is
                                    // above 0 no further increment happens in that cycle.
                                    if (arm_shot_timer == 0) arm_shot_flg++;
                                }
                                else
                                {

                                    arm_set_roll[i].Z += muki * 5;
                                    selected_timer+=2.5f;
                                }
                            }

                            // Boost multiplier, e.g. a boost roll speed of -30 becomes 30, scl =
                            // 1.3 and the scale target is 2 * 1.8 * 1.3 = 4.68 per axis.
                            float scl = 1.0f;
                            if (all_e.get_jiki_boost_roll_flg())
                            {
                                float ri_sp = all_e.get_jiki_boost_roll_speed();
                                if (ri_sp < 0) ri_sp *= -1;
                                scl += ri_sp * 0.01f;
                            }

                            // Eases 30% toward the target each frame: subtract the target, shrink
                            // the difference by 0.7, add the target back; with no boost the target
                            // is 3.6.
                            scale[i] -= (scale_def[i] * 1.8f) * scl;
                            scale[i] *= 0.7f;
                            scale[i] += (scale_def[i] * 1.8f) * scl;
                        }
                        else
                        {
                            // Not selected: extension and spread decay (2.5 and 2 per pass) and
                            // action_timer climbs to 100.
                            arm_shot_timer -= 2.5f;
                            if (arm_shot_timer < 0)
                            {
                                arm_shot_timer = 0;
                                arm_shot_flg = 0;
                            }

                            selected_timer-=2.0f;
                            if (selected_timer < 0)
                            {
                                selected_timer = 0;
                            }

                            
                            action_timer+=2.0f;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            // Same easing shape: roll closes 5% per frame on (0,0,-30*muki), e.g.
                            // arm 0 from 120 goes to (150 * 0.95) - 30 = 112.5.
                            arm_set_roll[i] -= new Vector3(0, 0, -30 * muki);
                            arm_set_roll[i] *= 0.95f;
                            arm_set_roll[i] += new Vector3(0, 0, -30 * muki);

                            // Scale eases 20% per frame toward 0.8 of rest, i.e. 1.6.
                            scale[i] -= (scale_def[i] * 0.8f);
                            scale[i] *= 0.8f;
                            scale[i] += (scale_def[i] * 0.8f);

                        }

                        //荷電粒子
                        if (selected_timer > 0)
                        {
                            // Blade axis starts along X with length scale.X*d_scl signed by muki,
                            // then is rotated by the arm roll X, Y, Z and the craft roll X, Y, Z,
                            // the same order draw_ramber_EX uses for the model.
                            sord_col_vect[i] = new Vector3(scale[i].X * d_scl * muki, 0, 0);
                            //機体の向き
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                            //機体の向き
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                            sord_col_vect[i] = Vector3.Transform(
                                                sord_col_vect[i],
                                                Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                            // Base offset is 0.6 of the blade length plus the extension share of
                            // arm_long, e.g. timer 50 gives arm_long 7 and adds 3.5, timer 100
                            // adds the full 10.5.
                            Vector3 V1 = new Vector3(scale[i].X * d_scl * muki * 0.6f + arm_long * (arm_shot_timer / 100.0f) * muki,
                                                               0, 0);
                            // The base is lowered by a quarter of scale.Y, then rotated the same
                            // way as the axis.
                            Vector3 V2 = new Vector3(0,-scale[i].Y*0.25f, 0) + V1;

                            //向いている方向を考慮
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                            V2 = Vector3.Transform(V2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                            // The pori call that follows centres its object at the blade midpoint
                            // (half of sord_col_vect past the base) and sizes it to 0.55 of the
                            // axis length.
                            sord_pos[i] = V2;

                            //ポリ
                            pori[i].set_obj(
                                          pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f,
                                          25,
                                          arm_set_roll[i],
                                          jiki_roll,
                                          new Vector3(0, -0.1f, 0),
                                          sord_col_vect[i].Length() *0.55f,
                                          new Vector4(1f, 0.2f, 0f, 0.3f));
                        }
                    }
                    else
                    {
                        // Craft flag off: scale eases 5% per frame toward 1.6.
                        scale[i] -= scale_def[i] * 0.8f;
                        scale[i] *= 0.95f;
                        scale[i] += scale_def[i] * 0.8f;
                    }

                    /////////////////////////
                    //腕の座標

                    arm_set_pos[i] = new Vector3(muki * 0.5f - muki * (selected_timer / 100) * 3.5f, 0, 0);

                    // arm_set_pos.X is muki*(0.5 - 3.5*selected/100), i.e. 0.5*muki at rest and
                    // -3*muki at full spread, rotated by craft Z then arm Z; trans_pos2 adds
                    // 3.5*muki*selected/100 rotated by craft Z only, so at full spread the arm
                    // swings about a point 3.5 out to its side.
                    Vector3 trans_pos = arm_set_pos[i];
                    trans_pos = Vector3.Transform(trans_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                    trans_pos = Vector3.Transform(trans_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                    Vector3 trans_pos2 = new Vector3(muki * 3.5f * selected_timer / 100, 0, 0);
                    trans_pos2 = Vector3.Transform(trans_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                    pos[i] = jiki_pos + trans_pos + trans_pos2;

                    // The model rotation copies the arm roll, so only Z varies.
                    roll[i] = arm_set_roll[i];

                }
            }
        }

        //当たり判定************************
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Damage is scored only while the arm is selected and the craft flag is on; the total
            // is scaled by the Y component of the resist value.
            float dmg = 0;


            if ((selected_flg) && (all_e.get_jiki_flg()))
            {

                // Zero hit-back data and EX_N 0 mean the hit-back and light branch in the blade
                // test never runs from this path.
                dmg += hit_check_damage_sord(P, H, D,Vector3.Zero,0);
            }

            dmg *= all_e.get_resist().Y;

            return dmg;
        }
        //----
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Same gating and scaling as hit_check, but forwards the caller's EX_V and EX_N so
            // EX_N 1 can trigger hit-back.
            float dmg = 0;


            if ((selected_flg) && (all_e.get_jiki_flg()))
            {

                dmg += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }

            dmg *= all_e.get_resist().Y;

            return dmg;
        }

        //----
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Damage builds up over both arms; the multipliers below act on the running total, so
            // a hit by arm 1 also scales what arm 0 already added.
            float dmg = 0;
            for (int i = 0; i < MAX; i++)
            {
                float muki = (-i * 2 + 1);


                // Offset of length H.X along the arm's side, turned by the summed craft and arm Z
                // roll; it pads the blade axis at the tip and serves as the second test line.
                Vector3 temp_vect = new Vector3(H.X * muki, 0, 0);
                //フックの向き
                temp_vect = Vector3.Transform(
                                    temp_vect,
                                    Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                Vector3 temp_hook_col_vect = sord_col_vect[i] + temp_vect;

                Vector3 V1 = temp_hook_col_vect;
                Vector3 V2 = temp_vect;
                // Target position measured from the blade's base.
                Vector3 PV = P - (pos[i] + sord_pos[i]);

                //2直線上の回転
                float t = (V1.X * PV.X + V1.Y * PV.Y + V1.Z * PV.Z) / (V1.X * V1.X + V1.Y * V1.Y + V1.Z * V1.Z);
                // t projects PV onto V1 (0 at the base, 1 at the padded tip) and s onto V2; if H.X
                // is 0 then V2 is zero, s is NaN and every s comparison is false, leaving only t
                // to decide.
                float s = (V2.X * PV.X + V2.Y * PV.Y + V2.Z * PV.Z) / (V2.X * V2.X + V2.Y * V2.Y + V2.Z * V2.Z);

                if ((t > 0 && t < 1) || (s > -1.0f && s < 0.0f))
                {
                    // Point on the blade axis at parameter t, closest to the target along that
                    // line.
                    Vector3 P_U;    //2直線上の最短座標
                    P_U.X = t * V1.X;
                    P_U.Y = t * V1.Y;
                    P_U.Z = t * V1.Z;

                    /////////////////////////////

                    if ((PV - P_U).LengthSquared() < (H.X * H.X + scale[i].Y * d_scl * 0.25f))
                    {
                        // Hit when the squared distance is under H.X² + scale.Y*d_scl*0.25, e.g.
                        // H.X 0.5 and scale.Y 3.6 give 0.25 + 0.99 = 1.24; each hit shakes the
                        // view and adds 50, or 600 during extension, then ×1.5 under boost roll.
                        eye.set_shake(0.4f, 0.9f);
                        dmg += 50;
                        if (arm_shot_flg == 1)
                        {
                            dmg += 550;
                        }

                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            dmg *= 1.5f;
                        }

                        //弾のタイプ判定
                        float hit_type;
                        float temp_st;
                        float temp_hit_type2;
                        // H.W is read as packed fields: hit_type*10000 and two further results*100
                        // are subtracted in turn, and whatever remains becomes nock_timer_rieki_2.
                        temp_st = H.W;
                        hit_type = all_e.get_hit_type(0, temp_st);
                        temp_st -= hit_type * 10000;
                        temp_hit_type2 = all_e.get_hit_type(1, temp_st);
                        temp_st -= temp_hit_type2 * 100;
                        float nock_timer_rieki = all_e.get_hit_type(2, temp_st);
                        temp_st -= nock_timer_rieki * 100;
                        float nock_timer_rieki_2 = temp_st;

                        // Type 1 scales the hit-stop value by 2.5 during extension and by 0.4
                        // otherwise; types 5 to 8 raise damage ×1.5 and scale it by 0.8.
                        if (hit_type == 1)
                        {
                            if (arm_shot_flg == 1)
                            {
                                nock_timer_rieki_2 *= 2.5f;
                            }
                            else
                            {
                                nock_timer_rieki_2 *= 0.4f;
                            }
                        }
                        else
                        {
                            if (hit_type >= 5 && hit_type < 9)
                            {
                                dmg *= 1.5f;
                                nock_timer_rieki_2 *= 0.8f;
                            }
                        }

                        //---------
                        all_e.set_hit_stop(new Vector4(nock_timer_rieki_2, nock_timer_rieki, temp_hit_type2, 0));

                        // Hit stop has already been set for every hit type, including 7; net
                        // damage factors become 1.5 × 0.2 = 0.3 for type 6, 0 for type 7 and 1.5 ×
                        // 5 = 7.5 for type 8, e.g. a 50 hit of type 8 gives 375.
                        if (hit_type == 6)
                        {
                            dmg *= 0.2f;
                        }
                        if (hit_type == 7)
                        {
                            dmg = 0;
                        }

                        //led出力変更
                        if (hit_type == 8)
                        {
                            dmg *= 5.0f;
                        }


                        //col_effect
                        if (EX_N == 1 && arm_shot_flg!=1)
                        {
                            // Hit-back direction runs from the target to the hit point on the
                            // axis, flattened in Z; under 0.5 long it falls back to (0,-1,0),
                            // otherwise it is normalised and scaled by EX_V.X, with EX_V.Y passed
                            // through.
                            Vector3 hokankei_vect = (pos[i] + sord_pos[i] + sord_col_vect[i] * t) - P;
                            hokankei_vect.Z = 0;
                            if (hokankei_vect.Length() < 0.5f)
                            {
                                hokankei_vect = new Vector3(0, -1, 0);
                            }
                            else
                            {
                                hokankei_vect.Normalize();
                            }
                            //反射ベクトルにして反映
                            all_e.add_hit_back(hokankei_vect * EX_V.X, EX_V.Y);


                            //ライトエフェクト
                            float rot_plus = (((float)rnd.NextDouble() - 0.5f) * 360);
                            // Two passes (l_l 1 and 2): the first angle is random in ±180 and each
                            // pass adds ±15 more; the explosion arguments grow with l_l, e.g. 20
                            // and 3 then 30 and 4.5.
                            for (float l_l = 1; l_l < 3; l_l++)
                            {
                                rot_plus += (((float)rnd.NextDouble() - 0.5f) * 30);
                                // The scale ranges from 4 to 8.
                                float light_scl = (2 + (float)rnd.NextDouble() * 2) * 2;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                                        15,
                                                        new Vector3(0, 0.35f, 0),
                                                        roll[i] + new Vector3(0, 0, rot_plus),
                                                        Vector3.Zero, light_scl, -light_scl * 0.08f,
                                                        new Vector4(1f, 0.2f, 0.2f, 0.8f));

                                //爆発
                                all_e.bom_ef_3.set_obj(
                                        pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                        10 * (l_l + 1),
                                        1.5f * (l_l + 1), -0.4f,
                                        new Vector4(1f, 0.2f, 0.2f, 0.8f));
                            }

                            //SE
                            all_e.se.play_se_hit(4);
                        }
                        else if (hit_type == 1)
                        {
                            // Only reached without the EX hit-back path, which plays sound 4
                            // instead.
                            all_e.se.play_se_hit(3);
                        }

                        // Chips and the coloured light are spawned for types 1, 6, 7 and 8; type 5
                        // is excluded here even though it gets the ×1.5 damage above.
                        if ((hit_type == 1) || (hit_type > 5 && hit_type < 9))
                        {

                            //破片
                            for (int l_l = 0; l_l < 4; l_l++)
                            {
                                // Angles are 180±60 here and 180±120 in the second burst.
                                // rnd.Next(0, 20) returns 0 to 19.
                                float chip_r = 180 + (((float)rnd.NextDouble() - 0.5f) * 120);
                                // Both bursts spawn at the hit point; the third argument is 40..59
                                // here and 20..39 in the second burst.
                                chip.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t, 1,
                                    40 + rnd.Next(0, 20),
                                    1.5f + (float)rnd.NextDouble(), -0.01f,
                                    new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                    new Vector4(0, 0, chip_r, 0),
                                    new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
                            }
                            for (int l_l = 0; l_l < 4; l_l++)
                            {
                                float chip_r = 180 + (((float)rnd.NextDouble() - 0.5f) * 240);
                                chip.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t, 1,
                                    20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble(), -0.0f,
                                    new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                    new Vector4(0, 0, chip_r, 0),
                                    new Vector4(1.0f, 0.8f, 0.0f, 1.0f));
                            }

                            //カラーライトエフェクト
                            float count_2 = 1;
                            // One light at 90*muki ±22.5 degrees, e.g. 67.5..112.5 for arm 0 and
                            // -112.5..-67.5 for arm 1.
                            float line_r = (((float)rnd.NextDouble() - 0.5f) * 45);
                            line_r += 90 * muki;
                            for (float l_l = 0; l_l < count_2; l_l++)
                            {
                                // The scale ranges from 2.4 to 4.8, and is six times that while
                                // extending.
                                float light_scl = (2 + (float)rnd.NextDouble() * 2) * 1.2f;

                                if (arm_shot_flg == 1)
                                {
                                    light_scl *= 6;
                                }

                                all_e.light_01.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    15,
                                    new Vector3(0, 0.35f, 0),
                                    roll[i] + new Vector3(0, 0, line_r),
                                    Vector3.Zero, light_scl, -light_scl * 0.08f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            float count_2 = 1;
                            // Other types: one light at a random 0..180 angle with scale 1.2..3.0;
                            // with count_2 at 1 the spacing term is always 0.
                            float line_r = (float)rnd.NextDouble() * 180;
                            for (float l_l = 0; l_l < count_2; l_l++)
                            {
                                float light_scl = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    10,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, (360 / count_2) * l_l + line_r),
                                    Vector3.Zero, light_scl, -light_scl * 0.05f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }

                    }
                }
            }
            // Returns the running total when positive, otherwise 0.
            if (dmg > 0) return dmg;

            return 0;
        }

        /// <summary>
        /// Picks an explosion by ht: 0 and 1 use bom_ef with sizes 2/1 and 8/4, 100 uses bom_ef_2;
        /// any other value spawns nothing.
        /// </summary>
        private void set_bom(Vector3 P,int ht, Vector3 TP)
        {
            Vector4 temp_bom_col = new Vector4(0, 1, 1, 1);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P,2, 1, temp_bom_col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8,4, temp_bom_col);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1,
                    90, new Vector2(1, 1), 0.1f, 0.1f, 0.8f, -0.005f, temp_bom_col);
            }

        }

        //--------------
        public override void Draw(GameTime gameTime)
        {

        }
        /// <summary>
        /// Draw is left empty, so the models appear only through this call, at full scale and
        /// alpha.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1,1);
        }


        //魂状態の魂１本ローラー**************************
        protected void draw_ramber_EX(float scl,float alfa)
        {

            //----------
            for (int i = 0; i < MAX; i++)
            {
                // Arms whose flg is false are not drawn.
                if (flg[i] == false){continue;}

                float go_muki;

                // Same sign as muki in move(): +1 for arm 0 and -1 for arm 1.
                if (i == 0)
                {
                    go_muki = 1;//右向き
                }
                else
                {
                    go_muki = -1;//左向き
                }

                foreach (ModelMesh mesh in mod[i].Meshes)
                {

                    // Reset per mesh and counted per mesh part, so the stretch below hits the
                    // third and later parts of each mesh, not later meshes.
                    int now_mesh_num;
                    now_mesh_num = 0;



                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // Parts whose EmissiveColor vector is longer than 1 use pass 0; all others
                        // use pass 1.
                        int k_hantei = 1;
                        if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                        {
                            k_hantei = 0;
                        }

                        //shader
                        meshPart.Effect.Begin();
                        // The XNA Effect and pass Begin calls are closed by the matching End calls
                        // in reverse order after the draw.
                        meshPart.Effect.CurrentTechnique.Passes[k_hantei].Begin();

                        // Binds this mesh's vertex and index buffers for the indexed draw below.
                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);

                        GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;

                        meshPart.Effect.Parameters["Projection"].SetValue(
                            eye.get_projection());
                        meshPart.Effect.Parameters["View"].SetValue(
                            eye.get_view());

                        meshPart.Effect.Parameters["alfa"].SetValue(1.0f*alfa);

                        //描く向き
                        Matrix world = Matrix.Identity;
                        Matrix world_inverse = Matrix.Identity;

                        // Row-vector order: scale first, then the optional stretch and shift, arm
                        // rotation X, Y, Z, craft rotation X, Y, Z, and translation last.
                        world *= Matrix.CreateScale(scale[i] * scl);
                       

                        if (now_mesh_num > 1)
                        {
                            // Stretches X up to 2× and shifts by arm_long*0.5*timer/100 toward the
                            // arm's side, e.g. 5.25 at timer 100, matching the lengthened hitbox.
                            world *= Matrix.CreateScale(new Vector3(1 + (arm_shot_timer / 100) * 1, 1, 1));
                            world *= Matrix.CreateTranslation(new Vector3(arm_long * 0.5f * (arm_shot_timer / 100) * go_muki, 0, 0));
                        }

                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                        //機体の向き
                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                        // The inverse is taken before translation, so it undoes scale and rotation
                        // only.
                        world_inverse = Matrix.Invert(world);
                        
                        world *= Matrix.CreateTranslation(pos[i]);

                        meshPart.Effect.Parameters["World"].SetValue(world);

                        set_effect_paramater_Lumber_i(meshPart, world_inverse);

                        // Parameters changed inside an active pass must be committed before
                        // drawing, or the draw would use the previous values.
                        meshPart.Effect.CommitChanges();


                        GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0, meshPart.NumVertices,
                                meshPart.StartIndex, meshPart.PrimitiveCount);

                        meshPart.Effect.CurrentTechnique.Passes[k_hantei].End();
                        meshPart.Effect.End();

                        // Advances the part count read by the stretch test.
                        now_mesh_num++;
                    }//--------------------------------------------------------------
                }
            }
        }

    }
}
