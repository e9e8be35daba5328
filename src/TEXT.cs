/*
 * Animates and draws the ARENA_RECOVERY banner as a two-part show. set_text_flg starts a frame
 * counter in text_flg, and move advances it on each Update and maps it to color, scale and
 * position. draw_text renders every active banner twice, once as is and once turned 180 degrees
 * about the center of a 640 by 480 screen, adding horizontal wrap copies. The texture loads in the
 * constructor, but the sprite batch is only created in LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class TEXT : TEX_base
    {
        /// <summary>
        /// J_MAX sizes the local arrays and is passed to the base class along with the game.
        /// </summary>
        private const int J_MAX = 2;

        private Texture2D TXT;

        SpriteBatch spriteBatch;
        Vector3[] scale_def = new Vector3[J_MAX];
        int[] scale_type = new int[J_MAX];
        int[] text_flg = new int[J_MAX];
        Vector4[] color_add = new Vector4[J_MAX];
        
        EYE_STATE eye;

        public TEXT(Game game, EYE_STATE E, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            eye = E;
            rnd = new System.Random(Random_Seed);
            TXT = this_game.Content.Load<Texture2D>("TEXTEFFECT/ARENA_RECOVERY");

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
            }
            // DrawOrder 99 draws this text after the warning strip at 97.
            this.DrawOrder = 99;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(base.GraphicsDevice);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            move();
        }

        protected void move()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (text_flg[i] > 0)
                {
                    // text_flg counts frames from 1, advancing once per Update. The ranges below
                    // form a timeline of 160 frames.
                    text_flg[i]++;

                    // Frames 2 to 10 are a hidden pause, with the banner held at 0.2 scale.
                    if (text_flg[i] <= 10)
                    {
                        color[i] = Vector4.Zero;
                        scale[i] = new Vector3(320, 200, 0) * 0.2f;
                        moved_flg[i] = false;
                    }
                    else if (text_flg[i] > 10 && text_flg[i] <= 20)
                    {
                        // First appearance: alpha rises to 10/30 by frame 20 while the scale grows
                        // from 0.2 to 1.0 of the 320 by 200 base. At frame 15 the scale is 0.6.
                        color[i] = new Vector4(1, 1, 1, ((float)text_flg[i] - 10) / 30);
                        scale[i] = new Vector3(320, 200, 0) * (((float)(text_flg[i] - 10) / 10) * 0.8f + 0.2f);
                    }
                    else if (text_flg[i] > 20 && text_flg[i] <= 40)
                    {
                        color[i] = new Vector4(1, 1, 1, ((float)20 / 30));
                        // Alpha holds at 20/30 while the scale creeps from 1.0 to 1.2 at frame 40.
                        scale[i] = new Vector3(320, 200, 0) * (((float)(text_flg[i] - 20) / 10) * 0.1f + 1.0f);

                        moved_flg[i] = false;
                    }
                    else if (text_flg[i] > 40 && text_flg[i] <= 50)
                    {
                        // On frame 41 the banner is pushed down by 120 and then lifted 12 per
                        // frame. It starts 108 below its place and is back exactly at frame 50,
                        // fading to zero on the way.
                        if (!moved_flg[i])
                            pos[i].Y += ((50 - text_flg[i]) + 1) * 12;
                        moved_flg[i] = true;

                        color[i] = new Vector4(1, 1, 1, ((float)20 / 30)*(50 - text_flg[i])/10);
                        scale[i] = new Vector3(320, 200, 0) * (1.1f - ((float)(text_flg[i] - 40) / 10) * 0.1f);
                        pos[i].Y -= 12;
                    }
                    else if (text_flg[i] > 50 && text_flg[i] <= 90)
                    {
                        // Frames 51 to 90 hide the banner again before the second appearance.
                        color[i] = Vector4.Zero;
                        scale[i] = new Vector3(320, 200, 0) * 0.2f;

                        moved_flg[i] = false;
                    }
                    else if (text_flg[i] > 90 && text_flg[i] <= 100)
                    {
                        // Second appearance: alpha rises 0.1 per frame to full at frame 100, and
                        // the scale grows from 0.37 to 1.0.
                        color[i] = new Vector4(1, 1, 1, ((float)text_flg[i]-90) / 10);
                        scale[i] = new Vector3(320, 200, 0) * (0.3f + ((float)(text_flg[i] - 90) / 10) * 0.7f);
                    }
                    else if (text_flg[i] > 100 && text_flg[i] <= 130)
                    {
                        color[i] = new Vector4(1, 1, 1, 1);
                        scale[i] = new Vector3(320, 200, 0) * 1.0f;
                    }
                    else if (text_flg[i] > 130 && text_flg[i] <= 160)
                    {
                        // After 30 frames at full size, alpha falls to zero by frame 160.
                        color[i] = new Vector4(1, 1, 1, (160-(float)text_flg[i]) / 30);
                        scale[i] = new Vector3(320, 200, 0) ;
                    }
                    else
                    {
                        // Past frame 160 the slot returns to idle, which lets set_text_flg start
                        // it again.
                        text_flg[i] = 0;
                        color[i] = new Vector4(1, 1, 1, 0);
                        scale[i] = Vector3.Zero;

                        moved_flg[i] = false;
                    }
                }
            }
        }

        public void set_text_flg(int i)
        {
            // A call while the banner is still running is ignored, so the show never restarts
            // midway.
            if (text_flg[i] == 0)
            {
                text_flg[i] = 1;
                color[i] = Vector4.Zero;
                color_add[i] = Vector4.Zero;
            
                // The banner starts at (320, 240), the center of the 640 by 480 area that the
                // mirroring in draw_text assumes.
                pos[i] = new Vector3(320, 240 - 0 *12, 0);
            
            }
        }

        public override void Draw(GameTime gameTime)
        {
            draw_text();
        }
        public void draw_text()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
               SpriteSortMode.Deferred, SaveStateMode.None);

            // Pass j = 1 mirrors the point through (320, 240) and turns the sprite 180 degrees,
            // giving an upside-down copy on the opposite side.
            for (int j = 0; j < J_MAX; j++)
            {
                for (int i = 0; i < C_MAX; i++)
                {
                    if (text_flg[i] > 0)
                    {
                        Vector4 c = color[i];
                        Vector2 p = new Vector2(pos[i].X, pos[i].Y);
                        if (j == 1)
                        {
                            p.Y = 480 - p.Y;
                            p.X = 640 - p.X;
                        }
                        float R = 0;
                        if (j == 1)
                            R = MathHelper.ToRadians(180);

                        // The 640 by 200 source is centered on its midpoint. The (320, 200) base
                        // scale divided by (200, 100) becomes (1.6, 2.0), so at full size the
                        // banner covers 1024 by 400 pixels.
                        spriteBatch.Draw(TXT, p, new Rectangle(0, 0, 320 * 2, 200),
                            new Color(c), R, new Vector2(320, 100), new Vector2(scale[i].X/200, scale[i].Y/100), SpriteEffects.None, 0);

                        
                        // A banner left of center gets a copy 640 to the right, and one right of
                        // center gets a copy 640 to the left, so text running off one edge shows
                        // on the other. At exactly X = 320 no copy is drawn.
                        if (p.X < 320)
                            spriteBatch.Draw(TXT, p + new Vector2(640, 0), new Rectangle(0, 0, 320 * 2, 200),
                            new Color(c), R, new Vector2(320, 100), new Vector2(scale[i].X / 200, scale[i].Y / 100), SpriteEffects.None, 0);
                        if (p.X > 320)
                            spriteBatch.Draw(TXT, p - new Vector2(640, 0), new Rectangle(0, 0, 320 * 2, 200),
                            new Color(c), R, new Vector2(320, 100), new Vector2(scale[i].X / 200, scale[i].Y / 100), SpriteEffects.None, 0);
                    }
                }
            }
            spriteBatch.End();
        }
    }
}
