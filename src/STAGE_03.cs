/*
 * Runs the third stage. The constructor creates the floor and crowd layers, three enemy groups, a
 * boss and an arena, and adds them as components that are disposed with the stage. Each Update
 * scrolls the floor and adds tile rows. During a slowdown it then runs only the hit checks;
 * otherwise it advances stage_timer and walks a script in which each event fires when stage_timer
 * equals a running seg_time, or falls on a step inside a window after it. The optional arena and
 * the boss are state machines inside that script, and ALL_HIT_CHECK settles collisions for
 * whatever is active.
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
    /// Level-three stage. Update runs one frame of a timed script on stage_timer, and ALL_HIT_CHECK
    /// resolves collisions for whichever enemies are active.
    /// </summary>
    class STAGE_03 : STAGE_BASE
    {
        // The st3 floor and the crowd layer draw only through draw_EX, so Draw below calls them.
        MAPBASE3 map;
        STAGE__MAP_BASE2 map_2;

        st3_enemy_01 e_01;
        st3_enemy_02 e_02;
        st3_enemy_03 e_03;

        ARENA_03 arena;
        boss_03 boss;

        /// <summary>
        /// Passed to the arena and the boss when they spawn; the rewind at the end of Update cycles
        /// it through 0, 10 and 20.
        /// </summary>
        int debug_x = 0;
        /// <summary>
        /// 0 before the boss, 1 once it spawns, 2 after its death flag is seen; ALL_HIT_CHECK uses
        /// it to pick its targets.
        /// </summary>
        int boss_flg = 0;
        /// <summary>
        /// Counts frames while the boss has no objects left.
        /// </summary>
        int boss_dead_timer = 0;

        /// <summary>
        /// Arena state: 0 not entered, 1 intro, 2 fight, 3 outro, 4 done.
        /// </summary>
        int arena_flg = 0;
        /// <summary>
        /// Counts frames inside states 1 and 3, and is reset to 0 when state 1 ends.
        /// </summary>
        float arena_timer = 0f;

        public STAGE_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, Random_Seed)
        {
            map = new MAPBASE3(game, E, AL, Random_Seed);
            this_game.Components.Add(map);

            map_2 = new STAGE__MAP_BASE2(game, E, AL, Random_Seed);
            this_game.Components.Add(map_2);
            // One crowd piece, placed as the other stages place theirs.
            map_2.set_obj(new Vector3(0, 0, 0), 5.0f, new Vector4(0, 0, 0, 0), new Vector3(0, 17, 0));

            e_01 = new st3_enemy_01(100, game, E, AL, Random_Seed);//100から9づつ使用可
            this_game.Components.Add(e_01);

            e_02 = new st3_enemy_02(200, game, E, AL, Random_Seed);//200から9づつ使用可
            this_game.Components.Add(e_02);

            e_03 = new st3_enemy_03(300, game, E, AL, Random_Seed);//300から9づつ使用可
            this_game.Components.Add(e_03);

            boss = new boss_03(400, game, E, AL, Random_Seed);
            this_game.Components.Add(boss);

            arena = new ARENA_03(500, game, E, AL, Random_Seed);
            this_game.Components.Add(arena);

            // Drawn where the other stages' maps are drawn.
            DrawOrder = 20;

            // stage_timer is incremented before the script runs, so starting from -10 the first
            // event (at 20) comes on the 30th unpaused update.
            stage_timer = -10;
        }
        protected override void Dispose(bool disposing)
        {
            e_01.Dispose();
            e_02.Dispose();
            e_03.Dispose();
            boss.Dispose();
            map.Dispose();
            map_2.Dispose();
            arena.Dispose();

            base.Dispose(disposing);
        }
        /// <summary>
        /// The crowd layer draws before the floor.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            map_2.draw_EX();
            map.draw_EX();
        }
        /// <summary>
        /// Camera targets go to both map layers.
        /// </summary>
        void set_map_eye(Vector3 EP, float K, Vector3 ER, float RK)
        {
            map.set_target_eye_pos(EP, K);//カメラ位置
            map.set_target_eye_point(ER, RK);//カメラ目標
            map_2.set_target_eye_pos(EP, K);
            map_2.set_target_eye_point(ER, RK);
        }
        public override void Update(GameTime gameTime)
        {
            map_timer++;

            // MAP_V counts scroll distance, and the floor objects move by -0.6 on every update,
            // slowdowns included. At 0.6 a frame, a row of spacing 42 comes every 70 frames.
            float map_speed = 0.6f;
            MAP_V += map_speed;
            map.UpdateGameObjects(-(map_speed));

            //マップ
            float set = 42;

            // On the first frame, 600 scroll steps of 0.6 run at once, so the floor is already
            // filled when the stage opens.
            if (!map_initialize_flg)
            {
                map_initialize_flg = true;

                // 600 steps add 360 units of scroll, about eight rows of 42, all on the first
                // update.
                for (int i = 0; i < 600; i++)
                {
                    MAP_V += map_speed;
                    map.UpdateGameObjects(-(map_speed));

                    // One row per step is enough, since a step moves far less than 42.
                    if (MAP_V >= set)
                    {
                        set_map_row(set);
                    }
                }
            }

            if (MAP_V >= set)
            {
                set_map_row(set);
            }

            //ヒット停止中にタイマーを進めないように
            if (all_e.get_slow(0))
            {
                // During a slowdown the floor still scrolls and hits are still checked, but
                // stage_timer does not advance, so the script pauses.
                return_end();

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

            // The times quoted below assume normal mode with the arena played, unless stated
            // otherwise.
            stage_timer++;
            // seg_time is a running cursor: each segment starts where the last one ended, so changing
            // one length shifts every later event.
            int seg_time = 0;

            int gap = 0;

            // kaisuu adds spawns to the random waves on hard.
            int kaisuu = 0;

            // Hard mode means get_hard() == 1. It adds four random spawns and pulls several later
            // segments 120 frames earlier.
            if (all_e.get_hard() == 1f)
            {
                kaisuu = 4;
            }

            // First segment: camera move at 20, texts at 330 and 360, voice and text at 495.
            seg_time = 360;

            if (stage_timer == seg_time - 340)
            {
                set_map_eye(new Vector3(0, -40, 50), 0.98f, new Vector3(40, 0, 0), 0.98f);
            }

            // Music starts at an absolute 30, not at a time relative to seg_time.
            if (stage_timer == 30)
            {
                music_flg = 1;
            }

            if (stage_timer == seg_time - 30)
            {
                all_e.st_tex.set_text_flg(3, 170,
                    new Vector3(180, 140, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 0, 400, 100));
            }

            if (stage_timer == seg_time)
            {
                all_e.st_tex.set_text_flg(3, 140,
                    new Vector3(350, 380, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 200, 600, 200));
            }

            if (stage_timer == seg_time + 135)
            {
                all_e.se.play_se_voice(1);

                all_e.st_tex.set_text_flg(3, 120,
                    new Vector3(320, 240, 0),
                    new Vector3(0, 0, 0),
                    Vector3.One,
                    Vector4.One,
                    new Vector4(0, 100, 400, 100));
            }

            // Camera move at 645.
            seg_time += 285;

            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(0, -40, 0), 0.96f, new Vector3(10, 0, 0), 0.96f);
            }

            // The left column starts at 705.
            seg_time += 60;

            //左列
            gap = 30;

            // Eight small enemies rise on the left at offsets 0 to 210 and sink down the screen.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 7) && (stage_timer - seg_time) % gap == 0)
            {
                // Spawns at 705, 735, up to 915, eight in all; hard mode adds a second enemy at x
                // -25 each time.
                e_03.set_obj(new Vector3(-15, eyes.get_sand_box(2, 0.9f), -30), 1, new Vector3(0, 0, 180), 0);

                if (all_e.get_hard() == 1f)
                {
                    e_03.set_obj(new Vector3(-25, eyes.get_sand_box(2, 0.8f), -30), 1, new Vector3(0, 0, 180), 0);
                }
            }

            // The right column runs from 1035 to 1245.
            seg_time += gap * 7 + 120;

            //右列
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 7) && (stage_timer - seg_time) % gap == 0)
            {
                e_03.set_obj(new Vector3(15, eyes.get_sand_box(2, 0.9f), -30), -1, new Vector3(0, 0, 180), 0);

                if (all_e.get_hard() == 1f)
                {
                    e_03.set_obj(new Vector3(25, eyes.get_sand_box(2, 0.8f), -30), -1, new Vector3(0, 0, 180), 0);
                }
            }

            // Blade carriers at 1425, 1465 and 1505; camera move at 1365.
            seg_time += gap * 7 + 180;

            if (stage_timer == seg_time - 60)
            {
                set_map_eye(new Vector3(0, -50, 0), 0.98f, new Vector3(70, 0, 0), 0.98f);
            }

            //刀攻撃
            gap = 40;

            // Three pairs of blade carriers. Each turns from straight down toward the middle.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 2) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    // i = -1 gives x -20 with heading 220; i = 1 gives x 20 with heading 140.
                    e_01.set_obj_TP(new Vector3(20 * i, eyes.get_sand_box(2, 1), -20), 1, new Vector3(0, 0, 180 - 40 * i), new Vector3(0, 3, 0), 11);
                }
            }

            // The next segment starts at 1745; hard mode then cuts 120 frames.
            seg_time += gap * 2 + 240;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            //回転攻撃
            gap = 30;

            // Four per side. Mode 2 circles at 2 degrees a frame, the two sides turning opposite
            // ways.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    // Spawns at 1745, 1775, 1805 and 1835.
                    e_01.set_obj_TP(new Vector3(20 * i, eyes.get_sand_box(2, 1), -20), 1, Vector3.Zero, new Vector3(0, 3, 2 * i), 2);
                }
            }

            // The turret segment starts at 2135, with a camera move 60 frames earlier.
            seg_time += gap * 3 + 300;

            if (stage_timer == seg_time - 60)
            {
                set_map_eye(new Vector3(0, -50, -45), 0.975f, new Vector3(120, 0, 0), 0.99f);
            }

            //砲台
            gap = 45;

            // A turret rises in the middle and is pulled toward its target. It withdraws by itself
            // after about 550 frames. Small enemies come from the sides meanwhile.
            if (stage_timer == seg_time)
            {
                e_02.set_obj_TP(new Vector3(0, eyes.get_sand_box(2, 0.6f), -40), new Vector3(0, eyes.get_sand_box(2, 0.3f), 0), 0);
            }

            // The modulo counts from seg_time, not from seg_time+120, so pairs come at offsets
            // 135, 180, up to 405: seven pairs, the left one heading 200 and the right one 160.
            if ((stage_timer >= seg_time + 120) && (stage_timer <= seg_time + 120 + gap * 7) && (stage_timer - seg_time) % gap == 0)
            {
                e_03.set_obj(new Vector3(-25, eyes.get_sand_box(2, 0.9f), -30), 1, new Vector3(0, 0, 200), 1);
                e_03.set_obj(new Vector3(25, eyes.get_sand_box(2, 0.9f), -30), -1, new Vector3(0, 0, 160), -1);
            }

            seg_time += 600;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            // Camera move at 2735 on normal, 240 frames earlier on hard.
            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(-25, -50, -40), 0.98f, new Vector3(120, -30, 0), 0.98f);
            }

            seg_time += 60;

            //追尾攻撃
            gap = 50;

            // Mode 3 homes on the centre for 90 frames from a heading 30 degrees off straight
            // down, firing blades.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * 3) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    // Pairs from x ±25 at offsets 0, 50, 100 and 150.
                    e_01.set_obj_TP(new Vector3(25 * i, eyes.get_sand_box(2, 1), -20), 1, new Vector3(0, 0, 180 - 30 * i), new Vector3(90, 3, 1.5f), 13);
                }
            }

            // Camera move at 3185.
            seg_time += gap * 3 + 240;

            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(0, -60, -40), 0.99f, new Vector3(80, 0, 0), 0.99f);
            }

            // The arena check comes at 3405. It is entered only when no miss has happened and the
            // player's HP is at least 0, and arena_flg is only ever set from 0 to 1 there.
            seg_time += 280;

            //アリーナ
            if ((stage_timer == seg_time - 60) && (all_e.get_no_miss_flg()) && (all_e.get_jiki_HP() >= 0))
            {
                set_map_eye(new Vector3(0, -20, 40), 0.99f, new Vector3(20, 0, 0), 0.99f);

                if (arena_flg == 0)
                {
                    arena_flg = 1;
                }

                all_e.tex.set_text_flg(8);
                all_e.tex_warning.set_text_flg(0);//warining
            }

            // While in the intro, set_repear_HP(0.6) is called every frame.
            if (arena_flg == 1)
            {
                all_e.set_repear_HP(0.6f);

                if (stage_timer == seg_time - 50)
                {
                    all_e.se.play_se_gia(2);//が
                }

                // Voice at 3465 and 3645 (offsets 0 and 180).
                if ((stage_timer >= seg_time) && (stage_timer <= seg_time + 180) && (stage_timer - seg_time) % 180 == 0)
                {
                    all_e.se.play_se_gia(1);//ぎ
                }
            }

            // Hold point: 3675.
            seg_time += 210;

            if ((arena_flg == 1) && (stage_timer == seg_time))
            {
                // Undoing the increment holds stage_timer here while the intro plays; states 2
                // and 3 hold it the same way, and only state 4 lets the clock run on.
                stage_timer--;

                arena_timer++;

                // At arena_timer 2 the voice plays, at 30 the texts show, and past 180 the arena
                // spawns with the limit timer enabled.
                if (arena_timer == 30f)
                {
                    all_e.tex.set_text_flg(2);
                    all_e.tex_bg.set_text_flg(6, 7);//黒
                    all_e.tex_bg.set_text_flg(0, 0);//白
                }

                if (arena_timer == 2f)
                {
                    all_e.se.play_se_voice(2);
                }

                if (arena_timer > 180f)
                {
                    arena_timer = 0;
                    arena_flg = 2;
                    arena.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), debug_x);

                    all_e.set_limit_flg(true);
                    all_e.set_limit_timer(arena.get_limit_timer());
                    all_e.se.play_se_voice(1);
                }
            }
            else if (arena_flg == 2)
            {
                // Holds the clock while the arena has objects, feeding its limit timer and camera
                // offset each frame.
                stage_timer--;

                //終了
                if (arena.get_gameObjectCount() == 0)
                {
                    arena_flg = 3;
                }
                else
                {
                    all_e.set_limit_timer(arena.get_limit_timer());

                    eyes.move_eye_add(arena.get_add_eye_point(), 0.5f);

                    //強制帰還
                    if ((!all_e.get_jiki_flg()) || (arena.get_limit_timer() <= 0))
                    {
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
                    // The *_06 weapons come only from an arena cleared without a return.
                    if ((!arena.get_return_flg()) && (arena_timer == 150f))
                    {
                        all_e.tex_get_w.set_text_flg(0, 3);//武器取得
                        all_e.weapon_relase(3);
                    }
                }
                else
                {
                    // State 4 needs the camera exactly at its default position; until then the
                    // player is warped back with it.
                    if (eyes.get_eye_pos() == eyes.get_def_pos())
                    {
                        all_e.set_limit_flg(false);
                        arena_flg = 4;
                    }
                    Vector3 vec = eyes.get_eye_pos();
                    vec.Z = 0;
                    // Each frame of the return, the player is warped by minus the camera's XY
                    // offset.
                    all_e.set_jiki_arena_warp_vector(-vec);
                    eyes.rapid_def_eye_pos(0.95f);
                }
            }

            // With the arena the next wave comes 180 frames after the hold point; without it the
            // script is pulled 180 frames earlier.
            if (arena_flg > 0)
            {
                // With the arena the next camera move is at 3855; without it, at 3495.
                seg_time += 180;
            }
            else
            {
                seg_time -= 180;
            }

            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(0, -60, -32), 0.97f, new Vector3(120, 0, 0), 0.97f);
            }

            seg_time += 60;

            //砲台x2
            if (stage_timer == seg_time)
            {
                // Two turrets at x ±18, at 3915.
                for (int i = -1; i < 2; i += 2)
                {
                    e_02.set_obj_TP(new Vector3(18 * i, eyes.get_sand_box(2, 0.7f), -40), new Vector3(18 * i, eyes.get_sand_box(2, 0.4f), 0), 0);
                }
            }

            gap = 40;

            // Single blade carriers at offsets 200, 240, 280, 320 and 360.
            if ((stage_timer >= seg_time + 200) && (stage_timer <= seg_time + 200 + gap * 4) && (stage_timer - seg_time) % gap == 0)
            {
                e_01.set_obj_TP(new Vector3(0, eyes.get_sand_box(2, 1), -20), 1, new Vector3(0, 0, 180), new Vector3(0, 3, 0), 1);
            }

            // The random wave starts at 4515 on normal.
            seg_time += 600;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            //ランダム
            gap = 40;

            // Normal mode uses gap 40 over offsets 0 to 480, giving 13 spawns. Hard mode uses gap
            // 30 over a window of 30*16 = 480, giving 17 spawns.
            if (all_e.get_hard() == 1f)
            {
                gap = 30;
            }

            // mov is -25 to 25 in steps of 5, the heading 160 to 200 in steps of 10, and the wobble
            // side -1, 0 or 1.
            if ((stage_timer >= seg_time) && (stage_timer <= seg_time + gap * (12 + kaisuu)) && (stage_timer - seg_time) % gap == 0)
            {
                float mov = rnd.Next(-5, 6) * 5;

                e_03.set_obj(new Vector3(mov, eyes.get_sand_box(2, 0.9f), -30), rnd.Next(-1, 2), new Vector3(0, 0, 180 + rnd.Next(-2, 3) * 10), 0);
            }

            // Both modes add 600 here; the next segment starts at 5115.
            seg_time += gap * (12 + kaisuu) + 120;

            if (stage_timer == seg_time - 60)
            {
                set_map_eye(new Vector3(30, -40, 20), 0.99f, new Vector3(30, 0, 0), 0.99f);
            }

            //大型
            // A large blade carrier circles once in the middle; small enemies flank it.
            if (stage_timer == seg_time)
            {
                // The large carrier spawns at 5115.
                e_01.set_obj_TP(new Vector3(0, eyes.get_sand_box(2, 1), -30), 3, Vector3.Zero, new Vector3(0, 1, 1.5f), 12);
            }

            gap = 60;

            // Five pairs from x ±25, at offsets 120, 180, 240, 300 and 360.
            if ((stage_timer >= seg_time + 120) && (stage_timer <= seg_time + 120 + gap * 4) && (stage_timer - seg_time) % gap == 0)
            {
                for (int i = -1; i < 2; i += 2)
                {
                    e_03.set_obj(new Vector3(25 * i, eyes.get_sand_box(2, 0.9f), -30), -i, new Vector3(0, 0, 180), i);
                }
            }

            // The boss segment starts at 5715 on normal.
            seg_time += 600;

            if (all_e.get_hard() == 1f)
            {
                seg_time -= 120;
            }

            //ボス
            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(0, 0, 30), 0.99f, new Vector3(0, 0, 0), 0.99f);
            }

            gap = 240;

            // Music stops at 5835.
            if (stage_timer == seg_time + gap - 120)
            {
                //ミュージック停止
                music_flg = -1;
            }

            // Warning voice on each multiple of 90 inside this window.
            if ((stage_timer >= seg_time + gap - 210) && (stage_timer <= seg_time + gap + 60) && (stage_timer % 90 == 0))
            {
                // stage_timer % 90 is absolute, so which frames hit depends on where the window
                // lies: 5760, 5850 and 5940 on normal.
                all_e.se.play_se_voice(3);
            }

            // The next seg_time is 5955. Music_flg 2 follows at 6015, texts at 6075, a camera move
            // at 6075, and the boss at 6375.
            seg_time += gap;

            gap = 60;

            if (stage_timer == seg_time + gap)
            {
                music_flg = 2;
            }

            seg_time += gap;

            if (stage_timer == seg_time + gap)
            {
                all_e.tex.set_text_flg(0);
                all_e.tex_bg.set_text_flg(6, 7);//黒
                all_e.tex_bg.set_text_flg(0, 0);//白
            }

            seg_time += gap;

            if (stage_timer == seg_time)
            {
                set_map_eye(new Vector3(0, -50, -45), 0.98f, new Vector3(140, 0, 0), 0.995f);
            }

            seg_time += 60;

            gap = 240;

            //ボス
            if (stage_timer == seg_time + gap)
            {
                boss_flg = 1;
                all_e.set_boss_flg(true);
                boss.set_obj(new Vector3(0, eyes.get_sand_box(2, 1), 0), debug_x);

                all_e.set_limit_flg(true);
                all_e.set_limit_timer(boss.get_limit_timer());
            }

            // Every frame after the spawn, the limit timer follows the boss.
            if (stage_timer > seg_time + gap)
            {
                all_e.set_limit_timer(boss.get_limit_timer());
                //ボス_組
                if (boss_flg == 1)
                {
                    if (boss.get_gameObjectCount() == 0)
                    {
                        // Counts only while the boss has no objects; camera move at 10, texts at
                        // 150.
                        boss_dead_timer++;

                        // Negative for the first 259 frames after the boss has no objects left.
                        all_e.set_boss_dead_timer(boss_dead_timer - 260);

                        if (boss_dead_timer == 10)
                        {
                            set_map_eye(new Vector3(0, 0, 60), 0.995f, new Vector3(0, 0, 0), 0.99f);
                        }

                        if (boss_dead_timer == 150)
                        {
                            all_e.tex.set_text_flg(7);
                            all_e.tex_bg.set_text_flg(6, 7);//黒
                            all_e.tex_bg.set_text_flg(0, 0);//白
                        }

                        // change_flg 10 stops the hit checks and leads to stage 4.
                        if (all_e.get_boss_dead_flg())
                        {
                            music_flg = -1;

                            change_flg = 10;
                            boss_flg = 2;
                        }
                    }
                    else
                    {
                        eyes.move_eye_add(boss.get_add_eye_point(), 0.97f);
                    }
                }
            }

            // The rewind only happens if the stage is never left after the boss. It cycles
            // debug_x through 0, 10, 20 for the next arena and boss spawns.
            seg_time += gap * 2 + 90000;

            return_end();
            // On normal the rewind fires once stage_timer passes 96615, that is 480 + 90000 after
            // 6135.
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

                // stage_timer restarts at 0, so the whole script replays, the arena check
                // included.
                stage_timer = 0;
            }


            // Any change_flg other than 0 (10 after the boss) stops all hit checks and the item
            // and target updates.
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
        /// Adds one row of seven floor tiles, 42 apart, at the top. One row in three is turned 90
        /// or -90 on Z. Subtracting set from MAP_V keeps the overshoot, so rows stay 42 apart.
        /// </summary>
        void set_map_row(float set)
        {
            float x = set, y = set;
            // With set 42: a = (int)(50/4.2) = 11 and q = (int)(30/4.2) = 7. That gives seven
            // tiles at x -126 to 126 (42*(7/2) = 126 with integer division), at y = 210 + (42 -
            // MAP_V), scale 4.2.
            int a = (int)(50 / (set / 10)), q = (int)(30 / (set / 10));
            float ty = 0;
            // One row in three is turned, split evenly between 90 and -90.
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
            // For example, MAP_V 42.3 places the row at y 209.7 and leaves 0.3.
            MAP_V -= set;
        }

        /// <summary>
        /// Wave enemies are checked only while boss_flg is 0. The arena is checked only in state 2.
        /// </summary>
        void ALL_HIT_CHECK()
        {
            // Items are checked on every call, and a hit plays a sound.
            if (all_e.item.hit_check(1) > 0)
            {
                all_e.se.play_se_hit(2);
            }

            // The arena and the boss go through the same BOSS_01_INC checks.
            if (arena_flg == 2)
            {
                HIT_CHECK_BOSS(arena);
            }

            if (boss_flg == 0)
            {
                HIT_CHECK(e_01);
                HIT_CHECK(e_02);
                HIT_CHECK(e_03);
            }

            if (boss_flg > 0)
            {
                HIT_CHECK_BOSS(boss);
            }
        }
        /// <summary>
        /// Order: bombs against e, then player contact and graze, then each part against the
        /// player's weapons, bombs and player, then each of e's shots against the player's weapons.
        /// </summary>
        void HIT_CHECK_BOSS(BOSS_01_INC e)
        {
            e.set_target_pos(jiki.get_pos(0));
            // Each atk_bom slot up to get_max() is passed to e.hit_check.
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
            }

            // Player contact and graze count only while star_timer is 0.
            if (all_e.get_star_timer() == 0)
            {
                float ji_dmg = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);

                jiki.hit_damage(0, ji_dmg);

                if (ji_dmg > 0)
                {
                    all_e.se.play_se_bom(4);
                }

                // Graze: the player hitbox with X widened 6.5 times and W set to 999.
                Vector4 hit_siz = jiki.get_hit_size(0);
                hit_siz.W = 999;

                hit_siz.X *= 6.5f;

                // The graze score is a tenth of what the widened test returns.
                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), hit_siz, 0) * 0.1f);
            }


            for (int i = 0; i < e.get_max(); i++)
            {
                // Each part's resist is set before jiki.hit_check, so player weapons that scale by
                // get_resist() (ARM_05 uses X) deal damage adjusted for that part. It is reset to
                // One after the loop so later checks are unscaled.
                all_e.set_resist(e.get_resist(i));
                e.hit_damage(i, jiki.hit_check(e.get_pos(i), e.get_hit_size(i), e.get_damage()));

                e.hit_bom_damage(i, all_e.atk_bom.hit_check_damage(e.get_pos(i), e.get_hit_size(i)));

                all_e.target.set_ID_pos(e.get_id(i), e.get_pos(i));

                // Contact damage to the player is e.get_atk_damage() while boss.get_dead_timer()
                // is 0, and 0 after that.
                if (boss.get_dead_timer() == 0)
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), e.get_atk_damage());
                }
                else
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), 0);
                }
            }

            all_e.set_resist(Vector4.One);

            // Each of e's shots is tested against the player's weapons and takes the damage they
            // return.
            for (int i = 0; i < e.get_shot_type(); i++)
            {
                for (int j = 0; j < e.get_shot_max(i); j++)
                {
                    e.hit_shot_damage(i, j, jiki.hit_check(e.get_shot_pos(i, j), e.get_shot_hit_size(i, j), e.get_shot_damage(i, j)));
                }
            }
        }
    }

}
