/*
 * Drives a pod attached to the player ship that fires a costly child shot on each press of key bit
 * 0x4, with a cooldown. The constructor sets up one pod and registers a jiki_pod_14_shot
 * component. move counts up shot_timer, turns the key into a press edge and fires from the pod's
 * position when item_cost(500) succeeds. It also keeps the pod on the ship. Damage checks go only
 * through the child shot, scaled by resistance, and the model is drawn through draw_sub.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class POD_14 :POD_BASE
    {
        //自機の数
        private const int JIKI_MAX = 1;
        //モデル数
        private const int MOD_MAX = 1;

        private All_effect all_e;

        //子ポッド
        private jiki_pod_14_shot shot01;
        /// <summary>
        /// Key state from the previous frame, so holding the key fires at most once.
        /// </summary>
        private bool pushed_key;
        /// <summary>
        /// Frames since the last attempt to fire, capped at 30. It starts at the default 0, so the
        /// first shot needs 15 frames alive.
        /// </summary>
        private float shot_timer;

        private Vector3[] scale_def = new Vector3[JIKI_MAX];
         public POD_14(Game game,
            EYE_STATE E,
            All_effect AL,
            int Random_Seed)
            :base(game,E,JIKI_MAX,MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_pod_14";

            for (int i = 0; i < MAX; i++)
            {
                //自機のHP
                HP[i] = 100.0f;
                //自機の位置
                pos[i] = Vector3.Zero;
                //自機の傾き
                roll[i] = Vector3.Zero;
                //自機の大きさ
                scale[i] = Vector3.One*2;
                //自機の大きさリセット
                scale_def[i] = scale[i];
                //タイマーを0に
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                //当たり判定の設定
                hit_size[i] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }
            gage_k = 0.7f;

            //子ポッド0の追加
            shot01 = new jiki_pod_14_shot(game, E, AL, Random_Seed);
            // Registering the child shot puts it in the game's own update and draw; Dispose below
            // disposes it again.
            game.Components.Add(shot01);
            //描画順
            DrawOrder = 50;
            //移動順
            UpdateOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {

                timer[i]++;

                //生きているなら
                if (all_e.get_jiki_flg())
                {
                    // shot_timer counts only while the ship is alive and stops at 30, since only
                    // the threshold of 15 is tested.
                    if (shot_timer < 30.0f)
                    {
                        shot_timer ++;
                    }
                    if (all_e.get_jiki_flg())
                    {


                        if ((all_e.key.get_key_log(0) & 0x4) == 0x4)
                        {
                            // A shot needs a fresh press and at least 15 frames since the last
                            // attempt. Pressing again 10 frames after firing does nothing, and the
                            // key must then be released and pressed again.
                            if (!pushed_key &&
                                shot_timer >= 15.0f)
                            {
                                // pos[i] here still holds last frame's value, since it is updated
                                // after this block.
                                if (all_e.item_cost(500.0f))
                                {
                                    all_e.se.play_se_shot(1);
                                    shot01.set_obj(pos[i]);                                    
                                }
                                // The cooldown restarts even when the 500 could not be paid, so a
                                // failed attempt also waits 15 frames.
                                shot_timer = 0.0f;
                            }
                            pushed_key = true;
                        }
                        else
                        {
                            pushed_key = false;
                        }

                    }
                    else
                    {
                        action_timer += 2.0f;
                        if (action_timer > 100.0f)
                        {
                            action_timer = 100.0f;
                        }
                    }
                    roll[i] -= new Vector3(0.0f, 0.0f, 0.0f);
                    // The pod's own roll shrinks by a factor of 0.8 each frame toward zero.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0.0f, 0.0f, 0.0f);
                }
                // pl_3 is zero, so pos[i] becomes jiki_pos each frame.
                Vector3 pl_3 = new Vector3(0.0f,0.0f,0.0f);





                pl_3 = Vector3.Transform(pl_3, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + pl_3;
                // The child shot follows the pod every frame, alive or not.
                shot01.set_jiki_pos(pos[i]);



            }
        }

        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float ret = 0.0f;
            


          // Only hits from the child shot count, scaled by the X component of the player's
          // resistance.
          ret += shot01.hit_check_damage(P, H, D);
          ret *= all_e.get_resist().X;

          return ret;
        }

        /// <summary>
        /// Left empty, because rendering goes through draw_sub.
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
                if (flg[i])
                {
                    foreach (ModelMesh Mmesh in mod[i].Meshes)
                    {

                        foreach (ModelMeshPart MMpart in Mmesh.MeshParts)
                        {
                            // Pass 1 by default, pass 0 when the EmissiveColor vector is longer
                            // than 1.
                            int ef_num = 1;
                            if (MMpart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                            {
                                ef_num = 0;
                            }
                            MMpart.Effect.Begin();
                            // ここで0を切り換えれば輪郭線モードに
                            MMpart.Effect.CurrentTechnique.Passes[ef_num].Begin();
                            GraphicsDevice.Vertices[0].SetSource(Mmesh.VertexBuffer, MMpart.StreamOffset, MMpart.VertexStride);
                            GraphicsDevice.VertexDeclaration = MMpart.VertexDeclaration;
                            GraphicsDevice.Indices = Mmesh.IndexBuffer;
                            MMpart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            MMpart.Effect.Parameters["View"].SetValue(eye.get_view());

                            MMpart.Effect.Parameters["alfa"].SetValue(1.0f);

                            Matrix i_matrix = Matrix.Identity;
                            Matrix i_matrix2 = Matrix.Identity;
                            // Scale comes first, then the pod's own roll, then the ship's roll,
                            // with translation added last.
                            i_matrix *= Matrix.CreateScale(scale[i]);
                            i_matrix *= Matrix.CreateRotationX(MathHelper.ToRadians((roll[i].X)));
                            i_matrix *= Matrix.CreateRotationY(MathHelper.ToRadians((roll[i].Y)));
                            i_matrix *= Matrix.CreateRotationZ(MathHelper.ToRadians((roll[i].Z)));

                            i_matrix *= Matrix.CreateRotationX(MathHelper.ToRadians((jiki_roll.X)));
                            i_matrix *= Matrix.CreateRotationY(MathHelper.ToRadians((jiki_roll.Y)));
                            i_matrix *= Matrix.CreateRotationZ(MathHelper.ToRadians((jiki_roll.Z)));
                            // This inverse covers only scale and rotation and is passed to
                            // set_effect_paramater_Lumber_i.
                            i_matrix2 = Matrix.Invert(i_matrix);
                            i_matrix *= Matrix.CreateTranslation(pos[i]);


                            MMpart.Effect.Parameters["World"].SetValue(i_matrix);
                            set_effect_paramater_Lumber_i(MMpart, i_matrix2);

                            // Parameters changed after the pass began take effect only after
                            // CommitChanges.
                            MMpart.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                MMpart.BaseVertex, 0, MMpart.NumVertices,
                                MMpart.StartIndex, MMpart.PrimitiveCount);
                            MMpart.Effect.CurrentTechnique.Passes[ef_num].End();
                            MMpart.Effect.End();

                        }
                    }
                }
            }
        }
    }
}
