/*
 * A weapon model that follows the body position jiki_pos, fires paired shots through a
 * jiki_gun_08_shot component while key bit 1 is held, and is drawn only in the deferred pass.
 * move() advances each unit's timer, eases scale and roll toward selected or unselected targets,
 * paces the firing, and finally places each unit relative to jiki_pos using select_timer.
 * hit_check passes a target's position and size to the shot component and scales the summed damage
 * by the resist X factor. Draw is empty; the model appears only when draw_sub runs draw_ramber_EX,
 * which builds each part's world matrix from scale, the unit's own roll and the body's jiki_roll.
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
    class GUN_08:GUN_BASE
    {
        #region (定数)
        const int JIKI_MAX = 1;//player機体の数
        const int MOD_MAX = 1;
        #endregion

        #region (変数)
        All_effect all_e;
        jiki_gun_08_shot shot01;
        float shot_timer = 0;
        /// <summary>
        /// Each unit's starting scale; move() eases scale toward 1.5 times or 1 times this value,
        /// so it must keep the value the constructor gives it.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        #endregion







        #region (コンストラクタ)
        /// <summary>
        /// JIKI_MAX and MOD_MAX are passed to the base constructor; the loop below then fills the
        /// arrays for MAX units.
        /// </summary>
        public GUN_08(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            //使用モデル名の格納
            mod_name[0] = "MODEL/jiki/body/jiki_gun_08";
            //操作キャラクタの初期化
            for (int i = 0; i < MAX; i++)
            {
                // Every unit starts with flg false, at the origin and at scale 2; flg gates
                // drawing in draw_ramber_EX.
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2.0f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);//半径,ブースト,決め,仕様禁止
            }

            //弾登録
            shot01 = new jiki_gun_08_shot(game, E, AL, Random_Seed);
            // Adding the shot component to Game.Components lets the game update and draw it by
            // itself; this class still disposes it in Dispose.
            this.Game.Components.Add(shot01);


            //基本設定事項


            this.DrawOrder = 50;//書き込み順
            base.UpdateOrder = 20;//更新順
        }
        #endregion

        #region (破棄)
        protected override void Dispose(bool disposing)
        {
            // The shot component is disposed before the base so it is released along with this
            // part.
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
                    // In the selected branch the part grows to 1.5 times its default scale, its
                    // roll settles at zero, and it can fire.
                    if (selected_flg == true)
                    {
                        // select_timer rises 10 per call, so it goes from 0 to the cap of 100 in
                        // 10 calls; the unselected branch lowers it by 2, so the drop back takes
                        // 50 calls.
                        select_timer += 10;
                        if (select_timer > 100) { select_timer = 100; }

                        // Bit 1 of key log 0 is the fire input for this part.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            action_timer-=5;
                            if(action_timer<0)
                            {
                                action_timer=0;
                            }
                            //弾発射
                            shot_timer++;
                            // shot_timer is reset to 0 on release, so while the key is held a
                            // volley fires on the 4th, 8th, 12th call and so on.
                            if (shot_timer % 4 == 0)
                            {
                                all_e.se.play_se_shot(2);
                                //弾の初期位置
                                Vector3 add_p01;
                                add_p01 = new Vector3(0f, 3f,0f);
                                // The muzzle offset (0,3,0) is rotated about Z by the body angle;
                                // with jiki_roll.Z at 90 degrees it becomes (-3,0,0).
                                add_p01 = Vector3.Transform(add_p01, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                // Each volley goes through both set_obj and set_obj_2 with the
                                // same origin and angle.
                                shot01.set_obj(pos[i] + add_p01, jiki_roll);
                                shot01.set_obj_2(pos[i] + add_p01, jiki_roll);
                                


                            }
                        }
                        else
                        {
                            // While the key is released action_timer recovers by 2 per call, and
                            // while firing it drops by 5; both directions are clamped to 0..100.
                            action_timer+=2;
                            if (action_timer > 100) { action_timer = 100; }
                            //ショットタイマーを０に戻す
                            shot_timer = 0;
                        }


                        //降りた時に大きく
                        scale[i] -= scale_def[i] * 1.5f;
                        // This easing computes target + (value - target) * 0.8, so 20% of the gap
                        // closes each call: from 2 toward 3 the scale goes 2, 2.2, 2.36.
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;
                        //機首角
                        roll[i] -= new Vector3(0, 0, 0);
                        // With a zero target the same easing simply decays the roll by 20% per
                        // call.
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);
                    }
                    else
                    {
                        select_timer-=2;
                        if (select_timer < 0) { select_timer = 0; }

                        // When unselected, the scale eases back to scale_def itself.
                        scale[i] -= scale_def[i] * 1;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1;
                        //機首角
                        roll[i] -= new Vector3(-160, 0, 0);
                        // When unselected, the roll eases toward -160 degrees about X with the
                        // same 0.8 factor.
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0, 0);
                    }
                }
                // This block runs even when get_jiki_flg is false, so each unit keeps following
                // jiki_pos while it cannot be controlled.
                Vector3 add_p;
                add_p = new Vector3(0f, -1f, 0f);
                // The offset (0,-1,0) is rotated by the body's Z angle, so the part hangs below
                // the body along its rotated axis.
                add_p = Vector3.Transform(add_p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                // At select_timer 100 the offset is zero and the part sits exactly on jiki_pos; at
                // 0 it sits a full unit away.
                add_p *= (100 - select_timer) / 100;
                pos[i] = jiki_pos + add_p;
            }

        }
        #endregion

        #region (ヒットチェック)
        //敵に与えるダメージを決定
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Only shot01 deals damage; the part's own body adds nothing.
            float d = 0;
            d += shot01.hit_check_damage(P, H, D);
            // The damage from all shots is multiplied by the X component of get_resist() before it
            // is returned.
            d *= all_e.get_resist().X;
            return d;
        }
        #endregion

        #region (描画)
        /// <summary>
        /// Left empty so the model is not drawn twice; it is drawn only when draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //描画は遅延描画で行う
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
        /// Each part is drawn with the effect's current technique, using either pass 0 or pass 1 of
        /// it.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int j = 0; j < MAX; j++)
            {
                // Units whose flg is false are skipped entirely.
                if (flg[j] == true)//生成されていたら
                {
                    //描画
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {

                        // モデルメッシュ中の全てのパーツが描画対象

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            int pass = 1;
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0, and
                            // all other parts use pass 1.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1) { pass = 0; }//自己発光が1を超える物には、lumber描画
                            //エフェクト開始
                            part.Effect.Begin();
                            // The device buffers and effect parameters below are set after the
                            // pass begins, which is why CommitChanges is needed before the draw
                            // call.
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

                            // alfa is set to 1 on every part, so the model is drawn fully opaque.
                            part.Effect.Parameters["alfa"].SetValue(1);

                            //描画
                            //ワールド行列の計算
                            Matrix world, invert_world;
                            world = Matrix.Identity;
                            invert_world = Matrix.Identity;
                            //計算

                            //移動
                            world *= Matrix.CreateScale(scale[j]);
                            // XNA uses row vectors, so the model is scaled first, then turned by
                            // its own roll (X, then Y, then Z), then by the body's jiki_roll, and
                            // only then moved.
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before the translation, so it undoes only scale
                            // and rotation; set_effect_paramater_Lumber_i receives that matrix.
                            invert_world = Matrix.Invert(world);//逆行列
                            world *= Matrix.CreateTranslation(pos[j]);
                            //各種登録
                            part.Effect.Parameters["World"].SetValue(world);
                            set_effect_paramater_Lumber_i(part, invert_world);//その他エフェクト設定

                            // This pushes the World matrix and the parameters set inside the pass
                            // to the device before drawing.
                            part.Effect.CommitChanges();

                            // モデルメッシュパーツの描画
                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount
                            );
                            //描画終了
                            part.Effect.CurrentTechnique.Passes[pass].End();
                            // The pass must end before the effect itself ends, mirroring the order
                            // in which they began.
                            part.Effect.End();
                        }
                    }
                }


            }



        }
        #endregion


    }
}
