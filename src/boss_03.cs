/*
 * Runs a boss body and its paired arm component as a state machine driven by action_timer.
 * UpdateGameObjects updates each live object, checks its HP, picks a new action mode whenever the
 * running action clears action_flg, and calls the matching action_N method with the timer value.
 * Each action reads the body's rotation in degrees, moves the body and the arms, spawns bullets
 * into five shot pools and effects through all_e, then writes the rotation back. Dropping below
 * half HP forces the interlude action_6, which returns in the second phase; dropping below zero in
 * that phase starts action_7. The hit and shot overrides route collision queries to the pools, and
 * the body is drawn by batched instancing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    /// <summary>
    /// The fields below are state shared between the action methods, so a value written by one
    /// action can still be read by the next one.
    /// </summary>
    class boss_03 : BOSS_01_INC
    {

        const int s1_max = 2;
        /// <summary>
        /// s4_max doubles as the action mode number of action_10 and as the base of DrawOrder,
        /// which is 2 * 10 + 1 = 21.
        /// </summary>
        const int s4_max = 10;

        /// <summary>
        /// MOD_MAX is handed to the base constructor as the model count, and only mod_name[0] is
        /// filled in.
        /// </summary>
        const int MOD_MAX = 1;
        /// <summary>
        /// Base tint for this boss's spawn, light, laser and item effects, often scaled by 1.5.
        /// </summary>
        Vector4 def_color = new Vector4(0.1f, 0.35f, 0.7f, 1.0f);
        /// <summary>
        /// Full HP. Half of it, 25000, is the floor where phase one is clamped and the interlude
        /// begins.
        /// </summary>
        float HP_def = 50000;


        boss_03_shot_01 shot01;
        boss_03_shot_02 shot02;
        boss_03_shot_03 shot03;
        boss_03_shot_04 shot04;
        boss_03_shot_05 shot05;
        /// <summary>
        /// Holds the mode chosen at the last switch, before any override to mode 5. A new random
        /// pick of 2, 3 or 4 that equals it falls back to mode 1.
        /// </summary>
        int act_mode_flg;
        /// <summary>
        /// Last slot picked by action_1 or action_10. It keeps the same slot from being chosen
        /// twice in a row.
        /// </summary>
        int move_target_id;

        private boss_03_arm arm;
        Vector3 move_act_roll = Vector3.Zero;
        /// <summary>
        /// Bullet and stroke origins on each arm. They are recomputed from the shoulder, arm tip
        /// and sword tip before each use.
        /// </summary>
        Vector3[] arm_shot_pos = new Vector3[2];
        /// <summary>
        /// Per-arm shoulder offsets used only by action_5. They grow while that action is active
        /// and decay in UpdateGameObjects.
        /// </summary>
        Vector3[] shol_d_pos = new Vector3[2];
        /// <summary>
        /// act5_roll_mode is -1, 0 or 1 and chooses which arms act in action_5. The starting value
        /// -10 of act5_old can never match a pick, so the first pick is never rerolled.
        /// </summary>
        float act5_roll_mode;
        float act5_old = -10;

        /// <summary>
        /// Phase angle in degrees, advanced by 4 each update and wrapped at 360. It is fed to the
        /// shader as radians.
        /// </summary>
        float wave_timer;
        /// <summary>
        /// Camera offset that the actions set and get_add_eye_point returns.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;
        /// <summary>
        /// Per-laser state for action_4. The arrays have ten slots, and action_4 uses the first
        /// hon_max = 8.
        /// </summary>
        float[] shot_04_roll = new float[10];
        float[] shot_04_roll_lim = new float[10];
        float[] shot_04_shot_timer = new float[10];
        Vector3[] shot_04_shot_pos = new Vector3[10];

        /// <summary>
        /// Weight for the random switch to mode 5. It is raised once per mode switch in the later
        /// phases and reset to 1 when mode 5 is taken.
        /// </summary>
        int act_5_counter=1;

        Strock_effect_01 strok;

        /// <summary>
        /// add_color eases 3% per update toward target_add_color, and the result goes to the
        /// shader's add_color parameter.
        /// </summary>
        Vector4 add_color=Vector4.Zero;
        Vector4 target_add_color=Vector4.Zero;
        /// <summary>
        /// Builds the five shot pools, the arm and the stroke effect, and adds each one to the
        /// game's component list. The actions and Dispose rely on all seven existing.
        /// </summary>
        public boss_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX,Random_Seed)
        {
            ID = id;
            ID_count = 0;

            // Model asset path for the single body model slot.
            mod_name[0] = "MODEL/ENEMY/ST3/BOSS/boss_03_body";

            // Each pool gets the same effect hub and random seed as the boss. The pools are
            // separate components, so they keep updating alongside the boss.
            shot01 = new boss_03_shot_01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);
            shot02 = new boss_03_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);
            shot03 = new boss_03_shot_03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);
            shot04 = new boss_03_shot_04(game, E, AL, Random_Seed);
            this_game.Components.Add(shot04);
            shot05 = new boss_03_shot_05(game, E, AL, Random_Seed);
            this_game.Components.Add(shot05);
            // The first argument 100 is passed to the arm constructor as its id.
            arm = new boss_03_arm(100, game, E, AL, Random_Seed);
            this_game.Components.Add(arm);

            strok = new Strock_effect_01(game, E, AL, Random_Seed);
            this_game.Components.Add(strok);

            damage = 100;
            atk_damage = 40;
            // Derived from s4_max; see the constant.
            DrawOrder = 2 * s4_max + 1;

            // Countdown passed to every shot pool each update. It only decreases while the body's
            // dead_timer is zero.
            limit_timer = 12000;

        }

        /// <summary>
        /// Disposes every component created in the constructor before the base dispose, because
        /// this class owns them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // 自身で破棄する管理するデバイスなどを開放
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();
            shot04.Dispose();
            shot05.Dispose();
            arm.Dispose();
            strok.Dispose();

            base.Dispose(disposing);
        }


        /// <summary>
        /// Actions keep rotation in degrees, while RotateAxis stores radians. This writes the
        /// working degrees back as radians. Each action calls it once near its end, so changes made
        /// to R after that call are lost.
        /// </summary>
        private void roll_convert_set(int i,Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        /// <summary>
        /// Reads the current RotateAxis as degrees so an action can work in degrees. Paired with
        /// roll_convert_set.
        /// </summary>
        private Vector3 roll_convert_deg(int i)
        {
            Vector3 ANS = Vector3.Zero;

            ANS.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            ANS.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            ANS.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return ANS;
        }

        /// <summary>
        /// Spawns a glow at P only when act is even, so calling it every update gives a glow every
        /// other update. The index i is not read.
        /// </summary>
        void light(int i, float act,Vector3 P)
        {
            if (act % 2 == 0)
            {
                all_e.bom_ef_2.set_obj_4(P, 1, 12, 5, -0.2f, Vector3.Zero, def_color);
            }
        }
        /// <summary>
        /// Emits one stroke per arm at arm_shot_pos, then pushes a sway vector into
        /// all_e.add_jiki_move_vect whose strength falls off with distance from the body to
        /// target_pos. On hard the stroke size is scaled by 1.2, the sway width by 1.5 and the push
        /// by 1.4.
        /// </summary>
        void set_stroke(int i, float act, Vector3 R)
        {
            int n1;
            float haba;
            // Each pass draws a fresh random roll jitter of -10 to +10 degrees around R.Z.
            for (n1 = 0; n1 < 2; n1++)
            {
                haba = 1;
                if (all_e.get_hard() == 1)
                {
                    haba *= 1.2f;
                }

                strok.set_obj(arm_shot_pos[n1], 1, 30 * haba, 4 * haba, new Vector2(1, 4), 0.42f * haba, R + new Vector3(0, 0, rnd.Next(-10, +10 + 1)), new Vector3(0, 0.8f, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));
            }
            // The X component swings as 0.7 * sin(act * 1.5 degrees) and Y stays 1. At act 60 the
            // angle is 90 degrees, so X is at its peak of 0.7.
            Vector3 MoVEC = new Vector3(0.7f * (float)Math.Sin(MathHelper.ToRadians(act * 1.5f)), 1, 0);
            if (all_e.get_hard() == 1)
            {
                MoVEC.X = MoVEC.X * 1.5f;
            }
            MoVEC = Vector3.Transform(MoVEC, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
            Vector3 JIKI_MOVE = target_pos - gameObjects[i].Position;
            // The push scales as 4 / (distance + 1). At a distance of 39 it is 0.1, and right on
            // top of the body it is 4.
            MoVEC *= 4.0f / (JIKI_MOVE.Length() + 1);
            if (all_e.get_hard() == 1)
            {
                MoVEC *= 1.4f;
            }
            all_e.add_jiki_move_vect(MoVEC);
        }

        /// <summary>
        /// Returns the camera offset set by the current action.
        /// </summary>
        public override Vector3 get_add_eye_point()
        {
            return add_eye_point;
        }

        //自身のスポーン
        void action_0(int i, float act)
        {
            // Spawn action. It runs first because set_obj gives the object the starting mode
            // passed in.
            Vector3 R = roll_convert_deg(i);
            // Raising dead_timer each call keeps the body immune to hit_damage and hit_bom_damage,
            // and holds limit_timer, until the reset at the end of this action.
            gameObjects[i].dead_timer += 1;

            // Until timer value 180 the body spins in and drops. Between 180 and 210 it eases up.
            if (act < 60 * 3)
            {
                // Every third value before 120, two strokes are fired at opposite angles, 180
                // degrees apart, around a random roll.
                if (act < 40 * 3 && act % 3 == 0)
                {
                    float roll = rnd.Next(-180, +181);
                    strok.set_obj(gameObjects[i].Position, 1, 20, 4, new Vector2(1, 4), 0.42f, R + new Vector3(0, 0, roll), new Vector3(0, 0.8f, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));
                    strok.set_obj(gameObjects[i].Position, 1, 20, 4, new Vector2(1, 4), 0.42f, R + new Vector3(0, 0, roll + 180), new Vector3(0, 0.8f, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));

                    Vector3 MoVEC = new Vector3(0.7f * (float)Math.Sin(MathHelper.ToRadians(act * 2)), 1, 0);
                    MoVEC = Vector3.Transform(MoVEC, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    Vector3 JIKI_MOVE = target_pos - gameObjects[i].Position;
                    // The same distance falloff as set_stroke but with 4.5 on top: at a distance
                    // of 44 the push is 0.1.
                    MoVEC *= 4.5f / (JIKI_MOVE.Length() + 1);
                    all_e.add_jiki_move_vect(MoVEC);
                }
                // The arms are folded back to -150 and +150 degrees while the body arrives.
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -150));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, +150));

                arm.set_sord_mode_all(0, 0);
                arm.set_sord_mode_all(1, 0);
                // Shifting by 180 before scaling makes X and Y decay toward 0 and Z toward 180 by
                // 5% per call. For example, Z = 100 becomes 180 + (-80 * 0.95) = 104.
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);

                // Ramps shot_motion up by 4 per call toward 100.
                shot_motion_update(i, 1);

                //共アクション
                gameObjects[i].eye_roll += 10;
                // Subtracting -5, scaling and adding -5 eases Y 2% per call toward -5. The branch
                // below uses +5 and eases toward +5 by 5% per call.
                gameObjects[i].Position.Y -=-5;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            //終了処理
            else if (act < 70 * 3)
            {
                gameObjects[i].Position.Y -= 5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }

            // At exactly value 210 the arms open to ±60 degrees and the arrival burst is spawned
            // once.
            if (act == 70 * 3)
            {
                //アーム位置セット
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -60));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, +60));

                //アーム離れる
                arm.set_order(2, 45, 1, 0, 1);

                // Two rings, the second twice the size and spread of the first.
                for (int n1 = 1; n1 < 3; n1++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * n1, 7 * n1, 0.2f * n1, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90, 10, 0.5f,def_color);
                all_e.wave.set_obj(gameObjects[i].Position, 60, 6, 0.3f, new Vector4(0.2f, 1f, 1, 1));
            }
            // Written back every call, including after the decay window closes.
            roll_convert_set(i,R);

            // After value 300 the action ends. Clearing dead_timer makes the body damageable and
            // lets limit_timer run.
            if (act > 300)
            {
                //移動フラグは終了
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }

        }
        //アクション今１
        void action_1(int i, float act)
        {
            // Main arm-volley action. It is used after every other mode in phase one and as the
            // fallback in mode selection.
            Vector3 R = roll_convert_deg(i);

            // At value 5 a position slot is chosen once for the whole action.
            if (act == 5)
            {
                //アーム位置セット
                arm.set_order(0, 0, 0, 0, 1);
                int n;
                // If the random slot repeats the previous one it is bumped by one. A repeat of 2
                // therefore becomes 3 and lands in the default case, which uses the same values as
                // case 1 outside phase two.
                n = rnd.Next(0, 3);
                if (move_target_id != n)
                {
                    move_target_id = n;
                }
                else
                {
                    n++;
                    move_target_id = n;
                }
                // Each case sets the rest point and the camera offset. move_act_roll is zeroed in
                // every case.
                switch (n)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 30, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0,0,25);

                        break;
                    case 1:
                        // dead_flg 2 marks the phase after the interlude. In that phase slot 1
                        // sits lower, at Y 15, with a pulled-back camera.
                        if (gameObjects[i].dead_flg == 2)
                        {
                            gameObjects[i].target_pos = new Vector3(0, 15, 0);
                            move_act_roll = Vector3.Zero;
                            add_eye_point = new Vector3(0, 0, -15);
                        }
                        else
                        {
                            gameObjects[i].target_pos = new Vector3(0, 20, 0);
                            move_act_roll = Vector3.Zero;
                            add_eye_point = new Vector3(0, 0, 0);
                        }

                            break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 0);

                        break;
                }
            }
            // Eases the body 1% per call toward target_pos by scaling the offset from it.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;


            // The arm positions are read after the arm has been ordered, so the shot points follow
            // the arms as they move.
            for(int n1=0;n1<2;n1++)
            {
                Vector3 sp = arm.get_shol_pos(n1);
                // The point is the shoulder plus 25% of the way to the arm tip plus 15% of the way
                // to the sword tip.
                arm_shot_pos[n1] = sp + (arm.get_arm_top(n1) - sp) * 0.25f + (arm.get_sord_top(n1) - sp) * 0.15f;
            }

            
            //前アクション
            if (act < 60 * 3)
            {
                arm.set_order(1, 45, 1, 0, 0.9f);
                
                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));

                // move_act_roll is zero here because every slot case zeroes it at value 5, so this
                // adds nothing after that point.
                R += move_act_roll;
            }

            // After value 180 the arm is switched to a different order.
            if (act > 60 * 3)
            {
                //アーム位置セット
                arm.set_order(2, 45, 2, 180, 1);
            }

            // The whole attack block runs only while move_act_roll.Z is zero, which the slot pick
            // at value 5 guarantees.
            if (move_act_roll.Z == 0)
            { 
                //アームロール
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -45));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, +45));

                //本体追尾
                for (int n = 0; n < 2; n++)
                {
                    // Two passes of all_e.homing at rate 0.5 turn R toward target_pos in a single
                    // call.
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                }

                //中間アクション
                if (act > (1 * 10) && act < (60 * 5))
                {
                    // Light is requested for both arms every call, but light itself only fires on
                    // even values.
                    for(int n1=0;n1<2;n1++)
                    {
                        light(i, act, arm_shot_pos[n1]);
                    }
                    // Strokes every 8 values.
                    if (act % 8 == 0)
                    {
                        set_stroke(i, act, R);

                    }

                    // Bullets start after value 120 and stop at value 300 with the window.
                    if (act > 60*2)
                    {
                        //弾出す
                        float h1;
                        h1 = 1;
                        for (int n1 = 0; n1 < 2; n1++)
                        {

                            // On multiples of 9, each arm fires three shot02 bullets, six in all.
                            // Arm 0 fires at its arm roll minus 90, 135 and 180 degrees, and arm 1
                            // at its arm roll plus the same amounts.
                            if (act % 9 == 0)
                            {
                                for (int n2 = 0; n2 < 3; n2++)
                                {
                                    // h1 restarts at 1 on each call and becomes 1.2 once the phase
                                    // flag is set, which raises the value passed to shot02.
                                    if (gameObjects[i].dead_flg > 0)
                                    {
                                        h1 = 1.2f;
                                    }

                                    Vector3 R2 = R;
                                    if (n1 == 0)
                                    {
                                        R2 += new Vector3(0, 0, arm.get_arm_roll(n1, 0).Z - 90 - n2 * 45);
                                    }
                                    if (n1 == 1)
                                    {
                                        R2 += new Vector3(0, 0, arm.get_arm_roll(n1, 0).Z + 90 + n2 * 45);
                                    }

                                    // A random -12.5, 0 or +12.5 degree jitter is added to each
                                    // bullet.
                                    shot02.set_obj(0, arm_shot_pos[n1], R2 + new Vector3(0, 0, rnd.Next(-1, 1 + 1) * 12.5f), h1, 1);
                                }
                            }
                        }
                    }
                }

                //終了アクション
                if (act > (60 * 5))
                {
                    //アーム位置リセット
                    arm.set_order(1, 0, 0, 0, 0.95f);

                    //姿勢を戻す
                    gameObjects[i].target_pos = new Vector3(0, 5, 0);
                }
            }

            // Written back before the end check so that the last call still stores its rotation.
            roll_convert_set(i, R);


            // The action ends after value 420 with the arms straightened.
            if (act > 210 * 2)
            {
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));
                //移動フラグは終了
                gameObjects[i].action_flg = false;
            }

        }

        //アクション2
        void action_2(int i, float act)
        {
            // Flip attack: dip, rise while spinning around X and fanning shot03, then track
            // target_pos with arm volleys and side shots. All windows are multiples of max = 100.
            Vector3 R = roll_convert_deg(i);
            // The spin is armed at value 10, after the arm order at 5, and used in the 100 to 200
            // window.
            if(act==10)
            {
                move_act_roll = new Vector3(3.5f, 0, 0);
            }
            if(act==5)
            {
                //アーム位置セット
                arm.set_order(1, 0, 0, 0, 0.92f);
            }


            // Windows: below 50 dip to Y -10, 50 to 100 return to the origin, 100 to 200 rise and
            // spin, 200 to 500 attack, after 530 settle, after 620 end.
            float max = 100;
            if (act < max * 0.5f)
            {
                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -90));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 90));
                gameObjects[i].target_pos = new Vector3(0, -10, 0);
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                // The same shift-scale-shift easing as in action_0, pulling Z 2% per call toward
                // 180.
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }
            else if (act < max)
            {
                // The arms narrow to ±20 degrees only after value 95.
                if(act>max*0.5f+45)
                {
                    //各アームアクション
                    arm.set_target_arm_roll_all(0, new Vector3(0, 0, -20));
                    arm.set_target_arm_roll_all(1, new Vector3(0, 0, 20));
                }
                gameObjects[i].target_pos = Vector3.Zero;
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.99f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }

            // Strict bounds: values 100 and 200 themselves run neither this window nor the next.
            if (act > max && act < max * 2)
            {
                add_eye_point = new Vector3(0, 0, 30);

                gameObjects[i].target_pos = new Vector3(0, 35, 0);
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += gameObjects[i].target_pos;


                // After value 130, every fifth value fires five shot03 bullets at R.Z - 40, -20,
                // 0, +20 and +40 degrees with speed 2.5.
                if (act > max + 30)
                {
                    if (act % 5 == 0)
                    {
                        for (int jj = -2; jj < 2 + 1; jj++)
                        {
                            shot03.set_obj(gameObjects[i].Position, new Vector3(0, 0, R.Z + jj * 20), 2.5f);
                        }
                    }
                }



                // Adds 3.5 degrees of X spin per call. Subtracting 360 above 360 keeps R.X within
                // one turn.
                R += move_act_roll;
                if (R.X > 360)
                {
                    R.X -= 360;
                }
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }

            

            // Attack window from value 200 to 500, with the arms set per arm to ±20.
            if (act > max*2 && act < max * 5)
            {
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -75));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 75));
                arm.set_order_one(0,1, 20, 0, 0, 0.97f);
                arm.set_order_one(1, 1, -20, 0, 0, 0.97f);
                
                // Removes the X spin by 10% per call so the body levels out before tracking.
                R.X *= 0.9f;

                Vector3 JIKI_TP = target_pos;
                // Tracking, light, strokes and side shots start at value 230. Arm bullets start at
                // value 320.
                if (act > max * 2 + 30)
                {

                    for (int n = 0; n < 2; n++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, JIKI_TP, 0.2f);
                    }

                    for (int n1 = 0; n1 < 2; n1++)
                    {
                        Vector3 sp = arm.get_shol_pos(n1);
                        arm_shot_pos[n1] = sp + (arm.get_arm_top(n1) - sp) * 0.25f + (arm.get_sord_top(n1) - sp) * 0.15f;

                    }


                    light(i, act, arm_shot_pos[0]);
                    light(i, act, arm_shot_pos[1]);
                    // (int)(1.2f * 6) truncates 7.2 to 7, so strokes come every 7 values.
                    if (act % (int)(1.2f * 6) == 0)
                    {
                        set_stroke(i, act, R);

                    }




                    // From value 320, both arms fire one shot02 each on every call.
                    if (act > max * 2 + 120)
                    {
                        Vector3 R2 = R;
                        // The spawn point is offset 2 units along R.Z plus a random 45 degrees
                        // either way.
                        Vector3 RANI = new Vector3(0, +2, 0);
                        RANI = Vector3.Transform(RANI, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + rnd.Next(-45, 45 + 1))));
                        // mm bounds the aim jitter: rnd.Next(-mm, mm + 1) * 2 gives ±6 degrees
                        // normally and ±10 on hard, and each arm adds its own 8 degree outward
                        // bias.
                        int mm=3;
                        if(all_e.get_hard()==1)
                        {
                            mm = 5;
                        }
                        shot02.set_obj(1, arm_shot_pos[0] + RANI, R2 + new Vector3(0, 0, rnd.Next(-mm, mm + 1) * 2f + 8), 1.5f, 1.8f);
                        shot02.set_obj(1, arm_shot_pos[1] + RANI, R2 + new Vector3(0, 0, rnd.Next(-mm, mm + 1) * 2f - 8), 1.5f, 1.8f);

                    }

                    if (act > max * 2 + 30)
                    {
                        // Side-shot spacing: 20 values normally, 15 on hard, and 5 fewer once the
                        // phase flag is set, so 10 on hard in the later phases.
                        int side_shot_interval=20;
                        if (all_e.get_hard() == 1)
                        {
                            side_shot_interval = 15;
                        }

                        if (gameObjects[i].dead_flg > 0)
                        {
                            side_shot_interval -= 5;
                        }
                        if (act % side_shot_interval == 0)
                        {
                            //小型弾発射
                            float side;
                            // side is 0 or 1 and picks which get_sand_box value sets X. MOVE = 1 +
                            // 2*side gives 1 or 3, a heading of 90 or 270 degrees.
                            side = rnd.Next(0, 2);
                            float hab;
                            // hab is a random tenth from -0.9 to 0.7 and sets the vertical
                            // placement through eye.get_sand_box(2, hab).
                            hab = rnd.Next(-9, 8) * 0.1f;

                            float MOVE;
                            MOVE = 1 - side * -2;
                            Vector3 POS = new Vector3(eye.get_sand_box((int)side, 1), eye.get_sand_box(2, hab), 0);

                            // One small bullet enters from the chosen side, heading across the
                            // screen, with two strokes at slightly different speeds.
                            shot01.set_obj_2(POS, new Vector3(0, 0, MOVE * 90), 1.2f, -0.05f, new Vector4(0.1f, 0.4f, 2.5f, 1));
                            for (float jj = 0; jj < 2; jj++)
                            {
                                strok.set_obj(POS, 1, 30, 4, new Vector2(1, 4), 0.42f, new Vector3(0, 0, MOVE * 90), new Vector3(0, 0.4f + 0.1f * jj, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));

                            }
                        }
                    }
                }

            }

            // After value 530 the arms reset and the body eases back to the origin.
            if (act > max * 5 + 30)
            {
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -45));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 45));
                arm.set_order(0, 0, 0, 0, 0);

                gameObjects[i].target_pos = Vector3.Zero;
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.X *= 0.9f;
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
                
            }


            // After value 620 the camera offset and spin are cleared and the action ends.
            if (act > max * 5+120 )
            {
                add_eye_point = new Vector3(0, 0, 0);

                move_act_roll = Vector3.Zero;
                //終了アクション
                //移動フラグは終了
                gameObjects[i].action_flg = false;
            }

            // Written back after the end check, so the final easing is still stored.
            roll_convert_set(i,R);
        }

        //アクション3
        void action_3(int i, float act)
        {
            // Like action_2 but with max = 110, spin around Y, and a sideways drift during the
            // spin.
            Vector3 R = roll_convert_deg(i);
            if(act==10)
            {
                // An even chance picks +3.5 or -3.5 degrees of Y spin per call.
                if(rnd.Next(0,2)==0)
                {
                    move_act_roll = new Vector3(0, 3.5f, 0);
                }
                else
                {
                    move_act_roll = new Vector3(0, -3.5f, 0);

                }
            }
            if(act==5)
            {
                //アーム位置セット
                arm.set_order(1, 0, 0, 0, 0.92f);
            }

            // Windows: below 55 dip, 55 to 110 return, 110 to 220 spin, 220 to 550 attack, after
            // 580 settle, after 660 end.
            float max = 110;
            if (act < max * 0.5f)
            {
                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -90));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 90));
                gameObjects[i].target_pos = new Vector3(0, -10, 0);
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }
            else if (act < max)
            {
                if(act>max*0.5f+45)
                {
                    //各アームアクション
                    arm.set_target_arm_roll_all(0, new Vector3(0, 0, -20));
                    arm.set_target_arm_roll_all(1, new Vector3(0, 0, 20));
                }
                gameObjects[i].target_pos = Vector3.Zero;
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.99f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }

            if (act > max && act < max * 2)
            {
                add_eye_point = new Vector3(0, 0, 30);

                gameObjects[i].target_pos = new Vector3(0, 35, 0);
                // The spin direction also picks the side: positive spin drifts to X = 25, negative
                // spin to X = -25.
                if (move_act_roll.Y > 0)
                {
                    gameObjects[i].target_pos.X = 25;
                }
                else
                {
                    gameObjects[i].target_pos.X = -25;
                }
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                // Fans fire only in the first 60 values of the spin window, from 110 to 170, at
                // speed 2 instead of 2.5.
                if (act < max + 60)
                {
                    if (act % 5 == 0)
                    {
                        for (int jj = -2; jj < 2 + 1; jj++)
                        {
                            shot03.set_obj(gameObjects[i].Position, new Vector3(0, 0, R.Z + jj * 20), 2);
                        }
                    }
                }



                // Y is wrapped in both directions because the spin can be negative.
                R += move_act_roll;
                if (R.Y > 360)
                {
                    R.Y -= 360;
                }
                if (R.Y < -360)
                {
                    R.Y += 360;

                }
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }



            // Attack window from value 220 to 550. Tracking, strokes and side shots start at 250,
            // and arm bullets at 340.
            if (act > max * 2 && act < max * 5)
            {
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -75));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 75));
                arm.set_order_one(0, 1, 20, 0, 0, 0.97f);
                arm.set_order_one(1, 1, -20, 0, 0, 0.97f);

                // Removes the Y spin by 10% per call.
                R.Y *= 0.9f;

                Vector3 JIKI_TP = target_pos;
                if (act > max * 2 + 30)
                {

                    for (int n = 0; n < 2; n++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, JIKI_TP, 0.2f);
                    }

                    for (int n1 = 0; n1 < 2; n1++)
                    {
                        Vector3 sp = arm.get_shol_pos(n1);
                        arm_shot_pos[n1] = sp + (arm.get_arm_top(n1) - sp) * 0.25f + (arm.get_sord_top(n1) - sp) * 0.15f;

                    }


                    light(i, act, arm_shot_pos[0]);
                    light(i, act, arm_shot_pos[1]);
                    // As in action_2, strokes come every 7 values.
                    if (act % (int)(1.2f * 6) == 0)
                    {
                        set_stroke(i, act, R);

                    }




                    if (act > max * 2 + 120)
                    {
                        Vector3 R2 = R;
                        Vector3 RANI = new Vector3(0, +2, 0);
                        RANI = Vector3.Transform(RANI, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + rnd.Next(-45, 45 + 1))));
                        int mm=3;
                        if(all_e.get_hard()==1)
                        {
                            mm = 5;
                        }
                        shot02.set_obj(1, arm_shot_pos[0] + RANI, R2 + new Vector3(0, 0, rnd.Next(-mm, mm + 1) * 2f + 8), 1.5f, 1.8f);
                        shot02.set_obj(1, arm_shot_pos[1] + RANI, R2 + new Vector3(0, 0, rnd.Next(-mm, mm + 1) * 2f - 8), 1.5f, 1.8f);

                    }

                    if (act > max * 2 + 30)
                    {
                        // Same spacing rules as in action_2: 20, 15 on hard, minus 5 in the later
                        // phases.
                        int side_shot_interval = 20;
                        if (all_e.get_hard() == 1)
                        {
                            side_shot_interval = 15;
                        }

                        if (gameObjects[i].dead_flg > 0)
                        {
                            side_shot_interval -= 5;
                        }
                        if (act % side_shot_interval == 0)
                        {
                            //小型弾発射
                            float side;
                            side = rnd.Next(0, 2);
                            float hab;
                            hab = rnd.Next(-9, 8) * 0.1f;

                            float MOVE;
                            // As in action_2, MOVE is 1 or 3, giving a heading of 90 or 270
                            // degrees.
                            MOVE = 1 - side * -2;
                            Vector3 POS = new Vector3(eye.get_sand_box((int)side, 1), eye.get_sand_box(2, hab), 0);

                            shot01.set_obj_2(POS, new Vector3(0, 0, MOVE * 90), 1.2f, -0.05f, new Vector4(0.1f, 0.4f, 2.5f, 1));
                            for (float jj = 0; jj < 2; jj++)
                            {
                                strok.set_obj(POS, 1, 30, 4, new Vector2(1, 4), 0.42f, new Vector3(0, 0, MOVE * 90), new Vector3(0, 0.4f + 0.1f * jj, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));

                            }
                        }
                    }
                }

            }

            // After value 550 the body settles. This block decays R.X, while the spin here was on
            // Y.
            if (act > max * 5 + 30)
            {
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -45));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 45));
                arm.set_order(0, 0, 0, 0, 0);

                gameObjects[i].target_pos = Vector3.Zero;
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.X *= 0.9f;
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
                
            }


            // Ends after value 670, clearing the camera offset and the spin.
            if (act > max * 5+120 )
            {
                add_eye_point = new Vector3(0, 0, 0);

                move_act_roll = Vector3.Zero;
                //終了アクション
                //移動フラグは終了
                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i,R);
        }


        //アクション4
        void action_4(int i, float act)
        {
            // Laser fan action. max = 8 / 2 * 20 = 80 degrees is half the span of the eight
            // lasers.
            int hon_max = 8;
            float haba = 20;
            float max = hon_max / 2 * haba;
            
            Vector3 R = roll_convert_deg(i);
            // At value 2 the laser angles are seeded once and the body is sent to the origin.
            if (act == 2)
            {
                arm.set_order(0, 0, 0, 0, 1);
                gameObjects[i].target_pos = new Vector3(0, 0, 0);

                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 35);

                for (int jj = 0; jj < hon_max; jj++)
                {
                    // Lasers sit 20 degrees apart, centred on zero: -70, -50, -30, -10, 10, 30,
                    // 50, 70. The negative ones wrap to 290, 310, 330 and 350, and each seed is
                    // stored as that laser's limit base.
                    shot_04_roll[jj] = (-max + haba * 0.5f) + haba * jj;
                    if (shot_04_roll[jj] > 360)
                    {
                        shot_04_roll[jj] -= 360;
                    }
                    if (shot_04_roll[jj] < 0)
                    {
                        shot_04_roll[jj] += 360;
                    }

                    shot_04_roll_lim[jj] = shot_04_roll[jj];
                    shot_04_shot_pos[jj] = gameObjects[i].Position;
                    shot_04_shot_timer[jj] = 0;
                }
            }

            // The body eases 1% per call toward target_pos.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            // R.Z eases toward 180 on every call of this action.
            R.Z -= 180;
            R.Z *= 0.98f;
            R.Z += 180;
            //前アクション
            if (act < 60 * 1.5f)
            {
                //アーム位置セット
                arm.set_order(1, 120, 1, 0, 0.9f);

                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 60));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, -60));
                R += move_act_roll;
            }

            // During the first 60 values, every even value emits a stroke at a random roll and
            // pushes the sway vector.
            if (act < 30 * 2 && act % 2 == 0)
            {
                strok.set_obj(gameObjects[i].Position, 1, 30, 4, new Vector2(1, 4), 0.42f, R + new Vector3(0, 0, rnd.Next(-180, +181)), new Vector3(0, 1.2f, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));

                Vector3 MoVEC = new Vector3(0.7f * (float)Math.Sin(MathHelper.ToRadians(act * 2)), 1, 0);


                MoVEC = Vector3.Transform(MoVEC, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                Vector3 JIKI_MOVE = target_pos - gameObjects[i].Position;
                // The same falloff as in action_0: 4.5 / (distance + 1), times 1.4 on hard.
                MoVEC *= 4.5f / (JIKI_MOVE.Length() + 1);
                if (all_e.get_hard() == 1)
                {
                    MoVEC *= 1.4f;
                }
                all_e.add_jiki_move_vect(MoVEC);

            }

            // Main window from value 60 to 620. Lasers fire from 150 to 610, the body rises after
            // 210, and side shots start after 100.
            float max1 = 60;
            float max2 = 620;
            //中間アクション
            if (act > max1 && act < max2)
            {
                // Rises 0.15 per call, or 0.35 on hard.
                if (act > max1 + 30 * 5)
                {
                    if (all_e.get_hard() == 1)
                    {
                        gameObjects[i].Position.Y += 0.35f;
                    }
                    else
                    {
                        gameObjects[i].Position.Y += 0.15f;
                    }
                }





                Vector3 KAKU_OFF = new Vector3(0, 0, 0);

                
                //レーザー
                for (int jj = 0; jj < hon_max; jj++)
                {

                    // Per-laser timer, raised each call in the window.
                    shot_04_shot_timer[jj]++;
                    //出現点
                    Vector3 POSSA = new Vector3(0, -25, 0);
                    // Emitters lie 25 units from the body on an arc that follows R.Z, with the
                    // same 20 degree spacing as the seeds.
                    POSSA = Vector3.Transform(POSSA, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z- max+ haba * 0.5f + haba * jj)));
                    shot_04_shot_pos[jj] = gameObjects[i].Position + POSSA + KAKU_OFF;

                    // Sweeping and firing only happen from value 150 to 610. Outside that the
                    // emitters move but do not fire.
                    if (act > max1 + 30 * 3 && act < max2 - 10)
                    {
                        //姿勢
                        Vector3 KAKU = Vector3.Zero;
                        KAKU.Z = shot_04_roll[jj];
                        // The lower four lasers turn by -0.5 degrees per call and the upper four
                        // by +0.5, so the fan opens outward.
                        if (jj < hon_max / 2)
                        {
                            KAKU.Z -= +0.5f;
                        }
                        else
                        {
                            KAKU.Z += +0.5f;
                        }
                        if (KAKU.Z > 360)
                        {
                            KAKU.Z -= 360;
                        }
                        if (KAKU.Z < 0)
                        {
                            KAKU.Z += 360;
                        }
                        // The offset from the seed is wrapped into -180 to 180 before clamping.
                        // For laser 0 with seed 290, 289.5 - 290 gives -0.5 and the laser keeps
                        // turning.
                        float hab = KAKU.Z - shot_04_roll_lim[jj];
                        if (hab > 180)
                        {
                            hab -= 360;
                        }
                        if (hab < -180)
                        {
                            hab = 360 + hab;
                        }
                        // The sweep is capped at 110 degrees from the seed, or 115 on hard. Laser
                        // 0 therefore stops at 290 - 110 = 180.
                        if (all_e.get_hard() == 1)
                        {
                            if (hab > 115)
                            {
                                hab = 115;
                            }
                            if (hab < -115)
                            {
                                hab = -115;
                            }
                        }
                        else
                        {
                            if (hab > 110)
                            {
                                hab = 110;
                            }
                            if (hab < -110)
                            {
                                hab = -110;
                            }
                        }
                        // Rebuilding from the seed plus the clamped offset keeps each laser held
                        // at its cap once reached.
                        KAKU.Z = shot_04_roll_lim[jj] + hab;
                        
                        // The clamped angle is stored, so the next call steps on from it.
                        shot_04_roll[jj] = KAKU.Z;
                        if (all_e.get_hard() == 1)
                        {
                            // Hard mode passes 2 and 1.25 to shot04, and normal mode passes 1 and
                            // 0.3.
                            shot04.set_obj(shot_04_shot_pos[jj], KAKU, 2, 1.25f);
                        }
                        else
                        {
                            shot04.set_obj(shot_04_shot_pos[jj], KAKU, 1, 0.3f);

                        }
                    }

                    // Every even value, each emitter also spawns a glow and a drifting particle.
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2.set_obj_4(shot_04_shot_pos[jj], 1, 10, 4, -0.1f, Vector3.Zero, def_color * 1.5f);
                        all_e.pop.set_obj(shot_04_shot_pos[jj] + new Vector3(rnd.Next(-10, 11) * 0.25f, rnd.Next(-10, 11) * 0.25f, 0), new Vector3(rnd.Next(-10, 11) * 0.012f, rnd.Next(10, 35) * 0.01f, 0), 45 + rnd.Next(-20, 11), rnd.Next(5, 15) * 0.025f, 0.01f, new Vector4(0f, 1, 1, 0.8f));

                    }
                }
                // The shoulders get the same glow and particles.
                if (act % 2 == 0)
                {
                    for (int jj = 0; jj < 2; jj++)
                    {
                        all_e.bom_ef_2.set_obj_4(arm.get_shol_pos(jj), 1, 10, 7, -0.1f, Vector3.Zero, def_color * 1.5f);
                        all_e.pop.set_obj(arm.get_shol_pos(jj) + new Vector3(rnd.Next(-10, 11) * 0.25f, rnd.Next(-10, 11) * 0.25f, 0), new Vector3(rnd.Next(-10, 11) * 0.012f, rnd.Next(10, 35) * 0.01f, 0), 45 + rnd.Next(-20, 11), rnd.Next(5, 15) * 0.025f, 0.01f, new Vector4(0f, 1, 1, 0.8f));

                    }


                }
                if (act > max1 + 30 * 3 && act < max2 - 10)
                {
                    // The shoulder laser value grows 0.3 per value from 150 and is capped at 25,
                    // which is reached at about value 233.
                    float haba2=(act - (max1 + 30 * 3))*0.3f;
                    if(haba2>25)
                    {
                        haba2 =25f;
                    }
                    // Both shoulders fire straight at 180 degrees.
                    shot04.set_obj(arm.get_shol_pos(0), new Vector3(0, 0, 180), 1, haba2);
                    shot04.set_obj(arm.get_shol_pos(1), new Vector3(0, 0, 180), 1, haba2);
                }

                if (act > max1 + 40)
                {
                    // Side shots every 18 values, or every 12 on hard.
                    int uy = 18;
                    if (all_e.get_hard() == 1)
                    {
                        uy-=6;
                    }

                    if (act % uy == 0)
                    {
                        //小型弾発射
                        float roll;
                        roll = rnd.Next(0, 2);
                        float hab;
                        hab = rnd.Next(-9, 8) * 0.1f;

                        float MOVE;
                        // Same side choice as in action_2: roll 0 or 1 gives MOVE 1 or 3 and a
                        // heading of 90 or 270.
                        MOVE = 1 - roll * -2;
                        Vector3 POS = new Vector3(eye.get_sand_box((int)roll, 1), eye.get_sand_box(2, hab), 0);

                        shot01.set_obj_2(POS, new Vector3(0, 0, MOVE * 90), 1.2f, -0.05f, new Vector4(0.1f, 0.4f, 2.5f, 1));
                        for (float jj = 0; jj < 2; jj++)
                        {
                            strok.set_obj(POS, 1, 30, 4, new Vector2(1, 4), 0.42f, new Vector3(0, 0, MOVE * 90), new Vector3(0, 0.4f + 0.1f * jj, 0), new Vector4(0.15f, 1, 2.5f, 1), rnd.Next(0, 4));
                                
                        }

                    }
                }
            }

            // Rotation is written back before the end check.
            roll_convert_set(i,R);
            // After value 650 the camera offset and arms reset and the action ends.
            if (act > max2 + 30 )
            {
                add_eye_point = new Vector3(0, 0, 0);

                //アーム位置セット
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));

                //終了アクション
                //移動フラグは終了
                gameObjects[i].action_flg = false;


            }


        }

        /// <summary>
        /// Second-phase arm attack. The body slides sideways, the chosen arms raise their
        /// shoulders, then sweep while firing wide shot03 fans.
        /// </summary>
        void action_5(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // At value 2 the arm mode is picked once. A repeat of the last mode is rerolled once,
            // so a repeat is possible but less likely.
            if (act == 2)
            {
                //アーム位置セット
                arm.set_order(0, 0, 0, 0, 1.0f);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 20);

                // rnd.Next(-1, 2) gives -1, 0 or 1.
                act5_roll_mode = rnd.Next(-1, 2);
                if (act5_old == act5_roll_mode)
                {
                    act5_roll_mode = rnd.Next(-1, 2);
                }
                act5_old = act5_roll_mode;


                gameObjects[i].target_pos = new Vector3(0, 25, 0);
            }
            
            // act_bff[n] says whether arm n acts: -1 uses arm 0, 1 uses arm 1, and 0 uses both.
            bool[] act_bff = new bool[2];

            if (act5_roll_mode == -1 || act5_roll_mode == 0)
            {
                act_bff[0] = true;
            }
            else
            {
                act_bff[0] = false;
            }

            if (act5_roll_mode == 1 || act5_roll_mode == 0)
            {
                act_bff[1] = true;
            }
            else
            {
                act_bff[1] = false;
            }

            //前アクション
            if (act < 30)
            {
                // Below value 30 the body eases toward (0, 25, 0) and Z eases toward 180 at 6.5%
                // per call.
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
                R.Z -= 180;
                R.Z *= 0.935f;
                R.Z += 180;
                //アーム位置セット
                arm.set_order(1, 0, 1, 0, 0.9f);

                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));

                R += move_act_roll;
            }

            //中間アクション
            float max1 = 30;
            // Windows: 30 to 130 slide and raise, 130 to 170 sweep and fire, after 290 end.
            float max2 = max1+100;
            if (act > max1 && act < max2)
            {
                //敵を横にづらす
                gameObjects[i].Position.X += act5_roll_mode*0.25f;
                // The body slides 0.25 per call in the mode's direction. It tilts around Y for the
                // first 60 values of the window, then the tilt decays 20% per call.
                if (act < max1 + 60)
                {
                    R.Y -= act5_roll_mode * 0.5f;
                }
                else
                {
                    R.Y *= 0.8f;
                }
                for (int n1 = 0; n1 < 2; n1++)
                {
                    if (act_bff[n1])
                    {
                        // The shoulder offset rises 0.5 per call up to 5. UpdateGameObjects also
                        // decays it by 2% after this runs.
                        shol_d_pos[n1].Y += 0.5f;
                        if (shol_d_pos[n1].Y > 5)
                        {
                            shol_d_pos[n1].Y =5;
                        }
                        // The sign term 1 - 2n gives +60 degrees for arm 0 and -60 for arm 1.
                        arm.set_target_arm_roll_all(n1, new Vector3(0, 0, 60 * (1 - n1 * 2)));
                    }
                }
            }
            float max31 = max2;
            float max32 = max31 + 40;
            if (act > max31 && act < max32)
            {
                // Fans every third value, or every fourth when both arms act.
                int jyuk;
                jyuk = 3;
                if (act5_roll_mode == 0)
                {
                    jyuk = 4;
                }


                for (int n1 = 0; n1 < 2; n1++)
                {
                    if (act_bff[n1])
                    {
                        // Swings each acting arm to the opposite side, -120 for arm 0 and +120 for
                        // arm 1.
                        arm.set_target_arm_roll_all(n1, new Vector3(0, 0, -120 * (1 - n1 * 2)));

                        all_e.inte.set_text_flg(10, arm.get_arm_top(n1), 20, 25, false, new Vector4(1, 1, 1, 1));
                    
                        if (act % jyuk == 0)
                        {
                            int gf = 3;
                            if (all_e.get_hard() == 1)
                            {
                                gf++;
                            }

                            // 2gf + 1 bullets: 7 normally, 9 on hard.
                            for (int n2 = -gf; n2 < gf + 1; n2++)
                            {
                                // The offset works out to 90 - 150 * n2 degrees from the arm roll.
                                // n2 = 0 gives +90, n2 = 1 gives -60, and n2 = -1 gives +240.
                                shot03.set_obj(arm.get_arm_top(n1), new Vector3(0, 0, arm.get_arm_roll(n1, 0).Z + 90 * (1 - n2 * 2) + n2 * 30), 1.5f);
                            }
                        }
                    }
                }
                // The body moves 0.6 units per call along its facing during the sweep.
                Vector3 MAWASI = new Vector3(0, 0.6f, 0);
                MAWASI = Vector3.Transform(MAWASI, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += MAWASI;
                // After value 140 the body also turns by act5_roll_mode degrees per call.
                if (act > max31 + 10)
                {
                    R.Z += act5_roll_mode * 1f;
                }
            }


            roll_convert_set(i,R);
            // Ends after value 290.
            if (act >max32 + 120)
            {

                add_eye_point = new Vector3(0, 0, 0);

                //アーム位置セット
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));

                //終了アクション
                //移動フラグは終了
                gameObjects[i].action_flg = false;
            }


            // Runs every call of this action, including the last. It places each shoulder at the
            // body plus its offset, turned by that arm's roll plus 90 degrees for arm 0 or minus
            // 90 for arm 1. UpdateGameObjects skips its own shoulder update in mode 5 for this
            // reason.
            for (int n1 = 0; n1 < 2; n1++)
            {
                Vector3 rolv;
                rolv = shol_d_pos[n1];
                rolv = Vector3.Transform(rolv, Matrix.CreateRotationZ(MathHelper.ToRadians(arm.get_arm_roll(n1, 0).Z + 90 * (1 - n1 * 2))));
                arm.set_target_shol_state(n1, gameObjects[i].Position + rolv,
                    Vector3.Zero);

                arm.set_jiki_state(gameObjects[i].Position,
                       new Vector3(MathHelper.ToDegrees(gameObjects[i].RotateAxis.X), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
            }

        }

        /// <summary>
        /// Interlude entered when HP falls below half. Bullets are cleared, explosions play, and
        /// the body is re-armed for the second phase.
        /// </summary>
        void action_6(int i,float act)
        {
            Vector3 R = roll_convert_deg(i);
            // dead_timer rises every call, so damage is ignored and limit_timer is held for the
            // whole interlude.
            gameObjects[i].dead_timer += 1;
            // Pulls the body toward the origin by 0.5% per call.
            gameObjects[i].Position *= 0.995f;

            // At value 10 all five shot pools are cleared once.
            if (act == 10)
            {
                void_shots(i);
            }

            //前アクション
            if (act < 360)
            {
                // Every fifth value before 360 an explosion spawns at a random point up to 6 units
                // away.
                if (act % 5 == 0)
                {
                    Vector3 ANIN = Vector3.Zero;
                    ANIN.Y = (float)rnd.NextDouble() * 6;
                    // ToRadians(x) * 360 with x from -0.5 to 0.5 spans about -pi to +pi, a full
                    // turn.
                    ANIN = Vector3.Transform(ANIN, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360));



                    all_e.item.set_obj(gameObjects[i].Position + ANIN, 3, def_color * 1.5f, 2f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position+ANIN, 2, 3, new Vector4(1f, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);

                }
                // The body tumbles slowly until value 360, then eases back to (0, 0, 180).
                R.X += 0.2f;
                R.Y -= 0.15f;

            }
            else
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);
            }


            //終了処理
            if (act == 420)
            {
                all_e.se.play_se_voice(6);
                // At value 420 a reddish tint target is set. add_color eases toward it in
                // UpdateGameObjects, and the arm gets it directly.
                target_add_color = new Vector4(0.25f, -0.2f, -0.3f, 0) * 0.7f;
                arm.set_add_color(target_add_color);
            }
            // After value 480 the body resets and goes straight into mode 1. Setting action_flg
            // directly skips mode selection, and dead_flg 2 arms the death check in
            // UpdateGameObjects.
            if (act > 480)
            {
                R = new Vector3(0, 0, 180);
                move_act_roll = Vector3.Zero;
                gameObjects[i].dead_flg = 2;
                gameObjects[i].dead_timer = 0;
                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 1;
                gameObjects[i].action_timer = 0;


            }

            roll_convert_set(i,R);
        }

        /// <summary>
        /// Death sequence entered when HP drops below zero in phase two.
        /// </summary>
        void action_7(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            // dead_timer is never cleared here, so damage stays ignored and limit_timer stays
            // held.
            gameObjects[i].dead_timer += 1;
            gameObjects[i].Position *= 0.99f;

            if (act == 10)
            {
                void_shots(i);
            }
            //前アクション
            if (act < 460)
            {
                // Small explosions come every 8 values before 460, and larger ones with heavier
                // item drops every 30 values.
                if (act % 8 == 0)
                {
                    Vector3 ANIN = Vector3.Zero;
                    ANIN.Y = (float)rnd.NextDouble() * 8;
                    ANIN = Vector3.Transform(ANIN, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360));


                    all_e.item.set_obj(gameObjects[i].Position + ANIN, 2, def_color * 1.5f, 2f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + ANIN, 2, 3, new Vector4(1f, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);

                }
                if (act % 30 == 0)
                {
                    Vector3 ANIN = Vector3.Zero;
                    ANIN.Y = (float)rnd.NextDouble() * 10;
                    ANIN = Vector3.Transform(ANIN, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360));
                    all_e.item.set_obj(gameObjects[i].Position + ANIN, 10, def_color * 1.5f, 2f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + ANIN, 5, 3, new Vector4(1f, 0.4f, 0.1f, 1));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position+ANIN, 30, 2, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                R.X -= 0.15f;
                R.Y += 0.1f;
            }
            // After value 460, dead_flg becomes 4 and the arm parts are released on each call. The
            // action never clears action_flg.
            if (act > 460)
            {
                all_e.inte.set_text_flg(120, gameObjects[i].Position, 1, 40, true, new Vector4(0.1f, 0.9f, 0.9f, 1));

                gameObjects[i].dead_flg = 3+1;
                arm.void_part();
            }

            roll_convert_set(i,R);
        }

        /// <summary>
        /// Hard-mode variant of action_1, chosen with 3 in 4 odds after non-volley modes. The body
        /// sits high at Y 40 and fires shot05 sprays.
        /// </summary>
        void action_10(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 5)
            {
                //アーム位置セット
                arm.set_order(0, 0, 0, 0, 1);
                int n;
                // Only updates move_target_id, which action_1 checks on its next run. The slot
                // itself is not used here.
                n = rnd.Next(0, 3);
                if (move_target_id != n)
                {
                    move_target_id = n;
                }
                else
                {
                    n++;
                    move_target_id = n;
                }
                // Eases 2% per call toward (0, 40, 0) with a camera offset of 50.
                gameObjects[i].target_pos = new Vector3(0, 40, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 50);
            }
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.98f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int n1 = 0; n1 < 2; n1++)
            {
                Vector3 sp = arm.get_shol_pos(n1);
                arm_shot_pos[n1] = sp + (arm.get_arm_top(n1) - sp) * 0.25f + (arm.get_sord_top(n1) - sp) * 0.15f;
            }

            //前アクション
            if (act < 60 * 3)
            {
                arm.set_order(1, 90, 1, 0, 0.9f);

                //各アームアクション
                arm.set_target_arm_roll_all(0, new Vector3(0, 0, -60));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 60));

                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }

            // move_act_roll was zeroed at value 5, so the block runs for the rest of the action.
            if (move_act_roll.Z == 0)
            {
                //中間アクション
                if (act > 90 && act < (60 * 5))
                {
                    // The base roll and the speed boost are redrawn every call, but only calls on
                    // multiples of 30 use them.
                    float roll_base = rnd.Next(-180, 181);
                    float speed_add = rnd.Next(0, 21);
                    for (int n1 = 0; n1 < 2; n1++)
                    {
                        // From value 90 to 300, every 30 values each arm fires three shot05
                        // bullets, 60 degrees apart, spreading outward from the arm roll.
                        if (act % 30 == 0)
                        {
                            for (int n2 = 0; n2 < 3; n2++)
                            {
                                Vector3 R2 = R;
                                if (n1 == 0)
                                {
                                    R2 += new Vector3(0, 0, arm.get_arm_roll(n1, 0).Z - 90 - n2 * 60);
                                }
                                if (n1 == 1)
                                {
                                    R2 += new Vector3(0, 0, arm.get_arm_roll(n1, 0).Z + 90 + n2 * 60);
                                }

                                // The sign term 1 - 2 * n1 mirrors the spread and spin between the
                                // two arms.
                                shot05.set_obj(arm_shot_pos[n1], new Vector3(0, 20 + speed_add, 0), n2 * 10 * (1 - n1 * 2f) + roll_base, R2 + new Vector3(0, 0, rnd.Next(-1, 1 + 1) * 60f), 1, (1 - n1 * 2f) * 1.5f);
                            }
                        }
                    }
                }

                //終了アクション
                if (act > (60 * 5))
                {
                    //アーム位置リセット
                    arm.set_order(1, 0, 0, 0, 0.95f);

                    gameObjects[i].target_pos = new Vector3(0, 5, 0);
                }
            }

            roll_convert_set(i, R);

            // After value 400 the action ends, leaving a camera offset of 30.
            if (act > 400)
            {
                add_eye_point = new Vector3(0, 0, 30);

                arm.set_target_arm_roll_all(0, new Vector3(0, 0, 0));
                arm.set_target_arm_roll_all(1, new Vector3(0, 0, 0));
                //移動フラグは終了
                gameObjects[i].action_flg = false;
            }
        }



        /// <summary>
        /// Clears every bullet in all five pools. The interlude and death actions call it at value
        /// 10.
        /// </summary>
        private void void_shots(int i)
        {
            shot01.void_shot();
            shot02.void_shot();
            shot03.void_shot();
            shot04.void_shot();
            shot05.void_shot();
        }


        /// <summary>
        /// Called once per update. It advances the shared timers, then updates each object in turn.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            // Wrap keeps the shader phase within one turn.
            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }
            // The same shift-scale-shift easing as the body moves, applied to the color tint.
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;
            // The index only advances on the live branch.
            for (int i = 0; i < gameObjectCount; )
            {
                //OBJ1の更新１体
                if (gameObjects[i].Update(lost_range, eye))
                {
                    // Reports HP and the maximum to the shared HUD state on each update.
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);
                    // Crossing half HP in phase one clamps HP to exactly 25000 and forces the
                    // interlude. A hit from 25010 to 24900 leaves 25000.
                    if (gameObjects[i].dead_flg == 0 && gameObjects[i].HP < HP_def * 0.5f)
                    {
                        gameObjects[i].HP = HP_def * 0.5f;
                        gameObjects[i].dead_flg = 0 + 1;

                        gameObjects[i].action_mode = 6;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;



                    }
                    // Only phase two, dead_flg 2, can trigger death. HP below zero moves to
                    // dead_flg 3 and action_7.
                    if (gameObjects[i].dead_flg == 2 && gameObjects[i].HP < 0)
                    {


                        gameObjects[i].dead_flg = 2 + 1;

                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }
                    //移動切り替え
                    if (!gameObjects[i].action_flg)
                    {
                        // After a volley mode, 1 or 10, the next mode is one of 2, 3 or 4. After
                        // any other mode the next is mode 1, or mode 10 with 3 in 4 odds on hard.
                        if (gameObjects[i].action_mode == 1 || gameObjects[i].action_mode == s4_max)
                        {
                            int n;
                            n = rnd.Next(0, 3);

                            switch (n)
                            {
                                case 0:
                                    gameObjects[i].action_mode = 2;

                                    break;
                                case 1:
                                    gameObjects[i].action_mode = 3;

                                    break;
                                case 2:
                                    gameObjects[i].action_mode = 4;

                                    break;
                            }

                            // If the random pick repeats the value stored in act_mode_flg, mode 1
                            // is used instead.
                            if(act_mode_flg==gameObjects[i].action_mode)
                            {
                                gameObjects[i].action_mode = 1;
                            }
                      
                        }
                        else
                        {
                            gameObjects[i].action_mode = 1;
                            if(all_e.get_hard()==1)
                            {
                                if(rnd.Next(0,4)!=0)
                                {
                                gameObjects[i].action_mode = s4_max;
                                }
                            }
                        }
                        // The new action starts from timer 0.
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                        // Stored before the mode 5 override below, so act_mode_flg holds the mode
                        // that was originally picked.
                        act_mode_flg = gameObjects[i].action_mode;

                        // The counter rises only in the later phases, so mode 5 never appears in
                        // phase one.
                        if(gameObjects[i].dead_flg>0)
                        {
                            act_5_counter++;
                        }
                        // rnd.Next(0, n) is nonzero with odds (n - 1)/n. A counter of 1 never
                        // switches, 2 switches half the time, and 3 switches two times in three.
                        // The counter resets to 1 after a switch.
                        if(rnd.Next(0,act_5_counter)!=0)
                        {
                            gameObjects[i].action_mode=5;
                            act_5_counter = 1;
                        }
                    }
                    //行動は以下のとおり
                    float act = gameObjects[i].action_timer;
                    // Each mode number has exactly one action. Modes 8 and 9 have none.
                    if (gameObjects[i].action_mode == 0)
                    {
                        action_0(i, act);
                    }
                    if (gameObjects[i].action_mode == 1)
                    {
                        action_1(i, act);
                    }
                    if (gameObjects[i].action_mode == 2)
                    {
                        action_2(i, act);
                    }
                    if (gameObjects[i].action_mode == 3)
                    {
                        action_3(i, act);
                    }
                    if (gameObjects[i].action_mode == 4)
                    {
                        action_4(i, act);
                    }
                    if (gameObjects[i].action_mode == 5)
                    {
                        action_5(i, act);
                    }
                    if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, act);
                    }
                    if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, act);
                    }
                    if (gameObjects[i].action_mode == s4_max)
                    {
                        action_10(i, act);
                    }


                    // Outside mode 5 the shoulders follow the body. In mode 5 action_5 has already
                    // placed them, and the offsets only decay here. Other modes leave shol_d_pos
                    // untouched, so the next mode 5 starts from the value left behind.
                    if (gameObjects[i].action_mode != 5)
                    {
                        for (int n1 = 0; n1 < 2; n1++)
                        {
                            arm.set_target_shol_state(n1, gameObjects[i].Position,
                                Vector3.Zero);

                            arm.set_jiki_state(gameObjects[i].Position,
                                   new Vector3(MathHelper.ToDegrees(gameObjects[i].RotateAxis.X), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
                        }
                    }
                    else
                    {
                        for (int n1 = 0; n1 < 2; n1++)
                        {
                            shol_d_pos[n1] *= 0.98f;
                        }

                    }

                    // The timer pauses while dead_timer is nonzero, which covers spawn, the
                    // interlude and death.
                    if(gameObjects[i].dead_timer==0)
                    {
                        limit_timer--;
                    }
                    // Every pool receives the same countdown value on each update.
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);
                    shot03.set_limit_timer(limit_timer);
                    shot04.set_limit_timer(limit_timer);
                    shot05.set_limit_timer(limit_timer);
                    i++;
                }
                else
                {
                    // Update returned false: the boss explodes, drops items, awards 50000 score
                    // and the object is voided.
                    set_bom(i);
                    all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180);
                    all_e.add_score(50000);
                    all_e.se.play_se_bom(1);
                    void_obj(i);

                }
            }
            // Shrinks the active count if the target count has been lowered.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// With stm == 1, shot_motion climbs 4 per call to 100. Otherwise it falls 2 per call to 0.
        /// A start value that is not a multiple of 4 can pass 100 by up to 4 until the next call
        /// clamps it.
        /// </summary>
        void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100.0f)
                {
                    gameObjects[i].shot_motion += 4.0f;
                }
                else
                {
                    gameObjects[i].shot_motion = 100.0f;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0.0f)
                {
                    gameObjects[i].shot_motion -= 2.0f;
                }
                else
                {
                    gameObjects[i].shot_motion = 0.0f;
                }
            }
        }
        /// <summary>
        /// The same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100.0f)
                {
                    gameObjects[i].back_motion += 4.0f;
                }
                else
                {
                    gameObjects[i].back_motion = 100.0f;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0.0f)
                {
                    gameObjects[i].back_motion -= 2.0f;
                }
                else
                {
                    gameObjects[i].back_motion = 0.0f;
                }
            }
        }

        /// <summary>
        /// Adds a large orange blast on top of the base death effect.
        /// </summary>
        public override void set_bom(int i)
        {
            //死亡エフェクト
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1f, 0.4f, 0, 1));
        }

        /// <summary>
        /// Spawns the body only when there is room. Otherwise the call does nothing.
        /// </summary>
        public override void set_obj(Vector3 P, int act)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 default_scale = new Vector3(0.00f, 0.23f, 0.00f);
                Vector4 Roll = new Vector4(0, 0, 180, 0);
                Vector3 plus_xyz;
                // Random Z component between -2.5 and 2.5 passed to the object setup.
                plus_xyz = new Vector3(0, 0, ((float)rnd.NextDouble()-0.5f)*5);


                // ID_count cycles 0 to 29.
                gameObjects[gameObjectCount++].set_obj(P, 6, default_scale, Roll, plus_xyz, new Vector4(1, 1, 1, 1),ID_count);
                ID_count++;
                if(ID_count>=30)
                {
                    ID_count = 0;
                }


                // The spawn mode comes from the caller, so passing 0 starts with the entry action.
                gameObjects[gameObjectCount - 1].action_mode = act;
                float HP;
                HP = HP_def;
                gameObjects[gameObjectCount - 1].set_HP(HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(6.5f, 0.0f, 0.0f, 10520.7f));
                // Starting dead_timer at 1 makes the body immune from spawn until action_0 clears
                // it at value 300.
                gameObjects[gameObjectCount - 1].dead_timer = 1;

                // The arm is spawned at the body's position.
                arm.set_obj(gameObjects[gameObjectCount - 1].Position, 0);


            }

        }

        /// <summary>
        /// Sums the damage every shot pool deals at P. shot02 and shot04 use the sword-style hit
        /// check.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {

            float ANS = 0;

            ANS += shot01.hit_check_damage(P, H,D);
            ANS += shot02.hit_check_damage_sord(P, H, D);
            ANS += shot03.hit_check_damage(P, H,D);
            ANS += shot04.hit_check_damage_sord(P, H , D);
            ANS += shot05.hit_check_damage(P, H,D);
            return ANS;
        }
        /// <summary>
        /// The return value depends only on difficulty. The index is not read.
        /// </summary>
        public override Vector4 get_resist(int i)
        {
            if (all_e.get_hard() == 1)
            {
                return new Vector4(0.85f, 0.90f, 0.50f, 1);
            }
            else
            {
                return new Vector4(0.75f, 0.90f, 0.70f, 1);
            }
        }

        /// <summary>
        /// Damage is ignored while dead_timer is nonzero. Phase one takes 25% of d and later phases
        /// 30%, so d = 100 costs 25 or 30 HP.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            //無敵タイムはだめ
            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.25f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.3f);
                }
            }

        }
        /// <summary>
        /// Bomb damage uses the same gate with 35% and 40%: d = 100 costs 35 or 40 HP.
        /// </summary>
        public override void hit_bom_damage(int i, float d)
        {
            //無敵タイムはだめ
            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.35f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.40f);
                }
            }

        }

        public override int get_shot_type()
        {
            return 3;
        }
        /// <summary>
        /// Shot slot 0 maps to shot01, 1 to shot03 and 2 to shot05. shot02 and shot04 are not
        /// reachable through these queries. Any other slot returns zero.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot01.get_max();
            }
            if (sn == 1)
            {
                return shot03.get_max();
            }
            if (sn == 2)
            {
                return shot05.get_max();
            }

            return 0;
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_pos(i);
            }
            if (sn == 1)
            {
                return shot03.get_pos(i);
            }
            if (sn == 2)
            {
                return shot05.get_pos(i);
            }
            return Vector3.Zero;
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_hit_size(i);
            }
            if (sn == 1)
            {
                return shot03.get_hit_size(i);
            }
            if (sn == 2)
            {
                return shot05.get_hit_size(i);
            }

            return Vector4.Zero;
        }
        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_damage(i);
            }
            if (sn == 1)
            {
                return shot03.get_damage(i);
            }
            if (sn == 2)
            {
                return shot05.get_damage(i);
            }
            return 0;
        }
        /// <summary>
        /// Uses the same slot mapping as get_shot_max. Other slots are ignored.
        /// </summary>
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)
            {
                shot01.set_damage(i, D);
            }
            if (sn == 1)
            {
                shot03.set_damage(i, D);
            }
            if (sn == 2)
            {
                shot05.set_damage(i, D);
            }
        }

        /// <summary>
        /// Draws every model part with instancing, sending position, scale, rotation and color per
        /// instance in batches no larger than the part allows.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int model_l = 0; model_l < M_MAX; model_l++)
            {
                int MAX = 0;
                int hue2 = 0;
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[model_l].ModelParts)
                {
                    // The parameter arrays are grown to the largest part size seen and never
                    // shrunk.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;
                    float haba = 1;
                    // hue2 is 0 only for the second part of a model and 1 for every other part.
                    if (MAX == 1)
                    {
                        hue2 = 0;
                    }
                    else
                    {
                        hue2 = 1;
                    }


                    // wave_timer is kept in degrees and converted for the shader.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);

                    //一連の描画
                    part.Begin_tec(eye.get_view(),
                                            eye.get_projection(),
                                            eye.get_eye_pos(), hue2);
                    {

                        // instancesHead advances inside the inner loop, so each pass covers the
                        // next batch. For example, 3 objects with MaxInstances 2 give batches of 2
                        // and 1.
                        for (int instancesHead = 0; instancesHead < gameObjectCount; )
                        {
                            int instanceCount = Math.Min(gameObjectCount - instancesHead, part.MaxInstances);

                            //Effectのパラメータにインスタンス情報をセットする ※対象XYは適当です。
                            for (int jj = 0; jj < instanceCount; jj++)
                            {
                                instanceParam0[jj].X = gameObjects[instancesHead].Position.X;
                                instanceParam0[jj].Y = gameObjects[instancesHead].Position.Y;
                                instanceParam0[jj].Z = gameObjects[instancesHead].Position.Z;
                                instanceParam0[jj].W = gameObjects[instancesHead].Scale * haba;

                                instanceParam1[jj].X = gameObjects[instancesHead].RotateAxis.X;
                                instanceParam1[jj].Y = gameObjects[instancesHead].RotateAxis.Y;
                                instanceParam1[jj].Z = gameObjects[instancesHead].RotateAxis.Z;
                                instanceParam1[jj].W = gameObjects[instancesHead].Rotation;

                                instanceParam2[jj].X = gameObjects[instancesHead].color.X;
                                instanceParam2[jj].Y = gameObjects[instancesHead].color.Y;
                                instanceParam2[jj].Z = gameObjects[instancesHead].color.Z;
                                instancesHead++;
                            }

                            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                            effect.CommitChanges();

                            // Draws the batch after its parameters are committed.
                            part.Draw(instanceCount);
                        }
                    }
                    part.End_tec(hue2);

                    MAX++;
                }

            }
        }

    }
}
