/*
 * Controls a single pod that rides on the player ship and fires jiki_pod_06_shot_01 shots. Each
 * frame, move() reads key bit 4. On a fresh press it spends 500 through item_cost and gives shot01
 * a spawn point and angle. It then snaps the pod onto jiki_pos and tells shot01 where the pod is.
 * hit_check routes collision queries to shot01 and scales the result by the resist X factor, while
 * draw_sub renders each visible part from the pod roll, the ship roll and the position.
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
    class POD_06 : POD_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;
        private jiki_pod_06_shot_01 shot01;
        private Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// Remembers whether key bit 4 was down on the previous frame, so a shot fires once per
        /// press rather than on every frame the key is held.
        /// </summary>
        private bool pushed_key;


        public POD_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            //モデルデータ名
            mod_name[0] = "MODEL/jiki/body/jiki_pod_06";


            // Every slot starts at HP 100, at the origin with no roll, scale 2 and flg false; flg
            // is what draw_ramber_EX checks before drawing a slot.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;//HP

                pos[i] = Vector3.Zero;//位置
                roll[i] = Vector3.Zero;//回転
                scale[i] = Vector3.One * 2;//スケール
                scale_def[i] = scale[i];//初期スケール。死んだときビクってなるから直す
                timer[i] = 0;//
                dead_timer[i] = 0;//
                flg[i] = false;//再描画
                //判定用パラメータ
                //判定円をz軸回りに回転して使うので軸がいらない
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);//199だと見た目に合わない//199
            }

            // shot01 is registered as its own game component so it updates and draws itself; this
            // class keeps the reference to feed it positions, query hits and dispose it.
            shot01 = new jiki_pod_06_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot01);
            gage_k = 0.7f;
            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }


        /*========================================*/
        protected override void Dispose(bool disposing)
        {
            // shot01 was created and added to the components by the constructor, so it is disposed
            // here together with the pod.
            shot01.Dispose();
            base.Dispose(disposing);
        }
        /*========================================*/

        protected override void move()
        {


            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;



                //移動


                if (all_e.get_jiki_flg())
                {


                    if (all_e.get_jiki_flg())
                    {
                     
                        // Bit 4 of key log 0 is tested with a mask, so any other set bits in that
                        // entry do not matter.
                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {
                            // Because && short-circuits, item_cost is only called on the first
                            // frame of a press, so holding the key neither fires nor charges
                            // again; if item_cost returns false no shot is made, yet pushed_key
                            // still latches and the player must release and press again.
                            if (!pushed_key && all_e.item_cost(500f))
                            {

                               


                                // Spawn offset is 3 units along -Y in the ship's frame, turned by
                                // the ship's Z roll: with jiki_roll.Z = 90 the vector (0,-3,0)
                                // becomes (3,0,0).
                                Vector3 add2 = new Vector3(0, -3, 0);
                                add2 = Vector3.Transform(add2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                all_e.se.play_se_shot(1);
                                // The shot angle is the ship roll turned 180 degrees on Z plus a
                                // random spread; rnd.Next(-30,31) yields -30 to 30 inclusive, so
                                // the added Z angle lies between 150 and 210 degrees.
                                shot01.set_obj(pos[i]+add2, jiki_roll+new Vector3(0,0,180+rnd.Next(-30,31)));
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
                        action_timer += 2;
                        if (action_timer > 100) { action_timer = 100; }
                    }

                   
                          

                    ;
                    roll[i] = roll[i] - new Vector3(0, 0, 0);
                    // Multiplying by 0.8 each frame decays the pod's own roll toward zero, e.g. 10
                    // degrees becomes 8, then 6.4.
                    roll[i] *= 0.8f;
                    roll[i] = roll[i] + new Vector3(0, 0, 0);
                }



                //オフセット位置の取得
                Vector3 add = new Vector3(0, 0, 0);
                // add is the zero vector here, so after the Z rotation the pod sits exactly on
                // jiki_pos; a nonzero add would act as an offset that turns with the ship's Z
                // roll.
                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians( jiki_roll.Z)));


                pos[i] = jiki_pos + add;

               

                //shotにもpod位置教える
                shot01.set_jiki_pos(pos[i]);

            }
        }
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Damage comes only from shot01's hits for the given P, H and D, multiplied by the X
            // component of the resist vector, so a resist X of 0 cancels all damage.
            float s_d = 0;
            s_d += shot01.hit_check_damage(P, H, D);
            s_d *= all_e.get_resist().X;

            return s_d;
        }
        //描画
        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Draw does nothing; the pod is rendered only when draw_sub is called.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX();
        }
        //
        // Rendering ...
        //通常より工程を増やして描くとき用
        protected void draw_ramber_EX()
        {
            //とりあえず真ん中だけ描画
            for (int j = 0; j < MAX; j++)
            {
                // Only slots whose flg is true are drawn.
                if (flg[j])
                {
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            //エミッシブを使っている場合はエミッシブエフェクト用のパスを使うようにする
                            int ef = 1;
                            //エミッシブを使い始めると色が0.4くらい増えるから、それで判定してる
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            { ef = 0; }

                            // エフェクトの設定と描画開始
                            part.Effect.Begin();
                            // Pass 0 is used when EmissiveColor has length above 1, otherwise pass
                            // 1; the same pass index must be ended below before Effect.End so
                            // Begin and End stay paired.
                            part.Effect.CurrentTechnique.Passes[ef].Begin();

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
                            part.Effect.Parameters["alfa"].SetValue(1f); //alfa(0-1)
                        
                            // ワールド行列を作成
                            Matrix world = Matrix.Identity;
                            Matrix invWorld = Matrix.Identity;

                            // 回転行列を作る
                            world *= Matrix.CreateScale(scale[j]);
                            // Multiplication order applies scale first, then the pod's own X, Y
                            // and Z roll, then the ship's X, Y and Z roll, and translation last.
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                            // ワールド行列を作る
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before the translation is added, so it holds
                            // only scale and rotation and is what set_effect_paramater_Lumber_i
                            // receives for the normals.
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


                            // エフェクトの描画終了
                            part.Effect.CurrentTechnique.Passes[ef].End();
                            part.Effect.End();

                        }
                    }


                }



            }

          


        }
    }
}
