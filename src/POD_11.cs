/*
 * A pod attachment with two emitters flanking the ship. While bit 4 of the current key log is
 * held, it fires a pair of shots every six frames, provided all_e.item_cost(50) succeeds. Each
 * volley steps the spawn points further down, up to four steps; shot02_counter holds that step and
 * resets after six released frames. move() also eases pod_long toward the current step, and
 * draw_ramber_EX uses it to slide every mesh part after the first two of each mesh. Bullets live
 * in the jiki_pod_11_shot_01 component, which also answers hit_check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class POD_11 : POD_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        /// <summary>
        /// Number of emitters, and also the count of leading mesh parts per mesh drawn without the
        /// pod_long offset.
        /// </summary>
        const int PODMAX = 2;

        All_effect all_e;
        jiki_pod_11_shot_01 shot01;

        /// <summary>
        /// Frames since the last fire attempt, capped at 30; firing needs at least 6.
        /// </summary>
        float shot_timer;
        /// <summary>
        /// Volley step, 0 to 4. Each step moves the spawn points and the sliding parts 0.5 units
        /// further down.
        /// </summary>
        float shot02_counter;
        /// <summary>
        /// Frames since the fire key was released; after more than 5, the volley step returns to 0.
        /// </summary>
        float shot_end_timer;

        Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// Smoothed offset of the sliding mesh parts, eased toward (0, -0.5 × shot02_counter, 0) in
        /// move().
        /// </summary>
        Vector3 pod_long = Vector3.Zero;

        public POD_11(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_pod_11";

            for (int d = 0; d < MAX; d++)
            {
                HP[d] = 100.0f;
                pos[d] = Vector3.Zero;
                roll[d] = Vector3.Zero;
                scale[d] = Vector3.One * 2.0f;
                scale_def[d] = scale[d];
                timer[d] = 0;
                dead_timer[d] = 0.0f;
                flg[d] = false;
                hit_size[d] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }


            shot01 = new jiki_pod_11_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot01);

            gage_k = 0.7f;

            this.DrawOrder = 50;

            this.UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();

            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int m = 0; m < MAX; m++)	// MAX
            {
                timer[m]++;

                if (all_e.get_jiki_flg() == true)
                {
                    ///////////////////////////////     startup    /////////////////////
                    if (shot_timer < 30.0f)
                    {
                        // The cap at 30 does not affect firing, since only shot_timer >= 6 is
                        // tested.
                        shot_timer++;
                    }

                    if (all_e.get_jiki_flg() == true)
                    {
                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {
                            // Holding the key clears the release counter, so the volley step
                            // survives gaps of up to five frames.
                            shot_end_timer = 0.0f;
                            if (shot_timer >= 6.0f)
                            {
                                if (all_e.item_cost(50.0f) == true)
                                {
                                    all_e.se.play_se_shot(1);
                                    for (int p = 0; p < PODMAX; p++)
                                    {
                                        // Left pod at x = -2, right pod at x = +2. y starts at
                                        // -2.5 and drops 0.5 per volley step, so step 2 gives
                                        // -3.5.
                                        Vector3 podp = new Vector3(-2 + 4.0f * p, -2.5f - 0.50f * shot02_counter, 0.0f);
                                        // Turned by the ship's and the pod's Z roll together, in
                                        // degrees.
                                        podp = Vector3.Transform(podp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[m].Z)));
                                        // Shot direction adds -270 degrees of Z roll for the left
                                        // pod and -90 for the right, so the two fire in opposite
                                        // directions relative to the ship.
                                        shot01.set_obj(pos[m] + podp, jiki_roll + roll[m] + new Vector3(0.0f,0.0f,-270.0f + 180.0f * p));
                                    }
                                    // Volleys use steps 0, 1, 2, 3, 4; the counter reaches 5 after
                                    // the fifth volley and wraps straight back to 0.
                                    shot02_counter++;
                                    if (shot02_counter > 4.0f)
                                    {
                                        shot02_counter = 0.0f;
                                    }
                                }
                                // The reset sits outside the cost check, so a refused cost still
                                // starts a new six-frame wait.
                                shot_timer = 0.0f;
                            }
                        }
                        else
                        {
                            shot_end_timer++;
                            // On the sixth released frame the step resets, so the next press
                            // starts from the top position again.
                            if (shot_end_timer > 5.0f)
                            {
                                shot02_counter = 0.0f;
                            }
                        }

                        // Ease toward the step's offset, keeping 60% of the remaining gap each
                        // frame. At step 4 the target is -2, and an offset of 0 becomes -0.8 after
                        // one frame.
                        pod_long -= new Vector3(0.0f, -0.50f * shot02_counter, 0.0f);
                        pod_long *= 0.6f;
                        pod_long += new Vector3(0.0f, -0.50f * shot02_counter, 0.0f);

                    }
                    else
                    {
                        action_timer += 2.0f;
                        if (action_timer > 100.0f)
                        {
                            action_timer = 100.0f;
                        }
                    }

                    // Pod roll decays toward zero by 20% per frame.
                    roll[m] -= new Vector3(0.0f, 0.0f, 0.0f); roll[m] *= 0.8f; roll[m] += new Vector3(0.0f, 0.0f, 0.0f);
                }

                // The local offset is rotated by the ship's Z roll before it is added; it is zero,
                // so pos follows jiki_pos exactly.
                Vector3 set_pos = new Vector3(0.0f, 0.0f, 0.0f); set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[m] = jiki_pos + set_pos;
            }
        }

        /// <summary>
        /// Bullet damage is summed by the shot component and scaled by the X resistance, as in the
        /// gun.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0.0f;

            ret += shot01.hit_check_damage(P, H, D);

            ret *= all_e.get_resist().X;

            return ret;
        }

        /// <summary>
        /// Draws nothing; rendering happens only through draw_sub.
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
            for (int m = 0; m < MAX; m++)	// MAX
            {
                if (flg[m] == true)
                {
                    foreach (ModelMesh mesh in mod[m].Meshes)
                    {
                        // Zero-based index of the part within the current mesh; it restarts for
                        // each mesh.
                        int count = 0;

                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            int pass = 1;

                            if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                            {
                                pass = 0;
                            }

                            meshPart.Effect.Begin();
                            meshPart.Effect.CurrentTechnique.Passes[pass].Begin();

                            base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                            base.GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                            base.GraphicsDevice.Indices = mesh.IndexBuffer;

                            meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            meshPart.Effect.Parameters["View"].SetValue(eye.get_view());
                            meshPart.Effect.Parameters["alfa"].SetValue(1.0f);

                            Matrix wm = Matrix.Identity;
                            Matrix wm_i = Matrix.Identity;

                            wm *= Matrix.CreateScale(scale[m]);
                            wm *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[m].X));
                            wm *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[m].Y));
                            wm *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[m].Z));

                            wm *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            wm *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            wm *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // wm_i is taken before any translation, so it excludes the pod_long
                            // shift as well.
                            wm_i = Matrix.Invert(wm);

                            // The first PODMAX parts stay at the model origin. Later parts are
                            // shifted by pod_long, rotated with the same Z roll as the spawn
                            // points, so they track where the shots leave.
                            if (count < PODMAX)
                            {
                                wm *= Matrix.CreateTranslation(pos[m]);
                            }
                            else
                            {
                                Vector3 mug = pod_long; mug = Vector3.Transform(mug, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[m].Z)));

                                wm *= Matrix.CreateTranslation(pos[m] + mug);
                            }

                            meshPart.Effect.Parameters["World"].SetValue(wm);
                            set_effect_paramater_Lumber_i(meshPart, wm_i);

                            meshPart.Effect.CommitChanges();

                            base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                            meshPart.Effect.CurrentTechnique.Passes[pass].End();
                            meshPart.Effect.End();
                            // Incremented after drawing, so the check above sees the part's
                            // zero-based index.
                            count++;
                        }
                    }
                }
            }
        }

    }
}
