/*
 * Runs the title screen: an opaque background, a title and four-entry menu that fade in, and a
 * difficulty panel opened from the first entry. Update reads per-frame key state and uses key_push
 * as press latches, so each press acts once. It stores the chosen destination in next_menu_type
 * and sets flg to 1. Draw only reads cursor, alfa, select_hard_mode and select_key. re_set
 * restores the fade, input lock, cursor and latches, so it must run before the screen is shown
 * again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    /// <summary>
    /// Title menu screen. menu_type 1 identifies it, and next_menu_type starts at 2, the same value
    /// set after a difficulty is confirmed.
    /// </summary>
    class MENU_START : MENU_BASE
    {
        
        Texture2D tex;
        Texture2D tex2;
        Texture2D menu_tex;
        Texture2D sub_menu_tex;
        Texture2D normal_tex, hard_tex;
        /// <summary>
        /// Highlighted main entry, clamped to 0..3 in Update. Entry 0 opens the difficulty panel
        /// and entry 3 exits the game.
        /// </summary>
        int cursor;
        /// <summary>
        /// Fade counter, raised by 2.5 per update up to 100. alfa is timer / 100, so the title and
        /// menu are fully opaque after 40 updates.
        /// </summary>
        float timer;
        /// <summary>
        /// Input lock counter. Keys are ignored while it counts to 40, so input is first read on
        /// the 41st update after re_set.
        /// </summary>
        float timer_2;
        float alfa;
        /// <summary>
        /// Idle counter, reset to 0 by every recognised key. re_set does not clear it.
        /// </summary>
        int aut_rep_timer;
        /// <summary>
        /// True while the difficulty panel is open. Update then routes keys to select_key instead
        /// of cursor, and Draw adds the panel.
        /// </summary>
        bool select_hard_mode;
        /// <summary>
        /// Difficulty choice in the panel, clamped to 0 or 1 and passed to set_hard on confirm.
        /// </summary>
        int  select_key;
        /// <summary>
        /// Held-key latches: slot 0 is decide, 1 and 2 are the two direction keys, 3 is cancel. An
        /// action fires only when its slot was false on the previous update, so it fires on the
        /// press and not while the key is held.
        /// </summary>
        bool[] key_push = new bool[10];
        
        public MENU_START(Game game, All_effect AL)
            : base(game, AL)
        {
            this_game = game;
            // re_set runs here too, so every latch starts true and a key already held when the
            // screen is built does not fire.
            re_set();
            this.menu_type = 1;
            this.next_menu_type = 2;

        }

        protected override void LoadContent()
        {

            tex = this_game.Content.Load<Texture2D>("TEX/START_BG");
            tex2 = this_game.Content.Load<Texture2D>("TEX/START_TITLE");


            menu_tex = this_game.Content.Load<Texture2D>("TEX/start_menu");
            sub_menu_tex = this_game.Content.Load<Texture2D>("TEX/dif_base");

            normal_tex = this_game.Content.Load<Texture2D>("TEX/dif_Normal");
            hard_tex = this_game.Content.Load<Texture2D>("TEX/dif_Hard");

            base.LoadContent();

        }

        /// <summary>
        /// Returns the screen to its entry state. Latches are set to true, so keys held across a
        /// screen change must be released first. The fade and input lock restart, the cursor goes
        /// to the first entry, and the panel closes.
        /// </summary>
        public override void re_set()
        {
            for (int j = 0; j < 10; j++)
            {
                key_push[j] = true;
            }
            timer = 0f;
            timer_2 = 0;
            alfa = 0f;
            cursor = 0;
            select_hard_mode = false;
            select_key = 0;
            base.re_set();
        }
        
        public override void Update(GameTime gameTime)
        {
            // flg 0 means the screen still accepts input. Once any branch sets it to 1, this whole
            // block stops running, but alfa is still refreshed below.
            if (flg == 0)
            {

                aut_rep_timer++;
                // After more than 6000 updates without a recognised key (100 seconds at 60 updates
                // a second), the screen leaves by itself with next_menu_type 200.
                if (aut_rep_timer > (60 * 100))
                {
                    aut_rep_timer = 0;
                    this.next_menu_type = 200;
                    this.flg = 1;
                }
                if (timer < 100)
                {
                    timer += 2.5f;
                }
                if (timer_2 < 40)
                {
                    timer_2++;
                }
                else
                {
                    // Difficulty panel input. Confirming calls set_hard with select_key, closes
                    // the panel, resets select_key and leaves with next_menu_type 2.
                    if (select_hard_mode)
                    {
                        if (all_e.key.Deci_push(2))
                        {
                            aut_rep_timer = 0;
                            // The decide press that opened the panel also set key_push[0]. That
                            // same press therefore cannot confirm a difficulty; the key must be
                            // released and pressed again.
                            if (!key_push[0])
                            {
                                all_e.set_hard(select_key);
                                select_hard_mode = false;
                                select_key = 0;
                                next_menu_type = 2;
                                all_e.se.play_se_ex(3);
                                this.flg = 1;
                            }
                            key_push[0] = true;
                        }
                        else { key_push[0] = false; }

                        // Cancel only closes the panel and resets select_key to 0. The latch is
                        // set inside the branch, which works the same as setting it afterwards
                        // because a held key keeps it true.
                        if (all_e.key.Cancel_push(1))
                        {
                            aut_rep_timer = 0;
                            if (!key_push[3])
                            {
                                select_key = 0;
                                key_push[3] = true;
                                all_e.se.play_se_ex(4);
                                select_hard_mode = false;
                            }
                        }
                        else { key_push[3] = false; }


                        // Key-log bit 8 raises the choice to at most 1, and bit 4 lowers it to at
                        // least 0. The sound plays only when the value changes, so bit 8 at
                        // select_key 1 stays at 1 silently.
                        if ((all_e.key.get_key_log(1) & 8) == 8)
                        {
                            aut_rep_timer = 0;
                            if (!key_push[1])
                            {

                                select_key++;
                                if (select_key > 1)
                                {
                                    select_key = 1;
                                }
                                else
                                {
                                    all_e.se.play_se_ex(1);
                                }
                            }
                            key_push[1] = true;
                        }
                        else { key_push[1] = false; }

                        if ((all_e.key.get_key_log(1) & 4) == 4)
                        {
                            aut_rep_timer = 0;
                            if (!key_push[2])
                            {
                                select_key--;
                                if (select_key < 0)
                                {
                                    select_key = 0;
                                }
                                else
                                {
                                    all_e.se.play_se_ex(1);
                                }

                            }
                            key_push[2] = true;
                        }
                        else { key_push[2] = false; }


                    }
                    else
                    {

                        // Main menu decide. Cursor 0 opens the panel and stays on this screen, 1
                        // and 2 set next_menu_type to 3 and 4, and 3 calls Exit. flg is set only
                        // for entries other than 0.
                        if (all_e.key.Deci_push(2))
                        {
                            aut_rep_timer = 0;
                            if (!key_push[0])
                            {
                                if (cursor == 0)
                                {
                                    select_hard_mode = true;
                                }
                                if (cursor == 1)
                                {
                                    next_menu_type = 3;
                                }
                                if (cursor == 2)
                                {
                                    next_menu_type = 4;
                                }
                                if (cursor == 3)
                                {
                                    this_game.Exit();
                                }
                                all_e.se.play_se_ex(3);
                                if (cursor != 0) { this.flg = 1; }
                            }
                            key_push[0] = true;
                        }
                        else { key_push[0] = false; }

                        // Bit 1 moves the cursor toward entry 0 and bit 2 toward entry 3. At
                        // either end the cursor is clamped and no sound plays.
                        if ((all_e.key.get_key_log(1) & 1) == 1)
                        {
                            aut_rep_timer = 0;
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
                        else { key_push[1] = false; }


                        if ((all_e.key.get_key_log(1) & 2) == 2)
                        {
                            aut_rep_timer = 0;
                            if (!key_push[2])
                            {
                                cursor++;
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
                        else { key_push[2] = false; }
                    }
                }
            }
            // Computed after the input block, so the fade value stays current even after flg is
            // set.
            alfa = timer / 100;
        }

        public override void Draw(GameTime gameTime)
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            // The background is always opaque. The title and every menu graphic use alfa, so they
            // fade in together.
            sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));
            sprite.Draw(tex2, Vector2.Zero, new Color(new Vector4(1, 1, 1, alfa)));

            
            float cop_x = 520;
            float cop_y = 100;
            float menu_dist = 60;

            
            // Cursor highlight: a 400x100 strip from the top of menu_tex, scaled to 0.6 and placed
            // 100 pixels left of the items. It is drawn first so the items sit on top. Its y is
            // 100 + 60 × cursor; cursor 2 gives 220, the third item's y.
            sprite.Draw(menu_tex, new Vector2(cop_x - 100, cop_y + menu_dist * cursor), new Rectangle(0, 0, 400, 100), new Color(new Vector4(1, 1, 1, alfa)), MathHelper.ToRadians(0), new Vector2(50, 50), 0.6f, SpriteEffects.None, 0);
            // The four entries come from rows 100, 200, 300 of menu_tex (0, 100 and 300 for the
            // first three columns). Each is centred by a (100, 50) origin at x 520 and y 100, 160,
            // 220, 280.
            sprite.Draw(menu_tex, new Vector2(cop_x, cop_y), new Rectangle(0, 100, 200, 100), new Color(new Vector4(1, 1, 1, alfa)), MathHelper.ToRadians(0), new Vector2(100, 50), 1.0f, SpriteEffects.None, 0);

            cop_y += menu_dist;
            sprite.Draw(menu_tex, new Vector2(cop_x, cop_y), new Rectangle(200, 100, 200, 100), new Color(new Vector4(1, 1, 1, alfa)), MathHelper.ToRadians(0), new Vector2(100, 50), 1.0f, SpriteEffects.None, 0);
            cop_y += menu_dist;
            sprite.Draw(menu_tex, new Vector2(cop_x, cop_y), new Rectangle(0, 200, 250, 100), new Color(new Vector4(1, 1, 1, alfa)), MathHelper.ToRadians(0), new Vector2(100, 50), 1.0f, SpriteEffects.None, 0);
            cop_y += menu_dist;
            sprite.Draw(menu_tex, new Vector2(cop_x, cop_y), new Rectangle(0, 300, 200, 100), new Color(new Vector4(1, 1, 1, alfa)), MathHelper.ToRadians(0), new Vector2(100, 50), 1.0f, SpriteEffects.None, 0);
            cop_y += menu_dist;
            
            sprite.End();

            // Panel overlay drawn over the finished menu. The base image uses alpha 0.95 × 0.95 =
            // 0.9025, then the chosen label is drawn additively. Both are centred at (320, 240) by
            // a matching origin and scaled to 0.85.
            if (select_hard_mode)
            {
                const float menu_alfa = 0.95f;
                const float scl = 0.85f;
                sprite.Begin(SpriteBlendMode.AlphaBlend);
                sprite.Draw(sub_menu_tex, new Vector2(320, 240), new Rectangle(0, 0, 640, 480), new Color(1, 1, 1, menu_alfa*0.95f), 0, new Vector2(320, 240), scl, SpriteEffects.None, 0);
                sprite.End();

                

                sprite.Begin(SpriteBlendMode.Additive);
                // select_key 0 shows normal_tex; 1 shows hard_tex.
                if (select_key == 0)
                {
                    sprite.Draw(normal_tex, new Vector2(320, 240), new Rectangle(0, 0, 640, 480), new Color(1, 1, 1, menu_alfa), 0, new Vector2(320, 240), scl, SpriteEffects.None, 0);
                }
                else
                {
                    sprite.Draw(hard_tex, new Vector2(320, 240), new Rectangle(0, 0, 640, 480), new Color(1, 1, 1, menu_alfa), 0, new Vector2(320, 240), scl, SpriteEffects.None, 0);
                }

                sprite.End();

            }
            
        }

    }


}
