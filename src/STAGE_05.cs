/*
 * Runs the fifth stage as a frame-driven script. Each Update scrolls two layers of map rows, and
 * then, unless all_e reports the stopped state, advances stage_timer and fires spawns, camera
 * targets, text, music changes, an optional arena and a boss at fixed frame offsets. The schedule
 * is recomputed every frame by adding section lengths to a running start value, so every event's
 * frame depends on all the offsets before it. A few branches shift everything after them: the
 * arena being entered or not, get_hard() equal to 1.0f, and an empty e_01. The constructor creates
 * and registers the enemy, boss, arena, map and stage2_konoha components, and Dispose releases
 * them together. ALL_HIT_CHECK chooses between the regular and the boss-style collision paths from
 * the boss and arena state flags.
 */
using System;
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
    /// stage_timer, map_timer, MAP_V, rnd, all_e, eyes, jiki, music_flg, change_flg,
    /// map_initialize_flg and return_end are not declared here, so they are inherited members.
    /// </summary>
    class STAGE_05 : STAGE_BASE
    {
        //Enemy コンポーネント
        Stage05map map;
        st5_enemy_01 e_01;
        st5_enemy_02 e_02;
        st5_enemy_03 e_03;
        /// <summary>
        /// Active only while arena_flg is 2. ALL_HIT_CHECK routes it through HIT_CHECK_BOSS with
        /// hit_t 1.
        /// </summary>
        ARENA_05 arena;
        boss_05 boss;
        /// <summary>
        /// Passed to both arena.set_obj and boss.set_obj. It steps 0, 10, 20, 0 each time the
        /// timeline wraps back to zero.
        /// </summary>
        int debug_x = 0;
        /// <summary>
        /// 0 before the boss appears, 1 from its spawn until get_boss_dead_flg turns true, and 2
        /// afterwards. Any non-zero value switches ALL_HIT_CHECK to the boss path.
        /// </summary>
        int boss_flg = 0;
        /// <summary>
        /// Counts frames after the boss has no game objects left. It is handed on offset by -260,
        /// so all_e sees -259 on the first such frame and 0 after 260 frames.
        /// </summary>
        int boss_dead_timer = 0;
        stage2_konoha konoha;
        /// <summary>
        /// Arena state: 0 not entered, 1 announced, 2 arena running, 3 wrapping up, 4 done. States
        /// 1 (at its hold frame), 2 and 3 freeze stage_timer.
        /// </summary>
        int arena_flg = 0;
        /// <summary>
        /// Frame counter used in states 1 and 3. It is reset to 0 on the switch to state 2, so
        /// state 3 counts from zero.
        /// </summary>
        float arena_timer = 0;
        /// <summary>
        /// Angle in degrees, kept within -90..90. At -90 the sine term makes open_dx 0, which is
        /// why it starts there.
        /// </summary>
        float open_map_timer = -90;

        /// <summary>
        /// Horizontal split applied to newly placed main-layer rows: (sin(open_map_timer) + 1) *
        /// 30, so between 0 and 60.
        /// </summary>
        float open_dx;
        /// <summary>
        /// Distance map_2 has scrolled since its last row was placed. A new row is laid when it
        /// reaches 42.
        /// </summary>
        float MAP_V_2;
        /// <summary>
        /// Per-frame scroll speed of map_2. It starts at 0.15 and is ramped toward 0.9 later in the
        /// timeline.
        /// </summary>
        float mpv_2 = 0.15f;

        //クリエイタ
        public STAGE_05(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, AL, Random_Seed)
        {
            //コンポーネント化
            map = new Stage05map(game, E, AL, Random_Seed);
            // Adding each object to the game's Components collection lets the XNA Game initialize
            // it and, if it is updateable or drawable, update and draw it every frame alongside
            // the stage. Dispose below releases each one explicitly.
            this.this_game.Components.Add(map);

            //コンポーネント化
            e_01 = new st5_enemy_01(100, game, E, AL, Random_Seed);
            this.this_game.Components.Add(e_01);

            e_02 = new st5_enemy_02(200, game, E, AL, Random_Seed);
            this.this_game.Components.Add(e_02);

            e_03 = new st5_enemy_03(300, game, E, AL, Random_Seed);
            this.this_game.Components.Add(e_03);

            boss = new boss_05(400, game, E, AL, Random_Seed);
            this.this_game.Components.Add(boss);

            arena = new ARENA_05(500, game, E, AL, Random_Seed);
            this.this_game.Components.Add(arena);

            konoha = new stage2_konoha(game, E, AL, Random_Seed);
            this.this_game.Components.Add(konoha);

            // Starting at -10 means the first scheduled event, at stage_timer 20, fires after 30
            // unstopped frames.
            stage_timer = -10;
        }


        /// <summary>
        /// Disposes all seven components created in the constructor before letting the base class
        /// dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.e_01.Dispose();
            this.e_02.Dispose();
            this.e_03.Dispose();
            this.boss.Dispose();
            this.map.Dispose();
            this.konoha.Dispose();
            this.arena.Dispose();
            base.Dispose(disposing);
        }

        //アップデート
        public override void Update(GameTime gameTime)
        {

            //マップ移動
            map_timer++;
            // The main layer moves 0.9 units per frame through a negative offset, and MAP_V
            // accumulates the distance since the last row. This runs before the stop check, so
            // scrolling continues while the timeline is frozen.
            float v = 0.9f;
            MAP_V += v;
            map.UpdateGameObjects(-v);

            // Row geometry. The pitch between rows is 42, each cell is scaled by map_size/10 =
            // 4.2, and map_xsize shifts the main layer 25 units sideways.
            float map_size = 42;
            float map_ha_2 = 1;
            float map_xsize = 25;
            MAP_V_2 += mpv_2;
            map.map_2.UpdateGameObjects(-mpv_2);
            // Once map_2 has travelled a full pitch, one row is added and the overshoot is kept.
            // At the initial mpv_2 of 0.15 this happens every 280 frames (42/0.15).
            if (MAP_V_2 >= map_size)
            {

                float mm = map_size * map_ha_2;
                float m = map_size;

                // 30 / 4.2 ≈ 7.14, truncated to 7 cells per row. Both xx and yy are 7, so swapping
                // them in the position formulas gives the same result.
                int xx = (int)(30 / (map_size / 10));
                int yy = (int)(30 / (map_size / 10));

                float o = 0;
                // Half the time the row keeps rotation 0. Otherwise rnd.Next(1, 4) gives 1 to 3,
                // so the row is turned 90, 180 or 270 degrees.
                if (rnd.Next(0, 2) == 0)
                {
                    o = rnd.Next(1, 4) * 90;
                }

                for (int y = 0; y < yy; y++)
                {
                    // Cell x runs from -42*3 + 25 = -101 to 151 in steps of 42. Cell y is 126 +
                    // (42 - MAP_V_2), which pulls the row back by the overshoot so consecutive
                    // rows stay exactly 42 apart. All seven cells share the same rotation o.
                    map.map_2.set_obj(0, new Vector3(-mm * (yy / 2) + mm * y + map_xsize, m * (xx / 2) + (map_size - MAP_V_2), 0), map_size / 10,
                        new Vector4(0, 0, o, 0), new Vector3(0, 0, 0));
                }
                // Subtracting rather than zeroing keeps the fractional remainder, so rounding does
                // not drift the spacing.
                MAP_V_2 -= map_size;


            }

            //ループ無し
            if (map_initialize_flg == false)
            {
                // Runs once per stage instance. It simulates 600 frames (10*60) of scrolling at
                // 0.9 in one call, so the screen starts filled. The 540 units of travel produce 12
                // rows. In this pass map_2 is moved by v, not mpv_2.
                map_initialize_flg = true;
                for (int area = 0; area < 10 * 60; area++)
                {

                    MAP_V += v;
                    map.UpdateGameObjects(-v);
                    map.map_2.UpdateGameObjects(-v);

                    if (MAP_V >= map_size)
                    {
                        float mm = map_size * map_ha_2;
                        float m = map_size;

                        int xx = (int)(30 / (map_size / 10));
                        int yy = (int)(30 / (map_size / 10));

                        float rot = 0;
                        float donk = 0;
                        float da = 0;
                        for (int y = 0; y < yy; y++)
                        {
                            // Even cells are turned 180 degrees and raised by 0.4*42 = 16.8. Odd
                            // cells stay at rotation 0 and height 0, giving a staggered
                            // alternating pattern.
                            if (y % 2 == 0)
                            {
                                rot = 180;
                                da = m * 0.4f;
                            }
                            else
                            {
                                rot = 0;
                                da = 0;
                            }

                            // rnd.Next(-1, 2) yields -1, 0 or 1. Only 1, one case in three, is
                            // replaced by a multiple of 20 between 0 and 360. The result is
                            // set_obj's first argument.
                            float tr = rnd.Next(-1, 2);
                            if (tr > 0)
                            {
                                tr = rnd.Next(0, 19);
                                tr *= 20;
                            }
                            map.set_obj(tr, new Vector3(-mm * (xx / 2) + mm * y + donk + map_xsize, m * (yy / 2) + (map_size - MAP_V) + da, 0), map_size / 10,
                                new Vector4(0, 0, rot, 0), new Vector3(0, 0, 0));
                            // map_2 gets seven cells here too, spaced 42 apart starting at -126.
                            // They have no sideways shift, no stagger rotation and no random first
                            // argument.
                            map.map_2.set_obj(0, new Vector3(-m * (yy / 2) + m * y, m * (yy / 2) + (map_size - MAP_V) + da, 0), map_size / 10,
                                new Vector4(0, 0, 0, 0), new Vector3(0, 0, 0));
                        }
                        MAP_V -= map_size;
                    }
                }
            }

            // Normal main-layer row spawn. It uses the same layout as the pre-fill, but each cell
            // is also pushed sideways by open_dx.
            if (MAP_V >= map_size)
            {

                float mm = map_size * map_ha_2;
                float m = map_size;

                int xx = (int)(30 / (map_size / 10));
                int yy = (int)(30 / (map_size / 10));

                float rot = 0;
                float donk = 0;
                float da = 0;
                float dox = open_dx;
                for (int y = 0; y < yy; y++)
                {
                    dox = open_dx;
                    // Cells 0 to 2 move left by open_dx and cells 3 to 6 move right. This opens a
                    // gap of 2*open_dx between the third and fourth cells. For example, open_dx 30
                    // moves the left cells by -30 and the right cells by +30, widening the gap by
                    // 60. Rows already placed keep their positions.
                    if (y < yy / 2)
                    {
                        dox *= -1f;
                    }
                    if (y % 2 == 0)
                    {
                        rot = 180;
                        da = m * 0.4f;
                    }
                    else
                    {
                        rot = 0;
                        da = 0;
                    }

                    // rnd.Next(-1, 5) yields -1 to 4. Four of the six outcomes pick a random
                    // multiple of 20, compared with one of three in the pre-fill.
                    float tr = rnd.Next(-1, 5);//2月20日　壁オブジェクト登場率の上昇（特に、道が開かれたとき）
                    if (tr > 0)
                    {
                        tr = rnd.Next(0, 19);
                        tr *= 20;
                    }

                    map.set_obj(tr, new Vector3(-mm * (xx / 2) + mm * y + donk + map_xsize + dox, m * (yy / 2) + (map_size - MAP_V) + da, 0), map_size / 10,
                        new Vector4(0, 0, rot, 0), new Vector3(0, 0, 0));


                }
                MAP_V -= map_size;
            }
            //完全に停止
            if (all_e.get_slow(0))
            {
                // In the stopped state stage_timer is not advanced, so every scheduled event
                // waits. Stage-end checks, hit stop, item targeting, collisions and sound timers
                // still run, the latter four only while change_flg is 0.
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

            // stage_timer counts unstopped frames. Each block below compares it against start,
            // which grows by section lengths. Inserting or lengthening a section moves every later
            // event. For example, the first enemy_03 volley is at 780: start goes 360 → 420 → 570
            // → 630, and the first matching tick is 630 + 150.
            stage_timer++;

            int start = 0;
            int ct = 0;//一時変数

            start = 360;
            // start - 340 is frame 20.
            if (stage_timer == start - 340)
            {
                map.set_target_eye_pos(new Vector3(0, -40, 50), 0.98f);
                map.set_target_eye_point(new Vector3(40, 0, 0), 0.98f);
            }
            if (stage_timer == 30)
            {
                music_flg = 1;
            }
            if (stage_timer == start - 30)
            {
                // Shown at 330, 30 frames before the second text at 360. A voice line and a third
                // text follow at 495.
                all_e.st_tex.set_text_flg(5, 170, new Vector3(180, 140, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 0, 400, 100));
            }
            if (stage_timer == start)// 300から360に変更
            {
                all_e.st_tex.set_text_flg(5, 140, new Vector3(350, 380, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 200, 600, 200));
            }
            if (stage_timer == start + 135)
            {
                all_e.se.play_se_voice(1);
                all_e.st_tex.set_text_flg(2, 120, new Vector3(320, 240, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 100, 400, 100));
            }
            start += 60;

            ct = 30;
            // An inclusive window from 450 to 480. The eased target calls repeat on each of these
            // 31 frames.
            if (stage_timer >= start + ct && stage_timer <= start + ct * 2)//60
            {
                map.set_target_eye_pos(new Vector3(0, -40, 30), 0.99f);
                map.set_target_eye_point(new Vector3(30, 0, 0), 0.99f);

                eyes.move_eye(new Vector3(0, 0, 80), 0.98f);
            }
            start += ct + 120;//ペースUP＋２秒
            if (stage_timer == start)//180
            {
                map.set_target_eye_pos(new Vector3(0, 0, 20), 0.96f);
                map.set_target_eye_point(new Vector3(10, 0, 0), 0.96f);

                eyes.move_eye(new Vector3(0, 0, 70), 0.98f);
            }
            //弾幕 enemy03
            start += 60;
            ct = 150;
            // Windowed-wave pattern: frames start through start + 3*ct are examined, a spawn
            // happens only when (stage_timer - start) is a multiple of ct, and the quotient picks
            // the volley. Quotient 0 has no case here, so volleys fire at 780, 930 and 1080, not
            // at 630.
            if (stage_timer >= start && stage_timer <= (start + ct * 3))
            {
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            // Six spawns that differ only in the first component of the third
                            // argument, 0 to 300 in steps of 60.
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 180, new Vector3(60 * i, 15, 4), new Vector3(0, 0, 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 2)
                    {

                        for (int i = 0; i < 6; i++)
                        {
                            e_03.set_obj(new Vector3(-15, eyes.get_sand_box(2), 15), 210, new Vector3(-60 * i, 20, -2.5f), new Vector3(20, 15, 1));
                        }

                    }
                    if ((stage_timer - start) / ct == 3)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            e_03.set_obj(new Vector3(15, eyes.get_sand_box(2), 15), 240, new Vector3(60 * i, 20, 2.5f), new Vector3(-20, 15, 1));
                        }
                    }
                }
            }
            // start becomes 630 + 450 + 240 = 1320.
            start += (ct * 3) + 240;

            //弾幕 enemy03
            ct = 150;
            // Only quotients 1 and 2 have cases, so spawns fire at 1470 and 1620. The tick at 1770
            // matches nothing.
            if (stage_timer >= start && stage_timer <= (start + ct * 3))
            {
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 300, new Vector3(120 * i, 15, 2), new Vector3(0, 0, 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 2)
                    {
                        // Two mirrored groups of three: x position ±15 and the first component of
                        // the last argument ±15, with opposite signs on the third argument's z.
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(15, eyes.get_sand_box(2), 15), 300, new Vector3(120 * i, 15, -2), new Vector3(15, 15, 1));
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(-15, eyes.get_sand_box(2), 15), 300, new Vector3(120 * i, 15, 2), new Vector3(-15, 15, 1));
                        }
                    }
                }
            }
            start += (ct * 3);

            ct = 30;
            if (stage_timer >= start + ct && stage_timer <= (start + ct * 2))
            {
                map.set_target_eye_pos(new Vector3(0, -40, 30), 0.99f);
                map.set_target_eye_point(new Vector3(30, 0, 0), 0.99f);

                eyes.move_eye(new Vector3(0, 0, 90), 0.98f);
            }
            start += ct + 60;
            ct = 120;
            // The window starts at 1860, with volleys at 1980, 2100 and 2220. Each i spawns a pair
            // whose z positions are ±15 and whose third and fourth arguments flip sign, mirroring
            // one another.
            if (stage_timer >= start && stage_timer <= (start + ct * 3))
            {
                float rot = 30;
                float rot2 = 25;
                float mx = 4;
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 120, new Vector3(120 * i, 10, mx), new Vector3(rot, rot2, 1));
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), -15), 120, new Vector3(120 * i, 10, -mx), new Vector3(-rot, rot2, 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 2)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(-15, eyes.get_sand_box(2), 15), 120, new Vector3(120 * i, 10, mx), new Vector3(rot, -rot2, 1));
                            e_03.set_obj(new Vector3(-15, eyes.get_sand_box(2), -15), 120, new Vector3(120 * i, 10, -mx), new Vector3(-rot, -rot2, 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 3)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(15, eyes.get_sand_box(2), 15), 120, new Vector3(120 * i, 10, -mx), new Vector3(rot, 0, 1));
                            e_03.set_obj(new Vector3(15, eyes.get_sand_box(2), -15), 120, new Vector3(120 * i, 10, mx), new Vector3(-rot, 0, 1));
                        }
                    }
                }
            }
            start += (ct * 3) + 240;
            ct = 120;
            // A half-open window exactly ct wide matches only its first frame, so this is a single
            // nine-shot spawn at 2460. The next block fires once at 2580.
            if (stage_timer >= start && stage_timer < (start + ct))
            {
                if ((stage_timer - start) % ct == 0)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        e_03.set_obj(new Vector3(-20, eyes.get_sand_box(2), 15), 90, new Vector3(25 * i, 35, 1.3f), new Vector3(0, eyes.get_sand_box(2), 1));
                    }
                }
            }
            start += ct;
            ct = 120;
            if (stage_timer >= start && stage_timer < (start + ct))
            {
                if ((stage_timer - start) % ct == 0 && (stage_timer - start) / ct == 0)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        e_03.set_obj(new Vector3(20, -eyes.get_sand_box(2), 15), 90, new Vector3(25 * i, 35, -1.3f), new Vector3(0, -eyes.get_sand_box(2), 1));
                    }
                }
            }
            start += ct;
            ct = 120;
            // A closed window of ct+1 frames gives two volleys, at 2700 (quotient 0) and 2820
            // (quotient 1). The first steps the third argument's x up from 65 and the second steps
            // it down from 115.
            if (stage_timer >= start && stage_timer <= (start + ct))
            {
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 0)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            e_03.set_obj(new Vector3(-35, eyes.get_sand_box(2, -1), 15), 100, new Vector3(65 + 25 * i, 35, 1.4f), new Vector3(-25, eyes.get_sand_box(2, 0.5f), 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            e_03.set_obj(new Vector3(-35, eyes.get_sand_box(2), 15), 100, new Vector3(115 - 25 * i, 35, -1.4f), new Vector3(-25, eyes.get_sand_box(2, 0.5f), 1));
                        }
                    }
                }
            }
            start += ct + 120;

            ct = 120;
            // Mirror of the previous block: x position 35 instead of -35 and negated x steps,
            // firing at 2940 and 3060.
            if (stage_timer >= start && stage_timer <= (start + ct))
            {
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 0)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            e_03.set_obj(new Vector3(35, eyes.get_sand_box(2, -1), 15), 100, new Vector3(-65 - 25 * i, 35, -1.4f), new Vector3(25, eyes.get_sand_box(2, 0.5f), 1));
                        }
                    }
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            e_03.set_obj(new Vector3(35, eyes.get_sand_box(2), 15), 100, new Vector3(-115 + 25 * i, 35, 1.4f), new Vector3(25, eyes.get_sand_box(2, 0.5f), 1));
                        }
                    }
                }
            }
            start += ct + 120;


            // Opening the path: for stage_timer in (2940, 3480), open_map_timer rises 0.25 per
            // frame. Going from -90 to 90 would take 720 frames, but the window has 539, so it
            // ends near 44.75 and open_dx near (sin 44.75° + 1) * 30 ≈ 51. The value then persists
            // until the closing window.
            if (stage_timer > start - 240 && stage_timer < start + 300)
            {
                if (open_map_timer < 90)
                {
                    open_map_timer += 0.25f;
                }
                else
                {
                    open_map_timer = 90;
                }
                //図のずらす位置調整用のサイン
                open_dx = (float)Math.Sin(MathHelper.ToRadians(open_map_timer));
                // Maps the sine range -1..1 onto 0..60.
                open_dx++;
                open_dx *= 30;
            }
            start += 300;

            ct = 30;
            if (stage_timer >= start + ct && stage_timer <= (start + ct * 2))
            {
                map.set_target_eye_pos(new Vector3(0, -40, 35), 0.99f);
                map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
            }
            start += ct + 180;//ペースUP＋２秒

            ct = 30;
            if (stage_timer >= start + ct && stage_timer <= (start + ct * 2))
            {
                map.set_target_eye_pos(new Vector3(0, -60, -60), 0.99f);
                map.set_target_eye_point(new Vector3(45, 0, 0), 0.99f);
                eyes.move_eye_def(0.98f);
            }
            start += ct + 120;
            if (stage_timer == start)
            {
                eyes.move_eye(new Vector3(0, 0, 70), 0.98f);
            }
            start += 120;
            // Speeds map_2 up by 0.01 per frame for stage_timer in (3900, 4140), stopping once it
            // reaches 0.9. From 0.15 that takes about 75 frames, and its rows then arrive roughly
            // every 47 frames instead of 280.
            if (stage_timer > start - 60 && stage_timer < start + 180)
            {
                if (mpv_2 < 0.9f)
                {
                    mpv_2 += 0.01f;
                }

            }
            ct = 120;
            //ザコ敵01
            if (stage_timer == start)
            {
                // A single spawn at 3960.
                e_01.set_obj_TP(new Vector3(0, eyes.get_sand_box(2, 1.1f), 0), new Vector3(0, 5, 0), 1, 180);
            }
            start += ct;
            ct = 120;
            // The window runs 4080 to 4320. Only quotient 1 has a case, so the pair spawns at
            // 4200.
            if (stage_timer >= start && stage_timer <= (start + ct * 2))//ペースUP＋２秒
            {

                float rr = 120;
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 1)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            Vector3 sabun = new Vector3(0, 10 * (eyes.get_eye_space()), 0);
                            // The rotation angles are -60 and +60 degrees. With get_eye_space()
                            // equal to 1, (0, 10, 0) becomes (±8.66, 5, 0), and the X scaling that
                            // follows gives (±12.99, 5, 0), one to each side.
                            sabun = Vector3.Transform(sabun, Matrix.CreateRotationZ(MathHelper.ToRadians(-60 + rr * i)));
                            //横幅を狭く
                            sabun.X *= 1.5f;

                            e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2), 0), sabun, 1, 180);
                        }
                    }
                }
            }
            start += ct * 2;
            ct = 150;

            // Spawns at 4470 (one unit), 4620 (a pair rotated -135 and +135 with last arguments 45
            // and -45) and 4770 (a pair rotated -60 and +60 with last arguments 135 and 225).
            if (stage_timer >= start && stage_timer <= (start + ct * 3))
            {
                float rr = 0;
                if ((stage_timer - start) % ct == 0)
                {
                    if ((stage_timer - start) / ct == 1)
                    {
                        Vector3 sabun = new Vector3(0, 15 * (eyes.get_eye_space()), 0);
                        e_01.set_obj_TP(new Vector3(0, eyes.get_sand_box(2), 0), sabun, 1, 180);
                    }
                    if ((stage_timer - start) / ct == 2)
                    {
                        rr = 270;
                        for (int i = 0; i < 2; i++)
                        {
                            Vector3 sabun = new Vector3(0, 18 * (eyes.get_eye_space()), 0);
                            sabun = Vector3.Transform(sabun, Matrix.CreateRotationZ(MathHelper.ToRadians(-135 + rr * i)));
                            //横幅を狭く
                            sabun.X *= 1.5f;

                            e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2), 0), sabun, 1, 45 - 90 * i);
                        }
                    }
                    if ((stage_timer - start) / ct == 3)
                    {
                        rr = 120;
                        for (int i = 0; i < 2; i++)
                        {
                            Vector3 sabun = new Vector3(0, 18 * (eyes.get_eye_space()), 0);
                            sabun = Vector3.Transform(sabun, Matrix.CreateRotationZ(MathHelper.ToRadians(-60 + rr * i)));
                            //横幅を狭く
                            sabun.X *= 1.5f;

                            e_01.set_obj_TP(new Vector3(0, -eyes.get_sand_box(2), 0), sabun, 1, 135 + 90 * i);
                        }
                    }

                }
            }
            // start becomes 4320 + 450 + 180 = 4950.
            start += ct * 3 + 180;

            //カメラ移動
            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, -60, -40), 0.99f);
                map.set_target_eye_point(new Vector3(30, 0, 0), 0.99f);
                eyes.move_eye(new Vector3(0, 0, 85), 0.98f);
            }

            //中型が出る
            start += 180;

            // set_obj_TP_big spawns at 5130, 5630 and 6030 with final argument 7, and at 6430 with
            // 12. The eye is pulled back at 6370, one second before the last spawn.
            ct = 500;
            if (stage_timer == start)
            {
                Vector3 sabun = new Vector3(0, 0, 180);
                e_01.set_obj_TP_big(new Vector3(0, eyes.get_sand_box(2, 1.2f), 0), sabun, 1, 180, 7);
            }
            start += ct;
            ct = 400;
            if (stage_timer == start)
            {
                Vector3 sabun = new Vector3(0, 0, 180);
                e_01.set_obj_TP_big(new Vector3(25, eyes.get_sand_box(2, 1.2f), 0), sabun, 1, 180, 7);
            }
            start += ct;
            ct = 400;
            if (stage_timer == start)
            {
                Vector3 sabun = new Vector3(0, 0, 180);
                e_01.set_obj_TP_big(new Vector3(-25, eyes.get_sand_box(2, 1.2f), 0), sabun, 1, 180, 7);
            }
            start += ct;
            if (stage_timer == start - 60)
            {
                eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
            }
            ct = 180;
            if (stage_timer == start)
            {
                Vector3 sabun = new Vector3(0, 0, 180);
                e_01.set_obj_TP_big(new Vector3(0, eyes.get_sand_box(2, 1.2f), 0), sabun, 1, 180, 12);
            }

            //スピードを短く
            if (stage_timer > start && stage_timer < (start + ct + 500) && e_01.get_max() == 0)
            {
                start -= ct;
            }
            start += ct + 680;//もし、大型機を量産するなら調整すべし

            start += ct;
            //アリーナ
            if (stage_timer == start - 60
                && all_e.get_no_miss_flg() == true
                && all_e.get_jiki_HP() >= 0)//JIKI_HP
            {
                map.set_target_eye_pos(new Vector3(0, -20, 40), 0.99f);
                map.set_target_eye_point(new Vector3(20, 0, 0), 0.99f);

                if (arena_flg == 0)
                {
                    arena_flg = 1;
                }

                all_e.tex.set_text_flg(8);
                all_e.tex_warning.set_text_flg(0);
            }
            if (arena_flg == 1)
            {
                // Called every frame while in state 1. The sound plays at start - 50, and the
                // 181-frame inclusive window with % 180 plays gia(1) at start and again at start +
                // 180.
                all_e.set_repear_HP(0.6f);
                if (stage_timer == start - 50)
                {
                    all_e.se.play_se_gia(2);
                }
                if (stage_timer >= start && stage_timer <= (start + 180))
                {
                    if ((stage_timer - start) % 180 == 0)
                    {
                        all_e.se.play_se_gia(1);
                    }
                }
            }
            start += 210;
            if (arena_flg == 1)
            {
                // The hold frame is start + 210. Decrementing cancels the next frame's increment,
                // so stage_timer stays put while arena_timer counts: a voice line at 2, text at
                // 30, and after 181 frames the switch to state 2. That switch places the arena
                // with debug_x and starts the limit timer from the arena's value.
                if (stage_timer == start)
                {
                    stage_timer--;
                    arena_timer++;
                    //１８０フレーム停止
                    if (arena_timer == 30)
                    {
                        all_e.tex.set_text_flg(2);
                        //アリーナ突入説明
                        all_e.tex_bg.set_text_flg(6, 7);
                        all_e.tex_bg.set_text_flg(0, 0);
                    }
                    if (arena_timer == 2)
                    {
                        all_e.se.play_se_voice(2);
                    }
                    if (arena_timer > 180)//カウント解除
                    {
                        arena_timer = 0;
                        arena_flg = 2;
                        arena.set_obj(new Vector3(0, eyes.get_sand_box(2), 0), debug_x);
                        all_e.set_limit_flg(true);
                        all_e.set_limit_timer(arena.get_limit_timer());

                        all_e.se.play_se_voice(1);
                    }

                }
            }
            else if (arena_flg == 2)
            {
                // State 2 freezes stage_timer every frame. It ends when the arena reports no game
                // objects. Until then the limit timer and eye offset follow the arena, and
                // set_return_flg is called when the player flag is false or the arena's limit runs
                // out.
                stage_timer--;//カウント解除しない

                if (arena.get_gameObjectCount() == 0)
                {
                    arena_flg = 3;
                }
                else
                {
                    all_e.set_limit_timer(arena.get_limit_timer());
                    eyes.move_eye_add(arena.get_add_eye_point(), 0.5f);

                    if (all_e.get_jiki_flg() == false || arena.get_limit_timer() <= 0)
                    {
                        arena.set_return_flg();
                    }
                }


            }
            else if (arena_flg == 3)
            {
                // State 3 is also frozen. arena_timer restarts from 0, and at 150 weapon 5 is
                // released, but only if the arena's return flag is false. After 180 frames the
                // player is warped by the negative of the eye's XY while the eye returns to
                // default. Only when the eye position compares equal to the default does the limit
                // turn off and state 4 release the timeline.
                stage_timer--;
                arena_timer++;
                if (arena_timer < 180)
                {
                    if (arena.get_return_flg() == false)
                    {
                        if (arena_timer == 150)
                        {
                            all_e.tex_get_w.set_text_flg(0, 5);
                            all_e.weapon_relase(5);
                        }
                    }

                }
                else
                {
                    if (eyes.get_eye_pos() == eyes.get_def_pos())
                    {
                        all_e.set_limit_flg(false);
                        arena_flg = 4;
                    }
                    Vector3 warp = eyes.get_eye_pos();
                    warp.Z = 0;
                    all_e.set_jiki_arena_warp_vector(-warp);
                    eyes.rapid_def_eye_pos(0.95f);
                }

            }
            // The path with the arena runs 300 frames later and the path without it 480 earlier, a
            // 780-frame difference for every event that follows.
            if (arena_flg > 0)
            {
                start += 300;
            }
            else
            {
                start -= 480;
            }

            // Closing the path: open_map_timer falls 0.2 per frame toward -90, shrinking open_dx
            // for new rows. Going from 90 to -90 would take 900 frames, more than this 599-frame
            // window, so the gap may stay partly open depending on the value left by the opening.
            if (stage_timer > start && stage_timer < start + 600)
            {
                if (open_map_timer > -90)
                {
                    open_map_timer -= 0.2f;
                }
                else
                {
                    open_map_timer = -90;
                }
                //図のずらす位置調整用のサイン
                open_dx = (float)Math.Sin(MathHelper.ToRadians(open_map_timer));
                open_dx++;
                open_dx *= 30;
            }


            if (stage_timer == start - 60)
            {
                map.set_target_eye_pos(new Vector3(0, -40, 30), 0.99f);
                map.set_target_eye_point(new Vector3(10, 0, 0), 0.99f);
            }
            start += 120;

            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, -50, 30), 0.98f);
                map.set_target_eye_point(new Vector3(20, 0, 0), 0.98f);
            }
            start += 120;

            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, 80, 45), 0.99f);
                map.set_target_eye_point(new Vector3(25, 0, -180), 0.99f);
            }
            start += 240;

            if (stage_timer == start)
            {
                eyes.move_eye(new Vector3(0, 0, 65), 0.98f);
            }
            // From here the schedule differs between difficulty settings, so the boss time depends
            // on get_hard().
            start += 120;//ex時と考慮して、空目生成周りの弾幕の時間を伸ばす

            //ここからExにプラス
            if (all_e.get_hard() == 1.0f)//実はExModeっていうかExtra
            {
                ct = 120;
                if (stage_timer >= start && stage_timer < (start + ct))
                {
                    if ((stage_timer - start) % ct == 0)
                    {

                        for (int i = 0; i < 4; i++)
                        {
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 240, new Vector3(-0 + 30 * i, 35, 1), new Vector3(0, 0, 0));
                        }
                    }
                }
                start += ct;

                ct = 120;
                if (stage_timer >= start && stage_timer < (start + ct))
                {
                    if ((stage_timer - start) % ct == 0)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 240, new Vector3(90 + 30 * i, 35, 2), new Vector3(0, 0, 0));
                        }
                    }
                }

                start += ct + 60;

                ct = 120;
                // Volleys fire at start, +120 and +240 (quotients 0, 1 and 2). The quotient-3 tick
                // at +360 has no case, and start advances only 480.
                if (stage_timer >= start && stage_timer <= (start + ct * 3))
                {
                    if ((stage_timer - start) % ct == 0)
                    {
                        if ((stage_timer - start) / ct == 0)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 180, new Vector3(-0 + 120 * i, 35, 1.5f), new Vector3(0, 0, 0));
                            }
                        }
                        if ((stage_timer - start) / ct == 1)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 180, new Vector3(-120 * i, 25, -1.5f), new Vector3(0, 0, 0));
                            }
                        }
                        if ((stage_timer - start) / ct == 2)
                        {
                            for (int i = 0; i < 6; i++)
                            {
                                e_03.set_obj(new Vector3(0, eyes.get_sand_box(2), 15), 180, new Vector3(0 + 60 * i, 35, 2), new Vector3(0, 0, 0));
                            }
                        }
                    }
                }
                start += ct * 2 + 240;
            }

            //Extraの棒弾 line enemy03
            if (all_e.get_hard() == 1.0f)
            {
                // In the inclusive window 0..285, multiples of 15 give 20 spawns. x is 25 plus
                // rnd.Next(-15, 16), so 10 to 40. The third argument's y is 0.5 plus 0 to 10 steps
                // of 0.03, so 0.5 to 0.8.
                ct = 15;
                if (stage_timer >= start && stage_timer <= (start + ct * 19))
                {
                    if ((stage_timer - start) % ct == 0)
                    {

                        e_03.set_obj_2(new Vector3(25 + rnd.Next(-15, 16), eyes.get_sand_box(2), 0), 9999, new Vector3(0, 0.5f + rnd.Next(0, 11) * 0.03f, 0),
                            new Vector3(0, 0, 160), Vector3.Zero, new Vector3(0, 0, 2));

                    }
                }

                start += 180;
            }
            ct = 90;
            // This fires regardless of difficulty, at start + 90. On hard the 180 added above puts
            // it 270 frames after the line volley begins.
            if (stage_timer == start + ct)
            {
                e_02.set_obj(new Vector3(15, eyes.get_sand_box(2), 15), 1200, new Vector3(-170, 1, 0), new Vector3(10, 0, 1));
            }
            start += 300;

            //Extraの棒弾 line enemy03
            if (all_e.get_hard() == 1.0f)
            {
                ct = 15;
                if (stage_timer >= start && stage_timer <= (start + ct * 19))
                {
                    if ((stage_timer - start) % ct == 0)
                    {

                        // Mirror of the earlier line volley: x from -40 to -10 and 200 instead of
                        // 160 in the fourth argument.
                        e_03.set_obj_2(new Vector3(-(25 + rnd.Next(-15, 16)), eyes.get_sand_box(2), 0), 9999, new Vector3(0, 0.5f + rnd.Next(0, 11) * 0.03f, 0),
                            new Vector3(0, 0, 200), Vector3.Zero, new Vector3(0, 0, 2));

                    }
                }

                start += 180;
            }
            ct = 90;
            if (stage_timer == start + ct)
            {
                e_02.set_obj(new Vector3(-15, eyes.get_sand_box(2), 15), 1200, new Vector3(-190, 1, 0), new Vector3(-10, 0, 1));
            }
            start += 300;



            //Extraの棒弾 line enemy03
            if (all_e.get_hard() == 1.0f)
            {
                // ct 20 gives 20 spawns over 380 frames with x from -25 to 25. start is not
                // advanced here, so the eye move and the next e_02 are timed from this volley's
                // first frame.
                ct = 20;
                if (stage_timer >= start && stage_timer <= (start + ct * 19))
                {
                    if ((stage_timer - start) % ct == 0)
                    {

                        e_03.set_obj_2(new Vector3(0 + rnd.Next(-25, 26), eyes.get_sand_box(2), 0), 9999, new Vector3(0, 0.5f + rnd.Next(0, 11) * 0.03f, 0),
                            new Vector3(0, 0, 180), Vector3.Zero, new Vector3(0, 0, 2));

                    }
                }

            }
            if (stage_timer == start)
            {
                eyes.move_eye(new Vector3(0, 0, 100), 0.98f);
            }
            start += 120;
            ct = 90;
            if (stage_timer == start + ct)
            {
                e_02.set_obj(new Vector3(35, eyes.get_sand_box(2), 15), 1200, new Vector3(-160, 1, 0), new Vector3(10, 0, 1));
            }
            start += 180;

            //Extraの棒弾 line enemy03
            if (all_e.get_hard() == 1.0f)
            {
                // Repeats the previous volley and then advances start by 180, only on hard.
                ct = 20;
                if (stage_timer >= start && stage_timer <= (start + ct * 19))
                {
                    if ((stage_timer - start) % ct == 0)
                    {

                        e_03.set_obj_2(new Vector3(0 + rnd.Next(-25, 26), eyes.get_sand_box(2), 0), 9999, new Vector3(0, 0.5f + rnd.Next(0, 11) * 0.03f, 0),
                            new Vector3(0, 0, 180), Vector3.Zero, new Vector3(0, 0, 2));

                    }
                }

                start += 180;
            }
            ct = 60;
            if (stage_timer == start + ct)
            {
                e_02.set_obj(new Vector3(-35, eyes.get_sand_box(2), 15), 1200, new Vector3(-200, 1, 0), new Vector3(-10, 0, 1));
            }

            start += 420;
            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -45), 0.99f);
                map.set_target_eye_point(new Vector3(100, 0, 0), 0.99f);
            }
            start += 60;
            if (stage_timer == start)
            {
                eyes.move_eye_def(0.98f);
            }
            start += 240;
            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -45), 0.98f);//結構速い
                map.set_target_eye_point(new Vector3(100, 0, 0), 0.98f);
            }
            ct = 240;
            // Music fades at start + 120. After start += 240 the track changes at +90, the boss
            // intro text shows at +150, the camera is retargeted at +150, and the boss appears 240
            // frames after that.
            if (stage_timer == start + ct - 120)//BGM置き場
            {
                music_flg = -1;//BGMをフェードアウト
            }

            start += ct;
            ct = 90;
            if (stage_timer == start + ct)
            {
                music_flg = 2;//BGM変更
            }
            start += 60;
            if (stage_timer == start + ct)
            {
                all_e.tex.set_text_flg(0);
                //ステージ５ボスのテキストBG
                all_e.tex_bg.set_text_flg(6, 7);
                all_e.tex_bg.set_text_flg(0, 0);
            }
            start += ct;


            if (stage_timer == start)
            {
                map.set_target_eye_pos(new Vector3(0, -50, -45), 0.98f);
                map.set_target_eye_point(new Vector3(100, 0, 0), 0.98f);
            }
            start += 60;
            ct = 240;
            //ボス登場
            if (stage_timer == start + ct)
            {
                // Spawning the boss switches collisions to the boss path and starts the limit
                // timer. From the next frame onward the timer is refreshed from the boss every
                // frame.
                boss_flg = 1;
                all_e.set_boss_flg(true);
                boss.set_obj(new Vector3(0, eyes.get_sand_box(2), 0), debug_x);
                all_e.set_limit_flg(true);
                all_e.set_limit_timer(boss.get_limit_timer());
            }
            if (stage_timer > start + ct)
            {
                all_e.set_limit_timer(boss.get_limit_timer());

                if (boss_flg == 1)
                {

                    // Zero game objects means the boss is gone. The dead timer drives the camera
                    // at 10 and the final text at 150. Once get_boss_dead_flg is true, change_flg
                    // 10 stops the per-frame hit checks, and boss_flg 2 stops this branch from
                    // repeating.
                    if (boss.get_gameObjectCount() == 0)
                    {
                        boss_dead_timer++;
                        all_e.set_boss_dead_timer(boss_dead_timer - 260);
                        if (boss_dead_timer == 10)
                        {
                            map.set_target_eye_pos(new Vector3(0, 0, 60), 0.995f);
                            map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
                        }
                        if (boss_dead_timer == 150)//最後の話
                        {
                            all_e.tex.set_text_flg(7);
                            //ステージ５ボスのテキストBG
                            all_e.tex_bg.set_text_flg(6, 7);
                            all_e.tex_bg.set_text_flg(0, 0);
                        }
                        if (all_e.get_boss_dead_flg() == true)
                        {

                            music_flg = -1;//BGMをフェードアウト

                            change_flg = 10;
                            boss_flg = 2;
                        }
                    }
                    else
                    {
                        // While the boss is alive the eye follows its offset with factor 0.97,
                        // slower to converge than the arena's 0.5.
                        eyes.move_eye_add(boss.get_add_eye_point(), 0.97f);
                    }

                }
            }
            // start jumps 90480 frames past the boss, so the wrap below happens only if the stage
            // keeps running that long afterwards.
            start += ct * 2 + 90000;

            // Called every unstopped frame before the collision block, so the stage-end decision
            // sees this frame's flags.
            return_end();//ステージ終了判定

            //無限ループ
            if (stage_timer > start)
            {
                //ボスの後も０にしない
                if (debug_x < 20)
                {
                    debug_x += 10;
                }
                else
                {
                    debug_x = 0;
                }
                // The wrap restarts the timeline at 0, not -10. The arena and boss flags are left
                // unchanged, and debug_x feeds the next boss or arena placement.
                stage_timer = 0;

            }

            // After change_flg becomes non-zero (set to 10 once the boss is fully dead), hit stop,
            // item targeting, target reset, collisions and sound timers stop running.
            if (change_flg == 0)
            {
                all_e.hit_stop_update();
                all_e.item.set_target_pos(jiki.get_pos(0));
                all_e.target.re_set();


                ALL_HIT_CHECK();
                all_e.se.timer_update();
            }
        }


        //ALLヒットチェック（敵）
        private void ALL_HIT_CHECK()
        {

            if (all_e.item.hit_check(1) > 0)
            {
                // The hit sound plays whenever the item check returns a positive count.
                all_e.se.play_se_hit(2);
            }

            if (arena_flg == 2)
            {
                HIT_CHECK_BOSS(arena, 1);
            }

            // Regular enemies are checked only before the boss appears. Afterwards, any e_01, e_02
            // or e_03 objects still present get no HIT_CHECK calls.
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

        //ボスヒットチェック
        private void HIT_CHECK_BOSS(BOSS_01_INC e, int hit_t)
        {
            // Accepts anything typed as BOSS_01_INC, so both boss_05 and ARENA_05 pass through it.
            // The order is: bombs against the enemy body, the enemy body against the player
            // (unless the star timer is running), graze, each enemy part against player attacks
            // and bombs, then every enemy shot against the player.
            e.set_target_pos(jiki.get_pos(0));

            //爆弾に当たり判定があるか確認用
            for (int bom_u = 0; bom_u < all_e.atk_bom.get_max(); bom_u++)
            {
                // Each bomb is tested against e with that bomb's position, hit size and damage.
                e.hit_check(all_e.atk_bom.get_pos(bom_u), all_e.atk_bom.get_hit_size(bom_u), all_e.atk_bom.get_damage(bom_u));
            }
            //スター中に可燃物に当たる事を防ぐ
            if (all_e.get_star_timer() == 0)
            {
                float tmp;
                //自機は爆弾に当たると死ぬ
                tmp = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);
                // The body check passes zero damage. Its return value is forwarded to
                // jiki.hit_damage, and a positive value also plays the explosion sound. The whole
                // block is skipped while the star timer is non-zero.
                jiki.hit_damage(0, tmp);
                if (tmp > 0)
                {
                    all_e.se.play_se_bom(4);//爆発音
                }

                // Graze test: a copy of the player's hit size with X multiplied by 6.5 and W set
                // to 999 is tested again, and a tenth of the result goes to add_kasuri. For
                // example, an X of 2 becomes 13.
                Vector4 bhit = jiki.get_hit_size(0);
                bhit.W = 999;
                bhit.X *= 6.5f;
                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), bhit, 0) * 0.1f);
            }
            for (int u = 0; u < e.get_max(); u++)
            {
                // For each part u, the resist is applied first so jiki.hit_check uses it. The part
                // then takes player damage and bomb damage, and its position is registered with
                // all_e.target under its id.
                all_e.set_resist(e.get_resist(u));
                e.hit_damage(u, jiki.hit_check(e.get_pos(u), e.get_hit_size(u), e.get_damage()));

                //爆弾に当たり判定があるか確認用
                e.hit_bom_damage(u, all_e.atk_bom.hit_check_damage(e.get_pos(u), e.get_hit_size(u)));
                all_e.target.set_ID_pos(e.get_id(u), e.get_pos(u));

                // Contact damage comes from e.get_atk_damage() only while boss.get_dead_timer() is
                // 0, and this checks the boss field even when e is the arena. Otherwise the
                // contact check passes 0.
                if (boss.get_dead_timer() == 0)
                {
                    jiki.hit_check_boss(e.get_pos(u), e.get_hit_size(u), e.get_atk_damage());
                }
                else
                {
                    jiki.hit_check_boss(e.get_pos(u), e.get_hit_size(u), 0);
                }
            }
            // Resetting to Vector4.One after the loop keeps the last part's resist from carrying
            // into later checks.
            all_e.set_resist(Vector4.One);
            //弾
            for (int u = 0; u < e.get_shot_type(); u++)
            {
                // Every shot of every shot type is tested with jiki.hit_check using the shot's
                // position, size and damage. The result goes back to e.hit_shot_damage for that
                // shot.
                for (int i = 0; i < e.get_shot_max(u); i++)
                {
                    if (hit_t == 0)
                    {
                        e.hit_shot_damage(u, i, jiki.hit_check(e.get_shot_pos(u, i),
                        e.get_shot_hit_size(u, i), e.get_shot_damage(u, i)));
                    }
                    else
                    {
                        e.hit_shot_damage(u, i, jiki.hit_check(e.get_shot_pos(u, i),
                            e.get_shot_hit_size(u, i), e.get_shot_damage(u, i)));
                    }
                }
            }
        }

    }
}
