/*
 * Drives a pod that follows jiki_pos and, after a press of the fire bit, charges up, fires, and
 * then winds down. move() holds all the firing state: pushed_key, shot_mode, shot_mode_timer and
 * shot_timer. Shots go through the shot01 component, and ring and burst effects are emitted from
 * two muzzle points. Firing stops when an all_e.item_cost payment fails or get_jiki_flg() turns
 * false. draw_ramber_EX reads only shot_mode_timer, using it to grow the body parts and swing
 * parts 2 and 3 open. hit_check forwards damage tests to shot01. The three child components are
 * created in the constructor, registered with the game, and disposed together with the pod.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    internal class POD_13 : POD_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        /// <summary>
        /// Holds the scale each slot starts with, copied from scale in the constructor.
        /// </summary>
        Vector3[] scale_def = new Vector3[1];
        private All_effect all_e;
        private jiki_pod_13_shot_01 shot01;
        /// <summary>
        /// Remembers whether the fire bit was down on the previous frame, so holding the key starts
        /// shot mode only once, on the press.
        /// </summary>
        private bool pushed_key;
        /// <summary>
        /// Stays true from the press until an item_cost payment fails or get_jiki_flg() turns
        /// false; releasing the key alone does not clear it.
        /// </summary>
        private bool shot_mode;
        /// <summary>
        /// Charge level from 0 to 100. It moves 5 per frame toward 100 in shot mode and toward 0
        /// otherwise, and draw_ramber_EX turns it into part scale, offset and opening angle.
        /// </summary>
        private float shot_mode_timer;
        /// <summary>
        /// Counts frames spent at full charge; each new press resets it to 0.
        /// </summary>
        private float shot_timer;
        private jiki_gun_13_effect_01 wave_ef;
        private jiki_gun_13_effect_02 ring_ef;
        /// <summary>
        /// Every slot starts inactive (flg false) at the origin with 100 HP and 1.5 times unit
        /// scale. The three child components are added to game.Components so the game updates and
        /// draws them itself, and Dispose releases them.
        /// </summary>
        public POD_13(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, 1, 1, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_pod_13";
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;

                scale[i] = Vector3.One * 1.5f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }
            shot01 = new jiki_pod_13_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot01);
            wave_ef = new jiki_gun_13_effect_01(game, E, Random_Seed);
            game.Components.Add(wave_ef);
            ring_ef = new jiki_gun_13_effect_02(game, E, AL, Random_Seed);
            game.Components.Add(ring_ef);

            // Starting value only: move() sets 0.5 whenever get_jiki_flg() is true and 0 once live
            // shots begin.
            gage_k = 0.25f;

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }
        /// <summary>
        /// Releases the three child components made in the constructor before the base class cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            wave_ef.Dispose();
            ring_ef.Dispose();
            base.Dispose(disposing);
        }
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg())
                {
                    gage_k = 0.5f;

                    // Bit value 4 of key log entry 0 is the fire input; a new shot mode starts
                    // only on a press seen while pushed_key is false and no shot mode is running.
                    if ((all_e.key.get_key_log(0) & 4) == 4)
                    {
                        if ((pushed_key == false)&&(shot_mode==false))
                        {
                            this.shot_mode = true;
                            shot_timer = 0;
                        }
                        pushed_key = true;
                    }
                    else
                    {
                        pushed_key = false;
                    }
                    if (this.shot_mode == true)
                    {
                        gage_k = 0.5f;

                        // Starting from 0, the timer reads 100 after 20 frames and passes 100 on
                        // the 21st, so the firing block first runs on that frame; after that every
                        // frame re-clamps to 100 and enters it again.
                        this.shot_mode_timer += 5f;
                        if (shot_mode_timer > 100)
                        {
                            shot_mode_timer = 100;

                            // Advanced once per frame, outside the muzzle loop, so both muzzles
                            // see the same count.
                            shot_timer += 1f;

                            for (int jj = 0; jj < 2; jj++)
                            {
                                // Muzzle offset is 10 units along local Y, rotated by jiki_roll.Z
                                // minus 25 degrees for jj 0 and plus 25 degrees for jj 1, giving
                                // two points 50 degrees apart around the pod.
                                Vector3 a = new Vector3(0f, 10f, 0f);
                                a = Vector3.Transform(a, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z - 25f + 50 * jj)));
                                // Rings appear only when shot_timer is a multiple of 5 (5, 10, 15
                                // and so on) and get a random roll of -45 to 44 degrees; the burst
                                // below is emitted on every firing frame.
                                if (shot_timer % 5f ==0)
                                {
                                    ring_ef.set_obj(pos[i] + a, 30f, Vector3.Zero, jiki_roll + new Vector3(0, 0, rnd.Next(-45, 45)), 
                                    new Vector3(rnd.Next(-5, 6), rnd.Next(-2, 3), 0f), 3.5f, -0.1f, new Vector4(1.0f, 0.1f, 0.25f, 1.0f));
                                }
                                all_e.bom_ef.set_obj_4(pos[i] + a, 1, 30f, 4f, -0.15f, 
                                    Vector3.Zero, new Vector4(1.2f, 0.25f, 0.60f, 0.5f));

                                // Past 40 frames at full charge, live shots begin and gage_k drops
                                // to 0. Each muzzle calls item_cost(2f) separately, so one frame
                                // can pay twice. The first false return ends shot mode, and from
                                // the next frame the else branch drains the charge.
                                if (this.shot_timer > 40f)
                                {
                                    gage_k = 0;

                                    if (all_e.item_cost(2f))
                                    {
                                        shot01.set_obj(pos[i] + a, jiki_roll, 2f, 4f);
                                    }
                                    else
                                    {
                                        shot_mode = false;
                                    }
                                }

                            }
                        }

                    }
                    else
                    {
                        // While not firing, charge falls 5 per frame to a floor of 0, for example
                        // from 100 to 0 in 20 frames, while action_timer rises 2 per frame up to
                        // 100.
                        shot_mode = false;
                        shot_mode_timer -= 5f;
                        if (shot_mode_timer < 0)
                        {
                            shot_mode_timer = 0;
                        }
                        this.action_timer += 2f;
                        if (this.action_timer > 100f)
                        {
                            this.action_timer = 100f;
                        }

                    }
                      
                    this.roll[i] -= new Vector3(0f, 0f, 0f);
                    // Scaling by 0.8 every frame decays roll toward zero, for example 10 becomes 8
                    // and then 6.4.
                    this.roll[i] *= 0.8f;
                    this.roll[i] += new Vector3(0f, 0f, 0f);
                }
                else
                {
                    // Without get_jiki_flg(), shot mode is cancelled at once, but this path leaves
                    // shot_mode_timer where it is.
                    this.shot_mode = false;
                }

                // The offset is the zero vector, so after rotation pos stays equal to jiki_pos
                // every frame.
                Vector3 v = new Vector3(0f, 0f, 0f);
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + v;
            }
        }
        /// <summary>
        /// Damage at P is what shot01 reports for its shots, multiplied by the X component of
        /// all_e.get_resist(); the pod body adds nothing.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0f;
            ret += shot01.hit_check_damage_sord(P, H, D);
            ret *= all_e.get_resist().X;
            return ret;
        }

        /// <summary>
        /// Draws nothing here; the pod's model is rendered through draw_sub.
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
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i] == true)
                {
                    // scl_v runs from 0.5 at charge 0 to 1.3 at charge 100, for example 0.9 at
                    // charge 50. LT_v pushes the body parts along -Z by 2.5 times that, from 1.25
                    // to 3.25 units.
                    float scl_v = 0.5f + 0.8f * this.shot_mode_timer / 100f;
                    Vector3 LT_v = new Vector3(0f, 0f, -2.5f * scl_v);
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {

                        // Render each part
                        int k = 0;
                        foreach (ModelMeshPart mesh_part in mesh.MeshParts)
                        {
                            int tech = 1;
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0; all
                            // others use pass 1.
                            if (mesh_part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f) { tech = 0; }

                            // The effect and the chosen pass stay open through
                            // DrawIndexedPrimitives and are closed in reverse order at the end of
                            // the part.
                            mesh_part.Effect.Begin();
                            mesh_part.Effect.CurrentTechnique.Passes[tech].Begin();
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                            GraphicsDevice.VertexDeclaration = mesh_part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            mesh_part.Effect.Parameters["Projection"].SetValue(this.eye.get_projection());
                            mesh_part.Effect.Parameters["View"].SetValue(this.eye.get_view());

                            mesh_part.Effect.Parameters["alfa"].SetValue(1.0f);

                            // Build world matrix for the part
                            // Stores the Absolute (i.e., Earth Normal) position 
                            // of the point of rotation
                            Matrix world = Matrix.Identity;

                            // Spins our model
                            Matrix world2 = Matrix.Identity;
                            // k restarts at 0 for each mesh, so these index tests apply per mesh.
                            // Parts 0 to 4 grow with the charge through scl_v, and later parts
                            // keep the plain slot scale.
                            if (k <= 4)//body
                            {
                                Vector3 B = scale[i];
                                B *= scl_v;
                                world *= Matrix.CreateScale(B);
                            }
                            else
                            {
                                //wave
                                world *= Matrix.CreateScale(scale[i]);
                            }
                            // Parts 2 and 3 get an extra X rotation of -180 times (100 - charge) /
                            // 100 degrees: -180 at charge 0, -90 at 50 and 0 at full charge, so
                            // they swing open as the charge builds.
                            if (k == 2 || k == 3)
                            {
                                //高速形態
                                float v = (0 - 180) * (100f - this.shot_mode_timer) / 100f;
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X + v));
                            }
                            else
                            {
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            }
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // world2 is the inverse of scale and rotation only, taken before
                            // translation is applied; it is handed to
                            // set_effect_paramater_Lumber_i.
                            world2 = Matrix.Invert(world);

                            // Parts 0 to 3 sit at pos plus the charge-dependent LT_v offset. Part
                            // 4 is scaled like the body but is placed at pos with no offset.
                            if (k <= 3)//本体回転
                            {
                                world *= Matrix.CreateTranslation(pos[i] + LT_v);
                            }
                            else
                            {
                                world *= Matrix.CreateTranslation(pos[i]);
                            }
                            mesh_part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(mesh_part, world2);

                            // Pushes the parameter values set inside the open pass to the device
                            // before the draw call.
                            mesh_part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh_part.BaseVertex, 0,
                                mesh_part.NumVertices, mesh_part.StartIndex, mesh_part.PrimitiveCount);

                            mesh_part.Effect.CurrentTechnique.Passes[tech].End();
                            mesh_part.Effect.End();
                            k++;
                        }
                    }
                }
            }

        }
    }
}
