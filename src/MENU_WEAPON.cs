/*
 * Runs a weapon selection screen for three slots, each holding up to 20 entries with a price and a
 * state (0 not developed, 1 developed, 2 equipped). Update fades the screen in, waits 40 frames,
 * then sends input either to main_update or, while the overlay is open, to sub_update. main_update
 * moves a cursor over the three slot rows and a final confirm row, steps the shown entry of a slot
 * in price order, and buys or equips it. weapon[] holds the entry shown per slot and is shared by
 * input, drawing and the MODEL_VIEW component, where each entry uses model id entry + slot * 20.
 * Both exits set flg to 1 and next_menu_type to 99: the confirm row registers equipped entries,
 * and the overlay's first option registers shown entries and sets stage_practice.
 */
using jalvaNex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace jalvaNex
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    class MENU_WEAPON : jalvaNex.MENU_BASE
    {
        const int T_MAX = 20;//一つの武器タイプのmax個数
        /// <summary>
        /// Number of entries per slot; it sizes the per-entry arrays and the price sort, and
        /// matches the literal 20 used to space model ids between slots.
        /// </summary>
        const int W_MAX = 20;


        //******************************************
        //左側武器表示
        //******************************************
        Texture2D tex; //背景テクスチャ名
        Texture2D tex2; //背景テクスチャ名

        /// <summary>
        /// Indexed by entry number, so weapon[slot] picks the picture directly; only the indices
        /// loaded in LoadContent are filled.
        /// </summary>
        Texture2D[] tex_arm = new Texture2D[W_MAX];//画像格納名
        Texture2D[] tex_gun = new Texture2D[W_MAX];//画像格納名
        Texture2D[] tex_pod = new Texture2D[W_MAX];//画像格納名

        //台座
        Texture2D tex_base; //背景テクスチャ名
        Texture2D tex_base_sub;//背景テクスチャ名


        SpriteFont font;
        //******************************************
        //右側メニュー表示
        //******************************************
        Texture2D menu_tex;
        
        //******************************************
        //サブメニュー
        //******************************************
        Texture2D sub_menu;
        Texture2D sub_menu_txt;

        //コスト計測
        Texture2D tex_cost;
        Texture2D tex_set;
        Texture2D tex_maked;
        Texture2D tex_make;

        /// <summary>
        /// 3D preview of the shown entries, one model id per entry, with slot s using ids s*20 to
        /// s*20+19.
        /// </summary>
        MODEL_VIEW model;

        /// <summary>
        /// Values 0 to 2 select a slot row (gun, arm, pod, matching the textures drawn for each); 3
        /// is the confirm row.
        /// </summary>
        int cursor;
        /// <summary>
        /// Moves in steps of 2, so it is only ever 0 or 2.
        /// </summary>
        int sub_cursor;

        bool sub_menu_flg;

        /// <summary>
        /// timer rises to 100 and drives the fade alpha; timer_2 counts frames before input is
        /// accepted.
        /// </summary>
        float timer;
        float timer_2;
        float alfa;

        /// <summary>
        /// Slot s's model sits at (model_x, model_y + model_dy * s): y is 9, -1 and -11 for slots
        /// 0, 1 and 2.
        /// </summary>
        float model_x;
        float model_y;
        float model_dy;


        //ボタン押したかどうか
        bool[] key_push = new bool[10];
        
        /// <summary>
        /// Entry currently shown for each slot; it can differ from the equipped entry while the
        /// player browses.
        /// </summary>
        int[] weapon = new int[3];
        /// <summary>
        /// Only X, the price, is read in this class; Y and Z are always set to 0 here.
        /// </summary>
        Vector3[,] weapon_cost = new Vector3[3, W_MAX];//x:コスト　y：開発可能　z：装備

        /// <summary>
        /// 武器：コスト、タイプ、フラグ
        /// フラグ：-1：出てない、　0:選択できない（開発必要）　1：開発済　2：装備中
        /// </summary>
        int[,] weapon_flg = new int[3, W_MAX];


        /// <summary>
        /// Creates the model viewer and registers it as a game component before re_set, because
        /// re_set removes and places models through it.
        /// </summary>
        public MENU_WEAPON(Game game, EYE_STATE E,All_effect AL)
            : base(game,AL)
        {
            this_game = game;
            model = new MODEL_VIEW(game, E);
            this.Game.Components.Add(model);



            re_set();
            menu_type = 2;
            next_menu_type = 99;// 次のメニュータイプをHPで
        }
        /// <summary>
        /// Disposes the model viewer this menu created before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            model.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// テクスチャ読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // Loads every texture the menu draws; the per-entry arrays are filled only at indices
            // that have a price in set_weapon_state.
            tex = this_game.Content.Load<Texture2D>("TEX/weapon_select/select_bg");
            tex2 = this_game.Content.Load<Texture2D>("TEX/weapon_select/select_template");

            font = this_game.Content.Load<SpriteFont>("SpriteFont2");

            menu_tex = this_game.Content.Load<Texture2D>("TEX/start_menu");

            sub_menu = this_game.Content.Load<Texture2D>("TEX/weapon_select/sub_menu_bg");
            sub_menu_txt = this_game.Content.Load<Texture2D>("TEX/weapon_select/sub_menu_txt");


            tex_base = this_game.Content.Load<Texture2D>("TEX/weapon_select/weapon_tex_base");
            tex_base_sub = this_game.Content.Load<Texture2D>("TEX/weapon_select/select_template_frame");
            tex_cost = this_game.Content.Load<Texture2D>("TEX/weapon_select/cost");
            tex_maked = this_game.Content.Load<Texture2D>("TEX/weapon_select/maked");
            tex_make = this_game.Content.Load<Texture2D>("TEX/weapon_select/make");
            tex_set = this_game.Content.Load<Texture2D>("TEX/weapon_select/set");

            //武器情報
            tex_gun[0] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_01");
            tex_gun[1] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_02");
            tex_gun[2] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_03");
            tex_gun[3] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_04");
            tex_gun[4] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_05");
            tex_gun[5] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_06");
            tex_gun[6] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_07");
            tex_gun[7] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_08");
            // Indices 8 and 9 are not loaded for guns, matching the gun entries that
            // set_weapon_state leaves unpriced.
            tex_gun[10] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_11");
            tex_gun[11] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_12");
            tex_gun[12] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_13");
            tex_gun[13] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_14");
            tex_gun[14] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_15");
            tex_gun[15] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_16");
            tex_gun[16] = this_game.Content.Load<Texture2D>("TEX/weapon_select/gun_17");

            tex_arm[0] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_01");
            tex_arm[1] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_02");
            tex_arm[2] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_03");
            tex_arm[3] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_04");
            tex_arm[4] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_05");
            tex_arm[5] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_06");
            tex_arm[6] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_07");
            tex_arm[7] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_08");
            tex_arm[8] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_09");
            // Arm entries run 0 to 8 then 10 to 16, so only index 9 is skipped here.
            tex_arm[10] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_11");
            tex_arm[11] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_12");
            tex_arm[12] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_13");
            tex_arm[13] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_14");
            tex_arm[14] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_15");
            tex_arm[15] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_16");
            tex_arm[16] = this_game.Content.Load<Texture2D>("TEX/weapon_select/arm_17");

            tex_pod[0] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_01");
            tex_pod[1] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_02");
            tex_pod[2] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_03");
            tex_pod[3] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_04");
            tex_pod[4] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_05");
            tex_pod[5] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_06");
            tex_pod[6] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_07");
            tex_pod[7] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_08");
            // Pod entries continue to 18, two more than the other slots.
            tex_pod[10] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_11");
            tex_pod[11] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_12");
            tex_pod[12] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_13");
            tex_pod[13] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_14");
            tex_pod[14] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_15");
            tex_pod[15] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_16");
            tex_pod[16] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_17");
            tex_pod[17] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_18");
            tex_pod[18] = this_game.Content.Load<Texture2D>("TEX/weapon_select/pod_19");
            base.LoadContent();

        }


        /// <summary>
        /// 初期化
        /// </summary>
        public override void re_set()
        {
            // Marking every key as held means a button still pressed from the previous screen is
            // not taken as a new press; each handler acts only when its flag was false.
            for (int i = 0; i < 10; i++)
            {
                key_push[i] = true;
            }

            for (int slot = 0; slot < 3; slot++)
            {
                weapon[slot] = 0;
                for (int entry = 0; entry < W_MAX; entry++)
                {
                    weapon_cost[slot, entry] = Vector3.Zero;
                    weapon_flg[slot, entry] = 0;
                    // Clears all 20 model ids of the slot so no preview from an earlier session
                    // stays visible.
                    model.remove_model(entry + slot * 20);
                }

                // Assigned inside the loop with the same values each pass; set_model below needs
                // them before the first placement.
                model_x = -18;
                model_y = 9;
                model_dy = -10;

                // Only entry 0's model is placed, matching weapon[slot] = 0 above.
                model.set_model(slot * 20, new Vector3(model_x, model_y + model_dy * slot, 0), Vector3.Zero, Vector3.One);     

            }
            //武器の状態を初期化
            set_weapon_state();

            timer = 0;
            timer_2 = 0;
            alfa = 0.0f;
            cursor = 0;

            // Base reset runs last, after this menu's own state is rebuilt.
            base.re_set();
        }
        /// <summary>
        /// メニューに戻って来たときに呼び出し
        /// </summary>
        public void return_menu()
        {
            // Unlike re_set, keeps weapon, prices and flags, so purchases and equipment survive a
            // return to this menu.
            for (int i = 0; i < 10; i++)
            {
                key_push[i] = true;
            }
            for (int slot = 0; slot < 3; slot++)
            {
                // Places the model of each slot's shown entry again without removing the others
                // first.
                model.set_model(weapon[slot] + slot * 20, new Vector3(model_x, model_y + model_dy * slot, 0), Vector3.Zero, Vector3.One);     
            }
            timer = 0;
            timer_2 = 0;
            alfa = 0.0f;
            cursor = 0;
            base.re_set();
        }
        /// <summary>
        /// Demotes every equipped entry of slot x to developed; callers then mark the one new entry
        /// as 2, so a slot never ends with two equipped entries.
        /// </summary>
        void sort_weapon_flg(int x)
        {
            for (int i = 0; i < W_MAX; i++)
            {
                if (weapon_flg[x, i] == 2)
                {
                    weapon_flg[x, i] = 1;
                }
            }

        }
          


        /// <summary>
        /// ←
        /// ～～～～～　更新　～～～～
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {

            // Input and fade run only while flg is 0; once an exit sets flg to 1, only alfa and
            // the models keep updating.
            if (flg == 0)
            {

                // Steps of 2.5 reach 100 after 40 frames, so alfa goes from 0 to 1 over that time.
                if (timer < 100)//フェードイン
                {
                    timer += 2.5f;
                }
                // Input starts on the 41st active frame, after timer_2 has counted to 40.
                if (timer_2 < 40)
                {
                    timer_2++;
                }
                else
                {
                    if (!sub_menu_flg)
                    {
                        main_update();
                    }
                    else
                    {
                        sub_update();
                    }
                }
            }

            alfa = timer / 100;


            // Runs every frame, including after flg has left 0.
            model.update_EX();
        }
        void main_update()
        {
            // Deci_push(2) is edge-detected through key_push[0], so holding the button acts once.
            if (all_e.key.Deci_push(2))
            {
                if (!key_push[0])
                {
                    // The confirm row registers the equipped entries and leaves through flg.
                    if (cursor == 3)
                    {
                        set_weapon_to_all();
                        next_menu_type = 99;
                        all_e.se.play_se_ex(3);
                        flg = 1;

                    }
                    else
                    {

                        // Reads the state and price of the entry now shown in the selected slot.
                        float get_flg = weapon_flg[cursor, weapon[cursor]];
                        float t_cost = weapon_cost[cursor, weapon[cursor]].X;// 使用したいものの値段
                        // An undeveloped entry is bought only if get_cap() covers the price; e.g.
                        // with 30000 and a price of 25000 it passes, with 20000 it plays sound 4
                        // instead.
                        if (get_flg == 0)
                        {
                            if (all_e.get_cap() >= t_cost)
                            {
                                all_e.cap_update(t_cost);
                                // Demotion must come before marking the new entry, or the previous
                                // equipped entry would remain at 2.
                                sort_weapon_flg(cursor);
                                weapon_flg[cursor, weapon[cursor]] = 2;
                                all_e.se.play_se_ex(2);
                            }
                            else
                            {
                                all_e.se.play_se_ex(4);
                            }
                        }
                        else if (get_flg == 1)
                        {
                            sort_weapon_flg(cursor);
                            weapon_flg[cursor, weapon[cursor]] = 2;
                            all_e.se.play_se_ex(2);
                        }
                        else
                        {
                            // Already equipped: only the confirmation sound plays.
                            all_e.se.play_se_ex(2);
                        }
                    }
                }
                // Set on every pressed frame whether or not anything happened, so the action waits
                // for release and a new press.
                key_push[0] = true;

            }
            else
            {
                key_push[0] = false;
            }
            // Bit 0x01 of get_key_log(1) moves to the previous row; at row 0 the cursor is clamped
            // and no sound plays.
            if ((all_e.key.get_key_log(1) & 0x01) == 0x01)
            {
                if (!key_push[1])
                {
                    cursor--;
                    if (cursor < 0)
                    {
                        cursor = 0;
                    }
                    else
                    {
                        all_e.se.play_se_ex(1);
                    }
                }
                key_push[1] = true;

            }
            else
            {
                key_push[1] = false;
            }

            if ((all_e.key.get_key_log(1) & 0x02) == 0x02)
            {
                if (!key_push[2])
                {
                    // Leaving the last slot row for the confirm row first reverts every slot's
                    // shown entry to its equipped one, so the previews match what will be
                    // registered.
                    if (cursor == 2)
                    {
                        sort_weapon_cost_now_setter();
                    }

                    cursor++;
                    // Past row 3 the cursor is clamped with no sound; otherwise sound 1 plays, in
                    // addition to the sound played by the revert above when moving from row 2.
                    if (cursor > 3)
                    {
                        cursor = 3;
                    }
                    else
                    {
                        all_e.se.play_se_ex(1);
                    }
                }
                key_push[2] = true;

            }
            else
            {
                key_push[2] = false;
            }

            // Bits 0x04 and 0x08 step the shown entry down or up in price order, only on slot
            // rows.
            if (cursor < 3)
            {
                if ((all_e.key.get_key_log(1) & 0x04) == 0x04)
                {
                    if (!key_push[3])
                    {
                        sort_weapon_cost(-1);
                    }
                    key_push[3] = true;

                }
                else
                {
                    key_push[3] = false;
                }
                if ((all_e.key.get_key_log(1) & 0x08) == 0x08)
                {
                    if (!key_push[4])
                    {
                        sort_weapon_cost(1);
                    }
                    key_push[4] = true;

                }
                else
                {
                    key_push[4] = false;
                }
            }

            // Cancel opens the overlay at option 0; key_push[5] is shared with sub_update, so the
            // same held press does not close it at once.
            if (all_e.key.Cancel_push(1))
            {
                if (!key_push[5])
                {
                    sub_menu_flg = true;
                    sub_cursor = 0;
                    all_e.se.play_se_ex(4);
                }
                key_push[5] = true;

            }
            else
            {
                key_push[5] = false;
            }
        }
        void sub_update()
        {
            if (all_e.key.Deci_push(2))
            {
                if (!key_push[0])
                {
                    // Option 0 registers the shown entries, even undeveloped ones, and leaves with
                    // stage_practice set to 1.
                    if (sub_cursor == 0)
                    {
                        sub_menu_flg = false;
                        set_weapon_to_all_for_practice();
                        all_e.stage_practice = 1;
                        next_menu_type = 99;
                        all_e.se.play_se_ex(3);
                        flg = 1;
                    }
                    // Option 2 only closes the overlay.
                    if (sub_cursor == 2)
                    {
                        sub_menu_flg = false;
                        all_e.se.play_se_ex(4);
                    }

                }
                key_push[0] = true;

            }
            else
            {
                key_push[0] = false;
            }
            if ((all_e.key.get_key_log(1) & 0x01) == 0x01)
            {
                if (!key_push[1])
                {
                    // Steps of 2 clamp to 0 and 2, the only options with actions above; a clamped
                    // step plays no sound.
                    sub_cursor -= 2;
                    if (sub_cursor < 0)
                    {
                        sub_cursor = 0;
                    }
                    else
                    {
                        all_e.se.play_se_ex(1);
                    }
                }
                key_push[1] = true;

            }
            else
            {
                key_push[1] = false;
            }

            if ((all_e.key.get_key_log(1) & 0x02) == 0x02)
            {
                if (!key_push[2])
                {
                    sub_cursor += 2;
                    if (sub_cursor > 2)
                    {
                        sub_cursor = 2;
                    }
                    else
                    {
                        all_e.se.play_se_ex(1);
                    }
                }
                key_push[2] = true;

            }
            else
            {
                key_push[2] = false;
            }

           
            // Cancel closes the overlay; key_push[5] keeps the press that opened it from counting
            // here.
            if (all_e.key.Cancel_push(1))
            {
                if (!key_push[5])
                {
                    sub_menu_flg = false;
                    all_e.se.play_se_ex(4);
                }
                key_push[5] = true;

            }
            else
            {
                key_push[5] = false;
            }

        }
        /// <summary>
        /// ソート
        /// </summary>
        /// <param name="add">カーソル番号</param>
        public void sort_weapon_cost(int add)
        {

            // The old model must go before the step, since its id comes from weapon[cursor], which
            // the step changes.
            model.remove_model(weapon[cursor] + cursor * 20);

            sort_weapon_whith_cost(add);

            all_e.se.play_se_ex(1);
            // Places the new entry's model at the slot's row; e.g. cursor 1 with entry 4 uses id
            // 24 at y = 9 - 10 = -1.
            model.set_model(weapon[cursor] + cursor * 20, new Vector3(model_x, model_y + model_dy * cursor, 0), Vector3.Zero, Vector3.One);
        }
        /// <summary>
        /// Moves weapon[cursor] one position in price order, skipping entries whose
        /// get_weapon_appear is not 1.
        /// </summary>
        void sort_weapon_whith_cost(int add)
        {
            // by_cost holds entry indices that get sorted by price; the entries themselves are not
            // moved.
            int[] by_cost = new int[W_MAX];
            int i;
            int j, k, t;
            for (i = 0; i < W_MAX; i++)
            {
                by_cost[i] = i;
            }
            //ソート
            for (j = 0; j < W_MAX; j++)
            {
                // Each pass bubbles the cheapest remaining index to position j; the strict < keeps
                // equal prices in index order. Unpriced entries keep cost 0 and sort beside entry
                // 0, so slot 0 becomes 0,8,9,17,18,19,1,2,3,10,16,11,4,6,12,5,14,13,7,15.
                for (k = W_MAX - 1; k > j; k--)
                {
                    if (weapon_cost[cursor, by_cost[k]].X < weapon_cost[cursor, by_cost[k - 1]].X)
                    {
                        t = by_cost[k];
                        by_cost[k] = by_cost[k - 1];
                        by_cost[k - 1] = t;
                    }
                }

            }
            // rank ends as the shown entry's position in price order.
            int now_num = weapon[cursor];
            // With slot 0 showing entry 3, rank becomes 8 in the order above.
            int rank = 0;
            for (i = 0; i < W_MAX; i++)
            {
                if (by_cost[i] == now_num)
                {
                    rank = i;
                }
            }

            // Continuing the example, add = 1 gives rank 9, entry 10; if it has not appeared, rank
            // 10, entry 16, is tried next, and so on.
            do
            {
                // 左か右にひとつ寄る
                rank += add;
                // Stepping past the most expensive entry wraps to by_cost[0], the cheapest.
                if (rank >= W_MAX)
                {
                    // The wrap takes by_cost[0] without checking get_weapon_appear.
                    weapon[cursor] = by_cost[0];
                    return;
                }
                if (rank < 0)
                {
                    // Stepping below the cheapest searches down from the most expensive for an
                    // entry whose get_weapon_appear is 1. by_cost[0] is not checked in this loop.
                    for (i = 1; i < W_MAX; i++)
                    {
                        // Checks by_cost[19] down to by_cost[1] and takes the first entry with
                        // get_weapon_appear equal to 1.
                        if (all_e.get_weapon_appear(cursor, by_cost[W_MAX - i]) == 1)
                        {
                            weapon[cursor] = by_cost[W_MAX - i];
                            return;
                        }
                    }
                }
                //もし出ていないのなら繰り返し
            } while (all_e.get_weapon_appear(cursor, by_cost[rank]) != 1);


            // Reached only when the entry at rank has get_weapon_appear equal to 1.
            weapon[cursor] = by_cost[rank];

        }
        /// <summary>
        /// For each slot whose shown entry is not equipped, swaps the preview back to the equipped
        /// entry; plays sound 4 if any slot changed, else sound 1.
        /// </summary>
        public void sort_weapon_cost_now_setter()
        {
            bool changed = false;

            for (int i = 0; i < 3; i++)
            {
                
                if (weapon_flg[i, weapon[i]] != 2)
                {
                    changed = true;
                    model.remove_model(weapon[i] + i * 20);
                    sort_weapon_now_setter(i);
                    model.set_model(weapon[i] + i * 20, new Vector3(model_x, model_y + model_dy * i, 0), Vector3.Zero, Vector3.One);

                }
            }
            if (changed == false)
            {
                all_e.se.play_se_ex(1);
            }
            else
            {
                all_e.se.play_se_ex(4);
            }

        }
        /// <summary>
        /// Sets weapon[i] to the first equipped entry of slot i; if none has flag 2, weapon[i] is
        /// left as it was.
        /// </summary>
        void sort_weapon_now_setter(int i)
        {
            for (int q = 0; q < W_MAX; q++)
            {
                if (weapon_flg[i, q] == 2)
                {
                    weapon[i] = q;
                    // Forcing q to W_MAX ends the loop at the first match.
                    q = W_MAX;
                }
            }
        }

        /// <summary>
        /// ←
        /// ～～～～～　描画　～～～～～
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // bg_scl is the tint of the base; base_scl is used as alpha, 0.7 for the base and 1 -
            // 0.7 = 0.3 for the cost mask.
            float bg_scl = 1.0f;//背景部分
            float base_scl = 0.7f;//台背景部分
            
            sprite.Begin(SpriteBlendMode.AlphaBlend);

            //背景
            sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));

            //台部分
            sprite.Draw(tex_base, new Vector2(-55,0),new Rectangle(0, 0, 640, 480), new Color(new Vector4(bg_scl, bg_scl, bg_scl, base_scl)),
                        MathHelper.ToRadians(0), new Vector2(0, 0), new Vector2(1.1f, 1), SpriteEffects.None, 0);
            //コスト表示マスク
            sprite.Draw(tex_cost, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1 - base_scl)));


            // Only the selected slot's picture is drawn, at x = -25; on the confirm row no picture
            // is shown.
            float base_init = -25;// 台位置
            if (cursor == 0)
            {
                sprite.Draw(tex_gun[weapon[0]], new Vector2(base_init, 0), new Color(new Vector4(1, 1, 1, 1)));
            }
            if (cursor == 1)
            {
                sprite.Draw(tex_arm[weapon[1]], new Vector2(base_init, 0), new Color(new Vector4(1, 1, 1, 1)));
            }
            if (cursor == 2)
            {
                sprite.Draw(tex_pod[weapon[2]], new Vector2(base_init, 0), new Color(new Vector4(1, 1, 1, 1)));
            }
            if (cursor < 3)
            {
                // The overlay follows the shown entry's state: 0 draws the cost panel and, if
                // get_cap() covers the price, the make sign; 1 and 2 draw their own labels.
                if (weapon_flg[cursor, weapon[cursor]] == 0)
                {
                    sprite.Draw(tex_cost, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));


                    float t_cost = weapon_cost[cursor, weapon[cursor]].X;// 使用したいものの値段

                    if (all_e.get_cap() >= t_cost)
                    {
                        sprite.Draw(tex_make, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));
                    }
                }
                if (weapon_flg[cursor, weapon[cursor]] == 1)
                {
                    sprite.Draw(tex_maked, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));
                }
                if (weapon_flg[cursor, weapon[cursor]] == 2)
                {
                    sprite.Draw(tex_set, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));
                }
            }



            //右のメニュー部分
            float init_x, init_y, add;

            // Three slot windows at x = 47 and y = 150, 250 and 350; the confirm label follows at
            // (127, 435) with the fade alpha.
            init_x = 117;
            init_y = 150;
            add = 100;

            float wnd_scl = 0.34f;
            draw_window(new Vector2(init_x - 70, init_y), wnd_scl, base_scl);
            init_y += add;

            draw_window(new Vector2(init_x - 70, init_y), wnd_scl, base_scl);
            init_y += add;

            draw_window(new Vector2(init_x - 70, init_y), wnd_scl, base_scl);
            init_y += add;

            sprite.Draw(menu_tex, new Vector2(init_x + 5 + 20-10-5, init_y - 5 - 10), new Rectangle(0, 100, 200, 100), new Color(new Vector4(1, 1, 1, alfa)),
                        MathHelper.ToRadians(0), new Vector2(100, 50), 1.0f, SpriteEffects.None, 0);
            init_y += add;
            // Confirm row marker: y = 140 + 100 * 3 = 440.
            if (cursor >= 3)
            {
                sprite.Draw(menu_tex, new Vector2(init_x - 100 + 20 - 4, 140+(add*cursor)), new Rectangle(0, 0, 400, 100), new Color(new Vector4(1, 1, 1, alfa)),
                MathHelper.ToRadians(0), new Vector2(50, 50), 0.6f, SpriteEffects.None, 0);
            }
            sprite.End();

            //コスト表示マスク
	
            if (cursor < 3)
            {
                // The number block is drawn in its own batch with default blending, only on slot
                // rows.
                float price = weapon_cost[cursor, weapon[cursor]].X;

                float Y, X;

                float num_size = 22;//数字のサイズ増減

                Y = 290;
                X = 572;

                //すでに出ているのに対しては描画しない
                sprite.Begin();
                // Numbers are right-aligned at X = 572 by shifting 22 pixels per extra digit; a
                // capacity of 45000 has 4 extra digits and starts at 484.
                sprite.DrawString(font, "" + (int)all_e.get_cap(), new Vector2(X - get_digit((int)all_e.get_cap()) * num_size, Y), Color.Black);

                if (weapon_flg[cursor, weapon[cursor]] == 0)
                {
                    // Price is shown negated; its minus sign counts toward the shift, e.g. -5000
                    // gives 4 and x = 484.
                    sprite.DrawString(font, "" + (int)-price, new Vector2(X - get_digit(-(int)price) * num_size, Y + 42), Color.Black);

                    // Capacity left after buying, shown 90 pixels below the capacity.
                    sprite.DrawString(font, "" + (int)(all_e.get_cap() - price), new Vector2(X - get_digit((int)(all_e.get_cap() - price)) * num_size, Y + 90), Color.Black);
                }

                sprite.End();

                sprite.Begin(SpriteBlendMode.AlphaBlend);
                // Frame drawn 18 pixels left of and 2 pixels above the selected window, using the
                // same 0.34 scale.
                sprite.Draw(tex_base_sub, new Vector2(init_x - 70 - 18, 150 + add * cursor-2), new Rectangle(50, 0, 590, 480), new Color(new Vector4(1, 1, 1, 0.7f)),
                            MathHelper.ToRadians(0), new Vector2(0, 240), wnd_scl, SpriteEffects.None, 0);

                sprite.End();

                // Additive orange copy of the window region, with the same source, origin and
                // scale as draw_window, so it lands on window number cursor.
                sprite.Begin(SpriteBlendMode.Additive);

                //3総枠
                sprite.Draw(tex_base_sub, new Vector2(init_x - 70, 150 + add * cursor), new Rectangle(100, 100, 500, 300), new Color(new Vector4(1f, 0.4f, 0.1f, 1f)),
                            MathHelper.ToRadians(0), new Vector2(0, 150), wnd_scl, SpriteEffects.None, 0);




                sprite.End();
            }



            // Models are drawn after all sprite batches, and the overlay after them so it covers
            // everything.
            model.draw_EX();


            if (sub_menu_flg)
            {
                draw_sub();
            }

        }
        /// <summary>
        /// Overlay background and text are centred on (320, 240) through origin (150, 100) of a
        /// 300x200 source.
        /// </summary>
        void draw_sub()
        {
            float scl = 1.0f;

            float sub_alfa = 1.0f;
            float sub_bg = 1.0f;


            sprite.Begin(SpriteBlendMode.AlphaBlend);
            sprite.Draw(sub_menu, new Vector2(320,240), new Rectangle(0, 0, 300, 200), new Color(new Vector4(sub_bg, sub_bg, sub_bg, sub_alfa)),
                        MathHelper.ToRadians(0), new Vector2(150, 100), new Vector2(scl, scl), SpriteEffects.None, 0);
            sprite.End();
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            sprite.Draw(sub_menu_txt, new Vector2(320, 240), new Rectangle(0, 0, 300, 200), new Color(new Vector4(sub_bg, sub_bg, sub_bg, sub_alfa)),
                               MathHelper.ToRadians(0), new Vector2(150, 100), new Vector2(scl, scl), SpriteEffects.None, 0);



            // Marker y is 212 for option 0 and 282 for option 2.
            sprite.Draw(menu_tex, new Vector2(230, 212+(sub_cursor*35)), new Rectangle(0, 0, 400, 100), new Color(new Vector4(1, 1, 1, sub_alfa)),
            MathHelper.ToRadians(0), new Vector2(50, 50), 0.5f, SpriteEffects.None, 0);
            sprite.End();
        }

        /// <summary>
        /// Returns the character count minus one, sign included: 45000 gives 4, -5000 gives 4, 0
        /// gives 0.
        /// </summary>
        int get_digit(int x)
        {
            return x.ToString().Length - 1;
        }

        /// <summary>
        /// Draws one dark slot window with origin (0, 150), so P.Y is the window's vertical centre
        /// at scale 1.
        /// </summary>
        void draw_window(Vector2 P, float scl, float al)
        {
            sprite.Draw(tex2, P, new Rectangle(100, 100, 500, 300), new Color(new Vector4(0.25f, 0.25f, 0.25f, al)),
            MathHelper.ToRadians(0), new Vector2(0, 150), scl, SpriteEffects.None, 0);
        }
        /// <summary>
        /// 共有クラスへ武器を登録
        /// </summary>
        void set_weapon_to_all()
        {
            // Registers each entry whose flag is 2; since the only writes to weapon_flg in this
            // class keep exactly one entry at 2 per slot, this makes one call per slot.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    if (weapon_flg[i,j] == 2)
                    {
                        all_e.set_jiki_weapon(i, j);
                    }
                }
            }

        }
        /// <summary>
        /// Registers whatever is shown in each slot, whatever its state.
        /// </summary>
        void set_weapon_to_all_for_practice()
        {
            for (int i = 0; i < 3; i++)
            {
                all_e.set_jiki_weapon(i, weapon[i]);
            }

        }
        /// <summary>
        /// Entry 0 of every slot is free and starts equipped; all other priced entries start
        /// undeveloped. Unlisted indices keep the cost 0 and flag 0 set by re_set.
        /// </summary>
        void set_weapon_state()
        {
           
           
            //id0
            weapon_cost[0,0] = new Vector3(0, 0, 0);
            weapon_flg[0,0] = 2;
            weapon_cost[0,1] = new Vector3(5000, 0, 0);
            weapon_flg[0, 1] = 0;
            weapon_cost[0,2] = new Vector3(10000, 0, 0);
            weapon_flg[0,2] = 0;
            weapon_cost[0,3] = new Vector3(25000, 0, 0);
            weapon_flg[0,3] = 0;
            weapon_cost[0,4] = new Vector3(45000, 0, 0);
            weapon_flg[0,4] = 0;
            weapon_cost[0,5] = new Vector3(60000, 0, 0);
            weapon_flg[0,5] = 0;
            weapon_cost[0,6] = new Vector3(45000, 0, 0);
            weapon_flg[0,6] = 0;
            weapon_cost[0,7] = new Vector3(120000, 0, 0);
            weapon_flg[0,7] = 0;
            weapon_cost[0,10] = new Vector3(25000, 0, 0);
            weapon_flg[0,10] = 0;
            weapon_cost[0,11] = new Vector3(35000, 0, 0);
            weapon_flg[0,11] = 0;
            weapon_cost[0,12] = new Vector3(45000, 0, 0);
            weapon_flg[0,12] = 0;
            weapon_cost[0,13] = new Vector3(100000, 0, 0);
            weapon_flg[0,13] = 0;
            weapon_cost[0,14] = new Vector3(60000, 0, 0);
            weapon_flg[0,14] = 0;
            weapon_cost[0,15] = new Vector3(150000, 0, 0);
            weapon_flg[0,15] = 0;
            weapon_cost[0,16] = new Vector3(30000, 0, 0);
            weapon_flg[0,16] = 0;

            //id1
            weapon_cost[1,0] = new Vector3(0, 0, 0);
            weapon_flg[1,0] = 2;
            weapon_cost[1,1] = new Vector3(10000, 0, 0);
            weapon_flg[1,1] = 0;
            weapon_cost[1,2] = new Vector3(20000, 0, 0);
            weapon_flg[1,2] = 0;
            weapon_cost[1,3] = new Vector3(40000, 0, 0);
            weapon_flg[1,3] = 0;
            weapon_cost[1,4] = new Vector3(5000, 0, 0);
            weapon_flg[1,4] = 0;
            weapon_cost[1,5] = new Vector3(85000, 0, 0);
            weapon_flg[1,5] = 0;
            weapon_cost[1,6] = new Vector3(150000, 0, 0);
            weapon_flg[1,6] = 0;
            weapon_cost[1,7] = new Vector3(45000, 0, 0);
            weapon_flg[1,7] = 0;
            weapon_cost[1,8] = new Vector3(45000, 0, 0);
            weapon_flg[1,8] = 0;
            weapon_cost[1,10] = new Vector3(25000, 0, 0);
            weapon_flg[1,10] = 0;
            weapon_cost[1,11] = new Vector3(45000, 0, 0);
            weapon_flg[1,11] = 0;
            weapon_cost[1,12] = new Vector3(70000, 0, 0);
            weapon_flg[1,12] = 0;
            weapon_cost[1,13] = new Vector3(15000, 0, 0);
            weapon_flg[1,13] = 0;
            weapon_cost[1,14] = new Vector3(25000, 0, 0);
            weapon_flg[1,14] = 0;
            weapon_cost[1,15] = new Vector3(35000, 0, 0);
            weapon_flg[1,15] = 0;
            weapon_cost[1,16] = new Vector3(150000, 0, 0);
            weapon_flg[1,16] = 0;

            //id2
            weapon_cost[2,0] = new Vector3(0, 0, 0);
            weapon_flg[2,0] = 2;
            weapon_cost[2,1] = new Vector3(5000, 0, 0);
            weapon_flg[2,1] = 0;
            weapon_cost[2,2] = new Vector3(20000, 0, 0);
            weapon_flg[2,2] = 0;
            weapon_cost[2,3] = new Vector3(10000, 0, 0);
            weapon_flg[2,3] = 0;
            weapon_cost[2,4] = new Vector3(20000, 0, 0);
            weapon_flg[2,4] = 0;
            weapon_cost[2,5] = new Vector3(50000, 0, 0);
            weapon_flg[2,5] = 0;
            weapon_cost[2,6] = new Vector3(45000, 0, 0);
            weapon_flg[2,6] = 0;
            weapon_cost[2,7] = new Vector3(150000, 0, 0);
            weapon_flg[2,7] = 0;
            weapon_cost[2,10] = new Vector3(25000, 0, 0);
            weapon_flg[2, 10] = 0;
            weapon_cost[2,11] = new Vector3(35000, 0, 0);
            weapon_flg[2, 11] = 0;
            weapon_cost[2,12] = new Vector3(80000, 0, 0);
            weapon_flg[2, 12] = 0;
            weapon_cost[2,13] = new Vector3(60000, 0, 0);
            weapon_flg[2, 13] = 0;
            weapon_cost[2,14] = new Vector3(20000, 0, 0);
            weapon_flg[2, 14] = 0;
            weapon_cost[2,15] = new Vector3(45000, 0, 0);
            weapon_flg[2, 15] = 0;
            weapon_cost[2,16] = new Vector3(120000, 0, 0);
            weapon_flg[2, 16] = 0;
            weapon_cost[2,17] = new Vector3(30000, 0, 0);
            weapon_flg[2, 17] = 0;
            weapon_cost[2,18] = new Vector3(150000, 0, 0);
            weapon_flg[2, 18] = 0;

        }

    }
}
