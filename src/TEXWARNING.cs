/*
 * Animates and draws the ARENA_WARNING strip. set_text_flg starts a 300-frame run from above the
 * screen. move scrolls the strip left 6 and down 2.2 per frame while fading it out. draw_text
 * renders it plus a copy turned 180 degrees about the screen center, with horizontal wrap copies.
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
    class TEXWARNING : TEX_base
    {
        private const int J_MAX = 2;

        private Texture2D TXT;

        SpriteBatch spriteBatch;
        Vector3[] scale_def = new Vector3[J_MAX];
        int[] scale_type = new int[J_MAX];
        int[] text_flg = new int[J_MAX];
        Vector4[] color_add = new Vector4[J_MAX];

        public TEXWARNING(Game game, EYE_STATE E, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            rnd = new System.Random(Random_Seed);
            TXT = this_game.Content.Load<Texture2D>("TEXTEFFECT/ARENA_WARNING");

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
            // DrawOrder 97 draws this strip before the recovery text at 99.
            this.DrawOrder = 97;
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
                    text_flg[i]++;
                    float t = 300;
                    Vector4 c = new Vector4(1, 1, 1, 1) * 1.0f;
                    // Alpha is (300 - text_flg) / 300, falling linearly to 0 at frame 300. One
                    // frame later the slot resets.
                    c.W = (t - text_flg[i]) / t;
                    color[i] = c;
                    // Only X at 1 and Z at 0.5 are used when drawing, which gives a 640 by 50
                    // strip.
                    scale[i] = new Vector3(1, 1, 0.5f);
                    // Over the run the strip travels from Y = -50 down to about 610.
                    pos[i].Y += 2.2f;
                    pos[i].X -= 6;
                    // X jumps back to 320 once it passes -320. Starting at 320 and moving 6 per
                    // frame, that happens on the 107th move.
                    if (pos[i].X <= -320)
                        pos[i].X = 320;
                    if (pos[i].X >= 320 + 640)
                        pos[i].X = 320;
                    // Ending a run zeroes text_flg, so set_text_flg can start a new one.
                    if (text_flg[i] > t)
                    {
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;
                    }
                }
            }
        }

        public void set_text_flg(int i)
        {
            if (text_flg[i] == 0)
            {
                // Starting a run forces a full garbage collection before the slot is armed.
                GC.Collect();
                text_flg[i] = 1;
                color[i] = Vector4.Zero;
                color_add[i] = Vector4.Zero;
                // Each run starts centered horizontally and 50 pixels above the top edge.
                pos[i] = new Vector3(320, -50, 0);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            draw_text();
        }
        public void draw_text()
        {
            spriteBatch.Begin();

            for (int j = 0; j < J_MAX; j++)
            {
                for (int i = 0; i < C_MAX; i++)
                {
                    if (text_flg[i] > 0)
                    {
                        Vector4 c = color[i];
                        Vector2 p = new Vector2(pos[i].X, pos[i].Y);
                        // Pass j = 1 mirrors the point through (320, 240) and turns the strip 180
                        // degrees.
                        if (j == 1)
                        {
                            p.Y = 480 - p.Y;
                            p.X = 640 - p.X;
                        }
                        float R = 0;
                        if (j == 1)
                            R = MathHelper.ToRadians(180);

                        spriteBatch.Draw(TXT, p, new Rectangle(0, 0, 640, 100),
                            new Color(c), R, new Vector2(320, 50), new Vector2(scale[i].X, scale[i].Z), SpriteEffects.None, 0);

                        
                        // A strip left of center gets a copy 640 to the right, and one right of
                        // center gets a copy 640 to the left, so the scrolling text wraps across
                        // the screen edge.
                        if (p.X < 320)
                            spriteBatch.Draw(TXT, p + new Vector2(640, 0), new Rectangle(0, 0, 640, 100),
                            new Color(c), R, new Vector2(320, 50), new Vector2(scale[i].X, scale[i].Z), SpriteEffects.None, 0);
                        if (p.X > 320)
                            spriteBatch.Draw(TXT, p - new Vector2(640, 0), new Rectangle(0, 0, 640, 100),
                            new Color(c), R, new Vector2(320, 50), new Vector2(scale[i].X, scale[i].Z), SpriteEffects.None, 0);
                    }
                }
            }
            spriteBatch.End();
        }
    }
}
