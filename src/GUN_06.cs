/*
 * Runs one gun model that rides relative to jiki_pos. Each update, move() spins the barrel up
 * while the fire input is held, emits a ring effect and hands three-lane volleys to shot01. It
 * then eases the model's scale and tilt toward selected or unselected targets and places the model
 * beside jiki_pos. select_timer, action_timer, gat_roll_speed, heat and shot_timer carry over
 * between frames, so their clamps and decays shape what the next frame does. hit_check sends
 * collision tests to shot01 and scales the result by the resist factor. Draw is empty, so the
 * model only appears when an outside caller invokes draw_sub.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class GUN_06 : GUN_BASE
    {

        private const int JIKI_MAX = 1;
        private const int MOD_MAX  = 1;


        All_effect    all_e;   //エフェクト

        jiki_gun_06_shot_01 shot01;//打ち出す弾

        /// <summary>
        /// Counts frames of sustained fire and is reset to 0 whenever the input is released, so
        /// each burst restarts its sideways sway at the same phase.
        /// </summary>
        float shot_timer;//ショット間の時間
        float gat_roll;//ガトリング回転角度
        /// <summary>
        /// Degrees added to gat_roll each frame. It ramps toward 120 while firing and decays
        /// otherwise, and shots only leave once it exceeds 5.
        /// </summary>
        float gat_roll_speed;//ガトリング回転スピード

        /// <summary>
        /// over_heat is reassigned to 240 in every move(). heat is clamped to that cap while
        /// firing, drops by 1 per idle selected frame and by 1.5% per frame while unselected.
        /// </summary>
        float heat;//蓄積する熱
        float over_heat;//熱の限界

        /// <summary>
        /// True while the fire input is up; cleared on the first frame it is held.
        /// </summary>
        bool charge_se_flg;//SE
        
        jiki_gun_13_effect_02 ring_ef;//リング状エフェクト

        /// <summary>
        /// Rest scale captured in the constructor. move() eases scale toward 1.5 times this while
        /// selected and toward 1 times this otherwise.
        /// </summary>
        Vector3[] scale_def = new Vector3[1];

        public GUN_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, MOD_MAX, JIKI_MAX,Random_Seed)
        {

            // Shared manager, read later for the jiki flag, the key log, sound playback and the
            // resist factor.
            all_e = AL;//エフェクト
                        

            //モデルのデータを取得
            mod_name[0] = "MODEL/jiki/body/jiki_gun_06";


            //ゲームオブジェクトを初期化する
            for (int c = 0; c < MAX; c++)
            {
                //基本情報
                HP[c] = 100;
                pos[c] = Vector3.Zero;
                roll[c] = Vector3.Zero;
                scale[c] = Vector3.One * 2;
                // Captured right after scale is set, so the easing in move() has the fixed
                // reference Vector3.One * 2.
                scale_def[c] = scale[c];

                //発射時間
                timer[c] = 0;
                dead_timer[c] = 0;
                flg[c] = false;

                //被ダメージ範囲
                hit_size[c] = new Vector4(0.5f, 0, 0, 1);
            }

            gat_roll = 0;
            gat_roll_speed = 0;

            over_heat=0;
            heat = 0;

            //SE
            charge_se_flg = false;

            //弾生成
            shot01 = new jiki_gun_06_shot_01(game, E, AL, Random_Seed);
            // Both helpers are registered as game components so they update and draw themselves;
            // this gun only feeds them through set_obj.
            game.Components.Add(shot01);

            ring_ef = new jiki_gun_13_effect_02(game, E, AL,Random_Seed);
            game.Components.Add(ring_ef);

            this.DrawOrder = 50; //描画順
            this.UpdateOrder = 20;//更新順
            
        }


        /// <summary>
        /// Disposes the two helper components this constructor created before the base cleanup
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //エフェクトを削除
            shot01.Dispose();
            ring_ef.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called once per update. timer is advanced for every object first; all firing and easing
        /// happen only when all_e.get_jiki_flg() is true, but the placement at the end runs either
        /// way.
        /// </summary>
        protected override void move()
        {

            for (int c = 0; c < MAX; c++)
            {
                timer[c]++;
            }


            // Reassigned every frame, so the heat cap is 240 whatever value it held before.
            over_heat = 240;
              

                    for (int c = 0; c < MAX; c++)
                    {

                        //選択機体が時刻の場合
                        if(all_e.get_jiki_flg())
                        {

                            if (selected_flg)
                            {
                                // Rises 10 per frame to 100 while selected and falls 2 per frame
                                // to 0 while not, so sliding in takes 10 frames and sliding out
                                // takes 50. The placement step reads this value.
                                select_timer += 10;
                                if (select_timer > 100)
                                {
                                    select_timer = 100;
                                }

                                //連射
                                if ((all_e.key.get_key_log(0) & 1) == 1)
                                {
                                    // Reaching here means bit 0 of key log 0 is set, i.e. the fire
                                    // input is held this frame.
                                    if (charge_se_flg)
                                    {
                                        charge_se_flg = false;
                                    }

                                    if(gat_roll_speed < 120)
                                    {
                                        // Each frame adds 0.5 plus 1% of the current speed: 0,
                                        // 0.5, 1.005, 1.515 and so on. Speed first passes 5 on the
                                        // tenth held frame (about 5.23). One step may overshoot
                                        // 120 before the else branch pins it.
                                        gat_roll_speed += 0.5f + gat_roll_speed * 0.01f;
                                    }else{
                                        gat_roll_speed = 120;
                                    }

                                    // Falls 5 per firing frame to a floor of 0 and rises 2 per
                                    // idle frame to a cap of 100.
                                    action_timer -= 5;
                                    if (action_timer < 0)
                                    {
                                        action_timer = 0;
                                    }

                                    //リングエフェクト
                                    if (timer[c] % 2 == 0)
                                    {
                                        // Offset of 3 units along local Y, turned by the Z roll of
                                        // jiki_roll so it follows the heading. The ring is emitted
                                        // on even timer values, i.e. every other frame.
                                        Vector3 ring_ofs = new Vector3(0, 3, 0);
                                        ring_ofs = Vector3.Transform(ring_ofs, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                        ring_ef.set_obj(pos[c] + ring_ofs, 15,
                                            Vector3.Zero, jiki_roll + new Vector3(0, 0, 0), new Vector3(0, rnd.Next(-5, 6), 0),
                                            4, 0.1f,
                                            new Vector4(1.0f, 0.2f, 0.05f, 1)
                                        );
                                    }

                                    //発射
                                    if (gat_roll_speed > 5)
                                    {
                                        //熱が限界値ならおかしくなる
                                        if(heat > over_heat)
                                        {
                                            heat = over_heat;
                                        }

                                        shot_timer++;
                                        // Volleys leave on even counts, so after a release the
                                        // first volley comes on the second frame past spin-up and
                                        // then every other frame.
                                        if (shot_timer % 2 == 0)
                                        {
                                            //発射音
                                            all_e.se.play_se_shot(2);

                                            //３段階に打ち分ける
                                            for (int f = 0; f < 3; f++)
                                            {

                                                // f = 0, 1, 2 gives base X offsets of -2.5, 0 and
                                                // 2.5, so the middle lane never sways.
                                                Vector3 r = new Vector3(-2.5f + 2.5f * f, 0, 0);
                                                // The phase advances 5 degrees per shot_timer step,
                                                // with a 17 degree lag per lane. At shot_timer 18,
                                                // lane 0 is at sin 90 = 1 (X = -2.5) and lane 2 is
                                                // at sin 124 ≈ 0.83 (X ≈ 2.07). The wrap at 360 × 5
                                                // = 1800 degrees is a whole number of turns, so the
                                                // sway stays continuous.
                                                r *= (float)Math.Sin(MathHelper.ToRadians((shot_timer%360) * 5 + 17 * f));
                                                Vector3 s = new Vector3(0,3,0) + r;

                                                // Rotating after adding the lane offset keeps the
                                                // whole fan aligned with the Z roll.
                                                s = Vector3.Transform(s, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                                // rnd.Next(-1, 2) yields -1, 0 or 1, so each shot's
                                                // heading is jiki_roll plus -40, 0 or +40 degrees
                                                // about Z.
                                                shot01.set_obj(pos[c] + s, jiki_roll + new Vector3(0,0,(rnd.Next(-1,2))*40),1);

                                            }



                                        }
                                    }

                                }
                                else
                                {
                                    // Without input the spin loses 10% per frame instead of
                                    // stopping at once.
                                    gat_roll_speed *= 0.9f;

                                    action_timer += 2;
                                    if (action_timer > 100)
                                    {
                                        action_timer = 100;
                                    }

                                    // Resetting here restarts both the sway phase and the
                                    // every-other-frame cadence for the next burst.
                                    shot_timer = 0;

                                    //SE
                                    charge_se_flg = true;

                                    //機体
                                    heat -= 1;
                                    // Heat never goes below zero.
                                    if(heat < 0)
                                    {
                                        heat = 0;
                                    }
                                }

                                //機体の動き
                                scale[c] -= scale_def[c] * 1.5f;
                                // Subtract, scale, add is an exponential ease: scale becomes 0.8 ×
                                // scale + 0.2 × 1.5 × scale_def. With scale_def 2 it heads for 3:
                                // 2, 2.2, 2.36, and so on.
                                scale[c] *= 0.8f;
                                scale[c] += scale_def[c] * 1.5f;

                                roll[c] -= new Vector3(0, 0, 0);
                                // Same ease toward a zero target, which reduces to multiplying
                                // roll by 0.8 each frame.
                                roll[c] *= 0.8f;
                                roll[c] += new Vector3(0, 0, 0); 
                                
                                gat_roll += gat_roll_speed;
                                // Wraps back one full turn after passing 180 degrees, e.g. 170 +
                                // 120 = 290 becomes -70. With speed held near 120, a single
                                // subtraction is enough.
                                if (gat_roll > 180)
                                {
                                    gat_roll -= 360;
                                }

                            }else{//選択されてない場合

                                select_timer -= 2;
                                if (select_timer < 0)
                                {
                                    select_timer = 0;
                                }

                                //機体の動き
                                scale[c] -= scale_def[c] * 1.0f;
                                // Same ease as above but toward 1 × scale_def, i.e. back to the
                                // rest scale of 2.
                                scale[c]  *= 0.8f;
                                scale[c] += scale_def[c] * 1.0f;

                                roll[c] -= new Vector3(-160, 0, 0);
                                // Eases roll toward X = -160 degrees: starting from 0, the X angle
                                // goes -32, -57.6, and so on.
                                roll[c] *= 0.8f;
                                roll[c] += new Vector3(-160, 0, 0); 
                                
                                // Unselected, the barrel angle itself relaxes toward 0 instead of
                                // continuing to wrap.
                                gat_roll       *= 0.95f;
                                gat_roll_speed *= 0.8f;

                                // After 100 unselected frames about 22% of the heat remains
                                // (0.985^100 ≈ 0.22).
                                heat *= 0.985f;//ゆくっり冷えていく

                            }

                        }

                        //配置
                        Vector3 up = new Vector3(0, 1, 0);
                        // At select_timer 100 this factor is 0 and the next line adds -0.5, giving
                        // (0, -0.5, 0). At 0 the factor is -1 and nothing is added, giving (0, -1,
                        // 0), so a deselected gun sits half a unit lower.
                        up*= ((select_timer-100) / 100);
                        up.Y += select_timer / 100 * -0.5f;
                        up = Vector3.Transform(up, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        // Runs even when get_jiki_flg() is false, so the gun keeps following
                        // jiki_pos.
                        pos[c] = jiki_pos + up;
                    }


        }


        /// <summary>
        /// Returns the damage this gun's shots deal to a body at P with size H. D goes to shot01
        /// unchanged, and the total is multiplied by all_e.get_resist().X, so a resist X of 0.5
        /// halves it.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

            //被弾
            damage += shot01.hit_check_damage(P, H, D);

            damage *= all_e.get_resist().X;

            return damage;

   
        }

        /// <summary>
        /// レンダリング
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draw is empty, so this is the only render path; the caller decides when it runs.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX();
            
        }

        /// <summary>
        /// Draws every active object part by part through the effect passes directly, giving the
        /// first two parts of each mesh the extra barrel rotation.
        /// </summary>
        protected void draw_ramber_EX()
        {
            

            for (int c = 0; c < MAX; c++)
            {
                // Only objects whose flg is set are drawn.
                if (flg[c])
                {

                    foreach (ModelMesh mesh in mod[c].Meshes)
                    {


                        // Reset for each mesh, so the spin applies to the first two parts of every
                        // mesh, not just the first mesh.
                        int part_num = 0;
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            //発光の強さを切り替える
                            int i = 1;
                            // A part whose EmissiveColor is longer than 1 is overwritten and drawn
                            // with pass 0; other parts use pass 1. The new value (1.5, 0.5, 0.25,
                            // 1) has length about 1.89, so the part still qualifies on later
                            // frames.
                            if (meshPart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                Vector4 e = new Vector4(1.5f, 0.5f, 0.25f, 1.0f);
                                meshPart.Effect.Parameters["EmissiveColor"].SetValue(e);

                                i = 0;
                            }


                            meshPart.Effect.Begin();
                            meshPart.Effect.CurrentTechnique.Passes[i].Begin();

                            // Binds this part's vertex range, its declaration and the mesh's index
                            // buffer before the indexed draw below.
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                            GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            meshPart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            //view行列をセットする。
                            meshPart.Effect.Parameters["View"].SetValue(eye.get_view());
                            //エフェクトのalfaをセット
                            meshPart.Effect.Parameters["alfa"].SetValue(1f);

                            //World行列をセットする。
                            //ワールド変換の合成   //逆変換
                            Matrix world, inv_world;
                            world = Matrix.Identity;
                            inv_world = Matrix.Identity;


                            //大きさ変換の合成
                            world *= Matrix.CreateScale(scale[c]);

                            // Spinning by gat_roll about Y before any other rotation turns these
                            // parts about their own axis. Because roll.X is applied only here, the
                            // selection tilt also moves only these parts.
                            if (part_num < 2)
                            {
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(gat_roll));
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[c].X));
                            }
                            //回転
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[c].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[c].Z));

                            //回転
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            // jiki_roll is applied after the gun's own rotations, so the gun's
                            // orientation is expressed in that frame.
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // The inverse is taken before the translation, so inv_world undoes scale and
                            // rotation only.
                            inv_world = Matrix.Invert(world);//逆変換


                            //平行にセット
                            world *= Matrix.CreateTranslation(pos[c]);


                            //行列
                            meshPart.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(meshPart, inv_world);

                            // Parameters were changed after the pass began, so CommitChanges is
                            // needed for them to take effect in this draw.
                            meshPart.Effect.CommitChanges();
                            //モデルの描画
                            GraphicsDevice.DrawIndexedPrimitives(
                                Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                                meshPart.BaseVertex, 0, 						//頂点バッファのオフセット, 
                                meshPart.NumVertices,   						//使用する頂点の総数,
                                meshPart.StartIndex,  						//開始位置のインデックス
                                meshPart.PrimitiveCount);					//使用するポリゴンの数

                            // Ends the same pass index that was chosen from the emissive test.
                            meshPart.Effect.CurrentTechnique.Passes[i].End();
                            meshPart.Effect.End();



                            // Counts parts within the current mesh for the part_num < 2 test.
                            part_num++;
                        }
                    }
                }

            }

        

        }

    }
}
