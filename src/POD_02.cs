/*
 * A pod model that sits on jiki_pos and, on a fresh press of key bit 4, spends 250 through
 * all_e.item_cost to launch one shot from a jiki_pod_02_shot_01 component, with at least 15 update
 * calls between attempts. move() advances each unit's timer and the cooldown, runs the press-edge
 * check, eases roll toward zero, then places the unit and passes its position to the shot
 * component on every call. hit_check sums the shot component's damage against a target and scales
 * it by the resist X factor. Drawing happens only through draw_sub, which renders each active
 * unit's mesh parts using scale, the unit's own roll and the body roll.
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
    class POD_02:POD_BASE
    {
        #region (定数)
        const int JIKI_MAX = 1;//player機体の数
        const int MOD_MAX = 1;
        #endregion

        #region (変数)
        All_effect all_e;
        jiki_pod_02_shot_01 shot01;
        /// <summary>
        /// Records whether bit 4 was held on the previous call, so holding the key fires at most
        /// once until it is released.
        /// </summary>
        bool pushed_key=false;
        /// <summary>
        /// Counts calls since the last firing attempt; it is capped at 30 and an attempt needs at
        /// least 15.
        /// </summary>
        float shot_timer = 0;
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        #endregion







        #region (コンストラクタ)
        /// <summary>
        /// The base receives the unit and model counts; the loop below fills the arrays for MAX
        /// units.
        /// </summary>
        public POD_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed): base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            //使用モデル名の格納
            mod_name[0] = "MODEL/jiki/body/jiki_pod_02";
            //操作キャラクタの初期化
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
                // Units start inactive with flg false, so draw_ramber_EX skips them until flg is
                // set.
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);//半径,ブースト,決め,仕様禁止
            }

            //弾登録
            shot01 = new jiki_pod_02_shot_01(game, E, AL, Random_Seed);
            // Registered with the game so the shot component updates and draws by itself; Dispose
            // here releases it.
            this.Game.Components.Add(shot01);



            gage_k = 1;
            this.DrawOrder = 50;//書き込み順
            base.UpdateOrder = 20;//更新順
        }
        #endregion

        #region (破棄)
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose(); //ショットを破棄
            base.Dispose(disposing);
        }
        #endregion

        #region (操作処理)
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                //タイマー
                timer[i]++;

                //移動
                if (all_e.get_jiki_flg() == true)//操作できるならば
                {
                    // The cap keeps the counter bounded while the pod is idle, and 30 stays above
                    // the threshold of 15.
                    if(shot_timer<30)
                    {
                        shot_timer++;
                    }

                    if (all_e.get_jiki_flg() == true)//操作できるならば
                    {
                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {
                            // For example, after a shot the key is released and pressed again 10
                            // calls later: nothing fires, and pushed_key still becomes true, so
                            // the key must be released and pressed again once the wait is over.
                            if (pushed_key == false && shot_timer >= 15)
                            {
                                // The cost is 2.5f * 100 = 250; the shot and its sound happen only
                                // if item_cost reports that the cost was paid.
                                if (all_e.item_cost(2.5f * 100) == true)//アイテムコストを消費できれば
                                {
                                    all_e.se.play_se_shot(1);
                                    shot01.set_obj(pos[i]);//弾発射
                                }
                                // The counter is reset even when the cost is refused, so a refused
                                // attempt also starts the 15-call wait.
                                shot_timer = 0;
                            }
                            // This is set on every call while the key is held, whether or not
                            // anything fired.
                            pushed_key = true;
                        }
                        else
                        {
                            // Releasing the key re-arms the edge check.
                            pushed_key = false;
                        }
                    }
                    else
                    {
                        action_timer+=2;
                        if (action_timer > 100) { action_timer = 100; }
                    }

                    //機首角
                    roll[i] -= new Vector3(0, 0, 0);
                    // Roll eases toward zero, losing 20% per call.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0, 0, 0);
                }
                Vector3 add_p;
                add_p = new Vector3(0f, 0f, 0f);
                add_p = Vector3.Transform(add_p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                // add_p is the zero vector, so after rotation it is still zero and each unit sits
                // exactly on jiki_pos.
                pos[i] = jiki_pos + add_p;
                // The shot component receives the pod position on every call, including calls
                // where the body cannot be controlled.
                shot01.set_jiki_pos(pos[i]);
            }

        }
        #endregion




        #region (ヒットチェック)
        //敵に与えるダメージを決定
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float d = 0;
            // The result is only the shot component's damage for target position P, size H and
            // value D.
            d += shot01.hit_check_damage(P, H, D);
            // The total is multiplied by the X component of get_resist().
            d *= all_e.get_resist().X;
            return d;
        }
        #endregion

        #region (描画)
        /// <summary>
        /// Empty so the pod is not drawn in the normal pass; draw_sub draws it instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
        #endregion

        #region (遅延描画)
        public override void draw_sub()
        {
            draw_ramber_EX();//明暗付きの描画
        }
        #endregion


        #region (明暗付き 3D描画)
        /// <summary>
        /// For each active unit, every mesh part is drawn with one pass of the effect's current
        /// technique.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int j = 0; j < MAX; j++)
            {
                if (flg[j] == true)//生成されていたら
                {
                    //描画
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {

                        // モデルメッシュ中の全てのパーツが描画対象

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            int pass = 1;
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0; all
                            // others use pass 1.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1) { pass = 0; }//自己発光が1を超える物には、lumber描画
                            //エフェクト開始
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[pass].Begin();

                            // ピクセルシェーダとシェーダ定数を、Direct3Dデバイスにセットする
                            //	（このメッシュにアタッチされているシェーダでだけ描画が行われる）

                            //モデルメッシュ中の各ポリゴンの頂点列の設定
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            //各ポリゴンを構成する頂点の配置方法を決める
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            //モデルメッシュ中の各ポリゴンのインデックスバッファを設定
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            // シェーダへ各種パラメータを登録（設定）
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());



                            // alfa 1 draws the pod fully opaque.
                            part.Effect.Parameters["alfa"].SetValue(1);

                            //描画
                            //ワールド行列の計算
                            Matrix world, invert_world;
                            world = Matrix.Identity;
                            invert_world = Matrix.Identity;
                            //計算

                            //移動
                            world *= Matrix.CreateScale(scale[j]);
                            // With row vectors the order is scale, then the unit's own X/Y/Z roll,
                            // then the body's jiki_roll, then the translation.
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // Inverted before the translation, so set_effect_paramater_Lumber_i
                            // gets the inverse of scale and rotation only.
                            invert_world = Matrix.Invert(world);//逆行列
                            world *= Matrix.CreateTranslation(pos[j]);
                            //各種登録
                            part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(part, invert_world);//その他エフェクト設定

                            // Parameters were changed after the pass began, so they must be
                            // committed before DrawIndexedPrimitives.
                            part.Effect.CommitChanges();

                            // モデルメッシュパーツの描画
                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount
                            );
                            //描画終了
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
