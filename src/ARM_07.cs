/*
 * Animates one blade arm (per-arm arrays are sized JIKI_MAX = 1) that follows jiki_pos and
 * jiki_roll, and turns contact with that blade into damage and effects. Each frame move() eases
 * the arm's scale, roll and position toward a selected or stowed pose, spawns trail bursts while
 * the key is held or released, and rebuilds the blade vector sord_col_vect and its root offset
 * sord_pos. hit_check and hit_check_EX test a point against that blade, sweeping it across the
 * angle it turned during the last move. A hit feeds damage, hit stop, knockback, sound and
 * particles through the shared All_effect object. draw_ramber_EX renders the model with the same
 * rotation order used for the blade vector, so collision lines up with the drawn mesh.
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
    /// Per-arm arrays are sized JIKI_MAX while every loop runs to the base field MAX, so the two
    /// must agree for indexing to stay in range.
    /// </summary>
    class ARM_07:ARM_BASE
    {
        //定数
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        /// <summary>
        /// Shared hub used throughout: supplies the jiki flag, key log, hit stop, resistances,
        /// sound and every particle emitter called here.
        /// </summary>
        All_effect all_e;
        /// <summary>
        /// Spark emitter owned by this arm; created and added to game components in the
        /// constructor, disposed in Dispose.
        /// </summary>
        Chip_effect_01 chip;


        //演出用
        float selected_timer;
        /// <summary>
        /// Unrotated base offset from jiki_pos; x grows from hidari_migi to 1.7*hidari_migi as
        /// action_timer goes from 0 to 100.
        /// </summary>
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];//初期位置
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];//演出用
        /// <summary>
        /// Change of arm_set_roll during the last move; hit_check_damage_sord fans the blade across
        /// this angle.
        /// </summary>
        Vector3[] arm_set_roll_d = new Vector3[JIKI_MAX];//演出用
        /// <summary>
        /// Resting scale captured in the constructor; every easing step in move aims at a multiple
        /// of it.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];//演出用
        jiki_arm_01_pori_effect_01[] pori=new jiki_arm_01_pori_effect_01[JIKI_MAX];//演出用
        /// <summary>
        /// Turns scale.X into blade length: the default scale 2 gives 2*2.4 = 4.8 units.
        /// </summary>
        float d_scl = 2.4f;

        //ロジック用
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];//扇の当たり判定用
        /// <summary>
        /// Blade root offset from pos, at 0.2 of the blade vector's length and rotated the same
        /// way.
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Sets the model path, resets per-arm state, then creates and registers the chip and pori
        /// effect components that Dispose later releases.
        /// </summary>
        public ARM_07(Game game, EYE_STATE E,All_effect AL ,int Random_Seed)
            : base(game,E,JIKI_MAX,MOD_MAX,Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_arm_07_right";

            for (int i = 0; i < MAX; i++)
            {

                //ロジック初期化
                HP[i] = 100;
                pos[i] = new Vector3(0f, 0f, 0f);
                roll[i] = new Vector3(0f, 0f, 0f);
                // Scale 2 is stored as scale_def, the base for every later easing target.
                scale[i] = Vector3.One * 2.0f;
                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0f;

                //演出初期化
                flg[i] = false;
                arm_set_pos[i] = new Vector3(0f, 0f, 0f);
                arm_set_roll[i] = new Vector3(0f, 0f, 0f);
                sord_col_vect[i] = new Vector3(0f, 0f, 0f);

                sord_pos[i] = new Vector3(0f, 0f, 0f);

                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);
            }
            boost_roll_speed = 0.5f;


            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);


            pori[0] = new jiki_arm_01_pori_effect_01(game, E,AL, Random_Seed);
            game.Components.Add(pori[0]);


            DrawOrder = 50;
            UpdateOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            // Both effect components are disposed before the base arm.
            chip.Dispose();
            pori[0].Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Per-frame animation and blade geometry; its stored vectors feed hit_check_damage_sord
        /// and draw_ramber_EX.
        /// </summary>
        protected override void move()
        {
            //演出の計算をここでする
            for (int i = 0; i < MAX; i++)
            {
                // +1 for index 0 and -1 for index 1; it mirrors offsets and swing direction per
                // side.
                float hidari_migi= -i*2+1;
                // timer cycles through 0..99.
                timer[i]++;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }
                // Blade logic runs only while the shared jiki flag is set; otherwise the arm just
                // eases toward half size.
                if (all_e.get_jiki_flg())
                {

                    float speed;

                    if (selected_flg)
                    {
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }



                        // Bit 0 of the current key log set: swing forward; otherwise swing back.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            action_timer -= 2;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            // Step is 12 degrees scaled by hit stop: 0.05*12 = 0.6 degrees when
                            // get_hit_stop returns 0, the full 12 when it returns 1.
                            arm_set_roll[i].Z += hidari_migi * 12 * (0.05f + 0.95f * all_e.get_hit_stop());
                            // Only the upper bound 240 is clamped on this path.
                            if (arm_set_roll[i].Z > 240)
                            {
                                arm_set_roll[i].Z = 240;
                            }

                            // Trail bursts at the blade tip while action_timer drains toward 0, at
                            // most 50 frames from a full 100.
                            if (action_timer > 0)
                            {
                                all_e.bom_ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 1, 3, new Vector4(1f, 0.2f, 0f, 1f));
                                all_e.atk_bom.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 8, 3.5f, -0.2f, 120, Vector4.One, 0);
                            }
                        }
                        else
                        {
                            // Releasing refills action_timer by 2 per frame, so the extension in
                            // arm_set_pos grows back over 50 frames.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            arm_set_roll[i].Z -= hidari_migi * 12 * (0.05f + 0.95f * all_e.get_hit_stop());
                            // The return swing stops at -60 for the +1 side and at +60 for the -1
                            // side.
                            if ((arm_set_roll[i].Z < -60)&&(hidari_migi>0))
                            {
                                arm_set_roll[i].Z = -60;
                            }
                            if ((arm_set_roll[i].Z > 60)&&(hidari_migi<0))
                            {
                                arm_set_roll[i].Z = 60;
                            }

                            // Trail bursts continue until action_timer is refilled to 100.
                            if (action_timer < 100)
                            {
                                all_e.bom_ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 1, 3, new Vector4(1f, 0.2f, 0f, 1f));
                                all_e.atk_bom.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], 5, 3, -0.2f, 50, Vector4.One, 0);
                            }
                        }




                        speed = 1f;

                        // Ease toward 3*scale_def: s = (s - t)*0.9 + t closes 10% of the gap each
                        // frame, so from 2 with target 6 it goes 2, 2.4, 2.76 and so on.
                        scale[i] -= scale_def[i] * 3f * speed;
                        scale[i] *= 0.9f;
                        scale[i] += scale_def[i] * 3f * speed;
                        // X roll decays toward 0 by the same factor.
                        arm_set_roll[i].X *= 0.9f;
                        // boost_roll_speed is 0.45 while selected and 1 otherwise.
                        boost_roll_speed = 0.45f;
                    }
                    else
                    {
                        boost_roll_speed = 1f;
                        // Deselecting drains both timers by 5 per frame, so a full 100 empties in
                        // 20 frames.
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

                        // Same easing pattern toward the stowed pose (-90, 0, -90*hidari_migi).
                        arm_set_roll[i] -= new Vector3(-90, 0, -90 * hidari_migi);
                        arm_set_roll[i] *= 0.9f;
                        arm_set_roll[i] += new Vector3(-90, 0, -90 * hidari_migi);

                        // Each axis eases separately: X toward 1.5x at factor 0.8, Y toward 1x and
                        // Z toward 2.5x at factor 0.95.
                        scale[i].X -= scale_def[i].X * 1.5f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 1.5f;

                        scale[i].Y -= scale_def[i].Y * 1.00f;
                        scale[i].Y *= 0.95f;
                        scale[i].Y += scale_def[i].Y * 1.00f;

                        scale[i].Z -= scale_def[i].Z * 2.5f;
                        scale[i].Z *= 0.95f;
                        scale[i].Z += scale_def[i].Z * 2.5f;
                    }

                    // Blade geometry updates only while selected_timer is above 0; once it reaches
                    // 0, sord_col_vect and sord_pos keep their last values.
                    if (selected_timer > 0)
                    {
                        // Blade along local X with length scale.X*d_scl, rotated by roll X,Y,Z
                        // then jiki_roll X,Y,Z, the same order as the world matrix in
                        // draw_ramber_EX; roll still holds the previous arm_set_roll because it is
                        // overwritten only at the loop's end.
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * hidari_migi, 0, 0);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // Root offset points the same way at 0.2 of the blade length.
                        Vector3 set_pos = new Vector3(scale[i].X * d_scl*hidari_migi*0.2f, 0, 0);
                        Vector3 set_pos_2 = set_pos;
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        set_pos_2 = Vector3.Transform(set_pos_2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        sord_pos[i] = set_pos_2;
                        // Trail effect sits at the blade's midpoint, sized from 0.55 of the blade
                        // length.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f, 25,
                            arm_set_roll[i], jiki_roll, new Vector3(0, -0.1f, 0), sord_col_vect[i].Length() * 0.55f, new Vector4(1f, 0.25f, 0.1f, 0.5f));
                    }





                }
                else
                {
                    // Jiki flag off: ease toward half the default scale.
                    scale[i] -= scale_def[i] * 0.5f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.5f;
                }

                // The arm extends with action_timer: x = hidari_migi*(1 + 0.7*action_timer/100),
                // so 1.7 at 100 and 1 at 0 for the +1 side.
                arm_set_pos[i] = new Vector3( hidari_migi + hidari_migi * action_timer / 100 * 0.7f, 0, 0);
                Vector3 sour_v = arm_set_pos[i];
                // Rotated about Z by jiki_roll.Z first, then by the arm's own Z roll.
                sour_v = Vector3.Transform(sour_v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                sour_v = Vector3.Transform(sour_v, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));


                // Rest offset fades with selection: full at selected_timer 0, half at 50, gone at
                // 100.
                Vector3 offset = new Vector3(-1f, -0.25f, 0f);
                offset *= ((100 - selected_timer) / 100);
                offset = Vector3.Transform(offset, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + sour_v + offset;
                // Must be taken before roll is overwritten; it is the only record of this frame's
                // swing angle.
                arm_set_roll_d[i] = arm_set_roll[i] - roll[i];
                roll[i] = arm_set_roll[i];

            }
        }

        /// <summary>
        /// Blade damage applies only while selected and with the jiki flag set; any hit is scaled
        /// by get_resist().Y.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0;

            if (selected_flg)
            {
                if (all_e.get_jiki_flg())
                {
                    ret += hit_check_damage_sord(P, H, D, new Vector3(0f, 0f, 0f), 0);
                }
            }


            ret *= all_e.get_resist().Y;

            return ret;
        }

        /// <summary>
        /// Same gate and scaling as hit_check, but passes EX_V and EX_N through; EX_N of 1 adds
        /// knockback and extra sparks.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float ret = 0;



            if (selected_flg)
            {
                if (all_e.get_jiki_flg())
                {
                    ret += hit_check_damage_sord(P, H, D,EX_V,EX_N);
                }
            }


            ret *= all_e.get_resist().Y;

            return ret;
        }
        /// <summary>
        /// 扇の当たり判定を担うルーチン
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {


            float ret = 0;
            // Seven angle samples, www = -1.5 to 1.5 in steps of 0.5, each turning the blade by
            // -arm_set_roll_d.Z*www degrees, so a fast swing still catches points lying between
            // frames.
            for (float www = -1.5f; www <= 1.5f; www += 0.5f)
            {

                for (int i = 0; i < MAX; i++)
                {
                    float lr = -i * 2 + 1;

                    //カプセルの大きさベクトル
                    Vector3 HC = new Vector3((float)(H.X*lr), 0f, (float)(0f));
                    // HC is the capsule radius vector: H.X along the arm's side, turned by the
                    // combined Z rolls.
                    HC = Vector3.Transform(HC, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z+roll[i].Z)));


                    //カプセルの裾野点と頂点
                    Vector3 Ka=sord_col_vect[i];
                    Ka=Vector3.Transform(Ka, Matrix.CreateRotationZ(MathHelper.ToRadians(-arm_set_roll_d[i].Z*www)));
                    // The tested segment runs from the blade root pos+sord_pos to K1, the swept
                    // tip pushed out by HC.
                    Vector3 K1 = Ka + HC;
                    //ここで使われるK1は単なる頂点
                    Vector3 Kb = K1;

                    //子機のからのベクトル計算
                    Vector3 JV = P - (pos[i] + sord_pos[i]);

                    //射影変換計算(K2)
                    float keisu = (Kb.X * JV.X + Kb.Y * JV.Y + Kb.Z * JV.Z)
                        / (Kb.X * Kb.X + Kb.Y * Kb.Y + Kb.Z * Kb.Z);

                    // keisu projects JV onto the segment and keisu2 onto HC; a point passes if it
                    // lies within the segment (0..1) or behind the root along HC by less than its
                    // length (-1..0).
                    float keisu2 = (HC.X * JV.X + HC.Y * JV.Y + HC.Z * JV.Z)
    / (HC.X * HC.X + HC.Y * HC.Y + HC.Z * HC.Z);

                    //線分の範囲以内に存在するか
                    if ((keisu > 0 && keisu < 1) || (keisu2 > -1 && keisu2 < 0))
                    {
                        //範囲以内にあったときの
                        //射影変換結果
                        Vector3 K2;
                        // Closest point on the segment's line; it uses keisu even when only the
                        // keisu2 test passed.
                        K2.X = keisu * Kb.X;
                        K2.Y = keisu * Kb.Y;
                        K2.Z = keisu * Kb.Z;


                        //ここで視線ベクトルが一番近い
                        //場所のベクトルの長さがXの長さ以内にあるか評価。
                        if ((JV - K2).LengthSquared() < (H.X * H.X) + (scale[i].Y*d_scl * 0.40f))
                        {


                            // Camera shake on every scoring sample.
                            eye.set_shake(0.3f, 0.8f);


                            // Base damage is 175, times 1.5 while boost roll is on; the multiply
                            // applies to all of ret so far, including earlier arms in the same
                            // sample.
                            ret += 175;
                            if (all_e.get_jiki_boost_roll_flg())
                            {
                                ret *= 1.5f;
                            }

                            // H.W is peeled in place: each value from get_hit_type is removed at
                            // its weight (10000, then 100, then 100), and the remainder becomes
                            // stop_power. The order must match those weights.
                            float hit_type = H.W;
                            float type_posintion = all_e.get_hit_type(0, hit_type);
                            hit_type -= type_posintion * 10000;
                            float stop_frames = all_e.get_hit_type(1, hit_type);
                            hit_type -= stop_frames * 100;
                            float stop_decay = all_e.get_hit_type(2, hit_type);

                            hit_type -= stop_decay * 100;
                            float stop_power = hit_type;



                            // Multipliers compound: type 8 gives 175*2*4 = 1400 (2100 with boost
                            // roll), type 6 gives 175*2*0.2 = 70, type 7 gives 0; types 5 to 8 cut
                            // stop_power to a tenth, type 1 raises it by a quarter.
                            if (type_posintion == 1)
                            {
                                stop_power = stop_power * 1.25f;
                            }
                            else if (type_posintion >= 5 && type_posintion < 9)
                            {
                                ret *= 2f;
                                stop_power = stop_power * 0.1f;
                            }
                            // Hit stop is set even when type 7 zeroes the damage.
                            all_e.set_hit_stop(new Vector4(stop_power, stop_decay, stop_frames, 0));

                            if (type_posintion == 6)
                            {//デス爆弾
                                ret *= 0.2f;
                            }
                            if (type_posintion == 7)
                            {//バリア破壊
                                ret = 0;
                            }
                            if (type_posintion == 8)
                            {//即死
                                ret *= 4f;
                            }


                            // Knockback runs from P toward the hit point in the XY plane; under
                            // 0.5 units it falls back to straight down (0,-1,0), EX_V.X scales the
                            // push (halved) and EX_V.Y is passed through.
                            if (EX_N == 1)
                            {

                                Vector3 EX_K2 = pos[i] + sord_pos[i] + sord_col_vect[i] * keisu;
                                EX_K2 -= P;
                                EX_K2.Z = 0;

                                if (EX_K2.Length() < 0.5f)
                                {
                                    EX_K2 = new Vector3(0f, -1f, 0f);
                                }
                                else
                                {
                                    EX_K2.Normalize();
                                }
                                all_e.add_hit_back(EX_K2 * EX_V.X * 0.5f, EX_V.Y);

                                // Two sparks (www2 = 1 and 2) around a random base angle, with
                                // bursts that grow with www2.
                                float EX_ANGLE = (((float)rnd.NextDouble() - 0.5f) * 360);
                                for (float www2 = 1; www2 < 3; www2++)
                                {
                                    EX_ANGLE += (((float)rnd.NextDouble() - 0.5f) * 30.0f);
                                    float EX_SPEED = (2f + (float)rnd.NextDouble() * 2f) * 2f;

                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu,
                                        20f, 
                                        new Vector3(0f, 0.35f, 0f), roll[i] + new Vector3(0, 0, EX_ANGLE),
                                       Vector3.Zero, EX_SPEED, -EX_SPEED * 0.08f, new Vector4(1f, 0.2f, 0.2f, 0.6f));
                                    all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu, 10 * (www2 + 1), 1.5f * (www2 + 1), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                                }

                                // Hit sound 4 for knockback hits, 3 for plain type 1 hits.
                                all_e.se.play_se_hit(4);
                            }
                            else if (type_posintion == 1)
                            {

                                all_e.se.play_se_hit(3);
                            }
                            // Type 1 or 6 to 8, with type 5 falling to the else branch: four
                            // orange and four blue chips, plus one light thrown sideways at 90*lr
                            // degrees ±22.5.
                            if ((type_posintion == 1) || (type_posintion>5 && type_posintion<9))
                            {
                                for (int ei = 0; ei < 4; ei++)
                                {
                                    float set_angle = 180 + (((float)rnd.NextDouble() - 0.5f) * 120);
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu, 1, 40 + rnd.Next(0, 20),
                                        1.5f + (float)rnd.NextDouble(), -0.01f,
                                        new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, set_angle, 0), new Vector4(1f, 0.4f, 0f, 1f));
                                }

                                for (int ei = 0; ei < 4; ei++)
                                {
                                    float set_angle = 180 + (((float)rnd.NextDouble() - 0.5f) * 240);
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu, 1, 20 + rnd.Next(0, 20),
                                        0.8f + (float)rnd.NextDouble(), -0.0f,
                                        new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, set_angle, 0), new Vector4(0.2f, 0.5f, 1f, 1f));
                                }

                                float EX_SU = 1f;
                                float EX_ANGLE = (((float)rnd.NextDouble() - 0.5f) * 45);
                                EX_ANGLE += (90 * lr);
                                for (float ex_i = 0; ex_i < EX_SU; ex_i++)
                                {
                                    float EX_SPEED = (2f + (float)rnd.NextDouble() * 2f) * 3.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu,
                                        15f, new Vector3(0f, 0.35f, 0f), roll[i] + new Vector3(0, 0, EX_ANGLE),
                                       Vector3.Zero, EX_SPEED, -EX_SPEED * 0.08f, new Vector4(0.15f, 0.5f, 1f, 0.2f));
                                }

                            }
                            else
                            {

                                // Other types get one light at a random angle in 0..180.
                                float EX_SU = 1f;
                                float EX_ANGLE = (((float)rnd.NextDouble()) * 180);
                                for (float ex_i = 0; ex_i < EX_SU; ex_i++)
                                {
                                    float EX_SPEED = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * keisu,
                                        10f, new Vector3(0f, 0.35f, 0f), new Vector3(0, 0, (360 / EX_SU * ex_i) + EX_ANGLE),
                                       Vector3.Zero, EX_SPEED, -EX_SPEED * 0.05f, new Vector4(1f, 0.4f, 0.15f, 0.2f));
                                }

                            }






                        }
                    }
                }
                // Stops at the first sample that scored, so one call counts at most one angle
                // sample.
                if (ret > 0) return ret;
            }




            // A call with no hit returns 0.
            if (ret > 0)
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// ボム系爆発
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            // ht picks the effect: 0 a small burst, 1 a larger one, 100 the bom_ef_2 variant; any
            // other value draws nothing.
            Vector4 C = new Vector4(0f, 1f, 1f, 1f);

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, C);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, C);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, C);
            }
        }




        //描画ルーチン
        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Draws the arm at full scale and opacity; Draw is empty, so rendering happens only
        /// through draw_sub.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1f,1f);
        }
        /// <summary>
        /// Renders each arm whose flg is set, mesh part by mesh part, using the XNA effect Begin
        /// and pass Begin/End pattern.
        /// </summary>
        protected  void draw_ramber_EX(float scl,float alfa)
        {
            for (int j = 0; j < MAX; j++)
            {
                if (flg[j])
                {
                    int num;

                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            num = 1;
                            // Pass 0 for parts whose EmissiveColor length exceeds 1, pass 1
                            // otherwise.
                            if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                num = 0;
                            }


                            meshPart.Effect.Begin();
                            meshPart.Effect.CurrentTechnique.Passes[num].Begin();





                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                meshPart.StreamOffset, meshPart.VertexStride);
                            GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;


                            meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            meshPart.Effect.Parameters["View"].SetValue(eye.get_view());





                            meshPart.Effect.Parameters["alfa"].SetValue(1f * alfa);




                            // World = scale * rotation (roll X,Y,Z then jiki_roll X,Y,Z) *
                            // translation(pos).
                            Matrix Sc = Matrix.Identity;
                            Matrix Ro = Matrix.Identity;
                            Matrix Ad = Matrix.Identity;
                            Matrix Ad_Inv = Matrix.Identity;

                            Sc *= Matrix.CreateScale(scale[j]*scl);
                            Ro *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            Ro *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            Ro *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));

                            Ro *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            Ro *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            Ro *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            Ad = Sc * Ro;
                            // The inverse is taken before translation, so
                            // set_effect_paramater_Lumber_i receives the inverse of scale and
                            // rotation only.
                            Ad_Inv = Matrix.Invert(Ad);
                            Ad *= Matrix.CreateTranslation(pos[j]);

                            meshPart.Effect.Parameters["World"].SetValue(Ad);

                            //ライムバー用の行列代入
                            set_effect_paramater_Lumber_i(meshPart, Ad_Inv);

                            // Pushes the parameters set after the pass began so the draw call uses
                            // them.
                            meshPart.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0, meshPart.NumVertices,
                                meshPart.StartIndex, meshPart.PrimitiveCount);




                            // Pass and effect End mirror the Begins in reverse order for each
                            // part.
                            meshPart.Effect.CurrentTechnique.Passes[num].End();
                            meshPart.Effect.End();

                        }
                    }
                }
            }
        }
    }
}
