/*
 * Draws one full-screen radial blur burst centred on a projected world point. set_text_flg arms
 * slot 0 with colour, lifetime, blur strength, scale and an optional overlay texture flag, Update
 * advances the burst's frame counter and fades its alpha, and Draw captures the back buffer and
 * redraws it through the loaded Basic shader while the counter is positive. LoadContent must run
 * first, as it creates the sprite batch and the screen-sized resolve target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
	class INTENSIVEFFECT : TEX_base
	{
		/// <summary>
		/// Only one slot exists; set_text_flg always writes index 0, so a new call restarts the
		/// running burst rather than adding a second one.
		/// </summary>
		private const int J_MAX = 1;

		Texture2D TXT_FONT;
		SpriteBatch spriteBatch;
		Effect effect;
		ResolveTexture2D resolveTarget;

		int T_W;
		int T_H;


		Vector3[] scale_def = new Vector3[J_MAX];
		int[] scale_type = new int[J_MAX];
		float[] bom_scale = new float[J_MAX];
		float[] bom_power = new float[J_MAX];

		bool[] bom_txt = new bool[J_MAX];

		int[] text_flg = new int[J_MAX];


		Vector4[] color_add = new Vector4[J_MAX];

		public INTENSIVEFFECT(Game game, EYE_STATE E, int Random_Seed)
			: base(J_MAX, game, E, Random_Seed)
		{
			this_game = game;

			rnd = new Random(Random_Seed);

			//テクスチャ読み込み
			TXT_FONT = this_game.Content.Load<Texture2D>("TEXTEFFECT/INTE/INTE_TEX");
			//エフェクト読み込み
			effect = this_game.Content.Load<Effect>("TEXTEFFECT/INTE/Basic");

			//変数初期化
			for (int i = 0; i < C_MAX; i++)
			{
				flg[i] = false;
				moved_flg[i] = false;

				pos[i] = Vector3.Zero;
				old_pos[i] = Vector3.Zero;
				old_roll[i] = Vector3.Zero;
				old_v[i] = Vector3.Zero;

				roll[i] = Vector3.Zero;
				scale[i] = Vector3.One;
				scale_def[i] = Vector3.One;

				speed[i] = Vector3.Zero;
				accel[i] = Vector3.Zero;

				action_timer[i] = 0;
				lost_timer[i] = 0;
				lost_timer_def[i] = 0;

				move_roll[i] = Vector3.Zero;
				roll_speed[i] = Vector3.Zero;

				alfa[i] = -1;

				color[i] = Vector4.One;

				bom_scale[i] = 1;
				bom_power[i] = 1;

				bom_txt[i] = false;
			}

			//描画順
			DrawOrder = 94;
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			PresentationParameters pp = GraphicsDevice.PresentationParameters;

			int width = pp.BackBufferWidth;
			int height = pp.BackBufferHeight;

			SurfaceFormat format = pp.BackBufferFormat;
			resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, format);


			T_H = height;
			T_W = width;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void Update(GameTime gameTime)
		{
			move();
		}

		protected void move()
		{
			for (int i = 0; i < C_MAX; ++i)
			{
				//移動処理===============================================================================
				if (text_flg[i] > 0)
				{
					text_flg[i]++;

					// Alpha falls linearly from just under 2 to 0 over the lifetime: with
					// lost_timer_def of 60, a counter of 2 gives 2*58/60 ≈ 1.93, 30 gives 1.0 and
					// 60 gives 0.
					color[i].W = 2 * (lost_timer_def[i] - text_flg[i]) / lost_timer_def[i];

					if (text_flg[i] > lost_timer[i])
					{
						// The counter is compared with lost_timer, which set_text_flg sets equal
						// to lost_timer_def, so the burst ends on the frame after the alpha
						// reaches 0.
						text_flg[i] = 0;

						color[i] = Vector4.Zero;
					}
				}
			}

		}


		public void set_text_flg(float lt, Vector3 P, float SCL, float POW, bool TXT, Vector4 COL)
		{
			// Converts the world point to screen pixels with the camera's view and projection, so
			// pos holds the screen X and Y later used as the blur centre.
			Vector3 pos1 = GraphicsDevice.Viewport.Project(
				P, eyes.get_projection(), eyes.get_view(), Matrix.Identity
			);

			int i = 0;

			//発生させる
			text_flg[i] = 1;

			//色
			color[i] = COL;

			//位置
			pos[i] = pos1;

			//消えるまでの時間
			lost_timer[i] = lt;

			//消えるまでの時間(元)
			lost_timer_def[i] = lost_timer[i];

			//爆発の勢い
			bom_power[i] = POW;

			//爆発時の拡大サイズ
			bom_scale[i] = SCL;

			//テキスト描写でよいかどうか
			bom_txt[i] = TXT;
		}

		public override void Draw(GameTime gameTime)
		{
			draw_text();
		}

		public void draw_text()
		{
			int i = 0;

			{
				if (text_flg[i] > 0)
				{
					//バックバッファをリゾルブターゲットにコピー
					GraphicsDevice.ResolveBackBuffer(resolveTarget);

					#region bg
					spriteBatch.Begin(SpriteBlendMode.None);

					//ぶら下げておいた背景テクスチャを描画
					spriteBatch.Draw(resolveTarget, new Rectangle(0, 0, T_W, T_H), Color.White);

					spriteBatch.End();
					#endregion


					//ブラー元テクスチャ
					Texture2D blurTexture = resolveTarget;


					spriteBatch.Begin(
						SpriteBlendMode.AlphaBlend,
						SpriteSortMode.Deferred,
						SaveStateMode.None
					);

					//エフェクトを適用して描画開始
					effect.Begin();
					effect.CurrentTechnique.Passes[0].Begin();

					//色の設定
					Vector4 color_make =color[i];

					effect.Parameters["color"].SetValue(color_make);
					


					//シェーダーに値を渡す
					effect.Parameters["m_BlurPower"].SetValue(5 + (bom_power[i] * text_flg[i]/lost_timer_def[i]));

					//テクスチャ拡大サイズ
					effect.Parameters["scale"].SetValue(bom_scale[i]);


					//ブラーの量
					effect.Parameters["m_TU"].SetValue(1.0f / 640);
					// The texel steps and the centre below assume a 640x480 frame, while the
					// background pass above uses the actual back buffer size.
					effect.Parameters["m_TV"].SetValue(1.0f / 480);

					//ブラーの中心
					float tex_center_x = pos[i].X / 640;
					// Screen pixels become texture coordinates: a burst at (320, 240) gives a
					// centre of (0.5, 0.5).
					float tex_center_y = pos[i].Y / 480;

					effect.Parameters["m_CenterTexel"].SetValue(new Vector2(tex_center_x, tex_center_y));


					//明るく元気な文字
					if (bom_txt[i] == true)
					{
						spriteBatch.Draw(
							TXT_FONT,
							new Vector2(320, 240),
							new Rectangle(0, 0, 640, 480),
							new Color(new Vector4(
								color[i].X,
								color[i].Y,
								color[i].Z,
								color[i].W * 0.5f)),
							0f,
							new Vector2(320, 240),
							1f,
							SpriteEffects.None,
							0
						);
					}

					//ブラーをかけたテクスチャをでっかく描画
					spriteBatch.Draw(
						blurTexture, 
						new Vector2(320, 240), 
						new Rectangle(0, 0, 640, 480),
						new Color(Vector4.One),
						0f,
						new Vector2(320, 240),
						1f,
						SpriteEffects.None,
						0
					);

					effect.CurrentTechnique.Passes[0].End();
					effect.End();
					spriteBatch.End();
				}
			}
		}

	}
}
