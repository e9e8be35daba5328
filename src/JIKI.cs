/*
 * Runs the player craft in a 3D shooter, built on CHARACTER. The constructor builds one gun, one
 * arm and one pod part from the three slots of all_e.get_jiki_weapon and registers each with the
 * game's components. On each move call the craft does one of three things. While flg is false,
 * reset_jiki runs the respawn countdown. While HP is below zero, dead_update runs the wreck
 * sequence. Otherwise it repairs, plays damage voices, toggles weapons and moves by input, then
 * passes its pose to the parts and to all_e. all_e is the shared hub for input, sound, effects,
 * HP, stock and credits. hit_check and its variants sum the parts' damage, and hit_damage lowers
 * HP.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class JIKI : CHARACTER
    {
        /// <summary>
        /// Bounds the loop in hit_check_boss over pos and HP from index 0. move and the constructor
        /// loop over MAX instead.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        /// <summary>
        /// Shared object passed into the constructor. Input, sound, effect pools, HP, stock,
        /// credits and the weapon slots are all read or written through it.
        /// </summary>
        All_effect all_e;

        //リスポンタイマー
        float respon_timer; //リスポン用タイマー

        //ブースト
        Vector3 boost_speed = Vector3.Zero; //ブーストのスピード加算値
        /// <summary>
        /// True while the boost key (bit 0x08 of key log 0) is held. A boost fires only on the call
        /// where the key goes from released to pressed.
        /// </summary>
        bool boost_push; //ブーストのプッシュ管理

        bool boost_roll_flg; //ブーストロール判別
        /// <summary>
        /// Set to 15 on every boost press, then lowered by 1 per jiki_move call and clamped at 0. A
        /// second press while it is still above 0 can start a roll.
        /// </summary>
        float boost_roll_timer;//ブーストロール入力受付
        /// <summary>
        /// Degrees left in the current roll. It starts at +360 or -360, shrinks toward zero each
        /// call, and the roll ends once it is inside ±45.
        /// </summary>
        float boost_roll;//ブーストロールの回転数
        float boost_roll_speed;　//ブーストロールの回転スピード
        /// <summary>
        /// Sign of the roll: +1 for rightward input (vect.X &gt; 0), -1 for leftward. It multiplies
        /// boost_roll_speed every call of the roll and is zeroed on respawn.
        /// </summary>
        float boost_roll_vect;//ブーストロールの方向

        //武術装備
        bool weapon_push; //武装変更のための武装キーを離しているかどうか
        /// <summary>
        /// 0 means the gun is selected and 1 means the arm is, matching the constructor's default
        /// of gun. A value of 1 also enables the boost roll and the decay of roll X.
        /// </summary>
        int weapon_flg; //武装の制御管理

        //ダメージボイスのタイマー
        float damage_voice_timer;
        /// <summary>
        /// Total of the reduced damage taken since the last damage voice. It is added to in
        /// hit_damage, and cleared when a voice plays and on respawn.
        /// </summary>
        float damage_length; //ダメージの受けた強さ

        ARM_BASE arm; //格闘
        GUN_BASE gun; //射撃
        POD_BASE pod; //ポッド

        /***********************************
        初期化
        ***********************************/

        public JIKI(Game game, EYE_STATE E,
            All_effect AL, int Random_Seed) : base(game, E, 1, 1, Random_Seed)
        {
            // Stored first because get_jiki_weapon is read through it just below.
            all_e = AL;

            //モデル表示
            mod_name[0] = "MODEL/jiki/body/jiki_body_01";

            //状態
            for (int i = 0; i < MAX; i++)
            {
                // 100 is also the cap that the auto-repair in move clamps to.
                HP[i] = 100; //HP
                pos[i] = Vector3.Zero; //位置
                roll[i] = Vector3.Zero; //角度
                scale[i] = Vector3.One * 2; //スケール
                timer[i] = 0; //タイマー
                dead_timer[i] = 0;
                flg[i] = false;
                // Normal hit size. move swaps X to 0.4 while the boost speed is above 0.5.
                hit_size[i] = new Vector4(1.0f, 0, 0, 1.0f); //当たり判定
            }

            //ダメージタイマー
            damage_voice_timer = 0;

            //武器生成
            if (all_e.get_jiki_weapon(0) == 0)
            {
                // Slot 0 picks the gun class: index N maps to GUN_(N+1), so 0 gives GUN_01 and 10
                // gives GUN_11. The ifs are not chained with else, so each value is compared in
                // turn.
                gun = new GUN_01(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 1)
            {
                gun = new GUN_02(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 2)
            {
                gun = new GUN_03(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 3)
            {
                gun = new GUN_04(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 4)
            {
                gun = new GUN_05(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 5)
            {
                gun = new GUN_06(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 6)
            {
                gun = new GUN_07(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 7)
            {
                gun = new GUN_08(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 10)
            {
                gun = new GUN_11(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 11)
            {
                gun = new GUN_12(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 12)
            {
                gun = new GUN_13(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 13)
            {
                gun = new GUN_14(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 14)
            {
                gun = new GUN_15(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 15)
            {
                gun = new GUN_16(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(0) == 16)
            {
                gun = new GUN_17(game, E, AL, Random_Seed);
            }

            // The gun is added to the game's component collection, so the framework's component
            // loop drives it alongside this object.
            game.Components.Add(gun);

            // Slot 1 picks the arm the same way, index N to ARM_(N+1). Unlike the gun and pod
            // chains, index 8 also has a branch (ARM_09).
            if (all_e.get_jiki_weapon(1) == 0)
            {
                arm = new ARM_01(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 1)
            {
                arm = new ARM_02(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 2)
            {
                arm = new ARM_03(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 3)
            {
                arm = new ARM_04(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 4)
            {
                arm = new ARM_05(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 5)
            {
                arm = new ARM_06(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 6)
            {
                arm = new ARM_07(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 7)
            {
                arm = new ARM_08(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 8)
            {
                arm = new ARM_09(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 10)
            {
                arm = new ARM_11(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 11)
            {
                arm = new ARM_12(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 12)
            {
                arm = new ARM_13(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 13)
            {
                arm = new ARM_14(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 14)
            {
                arm = new ARM_15(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 15)
            {
                arm = new ARM_16(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(1) == 16)
            {
                arm = new ARM_17(game, E, AL, Random_Seed);
            }

            game.Components.Add(arm);

            // Slot 2 picks the pod, index N to POD_(N+1), and this chain continues up to 18
            // (POD_19).
            if (all_e.get_jiki_weapon(2) == 0)
            {
                pod = new POD_01(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 1)
            {
                pod = new POD_02(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 2)
            {
                pod = new POD_03(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 3)
            {
                pod = new POD_04(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 4)
            {
                pod = new POD_05(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 5)
            {
                pod = new POD_06(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 6)
            {
                pod = new POD_07(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 7)
            {
                pod = new POD_08(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 10)
            {
                pod = new POD_11(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 11)
            {
                pod = new POD_12(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 12)
            {
                pod = new POD_13(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 13)
            {
                pod = new POD_14(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 14)
            {
                pod = new POD_15(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 15)
            {
                pod = new POD_16(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 16)
            {
                pod = new POD_17(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 17)
            {
                pod = new POD_18(game, E, AL, Random_Seed);
            }
            if (all_e.get_jiki_weapon(2) == 18)
            {
                pod = new POD_19(game, E, AL, Random_Seed);
            }
            

            game.Components.Add(pod);

            // The arm starts deselected and the gun selected, which agrees with weapon_flg
            // starting at 0.
            arm.set_selected_flg(false);
            gun.set_selected_flg(true);

            // Seeds the gauge from the pod before the first move call. move refreshes it on every
            // living call.
            all_e.set_gage_k(pod.get_gage_k());

            DrawOrder = 50;
            // Component order values. The framework updates components with lower UpdateOrder
            // first and draws those with lower DrawOrder first.
            UpdateOrder = 10;
        }

        /***********************************
        解放
        ***********************************/

        //終了
        protected override void Dispose(bool disposing)
        {
            // The three parts created in the constructor are disposed before the base class.
            arm.Dispose();
            gun.Dispose();
            pod.Dispose();

            base.Dispose(disposing);
        }

        /***********************************
        デザイン情報受け渡し
        ***********************************/

        protected void part_setting(int i)
        {
            // Used on respawn: set_part hands each part the craft's pose, then part_pos_set sends
            // the same pose through set_jiki_state.
            arm.set_part(pos[i], roll[i]);
            gun.set_part(pos[i], roll[i]);
            pod.set_part(pos[i], roll[i]);
            part_pos_set(i);
        }
        
        //部品情報初期化
        protected void part_void()
        {
            // Called once the death sequence ends, just before the stock is lowered.
            arm.void_part();
            gun.void_part();
            pod.void_part();
        }

        protected void part_pos_set(int i)
        {
            // Called on every living and every dying move call, so the parts follow the craft and
            // its wreck.
            arm.set_jiki_state(pos[i], roll[i]);
            gun.set_jiki_state(pos[i], roll[i]);
            pod.set_jiki_state(pos[i], roll[i]);
        }

        /***********************************
        動かす
        ***********************************/

        //動かす
        protected override void move()
        {

            // Each return inside this loop ends the whole move call. The living steps below
            // therefore run only when flg[i] is true and HP[i] is not negative.
            for (int i = 0; i < MAX; i++)
            {

                // Counts on every call, including while dead or waiting to respawn.
                timer[i]++;  //タイムカウント

                if (flg[i] == false)
                {
                    // Position is still clamped into the play area while waiting. reset_jiki then
                    // advances the respawn countdown.
                    safe_area(i); //安全地帯
                    reset_jiki(i); //再生成
                    return;
                }

                // HP is reported, and the invincibility timer advanced, before the death check.
                // The call where HP falls below zero therefore still passes that HP to all_e.
                all_e.set_HP(HP[i]); //現在のHPをオールイフェクトに教える
                all_e.star_timer_update(); //無敵タイマーアップデート

                // The test is strictly below zero, so HP of exactly 0 keeps the craft alive.
                if (HP[i] < 0)
                {
                    safe_area(i); //安全地帯
                    dead_update(i); //撃墜
                    return;
                }

                // Keeps all_e's gauge in step with the pod on each living call.
                all_e.set_gage_k(pod.get_gage_k());

                //オートリペア
                HP[i] += all_e.get_repear_HP();
                // Repair is added per call and then capped. For example, HP 99.5 plus repair 1
                // becomes 100, not 100.5.
                if (HP[i] > 100) { HP[i] = 100; }

                //プレイヤーが生存しているフラグ
                all_e.set_jiki_flg(true);

                //ダメージタイマー増やす
                damage_voice_timer++;

                // With no damage pending the timer is held at 60. After a hit it must pass 90,
                // which takes 31 increments from 60. After a voice plays it restarts from 0, so
                // the next voice needs 91 increments.
                if (damage_length == 0 && damage_voice_timer > 60)
                {
                    damage_voice_timer = 60;
                }

                //ダメージボイス
                if (damage_voice_timer > 60 + 30 && damage_length > 0)
                {
                    // Picks the voice by remaining HP: below 20 gives 4, below 50 gives 3, below
                    // 80 gives 2, else 1. For example, HP 45 plays voice 3.
                    if (HP[i] < 20)
                    {
                        all_e.se.play_se_damage(4);
                    }
                    else if (HP[i] < 50)
                    {
                        all_e.se.play_se_damage(3);
                    }
                    else if (HP[i] < 80)
                    {
                        all_e.se.play_se_damage(2);
                    }
                    else
                    {
                        all_e.se.play_se_damage(1);
                    }
                    
                    damage_voice_timer = 0;
                    damage_length = 0;
                }

                //武装の変更
                if ((all_e.key.get_key_log(0) & 0x02) == 0x02)
                {
                    // Bit 0x02 of key log 0 toggles the weapon once per press. weapon_push stays
                    // true while the key is held, so holding it does not flip again.
                    if (weapon_push == false)
                    {
                        if (weapon_flg == 0)
                        {
                            // Sound 3 plays when switching to the arm, sound 2 when switching back
                            // to the gun.
                            all_e.se.play_se_set(3);
                            arm.set_selected_flg(true);
                            gun.set_selected_flg(false);
                            weapon_flg = 1;
                        }
                        else
                        {
                            all_e.se.play_se_set(2);
                            arm.set_selected_flg(false);
                            gun.set_selected_flg(true);
                            weapon_flg = 0;
                        }
                    }
                    weapon_push = true;
                }
                else
                {
                    weapon_push = false;
                }

                //プレイヤーの動き
                jiki_move(i);

                // The hit size shrinks to 0.4 while the boost speed is above 0.5 and returns to
                // 1.0 below that.
                if (boost_speed.Length() > 0.5f)
                {
                    hit_size[i] = new Vector4(0.4f, 0, 0, 1.0f); //当たり判定
                }
                else
                {
                    hit_size[i] = new Vector4(1.0f, 0, 0, 1.0f); //当たり判定
                }

                // The parts get the new pose first, then all_e gets the position for other objects
                // to read.
                part_pos_set(i);

                all_e.set_jiki_pos(pos[i]);
                all_e.void_add_state();
            }
        }

        //プレイヤーの動き
        private void jiki_move(int i)
        {
            // vect collects input direction. boost_angle starts at 360 and becomes the direction
            // of the boost light ring. Up gives 0, down 180, and right turns those into -45 and
            // -135, or -90 alone. Left gives 45, 135 or 90.
            Vector3 vect = new Vector3(0, 0, 0);
            float boost_angle = 360;
            //方向
            if ((all_e.key.get_key_log(1) & 0x01) == 0x01)
            {
                // Up and down both pressed cancel in Y, with down's 180 left as the angle.
                vect.Y += 1.0f;
                boost_angle = 0;
            }
            if ((all_e.key.get_key_log(1) & 0x02) == 0x02)
            {
                vect.Y -= 1.0f;
                boost_angle = 180;
            }

            if ((all_e.key.get_key_log(1) & 0x08) == 0x08)
            {
                // Right input tilts roll Y toward 10 in steps of 2. Left input tilts it toward
                // -10.
                if (roll[i].Y < 10)
                {
                    roll[i].Y += 2.0f;
                }
                vect.X += 1.0f;
                // Left after right sees -90 and falls to the else branch, setting 90. vect.X then
                // cancels to 0, so no boost fires.
                if (boost_angle == 180) { boost_angle = -135; }
                else if (boost_angle == 0) { boost_angle = -45; }
                else { boost_angle = -90; }
            }
            if ((all_e.key.get_key_log(1) & 0x04) == 0x04)
            {
                if (roll[i].Y > -10)
                {
                    roll[i].Y -= 2.0f;
                }
                vect.X -= 1.0f;
                if (boost_angle == 180) { boost_angle = 135; }
                else if (boost_angle == 0) { boost_angle = 45; }
                else { boost_angle = 90; }
            }
            if (vect.X == 0)
            {
                // With no net horizontal input, the tilt eases back by 5% per call.
                roll[i].Y *= 0.95f;
            }

            // Boost handling sits inside this block, so a boost needs some net direction held.
            if (vect.Length() > 0)
            {
                //正規化
                vect.Normalize();

                //ベースダッシュ
                vect *= all_e.get_speed();

                //追加速度
                vect *= (1.0f + all_e.get_speed_add());

                //ブースト判別
                if ((all_e.key.get_key_log(0) & 0x08) == 0x08)
                {
                    // A boost fires only on a fresh press and never while a roll is running.
                    if (boost_push == false && boost_roll_flg == false)
                    {
                        //sideブースト判断

                        if (boost_roll_timer > 0 && weapon_flg == 1)
                        {
                            if (vect.X > 0 || vect.X < 0)
                            {
                                boost_roll_flg = true;
                                // The roll targets a full turn, signed by direction. Its speed
                                // scales 30 by arm.get_boost_roll().
                                boost_roll = 360;
                                if (vect.X < 0)
                                {
                                    boost_roll *= -1;
                                }
                                boost_roll_speed = 30 * arm.get_boost_roll(); //回転開始

                                if (vect.X < 0)
                                {
                                    boost_roll_vect = -1;
                                    boost_roll_speed *= -1;
                                }
                                else
                                {
                                    boost_roll_vect = 1;
                                }
                            }
                        }

                        // Set after the roll check, so this press opens the window for the next
                        // one.
                        boost_roll_timer = 15;

                        // The boost replaces any remaining boost speed rather than adding to it.
                        boost_speed = vect * 2.75f;

                        boost_light_effect(i, boost_angle);
                    }

                    boost_push = true;
                }
                else
                {
                    boost_push = false;
                }
            }

            // Counts down on every call, whether or not a key is held, and stays at 0 once there.
            boost_roll_timer--;
            if (boost_roll_timer < 0)
            {
                boost_roll_timer = 0;
            }

            //プレイヤーに反映
            pos[i] += (vect + boost_speed) * all_e.get_hit_stop();
            pos[i] += all_e.get_hit_back();
            pos[i] += all_e.get_jiki_move_vect() * all_e.get_hit_stop(); ;
            pos[i] += all_e.get_jiki_arena_warp_vector();

            //ブーストスピードを減衰
            boost_speed *= 0.95f;
            if (boost_speed.Length() < 0.1f)
            {
                boost_speed = Vector3.Zero;
            }
            // The boost flag and flame stay on until the speed has snapped to exactly zero.
            if (boost_speed.Length() != 0)
            {
                all_e.set_jiki_boost_flg(true);

                boost_fire_effect(i);
            }
            else
            {
                all_e.set_jiki_boost_flg(false);
                if (weapon_flg == 1)
                {
                    // With the arm selected and no boost, any X rotation is halved on each call.
                    roll[i].X *= 0.5f; 
                }
            }

            //sideブースター
            if (boost_roll_flg == true)
            {

                // The side tilt is damped hard during a roll.
                roll[i].Y *= 0.5f;

                // The speed is recomputed every call from the arm, so a change in get_boost_roll
                // takes effect mid-roll.
                boost_roll_speed = 30 * arm.get_boost_roll();
                boost_roll_speed *= boost_roll_vect;
                

                //角度のスピード
                float add_r = boost_roll;
                if (add_r < 0) { add_r *= -1; }

                // The step is speed × |remaining| / 360, so the spin slows as it nears the end.
                // With speed 30 and hit stop 1, 360 becomes 330, then 302.5. Each step keeps
                // 11/12, and the roll ends after 24 steps at about 44.6.
                float add_r2 = boost_roll_speed * (add_r / 360) * all_e.get_hit_stop();
                //角度アップデート
                roll[i].Z -= add_r2; //角度に加算

                // A leftward roll has negative speed and remaining angle, so the same subtraction
                // moves boost_roll from -360 toward zero.
                boost_roll -= add_r2;
                if (boost_roll < 45 && boost_roll > -45)
                {
                    boost_roll_flg = false;
                }

                //エフェクト入れる
                all_e.set_jiki_boost_roll_speed(boost_roll_speed * (add_r / 360));
            }
            else
            {
                // Outside a roll, the Z rotation eases back toward 0 by 8% per call.
                roll[i].Z *= 0.92f;
            }

            all_e.set_jiki_boost(boost_speed);
            all_e.set_jiki_boost_roll_flg(boost_roll_flg);
            // Wraps Z by one turn to keep it near the ±180 range.
            if (roll[i].Z > 180) { roll[i].Z -= 360; }
            if (roll[i].Z < -180) { roll[i].Z += 360; }

            // The clamp comes after every position change in this method, so outside pushes such
            // as hit-back cannot leave the play area either.
            safe_area(i); //安全地帯
        }

        //安全地帯
        private void safe_area(int i)
        {
            // eye.get_sand_box scales the area by this factor. Index 0 is compared as the X
            // maximum, 1 as the X minimum, 2 as the Y maximum and 3 as the Y minimum.
            float area_scale = 0.85f;

            if (pos[i].X > eye.get_sand_box(0, area_scale))
            {
                pos[i].X = eye.get_sand_box(0, area_scale);
            }

            if (pos[i].X < eye.get_sand_box(1, area_scale))
            {
                pos[i].X = eye.get_sand_box(1, area_scale);
            }

            if (pos[i].Y > eye.get_sand_box(2, area_scale))
            {
                pos[i].Y = eye.get_sand_box(2, area_scale);
            }

            if (pos[i].Y < eye.get_sand_box(3, area_scale))
            {
                pos[i].Y = eye.get_sand_box(3, area_scale);
            }

        }

        //ブースト炎をだすエフェクト
        private void boost_fire_effect(int i)
        {
            // The flame offset and its velocity are rotated by roll Z, so the flame follows the
            // craft's roll. The velocity also gets a random tilt of up to ±15 degrees.
            Vector3 sbstr_pos = new Vector3(0, -2.0f, 0);
            sbstr_pos = Vector3.Transform(sbstr_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

            Vector3 sbstr_vect = new Vector3(0, -0.35f, 0);
            sbstr_vect = Vector3.Transform(sbstr_vect,
                Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + ((float)rnd.NextDouble() - 0.5f) * 30)));

            all_e.bom_ef.set_obj_4(
                pos[i] + sbstr_pos,
                1,
                30,
                2,
                -0.02f,
                sbstr_vect,
                new Vector4(1.0f, 0.5f, 0, 0.8f)
                );
        }

        //ブースト影の光
        private void boost_light_effect(int i, float boost_angle)
        {
            // Each call emits two rings of 72 lights, spaced 360/72 = 5 degrees around Y. Both
            // rings share a random start offset of 0 to 180 degrees and are tilted about Z by
            // boost_angle.
            float scale = 0.8f;
            float sum = 72;
            float random = (float)rnd.NextDouble() * 180;

            for (float a = 0; a < sum; a++)
            {
                // First ring radius: 8 × 0.8 = 6.4.
                Vector3 sbstr_vect = new Vector3(0, 0, -8) * scale;
                sbstr_vect = Vector3.Transform(sbstr_vect, Matrix.CreateRotationY(MathHelper.ToRadians(360 / sum * a + random)));
                sbstr_vect = Vector3.Transform(sbstr_vect, Matrix.CreateRotationZ(MathHelper.ToRadians(boost_angle)));
                //表示
                all_e.light_01.set_obj(
                    pos[i] + sbstr_vect, //位置
                    15, //スケール
                    new Vector3(0, 0.3f, 0),
                    new Vector3(-155, 360 / sum * a + random, boost_angle), //ロール
                    Vector3.Zero, //ムーブ
                    (1.0f + (float)rnd.NextDouble() * 1.0f) * 1.0f, //スピード
                    -(float)rnd.NextDouble() * 0.05f, //加速
                    new Vector4(0.2f, 0.5f, 1.0f, 0.25f) //カラー
                    );
            }
            for (float a = 0; a < sum; a++)
            {
                // Second ring: offset (0, 1.6, -3.2) after scaling. It has a larger scale, a
                // fainter colour and an extra -20 on its first roll angle.
                Vector3 sbstr_vect = new Vector3(0, 2.0f, -4) * scale;
                sbstr_vect = Vector3.Transform(sbstr_vect, Matrix.CreateRotationY(MathHelper.ToRadians(360 / sum * a + random)));
                sbstr_vect = Vector3.Transform(sbstr_vect, Matrix.CreateRotationZ(MathHelper.ToRadians(boost_angle)));
                //表示
                all_e.light_01.set_obj(
                    pos[i] + sbstr_vect, //位置
                    25, //スケール
                    new Vector3(0, 0.4f, 0),
                    new Vector3(-155 - 20, 360 / sum * a + random, boost_angle), //ロール
                    Vector3.Zero, //ムーブ
                    (0.2f + (float)rnd.NextDouble() * 2.0f) * 0.5f, //スピード
                    (float)rnd.NextDouble() * 0.2f, //加速
                    new Vector4(0.2f, 0.5f, 1.0f, 0.15f) //カラー
                    );
            }
        }

        private void reset_light_effect(int i)
        {
            // The respawn flash emits 144 lights, 2.5 degrees apart about Z, from the craft's
            // position. Each has a random X roll within ±60 degrees.
            float sum = 6 * 24;
            float random = (float)rnd.NextDouble() * 180;

            for (float a = 0; a < sum; a++)
            {
                //表示
                all_e.light_01.set_obj(
                    pos[i], //位置
                    90, //スケール
                    new Vector3(0, 0.7f, 0),
                    new Vector3(((float)rnd.NextDouble() - 0.5f) * 120, 0, 360 / sum * a + random), //ロール
                    Vector3.Zero, //ムーブ
                    (1.0f + (float)rnd.NextDouble() * 1.0f) * 1.5f, //スピード
                    (float)rnd.NextDouble() * 0.15f, //加速
                    new Vector4(0.2f, 0.5f, 1.0f, 0.5f) //カラー
                    );
            }
        }

        //プレイヤー再生成
        private void reset_jiki(int i)
        {
            // Invincibility is set to 180 on every respawn call. Its countdown (star_timer_update
            // in move) only runs once the craft is alive again.
            all_e.set_star_timer(30.0f * 6);

            respon_timer++;

            // With no stock left the craft never comes back. At 70 a message shows (5 if credits
            // remain, else 6). At 300 a credit is spent for a continue (flag 1), or the game ends
            // (flag 2).
            if (all_e.get_jiki_stock() == 0)
            {
                if (respon_timer == 70)
                {
                    if (all_e.get_credit() > 0)
                    {
                        all_e.tex.set_text_flg(5);
                    }
                    else
                    {
                        all_e.tex.set_text_flg(6); 
                    }

                    all_e.tex_bg.set_text_flg(6, 7);
                }

                if (respon_timer == 300)
                {
                    if (all_e.get_credit() > 0)
                    {
                        all_e.set_credit(all_e.get_credit() - 1);
                        all_e.set_game_over_flg(1); //強制的にコンティニュー
                    }
                    else
                    {
                        all_e.set_game_over_flg(2); //ゲームオーバー
                    }
                    
                }

                return;
            }

            if (respon_timer == 70)
            {
                // When stock equals its maximum, the alert at 70 is skipped by jumping to 120.
                // Counting on from 120 still reaches the 180 cue.
                if (all_e.get_jiki_stock() == all_e.get_jiki_stock_max())
                {
                    respon_timer = 120; //アラートない
                }
                else
                {
                    all_e.tex.set_text_flg(1);
                    all_e.tex_bg.set_text_flg(0, 3); 
                    all_e.se.play_se_voice(1);
                }
            }
            if (respon_timer == 180) //アラートかえし
            {
                all_e.tex.set_text_flg(3); 
                all_e.tex_bg.set_text_flg(0, 3); 
                all_e.se.play_se_voice(0);
            }

            // The craft reappears on the call where the counter reaches 241. It is placed at the
            // eye position with Z forced to 0, and HP, boost and roll state are reset.
            if (respon_timer > 240)
            {
                //表示
                flg[i] = true;
                pos[i] = eye.get_eye_pos();
                pos[i].Z = 0.0f;
                roll[i] = Vector3.Zero;

                HP[i] = 100;
                respon_timer = 0;

                boost_speed = Vector3.Zero;
                boost_roll = 0;
                boost_roll_speed = 0;
                boost_roll_flg = false;
                boost_roll_vect = 0;

                damage_length = 0;

                all_e.atk_bom.set_obj(pos[i], 6*15, 2.0f, 0.5f, 100, new Vector4(1.0f, 0.4f, 0, 1.0f), 1);
                // part_setting hands the new pose to the parts, which part_void cleared at the end
                // of the last death.
                part_setting(i);

                reset_light_effect(i);

                all_e.inte.set_text_flg(3 * 15, pos[i], 1.0f, 30, false, Vector4.One);

                // The weapon gauge is also reset on respawn.
                all_e.re_set_weapon_gage();
            }
        }

        //プレイヤー撃墜
        private void dead_update(int i)
        {
            // all_e is told the craft is down on every dying call, since move returns before it
            // would set the flag back to true.
            all_e.set_jiki_flg(false);

            dead_timer[i] ++;
            // The wreck sinks 3/60 per call while the warp vector still carries it and it keeps
            // tumbling.
            pos[i].Y -= 3.0f / 60;　//沈んでいく
            pos[i] += all_e.get_jiki_arena_warp_vector();
            roll[i] += new Vector3(0.2f, 1.5f, -0.2f); //回る落ちる

            // Effects fire every 15, 8 and 2 calls, so on some calls several fire together.
            if (dead_timer[i] % 15 == 0)
            {
                all_e.bom_ef_2.set_obj_2(
                    pos[i],
                    1,
                    50,
                    new Vector2(1.0f, 1.0f),
                    1.0f / 20,
                    1.0f / 20,
                    2.5f,
                    1.0f / 20,
                    new Vector4(1.0f, 0.3f, 0.0f, 1.0f)
                    );
            }
            if (dead_timer[i] % 8 == 0)
            {
                all_e.bom_ef_2.set_obj_2(
                    pos[i],
                    4,
                    50,
                    new Vector2(1.0f, 1.0f),
                    2.0f / 20,
                    4.0f / 20,
                    2.0f,
                    -1.0f / 20,
                    new Vector4(0, 0.6f, 0.6f, 1.0f)
                    );
            }
            if (dead_timer[i] % 2 == 0)
            {
                all_e.bom_ef_2.set_obj_3(
                    pos[i],
                    2,
                    2.0f,
                    0.4f * 2,
                    2.5f,
                    new Vector4(1.0f, 0.4f, 0, 0.9f)
                    );
            }

            // A larger two-part burst fires at call 170.
            if (dead_timer[i] == 170)
            {
                all_e.bom_ef_2.set_obj_3(
                    pos[i],
                    36,
                    2.0f,
                    2.0f,
                    1.8f,
                    new Vector4(1.0f, 0.4f, 0, 0.9f)
                    );
                all_e.bom_ef_2.set_obj_3(
                    pos[i],
                    72,
                    2.0f,
                    1.0f,
                    4.0f,
                    new Vector4(1.0f, 0.4f, 0, 0.9f)
                    );
            }

            // At call 181 the final burst plays and the counter clears. flg is cleared and the
            // stock drops by one. The next move call then enters reset_jiki, while HP stays
            // negative until the respawn sets it to 100.
            if (dead_timer[i] > 3 * 60)
            {
                all_e.inte.set_text_flg(80, pos[i], 1.0f, 25, false, Vector4.One);
                all_e.bom_ef_2.set_obj_3(
                    pos[i],
                    36,
                    2.0f,
                    2.5f,
                    1.8f,
                    new Vector4(1.0f, 0.4f, 0, 0.9f)
                    );
                dead_timer[i] = 0;
                flg[i] = false;
                part_void();
                all_e.set_jiki_stock(all_e.get_jiki_stock() - 1);
            }

            part_pos_set(i);
        }

        /***********************************
        当たり判定
        ***********************************/

        //当たり判定(VS敵弾)
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Sums what the gun, arm and pod report for the target at P with size H and value D.
            // The sum is then scaled by 1 + get_atk_add(). For example, parts totalling 10 with
            // atk_add 0.2 return 12.
            float damage = 0;

            damage += gun.hit_check(P, H, D);
            damage += arm.hit_check(P, H, D);
            damage += pod.hit_check(P, H, D);

            damage *= (1.0f + all_e.get_atk_add());

            return damage;
        }

        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {

            float damage = 0;

            damage += gun.hit_check(P, H, D);
            // Only the arm gets the extra vector and number. The multiplier here is 1 + atk_add -
            // 0.25 + get_hard(), which is 0.75 when both are 0.
            damage += arm.hit_check_EX(P, H, D, EX_V, EX_N);
            damage += pod.hit_check(P, H, D);

            damage *= (1.0f + all_e.get_atk_add() - 0.25f + all_e.get_hard());

            return damage;
        }

        

        /***********************************
        描く
        ***********************************/

        public override void Draw(GameTime gameTime)
        {
            //無敵
            if (all_e.get_star_timer() > 0 && all_e.get_star_timer() % 5 == 0)
            {
                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            }
            else
            {
                GraphicsDevice.RenderState.DepthBufferEnable = true;
            }

            gun.draw_sub();
            pod.draw_sub();
            arm.draw_sub();

            draw_ramber();

            // Restores the depth and blend states that the branch above changed.
            GraphicsDevice.RenderState.DepthBufferEnable = false;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /***********************************
        ダメージを食らったとき
        ***********************************/

        //ダメージを食らった時
        public override void hit_damage(int i, float d)
        {
            // Zero damage returns before the red flash, shake and voice bookkeeping.
            if (d == 0) { return; }

            all_e.add_damage_color(new Vector4(1.0f, 0, 0, 1.0f) * d * 0.2f);

            // The shake uses the raw damage at half strength, capped at 2.5, so any hit of 5 or
            // more shakes the same.
            float eye_shake = d*0.5f;
            if (eye_shake > 2.5f)
            {
                eye_shake = 2.5f;
            }
            eye.set_shake(eye_shake, 0.5f);

            // The factor is 0.7 - 0.1 × (4 - stock): 0.7 at stock 4, 0.5 at stock 2, 0.3 at stock
            // 0. Fewer remaining lives means less damage.
            d *= 0.7f - 0.1f * (4 - all_e.get_jiki_stock()); //ストック残数による軽減
            float add_def = (1.0f + all_e.get_def_add());
            // The divide is skipped when 1 + def_add is 0 or below. For example, d 10 at stock 2
            // with def_add 0.25 and hard 0 gives 10 × 0.5 / 1.25 = 4.
            if (add_def > 0) { d /= add_def; } //防御力ボーナス
            d *= 1.0f + 0.5f * all_e.get_hard();

            HP[i] -= d;
            damage_length += d;
        }

        //当たり判定(boss)
        public override float hit_check_boss(Vector3 P, Vector4 H, float D)
        {

            // Only a P in the Z = 0 plane is tested.
            if (P.Z != 0) { return 0; }

            float damage = 0;

            for (int e = 0; e < JIKI_MAX; e++)
            {
                Vector3 pos_line = pos[e] - P;
                pos_line.Z = 0;
                Vector2 ret = new Vector2(pos_line.X, pos_line.Y);

                // Contact is a planar circle test of radius H.X, compared squared.
                if (ret.LengthSquared() < H.X*H.X)
                {
                    //ダメージ
                    eye.set_shake(1.0f, 0.7f);
                    all_e.bom_ef_2.set_obj(pos[e], 0, 2, new Vector4(1.0f, 0.2f, 0, 1.0f));

                    // The push-out is 1.25 along the direction from P to the craft. When the two
                    // are within 0.2 of each other, straight down is used instead.
                    if (pos_line.Length() < 0.2f)
                    {
                        pos_line = new Vector3(0, -1, 0);
                    }
                    else
                    {
                        pos_line.Normalize();
                    }
                    pos[e] += pos_line * 1.25f;

                    // The knock-back happens even while invincible, but HP only drops when the
                    // star timer has run out. The loss is D × 0.05 applied straight to HP,
                    // skipping hit_damage's reductions and damage_length. For example, D 20 costs
                    // 1 HP.
                    if (all_e.get_star_timer() <= 0)
                    {
                        HP[e] -= D * 0.05f;
                    }
                }
            }

            if (damage > 0)
            {
                return damage;
            }
            else
            {
                return 0;
            }
        }
    }
}
