/*
 * Runs a pod that sits at jiki_pos, fires mirrored pairs of jiki_pod_04_shot projectiles and
 * rotates some model parts open as the fire input is held. The game calls move each frame. move
 * updates the fire cooldown and the opening amount, places the pod on jiki_pos and passes that
 * position to shot01. draw_sub renders the model and reads open_timer to rotate those parts, while
 * Draw itself is empty. hit_check reports only what shot01 reports, scaled by get_resist().X.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class POD_04 : POD_BASE
    {
        /// <summary>
        /// Passed to the base constructor as its count and used to size scale_def.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;
        private All_effect all_e;
        /// <summary>
        /// Created and registered in Game.Components by the constructor and disposed with this pod.
        /// move feeds it spawn requests and the current pod position.
        /// </summary>
        private jiki_pod_04_shot shot01;
        /// <summary>
        /// Frames left before the next volley. It is set to 20 on firing and counts down by 1 per
        /// frame only while get_jiki_flg is true; otherwise it is zeroed.
        /// </summary>
        private float shot_timer;
        /// <summary>
        /// Alternates 0, 1, 0, ... after each volley, so every second volley is spread wider.
        /// </summary>
        private float shot_counter;

        /// <summary>
        /// Opening amount. It rises by 20 per frame while the fire bit is held, stopping at 120,
        /// and falls back toward 0 when released. draw_ramber_EX clamps it to 100 and maps it to 0
        /// to 90 degrees.
        /// </summary>
        private float open_timer;

        private Vector3[] scale_def = new Vector3[JIKI_MAX];//通常時のスケール値

        public POD_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_pod_04";

            // Instances start with flg false, which makes draw_ramber_EX skip them until flg is
            // set.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;

                scale[i] = Vector3.One * 2.5f;

                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            // The pool shares the seed and All_effect. Adding it to Game.Components lets the
            // framework update and draw it apart from this pod.
            shot01 = new jiki_pod_04_shot(game, E, AL, Random_Seed);

            this.Game.Components.Add(shot01);

            gage_k = 1.5f;

            this.DrawOrder = 50;
            this.UpdateOrder = 20;


        }

        protected override void Dispose(bool disposing)
        {
            // shot01 was added to Game.Components as well, so it is disposed here to end its life
            // together with this pod.
            shot01.Dispose();
            base.Dispose(disposing);
        }
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {

                timer[i]++;//通常タイマー

                //SHOT計算
                if (all_e.get_jiki_flg() == true)
                {

                    // While get_jiki_flg is true, bit value 4 (2 << 1) of key log entry 0 acts as
                    // the fire input.
                    if ((all_e.key.get_key_log(0) & (2 << 1)) == (2 << 1))
                    {
                        if (open_timer < 120)
                        {
                            open_timer += 20;
                        }

                        // && stops at the first false operand, so item_cost is only called once
                        // the cooldown has run out. If item_cost returns false, shot_timer stays
                        // at 0 and the next frame tries again.
                        if (shot_timer <= 0 && all_e.item_cost(125))
                        {
                            shot_timer = 20;
                            all_e.se.play_se_shot(1);

                            // s takes -1 and then 1, giving one shot on each side per volley.
                            for (int s = -1; s < 2; s += 2)
                            {

                                // With shot_counter 0 the side offset is ±1.7, and with 1 it is
                                // ±2.2. The offset is then rotated by jiki_roll.Z so the pair
                                // turns with the pod.
                                Vector3 shot_pos = new Vector3((1.7f + shot_counter * 0.5f) * s, 0, 0);
                                shot_pos = Vector3.Transform(shot_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                shot01.set_obj(pos[i] + shot_pos, jiki_roll);
                            }

                            shot_counter++;
                            if (shot_counter>1)
                            {
                                shot_counter = 0;
                            }
                        }
                    }
                    else
                    {
                        // Released: open_timer closes by 2 per frame, for example from 120 back to
                        // 0 in 60 frames.
                        if (open_timer>0)
                        {
                            open_timer -= 2f;
                        }
                    }


                    if (shot_timer > 0)
                    {
                        shot_timer -= 1f;
                    }
                }
                else
                {
                    // With get_jiki_flg false the cooldown is cleared, so the first press after it
                    // turns true fires at once. Meanwhile open_timer closes at half speed and
                    // action_timer refills by 2 per frame up to 100.
                    shot_timer = 0;

                    if (open_timer > 0)
                    {
                        open_timer -= 1f;
                    }

                    action_timer += 2;
                    if (action_timer > 100)
                    {
                        action_timer = 100;
                    }
                }


                // Rotating the zero vector leaves it zero, so pos[i] ends up equal to jiki_pos.
                Vector3 pos_tmp = new Vector3(0, 0, 0);//横軸に対する回転を考慮
                pos_tmp = Vector3.Transform(pos_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + pos_tmp;


                // shot01 receives the pod position every frame, after any volley for this frame
                // has been spawned.
                shot01.set_jiki_pos(pos[i]);
            }

        }

        /// <summary>
        /// Passes the arguments straight to shot01.hit_check_damage and multiplies the result by
        /// get_resist().X. The pod body adds no damage of its own.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret_f = 0;
            ret_f += shot01.hit_check_damage(P, H, D);

            ret_f *= all_e.get_resist().X;//シールド解除されていたら倍率1。有効なら低減

            return ret_f;
        }

        /// <summary>
        /// Draws nothing; the model is rendered when draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }
        /// <summary>
        /// Renders each instance with flg set, part by part, using the effect Begin/pass Begin
        /// order. Parameters are set and committed before each draw, and the pass and effect are
        /// ended in reverse order.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        // meshnum is reset for each mesh but counted per part, so it indexes parts
                        // within the current mesh. Parts at index 2 and beyond are the ones that
                        // rotate open.
                        int meshnum = 0;

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            // Pass 0 is used for parts whose EmissiveColor vector is longer than
                            // 1, and pass 1 for all others.
                            int pass = 1;
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                pass = 0;
                            }

                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[pass].Begin();

                            // set the vertex source to the mesh's vertex buffer
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                            // set the indices to the mesh's index buffer

                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());


                            part.Effect.Parameters["alfa"].SetValue(1.0f);
                            Matrix world = Matrix.Identity;
                            Matrix world_obj_rot_inv = Matrix.Identity;

                            // Order matters: scale, then the opening rotation about X in model
                            // space, then the instance roll, then jiki_roll, and translation last.
                            world *= Matrix.CreateScale(scale[i]);

                            if (meshnum >= 2)
                            {
                                float open_timer_tmp = open_timer;
                                if (open_timer_tmp>100)
                                {
                                    open_timer_tmp = 100;
                                }

                                // Example: open_timer 60 gives 54 degrees. Any value of 100 or
                                // more, including the 120 reached while held, gives 90.
                                float open_timer_roll = 90f * open_timer_tmp / 100;

                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(open_timer_roll));
                            }



                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // Inverted before the translation is added, so the inverse holds only
                            // scale and rotation when it is passed to
                            // set_effect_paramater_Lumber_i.
                            world_obj_rot_inv = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[i]);

                            part.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(part, world_obj_rot_inv);

                            // The parameters were set after the pass began, so CommitChanges is
                            // needed for them to reach the device before the draw call.
                            part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                            part.Effect.CurrentTechnique.Passes[pass].End();
                            part.Effect.End();
                            meshnum++;
                        }

                    }

                }
            }

        }

    }
}
