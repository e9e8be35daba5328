/*
 * A gun attachment that follows the ship and fires a steady stream of shots while bit 1 of the
 * current key log is held. Each frame, move() pins the model to jiki_pos and eases its scale and
 * roll toward a selected or idle pose. On every fourth held frame it hands a muzzle position to
 * the jiki_gun_17_shot component, which owns the bullets. hit_check forwards collision queries to
 * that component and scales the damage. Drawing goes through draw_sub with per-part shader passes,
 * since Draw itself does nothing.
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
    class GUN_17 : GUN_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        /// <summary>
        /// Shared game state: key log, sound, the kasuri value, the ship flag and resistances all
        /// come through all_e.
        /// </summary>
        All_effect all_e;
        /// <summary>
        /// Owns the bullets this gun fires; created and added to game.Components in the constructor
        /// and disposed in Dispose.
        /// </summary>
        jiki_gun_17_shot shot01;

        /// <summary>
        /// Counts the frames the fire key has been held. It resets to 0 on release, so the first
        /// shot of each press comes on the fourth held frame.
        /// </summary>
        float shot_timer;

        /// <summary>
        /// Rest scale captured in the constructor; move() eases scale toward this value when idle
        /// and toward 1.4 times it when selected.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        public GUN_17(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_17";

            //モデル
            for (int d = 0; d < MAX; d++)
            {
                HP[d] = 100.0f;
                pos[d] = Vector3.Zero;
                roll[d] = Vector3.Zero;
                scale[d] = Vector3.One * 2.0f;
                // Copied after scale is set, so both easing targets in move() derive from the same
                // 2.0 size.
                scale_def[d] = scale[d];
                timer[d] = 0;
                dead_timer[d] = 0.0f;
                flg[d] = false;
                hit_size[d] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }


            // Registered with the game so it runs as its own component; Dispose below releases it
            // together with this gun.
            shot01 = new jiki_gun_17_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot01);


            this.DrawOrder = 50;

            this.UpdateOrder = 20;

        }

        /// <summary>
        /// Disposes the owned shot component before the base, so its bullets do not outlive the
        /// gun.
        /// </summary>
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

                // While all_e reports the ship flag as false, only the position update below runs;
                // scale, roll and the timers keep their last values.
                if (all_e.get_jiki_flg() == true)
                {
                    if (selected_flg == true)
                    {

                        // select_timer climbs from 0 to 100 in ten frames while selected and falls
                        // back at 2 per frame, taking fifty frames, when not.
                        select_timer += 10.0f;
                        if (select_timer > 100.0f)
                        {
                            select_timer = 100.0f;
                        }

                        ///////////////////////////////     startup    /////////////////////

                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            // action_timer moves toward 0 at 5 per frame while firing and back up
                            // to 100 at 2 per frame after release; both ends are clamped.
                            action_timer -= 5.0f;
                            if (action_timer < 0.0f)
                            {
                                action_timer = 0.0f;
                            }

                            shot_timer++;

                            // shot_timer is a float, but it holds whole counts, so the modulo
                            // matches exactly at 4, 8, 12 and so on: one volley every four held
                            // frames.
                            if (shot_timer % 4 == 0)
                            {
                                all_e.se.play_se_shot(2);
                                // The muzzle sits 3 units along the model's local Y and is turned
                                // by the ship's Z roll in degrees. At jiki_roll.Z = 90 it lands at
                                // about (-3, 0, 0).
                                Vector3 muzzle = new Vector3(0.0f, +3.0f, 0.0f);
                                muzzle = Vector3.Transform(muzzle, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                float k = all_e.get_kasuri_k();

                                // The kasuri value picks the shot type: below 0.025 a plain shot.
                                // Otherwise set_obj_2 gets 3k, plus set_obj_3 gets 2k once k
                                // exceeds 0.5. For k = 0.6 both fire from the same muzzle with 1.8
                                // and 1.2.
                                if (k < 0.025f)
                                {
                                    shot01.set_obj(pos[m] + muzzle, jiki_roll);
                                }
                                else
                                {
                                    shot01.set_obj_2(pos[m] + muzzle, jiki_roll, k * 3.0f);
                                    if (k > 0.5f)
                                    {
                                        shot01.set_obj_3(pos[m] + muzzle, jiki_roll, k * 2.0f);
                                    }
                                }
                            }
                        }
                        else
                        {
                            action_timer += 2.0f;
                            if (action_timer > 100.0f)
                            {
                                action_timer = 100.0f;
                            }

                            // Resetting on release restarts the four-frame cadence for the next
                            // press.
                            shot_timer = 0.0f;
                        }

                        // Exponential ease: value = target + (value - target) * 0.8. With a target
                        // of 2.8 (1.4 × 2.0), a scale of 2.0 becomes 2.16 after one frame.
                        scale[m] -= scale_def[m] * 1.4f; scale[m] *= 0.8f; scale[m] += scale_def[m] * 1.4f;
                        // Roll eases toward zero, shrinking by 20% per frame.
                        roll[m] -= new Vector3(00.0f, 0.0f, 0.0f); roll[m] *= 0.8f; roll[m] += new Vector3(00.0f, 0.0f, 0.0f);

                    }
                    else
                    {
                        select_timer -= 2.0f;
                        if (select_timer < 0.0f)
                        {
                            select_timer = 0.0f;
                        }

                        // When not selected, the model eases back to its rest scale and toward an
                        // X tilt of -160 degrees; from 0, the first frame gives -32.
                        scale[m] -= scale_def[m] * 1.0f; scale[m] *= 0.8f; scale[m] += scale_def[m] * 1.0f;
                        roll[m] -= new Vector3(-160.0f, 0.0f, 0.0f); roll[m] *= 0.8f; roll[m] += new Vector3(-160.0f, 0.0f, 0.0f);

                    }
                }
                // This runs outside the flag checks, so the model follows the ship on every frame.
                pos[m] = jiki_pos;
            }
        }

        /// <summary>
        /// Damage for the object at P with hit size H is the sum reported by this gun's bullets,
        /// scaled by the X component of all_e's resistance vector. D is passed through to the
        /// bullets.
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

        /// <summary>
        /// Renders each entry whose flg is set. For every mesh part it picks a shader pass, binds
        /// buffers, sets the camera and world matrices, and draws indexed triangles.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int m = 0; m < MAX; m++)	// MAX
            {
                if (flg[m] == true)
                {
                    foreach (ModelMesh mesh in mod[m].Meshes)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0, the
                            // rest pass 1. For example, (1, 1, 1, 0) has length about 1.73 and
                            // selects pass 0.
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

                            // XNA matrices apply left to right, so a vertex is scaled first, then
                            // turned by the model's own roll, then by the ship's roll.
                            wm *= Matrix.CreateScale(scale[m]);
                            wm *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[m].X));
                            wm *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[m].Y));
                            wm *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[m].Z));

                            wm *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            wm *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            wm *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Inverted before translation, so wm_i undoes only scale and rotation;
                            // it is handed to set_effect_paramater_Lumber_i.
                            wm_i = Matrix.Invert(wm);

                            wm *= Matrix.CreateTranslation(pos[m]);

                            meshPart.Effect.Parameters["World"].SetValue(wm);
                            set_effect_paramater_Lumber_i(meshPart, wm_i);

                            // Parameters change after the pass has begun, so CommitChanges is
                            // needed for them to reach the device before the draw call.
                            meshPart.Effect.CommitChanges();

                            base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                            meshPart.Effect.CurrentTechnique.Passes[pass].End();
                            meshPart.Effect.End();
                        }

                    }
                }
            }

        }

    }
}
