/*
 * Drives a mirrored pair of arm models that follow a parent position and rotation (jiki_pos,
 * jiki_roll) and act as a gun and a blade. Each move() call ages shared timers and eases every
 * active slot's roll, scale and offset between an idle pose and an engaged pose. While
 * selected_flg is set, it ramps selected_timer to 100 and then fires through the shot, ef, shot_ef
 * and light components. hit_check and hit_check_EX add the shot's damage to a segment test along
 * each blade, which spends the shared damage_sorce and spawns chip and light effects. Draw does
 * nothing; the models are drawn by draw_sub.
 */
using System.Xml.XPath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class ARENA_E5_SHOT03 : ARM_BASE
    {
        /// <summary>
        /// Slot count passed to the base. Slot 0 is mirrored with sign X = +1 and slot 1 with X =
        /// -1, from X = -i*2 + 1.
        /// </summary>
        const int JIKI_MAX = 2;
        const int MOD_MAX = 2;

        /// <summary>
        /// Shared effect hub: sound, light flashes, bursts and the jiki flag that gates hit checks.
        /// </summary>
        All_effect all_e;

        Chip_effect_01 chip;
        public ARENA_E5_SHOT03_shot shot;
        jiki_arm_17_shot_ef shot_ef;
        jiki_gun_17_ef ef;

        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];

        Vector3[] scale_def = new Vector3[JIKI_MAX];

        jiki_arm_01_pori_effect_01_enemy[] pori = new jiki_arm_01_pori_effect_01_enemy[JIKI_MAX];

        /// <summary>
        /// Per-slot blade vector in world rotation, rebuilt in move() while selected_timer &gt; 0.
        /// Muzzle, hit and trail positions are measured along it.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        /// <summary>
        /// Per-slot offset from pos to the blade base, also rebuilt in move().
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];

        float d_scl = 1.4f;
        /// <summary>
        /// Shared by both slots, 0..100. Each active, selected slot adds 10 per frame, so it ramps
        /// twice as fast when both are active.
        /// </summary>
        float selected_timer;

        /// <summary>
        /// Cycles 0..99. 100 is a multiple of 4, so the every-2nd and every-4th frame patterns stay
        /// even across the wrap.
        /// </summary>
        int gun_timer;

        /// <summary>
        /// Damage the next blade hit deals. It regrows by 1 per active slot per frame while below
        /// 6, so it tops out at 6.
        /// </summary>
        float damage_sorce;

        /// <summary>
        /// Creates the child effect components and registers them in game.Components so the game
        /// updates and draws them alongside this object.
        /// </summary>
        public ARENA_E5_SHOT03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/ARENA/05/ARENA5_arm_right";
            mod_name[1] = "MODEL/ARENA/05/ARENA5_arm_left";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;

                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;

                // Per-slot hit size handed to the base.
                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);
            }

            boost_roll_speed = 1f;

            // The two pori trails are separate instances, one for each arm, indexed by slot.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);

            shot = new ARENA_E5_SHOT03_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            shot_ef = new jiki_arm_17_shot_ef(game, E, AL, Random_Seed);
            game.Components.Add(shot_ef);

            ef = new jiki_gun_17_ef(game, E, AL, Random_Seed);
            game.Components.Add(ef);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        /// <summary>
        /// Child components are disposed before base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();
            shot.Dispose();
            shot_ef.Dispose();
            ef.Dispose();

            base.Dispose(disposing);
        }



        /// <summary>
        /// Runs once per frame. A slot only acts while flg is set; an inactive slot clears the
        /// shared action and select timers. The position block at the end runs for every slot,
        /// whether or not it is active.
        /// </summary>
        protected override void move()
        {
            gun_timer++;
            if (gun_timer >= 100) { gun_timer = 0; }


            for (int i = 0; i < MAX; i++)
            {
                // Mirror sign: +1 for slot 0 and -1 for slot 1. It flips offsets and angles so the
                // two arms are symmetric.
                float X = (-i * 2) + 1;
                timer[i]++;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }


                if (flg[i] == true)
                {
                    if (damage_sorce < 6f)
                    {
                        damage_sorce += 1f;
                    }

                    // Engaged pose. From selected_timer = 0 it takes 10 single-slot frames to
                    // reach 100, and the frame that goes past 100 is the first to fire.
                    if (selected_flg == true)
                    {
                        selected_timer += 10f;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;

                            // Sound every 4th gun_timer frame.
                            if (gun_timer % 4 == 0)
                            {
                                all_e.se.play_se_shot(2);
                            }

                            // Bullet, muzzle flash and ef every 2nd gun_timer frame.
                            if (gun_timer % 2 == 0)
                            {
                                // Random spread of up to ±2 along X and ±1 along Y. The rotation
                                // below turns it into the barrel's frame, at angle jiki_roll.Z +
                                // roll.Z - 90X.
                                Vector3 jitter = new Vector3(rnd.Next(-10, 11) * 0.2f, rnd.Next(-10, 11) * 0.1f, 0);
                                jitter = Vector3.Transform(jitter, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z - (90f * X))));
                                // Muzzle sits 1.1 blade lengths past the blade base.
                                Vector3 muzzle_pos = pos[i] + sord_col_vect[i] * 1.1f + sord_pos[i];
                                shot.set_obj(muzzle_pos + jitter, jiki_roll + roll[i] + new Vector3(0, 0, -90 * X), 1f);

                                // Flash scale falls between 1.5 and 4.5, and its decay is 5% of
                                // that per step.
                                float flash_scl = (0.5f + (float)rnd.NextDouble() * 1f) * 3;
                                all_e.light_01.set_obj(muzzle_pos,
                                      4f,
                                      new Vector3(0, 0, 0),
                                      jiki_roll + roll[i],
                                      Vector3.Zero,
                                      flash_scl,
                                      -flash_scl * 0.05f,
                                      new Vector4(1f, 0.4f, 0.15f, 0.2f));


                                Vector3 roll_jitter = new Vector3(0, 0, rnd.Next(-5, 6));
                                // ef is placed one unit along the rotated Y axis from the arm,
                                // with a random tilt of ±5 degrees.
                                Vector3 ef_pos = new Vector3(0, 1, 0);
                                ef_pos = Vector3.Transform(ef_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z - 90 * X)));
                                ef.set_obj(pos[i] + ef_pos, jiki_roll + roll[i] + new Vector3(0, 0, -90 * X) + roll_jitter, X);

                            }

                            if (gun_timer % 4 == 0)
                            {
                                Vector3 jitter = new Vector3(rnd.Next(-10, 11) * 0.2f, rnd.Next(-10, 11) * 0.1f, 0);
                                jitter = Vector3.Transform(jitter, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z - (90f * X))));

                                Vector3 ef_pos = pos[i] + sord_col_vect[i] * 0.8f + sord_pos[i] + jitter;
                                shot_ef.set_obj(ef_pos, jiki_roll + roll[i] + new Vector3(0, 0, -90 * X));
                            }

                        }

                        // While action_flg is set, the arm swings by 0.8 degrees a frame toward
                        // ±90 in the X direction, clamped to ±90.
                        if (action_flg == true)
                        {
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }


                            arm_set_roll[i].Z += 0.8f * X;
                            if (arm_set_roll[i].Z > 90)
                            {
                                arm_set_roll[i].Z = 90;
                            }
                            if (arm_set_roll[i].Z < -90)
                            {
                                arm_set_roll[i].Z = -90;
                            }
                        }
                        else
                        {
                            action_timer -= 2;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            // Otherwise Z is pulled back toward 60*X. It keeps 95% of the gap per
                            // frame, or 90% once |Z| is under 60. For example, Z = 90 with X = 1
                            // becomes (90-60)*0.95 + 60 = 88.5.
                            float ease = 0.95f;
                            float rest_roll = 60f;

                            float abs_z = arm_set_roll[i].Z;
                            if (abs_z < 0)
                            {
                                abs_z *= -1;
                            }
                            if (abs_z < rest_roll)
                            {
                                ease = 0.90f;
                            }


                            arm_set_roll[i] -= new Vector3(0, 0, rest_roll * X);
                            // Multiplying the whole vector also decays the X and Y components
                            // toward zero with the same factor.
                            arm_set_roll[i] *= ease;
                            arm_set_roll[i] += new Vector3(0, 0, rest_roll * X);

                        }

                        // Scale eases toward 2.8 times its default, keeping 70% of the gap each
                        // frame. With a default of 2, one frame takes it from 2 to (2-5.6)*0.7 +
                        // 5.6 = 3.08.
                        scale[i] -= scale_def[i]    * 2.8f;
                        scale[i] *= 0.70f;
                        scale[i] += scale_def[i]    * 2.8f;



                        // The arm sets boost_roll_speed, which it shares with the base: 0.6 while
                        // engaged and 1 otherwise.
                        boost_roll_speed = 0.6f;
                    }
                    else
                    {
                        boost_roll_speed = 1f;
                        selected_timer -= 50;
                        if (selected_timer < 0) { selected_timer = 0; }


                        action_timer -= 50;
                        if (action_timer < 0)
                        {
                            action_timer = 0;
                        }


                        arm_set_roll[i] -= new Vector3(-45f * X, 0, -30 * X);
                        arm_set_roll[i] *= 0.92f;
                        arm_set_roll[i] += new Vector3(-45f * X, 0, -30 * X);

                        scale[i] -= scale_def[i]    * 1.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i]    * 1.8f;
                    }

                    // Blade geometry is rebuilt only while the select ramp is above zero.
                    // Otherwise sord_col_vect and sord_pos keep their last values.
                    if (selected_timer > 0)
                    {


                        // The blade runs along local X with length scale.X * d_scl * 0.2, which is
                        // 0.56 for scale 2. The rotations use the same order, arm X, Y, Z and then
                        // parent X, Y, Z, as the world matrix in draw_ramber_EX, so the vector
                        // follows the drawn model.
                        sord_col_vect[i] = new Vector3((scale[i].X) * d_scl * X * 0.2f, 0f, 0f);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // The blade base is 1.4 * d_scl * scale.X out along the arm, or 3.92 for
                        // scale 2, rotated the same way.
                        Vector3 arm_v = new Vector3((scale[i].X) * d_scl * X * 1.4f, 0f, 0f);
                        Vector3 hand_pos = arm_v;
                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        hand_pos = Vector3.Transform(hand_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


                        sord_pos[i] = hand_pos;

                        Vector3 trail_pos = arm_v;
                        // The trail anchor drops by up to 0.05 in local Y as selected_timer
                        // approaches 100.
                        trail_pos += new Vector3(0f, -0.05f, 0f) * (selected_timer / 100f);
                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        trail_pos = Vector3.Transform(trail_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // The trail is anchored halfway along the blade and sized from the blade
                        // length.
                        pori[i].set_obj(
                            pos[i] + trail_pos + sord_col_vect[i] * 0.5f,
                            25f,
                            arm_set_roll[i],
                            jiki_roll,
                            new Vector3(0, -0.1f, 0),
                            sord_col_vect[i].Length() * 0.55f,
                            new Vector4(0.1f, 0.5f, 1.5f, 0.5f)
                            );
                    }



                }
                else
                {
                    action_timer = 0f;
                    selected_timer = 0;
                }

                // Arm offset: a base of 2X, plus up to 2.5X more as selected_timer rises to 100.
                arm_set_pos[i] = new Vector3(X * 2f, 0f, 0f);
                arm_set_pos[i] += new Vector3(X * 2.5f * (selected_timer / 100), 0, 0);

                float abs_roll = arm_set_roll[i].Z;
                if (abs_roll < 0)
                {
                    abs_roll *= -1;
                }
                // A larger swing lowers the arm and pulls it inward. At selected = action = 100
                // with |Z| = 90 and X = 1, the offset becomes (2 + 2.5 - 9, -3.6) = (-4.5, -3.6).
                arm_set_pos[i].Y -= abs_roll * 0.04f;
                arm_set_pos[i].X -= (X * abs_roll * 0.1f) * (0.5f + (0.5f * (action_timer / 100))) * (selected_timer / 100);

                Vector3 P = arm_set_pos[i];

                // Shrunk by 0.8, then rotated about Z by the parent angle and by the arm's own Z
                // before it is added to the parent position.
                P *= 0.8f;
                P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));


                pos[i] = jiki_pos + P;
                roll[i] = arm_set_roll[i];

            }

        }

        /// <summary>
        /// Returns the shared select ramp, 0..100.
        /// </summary>
        public float get_select_timer()
        {
            return selected_timer;
        }


        /// <summary>
        /// Scores nothing unless the arm is selected and the shared jiki flag is set.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float rtn = 0f;

            if (selected_flg == true && all_e.get_jiki_flg() == true)
            {
                rtn += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            return rtn;
        }
        /// <summary>
        /// Same gate as hit_check, with the extra values passed on to the shared blade test.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float rtn = 0f;

            if (selected_flg == true && all_e.get_jiki_flg() == true)
            {
                rtn += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            return rtn;
        }

        /// <summary>
        /// Total damage at P with hit size H: the bullets' damage plus each blade that P touches.
        /// Any total of zero or less comes back as 0.
        /// </summary>
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float rtn = 0f;

            {
                rtn += shot.hit_check_damage(P, H, D);

            }


            for (int i = 0; i < MAX; i++)
            {
                float X = (-i * 2) + 1;

                // Widens the blade by the target's radius H.X on the slot's side, rotated by
                // parent Z plus arm Z.
                Vector3 radius_v = new Vector3(H.X * X, 0f, 0f);
                radius_v = Vector3.Transform(radius_v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                Vector3 v0 = sord_col_vect[i] + radius_v;

                // Target position relative to the blade base.
                Vector3 v1 = P - (pos[i] + sord_pos[i]);


                // n is where P's perpendicular foot falls along the blade line v0, as a fraction
                // of v0: 0 is the blade base at pos + sord_pos and 1 is the far end. n2 does the
                // same along the width vector radius_v, so the range -1..0 covers one hit-radius on
                // the side opposite X. When H.X is 0, radius_v is zero and n2 is NaN, so only the n
                // test can pass.
                float n = ((v0.X * v1.X) + (v0.Y * v1.Y) + (v0.Z * v1.Z)) / ((v0.X * v0.X) + (v0.Y * v0.Y) + (v0.Z * v0.Z));
                float n2 = ((radius_v.X * v1.X) + (radius_v.Y * v1.Y) + (radius_v.Z * v1.Z)) / ((radius_v.X * radius_v.X) + (radius_v.Y * radius_v.Y) + (radius_v.Z * radius_v.Z));



                // The hit counts when P projects inside the blade's length or inside one radius
                // across its width.
                if ((n > 0f && n < 1f) || (n2 > -1f && n2 < 0f))
                {
                    //共有線と垂線の交点
                    Vector3 foot;
                    // Perpendicular foot on the widened blade line, relative to the blade base. It
                    // uses n even when only the n2 test passed.
                    foot.X = n * v0.X;
                    foot.Y = n * v0.Y;
                    foot.Z = n * v0.Z;

                    //共有線と垂線の交点まで出た距離を
                    if ((v1 - foot).LengthSquared() < (H.X * H.X) + (scale[i].Y * d_scl) * 0.25f)
                    {
                        eye.set_shake(0.4f, 0.9f);

                        // Each hit spends the built-up damage, which drops to 30% with a floor of
                        // 0.5. Starting from 6, repeated hits deal 6, then 1.8, then 0.54, then
                        // 0.5. move() regrows it by 1 a frame.
                        rtn += damage_sorce;
                        damage_sorce *= 0.3f;
                        if (damage_sorce < 0.5f)
                        {
                            damage_sorce = 0.5f;
                        }


                        float ht = H.W;
                        float hit_type = all_e.get_hit_type(0, ht);

                        // Full impact only when H.W is not 999 and the hit type is not 9: eight
                        // chips and a large flash. Otherwise there is one small flash.
                        if (H.W != 999f && hit_type != 9)
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                // First four chips: angles within 180 ± 60 degrees, 40 to 59
                                // frames, orange.
                                float q = 180 + (((float)rnd.NextDouble() - 0.5f) * 120);
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * n,
                                              1,
                                              40 + rnd.Next(0, 20),
                                              1.5f + (float)rnd.NextDouble(),
                                              -0.01f,
                                              new Vector3(0f,
                                                  0.2f + ((float)rnd.NextDouble() * 0.2f),
                                                  0f),
                                              new Vector4(0, 0, q, 0),
                                              new Vector4(1, 0.4f, 0, 1)
                                              );
                            }
                            for (int j = 0; j < 4; j++)
                            {
                                // Next four chips: angles within 180 ± 120 degrees, 20 to 39
                                // frames, yellow, and faster.
                                float q = 180 + (((float)rnd.NextDouble() - 0.5f) * 240);
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * n,
                                              1,
                                              20 + rnd.Next(0, 20),
                                              0.8f + (float)rnd.NextDouble(),
                                              -0,
                                              new Vector3(0f,
                                                  0.4f + ((float)rnd.NextDouble() * 0.4f),
                                                  0f),
                                              new Vector4(0, 0, q, 0),
                                              new Vector4(1, 0.8f, 0, 1)
                                              );
                            }



                            float loop = 1;
                            // Flash angle: ±22.5 degrees around 90X. Because loop is 1, the loop
                            // runs once.
                            float r = (((float)rnd.NextDouble() - 0.5f) * 45f);
                            r += 90 * X;

                            for (float j = 0; j < loop; j++)
                            {
                                float flash_scl = ((2f + (float)rnd.NextDouble() * 2f)) * 3.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * n,
                                      15f,
                                      new Vector3(0, 0.35f, 0),
                                      roll[i] + new Vector3(0, 0, r),
                                      Vector3.Zero,
                                      flash_scl,
                                      -flash_scl * 0.08f,
                                      new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }



                        }
                        else
                        {
                            float loop = 1;
                            // A random angle from 0 to 180. With loop at 1, j stays 0 and the
                            // angle is just rr.
                            float rr = (float)rnd.NextDouble() * 180;
                            for (float j = 0; j < loop; j++)
                            {
                                float flash_scl = ((1f + (float)rnd.NextDouble() * 1.5f)) * 1.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * n,
                                      10f,
                                      new Vector3(0, 0.35f, 0),
                                      new Vector3(0, 0, ((360f / loop) * j) + rr),
                                      Vector3.Zero,
                                      flash_scl,
                                      -flash_scl * 0.05f,
                                      new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }

                        }




                    }
                }
            }


            if (rtn > 0)
            {
                return rtn;
            }

            return 0f;
        }


        /// <summary>
        /// Spawns a burst at P chosen by ht: 0 gives a small burst, 1 a larger one, and 100 uses
        /// the second burst effect. Any other value spawns nothing.
        /// </summary>
        void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 col = new Vector4(0, 1f, 1, 1);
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
                all_e.bom_ef_2_enemy.set_obj_2(P,
                   1,    
                   90f,
                   new Vector2(1f, 1f),
                   0.1f,
                   0.1f,
                   0.8f,
                   -0.005f,
                   col);
            }

        }



        /// <summary>
        /// Left empty so the game's own draw pass renders nothing here; the model is drawn only
        /// through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX(1f, 1f);

            // Restores alpha blending, since a part in draw_ramber_EX may leave additive Blend.One
            // set.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }

        /// <summary>
        /// Draws every active slot's model part by part, using the same scale and rotation order
        /// that move() uses for the blade vectors.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int j = 0; j < MAX; j++)
            {
                if (flg[j] == true)
                {
                    //上のレイヤー
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        int meshNo = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            int pass_no = 1;
                            // Parts whose EmissiveColor vector is longer than 1 are drawn
                            // additively with pass 2. All other parts use alpha blending with pass
                            // 1.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                                pass_no = 2;
                            }
                            else
                            {
                                GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            }

                            part.Effect.Begin();

                            part.Effect.CurrentTechnique.Passes[pass_no].Begin();

                            GraphicsDevice.Vertices[0].SetSource
                               (mesh.VertexBuffer, part.StreamOffset, part.VertexStride);

                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f * alfa);

                            // inv_world is inverted before the translation is added, so it undoes
                            // only the scale and rotation.
                            Matrix world, inv_world;

                            world = Matrix.Identity;
                            inv_world = Matrix.Identity;

                            world *= Matrix.CreateScale(scale[j] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            inv_world = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[j]);

                            part.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(part, inv_world);

                            // Parameters set after the pass has begun reach the GPU only after
                            // CommitChanges.
                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives
                            (PrimitiveType.TriangleList, part.BaseVertex, 0,
                            part.NumVertices, part.StartIndex, part.PrimitiveCount);


                            // The pass and the effect end per part, in the reverse order of Begin.
                            part.Effect.CurrentTechnique.Passes[pass_no].End();
                            part.Effect.End();
                            meshNo++;
                        }
                    }

                }


            }


        }

    }
}
