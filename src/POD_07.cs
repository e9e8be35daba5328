/*
 * Runs a pod that stays on the player craft's position. While the pilot flag is set and the 4 bit
 * of key log 0 is held, it fires a fan of nine shots through its own jiki_pod_07_shot_01
 * component, which needs a full 50-frame cooldown and a successful item_cost(250). move() runs
 * once per frame: it updates the cooldown, the pod_long slide offset and the roll easing, then
 * puts pos back on jiki_pos. draw_ramber_EX reads pod_long so that a mesh's third and later parts
 * slide out while the fire key stays held after a volley. hit_check passes collision tests to the
 * shot component and scales the result by the X component of the resist vector.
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
    class POD_07 : POD_BASE
    {

        // *** 変数
        /// <summary>
        /// POD機体数
        /// </summary>
        const int JIKI_MAX=1;
        /// <summary>
        /// POD機体モデル数
        /// </summary>
        const int MOD_MAX=1;


        /// <summary>
        /// エフェクトなど
        /// </summary>
        All_effect all_e;

        /// <summary>
        /// 主砲
        /// </summary>
        jiki_pod_07_shot_01 shot01;
        /// <summary>
        /// Frames since the last fire attempt, counted up to 50 and held there; a volley needs 50
        /// or more.
        /// </summary>
        float shot_timer;
        /// <summary>
        /// Set to 1 on the frame a volley fires and kept at 1 while the key stays held, 0 once it
        /// is released; while it is 1 the pod_long offset extends.
        /// </summary>
        float shot02_counter;
        /// <summary>
        /// Frames since the fire key was last seen held; reset to 0 on every held frame.
        /// </summary>
        float shot_end_timer;


        /// <summary>
        /// スケールの基準
        /// </summary>
        Vector3[] scale_def=new Vector3[JIKI_MAX];
        /// <summary>
        /// Slide offset in local space for mesh parts after the first two; Y goes from 0 down to
        /// -1.2 while firing and decays back toward zero afterwards.
        /// </summary>
        Vector3 pod_long=Vector3.Zero;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public POD_07(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {

            // Shared effect hub; move and hit_check read the pilot flag, key log, item cost and
            // resist from it.
            all_e = AL;

            //機体モデル読み込み
            mod_name[0] = "MODEL/jiki/body/jiki_pod_07";


            //位置、角度
            for (int j = 0; j < MAX; j++)
            {

                HP[j] = 100f;

                pos[j] = Vector3.Zero;
                roll[j] = Vector3.Zero;
                // The 2.5 base scale is also kept in scale_def, separate from the live scale.
                scale[j] = Vector3.One * 2.5f;
                scale_def[j] = scale[j];
                timer[j] = 0;
                dead_timer[j] = 0f;

                // Pods start inactive; draw_ramber_EX only draws slots whose flg is true.
                flg[j] = false;

                hit_size[j] = new Vector4(0.5f, 0f, 0f, 1f);

            }



            //主砲セット
            shot01 = new jiki_pod_07_shot_01(game,E, AL, Random_Seed);
            // The shot pool is registered as its own game component, so it updates and draws on
            // its own; Dispose below releases it together with the pod.
            game.Components.Add(shot01);

            //ゲージ色
            gage_k = 0.15f;

            // Among game components, lower DrawOrder draws first, so this pod at 50 draws before
            // its shots, which their component sets to 65.
            DrawOrder = 50;
            UpdateOrder = 20;

        }


        /// <summary>
        /// 終了
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The owned shot component is disposed before the base class tears the pod down.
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
                Vector3 P;
                float j;
                if (all_e.get_jiki_flg() == true)
                {
                    // On every frame the pilot flag is set, the pod passes 1 to set_def_add and
                    // -0.2 to set_speed_add.
                    all_e.set_def_add(1f);
                    all_e.set_speed_add(-0.2f);

                    // The cooldown rises by one per frame and stops at 50.
                    if (shot_timer < 50) { shot_timer++; }


                    if (all_e.get_jiki_flg() == true)
                    {

                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {

                            shot_end_timer = 0f;

                            // Holding the key therefore fires once every 50 frames.
                            if (shot_timer >= 50)
                            {

                                // The volley fires only if item_cost(250) succeeds, but shot_timer
                                // is reset below either way, so a failed payment also waits
                                // another 50 frames.
                                if (all_e.item_cost(250) == true)
                                {

                                    all_e.se.play_se_shot(1);

                                    // Muzzle offset of -2.5 on local Y, rotated by the combined Z
                                    // roll of craft and pod so it follows the pod's facing.
                                    P = new Vector3(0f, -2.5f, 0f);
                                    P = Vector3.Transform(P,
                                    Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                                    // j runs over -4 to 4, giving nine shots whose Z angles step
                                    // by 20 degrees, from -80 to +80 around the combined roll.
                                    for (j = -4f; j < 5; j++)
                                    {
                                        shot01.set_obj(pos[i] + P,
                                        jiki_roll + roll[i] + new Vector3(0f, 0f, 20f * j));
                                    }

                                    // Marks the volley so the pod_long offset keeps extending for
                                    // as long as the key stays held.
                                    shot02_counter = 1f;

                                }

                                shot_timer = 0;

                            }

                        }
                        else
                        {
                            // Releasing the key stops the extension at once, so pod_long starts
                            // decaying on this frame.
                            shot02_counter = 0f;

                            shot_end_timer++;
                            if (shot_end_timer > 5) { shot02_counter = 0f; }
                        }


                        if (shot02_counter == 1f)
                        {
                            // Extends by 0.25 per frame: -0.25, -0.5, -0.75, -1.0, then -1.25 is
                            // clamped to -1.2 on the fifth frame.
                            pod_long += new Vector3(0f, -0.25f, 0f);
                            if (pod_long.Y < -1.2f) { pod_long.Y = -1.2f; }
                        }
                        else
                        {
                            // Retracts geometrically, for example from -1.2 to -0.96 and then
                            // -0.768.
                            pod_long *= 0.8f;
                        }

                    }
                    else
                    {
                        shot02_counter = 0f;

                        //中心に停滞
                        action_timer += 2f;
                        if (action_timer > 100f) { action_timer = 100f; }
                    }


                    //角度を戻す
                    roll[i] -= new Vector3(0f, 0f, 0f);
                    // The pod's own roll eases toward zero, keeping 80% of its value each frame.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0f, 0f, 0f);

                }

                P = new Vector3(0f, 0f, 0f);
                P = Vector3.Transform(P,
                Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                // Runs for every slot whether or not the pilot flag is set; rotating a zero vector
                // gives zero, so the pod always sits exactly on jiki_pos.
                pos[i] = jiki_pos + P;


            }

        }



        /// <summary>
        /// 判定
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {

            float R = 0f;

            // The damage reported is what the live shots take from the probe at P with hit size H,
            // multiplied by the X component of get_resist().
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

            // mesh_max counts the parts drawn so far within the current mesh, not meshes.
            int mesh_max;
            int pass;
            Matrix world_mat;
            Matrix world_mat_i;
            Vector3 effect_pos;
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i] == true)
                {

                    //モデルの外枠メッシュを抽出
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {

                        // Reset for each mesh, so parts 0 and 1 of every mesh draw at pos and part
                        // 2 onward take the pod_long offset.
                        mesh_max = 0;

                        //mesh内からエフェクトを取り出す
                        //mesh内にeffectは複数ある。
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            pass = 1;
                            // A part whose EmissiveColor vector is longer than 1 uses pass 0, any
                            // other part uses pass 1; for example (1,1,0,0) has length about 1.41
                            // and takes pass 0.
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
                            // on X, Y and Z; with XNA's row vectors the leftmost matrix applies
                            // first.
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateScale(scale[i]);
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world_mat *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before the translation is added, so it undoes
                            // only scale and rotation; set_effect_paramater_Lumber_i receives it.
                            world_mat_i = Microsoft.Xna.Framework.Matrix.Invert(world_mat);

                            if (mesh_max < 2)
                            {

                                world_mat *= Microsoft.Xna.Framework.Matrix.CreateTranslation(pos[i]);

                            }
                            else
                            {
                                effect_pos = pod_long;
                                // Rotated by the same combined Z angle as the muzzle, so the slide
                                // runs along the pod's facing.
                                effect_pos = Vector3.Transform(effect_pos,
                                Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                                world_mat *= Microsoft.Xna.Framework.Matrix.CreateTranslation(pos[i] + effect_pos);
                            }


                            mesh_max++;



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
