/*
 * Scripts one shooter stage as a frame-driven timeline. Each Update scrolls a tiled backdrop,
 * advances stage_timer, and fires camera moves, enemy spawns, texts and music changes when the
 * timer reaches scheduled frames. The schedule is rebuilt every frame by adding segment lengths to
 * a local cursor, so an event's frame depends on every earlier length and on the hard-mode trims.
 * Enemy groups, the boss, an optional arena and falling leaves are game components created in the
 * constructor and started through set_obj or set_obj_TP. The arena and the boss defeat run as
 * small state machines, and the arena holds stage_timer still while it plays out. Collisions
 * between jiki, its bombs and the enemies go through ALL_HIT_CHECK each frame, including during
 * hit stop, until change_flg becomes nonzero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    /// <summary>
    /// Stage script that creates its enemy groups, boss, arena, leaves and backdrop as components,
    /// drives them from Update and disposes all of them in Dispose.
    /// </summary>
    class STAGE_02 : STAGE_BASE
    {
        /// <summary>
        /// Scrolling backdrop: Update places rows of tiles into it, and every camera target in the
        /// script is sent through it.
        /// </summary>
        Stage02map map;

        /// <summary>
        /// Enemy group spawned with set_obj_TP. Every call here passes a start point, a
        /// velocity-like vector, 1, and a last number such as 90, 135, 180 or 270.
        /// </summary>
        st2_enemy_01 e_01;
        /// <summary>
        /// Enemy group spawned with set_obj_TP from a position and a vector, with 0 as the third
        /// argument in every call here.
        /// </summary>
        st2_enemy_02 e_02;

        /// <summary>
        /// Enemy group spawned with set_obj. It gets either a number plus Vector3.Zero, or 0 plus a
        /// second position that sets where it heads.
        /// </summary>
        st2_enemy_03 e_03;

        /// <summary>
        /// Arena encounter. It is entered only on the no-miss route and collides only while
        /// arena_flg is 2.
        /// </summary>
        ARENA_02 arena;
        boss_02 boss;

        /// <summary>
        /// Passed to arena.set_obj and boss.set_obj. It stays 0 until the timeline wraps, then
        /// steps 10, 20 and back to 0 on each wrap.
        /// </summary>
        int debug_x = 0;
        /// <summary>
        /// 0 before the boss appears, 1 while it fights, 2 once its defeat is registered. Any
        /// nonzero value stops the regular enemy groups from being hit-checked.
        /// </summary>
        int boss_flg = 0;
        /// <summary>
        /// Counts frames after the boss object count first reaches zero. It drives the camera
        /// pull-back, the text cue and the value sent to set_boss_dead_timer.
        /// </summary>
        int boss_dead_timer = 0;

        /// <summary>
        /// Leaf objects dropped from above the screen in three overlapping phases before the boss.
        /// </summary>
        stage2_konoha konoha;
        /// <summary>
        /// Arena state: 0 not entered, 1 announced, 2 fighting, 3 outro, 4 finished. State 1 (on
        /// its last frame), state 2 and state 3 hold stage_timer still.
        /// </summary>
        int arena_flg = 0;
        /// <summary>
        /// Frame counter for arena states 1 and 3. It is reset to 0 on entering state 2, so the
        /// outro counts from zero.
        /// </summary>
        float arena_timer = 0f;

        /// <summary>
        /// The first argument steps by 100 per object (100 to 500). stage_timer starts at -10, so
        /// the first scheduled event at 20 comes 30 non-hit-stop frames after the first Update.
        /// </summary>
        public STAGE_02(Game game, EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game, E, AL, Random_Seed)
        {
            map = new Stage02map(game, E, AL, Random_Seed);
            // Adding each object to Components lets the framework update it alongside the stage,
            // with no explicit calls from this class.
            this_game.Components.Add(map);

            e_01 = new st2_enemy_01(100, game, E, AL, Random_Seed);//100から9づつ使用可
            this_game.Components.Add(e_01);

            e_02 = new st2_enemy_02(200, game, E, AL, Random_Seed);//200から9づつ使用可
            this_game.Components.Add(e_02);

            e_03 = new st2_enemy_03(300, game, E, AL, Random_Seed);//300から9づつ使用可
            this_game.Components.Add(e_03);

            boss = new boss_02(400, game, E, AL, Random_Seed);
            this_game.Components.Add(boss);

            arena = new ARENA_02(500, game, E, AL, Random_Seed);
            this_game.Components.Add(arena);

            konoha = new stage2_konoha(game, E, AL, Random_Seed);
            this_game.Components.Add(konoha);

            stage_timer = -10;
        }
        /// <summary>
        /// Disposes every child component created in the constructor, then lets the base class
        /// finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            e_01.Dispose();
            e_02.Dispose();
            e_03.Dispose();
            boss.Dispose();
            map.Dispose();
            konoha.Dispose();
            arena.Dispose();

            base.Dispose(disposing);
        }
        public override void Update(GameTime gameTime)
        {
            // map_timer advances on every frame, hit stop included, unlike stage_timer below.
            map_timer++;

            float map_speed = 0.6f;
            // MAP_V accumulates scroll distance since the last row, while the map moves its
            // objects back by the same 0.6 each frame.
            MAP_V += map_speed;
            map.UpdateGameObjects(-(map_speed));

            //マップ
            float set = 42;

            // Runs only on the first Update. Its 600 steps of 0.6 scroll 360 units, which at one
            // row per 42 units lays about eight rows, so the screen starts filled.
            if (!map_initialize_flg)
            {
                map_initialize_flg = true;

                for (int i = 0; i < 600; i++)
                {
                    MAP_V += map_speed;
                    map.UpdateGameObjects(-(map_speed));

                    // A row is due each time the accumulated distance reaches set (42). In steady
                    // scrolling that is every 70 frames, since 42 / 0.6 = 70.
                    if (MAP_V >= set)
                    {
                        float x = set, y = set;
                        // a and q are both (int)(30 / 4.2) = (int)7.14 = 7: seven tiles per row,
                        // with 7 / 2 = 3 used as the half-width in integer division.
                        int a = (int)(30 / (set / 10)), q = (int)(30 / (set / 10));
                        float ty = 0;
                        // One row in three is rotated. Such a row gets 90 or -90 with equal
                        // chance, and every tile in the row shares the value.
                        if (rnd.Next(0, 3) == 0)
                        {
                            if (rnd.Next(0, 2) == 0)
                            {
                                ty = 90;
                            }
                            else
                            {
                                ty = -90;
                            }
                        }
                        for (int j = 0; j < q; j++)
                        {
                            // Worked example: X runs from -42 * 3 = -126 to 126 in steps of 42. Y
                            // is 126 + (42 - MAP_V), so MAP_V 42.3 gives 125.7, the 0.3 overshoot
                            // already counted as scrolled. Scale is 4.2.
                            map.set_obj(new Vector3(-(x) * (q / 2) + x * j, (y * (a / 2)) + (set - MAP_V), 0), (set / 10), new Vector4(0, 0, ty, 0), Vector3.Zero);
                        }
                        // Subtracting set instead of zeroing keeps the overshoot, so rows stay
                        // exactly 42 units apart over time.
                        MAP_V -= set;
                    }
                }
            }

            // Steady-state row placement, with the same layout as the prefill loop, once per
            // Update.
            if (MAP_V >= set)
            {
                float x = set, y = set;
                int a = (int)(30 / (set / 10)), q = (int)(30 / (set / 10));
                float ty = 0;
                if (rnd.Next(0, 3) == 0)
                {
                    if (rnd.Next(0, 2) == 0)
                    {
                        ty = 90;
                    }
                    else
                    {
                        ty = -90;
                    }
                }
                for (int j = 0; j < q; j++)
                {
                    map.set_obj(new Vector3(-(x) * (q / 2) + x * j, (y * (a / 2)) + (set - MAP_V), 0), (set / 10), new Vector4(0, 0, ty, 0), Vector3.Zero);
                }
                MAP_V -= set;
            }

            //ヒット停止中にタイマーを進めないように
            if(all_e.get_slow(0))
            {
                // This branch returns before stage_timer++, so no scripted event can fire while
                // get_slow(0) holds. The backdrop above still scrolls, and collisions, effects and
                // sound timers still run as at the end of Update.
                return_end();

                // change_flg becomes 10 on boss defeat. After that these per-frame updates and hit
                // checks stop here and at the end of Update.
                if (change_flg == 0)
                {
                    all_e.hit_stop_update();
                    all_e.item.set_target_pos(jiki.get_pos(0));
                    all_e.target.re_set();

                    //記述開始
                    ALL_HIT_CHECK();

                    all_e.se.timer_update();
                }
                return;
            }

            // Every event below compares against this counter, so an event fires only on the frame
            // the counter lands on it.
            stage_timer++;
            // seg_time is a running cursor: each segment starts where the last one ended, so changing
            // one length shifts every later event. Most hard-mode adjustments subtract from it and
            // pull later events earlier.
            int seg_time = 0;

            // Spacing between spawns within a segment. It is reassigned before each use, and some
            // segments also scale it for hard mode.
            int gap = 0;


            // Opening block on fixed frames: camera at 20, music at 30, texts at 330 and 360, and
            // voice plus text at 495.
            seg_time = 360;

            // Fires at stage_timer 20 (seg_time 360 - 340).
            if (stage_timer == seg_time - 340)
            {
                map.set_target_eye_pos(new Vector3(0, -40, 50), 0.98f);//カメラ位置
                map.set_target_eye_point(new Vector3(40, 0, 0), 0.98f);//カメラ目標
            }

            if (stage_timer == 30)
            {
                // music_flg is set to 1 here, -1 before the boss and on its defeat, and 2 at the
                // later cue.
                music_flg = 1;
            }

            if (stage_timer == seg_time - 30)
            {
                all_e.st_tex.set_text_flg(2, 170,
                    new Vector3(180, 140, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 0, 400, 100));
            }

            if (stage_timer == seg_time)
            {
                all_e.st_tex.set_text_flg(2, 140,
                    new Vector3(350, 380, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 200, 600, 200));
            }

            if (stage_timer == seg_time + 135)
            {
                all_e.se.play_se_voice(1);

                all_e.st_tex.set_text_flg(2, 120,
                    new Vector3(320, 240, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 100, 400, 100));
            }

            // 360 + 285 = 645: camera move.
            seg_time += 285;

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -40, 0), 0.96f);//カメラ位置
                map.set_target_eye_point(new Vector3(10, 0, 0), 0.96f);//カメラ目標
            }

            // 645 + 60 = 705, the start of the first e_03 wave.
            seg_time += 60;

            gap = 26;

            // seg_time is 705 here, so the window is 705 to 939. Offsets 0, 26, ..., 234 give ten
            // spawns whose argument is 40, 38, ..., 22. Integer division keeps the steps whole.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 9))
            {
                if ((stage_timer - seg_time) % gap == 0)
                {
                        e_03.set_obj(new Vector3(-10, eyes.get_sand_box(2, 1), -30),40 - (stage_timer - seg_time) / gap * 2,Vector3.Zero);
                }

                // On hard, offset % 26 == 13 matches offsets 13, 39, ..., 221: nine extra spawns
                // at x = -18. Integer division gives each the argument of the spawn 13 frames
                // earlier, so offset 39 gets 38.
                if (all_e.get_hard() == 1f)
                {
											if ((stage_timer - seg_time) % gap == gap * 0.5f)
											{
													e_03.set_obj(new Vector3(-18, eyes.get_sand_box(2, 1), -30),40 - (stage_timer - seg_time) / gap * 2,Vector3.Zero);
											}
                }
            }

            // 705 + 26 * 9 + 60 = 999.
            seg_time += gap * 9 + 60;

            gap = 26;

            // Window 999 to 1207 (offsets 0 to 208): nine spawns at x = 10 with arguments -40,
            // -38, ..., -24. On hard, offsets 13 to 195 add eight more at x = 18.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 8))
            {
                if ((stage_timer - seg_time) % gap == 0)
                {
													e_03.set_obj(new Vector3(10, eyes.get_sand_box(2, 1), -30),-40 + (stage_timer - seg_time) / gap * 2,Vector3.Zero);
                }

                if (all_e.get_hard() == 1f)
                {
											if ((stage_timer - seg_time) % gap == gap * 0.5f)
											{
													e_03.set_obj(new Vector3(18, eyes.get_sand_box(2, 1), -30),-40 + (stage_timer - seg_time) / gap * 2,Vector3.Zero);
											}
                }
            }

            // 999 + 208 + 180 = 1387. Hard mode pulls it to 1267, and every later event moves 120
            // frames earlier with it.
            seg_time += gap * 8 + 180;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -50, 0), 0.98f);//カメラ位置
                map.set_target_eye_point(new Vector3(70, 0, 0), 0.98f);//カメラ目標
            }

            seg_time += 60;

            gap = 30;

            // Offsets 0 to 210 in steps of 30 give eight pairs from the same point, with arguments
            // 40/-40, 39/-39, down to 33/-33.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 7))
            {
                if ((stage_timer - seg_time) % gap == 0)
                {
                    e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (40 - (stage_timer - seg_time) / gap), Vector3.Zero);
                    e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (-40 + (stage_timer - seg_time) / gap), Vector3.Zero);
                }
            }

            // Advances 210 + 240 = 450 past the previous segment's start.
            seg_time += gap * 7 + 240;

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -45), 0.975f);//カメラ位置
                map.set_target_eye_point(new Vector3(120, 0, 0), 0.99f);//カメラ目標
            }

            seg_time += 60;

            gap = 30;

            // Offset 0 matches neither k == 1 nor k == 2, so nothing spawns there. At 30 one shot
            // rises straight up. At 60 two shots are rotated -60 and 60 degrees (tau * i), widened
            // by 1.5 in X, with last arguments 120 and 240.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2))
            {
                float tau = 0;

                if ((stage_timer - seg_time) % gap == 0)
                {
                    if ((stage_timer - seg_time) / gap == 1)
                    {
                        Vector3 vec = new Vector3(0, 12 * eyes.get_eye_space(), 0);

                        e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec, 1, 180);
                    }

                    if ((stage_timer - seg_time) / gap == 2)
                    {
                        tau = 120;

                        for (int i = 0; i < 2; i++)
                        {
                            Vector3 vec = new Vector3(0, 20 * eyes.get_eye_space(), 0);
                            vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(-60 + tau * i)));
                            vec.X *= 1.5f;

                            e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec, 1, 120 + 120 * i);
                        }
                    }
                }
            }

            seg_time += gap * 2 + 300;

            if (all_e.get_hard()==1f)
            {
                seg_time -= 120;
            }

            gap = 30;

            //赤弾幕攻撃
            gap = 30;

            // The conditions reduce to stage_timer == seg_time + 30. Five shots are rotated -90,
            // -45, 0, 45 and 90 degrees, with last arguments 90, 135, 180, 225 and 270.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2) && (stage_timer - seg_time) % gap == 0 && (stage_timer - seg_time) / gap == 1)
            {
                for (int i = -2; i < 3; i++)
                {
                    Vector3 vec = new Vector3(0, 20 * eyes.get_eye_space(), 0);
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(45 * i)));
                    vec.X *= 1.5f;

                    e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec, 1, 180 + 45 * i);
                }
            }

            // Advances 300, or 180 on hard.
            seg_time += gap * 2 + 240;

            if (all_e.get_hard()==1f)
            {
                seg_time -= 120;
            }

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(-25, -50, -40), 0.98f);//カメラ位置
                map.set_target_eye_point(new Vector3(120, -30, 0), 0.98f);//カメラ目標
            }

            seg_time += 60;

            gap = 30;

            // At offsets 0, 30 and 60, with k = 0, 1, 2, a mirrored pair gets X = ±10, ±20, ±30
            // and Y = 25, 15, 5. The last argument is 225 for the left shot (i = -1) and 135 for
            // the right.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2))
            {
                if ((stage_timer - seg_time) % gap == 0)
                {
                    for (int i = -1; i < 2; i += 2)
                    {
                        float k = (stage_timer - seg_time) / gap;
                        Vector3 vec = new Vector3(10 * (i * (((stage_timer - seg_time) / gap) +1)), 25-(k*10),  0);

                        e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec,1, 180 - 45 * i);
                    }
                }
            }



            // Advances 60 + 250 = 310.
            seg_time += gap * 2 + 250;

            gap = 30;

            // Four pairs at offsets 0 to 90, with arguments 40/-40 down to 37/-37.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (40 - (stage_timer - seg_time) / gap), Vector3.Zero);

                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (-40 + (stage_timer - seg_time) / gap), Vector3.Zero);
            }



            seg_time += gap * 3 + 180;

            gap = 30;

            // Same X spread as the earlier pair block, but Y is -20, -10, 0. The last argument is
            // 315 for i = -1 and 45 for i = 1.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    float k = (stage_timer - seg_time) / gap;
                    Vector3 vec = new Vector3(10 * (i * (((stage_timer - seg_time) / gap) + 1)), -20+(k*10), 0);

                    e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec,1, 180 - 135 * i);
                }
            }



            seg_time += gap * 2 + 180;

            gap = 30;

            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (40 - (stage_timer - seg_time) / gap), Vector3.Zero);

                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), (-40 + (stage_timer - seg_time) / gap), Vector3.Zero);
            }


            seg_time += gap * 3 + 240;

            // This camera event sits 60 frames before the new seg_time, so it fires 60 frames
            // ahead of the next one at seg_time + 120.
            if (stage_timer == seg_time-60)
            {
                map.set_target_eye_pos(new Vector3(30, -40, 20), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(30, 0, 0), 0.99f);//カメラ目標
            }

            seg_time += 120;

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -20), 0.98f);//カメラ位置
                map.set_target_eye_point(new Vector3(45, 0, 0), 0.98f);//カメラ目標
            }

            seg_time += 120;

            //回転攻撃
            if (all_e.get_hard() == 1f)
            {
                // Hard only: from offset 30 to 180, one spawn every 10 frames (16 in all),
                // alternating heights 0.75 and 0.85. The argument is 95 for offsets 30 to 59, 94
                // to 119, 93 to 179, and 92 at 180.
                gap = 60;

                if (stage_timer >= seg_time+30 && stage_timer <= seg_time + gap * 3)
                {
                    if ((stage_timer - seg_time) % 20 == 0)
                    {
                        e_03.set_obj(new Vector3(eyes.get_sand_box(0, -1), eyes.get_sand_box(2, 0.75f), 0), 95 - (stage_timer - seg_time) / gap, Vector3.Zero);
                    }

                    if ((stage_timer - seg_time) % 20 == 10)
                    {
                        e_03.set_obj(new Vector3(eyes.get_sand_box(0, -1), eyes.get_sand_box(2, 0.85f), 0), 95 - (stage_timer - seg_time) / gap, Vector3.Zero);
                    }
                }
            }
            // This camera cue fires on every difficulty.
            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, 100, -20), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(60, 0, -180), 0.99f);//カメラ目標
            }

            seg_time += 180;

            gap = 30;

            // Unlike the single-frame cues, this repeats on each frame from offset 30 to 60 (31
            // calls), setting the camera targets and move_eye every frame.
            if ((stage_timer >= seg_time + gap) && (stage_timer <= seg_time + gap * 2))
            {
                map.set_target_eye_pos(new Vector3(0, 100, 40), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(30, 0, -180), 0.99f);//カメラ目標
                eyes.move_eye(new Vector3(0, 0, 90), 0.98f);
            }


            seg_time += gap + 180;

            gap = 40;

            // The strict < keeps the window to offsets 0 to 39, so only offsets 0 and 20 spawn.
            // First one rises from the center, then two start at x = ±20 with X velocity toward
            // the opposite side.
            if ((stage_timer >= seg_time) && (stage_timer < seg_time + gap))
            {
                if ((stage_timer - seg_time) % gap == 0)
                {
                        e_02.set_obj_TP(new Vector3(0, eyes.get_sand_box(2, 1), 0), new Vector3(0, 12 * eyes.get_eye_space(), 0), 0);
                }

                if ((stage_timer - seg_time) % gap == gap / 2)
                {
                        e_02.set_obj_TP(new Vector3(20, eyes.get_sand_box(2, 1), 0), new Vector3(-30, 12 * eyes.get_eye_space(), 0), 0);
                        e_02.set_obj_TP(new Vector3(-20, eyes.get_sand_box(2, 1), 0), new Vector3(30, 12 * eyes.get_eye_space(), 0), 0);
                }
            }

            // Advances 80 + 500 = 580.
            seg_time += gap * 2 + 500;

            gap = 20;

            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap))
            {
                // k is -45 at offset 0 (also on offsets 1 to 19, where nothing spawns) and 45 at
                // offset 20, since (20 / 20 * 2 - 1) * 45 = 45.
                float k = ((stage_timer - seg_time) / gap * 2 - 1) * 45;

                Vector3 vec = new Vector3(0, 18 * eyes.get_eye_space(), 0);
                vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(k)));
                vec.X *= 1.3f;

                if ((stage_timer - seg_time) % gap == 0)
                {
                    e_02.set_obj_TP(new Vector3(20, eyes.get_sand_box(2, 1), 0), vec, 0);
                    // A 180 degree turn negates both components. The second enemy starts from the
                    // mirrored point (-20, bottom) and moves opposite, making the pair
                    // point-symmetric.
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(180)));
                    e_02.set_obj_TP(new Vector3(-20, -eyes.get_sand_box(2, 1), 0), vec, 0);
                }
            }


            seg_time += gap * 2 + 500;

            gap = 20;

            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2))
            {
                // Angles 0, 60 and 120 degrees at offsets 0, 20 and 40, each spawning a
                // point-symmetric pair as above.
                float k = ((stage_timer - seg_time) / gap) * 60;

                Vector3 vec = new Vector3(0, 18 * eyes.get_eye_space(), 0);
                vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(k)));
                vec.X *= 1.3f;

                if ((stage_timer - seg_time) % gap == 0)
                {
                    e_02.set_obj_TP(new Vector3(20, eyes.get_sand_box(2, 1), 0), vec, 0);
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(180)));
                    e_02.set_obj_TP(new Vector3(-20, -eyes.get_sand_box(2, 1), 0), vec, 0);
                }
            }

            seg_time += gap * 2 + 500;

            gap = 30;

            // Repeats on each frame from offset 30 to 60, resetting the camera targets and calling
            // move_eye_def every frame.
            if ((stage_timer >= seg_time + gap) && (stage_timer <= seg_time + gap * 2))
            {
                map.set_target_eye_pos(new Vector3(0, 100, -20), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(60, 0, -180), 0.99f);//カメラ目標
                eyes.move_eye_def(0.95f);//止める
            }

            seg_time += gap + 40;

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, 100, -40), 0.975f);//カメラ位置
                map.set_target_eye_point(new Vector3(90, 0, -180), 0.995f);//カメラ目標
            }

            seg_time += 60;



            // Hard only: repeats the 0/60/120 fan and then adds 580. This is the one place where
            // hard mode lengthens the script, which partly offsets the earlier trims.
            if (all_e.get_hard() == 1f)
            {
                gap = 20;
                if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2))
                {
                    float k = ((stage_timer - seg_time) / gap) * 60;

                    Vector3 vec = new Vector3(0, 18 * eyes.get_eye_space(), 0);
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(k)));
                    vec.X *= 1.3f;

                    if ((stage_timer - seg_time) % gap == 0)
                    {
                        e_02.set_obj_TP(new Vector3(20, eyes.get_sand_box(2, 1), 0), vec, 0);
                        vec = Vector3.Transform(vec, Matrix.CreateRotationZ(MathHelper.ToRadians(180)));
                        e_02.set_obj_TP(new Vector3(-20, -eyes.get_sand_box(2, 1), 0), vec, 0);
                    }
                }

                seg_time += gap * 2 + 540;
            }
            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -60, -40), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(80, 0, 0), 0.99f);//カメラ目標
            }


            // Advances 280 to the arena entry point.
            seg_time += 280;

            //ボス

            //アリーナ
            if ((stage_timer == seg_time - 60) && (all_e.get_no_miss_flg()) && (all_e.get_jiki_HP() >= 0))
            {
                // Entry is checked only on the single frame seg_time - 60 and needs
                // get_no_miss_flg and get_jiki_HP() >= 0. Otherwise arena_flg stays 0 and the
                // seg_time -= 180 further down pulls the rest of the script earlier.
                map.set_target_eye_pos(new Vector3(0, -20, 40), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(20, 0, 0), 0.99f);//カメラ目標

                // Only moves from 0 to 1, so a later state is never pushed back.
                if (arena_flg == 0)
                {
                    arena_flg = 1;
                }

                all_e.tex.set_text_flg(8);
                all_e.tex_warning.set_text_flg(0);//warining
            }

            if (arena_flg == 1)
            {
                // Called on every frame while the arena is announced. The two sound cues below
                // play 50 frames before seg_time, then at seg_time and seg_time + 180, the only
                // offsets in 0 to 180 divisible by 180.
                all_e.set_repear_HP(0.6f);

                if (stage_timer == seg_time - 50)
                {
                    all_e.se.play_se_gia(2);//が
                }

                if ((stage_timer >= seg_time) && (stage_timer <= seg_time + 180) && (stage_timer - seg_time) % 180 == 0)
                {
                    all_e.se.play_se_gia(1);//ぎ
                }
            }

            // 210 frames after the announcement point, stage_timer stops while the arena runs.
            seg_time += 210;

            if ((arena_flg == 1) && (stage_timer == seg_time))
            {
                // Undoing this frame's increment means next frame's ++ lands on seg_time again, so
                // this block repeats with the timer frozen.
                stage_timer--;

                arena_timer++;

                if (arena_timer == 30f)
                {
                    all_e.tex.set_text_flg(2);
                    all_e.tex_bg.set_text_flg(6, 7);//黒
                    all_e.tex_bg.set_text_flg(0, 0);//白

                }

                // Voice at arena_timer 2 and texts at 30. On the 181st frame the arena spawns and
                // state 2 starts.
                if (arena_timer == 2f)
                {
                    all_e.se.play_se_voice(2);
                }

                if (arena_timer > 180f)
                {
                    // Reset so the outro in state 3 counts from zero.
                    arena_timer = 0;
                    arena_flg = 2;
                    arena.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), debug_x);

                    all_e.set_limit_flg(true);
                    // The limit timer is copied from the arena at spawn and on every fight frame
                    // below.
                    all_e.set_limit_timer(arena.get_limit_timer());
                    all_e.se.play_se_voice(1);
                }
            }
            else if (arena_flg == 2)
            {
                // In state 2 the decrement happens on every frame whatever the timer's value, so
                // the timer stays where it froze for the whole fight.
                stage_timer--;

                //終了
                if (arena.get_gameObjectCount() == 0)
                {
                    // With no arena objects left the fight is over, and the outro begins on the
                    // next frame.
                    arena_flg = 3;
                }
                else
                {
                    all_e.set_limit_timer(arena.get_limit_timer());

                    // The camera follows an offset supplied by the arena each frame.
                    eyes.move_eye_add(arena.get_add_eye_point(), 0.5f);

                    //強制帰還
                    if ((!all_e.get_jiki_flg()) || (arena.get_limit_timer() <= 0))
                    {
                        // Forced return when get_jiki_flg is false or the limit runs out. The
                        // outro reads get_return_flg to decide whether to grant the reward.
                        arena.set_return_flg();
                    }
                }
            }
            else if (arena_flg == 3)
            {
                stage_timer--;

                arena_timer++;

                if (arena_timer < 180f)
                {
                    // Only at arena_timer 150, and only if no forced return happened: the weapon
                    // text appears and weapon_relase(2) is called.
                    if ((!arena.get_return_flg()) && (arena_timer == 150f))
                    {
                        all_e.tex_get_w.set_text_flg(0, 2);//武器取得
                        all_e.weapon_relase(2);
                    }
                }
                else
                {
                    // From frame 180 on, each frame sends jiki the negated XY of the eye position
                    // and eases the eye toward its default. When the two positions compare equal,
                    // the limit clears and state 4, which no branch handles, lets stage_timer run
                    // again.
                    if (eyes.get_eye_pos() == eyes.get_def_pos())
                    {
                        all_e.set_limit_flg(false);
                        arena_flg = 4;
                    }
                    Vector3 vec = eyes.get_eye_pos();
                    vec.Z = 0;
                    all_e.set_jiki_arena_warp_vector(-vec);
                    eyes.rapid_def_eye_pos(0.95f);
                }
            }

            // Arena and no-arena routes differ by 360 frames in every later event, on top of any
            // frames spent frozen in the arena.
            if (arena_flg > 0)
            {
                seg_time += 180;
            }
            else
            {
                seg_time -= 180;
            }

            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -60, -32), 0.97f);//カメラ位置
                map.set_target_eye_point(new Vector3(120, 0, 0), 0.97f);//カメラ目標
            }

            seg_time += 60;

            gap = 15;

            //高速攻撃
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                // At offsets 0, 15, 30 and 45, mirrored shots from x = ±20 get a vertical factor
                // of 0.7, 0.25, -0.2 and -0.65 of the top edge. The last argument is 110 for the
                // left start and 250 for the right.
                e_01.set_obj_TP(new Vector3(-20, eyes.get_sand_box(2, 1), 0), new Vector3(30, eyes.get_sand_box(2, 1) * (0.7f - 0.45f * ((stage_timer - seg_time) / gap)), 0), 1, 110);
                e_01.set_obj_TP(new Vector3(20, eyes.get_sand_box(2, 1), 0), new Vector3(-30, eyes.get_sand_box(2, 1) * (0.7f - 0.45f * ((stage_timer - seg_time) / gap)), 0), 1, 250);
            }

            // Advances 45 + 340 = 385, or 265 on hard.
            seg_time += gap * 3 + 340;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            //単体x5
            gap = 50;

            // On one frame, three e_03 start at x = -5, 0, 5 and head to x = 5, 0, -5, so the side
            // ones cross over. The side ones sit 0.1 higher on both start (1.1) and target (0.35)
            // than the middle one (1 and 0.25).
            if (stage_timer == seg_time + gap)
            {
                float mov = 0, x = 0.25f;

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            // Advances 50 + 50 = 100.
            seg_time += 50 + gap;

            gap = 20;

            // Four shots at offsets 0 to 60 with velocity X 25 and Y 20, 8, -4, -16.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                float k = (stage_timer - seg_time) / gap;
                Vector3 vec = new Vector3(25, 20-(k*12), 0);

                e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec,1, 90);
            }

            // Advances 180, or 120 on hard.
            seg_time += gap * 3 + 120;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 60;
            }

            // kaisuu is 0 on normal and 4 on hard. It widens each random-volley window below by
            // four intervals.
            int kaisuu = 0;

            if (all_e.get_hard() == 1f)
            {
                kaisuu = 4;
            }

            gap = 60;

            if (all_e.get_hard() == 1f)
            {
                gap = 40;
            }

            // The window spans 5 + kaisuu intervals (6 spawns, 9 on hard), but seg_time advances only
            // 4 + kaisuu. The last spawn here therefore lands on the same frame as the first shot
            // of the next segment.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (5+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                // mov is a multiple of 4 from -20 to 20. The target height x is -0.1 to 0.5 in
                // steps of 0.1, or -0.9 one time in five, since Next(-9, -8) can only return -9.
                // Each volley is a crossing triple as above.
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

												if(rnd.Next(5) == 0){
													x = rnd.Next(-9, -8) * 0.1f;
												}

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (4+kaisuu);

            gap = 20;

            // Mirror of the earlier four-shot block from the other side: X -25, Y 25, 13, 1, -11,
            // last argument 270.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                float k = (stage_timer - seg_time) / gap;
                Vector3 vec = new Vector3(-25, 25-(k*12),  0);

                e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec,1, 270);
            }

            seg_time += gap * 3 + 120;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 60;
            }

            // Spacing tightens from 50 to 40 frames on hard.
            gap = 50;

            if (all_e.get_hard() == 1f)
            {
                gap = 40;
            }

            // Same overlap as above: 12 + kaisuu intervals in the window against 11 + kaisuu added
            // to seg_time.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (12+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                // Same random triple as the previous volley block.
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

												if(rnd.Next(5) == 0){
													x = rnd.Next(-9, -8) * 0.1f;
												}

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (11+kaisuu);

            //左右攻撃
            gap = 15;
            // Same mirrored-pair vectors as the earlier block (arguments 225/135), but fired every
            // 15 frames at offsets 0, 15 and 30.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    float k = (stage_timer - seg_time) / gap;
                    Vector3 vec = new Vector3(10 * (i * (((stage_timer - seg_time) / gap) + 1)), 25 - (k * 10), 0);

                    e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2, 1), 0), vec, 1, 180 - 45 * i);
                }
            }

            // Advances 45 + 180 = 225.
            seg_time += gap * 3 + 180;

            gap = 60;

            if (all_e.get_hard() == 1f)
            {
                gap = 40;
            }

            // The window and the advance both span 4 + kaisuu intervals, and the window end is
            // inclusive. This segment's last volley and the next segment's first volley therefore
            // fall on the same frame, giving two triples at once. Normal gives five volleys 60
            // frames apart; hard gives nine, 40 frames apart.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (4+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

												if(rnd.Next(5) == 0){
													x = rnd.Next(-9, -8) * 0.1f;
												}

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (4+kaisuu);

            gap = 40;

            if (all_e.get_hard() == 1f)
            {
                gap = 30;
            }

            // 40 frames apart (30 on hard) over 12 + kaisuu intervals. Here the -0.9 target
            // appears only on hard. Its end frame is shared with the next segment's start in the
            // same way.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (12+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

												if((all_e.get_hard() == 1f)&&(rnd.Next(5) == 0)){
													x = rnd.Next(-9, -8) * 0.1f;
												}

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (12+kaisuu);

            gap = 25;
            if (all_e.get_hard() == 1f)
            {
                gap = 20;
            }

            // 25 frames apart (20 on hard) over 10 + kaisuu intervals, again sharing its last
            // frame with the next segment.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (10+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

                if ((all_e.get_hard() == 1f) && (rnd.Next(5) == 0))
                {
                    x = rnd.Next(-9, -8) * 0.1f;
                }

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (10+kaisuu);

            gap = 15;
            if (all_e.get_hard() == 1f)
            {
                gap = 10;
            }

            // 15 frames apart (10 on hard) over 7 + kaisuu intervals. The next spawn waits until
            // seg_time + 50, so this one has no shared frame.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (7+kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                float mov = rnd.Next(-5, 6) * 4;
                float x = rnd.Next(-1, 6) * 0.1f;

                if ((all_e.get_hard() == 1f) && (rnd.Next(5) == 0))
                {
                    x = rnd.Next(-9, -8) * 0.1f;
                }

                for (float i = -1; i < 2; i++)
                {
                    float z = 0.1f;

                    if (i == 0)
                    {
                        z = 0;
                    }

                    e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                        new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                }
            }

            seg_time += gap * (7+kaisuu);

            gap = 50;

            // Two crossing triples at once, centered on mov = -15 and 15, with the low target -0.8
            // fixed rather than random.
            if (stage_timer == seg_time + gap)
            {
                for (int j = -1; j < 2; j += 2)
                {
                    float mov = 15 * j, x = -0.8f;

                    for (float i = -1; i < 2; i++)
                    {
                        float z = 0.1f;

                        if (i == 0)
                        {
                            z = 0;
                        }

                        e_03.set_obj(new Vector3(mov + i * 5, eyes.get_sand_box(2, 1 + z), 0), 0,
                            new Vector3(mov - i * 5, eyes.get_sand_box(2, x + z), 0));
                    }
                }
            }

            // Advances 50 + 240 = 290 to the boss lead-in camera.
            seg_time += gap + 240;

            //ボス
            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, 0, 30), 0.99f);//カメラ位置
                map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);//カメラ目標
            }

            gap = 240;

            // Music stops 120 frames after the lead-in camera move.
            if (stage_timer == seg_time + gap - 120)
            {
                //ミュージック停止
                music_flg = -1;
            }

            seg_time += gap;

            gap = 180;

            // The % 3 test uses the absolute timer, not the offset, so which frames spawn depends
            // on seg_time. Each leaf starts at a random X within half the width returned by
            // get_sand_box(0, 1) on either side of 0, and 5% above the top edge.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap) && (stage_timer % 3 == 0))
            {
                for (int i = 0; i < 1; i++)
                {
                    Vector3 putvec = new Vector3(((float)rnd.NextDouble() - 0.5f) * eyes.get_sand_box(0, 1), (eyes.get_sand_box(2, 1) * 1.05f), 0);
                    konoha.set_obj(putvec, Vector3.Zero);
                }
            }

            gap = 180;

            // From seg_time + 180 to + 540, two leaves on every even frame.
            if ((stage_timer >= seg_time+ gap) && (stage_timer <= seg_time + gap*3) && (stage_timer % 2 == 0))
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector3 putvec = new Vector3(((float)rnd.NextDouble() - 0.5f) * eyes.get_sand_box(0, 1), (eyes.get_sand_box(2, 1) * 1.05f), 0);
                    konoha.set_obj(putvec, Vector3.Zero);
                }
            }


            seg_time += gap;

            gap = 180;

            // After seg_time += 180 this phase runs from the earlier seg_time + 360 to + 810. It overlaps
            // the two-leaf phase up to + 540, giving five leaves per even frame there.
            if ((stage_timer >= seg_time + gap) && (stage_timer <= seg_time + gap * 3 + 90) && (stage_timer % 2 == 0))
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector3 putvec = new Vector3(((float)rnd.NextDouble() - 0.5f) * eyes.get_sand_box(0, 1), (eyes.get_sand_box(2, 1) * 1.05f), 0);
                    konoha.set_obj(putvec, Vector3.Zero);
                }
            }

            gap = 90;

            // Music cue 2 fires 90 frames into the single-leaf phase.
            if (stage_timer == seg_time + gap)
            {
                //setでも代入でも可
                music_flg = 2;
            }

            seg_time += 60;

            // Falls 150 frames after the previous seg_time, one frame after the music change.
            if (stage_timer == seg_time + gap)
            {
                all_e.tex.set_text_flg(0);
                all_e.tex_bg.set_text_flg(6, 7);//黒
                all_e.tex_bg.set_text_flg(0, 0);//白
            }

            seg_time += gap;//90

            // Camera move 150 frames after the music cue.
            if (stage_timer == seg_time)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -45), 0.98f);//カメラ位置
                map.set_target_eye_point(new Vector3(140, 0, 0), 0.995f);//カメラ目標
            }

            seg_time += 60;

            gap = 240;

            //ボス
            if (stage_timer == seg_time + gap)
            {
                // The boss spawns once, on this frame. boss_flg switches hit checks from the
                // regular groups to the boss, and the limit timer is taken from the boss.
                boss_flg = 1;
                all_e.set_boss_flg(true);
                boss.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), debug_x);

                all_e.set_limit_flg(true);
                all_e.set_limit_timer(boss.get_limit_timer());
            }

            // Runs on every frame after the spawn, so the limit timer keeps tracking the boss even
            // after its defeat.
            if (stage_timer > seg_time + gap)
            {
                all_e.set_limit_timer(boss.get_limit_timer());
                //ボス_組
                if (boss_flg == 1)
                {
                    if (boss.get_gameObjectCount() == 0)
                    {
                        // Starts when the boss has no objects left. set_boss_dead_timer receives
                        // -259 on the first frame and reaches 0 on the 260th.
                        boss_dead_timer++;

                        all_e.set_boss_dead_timer(boss_dead_timer - 260);

                        if (boss_dead_timer==10)
                        {
                            map.set_target_eye_pos(new Vector3(0, 0, 60), 0.995f);//カメラ位置
                            map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);//カメラ目標
                        }

                        if (boss_dead_timer == 150)
                        {
                            all_e.tex.set_text_flg(7);
                            all_e.tex_bg.set_text_flg(6, 7);//黒
                            all_e.tex_bg.set_text_flg(0, 0);//白
                        }

                        // Once get_boss_dead_flg reports true, change_flg = 10 stops the per-frame
                        // hit checks, and boss_flg = 2 keeps this block from running again.
                        if (all_e.get_boss_dead_flg())
                        {
                            music_flg = -1;

                            change_flg = 10;
                            boss_flg = 2;
                        }
                    }
                    else
                    {
                        // While the boss has objects, the camera follows an offset it supplies.
                        eyes.move_eye_add(boss.get_add_eye_point(), 0.97f);
                    }
                }
            }

            // Advances 480 + 90000, leaving a very long tail before the timeline can wrap.
            seg_time += gap * 2 + 90000;

            return_end();
            // Wrapping restarts at 0, not the constructor's -10, and steps debug_x 0, 10, 20, 0.
            // That changes the value later passed to arena and boss set_obj.
            if (stage_timer > seg_time)
            {
                if (debug_x < 20)
                {
                    debug_x += 10;
                }
                else
                {
                    debug_x = 0;
                }

                stage_timer = 0;
            }


            // Runs the same sequence as the hit-stop branch. hit_stop_update, the item target and
            // target.re_set come before the hit checks, which then register fresh IDs through
            // set_ID_pos.
            if (change_flg == 0)
            {
                all_e.hit_stop_update();
                all_e.item.set_target_pos(jiki.get_pos(0));
                all_e.target.re_set();

                //記述開始
                ALL_HIT_CHECK();

                all_e.se.timer_update();//<-通常の位置
            }
        }

        /// <summary>
        /// Plays a sound when an item is picked up, then hit-checks whichever enemies are active:
        /// the arena only in state 2, the three regular groups only before the boss spawns, and the
        /// boss after.
        /// </summary>
        void ALL_HIT_CHECK()
        {
            if (all_e.item.hit_check(1) > 0)
            {
                all_e.se.play_se_hit(2);
            }

            if (arena_flg == 2)
            {
                HIT_CHECK_BOSS(arena, 1);
            }

            if (boss_flg == 0)
            {
                HIT_CHECK(e_01);
                HIT_CHECK(e_02);
                HIT_CHECK(e_03);
            }

            if (boss_flg > 0)
            {
                HIT_CHECK_BOSS(boss, 0);
            }
        }
        /// <summary>
        /// Runs every hit check between one encounter and jiki: bombs against the encounter, the
        /// encounter and its shots against jiki, and each part's position into the target list.
        /// </summary>
        void HIT_CHECK_BOSS(BOSS_01_INC e, int hit_t)
        {
            e.set_target_pos(jiki.get_pos(0));
            // Each bomb slot index below get_max is checked against the encounter with that slot's
            // position, size and damage.
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
            }

            // The player-side checks below run only while get_star_timer() is 0.
            if (all_e.get_star_timer() == 0)
            {
                // Passing 0 as damage makes this a contact test whose return value is the damage
                // applied to jiki.
                float ji_dmg = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);

                jiki.hit_damage(0, ji_dmg);

                if (ji_dmg > 0)
                {
                    all_e.se.play_se_bom(4);
                }

                // Graze test: a copy of jiki's hit size, 6.5 times wider in X and with W set to
                // 999. Since Vector4 is a struct, jiki's own size is untouched, and a tenth of the
                // result goes to add_kasuri.
                Vector4 hit_siz = jiki.get_hit_size(0);
                hit_siz.W = 999;

                hit_siz.X *= 6.5f;

                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), hit_siz, 0) * 0.1f);
            }


            for (int i = 0; i < e.get_max(); i++)
            {
                // Each part's resist is set just before jiki.hit_check, so the check uses that
                // part's value.
                all_e.set_resist(e.get_resist(i));
                e.hit_damage(i, jiki.hit_check(e.get_pos(i), e.get_hit_size(i), e.get_damage()));

                e.hit_bom_damage(i, all_e.atk_bom.hit_check_damage(e.get_pos(i), e.get_hit_size(i)));

                all_e.target.set_ID_pos(e.get_id(i), e.get_pos(i));

                // Uses boss.get_dead_timer() even when e is the arena. Once it is nonzero, contact
                // from every part is checked with 0 damage.
                if (boss.get_dead_timer() == 0)
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), e.get_atk_damage());
                }
                else
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), 0);

                }
            }

            // Restored to Vector4.One so the last part's resist does not carry into later checks.
            all_e.set_resist(Vector4.One);

            // Every shot slot of every shot type is tested against jiki, and the result goes back
            // into the encounter through hit_shot_damage.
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
