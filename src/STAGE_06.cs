/*
 * Runs one stage's script frame by frame. It scrolls the map and spawns scenery at a fixed
 * spacing, and it fires camera moves, text, waves and the boss at set values of stage_timer. It
 * then runs collision between the player, bombs, items and whichever enemy group is active. The
 * constructor creates the map, e_01, boss, arena and stage2_konoha components and registers them
 * with the game, and Dispose releases them. Update pauses the script during slowdown but keeps
 * running collisions. ALL_HIT_CHECK uses HIT_CHECK on e_01 until the boss spawns and
 * HIT_CHECK_BOSS on the boss afterwards.
 */
using Microsoft.Xna.Framework;

namespace jalvaNex
{
    class STAGE_06 : STAGE_BASE
    {
        Stage06map map;
        st5_enemy_01 e_01;
        ARENA_05 arena;
        boss_06 boss;
        int debug_x = 0;

        /// <summary>
        /// 0 before the boss spawns, 1 while the fight and its death sequence run, 2 once all_e
        /// reports the boss dead; ALL_HIT_CHECK uses it to pick the enemy group to test.
        /// </summary>
        int boss_flg = 0;
        /// <summary>
        /// Counts frames after the boss has no objects left. It drives the camera reset at 10 and
        /// the text at 150, and it is passed to all_e offset by 260.
        /// </summary>
        int boss_dead_timer = 0;
        stage2_konoha konoha;

        int arena_flg = 0;
        float arena_timer = 0f;

        /// <summary>
        /// Each part is added to game.Components so the framework updates and draws it; the stage
        /// keeps the references to call into them and to dispose them. stage_timer starts at -10,
        /// so the script reaches 0 on the tenth unpaused Update.
        /// </summary>
        public STAGE_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, Random_Seed)
        {
            map = new Stage06map(game, E, AL, Random_Seed);
            this_game.Components.Add(map);

            e_01 = new st5_enemy_01(100, game, E, AL, Random_Seed);
            this_game.Components.Add(e_01);

            boss = new boss_06(400, game, E, AL, Random_Seed);
            this_game.Components.Add(boss);

            arena = new ARENA_05(500, game, E, AL, Random_Seed);
            this_game.Components.Add(arena);

            konoha = new stage2_konoha(game, E, AL, Random_Seed);
            this_game.Components.Add(konoha);


            stage_timer = -10;
        }

        /// <summary>
        /// Disposes every part the constructor created before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            e_01.Dispose();
            boss.Dispose();
            map.Dispose();
            konoha.Dispose();
            arena.Dispose();

            base.Dispose(disposing);
        }
        public override void Update(GameTime gameTime)
        {
            map_timer++;

            // The map scrolls 0.9 units per frame; MAP_V accumulates the distance scrolled since
            // the last scenery object was spawned.
            float SPD = 0.9f;
            MAP_V += SPD;

            map.UpdateGameObjects(-SPD);

            // Scenery is spawned once every 42 units of scroll.
            float len = 42f;

            // On the first Update only, 600 scroll steps (540 units) are simulated, spawning about
            // a dozen scenery objects before the script starts.
            if (!map_initialize_flg)
            {
                map_initialize_flg = true;
                for (int i = 0; i < 600; i++)
                {

                    MAP_V += SPD;

                    map.UpdateGameObjects(-SPD);


                    if (MAP_V >= len)
                    {
                        float H_POS = len;
                        float V_POS = len;

                        int H_RAN = 30;
                        int V_RAN = 30;

                        int H_MAX = 1;

                        // With len 42 this is (int)(30 / 4.2) = 7, and V_RAN / 2 below is integer
                        // division giving 3, so objects appear at y = 42 * 3 = 126 plus the
                        // correction term.
                        H_RAN = (int)(H_RAN / ((float)len / 10f));
                        V_RAN = H_RAN;

                        for (int H = 0; H < H_MAX; H++)
                        {
                            // H_MAX is 1, so H_MAX / 2 is 0 and the single object sits at x = 0
                            // with scale 4.2. The (len - MAP_V) term subtracts the overshoot: with
                            // MAP_V = 42.3 the y is 125.7, as if spawned exactly at 42 and then
                            // scrolled, so objects stay 42 apart.
                            map.set_obj(new Vector3((-H_POS * (H_MAX / 2)) + (H_POS * H), (V_POS * (V_RAN / 2)) + (len - MAP_V), 0f), len / 10f, new Vector4(0f, 0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                        }
                        // Subtracting instead of zeroing keeps the leftover 0.3, so the spacing
                        // does not drift.
                        MAP_V -= len;
                    }
                }
            }


            // Same spawn step as the warm-up loop, for this frame's scroll.
            if (MAP_V >= len)
            {
                float H_POS = len;
                float V_POS = len;

                int H_RAN = 30;
                int V_RAN = 30;

                int H_MAX = 1;

                H_RAN = (int)(H_RAN / ((float)len / 10f));
                V_RAN = H_RAN;

                for (int H = 0; H < H_MAX; H++)
                {
                    map.set_obj(new Vector3((-H_POS * (H_MAX / 2)) + (H_POS * H), (V_POS * (V_RAN / 2)) + (len - MAP_V), 0f), len / 10f, new Vector4(0f, 0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                }
                MAP_V -= len;
            }





            // During slowdown stage_timer does not advance and no timed event fires. While
            // change_flg is 0, the hit checks and sound timers still run before the frame ends
            // here.
            if (all_e.get_slow(0))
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

            // Every event below tests stage_timer against the running offset set_time, so retiming
            // one event shifts every later one.
            stage_timer++;

            int set_time = 0;
            int next_time = 0;


            // Intro: camera move at 120, text at 330 and 360, music from 420, voice and text at
            // 495.
            set_time = 360;

            if (stage_timer == set_time - 240)
            {
                map.set_target_eye_pos(new Vector3(0f, -60f, -55f), 0.98f);
                map.set_target_eye_point(new Vector3(125f, 0f, 0f), 0.995f);
            }

            if (stage_timer == 420)
            {
                music_flg = 1;
            }

            if (stage_timer == set_time - 30)
            {
                all_e.st_tex.set_text_flg(6, 170f, new Vector3(180f, 140f, 0f), new Vector3(0f), Vector3.One, Vector4.One, new Vector4(0, 0, 400f, 100f));
            }

            if (stage_timer == set_time)
            {
                all_e.st_tex.set_text_flg(6, 140f, new Vector3(350f, 380f, 0f), new Vector3(0f), Vector3.One, Vector4.One, new Vector4(0, 200f, 600f, 200f));
            }

            if (stage_timer == set_time + 135)
            {
                all_e.se.play_se_voice(1);
                all_e.st_tex.set_text_flg(2, 120f, new Vector3(320f, 240f, 0f), new Vector3(0f), Vector3.One, Vector4.One, new Vector4(0, 100f, 400f, 100f));
            }



            // From 645 the offsets chain: wave -2 at 765, wave -1 at 855, wave 1 at 915.
            set_time += 285;
            next_time = 120;

            if (stage_timer == set_time + next_time)
            {
                map.set_wave_flg(-2);
            }

            set_time += next_time;
            next_time = 90;

            if (stage_timer == set_time + next_time)
            {
                map.set_wave_flg(-1);
            }

            set_time += next_time;
            next_time = 60;

            if (stage_timer == set_time + next_time)
            {
                map.set_wave_flg(1);
            }

            // next_time is still 60 here, so the text and background change fires at 975.
            set_time += next_time;

            if (stage_timer == set_time + next_time)
            {
                all_e.tex.set_text_flg(0);
                all_e.tex_bg.set_text_flg(6, 7);
                all_e.tex_bg.set_text_flg(0, 0);
            }
            set_time += next_time;

            next_time = 60;
            // Unlike the events above, this is a window: wave 2 is set on every frame strictly
            // between 1035 and 1155.
            if (stage_timer > set_time + next_time && stage_timer < set_time + next_time + 120)
            {
                map.set_wave_flg(2);
            }



            set_time += next_time;

            next_time = 120;
            // set_time is 1035 here, so wave 3 is set on every frame from 1216 to 1274.
            if (stage_timer > set_time + next_time + 60 && stage_timer < set_time + next_time + 120)
            {
                map.set_wave_flg(3);
            }



            // 1035 - 180 = 855, so the boss spawns on the same frame as wave -1.
            set_time -= 180;
            next_time = 000;

            if (stage_timer == set_time + next_time)
            {
                // Spawning the boss switches ALL_HIT_CHECK to the boss. It also turns on the
                // shared limit timer, which is seeded from the boss here and refreshed on every
                // later frame.
                boss_flg = 1;
                all_e.set_boss_flg(true);
                boss.set_obj(new Vector3(0f, 0f, -60f), 0);
                all_e.set_limit_flg(true);

                all_e.set_limit_timer(boss.get_limit_timer());
            }

            if (stage_timer > set_time + next_time)
            {
                all_e.set_limit_timer(boss.get_limit_timer());

                if (boss_flg == 1)
                {
                    // Once the boss has no objects left, waves stop. The dead timer passed to
                    // all_e starts at -259 and reaches 0 after 260 frames.
                    if (boss.get_gameObjectCount() == 0)
                    {
                        map.set_wave_flg(0);

                        boss_dead_timer++;
                        all_e.set_boss_dead_timer(boss_dead_timer - 260);

                        if (boss_dead_timer == 10)
                        {
                            map.set_target_eye_pos(new Vector3(0f, -60f, -55f), 0.98f);
                            map.set_target_eye_point(new Vector3(125f, 0f, 0f), 0.995f);
                        }


                        if (boss_dead_timer == 150)
                        {
                            all_e.tex.set_text_flg(7);
                            all_e.tex_bg.set_text_flg(6, 7);
                            all_e.tex_bg.set_text_flg(0, 0);
                        }


                        // When all_e reports the death finished, music stops and change_flg 99
                        // skips the hit checks at the end of Update. boss_flg 2 keeps this block
                        // from running again.
                        if (all_e.get_boss_dead_flg())
                        {
                            music_flg = -1;
                            change_flg = 99;
                            boss_flg = 2;


                        }
                    }
                    else
                    {
                        // While the boss is alive, the camera eases toward an offset the boss
                        // supplies, with factor 0.97.
                        eyes.move_eye_add(boss.get_add_eye_point(), .97f);
                    }
                }

            }





            // With next_time 0 the loop point is 90855. Past it, stage_timer restarts at 0 (not
            // -10) and debug_x steps through 10, 20 and back to 0.
            set_time += next_time * 2 + 90000;


            return_end();


            if (stage_timer > set_time)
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


            // Same hit-check sequence as the slowdown path; any change_flg other than 0 skips it.
            if (change_flg == 0)
            {
                all_e.hit_stop_update();

                all_e.item.set_target_pos(jiki.get_pos(0));

                all_e.target.re_set();

                ALL_HIT_CHECK();
                all_e.se.timer_update();
            }

        }
        /// <summary>
        /// Item pickups are checked every frame. The enemy test goes to e_01 while boss_flg is 0
        /// and to the boss from 1 on, including after the death is confirmed.
        /// </summary>
        private void ALL_HIT_CHECK()
        {
            if (all_e.item.hit_check(1f) > 0)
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
            }

            if (boss_flg > 0)
            {

                HIT_CHECK_BOSS(boss, 0);
            }
        }
        /// <summary>
        /// Tests one boss-type group in four ways: bombs against the group, the group against the
        /// player's body and graze area, and player shots and bombs against each part. Its shots
        /// are then tested against the player. Results go back through hit_damage, hit_bom_damage
        /// and hit_shot_damage.
        /// </summary>
        private void HIT_CHECK_BOSS(BOSS_01_INC e, int hit_t)
        {
            e.set_target_pos(jiki.get_pos(0));

            // Every bomb slot up to atk_bom.get_max() is tested; the return value of e.hit_check
            // is not used.
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
            }


            // Player contact is only tested while all_e.get_star_timer() is exactly 0.
            if (all_e.get_star_timer() == 0f)
            {
                float ji_dmg = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0f);

                jiki.hit_damage(0, ji_dmg);

                if (ji_dmg > 0f)
                {
                    all_e.se.play_se_bom(4);
                }

                // Graze test: a copy of the player's hit size with X widened 6.5 times and W set
                // to 999. A tenth of the result goes to all_e.add_kasuri.
                Vector4 hit_siz = jiki.get_hit_size(0);
                hit_siz.W = 999f;

                hit_siz.X = hit_siz.X * 6.5f;

                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), hit_siz, 0f) * 0.1f);
            }


            //enemy
            for (int i = 0; i < e.get_max(); i++)
            {

                // The part's resist is set on all_e before its shot and bomb tests, and reset to
                // Vector4.One after the loop.
                all_e.set_resist(e.get_resist(i));

                e.hit_damage(i, jiki.hit_check(e.get_pos(i), e.get_hit_size(i), e.get_damage()));
                e.hit_bom_damage(i, all_e.atk_bom.hit_check_damage(e.get_pos(i), e.get_hit_size(i)));



                if (!e.lock_jammer(i))
                {
                    all_e.target.set_ID_pos(e.get_id(i), e.get_pos(i));
                }

                // Called inside the part loop, so it runs get_max() times per frame.
                e.set_ID_pos_shot();

                // Body contact damage drops to 0 once boss.get_dead_timer() is nonzero. This tests
                // the field boss, not e, also when e is the arena.
                if (boss.get_dead_timer() == 0)
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), e.get_atk_damage());

                }
                else
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), 0f);

                }

            }


            all_e.set_resist(Vector4.One);

            // Shots are walked by type and index, and whatever jiki.hit_check returns for each
            // shot is passed to hit_shot_damage.
            for (int i = 0; i < e.get_shot_type(); i++)
            {
                for (int n = 0; n < e.get_shot_max(i); n++)
                {
                    if (hit_t == 0)
                    {
                        e.hit_shot_damage(i, n, jiki.hit_check(e.get_shot_pos(i, n), e.get_shot_hit_size(i, n), e.get_shot_damage(i, n)));
                    }
                    else
                    {

                        e.hit_shot_damage(i, n, jiki.hit_check(e.get_shot_pos(i, n), e.get_shot_hit_size(i, n), e.get_shot_damage(i, n)));
                    }

                }
            }

        }
    }


}
