/*
 * Drives a single pod whose attack lives in a POD_16_shot component, which this class steers
 * through flags. It also forwards placement and ship state to that component. In the first branch,
 * holding the input sets the shot's selected flag from the result of item_cost. The cost is 5 per
 * frame once the shot reports it is set up. An empty flag is raised whenever the item gage falls
 * below 5 and is pushed to the shot every frame. The pod's own roll decays toward zero and its
 * position tracks the ship. draw_sub draws the pod model and then the shot.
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
    class POD_16 :POD_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;

        private Vector3[] scale_def = new Vector3[JIKI_MAX];		// 大きさ固定値

        POD_16_shot shot01;

        /// <summary>
        /// Latches true once the gage reads below 5 while the input is held. It is cleared only on
        /// release or in the else branch.
        /// </summary>
        private bool empty_flg;

        // コンストラクタ
        public POD_16(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            // モデル名ロード
            mod_name[0] = "MODEL/jiki/body/jiki_pod_01";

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
            // Read through get_gage_k.
            gage_k = 1.2f;

            // The shot object is a game component in its own right, so it updates on its own;
            // Dispose below disposes it with the pod.
            shot01 = new POD_16_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot01);

            DrawOrder = 50;
            UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Forwarding keeps the shot's position, roll and active flags in step with the pod's.
        /// </summary>
        public override void set_part(Vector3 P, Vector3 R)
        {
            base.set_part(P, R);
            shot01.set_part(P, R);
        }
        /// <summary>
        /// Deactivates the shot together with the pod.
        /// </summary>
        public override void void_part()
        {
            base.void_part();
            shot01.void_part();
        }

        // 移動処理
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg())
                {
                    if ((all_e.key.get_key_log(0) & 0x004) == 0x004)
                    {

                        // The cost is 0 until shot01.get_set_up() returns true; after that, 5 is
                        // requested every held frame.
                        int j = 0;
                        if (shot01.get_set_up())
                        {
                            j = 5;
                        }

                        // This is checked before the cost is charged. A gage of 4 sets the flag on
                        // this frame even if item_cost then succeeds.
                        if (all_e.get_item_gage() < 5)
                        {
                            empty_flg = true;
                        }


                        // The shot stays selected only on frames where item_cost returns true, so
                        // a failed charge drops the selection at once.
                        if (all_e.item_cost(j))
                        {
                            shot01.set_selected_flg(true);
                        }
                        else
                        {
                            shot01.set_selected_flg(false);
                        }

                    }
                    else
                    {
                        // Releasing the input clears both the empty latch and the shot's
                        // selection.
                        empty_flg = false;
                        shot01.set_selected_flg(false);
                    }
                }
                else
                {
                    // In the else branch the empty latch is cleared and action_timer recovers by 2
                    // per frame up to 100, as in POD_05.
                    empty_flg = false;
                    action_timer += 2;
                    if (action_timer > 100)
                    {
                        action_timer = 100;
                    }
                }
                // Sent every frame, whichever branch ran.
                shot01.set_empty_flg(empty_flg);

                // 機首の向きをもどす
                roll[i] -= new Vector3(0, 0, 0);
                // Subtracting and adding the zero vector leaves a plain 0.8 decay each frame, so a
                // roll of 10 becomes 8, then 6.4, then 5.12.
                roll[i] *= 0.8f;
                roll[i] += new Vector3(0, 0, 0);

                // 機首の位置を戻す
                Vector3 set_pos = new Vector3(0, 0, 0);
                // The offset is zero, so pos[i] equals jiki_pos.
                set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + set_pos;
            }
        }
        /// <summary>
        /// The shot receives the ship state before the base class stores it into jiki_pos and
        /// jiki_roll.
        /// </summary>
        public override void set_jiki_state(Vector3 P, Vector3 R)
        {
            shot01.set_jiki_state(P, R);
            base.set_jiki_state(P, R);
        }

        /// <summary>
        /// Only the shot contributes damage, scaled by the X part of the resist vector.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

            damage += shot01.hit_check(P, H, D);

            damage *= all_e.get_resist().X;

            return damage;
        }
        #region //---  描画 ---//

        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// The shot's draw_sub runs after the pod model, so it draws on top in submission order.
        /// </summary>
        public override void draw_sub()
        {
            // モデルの表示
            draw_ramber_EX();

            // 球体表示
            shot01.draw_sub();
        }


        /// <summary>
        /// Same as the base draw loop but per instance, and with the ship's roll added. It indexes
        /// mod[i] by instance, which holds because JIKI_MAX and MOD_MAX are both 1.
        /// </summary>
        protected void draw_ramber_EX()
        {
                for (int i = 0; i < MAX; i++)
                {
                    if (flg[i])
                    {
                        // モデルに描かれているすべてのメッシュについて順に処理を行う。
                        foreach (ModelMesh mesh in mod[i].Meshes)
                        {
                            // モデルが持つテクスチャのリストからテクスチャを取得して適応
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                // effectの呼び出し
                                int pass = 1;
                                // A part whose EmissiveColor has a nonzero color (w = 1 from
                                // LoadContent) uses pass 0; otherwise pass 1.
                                if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                                {
                                    pass = 0;
                                }

                                // effectの開始

                                part.Effect.Begin();
                                part.Effect.CurrentTechnique.Passes[pass].Begin();

                                GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                                GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                                GraphicsDevice.Indices = mesh.IndexBuffer;


                                part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                part.Effect.Parameters["View"].SetValue(eye.get_view());
                                part.Effect.Parameters["alfa"].SetValue(1.0f);
                                

                                Matrix world = Matrix.Identity;
                                Matrix WI = Matrix.Identity;

	                            // スケール行列×回転行列×平行移動行列の順に掛ける
	                            world *= Matrix.CreateScale(scale[i]);
	                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
	                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
	                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                                // 自機の向きの反映
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
	                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
	                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                                // Taken before translation so it removes only scale and rotation
                                // when the lighting vectors are moved into model space.
                                WI = Matrix.Invert(world);

                                // 位置の反映
                                world *= Matrix.CreateTranslation(pos[i]);
	                            
	                            // ワールド行列を登録
	                            part.Effect.Parameters["World"].SetValue(world);
                                set_effect_paramater_Lumber_i(part, WI);

                                // Pushes the World and lighting values set inside the active pass.
                                part.Effect.CommitChanges();

	                            // モデルを描画
	                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                                // effect終了
                                part.Effect.CurrentTechnique.Passes[pass].End();
                                part.Effect.End();
                            }
                        }
                    }
                }
        }
        #endregion
    }
}
