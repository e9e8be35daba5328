/*
 * Plays a timed two-part text banner for up to J_MAX slots. set_text_flg arms a slot with a type.
 * move then adds 10 to each armed slot's counter every update and derives its color, its additive
 * glow color and its X/Z scale from that counter. draw_text renders each armed slot as a left and
 * a right 100x100 cell from one texture, placed either side of the point (320, 240). The counter
 * is also the slot's state: 0 is idle, any positive value is playing, and move sets it back to 0
 * when the animation ends.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class TXTBGEFFECT : TEX_base
    {
        /// <summary>
        /// Slot count passed to the base class and the length of this class's per-slot arrays.
        /// </summary>
        const int J_MAX = 20;

        Texture2D TXT_FONT;
        SpriteBatch spriteBatch;

        Vector3[] scale_def = new Vector3[J_MAX];

        int[] scale_type = new int[J_MAX];
        /// <summary>
        /// Per-slot animation counter; 0 means idle, and positive values are advanced by move and
        /// select the phase.
        /// </summary>
        int[] text_flg = new int[J_MAX];
        /// <summary>
        /// Color used by the two additive draw passes; it rises and falls together with color.
        /// </summary>
        Vector4[] color_add = new Vector4[J_MAX];
        /// <summary>
        /// Type given to set_text_flg; types 0 and 7 get a longer fade-in and hold.
        /// </summary>
        int[] txt_type = new int[J_MAX];

        /// <summary>
        /// Loads the text atlas through the game's content manager as soon as the component is
        /// constructed, then resets the inherited per-slot state.
        /// </summary>
        public TXTBGEFFECT(Game game, EYE_STATE E, int Random_Seed)
            : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            rnd = new Random(Random_Seed);
            //テクスチャを読み込む
            TXT_FONT = this_game.Content.Load<Texture2D>("TEXTEFFECT/TEXT_EFFECT_TEX");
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
            // XNA draws components in ascending DrawOrder, so this banner is drawn after
            // components with lower values, such as the stage 6 enemy at 50.
            DrawOrder = 95; //auraを描画出来る物には必須　
        }
        protected override void LoadContent()
        {
            // SpriteBatch needs the graphics device, which is ready by the time LoadContent runs,
            // so draw_text must not run before this.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }



        public override void Initialize()
        {
            base.Initialize();

        }

        /// <summary>
        /// Advances the animation once per call and ignores gameTime, so banner length is counted
        /// in updates, not seconds.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            move();

        }


        /// <summary>
        /// With T = 100 (T = 400 for types 0 and 7), a slot fades in while its counter is at most
        /// T. It keeps its last values until T + 900 (T + 1300), fades out over the next 100 and
        /// then goes idle. Counters start at 1, so a type 1 slot runs 11, 21, ... 1101, about 110
        /// updates, and types 0 and 7 end at 1801.
        /// </summary>
        protected void move()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (text_flg[i] > 0)
                {
                    text_flg[i] += 10;

                    Vector4 p_color = new Vector4(1, 1, 1, 1)*0.4f;
                    p_color.W = 1;

                    Vector4 add_color = new Vector4(0.2f, 0.4f, 0.6f, 1);

                    float T=100;

                    if (txt_type[i] == 0 || txt_type[i] == 7)
                    {
                        T = 400;
                    }

                    // During the fade-in, color and glow scale with counter / T, X grows toward 1
                    // and Z shrinks from near 5 toward 1. For T = 100 and counter 11: factor 0.11,
                    // X = 0.11, Z = (500 - 44) / 100 = 4.56. The last fade-in step is 91, so the
                    // hold keeps X = 0.91 and Z = 1.36.
                    if (text_flg[i] <= T)
                    {
                        color[i] = p_color * text_flg[i] / T;
                        color_add[i] = add_color * text_flg[i] / T;
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= (text_flg[i] / T);
                        scale[i].Z *= (T*5-(float)text_flg[i]*4) / T;

                    }

                    // T is reused here: from this point it marks the end of the hold, so this step
                    // must come after the fade-in check.
                    if (txt_type[i] == 0 || txt_type[i] == 7)
                    {
                        T += 1300;
                    }
                    else
                    {
                        T += 900;
                    }
                    // During the fade-out over 100 counts, color and Z fall toward 0 while X
                    // stretches toward 5. With T = 1000 and counter 1011: factor 0.89, X = 11 * 5
                    // / 100 = 0.55, Z = 0.89.
                    if (text_flg[i] > T)
                    {
                        color[i] = p_color * ((T + 100 - text_flg[i]) / 100);
                        color_add[i] = add_color * ((T + 100 - text_flg[i]) / 100);
                        scale[i] = new Vector3(1, 1, 1);
                        scale[i].X *= ((text_flg[i] - T) * 5 / 100);
                        scale[i].Z *= ((T + 100 - text_flg[i]) / 100);

                    }

                    // Once past the fade-out, the slot returns to idle and its color is cleared.
                    if (text_flg[i] > T + 100)
                    {
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;
                    }
                }
            }
        }
        /// <summary>
        /// Arms slot i from the start; calling it on a playing slot restarts that slot's animation.
        /// draw_text also picks the atlas cell from i.
        /// </summary>
        public void set_text_flg(int i, int tt)
        {
            text_flg[i] = 1;
            txt_type[i] = tt;

            color[i] = Vector4.Zero;
            color_add[i] = Vector4.Zero;
        }
        public override void Draw(GameTime gameTime)
        {
            draw_text();

        }
        public void draw_text()
        {
            // Makes three passes over all armed slots. Pass 0 draws with default alpha blending
            // and color. Passes 1 and 2 draw additively with color_add, at a size that grows with
            // the counter, which layers a widening glow over the base text.
            for (int mode = 0; mode < 3; mode++)
            {
                Texture2D tex;
                if (mode == 0)
                {
                    tex = TXT_FONT;
                    spriteBatch.Begin();
                }
                else
                {
                    tex = TXT_FONT;
                    spriteBatch.Begin(SpriteBlendMode.Additive);
                }
                for (int i = 0; i < C_MAX; i++)
                {
                    if (text_flg[i] > 0)
                    {
                        Vector4 p_color;
                        if (mode == 0)
                        {
                            p_color = color[i];
                        }
                        else
                        {
                            p_color = color_add[i];
                        }

                        // h_bai is both the size factor and half the gap between the two halves;
                        // in pass 0 it is always 2. For pass 2 at counter 900: h_bai = 2 + 0.02 *
                        // 9 = 2.18 and v_bai = 2.18 + 0.04 * 9 = 2.54.
                        float h_bai = 2 + 0.01f * mode * ((float)text_flg[i] / 100);
                        float v_bai = h_bai + 0.02f * mode * ((float)text_flg[i] / 300) * ((float)text_flg[i] / 300);

                        // Slots 0 to 3 take the left cell pair in atlas rows 0 to 3, and slots
                        // from 4 take cells from x = 200 in row i - 4. The right half is normally
                        // the cell 100 pixels further right; slot 6 uses the same cell for both
                        // halves.
                        int px = 0;
                        int py = 0;
                        if (i <= 3)
                        {
                            py = i * 100;
                        }
                        if (i > 3)
                        {
                            py = (i - 4) * 100;
                            px = 200;
                        }

                        int px_add = 100;
                        if (i == 6)
                        {
                            px_add = 0;
                        }

                        // The cell is centered on its origin (50, 50). In pass 0 at full X scale,
                        // centers at x = 220 and 420 place the two 200-wide halves edge to edge at
                        // x = 320.
                        spriteBatch.Draw(tex,
                                                    new Vector2(320 - 50 * h_bai, 240 ),//pos2//Vector2 p
                                                    new Rectangle(px, py, 100, 100),//Rectangle?s
                                                    new Color(p_color),//Color c
                                                    0,// float r
                                                    new Vector2(50, 50),//Vector2 o
                                                    new Vector2(scale[i].X, scale[i].Z) * v_bai, //Vector2 sc
                                                    SpriteEffects.None,// SpriteEffects se
                                                    0);//float depth 0~1



                        // Right half, mirrored to the other side of x = 320 and using cell px +
                        // px_add.
                        spriteBatch.Draw(tex,
                                                    new Vector2(320 + 50 * h_bai, 240 ),//pos2//Vector2 p
                                                    new Rectangle(px + px_add, py, 100, 100),//Rectangle?s
                                                    new Color(p_color),//Color c
                                                    0,// float r
                                                    new Vector2(50, 50),//Vector2 o
                                                    new Vector2(scale[i].X, scale[i].Z) * v_bai, //Vector2 sc
                                                    SpriteEffects.None,// SpriteEffects se
                                                    0);//float depth 0~1
                    }
                }
                spriteBatch.End();
            }
        }
     }
}
