using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace jalvaNex
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    class All_effect : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// HT_MAX sizes the hit-stop table. It is also the gauge height, the bar source width and a
        /// divisor in get_hit_type, so changing it affects all of them.
        /// </summary>
        private const int HT_MAX = 100;
        private const int W_MAX = 20;

        public ALLKEY key;
        float atk, atk_add;
        float def, def_add;
        float speed, speed_def, speed_add;
        float boost, boost_add;
        float boost_star_timer;

        private Game this_game;
        SpriteBatch spriteBatch;
        SpriteFont test_font;

        Texture2D menu_bg;
        Texture2D menu_txt;
        Texture2D cursor_tex;
        Texture2D state_bar;
        Texture2D state_gage;


        private bool jiki_flg;
        Vector3 jiki_boost;
        bool jiki_boost_flg;
        bool jiki_boost_roll_flg;
        float jiki_boost_roll_speed;
        float jiki_hit_back_timer;
        Vector3 jiki_hit_back;
        float jiki_hit_back_K;
        Vector3 jiki_move_vactor;
        Vector3 jiki_arena_warp_vector;
        Vector3 jiki_pos;
        bool boss_flg;
        float boss_HP;
        float boss_HP_MAX;
        float limit_timer;
        bool limit_flg;
        float boss_dead_timer;
        float boss_dead_over_timer;
        bool boss_dead_flg;
        float star_timer;

        float kasuri, kasuri_max = 70;
        bool kasuri_flg;

        float difficulty;
        float HP, repear_HP;
        int jiki_stock, jiki_stock_max = 4, start_jiki_stock;
        int game_over_flg;
        int credit, credit_max, start_credit;

        float stage_score;
        float score, base_score, start_score;
        float time_bonus;
        Vector4 item_score;
        float capital, start_capital, item_gage;

        bool render_flg = true;

        Vector4 resist;
        public ALL_TARGET target;
        public SOUNDEFFECT se;
        public Bom_effect_01 bom_ef;
        public Bom_effect_01_enemy bom_ef_enemy;
        public Bom_effect_02 bom_ef_2;
        public Bom_effect_02_enemy bom_ef_2_enemy;
        public Bom_effect_03 bom_ef_3;
        public Bom_effect_03_enemy bom_ef_3_enemy;
        public ATK_BOM atk_bom;
        public Item_chip item;
        public Light_effect_01 light_01;
        public TXTEFFECT tex;
        public TXTEFFECTST02 tex_st2;
        public TEXGETWEAPON tex_get_w;
        public TEXWARNING tex_warning;
        public TXTBGEFFECT tex_bg;
        public Render_target render;
        public Wave_test wave;
        public STARTTEXEFFECT st_tex;
        public Pop_effect pop;
        public INTENSIVEFFECT inte;
        public ALL_Slow slow;


        int game_mode = 1;
        int cursor_pos;
        bool ESC_flg;

        int[] jiki_weapon = new int[3];

        float item_gage_k = 1f;

        Vector4 damage_color;
        public int stage_number, stage_practice;
        public int save_replay_flg;

        Vector4[] hit_stop = new Vector4[HT_MAX];

        int[,] weapon_appar = new int[3, W_MAX];

        float hard_mode;
        public All_effect(Game game, EYE_STATE E,int Random_Seed)
            : base(game)
        {
            this_game = game;
            se = new SOUNDEFFECT(game);

            key = new ALLKEY();
            target = new ALL_TARGET();
            slow = new ALL_Slow();
            // re_set_state loads def.txt first, so that re_set can copy the loaded credit and
            // capital into start_credit and start_capital.
            re_set_state();
            re_set(E,Random_Seed);

            // Order 99 makes XNA update and draw this after components with lower order values.
            DrawOrder = 99;
            UpdateOrder = 99;
        }
        /// <summary>
        /// def.txt is read relative to the working directory. It holds three integer lines:
        /// credit_max (also the starting credit), capital and stage_number. A missing or
        /// non-integer line makes int.Parse throw.
        /// </summary>
        private void load_stage_def()
        {
            string filename="./conf/def.txt";
            StreamReader READ;
            READ = new StreamReader(filename);
            string temp;
            temp = READ.ReadLine();
            credit_max = int.Parse(temp);
            credit = credit_max;
            temp = READ.ReadLine();
            capital = int.Parse(temp);
            temp = READ.ReadLine();
            stage_number = int.Parse(temp);
            READ.Close();

        }
        public void re_set_state()
        {
            for (int i = 0; i < 3; i++)
            {
                jiki_weapon[i] = 0;
            }

            item_score = Vector4.Zero;
            score = 0;
            stage_score = 0;
            time_bonus = 0;
            load_stage_def();


            // Rows are the three weapon slots and columns are the W_MAX weapon entries; 1 marks a
            // weapon as available. Each pass clears its own row but then reassigns every fixed
            // entry. After the last pass, every row holds columns 0–2 plus the extras listed
            // below.
            for (int i = 0; i < 3; i++)
            {
                for (int h = 0; h < W_MAX; h++)
                {
                    weapon_appar[i, h] = 0;
                }
                for (int h = 0; h < 3; h++)
                {
                    weapon_appar[i, h] = 1;
                }
                    weapon_appar[0, 3] = 1;
                    weapon_appar[0, 4] = 1;
                    weapon_appar[0, 6] = 1;

                    weapon_appar[0, 12] = 1;
                    weapon_appar[0, 13] = 1;
                    weapon_appar[0, 14] = 1;
                    weapon_appar[0, 16] = 1;

                    weapon_appar[1, 3] = 1;
                    weapon_appar[1, 4] = 1;
                    weapon_appar[1, 7] = 1;
                    weapon_appar[1, 8] = 1;

                    weapon_appar[1, 12] = 1;
                    weapon_appar[1, 13] = 1;
                    weapon_appar[1, 14] = 1;
                    weapon_appar[1, 15] = 1;

                    weapon_appar[2, 3] = 1;
                    weapon_appar[2, 4] = 1;
                    weapon_appar[2, 6] = 1;

                    weapon_appar[2, 12] = 1;
                    weapon_appar[2, 13] = 1;
                    weapon_appar[2, 14] = 1;
                    weapon_appar[2, 15] = 1;
                    weapon_appar[2, 16] = 1;
                    weapon_appar[2, 17] = 1;
            }

        }
        /// <summary>
        /// x selects one unlock. Values 1–3 open the same column in every row; 4 and 5 open a
        /// different column in each row. Any other value changes nothing. Columns must stay below
        /// W_MAX.
        /// </summary>
        public void weapon_relase(int x)
        {
            if (x == 1)
            {
                weapon_appar[0, 10] = 1;
                weapon_appar[1, 10] = 1;
                weapon_appar[2, 10] = 1;
            }
            if (x == 2)
            {
                weapon_appar[0, 11] = 1;
                weapon_appar[1, 11] = 1;
                weapon_appar[2, 11] = 1;
            }
            if (x == 3)
            {
                weapon_appar[0, 5] = 1;
                weapon_appar[1, 5] = 1;
                weapon_appar[2, 5] = 1;
            }
            if (x == 4)
            {
                weapon_appar[0, 7] = 1;
                weapon_appar[1, 6] = 1;
                weapon_appar[2, 7] = 1;
            }
            if (x == 5)
            {
                weapon_appar[0, 15] = 1;
                weapon_appar[1, 16] = 1;
                weapon_appar[2, 18] = 1;
            }
        }
        public void re_set_weapon_gage()
        {
            item_gage = 1000;
        }

        public void re_set(EYE_STATE E,int Random_Seed)
        {
            save_replay_flg = 0;
            ESC_flg = false;
            game_mode = 1;

            kasuri = 0;
            kasuri_flg = false;

            item_gage = 1000;
            item_gage_k = 1;

            HP = 100;
            repear_HP = 0;
            jiki_stock = jiki_stock_max;

            star_timer = 0;
            stage_score = 0;
            jiki_flg = false;
            jiki_pos = Vector3.Zero;
            jiki_boost = Vector3.Zero;
            jiki_boost_flg = false;
            jiki_boost_roll_flg = false;
            jiki_boost_roll_speed = 0;
            jiki_arena_warp_vector = Vector3.Zero;


            game_over_flg = 0;

            atk = 1;
            atk_add = 0;
            def = 1;
            def_add = 0;
            speed = 0.275f;
            speed_def = speed;
            speed_add = 0;
            boost = 1;
            boost_add = 0;
            boost_star_timer = 0f;
            resist = Vector4.One;


            class_set(E, Random_Seed);

            time_bonus = 0;
            start_score = score;
            start_capital = capital;
            start_jiki_stock = jiki_stock;
            start_credit = credit;

            target.re_start();
            se.re_set();
            slow.reset_slow();
        }
        /// <summary>
        /// Every call builds and registers a new set of effect components, all sharing slow and the
        /// same Random_Seed. dispose_set reaches only the set these fields currently reference.
        /// </summary>
        public void class_set(EYE_STATE E,int Random_Seed)
        {
            jiki_hit_back_timer = 0;
            jiki_hit_back = Vector3.Zero;
            jiki_hit_back_K = 0;
            jiki_move_vactor = Vector3.Zero;
            damage_color = Vector4.Zero;
            boss_flg = false;
            boss_HP = 0;
            boss_HP_MAX = 50000;
            boss_dead_timer = 0;
            boss_dead_over_timer = 0;
            boss_dead_flg = false;
            base_score = 0;
            


            limit_timer = 0;
            limit_flg = false;

            for (int i = 0; i < HT_MAX; i++)
            {
                hit_stop[i] = Vector4.Zero;
            }

            bom_ef = new Bom_effect_01(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef);

            bom_ef_enemy = new Bom_effect_01_enemy(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef_enemy);

            bom_ef_2 = new Bom_effect_02(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef_2);

            bom_ef_2_enemy = new Bom_effect_02_enemy(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef_2_enemy);

            bom_ef_3 = new Bom_effect_03(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef_3);

            bom_ef_3_enemy = new Bom_effect_03_enemy(this_game, E,slow,Random_Seed);
            this_game.Components.Add(bom_ef_3_enemy);

            atk_bom = new ATK_BOM(this_game, E,slow,Random_Seed);
            this_game.Components.Add(atk_bom);

            item = new Item_chip(this_game, E,Random_Seed);
            this_game.Components.Add(item);

            light_01 = new Light_effect_01(this_game, E,Random_Seed);
            this_game.Components.Add(light_01);

            tex = new TXTEFFECT(this_game, E,Random_Seed);
            this_game.Components.Add(tex);

            tex_bg = new TXTBGEFFECT(this_game, E,Random_Seed);
            this_game.Components.Add(tex_bg);

            tex_st2 = new TXTEFFECTST02(this_game, E,slow,Random_Seed);
            this_game.Components.Add(tex_st2);

            tex_get_w = new TEXGETWEAPON(this_game, E,Random_Seed);
            this_game.Components.Add(tex_get_w);

            tex_warning = new TEXWARNING(this_game, E,Random_Seed);
            this_game.Components.Add(tex_warning);

            render = new Render_target(this_game, E,Random_Seed);
            this_game.Components.Add(render);

            wave = new Wave_test(this_game, E,slow,Random_Seed);
            this_game.Components.Add(wave);

            st_tex = new STARTTEXEFFECT(this_game, E,Random_Seed);
            this_game.Components.Add(st_tex);

            pop = new Pop_effect(this_game, E,slow,Random_Seed);
            this_game.Components.Add(pop);

            inte = new INTENSIVEFFECT(this_game, E,Random_Seed);
            this_game.Components.Add(inte);
        }

        public void dispose_set()
        {
            bom_ef.Dispose();
            bom_ef_enemy.Dispose();
            bom_ef_2.Dispose();
            bom_ef_2_enemy.Dispose();
            bom_ef_3.Dispose();
            bom_ef_3_enemy.Dispose();
            atk_bom.Dispose();
            item.Dispose();
            light_01.Dispose();
            tex.Dispose();
            tex_bg.Dispose();
            tex_st2.Dispose();
            tex_get_w.Dispose();
            tex_warning.Dispose();
            wave.Dispose();
            st_tex.Dispose();
            pop.Dispose();
            inte.Dispose();
            render.Dispose();
        }

        /// <summary>
        /// se is not part of dispose_set, so it is released only here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            se.Dispose();
            dispose_set();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            test_font = this_game.Content.Load<SpriteFont>("SpriteFont3");

            state_bar = this_game.Content.Load<Texture2D>("TEX/state_bar");
            state_gage = this_game.Content.Load<Texture2D>("TEX/state_gage");
            menu_bg = this_game.Content.Load<Texture2D>("TEX/stop_menu");
            menu_txt = this_game.Content.Load<Texture2D>("TEX/stop_menu_text");
            cursor_tex = this_game.Content.Load<Texture2D>("TEX/start_menu");
        }

        //各種増減 set get関数------------------
        public Vector4 get_damage_color()
        {
            return damage_color;
        }

        public void set_damage_color(Vector4 COL)
        {
            damage_color = COL;
        }
        /// <summary>
        /// Only W is capped, at 0.25; X, Y and Z can keep growing.
        /// </summary>
        public void add_damage_color(Vector4 COL)
        {
            damage_color += COL;
            if (damage_color.W > 0.25f)
            {
                damage_color.W = 0.25f;
            }
        }
        public void set_boss_flg(bool F)
        {
            boss_flg = F;
        }
        public void set_boss_HP(float h)
        {
            boss_HP = h;
        }
        public void set_boss_HP_MAX(float h)
        {
            boss_HP_MAX = h;
        }
        public void set_jiki_stock(int s)
        {
            jiki_stock = s;
        }
        public int get_jiki_stock()
        {
            return jiki_stock;
        }
        public int get_jiki_stock_max()
        {
            return jiki_stock_max;
        }
        public void set_game_over_flg(int x)
        {
            game_over_flg = x;
        }
        public int get_game_over()
        {
            return game_over_flg;
        }
        public void set_credit(int x)
        {
            credit = x;
        }
        public int get_credit()
        {
            return credit;
        }
        public int get_credit_max()
        {
            return credit_max;
        }
        public int get_start_jiki_stock()
        {
            return start_jiki_stock;
        }
        public int get_start_credit()
        {
            return start_credit;
        }
        public void set_start_stock_credit(int st, int cre)
        {
            jiki_stock = st;
            start_jiki_stock = st;
            credit = cre;
            start_credit = cre;
        }
        public int get_jiki_weapon(int i)
        {
            return jiki_weapon[i];
        }
        public void set_jiki_weapon(int i, int x)
        {
            jiki_weapon[i] = x;
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        public void set_limit_flg(bool F)
        {
            limit_flg = F;
        }
        public void set_boss_dead_timer(float dt)
        {
            boss_dead_timer = dt;
        }
        public bool get_boss_dead_flg()
        {
            return boss_dead_flg;
        }
        public float get_cap()
        {
            return capital;
        }
        public void cap_update(float cost)
        {
            capital -= cost;
        }
        public void set_start_score_cap(float sc, float cap)
        {
            score = sc;
            start_score = sc;
            capital = cap;
            start_capital = cap;
        }
        public float get_start_score()
        {
            return start_score;
        }
        public float get_start_cap()
        {
            return start_capital;
        }

        public void add_hit_back(Vector3 V, float K)
        {
            // A new push is accepted only after the previous push's 20-update timer has run out.
            // It adds to whatever is left of the old push instead of replacing it.
            if (jiki_hit_back_timer == 0)
            {
                jiki_hit_back += V;
                jiki_hit_back_K = K;
                jiki_hit_back_timer = 20;
            }
        }
        public Vector3 get_hit_back()
        {
            return jiki_hit_back;
        }
        public void add_jiki_move_vect(Vector3 V)
        {
            jiki_move_vactor += V;
        }
        public Vector3 get_jiki_move_vect()
        {
            Vector3 V;
            V = jiki_move_vactor;
            return V;
        }
        public void set_HP(float hp)
        {
            HP = hp;
        }

        public void add_item_score(Vector4 col)
        {
            item_score += col;
        }
        public void add_score(float sc)
        {
            // The stock multiplier is 1 - (9 - stock²)/10. Stock 4 gives 1.7, 3 gives 1.0, 2 gives
            // 0.5, 1 gives 0.2 and 0 gives 0.1.
            sc = sc * (1f - (9 - jiki_stock * jiki_stock) * 0.1f);
            // The credit multiplier runs from 0.5 with no credits left up to 0.5 + 0.5 × (1 +
            // hard_mode) with all credits, so hard_mode 1 and full credits give 1.5. The 0.5f
            // factor comes first, so the division is done in float. credit_max must not be zero.
            sc = sc * (0.5f + (0.5f * credit / credit_max * (1f + hard_mode)));
            stage_score += sc;

        }
        public float get_score()
        {
            return score;
        }
        public float get_stage_score()
        {
            return stage_score;
        }

        public bool get_jiki_flg()
        {
            return jiki_flg;
        }
        public void set_jiki_flg(bool F)
        {
            jiki_flg = F;
        }
        public void set_star_timer(float t)
        {
            star_timer = t;
        }
        public float get_star_timer()
        {
            // Reports 1 when jiki_flg is false or while boost_star_timer is running, so callers
            // see a non-zero timer in those cases.
            if (!jiki_flg)
            {
                return 1f;
            }
            if (boost_star_timer > 0)
            {
                return 1;
            }
            return star_timer;
        }
        public void star_timer_update()
        {
            star_timer--;
            if (star_timer < 0)
            {
                star_timer = 0;
            }
            boost_star_timer--;
            if (boost_star_timer < 0)
            {
                boost_star_timer = 0;
            }
        }
        public void set_boost_star_timer(float x)
        {
            boost_star_timer = x;
        }
        public void add_kasuri(float k)
        {
            // A graze adds 2 at most once per update, however many times this is called; Update
            // clears kasuri_flg. A zero or negative k only re-clamps the gauge to 0..70.
            if (k > 0)
            {
                if (!kasuri_flg)
                {
                    kasuri += 2;
                }
                kasuri_flg = true;
            }
            if (kasuri > kasuri_max)
            {
                kasuri = kasuri_max;
            }
            if (kasuri < 0)
            {
                kasuri = 0;
            }
        }
        public float get_kasuri()
        {
            return kasuri;
        }
        public float get_kasuri_k()
        {
            // Fraction of kasuri_max (70); for example, 35 gives 0.5.
            return kasuri / kasuri_max;
        }
        public float get_dif()
        {
            return difficulty;
        }
        public void set_dif(float dif)
        {
            difficulty = dif;
        }
        public float get_item_gage()
        {
            return item_gage;
        }
        public bool item_cost(float cst)
        {
            // The comparison truncates both sides. A gauge of 49.9 can pay 49.5, leaving 0.4, but
            // cannot pay 50. On failure the gauge is untouched. A negative cost refills the gauge,
            // capped at 1000.
            if ((int)item_gage >= (int)cst)
            {
                item_gage -= cst;
                if (item_gage < 0)
                {
                    item_gage = 0;
                }
                if (item_gage > 1000)
                {
                    item_gage = 1000;
                }
                return true;
            }
            return false;
        }
        public void set_jiki_boost(Vector3 BS)
        {
            jiki_boost = BS;
        }
        public Vector3 get_jiki_boost()
        {
            return jiki_boost;
        }
        public void set_jiki_boost_flg(bool F)
        {
            jiki_boost_flg = F;
        }
        public bool get_jiki_boost_flg()
        {
            return jiki_boost_flg;
        }
        public void set_jiki_boost_roll_flg(bool F)
        {
            jiki_boost_roll_flg = F;
        }
        public bool get_jiki_boost_roll_flg()
        {
            return jiki_boost_roll_flg;
        }
        public void set_jiki_boost_roll_speed(float x)
        {
            jiki_boost_roll_speed = x;
        }
        public float get_jiki_boost_roll_speed()
        {
            return jiki_boost_roll_speed;
        }


        public bool get_render_flg()
        {
            return render_flg;
        }
        public int get_weapon_appear(int i, int f)
        {
            return weapon_appar[i, f];
        }
        public void set_weapon_appear(int i, int f, int x)
        {
            weapon_appar[i, f] = x;
        }


        public void set_jiki_arena_warp_vector(Vector3 P)
        {
            jiki_arena_warp_vector = P;
        }
        /// <summary>
        /// Read-once: the vector is cleared when read, so a second caller in the same update gets
        /// zero.
        /// </summary>
        public Vector3 get_jiki_arena_warp_vector()
        {
            Vector3 V = jiki_arena_warp_vector;
            jiki_arena_warp_vector = Vector3.Zero;
            return V;
        }

        /// <summary>
        /// Changing mode puts the cursor back on the first row. game_mode -1 makes Draw show the
        /// pause menu.
        /// </summary>
        public void set_game_mode(int x)
        {
            if (game_mode != x)
            {
                cursor_pos = 0;
            }
            game_mode = x;
        }
        /// <summary>
        /// Moves the cursor by x rather than setting it. It is clamped to 0..2, matching the three
        /// rows drawn in draw_stop_menu.
        /// </summary>
        public void set_cursor_pos(int x)
        {
            cursor_pos += x;
            if (cursor_pos < 0)
            {
                cursor_pos = 0;
            }
            if (cursor_pos > 2)
            {
                cursor_pos = 2;
            }

        }
        public int get_cursor_pos()
        {
            return cursor_pos;
        }
        public void set_ESC_flg(bool F)
        {
            ESC_flg = F;
        }
        public bool get_ESC_flg()
        {
            return ESC_flg;
        }
        public Vector4 get_resist()
        {
            return resist;
        }
        public void set_resist(Vector4 K)
        {
            // hard_mode scales the values passed in, not the stored ones. hard_mode 1 turns
            // (1,1,1,1) into (0.7,1.2,0.9,1), and W is never scaled. Passing get_resist() back in
            // compounds the scaling.
            K.X = K.X * (1 - 0.3f * get_hard());
            K.Y = K.Y * (1 + 0.2f * get_hard());
            K.Z = K.Z * (1 - 0.1f * get_hard());
            resist = K;
        }

        public float get_atk()
        {
            return atk;
        }
        /// <summary>
        /// Despite the name, set_atk, set_def, set_boost and the *_add setters add to the current
        /// value. Only set_speed replaces it.
        /// </summary>
        public void set_atk(float x)
        {
            atk += x;
        }
        public float get_atk_add()
        {
            return atk_add;
        }
        public void set_atk_add(float x)
        {
            atk_add += x;
        }
        public float get_def()
        {
            return def;
        }
        public void set_def(float x)
        {
            def += x;
        }
        public float get_def_add()
        {
            return def_add;
        }
        public void set_def_add(float x)
        {
            def_add += x;
        }
        public float get_speed()
        {
            return speed;
        }
        public void set_speed(float x)
        {
            speed = x;
        }
        public float get_speed_add()
        {
            return speed_add;
        }
        public void set_speed_add(float x)
        {
            speed_add += x;
        }
        public float get_boost()
        {
            return boost;
        }
        public void set_boost(float x)
        {
            boost += x;
        }
        public float get_boost_add()
        {
            return boost_add;
        }
        public void set_boost_add(float x)
        {
            boost_add += x;
        }
        /// <summary>
        /// Clears only the *_add bonuses. atk, def, speed and boost keep their values.
        /// </summary>
        public void void_add_state()
        {
            atk_add = 0;
            def_add = 0;
            speed_add = 0;
            boost_add = 0;
        }
        public void set_gage_k(float x)
        {
            item_gage_k = x;
        }

        /// <summary>
        /// True only while the stock equals jiki_stock_max (4). set_start_stock_credit can start a
        /// stage below that.
        /// </summary>
        public bool get_no_miss_flg()
        {
            if (jiki_stock == jiki_stock_max)
            {
                return true;
            }
            return false;
        }
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }
        public Vector3 get_jiki_pos()
        {
            return jiki_pos;
        }
        public float get_jiki_HP()
        {
            return HP;
        }
        public void set_repear_HP(float x)
        {
            repear_HP += x;
        }
        /// <summary>
        /// Same read-once pattern: the accumulated repair amount is handed out once and then reset.
        /// </summary>
        public float get_repear_HP()
        {
            float x = repear_HP;
            repear_HP = 0;
            return x;
        }


        public override void Update(GameTime gameTime)
        {

            item.difficulty = difficulty;
            Vector4 item_score_get = item.score_update();

            // The stage number maps to a capital weight n. Stages 1–6 give 2.5, 2, 4, 5, 7 and 12;
            // other stages use their own number. Anything above 10 then loses 10, so stage 6 ends
            // at 2.
            float n = stage_number;
            if (n == 1)
            {
                n = 2.5f;
            }
            else if (n == 2)
            {
                n = 2f;
            }
            else if (n == 3)
            {
                n = 4;
            }
            else if (n == 4)
            {
                n = 5f;
            }
            else if (n == 5)
            {
                n = 7f;
            }
            else if (n == 6)
            {
                n = 12f;
            }
            if (n > 10)
            {
                n -= 10;
            }
            // Example for stage 1 with hard_mode 0: each unit of collected length adds 1.2 + 0.5 ×
            // 2.5 = 2.45 capital. hard_mode 1 raises that by 20%.
            capital += item_score_get.Length() * (1.2f + (0.5f * n)) * (1f + hard_mode * 0.2f);
            item_score += item_score_get;

            // Each unit of hard_mode lowers gauge gain by 20%, so at hard_mode 5 the gain is zero.
            item_gage += item_score_get.Length() * item_gage_k * (1f - hard_mode * 0.2f);
            if (limit_flg)
            {
                if (limit_timer < 0)
                {
                    // Once the time limit has run out, the gauge still fills by 4 × item_gage_k
                    // per update.
                    item_gage += 4 * item_gage_k;
                }
            }

            // Only the upper bound is enforced here. item_cost keeps the gauge from going below
            // zero.
            if (item_gage > 1000)
            {
                item_gage = 1000;
            }

            // Knockback shrinks by jiki_hit_back_K on each update. K = 0.9 leaves about 12% after
            // the 20-update lockout.
            jiki_hit_back *= jiki_hit_back_K;
            jiki_hit_back_timer--;
            if (jiki_hit_back_timer < 0)
            {
                jiki_hit_back_timer = 0;
            }
            jiki_move_vactor *= 0.9f;

            // The graze gauge drains by 1 per update. It loses another 0.5% when nothing was
            // grazed since the last update, and the flag is then cleared for the next update.
            if (kasuri > 0)
            {
                kasuri--;
                if (!kasuri_flg)
                {
                    kasuri *= 0.995f;
                }
            }
            else
            {
                kasuri = 0;
            }
            kasuri_flg = false;


            // With only W set at its 0.25 cap, fading by 5% per update drops the length below 0.1
            // after 18 updates, and the colour then snaps to zero.
            damage_color *= 0.95f;
            if (damage_color.Length() < 0.1f)
            {
                damage_color = Vector4.Zero;
            }

            math_score();
        }
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.Additive);

            for (int i = 0; i < 2; i++)
            {
                float Ex = 0.5f;
                float x = 5;
                float y = 170;
                Vector4 col = new Vector4(0.4f, 0.4f, 0.4f, 0f);
                float get_gage = 0;

                if (i == 0)
                {
                    col.Z += 1;
                    get_gage = HP;
                }
                if (i == 1)
                {
                    col.Y += 1;
                    // Both gauges map to 0..100 pixels of source width: HP directly, and item_gage
                    // (0..1000) scaled by 0.1.
                    get_gage = item_gage * 0.1f;
                }

                
                // Keeps the source rectangle width from going negative.
                if(get_gage<0){get_gage = 0;}
                // The colour blends from red when empty to (0.4, 0.4, 1.4) or (0.4, 1.4, 0.4) when
                // full; components above 1 saturate. Half-full HP gives (0.7, 0.2, 0.7).
                col *= get_gage / 100;
                col.X += (100 - get_gage) / 100;
                col.W = 1f;


                // Rows are HT_MAX × Ex = 50 pixels apart. Texture row 200 × i picks each gauge's
                // strip.
                spriteBatch.Draw(
                    state_gage,
                    new Vector2(x, y + i * HT_MAX * Ex),
                    new Rectangle(0, 200 * i, (int)get_gage, HT_MAX),
                    new Color(col),
                    MathHelper.ToRadians(0),
                    new Vector2(0, 0),
                    new Vector2(Ex * 1.5f, Ex),
                    SpriteEffects.None,
                    0
                    );
            }

            spriteBatch.End();

            // The frame is drawn with alpha blending after the additive fill, so it sits on top.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            for (int i = 0; i < 2; i++)
            {
                float Ex = 0.5f;
                float x = 5;
                float y = 170;

                spriteBatch.Draw(
                    state_bar,
                    new Vector2(x, y + i * HT_MAX * Ex),
                    new Rectangle(0, 200 * i, HT_MAX, HT_MAX),
                    new Color(new Vector4(1f, 1f, 1f, 1f)),
                    MathHelper.ToRadians(0),
                    new Vector2(0, 0),
                    new Vector2(Ex * 1.5f, Ex),
                    SpriteEffects.None,
                    0
                    );
            }
            spriteBatch.End();

            if (limit_flg)
            {
                float Ex = 0.5f;
                float x = 540;
                float y = 65;

                spriteBatch.Begin(SpriteBlendMode.Additive);
                Vector4 col = new Vector4(0.4f, 0.4f, 0.4f, 0f);
                float get_gage = 0;

                col.Z += 1;
                // boss_HP_MAX must be non-zero; class_set starts it at 50000. Row 100 of both
                // textures holds the boss strip.
                get_gage = boss_HP / boss_HP_MAX * 100;


                if (get_gage < 0) { get_gage = 0; }
                col *= get_gage / 100;
                col.X += (100 - get_gage) / 100;
                col.W = 1f;


                spriteBatch.Draw(
                    state_gage,
                    new Vector2(x, y),
                    new Rectangle(0, 100, (int)get_gage, HT_MAX),
                    new Color(col),
                    MathHelper.ToRadians(0),
                    new Vector2(0, 0),
                    new Vector2(Ex * 1.5f, Ex),
                    SpriteEffects.None,
                    0
                    );

                spriteBatch.End();

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                spriteBatch.Draw(
                    state_bar,
                    new Vector2(x, y),
                    new Rectangle(0, 100, HT_MAX, HT_MAX),
                    new Color(new Vector4(1f, 1f, 1f, 1f)),
                    MathHelper.ToRadians(0),
                    new Vector2(0, 0),
                    new Vector2(Ex * 1.5f, Ex),
                    SpriteEffects.None,
                    0
                    );
                spriteBatch.End();
            }



            spriteBatch.Begin();
            spriteBatch.DrawString(
                test_font,
                "\nSCORE   :" + (int)score +
                "\nST_SCORE:" + (int)stage_score +
                "\nCAPITAL :" + (int)capital +
                "\nSTOCK:" + jiki_stock +
                "\nCREDIT:" + credit +

                "\n\nHP:" + (int)HP +
                "\nSP:" + (int)(item_gage * 0.1f) + "%"

               ,
                new Vector2(5, 20),
                Color.White
                );

            if (limit_flg)
            {
                // limit_timer 600 shows as 10.00 (6000 / 6 × 0.01). Below zero the text turns red.
                float disp_limit = (int)(limit_timer * 10f) / 6f;
                disp_limit = disp_limit * 0.01f;

                Vector4 col = new Vector4(1, 1, 1, 1);
                if (disp_limit < 0)
                {
                    col = new Vector4(1, 0, 0, 1);
                }

                spriteBatch.DrawString(
                    test_font,
                    "\nLIMIT: " + disp_limit.ToString("f2") ,
                    new Vector2(500, 30),
                    new Color(col)
                    );
            }

            if (boss_dead_timer > 0)
            {
                float x = 200;
                float y = 100;
                float line_space = 40;
                float a = 0;


                // The three tally rows fade in one after another, each over 100 updates, starting
                // at boss_dead_timer 100, 200 and 300. math_score starts counting the total at
                // 300.
                a = (boss_dead_timer-100) / 100f;
                if (a < 0) { a = 0; }
                spriteBatch.DrawString(
                    test_font,
                    "\nBASE_SCOARE  : " + (int)base_score,
                    new Vector2(x, y),
                    new Color(new Vector4(1f, 1f, 1f, a))
                    );
                y += line_space;

                a = (boss_dead_timer - 200) / 100f;
                if (a < 0) { a = 0; }
                spriteBatch.DrawString(
                    test_font,
                    "\nTIME         : x" + (int)time_bonus + "%",
                    new Vector2(x, y),
                    new Color(new Vector4(1f, 1f, 1f, a))
                    );
                y += line_space;

                a = (boss_dead_timer - 300) / 100f;
                if (a < 0) { a = 0; }
                spriteBatch.DrawString(
                    test_font,
                    "\nTOTAL_SCOARE : " + (int)stage_score,
                    new Vector2(x, y),
                    new Color(new Vector4(1f, 1f, 1f, a))
                    );
                y += line_space;


            }

            spriteBatch.End();

            if (game_mode == -1)
            {
                draw_stop_menu();
            }
        }
        private void draw_stop_menu()
        {
            // Centred on a 640 × 480 screen: a dimmed backdrop, then an additive copy at 95%
            // scale, then the menu text.
            float Ex = 1f;
            float a = 0.8f;
            float col = 0.2f;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            spriteBatch.Draw(
                menu_bg,
                new Vector2(640f / 2f, 480f / 2f),
                new Rectangle(0, 0, 500, 300),
                new Color(new Vector4(col, col, col, a)),
                MathHelper.ToRadians(0),
                new Vector2(500 / 2, 300 / 2),
                new Vector2(Ex, Ex),
                SpriteEffects.None,
                0
                );
            spriteBatch.End();

            spriteBatch.Begin(SpriteBlendMode.Additive);

            Ex = 0.95f;
            col = 0.5f;

            spriteBatch.Draw(
                menu_bg,
                new Vector2(640f / 2f, 480f / 2f),
                new Rectangle(0, 0, 500, 300),
                new Color(new Vector4(col, col, col, a)),
                MathHelper.ToRadians(0),
                new Vector2(500 / 2, 300 / 2),
                new Vector2(Ex, Ex),
                SpriteEffects.None,
                0
                );
            spriteBatch.End();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Ex = 0.95f;
            col = 1;
            a = 1;

            spriteBatch.Draw(
                menu_txt,
                new Vector2(640f / 2f, 480f / 2f),
                new Rectangle(0, 0, 500, 300),
                new Color(new Vector4(col, col, col, a)),
                MathHelper.ToRadians(0),
                new Vector2(500 / 2, 300 / 2),
                new Vector2(Ex, Ex),
                SpriteEffects.None,
                0
                );


            // Cursor rows are 50 pixels apart, starting from y 240, one for each cursor_pos value
            // 0..2.
            spriteBatch.Draw(
                cursor_tex,
                new Vector2(140, 240 + cursor_pos * 50),
                new Rectangle(0, 0, 400, HT_MAX),
                new Color(new Vector4(1, 1, 1, a)),
                MathHelper.ToRadians(0),
                new Vector2(50, 50),
                0.5f,
                SpriteEffects.None,
                0
                );

            spriteBatch.End();
        }
        public void math_score()
        {
            if (boss_dead_timer > 0)
            {
                // base_score is captured only on the call where boss_dead_timer is exactly 1. A
                // timer that skips 1 leaves the base_score that class_set set.
                if (boss_dead_timer == 1)
                {
                    base_score = stage_score;
                }
                // This uses the same scale as the LIMIT display. limit_timer 600 gives 1000 → 10 →
                // time_bonus 110 (percent). A negative limit gives less than 100.
                time_bonus = (int)(limit_timer * 10 / 6f);
                time_bonus = time_bonus * 0.01f;
                time_bonus += 100;

                float x = base_score * (time_bonus * 0.01f);
                // After 300, the total moves from base_score toward x by 1% of (x - base_score)
                // per call, which takes about 100 calls, and then snaps to x. After 120 more calls
                // boss_dead_flg is set.
                if (boss_dead_timer > 300)
                {
                    if (time_bonus >= 100 && stage_score < x)
                    {
                        stage_score += (x - base_score) * 0.01f;
                    }
                    else if (time_bonus < 100 && stage_score > x)
                    {
                        stage_score += (x - base_score) * 0.01f;
                    }
                    else
                    {
                        stage_score = (x);
                        boss_dead_over_timer++;
                        if (boss_dead_over_timer > 120)
                        {
                            boss_dead_flg = true;
                        }
                    }
                }
            }
            // score is always rebuilt from the stage's start value, so stage_score is the only
            // running total within a stage.
            score = start_score + stage_score;
        }
        public float get_hit_type(int x, float ht)
        {
            float temp = 0;
            if (x == 0)
            {
                // ht packs three fields into decimal digits. For ht = 12345, x = 0 gives 1, the
                // ten-thousands and above, by integer division.
                temp = (int)ht / 10000;
                return temp;
            }
            if (x == 1)
            {
                float temp2 = ht;
                // x = 1 reads the thousands and hundreds digits as one two-digit number: 12345 →
                // 2345 → 2 × 10 + 345 / 100 = 23. The divisor here is HT_MAX, so changing that
                // constant changes this decoding.
                temp2 = (int)temp2 % 10000;
                temp = ((int)temp2 / 1000 * 10);
                temp2 = (int)temp2 % 1000;
                temp += ((int)temp2 / HT_MAX);
                return temp;
            }
            if (x == 2)
            {
                float temp2 = ht;
                // x = 2 turns the last two digits into a fraction: 12345 → 45 → 0.45. Any other x
                // returns 0.
                temp2 = (int)(temp2 % 100);
                temp = temp2 * 0.01f;
                return temp;
            }

            return 0;

        }
        /// <summary>
        /// In each entry, X is the slowdown subtracted from 1, Y is the factor applied to X on each
        /// update, and Z is the number of updates left. The entry goes into the first slot with Z
        /// below 1, and setting i to HT_MAX ends the search. When all 100 slots are busy, the entry
        /// is dropped.
        /// </summary>
        public void set_hit_stop(Vector4 HTS)
        {
            for (int i = 0; i < HT_MAX; i++)
            {
                if (hit_stop[i].Z < 1)
                {
                    hit_stop[i] = HTS;
                    i = HT_MAX;
                }
            }

        }
        public void hit_stop_update()
        {
            // The slow timers advance once per call, together with the hit stops.
            slow_update();

            for (int i = 0; i < HT_MAX; i++)
            {
                // A slot whose Z has just reached 0 still counts in get_hit_stop until the next
                // update clears it. For example, X=0.5, Y=0.8, Z=2 subtracts 0.5, then 0.4, then
                // 0.32, and is then cleared.
                if (hit_stop[i].Z >= 1)
                {
                    hit_stop[i].X *= hit_stop[i].Y;
                    hit_stop[i].Z--;
                }
                else
                {
                    hit_stop[i] = Vector4.Zero;
                }
            }
        }
        public float get_hit_stop()
        {
            float htx = 1;
            for (int i = 0; i < HT_MAX; i++)
            {
                htx -= hit_stop[i].X;
            }

            // Overlapping stops add up, so the factor is floored at 0.05 and time never stops
            // completely.
            if (htx < 0.05f)
            {
                return 0.05f;
            }
            return htx;
        }


        public float get_hard()
        {
            return hard_mode;
        }
        public void set_hard(float x)
        {
            hard_mode = x;
        }
        public bool get_slow(int x)
        {
            return slow.get_slow(x);
        }

        public void set_slow(int x, int t, int k)
        {
            slow.set_slow(x, t, k);
        }
        private void slow_update()
        {
            slow.slow_update();
        }
        /// <summary>
        /// Returns the unsigned angle between R.Z and the target direction, measured the shorter
        /// way, in 0..180. For example, rd 10 and R.Z 350 give 20.
        /// </summary>
        public float homing_get_roll(Vector3 P, Vector3 R, Vector3 TP, float drv)
        {
            float rd=0;
            Vector3 vector;
            vector = TP - P;
            // After this nudge the next test always passes, so rd is always computed.
            if (vector.X == 0)
            {
                vector.X += 0.05f;
            }
            if (vector.X != 0)
            {
                // rd is the direction to the target in degrees, in [0, 360), with straight +Y as 0
                // and angles growing toward -X.
                rd = MathHelper.ToDegrees((float)Math.Atan2(vector.Y, vector.X)) - 90;
                if (rd < 0)
                {
                    rd = 360 + rd;
                }
            }

            // Brings R.Z into 0..360 so it can be compared with rd.
            while (R.Z > 360)
            {
                R.Z -= 360;
            }
            while (R.Z < 0)
            {
                R.Z += 360;
            }
            float kaku = rd - R.Z;
            if (kaku > 180)
            {
                R.Z += 360;
            }
            if (kaku < -180)
            {
                R.Z -= 360;
            }
            float kakudo = rd - R.Z;
            if (kakudo < 0)
            {
                kakudo *= -1;
            }

            return kakudo;
        }
        public Vector3 homing(Vector3 P, Vector3 R, Vector3 TP, float drv)
        {
            float rd = 0;
            Vector3 vector;
            vector = TP - P;
            if (vector.X == 0)
            {
                vector.X += 0.05f;
            }
            if (vector.X != 0)
            {
                rd = MathHelper.ToDegrees((float)Math.Atan2(vector.Y, vector.X)) - 90;
                if (rd < 0)
                {
                    rd = 360 + rd;
                }
            }

            while (R.Z > 360)
            {
                R.Z -= 360;
            }
            while (R.Z < 0)
            {
                R.Z += 360;
            }
            // Turns R.Z by drv toward rd along the shorter side. When R.Z is within drv of rd on
            // one side, the opposite test undoes the step and R.Z stays put. An rd of exactly 0
            // matches no branch, so R.Z is unchanged. The returned R.Z is not wrapped again.
            if (rd > 0 && rd <= 90)
            {
                if (R.Z > rd && R.Z < 180 + rd)
                {
                    R.Z -= drv;
                }
                if (R.Z > 180 + rd)
                {
                    R.Z += drv;
                }
                if (R.Z < rd)
                {
                    R.Z += drv;
                }
            }

            if (rd > 90 && rd <= 180)
            {
                if (R.Z > rd && R.Z < 180 + rd)
                {
                    R.Z -= drv;
                }
                if (R.Z > 180 + rd)
                {
                    R.Z += drv;
                }
                if (R.Z < rd)
                {
                    R.Z += drv;
                }
            }


            if (rd > 180 && rd <= 270)
            {
                if (R.Z < rd && R.Z > rd - 180)
                {
                    R.Z += drv;
                }
                if (R.Z < rd - 180)
                {
                    R.Z -= drv;
                }
                if (R.Z > rd)
                {
                    R.Z -= drv;
                }
            }
            if (rd > 270 && rd <= 360)
            {
                if (R.Z < rd && R.Z > rd - 180)
                {
                    R.Z += drv;
                }
                if (R.Z < rd - 180)
                {
                    R.Z -= drv;
                }
                if (R.Z > rd)
                {
                    R.Z -= drv;
                }
            }
            return R;

        }
        /// <summary>
        /// Snaps R.Z straight to the target direction instead of turning by drv.
        /// </summary>
        public Vector3 homing_EX(Vector3 P, Vector3 R, Vector3 TP, float drv)
        {
            float rd = 0;
            Vector3 vector;
            vector = TP - P;
            if (vector.X == 0)
            {
                vector.X += 0.05f;
            }
            if (vector.X != 0)
            {
                rd = MathHelper.ToDegrees((float)Math.Atan2(vector.Y, vector.X)) - 90;
                if (rd < 0)
                {
                    rd = 360 + rd;
                }
            }
            return new Vector3(R.X,R.Y,rd);

        }
    }
}
