/*
 * Runs one stage boss as a per-frame state machine. The constructor builds and registers shot
 * groups, summoned enemies, a lightning effect pool, three arms and three wings, and set_obj
 * spawns the body and attaches them. UpdateGameObjects advances the shader timers, steers the
 * lock-on marker, forces modes 98 and 99 at HP thresholds, and picks a new attack through
 * chose_act whenever the running one clears action_flg. It then dispatches to an action method and
 * places the arms, wings and two lagging tail segments from the body rotation. The actions share
 * state only through fields such as body_alfa, lock_on_flg, head_pos and the act_12/act_13
 * counters, and they work in degrees.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;
using Microsoft.Xna.Framework.Storage;
namespace jalvaNex
{
    /// <summary>
    /// Boss controller built on BOSS_01_INC, which supplies gameObjects, rnd, all_e, target_pos and
    /// the instanced drawing arrays used here. Head, opacity, lock-on and tail state are single
    /// fields rather than per-object values, so every body object shares them.
    /// </summary>
    class boss_06 : BOSS_01_INC
    {
        /// <summary>
        /// Model count handed to the base constructor; the constructor fills mod_name[0] for it.
        /// </summary>
        private const int MOD_MAX = 1;

        private const int s1_max = 2;

        /// <summary>
        /// Arm count. It sizes arm, arm_shot_pos, arm_shot_roll, arm_shot_timer and shol_d_pos, but
        /// many lines address arm[0], arm[1] and arm[2] directly, so the value and those lines must
        /// change together.
        /// </summary>
        private const int ARM_MAX = 3;
        /// <summary>
        /// Wing count; wing_d_pos, the set_shol_pos_add calls and the wing set_obj calls are
        /// written out for exactly three wings.
        /// </summary>
        private const int WIN_MAX = 3;

        /// <summary>
        /// Length of act_counter and the id spacing between arms and between wings. It is also read
        /// as a plain number elsewhere: as the hard-mode laser wind-up in action_4 and action_24,
        /// and as the offset before the fade in action_7 and action_8. Changing it therefore shifts
        /// those timings too.
        /// </summary>
        private const int ACT_MAX = 10;

        //弾幕
        boss_06_shot_01 shot01;
        boss_06_shot_02 shot02;
        /// <summary>
        /// Typed boss_03_shot_03, unlike its siblings. It is still registered, disposed, cleared by
        /// void_shots, hit-tested in hit_check and exposed as shot group 1 through the get_shot_*
        /// overrides.
        /// </summary>
        boss_03_shot_03 shot03;
        boss_06_shot_04 shot04;
        boss_06_shot_05 shot05;
        boss_06_shot_06 shot06;
        boss_06_shot_07 shot07;
        /// <summary>
        /// Summoned enemies spawned in waves by action_8; that action waits until enemy01.get_max()
        /// reports zero before the body reappears.
        /// </summary>
        boss_06_enemy_01 enemy01;

        //隕石軌道色
        Vector4 def_color = new Vector4(1.5f, 0.4f, 0.1f, 1.0f);

        /// <summary>
        /// Mode of the attack now running. It is passed to chose_act as the previous action so that
        /// an immediate repeat becomes less likely, and action_98 writes it when it forces mode 4.
        /// </summary>
        int act_mode_flg = 0;
        /// <summary>
        /// Index of the last movement target. When the random pick equals it, action_2/3/5/25 add
        /// one, so the new id always differs from the old one but can run past the switch cases
        /// into default. For example, in action_2 a previous 2 and a roll of 2 give 3, which lands
        /// on the default position (0, 20, 0).
        /// </summary>
        int move_target_id = 0;
        /// <summary>
        /// Texture scroll angle in degrees: +0.5 per update, wrapped below 360, and converted to
        /// radians for the shader "timer" parameter.
        /// </summary>
        float tex_timer = 0.0f;
        /// <summary>
        /// Body opacity from 0 to 1, which is also gameplay state. Below 0.25, hit_damage and
        /// hit_bom_damage ignore hits; below 0.5, lock_jammer returns true. The value is also
        /// forwarded to every arm, every wing and the shader "alfa".
        /// </summary>
        float body_alfa = 0.0f;

        /// <summary>
        /// Wave phase in degrees: +4 per update, wrapped, and sent to the shader as "timer_2".
        /// </summary>
        float wave_timer = 0.0f;
        /// <summary>
        /// Wave amplitude and frequency shared by the body shader and every arm and wing. Actions
        /// pump them up for a short burst and then let them decay geometrically; for example, 0.97
        /// per frame halves them in about 23 frames.
        /// </summary>
        float wave_pow = 0.0f;
        float wave_hz = 0.0f;

        //移動ロール値
        Vector3 move_act_roll = Vector3.Zero;
        /// <summary>
        /// Full HP. When HP first drops below half of it (25000), UpdateGameObjects clamps HP at
        /// 25000 and starts the mode-98 transition. The same value is reported as the HP bar
        /// maximum.
        /// </summary>
        float HP_def = 50000;

        //アーム
        boss_06_arm[] arm = new boss_06_arm[ARM_MAX];
        /// <summary>
        /// Current muzzle position for each arm (first index) and shoulder (second index, 0 or 1).
        /// Actions refresh it from arm[k].get_shol_pos and most flatten Z to 0 before using it as a
        /// spawn point.
        /// </summary>
        Vector3[,] arm_shot_pos = new Vector3[ARM_MAX, 2];

        /// <summary>
        /// Aim angle per muzzle in degrees, steered toward target_pos by all_e.homing. Only Z is
        /// used when firing; X and Y are zeroed first.
        /// </summary>
        Vector3[,] arm_shot_roll = new Vector3[ARM_MAX, 2];
        /// <summary>
        /// Phase offsets in degrees for the sine weave of shot02 streams, drawn as 45 times a value
        /// in -8..8, which gives multiples of 45 from -360 to 360.
        /// </summary>
        float[,] arm_shot_timer = new float[ARM_MAX, 2];

        /// <summary>
        /// Body-local shoulder offset of each arm. Every update rotates these by the body X
        /// rotation, then by its Z rotation, and adds the body position; the head-mode actions swap
        /// in a second layout.
        /// </summary>
        Vector3[] shol_d_pos = new Vector3[ARM_MAX];

        //サブアーム
        boss_06_arm_2[] wing = new boss_06_arm_2[WIN_MAX];
        /// <summary>
        /// Body-local wing mount offsets, rotated the same way as shol_d_pos on every update.
        /// </summary>
        Vector3[] wing_d_pos = new Vector3[WIN_MAX];

        //視線移動用くわえ
        Vector3 add_eye_point = Vector3.Zero;

        /// <summary>
        /// Additive body color, eased 3% per update toward target_add_color and sent to the shader
        /// as "add_color".
        /// </summary>
        Vector4 add_color = Vector4.Zero;
        Vector4 target_add_color = Vector4.Zero;

        /// <summary>
        /// Head rotation in degrees relative to the body. head_pos, the laser light and the laser
        /// direction all use head_roll plus the body rotation, and its resting Z is 180.
        /// </summary>
        Vector3 head_roll = new Vector3(0, 0, 180);
        /// <summary>
        /// World-space aim of the head laser, steered toward marker_pos while lock_on_flg is 1 or
        /// 2.
        /// </summary>
        Vector3 head_roll_target = new Vector3(0, 0, 180);

        /// <summary>
        /// Lock-on phase: 0 idle, 1 marker tracking the player, 2 laser firing, -1 during
        /// action_25. UpdateGameObjects draws marker rings only when it is positive and fades
        /// laser_light_color only when it is exactly 0, so -1 leaves the light to action_25.
        /// </summary>
        int lock_on_flg = 0;
        /// <summary>
        /// Marker charge from 0 to 100: +10 per update in phase 1, -10 in phase 2, -5 otherwise. It
        /// is divided by 100 to size and spin the marker rings.
        /// </summary>
        float lock_timer = 0;
        /// <summary>
        /// Frames spent in lock phase 2. It drives the laser wind-up and beam width, and it is
        /// zeroed on every frame of the laser window that is not in phase 2.
        /// </summary>
        float locked_time = 0;

        /// <summary>
        /// Effect pool used both for visuals and as timers: action_24 and action_25 poll it with
        /// get_laser_flg to fire lasers from lightning objects still alive in it.
        /// </summary>
        private stage6_boss_effect_2 ef2 = null;

        /// <summary>
        /// World position of the head. It is recomputed only in the head-mode branch of action_4,
        /// action_24 and action_6; before that branch runs, it keeps its last value.
        /// </summary>
        Vector3 head_pos = new Vector3(0, 0, 0);

        //本体全体の大きさ
        Vector3 body_pos = new Vector3(0, 0, 0);

        //破壊後
        Vector3 teil_pos_def = new Vector3(0, -25.0f, 0);
        /// <summary>
        /// First tail segment: the body position plus teil_pos_def rotated by the body X and Z
        /// rotation. It is drawn for model part 3.
        /// </summary>
        Vector3 teil_pos = new Vector3(0, -25.0f, 0);

        Vector3 teil_pos_def_2 = new Vector3(0, -25.0f, 0);
        /// <summary>
        /// Second tail segment: teil_pos plus teil_pos_def_2 rotated by the lagged teil_roll. It is
        /// drawn for model part 4.
        /// </summary>
        Vector3 teil_pos_2 = new Vector3(0, -25.0f, 0);

        /// <summary>
        /// Lagged tail rotations in degrees. teil_roll follows the body by 5% per update and
        /// teil_roll_2 follows teil_roll, which makes the second segment trail the first.
        /// </summary>
        Vector3 teil_roll = new Vector3(0, 180, 0);
        Vector3 teil_roll_2 = new Vector3(0, 180, 0);

        /// <summary>
        /// Smoothed player motion. Each update multiplies it by 0.9 and adds the player's movement
        /// since the last update, so a steady motion v per frame converges to 10v. Phase 1 leads
        /// the marker by 3.5 times this value, about 35 frames of motion ahead.
        /// </summary>
        Vector3 jiki_move_vect = Vector3.Zero;
        /// <summary>
        /// Player position from the previous update, needed to form the per-frame movement.
        /// </summary>
        Vector3 old_jiki_pos = Vector3.Zero;

        /// <summary>
        /// Lock-on marker; the head laser aims at it through head_roll_target.
        /// </summary>
        Vector3 marker_pos = Vector3.Zero;

        /// <summary>
        /// Light color and position passed to the shader and to every arm and wing. The lock-on
        /// code eases the color toward fixed tints, and action_25 sets it directly while its lasers
        /// fire.
        /// </summary>
        Vector4 laser_light_color = new Vector4(0, 0, 0, 0);
        Vector3 laser_light_pos = new Vector3(0, 0, 0);
        /// <summary>
        /// Grows by 5 with each head-laser shot and is clamped to 20..30 before it reaches shot04.
        /// The first shot therefore already uses 20, and the cap is reached on the sixth shot.
        /// </summary>
        float shot04_laser_wave_pow = 0;

        /// <summary>
        /// Round number and frame timer for the alternating bursts of action_6.
        /// </summary>
        float act_12_counter = 0;
        float act_12_timer = 0;

        /// <summary>
        /// Shared by action_7 and action_8, which both reset them at their start. The counter
        /// counts volleys or spawn waves and stays 0 until the body has faded out; the timer counts
        /// frames after the fade; flg is 1 while hidden and 2 once fully visible again;
        /// ring_counter makes each ring spawn happen once and in order.
        /// </summary>
        float act_13_counter = 0;
        float act_13_timer = 0;
        float act_13_flg = 0;
        int act_13_ring_counter =0;

        /// <summary>
        /// Usage count per action mode for chose_act, where -1 excludes a mode. The constructor
        /// enables modes 2 to 8 at zero, so modes 0, 1 and 9 are never picked at random.
        /// </summary>
        int[] act_counter = new int[ACT_MAX];

        /// <summary>
        /// Every child component is built with the same random seed as the boss.
        /// </summary>
        public boss_06(int id, Game game, EYE_STATE E, All_effect AL , int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            // ID_count cycles through 0..29 in set_obj.
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST6/BOSS/boss_6_body";

            //ショット
            shot01 = new boss_06_shot_01(game, E, AL, Random_Seed);
            // Adding a child to Components lets the framework update and draw it on its own; this
            // class only feeds it commands.
            this.this_game.Components.Add(shot01);

            shot02 = new boss_06_shot_02(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot02);

            shot03 = new boss_03_shot_03(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot03);

            shot04 = new boss_06_shot_04(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot04);

            shot05 = new boss_06_shot_05(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot05);

            shot06 = new boss_06_shot_06(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot06);

            shot07 = new boss_06_shot_07(game, E, AL, Random_Seed);
            this.this_game.Components.Add(shot07);

            enemy01 = new boss_06_enemy_01(game, E, AL, Random_Seed);
            this.this_game.Components.Add(enemy01);

            //effect
            ef2 = new stage6_boss_effect_2(game, E, AL.slow, Random_Seed);
            this.this_game.Components.Add(ef2);

            //アーム生成
            for (int i = 0; i < ARM_MAX; i++)
            {
                // Arm ids are 100, 110 and 120, and wing ids are 200, 210 and 220, spaced by
                // ACT_MAX.
                arm[i] = new boss_06_arm(100 + (ACT_MAX * i), game, E, AL, Random_Seed);
                this.this_game.Components.Add(arm[i]);

                for (int j = 0; j < 2; j++)
                {
                    // Aim angles and weave phases start at zero.
                    arm_shot_roll[i, j] = Vector3.Zero;

                    arm_shot_timer[i, j] = 0;
                }
            }
            //サブアーム生成
            for (int i = 0; i < WIN_MAX; i++)
            {
                wing[i] = new boss_06_arm_2(200 + (ACT_MAX * i), game, E, AL, Random_Seed);
                this.this_game.Components.Add(wing[i]);
            }

            //ショット軌道
            shol_d_pos[0] = new Vector3(0, 0, 0);
            // Arm 0's shoulder sits at the body center, while arms 1 and 2 sit 15 and 25 units
            // down local Y. The actions reapply these values whenever they leave head mode.
            shol_d_pos[1] = new Vector3(0, -15.0f, 0);
            shol_d_pos[2] = new Vector3(0, -25.0f, 0);

            // Wing mounts step down local -Y and back along -Z, by 20 units each.
            wing_d_pos[0] = new Vector3(0, 0, -20);
            wing_d_pos[1] = new Vector3(0, -20, -30);
            wing_d_pos[2] = new Vector3(0, -40, -40);

            // Extra shoulder offset per wing: 15, 10 and 5 units along -X.
            wing[0].set_shol_pos_add(new Vector3(-15, 0, 0));
            wing[1].set_shol_pos_add(new Vector3(-10, 0, 0));
            wing[2].set_shol_pos_add(new Vector3(-5, 0, 0));

            damage = 100;
            atk_damage = 40;

            // Among the game's drawable components, higher DrawOrder values are drawn later.
            this.DrawOrder = 21;

            // 60 × 10 × 60 = 36000 update ticks. It is decremented only while the body's
            // dead_timer is 0, and it is pushed to every shot group each update.
            limit_timer = 60 * 10 * 60;

            // Every mode starts excluded; the next lines enable modes 2 to 8.
            for (int i = 0; i < ACT_MAX; i++)
            {
                act_counter[i] = -1;
            }

            act_counter[2] = 0;
            act_counter[3] = 0;
            act_counter[4] = 0;
            act_counter[5] = 0;
            act_counter[6] = 0;
            act_counter[7] = 0;
            act_counter[8] = 0;
        }

        /// <summary>
        /// Each child was registered with the game separately, so each is disposed here before the
        /// base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();
            shot04.Dispose();
            shot05.Dispose();
            shot06.Dispose();
            shot07.Dispose();
            enemy01.Dispose();

            ef2.Dispose();

            for (int i = 0; i < ARM_MAX; i++)
            {
                arm[i].Dispose();
            }
            for (int i = 0; i < WIN_MAX; i++)
            {
                wing[i].Dispose();
            }

            base.Dispose(disposing);
        }

        //回転を度からラジアンへ
        private void roll_convert_set(int i, Vector3 R)
        {
            // Actions edit rotation in degrees, and this writes it back in radians. Every action
            // reads with roll_convert_deg at its start and calls this at its end, so changes to R
            // in between only take effect through this call.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        //ラジアンを度へ
        private Vector3 roll_convert_deg(int i)
        {
            // Reads the stored radians back as degrees, the form every action edits.
            Vector3 R = Vector3.Zero;

            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }

        //ライト
        private void light(int i, float act, Vector3 P)
        {
            // Emits only on even act values, so callers can invoke it every frame and get a glow
            // every other frame.
            if (act % 2 == 0)
            {
                all_e.bom_ef_2_enemy.set_obj_4(P, 1, 12, 5, -0.2f, Vector3.Zero, def_color);
            }
        }

        //視線移動量
        public override Vector3 get_add_eye_point()
        {
            // Camera offset chosen by the actions through add_eye_point.
            return add_eye_point;
        }

        /// <summary>
        /// Entry sequence. It raises dead_timer every frame, and while dead_timer is non-zero hits
        /// are ignored and limit_timer stops. After act 720 it clears action_flg, zeroes dead_timer
        /// and snaps Z to 0.
        /// </summary>
        private void action_0(int i, float act)
        {
            const float Tim = 600;
            Vector3 R = roll_convert_deg(i);

            gameObjects[i].dead_timer++;

            // For the first 60 frames the wave is held at amplitude 15 and frequency 20; after
            // that both decay 1% per frame.
            if (act < 60)
            {
                wave_pow = 15;
                wave_hz = 20;
            }
            else
            {
                wave_pow *= 0.99f;
                wave_hz *= 0.99f;
            }

            // After act 300 the depth drifts 1% per frame toward 0 and the arms open to their
            // default spread.
            if (act > 300)
            {
                gameObjects[i].Position.Z *= 0.99f;
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
            }

            if (act > 360)
            {
                add_eye_point = new Vector3(0, 0, 25);
            }

            // The body fades in by 0.002 per frame from act 61 and reaches 1 about 500 frames
            // later, before the sequence ends.
            if (act > 60)
            {
                if (body_alfa < 1.0f)
                {
                    body_alfa += 0.002f;
                }
                else
                {
                    body_alfa = 1.0f;
                }
            }

            // R eases 5% per frame toward (0, 0, 180): shift the target to the origin, scale, then
            // shift back. For example, Z 100 becomes (100 − 180) × 0.95 + 180 = 104.
            if (act < Tim)
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);

                shot_motion_update(i, 1);

                gameObjects[i].eye_roll += 10;

                // The same easing moves Y toward −5 at 2% per frame until act 600; the next branch
                // then eases toward +5 for 30 frames.
                gameObjects[i].Position.Y += 5;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            else if (act < Tim + 30)
            {
                gameObjects[i].Position.Y += -5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }

            // A single burst of effects at act 630, when the rise ends.
            if (act == Tim + 30)
            {
                for (int j = 1; j < 3; j++)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position, 1, 30 * j, 7 * j, 0.2f * j, Vector3.Zero, def_color);
                }

                all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 90, 10, 0.5f, def_color);
            }

            roll_convert_set(i, R);

            // Ending resets dead_timer, so the body takes damage from the next action on.
            if (act > Tim + 120)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
                gameObjects[i].Position.Z = 0;
            }
        }

        /// <summary>
        /// Spread-shot attack lasting 420 frames. It moves to a random height, flashes the muzzles,
        /// and from act 61 streams shot01 from arms 0 and 1 in bursts.
        /// </summary>
        private void action_2(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // A new target is chosen once, at act 5, and it always differs from the previous id.
            if (act == 5)
            {
                int move_target_id_buf = rnd.Next(0, 3);

                if (move_target_id != move_target_id_buf)
                {
                    move_target_id = move_target_id_buf;
                }
                else
                {
                    move_target_id_buf++;
                    move_target_id = move_target_id_buf;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (move_target_id)
                {
                    //ここまでゆっくり移動
                    case 0: //中段
                        gameObjects[i].target_pos = new Vector3(0, 30, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 25);
                        break;
                    case 1: //下段
                        gameObjects[i].target_pos = new Vector3(0, 15, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, -15);
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 0);
                        break;
                }

                // Runs after the switch, so every target ends with the eye offset (0, 0, 45).
                add_eye_point = new Vector3(0, 0, 45);
            }

            // Position eases 1% per frame toward target_pos.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            //ショット発射セット
            for (int j = 0; j < 2; j++)
            {
                // Muzzle positions are refreshed from the arms every frame and flattened to Z = 0.
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;

                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;

                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            // For the first 180 frames, the default arm spread, shoulder layout, head roll and
            // body offset are restored.
            if (act < 180)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }

            // Every assignment to move_act_roll in this class is zero, so this branch runs each
            // frame.
            if (move_act_roll.Z == 0)
            {
                //正面に向かせる
                for (int j = 0; j < 1; j++)
                {
                    // One homing step per frame at rate 0.5 turns the body toward target_pos.
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                }

                if (act > 5 && act < 420)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        light(i, act, arm_shot_pos[0, j]);
                        light(i, act, arm_shot_pos[1, j]);
                    }

                    // At act 60, homing_EX reinitialises every aim before per-frame tracking
                    // starts.
                    if (act == 60)
                    {
                        for (int k = 0; k < ARM_MAX; k++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                Vector3 P = arm_shot_pos[k, j];
                                P.Z = 0;
                                arm_shot_roll[k, j] = all_e.homing_EX(P, arm_shot_roll[k, j], target_pos, 0);
                            }
                        }
                    }

                    // act % 150 > 40 fires in frames 41..149 of each 150-frame cycle. For example,
                    // act 150 gives 0 and pauses the burst, and firing resumes at act 191.
                    if (act > 60 && act % 150 > 40)
                    {
                        for (int k = 0; k < ARM_MAX; k++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                Vector3 P = arm_shot_pos[k, j];
                                P.Z = 0;
                                arm_shot_roll[k, j] = all_e.homing(P, arm_shot_roll[k, j], target_pos, 1);
                            }
                        }

                        //ショット
                        for (int j = 0; j < 2; j++)
                        {
                            // Arm 1 fires on even frames with a random spread of ±60 degrees
                            // around its aim.
                            if (act % 2 == 0)
                            {
                                Vector3 R2 = arm_shot_roll[1, j];
                                R2.X = 0;
                                R2.Y = 0;
                                shot01.set_obj(arm_shot_pos[1, j], R2 + new Vector3(0, 0, rnd.Next(-60, 61)), 1, 1.5f, 1, new Vector4(0.8f, 0.7f, 0.25f, 1.0f));
                            }

                            // Arm 0 fires every 15 frames, or every 12 on hard, with a spread of
                            // ±7 degrees.
                            int t = 15;
                            if (all_e.get_hard() == 1)
                            {
                                t = 12;
                            }

                            if (act % t == 0)
                            {
                                Vector3 R2 = arm_shot_roll[0, j];
                                R2.X = 0;
                                R2.Y = 0;
                                shot01.set_obj(arm_shot_pos[0, j], R2 + new Vector3(0, 0, rnd.Next(-7, 8)), 2, 0.8f, 2, new Vector4(12.0f, 0.2f, 0.1f, 1.0f));
                            }
                        }
                    }
                }

                // After act 300 the target drops to (0, 5, 0) for the rest of the attack.
                if (act > 300)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0);
                }
            }

            roll_convert_set(i, R);

            // action_flg false makes UpdateGameObjects pick the next attack on the following
            // update.
            if (act > 420)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Weaving-stream attack with the same movement as action_2. Each arm fires shot02 from
        /// both shoulders every 7 frames, and the direction swings sinusoidally around the tracked
        /// aim.
        /// </summary>
        private void action_3(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 5)
            {
                int move_target_id_buf = rnd.Next(0, 3);

                if (move_target_id != move_target_id_buf)
                {
                    move_target_id = move_target_id_buf;
                }
                else
                {
                    move_target_id_buf++;
                    move_target_id = move_target_id_buf;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (move_target_id)
                {
                    //ここまでゆっくり移動
                    case 0: //中段
                        gameObjects[i].target_pos = new Vector3(0, 30, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 25);
                        break;
                    case 1: //下段
                        gameObjects[i].target_pos = new Vector3(0, 15, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, -15);
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 0);
                        break;
                }

                add_eye_point = new Vector3(0, 0, 45);

                for (int j = 0; j < ARM_MAX; j++)
                {
                    // One random weave phase per arm, so the three arms swing out of step.
                    float Timer = rnd.Next(-8, 9) * 45;

                    for (int k = 0; k < 2; k++)
                    {

                        arm_shot_timer[j, 0] = Timer;
                    }
                }
            }

            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            //ショット発射セット
            for (int j = 0; j < 2; j++)
            {
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;

                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;

                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            if (act < 180)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));


                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }

            if (move_act_roll.Z == 0)
            {
                // Z eases 2% per frame toward 180.
                R -= new Vector3(0, 0, 180);
                R *= 0.98f;
                R += new Vector3(0, 0, 180);

                if (act > 10 && act < 420)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (act % 2 == 0)
                        {
                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.25f, 0.0f, 1.0f));
                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.1f, 0.7f, 1.0f));
                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[2, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                        }
                    }

                    // At act 120, homing_EX reinitialises every aim before tracking starts.
                    if (act == 120)
                    {
                        for (int k = 0; k < ARM_MAX; k++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                Vector3 P = arm_shot_pos[k, j];
                                P.Z = 0;
                                arm_shot_roll[k, j] = all_e.homing_EX(P, arm_shot_roll[k, j], target_pos, 0);
                            }
                        }
                    }

                    // The r loop runs the aim update once per shoulder, so the aims turn twice per
                    // frame at rate 0.5, and then fires shoulder r.
                    if (act > 120)
                    {
                        for (int r = 0; r < 2; r++)
                        {
                            //軌道計算
                            for (int k = 0; k < ARM_MAX; k++)
                            {
                                for (int j = 0; j < 2; j++)
                                {
                                    Vector3 P = arm_shot_pos[k, j];
                                    P.Z = 0;
                                    arm_shot_roll[k, j] = all_e.homing(P, arm_shot_roll[k, j], target_pos, 0.5f);
                                }
                            }


                            int rand_m = rnd.Next(-1, 2);

                            //ショット
                            if (act % 7 == 0)
                            {
                                // Arms start in turn: arm 0 fires on multiples of 7 from 126 up to
                                // 273, arm 1 after 180 and arm 2 after 240, so the streams
                                // overlap.
                                if (act < 280)
                                {
                                    // The weave has an amplitude of 4 degrees and advances act × 2
                                    // degrees, so one cycle takes 180 frames, offset by the arm
                                    // phase. For example, act 126 with phase 0 gives sin 252° ≈
                                    // −0.95, a turn of −3.8 degrees.
                                    Vector3 R2 = new Vector3(0, 0, 4 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[0, r])));
                                    R2 = arm_shot_roll[0, r] + R2;
                                    R2.X = 0;
                                    R2.Y = 0;
                                    shot02.set_obj(0, 130, arm_shot_pos[0, r], R2, 1, 1.0f, new Vector4(1.4f, 0.4f, 0.1f, 1.0f));
                                }

                                if (act > 180)
                                {
                                    Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[1, r])));
                                    R2 = arm_shot_roll[1, r] + R2;
                                    R2.X = 0;
                                    R2.Y = 0;
                                    shot02.set_obj(0, 115, arm_shot_pos[1, r], R2, 1, 1.0f, new Vector4(1.4f, 0.1f, 0.7f, 1.0f));
                                }

                                if (act > 240)
                                {
                                    Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[2, r])));
                                    R2 = arm_shot_roll[2, r] + R2;
                                    R2.X = 0;
                                    R2.Y = 0;
                                    shot02.set_obj(0, 100, arm_shot_pos[2, r], R2, 1, 1.0f, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                                }
                            }
                        }
                    }
                }

                if (act > 300)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0);
                }
            }

            roll_convert_set(i, R);

            if (act > 420)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Head-laser attack. After 60 frames the body tilts back, with R.X toward −70, and moves
        /// its render offset back. From act 181, lock_on_flg alternates between tracking and
        /// firing, and the attack ends on the first tracking frame after act 660.
        /// </summary>
        private void action_4(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 5)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 30);
                locked_time = 0;
            }

            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            // Wave pulse: grows for 30 frames, then decays 3% per frame.
            if (act < 30)
            {
                wave_pow += 0.2f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.97f;
                wave_hz *= 0.97f;
            }

            // Only arm 0's shoulder positions are refreshed here, and they keep their Z.
            for (int j = 0; j < 2; j++)
            {
                Vector3 tmp = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j] = tmp;
            }

            //一回目移動
            const int counter_timere = 60;
            if (act < counter_timere)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            else
            {
                // After act 65 the body heads for (0, 20, 0) and the camera offset moves to 45.
                if (act > counter_timere + 5)
                {
                    gameObjects[i].target_pos = new Vector3(0, 20, 0);

                    add_eye_point = new Vector3(0, 0, 45);
                }

                // R.X eases 5% per frame toward −70, tilting the body back.
                R.X -= -70;
                R.X *= 0.95f;
                R.X += -70;

                // The render offset eases toward Z −25; once it is below −15, hit_damage and
                // hit_bom_damage cut damage by a further 15%.
                body_pos -= new Vector3(0, 0, -25);
                body_pos *= 0.95f;
                body_pos += new Vector3(0, 0, -25);

                arm[0].set_arm_roll_target(0, new Vector3(0, -70, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 70, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -60, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 60, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, 0, 90));
                arm[2].set_arm_roll_target(1, new Vector3(0, 0, -90));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -20.0f, 0);
                shol_d_pos[2] = new Vector3(0, -5.0f, -5.0f);


                // The head relaxes 10% per frame toward a world heading of (0, 0, 180), expressed
                // relative to the body.
                head_roll -= new Vector3(0, 0, 180) - R;
                head_roll *= 0.9f;
                head_roll += new Vector3(0, 0, 180) - R;

                // Head position is the body position plus (0, −10) turned by the body Z, plus (0,
                // 5) turned by head and body Z together. With R.Z 180 and head_roll.Z 0 this gives
                // (0, 10) + (0, −5), which is 5 units up Y from the body.
                Vector3 tmp = new Vector3(0, -10, 0);
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                head_pos = new Vector3(0, 5, 0);
                head_pos = Vector3.Transform(head_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
                this.head_pos = head_pos + tmp + gameObjects[i].Position;

                // A single eye flash at act 120.
                if (act == counter_timere + 60)
                {
                    light_eye();
                }
            }

            //ファネル
            Vector3 tmp2 = new Vector3(0, 15, 0);
            // The laser light sits 15 units ahead of the head along the combined head and body
            // heading.
            tmp2 = Vector3.Transform(tmp2, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
            this.laser_light_pos = head_pos + tmp2;

            // From act 181 the head starts aiming at the marker.
            if (act > counter_timere + 120)
            {//集中線
                // The 130-frame cycle is anchored at act 210: 60 tracking frames, then 70 firing
                // frames. Before 210 the offset is negative and C# % keeps the sign; act 200 gives
                // −10, which is below 60, so acts 181..209 track.
                if ((act - (counter_timere + 150)) % 130 < 60)
                {
                    lock_on_flg = 1;
                    // During tracking the aim is reinitialised through homing_EX each frame;
                    // during firing it turns at rate 0.4.
                    head_roll_target = all_e.homing_EX(head_pos, head_roll_target, marker_pos, 0);
                }
                else
                {
                    lock_on_flg = 2;
                    head_roll_target = all_e.homing(head_pos, head_roll_target, marker_pos, 0.4f);
                }
                // Head roll moves halfway per frame toward the aim expressed relative to the body.
                head_roll -= head_roll_target - R;
                head_roll *= 0.5f;
                head_roll += head_roll_target - R;

            }

            // The laser window covers acts 211 to 959.
            if (act > counter_timere + 150 && act < counter_timere + 900)
            {
                Vector3 R2 = head_roll + R;

                if (lock_on_flg == 2)
                {
                    // The shot sound plays once, on the first firing frame of each window.
                    if (locked_time == 0)
                    {
                        all_e.se.play_se_shot(5);
                    }

                    locked_time++;

                    // Wind-up before the beam appears: 15 frames, or ACT_MAX (10) on hard.
                    int ticks = 15;
                    if (all_e.get_hard() == 1)
                    {
                        ticks = ACT_MAX;
                    }

                    // After the wind-up, a beam segment is emitted every even frame.
                    if (act % 2 == 0 && locked_time > ticks)
                    {
                        shot04_laser_wave_pow += 5;

                        // The accumulated wave power is clamped into 20..30 before it is sent.
                        float tmp = shot04_laser_wave_pow;
                        if (tmp < 20)
                        {
                            tmp = 20;
                        }
                        if (tmp > 30)
                        {
                            tmp = 30;
                        }
                        shot04.set_laser_wave_pow(tmp);

                        // Width grows by 0.1 per frame past the wind-up and is capped at 3, or 4
                        // on hard, so set_obj receives at most 15 or 20. For example, locked_time
                        // 25 with a wind-up of 15 gives pow 1 and a width of 5.
                        float pow = (locked_time - ticks) / 10.0f;
                        if (all_e.get_hard() == 1)
                        {
                            if (pow > 4)
                            {
                                pow = 4;
                            }
                        }
                        else
                        {
                            if (pow > 3)
                            {
                                pow = 3;
                            }
                        }

                        shot04.set_obj(head_pos, R2, 10, pow * 5, new Vector4(1.8f, 0.6f, 0.25f, 1.0f));
                    }
                }
                else
                {
                    // Any frame of the laser window outside phase 2 resets the wave and the
                    // wind-up, so the next firing window starts thin.
                    this.shot04_laser_wave_pow = 0;
                    this.locked_time = 0;
                }

                if (act % 2 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 2.5f, -0.1f, Vector3.Zero, def_color * 1.5f);
                    light_eye_2();
                }
            }

            // While locked, body Z turns 2.5% per frame toward the laser heading; otherwise it
            // eases back toward 180.
            if (move_act_roll.Z == 0)
            {
                if (lock_on_flg == 1 || lock_on_flg == 2)
                {
                    Vector3 R2 = head_roll + R;
                    R.Z -= R2.Z;
                    R.Z *= 0.975f;
                    R.Z += R2.Z;
                }
                else
                {
                    R.Z -= 180;
                    R.Z *= 0.98f;
                    R.Z += 180;
                }
            }

            roll_convert_set(i, R);

            // The attack ends only on a tracking frame after act 660, so it never stops in the
            // middle of a firing window, and it clears the lock state for the next attack.
            if (act > counter_timere + 600)
            {
                if (lock_on_flg == 1)
                {
                    gameObjects[i].action_flg = false;

                    lock_on_flg = 0;
                    locked_time = 0;
                }
            }
        }

        /// <summary>
        /// Variant of action_4 used once dead_flg is non-zero. It runs the same head laser and also
        /// throws lightning objects into ef2, which turn into vertical lasers as they age.
        /// </summary>
        private void action_24(int i, float act)
        {
            Vector4 E_COL = new Vector4(0.2f, 0.6f, 1.5f, 1);

            Vector3 R = roll_convert_deg(i);

            if (act == 5)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 30);
                locked_time = 0;
            }

            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            if (act < 30)
            {
                wave_pow += 0.2f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.97f;
                wave_hz *= 0.97f;
            }

            for (int j = 0; j < 2; j++)
            {
                Vector3 tmp = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j] = tmp;
            }

            //一回目移動
            const int counter_timere = 60;
            if (act < counter_timere)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            else
            {
                if (act > counter_timere + 5)
                {
                    gameObjects[i].target_pos = new Vector3(0, 20, 0);

                    add_eye_point = new Vector3(0, 0, 45);
                }

                R.X -= -70;
                R.X *= 0.95f;
                R.X += -70;

                body_pos -= new Vector3(0, 0, -25);
                body_pos *= 0.95f;
                body_pos += new Vector3(0, 0, -25);

                arm[0].set_arm_roll_target(0, new Vector3(0, -70, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 70, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -60, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 60, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, 0, 90));
                arm[2].set_arm_roll_target(1, new Vector3(0, 0, -90));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -20.0f, 0);
                shol_d_pos[2] = new Vector3(0, -5.0f, -5.0f);


                head_roll -= new Vector3(0, 0, 180) - R;
                head_roll *= 0.9f;
                head_roll += new Vector3(0, 0, 180) - R;

                Vector3 tmp = new Vector3(0, -10, 0);
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                head_pos = new Vector3(0, 5, 0);
                head_pos = Vector3.Transform(head_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
                this.head_pos = head_pos + tmp + gameObjects[i].Position;

                if (act == counter_timere + 60)
                {
                    light_eye();
                }
            }

            //ファネル
            Vector3 tmp2 = new Vector3(0, 15, 0);
            tmp2 = Vector3.Transform(tmp2, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
            this.laser_light_pos = head_pos + tmp2;

            if (act > counter_timere + 120)
            {//集中線
                if ((act - (counter_timere + 150)) % 130 < 60)
                {
                    lock_on_flg = 1;
                    head_roll_target = all_e.homing_EX(head_pos, head_roll_target, marker_pos, 0);
                }
                else
                {
                    lock_on_flg = 2;
                    head_roll_target = all_e.homing(head_pos, head_roll_target, marker_pos, 0.4f);
                }
                head_roll -= head_roll_target - R;
                head_roll *= 0.5f;
                head_roll += head_roll_target - R;

            }

            if (act > 120)
            {
                // Speed bonus of 0..0.15, shared by every bolt thrown in this frame.
                float wide_rand = rnd.Next(0, 16) * 0.01f;

                int Timer = 60;
                if (all_e.get_hard() == 1)
                {
                    Timer = 50;
                }

                if (act % Timer == 0)
                {
                    // Every period (60 frames, or 50 on hard) four bolts leave at −90, −45, 45 and
                    // 90 degrees from the body heading, skipping 0; each gets a random jitter of
                    // ±10 degrees.
                    for (float i2 = -2; i2 < 3; i2++)
                    {
                        if (i2 != 0)
                        {
                            Vector3 tmp5 = new Vector3(0, 0.65f + wide_rand, 0);
                            tmp5 = Vector3.Transform(tmp5, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + rnd.Next(-10, 11) + (45 * i2))));
                            ef2.set_obj(-0.05f, 150, 12, gameObjects[i].Position, tmp5, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);

                        }
                    }
                }

                // Half a period later, three more bolts leave at −45, 0 and 45 degrees, filling
                // the gaps.
                if (act % Timer == Timer / 2)
                {
                    for (float i2 = -1; i2 < 2; i2++)
                    {
                        Vector3 tmp5 = new Vector3(0, 0.65f + wide_rand, 0);
                        tmp5 = Vector3.Transform(tmp5, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + rnd.Next(-10, 11) + (45 * i2))));
                        ef2.set_obj(-0.05f, 150, 12, gameObjects[i].Position, tmp5, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);
                    }
                }
            }

            // Scans the effect pool for objects ready to fire. get_laser_flg gives an index or −1;
            // i2 jumps to that index so the scan resumes after it, and −1 ends the scan.
            for (int i2 = 0; i2 < ef2.get_gameObjectCount(); i2++)
            {
                int count = ef2.get_laser_flg(i2, 120, 10);

                if (count > -1)
                {
                    i2 = count;

                    Vector3 pos_buf = ef2.get_pos(count);
                    // Strength comes from remaining life: life 120 gives 1 and life 10 gives 0.
                    // For example, alpha 0.5 gives a laser of length 30 and width 7.25.
                    float alpha = (ef2.get_life(count) - 10) / 110.0f;

                    if (pos_buf.X < 900)
                    {
                        if (act % 4 == 0)
                        {
                            shot06.set_laser_wave_pow(5);
                            // Every 4 frames, a laser turned 90 degrees about X and pushed 10
                            // units down Z fires from the bolt, together with a small spark.
                            shot06.set_obj(pos_buf + new Vector3(0, 0, -10), new Vector3(90, 0, 0),
                                60 * alpha, (4.5f) + (5.5f * alpha), new Vector4(0.15f, 0.4f, 1.5f, 1));


                            ef2.set_obj(0, 5, 10, pos_buf, Vector3.Zero, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);
                        }
                    }

                }
                else
                {
                    break;
                }
            }

            if (act > counter_timere + 150 && act < counter_timere + 900)
            {
                Vector3 R2 = head_roll + R;

                if (lock_on_flg == 2)
                {
                    if (locked_time == 0)
                    {
                        all_e.se.play_se_shot(5);
                    }

                    locked_time++;

                    int ticks = 15;
                    if (all_e.get_hard() == 1)
                    {
                        ticks = ACT_MAX;
                    }

                    if (act % 2 == 0 && locked_time > ticks)
                    {
                        shot04_laser_wave_pow += 5;

                        float tmp = shot04_laser_wave_pow;
                        if (tmp < 20)
                        {
                            tmp = 20;
                        }
                        if (tmp > 30)
                        {
                            tmp = 30;
                        }
                        shot04.set_laser_wave_pow(tmp);

                        float pow = (locked_time - ticks) / 10.0f;
                        if (all_e.get_hard() == 1)
                        {
                            if (pow > 4)
                            {
                                pow = 4;
                            }
                        }
                        else
                        {
                            if (pow > 3)
                            {
                                pow = 3;
                            }
                        }

                        shot04.set_obj(head_pos, R2, 10, pow * 5, new Vector4(1.8f, 0.6f, 0.25f, 1.0f));
                    }
                }
                else
                {
                    this.shot04_laser_wave_pow = 0;
                    this.locked_time = 0;
                }

                if (act % 2 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 2.5f, -0.1f, Vector3.Zero, def_color * 1.5f);
                    light_eye_2();
                }
            }

            if (move_act_roll.Z == 0)
            {
                if (lock_on_flg == 1 || lock_on_flg == 2)
                {
                    Vector3 R2 = head_roll + R;
                    R.Z -= R2.Z;
                    R.Z *= 0.975f;
                    R.Z += R2.Z;
                }
                else
                {
                    R.Z -= 180;
                    R.Z *= 0.98f;
                    R.Z += 180;
                }
            }

            roll_convert_set(i, R);

            if (act > counter_timere + 600)
            {
                if (lock_on_flg == 1)
                {
                    gameObjects[i].action_flg = false;

                    lock_on_flg = 0;
                    locked_time = 0;
                }

            }
        }

        /// <summary>
        /// Dash attack. At act 2 it picks a side and eases toward (0, 10, 0) for 60 frames, then
        /// accelerates along its facing toward the side target until act 300. It then turns toward
        /// the origin until act 820 while the arms fire in timed windows, and finally settles
        /// toward (0, −10, 0), ending after act 960.
        /// </summary>
        private void action_5(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 2)
            {
                gameObjects[i].Velocity = Vector3.Zero;

                // Only ids 0 and 1 are rolled. Repeating 1 gives 2, which the default case sends
                // to the same spot as 0.
                int move_target_id_buf = rnd.Next(0, 2);

                if (move_target_id != move_target_id_buf)
                {
                    move_target_id = move_target_id_buf;
                }
                else
                {
                    move_target_id_buf++;
                    move_target_id = move_target_id_buf;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (move_target_id)
                {
                    //ここまでゆっくり移動
                    case 0: //中段
                        gameObjects[i].target_pos = new Vector3(30, 30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 1: //下段
                        gameObjects[i].target_pos = new Vector3(-30, 30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(30, 30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                }

                add_eye_point = new Vector3(0, 0, 45);

                for (int j = 0; j < ARM_MAX; j++)
                {
                    float Timer = rnd.Next(-8, 9) * 45;

                    for (int k = 0; k < 2; k++)
                    {

                        arm_shot_timer[j, 0] = Timer;
                    }
                }
            }

            //ショット発射セット
            for (int j = 0; j < 2; j++)
            {
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;

                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;

                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            if (act < 60)
            {
                gameObjects[i].Position -= new Vector3(0, 10, 0);
                gameObjects[i].Position *= 0.99f;
                gameObjects[i].Position += new Vector3(0, 10, 0);
            }

            const float counter_time = 300;
            // 300 + 10 × 52 = 820 frames.
            const float counter_time2 = counter_time + (10 * 52);

            // Until act 300 the body holds the default pose and turns toward its side target with
            // three homing steps per frame.
            if (act > 2 && act < counter_time)
            {
                //上昇
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

                //正面に向かせる
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, gameObjects[i].target_pos, 0.5f);
                }

                //上昇
                if (act > 60)
                {
                    //徐々に増速
                    if (gameObjects[i].Velocity.Y < 0.4f)
                    {
                        // Speed grows by 0.02 per frame while below 0.4, which takes about 20
                        // frames.
                        gameObjects[i].Velocity.Y += 0.02f;
                    }

                    // The velocity is turned by the body Z, so the body moves in the direction it
                    // faces.
                    Vector3 tmp = gameObjects[i].Velocity;
                    tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    gameObjects[i].Position += tmp;
                }
            }

            // From act 301 to 819 the body faces the origin and speeds up to 0.8 at 0.01 per
            // frame.
            if (act > counter_time && act < counter_time2)
            {
                //正面に向かせる
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, new Vector3(0, 0, 0), 0.5f);
                }

                //徐々に増速
                if (gameObjects[i].Velocity.Y < 0.8f)
                {
                    gameObjects[i].Velocity.Y += 0.01f;
                }

                Vector3 tmp = gameObjects[i].Velocity;
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += tmp;
            }

            if (act > counter_time2)
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.98f;
                R += new Vector3(0, 0, 180);

                // The body eases toward (0, −10, 0) at 2.5% per frame.
                gameObjects[i].Position += new Vector3(0, 10, 0);
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position -= new Vector3(0, 10, 0);
            }

            if (move_act_roll.Z == 0 && act > counter_time && act < counter_time2)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.25f, 0.0f, 1.0f));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.1f, 0.7f, 1.0f));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[2, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                    }
                }

                // At act 301, homing_EX reinitialises every aim once.
                if (act == counter_time + 1)
                {
                    for (int k = 0; k < ARM_MAX; k++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            Vector3 P = arm_shot_pos[k, j];
                            P.Z = 0;
                            arm_shot_roll[k, j] = all_e.homing_EX(P, arm_shot_roll[k, j], target_pos, 0);
                        }
                    }
                }

                if (act > counter_time + 1)
                {
                    for (int r = 0; r < 2; r++)
                    {
                        //軌道計算
                        for (int k = 0; k < ARM_MAX; k++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                Vector3 P = arm_shot_pos[k, j];
                                P.Z = 0;
                                // Rate 3.0 runs twice per frame (once per r), so the aims follow
                                // the target closely during the dash.
                                arm_shot_roll[k, j] = all_e.homing(P, arm_shot_roll[k, j], target_pos, 3.0f);
                            }
                        }


                        int rand_m = rnd.Next(-1, 2);

                        //ショット
                        if (act % 4 == 0)
                        {
                            // Every 4 frames, each arm fires only inside its windows: arm 0 at
                            // 311..389 and 661..719, arm 1 at 421..509 and 741..799, arm 2 at
                            // 511..569 and 771..799.
                            if (act > counter_time + 10 && act < counter_time + 90 ||
                                act > counter_time + 360 && act < counter_time + 420)
                            {
                                Vector3 R2 = new Vector3(0, 0, 4 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[0, r])));
                                R2 = arm_shot_roll[0, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 160, arm_shot_pos[0, r], R2, 1, 1.0f, new Vector4(1.4f, 0.4f, 0.1f, 1.0f));
                            }

                            if (act > counter_time + 120 && act < counter_time + 210 ||
                                act > counter_time + 440 && act < counter_time + 500)
                            {
                                Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[1, r])));
                                R2 = arm_shot_roll[1, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 150, arm_shot_pos[1, r], R2, 1, 1.0f, new Vector4(1.4f, 0.1f, 0.7f, 1.0f));
                            }

                            if (act > counter_time + 210 && act < counter_time + 270 ||
                                act > counter_time + 470 && act < counter_time + 500)
                            {
                                Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[2, r])));
                                R2 = arm_shot_roll[2, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 140, arm_shot_pos[2, r], R2, 1, 1.0f, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                            }
                        }
                    }
                }
            }

            roll_convert_set(i, R);

            // The attack ends after act 960.
            if (act > counter_time2 + 140)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Variant of action_5 used once dead_flg is non-zero. It adds two lower corners, drops
        /// lightning behind the moving body, and fires vertical lasers from aging bolts.
        /// </summary>
        private void action_25(int i, float act)
        {
            Vector4 E_COL = new Vector4(0.2f, 0.6f, 1.5f, 1);

            Vector3 R = roll_convert_deg(i);

            if (act == 2)
            {
                gameObjects[i].Velocity = Vector3.Zero;

                // Ids 0..3 are rolled. Repeating 3 gives 4, which the default case sends to the
                // same corner as 2.
                int move_target_id_buf = rnd.Next(0, 4);

                if (move_target_id != move_target_id_buf)
                {
                    move_target_id = move_target_id_buf;
                }
                else
                {
                    move_target_id_buf++;
                    move_target_id = move_target_id_buf;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (move_target_id)
                {
                    //ここまでゆっくり移動
                    case 0: //中段
                        gameObjects[i].target_pos = new Vector3(30, 30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 1: //下段
                        gameObjects[i].target_pos = new Vector3(-30, 30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 2: //中段
                        gameObjects[i].target_pos = new Vector3(30, -30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 3: //下段
                        gameObjects[i].target_pos = new Vector3(-30, -30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(30, -30, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                }

                add_eye_point = new Vector3(0, 0, 45);

                for (int j = 0; j < ARM_MAX; j++)
                {
                    float Timer = rnd.Next(-8, 9) * 45;

                    for (int k = 0; k < 2; k++)
                    {

                        arm_shot_timer[j, 0] = Timer;
                    }
                }

                // Two expanding marks appear at the start position.
                ef2.set_obj(0.05f, 60, 15, gameObjects[i].Position, Vector3.Zero, new Vector3(0, 0, 45), new Vector3(0, 0, 0), E_COL);
                ef2.set_obj(0.1f, 60, 15, gameObjects[i].Position, Vector3.Zero, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);

                // With −1, UpdateGameObjects draws no marker rings and does not fade
                // laser_light_color, so this method controls the light until it resets the flag at
                // the end.
                lock_on_flg = -1;
            }

            //ショット発射セット
            for (int j = 0; j < 2; j++)
            {
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;

                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;

                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            if (act < 60)
            {
                gameObjects[i].Position -= new Vector3(0, 10, 0);
                gameObjects[i].Position *= 0.99f;
                gameObjects[i].Position += new Vector3(0, 10, 0);
            }

            const float counter_time = 300;
            const float counter_time2 = counter_time + (10 * 52);

            if (act > 2 && act < counter_time)
            {
                //上昇
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

                //正面に向かせる
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, gameObjects[i].target_pos, 0.5f);
                }

                //上昇
                if (act > 60)
                {
                    //徐々に増速
                    if (gameObjects[i].Velocity.Y < 0.4f)
                    {
                        gameObjects[i].Velocity.Y += 0.02f;
                    }

                    Vector3 tmp = gameObjects[i].Velocity;
                    tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    gameObjects[i].Position += tmp;
                }
            }

            if (act > counter_time && act < counter_time2)
            {
                //正面に向かせる
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, new Vector3(0, 0, 0), 0.5f);
                }

                //徐々に増速
                if (gameObjects[i].Velocity.Y < 0.8f)
                {
                    gameObjects[i].Velocity.Y += 0.01f;
                }

                Vector3 tmp = gameObjects[i].Velocity;
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += tmp;
            }

            if (act > counter_time2)
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.98f;
                R += new Vector3(0, 0, 180);

                gameObjects[i].Position += new Vector3(0, 10, 0);
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position -= new Vector3(0, 10, 0);
            }

            //ライトニング
            if (gameObjects[i].Velocity.Y > 0.1f && act < counter_time2 - 90 && act % 20 == 0)
            {
                for (float i2 = -1; i2 < 2; i2++)
                {
                    // Backward speed is 0.65 plus a random 0..0.1.
                    Vector3 tmp = new Vector3(0, -0.65f - (rnd.Next(0, 11) * 0.01f), 0);
                    tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + rnd.Next(-5, 6) + (45 * i2))));
                    ef2.set_obj(-0.15f, 120, 15, gameObjects[i].Position, tmp, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);

                }
            }

            for (int i2 = 0; i2 < ef2.get_gameObjectCount(); i2++)
            {
                // Same pool scan as action_24, with a shorter life window: 90 down to 10.
                int count = ef2.get_laser_flg(i2, 90, 10);

                if (count > -1)
                {
                    i2 = count;

                    Vector3 pos_buf = ef2.get_pos(count);
                    // life 90 gives 1 and life 10 gives 0. Lasers fire every 3 frames with length
                    // 40 × alpha and width 1.5 + 4.5 × alpha.
                    float alpha = (ef2.get_life(count) - 10) / 80.0f;

                    if (pos_buf.X < 900)
                    {
                        if (act % 3 == 0)
                        {
                            shot06.set_laser_wave_pow(5);
                            shot06.set_obj(pos_buf + new Vector3(0, 0, -10), new Vector3(90, 0, 0),
                                40 * alpha, (1.5f) + (4.5f * alpha), new Vector4(0.15f, 0.4f, 1.5f, 1));


                            ef2.set_obj(0, 5, 10, pos_buf, Vector3.Zero, new Vector3(0, 0, -45), new Vector3(0, 0, 0), E_COL);

                            // Laser frames light the body from 20 units in front along Z.
                            this.laser_light_color = E_COL * 0.015f;
                            this.laser_light_pos = gameObjects[i].Position + new Vector3(0, 0, 20);
                        }
                    }
                }
                else
                {
                    // When the scan finds no further object, the light fades by 20%.
                    this.laser_light_color *= 0.8f;

                    break;
                }
            }

            if (move_act_roll.Z == 0 && act > counter_time && act < counter_time2)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.25f, 0.0f, 1.0f));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(1.0f, 0.1f, 0.7f, 1.0f));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[2, j], 1, 12, 5, -0.2f, Vector3.Zero, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                    }
                }

                if (act == counter_time + 1)
                {
                    for (int k = 0; k < ARM_MAX; k++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            Vector3 P = arm_shot_pos[k, j];
                            P.Z = 0;
                            arm_shot_roll[k, j] = all_e.homing_EX(P, arm_shot_roll[k, j], target_pos, 0);
                        }
                    }
                }

                if (act > counter_time + 1)
                {
                    for (int r = 0; r < 2; r++)
                    {
                        //軌道計算
                        for (int k = 0; k < ARM_MAX; k++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                Vector3 P = arm_shot_pos[k, j];
                                P.Z = 0;
                                arm_shot_roll[k, j] = all_e.homing(P, arm_shot_roll[k, j], target_pos, 3.0f);
                            }
                        }


                        int rand_m = rnd.Next(-1, 2);

                        //ショット
                        if (act % 5 == 0)
                        {
                            if (act > counter_time + 10 && act < counter_time + 90 ||
                                act > counter_time + 360 && act < counter_time + 420)
                            {
                                Vector3 R2 = new Vector3(0, 0, 4 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[0, r])));
                                R2 = arm_shot_roll[0, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 160, arm_shot_pos[0, r], R2, 1, 1.0f, new Vector4(1.4f, 0.4f, 0.1f, 1.0f));
                            }

                            // Arm 1's first window starts at 451 here, 30 frames later than in
                            // action_5.
                            if (act > counter_time + 150 && act < counter_time + 210 ||
                                act > counter_time + 440 && act < counter_time + 500)
                            {
                                Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[1, r])));
                                R2 = arm_shot_roll[1, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 150, arm_shot_pos[1, r], R2, 1, 1.0f, new Vector4(1.4f, 0.1f, 0.7f, 1.0f));
                            }

                            if (act > counter_time + 210 && act < counter_time + 270 ||
                                act > counter_time + 470 && act < counter_time + 500)
                            {
                                Vector3 R2 = new Vector3(0, 0, 5 * (float)Math.Sin(MathHelper.ToRadians(act * 2 - arm_shot_timer[2, r])));
                                R2 = arm_shot_roll[2, r] + R2;
                                R2.X = 0;
                                R2.Y = 0;
                                shot02.set_obj(0, 140, arm_shot_pos[2, r], R2, 1, 1.0f, new Vector4(0.1f, 0.5f, 1.5f, 1.0f));
                            }
                        }
                    }
                }
            }

            roll_convert_set(i, R);

            if (act > counter_time2 + 140)
            {
                gameObjects[i].action_flg = false;

                // The lock state is restored to idle.
                lock_on_flg = 0;
            }
        }

        /// <summary>
        /// Radial burst attack. After the head comes out, ten alternating rounds fire rings of 12
        /// shot07 bullets from the body, and the fire interval tightens each round.
        /// </summary>
        private void action_6(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 2)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 5);
                locked_time = 0;

                // Rounds are counted from 1; the timer counts frames after act 120.
                act_12_timer = 0;
                act_12_counter = 1;
            }

            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            if (act < 30)
            {
                wave_pow += 0.2f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.97f;
                wave_hz *= 0.97f;
            }

            for (int j = 0; j < 2; j++)
            {
                Vector3 tmp = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j] = tmp;
            }

            //一回目移動
            const int counter_timere = 60;

            if (act < counter_timere)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            else
            {
                if (act > counter_timere + 5)
                {
                    gameObjects[i].target_pos = new Vector3(0, 20, 0);

                    add_eye_point = new Vector3(0, 0, 45);
                }

                R.X -= -70;
                R.X *= 0.95f;
                R.X += -70;

                body_pos -= new Vector3(0, 0, -25);
                body_pos *= 0.95f;
                body_pos += new Vector3(0, 0, -25);

                arm[0].set_arm_roll_target(0, new Vector3(0, -70, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 70, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -60, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 60, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, 0, 90));
                arm[2].set_arm_roll_target(1, new Vector3(0, 0, -90));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -20.0f, 0);
                shol_d_pos[2] = new Vector3(0, -5.0f, -5.0f);


                head_roll -= new Vector3(0, 0, 180) - R;
                head_roll *= 0.9f;
                head_roll += new Vector3(0, 0, 180) - R;

                Vector3 tmp = new Vector3(0, -10, 0);
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                head_pos = new Vector3(0, 5, 0);
                head_pos = Vector3.Transform(head_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
                this.head_pos = head_pos + tmp + gameObjects[i].Position;

                if (act == counter_timere + 60)
                {
                    light_eye();
                }
            }

            //ファネル
            Vector3 tmp2 = new Vector3(0, 15, 0);
            tmp2 = Vector3.Transform(tmp2, Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
            this.laser_light_pos = head_pos + tmp2;

            // Until act 120, body Z eases back toward 180.
            if (act < counter_timere + 60)
            {
                R.Z -= 180;
                R.Z *= 0.98f;
                R.Z += 180;
            }

            if (act > counter_timere + 60)
            {
                act_12_timer++;

                // The head glows on even frames for the whole burst phase.
                if (act % 2 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 2.5f, -0.1f, Vector3.Zero, def_color * 1.5f);
                    light_eye_2();
                }

                // Each round waits until its timer passes 60, then fires.
                if (act_12_timer > 60)
                {
                    // The interval shrinks by 2 per round. Odd rounds are floored at 6, and even
                    // rounds are halved with integer division and floored at 3, so the interval
                    // never reaches zero or goes negative. Rounds 1 to 10 use 13, 5, 9, 3, 6, 3,
                    // 6, 3, 6, 3.
                    int tik = 15 - ((int)act_12_counter * 2);

                    float head_roll_rnd = 0;

                    if (act_12_counter % 2 == 0)
                    {
                        //梨節
                        head_roll_rnd = rnd.Next(-30, 31) * 0.5f;

                        tik /= 2;
                        if (tik <= 3)
                        {
                            tik = 3;
                        }
                    }
                    else if (act_12_counter % 2 == 1)
                    {
                        //正節
                        head_roll_rnd = rnd.Next(-30, 31) * 0.2f;
                        // Odd rounds jitter by ±6 degrees and also step −15 degrees per odd round
                        // after the first: round 3 is offset −15 and round 5 is offset −30.
                        head_roll_rnd -= 15 * ((act_12_counter - 1) / 2.0f);

                        if (tik <= 6)
                        {
                            tik = 6;
                        }
                    }

                    if (act_12_timer % tik == 0)
                    {
                        // j from −6 to 5 places 12 bullets 30 degrees apart, a full circle around
                        // the body heading.
                        for (int j = -6; j < 6; j++)
                        {
                            if (act_12_counter % 2 == 1)
                            {//正面
                                shot07.set_obj(1, gameObjects[i].Position, R + new Vector3(0, 0, (30 * j) + head_roll_rnd), 3, 0.1f, new Vector4(1.5f, 0.75f, 0.25f, 1.0f));
                            }
                            else
                            {//梨
                                shot07.set_obj(0, gameObjects[i].Position, R + new Vector3(0, 0, (30 * j) + head_roll_rnd), 2, 0.2f, new Vector4(1.5f, 0.75f, 0.25f, 1.0f));
                            }
                        }
                    }

                    //ライト
                    if (act_12_timer % 2 == 0)
                    {
                        light(i, act, gameObjects[i].Position);
                    }

                    // Once dead_flg is non-zero, the body also turns toward target_pos while
                    // firing, which rotates the whole ring.
                    if (gameObjects[i].dead_flg > 0)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                    }
                }

                // The timer resets to 60 after passing the limit, so odd rounds fire for about 60
                // frames and even rounds for about 90.
                int timer2 = 120;
                if (act_12_counter % 2 == 0)
                {
                    timer2 = 150;
                }

                if (act_12_timer > timer2)
                {
                    act_12_timer = 60;
                    act_12_counter++;
                }
            }

            roll_convert_set(i, R);

            if (act > 30)
            {
                // The counter passes 10 after the tenth round, and the attack ends.
                if (act_12_counter > 10)
                {
                    gameObjects[i].action_flg = false;
                    act_12_counter = 0;
                }
            }
        }

        /// <summary>
        /// Vanishing attack. The body fades out and retreats in Z, fires volleys from alternating
        /// arms while hidden and spawns ring hazards, then fades back in. It ends once it is fully
        /// visible and near Z 0.
        /// </summary>
        private void action_7(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            if (act == 2)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 30);
                locked_time = 0;

                // The counters are shared with action_8, so they are reset here at the start.
                act_13_counter = 0;

                act_13_timer = 0;
                act_13_flg = 0;
                act_13_ring_counter = 0;
            }

            // Position eases 2% per frame, slower than the other actions.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.98f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;
                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;
                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            const int counter_timere = 90;
            if (act < counter_timere)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                // Z eases toward 180 during the first 90 frames.
                R -= new Vector3(0, 0, 180);

                R *= 0.95f;

                R += new Vector3(0, 0, 180);

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

            }

            // A short wave pulse starts when the fade begins.
            if (act > counter_timere && act < counter_timere + 30)
            {
                wave_pow += 0.2f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.97f;
                wave_hz *= 0.97f;
            }

            if (act > counter_timere + ACT_MAX)
            {
                if (act_13_counter == 0)
                {
                    // From act 101 the opacity shrinks 5% per frame; starting from 1.0 it reaches
                    // 0.1 or below after 45 frames. Below 0.75 the body heads for Z −10 and its
                    // hitbox shrinks with the opacity.
                    this.body_alfa *= 0.95f;
                    if (body_alfa < 0.75f)
                    {
                        gameObjects[i].target_pos = new Vector3(0, 5, -10);
                        gameObjects[i].set_hit_size(new Vector4(6.5f * body_alfa, 0, 0, 10520.7f));
                    }
                    // When fully faded the hitbox is zero, and counter 1 starts the hidden phase.
                    if (body_alfa <= 0.1f)
                    {
                        gameObjects[i].set_hit_size(new Vector4(0, 0, 0, 10520.7f));
                        body_alfa = 0;

                        act_13_counter = 1;
                        act_13_flg = 1;
                    }
                }
            }

            // Limits the number of volleys: 28 (counter 1..28) normally, or 44 once dead_flg is
            // non-zero.
            int ticks = 29;
            if (gameObjects[i].dead_flg > 0)
            {
                ticks = 45;
            }

            if (act_13_counter > 0 && act_13_counter < ticks)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1, 12, 5, -0.2f, Vector3.Zero, get_shot_color(0));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1, 12, 5, -0.2f, Vector3.Zero, get_shot_color(1));
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[2, j], 1, 12, 5, -0.2f, Vector3.Zero, get_shot_color(2));
                    }
                }

                //軌道計算
                for (int k = 0; k < ARM_MAX; k++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Vector3 P = arm_shot_pos[k, j];
                        P.Z = 0;
                        // Aims are reinitialised every frame during the hidden phase.
                        arm_shot_roll[k, j] = all_e.homing_EX(P, arm_shot_roll[k, j], target_pos, 0);
                    }
                }

                act_13_timer++;

                // Every 25 frames one volley fires from arm counter % 3, so the arm changes with
                // each volley. Three directions 120 degrees apart are given a shared random turn
                // of ±45 degrees.
                if (act_13_timer % 25 == 0)
                {
                    int rand2 = rnd.Next(-180, 181);

                    int rand3 = rnd.Next(0, 21);

                    float rand_roll = rnd.Next(-45, 46);

                    for (float i2 = -1; i2 < 2; i2++)
                    {
                        float way_roll = 120.0f * i2;

                        Vector3 P = new Vector3(0, 2.5f + 0, 0);
                        P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(180 + rand_roll + way_roll)));

                        //プレイヤーの手前から
                        for (int j = 0; j < 2; j++)
                        {
                            for (float i3 = -1; i3 < 2; i3++)
                            {
                                // For each direction and shoulder, three shots are offset by −1, 0
                                // and +1 times the 2.5-unit vector turned to that direction: 18
                                // shots per volley.
                                shot05.set_obj(arm_shot_pos[((int)act_13_counter) % 3, j] + (P * i3), new Vector3(0, 0.5f, 0), new Vector3(0, 0, 180 + rand_roll + way_roll), 2, 0,
                                    get_shot_color(((int)act_13_counter) % 3));
                            }
                        }
                    }

                    act_13_counter++;
                }

                // Rings spawn at counters 1, 10, 20, 30 and 35, and ring_counter keeps each one to
                // a single spawn. With the limit of 29 the hidden phase ends before counter 30, so
                // the last two rings appear only once dead_flg is non-zero.
                if (act_13_counter == 1 && act_13_ring_counter == 0)
                {
                    shot05.ring.set_obj(210, 20, 0.05f, new Vector3(0, 10, 0), new Vector3(0, 0, 0), new Vector3(25, 0, 180), new Vector3(0, 0, 0), get_shot_color(0));
                    act_13_ring_counter++;
                }
                if (act_13_counter == 10 && act_13_ring_counter == 1)
                {
                    shot05.ring.set_obj(210, 35, -0.01f, new Vector3(0, 10, 0), new Vector3(0, 0.1f, 0), new Vector3(30, 0, 90), new Vector3(0, 0, 0), get_shot_color(1));
                    shot05.ring.set_obj(210, 35, -0.01f, new Vector3(0, 10, 0), new Vector3(0, 0.1f, 0), new Vector3(30, 0, -90), new Vector3(0, 0, 0), get_shot_color(2));
                    act_13_ring_counter++;
                }

                if (act_13_counter == 20 && act_13_ring_counter == 2)
                {
                    shot05.ring.set_obj(240, 35, -0.1f, all_e.get_jiki_pos(), new Vector3(0, 0, 0), new Vector3(30, 0, 180), new Vector3(0, 0, 2), get_shot_color(0));
                    act_13_ring_counter++;
                }
                if (act_13_counter == 30 && act_13_ring_counter == 3)
                {
                    shot05.ring.set_obj(240, 35, 0.0f, new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(35, 0, 180), new Vector3(0, 0, 0), get_shot_color(1));
                    act_13_ring_counter++;
                }
                if (act_13_counter == 35 && act_13_ring_counter == 4)
                {
                    shot05.ring.set_obj(300, 30, -0.05f, all_e.get_jiki_pos(), new Vector3(0, 0, 0), new Vector3(25, 0, 180), new Vector3(0, 0, 2), get_shot_color(2));
                    act_13_ring_counter++;
                }
            }

            // Reappearing: the body eases to (0, 5, 0) at 5% per frame, and the opacity grows by
            // 0.02, reaching 1 in 50 frames and setting flg 2.
            if (act_13_counter >= ticks)
            {
                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.95f;
                gameObjects[i].Position += gameObjects[i].target_pos;

                body_alfa += 0.02f;
                if (body_alfa > 1)
                {
                    body_alfa = 1;
                    act_13_flg = 2;
                }

                gameObjects[i].set_hit_size(new Vector4(6.5f * body_alfa, 0, 0, 10520.7f));
            }

            roll_convert_set(i, R);

            // The attack ends only with flg 2 and |Z| below about 0.71 (Z² < 0.5). The full hitbox
            // of 6.5 is restored and the shared counters are cleared.
            if (act_13_counter > 0)
            {
                if (gameObjects[i].Position.Z * gameObjects[i].Position.Z < 0.5f)
                {
                    if (act_13_flg == 2)
                    {
                        gameObjects[i].Position.Z = 0;
                        gameObjects[i].action_flg = false;

                        act_13_counter = 0;
                        act_13_timer = 0;
                        act_13_flg = 0;
                        gameObjects[i].set_hit_size(new Vector4(6.5f, 0, 0, 10520.7f));
                    }
                }
            }
        }

        /// <summary>
        /// One color per arm index, also used for that arm's rings and muzzle glow; any other index
        /// returns white.
        /// </summary>
        private Vector4 get_shot_color(int num)
        {
            switch (num)
            {
                case 0:
                    return new Vector4(1.0f, 0.5f, 0.1f, 1);
                case 1:
                    return new Vector4(0.1f, 0.5f, 1.0f, 1);
                case 2:
                    return new Vector4(0.5f, 0.1f, 1.0f, 1);
                default:
                    return Vector4.One;
            }
        }

        /// <summary>
        /// Summoning attack. It fades out like action_7, releases enemy01 waves on a fixed
        /// schedule, and fades back in only after every summoned enemy is gone.
        /// </summary>
        private void action_8(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            if (act == 2)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 30);
                locked_time = 0;

                act_13_counter = 0;

                act_13_timer = 0;
                act_13_flg = 0;
                act_13_ring_counter = 0;
            }

            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.98f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                arm_shot_pos[0, j] = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j].Z = 0;
                arm_shot_pos[1, j] = arm[1].get_shol_pos(j);
                arm_shot_pos[1, j].Z = 0;
                arm_shot_pos[2, j] = arm[2].get_shol_pos(j);
                arm_shot_pos[2, j].Z = 0;
            }

            const int counter_timere = 90;
            if (act < counter_timere)
            {
                R += move_act_roll;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));

                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));

                shol_d_pos[0] = new Vector3(0, 0, 0);
                shol_d_pos[1] = new Vector3(0, -15.0f, 0);
                shol_d_pos[2] = new Vector3(0, -25.0f, 0);

                R -= new Vector3(0, 0, 180);

                R *= 0.95f;

                R += new Vector3(0, 0, 180);

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

            }

            if (act > counter_timere && act < counter_timere + 30)
            {
                wave_pow += 0.2f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.97f;
                wave_hz *= 0.97f;
            }

            if (act > counter_timere + ACT_MAX)
            {
                if (act_13_counter == 0)
                {
                    this.body_alfa *= 0.95f;
                    if (body_alfa < 0.75f)
                    {
                        gameObjects[i].target_pos = new Vector3(0, 5, -10);
                        gameObjects[i].set_hit_size(new Vector4(6.5f * body_alfa, 0, 0, 10520.7f));
                    }
                    if (body_alfa <= 0.1f)
                    {
                        gameObjects[i].set_hit_size(new Vector4(0, 0, 0, 10520.7f));
                        body_alfa = 0;

                        act_13_counter = 1;
                        act_13_flg = 1;
                    }
                }
            }

            // Seven spawn waves raise the counter from 1 to 8, which ends the spawning.
            int ticks = 8;

            if (act_13_counter > 0 && act_13_counter < ticks)
            {
                act_13_timer++;

                // Waves come at timer frames 60, 120, 240, 400, 460, 520 and 650, 14 enemies in
                // all.
                if (act_13_timer == 60)
                {
                    enemy01.set_obj(new Vector3(0, 0, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }
                if (act_13_timer == 60 * 2)
                {
                    enemy01.set_obj(new Vector3(30, 15, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(-30, 15, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }
                if (act_13_timer == 60 * 4)
                {
                    enemy01.set_obj(new Vector3(30, -15, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(-30, -15, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }
                if (act_13_timer == 60 * 6 + 40)
                {
                    enemy01.set_obj(new Vector3(0, 30, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(0, -30, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }
                if (act_13_timer == 60 * 7 + 40)
                {
                    enemy01.set_obj(new Vector3(30, 0, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(-30, 0, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }
                if (act_13_timer == 60 * 8 + 40)
                {
                    enemy01.set_obj(new Vector3(0, 0, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }

                if (act_13_timer == 60 * 10 + 50)
                {
                    enemy01.set_obj(new Vector3(0, 15, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(0, -15, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(15, 0, 0), Vector3.Zero, 3.5f, 0);
                    enemy01.set_obj(new Vector3(-15, 0, 0), Vector3.Zero, 3.5f, 0);

                    act_13_counter++;
                }

            }

            if (act_13_counter >= ticks)
            {
                // The body stays hidden, and cannot be damaged because of its low opacity, until
                // enemy01 reports no objects.
                if (enemy01.get_max() == 0)
                {

                    gameObjects[i].target_pos = new Vector3(0, 5, 0);
                    gameObjects[i].Position -= gameObjects[i].target_pos;
                    gameObjects[i].Position *= 0.95f;
                    gameObjects[i].Position += gameObjects[i].target_pos;

                    body_alfa += 0.02f;
                    if (body_alfa > 1)
                    {
                        body_alfa = 1;
                        act_13_flg = 2;
                    }

                    gameObjects[i].set_hit_size(new Vector4(6.5f * body_alfa, 0, 0, 10520.7f));
                }
            }

            roll_convert_set(i, R);

            // Same ending rule as action_7: fully visible, near Z 0, with the hitbox restored.
            if (act_13_counter > 0)
            {
                if (gameObjects[i].Position.Z * gameObjects[i].Position.Z < 0.5f)
                {
                    if (act_13_flg == 2)
                    {
                        gameObjects[i].Position.Z = 0;
                        gameObjects[i].action_flg = false;

                        act_13_counter = 0;
                        act_13_timer = 0;
                        act_13_flg = 0;
                        gameObjects[i].set_hit_size(new Vector4(6.5f, 0, 0, 10520.7f));
                    }
                }
            }
        }

        /// <summary>
        /// Half-HP transition. The body is invulnerable, all bullets are cleared, and it explodes
        /// and drops items for six seconds' worth of frames. It then forces mode 4 with dead_flg 2.
        /// </summary>
        private void action_98(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // Keeping dead_timer non-zero blocks damage and pauses limit_timer for the whole
            // transition.
            gameObjects[i].dead_timer++;

            gameObjects[i].Position *= 0.995f;

            if (act == 5)
            {
                // At act 5, every shot group and summoned enemy is cleared.
                void_shots(i);
            }

            if (body_alfa < 1.0f)
            {
                body_alfa += 0.05f;
            }
            else
            {
                body_alfa = 1.0f;
            }

            if (act < 10)
            {
                wave_pow += 0.5f;
                wave_hz += 1.0f;
            }
            else
            {
                wave_pow *= 0.985f;
                wave_hz *= 0.985f;
            }


            // For 360 frames, every 5 frames, items and an explosion appear at a random point
            // within 6 units of the body.
            if (act < 60 * 6)
            {
                if (act % 5 == 0)
                {
                    // The angle (NextDouble − 0.5) × 360 spans −180 to 180 degrees.
                    Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 6.0f), 0);
                    P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));

                    all_e.item.set_obj(gameObjects[i].Position + P, 3, def_color * 1.5f, 2.0f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1));

                    all_e.se.play_se_bom(4);
                }

                R.X += 0.2f;
                R.Y -= 0.15f;
            }
            else
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);
            }

            // A voice plays at act 420.
            if (act == 60 * 7)
            {
                all_e.se.play_se_voice(6);
            }

            // After act 480 the second phase starts. dead_flg 2 arms the final HP check,
            // dead_timer 0 makes the body vulnerable, and mode 4 is set directly; with dead_flg
            // non-zero, mode 4 runs action_24.
            if (act > 60 * 8)
            {
                R = new Vector3(0, 0, 180);

                this.move_act_roll = Vector3.Zero;

                gameObjects[i].dead_flg = 2;

                gameObjects[i].dead_timer = 0;
                // action_flg true skips chose_act for this switch, so act_counter[4] is
                // incremented here.
                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 4;

                act_counter[4]++;
                gameObjects[i].action_timer = 0;

                this.act_mode_flg = gameObjects[i].action_mode;
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Defeat sequence. For 600 frames the body explodes and drops items at three different
        /// rates; then it sets dead_flg 4 and removes every arm and wing.
        /// </summary>
        private void action_99(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // A non-zero dead_timer keeps hits and limit_timer frozen.
            gameObjects[i].dead_timer++;

            gameObjects[i].Position *= 0.99f;

            if (act == 5)
            {
                void_shots(i);
            }

            if (body_alfa < 1.0f)
            {
                body_alfa += 0.05f;
            }
            else
            {
                body_alfa = 1.0f;
            }

            if (act < 60 * 2)
            {
                wave_pow += 0.05f;
                wave_hz += 0.05f;
            }
            else
            {
                wave_pow *= 0.998f;
                wave_hz *= 0.998f;
            }


            // Small drops come every 8 frames, big drops with a larger blast every 30, and extra
            // blasts every 50.
            if (act < 60 * 10)
            {
                if (act % 8 == 0)
                {
                    Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 8.0f), 0);
                    P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));

                    all_e.item.set_obj(gameObjects[i].Position + P, 2, def_color * 1.5f, 2.0f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1));

                    all_e.se.play_se_bom(4);
                }

                if (act % 30 == 0)
                {
                    Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 10.0f), 0);
                    P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));


                    all_e.item.set_obj(gameObjects[i].Position + P, 10, def_color * 1.5f, 2.0f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 5, 3, new Vector4(1.0f, 0.4f, 0.1f, 1));

                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + P, 30, 2, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                if (act % 50 == 0)
                {
                    Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 8.0f), 0);
                    P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));

                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + P, 10, 5, 0.75f, def_color);
                    all_e.se.play_se_shot(5);
                }

                R.X -= 0.12f;
                R.Y += 0.08f;
            }

            // Once act passes 600, a text effect appears, dead_flg becomes 4 and the parts are
            // removed.
            if (act > 60 * 10)
            {
                all_e.inte.set_text_flg(120, gameObjects[i].Position, 1, 40, true, new Vector4(0.1f, 0.9f, 0.9f, 1.0f));
                gameObjects[i].dead_flg = 4;

                for (int j = 0; j < ARM_MAX; j++)
                {
                    arm[j].void_part();
                }
                for (int j = 0; j < WIN_MAX; j++)
                {
                    wing[j].void_part();
                }
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Large eye flash at head_pos: two rings and one light.
        /// </summary>
        private void light_eye()
        {
            all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 5, -0.4f, Vector3.Zero, def_color * 1.5f);

            all_e.bom_ef_3_enemy.set_obj(head_pos, 30, 3.5f, 1.0f, new Vector4(1.0f, 0.2f, 0.1f, 1));
            all_e.bom_ef_3_enemy.set_obj(head_pos, 30, 5, 1.0f, new Vector4(1.0f, 0.2f, 0.1f, 1));

            // A count of 1 makes the loop run once.
            const int r = 1;
            for (float i = 0; i < r; i++)
            {
                float size = 15;
                all_e.light_01.set_obj(head_pos, 7, new Vector3(0, 0, 0), new Vector3(0, 0, 90), Vector3.Zero, size, 2.5f, new Vector4(1.5f, 0.3f, 0.1f, 0.9f));
            }

        }

        /// <summary>
        /// Smaller flash, called every other frame while a laser window is open.
        /// </summary>
        private void light_eye_2()
        {
            all_e.bom_ef_3_enemy.set_obj(head_pos, 3, 3.5f, 1.0f, new Vector4(1.0f, 0.2f, 0.1f, 1));
            all_e.bom_ef_3_enemy.set_obj(head_pos, 3, 5, 1.0f, new Vector4(1.0f, 0.2f, 0.1f, 1));
        }

        /// <summary>
        /// Clears the bullets of every shot group and the summoned enemies.
        /// </summary>
        private void void_shots(int i)
        {
            shot01.void_shot();
            shot02.void_shot();
            shot03.void_shot();
            shot04.void_shot();
            shot05.void_shot();
            shot06.void_shot();
            shot07.void_shot();
            enemy01.void_shot();
        }

        /// <summary>
        /// Picks the next attack from the least-used enabled modes. It finds the smallest count
        /// that is not −1, collects every mode with that count, and picks one at random. For
        /// example, counts 2, 1, 3, 1 for modes 2 to 5 give the candidates 3 and 5. If no mode is
        /// enabled it returns 4.
        /// </summary>
        private int chose_act(int old_act)
        {
            int[] rand_value = new int[ACT_MAX];
            for (int i = 0; i < ACT_MAX; i++)
            {
                rand_value[i] = -1;
            }

            // Starts above any real count, so the first enabled count replaces it.
            int old_act_count = 99999;

            for (int i = 0; i < ACT_MAX; i++)
            {
                if (act_counter[i] < old_act_count)
                {
                    if (act_counter[i] > -1)
                    {
                        old_act_count = act_counter[i];
                    }
                }
            }

            int j = 0;

            // Every enabled mode whose count equals the minimum becomes a candidate.
            for (int i = 0; i < ACT_MAX; i++)
            {
                if (act_counter[i] <= old_act_count)
                {
                    if (act_counter[i] > -1)
                    {
                        for (int k = 0; k < ACT_MAX; k++)
                        {
                            // Each candidate goes into the first free slot, and setting k to
                            // ACT_MAX stops the inner loop; j counts the candidates.
                            if (rand_value[k] == -1)
                            {
                                rand_value[k] = i;
                                k = ACT_MAX;
                                j++;
                            }
                        }
                    }
                }
            }

            if (j > 0)
            {
                int rand = rnd.Next(0, j);

                // There is only one retry. With a single candidate, or an unlucky second roll, the
                // previous mode is returned again.
                if (old_act == rand_value[rand])
                {
                    rand = rnd.Next(0, j);
                }

                return rand_value[rand];
            }
            else
            {
                return 4;
            }
        }

        /// <summary>
        /// Per-update driver. It advances timers, then for each live body runs lock-on, HP checks,
        /// attack selection, the current action, and the placement of arms, wings and tail.
        /// Destroyed bodies pay out their score and are removed.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            // Both timers wrap by subtracting 360, so they stay in 0..360.
            this.wave_timer += 4.0f;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            tex_timer += 0.5f;
            if (tex_timer > 360)
            {
                tex_timer -= 360;
            }

            // Color eases 3% per update toward its target.
            this.add_color -= target_add_color;
            this.add_color *= 0.97f;
            this.add_color += target_add_color;

            // i advances only in the surviving branch. After void_obj the same index is examined
            // again.
            for (int i = 0; i < gameObjectCount; )
            {
                // A true result from Update keeps the object; false sends it to the destruction
                // branch.
                if (gameObjects[i].Update(lost_range * 10, this.eye))
                {
                    // Player motion is smoothed every update so the phase-1 marker can lead the
                    // player.
                    jiki_move_vect *= 0.9f;
                    jiki_move_vect += all_e.get_jiki_pos() - old_jiki_pos;
                    old_jiki_pos = all_e.get_jiki_pos();

                    if (lock_on_flg > 0)
                    {
                        Vector4 COL = new Vector4(2.0f, 0.5f, 0.1f, 1);
                        Vector4 BCOL = new Vector4(0.4f, 0.15f, 0f, 1);
                        int ct = 20;

                        if (lock_on_flg == 1)
                        {
                            // Phase 1 charges the marker by 10 per update, reaching full charge in
                            // 10 updates.
                            lock_timer += 10;
                            if (lock_timer > 100)
                            {
                                lock_timer = 100;
                            }

                            // The marker eases 30% per update toward the player's predicted spot,
                            // the current position plus 3.5 times the smoothed motion.
                            marker_pos -= all_e.get_jiki_pos() + (jiki_move_vect * 3.5f);
                            marker_pos *= 0.7f;
                            marker_pos += all_e.get_jiki_pos() + (jiki_move_vect * 3.5f);

                            ct = 8;
                            float d = lock_timer / 100.0f;

                            // Ring sizes scale with the charge d: the first ring spans 2.5 to 5
                            // units and its spin goes from 45 to 135 degrees. These rings live 8
                            // frames.
                            ef2.set_obj(0, ct, 5 * (0.5f + (d * 0.5f)), marker_pos, Vector3.Zero, new Vector3(0, 0, 45 + (90 * d)), new Vector3(0, 0, 0), COL);
                            ef2.set_obj(0, ct, 6 * (0.7f + (d * 0.3f)), marker_pos, Vector3.Zero, new Vector3(0, 0, -45 + (90 * d)), new Vector3(0, 0, 0), COL);

                            this.laser_light_color -= BCOL * 0.1f;
                            this.laser_light_color *= 0.93f;
                            this.laser_light_color += BCOL * 0.1f;
                        }
                        else
                        {
                            // During firing the marker follows the actual player at only 2% per
                            // update, so it trails a moving player.
                            marker_pos -= all_e.get_jiki_pos();
                            marker_pos *= 0.98f;
                            marker_pos += all_e.get_jiki_pos();

                            this.laser_light_color -= BCOL * 0.3f;
                            this.laser_light_color *= 0.985f;
                            this.laser_light_color += BCOL * 0.3f;

                            // Firing drains the charge, and the extra rings below shrink or grow
                            // with it.
                            lock_timer -= 10;
                            if (lock_timer < 0)
                            {
                                lock_timer = 0;
                            }

                            ct = 2;
                            float d = lock_timer / 100.0f;

                            ef2.set_obj(0, ct, 5 * (0.5f + (d * 0.5f)), marker_pos, Vector3.Zero, new Vector3(0, 0, 45 + (90 * d)), new Vector3(0, 0, 0), COL);
                            ef2.set_obj(0, ct, 6 * (0.7f + (d * 0.3f)), marker_pos, Vector3.Zero, new Vector3(0, 0, -45 + (90 * d)), new Vector3(0, 0, 0), COL);

                            ef2.set_obj(0, ct, 12 * d, marker_pos, Vector3.Zero, new Vector3(0, 0, -45 + (180 * d)), new Vector3(0, 0, 0), COL);
                            ef2.set_obj(0, ct, 14 * (1 - d), marker_pos, Vector3.Zero, new Vector3(0, 0, -45 + (180 * d)), new Vector3(0, 0, 0), COL);
                            ef2.set_obj(0, ct, 15 * (1 - d), marker_pos, Vector3.Zero, new Vector3(0, 0, 45 + (180 * d)), new Vector3(0, 0, 0), COL);
                        }
                    }
                    else
                    {
                        // Only phase 0 fades the light, which leaves −1 to action_25.
                        if (lock_on_flg == 0)
                        {
                            this.laser_light_color *= 0.9f;
                        }
                        
                        lock_timer -= 5;
                        if (lock_timer < 0)
                        {
                            lock_timer = 0;
                        }

                        // When not locked, the marker drifts back to the body at 15% per update
                        // and stays on Z 0.
                        marker_pos -= gameObjects[i].Position;
                        marker_pos *= 0.85f;
                        marker_pos += gameObjects[i].Position;
                        marker_pos.Z = 0;
                    }

                    // Every arm and wing receives the same light.
                    for (int j = 0; j < ARM_MAX; j++)
                    {
                        arm[j].set_laser_light(this.laser_light_pos, this.laser_light_color);
                    }
                    for (int j = 0; j < WIN_MAX; j++)
                    {
                        wing[j].set_laser_light(this.laser_light_pos, this.laser_light_color);
                    }

                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // The first drop below half HP clamps HP at 25000, clears the lock and starts
                    // mode 98. This is checked only while dead_flg is 0, so it happens once.
                    if (gameObjects[i].dead_flg == 0)
                    {
                        if (gameObjects[i].HP < HP_def * 0.5f)
                        {
                            gameObjects[i].HP = HP_def * 0.5f;
                            gameObjects[i].dead_flg = 1;

                            gameObjects[i].action_mode = 98;
                            gameObjects[i].action_flg = true;
                            gameObjects[i].action_timer = 0;

                            this.lock_on_flg = 0;

                            enemy01.set_boss_mode(1);
                        }
                    }

                    // dead_flg 2 is set only by action_98, so the final HP check waits for the
                    // transition to finish.
                    if (gameObjects[i].dead_flg == 2)
                    {
                        if (gameObjects[i].HP < 0)
                        {
                            gameObjects[i].dead_flg = 3;

                            gameObjects[i].action_mode = 99;
                            gameObjects[i].action_flg = true;
                            gameObjects[i].action_timer = 0;

                            this.lock_on_flg = 0;
                        }
                    }

                    //action change
                    if (gameObjects[i].action_flg == false)
                    {
                        // Both dead_flg cases choose the same way; which variant runs is decided
                        // at dispatch.
                        if (gameObjects[i].dead_flg == 0)
                        {
                            gameObjects[i].action_mode = chose_act(this.act_mode_flg);
                        }
                        else if (gameObjects[i].dead_flg > 0)
                        {
                            gameObjects[i].action_mode = chose_act(this.act_mode_flg);
                        }

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                        this.act_mode_flg = gameObjects[i].action_mode;

                        // Counts only modes 1 to 9. The forced modes 98 and 99 and mode 0 are left
                        // out.
                        if (act_mode_flg < ACT_MAX)
                        {
                            if (act_mode_flg > 0)
                            {
                                act_counter[act_mode_flg]++;
                            }
                        }
                    }

                    float act = gameObjects[i].action_timer;

                    // Dispatches by action_mode. Modes 4 and 5 switch to action_24 and action_25
                    // once dead_flg is non-zero, and other modes run no action.
                    if (gameObjects[i].action_mode == 0)
                    {
                        action_0(i, act);
                    }
                    else if (gameObjects[i].action_mode == 2)
                    {
                        action_2(i, act);
                    }
                    else if (gameObjects[i].action_mode == 3)
                    {
                        action_3(i, act);
                    }
                    else if (gameObjects[i].action_mode == 4)
                    {
                        if (gameObjects[i].dead_flg == 0)
                        {
                            action_4(i, act);
                        }
                        else
                        {
                            action_24(i, act);
                        }
                    }
                    else if (gameObjects[i].action_mode == 5)
                    {
                        if (gameObjects[i].dead_flg == 0)
                        {
                            action_5(i, act);
                        }
                        else
                        {
                            action_25(i, act);
                        }
                    }
                    else if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, act);
                    }
                    else if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, act);
                    }
                    else if (gameObjects[i].action_mode == 8)
                    {
                        action_8(i, act);
                    }
                    else if (gameObjects[i].action_mode == 98)
                    {
                        action_98(i, act);
                    }
                    else if (gameObjects[i].action_mode == 99)
                    {
                        action_99(i, act);
                    }

                    // Arms and wings receive the body rotation in degrees.
                    Vector3 R = new Vector3();
                    R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
                    R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
                    R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

                    // Shoulder offsets turn by body X, then body Z, the same order used for wings
                    // and the tail.
                    Vector3 shot_d_pos_0 = shol_d_pos[0];
                    shot_d_pos_0 = Vector3.Transform(shot_d_pos_0, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    shot_d_pos_0 = Vector3.Transform(shot_d_pos_0, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 shot_d_pos_1 = shol_d_pos[1];
                    shot_d_pos_1 = Vector3.Transform(shot_d_pos_1, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    shot_d_pos_1 = Vector3.Transform(shot_d_pos_1, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 shot_d_pos_2 = shol_d_pos[2];
                    shot_d_pos_2 = Vector3.Transform(shot_d_pos_2, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    shot_d_pos_2 = Vector3.Transform(shot_d_pos_2, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    // Arm 0 gets the body position as its reference; arms 1 and 2 get their own
                    // shoulder point.
                    for (int j = 0; j < 2; j++)
                    {
                        arm[0].set_target_shol_state(j, gameObjects[i].Position + shot_d_pos_0, Vector3.Zero);
                        arm[0].set_jiki_state(gameObjects[i].Position, R);

                        arm[1].set_target_shol_state(j, gameObjects[i].Position + shot_d_pos_1, Vector3.Zero);
                        arm[1].set_jiki_state(gameObjects[i].Position + shot_d_pos_1, R);

                        arm[2].set_target_shol_state(j, gameObjects[i].Position + shot_d_pos_2, Vector3.Zero);
                        arm[2].set_jiki_state(gameObjects[i].Position + shot_d_pos_2, R);
                    }

                    // Wing mounts follow the same rotation as the shoulders.
                    Vector3 wing_d_pos_0 = wing_d_pos[0];
                    wing_d_pos_0 = Vector3.Transform(wing_d_pos_0, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    wing_d_pos_0 = Vector3.Transform(wing_d_pos_0, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 wing_d_pos_1 = wing_d_pos[1];
                    wing_d_pos_1 = Vector3.Transform(wing_d_pos_1, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    wing_d_pos_1 = Vector3.Transform(wing_d_pos_1, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 wing_d_pos_2 = wing_d_pos[2];
                    wing_d_pos_2 = Vector3.Transform(wing_d_pos_2, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    wing_d_pos_2 = Vector3.Transform(wing_d_pos_2, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    for (int j = 0; j < 2; j++)
                    {
                        wing[0].set_target_shol_state(j, gameObjects[i].Position + wing_d_pos_0, Vector3.Zero);
                        wing[0].set_jiki_state(gameObjects[i].Position, R);

                        wing[1].set_target_shol_state(j, gameObjects[i].Position + wing_d_pos_1, Vector3.Zero);
                        wing[1].set_jiki_state(gameObjects[i].Position + wing_d_pos_1, R);

                        wing[2].set_target_shol_state(j, gameObjects[i].Position + wing_d_pos_2, Vector3.Zero);
                        wing[2].set_jiki_state(gameObjects[i].Position + wing_d_pos_2, R);
                    }

                    Vector3 body_roll_buf = roll_convert_deg(i);

                    // The first tail segment hangs 25 units down local Y, turned with the body.
                    Vector3 teil_pos_def_buf = teil_pos_def;        
                    teil_pos_def_buf = Vector3.Transform(teil_pos_def_buf, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    teil_pos_def_buf = Vector3.Transform(teil_pos_def_buf, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    teil_pos = gameObjects[i].Position + teil_pos_def_buf;


                    // Keeps the lagged angle within 180 degrees of the body, so the ease takes the
                    // short way. For example, body Z 10 and tail Z 350 differ by −340, so the tail
                    // is moved to −10 and eases 20 degrees instead of 340.
                    float roll_d = body_roll_buf.Z - teil_roll.Z;
                    if (roll_d > 180)
                    {
                        teil_roll.Z += 360;
                    }
                    if (roll_d < -180)
                    {
                        teil_roll.Z -= 360;
                    }
                    // The tail follows the body by 5% per update.
                    teil_roll -= body_roll_buf;                    
                    teil_roll *= 0.95f;
                    teil_roll += body_roll_buf;


                    // The second segment hangs from the first, turned by the lagged tail rotation
                    // in degrees.
                    teil_pos_def_buf = teil_pos_def_2;
                    teil_pos_def_buf = Vector3.Transform(teil_pos_def_buf, Matrix.CreateRotationX(MathHelper.ToRadians(teil_roll.X)));
                    teil_pos_def_buf = Vector3.Transform(teil_pos_def_buf, Matrix.CreateRotationZ(MathHelper.ToRadians(teil_roll.Z)));

                    this.teil_pos_2 = teil_pos + teil_pos_def_buf;

                    // The same wrap-and-ease makes the second segment trail the first.
                    roll_d = teil_roll.Z - teil_roll_2.Z;
                    if (roll_d > 180)
                    {
                        teil_roll_2.Z += 360;
                    }
                    if (roll_d < -180)
                    {
                        teil_roll_2.Z -= 360;
                    }
                    teil_roll_2 -= teil_roll;
                    teil_roll_2 *= 0.95f;
                    teil_roll_2 += teil_roll;


                    //アームまわりのエフェクト
                    for (int j = 0; j < ARM_MAX; j++)
                    {
                        // Opacity and wave settings are copied to every part, so the parts fade
                        // and ripple with the body.
                        arm[j].set_body_alfa(this.body_alfa, wave_pow, wave_hz);
                    }

                    for (int j = 0; j < WIN_MAX; j++)
                    {
                        wing[j].set_body_alfa(this.body_alfa, wave_pow, wave_hz);
                    }

                    //リング追従
                    shot05.ring.set_target_pos(all_e.get_jiki_pos());

                    //タイマー
                    if (gameObjects[i].dead_timer == 0)
                    {
                        // The limit timer runs only while the body takes damage.
                        limit_timer--;
                    }

                    //ショットリミットタイマーセット
                    shot01.set_limit_timer(limit_timer);
                    // Every shot group receives the current limit timer.
                    shot02.set_limit_timer(limit_timer);
                    shot03.set_limit_timer(limit_timer);
                    shot04.set_limit_timer(limit_timer);
                    shot05.set_limit_timer(limit_timer);
                    shot06.set_limit_timer(limit_timer);
                    shot07.set_limit_timer(limit_timer);
                    enemy01.set_limit_timer(limit_timer);

                    i++;
                }
                else
                {
                    // Destroyed body: explosion, 108 items, 50000 points and a sound, then
                    // void_obj.
                    set_bom(i);

                    all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180);
                    all_e.add_score(50000);

                    all_e.se.play_se_bom(1);

                    void_obj(i);
                }
            }

            // Shrinks the live count when the target count is lower.
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }
        }

        /// <summary>
        /// Motion blend from 0 to 100: a value of 1 raises it by 4 per call, reaching 100 in 25
        /// calls; any other value lowers it by 2.
        /// </summary>
        private void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 4;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0)
                {
                    gameObjects[i].shot_motion -= 2;
                }
                else
                {
                    gameObjects[i].shot_motion = 0;
                }
            }
        }

        /// <summary>
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                {
                    gameObjects[i].back_motion += 4;
                }
                else
                {
                    gameObjects[i].back_motion = 100;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0)
                {
                    gameObjects[i].back_motion -= 2;
                }
                else
                {
                    gameObjects[i].back_motion = 0;
                }
            }
        }

        /// <summary>
        /// Adds a large orange blast to the base explosion.
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }

        public override void set_obj(Vector3 P, int act)
        {
            // Spawns a body only while there is room below targetObjectCount.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 V = new Vector3(0, 0.23f, 0);
                Vector4 roll = new Vector4(0, 0, 180, 0);
                // Random Z spin in −2.5..2.5.
                Vector3 spd = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);

                gameObjects[gameObjectCount++].set_obj(P, 6, V, roll, spd, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), ID_count);

                // IDs cycle through 0..29.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                // The caller's act becomes the first action mode.
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(6.5f, 0, 0, 10520.7f));

                // dead_timer 1 keeps the new body invulnerable with the limit timer paused until
                // an action zeroes it, which action_0 does at its end.
                gameObjects[gameObjectCount - 1].dead_timer = 1;

                // Every arm and wing attaches at the new body's position.
                arm[0].set_obj(gameObjects[gameObjectCount - 1].Position, 0);
                arm[1].set_obj(gameObjects[gameObjectCount - 1].Position, 0);
                arm[2].set_obj(gameObjects[gameObjectCount - 1].Position, 0);

                wing[0].set_obj(gameObjects[gameObjectCount - 1].Position, 0);
                // The wings get 60 and 120 as their second argument.
                wing[1].set_obj(gameObjects[gameObjectCount - 1].Position, 60);
                wing[2].set_obj(gameObjects[gameObjectCount - 1].Position, 120);
            }
        }

        /// <summary>
        /// Sums what every shot group returns for the given position, size and value. Four groups
        /// use the hit_check_damage_sord variant.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage_1 = 0;

            damage_1 += shot01.hit_check_damage(P, H, D);
            damage_1 += shot02.hit_check_damage_sord(P, H, D);
            damage_1 += shot03.hit_check_damage(P, H, D);
            damage_1 += shot04.hit_check_damage_sord(P, H, D);
            damage_1 += shot05.hit_check_damage(P, H, D);
            damage_1 += shot06.hit_check_damage_sord(P, H, D);
            damage_1 += shot07.hit_check_damage_sord(P, H, D);
            damage_1 += enemy01.hit_check_damage(P, H, D);

            return damage_1;
        }

        /// <summary>
        /// Hard mode raises the first component from 0.7 to 0.8.
        /// </summary>
        public override Vector4 get_resist(int i)
        {
            if (all_e.get_hard() == 1)
            {
                return new Vector4(0.8f, 0.9f, 0.2f, 1);
            }
            else
            {
                return new Vector4(0.7f, 0.9f, 0.2f, 1);
            }
        }

        /// <summary>
        /// Scales a normal hit: zero while opacity is below 0.25, then × 0.4, × 0.85 when the
        /// render offset Z is below −15, and × 0.15 applied only while dead_timer is 0. For
        /// example, 100 becomes 40, then 34, and removes 5.1 HP.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            if (body_alfa < 0.25f)
            {
                d = 0;
            }

            d *= 0.4f;

            if (body_pos.Z < -15)
            {
                d *= 0.85f;
            }

            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
            }
        }

        /// <summary>
        /// Same rule as hit_damage with a base factor of 0.3. For example, 100 becomes 30, then
        /// 25.5, and removes 3.825 HP.
        /// </summary>
        public override void hit_bom_damage(int i, float d)
        {
            if (body_alfa < 0.25f)
            {
                d = 0;
            }

            d *= 0.3f;

            if (body_pos.Z < -15)
            {
                d *= 0.85f;
            }

            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
            }
        }
        public override int get_shot_type()
        {
            return 4;
        }
        /// <summary>
        /// Shot group mapping shared by every get_shot_* method and hit_shot_damage: 0 is shot01, 1
        /// is shot03, 2 is shot05 and 3 is enemy01. Other numbers return zero values.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)//1
            {
                return shot01.get_max();
            }
            else if (sn == 1)//1
            {
                return shot03.get_max();
            }
            else if (sn == 2)//3
            {
                return shot05.get_max();
            }
            else if (sn == 3)//3
            {
                return enemy01.get_max();
            }

            return 0;
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)//1
            {
                return shot01.get_pos(i);
            }
            else if (sn == 1)//1
            {
                return shot03.get_pos(i);
            }
            else if (sn == 2)//3
            {
                return shot05.get_pos(i);
            }
            else if (sn == 3)//3
            {
                return enemy01.get_pos(i);
            }
            return Vector3.Zero;
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)//1
            {
                return shot01.get_hit_size(i);
            }
            else if (sn == 1)//1
            {
                return shot03.get_hit_size(i);
            }
            else if (sn == 2)//3
            {
                return shot05.get_hit_size(i);
            }
            else if (sn == 3)//3
            {
                return enemy01.get_hit_size(i);
            }
            return Vector4.Zero;
        }

        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)//1
            {
                return shot01.get_damage(i);
            }
            else if (sn == 1)//1
            {
                return shot03.get_damage(i);
            }
            else if (sn == 2)//3
            {
                return shot05.get_damage(i);
            }
            else if (sn == 3)//3
            {
                return enemy01.get_damage(i);
            }

            return 0;
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)//1
            {
                shot01.set_damage(i, D);
            }
            else if (sn == 1)//1
            {
                shot03.set_damage(i, D);
            }
            else if (sn == 2)//3
            {
                shot05.set_damage(i, D);
            }
            else if (sn == 3)//3
            {
                enemy01.set_damage(i, D);
            }
        }

        /// <summary>
        /// Forwards the lock request to the summoned enemies.
        /// </summary>
        public override void set_ID_pos_shot()
        {
            enemy01.set_lock();
        }

        /// <summary>
        /// The boss jams locks while its opacity is below 0.5, which includes the hidden phases of
        /// action_7 and action_8.
        /// </summary>
        public override bool lock_jammer(int i)
        {
            if (body_alfa < 0.5f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws each model part with one shader pass per batch of instances. Parts 3 and 4 use the
        /// tail transforms, and every other part uses the body position plus body_pos with the body
        /// rotation.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // The blend state is saved here and restored after drawing, because each batch changes
            // it.
            Blend tmp = this.GraphicsDevice.RenderState.DestinationBlend;

            for (int k = 0; k < M_MAX; k++)
            {//モデルの種類ごとに

                // C counts parts within the current model; MODE picks the shader technique.
                int C = 0;
                int MODE = 0;
                foreach (InstancedModelPart part in this.instancedModel[k].ModelParts)
                {//１つのモデル*（テクスチャセットにより増殖する回数分）

                    // Parameter arrays only grow, so they fit the largest part seen so far.
                    if ((this.instanceParam0.Length < part.MaxInstances))
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }


                    Effect effect = part.Effect;
                    float body_f = 1;


                    // Parts 0 and 1 use technique mode 2 and the rest use mode 3.
                    if (C == 0 || C == 1)
                    {
                        MODE = 2;
                    }
                    else
                    {
                        MODE = 3;
                    }

                    
                    // Shared per-part parameters: the timers are converted from degrees, and the
                    // light and opacity come from the fields set during update.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(this.tex_timer));
                    effect.Parameters["timer_2"].SetValue(MathHelper.ToRadians(this.wave_timer));
                    effect.Parameters["wave_pow"].SetValue(wave_pow);
                    effect.Parameters["wave_hz"].SetValue(wave_hz);

                    effect.Parameters["add_color"].SetValue(add_color);

                    effect.Parameters["add_light_color"].SetValue(laser_light_color);
                    effect.Parameters["add_light_pos"].SetValue(laser_light_pos);

                    effect.Parameters["alfa"].SetValue(body_alfa);

                    //Begin
                    part.Begin_tec(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos(), MODE);

                    //インスタンス数ごとに描画
                    for (int i = 0; i < this.gameObjectCount; )
                    {
                        // Batches hold at most MaxInstances; the inner loop advances i, which
                        // moves the outer loop on.
                        int instanceCount = Math.Min(this.gameObjectCount - i, part.MaxInstances);
                        int parameterIndex = 0;

                        for (int j = 0; j < instanceCount; j++, parameterIndex++, i++)
                        {
                            // Tail parts ignore the object position and use the tail transforms,
                            // whose rotations are converted from degrees here.
                            if (C == 3)
                            {
                                instanceParam0[parameterIndex].X = teil_pos.X;
                                instanceParam0[parameterIndex].Y = teil_pos.Y;
                                instanceParam0[parameterIndex].Z = teil_pos.Z;
                                instanceParam0[parameterIndex].W = gameObjects[i].Scale * body_f;

                                instanceParam1[parameterIndex].X = MathHelper.ToRadians(teil_roll.X);
                                instanceParam1[parameterIndex].Y = MathHelper.ToRadians(teil_roll.Y);
                                instanceParam1[parameterIndex].Z = MathHelper.ToRadians(teil_roll.Z);
                                instanceParam1[parameterIndex].W = gameObjects[i].Rotation;
                            }
                            else if (C == 4)
                            {
                                instanceParam0[parameterIndex].X = this.teil_pos_2.X;
                                instanceParam0[parameterIndex].Y = this.teil_pos_2.Y;
                                instanceParam0[parameterIndex].Z = this.teil_pos_2.Z;
                                instanceParam0[parameterIndex].W = gameObjects[i].Scale * body_f;

                                instanceParam1[parameterIndex].X = MathHelper.ToRadians(this.teil_roll_2.X);
                                instanceParam1[parameterIndex].Y = MathHelper.ToRadians(this.teil_roll_2.Y);
                                instanceParam1[parameterIndex].Z = MathHelper.ToRadians(this.teil_roll_2.Z);
                                instanceParam1[parameterIndex].W = gameObjects[i].Rotation;
                            }
                            else
                            {
                                // The body is drawn at its position plus the render offset, so
                                // body_pos moves the model without moving the hit position.
                                instanceParam0[parameterIndex].X = gameObjects[i].Position.X + this.body_pos.X;
                                instanceParam0[parameterIndex].Y = gameObjects[i].Position.Y + this.body_pos.Y;
                                instanceParam0[parameterIndex].Z = gameObjects[i].Position.Z + this.body_pos.Z;
                                instanceParam0[parameterIndex].W = gameObjects[i].Scale * body_f;

                                instanceParam1[parameterIndex].X = gameObjects[i].RotateAxis.X;
                                instanceParam1[parameterIndex].Y = gameObjects[i].RotateAxis.Y;
                                instanceParam1[parameterIndex].Z = gameObjects[i].RotateAxis.Z;
                                instanceParam1[parameterIndex].W = gameObjects[i].Rotation;
                            }

                            instanceParam2[parameterIndex].X = gameObjects[i].color.X;
                            instanceParam2[parameterIndex].Y = gameObjects[i].color.Y;
                            instanceParam2[parameterIndex].Z = gameObjects[i].color.Z;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);

                        // Blending is set to inverse source alpha for every batch, so body_alfa
                        // controls transparency.
                        this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                        effect.CommitChanges();
                        part.Draw(instanceCount);
                    }

                    //End
                    part.End_tec(MODE);
                    C++;
                }
            }

            // The saved blend state is restored for the components drawn after this one.
            this.GraphicsDevice.RenderState.DestinationBlend = tmp;
        }
    }
}
