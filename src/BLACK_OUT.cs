/*
 * Screen transition overlay driven by flg. start() resets both timers and sets flg to 1, then
 * Update raises timer by 2.5 per call up to timer_max and holds at flg 2. Once flg is 3, timer_2
 * rises the same way until flg returns to 0 and Draw stops. alfa = (timer - timer_2) / timer_max
 * therefore ramps from 0 to 1 and back to 0. mode 0 draws a black fade, 1 draws two sliding
 * shutter images, and 3 draws both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class BLACK_OUT : MENU_BASE
    {
        Texture2D tex;
        Texture2D shatter_top;
        Texture2D shatter_bottom;
        float timer;
        float timer_2;
        float timer_max;
        float alfa;
        int mode;

        public BLACK_OUT(Game game, All_effect AL)
            : base(game,AL)
        {
            this_game = game;

            re_set();

            menu_type = 1;
            next_menu_type = 99;

            this.DrawOrder = 100;

        }

        protected override void LoadContent()
        {
            tex = this_game.Content.Load<Texture2D>("TEX/BG_TEX_1");
            shatter_top = this_game.Content.Load<Texture2D>("TEX/change_bg_top");
            shatter_bottom = this_game.Content.Load<Texture2D>("TEX/change_bg_under");

            base.LoadContent();
        }

        public override void re_set()
        {
            timer = 0;
            timer_2 = 0;
            timer_max = 100;
            alfa = 0;
            mode = 0;

            base.re_set();
        }

        /// <summary>
        /// Example: with timer_max 100, timer reaches 100 after 40 updates, and flg becomes 2 on
        /// the 41st.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            
            if( flg == 1 )
            {
                if( timer < timer_max)
                {
                    timer += 2.5f;
                }
                else
                {
                    flg = 2;
                }
            }

            if (flg == 3)
            {
                if (timer_2 < timer_max)
                {
                    timer_2 += 2.5f;
                }
                else
                {
                    flg = 0;
                }
            }

            alfa = (timer - timer_2) / timer_max;
            
        }

        /// <summary>
        /// tm sets the length of each phase, which lasts about tm / 2.5 updates.
        /// </summary>
        public void start(int md,float tm)
        {
            timer = 0;
            timer_2 = 0;
            timer_max = tm;
            mode = md;
            flg = 1;
        }

        public override void Draw(GameTime gameTime)
        {
            if( flg == 0 )
            {
                return;
            }

            if (mode == 0 || mode == 3)
            {
                sprite.Begin(SpriteBlendMode.AlphaBlend);
                sprite.Draw(
                    white_tex,
                    Vector2.Zero,
                    new Color(new Vector4(0, 0, 0, alfa)));
                sprite.End();
            }

            // The shutter offset moves 2.4 times faster than alfa and is capped at 1, so the
            // halves slide from ±380 to 0 and are closed once alfa reaches about 0.42, well before
            // the black fade completes.
            if (mode == 1 || mode == 3)
            {
                float mx = 380;
                float a_val = (timer - timer_2) / timer_max * 2.4f;
                if( a_val > 1f ){ a_val = 1; }

                a_val = mx * a_val;

                sprite.Begin();
                sprite.Draw(
                    shatter_top,
                    new Vector2(0,-mx+a_val),
                    Color.White
                    );
                sprite.Draw(
                    shatter_bottom,
                    new Vector2(0, mx-a_val),
                    Color.White
                    );

                sprite.End();
            }
        }
    }
}
