/*
 * Builds a gun model that rides on the player ship at jiki_pos and jiki_roll, and fires
 * jiki_shot_02 rounds. While all_e.get_jiki_flg() is true, each update eases the gun's scale and
 * roll toward a selected or an unselected pose and advances the fire and recoil timers. When
 * selected and input bit 0 is held, it fires once the delay has passed. The position always
 * follows the ship, pulled back by both the selection fade and the recoil. Hit damage comes from
 * the shot component, scaled by resistance, and draw_sub renders the model with a per-part shader
 * pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class GUN_02 : GUN_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;
        private jiki_shot_02 shot01;
        private float shot_timer;
        private float shot_nock;
        /// <summary>
        /// Resting scale of each gun, kept so the easing in move has a fixed target to return to.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];
        /// <summary>
        /// Fire delay in update steps: a shot needs shot_timer above 60, so with one gun it fires
        /// every 61 steps while held. It also sets the length of the recoil.
        /// </summary>
        private float shot_deray = 60f;

        public GUN_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_02";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2.0f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }
            shot01 = new jiki_shot_02(game, E, AL, Random_Seed);
            Game.Components.Add(shot01);

            DrawOrder = 50;
            UpdateOrder = 20;
        }

        protected override void Dispose(Boolean disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        /****************************************************/
        /*  固有の動作                                      */
        /****************************************************/
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg())
                {
                    shot_timer += 1.0f;
                    // shot_nock counts down from shot_deray after each shot and is clamped at 0,
                    // giving a recoil that lasts 60 steps.
                    shot_nock -= 1.0f;

                    if (shot_nock < 0)
                    {
                        shot_nock = 0;
                    }

                    if (selected_flg)
                    {
                        // Rises by 10 to a cap of 100 while selected and falls by 2 when not, so
                        // the gun fades in over 10 steps and out over 50.
                        select_timer += 10f;
                        if (select_timer > 100)
                        {
                            select_timer = 100f;
                        }

                        // Bit 0 of key log entry 0 acts as the fire input here.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            // Falls by 5 while fire is held and recovers by 2 when released,
                            // clamped to the range 0 to 100.
                            action_timer -= 5f;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            if (shot_timer > shot_deray)
                            {
                                shot_timer = 0;

                                all_e.se.play_se_shot(4);
                                // The muzzle sits 4 units along the gun's local +Y, turned by the
                                // ship's Z roll so the shot leaves from the barrel tip.
                                Vector3 v = new Vector3(0, 4, 0);
                                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                shot01.set_obj(pos[i] + v, jiki_roll);
                                shot_nock = shot_deray;
                            }
                        }
                        else
                        {
                            action_timer += 2f;
                            if (action_timer > 100)
                            {
                                action_timer = 100f;

                            }
                        }

                        // Eases toward target T as T + (scale - T) * 0.8, closing 20% of the gap
                        // each step. The selected target is 1.5 × default, 3.0 from the default
                        // 2.0, so the scale goes 2.0, 2.2, 2.36 and so on.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;

                        roll[i] -= new Vector3(0, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);
                    }
                    else
                    {
                        select_timer -= 2f;
                        if (select_timer < 0)
                        {
                            select_timer = 0;
                        }

                        scale[i] -= scale_def[i] * 1.0f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.0f;

                        roll[i] -= new Vector3(-160, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0, 0);
                    }
                }

                // Pulls the gun back 1 unit along the ship's rotated -Y, scaled by (100 -
                // select_timer)/100: a full unit at 0, none at 100.
                Vector3 v2 = new Vector3(0, -1, 0);
                v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v2 *= (100 - select_timer) / 100.0f;

                // Recoil offset, 1 unit just after a shot, fading linearly to 0 as shot_nock
                // counts down.
                Vector3 v3 = new Vector3(0, -1, 0);
                v3 = Vector3.Transform(v3, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v3 *= shot_nock / shot_deray;

                pos[i] = jiki_pos + v2 + v3;

            }
        }


        /****************************************************/
        /* ヒットチェック用                                 */
        /*  引数：ターゲット             　　　　　　　　　 */
        /*  戻り値：float  　　　   　          　　　       */
        /****************************************************/
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0;

            // The gun body has no hit area of its own here; all damage comes from the shot
            // component's hits on the target.
            ret += shot01.hit_check_damage(P, H, D);

            // Damage is multiplied by the X component of the resistance vector.
            ret *= all_e.get_resist().X;

            return ret;
        }

        /****************************************************/
        /* 描画設定                                         */
        /****************************************************/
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
                if (flg[j] == true)
                {

                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            int lumber_i = 1;
                            // Parts whose EmissiveColor vector has length above 1 use pass 0; all
                            // other parts use pass 1.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                            {
                                lumber_i = 0;
                            }
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[lumber_i].Begin();
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1.0f);

                            Matrix m = Matrix.Identity;
                            Matrix m_invse = Matrix.Identity;

                            // World matrix order is scale, then the gun's own roll, then the
                            // ship's roll, then translation.
                            m *= Matrix.CreateScale(scale[j]);
                            m *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            m *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            m *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                            m *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            m *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            m *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Inverted before the translation is added, so m_invse undoes only
                            // scale and rotation when handed to set_effect_paramater_Lumber_i.
                            m_invse = Matrix.Invert(m);
                            m *= Matrix.CreateTranslation(pos[j]);

                            part.Effect.Parameters["World"].SetValue(m);
                            set_effect_paramater_Lumber_i(part, m_invse);

                            // Parameters set after the pass has begun reach the shader only after
                            // CommitChanges, so this must come before the draw call.
                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            part.Effect.CurrentTechnique.Passes[lumber_i].End();
                            part.Effect.End();
                        }
                    }

                }
            }

        }

    }
}
