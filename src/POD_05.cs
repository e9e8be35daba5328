/*
 * Drives a single pod that sits on the player ship and fires fan-shaped volleys through a separate
 * jiki_pod_05_shot component. Each frame, move() runs one of two branches depending on
 * all_e.get_jiki_flg(). In the first, it charges item_cost, spawns shots and counts open_timer up
 * or down. In the second, it clears the shot cooldown and recovers action_timer. Either way it
 * then copies the ship position into pos and the shot component. The model is drawn only through
 * draw_sub(). There, open_timer swings every mesh part from the third onward about X. Hit damage
 * comes only from the shots, scaled by the resist X factor.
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
    class POD_05 : POD_BASE
    {
        /// <summary>
        /// Both counts are 1, and draw_ramber_EX relies on that because it picks mod[i] by instance
        /// index.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;

        //--- 発射の感覚 ---//
        private float shot_timer;	// 発射の間隔
        /// <summary>
        /// Rises 20 per frame while the input bit is held, until it is at least 120. When released
        /// it falls 2 per frame in the first branch and 1 per frame in the other. Drawing clamps it
        /// to 100 and maps it onto 0 to 90 degrees.
        /// </summary>
        private float open_timer;   // 開く間隔
        /// <summary>
        /// Alternates 0, 1, 0 after each volley.
        /// </summary>
        private float shot_counter; // 連射数

        private Vector3[] scale_def = new Vector3[JIKI_MAX];		// 大きさ固定値

        jiki_pod_05_shot shot01;

        // コンストラクタ
        public POD_05(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            // Shared game state used for input, the ship flag, item costs, sound and resist.
            all_e = AL;

            // モデル名ロード
            mod_name[0] = "MODEL/jiki/body/jiki_pod_05";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2.5f;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }

            // Added to the game's component list so the shot object updates and draws on its own
            // schedule; Dispose below disposes it together with this pod.
            shot01 = new jiki_pod_05_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot01);

            gage_k = 1.0f;

            DrawOrder = 50;
            // These orders place this pod relative to the other components when the framework
            // sorts drawing and updating.
            UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        // 移動処理
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                // The first branch handles input and firing; the else branch only winds down and
                // recovers.
                if (all_e.get_jiki_flg())
                {
                    // 搭乗時の動き

                    if ((all_e.key.get_key_log(0) & 0x004) == 0x004)
                    {
                        // The check comes before the add, so starting from 110 the timer reaches
                        // 130. From 0 it takes six held frames to reach 120.
                        if (open_timer < 120)
                        {
                            open_timer += 20;
                        }

                        // 弾を発射する
                        if (shot_timer <= 0)
                        {
                            // A volley spawns only when item_cost(250) returns true. On false,
                            // shot_timer stays at 0 and firing is retried on the next frame.
                            if (all_e.item_cost(250))
                            {
                                // With the decrement below running in the same frame, 20 becomes
                                // 19, reaches 0 nineteen frames later, and the next volley fires
                                // on the twentieth frame.
                                shot_timer = 20;
                                all_e.se.play_se_shot(1);


                                // ２発づつ
                                for (int j = -1; j < 2; j += 2)
                                {
                                    // 発射位置
                                    Vector3 set_pos1 = new Vector3(2 * j, -2, 0);
                                    // The muzzle offset (2j, -2, 0), that is (-2,-2,0) or
                                    // (2,-2,0), is turned by the ship's Z roll so both muzzles
                                    // follow the ship when it banks.
                                    set_pos1 = Vector3.Transform(set_pos1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                    // 分裂前の弾と分裂後
                                    for (float k = 0; k < 4; k++)
                                    {
                                        // The Z angle offset is (-10 - 25k) * j. For j = 1 it
                                        // gives -10, -35, -60, -85; for j = -1 it gives the
                                        // mirrored positives. That makes eight shots per volley,
                                        // two sides times four angles.
                                        shot01.set_obj(pos[i] + set_pos1, jiki_roll + new Vector3(0, 0, (-10 + k * -25) * j));
                                    }
                                }
                                shot_counter++;
                                // After two volleys the counter is back at 0.
                                if (shot_counter > 1)
                                {
                                    shot_counter = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (open_timer > 0)
                        {
                            // Closing is ten times slower than opening: from 120 it takes 60
                            // frames to reach 0.
                            open_timer -= 2;
                        }
                    }

                    // The cooldown ticks on every frame of this branch, whether the input is held
                    // or not, so releasing the input does not pause it.
                    if (shot_timer > 0)
                    {
                        shot_timer--;
                    }

                }
                else
                {
                    // Clearing the cooldown here lets the first volley after the first branch
                    // resumes fire on its first frame.
                    shot_timer = 0;

                    if (open_timer > 0)
                    {
                        open_timer--;
                    }


                    // Recovers 2 per frame and is capped at 100, so from 0 it is full after 50
                    // frames.
                    action_timer += 2;
                    if (action_timer > 100)
                    {
                        action_timer = 100;
                    }
                }

                // 機首の位置を戻す
                Vector3 set_pos = new Vector3(0, 0, 0);
                // The offset is zero, so pos[i] ends up equal to jiki_pos. The rotation only
                // matters if a nonzero offset is put here.
                set_pos = Vector3.Transform(set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + set_pos;

                // The shot component gets the pod's position every frame after pos is settled.
                shot01.set_jiki_pos(pos[i]);
            }
        }
        /// <summary>
        /// The pod body adds no damage. The total is whatever shot01.hit_check_damage returns for
        /// this probe, multiplied by the X part of all_e.get_resist().
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

            damage += shot01.hit_check_damage(P, H, D);

            damage *= all_e.get_resist().X;

            return damage;
        }

        /// <summary>
        /// Left empty so the base Draw does not render this pod; the model appears only when
        /// draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            // モデルの表示
            draw_ramber_EX();
        }


        #region //--- 描画 ---//
        /// <summary>
        /// Works like the base draw but per instance. It also applies jiki_roll, and for parts from
        /// index 2 onward an extra opening rotation.
        /// </summary>
        protected void draw_ramber_EX()
        {
                int num;

                for (int i = 0; i < MAX; i++)
                {
                    if (flg[i])
                    {

                        // モデルに描かれているすべてのメッシュについて順に処理を行う。
                        foreach (ModelMesh mesh in mod[i].Meshes)
                        {
                            // Restarts at 0 for each mesh and counts parts within it, so the
                            // opening rotation hits the third and later parts of every mesh.
                            num = 0;

                            // モデルが持つテクスチャのリストからテクスチャを取得して適応
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                // effectの呼び出し
                                int pass = 1;
                                // EmissiveColor is written with w = 1 in LoadContent. With that
                                // value, its length is above 1 only when some color channel is
                                // nonzero, so emissive parts use pass 0 and the rest pass 1.
                                if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                                {
                                    pass = 0;
                                }

                                // effectの開始

                                part.Effect.Begin();
                                // The effect has to be begun before its pass.
                                part.Effect.CurrentTechnique.Passes[pass].Begin();

                                GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                                GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                                GraphicsDevice.Indices = mesh.IndexBuffer;


                                part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                part.Effect.Parameters["View"].SetValue(eye.get_view());
                                part.Effect.Parameters["alfa"].SetValue(1.0f);
                                

                                // XNA multiplies row vectors, so the order below is: scale,
                                // opening, pod roll, ship roll, then translation.
                                Matrix world = Matrix.Identity;
                                Matrix WI = Matrix.Identity;

	                            // スケール行列×回転行列×平行移動行列の順に掛ける

	                            world *= Matrix.CreateScale(scale[i]);

                                if (num >= 2)
                                {
                                    float angle;
                                    float time = open_timer;
                                    if (time > 100)
                                    {
                                        time = 100;
                                    }
                                    // The opening angle scales linearly: open_timer 50 gives 45
                                    // degrees, and 120 is clamped to 100, giving 90 degrees.
                                    angle = 90 * time / 100;

                                    world *= Matrix.CreateRotationX(MathHelper.ToRadians(angle));
                                }

	                            
	                            
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
	                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
	                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                                // 自機の向きの反映
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
	                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
	                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                                // Inverted before the translation is added, so WI undoes only
                                // scale and rotation. set_effect_paramater_Lumber_i uses it to
                                // move the light and eye vectors into model space.
                                WI = Matrix.Invert(world);

                                // 位置の反映
                                world *= Matrix.CreateTranslation(pos[i]);
	                            
	                            // ワールド行列を登録
	                            part.Effect.Parameters["World"].SetValue(world);
                                set_effect_paramater_Lumber_i(part, WI);

                                // Parameters changed inside an active pass reach the device only
                                // after CommitChanges.
                                part.Effect.CommitChanges();

	                            // モデルを描画
	                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                                // effect終了
                                part.Effect.CurrentTechnique.Passes[pass].End();
                                // Pass and effect are closed in reverse order of opening, once per
                                // part.
                                part.Effect.End();
                                num++;
                            }
                        }
                    }
                }
        }
        #endregion
    }
}
