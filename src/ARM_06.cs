/*
 * Drives a pair of mirrored sword arms placed around jiki_pos. move() eases each arm's roll, scale
 * and position toward targets picked from get_jiki_flg, selected_flg and bit 0 of the key log, and
 * rebuilds a world-oriented blade vector per arm. hit_check and hit_check_EX pass a target to
 * hit_check_damage_sord, which tests it against both blades using the vectors left by the last
 * move() call. On a hit it decodes the target's packed hit type, sets hit stop, and spawns chips,
 * lights and sounds through all_e. draw_ramber_EX renders both models with the same rotation order
 * used for the blade vector, so the hit area follows the drawn blade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    /// <summary>
    /// Per-arm data lives in arrays indexed 0 for the right model and 1 for the left, while
    /// action_timer and selected_timer are single values shared by both arms.
    /// </summary>
    class ARM_06 : ARM_BASE
    {
        /// <summary>
        /// Number of arms; Dispose releases pori[0] and pori[1] by index, so it has to stay in step
        /// with this count.
        /// </summary>
        const int JIKI_MAX = 2;
        /// <summary>
        /// Number of models, one per mod_name entry.
        /// </summary>
        const int MOD_MAX = 2;

        All_effect all_e;
        Chip_effect_01 chip;
        /// <summary>
        /// Arm offset from jiki_pos before the final scaling and rotation in move; rebuilt on every
        /// call from action_timer.
        /// </summary>
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Per-arm roll in degrees; only Z is changed, and it is clamped to ±90 only in the
        /// attacking branch.
        /// </summary>
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Rest scale captured in the constructor (2 on each axis); every scale ease in move
        /// targets a multiple of it.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// One trail effect per arm, fed from move while selected_timer is above zero.
        /// </summary>
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

        /// <summary>
        /// Blade vector in world orientation, of length scale.X × d_scl and pointing outward by
        /// mirror; used by both the trail and the hit test.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];

        /// <summary>
        /// Range 0..100. move steps it by 2 inside the per-arm loop, so it moves 4 per call and
        /// crosses the full range in 25 calls.
        /// </summary>
        float selected_timer;
        /// <summary>
        /// Offset from pos[i] to the blade's reference point, halfway along the blade and lowered
        /// by a quarter of scale.Y; the hit test measures from pos[i] + sord_pos[i].
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];

        //剣の長さを変更可能に（伸ばす演出用）
        float d_scl = 2.15f;

        /// <summary>
        /// Registers model paths, resets per-arm state, and creates one chip effect plus one trail
        /// per arm. These are added to game.Components so they update and draw on their own, and
        /// Dispose releases them.
        /// </summary>
        public ARM_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            //リソース名の登録
            mod_name[0] = "MODEL/jiki/body/jiki_arm_06_right";
            mod_name[1] = "MODEL/jiki/body/jiki_arm_06_left";

            //ベクトルの初期化
            for (int i = 0; i < JIKI_MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                // scale_def copies this value and serves as the anchor for every later scale ease.
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];

                //timerの初期化
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;

                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;

                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            //バウンドする時の回転速度
            boost_roll_speed = 1;

            //チップエフェクト
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Registered as a component, so it runs without being driven from this class.
            game.Components.Add(chip);

            for (int i = 0; i < JIKI_MAX; i++)
            {
                pori[i] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
                game.Components.Add(pori[i]);
            }

            // In XNA, components with lower UpdateOrder update earlier and those with lower
            // DrawOrder draw earlier.
            DrawOrder = 50;
            UpdateOrder = 20;
        }
        //----------------

        protected override void Dispose(bool disposing)
        {
            // The child effects are released before the base component.
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();
            base.Dispose(disposing);
        }

        //----------秒間６０回の計算&判定ループ
        protected override void move()
        {
            //----枝（右左）
            float mirror;
            for (int i = 0; i < JIKI_MAX; i++)
            {
                // mirror is +1 for the right arm (i = 0) and -1 for the left (i = 1), and it flips
                // every X offset and roll sign below.
                mirror = -i * 2 + 1;

                // Per-arm counter that wraps from 99 back to 0.
                timer[i]++;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }

                // While get_jiki_flg is false, the arms only shrink toward 0.8 × scale_def
                // (keeping 95% of the gap per pass) and keep their last roll.
                if (all_e.get_jiki_flg())
                {
                    if (selected_flg)
                    {
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }
                        // While bit 0 of key log entry 0 is held, each arm's Z roll grows by 10 ×
                        // mirror. action_timer also falls by 5 per arm, i.e. 10 per call, so it
                        // drops from 100 to 0 in 10 calls.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            //攻撃力上昇中
                            action_timer -= 5;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            arm_set_roll[i].Z += 10 * mirror;
                            //180度折り返しを防止
                            if (arm_set_roll[i].Z > 90) { arm_set_roll[i].Z = 90; }
                            if (arm_set_roll[i].Z < -90) { arm_set_roll[i].Z = -90; }

                        }
                        else
                        {
                            //攻撃力低下中
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                            // Eases the roll toward Z = -25 × mirror by subtracting the target,
                            // scaling and adding it back, which keeps 90% of the gap. For example,
                            // Z = 65 on the right arm becomes -25 + 90 × 0.9 = 56.
                            arm_set_roll[i] -= new Vector3(0, 0, -25 * mirror);
                            arm_set_roll[i] *= 0.9f;
                            arm_set_roll[i] += new Vector3(0, 0, -25 * mirror);
                        }

                        // et_scl grows with the absolute boost roll speed. Speed -10 gives 1 + 10
                        // × 0.03 = 1.3, so the selected scale target 2.2 × scale_def becomes 2 ×
                        // 2.2 × 1.3 = 5.72 instead of 4.4.
                        float et_scl = 1;
                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            float tmp_spd = all_e.get_jiki_boost_roll_speed();
                            if (tmp_spd < 0)
                            {
                                tmp_spd *= -1;
                            }
                            et_scl += tmp_spd * 0.03f;
                        }

                        scale[i] -= scale_def[i] * 2.2f * et_scl;
                        // Same ease pattern: 30% of the gap to the target closes on each pass.
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 2.2f * et_scl;
                    }
                    else
                    {
                        // Lowering selected_timer lowers the alfa given to emissive parts in
                        // draw_ramber_EX, and at 0 it stops blade and trail updates.
                        selected_timer -= 2;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }
                        //攻撃力低下中
                        action_timer += 2;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }

                        // Rest pose when not selected: the roll eases toward -30 × mirror keeping
                        // 95% of the gap per pass, and the scale eases toward 0.8 × scale_def.
                        arm_set_roll[i] -= new Vector3(0, 0, -30 * mirror);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0, 0, -30 * mirror);

                        scale[i] -= scale_def[i] * 0.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 0.8f;
                    }

                    // Blade data is refreshed only while selected_timer > 0, so sord_col_vect and
                    // sord_pos keep their last values once it reaches 0.
                    if (selected_timer > 0)
                    {
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * mirror, 0, 0);
                        // Rotates by the arm roll (X, Y, Z) and then the jiki roll (X, Y, Z), the
                        // same order as the world matrix in draw_ramber_EX. With scale.X 4.4 and
                        // d_scl 2.15, the blade is 9.46 long.
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // tmp_pos is the blade midpoint along local X; tp lowers it by a quarter
                        // of scale.Y before the same six rotations.
                        Vector3 tmp_pos = new Vector3(scale[i].X * d_scl * mirror * 0.5f, 0, 0);
                        Vector3 tp = new Vector3(0, -scale[i].Y * 0.25f, 0) + tmp_pos;
                        tp = Vector3.Transform(tp, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        tp = Vector3.Transform(tp, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        tp = Vector3.Transform(tp, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        tp = Vector3.Transform(tp, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        tp = Vector3.Transform(tp, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        tp = Vector3.Transform(tp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        sord_pos[i] = tp;

                        // aps lowers the midpoint by up to 0.25 as selected_timer rises to 100.
                        // Adding half the blade vector below then places the trail at the blade's
                        // full length.
                        Vector3 aps = tmp_pos;
                        aps += new Vector3(0, -0.25f, 0) * selected_timer / 100;
                        aps = Vector3.Transform(aps, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        aps = Vector3.Transform(aps, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        aps = Vector3.Transform(aps, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        aps = Vector3.Transform(aps, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        aps = Vector3.Transform(aps, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        aps = Vector3.Transform(aps, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // The trail's size argument is 55% of the blade length.
                        pori[i].set_obj(pos[i] + aps + sord_col_vect[i] * 0.5f,
                            25, arm_set_roll[i], jiki_roll,
                            new Vector3(0, -0.1f, 0),
                            sord_col_vect[i].Length() * 0.55f,
                            new Vector4(1, 0.1f, 0.25f, 0.4f)
                            );

                    }
                }
                else
                {
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.8f;
                }

                // The arm's X offset grows from mirror × 1 at action_timer 0 to mirror × 1.2 at
                // 100.
                arm_set_pos[i] = new Vector3(mirror + mirror * action_timer / 100 * 0.2f,
                    0,
                    0);

                Vector3 pv = arm_set_pos[i];
                // Right arm at action_timer 100 and selected_timer 100: 1.2 - 0 - 0.1 - 0 = 1.1,
                // then × 0.8 = 0.88. At action_timer 0: 1 - 0.7 - 0.1 - 1.5 = -1.3, then × 0.8 =
                // -1.04, so an attacking arm crosses to the opposite side of jiki_pos.
                pv.X -= mirror * 0.7f * (100 - action_timer) / 100;
                pv.X -= mirror * 0.2f * (0.5f + (100 - selected_timer) / 200); //こいつを支点としてロールする。
                pv.X -= mirror * 1.5f * (100 - action_timer) / 100; //戻る時
                pv *= 0.8f;
                // Only Z rolls move the arm position: the jiki roll first, then the arm's own roll
                // about jiki_pos.
                pv = Vector3.Transform(pv, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pv = Vector3.Transform(pv, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));


                pos[i] = jiki_pos + pv;
                // roll[i] mirrors arm_set_roll[i] and is the value that drawing and the hit test
                // read.
                roll[i] = arm_set_roll[i];
            }
        }
        //----------------



        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Damage is only possible while selected_flg and get_jiki_flg are both true. The sum
            // over both blades is then scaled by the Y component of get_resist.
            float ret = 0;

            if (selected_flg && all_e.get_jiki_flg())
            {
                ret += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            ret *= all_e.get_resist().Y;
            return ret;
        }

        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Same as hit_check, but also forwards EX_V and EX_N; EX_N of 1 turns on knockback and
            // the heavy-hit effects.
            float ret = 0;

            if (selected_flg && all_e.get_jiki_flg())
            {
                ret += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            ret *= all_e.get_resist().Y;
            return ret;
        }



        //剣の判定？
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Tests target P (radius H.X, packed hit type in H.W) against each blade: 80 per hit,
            // × 1.5 while boost rolling, then the hit type multipliers. The multipliers scale ret
            // as accumulated so far, so a second arm's hit rescales the first; two boosted hits
            // give (120 + 80) × 1.5 = 300.
            float ret = 0;

            for (int i = 0; i < JIKI_MAX; i++)
            {
                float mirror = -i * 2 + 1;
                // col_v_2 is a stub of length H.X pointing outward by mirror and rotated only
                // about Z. Added to the blade, it lengthens the segment by the target radius, and
                // on its own it defines the root zone.
                Vector3 col_v_2 = new Vector3(H.X * mirror, 0, 0);
                col_v_2 = Vector3.Transform(col_v_2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                Vector3 col_ttt = sord_col_vect[i] + col_v_2;

                Vector3 col_v = col_ttt;


                Vector3 COL_P = P - (pos[i] + sord_pos[i]);
                // col_leng is the target offset projected onto the segment, as a fraction of its
                // length (dot product over squared length): 0 at pos[i] + sord_pos[i] and 1 at the
                // far end.
                float col_leng = (col_v.X * COL_P.X + col_v.Y * COL_P.Y + col_v.Z * COL_P.Z) / (col_v.X * col_v.X + col_v.Y * col_v.Y + col_v.Z * col_v.Z);
                float col_leng_2 = (col_v_2.X * COL_P.X + col_v_2.Y * COL_P.Y + col_v_2.Z * COL_P.Z) / (col_v_2.X * col_v_2.X + col_v_2.Y * col_v_2.Y + col_v_2.Z * col_v_2.Z);

                // A hit is possible when the projection falls inside the segment, or within one
                // stub length behind its start on the root side.
                if ((col_leng > 0 && col_leng < 1)//長さ用
                    || (col_leng_2 > -1 && col_leng_2 < 0)//根本用
                    )
                {
                    Vector3 bom_pos;
                    // bom_pos is the closest point on the segment's line; in the root case
                    // col_leng can be negative, which puts this point behind the start.
                    bom_pos.X = col_leng * col_v.X;
                    bom_pos.Y = col_leng * col_v.Y;
                    bom_pos.Z = col_leng * col_v.Z;
                    // Squared distance is compared with H.X² plus scale.Y × d_scl added as is. H.X
                    // 0.5 and scale.Y 4.4 give 0.25 + 9.46 = 9.71, a reach of about 3.12.
                    if ((COL_P - bom_pos).LengthSquared() < (H.X * H.X + scale[i].Y * d_scl * 1))
                    {
                        eye.set_shake(0.4f, 0.9f);
                        ret += 80;

                        //ダッシュ中はダメージ増加
                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            ret *= 1.5f;
                        }



                        // H.W is unpacked through get_hit_type. After each read its weight is
                        // removed (10000 per unit of X, 100 per unit of Y and of Z), and whatever
                        // remains becomes hit_stop.
                        float num = H.W;
                        Vector3 attack = new Vector3();
                        attack.X = all_e.get_hit_type(0, num);
                        num -= attack.X * 10000;
                        attack.Y = all_e.get_hit_type(1, num);
                        num -= attack.Y * 100;
                        attack.Z = all_e.get_hit_type(2, num);
                        num -= attack.Z * 100;
                        float hit_stop = num;
                        // Type 1 lengthens hit stop by 1.8, while types 5 to 8 double damage and
                        // cut hit stop to 40%. Type 6 then gives 80 × 2 × 0.2 = 32, type 8 gives
                        // 80 × 2 × 4 = 640, and type 7 zeroes damage after hit stop has already
                        // been sent.
                        if (attack.X == 1)
                        {
                            hit_stop = hit_stop * 1.8f;
                        }
                        else if (attack.X >= 5 && attack.X < 9)
                        {
                            ret *= 2;
                            hit_stop = hit_stop * 0.4f;
                        }
                        all_e.set_hit_stop(new Vector4(hit_stop, attack.Z, attack.Y, 0));

                        if (attack.X == 6)//0.2倍
                        {
                            ret *= 0.2f;
                        }
                        if (attack.X == 7)//完全ガード
                        {
                            ret = 0;
                        }
                        if (attack.X == 8)//４倍
                        {
                            ret *= 4;
                        }

                        //-------攻撃時の爆発系--------
                        if (EX_N == 1)
                        {
                            // The push direction runs from the target to the contact point,
                            // flattened to the XY plane. Below 0.5 it falls back to (0, -1, 0), so
                            // Normalize never receives a near-zero vector.
                            Vector3 EX_Vect = pos[i] + sord_pos[i] + sord_col_vect[i] * col_leng;
                            EX_Vect -= P;
                            EX_Vect.Z = 0;
                            if (EX_Vect.Length() < 0.5f)
                            {
                                EX_Vect = new Vector3(0, -1, 0);
                            }
                            else
                            {
                                EX_Vect.Normalize();
                            }
                            all_e.add_hit_back(EX_Vect * EX_V.X, EX_V.Y);

                            // One random base angle within ±180 degrees, nudged by up to ±15 per
                            // pass. ef_i takes 1 and 2, so two light and burst pairs spawn, with
                            // burst arguments 20 and 3, then 30 and 4.5.
                            float ef_rot = (float)(rnd.NextDouble() - 0.5f) * 360;
                            //エフェクト
                            for (float ef_i = 1; ef_i < 3; ef_i++)
                            {
                                ef_rot += (float)(rnd.NextDouble() - 0.5f) * 30;
                                float ef_s = (2 + (float)rnd.NextDouble() * 2) * 2;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i]
                                    + sord_col_vect[i] * col_leng,
                                    15,
                                    new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, ef_rot),
                                    Vector3.Zero,
                                    ef_s,
                                    -ef_s * 0.08f,
                                    new Vector4(1, 0.2f, 0.2f, 0.8f));


                                all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * col_leng,
                                    10 * (ef_i + 1),
                                    1.5f * (ef_i + 1),
                                    -0.4f,
                                    new Vector4(1, 0.2f, 0.2f, 0.8f)
                                    );
                            }

                            //大ダメージ
                            all_e.se.play_se_hit(4);
                        }
                        else if (attack.X == 1)
                        {
                            all_e.se.play_se_hit(3);
                        }



                        // Chips spawn for type 1 and types 6 to 8; type 5 doubles damage above but
                        // spawns none. The first four spread ±60 degrees around 180 with a third
                        // argument of 40 to 59, the next four ±120 with 20 to 39.
                        if (attack.X == 1 || (attack.X > 5 && attack.X < 9))
                        {
                            //チップ
                            for (int j = 0; j < 4; j++)
                            {
                                float chipP = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * col_leng,
                                    1,
                                    40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                    new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                    new Vector4(0, 0, chipP, 0),
                                    new Vector4(1, 0.4f, 0, 1)
                                    );
                            }
                            for (int j = 0; j < 4; j++)
                            {
                                float chipP = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * col_leng,
                                    1,
                                    20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), 0,
                                    new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                    new Vector4(0, 0, chipP, 0),
                                    new Vector4(1, 0.8f, 0, 1)
                                    );
                            }
                        }


                        // The same types get one large light turned 90 × mirror degrees with ±22.5
                        // jitter; other hits get a small light at a random 0 to 180 angle. With
                        // bomMax 1, each loop runs once and (360 / bomMax) × ef_i is 0.
                        if (attack.X == 1 || (attack.X > 5 && attack.X < 9))
                        {

                            float bomMax = 1;
                            float bomYaw = ((float)rnd.NextDouble() - 0.5f) * 45;
                            bomYaw += 90 * mirror;
                            for (float ef_i = 0; ef_i < bomMax; ef_i++)
                            {
                                float ef_s = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i]
                                    + sord_col_vect[i] * col_leng,
                                    15,
                                    new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, bomYaw),
                                    Vector3.Zero,
                                    ef_s,
                                    -ef_s * 0.08f,
                                    new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            float bomMax = 1;
                            float bomYaw = (float)rnd.NextDouble() * 180;
                            for (float ef_i = 0; ef_i < bomMax; ef_i++)
                            {
                                float ef_s = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i]
                                    + sord_col_vect[i] * col_leng,
                                    10,
                                    new Vector3(0, 0.35f, 0), new Vector3(0, 0, (360 / bomMax) * ef_i + bomYaw),
                                    Vector3.Zero,
                                    ef_s,
                                    -ef_s * 0.05f,
                                    new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        //-------------------------------------

                    }
                }
            }

            // Non-positive totals, including a fully guarded type 7 hit, return 0.
            if (ret > 0)
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }





        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            // Spawns a burst at P by kind: ht 0 small and ht 1 larger through bom_ef, ht 100
            // through bom_ef_2; any other value spawns nothing.
            Vector4 bom_c = new Vector4(0, 1, 1, 1);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P,
                    2,
                    1,
                    bom_c);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P,
                    8,
                    4,
                    bom_c);
            }


            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P,
                   1,
                   90,
                   new Vector2(1, 1),
                   0.1f,
                   0.1f,
                   0.8f,
                   -0.005f,
                   bom_c);
            }
        }

        /// <summary>
        /// Left empty so the component's own Draw renders nothing; the arm models are drawn in
        /// draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        //描画 with調整パラメータ
        public override void draw_sub()
        {
            draw_ramber_EX(1, 1);
            // draw_ramber_EX can leave DestinationBlend at One after an emissive part, so it is
            // set back to alpha blending here.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        protected void draw_ramber_EX(float scl, float alfa)
        {
            // Draws each arm whose flg is set. For each mesh part it picks blending, pass and
            // alfa, sets the matrices, and issues one indexed draw between Begin and End.
            for (int i = 0; i < JIKI_MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart mesh_part in mesh.MeshParts)
                        {

                            int pass_part = 1;
                            bool flg = false;
                            // Parts whose EmissiveColor is longer than 1 are drawn additively with
                            // pass 2, and their alfa follows selected_timer from 0 to 1. Other
                            // parts use alpha blending, pass 1 and the caller's alfa.
                            if (mesh_part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                                pass_part = 2;
                                flg = true;
                            }
                            else
                            {
                                this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            }




                            mesh_part.Effect.Begin();
                            mesh_part.Effect.CurrentTechnique.Passes[pass_part].Begin();
                            this.GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);

                            this.GraphicsDevice.VertexDeclaration = mesh_part.VertexDeclaration;

                            this.GraphicsDevice.Indices = mesh.IndexBuffer;
                            mesh_part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mesh_part.Effect.Parameters["View"].SetValue(eye.get_view());

                            if (flg)
                            {
                                mesh_part.Effect.Parameters["alfa"].SetValue((float)(selected_timer / 100));
                            }
                            else
                            {
                                mesh_part.Effect.Parameters["alfa"].SetValue(1 * alfa);
                            }

                            // Scale, then arm roll X, Y, Z, then jiki roll X, Y, Z: the same order
                            // move uses for the blade vector.
                            Matrix world = Matrix.Identity;
                            Matrix world_I = Matrix.Identity;
                            world *= Matrix.CreateScale(scale[i] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before translation is added, so it undoes only
                            // scale and rotation; it goes to set_effect_paramater_Lumber_i.
                            world_I = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[i]);


                            mesh_part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(mesh_part, world_I);

                            // Parameters set after the pass has begun take effect only once
                            // committed, so this must come before the draw call.
                            mesh_part.Effect.CommitChanges();
                            this.GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList, mesh_part.BaseVertex,
                                0, mesh_part.NumVertices, mesh_part.StartIndex,
                                mesh_part.PrimitiveCount);
                            mesh_part.Effect.CurrentTechnique.Passes[pass_part].End();
                            mesh_part.Effect.End();
                        }
                    }
                }
            }
        }

    }
}
