/*
 * Runs a two-blade attachment that follows jiki_pos and jiki_roll. move() advances per-frame
 * timers, eases scale and roll, and rebuilds each blade's base offset and vector. hit_check()
 * tests a target against those blade segments, and draw_ramber_EX() renders the model with the
 * same spin. The shared state is action_timer (100 when the blades are retracted, 0 when they are
 * fully out), open_timer, doril_timer and the per-blade vectors, so a hit test uses the geometry
 * from the last move(). Hits spend damage_sorce, which move() refills, and they spawn chip and
 * light effects through components created in the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using Microsoft.DirectX.DirectInput; 


namespace jalvaNex
{
    class ARENA_E5_SHOT01 : GUN_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        const int A_MAX = 2;

        All_effect all_e;

        Vector3[] scale_def = new Vector3[JIKI_MAX];

        jiki_gun_04_shot shot01;
        /// <summary>
        /// Counts frames while action_flg holds and is reset to 0 otherwise; the shot sound plays
        /// on every 4th count.
        /// </summary>
        float shot_timer;
        /// <summary>
        /// Spin angle in degrees, kept in [0, 360). The blade collision vectors and the drawn parts
        /// with index below 2 both use it.
        /// </summary>
        float doril_timer;

        Chip_effect_01 chip;

        /// <summary>
        /// Moves between 0 and 180 in steps of 10. Its sine adds spin speed and a draw-scale bulge
        /// that peak at 90 and fall back near 0 at 180.
        /// </summary>
        float open_timer;

        /// <summary>
        /// Damage for one blade hit. It grows by 1 per frame for each active slot up to 18 and is
        /// cut to 30% on every hit.
        /// </summary>
        float damage_sorce;

        /// <summary>
        /// One effect per blade, set from move() each frame while action_timer is below 100.
        /// </summary>
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[A_MAX];

        /// <summary>
        /// sord_col_vect holds each blade's vector from its base and sord_pos each base offset from
        /// pos. Both are rebuilt in move() and read by hit_check_damage_sord.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[A_MAX];
        Vector3[] sord_pos = new Vector3[A_MAX];

        /// <summary>
        /// Sets every slot to HP 100 and scale 2, and scale_def keeps that rest size for the easing
        /// in move(). It then creates the shot, chip and two per-blade effects and adds them to
        /// game.Components, so the game updates and draws them itself.
        /// </summary>
        public ARENA_E5_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)//コンストラクタ
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_16";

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
                hit_size[i] = new Vector4(0.5f, 0f, 0, 1);
            }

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
        //--------------------------------
        protected override void Dispose(bool disposing)
        {
            // These children were created and added to the game by this object, so they are
            // disposed here before the base.
            shot01.Dispose();
            chip.Dispose();
            for (int i = 0; i < A_MAX; i++)
            {
                pori[i].Dispose();
            }
            base.Dispose(disposing);
        }
        //--------------------------------
        //--------------------------------
        protected override void move()//動き
        {
 
            // timer counts up every frame; the other timers change only while flg[i] is set, but
            // pos is recomputed for every slot.
            for (int i = 0; i < MAX; i++)
            {

                timer[i]++;
                if (flg[i])
                {
                    if (damage_sorce < 18)
                    {
                        damage_sorce += 1;
                    }


                    // While selected, select_timer rises by 10 to 100 and open_timer by 10 to 180,
                    // so they saturate after 10 and 18 frames.
                    if (selected_flg)
                    {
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


                        if (action_flg)//こうげきぎ
                        {
                            // Attacking pulls action_timer down by 5 per frame, so the blades go
                            // from fully retracted to fully out in 20 frames.
                            action_timer -= 5;   
                            if(action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            shot_timer++;
                            // The sound plays on every 4th frame of continuous attack; shot_dir is
                            // (0, 2.5, 0) turned by jiki_roll.Z.
                            if (shot_timer % 4 == 0)
                            {
                                
                                all_e.se.play_se_shot(2);

                                Vector3 shot_dir = new Vector3(0f, 2.5f, 0f);

                                shot_dir = Vector3.Transform(shot_dir, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                            }

                        }
                        else//はんげきき
                        {
                           
                            // When not attacking, the blades retract: action_timer climbs by 2 up
                            // to 100, which takes 50 frames from fully out, and the shot counter
                            // restarts.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            shot_timer = 0;
                        }


                        if (action_timer < 100)
                        {

                            // Spin speed in degrees per frame is ((100 - action_timer)/100)^2 * 14
                            // plus 10 * sin(open_timer). Example: action_timer 0 and open_timer 90
                            // give 14 + 10 = 24; action_timer 50 and open_timer 180 give 0.25 * 14
                            // = 3.5 plus a near-zero sine term.
                            float r = (100f - action_timer) / 100f;
                            r *= r * 14f;
                            r += 10f * (float)Math.Sin(MathHelper.ToRadians(open_timer));

                            doril_timer += r;
                            if (doril_timer >= 360)
                            {
                                doril_timer -= 360;
                            }
                        }


                        //--
                        scale[i] -= scale_def[i] * 1.5f; 
                        // Scale eases toward 1.5 times scale_def by keeping 80% of the gap each
                        // frame. From 2 with a target of 3, (2 - 3) * 0.8 + 3 = 2.2.
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;

                        roll[i] -= new Vector3(0, 0, 0) ;
                        // Roll eases toward zero in the same way.
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);
 

                        if (action_timer < 100)
                        {
                            for (int t = 0; t < A_MAX; t++)
                            {
                                // S1 is +1 for blade 0 and -1 for blade 1, which mirrors the two
                                // blades.
                                float S1 = (-t * 2 + 1);

                                // The blade starts as (4.5 * S1, 5, 0), is flipped 180 degrees
                                // about Z and spun by doril_timer about Y. It is then turned by
                                // jiki_roll in X, Y, Z order, the same spin-then-jiki_roll order
                                // the drawn spinning parts use.
                                sord_col_vect[t] = new Vector3(4.5f * S1, 5f, 0f);
                                sord_col_vect[t] = Vector3.Transform(sord_col_vect[t], Matrix.CreateRotationZ(MathHelper.ToRadians(180f)));
                                sord_col_vect[t] = Vector3.Transform(sord_col_vect[t], Matrix.CreateRotationY(MathHelper.ToRadians(doril_timer)));
                                sord_col_vect[t] = Vector3.Transform(sord_col_vect[t], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                                sord_col_vect[t] = Vector3.Transform(sord_col_vect[t], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                                sord_col_vect[t] = Vector3.Transform(sord_col_vect[t], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                // The blade base sits 6 units from pos, along an axis turned only
                                // by jiki_roll.Z.
                                Vector3 temp1 = new Vector3(0f, 6f, 0f);
                                temp1 = Vector3.Transform(temp1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                sord_pos[t] = temp1;

                                // Placed at the blade midpoint. Its length and colour are scaled
                                // by (100 - action_timer)/100, so it shrinks and fades as the
                                // blades retract.
                                pori[t].set_obj(pos[i] + sord_pos[t] + sord_col_vect[t] * 0.5f, 20f, new Vector3(0, 0, -90f + (float)Math.Cos(MathHelper.ToRadians(doril_timer)) * -30f) * S1, jiki_roll, new Vector3(0.5f * S1, 0.1f, 0f), sord_col_vect[t].Length() * 0.55f * (100f - action_timer) / 100f, new Vector4(0.2f, 0.5f, 1.5f, 0.75f) * (100f - action_timer) / 100f);

                            }
                        }

                        //--

                    }
                    else
                    {
                        // When deselected, the blades retract, select_timer falls by 2 per frame
                        // and open_timer by 10. Scale eases back to scale_def and roll eases
                        // toward (-160, 0, 0).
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


                        scale[i] -= scale_def[i] * 1f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1f;

                        roll[i] -= new Vector3(-160f, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160f, 0, 0);


                    }

                }
 

                // The offset is one unit along (0, -1, 0) turned by jiki_roll.Z, scaled by (100 -
                // select_timer)/100. It is full at select_timer 0 and gone at 100, so selection
                // slides pos onto jiki_pos.
                Vector3 temp = new Vector3(0f, -1f, 0f);
                temp = Vector3.Transform(temp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                temp = temp * ((100f-select_timer)/100f);

                pos[i] = jiki_pos + temp;

            }
        }
        //--------------------------------
        public override float hit_check(Vector3 P, Vector4 H, float D)//全領域に対する判定
        {
            float damage = 0;

            // Damage is possible only when selected with the blades out (action_timer below 100);
            // otherwise 0 is returned after scaling.
            if (selected_flg)
            {
                if (action_timer < 100)
                {
                    damage += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
                }
            }

            // The total is scaled by the Y component of all_e.get_resist().
            damage *= all_e.get_resist().Y;
            return damage;
        }
        //--------------------------------

        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0;

            float S;

            // Each blade is tested as a segment starting at pos[0] + sord_pos[j]; only slot 0 is
            // used here.
            for (int j = 0; j < A_MAX; j++)
            {
                S = (-j * 2 + 1);

                // g is the blade length, held at no less than 1. v then points along the blade
                // with length H.X (shorter when the blade is under 1 unit), and ma extends the
                // blade tip by v.
                float g = sord_col_vect[j].Length();
                if (g <= 1)
                {
                    g = 1;
                }
                float r = H.X / g;

                Vector3 v = sord_col_vect[j] * r;

                Vector3 ma = sord_col_vect[j] + v;
                Vector3 mv = ma;


                Vector3 w = P - (pos[0] + sord_pos[j]);

                // t2 is the projection of w onto the extended blade as a fraction of mv. t3 is its
                // projection onto v, so t3 between -1 and 0 means the point is within H.X behind
                // the base.
                float t2 = Vector3.Dot(mv, w) / (mv.X * mv.X + mv.Y * mv.Y + mv.Z * mv.Z);
                float t3 = Vector3.Dot(v, w) / (v.X * v.X + v.Y * v.Y + v.Z * v.Z);

                if ((t2 > 0 && t2 < 1) || (t3 > -1 && t3 < 0))
                {
                    Vector3 ho;
                    ho.X = t2 * mv.X;
                    ho.Y = t2 * mv.Y;
                    ho.Z = t2 * mv.Z;
                    // tx is w minus its projection on mv, the perpendicular offset; a hit needs
                    // its squared length below H.X squared plus 6.
                    Vector3 tx = w - ho;

                    if (tx.LengthSquared() < H.X * H.X + 6f)
                    {
                        // Each hit spends damage_sorce: starting from 18, hits deal 18, 5.4, 1.62,
                        // then 0.5 once 0.486 is raised to the floor. A second blade hitting in
                        // the same call gets the reduced value.
                        damage += damage_sorce;
                        damage_sorce *= 0.3f;
                        if (damage_sorce < 0.5f)
                        {
                            damage_sorce = 0.5f;
                        }

                        float this_h_type2 = H.W;



                        float this_size = all_e.get_hit_type(0, this_h_type2);

                        // Unless H.W is 999 or the value from get_hit_type is 9, the hit shakes
                        // the view and emits 8 chips and a larger light; otherwise only a small
                        // light is made.
                        if ((H.W != 999) && (this_size != 9))
                        {
                            eye.set_shake(0.4f, 0.9f);


                            // Chips start at the contact point pos[0] + sord_pos[j] +
                            // sord_col_vect[j] * t2. The first four spread 180 ± 60 degrees and
                            // the next four 180 ± 120.
                            for (int i = 0; i < 4; i++)
                            {

                                float d = 180 + (((float)rnd.NextDouble() - 0.5f) * 120 * 1f);
                                chip.set_obj(pos[0] + sord_pos[j] + sord_col_vect[j] * t2, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble() * 1f, -0.01f, new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, d, 0), new Vector4(1, 0.4f, 0, 1));
                            }


                            for (int i = 0; i < 4; i++)
                            {
                                float d = 180 + (((float)rnd.NextDouble() - 0.5f) * 240 * 1f);

                                chip.set_obj(pos[0] + sord_pos[j] + sord_col_vect[j] * t2, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble() * 1f, -0f, new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, d, 0), new Vector4(1, 0.8f, 0, 1));
                            }




                            float max = 1;
                            // The angle is ±22.5 degrees of noise plus 90 * S, so it points near
                            // +90 for blade 0 and near -90 for blade 1; with max 1 the loop runs
                            // once.
                            float rah = ((float)rnd.NextDouble() - 0.5f) * 45;
                                rah += 90 * S;
                            for (float sc = 0; sc < max; sc++)
                            {
                                float ss;

                                ss = (2f + (float)rnd.NextDouble() * 2f) * 3.2f;

                                all_e.light_01.set_obj(pos[0] + sord_pos[j] + sord_col_vect[j] * t2, 15f,
                                                        new Vector3(0, 0.35f, 0), roll[0] + new Vector3(0, 0, rah),
                                                        Vector3.Zero, ss, -ss * 0.08f,
                                                        new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }


                        }
                        else
                        {
                            float max = 1;
                            // With max 1 the loop runs once, at a random angle from 0 to 180
                            // degrees.
                            float rah = ((float)rnd.NextDouble()) * 180;
                            for (float sc = 0; sc < max; sc++)
                            {
                                float ss;

                                ss = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;

                                all_e.light_01.set_obj(pos[0] + sord_pos[j] + sord_col_vect[j] * t2, 10f,
                                                        new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360 / max * sc + rah),
                                                        Vector3.Zero, ss, -ss * 0.05f,
                                                        new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                            
                        }
                    }
                }
            }

            // A total that is not positive comes back as 0.
            if (damage > 0)
            {
                return damage;
            }
            return 0;

        }
        //--------------------------------
        /// <summary>
        /// This is called when the game component should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draw renders nothing, so this object appears only when other code calls draw_sub.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX();
        }


        protected void draw_ramber_EX()//描画
        {
            // Each active slot is drawn one mesh part at a time; j counts parts within a mesh and
            // chooses which parts glow and spin.
            for (int i = 0; i < MAX; i++)
            {

            if (flg[i])
            {
                foreach (ModelMesh mesh in mod[i].Meshes)
                {
                    int j;
                    j = 0;
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        int t_mode;
                       

                        // Pass 1 is used for every part, including the glowing one.
                        t_mode = 1;

                        if (j == 1)
                        {
                            
                            // Part 1 glows with an emissive colour scaled by (100 -
                            // action_timer)/100, which fades to black when the blades are
                            // retracted.
                            meshPart.Effect.Parameters["EmissiveColor"].SetValue(new Vector4(0.2f, 0.5f, 1.5f, 1f) * (100f - action_timer) / 100f);

                            
                            t_mode = 1;
                        }

                        // In this XNA effect API, each pass's Begin and End sit inside
                        // Effect.Begin and Effect.End.
                        meshPart.Effect.Begin();
                        meshPart.Effect.CurrentTechnique.Passes[t_mode].Begin();

                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                        GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;


                        //エフェクトに共通データを渡す
                        meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        meshPart.Effect.Parameters["View"].SetValue(eye.get_view());



                        meshPart.Effect.Parameters["alfa"].SetValue(1f);

                        Matrix hyou, hyou_inv;
 

                            hyou = Matrix.Identity;
                            hyou_inv = Matrix.Identity;

                            // Size follows extension and opening: scale * (100 - action_timer)/80
                            // * (2.5 * sin(open_timer) + 1). With action_timer 0 and open_timer 90
                            // the factor is 1.25 * 3.5 = 4.375; at action_timer 100 it is 0 and
                            // the model collapses.
                            hyou *= Matrix.CreateScale(scale[i] * (100f-action_timer)/80f * ((float)Math.Sin(MathHelper.ToRadians(open_timer))*2.5f + 1f));

                            // Parts 0 and 1 spin by doril_timer about Y, like the blade vectors in
                            // move(); later parts keep only roll.
                            if (j < 2)//doril
                            {
                                hyou *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y + doril_timer));
                            }
                            else
                            {
                                hyou *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            }

                            hyou *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            hyou *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            hyou *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            hyou *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            hyou *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before the translation, so hyou_inv undoes only
                            // scale and rotation.
                            hyou_inv = Matrix.Invert(hyou);

                        

                            hyou *= Matrix.CreateTranslation(pos[i]);



                            meshPart.Effect.Parameters["World"].SetValue(hyou);

                            set_effect_paramater_Lumber_i(meshPart, hyou_inv);

                            // CommitChanges sends parameters set after the pass began to the
                            // device before the draw call.
                            meshPart.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0,
                                meshPart.NumVertices,
                                meshPart.StartIndex,
                                meshPart.PrimitiveCount);

                            meshPart.Effect.CurrentTechnique.Passes[t_mode].End();
                        
                        meshPart.Effect.End();

                        
                        j++;
                    }
                }
            }
            }

        }
                            
    }
}
