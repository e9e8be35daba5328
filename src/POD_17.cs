/*
 * Controls a pod that charges and then fires a fan of four jiki_pod_17_shot_01 shots. A press of
 * key bit 4 latches push_save. While it is latched and the item gage holds at least 250, move()
 * eases the fan angle toward 45 degrees and rail_timer toward 100. Once rail_timer passes 60, the
 * pod fires when shot_start_timer is a multiple of 35, then charges 250 and clears the latch.
 * Otherwise both values decay toward zero. draw_ramber_EX reads the same fan angle and rail_timer
 * to draw the fan parts and fade a part in additively, then restores the destination blend it
 * found.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class POD_17 : POD_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;
        private jiki_pod_17_shot_01 shot01;
        private Vector3[] scale_def = new Vector3[JIKI_MAX];
        /// <summary>
        /// Half-width of the fan in degrees on Z; shots and the drawn fan parts sit at -1, -0.5,
        /// 0.5 and 1 times this value.
        /// </summary>
        private Vector3 shot_rance_roll;
        /// <summary>
        /// Charge level eased toward 100 while charging; above 60 shots may fire, and drawing uses
        /// rail_timer/100 as a fade and size factor.
        /// </summary>
        private float rail_timer;
       

        /// <summary>
        /// Frame counter tested with % 35; it is 10 after a normal release and 0 after the ship
        /// flag goes off, which changes how soon the first volley comes.
        /// </summary>
        private float shot_start_timer = 10;
        /// <summary>
        /// Latch set by a press of key bit 4; one press keeps the charge going after the key is
        /// released, until a volley fires or the gage falls below the cost.
        /// </summary>
        private bool push_save;



        public POD_17(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E,JIKI_MAX ,MOD_MAX, Random_Seed)
        {
            all_e = AL;
            //モデルデータ名
            mod_name[0] = "MODEL/jiki/body/jiki_pod_17";


            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;//HP

                pos[i] = Vector3.Zero;//位置
                roll[i] = Vector3.Zero;//回転
                scale[i] = Vector3.One*2;//スケール
                scale_def[i] = scale[i];//初期スケール。死んだときビクってなるから直す
                timer[i] = 0;//
                dead_timer[i] = 0;//
                flg[i] = false;//再描画
                //判定用パラメータ
                //判定円をz軸回りに回転して使うので軸がいらない
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);//199だと見た目に合わない//199
            }
            gage_k = 0.8f;

            // shot01 is added to game.Components so it updates and draws on its own; Dispose
            // releases it with the pod.
            shot01 = new jiki_pod_17_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot01);

            shot_rance_roll=Vector3.Zero;

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }


        /*========================================*/
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }
        /*========================================*/
        /*==================================================*/
        public override void set_part(Vector3 P, Vector3 R)
        {
            base.set_part(P, R);
        }
        public override void void_part()
        {
            base.void_part();
        }
        protected override void move()
        {


            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                //移動

                if (all_e.get_jiki_flg())
                {
                    // Nothing in this branch clears the latch; only firing, a short gage or the
                    // ship flag going off clear it.
                    if ((all_e.key.get_key_log(0) & 4) == 4)
                    {
                        push_save = true;
                    }

                    if (push_save)
                    {
                        float cost = 250f;
                        // The gage is only compared here and spent once per volley further down,
                        // so a gage that drops under 250 mid-charge stops the charge and drops the
                        // latch.
                        if (all_e.get_item_gage() >= cost)
                        {
                            // Eases the fan angle toward 45 as z = (z - 45) * 0.88 + 45, closing
                            // 12% of the gap per frame: from 0 it goes to 5.4, then about 10.15.
                            shot_rance_roll.Z -= 45;
                            shot_rance_roll.Z *= 0.88f;
                            shot_rance_roll.Z += 45;

                            // Same easing toward 100 at 17% per frame: from 0 it reads 17, 31.11,
                            // 42.82, 52.54, then 60.61, so the threshold of 60 is first passed on
                            // the fifth charging frame.
                            rail_timer -= 100;
                            rail_timer *= 0.83f;//0.95fだと0.1秒ほどかかる
                            rail_timer += 100;
                            if (rail_timer > 60)
                            {


                                // From 10 after a release, the counter needs 25 increments to
                                // reach 35 and fire; from 0 after the ship flag was off, it fires
                                // on the first frame past the threshold. A held key re-latches and
                                // the counter keeps counting, so later volleys come every 35
                                // frames.
                                if (shot_start_timer % 35 == 0)
                                {
                                    // j takes -1, -0.5, 0, 0.5 and 1, and the test below skips the
                                    // value near 0, leaving four shots; at a full 45 degree fan
                                    // their angles are -45, -22.5, 22.5 and 45.
                                    for (float j = -1; j < 1.2f; j += 0.5f)
                                    {
                                        if (!(j > -0.2f&& j < 0.2f))
                                        {
                                            float f = shot_rance_roll.Z * j;
                                            //生成半径に当たる部分
                                            Vector3 rl = jiki_roll;
                                            // X and Y roll are dropped, so the shots inherit only
                                            // the ship's Z roll.
                                            rl.X = 0;
                                            rl.Y = 0;
                                            // (0,-17,0) is turned by the fan angle and then by the
                                            // ship's Z roll, and (0,12,0) turned by the ship's
                                            // roll is added, so each shot starts 17 units from a
                                            // pivot 12 units up the ship's Y axis; with no roll
                                            // and f = 0 that is (0,-5,0) from pos.
                                            Vector3 add2 = new Vector3(0, -17, 0);
                                            add2 = Vector3.Transform(add2, Matrix.CreateRotationZ(MathHelper.ToRadians(f)));
                                            add2 = Vector3.Transform(add2, Matrix.CreateRotationZ(MathHelper.ToRadians(rl.Z)));

                                            Vector3 add1 = new Vector3(0, 12, 0);//12
                                            add1 = Vector3.Transform(add1, Matrix.CreateRotationZ(MathHelper.ToRadians(rl.Z)));

                                            Vector3 PP = pos[i] + add2 + add1;


                                            shot01.set_obj(PP, rl + new Vector3(0, 0, f), 1f, 1f);
                                        }
                                    }
                                    // Cost is charged once per volley, after all four shots have
                                    // been set.
                                    all_e.item_cost(cost);
                                    push_save = false;
                                }

                                shot_start_timer++;
                            }
                        }
                        else
                        {
                            // Gage too low: the fan and the charge decay by 0.9 and 0.95 per frame
                            // and the latch drops, so a new press is needed.
                            shot_rance_roll.Z *= 0.9f;
                            rail_timer *= 0.95f;
                            push_save = false;
                        }

                    }
                    else
                    {
                        // Not latched: the counter goes back to 10 and both values decay, e.g.
                        // rail_timer 100 becomes 95, then 90.25.
                        shot_start_timer = 10;

                        shot_rance_roll.Z *= 0.9f;
                        rail_timer *= 0.95f;

                    }
                }
                else
                {
                    // Ship flag off: the counter is set to 0 so the next charge fires as soon as
                    // it passes 60, and action_timer climbs by 2 per frame up to 100.
                    shot_start_timer = 0;
                    action_timer += 2;
                    if (action_timer > 100) { action_timer = 100; }

                    shot_rance_roll.Z *= 0.9f;
                    rail_timer *= 0.95f;
                    push_save = false;

                    roll[i] = roll[i] - new Vector3(0, 0, 0);
                    // The pod's own roll decays by a factor of 0.8 per frame toward zero.
                    roll[i] *= 0.8f;
                    roll[i] = roll[i] + new Vector3(0, 0, 0);
                }

                //オフセット位置の取得
                Vector3 add = new Vector3(0, 0, 0);
                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians( jiki_roll.Z)));


                // With add being zero, the pod follows jiki_pos exactly.
                pos[i] = jiki_pos + add;

              
            }
        }
        public override void set_jiki_state(Vector3 P, Vector3 R)
        {
            base.set_jiki_state(P, R);
        }
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float s_d = 0;
            // Collision damage uses shot01's hit_check_damage_sord and is scaled by resist X.
            s_d += shot01.hit_check_damage_sord(P, H, D);
            s_d *= all_e.get_resist().X;

            return s_d;
        }
        //描画
        public override void Draw(GameTime gameTime)
        {
        }
        public override void draw_sub()
        {
            draw_ramber_EX();
        }
        //
        // Rendering ...
        //通常より工程を増やして描くとき用
        protected void draw_ramber_EX()
        {

            //描画時に変えるかもしれない部分を記憶しておく
            Microsoft.Xna.Framework.Graphics.Blend bl = GraphicsDevice.RenderState.DestinationBlend;

            //とりあえず真ん中だけ描画
            for (int j = 0; j < MAX; j++)
            {
                // bl holds the destination blend in effect before drawing; parts 0, 2 and 3 draw
                // with it and it is restored after the loop, since the other parts switch to
                // additive Blend.One.
                if (flg[j])
                {
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        // i counts parts within the current mesh and restarts at 0 for each mesh;
                        // the branches below choose how to draw by this index, so the model's part
                        // order decides each part's treatment.
                        int i = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            //エミッシブを使っている場合はエミッシブエフェクト用のパスを使うようにする
                            int pass_no = 1;
                            //エミッシブを使い始めると色が0.4くらい増えるから、それで判定してる
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            { pass_no = 0; }

                            // エフェクトの設定と描画開始
                            part.Effect.Begin();
                            // Pass index chosen from EmissiveColor as in the other pods; the same
                            // index is ended after drawing.
                            part.Effect.CurrentTechnique.Passes[pass_no].Begin();

                            // モデルの描画に必要な頂点バッファ、インデックスバッファ、
                            // 頂点宣言などを描画デバイスへ設定する
                            GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer,
                                part.StreamOffset,
                                part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            // 1 パス目で使用するワールド行列・ビュー行列・
                            // 射影行列をエフェクトへ設定する
                            part.Effect.Parameters["Projection"]
                                .SetValue(eye.get_projection());
                            part.Effect.Parameters["View"]
                                .SetValue(eye.get_view());

                            //色・座標・回転は状況によって変わるからここで設定する

                            if (i == 2 || i == 3)
                            { part.Effect.Parameters["alfa"].SetValue(1f); //alfa(0-1)

                                // Parts 2 and 3 are drawn four times with the saved blend, once
                                // per fan position, using the same k values and near-zero skip as
                                // the shot loop in move().
                                GraphicsDevice.RenderState.DestinationBlend = bl;
                                for (float k = -1; k < 1.2f; k+=0.5f)
                                {
                                    if (!(k>-0.2f&&k<0.2f))
                                    {
                                        // ワールド行列を作成
                                        Matrix world = Matrix.Identity;
                                        Matrix invWorld = Matrix.Identity;

                                        // 回転行列を作る
                                        world *= Matrix.CreateScale(scale[j]);
                                        // Rotating by r and then moving 12 up Y turns the part
                                        // about the local point (0,12,0), the same pivot and angle
                                        // move() uses to place shots, so the drawn fan lines up
                                        // with where shots spawn.
                                        float r = shot_rance_roll.Z * k;
                                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(r));
                                        world *= Matrix.CreateTranslation(new Vector3(0, 12, 0));

                                        // ワールド行列を作る
                                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                                        // ワールド行列を作る
                                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                                        // The inverse excludes the final translation, so it
                                        // carries scale, rotation and the fan offset for the
                                        // normals.
                                        invWorld = Matrix.Invert(world);
                                        // 平行移動行列を作る
                                        world *= Matrix.CreateTranslation(pos[j]);

                                        part.Effect.Parameters["World"]
                                         .SetValue(world);
                                        // 法線の変換に使用する逆行列をエフェクトへ設定する
                                        set_effect_paramater_Lumber_i(part, invWorld);


                                        // エフェクトの設定を描画デバイスに反映する
                                        part.Effect.CommitChanges();
                                        // プリミティブを描画する
                                        GraphicsDevice.DrawIndexedPrimitives(
                                            PrimitiveType.TriangleList,
                                            part.BaseVertex, 0,
                                            part.NumVertices,
                                            part.StartIndex,
                                            part.PrimitiveCount);
                                    }
                                }

                            }





                            else
                            {

                                // Part 0 draws at full alpha with the saved blend.
                                if (i == 0)//タマは0番目
                                {
                                    part.Effect.Parameters["alfa"].SetValue(1f); //alfa(0-1)
                                    GraphicsDevice.RenderState.DestinationBlend = bl;
                                }
                                else
                                { part.Effect.Parameters["alfa"].SetValue(1f * (rail_timer / 100f));
                                // Every other part, besides 2 and 3, fades with rail_timer and
                                // adds onto the screen; at rail_timer 60 its alpha is 0.6.
                                GraphicsDevice.RenderState.DestinationBlend = Blend.One;//加算試し
                                };//通常は1f

                                // ワールド行列を作成
                                Matrix world = Matrix.Identity;
                                // Below, parts other than 0 are scaled by 0.75 + 0.25 * rail_timer
                                // / 100, e.g. 0.9 at rail_timer 60 and 1.0 at 100, while part 0
                                // keeps the base scale.
                                Matrix invWorld = Matrix.Identity;

                                // 回転行列を作る
                                if (i==0) world *= Matrix.CreateScale(scale[j]);
                                else world *= Matrix.CreateScale(scale[j] * (0.75f + 0.25f * (rail_timer / 100f)));

                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                                // ワールド行列を作る
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                                invWorld = Matrix.Invert(world);
                                // 平行移動行列を作る
                                world *= Matrix.CreateTranslation(pos[j]);
                                part.Effect.Parameters["World"]
                                 .SetValue(world);
                                // 法線の変換に使用する逆行列をエフェクトへ設定する
                                set_effect_paramater_Lumber_i(part, invWorld);


                                // エフェクトの設定を描画デバイスに反映する
                                part.Effect.CommitChanges();
                                // プリミティブを描画する
                                GraphicsDevice.DrawIndexedPrimitives(
                                    PrimitiveType.TriangleList,
                                    part.BaseVertex, 0,
                                    part.NumVertices,
                                    part.StartIndex,
                                    part.PrimitiveCount);

                            }

                            // エフェクトの描画終了
                            part.Effect.CurrentTechnique.Passes[pass_no].End();
                            part.Effect.End();

                            // i advances after every part, including parts 2 and 3.
                            i++;

                        }
                    }


                }



            }


            //描画時に変えるかもしれない部分を元に戻す
            GraphicsDevice.RenderState.DestinationBlend = bl;
        }
    }
}
