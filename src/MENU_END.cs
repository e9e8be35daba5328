/*
 * Plays an ending sequence as a menu screen, driven by three counters. Update advances them
 * strictly in order: timer climbs to 100, then timer_3 counts up to 441 once timer passes 90, then
 * timer_2 counts to 600 and flg becomes 1. Draw reads those counters every frame. An overlay on
 * the first image fades in with timer_3 and fades out as timer_2 brings up a looping, vertically
 * scrolled background, while four strips of a roll image slide in from both sides, one row after
 * another. re_set zeroes the counters so the sequence can replay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class MENU_END : MENU_BASE
    {

        /// <summary>
        /// Drawn tinted at full strength from the first frame; tex2 is drawn over it with an alpha
        /// that Draw derives from timer_3 and timer_2.
        /// </summary>
        Texture2D tex;
        Texture2D tex2;
        /// <summary>
        /// Stepped by 2 per Update up to 100, which takes 50 updates; timer_3 starts counting once
        /// this exceeds 90.
        /// </summary>
        float timer=0;
        /// <summary>
        /// Counts to 600 only after timer_3 passes 440. It drives the overlay fade-out and the
        /// background fade-in, both complete at 120, and the roll slide, where every row is in
        /// place by 330.
        /// </summary>
        float timer_2 = 0;
        /// <summary>
        /// Runs from 0 to 441. Draw turns the first 260 counts into the overlay fade-in, and the
        /// rest act as a hold before timer_2 starts.
        /// </summary>
        float timer_3 = 0;
        float alfa = 0;



        Texture2D end_bg;
        Texture2D end_roll;
        /// <summary>
        /// Vertical offset of the looping background. It is advanced once per Draw call, not per
        /// Update, and wraps to 0 after passing 480.
        /// </summary>
        float op_bg_1_scroll_timer = 0;

        public MENU_END(Game game, All_effect AL)
            : base(game, AL)
        {
            this_game = game;
            // Counters are zeroed before first use; menu_type and next_menu_type are base fields
            // set to -1 and 0 here.
            re_set();
            menu_type = -1;
            next_menu_type = 0;
        }

        protected override void LoadContent()
        {
            tex = this_game.Content.Load<Texture2D>("TEX/GO_BG");
            tex2 = this_game.Content.Load<Texture2D>("TEX/GO_TEX");
            end_bg = this_game.Content.Load<Texture2D>("TEX/end_BG");
            end_roll = this_game.Content.Load<Texture2D>("TEX/end_TEX");
            base.LoadContent();
        }

        /// <summary>
        /// Zeroing every counter replays the whole sequence: the timer fade, the timer_3 phase,
        /// then the timer_2 phase. base.re_set runs after this class's fields are cleared.
        /// </summary>
        public override void re_set()
        {
            timer = 0;
            timer_2 = 0;
            timer_3 = 0;
            alfa = 0;

            op_bg_1_scroll_timer = 0;

            base.re_set();
        }


        public override void Update(GameTime gameTime)
        {
            // Counters move only while flg is 0. Once timer_2 reaches 600, flg becomes 1 and all
            // three freeze at their final values.
            if (flg == 0)
            {
                if (timer < 100)
                {
                    timer+=2;
                }
                // timer is incremented before this check in the same Update. timer_3 first counts
                // on update 46, when timer reaches 92, and reaches 441 on update 486, so timer_2
                // starts on update 487.
                if (timer_3 > 440)
                {
                    if (timer_2 < 600)
                    {
                        timer_2++;
                    }
                    else
                    {
                        flg=1;
                    }
                }
                else
                {
                    if (timer > 90) 
                    {
                        timer_3++;
                    }
                }
            }
            alfa = timer / 100;
        }


        public override void Draw(GameTime gameTime)
        {
            float fade_in = 0;
            float bg_alfa = 0;
            float alfa = 0;

            // Overlay alpha rises with timer_3 and falls with timer_2. For example, timer_3=130
            // gives 0.5; past 260 it is clamped to 1, and timer_2=60 then gives 1-0.5=0.5,
            // reaching 0 at timer_2=120. timer_2 only moves after fade_in is already 1, so the
            // difference stays within 0..1.
            fade_in = timer_3 / 260;
            if (fade_in > 1)
            {
                fade_in = 1;
            }
            bg_alfa = timer_2 / 120;
            if (bg_alfa > 1)
            {
                bg_alfa = 1;
            }

            alfa = fade_in - bg_alfa;

            sprite.Begin(SpriteBlendMode.Additive);
                sprite.Draw(tex, new Vector2(0, 0), new Rectangle(0, 0, 640, 480), new Color(new Vector4(0.8f, 1, 1, 1)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            sprite.Draw(tex2, new Vector2(0, 0), new Rectangle(0, 0, 640, 480), new Color(new Vector4(1, 1, 1, alfa)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                
            sprite.End();

            sprite.Begin(SpriteBlendMode.Additive);
            //ｽｸﾛｰﾙ1
            op_bg_1_scroll_timer += 1;
            // Wrapping at 480 keeps the offset within one screen height, so the two copies below
            // always tile the screen vertically.
            if (op_bg_1_scroll_timer > 480)
            {
                op_bg_1_scroll_timer = 0;
            }
            // Static full-strength background, faded in by bg_alfa, under two quarter-strength
            // scrolling copies.
            sprite.Draw(end_bg, new Vector2(0, 0), new Rectangle(0, 0, 640, 480), new Color(new Vector4(1, 1, 1, bg_alfa)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            // One copy is drawn at the offset and cropped to 480-offset rows so it ends at the
            // screen bottom; the other sits one screen higher. For example, at offset 100 they
            // cover y 100..480 and -380..100.
            sprite.Draw(end_bg, new Vector2(0, op_bg_1_scroll_timer), new Rectangle(0, 0, 640, (int)(480 - op_bg_1_scroll_timer)), new Color(new Vector4(255, 255, 255, 0.25f * bg_alfa)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.1f);
            sprite.Draw(end_bg, new Vector2(0, -480 + op_bg_1_scroll_timer), new Rectangle(0, 0, 640, 480), new Color(new Vector4(255, 255, 255, 0.25f * bg_alfa)), 0, Vector2.Zero, 1, SpriteEffects.None, 0.1f);

            


            sprite.End();

            sprite.Begin(SpriteBlendMode.Additive);

            // Each of the four 100-pixel rows of end_roll is split at a different x: 500, 200, 107
            // and 300. The left piece slides in from the left and the right piece from the right
            // edge, meeting at the split so the row reads whole. Rows start at y 40 and step down
            // by roll_line_width.
            float base_pos_y = 40;
            float roll_y_width = 140;
            float roll_x_width = 140;
            float roll_line_width = 100;
            //1Çﬂ
            float t_draw_x = 0;
            // slide_time stays negative until timer_2 reaches 50, which keeps the first row off
            // screen. For example, slide_time 70 puts the left piece at -500+500/140*70=-250 and
            // the right piece at 640-70=570. Both stop at slide_time 140, which is timer_2=120.
            float slide_time = timer_2 * 2 - 100;
            t_draw_x = -500 + 500 / roll_y_width * slide_time;
            if (t_draw_x > 0)
            {
                t_draw_x = 0;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(0, 0, 500, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            t_draw_x = 640 - 140 / roll_x_width * slide_time;
            if (t_draw_x < 500)
            {
                t_draw_x = 500;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(500, 0, 140, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            base_pos_y += roll_line_width;

            //2îÃ
            t_draw_x = -200 + 200 / roll_y_width * (slide_time - roll_y_width);
            if (t_draw_x > 0)
            {
                t_draw_x = 0;
            } 
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(0, 0 + 100, 200, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            t_draw_x = 640 - 440 / roll_x_width * (slide_time - roll_y_width);
            if (t_draw_x < 200)
            {
                t_draw_x = 200;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(200, 100, 440, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            base_pos_y += roll_line_width;
            
            //3îÃ
            t_draw_x = -107 + 107 / roll_y_width * (slide_time - roll_y_width * 2);
            if (t_draw_x > 0)
            {
                t_draw_x = 0;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(0, 0 + 200, 107, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            t_draw_x = 640 - 533 / roll_x_width * (slide_time - roll_y_width * 2);
            if (t_draw_x < 107)
            {
                t_draw_x = 107;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(107, 200, 533, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            base_pos_y += roll_line_width;

            //4îÃ
            t_draw_x = -300 + 300 / roll_y_width * (slide_time - roll_y_width * 3);
            if (t_draw_x > 0)
            {
                t_draw_x = 0;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(0, 0 + 300, 300, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            t_draw_x = 640 - 340 / roll_x_width * (slide_time - roll_y_width * 3);
            if (t_draw_x < 300)
            {
                t_draw_x = 300;
            }
            sprite.Draw(end_roll, new Vector2(t_draw_x, (float)(base_pos_y)), new Rectangle(300, 300, 340, (int)(roll_line_width)), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            base_pos_y += roll_line_width;
            


            sprite.End();

        }

    }

}
