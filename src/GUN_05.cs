/*
 * Runs a two-blade spinning weapon that follows jiki_pos. Each call to move eases its scale, roll
 * and position, and spins the blades while bit 1 of the key log is set. While action_timer is
 * below 100, move also stores each blade's root and direction in sord_pos and sord_col_vect.
 * hit_check reads those arrays from the last move call to test a target against both blades, add
 * up damage, and start hit stop, sparks, lights and sounds through the shared All_effect. draw_sub
 * renders the model and turns its first mesh parts by the same doril_timer angle that drives the
 * blades.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System;

namespace jalvaNex
{
    class GUN_05 : GUN_BASE
    {
        /// <summary>
        /// Passed to the base constructor as the instance count; scale_def is sized by it too.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        /// <summary>
        /// Number of blades; each one has its own pori effect, direction vector and root position.
        /// </summary>
        const int A_MAX = 2;

        All_effect all_e;
        jiki_gun_04_shot shot01;
        float shot_timer;
        Chip_effect_01 chip;
        /// <summary>
        /// Blade spin angle in degrees, kept in [0, 360). move advances it, and draw_ramber_EX adds
        /// it to the Y rotation of the spinning mesh parts.
        /// </summary>
        float doril_timer;

        /// <summary>
        /// The scale each instance started with, used as the fixed point that the easing in move
        /// pulls scale back toward.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[A_MAX];

        /// <summary>
        /// Per-blade direction vector, rotated by doril_timer and the jiki roll in move and read by
        /// the collision test as the blade axis.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[A_MAX];
        /// <summary>
        /// Per-blade root offset from pos[0]. The blade segment starts here.
        /// </summary>
        Vector3[] sord_pos = new Vector3[A_MAX];

        public GUN_05( Game game, EYE_STATE E, All_effect AL, int Random_Seed ) :base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            // One model path; the base class presumably loads it into mod[0], which draw_ramber_EX
            // renders.
            mod_name[0] = "MODEL/jiki/body/jiki_gun_05";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                // Double size; scale_def keeps this value so the easing in move has a stable
                // reference.
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            // The shot, chip and pori components are registered with the game so they update and
            // draw on their own. Dispose releases each one explicitly.
            shot01 = new jiki_gun_04_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot01);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            for (int i = 0; i < A_MAX; i++)
            {
                pori[i] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
                game.Components.Add(pori[i]);
            }

            DrawOrder = 50;
            UpdateOrder = 20;
        }


        /// <summary>
        /// アンロードです。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components created in the constructor are disposed before the base, so none of
            // them outlives this weapon.
            shot01.Dispose();
            chip.Dispose();
            for (int i = 0; i < A_MAX; i++)
            {
                pori[i].Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;
                if (all_e.get_jiki_flg() == true)
                {
                    if (selected_flg == true)
                    {
                        // These steps run only when the jiki flag is set and this weapon is
                        // selected.
                        all_e.set_def_add(0.1f);

                        // select_timer climbs 10 per call up to 100. The position step at the end
                        // of the loop uses it to pull the weapon from its rest offset onto
                        // jiki_pos.
                        select_timer += 10;
                        if (select_timer > 100)
                        {
                            select_timer = 100;
                        }
                        // Bit 1 of the first key-log entry is treated as the fire input. Holding
                        // it lowers action_timer by 5 per call, floored at 0, which starts and
                        // speeds up the spin.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            action_timer -= 5;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            shot_timer++;
                            // Every fourth call while the key is held plays a shot sound, because
                            // shot_timer counts up only while the key is down.
                            if (shot_timer % 4 == 0)
                            {
                                all_e.se.play_se_shot(2);

                                Vector3 v1 = new Vector3(0, 2.5f, 0);
                                v1 = Vector3.Transform(v1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                            }
                        }

                        else
                        {
                            // Releasing the key lets action_timer recover 2 per call back to 100
                            // and resets the sound cadence.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                            shot_timer = 0;
                        }

                        if (action_timer < 100)
                        {
                            // Spin speed grows with the square of how far action_timer is below
                            // 100. At action_timer 0 the factor is 1, so the angle advances 17
                            // degrees per call; at 100 nothing in this block runs.
                            float n = (100 - action_timer) / 100;
                            n *= n;
                            n *= 17;
                            doril_timer += n;
                            if (doril_timer >= 360)
                            {
                                doril_timer -= 360;
                            }
                        }

                        // The subtract, scale, add pattern moves scale 20% of the way toward 1.5
                        // times scale_def each call. Starting from 2 with a target of 3:
                        // (2-3)*0.8+3 = 2.2.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;
                        // The same easing with a zero target just shrinks roll by 20% per call
                        // toward no rotation.
                        roll[i] -= new Vector3(0, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);

                        // Blade vectors and pori effects are refreshed only while spinning. Once
                        // action_timer reaches 100 the arrays keep their last values, but
                        // hit_check then skips them.
                        if (action_timer < 100)
                        {
                            for (int n = 0; n < A_MAX; n++)
                            {
                                // s_n is +1 for blade 0 and -1 for blade 1, which mirrors the
                                // second blade.
                                float s_n = -n * 2 + 1;

                                // The blade vector (4.5·s_n, 5, 0) is turned 180° about Z to point
                                // downward, then spun about Y by doril_timer, then rotated by the
                                // jiki roll in X, Y, Z order.
                                sord_col_vect[n] = new Vector3(4.5f * s_n, 5, 0);
                                sord_col_vect[n] = Vector3.Transform(sord_col_vect[n], Matrix.CreateRotationZ(MathHelper.ToRadians(180)));
                                sord_col_vect[n] = Vector3.Transform(sord_col_vect[n], Matrix.CreateRotationY(MathHelper.ToRadians(doril_timer)));
                                sord_col_vect[n] = Vector3.Transform(sord_col_vect[n], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                                sord_col_vect[n] = Vector3.Transform(sord_col_vect[n], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                                sord_col_vect[n] = Vector3.Transform(sord_col_vect[n], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                // The blade root sits 6 units up, turned only by the jiki Z roll.
                                Vector3 v1 = new Vector3(0, 6, 0);
                                v1 = Vector3.Transform(v1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                sord_pos[n] = v1;
                                // The pori effect is placed halfway along the blade. Its size and
                                // colour are both multiplied by (100 - action_timer)/100, so the
                                // trail fades out as the spin winds down. Its Z tilt swings by
                                // ±30° with the cosine of the spin angle, mirrored per blade by
                                // s_n.
                                pori[n].set_obj(pos[i] + sord_pos[n] + sord_col_vect[n] * 0.5f, 20, new Vector3(0, 0, -90 + (float)Math.Cos(MathHelper.ToRadians(doril_timer)) * (-30)) * s_n, jiki_roll, new Vector3(0.5f * s_n, 0.1f, 0), sord_col_vect[n].Length() * 0.55f * (100 - action_timer) / 100, new Vector4(1.4f, 0.45f, 0.10f, 0.5f) * (100 - action_timer) / 100);
                            }
                        }

                    }
                    else
                    {
                        // When not selected, action_timer recovers and select_timer falls 2 per
                        // call toward 0. That slides the weapon back to its rest offset.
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

                        // Scale eases back toward scale_def, and roll eases 20% per call toward
                        // -160 on X.
                        scale[i] -= scale_def[i] * 1;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1;
                        roll[i] -= new Vector3(-160, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0, 0);
                    }
                }

                // The offset is one unit along the jiki's rotated -Y, scaled by how unselected the
                // weapon is. At select_timer 100 it sits exactly on jiki_pos.
                Vector3 v = new Vector3(0, -1, 0);
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v *= (100 - select_timer) / 100;
                pos[i] = jiki_pos + v;
            }
        }


        /// <summary>
        /// Damage is tested only while the weapon is selected, the jiki flag is set and the blades
        /// are spinning. Zero EX_V and EX_N mean the knockback branch below is not used from here.
        /// The sum is multiplied by the Y component of the resist vector.
        /// </summary>
        public override float hit_check( Vector3 P, Vector4 H, float D)
        {
            float s = 0;
            if ((selected_flg == true)
                && (all_e.get_jiki_flg() == true)
                && (action_timer < 100))
            {
                s += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            s *= all_e.get_resist().Y;
            return s;
        }

        /// <summary>
        /// Tests point P against each blade as a capsule-like segment and adds up damage. EX_N
        /// equal to 1 also applies knockback scaled by EX_V.X and EX_V.Y.
        /// </summary>
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float r = 0;
            for (int i = 0; i < A_MAX; i++)
            {
                float sp = -i * 2 + 1;

                // The blade length is floored at 1 so the division below stays bounded.
                float v1_len = sord_col_vect[i].Length();
                if (v1_len <= 1)
                {
                    v1_len = 1;
                }
                // v2 is the blade direction rescaled to length H.X, which is the target's size
                // when the blade is at least 1 long. v3 then extends the blade by that much.
                float length_rate = H.X / v1_len;
                Vector3 v2 = sord_col_vect[i] * length_rate;

                Vector3 v3 = sord_col_vect[i] + v2;

                Vector3 l = v3;
                Vector3 v = P - (pos[0] + sord_pos[i]);

                // t is the projection of P onto the extended blade, as a fraction of its length.
                // se is the projection onto the extension vector v2. The test accepts a t in (0,
                // 0.8) or an se in (-0.8, 0).
                float t = (l.X * v.X + l.Y * v.Y + l.Z * v.Z) / (l.X * l.X + l.Y * l.Y + l.Z * l.Z);
                float se = (v2.X * v.X + v2.Y * v.Y + v2.Z * v.Z) / (v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z);
                if ((t > 0 && t < (0.8f)) || (se > -0.8f && se < 0))
                {
                    Vector3 v4 = new Vector3();
                    v4.X = t * l.X;
                    v4.Y = t * l.Y;
                    v4.Z = t * l.Z;

                    // Removing the projected part leaves the perpendicular offset from the blade
                    // axis. A hit needs its squared length below H.X² + 2².
                    v = v - v4;
                    if (v.LengthSquared() < (H.X * H.X + 2.0f * 2.0f))
                    {
                        eye.set_shake(0.4f, 0.9f);

                        // r accumulates over both blades, and the boost multiplier applies to the
                        // running total. With boost and both blades hitting: 120·1.5 = 180, then
                        // (180+120)·1.5 = 450.
                        r += 120;
                        if (all_e.get_jiki_boost_roll_flg() == true)
                        {
                            r *= 1.5f;
                        }

                        // H.W packs several fields. The code takes hit_type, attr and piece from
                        // it through get_hit_type, subtracting hit_type×10000, attr×100 and
                        // piece×100 in turn. What remains becomes psa, the hit-stop strength.
                        float hit_n = H.W;

                        float hit_type = all_e.get_hit_type(0, hit_n);
                        hit_n -= hit_type * 10000;

                        float attr = all_e.get_hit_type(1, hit_n);
                        hit_n -= attr * 100;

                        float piece = all_e.get_hit_type(2, hit_n);
                        hit_n -= piece * 100;

                        float psa = (float)hit_n;

                        if (hit_type == 1)
                        {
                            psa *= 1;
                        }

                        else if (hit_type >= 5 && hit_type < 9)
                        {
                            psa *= 0.2f;
                        }

                        all_e.set_hit_stop(new Vector4(psa, piece, attr, 0));

                        if (hit_type == 6)
                        {
                            r *= 1.0f;
                        }

                        if (hit_type == 7)
                        {
                            // hit_type 7 sets the whole running total to zero, including damage
                            // from a blade checked earlier, while hit_type 8 multiplies it by
                            // five.
                            r = 0;
                        }

                        if (hit_type == 8)
                        {
                            r *= 5;
                        }


                        if (EX_N == 1)
                        {
                            // The knockback direction runs from P toward the contact point on the
                            // blade, flattened to the XY plane. Below 0.5 units it falls back to
                            // straight down, so Normalize never sees a near-zero vector.
                            Vector3 k1 = (pos[0] + sord_pos[i] + sord_col_vect[i] * t) - P;
                            k1.Z = 0;
                            if (k1.Length() < 0.5f)
                            {
                                k1 = new Vector3(0, -1, 0);
                            }
                            else
                            {
                                k1.Normalize();
                            }

                            all_e.add_hit_back(k1 * EX_V.X, EX_V.Y);

                            float r2 = (float)(rnd.NextDouble() - 0.5f) * 360;

                            // The loop runs for i2 = 1 and 2, spawning two lights and two
                            // explosion rings that grow with i2.
                            for (float i2 = 1; i2 < (1 + 2); i2++)
                            {
                                r2 += (float)(rnd.NextDouble() - 0.5f) * 30;
                                float ef1 = (2.0f + (float)rnd.NextDouble() * 2) * 2;

                                all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 15, new Vector3(0, 0.35f, 0), roll[0] + new Vector3(0, 0, r2), Vector3.Zero, ef1, -ef1 * 0.08f, new Vector4(1, 0.20f, 0.20f, 0.8f));
                                all_e.bom_ef_3.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 10 * (i2 + 1), 1.5f * (i2 + 1), -0.4f, new Vector4(1, 0.20f, 0.20f, 0.8f));
                            }

                            all_e.se.play_se_hit(4);
                        }

                        else if (hit_type == 1)
                        {
                            all_e.se.play_se_hit(3);
                        }


                        // Target types 1, 6, 7 and 8 throw eight chips (four orange in a ±60° fan
                        // and four yellow in a ±120° fan) and one light angled 90° toward the
                        // blade's side.
                        if (hit_type == 1 || (hit_type > 5 && hit_type < 9))
                        {
                            for (int n = 0; n < 1 * 4; n++)
                            {
                                float r1 = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;

                                chip.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, r1, 0), new Vector4(1, 0.4f, 0, 1));
                            }

                            for (int n = 0; n < 1 * 4; n++)
                            {
                                float r1 = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                chip.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0.0f, new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, r1, 0), new Vector4(1, 0.8f, 0, 1));
                            }

                            float r2 = ((float)rnd.NextDouble() - 0.5f) * 45;
                            r2 += 90 * sp;

                            // The bound evaluates to 1, so exactly one light is spawned.
                            for (float i2 = 0; i2 < (1 + 1 - 1); i2++)
                            {
                                float ef1 = (2.0f + (float)rnd.NextDouble() * 2) * 1.6f * 2;

                                all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 15, new Vector3(0, 0.35f, 0), roll[0] + new Vector3(0, 0, r2), Vector3.Zero, ef1, -ef1 * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }

                        else
                        {
                            // Other target types get a single dim light at a random angle in [0,
                            // 180).
                            float ef1 = (float)rnd.NextDouble() * 180;

                            for (float i2 = 0; i2 < (1 + 1 - 1); i2++)
                            {

                                float ef2 = (1.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;

                                all_e.light_01.set_obj(pos[0] + sord_pos[i] + sord_col_vect[i] * t, 10, new Vector3(0, 0.35f, 0), new Vector3(0, 0, 0 + (360) / (1 + 0) * i2 + ef1), Vector3.Zero, ef2, -ef2 * 0.05f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }

                    }
                }
            }
            if (r > 0)
            {
                return r;
            }
            return 0;
        }

        /// <summary>
        /// Left empty; rendering is done through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Draws each active instance part by part. Parts are drawn with pass 1 unless their
        /// current emissive colour is brighter than length 1, in which case pass 0 is used.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int n = 0; n < MAX; n++)
            {
                if (flg[n] == true)
                {
                    foreach (ModelMesh mesh in mod[n].Meshes)
                    {
                        int parts_num = 0;
                        foreach (ModelMeshPart pase in mesh.MeshParts)
                        {
                            int pase_n = 1;

                            if (pase.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                pase_n = 0;
                            }

                            // The first part of each mesh always glows orange in proportion to the
                            // spin, and is forced to pass 1.
                            if (parts_num == 0)
                            {
                                pase.Effect.Parameters["EmissiveColor"].SetValue(new Vector4(1.4f, 0.45f, 0.15f, 1) * (100 - action_timer) / 100);
                                pase_n = 1;
                            }

                            pase.Effect.Begin();
                            pase.Effect.CurrentTechnique.Passes[pase_n].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, pase.StreamOffset, pase.VertexStride);
                            GraphicsDevice.VertexDeclaration = pase.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            pase.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            pase.Effect.Parameters["View"].SetValue(eye.get_view());
                            pase.Effect.Parameters["alfa"].SetValue(1.0f);

                            Matrix w = Matrix.Identity;
                            Matrix i = Matrix.Identity;

                            w *= Matrix.CreateScale(scale[n]);
                            // parts_num restarts at 0 for every mesh, so the first two parts of
                            // each mesh spin with doril_timer and the rest keep only roll.Y.
                            if (parts_num < 2)
                            {
                                w *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[n].Y + doril_timer));
                            }
                            else
                            {
                                w *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[n].Y));
                            }
                            w *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[n].X));
                            w *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[n].Z));
                            w *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            w *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            w *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before translation, so it undoes only scale and
                            // rotation. It is passed on to set_effect_paramater_Lumber_i.
                            i = Matrix.Invert(w);

                            w *= Matrix.CreateTranslation(pos[n]);

                            pase.Effect.Parameters["World"].SetValue(w);

                            set_effect_paramater_Lumber_i(pase, i);

                            // In the XNA 3 effect API, parameters changed after a pass has begun
                            // take effect only once CommitChanges is called, so this must come
                            // before the draw call.
                            pase.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                pase.BaseVertex, 0,
                                pase.NumVertices,
                                pase.StartIndex,
                                pase.PrimitiveCount);

                            pase.Effect.CurrentTechnique.Passes[pase_n].End();
                            pase.Effect.End();

                            parts_num++;
                        }
                    }
                }
            }
        }
    }
}
