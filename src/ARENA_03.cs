/*
 * Runs one arena boss: a single model whose attack pattern is picked at random each time the
 * previous one ends, plus the three shot groups and the ring effect it owns. UpdateGameObjects
 * drives each frame. It updates the object, reports HP, switches to the death routine when HP
 * falls below zero, picks a new action mode when action_flg is clear, and runs the matching
 * action_N method. Each action_N reads the rotation in degrees, changes it and writes it back.
 * They share boost_vector, the sword flag and shot03's select/action flags, and some of them hand
 * over to another mode by setting action_mode and action_timer directly. Drawing and hit checks
 * delegate to the shot groups, and the boss itself ignores hits while dead_timer is nonzero.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Boss built on BOSS_01_INC; the base supplies gameObjects, rnd, all_e, target_pos, return_flg
    /// and the timers used below.
    /// </summary>
    class ARENA_03 : BOSS_01_INC
    {
        /// <summary>
        /// Passed to the base as the model count, so only mod_name[0] is filled in.
        /// </summary>
        const int MOD_MAX = 1;
        const int s1_max = 2;

        /// <summary>
        /// Shot groups owned by this boss. shot01 and shot02 are exposed through the get_shot_*
        /// methods as sn 0 and 1. shot03 (the slicer part) is handled through its own hit_check and
        /// drawn first in DrawGameObjectsWithShaderInstancing.
        /// </summary>
        ARENA_E3_SHOT01 shot01;
        ARENA_E3_SHOT02 shot02;
        ARENA_E3_SHOT03 shot03;

        /// <summary>
        /// Purple tint with components above 1, reused for explosion, light and item colours.
        /// </summary>
        Vector4 def_color = new Vector4(4.5f, 0.1f, 4.5f, 1.0f);
        /// <summary>
        /// Used both as the starting HP in set_obj and as the HUD maximum every frame, so changing
        /// it rescales both.
        /// </summary>
        float HP_def = 8000;

        /// <summary>
        /// Holds the last randomly chosen action mode so the same mode is not picked twice running.
        /// </summary>
        int act_mode_flg;

        /// <summary>
        /// Shader phase in degrees, advanced by 4 per frame and kept in the range 0 to 360.
        /// </summary>
        float wave_timer;

        Vector3 move_act_roll = Vector3.Zero;
        /// <summary>
        /// Camera offset rebuilt by map_eye_move and read back through get_add_eye_point.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;

        float sord_timer;
        int sord_flg;
        float sord_scale = 1.0f;
        Vector3 sord_roll = Vector3.Zero;
        Vector3 sord_pos = Vector3.Zero;

        /// <summary>
        /// Accumulated drift in the boss's own frame. Each frame UpdateGameObjects rotates it by
        /// the facing angle, adds it to the position and shrinks it by 2%.
        /// </summary>
        Vector3 boost_vector = Vector3.Zero;

        jiki_gun_13_effect_02_enemy ring_ef;	//blt用のエフェクト

        public ARENA_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            // ID_count is the running id handed to each object in set_obj and wraps at 30.
            ID = id;
            ID_count = 0;

            mod_name[0] = @"MODEL/ARENA/03/ARENA3";

            // Each child is also registered as a game component, so the framework updates it
            // alongside the boss.
            shot01 = new ARENA_E3_SHOT01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            shot02 = new ARENA_E3_SHOT02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new ARENA_E3_SHOT03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            ring_ef = new jiki_gun_13_effect_02_enemy(game, E, AL, Random_Seed);
            game.Components.Add(ring_ef);

            // With atk_damage at 0, the numbers set here are only what the base class reads.
            damage = 100;
            atk_damage = 0;
            DrawOrder = 21;

            // Decremented in UpdateGameObjects only on frames where dead_timer is 0, and pushed to
            // shot01 and shot02 each frame.
            limit_timer = 9000;
        }

        /// <summary>
        /// Disposes the four owned children before the base, because the constructor created each
        /// of them for this boss alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			shot01.Dispose();
			shot02.Dispose();
			shot03.Dispose();

			ring_ef.Dispose();

			base.Dispose(disposing);
        }

        #region 角度操作ルーチン
        /// <summary>
        /// gameObjects store RotateAxis in radians while the action routines work in degrees. Each
        /// action reads with roll_convert_deg at its start and writes back here at its end, so
        /// changes to its local R take effect only through this call.
        /// </summary>
        void roll_convert_set(int i, Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;
            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }
        #endregion
        #region エフェクトルーチン
        /// <summary>
        /// Spawns a flash on even frames only, e.g. act 4 fires and act 5 does not.
        /// </summary>
        void light(int i, float act, Vector3 P)
        {
            if (act % 2 == 0)
            {
                all_e.bom_ef_2.set_obj_4(P, 1, 12, 5, -0.2f, Vector3.Zero, def_color);
            }
        }
        #endregion
        //----------------------------------------
        // 座標補正用
        public override Vector3 get_add_eye_point()
        {
            return add_eye_point;
        }

        /// <summary>
        /// Value 1 raises the flag only from 0 and value 0 always clears it. Any other value leaves
        /// the flag unchanged.
        /// </summary>
        void set_sord_flg(int x)
        {
            if (x == 1)
            {
                if (sord_flg == 0)
                {
                    sord_flg = 1;
                }
            }
            if (x == 0)
            {
                sord_flg = 0;
            }
        }
        /// <summary>
        /// Called once per frame from UpdateGameObjects. With the flag clear, the sword shrinks and
        /// its roll eases back toward -120 on X. With the flag set, its timer counts up to 100,
        /// scale grows toward 1.2, and roll and position decay toward zero.
        /// </summary>
        void sord_action(Vector3 R)
        {
            if (sord_flg == 0)
            {
                // Shrinks by 10% per frame and stops once at or below 0.8. From 1.0 it goes 0.9,
                // 0.81, 0.729, so it can settle below 0.8.
                if (sord_scale > 0.8f)
                {
                    sord_scale *= 0.9f;
                }

                // Eases toward -120 by shifting, scaling and shifting back. From 0: 0+120=120,
                // ×0.95=114, −120=−6, so each frame closes 5% of the remaining gap.
                sord_roll -= new Vector3(-120, 0, 0);
                    sord_roll *= 0.95f;
                sord_roll += new Vector3(-120, 0, 0);
            }
            else
            {
                sord_timer += 1;
                if (sord_timer > 100)
                {
                    sord_timer = 100;
                }
                
                // Growth by 5% can overshoot 1.2 for one frame, e.g. 1.19 becomes about 1.25. The
                // else branch then clamps it on the next call.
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
        //----------------起動--------------------
        void action_0(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // Counts up during the entry, so damage stays ignored until the reset at the end of
            // this routine.
            gameObjects[i].dead_timer += 1;

            if (act < 120)
            {
                // Same shift-scale-shift easing as sord_action. Z rotation closes 5% of its gap to
                // 180 degrees per frame, and the height closes 2% of its gap to -5.
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);

                shot_motion_update(i, 1);
                gameObjects[i].eye_roll += 10;

                gameObjects[i].Position.Y -= -5;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            else if (act < 150)
            {
                // From act 120 to 149 the height instead eases toward +5 at 5% per frame.
                gameObjects[i].Position.Y -= 5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }

            if (act == 150)
            {
                for (int j = 1; j < 3; j++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * j, 7 * j, 0.2f * j, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90, 10, 0.5f, def_color);

                // rnd.Next(-1, 1) yields only -1 or 0. The 0 case is forced to 1, so the kick is
                // always ±1.25 on X.
                Vector3 V = new Vector3(rnd.Next(-1, 1), 0, 0);
                if (V.X == 0)
                {
                    V.X = 1;
                }
                V *= 1.25f;
                boost_vector += V;
            }

            // From act 150 onward the facing is run through all_e.homing three times per frame,
            // each pass fed the previous result.
            if (act >= 150)
            {
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }
            }

            roll_convert_set(i, R);

            // After act 175 the entry ends: clearing action_flg lets UpdateGameObjects pick a
            // random mode next frame, and dead_timer 0 makes the boss hittable.
            if (act > 150 + 25)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }
        }

        /// <summary>
        /// Spawns two exhaust puffs 5 units behind the boss, angled 45 degrees to each side of its
        /// facing, with the same backward drift vector for both.
        /// </summary>
        void boost_effect(int i, Vector3 R)
        {
            Vector3 V = new Vector3(0, -0.3f, 0);
            V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

            for (int j = -1; j < 2; j += 2)//左右のぴょこぴょこ
            {
                Vector3 P = new Vector3(0, -5, 0);
                P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + (45 * j))));

                all_e.bom_ef.set_obj_4(gameObjects[i].Position + P, 1, 30, 4, -0.025f, V,
                new Vector4(1, 0.5f, 0, 0.8f));
            }
        }
        /// <summary>
        /// Sword dash. It draws the sword, closes in with boost kicks, commits to a charge once
        /// within 22.5 units or at act 155, and gives up for mode 2 if the target gets farther than
        /// 40.
        /// </summary>
        void action_1(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            Vector3 V_p = gameObjects[i].Position - target_pos;

            if (act < 30)
            {
                if (act == 10)
                {
                    // Distance is clamped to 40 so the kick stays bounded. At 40 the forward part
                    // is 0.015×40×1.4 = 0.84, and at 20 it is 0.015×20×1.2 = 0.36.
                    float pcl = V_p.Length();
                    if (pcl > 40)
                    {
                        pcl = 40;
                    }
                    Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.8f, 0.015f * pcl * (1 + (0.01f * pcl)), 0);
                    boost_vector += V;
                }
                set_sord_flg(1);

                // Shows the slicer but keeps it inactive until the charge starts after act 155.
                shot03.set_selected_flg(true);
                shot03.set_action_flg(false);

                for (int j = 0; j < 5; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }
            }

            // Together with the loop above, the facing passes through homing ten times per frame
            // before act 30.
            if (act < 30)
            {
                for (int j = 0; j < 5; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }
            }
            else if (act < 150 + 40)
            {

                if (act < 150 + 5)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 1);
                    }

                    // Kicks at act 60 and 120 with a weaker gain. At distance 40: 0.01×40×1.4 =
                    // 0.56.
                    if (act % 60 == 0)
                    {
                        float pcl = V_p.Length();
                        if (pcl > 40)
                        {
                            pcl = 40;
                        }
                        Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.8f, 0.01f * pcl * (1 + (0.01f * pcl)), 0);
                        boost_vector += V;
                    }
                }

                if (act > 30 && act < 150 + 5)
                {
                    // Close enough: jumps straight to the charge point. The local act is also set
                    // so the rest of this frame already treats it as act 155 and plays the sound.
                    if (V_p.Length() < 25 - 2.5f)
                    {
                        gameObjects[i].action_timer = 150 + 5;
                        act = 150 + 5;
                    }

                    // Too far: sheathes and starts mode 2 with action_flg still set, so no random
                    // pick happens. The rest of this frame still runs the mode 1 code below.
                    if (V_p.Length() > 40)
                    {
                        set_sord_flg(0);

                        shot03.set_selected_flg(false);
                        shot03.set_action_flg(false);

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_mode = 2;
                        gameObjects[i].action_timer = 0;
                    }
                }

                if (act == 150 + 5)
                {
                    all_e.se.play_se_bom(7);
                }

                // From act 30 to 189 the boss creeps 0.8 units per frame along its facing. Past
                // act 155 it also fires the booster, the slicer goes live, and boost_vector decays
                // an extra 2% on top of the 2% in UpdateGameObjects.
                Vector3 V_tmp = new Vector3(0, 0.8f, 0);

                if (act > 150 + 5)
                {
                    boost_effect(i, R);

                    boost_vector *= 0.98f;
                    shot03.set_action_flg(true);
                }
                V_tmp = Vector3.Transform(V_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                gameObjects[i].Position += V_tmp;
            }
            else
            {
                // From act 190 it keeps charging at 1.3 units per frame with only two homing
                // passes, so it turns more slowly.
                for (int j = 0; j < 2; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1);
                }

                Vector3 V_tmp = new Vector3(0, 1.3f, 0);

                V_tmp = Vector3.Transform(V_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                gameObjects[i].Position += V_tmp;
            }

            roll_convert_set(i, R);

            // After act 230 the dash ends and a new mode is picked next frame.
            if (act > 230)
            {
                set_sord_flg(0);

                shot03.set_selected_flg(false);
                shot03.set_action_flg(false);

                gameObjects[i].action_flg = false;
            }
        }

        //---------------重力弾幕・スライサー-------------
        void action_2(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // Sheathes at act 5, which undoes the sword state left by a hand-over from mode 1.
            if (act == 5)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }

            if (act < 180)
            {
                for (int j = 0; j < 10; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }

                if (act % 30 == 0)
                {
                    // Lateral part is -0.5, 0 or 0.5, and the whole vector is then scaled by 0.9.
                    // When get_hard returns 1 it is scaled again by 1.4, e.g. 0.45 becomes 0.63.
                    Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.5f, 0.1f, 0);
                    V *= 0.9f;
                    if (all_e.get_hard() == 1)
                    {
                        V *= 1.4f;
                    }
                    boost_vector += V;
                }
                //PL狙いの重力波
                if (act % 2 == 0)
                {
                    Vector3 V = new Vector3(0, 3, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    ring_ef.set_obj(gameObjects[i].Position + V, 15, Vector3.Zero, R + new Vector3(0, 0, 0), new Vector3(0, rnd.Next(-5, 6), 0), 4, 0.1f, new Vector4(1, 0.2f, 0.05f, 1.0f));
                }

                //重力弾幕作成
                if (act > 30 && act % 2 == 0)
                {
                    all_e.se.play_se_shot(2);

                    for (int j = 0; j < 3; j++)
                    {
                        // Three emitters at lateral offsets -2.5, 0 and 2.5, each swung by a sine
                        // of act×5 plus 17 degrees per emitter. The centre one has offset 0, so it
                        // always fires from straight ahead.
                        Vector3 P = new Vector3(-2.5f + (2.5f * j), 0, 0);	//重力弾幕のサイズ
                        P *= (float)Math.Sin(MathHelper.ToRadians(act % 360 * 5 + (17 * j)));//リズミカル
                        Vector3 P_p = new Vector3(0, 3, 0) + P;
                        P_p = Vector3.Transform(P_p, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        // Each bullet's heading gets a random -40, 0 or +40 degree twist in Z.
                        shot01.set_obj(gameObjects[i].Position + P_p, R + new Vector3(0, 0, rnd.Next(-1, 2) * 40), 1);
                    }
                }
            }

            // If the target comes within 10 units at any act, the barrage switches to the sword
            // dash with the sword already drawn.
            if ((gameObjects[i].Position - target_pos).Length() < 10)
            {
                set_sord_flg(1);

                shot03.set_selected_flg(true);
                shot03.set_action_flg(false);

                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 1;
                gameObjects[i].action_timer = 0;
            }

            roll_convert_set(i, R);

            // Runs 30 frames past the barrage before releasing control.
            if (act > 180 + 30)
            {
                gameObjects[i].action_flg = false;
            }
        }
        /// <summary>
        /// Searchlight sweep. It turns toward the target and fires a single shot02 out of the rear
        /// at acts 70 and 140.
        /// </summary>
        void action_3(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 5)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }

            if (act < 150)
            {
                for (int j = 0; j < 10; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }
                // Also true at act 0, so the first kick comes immediately. This kick is rotated by
                // the facing here and again by the facing in UpdateGameObjects.
                if (act % 70 == 0)
                {
                    Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.75f, 0.2f, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    boost_vector += V;
                }

                //サーチライトみたいにぶんまわすだけ
                if (act > 30 && act % 70 == 0)
                {
                    all_e.se.play_se_shot(3);
                    Vector3 V = new Vector3(0, -4, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    // Spawned 4 units behind along the facing and aimed 180 degrees from it.
                    shot02.set_obj(gameObjects[i].Position + V, R + new Vector3(0, 0, 180));
                }
            }

            roll_convert_set(i, R);

            if (act > 150 + 10)
            {
                gameObjects[i].action_flg = false;
            }
        }

        //----------撃破---------
        void action_6(int i, float act)
        {
            // Counts frames spent here. After 120 frames map_eye_move stops updating the camera
            // offset, so it stays where it was.
            return_action_flg++;
            Vector3 R = roll_convert_deg(i);

            // Y and Z rotation decay toward 0 by 5% and 6% per frame.
            R.Z *= 0.95f;
            R.Y *= 0.94f;

            float R_2_time = 60;
            float dead_time = R_2_time + 120;

            set_sord_flg(1);

            shot03.set_selected_flg(true);
            shot03.set_action_flg(false);

            if (act < R_2_time)
            {
                Vector3 P = eye.get_eye_pos();
                // Zeroing Z makes the same easing pull the boss toward depth 0 while its X/Y close
                // 2% per frame on the camera position.
                P.Z = 0;

                gameObjects[i].Position -= P;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += P;
            }
            else if (act < dead_time)
            {
                Vector3 V = new Vector3(0, 1, 0);
                // rnd.Next(-180, 180) gives an integer angle, so the jitter is a random
                // whole-degree direction scaled by a random length in [0, 1).
                V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[i].Position += V * (float)rnd.NextDouble();
                if (act % 2 == 0)
                {
                    boost_effect(i, R);
                }

                if (act == dead_time - 1)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else
            {
                if (act == dead_time)
                {
                    all_e.se.play_se_bom(7);
                }

                boost_effect(i, R);

                Vector3 V = new Vector3(0, 2.5f, 0);
                V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += V;
            }

            roll_convert_set(i, R);
        }
        /// <summary>
        /// Death routine, entered when HP drops below zero. It scatters item drops and explosions
        /// for 460 frames, then sets dead_flg 4.
        /// </summary>
        void action_7(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // Keeps dead_timer nonzero, so hit_check returns 0 and no damage registers during the
            // death sequence.
            gameObjects[i].dead_timer += 1;

            if (act == 10)
            {
                void_shots(i);

                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }
            if (act < 450 + 10)
            {
                if (act % 8 == 0)
                {
                    // The NextDouble offset of -0.5 to 0.5 times 360 picks a direction from -180
                    // to 180 degrees. Small drops come every 8 frames within 8 units, larger ones
                    // every 30 frames within 10.
                    Vector3 V = new Vector3(0, (float)rnd.NextDouble() * 8, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + V, 2, def_color * 1.5f, 2.0f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + V, 2, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);
                }
                if (act % 30 == 0)
                {
                    Vector3 V = new Vector3(0, (float)rnd.NextDouble() * 10, 0);
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians((float)(rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + V, 10, def_color * 1.5f, 2.0f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + V, 5, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + V, 30, 2, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                // Slow tumble of 0.15 and 0.1 degrees per frame.
                R.X -= 0.15f;
                R.Y += 0.1f;
            }
            if (act > 450 + 10)
            {
                // Applied every frame after act 460, and the slicer part is voided each of those
                // frames as well.
                gameObjects[i].dead_flg = 4;

                shot03.void_part();
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Clears shot01 and shot02 only; callers void shot03 separately with void_part.
        /// </summary>
        void void_shots(int i)
        {
            shot01.void_shot();
            shot02.void_shot();
        }

        //----------------------------------------
        // 機体とEYEの距離と座標を参照
        //----------------------------------------
        void map_eye_move(int i)
        {
            // Only while the exit routine has run fewer than 120 frames. Distance beyond 25 is
            // doubled and clamped to 0 to 50. For example, distance 40 gives 30, and 20 gives 0.
            // The point is then set midway between the target and the boss, pushed out by that
            // amount in Z.
            if (return_action_flg < 120)
            {
                Vector3 v_p = gameObjects[i].Position - target_pos;
                float dis = (v_p.Length() - 25) * 2;
                if (dis < 0)
                {
                    dis = 0;
                }
                if (dis > 50)
                {
                    dis = 50;
                }

                add_eye_point = new Vector3(0, 0, dis);
                add_eye_point += target_pos + (v_p * 0.5f);
            }
        }
        //----------------------------------------
        // 機体の更新
        //----------------------------------------
        protected override void UpdateGameObjects()
        {
            // Rotation of object 0 is read once before the loop. This frame's boost, sword update
            // and shot03 state all use this value, not the rotation the actions write.
            Vector3 R = roll_convert_deg(0);

            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // i advances only on the live branch. When Update returns false, the object at i is
            // voided and the loop does not advance i.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // dead_flg below 2 means death has not started. Setting 3 makes this fire
                    // once, and action_7 later raises it to 4.
                    if (gameObjects[i].HP < 0 && gameObjects[i].dead_flg < 2)
                    {
                        gameObjects[i].dead_flg = 3;
                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    sord_action(R);
                    map_eye_move(i);

                    if (!gameObjects[i].action_flg)
                    {
                        // Modes 1 and 2 each come up for one of the four values and mode 3 for
                        // two. A repeat of the previous mode is turned into 1, so after a 3, a
                        // rolled 3 becomes a dash.
                        switch (rnd.Next(0, 4))
                        {
                            case (0):
                                gameObjects[i].action_mode = 1;
                                break;
                            case (1):
                                gameObjects[i].action_mode = 2;
                                break;
                            case (2):
                                gameObjects[i].action_mode = 3;
                                break;
                            default:
                                gameObjects[i].action_mode = 3;
                                break;
                        }

                        // 同じ行動の連続を避ける
                        if (act_mode_flg == gameObjects[i].action_mode)
                        {
                            gameObjects[i].action_mode = 1;
                        }
                        act_mode_flg = gameObjects[i].action_mode;

                        // return_flg overrides whatever was picked, but act_mode_flg still records
                        // the random choice.
                        if (return_flg)
                        {
                            gameObjects[i].action_mode = 6;
                        }

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }
                    else if (gameObjects[i].HP >= 0 && return_flg && gameObjects[i].action_mode != 6)
                    {
                        gameObjects[i].action_flg = false;
                    }

                    float act = gameObjects[i].action_timer;

                    // Mode 0 comes only from set_obj's act argument; the random pick never
                    // produces it.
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
                    else if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, act);
                    }
                    else if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, act);
                    }

                    if (gameObjects[i].dead_timer == 0)
                    {
                        limit_timer--;
                    }

                    // Dead bosses stop drifting, so action_7's explosions stay centred where it
                    // died.
                    if (gameObjects[i].HP >= 0)
                    {
                        Vector3 V = boost_vector;
                        V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        gameObjects[i].Position += V;
                        boost_vector *= 0.98f;
                    }

                    // Shot groups are refreshed every frame with the boss's current position and
                    // the pre-loop rotation.
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);
                    shot02.set_target_pos(target_pos);
                    shot02.set_jiki_pos(gameObjects[i].Position);
                    shot03.set_jiki_state(gameObjects[i].Position, R);

                    i++;
                }
                else
                {
                    // Only a kill, not a despawn, gives the score, the large item drop and the
                    // explosion.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180);
                        all_e.add_score(50000);
                        all_e.se.play_se_bom(1);
                    }

                    void_shots(i);
                    shot03.void_part();
                    void_obj(i);
                }
            }

            // Shrinks the active count if the allowed count has dropped below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        //----------------------------------------
        // 武装の動作
        //----------------------------------------
        void shot_motion_update(int i, float stm)
        {
            // Ramps up by 4 to 100 and down by 2 to 0. Values can overshoot, e.g. 98 goes to 102,
            // and are clamped on the next call.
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
        void back_motion_update(int i, float stm)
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

        //-----------セット系--------
        //死亡時に呼び出す
        public override void set_bom(int i)
        {
            // Adds an orange burst on top of the base class death effect.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1));
        }
        //---機体のセット
        public override void set_obj(Vector3 P, int act)
        {
            // Adds a new boss only while there is free capacity. shot03.set_part is still called
            // when no slot is free.
            if (gameObjectCount < targetObjectCount)
            {
                // Scale vector for the object, with the ratio given in the existing note.
                Vector3 s = new Vector3(0f, 0.23f, 0f);	//500/2175=1/4.35

                Vector4 R = new Vector4(0, 0, 180, 0);
                // Random initial spin in Z from -2.5 to 2.5.
                Vector3 Rs = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);

                gameObjects[gameObjectCount++].set_obj(P, 2.5f, s, R, Rs, new Vector4(1, 1, 1, 1), ID_count);
                ID_count += 1;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                // act chooses the first mode. Passing 0 runs the entry routine.
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                gameObjects[gameObjectCount - 1].set_hit_size(
                    new Vector4(
                    3,//サイズ
                    0, 0,
                    10520.7f));

                //散らばリ案件対策
                gameObjects[gameObjectCount - 1].dead_timer = 1;
            }

            shot03.set_part(P, new Vector3(0, 0, 180));
        }
        //----------判断系--------
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // 瞬間移動時の着弾回避
            if (gameObjects[0].dead_timer > 0) { return 0; }

            float HD = 0;

            // Total damage is the sum over the three shot groups. shot03 uses its own hit_check
            // rather than hit_check_damage.
            HD += shot01.hit_check_damage(P, H, D);
            HD += shot02.hit_check_damage(P, H, D);
            HD += shot03.hit_check(P, H, D);

            return HD;
        }
        /// <summary>
        /// Bullets deal half damage and bombs deal a quarter. Both are zeroed during the exit, and
        /// neither applies while dead_timer is nonzero.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            if (return_flg) { d = 0; }

            // 瞬間移動時の着弾回避
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.5f);
                return;
            }
        }
        // ボムヒット
        public override void hit_bom_damage(int i, float d)
        {
            if (return_flg) { d = 0; }

            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }
        public override Vector4 get_resist(int i)
        {
            // Returns the same value for every object regardless of index.
            return new Vector4(1.2f, 1.0f, 0.9f, 1);
        }

        public override int get_shot_type()
        {
            return 2;
        }
        /// <summary>
        /// sn 0 maps to shot01 and sn 1 to shot02. Any other sn returns zero or an empty value in
        /// this and the following accessors.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot01.get_max();
            }
            else if (sn == 1)
            {
                return shot02.get_max();
            }
            return 0;
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_pos(i);
            }
            else if (sn == 1)
            {
                return shot02.get_pos(i);
            }
            return Vector3.Zero;
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_hit_size(i);
            }
            else if (sn == 1)
            {
                return shot02.get_hit_size(i);
            }
            return Vector4.Zero;
        }
        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot01.get_damage(i);
            }
            else if (sn == 1)
            {
                return shot02.get_damage(i);
            }
            return 0;
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)
            {
                shot01.set_damage(i, D);
            }
            if (sn == 1)
            {
                shot02.set_damage(i, D);
            }
        }
        //--------------------------------EffectにSet_Matrixを与える--------------------
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            //	スライサーの描画
            shot03.draw_sub();

            for (int i = 0; i < M_MAX; i++)
            {
                int p_num = 0;

                foreach (InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    //DrawInstancesを行う前に、必ず必要な処理
                    //インスタンス化の最大数を記憶する配列のオーバーフローを防ぐ処理
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    // 光学迷彩レシーブ
                    Effect effect = part.Effect;

                    int tec_num;
                    // Parts 1, 3, 5 and 7 use technique 0 and every other part uses 1. Both get
                    // the wave timer converted to radians.
                    switch (p_num)
                    {
                        case (1):
                        case (3):
                        case (5):
                        case (7):	
                            tec_num = 0;
                            effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                            part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_num);
                            break;
                        default:
                            tec_num = 1;
                            effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                            part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_num);
                            break;
                    }


                    // j advances inside the inner loop, so each outer pass draws the next batch of
                    // at most MaxInstances objects.
                    for (int j = 0; j < gameObjectCount; )//こっから下が機体数分ループする
                    {
                        //MaxInstancesに応じて取る数を決める
                        int instanceCount = Math.Min(gameObjectCount - j, part.MaxInstances);
                        for (int k = 0; k < instanceCount; k++)
                        {
                            instanceParam0[k].X = gameObjects[j].Position.X;
                            instanceParam0[k].Y = gameObjects[j].Position.Y;
                            instanceParam0[k].Z = gameObjects[j].Position.Z;
                            instanceParam0[k].W = gameObjects[j].Scale;

                            // Parts 2 and 3 get an extra X turn from shot03's select timer. For
                            // example, a timer of 50 gives -90 degrees and 100 gives -180.
                            if (p_num > 1 && p_num < 4)
                            {	//	Select関数で影響を受けないようにする
                                float angle = -180 * shot03.get_select_timer() / 100;
                                instanceParam1[k].X = MathHelper.ToRadians(angle);
                                instanceParam1[k].X += gameObjects[j].RotateAxis.X;
                            }
                            else
                            {
                                instanceParam1[k].X = gameObjects[j].RotateAxis.X;
                            }
                            instanceParam1[k].Y = gameObjects[j].RotateAxis.Y;
                            instanceParam1[k].Z = gameObjects[j].RotateAxis.Z;
                            instanceParam1[k].W = gameObjects[j].Rotation;

                            instanceParam2[k].X = gameObjects[j].color.X;
                            instanceParam2[k].Y = gameObjects[j].color.Y;
                            instanceParam2[k].Z = gameObjects[j].color.Z;
                            j++;
                        }

                        //テクニックのパラメータにInstanceParamをセットする

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        effect.CommitChanges();
                        part.Draw(instanceCount);
                    }
                    // Ends the same technique index that Begin_tec started for this part.
                    part.End_tec(tec_num);
                    p_num++;
                }
            }
        }
    }
}
