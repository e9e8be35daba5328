/*
 * A stage boss that drives each of its objects through numbered action modes every update, using
 * three bullet components it creates and owns. UpdateGameObjects refreshes the HP gauge, forces
 * phase changes when HP crosses thresholds, picks the next mode when the current one clears
 * action_flg, then calls the matching action method with action_timer as act. Each action method
 * reads the rotation as degrees through roll_convert_deg, edits it, and writes it back through
 * roll_convert_set. Phases run through dead_flg 0 → 1 (HP under half) → 2 (after the mode 6
 * sequence) → 3 (HP below zero) → 4. Hit tests and player-side collision queries are forwarded to
 * the shot components, and drawing fills per-part instance parameters.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class boss_01 : BOSS_01_INC
    {
        /// <summary>
        /// Passed to the base constructor as the model count; mod_name[0] is the only model name
        /// set here.
        /// </summary>
        private const int MOD_MAX = 1;

        /// <summary>
        /// Orange RGBA tint used for the flash in light, the entrance and defeat bursts, and,
        /// scaled by 1.5, the dropped items.
        /// </summary>
        Vector4 def_color = new Vector4(1.0f, 0.4f, 0.1f, 1.0f);

        //HP_def
        float HP_def = 50000.0f;

        /// <summary>
        /// Bullets tied to a boss ID: spawned with the object's ID, moved with it through
        /// set_pos_ID every update, and cleared per ID by shot_void.
        /// </summary>
        boss_01_shot_01 shot01;
        /// <summary>
        /// Its set_obj takes a leading type argument (0 in action_1/action_3, 1 in action_5), and
        /// hit_check queries it through hit_check_damage_sord.
        /// </summary>
        boss_01_shot_02 shot02;
        /// <summary>
        /// Ring and fan bullets used by action_1, action_3, action_4 and action_5; it is the pool
        /// exposed to the player side as shot number 1.
        /// </summary>
        boss_01_shot_03 shot03;

        //攻撃方法（前回と異なる物）
        int act_mode_flg;

        /// <summary>
        /// Last destination slot picked in action_1. A repeated roll is shifted by one so the same
        /// slot does not come twice in a row.
        /// </summary>
        int move_target_id;

        //射撃スピード調整
        float shot_03_counter;

        /// <summary>
        /// Aim angle in degrees (only Z is read). all_e.homing steers it toward target_pos five
        /// times per call in action_1 and action_3. The field keeps its value between calls and
        /// between modes, so each homing mode starts from wherever the last one left off.
        /// </summary>
        Vector3 shot_roll = new Vector3(0, 0, 0);

        /// <summary>
        /// Each shot component is added to game.Components, so the game updates and draws them on
        /// its own. This class still disposes them itself in Dispose.
        /// </summary>
        public boss_01(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST1/BOSS/boss_01";

            shot01 = new boss_01_shot_01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            shot02 = new boss_01_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new boss_01_shot_03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            damage = 100.0f;

            atk_damage = 20.0f;

            DrawOrder = 50;

            // Remaining time budget. UpdateGameObjects subtracts 1 per update while dead_timer is
            // 0 and forwards the value to all three shot pools.
            limit_timer = 7200.0f;
        }

        /// <summary>
        /// Disposes the three shot components before the base, since they were created here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Converts a rotation given in degrees into the radians stored in RotateAxis. The action
        /// methods work in degrees and call this last so that their edits take effect.
        /// </summary>
        private void roll_convert_set(int i, Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        /// <summary>
        /// Inverse of roll_convert_set. It reads RotateAxis back as degrees so that the action
        /// methods can ease and offset angles with degree constants.
        /// </summary>
        private Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;

            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }

        /// <summary>
        /// Spawns a small orange flash only when act is an even whole number, so calling it every
        /// update flashes on every second one.
        /// </summary>
        private void light(int i, float act)
        {
            if (act % 2.0f == 0)
            {
                all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position, 1, 10.0f, 2.0f, -0.1f, Vector3.Zero, def_color);
            }
        }

        /// <summary>
        /// Every fourth frame this fires four shot01 bullets at 90-degree steps around move_roll.
        /// From dead_flg 1 on, power alternates 1.5 and 3.0 between neighbouring bullets.
        /// </summary>
        private void set_gia(int i, float act, float d)
        {
            // Stays 1.0 for all four bullets until the boss has left phase 0.
            float power = 1.0f;

            // The cast gives 4, so this block runs when act is a multiple of 4. action_5 passes a
            // constant act of 4, which makes it fire on every call.
            if (act % (int)(4.0f) == 0)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (gameObjects[i].dead_flg > 0) power = 1.5f * ((j % 2) + 1);

                    // Offsets of 0, 90, 180 and 270 degrees on Z added to move_roll give a cross
                    // of four bullets.
                    Vector3 q = new Vector3(0.0f, 0.0f, 90 * j);

                    shot01.set_obj(gameObjects[i].ID, gameObjects[i].Position, gameObjects[i].move_roll + q, power);
                }
            }
        }

        //出現モーション
        private void action_0(int i, float act)
        {


            // Entrance sequence. dead_timer is counted up from set_obj's 1, so hits do nothing and
            // limit_timer does not run until it is reset to 0 at the end.
            Vector3 ROX = roll_convert_deg(i);

            gameObjects[i].dead_timer++;

            if (act < 120)
            {
                // Subtract, scale and add back moves the angles 1% of the remaining distance
                // toward (60, 0, -360) per call. For example, X goes from 0 to 0.6 on the first
                // call.
                ROX -= new Vector3(60, 0, -360);
                ROX *= 0.99f;
                ROX += new Vector3(60, 0, -360);

                gameObjects[i].eye_roll += 10.0f;
                // Same easing on height: Y moves 2% of the way toward 5 per call.
                gameObjects[i].Position.Y -= 5.0f;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += 5.0f;
            }

            // act of exactly 120 matches neither window, so that single update keeps the angles
            // unchanged.
            if (act > 120)
            {
                // Eases toward Z = 180 at 5% per call while raising shot_motion, which widens part
                // 1 in the draw code.
                ROX -= new Vector3(0, 0, 180);
                ROX *= 0.95f;
                ROX += new Vector3(0, 0, 180);

                shot_motion_update(i, 1);

                gameObjects[i].eye_roll -= 15.0f;

                if (act >= 270)
                {
                    light(i, act);
                }
            }

            // Two calls fire the same four-way cross twice, which gives 8 bullets whenever act is
            // a multiple of 4 from 270 on.
            if (act >= 270)
            {
                set_gia(i, act, 1.0f);
                set_gia(i, act, 1.0f);
            }

            // One-time burst at 270: two bom_ef_2 rings whose size, speed and fade scale with j =
            // 1 and 2, plus one bom_ef_3 shockwave.
            if (act == 270)
            {
                for (int j = 1; j < 3; j++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * j, 7.0f * j, 0.2f * j, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90.0f, 10.0f, 0.5f, def_color);
            }

            roll_convert_set(i, ROX);

            // Ends the entrance and makes the boss vulnerable. UpdateGameObjects then moves it to
            // mode 1.
            if (act > 300)
            {
                gameObjects[i].action_flg = false;

                gameObjects[i].dead_timer = 0;
            }

        }

        //放射形（ホーミング）
        private void action_1(int i, float act)
        {
            // Radial homing attack. The body drifts to a picked spot while fans of shot03 are
            // aimed along shot_roll.
            Vector3 ROX = roll_convert_deg(i);

            // Five homing steps per call make shot_roll track the target faster than a single step
            // would.
            for (int e = 0; e < 5; e++)
            {
                shot_roll = all_e.homing(gameObjects[i].Position, shot_roll, target_pos, 1.0f);
            }

            light(i, act);

            // At act 10 the volley counter resets and a destination is drawn. rnd.Next(0, 7) gives
            // 0 to 6, and a repeat becomes rr + 1, so a value up to 7 is possible. Slots 0, 6 and
            // 7 all land on the origin. Example: previous 3, rolled 3 → 4 → (-15, 7, 0).
            if (act == 10)
            {
                shot_03_counter = 0;

                int rr;

                rr = rnd.Next(0, 7);

                if (move_target_id != rr)
                {
                    move_target_id = rr;
                }
                else
                {
                    rr += 1;
                    move_target_id = rr;
                }

                switch (rr)
                {
                    case 0: gameObjects[i].target_pos = Vector3.Zero;
                        break;

                    case 1: gameObjects[i].target_pos = new Vector3(15.0f, 14.0f, 0.0f);
                        break;

                    case 2: gameObjects[i].target_pos = new Vector3(-15.0f, 14.0f, 0.0f);
                        break;

                    case 3: gameObjects[i].target_pos = new Vector3(15.0f, 7.0f, 0.0f);
                        break;

                    case 4: gameObjects[i].target_pos = new Vector3(-15.0f, 7.0f, 0.0f);
                        break;

                    case 5: gameObjects[i].target_pos = new Vector3(0.0f, 16.0f, 0.0f);
                        break;

                    default:
                        gameObjects[i].target_pos = Vector3.Zero;
                        break;
                }
            }

            // During the first 30 updates the angle eases 10% per call toward Z = 180.
            if (act < 30)
            {
                ROX -= new Vector3(0, 0, 180);
                ROX *= 0.9f;
                ROX += new Vector3(0, 0, 180);
            }

            // Between 30 and 180 the body turns slowly, spins its eye, and moves 2% of the way
            // toward target_pos per call.
            if (act > 30 && act < 180)
            {
                ROX.Z -= 1.0f;

                gameObjects[i].eye_roll += 5.0f;

                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += gameObjects[i].target_pos;

                if (act > 150 && act < 180)
                {
                    if (all_e.get_hard() == 1)
                    {
                        set_gia(i, act, 1.0f);
                    }
                }

                // Nested inside the 30–180 window, this block actually covers act 31 to 119, and
                // only runs when get_hard() returns 1.
                if (act > 10 && act < 120)
                {
                    if (all_e.get_hard() == 1)
                    {
                        float shot_roll_A;

                        shot_roll_A = shot_roll.Z;

                        if (act % 4 == 0)
                        {
                            all_e.bom_ef_2_enemy.set_obj(gameObjects[i].Position, 0, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                        }

                        if (act > 40)
                        {
                            int N = 6;

                            // N is the shot02 interval in updates: every 6th, or every 4th once
                            // dead_flg is above 0.
                            if (gameObjects[i].dead_flg > 0) N = 4;

                            float sped = 1.2f;

                            if (gameObjects[i].dead_flg > 0) sped = 1.4f;

                            float rand_r = 90.0f;
                            float rand_sped = 0.7f;

                            // At the origin slot the spread widens to a full circle, N halves (6→3
                            // or 4→2), and speed rises by 20% (1.2→1.44 or 1.4→1.68).
                            if (gameObjects[i].target_pos.Length() < 1)
                            {
                                rand_r = 360.0f;
                                rand_sped = 0.75f;

                                N /= 2;

                                sped *= 1.2f;

                            }

                            if (act % N == 0)
                            {
                                // Heading is shot_roll_A ± rand_r/2. The last argument is
                                // rand_sped plus up to half again; with the defaults that is 0.7
                                // to 1.05.
                                shot02.set_obj(0, gameObjects[i].Position, new Vector3(0.0f, 0.0f, shot_roll_A + (((float)rnd.NextDouble() - 0.5f) * rand_r)),
                                    sped, rand_sped + ((float)rnd.NextDouble() * (rand_sped * 0.5f)));
                            }
                        }
                    }
                }

                // Volley interval: every 30 updates once dead_flg is above 1, otherwise every 20.
                int A;

                if (gameObjects[i].dead_flg > 1)
                {
                    A = 30;
                }
                else
                {
                    A = 20;
                }

                if (act % A == 0)
                {
                    float add_roll = 30.0f;

                    // add_roll alternates 0 and 30 degrees between volleys, starting at 0 after
                    // the reset at act 10, so successive fans interleave.
                    if (shot_03_counter % 2 == 0) add_roll = 0;

                    // k gives three fans 60 degrees apart, and q gives nine spawn points 10
                    // degrees apart on a radius of 5. That is 27 bullets per volley, or 81 when
                    // dead_flg is above 1 (three speeds each, with a wider heading step of 2.5
                    // degrees per q).
                    for (float k = -1; k < 2; k++)
                    {
                        for (float q = -4; q < 5; q++)
                        {
                            Vector3 r = new Vector3(0.0f, 5.0f, 0.0f);
                            r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(shot_roll.Z + (q * 10.0f) + (k * 60.0f) + add_roll)));

                            if (gameObjects[i].dead_flg > 1)
                            {
                                for (float w = 0; w < 3; w++)
                                {
                                    shot03.set_obj(gameObjects[i].Position + r, shot_roll + new Vector3(0.0f, 0.0f, (q * 2.5f) + (k * 60.0f) + add_roll), 1.0f + (0.5f * w), 0.4f - (0.025f * w));
                                }
                            }
                            else
                            {
                                shot03.set_obj(gameObjects[i].Position + r, shot_roll + new Vector3(0.0f, 0.0f, (q * 1.0f) + (k * 60.0f) + add_roll), 1.5f, 0.4f);
                            }
                        }
                    }


                    shot_03_counter++;
                }
            }

            roll_convert_set(i, ROX);

            // Mode ends after act 210. The position keeps whatever point the easing reached.
            if (act > 210)
            {
                gameObjects[i].action_flg = false;
            }
        }

        //動作停止
        private void action_2(int i, float act)
        {
            // Pause mode: flashes, fires set_gia crosses between act 91 and 119, and ends after
            // 240.
            light(i, act);

            if (act > 90 && act < 120)
            {
                set_gia(i, act, 1.0f);
            }

            if (act > 240)
            {
                gameObjects[i].action_flg = false;
            }
        }

        //芯射形（ホーミング）
        private void action_3(int i, float act)
        {
            // Aimed homing attack. Unlike action_1, the body itself (ROX) turns toward target_pos
            // at homing rate 2.0.
            Vector3 ROX = roll_convert_deg(i);

            light(i, act);

            ROX = all_e.homing(gameObjects[i].Position, ROX, target_pos, 2.0f);

            for (int e = 0; e < 5; e++)
            {
                shot_roll = all_e.homing(gameObjects[i].Position, shot_roll, target_pos, 1.0f);
            }

            // The eye eases 5% per call toward ROX.Z + 90, so it follows the body's facing.
            gameObjects[i].eye_roll -= (ROX.Z + 90.0f);
            gameObjects[i].eye_roll *= 0.95f;
            gameObjects[i].eye_roll += (ROX.Z + 90.0f);

            // Every 25th act: three fans of five spawn points with two speeds each, 30 shot03
            // bullets per volley, alternating the 30-degree offset as in action_1.
            if (act % 25 == 0)
            {
                float add_roll = 30.0f;

                if (shot_03_counter % 2 == 0) add_roll = 0;

                for (float k = -1; k < 2; k++)
                {
                    for (float q = -2; q < 3; q++)
                    {
                        Vector3 r = new Vector3(0.0f, 5.0f, 0.0f);
                        r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(shot_roll.Z + (q * 10.0f) + (k * 60.0f) + add_roll)));

                        for (float w = 0; w < 2; w++)
                        {
                            shot03.set_obj(gameObjects[i].Position + r, shot_roll + new Vector3(0.0f, 0.0f, (q * 2.5f) + (k * 60.0f) + add_roll), 1.5f + (0.5f * w), 0.4f - (0.025f * w));
                        }
                    }
                }

                shot_03_counter++;
            }

            if (act > 30 && act < 300)
            {
                float shot_roll_A;

                // shot02 here is aimed along the body's facing (ROX.Z) rather than shot_roll, and
                // it fires from act 121 to 299.
                shot_roll_A = ROX.Z;

                if (act % 4 == 0)
                {
                    all_e.bom_ef_2_enemy.set_obj(gameObjects[i].Position, 0, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                }

                if (act > 120)
                {
                    int N = 6;

                    if (gameObjects[i].dead_flg > 0) N = 4;

                    float sped = 1.2f;

                    if (gameObjects[i].dead_flg > 0) sped = 1.4f;

                    float rand_r = 90.0f;
                    float rand_sped = 0.7f;

                    // The wide-spread case is keyed to the boss being within 2 units of the
                    // origin, not to the destination slot as in action_1.
                    if (gameObjects[i].Position.Length() < 2)
                    {
                        rand_r = 360.0f;
                        rand_sped = 0.75f;

                        N /= 2;

                        sped *= 1.2f;
                    }

                    if (act % N == 0)
                    {
                        shot02.set_obj(0, gameObjects[i].Position, new Vector3(0.0f, 0.0f, shot_roll_A + (((float)rnd.NextDouble() - 0.5f) * rand_r)),
                            sped, rand_sped + ((float)rnd.NextDouble() * (rand_sped * 0.5f)));
                    }
                }
            }

            if (act > 330)
            {
                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i, ROX);
        }

        //背面
        private void action_4(int i, float act)
        {
            // Back-ring attack. A ring of eight points at radius 6 turns with eye_roll, shows
            // markers first and then fires from the same points.
            Vector3 ROX = roll_convert_deg(i);

            light(i, act);

            if (act > 60 && act < 120)
            {
                set_gia(i, act, 1.0f);
            }

            // From act 121 to 479 eye_roll decreases by 0.5 per call and wraps once it passes
            // -360, so the angle stays bounded.
            if (act > 120 && act < 480)
            {
                gameObjects[i].eye_roll -= 0.5f;

                if (gameObjects[i].eye_roll < -360)
                {
                    gameObjects[i].eye_roll += 360f;
                }

                float q = ROX.Z + gameObjects[i].eye_roll + 90;

                // On even act values, eight markers are placed 45 degrees apart. These are effect
                // particles, not bullets.
                if (act % 2 == 0)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                        r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(q + (j * 45))));

                        all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position + r, 5.0f , 2.0f, -0.5f, new Vector4(0.4f, 1.0f, 0.6f, 1.0f));
                    }
                }

                // After act 240 the same eight angles fire shot03 on every third act, and the body
                // eases 2% per call toward the origin.
                if (act > 240)
                {
                    if (act % 3 == 0)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                            r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(q + (j * 45))));

                            shot03.set_obj(gameObjects[i].Position + r, new Vector3(0.0f, 0.0f, q + (j * 45)), 1.5f, 0.4f);
                        }
                    }

                    gameObjects[i].Position *= 0.98f;
                }
            }

            // After act 480 the back part shrinks (back_motion falling by 2 per call) and
            // back_roll counter-rotates by 5 per call until the mode ends after 540.
            if (act > 480)
            {
                back_motion_update(i, 0);

                gameObjects[i].back_roll -= 5;
            }

            if (act > 540)
            {
                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i, ROX);

        }

        //全方位攻撃
        private void action_5(int i, float act)
        {
            // All-direction attack, chosen instead of action_4 once dead_flg is above 0, and
            // started directly by action_6. It runs two rotating emitters: a pair on eye_roll
            // firing shot02 and a six-way ring on back_roll firing shot03.
            Vector3 ROX = roll_convert_deg(i);

            light(i, act);

            if (act < 60)
            {
                // For the first 60 updates the back part grows by 4 per call and spins 5 degrees
                // per call.
                back_motion_update(i, 1);

                gameObjects[i].back_roll += 5;
            }

            if (act > 60 && act < 150)
            {
                // A constant act of 4 passes set_gia's multiple-of-4 test, so every call from 61
                // to 149 fires a four-bullet cross.
                set_gia(i, 4.0f, 2.0f);
            }

            if (act > 120 && act < 720)
            {
                gameObjects[i].back_roll += 0.5f;

                if (gameObjects[i].back_roll > 360)
                {
                    gameObjects[i].back_roll -= 360f;
                }

                gameObjects[i].eye_roll -= 1.0f;

                if (gameObjects[i].eye_roll < -360)
                {
                    gameObjects[i].eye_roll += 360f;
                }

                float q = ROX.Z + gameObjects[i].eye_roll + 90;

                if (act % 4 == 0)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                        r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(q + (j * 180))));

                        all_e.bom_ef_2_enemy.set_obj(gameObjects[i].Position + r, 0, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                    }
                }

                if (act > 300)
                {
                    // The test is true for every whole act, so after 300 each call fires 4 shot02
                    // type-1 bullets: two opposite sides, two each. Each bullet is jittered by a
                    // random offset of radius 0.85.
                    if (act % 1 == 0)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            for (int k = 0; k < 2; k++)
                            {
                                Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                                r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(q + (j * 180))));

                                Vector3 r2 = new Vector3(0.0f, 0.85f, 0.0f);
                                r2 = Vector3.Transform(r2, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360.0f)));

                                shot02.set_obj(1, gameObjects[i].Position + r + r2, new Vector3(0.0f, 0.0f, q + (j * 180)), 1.5f, 1.5f + ((float)rnd.NextDouble() * 0.5f));
                            }
                        }
                    }

                    // This easing and the one in the next block both apply from act 301 to 719, so
                    // the position scales by 0.98² ≈ 0.96 per call there.
                    gameObjects[i].Position *= 0.98f;
                }
            }

            if (act > 120 && act < 720)
            {

                // The six-way ring follows back_roll, which advances 0.5 per call, so it turns
                // against the eye pair.
                float qq = gameObjects[i].back_roll;

                if (act % 2 == 0)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                        r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(qq + (j * 60))));

                        all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position + r, 5.0f, 2.0f, -0.5f, new Vector4(1.0f, 1.0f, 0.5f, 1.0f));
                    }
                }

                if (act > 240)
                {
                    if (act % 3 == 0)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            Vector3 r = new Vector3(0.0f, 6.0f, 0.0f);
                            r = Vector3.Transform(r, Matrix.CreateRotationZ(MathHelper.ToRadians(qq + (j * 60))));

                            shot03.set_obj(gameObjects[i].Position + r, new Vector3(0.0f, 0.0f, qq + (j * 60)), 1.0f, 0.4f);
                        }
                    }

                    gameObjects[i].Position *= 0.98f;
                }
            }

            // From act 841 the back part retracts, and the mode ends after 920.
            if (act > 840)
            {
                back_motion_update(i, 0);

                gameObjects[i].back_roll -= 5;
            }

            if (act > 920)
            {
                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i, ROX);
        }

        //体力が無くなり体の一部が爆発
        private void action_6(int i, float act)
        {
            // Half-HP breakdown. It is entered with dead_flg 1 and, while it runs, counts
            // dead_timer up so hits do no damage.
            Vector3 ROX = roll_convert_deg(i);

            gameObjects[i].dead_timer++;

            gameObjects[i].Position *= 0.98f;

            // Clears this boss's shot01 bullets and every shot02 and shot03 bullet once, at act
            // 10.
            if (act == 10)
            {
                shot_void(i);
            }

            if (act < 360)
            {
                if (act % 5 == 0)
                {
                    Vector3 rr = new Vector3(0.0f, (float)rnd.NextDouble() * 6.0f, 0.0f);
                    // ToRadians of a value in -0.5..0.5, multiplied by 360, gives an angle in
                    // -π..π, so the random offset covers a full turn within radius 6.
                    rr = Vector3.Transform(rr, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360.0f));
                    all_e.item.set_obj(gameObjects[i].Position + rr, 3, def_color * 1.5f, 2.0f, 1.25f, 180.0f);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + rr, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                    all_e.se.play_se_bom(4);
                }

                // The body tilts steadily while exploding, then from act 360 on eases 10% per call
                // back toward zero rotation.
                ROX.X += 0.2f;
                ROX.Y -= 0.15f;
            }
            else
            {
                ROX *= 0.9f;
            }

            if (act == 420)
            {
                all_e.se.play_se_voice(6);
            }

            // From act 481 the object re-enters combat: phase 2, vulnerable again, in mode 5 from
            // timer 0. The mode change means action_6 is not called again.
            if (act > 480)
            {
                gameObjects[i].dead_flg = 2;

                gameObjects[i].dead_timer = 0.0f;


                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 5;
                gameObjects[i].action_timer = 0;
            }

            roll_convert_set(i, ROX);
        }

        //倒れる
        private void action_7(int i, float act)
        {
            // Final defeat sequence, entered at dead_flg 3. It is invulnerable through dead_timer
            // and drifts 1% per call toward the origin.
            Vector3 ROX = roll_convert_deg(i);

            gameObjects[i].dead_timer++;

            gameObjects[i].Position *= 0.99f;

            if (act == 10)
            {
                shot_void(i);
            }

            if (act < 460)
            {
                // Small explosions with item drops every 8th act, and larger ones within radius 10
                // every 30th, up to act 459.
                if (act % 8 == 0)
                {
                    Vector3 rr = new Vector3(0.0f, (float)rnd.NextDouble() * 8.0f, 0.0f);
                    rr = Vector3.Transform(rr, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360.0f));
                    all_e.item.set_obj(gameObjects[i].Position + rr, 2, def_color * 1.5f, 2.0f, 1.25f, 180.0f);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + rr, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                    all_e.se.play_se_bom(4);
                }

                if (act % 30 == 0)
                {
                    Vector3 rr = new Vector3(0.0f, (float)rnd.NextDouble() * 10.0f, 0.0f);
                    rr = Vector3.Transform(rr, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360.0f));
                    all_e.item.set_obj(gameObjects[i].Position + rr, 10, def_color * 1.5f, 2.0f, 1.25f, 180.0f);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + rr, 5, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + rr, 30.0f, 2.0f, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                ROX.X -= 0.15f;
                ROX.Y += 0.1f;
            }

            // After act 460 this shows the text effect and sets dead_flg to 4 on each call.
            if (act > 460)
            {
                all_e.inte.set_text_flg(120.0f, gameObjects[i].Position, 1.0f, 40.0f, true, new Vector4(0.8f, 0.5f, 0.1f, 1.0f));

                gameObjects[i].dead_flg = 4;
            }

            roll_convert_set(i, ROX);
        }

        /// <summary>
        /// Processes each object once per update. i advances only when Update reports the object
        /// alive. Otherwise the slot gets a defeat burst, drops, score and bullet clearing,
        /// void_obj is called, and the same index is examined again.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    //HPゲージ更新
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    //HPで行動変化
                    //50%
                    if (gameObjects[i].dead_flg == 0)
                    {
                        // Crossing half HP in phase 0 clamps HP to exactly 25000 and interrupts
                        // whatever mode was running. Example: HP 26000 → 24000 becomes 25000 and
                        // starts mode 6.
                        if (gameObjects[i].HP < HP_def * 0.5f)
                        {
                            gameObjects[i].HP = HP_def * 0.5f;

                            gameObjects[i].dead_flg = 1;

                            gameObjects[i].action_mode = 6;

                            gameObjects[i].action_flg = true;
                            gameObjects[i].action_timer = 0;
                        }
                    }

                    // The HP below zero check only runs in phase 2. During phase 1, action_6's
                    // dead_timer keeps damage from applying.
                    if (gameObjects[i].dead_flg == 2)
                    {
                        if (gameObjects[i].HP < 0)
                        {
                            gameObjects[i].dead_flg = 3;

                            gameObjects[i].action_mode = 7;

                            gameObjects[i].action_flg = true;
                            gameObjects[i].action_timer = 0;
                        }
                    }

                    // Mode rotation: after mode 1 comes 3 or 4 (5 instead of 4 from phase 1 on),
                    // and any other finished mode returns to 1. A pick equal to act_mode_flg falls
                    // back to 1.
                    if (gameObjects[i].action_flg == false)
                    {
                        if (gameObjects[i].action_mode == 1)
                        {
                            int rr;

                            rr = rnd.Next(0, 2);

                            switch (rr)
                            {
                                case 0:
                                    gameObjects[i].action_mode = 3;
                                    break;

                                case 1:
                                    gameObjects[i].action_mode = 4;
                                    if (gameObjects[i].dead_flg > 0)
                                        gameObjects[i].action_mode = 5;
                                    break;

                                default:
                                    gameObjects[i].action_mode = 1;
                                    break;
                            }

                            if (act_mode_flg == gameObjects[i].action_mode)
                            {
                                gameObjects[i].action_mode = 1;
                                act_mode_flg = gameObjects[i].action_mode;
                            }
                        }
                        else
                        {
                            gameObjects[i].action_mode = 1;
                        }
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    // act is read before dispatch, so each action method sees the timer as it was
                    // at this point in the update.
                    float act = gameObjects[i].action_timer;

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
                        action_3(i, act);
                    }
                    else if (gameObjects[i].action_mode == 4)
                    {
                        action_4(i, act);
                    }
                    else if (gameObjects[i].action_mode == 5)
                    {
                        action_5(i, act);
                    }
                    else if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, act);
                    }
                    else if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, act);
                    }

                    // Passes the current position and rotation to shot01 for the ID-linked
                    // bullets. This runs after the action so they follow this update's movement.
                    shot01.set_pos_ID(gameObjects[i].ID, gameObjects[i].Position, gameObjects[i].RotateAxis);

                    shot01.sort_one(gameObjects[i].ID);

                    // The time limit counts only while the boss is vulnerable, not during the
                    // entrance or the breakdown and defeat sequences.
                    if (gameObjects[i].dead_timer == 0)
                        limit_timer -= 1.0f;


                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);
                    shot03.set_limit_timer(limit_timer);

                    // Only a surviving object advances the index. See the else branch below.
                    i++;
                }
                else
                {
                    set_bom(i);

                    all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180.0f);

                    all_e.add_score(5000);
                    all_e.se.play_se_bom(1);

                    shot_void(i);

                    void_obj(i);
                }
            }
            //念のため
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        //弾全消し
        private void shot_void(int i)
        {
            // shot01 is cleared only for this boss's ID, while shot02 and shot03 are cleared
            // entirely.
            shot01.void_ID(gameObjects[i].ID);

            shot02.void_shot();
            shot03.void_shot();
        }

        //射撃体勢アニメーション
        private void shot_motion_update(int i, float stm)
        {
            // stm 1 raises shot_motion by 4 toward 100 (25 calls from 0), and any other value
            // lowers it by 2 toward 0 (50 calls). A value off the step grid can pass 100 by up to
            // 4 for one call before the next call clamps it.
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
        /// Same ramp as shot_motion_update, applied to back_motion, which scales parts 2 and up in
        /// the draw code.
        /// </summary>
        private void back_motion_update(int i, float stm)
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

        //弾消去時の演出・交代情報
        public override void set_bom(int i)
        {
            // Adds a large orange shockwave on top of the base defeat effect.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120.0f, 4.0f, 0.3f, new Vector4(1.0f, 0.4f, 0f, 1.0f));
        }

        public override void set_obj(Vector3 P, int act)
        {
            // Does nothing when every slot is already in use.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 S = new Vector3(0, 0.23f, 0);
                Vector4 R = new Vector4(0, 0, 180, 0);

                //全部の火力が来る角度を少しズラして渡す
                Vector3 MOVE = new Vector3(0, 0, (((float)rnd.NextDouble() - 0.5f) * 5.0f));

                // Uses the next free slot. ID_count ties the object to its bullet slot in shot01
                // and cycles 0 to 29, so a 31st spawn reuses ID 0.
                gameObjects[gameObjectCount++].set_obj(P, 6, S, R, MOVE, new Vector4(1, 1, 1, 1), ID_count);
                //スタートタイマーのリセット
                shot01.set_ID_timer(ID_count, 0);

                //ショットカウントクリア
                shot01.void_shot_ID_count(ID_count);

                shot01.set_pos_ID(ID_count, gameObjects[gameObjectCount - 1].Position, gameObjects[gameObjectCount - 1].RotateAxis);

                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                //設定初期化
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(6, 0, 0, 10520.7f));

                //イベントがどうこうなるまでカウントしない
                gameObjects[gameObjectCount - 1].dead_timer = 1.0f;
            }
        }

        //ヒットカウント
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float DA;

            DA = 0.0f;

            // Total damage at P is the sum from the three bullet pools. shot02 goes through its
            // own sord check.
            DA += shot01.hit_check_damage(P, H, D);

            DA += shot02.hit_check_damage_sord(P, H, D);

            DA += shot03.hit_check_damage(P, H, D);

            return DA;
        }

        public override Vector4 get_resist(int i)
        {
            float m;

            m = 1.0f;

            // Only the Y component changes: 1.2 when get_hard() returns 1, otherwise 1.0.
            if (all_e.get_hard() == 1)
            {
                m = 1.2f;
            }

            return new Vector4(1.0f, m, 1.0f, 1.0f);
        }

        //ヒットダメージ1
        public override void hit_damage(int i, float D)
        {
            // Normal hits are cut to 90% from phase 2 on. They apply at 80%, and only while
            // dead_timer is 0. Example: D = 100 in phase 2 → 90 → HP -72.
            if (gameObjects[i].dead_flg > 1)
            {
                D *= 0.9f;
            }

            if (gameObjects[i].dead_timer == 0)
                gameObjects[i].add_HP(-D * 0.8f);
        }

        //ヒットダメージボム
        public override void hit_bom_damage(int i, float D)
        {
            // Bomb hits are cut to 80% from phase 2 on, then applied at 80%. Example: D = 100 → 80
            // → HP -64.
            if (gameObjects[i].dead_flg > 1)
            {
                D *= 0.8f;
            }

            if (gameObjects[i].dead_timer == 0)
                gameObjects[i].add_HP(-D * 0.8f);
        }

        //自身の攻撃の座標取得用
        public override int get_shot_type()
        {
            return 2;
        }

        /// <summary>
        /// Shot number 0 maps to shot01 and 1 to shot03. shot02 is not exposed, and other numbers
        /// give 0.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot01.get_max();
            }
            else if (sn == 1)
            {
                return shot03.get_max();
            }

            return 0;
        }

        /// <summary>
        /// Same number mapping as get_shot_max. Unknown numbers give Vector3.Zero.
        /// </summary>
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_pos(i);
            }
            else if (sn == 1)
            {
                return shot03.get_pos(i);
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Same mapping. Unknown numbers give a zero hit size.
        /// </summary>
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_hit_size(i);
            }
            else if (sn == 1)
            {
                return shot03.get_hit_size(i);
            }

            return Vector4.Zero;
        }

        /// <summary>
        /// Same mapping. Unknown numbers give 0 damage.
        /// </summary>
        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_damage(i);
            }
            else if (sn == 1)
            {
                return shot03.get_damage(i);
            }

            return 0.0f;
        }

        /// <summary>
        /// Forwards a hit on one of this boss's bullets to shot01 or shot03. Other numbers are
        /// ignored.
        /// </summary>
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)
            {
                shot01.set_damage(i, D);
            }
            else if (sn == 1)
            {
                shot03.set_damage(i, D);
            }
        }

        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int j = 0; j < M_MAX; j++)
            {
                int part_num;

                part_num = 0;

                int tec = 0;
                
                int act_Ef;

                // part_num counts model parts in order. Part 1 scales and turns with shot_motion and
                // eye_roll, parts 2 and up with back_motion and back_roll, and part 4 is drawn
                // with tec 1.
                foreach (InstancePipeline.InstancedModelPart mesh in instancedModel[j].ModelParts)
                {
                    // The shared parameter arrays only grow, to the largest MaxInstances seen, so
                    // one allocation covers later parts.
                    if (instanceParam0.Length < mesh.MaxInstances)
                    {
                        instanceParam0 = new Vector4[mesh.MaxInstances];
                        instanceParam1 = new Vector4[mesh.MaxInstances];
                        instanceParam2 = new Vector4[mesh.MaxInstances];
                    }

                    Effect effect = mesh.Effect;

                    int gameObjectIndex = 0;

                    act_Ef = 1;

                    if (part_num == 4) tec = 1;
                    else tec = 0;

                    //矩形構築
                    mesh.Begin_tec(eye.get_view(),eye.get_projection(),eye.get_eye_pos(),tec);

                    // Objects are drawn in batches of at most MaxInstances. Example: 5 objects
                    // with MaxInstances 4 draw as 4, then 1.
                    while (gameObjectIndex < gameObjectCount)
                    {
                        int batchCount = Math.Min(gameObjectCount - gameObjectIndex, mesh.MaxInstances);

                        for (int i = 0; i < batchCount; i++)
                        {
                            instanceParam0[i].X = gameObjects[gameObjectIndex].Position.X;
                            instanceParam0[i].Y = gameObjects[gameObjectIndex].Position.Y;
                            instanceParam0[i].Z = gameObjects[gameObjectIndex].Position.Z;
                            
                            if (part_num == 1)
                            {
                                // The scale factor runs from 0.5 at shot_motion 0 to 1.0 at 100,
                                // so part 1 is half size when retracted.
                                instanceParam0[i].W = gameObjects[gameObjectIndex].Scale * ((gameObjects[gameObjectIndex].shot_motion / 100.0f) * 0.5f + 0.5f);
                            }
                            else if (part_num >= 2)
                            {
                                instanceParam0[i].W = gameObjects[gameObjectIndex].Scale * ((gameObjects[gameObjectIndex].back_motion / 100.0f) * 0.5f + 0.5f);
                            }
                            else
                            {
                                // act_Ef is always 1 here, so other parts use the plain scale.
                                instanceParam0[i].W = gameObjects[gameObjectIndex].Scale * act_Ef;
                            }

                            instanceParam1[i].X = gameObjects[gameObjectIndex].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[gameObjectIndex].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[gameObjectIndex].RotateAxis.Z;
                            // W carries the base Rotation. Part 1 adds eye_roll and parts 2 and up
                            // add back_roll, each converted from degrees.
                            instanceParam1[i].W = gameObjects[gameObjectIndex].Rotation;
                            
                            if (part_num == 1)
                            {
                                instanceParam1[i].W += MathHelper.ToRadians(gameObjects[gameObjectIndex].eye_roll);
                            } 
                            if (part_num >= 2)
                            {
                                instanceParam1[i].W += MathHelper.ToRadians(gameObjects[gameObjectIndex].back_roll);
                            }

                            instanceParam2[i].X = gameObjects[gameObjectIndex].color.X;
                            instanceParam2[i].Y = gameObjects[gameObjectIndex].color.Y;
                            instanceParam2[i].Z = gameObjects[gameObjectIndex].color.Z;
                            instanceParam2[i].W = gameObjects[gameObjectIndex].color.W;
                            
                            gameObjectIndex++;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // CommitChanges pushes the new parameter values to the device before the
                        // instanced draw.
                        effect.CommitChanges();

                        mesh.Draw(batchCount);
                    }

                    // Closes the technique chosen for this part with the same tec used to begin
                    // it.
                    mesh.End_tec(tec);

                    part_num++;
                }
            }
        }
    }
}
