/*
 * Runs one gun attachment positioned from jiki_pos and jiki_roll. While bit 0 of key log entry 0
 * is set, it spawns a shot plus a separate muzzle effect at most once every 26 frames. Each shot
 * kicks the gun back along its local −Y axis, and the kick fades over the next 25 frames. move()
 * also eases scale and tilt toward a selected pose or a stowed pose. Collision goes through the
 * shot component's hit_check_damage_sord and is scaled by get_resist().X. Drawing happens only in
 * draw_sub.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class GUN_15 : GUN_BASE
    {

        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        All_effect all_e;

        jiki_gun_15_shot_01 shot01;

        /// <summary>
        /// Counts up every frame while get_jiki_flg() is true, whether fire is held or not. It is
        /// not reset on release, so a press after a pause of more than 25 frames fires at once.
        /// </summary>
        float shot_timer = 0f;
        /// <summary>
        /// Recoil countdown. It is set to shot_deray when firing and drops by 1 per frame to 0;
        /// move() turns it into a backward offset.
        /// </summary>
        float shot_nock = 0f;

        jiki_gun_15_shot_ef2 ef;

        /// <summary>
        /// Rest scale per slot, used as the target of the scale easing in move().
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// Minimum frame gap between shots, also used as the recoil length. shot_timer must exceed
        /// 25, so a held button fires every 26 frames.
        /// </summary>
        float shot_deray = 25f;

        public GUN_15(Game game,EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game,E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            this.all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_15";

            for (int i = 0; i < MAX; i++)
            {

                this.HP[i] = 100f;
                this.pos[i] = Vector3.Zero;
                this.roll[i] = Vector3.Zero;
                // Rest size is 1.5 on every axis.
                this.scale[i] = Vector3.One * 1.5f;
                this.scale_def[i] = this.scale[i];

                this.timer[i] = 0;
                this.dead_timer[i] = 0;

                this.flg[i] = false;

                this.hit_size[i] = new Vector4(0.5f, 0f, 0f, 1.0f);
            }

            // shot01 carries the projectiles and their collision. ef only holds the visual spawned
            // at the gun on each shot. Both are registered as separate components and disposed
            // with this gun.
            shot01 = new jiki_gun_15_shot_01(game,E,AL,Random_Seed);
            game.Components.Add(shot01);


            ef = new jiki_gun_15_shot_ef2(game, E, AL, Random_Seed);
            game.Components.Add(ef);

            DrawOrder = 50;
            UpdateOrder = 20;

        }

        protected override void Dispose(bool disposing)
        {

            shot01.Dispose();

            // Both components created in the constructor are disposed before the base cleanup
            // runs.
            ef.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once per update for each slot. Timers, pose and firing change only while
        /// get_jiki_flg() is true, but the position with recoil is recomputed on every call.
        /// </summary>
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg() == true)
                {

                    // Both counters advance before the selected check, so they keep running while
                    // the gun is stowed.
                    shot_timer++;
                    shot_nock -= 1f;

                    if(shot_nock < 0f)
                    {
                        shot_nock = 0f;
                    }

                    if (selected_flg == true)
                    {

                        // Selection fades in at 10 per frame and fades out at 2 per frame, so
                        // select_timer takes ten frames to reach 100 and fifty frames to fall
                        // back.
                        select_timer += 10f;

                        if (select_timer > 100)
                        {
                            select_timer = 100f;
                        }

                        // Bit 0 of key log entry 0 is the fire input. action_timer drains by 5
                        // while it is held and refills by 2 up to 100 after release.
                        if ((all_e.key.get_key_log(0) & 0x01) == 1)
                        {
                            action_timer -= 5f;

                            if (action_timer < 0f)
                            {
                                action_timer = 0f;
                            }

                            // Trace: after a shot, shot_timer restarts at 0. It reaches 26, the
                            // first value above 25, on the 26th following frame.
                            if (shot_timer > shot_deray)
                            {
                                shot_timer = 0f;

                                all_e.se.play_se_shot(4);


                                // The muzzle offset is 4 units along local +Y, rotated by the Z
                                // roll only.
                                Vector3 rgt = new Vector3(0f, 4f, 0f);

                                rgt = Vector3.Transform(rgt, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                shot01.set_obj(pos[i] + rgt, jiki_roll, 2.0f, 4f);

                                // Random.Next(5, 15) excludes its upper bound, so the effect's Z
                                // roll is raised by 5 to 14 over jiki_roll.
                                Vector3 vec = new Vector3(0f, 0f, rnd.Next(5, 15));

                                ef.set_obj(pos[i], jiki_roll + vec);

                                // Starts the recoil at full strength. It falls to 0 after 25
                                // frames, one frame before the next shot can fire.
                                shot_nock = shot_deray;

                            }

                        }
                        else
                        {
                            action_timer += 2f;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                        }

                        // Eases toward 1.8 × scale_def = 2.7, closing 20% of the gap per frame.
                        // For example, 1.5 becomes (1.5 − 2.7) × 0.8 + 2.7 = 1.74.
                        scale[i] -= scale_def[i] * (1f + 0.8f);
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * (1f + 0.8f);

                        // Tilt eases toward zero while selected.
                        roll[i] -= new Vector3(0f, 0f, 0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0f, 0f);

                    }
                    else
                    {
                        select_timer -= 2f;

                        if (select_timer < 0f)
                        {
                            select_timer = 0f;

                        }

                        scale[i] -= scale_def[i] * 1f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1f;

                        // When stowed, the tilt eases toward −160 degrees about X, reaching −32
                        // after one frame from 0.
                        roll[i] -= new Vector3(-160f, 0f, 0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160f, 0f, 0f);


                    }

                }

                Vector3 vc = new Vector3(0f, -1f, 0f);

                vc = Vector3.Transform(vc, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                vc *= (100f - select_timer) / 100f;

                // Recoil is a second offset along local −Y of shot_nock/shot_deray units. It is 1
                // right after firing, 0.6 ten frames later (15/25), and 0 after 25 frames.
                Vector3 vc_a = new Vector3(0f, -1f, 0f);

                vc_a = Vector3.Transform(vc_a, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                vc_a *= shot_nock / shot_deray;

                pos[i] = jiki_pos + vc + vc_a;

            }
        }

        /// <summary>
        /// Tests this gun's live shots against a target at P with hit size H, using the shot
        /// component's hit_check_damage_sord. The summed damage is scaled by get_resist().X.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float damage = 0f;

            damage += shot01.hit_check_damage_sord(P, H,D);

            damage *= all_e.get_resist().X;

            return damage;
        }

        /// <summary>
        /// Left empty, so nothing is drawn here. The model appears only when draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
                   
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Renders each active slot's model one part at a time, opening and closing the effect and
        /// pass itself.
        /// </summary>
        protected void draw_ramber_EX()
        {

            for (int i = 0; i < MAX; i++)
            {

                if (flg[i] == false)
                {
                    continue;
                }

                foreach (ModelMesh mesh in mod[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        int pass = 1;

                        // Parts whose EmissiveColor vector is longer than 1 use pass 0; all other
                        // parts use pass 1.
                        if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                        {
                            pass = 0;
                        }

                        // The Begin calls for the effect and the pass are matched by the End calls
                        // after the draw, in reverse order.
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[pass].Begin();


                        //ここから
                        this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        // The vertex stream, declaration and index buffer are bound per part,
                        // because each part supplies its own stride and declaration.
                        this.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        this.GraphicsDevice.Indices = mesh.IndexBuffer;
                        //ここまで

                        part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        part.Effect.Parameters["View"].SetValue(eye.get_view());

                        part.Effect.Parameters["alfa"].SetValue(1.0f);

                        Matrix world = Matrix.Identity;

                        Matrix c = Matrix.Identity;

                        // Composed left to right for row vectors: scale, then the gun's own roll,
                        // then jiki_roll about X, Y and Z.
                        world = Matrix.CreateScale(scale[i]);
                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                        // The inverse covers only scale and rotations, because translation is
                        // appended afterward. It is passed to set_effect_paramater_Lumber_i.
                        c = Matrix.Invert(world);

                        world *= Matrix.CreateTranslation(pos[i]);

                        part.Effect.Parameters["World"].SetValue(world);

                        set_effect_paramater_Lumber_i(part, c);


                        // Parameter changes made inside an active pass reach the device only after
                        // CommitChanges.
                        part.Effect.CommitChanges();




                        this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);


                        part.Effect.CurrentTechnique.Passes[pass].End();
                        part.Effect.End();


                    }



                }
            }
        }



    }
}
