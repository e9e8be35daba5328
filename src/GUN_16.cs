/*
 * Implements a selectable player attachment whose two spinning segments extend while the fire bit
 * is held and deal contact damage. Each frame, move() eases the timers, scale and roll that are
 * shared with base-class state. It also computes the segment vectors into sord_col_vect and
 * sord_pos, and feeds the two pori trail effects. hit_check() and draw_ramber_EX() read those same
 * fields afterwards. Neither function recomputes them, so both depend on move() having run for the
 * current frame. Child effect components are created and registered in the constructor and
 * disposed together with this object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace jalvaNex
{
    class GUN_16 : GUN_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;
        private const int A_MAX = 2;

        private All_effect all_e;
        private jiki_gun_04_shot shot01;
        /// <summary>
        /// Rest scale for each element, captured in the constructor, which the per-frame easing in
        /// move() pulls toward.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];
        /// <summary>
        /// One trail effect per segment; index 0 is the +X segment and index 1 the mirrored −X
        /// segment, matching sord_col_vect and sord_pos.
        /// </summary>
        private jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[2];
        /// <summary>
        /// Segment direction and length in world orientation, rebuilt by move() only while
        /// action_timer &lt; 100; hit tests use the last value written.
        /// </summary>
        private Vector3[] sord_col_vect = new Vector3[2];
        private Vector3[] sord_pos = new Vector3[2];
        /// <summary>
        /// Counts frames while the fire bit is held; it resets to 0 on release, so the shot sound
        /// repeats every 4th held frame.
        /// </summary>
        float shot_timer = 0;
        /// <summary>
        /// Spin angle in degrees added to the segments' Y rotation, kept in [0, 360) by subtracting
        /// 360 after each advance.
        /// </summary>
        float doril_timer = 0;

        /// <summary>
        /// Starts at 180 so the sin(open_timer) terms in move() and the draw scale start near zero.
        /// </summary>
        private float open_timer = 180;

        private Chip_effect_01 chip;

        public GUN_16(Game game, EYE_STATE E, All_effect AL,int Random_Seed): base(game, E, JIKI_MAX, MOD_MAX,Random_Seed)
        {


            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_16_2";

            // Every element starts inactive at the origin with scale 2, and scale_def records that
            // 2 as the easing target.
            for (int j = 0; j < MAX; j++)
            {
                HP[j] = 100;
                pos[j] = Vector3.Zero;
                roll[j] = Vector3.Zero;
                scale[j] = Vector3.One * 2.0f;
                scale_def[j] = scale[j];
                timer[j] = 0;
                dead_timer[j] = 0;
                flg[j] = false;
                hit_size[j] = new Vector4(0.5f,0,0,1.0f);
            }



            // Child components are added to game.Components so the game updates and draws them on
            // its own; Dispose releases them explicitly.
            shot01 = new jiki_gun_04_shot(game, E,AL,Random_Seed);
            game.Components.Add(shot01);

            chip = new Chip_effect_01(game, E,Random_Seed);
            game.Components.Add(chip);

            for (int j = 0; j < 2; j++)
            {
                pori[j] = new jiki_arm_01_pori_effect_01(game, E,AL, Random_Seed);
                game.Components.Add(pori[j]);
            }

            // Draws after lower DrawOrder components and updates after lower UpdateOrder ones.
            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            // Child components are disposed before the base so that none of them outlives this
            // object.
            shot01.Dispose();
            chip.Dispose();
            for (int j = 0; j < 2; j++)
            {
                pori[j].Dispose();
            }
            base.Dispose(disposing);

        }




        protected override void move()
        {
            for (int j = 0; j < MAX; j++)
            {
                // The timer advances even when the jiki flag is off; the position update at the
                // end of the loop also runs unconditionally.
                timer[j]++;

                if (all_e.get_jiki_flg() == true)
                {
                    if (selected_flg != false)
                    {

                        // Selection fades in at +10 per frame but fades out at −2 per frame in the
                        // else branch, so showing is five times faster than hiding.
                        select_timer += 10;
                        if (select_timer > 100)
                        {
                            select_timer = 100;
                        }

                        open_timer += 10;
                        if (open_timer > 180)
                        {
                            open_timer = 180;
                        }


                        // Bit 0 of key log 0 is read as the fire input: holding it drives
                        // action_timer down by 5 per frame (100 to 0 in 20 frames), and releasing
                        // it raises the timer by 2 per frame (back to 100 in 50 frames).
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            action_timer -= 5;

                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            // Speed and defence modifiers are set on every frame the timer is
                            // below 50 while firing.
                            if (action_timer < 50)
                            {
                                all_e.set_speed_add(0.3f);
                                all_e.set_def_add(0.7f);
                            }

                            // Holding fire pins open_timer at 180, where sin is about 0, so the
                            // extra spin and draw bulge driven by open_timer are off while firing.
                            open_timer = 180;
                            shot_timer++;
                            if (shot_timer % 4 == 0)
                            {
                                all_e.se.play_se_shot(2);

                                Vector3 Pos;

                                Pos = new Vector3(0, 2.5f, 0);

                                Pos = Vector3.Transform(Pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


                            }

                        }
                        else
                        {
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            shot_timer = 0;
                        }

                        if (action_timer < 100)
                        {
                            // Spin speed grows with the square of how far the timer has dropped.
                            // At action_timer 0 the base term is 1*1*14 = 14 degrees per frame,
                            // and open_timer 180 adds about 10*sin(180°) ≈ 0.
                            float kaiten_spd = (100 - action_timer) / 100;
                            kaiten_spd = kaiten_spd * kaiten_spd;
                            kaiten_spd = kaiten_spd * 14;

                            kaiten_spd += 10.0f * (float)Math.Sin(MathHelper.ToRadians(open_timer));

                            doril_timer += kaiten_spd;
                            if (doril_timer >= 360)
                            {
                                doril_timer -= 360;
                            }
                        }
                        // Subtracting the target, scaling by 0.8 and adding it back moves scale
                        // 20% of the way toward 1.5×scale_def. For example, a scale of 2 with a
                        // default of 2 becomes (2−3)*0.8+3 = 2.2.
                        scale[j] -= scale_def[j] * 1.5f;
                        scale[j] *= 0.8f;
                        scale[j] += scale_def[j] * 1.5f;
                        // The same 20% easing is applied to roll, here toward zero.
                        roll[j] -= new Vector3(0, 0, 0.0f);
                        roll[j] *= 0.8f;
                        roll[j] += new Vector3(0, 0, 0.0f);






                        if (action_timer < 100)
                        {

                            for (int i = 0; i < 2; i++)
                            {
                                // mi is +1 for i = 0 and −1 for i = 1, which mirrors the second
                                // segment in X.
                                float mi = -i * 2 + 1;

                                // The local vector (±4.5, 5, 0) is flipped by 180° about Z, spun
                                // by doril_timer about Y, then turned by jiki_roll in X, Y, Z
                                // order. Its length stays about sqrt(4.5²+5²) ≈ 6.73.
                                sord_col_vect[i] = new Vector3(4.5f * mi, 5.0f, 0);
                                sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(180.0f)));
                                sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(doril_timer)));
                                sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                                sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                                sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                Vector3 Pos;

                                // Segment base sits 6 units along local Y from pos, turned only by
                                // jiki_roll.Z.
                                Pos = new Vector3(0, 6.0f, 0);

                                Pos = Vector3.Transform(Pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                sord_pos[i] = Pos;



                                // Trail is placed at the segment midpoint. Its size and colour
                                // scale by (100 − action_timer)/100: at action_timer 0 the size is
                                // about 6.73*0.55 ≈ 3.70, and at 100 it is 0.
                                pori[i].set_obj(pos[j] + sord_pos[i] + sord_col_vect[i] * 0.5f, 20, new Vector3(0, 0, -90 + (float)Math.Cos(MathHelper.ToRadians(doril_timer)) * -30f) * mi, jiki_roll, new Vector3(0.5f * mi, 0.1f, 0), (sord_col_vect[i].Length() * 0.55f) * (100.0f - action_timer) / 100.0f, new Vector4(0.2f, 0.5f, 1.5f, 0.75f) * (100 - action_timer) / 100);
                            }

                        }
                    }
                    else
                    {

                        // While deselected, the segments retract, the selection fades out and
                        // open_timer runs down to 0. Reselecting later sweeps open_timer back up
                        // through 90°, where the sin terms peak.
                        action_timer += 2;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }

                        select_timer -= 2;
                        if (select_timer < 0)
                        {
                            select_timer = 0;
                        }


                        open_timer -= 10;
                        if (open_timer < 0)
                        {
                            open_timer = 0;
                        }


                        scale[j] -= scale_def[j] * 1.0f;
                        scale[j] *= 0.8f;
                        scale[j] += scale_def[j] * 1.0f;
                        // Roll eases 20% per frame toward X = −160 while deselected.
                        roll[j] -= new Vector3(-160, 0, 0.0f);
                        roll[j] *= 0.8f;
                        roll[j] += new Vector3(-160, 0, 0.0f);
                    }
                }


                Vector3 add;
                add = new Vector3(0, -1, 0);
                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // The offset is one unit along local −Y at select_timer 0 and none at select_timer
                // 100.
                add *= (100 - select_timer) / 100;

                pos[j] = jiki_pos + add;
            }
        }

        //当たり判定チェック
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Damage is tested only while selected, the jiki flag is on and the segments are out
            // (action_timer < 100). Otherwise the result is 0.
            float hit = 0;

            if (selected_flg == true)
            {
                if (all_e.get_jiki_flg() == true)
                {
                    if (action_timer < 100)
                    {
                        // EX_N is 0 here, so the knockback and effect burst tied to EX_N == 1 in
                        // hit_check_damage_sord is not taken on this path.
                        hit += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
                    }
                }
            }

            // The combined damage is scaled by the Y component of the resist vector.
            hit *= all_e.get_resist().Y;

            return hit;
        }




        /// <summary>
        /// Tests the point P, with radius H.X and packed attributes H.W, against both segments. It
        /// returns the summed damage and, on each hit, triggers hit stop, sound, camera shake and
        /// particles.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float HIT = 0;

            {
                for (int i = 0; i < 2; i++)
                {
                    float mi = -i * 2 + 1;

                    // Clamping the length to at least 1 keeps a to at most H.X.
                    float l1_leng = sord_col_vect[i].Length();
                    if (l1_leng <= 1.0f)
                    {
                        l1_leng = 1.0f;
                    }
                    float a = H.X / l1_leng;
                    // l1_begin runs along the segment with length H.X (when the segment is at
                    // least 1 long), and l1 is the segment lengthened by that amount.
                    Vector3 l1_begin = sord_col_vect[i] * a;
                    Vector3 l1 = sord_col_vect[i] + l1_begin;

                    Vector3 l2_begin = l1_begin;
                    Vector3 l2 = l1;
                    // Target offset measured from the segment's base, not from pos alone.
                    Vector3 l2_v = P - (pos[0] + sord_pos[i]);

                    // t1 and t2 are projection parameters of the offset onto the lengthened
                    // segment and onto the H.X-long piece. The test accepts points that project
                    // within the lengthened segment, or up to H.X behind the base. When H.X is 0,
                    // t2 divides 0 by 0, gives NaN, and fails both comparisons.
                    float t1 = (l2.X * l2_v.X + l2.Y * l2_v.Y + l2.Z * l2_v.Z) / (l2.X * l2.X + l2.Y * l2.Y + l2.Z * l2.Z);
                    float t2 = (l2_begin.X * l2_v.X + l2_begin.Y * l2_v.Y + l2_begin.Z * l2_v.Z) / (l2_begin.X * l2_begin.X + l2_begin.Y * l2_begin.Y + l2_begin.Z * l2_begin.Z);
                    if ((t1 > 0 && t1 < 1) || (t2 > -1 && t2 < 0))
                    {
                        Vector3 V;
                        // V is the point on the segment line at t1; the next test compares the
                        // perpendicular distance squared against H.X² + 6.
                        V.X = t1 * l2.X;
                        V.Y = t1 * l2.Y;
                        V.Z = t1 * l2.Z;

                        if ((l2_v - V).LengthSquared() < ((H.X * H.X) + 6.0f))
                        {
                            // Each segment hit adds 140. The 1.5 factor multiplies the running
                            // total, so with the boost flag set and both segments hitting, the
                            // total goes 140*1.5 = 210, then (210+140)*1.5 = 525.
                            HIT += 140.0f;
                            if (all_e.get_jiki_boost_roll_flg() != false)
                            {
                                HIT *= 1.5f;
                            }

                            // H.W is a packed value: type, size and time are taken out in that
                            // order by get_hit_type, each removed from the remainder before the
                            // next, and what is left becomes the hit-stop amount.
                            float hit_num = H.W;

                            float hit_p_type;
                            hit_p_type = all_e.get_hit_type(0, hit_num);
                            hit_num -= hit_p_type * 10000;
                            float hit_p_size;
                            hit_p_size = all_e.get_hit_type(1, hit_num);
                            hit_num -= hit_p_size * 100;
                            float hit_p_time;
                            hit_p_time = all_e.get_hit_type(2, hit_num);
                            hit_num -= hit_p_time * 100;
                            float hit_p_num = hit_num;

                            float stop_size = hit_p_num;

                            if (hit_p_type == 1)
                            {
                                stop_size *= 1;
                            }

                            // Types 5 to 8 cut the hit-stop amount to a fifth.
                            if (hit_p_type >= 5 && hit_p_type < 9) //実弾以外
                            {
                                stop_size *= 0.2f;
                            }

                            all_e.set_hit_stop(new Vector4(stop_size, hit_p_time, hit_p_size, 0));



                            if (hit_p_type == 6) //発射物
                            {
                                HIT *= 1;
                            }

                            // Type 7 sets the running total to 0, which also clears damage added
                            // by the other segment earlier in the loop.
                            if (hit_p_type == 7) //レーザー
                            {
                                HIT = 0;
                            }

                            if (hit_p_type == 8) //周波数
                            {
                                HIT *= 5;
                            }



                            if (EX_N == 1)
                            {

                                // Knockback points from P toward the contact point in the XY
                                // plane. Below 0.5 units the direction is unreliable, so a fixed
                                // −Y is used instead.
                                Vector3 add;
                                add = pos[0] + sord_pos[i] + sord_col_vect[i] * t1;
                                add = add - P;
                                add.Z = 0;

                                if (add.Length() < 0.5f)
                                {
                                    add = new Vector3(0, -1.0f, 0);
                                }
                                else
                                {
                                    add.Normalize();
                                }

                                all_e.add_hit_back(add * EX_V.X, EX_V.Y);




                                float rot_plus = (float)rnd.NextDouble() - 0.5f;
                                rot_plus *= 360;
                                // Runs for ii = 1 and 2, giving two flashes and two bursts, with
                                // the burst sizes growing with ii.
                                for (float ii = 1.0f; ii < 3.0f; ii++)
                                {
                                    rot_plus += (((float)rnd.NextDouble() - 0.5f) * 30);

                                    float size = 2.0f + (float)rnd.NextDouble() * 2.0f;
                                    size = size * 2;
                                    all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 15, new Vector3(0, 0.35f, 0), roll[0] + new Vector3(0, 0, rot_plus), Vector3.Zero, size, -size * 0.08f, new Vector4(1.0f, 0.2f, 0.2f, 0.8f));

                                    all_e.bom_ef_3.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 10.0f * (ii + 1), 1.5f * (ii + 1), -0.4f, new Vector4(1.0f, 0.2f, 0.2f, 0.8f));
                                }
                                all_e.se.play_se_hit(4);
                            }
                            else if (hit_p_type == 1)
                            {
                                all_e.se.play_se_hit(3);
                            }

                            // Types 1 and 6 to 8 get camera shake, two 4-particle chip bursts and
                            // a large flash turned 90° toward the segment's side. All other types
                            // get one small flash at a random angle from 0 to 180°.
                            if (hit_p_type == 1 || (hit_p_type > 5 && hit_p_type < 9)) //実弾または実態のレーザー
                            {
                                eye.set_shake(0.4f, 0.9f);


                                for (int ii = 0; ii < 4; ii++)
                                {
                                    // Orange chips spread ±60° around 180°; the yellow chips below
                                    // spread ±120° and rise faster.
                                    float chip_r = 180.0f + (((float)rnd.NextDouble() - 0.5f) * 120.0f);

                                    chip.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, chip_r, 0), new Vector4(1.0f, 0.4f, 0.0f, 1));
                                }

                                for (int ii = 0; ii < 4; ii++)
                                {
                                    float chip_r = 180.0f + (((float)rnd.NextDouble() - 0.5f) * 240.0f);

                                    chip.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0.00f, new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, chip_r, 0), new Vector4(1.0f, 0.8f, 0.0f, 1));
                                }



                                float MA = 1;

                                float rot_plus = ((float)rnd.NextDouble() - 0.5f) * 45;

                                rot_plus += 90 * mi;



                                for (float ii = 0; ii < MA; ii++)
                                {
                                    float size = (2.0f + (float)rnd.NextDouble() * 2.0f) * 3.2f;
                                    all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 15, new Vector3(0, 0.35f, 0), roll[0] + new Vector3(0, 0, rot_plus), Vector3.Zero, size, -size * 0.08f, new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                                }
                            }
                            else
                            {
                                float MA = 1;

                                float rot_plus = (float)rnd.NextDouble() * 180;

                                for (float ii = 0; ii < MA; ii++)
                                {
                                    float size = (1.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                    all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t1, 10, new Vector3(0, 0.35f, 0), new Vector3(0, 0, (360.0f / MA) * ii + rot_plus), Vector3.Zero, size, -size * 0.05f, new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                                }
                            }
                        }
                    }
                }
            }

            // HIT is never negative here, so this returns HIT when positive and 0 otherwise.
            if (HIT > 0)
            {
                return HIT;
            }

            return 0;
        }


        /// <summary>
        /// Empty override; drawing goes through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }
        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        protected void draw_ramber_EX()
        {

            for (int j = 0; j < MAX; j++)
            {
                // Only elements whose flg is set are drawn; the mesh-part index i restarts at 0
                // for each mesh.
                if (flg[j] != false)
                {
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        int i = 0;
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            int pass = 1;

                            // Parts 1 and 3 glow with an emissive colour that fades to zero as
                            // action_timer reaches 100; every part uses pass 1.
                            if (i == 1 || i == 3)
                            {
                                meshPart.Effect.Parameters["EmissiveColor"].SetValue(new Vector4(0.2f, 0.5f, 1.5f, 1) * (100 - action_timer) / 100);
                                pass = 1;
                            }

                            meshPart.Effect.Begin();
                            meshPart.Effect.CurrentTechnique.Passes[pass].Begin();
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                            GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            meshPart.Effect.Parameters["View"].SetValue(eye.get_view());
                            meshPart.Effect.Parameters["alfa"].SetValue(1.0f);


                            Matrix Param = Matrix.Identity;
                            Matrix Param2 = Matrix.Identity;

                            if (i < 2)
                            {
                                // Parts 0 and 1 are the moving segments. At action_timer 100 their
                                // scale is 0, so they vanish. At action_timer 0 and open_timer 180
                                // the factor is 100/80*(0*2.5+1) = 1.25, and at open_timer 90 it
                                // is 1.25*3.5 = 4.375.
                                Param *= Matrix.CreateScale(scale[j] * (100 - action_timer) / 80 * ((float)Math.Sin(MathHelper.ToRadians(open_timer)) * 2.5f + 1));
                            }
                            else
                            {
                                Param *= Matrix.CreateScale(scale[j]);
                            }


                            if (i < 2)
                            {
                                // Only parts 0 and 1 get the doril_timer spin on top of the
                                // element's own Y roll, matching the angle used for the hit
                                // vectors.
                                Param *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y + doril_timer));
                            }
                            else
                            {
                                Param *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            }

                            Param *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            Param *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));

                            Param *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            Param *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            Param *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before translation, so Param2 undoes only scale
                            // and rotation.
                            Param2 = Matrix.Invert(Param);



                            Param *= Matrix.CreateTranslation(pos[j]);



                            meshPart.Effect.Parameters["World"].SetValue(Param);

                            set_effect_paramater_Lumber_i(meshPart, Param2);



                            // Parameters changed after the pass has begun have to be committed
                            // before the draw call to take effect.
                            meshPart.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0, meshPart.NumVertices,
                                meshPart.StartIndex, meshPart.PrimitiveCount);
                            meshPart.Effect.CurrentTechnique.Passes[pass].End();
                            meshPart.Effect.End();

                            i++;
                        }

                    }
                }
            }
        }
    }
}
