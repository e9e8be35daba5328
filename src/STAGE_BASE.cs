/*
 * Holds the player character, a seeded random generator and the stage's progress flags, and
 * resolves collisions between the player and one enemy group at a time. The constructor builds the
 * player object and registers it with the game's components, and Dispose disposes it again.
 * HIT_CHECK gives the enemy group the player's position and then applies, in order: bomb hits on
 * the group, enemy fire and graze on the player, the player's shots and bombs on each member, and
 * the player's shots on the group's trailing sub-shots. return_end turns game-over and escape
 * states held by the shared effect object into change_flg.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class STAGE_BASE : DrawableGameComponent
    {
        protected Game this_game;
        protected int stage_timer;
        protected int map_timer;
        protected EYE_STATE eyes;
        protected int bgm_flg;
        protected float MAP_V;

        public int stage_clear_flg;
        public int change_flg;
        protected bool boss_mode;
        protected int music_flg;

        protected CHARACTER jiki;

        public All_effect all_e;
        protected System.Random rnd;

        protected bool map_initialize_flg;

        /// <summary>
        /// The player object and this stage's Random are both seeded with Random_Seed, so one seed
        /// reproduces both.
        /// </summary>
        public STAGE_BASE(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eyes = E;
            stage_timer = 0;
            map_timer = 0;
            MAP_V = 0;
            bgm_flg = 0;
            stage_clear_flg = 0;
            change_flg = 0;
            music_flg = 0;
            boss_mode = false;
            all_e = AL;

            jiki = new JIKI(game, E, AL, Random_Seed);
            this_game.Components.Add(jiki);

            rnd = new System.Random(Random_Seed);

            UpdateOrder = 5;
        }


        protected override void Dispose(bool disposing)
        {
            jiki.Dispose();
            base.Dispose(disposing);
        }


        public int get_gbm_flg()
        {
            return bgm_flg;
        }

        public virtual int get_hit_obj_MAX()
        {
            return 0;
        }

        public virtual Vector4 get_color()
        {
            return new Vector4(0, 0, 0, 0);
        }

        public void add_bgm_flg()
        {
            bgm_flg++;
        }

        public bool get_boss_mode()
        {
            return boss_mode;
        }

        public int get_music_flg()
        {
            return music_flg;
        }

        public void void_music_flg()
        {
            music_flg = 0;
        }

        /// <summary>
        /// Game-over states 1 and 2 map to change_flg 1 and 2. The escape check runs last, so it
        /// overrides them with 3; it also clears the escape flag so it fires only once, and resets
        /// save_replay_flg.
        /// </summary>
        protected virtual void return_end()
        {
            if (all_e.get_game_over() == 1)
            {
                change_flg = 1;
            }
            if (all_e.get_game_over() == 2)
            {
                change_flg = 2;
            }

            if (all_e.get_ESC_flg())
            {
                all_e.set_ESC_flg(false);
                change_flg = 3;
                all_e.save_replay_flg = 0;
            }
        }

        protected void HIT_CHECK(CHARACTER_INC e)
        {
            e.set_target_pos(jiki.get_pos(0));

            /*ボム当たり判定*/
            for (int i = 0; i < all_e.atk_bom.get_max(); i++)
            {
                e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
            }

            //自機の無敵状態
            /*自分のショットに当たるかどうか計算*/
            if (all_e.get_star_timer() == 0)//無敵状態では更新しない
            {
                // The enemy group reports the damage its attacks deal at the player's position,
                // and the player takes it only while the star timer is zero.
                float dam;
                dam = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);

                jiki.hit_damage(0, dam);

                if (dam > 0)
                {
                    all_e.se.play_se_bom(4);
                }

                //すれすれの当たり判定を調整
                Vector4 HS;
                // HS is a copy of the struct, so widening it leaves the player's real hit size
                // unchanged. With X multiplied by 6.5 and W set to 999, the same check measures
                // near misses, and a tenth of the result goes to add_kasuri.
                HS = jiki.get_hit_size(0);
                HS.W = 999;
                HS.X *= 6.5f;
                all_e.add_kasuri(e.hit_check(jiki.get_pos(0), HS,0) * 0.1f);
            }

            /*最初に再残っている相手に、こちらのショットが当たるか計算する*/
            for (int i = 0; i < e.get_max(); i++)
            {
                // Resist is set per member before its damage is computed.
                all_e.set_resist(e.get_resist(i));

                e.hit_damage(i, jiki.hit_check(e.get_pos(i), e.get_hit_size(i), e.get_damage()));
                e.hit_bom_damage(i, all_e.atk_bom.hit_check_damage(e.get_pos(i), e.get_hit_size(i)));

                all_e.target.set_ID_pos(e.get_id(i), e.get_pos(i));

                // A contact flag of -1 means the member has no body contact with the player.
                if (e.get_contact_flg(i) != -1)
                {
                    jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), e.get_contact_flg(i));
                }
            }

            // Reset to (1,1,1,1) so code after this does not keep the last member's resist.
            all_e.set_resist(new Vector4(1, 1, 1, 1));

            //サブショット（軌跡上に残る）についても当たり判定計算
            for (int j = 0; j < e.get_shot_type(); j++)
            {
                for (int i = 0; i < e.get_shot_max(j); i++)
                {
                    e.hit_shot_damage(j, i, jiki.hit_check(e.get_shot_pos(j, i), e.get_shot_hit_size(j, i), e.get_shot_damage(j, i)));
                }
            }

        }
    }
}
