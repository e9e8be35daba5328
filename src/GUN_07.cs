/*
 * Drives a twin rotary gun placed relative to jiki_pos. Each frame, move() slides the guns out or
 * tucks them in, depending on selected_flg. While bit 1 of the key log is set, it spins the
 * barrels up. Once they are spun up, it sends six shots through shot01 every fourth frame. Heat
 * builds during fire and cools otherwise; it lowers the strength given to each shot and tints
 * emissive parts in draw_ramber_EX, which draws the model once per side. hit_check returns
 * shot01's damage scaled by the resist factor.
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
    class GUN_07 : GUN_BASE
    {
        /// <summary>
        /// Passed to the base constructor and used to size scale_def, which the loops over MAX
        /// index.
        /// </summary>
        new private const int JIKI_MAX = 1;
        new private const int MOD_MAX = 1;

        All_effect all_e;

        jiki_gun_07_shot_01 shot01;
        /// <summary>
        /// Counts firing frames since the trigger was released, where it resets to 0. It picks
        /// every fourth frame for a volley and drives the sine sweep of the barrel offsets.
        /// </summary>
        float shot_timer = 0;

        /// <summary>
        /// Scale captured in the constructor; move() eases scale toward multiples of it.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// Barrel spin angle in degrees. gat_roll_speed is added to it every selected frame, and it
        /// is wrapped by subtracting 360 once it passes 180.
        /// </summary>
        float gat_roll;
        float gat_roll_speed;
        /// <summary>
        /// Extra sideways reach at full select_timer: 0.5 + 1.2 × 100 / 100 = 1.7 units. It is used
        /// for both shot origins and drawing, so shots leave from the drawn barrels.
        /// </summary>
        float side_long = 1.2f;

        /// <summary>
        /// heat stays between 0 and over_heat; the ratio heat / over_heat weakens shots and shifts
        /// the tint from green to red.
        /// </summary>
        float heat, over_heat;

        /// <summary>
        /// Each slot starts with 100 HP, scale 2, cleared timers and flg false. shot01 shares the
        /// eye, effects and seed and is registered as its own game component.
        /// </summary>
        public GUN_07(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E , JIKI_MAX , MOD_MAX, Random_Seed)
        {

            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_07";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;

                scale[i] = Vector3.One * 2f;
                scale_def[i] = scale[i];

                timer[i] = 0;

                dead_timer[i] = 0;
                flg[i] = false;

                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            gat_roll = 0f;
            gat_roll_speed = 0f;

            over_heat = 0f;
            heat = 0f;

            charge_se_flg = false;

            shot01 = new jiki_gun_07_shot_01(game, E , AL , Random_Seed);
            game.Components.Add(shot01);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        /// <summary>
        /// shot01 is disposed here because this weapon created it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Set while the trigger is released and cleared as soon as fire resumes.
        /// </summary>
        bool charge_se_flg;

        protected override void move()
        {
            // Fixed at 360 every frame, so at 1 heat per firing frame the gun reaches full heat
            // after 360 frames of continuous fire.
            over_heat = 360 * 1;

            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg())//自機が廃は遷移し終わったとき
                {
                    

                    if (selected_flg)
                    {
                        // select_timer climbs 10 per frame (0 to 100 in 10 frames) and, when
                        // deselected, falls 4 per frame (25 frames); it sets how far the guns
                        // slide out.
                        select_timer += 10;
                        if (select_timer > 100){select_timer = 100;}

                        if ((all_e.key.get_key_log(0) & 1) == 1)//射出中
                        {
                            if (charge_se_flg) { charge_se_flg = false; }

                            if (gat_roll_speed < 120)
                            {
                                // Growth is proportional to the current speed: 0, 0.5, 1.005,
                                // 1.515, and so on, accelerating until it is clamped at 120.
                                gat_roll_speed += 0.5f + gat_roll_speed * 0.01f;
                            }
                            else
                            {
                                gat_roll_speed = 120f;
                            }

                            action_timer-= 5f;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            // Shots and heat start only above speed 10, so a short press spins the
                            // barrels without firing.
                            if (gat_roll_speed>10)
                            {
                                heat += 1f;
                                if (heat > over_heat) { heat = over_heat; }
                                shot_timer++;

                                if (shot_timer % 4 == 0)//4フレーム事に発射
                                {
                                    all_e.se.play_se_shot(2);

                                    Vector3 p;
                                    int direc;
                                    int i2;
                                    // direc takes only -1 and 1, mirroring three barrels to each
                                    // side for six shots per volley.
                                    for (direc = -1; direc < 2; direc+=2)
                                    {
                                        for (i2 = 0; i2 < 3; i2++)
                                        {

                                            p = new Vector3(-0.2f + (0.5f) * i2,0,0);

                                            // 17 * i2 % 360 binds as (17 * i2) % 360. With
                                            // shot_timer 4 and i2 1, the angle is 20 + 17 = 37
                                            // degrees, so the 0.3 offset is scaled by about 0.60.
                                            p *= (float)Math.Sin(MathHelper.ToRadians((((shot_timer%360) * 5) + 17 * i2%360)));

                                            // Moves the offset to the muzzle; with select_timer
                                            // 100 and direc -1 the base is (-1.7, 6, 0).
                                            p = new Vector3((0.5f+side_long*select_timer/100)*direc,6,0) + p;

                                            // Rotating by jiki_roll.Z keeps the muzzles aligned
                                            // with the banked body before pos[i] is added.
                                            p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                            // Strength drops linearly from 1 when cold to 0 at
                                            // full heat.
                                            shot01.set_obj( pos[i]+p , jiki_roll , 1f - heat/over_heat );
                                        }
                                    }
                                }


                            }
                            
                        }
                        else//停止中
                        {
                            // On release, spin decays 10% per frame, shot_timer restarts so the
                            // next volley waits four firing frames, and heat cools 1 per frame
                            // down to 0.
                            gat_roll_speed *= 0.9f ;
                            action_timer+=2f;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                            shot_timer = 0;

                            charge_se_flg = true;

                            heat -= 1f;
                            if (heat < 0) { heat = 0; }
                        }

                        // Closes 20% of the gap per frame toward 1.8 × scale_def. From 2 toward
                        // 3.6, the first frame gives 3.6 + (2 − 3.6) × 0.8 = 2.32.
                        scale[i] -= scale_def[i] * 1.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i]*1.8f;

                        // The same easing with a zero target pulls any leftover roll back to
                        // level.
                        roll[i] -= new Vector3(0f, 0f,  0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0f,  0);
                        
                        gat_roll += gat_roll_speed;
                        if (gat_roll > 180) { gat_roll -= 360; }

                    }
                    else
                    {
                        select_timer -= 4f;
                        if (select_timer < 0) { select_timer = 0; }

                        // Deselected, X and Z ease back to scale_def while Y eases to 0.6 of it,
                        // flattening the guns as they retract.
                        scale[i].X -= scale_def[i].X * 1f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 1f;

                        scale[i].Y -= scale_def[i].Y * 0.6f;
                        scale[i].Y *= 0.8f;
                        scale[i].Y += scale_def[i].Y * 0.6f;

                        scale[i].Z -= scale_def[i].Z *1f;
                        scale[i].Z *= 0.8f ;
                        scale[i].Z += scale_def[i].Z *1f;

                        // Eases toward -160 degrees about X, folding the gun away.
                        roll[i] -= new Vector3(-160, 0f, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0f, 0);

                        // Spin and heat decay rather than reset, so quick reselection keeps part
                        // of both.
                        gat_roll *= 0.95f;
                        gat_roll_speed *= 0.8f;

                        heat *= 0.985f;
                    }
                }
                else
                {
                    // heat is cleared whenever all_e.get_jiki_flg() is false.
                    heat = 0;
                }

                // Offset from jiki_pos tied to select_timer: (0, -1, 0) at 0, (0, -0.75, 0) at 50
                // and (0, -0.5, 0) at 100, then rotated by jiki_roll.Z.
                Vector3 p2 = new Vector3(0,1,0);
                p2 *= (select_timer - 100) / 100;
                p2.Y += select_timer / 100 * -0.5f;
                p2 = Vector3.Transform(p2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + p2;
            }
        }

        /// <summary>
        /// Sums what shot01's projectiles deal to a target at P of size H and multiplies it by
        /// all_e.get_resist().X.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H , float D)
        {

            float ans =0;

            ans += shot01.hit_check_damage(P, H , D);

            ans *= all_e.get_resist().X;

            return ans;
        }

        /// <summary>
        /// Draws nothing; the model goes through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Draws each flagged slot twice, once with direc -1 and once with 1, setting the pass,
        /// tint, alpha and world matrix for each mesh part.
        /// </summary>
        protected void draw_ramber_EX()
        {
            int i;
            int direc;
            for (i = 0; i < MAX; i++)
            {
                if (flg[i])
                {

                    for (direc = -1; direc < 2; direc+=2)
                    {

                        // j restarts for each mesh, so the j == 3 and j > 0 tests refer to part
                        // positions inside one mesh.
                        int j = 0;
                        foreach (ModelMesh mesh in mod[i].Meshes)
                        {
                            j = 0;
                            foreach (ModelMeshPart meshPart in mesh.MeshParts)
                            {
                                int t = 1;

                                // Parts with EmissiveColor longer than 1 get the heat tint and
                                // pass 0. The written colour has W = 1, so its length stays above
                                // 1 and the part is picked again next frame.
                                if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                                {
                                    float heat_a = 1 - heat / over_heat;
                                    // Cold gives (0, 1.5, 0.1, 1), full heat gives (1.5, 0, 0.1,
                                    // 1), and halfway gives (0.75, 0.75, 0.1, 1).
                                    Vector4 p = new Vector4(1.5f*(1 - heat_a), 1.5f*heat_a, 0.1f, 1);
                                    meshPart.Effect.Parameters["EmissiveColor"].SetValue(p);
                                    t = 0;
                                }

                                meshPart.Effect.Begin();
                                meshPart.Effect.CurrentTechnique.Passes[t].Begin();

                                this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                                this.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                                this.GraphicsDevice.Indices = mesh.IndexBuffer;


                                meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                meshPart.Effect.Parameters["View"].SetValue(eye.get_view());

                                if (j == 3)
                                {
                                    // The fourth part fades in with spin: alpha is 0 at rest, 1 at
                                    // speed 20 and 6 at 120.
                                    float gatT = gat_roll_speed / 20f;
                                    meshPart.Effect.Parameters["alfa"].SetValue(gatT);

                                }
                                else
                                {
                                    meshPart.Effect.Parameters["alfa"].SetValue(1f);
                                }


                                Matrix world = Matrix.Identity;
                                Matrix i_matrix = Matrix.Identity;

                                // Transform order: scale, barrel spin (parts after the first),
                                // mirrored side offset, weapon roll, then jiki_roll.
                                world *= Matrix.CreateScale(scale[i]);

                                //脇から出すときに回転開始位置調整

                                if (j > 0)
                                {
                                    world *= Matrix.CreateRotationY(MathHelper.ToRadians(gat_roll));
                                }
                                world *= Matrix.CreateTranslation(new Vector3((0.5f + side_long * select_timer / 100) * direc, 0, 0));

                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                                // Inverted before the final translation, so i_matrix lacks pos[i].
                                i_matrix = Matrix.Invert(world);

                                world *= Matrix.CreateTranslation(pos[i]);

                                meshPart.Effect.Parameters["World"].SetValue(world);

                                set_effect_paramater_Lumber_i(meshPart, i_matrix);

                                // Pushes parameters changed after Begin to the device before the
                                // draw.
                                meshPart.Effect.CommitChanges();


                                this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                                meshPart.Effect.CurrentTechnique.Passes[t].End();
                                meshPart.Effect.End();

                                j++;
                            }
                        }

                    }

                }
            }
        }


    }
}
