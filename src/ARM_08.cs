/*
 * Drives a mirrored pair of arm parts attached to the player ship. Each move() call eases their
 * scale, roll and offset toward targets that depend on whether the ship is active (get_jiki_flg)
 * and whether this arm set is selected, then places them relative to jiki_pos and jiki_roll. While
 * selected, a button press starts a countdown in shot_flg. That countdown fires fan-shaped volleys
 * through the ARM_08_shot component and also drives a recoil offset in draw_ramber_EX. hit_check
 * and hit_check_EX sum shot damage scaled by the resist factors from All_effect. The chip,
 * particle and shot helpers are created and registered here and disposed with the arm.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Index 0 uses the right-arm model and index 1 the left, matching mod_name. The sign computed
    /// in move() is +1 for index 0 and -1 for index 1, so every offset and angle below is mirrored
    /// between the two arms.
    /// </summary>
    class ARM_08 : ARM_BASE
    {
        const int JIKI_MAX = 2;
        const int MOD_MAX = 2;

        All_effect all_e;  //エフェクト

        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];         //初期セット位置
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];        //初期セットロール
        Vector3[] scale_def = new Vector3[JIKI_MAX];           //スケール補正

        Chip_effect_01 chip;                         //エフェクトパーツ
        /// <summary>
        /// Shared by both arms and kept in 0 to 100: it rises while selected and falls otherwise,
        /// pulling the arms in toward the ship center as it grows. Because it changes inside the
        /// per-arm loop, it moves by 4 per move() call, not 2.
        /// </summary>
        float selected_timer;
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];      //剣の当たり判定のベクトル
        Vector3[] sord_pos = new Vector3[JIKI_MAX];           //剣の当たり判定のポジション
        /// <summary>
        /// Volley countdown: set to 100 on a press, lowered by 1 per move() call while the ship is
        /// active, and clamped at 0. draw_ramber_EX also reads it for the recoil offset.
        /// </summary>
        float shot_flg;
        ARM_08_shot shot01;

        public ARM_08(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            //エフェクト読み込み
            all_e = AL;

            //モデル読み込み
            mod_name[0] = "MODEL/jiki/body/jiki_arm_08_right";
            mod_name[1] = "MODEL/jiki/body/jiki_arm_08_left";
            
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;       //ヒットポイント
                pos[i] = Vector3.Zero;    //ポジション
                roll[i] = Vector3.Zero;    //ロール（回転値）
                scale[i] = Vector3.One * 2f;  //スケール（大きさ）
                // scale_def keeps this starting value of 2 per axis; every easing target in move()
                // is a multiple of it.
                scale_def[i] = scale[i];   //スケール初期値

                timer[i] = 0;    //操作時間
                dead_timer[i] = 0;   //死亡時間

                flg[i] = false;   //描画していいかフラグ

                arm_set_pos[i] = Vector3.Zero;   //ローカル位置
                arm_set_roll[i] = Vector3.Zero;   //ローカル角度

                //剣の当たり判定要素
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;

                hit_size[i] = new Vector4(0.5f, 0, 0, 1);  //当たり判定サイズ初期化
            }

            boost_roll_speed = 1.0f;

            //　エフェクト読み込み
            chip = new Chip_effect_01(game, eye, Random_Seed);
            // Each helper is added to Game.Components so the framework runs it alongside the arm;
            // Dispose below disposes all four.
            Game.Components.Add(chip);

            //　パーティクル作成
            pori[0] = new jiki_arm_01_pori_effect_01(game, eye, AL, Random_Seed);
            Game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01(game, eye, AL, Random_Seed);
            Game.Components.Add(pori[1]);

            shot01 = new ARM_08_shot(game,E,AL,Random_Seed);
            Game.Components.Add(shot01);

            this.DrawOrder = 50;           //描画優先度
            this.UpdateOrder = 20;           //アップデート優先度
        }


        /// <summary>
        /// Disposes the helper components created in the constructor before handing over to the
        /// base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();

            shot01.Dispose();

            base.Dispose(disposing);
        }

        protected override void move()
        {
            
            // Bit 0 of key log 0 starts a volley only when selected and only once the previous
            // countdown has dropped below 30. That is at least 71 decrements after the last
            // trigger, so a new volley never cuts into a running one.
            if (selected_flg && (all_e.key.get_key_log(0) & 1) == 1)
            {
                if (shot_flg < 30)
                {
                    shot_flg = 100;
                }
            }

            //移動
            for (int i = 0; i < MAX; i++)
            {
                // Gives +1 for i = 0 and -1 for i = 1.
                float sign = ((float)-i) * 2 + 1;

                //　次回のパーティクル作成時間
                timer[i]++;
                // Each arm's timer cycles through 0 to 99; only the wrap happens here.
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }

                //　選ばれているか
                if (all_e.get_jiki_flg())
                {
                    if (selected_flg)
                    {
                        selected_timer += 2;
                        if (selected_timer > 100)
                        {
                            selected_timer = 100;
                        }

                        // Each three-line block is an exponential ease: x = target + (x - target)
                        // * k. Here scale closes 30% of the gap to 1.5 * scale_def per call. With
                        // scale_def 2 it goes 2, 2.3, 2.51 and on toward 3.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 1.5f;

                        // The target roll is zero, so the arms straighten out while selected.
                        arm_set_roll[i] -= new Vector3(0, 0, 0 * sign);
                        arm_set_roll[i] *= 0.7f;
                        arm_set_roll[i] += new Vector3(0, 0, 0 * sign);

                        // At shot_flg 100 the two sounds play once, on arm 0 only. Every value
                        // divisible by 4 with 80 < shot_flg <= 100 fires, so 100, 96, 92, 88 and
                        // 84 give five volleys for each arm.
                        if (shot_flg > 0)
                        {
                            if (shot_flg == 100)
                            {
                                if (i == 0)
                                {
                                    all_e.se.play_se_shot(2);
                                    all_e.se.play_se_bom(1);
                                }
                            }
                            if (shot_flg <= 100 && shot_flg > 80 && shot_flg % 4 == 0)
                            {
                                // Muzzle point: 4 units along local +Y, turned by ship and arm
                                // roll and tilted by -40 * sign degrees (-40 for arm 0, +40 for
                                // arm 1).
                                Vector3 v = new Vector3(0, 4f, 0);

                                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z - 40 * sign)));
                                // Nine shots per volley at Z roll offsets ii * 14 for ii = -4..4,
                                // so -56 to +56 degrees. Each is jittered by a random -10 to +10,
                                // since Next excludes its upper bound. That makes 45 shots per arm
                                // for each trigger.
                                for (int ii = -4; ii < 5; ii++)
                                {
                                    shot01.set_obj(pos[i] + v, jiki_roll + roll[i] + new Vector3(0, 0, ii * 14 + rnd.Next(-10, 11) * 1));
                                }

                                for (int ii = 0; ii < 2; ii++)
                                {
                                    all_e.bom_ef_2.set_obj_3(pos[i] + v, 1, 0.1f, 2.5f - ii * 1, -0.15f, new Vector4(1.5f, 0.4f, 0.1f, 2f));
                                }
                                all_e.atk_bom.set_obj(pos[i] + v, 2, 3, -1, 10, Vector4.Zero, 0);
                            }
                        }

                        boost_roll_speed = 0.7f;
                    }
                    else
                    {
                        
                        boost_roll_speed = 1.0f;
                        selected_timer -= 2;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }

                        // action_timer only rises here, by 4 per call across both arms, and is
                        // capped at 100.
                        action_timer += 2;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }

                        // Unselected arms ease toward a Z roll of 330 for arm 0 and -330 for arm
                        // 1, closing 8% of the gap per call, while scale eases toward 1.2 *
                        // scale_def.
                        arm_set_roll[i] -= new Vector3(0, 0, 330 * sign);
                        arm_set_roll[i] *= 0.92f;
                        arm_set_roll[i] += new Vector3(0, 0, 330 * sign);

                        scale[i] -= scale_def[i] * 1.2f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.2f;


                    }

                    // The countdown is lowered only after both arms have used the same shot_flg
                    // value this call, so both fire on identical frames.
                    if (i == 1)
                    {
                        if(shot_flg > 0)
                        shot_flg--;
                        if (shot_flg < 0)
                        {
                            shot_flg = 0;
                        }
                    }
                }
                else
                {
                    // While the ship is inactive only scale moves, closing 5% of the gap to 0.8 *
                    // scale_def per call. Timers, roll and shot_flg keep their values.
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.8f;
                    
                }

                //　移動
                arm_set_pos[i] = new Vector3( sign + sign * action_timer / 100 * 0.5f ,0 , 0);
                Vector3 v2 = arm_set_pos[i];

                // X is overwritten here. It shrinks from sign at selected_timer 0 to 0 at 100, so a
                // selected arm moves in to the ship's center; at 50 it is 0.5 * sign.
                v2.X = sign * (100 - selected_timer) / 100;

                // The offset is turned by the ship's Z roll and then by the arm's own Z roll; both
                // rotations are about Z, so their order does not change the result.
                v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                pos[i] = jiki_pos + v2;

                // roll holds only the arm's own rotation; draw_ramber_EX adds jiki_roll on top
                // when it builds the world matrix.
                roll[i] = arm_set_roll[i];
            }

            
        }

        /// <summary>
        /// Sums two terms. The sword term, scaled by resist Y, is added only while selected and the
        /// ship is active. The shot term, scaled by resist X, is added in every case.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float d_ = 0;

            if (selected_flg)
            {
                if (all_e.get_jiki_flg())
                {
                    d_ += hit_check_damage_sord(P, H, D, Vector3.Zero, 0) * all_e.get_resist().Y;
                }
            }
            d_ += hit_check_damage_sub(P, H, D) * all_e.get_resist().X;
            return d_;
        }

        /// <summary>
        /// Same sum as hit_check, with EX_V and EX_N passed to the sword term only.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float d_ = 0;

            if (selected_flg)
            {
                if (all_e.get_jiki_flg())
                {
                    d_ += hit_check_damage_sord(P, H, D, EX_V, EX_N) * all_e.get_resist().Y;
                }
            }
            d_ += hit_check_damage_sub(P, H, D) * all_e.get_resist().X;
            return d_;
        }


        /// <summary>
        /// Shot damage comes entirely from shot01.hit_check_damage with the same probe arguments.
        /// </summary>
        float hit_check_damage_sub(Vector3 P, Vector4 H, float D)
        {
            float d_ = 0;

            d_ += shot01.hit_check_damage(P, H, D);

            return d_;
        }

        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float d_ = 0;

            if (d_ > 0)
            {
                return d_;
            }
            return 0;
        }

        /// <summary>
        /// Spawns a burst in color (0,1,1,1). ht 0 passes 2 and 1, ht 1 passes 8 and 4, and ht 100
        /// goes through set_obj_2. Any other ht spawns nothing.
        /// </summary>
        void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 col = new Vector4(0, 1, 1, 1);

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, col);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1.0f, 1.0f), 0.1f, 0.1f, 0.8f, -0.005f, col);
            }
        }


        /// <summary>
        /// Left empty; this arm renders through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX(1.0f,1.0f);
        }

        /// <summary>
        /// Renders each arm's model part by part with that part's own effect; scl multiplies every
        /// arm's scale and alfa its transparency.
        /// </summary>
        protected void draw_ramber_EX(float scl,float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh me in mod[i].Meshes)
                    {
                        // Counts parts within the current mesh and restarts for each mesh. Parts 0
                        // and 1 sit at the arm position, and later parts get the recoil offset.
                        int part_num = 0;

                        foreach (ModelMeshPart mp in me.MeshParts)
                        {
                            int ps = 1;

                            // Parts whose EmissiveColor vector is longer than 1 use pass 0 and the
                            // rest use pass 1. Each effect therefore needs that parameter and at
                            // least two passes.
                            if (mp.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                            {
                                ps = 0;
                            }

                            //マテリアル（モデルのエフェクト）を設定
                            mp.Effect.Begin();
                            mp.Effect.CurrentTechnique.Passes[ps].Begin();

                            //モデルに渡すためのいろんな準備
                            this.GraphicsDevice.Vertices[0].SetSource(me.VertexBuffer, mp.StreamOffset, mp.VertexStride);
                            this.GraphicsDevice.VertexDeclaration = mp.VertexDeclaration;
                            this.GraphicsDevice.Indices = me.IndexBuffer;

                            //シェーダーの情報を転送
                            mp.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mp.Effect.Parameters["View"].SetValue(eye.get_view());
                            mp.Effect.Parameters["alfa"].SetValue(1.0f * alfa);

                            // World is composed as scale, then arm roll X/Y/Z, then ship roll
                            // X/Y/Z, with translation added last.
                            Matrix world = Matrix.Identity;
                            Matrix rev_ = Matrix.Identity;

                            world *= Matrix.CreateScale(scale[i] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // rev_ inverts only the scale-and-rotation part, taken before
                            // translation, and is handed to set_effect_paramater_Lumber_i with the
                            // part.
                            rev_ = Matrix.Invert(world);

                            if (part_num < 2)
                            {
                                world *= Matrix.CreateTranslation(pos[i]);
                            }
                            else
                            {
                                // Recoil: parts from the third on slide 2 * shot_flg / 100 units
                                // along the arm's local -Y. That is 2 units at the trigger and 1
                                // unit at shot_flg 50, and they are back in place at 0.
                                Vector3 v = new Vector3(0, -2 * shot_flg / 100, 0);
                                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

                                world *= Matrix.CreateTranslation(pos[i] + v);
                                
                            }

                            mp.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(mp, rev_);

                            //変更したエフェクトパラメータを、シェーダーに通知する。
                            mp.Effect.CommitChanges();
                            this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                mp.BaseVertex, 0, mp.NumVertices, mp.StartIndex, mp.PrimitiveCount);

                            mp.Effect.CurrentTechnique.Passes[ps].End();
                            mp.Effect.End();
                            part_num++;
                        }
                    }

                }
            }
        }


    }
}
