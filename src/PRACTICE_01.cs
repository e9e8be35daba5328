/*
 * Defines an arena opponent built on BOSS_01_INC that owns three shot components, runs its game
 * objects through timed action phases, turns incoming hits into HP loss and item drops, and draws
 * its model with shader instancing. UpdateGameObjects is the per-tick driver: it refreshes the HP
 * display, eases the sword state, moves the camera target, runs the action for each object's
 * action_mode, and passes the time limit, target and pose on to the shots. The action methods work
 * in degrees and write the result back through roll_convert_set. Damage is ignored while an
 * object's dead_timer is nonzero. jiki_shot_01_obj is a separate value-type projectile record with
 * its own movement and lifetime check.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class PRACTICE_01 : BOSS_01_INC
    {
        /// <summary>
        /// Hides the base constant; the constructor passes this value of 1 to the base as the model
        /// count, and only mod_name[0] is filled.
        /// </summary>
        new const int MOD_MAX = 1;

        /// <summary>
        /// Returned by get_shot_type; it matches the two shot groups (sn 0 and 1) that the
        /// get_shot_* accessors expose.
        /// </summary>
        const int s1_max = 2;

        /// <summary>
        /// RGBA tint for effects, with components above 1.0; item drops use it scaled by 1.5.
        /// </summary>
        Vector4 def_color = new Vector4(1.2f, 0.6f, 0.25f, 1.0f);

        /// <summary>
        /// Created in the constructor, added to the game's component collection, and disposed in
        /// Dispose.
        /// </summary>
        ARENA_E1_SHOT01 shot01;
        ARENA_E1_SHOT02 shot02;
        ARENA_E1_SHOT03 shot03;

        /// <summary>
        /// Starting HP in set_obj, the HP maximum reported to all_e, and the refill value when HP
        /// drops below zero while alive.
        /// </summary>
        float HP_def = 10000f;
        /// <summary>
        /// Advanced by 4 each UpdateGameObjects and wrapped into the 0..360 range; sent to the
        /// shader in radians as "timer".
        /// </summary>
        float wave_timer = 0;

        /// <summary>
        /// Counts up to a clamp of 100 while sord_flg is set.
        /// </summary>
        float sord_timer = 0;
        /// <summary>
        /// 0 or 1; only set_sord_flg changes it.
        /// </summary>
        int sord_flg = 0;

        /// <summary>
        /// Cycles 0..4 and moves each shot02 volley's spawn point 1 unit further along the local Y
        /// axis.
        /// </summary>
        float shot02_counter = 0;

        Vector3 move_act_roll = Vector3.Zero;
        /// <summary>
        /// Camera offset computed by map_eye_move and returned by get_add_eye_point.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;

        /// <summary>
        /// Sword scale, rotation and offset, eased every tick by sord_action.
        /// </summary>
        float sord_scale = 1.0f;
        Vector3 sord_roll = Vector3.Zero;
        Vector3 sord_pos = Vector3.Zero;

        /// <summary>
        /// Sum of the sideways impulses added by action_0 and action_1.
        /// </summary>
        Vector3 boost_vector = Vector3.Zero;

        public PRACTICE_01(int id, Game game, EYE_STATE E,
            All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            // ID_count is the rolling 0..29 id that set_obj hands to each new object.
            ID = id;
            ID_count = 0;
            mod_name[0] = @"MODEL/ARENA/01/ARENA1";


            //武器
            shot01 = new ARENA_E1_SHOT01(game, E, AL, Random_Seed);
            // Once registered, each shot group gets its own Update and Draw calls from the game,
            // apart from this class.
            this_game.Components.Add(shot01);

            shot02 = new ARENA_E1_SHOT02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new ARENA_E1_SHOT03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);



            damage = 100f;
            atk_damage = 0.0f;

            // Lower DrawOrder values are drawn first among drawable components, so this value
            // places the opponent relative to other layers.
            DrawOrder = 21;

            // Comes to 3600 ticks; it only counts down while object dead_timer is 0 and is pushed
            // to shot01 and shot02 every tick.
            limit_timer = 60 * 60f;//制限時間
        }

        protected override void Dispose(bool disposing)
        {
            // The owned shot components are disposed before the base so they are released together
            // with this opponent.
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();
            base.Dispose(disposing);
        }

        private void roll_convert_set(int i, Vector3 R)
        {
            // Actions keep rotations in degrees; this stores them back as radians, as
            // roll_convert_deg reads them.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        private Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;

            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);
            return R;
        }
        private void light(int i, float act, Vector3 P)
        {
            // Spawns an effect only on even action ticks, so one tick in two.
            if (act % 2 == 0)
            {
                all_e.bom_ef_2.set_obj_4(P, 1, 12f, 5f, -0.2f, Vector3.Zero, def_color);
            }
        }

        public override Vector3 get_add_eye_point()
        {
            return add_eye_point;
        }


        //フラグを受け取る関数
        private void set_sord_flg(int x)
        {
            // A 1 only latches when the flag is clear; 0 always clears it, and other values do
            // nothing.
            if (x == 1 && sord_flg == 0)
            {
                sord_flg = 1;
            }
            if (x == 0)
            {
                sord_flg = 0;
            }
        }
        //ソード動作
        private void sord_action(Vector3 R)
        {
            // While the flag is clear, scale shrinks 10% per call until it is no longer above 0.8,
            // which ends between 0.72 and 0.8. The roll eases toward (-120,0,0) by subtracting the
            // target, scaling by 0.95 and adding it back; for example X=0 becomes 120, then 114,
            // then -6.
            if (sord_flg == 0)
            {
                if (sord_scale > 0.8f)
                {
                    sord_scale *= 0.9f;
                }
                sord_roll -= new Vector3(-120, 0, 0);
                sord_roll *= 0.95f;
                sord_roll += new Vector3(-120, 0, 0);

                return;
            }


            // While the flag is set, the timer stops at 100 and the scale grows 5% per call until
            // it is pinned at 1.2. Roll and offset decay 15% per call toward zero.
            sord_timer++;
            if (sord_timer > 100f)
            {
                sord_timer = 100f;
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

        private void action_0(int i, float act)
        {
            // act is the object's action_timer as read in UpdateGameObjects; the phases below are
            // chosen by its value.
            Vector3 R = roll_convert_deg(i);

            // dead_timer rises on every call of this intro, so hit_check and hit_damage ignore the
            // object until it is zeroed at the end.
            gameObjects[i].dead_timer++;
            if (act < 120)
            {
                // For the first 120 ticks the Z rotation eases toward 180 and Y eases toward 25 by
                // 2% of the gap per tick; for example Y=0 becomes -25, then -24.5, then 0.5.
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);
                //発射モーション
                shot_motion_update(i, 1);
                gameObjects[i].eye_roll += 10f;

                gameObjects[i].Position.Y -= 25;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += 25;

            }
            else if (act < 150)
            {
                // From tick 120 to 149 the approach to Y=25 is faster, 5% of the gap per tick.
                gameObjects[i].Position.Y -= 25;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 25;
            }

            int search_time = 280;


            // Fires once at tick 280: two bursts of growing size for a=1 and a=2, a ring effect,
            // and a sideways impulse.
            if (act == search_time)
            {
                for (int a = 1; a < 3; a++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1,
                        a * 30, a * 7f, a * 0.2f, Vector3.Zero, def_color);
                }

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90, 10f, 0.5f, def_color);

                // rnd.Next(-1, 1) returns -1 or 0 because the upper bound is exclusive; 0 is
                // turned into 1, so the impulse is always ±1.25 along X before it is rotated by
                // the facing.
                Vector3 boost_roll = new Vector3(rnd.Next(-1, 1), 0, 0);

                if (boost_roll.X == 0)
                {
                    boost_roll.X = 1;
                }

                boost_roll *= 1.25f;
                boost_roll = Vector3.Transform(boost_roll,
                    Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                boost_vector += boost_roll;

            }

            //探知開始
            if (act >= search_time)
            {
                // From tick 280 on, all_e.homing is applied three times per tick to turn R toward
                // target_pos.
                for (int q = 0; q < 3; q++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2.0f);
                }
            }

            // Writes back R once, after every phase has changed it.
            roll_convert_set(i, R);


            // At tick 281 the intro ends: the action flag is cleared and dead_timer is zeroed, so
            // the object takes damage and the time limit starts counting.
            if (act > search_time)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }

        }

        private void boost_effect(int i, Vector3 R)
        {
            // Drift of 0.3 along local -Y, rotated by the facing, given to each exhaust particle.
            Vector3 boost_roll = new Vector3(0, 0.3f * -1, 0);
            boost_roll = Vector3.Transform(boost_roll,
                Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

            // r takes the values -1 and 1, placing two nozzles 5 units behind the body at -45 and
            // +45 degrees from the facing.
            for (int r = -1; r < 2; r += 2)
            {
                Vector3 boost_place = new Vector3(0, -5f, 0);

                boost_place = Vector3.Transform(boost_place,
                    Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + (45 * r))));

                all_e.bom_ef.set_obj_4(gameObjects[i].Position + boost_place, 1,
                    30, 4f, 0.025f * -1, boost_roll, new Vector4(1f, 0.5f, 0f, 0.8f));
            }

        }

        private void action_1(int i, float act)
        {
            // Timeline by act: 2 resets the volley counter; 6..59 fires volleys; 60..89 raises the
            // sword and homes; 90..149 jitters and homes with exhaust; 150..179 dashes; 180 and
            // later cruises; after 210 the action ends.
            Vector3 R = roll_convert_deg(i);

            if (act == 2)
            {
                shot02_counter = 0;
            }

            if (act < 90)
            {

                if (act > 5 && act < 60)
                {
                    if (act == 50)
                    {
                        // rnd.Next(-1, 2) gives -1, 0 or 1, so the impulse can be zero; Y is
                        // weighted 0.4 and the whole vector 0.75.
                        Vector3 boost_roll = new Vector3(rnd.Next(-1, 2), rnd.Next(-1, 2) * 0.4f, 0);
                        boost_roll *= 0.75f;
                            boost_roll = Vector3.Transform(boost_roll,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                            boost_vector += boost_roll;
                    }

                    //shot02
                    if (act % 5 == 0)
                    {
                        // Volleys fall on act 10, 15, …, 55.
                        all_e.se.play_se_shot(1);
                        // Two shots, at local X -2 and +2, aimed at R.Z-270 and R.Z-90, which
                        // fires them out on opposite sides of the facing.
                        for (int s = 0; s < 2; s++)
                        {
                            Vector3 shot_place = new Vector3(-2 + (4f * s), -7f + (shot02_counter * 1), 0);
                            shot_place = Vector3.Transform(shot_place,
                                Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                            shot02.set_obj(gameObjects[i].Position + shot_place,
                                R + new Vector3(0, 0, -270 + 180 * s));
                        }
                        shot02_counter++;
                        if (shot02_counter > 4)
                        {
                            shot02_counter = 0;
                        }
                    }

                }
                else if (act > 5)
                {
                    // For act 60..89: latches the sword, selects shot03, and runs five homing
                    // passes per tick.
                    set_sord_flg(1);
                    shot03.set_selected_flg(true);
                    for (int q = 0; q < 5; q++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 2.0f);
                    }
                }

            }
            else if (act < 150)
            {
                // Random direction from -180 to 179 degrees, scaled by a random length in 0..1,
                // gives a jitter of up to one unit per tick.
                Vector3 V = new Vector3(0, 1, 0);
                V = Vector3.Transform(V,
                    Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[i].Position += V * (float)rnd.NextDouble();

                for (int s = 0; s < 4; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1.5f);
                }

                if (act % 2 == 0)
                {

                    boost_effect(i, R);
                }

                if (act == 149)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else if(act<180)
            {
                if (act == 150)
                {
                    all_e.se.play_se_bom(7);
                }
                // At tick 170 there is a 50% chance to rewind action_timer to 120, back into the
                // jitter segment, so the dash can be repeated.
                if (act == 170 && rnd.Next(0, 2) == 0)
                {
                    gameObjects[i].action_timer = 120;
                }

                boost_effect(i, R);

                // The dash moves 2.4 units per tick along the facing and leaves exhaust every
                // tick.
                Vector3 V = new Vector3(0, 2.4f, 0);
                V = Vector3.Transform(V,
                    Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += V;
            }
            else 
            {
                // The cruise after 180 homes weakly (two passes at 0.5) and moves 1 unit per tick.
                for (int s = 0; s < 2; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                }

                Vector3 V = new Vector3(0, 1, 0);
                V = Vector3.Transform(V,
                    Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += V;
            }

            roll_convert_set(i, R);


            if (act > 210)
            {
                // Ending undoes the sword and shot03 selection set at act 60, then releases the
                // action.
                set_sord_flg(0);
                shot03.set_selected_flg(false);
                gameObjects[i].action_flg = false;
            }
        }

        private void void_shots(int i)
        {
            // Only shot01 and shot02 are cleared here; the caller clears shot03 separately with
            // void_part.
            shot01.void_shot();
            shot02.void_shot();

        }

        private void map_eye_move(int i)
        {
            // Only while return_action_flg is below 120. The eye target is the midpoint of the
            // target and the object, lifted on Z by D=(distance-25)*2 clamped to 0..50; a distance
            // of 40 gives 30, and 60 gives 70, clamped to 50.
            if (return_action_flg < 2 * 60)
            {
                Vector3 pos_distance = gameObjects[i].Position - target_pos;

                float D = (pos_distance.Length() - 25) * 2;

                if (D < 0)
                {
                    D = 0;
                }
                if (D > 50)
                {
                    D = 50;
                }

                add_eye_point = new Vector3(0, 0, D);
                add_eye_point += target_pos + (0.5f * pos_distance);
            }
        }

        protected override void UpdateGameObjects()
        {

            // Object 0's orientation is read before the loop, so sord_action and shot03 get the
            // pose from before this tick's actions.
            Vector3 R = roll_convert_deg(0);

            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // i advances only in the surviving branch; the removal branch ends with void_obj(i),
            // and the same index is examined again.
            for (int i = 0; i < gameObjectCount; )
            {

                // A true result means the object survived its own Update with lost_range and the
                // eye.
                if (gameObjects[i].Update(lost_range, eye))
                {
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);


                    // Live objects that fall below zero HP are refilled, so damage alone does not
                    // end them in this branch.
                    if (gameObjects[i].HP < 0)
                    {
                        gameObjects[i].HP = HP_def;
                    }

                    sord_action(R);


                    map_eye_move(i);

                    // The time limit runs only after the intro has zeroed dead_timer.
                    if (gameObjects[i].dead_timer == 0)
                    {
                        limit_timer--;
                    }

                    float act = gameObjects[i].action_timer;


                    // Only action_mode 0 is dispatched here.
                    switch (gameObjects[i].action_mode)
                    {
                        case 0:
                            {
                                action_0(i, act);
                                break;
                            }

                    }

                    // Pushed every tick so the shots follow the current limit, target and pose.
                    shot01.set_limit_timer(limit_timer);
                    shot02.set_limit_timer(limit_timer);

                    shot02.set_target_pos(target_pos);

                    shot03.set_jiki_state(gameObjects[i].Position, R);

                    i++;
                }
                else
                {

                    // On death: an explosion, a large item drop, 50000 score and a sound, then the
                    // owned shots are cleared and the object is released.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180f);
                        all_e.add_score(50000);

                        all_e.se.play_se_bom(1);
                    }


                    void_shots(i);
                    shot03.void_part();
                    void_obj(i);
                }

            }

            // If targetObjectCount was lowered, the live count is cut to match.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        private void shot_motion_update(int i, float stm)
        {
            // With stm 1 the value rises 4 per call and is pinned at 100; a value of 97..99 goes
            // past 100 for one call before it is pinned. Any other stm lowers it 2 per call until
            // it is pinned at 0.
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

        private void back_motion_update(int i, float stm)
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
        public override void set_bom(int i)
        {
            // Adds an orange ring effect on top of the base explosion.
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4.0f, 0.3f,
                new Vector4(1.0f, 0.4f, 0, 1));
        }

        public override void set_obj(Vector3 P, int act)
        {
            // 登録できるだけの空き容量があるか
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 V = new Vector3(0, 0.23f, 0);

                // 弾幕の基本発射角度
                Vector4 R = new Vector4(0, 0, 180, 0);

                // Random spin on Z in the range -2.5 to 2.5.
                Vector3 RS = new Vector3(0,0,((float)rnd.NextDouble() - 0.5f) * 5);


                gameObjects[gameObjectCount].set_obj(P, 2.5f, V, R, RS,
                    new Vector4(1, 1, 1, 1), ID_count); 

                ID_count++;
                // ID_count wraps after 29, so ids cycle through 0..29.
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                gameObjects[gameObjectCount].action_mode = act;

                gameObjects[gameObjectCount].set_HP(HP_def);

                gameObjects[gameObjectCount].set_hit_size(new Vector4(3, 0, 0, 10520.7f));

                // Starts at 1 so the object takes no damage until action_0 zeroes it after the
                // intro.
                gameObjects[gameObjectCount].dead_timer = 1;

                // 登録数を１増やす
                gameObjectCount++;
            }
            shot03.set_part(P,new Vector3(0,0,180));
        }

        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // Only object 0's dead_timer is checked; during its intro no damage is reported for
            // any probe.
            if (gameObjects[0].dead_timer > 0)
            {
                return 0f;
            }
            // The result is the sum of what the three shot groups report for the probe P, H, D;
            // shot03 answers through hit_check, not hit_check_damage.
            float total_damage = 0.0f;

            total_damage += shot01.hit_check_damage(P, H, D);

            total_damage += shot02.hit_check_damage(P, H, D);

            total_damage += shot03.hit_check(P, H, D);
            return total_damage;
        }

        public override void hit_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                // Regular hits remove 45% of d.
                gameObjects[i].add_HP(-1 * d * 0.45f);

                // The drop size is ln(d)*0.5, and only for d above 1, where the log is positive.
                // d=100 gives about 2.30; d=2000 gives about 3.80, times 4 = 15.2.
                if (d > 1)
                {
                    float V = (float)Math.Log(d) * 0.5f;

                    if (d > 1000)
                    {
                        V *= 4;
                    }

                    all_e.item.set_obj(gameObjects[i].Position, 1, def_color * 1.5f, V, 1.25f, 180f);
                }
            }
        }

        public override void hit_bom_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                // Bomb hits remove 75% of d and get no ×4 boost for large values.
                gameObjects[i].add_HP(-1 * d * 0.75f);

                if (d > 1)
                {
                    float V = (float)Math.Log(d) * 0.5f;

                    all_e.item.set_obj(gameObjects[i].Position, 1, def_color * 1.5f, V, 1.25f, 180f);
                }
            }
        }


        public override int get_shot_type()
        {
            return s1_max;
        }
        public override int get_shot_max(int sn)
        {
            // Any sn other than 0 or 1 gives 0, so shot03 is not exposed through these accessors.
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
            if (sn == 0) return shot01.get_damage(i);
            if (sn == 1) return shot02.get_damage(i);

            return 0;
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            // Any sn other than 0 or 1 is ignored.
            if (sn == 0) shot01.set_damage(i, D);
            if (sn == 1) shot02.set_damage(i, D);
        }

        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // 通常描画モデル描画

            shot03.draw_sub();

            // shot03 is drawn before this model, then each model part is drawn in instanced
            // batches.
            for (int m = 0; m < M_MAX; m++)
            {
                int index = 0;
                int alfa_flag = 0;
                // エフェクト（１つしか無い）
                Effect effect;

                // モデルの各メッシュの 
                foreach (InstancedModelPart part in instancedModel[m].ModelParts)
                {
                    // The shared instance arrays only grow, to the largest MaxInstances seen so
                    // far.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    effect = part.Effect;

                    // index counts the parts of the current model; parts 1, 3, 5 and 7 get
                    // alfa_flag 0 and all others get 1.
                    switch (index)
                    {
                        case 1:
                            alfa_flag = 0;
                            break;

                        case 3:
                            alfa_flag = 0;
                            break;

                        case 5:
                            alfa_flag = 0;
                            break;

                        case 7:
                            alfa_flag = 0;
                            break;

                        default:
                            alfa_flag = 1;
                            break;
                    }



                    // The shader gets the wrapped wave_timer in radians.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));


                    // イントロデータをシェーダーに書き込み
                    part.Begin_tec(
                        eye.get_view(),
                         eye.get_projection(),
                       eye.get_eye_pos(), alfa_flag
                        );

                    // 残りのオブジェクトを100個ずつ片付ける処理
                    int i = 0;
                    // Draws in batches of at most MaxInstances; for example 250 objects with a
                    // limit of 100 draw 100, 100, then 50.
                    while (i < gameObjectCount)
                    {
                        // 今回描く数は100個と残りのオブジェクトの数の少ない方
                        int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                        // 100個以下の処理
                        for (int j = 0; j < instanceCount; j++)
                        {
                            //===========シェーダー情報がここから===========

                            // 座標
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            // The W channels carry scale and rotation; instanceParam2.W is never
                            // written and keeps its earlier contents.
                            instanceParam0[j].W = gameObjects[i].Scale;

                            //回転
                            instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[i].Rotation;

                            //情報１
                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;

                            //===========ここまで===========
                            i++;
                        }

                        // シェーダーに設定
                        //===========シェーダー
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        // The arrays are uploaded whole, but only the first instanceCount entries
                        // are used by part.Draw.
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // シェーダー情報を送る
                        effect.CommitChanges();
                        //===========ここまで

                        // 描画
                        part.Draw(instanceCount);
                    }
                    // End_tec gets the same alfa_flag that Begin_tec got for this part.
                    part.End_tec(alfa_flag);
                    index++;
                }
            }
            
        }

       
    }

    /// <summary>
    /// Value-type projectile record: set_obj fills it, Update advances it one tick and reports
    /// whether it is still alive, and SizeInBytes gives its marshalled size.
    /// </summary>
    public struct jiki_shot_01_obj
    {
        public Vector3 Position;
        public float Scale;

        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;

        public Vector3 Velocity;
        public Vector3 RollV;
        public Vector3 move_roll;


        public float LifeTime;
        public float LifeTime_def;
        public float scall_vect;
        public float alfa_def;

        public Vector4 hit_size;
        public float HP;
        public float damage;

        public float action_timer;

        public void set_obj(Vector3 P, float LT, float SC, float SCV,Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            Velocity = V;
            // R.X..Z are degrees and become radians; R.W is taken as Rotation without conversion.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X),
                        MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));

            // move_roll keeps the spawn orientation, so the heading stays fixed while RotateAxis
            // spins by RollV.
            move_roll = RotateAxis;
            Rotation = R.W;


            RollV = new Vector3(MathHelper.ToRadians(RS.X),
                        MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));

            Scale = SC;
            scall_vect = SCV;

            LifeTime = LT;
            // LifeTime_def and alfa_def keep the starting values while LifeTime counts down.
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;

            action_timer = 0;
        }

        public void set_HP(float h) { HP = h; }
        public void add_HP(float h) { HP += h; }
        public float get_HP() { return HP; }

        public void set_damage(float h) { damage = h; }

        public float get_damage() { return damage; }

        public bool Update(float k, EYE_STATE eye)
        {
            action_timer++;

            // Velocity is turned by the fixed move_roll.Z every tick, so the path is a straight
            // line in the spawn direction.
            Vector3 moment = Velocity;

            moment = Vector3.Transform(moment,
                        Matrix.CreateRotationZ(move_roll.Z));

            Position.X += moment.X;
            Position.Y += moment.Y;
            Position.Z += moment.Z;


            // Each axis of the spin is wrapped by FastMath.NormalizeRotation after RollV is added.
            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

            LifeTime--;



            // Death checks in order: HP below zero, then the four X/Y sandbox bounds from the eye
            // with margin k (0 max X, 1 min X, 2 max Y, 3 min Y); Z is not checked.
            if (HP < 0)
            {
                return false;
            }

            if (Position.X > eye.get_sand_box(0, k))
            {
                return false;
            }
            if (Position.X < eye.get_sand_box(1, k))
            {
                return false;
            }

            if (Position.Y > eye.get_sand_box(2, k))
            {
                return false;
            }
            if (Position.Y < eye.get_sand_box(3, k))
            {

                return false;
            }

            // Otherwise alive while LifeTime is positive; LT=1 gives false on the first Update.
            return LifeTime > 0.0f;
        }


        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }

        public Vector4 get_hit_size()
        {
            return hit_size;
        }
        public float get_hit_range()
        {
            // Returns the square of the X radius; for example 3 gives 9.
            return hit_size.X * hit_size.X;
        }

        public static int SizeInBytes
        {
            // Measures the marshalled size of the whole struct.
            get { return Marshal.SizeOf(typeof(jiki_shot_01_obj)); }
        }

        // The definition of the vertex layout.
        public static VertexElement[] VertexElements =
        new VertexElement[]
        {
            new VertexElement(0,  0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position,0),
	        new VertexElement(0,  8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color,0),
	        new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate,0)
        };


    }


}
