/*
 * Runs a gun body that spins up three barrels while the fire bit is held, fires three-shot bursts
 * through a jiki_gun_03_shot_01 component, and builds heat that tints its glowing parts. move
 * slides the gun to an offset from jiki_pos set by select_timer. It eases scale and roll toward
 * targets chosen by selected_flg, and updates the spin, heat and action_timer gauge. The shot
 * component is added to Game.Components in the constructor, and hit_check forwards to it. draw_sub
 * renders the model using gat_roll and heat written by move, and divides by over_heat, which is
 * only set (to 360) inside move.
 */
using System;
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
    /// One instance (JIKI_MAX = 1) with one model; pos, roll, scale, flg and the other per-instance
    /// arrays are inherited and indexed by the loop variable in move and draw_ramber_EX.
    /// </summary>
    class GUN_03 : GUN_BASE
    {
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        // 各要素への参照=========================
        All_effect all_e;
        /// <summary>
        /// Separate component that owns the bullets; this gun only spawns them with set_obj and
        /// asks them for damage with hit_check_damage.
        /// </summary>
        jiki_gun_03_shot_01 shot01;

        //============================================
        //クラス特有内部変数====================
        float shot_timer;
        //マシンガン回転
        float gat_roll;
        /// <summary>
        /// Degrees added to gat_roll each frame; it accelerates toward 120 while firing, falls by
        /// 0.9 per released frame and by 0.8 per unselected frame.
        /// </summary>
        float gat_roll_speed;
        // 内部温度
        float heat;
        /// <summary>
        /// Ceiling for heat; it stays 0 until move first runs.
        /// </summary>
        float over_heat;
        //ロードが終わっているか
        bool charge_se_flg;
        
        /// <summary>
        /// Starting scale per instance, used as the base for the eased scale targets in move.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        //==========================================

        // 自機に現れるガンの初期化 あと移動速度
        public GUN_03(Game game, EYE_STATE E, All_effect AL
                , int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            // クラスから参照する用
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_gun_03";

            for (int i = 0; i < MAX; i++)
            {
                //HP設定 耐久力
                HP[i] = 100;
                //位置と角度
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                //画像と当たり判定の大きさ
                scale[i] = Vector3.One * 2f;
                scale_def[i] = scale[i];
                // タイマーなど用
                timer[i] = 0;
                dead_timer[i] = 0;
                //これがfalseなら破壊エフェクトが出たりする
                flg[i] = false;
                //当たり判定
                hit_size[i] = new Vector4(0.5f, 0, 0, 1.0f);
            }
            // Spin, heat and sound flag start at rest, so the first hold needs a spin-up before
            // anything fires.
            gat_roll = 0;
            gat_roll_speed = 0;
            over_heat = 0;
            heat = 0;
            charge_se_flg = false;

            // Adding the shot to Game.Components lets the Game drive it alongside this gun;
            // Dispose releases it before the base.
            shot01 = new jiki_gun_03_shot_01(game, E, all_e, Random_Seed);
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
            // Heat is clamped to this and divided by it, so 1 - heat/over_heat runs from 1 when
            // cold to 0 at 360.
            over_heat = 360;
            for (int i = 0; i < MAX; i++)
            {
                timer[i] += 1;

                // When the body is not alive only heat is cleared; the position update at the end
                // of the loop still runs.
                if (all_e.get_jiki_flg())
                {
                    // 自機が生きているときのみする
                    if (selected_flg)
                    {
                        select_timer += 10;
                        if (select_timer > 100)
                        {
                            select_timer = 100;
                        }
                        // Fire input is bit 0 of get_key_log(0); holding it spins up, drains
                        // action_timer by 5 per frame and, past speed 20, fires.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            if (charge_se_flg)
                            {
                                charge_se_flg = false;
                            }

                            // マシンガンを回転させる
                            // 最高回転速度を決め、マシンガンが回りきったら動かす
                            // 等加速度 ==================================================
                            if (gat_roll_speed < 120)
                            {
                                // Speed follows 50·(1.01^n − 1): 0.5, 1.005, 1.515 and so on. The
                                // step that crosses 120 can overshoot a little, and the next frame
                                // clamps it.
                                gat_roll_speed += 0.5f + gat_roll_speed * 0.01f;
                            }
                            else
                            {
                                gat_roll_speed = 120;
                            }
                            // 行動ゲージを減らす
                            action_timer -= 5;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            // From rest this takes about 34 held frames, since 1.01^n must pass
                            // 1.4.
                            if (gat_roll_speed > 20) // 回転が上がってから発射
                            {
                                heat += 1;
                                // Heat rises by 1 for each firing frame, so it reaches the 360 cap
                                // after 360 frames of fire.
                                if (heat > over_heat)
                                {
                                    heat = over_heat;
                                }
                                shot_timer += 1;
                                // shot_timer restarts at 0 on release and only counts once the
                                // spin is high enough, so bursts land when it reaches 4, 8, 12, …
                                if (shot_timer % 4 == 0) // 発射間隔
                                {
                                    all_e.se.play_se_shot(2);
                                    for (int n = 0; n < 3; n++)
                                    {
                                        Vector3 del_pos;
                                        // Sideways offsets are -0.2, 0.3 and 0.8 for n = 0..2. The
                                        // sine advances 5 degrees per tick and is shifted 17
                                        // degrees per barrel, so the shots sway. Then 6 is added
                                        // along Y and the whole is turned by jiki_roll.Z.
                                        del_pos = new Vector3(-0.2f + 0.5f * n, 0, 0);
                                        del_pos *= (float)Math.Sin(MathHelper.ToRadians((shot_timer % 360) * 5 + 17 * n));
                                        del_pos += new Vector3(0, 6, 0);
                                        del_pos = Vector3.Transform(del_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                        // The last argument is 1 when cold and 0 at full heat.
                                        shot01.set_obj(pos[i] + del_pos, jiki_roll, 1 - heat / over_heat);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 回転速度を緩める 
                            gat_roll_speed *= 0.9f;
                            // 行動ゲージを増やす
                            action_timer += 2;
                            // Refill is 2 per frame against a drain of 5 while firing, kept within
                            // 0..100.
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }
                            // Clearing shot_timer restarts both the burst count and the sine sway
                            // on the next hold.
                            shot_timer = 0;
                            charge_se_flg = true;
                            // Cooling is 1 per released frame, so 360 heat takes 360 frames to
                            // clear while selected.
                            heat -= 1;
                            if (heat < 0)
                            {
                                heat = 0;
                            }
                        }
                        // 拡大
                        scale[i] -= (scale_def[i] * 1.5f);
                        scale[i] *= 0.8f;
                        scale[i] += (scale_def[i] * 1.5f);
                        // ロール
                        roll[i] -= new Vector3(0f, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0, 0);

                        gat_roll += gat_roll_speed;
                        // The speed stays near 120, so one subtraction of 360 per frame keeps the
                        // angle in (-180, 180]; for example 300 becomes -60.
                        if (gat_roll > 180)
                        {
                            gat_roll -= 360;
                        }
                    }
                    else
                    {
                        // 選ばれてないときはゲージを溜める
                        select_timer -= 2;
                        // Unselected, select_timer falls 2 per frame, so the slide back takes 50
                        // frames against 10 when selected.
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
                        // Spin, spin speed and heat decay each frame while unselected; heat loses
                        // 1.5% per frame.
                        gat_roll *= 0.95f;
                        gat_roll_speed *= 0.8f;
                        heat *= 0.985f;
                    }
                }
                else
                {
                    // 死んでたら熱を冷ます
                    heat = 0;
                }

                // With select_timer 100 the offset is (0, -0.5), with 0 it is (0, -1), and with 50
                // it is (0, -0.75). It is turned by jiki_roll.Z to follow the body's heading.
                Vector3 del_p; // 本体からの距離を算出
                del_p = new Vector3(0, 1, 0);
                del_p *= (select_timer - 100f) / 100f;
                del_p.Y += select_timer / 100f * -0.5f;
                del_p = Vector3.Transform(del_p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + del_p;
            }
        }
        /// <summary>
        /// Returns only the damage the shots deal to the enemy at P with hit shape H and attack D,
        /// multiplied by the X of get_resist(); the gun body adds nothing.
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
        /// Draws each live instance part by part, because parts need different passes, a heat tint
        /// and a per-part spin.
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
                        int t = 0;
                        // t counts the parts within this mesh and restarts for each mesh.
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            // Pass 1 is the default; parts whose EmissiveColor has length above 1
                            // use pass 0.
                            int pass = 1;
                            // 発光する板ポリは熱に応じて色を変える
                            if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f) //発光や輝度が1以上の物体
                            {
                                Vector4 emi_color;
                                float percent = 1 - heat / over_heat;
                                // Cold (percent 1) gives (0, 1.5, 0.1), green, and full heat gives
                                // (1.5, 0, 0.1), red. With w = 1 and z = 0.1 the length stays
                                // above 1, so the part still counts as glowing next frame.
                                emi_color = new Vector4(1.5f * (1 - percent), 1.5f * percent, 0.1f, 1);
                                meshPart.Effect.Parameters["EmissiveColor"].SetValue//発光
                                    (emi_color);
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

                            // Transforms apply left to right: scale, then the barrel spin, the
                            // local roll, the body's roll, and translation last.
                            World *= Matrix.CreateScale(scale[j]);

                            // マシンガンを回す
                            if (t > 1) // 今はパーツ3つだから
                            {
                                // Only the third part onward (t = 2, 3, …) spins about Y by
                                // gat_roll.
                                World *= Matrix.CreateRotationY(MathHelper.ToRadians(gat_roll));
                            }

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
                            t++; // マシンガンを回すときはこれを使って場合分け
                        }
                    }
                }//if (...alive) end
            }
            //============================================
        }
    }
}
