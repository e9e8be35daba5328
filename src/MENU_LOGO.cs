/*
 * Shows a logo screen: the background texture is drawn opaque, the logo texture is drawn over it
 * with an alpha that fades in, and flg is set to 1 after a fixed delay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	/// <summary>
	/// メニュー画面
	/// </summary>
	class MENU_LOGO:MENU_BASE
	{
		private Texture2D tex;
		private Texture2D tex2;
		float timer;
		float timer_2;
		float alfa;

		public MENU_LOGO(Game game, All_effect AL)
			: base(game, AL)
		{
			this_game = game;
			re_set();
			menu_type = 0;
			next_menu_type = 1;
		}
		protected override void LoadContent()
		{
			tex = this_game.Content.Load<Texture2D>("TEX/LOGO_BG");
			tex2 = this_game.Content.Load<Texture2D>("TEX/LOGO_TEX");
			base.LoadContent();
		}
		public override void re_set()
		{
			timer = 0;
			timer_2 = 0;
			alfa = 0;
			base.re_set();
		}

		public override void Update(GameTime gameTime)
		{
			if (flg == 0)
			{
				if (timer < 100)
				{
					timer += 2;
				}
				if (timer_2 < 180)
				{
					timer_2++;
				}
				else
				{
					// timer_2 reaches 180 on the 180th update, so flg turns 1 on the update after
					// that.
					flg = 1;
				}
			}
			// timer climbs by 2 to exactly 100, so alfa runs 0, 0.02, … 1.0 over 50 updates and
			// then holds at full opacity.
			alfa = timer / 100;
		}

		public override void Draw(GameTime gameTime)
		{
			sprite.Begin(SpriteBlendMode.AlphaBlend);
			sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(1, 1, 1, 1)));
			sprite.Draw(tex2, Vector2.Zero, new Color(new Vector4(1, 1, 1,alfa)));
			sprite.End();
		}
	}
}
