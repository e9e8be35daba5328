/*
 * Drives a mirrored pair of arms that follow the player ship. They swing out and grow into blades
 * while selected, score hits along those blades, and draw their two models. Each move call eases
 * every arm's roll and scale toward targets chosen by selected_flg, the ship flag and key bit
 * 0x01, then places the arm relative to jiki_pos. The blade vectors that move computes
 * (sord_col_vect, sord_pos) are the geometry that hit_check_damage_sord tests, so hits use the
 * latest move. Damage, hit-stop, knockback and effects go out through the shared All_effect
 * object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Index 0 and index 1 are the same arm mirrored across the ship; the sign i_0 (+1 or -1) flips
    /// every X offset and Z roll between them.
    /// </summary>
    class POD_15_shot : ARM_BASE
    {
        const int JIKI_MAX = 2;
        /// <summary>
        /// MOD_MAX matches the two entries written to mod_name below.
        /// </summary>
        const int MOD_MAX = 2;

        private All_effect all_e;
        private Chip_effect_01 chip;

        /// <summary>
        /// Local placement and roll of each arm before the ship transform; move rebuilds both every
        /// call.
        /// </summary>
        private Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        private Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Scale at construction; every eased scale target is a multiple of it, so changing the
        /// initial scale rescales all states.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];

        /// <summary>
        /// Ramp from 0 to 100 shared by both arms; while above 0 it enables blade vectors and
        /// particles, and it shifts the arm's X offset.
        /// </summary>
        private float selected_timer;

        private jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

        /// <summary>
        /// Multiplies scale.X into blade length and scale.Y into the hit radius term.
        /// </summary>
        private float d_scl = 1.5f;
        /// <summary>
        /// sord_col_vect is the full blade vector in world orientation; sord_pos is half of it, the
        /// point where the hit segment starts.
        /// </summary>
        private Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        private Vector3[] sord_pos = new Vector3[JIKI_MAX];

        public POD_15_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            //モデルロード
            mod_name[0] = "MODEL/jiki/body/jiki_pod_15_shot_right";
            mod_name[1] = "MODEL/jiki/body/jiki_pod_15_shot_left";

            // Arrays owned by the base are indexed up to MAX, which is JIKI_MAX here.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;
                // These two arrays are sized JIKI_MAX, the count passed to the base as MAX.
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;

                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            boost_roll_speed = 1;
            // Effect objects are added as game components so they update and draw on their own;
            // Dispose releases them before the base.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            for (int i = 0; i < JIKI_MAX; i++)
            {
                pori[i] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
                game.Components.Add(pori[i]);
            }

            this.DrawOrder = 50;			//描画の順番
            this.UpdateOrder = 20;			//演算の順番
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            for (int i = 0; i < JIKI_MAX; i++) pori[i].Dispose();

            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                // i_0 is +1 for arm 0 and -1 for arm 1.
                int i_0 = -i * 2 + 1;

                timer[i]++;
                // timer cycles through 0 to 99.
                if (timer[i] >= 100) timer[i] = 0;

                float spd = 1;

                // Without the ship flag, only the scale eases (branch at the bottom) while the
                // position still follows the ship.
                if (all_e.get_jiki_flg())
                {
                    if (selected_flg == true)
                    {
                        //呼び出し中フラグが立っているとき

                        selected_timer += 2f;
                        // This runs once per arm, so with two arms the shared timer gains 4 per
                        // move call before the cap.
                        if (selected_timer > 100) selected_timer = 100;

                        // Bit 0x01 of key log entry 0 keeps the arms folding in.
                        if ((all_e.key.get_key_log(0) & 0x01) == 0x01)
                        {
                            //サブが押されているとき

                            action_timer -= 5f;
                            if (action_timer < 0) action_timer = 0;

                            // Roll accumulates 6 degrees per arm pass toward the arm's own side,
                            // clamped to plus or minus 90.
                            arm_set_roll[i].Z += i_0 * 6;
                            if (arm_set_roll[i].Z > 90) arm_set_roll[i].Z = 90;
                            if (arm_set_roll[i].Z < -90) arm_set_roll[i].Z = -90;
                        }
                        else
                        {
                            //サブが押されていないとき

                            action_timer += 2f;
                            if (action_timer > 100) action_timer = 100;

                            // Subtract target, scale by 0.95, add target: the gap to (0,0,-i_0*25)
                            // shrinks 5% per call. For arm 0 starting at Z=0 the result is -1.25.
                            // X and Y roll decay toward 0 the same way.
                            arm_set_roll[i] -= new Vector3(0, 0, -i_0 * 25);
                            arm_set_roll[i] *= 0.95f;
                            arm_set_roll[i] += new Vector3(0, 0, -i_0 * 25);
                        }
                        spd = 1;
                        // Eases toward 2.2 times the default, keeping 70% of the gap: from scale 2
                        // (target 4.4) it becomes 2.72.
                        scale[i] -= scale_def[i] * 2.2f * spd;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 2.2f * spd;
                    }
                    else
                    {
                        //呼び出し中フラグが経っていないときの処理
                        selected_timer -= 2f;
                        if (selected_timer < 0) selected_timer = 0;

                        action_timer += 2f;
                        if (action_timer > 100) action_timer = 100;

                        // Unselected arms relax toward a 30 degree roll instead of 25.
                        arm_set_roll[i] -= new Vector3(0, 0, -i_0 * 30);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0, 0, -i_0 * 30);

                        // Eases toward 0.8 times the default, 1.6 for the initial scale, keeping
                        // 80% of the gap per call.
                        scale[i] -= scale_def[i] * 0.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 0.8f;
                    }

                    // Blade vectors update only while selected_timer is positive, so after it
                    // reaches 0 the last values stay in place.
                    if (selected_timer > 0)
                    {
                        //粒子--------------
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * i_0, 0, 0);

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // A half-length copy gives sord_pos, the start of the hit segment.
                        Vector3 _col = new Vector3(scale[i].X * d_scl * i_0 * 0.5f, 0, 0);
                        _col = Vector3.Transform(_col, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        _col = Vector3.Transform(_col, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        _col = Vector3.Transform(_col, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                        _col = Vector3.Transform(_col, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        _col = Vector3.Transform(_col, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        _col = Vector3.Transform(_col, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        sord_pos[i] = _col;

                        // The emit point is pos + 0.5L + 0.5L, the blade tip. With scale.X 4.4 the
                        // length L is 6.6 and the effect scale is 3.63.
                        pori[i].set_obj(
                            pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f,
                            30,
                            arm_set_roll[i],
                            jiki_roll,
                            new Vector3(0, -0.1f, 0),
                            sord_col_vect[i].Length() * 0.55f,	//scl
                            new Vector4(0.1f, 1.2f, 0.5f, 0.7f)
                            );


                    }
                }
                else
                {
                    // Outside the ship flag the scale settles slowly toward 0.8 times the default.
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.8f;
                }


                // X offset runs from i_0 at action_timer 0 to 1.5*i_0 at 100.
                arm_set_pos[i] = new Vector3(i_0 + i_0 * action_timer / 100f * 0.5f, 0, 0);

                //注意　回転してから移動計算する
                Vector3 v = arm_set_pos[i];
                // Both timers pull the arm inward. For arm 0 with both timers at 100, X stays 1.5;
                // with both at 0 it is 1 - 0.7 - 0.2 = 0.1.
                v.X -= i_0 * 0.7f * (100 - action_timer) / 100;
                v.X -= i_0 * 0.2f * (100 - selected_timer) / 100;

                // The offset is turned only about Z, first by the ship roll and then by the arm
                // roll.
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                //後方に調整
                Vector3 v_2 = new Vector3(0, 0, -1);
                // Unit vector pointing back along -Z, turned by ship yaw and Z roll.
                v_2 = Vector3.Transform(v_2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                v_2 = Vector3.Transform(v_2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // These become the previous-frame values read by the next move, hit checks and
                // drawing.
                pos[i] = jiki_pos + v + v_2;
                roll[i] = arm_set_roll[i];

            }
        }

        /// <summary>
        /// Scores only while this arm set is selected and the ship flag is set; otherwise it
        /// returns 0.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float pow = 0;

            if (selected_flg == true && all_e.get_jiki_flg())	//呼び出されているとき
            {
                pow += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }

            // The sum is scaled by the Y component of the resist value.
            pow *= all_e.get_resist().Y;

            return pow;
        }

        /// <summary>
        /// Same gate as hit_check, but it forwards EX_V and EX_N so an EX_N of 1 adds knockback and
        /// extra effects.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float pow = 0;

            if (selected_flg == true && all_e.get_jiki_flg())	//呼び出されているとき
            {
                pow += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }

            pow *= all_e.get_resist().Y;

            return pow;
        }

        //貫き剣のダメージチェック
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Accumulates over both arms, so later multipliers also scale damage already added by
            // arm 0.
            float pow = 0;

            for (int i = 0; i < MAX; i++)
            {
                //左右の判定
                float i_0 = -i * 2 + 1;

                //(要素の接触判定の検査　部分接触判定　前マスク　後マスク)
                Vector3 _d = new Vector3(H.X * i_0, 0, 0);
                _d = Vector3.Transform(_d, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
                // The segment tested is the blade extended by the target radius.
                Vector3 _c = sord_col_vect[i] + _d;
                Vector3 _a = _c;
                Vector3 _b = P - (pos[i] + sord_pos[i]);
                // _k is where P projects along the segment, as a fraction of its length. A
                // zero-length segment gives NaN, which fails every comparison.
                float _k = (_a.X * _b.X + _a.Y * _b.Y + _a.Z * _b.Z) / (_a.X * _a.X + _a.Y * _a.Y + _a.Z * _a.Z);
                // _m is the projection onto _d; when H.X is 0 it is NaN and only the _k test can
                // pass.
                float _m = (_d.X * _b.X + _d.Y * _b.Y + _d.Z * _b.Z) / (_d.X * _d.X + _d.Y * _d.Y + _d.Z * _d.Z);

                // Accepts points projecting inside the extended blade or up to one H.X behind its
                // start.
                if ((_k > 0 && _k < 1) || ((_m > -1) && (_m < 0)))
                {
                    Vector3 _e;			//当たり判定座標の始点座標から終点座標へのベクトル
                    _e.X = _k * _a.X;
                    _e.Y = _k * _a.Y;
                    _e.Z = _k * _a.Z;
                    // _f is the perpendicular offset from the segment line, still computed with _k
                    // in the _m case.
                    Vector3 _f = _b - _e;	//判定座標から水平に降ろした縦線の長さ

                    // Threshold example: H.X 0.5 and scale.Y 4.4 give 0.25 + 1.65 = 1.9 against
                    // the squared distance.
                    if (_f.LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.25f)
                    {
                        eye.set_shake(0.4f, 0.9f);
                        // Each arm that hits adds 50 and shakes the view.
                        pow += 50;

                        if (all_e.get_jiki_boost_roll_flg())
                        {
                            pow *= 1.25f;
                        }

                        // Each value from get_hit_type is removed from H.W at its weight (10000,
                        // 100, 100) before the next call; the remainder becomes kirichigai.
                        float H_8 = H.W;
                        float hit_type = all_e.get_hit_type(0, H_8);
                        H_8 -= hit_type * 10000f;
                        float toumei = all_e.get_hit_type(1, H_8);
                        H_8 -= toumei * 100f;
                        float hit_stop = all_e.get_hit_type(2, H_8);
                        H_8 -= hit_stop * 100f;
                        float kirichigai = H_8;

                        // Type 1 lengthens kirichigai; types 5 to 8 raise damage by 1.5 and
                        // shorten kirichigai.
                        if (hit_type == 1) kirichigai *= 1.8f;						//刺しダメージ最大回数
                        else if (hit_type >= 5 && hit_type < 9) { pow *= 1.5f; kirichigai *= 0.8f; }

                        // Hit-stop is sent after the kirichigai changes but before the type 6 to 8
                        // damage changes.
                        all_e.set_hit_stop(new Vector4(kirichigai, hit_stop, toumei, 0)); //ヒットストップ

                        // Example for a single hit: type 6 gives 50*1.5*0.2 = 15, type 7 gives 0,
                        // type 8 gives 300, with boost roll adding a further 1.25.
                        if (hit_type == 6) pow *= 0.2f;		//弱体化ダメージ
                        if (hit_type == 7) pow = 0;			//無効ダメージ
                        if (hit_type == 8) pow *= 4.0f;		//剥きダメージ(剥き後のダメージ増加)

                        if (EX_N == 1)
                        {
                            // The hit point is the segment start plus _k times the blade vector;
                            // it is used by every effect below.
                            Vector3 t_v = pos[i] + sord_pos[i] + sord_col_vect[i] * _k;
                            t_v -= P;
                            t_v.Z = 0;

                            // When the hit point is within 0.5 of P in XY, the push defaults to
                            // straight down.
                            if (t_v.Length() < 0.5f) t_v = new Vector3(0, -1, 0);
                            else t_v.Normalize();

                            // EX_V.X scales the push direction and EX_V.Y is passed alongside.
                            all_e.add_hit_back(t_v * EX_V.X, EX_V.Y);

                            float tt = (float)(rnd.NextDouble() - 0.5) * 360;
                            // Two passes (xx = 1, 2), giving burst sizes 20 and 30.
                            for (float xx = 1; xx < 3; xx++)
                            {
                                tt += (float)(rnd.NextDouble() - 0.5) * 30;

                                float ss = (2 + (float)rnd.NextDouble() * 2) * 2;
                                all_e.light_01.set_obj(		//光跡エフェクト
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                    15,
                                    new Vector3(0, 0.35f, 0),	//move
                                    roll[i] + new Vector3(0, 0, tt),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.08f,
                                    new Vector4(1, 0.2f, 0.2f, 0.8f)
                                    );

                                all_e.bom_ef_3.set_obj(
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                    10 * (xx + 1),
                                    1.5f * (xx + 1),
                                    -0.4f,
                                    new Vector4(1, 0.2f, 0.2f, 0.8f)
                                    );
                            }

                            //ヒット音を鳴らす
                            all_e.se.play_se_hit(4);
                        }
                        else if (hit_type == 1)	//刺し
                        {
                            all_e.se.play_se_hit(3);
                        }

                        // Chips and the trail go to type 1 and types 6 to 8; type 5 gets the
                        // damage bonus but the plain spark.
                        if (hit_type == 1 || (hit_type > 5 && hit_type < 9))
                        {
                            int i2;
                            for (i2 = 0; i2 < 4; i2++)
                            {
                                // Heavy chips spread over 120 to 240 degrees.
                                float t5 = (180 + (((float)rnd.NextDouble() - 0.5f) * 120.0f));

                                chip.set_obj(	//チップエフェクト 本体成分大
                                pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                1,
                                40 + rnd.Next(0, 20),
                                1.5f + (float)rnd.NextDouble(),
                                -0.01f,//落下加速度
                                new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                new Vector4(0, 0, t5, 0),
                                new Vector4(1, 0.4f, 0, 1)	//赤っぽく
                                );
                            }

                            int i3;
                            for (i3 = 0; i3 < 4; i3++)
                            {
                                // Light chips spread wider, 60 to 300 degrees, with no fall
                                // acceleration.
                                float t5 = (180 + (((float)rnd.NextDouble() - 0.5f) * 240.0f));

                                chip.set_obj(	//チップエフェクト 本体成分小
                                pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                1,
                                20 + rnd.Next(0, 20),
                                0.8f + (float)rnd.NextDouble(),
                                -0.0f,//落下加速度
                                new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),
                                new Vector4(0, 0, t5, 0),
                                new Vector4(1, 0.8f, 0, 1)
                                );
                            }

                            // One trail, angled 90 degrees toward the arm's side plus or minus
                            // 22.5.
                            float tt = 1;
                            float _t = ((float)(rnd.NextDouble() - 0.5) * 45);
                            _t += 90 * i_0;
                            for (float xx = 0; xx < tt; xx++)
                            {
                                float ss = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                all_e.light_01.set_obj(		//光跡エフェクト
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                    15,
                                    new Vector3(0, 0.35f, 0),	//move
                                    roll[i] + new Vector3(0, 0, _t),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.08f,
                                    new Vector4(1, 0.4f, 0.15f, 0.2f)	//奥義金
                                    );
                            }
                        }
                        else	//通常何かにあたった時の火花
                        {
                            // One spark; with xx = 0 its angle is just the random 0 to 180.
                            float tt = 1;
                            float _t = (float)rnd.NextDouble() * 180;
                            for (float xx = 0; xx < tt; xx++)
                            {
                                float ss = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(		//光跡エフェクト
                                    pos[i] + sord_pos[i] + sord_col_vect[i] * _k,
                                    10,
                                    new Vector3(0, 0.35f, 0),	//move
                                    new Vector3(0, 0, 360 / tt * xx + _t),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.05f,
                                    new Vector4(1, 0.4f, 0.15f, 0.2f)	//奥義金
                                    );
                            }
                        }
                    }

                }
            }

            // The result is never negative.
            if (pow > 0) return pow;
            return 0;
        }

        /// <summary>
        /// Chooses the explosion by ht: 0 small, 1 strong, 100 shock wave; any other value does
        /// nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            //爆発出現処理
            Vector4 c = new Vector4(0, 1, 1, 1);

            if (ht == 0) all_e.bom_ef.set_obj(P, 2, 1, c); //爆発エフェクト表示処理
            if (ht == 1)
            {	//弱点部位爆発　強エフェクト	
                all_e.bom_ef.set_obj(P, 8, 4, c); //爆発エフェクト表示処理
            }
            if (ht == 100)
            {	//衝撃爆風エフェクト
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1, 1), 0.10f, 0.10f, 0 + 0.8f, -0.005f, c);
            }

        }

        //オーバーライドして描画の処理を追加できるそれぞれの子クラスで設定する
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// The meshes are drawn here at full scale and alpha; Draw itself emits nothing.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1, 1);
        }

        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                // Arms whose flg is false are skipped.
                if (flg[i] == false) continue;

                foreach (ModelMesh mesh in mod[i].Meshes)
                {
                    foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    {
                        // Pass 1 by default; pass 0 when the mesh's EmissiveColor has length above
                        // 1.
                        int tec = 1;
                        if (meshpart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            tec = 0;

                        // Effect and pass Begin come before the parameter changes, which is why
                        // CommitChanges follows them.
                        meshpart.Effect.Begin();
                        meshpart.Effect.CurrentTechnique.Passes[tec].Begin();

                        base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshpart.StreamOffset, meshpart.VertexStride);
                        base.GraphicsDevice.VertexDeclaration = meshpart.VertexDeclaration;
                        base.GraphicsDevice.Indices = mesh.IndexBuffer;

                        meshpart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        meshpart.Effect.Parameters["View"].SetValue(eye.get_view());

                        meshpart.Effect.Parameters["alfa"].SetValue(1 * alfa);

                        //操作用　主機にくっついてる部分
                        Matrix _w = Matrix.Identity;
                        Matrix _i = Matrix.Identity;
                        _w *= Matrix.CreateScale(scale[i] * scl);
                        _w *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                        _w *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                        _w *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                        _w *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        _w *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        _w *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                        // Inverted before translation, so _i undoes only scale and rotation for
                        // the lighting parameters.
                        _i = Matrix.Invert(_w);

                        _w *= Matrix.CreateTranslation(pos[i]);
                        meshpart.Effect.Parameters["World"].SetValue(_w);

                        //ランバートのやり方
                        set_effect_paramater_Lumber_i(meshpart, _i);

                        // Sends parameters changed after Begin to the device before drawing.
                        meshpart.Effect.CommitChanges();

                        base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            meshpart.BaseVertex, 0, meshpart.NumVertices,
                            meshpart.StartIndex, meshpart.PrimitiveCount);

                        // Pass and effect end in reverse order of Begin.
                        meshpart.Effect.CurrentTechnique.Passes[tec].End();
                        meshpart.Effect.End();
                    }
                }
            }
        }
    }
}
