/*
 * Runs one boss enemy. Each frame the update step picks a timed attack pattern, turns the boss
 * toward target_pos with chained homing calls, moves it with a decaying boost vector and feeds its
 * state to three shot components it owns. The action methods share boost_vector, the sword flag,
 * add_eye_point and the last chosen mode, and they hand control to each other by rewriting
 * action_mode, action_flg and action_timer. The timer dead_timer both runs the entrance and death
 * sequences and blocks every hit while it is above zero. Hits on the boss are scaled down, and
 * drawing uploads per-instance data to the shader in batches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class ARENA_04 : BOSS_01_INC
    {
        /// <summary>
        /// Passed to the base constructor as the model count; only mod_name[0] is filled in, which
        /// matches the value 1.
        /// </summary>
        const int MOD_MAX = 1;
        const int s1_max = 2;//探索範囲


        /// <summary>
        /// shot01 is fired by action_2 and shot02 by action_3, and both are reached by index
        /// through the get_shot_* methods with sn 0 and 1. shot03 is a part that is switched on and
        /// off with set_selected_flg/set_action_flg and adds its own hit_check.
        /// </summary>
        ARENA_E4_SHOT01 shot01;
        ARENA_E4_SHOT02 shot02;
        ARENA_E4_SHOT03 shot03;


        /// <summary>
        /// Holds the last randomly chosen mode so the next roll can avoid repeating it; a repeat is
        /// replaced with mode 1, so mode 1 itself can still come up twice in a row.
        /// </summary>
        int act_mode_flg;

        /// <summary>
        /// Goes up by 4 per update and wraps into the range 0..360. It reaches the shader as the
        /// "timer" parameter in radians.
        /// </summary>
        float wave_timer;
        /// <summary>
        /// Counts up only while sord_flg is 1 and is clamped at 100.
        /// </summary>
        float sord_timer;
        /// <summary>
        /// Either 0 or 1, changed only through set_sord_flg; sord_action reads it to decide whether
        /// the sword values grow or shrink.
        /// </summary>
        int sord_flg;

        /// <summary>
        /// Tint for this boss's effects; item drops use it scaled by 1.5.
        /// </summary>
        Vector4 def_color = new Vector4(4.0f, 0.1f, 4.0f, 1.0f);

        /// <summary>
        /// Starting HP of every spawned object, and also the maximum HP reported to all_e each
        /// frame.
        /// </summary>
        float HP_def = 8000.0f;
        Vector3 move_act_roll = Vector3.Zero;

        /// <summary>
        /// Written by map_eye_move and returned unchanged by get_add_eye_point.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;


        jiki_gun_13_effect_02_enemy ring_ef;

        /// <summary>
        /// These three sword values are eased every frame by sord_action according to sord_flg.
        /// </summary>
        float sord_scale = 1;
        Vector3 sord_roll = Vector3.Zero;
        Vector3 sord_pos = Vector3.Zero;

         /// <summary>
         /// Impulses from the action methods add up here. UpdateGameObjects rotates the sum by the
         /// boss's Z angle, adds it to the position and decays it, so its Y axis means "forward
         /// along the boss's facing".
         /// </summary>
         Vector3 boost_vector = Vector3.Zero;

        /// <summary>
        /// Creates the three shot components and the ring effect and adds each to game.Components,
        /// so the game updates and draws them alongside this boss.
        /// </summary>
        public ARENA_04(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;

            mod_name[0]="MODEL/ARENA/04/ARENA4";

            shot01 = new ARENA_E4_SHOT01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            shot02 = new ARENA_E4_SHOT02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new ARENA_E4_SHOT03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            ring_ef = new jiki_gun_13_effect_02_enemy(game, E, AL, Random_Seed);
            game.Components.Add(ring_ef);

            damage = 100.0f;
            atk_damage = 0;

            // Sets this component's draw position relative to the other components.
            this.DrawOrder = 21;

            // 3600 * 3 = 10800. UpdateGameObjects takes 1 off each frame while dead_timer is 0 and
            // passes the value to shot01 and shot02.
            limit_timer = 3600.0f*3;


        }

        /// <summary>
        /// Disposes the four components created in the constructor before running the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();

            ring_ef.Dispose();

            base.Dispose(disposing);
        }

        //オブジェクトの回転角セット
        void roll_convert_set(int i, Vector3 R)
        {
            // The action methods work in degrees; this writes a degree vector back into RotateAxis
            // as radians and reverses roll_convert_deg.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }//オブジェクトの回転角セット

        //オブジェクトの回転角取得(Degree用)
        Vector3 roll_convert_deg(int i)
        {
            // Reads RotateAxis back as degrees, so each action method starts from the angle left
            // by the previous frame.
            Vector3 temp = Vector3.Zero;

            temp.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            temp.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            temp.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return temp;
        }//オブジェクトの回転角取得(Degree用)


        /// <summary>
        /// Spawns the effect at P only when act is even.
        /// </summary>
        void light(int i, float act, Vector3 P)
        {
            if (act % 2 == 0)
            {
                all_e.bom_ef_2_enemy.set_obj_4
                    (P, 1,
                    12.0f, 5.0f, -0.2f, Vector3.Zero, def_color);
            }
        }

         //ボスの目線の移動状況を使って
        //自機の照準の座標を変更
        public override Vector3 get_add_eye_point()
        {
            // Returns the point last computed by map_eye_move; once map_eye_move stops updating,
            // the same point keeps coming back.
            return add_eye_point;
        }//ボスの目線の移動状況を使って

        /// <summary>
        /// x = 1 sets the flag only when it is 0 and x = 0 always clears it; any other x changes
        /// nothing.
        /// </summary>
        void set_sord_flg(int x)
        {
            if (x == 1 && sord_flg == 0)
            {
                sord_flg = 1;
            }
            if (x == 0)
            {
                sord_flg = 0;
            }
        }

        /// <summary>
        /// Eases the sword values each frame. Subtracting a target, scaling, then adding the target
        /// back moves a value a fixed fraction of the way toward it: sord_roll.X = 0 gives (0 +
        /// 120) * 0.95 - 120 = -6, which is 5% of the way to -120.
        /// </summary>
        void sord_action(Vector3 R)
        {
            if (sord_flg == 0)
            {
                // Shrinking stops at the first value at or below 0.8, which can overshoot: from
                // 1.0 the steps are 0.9, 0.81, 0.729.
                if (sord_scale > 0.8f)
                {
                    sord_scale *= 0.9f;
                }
                sord_roll -= new Vector3(-120, 0, 0);
                sord_roll *= 0.95f;
                sord_roll += new Vector3(-120, 0, 0);

            }
            else
            {
                // Raised sword: grows 5% per frame until it reaches 1.2 and is then clamped there,
                // while roll and position decay toward zero.
                sord_timer++;

                if (sord_timer > 100)
                {
                    sord_timer = 100;
                }

                if (sord_scale < 1.2f)
                {
                    sord_scale *= 1.05f;
                }
                else
                {
                    sord_scale = 1.2f;
                }
                sord_roll *= 0.85f;
                sord_pos *= 0.85f;
            }
        }

        /// <summary>
        /// Entrance pattern, run when an object is spawned with act 0. It raises dead_timer every
        /// frame, so hit_check returns 0 and hit_damage ignores hits until the reset at the end.
        /// </summary>
        void action_0(int i, float act)
        {
            Vector3 temp = roll_convert_deg(i);

            //動く処理

            gameObjects[i].dead_timer += 1;

            if (act < 120)
            {
                // Eases the Z angle 5% per frame toward 180 degrees.
                temp -= new Vector3(0, 0, 180);
                temp *= 0.95f;
                temp += new Vector3(0, 0, 180);

                shot_motion_update(i, 1);

                gameObjects[i].eye_roll += 10;

                // Eases Y toward -5: (Y + 5) * 0.98 - 5. Between 120 and 149 the next branch eases
                // it back toward +5 at 5% per frame.
                gameObjects[i].Position.Y -= -5;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            else if (act < 150)
            {
                gameObjects[i].Position.Y -= 5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }

            // At act 150 the boss bursts once: it spawns two rings of growing size and adds a side
            // impulse.
            if (act == 150)
            {
                for (int ii = 1; ii < 3; ii++)
                {
                    all_e.bom_ef_2_enemy.set_obj_4
                        (gameObjects[i].Position, 1,
                        30 * ii, 7.0f * ii, 0.2f * ii, Vector3.Zero, def_color);
                }

                all_e.bom_ef_3_enemy.set_obj
                    (gameObjects[i].Position, 90,
                    10, 0.5f, def_color);

                // rnd.Next(-1, 1) returns -1 or 0 because the upper bound is exclusive. A 0 is
                // turned into 1, so X is ±1 and then ±1.25 after scaling, before it is rotated by
                // the current Z angle.
                Vector3 V = new Vector3(rnd.Next(-1, 1), 0, 0);

                if (V.X == 0) { V.X = 1; }
                V *= 1.25f;

                V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));

                boost_vector += V;
            }

            // Each call feeds its result into the next, so the homing step is applied three times
            // per frame.
            if (act >= 150)
            {
                for (int ii = 0; ii < 3; ii++)
                {
                    temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 2.0f);
                }
            }

            roll_convert_set(i, temp);

            // From act 176 the entrance ends. With action_flg false the next update rolls a new
            // mode, and with dead_timer at 0 the boss can be hit and limit_timer starts counting
            // down.
            if (act > 175)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }
        }

        //推進ノズル風エフェクト
        void boost_effect(int i, Vector3 R)
        {
            // Exhaust drift along the boss's local -Y, turned by its Z angle.
            Vector3 M = new Vector3(0, -0.3f, 0);
            M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

            // ii takes only the values -1 and 1, placing two emitters 5 units out at ±45 degrees
            // from the boss's down direction.
            for (int ii = -1; ii < 2; ii += 2)
            {
                Vector3 temp_P = new Vector3(0, -5, 0);
                temp_P = Vector3.Transform(temp_P, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + (45 * ii))));

                all_e.bom_ef_enemy.set_obj_4
                    (gameObjects[i].Position + temp_P, 1,
                    30, 4.0f, -0.025f, M, new Vector4(1, 0.5f, 0, 0.8f));
            }
        }//推進ノズル風エフェクト

        /// <summary>
        /// Sword charge pattern. The sword is raised while the boss turns toward the target, then
        /// it closes in with distance-based speed and finally lunges with shot03 active. If the
        /// target is more than 50 units away during the approach, it switches to action_2.
        /// </summary>
        void action_1(int i, float act)
        {

            Vector3 temp = roll_convert_deg(i);

            if (act < 50)
            {
                if (act == 10)
                {
                    // rnd.Next(-1, 2) gives -1, 0 or 1 sideways, and rnd.Next(0, 2) * 0.5 gives 0
                    // or 0.5 forward.
                    Vector3 V = new Vector3(rnd.Next(-1, 2), rnd.Next(0, 2) * 0.5f, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));
                    boost_vector += V;
                }

                // Called every frame before act 50. shot03 is selected but kept inactive until the
                // thrust window.
                set_sord_flg(1);

                shot03.set_selected_flg(true);

                shot03.set_action_flg(false);

                for (int ii = 0; ii < 5; ii++)
                {
                    temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 2.0f);
                }
            }

            if (act < 10)
            {
            }
            else
            {
                // Values of act from 10 to 20 and from 40 to 359 fall through to the approach
                // branch below.
                if (act > 20 && act < 40)
                {
                    for (int ii = 0; ii < 5; ii++)
                    {
                        temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 2.0f);
                    }
                }
                else if (act < 360)
                {
                    // VV points from the target to the boss; its length drives both the impulses
                    // and the forward speed.
                    Vector3 VV = gameObjects[i].Position - target_pos;

                    if (act < 155)
                    {
                        for (int ii = 0; ii < 3; ii++)
                        {
                            temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 1.0f);
                        }

                        // Every 30 frames the boss gets a forward kick that grows with distance,
                        // with len capped at 40: 0.02 * 40 * (1 + 0.4) = 1.12, plus a sideways
                        // part of -0.8, 0 or 0.8.
                        if (act % 30 == 0)
                        {
                            float len = VV.Length();
                            if (len > 40)
                            {
                                len = 40;
                            }

                            Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.8f, 0.02f * len * (1.0f + (0.01f * len)), 0.0f);

                            boost_vector += V;
                        }
                    }

                    // Between acts 41 and 154, a target within 20 units jumps the timer to 155 so
                    // the thrust starts at once. The local act is also set, so the act == 155
                    // sound plays on this same frame.
                    if (act > 40 && act < 155)
                    {
                        for (int ii = 0; ii < 2; ii++)
                        {
                            temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 1.0f);
                        }

                        if (VV.Length() < 20)
                        {
                            gameObjects[i].action_timer = 155;
                            act = 155;
                        }

                        // A target more than 50 units away ends the charge and hands over to
                        // action_2. action_flg stays true so UpdateGameObjects runs that mode
                        // instead of rolling a new one.
                        if (VV.Length() > 50)
                        {
                            set_sord_flg(0);

                            shot03.set_selected_flg(false);

                            shot03.set_action_flg(false);

                            gameObjects[i].action_flg = true;
                            gameObjects[i].action_mode = 2;
                            gameObjects[i].action_timer = 0;
                        }
                    }

                    if (act == 155)
                    {
                        all_e.se.play_se_bom(7);
                    }


                    // The forward speed is 0.01 * distance, capped at 0.4. After act 160 it is
                    // halved to at most 0.2. From act 220 it is multiplied by 7.5, up to 1.5 per
                    // frame, during the lunge.
                    float len2 = VV.Length();

                    if (len2 > 40)
                    {
                        len2 = 40;
                    }

                    Vector3 move = new Vector3(0.0f, 0.01f * len2, 0.0f);

                    // shot03 is active from act 161 to 219 and again up to act 250 during the
                    // lunge, and is switched off after that.
                    if (act > 160)
                    {
                        move *= 0.5f;

                        if (act < 220)
                        {

                            shot03.set_action_flg(true);
                        }
                        else
                        {
                            move *= 7.5f;

                            for (int ii = 0; ii < 7; ii++)
                            {
                                temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 1.0f);
                            }

                            if (act > 250)
                            {
                                shot03.set_action_flg(false);
                            }
                        }
                    }

                    // Moves the boss along its current facing using the angle after this frame's
                    // homing steps.
                    move = Vector3.Transform(move, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));
                    gameObjects[i].Position += move;
                }
                else
                {
                    for (int ii = 0; ii < 2; ii++)
                    {
                        temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 1.0f);
                    }

                    Vector3 move = new Vector3(0.0f, 1.3f, 0.0f);

                    move = Vector3.Transform(move, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));
                    gameObjects[i].Position += move;

                }

            }

            roll_convert_set(i, temp);

            // After act 300 the sword is lowered, shot03 is released and the mode ends, so the
            // next update rolls a new pattern.
            if (act > 300)
            {
                set_sord_flg(0);

                shot03.set_selected_flg(false);

                shot03.set_action_flg(false);

                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Ranged pattern. The boss turns hard toward the target, drifts with small kicks and fires
        /// shot01 pairs. If the target comes within 10 units, it switches to the sword charge.
        /// </summary>
        void action_2(int i, float act)
        {
            Vector3 temp = roll_convert_deg(i);

            // At act 5 the sword is lowered, in case the previous pattern left it raised.
            if (act == 5)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }

            if (act < 180)
            {
                for (int ii = 0; ii < 10; ii++)
                {
                    temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 2.0f);
                }

                // Every 30 frames adds 0.9 * (-0.5, 0 or 0.5 sideways, 0.1 forward), a slow
                // forward creep.
                if (act % 30 == 0)
                {
                    Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.5f, 0.1f, 0.0f);
                    V *= 0.9f;
                    boost_vector += V;
                }

                // After act 30, every 5 frames, both shot01 patterns are fired from 3 units in
                // front of the boss along its facing.
                if (act > 30)
                {
                    if (act % 5 == 0)
                    {
                        all_e.se.play_se_shot(2);

                        Vector3 M = new Vector3(0, 3, 0);

                        M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));

                        shot01.set_obj(gameObjects[i].Position + M, temp);
                        shot01.set_obj_2(gameObjects[i].Position + M, temp);
                    }
                }
            }

            // This check runs on every frame of the pattern, not only before act 180. Resetting
            // action_timer to 0 starts action_1 from its beginning.
            if ((gameObjects[i].Position - target_pos).Length() < 10.0f)
            {
                set_sord_flg(1);

                shot03.set_selected_flg(true);

                shot03.set_action_flg(false);

                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 1;
                gameObjects[i].action_timer = 0;
            }

            roll_convert_set(i, temp);

            // Ends after act 210, which leaves about 30 frames after the firing stops.
            if (act > 210)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Backing-off pattern. Kicks every 70 frames push the boss slightly backward (-0.05) and
        /// sideways by -0.6, 0 or 0.6. After act 30, shot02 is fired from 4 units behind the boss
        /// on multiples of 20, that is acts 40, 60, 80 and 100.
        /// </summary>
        void action_3(int i, float act)
        {
            Vector3 temp = roll_convert_deg(i);

            if (act == 5)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }

            if (act < 120)
            {
                for (int ii = 0; ii < 10; ii++)
                {
                    temp = all_e.homing(gameObjects[i].Position, temp, target_pos, 2.0f);
                }

                if (act % 70 == 0)
                {
                    Vector3 MM = new Vector3(rnd.Next(-1, 2) * 1.2f, -0.1f, 0.0f);
                    MM *= 0.5f;

                    boost_vector += MM;
                }

                if (act > 30)
                {
                    if (act % 20 == 0)
                    {
                        all_e.se.play_se_shot(3);

                        Vector3 M = new Vector3(0, -4, 0);

                        M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));

                        shot02.set_obj(gameObjects[i].Position + M, temp);
                    }
                }
            }

            roll_convert_set(i, temp);

            // Ends after act 150, about 30 frames after the last shot window closes.
            if (act > 150)
            {
                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Retreat pattern, chosen whenever return_flg is set. action_6 never clears action_flg
        /// itself, so the object stays in this mode unless the HP check switches it to mode 7.
        /// </summary>
        void action_6(int i, float act)
        {
            // Counts frames spent retreating; map_eye_move stops moving the aim point once this
            // reaches 120.
            return_action_flg += 1;

            Vector3 temp = roll_convert_deg(i);

            // Each frame the Z and Y angles decay toward 0, by 5% and 6%.
            temp.Z *= 0.95f;
            temp.Y *= 0.94f;

            // Phase boundaries: act 0..59 glides toward the camera, 60..179 shakes with exhaust,
            // and from 180 the boss flies off.
            int A_t = 60;
            int B_t = A_t + 120;

            set_sord_flg(1);

            shot03.set_selected_flg(true);

            shot03.set_action_flg(false);

            // The camera position with Z set to 0 is the target, so X and Y ease 2% per frame
            // toward the camera and Z eases toward 0.
            if (act < A_t)
            {
                Vector3 EV = eye.get_eye_pos();

                EV.Z = 0.0f;

                gameObjects[i].Position -= EV;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += EV;
            }
            else if (act < B_t)
            {
                // Shakes by a random distance of 0 to 1 unit in a random direction from -180 to
                // 179 degrees.
                Vector3 M = new Vector3(0, 1.0f, 0);
                M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[i].Position += M * ((float)rnd.NextDouble());

                if (act % 2 == 0)
                {
                    boost_effect(i, temp);
                }

                if (act == B_t - 1)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else
            {
                // From act 180 the boss flies forward at 2.5 units per frame, with exhaust on
                // every frame.
                if (act == B_t)
                {
                    all_e.se.play_se_bom(7);
                }

                boost_effect(i, temp);

                Vector3 M = new Vector3(0, 2.5f, 0);
                M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));

                gameObjects[i].Position += M;
            }

            roll_convert_set(i, temp);
        }

        /// <summary>
        /// Death sequence, entered from UpdateGameObjects when HP drops below 0.
        /// </summary>
        void action_7(int i, float act)
        {
            Vector3 temp = roll_convert_deg(i);

            // Raising dead_timer makes hit_check return 0 and stops limit_timer for the rest of
            // the sequence.
            gameObjects[i].dead_timer += 1;

            // At act 10, shot01 and shot02 are cleared and the sword is lowered.
            if (act == 10)
            {
                void_shots(i);

                set_sord_flg(0);

                shot03.set_selected_flg(false);
            }

            // Until act 460, bursts and item drops appear around the boss; on multiples of both 8
            // and 30, such as 0, 120 and 240, both kinds fire.
            if (act < 460)
            {
                if (act % 8 == 0)
                {
                    // ToRadians(r - 0.5) * 360 equals 2π(r - 0.5), so the angle covers the full
                    // circle from -π to π. The radius is 0 to 8 here and 0 to 10 for the larger
                    // bursts.
                    Vector3 M = new Vector3(0, (float)rnd.NextDouble() * 8.0f, 0);
                    M = Vector3.Transform(M, Matrix.CreateRotationZ
                        (MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360.0f));

                    all_e.item.set_obj(gameObjects[i].Position + M,
                        2, def_color * 1.5f, 2.0f, 1.25f, 180.0f);

                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + M,
                        2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
                    all_e.se.play_se_bom(4);
                }

                if (act % 30 == 0)
                {
                    Vector3 M = new Vector3(0, (float)rnd.NextDouble() * 10.0f, 0);
                    M = Vector3.Transform(M, Matrix.CreateRotationZ
                        (MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360.0f));

                    all_e.item.set_obj(gameObjects[i].Position + M,
                        10, def_color * 1.5f, 2.0f, 1.25f, 180.0f);

                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + M,
                        5, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));

                    all_e.bom_ef_3.set_obj
                    (gameObjects[i].Position + M, 30, 2.0f, 0.4f, def_color);

                    all_e.se.play_se_bom(1);

                }

                // Slow tumble: -0.15 degrees on X and +0.1 on Y per frame.
                temp.X -= 0.15f;
                temp.Y += 0.1f;
            }

            // After act 460, dead_flg is set to 4 and shot03's part is removed.
            if (act > 460)
            {
                gameObjects[i].dead_flg = 4;

                shot03.void_part();
            }

            roll_convert_set(i, temp);
        }

        void void_shots(int i)
        {
            //すべてのショットをボスの死亡後に消滅させていく
            shot01.void_shot();
            shot02.void_shot();
        }

        /// <summary>
        /// Moves the shared aim point to the midpoint between boss and target, raised on Z as they
        /// move apart. Updates stop once return_action_flg reaches 120, which freezes the point.
        /// </summary>
        void map_eye_move(int i)
        {
            if (return_action_flg < 120)
            {
                Vector3 to_boss = gameObjects[i].Position - target_pos;

                // The Z offset is 2 * (distance - 25), clamped to the range 0..50. A distance of
                // 40 gives 30, a distance of 25 or less gives 0, and 50 or more gives 50.
                float temp = ((to_boss.Length()) - 25.0f) * 2.0f;

                if (temp < 0)
                {
                    temp = 0;
                }

                if (temp > 50)
                {
                    temp = 50;
                }

                add_eye_point = new Vector3(0, 0, temp);

                // (to_boss * 0.5) from target_pos is the midpoint between boss and target.
                add_eye_point += target_pos + (to_boss * 0.5f);
            }
        }

        //この処理では、ゲームオブジェクトの状態(Ex動いたり、生死判定)を
        //大雑把にアップデートしている。
        protected override void UpdateGameObjects()
        {

            // Object 0's angle is read once, before any action method runs, so the sword easing,
            // the boost rotation and shot03's state all use the previous frame's angle.
            Vector3 temp = roll_convert_deg(0);

            wave_timer += 4.0f;

            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // i is advanced only when Update returns true; the removal branch calls void_obj(i)
            // without advancing i.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    // HP and maximum HP are reported every frame for as long as the object
                    // survives.
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // dead_flg becomes 3 here, which blocks the check from firing again on later
                    // frames.
                    if (gameObjects[i].HP < 0 && gameObjects[i].dead_flg < 2)
                    {
                        gameObjects[i].dead_flg = 3;
                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    sord_action(temp);

                    map_eye_move(i);

                    // rnd.Next(0, 4) returns 0 to 3, and both 2 and 3 map to mode 3. That gives
                    // mode 3 half the picks and modes 1 and 2 a quarter each.
                    if (gameObjects[i].action_flg == false)
                    {
                        int xx = rnd.Next(0, 4);

                        switch (xx)
                        {
                            case 0:
                                gameObjects[i].action_mode = 1;
                                break;
                            case 1:
                                gameObjects[i].action_mode = 2;
                                break;
                            case 2:
                                gameObjects[i].action_mode = 3;
                                break;
                            default:
                                gameObjects[i].action_mode = 3;
                                break;
                        }

                        // act_mode_flg is stored before the return override below, so it keeps the
                        // rolled mode rather than 6.
                        if (act_mode_flg == gameObjects[i].action_mode)
                        {
                            gameObjects[i].action_mode = 1;
                        }
                        act_mode_flg = gameObjects[i].action_mode;

                        // While returning, the roll is replaced with mode 6.
                        if (return_flg == true)
                        {
                            gameObjects[i].action_mode = 6;
                        }

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }
                    else
                    {
                        // While returning, a living object in any other mode has that mode cut
                        // off, so on the next frame the roll above is replaced by mode 6.
                        if (gameObjects[i].HP >= 0 &&
                            return_flg == true && gameObjects[i].action_mode != 6)
                        {//復帰状態時は生存していたら他の動きをしない
                            gameObjects[i].action_flg = false;
                        }
                    }

                    // Modes without a handler here run no action for that frame.
                    float act = gameObjects[i].action_timer;

                    if (gameObjects[i].action_mode == 0)
                    {
                        action_0(i, act);
                    }
                    else
                        if (gameObjects[i].action_mode == 1)
                        {
                            action_1(i, act);
                        }
                        else
                            if (gameObjects[i].action_mode == 2)
                            {
                                action_2(i, act);
                            }
                            else
                                if (gameObjects[i].action_mode == 3)
                                {
                                    action_3(i, act);
                                }
                                else
                                    if (gameObjects[i].action_mode == 6)
                                    {
                                        action_6(i, act);
                                    }
                                    else
                                        if (gameObjects[i].action_mode == 7)
                                        {
                                            action_7(i, act);
                                        }


                    // The limit timer runs only while dead_timer is 0, so it is stopped during the
                    // entrance and the death sequence.
                    if (gameObjects[i].dead_timer == 0)
                    {
                        limit_timer--;
                    }


                    // The boost is applied only while the object is alive and decays 2% per frame.
                    // An impulse of 1.25 is down to about 0.17 after 100 frames and adds at most
                    // 1.25 / 0.02 = 62.5 units of travel.
                    if (gameObjects[i].HP >= 0)
                    {
                        Vector3 M = boost_vector;
                        M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(temp.Z)));
                        gameObjects[i].Position += M;

                        boost_vector *= 0.98f;
                    }


                    // Every living frame, the limit timer, the target and the boss's position and
                    // angle are passed on to the shot components.
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);

                    shot02.set_target_pos(target_pos);
                    shot02.set_jiki_pos(gameObjects[i].Position);

                    shot03.set_jiki_state(gameObjects[i].Position, temp);

                    i++;

                }
                else
                {
                    // If the object left with HP below 0, it gets the large explosion, 108 item
                    // drops and 50000 points; otherwise it is only removed.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);

                        all_e.item.set_obj(gameObjects[i].Position,
                            108, def_color * 1.5f, 2.5f, 1.5f, 180.0f);

                        all_e.add_score(50000);

                        all_e.se.play_se_bom(1);
                    }

                    // Shots and shot03's part are cleared whatever the reason for removal.
                    void_shots(i);

                    shot03.void_part();

                    void_obj(i);

                }

            }

            // Lowers the live count if targetObjectCount has dropped below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        /// <summary>
        /// stm 1 raises shot_motion by 4 and any other value lowers it by 2. The clamp applies on
        /// the call after the limit is crossed: 98 + 4 gives 102, and the next call sets it to 100.
        /// back_motion_update works the same way on back_motion.
        /// </summary>
        void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100.0f)
                {
                    gameObjects[i].shot_motion += 4;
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
                    gameObjects[i].shot_motion -= 2;
                }
                else
                {
                    gameObjects[i].shot_motion = 0.0f;
                }
            }
        }

        void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100.0f)
                {
                    gameObjects[i].back_motion += 4;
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
                    gameObjects[i].back_motion -= 2;
                }
                else
                {
                    gameObjects[i].back_motion = 0.0f;
                }
            }
        }

        /// <summary>
        /// Adds a larger, longer explosion at the object's position on top of the base one.
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);

            //新型のEX爆発。本当にEXボスが死んだら出現。ボスの位置に
            //出現させるべし。
            all_e.bom_ef_3.set_obj(gameObjects[i].Position,
                120, 4.0f, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }

        /// <summary>
        /// Spawns one object only if there is a free slot, giving it a random Z component from -2.5
        /// to 2.5 in M. shot03.set_part is called even when no object is added.
        /// </summary>
        public override void set_obj(Vector3 P, int act)
        {

            if (gameObjectCount < targetObjectCount)
            {
                Vector3 R, M;

                R = new Vector3(0, 0.23f, 0);

                Vector4 C = new Vector4(0.0f, 0.0f, 180.0f, 0.0f);

                M = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5.0f);


                gameObjects[gameObjectCount++].set_obj(P, 2.5f, R, C, M,
                    new Vector4(1.0f, 1.0f, 1.0f, 1.0f), ID_count);
                // ID_count wraps after 29, so IDs run through 0..29.
                ID_count++;

                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                // act becomes the first mode; 0 starts the entrance in action_0.
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                //攻撃判定の大きさ、まだ当たり判定と関連付けてない。
                gameObjects[gameObjectCount - 1].set_hit_size(
                    new Vector4(3.0f, 0.0f, 0.0f, 10520.7f));
                // A dead_timer of 1 makes hit_check return 0 and hit_damage ignore hits until an
                // action resets it to 0, as action_0 does after act 175.
                gameObjects[gameObjectCount - 1].dead_timer = 1.0f;
            }

            shot03.set_part(P, new Vector3(0.0f, 0.0f, 180.0f));
        }

        //当たり判定。倍率を返すようにしている。
        //デフォルトは０。あたってないという意味。
        //１以上はあたっているよ、差分分だけ敵にダメージ。
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Only object 0's dead_timer is checked, so while it is in the entrance or death
            // sequence, nothing registers a hit.
            if (gameObjects[0].dead_timer > 0)
            {
                return 0;
            }

            // Hits on shot01 and shot02 projectiles and on shot03 add up into one value.
            float temp = 0.0f;

            temp += shot01.hit_check_damage(P, H, D);
            temp += shot02.hit_check_damage(P, H, D);

            temp += shot03.hit_check(P, H, D);

            return temp;
        }

        //当たっていたらオブジェクトのHPを減らす。
        public override void hit_damage(int i, float d)
        {
            // While return_flg is set the boss takes no damage. Otherwise a shot hit of 100
            // removes 25 HP.
            if (return_flg == true)
            {
                d = 0;
            }

            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }

        public override void hit_bom_damage(int i, float d)
        {
            if (return_flg == true)
            {
                d = 0;
            }

            if (gameObjects[i].dead_timer == 0)
            {
                // Bomb hits are reduced harder than shots: 100 becomes 20 HP.
                gameObjects[i].add_HP(-d * 0.2f);
            }
        }


        /// <summary>
        /// The same resistance is returned for every object index.
        /// </summary>
        public override Vector4 get_resist(int i)
        {
            return new Vector4(1.0f, 0.8f, 0.5f, 1.0f);
        }

        public override int get_shot_type()
        {
            return 2;
        }

        /// <summary>
        /// sn 0 maps to shot01 and sn 1 to shot02, and every other sn returns 0. shot03 is not
        /// exposed through these index-based getters, and the same mapping is used by get_shot_pos,
        /// get_shot_hit_size, get_shot_damage and hit_shot_damage.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot01.get_max();
            }
            if (sn == 1)
            {
                return shot02.get_max();
            }
            return 0;
        }

        //弾の座標
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_pos(i);
            }
            if (sn == 1)
            {
                return shot02.get_pos(i);
            }
            return Vector3.Zero;
        }
        //弾の当たり判定
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_hit_size(i);
            }
            if (sn == 1)
            {
                return shot02.get_hit_size(i);
            }
            return Vector4.Zero;
        }
        //弾の攻撃力
        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_damage(i);
            }
            if (sn == 1)
            {
                return shot02.get_damage(i);
            }
            return 0;
        }
        //弾へのダメージ
        public override void hit_shot_damage(int sn, int i, float D)
        {
            // hit_shot_damage ignores values of sn other than 0 and 1.
            if (sn == 0)
            {
                shot01.set_damage(i, D);
            }
            if (sn == 1)
            {
                shot02.set_damage(i, D);
            }
        }


        //ボスキャラクターの描画
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // shot03 is drawn before the boss model in this pass.
            shot03.draw_sub();

            // part_num and tec_num restart for each model, so a part's index within its model
            // picks its technique and rotation.
            for (int i = 0; i < M_MAX; ++i)
            {
                int part_num = 0;

                int tec_num = 0;

                foreach (InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    // The three instance arrays only grow, to the largest MaxInstances seen so
                    // far, and are reused across parts.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;

                    // Parts 1, 3, 5 and 7 use technique 0, and all other parts use technique 1.
                    if (part_num == 1 || part_num == 3 || part_num == 5 || part_num == 7)
                    {
                        tec_num = 0;
                    }
                    else
                    {
                        tec_num = 1;
                    }

                    // The shader timer is set before Begin_tec for every part.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_num);

                    for (int ii = 0; ii < gameObjectCount; )
                    {

                        // ii is advanced inside the inner loop, so each batch takes the next num
                        // objects until all gameObjectCount objects are drawn: 70 objects with
                        // MaxInstances 60 draw as 60 and then 10.
                        int num = Math.Min(gameObjectCount - ii, part.MaxInstances);

                        for (int k = 0; k < num; ++k)
                        {
                            instanceParam0[k].X = gameObjects[ii].Position.X;
                            instanceParam0[k].Y = gameObjects[ii].Position.Y;
                            instanceParam0[k].Z = gameObjects[ii].Position.Z;
                            instanceParam0[k].W = gameObjects[ii].Scale;

                            // Parts 2 and 3 get an extra X rotation from shot03's select timer: a
                            // value of 100 gives -180 degrees and 50 gives -90.
                            if (part_num > 1 && part_num < 4)
                            {
                                float select_deg = -180 * shot03.get_select_timer() / 100;

                                instanceParam1[k].X = MathHelper.ToRadians(select_deg);
                                instanceParam1[k].X += gameObjects[ii].RotateAxis.X;
                            }
                            else
                            {
                                instanceParam1[k].X = gameObjects[ii].RotateAxis.X;
                            }

                            instanceParam1[k].Y = gameObjects[ii].RotateAxis.Y;
                            instanceParam1[k].Z = gameObjects[ii].RotateAxis.Z;
                            instanceParam1[k].W = gameObjects[ii].Rotation;

                            //カラー
                            instanceParam2[k].X = gameObjects[ii].color.X;
                            instanceParam2[k].Y = gameObjects[ii].color.Y;
                            instanceParam2[k].Z = gameObjects[ii].color.Z;

                            ii++;
                        }

                        // Only the first num entries of each array are refreshed; the rest keep
                        // values from earlier batches or parts.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // Parameters set inside an active technique must be committed before Draw
                        // for this batch to use them.
                        effect.CommitChanges();

                        part.Draw(num);
                    }

                    //ここにあるのはあくまでシェーダーの描画終了を宣言しているだけ…。
                    part.End_tec(tec_num);
                    //ここまで

                    part_num++;
                }
            }
        }

    }
}
