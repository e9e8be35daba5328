/*
 * Runs one gun attachment that follows the player craft: each frame move() eases its scale, roll
 * and offset toward a selected or idle pose and, while selected with fire held, launches fans of
 * shots through a GUN_11_SHOT01 component it owns. Base-class state (selected_flg, select_timer,
 * action_timer, jiki_pos, jiki_roll) drives both the pose and the spawn angles. hit_check reports
 * only the owned shots' damage, scaled by a resistance factor. Rendering goes through draw_sub
 * rather than Draw, and each mesh part's pass is chosen from its emissive colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class GUN_11 : GUN_BASE {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;
        private GUN_11_SHOT01 shot01;
        /// <summary>
        /// Rest scale for each instance, captured in the constructor; move() eases the live scale
        /// toward a multiple of it.
        /// </summary>
        private Vector3[] scale_def = new Vector3[MOD_MAX];

        /// <summary>
        /// Counts frames the fire key has been held while selected; reset to 0 on release, so each
        /// new press fires its first volley on the fourth held frame.
        /// </summary>
        float shot_timer = 0f;

        public GUN_11(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, MOD_MAX, JIKI_MAX, Random_Seed) {

            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_11";

            for (int i = 0; i < MAX; i++) {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2f;
                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);
            }

            // The shot component is registered with the game so the framework updates and draws
            // it; this class only feeds it spawns and queries its hits.
            shot01 = new GUN_11_SHOT01(game, E, AL, Random_Seed);
            game.Components.Add(shot01);
            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        //破棄
        protected override void Dispose(bool disposing) {
            // Disposes the owned shot component before the base class tears this one down.
            shot01.Dispose();
            base.Dispose(disposing);
        }

        //動きのパターンを決める
        protected override void move() {
            for(int i=0; i<MAX; i++){
                timer[i]++;
                if (all_e.get_jiki_flg()) {
                    if (selected_flg) {
                        select_timer += 10f;
                        if (select_timer > 100f) {
                            select_timer = 100f;
                        }


                        // Bit 0 of key log entry 0 is tested as the fire input.
                        if ((all_e.key.get_key_log(0) & 1) == 1) {
                            action_timer -= 5f;
                            if (action_timer < 0) {
                                action_timer = 0f;
                            };
                            shot_timer++;
                            // Fires on every fourth held frame (4, 8, 12 and so on).
                            if (shot_timer % 4 == 0) {
                                all_e.se.play_se_shot(2);
                                // k takes -3, -1, 1 and 3, so k³ is -27, -1, 1 and 27: muzzles sit
                                // at -40.5, -1.5, 1.5 and 40.5 degrees around the craft's Z roll,
                                // and shots head off at -54, -2, 2 and 54 degrees, a wide outer
                                // pair around a tight inner pair.
                                for (int k = -3; k < 4; k += 2) {
                                    Vector3 tmp_pos = new Vector3(0f, 1.5f, 0f);
                                    tmp_pos = Vector3.Transform(tmp_pos,
                                        Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + k * k * k * 1.5f))
                                        );
                                    shot01.set_obj(pos[i] + tmp_pos, jiki_roll + new Vector3(0f, 0f, k * k * k * 2));

                                }
                            }
                        } else {
                            action_timer += 2f;
                            if (action_timer > 100f) {
                                action_timer = 100f;
                            };
                            shot_timer = 0f;
                        }

                        // Exponential ease toward 1.5 times the rest scale, closing 20% of the gap
                        // per frame: from 2 with a target of 3, (2 - 3) × 0.8 + 3 = 2.2.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;
                        // Same ease with a zero target, so the roll decays toward level while
                        // selected.
                        roll[i] -= new Vector3(0f, 0f, 0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0f, 0f);

                    } else {
                        select_timer -= 2f;
                        if (select_timer < 0f) {
                            select_timer = 0f;
                        }

                        scale[i] -= scale_def[i] * 1f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1f;
                        // The idle pose eases the roll toward -160 degrees about X while the scale
                        // eases back to its rest value.
                        roll[i] -= new Vector3(-160,0f,0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0f, 0f);


                    }
                }

                // Runs whether or not the craft flag is set: the offset blends linearly from
                // (0,-1,0) at select_timer 0 to (0,0.5,-0.5) at 100, both rotated with the craft's
                // Z roll; at 50 it is (0,-0.25,-0.25) before rotation.
                Vector3 tmp_pos1 = new Vector3(0f, -1f, 0f);
                tmp_pos1 = Vector3.Transform(tmp_pos1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                tmp_pos1 *= (100f - select_timer) / 100f;
                Vector3 tmp_pos2 = new Vector3(0f, 0.5f, -0.5f);
                tmp_pos2 = Vector3.Transform(tmp_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                tmp_pos2 *= (select_timer / 100f);
                pos[i] = jiki_pos + tmp_pos1 + tmp_pos2;

            }
        }

        //自機に有利なあたり判定
        public override float hit_check(Vector3 P, Vector4 H, float D) {
            float dmg = 0;

            // The gun body contributes nothing itself; the sum from the shots is scaled by the X
            // component of the resistance vector.
            dmg += shot01.hit_check_damage(P, H, D);
            dmg *= all_e.get_resist().X;

            return dmg;
        }

        /// <summary>
        /// Left empty; rendering goes through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime) {
        }

        public override void draw_sub() {
            draw_ramber_EX();
        }

        //モデルを描画してエフェクトも用意
        protected void draw_ramber_EX() {
            for (int i = 0; i < MAX; i++) {
                if (flg[i]) {
                    foreach (ModelMesh mesh in mod[i].Meshes) {
                        foreach (ModelMeshPart part in mesh.MeshParts) {
                            // Pass 1 is the default; parts whose EmissiveColor vector has a length
                            // over 1 switch to pass 0.
                            int tmp_ef_mode = 1;
                            //発光材質適用なしのエフェクト
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f) {
                                tmp_ef_mode = 0;
                            }
                            // Effect and pass Begin are closed in reverse order at the end of this
                            // loop body.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[tmp_ef_mode].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;


                            //エフェクトを適用(パラメーターの設定)
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1.0f);


                            Matrix tmp_mat_world = Matrix.Identity;
                            Matrix world_inv = Matrix.Identity;
                            // XNA multiplies row vectors, so the product applies left to right:
                            // scale, the gun's own X/Y/Z roll, the craft's X/Y/Z roll, then
                            // translation.
                            tmp_mat_world *= Matrix.CreateScale(scale[i]);
                            tmp_mat_world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            tmp_mat_world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            tmp_mat_world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            tmp_mat_world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            tmp_mat_world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            tmp_mat_world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Taken before translation, so world_inv undoes only scale and
                            // rotation.
                            world_inv = Matrix.Invert(tmp_mat_world);
                            tmp_mat_world *= Matrix.CreateTranslation(pos[i]);

                            part.Effect.Parameters["World"].SetValue(tmp_mat_world);

                            set_effect_paramater_Lumber_i(part, world_inv);

                            // Parameters set after the pass began must be committed before the
                            // draw call sees them.
                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                part.BaseVertex,
                                0,
                                part.NumVertices,
                                part.StartIndex,
                                part.PrimitiveCount
                            );

                            part.Effect.CurrentTechnique.Passes[tmp_ef_mode].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }



    }
}
