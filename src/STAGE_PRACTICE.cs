/*
 * Runs a practice arena stage made of a scrolling arena map, a single PRACTICE_01 boss and a
 * stage2_konoha component, all registered as game components and disposed together. Each Update
 * scrolls the map by 0.6 and adds a new map line whenever 30 units have passed. On the first frame
 * it also prefills 600 scroll steps and starts the arena. While the arena is running, stage_timer
 * is held still by undoing its increment, and the boss's limit timer and camera offset are
 * forwarded every frame. After return_end checks for game over, clear or escape, the hit checks
 * between player, bombs, items, boss parts and boss shots run only while change_flg is still 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DirectX = Microsoft.DirectX;
using DirectXInput = Microsoft.DirectX.DirectInput;

namespace jalvaNex
{
    class STAGE_PRACTICE : STAGE_BASE
    {
        /// <summary>
        /// The arena map is owned here, added to the components in the constructor and disposed in
        /// Dispose.
        /// </summary>
        private STAGE_ARENA_MAP map;

        /// <summary>
        /// Declared as BOSS_01_INC but holds a PRACTICE_01 instance created with 400.
        /// </summary>
        private BOSS_01_INC boss;

        private int debug_x;
        private stage2_konoha konoha;
        /// <summary>
        /// Arena state: 0 means not started, 1 means start this frame, and 2 means running.
        /// </summary>
        private int arena_flg;
        private float arena_timer;
        private int arena_number;

        public STAGE_PRACTICE(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed,int ANUM)
            : base(game, E, AL, Random_Seed)
        {
            arena_number = ANUM;
            map = new STAGE_ARENA_MAP(game, E, AL, Random_Seed);
            this_game.Components.Add(map);

            boss = new PRACTICE_01(400, game, E, AL, Random_Seed);
            this_game.Components.Add(boss);

            konoha = new stage2_konoha(game, E, AL, Random_Seed);
            this_game.Components.Add(konoha);

            // Starts at -10 so that the first Update raises it to -9, which triggers both the map
            // prefill and the arena start on that frame.
            stage_timer = -10;
        }
        protected override void Dispose(bool disposing)
        {
            boss.Dispose();
            map.Dispose();
            konoha.Dispose();

            base.Dispose(disposing);
        }
        public override void Update(GameTime gameTime)
        {
            stage_timer++;
            map_timer++;
            //MAP地形処理
            //初期マップ描画
            {
                // The map scrolls 0.6 units per frame; MAP_V collects the distance covered since
                // the last line was placed.
                float MAP_V_SPEED = 0.6f;
                MAP_V += MAP_V_SPEED;
                map.UpdateGameObjects(-MAP_V_SPEED);

                const float MAP_LINE_DISTANCE = 30f;
                // On the first frame this runs 600 extra scroll steps, 360 units in all, so about
                // twelve lines of 30 units are already in place before play starts.
                if (stage_timer == -9)
                {
                    for (int zz = 0; zz < 600; zz++)
                    {
                        MAP_V += MAP_V_SPEED;
                        map.UpdateGameObjects(-MAP_V_SPEED);

                        if (MAP_V >= MAP_LINE_DISTANCE)
                        {
                            float MAP_LINE_WIDTH = MAP_LINE_DISTANCE;
                            float MAP_HEIGHT_WIDTH = MAP_LINE_DISTANCE;
                            const int MAP_LINE_X = 1;
                            // (int)(30 / 3) = 10, so MAP_LINE_Y / 2 = 5 and the line spawns at y =
                            // 150 + (30 - MAP_V). MAP_LINE_X / 2 is 0 by integer division, which
                            // puts x at 0. Each line uses a scale of 3.
                            int MAP_LINE_Y = (int)((30) / (MAP_LINE_DISTANCE / 10.0f));
                            for (int x = 0; x < MAP_LINE_X; x++)
                            {
                                map.set_obj(new Vector3(-MAP_LINE_WIDTH * (MAP_LINE_X / 2) + MAP_LINE_WIDTH * x, MAP_HEIGHT_WIDTH * (MAP_LINE_Y / 2) + (MAP_LINE_DISTANCE - MAP_V), 0), MAP_LINE_DISTANCE / 10.0f,
                                            new Vector4(0, 0, 0, 0), new Vector3(0, 0, 0));
                            }
                            // Subtracting the step instead of zeroing keeps the overshoot, and the
                            // spawn y already shifts by that overshoot, so spacing between lines
                            // stays exactly 30.
                            MAP_V -= MAP_LINE_DISTANCE;
                        }
                    }
                }
                // The same line spawn as in the prefill, run once per normal frame.
                if (MAP_V >= MAP_LINE_DISTANCE)
                {
                    float MAP_LINE_WIDTH = MAP_LINE_DISTANCE;
                    float MAP_HEIGHT_WIDTH = MAP_LINE_DISTANCE;
                    const int MAP_LINE_X = 1;
                    int MAP_LINE_Y = (int)((30) / (MAP_LINE_DISTANCE / 10.0f));
                    for (int x = 0; x < MAP_LINE_X; x++)
                    {
                        map.set_obj(new Vector3(-MAP_LINE_WIDTH * (MAP_LINE_X / 2) + MAP_LINE_WIDTH * x, MAP_HEIGHT_WIDTH * (MAP_LINE_Y / 2) + (MAP_LINE_DISTANCE - MAP_V), 0), MAP_LINE_DISTANCE / 10.0f,
                                    new Vector4(0, 0, 0, 0), new Vector3(0, 0, 0));
                    }
                    MAP_V -= MAP_LINE_DISTANCE;
                }
            }
            //地形変形処理
            {
                int TMP_TIM = 0;
                TMP_TIM = 250;

                // 250 - 240, so this fires when stage_timer equals 10; it sets the map's camera
                // position and look-at targets along with their factors.
                if (stage_timer == TMP_TIM - 240)
                {
                    map.set_target_eye_pos(new Vector3(0, -60, -55), 0.98f);
                    map.set_target_eye_point(new Vector3(125, 0, 0), 0.995f);
                }
            }
            // Sets music_flg when stage_timer reaches 30.
            if (stage_timer == 30)
            {
                music_flg = 1;
            }
            // On the first frame, marks the arena to be initialised.
            if (stage_timer == -9 && arena_flg == 0)
            {
                arena_flg = 1;
            }
            if (arena_flg == 1)
            {
                arena_timer++;
                arena_timer = 0;
                //アリーナ初期化
                arena_flg = 2;
                // Places the boss at (0,15,0) and switches on the stage limit, using the boss's
                // limit timer as its start value.
                boss.set_obj(new Vector3(0, 15, 0), debug_x);
                all_e.set_limit_flg(true);
                all_e.set_limit_timer(boss.get_limit_timer());
            }
            else if (arena_flg == 2)
            {
                // Cancels the increment at the top of Update, so stage_timer stays put while the
                // arena is running.
                stage_timer--;
                // While the boss still has objects, the limit timer is kept in step with the boss,
                // and the boss's camera offset is added at a factor of 0.5.
                if (boss.get_gameObjectCount() != 0)
                {
                    all_e.set_limit_timer(boss.get_limit_timer());
                    eyes.move_eye_add(boss.get_add_eye_point(), 0.5f);
                }
            }
            // Runs before the hit checks, so a game over or escape found here already skips this
            // frame's collision work.
            return_end();
            //当たり判定処理
            if (change_flg == 0)
            {
                // Per-frame bookkeeping: hit stop, item attraction toward the player's position, a
                // reset of the target list, the collision pass, then the sound timers.
                all_e.hit_stop_update();
                all_e.item.set_target_pos(jiki.get_pos(0));
                all_e.target.re_set();
                //当たり判定処理
                {
                    ALL_HIT_CHECK();
                }
                all_e.se.timer_update();
            }
        }
        private void ALL_HIT_CHECK()
        {
            {
                // On an item pickup, plays a hit sound and calls item_cost with -10.
                if (all_e.item.hit_check(0) > 0)
                {
                    all_e.se.play_se_hit(2);
                    all_e.item_cost(-10);
                }
            }
            HIT_CHECK_BOSS(boss);
        }
        private void HIT_CHECK_BOSS(BOSS_01_INC e)
        {
            // Collisions run in this order: bombs against the boss, then the boss against the
            // player's body and graze zone, then player attacks and bombs against each boss part,
            // and finally boss shots against the player.
            e.set_target_pos(jiki.get_pos(0));
            //ボム当たり判定
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));

            }
            //本体
            if (all_e.get_star_timer() == 0)
            {
                float DAM = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);
                jiki.hit_damage(0, DAM);
                if (DAM > 0)
                {
                    all_e.se.play_se_bom(4);
                }
                // The graze check reuses the player's hit size with the X radius multiplied by 6.5
                // and W set to 999, then adds a tenth of the result through add_kasuri.
                Vector4 kasuri_size = jiki.get_hit_size(0);
                kasuri_size.W = 999;
                kasuri_size.X = kasuri_size.X * 6.5f;
                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), kasuri_size, 0) * 0.1f);
            }
            for (int x = 0; x < e.get_max(); x++)
            {
                {
                    // Each boss part takes damage from the player's attacks and, separately, bomb
                    // damage through hit_bom_damage.
                    e.hit_damage(x, jiki.hit_check(e.get_pos(x), e.get_hit_size(x), e.get_damage()));
                    e.hit_bom_damage(x, all_e.atk_bom.hit_check_damage(e.get_pos(x), e.get_hit_size(x)));
                }
                // Records each part's position under its id in the shared target list.
                all_e.target.set_ID_pos(e.get_id(x), e.get_pos(x));
                // Boss contact damage only applies while the boss's dead timer is 0; after that
                // the contact check still runs but passes zero damage.
                if (boss.get_dead_timer() == 0)
                {
                    jiki.hit_check_boss(e.get_pos(x), e.get_hit_size(x), e.get_atk_damage());
                }
                else
                {
                    jiki.hit_check_boss(e.get_pos(x), e.get_hit_size(x), 0);
                }
            }
            //敵弾
            for (int typ = 0; typ < e.get_shot_type(); typ++)
            {
                // Checks every shot of every boss shot type against the player, and hands the
                // damage the player returns back to the shot.
                for (int j = 0; j < e.get_shot_max(typ); j++)
                {
                    e.hit_shot_damage(typ, j, jiki.hit_check(e.get_shot_pos(typ, j), e.get_shot_hit_size(typ, j), e.get_shot_damage(typ, j)));
                }
            }
        }
        /// <summary>
        /// A game over of 1 or 2 ends the stage and asks for the replay to be saved. Escape also
        /// ends the stage but clears the save flag, and because it is checked last it takes
        /// precedence.
        /// </summary>
        protected override void return_end()
        {
            //プレイヤー死亡
            if (all_e.get_game_over() == 1)
            {
                change_flg = 1;
                all_e.save_replay_flg = 1;
            }
            //クリア！
            if (all_e.get_game_over() == 2)
            {
                change_flg = 1;
                all_e.save_replay_flg = 1;
            }
            if (all_e.get_ESC_flg())
            {
                change_flg = 1;
                all_e.save_replay_flg = 0;
            }
        }
    }
}
