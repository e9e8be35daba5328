/*
 * Shows up to 20 textured text sprites, each held in a slot that set_text_flg fills and move
 * advances once per update. A slot's text_flg counts frames from 1 while the slot is active, and 0
 * marks it free. Each active sprite drifts by its speed and opens from a wide, flat shape toward
 * its target scale. In its last ten frames it collapses flat again, then the slot frees itself.
 * draw_text renders each active slot twice, once with alpha blending and once additively.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

//directXinput使用
using Microsoft.DirectX.DirectInput;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class STARTTEXEFFECT : TEX_base
    {
        private const int J_MAX = 20;

        private SpriteBatch spriteBatch;

        /// <summary>
        /// Indexed by tex_num; only entries 1 to 6 are loaded, so tex_num must stay in that range.
        /// </summary>
        Texture2D[] TXT_FONT = new Texture2D[10];

        private int stage_num = 1;

        private Vector3[] scale_def = new Vector3[J_MAX];

        private int[] scale_type = new int[J_MAX];
        private Vector4[] UV_pos = new Vector4[J_MAX];
        private int[] tex_num = new int[J_MAX];

        private int[] text_flg = new int[J_MAX];
        private Vector4[] color_add = new Vector4[J_MAX];

        /// <summary>
        /// Slots start inactive because text_flg defaults to 0; the loop resets every base array,
        /// with tex_num 1 and scale one.
        /// </summary>
        public STARTTEXEFFECT(Game game, EYE_STATE E, int Random_Seed) : base(J_MAX, game, E, Random_Seed)
        {
            this_game = game;
            rnd = new Random(Random_Seed);

            TXT_FONT[1] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST1");
            TXT_FONT[2] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST2");
            TXT_FONT[3] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST3");
            TXT_FONT[4] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST4");
            TXT_FONT[5] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST5");
            TXT_FONT[6] = this_game.Content.Load<Texture2D>("TEX/STARTTEX/ST6");

            int i;

            for (i = 0; i < C_MAX; i++)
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

                tex_num[i] = 1;

                alfa[i] = -1f;

                color[i] = Vector4.One;
            }

            this.DrawOrder = 97;
        }

        protected override void LoadContent()
        {
            // draw_text uses this SpriteBatch, so drawing must wait until content has loaded.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            move();
        }

        /// <summary>
        /// Advances each active slot by one frame. Scale eases toward scale_def, closing 10% of the
        /// gap per frame. Once the counter passes lost_timer - 10, it eases toward (5, 0, 0)
        /// instead, closing 25% per frame. From (5, 0, 0) with scale_def (1, 1, 1), X goes 4.6 then
        /// 4.24, and Y goes 0.1 then 0.19.
        /// </summary>
        protected void move()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (text_flg[i] > 0)
                {
                    text_flg[i]++;

                    pos[i] += speed[i];

                    if (text_flg[i] > lost_timer[i] - 10)
                    {
                        scale[i] -= new Vector3(5, 0, 0);
                        scale[i] *= 0.75f;
                        scale[i] += new Vector3(5, 0, 0);
                    }
                    else
                    {
                        scale[i] -= scale_def[i];
                        scale[i] *= 0.9f;
                        scale[i] += scale_def[i];
                    }

                    // With lost_timer 60, the collapse starts at counter 51 and the slot frees at
                    // 61.
                    if (text_flg[i] > lost_timer[i])
                    {
                        text_flg[i] = 0;
                        color[i] = Vector4.Zero;
                    }
                }
            }
        }

        public void set_stage_num(int x)
        {
            stage_num = x;
        }

        /// <summary>
        /// Fills the first free slot; if all 20 are active, the request is dropped. Both draw
        /// passes start from COL, and the sprite starts at scale (5, 0, 0), wide and flat.
        /// </summary>
        public void set_text_flg(int t_num,float lt, Vector3 P, Vector3 V, Vector3 SCL, Vector4 COL, Vector4 UV)
        {
            for (int i = 0; i < J_MAX; i++)
            {
                if (text_flg[i] == 0)
                {
                    GC.Collect();
                    text_flg[i] = 1;
                    tex_num[i] = t_num;
                    color[i] = COL;
                    color_add[i] = COL;

                    pos[i] = P;
                    speed[i] = V;

                    scale[i] = new Vector3(5, 0, 0);
                    scale_def[i] = SCL;

                    lost_timer[i] = lt;
                    lost_timer_def[i] = lost_timer[i];

                    UV_pos[i] = UV;

                    // Ends the search once one slot is filled.
                    i = J_MAX;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            draw_text();
        }

        /// <summary>
        /// Pass 0 uses default alpha blending with color, and pass 1 uses additive blending with
        /// color_add, so each active sprite is drawn twice.
        /// </summary>
        public void draw_text()
        {
            for (int i2 = 0; i2 < 2; i2++)
            {
                if (i2 == 0)
                {
                    spriteBatch.Begin();
                }
                else
                {
                    spriteBatch.Begin(SpriteBlendMode.Additive);
                }

                Texture2D tex;

                for (int i = 0; i < C_MAX; i++)
                {
                    if (text_flg[i] > 0)
                    {
                        tex = TXT_FONT[tex_num[i]];

                        Vector4 col;
                        if (i2 == 0)
                        {
                            col = color[i];
                        }
                        else
                        {
                            col = color_add[i];
                        }

                        {
                            // UV_pos holds the source rectangle as X, Y, width and height,
                            // truncated to int. The origin is the rectangle's centre, so pos
                            // places the sprite's middle and scaling happens around it.
                            int ui_u = (int)UV_pos[i].X;
                            int ui_v = (int)UV_pos[i].Y;
                            int ui_w = (int)UV_pos[i].Z;
                            int ui_h = (int)UV_pos[i].W;

                            spriteBatch.Draw(
                                tex,
                                new Vector2(pos[i].X, pos[i].Y),
                                new Rectangle(ui_u, ui_v, ui_w, ui_h),
                                new Color(col),
                                0,
                                new Vector2(ui_w / 2, ui_h / 2),
                                new Vector2(scale[i].X, scale[i].Y),
                                SpriteEffects.None,
                                0
                            );
                        }
                    }
                }
                spriteBatch.End();
            }
        }
    }
}
