/*
 * Moves, collides and draws a mirrored pair of arm models attached to jiki_pos and jiki_roll. move
 * eases each arm's roll and scale toward targets chosen by selected_flg, the shared jiki flag and
 * bit 0 of the key log, and rebuilds the sord segment while selected_timer is positive. hit_check
 * and hit_check_EX test a target against those segments through hit_check_damage_sord, which
 * returns damage and spawns shake, hit stop and effects. The collision reads sord_pos and
 * sord_col_vect as the most recent move call left them. The chip and trail effects are child
 * components created, fed and disposed here.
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
    /// Per-arm arrays use index 0 for the right model and 1 for the left, matching mod_name; the
    /// base arrays pos, roll, scale, flg and mod share this indexing.
    /// </summary>
    class ARM_02:ARM_BASE
    {
        /// <summary>
        /// JIKI_MAX is the arm count passed to the base as MAX, and MOD_MAX the model count; both
        /// are 2, the same size as pori.
        /// </summary>
        private const int JIKI_MAX = 2, MOD_MAX = 2;

        /// <summary>
        /// Shared state read and written here: the jiki flag, the key log, hit stop, resistance,
        /// knock-back and the effect pools used on impact.
        /// </summary>
        private All_effect all_e;

        /// <summary>
        /// Pose targets per arm: move rebuilds arm_set_pos on every call from action_timer, eases
        /// arm_set_roll, then copies that roll into roll[i].
        /// </summary>
        private Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        private Vector3[] arm_set_roll = new Vector3[JIKI_MAX];

        /// <summary>
        /// Baseline scale captured in the constructor; every scale easing target in move is a
        /// multiple of it.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];


        private Chip_effect_01 chip;
        /// <summary>
        /// One trail effect per arm, fed on each move call while selected_timer is above zero.
        /// </summary>
        private jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[2];

        /// <summary>
        /// sord_col_vect runs from the segment base to its far end and is already rotated by arm
        /// and body roll; sord_pos is that base's offset from pos[i]. Both stay zero until a move
        /// call runs with selected_timer positive.
        /// </summary>
        private Vector3[] sord_col_vect = new Vector3[JIKI_MAX];

        private Vector3[] sord_pos = new Vector3[JIKI_MAX];

        /// <summary>
        /// Segment length per unit of scale.X; at the selected scale of 4 the segment is 11.2 long.
        /// </summary>
        private float d_scl = 2.8f;

        /// <summary>
        /// Ramps within 0..100 while selected and back down otherwise; a nonzero value keeps the
        /// segment and trail updated and shrinks the extra arm offset in move.
        /// </summary>
        private float selected_timer = 0;


        public ARM_02(Game game,
            EYE_STATE E,
            All_effect AL,
            int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_arm_02_right";
            mod_name[1] = "MODEL/jiki/body/jiki_arm_02_left";

            int i;
            for (i = 0; i < MAX; i++)
            {

                // Each arm starts with 100 HP, scale 2 (also recorded in scale_def), flg off and a
                // hit_size of (0.5, 0, 0, 1).
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2.0f;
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
            // Starting value only; move overwrites it with 0.6 while selected and 1.0 while not.
            boost_roll_speed = 0.5f;



            // Registering the effects as game components lets them update and draw on their own;
            // this class keeps the references to feed and dispose them.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);

            pori[1] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);



            // These orders place this component among the others in the game's update and draw
            // sequence.
            DrawOrder = 50;

            UpdateOrder = 20;
        }

        /// <summary>
        /// Disposes the three child effects created in the constructor before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            pori[0].Dispose();
            pori[1].Dispose();


            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs both arms through the same steps: advance timers, ease roll and scale, rebuild the
        /// segment when selected_timer is positive, then place the arm relative to jiki_pos.
        /// </summary>
        protected override void move()
        {
            int i, id;
            float xx;
            Vector3 aaa, bbb;
            for (i = 0; i < MAX; i++)
            {
                // Gives +1 for the right arm and -1 for the left, so one set of constants mirrors
                // for both sides.
                id = -i * 2 + 1;


                // Per-arm counter that wraps within 0..99.
                timer[i] += 1;
                if (timer[i] >= 100) timer[i] = 0;


                if (all_e.get_jiki_flg() == true)
                {
                    // selected_timer and action_timer are single fields updated inside the per-arm
                    // loop, so each move call steps them twice; selected_timer, for example, rises
                    // by 4 per call.
                    if (selected_flg == true)
                    {
                        all_e.set_def_add(0.25f);


                        selected_timer += 2.0f;
                        if (selected_timer > 100.0f) selected_timer = 100.0f;

                        // While bit 0 of key log entry 0 is set, Z roll moves 7.5 degrees times
                        // the hit-stop factor per step, rising for the right arm and falling for
                        // the left, clamped to ±90, and action_timer drops.
                        if ((all_e.key.get_key_log(0) & 0x01) == 0x01)
                        {
                            action_timer -= 5.0f;

                            if (action_timer < 0) action_timer = 0;

                            arm_set_roll[i].Z += id * 7.5f* all_e.get_hit_stop();

                            if (arm_set_roll[i].Z > 90) arm_set_roll[i].Z = 90;

                            if (arm_set_roll[i].Z < -90) arm_set_roll[i].Z = -90;
                        }
                        else
                        {
                            // When released, action_timer climbs toward 100 and Z roll steps back
                            // until it reaches -30 for the right arm or +30 for the left.
                            action_timer += 2.0f;
                            if (action_timer > 100.0f) action_timer = 100.0f;


                            arm_set_roll[i].Z -= id * 7.5f* all_e.get_hit_stop();

                            if (arm_set_roll[i].Z < -30 && id > 0) arm_set_roll[i].Z = -30;
                            if (arm_set_roll[i].Z > 30 && id < 0) arm_set_roll[i].Z = 30;

                        }




                        // Eases toward twice scale_def: s' = target + 0.9*(s - target). Starting
                        // from 2 with a target of 4, one call gives 2.2. xx only scales the
                        // target.
                        xx = 1.0f;
                        scale[i] -= scale_def[i] * 2.0f * xx;
                        scale[i] *= 0.9f;
                        scale[i] += scale_def[i] * 2.0f * xx;


                        // X roll decays toward 0 by 10% per call.
                        arm_set_roll[i].X *= 0.9f;


                        boost_roll_speed = 0.6f;

                    }
                    else
                    {
                        boost_roll_speed = 1.0f;

                        selected_timer -= 2.0f;
                        if (selected_timer < 0) selected_timer = 0;

                        action_timer -= 2;
                        if (action_timer < 0) action_timer = 0;


                        // When unselected, roll eases 5% per call toward (-90, 0, -90*id): Z goes
                        // to -90 for the right arm and +90 for the left, using the same subtract,
                        // scale and add pattern.
                        arm_set_roll[i] -= new Vector3(-90, 0, -90 * id);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(-90, 0, -90 * id);




                        // X shrinks quickly toward half of scale_def (1 with the default of 2) at
                        // a factor of 0.8, while Y and Z ease toward scale_def at 0.95.
                        scale[i].X -= scale_def[i].X * 0.5f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 0.5f;

                        scale[i].Y -= scale_def[i].Y * 1.0f;
                        scale[i].Y *= 0.95f;
                        scale[i].Y += scale_def[i].Y * 1.0f;

                        scale[i].Z -= scale_def[i].Z * 1.0f;
                        scale[i].Z *= 0.95f;
                        scale[i].Z += scale_def[i].Z * 1.0f;

                    }



                    // The segment is rebuilt only while selected_timer is positive, so once it
                    // reaches 0 the hit test keeps the last geometry. pos[i] and roll[i] still
                    // hold the previous call's values here, because they are set at the end of
                    // this iteration.
                    if (selected_timer > 0)
                    {
                        // The segment lies along local X with length scale.X*d_scl, mirrored by
                        // id. It is rotated by arm roll X, Y, Z and then body roll X, Y, Z, the
                        // same order the draw code applies, so it follows the drawn model.
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * id, 0, 0);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


                        // The segment base sits 20% of the segment length along X and drops by a
                        // quarter of scale.Y. It is rotated the same way and stored relative to
                        // pos[i].
                        aaa = new Vector3(scale[i].X * d_scl * id * 0.2f, 0, 0);



                        bbb = new Vector3(0, -scale[i].Y * 0.25f, 0) + aaa;


                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        bbb = Vector3.Transform(bbb, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


                        sord_pos[i] = bbb;

                        // Centers the trail at the midpoint of the segment and sizes it to 55% of
                        // the segment length.
                        pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f, 25, arm_set_roll[i], jiki_roll, new Vector3(0, -0.1f, 0), sord_col_vect[i].Length() * 0.55f,
                            new Vector4(0.2f, 0.5f, 1.0f, 0.5f));
                    }
                }
                else
                {
                    // Without the jiki flag, scale eases toward half of scale_def at 0.95, and the
                    // roll and both timers keep their values.
                    scale[i] -= scale_def[i] * 0.5f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.5f;
                }



                // The side offset grows with action_timer: id at 0, 1.35*id at 50 and 1.7*id at
                // 100. It is turned only by body Z and then arm Z, so X and Y rolls do not move
                // the arm position.
                arm_set_pos[i] = new Vector3(id + id * action_timer / 100 * 0.7f, 0, 0);
                aaa = arm_set_pos[i];
                aaa = Vector3.Transform(aaa, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                aaa = Vector3.Transform(aaa, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                // Extra offset (1.2*id, 1, 0), scaled by (100 - selected_timer)/100: full when
                // unselected, half at 50, gone at 100.
                bbb = new Vector3(1.2f * id, 1, 0);


                bbb *= (100 - selected_timer) / 100;

                bbb = Vector3.Transform(bbb, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));



                pos[i] = jiki_pos + aaa + bbb;

                // Drawing and hit tests read roll, not arm_set_roll.
                roll[i] = arm_set_roll[i];
            }
        }


        /// <summary>
        /// Returns damage only while selected and with the jiki flag on, then scales it by the Y
        /// component of the shared resistance.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0;





            if(selected_flg == true && all_e.get_jiki_flg() == true)
            {
                ret += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }


            ret *= all_e.get_resist().Y;


            return ret;
        }
        /// <summary>
        /// Works like hit_check but passes EX_V and EX_N on; an EX_N of 1 adds knock-back and the
        /// larger impact effects.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float ret = 0;





            if (selected_flg == true && all_e.get_jiki_flg() == true)
            {
                ret += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }


            ret *= all_e.get_resist().Y;


            return ret;
        }

        /// <summary>
        /// For each arm, extends the segment by the target radius H.X and tests whether P lies near
        /// the line from pos[i]+sord_pos[i]. Each arm that hits adds 35 and triggers shake, hit
        /// stop and effects, so two hits in one call add their damage together.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 Ex_V, int Ex_N)
        {
            float ret = 0;


            Vector3 aaa, bbb, vect , co;
            float a,d,v;
            int i,j,id;

            float htype;
            float hs0, hs1, hs2;

            float zz,xx,yy;

            for (i = 0; i < MAX; i++)
            {
                id = -i * 2 + 1;


                // Radius extension along the arm's local X, mirrored by id and turned only by body
                // Z plus arm Z.
                aaa = new Vector3(H.X * id, 0, 0);
                aaa = Vector3.Transform(aaa, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                bbb = sord_col_vect[i] + aaa;


                vect = bbb;
                co = P - (pos[i] + sord_pos[i]);

                // a is P's projection parameter on the extended segment, 0 at the base and 1 at
                // the far end; d is its projection on the extension alone.
                a = (vect.X * co.X + vect.Y * co.Y + vect.Z * co.Z) / (vect.X * vect.X + vect.Y * vect.Y + vect.Z * vect.Z);

                d = (aaa.X * co.X + aaa.Y * co.Y + aaa.Z * co.Z) / (aaa.X * aaa.X + aaa.Y * aaa.Y + aaa.Z * aaa.Z);

                // Passes when P projects inside the extended segment, or within one extension
                // length behind the base. When H.X is 0 the extension is zero and d is 0/0, which
                // is NaN, so only the a test can pass.
                if ((a > 0.0f && a < 1.0f) || (d > -1.0f && d < 0))
                {


                    // Closest point on the line, relative to the base; in the d case a can fall
                    // outside 0..1, which puts the point beyond the segment ends.
                    aaa.X = a*vect.X ;
                    aaa.Y = a * vect.Y;
                    aaa.Z = a * vect.Z ;

                    // Squared distance is compared with H.X squared plus the linear term
                    // scale.Y*d_scl*0.4. With H.X 0.5 and a selected scale.Y of 4 the limit is
                    // 0.25+4.48=4.73, a distance of about 2.17.
                    if ((co - aaa).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.4f)
                    {


                        eye.set_shake(0.3f, 0.8f);

                        // The boost multiplier below applies to the running total, including any
                        // damage the other arm already added in this call.
                        ret += 35;

                        if (all_e.get_jiki_boost_roll_flg() == true)
                        {
                            ret *= 1.5f;
                        }
                        // Splits H.W into fields: after each get_hit_type call, its result times a
                        // weight (10000, then 100, then 100) is subtracted, and the remainder
                        // becomes hs2.
                        v = H.W;



                        htype = all_e.get_hit_type(0, v);
                        v -= htype * 10000;

                        hs0 = all_e.get_hit_type(1, v);
                        v -= hs0 * 100;

                        hs1 = all_e.get_hit_type(2, v);
                        v -= hs1 * 100;

                        hs2 = v;


                        // hs2 is cut to 80% for type 1 and to 20% for types 5 to 8 before being
                        // sent as the first hit-stop component.
                        if (htype == 1)
                        {
                            hs2 *= 0.8f;
                        }
                        else if (htype >= 5 && htype < 9)
                        {
                            hs2 *= 0.2f;
                        }

                        all_e.set_hit_stop(new Vector4(hs2, hs1, hs0, 0));

                        // Type 6 keeps a fifth of the total, type 7 zeroes it and type 8
                        // quadruples it; like the boost, these act on the whole running total.
                        if (htype == 6)
                        {
                            ret *= 0.2f;
                        }

                        if (htype == 7)
                        {
                            ret = 0;
                        }

                        if (htype == 8)
                        {
                            ret *= 4;
                        }

                        // Pushes back along the direction from P to the hit point in the XY plane,
                        // falling back to straight down when that distance is under 0.5, with
                        // strength Ex_V.X*0.5 and Ex_V.Y as the second argument.
                        if (Ex_N == 1)
                        {
                            vect = (pos[i] + sord_pos[i] + sord_col_vect[i] * a) - P;
                            vect.Z = 0;

                            if (vect.Length() < 0.5f)
                            {
                                vect = new Vector3(0, -1, 0);
                            }
                            else
                            {
                                vect.Normalize();
                            }

                            all_e.add_hit_back(vect * Ex_V.X * 0.5f, Ex_V.Y);



                            // Two iterations (j of 1 and 2) spawn red bursts at random spins
                            // around one shared base angle; the bom_ef_3 sizes grow with j, giving
                            // 20 and 30, then 3 and 4.5.
                            float zz1 = ((float)rnd.NextDouble() - 0.5f) * 360.0f;
                            for (j = 1; j < 3; j++)
                            {

                                zz1 += ((float)rnd.NextDouble() - 0.5f) * 30.0f;
                                zz = (2.0f + (float)rnd.NextDouble() * 2.0f) * 2.0f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    20,
                                    new Vector3(0, 0.35f, 0),
                                    roll[i] + new Vector3(0, 0, zz1),
                                    Vector3.Zero,
                                    zz,
                                    -zz * 0.08f,
                                    new Vector4(1.0f, 0.2f, 0.2f, 0.6f));


                                all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    10 * (j + 1),
                                    1.5f * (j + 1),
                                    -0.4f,
                                    new Vector4(1.0f, 0.2f, 0.2f, 0.8f));
                            }

                            all_e.se.play_se_hit(4);
                        }
                        else if (htype == 1)
                        {
                            all_e.se.play_se_hit(3);
                        }




                        // Types 6, 7 and 8, plus type 1, get sparks: four orange chips within ±60
                        // degrees of 180, four blue within ±120, and one light streak at 90*id
                        // ±22.5 degrees. All other types, type 5 included, get the single small
                        // light below.
                        if (htype == 1 || (htype > 5 && htype < 9))
                        {
                            for (j = 0; j < 4; j++)
                            {
                                xx = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    1,
                                    40 + rnd.Next(0, 20),
                                    1.5f + (float)rnd.NextDouble() * 1.0f,
                                    -0.01f,
                                    new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                    new Vector4(0, 0, xx, 0),
                                    new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
                            }

                            for (j = 0; j < 4; j++)
                            {
                                xx = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    1,
                                    20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble() * 1.0f,
                                    -0.0f,
                                    new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                    new Vector4(0, 0, xx, 0),
                                    new Vector4(0.2f, 0.5f, 1.0f, 1.0f));
                            }




                            xx = 1;
                            yy = ((float)rnd.NextDouble() - 0.5f) * 45;
                            yy += 90 * id;
                            for (j = 0; j < xx; j++)
                            {
                                zz = (2.0f + (float)rnd.NextDouble() * 2.0f) * 3.2f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    15,
                                    new Vector3(0, 0.35f, 0),
                                    roll[i] + new Vector3(0, 0, yy),
                                    Vector3.Zero,
                                    zz,
                                    -zz * 0.08f,
                                    new Vector4(0.15f, 0.5f, 1.0f, 0.2f));
                            }
                        }
                        else
                        {



                            // xx is 1, so the loop spawns one light at a random angle from 0 to
                            // 180.
                            xx = 1;
                            yy = (float)rnd.NextDouble() * 180;
                            for (j = 0; j < xx; j++)
                            {
                                zz = (1.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * a,
                                    10,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, 360.0f / xx * j + yy),
                                    Vector3.Zero,
                                    zz,
                                    -zz * 0.05f,
                                    new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }
            // Any total that is not positive is returned as 0.
            if(ret > 0)
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }



        /// <summary>
        /// Spawns a cyan burst at P sized by ht: 0 gives a small bom_ef burst, 1 a larger one, 100
        /// the bom_ef_2 variant; any other value spawns nothing.
        /// </summary>
        private void set_bom(Vector3 P,int ht,Vector3 TP)
        {


            Vector4 c = new Vector4(0, 1.0f, 1.0f, 1.0f);

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P,2, 1, c);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P,8, 4, c);
            }

            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P,1,
                    90.0f,
                    new Vector2(1,1),
                    0.1f ,
                    0.1f ,
                    0.8f,
                    -0.005f,
                    c );
            }
        }



        /// <summary>
        /// Left empty; the arms are drawn through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Draws both arms at unit scale and full alpha.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1, 1);
        }

        /// <summary>
        /// Renders each arm whose flg entry is set, part by part, with scale multiplied by scl and
        /// the effect's alfa set to alfa; the two blocks differ only in the arm index.
        /// </summary>
        protected void draw_ramber_EX(float scl,float alfa)
        {


            int l;
            if (flg[0])
            {
                foreach (ModelMesh mesh in mod[0].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Uses pass 1 by default; parts whose EmissiveColor vector is longer than
                        // 1 use pass 0.
                        l = 1;
                        if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                        {
                            l = 0;
                        }
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[l].Begin();

                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;

                        part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        part.Effect.Parameters["View"].SetValue(eye.get_view());

                        part.Effect.Parameters["alfa"].SetValue(alfa);

                        // Builds the world transform in row-vector order: scale, arm roll X, Y, Z,
                        // body roll X, Y, Z, then translation. t2 is inverted before the
                        // translation is added, so it undoes only scale and rotation, and it goes
                        // to set_effect_paramater_Lumber_i.
                        Matrix t1 = Matrix.Identity;
                        Matrix t2 = Matrix.Identity;
                        

                        t1 *= Matrix.CreateScale(scale[0] * scl);

                        t1 *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[0].X));
                        t1 *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[0].Y));
                        t1 *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[0].Z));

                        t1 *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        t1 *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        t1 *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                        t2 = Matrix.Invert(t1);
                        t1 *= Matrix.CreateTranslation(pos[0]);
                        part.Effect.Parameters["World"].SetValue(t1);
                        set_effect_paramater_Lumber_i(part, t2);

                        // Parameters set after the pass began are committed here so the draw call
                        // uses them.
                        part.Effect.CommitChanges();

                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices,part.StartIndex, part.PrimitiveCount);

                        part.Effect.CurrentTechnique.Passes[l].End();
                        part.Effect.End();
                    }
                }
            }



            // The left arm goes through the same steps with index 1.
            if (flg[1])
            {
                foreach (ModelMesh mesh in mod[1].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        l = 1;
                        if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                        {
                            l = 0;
                        }
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[l].Begin();

                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;

                        part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        part.Effect.Parameters["View"].SetValue(eye.get_view());

                        part.Effect.Parameters["alfa"].SetValue(alfa);
                        Matrix t1 = Matrix.Identity;
                        Matrix t2 = Matrix.Identity;

                        t1 *= Matrix.CreateScale(scale[1] * scl);

                        t1 *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[1].X));
                        t1 *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[1].Y));
                        t1 *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[1].Z));

                        t1 *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        t1 *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        t1 *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                        t2 = Matrix.Invert(t1);
                        t1 *= Matrix.CreateTranslation(pos[1]);
                        part.Effect.Parameters["World"].SetValue(t1);
                        set_effect_paramater_Lumber_i(part, t2);

                        part.Effect.CommitChanges();

                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                        part.Effect.CurrentTechnique.Passes[l].End();
                        part.Effect.End();
                    }
                }
            }
        }


    }
}
