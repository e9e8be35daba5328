/*
 * Drives a three-armed boss through a frame-by-frame state machine that moves its body, poses its
 * arms, aims a drill head and fires six shot groups. UpdateGameObjects runs once per frame. It
 * reports HP to the HUD and moves to a second phase when HP drops below half, then to a death
 * sequence when HP falls below zero. Whenever the current attack clears action_flg, it asks
 * chose_act for a new one, then calls the matching action method with the frame counter
 * action_timer. The action methods share fields such as the shoulder offsets, head angles, muzzle
 * positions and body_pos, which UpdateGameObjects passes to the arms and the drawing pass turns
 * into per-instance shader data. Damage from hit_damage and hit_bom_damage only lands while the
 * body's dead_timer is zero.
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
/************************************************************/
namespace jalvaNex
{
    /// <summary>
    /// The boss body lives in the inherited gameObjects array. This class creates, steers and
    /// disposes three boss_05_arm components and six shot components, so each frame it must keep
    /// them in step with the body's pose.
    /// </summary>
    class boss_05 : BOSS_01_INC
    {
        /// <summary>
        /// Passed to the base constructor as the model count; the constructor fills only
        /// mod_name[0].
        /// </summary>
        const int MOD_MAX = 1;
        const int s1_max = 2;
        const int ARM_MAX = 3; // 腕の数
        const int ACT_MAX = 10; // 動作数

        /// <summary>
        /// Each shot group is its own game component. The action methods choose which group fires,
        /// and hit_check, void_shots and the get_shot_* accessors fan out over these same fields.
        /// </summary>
        boss_05_shot_01 shot01; // 弾
        boss_05_shot_02 shot02; // 弾
        boss_05_shot_03 shot03; // 弾
        boss_05_shot_04 shot04; // 弾
        boss_05_shot_05 shot05; // 弾
        boss_05_shot_06 shot06; // 弾

        /// <summary>
        /// Last mode returned by chose_act. It is passed back on the next pick so an immediate
        /// repeat is less likely, and it selects which act_counter slot is incremented.
        /// </summary>
        int act_mode_flg; // モード記録

        /// <summary>
        /// Base tint for the glow effects and dropped items; several calls scale it by 1.5 or 2.5
        /// for brighter variants.
        /// </summary>
        Vector4 def_color = new Vector4(0.1f, 0.35f, 0.7f, 1.0f);
        /// <summary>
        /// UpdateGameObjects sends this as the HP bar maximum and uses half of it, 25000, as the
        /// second-phase threshold.
        /// </summary>
        float HP_def = 50000; // 初期体力

        /// <summary>
        /// Slot of the last random destination chosen by a moving attack. When a new roll equals
        /// it, the roll is bumped by one, so the same slot never comes up twice in a row. The bump
        /// can produce a value that the switch sends to its default case.
        /// </summary>
        int move_target_id; // ターゲットの動き
        /// <summary>
        /// Added to R while an attack's opening pose is held, and its Z must be zero before the
        /// attacks aim and fire.
        /// </summary>
        Vector3 move_act_roll = Vector3.Zero;

        /// <summary>
        /// arm_shot_pos holds the muzzle positions, indexed by [arm, side]. Attacks copy them from
        /// the arms' shoulder positions every frame and usually flatten Z to zero so shots stay on
        /// the play plane. arm_shot_roll and arm_shot_timer hold per-muzzle aim angles and phase
        /// offsets in degrees, and only action_11 writes them.
        /// </summary>
        boss_05_arm[] arm = new boss_05_arm[ARM_MAX];
        Vector3[,] arm_shot_pos = new Vector3[ARM_MAX, 2];
        Vector3[,] arm_shot_roll = new Vector3[ARM_MAX, 2];
        float[,] arm_shot_timer = new float[ARM_MAX, 2];
        /// <summary>
        /// Phase in degrees, advanced 4 per frame and wrapped, then sent to the shader's timer
        /// parameter in radians.
        /// </summary>
        float wave_timer; // タイマー
        /// <summary>
        /// Counts calls to action_sub_shot and sets the phase of its sine sweep; nothing in this
        /// class resets it.
        /// </summary>
        float sub_shot_timer; // タイマー
        /// <summary>
        /// Shoulder offsets in body space, one per arm. UpdateGameObjects rotates them by the
        /// body's X then Z rotation and adds the body position to get each arm's shoulder target.
        /// Attacks swap them between a rest set and a drill set.
        /// </summary>
        Vector3[] shol_d_pos = new Vector3[ARM_MAX];

        /// <summary>
        /// Returned by get_add_eye_point. Each moving attack sets it at frame 5, and action_12
        /// changes it once the drill pose starts.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;
        /// <summary>
        /// Eased toward target_add_color at 0.97 per frame in UpdateGameObjects and sent to the
        /// shader's add_color parameter.
        /// </summary>
        Vector4 add_color = Vector4.Zero; // 加算色
        Vector4 target_add_color = Vector4.Zero; // 加算色目標

        /// <summary>
        /// Head angles in degrees. head_roll.Z rotates the drill tip when head_pos is computed, and
        /// it also sets the Y rotation of every drawn model part from index 3 up. 180 is the rest
        /// heading that the non-drill poses ease back to.
        /// </summary>
        Vector3 head_roll = new Vector3(0, 0, 180); // 頭向き
        Vector3 head_roll_target = new Vector3(0, 0, 180); // 頭向き目標

        /// <summary>
        /// World position of the drill tip, recomputed each frame of a drill pose. shot04 fires
        /// from here, and light_eye and light_eye_2 place their effects here. body_pos is only a
        /// draw offset added to every instance position; it does not move gameObjects[i].Position.
        /// </summary>
        Vector3 head_pos = new Vector3(0, 0, 0); // 頭位置
        Vector3 body_pos = new Vector3(0, 0, 0); // 体位置

        /// <summary>
        /// -1 means the slot can never be chosen; 0 or more counts how often chose_act picked it.
        /// chose_act only chooses among the slots with the lowest count.
        /// </summary>
        int[] act_counter = new int[ACT_MAX]; // 行動回数

        /************************************************************/
        public boss_05(int id, Game game, EYE_STATE E, All_effect AL,
            int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            // ID_count cycles through 0 to 29 in set_obj and tags each spawned body.
            this.ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST5/BOSS/boss_5_body";

            // 弾
            shot01 = new boss_05_shot_01(game, E, AL, Random_Seed);
            // Each group is added to Components so the framework updates and draws it, while the
            // boss only feeds it spawn calls and timers.
            this_game.Components.Add(shot01);
            shot02 = new boss_05_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);
            shot03 = new boss_05_shot_03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);
            shot04 = new boss_05_shot_04(game, E, AL, Random_Seed);
            this_game.Components.Add(shot04);
            shot05 = new boss_05_shot_05(game, E, AL, Random_Seed);
            this_game.Components.Add(shot05);
            shot06 = new boss_05_shot_06(game, E, AL, Random_Seed);
            this_game.Components.Add(shot06);

            // カウント
            for (int i = 0; i < ACT_MAX; i++)
            {
                // Every slot starts disabled, and then slots 1 to 4 are enabled. So chose_act can
                // only return modes 1, 2, 3 and 4. Modes 0, 6, 7, 11, 12 and 13 are reached only
                // by direct assignment: from set_obj's act, from the phase checks in
                // UpdateGameObjects, or from the ends of action_1, action_4 and action_6.
                act_counter[i] = -1;
            }
            act_counter[1] = 0;
            act_counter[2] = 0;
            act_counter[3] = 0;
            act_counter[4] = 0;

            // 腕
            for (int i = 0; i < ARM_MAX; i++)
            {
                // The arms get ids 100, 110 and 120 and are registered as components like the
                // shots. The inner loop starts every muzzle's aim angle and phase at zero.
                arm[i] = new boss_05_arm(100 + i * 10, game, E, AL, Random_Seed);
                this_game.Components.Add(arm[i]);

                for (int j = 0; j < 2; j++)
                {
                    arm_shot_roll[i, j] = Vector3.Zero;
                    arm_shot_timer[i, j] = 0;
                }
            }
            // Same rest offsets that each attack restores during its opening frames: arm 0 at the
            // body origin, arms 1 and 2 at -15 and -25 along Y.
            shol_d_pos[0] = new Vector3(0, 0, 0.0f);
            shol_d_pos[1] = new Vector3(0, -15, 0.0f);
            shol_d_pos[2] = new Vector3(0, -25, 0.0f);

            // Fixed per-arm extra shoulder offsets, shifted along X by 0, -4 and 2 for arms 0, 1
            // and 2.
            arm[0].set_shol_pos_add(new Vector3(0, 0, 0.0f));
            arm[1].set_shol_pos_add(new Vector3(-4, 0, 0.0f));
            arm[2].set_shol_pos_add(new Vector3(2, 0, 0.0f));

            // 初期設定
            damage = 100.0f; // ダメージ
            atk_damage = 40.0f; // 体当たりダメージ

            // XNA draws components in ascending DrawOrder, so 21 decides where the body sits
            // relative to other drawable components.
            this.DrawOrder = 21;

            // Counted down by one each frame in UpdateGameObjects, but only while dead_timer is
            // zero, and pushed to every shot group each frame.
            limit_timer = 18000;
        }

        /************************************************************/
        protected override void Dispose(bool disposing)
        {
            // The children were added to Components in the constructor, so the boss disposes them
            // itself before handing off to the base.
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();
            shot04.Dispose();
            shot05.Dispose();
            shot06.Dispose();

            for (int i = 0; i < ARM_MAX; i++)
            {
                arm[i].Dispose();
            }

            base.Dispose(disposing);
        }

        /*****************************************************************************/
        // 角度→弧度
        void roll_convert_set(int i, Vector3 R)
        {
            // Every action reads the body's rotation into R in degrees with roll_convert_deg,
            // edits it, and writes it back here in radians. Skipping this write at the end of an
            // action would throw away that frame's turning.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        // 弧度→角度
        Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;
            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);
            return R;
        }
        /*****************************************************************************/
        void light(int i, float act, Vector3 P)
        {
            // act is a float, but it only ever holds whole frame counts, so this flashes the
            // effect on even frames only. Callers pass each muzzle position in turn.
            if (act % 2 == 0)
            {
                all_e.bom_ef_2_enemy.set_obj_4(P, 1, 12.0f, 5.0f, -0.2f, Vector3.Zero, def_color);
            }
        }
        /*****************************************************************************/
        public override Vector3 get_add_eye_point()
        {
            // Each attack sets this camera offset at its first frame; it is often (0, 0, 45).
            return add_eye_point;
        }
        /*****************************************************************************/
        // サブショットを三つ撃つ
        void action_sub_shot(int i, float act,int type)
        {
            // Fires 2 shots from each side of arm 0, 4 in all. Side 0 fires at the arm angle minus
            // 90 and minus 180 (k is 0 and 2), and side 1 at plus 90 and plus 180. A sine sweep of
            // ±75 degrees shifts every shot; it repeats every 36 calls because each call adds 10
            // degrees. Example: with sub_shot_timer 9 the sine is 1, so the whole fan turns by 75
            // degrees. A random -12.5, 0 or 12.5 is then added per shot.
            sub_shot_timer++;

            Vector3 R = roll_convert_deg(i);
            for (int j = 0; j < 2; j++)
            {
                for (int k = 0; k < 3; k+=2)
                {
                    Vector3 r = R;
                    // X and Y are cleared so only the heading in the play plane goes to the shot.
                    r.X = 0;
                    r.Y = 0;
                    r.Z += 75 * (float)Math.Sin(MathHelper.ToRadians(sub_shot_timer * 10));

                    if (j == 0)
                    {
                        r += new Vector3(0, 0, arm[0].get_arm_roll(j, 0).Z - 90 - k * 45);
                    }
                    if (j == 1)
                    {
                        r += new Vector3(0, 0, arm[0].get_arm_roll(j, 0).Z + 90 + k * 45);
                    }
                    shot01.set_obj(
                        arm_shot_pos[0, j],
                        r + new Vector3(0, 0, rnd.Next(-1, 2) * 12.5f), 1.0f, 1.0f, type);
                }
            }
        }

        /*****************************************************************************/
        void action_0(int i, float act)
        {
            // NO ACT
            Vector3 R = roll_convert_deg(i); // 角度

            // Raising dead_timer makes the boss ignore hit_damage and hit_bom_damage and stops the
            // limit_timer countdown for the whole entrance.
            gameObjects[i].dead_timer += 1; // 死亡タイマー加算

            if (act < 180)
            {
                // Moving to an offset from 180, scaling and moving back eases R toward (0, 0, 180)
                // by 5% of the gap per frame; X and Y shrink toward zero too. Example: Z at 100
                // becomes 180 - 0.95 * 80 = 104.
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);

                shot_motion_update(i, 1);

                gameObjects[i].eye_roll += 10;
                // 浮き沈みに
                gameObjects[i].Position.Y -= -5;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
            }
            else
            {
                if(act < 210)
                {
                    // From frame 180 to 209 the target flips, and Y eases toward +5 at 5% per
                    // frame.
                    gameObjects[i].Position.Y -= 5;
                    gameObjects[i].Position.Y *= 0.95f;
                    gameObjects[i].Position.Y += 5;
                }
            }

            // One burst at frame 210: two set_obj_4 rings sized 30 and 60, plus one bom_ef_3_enemy
            // effect.
            if (act == 210)
            {
                for (int j = 1; j < 3; j++)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position, 1, 30 * j,7 * j, 0.2f*j, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 90, 10, 0.5f, def_color);
            }

            roll_convert_set(i, R);

            // After frame 300 the entrance ends. dead_timer returns to zero, which turns on damage
            // and the limit_timer countdown, and clearing action_flg makes UpdateGameObjects call
            // chose_act on the next frame.
            if (act > 300)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }
        }

        /*****************************************************************************/
        // 横に移動しながら、上に来たらドリル潜り
        void action_13(int i, float act)
        {
            // Second-phase version of mode 3. UpdateGameObjects sends mode 3 here whenever
            // dead_flg is not zero. The boss moves and fires arm-0 fans until frame 300, takes a
            // drill pose from frame 180, and sprays shot04 from the drill tip between frames 300
            // and 420. It ends after frame 450.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                // rnd.Next(0, 3) yields 0 to 2. Example: if the last slot was 2 and 2 comes up
                // again, id becomes 3, the default case applies, and the target is (0, 20, 0).
                int id = rnd.Next(0, 3);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 30, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 25);
                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(0, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, -15);
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 0);
                        break;
                }
                add_eye_point = new Vector3(0, 0, 45);
            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                // Muzzles follow arm 0's shoulder positions, flattened to Z 0.
                Vector3 p = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j] = p;
                arm_shot_pos[0, j].Z = 0;
            }

            // Rest pose for the first 180 frames: standard arm angles and shoulder offsets, R.X
            // and body_pos easing to zero, and head_roll easing back to (0, 0, 180).
            if (act < 180)
            {
                R += move_act_roll;
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            else
            {
                // 前に戻る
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

                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -20, 0.0f);
                shol_d_pos[2] = new Vector3(0, -5, -5);

                // 頭
                for (int j = 0; j < 2; j++)
                {
                    // The homing result is fed straight back in, so the call runs twice per frame
                    // with the same inherited target_pos and rate 0.25.
                    head_roll_target = all_e.homing(
                        gameObjects[i].Position,
                        head_roll_target,
                        target_pos,
                        0.25f); // 頭目標を決める
                }
                if (act > 210)
                {
                    // head_roll is stored relative to the body, so easing it toward the target
                    // angle minus R keeps the head's world heading on the target while the body
                    // turns. Until frame 211 it aims at 180 minus R instead, which holds the tip
                    // at world heading 180.
                    head_roll -= head_roll_target - R;
                    head_roll *= 0.9f;
                    head_roll += head_roll_target - R;
                }
                else
                {
                    head_roll -= new Vector3(0, 0, 180) - R; // ドリル方向の調節
                    head_roll *= 0.9f;
                    head_roll += new Vector3(0, 0, 180) - R; // ドリル方向の調節
                }
                if(act == 210)
                {
                    light_eye();
                }

                {
                    // The tip is a point 10 units along the body's -Y axis, rotated by R.Z, plus a
                    // point 5 units along +Y rotated by the combined head and body angle. Example:
                    // R.Z 180 and head_roll.Z 0 give (0, 10, 0) + (0, -5, 0), so the tip sits 5
                    // units above the body position.
                    Vector3 P1 = new Vector3(0, -10, 0); // ドリルの片足からの距離
                    P1 = Vector3.Transform(P1, Matrix.CreateRotationZ(
                        MathHelper.ToRadians(R.Z)));
                    head_pos = new Vector3(0, 5, 0); // ドリル先端の初期位置
                    head_pos = Vector3.Transform(head_pos,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
                    head_pos += P1 + gameObjects[i].Position; // プレイヤーの位置
                }
            }
            // ドリル
            if (act > 240 && act < 420)
            {
                Vector3 head_roll_all = head_roll + R;
                // At frame 300 shot04's sub timer is reset just before the spray starts. From then
                // on shot04 fires on every even frame along head_roll + R, and before that the
                // head keeps homing instead.
                if (act == 300)
                {
                    shot04.set_sub_shot_timer(0);
                }
                if (act > 300)
                {
                    if (act % 2 == 0)
                    {
                        shot04.set_obj(head_pos, head_roll_all, 2, 1);
                    }
                }
                else
                {
                    for (int j = 0; j < 2; j++)
                    {
                        head_roll_target = all_e.homing(
                            gameObjects[i].Position,
                            head_roll_target,
                            target_pos,
                            0.25f); // 頭目標を決める
                    }
                }
                // The tip glow and the light_eye_2 flash run on even frames for the whole window
                // from frame 241 to 419.
                if (act % 2 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 2.5f, -0.1f, Vector3.Zero, def_color * 1.5f);
                    light_eye_2();
                }
            }
            if (move_act_roll.Z == 0)
            {
                // After frame 240 the body turns with homing at rate 0.5; until then R.Z eases
                // toward 180 at 2% per frame.
                if (act > 240)
                {
                    for (int j = 0; j < 1; j++)
                    {
                        R = all_e.homing(
                            gameObjects[i].Position,
                            R,
                            target_pos,
                            0.5f); // 目標を決める
                    }
                }
                else
                {
                    R.Z -= 180;
                    R.Z *= 0.98f;
                    R.Z += 180;
                }

                if (act > 10 && act < 300)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        light(i, act, arm_shot_pos[0, j]);
                    }

                    // Volleys at frames 150, 180, 210, 240 and 270. Each volley fires 3 shots per
                    // side at the arm angle ∓ 90, 135 and 180, for 6 shots, plus a random ±12.5 or
                    // 0. m becomes 1.2 whenever dead_flg is positive, and is passed to
                    // shot02.set_obj.
                    if (act > 120)
                    {
                        float m = 1;
                        for (int j = 0; j < 2; j++)
                        {
                            if (act % 30 == 0)
                            {
                                for (int k = 0; k < 3; k++)
                                {
                                    if (gameObjects[i].dead_flg > 0)
                                    {
                                        m = 1.2f;
                                    }

                                    Vector3 r = R;
                                    r.X = 0;
                                    r.Y = 0;
                                    if (j == 0)
                                    {
                                        r += new Vector3(0, 0,
                                            arm[0].get_arm_roll(j, 0).Z - 90 - k * 45);
                                    }
                                    if (j == 1)
                                    {
                                        r += new Vector3(0, 0,
                                            arm[0].get_arm_roll(j, 0).Z + 90 + k * 45);
                                    }
                                    shot02.set_obj(0,
                                        arm_shot_pos[0, j],
                                        r + new Vector3(0, 0, rnd.Next(-1, 2) * 12.5f),
                                        m, 1.0f, new Vector4(1.0f, 0.3f, 0, 1));
                                }
                            }
                        }
                    }
                }

                // After frame 300 the body heads for (0, 5, 0) while the drill fires.
                if (act > 300)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
                }
            }
            roll_convert_set(i, R);

            if (act > 450)
            {
                gameObjects[i].action_flg = false;
            }
        }
        /*****************************************************************************/
        // 横に移動しながら、ショット
        void action_2(int i, float act)
        {
            // Moves to a random height and keeps the body homing on the inherited target_pos. From
            // frame 121 it fires arm-0 shot01 fans every 60 frames, and it ends after frame 420.
            // It has no drill pose, so R.X, body_pos and the shoulder offsets stay in the rest
            // pose.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                int id = rnd.Next(0, 3);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 30, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 25);
                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(0, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, -15);
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;
                        add_eye_point = new Vector3(0, 0, 0);
                        break;
                }
                add_eye_point = new Vector3(0, 0, 45);
            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                Vector3 p = arm[0].get_shol_pos(j);
                arm_shot_pos[0, j] = p;
                arm_shot_pos[0, j].Z = 0;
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
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }

            if (move_act_roll.Z == 0)
            {
                for (int j = 0; j < 1; j++)
                {
                    R = all_e.homing(
                        gameObjects[i].Position,
                        R,
                        target_pos,
                        0.5f); // 目標を決める
                }

                if (act > 10 && act < 420)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        light(i, act, arm_shot_pos[0, j]);
                    }

                    if (act > 120)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            // With the act > 120 gate, volleys land at frames 180, 240, 300 and
                            // 360. Each gives 2 shots per side (k is 0 and 2), at the arm angle ∓
                            // 90 and ∓ 180, with shot type 2.
                            if (act % 60 == 0)
                            {
                                for (int k = 0; k < 3; k += 2)
                                {
                                    Vector3 r = R;
                                    r.X = 0;
                                    r.Y = 0;
                                    if (j == 0)
                                    {
                                        r += new Vector3(0, 0, 
                                            arm[0].get_arm_roll(j, 0).Z - 90 - k * 45);
                                    }
                                    if (j == 1)
                                    {
                                        r += new Vector3(0, 0, 
                                            arm[0].get_arm_roll(j, 0).Z + 90 + k * 45);
                                    }
                                    shot01.set_obj(
                                        arm_shot_pos[0, j],
                                        r + new Vector3(0, 0, rnd.Next(-1, 2) * 12.5f),
                                       1.0f, 1.0f, 2);
                                }
                            }
                        }
                    }
                }

                // After frame 300 the boss sinks toward (0, 5, 0) while it is still firing.
                if (act > 300)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
                }
            }
            roll_convert_set(i, R);

            if (act > 420)
            {
                gameObjects[i].action_flg = false;
            }
        }

        // 三ハンドミサイル散布
        void action_3(int i, float act)
        {
            // Moves between random spots, with retargets at frames 180 and 240, and alternates
            // 3-shot shot02 fans from arm 0 and arm 1 every 20 frames until frame 420. Movement
            // eases at 5% per frame, faster than the 1% of the other moving attacks.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                int id = rnd.Next(0, 3);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 30, 0.0f);
                        move_act_roll = Vector3.Zero;

                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(0, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                }

                add_eye_point = new Vector3(0, 0, 45);
            }

            // The second destination switch has four cases. A bumped roll of 3 reaches the default
            // case (0, 15, 0), and slots 1 and 2 move the boss 30 units to either side.
            if (act == 180 || act == 240)
            {
                int id = rnd.Next(0, 3);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(30, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 2:
                        gameObjects[i].target_pos = new Vector3(-30, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                }
            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.95f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                // All three arms' shoulder positions are copied here, though only arms 0 and 1
                // fire in this attack.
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
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            if (act > 120 && act < 420)
            {
                // When the inherited target_pos is above the body, the body homes twice at rate
                // 0.8 and its destination Y jumps to that height, keeping X. So the boss follows
                // anything that gets above it between frames 121 and 419.
                if (target_pos.Y > gameObjects[i].Position.Y)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        R = all_e.homing(
                            gameObjects[i].Position,
                            R,
                            target_pos,
                            0.8f); // 目標を決める
                    }

                    gameObjects[i].target_pos = new Vector3(
                        gameObjects[i].target_pos.X,
                        target_pos.Y, 0); // 場所を決める
                }
            }

            if (move_act_roll.Z == 0)
            {
                for (int j = 0; j < 1; j++)
                {
                    R = all_e.homing(
                        gameObjects[i].Position,
                        R,
                        target_pos,
                        0.75f); // 目標を決める
                }

                if (act > 10 && act < 420)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (act % 2 == 0)
                        {
                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1,
                                12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(1, 0.25f, 0, 1));

                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1,
                                12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(0.1f, 0.5f, 1.5f, 1));

                        }
                    }

                    // The gate act > 70 means the first arm-0 volley comes at frame 80 and the
                    // first arm-1 volley at frame 100. After that they alternate every 20 frames.
                    // The float loop over k gives -1, 0 and 1, so each fan is 3 shots 30 degrees
                    // apart, shifted by m, which is drawn fresh every frame from -12.5, 0 or 12.5.
                    if (act > 70)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            float m = rnd.Next(-1, 2) * 12.5f;
                            if (act % 40 == 0)
                            {
                                for (float k = -1; k < 1.5f; k++)
                                {
                                    Vector3 r = R;
                                    r.X = 0;
                                    r.Y = 0;
                                    shot02.set_obj(0, arm_shot_pos[0, j],
                                        r + new Vector3(0, 0,
                                            30 * k + m),
                                       3.0f, 1.0f, new Vector4(1.0f, 0.25f, 0, 1));
                                }
                            }
                            if (act % 40 == 20)
                            {
                                for (float k = -1; k < 1.5f; k++)
                                {
                                    Vector3 r = R;
                                    r.X = 0;
                                    r.Y = 0;
                                    shot02.set_obj(0, arm_shot_pos[1, j],
                                        r + new Vector3(0, 0,
                                            30 * k + m),
                                       3.0f, 1.0f, new Vector4(0.1f, 0.5f, 1.5f, 1));
                                }
                            }
                        }
                    }
                }

                // After frame 300 the destination is (0, 5, 0). This applies only when the
                // height-follow branch above does not change the destination Y.
                if (act > 300)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
                }
            }
            roll_convert_set(i, R);

            if (act > 420)
            {
                gameObjects[i].action_flg = false;
            }
        }

        // ドリル
        void action_12(int i, float act)
        {
            // Drill attack, entered from action_6 when phase two begins. It holds the rest pose
            // until frame 60, then moves toward (0, 20, 0) in the drill pose. From frame 251 it
            // sprays shot04 on even frames until frame 399, and it ends after frame 470. Every
            // timing is written as an offset from max_tim.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 30);

            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.99f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            for (int j = 0; j < 2; j++)
            {
                Vector3 p = arm[0].get_shol_pos(j);
                // Unlike the other attacks, Z is not flattened here; these muzzles are not used to
                // fire in this attack.
                arm_shot_pos[0, j] = p;
            }

            int max_tim = 60;
            // 潜る
            if (act < max_tim)
            {
                R += move_act_roll;
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            else
            {
                if (act > max_tim + 5)
                {
                    gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                    add_eye_point = new Vector3(0, 0, 45);
                }

                // 前に戻る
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

                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -20, 0.0f);
                shol_d_pos[2] = new Vector3(0, -5, -5);

                // 頭
                for (int j = 0; j < 2; j++)
                {
                    head_roll_target = all_e.homing(
                        gameObjects[i].Position,
                        head_roll_target,
                        target_pos,
                        0.25f); // 頭目標を決める
                }

                // The head aims at 180 minus R until frame 180, then tracks its homing target.
                if (act > max_tim + 120)
                {
                    head_roll -= head_roll_target - R;
                    head_roll *= 0.9f;
                    head_roll += head_roll_target - R;
                }
                else
                {
                    head_roll -= new Vector3(0, 0, 180) - R; // ドリル方向の調節
                    head_roll *= 0.9f;
                    head_roll += new Vector3(0, 0, 180) - R; // ドリル方向の調節
                }

                {
                    Vector3 P1 = new Vector3(0, -10, 0); // ドリルの片足からの距離
                    P1 = Vector3.Transform(P1, Matrix.CreateRotationZ(
                        MathHelper.ToRadians(R.Z)));
                    head_pos = new Vector3(0, 5, 0); // ドリル先端の初期位置
                    head_pos = Vector3.Transform(head_pos,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(head_roll.Z + R.Z)));
                    head_pos += P1 + gameObjects[i].Position; // プレイヤーの位置
                }
                // light_eye fires once, at frame 120, when the drill pose has settled.
                if (act == max_tim + 60)
                {
                    light_eye();
                }
            }
            // ドリル
            if (act > max_tim + 150 && act < max_tim + 340)
            {
                Vector3 head_roll_all = head_roll + R;
                if (act == max_tim + 160)
                {
                    shot04.set_sub_shot_timer(0);
                }
                if (act > max_tim + 190)
                {
                    if (act % 2 == 0)
                    {
                        shot04.set_obj(head_pos, head_roll_all, 2, 1);
                    }
                }
                else
                {
                    for (int j = 0; j < 2; j++)
                    {
                        head_roll_target = all_e.homing(
                            gameObjects[i].Position,
                            head_roll_target,
                            target_pos,
                            0.25f); // 頭目標を決める
                    }
                }
                if (act % 2 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1, 10, 2.5f, -0.1f, Vector3.Zero, def_color * 1.5f);
                    light_eye_2();
                }
            }
            if (move_act_roll.Z == 0)
            {
                // After frame 230 the body turns with homing at rate 0.5; before that R.Z eases
                // toward 180.
                if (act > max_tim + 170)
                {
                    for (int j = 0; j < 1; j++)
                    {
                        R = all_e.homing(
                            gameObjects[i].Position,
                            R,
                            target_pos,
                            0.5f); // 目標を決める
                    }
                }
                else
                {
                    R.Z -= 180;
                    R.Z *= 0.98f;
                    R.Z += 180;
                }
            }

            roll_convert_set(i, R);

            if (act > max_tim + 410)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /*****************************************************************************/
        // 前に移動しながら、一点集中ショットとサブ
        void action_4(int i, float act)
        {
            // Rises to (0, 40, 0) while firing sub-shot bursts, shot05 shots from the arms and
            // body and, on hard difficulty, shot03 pairs. It then sinks toward (0, 5, 0). At frame
            // 240 it switches to mode 11 on four rolls out of five, and otherwise it ends after
            // frame 300.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 40, 0.0f);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 45);

            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.985f;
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

            if (act < 120)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

                // サブショット
                if (act > 10 && act < 60 && act % 10 == 0)
                {
                    // Sub-shot bursts land at frames 20, 30, 40 and 50, giving 4 calls of 4 shots
                    // each.
                    action_sub_shot(i, act, 1);
                }
            }

            // 方向
            R -= new Vector3(0, 0, 180);
            R *= 0.98f;
            R += new Vector3(0, 0, 180);

            if (all_e.get_hard() == 1)
            {
                // Hard difficulty only. Pairs fire at frames 100, 120 and 140, mirrored at R.Z ±
                // (135 - angle_cut). angle_cut is 0 to 60 in steps of 15, so angle_cut 30 gives ±105 degrees.
                // The second argument runs from 0.3 to 1.2 in steps of 0.1.
                if (act > 90 && act < 160 && act % 20 == 0)
                {
                    float angle_cut = rnd.Next(0, 5) * 15;
                    for (float j = -1; j < 2; j += 2)
                    {
                        shot03.set_obj(gameObjects[i].Position,
                            rnd.Next(3, 13) * 0.1f,
                            new Vector3(0, 0, R.Z + j * (135 - angle_cut)),
                            1.0f);
                    }
                }
            }

            // ショット点滅
            if (act > 20 && act < 180)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1,
                            12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(1, 0.25f, 0, 1));
                    }
                }

                // re and ran_y are drawn every frame, but they are used only at frame 120. That is
                // the only multiple of 120 between 90 and 180, so this block fires exactly once.
                if (act > 90)
                {
                    float re = 5 * rnd.Next(2, 5);

                    float ran_y = rnd.Next(-10, 5);

                    Vector3 R1 = R;
                    R1.X = 0;
                    R1.Y = 0;
                    if (act % 120 == 0)
                    {
                        // サブショット
                        for (int j = 0; j < 2; j++)
                        {
                            // rev is +1 for j 0 and -1 for j 1, mirroring the side shots. re is
                            // 10, 15 or 20, and ran_y is -10 to 4.
                            float rev = (-j * 2 + 1);
                            float ran = rnd.Next(-1, 2);
                            shot05.set_obj(rev,
                                arm_shot_pos[0, j],
                                arm_shot_pos[0, j] + new Vector3(rev * re, ran_y, 0),
                                R1,
                                4,1);
                        }

                        // メインショット
                        for (float j = -1; j < 2; j += 2)
                        {
                            // Main shots: two shot05 shots from the body, toward points 15 units
                            // to either side and 25 units below it.
                            shot05.set_obj(0,
                                gameObjects[i].Position,
                                gameObjects[i].Position + new Vector3(15 * j, -25, 0),
                                R1,
                                4, 2);
                        }
                    }
                }
            }

            // After frame 180 the destination drops to (0, 5, 0).
            if (act > 180)
            {
                gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
            }

            roll_convert_set(i, R);

            // ドリル発射
            if (act == 240 && rnd.Next(0, 5) > 0)
            {
                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 11;
                gameObjects[i].action_timer = 0;
            }
            if (act > 300)
            {
                gameObjects[i].action_flg = false;
            }
        }
        // ENE3と同じ
        void action_1(int i, float act)
        {
            // Same movement, pose, sub-shot and hard-mode timings as action_4. It uses a different
            // flash color and fires one shot06 at frame 120 instead of the shot05 volleys. It can
            // also chain into mode 11 at frame 240.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                gameObjects[i].target_pos = new Vector3(0, 40, 0.0f);
                move_act_roll = Vector3.Zero;
                add_eye_point = new Vector3(0, 0, 45);

            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.985f;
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

            if (act < 120)
            {
                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;

                // サブショット
                if (act > 10 && act < 60 && act % 10 == 0)
                {
                    action_sub_shot(i, act, 1);
                }
            }

            // 方向
            R -= new Vector3(0, 0, 180);
            R *= 0.98f;
            R += new Vector3(0, 0, 180);

            if (all_e.get_hard() == 1)
            {
                if (act > 90 && act < 160 && act % 20 == 0)
                {
                    float angle_cut = rnd.Next(0, 5) * 15;
                    for (float j = -1; j < 2; j += 2)
                    {
                        shot03.set_obj(gameObjects[i].Position,
                            rnd.Next(3, 13) * 0.1f,
                            new Vector3(0, 0, R.Z + j * (135 - angle_cut)),
                            1.0f);
                    }
                }
            }

            // ショット点滅
            if (act > 20 && act < 180)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (act % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1,
                            12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(1.5f, 0.8f, 0, 1));
                    }
                }

                if (act > 90)
                {
                    Vector3 R1 = R;
                    R1.X = 0;
                    R1.Y = 0;
                    if (act % 120 == 0)
                    {
                        // One shot06 from the body toward a point 35 units straight below it,
                        // flattened to the body's heading.
                        shot06.set_obj(gameObjects[i].Position,
                               gameObjects[i].Position + new Vector3(0, -35, 0),
                               R1,
                               4,1);
                    }
                }
            }

            if (act > 180)
            {
                gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
            }

            roll_convert_set(i, R);

            // ドリル発射
            if (act == 240 && rnd.Next(0, 5) > 0)
            {
                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 11;
                gameObjects[i].action_timer = 0;
            }
            if (act > 300)
            {
                gameObjects[i].action_flg = false;
            }

        }
        // 移動して、下方向に回転ミサイル投下
        void action_11(int i, float act)
        {
            // Moves to a side spot, then wanders every 45 frames after frame 180. It fires streams
            // from both arms while the cycle value act % 70 is below 40, which is 40 frames out of
            // every 70, between frames 121 and 419. It ends after frame 480.
            Vector3 R = roll_convert_deg(i); // 角度

            if (act == 5)
            {
                // Here the first roll gives only 0 or 1. The repeat bump can produce 2, and the
                // default case (0, 20, 0) handles it.
                int id = rnd.Next(0, 2);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(30, 30, 0.0f);
                        move_act_roll = Vector3.Zero;


                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(-30, 30, 0.0f);
                        move_act_roll = Vector3.Zero;

                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;

                        break;
                }

                add_eye_point = new Vector3(0, 0, 45);

                for (int j = 0; j < ARM_MAX; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        // At frame 5 each muzzle gets an initial aim from homing_EX, starting from
                        // its position on the previous frame. It also gets a random phase of 0 to
                        // 360 in steps of 45 degrees, because rnd.Next(0, 9) gives 0 to 8.
                        arm_shot_roll[j, k] = all_e.homing_EX(arm_shot_pos[j, k],
                            R, target_pos, 0); // 目標を決める
                        arm_shot_timer[j, k] = rnd.Next(0, 9) * 45;
                    }
                }
            }

            // Retargets at frames 225, 270, 315 and so on, each with the four-case destination
            // switch used in action_3.
            if (act > 180 && act % 45 == 0)
            {
                int id = rnd.Next(0, 3);
                if (move_target_id != id)
                {
                    move_target_id = id;
                }
                else
                {
                    id++;
                    move_target_id = id;
                }

                switch (id)
                {
                    case 0:
                        gameObjects[i].target_pos = new Vector3(0, 20, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 1:
                        gameObjects[i].target_pos = new Vector3(30, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 2:
                        gameObjects[i].target_pos = new Vector3(-30, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                    default:
                        gameObjects[i].target_pos = new Vector3(0, 15, 0.0f);
                        move_act_roll = Vector3.Zero;
                        break;
                }
            }

            // 移動
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.95f;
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

            if (act < 180)
            {
                R += move_act_roll;


                arm[0].set_arm_roll_target(0, new Vector3(0, -50, -30));
                arm[0].set_arm_roll_target(1, new Vector3(0, 50, 30));
                arm[1].set_arm_roll_target(0, new Vector3(0, -50, 0));
                arm[1].set_arm_roll_target(1, new Vector3(0, 50, 0));
                arm[2].set_arm_roll_target(0, new Vector3(0, -50, 30));
                arm[2].set_arm_roll_target(1, new Vector3(0, 50, -30));
                shol_d_pos[0] = new Vector3(0, 0, 0.0f);
                shol_d_pos[1] = new Vector3(0, -15, 0.0f);
                shol_d_pos[2] = new Vector3(0, -25, 0.0f);

                R.X *= 0.95f;

                head_roll -= new Vector3(0, 0, 180);
                head_roll *= 0.95f;
                head_roll += new Vector3(0, 0, 180);

                body_pos *= 0.9f;
            }
            if (act > 120 && act < 420)
            {
                if (target_pos.Y > gameObjects[i].Position.Y)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        R = all_e.homing(
                            gameObjects[i].Position,
                            R,
                            target_pos,
                            0.8f); // 目標を決める
                    }

                    gameObjects[i].target_pos = new Vector3(
                        gameObjects[i].target_pos.X,
                        target_pos.Y, 0); // 場所を決める
                }
            }
            // Each frame every muzzle's aim is passed through homing_EX again with the inherited
            // target_pos, starting from its previous value.
            for (int j = 0; j < ARM_MAX; j++)
            {
                for (int k = 0; k < 2; k++)
                {
                    Vector3 pos = arm_shot_pos[j, k];
                    pos.Z = 0;
                    arm_shot_roll[j, k] = all_e.homing_EX(
                        pos,
                        arm_shot_roll[j, k],
                        target_pos,
                        0); // 目標を決める
                }
            }

            if (move_act_roll.Z == 0)
            {
                for (int j = 0; j < 1; j++)
                {
                    R = all_e.homing(
                        gameObjects[i].Position,
                        R,
                        target_pos,
                        0.85f); // 目標を決める
                }

                if (act > 10 && act < 420)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (act % 2 == 0)
                        {
                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[0, j], 1,
                                12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(1, 0.25f, 0, 1));

                            all_e.bom_ef_2_enemy.set_obj_4(arm_shot_pos[1, j], 1,
                                12.0f, 5.0f, -0.2f, Vector3.Zero, new Vector4(0.1f, 0.5f, 1.5f, 1));

                        }
                    }

                    if (act > 120)
                    {
                        // Each 70-frame cycle fires for its first 40 values. Arm 0 fires on act %
                        // 5 == 0, aimed with its own arm_shot_roll. Arm 1 fires on act % 5 == 3,
                        // aimed with the body heading R.
                        if (act % 70 < 40)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                float ran = rnd.Next(-1, 2);
                                if (act % 5 == 0)
                                {
                                    Vector3 r = arm_shot_roll[0, j];
                                    r.X = 0;
                                    r.Y = 0;
                                    float cha = 0;
                                    if (all_e.get_hard() == 1)
                                    {
                                        cha = 2.5f;
                                    }
                                    // Only on hard difficulty, each shot is offset by 2.5 * sin(2
                                    // * act - phase) degrees. This sway has a 180-frame period,
                                    // and each muzzle starts from its own random phase.
                                    Vector3 cha_pos = new Vector3(0, 0,
                                        cha * (float)Math.Sin(MathHelper.ToRadians(act * 2f - arm_shot_timer[0, j])));
                                    shot02.set_obj(0, arm_shot_pos[0, j],
                                        r + cha_pos,
                                       1.0f, 1.5f, new Vector4(0.1f, 0.4f, 1.5f, 1));
                                }
                                if (act % 5 == 3)
                                {
                                    Vector3 r = R;
                                    r.X = 0;
                                    r.Y = 0;
                                    float cha = 0;
                                    if (all_e.get_hard() == 1)
                                    {
                                        cha = 2.5f;
                                    }
                                    Vector3 cha_pos = new Vector3(0, 0,
                                        cha * (float)Math.Sin(MathHelper.ToRadians(act * 2f - arm_shot_timer[1, j])));
                                    shot02.set_obj(0, arm_shot_pos[1, j],
                                        r + cha_pos,
                                       1.0f, 1.5f, new Vector4(1.5f, 0.4f, 0.1f, 1));
                                }
                            }
                        }
                    }
                }

                // This check falls in the same range as the shutdown below, so the destination
                // changes only from frame 421 until the attack ends after frame 480.
                if (act > 420)
                {
                    gameObjects[i].target_pos = new Vector3(0, 5, 0.0f);
                }
            }
            roll_convert_set(i, R);

            if (act > 480)
            {
                gameObjects[i].action_flg = false;
            }
        }

        // ショット密度up
        void action_6(int i, float act)
        {
            // NO ACT
            Vector3 R = roll_convert_deg(i); // 角度

            // Phase-change sequence, entered from UpdateGameObjects once HP drops below half.
            // dead_timer rises every frame, so the boss takes no damage and the limit_timer
            // countdown stops.
            gameObjects[i].dead_timer += 1; // 死亡タイマー加算

            // Scales the whole position toward the origin by 0.5% per frame.
            gameObjects[i].Position *= .995f;

            if (act == 10)
            {
                // At frame 10 every live shot in all six groups is cleared.
                void_shots(i);
            }

            if (act < 360)
            {
                if (act % 5 == 0)
                {
                    // Random offset within radius 6. The angle (rand - 0.5) * 360 covers -180 to
                    // 180 degrees. An item, a burst and bom sound 4 come out every 5 frames until
                    // frame 360.
                    Vector3 P = new Vector3(0, (float)rnd.NextDouble() * 6, 0);

                    P = Vector3.Transform(P,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(
                            ((float)rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + P,
                        3, def_color * 1.5f, 3.0f, 1.25f, 180);

                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P,
                        2, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);
                }

                // The body tips a little on X and Y each frame until frame 360, then eases back to
                // (0, 0, 180).
                R.X += 0.2f;
                R.Y -= 0.15f;
            }
            else
            {
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);
            }

            if (act == 420)
            {
                all_e.se.play_se_voice(6);
            }

            // After frame 480, phase two starts. dead_flg 2 lets the death check in
            // UpdateGameObjects fire, and dead_timer 0 turns damage back on. Mode 12, the drill
            // attack, is set directly with a fresh timer.
            if (act > 480)
            {
                R = new Vector3(0, 0, 180);
                move_act_roll = Vector3.Zero;
                gameObjects[i].dead_flg = 2;
                gameObjects[i].dead_timer = 0;
                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 12;
                gameObjects[i].action_timer = 0;
            }

            roll_convert_set(i, R);
        }


        // 回復して終了
        void action_7(int i, float act)
        {
            // NO ACT
            Vector3 R = roll_convert_deg(i); // 角度


            // Death sequence, entered when phase-two HP falls below zero. It never clears
            // action_flg, so it keeps running every frame until the body is removed.
            gameObjects[i].dead_timer += 1; // 死亡タイマー加算

            gameObjects[i].Position *= .99f;

            if (act == 10)
            {
                void_shots(i);
            }

            // Until frame 460: a small item, burst and sound every 8 frames within radius 8, plus
            // a larger item, a second burst and bom sound 1 every 30 frames within radius 10. The
            // tilt drifts as well.
            if (act < 460)
            {
                if (act % 8 == 0)
                {
                    Vector3 P = new Vector3(0, (float)rnd.NextDouble() * 8, 0);

                    P = Vector3.Transform(P,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(
                            ((float)rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + P,
                        2, def_color * 1.5f, 4.0f, 1.25f, 180);

                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P,
                        2, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);
                }

                if (act % 30 == 0)
                {
                    Vector3 P = new Vector3(0, (float)rnd.NextDouble() * 10, 0);

                    P = Vector3.Transform(P,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(
                            ((float)rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + P,
                        10, def_color * 2.5f, 5.0f, 1.25f, 180);

                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + P,
                        5, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + P,
                        30, 2, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                R.X -= 0.15f;
                R.Y += 0.1f;
            }

            // From frame 461 on, these calls repeat every frame: the text is set, dead_flg becomes
            // 4, and void_part is called on all three arms.
            if (act > 460)
            {
                all_e.inte.set_text_flg(120,
                        gameObjects[i].Position, 1.0f,
                        40, true, new Vector4(0.1f, 0.9f, 0.9f, 1));

                gameObjects[i].dead_flg = 4;
                arm[0].void_part();
                arm[1].void_part();
                arm[2].void_part();
            }

            roll_convert_set(i, R);
        }
        // 目の光
        void light_eye()
        {
            // Big eye flash at head_pos. It draws a ring, two bom_ef_3_enemy bursts and one
            // light_01 ray. The loop runs once because ray is 1.
            all_e.bom_ef_2_enemy.set_obj_4(head_pos, 1,
                10.0f, 5.0f, -0.4f, Vector3.Zero,
                def_color * 1.5f);

            all_e.bom_ef_3_enemy.set_obj(head_pos,
                30, 3.5f, 1, new Vector4(1, 0.20f, 0.1f, 1));
            all_e.bom_ef_3_enemy.set_obj(head_pos,
                30, 5, 1, new Vector4(1, 0.20f, 0.1f, 1));

            int ray = 1;
            for (int j = 0; j < ray; j++)
            {
                float scl = 15;
                all_e.light_01.set_obj(head_pos, 7,
                    new Vector3(0, 0, 0),
                    new Vector3(0, 0, 90),
                    Vector3.Zero, scl, 2.5f, new Vector4(1.5f, 0.3f, 0.1f, 0.9f));
            }
        }
        // 目の光
        void light_eye_2()
        {
            // Small flash used every other frame while the drill sprays; it is two short
            // bom_ef_3_enemy bursts at head_pos.
            all_e.bom_ef_3_enemy.set_obj(head_pos,
                3, 3.5f, 1, new Vector4(1, 0.20f, 0.1f, 1));
            all_e.bom_ef_3_enemy.set_obj(head_pos,
                3, 5, 1, new Vector4(1, 0.20f, 0.1f, 1));
        }
        // 弾
        void void_shots(int i)
        {
            // Clears every live shot in all six groups; both phase sequences call it at frame 10.
            shot01.void_shot();
            shot02.void_shot();
            shot03.void_shot();
            shot04.void_shot();
            shot05.void_shot();
            shot06.void_shot();
        }
        /************************************************************/
        //行動選択
        int chose_act(int old_act)
        {
            // Slots that are not filled stay at -1, so act_list[0..num-1] holds the candidate
            // modes in ascending order.
            int[] act_list = new int[ACT_MAX];
            for (int j = 0; j < ACT_MAX; j++)
            {
                act_list[j] = -1;
            }

            // Finds the lowest count among enabled slots; disabled slots hold -1 and are skipped.
            // Example: counters 1 to 4 at 2, 1, 1 and 3 give a minimum of 1 and candidates 2 and
            // 3.
            int counter_min = 99999;
            for (int j = 0; j < ACT_MAX; j++)
            {
                if (act_counter[j] < counter_min && act_counter[j] > -1)
                {
                    counter_min = act_counter[j];
                }
            }

            int num = 0;
            for (int j = 0; j < ACT_MAX; j++)
            {
                // Using `<=` against the minimum keeps only the least-used slots. The inner loop
                // puts j into the first free place of act_list, then forces k to ACT_MAX to stop.
                if (act_counter[j] <= counter_min && act_counter[j] > -1)
                {
                    for (int k = 0; k < ACT_MAX; k++)
                    {
                        if (act_list[k] == -1)
                        {
                            act_list[k] = j;
                            k = ACT_MAX;
                            num++;
                        }
                    }
                }
            }

            if (num > 0)
            {
                // If the pick equals the previous mode, it is rerolled once. The reroll can land
                // on the same mode again, and a single candidate always repeats.
                int ran = rnd.Next(0, num);
                if (old_act == act_list[ran])
                {
                    ran = rnd.Next(0, num);
                }
                return act_list[ran];
            }

            // Reached only when no slot is enabled. The constructor enables slots 1 to 4, so with
            // the counters it sets up this line does not run.
            return 4;
        }

        /************************************************************/
        protected override void UpdateGameObjects()
        {
            // Wraps from just over 360 back by 360, so the value stays between 0 and 360.
            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // 加算色
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;

            int i = 0;
            // i advances only when the body is still alive. When Update reports it gone, the same
            // index is handled again after void_obj.
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    // ボス体力設定
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // 形態チェンジ
                    if (gameObjects[i].dead_flg == 0
                        && gameObjects[i].HP < HP_def * (1.0f - 0.5f))
                    {
                        gameObjects[i].HP = HP_def * (1.0f - 0.5f); // 共通耐久値を元に戻す
                        gameObjects[i].dead_flg = 1; // 死ぬフラグ
                        gameObjects[i].action_mode = 6;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    // 死亡
                    if(gameObjects[i].dead_flg == 2
                        && gameObjects[i].HP < 0)
                    {
                        gameObjects[i].dead_flg = 3; // 死ぬフラグ
                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }


                    // 行動設定
                    if (gameObjects[i].action_flg == false)
                    {
                        if (gameObjects[i].dead_flg == 0)
                        {
                            gameObjects[i].action_mode = chose_act(act_mode_flg);
                        }
                        else if (gameObjects[i].dead_flg > 0)
                        {
                            gameObjects[i].action_mode = chose_act(act_mode_flg);
                        }
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                        act_mode_flg = gameObjects[i].action_mode;
                        if (act_mode_flg < ACT_MAX && act_mode_flg > 0)
                        {
                            act_counter[act_mode_flg]++;
                        }
                    }

                    // データ送り
                    float act = gameObjects[i].action_timer;
                    // Modes 5, 8, 9 and 10 have no handler, so with those values nothing moves or
                    // fires. Mode 3 depends on the phase: action_3 in phase one and action_13
                    // afterward.
                    if (gameObjects[i].action_mode == 0)
                    {
                        action_0(i, act);
                    }
                    else if (gameObjects[i].action_mode == 1)
                    {
                        action_1(i, act);
                    }
                    else if (gameObjects[i].action_mode == 2)
                    {
                        action_2(i, act);
                    }
                    else if (gameObjects[i].action_mode == 3)
                    {
                        if (gameObjects[i].dead_flg == 0)
                        {
                            action_3(i, act);
                        }
                        else
                        {
                            action_13(i, act);
                        }
                    }
                    else if (gameObjects[i].action_mode == 4)
                    {
                        action_4(i, act);
                    }
                    else if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, act);
                    }
                    else if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, act);
                    }
                    else if (gameObjects[i].action_mode == 11)
                    {
                        action_11(i, act);
                    }
                    else if (gameObjects[i].action_mode == 12)
                    {
                        action_12(i, act);
                    }
                    else if (gameObjects[i].action_mode == 13)
                    {
                        action_13(i, act);
                    }

                    // Each shoulder offset is rotated by the body's X then Z rotation. Example:
                    // offset (0, -15, 0) with X at 0 and Z at 180 degrees becomes (0, 15, 0).
                    Vector3 Sd0 = shol_d_pos[0];
                    Sd0 = Vector3.Transform(Sd0,
                        Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    Sd0 = Vector3.Transform(Sd0,
                        Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 Sd1 = shol_d_pos[1];
                    Sd1 = Vector3.Transform(Sd1,
                        Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    Sd1 = Vector3.Transform(Sd1,
                        Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    Vector3 Sd2 = shol_d_pos[2];
                    Sd2 = Vector3.Transform(Sd2,
                        Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
                    Sd2 = Vector3.Transform(Sd2,
                        Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));

                    // 腕位置
                    for (int j = 0; j < 2; j++)
                    {
                        // Each arm gets its shoulder target and the body pose in degrees. Arm 0
                        // gets the bare body position as its body state, while arms 1 and 2 get
                        // the position plus their offsets. The loop over j sets both shoulders.
                        arm[0].set_target_shol_state(j,
                            gameObjects[i].Position + Sd0, Vector3.Zero);
                        arm[0].set_jiki_state(gameObjects[i].Position,
                            new Vector3(
                                MathHelper.ToDegrees( gameObjects[i].RotateAxis.X),
                                MathHelper.ToDegrees( gameObjects[i].RotateAxis.Y),
                                MathHelper.ToDegrees( gameObjects[i].RotateAxis.Z)));
                        arm[1].set_target_shol_state(j,
                            gameObjects[i].Position + Sd1, Vector3.Zero);
                        arm[1].set_jiki_state(gameObjects[i].Position + Sd1,
                            new Vector3(
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.X),
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y),
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
                        arm[2].set_target_shol_state(j,
                            gameObjects[i].Position + Sd2, Vector3.Zero);
                        arm[2].set_jiki_state(gameObjects[i].Position + Sd2,
                            new Vector3(
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.X),
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y),
                                MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
                    }

                    // The shared countdown runs only while the boss can take damage, and every
                    // shot group gets the current value each frame.
                    if (gameObjects[i].dead_timer == 0)
                    {
                        limit_timer--;
                    }
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);
                    shot03.set_limit_timer(limit_timer);
                    shot04.set_limit_timer(limit_timer);
                    shot05.set_limit_timer(limit_timer);
                    shot06.set_limit_timer(limit_timer);

                    i++;
                }
                else
                {
                    // The body is gone: base explosion plus an extra burst, a drop of 108 items,
                    // 50000 points and a sound. Then void_obj is called.
                    set_bom(i);
                    all_e.item.set_obj(gameObjects[i].Position, 108,
                        def_color * 1.5f, 2.5f, 1.5f, 180);
                    all_e.add_score(50000);
                    all_e.se.play_se_bom(1);
                    void_obj(i);

                }
            }

            // Keeps gameObjectCount from exceeding targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /*****************************************************************************/
        // モーション変化
        void shot_motion_update(int i, float stm)
        {
            // stm 1 raises shot_motion by 4 until it reaches 100, and a value that passes 100 is
            // set back to 100 on the next call. Any other stm lowers it by 2 toward 0 in the same
            // way. action_0 is the only caller.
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

        /*****************************************************************************/
        // モーション変化
        void back_motion_update(int i, float stm)
        {
            // Same ramp as shot_motion_update, applied to back_motion.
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
        /*****************************************************************************/
        public override void set_bom(int i)
        {
            // Base explosion first, then one extra long orange bom_ef_3 burst at the body
            // position.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position,
                120, 4, 0.3f, new Vector4(1, 0.4f, 0, 1));
        }

        /*****************************************************************************/
        public override void set_obj(Vector3 P, int act)
        {
            // 最大数以下なら設定
            if (gameObjectCount < targetObjectCount)
            {
                // Spawns only while there is free room below targetObjectCount. The heading gets a
                // random tilt of up to ±2.5 degrees on Z.
                Vector3 R = new Vector3(0, 0.23f, 0); // 動
                Vector4 eye_pos = new Vector4(0.0f, 0.0f, 180.0f, 0.0f);
                Vector3 roll = new Vector3(0, 0,
                    ((float)rnd.NextDouble() - 0.5f) * 5);// roll

                // 各データ設定
                gameObjects[gameObjectCount].set_obj(
                    P,
                    6, R, eye_pos, roll,
                    new Vector4(1f, 1f, 1f, 1f),
                    ID_count);

                ID_count += 1;
                // ID_count wraps after 29, so tags run from 0 to 29.
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                // The caller's act becomes the first mode that runs, without going through
                // chose_act.
                gameObjects[gameObjectCount].action_mode = act;

                // 体力設定
                gameObjects[gameObjectCount].set_HP(HP_def);
                gameObjects[gameObjectCount].set_hit_size(new Vector4(6.5f, 0, 0, 10520.7f));
                // dead_timer starts at 1, so the boss is immune and the limit countdown is held.
                // action_0 and action_6 are the only methods here that set it back to 0.
                gameObjects[gameObjectCount].dead_timer = 1;

                // 腕設定
                arm[0].set_obj(gameObjects[gameObjectCount].Position, 0);
                arm[1].set_obj(gameObjects[gameObjectCount].Position, 0);
                arm[2].set_obj(gameObjects[gameObjectCount].Position, 0);

                // つぎに出すものの、番号を決めて終了
                gameObjectCount++;
            }

        }
        /*****************************************************************************/
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Adds up the damage that all six shot groups deal to the probe at P. shot02 and
            // shot04 are checked with hit_check_damage_sord, and the rest with hit_check_damage.
            float all = 0;
            // 弾と接触

            all += shot01.hit_check_damage(P, H, D);
            all += shot02.hit_check_damage_sord(P, H, D);
            all += shot03.hit_check_damage(P, H, D);
            all += shot04.hit_check_damage_sord(P, H, D);
            all += shot05.hit_check_damage(P, H, D);
            all += shot06.hit_check_damage(P, H, D);

            return all;
        }

        /*****************************************************************************/
        public override Vector4 get_resist(int i)
        {
            // Hard difficulty lowers only the third component, from 0.7 to 0.5.
            if (all_e.get_hard() == 1)
            {
                return new Vector4(0.750f, 0.950f, 0.500f, 1);
            }
            return new Vector4(0.750f, 0.950f, 0.700f, 1);
        }

        /*****************************************************************************/
        // ダメージ
        public override void hit_damage(int i, float d)
        {
            // Normal hits are scaled twice. Phase one keeps 0.85 * 0.15 = 12.75% of d, and later
            // phases keep 0.85 * 0.1 = 8.5%. Example: d = 1000 removes 127.5 HP in phase one.
            // Nothing happens while dead_timer is not zero.
            d *= 0.85f;
            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.1f);
                }
            }
        }

        /*****************************************************************************/
        // ダメージ
        public override void hit_bom_damage(int i, float d)
        {
            // Bomb hits keep 0.7 * 0.2 = 14% in phase one and 0.7 * 0.15 = 10.5% afterward, and
            // they are also ignored while dead_timer is not zero.
            d *= 0.7f;
            if (gameObjects[i].dead_timer == 0)
            {
                if (gameObjects[i].dead_flg == 0)
                {
                    gameObjects[i].add_HP(-d * 0.2f);
                }
                else
                {
                    gameObjects[i].add_HP(-d * 0.15f);
                }
            }
        }

        /*****************************************************************************/
        // サブショットの種類
        public override int get_shot_type()
        {
            // Reports 5, which matches the five group indices, 0 to 4, handled by the accessors
            // below.
            return 5;
        }
        public override int get_shot_max(int sn)
        {
            // Group index mapping shared by every accessor below: 0 is shot01, 1 is shot03, 2 is
            // shot05, 3 is shot04's inner shot and 4 is shot06. shot02 is not exposed, and any
            // other index returns 0.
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
            if (sn == 3)
            {
                return shot04.shot.get_max();
            }
            if (sn == 4)
            {
                return shot06.get_max();
            }
            return 0;
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            // Same mapping as get_shot_max; an unknown index returns Vector3.Zero.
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
            if (sn == 3)
            {
                return shot04.shot.get_pos(i);
            }
            if (sn == 4)
            {
                return shot06.get_pos(i);
            }
            return Vector3.Zero;
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            // Same mapping; an unknown index returns Vector4.Zero.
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
            if (sn == 3)
            {
                return shot04.shot.get_hit_size(i);
            }
            if (sn == 4)
            {
                return shot06.get_hit_size(i);
            }
            return Vector4.Zero;
        }
        // この弾の威力
        public override float get_shot_damage(int sn, int i)
        {
            // Same mapping; an unknown index returns 0.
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
            if (sn == 3)
            {
                return shot04.shot.get_damage(i);
            }
            if (sn == 4)
            {
                return shot06.get_damage(i);
            }
            return 0;
        }
        // 接触した威力を渡す
        public override void hit_shot_damage(int sn, int i, float D)
        {
            // Same mapping, with separate if statements; an unknown index changes nothing.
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
            if (sn == 3)
            {
                shot04.shot.set_damage(i, D);
            }
            if (sn == 4)
            {
                shot06.set_damage(i, D);
            }
        }
        /*****************************************************************************/
        // オブジェクト表示
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // The destination blend is saved here and restored after all parts are drawn, because
            // each batch changes it.
            Blend old = GraphicsDevice.RenderState.DestinationBlend;

            for (int m = 0; m < M_MAX; m++)
            {
                // ループ
                int j = 0;
                int path_tec = 0;
                // 各サブメッシュを描画
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[m].ModelParts)
                {
                    // 最大数を超えていれば、リサイズ
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    // エフェクト設定
                    Effect effect = part.Effect;
                    float oya_scale = 1.0f; // dead_timer

                    // Part index 1 uses technique 0, and every other part uses technique 1.
                    if (j == 1)
                    {
                        path_tec = 0;
                    }
                    else
                    {
                        path_tec = 1;
                    }

                    // Both values are set before Begin_tec, so every part animates from the same
                    // wave_timer and add_color.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);

                    part.Begin_tec(eye.get_view(), //view
                        eye.get_projection(), // projection
                        eye.get_eye_pos(), // eyepos
                        path_tec); // パス指定名

                    // Call all instances.
                    int num = 0;
                    while (num < gameObjectCount)
                    {
                        // Work out how many we can draw this batch.
                        int instanceCount = Math.Min(gameObjectCount - num, part.MaxInstances);

                        // Fill the instancing arrays with data from our sprites.
                        for (int i = 0; i < instanceCount; i++)
                        {
                            // body_pos is added here, so the drill lean moves the drawn model
                            // without changing the hit position.
                            instanceParam0[i].X = gameObjects[num].Position.X + body_pos.X;
                            instanceParam0[i].Y = gameObjects[num].Position.Y + body_pos.Y;
                            instanceParam0[i].Z = gameObjects[num].Position.Z + body_pos.Z;
                            instanceParam0[i].W = gameObjects[num].Scale * oya_scale;
                            instanceParam1[i].X = gameObjects[num].RotateAxis.X; // 尻尾ｙ
                            instanceParam1[i].Y = gameObjects[num].RotateAxis.Y; // 尻尾ｚ
                            // Parts from index 3 up take their Y rotation from -head_roll.Z in
                            // radians, which makes those parts turn with the head.
                            if (j >= 3)
                            {
                                instanceParam1[i].Y = MathHelper
                                    .ToRadians(-head_roll.Z); // 尻尾ｚ
                            }
                            instanceParam1[i].Z = gameObjects[num].RotateAxis.Z; // 尻尾ｚ
                            instanceParam1[i].W = gameObjects[num].Rotation;
                            // Colors are boosted by 10%.
                            instanceParam2[i].X = gameObjects[num].color.X * 1.1f;
                            instanceParam2[i].Y = gameObjects[num].color.Y * 1.1f;
                            instanceParam2[i].Z = gameObjects[num].color.Z * 1.1f;

                            // Advance to the next sprite.
                            num++;
                        }

                        // Update the effect.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // Parts 5 and 6 are drawn twice: once with InverseSourceAlpha blending,
                        // then again with destination blend One, which adds the second draw on
                        // top. All other parts are drawn once.
                        if (j == 5 || j == 6)
                        {
                            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            effect.CommitChanges();
                            // Draw the batch.
                            part.Draw(instanceCount);
                            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                            part.Draw(instanceCount);
                        }
                        else
                        {
                            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            effect.CommitChanges();
                            // Draw the batch.
                            part.Draw(instanceCount);
                        }
                    }
                    part.End_tec(path_tec);

                    // j counts parts within the current model and restarts for each model.
                    j++;
                }

            }

            GraphicsDevice.RenderState.DestinationBlend = old;
        }

        /*****************************************************************************/
    }
}
