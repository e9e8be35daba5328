/*
 * Runs a pod that sits on the player craft and switches a boost on and off with the 4 bit of key
 * log 0. A press counts only on the first frame the bit is seen down, tracked by pushed_key, so a
 * held key toggles the boost once. Starting the boost costs item_cost(200) and fires a burst
 * effect. Each frame the boost is on, it costs item_cost(2f), adjusts attack and slow values, and
 * spawns two random exhaust particles. The boost ends on the next press or when a per-frame cost
 * fails. The pod also passes its position each frame to a jiki_pod_02_shot_01 component, and
 * forwards hit checks to it, scaled by resist.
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
    class POD_18 : POD_BASE
    {

        // *** 変数
        /// <summary>
        /// POD機体数
        /// </summary>
        const int JIKI_MAX = 1;
        /// <summary>
        /// POD機体モデル数
        /// </summary>
        const int MOD_MAX = 1;


        /// <summary>
        /// エフェクトなど
        /// </summary>
        All_effect all_e;
        /// <summary>
        /// 主砲
        /// </summary>
        jiki_pod_02_shot_01 shot01;

        /// <summary>
        /// ブースト
        /// </summary>
        bool pushed_key;
        /// <summary>
        /// boost_flg holds the boost state across frames; pushed_key above remembers that the key
        /// was down on the last frame, so a held key toggles only once.
        /// </summary>
        bool boost_flg;


        /// <summary>
        /// スケールの基準
        /// </summary>
        Vector3[] scale_def=new Vector3[JIKI_MAX];


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public POD_18(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {

            // Shared effect hub used for the pilot flag, key log, item cost, particle emitters and
            // resist.
            all_e = AL;

            //機体モデル読み込み
            mod_name[0] = "MODEL/jiki/body/jiki_pod_18";


            //位置、角度
            for (int j = 0; j < MAX; j++)
            {

                HP[j] = 100f;

                pos[j] = Vector3.Zero;
                roll[j] = Vector3.Zero;
                // Base scale 2, also kept in scale_def.
                scale[j] = Vector3.One * 2f;
                scale_def[j] = scale[j];
                timer[j] = 0;
                dead_timer[j] = 0f;

                // Starts inactive; draw_ramber_EX skips slots whose flg is false.
                flg[j] = false;

                hit_size[j] = new Vector4(0.5f, 0f, 0f, 1f);

            }


            //ブースト
            boost_flg = false;


            //主砲セット
            shot01 = new jiki_pod_02_shot_01(game, E, AL, Random_Seed);
            // Registered as its own component, so it updates and draws by itself; Dispose releases
            // it before the base class.
            game.Components.Add(shot01);


            //ゲージ色
            gage_k = 0.3f;

            // Among game components, lower DrawOrder and UpdateOrder values run first.
            DrawOrder = 50;
            UpdateOrder = 20;

        }


        /// <summary>
        /// 終了
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }



        /// <summary>
        /// 動き
        /// </summary>
        protected override void move()
        {

            for (int i = 0; i < MAX; i++)
            {

                //フレーム進める
                timer[i]++;


                //パイロット搭乗
                int j;
                float R;
                Vector3 P, J;
                if (all_e.get_jiki_flg() == true)
                {
                    //ブースト

                    if (all_e.get_jiki_flg() == true)
                    {
                        // The 4 bit of key log 0 is the boost button.
                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {
                            // Edge detect: while the key is held, pushed_key is still true from
                            // the last frame, so this branch runs once per press.
                            if (pushed_key == false)
                            {
                                if (boost_flg == false)
                                {
                                    // Starting the boost needs item_cost(200) to succeed; if it
                                    // fails nothing changes, and the next press tries again.
                                    if (all_e.item_cost(200) == true)
                                    {

                                        //噴射口からエフェクト
                                        all_e.bom_ef_3.set_obj(jiki_pos, 40f, 4f, 0.4f, new Vector4(1.5f, 0.1f, 0f, 1f));

                                        //ブースト開始
                                        boost_flg = true;

                                        all_e.se.play_se_shot(1);
                                    }
                                }
                                else
                                {

                                    //ブースト停止
                                    boost_flg = false;

                                }
                            }
                            // Set after the toggle so later frames of the same press are ignored;
                            // it is cleared on the first frame the bit is off.
                            pushed_key = true;
                        }
                        else
                        {
                            pushed_key = false;
                        }

                    }
                    else
                    {
                        //中心に停滞
                        action_timer += 2f;
                        if (action_timer > 100f) { action_timer = 100f; }
                    }


                    //角度を戻す
                    roll[i] -= new Vector3(0f, 0f, 0f);
                    // The pod's own roll eases toward zero, keeping 80% of its value each frame.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0f, 0f, 0f);



                    //ブースト中
                    if (boost_flg == true)
                    {

                        //コスト確認
                        if (all_e.item_cost(2f) == true)
                        {

                            //移動速度落とす
                            all_e.set_atk_add(-0.3f);

                            //スロー
                            all_e.set_slow(0, 6, 3);


                            // Reached only on frames where the per-frame item_cost(2f) succeeds;
                            // when it fails, boost_flg is cleared and the boost ends. Two
                            // particles, j = 0 and j = 1, are spawned per frame.
                            for (j = 0; j < 2; j++)
                            {

                                //エフェクト用
                                R = ((float)rnd.NextDouble() - 0.5f) * 40f;

                                // Emitter point 4 units out, turned by the craft's Z roll and then
                                // by -230 + 100j + R degrees: about -230 for j = 0 and -130 for j
                                // = 1, each jittered by R in [-20, 20).
                                P = new Vector3(0f, 4f, 0f);
                                P = Vector3.Transform(P,
                                Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                P = Vector3.Transform(P,
                                Matrix.CreateRotationZ(MathHelper.ToRadians(-230f + 100 * j + R)));

                                // Particle speed is 0.15 plus 0.015 times a value from 0 to 9, so
                                // 0.15 to 0.285. It points at -205 + 50j + R degrees, about -205
                                // and -155.
                                J = new Vector3(0f, 0.15f + rnd.Next(0, 10) * 0.015f, 0f);
                                J = Vector3.Transform(J,
                                Matrix.CreateRotationZ(MathHelper.ToRadians(-205f + 50 * j + R)));

                                pos[i] = jiki_pos + P;
                                // Particle life is 30 to 59 from 30 + rnd.Next(0, 30); size is 0.2
                                // to 2.0 from 0.2 plus 0 to 9 times 0.2.
                                all_e.bom_ef.set_obj_4(jiki_pos + P,
                                    1, 30 + rnd.Next(0, 30), 0.2f + rnd.Next(0, 10) * 0.2f, 0.01f,
                                    J, new Vector4(1.8f, 0.2f, 0.5f, 1f));

                            }

                        }
                        else
                        {

                            //ブースト停止
                            boost_flg = false;

                        }

                    }


                }

                P = new Vector3(0f, 0f, 0f);
                P = Vector3.Transform(P,
                Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                // Every slot ends the frame on jiki_pos, because rotating a zero vector changes
                // nothing.
                pos[i] = jiki_pos + P;

                // The shot component gets the pod's final position for this frame.
                shot01.set_jiki_pos(pos[i]);

            }

        }



        /// <summary>
        /// 判定
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {

            float R = 0f;

            // Returns the damage the shot component reports for the probe P with size H and value
            // D, times the X component of get_resist().
            R += shot01.hit_check_damage(P, H, D);

            R *= all_e.get_resist().X;

            return R;
        }



        /// <summary>
        /// 描き
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }


        /// <summary>
        /// 描き
        /// </summary>
        public override void draw_sub()
        {

            // Model drawing is done here; the Draw override above is empty.
            draw_ramber_EX();

        }



        /// <summary>
        /// モデル描画
        /// </summary>
        protected void draw_ramber_EX()
        {

            int pass;
            Matrix world_mat;
            Matrix world_mat_i;
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i] == true)
                {

                    //モデルの外枠メッシュを抽出
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {

                        //mesh内からエフェクトを取り出す
                        //mesh内にeffectは複数ある。
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            pass = 1;
                            // An EmissiveColor longer than 1 selects pass 0, otherwise pass 1; for
                            // example (0.5,0.5,0.5,1) has length about 1.32 and takes pass 0.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                pass = 0;
                            }

                            //エフェクト開始
                            part.Effect.Begin();

                            //パスを適用
                            part.Effect.CurrentTechnique.Passes[pass].Begin();

                            //頂点セットなど
                            GraphicsDevice.Vertices[0].SetSource
                            (mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;


                            //シェーダ変数を設定
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f);


                            //変換行列作成
                            world_mat = Microsoft.Xna.Framework.Matrix.Identity;
                            world_mat_i = Microsoft.Xna.Framework.Matrix.Identity;

                            // Order: scale, then the pod roll on X, Y and Z, then the craft roll
                            // on X, Y and Z; with XNA's row vectors the first matrix applies
                            // first.
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateScale(scale[i]);
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Inverse of scale and rotation only, taken before the translation
                            // below, for set_effect_paramater_Lumber_i.
                            world_mat_i = Microsoft.Xna.Framework.Matrix.Invert(world_mat);

                            // Every part is placed at pos; there is no slide offset as in POD_07.
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateTranslation(pos[i]);


                            part.Effect.Parameters["World"].SetValue(world_mat);//ワールド変換行列



                            //パラメータを設定
                            set_effect_paramater_Lumber_i(part, world_mat_i);



                            // Sends the parameters changed after Begin to the device before the
                            // draw call.
                            part.Effect.CommitChanges();//シェーダのパラメータ更新を反映

                            //プリミティブ描画
                            GraphicsDevice.DrawIndexedPrimitives
                                (PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex,
                                part.PrimitiveCount);

                            //Pass終了
                            part.Effect.CurrentTechnique.Passes[pass].End();

                            //エフェクト終了
                            part.Effect.End();

                        }//mesh内からエフェクトを取り出すforの終端

                    }//外枠メッシュforの終端
                }

            }




        }


    }

}
