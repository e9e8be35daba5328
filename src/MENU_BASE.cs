/*
 * Serves as a base drawable component for menu screens: it keeps an integer state flag that
 * callers read and set, holds current and next menu type values for callers to query, and creates
 * a sprite batch and white texture at load time for drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class MENU_BASE : DrawableGameComponent
    {
        protected Game this_game;

        protected SpriteBatch sprite;
        protected Texture2D white_tex;

        protected int flg;

        protected int menu_type;
        protected int next_menu_type;

        protected All_effect all_e;

        public MENU_BASE(Game game, All_effect AL) : base(game)
        {
            flg = 0;
            all_e = AL;
        }

        protected override void LoadContent()
        {
            sprite = new SpriteBatch(GraphicsDevice);
            white_tex = this_game.Content.Load<Texture2D>("TEX/white");
        }
        public void set_flg(int x)
        {
            flg = x;
        }
        public int get_flg()
        {
            return flg;
        }

        /// <summary>
        /// Puts flg back to 0, the value the constructor starts with; subclasses can override this
        /// to clear their own state.
        /// </summary>
        public virtual void re_set()
        {
            flg = 0;
        }
        public int get_menu_type()
        {
            return menu_type;
        }
        public int get_next_menu_type()
        {
            return next_menu_type;
        }
    }
}
