/*
 * Runs a pair of mirrored enemy arms that follow a shared body position and rotation, open out
 * when selected, fire barrel shots with muzzle light and effects, and hurt incoming objects with a
 * sword-like segment along each arm. move() advances the shared timers, eases each arm's target
 * rotation and scale toward goals that depend on selected_flg and key input, then rebuilds each
 * arm's sword vectors for collision and effects. hit_check and hit_check_EX add up barrel-shot
 * damage and sword hits, unpack the hit type from H.W, and trigger hit stop, sound and sparks.
 * draw_ramber_EX renders each flagged arm with the same scale and rotation order that the sword
 * vectors use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    // 敵　自機アーム型１７

    class ARM_17 : ARM_BASE
    {
        // *** 定数 ***
        const int JIKI_MAX = 2;
        /// <summary>
        /// Sizes every per-arm array below, so index 0 and index 1 are the two arms; JIKI_MAX is
        /// only passed to the base constructor.
        /// </summary>
        const int MOD_MAX = 2;


        //共通
        All_effect all_e;                                   // 全体エフェクト
        /// <summary>
        /// Spark chips spawned at the contact point when a sword hit lands.
        /// </summary>
        Chip_effect_01 chip;                                // チップエフェクト
        /// <summary>
        /// Barrel-shot projectiles; their own hit check feeds into the damage total of
        /// hit_check_damage_sord.
        /// </summary>
        jiki_arm_17_shot_01 shot;                           // 味方型アーム１７：砲身ショット
        jiki_arm_17_shot_ef shot_ef;                        // 味方型アーム１７：砲身ショットエフェクト
        jiki_gun_17_ef ef;                                  // 味方型アーム１７：銃口エフェクト

        //メイン
        Vector3[] arm_set_pos = new Vector3[MOD_MAX];       // 位置設定
        /// <summary>
        /// Target rotation that each arm eases toward; move() copies it into roll at the end of
        /// every update.
        /// </summary>
        Vector3[] arm_set_roll = new Vector3[MOD_MAX];      // 回転設定
        /// <summary>
        /// Deployment progress shared by both arms, kept within 0 to 100; it scales the arm spread
        /// and the sword offset and gates firing.
        /// </summary>
        float selected_timer;                               // 回転加減速調整値
        /// <summary>
        /// Frame counter that wraps from 99 back to 0; modulo 3 and modulo 4 of it pace shots and
        /// shot effects.
        /// </summary>
        int gun_timer;                                      // 銃撃間隔調整値
        /// <summary>
        /// Rises by 1 per arm iteration while the player flag is set, capped at 12, and drops to
        /// 30% (but not below 0.5) on each sword hit.
        /// </summary>
        float damage_sorce;                                 // 武器ダメージエフェクト量
        /// <summary>
        /// Rest scale per arm; the selected and idle goals are 2.5 and 1.5 times this value.
        /// </summary>
        Vector3[] scale_def = new Vector3[MOD_MAX];         // スケール基本値
        jiki_arm_01_pori_effect_01_enemy[] pori =
            new jiki_arm_01_pori_effect_01_enemy[MOD_MAX];  // 味方型アーム１：ポリゴンエフェクト（緑）

        /// <summary>
        /// World-space direction and length of each arm's sword, measured from sord_pos; it is
        /// rebuilt only while selected_timer is above 0.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[MOD_MAX];     // アーム０４用：剣コリジョン用ベクター
        /// <summary>
        /// World-space offset from pos to the start of the sword segment, rotated the same way as
        /// sord_col_vect.
        /// </summary>
        Vector3[] sord_pos = new Vector3[MOD_MAX];          // アーム０４用：剣中心位置オフセット
        /// <summary>
        /// Multiplier applied to scale when sizing the sword vectors and the hit-distance
        /// allowance.
        /// </summary>
        float d_scl = 1.4f;                                  // アーム０４用：ダメージ剣用スケール値

        //コンストラクタ
        public ARM_17(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            // ***** 変数セット *****
            //共通
            all_e = AL;            

            //初期制御
            //モデル名
            mod_name[0] = "MODEL/ARENA/05/ARENA5_arm_right";   //１７：腕右
            // The index decides the mirror side in move(): index 0 uses r = +1 and index 1 uses r
            // = -1.
            mod_name[1] = "MODEL/ARENA/05/ARENA5_arm_left";    //１７：腕左

            //メイン
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100f;                                   //体力
                pos[i] = Vector3.Zero;                          //位置
                roll[i] = Vector3.Zero;                         //回転
                // Starting scale of 2 is also recorded as scale_def, so the selected goal works
                // out to 5 and the idle goal to 3.
                scale[i] = Vector3.One * 2.0f;                  //スケール
                scale_def[i] = scale[i];                        //スケール基本値
                timer[i] = 0;                                   //タイマー
                dead_timer[i] = 0f;                             //死亡タイマー
                flg[i] = false;                                 //存在フラグ
                arm_set_pos[i] = Vector3.Zero;                  //位置設定値
                arm_set_roll[i] = Vector3.Zero;                 //回転設定値
                sord_col_vect[i] = Vector3.Zero;                //コリジョン用ベクター
                sord_pos[i] = Vector3.Zero;                     //中心位置オフセット
                // Per-arm hit size kept by the base class; it is not read by this class's own hit
                // checks.
                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);    //ヒットサイズ
            }
            // Lowered to 0.6 while selected and set back to 1 when not, both in move().
            boost_roll_speed = 1f;                              //敵ターンスピード
            selected_timer = 0f;                                //作動位置切り替えタイマー
            gun_timer = 0;                                      //銃撃間隔調整値


            // *** 個別コンポーネント作成と登録 ***
            //チップエフェクト
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Each helper effect is registered as its own game component, so it updates and draws
            // independently of this arm.
            game.Components.Add(chip);

            //味方型アーム１：ポリゴンエフェクト（緑）
            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            // Each arm has its own polygon effect, so the sword glow in move() is set per index.
            game.Components.Add(pori[0]);
            pori[1] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);
            //味方型アーム１７：砲身ショット
            shot = new jiki_arm_17_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot);
            //味方型アーム１７：砲身ショットエフェクト
            shot_ef = new jiki_arm_17_shot_ef(game, E, AL, Random_Seed);
            game.Components.Add(shot_ef);
            //味方型アーム１７：銃口エフェクト
            ef = new jiki_gun_17_ef(game, E, AL, Random_Seed);
            game.Components.Add(ef);


            //描画順
            this.DrawOrder = 50;

            //動作順
            this.UpdateOrder = 20;
        }


        //終了
        protected override void Dispose(bool disposing)
        {
            // Releases the helper components created in the constructor before the base class
            // disposes itself.
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();
            shot.Dispose();
            shot_ef.Dispose();
            ef.Dispose();
            base.Dispose(disposing);
        }



        // *** 動作 ***
        //bullet移動
        protected override void move()
        {
            // Counts 0 to 99 and then wraps; it is advanced once per frame, before the per-arm
            // loop.
            gun_timer++;
            if (gun_timer >= 100)
            {
                gun_timer = 0;
            }


            //メイン
            for (int i = 0; i < MAX; i++)
            {
                // Mirror sign: r = +1 for arm 0 and r = -1 for arm 1, so every X offset and Z
                // angle below flips for the second arm.
                int r = (-i * 2) + 1;

                timer[i]++;
                if (timer[i] >= 100) { timer[i] = 0; }

                if (all_e.get_jiki_flg() == true)
                {
                    // Runs once per arm, so with two arms it climbs by 2 per frame until it
                    // reaches 12.
                    if (damage_sorce < 12) { damage_sorce+=1; }
                    if (selected_flg == true)
                    {
                        //作動状態
                        selected_timer += 10;
                        if (selected_timer > 100)
                        {
                            // Once clamped, every later pass adds 10 and is clamped again, so
                            // firing continues each frame the arm stays selected.
                            selected_timer = 100;
                            // Fires on every third frame of the gun_timer cycle, once the arm has
                            // fully deployed.
                            if ((gun_timer % 3 == 0))
                            {
                                //砲身ショット
                                //一部のパーツをランダムで振る
                                Vector3 gun_set_pos = new Vector3(((rnd.Next(-10, 11) * 0.15f)), ((rnd.Next(0, 11))) * 0.1f, 0);
                                gun_set_pos = Vector3.Transform(gun_set_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z + 90 * (r*(-1)))));

                                // The shot origin lies 1.1 sword lengths from the sword start,
                                // just beyond the sword tip.
                                Vector3 bom_pos = pos[i] + sord_col_vect[i] * 1.1f + sord_pos[i];

                                shot.set_obj(bom_pos + gun_set_pos,
                                             jiki_roll + roll[i] + new Vector3(0, 0, -90 * r), 1f);

                                //発射光
                                float sclr = (0.5f + ((float)((rnd.NextDouble()) * 1f))) * 3;
                                all_e.light_01.set_obj(bom_pos,
                                                       4.0f, new Vector3(0, 0, 0),
                                                       jiki_roll + roll[i], Vector3.Zero,
                                                       sclr, -sclr * 0.05f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                                //銃口エフェクト
                                Vector3 ran1;
                                // Muzzle effect angle jitter of -5 to +5 degrees around the arm's
                                // -90·r facing.
                                ran1 = new Vector3(0, 0, ((rnd.Next(-5, 6))));
                                Vector3 gun_pos;
                                gun_pos = new Vector3(0, 1f, 0);
                                // Places the muzzle effect one unit out from the arm position,
                                // along the same facing that the shot spread uses.
                                gun_pos = Vector3.Transform(gun_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z + 90 * (r * (-1)))));
                                ef.set_obj(pos[i] + gun_pos,
                                           jiki_roll + roll[i] + new Vector3(0, 0, -90 * r) + ran1, r);   
                            }
                            // Shot effects run every fourth frame, even while the arm is still
                            // deploying.
                            if ((gun_timer % 4 == 0))
                            {
                                // The shot sound plays only at full deployment, when
                                // selected_timer has been clamped at 100.
                                if (selected_timer > 99)
                                {
                                    all_e.se.play_se_shot(2);
                                }
                                //味方型アーム１７：砲身ショットエフェクト
                                Vector3 ran2;
                                // Random scatter of ±2 in X and ±1 in Y, rotated into the arm's
                                // facing and placed 0.8 sword lengths along the sword.
                                ran2 = new Vector3((rnd.Next(-10, 11) * 0.2f), ((rnd.Next(-10, 11))) * 0.1f, 0);
                                ran2 = Vector3.Transform(ran2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z + 90 * (r * (-1)))));
                                shot_ef.set_obj(pos[i] + sord_col_vect[i] * 0.8f + sord_pos[i] + ran2,
                                                jiki_roll + roll[i] + new Vector3(0, 0, -90 * r));
                            }

                        }

                        // While bit 0 of key log 0 is set, both arms swing outward, each in the
                        // direction of its own sign.
                        if ((all_e.key.get_key_log(0) & 0x01) == 1)
                        {
                            // action_timer rises by 2 per arm pass, capped at 100, and later
                            // widens the X pull-in in the position formula.
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            // Rotates the target by 2·r degrees per arm pass, clamped to ±90.
                            arm_set_roll[i].Z += 2f * r;    //Z軸
                            if (arm_set_roll[i].Z > 90)
                            {
                                arm_set_roll[i].Z = 90;
                            }
                            if (arm_set_roll[i].Z < -90)
                            {
                                arm_set_roll[i].Z = -90;
                            }
                        }
                        else
                        {
                            action_timer -= 2;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }
                            // Without the key, Z eases toward 60·r; it moves 10% of the remaining
                            // gap per pass while |Z| is below 60 and 5% otherwise.
                            float bk = 0.95f;
                            float lim = 60;
                            float z = arm_set_roll[i].Z;
                            if (z < 0) { z *= -1; }
                            if (z < lim) { bk = 0.9f; }

                            // The shift, scale, shift-back pattern eases toward a target. Example:
                            // Z = 90, r = 1 gives (90 - 60)·0.95 + 60 = 88.5.
                            arm_set_roll[i] -= new Vector3(0, 0f, lim) * r;    //Z軸
                            arm_set_roll[i] *= bk;
                            arm_set_roll[i] += new Vector3(0, 0f, lim) * r;    //Z軸
                        }

                        // Same easing toward 2.5·scale_def. Example: scale 2 and goal 5 gives (2 -
                        // 5)·0.7 + 5 = 2.9.
                        scale[i] -= scale_def[i] * 2.5f;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 2.5f;

                        // Reduced while selected and restored to 1 in the unselected branch.
                        boost_roll_speed = 0.6f;
                    }
                    else
                    {
                        boost_roll_speed = 1;

                        //非作動状態
                        selected_timer -= 50;
                        if (selected_timer < 0)
                        {
                            selected_timer = 0;
                        }
                        action_timer -= 50;
                        if (action_timer < 0)
                        {
                            action_timer = 0;
                        }
                        // Eases toward (-45, 0, -30)·r: (-45, 0, -30) for arm 0 and (45, 0, 30)
                        // for arm 1, keeping 92% of the gap on each pass.
                        arm_set_roll[i] -= new Vector3(-45f, 0f, -30)  * r;    //セット角
                        arm_set_roll[i] *= 0.92f;
                        arm_set_roll[i] += new Vector3(-45f, 0f, -30)  * r;    //セット角

                        // Idle scale eases toward 1.5·scale_def, keeping 80% of the gap each pass.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;
                    }


                    // When selected_timer is 0, sord_col_vect and sord_pos keep their last
                    // computed values.
                    if (selected_timer > 0)
                    {
                        //ダメージ剣のベクター                                                    
                        sord_col_vect[i] = new Vector3(scale[i].X * d_scl * r * 0.2f, 0, 0);       //初期位置 
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        //ダメージ剣の位置オフセット
                        Vector3 s_pos = new Vector3(scale[i].X * d_scl * r * 1.4f, 0, 0);         //初期位置
                        Vector3 s_pos2 = s_pos;
                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        s_pos2 = Vector3.Transform(s_pos2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        // Stored for the hit test and effect placement; s_pos is reused below
                        // without its rotations.
                        sord_pos[i] = s_pos2;

                        Vector3 s_pos3 = s_pos;
                        // The glow anchor sinks by up to 0.05 as deployment reaches 100.
                        s_pos3 += new Vector3(0f, -0.05f, 0f) * (selected_timer / 100);
                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        s_pos3 = Vector3.Transform(s_pos3, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // Centres the glow halfway along the sword, sized to 0.55 of the sword
                        // length.
                        pori[i].set_obj(pos[i] + s_pos3 + sord_col_vect[i] * 0.5f,
                                                     25,
                                                     arm_set_roll[i],
                                                     jiki_roll,
                                                     new Vector3(0f, -0.1f, 0),
                                                     sord_col_vect[i].Length() * 0.55f,
                                                     new Vector4(0.1f, 0.5f, 1.5f, 0.5f));
                    }
                }
                else
                {
                    // Without the player flag both shared timers reset at once, so the arms snap
                    // to their retracted spread.
                    action_timer = 0;
                    selected_timer = 0;
                }

                

                //一度だけベクトルをセット（フレーム外処理や慣性対応）
                arm_set_pos[i] = new Vector3(r * 1.5f + r * 2 * selected_timer / 100, 0f, 0f);
                // The absolute target Z both lowers the arm and, while deployed, pulls it back
                // toward the centre.
                float y = arm_set_roll[i].Z;
                if (y < 0) { y *= -1; }
                arm_set_pos[i].Y -= y * 0.04f;
                arm_set_pos[i].X -= r * y * 0.1f * (0.5f + 0.5f * action_timer / 100) * selected_timer / 100;
                //移動設定


                //移動
                Vector3 vect = arm_set_pos[i];

                // The offset is shrunk to 80%, then turned by the body Z rotation and then by the
                // arm's own target Z before being added to jiki_pos.
                vect *= 0.8f;
                vect = Vector3.Transform(vect, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                vect = Vector3.Transform(vect, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));
                pos[i] = jiki_pos + vect;

                //設定反映
                roll[i] = arm_set_roll[i];
            }
        }





        //選択機動作時間取得
        public float get_select_timer()
        {
            // Returns the shared deployment value, which stays within 0 to 100 after each update.
            return selected_timer;
        }




        //飛び道具当たり判定値取得
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Deals damage only while selected and while the player flag is set; otherwise the
            // result is 0.
            float damage_point = 0;
            if ((selected_flg == true) && (all_e.get_jiki_flg() == true))
            {
                damage_point += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
            }
            return damage_point;
        }
        //飛び道具当たり判定値取得（拡張版）
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Same gate as hit_check; EX_V and EX_N are passed on to the sword check.
            float damage_point = 0;
            if ((selected_flg == true) && (all_e.get_jiki_flg() == true))
            {
                damage_point += hit_check_damage_sord(P, H, D, EX_V, EX_N);
            }
            return damage_point;
        }
        //飛び道具当たり判定値取得：ダメージ剣
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            // Starts from the barrel-shot hit damage, then tests each arm's sword; any multiplier
            // below also scales whatever has built up so far.
            float damage_point = 0;

            //砲身ショット
            damage_point += shot.hit_check_damage(P, H, D);

            //ダメージ剣
            for (int i = 0; i < MAX; i++)
            {
                //左右逆にする処理
                int r = (-i * 2) + 1;

                //飛び道具当たり判定値取得（主剣）
                Vector3 v1 = new Vector3(H.X * r, 0f, 0f);
                // v1 extends the segment by the probe radius H.X, mirrored by r and turned by the
                // combined body and arm Z angle.
                v1 = Vector3.Transform(v1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));
            
                //回転の影響を加味して設定
                Vector3 S = sord_col_vect[i] + v1;
                //評価用ベクター
                Vector3 copy_V1 = S;
                // Probe position relative to the sword start.
                Vector3 p = P - (pos[i] + sord_pos[i]);

                //内積※どれくらい重なっているか。これがプラスだったらOK
                float naiseki = ((copy_V1.X * p.X) + (copy_V1.Y * p.Y) + (copy_V1.Z * p.Z))
                              / ((copy_V1.X * copy_V1.X) + (copy_V1.Y * copy_V1.Y) + (copy_V1.Z * copy_V1.Z));
                //後ろからの判定をOKにするため
                float naiseki2 = ((v1.X * p.X) + (v1.Y * p.Y) + (v1.Z * p.Z))
                              / ((v1.X * v1.X) + (v1.Y * v1.Y) + (v1.Z * v1.Z));
                //判定
                if (((naiseki > 0) && (naiseki < 1)) || ((naiseki2 > -1) && (naiseki2 < 0)))
                {
                    // Closest point on the sword line, scaled by naiseki, even when only the
                    // behind-start test passed.
                    Vector3 near_pos;
                    near_pos.X = naiseki * copy_V1.X;
                    near_pos.Y = naiseki * copy_V1.Y;
                    near_pos.Z = naiseki * copy_V1.Z;
                    // Compares squared distance with H.X² plus scale.Y·1.4·0.25; with scale.Y = 2
                    // the extra allowance is 0.7.
                    if ((p - near_pos).LengthSquared() < ((H.X * H.X) + ((scale[i].Y * d_scl) * 0.25f)))
                    {
                        // Each arm that connects shakes the camera and adds 40, so two arms can
                        // add 80.
                        eye.set_shake(0.4f, 0.9f);   //カメラ振動 

                        //食らったダメージポイント
                        damage_point += 40;

                        //武器用のダメージエフェクト変数初期化
                        damage_sorce *= 0.3f;
                        if (damage_sorce < 0.5f) { damage_sorce = 0.5f; }

                        //angleにはモデル側から渡される特殊効果値（主に攻撃の種類）込みの、ダメージエフェクト量が入っている。
                        //その値を極小実数にしていき、ヒットエフェクトストッパーにセットし、敵の動きを止める仕組み。
                        //個別数値を取り出す。
                        float angle = H.W;
                        // H.W is unpacked in stages: t1 is removed at weight 10000, then t2 and t3
                        // each at weight 100, and the remainder becomes t4.
                        float t1 = all_e.get_hit_type(0, angle);       //特殊効果値　※右から二番目
                                 angle -= t1 * 10000;
                        float t2 = all_e.get_hit_type(1, angle);       //硬直増減値　※右から三番目
                                 angle -= t2 * 100;
                        float t3 = all_e.get_hit_type(2, angle);       //スキルキャンセル許容時間　※右から四番目
                                 angle -= t3 * 100;
                        float t4 = angle;          //ヒットエフェクトの大きさ　※右から五番目

                        //たまにアタリ判定値を増やす処理
                        if (t1 == 1)
                        {
                            // With t1 == 1 the size is multiplied again by 2 below, so it ends at
                            // 3.6 times the original.
                            t4 *= 1.8f;
                        }
                        else if ((t1 >= 5) && (t1 < 9))
                        {
                            // t1 values 5 to 8 shrink the hit-stop size to 80%.
                            t4 *= 0.8f;
                        }

                        //マルチヒットストッパーにセット
                        if (t1 == 1)
                        {
                            t4 *= 2;
                        }
                        // Hit stop receives the size, the skill-cancel window and the stiffness
                        // change, in that order.
                        all_e.set_hit_stop(new Vector4(t4, t3, t2, 0));


                        //アタリ判定効果
                        //無属性攻撃の場合、攻撃力減少
                        if (t1 == 6)
                        {
                            // Scales the running total, which already includes shot damage and any
                            // earlier arm hits. Example: 10 + 40 becomes 10.
                            damage_point *= 0.2f;
                        }

                        //斬攻撃の場合、攻撃当たらない
                        if (t1 == 7)
                        {
                            // Clears the whole running total, including shot damage and any
                            // earlier arm hit.
                            damage_point = 0;
                        }

                        //剛攻撃の場合、攻撃力増加
                        if (t1 == 8)
                        {
                            // Multiplies the running total by 5.
                            damage_point *= 5f;
                        }



                        //SE
                        if (t1 == 1)
                        {
                            // Only t1 == 1 plays a hit sound here.
                            all_e.se.play_se_hit(3);
                        }
                        //ヒットエフェクト設定
                        if ((t1 == 1) || ((t1 > 5) && (t1 < 9)))
                        {
                            //飛び散るスパーク
                            for (int z = 0; z < 4; z++)
                            {
                                // Spark heading lies in the range [120, 240) degrees; each spark
                                // lives 40 to 59 frames.
                                float dg = ((float)rnd.NextDouble() - 0.5f) * 120 + 180;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * naiseki,            //位置
                                             1,                                                          //飛んでいく高さ
                                             40 + rnd.Next(0, 20),                                       //生存時間
                                             1.5f + (float)rnd.NextDouble(),                             //球模様エフェクトの大きさ
                                             -0.01f,                                                     //球模様エフェクトの膨張率
                                             new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),   //球模様エフェクトの移動量
                                             new Vector4(0, 0, dg, 0), new Vector4(1.0f, 0.4f, 0, 1f));  //球模様エフェクトの回転量・色（RGBA）
                            }

                            //縦に伸びる光
                            for (int z = 0; z < 4; z++)
                            {
                                // A wider heading range of [60, 300) with shorter lives of 20 to
                                // 39 frames.
                                float dg = ((float)rnd.NextDouble() - 0.5f) * 240 + 180;
                                chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * naiseki,            //位置
                                             1,                                                          //飛んでいく高さ
                                             20 + rnd.Next(0, 20),                                       //生存時間
                                             0.8f + (float)rnd.NextDouble(),                             //球模様エフェクトの大きさ
                                             -0f,                                                        //球模様エフェクトの膨張率
                                             new Vector3(0, 0.4f + (float)rnd.NextDouble() * 0.4f, 0),   //球模様エフェクトの移動量
                                             new Vector4(0, 0, dg, 0), new Vector4(1.0f, 0.8f, 0, 1f));  //球模様エフェクトの回転量・色（RGBA）
                            }

                            //縦に伸びる光
                            float mx = 1;
                            // The flash line tilts ±22.5 degrees around 90·r, so it points outward
                            // on each arm's own side.
                            float line_r = (((float)rnd.NextDouble() - 0.5f) * 45);
                            line_r += 90 * r;
                            // With mx = 1 this loop runs once, for s = 0.
                            for (float s = 0; s < mx; s += 1f)
                            {
                                float light_scl = (2 + (float)rnd.NextDouble() * 2) * 3.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * naiseki,
                                                       15.0f, new Vector3(0, 0.35f, 0),
                                                       roll[i] + new Vector3(0, 0, line_r), Vector3.Zero,
                                                       light_scl, -light_scl * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            float mx = 1;
                            // Random flash spin in the range [0, 180); with mx = 1 the angle term
                            // is just rnd_z.
                            float rnd_z = ((float)rnd.NextDouble()) * 180;
                            for (float s = 0; s < mx; s += 1f)
                            {
                                float light_scl = (1 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * naiseki,
                                                       10.0f, new Vector3(0, 0.35f, 0),
                                                       new Vector3(0, 0, (360 / mx) * s + rnd_z), Vector3.Zero,
                                                       light_scl, -light_scl * 0.05f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }

            // Any total that is not positive is returned as 0.
            if (damage_point > 0)
            {
                return damage_point;
            }
            
            //攻撃力を返す
            return (0);
        }



        //爆弾設定
        void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            // Cyan colour is shared by every explosion type below; ht values other than 0, 1 and
            // 100 spawn nothing.
            Vector4 col = new Vector4(0f, 1f, 1f, 1f);

            //通常爆発
             if (ht == 0)
             {
                 all_e.bom_ef.set_obj(P, 2, 1, col);
             }
            
            //炎爆発
             if (ht == 1)
             {
                 all_e.bom_ef.set_obj(P, 8 , 4, col);
             }


            //自動回転リング
             if (ht == 100)
             {
                 // Ring effect through the second explosion emitter.
                 all_e.bom_ef_2.set_obj_2(P, 1, 90, new Vector2(1, 1), 0.1f, 0.1f, 0.8f, -0.005f, col);
             }

        }


        // *** 描画 ***＊
        public override void Draw(GameTime gameTime)
        {

        }

        //描画＿本体
        public override void draw_sub()
        {
            // Draws at unscaled size and full alpha, then restores the normal alpha blend so later
            // draws do not inherit additive blending.
            draw_ramber_EX(1, 1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        //描画＿キャラ用
        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                // Only arms whose flg is set are drawn; mod[i] holds the model for that index.
                if (flg[i] == true)
                {
                    //各メッシュを描画
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        int put = 0;
                        //メッシュ内のパーツ一つ一つを描画してく
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            //ブレンド設定用
                            int effect_num = 1;

                            ///ライティング付き点光源バージョンの場合
                            Vector4 Emissive2 = part.Effect.Parameters["EmissiveColor"].GetValueVector4();
                            // Parts with emissive length above 1 use pass 2 with additive
                            // blending; all others use pass 1 with alpha blending.
                            if (Emissive2.Length() > 1)
                            {
                                //光ってる場合の、ブレンド設定用
                                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                                effect_num = 2;
                            }
                            else
                            {
                                //ブレンド設定用
                                GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            }
                    

                            // The effect and the pass are begun here and ended in reverse order
                            // after the draw call.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[effect_num].Begin();
                    
                            //バーテックスバッファとインデックスバッファをデバイスにセット。そしてシェーダをゴクリ。

                            GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            // Binds this part's vertex layout and the mesh's index buffer before
                            // drawing.
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            //射影行列とビュー行列を与える
                            //拡大　回転値　回転　位置
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            // Camera matrices come from eye on every part, so camera movement
                            // applies on the same frame.
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            // The alfa parameter carries the alpha passed into draw_ramber_EX.
                            part.Effect.Parameters["alfa"].SetValue(1f * alfa);

                            // XNA row-vector order: scale, then roll X, Y, Z, then jiki_roll X, Y,
                            // Z, then translation, which is the same order used for the sword
                            // vectors.
                            Matrix World2 = Matrix.Identity;
                            Matrix World2r = Matrix.Identity;
                            World2 *= Matrix.CreateScale(scale[i] * scl);
                            World2 *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            World2 *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            World2 *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            //反転用回転値保持
                            World2 *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            World2 *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            World2 *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // Inverted before the translation is added, so it undoes only scale
                            // and rotation for the lighting setup.
                            World2r = Matrix.Invert(World2);

                            World2 *= Matrix.CreateTranslation(pos[i]);
                            part.Effect.Parameters["World"].SetValue(World2);


                            //点光源など使う場合は以下でセット リムライティング値取得セットも
                            set_effect_paramater_Lumber_i(part, World2r);

                            // Parameters set after the pass began must be committed before the
                            // draw call to take effect.
                            part.Effect.CommitChanges();

                    
                            //ドローコール。描画！
                            GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList, part.BaseVertex, 0,
                            part.NumVertices, part.StartIndex, part.PrimitiveCount);

               

                    
                    
                    
                            // Ends the pass and then the effect, in the reverse order of the Begin
                            // calls above.
                            part.Effect.CurrentTechnique.Passes[effect_num].End();
                            part.Effect.End();
                            put++;

                        }
                    }
                }
            }
        }
    }
}
