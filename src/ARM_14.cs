/*
 * Drives one blade arm attached to the player. Each frame move() eases the arm's rotation, scale
 * and position toward poses picked by whether the arm is selected and by a four-state slash cycle
 * started from the key log. It then rebuilds the blade's collision vector and repositions the
 * trail effect. Enemy attacks call hit_check or hit_check_EX, which sweep that blade across the
 * angle it turned since the last move() and, on contact, return damage, decode hit-stop data from
 * the attacker, and spawn sparks, knockback and sounds through the shared All_effect. draw_sub
 * renders the model with the first two parts of each mesh on the arm and the rest on the player
 * body.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex {
    class ARM_14 : ARM_BASE {
        /// <summary>
        /// Sizes every per-arm array in this class at one slot, so only index 0 exists, where sig
        /// works out to 1.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Rotation change produced by the last move(); the hit sweep uses its Z to cover the arc
        /// the blade crossed between frames.
        /// </summary>
        Vector3[] arm_set_roll_d = new Vector3[JIKI_MAX];
        /// <summary>
        /// Baseline scale; the easing in move() pulls scale toward 3x or 0.5x this value.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        All_effect all_e;

        Chip_effect_01 chip;
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

        /// <summary>
        /// Runs 0..100 in steps of 5, so fading the arm in or out takes 20 frames.
        /// </summary>
        float selected_timer = 0;
        /// <summary>
        /// Blade vector from its base to its tip, already turned by arm and player rotation.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        /// <summary>
        /// Offset from the arm position to the blade base, 40 percent of the blade length along the
        /// same direction.
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Slash state: 0 resting or returning, 1 swinging, 2 swung past 180 degrees, 3 return
        /// requested.
        /// </summary>
        float slash_flg = 0;
        /// <summary>
        /// Latches while the button is held so one press advances slash_flg only once.
        /// </summary>
        bool slash_push = false;
        /// <summary>
        /// Blade length per unit of X scale.
        /// </summary>
        float d_scl = 4.4f;

        public ARM_14(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : //コンストラクタ
            base(game, E, JIKI_MAX, MOD_MAX, Random_Seed) {
            all_e = AL;


            //モデル名前セット
            mod_name[0] = "MODEL/jiki/body/jiki_arm_14";

            //初期化
            for (int i = 0; i < MAX; i++) {
                HP[i] = 100f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 1.0f;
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
            // Starting value only; move() sets 0.8 or 1 every frame the player is active.
            boost_roll_speed = 0.5f;
            //追加オブジェクトイニシャライズ
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Registering the child effects as components lets the game update and draw them;
            // Dispose releases them with this arm.
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);

            DrawOrder = 50;
            UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing) { //デストラクタ
            chip.Dispose();
            pori[0].Dispose();
            base.Dispose(disposing);
        }

        protected override void move() {//動く
            for (int i = 0; i < MAX; i++) {//動作
                // Side sign: +1 for index 0, mirroring X offsets and rotations.
                float sig = -i * 2 + 1;
                timer[i]++;
                // Cycles the timer through 0..99.
                if (timer[i] >= 100) {
                    timer[i] = 0;
                }
                if (all_e.get_jiki_flg()) {
                    if (selected_flg) {
                        //選択時
                        selected_timer += 5;
                        if (selected_timer > 100) {
                            selected_timer = 100;
                        }
                        // Edge detection: only the first frame of a press is acted on, and a press
                        // during state 1 or 3 is ignored.
                        if ((all_e.key.get_key_log(0) & 1) == 1) {
                            if (!slash_push) {
                                if (slash_flg == 0) { slash_flg = 1; }
                                if (slash_flg == 2) { slash_flg = 3; }
                                slash_push = true;
                            }
                        } else {
                            slash_push = false;
                        }
                        if (slash_flg == 1 || slash_flg == 2) {
                            action_timer -= 5;
                            if (action_timer < 0) { action_timer = 0; }
                            //攻撃-----------------------------------------------------
                            arm_set_roll[i].Z += sig * 20 * all_e.get_hit_stop();
                            if (arm_set_roll[i].Z > 270) { arm_set_roll[i].Z = 270; }
                            // After passing 180 degrees the state becomes 2, but the swing
                            // continues up to the 270 cap until a new press moves to state 3.
                            if (arm_set_roll[i].Z > 180) { slash_flg = 2; }
                        } else if (slash_flg == 3 || slash_flg == 0) {
                            // Action timer climbs back to 100 while returning or resting and falls
                            // to 0 during a swing, which drives the arm height below.
                            action_timer += 5;
                            if (action_timer > 100) { action_timer = 100; }
                            //戻り-----------------------------------------------------
                            arm_set_roll[i].Z -= sig * 20 * all_e.get_hit_stop();
                            if (arm_set_roll[i].Z < -90 && sig > 0) { arm_set_roll[i].Z = -90; }
                            // Dropping below 0 degrees ends the return and rearms the first press.
                            if (arm_set_roll[i].Z < 0) { slash_flg = 0; }
                        }
                        float add_s = 1;
                        // Eases scale 10 percent of the way toward 3x default per frame, e.g.
                        // scale 1, default 1: 1-3=-2, *0.9=-1.8, +3=1.2.
                        scale[i] -= scale_def[i] * 3 * add_s;
                        scale[i] *= 0.9f;
                        scale[i] += scale_def[i] * 3 * add_s;
                        // X rotation decays toward 0 while selected.
                        arm_set_roll[i].X *= 0.9f;
                        boost_roll_speed = 0.8f;
                    } else {
                        // Deselecting cancels any slash in progress and fades selected_timer down.
                        slash_flg = 0;
                        boost_roll_speed = 1f;
                        selected_timer -= 5;
                        if (selected_timer < 0) { selected_timer = 0; }
                        action_timer += 5;
                        if (action_timer > 100) { action_timer = 100; }
                        // Eases the rest pose toward (-90, 0, -90 * sig), 10 percent of the
                        // remaining gap per frame.
                        arm_set_roll[i] -= new Vector3(-90, 0, -90 * sig);
                        arm_set_roll[i] *= 0.9f;
                        arm_set_roll[i] += new Vector3(-90, 0, -90 * sig);
                        // X scale closes 20 percent of its gap to 3x default per frame, Y and Z
                        // only 5 percent.
                        scale[i].X -= scale_def[i].X * 3;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 3;
                        scale[i].Y -= scale_def[i].Y * 3;
                        scale[i].Y *= 0.95f;
                        scale[i].Y += scale_def[i].Y * 3;
                        scale[i].Z -= scale_def[i].Z * 3;
                        scale[i].Z *= 0.95f;
                        scale[i].Z += scale_def[i].Z * 3;
                    }
                    // Collision data and trail are refreshed only while the arm is at least partly
                    // selected; otherwise the previous vectors stay.
                    if (selected_timer > 0) {
                        //武器の当たり判定
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * sig, 0, 0);
                        // Rotates by the arm's roll in X, Y, Z order, then by the player's roll.
                        // roll here still holds last frame's value, since it is overwritten at the
                        // end of this loop.
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        // Same direction at 0.4 of the length gives the blade base; the hit test
                        // measures from pos + sord_pos.
                        Vector3 v = new Vector3(scale[i].X * d_scl * sig * 0.4f, 0, 0);
                        Vector3 sord_pos_t = v;
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_pos_t = Vector3.Transform(sord_pos_t, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        sord_pos[i] = sord_pos_t;
                        // Places the trail at the blade midpoint with a length of 0.55 of the
                        // blade.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f, 25, arm_set_roll[i], jiki_roll, new Vector3(0, -0.1f, 0), sord_col_vect[i].Length() * 0.55f, new Vector4(1, 0.1f, 0.5f, 0.5f));
                    }
                } else {
                    // With the player inactive, scale eases 5 percent per frame toward half its
                    // default.
                    scale[i] -= scale_def[i] * 0.5f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.5f;
                }
                // Height follows action_timer: 100 gives Y 2.5, 50 gives 0, 0 gives -2.5; then up
                // to 1 more is subtracted as selected_timer drops to 0.
                arm_set_pos[i] = new Vector3(-1.5f, 2.5f * (1 - 2 * (100 - action_timer) / 100), 0);
                arm_set_pos[i].Y -= (100 - selected_timer) / 100;
                Vector3 rt_t = arm_set_pos[i];
                // Offset turns with the player's Z roll and then the arm's own Z roll, so swinging
                // moves the arm around the body.
                rt_t = Vector3.Transform(rt_t, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                rt_t = Vector3.Transform(rt_t, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));
                Vector3 rt = new Vector3(0.5f, 0, 0);
                // Extra sideways shift of 0.5 that fades out as the arm becomes fully selected.
                rt *= (100 - selected_timer) / 100;
                rt = Vector3.Transform(rt, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + rt_t + rt;
                // Records this frame's rotation change before roll takes the new target;
                // hit_check_damage_sord depends on it.
                arm_set_roll_d[i] = arm_set_roll[i] - roll[i];
                roll[i] = arm_set_roll[i];
            }
        }

        /// <summary>
        /// Damage is checked only while the arm is selected and the player is active, then scaled
        /// by the Y component of the player's resistance.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D) { //敵からの攻撃受けるじぇ

            float ret = 0;
            if (selected_flg && all_e.get_jiki_flg()) {
                ret += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            ret *= all_e.get_resist().Y;
            return ret; //damege
        }

        /// <summary>
        /// Same as hit_check but forwards the extra knockback vector and mode to the blade test.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N) { //敵からの攻撃受けるじぇ

            float ret = 0;
            if (selected_flg && all_e.get_jiki_flg()) {
                ret += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            ret *= all_e.get_resist().Y;
            return ret; //damege
        }

        /// <summary>
        /// Sweeps the blade through seven angles, kk from -1.5 to 1.5 in 0.5 steps, times the last
        /// roll change, testing the attack point P with radius H.X against each. The first kk step
        /// that yields damage returns it.
        /// </summary>
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N) {
            float ret = 0;
            for (float kk = -1.5f; kk <= 1.5f; kk += 0.5f) {
                for (int i = 0; i < MAX; i++) {//動作
                    float sig = -i * 2 + 1;
                    // Attack radius laid along the blade direction, extending the tested segment
                    // past the tip by H.X.
                    Vector3 sord_col_vect2 = new Vector3(H.X * sig, 0, 0);
                    sord_col_vect2 = Vector3.Transform(sord_col_vect2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                    Vector3 sord_col_vect3 = sord_col_vect[i];
                    // Turns the blade back by a fraction of last frame's rotation change; kk 1
                    // matches the previous frame's angle, kk 0 the current one.
                    sord_col_vect3 = Vector3.Transform(sord_col_vect3, Matrix.CreateRotationZ(MathHelper.ToRadians(-arm_set_roll_d[i].Z * kk)));


                    Vector3 tt = sord_col_vect3 + sord_col_vect2;
                    Vector3 vect = tt;
                    Vector3 p = P - (pos[i] + sord_pos[i]);
                    // Projection parameter of P onto the extended blade: 0 at the base, 1 at the
                    // tip.
                    float hit = (vect.X * p.X + vect.Y * p.Y + vect.Z * p.Z) / (vect.X * vect.X + vect.Y * vect.Y + vect.Z * vect.Z);
                    // Same projection onto the radius extension alone; values in (-1, 0) lie
                    // within one radius behind the base.
                    float HS = (sord_col_vect2.X * p.X + sord_col_vect2.Y * p.Y + sord_col_vect2.Z * p.Z) / (sord_col_vect2.X * sord_col_vect2.X + sord_col_vect2.Y * sord_col_vect2.Y + sord_col_vect2.Z * sord_col_vect2.Z);
                    if ((hit > 0 && hit < 1) || (HS > -1 && HS < 0)) {
                        Vector3 Temp;
                        Temp.X = hit * vect.X;
                        Temp.Y = hit * vect.Y;
                        Temp.Z = hit * vect.Z;
                        //武器当たり検査
                        float dist_sq = (p - Temp).LengthSquared();
                        // Compares the squared distance from P to its projected point with H.X
                        // squared plus scale.Y * d_scl * 0.4, e.g. H.X 0.5, scale.Y 1: 0.25 + 1.76
                        // = 2.01.
                        if (dist_sq < (H.X * H.X + scale[i].Y * d_scl * (0.4f))) {
                            //衝撃値
                            eye.set_shake(0.3f, 0.8f);

                            ret += 40;
                            // The boost multiplier applies to all damage accumulated so far, not
                            // just this 40.
                            if (all_e.get_jiki_boost_roll_flg()) { ret *= 1.25f; }
                            //ヒット分岐
                            float hh = H.W;
                            float hit_type = all_e.get_hit_type(0, hh);
                            hh -= hit_type * 10000;
                            float hit_priority = all_e.get_hit_type(1, hh);
                            hh -= hit_priority * 100;
                            float hit_quantity = all_e.get_hit_type(2, hh);
                            hh -= hit_quantity * 100;
                            float stop = hh;
                            // Type 1 doubles the stop, types 5 through 8 cut it to a fifth.
                            if (hit_type == 1) {
                                stop *= 2;
                            } else if (hit_type >= 5 && hit_type < 9) {
                                stop *= 0.2f;
                            }

                            all_e.set_hit_stop(new Vector4(stop, hit_quantity, hit_priority, 0));
                            // Types 6, 7 and 8 then scale the damage by 0.2, 0 and 5.
                            if (hit_type == 6) {
                                ret *= 0.2f;
                            }
                            if (hit_type == 7) {
                                ret = 0;
                            }
                            if (hit_type == 8) {
                                ret *= 5;
                            }

                            // Mode 1 adds knockback and a burst; the push points from P toward the
                            // hit point on the blade, flattened to the XY plane.
                            if (EX_N == 1) {
                                Vector3 v = (pos[i] + sord_pos[i] + sord_col_vect[i] * hit) - P;
                                v.Z = 0;
                                // Below 0.5 length the direction is unreliable, so a straight
                                // downward push is used instead.
                                if (v.Length() < 0.5f) {
                                    v = new Vector3(0, -1, 0);
                                } else {
                                    v.Normalize();
                                }
                                all_e.add_hit_back(v * EX_V.X * 0.5f, EX_V.Y);
                                float r = ((float)rnd.NextDouble() - 0.5f) * 360;
                                // Runs twice (ii 1 and 2), each pass spawning a light streak and
                                // an explosion of size 20 then 30.
                                for (float ii = 1f; ii < 3f; ii += 1f) {
                                    r += ((float)rnd.NextDouble() - 0.5f) * 30;
                                    float tama_speed = (2 + (float)rnd.NextDouble() * 2) * 2;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, 20, new Vector3(0f, 0.35f, 0), roll[i] + new Vector3(0, 0, r), Vector3.Zero,
                                        tama_speed, -tama_speed * 0.08f, new Vector4(1, 0.2f, 0.2f, 0.6f));
                                    all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, (float)(10 * (ii + 1)), 1.5f * (ii + 1), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                                }
                                all_e.se.play_se_hit(4);
                            } else if (hit_type == 1) {
                                all_e.se.play_se_hit(3);
                            }




                            // Type 5 is excluded here, though it shared the shortened stop above;
                            // types 1, 6, 7 and 8 get the orange and blue chips plus a streak
                            // angled near 90 * sig degrees.
                            if (hit_type == 1 || (hit_type > 5 && hit_type < 9)) {
                                for (int ii = 0; ii < 4; ii++) {
                                    float rt = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                        new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, rt, 0), new Vector4(1, 0.4f, 0, 1));
                                }
                                for (int ii = 0; ii < 4; ii++) {
                                    float rt = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0f,
                                        new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, rt, 0), new Vector4(0.2f, 0.5f, 1, 1));
                                }
                                float num_max = 1;
                                float rr = ((float)rnd.NextDouble() - 0.5f) * 45;
                                rr += 90 * sig;
                                for (float ii = 0f; ii < num_max; ii += 1f) {
                                    float tama_speed = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, 15, new Vector3(0, 0.35f, 0), roll[i] + new Vector3(0, 0, rr), Vector3.Zero,
                                        tama_speed, -tama_speed * 0.08f, new Vector4(0.15f, 0.5f, 1f, 0.2f));
                                }
                            } else {
                                float num_max = 1;
                                float rr = (float)rnd.NextDouble() * 180;
                                for (float ii = 0f; ii < num_max; ii += 1f) {
                                    float tama_speed = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                    all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * hit, 10, new Vector3(0, 0.35f, 0), new Vector3(0, 0, (360 / num_max) * ii + rr), Vector3.Zero,
                                        tama_speed, -tama_speed * 0.05f, new Vector4(1f, 0.4f, 0.15f, 0.2f));
                                }
                            }
                        }
                    }
                }
                // Returns as soon as any sweep angle produced damage, so one call scores at most
                // one kk step.
                if (ret > 0) { return ret; }
            }

            if (ret > 0) { return ret; }
            return 0; //damege
        }

        /// <summary>
        /// Picks an explosion preset by ht: 0 small, 1 larger, 100 a ring-style effect; any other
        /// value spawns nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP) { //発生じゅん爆発せっと
            Vector4 C = new Vector4(0, 1f, 1f, 1);
            if (ht == 0) {
                all_e.bom_ef.set_obj(P, 2, 1, C);
            }
            if (ht == 1) {
                all_e.bom_ef.set_obj(P, 8, 4, C);
            }
            if (ht == 100) {
                all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, C);
            }
        }

        /// <summary>
        /// Left empty; rendering goes through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime) {

        }

        public override void draw_sub() {
            draw_ramber_EX(1f, 1f);
        }

        /// <summary>
        /// Draws each active arm part by part, with scl scaling the model and alfa passed to the
        /// shader.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa) { //じぇくするんず
            for (int i = 0; i < MAX; i++) {//描画3
                if (flg[i]) {
                    foreach (ModelMesh mesh in mod[i].Meshes) {//ﾒｯｼｭｽタート
                        int pp = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts) {//ﾊﾟーともﾑｯｼｭゥ！！
                            int cn = 1;
                            // Parts whose emissive color vector is longer than 1 use pass 0, all
                            // others pass 1.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1) { cn = 0; }
                            // Begin and End must pair around each draw, so every early exit from
                            // this block would need the matching End calls.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[cn].Begin();
                            float alfa_t = alfa;

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f * alfa_t);


                            Matrix world = Matrix.Identity;
                            Matrix world_inverse = Matrix.Identity;
                            // The first two parts of each mesh are the arm itself: their X scale
                            // runs from 50 percent when deselected to 100 percent at
                            // selected_timer 100.
                            if (pp < 2) {
                                Vector3 sc = scale[i] * scl;
                                sc.X *= 0.5f + 0.5f * selected_timer / 100;
                                world *= Matrix.CreateScale(sc);
                            } else {
                                world *= Matrix.CreateScale(scale[i] * scl);
                            }
                            // Only arm parts take the arm's own roll; every part then takes the
                            // player's roll.
                            if (pp < 2) {
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            }
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Inverse is taken before translation, so it holds only scale and
                            // rotation for the lighting parameters.
                            world_inverse = Matrix.Invert(world);

                            // Arm parts are placed at the arm position, the remaining parts at the
                            // player position.
                            if (pp < 2) {
                                world *= Matrix.CreateTranslation(pos[i]);
                            } else {
                                world *= Matrix.CreateTranslation(jiki_pos);
                            }

                            part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(part, world_inverse);

                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            part.Effect.CurrentTechnique.Passes[cn].End();
                            part.Effect.End();
                            // pp counts parts within the current mesh and restarts at 0 for the
                            // next mesh.
                            pp++;
                        }//ﾊﾟートをもけろおんしろ
                    }//ﾒｯｼｭをせっとじぇくた
                }//flg出し分けをじしょりせよ！
            }//描画3おわり
        }//じぇくするんずやっつけた
    }
}
