/*
 * Runs one boss enemy that moves, attacks and dies through timed action patterns. Each update,
 * UpdateGameObjects updates the object and reports its HP. When no pattern is running it picks one
 * by action_mode, then advances that pattern by action_timer through an action_N method. Patterns
 * turn the boss with all_e.homing against target_pos, push it with a decaying boost_vector, and
 * fire through three shot components owned by this class. Rotation is stored in radians on the
 * object, but every pattern reads and writes it in degrees through roll_convert_deg and
 * roll_convert_set. Hit tests are routed to the shot components, and drawing packs each object's
 * position, rotation and colour into instanced shader arrays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class ARENA_01 : BOSS_01_INC
    {
        /// <summary>
        /// Passes MOD_MAX as the model count and sets the single model path. Each shot component is
        /// added to game.Components, so the game runs it on its own, and Dispose below disposes it
        /// again. limit_timer starts at 60 * 90 = 5400 and counts down in UpdateGameObjects.
        /// </summary>
        public ARENA_01(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {

            ID = id;
            ID_count    = 0;
            mod_name[0] = "MODEL/ARENA/01/ARENA1";

            shot01 = new ARENA_E1_SHOT01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            shot02 = new ARENA_E1_SHOT02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new ARENA_E1_SHOT03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            damage = 100;
            atk_damage = 0;
            DrawOrder = 21;
            limit_timer = 60 * 90;
        }

        // 色系統 Vector4(xyz,w)
        Vector4 def_color = new Vector4(3, 1, 0.1f, 1.0f);

        /// <summary>
        /// Matches the one entry filled in mod_name.
        /// </summary>
        const int MOD_MAX = 1;

        /// <summary>
        /// Given to each object in set_obj, and reported as the boss HP maximum on every update.
        /// </summary>
        const float HP_def = 2800f;//最大HP 

        ARENA_E1_SHOT01 shot01;//弾 1
        ARENA_E1_SHOT02 shot02;//弾 2
        ARENA_E1_SHOT03 shot03;//剣

        Vector3 move_act_roll = Vector3.Zero;//移動用ロール

        int act_mode_flg = 0;//モード表示用
        /// <summary>
        /// Counter in degrees, advanced by 4 per update and wrapped below 360; drawing converts it
        /// to radians and sends it to the shader as "timer".
        /// </summary>
        float wave_timer = 0;
        /// <summary>
        /// Camera point computed by map_eye_move and returned by get_add_eye_point.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;

        const int s1_max = 2;//1セットに出現させる数

        /// <summary>
        /// Sword state eased by sord_action: the scale grows toward 1.2 while sord_flg is 1 and
        /// shrinks toward 0.8 while it is 0.
        /// </summary>
        float sord_scale = 1.0f;
        float sord_timer = 0;
        Vector3 sord_roll = Vector3.Zero;
        Vector3 sord_pos = Vector3.Zero;

        /// <summary>
        /// Only set_sord_flg changes this, and only to 0 or 1.
        /// </summary>
        int sord_flg = 0;

        /// <summary>
        /// Cycles 0 to 4 over shot02 volleys in action_1, moving each volley's muzzle up one unit;
        /// action_1 resets it at act 2.
        /// </summary>
        float shot02_counter = 0;

        /// <summary>
        /// Impulse that patterns add to. While HP &gt;= 0, each update adds it to the position and
        /// then multiplies it by 0.98. An impulse of 1.25 therefore moves the boss 1.25, 1.225 and
        /// so on, about 62.5 units in total.
        /// </summary>
        Vector3 boost_vector = Vector3.Zero;

        /// <summary>
        /// The shot components were created and registered in the constructor, so they are disposed
        /// here before the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();

            base.Dispose(disposing);
        }

        //角度を設定する
        private void roll_convert_set(int i, Vector3 R)
        {
            // Objects hold angles in radians. Each action reads them in degrees, edits them, and
            // writes them back here at its end.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        //角度を返す
        private Vector3 roll_convert_deg(int i)
        {
            // Inverse of roll_convert_set; gives the current angles in degrees.
            Vector3 R = Vector3.Zero;
            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);
            return R;
        }

        /// <summary>
        /// Spawns an effect at P in def_color, but only when act is even.
        /// </summary>
        private void light(int i, float act ,Vector3 P)
        {
                if ((act % 2) == 0) all_e.bom_ef_2.set_obj_4(P, 1, 12, 5, -0.2f, Vector3.Zero, def_color);
        }

        public override Vector3 get_add_eye_point() { return add_eye_point; }


        //剣のフラグ
        private void set_sord_flg(int x)
        {
            // A request for 1 only takes effect when the flag is 0; 0 always clears it; any other
            // x does nothing.
            if (x==1 && sord_flg==0)  sord_flg = 1 ;
            if (x==0) sord_flg = 0;
        }
        //剣の挙動
        private void sord_action(Vector3 R)
        {

            // Off: the scale shrinks 10% per call while above 0.8, so from 1.2 it drops under 0.8
            // after 4 calls (about 0.787). The roll eases toward (-120,0,0) by shifting, scaling
            // by 0.95 and shifting back, which closes 5% of the gap per call.
            if (sord_flg == 0)//終了
            {
                if (sord_scale > 0.8f) sord_scale *= 0.9f;//戻す
                sord_roll -= new Vector3(-120.0f, 0, 0);
                sord_roll *= 0.95f;
                sord_roll += new Vector3(-120.0f, 0, 0);
            }
            else//開始
            {
                // The timer is capped at 100.
                sord_timer++;
                if (sord_timer > 100) sord_timer = 100;
                // The scale grows 5% per call while below 1.2, so it can overshoot once, for
                // example 1.18 to about 1.24. The next call then clamps it to 1.2.
                if (sord_scale < 1.2f) sord_scale *= 1.05f; else sord_scale = 1.2f;

                // Roll and position decay toward zero by 15% per call.
                sord_roll *= 0.85f;

                
                sord_pos *= 0.85f;
            }

        }

        /// <summary>
        /// While this runs, dead_timer stays above 0. That makes hit_check return 0, blocks HP
        /// damage and pauses limit_timer, until act passes 175.
        /// </summary>
        private void action_0(int i, float act)
        {
            //本体角度 度
            Vector3 R = roll_convert_deg(i);

            gameObjects[i].dead_timer++;//縮小

            if (act < 120)
            {

                // Eases Z toward 180 degrees, closing 5% of the gap per call. Because the whole
                // vector is scaled, X and Y also shrink toward 0 by 5%.
                R -= new Vector3(0, 0, 180.0f);
                R *= 0.95f;
                R += new Vector3(0, 0, 180.0f);


                shot_motion_update(i, 1);
                gameObjects[i].eye_roll += 10;

                //初期位置へ
                gameObjects[i].Position.Y -= -5;
                // Together with the lines around it, this eases Y toward -5 by 2% per call; from
                // act 120 to 149, Y is eased toward +5 by 5% instead.
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            else if (act < 150)
            {
                gameObjects[i].Position.Y -= 5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }

            // Runs only at act 150: launch effects plus one sideways push.
            if (act == 150)//発射前エフェクト
            {
                for (int j = 1; j < 3; j++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * j, 7 * j, 0.2f * j, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90,10, 0.5f, def_color);//発射前エフェクト

                // rnd.Next(-1, 1) yields -1 or 0, and 0 becomes 1. BX.X is therefore ±1, scaled to
                // ±1.25 and rotated by the Z angle, so the push is sideways to the heading.
                Vector3 BX = new Vector3(rnd.Next(-1, 1), 0.0f, 0);
                if (BX.X == 0) BX.X = 1;
                BX *= 0.5f * 2.5f;
                BX = Vector3.Transform(BX, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                boost_vector += BX;
                
            }

            // From act 150, R is refined by three successive all_e.homing calls against target_pos
            // with rate 2.
            if (act >= 150)
            {
                for (int j = 0; j < 3; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                }
            }

            roll_convert_set(i, R);
            // Clearing action_flg makes UpdateGameObjects pick the next pattern. Setting
            // dead_timer to 0 lifts the hit and damage guards and resumes limit_timer.
            if (act > 175)
            {
                //目標角度 度のまま

                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;

            }
        }

        /// <summary>
        /// Spawns two exhaust effects 5 units behind the boss at ±45 degrees off its heading (i2 is
        /// -1 then 1). Both drift at (0,-0.3) rotated by the heading.
        /// </summary>
        private void boost_effect(int i, Vector3 R)
        {
            Vector3 add_v2 = new Vector3(0, -0.3f, 0);
            add_v2 = Vector3.Transform(add_v2, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
            for (int i2 = -1; i2 < 2; i2 += 2)
            {
                Vector3 add_v = new Vector3(0, -5f, 0);
                add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + 45 * i2)));
                all_e.bom_ef_enemy.set_obj_4(gameObjects[i].Position + add_v, 1, 30, 4, -0.025f, add_v2, new Vector4(1, 0.5f, 0.0f, 0.8f));
            }
        }

        //1:突撃・末期はホーミング
        private void action_1(int i, float act)
        {
            //本体角度 度
            Vector3 R = roll_convert_deg(i);

            // Resets the muzzle offset at the start of each run of this pattern.
            if (act == 2)
            {
                shot02_counter = 0;
            }

            // Phases: 6 to 59 fire shot02; 60 to 89 turn the sword on and steer; 90 to 149 jitter
            // and steer; 150 to 179 dash; 180 and later drift slowly; after 210 the pattern ends.
            if (act < 90)//移動
            {
                if (act > 5 && act < 60)
                {

                    if (act == 50)
                    {
                        // Each axis gets -1, 0 or 1, with Y scaled by 0.4, so the push can be
                        // zero. The result is scaled by 0.75, and by a further 1.2 on hard.
                        Vector3 BX = new Vector3(rnd.Next(-1, 2), (rnd.Next(-1, 2)) * 0.4f, 0);
                        BX *= 0.5f * 1.5f;
                        if (all_e.get_hard() == 1) BX *= 1.2f;//上級なら

                        
                        BX = Vector3.Transform(BX, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        boost_vector += BX;
                        
                    }

                    // Fires at acts 10, 15, up to 55, which is ten volleys. Each volley holds two
                    // shots 2 units left and right, turned -270 and -90 degrees from R.
                    if ((act % 5) == 0)
                    {
                        all_e.se.play_se_shot(1);
                        for (int j = 0; j < 2; j++)
                        {
                            Vector3 ADD = new Vector3(-2 + 4 * j, -7 + (1 * shot02_counter), 0);
                            ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                            shot02.set_obj(gameObjects[i].Position + ADD, R + new Vector3(0, 0, -270 + 180 * j));
                        }
                        shot02_counter++;
                        // The Y offset of -7 + shot02_counter runs -7, -6, -5, -4, -3 and then
                        // repeats.
                        if (shot02_counter > 4) shot02_counter = 0;
                    }

                }
                else if (act > 5)
                {
                    // Reached for acts 60 to 89. The sword and shot03 selection are switched on,
                    // and R gets five homing steps at rate 2.
                    set_sord_flg(1);
                    shot03.set_selected_flg(true);
                    for (int j = 0; j < 5; j++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 2);
                    }
                }
            }
            else if (act < 150)
            {
                // Random jitter: a unit vector in a random direction times a random length from 0
                // to 1.
                Vector3 ADD = new Vector3(0, 1, 0);
                ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[i].Position += ADD * (float)rnd.NextDouble();

                for (int j = 0; j < 4; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1.5f);
                }

                if((act % 2) == 0) boost_effect(i, R);

                // Sound 6 plays on the last wind-up tick, and sound 7 at the dash start below.
                if (act == 149)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else if (act < 180)
            {
                if (act == 150)
                {
                    all_e.se.play_se_bom(7);
                }

                if (act == 170)
                {
                    // At act 170, a coin flip sets action_timer back to 120, which puts the
                    // pattern back into the wind-up phase for another dash.
                    if (rnd.Next(0, 2) == 0)  gameObjects[i].action_timer = 120;
                }
                boost_effect(i, R);
                // Dash speed of 2.4 per update along the heading, or 2.88 on hard.
                Vector3 ADD = new Vector3(0, 2.4f, 0);
                if (all_e.get_hard() == 1) ADD *= 1.2f;//上級なら

                ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += ADD;
            }
            else
            {
                // After the dash, two gentle homing steps at rate 0.5 and forward motion of 1 per
                // update.
                for (int j = 0; j < 2; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                }
                Vector3 ADD = new Vector3(0, 1, 0);
                ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += ADD;
            }


            roll_convert_set(i, R);
            // Ends the pattern: the sword is off, shot03 selection is cleared and action_flg is
            // cleared for the next pick.
            if (act > 210)
            {


                set_sord_flg(0);
                shot03.set_selected_flg(false);

                gameObjects[i].action_flg = false;
            }
        }

        //2:ホーミング弾->終了
        private void action_2(int i, float act)
        {
            //本体角度 度
            Vector3 R = roll_convert_deg(i);

            // Turns the sword off shortly after this pattern begins.
            if (act == 5) { set_sord_flg(0); shot03.set_selected_flg(false); }

            if (act < 180)//発射
            {


                    // At acts 0, 45, 90 and 135, a sideways push of -0.7, 0 or 0.7 along the
                    // heading (0.875 on hard).
                    if (act % 45 == 0)
                    {
                        Vector3 BX = new Vector3(rnd.Next(-1, 2), 0, 0);
                        BX *= 0.7f;
                        if (all_e.get_hard() == 1) BX *= 1.25f;//上級なら 
                        BX = Vector3.Transform(BX, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        boost_vector += BX;
                    }

                    // Fires every 4 updates from 0 to 176, 45 volleys in all. For j = -3, -1, 1,
                    // 3, j cubed times 1.5 gives muzzle angles of -40.5, -1.5, 1.5 and 40.5
                    // degrees. j cubed times 2 gives shot headings of -54, -2, 2 and 54 degrees.
                    if (act % 4 == 0)
                    {
                        all_e.se.play_se_shot(2);
                        for (int j = -3; j < 4; j += 2)
                        {
                            Vector3 ADD = new Vector3(0, 3, 0);
                            ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + j * j * j * 1.5f)));
                            shot01.set_obj(gameObjects[i].Position + ADD, R + new Vector3(0, 0, j * j * j * 2));
                        }
                    }
                    
                

                // Steers only while firing; from act 180 to 210 the angle is held.
                for (int j = 0; j < 4; j++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1);
                }
            }

            roll_convert_set(i, R);
            if (act > 210)
            {
                gameObjects[i].action_flg = false;
            }
        }

        //6:画面中央に移動して咆哮・SHOT3оn
        private void action_6(int i, float act)
        {
            // map_eye_move stops updating the camera point once this counter reaches 120.
            return_action_flg++;

            //本体角度 度
            Vector3 R = roll_convert_deg(i);
            // Z decays 5% and Y 6% per call toward level, while X is left unchanged.
            R.Z *= 0.95f;
            R.Y *= 0.94f;//Y軸

            // Phases: ease to the screen centre until 60, wind up until 180, then dash. This
            // pattern never clears action_flg itself.
            float mid_timer = 60;

            float motion_timer = mid_timer + (60 * 2);


            // The sword and shot03 selection are re-enabled on every call.
            set_sord_flg(1);
            shot03.set_selected_flg(true);


            if (act < mid_timer)//まで
            {
                // Pulls the position 2% per update toward the camera position, flattened to Z = 0.
                Vector3 Look = eye.get_eye_pos();
                Look.Z = 0;
                gameObjects[i].Position -= Look;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += Look;
            }
            else if (act < motion_timer)//動き
            {
                // Same jitter and exhaust wind-up as action_1, with sound 6 on the last tick.
                Vector3 ADD = new Vector3(0, 1, 0);
                ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[i].Position += ADD * (float)rnd.NextDouble();

                if ((act % 2) == 0) boost_effect(i, R);


                if (act == motion_timer - 1)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else
            {
                if (act == motion_timer)
                {
                    all_e.se.play_se_bom(7);
                }

                boost_effect(i, R);
                // Dashes at 2.5 per update along the heading.
                Vector3 ADD = new Vector3(0, 2.5f, 0);
                ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += ADD;

            }


            roll_convert_set(i, R);
        }


        //7:死亡中
        private void action_7(int i, float act)
        {
            //本体角度 度
            Vector3 R = roll_convert_deg(i);

            // Increments dead_timer on every call, which blocks hits, damage and limit_timer for
            // the whole death sequence.
            gameObjects[i].dead_timer++;//縮小

            // At act 10, clears all live bullets and the sword.
            if (act == 10)
            {
                void_shots(i);

                set_sord_flg(0);
                shot03.set_selected_flg(false);
            }

            if (act < 460)
            {
                

                // Every 8 updates until 456, spawns a small drop and explosion at a random point
                // up to 8 units away. Every 30 updates, a larger one up to 10 units away also
                // plays.
                if ((act % 8) == 0)
                {
                    Vector3 ADD = new Vector3(0, (float)rnd.NextDouble() * 8, 0);
                    ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) *360)));
                    all_e.item.set_obj(gameObjects[i].Position+ADD, 2, def_color*1.5f,2,1.25f,180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + ADD, 2, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.se.play_se_bom(4);
                }

                if ((act % 30) == 0)
                {
                    Vector3 ADD = new Vector3(0, (float)rnd.NextDouble() * 10, 0);
                    ADD = Vector3.Transform(ADD, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));
                    all_e.item.set_obj(gameObjects[i].Position + ADD, 10, def_color * 1.5f, 2, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + ADD, 5, 3, new Vector4(1, 0.4f, 0.1f, 1));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + ADD, 30, 2, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                // A slow tumble of -0.15 degrees X and +0.1 degrees Y per update.
                R.X -= 0.15f;
                R.Y += 0.1f;


            }

            // After act 460, dead_flg is set to 4 (the only place this class uses that value), and
            // the sword parts are cleared.
            if (act > 460)
            {
                //目標角度 度のまま

                gameObjects[i].dead_flg = 4;
                shot03.void_part();
            }


            roll_convert_set(i, R);
        }

        private void void_shots(int i)
        {
            shot01.void_shot();
            shot02.void_shot();
        }


        //カメラの目標を制御
        private void map_eye_move(int i)
        {
            // Runs only while return_action_flg is below 120, which action_6 increments; after
            // that the camera point stays fixed.
            if (return_action_flg < 120)//まで
            {
                // L = (distance - 25) * 2, clamped to 0 to 50. For example, 45 units gives 40, 25
                // or less gives 0, and 50 or more gives 50. The point is the midpoint of boss and
                // target, pulled back by L on Z.
                Vector3 A = gameObjects[i].Position - target_pos;
                float L = A.Length();
                L -= 25;
                L *= 2f;
                if (L < 0) L = 0;
                if (L > 50) L = 50;
                add_eye_point = new Vector3(0, 0, L);

                add_eye_point += target_pos;
                add_eye_point += (A * 0.5f);
                

            }
        }




        //更新
        protected override void UpdateGameObjects()
        {
            // The angle of object 0 is read before any action runs, so the sword and shot03 follow
            // the previous update's rotation.
            Vector3 R = roll_convert_deg(0);

            wave_timer += 4;
            if (wave_timer > 360) wave_timer -= 360;

            // i advances only when the object survives; the removal branch leaves i unchanged.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range,eye))
                {
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // Starts death pattern 7 once; setting dead_flg to 3 keeps this from firing
                    // again on later updates.
                    if (gameObjects[i].HP < 0 && gameObjects[i].dead_flg < 2)
                    {
                        gameObjects[i].dead_flg = 3;

                        gameObjects[i].action_mode = 7;//死亡
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    sord_action(R);
                    map_eye_move(i);


                    // After mode 1, the next pattern is 1 or 2 at random; after any other mode it
                    // is 1. return_flg overrides both with 6.
                    if (gameObjects[i].action_flg == false)//待機
                    {
                        if (gameObjects[i].action_mode == 1)
                        {
                            int R_ACT = rnd.Next(0, 2);
                            switch (R_ACT)
                            {
                                case 0: gameObjects[i].action_mode = 1; break;
                                case 1: gameObjects[i].action_mode = 2; break;
                                default: gameObjects[i].action_mode = 1; break;
                            }
                            // When the pick equals act_mode_flg, the mode is forced to 1 and
                            // act_mode_flg records it.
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


                        if (return_flg)
                        {
                            gameObjects[i].action_mode = 6;
                        }

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }
                    else//動作中
                    {
                        //復帰の場合は動かさない
                        if (gameObjects[i].HP >= 0 && return_flg == true && gameObjects[i].action_mode != 6) gameObjects[i].action_flg = false;
                    }

                    // Read after any reset above, so a freshly picked pattern starts at act 0.
                    float ACT = gameObjects[i].action_timer;

                    if (gameObjects[i].action_mode == 0) action_0(i, ACT);//弾発射・私が上へ
                    if (gameObjects[i].action_mode == 1) action_1(i, ACT);//突撃
                    if (gameObjects[i].action_mode == 2) action_2(i, ACT);//ホーミング弾
                    if (gameObjects[i].action_mode == 6) action_6(i, ACT);//復帰
                    if (gameObjects[i].action_mode == 7) action_7(i, ACT);//死亡中

                    // limit_timer counts down only while dead_timer is 0.
                    if (gameObjects[i].dead_timer == 0) limit_timer--;

                    //移動
                    if (gameObjects[i].HP >= 0)
                    {
                        // The impulse is applied and decayed only while HP >= 0.
                        Vector3 BOOST = boost_vector;
                        gameObjects[i].Position += BOOST;
                        boost_vector *= 0.98f;
                    }


                    // Passes the countdown and target to the bullets, and passes this boss's
                    // position and angle to the sword.
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);

                    shot02.set_target_pos(target_pos);

                    shot03.set_jiki_state(gameObjects[i].Position, R);

                    i++;
                }
                else
                {
                    // A kill with negative HP gets an explosion, a part drop and 50000 points.
                    // Clearing the shots and the object happens either way.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        
                        all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180);//パーツ落とし
                        all_e.add_score(50000);
                        all_e.se.play_se_bom(1);

                    }


                    void_shots(i);
                    shot03.void_part();
                    void_obj(i);
                }
            }


            // After the loop, the live count is cut down to targetObjectCount if that is lower.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        //前部アニメーション用
        private void shot_motion_update(int i, float stm)
        {
            // With stm 1 the value rises 4 per call to 100, taking 25 calls from 0; otherwise it
            // falls 2 per call to 0.
            if (stm == 1) { if (gameObjects[i].shot_motion < 100) gameObjects[i].shot_motion += 4; else gameObjects[i].shot_motion = 100; }
            else { if (gameObjects[i].shot_motion > 0) gameObjects[i].shot_motion -= 2; else gameObjects[i].shot_motion = 0; }
        }
        //後部アニメーション用
        private void back_motion_update(int i, float stm)
        {
            // Same rule as shot_motion_update, applied to back_motion.
            if (stm == 1) { if (gameObjects[i].back_motion < 100) gameObjects[i].back_motion += 4; else gameObjects[i].back_motion = 100; }
            else { if (gameObjects[i].back_motion > 0) gameObjects[i].back_motion -= 2; else gameObjects[i].back_motion = 0; }
        }

        public override void set_bom(int i)
        {
            base.set_bom(i);
            // Adds a large orange burst on top of the base explosion.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1,0.4f,0,1));
        }

        //オブジェクトを配置　
        public override void set_obj(Vector3 P, int act)
        {
            // Adds an object only while below targetObjectCount, at scale 2.5, with a random Z
            // value between -2.5 and 2.5.
            if (gameObjectCount < targetObjectCount)
            {

                Vector3 v = new Vector3(0, 0.23f, 0);
                Vector4 v2 = new Vector4(0, 0, 180, 0);

                Vector3 R = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);

                gameObjects[gameObjectCount++].set_obj(P, 2.5f, v, v2, R, new Vector4(1, 1, 1, 1), ID_count);
                ID_count++;
                // ID_count cycles 0 to 29.
                if (ID_count >= 30) ID_count = 0;

                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3, 0, 0, 10520.7f));
                // dead_timer 1 keeps the object unhittable and undamageable until a pattern sets
                // it to 0, as action_0 does.
                gameObjects[gameObjectCount - 1].dead_timer = 1;
                
            }


            //shot時
            shot03.set_part(P, new Vector3(0, 0, 180));

        }



        //攻撃判定 1:自機HP回復 2:自機HP減少 他 無し
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Checks only object 0. Otherwise it returns the sum of the three shot components'
            // results for P.
            if (gameObjects[0].dead_timer > 0) return 0;

            float R = 0;

            R += shot01.hit_check_damage(P, H, D);
            R += shot02.hit_check_damage(P, H, D);
            R += shot03.hit_check(P, H, D);

            return R;
        }
        public override void hit_damage(int i, float d)
        {
            // During return, damage is zeroed; otherwise HP drops by 70% of d, so 100 damage costs
            // 70 HP.
            if (return_flg) d = 0;
            if (gameObjects[i].dead_timer == 0) gameObjects[i].add_HP(-d * 0.7f);
        }

        public override void hit_bom_damage(int i, float d)
        {
            // Same rule as hit_damage, but at 50%, so a 100-point bomb costs 50 HP.
            if (return_flg) d = 0;
            if (gameObjects[i].dead_timer == 0) gameObjects[i].add_HP(-d * 0.5f);
        }

        public override int get_shot_type() { return 2; }

        /// <summary>
        /// sn 0 maps to shot01 and sn 1 to shot02; any other sn gets zero values here and in the
        /// accessors below.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0) return shot01.get_max();
            if (sn == 1) return shot02.get_max();
            return 0;
        }
        
        public override Vector3 get_shot_pos(int sn, int i) 
        {
            if (sn == 0) return shot01.get_pos(i);
            if (sn == 1) return shot02.get_pos(i);
            return Vector3.Zero;
        }

        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0) return shot01.get_hit_size(i);
            if (sn == 1) return shot02.get_hit_size(i);
            return Vector4.Zero;
        }

        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0) return shot01.get_damage(i) ;
            if (sn == 1) return shot02.get_damage(i);
            return 0;
        }

        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0) shot01.set_damage(i, D);
            if (sn == 1) shot02.set_damage(i, D);
        }

        //3D物体の描画
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // The sword is drawn before the boss model.
            shot03.draw_sub();



            for (int i = 0; i < M_MAX; i++)
            {
                
                int cou = -1;

                int cou_ref = 0;

                foreach (InstancePipeline.InstancedModelPart part in instancedModel[i].ModelParts)
                {

                    // The arrays grow to the largest MaxInstances seen and are never shrunk.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;


                    cou++;


                    // cou_ref is 0 for parts 1, 3, 5 and 7, and 1 for every other part. It is
                    // passed to both Begin_tec and End_tec.
                    switch (cou)
                    {
                        case 1:
                            cou_ref = 0;
                            break;
                        case 3:
                            cou_ref = 0;
                            break;
                        case 5:
                            cou_ref = 0;
                            break;
                        case 7:
                            cou_ref = 0;
                            break;
                        default:
                            cou_ref = 1;
                            break;
                    }


                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), cou_ref);

                    // Objects are drawn in batches of up to MaxInstances, with v advancing in the
                    // inner loop. For example, 5 objects with a limit of 2 give draws of 2, 2 and
                    // 1.
                    for (int v = 0; v < gameObjectCount; )
                    {

                        int n = Math.Min(gameObjectCount - v, part.MaxInstances);

                        for (int j = 0; j < n; j++)
                        {
                            instanceParam0[j].X = gameObjects[v].Position.X;
                            instanceParam0[j].Y = gameObjects[v].Position.Y;
                            instanceParam0[j].Z = gameObjects[v].Position.Z;
                            instanceParam0[j].W = gameObjects[v].Scale;

                            instanceParam1[j].X = gameObjects[v].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[v].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[v].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[v].Rotation;

                            instanceParam2[j].X = gameObjects[v].color.X;
                            instanceParam2[j].Y = gameObjects[v].color.Y;
                            instanceParam2[j].Z = gameObjects[v].color.Z;


                            v++;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();

                        part.Draw(n);
                    }
                    part.End_tec(cou_ref);
                }
            }
        }

    }
}
