/*
 * Drives a mirrored pair of sword arms that follow a body at jiki_pos and jiki_roll. On each
 * move() call, every active arm eases its roll and scale toward an extended pose while
 * selected_flg is set, or toward a retracted pose otherwise, and is then placed beside the body.
 * While selected_timer is above zero, move() also computes each sword's base (sord_pos) and tip
 * vector (sord_col_vect) and feeds that arm's trail effect. hit_check and hit_check_EX test a
 * target against those same vectors, so they use the pose from the last move(). Each arm that hits
 * adds 5 damage and spawns sparks, flashes and sounds through the shared All_effect, plus
 * knockback when EX_N is 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    /// <summary>
    /// Every per-arm loop derives sc = -i*2+1, giving arm 0 sc = 1 and arm 1 sc = -1, so offsets
    /// and angles mirror across the X axis.
    /// </summary>
    class ARENA_E1_SHOT03 : ARM_BASE
    {
        const int JIKI_MAX = 2;

        const int MOD_MAX = 2;
        All_effect all_e;

        /// <summary>
        /// Per-arm local offset and roll that move() eases toward the current pose; roll[i] is
        /// copied from arm_set_roll[i] at the end of each move().
        /// </summary>
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Initial scale, kept so move() can ease toward multiples of it: 1.5x when extended, 0.7x
        /// when retracted.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// One trail effect per arm, fed by move() only while selected_timer is above zero.
        /// </summary>
        jiki_arm_01_pori_effect_01_enemy[] pori = new jiki_arm_01_pori_effect_01_enemy[2];
        Chip_effect_01 chip;

        /// <summary>
        /// Tip vector from the sword base, already rotated into world orientation; sord_pos is the
        /// base offset from pos[i], and hit_check_damage_sord reads both.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        Vector3[] sord_pos = new Vector3[JIKI_MAX];

        /// <summary>
        /// Sword length factor: the tip vector is scale.X * d_scl long, so at the extended scale of
        /// 3 the sword is 6 long.
        /// </summary>
        float d_scl = 2.0f;

        /// <summary>
        /// A single timer shared by both arms; each active arm adds or subtracts 2 per move(), so
        /// with both arms active it changes by 4 per call, within 0 to 100.
        /// </summary>
        float selected_timer = 0;

        public ARENA_E1_SHOT03(Game game, EYE_STATE E, 
             All_effect AL ,int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/ARENA/01/arm/ARENA1_arm_right";
            mod_name[1] = "MODEL/ARENA/01/arm/ARENA1_arm_left";

            for (int j = 0; j < MAX; j++)
            {
                HP[j] = 100;
                pos[j] = Vector3.Zero;
                roll[j] = Vector3.Zero;
                // scale starts at 2 on every axis, and scale_def keeps that value as the easing
                // reference.
                scale[j] = Vector3.One * 2.0f;
                scale_def[j] = scale[j];
                timer[j]=0;
                dead_timer[j] = 0;
                flg[j] = false;

                arm_set_pos[j] = Vector3.Zero;
                arm_set_roll[j] = Vector3.Zero;
                sord_col_vect[j] = Vector3.Zero;
                sord_pos[j] = Vector3.Zero;

                hit_size[j] = new Vector4(0.5f, 0f, 0f, 1f);
                
            }

            boost_roll_speed = 1f;

            // The effects are added to Game.Components so the game runs them as separate
            // components; Dispose below disposes them together with this one.
            chip = new Chip_effect_01(game,E,Random_Seed);
            this.Game.Components.Add(chip);

            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E,AL, Random_Seed);
            this.Game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01_enemy(game, E,AL, Random_Seed);
            this.Game.Components.Add(pori[1]);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();
            base.Dispose(disposing);
        }
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                float sc = -i * 2 + 1;
                // timer cycles through 0 to 99 and wraps back to 0.
                timer[i]++;
                if( timer[i]>=100){
                    timer[i] = 0;
                }
                if(flg[i])
                {
                    if (selected_flg)
                    {
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }

                        // Swings the arm outward 10 degrees per call, clamped to ±90, so from 0 it
                        // reaches 90 (or -90 for arm 1) in 9 calls.
                        arm_set_roll[i].Z += sc*10f;
                        if (arm_set_roll[i].Z > 90)
                        {
                            arm_set_roll[i].Z = 90;
                        }
                        if (arm_set_roll[i].Z < -90.0f)
                        {
                            arm_set_roll[i].Z = -90.0f;
                        }
                        // Eases scale toward 1.5 × scale_def by keeping 70% of the remaining gap:
                        // with scale_def 2 the target is 3, and 2 becomes (2-3)*0.7+3 = 2.3.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 1.5f;
                    }
                    else
                    {
                        selected_timer -= 2;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }
                        // action_timer comes from the base class and is shared by both arms; it
                        // climbs 2 per active arm per call, up to 100.
                        action_timer+=2f;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }
                
                        // Same easing on roll, keeping 95% of the gap to Z = -30*sc; X and Y
                        // shrink toward 0 by the same factor.
                        arm_set_roll[i] -= new Vector3(0f, 0f, -30f*sc);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0f, 0f, -30f * sc);

                        // Eases scale toward 0.7 × scale_def, keeping 80% of the gap: 3 becomes
                        // (3-1.4)*0.8+1.4 = 2.68.
                        scale[i] -= scale_def[i] * 0.7f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 0.7f;
                    }
                    // Extra 15 degree tilt toward each arm's own side, added to the arm's Z roll
                    // for the sword direction.
                    float d = 15.0f;
                    // The sword stays live while selected_timer decays, so it keeps moving and
                    // trailing for up to 50 calls after selection ends (25 with both arms active).
                    if (selected_timer > 0.0f)
                    {
                        // The tip starts along X with length scale.X * d_scl, signed by sc, then
                        // is rotated by the arm roll with the tilt and afterwards by the body
                        // roll. roll[i] here still holds the previous call's value, because it is
                        // only updated at the end of the loop.
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl *sc, 0f, 0f);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + d * sc)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // The base sits a quarter of the sword length out along X and 1.2 ×
                        // scale.Y down in the arm's frame, and is rotated exactly like the tip so
                        // both share one orientation.
                        Vector3 set_pos = new Vector3(scale[i].X * d_scl * sc*0.25f, 0f, 0f);
                        Vector3 set_pos2 = new Vector3(0f, - scale[i].Y*1.2f, 0f)+set_pos;
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + d * sc)));
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        set_pos2 = Vector3.Transform(set_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                    
                        sord_pos[i] = set_pos2;

                        // The trail is centred at the middle of the sword, with a length argument
                        // of 55% of the sword length.
                        pori[i].set_obj(pos[i]+sord_pos[i] + sord_col_vect[i] * 0.5f, 25,
                            arm_set_roll[i] + new Vector3(0f, 0f, d * sc),
                            jiki_roll, new Vector3(0f, -0.1f, 0f), sord_col_vect[i].Length() * 0.55f,
                            new Vector4(1.0f, 0.2f, 0f, 0.3f));
                    }
                }

                // With sc = 1, the final local X is 1 + 0.5·a/100 − 0.7·(100−a)/100 − 0.25 for
                // action_timer a: a = 100 gives 1.25, and a = 0 gives 0.05, so the arm slides out
                // as action_timer rises.
                arm_set_pos[i] = new Vector3(sc + sc * action_timer / 100f * 0.5f, 0f, 0f);
                Vector3 arm_pos = arm_set_pos[i];
                arm_pos += new Vector3(-sc * 0.7f * (100f-action_timer)/100f, 0f, 0f);
                arm_pos += new Vector3(-sc * 0.25f, 0f, 0f);

                // Both rotations are about Z, so their order does not change the result.
                arm_pos = Vector3.Transform(arm_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                arm_pos = Vector3.Transform(arm_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));
                    
                // This runs for inactive arms too, so pos and roll stay tied to the body whatever
                // flg says.
                pos[i] = jiki_pos + arm_pos;
                roll[i] = arm_set_roll[i] ;
            }
        }

        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float ans = 0;
            // Returns 0 unless the sword is selected and all_e.get_jiki_flg() is true.
            if (selected_flg && all_e.get_jiki_flg())
            {
                ans+=hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            return ans;
        }
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V ,int EX_N) 
        {
            float ans = 0;
            // Same gate as hit_check, but EX_V and EX_N are passed through so that a hit can also
            // push the target back.
            if (selected_flg && all_e.get_jiki_flg())
            {
                ans += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            return ans;
        }
        /// <summary>
        /// Treats each active arm's sword as a segment starting at pos[i]+sord_pos[i], widened by
        /// the target size H.X, and places every effect at the nearest point on that segment.
        /// </summary>
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float ans = 0;
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i] == false)
                {
                    continue;
                }
                float sc = -i * 2 + 1;
                // Extends the sword by H.X on the arm's own side, rotated by the body and arm Z
                // roll only.
                Vector3 set_pos = new Vector3(H.X * sc, 0f, 0f);
                set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z+roll[i].Z)));
                Vector3 set_vect = sord_col_vect[i]+set_pos;

                Vector3 v = set_vect;
                Vector3 set_st = P - (pos[i] + sord_pos[i]);
                // t is the target offset projected onto the extended sword, as a fraction of its
                // length: 0 at the base and 1 at the tip.
                float t = (v.X * set_st.X + v.Y * set_st.Y + v.Z * set_st.Z) / (v.X * v.X + v.Y * v.Y + v.Z * v.Z);


                Vector3 v2 = set_pos;
                // t2 does the same against the H.X extension alone, so a value in (-1, 0) places
                // the target within H.X behind the base.
                float t2 = (v2.X * set_st.X + v2.Y * set_st.Y + v2.Z * set_st.Z) / (v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z);
                
                if ((t > 0 && t < 1) || (t2>-1 && t2<0))
                {
                    Vector3 dist;
                    // dist is the nearest point on the sword line relative to the base; when only
                    // the t2 test passes, it still uses t.
                    dist.X = t * v.X;
                    dist.Y = t * v.Y;
                    dist.Z = t * v.Z;

                    // With H.X 0.5 and scale.Y 2, the limit on the squared distance is 0.25 + 1 =
                    // 1.25, which is a distance of under about 1.12.
                    if ((set_st - dist).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.25f)
                    {
                        eye.set_shake(0.4f, 0.9f);

                        ans += 5f;

                        // H.W is unpacked in steps: hit_type is removed in units of 10000, then
                        // hits and hitd in units of 100 each, leaving the remainder in ht.
                        float ht = H.W;
                        float hit_type = all_e.get_hit_type(0, ht);
                        ht -= hit_type * 10000f;
                        float hits = all_e.get_hit_type(1, ht);
                        ht -= hits * 100f;
                        float hitd = all_e.get_hit_type(2, ht);
                        ht -= hitd * 100f;

                        float set_ht = ht;

                        if (hit_type == 1)
                        {
                            set_ht *= 1.8f;
                        }
                        else if (hit_type >= 5 && hit_type < 9)
                        {
                            set_ht *= 0.8f;
                        }

                        // These act on the running total, which includes the other arm. With both
                        // arms and hit_type 6: 5*0.2 = 1, then (1+5)*0.2 = 1.2. With hit_type 7 the total
                        // drops to 0.
                        if (hit_type == 6)
                        {
                            ans *= 0.2f;
                        }
                        if (hit_type == 7)
                        {
                            ans = 0;
                        }

                        // Knockback and a heavier burst happen only for the EX path with EX_N 1;
                        // otherwise hit_type 1 just plays a different sound.
                        if (EX_N == 1)
                        {
                            // b points from the target to the hit point on the sword; Z is dropped
                            // so the push stays in the XY plane.
                            Vector3 b = pos[i] + sord_pos[i] + sord_col_vect[i] * t - P;

                            // If the flattened offset is under 0.5 long, a straight-down direction
                            // replaces it before normalising.
                            b.Z = 0; if (b.Length() < 0.5f)
                            {
                                b = new Vector3(0, -1, 0);
                            }

                            b.Normalize();

                            // EX_V.X scales the push direction, and EX_V.Y is passed as the second
                            // argument.
                            all_e.add_hit_back(b * EX_V.X, EX_V.Y);

                            // Two bursts run with ii = 1 and 2: the flash angle starts anywhere
                            // within ±180 degrees and drifts up to ±15 per burst, while the
                            // bom_ef_3 arguments grow from 20 and 3 to 30 and 4.5.
                            float rx = (float)(rnd.NextDouble() - 0.5f) * 360f;
                            for (float ii = 1; ii < 3; ii++)
                            {
                                rx += (float)(rnd.NextDouble() - 0.5f) * 30f;
                                float sclx = (2.0f + (float)rnd.NextDouble() * 2.0f) * 2f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    15, new Vector3(0f, 0.35f, 0f),
                                    roll[i] + new Vector3(0f, 0f, rx),
                                    Vector3.Zero, sclx, -sclx * 0.08f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                                all_e.bom_ef_3.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    10f * (ii + 1), 1.5f * (ii + 1), -0.4f, new Vector4(1f, 0.2f, 0.2f, 0.8f));
                            }

                            all_e.se.play_se_hit(4);
                        }
                        else if (hit_type == 1)
                        {
                            all_e.se.play_se_hit(3);
                        }

                        // Sparks are skipped when H.W is 999 or hit_type is 9.
                        if (H.W != 999f && hit_type != 9)
                        {
                            // Four orange chips with a Z value of 180 ± 60 and a third argument of
                            // 40 to 59, followed by four yellow chips at 180 ± 120 with 20 to 39.
                            for (int ii = 0; ii < 4; ii++)
                            {
                                float bx = 180 + ((float)rnd.NextDouble() - 0.5f) * 120f;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                    new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0f), new Vector4(0f, 0f, bx, 0f),
                                    new Vector4(1f, 0.4f, 0f, 1f));
                            }
                            for (int ii = 0; ii < 4; ii++)
                            {
                                float bx = 180 + ((float)rnd.NextDouble() - 0.5f) * 240f;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0.0f, 
                                    new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0f), new Vector4(0f, 0f, bx, 0f),
                                    new Vector4(1f, 0.8f, 0f, 1f));
                            }
                        }

                        if (H.W != 999f && hit_type != 9)
                        {
                            // A single large flash at 90 × sc ± 22.5 degrees added to the arm
                            // roll, with a scale of 6.4 to 12.8.
                            float swd_n1 = 1;
                            float rx = ((float)rnd.NextDouble() - 0.5f) * 45f;
                            rx += 90 * sc;
                            for (float ii = 0; ii < swd_n1; ii++)
                            {
                                float sclx = (2.0f + (float)rnd.NextDouble() * 2.0f) * 3.2f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    15, new Vector3(0f, 0.35f, 0f),
                                    roll[i] + new Vector3(0f, 0f, rx),
                                    Vector3.Zero, sclx, -sclx * 0.08f, new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            // Otherwise a smaller flash at a random 0 to 180 degrees that ignores
                            // the arm roll, with a scale of 1.2 to 3.
                            float swd_n = 1;
                            float rx = ((float)rnd.NextDouble()) * 180f;
                            for (float ii = 0; ii < swd_n; ii++)
                            {
                                float sclx = (1.0f + (float)rnd.NextDouble() * 1.5f)*1.2f;

                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
                                    10, new Vector3(0f, 0.35f, 0f),
                                    new Vector3(0f,0f, 360.0f / swd_n * ii + rx),
                                    Vector3.Zero, sclx, -sclx * 0.05f, new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }


            // ans only grows by 5, shrinks by a factor of 0.2 or is reset to 0, so it never goes
            // negative and this returns the total.
            if (ans > 0)
            {
                return ans;
            }

            return 0.0f;
        }
        /// <summary>
        /// Spawns a cyan burst at P: ht 0 gives the smaller bom_ef call, 1 the larger one, and 100
        /// a bom_ef_2 burst; any other ht draws nothing.
        /// </summary>
        void set_bom(Vector3 P, int ht,Vector3 TP)
        {
            Vector4 COL5 = new Vector4(0f, 1.0f, 1.0f, 1f);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, COL5);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, COL5);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, COL5);
            }
        }
        /// <summary>
        /// Draw does nothing itself; the model is drawn through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
        public override void draw_sub()
        {
            // Draws at full scale and full alpha.
            draw_ramber_EX(1f, 1f);
        }
        protected void draw_ramber_EX(float scl, float alfa)
        {

            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    // c counts the parts within one mesh and is reset for each mesh.
                    int c = 0;
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        c = 0;
                        foreach (ModelMeshPart meshPartTmp in mesh.MeshParts)
                        {
                            // Parts whose EmissiveColor is longer than 1 use pass 0, and all
                            // others use pass 1.
                            int pass = 1;
                            if (meshPartTmp.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                pass = 0;
                            }
                            meshPartTmp.Effect.Begin();
                            meshPartTmp.Effect.CurrentTechnique.Passes[pass].Begin();

                            // Binds this part's vertex and index data to the device before
                            // drawing.
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                meshPartTmp.StreamOffset, meshPartTmp.VertexStride);
                            GraphicsDevice.VertexDeclaration = meshPartTmp.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            meshPartTmp.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            meshPartTmp.Effect.Parameters["View"].SetValue(eye.get_view());
                            meshPartTmp.Effect.Parameters["alfa"].SetValue(1.0f * alfa);

                            Matrix World = Matrix.Identity;
                            Matrix inv_world = Matrix.Identity;

                            // World is composed as scale, then arm roll, then body roll, with
                            // translation last.
                            World *= Matrix.CreateScale(scale[i] * scl);
                            World *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            World *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            // Only the first two parts of each mesh take the arm's Z roll; later
                            // parts keep only the arm's X and Y roll plus the body roll.
                            if (c <= 1)
                            {
                                World *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            }
                            World *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            World *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            World *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before the translation, so it undoes only scale
                            // and rotation; set_effect_paramater_Lumber_i receives it.
                            inv_world = Matrix.Invert(World);
                            World *= Matrix.CreateTranslation(pos[i]);

                            meshPartTmp.Effect.Parameters["World"].SetValue(World);
                            set_effect_paramater_Lumber_i(meshPartTmp, inv_world);

                            // CommitChanges pushes parameters set after Begin to the device before
                            // the draw call.
                            meshPartTmp.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                meshPartTmp.BaseVertex, 0, meshPartTmp.NumVertices,
                                meshPartTmp.StartIndex, meshPartTmp.PrimitiveCount);

                            // The pass and the effect are ended in reverse order of Begin for
                            // every part.
                            meshPartTmp.Effect.CurrentTechnique.Passes[pass].End();
                            meshPartTmp.Effect.End();

                            c++;
                        }
                    }
                }
            }
        }
    }
}
