/*
 * Drives a pair of mirrored sword arms attached to the player's ship. Each frame, move() eases
 * both arms toward a pose taken from a six-step combo table, places them around the ship and
 * builds one world-space blade segment per arm. Arm 0 uses a mirror factor of +1 and arm 1 uses
 * -1, so one set of targets serves both sides. hit_check and hit_check_EX test an incoming point
 * against the blade segments from the latest move(), and turn a contact into damage, hit stop,
 * knockback and particles through the shared All_effect object. draw_sub renders both arm models
 * with the same scale and rotation order used for the blades, so the drawn sword and its hit
 * segment line up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;
using Microsoft.DirectX.DirectInput;

namespace jalvaNex {
    class ARM_16 : ARM_BASE {

        /// <summary>
        /// Number of arms. The arrays below are sized by it but indexed in loops bounded by the
        /// inherited MAX, so the two must agree.
        /// </summary>
        const int JIKI_MAX = 2;
        /// <summary>
        /// pori is indexed by arm number in move(), so this must be at least the arm count.
        /// </summary>
        const int MOD_MAX = 2;
        /// <summary>
        /// Number of combo steps in the act_* tables. act_mode stays in 0..ACT_MAX-1 because
        /// advancing past the last step wraps to 0.
        /// </summary>
        const int ACT_MAX = 6;

        All_effect all_e;
        Chip_effect_01 chip;
        /// <summary>
        /// Multiplier from arm X scale to blade length: with the step 0 selected scale of 4.4, the
        /// blade is 4.4 * 1.4 = 6.16 long.
        /// </summary>
        float d_scl = 1.4f;
        /// <summary>
        /// A single offset shared by both arms, not one per arm. move() eases it toward
        /// act_pos[act_mode] once per arm and mirrors its X for each side when placing the arms.
        /// </summary>
        Vector3 act_sord_pos = Vector3.Zero;
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Base scale from which every target scale in move() is derived.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        /// <summary>
        /// The old_* fields receive a copy of this frame's values at the end of each arm's pass in
        /// move().
        /// </summary>
        Vector3[] old_pos = new Vector3[JIKI_MAX];
        Vector3[] old_arm_roll = new Vector3[JIKI_MAX];
        Vector3 old_jiki_pos = Vector3.Zero;
        Vector3 old_jiki_roll = Vector3.Zero;
        Vector3[] old_sord_vect = new Vector3[JIKI_MAX];
        Vector3[] old_sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Per-arm effect object, fed the blade midpoint and size on each update while
        /// selected_timer is above zero.
        /// </summary>
        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[MOD_MAX];
        /// <summary>
        /// Current combo step, shared by both arms; it indexes every act_* table.
        /// </summary>
        int act_mode;
        /// <summary>
        /// Time spent in the current step, advanced at the hit-stop-scaled rate stop_f.
        /// </summary>
        float act_timer;
        /// <summary>
        /// Per-step targets: act_roll is the arm rotation in degrees and act_pos the shared offset.
        /// act_time_min and act_time_max bound the exclusive window in which a fresh press advances
        /// the step. act_k is the fraction of the gap kept per update (higher is slower), and
        /// act_scle multiplies the selected arm scale.
        /// </summary>
        Vector3[] act_roll = new Vector3[ACT_MAX];
        Vector3[] act_pos = new Vector3[ACT_MAX];
        float[] act_time_min = new float[ACT_MAX];
        float[] act_time_max = new float[ACT_MAX];
        float[] act_k = new float[ACT_MAX];
        float[] act_scle = new float[ACT_MAX];
        /// <summary>
        /// Edge latch, set on the first update the button bit is seen and cleared once it is
        /// released, so a held button advances the combo at most once.
        /// </summary>
        bool push_act;
        /// <summary>
        /// Blade vector per arm from base to tip, rotated by the arm rotation and then the ship
        /// rotation.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        /// <summary>
        /// Offset from the arm position to the blade base; the blade spans pos + sord_pos to pos +
        /// sord_pos + sord_col_vect.
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];

        /// <summary>
        /// Rises toward 100 while selected and falls toward 0 otherwise. It widens the arms'
        /// sideways spread and keeps blade geometry alive while it is above zero.
        /// </summary>
        float selected_timer;


        /// <summary>
        /// Resets both arms, fills the combo table, and creates one chip effect plus two trail
        /// effects registered as game components.
        /// </summary>
        public ARM_16( Game game, EYE_STATE E, All_effect AL, int Random_Seed )
            : base( game, E, JIKI_MAX, MOD_MAX, Random_Seed )
        {
            all_e = AL;

            // Model asset path per arm, indexed like the other per-arm arrays.
            mod_name[0] = "MODEL/jiki/body/jiki_arm_16_right";
            mod_name[1] = "MODEL/jiki/body/jiki_arm_16_left"; 

            for ( int j = 0; j < MAX; j++ ) {
                HP[j] = 100;
                pos[j] = Vector3.Zero;
                roll[j] = Vector3.Zero;
                // scale_def becomes 2 on every axis, so the selected target in step 0 is 2 * 2.2 =
                // 4.4.
                scale[j] = Vector3.One * 2.0f;
                scale_def[j] = scale[j];
                timer[j] = 0;
                dead_timer[j] = 0;
                flg[j] = false;
                arm_set_pos[j] = Vector3.Zero;
                arm_set_roll[j] = Vector3.Zero;
                sord_col_vect[j] = Vector3.Zero;
                sord_pos[j] = Vector3.Zero;
                old_pos[j] = Vector3.Zero;
                old_arm_roll[j] = Vector3.Zero;
                old_jiki_roll = Vector3.Zero;
                old_jiki_pos = Vector3.Zero;
                old_sord_vect[j] = Vector3.Zero;
                old_sord_pos[j] = Vector3.Zero;
                hit_size[j] = new Vector4( 0.5f, 0, 0, 1 );
            }
            
            act_mode = 0;
            act_timer = 0;
            for ( int i = 0; i < ACT_MAX; i++ ) {
                act_pos[i] = Vector3.Zero;
                act_roll[i] = Vector3.Zero;
                act_time_min[i] = 0;
                act_time_max[i] = 0;
                act_k[i] = 0;
                act_scle[i] = 1;
            }

            //ニュートラル
            act_roll[0] = new Vector3( 0, 0, -25 );
            act_pos[0] = new Vector3( 0, 0, 0 );
            // Step 0 never counts time, because act_timer only advances when act_mode != 0.
            // act_timer therefore stays 0 inside this wide window, and any fresh press moves to
            // step 1.
            act_time_min[0] = -999;
            act_time_max[0] = 999;
            act_k[0] = 0.9f;
            act_scle[0] = 1;
            
            //ホバーアタック
            act_roll[1] = new Vector3( 0, 0, 200 );
            act_pos[1] = new Vector3( 0, 0, 0 );
            // Step 1 accepts the next press only while 30 < act_timer < 120; past 120 it falls
            // back to step 0.
            act_time_min[1] = 30;
            act_time_max[1] = 120;
            act_k[1] = 0.9f;
            act_scle[1] = 1;

            //ロングレンジ
            act_roll[2] = new Vector3( 0, 0, -90 );
            // Step 2 pushes the shared offset 3 units outward (X is mirrored per side) and doubles
            // the arm scale target.
            act_pos[2] = new Vector3( 3f, 0, 0 );
            act_time_min[2] = 30;
            act_time_max[2] = 60;
            act_k[2] = 0.925f;
            act_scle[2] = 2;

            //スイング
            act_roll[3] = new Vector3( 90, -180, -90 );
            // Step 3 also changes blade geometry in move() and in the hit test: longer blade,
            // flipped grip, larger hit radius and damage bonus.
            act_pos[3] = new Vector3( -2.5f, 0, -2 );
            act_time_min[3] = 30;
            act_time_max[3] = 120;
            act_k[3] = 0.725f;
            act_scle[3] = 1.5f;

            //パワースイング
            act_roll[4] = new Vector3( 360, -180, -90 );
            act_pos[4] = new Vector3( -10f, 0, -2 );
            // Min equals max, so no press can fall inside the window; step 4 only ends by timing
            // out after 60 and returning to step 0.
            act_time_min[4] = 60;
            act_time_max[4] = 60;
            act_k[4] = 0.9f;
            act_scle[4] = 1.5f;

            //連続使用不可
            act_roll[5] = act_roll[0];
            act_pos[5] = act_pos[0];
            // Min above max leaves the press window empty; this step ends when act_timer passes
            // 30.
            act_time_min[5] = 999;
            act_time_max[5] = 30;
            act_k[5] = 0.9f;
            act_scle[5] = 1;

            // move() raises this to 1.25 while the arms are selected and sets it back to 1
            // otherwise.
            boost_roll_speed = 1;

            // The effect objects are registered as game components here and disposed in Dispose.
            chip = new Chip_effect_01( game, E, Random_Seed );
            game.Components.Add( chip );

            pori[0] = new jiki_arm_01_pori_effect_01( game, E, AL, Random_Seed );
            game.Components.Add( pori[0] );
            pori[1] = new jiki_arm_01_pori_effect_01( game, E, AL, Random_Seed );
            game.Components.Add( pori[1] );

            // XNA updates and draws components with lower UpdateOrder and DrawOrder values first.
            this.DrawOrder = 50;
            this.UpdateOrder = 20;

        }
        /// <summary>
        /// Disposes the three effect objects created by the constructor before the base cleanup.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();

            base.Dispose( disposing );
        }

        /// <summary>
        /// Runs both arms in turn. It advances the combo, eases each arm's rotation, scale and
        /// offset toward the current targets, rebuilds the blade segment, then places the arm
        /// relative to the ship.
        /// </summary>
        protected override void move() {
            // Hit stop slows animation: 0.7 + 0.3 * get_hit_stop(), so 1.0 when that returns 1 and
            // 0.7 when it returns 0.
            float stop_f = 0.7f + 0.3f * all_e.get_hit_stop();
            for ( int i = 0; i < MAX; i++ ) {
                // Mirror factor: +1 for arm 0, -1 for arm 1.
                float j_r = -i * 2 + 1;
                // Cycles through 0..99.
                timer[i]++;
                if(timer[i] >= 100) {
                    timer[i] = 0;
                }
                if ( all_e.get_jiki_flg() ) {
                    //自機フラグがtrueだったら、つまり自機がヒットポイント持っていたら
                    if ( selected_flg ) {
                        //選択されていたら
                        selected_timer += 2;
                        if ( selected_timer > 100 ) {
                            selected_timer = 100;
                        }

                        if ( act_mode != 0 ) {
                            // The combo state is shared but updated inside the per-arm loop, so
                            // act_timer gains stop_f once per arm, 2 * stop_f per move() call.
                            // selected_timer and action_timer likewise rise by 4 per call.
                            act_timer += 1 * stop_f;
                        }
                        // Timing out returns to step 0; since step 0 never advances the timer,
                        // this only fires in steps 1 to 5.
                        if ( act_timer > act_time_max[act_mode] ) {
                            act_mode = 0;
                            act_timer = 0;
                        }

                        // Lowest bit of key log entry 0; thanks to push_act, only its first frame
                        // counts.
                        if ( ( all_e.key.get_key_log( 0 ) & 1 ) == 1 ) {
                            if ( !push_act ) {
                                push_act = true;
                                // Both bounds are exclusive. In step 1, a press at act_timer 50
                                // moves to step 2 and zeroes the timer, while a press at 20 is
                                // taken by the latch and does nothing.
                                if ( act_timer < act_time_max[act_mode] && act_timer > act_time_min[act_mode] ) {
                                    if ( act_mode < ACT_MAX - 1 ) {
                                        act_mode++;
                                    }
                                    else {
                                        act_mode = 0;
                                    }
                                    act_timer = 0;
                                }
                            }
                        }
                        else {
                            push_act = false;
                        }

                        action_timer += 2;
                        //行動可能度が上がってくる(できるだけ早く)
                        if ( action_timer > 100 ) {
                            action_timer = 100;
                        }

                        //腕の定位置
                        float a_k = 1 - act_k[act_mode];
                        //この作用割合が小さい(値←＞1が逆作用最大値)と値が変化しないので
                        //定位置に行かないのでとっても速くしてある
                        a_k *= stop_f;
                        // For arm 1, Y and Z flip sign, while X is multiplied by j_r twice and
                        // keeps its sign. For example, step 3 (90, -180, -90) becomes (90, 180,
                        // 90).
                        Vector3 act_form = act_roll[act_mode] * j_r;
                        act_form.X = act_form.X * j_r;
                        // Subtract, scale, add back: arm_set_roll moves toward act_form, keeping
                        // (1 - a_k) of the difference. In step 3 with stop_f 1, a_k = 0.275, so
                        // 27.5% of the angle gap closes per pass.
                        arm_set_roll[i] -= act_form;
                        arm_set_roll[i] *= 1 - a_k;
                        arm_set_roll[i] += act_form;

                        // The shared offset is eased once per arm, so it converges twice per call.
                        act_sord_pos -= act_pos[act_mode];
                        act_sord_pos *= 1 - a_k;
                        act_sord_pos += act_pos[act_mode];

                        //腕のスケール
                        scale[i] -= scale_def[i] * 2.2f * act_scle[act_mode];
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 2.2f * act_scle[act_mode];

                        boost_roll_speed = 1.25f;

                    }
                    else {
                        // Not selected: the arms ease back to a mirrored 30 degree tilt, shrink
                        // toward scale_def * 0.8 = 1.6, and the combo resets.
                        boost_roll_speed = 1;
                        //非選択(押してない) 腕
                        selected_timer -= 2;
                        if ( selected_timer < 0 ) {
                            selected_timer = 0;
                        }

                        action_timer += 2;
                        //行動可能度が上がってくる(できるだけ早く)
                        if ( action_timer > 100 ) {
                            action_timer = 100;
                        }

                        // Keeps 95% of the gap to (0, 0, -30 * j_r) each pass, giving a slow
                        // return.
                        arm_set_roll[i] -= new Vector3( 0, 0, -30 * j_r );
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3( 0, 0, -30 * j_r );

                        //腕のスケール
                        scale[i] -= scale_def[i] * 0.8f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 0.8f;

                        act_mode = 0;
                        act_timer = 0;

                        // The offset loses 10% per pass toward zero.
                        act_sord_pos *= 0.9f;
                    }
                    //ここからは選択されている時
                    if ( selected_timer > 0 ) {

                        //まず剣の形態のベクトルと位置
                        sord_col_vect[i] = new Vector3( scale[i].X * d_scl * j_r, 0, 0 );

                        if ( act_mode == 3 ) {
                            // Step 3 lengthens the blade by 20%.
                            sord_col_vect[i] *= 1.2f;
                        }

                        //ベクトル回転
                        //まずは腕の回転を反映 roll(アーム) -> all_e.jiki_roll(キャラ全体)の順で反映
                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationX( MathHelper.ToRadians( roll[i].X ) ) );
                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationY( MathHelper.ToRadians( roll[i].Y ) ) );
                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationZ( MathHelper.ToRadians( roll[i].Z ) ) );

                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationX( MathHelper.ToRadians( jiki_roll.X ) ) );
                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationY( MathHelper.ToRadians( jiki_roll.Y ) ) );
                        sord_col_vect[i] = Vector3.Transform( sord_col_vect[i],
                            Matrix.CreateRotationZ( MathHelper.ToRadians( jiki_roll.Z ) ) );

                        //剣の持つ位置 腕の根本から柄の終端まで。
                        Vector3 sord_grip = new Vector3( scale[i].X * d_scl * j_r * 0.25f, 0, 0 );
                        if ( act_mode == 3 ) {
                            sord_grip *= -0.5f;
                        }
                        Vector3 sord_pos_v = new Vector3( 0, -scale[i].Y * 0.25f, 0 ) + sord_grip;//腕の横から垂らす位置
                        // Rotated in the same order as the blade vector, so both stay in one
                        // frame.
                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationX( MathHelper.ToRadians( roll[i].X ) ) );
                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationY( MathHelper.ToRadians( roll[i].Y ) ) );
                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationZ( MathHelper.ToRadians( roll[i].Z ) ) );

                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationX( MathHelper.ToRadians( jiki_roll.X ) ) );
                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationY( MathHelper.ToRadians( jiki_roll.Y ) ) );
                        sord_pos_v = Vector3.Transform( sord_pos_v,
                            Matrix.CreateRotationZ( MathHelper.ToRadians( jiki_roll.Z ) ) );


                        sord_pos[i] = sord_pos_v;
                        //この数値を剣の位置に足しこむとで出る位置が腕の中央位置

                        //剣のヒットタイプ
                        Vector3 P = pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f;
                        // Effect size is 55% of blade length; step 3 divides it by 1.8.
                        float s = sord_col_vect[i].Length() * 0.55f;
                        if ( act_mode == 3 ) {
                            s /= 1.8f;
                        }
                        // Arm i drives its own trail effect pori[i].
                        pori[i].set_obj( P, 25.0f, arm_set_roll[i], jiki_roll, new Vector3( 0, -0.1f, 0f ), s, new Vector4( 1.0f, 0.2f, 1.0f, 0.3f ) );


                    }
                }
                else {
                    //腕のスケール
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f;
                    scale[i] += scale_def[i] * 0.8f;

                    act_mode = 0;
                    act_timer = 0;

                    act_sord_pos *= 0.9f;

                }

                //ここからは死んだ時の初期化コード
                //arm_set_posは固定値 固定で
                arm_set_pos[i] = new Vector3( j_r + j_r * action_timer / 100f * 0.5f, 0, 0f );
                
                //死亡時の修正と合計合成
                Vector3 q = arm_set_pos[i];
                // Both timers pull the arm inward. With action_timer and selected_timer at 100, X
                // stays 1.5 * j_r; with both at 0, it becomes (1 - 0.7 - 0.2) * j_r = 0.1 * j_r.
                q.X -= (j_r * 0.7f) * ( 100 - action_timer ) / 100;
                q.X -= ( j_r * 0.2f ) * ( 100 - selected_timer ) / 100;
                Vector3 sord_set = act_sord_pos;
                // Mirror the shared offset's X for this side before adding it.
                sord_set.X *= j_r;
                q += sord_set;
                //最終合計

                //まずは回転を反映(all_e.jiki_roll -> roll の順で反映)
                q = Vector3.Transform( q,
                    Matrix.CreateRotationZ( MathHelper.ToRadians( jiki_roll.Z ) ) );
                q = Vector3.Transform( q,
                    Matrix.CreateRotationZ( MathHelper.ToRadians( arm_set_roll[i].Z ) ) );
                
                //位置を反映
                pos[i] = jiki_pos + q;
                
                //回転をセット
                roll[i] = arm_set_roll[i];

                old_pos[i] = pos[i];
                old_sord_pos[i] = sord_pos[i];
                old_sord_vect[i] = sord_col_vect[i];
                old_arm_roll[i] = arm_set_roll[i];
                old_jiki_pos = jiki_pos;
                old_jiki_roll = jiki_roll;

            }
        }

        /// <summary>
        /// Sword damage only while selected and the ship has hit points; the total is scaled by
        /// get_resist().Y. EX_N is 0, so no knockback is applied.
        /// </summary>
        public override float hit_check( Vector3 P, Vector4 H, float D ) {
            float damage = 0;
            if ( selected_flg && all_e.get_jiki_flg() ) {
                damage += hit_check_damage_sord( P, H, D, Vector3.Zero, 0 );
            }
            damage *= all_e.get_resist().Y;
            return damage;
        }
        /// <summary>
        /// Same as hit_check, but passes knockback data through: EX_N == 1 enables knockback scaled
        /// by EX_V.X with EX_V.Y.
        /// </summary>
        public override float hit_check_EX( Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N ) {
            float damage = 0;
            if ( selected_flg && all_e.get_jiki_flg() ) {
                damage += hit_check_damage_sord( P, H, D, EX_V, EX_N );
            }
            damage *= all_e.get_resist().Y;
            return damage;
        }
        /// <summary>
        /// Tests P, with radius H.X, against each arm's blade segment from the latest move(). Each
        /// arm that connects adds damage and triggers hit stop, sound and effects.
        /// </summary>
        float hit_check_damage_sord( Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N ) {
            float damage = 0;
            for ( int i = 0; i < MAX; i++ ) {
                float j_r = -i * 2 + 1;

                //size_checkの計算
                float sord_col_vect_len = sord_col_vect[i].Length();
                if ( sord_col_vect_len <= 1 ) {
                    sord_col_vect_len = 1;
                }
                //相手の線長さ/このベクトル(腕)の単位化
                float size_check = H.X / sord_col_vect_len;
                //P2の速度、size_check倍したの相手ベクトルが出る
                Vector3 P2_vect_size = sord_col_vect[i] * size_check;
                //P2の速度 + 相手ベクトルで、どのくらい伸びているかと
                //2人のベクトルを足して伸ばしてみたいな
                Vector3 P2_vector = sord_col_vect[i] + P2_vect_size;
                //まず以前からあったベクトルの方から
                //以前はArmの全長をサイズ計算して使っていたが計算が重すぎたので
                //この計算になった、一応上だけで計算するように式は改変したはず
                Vector3 large_vect = P2_vector;

                /*
                 * (α*e1)(e2-x) 内積計算
                 * (α*e1 * e2-x)
                 * Xに関して解いてみる
                 * α*α*P2v[x,y,z] * P2-E[x,y,z]
                 * α * xα * p2v[x],xα * p2v[y],xα * p2v[z]
                 *   * (p2-x)[x],(p2-x)[y],(p2-x)[z]
                 *   
                 * α*α*P2v[x]*P2-E[x] =
                 * xα * p2v[x] * (p2-x)[x] + xα * p2v[y] * (p2-x)[y] + xα * p2v[z] * (p2-x)[z]
                 * 
                 * α*α*P2v[x]*P2-E[x] =
                 * xα * ( p2v[x] * (p2-x)[x] + p2v[y] * (p2-x)[y] + p2v[z] * (p2-x)[z] )
                 * 
                 * α =
                 * ( p2v[x] * (p2-x)[x] + p2v[y] * (p2-x)[y] + p2v[z] * (p2-x)[z] )
                 * / ( α*P2v[x]*P2-E[x] )
                 * 
                 * で、αは0<=α<=1の値しか認めないから
                 * これで計算してもx座標はこれでよろしいですよ的地点より手前という
                 * 相手の座標が出てくるわけなんだな、
                 */

                float hit_distance_0 = Vector3.Dot( large_vect, P - ( pos[i] + sord_pos[i] ) ) / Vector3.Dot( large_vect, large_vect );
                //次に体力0以下の時、体力の元であるベクトルだけで判定
                //こっちはP2の速度のベクトル
                float hit_distance_hp = Vector3.Dot( P2_vect_size, P - ( pos[i] + sord_pos[i] ) ) / Vector3.Dot( P2_vect_size, P2_vect_size );

                // Steps 3 and 4 add 9 to the squared-distance limit, and step 2 adds 9 through
                // long_range_size.
                float parry_size = 0f;
                if ( act_mode == 3 || act_mode == 4 ) {
                    parry_size = 9.0f;
                }
                float long_range_size = 0f;
                if ( act_mode == 2 ) {
                    long_range_size = 9.0f;
                }
                //まず腕のベクトルのヒットサイズでの場合(hit_distance_0)
                //次に死亡時、腕のベクトルでのヒットサイズなので実質判定がなくなるが
                //体力はx * size_checkで求めているので、xは算出できる、その値で判定する
                //ただ、相手の横幅はEX_Nで値をもらってるだけなので、判定は相手の
                //横幅を足しこまない
                if ( ( hit_distance_0 > 0 && hit_distance_0 < 1 ) || ( hit_distance_hp > -1 && hit_distance_hp < 0 ) ) {
                    // hit_distance_0 is the projection parameter of P - base onto large_vect; 0..1
                    // means P lies alongside the extended blade. The second test accepts points up
                    // to H.X behind the base. If a blade vector is still zero, both quotients are
                    // 0/0 = NaN, every comparison is false, and that arm scores nothing.
                    Vector3 large_vector2;
                    large_vector2.X = hit_distance_0 * large_vect.X;
                    large_vector2.Y = hit_distance_0 * large_vect.Y;
                    large_vector2.Z = hit_distance_0 * large_vect.Z;
                    // Squared distance to the projected point, against H.X² + scale.Y * d_scl *
                    // 0.4 plus the step terms. With H.X 1 and scale.Y 4.4, the limit is 1 + 2.464
                    // = 3.464, about 1.86 units, or 12.464 in step 2.
                    if ( ( P - ( pos[i] + sord_pos[i] ) - ( large_vector2 ) ).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.4f + long_range_size + parry_size ) {

                        // Camera shake on every contact.
                        eye.set_shake( 0.4f, 0.9f );

                        // Damage bonus by step: step 2 +10, step 3 +80, step 4 +60, others 0. A
                        // step 3 hit therefore adds 40 + 80 = 120.
                        float size_check_add = 0;
                        if ( act_mode == 2 ) {
                            size_check_add = 10;
                        }
                        if ( act_mode == 3 ) {
                            size_check_add = 80;
                        }
                        if ( act_mode == 4 ) {
                            size_check_add = 60;
                        }
                        if ( act_mode == 5 ) {
                            size_check_add = 0;
                        }
                        // damage accumulates across both arms. The boost multiplier and the type
                        // 6/7/8 factors below act on the running total, including a hit already
                        // counted from the other arm.
                        damage += 40f + size_check_add;

                        // Boost multiplies by 1.5, e.g. 120 becomes 180.
                        if ( all_e.get_jiki_boost_roll_flg() ) {
                            damage *= 1.5f;
                        }

                        // all_e.get_hit_type reads three values from H.W in turn, each subtracted
                        // out with the weights shown, and the remainder is taken as the hit-stop
                        // time.
                        float HT = H.W;
                        float jump_hit_type = all_e.get_hit_type( 0, HT );
                        HT -= jump_hit_type * 10000;
                        float jump_speed = all_e.get_hit_type( 1, HT );
                        HT -= jump_speed * 100;
                        float back_jump_speed = all_e.get_hit_type( 2, HT );
                        HT -= back_jump_speed * 100;
                        float hit_stop_time = HT;

                        // Type 1 lengthens hit stop by 80%, and types 5 to 8 shorten it by 20%.
                        if ( jump_hit_type == 1 ) {
                            hit_stop_time *= 1.8f;
                        }
                        else if ( jump_hit_type >= 5 && jump_hit_type < 9 ) {
                            hit_stop_time *= 0.8f;
                        }

                        // Hit stop is set before the type 6 to 8 damage changes, so it still
                        // triggers when type 7 zeroes the damage.
                        all_e.set_hit_stop( new Vector4( hit_stop_time, back_jump_speed, jump_speed, 0 ) );

                        // Type 6 keeps 20% of the damage, type 7 cancels it and type 8 multiplies
                        // it by 5.
                        if ( jump_hit_type == 6 ) {
                            damage *= 0.2f;
                        }
                        if ( jump_hit_type == 7 ) {
                            damage = 0;
                        }
                        if ( jump_hit_type == 8 ) {
                            damage *= 5;
                        }

                        // Knockback only for hit_check_EX callers passing EX_N 1.
                        if ( EX_N == 1 ) {
                            // Direction from P to the contact point on the blade, flattened to the
                            // XY plane. Under 0.5 long, it falls back to (0, -1, 0) rather than
                            // normalizing a near-zero vector.
                            Vector3 vect = pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0 - P;
                            vect.Z = 0;
                            if ( vect.Length() < 0.5f ) {
                                vect = new Vector3( 0, -1f, 0 );
                            }
                            else {
                                vect.Normalize();
                            }
                            all_e.add_hit_back( vect * EX_V.X, EX_V.Y );

                            // Random base angle in -180..180, then two iterations (n = 1, 2), each
                            // jittered by up to ±15 degrees and spawning a light and a burst that
                            // grow with n.
                            float a = ( (float)rnd.NextDouble() - 0.5f ) * 360;
                            for ( float n = 1; n < 3; n++ ) {
                                a += ( (float)rnd.NextDouble() - 0.5f ) * 30;
                                float scl = ( 2 + (float)rnd.NextDouble() * 2 ) * 2;
                                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 15f, new Vector3( 0.0f, 0.35f, 0.0f ), roll[i] + new Vector3( 0, 0, a ), Vector3.Zero, scl, -scl * 0.08f,
                                    new Vector4( 1.0f, 0.2f, 0.2f, 0.8f ) );
                                all_e.bom_ef_3.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 10 * ( n + 1 ), 1.5f * ( n + 1 ), -0.4f,
                                    new Vector4( 1.0f, 0.2f, 0.2f, 0.8f ) );
                            }

                            // Hit sound 4 for knockback hits; type 1 hits without knockback use
                            // sound 3.
                            all_e.se.play_se_hit( 4 );

                        }
                        else if ( jump_hit_type == 1 ) {
                            all_e.se.play_se_hit( 3 );
                        }

                        // Spark bursts for type 1 and types 6 to 8; type 5 goes to the single
                        // dimmer light below.
                        if ( jump_hit_type == 1 || ( jump_hit_type > 5 && jump_hit_type < 9 ) ) {
                            Vector4 color = new Vector4( 1.0f, 0.4f, 0.0f, 1.0f );
                            // Step 3 uses a brighter colour with components above 1.
                            if ( act_mode == 3 ) {
                                color = new Vector4( 3.0f, 0.2f, 0.5f, 1.5f );
                            }

                            // Two bursts of four chips at angles spread ±60 and ±120 degrees
                            // around 180; rnd.Next(0, 20) yields 0..19.
                            for ( int j = 0; j < 4; j++ ) {
                                float roll_2 = 180 + ( (float)rnd.NextDouble() - 0.5f ) * 120;
                                chip.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 1,
                                    40 + rnd.Next( 0, 20 ),
                                    1.5f + (float)rnd.NextDouble(), -0.01f,
                                    new Vector3( 0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0 ), new Vector4( 0, 0, roll_2, 0 ),
                                    color );
                            }

                            for ( int j = 0; j < 4; j++ ) {
                                float roll_2 = 180 + ( (float)rnd.NextDouble() - 0.5f ) * 240;
                                chip.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 1,
                                    20 + rnd.Next( 0, 20 ),
                                    0.8f + (float)rnd.NextDouble(), -0f,
                                    new Vector3( 0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0 ), new Vector4( 0, 0, roll_2, 0 ),
                                    color );
                            }

                            // One light tilted toward the arm's side at 90 * j_r plus up to ±22.5
                            // degrees; it is enlarged ×1.8 in step 2 and ×1.5 in step 3.
                            float light_num = 1;
                            float light_roll = ( (float)rnd.NextDouble() - 0.5f ) * 45;
                            light_roll += 90 * j_r;

                            for ( float s = 0; s < light_num; s++ ) {
                                float scl = ( 2 + (float)rnd.NextDouble() * 2 ) * 3.2f;
                                if ( act_mode == 2 ) {
                                    scl *= 1.8f;
                                }
                                if ( act_mode == 3 ) {
                                    scl *= 1.5f;
                                }
                                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 15f,
                                    new Vector3( 0.0f, 0.35f, 0.0f ), roll[i] + new Vector3( 0, 0, light_roll ), Vector3.Zero, scl, -scl * 0.08f,
                                    new Vector4( 1.5f, 0.25f, 0.4f, 0.2f ) );

                            }
                        }
                        else {
                            // Other hit types get one smaller light at a random angle in 0..180
                            // degrees.
                            float light_num = 1;
                            float light_roll = (float)rnd.NextDouble() * 180;
                            for ( float s = 0; s < light_num; s++ ) {
                                float scl = ( 1.0f + (float)rnd.NextDouble() * 1.5f ) * 1.2f;
                                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * hit_distance_0, 10f,
                                    new Vector3( 0.0f, 0.35f, 0.0f ), new Vector3( 0, 0, 360 / light_num * s + light_roll ), Vector3.Zero, scl, -scl * 0.05f,
                                    new Vector4( 1.0f, 0.4f, 0.15f, 0.2f ) );
                            }

                        }
                    }
                }
            }

            // Returns the summed damage, or 0 when no arm connected.
            if ( damage > 0 ) {
                return damage;
            }
            return 0;
        }
        /// <summary>
        /// Spawns an explosion effect at P chosen by ht: 0 and 1 use bom_ef at two sizes, 100 uses
        /// bom_ef_2, and any other value spawns nothing.
        /// </summary>
        private void set_bom( Vector3 P, int ht, Vector3 TP ) {
            Vector4 up = new Vector4( 0, 1, 1, 1 );
            if ( ht == 0 ) {
                all_e.bom_ef.set_obj( P, 2,
                    1, up );
            }
            if ( ht == 1 ) {
                all_e.bom_ef.set_obj( P, 8,
                    4, up );
            }
            if ( ht == 100 ) {
                all_e.bom_ef_2.set_obj_2( P, 1,
                    90, new Vector2( 1, 1 ), 0.1f, 0.1f, 0.8f, -0.005f,
                    up );
            }
        }

        /// <summary>
        /// Empty; the arms are drawn through draw_sub.
        /// </summary>
        public override void Draw( Microsoft.Xna.Framework.GameTime gameTime ) {
        }

        /// <summary>
        /// Draws both arms at their own scale and full alfa.
        /// </summary>
        public override void draw_sub() {
            draw_ramber_EX( 1, 1 );
        }
        /// <summary>
        /// Renders every arm whose flg is set, one mesh part at a time. scl multiplies the arm
        /// scale and alfa feeds the shader's alfa parameter.
        /// </summary>
        protected void draw_ramber_EX( float scl, float alfa ) {
            for ( int i = 0; i < MAX; i++ ) {
                if ( flg[i] ) {
                    foreach ( ModelMesh mesh in mod[i].Meshes ) {
                        foreach ( ModelMeshPart part in mesh.MeshParts ) {
                            // Pass 0 for parts whose EmissiveColor vector is longer than 1, pass 1
                            // otherwise.
                            int part_check = 1;
                            if ( part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1 ) {
                                part_check = 0;
                            }

                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[part_check].Begin();
                            GraphicsDevice.Vertices[0].SetSource( mesh.VertexBuffer, part.StreamOffset, part.VertexStride );
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue( eye.get_projection() );
                            part.Effect.Parameters["View"].SetValue( eye.get_view() );
                            part.Effect.Parameters["alfa"].SetValue( 1 * alfa );
                            // World matrix: scale, arm rotation X, Y, Z, ship rotation X, Y, Z,
                            // then translation, the same order move() uses for the blade.
                            Matrix roll_matrix = Matrix.Identity;
                            Matrix jiki_matrix = Matrix.Identity;
                            roll_matrix *= Matrix.CreateScale( scale[i] * scl );
                            roll_matrix *= Matrix.CreateRotationX( MathHelper.ToRadians( roll[i].X ) );
                            roll_matrix *= Matrix.CreateRotationY( MathHelper.ToRadians( roll[i].Y ) );
                            roll_matrix *= Matrix.CreateRotationZ( MathHelper.ToRadians( roll[i].Z ) );
                            roll_matrix *= Matrix.CreateRotationX( MathHelper.ToRadians( jiki_roll.X ) );
                            roll_matrix *= Matrix.CreateRotationY( MathHelper.ToRadians( jiki_roll.Y ) );
                            roll_matrix *= Matrix.CreateRotationZ( MathHelper.ToRadians( jiki_roll.Z ) );

                            // The inverse is taken before the translation is added, so it undoes
                            // only scale and rotation; it goes to set_effect_paramater_Lumber_i.
                            jiki_matrix = Matrix.Invert( roll_matrix );
                            roll_matrix *= Matrix.CreateTranslation( pos[i] );

                            part.Effect.Parameters["World"].SetValue( roll_matrix );
                            set_effect_paramater_Lumber_i( part, jiki_matrix );

                            // Parameters are changed after the pass has begun, so CommitChanges
                            // pushes them to the device before the draw call.
                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives( PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount );

                            part.Effect.CurrentTechnique.Passes[part_check].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }
    }
}
