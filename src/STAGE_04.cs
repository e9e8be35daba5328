/*
 * Drives one stage of the game. The constructor creates the scrolling map, five enemy groups, a
 * boss and an arena, and adds each to the game's component list; Update then runs once per frame.
 * Each frame Update scrolls the map and adds rows of scenery. Unless the slow state holds, it then
 * advances stage_timer and replays a fixed script: setti_timer is rebuilt from zero by adding
 * offsets, so every spawn, camera move and sound is keyed to one stage_timer value or window. The
 * arena and boss phases hold stage_timer still until their flags move on. ALL_HIT_CHECK and
 * HIT_CHECK_BOSS run collisions only for the groups the current phase allows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
namespace jalvaNex
{
    /// <summary>
    /// Stage script on top of STAGE_BASE, which supplies stage_timer, map_timer, MAP_V, rnd, eyes,
    /// jiki, all_e, music_flg, change_flg and return_end. All durations below are counts of Update
    /// calls.
    /// </summary>
    class STAGE_04 : STAGE_BASE
    {
        /// <summary>
        /// Scrolling scenery. Update shifts it by a constant negative amount each frame and adds
        /// rows of objects through set_obj.
        /// </summary>
        Stage04map map;
        /// <summary>
        /// Receives the blocks placed by set_rail and set_rail_2. Each frame it is also given the
        /// position and roll of any e_sub entry whose sort flag is set, matched by id.
        /// </summary>
        st4_enemy_01 e_01;
        /// <summary>
        /// Rails spawned by set_rail with the id passed as rail_num. Ids 10 to 200 are polled near
        /// the end of Update, and set_speed_id starts them moving.
        /// </summary>
        st4_enemy_01_sub e_sub;
        /// <summary>
        /// Spawned by the timed script, together with e_02_sub. It is hit-checked only while
        /// boss_flg is 0.
        /// </summary>
        st4_enemy_02 e_02;
        st4_enemy_02_sub e_02_sub;
        /// <summary>
        /// Spawned in alternating waves, where set_mode flips the side. Like e_02, it is
        /// hit-checked only before the boss appears.
        /// </summary>
        st4_enemy_03 e_03;
        /// <summary>
        /// Spawned only when arena_flg reaches 2, and hit-checked only while it stays 2.
        /// </summary>
        ARENA_04 arena;
        boss_04 boss;
        /// <summary>
        /// Passed to arena.set_obj and boss.set_obj. It steps 0, 10, 20 and back to 0 each time the
        /// script wraps at its end.
        /// </summary>
        int debug_x;
        /// <summary>
        /// 0 before the boss spawns, 1 from the spawn until the dead flag is reported, 2
        /// afterwards. It decides which groups ALL_HIT_CHECK tests and whether the boss block runs.
        /// </summary>
        int boss_flg;
        /// <summary>
        /// Counts frames while the boss reports no objects left. It is fed, shifted by 260, to
        /// all_e.set_boss_dead_timer.
        /// </summary>
        int boss_dead_timer;
        /// <summary>
        /// Arena phase: 0 not triggered, 1 intro hold, 2 arena running, 3 outro hold, 4 finished.
        /// It is only ever raised, and only moves 0 to 1 at the trigger, so the arena runs at most
        /// once per stage object.
        /// </summary>
        int arena_flg;
        /// <summary>
        /// Counts frozen frames in phases 1 and 3. It is reset to 0 when phase 2 starts, so phase 3
        /// counts from zero again.
        /// </summary>
        float arena_timer;

        /// <summary>
        /// Every part gets the same game, camera state, effect set and random seed, and is added to
        /// this_game.Components so the framework updates it alongside the stage. The leading
        /// integers (100 to 500 for the enemies, boss and arena, 0 for the two rail groups) are
        /// passed through unchanged.
        /// </summary>
        public STAGE_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, Random_Seed)
        {
             
            map = new Stage04map(game, E, AL, Random_Seed);
            this_game.Components.Add(map);

            e_01 = new st4_enemy_01(100, game, E, AL, Random_Seed);
            this_game.Components.Add(e_01);
            e_02 = new st4_enemy_02(200, game, E, AL, Random_Seed);
            this_game.Components.Add(e_02);
            e_03 = new st4_enemy_03(300, game, E, AL, Random_Seed);
            this_game.Components.Add(e_03);
            
            e_sub = new st4_enemy_01_sub(0, game, E, AL, Random_Seed);
            this_game.Components.Add(e_sub);
            e_02_sub = new st4_enemy_02_sub(0, game, E, AL, Random_Seed);
            this_game.Components.Add(e_02_sub);

            boss = new boss_04(400, game, E, AL, Random_Seed);
            this_game.Components.Add(boss);

            arena = new ARENA_04(500, game, E, AL, Random_Seed);
            this_game.Components.Add(arena);
            
            // Starts at -10 and is incremented before the script runs. The first scripted event,
            // at 20, therefore fires on the 30th unpaused frame.
            stage_timer = -10;
        }
        /// <summary>
        /// Disposes the eight parts made in the constructor, then the base class. Each field must
        /// still hold its object here, because none of the calls check for null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            e_01.Dispose();
            e_02.Dispose();
            e_03.Dispose();
            e_sub.Dispose();
            e_02_sub.Dispose();
            boss.Dispose();
            
            map.Dispose();
            arena.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Order per frame: map scroll and row spawn, then the slow check (which may end the
        /// frame), then the timeline script, then the end-of-stage loop, then collision while
        /// change_flg is 0. The scroll runs even while paused.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            
            // Holds the rail id for the next set_rail call. It only labels which e_sub rail and
            // e_01 block group a call touches.
            int pt = 0;
            map_timer++;
            // Scroll of 0.6 per frame. MAP_V gathers it until a row's pitch has passed.
            float map_v_speed = 0.6f;
            MAP_V +=map_v_speed;
            map.UpdateGameObjects(-map_v_speed);

            // ss = 42 is both the row pitch and the column spacing. From it, shigen = (int)(50 /
            // 4.2) = 11, so new rows start at y = 42 * (11 / 2) = 210 plus the overshoot term.
            float ss = 6 * 7;
            // First frame only: simulates 600 frames of scrolling (600 * 0.6 = 360 units, about
            // eight rows at pitch 42), so the screen starts filled instead of empty.
            if (!map_initialize_flg)
            {
                map_initialize_flg = true;
                for (int i = 0; i < 600; i++)
                {
                    MAP_V +=map_v_speed;
                    map.UpdateGameObjects(-map_v_speed);
                    // Fires at most once per iteration, because each step adds only 0.6 and a row
                    // takes 42.
                    if (MAP_V >= ss)
                    {
                        float spacex = ss, spacey = ss;
                        // syosu = 3 gives columns at x = -42, 0 and 42, from -spacex * (3 / 2) +
                        // spacex * ss_h with integer division.
                        int shigen = (int)(50 / (ss / 10)), syosu = 3;
                        float set_rot_z = 0;

                        // Prefill rows: one in three gets a rotation of 90 or -90, chosen evenly.
                        // The rest keep 0.
                        if (rnd.Next(0, 3) == 0)
                        {
                            //右左
                            if (rnd.Next(0, 2) == 0)
                                set_rot_z = 90;
                            else
                                set_rot_z = -90;
                        }
                        for (int ss_h = 0; ss_h < syosu; ss_h++)
                        {
                            // During prefill the middle column (ss_h == 1) is always skipped, so
                            // each row has only the two side tiles.
                            if (ss_h != syosu / 2)
                                map.set_obj(new Vector3(-spacex * (syosu / 2) + spacex * ss_h, spacey * (shigen / 2) + (ss - MAP_V), 0),
                                    ss / 10, new Vector4(0, 0, set_rot_z, 0), new Vector3(0, 0, 0));
                        }
                        // Subtracting ss instead of zeroing keeps the overshoot, which the (ss -
                        // MAP_V) term in y already accounted for, so rows stay exactly 42 apart.
                        // Example: MAP_V 42.6 places the row at y 209.4 and leaves MAP_V at 0.6.
                        MAP_V -= ss;
                    }
                }
            }
            // Normal per-frame row spawn. It uses the same grid as the prefill, with different
            // rotation odds.
            if (MAP_V >= ss)
            {
                float spacex = ss, spacey = ss;
                int shigen = (int)(50 / (ss / 10)), syosu = 3;
                float set_rot_z = 0;
                // Of all rows, 1/3 take this branch: half of those get 180 (1/6 overall) and half
                // keep 0. Of the other 2/3, one in four get 90 or -90 (1/12 each).
                if (rnd.Next(0, 3) == 0)
                {
                    //右左
                    if (rnd.Next(0, 2) == 0)
                        set_rot_z = 180;
                }
                else if (rnd.Next(0, 4) == 0)
                {
                    //上下
                    if (rnd.Next(0, 2) == 0)
                        set_rot_z = 90;
                    else
                        set_rot_z = -90;
                }
                for (int ss_h = 0; ss_h < syosu; ss_h++)
                {
                    // The middle tile is placed only on rows rotated 90 or -90. Rows at 0 or 180
                    // keep the gap in the centre.
                    if (ss_h != syosu / 2 || set_rot_z == 90 || set_rot_z == -90)
                        map.set_obj(new Vector3(-spacex * (syosu / 2) + spacex * ss_h, spacey * (shigen / 2) + (ss - MAP_V), 0),
                            ss / 10, new Vector4(0, 0, set_rot_z, 0), new Vector3(0, 0, 0));
                }
                MAP_V -= ss;
            }

            // While get_slow(0) holds, the script does not advance because stage_timer is not
            // incremented. return_end still runs, and collision and effect timers still update if
            // change_flg is 0, then the frame ends.
            if (all_e.get_slow(0))//ゲーム終わりとポーズ
            {
                return_end();
                if (change_flg == 0)
                {
                    all_e.hit_stop_update();
                    all_e.item.set_target_pos(jiki.get_pos(0));
                    all_e.target.re_set();
                    ALL_HIT_CHECK();
                    all_e.se.timer_update();
                }
                return;
            }

            // The only increment of stage_timer. Arena phases below undo it with stage_timer-- so
            // the timeline stands still while they run.
            stage_timer++;

            // setti_timer is rebuilt from zero every frame and moved forward section by section.
            // Changing any offset shifts every later event by the same number of frames.
            int setti_timer = 0;                
            int end_timer = 0;

            //####################　オープニング
            if (true)
            {
                // Opening anchors on 360: camera move at 20, music at 30, text at 330 and 360, and
                // voice plus text at 495.
                setti_timer = 360;

                if (stage_timer == setti_timer - 340)
                {
                    map.set_target_eye_pos(new Vector3(0, -20, 50), 0.98f);
                    map.set_target_eye_point(new Vector3(40, 0, 0), 0.98f);
                }

                if (stage_timer == 30)
                    music_flg = 1;

                //文字
                if (stage_timer == setti_timer - 30)
                {
                    all_e.st_tex.set_text_flg(4, 170, new Vector3(180, 140, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One,
                        new Vector4(0, 0, 400, 100));
                }
                if (stage_timer == setti_timer)
                {
                    all_e.st_tex.set_text_flg(4, 140, new Vector3(450, 380, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One,
                        new Vector4(0, 200, 400, 200));
                }
                if (stage_timer == setti_timer + 135)
                {
                    all_e.se.play_se_voice(1);
                    all_e.st_tex.set_text_flg(3, 120, new Vector3(320, 240, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One,
                        new Vector4(0, 100, 400, 100));

                }

                // 645 lowers the camera, and adding 60 gives 705, where the first rails start.
                setti_timer += 285;
                if (stage_timer == setti_timer)
                {
                    map.set_target_eye_pos(new Vector3(0, -20, 0), 0.96f);
                    map.set_target_eye_point(new Vector3(10, 0, 0), 0.96f);
                }

                setti_timer += 60;
                //studio1
                end_timer = 120;
                
                // In each pair the first set_rail's return value is dropped and the second gets
                // the same setti_timer. Both rails (mode 1 and 0, opposite sides) spawn together
                // and setti_timer advances once. Trace: rail 30 spawns at 825, its blocks at 825
                // and 845, and 845 is returned.
                pt = 30;
                set_rail(pt, setti_timer, end_timer, 3, 1, 1, 0);
                pt = 40;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 1, 0, 0);
                // Inclusive window of end_timer + 1 frames starting when the pair's blocks finish.
                // Each frame, set_speed_id gives both rails, by id, a velocity of (0, -0.1, 0).
                if (stage_timer >= setti_timer && stage_timer <= setti_timer+end_timer)
                {
                    e_sub.set_speed_id(30 , new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(40 , new Vector3(0, -0.1f, 0));
                }
                pt = 50;
                set_rail(pt, setti_timer, end_timer, 3, 2, 1, 10);
                pt = 60;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(50 , new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(60, new Vector3(0, -0.1f, 0));
                }
                pt = 70;
                set_rail(pt, setti_timer, end_timer, 3, 3, 1, 20);
                pt = 80;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 3, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(70, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(80, new Vector3(0, -0.1f, 0));
                }

                //studio2
                pt = 10;
                // Single rails chain directly: each one starts end_timer frames after the previous
                // rail's blocks end.
                end_timer = 120;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 20;
                // Cutting end_timer to 30 shortens the wait before rail 20 spawns.
                end_timer = 30;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 1, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));

                // 180-frame pause before the next run of rails.
                setti_timer += 180;

                //vs sugoi daka
                pt = 30;
                // Six rails with growing block counts (4 to 7, so 80 to 140 frames of blocks
                // each). Block types alternate, starting solid, because block_type is 20.
                end_timer = 120;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 40;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 5, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 50;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 6, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 60;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 6, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 70;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 7, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 80;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 7, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));


                // Faster pairs: 60 frames between the end of one pair and the spawn of the next.
                end_timer = 60;
                pt = 10;
                set_rail(pt, setti_timer, end_timer, 3, 1, 0, 10);
                pt = 20;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 3, 1, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(10, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(20, new Vector3(0, -0.1f, 0));
                }
                pt = 30;
                set_rail(pt, setti_timer, end_timer, 3, 2, 0, 10);
                pt = 40;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 1, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(30, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(40, new Vector3(0, -0.1f, 0));
                }
                pt = 50;
                set_rail(pt, setti_timer, end_timer, 3, 3, 0, 10);
                pt = 60;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 3, 1, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(50, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(60, new Vector3(0, -0.1f, 0));
                }






                // First e_03 wave. The window [s, s + 450) spawns at offsets 0, 90, 180, 270 and
                // 360, so exactly five times.
                setti_timer += 240;
                end_timer = 90;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer * 5)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        // Integer division gives the period index. set_mode is 1, -1, 1, -1, 1,
                        // which alternates x between 20 and -20 and flips the last argument.
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 180), 2.0f, (int)-set_mode);
                    }
                }
                // Skips the five periods plus a 120-frame gap.
                setti_timer += end_timer * 5 + 120;
                end_timer = 60;
                // When the window equals one period, only offset 0 spawns and set_mode is always
                // 1. Two mirrored objects are placed at x ±20, with y and rotation also mirrored.
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 10, -30), new Vector3(0, 0, 90 * set_mode), 2.0f, (int)(set_mode * 2));
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, -10, -30), new Vector3(0, 0, 90 * -set_mode), 2.0f, (int)(-set_mode * 2));
                    }
                }
                setti_timer += end_timer;
                end_timer = 60;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, -20, -30), new Vector3(0, 0, 90 * set_mode), 2.0f, (int)(set_mode * 4));
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 90 * -set_mode), 2.0f, (int)(-set_mode * 4));
                    }
                }
                setti_timer += end_timer;
                end_timer = 60;

                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 5, -30), new Vector3(0, 0, 90 * set_mode), 2.0f, (int)(set_mode * 3));
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, -5, -30), new Vector3(0, 0, 90 * -set_mode), 2.0f, (int)(-set_mode * 3));
                    }
                }
                // end_timer - 60 is zero here, so the next wave opens on the same frame as the
                // 60-frame group above and both spawn together.
                setti_timer += end_timer - 60;
                end_timer = 90;
                // Three spawns at offsets 0, 90 and 180, alternating sides.
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer * 3)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 180), 2.0f, (int)(-set_mode));
                    }
                }
                setti_timer += end_timer * 3;
                // Period 110, three times. Each spawn places one object high on one side and one
                // low on the other.
                end_timer = 110;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer * 3)
                {
                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 180), 2.0f, (int)(-set_mode));
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, -20, -30), new Vector3(0, 0, 0), 2.0f, (int)(set_mode));
                    }
                }

                // After a 200-frame gap, ten periods of 90 (900 frames). Each period spawns a pair
                // on alternating sides with scales 2.0 and 1.0.
                setti_timer += end_timer * 3 + 200;
                end_timer = 90;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer * 10)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 90 * set_mode), 2.0f, 0);
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 180), 1.0f, (int)(set_mode));

                    }
                }
                // 360-frame rest before the next section.
                setti_timer += end_timer * 10 + 360;

            }
            //STAGE_01
            if (true)
            {
                // 40-frame window matched by a 40-frame period, so one e_02 and e_02_sub spawn at
                // its start.
                end_timer = 40;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        // speed_y 0 places e_02 at (0, 0, -50), and its integer argument becomes
                        // 0.
                        float speed_y = 0;
                        Vector3 set_pos = new Vector3(0, 0, 0);
                        e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), 8, Vector3.Zero, 1, 0);
                        e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 5, 1, (int)(speed_y * 2), 50000);

                    }
                }
                // Inclusive camera window [s + 40, s + 80]. The targets are reapplied every frame
                // inside it.
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    map.set_target_eye_pos(new Vector3(0, 10, 50), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
                }
                // Adds 280. The camera test that follows still uses end_timer 40, because
                // end_timer is only changed on the next line.
                setti_timer += end_timer + 240;
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    map.set_target_eye_pos(new Vector3(0, 30, 90), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
                }
                // 30-frame windows with a single spawn at their start.
                end_timer = 30;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float speed_y = 5;
                        Vector3 set_pos = new Vector3(0, 0, 0);
                        e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), speed_y * 2.2f, Vector3.Zero, 1, 0);
                        e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 3, 1, (int)(speed_y * 2), 12000);

                    }
                }
                // 150 frames between the spawns that use speed 5, 10 and 15.
                setti_timer += end_timer + 120;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float speed_y = 10;
                        Vector3 set_pos = new Vector3(0, 0, 0);
                        e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), speed_y * 2.2f, Vector3.Zero, -1, 0);
                        // If get_big_size reports true, one object goes straight. Otherwise two
                        // are placed at x +20 and -20 (speed_y * 2), rotated -90 and 90.
                        if (e_02.get_big_size())
                            e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 3, -0.8f, (int)(speed_y * 2), 12000);
                        else
                        {
                            e_02.set_obj_TP(new Vector3(speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, -90), 3, -0.8f, (int)(speed_y * 2), 12000);
                            e_02.set_obj_TP(new Vector3(-speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, 90), 3, -0.8f, (int)(speed_y * 2), 12000);
                        }

                    }
                }
                setti_timer += end_timer + 120;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float speed_y = 15;
                        Vector3 set_pos = new Vector3(0, 0, 0);
                        e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), speed_y * 2.2f, Vector3.Zero, -1, 0);
                        // Here the centre object is always placed, and the side pair is added only
                        // when get_big_size is false. The offsets are ±30.
                        e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 3, 0.7f, (int)(speed_y * 2), 12000);
                        if (!e_02.get_big_size())
                        {
                            e_02.set_obj_TP(new Vector3(speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, -90), 3, 0.7f, (int)(speed_y * 2), 12000);
                            e_02.set_obj_TP(new Vector3(-speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, 90), 3, 0.7f, (int)(speed_y * 2), 12000);
                        }

                    }
                }
                // 510-frame gap, then a 40-frame window.
                setti_timer += end_timer + 480;
                end_timer = 40;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        // i takes -1 and 1, placing mirrored pairs at x -10 and 10. The fifth e_02
                        // argument flips sign with i.
                        for (int i = -1; i < 2; i += 2)
                        {
                            float speed_y = 0;
                            Vector3 set_pos = new Vector3(10 * i, 5, 0);

                            e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), 8, Vector3.Zero, 1, 0);
                            e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 5, 1 * i, (int)(speed_y * 2), 20000);

                        }
                    }
                }
                // Camera window [s + 40, s + 220], inclusive.
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer + 180)
                {
                    map.set_target_eye_pos(new Vector3(0, 30, 70), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
                }
                // 270 frames later the same pairs repeat with speed 5 and a shorter value in the
                // last argument.
                setti_timer += end_timer + 200;
                end_timer = 30;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        for (int i = -1; i < 2; i += 2)
                        {
                            float speed_y = 5;
                            Vector3 set_pos = new Vector3(10 * i, 5, 0);

                            e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), speed_y * 2.2f, Vector3.Zero, 1, 0);
                            e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 3, 1 * i, (int)(speed_y * 2), 8000);


                        }
                    }
                }
                setti_timer += end_timer + 120;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        for (int i = -1; i < 2; i += 2)
                        {
                            float speed_y = 10;
                            // Pairs move out to x ±20, and the get_big_size branch matches the
                            // single-object version above.
                            Vector3 set_pos = new Vector3(20 * i, 5, 0);

                            e_02_sub.set_obj_TP(set_pos + new Vector3(0, 0, -50), speed_y * 2.2f, Vector3.Zero, -1, 0);
                            if (e_02.get_big_size())
                                e_02.set_obj_TP(new Vector3(0, speed_y * 2, -50) + set_pos, set_pos, new Vector3(0, 0, 0), 3, -0.8f * i, (int)(speed_y * 2), 12000);
                            else
                            {
                                e_02.set_obj_TP(new Vector3(speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, -90), 3, -0.8f * i, (int)(speed_y * 2), 12000);
                                e_02.set_obj_TP(new Vector3(-speed_y * 2, 0, -50) + set_pos, set_pos, new Vector3(0, 0, 90), 3, -0.8f * i, (int)(speed_y * 2), 12000);
                            }

                        }
                    }
                }
                // 930-frame gap before the camera resets.
                setti_timer += end_timer + 900;


                end_timer = 30;
                // Inclusive window [s + 30, s + 60] returns the map camera to the origin and eases
                // the eye back to default.
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    map.set_target_eye_pos(new Vector3(0, 0, 0), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye_def(0.95f);
                }
                // This value, call it A, anchors the arena.
                setti_timer += end_timer + 120;

                //arena

                if (stage_timer == setti_timer - 60 && all_e.get_no_miss_flg() && all_e.get_jiki_HP() >= 0)
                {

                    map.set_target_eye_pos(new Vector3(0, 20, 25), 0.98f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    if (arena_flg == 0)
                        arena_flg = 1;
                    all_e.tex.set_text_flg(8);
                    all_e.tex_warning.set_text_flg(0);
                    
                }
                // Phase 1 effects: set_repear_HP(0.6) every frame, one sound at A - 50, and
                // another at A and at A + 180, the only multiples of 180 in the inclusive window.
                if (arena_flg == 1)
                {
                    all_e.set_repear_HP(0.6f);
                    if (stage_timer == setti_timer - 50)
                        all_e.se.play_se_gia(2);
                    if (stage_timer >= setti_timer && stage_timer <= setti_timer + 180
                        && (stage_timer - setti_timer) % 180 == 0)
                    {
                        all_e.se.play_se_gia(1);
                    }
                }
                // A + 210 is the hold point for the arena.
                setti_timer += 210;
                if (arena_flg == 1 && stage_timer == setti_timer)
                {
                    // stage_timer-- cancels the next frame's increment, so stage_timer sits at A +
                    // 210 and every event keyed to it waits. arena_timer plays the voice at 2,
                    // shows text at 30, and spawns the arena on held frame 181.
                    stage_timer--;
                    arena_timer++;
                    if (arena_timer == 30)
                    {
                        all_e.tex.set_text_flg(2);
                        all_e.tex_bg.set_text_flg(6, 7);
                        all_e.tex_bg.set_text_flg(0, 0);
                    }
                    if (arena_timer == 2)
                        all_e.se.play_se_voice(2);
                    if (arena_timer > 30 * 6)
                    {
                        arena_timer = 0;
                        arena_flg = 2;
                        // The arena is placed at the y returned by get_sand_box(2, 1). The limit
                        // timer is switched on and seeded from it.
                        arena.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), debug_x);
                        all_e.set_limit_flg(true);
                        all_e.set_limit_timer(arena.get_limit_timer());
                        all_e.se.play_se_voice(1);
                    }
                }
                else if (arena_flg == 2)
                {
                    // Phase 2 holds indefinitely and ends only when the arena reports zero
                    // objects. Until then the limit timer is mirrored each frame and the arena's
                    // eye offset is added to the camera.
                    stage_timer--;
                    if (arena.get_gameObjectCount() == 0)
                        arena_flg = 3;
                    else
                    {
                        all_e.set_limit_timer(arena.get_limit_timer());

                        eyes.move_eye_add(arena.get_add_eye_point(), 0.5f);
                        // Asks the arena to return when the player flag is off or its limit
                        // reaches 0. The flag is read again in phase 3.
                        if (!all_e.get_jiki_flg() || arena.get_limit_timer() <= 0)
                            arena.set_return_flg();

                    }
                }
                else if (arena_flg == 3)
                {
                    // Phase 3 hold. arena_timer restarts from the 0 set when phase 2 began.
                    stage_timer--;
                    arena_timer++;
                    if (arena_timer < 30 * 6)
                    {
                        // On held frame 150 (30 * 5), weapon 4 is released with its notice, but
                        // only if the arena's return flag is not set.
                        if (!arena.get_return_flg() && arena_timer == 30 * 5)
                        {
                            all_e.tex_get_w.set_text_flg(0, 4);
                            all_e.weapon_relase(4);
                        }
                    }
                    else
                    {
                        //　アリーナ終了
                        if (eyes.get_eye_pos() == eyes.get_def_pos())
                        {
                            // Reached only when the eye position equals the default exactly
                            // (Vector3 == compares each component). The check runs before the pull
                            // below, so phase 4 begins the frame after the camera arrives.
                            all_e.set_limit_flg(false);
                            arena_flg = 4;
                        }
                        // From held frame 180, each frame warps the player by the negated camera
                        // offset (Z dropped) and snaps the camera toward its default.
                        Vector3 set_pos = eyes.get_eye_pos();
                        set_pos.Z = 0;
                        all_e.set_jiki_arena_warp_vector(-set_pos);
                        
                        eyes.rapid_def_eye_pos(0.95f);
                    }
                }

                // If the arena was triggered, 220 is added (next section at A + 430); otherwise
                // 120 is subtracted (A + 90). Skipping the arena brings everything after it 340
                // frames sooner.
                if (arena_flg > 0)
                    setti_timer += 220;
                else
                    setti_timer -= 120;

                // 180-frame camera move, half-open window.
                if (stage_timer >= setti_timer && stage_timer < setti_timer + 180)
                {
                    map.set_target_eye_pos(new Vector3(0, -20, 0), 0.97f);
                    map.set_target_eye_point(new Vector3(10, 0, 0), 0.97f);
                    eyes.move_eye_def(0.95f);
                }
                setti_timer += 60;

                //switch

                //studio2
                pt = 30;
                end_timer = 120;
                // block_type -1 makes every block's type random, 0 or 1. The e_03 pair below is
                // keyed to the frame this rail's blocks finish.
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 5, 1, -1);
                if(stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        // The window equals one period, so set_mode is always 1 and two mirrored
                        // e_03 objects spawn once.
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 90 * set_mode), 1.8f, 0);
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 90 * -set_mode ), 1.8f, 0);
                    }
                }
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
               
                


                pt = 40;
                // Rails 40 to 80 chain at 120-frame spacing, with some sharing their end frame
                // with an e_03 pair.
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 0, -1);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 50;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 1, -1);

                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 90 * set_mode), 1.8f, 0);
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 90 * -set_mode), 1.8f, 0);
                    }
                }
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 60;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 6, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));

                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 90 * set_mode), 1.8f, 0);
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 90 * -set_mode ), 1.8f, 0);
                    }
                }


                pt = 70;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 5, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 80;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 6, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                // Standalone e_03 pair 80 frames after rail 80's blocks end, followed by another
                // 80-frame gap.
                setti_timer += 80;
                if (stage_timer >= setti_timer && stage_timer < setti_timer + end_timer)
                {

                    if ((stage_timer - setti_timer) % end_timer == 0)
                    {
                        float set_mode = 1 - (((stage_timer - setti_timer) / end_timer) % 2) * 2;
                        e_03.set_obj_TP(new Vector3(20 * set_mode, 20, -30), new Vector3(0, 0, 90 * set_mode), 1.8f, 0);
                        e_03.set_obj_TP(new Vector3(20 * -set_mode, 20, -30), new Vector3(0, 0, 90 * -set_mode), 1.8f, 0);
                    }
                }
                setti_timer += 80;
                //studio2
                end_timer = 90;
                pt = 10;
                // Rail 10 spawns 90 frames after the gap and keeps its speed window for 91 frames.
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 5, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                // With end_timer 0, each following rail spawns on the very frame setti_timer
                // reaches, and its speed window lasts a single frame.
                end_timer = 0;
                pt = 20;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 5, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                //vs sugoi daka
                pt = 110;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 120;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 4, 1, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));




                
                // Camera reset window [s + 30, s + 60].
                end_timer = 30;
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    map.set_target_eye_pos(new Vector3(0, 0, 0), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye_def(0.95f);
                }
                setti_timer += end_timer + 120;




                //switch
                //studio2
                pt = 80;
                // end_timer is 30 from just above, so rails 80 and 90 each start 30 frames after
                // the previous blocks end.
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));
                pt = 90;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 1, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                    e_sub.set_speed_id(pt, new Vector3(0, -0.1f, 0));

                
                end_timer = 30;
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    map.set_target_eye_pos(new Vector3(0, 0, 0), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                    eyes.move_eye_def(0.95f);
                }
                setti_timer += end_timer + 120;



                end_timer = 30;
                if (stage_timer >= setti_timer + end_timer && stage_timer <= setti_timer + end_timer * 2)
                {
                    // Moves the map camera off to the side, as in the opening, just before the
                    // closing rails.
                    map.set_target_eye_pos(new Vector3(0, -20, -20), 0.99f);
                    map.set_target_eye_point(new Vector3(60, 0, 0), 0.99f);
                    eyes.move_eye_def(0.95f);
                }
                // Adds 350 before the last three rail pairs.
                setti_timer += end_timer + 320;

                end_timer = 30;
                // Three pairs with 30-frame gaps, using the same paired-call pattern as the
                // opening (first return value dropped, shared speed window).
                pt = 10;
                set_rail(pt, setti_timer, end_timer, 3, 1, 1, 10);
                pt = 20;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 1, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(10, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(20, new Vector3(0, -0.1f, 0));
                }
                pt = 30;
                set_rail(pt, setti_timer, end_timer, 3, 2, 1, 10);
                pt = 40;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 2, 0, 10);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(30, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(40, new Vector3(0, -0.1f, 0));
                }
                pt = 50;
                set_rail(pt, setti_timer, end_timer, 3, 3, 1, 20);
                pt = 60;
                setti_timer = set_rail(pt, setti_timer, end_timer, 3, 3, 0, 20);
                if (stage_timer >= setti_timer && stage_timer <= setti_timer + end_timer)
                {
                    e_sub.set_speed_id(50, new Vector3(0, -0.1f, 0));
                    e_sub.set_speed_id(60, new Vector3(0, -0.1f, 0));
                }
                // 300-frame wait, then a one-frame camera target change.
                setti_timer += 30 * 10;
                if (stage_timer == setti_timer)
                {
                    map.set_target_eye_pos(new Vector3(0, 0, 30), 0.99f);
                    map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                }



                

                // 240-frame lead-in to the warning. Music flag -1 is set at s + 120.
                end_timer = 30 * 8;

                //wan
                if (stage_timer == setti_timer + end_timer - 120)
                    music_flg = -1;

                // Voice plays on frames in [s + 30, s + 300] where the absolute stage_timer is
                // divisible by 90, so how many play depends on where s falls.
                if (stage_timer >= setti_timer + end_timer - 30 * 7 && stage_timer <= setti_timer + end_timer + 30 * 2 && stage_timer % 90 == 0)
                {
                    all_e.se.play_se_voice(3);
                }
                setti_timer += end_timer;

                // Each step adds 60: music flag 2, then 60 frames later the text and backdrop,
                // then the camera move at the next anchor.
                end_timer = 30 * 2;

                if (stage_timer == setti_timer + end_timer)
                    music_flg = 2;
                setti_timer += end_timer;

                if (stage_timer == setti_timer + end_timer)
                {
                    all_e.tex.set_text_flg(0);
                    all_e.tex_bg.set_text_flg(6, 7);
                    all_e.tex_bg.set_text_flg(0, 0);
                }
                setti_timer += end_timer;
                
                //最終防衛ライン突入
                if (stage_timer == setti_timer)
                {
                    map.set_target_eye_pos(new Vector3(0, -35, -30), 0.98f);
                    map.set_target_eye_point(new Vector3(105, 0, 0), 0.98f);
                }
                setti_timer += 30 * 2;
                // The boss appears 60 + 240 frames after that camera move.
                end_timer = 30 * 8;
                //ボス
                if (stage_timer == setti_timer + end_timer)
                {
                    // Boss spawn on a single frame: flags set, boss placed at z -200, limit timer
                    // switched on from the boss.
                    boss_flg = 1;
                    all_e.set_boss_flg(true);

                    boss.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), -200), debug_x);

                    all_e.set_limit_flg(true);
                    all_e.set_limit_timer(boss.get_limit_timer());
                }
                // From the frame after the spawn, the limit timer is mirrored from the boss every
                // frame, including after it is defeated.
                if (stage_timer > setti_timer + end_timer)
                {
                    all_e.set_limit_timer(boss.get_limit_timer());
                    if (boss_flg == 1)
                    {
                        if (boss.get_gameObjectCount() == 0)
                        {
                            // Example: the first frame with no boss objects passes 1 - 260 = -259,
                            // and the value reaches 0 on frame 260.
                            boss_dead_timer++;
                            all_e.set_boss_dead_timer(boss_dead_timer - 260);

                            if (boss_dead_timer == 10)
                            {
                                map.set_target_eye_pos(new Vector3(0, 0, 30), 0.995f);
                                map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                            }
                            if (boss_dead_timer == 150)
                            {
                                all_e.tex.set_text_flg(7);
                                all_e.tex_bg.set_text_flg(6, 7);
                                all_e.tex_bg.set_text_flg(0, 0);
                            }
                            // Once all_e reports the dead flag, music flag -1 and change_flg 10
                            // stop the collision block at the end of Update. boss_flg 2 stops this
                            // branch, so boss_dead_timer freezes.
                            if (all_e.get_boss_dead_flg())
                            {
                                music_flg = -1;
                                change_flg = 10;
                                boss_flg = 2;
                            }
                        }
                        else
                        {
                            // While the boss lives, its eye offset is added to the camera. Every
                            // frame, set_rail_2 runs for both sides with the boss's box settings:
                            // X is the block count and Y the type rule.
                            eyes.move_eye_add(boss.get_add_eye_point(), 0.97f);
                            Vector4 set_mode = boss.get_box_set(0);
                            set_rail_2(0, (int)set_mode.X, (int)set_mode.Y);
                            set_mode = boss.get_box_set(1);
                            set_rail_2(1, (int)set_mode.X, (int)set_mode.Y);
                        }
                    }
                }
                
                // Moves setti_timer 1500 * 60 = 90000 frames past the boss. That is the wrap point
                // tested below.
                setti_timer += end_timer * 2 + 1500 * 60;

                // For ids 10 to 200 in steps of 10 (20 ids), each rail with its sort flag set
                // hands its position and roll to the e_01 blocks of that id. On hard 1.0 the
                // blocks are also sorted. This runs on every unpaused frame, including held ones.
                if (e_sub.get_max() > 0)
                {
                    for (int i = 10; i <= 200; i += 10)
                    {
                        if (e_sub.get_sort_flg(i))
                        {
                            e_01.set_target_id(i, e_sub.get_pos_id(i),
                               e_sub.get_roll_id(i));
                            if (all_e.get_hard() == 1.0f)
                                e_01.sort_target_id(i);
                        }
                    }
                }





                // Called on every unpaused frame here, and also in the slow branch above.
                return_end();






                // Past the wrap point the script restarts at 0 (not -10) and debug_x moves to its
                // next step. arena_flg and boss_flg keep their values.
                if (stage_timer > setti_timer)
                {
                    if (debug_x < 20)
                        debug_x += 10;
                    else
                        debug_x = 0;
                    stage_timer = 0;
                }

            }
               

                

            //ゲーム終わり
            if (change_flg == 0)
            {
                // Runs only while change_flg is 0, which the boss defeat sets to 10. It updates
                // hit stop, item targeting, target registration, collisions and sound timers.
                all_e.hit_stop_update();
                all_e.item.set_target_pos(jiki.get_pos(0));
                all_e.target.re_set();
                ALL_HIT_CHECK();
                all_e.se.timer_update();
            }
        }
        /// <summary>
        /// Spawns rail rail_num at dstm + tpt, then blocks every 20 frames for max * 20 frames, and
        /// returns the frame the blocks end. Example: dstm 705, tpt 120, max 1 gives the rail at
        /// 825, blocks at 825 and 845, and returns 845.
        /// </summary>
        int set_rail(int rail_num, int dstm, int tpt, float ds, float max, int mode, int block_type)
        {
            if (stage_timer == dstm + tpt)
            {
                // mode 0 puts the rail 3 * ds * max left of get_sand_box(0, 0.95) and rotates it
                // +90; mode 1 puts it to the right and rotates it -90. With ds 3 and max 3 the
                // offset is 27.
                Vector3 set_pos = new Vector3(eyes.get_sand_box(mode, 0.95f) - (1 - mode * 2) * 3 * ds * max, 20, 0);
                e_sub.set_obj_TP(set_pos, new Vector3(0, 0, (1 - mode * 2) * 90),
                    ds, Vector3.Zero, rail_num);
            }

            dstm += tpt;
            // With max below 1 only the rail spawns and dstm + tpt is returned. None of the calls
            // here pass such a max.
            if (max < 1.0f)
                return dstm;
            // (int) binds to max before the multiply, so max 1.5 gives 20 frames and max 3 gives
            // 60. tpt is at least 20 from here on, so the modulo below never divides by zero.
            tpt = (int)max * 20;
            if (stage_timer >= dstm && stage_timer <= dstm + tpt)
            {
                int interval = 20;
                // tpt is a multiple of 20, so this fires at offsets 0, 20, up to tpt inclusive
                // (tpt % tpt is 0). That is max + 1 blocks: max 3 gives four blocks with ids
                // rail_num + 0 to + 3.
                if ((stage_timer - dstm) % tpt % interval == 0)
                {
                    int set_type = block_type;
                    // Type rules: 10 makes only the first block type 1; 20 alternates 1, 0, 1 by
                    // block index; -1 picks 0 or 1 at random. Any other value is passed through as
                    // the type.
                    if (block_type == 10)
                    {
                        if ((stage_timer - dstm) == 0)
                            set_type = 1;
                        else
                            set_type = 0;
                    }
                    if (block_type == 20)
                    {
                        if (((stage_timer - dstm) / interval) % 2 == 0)
                            set_type = 1;
                        else
                            set_type = 0;
                    }
                    if (block_type == -1)
                    {
                        set_type = rnd.Next(0, 2);
                    }
                    // Blocks start at get_sand_box(mode, 1.0), z 40, while the rail uses 0.95 and
                    // z 0. Rotation is 90, 180 or 270, chosen at random.
                    Vector3 set_pos = new Vector3(eyes.get_sand_box(mode, 1.0f), 20, 40);
                    e_01.set_obj_TP(set_pos, new Vector3(0, 0, 180 + 90 * rnd.Next(-1, 2)),
                        ds, new Vector3(0, 0, 0), new Vector3(0, 0, 0), set_type, rail_num + (stage_timer - dstm) / interval);
                }
            }

            // Returns the last block frame, which callers use as the next anchor and as the start
            // of the speed window.
            dstm += tpt;

            return dstm;
        }
        /// <summary>
        /// Places max blocks in one row on side mode with id 999, in a single call. Callers ignore
        /// the return value.
        /// </summary>
        int set_rail_2(int mode, float max, int block_type)
        {
            

            Vector3 set_pos = new Vector3(eyes.get_sand_box(mode, 0.85f), 30, 40);
            // Blocks step 7.5 apart from get_sand_box(mode, 0.85): toward negative x for mode 0,
            // positive x for mode 1. max 0 or less places nothing.
            for (float i = 0; i < max; i++)
            {
                int set_type = 0;
                // Type rules: 1 makes all blocks type 1, 2 the odd indices, 3 only the last block,
                // 4 each one at random. Any other value leaves all at 0.
                if (block_type == 1)
                    set_type = 1;
                if (block_type == 2)
                {
                    if (i % 2 == 1)
                        set_type = 1;
                }
                if (block_type == 3)
                {
                    if (i == max - 1)
                        set_type = 1;
                }
                if (block_type == 4)
                {
                    set_type = rnd.Next(0, 2);
                }
                // Rotation is a random multiple of 90 from -180 to 180, and the speed argument is
                // fixed at 3.
                e_01.set_obj_TP(set_pos + new Vector3(-7.5f * (1 - mode * 2) * i, 0, 0), new Vector3(0, 0, 90 * rnd.Next(-2, 3)),
                    3, new Vector3(0, 0, 0), new Vector3(0, 0, 0), set_type, 999);
            }
   

            return 0;
        }
        /// <summary>
        /// The order of checks per frame: item pickup, e_01, then the arena, e_02 and e_03, or the
        /// boss, depending on phase.
        /// </summary>
        void ALL_HIT_CHECK()
        {
            // Plays the hit sound when item.hit_check reports more than zero.
            if (all_e.item.hit_check(1.0f) > 0)
                all_e.se.play_se_hit(2);

            //enemy
            HIT_CHECK(e_01);
            // The arena is checked only while it runs, in phase 2.
            if (arena_flg == 2)
                HIT_CHECK_BOSS(arena, 1);
            // e_02 and e_03 stop being checked once the boss spawns, and the boss keeps being
            // checked after boss_flg reaches 2.
            if (boss_flg == 0)
            {
                HIT_CHECK(e_02);
                HIT_CHECK(e_03);
            }
            if (boss_flg > 0)
                HIT_CHECK_BOSS(boss, 0);
        }
        /// <summary>
        /// Runs all collisions between one boss-type object e and the player, bombs and target
        /// list. hit_t selects the shot branch.
        /// </summary>
        void HIT_CHECK_BOSS(BOSS_01_INC e , int hit_t)
        {
            // Points e at the player before any damage is worked out.
            e.set_target_pos(jiki.get_pos(0));
            //ダメージ
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                // Every active bomb is tested against e with its own size and damage.
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
            }
            // Body contact and graze are checked only when the star timer is 0. Damage is applied
            // to jiki, with a sound if any was dealt.
            if (all_e.get_star_timer() == 0)
            {
                float damage = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);
                jiki.hit_damage(0, damage);
                if(damage > 0)
                    all_e.se.play_se_bom(4);
                // Vector4 is a struct, so widening this copy (X times 6.5, W set to 999) leaves
                // jiki's own size alone. A tenth of the wider test's result goes to add_kasuri.
                Vector4 kasuri_size = jiki.get_hit_size(0);
                kasuri_size.W = 999;
                kasuri_size.X *= 6.5f;
                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), kasuri_size, 0) * 0.1f);
            }
  
            // For each part of e: its resist is set, the player's hit on it and bomb damage on it
            // are applied, and its id and position are registered with the target list.
            for (int j = 0; j < e.get_max(); j++)
            {
                // Set before jiki.hit_check on the next line, so that check runs with this part's
                // resist. It is restored to Vector4.One after the loop.
                all_e.set_resist(e.get_resist(j));
                e.hit_damage(j, jiki.hit_check(e.get_pos(j), e.get_hit_size(j), e.get_damage()));
                e.hit_bom_damage(j, all_e.atk_bom.hit_check_damage(e.get_pos(j), e.get_hit_size(j)));
                all_e.target.set_ID_pos(e.get_id(j), e.get_pos(j));

                // Contact damage to the player uses e's attack value only while boss's own dead
                // timer is 0; otherwise it is 0. This is the boss field, even when e is the arena.
                if (boss.get_dead_timer() == 0)
                    jiki.hit_check_boss(e.get_pos(j), e.get_hit_size(j), e.get_atk_damage());
                else
                    jiki.hit_check_boss(e.get_pos(j), e.get_hit_size(j), 0);
            }
            all_e.set_resist(Vector4.One);
            // Every shot of every type is tested against the player, and the damage the check
            // reports is passed back to e through hit_shot_damage.
            for (int i = 0; i < e.get_shot_type(); i++)
            {
                for (int j = 0; j < e.get_shot_max(i); j++)
                {
                    if (hit_t == 0)
                    {
                        e.hit_shot_damage(i, j, jiki.hit_check(e.get_shot_pos(i, j), e.get_shot_hit_size(i, j), e.get_shot_damage(i, j)));
                    }
                    else
                    {
                        e.hit_shot_damage(i, j, jiki.hit_check(e.get_shot_pos(i, j), e.get_shot_hit_size(i, j), e.get_shot_damage(i, j)));
                    }
                }
            }
        }
    }
}
