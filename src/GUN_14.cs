/*
 * Runs a gun body that fires one jiki_gun_14_shot when the fire bit is held and more than 60
 * frames have passed, then recoils and slides back into place. move advances the shot timer and
 * recoil counter, and eases scale and roll toward targets chosen by selected_flg. It then places
 * the gun from select_timer and shot_nock. The shot component is registered in Game.Components by
 * the constructor, and hit_check forwards to it. Rendering goes through draw_sub, since Draw is
 * left empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace jalvaNex
{
    /// <summary>
    /// One instance (JIKI_MAX = 1) with one model; the per-instance arrays are inherited and
    /// indexed by the loop variable.
    /// </summary>
    class GUN_14 : GUN_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        // 各要素への参照=========================
        All_effect all_e;
        jiki_gun_14_shot shot01;
        /// <summary>
        /// Minimum frames between shots and also the recoil length; a shot fires once shot_timer
        /// exceeds it, on the 61st frame.
        /// </summary>
        float shot_deray = 60; // 発射間隔
        //============================================
        //クラス特有内部変数====================
        float shot_timer;
        /// <summary>
        /// Recoil counter: set to shot_deray on firing, it falls 1 per frame to 0 and pushes the
        /// gun back by shot_nock/shot_deray units.
        /// </summary>
        float shot_nock;

        /// <summary>
        /// Starting scale per instance, used as the base for the eased scale targets.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        //==========================================

        // 自機に現れるガンの初期化 あと移動速度
        public GUN_14(Game game, EYE_STATE E, All_effect AL
                , int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            // クラスから参照する用
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_14";

            for (int i = 0; i < MAX; i++)
            {
                //HP設定 耐久力
                HP[i] = 100;
                //位置と角度
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                //画像と当たり判定の大きさ
                scale[i] = Vector3.One * 1.5f;
                scale_def[i] = scale[i];
                // タイマーなど用
                timer[i] = 0;
                dead_timer[i] = 0;
                //これがfalseなら破壊エフェクトが出たりする
                flg[i] = false;
                //当たり判定
                hit_size[i] = new Vector4(0.5f, 0, 0, 1.0f);
            }

            // Adding the shot to Game.Components lets the Game drive it; Dispose releases it
            // before the base.
            shot01 = new jiki_gun_14_shot(game, E, all_e, Random_Seed);
            this.Game.Components.Add(shot01);

            base.DrawOrder = 50; //小さいほうからDraw()が呼ばれる
            base.UpdateOrder = 20; //小さいほうから処理される
        }
        protected override void Dispose(bool disposing)
        {
            // 要素の破棄
            shot01.Dispose();

            base.Dispose(disposing);
        }
        // 移動と発射
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i] += 1;

                // shot_timer counts every live frame, selected or not, so a gun idle for over 60
                // frames fires on the first held frame.
                if (all_e.get_jiki_flg())
                {
                    // 自機が生きているときのみする
                    shot_timer += 1;

                    // Decremented before the firing check, so on a firing frame the recoil starts
                    // at its full 60.
                    shot_nock -= 1;
                    if (shot_nock < 0)
                    {
                        shot_nock = 0;
                    }
                    if (selected_flg)
                    {
                        select_timer += 10;
                        if (select_timer > 100)
                        {
                            select_timer = 100;
                        }
                        // Fire input is bit 0 of get_key_log(0); holding it drains action_timer by
                        // 5 per frame.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            // 行動ゲージを減らす
                            action_timer -= 5;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            // 発射間隔を過ぎたら自機の向きに合わせて発射
                            if (shot_timer > shot_deray)
                            {
                                // Restarting from 0 puts the next shot 61 frames later.
                                shot_timer = 0;
                                all_e.se.play_se_shot(4);
                                Vector3 del_pos;
                                // The spawn point is 4 units along Y from the gun, turned by
                                // jiki_roll.Z; the shot also receives jiki_roll.
                                del_pos = new Vector3(0, 4, 0);
                                del_pos = Vector3.Transform(del_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                shot01.set_obj(pos[i] + del_pos, jiki_roll);
                                shot_nock = shot_deray;
                            }
                        }
                        else
                        {
                            // 行動ゲージを増やす
                            action_timer += 2;
                            // Refill is 2 per released frame, kept within 0..100.
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                        }
                        // 拡大
                        scale[i] -= (scale_def[i] * 1.8f);
                        scale[i] *= 0.8f;
                        scale[i] += (scale_def[i] * 1.8f);
                        // ロール
                        roll[i] -= new Vector3(0f, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0, 0);
                    }
                    else
                    {
                        // 選ばれてないときはゲージを溜める
                        select_timer -= 2;
                        // Unselected, select_timer falls 2 per frame to 0.
                        if (select_timer < 0)
                        {
                            select_timer = 0;
                        }
                        // 拡大
                        scale[i] -= (scale_def[i] * 1f);
                        scale[i] *= 0.8f;
                        scale[i] += (scale_def[i] * 1f);
                        // ロール
                        roll[i] -= new Vector3(-160, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160f, 0, 0);
                    }
                }

                // Both offsets point along the body's -Y turned by jiki_roll.Z. del_p is (100 -
                // select_timer)/100 units: 0 when fully selected, 1 when not. del_p2 is
                // shot_nock/shot_deray units of recoil, so 30 frames after a shot it is 0.5.
                Vector3 del_p; // 本体からの距離を算出
                del_p = new Vector3(0, -1, 0);
                del_p = Vector3.Transform(del_p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                del_p *= (float)(100 - select_timer) / 100f;
                Vector3 del_p2;
                del_p2 = new Vector3(0, -1, 0);
                del_p2 = Vector3.Transform(del_p2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                del_p2 *= shot_nock/shot_deray;
                pos[i] = jiki_pos + del_p + del_p2;
            }
        }
        /// <summary>
        /// Returns only the shots' damage to the enemy at P with hit shape H and attack D, scaled
        /// by the X of get_resist().
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D) //敵の場所・敵当たり判定・敵攻撃力
        {
            float damage = 0;
            damage += shot01.hit_check_damage(P, H, D);

            damage *= (all_e.get_resist().X);
            return damage;
        }
        //描画============
        public override void Draw(GameTime gameTime)
        {

        }

        //描画======================
        public override void draw_sub()
        {
            // Draw is empty, so the model is rendered only through this call.
            draw_ramber_EX();
        }
        /// <summary>
        /// Draws each live instance part by part with no heat tint and no spin.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int j = 0; j < MAX; j++)
            {
                if (flg[j])
                {
                    foreach (ModelMesh mesh in mod[j].Meshes)
                    {
                        //カメラと、ディレクショナルライト
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            // Pass 1 is the default; parts whose EmissiveColor has length above 1
                            // use pass 0, and their color is left unchanged.
                            int pass = 1;
                            // 発光する板ポリは別パスで描く
                            if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f) //発光や輝度が1以上の物体
                            {
                                pass = 0;
                            }
                            // Effect and pass are opened here and closed in reverse order after
                            // the draw.
                            meshPart.Effect.Begin();
                            meshPart.Effect.CurrentTechnique.Passes[pass].Begin();
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                meshPart.StreamOffset, meshPart.VertexStride);
                            GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            meshPart.Effect.Parameters["Projection"].SetValue//射影行列
                                (eye.get_projection());
                            meshPart.Effect.Parameters["View"].SetValue//カメラ行列
                                (eye.get_view());

                            meshPart.Effect.Parameters["alfa"].SetValue//透
                                (1f);
                            Matrix World, NRM;
                            World = Matrix.Identity;
                            NRM = Matrix.Identity;

                            // Transforms apply left to right: scale, local roll, the body's roll,
                            // and translation last.
                            World *= Matrix.CreateScale(scale[j]);
                            World *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[j].X));
                            World *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[j].Y));
                            World *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[j].Z));

                            World *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            World *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            World *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            //http://msdn.microsoft.com/ja-jp/library/microsoft.xna.framework.vector3.aspx
                            NRM = Matrix.Invert(World);
                            World *= Matrix.CreateTranslation(pos[j]);

                            meshPart.Effect.Parameters["World"].SetValue
                                (World);

                            set_effect_paramater_Lumber_i(meshPart, NRM);

                            // Parameters were set after the pass began, so they must be committed
                            // before drawing.
                            meshPart.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0, meshPart.NumVertices,
                                meshPart.StartIndex, meshPart.PrimitiveCount);

                            meshPart.Effect.CurrentTechnique.Passes[pass].End();
                            meshPart.Effect.End();
                        }
                    }
                }//if (...alive) end
            }
            //============================================
        }
    }
}
