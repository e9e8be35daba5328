/*
 * Runs the arena stage. It builds a scrolling tile map, one of two arena bosses and a leaf layer
 * as game components, then drives them all from a per-frame stage_timer. The early frames pre-fill
 * the map, move the camera and switch music cues. From frame 600 the arena_flg state machine takes
 * over: it freezes stage_timer while it shows text, places the boss, tracks the boss's limit
 * timer, releases a weapon after the win, and finally waits for the boss-dead flag before setting
 * change_flg. While change_flg is 0, each frame also runs hit-stop, item targeting and collision
 * checks between the player, bombs, items and the boss.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class STAGE_ARENA : STAGE_BASE
    {
        //------------------------------↓画面となるもの

        STAGE_ARENA_MAP map;
        /// <summary>
        /// Built as ARENA_02 when arena_number is 1, otherwise as ARENA_01; both are used only
        /// through BOSS_01_INC.
        /// </summary>
        BOSS_01_INC boss;
        int debug_x;
        /// <summary>
        /// Counts frames in arena_flg state 4. It is passed on offset by -60, so the boss-dead
        /// timer All_effect receives starts at -59.
        /// </summary>
        int boss_dead_timer = 0;
        stage2_konoha konoha;

        /// <summary>
        /// Arena phase: 0 before the fight, 1 text before the boss appears, 2 boss fight, 3 victory
        /// text and weapon reward, 4 waiting for the boss-dead flag. States 1 to 3 hold stage_timer
        /// still.
        /// </summary>
        int arena_flg = 0;
        /// <summary>
        /// Frame counter for states 1 and 3. It is reset to 0 when state 1 ends and is not advanced
        /// in state 2, so state 3 counts from 0.
        /// </summary>
        float arena_timer = 0;

        /// <summary>
        /// Selects the boss type and the weapon number released on victory: 2 for arena 1,
        /// otherwise 1.
        /// </summary>
        int arena_number;



        //------------------------------↓コンストラクタ

        public STAGE_ARENA(Game game, EYE_STATE E, All_effect AL, int Random_Seed, int ANUM)
            : base(game, E, AL, Random_Seed)
        {
            arena_number = ANUM;
            //ステージ オブジェクト
            map = new STAGE_ARENA_MAP(game, E, AL, Random_Seed);
            // Each part is registered as a game component, so the framework updates and draws it
            // alongside the stage; Dispose releases each one explicitly.
            this.this_game.Components.Add(map);

            //ボス boss[0]
            if (arena_number == 1)
            {
                boss = new ARENA_02(400, game, E, AL, Random_Seed);
            }
            else {
                boss = new ARENA_01(400, game, E, AL, Random_Seed);
            }
            
            this.this_game.Components.Add(boss);

            konoha = new stage2_konoha(game, E, AL, Random_Seed);
            this.this_game.Components.Add(konoha);

            // Starts at -10 so that the first Update raises it to -9, which is the frame that
            // pre-fills the map.
            stage_timer = -10;

        }


        //------------------------------↓デストラクタ

        protected override void Dispose(bool disposing)
        {
            // The three child components are disposed before the base class.
            boss.Dispose();
            map.Dispose();
            konoha.Dispose();
            base.Dispose(disposing);
        }


        //------------------------------↓毎秒の更新データ＆座標計算


        public override void Update(GameTime gameTime)
        {

            stage_timer++;

            map_timer++;//マップ移動のカウントタイマー

            // Every frame the map scrolls 0.6 units, and MAP_V accumulates the distance not yet
            // covered by a placed tile.
            float map_speed = 0.6f;//マップ移動のスピード

            MAP_V += map_speed;//移動したぶんの距離追加


            //maptipオブジェクトに送る座標の計算

            map.UpdateGameObjects(-map_speed);

            // Tile pitch is 30 units, and tiles are placed at scale 3 (tile_size / 10).
            float tile_size = 30;

            //boss出現
            if (stage_timer == -9)
            {
                // Simulates 600 frames of scrolling at once: 600 × 0.6 = 360 units, which places
                // 12 tiles, so the map starts already filled.
                for (int c = 0; c < 10 * 60; c++)
                {
                    MAP_V += map_speed;//移動したぶんの距離追加
                    map.UpdateGameObjects(-map_speed);

                    if (MAP_V >= tile_size)
                    {
                        float Width = tile_size;
                        float Height = tile_size;
                        // f_n = (int)(30 / 3) = 10, so new tiles appear at y = 30 × 5 plus the
                        // leftover offset 30 − MAP_V, which keeps them aligned with the scroll.
                        int f_n = (int)(30 / (tile_size / 10));
                        // With hasi = 1 the loop places one tile, at x = −30 × (1/2) = 0, because
                        // 1/2 is integer division.
                        for (int hasi = 1, i = 0; i < hasi; i++)
                        {
                            map.set_obj(
                                new Vector3(
                                    -Width * (hasi / 2) + Width * (i)
                                    , Height * (f_n / 2) + (tile_size - MAP_V)
                                    , 0.0f
                                )
                                , tile_size / 10
                                , new Vector4(0.0f, 0.0f, 0.0f, 0.0f)
                                , new Vector3(0.0f, 0.0f, 0.0f)
                            );
                        }
                        // Subtracting rather than zeroing keeps the remainder, so tiles stay
                        // exactly 30 units apart.
                        MAP_V -= tile_size;//移動距離から配置数をマイナスしておく
                    }
                }
            }

            // Normal per-frame placement: at 0.6 units per frame, one tile is placed every 50
            // frames.
            if (MAP_V >= tile_size)
            {

                float Width = tile_size;
                float Height = tile_size;
                int f_n = (int)(30 / (tile_size / 10));
                for (int hasi = 1, i = 0; i < hasi; i++)
                {
                    map.set_obj(
                        new Vector3(
                            -Width * (hasi / 2) + Width * (i)
                            , Height * (f_n / 2) + (tile_size - MAP_V)
                            , 0.0f
                        )
                        , tile_size / 10
                        , new Vector4(0.0f, 0.0f, 0.0f, 0.0f)
                        , new Vector3(0.0f, 0.0f, 0.0f)
                    );
                }
                MAP_V -= tile_size;//移動距離から配置数をマイナスしておく
            }



            //カメラ目線

            int count_b = 0;//timerのカウントを進める用

            int temp_b=0;

            temp_b = 6 * 60;
            // count_b accumulates segment lengths, so this fires at frame 360 − 240 = 120. The
            // music stops at 360, cue 2 starts at 540, and the arena begins at 600.
            if (stage_timer == count_b + temp_b-240)
            {
                map.set_target_eye_pos(new Vector3(0.0f, -60.0f, -55.0f), 0.98f);
                map.set_target_eye_point(new Vector3(125.0f, 0.0f, 0.0f*12), 0.995f);
            }


            if (stage_timer == 30)
            {
                music_flg = 1;//ステージ曲開始
            }

            count_b += temp_b;

            temp_b = 2 * 60;
            if (stage_timer == count_b + temp_b - 120)
            {
                music_flg = -1;
            }
            count_b += temp_b;

            temp_b = 60;
            if (stage_timer == count_b + temp_b)
            {
                music_flg = 2;
            }
            count_b += temp_b;

            // The arena_flg == 0 guard makes the switch to state 1 happen only once.
            if (stage_timer == count_b + 60&&arena_flg==0)
            {
                arena_flg = 1;
            }

            if (arena_flg == 1)
            {
                // Decrementing cancels the increment at the top of Update, which freezes
                // stage_timer at 600 through states 1 to 3.
                stage_timer--;

                arena_timer++;

                if (arena_timer == 30)
                {
                    all_e.tex.set_text_flg(4);
                    all_e.tex_bg.set_text_flg(6, 7);
                    all_e.tex_bg.set_text_flg(0, 0);
                }

                // After 181 frames the boss is placed, and the limit timer is switched on with the
                // boss's value.
                if (arena_timer > 180)
                {
                    arena_timer = 0;
                    arena_flg = 2;

                    // The boss is placed at x 0, with its y taken from the camera's
                    // get_sand_box(2, 1.0f).
                    boss.set_obj(new Vector3(0, eyes.get_sand_box(2, 1.0f), 0), debug_x);

                    all_e.set_limit_flg(true);
                    all_e.set_limit_timer(boss.get_limit_timer());
                }
            }
            else if (arena_flg == 2)
            {
                stage_timer--;

                // The fight ends when the boss has no objects left. Until then, the limit timer
                // and the camera offset follow the boss every frame.
                if (boss.get_gameObjectCount() == 0)
                {
                    arena_flg = 3;
                }
                else
                {
                    all_e.set_limit_timer(boss.get_limit_timer());

                    eyes.move_eye_add(boss.get_add_eye_point(), 0.5f);
                }

                
            }
            else if (arena_flg == 3)
            {
                stage_timer--;

                arena_timer++;

                if (arena_timer < 210)
                {
                    if (arena_timer == 10)
                    {
                        // Victory text at frame 10 of state 3 uses the same background flags as
                        // the text in state 1.
                        all_e.tex.set_text_flg(7);
                        
                        all_e.tex_bg.set_text_flg(6, 7);
                        all_e.tex_bg.set_text_flg(0, 0);
                    }
                    // At 180 frames into the win sequence the weapon is announced and released:
                    // number 2 for arena 1, otherwise 1.
                    if (arena_timer == 180)
                    {
                        int num_w = 1;
                        if (arena_number == 1) { num_w = 2; }
                        all_e.tex_get_w.set_text_flg(0, num_w);
                        all_e.weapon_relase(num_w);
                    }
                }

                // After 390 frames state 4 begins. Because state 4 is tested with a separate if,
                // its block also runs on this same frame.
                if (arena_timer > 390)
                {
                    all_e.set_limit_flg(false);
                    arena_flg = 4;

                    
                }


                
            }






            if (arena_flg == 4)
            {
                // stage_timer is no longer frozen in this state.
                boss_dead_timer++;

                all_e.set_boss_dead_timer(boss_dead_timer - 1 * 60);

                // Once All_effect reports the boss dead, the music is stopped and change_flg
                // becomes 10, which skips the collision block below while it stays nonzero.
                if (all_e.get_boss_dead_flg() == true)
                {
                    music_flg = -1;

                    change_flg = 10;
                }
            }

            temp_b = 60;
            count_b += temp_b*2 + 9000*10;


            return_end();

            //衝突判定

            if (change_flg == 0)
            {
                //敵とかの動きを止めるかの更新
                all_e.hit_stop_update();

                //座標の設定
                all_e.item.set_target_pos(jiki.get_pos(0));
                // Target registrations are reset before ALL_HIT_CHECK, which adds each boss part
                // again through set_ID_pos.
                all_e.target.re_set();

                //衝突判定
                ALL_HIT_CHECK();

                

                all_e.se.timer_update();
            }
        }


        //------------------------------↓衝突判定

        void ALL_HIT_CHECK()
        {
            //アイテムの衝突
            if (all_e.item.hit_check(1.5f) > 0)
            {
                // The hit sound plays only when the item check returns a positive count.
                all_e.se.play_se_hit(2);
            }

            //ボス衝突
            HIT_CHECK_BOSS(boss);
        }

        /// <summary>
        /// Checks every collision pair between the player side and one boss. Bombs are tested
        /// against the boss, the boss against the player's body and graze zone, player shots and
        /// bombs against each boss part, then body contact, then boss shots against the player. The
        /// dead-timer test reads the boss field rather than e; ALL_HIT_CHECK passes that same
        /// object.
        /// </summary>
        void HIT_CHECK_BOSS(BOSS_01_INC e)
        {

            e.set_target_pos(jiki.get_pos(0));


            //爆弾の当たり判定
            for (int a = 0; a < all_e.atk_bom.get_max(); a++)
            {
                e.hit_check(all_e.atk_bom.get_pos(a), all_e.atk_bom.get_hit_size(a), all_e.atk_bom.get_damage(a));
            }


            //自機の当たり判定
            if (all_e.get_star_timer() == 0)
            {
                // The player takes body damage only while the star timer is 0, and the sound plays
                // only on a positive result.
                float damage = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);

                jiki.hit_damage(0, damage);
                if (damage > 0)
                {
                    all_e.se.play_se_bom(4);
                }

                Vector4 h_size = jiki.get_hit_size(0);
                // Graze probe: W = 999 and a radius 6.5 times the body's. One tenth of its result
                // is added as kasuri.
                h_size.W = 999; h_size.X *= 6.5f;

                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), h_size, 0) * 0.1f);

            }

            for (int a = 0; a < e.get_max(); a++)
            {
                // Each part's resist is set before damage is applied to it, and it is reset to
                // Vector4.One after the loop so that later checks use no resist.
                all_e.set_resist(e.get_resist(a));

                e.hit_damage(a, jiki.hit_check(e.get_pos(a), e.get_hit_size(a), e.get_damage()));

                e.hit_bom_damage(a, all_e.atk_bom.hit_check_damage(e.get_pos(a), e.get_hit_size(a)));

                all_e.target.set_ID_pos(e.get_id(a), e.get_pos(a));


                //自機の低出しょうとの衝突判定

                //ボス死亡後の攻撃判定はなし
                if (boss.get_dead_timer() == 0)
                {
                    // After the boss starts dying, the contact check still runs but with 0 attack
                    // damage.
                    jiki.hit_check_boss(e.get_pos(a), e.get_hit_size(a), e.get_atk_damage());
                }
                else {
                    jiki.hit_check_boss(e.get_pos(a), e.get_hit_size(a), 0.0f);
                }

            }

            all_e.set_resist(Vector4.One);

            //射撃と自機の衝突判定

            //単発
            for (int a = 0; a < e.get_shot_type(); a++)
            {
                for (int b = 0; b < e.get_shot_max(a); b++)
                {
                    // Each boss shot receives the damage result of its own contact test against
                    // the player.
                    e.hit_shot_damage(a, b,
                        jiki.hit_check(e.get_shot_pos(a, b), e.get_shot_hit_size(a, b), e.get_shot_damage(a, b))
                        );
                }
            }
        }
    }
}
